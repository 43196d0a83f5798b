using System;
using System.Reflection;

namespace QuaviZo.sources
{
    /// <summary>
    /// One row of statsMDBSub, in the order of its columns: key (compteur), the statsMDB row it
    /// belongs to, the device, the start date and the version.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class statsMDBSub
    {
        public int counter { get; set; }
        public int statsMDBId { get; set; }
        public int idComputer { get; set; }
        public DateTime startD { get; set; }
        public int version { get; set; }

        public statsMDBSub()
        {
        }
    }
}
