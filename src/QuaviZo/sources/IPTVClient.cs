/*
 * Holds the plain data records for guests, rooms, countries, devices and channel list entries,
 * mostly as public fields so that XML serialization writes them, while members marked XmlIgnore
 * are left out. Several classes pair a copy method, which builds a new instance field by field,
 * with a compare method that checks the same fields, so a caller can take a snapshot of a record
 * and later tell whether it has changed. IPTVLocation holds an IPTVClient2 and hands the copying
 * and comparing of that guest to the guest's own methods. Sorting through IComparable orders
 * guests by last name or by arrival date, countries by name, and channel list entries by channel
 * number.
 */
using System;

using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;	



namespace QuaviZo.sources
{
    /// <summary>
    /// Guest record whose arrival and departure dates are kept as strings, as they are held by a
    /// room in IPTVLocation.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public class IPTVClient2 : INotifyPropertyChanged, IComparable
    {
        public int civilite = 0;

        public string civilitePMS;


        public string firstName = "";
        public string lastName = "";


        public string langue = "";
        public string arrivalDate = "";
        public string departureDate = "";


        public event PropertyChangedEventHandler PropertyChanged;

        // Create the OnPropertyChanged method to raise the event
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Casting means any argument that is not an IPTVClient2 throws, and a null one throws when
        /// lastName is read; String.Compare is culture-aware and puts a null lastName before any
        /// string, so "Dupont" sorts before "Martin".
        /// </summary>
        int IComparable.CompareTo(object obj)
        {
            IPTVClient2 d = (IPTVClient2)obj;
            return String.Compare(this.lastName, d.lastName);
        }


        /// <summary>
        /// Strings are immutable, so sharing their references still gives a copy that is
        /// independent of this one.
        /// </summary>
        public IPTVClient2 copy()
        {

            IPTVClient2 c = new IPTVClient2()
            {
                civilite = civilite,
                civilitePMS = civilitePMS,

                firstName = firstName,
                lastName = lastName,


                langue = langue,
                arrivalDate = arrivalDate,
                departureDate = departureDate
            };

            return c;
        }

        /// <summary>
        /// The fields checked here are the same ones copy sets, so a fresh copy always compares
        /// equal; string == is case-sensitive, so "anne" and "Anne" differ.
        /// </summary>
        public Boolean compare(IPTVClient2 c)
        {
            if (c.civilite != civilite) return false;
            if (c.civilitePMS != civilitePMS) return false;

            if (c.firstName != firstName) return false;
            if (c.lastName != lastName) return false;


            if (c.langue != langue) return false;
            if (c.arrivalDate != arrivalDate) return false;
            if (c.departureDate != departureDate) return false;

            return true;
        }

    }



    /// <summary>
    /// Guest record with real DateTime dates, plus the location and the source file it came from.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public class IPTVClient3 : IComparable
    {
        public int civilite = 0;

        public string civilitePMS;

        public string firstName = "";
        public string lastName = "";
        public string langue = "";
        public string location = "";
        public string sourceFile = "";

        /// <summary>
        /// If never set, these hold DateTime.MinValue, so such guests sort first.
        /// </summary>
        public DateTime arrivalDate;
        public DateTime departureDate;

        int IComparable.CompareTo(object obj)
        {
            IPTVClient3 d = (IPTVClient3)obj;
            return this.arrivalDate.CompareTo(d.arrivalDate);
        }

        public IPTVClient3 copy()
        {

            IPTVClient3 c = new IPTVClient3()
            {
                civilite = civilite,
                civilitePMS = civilitePMS,

                firstName = firstName,
                lastName = lastName,


                langue = langue,
                arrivalDate = arrivalDate,
                departureDate = departureDate,
                location = location,
                sourceFile = sourceFile
            };

            return c;
        }



    }

    [System.Reflection.Obfuscation(Exclude = true)]
    public class IPTVLocation: INotifyPropertyChanged

    {
        public int compteur = 0;

        public string name = "";
        public string namePMS = "";
        public string description = "";
        /// <summary>
        /// Only the device ids are serialized; the device objects and the display string below are
        /// rebuilt elsewhere and skipped by XmlIgnore.
        /// </summary>
        public List<Int32> idDevices = new List<int>();
        public IPTVClient2 client = new IPTVClient2();

        [XmlIgnore]
        public string listDevices = "";
        [XmlIgnore]
        public List<everyWhereDatas> Devices = new List<everyWhereDatas>();

        public event PropertyChangedEventHandler PropertyChanged;

