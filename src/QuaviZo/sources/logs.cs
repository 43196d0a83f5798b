using System;

namespace QuaviZo.sources
{
    /// <summary>
    /// One activity log line, a row of logs: key (id), type of action, the element acted on
    /// (idElt), the user, the date and two texts.
    /// </summary>
    [System.Reflection.ObfuscationAttribute(Exclude = true)]
    public class logs
    {
        public int id;
        public int type;
        public int idElt;
        public int idUser;
        public DateTime dt;
        public string Param1 = "";
        public string Param2 = "";

        public logs()
        {
            dt = DateTime.Now;
        }
    }
}
