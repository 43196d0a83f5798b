using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    /// <summary>
    /// The languages to save: ldi holds the languages to insert (compteur 0) or update, ldiD the
    /// languages to delete.
    /// </summary>
    [System.Reflection.ObfuscationAttribute(Exclude = true)]
    public class HeadTVTLangue
    {
        public List<TVTLangue> ldi = new List<TVTLangue>();
        public List<TVTLangue> ldiD = new List<TVTLangue>();

        public HeadTVTLangue()
        {
        }
    }
}
