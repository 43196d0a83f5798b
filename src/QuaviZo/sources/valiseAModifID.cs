using System.Collections.Generic;
using System.Reflection;

namespace QuaviZo.sources
{
	/// <summary>
	/// A batch of edits of a record's custom field values, for effectueModifsID.
	/// </summary>
	[Obfuscation(Exclude = true)]
	public class valiseAModifID
	{
		public List<valiseAModifIDLigne> val = new List<valiseAModifIDLigne>();
	}
}
