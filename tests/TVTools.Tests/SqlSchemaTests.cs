/*
 * Tests the schema upgrade, the table, field, index and default-constraint helpers, the daily file
 * backup with its cleanup, and the restore file-list reader, all against SQL Server. Every test
 * works through the shared Db object and checks results either through that object or through raw
 * queries via SqlRun. The upgrade tests first drop tables or roll back stored values, then expect
 * updateDatabaseDefinition to return null and to have rebuilt what they removed. The helpers
 * report failures in Db.error rather than by throwing, so the tests read that field to see whether
 * a call succeeded.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using Xunit;

namespace TVTools.Tests
{
    /// <summary>Schema upgrade with its table/field/index/default helpers and backups, on SQL Server.</summary>
    public class SqlSchemaTests : IClassFixture<SqlDatabase>
    {
        // one database for the class: the upgrade tests leave the schema whole again, on their own options rows
        readonly SqlDatabase sql;
        /// <summary>
        /// xUnit makes a new instance for each test but passes the same SqlDatabase, so error is
        /// reset here; otherwise a message left by an earlier test would break the
        /// Assert.Null(db.error) checks.
        /// </summary>
        public SqlSchemaTests(SqlDatabase sql) { this.sql = sql; sql.Db.error = null; }

        /// <summary>
        /// Returns an open connection that the caller owns and must dispose. The helpers take the
        /// connection by ref, and a using variable cannot be passed by ref, so callers copy it into
        /// a local first.
        /// </summary>
        static SqlConnection Open(SqlDatabase sql)
        {
            var c = new SqlConnection(sql.ConnectionString);
            c.Open();
            return c;
        }

        [Fact]
        public void upgrade_of_an_older_schema_recreates_tables_defaults_and_indexes()
        {
            // Drops two tables and sets the stored version back to 100, so the upgrade has to run
            // every step past that version. The sequence value is set first so the test can check
            // that the upgrade does not reset it.
            SqlRun.Exec(sql, "DROP TABLE scheduledJobs");
            SqlRun.Exec(sql, "DROP TABLE RecordSetCache");
            SqlRun.Exec(sql, "UPDATE Sequences SET CurrentValue=1057 WHERE SequenceName='TicketID'");
            SqlRun.Exec(sql, "UPDATE databaseVersion SET [version]=100");
            // An options row for company 1 that holds a memo; after the upgrade the test expects
            // that memo to read back as an empty string.
            SqlRun.Exec(sql, "INSERT INTO mainOptions(company_ID, bufMemo1) VALUES (1, 'old memo')");

            // null means the upgrade finished without an error message.
            Assert.Null(sql.Db.updateDatabaseDefinition());

            Assert.Equal(243, Convert.ToInt32(SqlRun.Scalar(sql, "SELECT [version] FROM databaseVersion")));
            Assert.Equal("", sql.Db.chargeOptionsSQL(1).bufMemo1);
            Assert.Equal(1057, Convert.ToInt32(SqlRun.Scalar(sql, "SELECT CurrentValue FROM Sequences WHERE SequenceName='TicketID'")));
            using (SqlConnection c = Open(sql))
            {
                // A by-ref copy of the using variable, which the compiler treats as read-only.
                var con = c;
                Assert.True(sql.Db.DoesFieldExistSQL(ref con, "scheduledJobs", "lastExecuted"));
                Assert.True(sql.Db.DoesIndexExistSQL(ref con, "RecordSetCache", "IX_UrlHash"));
                Assert.True(sql.Db.DoesIndexExistSQL(ref con, "RecordSetCache", "IX_RecordSetCache_IsActive"));
            }
            // the defaults the upgrade adds fill a row given only its url
            SqlRun.Exec(sql, "INSERT INTO RecordSetCache(SourceUrl) VALUES ('http://x')");
            // The insert gave only SourceUrl, so RefCount 0, IsActive 1 and a non-null LastFetch
            // can only come from the default constraints that the upgrade created.
            Assert.Equal(0, Convert.ToInt32(SqlRun.Scalar(sql, "SELECT RefCount FROM RecordSetCache")));
            Assert.Equal(1, Convert.ToInt32(SqlRun.Scalar(sql, "SELECT IsActive FROM RecordSetCache")));
            Assert.NotNull(SqlRun.Scalar(sql, "SELECT LastFetch FROM RecordSetCache"));
        }

        /// <summary>
        /// At the current version the upgrade skips its schema steps, so the dropped Licences table
        /// stays missing and the memo is kept. After the version rows are deleted, the same call
        /// rebuilds Licences and writes exactly one version row.
        /// </summary>
        [Fact]
        public void upgrade_at_the_current_version_changes_nothing_then_an_empty_version_table_forces_it()
        {
            SqlRun.Exec(sql, "DROP TABLE Licences");
            SqlRun.Exec(sql, "INSERT INTO mainOptions(company_ID, bufMemo1) VALUES (2, 'kept')");
            Assert.Null(sql.Db.updateDatabaseDefinition());
            Assert.Equal("kept", sql.Db.chargeOptionsSQL(2).bufMemo1);
            Assert.Null(SqlRun.Scalar(sql, "SELECT name FROM sys.objects WHERE name='Licences'"));

            // An empty version table makes the next upgrade run a full pass.
            SqlRun.Exec(sql, "DELETE FROM databaseVersion");
            Assert.Null(sql.Db.updateDatabaseDefinition());
            Assert.Equal("Licences", SqlRun.Scalar(sql, "SELECT name FROM sys.objects WHERE name='Licences'"));
            Assert.Equal(1, Convert.ToInt32(SqlRun.Scalar(sql, "SELECT COUNT(*) FROM databaseVersion")));
        }

        [Fact]
        public void table_field_index_and_default_helpers()
        {
            using (SqlConnection c = Open(sql))
            {
                var db = sql.Db;
                var con = c;
                // The table, the field, the default and the index are each created twice. The
                // second call must find the existing object and skip it without writing to error,
                // which the check on error afterwards confirms.
                Assert.False(db.DoesTableExistSQL(ref con, "Gadgets"));
                db.createTableSQL(ref con, "Gadgets", "compteur");
                db.createTableSQL(ref con, "Gadgets", "compteur");
                Assert.True(db.DoesTableExistSQL(ref con, "Gadgets"));
                Assert.False(db.DoesFieldExistSQL(ref con, "Gadgets", "Last Seen"));
                db.createFieldSQL(ref con, "Gadgets", "Last Seen", "DATETIME");
                db.createFieldSQL(ref con, "Gadgets", "Last Seen", "DATETIME");
                db.createFieldSQL(ref con, "Gadgets", "Kind", "INT");
                db.AddDefaultConstraintSQL(ref con, "Gadgets", "Kind", "7");
                db.AddDefaultConstraintSQL(ref con, "Gadgets", "Kind", "8");   // a default is there: none added
                db.CreateIndexSQL(ref con, "Gadgets", "IX_Gadgets_Kind", "Kind");
                db.CreateIndexSQL(ref con, "Gadgets", "IX_Gadgets_Kind", "Kind");
                Assert.Null(db.error);
                Assert.True(db.DoesFieldExistSQL(ref con, "Gadgets", "Last Seen"));
                Assert.True(db.DoesIndexExistSQL(ref con, "Gadgets", "IX_Gadgets_Kind"));
                Assert.False(db.DoesIndexExistSQL(ref con, "Gadgets", "IX_Gadgets_Other"));

                // The field name contains a space, so the raw insert has to bracket it; creating
                // "Last Seen" through createFieldSQL worked despite the space.
                new SqlCommand("INSERT INTO Gadgets([Last Seen]) VALUES ('2024-05-06 07:08')", con).ExecuteNonQuery();
                // @@IDENTITY returns 1 after the first insert, so the table created from only a
                // name and "compteur" has an identity column.
                Assert.Equal(1, Convert.ToInt32(new SqlCommand("SELECT @@IDENTITY", con).ExecuteScalar()));
                Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 0), new SqlCommand("SELECT [Last Seen] FROM Gadgets", con).ExecuteScalar());
                // Kind was not in the insert, so the value 7 comes from the first default. The
                // second default call, with 8, added nothing.
                Assert.Equal(7, Convert.ToInt32(new SqlCommand("SELECT Kind FROM Gadgets", con).ExecuteScalar()));

                // failures are kept in error, not thrown
                db.createFieldSQL(ref con, "NoSuchTable", "x", "INT");
                Assert.Contains("NoSuchTable", db.error);
                // Cleared so that the next Contains check sees only the index failure's message.
                db.error = null;
                db.CreateIndexSQL(ref con, "Gadgets", "IX_Gadgets_Bad", "NoSuchColumn");
                Assert.Contains("NoSuchColumn", db.error);
            }
        }

        [Fact]
        public void backup_copies_today_once_and_clean_keeps_the_oldest_of_days_3_to_30()
        {
            // backupDatabaseSQL copies the file into a backups folder under the given directory
            // and names the copy with today's date. A second call on the same day keeps the first
            // copy, as the content "first" shows.
            string prive = sql.Dir + "\\prive";
            File.WriteAllText(Path.Combine(sql.Dir, "prive", "QuaviZo.mdf"), "first");
            sql.Db.backupDatabaseSQL(prive, "QuaviZo.mdf");
            string dir = Path.Combine(sql.Dir, "prive", "backups");
            // f(d) is the backup name for d days ago, in the yyyy-MM-dd form that the backup
            // method writes.
            Func<int, string> f = d => Path.Combine(dir, "QuaviZo-" + DateTime.Now.AddDays(-d).ToString("yyyy-MM-dd") + ".mdf");
            Assert.Equal("first", File.ReadAllText(f(0)));
            File.WriteAllText(Path.Combine(sql.Dir, "prive", "QuaviZo.mdf"), "second");
            sql.Db.backupDatabaseSQL(prive, "QuaviZo.mdf");
            Assert.Equal("first", File.ReadAllText(f(0)));

            // With copies 1, 4, 10, 20 and 40 days old, cleanup deletes 4 and 10 and keeps 20, the
            // oldest one inside the 3 to 30 day window. The copies at 1 and 40 days lie outside
            // that window and stay, as does today's copy.
            foreach (int d in new[] { 1, 4, 10, 20, 40 }) File.WriteAllText(f(d), "x");
            sql.Db.cleanBackupDatabaseSQL(prive, "QuaviZo.mdf");
            Assert.True(File.Exists(f(1)));
            Assert.False(File.Exists(f(4)));
            Assert.False(File.Exists(f(10)));
            Assert.True(File.Exists(f(20)));
            Assert.True(File.Exists(f(40)));
        }

        [Fact]
        public void restore_file_list_reports_the_server_error()
        {
            // RESTORE FILELISTONLY: the stand-in answers with an error, as a server without the backup file would
            MethodInfo m = sql.Db.GetType().GetMethod("GetDatabaseFileList", BindingFlags.Instance | BindingFlags.NonPublic);
            // GetDatabaseFileList is non-public, so the test reaches it by reflection. On a server
            // error it returns null and stores the server's message, which names RESTORE, in
            // error.
            Assert.Null(m.Invoke(sql.Db, new object[] { sql.ConnectionString, "C:\\backups\\QuaviZo.bak" }));
            Assert.Contains("RESTORE", sql.Db.error);
        }
    }
}
