using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    /// <summary>
    /// One entry of a reportCpHead: the info lines reported for one level (reportCpHead.ajouteReportCp
    /// merges reports of the same level into one entry).
    /// </summary>
    public class reportCp
    {
        public int level = 0;
        public List<string> infos = new List<string>();

        public reportCp()
        {
        }
    }
}
