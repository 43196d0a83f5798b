using System;

namespace QuaviZo.sources
{
    /// <summary>
    /// One device (player PC, Android, Samsung, HTML5...), a row of Computers in the order of its
    /// columns: key, name, machine code, type, company, description, maintenance access, S1 (its
    /// schedule level name), S2 to S6 (S3 last activity, S4 and S5 packed arguments) and level.
    /// </summary>
    [System.Reflection.ObfuscationAttribute(Exclude = true)]
    public class TVToolsResponseComputersEVW
    {
        public int counterID;
        public string PCName = "";
        public string machineCode = "";
        public int type;
        public int company_ID;
        public string Description = "";
        public int MaintenanceType;
        public string MaintenanceLogin = "";
        public string MaintenancePassword = "";
        public string MaintenanceName = "";
        public string S1 = "";
        public string S2 = "";
        public string S3 = "";
        public string S4 = "";
        public string S5 = "";
        public string S6 = "";
        public int level;

        public TVToolsResponseComputersEVW()
        {
        }
    }
}
