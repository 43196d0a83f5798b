using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    /// <summary>
    /// The companies a company sees (itself and the ones below it), as three parallel lists:
    /// id, master company id and name; error holds the error text ("" when none).
    /// </summary>
    [System.Reflection.ObfuscationAttribute(Exclude = true)]
    public class TVToolsResponseGetCompaniesEVW
    {
        public List<int> id = new List<int>();
        public List<int> master = new List<int>();
        public List<string> name = new List<string>();
        public string error = "";

        public TVToolsResponseGetCompaniesEVW()
        {
        }
    }
}
