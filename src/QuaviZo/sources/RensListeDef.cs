using System.Collections.Generic;
using System.Reflection;

namespace QuaviZo.sources
{
	/// <summary>
	/// One pick list definition, a row of RensListeDef, with its entries in _m_RensListe.
	/// </summary>
	[Obfuscation(Exclude = true)]
	public class RensListeDef
	{
		public int _compteurLRD;
		public int _categorie;
		public int _type;
		public int _classement;
		public string _designation = "";
		public int _defaultValue;
		public List<RensListe> _m_RensListe = new List<RensListe>();
	}
}
