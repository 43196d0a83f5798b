/*
 * Builds one shared copy of the service's application and drives its genericInt web method.
 * ServiceApp is created once for every test class in the "service" collection. It wipes the
 * configured folder, writes the options file and a fresh database, then lets the first service
 * object run the one-time initialisation. Tests that change this shared state, such as the options
 * file or Db.ok, put it back in finally blocks. Read turns a returned byte array back into an
 * object from a zip entry or a gzip stream. The last test instead starts the real host with
 * start.sh on a free port and calls it over HTTP.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using ICSharpCode.SharpZipLib.Zip;
using QuaviZo.sources;
using Dorrera;
using servicecsharp;
using Xunit;

namespace TVTools.Tests
{
    /// <summary>
    /// The web service's application as the host starts it: the folder named by App.config's TVToolsPath
    /// gets the options file (typeBase 1) and a fresh database from the base schema, then the first
    /// TVToolsService1 touches TVTDatabaseApplication.Instance, which runs Init once for the whole run.
    /// </summary>
    public sealed class ServiceApp : IDisposable
    {
        /// <summary>
        /// The folder holding options, database and log for the whole run; it is recreated at
        /// construction and deleted at Dispose.
        /// </summary>
        public readonly string Dir;
        public readonly TVTDatabaseApplication App;

        public ServiceApp()
        {
            // App.config's TVToolsPath is absolute: MONO_IOMAP maps the code's backslashes in absolute paths only.
            Dir = ConfigurationManager.AppSettings["TVToolsPath"];
            // Deleting first means each run starts with no database, options or log left over from
            // an earlier run.
            if (Directory.Exists(Dir)) Directory.Delete(Dir, true);
            Directory.CreateDirectory(Path.Combine(Dir, "prive"));
            // The options file and the database must exist before TVToolsService1 is constructed,
            // because that first construction runs Init, which reads them.
            using (var w = new StreamWriter(Path.Combine(Dir, "prive", "QuaviZoOptions.xml")))
                new XmlSerializer(typeof(TVTOptions)).Serialize(w, new TVTOptions { typeBase = 1 });
            string sdf = Path.Combine(Dir, "prive", "QuaviZo.sdf");
            // Init's upgrade then runs against the bare base schema; the first test checks that it
            // added its tables.
            CeDatabase.ApplySchema("Data Source=" + sdf + ";", CeDatabase.SchemaFile);
            var service = new TVToolsService1();
            App = service.tvtApp;
            // as on the first request: the tools and videos directories are filled in from company 0's options
            service.verifieEVW();
        }

        /// <summary>
        /// Shortcut to the local database object that every test in the collection shares; tests
        /// switch its ok field to simulate a database that is not ready.
        /// </summary>
        public TVToolsLocalDatabase Db { get { return App.TVT.tvtEVW; } }

        public void Dispose()
        {
            // A failed delete is ignored; the next ServiceApp constructor deletes the folder
            // anyway.
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }

        /// <summary>genericInt as ASP.NET calls it: a new service object per request.</summary>
        public TVToolsResponseByte Call(int commande, int num)
        {
            // The first argument 1 is the machine id, the same as IDMachine=1 in the HTTP test.
            return new TVToolsService1().genericInt(1, commande, num);
        }

        /// <summary>res read back: unzipped (zipString: a zip holding datas.xml; zipString2: gzip), then XML.</summary>
        public static T Read<T>(byte[] res, bool gzip = false)
        {
            // A null res is the error case, where the service sets error instead, so reading it
            // fails here first.
            Assert.NotNull(res);
            Stream s = new MemoryStream(res);
            if (gzip) s = new GZipStream(s, CompressionMode.Decompress);
            else { var z = new ZipInputStream(s); Assert.Equal("datas.xml", z.GetNextEntry().Name); s = z; }
            // Disposing the outer stream also closes the wrapped stream.
            using (s) return (T)new XmlSerializer(typeof(T)).Deserialize(s);
        }
    }

    /// <summary>
    /// xUnit creates one ServiceApp for all classes marked [Collection("service")] and runs their
    /// tests one after another, so the shared application and Db.ok are never changed by two tests
    /// at once.
    /// </summary>
    [CollectionDefinition("service")]
    public class ServiceCollection : ICollectionFixture<ServiceApp> { }

    [Collection("service")]
    public class ServiceTests
    {
        readonly ServiceApp app;
        public ServiceTests(ServiceApp app) { this.app = app; }

        [Fact]
        public void Init_reads_settings_and_options_and_upgrades_the_database()
        {
            TVTDatabaseApplication a = app.App;
            Assert.True(a.loaded);
            Assert.Equal(1, a.debugM);
            Assert.Equal(app.Dir, a.TVToolsPath);
            Assert.Equal(1, a.typeDB);
            Assert.Equal(1, a.myTVTOptions.typeBase);
            // The path is built with backslashes; it resolves on Mono only because MONO_IOMAP maps
            // them.
            Assert.Equal(a.TVToolsPath + "\\prive\\QuaviZo.sdf", a.databasePath);
            Assert.Equal(1, a.TVT.typeDB);
            Assert.Equal(1, a.TVT.tvtEVW.ok);
            var c = new System.Data.SqlServerCe.SqlCeConnection("Data Source=" + a.databasePath + ";");
            c.Open();
            Assert.True(a.TVT.tvtEVW.DoesTableExistCE(ref c, "userProfiles"), "the upgrade creates its tables");
            c.Dispose();
            // The log name is the logfile prefix followed by today's date as yyyyMMdd and ".txt".
            string log = File.ReadAllText(a.logfile + DateTime.Now.ToString("yyyyMMdd") + ".txt");
            // Init is expected to have logged this licence warning text during startup.
            Assert.Contains("!!!! chilkat licence problem !!!!", log);
        }

        [Fact]
        public void a_missing_options_file_gives_default_options()
        {
            string options = Path.Combine(app.Dir, "prive", "QuaviZoOptions.xml");
            // The file is renamed rather than deleted, so finally can restore it for the other
            // tests in the shared collection.
            File.Move(options, options + ".off");
            try
            {
                // Without the file Init keeps the type and path it has: set to the CE database here, so that
                // the upgrade does not retry OleDb (typeDB 0, not implemented by Mono) for 50 s.
                var a = new TVTDatabaseApplication { typeDB = 1, extDB = "sdf", databasePath = app.App.databasePath };
                // A separate application object: the shared Instance keeps the options it loaded
                // at startup.
                a.Init();
                Assert.True(a.loaded);
                // The defaults differ from the file the fixture writes (typeBase 1), which shows
                // no file was read.
                Assert.Equal(0, a.myTVTOptions.typeBase);
                Assert.Equal("", a.myTVTOptions.sqlPrefix);
                Assert.Equal(1, a.TVT.tvtEVW.ok);
            }
            finally { File.Move(options + ".off", options); }
        }

        /// <summary>
        /// Case 99 has no handler, case 5 fails on the ready check, and case 26 fails while
        /// downloading.
        /// </summary>
        [Theory]
        [InlineData(99, false, "unknown genericInt command:99")]
        [InlineData(5, true, "database not ready")]
        [InlineData(26, false, "cannot load https://downloads.example/TVSlide-versions/Latest/TVSlide4Droid2.apk to ")]
        public void W17_error_texts(int commande, bool notReady, string error)
        {
            // ok set to 0 makes the database look unready; finally sets it back to 1 because the
            // other tests use the same object.
            if (notReady) app.Db.ok = 0;
            try
            {
                TVToolsResponseByte r = app.Call(commande, 1);
                // StartsWith, because the message for case 26 goes on with a local path that
                // depends on the machine.
                Assert.StartsWith(error, r.error);
                Assert.Null(r.res);
            }
            finally { app.Db.ok = 1; }
        }

        [Fact]
        public void user_options_over_http_from_the_started_host()
        {
            // The repository root lies three folders above the folder that holds the schema file;
            // start.sh and stop.sh are run from there.
            string root = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(CeDatabase.SchemaFile), "../../.."));
            string run = Path.Combine(Path.GetTempPath(), "tvt-run-" + Guid.NewGuid().ToString("N"));
            // Binding to port 0 lets the OS pick a free port. The listener is stopped at once so
            // start.sh can bind that port.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            var output = new StringBuilder();
            Process start = Script(root, run, "start.sh", port.ToString());
            // Both streams go into one buffer under a lock, because the two handlers run on
            // different threads.
            start.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            start.ErrorDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            start.BeginOutputReadLine();
            start.BeginErrorReadLine();
            try
            {
                var sw = Stopwatch.StartNew();
                // Checks every 200 ms for the host's serving line. It gives up after 300 s, or at
                // once if the script has exited.
                while (!output.ToString().Contains("Serving http://127.0.0.1:" + port))
                {
                    // WaitForExit without a timeout also waits for the redirected output to be
                    // flushed, so the failure message shows the script's full output.
                    if (start.HasExited) start.WaitForExit();
                    Assert.False(start.HasExited || sw.Elapsed.TotalSeconds > 300, "start.sh: " + output);
                    System.Threading.Thread.Sleep(200);
                }
                // Data put in through the data layer, on the database start.sh made.
                var tvt = new masterTVTClass(run + "/data/TVTools", 0, false) { typeDB = 1, extDB = "sdf" };
                var db = new TVToolsLocalDatabase(tvt, run + "/data/TVTools\\prive\\QuaviZo.sdf", "NVS");
                // updateDatabaseDefinition returns null or an empty string when it succeeds;
                // anything else is the error text.
                Assert.Equal("", db.updateDatabaseDefinition() ?? "");
                var uo = new TVTUserOptions();
                uo.bufSX[2] = "salle B";
                uo.bufVX[4] = 17;
                // Saves the options under 4, the num the request below asks for.
                db.sauveUserOptions(uo, 4, 0);
                Assert.Null(db.error);

                // commande=1 with num=4 asks the host to return the user options saved under 4.
                string xml = new WebClient().DownloadString("http://127.0.0.1:" + port + "/TVToolsService1.asmx/genericInt?IDMachine=1&commande=1&num=4");
                var doc = new XmlDocument();
                doc.LoadXml(xml);
                var ns = new XmlNamespaceManager(doc.NameTable);
                // The element names of the ASMX reply are in the service's default tempuri
                // namespace.
                ns.AddNamespace("t", "http://tempuri.org/");
                Assert.Equal("", doc.SelectSingleNode("//t:error", ns).InnerText);
                // res arrives as base64 text of the zipped datas.xml, so it is decoded and read
                // without gzip.
                var back = ServiceApp.Read<TVTUserOptions>(Convert.FromBase64String(doc.SelectSingleNode("//t:res", ns).InnerText));
                Assert.Equal("salle B", back.bufSX[2]);
                Assert.Equal(17, back.bufVX[4]);
            }
            finally
            {
                // stop.sh uses the same RUN_DIR. start.sh is then given up to 20 s to exit before
                // it is killed, and the run folder is removed last.
                Script(root, run, "stop.sh").WaitForExit(30000);
                if (!start.WaitForExit(20000)) start.Kill();
                try { Directory.Delete(run, true); } catch (IOException) { }
            }
        }

        /// <summary>
        /// Runs a bash script from the repository root with redirected output, so the caller can
        /// read it or wait on it.
        /// </summary>
        static Process Script(string root, string run, string name, string args = "")
        {
            var psi = new ProcessStartInfo("bash", name + " " + args)
            {
                WorkingDirectory = root, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true,
            };
            // RUN_DIR tells the scripts where to create the run's data folder; the test reads the
            // database from there.
            psi.EnvironmentVariables["RUN_DIR"] = run;
            // MONO_IOMAP=all makes the backslash paths in the service code work on Unix file
            // systems.
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(psi);
        }
    }
}
