using System;
using System.Data.SqlServerCe;
using System.IO;
using everyWhereDatabase;

namespace TVTools.Tests
{
    /// <summary>
    /// A fresh EveryWhere database on SQL Server CE (the stand-in's SQLite file): the base schema, then the
    /// EveryWhere base schema (src/everyWhereDatabase/BaseSchemaEveryWhere.sql), then the layer created with
    /// typeDB 1 and 50 options, its options loaded (chargeOptions) and its own upgrade run (updateDatabaseDefinitionCE).
    /// </summary>
    public sealed class EveryWhereCeDatabase : IDisposable
    {
        public readonly string Dir;
        public readonly QuaviZo.masterTVTClass TVT;
        public readonly TVToolsEveryWhereDatabase Evw;

        public EveryWhereCeDatabase()
        {
            Dir = Path.Combine(Path.GetTempPath(), "tvt-evw-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(Dir, "prive"));
            string sdf = Dir + "\\prive\\EveryWhere.sdf";
            CeDatabase.ApplySchema("Data Source=" + sdf + ";", CeDatabase.SchemaFile);
            CeDatabase.ApplySchema("Data Source=" + sdf + ";", SchemaFile);
            TVT = new QuaviZo.masterTVTClass(Dir, 0, false) { typeDB = 1, extDB = "sdf" };
            Evw = new TVToolsEveryWhereDatabase(TVT, 1, sdf, "", "", "", 50);
            string err = "";
            if (!Evw.chargeOptions(ref err)) throw new InvalidOperationException("chargeOptions: " + err);
            var c = new SqlCeConnection(Evw.myConnectionString);
            c.Open();
            Evw.updateDatabaseDefinitionCE(ref c, ref err);
            c.Close();
            if (err != "") throw new InvalidOperationException("upgrade: " + err);
        }

        public static string SchemaFile
        {
            get { return Path.Combine(Path.GetDirectoryName(CeDatabase.SchemaFile), "..", "..", "everyWhereDatabase", "BaseSchemaEveryWhere.sql"); }
        }

        /// <summary>A company added through the layer's own command 1 (master!name!password); its id.</summary>
        public int AddCompany(int master, string name, string password)
        {
            string err = "";
            string r = Evw.sendCommandDatabase("1!" + master + "!" + name + "!" + password, ref err);
            if (!r.StartsWith("ok:")) throw new InvalidOperationException("add company: " + r + " " + err);
            return int.Parse(r.Substring(3));
        }

        public void Dispose()
        {
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }
    }
}
