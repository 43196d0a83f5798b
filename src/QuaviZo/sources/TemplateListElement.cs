using System;

namespace QuaviZo.sources
{
    /// <summary>
    /// One entry of the template tree: a folder (type 1) or a template file (type 0); level is
    /// the id of the parent folder.
    /// </summary>
    [System.Reflection.ObfuscationAttribute(Exclude = true)]
    public class TemplateListElement
    {
        public int id;
        public int level;
        public string name = "";
        public int type = 0;
    }
}
