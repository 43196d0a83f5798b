using System;

namespace QuaviZo.sources
{
    /// <summary>
    /// One change read from JournalModif: the kind of change (type), the id of the changed
    /// record (numID) and the machine that made it.
    /// </summary>
    [System.Reflection.ObfuscationAttribute(Exclude = true)]
    public class changementsBase
    {
        public int type;
        public int id;
        public int IDMachine;
    }
}
