using System;

namespace QuaviZo.sources
{
    /// <summary>
    /// One company of the companies tree, a row of Companies: key, name, password, parent level
    /// and the password asked when a device registers.
    /// </summary>
    [System.Reflection.ObfuscationAttribute(Exclude = true)]
    public class CompaniesLevels
    {
        public int compteur;
        public string name = "";
        public string password = "";
        public int level;
        public string passwordforRegister = "";

        public CompaniesLevels()
        {
        }
    }
}
