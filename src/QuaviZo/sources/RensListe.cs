using System.Reflection;

namespace QuaviZo.sources
{
	/// <summary>
	/// One entry of a pick list, a row of RensListeTable; _numeroListe is the CompteurLRD of its
	/// list definition.
	/// </summary>
	[Obfuscation(Exclude = true)]
	public class RensListe
	{
		public int _compteur;
		public int _numeroListe;
		public int _ordre;
		public string _Nom = "";
	}
}
