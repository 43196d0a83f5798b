/*
 * Tests booking configurations and their buildings (Batiment), rooms and floors stored on SQL
 * Server (typeDB 2), through the database of the shared SqlDatabase fixture. Each test uses its
 * own company or building number, so rows that other tests in the class leave behind do not show
 * up in its queries. TVTBookingUpdate is the main entry point: it saves the booking, writes new
 * ids back into the booking, buildings and rooms, saves only entries flagged with modifs, and
 * removes the buildings and rooms listed for deletion together with their dependent rows. The get
 * and find methods read the results back, sorted by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuaviZo.sources;
using Xunit;

namespace TVTools.Tests
{
    /// <summary>
    /// Booking configurations and buildings, rooms, floors on SQL Server (typeDB 2) through the
    /// stand-in: the SQL methods the code has (most are SQL-only) and the dispatchers that reach them.
    /// </summary>
    public class SqlBookingRoomsTests : IClassFixture<SqlDatabase>
    {
        /// <summary>
        /// The fixture gives every test in this class the same database object, so rows from
        /// earlier tests stay in place.
        /// </summary>
        readonly TVToolsLocalDatabase db;
        public SqlBookingRoomsTests(SqlDatabase sql) { db = sql.Db; }

        /// <summary>
        /// Saves a new booking for the company; a positive idBElt shows the insert worked, and
        /// db.error explains a failure.
        /// </summary>
        TVTBookingElt NewBooking(int company, params Batiment[] bats)
        {
            var b = new TVTBookingElt { filename = "conf" + company };
            b.Batiments.AddRange(bats);
            db.TVTBookingUpdate(b, company);
            Assert.True(b.idBElt > 0, db.error);
            return b;
        }

        /// <summary>
        /// Builds an unsaved building with named rooms; ids are filled in when a booking update
        /// saves it.
        /// </summary>
        static Batiment Bat(string name, params string[] rooms)
        {
            var bat = new Batiment { name = name };
            foreach (string r in rooms) bat.Rooms.Add(new Room { name = r });
            return bat;
        }

        [Fact]
        public void booking_configuration_added_with_buildings_and_rooms_comes_back()
        {
            var west = new Batiment { name = "West", description = "w", Flags1 = 3, Flags2 = 4, Param3 = "p3", Param5 = "p5" };
            west.Rooms.Add(new Room { name = "W2", capacity = 8, calendarId = "cal", user = "u", password = "pw", type = 1, logo = "lg", mid = 5, order = 2, Param2 = "q", signageName = "sg" });
            west.Rooms.Add(new Room { name = "W1" });
            west.Rooms.Add(new Room { name = "" });                 // a room without a name is not stored
            var b = new TVTBookingElt { filename = "hq", Description = "head office", url = "https://x", user = "u", password = "p",
                TVTKeyID = "k", TVTKeyRoomListG = "g", logo = "l", logoID = 6, Param1 = "p1", Param6 = "p6", mode = 2, mode1 = 1, nbreJours = 7, Flags1 = 3, Flags2 = 8, calendarNum = 9 };
            b.Batiments.Add(west);
            b.Batiments.Add(new Batiment { name = "East" });
            db.TVTBookingUpdate(b, 201);
            var other = new TVTBookingElt { filename = "aa-other", Param6 = null };   // a null Param6 is stored as empty
            db.TVTBookingUpdate(other, 202);
            // Asked by id with company 0, so only that entry comes back.
            Assert.Equal("", Assert.Single(db.getTVTRoomBookingElts(0, other.idBElt)).Param6);

            TVTBookingElt r = Assert.Single(db.getTVTRoomBookingElts(201, 0));
            // Every field set above comes back as stored, along with the generated id and the
            // company passed to the update.
            Assert.Equal(new object[] { b.idBElt, 201, "hq", 2, 1, "head office", 7, "https://x", "u", "p", 6, "l", 9, "k", "g", 3, 8, "p1", "p6" },
                new object[] { r.idBElt, r.company_ID, r.filename, r.mode, r.mode1, r.Description, r.nbreJours, r.url, r.user, r.password, r.logoID, r.logo, r.calendarNum, r.TVTKeyID, r.TVTKeyRoomListG, r.Flags1, r.Flags2, r.Param1, r.Param6 });
            Assert.Equal("hq", Assert.Single(db.getTVTRoomBookingElts(0, b.idBElt)).filename);   // by id, company ignored

            List<Batiment> l = db.getBatiments(b.idBElt);
            // Buildings come back sorted by name: East comes before West, although West was added
            // first.
            Assert.Equal(new[] { "East", "West" }, l.Select(x => x.name));
            Batiment w = l[1];
            Assert.Equal(new object[] { west.id, b.idBElt, "w", 3, 4, "p3", "p5" }, new object[] { w.id, w.bookingElt, w.description, w.Flags1, w.Flags2, w.Param3, w.Param5 });
            // Rooms are sorted by name too, so w.Rooms[1] is W2, which was west.Rooms[0]; its id
            // was written back by the update.
            Assert.Equal(new[] { "W1", "W2" }, w.Rooms.Select(x => x.name));
            Room w2 = w.Rooms[1];
            Assert.Equal(new object[] { west.Rooms[0].id, west.id, 8, "cal", "u", "pw", 1, "lg", 5, 2, "q", "sg", b.idBElt },
                new object[] { w2.id, w2.site, w2.capacity, w2.calendarId, w2.user, w2.password, w2.type, w2.logo, w2.mid, w2.order, w2.Param2, w2.signageName, w2.idBElt });
            Assert.Empty(l[0].Rooms);

            Assert.Equal("West", db.findBatiment(west.id).name);
            Assert.Equal("W2", db.findRoom(201, west.Rooms[0].id).name);
            // An unknown room id gives null, not an exception.
            Assert.Null(db.findRoom(201, 987654));
        }

        [Fact]
        public void booking_update_saves_the_entry_and_walks_its_buildings()
        {
            var keep = Bat("Keep", "K1", "K2");
            var drop = Bat("Drop", "D1");
            var b = NewBooking(210, keep, drop);
            // The ids given out by the first save, used below to check what was kept and what was
            // deleted.
            int k1 = keep.Rooms[0].id, k2 = keep.Rooms[1].id, d1 = drop.Rooms[0].id;

            // Only entries flagged with modifs are written, so each change below is paired with
            // its flag.
            b.Description = "changed";
            b.Param6 = null;
            b.modifs = true;
            keep.name = "Kept";
            keep.modifs = true;
            keep.Rooms[1].name = "K2b";
            keep.Rooms[1].modifs = true;
            // Removing a room from the list alone does not delete it; its id also has to go into
            // deletedRooms.
            keep.Rooms.RemoveAt(0);
            keep.deletedRooms.Add(k1);
            // Rooms and floors without an id are inserted during the same update.
            keep.Rooms.Add(new Room { name = "K3" });
            keep.Floors.Add(new Floor { name = "Ground", order = 1 });
            var added = Bat("New", "N1");
            b.Batiments = new List<Batiment> { keep, added };
            // The dropped building is named only by id in deleteBatiments; it is no longer in
            // Batiments.
            b.deleteBatiments = new List<int> { drop.id };
            db.TVTBookingUpdate(b, 210);

            // The update clears the modifs flags it has saved.
            Assert.False(b.modifs || keep.modifs);
            Assert.Equal("changed", db.getTVTRoomBookingElts(210, 0).Single().Description);
            List<Batiment> l = db.getBatiments(b.idBElt);
            Assert.Equal(new[] { "Kept", "New" }, l.Select(x => x.name));
            Assert.Equal(new[] { "K2b", "K3" }, l[0].Rooms.Select(x => x.name));
            // K2b keeps k2's id, so it was updated in place, not inserted again.
            Assert.Equal(k2, l[0].Rooms[0].id);
            Assert.Equal("Ground", l[0].Floors.Single().name);
            Assert.Equal(new[] { "N1" }, l[1].Rooms.Select(x => x.name));    // a new building's rooms are added with it
            Assert.All(new[] { keep.id, added.id }, id => Assert.Equal(b.idBElt, db.findBatiment(id).Rooms[0].idBElt));   // found by site id, rooms keep the booking's id
            // The room listed in deletedRooms is gone from the database.
            Assert.Null(db.findRoom(210, k1));
            Assert.Null(db.findRoom(210, d1));                             // a deleted building takes its rooms
            Assert.Null(db.findBatiment(drop.id));
        }

        [Fact]
        public void booking_delete_takes_its_buildings_and_their_rooms_floors_sensors_and_relays()
        {
            var bat = Bat("Gone", "G1");
            var b = NewBooking(220, bat);
            var other = NewBooking(221, Bat("Stays", "S1"));
            Batiment stays = other.Batiments[0];
            // Both buildings get one floor, one capteur and one IPX800, so the test can show that
            // deleting one booking leaves the other booking's rows alone.
            foreach (Batiment x in new[] { bat, stays })
            {
                db.FloorInsertSQL(new Floor { idBat = x.id, name = "F" });
                db.capteurAddSQL(new capteur { batID = x.id, name = "c" });
                db.IPX800AddSQL(new IPX800 { batimentId = x.id, name = "i" });
            }

            // Deletes by booking id only; the dependent rows are found through its buildings.
            db.TVTBookingDelete(b.idBElt);

            Assert.Empty(db.getTVTRoomBookingElts(220, 0));
            Assert.Null(db.findBatiment(bat.id));
            Assert.Null(db.findRoom(220, bat.Rooms[0].id));
            Assert.Empty(db.getFloorsSQL(bat.id, 0));
            Assert.Empty(db.getCapteursSQL(bat.id, 0));
            Assert.Empty(db.getIPX800SQL(bat.id, 0));
            Batiment s = db.getBatiments(other.idBElt).Single();
            // The other booking's building still has one of each kind of row.
            Assert.Equal(new[] { 1, 1, 1, 1 }, new[] { s.Rooms.Count, s.Floors.Count, s.capteurs.Count, s.IPX800s.Count });
        }

        [Fact]
        public void building_inserted_updated_stamped_and_deleted()
        {
            var b = NewBooking(230);
            // BatimentInsertSQL returns the new id; a value that is not positive means failure,
            // with the reason in db.error.
            int id = db.BatimentInsertSQL(new Batiment { bookingElt = b.idBElt, name = "Solo", description = "d" });
            Assert.True(id > 0, db.error);
            // A booking object with only idBElt set is enough. The building with an id is updated
            // and the one without is inserted.
            var all = new TVTBookingElt { idBElt = b.idBElt };
            all.Batiments.Add(new Batiment { id = id, name = "Solo2", Flags2 = 5, Param4 = "p4" });
            all.Batiments.Add(new Batiment { name = "Pair", Param3 = "x" });
            Assert.True(db.BatimentUpdateAllSQL(all));                           // true: one building was added
            Assert.Equal(new[] { "Pair", "Solo2" }, db.getBatiments(b.idBElt).Select(x => x.name));

            // Two seconds of slack so that clock rounding between this process and the database
            // does not fail the time checks.
            DateTime before = DateTime.Now.AddSeconds(-2);
            // Sets the building's ubee state to 4 and also stamps ubeeStateLastModified.
            db.BatimentUpdateUbeeLastModified(id, 4);
            db.BatimentUpdateCapteurLastModifiedSQL(id);
            db.BatimentUpdateLastModifiedEventSQL(id);
            db.BatimentUpdateParam5SQL(id, "p5");
            Batiment s = db.findBatiment(id);
            Assert.Equal(new object[] { "Solo2", 5, "p4", 4, "p5" }, new object[] { s.name, s.Flags2, s.Param4, s.ubeeState, s.Param5 });
            Assert.All(new[] { s.ubeeStateLastModified, s.capteurLastModified, s.lastModifiedEvent }, d => Assert.True(d > before, d.ToString("o")));

            s.name = "Solo3";
            s.ressources.Add(new ressource { Name = "screen" });
            // Resources attached to the building are saved with it, with ownerType 2 for a
            // building.
            db.BatimentUpdateSQL(s);
            s = db.findBatiment(id);
            Assert.Equal("Solo3", s.name);
            Assert.Equal(new object[] { "screen", id, 2 }, new object[] { s.ressources.Single().Name, s.ressources[0].ownerId, s.ressources[0].ownerType });

            db.BatimentDeleteSQL(id);                                             // with the building's resources
            Assert.Null(db.findBatiment(id));
            Assert.Empty(db.getressourcesSQL(id, 2, 0));
        }

        [Fact]
        public void room_updated_and_its_state_stamped()
        {
            var b = NewBooking(240, Bat("B", "R"));
            Room r = db.findRoom(240, b.Batiments[0].Rooms[0].id);
            r.description = "big";
            r.capacity = 20;
            r.Param6 = "p6";
            r.ressources.Add(new ressource { Name = "projector", Type = 3 });
            db.RoomUpdateSQL(r);

            var stat = new DateTime(2021, 5, 6, 7, 8, 9);
            // Error and stats times are passed in, so they come back exactly; the event time is
            // stamped with the current time.
            db.RoomUpdateErrorSQL(r.id, new DateTime(2022, 1, 2, 3, 4, 5));
            // Only id and lastStat of this Room object are used by the stats update.
            db.RoomUpdateStatsSQL(new Room { id = r.id, lastStat = stat });
            DateTime before = DateTime.Now.AddSeconds(-2);
            db.RoomUpdateLastModifiedEventSQL(r.id);
            db.RoomUpdateOccupiedSQL(r.id, true);
            db.RoomUpdateClignSQL(r.id, true);
            db.RoomUpdateClign1SQL(r.id, false);

            Room back = db.findRoom(240, r.id);
            Assert.Equal(new object[] { "big", 20, "p6", new DateTime(2022, 1, 2, 3, 4, 5), stat, true, true, false },
                new object[] { back.description, back.capacity, back.Param6, back.lastError, back.lastStat, back.occupied, back.clign, back.clign1 });
            Assert.True(back.lastModifiedEvent > before);
            // Room resources are stored with ownerType 1 and the room's id as owner.
            Assert.Equal(new object[] { "projector", 3, r.id, 1 }, new object[] { back.ressources.Single().Name, back.ressources[0].Type, back.ressources[0].ownerId, back.ressources[0].ownerType });
            // The occupied flag can be cleared again after being set.
            db.RoomUpdateOccupiedSQL(r.id, false);
            Assert.False(db.findRoom(240, r.id).occupied);
        }

        [Fact]
        public void room_delete_takes_its_stats_events_resources_and_messages()
        {
            var bat = Bat("B", "Gone", "Stays");
            var b = NewBooking(250, bat);
            int gone = bat.Rooms[0].id, stays = bat.Rooms[1].id;
            // Both rooms get one row in each of six dependent tables, so the counts below can tell
            // the deleted room from the kept one.
            foreach (int room in new[] { gone, stays })
            {
                db.RoomStatsUpdateSQL(new List<RoomStat> { new RoomStat { roomID = room, title = "t" } });
                db.TVTRoomEventAddSQL(new TVTRoomEventBDD { roomId = room, eventId = "ev" + room });
                db.TVTRoomTVToolsEventAddSQL(new TVTRoomTVToolsEventBDD { roomId = room, eventId = room.ToString() });
                db.TVTRoomTVToolsEventRecurAddSQL(new List<TVTRoomTVToolsEventRecurBDD> { new TVTRoomTVToolsEventRecurBDD { roomId = room } });
                db.ressourcesInsertSQL(new ressource { ownerId = room, ownerType = 1, Name = "r" });
                db.ressourceMessInsertSQL(new ressourceMess { idRoom = room, Name = "m" });
            }

            // The room is deleted through the booking update's deletedRooms list, with no modifs
            // flag set.
            bat.deletedRooms.Add(gone);
            db.TVTBookingUpdate(b, 250);

            Assert.Null(db.findRoom(250, gone));
            // For one room, counts its rows in the six tables: stats, events, TVTools events,
            // recurring events, resources (ownerType 1) and messages (read in full, then filtered
            // by room).
            Func<int, int[]> counts = room => new[] {
                db.getRoomStatAllSQL().Count(x => x.roomID == room),
                db.getTVTRoomEventsSQL(room, "", 1).Count,
                db.getTVTRoomTVToolsEventsSQL(room, "", 1, DateTime.Now).Count,
                db.getTVTRoomTVToolsEventsRecurSQL(room, 1, DateTime.Now).Count,
                db.getressourcesSQL(room, 1, 0).Count,
                db.getressourcesMessSQL(0, 0).Count(x => x.idRoom == room) };
            Assert.Equal(new[] { 0, 0, 0, 0, 0, 0 }, counts(gone));
            Assert.Equal(new[] { 1, 1, 1, 1, 1, 1 }, counts(stays));
        }

        [Fact]
        public void floors_inserted_updated_stamped_and_deleted()
        {
            // Floors are stored under building 260, which does not exist as a building row, so
            // this test sees only its own floors.
            db.FloorInsertSQL(new Floor { idBat = 260, name = "Second", description = "d", order = 2, planID = 11, planID2 = 12, planID3 = 13, planName = "p.png", planName2 = "p2.png", planMask = "m", Param1 = "a", Param5 = "e" });
            db.FloorInsertSQL(new Floor { idBat = 260, name = "First" });
            db.FloorInsertSQL(new Floor { idBat = 260, name = "" });             // no name: not stored
            // Mode 0 selects floors by building id, sorted by name; mode 1 selects by floor id.
            List<Floor> l = db.getFloorsSQL(260, 0);
            Assert.Equal(new[] { "First", "Second" }, l.Select(x => x.name));
            Floor f = l[1];
            Assert.Equal(new object[] { 260, "d", 2, 11, 12, 13, "p.png", "p2.png", "m", "a", "e" },
                new object[] { f.idBat, f.description, f.order, f.planID, f.planID2, f.planID3, f.planName, f.planName2, f.planMask, f.Param1, f.Param5 });
            // The insert stamps lastModified with the current time.
            Assert.True(f.lastModified > DateTime.Now.AddMinutes(-1));

            f.name = "Top";
            f.order = 9;
            f.planName2 = "q.png";
            db.FloorUpdateSQL(f);
            Floor back = db.getFloorsSQL(f.id, 1).Single();
            Assert.Equal(new object[] { "Top", 9, "q.png" }, new object[] { back.name, back.order, back.planName2 });
            // The short pause makes the next stamp strictly later than the one just read.
            System.Threading.Thread.Sleep(50);
            db.updateLastModifFloorSQL(f.id, 1);
            Assert.True(db.getFloorsSQL(f.id, 1).Single().lastModified > back.lastModified);

            // l[0] is First, so after the delete only the renamed Top remains.
            db.FloorDeleteSQL(l[0].id);
            Assert.Equal(new[] { "Top" }, db.getFloorsSQL(260, 0).Select(x => x.name));
        }
    }
}
