/*
 * Tests the SQL Server paths for sensors, relay boards, resources and resource messages. Each test
 * writes through an add or insert method, reads back through the matching getter and compares the
 * fields as object arrays. The getters take an id and a mode: mode 1 selects one record by its own
 * id, while mode 0 selects by a parent such as a building or an owner, or lists every row when the
 * id is 0. Some tests first store a booking element with TVTBookingUpdate to get real building and
 * room ids. They then check that loading buildings links sensors to rooms, and that the booking
 * update applies added, changed and deleted boards and sensors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuaviZo.sources;
using Xunit;

namespace TVTools.Tests
{
    /// <summary>
    /// Sensors and relay boards (capteurs, IPX800, gereCapteurCommande) and resources and resource
    /// messages on SQL Server (typeDB 2): SQL-only methods, reached directly and through TVTBookingUpdate.
    /// </summary>
    public class SqlSensorsResourcesTests : IClassFixture<SqlDatabase>
    {
        /// <summary>
        /// The one database object shared by every test in the class. The tests therefore use their
        /// own building, owner or room ids, so that rows left by other tests do not match.
        /// </summary>
        readonly TVToolsLocalDatabase db;
        public SqlSensorsResourcesTests(SqlDatabase sql) { db = sql.Db; }

        [Fact]
        public void sensors_added_updated_and_read_by_building_or_id()
        {
            var c = new capteur { IEEE = "00:11", name = "Desk", batID = 300, roomID = 7, Flags = 2, ctype = 21, ipx800ID = 4, ipx800Port = 3, Param1 = "a", Param5 = "e" };
            // capteurAddSQL returns the new id and also sets it on c.id, which later assertions
            // use; it returns 0 when nothing is stored. db.error serves as the failure message.
            Assert.True(db.capteurAddSQL(c) > 0, db.error);
            // Ids grow with each insert, so the second sensor's id is above the first one's.
            Assert.True(db.capteurAddSQL(new capteur { IEEE = "00:22", batID = 300 }) > c.id);
            Assert.Equal(0, db.capteurAddSQL(new capteur { batID = 300 }));   // neither IEEE nor name: not stored

            // Mode 0 reads every sensor of building 300. The unnamed sensor comes back with name
            // "" and sorts before Desk, and the sensor with neither name nor IEEE is absent.
            List<capteur> l = db.getCapteursSQL(300, 0);
            Assert.Equal(new[] { "", "Desk" }, l.Select(x => x.name));         // by name
            capteur b = l[1];
            // Ten fields make the round trip unchanged, including the relay board id and port and
            // the first and last Param columns.
            Assert.Equal(new object[] { c.id, "00:11", 300, 7, 2, 21, 4, 3, "a", "e" },
                new object[] { b.id, b.IEEE, b.batID, b.roomID, b.Flags, b.ctype, b.ipx800ID, b.ipx800Port, b.Param1, b.Param5 });

            b.name = "Door";
            b.roomID = 8;
            b.ipx800Port = 6;
            b.Param3 = "c";
            // The update writes the changed name, room, port and Param3, and the mode 1 read by id
            // shows each of them.
            db.capteurUpdateSQL(b);
            capteur back = db.getCapteursSQL(c.id, 1).Single();
            Assert.Equal(new object[] { "Door", 8, 6, "c" }, new object[] { back.name, back.roomID, back.ipx800Port, back.Param3 });
        }

        [Theory]
        [InlineData(1)]   // the type
        [InlineData(2)]   // the battery level and its date
        [InlineData(3)]   // the occupancy, its date and the battery date
        [InlineData(4)]   // Param1
        public void sensor_commands_set_their_own_columns(int numCom)
        {
            // The sensor starts with type 9, battery 0 and Param1 "old". Whatever the command,
            // every column that command does not own must keep that starting value, and dates that
            // were never set read back as none.
            var c = new capteur { name = "s" + numCom, batID = 310 + numCom, ctype = 9, bat = 0, Param1 = "old" };
            db.capteurAddSQL(c);
            var dt = new DateTime(2023, 4, 5, 6, 7, 8);
            // Arguments: sensor id, command number, the value 55, the timestamp dt and the text
            // "new". Which of them is stored depends on numCom, as the assertions below spell out.
            db.gereCapteurCommande(c.id, numCom, 55, dt, "new");
            capteur b = db.getCapteursSQL(c.id, 1).Single();
            var none = new DateTime(1900, 1, 1);
            Assert.Equal(numCom == 1 ? 55 : 9, b.ctype);
            Assert.Equal(numCom == 2 ? 55 : 0, b.bat);
            Assert.Equal(numCom == 2 || numCom == 3 ? dt : none, b.batDate);
            Assert.Equal(numCom == 3 ? 55 : 0, b.occupancy);
            Assert.Equal(numCom == 3 ? dt : none, b.occupancyDate);
            Assert.Equal(numCom == 4 ? "new" : "old", b.Param1);
        }

        [Fact]
        public void rooms_of_a_building_linked_to_their_occupancy_and_light_sensors()
        {
            // The rooms and the building get their ids only when TVTBookingUpdate stores the
            // element, so the ids are read after that call.
            var bat = new Batiment { name = "Linked" };
            bat.Rooms.Add(new Room { name = "A" });
            bat.Rooms.Add(new Room { name = "B" });
            var b = new TVTBookingElt { filename = "sensors" };
            b.Batiments.Add(bat);
            db.TVTBookingUpdate(b, 320);
            int a = bat.Rooms[0].id, r2 = bat.Rooms[1].id;
            var occ = new capteur { name = "occ", batID = bat.id, roomID = a, ctype = 21, Flags = 2 };
            var lum = new capteur { name = "lum", batID = bat.id, roomID = a, ctype = 22 };
            var noBit = new capteur { name = "off", batID = bat.id, roomID = r2, ctype = 0, Flags = 1 };   // bit 1 clear: no link
            foreach (capteur c in new[] { occ, lum, noBit }) db.capteurAddSQL(c);

            // getBatiments loads the building's three sensors and links rooms to them. Room A gets
            // occ (type 21, Flags 2) as idCapteur and lum (type 22) as idCapteurLum, while room
            // B's sensor (type 0, Flags 1) gives neither link, so both stay 0.
            Batiment back = db.getBatiments(b.idBElt).Single();
            Assert.Equal(3, back.capteurs.Count);
            Assert.Equal(new[] { occ.id, 0 }, back.Rooms.Select(x => x.idCapteur));
            Assert.Equal(new[] { lum.id, 0 }, back.Rooms.Select(x => x.idCapteurLum));
        }

        [Fact]
        public void relay_boards_added_updated_stamped_and_removed_with_sensors_through_the_booking()
        {
            var bat = new Batiment { name = "Relays" };
            var b = new TVTBookingElt { filename = "relays" };
            b.Batiments.Add(bat);
            // Stores the building so that the board can point at its id.
            db.TVTBookingUpdate(b, 330);
            var ipx = new IPX800 { batimentId = bat.id, name = "Board", description = "d", Flags1 = 1, Flags2 = 2, Param1 = "a", Param5 = "e" };
            Assert.True(db.IPX800AddSQL(ipx) > 0, db.error);
            ipx.name = "Board2";
            ipx.Param2 = "b";
            db.IPX800UpdateSQL(ipx);
            // Two seconds of slack, so a stamp taken in the same second still passes the
            // later-than check.
            DateTime before = DateTime.Now.AddSeconds(-2);
            // From the read-back below: 6 becomes state and refreshes stateLastModified, and the
            // four values become input1, input2, output1 and output2 and refresh valsLastModified.
            db.IPX800UpdateLastModified(ipx.id, 6);
            db.IPX800ValsLastModified(ipx.id, 1, 2, 3, 4);

            IPX800 back = db.getIPX800SQL(ipx.id, 1).Single();
            Assert.Equal(new object[] { bat.id, "Board2", "d", 1, 2, "a", "b", "e", 6, 1, 2, 3, 4 },
                new object[] { back.batimentId, back.name, back.description, back.Flags1, back.Flags2, back.Param1, back.Param2, back.Param5, back.state, back.input1, back.input2, back.output1, back.output2 });
            Assert.True(back.stateLastModified > before && back.valsLastModified > before);

            // the booking update adds a board and a sensor, updates a changed one and removes the deleted
            var sensor = new capteur { name = "old", batID = bat.id };
            db.capteurAddSQL(sensor);
            back.name = "Board3";
            // The board that was read back is renamed and flagged with modifs, and the list also
            // holds a second board with no id. After the booking update both names appear, so the
            // rename was saved and the new board was added.
            back.modifs = true;
            bat.IPX800s = new List<IPX800> { back, new IPX800 { name = "Second" } };
            bat.capteurs = new List<capteur> { new capteur { name = "new" } };
            // The old sensor's id is in deletedCapteurs and the list holds only a new sensor, so
            // after the update "new" is the only sensor left.
            bat.deletedCapteurs.Add(sensor.id);
            db.TVTBookingUpdate(b, 330);
            Batiment now = db.getBatiments(b.idBElt).Single();
            Assert.Equal(new[] { "Board3", "Second" }, now.IPX800s.Select(x => x.name));
            Assert.Equal(new[] { "new" }, now.capteurs.Select(x => x.name));

            // An empty board list plus the first board's id in deletedIPX800s removes that board;
            // the board added as "Second" stays.
            bat.IPX800s = new List<IPX800>();
            bat.deletedIPX800s.Add(ipx.id);
            db.TVTBookingUpdate(b, 330);
            Assert.Equal(new[] { "Second" }, db.getIPX800SQL(bat.id, 0).Select(x => x.name));
        }

        [Fact]
        public void resources_inserted_updated_read_by_owner_and_deleted()
        {
            // Mode 0 selects by owner id and owner type, so the read below sees only the type 1
            // resource. The type 2 resource shows up only in the read at the end of the test.
            db.ressourcesInsertSQL(new ressource { ownerId = 400, ownerType = 1, Type = 2, Name = "TV", Flags = 5, Param1 = "a", Param5 = "e" });
            db.ressourcesInsertSQL(new ressource { ownerId = 400, ownerType = 2, Name = "other type" });
            db.ressourcesInsertSQL(new ressource { ownerId = 400, ownerType = 1, Name = "" });   // no name: not stored
            ressource r = Assert.Single(db.getressourcesSQL(400, 1, 0));
            Assert.Equal(new object[] { 400, 1, 2, "TV", 5, "a", "e" }, new object[] { r.ownerId, r.ownerType, r.Type, r.Name, r.Flags, r.Param1, r.Param5 });

            r.Name = "Screen";
            r.ownerId = 401;
            r.Param3 = "c";
            db.ressourcesUpdateSQL(r);
            ressource back = db.getressourcesSQL(r.id, 0, 1).Single();           // mode 1: by id
            Assert.Equal(new object[] { "Screen", 401, "c" }, new object[] { back.Name, back.ownerId, back.Param3 });
            // The update moved the resource to owner 401, so nothing is left under owner 400 with
            // type 1.
            Assert.Empty(db.getressourcesSQL(400, 1, 0));

            db.ressourcesDeleteSQL(r.id);
            Assert.Empty(db.getressourcesSQL(r.id, 0, 1));
            // Deleting one resource leaves the same owner's type 2 resource in place.
            Assert.Single(db.getressourcesSQL(400, 2, 0));
        }

        [Fact]
        public void resource_messages_inserted_listed_and_deleted()
        {
            // The insert sets m.dt itself, so it is checked against a time taken just before the
            // insert.
            var before = DateTime.Now.AddSeconds(-2);
            db.ressourceMessInsertSQL(new ressourceMess { idRoom = 410, idBat = 411, idBElt = 412, categorie = 3, Type = 4, Name = "Coffee", Param1 = "a", Param5 = "e" });
            db.ressourceMessInsertSQL(new ressourceMess { idRoom = 410, Name = "" });     // no name: not stored
            // Mode 0 with id 0 lists every message; room 410 picks this test's row out of the
            // shared table.
            ressourceMess m = db.getressourcesMessSQL(0, 0).Single(x => x.idRoom == 410);
            Assert.Equal(new object[] { 411, 412, 3, 4, "Coffee", "a", "e" }, new object[] { m.idBat, m.idBElt, m.categorie, m.Type, m.Name, m.Param1, m.Param5 });
            Assert.True(m.dt > before);
            // Mode 1 reads the same message by its id.
            Assert.Equal("Coffee", db.getressourcesMessSQL(m.id, 1).Single().Name);

            db.ressourcesMessDeleteSQL(m.id);
            Assert.Empty(db.getressourcesMessSQL(m.id, 1));
        }
    }
}
