/*
 * Tests of the change journal (a media item locked and released, as seen by different machines),
 * encoding jobs and deleteDatabase, each on a fresh CeDatabase. Before is two minutes before the
 * class is first used and serves as the "since" time, so journal rows written during a test count
 * as newer. Fill builds a company with dependent rows for the delete test, and
 * CeLevelsGroupsTests.Count is reused for raw row counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuaviZo.sources;
using Xunit;

namespace TVTools.Tests
{
    /// <summary>Change journal, encoding jobs and reset/delete of a database, on CE.</summary>
    public class CeJournalJobsTests
    {
        static readonly DateTime Before = DateTime.Now.AddMinutes(-2);

        [Fact]
        public void lock_then_release_is_seen_by_other_machines_only()
        {
            using (var ce = new CeDatabase())
            {
                var db = ce.Db;
                int lockId = db.signaleChangementPourMediaItem(1, 10, 2, "alice");
                Assert.True(lockId > 0);
                // Another machine sees the lock holder's name, while the owning machine sees an
                // empty string.
                Assert.Equal("alice", db.verifieChangementPourMediaItem(2, 10, 2, Before));
                Assert.Equal("", db.verifieChangementPourMediaItem(1, 10, 2, Before));
                // An open lock is not yet a finished change, so no change is reported.
                Assert.False(db.chercheChangementsBool(2, Before));

                db.finChangementPourMediaItem(lockId, 1, 1, 10, 2, "alice");
                // Once released, other machines see "changed" for a since time before the change,
                // and nothing for a since time in the future.
                Assert.Equal("changed", db.verifieChangementPourMediaItem(2, 10, 2, Before));
                Assert.Equal("", db.verifieChangementPourMediaItem(2, 10, 2, DateTime.Now.AddMinutes(2)));
                Assert.True(db.chercheChangementsBool(2, Before));
                Assert.False(db.chercheChangementsBool(2, DateTime.Now.AddMinutes(2)));
                changementsBase c = Assert.Single(db.chercheChangements(2, Before));
                Assert.Equal(new[] { 2, 10, 1 }, new[] { c.type, c.id, c.IDMachine });
                // No changes gives null rather than an empty list, and the machine that made the
                // change does not see it.
                Assert.Null(db.chercheChangements(1, Before));
            }
        }

        [Fact]
        public void release_without_lock_type_1_filter_clean_and_reset()
        {
            using (var ce = new CeDatabase())
            {
                var db = ce.Db;
                db.finChangementPourMediaItem(0, 1, 3, 20, 2, "bob");   // no lock row: one is written done
                db.finChangementPourMediaItem(0, 1, 3, 21, 1, "bob");   // type 1 is never reported
                db.finChangementPourMediaItem(0, 1, 3, 22, 4, "bob");
                // Ids 20 and 22 are reported but type 1 (id 21) is not, although checking id 21
                // directly still gives "changed".
                Assert.Equal(new[] { 20, 22 }, db.chercheChangements(4, Before).Select(c => c.id).OrderBy(i => i));
                Assert.Equal("changed", db.verifieChangementPourMediaItem(4, 21, 1, Before));

                // Only journal rows for id 20 of type 2 are removed.
                db.cleanJournalModif(20, 2);
                Assert.Equal(new[] { 22 }, db.chercheChangements(4, Before).Select(c => c.id));
                Assert.Equal("", db.verifieChangementPourMediaItem(4, 20, 2, Before));

                db.resetJournalModif();
                Assert.Null(db.chercheChangements(4, Before));
                Assert.Equal(0, CeLevelsGroupsTests.Count(db, "SELECT COUNT(*) FROM Journal"));
            }
        }

        [Fact]
        public void encode_job_queued_once_per_media_then_cleared()
        {
            using (var ce = new CeDatabase())
            {
                var db = ce.Db;
                // No jobs gives null, not an empty list.
                Assert.Null(db.chercheEncodeJobs());
                db.createNewJob(10, "in.avi", 1, "srv.mp4", 3);
                // A second job for the same id is not queued: only two jobs exist, and the job for
                // 10 keeps the arguments of the first call.
                db.createNewJob(10, "again.avi", 0, "", 0);
                db.createNewJob(11, "b.avi", 0, null, 0);

                List<encodeJob> jobs = db.chercheEncodeJobs();
                Assert.Equal(2, jobs.Count);
                encodeJob j = jobs.Single(x => x._numID == 10);
                Assert.Equal(new object[] { 1, 0, "in.avi", "srv.mp4", 1, 3 }, new object[] { j._typeJob, j._doneJob, j._s1, j._s2, j._v2, j._v3 });
                Assert.True(j._creationDate > Before);
                // A null fourth argument is stored as an empty string.
                Assert.Equal("", jobs.Single(x => x._numID == 11)._s2);

                db.clearJobs();
                Assert.Null(db.chercheEncodeJobs());
            }
        }

        [Fact]
        public void delete_database_refused_with_one_company_then_keeps_only_own_company()
        {
            using (var ce = new CeDatabase())
            {
                var db = ce.Db;
                int own = Fill(db, "Own");
                // With a single company the delete is refused and the data is left.
                Assert.False(db.deleteDatabase(own));
                Assert.NotEmpty(db.getMediaItemsList(own, null));

                int other = Fill(db, "Other");
                // With two companies it succeeds and keeps only the given company.
                Assert.True(db.deleteDatabase(own));

                Assert.Equal(new[] { own }, db.getCompaniesLevelsList(0).Select(c => c.compteur));
                Assert.Empty(db.getMediaItemsList(0, null));
                Assert.Empty(db.readAllSEItemOfScheduleGroup(7));
                Assert.Null(db.chercheEncodeJobs());
                Assert.Null(db.chercheChangements(99, Before));
                // The company keeps one schedule level named "Master Level" and its options, while
                // the other company's options and all users are gone.
                Assert.Equal(new[] { "Master Level" }, db.getScheduleLevelsList(own, null).Select(l => l.name));
                Assert.Equal("kept", db.chargeOptionsCE(own).bufSX[4]);
                Assert.Equal(0, CeLevelsGroupsTests.Count(db, "SELECT COUNT(*) FROM mainOptions WHERE company_ID=" + other));
                Assert.Equal(0, CeLevelsGroupsTests.Count(db, "SELECT COUNT(*) FROM users"));
            }
        }

        // A company with options, a level, a media item, a playlist item, a job and a journal row.
        static int Fill(TVToolsLocalDatabase db, string name)
        {
            // Parent 0 makes it a top company, which is then found again by name to get its id.
            db.CompaniesLevelsAddSubLevel(0, name);
            int id = db.getCompaniesLevelsList(0).Single(c => c.name == name).compteur;
            TVTOptionsEVW o = db.CreateOptionsCE(id, 0);
            o.bufSX[4] = "kept";
            db.sauveOptions(o, id);
            db.TVTUserAdd(new TVTUser { Name = "u" + name }, id);
            // The new level goes under the company's first existing schedule level, so one must
            // already be there.
            db.ScheduleLevelsAddSubLevel(id, db.getScheduleLevelsList(id, null)[0].compteur, "L", "", 0);
            db.createMediaItems(0, 2, 0, id, "M", "m.mp4", 1, 0);
            var v = new valiseAModif();
            v.sei.Add(new SEItem { SEID = -7, MediaItemID = 1 });
            db.effectueModifs(v, 1);
            db.createNewJob(id, "a.avi", 0, "", 0);
            // Writes a finished type-2 change keyed on the company id, with no lock row, so the
            // journal holds a row for deleteDatabase to clear.
            db.finChangementPourMediaItem(0, 1, 1, id, 2, "x");
            return id;
        }
    }
}
