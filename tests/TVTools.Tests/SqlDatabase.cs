using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using QuaviZo.sources;

namespace TVTools.Tests
{
    /// <summary>
    /// The SQL Server stand-in (stubs/SqlServer), started on a free port by the first fixture that
    /// needs it and stopped by its process id when the last one is disposed; each database name is a
    /// fresh database made from the base schema.
    /// </summary>
    public static class SqlServerStandIn
    {
        static Process server;
        static int port;
        static string exe, data;
        static int users;
        static readonly object sync = new object();

        /// <summary>A connection string to a database of the running stand-in; pair with Release.</summary>
        public static string Acquire(string database)
        {
            lock (sync)
            {
                if (server == null) Start();
                users++;
                return "Server=127.0.0.1," + port + ";Database=" + database + ";User Id=sa;Password=x;";
            }
        }

        public static void Release()
        {
            lock (sync)
            {
                if (--users > 0 || server == null) return;
                try { Process.GetProcessById(server.Id).Kill(); server.WaitForExit(5000); } catch (Exception) { }
                try { Directory.Delete(data, true); } catch (Exception) { }
                server = null;
            }
        }

        /// <summary>A database made beforehand from the schema files in order (the stand-in's --init); its connection string; pair with Release.</summary>
        public static string Init(string database, params string[] schemas)
        {
            string cs = Acquire(database);
            string args = "\"" + exe + "\" --init \"" + Path.Combine(data, database + ".sqlite") + "\"";
            foreach (string f in schemas) args += " \"" + f + "\"";
            var p = Process.Start(new ProcessStartInfo("mono", args) { UseShellExecute = false, RedirectStandardError = true });
            string err = p.StandardError.ReadToEnd();
            p.WaitForExit();
            if (p.ExitCode != 0) throw new InvalidOperationException("SQL Server stand-in --init: " + err);
            return cs;
        }

        static void Start()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            string bin = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\');
            string config = Path.GetFileName(Path.GetDirectoryName(bin));
            string root = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(CeDatabase.SchemaFile), "..", "..", ".."));
            exe = Path.Combine(root, "stubs", "SqlServer", "bin", config, "net48", "SqlServerStandIn.exe");
            data = Path.Combine(Path.GetTempPath(), "tvt-sql-" + Guid.NewGuid().ToString("N"));
            var psi = new ProcessStartInfo("mono", "\"" + exe + "\" --port " + port + " --data \"" + data + "\" --schema \"" + CeDatabase.SchemaFile + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            server = Process.Start(psi);
            string line = server.StandardOutput.ReadLine();
            if (line == null || !line.Contains("listening")) throw new InvalidOperationException("SQL Server stand-in did not start: " + line);
        }
    }

    /// <summary>
    /// A fresh SQL Server database on the stand-in, and the data layer created on it as
    /// TVTDatabaseApplication.Init does for typeBase 2 with the decrypted SQL name (typeDB 2, then the upgrade).
    /// </summary>
    public sealed class SqlDatabase : IDisposable
    {
        public readonly string Dir;
        public readonly string ConnectionString;
        public readonly masterTVTClass TVT;
        public readonly TVToolsLocalDatabase Db;

        public SqlDatabase()
        {
            Dir = Path.Combine(Path.GetTempPath(), "tvt-sqldir-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(Dir, "prive"));
            ConnectionString = SqlServerStandIn.Acquire("db" + Guid.NewGuid().ToString("N"));
            TVT = new masterTVTClass(Dir, 0, false) { typeDB = 2, extDB = "mdf" };
            Db = new TVToolsLocalDatabase(TVT, ConnectionString, "NVS");
            TVT.tvtEVW = Db;
            string ret = Db.updateDatabaseDefinition();
            if (!string.IsNullOrEmpty(ret)) throw new InvalidOperationException("upgrade: " + ret);
        }

        public void Dispose()
        {
            SqlServerStandIn.Release();
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }
    }
}
