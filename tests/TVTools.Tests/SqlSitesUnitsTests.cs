/*
 * Runs the SQL Server methods for four tables of notable units, a one-row modified time, sites and
 * their users, IPTV channels and technician assignments. The notable-unit tests put one table's
 * add, update, delete, delete-all and get methods into delegates, so a single test body covers
 * tables 1 and 2 and another covers tables 3 and 4. The add methods set the record's compteur,
 * which the tests then use to read, update or delete that row. The notable-unit and site tests end
 * by deleting every row of their tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuaviZo.sources;
using Xunit;

namespace TVTools.Tests
{
    /// <summary>
    /// On SQL Server (typeDB 2): CCF notable units 1-4, GCM sites and site users,
    /// IPTV channels, technician assignments.
    /// </summary>
    public class SqlSitesUnitsTests : IClassFixture<SqlDatabase>
    {
        readonly SqlDatabase sql;
        readonly TVToolsLocalDatabase db;
        public SqlSitesUnitsTests(SqlDatabase sql) { this.sql = sql; db = sql.Db; }

        /// <summary>
        /// Read once when the class is first used, so every date built from it shares the same
        /// midnight.
        /// </summary>
        static readonly DateTime Today = DateTime.Today;

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        public void notable_units_1_2_newest_first_within_the_last_days(int n)
        {
            // The cast on the first branch gives the conditional expression a delegate type, and
            // the second method group then converts to that type.
            Action<CCFUniteNotable> add = n == 1 ? (Action<CCFUniteNotable>)db.CCFUniteNotableAddSQL : db.CCFUniteNotable2AddSQL;
            Action<CCFUniteNotable> update = n == 1 ? (Action<CCFUniteNotable>)db.CCFUniteNotableUpdateSQL : db.CCFUniteNotable2UpdateSQL;
            Action<int> delete = n == 1 ? (Action<int>)db.CCFUniteNotableDeleteSQL : db.CCFUniteNotable2DeleteSQL;
            Action deleteAll = n == 1 ? (Action)db.CCFUniteNotableDeleteAllSQL : db.CCFUniteNotable2DeleteAllSQL;
            Func<int, int, List<CCFUniteNotable>> get = n == 1 ? (Func<int, int, List<CCFUniteNotable>>)db.getCCFUniteNotablesSQL : db.getCCFUniteNotables2SQL;

            // old is ten days back, recent is yesterday at 9 and now is today at 8, so the date
            // window below tells them apart.
            var old = new CCFUniteNotable { Name = "old", dt = Today.AddDays(-10), unite = "U1", Objet = "o", Color = 255, styleText = 1 };
            var recent = new CCFUniteNotable { Name = "recent", dt = Today.AddDays(-1).AddHours(9) };
            var now = new CCFUniteNotable { Name = "now", dt = Today.AddHours(8) };
            foreach (var u in new[] { old, recent, now }) add(u);
            add(new CCFUniteNotable { Name = "" });   // no name: not stored
            // add wrote the new compteur back into the object.
            Assert.True(old.compteur > 0);

            // Reading with (0, 0) returns every unit, newest date first.
            Assert.Equal(new[] { "now", "recent", "old" }, get(0, 0).Select(u => u.Name));
            // old, ten days back, falls before that midnight and is left out.
            Assert.Equal(new[] { "now", "recent" }, get(0, 2).Select(u => u.Name));   // from midnight two days ago
            // A non-zero first argument reads one unit by its compteur, whatever its date.
            CCFUniteNotable o = Assert.Single(get(old.compteur, 0));
            Assert.Equal(new object[] { "U1", "o", 255, 1, Today.AddDays(-10) }, new object[] { o.unite, o.Objet, o.Color, o.styleText, o.dt });

            o.Objet = "changed";
            o.dt = Today.AddHours(10);
            update(o);
            // Moving old's date to today at 10 puts it inside the window and ahead of now, which
            // is at 8.
            Assert.Equal(new[] { "old", "now", "recent" }, get(0, 2).Select(u => u.Name));
            Assert.Equal("changed", get(old.compteur, 0)[0].Objet);

            // Deleting now by its compteur leaves the other two, still newest first.
            delete(now.compteur);
            Assert.Equal(new[] { "old", "recent" }, get(0, 0).Select(u => u.Name));
            deleteAll();
            Assert.Empty(get(0, 0));
        }

        [Theory]
        [InlineData(3)]
        [InlineData(4)]
        public void notable_units_3_4_in_their_order(int n)
        {
            Action<CCFUniteNotable> add = n == 3 ? (Action<CCFUniteNotable>)db.CCFUniteNotable3AddSQL : db.CCFUniteNotable4AddSQL;
            Action<CCFUniteNotable> update = n == 3 ? (Action<CCFUniteNotable>)db.CCFUniteNotable3UpdateSQL : db.CCFUniteNotable4UpdateSQL;
            Action<int> delete = n == 3 ? (Action<int>)db.CCFUniteNotable3DeleteSQL : db.CCFUniteNotable4DeleteSQL;
            Action deleteAll = n == 3 ? (Action)db.CCFUniteNotable3DeleteAllSQL : db.CCFUniteNotable4DeleteAllSQL;
            Func<int, List<CCFUniteNotable>> get = n == 3 ? (Func<int, List<CCFUniteNotable>>)db.getCCFUniteNotables3SQL : db.getCCFUniteNotables4SQL;

            var a = new CCFUniteNotable { Name = "a", order = 2, dt = Today };
            var b = new CCFUniteNotable { Name = "b", order = 1, dt = Today, unite = "U" };
            add(a);
            add(b);
            // Tables 3 and 4 sort by order, not by date: b, with order 1, comes before a, with
            // order 2.
            Assert.Equal(new[] { "b", "a" }, get(0).Select(u => u.Name));
            a.order = 0;
            a.Name = "a2";
            update(a);
            // Setting a's order to 0 moves it ahead of b, and the rename shows that the update
            // wrote every field.
            Assert.Equal(new[] { "a2", "b" }, get(0).Select(u => u.Name));
            CCFUniteNotable bb = Assert.Single(get(b.compteur));
            Assert.Equal(new object[] { 1, "U" }, new object[] { bb.order, bb.unite });
            delete(a.compteur);
            Assert.Equal(new[] { "b" }, get(0).Select(u => u.Name));
            deleteAll();
            Assert.Empty(get(0));
        }

        [Fact]
        public void modified_time_kept_in_one_row()
        {
            Assert.Equal(new DateTime(1900, 1, 1), db.CCFgetModifiedTimeSQL());   // never set
            DateTime before = DateTime.Now.AddSeconds(-1);
            // Setting the time twice must still leave a single row in CCF, so a set overwrites the
            // row instead of adding one.
            db.CCFsetModifiedTimeSQL();
            DateTime first = db.CCFgetModifiedTimeSQL();
            Assert.True(first >= before);
            // The pause lets the clock move on, so the second stamp is strictly later than the
            // first.
            System.Threading.Thread.Sleep(50);
            db.CCFsetModifiedTimeSQL();
            Assert.True(db.CCFgetModifiedTimeSQL() > first);
            Assert.Equal(1, Convert.ToInt32(SqlRun.Scalar(sql, "SELECT COUNT(*) FROM CCF")));
        }

        [Fact]
        public void sites_by_name_and_the_sites_of_a_user()
        {
            // fermetures holds 4500 characters, so the read-back length checks that the long text
            // is stored whole.
            var paris = new GCMSite { Name = "Paris", Centre = "C1", Designation = "D", fermetures = new string('f', 4500), horaire = "8-18", telephone = "01" };
            var lyon = new GCMSite { Name = "Lyon", specialite = "cardio" };
            db.GCMSiteAddSQL(paris);
            db.GCMSiteAddSQL(lyon);
            db.GCMSiteAddSQL(new GCMSite { Name = "" });   // no name: not stored
            // With 0 the getter lists every site sorted by name. The site with an empty name is
            // not stored.
            Assert.Equal(new[] { "Lyon", "Paris" }, db.getGCMSitesSQL(0).Select(s => s.Name));
            GCMSite p = Assert.Single(db.getGCMSitesSQL(paris.compteur));
            Assert.Equal(new object[] { "C1", "D", 4500, "8-18", "01" }, new object[] { p.Centre, p.Designation, p.fermetures.Length, p.horaire, p.telephone });

            p.Name = "Paris 2";
            p.jour = "lundi";
            db.GCMSiteUpdateSQL(p);
            Assert.Equal("lundi", db.getGCMSitesSQL(paris.compteur)[0].jour);

            var u1 = new GCMSiteUser { idSite = paris.compteur, idUser = 100 };
            var u2 = new GCMSiteUser { idSite = lyon.compteur, idUser = 100 };
            var u3 = new GCMSiteUser { idSite = lyon.compteur, idUser = 200 };
            foreach (var u in new[] { u1, u2, u3 }) db.GCMSiteUserAddSQL(u);
            // With a site id, getGCMSiteUsersSQL lists that site's user links; Lyon has users 100
            // and 200.
            Assert.Equal(new[] { 100, 200 }, db.getGCMSiteUsersSQL(lyon.compteur, 0).Select(u => u.idUser).OrderBy(i => i));
            // getGCMSites1SQL follows the user links: user 100 is linked to both sites. The sort
            // is applied in the test.
            Assert.Equal(new[] { "Lyon", "Paris 2" }, db.getGCMSites1SQL(100).Select(s => s.Name).OrderBy(s => s));

            u3.idSite = paris.compteur;
            db.GCMSiteUserUpdateSQL(u3);
            // With 0 as the site and a link's compteur, the same getter reads that single link,
            // which the update moved to the first site.
            Assert.Equal(paris.compteur, Assert.Single(db.getGCMSiteUsersSQL(0, u3.compteur)).idSite);
            db.GCMSiteUserDeleteSQL(u2.compteur);
            // Deleting the link u2 drops Lyon from user 100's list, even though Lyon itself still
            // exists at this point.
            Assert.Equal(new[] { "Paris 2" }, db.getGCMSites1SQL(100).Select(s => s.Name));
            db.GCMSiteDeleteSQL(lyon.compteur);
            Assert.Equal(new[] { "Paris 2" }, db.getGCMSitesSQL(0).Select(s => s.Name));

            // The links are deleted before the sites. Afterwards user 200 has no sites and the
            // site list is empty.
            db.GCMSiteUserDeleteAllSQL();
            db.GCMSiteDeleteAllSQL();
            Assert.Empty(db.getGCMSites1SQL(200));
            Assert.Empty(db.getGCMSitesSQL(0));
        }

        [Fact]
        public void iptv_channels_on_sql()
        {
            var c1 = new IPTVChannel { number = 1, name = "News", logo = "n.png" };
            var c2 = new IPTVChannel { number = 2, name = "Arts" };
            db.TVTIPTVChannelAddSQL(c1);
            db.TVTIPTVChannelAddSQL(c2);
            c1.name = "Zed";
            c1.number = 9;
            db.TVTIPTVChannelUpdateSQL(c1);
            List<IPTVChannel> l = db.getIPTVChannelsListSQL(0);
            // Channels sort by name, not by number: Arts comes before Zed even though Zed now has
            // number 9.
            Assert.Equal(new[] { "Arts", "Zed" }, l.Select(c => c.name));
            Assert.Equal(new object[] { c1.compteur, 9, "n.png" }, new object[] { l[1].compteur, l[1].number, l[1].logo });
            // A logo that was never set reads back as an empty string.
            Assert.Equal("", l[0].logo);
            db.TVTIPTVChannelDeleteSQL(c2.compteur);
            Assert.Equal(new[] { c1.compteur }, db.getIPTVChannelsListSQL(0).Select(c => c.compteur));
        }

        [Fact]
        public void technician_assignments_by_technician_level_and_those_current_today()
        {
            // Builds an assignment of technician tech at level id level between start and end.
            // Every other field is fixed, so the read-back later can check that these fields
            // survive an update.
            Func<int, int, DateTime, DateTime, EveryWhereTechnicien> make = (tech, level, start, end) => new EveryWhereTechnicien
            {
                TechnicienId = tech, TechnicienFullName = "T" + tech, userLevelId = level, userLevelName = "L" + level,
                Created = Today, CreatedId = 1, CreatedName = "admin", LastUpdated = Today, StartDate = start, EndDate = end,
            };
            // For a new record the method inserts it and the returned record carries the new
            // compteur. For an existing record it updates the row and returns the same object, as
            // checked further down.
            var past = db.updateOrCreateEveryWhereTechnicienSQL(make(7, 1, Today.AddDays(-20), Today.AddDays(-10)));
            var current = db.updateOrCreateEveryWhereTechnicienSQL(make(7, 2, Today.AddDays(-2), Today));   // ends today: still current
            var later = db.updateOrCreateEveryWhereTechnicienSQL(make(7, 3, Today.AddDays(1), Today.AddDays(5)));
            var other = db.updateOrCreateEveryWhereTechnicienSQL(make(8, 2, Today.AddHours(9), Today));   // starts at 9 today: current all day
            Assert.True(past.compteur > 0 && current.compteur > past.compteur);

            // Mode 1 lists technician 7's assignments in the order later, current, past, which
            // here is both latest start first and newest compteur first.
            Assert.Equal(new[] { later.compteur, current.compteur, past.compteur }, db.getEveryWhereTechnicienSQL(7, "", 1).Select(t => t.compteur));
            // Mode 2 lists by level id: both assignments at level 2 are returned, technician 8
            // first.
            Assert.Equal(new[] { 8, 7 }, db.getEveryWhereTechnicienSQL(2, "", 2).Select(t => t.TechnicienId));
            // Mode 4 keeps only the assignments current today: past has ended and later has not
            // started.
            Assert.Equal(new[] { current.compteur }, db.getEveryWhereTechnicienSQL(7, "", 4).Select(t => t.compteur));
            Assert.Equal(new[] { other.compteur }, db.getEveryWhereTechnicienSQL(8, "", 4).Select(t => t.compteur));

            // truc comes back as 42 only because setExtra runs before the save and getFromExtra
            // runs after the load.
            current.ETExtra = new EveryWhereTechnicienExtra { truc = 42 };
            current.setExtra();
            current.LastUpdatedName = "boss";
            current.EndDate = Today.AddDays(-1);
            Assert.Same(current, db.updateOrCreateEveryWhereTechnicienSQL(current));
            EveryWhereTechnicien back = Assert.Single(db.getEveryWhereTechnicienSQL(current.compteur, "", 3));
            back.getFromExtra();
            // Fields the update did not touch, such as the full names, the creator and the start
            // date, read back as they were created.
            Assert.Equal(new object[] { 42, "boss", "T7", "L2", "admin", Today.AddDays(-2) },
                new object[] { back.ETExtra.truc, back.LastUpdatedName, back.TechnicienFullName, back.userLevelName, back.CreatedName, back.StartDate });
            Assert.Empty(db.getEveryWhereTechnicienSQL(7, "", 4));   // ended yesterday

            db.EveryWhereTechnicienDeleteSQL(past.compteur);
            Assert.Equal(new[] { later.compteur, current.compteur }, db.getEveryWhereTechnicienSQL(7, "", 1).Select(t => t.compteur));
            // With only the first argument, the getter lists every assignment: current, later and
            // other remain after past was deleted.
            Assert.Equal(3, db.getEveryWhereTechnicienSQL(0).Count);
        }
    }
}
