using System;

namespace QuaviZo.sources
{
    /// <summary>
    /// One row of usersgroups: key, name, description, log flag, then the rights flags, read into
    /// Rights[1] to Rights[39] (Rights[0] is not used).
    /// </summary>
    [System.Reflection.ObfuscationAttribute(Exclude = true)]
    public class TVTUserGroup
    {
        public int Compteur;
        public string Name = "";
        public string description = "";
        public int log;
        public bool[] Rights = new bool[40];

        public TVTUserGroup()
        {
        }
    }
}
