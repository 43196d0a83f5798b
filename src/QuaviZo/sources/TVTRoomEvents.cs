/*
 * Defines two booking records that keep extra data as numbered slots inside the Param1 string,
 * plus a dated occurrence record. In each booking class, faitArgument clears Param1 and writes
 * every non-default field into its slot with addArgument. putArgument reads the slots back into
 * the fields with getArgument. The fields and Param1 therefore agree only when one of these has
 * run since the last change. TVTRoomTVToolsEventBDD packs its recurBooking settings and consent
 * data. TVTRoomEventBDD packs status, author, dates, ids, consent and flags, using different slot
 * numbers for the same kind of data. Both booking classes sort by StartDate.
 */
using System;
using System.Xml;
using System.Windows.Forms;

namespace QuaviZo.sources
{
    /// <summary>
    /// A full booking row. Recurrence and consent data exist twice: once as typed fields and once
    /// as text in Param1. faitArgument and putArgument are the only shown code that moves them
    /// between the two.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public class TVTRoomTVToolsEventBDD : basicParametersClass, IComparable
    {
        public int compteur;
        public string eventId = "";
        public int roomId;
        public int status;
        public string author = "";
        public string authorMail = "";
        public int authorId;
        public DateTime StartDate = new DateTime(1900, 1, 1);
        public DateTime EndDate = new DateTime(1900, 1, 1);
        public DateTime CreatedDate = new DateTime(1900, 1, 1);
        public DateTime lastModifiedDate = new DateTime(1900, 1, 1);
        public string lastModifiedBy = "";
        public int lastModifiedId;
        public string Param1 = "";
        public string Param2 = "";
        public string Param3 = "";
        public string Param4 = "";
        public string Param5 = "";
        public string title = "";
        public string description = "";
        public string participants = "";
        public string attachment1 = "";
        public string attachment2 = "";
        public string attachment3 = "";
        public string colorID = "";
        public string categories = "";
        public string location = "";
        public string alterName = "";
        /// <summary>
        /// This recurrenceType is separate from myRecurBooking.recurrenceType. putArgument and
        /// faitArgument touch only the latter, while copie copies both.
        /// </summary>
        public int recurrenceType;
        public string recurrence = "";
        public string exception = "";
        public int recurringEventId;
        public string placeN = "";
        public string placeT = "";
        public int linked;
        public int synchro;
        public int confCode;
        public int confirmed;
        public int batId;
        public int solId;
        public int doNotShow;
        public int anonymous;
        //pour les revervation recurrentes
        public recurBooking myRecurBooking = null;
        /// <summary>
        /// These consent fields use slots 18, 19 and 20 of Param1, after the recurrence slots.
        /// </summary>
        public string consentName = "";
        public DateTime consentDate = new DateTime(1900, 1, 1);
        public int consentId = 0;

        /// <summary>
        /// Rebuilds the recurrence and consent fields from the numbered arguments in Param1. Slot
        /// 13 is never read. Slots 18 to 20 hold consent data and are read even when Param1 is
        /// empty.
        /// </summary>
        public void putArgument()
        {
            string str = "";

            // A new culture is built on every call. Only the consent date in slot 18 uses it.
            System.Globalization.CultureInfo provider = new System.Globalization.CultureInfo("fr-FR");//pour formater le retour
            // Reset first so a booking with no recurrence arguments comes out with no
            // recurBooking, even if an earlier call had created one.
            myRecurBooking = null;

            // With Param1 null or empty, the recurrence block is skipped and myRecurBooking stays
            // null from the reset above.
            if (Param1 != null && Param1 != "")
            {
                // Slots 1 to 12 map in order to recurrenceType, dailyEveryMode, weeklyEvery,
                // monthlyMode, monthlyDay, monthlyThe, monthlyTheDay, yearlyMode, yearlyEvery,
                // yearlyMonth, yearlyDay and yearlyWeekDay. For example, a Param1 holding only
                // slot 3 = "2" gives a recurBooking with weeklyEvery 2 and every other field at
                // its default.
                str = basicParametersClass.getArgument(Param1, 1);
                if (str != "")
                {
                    // The recurBooking is created lazily by whichever recurrence slot is found
                    // first, so it stays null only when slots 1 to 12, 14 and 15 are all empty.
                    if (myRecurBooking == null)
                        myRecurBooking = new recurBooking();
                    try
                    {
                        // A value that does not parse leaves the field at its default, but the
                        // recurBooking object still exists.
                        myRecurBooking.recurrenceType = int.Parse(str);
                    }
                    catch { ;}
                }
                str = basicParametersClass.getArgument(Param1, 2);
                if (str != "")
                {
                    if (myRecurBooking == null)
                        myRecurBooking = new recurBooking();
                    try
                    {
                        // int.Parse accepts surrounding white space and a sign, so " 7" gives 7. A
                        // value outside the int range throws OverflowException, which the empty
                        // catch swallows just like a format error.
                        myRecurBooking.dailyEveryMode = int.Parse(str);
                    }
                    catch { ;}
                }
                str = basicParametersClass.getArgument(Param1, 3);
                if (str != "")
                {
                    if (myRecurBooking == null)
                        myRecurBooking = new recurBooking();
                    try
                    {
                        myRecurBooking.weeklyEvery = int.Parse(str);
                    }
                    catch { ;}
                }
                // No slot carries weeklyDays or monthlyEveryMonth in either direction. These two
                // survive only through copie, never through a Param1 round trip.
                str = basicParametersClass.getArgument(Param1, 4);
                if (str != "")
                {
                    if (myRecurBooking == null)
                        myRecurBooking = new recurBooking();
                    try
                    {
                        myRecurBooking.monthlyMode = int.Parse(str);
                    }
                    catch { ;}
                }
                str = basicParametersClass.getArgument(Param1, 5);
                if (str != "")
                {
                    if (myRecurBooking == null)
                        myRecurBooking = new recurBooking();
                    try
                    {
                        myRecurBooking.monthlyDay = int.Parse(str);
                    }
                    catch { ;}
                }
                str = basicParametersClass.getArgument(Param1, 6);
                if (str != "")
                {
                    if (myRecurBooking == null)
                        myRecurBooking = new recurBooking();
                    try
                    {
                        myRecurBooking.monthlyThe = int.Parse(str);
                    }
                    catch { ;}
                }
                str = basicParametersClass.getArgument(Param1, 7);
                if (str != "")
                {
                    if (myRecurBooking == null)
                        myRecurBooking = new recurBooking();
                    try
                    {
                        myRecurBooking.monthlyTheDay = int.Parse(str);
                    }
                    catch { ;}
                }
                str = basicParametersClass.getArgument(Param1, 8);
                if (str != "")
                {
                    if (myRecurBooking == null)
                        myRecurBooking = new recurBooking();
                    try
                    {
                        myRecurBooking.yearlyMode = int.Parse(str);
                    }
                    catch { ;}
                }
                str = basicParametersClass.getArgument(Param1, 9);
                if (str != "")
                {
                    if (myRecurBooking == null)
                        myRecurBooking = new recurBooking();
                    try
                    {
                        myRecurBooking.yearlyEvery = int.Parse(str);
                    }
                    catch { ;}
                }
                str = basicParametersClass.getArgument(Param1, 10);
                if (str != "")
                {
                    if (myRecurBooking == null)
                        myRecurBooking = new recurBooking();
                    try
                    {
                        myRecurBooking.yearlyMonth = int.Parse(str);
                    }
                    catch { ;}
                }
                str = basicParametersClass.getArgument(Param1, 11);
                if (str != "")
                {
                    if (myRecurBooking == null)
                        myRecurBooking = new recurBooking();
                    try
                    {
                        myRecurBooking.yearlyDay = int.Parse(str);
                    }
                    catch { ;}
                }
                str = basicParametersClass.getArgument(Param1, 12);
                if (str != "")
                {
                    if (myRecurBooking == null)
                        myRecurBooking = new recurBooking();
                    try
                    {
                        myRecurBooking.yearlyWeekDay = int.Parse(str);
                    }
                    catch { ;}
                }
                // Numbering jumps from 12 to 14, in step with faitArgument, which also never
                // writes slot 13.
                str = basicParametersClass.getArgument(Param1, 14);
                if (str != "")
                {
                    if (myRecurBooking == null)
                        myRecurBooking = new recurBooking();
                    try
                    {
                        myRecurBooking.endMode = int.Parse(str);
                    }
                    catch { ;}
                }
                str = basicParametersClass.getArgument(Param1, 15);
                if (str != "")
                {
                    if (myRecurBooking == null)
                        myRecurBooking = new recurBooking();
                    try
                    {
                        myRecurBooking.endAfter = int.Parse(str);
                    }
                    catch { ;}
                }
                // The start and end date strings in slots 16 and 17 are kept only if some numeric
                // slot was present; dates alone do not create a recurBooking.
                if (myRecurBooking != null)
                {
                    // The start and end dates are kept as raw text with no parsing or format
                    // check. Whatever getArgument returns is stored as is.
                    str = basicParametersClass.getArgument(Param1, 16);
                    myRecurBooking.startDate = str ;
                    str = basicParametersClass.getArgument(Param1, 17);
                    myRecurBooking.endDate = str;
                }
            }
            //date de consentement
            str = basicParametersClass.getArgument(Param1, 18);
            // The consent fields are not reset at the start of this method, unlike myRecurBooking.
            // A slot 18 that is empty or fails to parse therefore leaves consentDate at whatever
            // it held before the call.
            if (str != "")
            {
                try
                {
                    // Must match the format written by faitArgument, e.g. "2023/05/14 09:30:00". A
                    // slash in a custom format is the culture's date separator, which fr-FR sets
                    // to "/".
                    consentDate = DateTime.ParseExact(str, "yyyy/MM/dd HH:mm:ss", provider);
                }
                catch { ;}
            }
            //nom
            consentName = basicParametersClass.getArgument(Param1, 19);
 
            //id
            str = basicParametersClass.getArgument(Param1, 20);
            // Likewise, an empty or non-numeric slot 20 keeps the previous consentId. consentName,
            // by contrast, is always overwritten.
            if (str != "")
            {
                try
                {
                    consentId = int.Parse(str);
                }
                catch { ;}
            }
        }



        /// <summary>
        /// Writes the same slots that putArgument reads back. Zero values, empty strings and the
        /// 1900-01-01 date are left out, so after a round trip they read back as defaults. Param1
        /// is rebuilt from scratch, so anything else stored in it is lost.
        /// </summary>
        public void faitArgument()
        {
            // Each addArgument result is assigned back, so the slots accumulate in call order on
            // top of this empty start.
            Param1 = "";

            // Used only to format the consent date in slot 18.
            System.Globalization.CultureInfo provider = new System.Globalization.CultureInfo("fr-FR");//pour formater le retour

            // If every recurrence field is zero or empty, nothing is written, and putArgument will
            // give no recurBooking.
            if (myRecurBooking != null && myRecurBooking.recurrenceType != 0)
            {
                // For example, recurrenceType 2 with weeklyEvery 1 writes only slots 1 and 3.
                // putArgument then rebuilds a recurBooking holding those two values, with zeros
                // elsewhere.
                Param1 = basicParametersClass.addArgument(Param1, 1, myRecurBooking.recurrenceType.ToString());
            }
            if (myRecurBooking != null && myRecurBooking.dailyEveryMode != 0)
            {
                Param1 = basicParametersClass.addArgument(Param1, 2, myRecurBooking.dailyEveryMode.ToString());
            }

            if (myRecurBooking != null && myRecurBooking.weeklyEvery != 0)
            {
                Param1 = basicParametersClass.addArgument(Param1, 3, myRecurBooking.weeklyEvery.ToString());
            }
            if (myRecurBooking != null && myRecurBooking.monthlyMode != 0)
            {
                Param1 = basicParametersClass.addArgument(Param1, 4, myRecurBooking.monthlyMode.ToString());
            }
            if (myRecurBooking != null && myRecurBooking.monthlyDay != 0)
            {
                Param1 = basicParametersClass.addArgument(Param1, 5, myRecurBooking.monthlyDay.ToString());
            }

            if (myRecurBooking != null && myRecurBooking.monthlyThe != 0)
            {
                Param1 = basicParametersClass.addArgument(Param1, 6, myRecurBooking.monthlyThe.ToString());
            }
            if (myRecurBooking != null && myRecurBooking.monthlyTheDay != 0)
            {
                Param1 = basicParametersClass.addArgument(Param1, 7, myRecurBooking.monthlyTheDay.ToString());
            }

            if (myRecurBooking != null && myRecurBooking.yearlyMode != 0)
            {
                Param1 = basicParametersClass.addArgument(Param1, 8, myRecurBooking.yearlyMode.ToString());
            }
            if (myRecurBooking != null && myRecurBooking.yearlyEvery != 0)
            {
                Param1 = basicParametersClass.addArgument(Param1, 9, myRecurBooking.yearlyEvery.ToString());
            }

            if (myRecurBooking != null && myRecurBooking.yearlyMonth != 0)
            {
                Param1 = basicParametersClass.addArgument(Param1, 10, myRecurBooking.yearlyMonth.ToString());
            }
            if (myRecurBooking != null && myRecurBooking.yearlyDay != 0)
            {
                Param1 = basicParametersClass.addArgument(Param1, 11, myRecurBooking.yearlyDay.ToString());
            }

            if (myRecurBooking != null && myRecurBooking.yearlyWeekDay != 0)
            {
                Param1 = basicParametersClass.addArgument(Param1, 12, myRecurBooking.yearlyWeekDay.ToString());
            }
            // endMode goes to slot 14, skipping 13, to line up with the slot putArgument reads.
            if (myRecurBooking != null && myRecurBooking.endMode != 0)
            {
                Param1 = basicParametersClass.addArgument(Param1, 14, myRecurBooking.endMode.ToString());
            }

            if (myRecurBooking != null && myRecurBooking.endAfter != 0)
            {
                Param1 = basicParametersClass.addArgument(Param1, 15, myRecurBooking.endAfter.ToString());
            }
            // The dates are written even when no numeric field is non-zero. putArgument restores
            // them only if some numeric slot exists, so a recurBooking holding only these dates
            // comes back as null.
            if (myRecurBooking != null && myRecurBooking.startDate != "")
            {
                Param1 = basicParametersClass.addArgument(Param1, 16, myRecurBooking.startDate.ToString());
            }

            if (myRecurBooking != null && myRecurBooking.endDate != "")
            {
                Param1 = basicParametersClass.addArgument(Param1, 17, myRecurBooking.endDate.ToString());
            }
            String str;

            // 1900-01-01 is the "not set" marker used by every date field in these classes.
            if (consentDate != new DateTime(1900, 1, 1))
            {
                // The format keeps whole seconds only. For example, 14 May 2023 at 9:30 gives
                // "2023/05/14 09:30:00", and any fraction of a second is lost on the round trip.
                str = consentDate.ToString("yyyy/MM/dd HH:mm:ss", provider);
                Param1 = basicParametersClass.addArgument(Param1, 18, str);
            }
            if (consentName != "")
                Param1 = basicParametersClass.addArgument(Param1, 19, consentName);
            // A consentId of 0 is omitted, so putArgument leaves its consentId untouched rather
            // than setting it to 0.
            if (consentId != 0)
                Param1 = basicParametersClass.addArgument(Param1, 20, consentId.ToString());
            
        }



        /// <summary>
        /// Field-by-field copy. The recurBooking is rebuilt as a new object, so editing the copy's
        /// recurrence leaves the source alone. consentName, consentDate and consentId are not
        /// copied; they come back only through Param1 and putArgument. weeklyDays is copied by
        /// assignment, so if it is a reference type, both objects share it.
        /// </summary>
        public TVTRoomTVToolsEventBDD copie()
        {
            // Every field is copied from this fresh object except the three consent fields, which
            // keep their constructor defaults. Nothing from basicParametersClass is copied here.
            TVTRoomTVToolsEventBDD r = new TVTRoomTVToolsEventBDD();
            r.compteur = this.compteur;
            r.roomId = this.roomId;
            r.eventId = this.eventId;

            r.solId = this.solId;

            r.doNotShow = this.doNotShow;
            r.anonymous = this.anonymous;

            r.status = this.status;
            r.author = this.author;
            r.authorMail = this.authorMail;
            r.authorId = this.authorId;

            r.StartDate = this.StartDate;
            r.EndDate = this.EndDate;
            r.CreatedDate = this.CreatedDate;
            r.lastModifiedDate = this.lastModifiedDate;
            r.lastModifiedBy = this.lastModifiedBy;
            r.lastModifiedId = this.lastModifiedId;
            // Param1 is copied as text. It reflects the source's fields only as of the source's
            // last faitArgument call.
            r.Param1 = this.Param1;
            r.Param2 = this.Param2;
            r.Param3 = this.Param3;
            r.Param4 = this.Param4;
            r.Param5 = this.Param5;
            r.title = this.title;
            r.description = this.description;
            r.participants = this.participants;
            r.attachment1 = this.attachment1;

            r.attachment2 = this.attachment2;
            r.attachment3 = this.attachment3;

              
            r.colorID = this.colorID;
            r.categories = this.categories;
            r.location = this.location;
            r.alterName = this.alterName;
            r.recurrenceType = this.recurrenceType;
            r.recurrence = this.recurrence;
            r.exception = this.exception;
            r.recurringEventId = this.recurringEventId;
            r.placeN = this.placeN;
            r.placeT = this.placeT;
            r.linked = this.linked;
            r.synchro = this.synchro;
            r.confCode = this.confCode;
            r.confirmed = this.confirmed;
            r.batId = this.batId;
            // A null recurBooking stays null in the copy. Otherwise every recurBooking field is
            // copied, including weeklyDays and monthlyEveryMonth, which Param1 does not carry.
            if (this.myRecurBooking != null)
            {
                r.myRecurBooking = new recurBooking();
                r.myRecurBooking.dailyEveryMode = this.myRecurBooking.dailyEveryMode;
                r.myRecurBooking.weeklyEvery = this.myRecurBooking.weeklyEvery;
                r.myRecurBooking.weeklyDays = this.myRecurBooking.weeklyDays;
                r.myRecurBooking.monthlyMode = this.myRecurBooking.monthlyMode;
                r.myRecurBooking.monthlyEveryMonth = this.myRecurBooking.monthlyEveryMonth;
                r.myRecurBooking.monthlyDay = this.myRecurBooking.monthlyDay;
                r.myRecurBooking.monthlyThe = this.myRecurBooking.monthlyThe;
                r.myRecurBooking.monthlyTheDay = this.myRecurBooking.monthlyTheDay;
                r.myRecurBooking.yearlyMode = this.myRecurBooking.yearlyMode;
                r.myRecurBooking.yearlyEvery = this.myRecurBooking.yearlyEvery;
                r.myRecurBooking.yearlyMonth = this.myRecurBooking.yearlyMonth;
                r.myRecurBooking.yearlyDay = this.myRecurBooking.yearlyDay;
                r.myRecurBooking.yearlyWeekDay = this.myRecurBooking.yearlyWeekDay;
                r.myRecurBooking.endMode = this.myRecurBooking.endMode;
                r.myRecurBooking.endAfter = this.myRecurBooking.endAfter;
                r.myRecurBooking.startDate = this.myRecurBooking.startDate;
                r.myRecurBooking.endDate = this.myRecurBooking.endDate;
                r.myRecurBooking.recurrenceType = this.myRecurBooking.recurrenceType;
            }
            return r;
        }

        /// <summary>
        /// Sorts bookings by start time. Comparing with an object of another type throws
        /// InvalidCastException.
        /// </summary>
        int IComparable.CompareTo(Object obj)
        {
            // A null obj passes the cast and then fails on p.StartDate with
            // NullReferenceException. Equal start times return 0, so an unstable sort such as
            // Array.Sort can leave those bookings in either order.
            TVTRoomTVToolsEventBDD p = (TVTRoomTVToolsEventBDD)obj;
            return (DateTime.Compare(this.StartDate, p.StartDate));
        }
    }

