using System.Collections.Generic;
using System.Reflection;

namespace QuaviZo.sources
{
	/// <summary>
	/// A batch of pick list edits, for sauveIDListesWindow: definitions (vAL) first, then loose
	/// list entries (vAL1).
	/// </summary>
	[Obfuscation(Exclude = true)]
	public class valiseAModifIDListeDef
	{
		public List<valiseAModifIDListe> vAL = new List<valiseAModifIDListe>();
		public List<valiseAModifIDListe1> vAL1 = new List<valiseAModifIDListe1>();
	}
}
