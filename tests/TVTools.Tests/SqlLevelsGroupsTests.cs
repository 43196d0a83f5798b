/*
 * Checks the schedule level tree and the schedule group tree (folders and playlists) on a database
 * shared by the class, including readers and deletes found only on the SQL path. Each test keeps
 * to its own company or level number, so the trees and schedules of the tests do not meet.
 * Schedules are written through effectueModifs, which also assigns the keys the tests read back.
 * Items of group N are schedule element items with SEID -N, and items with a positive SEID belong
 * to schedule elements. Most tests end by checking that the data layer's error stayed null.
 */
using System.Collections.Generic;
using System.Linq;
using QuaviZo.sources;
using Xunit;

namespace TVTools.Tests
{
    /// <summary>Schedule levels and schedule groups (playlists) on SQL Server, with the SQL-only readers and rules.</summary>
    public class SqlLevelsGroupsTests : IClassFixture<SqlDatabase>
    {
        // one database for the class: each test works on its own company
        readonly SqlDatabase sql;
        /// <summary>
        /// The same database object is handed to every test, so its error is cleared here. An error
        /// kept from an earlier test, such as the failed query in the last test, then cannot fail
        /// this test's Assert.Null checks.
        /// </summary>
        public SqlLevelsGroupsTests(SqlDatabase sql) { this.sql = sql; sql.Db.error = null; }

        // A schedule on a level, with one element holding one item of the given media, stored through effectueModifs.
        static Schedule AddSchedule(TVToolsLocalDatabase db, int level, int media = 5)
        {
            var se = new SElement { SEName = "morning" };
            se._seil.Add(new SEItem { MediaItemID = media, order = 1 });
            var s = new Schedule { SName = "week", SLevel = level };
            s.sel.Add(se);
            var v = new valiseAModif();
            v.sl.Add(s);
            db.effectueModifs(v, 1);
            // After effectueModifs the schedule and its element hold their keys (CompteurS,
            // CompteurSE), and callers use these to check deletes.
            return s;
        }

        [Fact]
        public void levels_root_created_once_then_sub_level_renamed_updated_and_read_by_id()
        {
            var db = sql.Db;
            // The first list call for a company with no levels creates the root, "Master Level" at
            // level 0.
            ScheduleLevels root = Assert.Single(db.getScheduleLevelsList(101, null));
            Assert.Equal(new object[] { "Master Level", 0 }, new object[] { root.name, root.level });
            // A second call finds the root and does not add another.
            Assert.Single(db.getScheduleLevelsList(101, null));

            // The arguments are company, parent, name, paramSL and masterLevel, and the call
            // returns the new level's id. The check below shows the parent stored as level.
            int id = db.ScheduleLevelsAddSubLevel(101, root.compteur, "Lobby", "p=1", 7);
            db.ScheduleLevelsRename(id, "Hall");
            ScheduleLevels sl = db.getScheduleLevelsList(101, null).Single(l => l.compteur == id);
            Assert.Equal(new object[] { "Hall", root.compteur, "p=1", 7 }, new object[] { sl.name, sl.level, sl.paramSL, sl.masterLevel });
            sl.description = "ground floor";
            sl.paramSL1 = "q";
            sl.masterLevel = 9;
            // The update writes description, paramSL1 and masterLevel, as the SQL reader shows
            // below.
            db.ScheduleLevelsUpdate(sl, 1);
            // This sets the root's masterLevel to 3, as checked further down.
            db.updateSLLElt(root.compteur, 3);

            // the SQL reader's by-id (mode 0) and children (mode 1) queries
            sl = Assert.Single(db.getScheduleLevelsListSQL(101, null, id));
            Assert.Equal(new object[] { "Hall", "ground floor", "q", 9 }, new object[] { sl.name, sl.description, sl.paramSL1, sl.masterLevel });
            // Mode 1 returns the children of the given level, here the one sub-level.
            Assert.Equal(new[] { id }, db.getScheduleLevelsListSQL(101, null, root.compteur, 1).Select(l => l.compteur));
            Assert.Equal(3, db.getScheduleLevelsListSQL(101, null, root.compteur)[0].masterLevel);
            // An id that does not exist gives an empty list.
            Assert.Empty(db.getScheduleLevelsListSQL(101, null, 999999));
            Assert.Equal(new[] { "Master Level" }, db.getScheduleLevelsList(101, new TVTUser { headLevel = 11 }).Select(l => l.name));
            Assert.Null(db.error);
        }