        // Create the OnPropertyChanged method to raise the event
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// compteur and Devices are not carried over, so the copy starts with compteur 0 and an
        /// empty Devices list.
        /// </summary>
        public IPTVLocation copy()
        {
            IPTVLocation l = new IPTVLocation();

            l.name = this.name;
            l.description = this.description;
            l.namePMS = this.namePMS;

            // The nested guest and the id list are both new objects, so adding id 7 to the copy's
            // list leaves this location's list unchanged.
            l.client = this.client.copy();
            l.idDevices = new List<int>();
            if (this.idDevices.Count > 0)
            {
                for (int i = 0; i < this.idDevices.Count; i++)
                {
                    l.idDevices.Add(this.idDevices[i]);
                }
            }
            return l;
        }

        public Boolean compare(IPTVLocation l)
        {
            if (l.name != this.name) return false;
            if (l.description != this.description) return false;
            if (l.name != this.name) return false;
            if (l.description != this.description) return false;
            if (l.namePMS != this.namePMS) return false;
            // Checking the counts first keeps the index loop below within range of both lists;
            // order counts, so [1,2] and [2,1] are not equal.
            if (l.idDevices.Count != this.idDevices.Count) return false;
            if (l.idDevices.Count > 0)
            {
                for (int i = 0; i < l.idDevices.Count; i++)
                {
                    if (l.idDevices[i] != this.idDevices[i]) return false;
                }
            }

            // The guest is checked last and through its own compare, so a room matches only if its
            // guest data matches as well.
            return this.client.compare(l.client);

        }
    }

    /// <summary>
    /// Country entry with a counter, ordered by name.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public class IPTVCountry : INotifyPropertyChanged, IComparable
    {
        public string name = "";
        public int compteur = 0;

        /// <summary>
        /// These properties wrap the fields for data binding and are skipped by the serializer so
        /// each value is written only once, through its field.
        /// </summary>
        [XmlIgnore]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        [XmlIgnore]
        public Int32 Compteur
        {
            get { return compteur; }
            set { compteur = value; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        // Create the OnPropertyChanged method to raise the event
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        int IComparable.CompareTo(object obj)
        {
            IPTVCountry d = (IPTVCountry)obj;
            return String.Compare(this.name, d.name);
        }

    }

    /// <summary>
    /// Named device whose copy and compare cover only name and description.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public class IPTVDevice: INotifyPropertyChanged
    {
        public int compteur = 0;

        public string name = "";
        public string description = "";
        [XmlIgnore]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        [XmlIgnore]
        public string Description
        {
            get { return description; }
            set { description = value; }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// compteur is not copied, so the new device starts at 0.
        /// </summary>
        public IPTVDevice copy()
        {
            IPTVDevice d = new IPTVDevice()
            {
                name = this.name,
                description = this.description
            };
            return d;
        }

        public Boolean compare(IPTVDevice d)
        {
            if (d.name != this.name) return false;
            if (d.description != this.description) return false;
            return true;
        }

    }

    /// <summary>
    /// Wraps a customer response object; since that object is XmlIgnore, nothing of this class is
    /// written by the serializer.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public class IPTVClient : INotifyPropertyChanged

    {
       

        [XmlIgnore]
        public TVToolsResponseCustomerEVW client = new TVToolsResponseCustomerEVW();

       
        [XmlIgnore]
        public string Name
        {
            // The display name is the last name, a space, then the first name, e.g. LastName
            // "Martin" and FirstName "Anne" give "Martin Anne".
            get { return client.LastName + " " + client.FirstName; }
            // The assigned value is discarded; setting Name only raises the notification so bound
            // views read the getter again.
            set { OnPropertyChanged("Name"); }
        }


        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

    }

    /// <summary>
    /// Channel list entry that sorts by the number of the channel it points to.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public class IPTVChannelList : INotifyPropertyChanged, IComparable
    {
        public int compteur = 0;
        public string name = "";

        public IPTVChannel iptv;


        [XmlIgnore]
        public Int32 Compteur
        {
            get { return compteur; }
            set { compteur = value; }
        }

        [XmlIgnore]
        public string Name
        {
            get { return name; }
            // Unlike Compteur, changing Name notifies listeners.
            set { name = value; OnPropertyChanged("Name"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Ascending by iptv.number: if this entry has number 5 and the other has 12, the result is
        /// -1, so 5 comes first; an entry whose iptv is null throws here.
        /// </summary>
        int IComparable.CompareTo(object obj)
        {
            IPTVChannelList browse = (IPTVChannelList)obj;
            if (browse.iptv.number > this.iptv.number) return -1;
            if (browse.iptv.number < this.iptv.number) return +1;

            return 0;

        }

    }

}
