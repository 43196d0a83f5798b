using System;

namespace QuaviZo.sources
{
    /// <summary>
    /// One row of IPTVChannels. name and logo have no default, so a NULL column reads back as
    /// null.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public class IPTVChannel
    {
        public int compteur = 0;
        public int number = 0;
        public string name;
        public string logo;
    }
}
