using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace Dorrera
{
    /// <summary>
    /// The list of schedules handed to QuaviZoCommand in an XML file.
    /// </summary>
    [System.Reflection.ObfuscationAttribute(Exclude = true)]
    public class TVToolsSchedule
    {
        public Item[] Items;

        /// <summary>
        /// Writes the list as XML (UTF-8) to fileName, replacing it.
        /// </summary>
        public void save(string fileName)
        {
            XmlSerializer xs = new XmlSerializer(typeof(TVToolsSchedule));
            StreamWriter sw = new StreamWriter(fileName, false, Encoding.UTF8);
            try
            {
                xs.Serialize(sw, this);
            }
            finally
            {
                sw.Close();
            }
        }
    }

    /// <summary>
    /// One schedule of a TVToolsSchedule: its file name and its type.
    /// </summary>
    [System.Reflection.ObfuscationAttribute(Exclude = true)]
    public class Item
    {
        public string name = "";
        public int type = 0;
    }
}
