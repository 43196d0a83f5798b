/*
 * Publishes the local tools file tree to display machines. It decides which files under
 * TVT.TVToolsDir must be copied into a publication or export area, and it builds file lists with
 * each file's write time and size. It also asks an external command program which files a set of
 * schedules uses. A web entry point passes numbered integer commands to TVT.tvtEVW and returns
 * each result serialized and compressed in a TVToolsResponseByte. genericInt0 copies the directory
 * paths from tvtApp into TVT before running each command, and the file helpers read those TVT
 * paths. Path helpers derive thumbnail names and resolve indirect media files.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using System.Data.Sql;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Collections.Generic;
using System.Diagnostics;
using QuaviZo.sources;
using System.IO.Compression;
using System.Threading;
using Dorrera;
using System.Security.Cryptography.X509Certificates;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Net;

namespace servicecsharp
{
    public partial class TVToolsService1 : System.Web.Services.WebService
    {
        /// <summary>
        /// Copies source over dest only when dest is missing or source has a later write time. An
        /// equal or older source leaves dest untouched, so repeated calls cost only two date reads.
        /// </summary>
        public void copieBNP(string source, string dest)
        {
            bool majreg = false;
            // always must copie bnp.reg for users without administrator rights
            if (File.Exists(dest))
            {
                FileInfo fidest = new FileInfo(dest);
                FileInfo fisource = new FileInfo(source);
                if (fisource.LastWriteTime > fidest.LastWriteTime)
                {
                    majreg = true;
                }
            }
            else
            {
                majreg = true;
            }
            // creeTousDirectory is called with the full destination path just before the copy, and
            // overwrite is true so an older dest is replaced.
            if (majreg)
            {
                AjouteDebug(0, "CopieBNP source=" + source + " dest=" + dest);
                TVT.creeTousDirectory(dest);
                File.Copy(source, dest, true);
            }
        }

        /// <summary>
        /// Brings a publication folder up to date from the local tools tree, driven by the file
        /// list lTVTSI. Processing starts at index 1, so the first entry is never copied and a list
        /// with fewer than two entries does nothing. When pourExport is false the target is \trans
        /// and emergency designs are synchronised first. When it is true an export folder is
        /// emptied, filled and then compressed into tvtools.zip. Progress and errors are appended
        /// to retour only when it is non-null, so passing null turns off all reporting.
        /// </summary>
        public void MetAJourDirectoryTransPourPublicationEveryWhere(List<TVTSInfoFile> lTVTSI, ref string retour,bool pourExport,bool doNotVideo)
        {
            if (lTVTSI == null || lTVTSI.Count < 2)
            {
                return;
            }
            if (retour != null)
            {
                retour += "MetAJourDirectoryTransPourPublicationEveryWhere enter" + Environment.NewLine;
            }
            bool didit;
            int i;
            string source;
            string dest;
            bool donc = false;
            FileInfo fidest;
            FileInfo fisource;
            // Emergency design files move the other way, from \designs to \trans\designs. A file
            // is copied whenever the \designs copy is newer or the \trans copy is missing.
            if (!pourExport)
            {
                // update emergency files in any case
                i = 1;
                // Numbers 1 to 9 are tried in order, and the loop stops at the first missing
                // \designs\windowsEmergency file. With emergency1 and emergency2 present and
                // emergency3 absent, numbers 4 to 9 are never examined even if those files exist.
                while (i < 10)
                {
                    didit = false;
                    // An exception on one number is appended to retour and the loop goes on with
                    // the next number; only a missing file ends it.
                    try
                    {
                        source = TVT.TVToolsDir + "\\trans\\designs\\windowsEmergency\\emergency" + i + ".emi";
                        dest = TVT.TVToolsDir + "\\designs\\windowsEmergency\\emergency" + i + ".emi";
                        if (File.Exists(dest))
                        {
                            if (File.Exists(source))
                            {
                                FileInfo fideest = new FileInfo(dest);
                                FileInfo fisourcee = new FileInfo(source);
                                if (fideest.LastWriteTime > fisourcee.LastWriteTime)
                                {
                                    didit = true;
                                }
                            }
                            else
                            {
                                didit = true;
                            }
                            if (didit)
                            {
                                TVT.creeTousDirectory(source);
                                File.Copy(dest, source, true);
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        if (ex.Message != null)
                        {
                            if (retour != null)
                            {
                                retour += "MetAJourDirectoryTransPourPublicationEveryWhere  error= " + ex.Message + Environment.NewLine;
                            }
                        }
                    }
                    i++;
                }
                // The single emergency.emi follows the same newer-or-missing rule. It has its own
                // try, so a failure here does not stop the main copy loop that follows.
                try
                {
                    donc = false;
                    source = TVT.TVToolsDir + "\\trans\\designs\\emergency.emi";
                    dest = TVT.TVToolsDir + "\\designs\\emergency.emi";
                    if (File.Exists(dest))
                    {
                        if (File.Exists(source))
                        {
                            fidest = new FileInfo(dest);
                            fisource = new FileInfo(source);
                            if (fidest.LastWriteTime > fisource.LastWriteTime)
                            {
                                donc = true;
                            }
                        }
                        else
                        {
                            donc = true;
                        }
                        if (donc)
                        {
                            TVT.creeTousDirectory(source);
                            File.Copy(dest, source, true);
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (ex.Message != null)
                    {
                        if (retour != null)
                        {
                            retour += "MetAJourDirectoryTransPourPublicationEveryWhere  error1= " + ex.Message + Environment.NewLine;
                        }
                    }
                }
            }
            // dir is the subfolder inserted between tvtApp.TVToolsPath and each relative name. In
            // export mode the export folder under TVT.TVToolsLocalDirectory, the one the archiver
            // compresses later, is deleted beforehand.
            string dir = "\\trans";
            if (pourExport)
            {
                dir = "\\prive\\temp\\export\\tvtools";
                string todel = TVT.TVToolsLocalDirectory + dir;
                TVT.deleteDirectory(todel, true);
            }
            // Entries whose name does not start with c:\tvtools (ignoring case) are skipped, and
            // with doNotVideo set, names under c:\tvtools\videos are skipped as well.
            for (i = 1; i < lTVTSI.Count; i++)
            {
                TVTSInfoFile tvtsi = lTVTSI[i];
                didit = false;
                string spath = @"c:\tvtools";
                string videoPath = @"c:\tvtools\videos";
                try
                {
                    if (tvtsi.name.StartsWith(spath, StringComparison.CurrentCultureIgnoreCase))
                    {
                        bool treatIt = true;
                        if (doNotVideo && tvtsi.name.StartsWith(videoPath, StringComparison.CurrentCultureIgnoreCase))
                        {
                            treatIt = false;
                        }
                        if (treatIt)
                        {
                            // The part after c:\tvtools is re-rooted on both sides. For example,
                            // c:\tvtools\designs\a.x is read from TVT.TVToolsDir + \designs\a.x
                            // and written to tvtApp.TVToolsPath + dir + \designs\a.x.
                            int length = spath.Length;
                            dest = tvtApp.TVToolsPath + dir + tvtsi.name.Substring(length);
                            source = TVT.TVToolsDir + tvtsi.name.Substring(length);
                            // Schedule entries follow the source's presence. They are copied on
                            // every run with no date check, and a schedule missing from the source
                            // has its destination deleted, with deletion errors ignored.
                            if (tvtsi.type == 10)
                            {
                                // schedule
                                if (File.Exists(source))
                                {
                                    if (retour != null) // DEBUGP
                                    {
                                        retour += "must always copy schedule " + dest + Environment.NewLine;
                                    }
                                    creeTousDirectory(dest);
                                    try
                                    {
                                        File.Copy(source, dest, true/*bOverwrite*/);
                                    }
                                    catch (Exception ex)
                                    {
                                        if (retour != null)
                                        {
                                            retour += "MetAJourDirectoryTransPourPublicationEveryWhere copy error for " + dest + " error:" + ex.Message + Environment.NewLine;
                                        }
                                    }
                                }
                                else
                                {
                                    if (retour != null) // DEBUGP
                                    {
                                        retour += "must delete schedule " + dest + Environment.NewLine;
                                    }
                                    try
                                    {
                                        File.Delete(dest);
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                            else
                            {
                                // Other files are copied when the destination is missing, when the
                                // listed date is later than the destination's write time, or when
                                // a non-zero listed length differs from the destination size. A
                                // listed length of 0 turns off the size check. The date compared
                                // is the one recorded in the list entry, not the source file's own
                                // time.
                                if (File.Exists(dest))
                                {
                                    FileInfo fi = new FileInfo(dest);
                                    if (tvtsi.date > fi.LastWriteTime)
                                    {
                                        if (retour != null) // DEBUGP
                                        {
                                            retour += "file is not up to date, must copy " + dest + Environment.NewLine;
                                        }
                                        didit = true;
                                    }
                                    else if (tvtsi.len != 0 && tvtsi.len != fi.Length)
                                    {
                                        if (retour != null) // DEBUGP
                                        {
                                            retour += "file is not the same size" + dest + Environment.NewLine;
                                        }
                                        didit = true;
                                    }
                                    else
                                    {
                                        if (retour != null) // DEBUGP
                                        {
                                            retour += "file is up to date " + dest + Environment.NewLine;
                                        }
                                    }
                                }
                                else
                                {
                                    if (retour != null) // DEBUGP
                                    {
                                        retour += "file doesn't exist, must copy " + dest + Environment.NewLine;
                                    }
                                    didit = true;
                                }
                                if (didit)
                                {
                                    creeTousDirectory(dest);
                                    // A copy failure is appended to retour for that file and the
                                    // loop continues. The outer catch likewise keeps one bad entry
                                    // from ending the run.
                                    try
                                    {
                                        File.Copy(source, dest, true/*bOverwrite*/);
                                    }
                                    catch (Exception ex)
                                    {
                                        if (retour != null)
                                        {
                                            retour += "MetAJourDirectoryTransPourPublicationEveryWhere copy error for " + dest + " error:" + ex.Message + Environment.NewLine;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (ex.Message != null)
                    {
                        if (retour != null)
                        {
                            retour += "MetAJourDirectoryTransPourPublicationEveryWhere  error for " + tvtsi.name + " error:" + ex.Message + Environment.NewLine;

                        }
                    }
                }
            }
            // testeBNP runs only after a normal publication, never after an export.
            if (!pourExport)
            {
                testeBNP();
            }
            if (pourExport)
            {
                // The archiver runs from the export folder. It writes TVT.TVToolsDir\tvtools.zip
                // with the tvtools folder of that working directory as its content.
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = @"..\..\7za.exe";
                startInfo.Arguments = "a -tzip \"" + TVT.TVToolsDir + "\\tvtools.zip\" tvtools";
                startInfo.WorkingDirectory = TVT.TVToolsLocalDirectory + "\\prive\\temp\\export";
                Process myProc = null;
                myProc = Process.Start(startInfo);
                Thread.Sleep(200);
                if (myProc != null)
                {
                    // After a 200 ms pause, exit is checked up to 300 times one second apart,
                    // about five minutes in all. A process still running after that is killed, and
                    // the method returns normally either way.
                    for (int ii = 0; ii < 300; ii++)
                    {
                        if (myProc.HasExited)
                        {
                            break;
                        }
                        Thread.Sleep(1000);
                    }
                }
                if (myProc != null)
                {
                    if (!myProc.HasExited)
                    {
                        myProc.Kill();
                    }
                    myProc.Close();
                    myProc.Dispose();
                    myProc = null;
                }
            }
            if (retour != null)
            {
                retour += "MetAJourDirectoryTransPourPublicationEveryWhere quit" + Environment.NewLine;
            }
        }

        /// <summary>
        /// Asks the external command program which files the leading entries of lTVTSISource use,
        /// and appends those files, with local write times and sizes, to lTVTSI. Only the entries
        /// before the first type 10 entry are sent. If the first entry is a schedule nothing
        /// happens, and if there is no schedule at all every entry is sent. All exchange files
        /// carry IDMachine in their names, so calls for different machines use separate files.
        /// </summary>
        public void retourneLaListeDesFichiersUtilises(List<TVTSInfoFile> lTVTSISource, int IDMachine, ref List<TVTSInfoFile> lTVTSI)
        {
            if (lTVTSISource == null || lTVTSISource.Count == 0)
            {
                return;
            }
            AjouteDebug(0, "retourneLaListeDesFichiersUtilises");
            try
            {
                int i;
                int ci = 0;
                // ci ends as the index of the first schedule, which is also the number of entries
                // before it. For types 3, 3, 10, 3, ci is 2 and the first two entries are written.
                for (; ci < lTVTSISource.Count; ci++)
                {
                    TVTSInfoFile ti = lTVTSISource[ci];
                    if (ti.type == 10)// schedule
                    {
                        break;
                    }
                }
                if (ci == 0)
                {
                    return;
                }
                // Create a xml file with schedules for QuaviZoCommand
                TVToolsSchedule ts = new TVToolsSchedule();
                ts.Items = new Item[ci];
                for (i = 0; i < ci; i++)
                {
                    TVTSInfoFile tvtsi = lTVTSISource[i];
                    Item ritem = new Item();
                    ritem.name = tvtsi.name;
                    ritem.type = tvtsi.type;
                    ts.Items[i] = ritem;
                }
                // The items are saved as scheduleForWeb<ID>.xml. A command file
                // ecranCommand<ID>.xml pointing at it is written, and its quoted path is passed as
                // the program's only argument.
                string fileName = TVT.TVToolsDir + "\\prive\\temp\\scheduleForWeb"+ IDMachine+".xml";
                ts.save(fileName);
                EcranCommandParams ecp = new EcranCommandParams();
                ecp.typeCommande = 21;
                ecp.command = fileName;
                ecp.ID = IDMachine;
                string finalCmd = tvtApp.TVToolsPath + "\\prive\\temp\\ecranCommand"+ IDMachine+ ".xml";
                ecp.write(finalCmd);
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = "QuaviZoCommand.exe";
                startInfo.Arguments = "\"" + finalCmd + "\"";
                string dir = tvtApp.TVToolsPath + "\\prive";
                startInfo.WorkingDirectory = dir;
                // The old log and result files for this machine are deleted first, ignoring
                // failures. finalCmd is reused, so from here on it names the result file read
                // after the run.
                finalCmd = tvtApp.TVToolsPath + "\\prive\\temp\\logfileTVTSC"+ IDMachine+".txt";
                try { File.Delete(finalCmd); }catch {}
                finalCmd = tvtApp.TVToolsPath + "\\prive\\temp\\resTVTSC"+ IDMachine+".txt";
                try { File.Delete(finalCmd); } catch {}
                Process myProc = null;
                AjouteDebug(0,"retourneLaListeDesFichiersUtilises starting QuaviZoCommand");
                myProc = Process.Start(startInfo);
                Thread.Sleep(200);
                // Exit is checked every 100 ms, up to 600 times, about one minute. A program still
                // running is killed and its result is not read; the result file is read only when
                // the program exited by itself.
                if (myProc != null)
                {
                    for (i = 0; i < 600; i++)
                    {
                        if (myProc.HasExited)
                        {
                            AjouteDebug(0,"retourneLaListeDesFichiersUtilises quit loop after"+ i);
                            break;
                        }
                        Thread.Sleep(100);
                    }
                }
                AjouteDebug(0, "retourneLaListeDesFichiersUtilises after loop");
                if (myProc != null)
                {
                    if (!myProc.HasExited)
                    {
                        myProc.Kill();
                    }
                    else
                    {
                        if (File.Exists(finalCmd))
                        {
                            // The result is read with Encoding.Default, and each line is taken as
                            // one file name.
                            StreamReader stream = new StreamReader(finalCmd, Encoding.Default);
                            string content = stream.ReadToEnd();
                            stream.Close();
                            stream.Dispose();
                            StringReader sr = new StringReader(content);
                            for (; ; ) // name
                            {
                                string name = sr.ReadLine();
                                if (name == null)
                                {
                                    break;
                                }
                                TVTSInfoFile tvtsi = new TVTSInfoFile();
                                tvtsi.name = name;
                                // Names under c:\tvtools get the write time and size of the
                                // matching file under TVT.TVToolsDir. Missing files and names
                                // outside that root get a fixed early sentinel date and no length,
                                // so they compare older than any real file.
                                string spath = @"c:\tvtools";
                                if (name.StartsWith(spath, StringComparison.CurrentCultureIgnoreCase))
                                {
                                    int length = spath.Length;
                                    dir = TVT.TVToolsDir + name.Substring(length);
                                    if (File.Exists(dir))
                                    {
                                        FileInfo fi = new FileInfo(dir);
                                        tvtsi.date = fi.LastWriteTime;
                                        tvtsi.len = fi.Length;
                                    }
                                    else
                                    {
                                        tvtsi.date = new DateTime(1900, 1, 1);
                                    }
                                }
                                else
                                {
                                    tvtsi.date = new DateTime(1900, 1, 1);
                                }
                                // Entries are appended, so anything the caller already put in
                                // lTVTSI stays in front of them.
                                lTVTSI.Add(tvtsi);
                                // if video, add a vignete after that
                                spath = @"c:\tvtools\videos";
                                if (name.StartsWith(spath, StringComparison.CurrentCultureIgnoreCase))
                                {
                                    int length = spath.Length;
                                    string rel = "\\videos" + name.Substring(length);
                                    int pos = rel.LastIndexOf('\\');
                                    if (pos != -1)
                                    {
                                        string avoir = rel.Substring(0, pos);
                                        avoir += "\\temp\\" + rel.Substring(pos + 1);
                                        pos = avoir.LastIndexOf('.');
                                        if (pos != -1)
                                        {
                                            rel = avoir.Substring(0, pos) + "_" + avoir.Substring(pos + 1) + ".jpg";
                                            string fullnam = TVT.TVToolsDir + rel;
                                            if (File.Exists(fullnam))
                                            {
                                                FileInfo fi = new FileInfo(fullnam);
                                                tvtsi = new TVTSInfoFile();
                                                tvtsi.name = "c:\\tvtools" + rel;
                                                tvtsi.date = fi.LastWriteTime;
                                                tvtsi.len = fi.Length;
                                                lTVTSI.Add(tvtsi);
                                            }
                                        }
                                    }
                                }
                            }
                            sr.Dispose();
                        }
                    }
                    myProc.Close();
                    myProc.Dispose();
                    myProc = null;
                }
            }
            catch (Exception ex)
            {
                if (ex.Message != null)
                {
                    AjouteDebug(0,"retourneLaListeDesFichiersUtilises error: " + ex.Message);

                }
            }
            AjouteDebug(0, "retourneLaListeDesFichiersUtilises fin");
        }

        /// <summary>
        /// Collects files matching the search pattern ext under dir into lTVTSI. Each entry holds
        /// the name relative to root, optionally prefixed by addRoot, plus write time and size.
        /// With recur set, subdirectories are visited before the files of dir itself, so deeper
        /// files appear earlier in the list.
        /// </summary>
        public void getFilesFromDirectory(string dir, string ext, string root, bool recur, bool includeTempDir, bool includeIDsDir, ref List<TVTSInfoFile> lTVTSI, string addRoot)
        {
            try
            {
                if (recur)
                {
                    // Folders named temp or IDs (any case) are skipped with their whole subtree
                    // unless the matching include flag is set. The name compared is only the last
                    // path segment.
                    string[] subDirectories = Directory.GetDirectories(dir);
                    foreach (string subDirectory in subDirectories)
                    {
                        string subDirectorymin = subDirectory.Substring(subDirectory.LastIndexOf('\\') + 1);
                        bool doit = true;
                        if (!includeTempDir && subDirectorymin.Equals("temp", StringComparison.InvariantCultureIgnoreCase))
                        {
                            doit = false;
                        }
                        if (!includeIDsDir && subDirectorymin.Equals("IDs", StringComparison.InvariantCultureIgnoreCase))
                        {
                            doit = false;
                        }
                        if (doit)
                        {
                            // Each recursive call has its own try, so an error in one subfolder
                            // loses only that subfolder. An error listing dir's subfolders loses
                            // dir's own files as well.
                            getFilesFromDirectory(subDirectory, ext, root, recur, includeTempDir, includeIDsDir, ref lTVTSI, addRoot);
                        }
                    }
                }
                string[] files = Directory.GetFiles(dir, ext);
                foreach (string file in files)
                {
                    // Some system and temporary files are left out: thumbs.db, .DS_Store and
                    // .index by exact name, and any file whose name without extension starts with
                    // ~.
                    bool doit = true;
                    string basename = file.Substring(file.LastIndexOf('\\') + 1);
                    if (basename.Equals("thumbs.db", StringComparison.InvariantCultureIgnoreCase))
                    {
                        doit = false;
                    }
                    if (basename.Equals(".DS_Store", StringComparison.InvariantCultureIgnoreCase))
                    {
                        doit = false;
                    }
                    if (basename.Equals(".index", StringComparison.InvariantCultureIgnoreCase))
                    {
                        doit = false;
                    }
                    basename = System.IO.Path.GetFileNameWithoutExtension(file);
                    if (basename.StartsWith("~"))
                    {
                        doit = false;
                    }
                    if (doit)
                    {
                        TVTSInfoFile tvtsi = new TVTSInfoFile();
                        // Files not under root are dropped without logging. The extra character
                        // removed is the separator: with root c:\data, c:\data\img\a.png becomes
                        // img\a.png, and with addRoot pub it becomes pub\img\a.png. root is
                        // expected without a trailing backslash; with one, the first character of
                        // each name would be lost.
                        if (file.StartsWith(root, StringComparison.CurrentCultureIgnoreCase))
                        {
                            int length = root.Length;
                            tvtsi.name = file.Substring(length + 1);
                            if (addRoot != "")
                            {
                                tvtsi.name = addRoot + "\\" + tvtsi.name;
                            }
                            FileInfo fi = new FileInfo(file);
                            tvtsi.date = fi.LastWriteTime;
                            tvtsi.len = fi.Length;
                            lTVTSI.Add(tvtsi);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (ex.Message != null)
                {
                    AjouteDebug(0,"getFilesFromDirectory error: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Treats two times as the same when they are less than 6 seconds apart in either
        /// direction, or exactly one hour apart. For example, 3600 s gives true, 5.9 s true, -7 s
        /// false and 3601 s false. The hour case needs an exact difference, so 3600.5 s is false.
        /// </summary>
        public bool compareTime(DateTime dt, DateTime dt1)
        {
            TimeSpan ts = dt.Subtract(dt1);
            double diff = ts.TotalSeconds;
            if (diff == 3600.0 || diff == -3600.0)
            {
                return true;
            }
            if (diff < 0)
            {
                diff = -diff;
            }
            if (diff < 6) // 6 secondes de difference
            {
                return true;
            }
            return false;
        }



        /// <summary>
        /// Web-facing entry point that passes its arguments unchanged to genericInt0 and returns
        /// that response.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        [WebMethod]
        public TVToolsResponseByte genericInt(int IDMachine, int commande, int num)
        {
            return genericInt0(IDMachine, commande, num);
        }


        /// <summary>
        /// Runs command number commande with argument num, whose meaning depends on the command.
        /// Commands that return data serialize the result with TVT.SerializeObject and compress it
        /// into retour.res. Commands that only act, or queries that return null, leave res as
        /// initTVToolsResponseByte set it. An unknown number, including 13 and 23 which have no
        /// case, or any exception sets retour.error; the response is returned instead of the
        /// exception being thrown.
        /// </summary>
        [System.Reflection.Obfuscation(Feature = "virtualization", Exclude = false)]
        [System.Reflection.Obfuscation(Feature = "encrypt symbol names", Exclude = false)]
        [System.Reflection.Obfuscation(Exclude = false)]
        public TVToolsResponseByte genericInt0(int IDMachine, int commande, int num)
        {
            TVToolsResponseByte retour = new TVToolsResponseByte();
            initTVToolsResponseByte(ref retour);
            try
            {
                // A non-empty message from verifieEVW stops the call before any command runs and
                // is returned as the error.
                string errVerifie = verifieEVW();
                if (errVerifie != "")
                {
                    retour.error = errVerifie;
                    return retour;
                }
                // Missing directories are only logged, inside the application lock; execution
                // continues. The next steps copy the tvtApp values, empty or not, into TVT, where
                // every command and the file helpers read them.
                if (tvtApp.tvtoolsDir == null || tvtApp.tvtoolsDir == "" || tvtApp.videosDir == null || tvtApp.videosDir == "")
                {
                    HttpContext.Current.Application.Lock();
                    if (tvtApp.tvtoolsDir == null || tvtApp.tvtoolsDir == "")
                    {
                        AjouteDebug(0, "tvtooldDir=null!");
                    }
                    if (tvtApp.videosDir == null || tvtApp.videosDir == "")
                    {
                        AjouteDebug(0, "videosDir=null!");
                    }
                    HttpContext.Current.Application.UnLock();
                }
                if (TVT.TVToolsDir != tvtApp.tvtoolsDir)
                {
                    TVT.TVToolsDir = tvtApp.tvtoolsDir;
                }
                if (TVT.VideosDir != tvtApp.videosDir)
                {
                    TVT.VideosDir = tvtApp.videosDir;
                }
                switch (commande)
                {
                    case 1: // UserOptions
                        {
                            TVTUserOptions tuo = TVT.tvtEVW.chargeUserOptions(num);
                            if (tuo != null)
                            {
                                string res = TVT.SerializeObject(tuo);
                                retour.res = TVT.zipString(res);
                            }
                        }
                        break;
                    case 2: // ScheduleLevels delete
                        {
                            TVT.tvtEVW.ScheduleLevelsDelete(num);
                        }
                        break;
                    case 3: // SEItems
                        {
                            List<SEItem> lsei = TVT.tvtEVW.readAllSEItemOfSElement(num);
                            if (lsei != null)
                            {
                                string res = TVT.SerializeObject(lsei);
                                retour.res = TVT.zipString(res);
                            }
                        }
                        break;
                    case 4: // SEItems of group
                        {
                            List<SEItem> lsei2 = TVT.tvtEVW.readAllSEItemOfScheduleGroup(num);
                            if (lsei2 != null)
                            {
                                string res = TVT.SerializeObject(lsei2);
                                retour.res = TVT.zipString(res);
                            }
                        }
                        break;
                    case 5: // User Group List
                        {
                            List<TVTUserGroup> ltug = TVT.tvtEVW.getTVTUserGroupList();
                            if (ltug != null)
                            {
                                string res = TVT.SerializeObject(ltug);
                                retour.res = TVT.zipString(res);
                            }
                        }
                        break;
                    case 6: // Users List
                        {
                            List<TVTUser> ltu = TVT.tvtEVW.getTVTUserList(num, false);
                            if (ltu != null)
                            {
                                string res = TVT.SerializeObject(ltu);
                                retour.res = TVT.zipString(res);
                            }
                        }
                        break;
                    case 7: // UserDelete
                        {
                            TVT.tvtEVW.TVTUserDelete(num);
                        }
                        break;
                    case 8: // Template List
                        {
                            int compteur = 1;
                            List<TemplateListElement> ltle = new List<TemplateListElement>();
                            // The template search starts at TVT.TVToolsDir\TVTSTemplate with level
                            // 0 and compteur 1. compteur is passed by reference, so the search can
                            // change it.
                            TVT.tvtEVW.chercheTVTSTemplate2(TVT.TVToolsDir+"\\TVTSTemplate", ref ltle, 0, ref compteur);
                            string res = TVT.SerializeObject(ltle);
                            retour.res = TVT.zipString(res);
                        }
                        break;
                    case 9: // Champs defenition list
                        {
                            List<Champs> lc = TVT.tvtEVW.chercheChamps();
                            if (lc != null)
                            {
                                string res = TVT.SerializeObject(lc);
                                retour.res = TVT.zipString(res);
                            }
                        }
                        break;
                    case 10: // Rens liste definition list
                        {
                            List<RensListeDef> lrld = TVT.tvtEVW.chercheListes();
                            if (lrld != null)
                            {
                                string res = TVT.SerializeObject(lrld);
                                retour.res = TVT.zipString(res);
                            }
                        }
                        break;
                    case 11: // ScheduleGroups List
                        {
                            List<ScheduleGroups> lsg = TVT.tvtEVW.getScheduleGroupsList(num);
                            if (lsg != null)
                            {
                                string res = TVT.SerializeObject(lsg);
                                retour.res = TVT.zipString(res);
                            }
                        }
                        break;
                    case 12: // get TVTUser from ID (sql only)
                        {
                            // Nothing is returned unless TVT.typeDB is 2, and res then keeps its
                            // initial value.
                            if (TVT.typeDB == 2)
                            {
                                TVTUser tu = TVT.tvtEVW.getTVTUserFromIdSQL(num);
                                if (tu != null)
                                {
                                    string res = TVT.SerializeObject(tu);
                                    retour.res = TVT.zipString(res);
                                }
                            }
                        }
                        break;
                    case 14: // reinit database
                        {
                            TVT.tvtEVW.deleteDatabase(num);
                        }
                        break;
                    case 15: // resetThumbnails
                        {
                            TVT.tvtEVW.resetThumbnails(TVT.TVToolsDir, TVT.VideosDir);
                        }
                        break;
                    case 16: // getMediaItemsList
                        {
                            List<MediaItems> lmi = new List<MediaItems>();
                            lmi = TVT.tvtEVW.getMediaItemsList(num, null);
                            if (lmi != null)
                            {
                                string res = TVT.SerializeObject(lmi);
                                retour.res = TVT.zipString(res);
                            }
                        }
                        break;
                    case 17: // clearInfosID
                        {
                            TVT.tvtEVW.clearInfosID(num);
                        }
                        break;
                    case 18: // chercheEncodeJobs
                        {
                            AjouteDebug(0, "chercheEncodeJobs");
                            List<encodeJob> lej = TVT.tvtEVW.chercheEncodeJobs();
                            // An empty job list is treated like null and leaves res unset. In both
                            // cases, each of the two status files under TVT.VideosDir\temp that
                            // exists is returned whole, in s1 and s2.
                            if (lej != null && lej.Count > 0)
                            {
                                string res = TVT.SerializeObject(lej);
                                retour.res = TVT.zipString(res);

                            }
                            else
                            {
                                AjouteDebug(0, "no Jobs!");
                            }
                            string fichier = TVT.VideosDir + "\\temp\\serviceStatus.txt";
                            if (TVT.isFileExist(fichier))
                            {
                                System.IO.StreamReader srr = new System.IO.StreamReader(fichier);
                                retour.s1 = srr.ReadToEnd();
                                srr.Close();
                                srr.Dispose();

                            }
                            fichier = TVT.VideosDir + "\\temp\\encodingStatus.txt";
                            if (TVT.isFileExist(fichier))
                            {
                                System.IO.StreamReader srr = new System.IO.StreamReader(fichier);
                                retour.s2 = srr.ReadToEnd();
                                srr.Close();
                                srr.Dispose();
                            }

                        }
                        break;
                    case 19: // clearJobs
                        {
                            TVT.tvtEVW.clearJobs();
                        }
                        break;
                    case 20: // resetJournalModif
                        {
                            TVT.tvtEVW.resetJournalModif();
                        }
                        break;
                    case 21: // getMediaItem
                        {
                            MediaItems mi = TVT.tvtEVW.getMediaItem(num);
                            if (mi != null)
                            {
                                string res = TVT.SerializeObject(mi);
                                retour.res = TVT.zipString(res);
                            }
                        }
                        break;
                    case 22: // getScheduleGroups
                        {
                            ScheduleGroups sg = TVT.tvtEVW.getScheduleGroups(num);
                            if (sg != null)
                            {
                                // The group's items are loaded separately, by its compteur field,
                                // before serialization so they are sent with the group.
                                sg._seil = TVT.tvtEVW.readAllSEItemOfScheduleGroup(sg.compteur);
                                string res = TVT.SerializeObject(sg);
                                retour.res = TVT.zipString(res);
                            }
                        }
                        break;
                    case 24: // delete TVTUserProfilePersonalise
                        {
                            TVT.tvtEVW.TVTUserProfilePersonaliseDelete(num);
                        }
                        break;
                    // Runs the same query as command 16 and differs only in compressing with
                    // zipString2.
                    case 25: // getMediaItemsList
                        {
                            List<MediaItems> lmi = new List<MediaItems>();
                            lmi = TVT.tvtEVW.getMediaItemsList(num, null);
                            if (lmi != null)
                            {
                                string res = TVT.SerializeObject(lmi);
                                retour.res = TVT.zipString2(res);
                            }
                        }
                        break;
                    case 26: // update apk
                        {
                            // The package is downloaded to a temporary file in the folder given by
                            // bufSX[14] of the loaded data, after any older temporary file is
                            // deleted. A download error is reported in retour.error and the
                            // command goes on.
                            tvtClass tvtc = TVT.loadDatas2(0, 1, null);
                            string tmp = tvtc.tvto.bufSX[14] + "\\TVSlide4Droid2_temp.apk";
                            AjouteDebug(0,"must update apk filename="+tmp);
                            creeTousDirectory(tmp);
                            try
                            {
                                File.Delete(tmp);
                            }
                            catch
                            {
                            }
                            Uri myUri = new Uri("https://downloads.example/TVSlide-versions/Latest/TVSlide4Droid2.apk");
                            try
                            {
                                using (WebClient wc = new WebClient())
                                {
                                    wc.DownloadFile(myUri,tmp);
                                }
                            }
                            catch (System.Exception ex)
                            {
                                retour.error = "cannot load https://downloads.example/TVSlide-versions/Latest/TVSlide4Droid2.apk to "+tmp+" error=" + ex.Message;
                                AjouteDebug(0,retour.error);
                            }
                            // The final package is replaced only if the temporary file exists
                            // after the download attempt. Failures to delete the old package or to
                            // move the new one are ignored.
                            if (File.Exists(tmp))
                            {
                                string ok = tvtc.tvto.bufSX[14] + "\\TVSlide4Droid2.apk";
                                try
                                {
                                    File.Delete(ok);
                                }
                                catch
                                {
                                }
                                try
                                {
                                    File.Move(tmp, ok);
                                }
                                catch
                                {
                                }
                            }

                        }
                        break;
                    default:
                        retour.error = "unknown genericInt command:"+commande;
                        break;
                }
            }
            catch (Exception ex)
            {
                if (ex.Message != null)
                {
                    retour.error = "genericInt error: " + ex.Message;
                    AjouteDebug(0, retour.error);
                }
            }
            return retour;
        }

        /// <summary>
        /// Wraps source with % wildcards for a LIKE pattern: mode 0 gives %abc%, mode 1 %abc, mode
        /// 2 abc%, and any other mode leaves it bare. Single and double quotes are then doubled, so
        /// it's in mode 2 becomes it''s%. Any % already in source stays a wildcard.
        /// </summary>
        public string ajouteCritereLike(string source, int mode)
        {
            string retour = source;
            switch (mode)
            {
                case 0: // commence et fini par
                    retour = "%" + source + "%";
                    break;
                case 1: // que fini pas
                    retour = "%" + source;
                    break;
                case 2: // que commence par
                    retour = source + "%";
                    break;
            }
            retour = retour.Replace("'", "''");
            retour = retour.Replace("\"", "\"\"");
            return retour;
        }

        /// <summary>
        /// Turns a stored name and its type into a full path and returns it. It also fills
        /// realName1 with the path relative to its base folder, mediaDirectory with the folder of
        /// the resolved path, and nomVign with the thumbnail path. complex, realName1 and nomVign
        /// are written only in the branches that set them, so the caller's values remain otherwise.
        /// On an exception the path built so far is returned.
        /// </summary>
        public string getFullName(TVTDatabaseApplication tvtApp, string name, int type, ref bool complex, ref string realName1, ref string mediaDirectory, ref string nomVign, bool nePasGererComplex)
        {
            AjouteDebug(0, "getfullanme name:" + name + " type:" + type + " TVT.VideosDir:" + TVT.VideosDir);
            string retour = "";
            mediaDirectory = "";
            try
            {
                retour = name;
                // Types 0, 3, 4 and 5 are placed under fixed subfolders of TVT.TVToolsDir and mark
                // complex. Type 1 goes under TVT.VideosDir, and any other type keeps the name
                // unchanged.
                switch (type)
                {
                    case 0: // design
                        realName1 = "\\designs\\" + retour;
                        complex = true;
                        retour = TVT.TVToolsDir + "\\designs\\" + retour;
                        break;
                    case 1: // media
                        realName1 = retour;
                        // A name starting with \\ or containing a colon counts as already absolute
                        // and is kept as it is, with realName1 equal to it.
                        if (!retour.StartsWith("\\\\") && !retour.Contains(":"))
                        {
                            retour = TVT.VideosDir + "\\" + retour;
                        }
                        break;
                    case 3: // commands
                        complex = true;
                        realName1 = "\\commands\\" + retour;
                        retour = TVT.TVToolsDir + "\\commands\\" + retour;
                        break;
                    case 4: // templates
                        complex = true;
                        realName1 = "\\templates\\" + retour;
                        retour = TVT.TVToolsDir + "\\templates\\" + retour;
                        break;

                    case 5: // databases
                        complex = true;
                        realName1 = "\\misc\\Databases\\" + retour;
                        retour = TVT.TVToolsDir + "\\misc\\Databases\\" + retour;
                        break;
                }
                // mediaDirectory is taken before the txt redirect below. For an indirect media
                // file it is therefore the folder of the txt file, not of the IDs target.
                mediaDirectory = System.IO.Path.GetDirectoryName(retour);

                string ext = System.IO.Path.GetExtension(retour);
                if (ext.StartsWith("."))
                {
                    ext = ext.Substring(1);
                }
                ext = ext.ToLower();
                // A .txt whose first line starts with TVTS: points to a file in the IDs subfolder
                // next to it. With VideosDir d:\v and d:\v\promo.txt starting with TVTS:abc, the
                // result is d:\v\IDs\abc and realName1 is IDs\abc. Outside VideosDir, realName1 is
                // the full path. nePasGererComplex skips this lookup, and it applies whatever the
                // type.
                if (ext == "txt")
                {
                    if (!nePasGererComplex)
                    {
                        if (File.Exists(retour))
                        {
                            StreamReader stream = new StreamReader(retour);
                            string idtvts = stream.ReadLine();
                            stream.Close();
                            stream.Dispose();
                            if (idtvts != null && idtvts.StartsWith("TVTS:"))
                            {
                                complex = true;
                                retour = System.IO.Path.GetDirectoryName(retour) + "\\IDs\\" + idtvts.Substring(5);
                                int length = TVT.VideosDir.Length;
                                realName1 = retour.StartsWith(TVT.VideosDir + "\\", StringComparison.CurrentCultureIgnoreCase) ? retour.Substring(length + 1) : retour;
                                AjouteDebug(0, "complex media detected: " + retour + " reduit: " + realName1);
                            }
                        }
                    }
                }

                int pos;
                switch (type)
                {
                    // Designs get a thumbnail folder per file: d:\t\designs\show.xml gives
                    // d:\t\designs\temp\show_vign\temp\1.png. A file name without a dot leaves
                    // nomVign unchanged.
                    case 0:
                        //  \designs
                        pos = retour.LastIndexOf('\\');
                        if (pos != -1)
                        {
                            string avoir = retour.Substring(0, pos);
                            string avoir1 = retour.Substring(pos + 1);
                            pos = avoir1.LastIndexOf('.');
                            if (pos != -1)
                            {
                                avoir1 = avoir1.Substring(0, pos);
                                nomVign = avoir + "\\temp\\" + avoir1 + "_vign\\temp\\1.png";
                            }
                        }
                        break;
                    // The extension is folded into the thumbnail name: d:\v\clip.mp4 gives
                    // d:\v\temp\clip_mp4.jpg, and d:\v\clip gives d:\v\temp\clip.jpg. The file
                    // list builds video thumbnail entries the same way.
                    case 1:// medias
                        // vignette terminee par .jpg
                        pos = retour.LastIndexOf('\\');
                        if (pos != -1)
                        {
                            string avoir = retour.Substring(0, pos);
                            avoir += "\\temp\\" + retour.Substring(pos + 1);
                            pos = avoir.LastIndexOf('.');
                            if (pos != -1)
                            {
                                nomVign = avoir.Substring(0, pos) + "_" + avoir.Substring(pos + 1) + ".jpg";
                            }
                            else
                            {
                                nomVign = avoir + ".jpg";
                            }
                        }
                        break;
                    // Types 2 and 5 get a fixed relative thumbnail name not tied to the file. Type
                    // 3 has no case, so nomVign keeps the caller's value.
                    case 2: // thumbnails
                    case 5: // database
                        nomVign = "vignetteGroupe.png";
                        break;
                    // Templates drop the extension: d:\t\templates\a.tpl gives
                    // d:\t\templates\temp\a.png. A name without a dot leaves nomVign unchanged.
                    case 4:// templates
                        //  \templates
                        pos = retour.LastIndexOf('\\');
                        if (pos != -1)
                        {
                            string avoir = retour.Substring(0, pos);
                            string avoir1 = retour.Substring(pos + 1);
                            pos = avoir1.LastIndexOf('.');
                            if (pos != -1)
                            {
                                avoir1 = avoir1.Substring(0, pos);
                                nomVign = avoir + "\\temp\\" + avoir1 + ".png";
                            }
                        }
                        break;
                }

            }
            catch (Exception ex)
            {
                if (ex.Message != null)
                {
                    AjouteDebug(0, "getFullName error:" + ex.Message);
                }
            }
            AjouteDebug(0, "getFullName return=" + retour + " realName1=" + realName1 + " nomVign=" + nomVign);
            return (retour);
        }


    }
}
