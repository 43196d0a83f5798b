/*
 * Tests that share one CE database through the xunit class fixture and cover booking
 * configurations with their buildings and rooms, single rooms, and IPTV channels. Each test writes
 * objects, reads them back through the list methods and compares field by field. Ids filled in by
 * the add and update calls are reused for the later edits and deletes. Rows stay in the database
 * from one test to the next, so each test keys its data on its own owner or site numbers (31, 32,
 * site 77).
 */
using System.Collections.Generic;
using System.Linq;
using QuaviZo.sources;
using Xunit;

namespace TVTools.Tests
{
    /// <summary>
    /// Booking configurations and buildings, rooms, IPTV channels on CE (findRoom and findBatiment
    /// serve SQL Server only).
    /// </summary>
    public class CeBookingTests : IClassFixture<CeDatabase>
    {
        /// <summary>
        /// Created once per class by the fixture, so rows written by one test are still present
        /// when the next test runs.
        /// </summary>
        readonly TVToolsLocalDatabase db;
        public CeBookingTests(CeDatabase ce) { db = ce.Db; }

        [Fact]
        public void L26_a_configuration_with_buildings_and_rooms_saved_edited_and_deleted()
        {
            var b = new TVTBookingElt { filename = "hq", Description = "head office", url = "https://x", Param5 = "p5", mode = 2, nbreJours = 7 };
            var west = new Batiment { name = "West", description = "w", Param3 = "x" };
            west.Rooms.Add(new Room { name = "W2", capacity = 8 });
            west.Rooms.Add(new Room { name = "W1", calendarId = "cal", order = 2 });
            var east = new Batiment { name = "East" };
            east.Rooms.Add(new Room { name = "E1" });
            b.Batiments.Add(west);
            b.Batiments.Add(east);
            // Saving a new element is expected to fill b.idBElt and the ids of the buildings and
            // rooms, which the reads and the edit step below depend on; the second configuration
            // under owner 32 shows later that delete by id leaves other owners alone.
            db.TVTBookingUpdate(b, 31);
            db.TVTBookingUpdate(new TVTBookingElt { filename = "other" }, 32);

            // Reads by owner: only the owner-31 configuration is expected, not the one saved under
            // 32.
            TVTBookingElt r = Assert.Single(db.getTVTRoomBookingElts(31, 0));
            Assert.Equal(new object[] { b.idBElt, "hq", "head office", "https://x", "p5", 2, 7 },
                new object[] { r.idBElt, r.filename, r.Description, r.url, r.Param5, r.mode, r.nbreJours });
            List<Batiment> l = db.getBatiments(b.idBElt);
            // Buildings come back ordered by name, so East precedes West even though West was
            // added first; l[1] is therefore West.
            Assert.Equal(new[] { "East", "West" }, l.Select(x => x.name));
            Assert.Equal(new object[] { "w", "x" }, new object[] { l[1].description, l[1].Param3 });
            // Rooms are ordered by name too (W1 before W2), and W1's site equals west.id, which is
            // how a room is tied to its building.
            Assert.Equal(new[] { "W1", "W2" }, l[1].Rooms.Select(x => x.name));
            Assert.Equal(new object[] { west.id, "cal", 2 }, new object[] { l[1].Rooms[0].site, l[1].Rooms[0].calendarId, l[1].Rooms[0].order });

            // edit: configuration renamed, a building renamed with a room changed, one added and one deleted,
            // a building added, a building deleted with its rooms
            b.filename = "a-hq";
            // The rename is saved with modifs set to true, and the new filename is checked after
            // the update.
            b.modifs = true;
            west.name = "North";
            west.Rooms[0].capacity = 10;
            // The in-memory list still has insertion order W2, W1, so index 1 is W1; its id is
            // queued in deletedRooms before it is dropped from the list, and afterwards only W2
            // and the new W3 are expected.
            west.deletedRooms.Add(west.Rooms[1].id);
            west.Rooms.RemoveAt(1);
            west.Rooms.Add(new Room { name = "W3" });
            // East is left out of the new list and its id is put in deleteBatiments; the test then
            // expects East and all of its rooms to be gone.
            b.Batiments = new List<Batiment> { west, new Batiment { name = "South" } };
            b.deleteBatiments.Add(east.id);
            db.TVTBookingUpdate(b, 31);
            Assert.Equal("a-hq", Assert.Single(db.getTVTRoomBookingElts(31, 0)).filename);
            l = db.getBatiments(b.idBElt);
            Assert.Equal(new[] { "North", "South" }, l.Select(x => x.name));
            // The renamed building keeps W2 with its new capacity of 10, and the same update
            // inserts W3.
            Assert.Equal(new[] { "W2", "W3" }, l[0].Rooms.Select(x => x.name));
            Assert.Equal(10, l[0].Rooms[0].capacity);
            Assert.Empty(db.getRoomCE(east.id));

            // Deleting the configuration is expected to remove its buildings and their rooms,
            // while owner 32's configuration is untouched.
            db.TVTBookingDelete(b.idBElt);
            Assert.Empty(db.getTVTRoomBookingElts(31, 0));
            Assert.Empty(db.getBatiments(b.idBElt));
            Assert.Empty(db.getRoomCE(west.id));
            Assert.Single(db.getTVTRoomBookingElts(32, 0));
        }

