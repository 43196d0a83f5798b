using System;
using System.Reflection;

namespace QuaviZo.sources
{
    /// <summary>
    /// One floor of a building (a row of the Floor table; idBat is the Site.compteur), with up to
    /// three plan images and a mask.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class Floor
    {
        public int id = 0;
        public int idBat = 0;
        public string name = "";
        public string description = "";
        public int order = 0;
        public int planID = 0;
        public string planName = "";
        public string Param1 = "";
        public string Param2 = "";
        public string Param3 = "";
        public string Param4 = "";
        public string Param5 = "";
        public string planName2 = "";
        public int planID2 = 0;
        public string planMask = "";
        public int planID3 = 0;
        public DateTime lastModified = new DateTime(1900, 1, 1);
        public bool modifs = false;

        public Floor()
        {
        }
    }
}