        [Fact]
        public void delete_removes_subtree_and_its_schedules_only()
        {
            var db = sql.Db;
            int root = db.getScheduleLevelsList(103, null)[0].compteur;
            int child = db.ScheduleLevelsAddSubLevel(103, root, "child", "", 0);
            int grandchild = db.ScheduleLevelsAddSubLevel(103, child, "grandchild", "", 0);
            int sibling = db.ScheduleLevelsAddSubLevel(103, root, "sibling", "", 0);
            Schedule gone = AddSchedule(db, grandchild);
            Schedule kept = AddSchedule(db, sibling);

            // Deleting child also removes grandchild, while root and sibling remain.
            db.ScheduleLevelsDelete(child);

            Assert.Null(db.error);
            Assert.Equal(new[] { root, sibling }, db.getScheduleLevelsList(103, null).Select(l => l.compteur));
            // The schedule on the removed grandchild goes with it, down to its element items.
            Assert.Empty(db.readAllSEItemOfSElement(gone.sel[0].CompteurSE));
            Assert.Empty(db.getAllSchedulesSQL(grandchild));
            // The schedule on sibling keeps its element item.
            Assert.Single(db.readAllSEItemOfSElement(kept.sel[0].CompteurSE));
        }

        [Fact]
        public void deleting_the_schedules_of_a_level_keeps_the_excepted_one()
        {
            var db = sql.Db;
            Schedule a = AddSchedule(db, 104), b = AddSchedule(db, 104), c = AddSchedule(db, 104);
            // The second argument names a schedule to keep. Only b is left on level 104.
            db.deleteAllSchedulesForLevel2SQL(104, b.CompteurS);
            Assert.Equal(new[] { b.CompteurS }, db.getAllSchedulesSQL(104).Select(s => s.CompteurS));
            // The deleted schedules lose their element items too.
            Assert.Empty(db.readAllSEItemOfSElement(a.sel[0].CompteurSE));
            // Passing 0 as the schedule to keep matches no schedule, so the rest of level 104 is
            // deleted.
            db.deleteAllSchedulesForLevel2SQL(104, 0);
            Assert.Empty(db.getAllSchedulesSQL(104));
            Assert.Null(db.error);
        }

        [Fact]
        public void groups_root_created_then_playlist_built_renamed_and_filled()
        {
            var db = sql.Db;
            // The first list call for company 201 creates the root group "Groups" at level 0 with
            // dirType 1.
            ScheduleGroups root = Assert.Single(db.getScheduleGroupsList(201));
            Assert.Equal(new object[] { "Groups", 0, 1 }, new object[] { root.name, root.level, root.dirType });
            Assert.Single(db.getScheduleGroupsList(201));

            // The arguments are company, parent, dirType and name. dirType 1 is used for folders,
            // 2 for playlists.
            ScheduleGroups folder = db.ScheduleGroupsAddSubLevel(201, root.compteur, 1, "Folder");
            ScheduleGroups pl = db.creeScheduleGroup("List", folder.compteur, 2, 201);
            int other = db.ScheduleGroupsCreateGroup(new ScheduleGroups { name = "Other", level = folder.compteur, company_ID = 201, dirType = 2 });
            db.ScheduleGroupsRename(pl.compteur, "Playlist");
            // The group is read again before the update, so pl holds the stored name.
            pl = db.getScheduleGroups(pl.compteur);
            pl.title = "T";
            pl.description = "D";
            pl.paramSEI = "ps";
            pl.condSEI = "cs";
            pl.duration = 30;
            // The update writes title, description, paramSEI, condSEI and duration, as the
            // read-back shows.
            db.updateModifsScheduleGroups(pl, 1);

            // the items of group N carry SEID -N; SEID N is schedule element N's, which must not be read
            var v = new valiseAModif();
            v.sei.Add(new SEItem { SEID = -pl.compteur, MediaItemID = 8, order = 2 });
            // order 1 is stored after order 2, yet this item comes back first, so items are read
            // in order.
            v.sei.Add(new SEItem { SEID = -pl.compteur, MediaItemID = 9, order = 1, _paramSEI = "x" });
            // The positive SEID makes this an item of schedule element N, which must not appear
            // among the group's items.
            v.sei.Add(new SEItem { SEID = pl.compteur, MediaItemID = 2107 });
            db.effectueModifs(v, 1);

            ScheduleGroups back = db.getScheduleGroups(pl.compteur);
            Assert.Equal(new object[] { "Playlist", folder.compteur, 201, 2, 30, "T", "D", "ps", "cs" },
                new object[] { back.name, back.level, back.company_ID, back.dirType, back.duration, back.title, back.description, back.paramSEI, back.condSEI });
            // Groups are listed in name order, root included.
            Assert.Equal(new[] { "Folder", "Groups", "Other", "Playlist" }, db.getScheduleGroupsList(201).Select(g => g.name));
            List<SEItem> items = db.readAllSEItemOfScheduleGroup(pl.compteur);
            Assert.Equal(new[] { 9, 8 }, items.Select(i => i.MediaItemID));
            Assert.Equal("x", items[0]._paramSEI);
            SqlRun.Exec(sql, "DELETE FROM ScheduleElementItems WHERE MediaItemID = 2107");   // element N belongs to other tests
            // Id 0 gives null, while a group with no items gives an empty list, as the delete test
            // shows.
            Assert.Null(db.readAllSEItemOfScheduleGroup(0));

            // the SQL-only readers: root id, one group of a company, the children of a folder
            Assert.Equal(root.compteur, db.getRootGroupIDSQL(201));
            // A company with no group tree gives 0.
            Assert.Equal(0, db.getRootGroupIDSQL(299));
            Assert.Equal("Playlist", db.getScheduleGroupsFromIdSQL(201, pl.compteur).name);
            // The group exists, but under company 201, so asking with company 202 gives null.
            Assert.Null(db.getScheduleGroupsFromIdSQL(202, pl.compteur));
            // Only the direct children of the folder, in name order.
            Assert.Equal(new[] { "Other", "Playlist" }, db.getScheduleGroupsFromLevelSQL(201, folder.compteur).Select(g => g.name));
            Assert.Null(db.error);
        }

