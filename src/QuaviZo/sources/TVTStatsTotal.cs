using System;
using System.Reflection;

namespace QuaviZo.sources
{
    /// <summary>
    /// Totals of an issue over the counted lines: val1..val10 count the answers per choice and
    /// total counts them all.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class TVTStatsTotal
    {
        public int total = 0;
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

        public TVTStatsTotal()
        {
        }
    }
}
