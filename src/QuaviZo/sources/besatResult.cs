using System;
using System.Reflection;

namespace QuaviZo.sources
{
    /// <summary>
    /// The broadcast counts of one media (a Besat row): media id, nbreP and nbreR.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class besatResult
    {
        public int idME;
        public int nbreP;
        public int nbreR;

        public besatResult()
        {
        }
    }
}