        [Theory]
        [InlineData(1, 0)]   // a folder takes its sub-groups and their items with it
        [InlineData(0, 1)]   // any other type removes only its own row and items
        public void delete_group_cascades_only_for_folders(int dirType, int childrenLeft)
        {
            var db = sql.Db;
            // Each data row uses its own company, 210 or 211, so the two runs do not share a tree.
            int company = 210 + dirType;
            int root = db.getScheduleGroupsList(company)[0].compteur;
            ScheduleGroups folder = db.ScheduleGroupsAddSubLevel(company, root, 1, "F");
            ScheduleGroups pl = db.ScheduleGroupsAddSubLevel(company, folder.compteur, 2, "P");
            var v = new valiseAModif();
            v.sei.Add(new SEItem { SEID = -pl.compteur, MediaItemID = 3 });
            v.sei.Add(new SEItem { SEID = -folder.compteur, MediaItemID = 4 });
            v.sei.Add(new SEItem { SEID = folder.compteur, MediaItemID = 2105 });   // schedule element N's item stays
            db.effectueModifs(v, 1);

            // The second argument, not the stored type, decides whether the folder's sub-groups
            // and their items go too.
            db.ScheduleGroupsDelete(folder.compteur, dirType);

            Assert.Null(db.getScheduleGroups(folder.compteur));
            Assert.Empty(db.readAllSEItemOfScheduleGroup(folder.compteur));
            Assert.Equal(childrenLeft, db.getScheduleGroupsList(company).Count(g => g.compteur == pl.compteur));
            // The playlist's one item survives only when its row does.
            Assert.Equal(childrenLeft, db.readAllSEItemOfScheduleGroup(pl.compteur).Count);
            Assert.Contains(db.getScheduleGroupsList(company), g => g.compteur == root);
            // The delete touches negative SEIDs only, so schedule element N's item is still there.
            Assert.Contains(db.readAllSEItemOfSElement(folder.compteur), i => i.MediaItemID == 2105);
            if (dirType == 1)
            {
                db.ScheduleGroupsDelete(root, dirType);   // the root folder is refused
                Assert.Contains(db.getScheduleGroupsList(company), g => g.compteur == root);
            }
            // Element N's item is removed, because that element belongs to other tests.
            SqlRun.Exec(sql, "DELETE FROM ScheduleElementItems WHERE MediaItemID = 2105");
        }

        [Fact]
        public void levels_used_by_media_come_back_sorted_or_null()
        {
            var db = sql.Db;
            AddSchedule(db, 402, 71);
            AddSchedule(db, 401, 72);
            AddSchedule(db, 402, 72);
            // The result is each level that holds a schedule using any listed media, without
            // repeats and in ascending order: 71 is on 402, 72 on 401 and 402.
            Assert.Equal(new[] { 401, 402 }, db.findScheduleLevelsUsedByPlaylists("71,72"));
            Assert.Equal(new[] { 402 }, db.findScheduleLevelsUsedByPlaylists("71"));
            // No schedule uses media 73, and the result is null, not an empty list.
            Assert.Null(db.findScheduleLevelsUsedByPlaylists("73"));
            Assert.Null(db.error);
            // a token that is not a number makes the query fail: null, and the error kept
            Assert.Null(db.findScheduleLevelsUsedByPlaylists("71,x"));
            Assert.NotNull(db.error);
        }
    }
}
