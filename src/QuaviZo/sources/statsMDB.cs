using System;
using System.Reflection;

namespace QuaviZo.sources
{
    /// <summary>
    /// One row of statsMDB, in the order of its columns: key (compteur), media database id and
    /// name, record id in it, title and last change.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class statsMDB
    {
        public int counter { get; set; }
        public int mdbId { get; set; }
        public string mdbName { get; set; }
        public int mdbRecordId { get; set; }
        public string Title { get; set; }
        public DateTime lastModified { get; set; }

        public statsMDB()
        {
            mdbName = "";
            Title = "";
        }
    }
}
