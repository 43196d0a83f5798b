using System;
using System.Reflection;

namespace QuaviZo.sources
{
	/// <summary>
	/// One value of a record's custom field. Only the value field matching the field type is set:
	/// _rensString (string and memo), _rensNum (number) or _rensDate (date). _mode is 1 for a value
	/// loaded from the database.
	/// </summary>
	[Obfuscation(Exclude = true)]
	public class IDRensItem
	{
		public int _numIDRensItem;
		public int _numIDRens;
		public int _numeroChamp;
		public int _typeChamp;
		public int _mode;
		public string _rensString = "";
		public int _rensNum;
		public DateTime _rensDate;
		public Champs _champs;
	}
}
