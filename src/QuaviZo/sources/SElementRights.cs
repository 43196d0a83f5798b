using System;

namespace QuaviZo.sources
{
    /// <summary>
    /// One "user:right" pair of a rights list (packed in paramSEI as "12:34,45:67").
    /// </summary>
    [System.Reflection.ObfuscationAttribute(Exclude = true)]
    public class SElementRights
    {
        public int _userID;
        public int _right;

        public SElementRights()
        {
            _userID = 0;
            _right = 0;
        }
    }
}
