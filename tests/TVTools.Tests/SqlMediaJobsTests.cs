/*
 * Checks the media library, the change journal and the encode-job queue of the shared
 * TVToolsLocalDatabase against SQL Server, through one fixture database per class. Each test takes
 * sql.Db, creates rows with the create methods, reads them back through the SQL finders and
 * expects db.error to stay null. Media tests keep apart by using their own company numbers (303,
 * 304, 310). Journal and job tests instead empty the tables they read, with cleanJournalModif,
 * resetJournalModif and clearJobs, so rows left by earlier tests do not change their counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuaviZo.sources;
using Xunit;

namespace TVTools.Tests
{
    /// <summary>Media library with the SQL finders, change journal and encoding jobs, on SQL Server.</summary>
    public class SqlMediaJobsTests : IClassFixture<SqlDatabase>
    {
        // one database for the class: media tests work on their own company; journal and jobs tests clear what they use
        readonly SqlDatabase sql;
        /// <summary>
        /// xUnit builds a new instance for each test, but the fixture's Db is shared, so error is
        /// reset here; otherwise an error left by one test would fail Assert.Null(db.error) in the
        /// next.
        /// </summary>
        public SqlMediaJobsTests(SqlDatabase sql) { this.sql = sql; sql.Db.error = null; }

        /// <summary>
        /// Static, so it is set once when the type loads, two minutes in the past; every journal
        /// row and job written during the tests is newer, while DateTime.Now.AddMinutes(2) serves
        /// as a bound that no row passes.
        /// </summary>
        static readonly DateTime Before = DateTime.Now.AddMinutes(-2);

        [Fact]
        public void media_created_edited_and_moved_come_back()
        {
            var db = sql.Db;
            // Runs the shared media scenario on the SQL database; then a counter that was never
            // created must give null, not an exception.
            CeMediaTests.CreatedEditedAndMoved(db);
            Assert.Null(db.getMediaItem(999999));
            Assert.Null(db.error);
        }

        [Fact]
        public void sql_creator_search_name_folder_date_and_the_extended_update()
        {
            var db = sql.Db;
            // The first argument is the parent: 0 puts the folder at the top, and the clip below
            // is created inside it with f.compteur; the last argument is stored as createdBy.
            MediaItems f = db.createMediaItemsSQL(0, 1, 1, 303, "F", "f", 0, 0, "bob");
            MediaItems m = db.createMediaItemsSQL(f.compteur, 2, 0, 303, "Summer_promo.v2", "ID_42", 0, 0, "ann");
            MediaItems back = db.getMediaItem(m.compteur);
            // The search name swaps underscores and dots for spaces: "Summer_promo.v2" gives
            // "Summer promo v2".
            Assert.Equal(new object[] { "ann", "Summer promo v2" }, new object[] { back.createdBy, back.nameForSearch });
            // a folder of type 1 starts at 1900-01-01 and keeps the date it is saved with
            Assert.Equal(new DateTime(1900, 1, 1), db.getMediaItem(f.compteur).lastModified);
            // Seconds and fractions are zero, so the SQL Server datetime round trip cannot shift
            // the value that Assert.Equal compares.
            f.lastModified = new DateTime(2020, 5, 6, 7, 8, 0);
            db.updateModifsMediaItems(f, 1);
            Assert.Equal(f.lastModified, db.getMediaItem(f.compteur).lastModified);

            back.name = "_intro.avi";
            back.canvaId = "canva-1";
            back.lastModifiedBy = "carl";
            back.Param6 = "p6";
            // The extended update also stores canvaId, lastModifiedBy and Param6, and it rebuilds
            // nameForSearch from the new name: "_intro.avi" gives "intro avi", with no leading
            // space.
            db.updateModifsMediaItemsSQL(back, 0, 1);
            MediaItems b = db.getMediaItem(m.compteur);
            Assert.Equal(new object[] { "canva-1", "carl", "p6", "intro avi" }, new object[] { b.canvaId, b.lastModifiedBy, b.Param6, b.nameForSearch });
            Assert.Null(db.error);
        }

        [Fact]
        public void sql_finders_by_name_title_level_and_id()
        {
            var db = sql.Db;
            // Builds a tree in company 310: Dir at the top, Sub inside it, and two type-2 clips.
            // There is also a type-3 item named "intro.mp4", which differs from the clip
            // "Intro.MP4" only in case, so the finders below show that they filter by type.
            MediaItems dir = db.createMediaItems(0, 1, 1, 310, "Dir", "dir", 0, 0);
            MediaItems sub = db.createMediaItems(dir.compteur, 1, 1, 310, "Sub", "sub", 0, 0);
            MediaItems a = db.createMediaItems(dir.compteur, 2, 0, 310, "Intro", "Intro.MP4", 5, 0);
            MediaItems b = db.createMediaItems(dir.compteur, 2, 0, 310, "Outro", "outro.mp4", 5, 0);
            db.createMediaItems(dir.compteur, 3, 0, 310, "Pic", "intro.mp4", 0, 0);

            // by name: case-insensitive, within level and type
            Assert.Equal(a.compteur, db.chercheMediaItemIDFromNameSQL("intro.mp4", dir.compteur, 2));
            // The same name looked up under Sub finds nothing. The ID finder gives 0 and the
            // object finders give null.
            Assert.Equal(0, db.chercheMediaItemIDFromNameSQL("intro.mp4", sub.compteur, 2));
            Assert.Equal("Outro", db.chercheMediaItemFromNameSQL("OUTRO.mp4", dir.compteur, 2).title);
            Assert.Null(db.chercheMediaItemFromNameSQL("none.mp4", dir.compteur, 2));
            // by title: the whole name, then the name without its extension
            Assert.Equal(b.compteur, db.chercheMediaItemFromTitleSQL("outro", dir.compteur, 2).compteur);
            // "intro.avi" matches no whole name, so its extension is dropped and "intro" matches
            // the title "Intro", ignoring case.
            Assert.Equal(a.compteur, db.chercheMediaItemFromTitleSQL("intro.avi", dir.compteur, 2).compteur);
            Assert.Null(db.chercheMediaItemFromTitleSQL("Intro", sub.compteur, 2));
            // already here: the exact name only
            Assert.Equal(a.compteur, db.findIfMediasIsAllreadyHereSQL(310, dir.compteur, "Intro.MP4", 2).compteur);
            // Unlike the name finders, this lookup is case-sensitive: "intro.mp4" misses
            // "Intro.MP4", and the type-3 item with that exact name is excluded by type 2.
            Assert.Null(db.findIfMediasIsAllreadyHereSQL(310, dir.compteur, "intro.mp4", 2));
            // root, one item of a company, the children of a level and its folders
            Assert.Equal(dir.compteur, db.getRootMediaItemIDSQL(310, 1));
            // Company 311 has no items, so there is no root and the result is 0.
            Assert.Equal(0, db.getRootMediaItemIDSQL(311, 1));
            Assert.Equal("Outro", db.getMediaItemFromIdSQL(310, b.compteur).title);
            // The item exists, but it belongs to another company, so the result is null.
            Assert.Null(db.getMediaItemFromIdSQL(311, b.compteur));
            // Returns all four children of Dir whatever their type. The root and attached
            // arguments are copied onto every returned item.
            List<MediaItems> children = db.getMediaItemFromLevelSQL(310, dir.compteur, null, "r", true);
            Assert.Equal(4, children.Count);
            Assert.All(children, m => Assert.Equal(new object[] { "r", true }, new object[] { m.root, m.attached }));
            Assert.Equal(new[] { sub.compteur }, db.getMediaItemDirectoryFromLevelSQL(310, dir.compteur).Select(m => m.compteur));
            // the list by type: n is stored type n-1
            Assert.Equal(new[] { dir.compteur, sub.compteur }, db.getMediaItemsListSQL(310, null, 2).Select(m => m.compteur));
            Assert.Null(db.error);
        }

        [Fact]
        public void deleting_a_folder_removes_contents_their_field_values_and_uses()
        {
            var db = sql.Db;
            // Company 304: a folder holding a sub-folder with a clip, plus a clip "other" outside
            // the folder, which must survive the delete.
            MediaItems folder = db.createMediaItems(0, 1, 1, 304, "F", "f", 0, 0);
            MediaItems sub = db.createMediaItems(folder.compteur, 1, 1, 304, "S", "s", 0, 0);
            MediaItems clip = db.createMediaItems(sub.compteur, 2, 0, 304, "C", "c.mp4", 5, 0);
            MediaItems other = db.createMediaItems(0, 2, 0, 304, "O", "o.mp4", 5, 0);
            // Applying two SEItem rows through effectueModifs marks both clips as used.
            var v = new valiseAModif();
            v.sei.Add(new SEItem { SEID = 50, MediaItemID = clip.compteur });
            v.sei.Add(new SEItem { SEID = 50, MediaItemID = other.compteur });
            db.effectueModifs(v, 1);
            // A field value for the clip is written with plain SQL, so the test can check after
            // the delete that the row is gone.
            SqlRun.Exec(sql, "INSERT INTO RensString(numID,numeroChamp,datas) VALUES (" + clip.compteur + ",1,'v')");
            Assert.True(db.testeSiMediaItemUtilise(clip.compteur));

            // The delete works through the sub-folder too: afterwards only "other" is listed. The
            // clip loses its use and its RensString row, while other keeps its use.
            db.MediaItemsDelete(folder.compteur, 1, 1, "F");

            Assert.Null(db.error);
            Assert.Equal(new[] { other.compteur }, db.getMediaItemsList(304, null).Select(m => m.compteur));
            Assert.False(db.testeSiMediaItemUtilise(clip.compteur));
            Assert.True(db.testeSiMediaItemUtilise(other.compteur));
            Assert.False(db.testeSiMediaItemUtilise(0));
            Assert.Equal(0, Convert.ToInt32(SqlRun.Scalar(sql, "SELECT COUNT(*) FROM RensString WHERE numID=" + clip.compteur)));
        }

        [Fact]
        public void lock_release_filter_clean_and_reset()
        {
            var db = sql.Db;
            // The first argument is the machine: machine 1 locks media 10 of type 2 for alice.
            int lockId = db.signaleChangementPourMediaItem(1, 10, 2, "alice");
            Assert.True(lockId > 0);
            // Machine 2 sees alice's open lock, while the locking machine itself gets "". An open
            // lock is not yet a change, so chercheChangementsBool is false.
            Assert.Equal("alice", db.verifieChangementPourMediaItem(2, 10, 2, Before));
            Assert.Equal("", db.verifieChangementPourMediaItem(1, 10, 2, Before));
            Assert.False(db.chercheChangementsBool(2, Before));

            // Ending the lock turns it into a finished row, which other machines then see as
            // "changed".
            db.finChangementPourMediaItem(lockId, 1, 1, 10, 2, "alice");
            db.finChangementPourMediaItem(0, 1, 3, 21, 1, "bob");   // no lock row: one is written done; type 1 is never reported
            Assert.Equal("changed", db.verifieChangementPourMediaItem(2, 10, 2, Before));
            Assert.Equal("", db.verifieChangementPourMediaItem(2, 99, 2, Before));   // other media's finished rows do not count
            Assert.Equal("", db.verifieChangementPourMediaItem(2, 10, 2, DateTime.Now.AddMinutes(2)));
            Assert.True(db.chercheChangementsBool(2, Before));
            Assert.False(db.chercheChangementsBool(2, DateTime.Now.AddMinutes(2)));
            // Only machine 1's finished row for media 10 comes back. bob's type-1 row is not
            // listed, yet verifieChangementPourMediaItem still reports it as changed to machine 4.
            changementsBase c = Assert.Single(db.chercheChangements(2, Before));
            Assert.Equal(new[] { 2, 10, 1 }, new[] { c.type, c.id, c.IDMachine });
            Assert.Equal("changed", db.verifieChangementPourMediaItem(4, 21, 1, Before));

            // Removes only the rows for media 10 of type 2. When nothing matches,
            // chercheChangements gives null rather than an empty list.
            db.cleanJournalModif(10, 2);
            Assert.Null(db.chercheChangements(2, Before));
            Assert.Equal("changed", db.verifieChangementPourMediaItem(4, 21, 1, Before));
            // The reset empties the whole Journal table, so bob's row goes too.
            db.resetJournalModif();
            Assert.Equal("", db.verifieChangementPourMediaItem(4, 21, 1, Before));
            Assert.Equal(0, Convert.ToInt32(SqlRun.Scalar(sql, "SELECT COUNT(*) FROM Journal")));
        }

        [Fact]
        public void encode_jobs_queued_by_type_then_cleared()
        {
            var db = sql.Db;
            // Clears the queue first, so the count of 3 below holds only this test's jobs; an
            // empty queue reads back as null.
            db.clearJobs();
            Assert.Null(db.chercheEncodeJobs());
            // The third and fifth arguments come back as _v2 = 1 and _v3 = 3; the job reads back
            // with _doneJob 0.
            db.createNewJob(10, "in.avi", 1, "srv.mp4", 3);        // typeJob 0 is stored as 1
            db.createNewJob(10, "again.avi", 0, "", 0, 2);         // a pending type-1 job blocks any type
            // Two type-2 jobs for 11 are both stored. A null s2 reads back as "".
            db.createNewJob(11, "b.avi", 0, null, 0, 2);
            db.createNewJob(11, "c.avi", 0, null, 0, 2);           // a pending type-2 job blocks nothing

            List<encodeJob> jobs = db.chercheEncodeJobs();
            Assert.Equal(3, jobs.Count);
            encodeJob j = jobs.Single(x => x._numID == 10);
            Assert.Equal(new object[] { 1, 0, "in.avi", "srv.mp4", 1, 3 }, new object[] { j._typeJob, j._doneJob, j._s1, j._s2, j._v2, j._v3 });
            Assert.True(j._creationDate > Before);
            Assert.Equal(new[] { "b.avi", "c.avi" }, jobs.Where(x => x._numID == 11).Select(x => x._s1).OrderBy(s => s));
            Assert.All(jobs.Where(x => x._numID == 11), x => Assert.Equal(new object[] { 2, "" }, new object[] { x._typeJob, x._s2 }));

            // Removes every job of numID 11, both b.avi and c.avi.
            db.deleteJobSQL(11);
            Assert.Equal(new[] { 10 }, db.chercheEncodeJobs().Select(x => x._numID));
            db.clearJobs();
            Assert.Null(db.chercheEncodeJobs());
        }
    }
}
