/*
 * Holds record classes for query results, query criteria, directory entries, zones, log lines and
 * jobs, most of them bindable through INotifyPropertyChanged. Each bindable class keeps its state
 * in public underscore fields, which XmlSerializer writes, while the matching properties carry
 * XmlIgnore so a value is not written twice. UI bindings should go through the properties, because
 * only the property setters raise PropertyChanged; writing a field directly changes the value
 * silently. RechercheElementInfo exposes some integer fields as booleans, with -1 standing for
 * true. Every event uses the same lock-free add and remove loop on a private delegate field.
 */
using System;
using System.Xml.Serialization;
using System.Reflection;
using System.Threading;
using System.Data.SqlServerCe;
using System.ServiceProcess;
using System.Timers;
using System.ComponentModel;
using ICSharpCode.SharpZipLib.Zip;
using System.Net.Mail;
using System.Security.Cryptography.X509Certificates;

namespace QuaviZo.sources
{
    /// <summary>
    /// A result column with numeric, date and string slots side by side; valString starts as an
    /// empty string rather than null, and valDate starts as default(DateTime) until assigned.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public class RechercheElementResColumn
    {
        public int id;
        public int numQuery;
        public int type;
        public int valNum;
        public DateTime valDate;
        public string valString = "";
    }

    /// <summary>
    /// A result row: its id plus a column array that stays null until something assigns it.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public class RechercheElementRes
    {
        public int id;
        public RechercheElementResColumn[] columns;
    }

    /// <summary>
    /// Flat criterion record with public fields only; it raises no change notices, so bound views
    /// will not refresh when it changes.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public class RechercheElementInfoT
    {
        public int numeroChamp;
        public int type;
        public int sort;
        public int andOr;
        public string myQuery = "";
    }

    /// <summary>
    /// Bindable criterion whose fields are serialized and whose properties notify listeners on
    /// every set, even when the new value equals the old one.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public class RechercheElementInfo : INotifyPropertyChanged
    {
        public Champs _mChamps;
        /// <summary>
        /// Each new instance captures the current time here; XmlSerializer overwrites it only when
        /// the XML holds a _dt element.
        /// </summary>
        public DateTime _dt = DateTime.Now;
        public string _textToSearch = "";
        public int _critere;
        public int _type;
        public int _categorie;
        public RensListe _rens;
        public int _numToSearch;
        public int _sort;
        public int _andOr;

        [NonSerialized]
        private PropertyChangedEventHandler ch;
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                // Read the list, build a combined delegate, and publish it only if ch still holds
                // what was read; if another thread changed ch in between, CompareExchange returns
                // the newer list and the loop retries with it.
                PropertyChangedEventHandler orig, prev;
                orig = ch;
                do
                {
                    prev = orig;
                    orig = System.Threading.Interlocked.CompareExchange(ref ch, prev + value, prev);
                } while (orig != prev);
            }

