using System;

namespace QuaviZo.sources
{
    /// <summary>
    /// One row of EmergencyTimes: a time range attached to a record of a media database.
    /// </summary>
    [System.Reflection.ObfuscationAttribute(Exclude = true)]
    public class EmergencyTimes
    {
        public int compteur;
        public int databaseID;
        public int recordID;
        public DateTime dtStart = new DateTime(1900, 1, 1);
        public DateTime dtEnd = new DateTime(1900, 1, 1);
        public string Param1 = "";
        public string Param2 = "";
        public string Param3 = "";
        public string Param4 = "";
    }
}
