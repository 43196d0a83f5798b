using System;
using System.Collections.Generic;
using System.Reflection;

namespace QuaviZo.sources
{
    /// <summary>
    /// One bookable room (a row of the Room table; site is the Site.compteur of its building).
    /// occupied, clign and clign1 are stored as ints in the table (0 = false).
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class Room
    {
        public int id = 0;
        public int site = 0;
        public string name = "";
        public string description = "";
        public string calendarName = "";
        public string calendarId = "";
        public string user = "";
        public string password = "";
        public int type = 0;
        public int capacity = 0;
        public int Flags1 = 0;
        public int Flags2 = 0;
        public int logoID = 0;
        public string logo = "";
        public int mid = 0;
        public int order = 0;
        public string Param1 = "";
        public string Param2 = "";
        public string Param3 = "";
        public string Param4 = "";
        public string Param5 = "";
        public string Param6 = "";
        public DateTime lastStat = new DateTime(1900, 1, 1);
        public DateTime lastError = new DateTime(1900, 1, 1);
        public string signageName = "";
        public bool occupied = false;
        public DateTime lastModifiedEvent = new DateTime(1900, 1, 1);
        public bool clign = false;
        public bool clign1 = false;
        // runtime links set when the building is loaded: booking element, occupancy sensor, light sensor
        public int idBElt = 0;
        public int idCapteur = 0;
        public int idCapteurLum = 0;
        public bool modifs = false;
        public List<ressource> ressources = new List<ressource>();

        public Room()
        {
        }
    }
}
