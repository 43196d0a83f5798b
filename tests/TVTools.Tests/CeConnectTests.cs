/*
 * Tests of login, schema upgrade, the table and field helpers, backups, repair and engine
 * detection, each on a fresh CeDatabase. Several tests open their own SqlCeConnection on the .sdf
 * file under ce.Dir\prive, either to inspect it or to pass the connection by ref to the helpers.
 * The backup tests build file names from today's date in yyyy-MM-dd form, so the date must not
 * change between the call and the check.
 */
using System;
using System.Data.SqlServerCe;
using System.IO;
using Xunit;

namespace TVTools.Tests
{
    /// <summary>Login (ConnectCE), schema upgrade and its table/field helpers, backups and the CE engine.</summary>
    public class CeConnectTests
    {
        [Fact]
        public void connect_checks_name_and_password_and_opens_a_journal_row()
        {
            using (var ce = new CeDatabase())
            {
                // In a fresh database the first company is expected to get compteur 1, which is
                // why matru is called with 1 and the login returns "1".
                ce.Db.CompaniesAddNewCompany("Acme", "secret");
                ce.Db.matru(1, "server-code");
                int bddid = -1, prot = -1;
                string code = null;
                // The company is looked up as "acme" although it was stored with a capital letter,
                // so the match is expected to ignore case; bddid, code and prot come back by ref.
                string id = ce.Db.ConnectCE("secret", "acme", ref bddid, "alice", ref code, ref prot);
                Assert.Null(ce.Db.error);
                Assert.Equal("1", id);
                Assert.Equal("server-code", code);
                Assert.Equal(0, prot);
                // bddid is the IDMachine of the new Journal row, which holds the user name and a
                // connection time within two minutes of now.
                Assert.True(bddid > 0);
                Assert.Equal("alice", ce.Scalar("SELECT [user] FROM Journal WHERE IDMachine=" + bddid));
                var when = (DateTime)ce.Scalar("SELECT connexionDate FROM Journal WHERE IDMachine=" + bddid);
                Assert.True(Math.Abs((DateTime.Now - when).TotalMinutes) < 2);
            }
        }

        [Theory]
        [InlineData("wrong", "Acme")]
        [InlineData("secret", "Other")]
        [InlineData(null, null)]
        public void connect_refused_gives_0_and_no_journal_row(string password, string company)
        {
            using (var ce = new CeDatabase())
            {
                ce.Db.CompaniesAddNewCompany("Acme", "secret");
                int bddid = -1, prot = -1;
                string code = "";
                // A refusal returns "0", sets bddid to 0 and writes no Journal row.
                Assert.Equal("0", ce.Db.ConnectCE(password, company, ref bddid, "bob", ref code, ref prot));
                Assert.Equal(0, bddid);
                Assert.Equal(0, Convert.ToInt32(ce.Scalar("SELECT COUNT(*) FROM Journal")));
            }
        }

        [Fact]
        public void L4_connect_upgrades_an_older_schema()
        {
            using (var ce = new CeDatabase())
            {
                // An older database is imitated by dropping scheduledJobs and setting the version
                // to 100.
                ce.Exec("DROP TABLE scheduledJobs");
                ce.Exec("UPDATE databaseVersion SET [version]=100");
                ce.Exec("INSERT INTO mainOptions(company_ID, bufMemo1) VALUES (1, 'old memo')");
                int bddid = 0, prot = 0;
                string code = "";
                // The login fails for these credentials, yet the upgrade still runs: error stays
                // null and the version becomes 110.
                ce.Db.ConnectCE("x", "y", ref bddid, "u", ref code, ref prot);
                Assert.Null(ce.Db.error);
                Assert.Equal(110, Convert.ToInt32(ce.Scalar("SELECT [version] FROM databaseVersion")));
                using (var c = new SqlCeConnection("Data Source=" + ce.Dir + "\\prive\\QuaviZo.sdf;"))
                {
                    c.Open();
                    // A variable declared in a using statement is read-only and cannot be passed
                    // by ref, so it is copied into con first.
                    var con = c;
                    Assert.True(ce.Db.DoesTableExistCE(ref con, "scheduledJobs"));
                    Assert.True(ce.Db.DoesFieldExistCE(ref con, "scheduledJobs", "lastExecuted"));
                }
                // the upgrade empties the memo of every options row
                Assert.Equal("", ce.Db.chargeOptionsCE(1).bufMemo1);
            }
        }

        [Fact]
        public void upgrade_at_the_current_version_changes_nothing()
        {
            using (var ce = new CeDatabase())
            {
                // Exactly one databaseVersion row is expected.
                Assert.Equal(1, Convert.ToInt32(ce.Scalar("SELECT COUNT(*) FROM databaseVersion")));
                ce.Exec("DROP TABLE Licences");
                ce.Exec("INSERT INTO mainOptions(company_ID, bufMemo1) VALUES (1, 'kept')");
                // At the current version the upgrade returns null, keeps the memo and does not
                // recreate the dropped Licences table.
                Assert.Null(ce.Db.updateDatabaseDefinition());
                Assert.Equal("kept", ce.Db.chargeOptionsCE(1).bufMemo1);
                Assert.Null(ce.Scalar("SELECT name FROM sqlite_master WHERE name='Licences'"));
            }
        }

