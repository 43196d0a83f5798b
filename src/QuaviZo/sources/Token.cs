/*
 * Holds a timestamp, an id and a counter, with id and nbreR starting at zero.
 */
using System;
using System.Web;

namespace QuaviZo.sources
{
	public class Token
	{
		public DateTime dt {get; set; }
		public int id {get; set; }
		public int nbreR {get; set; }
		public Token () {
			this.id = 0;
			this.nbreR = 0;
		}
	}
}
