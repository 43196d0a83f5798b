using System;
using System.Reflection;

namespace QuaviZo.sources
{
    /// <summary>
    /// One site of the GCM site list: its name, centres, opening days, hours, closures and phone.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class GCMSite
    {
        public int compteur = 0;
        public string Name = "";
        public string Centre = "";
        public string Designation = "";
        public string Centre1 = "";
        public string fermetures = "";
        public string jour = "";
        public string specialite = "";
        public string horaire = "";
        public string telephone = "";

        public GCMSite()
        {
        }
    }
}
