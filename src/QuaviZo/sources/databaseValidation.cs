using System;

namespace QuaviZo.sources
{
    /// <summary>
    /// One row of databaseValidation (columns compteur, databaseId, databaseLevelId, type,
    /// databaseName, dt, Param1, Param2, recordId).
    /// </summary>
    [System.Reflection.ObfuscationAttribute(Exclude = true)]
    public class databaseValidation
    {
        public int id;
        public int databaseId;
        public int databaseLevelId;
        public int type;
        public string databaseName = "";
        public DateTime dt = new DateTime(1900, 1, 1);
        public string Param1 = "";
        public string Param2 = "";
        public int recordId;
    }
}
