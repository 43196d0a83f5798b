using System.Reflection;

namespace QuaviZo.sources
{
	/// <summary>
	/// The key (compteur) given to an inserted value, with the place of that value in the
	/// caller's list (placeDansLID).
	/// </summary>
	[Obfuscation(Exclude = true)]
	public class valiseAModifResLigne
	{
		public int placeDansLID;
		public int compteur;
	}
}
