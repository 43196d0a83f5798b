using System;
using System.Data.SqlClient;
using System.IO;
using everyWhereDatabase;

namespace TVTools.Tests
{
    /// <summary>
    /// An EveryWhere database on the SQL Server stand-in, made from the base schema and the EveryWhere base schema
    /// (the stand-in's --init), the layer created with typeDB 2 and its connection string set directly, its options
    /// loaded (chargeOptions) and its own upgrade run (updateDatabaseDefinitionSQL). SQL adds companies only under
    /// an existing master, so one top company (Root) is written directly.
    /// </summary>
    public sealed class EveryWhereSqlDatabase : IDisposable
    {
        public readonly string Dir;
        public readonly QuaviZo.masterTVTClass TVT;
        public readonly TVToolsEveryWhereDatabase Evw;
        public readonly int Root;
        readonly string cs;

        public EveryWhereSqlDatabase()
        {
            Dir = Path.Combine(Path.GetTempPath(), "tvt-evwsql-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(Dir, "prive"));
            cs = SqlServerStandIn.Init("evw" + Guid.NewGuid().ToString("N"), CeDatabase.SchemaFile, EveryWhereCeDatabase.SchemaFile);
            TVT = new QuaviZo.masterTVTClass(Dir, 0, false) { typeDB = 2, extDB = "mdf" };
            Evw = New();
            string err = "";
            if (!Evw.chargeOptions(ref err)) throw new InvalidOperationException("chargeOptions: " + err);
            Evw.updateDatabaseDefinitionSQL(ref err);
            if (err != "") throw new InvalidOperationException("upgrade: " + err);
            Root = Convert.ToInt32(Sql("INSERT INTO Companies(Name, password, master_companyID) VALUES ('Root', 'rootpw', 0); SELECT @@IDENTITY;"));
        }

        /// <summary>Another layer on the same database, options not loaded.</summary>
        public TVToolsEveryWhereDatabase New()
        {
            return new TVToolsEveryWhereDatabase(TVT, 2, "127.0.0.1", "", "sa", "x", 50) { myConnectionString = cs };
        }

        public object Sql(string sql)
        {
            using (var c = new SqlConnection(cs))
            {
                c.Open();
                return new SqlCommand(sql, c).ExecuteScalar();
            }
        }

        /// <summary>A company added through the layer's own command 1 (master!name!password); its id.</summary>
        public int AddCompany(int master, string name, string password = "pw")
        {
            string err = "";
            string r = Evw.sendCommandDatabase("1!" + master + "!" + name + "!" + password, ref err);
            if (!r.StartsWith("ok:")) throw new InvalidOperationException("add company: " + r + " " + err);
            return int.Parse(r.Substring(3));
        }

        public void Dispose()
        {
            SqlServerStandIn.Release();
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }
    }
}
