using System;
using System.Reflection;

namespace QuaviZo.sources
{
    /// <summary>
    /// One map multi-request, a row of MapBoxMT in the order of its columns: the columns of a
    /// mapBoxItem, then authorized (0 unknown, 1 yes, 2 no), refresh period, maximum calls per
    /// day and four integer parameters.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class mapBoxMTItem
    {
        public int counter;
        public int type;
        public string param1 = "";
        public string param2 = "";
        public string param3 = "";
        public string param4 = "";
        public DateTime asked;
        public DateTime last;
        public int authorized;
        public int refreshEvery;
        public int maxCallsPerDay;
        public int iparam1;
        public int iparam2;
        public int iparam3;
        public int iparam4;

        public mapBoxMTItem()
        {
        }
    }
}
