/*
 * Creates a throwaway CE database in a unique temp directory from the base schema file, then
 * builds the data layer on it and runs the schema upgrade. Tests use Db, and Scalar and Exec for
 * raw SQL on the same connection string. Dispose removes the directory.
 */
using System;
using System.Data.SqlServerCe;
using System.IO;
using QuaviZo.sources;

namespace TVTools.Tests
{
    /// <summary>
    /// A fresh SQL Server CE database (the stand-in's SQLite file) made from the base schema, and the
    /// data layer created on it the way TVTDatabaseApplication.Init does (typeDB 1, then the upgrade).
    /// </summary>
    public sealed class CeDatabase : IDisposable
    {
        public readonly string Dir;
        public readonly masterTVTClass TVT;
        public readonly TVToolsLocalDatabase Db;

        public CeDatabase()
        {
            // The GUID gives each instance its own directory, so databases created by different
            // tests never share a file.
            Dir = Path.Combine(Path.GetTempPath(), "tvt-ce-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(Dir, "prive"));
            string sdf = Dir + "\\prive\\QuaviZo.sdf";
            ApplySchema("Data Source=" + sdf + ";", SchemaFile);
            TVT = new masterTVTClass(Dir, 0, false) { typeDB = 1, extDB = "sdf" };
            Db = new TVToolsLocalDatabase(TVT, sdf, "NVS");
            // Db is attached to TVT before the upgrade runs.
            TVT.tvtEVW = Db;
            string ret = Db.updateDatabaseDefinition();
            // Non-empty text from the upgrade is an error, so construction fails and the test
            // never runs on a half-upgraded file.
            if (!string.IsNullOrEmpty(ret)) throw new InvalidOperationException("upgrade: " + ret);
        }

        public static string SchemaFile
        {
            get
            {
                string d = AppDomain.CurrentDomain.BaseDirectory;
                while (!File.Exists(Path.Combine(d, "src", "QuaviZo", "sources", "BaseSchema.sql"))) d = Path.GetDirectoryName(d);
                return Path.Combine(d, "src", "QuaviZo", "sources", "BaseSchema.sql");
            }
        }

        internal static void ApplySchema(string connectionString, string file)
        {
            // Substring(12) removes the 12 characters of "Data Source=", so the connection string
            // must start exactly with that prefix.
            string path = connectionString.Substring(12).TrimEnd(';').Replace('\\', '/');
            if (!File.Exists(path)) File.WriteAllBytes(path, new byte[0]);
            using (var c = new SqlCeConnection(connectionString))
            {
                c.Open();
                // A statement ends only where a semicolon ends a line, so several statements on
                // one line stay in one chunk.
                foreach (string statement in File.ReadAllText(file).Split(new[] { ";\n", ";\r\n" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    // Only lines that start with -- are dropped; a comment after code on the same
                    // line is kept.
                    string s = string.Join("\n", Array.FindAll(statement.Split('\n'), l => !l.TrimStart().StartsWith("--"))).Trim();
                    if (s.Length > 0) new SqlCeCommand(s, c).ExecuteNonQuery();
                }
            }
        }

        /// <summary>Plain SQL on the database, for setting up and checking rows.</summary>
        public object Scalar(string sql)
        {
            // Each call opens a new connection and closes it, so nothing stays open between setup
            // and the data layer.
            using (var c = new SqlCeConnection(Db.myConnectionString))
            {
                c.Open();
                return new SqlCeCommand(sql, c).ExecuteScalar();
            }
        }

        public void Exec(string sql)
        {
            using (var c = new SqlCeConnection(Db.myConnectionString))
            {
                c.Open();
                new SqlCeCommand(sql, c).ExecuteNonQuery();
            }
        }

        public void Dispose()
        {
            // An IOException, such as a file still held open, is swallowed and leaves the
            // directory behind.
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }
    }
}
