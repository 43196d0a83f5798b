/*
 * Holds booking data and per-entry settings, and moves them to and from XML. TVTBooking is a
 * serializable snapshot of room infos, room events and room lists: load, loadFromString and write
 * go through XmlSerializer and UTF-8 byte arrays, and compare walks the lists in order to decide
 * whether two snapshots match. TVTBookingElt carries one configuration entry whose extra runtime
 * settings are packed into the Param1 string. metArgument unpacks Param1 into XmlIgnore fields
 * through getArgument, and faitArgument rebuilds it through addArgument, so changes to those
 * fields reach the serialized form only after faitArgument runs. The modifs flags and the
 * deleted-id lists on the entry and on each Batiment record pending edits; regardeModifs reports
 * them and clearModifs resets them.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Reflection;

namespace QuaviZo.sources
{
    /// <summary>
    /// The root element name TVTBooking is the exact tag that load and loadFromString search for
    /// when they add the XSI namespace. XmlSerializer writes each public field as an element under
    /// its own name.
    /// </summary>
    [XmlRoot("TVTBooking")]
    [Obfuscation(Exclude = true)]
    public class TVTBooking
    {
        /// <summary>
        /// Public fields default to the values set here whenever the XML has no element for them,
        /// so lastModified stays at 1 January 1900 in that case.
        /// </summary>
        public DateTime startDate;
        public DateTime endDate;
        public DateTime lastModified = new DateTime(1900, 1, 1);
        public int logoID = 0;
        public string logo = "";
        public int flags = 0;
        public int calendarNum = 0;
        public string IPX800URL = "";
        public string IPX800User = "";
        public string IPX800Password = "";
        /// <summary>
        /// Offset from UTC in minutes. The constructor replaces the 120 with the machine's current
        /// offset, so UTC+1 gives 60 and UTC-5 gives -300.
        /// </summary>
        public int timeZone = 120;
        public string timeZoneID = "";
        public string timeZoneIANA = "";
        public int timeZone2 = 0;
        /// <summary>
        /// rlu and floors start as null, unlike the two lists below. compare treats a null rlu and
        /// an empty one as equal.
        /// </summary>
        public List<RoomLU> rlu = null;
        public List<TVTRoomInfo> TVTRoomInfos = new List<TVTRoomInfo>();
        public List<TVTRoomEvent> TVTRoomEvents = new List<TVTRoomEvent>();
        public List<TVTFloor> floors = null;

        /// <summary>
        /// XmlSerializer creates instances through this constructor before filling them, so a
        /// deserialized booking with no timeZone element carries the local offset of the reading
        /// machine. If the lookup throws, the field keeps 120.
        /// </summary>
        public TVTBooking()
        {
            try
            {
                TimeZone timeZone1 = TimeZone.CurrentTimeZone;
                DateTime now = DateTime.Now;
                TimeSpan utcOffset = timeZone1.GetUtcOffset(now);
                timeZone = (int)utcOffset.TotalMinutes;
            }
            catch { }
        }
        /// <summary>
        /// Decodes with a fresh UTF8Encoding on each call, so no state is shared between calls. It
        /// pairs with StringToUTF8ByteArray below.
        /// </summary>
        public static String UTF8ByteArrayToString(Byte[] characters)
        {
            UTF8Encoding encoding = new UTF8Encoding();
            String constructedString = encoding.GetString(characters);
            return (constructedString);
        }
        /// <summary>
        /// Produces the bytes that load and loadFromString wrap in a MemoryStream for Deserialize,
        /// so the text is always read back as UTF-8.
        /// </summary>
        public static Byte[] StringToUTF8ByteArray(String pXmlString)
        {
            UTF8Encoding encoding = new UTF8Encoding();
            Byte[] byteArray = encoding.GetBytes(pXmlString);
            return byteArray;
        }

        /// <summary>
        /// Builds the serializer from the runtime type of pObject, so any XML-serializable object
        /// works, not only TVTBooking. The output is indented UTF-8 text. On any exception,
        /// including a null pObject failing at GetType, the message goes to the console and "" is
        /// returned. No instance state is used.
        /// </summary>
        public string SerializeObjectToString(object pObject)
        {
            try
            {
                MemoryStream memoryStream = new MemoryStream();
                XmlSerializer xs = new XmlSerializer(pObject.GetType());
                XmlTextWriter xmlTextWriter = new XmlTextWriter(memoryStream, System.Text.Encoding.UTF8);
                xmlTextWriter.Formatting = Formatting.Indented;
                xs.Serialize(xmlTextWriter, pObject);
                // BaseStream is the MemoryStream passed in at the line above the writer setup.
                // ToArray returns every written byte whatever the stream position.
                memoryStream = (MemoryStream)xmlTextWriter.BaseStream;
                return UTF8ByteArrayToString(memoryStream.ToArray());
            }
            catch (System.Exception e)
            {
                System.Console.Out.WriteLine("error:" + e.Message);
            }
            return "";
        }

        /// <summary>
        /// Uses the same pipeline as SerializeObjectToString, then writes the text to filename.
        /// File.CreateText creates the file or overwrites an existing one. Exceptions are printed
        /// and swallowed, so the caller gets no signal of failure.
        /// </summary>
        public static void SerializeObject(object pObject, string filename)
        {
            try
            {
                String XmlizedString = null;
                MemoryStream memoryStream = new MemoryStream();
                XmlSerializer xs = new XmlSerializer(pObject.GetType());
                XmlTextWriter xmlTextWriter = new XmlTextWriter(memoryStream, System.Text.Encoding.UTF8);
                xmlTextWriter.Formatting = Formatting.Indented;
                xs.Serialize(xmlTextWriter, pObject);
                memoryStream = (MemoryStream)xmlTextWriter.BaseStream;
                XmlizedString = UTF8ByteArrayToString(memoryStream.ToArray());
                // The text already starts with the XML declaration from the XmlTextWriter, and the
                // StreamWriter writes it as UTF-8.
                StreamWriter sw = File.CreateText(filename);
                sw.Write(XmlizedString);
                sw.Close();
                sw.Dispose();
            }
            catch (System.Exception e)
            {
                System.Console.Out.WriteLine("error:" + e.Message);
            }
        }
        /// <summary>
        /// Leaves this untouched and returns a new TVTBooking. A null s throws before returnValue
        /// is set, so the result is null. Malformed XML throws inside Deserialize after the fresh
        /// instance was created, so the default-filled instance comes back instead. A non-null
        /// result alone does not prove the text parsed.
        /// </summary>
        public TVTBooking loadFromString(string s)
        {
            TVTBooking returnValue = null;
            try
            {
                // If the XSI namespace is not declared, it is added to the root tag so that xsi
                // attributes inside the document resolve. Only a bare "<TVTBooking>" tag with
                // no attributes gets the namespace added.
                int i = s.IndexOf(@"xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""", System.StringComparison.OrdinalIgnoreCase);
                // The search ignores case, but Replace at the next step is ordinal and
                // case-sensitive, so a root written "<tvtbooking>" gets no namespace added.
                if (i == -1)
                {
                    s = s.Replace("<TVTBooking>", "<TVTBooking xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">");
                }
                returnValue = new TVTBooking();
                // A new serializer is built on every call, from the type of this.
                XmlSerializer xs = new XmlSerializer(this.GetType());
                MemoryStream memoryStream = new MemoryStream(StringToUTF8ByteArray(s));
                // Deserialize fills the object with the elements found and leaves constructor and
                // initializer values for any that are missing.
                returnValue = (TVTBooking)xs.Deserialize(memoryStream);
            }
            catch (Exception e)
            {
                Console.WriteLine("error: " + e.Message);
            }
            return returnValue;
        }

        /// <summary>
        /// Reads the whole file, then follows the same steps as loadFromString. A missing or
        /// unreadable file throws before the fresh instance is created, giving null. Bad XML throws
        /// after it, giving a default-filled instance.
        /// </summary>
        public TVTBooking load(string fname)
        {
            TVTBooking returnValue = null;
            try
            {
                // StreamReader detects a UTF-8 or UTF-16 byte order mark. The text is then
                // re-encoded as UTF-8 for the serializer.
                StreamReader sr = new StreamReader(fname);
                string s = sr.ReadToEnd();
                sr.Close();
                sr.Dispose();
                int i = s.IndexOf(@"xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""", System.StringComparison.OrdinalIgnoreCase);
                if (i == -1)
                {
                    s = s.Replace("<TVTBooking>", "<TVTBooking xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">");
                }
                returnValue = new TVTBooking();
                XmlSerializer xs = new XmlSerializer(this.GetType());
                MemoryStream memoryStream = new MemoryStream(StringToUTF8ByteArray(s));
                returnValue = (TVTBooking)xs.Deserialize(memoryStream);
            }
            catch (Exception e)
            {
                Console.WriteLine("error: " + e.Message);
            }
            return returnValue;
        }

        /// <summary>
        /// SerializeObject catches its own exceptions, so errors usually appear only as its console
        /// message and not in this catch.
        /// </summary>
        public void write(string fname)
        {
            try
            {
                SerializeObject(this, fname);
            }
            catch (Exception e)
            {
                Console.WriteLine("error: " + e.Message);
            }
        }
        /// <summary>
        /// Compares element i with element i, so list order matters. The first mismatch stops the
        /// walk and appends a reason to debug, which accumulates across calls because it is never
        /// cleared here. A nested compare may append its own text before the index message. Only
        /// the three lists take part; dates, time zone and other fields do not. A null b or null
        /// list is caught and yields false with a message.
        /// </summary>
        public bool compare(TVTBooking b, ref string debug)
        {
            try
            {
                // Checking the counts first keeps the indexed loops below from reading past the
                // end of b's lists.
                if (TVTRoomInfos.Count != b.TVTRoomInfos.Count)
                {
                    debug += "TVTRoomInfos.Count != b.TVTRoomInfos.Count";
                    return (false);
                }
                if (TVTRoomEvents.Count != b.TVTRoomEvents.Count)
                {
                    debug += "TVTRoomEvents.Count(" + TVTRoomEvents.Count + ") != b.TVTRoomEvents.Count(" + b.TVTRoomEvents.Count + ")";
                    return (false);
                }
                for (int i = 0; i < TVTRoomInfos.Count; i++)
                    if (!TVTRoomInfos[i].compare(b.TVTRoomInfos[i], ref debug))
                    {
                        debug += "TVTRoomInfos[" + i + "].compare(b.TVTRoomInfos[" + i + "]";
                        return (false);
                    }
                if (b.TVTRoomEvents.Count != TVTRoomEvents.Count)
                {
                    debug += @"TVTRoomEvents.Count != b.TVTRoomEvents.Count";
                    return (false);
                }
                for (int i = 0; i < TVTRoomEvents.Count; i++)
                    if (!TVTRoomEvents[i].compare(b.TVTRoomEvents[i], ref debug))
                    {
                        debug += "TVTRoomEvents[" + i + "].compare(b.TVTRoomEvents[" + i + "]";

                        return (false);
                    }
                // When exactly one rlu is null, an empty list on the other side clears diff. For
                // example, rlu null and b.rlu empty counts as equal and the block at 209 is
                // skipped. rlu null and b.rlu holding one entry returns false.
                if ((rlu != null && b.rlu == null) || (rlu == null && b.rlu != null))
                {
                    bool diff = true;
                    if (rlu != null)
                        if (rlu.Count == 0)
                            diff = false;
                    if (b.rlu != null)
                        if (b.rlu.Count == 0)
                            diff = false;
                    if (diff)
                    {
                        debug += "rlu: one null, other not null";
                        return (false);
                    }
                }
                // When both lists exist, they must match in count and order. RoomLU.compare gives
                // no reason, so only the index is logged.
                if (rlu != null && b.rlu != null)
                {
                    if (rlu.Count != b.rlu.Count)
                    {
                        debug += @"rlu: count doesn't match";
                        return (false);
                    }
                    for (int i = 0; i < rlu.Count; i++)
                        if (!rlu[i].compare(b.rlu[i]))
                        {
                            debug += @"rlu[" + i + "].compare(b.rlu[" + i + "]";
                            return (false);
                        }
                }
                return (true);
            }
            catch (Exception e)
            {
                debug += "compare catch error: " + e.Message;
            }
            return (false);
        }

    }
    /// <summary>
    /// A named group of room strings. rl, ug and rooms are serialized; done is a runtime flag kept
    /// out of both the XML and compare.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class RoomLU
    {
        public string rl = "";
        public string ug = "";
        public List<string> rooms = new List<string>();
        [XmlIgnore]
        public bool done = false;
        public RoomLU()
        {
        }
        /// <summary>
        /// Uses ordinal string equality, and rooms must match in order. Two null lists are equal,
        /// but a null list and an empty one differ here, unlike TVTBooking.compare for rlu. A null
        /// r is caught and gives false.
        /// </summary>
        public bool compare(RoomLU r)
        {
            try
            {
                if (rl != r.rl)
                    return (false);
                if (ug != r.ug)
                    return (false);
                if (rooms == null && r.rooms != null)
                    return (false);
                if (rooms != null && r.rooms == null)
                    return (false);
                if (rooms != null && r.rooms != null)
                {
                    if (rooms.Count != r.rooms.Count)
                        return (false);
                    for (int i = 0; i < rooms.Count; i++)
                        if (rooms[i] != r.rooms[i])
                            return (false);
                }
                return (true);
            }
            catch { }
            return (false);
        }
    }
    /// <summary>
    /// One configuration entry. Public properties and non-ignored members are written to XML. The
    /// XmlIgnore fields are working values derived from Param1 or set at runtime, and are not
    /// persisted directly.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class TVTBookingElt
    {
        public int idBElt { get; set; }
        public string filename { get; set; }
        public int mode { get; set; }
        public string googleKey { get; set; }
        public int nbreJours { get; set; }
        public int nbreJours1 { get; set; }
        public string exchange2007URL { get; set; }
        public string exchange2010URL { get; set; }
        public string requeaURL { get; set; }
        public string grrURL { get; set; }
        public string user { get; set; }
        public string password { get; set; }
        public string cryptedPassword { get; set; }
        public int logoID { get; set; }
        public string logo { get; set; }
        public int flags { get; set; }
        public int calendarNum { get; set; }
        public string TVTKeyID { get; set; }
        public string TVTKeyRoomListG { get; set; }
        public bool modeBatiment { get; set; }
        public int company_ID { get; set; }
        public int mode1 { get; set; }
        public string Description { get; set; }
        public string url { get; set; }
        public string Param1 { get; set; }
        public string Param2 { get; set; }
        public string Param3 { get; set; }
        public string Param4 { get; set; }
        public string Param5 { get; set; }
        public string Param6 { get; set; }
        public int Flags1 { get; set; }
        public int Flags2 { get; set; }
        /// <summary>
        /// IsActive and isActive share one storage field. Both are XmlIgnore, so every loaded entry
        /// starts active.
        /// </summary>
        [XmlIgnore]
        public bool IsActive
        {
            get
            {
                return isActive;
            }
            set
            {
                isActive = value;
            }
        }

        public exchangeCacheServer exchangeCacheServers { get; set; }
        [XmlIgnore]
        public List<int> avertirID;
        [XmlIgnore]
        public bool isActive = true;
        [XmlIgnore]
        public bool loaded = false;
        [XmlIgnore]
        public string securitySID = "";
        [XmlIgnore]
        public string mailForReport = "";
        [XmlIgnore]
        public DateTime lastMailForExpiredToken = new DateTime(1900, 1, 1);
        [XmlIgnore]
        public int lastStateExpiredToken = 0;
        [XmlIgnore]
        public string nomListeSalles = "";
        [XmlIgnore]
        public int office365Token = 0;
        [XmlIgnore]
        public string office365TenantId = "";
        [XmlIgnore]
        public string sboTenant = "";
        [XmlIgnore]
        public string sboAppId = "";
        [XmlIgnore]
        public string sboRedirect = "";
        [XmlIgnore]
        public TVTBooking b = null;
        [XmlIgnore]
        public string tokenIssuer = "";
        [XmlIgnore]
        public string tokenOriginalDate = "";
        [XmlIgnore]
        public int btimezone = 0;
        [XmlIgnore]
        public string btimezoneStd = "";
        [XmlIgnore]
        public string btimezoneIANA = "";
        [XmlIgnore]
        public string halfdayParams = "";
        [XmlIgnore]
        public List<RoomLU> rlu;
        [XmlIgnore]
        public int dureeMaxEvenement = 0;
        [XmlIgnore]
        public int nbreJours2 = 0;
        /// <summary>
        /// Rooms, Batiments, deleteBatiments and modifs are serialized with the entry. The
        /// constructor gives the lists empty, non-null values.
        /// </summary>
        public List<Room> Rooms { get; set; }
        public List<Batiment> Batiments { get; set; }
        public List<int> deleteBatiments { get; set; }
        public bool modifs { get; set; }
        [XmlIgnore]
        public int btimezoneId = 0;
        /// <summary>
        /// XmlSerializer calls this before filling the entry, so absent elements keep these
        /// defaults, such as mode 1 and nbreJours 2. A non-null deleteBatiments is needed by
        /// regardeModifs, which reads its Count without a null check.
        /// </summary>
        public TVTBookingElt()
        {
            idBElt = 0;
            filename = "";
            mode = 1;
            googleKey = "";
            nbreJours = 2;
            nbreJours1 = 0;
            exchange2007URL = "";
            exchange2010URL = "";
            requeaURL = "";
            grrURL = "";
            user = "";;
            password = "";
            cryptedPassword = "";
            logoID = 0;
            logo = "";
            flags = 0;
            calendarNum = 0;
            TVTKeyID = "";
            TVTKeyRoomListG = "";
            modeBatiment = false;
            company_ID = 0;
            mode1 = 0;
            Description = "";
            url = "";
            Param1 = "";
            Param2 = "";
            Param3 = "";
            Param4 = "";
            Param5 = "";
            Param6 = "";
            Flags1 = 0;
            Flags2 = 0;
            exchangeCacheServers = null;
            tokenIssuer = "";
            tokenOriginalDate = "";
            Rooms = new List<Room>();
            Batiments = new List<Batiment>();
            deleteBatiments = new List<int>();//list of deleted batiments;
            modifs = false;
        }
        /// <summary>
        /// First resets every Param1-derived field to its default, so a key missing from Param1
        /// cannot keep a value from an earlier call. It then reads keys 1 to 12 and 14 to 20. A
        /// numeric value that fails to parse leaves the reset value in place. A null or empty
        /// Param1 leaves everything at defaults.
        /// </summary>
        public void metArgument()//met le parametre Param1 dans les differentes variables
        {
            dureeMaxEvenement = 0;
            office365Token = 0;
            nomListeSalles = "";
            mailForReport = "";
            sboTenant = "";
            sboAppId = "";
            sboRedirect = "";
            securitySID = "";
            nbreJours2 = 0;
            office365TenantId = "";
            tokenIssuer = "";
            tokenOriginalDate = "";
            btimezone = 0;
            btimezoneId = 0;
            btimezoneStd = "";
            btimezoneIANA = "";
            halfdayParams = "";
            lastMailForExpiredToken = new DateTime(1900, 1, 1);
            lastStateExpiredToken = 0;
            // faitArgument formats with the same culture and "yyyy/MM/dd HH:mm:ss" pattern, so the
            // key 19 date written there parses back here.
            System.Globalization.CultureInfo provider = new System.Globalization.CultureInfo("fr-FR");
            if (Param1 != null && Param1 != "")
            {
                //dureeMaxEvenement
                string s = getArgument(Param1, 1);
                if (s != "")
                {
                    try
                    {
                        dureeMaxEvenement = int.Parse(s);
                    }
                    catch
                    {
                    }
                }
                // Text values are taken as they are; getArgument returns "" for a missing key,
                // which matches the reset value.
                nomListeSalles = getArgument(Param1, 2);
                s = getArgument(Param1, 3);
                if (s != "")
                {
                    try
                    {
                        office365Token = int.Parse(s);
                    }
                    catch { }
                }
                sboTenant = getArgument(Param1, 4);
                sboAppId = getArgument(Param1, 5);
                sboRedirect = getArgument(Param1, 6);
                securitySID = getArgument(Param1, 7);
                s = getArgument(Param1, 8);
                if (s != "")
                {
                    try
                    {
                        nbreJours2 = int.Parse(s);
                    }
                    catch
                    {
                    }
                }
                office365TenantId = getArgument(Param1, 9);
                tokenIssuer = getArgument(Param1, 10);
                tokenOriginalDate = getArgument(Param1, 11);
                mailForReport = getArgument(Param1, 12);
                // Key 14 feeds btimezoneId and key 15 feeds btimezone, matching the keys
                // faitArgument writes for them.
                s = getArgument(Param1, 14);
                if (s != "")
                {
                    try
                    {
                        btimezoneId = int.Parse(s);
                    }
                    catch
                    {
                    }
                }
                s = getArgument(Param1, 15);
                if (s != "")
                {
                    try
                    {
                        btimezone = int.Parse(s);
                    }
                    catch
                    {
                    }
                }
                btimezoneStd = getArgument(Param1, 16);
                btimezoneIANA = getArgument(Param1, 17);
                halfdayParams = getArgument(Param1, 18);
                s = getArgument(Param1, 19);
                if (s != "")
                {
                    try
                    {
                        lastMailForExpiredToken = DateTime.ParseExact(s, "yyyy/MM/dd HH:mm:ss", provider);
                    }
                    catch { }
                }
                s = getArgument(Param1, 20);
                if (s != "")
                {
                    try
                    {
                        lastStateExpiredToken = int.Parse(s);
                    }
                    catch
                    {
                    }
                }
            }
        }
        /// <summary>
        /// Param1 holds "num,value" pairs joined by '¤'. Each round parses the key before the next
        /// comma. A larger key stops the search, which relies on ascending key order as
        /// faitArgument writes it. An equal key returns the text up to the next '¤' or the end, and
        /// a smaller one skips past the next '¤'. A non-numeric key throws and is caught, giving
        /// "". Values may contain commas but not '¤'.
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
                // Example: source "1,30¤2,Salles¤8,5" and num 2. Round one finds the comma at 1,
                // key 1, then '¤' at 4. Round two finds the comma at 6, key 2 matches, the next
                // '¤' is at 13, and Substring(7, 6) gives "Salles". With num 5, round three reads
                // key 8, which is larger, and "" is returned.
                do
                {
                    ind = source.IndexOf(',', last + 1);
                    if (ind == -1)
                        return (@"");
                    string st = source.Substring(last + 1, (ind - last - 1));
                    ent = int.Parse(st);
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
                return (@"");
            }
            catch { }
            return (@"");
        }
        /// <summary>
        /// Rebuilds Param1 from scratch in ascending key order, which getArgument's early stop
        /// depends on. Zero, empty and 1 January 1900 values are left out, and metArgument restores
        /// exactly those defaults, so a faitArgument then metArgument round trip keeps every value.
        /// </summary>
        public void faitArgument()
        {
            Param1 = "";
            if (dureeMaxEvenement != 0)
            {
                Param1 = addArgument(Param1, 1, dureeMaxEvenement.ToString());
            }
            if (nomListeSalles != "")
            {
                Param1 = addArgument(Param1, 2, nomListeSalles);
            }
            if (office365Token != 0)
            {
                Param1 = addArgument(Param1, 3, office365Token.ToString());
            }
            if (sboTenant != "")
            {
                Param1 = addArgument(Param1, 4, sboTenant);
            }
            if (sboAppId != "")
            {
                Param1 = addArgument(Param1, 5, sboAppId);
            }
            if (sboRedirect != "")
            {
                Param1 = addArgument(Param1, 6, sboRedirect);
            }
            if (securitySID != "")
            {
                Param1 = addArgument(Param1, 7, securitySID);
            }
            if (nbreJours2 != 0)
            {
                Param1 = addArgument(Param1, 8, nbreJours2.ToString());
            }
            if (office365TenantId != "")
            {
                Param1 = addArgument(Param1, 9, office365TenantId);
            }
            if (tokenIssuer != "")
            {
                Param1 = addArgument(Param1, 10, tokenIssuer);
            }
            if (tokenOriginalDate != "")
            {
                Param1 = addArgument(Param1, 11, tokenOriginalDate);
            }
            if (mailForReport != "")
            {
                Param1 = addArgument(Param1, 12, mailForReport);
            }
            if (btimezoneId != 0)
            {
                Param1 = addArgument(Param1, 14, btimezoneId.ToString());
            }
            if (btimezone != 0)
            {
                Param1 = addArgument(Param1, 15, btimezone.ToString());
            }
            if (btimezoneStd != "")
            {
                Param1 = addArgument(Param1, 16, btimezoneStd);
            }
            if (btimezoneIANA != "")
            {
                Param1 = addArgument(Param1, 17, btimezoneIANA);
            }
            if (halfdayParams != "")
            {
                Param1 = addArgument(Param1, 18, halfdayParams);
            }
            // 1 January 1900 is the same value metArgument resets to, so an unset date is never
            // written.
            if (lastMailForExpiredToken != new DateTime(1900, 1, 1))
            {
                System.Globalization.CultureInfo provider = new System.Globalization.CultureInfo("fr-FR");
                String s = lastMailForExpiredToken.ToString("yyyy/MM/dd HH:mm:ss", provider);
                Param1 = addArgument(Param1, 19, s);
            }
            if (lastStateExpiredToken != 0)
            {
                Param1 = addArgument(Param1, 20, lastStateExpiredToken.ToString());
            }
        }
        /// <summary>
        /// Appends one pair: addArgument("", 1, "30") gives "1,30", then addArgument("1,30", 2,
        /// "Salles") gives "1,30¤2,Salles". An empty or null arg returns source unchanged. Order
        /// and duplicates are not checked; a repeated num adds a second pair, and getArgument
        /// returns the first one.
        /// </summary>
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
        /// <summary>
        /// Marks everything as saved. It walks Batiments, then each Batiment's Rooms and their
        /// ressources, capteurs and IPX800s, clearing modifs. It replaces the entry's and each
        /// Batiment's deleted-id lists with new empty lists. Null or empty sublists are skipped.
        /// </summary>
        public void clearModifs()
        {
            modifs = false;
            deleteBatiments = new List<int>();//list of deleted batiments;
            if (Batiments != null && Batiments.Count > 0)
            {
                for (int i = 0; i < Batiments.Count; i++)
                {
                    Batiment b = Batiments[i];
                    b.modifs = false;
                    b.deletedRooms = new List<int>();//list of deleted rooms;
                    b.deletedRessources = new List<int>();//list of deleted ressources
                    b.deletedIPX800s = new List<int>();//list of deleted IPX800ss
                    b.deletedCapteurs = new List<int>();//list of deleted capteurss
                    if (b.Rooms != null && b.Rooms.Count > 0)
                    {
                        for (int j = 0; j < b.Rooms.Count; j++)
                        {
                            Room r = b.Rooms[j];
                            r.modifs = false;
                            if (r.ressources != null && r.ressources.Count > 0)
                            {
                                for (int k = 0; k < r.ressources.Count; k++)
                                {
                                    r.ressources[k].modifs = false;
                                }
                            }
                        }
                    }
                    if (b.capteurs != null && b.capteurs.Count > 0)
                    {
                        for (int j = 0; j < b.capteurs.Count; j++)
                        {
                            capteur c = b.capteurs[j];
                            c.modifs = false;
                        }
                    }
                    if (b.IPX800s != null && b.IPX800s.Count > 0)
                    {
                        for (int j = 0; j < b.IPX800s.Count; j++)
                        {
                            IPX800 ip = b.IPX800s[j];
                            ip.modifs = false;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns true at the first pending change found: deleted Batiments, then per Batiment its
        /// own flag, its rooms, capteurs and IPX800s, and finally its four deleted-id lists. Those
        /// lists are read without null checks; clearModifs leaves them as empty lists.
        /// </summary>
        public bool regardeModifs()
        {
            if (deleteBatiments.Count > 0)
            {
                return (true);
            }
            if (Batiments != null && Batiments.Count > 0)
            {
                for (int i = 0; i < Batiments.Count; i++)
                {
                    Batiment b = Batiments[i];
                    if (b.modifs)
                        return (true);
                    if (b.Rooms != null && b.Rooms.Count > 0)
                    {
                        for (int j = 0; j < b.Rooms.Count; j++)
                        {
                            Room r = b.Rooms[j];
                            if (r.modifs)
                                return (true);
                        }
                    }
                    if (b.capteurs != null && b.capteurs.Count > 0)
                    {
                        for (int j = 0; j < b.capteurs.Count; j++)
                        {
                            capteur c = b.capteurs[j];
                            if (c.modifs)
                                return (true);
                        }
                    }
                    if (b.IPX800s != null && b.IPX800s.Count > 0)
                    {
                        for (int j = 0; j < b.IPX800s.Count; j++)
                        {
                            IPX800 ip = b.IPX800s[j];
                            if (ip.modifs)
                                return (true);
                        }
                    }
                    // Deletions count as pending even when every remaining item has modifs false.
                    if (b.deletedRessources.Count > 0)
                        return (true);
                    if (b.deletedRooms.Count > 0)
                        return (true);
                    if (b.deletedCapteurs.Count > 0)
                        return (true);
                    if (b.deletedIPX800s.Count > 0)
                        return (true);
                }
            }
            return (false);
        }
        /// <summary>
        /// Copies the persisted scalar settings into a new entry with modifs false. idBElt, Rooms,
        /// Batiments, deleteBatiments, exchangeCacheServers and the XmlIgnore fields keep the
        /// constructor defaults. Because Param1 is copied, calling metArgument on the copy rebuilds
        /// its derived fields.
        /// </summary>
        public TVTBookingElt copie()
        {
            TVTBookingElt tvt = new TVTBookingElt();
            try
            {
                tvt.filename = filename;
                tvt.mode = mode;
                tvt.googleKey = googleKey;
                tvt.nbreJours = nbreJours;
                tvt.nbreJours1 = nbreJours1;
                tvt.exchange2007URL = exchange2007URL;
                tvt.exchange2010URL = exchange2010URL;
                tvt.requeaURL = requeaURL;
                tvt.grrURL = grrURL;
                tvt.user = user;;
                tvt.password = password;
                tvt.cryptedPassword = cryptedPassword;
                tvt.logo = logo;
                tvt.logoID = logoID;
                tvt.flags = flags;
                tvt.calendarNum = calendarNum;
                tvt.TVTKeyID = TVTKeyID;
                tvt.TVTKeyRoomListG = TVTKeyRoomListG;
                tvt.modeBatiment = modeBatiment;
                tvt.company_ID = company_ID;
                tvt.mode1 = mode1;
                tvt.Description = Description;
                tvt.url = url;
                tvt.Param1 = Param1;
                tvt.Param2 = Param2;
                tvt.Param3 = Param3;
                tvt.Param4 = Param4;
                tvt.Param5 = Param5;
                tvt.Param6 = Param6;
                tvt.Flags1 = Flags1;
                tvt.Flags2 = Flags2;
                tvt.modifs = false;
            }
            catch { }
            return (tvt);
        }
        /// <summary>
        /// Compares settings one by one with ordinal string and value equality, returning false at
        /// the first difference. idBElt and the Rooms, Batiments and exchangeCacheServers members
        /// take no part. A null b throws a NullReferenceException, since nothing here catches it.
        /// </summary>
        public Boolean compare(TVTBookingElt b)
        {
            if (filename != b.filename)
                return (false);
            if (mode != b.mode)
                return (false);
            if (googleKey != b.googleKey)
                return (false);
            if (nbreJours != b.nbreJours)
                return (false);
            if (nbreJours1 != b.nbreJours1)
                return (false);
            if (exchange2007URL != b.exchange2007URL)
                return (false);
            if (exchange2010URL != b.exchange2010URL)
                return (false);
            if (requeaURL != b.requeaURL)
                return (false);
            if (grrURL != b.grrURL)
                return (false);
            if (user != b.user)
                return (false);
            if (password != b.password)
                return (false);
            if (cryptedPassword != b.cryptedPassword)
                return (false);
            if (logoID != b.logoID)
                return (false);
            if (logo != b.logo)
                return (false);
            if (flags != b.flags)
                return (false);
            if (calendarNum != b.calendarNum)
                return (false);
            if (TVTKeyID != b.TVTKeyID)
                return (false);
            if (TVTKeyRoomListG != b.TVTKeyRoomListG)
                return (false);
            if (modeBatiment != b.modeBatiment)
                return (false);
            if (mode1 != b.mode1)
                return (false);
            if (Description != b.Description)
                return (false);
            if (url != b.url)
                return (false);
            if (Param1 != b.Param1)
                return (false);
            if (Param2 != b.Param2)
                return (false);
            if (Param3 != b.Param3)
                return (false);
            if (Param4 != b.Param4)
                return (false);
            if (Param5 != b.Param5)
                return (false);
            if (Flags1 != b.Flags1)
                return (false);
            if (Flags2 != b.Flags2)
                return (false);
            return (true);
        }
    }
}
