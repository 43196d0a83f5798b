/*
 * Checks the SQL Server data layer's computer fleet, media-database link, emergency time, keyword,
 * validation, sequence and unique-id calls against one database shared by the whole class. Each
 * test writes rows through a TVToolsLocalDatabase method, reads them back through the matching
 * getter in its different modes (the last int argument picks the query), then deletes them and
 * checks what is left. Because the database outlives each test, every test works on keys that no
 * other test here uses: its own computer numbers, devices, database ids and sequence names. Some
 * tests end by reading a whole table and expect only their own rows in it.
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
    /// On SQL Server (typeDB 2): computer fleet (Computers, ComputersStates, ComputersProblems),
    /// media-database side tables, counters (Sequences, UniqueIDs).
    /// </summary>
    public class SqlFleetCountersTests : IClassFixture<SqlDatabase>
    {
        readonly SqlDatabase sql;
        readonly TVToolsLocalDatabase db;
        /// <summary>
        /// IClassFixture gives every test of the class the same SqlDatabase, so db and the rows
        /// written through it persist from one test to the next.
        /// </summary>
        public SqlFleetCountersTests(SqlDatabase sql) { this.sql = sql; db = sql.Db; }

        /// <summary>
        /// A fixed time with no fractional seconds, so values stored in datetime columns compare
        /// equal when read back.
        /// </summary>
        static readonly DateTime T0 = new DateTime(2024, 3, 5, 10, 0, 0);

        [Fact]
        public void computers_added_found_by_each_key_updated_and_deleted()
        {
            // Every field the read-back checks is set. Param1 is 5000 characters, more than the
            // 4000 that an nvarchar column can hold.
            var pc = new TVTComputer { company_ID = 3, PCName = "hall-pc", MAC = "AA:01", machineCode = "M1", Level = 4, compteurEVW = 77,
                Param1 = new string('x', 5000), site = "Lyon", state = 2, dateCommande = T0, dateFinGarantie = T0.AddYears(3) };
            // The insert writes the new key into pc.compteur, which the lookups below use.
            db.updateOrCreateTVTComputersSQL(pc);
            Assert.True(pc.compteur > 0);
            // A second computer with only a name, so the list mode has two rows to order.
            db.updateOrCreateTVTComputersSQL(new TVTComputer { PCName = "another" });

            // Mode 1 looks up by compteur, the first argument.
            TVTComputer back = Assert.Single(db.getTVTComputersSQL(pc.compteur, null, 1));
            Assert.Equal(new object[] { 3, "hall-pc", "AA:01", "M1", 4, 77, "Lyon", 2, T0, T0.AddYears(3) },
                new object[] { back.company_ID, back.PCName, back.MAC, back.machineCode, back.Level, back.compteurEVW, back.site, back.state, back.dateCommande, back.dateFinGarantie });
            Assert.Equal(5000, back.Param1.Length);   // a text column, no 4000 cap
            // Mode 2 looks up by name, mode 3 by MAC (both passed in the string argument), and
            // mode 4 by compteurEVW, passed as the first argument (77).
            Assert.Equal(pc.compteur, Assert.Single(db.getTVTComputersSQL(0, "hall-pc", 2)).compteur);
            Assert.Equal(pc.compteur, Assert.Single(db.getTVTComputersSQL(0, "AA:01", 3)).compteur);
            Assert.Equal(pc.compteur, Assert.Single(db.getTVTComputersSQL(77, null, 4)).compteur);
            // Mode 0 returns every computer in name order: hall-pc was saved first, yet "another"
            // comes first.
            Assert.Equal(new[] { "another", "hall-pc" }, db.getTVTComputersSQL(0, null, 0).Select(c => c.PCName));

            pc.PCName = "renamed";
            pc.state = 5;
            db.updateOrCreateTVTComputersSQL(pc);   // a saved computer is updated, not added again
            // Still one row per computer, now sorted under the new name.
            Assert.Equal(new[] { "another", "renamed" }, db.getTVTComputersSQL(0, null, 0).Select(c => c.PCName));
            Assert.Equal(5, db.getTVTComputersSQL(pc.compteur, null, 1)[0].state);

            // Delete mode 0 removes by compteur.
            db.TVTComputerDeleteSQL(pc.compteur, 0);
            Assert.Empty(db.getTVTComputersSQL(pc.compteur, null, 1));
        }

        [Fact]
        public void computer_states_by_computer_and_problems_newest_first_with_a_list_filter()
        {
            // Two states for computers 50 and 51. compteurC ties a state to its computer.
            var s1 = new TVTComputerState { compteurC = 50, compteurEVW = 8, state = 1, stateDate = T0 };
            var s2 = new TVTComputerState { compteurC = 51, compteurEVW = 9, state = 1, stateDate = T0 };
            db.updateOrCreateTVTComputerStatesSQL(s1);
            db.updateOrCreateTVTComputerStatesSQL(s2);
            s1.state = 3;
            // s1 now holds its key from the first save, so this call updates the row; the read
            // below finds one state for computer 50, not two.
            db.updateOrCreateTVTComputerStatesSQL(s1);
            // Mode 1 reads by computer (compteurC), not by the state's own key.
            TVTComputerState st = Assert.Single(db.getTVTComputerStatesSQL(50, 1));
            Assert.Equal(new object[] { s1.compteur, 8, 3, T0 }, new object[] { st.compteur, st.compteurEVW, st.state, st.stateDate });
            db.TVTComputerStateDeleteSQL(50, 1);       // mode 1: by computer
            // Mode 0 deletes by the state's own key.
            db.TVTComputerStateDeleteSQL(s2.compteur, 0);
            // Mode 0 reads every state, so the check is narrowed to this test's two computers.
            Assert.Empty(db.getTVTComputerStatesSQL(0, 0).Where(x => x.compteurC == 50 || x.compteurC == 51));

            // problems of devices 5, 6 and 7 on three days
            foreach (int evw in new[] { 5, 6, 7 })
                for (int d = 0; d < 3; d++)
                    db.updateOrCreateTVTComputerProblemsSQL(new TVTComputerProblem { compteurEVW = evw, dt = T0.AddDays(d), type = d, infos = evw + "/" + d, mails = "a@b" });
            // Mode 2 returns a device's problems newest first. Device 6 has types 0, 1 and 2 on
            // days 0, 1 and 2, so they come back as 2, 1, 0.
            Assert.Equal(new[] { 2, 1, 0 }, db.getTVTComputerProblemsSQL(6, null, 2).Select(p => p.type));
            // Mode 3 returns only the latest problem of the device, the one from day 2.
            TVTComputerProblem last = Assert.Single(db.getTVTComputerProblemsSQL(6, null, 3));
            Assert.Equal(new object[] { "6/2", "a@b", T0.AddDays(2) }, new object[] { last.infos, last.mails, last.dt });
            List<TVTComputerProblem> some = db.getTVTComputerProblemsSQL(0, "5,7", 4);   // STRING_SPLIT of the device list
            // Two listed devices times three days gives six rows, and nothing from device 6.
            Assert.Equal(6, some.Count);
            Assert.Equal(new[] { 5, 7 }, some.Select(p => p.compteurEVW).Distinct().OrderBy(i => i));
            // The list mode is also sorted newest first.
            Assert.Equal(some.Select(p => p.dt).OrderByDescending(d => d), some.Select(p => p.dt));

            last.state = 9;
            last.Param1 = "seen";
            // last carries its key, so this updates state and Param1 in place.
            db.updateOrCreateTVTComputerProblemsSQL(last);
            // Mode 1 reads one problem by its key.
            TVTComputerProblem p1 = Assert.Single(db.getTVTComputerProblemsSQL(last.compteur, null, 1));
            Assert.Equal(new object[] { 9, "seen" }, new object[] { p1.state, p1.Param1 });

            db.TVTComputerProblemDeleteSQL(6, 1, T0.AddDays(1));   // mode 1: that device's problems up to a date
            // Days 0 and 1 are removed, so a problem dated exactly on the given date is deleted
            // too. Only the day-2 problem (type 2) remains.
            Assert.Equal(new[] { 2 }, db.getTVTComputerProblemsSQL(6, null, 2).Select(p => p.type));
            // Device 5 keeps all three of its problems.
            Assert.Equal(3, db.getTVTComputerProblemsSQL(5, null, 2).Count);
        }

        /// <summary>
        /// The same steps run once against each of the two link tables, picked through delegates,
        /// so the two parallel APIs are held to the same behaviour.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void media_database_links_marked_then_unmarked_ones_swept(bool second)
        {
            Func<int, int, bool> create = second ? (Func<int, int, bool>)((m, d) => db.createTVTMediasDatabases2SQL(m, d)) : (m, d) => db.createTVTMediasDatabasesSQL(m, d);
            Func<int, int, int, List<TVTMediasDatabase>> get = second ? (Func<int, int, int, List<TVTMediasDatabase>>)db.getTVTMediasDatabases2SQL : db.getTVTMediasDatabasesSQL;
            Action<int, int> flag = second ? (Action<int, int>)db.TVTMediasDatabase2SetFlagSQL : db.TVTMediasDatabasedSetFlagSQL;
            Action<int, int, int> delete = second ? (Action<int, int, int>)db.TVTMediasDatabase2DeleteSQL : db.TVTMediasDatabaseDeleteSQL;
            // create returns true when it adds a new (media, database) link.
            Assert.True(create(10, 1));
            Assert.False(create(10, 1));   // already linked
            Assert.True(create(11, 1));
            Assert.True(create(10, 2));
            // get mode 1 reads by media: media 10 is linked to databases 1 and 2.
            Assert.Equal(new[] { 1, 2 }, get(10, 0, 1).Select(l => l.dataBaseId).OrderBy(i => i));
            // Mode 2 reads by media and database together.
            TVTMediasDatabase one = Assert.Single(get(10, 1, 2));
            Assert.Equal(1, one.recordId);

            flag(0, 0);                    // unmark every link, then mark those still wanted
            // Creating an existing link returns false, but it marks that link again, which is why
            // (10, 1) survives the sweep.
            Assert.False(create(10, 1));
            delete(0, 1, 0);               // sweep the unmarked ones
            // Links (11, 1) and (10, 2) were not marked again, so the sweep removes them. get(0,
            // 0, 0) reads the whole table.
            Assert.Equal(new[] { one.compteur }, get(0, 0, 0).Select(l => l.compteur));

            create(12, 3);
            create(13, 3);
            // Delete mode 2 removes media 12 from database 3 only.
            delete(12, 2, 3);
            Assert.Equal(new[] { 13 }, get(0, 0, 0).Where(l => l.dataBaseId == 3).Select(l => l.mediaId));
            // Mode 3 removes every link of database 3.
            delete(0, 3, 3);
            // Mode 0 removes one link by its key, which leaves the table empty.
            delete(one.compteur, 0, 0);
            Assert.Empty(get(0, 0, 0));
        }

        [Fact]
        public void emergency_times_one_row_per_record_duplicates_removed()
        {
            var e = new EmergencyTimes { databaseID = 20, recordID = 1, dtStart = T0, dtEnd = T0.AddHours(2), Param1 = "fire" };
            // The first save inserts the row and writes its key into e.compteur.
            db.TVTEmergencyTimesUpdateSQL(e);
            int id = e.compteur;
            Assert.True(id > 0);
            db.TVTEmergencyTimesUpdateSQL(new EmergencyTimes { databaseID = 20, recordID = 2, dtStart = T0, dtEnd = T0 });
            // A raw INSERT adds a second row for database 20, record 1, outside the data layer, so
            // the table now holds a duplicate.
            SqlRun.Scalar(sql, "INSERT INTO EmergencyTimes (databaseID, recordID, dtStart, dtEnd) VALUES (20, 1, '2020-01-01', '2020-01-01')");

            var again = new EmergencyTimes { databaseID = 20, recordID = 1, dtStart = T0.AddDays(1), dtEnd = T0.AddDays(2), Param2 = "drill" };
            // Saving the same database and record again updates the first row, keeping its key.
            // The list below shows record 1 only once, so the duplicate row is gone.
            db.TVTEmergencyTimesUpdateSQL(again);
            Assert.Equal(id, again.compteur);
            List<EmergencyTimes> l = db.getEmergencyTimesListSQL(20);
            Assert.Equal(new[] { 1, 2 }, l.Select(x => x.recordID).OrderBy(i => i));
            EmergencyTimes r = l.Single(x => x.recordID == 1);
            // The update writes every field from the new object. Param1 set by the first save is
            // not kept, and it reads back as an empty string.
            Assert.Equal(new object[] { id, T0.AddDays(1), T0.AddDays(2), "", "drill" }, new object[] { r.compteur, r.dtStart, r.dtEnd, r.Param1, r.Param2 });

            // Delete matches on databaseID and recordID, not on the key.
            db.TVTEmergencyTimesDeleteSQL(new EmergencyTimes { databaseID = 20, recordID = 1 });
            Assert.Equal(new[] { 2 }, db.getEmergencyTimesListSQL(20).Select(x => x.recordID));
            Assert.Empty(db.getEmergencyTimesListSQL(21));
        }

        [Fact]
        public void keywords_of_databases_and_validations_of_records()
        {
            db.masterDBKeywordsInsertSQL(new masterDBKeywords { databaseID = 3, dbKeyword = "news" });
            db.masterDBKeywordsInsertSQL(new masterDBKeywords { databaseID = 3, dbKeyword = "sport" });
            db.masterDBKeywordsInsertSQL(new masterDBKeywords { databaseID = 4, dbKeyword = "news" });
            db.masterDBKeywordsInsertSQL(new masterDBKeywords { databaseID = 5, dbKeyword = "" });   // no keyword: not stored
            // The lookup is by keyword and returns every database that has it.
            Assert.Equal(new[] { 3, 4 }, db.getmasterDBKeywordsSQL("news").Select(k => k.databaseID).OrderBy(i => i));
            // Searching for an empty keyword returns nothing.
            Assert.Empty(db.getmasterDBKeywordsSQL(""));
            db.masterDBKeywordsDeleteSQL(3);   // every keyword of database 3
            Assert.Equal(new[] { 4 }, db.getmasterDBKeywordsSQL("news").Select(k => k.databaseID));
            Assert.Empty(db.getmasterDBKeywordsSQL("sport"));

            db.databaseValidationInsertSQL(new databaseValidation { databaseId = 30, databaseLevelId = 2, recordId = 7, type = 1, databaseName = "menu", Param1 = "a" });
            db.databaseValidationInsertSQL(new databaseValidation { databaseId = 30, databaseLevelId = 2, recordId = 8, type = 1 });
            db.databaseValidationInsertSQL(new databaseValidation { databaseId = 31, databaseLevelId = 9, recordId = 7, type = 1 });
            // Arguments are database id, record id and mode. Mode 2 matches on database and
            // record.
            databaseValidation v = Assert.Single(db.getDatabaseValidationSQL(30, 7, 2));
            Assert.Equal(new object[] { 2, 1, "menu", "a" }, new object[] { v.databaseLevelId, v.type, v.databaseName, v.Param1 });
            // The insert stamps dt with the current time.
            Assert.True(v.dt > DateTime.Now.AddMinutes(-5));
            v.type = 2;
            v.Param1 = "approved";
            v.databaseName = "not saved by the update";
            db.databaseValidationUpdateSQL(v);
            // Mode 1 reads one validation by its own id.
            databaseValidation u = Assert.Single(db.getDatabaseValidationSQL(v.id, 0, 1));
            // The update wrote type and Param1, and databaseName kept its inserted value.
            Assert.Equal(new object[] { 2, "approved", "menu" }, new object[] { u.type, u.Param1, u.databaseName });

            db.databaseValidationDeleteSQL(30, 7, 1);   // by database and record
            db.databaseValidationDeleteSQL(9, 0, 2);    // by level
            // Mode 0 reads every validation. After both deletes, only database 30's record 8 is
            // left.
            Assert.Equal(new[] { 8 }, db.getDatabaseValidationSQL(0, 0, 0).Select(x => x.recordId));
        }

        [Fact]
        public void sequences_next_current_set_and_created_on_first_use()
        {
            // the upgrade seeds TicketID at 1000; next hands out the current value and moves on
            Assert.Equal(1000, db.GetCurrentSequenceValue("TicketID"));
            Assert.Equal(1000, db.GetNextSequenceValue("TicketID"));
            Assert.Equal(1001, db.GetNextSequenceValue("TicketID"));
            // Current shows the value the next call will hand out: after handing out 1000 and
            // 1001, it is 1002.
            Assert.Equal(1002, db.GetCurrentSequenceValue("TicketID"));

            // Reading a sequence that does not exist gives 0.
            Assert.Equal(0, db.GetCurrentSequenceValue("Orders"));
            Assert.Equal(1000, db.GetNextSequenceValue("Orders"));   // created at 1001, 1000 handed out
            Assert.Equal(1001, db.GetCurrentSequenceValue("Orders"));

            // After the set, the next call hands out exactly 50.
            Assert.True(db.SetSequenceValue("Orders", 50));
            Assert.Equal(50, db.GetNextSequenceValue("Orders"));
            Assert.True(db.SetSequenceValue("Invoices", 7));          // set creates a missing one
            Assert.Equal(7, db.GetCurrentSequenceValue("Invoices"));
            // Next and set on Orders left one row, so set updates an existing sequence instead of
            // adding another.
            Assert.Equal(1, Convert.ToInt32(SqlRun.Scalar(sql, "SELECT COUNT(*) FROM Sequences WHERE SequenceName='Orders'")));
        }

        [Fact]
        public void unique_ids_are_six_digits_and_never_repeat()
        {
            var made = new List<int>();
            // Five ids, one for each argument from 40 to 44.
            for (int i = 0; i < 5; i++) made.Add(db.createUniqueIDSQL(40 + i));
            Assert.All(made, id => Assert.InRange(id, 100000, 999999));
            Assert.Equal(5, made.Distinct().Count());
            List<int> stored = db.getUniqueIdsSQL();
            // Every id handed out is also stored, and the stored list may hold ids from other
            // calls too.
            Assert.Subset(new HashSet<int>(stored), new HashSet<int>(made));
            // The stored ids hold no duplicates.
            Assert.Equal(stored.Count, stored.Distinct().Count());
        }
    }
}
