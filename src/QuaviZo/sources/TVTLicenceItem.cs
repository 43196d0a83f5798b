using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace QuaviZo.sources
{
    /// <summary>
    /// One row of Licences: key, level, name and three parameter texts. Param1 holds numbered
    /// arguments ("1,value¤2,value", see basicParametersClass), unpacked by putArgument.
    /// </summary>
    [System.Reflection.ObfuscationAttribute(Exclude = true)]
    public class TVTLicenceItem : basicParametersClass
    {
        public int compteur;
        public int level;
        public string name = "";
        public string Param1 = "";
        public string Param2 = "";
        public string Param3 = "";

        /// <summary>
        /// The arguments of Param1 by number: arguments[n - 1] is argument n ("" when absent).
        /// Filled by putArgument.
        /// </summary>
        [XmlIgnore]
        public List<string> arguments = new List<string>();

        public TVTLicenceItem()
        {
        }

        /// <summary>
        /// Unpacks the numbered arguments of Param1 into arguments, up to the highest number
        /// present; a null or empty Param1 leaves the list empty.
        /// </summary>
        public void putArgument()
        {
            arguments = new List<string>();
            if ((Param1 == null) || (Param1 == "")) return;
            int max = 0;
            foreach (string part in Param1.Split('¤'))
            {
                int j = part.IndexOf(',');
                int n;
                if ((j > 0) && Int32.TryParse(part.Substring(0, j), out n) && (n > max)) max = n;
            }
            for (int num = 1; num <= max; num++)
            {
                arguments.Add(getArgument(Param1, num));
            }
        }
    }
}
