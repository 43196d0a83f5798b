using System;

namespace QuaviZo.sources
{
    /// <summary>
    /// One log statistics line of a user, a row of logsStats: key (id), user, date, four counters
    /// and two texts.
    /// </summary>
    [System.Reflection.ObfuscationAttribute(Exclude = true)]
    public class logsStats
    {
        public int id;
        public int idUser;
        public DateTime dt;
        public int compteur1;
        public int compteur2;
        public int compteur3;
        public int compteur4;
        public string Param1 = "";
        public string Param2 = "";

        public logsStats()
        {
            dt = DateTime.Now;
        }
    }
}
