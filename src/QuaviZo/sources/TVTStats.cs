using System;
using System.Reflection;

namespace QuaviZo.sources
{
    /// <summary>
    /// One counted answer line of an issue (built by Survey.traiteLigne): the raw line, the
    /// terminal, the date, the written answer, and a 1 in the val field of the chosen flag.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class TVTStats
    {
        public String original = "";
        public int deviceID = 0;
        public DateTime dt = new DateTime(1900, 1, 1);
        public String answer = "";
        public int val1 = 0;
        public int val2 = 0;
        public int val3 = 0;
        public int val4 = 0;
        public int val5 = 0;
        public int val6 = 0;
        public int val7 = 0;
        public int val8 = 0;
        public int val9 = 0;
        public int val10 = 0;

        public TVTStats()
        {
        }
    }
}
