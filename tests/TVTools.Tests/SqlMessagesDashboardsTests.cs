/*
 * Checks dashboards and their items, messages and message items, scheduled jobs and languages on
 * SQL Server through the fixture's shared TVToolsLocalDatabase. Each test uses its own company
 * number (50, 51, 60, 61, 70), so lists hold only its own rows; languages take no company.
 * Dashboards, messages and HeadTVTLangue carry ldi, the entries to insert or update, and ldiD, the
 * entries to delete, and the UpdateAll methods apply both lists. In these tests, UpdateAll returns
 * true on calls that insert new entries and false on calls that only update and delete. Most tests
 * end with NoError after all steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuaviZo.sources;
using Xunit;

namespace TVTools.Tests
{
    /// <summary>
    /// On SQL Server (typeDB 2): dashboards and their items, messages and message items,
    /// scheduled jobs, languages.
    /// </summary>
    public class SqlMessagesDashboardsTests : IClassFixture<SqlDatabase>
    {
        readonly TVToolsLocalDatabase db;
        /// <summary>
        /// error is reset to "" here, and NoError accepts both "" and null, since each test gets a
        /// new instance on a shared Db.
        /// </summary>
        public SqlMessagesDashboardsTests(SqlDatabase sql) { db = sql.Db; db.error = ""; }

        /// <summary>
        /// The database's error text is passed as the failure message, so a failing assert shows
        /// it.
        /// </summary>
        void NoError() { Assert.True(string.IsNullOrEmpty(db.error), db.error); }

        /// <summary>
        /// A fixed whole-hour time, so stored dates compare exactly after the SQL round trip.
        /// </summary>
        static readonly DateTime T0 = new DateTime(2024, 3, 5, 10, 0, 0);

        [Fact]
        public void dashboards_root_created_when_empty_added_updated_and_deleted_with_sub_dashboards_and_items()
        {
            // A company with no dashboards gets a single "Master Level" root when its list is
            // read, with level 0 and dirType 1.
            TVTDashboard root = Assert.Single(db.getTVTDashboardList(50));
            Assert.Equal(new object[] { "Master Level", 0, 1 }, new object[] { root.name, root.level, root.dirType });
            var d = new TVTDashboard { name = "Lobby", Bdds = "b", level = root.compteur, Param1 = "p1", Param5 = "p5" };
            // Add fills d.compteur, which the later steps rely on, and stores company 50.
            db.TVTDashboardAdd(d, 50);
            d.Param2 = "p2";
            db.TVTDashboardUpdate(d);
            TVTDashboard back = db.getTVTDashboardList(50).Single(x => x.compteur == d.compteur);
            // Every field written by Add and Update comes back, and dirType, never set on d, reads
            // back as 0.
            Assert.Equal(new object[] { 50, "Lobby", "b", root.compteur, "p1", "p2", "p5", 0 },
                new object[] { back.company_ID, back.name, back.Bdds, back.level, back.Param1, back.Param2, back.Param5, back.dirType });

            d.ldi.Add(new TVTDashboardItem { dashboard = d.compteur, type = 3, mid = 77, order = 2, name = "clock", Param4 = "q4" });
            d.ldi.Add(new TVTDashboardItem { dashboard = d.compteur, order = 1, name = "news" });
            // Both items are new, so this call inserts them and returns true.
            Assert.True(db.TVTDashboardItemsUpdateAll(d));
            List<TVTDashboardItem> items = db.getTVTDashboardItemList(d.compteur);
            // Items are sorted by order: news (1) comes before clock (2).
            Assert.Equal(new[] { "news", "clock" }, items.Select(i => i.name));   // by order
            // The insert wrote the new counter back into d.ldi[0], which now matches the row read
            // back.
            Assert.Equal(new object[] { d.ldi[0].compteur, 3, 77, "q4" }, new object[] { items[1].compteur, items[1].type, items[1].mid, items[1].Param4 });
            // news moves to order 3, and clock moves from ldi into ldiD, so this call updates one
            // item, deletes the other and returns false.
            d.ldi[1].order = 3;
            d.ldiD.Add(d.ldi[0]);
            d.ldi.RemoveAt(0);
            Assert.False(db.TVTDashboardItemsUpdateAll(d));
            Assert.Equal(new[] { "news" }, db.getTVTDashboardItemList(d.compteur).Select(i => i.name));

            // The root is deleted as a folder, which also takes Lobby beneath it and Lobby's
            // items.
            db.TVTDashboardDelete(root.compteur, 1);   // a folder: its sub-dashboards and their items go too
            Assert.DoesNotContain(db.getTVTDashboardList(50), x => x.compteur == d.compteur || x.compteur == root.compteur);
            Assert.Empty(db.getTVTDashboardItemList(d.compteur));
            NoError();
        }

        [Fact]
        public void dashboard_items_one_by_one()
        {
            var d = new TVTDashboard { name = "Hall" };
            // Company 51 starts empty; this dashboard has no level, so its items are checked on
            // their own.
            db.TVTDashboardAdd(d, 51);
            var it = new TVTDashboardItem { dashboard = d.compteur, name = "a", order = 1 };
            db.TVTDashboardItemAdd(it);
            d.ldi.Add(new TVTDashboardItem { dashboard = d.compteur, name = "b", order = 2 });
            d.ldi.Add(new TVTDashboardItem { dashboard = d.compteur, name = "c", order = 3 });
            // AddAll inserts b and c and fills their counters, so b can be deleted by
            // d.ldi[0].compteur below.
            db.TVTDashboardItemAddAll(d);
            it.name = "a2";
            db.TVTDashboardItemsUpdate(it);
            db.TVTDashboardItemDelete(d.ldi[0].compteur);
            // a was renamed and b deleted; the list follows order, so a2 (1) comes before c (3).
            Assert.Equal(new[] { "a2", "c" }, db.getTVTDashboardItemList(d.compteur).Select(i => i.name));
            db.TVTDashboardItemDeleteAll(d);
            Assert.Empty(db.getTVTDashboardItemList(d.compteur));
            NoError();
        }

        [Fact]
        public void messages_root_created_when_empty_items_newest_first_and_folder_delete_cascades()
        {
            // Messages get the same "Master Level" root on first read for company 60.
            TVTMessage root = Assert.Single(db.getTVTMessageList(60));
            Assert.Equal(new object[] { "Master Level", 0, 1 }, new object[] { root.name, root.level, root.dirType });
            var m = new TVTMessage { name = "Alerts", Bdds = "b", level = root.compteur, Param3 = "p3" };
            db.TVTMessageAdd(m, 60);
            m.name = "Alerts2";
            db.TVTMessageUpdate(m);
            TVTMessage back = db.getTVTMessageList(60).Single(x => x.compteur == m.compteur);
            Assert.Equal(new object[] { "Alerts2", "b", root.compteur, "p3" }, new object[] { back.name, back.Bdds, back.level, back.Param3 });

            m.ldi.Add(new TVTMessageItem { dashboard = m.compteur, name = "old", type = 2, mid = 5, order = 1, dt = T0, Param1 = "x" });
            m.ldi.Add(new TVTMessageItem { dashboard = m.compteur, name = "new", dt = T0.AddHours(1) });
            Assert.True(db.TVTMessageItemsUpdateAll(m));
            List<TVTMessageItem> items = db.getTVTMessageItemList(m.compteur);
            // Message items are sorted by dt, newest first, not by order: "new" at T0+1h comes
            // before "old" at T0.
            Assert.Equal(new[] { "new", "old" }, items.Select(i => i.name));   // newest first
            Assert.Equal(new object[] { m.ldi[0].compteur, 2, 5, 1, T0, "x" }, new object[] { items[1].compteur, items[1].type, items[1].mid, items[1].order, items[1].dt, items[1].Param1 });
            m.ldi[0].dt = T0.AddHours(2);
            // "new" stays in ldi and is also put in ldiD; the result shows it deleted while "old"
            // stays, and the call returns false.
            m.ldiD.Add(m.ldi[1]);
            Assert.False(db.TVTMessageItemsUpdateAll(m));
            Assert.Equal(new[] { "old" }, db.getTVTMessageItemList(m.compteur).Select(i => i.name));

            // Deleting the root as a folder removes Alerts2 and its items.
            db.TVTMessageDelete(root.compteur, 1);
            Assert.DoesNotContain(db.getTVTMessageList(60), x => x.compteur == m.compteur || x.compteur == root.compteur);
            Assert.Empty(db.getTVTMessageItemList(m.compteur));
            NoError();
        }

        [Fact]
        public void message_items_one_by_one_and_clear()
        {
            var m = new TVTMessage { name = "Info" };
            db.TVTMessageAdd(m, 61);
            var it = new TVTMessageItem { dashboard = m.compteur, name = "a", dt = T0 };
            db.TVTMessageItemAdd(it);
            m.ldi.Add(new TVTMessageItem { dashboard = m.compteur, name = "b", dt = T0.AddDays(1) });
            m.ldi.Add(new TVTMessageItem { dashboard = m.compteur, name = "c", dt = T0.AddDays(2) });
            db.TVTMessageItemAddAll(m);
            // a's date moves to T0+3 days, the newest, so after b is deleted the list reads a
            // (T0+3 days), then c (T0+2 days).
            it.dt = T0.AddDays(3);
            db.TVTMessageItemsUpdate(it);
            db.TVTMessageItemDelete(m.ldi[0].compteur);
            Assert.Equal(new[] { "a", "c" }, db.getTVTMessageItemList(m.compteur).Select(i => i.name));
            db.TVTMessageItemDeleteAll(m);
            Assert.Empty(db.getTVTMessageItemList(m.compteur));
            // A fresh item gives TVTMessageItemClear something to remove.
            db.TVTMessageItemAdd(new TVTMessageItem { dashboard = m.compteur, name = "d", dt = T0 });
            db.TVTMessageItemClear();   // every item of every board
            Assert.Empty(db.getTVTMessageItemList(m.compteur));
            NoError();
        }

        [Fact]
        public void scheduled_jobs_added_with_default_dates_listed_by_name_updated_and_deleted()
        {
            var j = new ScheduledJobs { name = "purge", level = 4, type = 2, recurType = 1, recurInterval = 7, jobDate = T0, Param2 = "p2" };
            // The job is saved with only jobDate among its dates; beginDate, endDate and
            // lastExecuted get defaults, checked below.
            db.ScheduledJobsdAdd(j, 70);
            db.ScheduledJobsdAdd(new ScheduledJobs { name = "backup" }, 70);
            List<ScheduledJobs> l = db.getScheduledJobsList(70);
            // The list is sorted by name, so l[1] is purge.
            Assert.Equal(new[] { "backup", "purge" }, l.Select(x => x.name));
            ScheduledJobs b = l[1];
            Assert.Equal(new object[] { j.compteur, 70, 4, 2, 1, 7, T0, "p2" }, new object[] { b.compteur, b.company_ID, b.level, b.type, b.recurType, b.recurInterval, b.jobDate, b.Param2 });
            // The defaults are 2000-01-01 for beginDate and lastExecuted and 2040-01-01 for
            // endDate.
            Assert.Equal(new DateTime?[] { new DateTime(2000, 1, 1), new DateTime(2040, 1, 1), new DateTime(2000, 1, 1) }, new[] { b.beginDate, b.endDate, b.lastExecuted });

            b.lastExecuted = T0.AddDays(1);
            b.name = "purge2";
            // The update writes both the new name and lastExecuted.
            db.ScheduledJobsUpdate(b);
            Assert.Equal(T0.AddDays(1), db.getScheduledJobsList(70).Single(x => x.name == "purge2").lastExecuted);
            db.ScheduledJobsDelete(j.compteur);
            Assert.Equal(new[] { "backup" }, db.getScheduledJobsList(70).Select(x => x.name));
            db.ScheduledJobsDelete(0);   // 0: every job
            Assert.Empty(db.getScheduledJobsList(70));
            NoError();
        }

        [Fact]
        public void languages_default_created_when_empty_then_added_updated_and_deleted_in_order()
        {
            // With no languages stored, the first read creates a single French default; a second
            // read finds it and adds no other.
            TVTLangue fr = Assert.Single(db.getTVTLangue());
            Assert.Equal(new[] { "Français", "FR", "France.png" }, new[] { fr.name, fr.extension, fr.filename });
            Assert.Equal(fr.compteur, Assert.Single(db.getTVTLangue()).compteur);   // created once

            // fr keeps its counter and moves to order 2, while English is new with order 1, so the
            // call updates one, inserts one and returns true.
            var h = new HeadTVTLangue();
            fr.order = 2;
            h.ldi.Add(fr);
            h.ldi.Add(new TVTLangue { name = "English", extension = "EN", filename = "uk.png", Default = 1, order = 1 });
            Assert.True(db.TVTLangueUpdateAll(h));
            List<TVTLangue> l = db.getTVTLangue();
            Assert.Equal(new[] { "English", "Français" }, l.Select(x => x.name));   // by order
            // The insert wrote English's new counter back into h.ldi[1].
            Assert.Equal(new object[] { h.ldi[1].compteur, "EN", "uk.png", 1, 1 }, new object[] { l[0].compteur, l[0].extension, l[0].filename, l[0].Default, l[0].order });

            // fr moves from ldi into ldiD and is deleted; English is only updated, so the call
            // returns false.
            h.ldiD.Add(fr);
            h.ldi.RemoveAt(0);
            Assert.False(db.TVTLangueUpdateAll(h));
            Assert.Equal("English", Assert.Single(db.getTVTLangue()).name);
            NoError();
        }
    }
}
