using System;

namespace QuaviZo.sources
{
    /// <summary>
    /// One row of ScheduleLevels: a node of a company's tree of schedule levels (level = parent
    /// compteur, 0 for the root; masterLevel = head level of its branch).
    /// </summary>
    [System.Reflection.ObfuscationAttribute(Exclude = true)]
    public class ScheduleLevels
    {
        public int compteur;
        public int level;
        public string name;
        public string description;
        public int company_ID;
        public string paramSL;
        public string paramSL1;
        public int masterLevel;
        public int FlagsWA;

        // import: the exported id and exported parent id of the level
        public int tempId;
        public int tempLevelId;

        public ScheduleLevels()
        {
            compteur = 0;
            level = 0;
            name = "";
            description = "";
            company_ID = 0;
            paramSL = "";
            paramSL1 = "";
            masterLevel = 0;
            FlagsWA = 0;
            tempId = 0;
            tempLevelId = 0;
        }
    }
}
