using System;

namespace QuaviZo.sources
{
    /// <summary>
    /// One computer of the fleet, a row of Computers: key, company, name, type, machine code, MAC
    /// address, schedule level, Param1 to Param5, last change, its device key (compteurEVW), order
    /// and warranty dates, serial and order numbers, site and state. Unset dates hold
    /// 1900-01-01, which SQL Server's datetime accepts.
    /// </summary>
    [System.Reflection.ObfuscationAttribute(Exclude = true)]
    public class TVTComputer
    {
        public int compteur;
        public int company_ID;
        public string PCName = "";
        public int type;
        public string machineCode = "";
        public string MAC = "";
        public int Level;
        public string Param1 = "";
        public string Param2 = "";
        public string Param3 = "";
        public string Param4 = "";
        public string Param5 = "";
        public DateTime lastModified;
        public int compteurEVW;
        public DateTime dateCommande;
        public DateTime dateFinGarantie;
        public string numeroSerie = "";
        public string numeroCommande = "";
        public string site = "";
        public int state;

        public TVTComputer()
        {
            lastModified = DateTime.Now;
            dateCommande = new DateTime(1900, 1, 1);
            dateFinGarantie = new DateTime(1900, 1, 1);
        }
    }
}
