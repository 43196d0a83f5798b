/*
 * Tests schedule storage on SQL Server. Schedules, their elements and the elements' items are
 * written in one batch by effectueModifs, then read back through the week lookup and the
 * single-row readers. The helpers for building schedules, elements and items come from
 * CeScheduleTests. One database is shared by the whole class, so each test saves its schedules
 * under level numbers of its own. The export test adds levels of its own under the root of tree
 * 31. The last tests copy schedules between levels, append one element's items to another, and
 * carry an exported level through import into another part of the level tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuaviZo.sources;
using Xunit;
using static TVTools.Tests.CeScheduleTests;

namespace TVTools.Tests
{
    /// <summary>Week lookup, batch edits and the SQL readers of schedules/elements, copy/export/import of schedule trees, on SQL Server.</summary>
    public class SqlScheduleTests : IClassFixture<SqlDatabase>
    {
        // one database for the class: each test works on its own schedule levels
        readonly SqlDatabase sql;
        /// <summary>
        /// xUnit builds a new instance for each test, so error is cleared before every test on the
        /// shared database.
        /// </summary>
        public SqlScheduleTests(SqlDatabase sql) { this.sql = sql; sql.Db.error = null; }

        /// <summary>
        /// Saves one schedule, with its elements and items, in a single batch and asserts that no
        /// error was reported. The new ids are filled back into the same objects the caller holds.
        /// </summary>
        Schedule Save(Schedule s)
        {
            var v = new valiseAModif();
            v.sl.Add(s);
            sql.Db.effectueModifs(v, 1);
            Assert.Null(sql.Db.error);
            return s;
        }

        [Fact]
        public void batch_creates_and_the_sql_readers_bring_it_back()
        {
            var db = sql.Db;
            // Item 30 is passed before item 20, yet the reader returns 20 first, so items come
            // back by their second helper argument and not by insertion order. The 600-character
            // parameter is stored whole.
            Schedule s = Save(NewSchedule("week", new DateTime(1900, 2, 1), 0, 11,
                NewElement("evening", 18), NewElement("morning", 8, NewItem(30, 2, new string('p', 600)), NewItem(20, 1))));
            SElement se = s.sel[1];
            Assert.True(s.CompteurS > 0 && se.CompteurSE > 0);
            List<SEItem> items = db.readAllSEItemOfSElement(se.CompteurSE);
            Assert.Equal(new[] { 20, 30 }, items.Select(i => i.MediaItemID));
            Assert.Equal(new object[] { se.CompteurSE, 300, "c30", 600 }, new object[] { items[1].SEID, items[1]._duration, items[1]._condSEI, items[1]._paramSEI.Length });

            // "morning" is read back before "evening" even though it was added second.
            Schedule back = db.chercheSemaine(new DateTime(1900, 2, 1), 11, 1, 2)[0];
            Assert.Equal(new[] { "morning", "evening" }, back.sel.Select(e => e.SEName));
            Assert.Equal(new DateTime(1900, 1, 1, 9, 30, 0), back.sel[0]._EndTime);
            Assert.Equal(2, back.sel[0]._seil.Count);

            // getScheduleSQL with mode 1 looks up a schedule by its compteur and with mode 0 by
            // its level. An unknown id returns null without setting error.
            Assert.Equal("week", db.getScheduleSQL(s.CompteurS, 1).SName);
            Assert.Equal(s.CompteurS, db.getScheduleSQL(11, 0).CompteurS);
            Assert.Equal(new[] { s.CompteurS }, db.getAllSchedulesSQL(11).Select(x => x.CompteurS));
            Assert.Equal(new[] { 2, 0 }, db.getScheduleElementsSQL(s.CompteurS).Select(e => e._seil.Count));
            Assert.Equal("morning", db.getScheduleElementSQL(se.CompteurSE).SEName);
            SElement full = db.getSElementSQL(se.CompteurSE);
            Assert.Equal(new[] { 20, 30 }, full._seil.Select(i => i.MediaItemID));
            Assert.Null(db.getScheduleSQL(999999, 1));
            Assert.Null(db.error);
        }

        [Fact]
        public void batch_updates_reinserts_missing_rows_and_deletes_with_cascade()
        {
            var db = sql.Db;
            Schedule s = Save(NewSchedule("a", new DateTime(1900, 2, 2), 0, 12, NewElement("e", 8, NewItem(1, 1), NewItem(2, 2)), NewElement("f", 10, NewItem(3, 1))));
            Schedule s2 = Save(NewSchedule("b", new DateTime(1900, 2, 3), 0, 12, NewElement("z", 8, NewItem(4, 1))));
            SElement se = s.sel[0];
            // One batch renames s and changes one item's duration. It also saves an element with
            // id 9999 and an item with id 8888, neither of which exists in the database. And it
            // deletes one item, element f and the whole schedule s2.
            var v = new valiseAModif();
            s.SName = "renamed";
            v.sl.Add(s);
            se._seil[0]._duration = 99;
            v.se.Add(new SElement { CompteurSE = 9999, SEName = "lost", ScheduleID = s.CompteurS });
            v.sei.Add(new SEItem { CompteurSEI = 8888, SEID = se.CompteurSE, MediaItemID = 5, order = 5 });
            v.SEItemAVirer.Add(se._seil[1].CompteurSEI);
            v.SElementAVirer.Add(s.sel[1].CompteurSE);
            v.ScheduleAVirer.Add(s2.CompteurS);
            db.effectueModifs(v, 1);
            Assert.Null(db.error);

            // The missing item row is inserted again under a new id, which is written back into
            // the object.
            Assert.NotEqual(8888, v.sei[0].CompteurSEI);
            List<SEItem> items = db.readAllSEItemOfSElement(se.CompteurSE);
            Assert.Equal(new[] { 1, 5 }, items.Select(i => i.MediaItemID));
            Assert.Equal(99, items[0]._duration);
            // Deleting element f and schedule s2 also removed their items.
            Assert.Empty(db.readAllSEItemOfSElement(s.sel[1].CompteurSE));
            Assert.Empty(db.readAllSEItemOfSElement(s2.sel[0].CompteurSE));
            // Of the two days asked for, the second is null because its schedule was deleted. The
            // re-inserted element "lost" now belongs to the renamed schedule.
            List<Schedule> week = db.chercheSemaine(new DateTime(1900, 2, 2), 12, 2, 2);
            Assert.Equal("renamed", week[0].SName);
            Assert.Equal(new[] { "lost", "e" }, week[0].sel.Select(e => e.SEName));
            Assert.Null(week[1]);
            Assert.Null(db.getScheduleSQL(s2.CompteurS, 1));
        }

        [Fact]
        public void dated_week_uses_the_day_then_the_weekday_default_then_the_generic_one()
        {
            // Level 16 holds a generic schedule (type 1), a Tuesday default (type 3), a dated
            // Thursday, and a dated Friday whose SDefaultSchedule points to the Tuesday default.
            var monday = new DateTime(2024, 3, 4);
            Schedule generic = Save(NewSchedule("generic", new DateTime(2024, 1, 1), 1, 16));
            Schedule tuesdays = Save(NewSchedule("tuesdays", new DateTime(2024, 1, 1), 3, 16));
            Schedule day = Save(NewSchedule("thursday", monday.AddDays(3), 0, 16));
            var redirect = NewSchedule("friday", monday.AddDays(4), 0, 16);
            redirect.SDefaultSchedule = tuesdays.CompteurS;
            Save(redirect);

            List<Schedule> week = sql.Db.chercheSemaine(monday, 16, 5, 0);
            // Friday resolves to the Tuesday schedule through its redirect. STypeTrouve records
            // how each day was found, and the Friday entry has TrouveCompteurS 1.
            // trouveExactScheduleSQL finds the dated Thursday but returns null for Friday.
            Assert.Equal(new[] { generic.CompteurS, tuesdays.CompteurS, generic.CompteurS, day.CompteurS, tuesdays.CompteurS }, week.Select(s => s.CompteurS));
            Assert.Equal(new[] { 3, 2, 4, 0, 4 }, week.Select(s => s.STypeTrouve));
            Assert.Equal(1, week[4].TrouveCompteurS);
            Assert.Equal(day.CompteurS, sql.Db.trouveExactScheduleSQL(monday.AddDays(3), 3, 16).CompteurS);
            Assert.Null(sql.Db.trouveExactScheduleSQL(monday.AddDays(4), 4, 16));
        }

        [Fact]
        public void demo_shift_and_schedule_exists_with_delete()
        {
            var db = sql.Db;
            Schedule s = Save(NewSchedule("demo", new DateTime(1900, 1, 1), 0, 17, NewElement("d", 8, NewItem(1, 1))));
            Assert.Equal(s.CompteurS, db.trouveSiScheduleExiste(1, "", 17, false));
            Assert.Equal(0, db.trouveSiScheduleExiste(1, "", 18, false));

            // The shift moves the schedule to type 10 plus today's weekday counted from Monday.
            // Sunday maps to 6, so on a Wednesday the type is 12. After the shift it is found only
            // when the last argument is true, and its items are gone.
            db.modifieScheduleDemo(s.CompteurS);
            int dow = (int)DateTime.Now.DayOfWeek;
            int type = 10 + (dow == 0 ? 6 : dow - 1);
            Assert.Equal(0, db.trouveSiScheduleExiste(1, "", 17, false));
            Assert.Equal(s.CompteurS, db.trouveSiScheduleExiste(type, "", 17, true));
            Assert.Equal(0, db.trouveSiScheduleExiste(type, "", 17, false));
            Assert.Empty(db.readAllSEItemOfSElement(s.sel[0].CompteurSE));
            Assert.Null(db.error);
        }

        [Fact]
        public void copy_a_level_and_append_the_items_of_an_element()
        {
            var db = sql.Db;
            Schedule src = Save(NewSchedule("src", new DateTime(1900, 2, 1), 0, 21, NewElement("x", 8, NewItem(1, 1), NewItem(2, 2))));
            Schedule dst = Save(NewSchedule("dst", new DateTime(1900, 2, 1), 0, 22, NewElement("y", 8, NewItem(7, 4))));

            // Copies the schedules of level 21 into level 23 under new ids. The copy has the same
            // name and the same items, and the source keeps its own items.
            db.copyScheduleElementsSQL(21, 23, 0);
            Schedule copy = Assert.Single(db.getAllSchedulesSQL(23));
            Assert.NotEqual(src.CompteurS, copy.CompteurS);
            Assert.Equal("src", copy.SName);
            SElement ce = Assert.Single(db.getScheduleElementsSQL(copy.CompteurS));
            Assert.Equal(new[] { 1, 2 }, ce._seil.Select(i => i.MediaItemID));
            Assert.Equal(new[] { 1, 2 }, db.readAllSEItemOfSElement(src.sel[0].CompteurSE).Select(i => i.MediaItemID));

            // mode 1: the items of element x go after those of element y
            db.copyScheduleElementsSQL(src.sel[0].CompteurSE, dst.sel[0].CompteurSE, 0, 1, 22);
            // Item 7 had order 4, so the two appended items take orders 5 and 6 after it.
            List<SEItem> items = db.readAllSEItemOfSElement(dst.sel[0].CompteurSE);
            Assert.Equal(new[] { 7, 1, 2 }, items.Select(i => i.MediaItemID));
            Assert.Equal(new[] { 4, 5, 6 }, items.Select(i => i.order));
            Assert.Null(db.error);
        }

        [Fact]
        public void export_then_import_under_another_level_maps_ids_and_media()
        {
            var db = sql.Db;
            // Two sub-levels are added under the root of tree 31: one to export and one to receive
            // the import.
            int root = db.getScheduleLevelsList(31, null)[0].compteur;
            int lvl = db.ScheduleLevelsAddSubLevel(31, root, "exported", "p", 0);
            int dest = db.ScheduleLevelsAddSubLevel(31, root, "dest", "", 0);
            Save(NewSchedule("s", new DateTime(1900, 2, 5), 0, lvl, NewElement("e", 9, NewItem(8, 1), NewItem(9, 2))));

            // The export fills the schedule, element and item lists for the level. The test then
            // adds the level itself and a media map from compteur to tempId, where a tempId of 0
            // makes the import skip that item.
            var p = new exportDatabaseParameters { destScheduleLevel = dest };
            db.exportScheduleElementsSQL(p, lvl);
            Assert.Equal(new[] { 1, 1, 2 }, new[] { p.schedules.Count, p.selements.Count, p.seitems.Count });
            p.scheduleLevels.Add(db.getScheduleLevelsList(31, null).Single(l => l.compteur == lvl));
            p.scheduleLevelIDs.Add(lvl);
            p.mediaItems.Add(new MediaItems { compteur = 8, tempId = 80 });
            p.mediaItems.Add(new MediaItems { compteur = 9, tempId = 0 });   // not found here: its item is skipped
            db.importerDatabasePartieSQL(p, 31);
            Assert.Null(db.error);

            // The imported level keeps its name and sits under dest, both as level and as
            // masterLevel. Its single item now points to media 80 instead of 8.
            ScheduleLevels imported = db.getScheduleLevelsList(31, null).Single(l => l.compteur == p.scheduleLevels[0].compteur);
            Assert.Equal(new object[] { "exported", dest, dest }, new object[] { imported.name, imported.level, imported.masterLevel });
            Schedule s = Assert.Single(db.chercheSemaine(new DateTime(1900, 2, 5), imported.compteur, 1, 2));
            Assert.Equal("e", s.sel.Single().SEName);
            Assert.Equal(new[] { 80 }, s.sel[0]._seil.Select(i => i.MediaItemID));
        }
    }
}
