using System.Reflection;

namespace QuaviZo.sources
{
	/// <summary>
	/// One row of RensCategory (a category of custom fields). _bufVX holds the ten bufVX0..bufVX9
	/// columns; bufVX0 is the display position used to order the categories.
	/// </summary>
	[Obfuscation(Exclude = true)]
	public class rensCategory
	{
		public int _compteur;
		public int _catNum;
		public string _catName = "";
		public int _catOrder;
		public int _catColor;
		public int[] _bufVX = new int[10];
	}
}
