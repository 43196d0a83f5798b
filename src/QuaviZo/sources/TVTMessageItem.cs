using System;

namespace QuaviZo.sources
{
    /// <summary>
    /// One message of a board, a row of MMessageItems: key, board key (dashboard), type, mid,
    /// order, name, Param1 to Param5 and its date dt (now for a new message).
    /// </summary>
    [System.Reflection.ObfuscationAttribute(Exclude = true)]
    public class TVTMessageItem
    {
        public int compteur;
        public int dashboard;
        public int type;
        public int mid;
        public int order;
        public string name = "";
        public string Param1 = "";
        public string Param2 = "";
        public string Param3 = "";
        public string Param4 = "";
        public string Param5 = "";
        public DateTime dt;

        public TVTMessageItem()
        {
            dt = DateTime.Now;
        }
    }
}
