/*
 * Declares small data classes: a list of named, timestamped byte blobs, a licence level with a
 * count, and a directory listing that converts itself to XML text and back. Only xmlDir has
 * behaviour: save serializes the current object to indented UTF-8 XML and returns it as a string,
 * and load parses such a string into a new xmlDir. Both catch every exception, so save then
 * returns an empty string and load returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Reflection;      // Для чтения атрибутов [Obfuscation(Exclude=true)]

namespace QuaviZo.sources
{
	public class fourreTout
    {
        public List<busLuxFile> blf { get; set; }


        public fourreTout()
        {
            // blf starts null rather than empty, so callers must create the list before adding
            // files.
            blf = null;
        }
    }

    public class busLuxFile
    {
        public String name { get; set; }
        public DateTime dt { get; set; }
        public Byte[] res { get; set; }


        public busLuxFile()
        {
            name = "";
            res = null;
        }
    }

    public class TVTServiceLicence
    {
        public int level { get; set; }
        public int nbre { get; set; }

        public TVTServiceLicence()
        {
            this.level = 0;
            this.nbre = 0;
        }
    }

    public class xmlDir
    {
        public String physicalDir { get; set; }
        public String mainHttpURL { get; set; }

        public List<String> dirs { get; set; }
        public List<String> files { get; set; }

        public xmlDir()
        {
            physicalDir = "";
            mainHttpURL = "";

            dirs = new List<string>();
            files = new List<string>();
        }

        /// <summary>
        /// Returns a new object built from the XML text and leaves this one unchanged; malformed or
        /// null input gives null.
        /// </summary>
        public xmlDir load(String res)
        {
            xmlDir xd = null;
            try
            {
                System.Xml.Serialization.XmlSerializer xs = new System.Xml.Serialization.XmlSerializer(typeof(xmlDir));
                System.IO.MemoryStream xmlStream = new System.IO.MemoryStream(StringToUTF8ByteArray(res));
                xd = (xmlDir)xs.Deserialize(xmlStream);
            }
            catch (Exception e)
            {
                String s = "fail to load error:" + e.Message;
            }
            return xd;
        }

        public String UTF8ByteArrayToString(Byte[] characters)
        {
            System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
            String constructedString = encoding.GetString(characters, 0, characters.Length);
            return (constructedString);
        }

        public Byte[] StringToUTF8ByteArray(String pXmlString)
        {
            System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
            Byte[] byteArray = encoding.GetBytes(pXmlString);
            return byteArray;
        }

        /// <summary>
        /// Output is the same shape load accepts, including the dirs and files lists, so a save
        /// followed by a load gives back an equal listing.
        /// </summary>
        public String save()
        {
            String XmlizedString = "";
            try
            {
                System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
                System.Xml.Serialization.XmlSerializer xs = new System.Xml.Serialization.XmlSerializer(typeof(xmlDir));
                System.Xml.XmlTextWriter xmlTextWriter = new System.Xml.XmlTextWriter(memoryStream, System.Text.Encoding.UTF8);
                xmlTextWriter.Formatting = System.Xml.Formatting.Indented;
                xs.Serialize(xmlTextWriter, this);
                memoryStream = (System.IO.MemoryStream)xmlTextWriter.BaseStream;
                XmlizedString = UTF8ByteArrayToString(memoryStream.ToArray());
            }
            catch (Exception e)
            {
                String s = "fail to save error:" + e.Message;
            }
            return XmlizedString;
        }
    }
}
