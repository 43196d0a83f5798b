using System;
using System.Reflection;

namespace QuaviZo.sources
{
	/// <summary>
	/// One edit of a record's custom field value. commande: 1 delete, 2 update, 3 insert.
	/// typeChamp: 1 string, 2 number, 3 memo, 5 date (the value is in str, num or date).
	/// numIDRensItem is the key of the stored value (delete, update); numID and numeroChamp the
	/// record and the field (insert); placeDansLID comes back in the result line of an insert.
	/// </summary>
	[Obfuscation(Exclude = true)]
	public class valiseAModifIDLigne
	{
		public int commande;
		public int typeChamp;
		public int numIDRensItem;
		public int numID;
		public int numeroChamp;
		public int placeDansLID;
		public string str = "";
		public int num;
		public DateTime date;
	}
}
