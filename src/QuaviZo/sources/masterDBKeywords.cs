using System;

namespace QuaviZo.sources
{
    /// <summary>
    /// One row of masterDBKeywords: a keyword attached to a media database.
    /// </summary>
    [System.Reflection.ObfuscationAttribute(Exclude = true)]
    public class masterDBKeywords
    {
        public int id;
        public int databaseID;
        public string dbKeyword = "";
    }
}
