/*
 * Defines an XML-serializable sensor record and plain data holders exchanged between the services.
 * Each sensor keeps its stored state in public fields, while fields marked XmlIgnore exist only in
 * memory. Param1 packs numbered entries such as "1,7¤2,9", using a comma between key and value and
 * '¤' between entries. faitArgument writes alarmSentValue and alarmSentDate into Param1, and
 * metArgument reads them back through getArgument.
 */
using System;
using System.Xml.Serialization;
using System.Xml;
using System.Collections.Generic;

namespace QuaviZo.sources
{
	[System.Reflection.Obfuscation(Exclude=true)]
	public class capteur
	{
		public int id = 0;
		public String IEEE = "";
		public String name = "";
		public int batID = 0;
		public int roomID = 0;
		public int bat = 0;
		/// <summary>
		/// Dates start at a sentinel default, which faitArgument treats as "no date" and leaves out
		/// of Param1.
		/// </summary>
		public DateTime batDate = new DateTime(1900, 1, 1);
		public int occupancy = 0;
		public DateTime occupancyDate = new DateTime(1900, 1, 1);
		public DateTime lastMessage = new DateTime(1900, 1, 1);
		public int Flags = 0;
		public int ctype = 0;
		public String Param1 = "";
		public String Param2 = "";
		public String Param3 = "";
		public String Param4 = "";
		public String Param5 = "";
		/// <summary>
		/// XmlIgnore fields are not written out, so they come back at their defaults after
		/// deserialization and must be rebuilt from other data.
		/// </summary>
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public int modeAffichage = 0;
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public String roomName = "";

		public int ipx800ID = 0;
		public int ipx800Port = 0;
		
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public string IPXName = "";
		public bool modifs = false;
		
		/// <summary>
		/// In-memory form of the alarm entries kept in Param1 under keys 1 and 2.
		/// </summary>
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public int alarmSentValue = 0;
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public DateTime alarmSentDate = new DateTime(1900, 1, 1);
		
		/// <summary>
		/// Copies the identity, battery, occupancy, timestamp, flag, type and Param fields; every
		/// other field keeps its default in the copy.
		/// </summary>
		public capteur copie()
		{
			capteur ret = new capteur
			{
				id = this.id,
				IEEE = this.IEEE,
				name = this.name,
				batID = this.batID,
				roomID = this.roomID,
				bat = this.bat,
				batDate = this.batDate,
				occupancy = this.occupancy,
				occupancyDate = this.occupancyDate,
				lastMessage = this.lastMessage,
				Flags = this.Flags,
				ctype = this.ctype,
				Param1 = this.Param1,
				Param2 = this.Param2,
				Param3 = this.Param3,
				Param4 = this.Param4,
				Param5 = this.Param5,
			};
			return ret;
		}
		/// <summary>
		/// Resets both alarm fields, then reloads them from Param1; a key that is missing or empty
		/// leaves its default in place.
		/// </summary>
		public void metArgument()
		{
			try {
				alarmSentValue = 0;
				alarmSentDate = new DateTime(1900, 1, 1);
				
				System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo("fr-FR");
				if ((Param1 != null) && (Param1 != "")) {
					string temp;
					
					temp = getArgument(Param1, 1);
					if (temp != "") {
						try {
							// A value that is not an integer is ignored and alarmSentValue stays
							// 0.
							alarmSentValue = int.Parse(temp);
						} catch {
						}
					}
					
					temp = getArgument(Param1, 2);
					if (temp != "") {
						// Uses the same yyyy-MM-dd format that faitArgument writes; a bad date
						// throws to the outer catch and the date stays at its default.
						alarmSentDate = DateTime.ParseExact(temp, "yyyy-MM-dd", culture);
					}
					
				}
			} catch {
			}
		}
		/// <summary>
		/// Walks the entries in order and returns the value for key num, or "" if it is absent,
		/// malformed or source is empty. For ("1,7¤2,9", 2): key 1 is less than 2, so it jumps past
		/// '¤' to key 2 and returns "9".
		/// </summary>
		public string getArgument(string source, int num)
		{
			int i=-1;
			int j=-1;
			int n=-1;
			
			try {
				if ((source == null) || (source == "")) return "";
				do {
					j= source.IndexOf(',', i+1);
					if (j == -1) return "";
					
					string s1 = source.Substring(i+1, j-i-1);
					n = Int32.Parse(s1);
					// Assumes keys are ascending, so finding a larger key ends the search.
					if (n>num) return "";
					if (n == num ){
						i= source.IndexOf('¤', j+1);
						if (i == -1) {
							return source.Substring(j+1);
						} else {
							return source.Substring(j+1, i-j-1);
						}
					}
					i= source.IndexOf('¤', j+1);
				} while(i!=-1);
				
				return "";
				
			} catch {
			}
			
			return "";
		}
		/// <summary>
		/// Rebuilds Param1 from scratch, so any other entries in it are dropped.
		/// </summary>
		public void faitArgument()
		{
			try {
				Param1 = "";
				if (alarmSentValue != 0) {
					Param1 = addArgument(Param1, 1, alarmSentValue.ToString());
				}
				
				String d="";
				System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo("fr-FR");
				if (alarmSentDate != new DateTime(1900, 1, 1)) {
					d = alarmSentDate.ToString("yyyy-MM-dd", culture);
					Param1 = addArgument(Param1, 2, d);
				}
				
			} catch {
			}
		}
		
