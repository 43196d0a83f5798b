using System;

namespace Dorrera
{
    /// <summary>
    /// The answer of the web service's generic calls: res holds the answer serialized to XML and
    /// zipped (masterTVTClass.zipString or zipString2), null when there is none; error the error
    /// text ("" when none); s1 and s2 extra texts (the encoder's status files).
    /// </summary>
    [System.Reflection.ObfuscationAttribute(Exclude = true)]
    public class TVToolsResponseByte
    {
        public byte[] res;
        public string error;
        public string s1;
        public string s2;
    }
}
