/*
 * Entry that XmlSerializer reads and writes as element VALUE0, with a numeric TYPE, NAME
 * defaulting to "" and DOWNLOAD holding the text "FALSE".
 */
using System.Reflection;
using System.Xml.Serialization;
using System.Runtime.Serialization.Formatters.Binary;


namespace QuaviZo.sources
{
	[XmlRoot("VALUE0")]
	[Obfuscation(Exclude = true)]
	public class TVTValue0
	{
		public int TYPE;
		public string NAME = "";
		public string DOWNLOAD = "FALSE";

	}
}
