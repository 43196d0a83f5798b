using System;

namespace QuaviZo.sources
{
    /// <summary>
    /// One item of a dashboard, a row of ApplicationItems: key, dashboard key, type, the id of the element shown (mid),
    /// order, name and Param1 to Param5.
    /// </summary>
    [System.Reflection.ObfuscationAttribute(Exclude = true)]
    public class TVTDashboardItem
    {
        public int compteur;
        public int dashboard;
        public int type;
        public int mid;
        public int order;
        public string name = "";
        public string Param1 = "";
        public string Param2 = "";
        public string Param3 = "";
        public string Param4 = "";
        public string Param5 = "";

        public TVTDashboardItem()
        {
        }
    }
}
