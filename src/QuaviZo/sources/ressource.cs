using System;
using System.Reflection;

namespace QuaviZo.sources
{
    /// <summary>
    /// A resource attached to an owner (ownerType 1: ownerId is a room, 2: a building).
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class ressource
    {
        public int id = 0;
        public int ownerId = 0;
        public int ownerType = 0;
        public int Type = 0;
        public string Name = "";
        public string Param1 = "";
        public string Param2 = "";
        public string Param3 = "";
        public string Param4 = "";
        public string Param5 = "";
        public int Flags = 0;
        public bool modifs = false;

        public ressource()
        {
        }
    }
}
