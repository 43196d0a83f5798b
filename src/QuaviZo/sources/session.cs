using System;
using System.Collections.Generic;
using System.Reflection;

namespace QuaviZo.sources
{
    /// <summary>
    /// One answer session: its answers in order (statsList[0].date dates the session) and its
    /// parameter values, in the order of Survey.myParams.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class session
    {
        public List<stats> statsList = new List<stats>();
        public List<String> paramsList = new List<String>();

        public session()
        {
        }
    }
}
