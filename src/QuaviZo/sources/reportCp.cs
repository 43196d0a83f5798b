/*
 * Collects report entries and merges duplicates. reportCpHead folds entries that share a level
 * into one entry, while reportCpHead1 keeps only the first entry for each compteur. Both scan the
 * list linearly on every insertion.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace QuaviZo.sources
{ 
    //classe qui stocke le compte rendu paraserveur
    public class reportCpHead
    {
        public List<reportCp> items = new List<reportCp>();

        /// <summary>
        /// Merges only cp.infos[0] into the existing entry with the same level, so cp must carry at
        /// least one info. For example, adding two entries at level 2 leaves a single item with two
        /// infos.
        /// </summary>
        public void ajouteReportCp(reportCp cp)
        {
            if (items.Count != 0)
            { 
                for (int i = 0; i < items.Count; i++)
                {
                    if (cp.level == items[i].level)
                    {
                        items[i].infos.Add(cp.infos[0]);
                        return;
                    }
                }
            }
            items.Add(cp);
        }
    }

    public class reportCp1 : IComparable
    {
        public int compteur;
        public string name;
        public string levelName;
        public int state = 0;

        /// <summary>
        /// Orders entries alphabetically by name.
        /// </summary>
        int IComparable.CompareTo(Object obj)
        {
            reportCp1 tab = (reportCp1)obj;
            return (String.Compare(this.name, tab.name));
        }
    }

    public class reportCpHead1
    {
        public List<reportCp1> items = new List<reportCp1>();

        /// <summary>
        /// An entry whose compteur is already present is dropped, so the first one added wins.
        /// </summary>
        public void ajouteReportCp(reportCp1 cp)
        {
            if (items.Count != 0)
            {
                for (int i = 0; i < items.Count; i++)
                {
                    if (cp.compteur == items[i].compteur)
                        return;
                }
            }
            items.Add(cp);
        }
    }
}
