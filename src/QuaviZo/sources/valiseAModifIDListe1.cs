using System.Reflection;

namespace QuaviZo.sources
{
	/// <summary>
	/// One edit of a pick list entry (RensListeTable). Action: 0 update, 1 insert (the new key is
	/// written back to CompteurLR), 2 delete. numeroListe is the CompteurLRD of its list.
	/// </summary>
	[Obfuscation(Exclude = true)]
	public class valiseAModifIDListe1
	{
		public int Action;
		public int CompteurLR;
		public string Nom = "";
		public int numeroListe;
		public int ordre;
	}
}
