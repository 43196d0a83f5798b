/*
 * Keeps a list of Token entries and stores it as XML through XmlSerializer. write hands the object
 * to SerializeObject, which renders indented UTF-8 XML in memory and then writes that text to the
 * file. load reads the file text, adds an XML declaration and namespace attributes to the root tag
 * when the schema-instance namespace is absent, and deserializes it into a new Tokens. Errors in
 * either direction are written to the console instead of thrown.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Xml;
using System.Xml.Serialization;
using System.Text; 
using System.IO;
using System.Runtime.InteropServices;           // Для чтения атрибутов

namespace QuaviZo.sources
{
    [XmlRoot("Tokens")]
	public class Tokens
	{
		public List<Token> tokens { get; set; }
		public Tokens () 
		{
			tokens = new List<Token>();
		}

        public static String UTF8ByteArrayToString(Byte[] characters)
        {
            UTF8Encoding encoding = new UTF8Encoding();
            String constructedString = encoding.GetString(characters, 0, characters.Length);
            return (constructedString);
        }


        public static Byte[] StringToUTF8ByteArray(String pXmlString)
        {
            UTF8Encoding encoding = new UTF8Encoding();
            Byte[] byteArray = encoding.GetBytes(pXmlString);
            return byteArray;
        }

		/// <summary>
		/// Serializing and writing the file sit in separate try blocks, so if serialization fails
		/// the file is still created, holding empty text.
		/// </summary>
		public static void SerializeObject(object pObject, String filename)
        {
            String XmlizedString = "";
            try
			{
				MemoryStream memoryStream = new MemoryStream();
            	XmlSerializer xs = new XmlSerializer(pObject.GetType());
            	XmlTextWriter xmlTextWriter = new XmlTextWriter(memoryStream, Encoding.UTF8);
            	xmlTextWriter.Formatting = Formatting.Indented;
            	xs.Serialize(xmlTextWriter, pObject);
            	memoryStream = (MemoryStream)xmlTextWriter.BaseStream;
				XmlizedString = UTF8ByteArrayToString(memoryStream.ToArray());
            } 
			catch (Exception e) 
			{
				Console.WriteLine("error:" + e.Message);
			}
			try
			{
				using (StreamWriter sw = File.CreateText(filename))
				{
					sw.Write(XmlizedString);
				}
			} 
			catch (Exception e) 
			{
				Console.WriteLine("error:" + e.Message);
			}
        }

		/// <summary>
		/// Returns a new instance, or null on any error, and leaves this one unchanged, so callers
		/// must use the returned value.
		/// </summary>
		public Tokens load (string fname)
		{
			Tokens el = null;
			try {
				StreamReader sr = new StreamReader(fname);
				String XMLString = sr.ReadToEnd();
				sr.Close();
				sr.Dispose();
				// Only a bare "<Tokens>" opening tag is replaced; a root tag that already carries
				// other attributes is left as it is.
				int indice = XMLString.IndexOf("xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"", StringComparison.OrdinalIgnoreCase);
				if (indice == -1) 
				{
					XMLString = XMLString.Replace("<Tokens>", "<?xml version=\"1.0\" encoding=\"utf-8\"?><Tokens xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">");
				}
				el = new Tokens();
				XmlSerializer xs = new XmlSerializer(this.GetType());
				MemoryStream xmlStream = new MemoryStream(StringToUTF8ByteArray(XMLString)); 
				el = (Tokens)xs.Deserialize(xmlStream);
			} 
			catch (System.Exception e) 
			{
				Console.WriteLine("error: " + e.Message);
			}
			return el;
		} 

		public void write (string fname)
		{
			try 
			{
				SerializeObject(this, fname);
			} 
			catch (System.Exception e) 
			{
				Console.WriteLine("error: " + e.Message);
			}
		} 
    }
}
