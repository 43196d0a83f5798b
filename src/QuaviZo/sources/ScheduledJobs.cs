using System;

namespace QuaviZo.sources
{
    /// <summary>
    /// One scheduled job of a company, a row of scheduledJobs: key, company, level, name, type,
    /// recurrence (type and interval), the dates (null when unset: the writers then store their
    /// own defaults) and Param1 to Param5.
    /// </summary>
    [System.Reflection.ObfuscationAttribute(Exclude = true)]
    public class ScheduledJobs
    {
        public int compteur;
        public int company_ID;
        public int level;
        public string name = "";
        public int type;
        public int recurType;
        public int recurInterval;
        public DateTime? beginDate;
        public DateTime? endDate;
        public DateTime? jobDate;
        public DateTime? lastExecuted;
        public string Param1 = "";
        public string Param2 = "";
        public string Param3 = "";
        public string Param4 = "";
        public string Param5 = "";

        public ScheduledJobs()
        {
        }
    }
}
