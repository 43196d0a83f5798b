using System.Collections.Generic;
using System.Reflection;

namespace QuaviZo.sources
{
	/// <summary>
	/// One edit of a pick list definition (RensListeDef). Action: 0 update, 1 insert (the new key
	/// is written back to CompteurLRD and the entries of vAL_vAL1 are inserted under it),
	/// 2 delete.
	/// </summary>
	[Obfuscation(Exclude = true)]
	public class valiseAModifIDListe
	{
		public int Action;
		public int CompteurLRD;
		public string designation = "";
		public int numeroListe;
		public int type;
		public int defaultValue;
		public int classement;
		public List<valiseAModifIDListe1> vAL_vAL1 = new List<valiseAModifIDListe1>();
	}
}
