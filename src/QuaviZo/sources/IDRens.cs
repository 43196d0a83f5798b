using System.Collections.Generic;
using System.Reflection;

namespace QuaviZo.sources
{
	/// <summary>
	/// The custom field values of one record (numID): _lid holds the stored values (string, memo,
	/// number and date tables), _lidInfo the display-only file details read through MediaInfo.
	/// </summary>
	[Obfuscation(Exclude = true)]
	public class IDRens
	{
		public int _numIDRens;
		public string _realName = "";
		public List<IDRensItem> _lid = new List<IDRensItem>();
		public List<IDRensItem> _lidInfo = new List<IDRensItem>();
	}
}
