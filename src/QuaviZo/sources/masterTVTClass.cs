using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Zip;

namespace QuaviZo
{
    /// <summary>
    /// The master class of the application: the directories, the kind of database (typeDB/extDB),
    /// the data layer (tvtEVW), the debug log and the small helpers (serialize, zip, files,
    /// messages) that the data layer and the web service share.
    /// </summary>
    public partial class masterTVTClass
    {
        /// <summary>
        /// The values of typeDB: 0 is the Access mdb file (OleDb), 1 the local sdf file
        /// (SQLITE_DIRECT, the ...CE methods), 2 SQL Server (SQLSERVER_DIRECT, the ...SQL methods).
        /// typeDB is an int (the callers assign it an int and switch on it with int cases), so the
        /// values are int constants.
        /// </summary>
        public static class eTypeDB
        {
            public const int SQLITE_DIRECT = 1;
            public const int SQLSERVER_DIRECT = 2;
        }

        public int typeDB = 0; // 0 mdb 1 sdf 2 sql
        public string extDB = "";
        public int debugM = 0;
        public bool traceDuration = false;
        public string sqlOptions = "";
        public string sqlPrefix = "";
        public int langue = 0; // 0 fr, 1 en

        public QuaviZo.sources.TVToolsLocalDatabase tvtEVW = null;

        // local tools directory (the one of this machine) ; TVToolsDir may be a shared one
        public string TVToolsLocalDirectory = "";
        public string TVToolsDir = "";
        public string VideosDir = "";

        private static object _lockDebug = new object();

        public masterTVTClass(string TVToolsPath, int langue, bool traceDuration)
        {
            if (TVToolsPath == null)
            {
                TVToolsPath = "";
            }
            TVToolsPath = TVToolsPath.TrimEnd('\\', '/');
            this.TVToolsLocalDirectory = TVToolsPath;
            this.TVToolsDir = TVToolsPath;
            this.VideosDir = TVToolsPath + "\\videos";
            this.langue = langue;
            this.traceDuration = traceDuration;
        }

