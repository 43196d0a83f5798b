using System;
using System.Reflection;

namespace QuaviZo.sources
{
    /// <summary>
    /// One notable unit entry of the CCF tables: a name, date, unit, text (Objet), its colour and
    /// text style, and its place in the list.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class CCFUniteNotable
    {
        public int compteur = 0;
        public string Name = "";
        public DateTime dt = new DateTime(1900, 1, 1);
        public string unite = "";
        public string Objet = "";
        public int Color = 0;
        public int styleText = 0;
        public int order = 0;

        public CCFUniteNotable()
        {
        }
    }
}