		/// <summary>
		/// Appends without checking for duplicates; if a key appears twice, getArgument returns the
		/// first. ("",1,"7") gives "1,7", and then ("1,7",2,"9") gives "1,7¤2,9".
		/// </summary>
		public string addArgument(string source, int num, string arg)
		{
			if (source == null) source = "";
			if ((arg == null) || (arg == "")) return source;
			
			if (source == "")
				return source+num.ToString()+ ","+ arg;
			
			return  source+"¤"+num.ToString()+ ","+ arg;
		}
	}
	
	[System.Reflection.Obfuscation(Exclude=true)]
	public class IPX800Clign
	{
		public bool state = false;
		public bool isClign = false;
		public DateTime dt = new DateTime(2000, 1, 1);
	}
	
	
	

	
	[System.Reflection.Obfuscation(Exclude=true)]
	public class domoticServerExchangeBat
	{
		/// <summary>
		/// The constructor sets up an empty list, so ipx800s starts non-null.
		/// </summary>
		public List<IPX800> ipx800s { get; set; }
		public int zigbeeCapteurLum { get; set; }
		public int zigbeeCapteur { get; set; }
		public int batId { get; set; }

		public domoticServerExchangeBat()
		{
			ipx800s = new List<IPX800>();
			batId = 0;
			zigbeeCapteurLum = 0;
			zigbeeCapteur = 0;
		}
	}

	[System.Reflection.Obfuscation(Exclude=true)]
	public class domoticServerExchange
	{
		public List<domoticServerExchangeBat> domBats { get; set; }

		public domoticServerExchange()
		{
			domBats = new List<domoticServerExchangeBat>();
		}
	}

	[System.Reflection.Obfuscation(Exclude=true)]
	public class nsDataExchangeIPX
	{
		public int O1 { get; set; }
		public int O2 { get; set; }
		public int I1 { get; set; }
		public int I2 { get; set; }
		public int ipxId { get; set; }
		public int ipxBatId { get; set; }

		public nsDataExchangeIPX()
		{
			ipxId = 0;
			ipxBatId = 0;
			O1 = 0;
			O2 = 0;
			I1 = 0;
			I2 = 0;
		}
	}
	

	
	[System.Reflection.Obfuscation(Exclude=true)]
	public class nsDataExchange
	{
		public List<nsDataExchangeIPX> ipxs { get; set; }

		/// <summary>
		/// ipxs stays null until a caller or the deserializer assigns it.
		/// </summary>
		public nsDataExchange()
		{
		}
	}
}
