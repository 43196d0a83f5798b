using System;

namespace QuaviZo.sources
{
    /// <summary>
    /// One licence server: key, company, the two keys, its URL, the last connection (as text)
    /// and a problem code.
    /// </summary>
    [System.Reflection.ObfuscationAttribute(Exclude = true)]
    public class SLicense
    {
        public int compteur;
        public string Company = "";
        public string key1 = "";
        public string key2 = "";
        public string URL = "";
        public string LastConnexion = "";
        public int Problem;

        public SLicense()
        {
        }
    }
}
