/*
 * Root VALUES element with one slot for each of the four VALUE entry types, null until assigned,
 * plus a DURATION text flag that starts as "FALSE".
 */
using System.Reflection;
using System.Xml.Serialization;
using System.Runtime.Serialization.Formatters.Binary;


namespace QuaviZo.sources
{
	[Obfuscation(Exclude = true)]
	[XmlRoot("VALUES")]
	public class TVTValues
	{
		// liste des medias
		public TVTValue0 VALUE0;
		public TVTValue1 VALUE1;
		public TVTValue2 VALUE2;
		public TVTValue3 VALUE3;
		public string DURATION = "FALSE";

	}
}
