using System;
using System.Reflection;

namespace QuaviZo.sources
{
    /// <summary>
    /// An entry of MediaStatsResults.smdl. No member is read or written by the code.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class statsMediaDiff
    {
        public statsMediaDiff()
        {
        }
    }
}
