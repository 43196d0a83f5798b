/*
 * Checks activity logs, their statistics and cleanup, custom user profiles, licence servers and
 * licence items on a database shared by the class. Each test keeps to its own users, levels or
 * companies, and narrows any whole-table read to its own rows. sauveLogs stamps a log with the
 * current time, so Exec opens a separate connection and rewrites a row's dt to place logs in date
 * windows or age them. NoError fails a test whenever the data layer has set its error text. The
 * constructor clears that text first.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using QuaviZo.sources;
using Xunit;

namespace TVTools.Tests
{
    /// <summary>
    /// On SQL Server (typeDB 2): activity logs and log statistics, custom user profiles,
    /// licence servers, licence items.
    /// </summary>
    public class SqlLogsLicencesTests : IClassFixture<SqlDatabase>
    {
        readonly SqlDatabase sql;
        readonly TVToolsLocalDatabase db;
        /// <summary>
        /// xUnit builds a new instance for every test, so the data layer's error text is cleared
        /// before each one.
        /// </summary>
        public SqlLogsLicencesTests(SqlDatabase sql) { this.sql = sql; db = sql.Db; db.error = ""; }

        /// <summary>
        /// The error text is the failure message, so a failed check shows what the data layer
        /// reported.
        /// </summary>
        void NoError() { Assert.True(string.IsNullOrEmpty(db.error), db.error); }

        void Exec(string q, DateTime dt, int id)
        {
            using (var c = new SqlConnection(sql.ConnectionString))
            {
                c.Open();
                var cmd = new SqlCommand(q, c);
                cmd.Parameters.AddWithValue("@dt", dt);
                cmd.Parameters.AddWithValue("@id", id);
                cmd.ExecuteNonQuery();
            }
        }

        // the logs of one user (mode 0), oldest key first
        List<logs> Logs(int user) { return db.getlogsSQL(user, 0, 0, DateTime.Now, DateTime.Now, "").OrderBy(l => l.id).ToList(); }

        static readonly DateTime T0 = new DateTime(2024, 3, 5, 10, 0, 0);

        [Fact]
        public void logs_saved_come_back_for_their_user_and_own_actions_are_not_logged()
        {
            // Taken one second early, so a stamp made in the same second still compares as later.
            DateTime before = DateTime.Now.AddSeconds(-1);
            // The second argument is the acting user. Here user 7 acts on element 40.
            db.sauveLogs(new logs { type = 2, idElt = 40, idUser = 7, Param1 = "rename News", Param2 = "x" }, 7);
            db.sauveLogs(new logs { type = 4, idElt = 41, idUser = 7, dt = T0 }, 7);
            db.sauveLogs(new logs { type = 2, idElt = 7, idUser = 7 }, 7);   // acting on oneself: no log
            NoError();
            List<logs> back = Logs(7);
            // The first log keeps type, element, user and both parameters.
            Assert.Equal(new object[] { 2, 40, 7, "rename News", "x", 4, 41 },
                new object[] { back[0].type, back[0].idElt, back[0].idUser, back[0].Param1, back[0].Param2, back[1].type, back[1].idElt });
            Assert.Equal(2, back.Count);
            Assert.True(back[1].dt >= before);   // stamped at insert, the caller's date is ignored
        }

        [Fact]
        public void log_readers_by_user_list_date_window_key_and_type()
        {
            // users 21, 22, 23 acting two days apart
            for (int u = 21; u <= 23; u++) db.sauveLogs(new logs { type = u - 20, idElt = 100 + u, idUser = u }, u);
            // Each user has exactly one log. Its key is kept so its date can be rewritten.
            var ids = new[] { 21, 22, 23 }.Select(u => Logs(u).Single().id).ToArray();
            // For i from 0 to 2, the offset 2i - 2 dates users 21, 22 and 23 at T0 minus two days,
            // T0 and T0 plus two days.
            for (int i = 0; i < 3; i++) Exec("UPDATE logs SET dt=@dt WHERE compteur=@id", T0.AddDays(2 * i - 2), ids[i]);

            // Mode 4 with the window from T0 minus one day to T0 plus three days and the user list
            // keeps 22 (at T0) and 23 (at T0 plus two days), and drops 21.
            Assert.Equal(new[] { 22, 23 }, db.getlogsSQL(0, 0, 4, T0.AddDays(-1), T0.AddDays(3), "21,22,23").Select(l => l.idUser).OrderBy(u => u));
            Assert.Equal(new[] { 22, 23 }, db.getlogsSQL(0, 0, 5, T0.AddDays(-1), T0.AddDays(3), "21,22,23").Select(l => l.idUser).OrderBy(u => u));
            // Mode 6 returns users 21 and 23 although neither log falls on T0, so in this mode the
            // list picks the rows.
            Assert.Equal(new[] { 21, 23 }, db.getlogsSQL(0, 0, 6, T0, T0, "21,23").Select(l => l.idUser).OrderBy(u => u));
            // Mode 3 from T0 returns the logs at or after T0 (users 22 and 23). Logs of other
            // tests match too, so the check is narrowed to users 21 to 23.
            Assert.Equal(new[] { 22, 23 }, db.getlogsSQL(0, 0, 3, T0, T0, "").Select(l => l.idUser).Where(u => u > 20 && u < 24).OrderBy(u => u));
            // Mode 10 reads one user's logs from the date on: user 23's log, two days after T0, is
            // found, while user 21's, two days before, is not.
            Assert.Equal(ids[2], db.getlogsSQL(23, 0, 10, T0, T0, "").Single().id);
            Assert.Empty(db.getlogsSQL(21, 0, 10, T0, T0, ""));
            NoError();

            // mode 1 / 11: one log by its key (compteur) and type
            logs one = Assert.Single(db.getlogsSQL(ids[1], 2, 1, T0, T0, ""));
            // The rewritten date reads back as T0.
            Assert.Equal(new object[] { 22, 122, T0 }, new object[] { one.idUser, one.idElt, one.dt });
            // The right key with the wrong type finds nothing.
            Assert.Empty(db.getlogsSQL(ids[1], 3, 1, T0, T0, ""));
            Assert.Single(db.getlogsSQL(ids[1], 2, 11, T0, T0, ""));
            // In mode 11 the date also counts: a start one second after the log excludes it.
            Assert.Empty(db.getlogsSQL(ids[1], 2, 11, T0.AddSeconds(1), T0, ""));
            NoError();

            db.logsDeleteSQL(ids[1], 2, 1);   // by key and type
            db.logsDeleteSQL(23, 0, 0);       // every log of a user
            NoError();
            Assert.Empty(Logs(22));
            Assert.Empty(Logs(23));
            // Neither delete reached user 21's log.
            Assert.Single(Logs(21));
        }

        [Fact]
        public void log_statistics_kept_by_user_in_date_order_and_deleted()
        {
            db.logsStatsInsertSQL(new logsStats { idUser = 31, dt = T0.AddDays(1), compteur1 = 1, compteur2 = 2, compteur3 = 3, compteur4 = 4, Param1 = "a", Param2 = "b" });
            db.logsStatsInsertSQL(new logsStats { idUser = 31, dt = T0, compteur1 = 9 });
            List<logsStats> st = db.getlogsStatsSQL(31, 0);
            // Statistics come back in date order: the T0 row was inserted second but is read
            // first.
            Assert.Equal(new[] { T0, T0.AddDays(1) }, st.Select(s => s.dt));
            Assert.Equal(new object[] { 31, 1, 2, 3, 4, "a", "b" },
                new object[] { st[1].idUser, st[1].compteur1, st[1].compteur2, st[1].compteur3, st[1].compteur4, st[1].Param1, st[1].Param2 });
            db.logsStatsDeleteSQL(st[0].id, 0, 1);   // by key and type: statistics carry no type, nothing matches
            NoError();
            // Both rows are still there after the delete by key and type.
            Assert.Equal(2, db.getlogsStatsSQL(31, 0).Count);
            // Mode 0 removes every statistic of user 41.
            db.logsStatsDeleteSQL(31, 0, 0);
            Assert.Empty(db.getlogsStatsSQL(31, 0));
        }

        [Fact]
        public void logsClean_drops_logs_after_90_days_and_statistics_after_365()
        {
            db.sauveLogs(new logs { type = 1, idElt = 1, idUser = 41 }, 41);
            db.sauveLogs(new logs { type = 1, idElt = 2, idUser = 41 }, 41);
            var ids = Logs(41).Select(l => l.id).ToArray();
            // One log is 91 days old and one 89, on either side of the 90-day limit.
            Exec("UPDATE logs SET dt=@dt WHERE compteur=@id", DateTime.Now.AddDays(-91), ids[0]);
            Exec("UPDATE logs SET dt=@dt WHERE compteur=@id", DateTime.Now.AddDays(-89), ids[1]);
            // Statistics 366 and 364 days old, on either side of the 365-day limit. Only the
            // second has compteur1 set, so it can be told apart.
            db.logsStatsInsertSQL(new logsStats { idUser = 41, dt = DateTime.Now.AddDays(-366) });
            db.logsStatsInsertSQL(new logsStats { idUser = 41, dt = DateTime.Now.AddDays(-364), compteur1 = 5 });

            db.logsCleanSQL();
            NoError();
            Assert.Equal(ids[1], Logs(41).Single().id);
            Assert.Equal(5, db.getlogsStatsSQL(41, 0).Single().compteur1);
        }

        [Fact]
        public void custom_user_profiles_added_listed_by_name_updated_and_deleted()
        {
            int b = db.TVTUserProfilePersonaliseAddProfile("rights-b", "Beta");
            int a = db.TVTUserProfilePersonaliseAddProfile("rights-a", "Alpha");
            // Keys rise with each add, so the profile added second has the larger key.
            Assert.True(a > b && b > 0);
            List<TVTUserProfilePersonalise> l = db.getTVTUserProfilePersonaliseList();
            // Profiles are listed by name, so Alpha comes before Beta.
            Assert.Equal(new[] { "Alpha", "Beta" }, l.Select(p => p.ProfileName));
            Assert.Equal(new object[] { a, "rights-a" }, new object[] { l[0].Compteur, l[0].Profile });

            // The update finds the profile by Compteur and rewrites Profile and ProfileName.
            // "Aardvark" would also sort first.
            db.TVTUserProfilePersonaliseUpdateProfile(new TVTUserProfilePersonalise { Compteur = b, Profile = "rights-c", ProfileName = "Aardvark" });
            db.TVTUserProfilePersonaliseDelete(a);
            TVTUserProfilePersonalise left = Assert.Single(db.getTVTUserProfilePersonaliseList());
            Assert.Equal(new object[] { b, "rights-c", "Aardvark" }, new object[] { left.Compteur, left.Profile, left.ProfileName });
            db.TVTUserProfilePersonaliseDelete(b);
            NoError();
        }

        [Fact]
        public void licence_servers_added_updated_listed_by_company_and_deleted()
        {
            // The arguments are company and key, and the call returns the new server's key.
            int z = db.SLicenseAddProfile("Zeta", "KZ");
            int y = db.SLicenseAddProfile("Ypsilon", "KY");
            // The update writes key1, key2, URL and Problem by compteur.
            db.SLicenseUpdateProfile(new SLicense { compteur = z, Company = "Zeta", key1 = "KZ2", key2 = "k2", URL = "http://z", Problem = 3 });
            // Other tests also add servers, so only this test's two are kept. They are listed by
            // company name.
            List<SLicense> l = db.getSLicenseList().Where(s => s.compteur == z || s.compteur == y).ToList();
            Assert.Equal(new[] { "Ypsilon", "Zeta" }, l.Select(s => s.Company));
            Assert.Equal(new object[] { z, "KZ2", "k2", "http://z", 3 }, new object[] { l[1].compteur, l[1].key1, l[1].key2, l[1].URL, l[1].Problem });
            db.SLicenseDelete(z);
            db.SLicenseDelete(y);
            Assert.DoesNotContain(db.getSLicenseList(), s => s.compteur == z || s.compteur == y);
            NoError();
        }

        [Fact]
        public void server_registered_then_found_by_company_and_key_and_its_last_connexion_checked()
        {
            // No server is registered for this company yet, so one is added and its key returned.
            int id = db.findServeur2("Acme", "K1");               // new server
            Assert.Equal(db.getSLicenseList().Single(s => s.Company == "Acme").compteur, id);
            db.SLicenseUpdateProfile(new SLicense { compteur = id, Company = "Acme", key1 = "K1", Problem = 4 });
            Assert.Equal(id, db.findServeur2("Acme", "K2"));       // known: new key, Problem back to 0
            NoError();

            string dts = "x", message = "";
            int problem = -1;
            // K1 is no longer the stored key, so the server is not matched: the result is 0, with
            // a message.
            Assert.Equal(0, db.findServeur("K1", "Acme", "data", "", ref dts, ref problem, ref message));
            Assert.Contains("not the same key", message);
            message = "";   // a device behind a url gives company_url
            // A company name followed by "_" and the fourth argument resolves to Acme's server,
            // and the message names the full company.
            Assert.Equal(id, db.findServeur("K2", "Acme_lobby", "lobby-data", "lobby", ref dts, ref problem, ref message));
            Assert.Contains("company_url=Acme_lobby", message);
            // A matching key and company returns the server and stores the third argument as its
            // URL. It also stamps LastConnexion and hands the same stamp back in dts.
            Assert.Equal(id, db.findServeur("K2", "Acme", "device-data", "", ref dts, ref problem, ref message));
            NoError();
            Assert.Equal(0, problem);
            SLicense s1 = db.getSLicenseList().Single(s => s.compteur == id);
            Assert.Equal(new object[] { "K2", "device-data" }, new object[] { s1.key1, s1.URL });
            Assert.NotEqual("", dts);
            Assert.Equal(dts, s1.LastConnexion);

            string dtsBase = "", name = "";   // the stamp findServeur hands back is the one findServeur1 checks
            // A matching stamp returns true and fills the company name and the stored stamp.
            Assert.True(db.findServeur1(id, dts, ref dtsBase, ref name));
            Assert.Equal(new[] { "Acme", dts }, new[] { name, dtsBase });
            Assert.False(db.findServeur1(id, "other", ref dtsBase, ref name));
            // An unknown id returns false and writes the id into the error text.
            Assert.False(db.findServeur1(id + 1000, "", ref dtsBase, ref name));
            Assert.Contains("cannot find id=" + (id + 1000), db.error);
        }

        [Fact]
        public void licence_items_of_a_level_inserted_updated_and_deleted_in_one_batch()
        {
            var lic = new TVTLicence { level = 5 };
            // Param1 holds pairs separated by "¤". arguments takes the second value of each pair,
            // "10" and "20".
            lic.ldi.Add(new TVTLicenceItem { level = 5, name = "players", Param1 = "1,10¤2,20", Param2 = "p2", Param3 = "p3" });
            lic.ldi.Add(new TVTLicenceItem { level = 5, name = "screens" });
            // True here, since the batch inserted new items. Each inserted item gets its key
            // written into compteur.
            Assert.True(db.TVTLicenceItemsUpdateAll(lic));
            List<TVTLicenceItem> back = db.getTVTLicenceItemList(5);
            Assert.Equal(new[] { lic.ldi[0].compteur, lic.ldi[1].compteur }, back.Select(i => i.compteur).OrderBy(c => c));
            TVTLicenceItem p = back.Single(i => i.name == "players");
            Assert.Equal(new object[] { 5, "p2", "p3", "10", "20" }, new object[] { p.level, p.Param2, p.Param3, p.arguments[0], p.arguments[1] });

            lic.ldi[0].name = "players2";
            // Moving an item from ldi to ldiD marks it for deletion in the next batch.
            lic.ldiD.Add(lic.ldi[1]);
            lic.ldi.RemoveAt(1);
            Assert.False(db.TVTLicenceItemsUpdateAll(lic));   // no insert in this batch
            // The batch renamed the kept item and deleted the moved one.
            Assert.Equal("players2", Assert.Single(db.getTVTLicenceItemList(5)).name);
            NoError();
        }

        [Fact]
        public void sql_only_licence_item_calls_by_name_all_and_clear()
        {
            var lic = new TVTLicence { level = 8 };
            lic.ldi.Add(new TVTLicenceItem { level = 8, name = "rooms" });
            lic.ldi.Add(new TVTLicenceItem { level = 8, name = "kiosks" });
            // Adds every item of level 8 in one call.
            db.TVTLicenceItemAddAllSQL(lic);
            var single = new TVTLicenceItem { level = 9, name = "walls" };
            db.TVTLicenceItemAddSQL(single);
            // The arguments are level, mode and name. Mode 1 finds items by name.
            Assert.Equal(single.compteur, Assert.Single(db.getTVTLicenceItemListSQL(0, 1, "walls")).compteur);
            single.Param3 = "changed";
            db.TVTLicenceItemsUpdateSQL(single);
            // With only a level given, the items of that level come back.
            Assert.Equal("changed", db.getTVTLicenceItemListSQL(9)[0].Param3);

            db.TVTLicenceItemDeleteAllSQL(lic);   // the whole level 8
            Assert.Empty(db.getTVTLicenceItemListSQL(8));
            // Removes one item by its key.
            db.TVTLicenceItemDeleteSQL(single.compteur);
            Assert.Empty(db.getTVTLicenceItemListSQL(9));
            db.TVTLicenceItemAddSQL(new TVTLicenceItem { level = 10, name = "x" });
            // Mode 2 reads every item, whatever its level.
            Assert.NotEmpty(db.getTVTLicenceItemListSQL(0, 2));
            // Clears every licence item, so mode 2 finds none afterwards.
            db.TVTLicenceItemClearSQL();
            Assert.Empty(db.getTVTLicenceItemListSQL(0, 2));
            NoError();
        }
    }
}