            remove
            {
                // Same retry loop as add, but subtracting the handler; removing a handler that was
                // never added leaves the list as it was.
                PropertyChangedEventHandler orig, prev;
                orig = ch;
                do
                {
                    prev = orig;
                    orig = System.Threading.Interlocked.CompareExchange(ref ch, prev - value, prev);
                } while (orig != prev);
            }
        }
        /// <summary>
        /// Raises PropertyChanged with the given name, or does nothing when no handler is attached.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (ch != null)
                ch(this, new PropertyChangedEventArgs(propertyName));
        }
        [XmlIgnore()]
        public int critere
        {
            get { return _critere; }
            set { _critere = value; OnPropertyChanged("critere"); }
        }

        [XmlIgnore()]
        public bool myBool
        {
            get { bool rrt = false; if (_numToSearch == -1) { rrt = true; } return rrt; }
            set
            {
                // Resetting to 0 first means that setting false stores 0, erasing whatever number
                // was there; with _numToSearch at 5, setting false leaves 0 and setting true
                // leaves -1.
                _numToSearch = 0;
                try
                {
                    bool b = value;
                    if (b == true) { _numToSearch = -1; }
                }
                catch { }
                OnPropertyChanged("myBool");
            }
        }
        [XmlIgnore()]
        public bool mySort
        {
            get { bool rrt = false; if (_sort == -1) { rrt = true; } return rrt; }
            set
            {
                _sort = 0;
                try
                {
                    bool b = value;
                    if (b == true) { _sort = -1; }
                }
                catch { }
                OnPropertyChanged("mySort");
            }
        }
        [XmlIgnore()]
        public bool myAndOr
        {
            get { bool rrt = false; if (_andOr == -1) { rrt = true; } return rrt; }
            set
            {
                _andOr = 0;
                try
                {
                    bool b = value;
                    if (b == true) { _andOr = -1; }
                }
                catch { }
                OnPropertyChanged("myAndOr");
            }
        }

        [XmlIgnore()]
        public int categorie
        {
            get { return _categorie; }
            set { _categorie = value; OnPropertyChanged("categorie"); }
        }
        [XmlIgnore()]
        public int type
        {
            get { return _type; }
            set { _type = value; OnPropertyChanged("type"); }
        }
        [XmlIgnore()]
        public Champs mChamps
        {
            get { return _mChamps; }
            set { _mChamps = value; OnPropertyChanged("mChamps"); }
        }
        [XmlIgnore()]
        public RensListe rens
        {
            get { return _rens; }
            set { _rens = value; OnPropertyChanged("rens"); }
        }
        [XmlIgnore()]
        public DateTime dt
        {
            get { return _dt; }
            set { _dt = value; OnPropertyChanged("dt"); }
        }
        [XmlIgnore()]
        public string textToSearch
        {
            get { return _textToSearch; }
            set { _textToSearch = value; OnPropertyChanged("textToSearch"); }
        }
    }

    /// <summary>
    /// Bindable named entry with two flags, sortable by _dirName through IComparable.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public class CommonDirInfo : INotifyPropertyChanged, IComparable
    {
        public string _dirName = "";
        public string _idt = "";
        public string _rens = "";
        public bool _checked;
        public bool _canSave;
        public int _id;

        /// <summary>
        /// Excluded from XML, so after deserialization it is false.
        /// </summary>
        [XmlIgnore]
        public bool done;

        /// <summary>
        /// Excluded from XML, so after deserialization it is null.
        /// </summary>
        [XmlIgnore]
        public Room r;

        [NonSerialized]
        private PropertyChangedEventHandler ci;
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                PropertyChangedEventHandler orig, prev;
                orig = ci;
                do
                {
                    prev = orig;
                    orig = System.Threading.Interlocked.CompareExchange(ref ci, prev + value, prev);
                } while (orig != prev);
            }

            remove
            {
                PropertyChangedEventHandler orig, prev;
                orig = ci;
                do
                {
                    prev = orig;
                    orig = System.Threading.Interlocked.CompareExchange(ref ci, prev - value, prev);
                } while (orig != prev);
            }
        }
        protected void OnPropertyChanged(string propertyName)
        {
            if (ci != null)
                ci(this, new PropertyChangedEventArgs(propertyName));
        }

        [XmlIgnore()]
        public bool myBool
        {
            get { return _checked; }
            set
            {
                _checked = false;
                try
                {
                    bool b = value;
                    _checked = b;
                }
                catch { }
                OnPropertyChanged("myBool");
            }
        }
        [XmlIgnore()]
        public bool myBool1
        {
            get { return _canSave; }
            set
            {
                _canSave = false;
                try
                {
                    bool b = value;
                    _canSave = b;
                }
                catch { }
                OnPropertyChanged("myBool1");
            }
        }
        [XmlIgnore()]
        public string dirName
        {
            get { return _dirName; }
            set { _dirName = value; OnPropertyChanged("dirName"); }
        }
        /// <summary>
        /// Orders by _dirName with String.Compare, which is culture-sensitive and sorts a null name
        /// before any other. Passing an object that is not a CommonDirInfo throws
        /// InvalidCastException, and passing null throws NullReferenceException on o._dirName.
        /// </summary>
        int IComparable.CompareTo(object obj)
        {
            CommonDirInfo o = (CommonDirInfo)obj;
            return String.Compare(_dirName, o._dirName);
        }

    }

    /// <summary>
    /// Zone record; only text, mid, typed and nomZone have notifying properties, so _numeroZone,
    /// _tx, _ty, _maxx and _maxy change only through their fields and raise no notice.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public class MZElementInfo : INotifyPropertyChanged
    {
        public string _text = "";
        public int _mid;
        public int _typed;
        public string _nomZone = "";
        public int _numeroZone;

        public int _tx;
        public int _ty;
        public int _maxx;
        public int _maxy;

        /// <summary>
        /// Excluded from XML, so it is false after deserialization.
        /// </summary>
        [XmlIgnore]
        public bool modeSpecial;

        [NonSerialized]
        private PropertyChangedEventHandler cj;
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                PropertyChangedEventHandler orig, prev;
                orig = cj;
                do
                {
                    prev = orig;
                    orig = System.Threading.Interlocked.CompareExchange(ref cj, prev + value, prev);
                } while (orig != prev);
            }

            remove
            {
                PropertyChangedEventHandler orig, prev;
                orig = cj;
                do
                {
                    prev = orig;
                    orig = System.Threading.Interlocked.CompareExchange(ref cj, prev - value, prev);
                } while (orig != prev);
            }
        }
        protected void OnPropertyChanged(string propertyName)
        {
            if (cj != null)
                cj(this, new PropertyChangedEventArgs(propertyName));
        }

        [XmlIgnore()]
        public int mid
        {
            get { return _mid; }
            set { _mid = value; OnPropertyChanged("mid"); }
        }
        [XmlIgnore()]
        public int typed
        {
            get { return _typed; }
            set { _typed = value; OnPropertyChanged("typed"); }
        }
        [XmlIgnore()]
        public string text
        {
            get { return _text; }
            set { _text = value; OnPropertyChanged("text"); }
        }
        [XmlIgnore()]
        public string nomZone
        {
            get { return _nomZone; }
            set { _nomZone = value; OnPropertyChanged("nomZone"); }
        }
    }

    /// <summary>
    /// Log entry for display; its fields are filled directly and its properties are read-only in
    /// effect.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public class logFileLine : INotifyPropertyChanged
    {
        /// <summary>
        /// No initializer, so _title is null until assigned, unlike the empty-string defaults used
        /// elsewhere in this file.
        /// </summary>
        public string _title;
        public DateTime _date;
        public DateTime _time;
        public DateTime _dateTime;

        [NonSerialized]
        private PropertyChangedEventHandler ck;
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                PropertyChangedEventHandler orig, prev;
                orig = ck;
                do
                {
                    prev = orig;
                    orig = System.Threading.Interlocked.CompareExchange(ref ck, prev + value, prev);
                } while (orig != prev);
            }

            remove
            {
                PropertyChangedEventHandler orig, prev;
                orig = ck;
                do
                {
                    prev = orig;
                    orig = System.Threading.Interlocked.CompareExchange(ref ck, prev - value, prev);
                } while (orig != prev);
            }
        }
        protected void OnPropertyChanged(string propertyName)
        {
            if (ck != null)
                ck(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The setter discards the assigned value, so a two-way binding cannot change _title, and
        /// no property in this class raises PropertyChanged.
        /// </summary>
        [XmlIgnore()]
        public string title
        {
            get { return _title; }
            set { }
        }
        [XmlIgnore()]
        public DateTime date
        {
            get { return _date; }
            set { }
        }

        [XmlIgnore()]
        public DateTime time
        {
            get { return _time; }
            set { }
        }
        [XmlIgnore()]
        public DateTime dateTime
        {
            get { return _dateTime; }
            set { }
        }
    }

    /// <summary>
    /// Bindable job record with a counter, type, completion and error state, the user, two dates,
    /// and eight integer and eight string slots, v1 to v8 and s1 to s8; every property setter
    /// raises PropertyChanged with its own name.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public class encodeJob : INotifyPropertyChanged
    {
        public int _compteur;
        public int _typeJob;
        public int _doneJob;
        public string _errorJob = "";
        public int _numID;

        public string _user = "";
        /// <summary>
        /// Both dates start at 1 January 1900 rather than DateTime.MinValue; XmlSerializer keeps
        /// that start value when the XML has no element for the field.
        /// </summary>
        public DateTime _creationDate = new DateTime(1900, 1, 1);
        public DateTime _effectiveDate = new DateTime(1900, 1, 1);

        public int _v1;
        public int _v2;
        public int _v3;
        public int _v4;
        public int _v5;
        public int _v6;
        public int _v7;
        public int _v8;
        public string _s1 = "";
        public string _s2 = "";
        public string _s3 = "";
        public string _s4 = "";
        public string _s5 = "";
        public string _s6 = "";
        public string _s7 = "";
        public string _s8 = "";

        [NonSerialized]
        private PropertyChangedEventHandler cm;
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                PropertyChangedEventHandler orig, prev;
                orig = cm;
                do
                {
                    prev = orig;
                    orig = System.Threading.Interlocked.CompareExchange(ref cm, prev + value, prev);
                } while (orig != prev);
            }

            remove
            {
                PropertyChangedEventHandler orig, prev;
                orig = cm;
                do
                {
                    prev = orig;
                    orig = System.Threading.Interlocked.CompareExchange(ref cm, prev - value, prev);
                } while (orig != prev);
            }
        }
        protected void OnPropertyChanged(string propertyName)
        {
            if (cm != null)
                cm(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The setters below follow one pattern: store the value in the matching field, then notify
        /// with the property name, even when the value is unchanged.
        /// </summary>
        [XmlIgnore()]
        public int compteur
        {
            get { return _compteur; }
            set { _compteur = value; OnPropertyChanged("compteur"); }
        }
        [XmlIgnore()]
        public int typeJob
        {
            get { return _typeJob; }
            set { _typeJob = value; OnPropertyChanged("typeJob"); }
        }
        [XmlIgnore()]
        public int doneJob
        {
            get { return _doneJob; }
            // doneJob is an int, not a bool, so it can hold more than two states.
            set { _doneJob = value; OnPropertyChanged("doneJob"); }
        }
        [XmlIgnore()]
        public int numID
        {
            get { return _numID; }
            set { _numID = value; OnPropertyChanged("numID"); }
        }
        [XmlIgnore()]
        public string user
        {
            get { return _user; }
            set { _user = value; OnPropertyChanged("user"); }
        }
        [XmlIgnore()]
        public string errorJob
        {
            get { return _errorJob; }
            // Setting null stores null; the empty-string start value only applies until the first
            // assignment.
            set { _errorJob = value; OnPropertyChanged("errorJob"); }
        }
        [XmlIgnore()]
        public int v1
        {
            get { return _v1; }
            set { _v1 = value; OnPropertyChanged("v1"); }
        }
        [XmlIgnore()]
        public int v2
        {
            get { return _v2; }
            set { _v2 = value; OnPropertyChanged("v2"); }
        }
        [XmlIgnore()]
        public int v3
        {
            get { return _v3; }
            set { _v3 = value; OnPropertyChanged("v3"); }
        }
        [XmlIgnore()]
        public int v4
        {
            get { return _v4; }
            set { _v4 = value; OnPropertyChanged("v4"); }
        }
        [XmlIgnore()]
        public int v5
        {
            get { return _v5; }
            set { _v5 = value; OnPropertyChanged("v5"); }
        }
        [XmlIgnore()]
        public int v6
        {
            get { return _v6; }
            set { _v6 = value; OnPropertyChanged("v6"); }
        }
        [XmlIgnore()]
        public int v7
        {
            get { return _v7; }
            set { _v7 = value; OnPropertyChanged("v7"); }
        }
        [XmlIgnore()]
        public int v8
        {
            get { return _v8; }
            set { _v8 = value; OnPropertyChanged("v8"); }
        }
        [XmlIgnore()]
        public string s1
        {
            get { return _s1; }
            set { _s1 = value; OnPropertyChanged("s1"); }
        }
        [XmlIgnore()]
        public string s2
        {
            get { return _s2; }
            set { _s2 = value; OnPropertyChanged("s2"); }
        }
        [XmlIgnore()]
        public string s3
        {
            get { return _s3; }
            set { _s3 = value; OnPropertyChanged("s3"); }
        }
        [XmlIgnore()]
        public string s4
        {
            get { return _s4; }
            set { _s4 = value; OnPropertyChanged("s4"); }
        }
        [XmlIgnore()]
        public string s5
        {
            get { return _s5; }
            set { _s5 = value; OnPropertyChanged("s5"); }
        }
        [XmlIgnore()]
        public string s6
        {
            get { return _s6; }
            set { _s6 = value; OnPropertyChanged("s6"); }
        }
        [XmlIgnore()]
        public string s7
        {
            get { return _s7; }
            set { _s7 = value; OnPropertyChanged("s7"); }
        }
        [XmlIgnore()]
        public string s8
        {
            get { return _s8; }
            set { _s8 = value; OnPropertyChanged("s8"); }
        }
        /// <summary>
        /// Notifies with "creationDate"; a bound view refreshes only when the date is set through
        /// this property, not through the field.
        /// </summary>
        [XmlIgnore()]
        public DateTime creationDate
        {
            get { return _creationDate; }
            set { _creationDate = value; OnPropertyChanged("creationDate"); }
        }
        [XmlIgnore()]
        public DateTime effectiveDate
        {
            get { return _effectiveDate; }
            set { _effectiveDate = value; OnPropertyChanged("effectiveDate"); }
        }
    }
}
