/*
 * Nested data holders: synchroInfoMaster has a session id, a message and a list of synchroInfo,
 * and each synchroInfo has a name, a counter and a list of synchroInfoOne entries with a name, a
 * timestamp, a file name and an id. Constructors start strings empty, numbers at zero and lists
 * empty, so callers can add entries at once; dts is left at its default.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace QuaviZo.sources
{
    public class synchroInfoOne
    {
        public String name { get; set; }
        public DateTime dts { get; set; }
        public String file { get; set; }
        public int ids { get; set; }


        public synchroInfoOne()
        {
            name = "";
            file = "";
            ids = 0;
        }

    }

    public class synchroInfo
    {

        public String name { get; set; }
        public int fois { get; set; }
        public List<synchroInfoOne> sol { get; set; }

        public synchroInfo()
        {
            name = "";
            fois = 0;
            sol = new List<synchroInfoOne>();
        }
    }

    [global::System.Reflection.Obfuscation(Feature = "encrypt symbol names", Exclude = true)]
    [global::System.Reflection.Obfuscation(Exclude = true)]
    public class synchroInfoMaster
    {
        public List<synchroInfo> syncl { get; set; }
        public int sessionID { get; set; }
        public String mes { get; set; }


        public synchroInfoMaster()
        {
            syncl = new List<synchroInfo>();
            sessionID = 0;
            mes = "";
        }
    }
}
