using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    /// <summary>
    /// One message board or directory, a row of MMessages: key, company, name, databases, parent
    /// level, Param1 to Param5 and dirType (1 for a directory). When saving its items, ldi holds
    /// the items to insert (compteur 0) or update and ldiD the items to delete.
    /// </summary>
    [System.Reflection.ObfuscationAttribute(Exclude = true)]
    public class TVTMessage
    {
        public int compteur;
        public int company_ID;
        public string name = "";
        public string Bdds = "";
        public int level;
        public string Param1 = "";
        public string Param2 = "";
        public string Param3 = "";
        public string Param4 = "";
        public string Param5 = "";
        public int dirType;
        public List<TVTMessageItem> ldi = new List<TVTMessageItem>();
        public List<TVTMessageItem> ldiD = new List<TVTMessageItem>();

        public TVTMessage()
        {
        }
    }
}
