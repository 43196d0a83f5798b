using System;
using System.Reflection;

namespace QuaviZo.sources
{
    /// <summary>
    /// Link between a GCM site and a user.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class GCMSiteUser
    {
        public int compteur = 0;
        public int idSite = 0;
        public int idUser = 0;

        public GCMSiteUser()
        {
        }
    }
}