        [Fact]
        public void rooms_added_updated_and_deleted()
        {
            // Site 77 is used only by this test, so getRoomCE(77) returns just the rooms added
            // here.
            var r = new Room { site = 77, name = "Blue", description = "d", user = "u", password = "pw", type = 1, capacity = 12, logo = "lg", mid = 5, Param2 = "q" };
            db.RoomAddCE(r);
            db.RoomAddCE(new Room { site = 77, name = "Amber" });
            // RoomAddCE is expected to write the new identity back into r.id, which the update and
            // delete below use.
            Assert.True(r.id > 0);
            r.name = "Cyan";
            r.capacity = 14;
            r.Param2 = "q2";
            db.RoomUpdateCE(r);

            Room back = db.getRoomCE(77).Single(x => x.id == r.id);
            Assert.Equal(new object[] { "Cyan", "d", "u", "pw", 1, 14, "lg", 5, "q2" },
                new object[] { back.name, back.description, back.user, back.password, back.type, back.capacity, back.logo, back.mid, back.Param2 });

            // RoomUpdateAllCE adds rooms without id and updates the others
            var site = new Batiment { id = 77 };
            // Flags1 is set only here, so the check on it shows the bulk update rewrites an
            // existing room's fields and does not just insert.
            back.Flags1 = 6;
            site.Rooms.Add(back);
            site.Rooms.Add(new Room { name = "Dune" });
            Assert.True(db.RoomUpdateAllCE(site));
            // Amber was added separately and is not in site.Rooms, yet it is still listed; names
            // come back sorted.
            Assert.Equal(new[] { "Amber", "Cyan", "Dune" }, db.getRoomCE(77).Select(x => x.name));
            Assert.Equal(6, db.getRoomCE(77).Single(x => x.id == r.id).Flags1);

            db.RoomDeleteCE(r.id);
            Assert.Equal(new[] { "Amber", "Dune" }, db.getRoomCE(77).Select(x => x.name));
            // Amber was never in site.Rooms but the site is expected to be empty afterwards, so
            // the bulk delete removes every room of site 77.
            db.RoomDeleteAllCE(site);
            Assert.Empty(db.getRoomCE(77));
        }

        [Fact]
        public void iptv_channels_added_updated_and_deleted()
        {
            var c1 = new IPTVChannel { number = 1, name = "News", logo = "n.png" };
            var c2 = new IPTVChannel { number = 2, name = "Arts" };
            db.TVTIPTVChannelAddCE(c1);
            db.TVTIPTVChannelAddCE(c2);
            // Each add is expected to set compteur, with the second channel getting a larger value
            // than the first.
            Assert.True(c1.compteur > 0 && c2.compteur > c1.compteur);
            c1.name = "Docs";
            c1.number = 7;
            db.TVTIPTVChannelUpdateCE(c1);

            // The list is ordered by name, so Arts precedes Docs even though News (now Docs) was
            // added first.
            List<IPTVChannel> l = db.getIPTVChannelsListCE(0);
            Assert.Equal(new[] { "Arts", "Docs" }, l.Select(x => x.name));   // by name
            Assert.Equal(new object[] { c1.compteur, 7, "n.png" }, new object[] { l[1].compteur, l[1].number, l[1].logo });
            Assert.Equal("", l[0].logo);                                       // a null logo is stored empty

            // Delete is by compteur; only c1 is expected to remain.
            db.TVTIPTVChannelDeleteCE(c2.compteur);
            Assert.Equal(new[] { c1.compteur }, db.getIPTVChannelsListCE(0).Select(x => x.compteur));
        }
    }
}