    /// <summary>
    /// One dated occurrence of a booking, linked to the booking by eventId.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public class TVTRoomTVToolsEventRecurBDD
    {
        /// <summary>
        /// Holds no Param1 and no argument packing, only ids and the occurrence's own start and
        /// end.
        /// </summary>
        public int compteur;
        public int solId;
        public int batId;
        public int roomId;
        /// <summary>
        /// eventId is an int here, while both booking classes hold it as a string.
        /// </summary>
        public int eventId;
        public DateTime StartDate = new DateTime(1900, 1, 1);
        public DateTime EndDate = new DateTime(1900, 1, 1);
    }

    /// <summary>
    /// Only the fields without XmlIgnore go into the serialized XML; the ignored ones must travel
    /// inside Param1 through faitArgument and putArgument.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public class TVTRoomEventBDD : basicParametersClass, IComparable
    {
        public int compteur;
        /// <summary>
        /// Despite the class summary, some XmlIgnore fields have no Param1 slot either: bookingId,
        /// siteId, state, limitedUpdate, siteName, roomName, myRecurBooking and reason. They are
        /// absent from both the XML and Param1.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public int bookingId;
        public string eventId = "";
        [System.Xml.Serialization.XmlIgnore]
        public int siteId = 0;
        public int roomId = 0;
        public bool mustDoIt;
        [System.Xml.Serialization.XmlIgnore]
        public int status = 0;
        [System.Xml.Serialization.XmlIgnore]
        public string author = "";
        [System.Xml.Serialization.XmlIgnore]
        public string authorEmail = "";
        public DateTime StartDate = new DateTime(1900, 1, 1);
        public DateTime EndDate = new DateTime(1900, 1, 1);
        [System.Xml.Serialization.XmlIgnore]
        public DateTime CreatedDate = new DateTime(1900, 1, 1);
        [System.Xml.Serialization.XmlIgnore]
        public DateTime lastModifiedDate = new DateTime(1900, 1, 1);
        [System.Xml.Serialization.XmlIgnore]
        public string lastModifiedBy = "";
        /// <summary>
        /// Carries the XmlIgnore fields that have slots. faitArgument must run after those fields
        /// change, or the serialized Param1 holds their older values.
        /// </summary>
        public string Param1 = "";
        public string Param2 = "";
        public string Param3 = "";
        public string Param4 = "";
        public string Param5 = "";
        public string title = "";
        public string description = "";
        public string attachment1 = "";
        public string attachment2 = "";
        public string attachment3 = "";
        public string colorID = "";
        public string categories = "";
        public string location = "";
        public string alterName = "";


        public string recurrence = "";
        public string exception = "";
        public int recurrenceType = 0;

        /// <summary>
        /// Held as a string here, while TVTRoomTVToolsEventBDD holds recurringEventId as an int.
        /// </summary>
        public string recurringEventId = "";


        [System.Xml.Serialization.XmlIgnore]
        public int  linked = 0;
        [System.Xml.Serialization.XmlIgnore]
        public int synchro = 0;

        [System.Xml.Serialization.XmlIgnore]
        public int authorId;
        [System.Xml.Serialization.XmlIgnore]
        public int lastModifiedId;

        /// <summary>
        /// putArgument resets state to 0, but no slot ever feeds or stores it.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public int state = 0;
        [System.Xml.Serialization.XmlIgnore]
        public int consentId = 0;

        

        public string attName1 = "";
        public string attName2 = "";
        public string attName3 = "";
        /// <summary>
        /// doNotShow and anonymous are serialized directly and also written to slots 16 and 17.
        /// Only putArgument1 reads those slots back.
        /// </summary>
        public int doNotShow = 0;
        public int anonymous = 0;
        //mise à jour limité 
        [System.Xml.Serialization.XmlIgnore]
        public int limitedUpdate = 0;
        /// <summary>
        /// confCode is a string here but an int in TVTRoomTVToolsEventBDD. It is serialized
        /// directly and also stored in slot 12.
        /// </summary>
        public string confCode = "";
        [System.Xml.Serialization.XmlIgnore]
        public string siteName = "";
        [System.Xml.Serialization.XmlIgnore]
        public string roomName = "";
        //pour les revervation recurrentes
        [System.Xml.Serialization.XmlIgnore]
        public recurBooking myRecurBooking = null;
        [System.Xml.Serialization.XmlIgnore]
        public string consentName = "";
        [System.Xml.Serialization.XmlIgnore]
        public DateTime consentDate = new DateTime(1900, 1, 1);
        [System.Xml.Serialization.XmlIgnore]
        public string reason = "";




        /// <summary>
        /// A lighter parse that reads only status, author, linked, confCode, email, synchro,
        /// doNotShow and anonymous. All parsing shares one try block, so the first bad number stops
        /// the rest. Fields read before it keep their values, and later ones stay reset.
        /// </summary>
        public void putArgument1()
        {
            String str="";
            // Only these six fields are reset. authorId, the dates, lastModifiedBy and the consent
            // fields keep their current values, since this parse never touches them.
            status = 0;
            author = "";
            authorEmail = "";
            linked = 0;
            synchro = 0;
            confCode = "";

            // One try covers the whole block. For example, slot 1 = "x" throws at once, so author,
            // linked, confCode, authorEmail, synchro, doNotShow and anonymous all stay at their
            // reset or earlier values.
            try
            {
                if (Param1 != null && Param1 != "")
                {
                    str = basicParametersClass.getArgument(Param1, 1);
                    if (str != "")
                    {
                        status = int.Parse(str);
                    }
                    author = basicParametersClass.getArgument(Param1, 2);
                    str = basicParametersClass.getArgument(Param1, 8);
                    if (str != "")
                    {
                        linked = int.Parse(str);
                    }

                    // Text slots such as confCode and authorEmail cannot throw. Only the int.Parse
                    // calls can end the parse early.
                    confCode = basicParametersClass.getArgument(Param1, 12);

                    authorEmail = basicParametersClass.getArgument(Param1, 14);
                    str = basicParametersClass.getArgument(Param1, 15);
                    if (str != "")
                    {
                        synchro = int.Parse(str);
                    }

                    str = basicParametersClass.getArgument(Param1, 16);
                    if (str != "")
                    {
                        // doNotShow and anonymous are not reset before parsing, so a missing slot
                        // keeps the current value.
                        doNotShow = int.Parse(str);
                    }

                    str = basicParametersClass.getArgument(Param1, 17);
                    if (str != "")
                    {
                        anonymous = int.Parse(str);
                    }
                }
            }
            catch { ;}
        }
        /// <summary>
        /// Full parse of Param1. Every field it reads is reset first, so missing slots give
        /// defaults, not leftovers. Only the dates are protected; a non-numeric id or status throws
        /// FormatException. Unlike putArgument1, it does not read slots 16 and 17 (doNotShow and
        /// anonymous).
        /// </summary>
        public void putArgument()
        {
            String str;

            // state has no slot, so this reset is its only assignment in this class.
            state = 0;
            status = 0;
            linked = 0;
            synchro = 0;
            author = "";
            authorEmail = "";
            authorId = 0;
            CreatedDate = new DateTime(1900, 1, 1);
            lastModifiedDate = new DateTime(1900, 1, 1);
            lastModifiedBy = "";
            lastModifiedId = 0;
            consentName = "";
            consentId = 0;
            consentDate = new DateTime(1900, 1, 1);
            confCode = "";

            // Dates use the same "yyyy/MM/dd HH:mm:ss" layout that faitArgument writes, so both
            // sides must change together.
            System.Globalization.CultureInfo provider = new System.Globalization.CultureInfo("fr-FR");//pour formater le retour
            // With Param1 null or empty, every field reset above keeps its default.
            if (Param1 != null && Param1 != "")
            {
                //statut
                str = basicParametersClass.getArgument(Param1, 1);
                if (str != "")
                {
                    // No try surrounds this parse. A non-numeric status throws before author and
                    // the later slots are read, leaving them at the values set by the reset.
                    status = int.Parse(str);
                }
                //auteur
                author = basicParametersClass.getArgument(Param1, 2);
                // dernier modifieur
                lastModifiedBy = basicParametersClass.getArgument(Param1, 3);
                // date de création
                str = basicParametersClass.getArgument(Param1, 4);
                if (str != "")
                {
                    try
                    {
                        // A malformed date leaves CreatedDate at 1900-01-01 from the reset.
                        // faitArgument then treats it as unset and omits slot 4.
                        CreatedDate = DateTime.ParseExact(str, "yyyy/MM/dd HH:mm:ss", provider);
                    }
                    catch { ;}
                }

                // date de modification
                str = basicParametersClass.getArgument(Param1, 5);
                if (str != "")
                {
                    try
                    {
                        lastModifiedDate = DateTime.ParseExact(str, "yyyy/MM/dd HH:mm:ss", provider);
                    }
                    catch { ;}
                }
                //authorId
                str = basicParametersClass.getArgument(Param1, 6);
                if (str != "")
                {
                    // Like status, the ids in slots 6 and 7 and the numbers in slots 8, 10 and 15
                    // have no try, so a bad value throws and stops the rest of the parse.
                    authorId = int.Parse(str);
                }
                //lastModifiedId
                str = basicParametersClass.getArgument(Param1, 7);
                if (str != "")
                {
                    lastModifiedId = int.Parse(str);
                }
                //linked recurrent
                str = basicParametersClass.getArgument(Param1, 8);
                if (str != "")
                {
                    linked = int.Parse(str);
                }

                /////////////pour le consentement
                consentName = basicParametersClass.getArgument(Param1, 9);
                str = basicParametersClass.getArgument(Param1, 10);
                if (str != "")
                {
                    consentId = int.Parse(str);
                }
                str = basicParametersClass.getArgument(Param1, 11);
                if (str != "")
                {
                    try
                    {
                        consentDate = DateTime.ParseExact(str, "yyyy/MM/dd HH:mm:ss", provider);
                    }
                    catch { ;}
                }
                confCode = basicParametersClass.getArgument(Param1, 12);
                // The parse jumps from slot 12 to 14. Slot 13 is read by neither putArgument nor
                // putArgument1.
                authorEmail = basicParametersClass.getArgument(Param1, 14);
                str = basicParametersClass.getArgument(Param1, 15);
                if (str != "")
                {
                    synchro = int.Parse(str);
                }
            }
        }
        /// <summary>
        /// Slot numbers must match putArgument: 1 status, 2 author, 3 modifier, 4 and 5 dates, 6
        /// and 7 ids, 8 linked, 9 to 11 consent, 12 confCode, 14 email, 15 synchro, 16 doNotShow,
        /// 17 anonymous. Slot 13 is unused. Default values are not written.
        /// </summary>
        public void faitArgument()
        {
            // Param1 is cleared first, so slots whose values are now default do not survive from
            // an earlier call.
            Param1 = "";
            String str;
            System.Globalization.CultureInfo provider = new System.Globalization.CultureInfo("fr-FR");//pour formater le retour
            // For example, status 3 and author "A" with all else at defaults give a Param1 holding
            // only slots 1 and 2. putArgument then reads back status 3 and author "A", with every
            // other field at its reset value.
            if (status != 0)
            {
                Param1 = basicParametersClass.addArgument(Param1, 1, status.ToString());

            }
            if (author != "")
                Param1 = basicParametersClass.addArgument(Param1, 2, author);
            if (lastModifiedBy != "")
                Param1 = basicParametersClass.addArgument(Param1, 3, lastModifiedBy);
            // Dates use the fr-FR provider so that the slash in the format stays "/", the same
            // layout putArgument parses with ParseExact.
            if (CreatedDate != new DateTime(1900, 1, 1))
            {
                str = CreatedDate.ToString("yyyy/MM/dd HH:mm:ss", provider);
                Param1 = basicParametersClass.addArgument(Param1, 4, str);
            }
            if (lastModifiedDate != new DateTime(1900, 1, 1))
            {
                str = lastModifiedDate.ToString("yyyy/MM/dd HH:mm:ss", provider);
                Param1 = basicParametersClass.addArgument(Param1, 5, str);
            }
            if (authorId != 0)
                Param1 = basicParametersClass.addArgument(Param1, 6, authorId.ToString());
            if (lastModifiedId != 0)
                Param1 = basicParametersClass.addArgument(Param1, 7, lastModifiedId.ToString());
            if (linked != 0)
                Param1 = basicParametersClass.addArgument(Param1, 8, linked.ToString());
            if (consentName != "")
                Param1 = basicParametersClass.addArgument(Param1, 9, consentName);
            if (consentId != 0)
                Param1 = basicParametersClass.addArgument(Param1, 10, consentId.ToString());
            if (consentDate != new DateTime(1900, 1, 1))
            {
                str = consentDate.ToString("yyyy/MM/dd HH:mm:ss", provider);
                Param1 = basicParametersClass.addArgument(Param1, 11, str);
            }
            if (confCode != "")
                Param1 = basicParametersClass.addArgument(Param1, 12, confCode);
            if (authorEmail != "")
                Param1 = basicParametersClass.addArgument(Param1, 14, authorEmail);
            if (synchro != 0)
                Param1 = basicParametersClass.addArgument(Param1, 15, synchro.ToString());

            // Writing these two lets putArgument1 restore them. putArgument skips slots 16 and 17,
            // so after it runs doNotShow and anonymous keep their prior values.
            if (doNotShow != 0)
                Param1 = basicParametersClass.addArgument(Param1, 16, doNotShow.ToString());
            if (anonymous != 0)
                Param1 = basicParametersClass.addArgument(Param1, 17, anonymous.ToString());
        }


        /// <summary>
        /// Sorts by start time; any other object type throws.
        /// </summary>
        int IComparable.CompareTo(Object obj)
        {
            // As in the other booking class, a null obj fails on p.StartDate after the cast, and
            // equal start times compare as 0.
            TVTRoomEventBDD p = (TVTRoomEventBDD)obj;
            return (DateTime.Compare(this.StartDate, p.StartDate));
        }
    }
}
