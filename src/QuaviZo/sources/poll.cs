using System;
using System.Collections.Generic;
using System.Reflection;

namespace QuaviZo.sources
{
    /// <summary>
    /// The answer sessions of a survey (Survey.myPoll), one session per person answering.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class poll
    {
        public List<session> sessions = new List<session>();

        public poll()
        {
        }
    }
}
