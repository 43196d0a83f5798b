using System;

namespace QuaviZo.sources
{
    /// <summary>
    /// One language, a row of Languages: key, name, extension (e.g. "FR"), Default flag, flag
    /// image file name and order (column order1).
    /// </summary>
    [System.Reflection.ObfuscationAttribute(Exclude = true)]
    public class TVTLangue
    {
        public int compteur;
        public string name = "";
        public string extension = "";
        public int Default;
        public string filename = "";
        public int order;

        public TVTLangue()
        {
        }
    }
}
