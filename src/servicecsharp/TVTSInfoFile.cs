using System;

namespace Dorrera
{
    /// <summary>
    /// One file of a publication: its name (a c:\tvtools\... path), its type (10 for a
    /// schedule), its last write time and its length (0 when unknown).
    /// </summary>
    [System.Reflection.ObfuscationAttribute(Exclude = true)]
    public class TVTSInfoFile
    {
        public string name = "";
        public int type = 0;
        public DateTime date;
        public long len = 0;
    }
}
