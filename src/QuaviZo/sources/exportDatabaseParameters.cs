using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    /// <summary>
    /// A part of a database exported for an import under destScheduleLevel: the schedule levels
    /// (scheduleLevelIDs = exported levels to put directly under destScheduleLevel), their
    /// schedules, elements and items, and the media items they use.
    /// </summary>
    [System.Reflection.ObfuscationAttribute(Exclude = true)]
    public class exportDatabaseParameters
    {
        public int destScheduleLevel;
        public List<int> scheduleLevelIDs;
        public List<ScheduleLevels> scheduleLevels;
        public List<Schedule> schedules;
        public List<SElement> selements;
        public List<SEItem> seitems;
        public List<MediaItems> mediaItems;

        public exportDatabaseParameters()
        {
            destScheduleLevel = 0;
            scheduleLevelIDs = new List<int>();
            scheduleLevels = new List<ScheduleLevels>();
            schedules = new List<Schedule>();
            selements = new List<SElement>();
            seitems = new List<SEItem>();
            mediaItems = new List<MediaItems>();
        }
    }
}
