using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    /// <summary>
    /// The licence items of one level, as sent for saving: ldi holds the items to insert
    /// (compteur 0) or update, ldiD the items to delete.
    /// </summary>
    [System.Reflection.ObfuscationAttribute(Exclude = true)]
    public class TVTLicence
    {
        public int level;
        public List<TVTLicenceItem> ldi = new List<TVTLicenceItem>();
        public List<TVTLicenceItem> ldiD = new List<TVTLicenceItem>();

        public TVTLicence()
        {
        }
    }
}
