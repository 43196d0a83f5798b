/*
 * Exercises the SQL Server side of the EveryWhere layer: device states, pending commands, PPC
 * commands, master versions, media statistics, broadcast statistics, map items, media lists and
 * Besat data. All tests share one EveryWhereSqlDatabase through IClassFixture, so the tests that
 * count device states start by calling DeleteAllDeviceStatesSQL, and the others mostly use ids and
 * keys of their own. State is the one helper that writes a device state, always under company 3
 * with the download state fixed at 50%. Most calls report failures through a ref err string that
 * each test checks at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using everyWhereDatabase;
using QuaviZo.sources;
using Xunit;

namespace TVTools.Tests
{
    /// <summary>The EveryWhere layer's device states, commands, statistics, maps, media and Besat data on SQL Server (typeDB 2).</summary>
    public class EveryWhereSqlDataTests : IClassFixture<EveryWhereSqlDatabase>
    {
        /// <summary>
        /// Fixture created once for the whole class; evw is its layer object.
        /// </summary>
        readonly EveryWhereSqlDatabase db;
        readonly TVToolsEveryWhereDatabase evw;

        public EveryWhereSqlDataTests(EveryWhereSqlDatabase db)
        {
            this.db = db;
            evw = db.Evw;
        }

        /// <summary>
        /// pending null means no pending command; start keeps DateTime's default unless given, and
        /// only mode 1 is shown keeping the start passed in.
        /// </summary>
        void State(int id, int type, int room, int level, string pending = null, string current = "playing", int mode = 0, DateTime start = default(DateTime))
        {
            var s = new DeviceState { DeviceId = id, CompanyId = 3, CurrentState = current, DownloadState = "50%", StartTime = start };
            s.Extra = new ExtraDeviceState { DeviceType = type, RoomId = room, scheduleLevel = level, PendingCommand = pending };
            evw.UpdateDeviceStateSQL(s, mode);
        }

        [Fact]
        public void device_states_stored_counted_and_deleted()
        {
            // Empties the state table first, since the fixture is shared with the other tests.
            evw.DeleteAllDeviceStatesSQL();
            State(11, 2, 1, 7);
            State(12, 4, 1, 7);
            State(13, 2, 1, 8);
            // Device 11 gets a second state that replaces the first rather than adding a row, as
            // the lists below still hold three ids; the start one hour back is what delay
            // measures.
            State(11, 2, 1, 7, null, "stopped", 1, DateTime.UtcNow.AddHours(-1)); // merged; mode 1 keeps the start given
            PlayerPCState one = evw.GetOneDeviceStateSQL(11);
            Assert.Equal(new[] { "stopped", "50%" }, new[] { one.state, one.stateD });
            // delay is in seconds since the start: one hour is 3600, and the range allows for
            // clock drift and run time.
            Assert.InRange(one.delay, 3590, 3700);
            // Under mode 0 the stored start is close to now, so device 12 reports a delay under a
            // minute.
            Assert.InRange(evw.GetOneDeviceStateSQL(12).delay, 0, 60);
            Assert.Equal("", evw.GetOneDeviceStateSQL(99).state); // unknown: an empty state
            // The full read returns the whole DeviceState with its Extra, and null for an unknown
            // id, where GetOneDeviceStateSQL returns an empty state.
            DeviceState full = evw.GetOneDeviceStateFullSQL(12);
            Assert.Equal(new[] { 3, 4 }, new[] { full.CompanyId, full.Extra.DeviceType });
            Assert.Null(evw.GetOneDeviceStateFullSQL(99));
            // The ids are sorted before comparing, so only which devices are listed is checked,
            // not their order.
            Assert.Equal(new[] { 11, 12, 13 }, evw.GetAllDeviceStateFullSQL().ConvertAll(s => s.DeviceId).OrderBy(i => i));
            Assert.Equal(new[] { 11, 12, 13 }, evw.GetAllDeviceStatesSQL().ConvertAll(s => s.id).OrderBy(i => i));
            Assert.Equal("stopped", evw.GetAllDeviceStatesDicSQL()[11].state);
            // Level 7 is held by 11 and 12; type 2 by 11 and 13.
            Assert.Equal(2, evw.CountDevicesByScheduleLevelSQL(7));
            Assert.Equal(2, evw.CountDevicesOfTypeSQL(2));

            // Deleting device 12 drops the level 7 count from 2 to 1.
            evw.DeleteDeviceStateSQL(12);
            Assert.Equal(1, evw.CountDevicesByScheduleLevelSQL(7));
            // cleanDatabaseSQL leaves no device state behind.
            evw.cleanDatabaseSQL();
            Assert.Empty(evw.GetAllDeviceStatesSQL());
        }

        // All devices take the status given; a level's devices take 1, the others keep theirs.
        [Fact]
        public void notification_status_for_all_and_per_level()
        {
            // Device 21 is at level 5, device 22 at level 6.
            evw.DeleteAllDeviceStatesSQL();
            State(21, 2, 1, 5);
            State(22, 2, 1, 6);
            evw.UpdateAllDevicesNotificationStatusSQL(3);
            Assert.Equal(3, evw.GetOneDeviceStateFullSQL(21).Extra.NotificationStatus);
            // After the per-level call, 21 still shows the 3 set for all, and 22 still reports
            // level 6, so only the status changes.
            evw.UpdateNotificationStatusForLevelSQL(6);
            Assert.Equal(3, evw.GetOneDeviceStateFullSQL(21).Extra.NotificationStatus);
            Assert.Equal(1, evw.GetOneDeviceStateFullSQL(22).Extra.NotificationStatus);
            Assert.Equal(6, evw.GetOneDeviceStateFullSQL(22).Extra.scheduleLevel);
        }

        // A pending command goes to the players (not the PCs, type 1) of the room, or of all rooms, that have none yet.
        [Fact]
        public void pending_commands_per_room_and_for_all()
        {
            // 31 and 32 are players in room 5, 32 already holding a command; 33 is a PC in room 5
            // and 34 a player in room 6.
            evw.DeleteAllDeviceStatesSQL();
            State(31, 2, 5, 0);
            State(32, 2, 5, 0, "old");
            State(33, 1, 5, 0);
            State(34, 4, 6, 0);
            evw.UpdatePendingCommandForRoomSQL(5, "reboot");
            Func<int, string> pending = id => evw.GetOneDeviceStateFullSQL(id).Extra.PendingCommand;
            // Only 31 takes the room command: 32 keeps old, 33 is skipped as a PC and 34 is in
            // another room.
            Assert.Equal(new[] { "reboot", "old", null, null }, new[] { pending(31), pending(32), pending(33), pending(34) });
            evw.UpdatePendingCommandForAllDevicesSQL("update");
            // The all-devices call reaches 34 alone under the same rules, since 31 now holds
            // reboot, and stamps its CommandTime with the current UTC time.
            Assert.Equal(new[] { "reboot", "old", null, "update" }, new[] { pending(31), pending(32), pending(33), pending(34) });
            Assert.True(evw.GetOneDeviceStateFullSQL(34).Extra.CommandTime > DateTime.UtcNow.AddMinutes(-1));
        }

        [Fact]
        public void ppc_commands_and_E6_master_versions_then_E2_delete_tables()
        {
            // The PPC command is saved, changed and saved again under the same PPCID, so the
            // second call updates the row.
            var ppc = new PPCCommand { PPCID = 7 };
            ppc.Extra.DeviceIds.Add(31);
            ppc.Extra.DeviceStates.Add(1);
            ppc.Extra.DeviceMessages.Add("sent");
            evw.InsertOrUpdatePPCCommand(ppc);
            ppc.EndFlag = 1;
            ppc.Extra.DeviceMessages[0] = "done";
            evw.InsertOrUpdatePPCCommand(ppc);
            PPCCommand back = evw.GetPPCCommand(7);
            // The read-back holds the second version: end flag 1, message done, and still a single
            // device.
            Assert.Equal(new object[] { 1, 31, "done" }, new object[] { back.EndFlag, back.Extra.DeviceIds.Single(), back.Extra.DeviceMessages.Single() });
            Assert.Null(evw.GetPPCCommand(8));
            evw.DeletePPCCommand(7);
            Assert.Null(evw.GetPPCCommand(7));

            // Versions are keyed by the first argument; the second call for key 1 replaces count
            // 10 and cur 3 with 11 and 4.
            evw.InsertOrUpdateMasterDBVersion(1, 10, 3);
            evw.InsertOrUpdateMasterDBVersion(2, 5, 5);
            evw.InsertOrUpdateMasterDBVersion(1, 11, 4);
            Assert.Equal(new[] { 11, 4 }, new[] { evw.GetMasterDBVersion(1).count, evw.GetMasterDBVersion(1).cur });
            // An unknown key gives null, and GetMasterDBVersionAll is indexed by the key.
            Assert.Null(evw.GetMasterDBVersion(9));
            Assert.Equal(5, evw.GetMasterDBVersionAll()[2].cur);

            // deletePlayerPCTableSQL empties the states, the versions and the PPC commands
            State(41, 2, 1, 1);
            // PPC 7 is saved again so that the table delete below has a command to remove.
            evw.InsertOrUpdatePPCCommand(ppc);
            string err = "";
            evw.deletePlayerPCTableSQL(ref err);
            Assert.Equal("", err);
            Assert.Empty(evw.GetAllDeviceStatesSQL());
            Assert.Empty(evw.GetMasterDBVersionAll());
            Assert.Null(evw.GetPPCCommand(7));
        }

        [Fact]
        public void statistics_of_the_media_databases()
        {
            string err = "";
            // insertStatsMDBSQL returns the new row id, the key for every read, update and delete
            // below.
            int m = evw.insertStatsMDBSQL(new statsMDB { mdbId = 4, mdbName = "films", mdbRecordId = 9, Title = "t1" }, ref err);
            statsMDB s = evw.getStatsMDBSQL(m, ref err)[0];
            Assert.Equal(new object[] { 4, "films", 9, "t1" }, new object[] { s.mdbId, s.mdbName, s.mdbRecordId, s.Title });
            // lastModified is compared with local time and must fall within the last minute.
            Assert.True(s.lastModified > DateTime.Now.AddMinutes(-1));
            s.Title = "t2";
            Assert.True(evw.updateStatsMDBSQL(s, ref err));
            Assert.Equal("t2", evw.getStatsMDBSQL(m, ref err)[0].Title);

            // Two sub rows for the same statistic; deleteStatsMDBSubSQL removes both by the parent
            // id, and the parent row is deleted last.
            evw.insertStatsMDBSubSQL(new statsMDBSub { statsMDBId = m, idComputer = 31, version = 2 }, ref err);
            evw.insertStatsMDBSubSQL(new statsMDBSub { statsMDBId = m, idComputer = 32, version = 2 }, ref err);
            Assert.Equal(new[] { 31, 32 }, evw.getStatsMDBSubSQL(m, ref err).ConvertAll(x => x.idComputer).ToArray());
            Assert.True(evw.deleteStatsMDBSubSQL(m, ref err));
            Assert.Empty(evw.getStatsMDBSubSQL(m, ref err));
            Assert.True(evw.deleteStatsMDBSQL(m, ref err));
            Assert.Empty(evw.getStatsMDBSQL(m, ref err));
            Assert.Equal("", err);
        }

        // Types 0-3 of getStatsDiffsSQL (by day, with diffId, distinct pairs, mdbType 0 only); the clean-up drops rows
        // older than 94 days, deleteStatsDiffsSQL the rows of mdbType 0.
        [Fact]
        public void broadcast_statistics_filtered_and_cleaned()
        {
            string err = "";
            // from reaches 200 days back, so the 100-day-old row is in range until the clean-up.
            DateTime now = DateTime.Now, from = now.Date.AddDays(-200), to = now.Date;
            // Rows are inserted as (diffId, mdb, mdbType, date): (1,5,0,now), (2,5,1,now),
            // (1,5,0,100 days back) and (1,6,0,now); the first insert must return a positive id.
            Assert.True(evw.insertStatsDiffsSQL(1, 5, 0, now, ref err) > 0);
            evw.insertStatsDiffsSQL(2, 5, 1, now, ref err);
            evw.insertStatsDiffsSQL(1, 5, 0, now.AddDays(-100), ref err);
            evw.insertStatsDiffsSQL(1, 6, 0, now, ref err);
            // count reorders its arguments, because getStatsDiffsSQL takes mdb, then diffId, then
            // the query type; count(0, 0, 5, from) asks type 0 for mdb 5 with diffId 0.
            Func<int, int, int, DateTime, int> count = (diff, type, mdb, start) => evw.getStatsDiffsSQL(mdb, diff, type, start, to, ref err).Count;
            // Traced: type 0 from 200 days back finds all three mdb 5 rows and from today only the
            // two of today; type 1 and type 3 with diffId 1 each find the two mdb 5 rows of diffId
            // 1, both of mdbType 0.
            Assert.Equal(new[] { 3, 2, 2, 2 }, new[] { count(0, 0, 5, from), count(0, 0, 5, now.Date), count(1, 1, 5, from), count(1, 3, 5, from) });
            Assert.Equal(0, count(0, 0, 5, now.Date.AddHours(10))); // the day compares as midnight
            // Type 2 is asked with mdb 0 and still reports rows of mdb 5 and 6, giving one entry
            // per distinct pair rather than per row.
            Assert.Equal(2, count(0, 2, 0, from)); // (1,5) and (1,6)
            Assert.True(evw.menageStatsDiffsSQL(ref err));
            // After the clean-up only today's diffId 1 row of mdb 5 is left for that query, the
            // 100-day-old one gone.
            Assert.Equal(1, count(1, 1, 5, from));
            Assert.True(evw.deleteStatsDiffsSQL(ref err));
            // For mdb 5 only the diffId 2 row, the one of mdbType 1, survives the delete.
            Assert.Equal(new[] { 2 }, evw.getStatsDiffsSQL(5, 0, 0, from, to, ref err).ConvertAll(x => x.diffId).ToArray());
            Assert.Equal("", err);
            Assert.Empty(evw.getStatsDiffsSQL(5, 0, 9, from, to, ref err)); // no query for another type: the error comes back
            Assert.NotEqual("", err);
        }

        [Fact]
        public void map_items_and_multi_requests()
        {
            string err = "";
            // The first item's id is kept for the update and delete; the second item stays so that
            // an empty search can count two.
            int id = evw.insertMapboxItemSQL(new mapBoxItem { type = 1, param1 = "1 rue A", param2 = "45.7,4.8" }, ref err);
            evw.insertMapboxItemSQL(new mapBoxItem { type = 1, param1 = "2 rue B" }, ref err);
            mapBoxItem m = evw.getMapboxItemSQL("1 rue A", ref err)[0];
            // param3, never set, reads back as an empty string rather than null.
            Assert.Equal(new object[] { id, "45.7,4.8", "" }, new object[] { m.counter, m.param2, m.param3 });
            m.param3 = "x";
            Assert.True(evw.updateMapboxItemSQL(m, ref err));
            Assert.Equal("x", evw.getMapboxItemSQL("1 rue A", ref err)[0].param3);
            // An empty search text returns both items.
            Assert.Equal(2, evw.getMapboxItemSQL("", ref err).Count);
            Assert.True(evw.deleteMapboxItemSQL(id, ref err));
            Assert.Empty(evw.getMapboxItemSQL("1 rue A", ref err));

            // A negative iparam4 is stored and read back unchanged, with the other integer fields.
            int idT = evw.insertMapBoxMTItemSQL(new mapBoxMTItem { type = 2, param1 = "job", authorized = 1, refreshEvery = 30, iparam4 = -1 }, ref err);
            mapBoxMTItem t = evw.getMapBoxMTItemSQL("job", ref err)[0];
            Assert.Equal(new[] { idT, 2, 1, 30, -1 }, new[] { t.counter, t.type, t.authorized, t.refreshEvery, t.iparam4 });
            t.maxCallsPerDay = 100;
            Assert.True(evw.updateMapBoxMTItemSQL(t, ref err));
            // The empty search returns the one item left, which carries the updated cap.
            Assert.Equal(100, evw.getMapBoxMTItemSQL("", ref err)[0].maxCallsPerDay);
            Assert.True(evw.deleteMapBoxMTItemSQL(idT, ref err));
            Assert.Empty(evw.getMapBoxMTItemSQL("", ref err));
            Assert.Equal("", err);
        }

        [Fact]
        public void media_lists_saved_and_old_info_deleted()
        {
            string err = "";
            DateTime d = new DateTime(2024, 3, 4, 5, 6, 7);
            // Only the first media has a file, a start date and a count; the second has just a
            // title.
            int id = evw.insertMediasISQL(new TVToolsResponseMediasIEVW { Title = "b", filename = "b.mp4", startD = d, maxCount = 3 }, ref err);
            evw.insertMediasISQL(new TVToolsResponseMediasIEVW { Title = "a" }, ref err);
            List<TVToolsResponseMediasIEVW> list = evw.getMediasIListSQL(0, ref err);
            // Read with 0, the list gives a before b although b was inserted first.
            Assert.Equal(new[] { "a", "b" }, list.ConvertAll(x => x.Title).ToArray());
            // endD, never set, reads back as null, and startD keeps its full time of day.
            Assert.Equal(new object[] { id, "b.mp4", d, null, 3 }, new object[] { list[1].compteur, list[1].filename, list[1].startD, list[1].endD, list[1].maxCount });
            list[1].param2 = "p2";
            list[1].endD = d.AddDays(1);
            // saveMediasISQL stores the changed param2 and endD, confirmed by a fresh read.
            Assert.True(evw.saveMediasISQL(list[1], ref err));
            TVToolsResponseMediasIEVW back = evw.getMediasIListSQL(0, ref err)[1];
            Assert.Equal(new object[] { "p2", d.AddDays(1) }, new object[] { back.param2, back.endD });

            // One info dated 20 days back and one dated now; the save then renames the newer row
            // through its compteur.
            evw.insertMediasInfoSQL(new TVToolsResponseMediasInfoEVW { Title = "old", startD = DateTime.Now.AddDays(-20) }, ref err);
            int idNew = evw.insertMediasInfoSQL(new TVToolsResponseMediasInfoEVW { Title = "new", startD = DateTime.Now }, ref err);
            Assert.Equal(new[] { "old", "new" }, evw.getMediasInfoListSQL(0, ref err).ConvertAll(x => x.Title).ToArray());
            Assert.True(evw.saveMediasInfoSQL(new TVToolsResponseMediasInfoEVW { compteur = idNew, Title = "new2", startD = DateTime.Now }, ref err));
            evw.deleteMediasInfoSQL(ref err, 1); // older than 15 days
            Assert.Equal(new[] { "new2" }, evw.getMediasInfoListSQL(0, ref err).ConvertAll(x => x.Title).ToArray());
            // Argument 0 removes the remaining row whatever its date.
            evw.deleteMediasInfoSQL(ref err, 0);
            Assert.Empty(evw.getMediasInfoListSQL(0, ref err));
            Assert.Equal("", err);
        }

        [Fact]
        public void besat_infos_logs_and_level_player()
        {
            string err = "";
            int p = 0, r = 0;
            evw.metBesatInfosSQL(0, 1, 3, 7, 4, ref err);
            // Same second and fourth arguments as the call before (1 and 7), so the row is updated
            // and now holds 5 and 6.
            evw.metBesatInfosSQL(0, 1, 5, 7, 6, ref err); // the same pair: updated
            evw.metBesatInfosSQL(0, 2, 9, 0, 1, ref err); // defaults (idSEI 0)
            evw.metBesatInfosSQL(0, 1, 8, 0, 8, ref err);
            // The lookup by 1 and 7 returns the latest values in p and r.
            Assert.True(evw.chercheBesatInfosSQL(0, 1, ref p, 7, ref r, ref err));
            Assert.Equal(new[] { 5, 6 }, new[] { p, r });
            // 8 was passed only as the third and fifth values, so the lookup by 1 and 8 finds
            // nothing.
            Assert.False(evw.chercheBesatInfosSQL(0, 1, ref p, 8, ref r, ref err));
            // The full search for 7 returns one entry per idME in order, the idME 2 row coming
            // back as 9/9; the id list then limits the result to idME 2.
            List<besatResult> full = evw.chercheBesatInfosFullSQL(7, null, ref err);
            Assert.Equal(new[] { "1:5/6", "2:9/9" }, full.ConvertAll(b => b.idME + ":" + b.nbreP + "/" + b.nbreR).ToArray());
            Assert.Equal(new[] { 2 }, evw.chercheBesatInfosFullSQL(7, new List<int> { 2 }, ref err).ConvertAll(b => b.idME).ToArray());

            DateTime d = new DateTime(2024, 5, 6, 7, 8, 9);
            // Logs are stored as (idMediasI, idComputer, start, maxCount); 0 for both filters
            // returns all three, 1 with 0 the two of media 1.
            evw.metBesatLogsSQL(1, 7, d, 2, ref err);
            evw.metBesatLogsSQL(1, 8, d, 3, ref err);
            evw.metBesatLogsSQL(2, 7, d, 4, ref err);
            Assert.Equal(new[] { 3, 2 }, new[] { evw.chercheBesatLogsSQL(0, 0, ref err).Count, evw.chercheBesatLogsSQL(1, 0, ref err).Count });
            TVToolsResponseSubMediasIEVW log = evw.chercheBesatLogsSQL(1, 7, ref err)[0];
            Assert.Equal(new object[] { 1, 7, d, 2 }, new object[] { log.idMediasI, log.idComputer, log.startD, log.maxCount });

            // Two PCs in the fixture's root company, both then put on schedule level 42.
            int a = int.Parse(evw.insertPlayerPCSQL("M1", "lvlA", 1, db.Root, ref err)), b = int.Parse(evw.insertPlayerPCSQL("M2", "lvlB", 1, db.Root, ref err));
            evw.saveComputerScheduleLevelSQL(a, 42, "L42", ref err);
            evw.saveComputerScheduleLevelSQL(b, 42, "L42", ref err);
            string name = "";
            int n = 0;
            // The search returns one PC id at level 42, with its name in name and the number of
            // PCs at that level in n; which PC comes first is not fixed, so the name is checked
            // against the returned id.
            int first = evw.chercheDiffuseurForCurrentScheduleLevelSQL(42, ref name, ref n, ref err);
            Assert.Equal(new object[] { 2, first == a ? "lvlA" : "lvlB" }, new object[] { n, name });
            // A level with no PC returns 0.
            Assert.Equal(0, evw.chercheDiffuseurForCurrentScheduleLevelSQL(43, ref name, ref n, ref err));
            Assert.Equal("", err);
        }
    }
}
