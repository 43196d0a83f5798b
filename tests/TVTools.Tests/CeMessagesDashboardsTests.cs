/*
 * Covers dashboards, messages, scheduled jobs and languages of TVToolsLocalDatabase on SQL Server
 * CE, each test with its own CeDatabase in a using block. Dashboards and messages follow the same
 * pattern: the first list read for a company creates a 'Master Level' root, folders (dirType 1)
 * and boards hang under it through their level field, and items are written either one at a time
 * or through the UpdateAll methods, which insert or update what is in ldi and delete what is in
 * ldiD. Deleting a folder with type 1 removes its sub-levels and their items. Scheduled jobs and
 * languages are flat tables; defaults come in for missing job dates and for an empty language
 * table.
 */
using System;
using System.Linq;
using QuaviZo.sources;
using Xunit;

namespace TVTools.Tests
{
    /// <summary>Dashboards, messages, scheduled jobs, languages on CE (typeDB 1).</summary>
    public class CeMessagesDashboardsTests
    {
        [Fact]
        public void dashboards_root_add_update_items_and_cascade_delete()
        {
            using (var ce = new CeDatabase())
            {
                TVToolsLocalDatabase db = ce.Db;
                // an empty company gets its root level once
                TVTDashboard root = db.getTVTDashboardList(3).Single();
                Assert.Equal(new object[] { "Master Level", 0, 1, 3 }, new object[] { root.name, root.level, root.dirType, root.company_ID });
                // The second read returns the same root, so it is not created again.
                Assert.Equal(root.compteur, db.getTVTDashboardList(3).Single().compteur);

                var dir = new TVTDashboard { name = "Dir", level = root.compteur, dirType = 1 };
                // TVTDashboardAdd writes the new id into dir.compteur, which the next board uses
                // as its parent.
                db.TVTDashboardAdd(dir, 3);
                var dash = new TVTDashboard { name = "Board", level = dir.compteur, dirType = 0, Bdds = "b", Param1 = "p1" };
                db.TVTDashboardAdd(dash, 3);
                dash.Param5 = "p5";
                dash.name = "Board2";
                // Name and Param5 change while Bdds and Param1 keep their earlier values.
                db.TVTDashboardUpdate(dash);
                TVTDashboard back = db.getTVTDashboardList(3).Single(d => d.compteur == dash.compteur);
                Assert.Equal(new object[] { "Board2", "b", dir.compteur, 0, "p1", "p5" }, new object[] { back.name, back.Bdds, back.level, back.dirType, back.Param1, back.Param5 });

                var i1 = new TVTDashboardItem { dashboard = dash.compteur, type = 2, mid = 8, order = 2, name = "second", Param3 = "x" };
                var i2 = new TVTDashboardItem { dashboard = dash.compteur, order = 1, name = "first" };
                var i3 = new TVTDashboardItem { dashboard = dash.compteur, order = 3, name = "gone" };
                dash.ldi.AddRange(new[] { i1, i2, i3 });
                // First call: all three items are new, so they are inserted, get ids and the call
                // returns true.
                Assert.True(db.TVTDashboardItemsUpdateAll(dash));
                i1.name = "second2";
                dash.ldi.Clear();
                dash.ldi.Add(i1);
                dash.ldiD.Add(i3);
                // Second call: i1 already has an id and is updated, and i3 in ldiD is deleted; the
                // call returns false. i2 is not passed again but stays, and items come back
                // ordered by order, so 'first' precedes 'second2'.
                Assert.False(db.TVTDashboardItemsUpdateAll(dash));
                var items = db.getTVTDashboardItemList(dash.compteur);
                Assert.Equal(new[] { "first", "second2" }, items.Select(i => i.name));
                Assert.Equal(new object[] { 2, 8, 2, "x" }, new object[] { items[1].type, items[1].mid, items[1].order, items[1].Param3 });

                // deleting a folder takes its sub-levels and their items
                db.TVTDashboardDelete(dir.compteur, 1);
                // Only the root remains after deleting the folder, and the board's items are gone
                // with it.
                Assert.Equal(new[] { root.compteur }, db.getTVTDashboardList(3).Select(d => d.compteur));
                Assert.Empty(db.getTVTDashboardItemList(dash.compteur));
                Assert.Null(db.error);
            }
        }

