using System.Reflection;

namespace QuaviZo.sources
{
	/// <summary>
	/// One edit of a custom field definition (RensFields). Action: 0 update, 1 insert (the new
	/// key is written back to CompteurNomsChamps), 2 delete. oldTypeChamp is the type before the
	/// edit: when it differs, the values stored under the old type are deleted.
	/// </summary>
	[Obfuscation(Exclude = true)]
	public class valiseAModifIDRens
	{
		public int Action;
		public int CompteurNomsChamps;
		public string nomsChamp = "";
		public string paramSEI = "";
		public int typeChamp;
		public int oldTypeChamp;
		public int ordreChamp;
		public int typeCategorieID;
	}
}
