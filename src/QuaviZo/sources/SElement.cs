using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    /// <summary>
    /// One row of ScheduleElements: a time slot of a schedule (ScheduleID) with its items.
    /// </summary>
    [System.Reflection.ObfuscationAttribute(Exclude = true)]
    public class SElement
    {
        public int CompteurSE;
        public string SEName;
        public DateTime _StartTime;
        public DateTime _EndTime;
        public int ScheduleID;
        public string paramSE;
        public List<SEItem> _seil;

        // import: the exported id of the slot, and the level of its schedule
        public int tempId;
        public int scheduleLevel;

        public SElement()
        {
            CompteurSE = 0;
            SEName = "";
            _StartTime = new DateTime(1900, 1, 1);
            _EndTime = new DateTime(1900, 1, 1);
            ScheduleID = 0;
            paramSE = "";
            _seil = new List<SEItem>();
            tempId = 0;
            scheduleLevel = 0;
        }
    }
}