        [Fact]
        public void dashboard_items_one_by_one()
        {
            using (var ce = new CeDatabase())
            {
                TVToolsLocalDatabase db = ce.Db;
                // Bare parent objects holding only compteur are enough for the bulk add and delete
                // calls below.
                var a = new TVTDashboard { compteur = 11 };
                var b = new TVTDashboard { compteur = 12 };
                var one = new TVTDashboardItem { dashboard = 11, order = 1, name = "one" };
                db.TVTDashboardItemAdd(one);
                a.ldi.AddRange(new[] { new TVTDashboardItem { dashboard = 11, order = 2, name = "two" }, new TVTDashboardItem { dashboard = 11, order = 3, name = "three" } });
                db.TVTDashboardItemAddAll(a);
                b.ldi.Add(new TVTDashboardItem { dashboard = 12, name = "other" });
                db.TVTDashboardItemAddAll(b);
                // Ids are filled into the item objects, increasing in insertion order.
                Assert.True(one.compteur > 0 && a.ldi[1].compteur > a.ldi[0].compteur);

                one.name = "one2";
                one.Param4 = "p4";
                // Updated by compteur; the new name and Param4 read back below.
                db.TVTDashboardItemsUpdate(one);
                db.TVTDashboardItemDelete(a.ldi[0].compteur);
                var items = db.getTVTDashboardItemList(11);
                // 'two' was deleted, and the rest come back ordered by order.
                Assert.Equal(new[] { "one2", "three" }, items.Select(i => i.name));
                Assert.Equal("p4", items[0].Param4);

                // Removes only dashboard 11's items; dashboard 12 keeps its one item.
                db.TVTDashboardItemDeleteAll(a);
                Assert.Empty(db.getTVTDashboardItemList(11));
                Assert.Single(db.getTVTDashboardItemList(12));
                Assert.Null(db.error);
            }
        }

        [Fact]
        public void message_items_one_by_one_and_clear()
        {
            using (var ce = new CeDatabase())
            {
                TVToolsLocalDatabase db = ce.Db;
                var a = new TVTMessage { compteur = 11 };
                var b = new TVTMessage { compteur = 12 };
                var one = new TVTMessageItem { dashboard = 11, name = "one", dt = new DateTime(2024, 1, 1) };
                db.TVTMessageItemAdd(one);
                a.ldi.AddRange(new[] { new TVTMessageItem { dashboard = 11, name = "two", dt = new DateTime(2024, 1, 2) }, new TVTMessageItem { dashboard = 11, name = "three", dt = new DateTime(2024, 1, 3) } });
                db.TVTMessageItemAddAll(a);
                b.ldi.Add(new TVTMessageItem { dashboard = 12, name = "other", dt = new DateTime(2024, 1, 4) });
                db.TVTMessageItemAddAll(b);
                Assert.True(one.compteur > 0 && a.ldi[1].compteur > a.ldi[0].compteur);

                db.TVTMessageItemDelete(a.ldi[0].compteur);
                // Message items come back newest dt first, so 'three' precedes 'one' once 'two' is
                // deleted.
                Assert.Equal(new[] { "three", "one" }, db.getTVTMessageItemList(11).Select(i => i.name));
                db.TVTMessageItemDeleteAll(a);
                Assert.Empty(db.getTVTMessageItemList(11));
                Assert.Single(db.getTVTMessageItemList(12));
                // Clears items of every message, including dashboard 12's remaining one.
                db.TVTMessageItemClear();
                Assert.Empty(db.getTVTMessageItemList(12));
                Assert.Null(db.error);
            }
        }

        [Fact]
        public void messages_root_add_update_items_and_cascade_delete()
        {
            using (var ce = new CeDatabase())
            {
                TVToolsLocalDatabase db = ce.Db;
                TVTMessage root = db.getTVTMessageList(3).Single();
                // The message root reads back as 'Master Level' with level 0 and dirType 1, as for
                // dashboards.
                Assert.Equal(new object[] { "Master Level", 0, 1 }, new object[] { root.name, root.level, root.dirType });
                Assert.Single(db.getTVTMessageList(3));

                var dir = new TVTMessage { name = "Dir", level = root.compteur, dirType = 1 };
                db.TVTMessageAdd(dir, 3);
                // No dirType is set, so the board takes the class default.
                var board = new TVTMessage { name = "Board", level = dir.compteur, Param2 = "p2" };
                db.TVTMessageAdd(board, 3);
                board.name = "Board2";
                db.TVTMessageUpdate(board);
                TVTMessage back = db.getTVTMessageList(3).Single(m => m.compteur == board.compteur);
                Assert.Equal(new object[] { "Board2", dir.compteur, "p2" }, new object[] { back.name, back.level, back.Param2 });

                var old = new TVTMessageItem { dashboard = board.compteur, name = "old", dt = new DateTime(2024, 1, 2, 10, 30, 0) };
                var recent = new TVTMessageItem { dashboard = board.compteur, name = "recent", type = 4, Param1 = "text", dt = new DateTime(2024, 3, 4, 8, 15, 0) };
                var gone = new TVTMessageItem { dashboard = board.compteur, name = "gone", dt = new DateTime(2024, 2, 1) };
                board.ldi.AddRange(new[] { old, recent, gone });
                // Same bulk rules as for dashboard items: all new returns true; an update plus a
                // deletion returns false.
                Assert.True(db.TVTMessageItemsUpdateAll(board));
                old.dt = new DateTime(2024, 5, 6, 7, 8, 0);
                board.ldi.Clear();
                board.ldi.Add(old);
                board.ldiD.Add(gone);
                Assert.False(db.TVTMessageItemsUpdateAll(board));
                var items = db.getTVTMessageItemList(board.compteur);
                Assert.Equal(new[] { "old", "recent" }, items.Select(i => i.name)); // newest first
                // After its dt moves past that of 'recent', 'old' now heads the newest-first list.
                Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 0), items[0].dt);
                Assert.Equal(new object[] { 4, "text" }, new object[] { items[1].type, items[1].Param1 });