        [Fact]
        public void table_and_field_helpers()
        {
            using (var ce = new CeDatabase())
            using (var c = new SqlCeConnection("Data Source=" + ce.Dir + "\\prive\\QuaviZo.sdf;"))
            {
                c.Open();
                var con = c;
                Assert.False(ce.Db.DoesTableExistCE(ref con, "Gadgets"));
                ce.Db.createTableCE(ref con, "Gadgets", "compteur");
                // A second create on an existing table is expected to do nothing; compteur becomes
                // an identity column, shown by @@IDENTITY being 1 after the first insert.
                ce.Db.createTableCE(ref con, "Gadgets", "compteur");
                Assert.True(ce.Db.DoesTableExistCE(ref con, "Gadgets"));
                Assert.False(ce.Db.DoesFieldExistCE(ref con, "Gadgets", "Last Seen"));
                // The field name contains a space, so SQL must bracket it, as the insert below
                // does.
                ce.Db.createFieldCE(ref con, "Gadgets", "Last Seen", "DATETIME");
                ce.Db.createFieldCE(ref con, "Gadgets", "Last Seen", "DATETIME");
                Assert.Null(ce.Db.error);
                Assert.True(ce.Db.DoesFieldExistCE(ref con, "Gadgets", "Last Seen"));
                new SqlCeCommand("INSERT INTO Gadgets([Last Seen]) VALUES ('2024-05-06 07:08')", con).ExecuteNonQuery();
                Assert.Equal(1, Convert.ToInt32(new SqlCeCommand("SELECT @@IDENTITY", con).ExecuteScalar()));
                // The text value is read back as a DateTime with 0 seconds.
                Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 0), new SqlCeCommand("SELECT [Last Seen] FROM Gadgets", con).ExecuteScalar());
                // a field on a missing table is an error kept in error, not thrown
                ce.Db.createFieldCE(ref con, "NoSuchTable", "x", "INT");
                Assert.NotNull(ce.Db.error);
            }
        }

        [Fact]
        public void backup_copies_today_once_and_keeps_the_data()
        {
            using (var ce = new CeDatabase())
            {
                ce.Db.CompaniesAddNewCompany("Acme", "secret");
                string prive = ce.Dir + "\\prive";
                // The copy is expected at prive\backups, named with today's date.
                ce.Db.backupDatabase(prive, "QuaviZo.sdf");
                string copy = prive + "\\backups\\QuaviZo-" + DateTime.Now.ToString("yyyy-MM-dd") + ".sdf";
                Assert.True(File.Exists(copy));
                using (var c = new SqlCeConnection("Data Source=" + copy + ";"))
                {
                    c.Open();
                    Assert.Equal("Acme", new SqlCeCommand("SELECT Name FROM Companies", c).ExecuteScalar());
                }
                ce.Db.CompaniesAddNewCompany("Later", "x");
                // A second backup on the same day leaves the earlier copy as it was: it still
                // holds one company, not two.
                ce.Db.backupDatabase(prive, "QuaviZo.sdf");
                using (var c = new SqlCeConnection("Data Source=" + copy + ";"))
                {
                    c.Open();
                    Assert.Equal(1, Convert.ToInt32(new SqlCeCommand("SELECT COUNT(*) FROM Companies", c).ExecuteScalar()));
                }
            }
        }

        [Fact]
        public void clean_keeps_the_oldest_backup_of_days_3_to_30()
        {
            using (var ce = new CeDatabase())
            {
                string dir = Path.Combine(ce.Dir, "prive", "backups");
                Directory.CreateDirectory(dir);
                // f(d) is the backup file name for d days ago; files are made for 1, 4, 10, 20 and
                // 40 days.
                Func<int, string> f = d => Path.Combine(dir, "QuaviZo-" + DateTime.Now.AddDays(-d).ToString("yyyy-MM-dd") + ".sdf");
                foreach (int d in new[] { 1, 4, 10, 20, 40 }) File.WriteAllText(f(d), "x");
                // Expected result: day 1 stays (newer than 3 days), days 4 and 10 go, day 20 stays
                // as the oldest between 3 and 30, and day 40 stays because it is outside the
                // range.
                ce.Db.cleanBackupDatabase(ce.Dir + "\\prive", "QuaviZo.sdf");
                Assert.True(File.Exists(f(1)));
                Assert.False(File.Exists(f(4)));
                Assert.False(File.Exists(f(10)));
                Assert.True(File.Exists(f(20)));
                Assert.True(File.Exists(f(40)));
            }
        }

        [Fact]
        public void repair_verifies_and_shrinks_and_reports_a_missing_file()
        {
            using (var ce = new CeDatabase())
            {
                ce.Db.CompaniesAddNewCompany("Acme", "secret");
                // Repair with true reports the database OK and keeps its data.
                Assert.Equal("repairDatabaseCE: Database is OK", ce.Db.repairDatabaseCE(true));
                Assert.Equal("Acme", ce.Scalar("SELECT Name FROM Companies"));
                File.Delete(Path.Combine(ce.Dir, "prive", "QuaviZo.sdf"));
                // With the file gone, the exception text is returned, starting with CRLF, rather
                // than thrown.
                Assert.StartsWith("\r\nrepairDatabaseCE exception error2:The database file cannot be found", ce.Db.repairDatabaseCE(false));
            }
        }

        [Fact]
        public void IsV40Installed()
        {
            using (var ce = new CeDatabase())
            {
                bool ok = ce.Db.IsV40Installed();
                // error is passed as the assertion message so that a failure shows the reason.
                Assert.True(ok, ce.Db.error);
            }
        }
    }
}
