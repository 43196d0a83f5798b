using System.Reflection;

namespace QuaviZo.sources
{
	/// <summary>
	/// One custom field definition, a row of RensFields (columns 0 to 9 in this order).
	/// </summary>
	[Obfuscation(Exclude = true)]
	public class Champs
	{
		public int _CompteurNomsChamps;
		public int _typeChamp;
		public int _ordreChamp;
		public string _descriptionChamp = "";
		public string _nomChamp = "";
		public int _recherche;
		public int _dupliquer;
		public int _typeCategorieID;
		public int _format;
		public string paramSEI = "";
	}
}
