/*
 * Same shape as the VALUE0 entry but rooted at VALUE1: numeric TYPE, NAME starting empty and
 * DOWNLOAD starting as "FALSE".
 */
using System.Reflection;
using System.Xml.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace QuaviZo.sources
{
	[Obfuscation(Exclude = true)]
	[XmlRoot("VALUE1")]
	public class TVTValue1
	{
		public int TYPE;
		public string NAME = "";
		public string DOWNLOAD = "FALSE";
	}
}
