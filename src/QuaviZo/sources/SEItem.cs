using System;

namespace QuaviZo.sources
{
    /// <summary>
    /// One row of ScheduleElementItems: a media item placed in a schedule element (SEID) or a
    /// schedule group, at position order.
    /// </summary>
    [System.Reflection.ObfuscationAttribute(Exclude = true)]
    public class SEItem
    {
        public int CompteurSEI;
        public int SEID;
        public int MediaItemID;
        public int typeSEI;
        public int order;
        public string _condSEI;
        public int _duration;
        public string _paramSEI;
        public int _FlagsWA;

        // level of the schedule the item belongs to, carried through copies and imports
        public int scheduleLevel;
        // a linked item is shown with its element but is not saved with it
        public bool lie;

        public SEItem()
        {
            CompteurSEI = 0;
            SEID = 0;
            MediaItemID = 0;
            typeSEI = 0;
            order = 0;
            _condSEI = "";
            _duration = 0;
            _paramSEI = "";
            _FlagsWA = 0;
            scheduleLevel = 0;
            lie = false;
        }

        /// <summary>
        /// True when every stored column of mi equals this item's; false when mi is null or any
        /// of them differs.
        /// </summary>
        public bool compare(SEItem mi)
        {
            if (mi == null) return false;
            if (CompteurSEI != mi.CompteurSEI) return false;
            if (SEID != mi.SEID) return false;
            if (MediaItemID != mi.MediaItemID) return false;
            if (typeSEI != mi.typeSEI) return false;
            if (order != mi.order) return false;
            if (_condSEI != mi._condSEI) return false;
            if (_duration != mi._duration) return false;
            if (_paramSEI != mi._paramSEI) return false;
            if (_FlagsWA != mi._FlagsWA) return false;
            return true;
        }
    }
}
