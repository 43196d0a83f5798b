/*
 * Carries one customer record as plain settable properties with no logic of its own; the
 * constructor gives every text property "" and both access dates null, so a new instance holds no
 * null strings and has no access period set.
 */
using System;

namespace QuaviZo.sources
{
    /// <summary>
    /// One row of Customers. RightStart and RightEnd (the access period) are null when unset,
    /// so the insert and update leave those columns out.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public class TVToolsResponseCustomerEVW
    {
        /// <summary>
        /// The constructor does not set the integer properties, so on a new instance they hold 0,
        /// counter included.
        /// </summary>
        public int counter { get; set; }
        public int Title { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string Town { get; set; }
        public string Zip { get; set; }
        public string State { get; set; }
        public int Country { get; set; }
        public int Language { get; set; }
        public int Location { get; set; }
        public int Tariff { get; set; }
        public int Status { get; set; }
        public string PIN { get; set; }
        public DateTime? RightStart { get; set; }
        public DateTime? RightEnd { get; set; }
        public string LocationName { get; set; }
        public string TariffName { get; set; }
        public int customerGroup { get; set; }
        public string customerGroupName { get; set; }
        public int company { get; set; }
        public string companyName { get; set; }
        public int kodiLanguage { get; set; }

        public TVToolsResponseCustomerEVW()
        {
            FirstName = "";
            LastName = "";
            Address1 = "";
            Address2 = "";
            Town = "";
            Zip = "";
            State = "";
            PIN = "";
            LocationName = "";
            TariffName = "";
            customerGroupName = "";
            companyName = "";
            // These two assignments repeat the default of a DateTime? property; a null value is
            // what marks the period as unset.
            RightStart = null;
            RightEnd = null;
        }
    }
}
