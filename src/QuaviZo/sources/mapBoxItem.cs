using System;
using System.Reflection;

namespace QuaviZo.sources
{
    /// <summary>
    /// One cached map lookup, a row of MapBox in the order of its columns: key (compteur), type,
    /// four text parameters (param1 the query), when it was asked and last used.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class mapBoxItem
    {
        public int counter;
        public int type;
        public string param1 = "";
        public string param2 = "";
        public string param3 = "";
        public string param4 = "";
        public DateTime asked;
        public DateTime last;

        public mapBoxItem()
        {
        }
    }
}
