/*
 * Tests, on SQL Server, the room events, the events with their recurring occurrences, and the room
 * statistics. One database is shared by the whole class, so each test works on its own room and
 * event ids and never sees another test's rows. Every get method takes a key and a mode that picks
 * the column to match. The assertions show that the same mode number can match different columns
 * for reading and for deleting. All times are offsets from the fixed Day.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuaviZo.sources;
using Xunit;

namespace TVTools.Tests
{
    /// <summary>
    /// Room events, TVTools events and their recurring occurrences, room statistics on SQL Server
    /// (typeDB 2): SQL-only methods of the data layer.
    /// </summary>
    public class SqlRoomEventsTests : IClassFixture<SqlDatabase>
    {
        readonly TVToolsLocalDatabase db;
        public SqlRoomEventsTests(SqlDatabase sql) { db = sql.Db; }

        /// <summary>
        /// The base for every start and end time in this class; events are placed by adding hours
        /// or days to it.
        /// </summary>
        static readonly DateTime Day = new DateTime(2024, 3, 10);

        [Fact]
        public void room_events_added_read_by_id_room_event_or_booking_then_updated_and_deleted()
        {
            var e = new TVTRoomEventBDD { bookingId = 500, siteId = 501, roomId = 502, eventId = "ev-a", status = 1, author = "ann", authorId = 3,
                StartDate = Day.AddHours(9), EndDate = Day.AddHours(10), CreatedDate = Day, lastModifiedDate = Day.AddHours(1), lastModifiedBy = "bob", lastModifiedId = 4,
                siteName = "HQ", roomName = "Blue", Param1 = "a", Param5 = "e" };
            // The add fills compteur. db.error is given as the assertion message, so a failure
            // shows the server's error.
            db.TVTRoomEventAddSQL(e);
            Assert.True(e.compteur > 0, db.error);
            db.TVTRoomEventAddSQL(new TVTRoomEventBDD { bookingId = 500, roomId = 503, eventId = "ev-b" });

            // Read modes as the assertions show them: 0 by compteur, 1 by roomId, 2 by eventId, 3
            // by bookingId. Both events share booking 500, so mode 3 returns two rows.
            TVTRoomEventBDD r = db.getTVTRoomEventsSQL(e.compteur, "", 0).Single();
            Assert.Equal(new object[] { 500, 501, 502, "ev-a", 1, "ann", 3, Day.AddHours(9), Day.AddHours(10), Day, Day.AddHours(1), "bob", 4, "HQ", "Blue", "a", "e" },
                new object[] { r.bookingId, r.siteId, r.roomId, r.eventId, r.status, r.author, r.authorId, r.StartDate, r.EndDate, r.CreatedDate, r.lastModifiedDate, r.lastModifiedBy, r.lastModifiedId, r.siteName, r.roomName, r.Param1, r.Param5 });
            Assert.Equal(new[] { e.compteur }, db.getTVTRoomEventsSQL(502, "", 1).Select(x => x.compteur));
            Assert.Equal(new[] { "ev-b" }, db.getTVTRoomEventsSQL(0, "ev-b", 2).Select(x => x.eventId));
            Assert.Equal(2, db.getTVTRoomEventsSQL(500, "", 3).Count);

            // updateOrCreate: a known eventId updates that row, an unknown one adds a row
            db.updateOrCreateTVTRoomEventsSQL(new TVTRoomEventBDD { eventId = "ev-a", status = 2, author = "cy", roomId = 999, StartDate = Day, EndDate = Day });
            db.updateOrCreateTVTRoomEventsSQL(new TVTRoomEventBDD { eventId = "ev-c", bookingId = 500, roomId = 504 });
            r = db.getTVTRoomEventsSQL(e.compteur, "", 0).Single();
            Assert.Equal(new object[] { 2, "cy", 502, "Blue" }, new object[] { r.status, r.author, r.roomId, r.roomName });   // room and names kept
            Assert.Equal(3, db.getTVTRoomEventsSQL(500, "", 3).Count);

            // Delete modes differ from read modes. 2 deletes by eventId and 0 by compteur, but 1
            // deletes by bookingId, which clears what is left of booking 500.
            db.TVTRoomEventDeleteSQL(0, "ev-b", 2);
            Assert.Empty(db.getTVTRoomEventsSQL(0, "ev-b", 2));
            db.TVTRoomEventDeleteSQL(e.compteur, "", 0);
            Assert.Empty(db.getTVTRoomEventsSQL(e.compteur, "", 0));
            db.TVTRoomEventDeleteSQL(500, "", 1);
            Assert.Empty(db.getTVTRoomEventsSQL(500, "", 3));
        }

        /// <summary>
        /// The building is derived from the room by integer division, so rooms 5301 and 5302 both
        /// get batId 530. The helper returns the object that the add returns.
        /// </summary>
        TVTRoomTVToolsEventBDD Ev(int room, int sol, int startH, int endH, string id)
        {
            return db.TVTRoomTVToolsEventAddSQL(new TVTRoomTVToolsEventBDD { roomId = room, batId = room / 10, solId = sol, eventId = id,
                StartDate = Day.AddHours(startH), EndDate = Day.AddHours(endH) });
        }

        [Fact]
        public void tvtools_event_added_updated_and_read_by_id_room_event_and_booking()
        {
            // Nearly every column is set. attachment2 is left out and reads back as an empty
            // string.
            var e = new TVTRoomTVToolsEventBDD { roomId = 510, eventId = "AAMk-77", status = 1, author = "ann", authorMail = "a@x", authorId = 2,
                StartDate = Day.AddHours(9), EndDate = Day.AddHours(10), lastModifiedDate = Day, lastModifiedBy = "bob", lastModifiedId = 3,
                title = "Review", description = "long", participants = "p", attachment1 = "f1", attachment3 = "f3", colorID = "red", categories = "c",
                location = "L", alterName = "alt", recurrenceType = 1, recurrence = "R", exception = "X", recurringEventId = 8, placeN = "n", placeT = "t",
                linked = 1, synchro = 2, confCode = 3, confirmed = 1, batId = 51, solId = 520, doNotShow = 1, anonymous = 1, consentName = "ok",
                myRecurBooking = new recurBooking { recurrenceType = 2, weeklyEvery = 1 } };
            // The two seconds of slack allow for the clock between the test and the server when
            // CreatedDate is set during the add.
            DateTime before = DateTime.UtcNow.AddSeconds(-2);
            // The add returns the same instance it was given, with compteur filled in.
            Assert.Same(e, db.TVTRoomTVToolsEventAddSQL(e));
            Assert.True(e.compteur > 0, db.error);
            Ev(511, 521, 9, 10, "78");

            TVTRoomTVToolsEventBDD r = db.getTVTRoomTVToolsEventsSQL(e.compteur, "", 0, Day).Single();
            Assert.Equal(new object[] { 510, "AAMk-77", 1, "ann", "a@x", 2, Day.AddHours(9), Day.AddHours(10), Day, "bob", 3, "Review", "long", "p", "f1", "", "f3", "red", "c", "L", "alt", 1, "R", "X", 8, "n", "t", 1, 2, 3, 1, 51, 520, 1, 1 },
                new object[] { r.roomId, r.eventId, r.status, r.author, r.authorMail, r.authorId, r.StartDate, r.EndDate, r.lastModifiedDate, r.lastModifiedBy, r.lastModifiedId,
                    r.title, r.description, r.participants, r.attachment1, r.attachment2, r.attachment3, r.colorID, r.categories, r.location, r.alterName, r.recurrenceType,
                    r.recurrence, r.exception, r.recurringEventId, r.placeN, r.placeT, r.linked, r.synchro, r.confCode, r.confirmed, r.batId, r.solId, r.doNotShow, r.anonymous });
            Assert.True(r.CreatedDate > before);
            r.putArgument();                                                   // recurrence and consent packed in Param1
            Assert.Equal(new object[] { 2, 1, "ok" }, new object[] { r.myRecurBooking.recurrenceType, r.myRecurBooking.weeklyEvery, r.consentName });

            // Modes 1 by room and 2 by eventId; modes 3 and 4 both match the solId 520.
            Assert.Equal(new[] { e.compteur }, db.getTVTRoomTVToolsEventsSQL(510, "", 1, Day).Select(x => x.compteur));
            Assert.Equal(new[] { 511 }, db.getTVTRoomTVToolsEventsSQL(0, "78", 2, Day).Select(x => x.roomId));
            Assert.Equal(new[] { e.compteur }, db.getTVTRoomTVToolsEventsSQL(520, "", 3, Day).Select(x => x.compteur));   // by booking configuration
            Assert.Equal(new[] { e.compteur }, db.getTVTRoomTVToolsEventsSQL(520, "", 4, Day).Select(x => x.compteur));

            // The update takes the new title, solId, end time and eventId, and stores a null
            // description as "". The roomId 999 is ignored, and CreatedDate keeps its first value.
            r.title = "Retro";
            r.roomId = 999;
            r.solId = 521;
            r.EndDate = Day.AddHours(11);
            r.eventId = "AAMk-79";                                             // calendar ids are text
            r.description = null;                                             // stored as empty
            r.Param3 = null;
            db.TVTRoomTVToolsEventUpdateSQL(r);
            TVTRoomTVToolsEventBDD u = db.getTVTRoomTVToolsEventsSQL(e.compteur, "", 0, Day).Single();
            Assert.Equal(new object[] { "Retro", 510, 521, Day.AddHours(11), "AAMk-79", "", r.CreatedDate }, new object[] { u.title, u.roomId, u.solId, u.EndDate, u.eventId, u.description, u.CreatedDate });   // the room and the creation time are kept
        }

        /// <summary>
        /// Mode 5 selects by building and mode 6 by room, over a window starting at Day plus fromH
        /// that lasts the given number of days. With 0 days the window is a single instant, at noon
        /// in the last case.
        /// </summary>
        [Theory]
        [InlineData(5, 530, 0, 1, new[] { "1", "2", "3", "4" })]    // a building's bookings overlapping the day
        [InlineData(6, 5301, 0, 1, new[] { "1", "2" })]             // one room's bookings overlapping the day
        [InlineData(6, 5301, 12, 0, new[] { "2" })]                 // an empty window: bookings spanning the instant
        public void tvtools_events_in_a_window(int mode, int id, int fromH, int days, string[] expected)
        {
            // Six events in building 530 around the day's edges. An end equal to the window's
            // start, or a start equal to its end, does not count as overlapping.
            Ev(5301, 1, 9, 10, "1");           // inside the day
            Ev(5301, 1, -1, 13, "2");          // starts before, ends inside
            Ev(5302, 1, 23, 25, "3");          // starts inside, ends after
            Ev(5302, 1, -2, 26, "4");          // covers the day
            Ev(5302, 1, -3, 0, "5");           // ends exactly at the start: outside
            Ev(5302, 1, 24, 25, "6");          // starts exactly at the end: outside
            var l = db.getTVTRoomTVToolsEventsSQL(id, "", mode, Day.AddHours(fromH), days);
            // Only building 530 rows starting before Day plus 5 are compared. The cleanup then
            // deletes every building 530 event in a three-day window from the day before, so the
            // next case adds the same six events onto an empty building.
            Assert.Equal(expected, l.Where(x => x.StartDate < Day.AddDays(5) && x.batId == 530).Select(x => x.eventId).OrderBy(x => x));
            foreach (var x in db.getTVTRoomTVToolsEventsSQL(530, "", 5, Day.AddDays(-1), 3)) db.TVTRoomTVToolsEventDeleteSQL(x.compteur, "", 0);
        }

        [Fact]
        public void tvtools_events_deleted_by_id_event_or_booking()
        {
            // Deleting by compteur (mode 0) and by eventId (mode 2) leaves only "92". Mode 1
            // deletes by solId, so 541 removes that last event as well.
            var a = Ev(540, 541, 9, 10, "91");
            Ev(540, 541, 11, 12, "92");
            Ev(540, 542, 13, 14, "93");
            db.TVTRoomTVToolsEventDeleteSQL(a.compteur, "", 0);
            db.TVTRoomTVToolsEventDeleteSQL(0, "93", 2);
            Assert.Equal(new[] { "92" }, db.getTVTRoomTVToolsEventsSQL(540, "", 1, Day).Select(x => x.eventId));
            db.TVTRoomTVToolsEventDeleteSQL(541, "", 1);                        // by booking configuration
            Assert.Empty(db.getTVTRoomTVToolsEventsSQL(540, "", 1, Day));
        }

        [Fact]
        public void recurring_occurrences_added_read_and_deleted()
        {
            // Three daily occurrences of event 60 in room 550, plus one occurrence of event 61 in
            // room 551 that the deletes below must leave alone.
            var occ = new List<TVTRoomTVToolsEventRecurBDD>();
            for (int d = 0; d < 3; d++)
                occ.Add(new TVTRoomTVToolsEventRecurBDD { solId = 1, batId = 2, roomId = 550, eventId = 60, StartDate = Day.AddDays(d).AddHours(9), EndDate = Day.AddDays(d).AddHours(10) });
            occ.Add(new TVTRoomTVToolsEventRecurBDD { roomId = 551, eventId = 61, StartDate = Day.AddHours(9) });
            db.TVTRoomTVToolsEventRecurAddSQL(occ);
            db.TVTRoomTVToolsEventRecurAddSQL(null);                             // nothing to add

            // Read modes as the assertions show them: 1 by room, 0 by compteur, 2 by eventId, 4 by
            // room with a start window, 5 by eventId on a date. The window from day 1 lasting 2
            // days holds the occurrences of days 1 and 2.
            List<TVTRoomTVToolsEventRecurBDD> l = db.getTVTRoomTVToolsEventsRecurSQL(550, 1, Day);
            Assert.Equal(3, l.Count);
            TVTRoomTVToolsEventRecurBDD f = l.OrderBy(x => x.StartDate).First();
            Assert.Equal(new object[] { 1, 2, 550, 60, Day.AddHours(9), Day.AddHours(10) }, new object[] { f.solId, f.batId, f.roomId, f.eventId, f.StartDate, f.EndDate });
            Assert.Equal(f.StartDate, db.getTVTRoomTVToolsEventsRecurSQL(f.compteur, 0, Day).Single().StartDate);
            Assert.Equal(3, db.getTVTRoomTVToolsEventsRecurSQL(60, 2, Day).Count);
            Assert.Equal(2, db.getTVTRoomTVToolsEventsRecurSQL(550, 4, Day.AddDays(1), 2).Count);   // starting in [day 1, day 3]
            Assert.Single(db.getTVTRoomTVToolsEventsRecurSQL(60, 5, Day.AddDays(2)));

            // Mode 0 deletes one occurrence by compteur. Mode 1 deletes every occurrence of event
            // 60, leaving only room 551's occurrence.
            db.TVTRoomTVToolsEventRecurDeleteSQL(f.compteur, 0);
            Assert.Equal(2, db.getTVTRoomTVToolsEventsRecurSQL(60, 2, Day).Count);
            db.TVTRoomTVToolsEventRecurDeleteSQL(60, 1);                          // all occurrences of the event
            Assert.Empty(db.getTVTRoomTVToolsEventsRecurSQL(550, 1, Day));
            Assert.Single(db.getTVTRoomTVToolsEventsRecurSQL(551, 1, Day));
        }

        [Fact]
        public void room_statistics_saved_read_and_cleared()
        {
            // The save returns true and fills id when it adds rows. When it is passed only an
            // existing row, it updates that row and returns false.
            var s = new RoomStat { roomID = 560, startDate = Day.AddHours(9), endDate = Day.AddHours(10), hdeb = 9, hfin = 10, jour = 0, jourM = 10,
                title = "t", author = "a", authorId = 1, batId = 2, solId = 3, eventId = "e1" };
            Assert.True(db.RoomStatsUpdateSQL(new List<RoomStat> { s, new RoomStat { roomID = 560, startDate = Day.AddDays(2), endDate = Day.AddDays(2), eventId = "e2" } }), db.error);
            Assert.True(s.id > 0);
            s.title = "t2";
            s.hfin = 11;
            Assert.False(db.RoomStatsUpdateSQL(new List<RoomStat> { s }));      // false: nothing added
            db.RoomStatsUpdateSQL(new List<RoomStat> { new RoomStat { roomID = 561, startDate = Day, endDate = Day, eventId = "e3" } });

            RoomStat r = db.getRoomStatAllSQL("e1").Single();
            Assert.Equal(new object[] { s.id, 560, Day.AddHours(9), Day.AddHours(10), 9, 11, 0, 10, "t2", "a", 1, 2, 3, "e1" },
                new object[] { r.id, r.roomID, r.startDate, r.endDate, r.hdeb, r.hfin, r.jour, r.jourM, r.title, r.author, r.authorId, r.batId, r.solId, r.eventId });
            // The reads select by room and by start date. Day to Day plus 1 finds only e1, and Day
            // to Day plus 3 also finds e2, which starts on day 2.
            Assert.Equal(new[] { "e1" }, db.getRoomStatSQL(560, Day, Day.AddDays(1)).Select(x => x.eventId));
            Assert.Equal(2, db.getRoomStatSQL(560, Day, Day.AddDays(3)).Count);

            // Deleting by room leaves room 561's e3 in place, so the table is not empty until
            // RoomStatClearSQL clears it.
            db.RoomStatDeleteSQL(560);                                              // by room
            Assert.Empty(db.getRoomStatSQL(560, Day, Day.AddDays(3)));
            Assert.NotEmpty(db.getRoomStatAllSQL());
            db.RoomStatClearSQL();
            Assert.Empty(db.getRoomStatAllSQL());
        }
    }
}
