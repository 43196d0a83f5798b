using System;
using System.Reflection;

namespace QuaviZo.sources
{
    /// <summary>
    /// One answer of a session: the question (issue id as text), the chosen answer (index as
    /// text, 0 = first choice), an optional written comment and when it was given.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class stats
    {
        public String question = "";
        public String answer = "";
        public String comment = "";
        public DateTime date = new DateTime(1900, 1, 1);

        public stats()
        {
        }
    }
}
