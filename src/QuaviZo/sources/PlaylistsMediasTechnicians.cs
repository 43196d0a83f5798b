/*
 * Holds the data types for playlist results, playlist history statistics, media statistics,
 * database record mappings and technician records, mostly public fields with defaults set where
 * they are declared. Two of the result types sort alphabetically by name through IComparable. The
 * technician record keeps its auxiliary data in two forms: the ETExtra object, which XML
 * serialization skips, and the Extra string, which holds that object's XML text. Before a record
 * is serialized, setExtra copies the object into the string. After a record is read, getFromExtra
 * rebuilds the object from the string and falls back to an empty object if it cannot.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Windows.Forms;

namespace QuaviZo.sources
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public class playlistResults : IComparable
    {
        public int level = 0;

        /// <summary>
        /// Sorts by name with String.Compare, so a null name comes before any string. A cast
        /// failure throws if obj is not a playlistResults.
        /// </summary>
        int IComparable.CompareTo(Object obj)
        {
            playlistResults tab = (playlistResults)obj;
            return (String.Compare(this.name, tab.name));
        }
        public string name = "";

    }

    [System.Reflection.Obfuscation(Exclude = true)]
    public class playlistResultsHead
    {
        public int otherCount = 0;
        /// <summary>
        /// otherCount is a separate counter and is not derived from the number of items.
        /// </summary>
        public List<playlistResults> items = new List<playlistResults>();
    }



    public class PlaylistHistoryEltStat
    {
        public string name = "";
        /// <summary>
        /// Holds thirty-two counters, all zero after construction. The stats list lets each
        /// statistic hold child statistics, which forms a tree.
        /// </summary>
        public int[] total = new int[32];
        public List<PlaylistHistoryEltStat> stats = new List<PlaylistHistoryEltStat>();
        public int totalGeneral = 0;
        public PlaylistHistoryEltStat()
        {
            for (int j = 0; j < 32; j++)
            {
                total[j] = 0;
            }
        }
    }

    [System.Reflection.Obfuscation(Exclude = true)]
    public class PlaylistHistoryElt
    {
        public int id = 0;
        public string name = "";
        public string path = "";
        public int rootDirId = 0;
        public string rootDirName = "";
        public int[] total = new int[32];
        /// <summary>
        /// These per-element statistics can nest, because each PlaylistHistoryEltStat has its own
        /// stats list.
        /// </summary>
        public List<PlaylistHistoryEltStat> stats = new List<PlaylistHistoryEltStat>();
        public int totalGeneral = 0;
        public string tvtcond = "";
    }

    public class playlistElt
    {
        public string name;
        /// <summary>
        /// Each element can hold child elements, so a playlistElt forms a tree of names.
        /// </summary>
        public List<playlistElt> elts = new List<playlistElt>();
    }

    /// <summary>
    /// Utilisé issu de paraserveur
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public class PlaylistHistory
    {
        public int id = 0;
        public string name = "";
        public string path = "";
        public List<playlistElt> brands = new List<playlistElt>();
        public int[] total = new int[32];
        public List<PlaylistHistoryElt> phel = new List<PlaylistHistoryElt>();
        public int totalGeneral = 0;
    }

    [System.Reflection.Obfuscation(Exclude = true)]
    public class MediaStatsResults
    {
        public string name = "";
        public int level = 0;
        public int type = 0;
        public DateTime dtStart;
        public DateTime dtEnd;
        /// <summary>
        /// Unlike the lists in the other types, smdl starts as null and must be assigned before it
        /// is enumerated.
        /// </summary>
        public List<statsMediaDiff> smdl;
    }




    [System.Reflection.Obfuscation(Exclude = true)]
    public class TVTMediasDatabase
    {
        public int compteur = 0;
        public int mediaId = 0;
        public int dataBaseId = 0;
        public int recordId = 0;
    }

    [System.Reflection.Obfuscation(Exclude = true)]
    public class UniqueID
    {
        public int compteur = 0;
        public int uniqueId = 0;
    }

    [System.Reflection.Obfuscation(Exclude = true)]
    public class EveryWhereTechnicienExtra
    {
        public int compteur { get; set; }
        public int truc { get; set; }
    }

    [System.Reflection.Obfuscation(Exclude = true)]
    public class EveryWhereTechnicien
    {
        public int compteur { get; set; }
        public int TechnicienId { get; set; }
        public string TechnicienFullName { get; set; }
        public int userLevelId { get; set; }
        public string userLevelName { get; set; }
        public DateTime Created { get; set; }
        public int CreatedId { get; set; }
        public string CreatedName { get; set; }
        public DateTime LastUpdated { get; set; }
        public int LastUpdatedId { get; set; }
        public string LastUpdatedName { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        
        
        public string Extra { get; set; }

        /// <summary>
        /// XmlIgnore keeps ETExtra out of the serialized output, so its data travels only as the
        /// XML text in Extra.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public EveryWhereTechnicienExtra ETExtra { get; set; }

        public void setExtra()
        {
            try
            {
                // A null ETExtra becomes an empty string, not null, and getFromExtra later reads
                // that back as a fresh default object. A serialization failure is rethrown
                // wrapped, with the original as the inner exception.
                Extra = ETExtra != null ? SerializeExtra(ETExtra) : "";
            }
            catch (Exception ex)
            {
                throw new Exception("Error in setExtra", ex);
            }
        }


        public void getFromExtra()
        {
            try
            {
                // Unlike setExtra, this swallows every failure: malformed XML in Extra yields a
                // default object with zero counters instead of an exception.
                ETExtra = string.IsNullOrEmpty(Extra) ? new EveryWhereTechnicienExtra() : DeserializeExtra(Extra);
            }
            catch (Exception)
            {
                ETExtra = new EveryWhereTechnicienExtra();
            }
        }

        public static string SerializeExtra(EveryWhereTechnicienExtra extra)
        {
            try
            {
                // A new XmlSerializer for this one type is built on every call. Its output is the
                // complete XML text of the object.
                var serializer = new System.Xml.Serialization.XmlSerializer(typeof(EveryWhereTechnicienExtra));
                using (var writer = new System.IO.StringWriter())
                {
                    serializer.Serialize(writer, extra);
                    return writer.ToString();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error serializing EveryWhereTechnicienExtra", ex);
            }
        }

        public static EveryWhereTechnicienExtra DeserializeExtra(string xml)
        {
            // Null or empty input returns a default object without running the serializer. Parse
            // errors are rethrown wrapped, with the original as the inner exception.
            if (string.IsNullOrEmpty(xml)) return new EveryWhereTechnicienExtra();
            try
            {
                var serializer = new System.Xml.Serialization.XmlSerializer(typeof(EveryWhereTechnicienExtra));
                using (var reader = new StringReader(xml))
                {
                    return (EveryWhereTechnicienExtra)serializer.Deserialize(reader);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error deserializing EveryWhereTechnicienExtra", ex);
            }
        }

        //we need a default constructor for everyting to work
        public EveryWhereTechnicien()
        {
            // Every property gets a non-null value, so a freshly built record serializes without
            // missing strings. Unset dates use fixed early values rather than DateTime.MinValue,
            // and EndDate lies far after StartDate.
            compteur = 0;
            TechnicienId = 0;
            TechnicienFullName = "";
            userLevelId = 0;
            userLevelName = "";
            Created = new DateTime(1900, 1, 1);
            CreatedId = 0;
            CreatedName = "";
            LastUpdated = new DateTime(1900, 1, 1);
            LastUpdatedId = 0;
            LastUpdatedName = "";
            StartDate = new DateTime(1900, 1, 1);
            EndDate = new DateTime(2099, 12, 31);
            Extra = "";
            // ETExtra starts as an empty object rather than null, so setExtra on a new record
            // writes XML text instead of an empty string.
            ETExtra = new EveryWhereTechnicienExtra();
        }
    }

    [System.Reflection.Obfuscation(Exclude = true)]
    public class TVToolsDemandeExtra
    {
        public int compteur { get; set; }
        public int truc { get; set; }

    }
}
