using System;
using System.Reflection;

namespace QuaviZo.sources
{
    /// <summary>
    /// A resource message of a room, building or booking element (a row of ressourcesMess).
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class ressourceMess
    {
        public int id = 0;
        public int idRoom = 0;
        public int idBat = 0;
        public int idBElt = 0;
        public int categorie = 0;
        public int Type = 0;
        public string Name = "";
        public string Param1 = "";
        public string Param2 = "";
        public string Param3 = "";
        public string Param4 = "";
        public string Param5 = "";
        public DateTime dt = new DateTime(1900, 1, 1);

        public ressourceMess()
        {
        }
    }
}