        /// <summary>
        /// Appends one line to the day's debug file, TVToolsLocalDirectory\prive\temp\logfileTVT
        /// yyyyMMdd.txt, and to the debug output. Does nothing unless debugM is set; never throws.
        /// </summary>
        public void AjouteDebug(string mes)
        {
            if (debugM == 0)
            {
                return;
            }
            try
            {
                System.Diagnostics.Debug.WriteLine(mes);
                string n = TVToolsLocalDirectory + "\\prive\\temp\\logfileTVT" + DateTime.Now.ToString("yyyyMMdd") + ".txt";
                lock (_lockDebug)
                {
                    creeTousDirectory(n);
                    StreamWriter sw = File.AppendText(n);
                    sw.WriteLine(DateTime.Now.ToString() + " " + mes);
                    sw.Flush();
                    sw.Close();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// XML of the object (XmlSerializer), as a string whose declaration says utf-8, so that
        /// its UTF-8 bytes deserialize back.
        /// </summary>
        public string SerializeObject(Object pObject)
        {
            try
            {
                MemoryStream memoryStream = new MemoryStream();
                XmlSerializer xs = new XmlSerializer(pObject.GetType());
                XmlTextWriter xmlTextWriter = new XmlTextWriter(memoryStream, new UTF8Encoding(false));
                xs.Serialize(xmlTextWriter, pObject);
                xmlTextWriter.Flush();
                string res = new UTF8Encoding(false).GetString(memoryStream.ToArray());
                xmlTextWriter.Close();
                return res;
            }
            catch (Exception e)
            {
                AjouteDebug("SerializeObject error=" + e.Message);
                return null;
            }
        }

        /// <summary>
        /// A zip archive (SharpZipLib) holding one entry, "datas.xml", with the UTF-8 bytes of s.
        /// </summary>
        public byte[] zipString(string s)
        {
            if (s == null)
            {
                return null;
            }
            try
            {
                byte[] datas = Encoding.UTF8.GetBytes(s);
                MemoryStream ms = new MemoryStream();
                ZipOutputStream zos = new ZipOutputStream(ms);
                zos.SetLevel(9);
                ZipEntry ze = new ZipEntry("datas.xml");
                ze.DateTime = DateTime.Now;
                ze.Size = datas.Length;
                zos.PutNextEntry(ze);
                zos.Write(datas, 0, datas.Length);
                zos.CloseEntry();
                zos.Finish();
                zos.Close();
                return ms.ToArray();
            }
            catch (Exception e)
            {
                AjouteDebug("zipString error=" + e.Message);
                return null;
            }
        }

        /// <summary>
        /// The UTF-8 bytes of s in a gzip stream (SharpZipLib), for the clients that read a plain
        /// gzip stream rather than a zip archive.
        /// </summary>
        public byte[] zipString2(string s)
        {
            if (s == null)
            {
                return null;
            }
            try
            {
                byte[] datas = Encoding.UTF8.GetBytes(s);
                MemoryStream ms = new MemoryStream();
                GZipOutputStream gzs = new GZipOutputStream(ms);
                gzs.SetLevel(9);
                gzs.Write(datas, 0, datas.Length);
                gzs.Finish();
                gzs.Close();
                return ms.ToArray();
            }
            catch (Exception e)
            {
                AjouteDebug("zipString2 error=" + e.Message);
                return null;
            }
        }

        public bool isFileExist(string filename)
        {
            if (filename == null || filename == "")
            {
                return false;
            }
            return File.Exists(filename);
        }

        /// <summary>
        /// Creates every missing directory on the way to the file name given (the part before its
        /// last separator).
        /// </summary>
        public void creeTousDirectory(string filename)
        {
            if (filename == null)
            {
                return;
            }
            int pos = filename.LastIndexOfAny(new char[] { '\\', '/' });
            if (pos <= 0)
            {
                return;
            }
            string dir = filename.Substring(0, pos);
            try
            {
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
            }
            catch (Exception e)
            {
                AjouteDebug("creeTousDirectory " + dir + " error=" + e.Message);
            }
        }

        /// <summary>
        /// Deletes the directory (with its content when recursive); false if it could not.
        /// </summary>
        public bool deleteDirectory(string dir, bool recursive)
        {
            try
            {
                if (Directory.Exists(dir))
                {
                    Directory.Delete(dir, recursive);
                }
                return true;
            }
            catch (Exception e)
            {
                AjouteDebug("deleteDirectory " + dir + " error=" + e.Message);
                return false;
            }
        }

        // message texts by number, [0] fr, [1] en
        private static Dictionary<int, string[]> messages = new Dictionary<int, string[]>()
        {
            { 88, new string[] { "Aucune catégorie", "No category" } },
        };

        /// <summary>
        /// The text of message num in the language of the application ("" for an unknown number).
        /// </summary>
        public string getMessage(int num)
        {
            string[] mes;
            if (!messages.TryGetValue(num, out mes))
            {
                return "";
            }
            if (langue >= 0 && langue < mes.Length)
            {
                return mes[langue];
            }
            return mes[0];
        }

        /// <summary>
        /// Loads the datas of a company into tvtc (a new one when null): its options (tvto),
        /// creating them when missing if creeOptions is 1.
        /// </summary>
        public QuaviZo.sources.tvtClass loadDatas2(int company_ID, int creeOptions, QuaviZo.sources.tvtClass tvtc)
        {
            if (tvtc == null)
            {
                tvtc = new QuaviZo.sources.tvtClass();
            }
            if (tvtEVW != null)
            {
                tvtc.tvto = tvtEVW.chargeOptions(company_ID, creeOptions == 1);
            }
            if (tvtc.tvto == null)
            {
                AjouteDebug("loadDatas2: no options for company " + company_ID);
            }
            return tvtc;
        }
    }
}

namespace QuaviZo.sources
{
    /// <summary>
    /// The master class as the application's start names it (QuaviZo.sources.masterTVTClass).
    /// </summary>
    public class masterTVTClass : QuaviZo.masterTVTClass
    {
        public masterTVTClass(string TVToolsPath, int langue, bool traceDuration) : base(TVToolsPath, langue, traceDuration)
        {
        }
    }

    /// <summary>
    /// The datas of the application loaded by masterTVTClass.loadDatas2.
    /// </summary>
    public class tvtClass
    {
        public TVTOptionsEVW tvto;
    }
}
