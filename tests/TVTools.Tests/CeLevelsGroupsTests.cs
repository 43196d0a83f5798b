/*
 * Exercises the schedule-level tree and the schedule-group (playlist) tree of TVToolsLocalDatabase
 * against one SQL Server CE database that the CeDatabase fixture shares across every test in this
 * class. Rows written by one test stay in that shared database, and xUnit does not fix test order,
 * so each test uses its own company number (101 to 103, 201, 210 and 211) to keep its lists apart.
 * Changes go either through the dedicated level and group methods or through effectueModifs with a
 * valiseAModif. Results are checked through the read methods and, where those show too little,
 * through raw COUNT queries issued by Count.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Linq;
using QuaviZo.sources;
using Xunit;

namespace TVTools.Tests
{
    /// <summary>Schedule levels and schedule groups (playlists) on the CE backend.</summary>
    public class CeLevelsGroupsTests : IClassFixture<CeDatabase>
    {
        /// <summary>
        /// One instance lives for the whole class, so db.error and table contents carry over from
        /// earlier tests; each test therefore clears db.error first and works under its own
        /// company.
        /// </summary>
        readonly CeDatabase ce;
        public CeLevelsGroupsTests(CeDatabase ce) { this.ce = ce; }

        /// <summary>
        /// Opens a separate connection from the database's connection string, runs one scalar query
        /// and converts the result to int; CeMediaTests calls it too, to read columns the read
        /// methods do not return.
        /// </summary>
        internal static int Count(TVToolsLocalDatabase db, string sql)
        {
            using (var c = new SqlCeConnection(db.myConnectionString))
            {
                c.Open();
                return Convert.ToInt32(new SqlCeCommand(sql, c).ExecuteScalar());
            }
        }

        // A schedule on a level, with one element holding one item, stored through effectueModifs.
        static SElement AddSchedule(TVToolsLocalDatabase db, int level)
        {
            var se = new SElement { SEName = "morning" };
            se._seil.Add(new SEItem { MediaItemID = 5, order = 1 });
            var s = new Schedule { SName = "week", SLevel = level };
            s.sel.Add(se);
            var v = new valiseAModif();
            v.sl.Add(s);
            db.effectueModifs(v, 1);
            return se;
        }

        [Fact]
        public void levels_root_created_once_then_sub_level_renamed_updated_and_reassigned()
        {
            var db = ce.Db;
            // Cleared so that the closing Assert.Null reports only errors raised by this test, not
            // by an earlier one on the shared fixture.
            db.error = null;
            // The first read on a company with no levels creates the root ('Master Level', level
            // 0); the repeated read below must still return one row, so the root is created only
            // once.
            List<ScheduleLevels> first = db.getScheduleLevelsList(101, null);
            ScheduleLevels root = Assert.Single(first);
            Assert.Equal("Master Level", root.name);
            Assert.Equal(0, root.level);
            Assert.Single(db.getScheduleLevelsList(101, null));

            // The parent is given as the root's compteur, and the assertion below expects the new
            // row's level field to hold that parent id; the last two arguments end up in paramSL
            // and masterLevel.
            int id = db.ScheduleLevelsAddSubLevel(101, root.compteur, "Lobby", "p=1", 7);
            Assert.True(id > 0);
            db.ScheduleLevelsRename(id, "Hall");
            ScheduleLevels sl = db.getScheduleLevelsList(101, null).Single(l => l.compteur == id);
            Assert.Equal(new object[] { "Hall", root.compteur, "p=1", 7 }, new object[] { sl.name, sl.level, sl.paramSL, sl.masterLevel });

            sl.description = "ground floor";
            sl.paramSL = "p=2";
            sl.paramSL1 = "q";
            sl.masterLevel = 9;
            // The name set by the rename survives this call, while description, paramSL, paramSL1
            // and masterLevel take the new values.
            db.ScheduleLevelsUpdate(sl, 1);
            // Sets the root's masterLevel to 3, as the check on the root row shows.
            db.updateSLLElt(root.compteur, 3);
            List<ScheduleLevels> back = db.getScheduleLevelsList(101, null);
            sl = back.Single(l => l.compteur == id);
            Assert.Equal(new object[] { "Hall", "ground floor", "p=2", "q", 9 }, new object[] { sl.name, sl.description, sl.paramSL, sl.paramSL1, sl.masterLevel });
            Assert.Equal(3, back.Single(l => l.compteur == root.compteur).masterLevel);
            Assert.Null(db.error);
        }

        [Fact]
        public void user_head_level_hides_other_branches_but_keeps_root()
        {
            var db = ce.Db;
            db.error = null;
            int root = db.getScheduleLevelsList(102, null)[0].compteur;
            int a = db.ScheduleLevelsAddSubLevel(102, root, "A", "", 11);
            db.ScheduleLevelsAddSubLevel(102, root, "B", "", 12);
            // A is created with masterLevel 11 and B with 12, and the test expects a user with
            // headLevel 11 to see only the root and A; a TVTUser without headLevel set sees all
            // three rows.
            var names = db.getScheduleLevelsList(102, new TVTUser { headLevel = 11 }).Select(l => l.name);
            Assert.Equal(new[] { "Master Level", "A" }, names);
            Assert.Equal(3, db.getScheduleLevelsList(102, new TVTUser()).Count);
        }

        [Fact]
        public void delete_removes_subtree_and_its_schedules_only()
        {
            var db = ce.Db;
            db.error = null;
            int root = db.getScheduleLevelsList(103, null)[0].compteur;
            // Builds root → child → grandchild, plus sibling directly under root, so the delete
            // can be shown to take one branch and spare the other.
            int child = db.ScheduleLevelsAddSubLevel(103, root, "child", "", 0);
            int grandchild = db.ScheduleLevelsAddSubLevel(103, child, "grandchild", "", 0);
            int sibling = db.ScheduleLevelsAddSubLevel(103, root, "sibling", "", 0);
            SElement gone = AddSchedule(db, grandchild);
            SElement kept = AddSchedule(db, sibling);
            // Confirms the grandchild's element has its item before the delete, so the Empty check
            // afterwards proves a removal.
            Assert.Single(db.readAllSEItemOfSElement(gone.CompteurSE));

            // Removing child must also remove grandchild and the schedules, elements and element
            // items stored on it, while sibling and its schedule remain.
            db.ScheduleLevelsDelete(child);

            Assert.Equal(new[] { root, sibling }, db.getScheduleLevelsList(103, null).Select(l => l.compteur));
            Assert.Empty(db.readAllSEItemOfSElement(gone.CompteurSE));
            Assert.Single(db.readAllSEItemOfSElement(kept.CompteurSE));
            Assert.Equal(0, Count(db, "SELECT COUNT(*) FROM Schedules WHERE SLevel=" + grandchild));
            Assert.Equal(0, Count(db, "SELECT COUNT(*) FROM ScheduleElements WHERE CompteurSE=" + gone.CompteurSE));
            Assert.Equal(1, Count(db, "SELECT COUNT(*) FROM Schedules WHERE SLevel=" + sibling));
        }

        [Fact]
        public void groups_root_created_then_playlist_built_renamed_and_filled()
        {
            var db = ce.Db;
            db.error = null;
            ScheduleGroups root = Assert.Single(db.getScheduleGroupsList(201));
            Assert.Equal(new object[] { "Groups", 0, 1 }, new object[] { root.name, root.level, root.dirType });
            Assert.Single(db.getScheduleGroupsList(201));

            ScheduleGroups folder = db.ScheduleGroupsAddSubLevel(201, root.compteur, 1, "Folder");
            // creeScheduleGroup takes name, parent, dirType and company in that order, unlike
            // ScheduleGroupsAddSubLevel above.
            ScheduleGroups pl = db.creeScheduleGroup("List", folder.compteur, 2, 201);
            // Returns only the new id; the check further down expects this row to read back with
            // dirType 0 even though 2 was passed.
            int other = db.ScheduleGroupsCreateGroup(new ScheduleGroups { name = "Other", level = folder.compteur, company_ID = 201, dirType = 2 });
            db.ScheduleGroupsRename(pl.compteur, "Playlist");
            pl = db.getScheduleGroups(pl.compteur);
            pl.title = "T";
            pl.description = "D";
            pl.paramSEI = "ps";
            pl.condSEI = "cs";
            pl.duration = 30;
            // Writes title, description, paramSEI, condSEI and duration; the name set by the
            // rename stays.
            db.updateModifsScheduleGroups(pl, 1);

            var v = new valiseAModif();
            // A negative SEID files the item under the schedule group whose compteur is its
            // absolute value. They are added with order 2 and then 1, and the read below returns
            // MediaItemID 9 (order 1) before 8 (order 2), with its _paramSEI intact.
            v.sei.Add(new SEItem { SEID = -pl.compteur, MediaItemID = 8, order = 2 });
            v.sei.Add(new SEItem { SEID = -pl.compteur, MediaItemID = 9, order = 1, _paramSEI = "x" });
            db.effectueModifs(v, 1);

            ScheduleGroups back = db.getScheduleGroups(pl.compteur);
            Assert.Equal(new object[] { "Playlist", folder.compteur, 201, 2, 30, "T", "D", "ps", "cs" },
                new object[] { back.name, back.level, back.company_ID, back.dirType, back.duration, back.title, back.description, back.paramSEI, back.condSEI });
            Assert.Equal(0, db.getScheduleGroups(other).dirType);
            // The list comes back in name order, not tree order: the root 'Groups' sits between
            // 'Folder' and 'Other'.
            Assert.Equal(new[] { "Folder", "Groups", "Other", "Playlist" }, db.getScheduleGroupsList(201).Select(g => g.name));
            List<SEItem> items = db.readAllSEItemOfScheduleGroup(pl.compteur);
            Assert.Equal(new[] { 9, 8 }, items.Select(i => i.MediaItemID));
            Assert.Equal("x", items[0]._paramSEI);
            // Group id 0 gives null, not an empty list.
            Assert.Null(db.readAllSEItemOfScheduleGroup(0));
            Assert.Null(db.error);
        }

        [Theory]
        [InlineData(1, 0)]   // a folder takes its sub-groups and their items with it
        [InlineData(0, 1)]   // any other type removes only its own row and items
        public void delete_group_cascades_only_for_folders(int dirType, int childrenLeft)
        {
            var db = ce.Db;
            db.error = null;
            // Each theory case works under its own company, 210 or 211, so the two runs do not see
            // each other's groups in the shared database.
            int company = 210 + dirType;
            int root = db.getScheduleGroupsList(company)[0].compteur;
            ScheduleGroups folder = db.ScheduleGroupsAddSubLevel(company, root, 1, "F");
            ScheduleGroups pl = db.ScheduleGroupsAddSubLevel(company, folder.compteur, 2, "P");
            var v = new valiseAModif();
            v.sei.Add(new SEItem { SEID = -pl.compteur, MediaItemID = 3 });
            v.sei.Add(new SEItem { SEID = -folder.compteur, MediaItemID = 4 });
            db.effectueModifs(v, 1);

            // With 1 the playlist under the folder and its item go too (childrenLeft 0); with 0
            // only the folder row and its own item are removed, leaving the playlist and its one
            // item (childrenLeft 1). The root survives in both cases.
            db.ScheduleGroupsDelete(folder.compteur, dirType);

            Assert.Null(db.getScheduleGroups(folder.compteur));
            Assert.Empty(db.readAllSEItemOfScheduleGroup(folder.compteur));
            Assert.Equal(childrenLeft, db.getScheduleGroupsList(company).Count(g => g.compteur == pl.compteur));
            Assert.Equal(childrenLeft, db.readAllSEItemOfScheduleGroup(pl.compteur).Count);
            Assert.Contains(db.getScheduleGroupsList(company), g => g.compteur == root);
        }
    }
}
