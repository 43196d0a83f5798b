using System;
using System.Reflection;

namespace QuaviZo.sources
{
    /// <summary>
    /// One row of statsDiffs, in the order of its columns: key (compteur), broadcast id, media
    /// database id, media database type and date.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class statsDiffs
    {
        public int counter;
        public int diffId;
        public int mdbId;
        public int mdbType;
        public DateTime lastModified;

        public statsDiffs()
        {
        }
    }
}
