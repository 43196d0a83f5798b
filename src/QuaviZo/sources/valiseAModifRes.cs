using System.Collections.Generic;
using System.Reflection;

namespace QuaviZo.sources
{
	/// <summary>
	/// Result of effectueModifsID: one line per inserted value.
	/// </summary>
	[Obfuscation(Exclude = true)]
	public class valiseAModifRes
	{
		public List<valiseAModifResLigne> ligne = new List<valiseAModifResLigne>();
	}
}
