using System.Collections.Generic;
using System.Reflection;

namespace QuaviZo.sources
{
	/// <summary>
	/// A batch of custom field definition edits, for sauveIDRensFieldWindow.
	/// </summary>
	[Obfuscation(Exclude = true)]
	public class valiseAModifIDRensDef
	{
		public List<valiseAModifIDRens> vAL = new List<valiseAModifIDRens>();
	}
}
