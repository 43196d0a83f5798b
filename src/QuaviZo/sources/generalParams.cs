/*
 * Holds a general parameter bag: a com code, ten strings, ten integers, a string list and an
 * integer list. The bag round-trips through XmlSerializer to a file or to a string. copie produces
 * an independent copy whose lists are new. load and loadFromString patch input that lacks the xsi
 * namespace declaration, then deserialize it with DTDs prohibited. They return a new object, or
 * null if anything fails. Serialization errors are printed to the console and not rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Windows.Forms;

using ICSharpCode.SharpZipLib.Zip;

using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Data.OleDb;

namespace QuaviZo.sources
{
	/// <summary>
	/// Serialized under root element generalParams. The load methods rely on that exact bare
	/// opening tag when they patch input.
	/// </summary>
	[XmlRoot("generalParams")]
	[Obfuscation(Exclude = true)]
	public class GeneralParams
	{
		public int com;
		public string command1;
		public string command2;
		public string command3;
		public string command4;
		public string command5;
		public string command6;
		public string command7;
		public string command8;
		public string command9;
		public string command10;
		public int var1;
		public int var2;
		public int var3;
		public int var4;
		public int var5;
		public int var6;
		public int var7;
		public int var8;
		public int var9;
		public int var10;
		public List<string> list;
		// valeurs d un etat d un obj
		public List<int> listi;

		/// <summary>
		/// Every string starts as "", every number as 0, and both lists are created, so callers and
		/// copie can add to list and listi without null checks.
		/// </summary>
		public GeneralParams()
		{
			com = 0;
			command1 = "";
			command2 = "";
			command3 = "";
			command4 = "";
			command5 = "";
			command6 = "";
			command7 = "";
			command8 = "";
			command9 = "";
			command10 = "";
			var1 = 0;
			var2 = 0;
			var3 = 0;
			var4 = 0;
			var5 = 0;
			var6 = 0;
			var7 = 0;
			var8 = 0;
			var9 = 0;
			var10 = 0;
			list = new List<string>();
			listi = new List<int>();
		}

		/// <summary>
		/// Strings are shared, which is harmless because they are immutable. The elements of both
		/// lists are copied into the copy's own new lists, so later changes to one object's lists
		/// do not affect the other.
		/// </summary>
		public GeneralParams copie()
		{
			int i;
			GeneralParams di = new GeneralParams();
			di.com = com;
			di.command1 = command1;
			di.command2 = command2;
			di.command3 = command3;
			di.command4 = command4;
			di.command5 = command5;
			di.command6 = command6;
			di.command7 = command7;
			di.command8 = command8;
			di.command9 = command9;
			di.command10 = command10;
			di.var1 = var1;
			di.var2 = var2;
			di.var3 = var3;
			di.var4 = var4;
			di.var5 = var5;
			di.var6 = var6;
			di.var7 = var7;
			di.var8 = var8;
			di.var9 = var9;
			di.var10 = var10;
			if ((list != null) && (list.Count > 0))
			{
				// ajoute le string
				for (i = 0; i < list.Count; i++)
				{
					di.list.Add(list[i]);
				}
			}
			if ((listi != null) && (listi.Count > 0))
			{
				// ajoute les valeurs
				for (i = 0; i < listi.Count; i++)
				{
					di.listi.Add(listi[i]);
				}
			}
			return di;
		}

		/// <summary>
		/// Decodes the whole array as UTF-8; a null array throws when its Length is read.
		/// </summary>
		public static String UTF8ByteArrayToString(Byte[] characters)
		{

			UTF8Encoding encoding = new UTF8Encoding();
			String constructedString = encoding.GetString(characters, 0, characters.Length);
			//
			return (constructedString);
		}

		public static Byte[] StringToUTF8ByteArray(String pXmlString)
		{
			UTF8Encoding encoding = new UTF8Encoding();
			Byte[] byteArray = encoding.GetBytes(pXmlString);
			return byteArray;
		}

		//
		// Serialize an object to a file
		//
		public static void SerializeObject(Object pObject, string filename)
		{
			// Serializes any object as indented UTF-8 XML into memory, then writes that text to
			// filename. Each step catches and prints its own error.
			String XmlizedString = "";
			try
			{
				MemoryStream ms = new MemoryStream();

				XmlSerializer xs = new XmlSerializer(pObject.GetType());
				XmlTextWriter xtw = new XmlTextWriter(ms, Encoding.UTF8);
				// pretty xml
				xtw.Formatting = Formatting.Indented;
				xs.Serialize(xtw, pObject);
				// BaseStream is the same MemoryStream, and ToArray returns all written bytes
				// whatever the stream position.
				ms = (MemoryStream)xtw.BaseStream;
				XmlizedString = UTF8ByteArrayToString(ms.ToArray());
			}
			catch (Exception e)
			{
				Console.WriteLine("error:" + e.Message);
			}
			//
			// ***** renforce l ecriture d uhg fichier
			//
			try
			{
				// CreateText creates or overwrites the file. The write runs even after a failed
				// serialization, so the file is then overwritten with an empty string.
				StreamWriter sw = File.CreateText(filename);
				sw.Write(XmlizedString);
				sw.Close();
				sw.Dispose();
			}
			catch (Exception e)
			{
				Console.WriteLine("error:" + e.Message);
			}
		}

		// ECRIT LE CONTENU en STRING
		public string SerializeObjectToString()
		{
			// Returns "" when serialization fails.
			String XmlizedString = "";
			try
			{
				MemoryStream ms = new MemoryStream();

				XmlSerializer xs = new XmlSerializer(this.GetType());
				XmlTextWriter xtw = new XmlTextWriter(ms, Encoding.UTF8);
				// pretty xml
				xtw.Formatting = Formatting.Indented;
				xs.Serialize(xtw, this);
				ms = (MemoryStream)xtw.BaseStream;
				XmlizedString = UTF8ByteArrayToString(ms.ToArray());
			}
			catch (Exception e)
			{
				Console.WriteLine("error:" + e.Message);
			}
			return XmlizedString;
		}

		//
		// Reconstruct an object from XML file
		//
		public GeneralParams load(string fname)
		{
			// Reads the whole file and returns a new deserialized object; the current instance is
			// left unchanged. Returns null on any read or parse error.
			GeneralParams o = null;
			try
			{
				StreamReader SR2 = new StreamReader(fname);
				string S = SR2.ReadToEnd();
				SR2.Close();
				SR2.Dispose();

				// If the declaration is missing, "<generalParams>" is replaced by an XML
				// declaration plus the same tag with xsi and xsd namespaces. A root tag that
				// already carries other attributes is not matched and stays as it is.
				int i = S.IndexOf("xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"", StringComparison.OrdinalIgnoreCase);
				if (i == -1)
				{
					// corrige les fichiers rajoutes plus recemment
					S = S.Replace("<generalParams>",
						"<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
						"<generalParams xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">");
				}

				o = new GeneralParams();
				XmlSerializer SerializerObj = new XmlSerializer(this.GetType());

				// Load the object saved above by using the Deserialize function
				MemoryStream memStream = new MemoryStream(StringToUTF8ByteArray(S));
				XmlReaderSettings settings = new XmlReaderSettings();
				// With DTDs prohibited and no resolver, any DOCTYPE makes Deserialize throw, so
				// null is returned.
				settings.DtdProcessing = DtdProcessing.Prohibit;
				settings.XmlResolver = null;
				XmlReader reader = XmlReader.Create(memStream, settings);
				o = (GeneralParams)SerializerObj.Deserialize(reader);
			}
			catch (Exception e)
			{
				Console.WriteLine("error: " + e.Message);
			}
			return o;
		}

		//
		// Write an object to an XML file
		//
		public void write(string fname)
		{
			// Writes this instance to fname through SerializeObject and prints any error.
			try
			{
				SerializeObject(this, fname);
			}
			catch (Exception e)
			{
				Console.WriteLine("error: " + e.Message);
			}
		}

		//
		// Reconstruct an object from XML string a partir de string de w3
		//
		public GeneralParams loadFromString(string s)
		{
			// String counterpart of load: the same namespace patch and the same prohibited-DTD
			// reader, returning null on failure.
			GeneralParams o = null;
			try
			{
				int i;
				i = s.IndexOf("xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"", StringComparison.OrdinalIgnoreCase);
				if (i == -1)
				{
					s= s.Replace("<generalParams>",
						"<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
						"<generalParams xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">");
					// XML update
				}
				o = new GeneralParams();
				XmlSerializer SerializerObj = new XmlSerializer(this.GetType());

				// Load the object saved above by using the Deserialize function
				MemoryStream memStream = new MemoryStream(StringToUTF8ByteArray(s));
				XmlReaderSettings settings = new XmlReaderSettings();
				settings.DtdProcessing = DtdProcessing.Prohibit;
				settings.XmlResolver = null;
				XmlReader reader = XmlReader.Create(memStream, settings);
				o = (GeneralParams)SerializerObj.Deserialize(reader);

			}
			catch (Exception e)
			{
				Console.WriteLine("error: " + e.Message);
			}
			return o;
		}
	}
}