                recent.name = "recent2";
                // Updated singly by compteur; 'recent2' stays second because its dt did not
                // change.
                db.TVTMessageItemsUpdate(recent);
                Assert.Equal("recent2", db.getTVTMessageItemList(board.compteur)[1].name);

                // Deleting the folder with type 1 takes the board and its items, leaving only the
                // root.
                db.TVTMessageDelete(dir.compteur, 1);
                Assert.Equal(new[] { root.compteur }, db.getTVTMessageList(3).Select(m => m.compteur));
                Assert.Empty(db.getTVTMessageItemList(board.compteur));
                Assert.Null(db.error);
            }
        }

        [Fact]
        public void scheduled_jobs_added_updated_deleted()
        {
            using (var ce = new CeDatabase())
            {
                TVToolsLocalDatabase db = ce.Db;
                var job = new ScheduledJobs { name = "nightly", level = 2, type = 1, recurType = 3, recurInterval = 15, beginDate = new DateTime(2024, 1, 2, 3, 4, 0), Param1 = "a" };
                // Fills job.compteur and stores the company passed as the second argument in
                // company_ID.
                db.ScheduledJobsdAdd(job, 6);
                db.ScheduledJobsdAdd(new ScheduledJobs { name = "other" }, 7);
                ScheduledJobs back = db.getScheduledJobsList(6).Single();
                Assert.Equal(new object[] { job.compteur, 6, 2, "nightly", 1, 3, 15, "a" },
                    new object[] { back.compteur, back.company_ID, back.level, back.name, back.type, back.recurType, back.recurInterval, back.Param1 });
                // missing dates are stored as the defaults
                Assert.Equal(new DateTime?[] { new DateTime(2024, 1, 2, 3, 4, 0), new DateTime(2040, 1, 1), new DateTime(2000, 1, 1) },
                    new[] { back.beginDate, back.endDate, back.lastExecuted });

                back.name = "nightly2";
                back.lastExecuted = new DateTime(2024, 6, 1, 12, 0, 0);
                back.Param5 = "e";
                // lastExecuted, name and Param5 are all written, replacing the defaults read back
                // above.
                db.ScheduledJobsUpdate(back);
                back = db.getScheduledJobsList(6).Single();
                Assert.Equal(new object[] { "nightly2", new DateTime(2024, 6, 1, 12, 0, 0), "e" }, new object[] { back.name, back.lastExecuted, back.Param5 });

                // Deleting by id leaves company 7's job in place.
                db.ScheduledJobsDelete(job.compteur);
                Assert.Empty(db.getScheduledJobsList(6));
                Assert.Single(db.getScheduledJobsList(7));
                db.ScheduledJobsDelete(0);   // 0 empties the table
                Assert.Empty(db.getScheduledJobsList(7));
                Assert.Null(db.error);
            }
        }

        [Fact]
        public void languages_default_row_then_insert_update_delete()
        {
            using (var ce = new CeDatabase())
            {
                TVToolsLocalDatabase db = ce.Db;
                // An empty language table yields one default French row on first read, and the
                // second read returns the same row instead of adding another.
                TVTLangue fr = db.getTVTLangue().Single();
                Assert.Equal(new object[] { "Français", "FR", "France.png" }, new object[] { fr.name, fr.extension, fr.filename });
                Assert.Null(db.error);
                Assert.Equal(fr.compteur, db.getTVTLangue().Single().compteur);

                var en = new TVTLangue { name = "English", extension = "EN", filename = "uk.png", order = 2, Default = 1 };
                var de = new TVTLangue { name = "Deutsch", extension = "DE", filename = "de.png", order = 3 };
                var head = new HeadTVTLangue();
                head.ldi.AddRange(new[] { en, de });
                // Both languages are new, so they are inserted and the call returns true.
                Assert.True(db.TVTLangueUpdateAll(head));
                fr.order = 5;
                fr.extension = "FRA";
                head = new HeadTVTLangue();
                head.ldi.Add(fr);
                head.ldiD.Add(de);
                // fr is updated and de deleted; the call returns false.
                Assert.False(db.TVTLangueUpdateAll(head));

                var list = db.getTVTLangue();
                Assert.Equal(new[] { "English", "Français" }, list.Select(l => l.name));  // by order1
                // English keeps its Default of 1, its filename and its order of 2.
                Assert.Equal(new object[] { "EN", 1, "uk.png", 2 }, new object[] { list[0].extension, list[0].Default, list[0].filename, list[0].order });
                // The update of fr stored its new extension.
                Assert.Equal("FRA", list[1].extension);
                Assert.Null(db.error);
            }
        }
    }
}
