using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    /// <summary>
    /// One row of Schedules (CompteurS, SName, SDay, SDefaultSchedule, SType, SDValid, SLevel,
    /// lastModified) with its elements in sel. STypeTrouve and TrouveCompteurS tell how a lookup
    /// found it: 0 exact, 1 through SDefaultSchedule (TrouveCompteurS = the referencing row), 2
    /// weekday, 3 general, 4 same as the entry at index TrouveCompteurS.
    /// </summary>
    [System.Reflection.ObfuscationAttribute(Exclude = true)]
    public class Schedule
    {
        public int CompteurS;
        public string SName;
        public DateTime SDay;
        public int SDefaultSchedule;
        public int SType;
        // 1901-01-01 means no end date
        public DateTime SDValid;
        public int SLevel;
        public DateTime lastModified;

        public int STypeTrouve;
        public int TrouveCompteurS;

        public List<SElement> sel;

        // import: the exported id and level of the schedule
        public int tempId;
        public int tempLevelId;

        public Schedule()
        {
            CompteurS = 0;
            SName = "";
            SDay = new DateTime(1900, 1, 1);
            SDefaultSchedule = 0;
            SType = 0;
            SDValid = new DateTime(1901, 1, 1);
            SLevel = 0;
            lastModified = new DateTime(1900, 1, 1);
            STypeTrouve = 0;
            TrouveCompteurS = 0;
            sel = new List<SElement>();
            tempId = 0;
            tempLevelId = 0;
        }

        /// <summary>
        /// Copy of the header and of the element list; the elements themselves are shared.
        /// </summary>
        public Schedule copySchedule()
        {
            Schedule s = new Schedule();
            s.CompteurS = CompteurS;
            s.SName = SName;
            s.SDay = SDay;
            s.SDefaultSchedule = SDefaultSchedule;
            s.SType = SType;
            s.SDValid = SDValid;
            s.SLevel = SLevel;
            s.lastModified = lastModified;
            s.STypeTrouve = STypeTrouve;
            s.TrouveCompteurS = TrouveCompteurS;
            s.tempId = tempId;
            s.tempLevelId = tempLevelId;
            if (sel != null)
                s.sel = new List<SElement>(sel);
            else
                s.sel = null;
            return s;
        }
    }
}
