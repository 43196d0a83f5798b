using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Reflection;

namespace QuaviZo.sources
{
    /// <summary>
    /// One building (a row of the Site table) with its rooms, floors, sensors, IPX800 boards and
    /// resources. The deleted* lists hold the ids removed since the last save. lastModified is not
    /// a column: it travels inside Param1 (metArgument / faitArgument).
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class Batiment
    {
        public int id = 0;
        public int bookingElt = 0;
        public string name = "";
        public string description = "";
        public int Flags1 = 0;
        public int Flags2 = 0;
        public string Param1 = "";
        public string Param2 = "";
        public string Param3 = "";
        public string Param4 = "";
        public string Param5 = "";
        public DateTime capteurLastModified = new DateTime(1900, 1, 1);
        public int ubeeState = 0;
        public DateTime ubeeStateLastModified = new DateTime(1900, 1, 1);
        public DateTime lastModifiedEvent = new DateTime(1900, 1, 1);
        [XmlIgnore]
        public DateTime lastModified = new DateTime(1900, 1, 1);
        public bool modifs = false;
        public List<Room> Rooms = new List<Room>();
        public List<Floor> Floors = new List<Floor>();
        public List<capteur> capteurs = new List<capteur>();
        public List<IPX800> IPX800s = new List<IPX800>();
        public List<ressource> ressources = new List<ressource>();
        public List<int> deletedRooms = new List<int>();//list of deleted rooms
        public List<int> deletedFloors = new List<int>();//list of deleted floors
        public List<int> deletedCapteurs = new List<int>();//list of deleted capteurs
        public List<int> deletedIPX800s = new List<int>();//list of deleted IPX800s
        public List<int> deletedRessources = new List<int>();//list of deleted ressources

        public Batiment()
        {
        }

        /// <summary>
        /// Unpacks Param1 into lastModified (key 1, "yyyy/MM/dd HH:mm:ss"); a missing or bad value
        /// leaves the 1900-01-01 default.
        /// </summary>
        public void metArgument()//met le parametre Param1 dans les differentes variables
        {
            lastModified = new DateTime(1900, 1, 1);
            System.Globalization.CultureInfo provider = new System.Globalization.CultureInfo("fr-FR");
            if (Param1 != null && Param1 != "")
            {
                string s = getArgument(Param1, 1);
                if (s != "")
                {
                    try
                    {
                        lastModified = DateTime.ParseExact(s, "yyyy/MM/dd HH:mm:ss", provider);
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Packs lastModified back into Param1 (key 1); the 1900-01-01 default is not written.
        /// </summary>
        public void faitArgument()
        {
            Param1 = "";
            if (lastModified != new DateTime(1900, 1, 1))
            {
                System.Globalization.CultureInfo provider = new System.Globalization.CultureInfo("fr-FR");
                Param1 = addArgument(Param1, 1, lastModified.ToString("yyyy/MM/dd HH:mm:ss", provider));
            }
        }

        /// <summary>
        /// Reads key num from "num,value¤num,value" (keys ascending); "" when absent.
        /// </summary>
        public string getArgument(string source, int num)//retourne l'argument correspondant au num
        {
            int last = -1;
            int ind = -1;
            int ent = -1;
            try
            {
                if (source == null || source == "")
                    return (@"");
                do
                {
                    ind = source.IndexOf(',', last + 1);
                    if (ind == -1)
                        return (@"");
                    ent = int.Parse(source.Substring(last + 1, (ind - last - 1)));
                    if (ent > num)
                        return (@"");
                    if (ent == num)
                    {
                        last = source.IndexOf('¤', ind + 1);
                        if (last == -1)
                            return (source.Substring(ind + 1));
                        return (source.Substring(ind + 1, last - ind - 1));
                    }
                    last = source.IndexOf('¤', ind + 1);
                } while (last != -1);
            }
            catch { }
            return (@"");
        }

        public string addArgument(string source, int num, string arg)//rajoute l'argument correspondant au num
        {
            if (source == null)
                source = "";
            if (arg == null || arg == "")
                return (source);
            if (source == "")
                return (source + num.ToString() + "," + arg);
            return (source + '¤' + num.ToString() + "," + arg);
        }
    }
}
