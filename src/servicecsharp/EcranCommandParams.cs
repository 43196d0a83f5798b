using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace Dorrera
{
    /// <summary>
    /// A command for QuaviZoCommand, passed in an XML file: the kind of command (typeCommande),
    /// its argument (command, e.g. a file name) and the id of the machine it is for.
    /// </summary>
    [System.Reflection.ObfuscationAttribute(Exclude = true)]
    public class EcranCommandParams
    {
        public int typeCommande = 0;
        public string command = "";
        public int ID = 0;

        /// <summary>
        /// Writes the command as XML (UTF-8) to fileName, replacing it.
        /// </summary>
        public void write(string fileName)
        {
            XmlSerializer xs = new XmlSerializer(typeof(EcranCommandParams));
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
}
