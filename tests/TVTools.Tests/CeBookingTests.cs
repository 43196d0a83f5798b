using System.Collections.Generic;
using System.Linq;
using QuaviZo.sources;
using Xunit;

namespace TVTools.Tests
{
    /// <summary>
    /// L25 booking configurations and buildings, L26 rooms, L37 IPTV channels on CE, through the CE methods
    /// the code has (TVTBookingUpdate/TVTBookingDelete, findRoom, findBatiment do nothing on CE).
    /// </summary>
    public class CeBookingTests : IClassFixture<CeDatabase>
    {
        readonly TVToolsLocalDatabase db;
        public CeBookingTests(CeDatabase ce) { db = ce.Db; }

        [Fact]
        public void L25_booking_configurations_added_and_updated_come_back_for_their_company()
        {
            var b = new TVTBookingElt { filename = "hq", Description = "head office", url = "https://x", user = "u", password = "p",
                TVTKeyID = "k", TVTKeyRoomListG = "g", logo = "l", Param1 = "p1", Param5 = "p5", mode = 2, nbreJours = 7, Flags1 = 3 };
            db.TVTBookingEltUpdateCE(b, 31);            // idBElt 0: added
            Assert.True(b.idBElt > 0);
            db.TVTBookingEltUpdateCE(new TVTBookingElt { filename = "aa-other" }, 32);
            b.filename = "a-hq";
            b.calendarNum = 9;
            b.Param5 = "p5b";
            db.TVTBookingEltUpdateCE(b, 31);

            List<TVTBookingElt> l = db.getTVTRoomBookingElts(31, 0);
            TVTBookingElt r = Assert.Single(l);
            Assert.Equal(b.idBElt, r.idBElt);
            Assert.Equal(31, r.company_ID);
            Assert.Equal(new object[] { "a-hq", "head office", "https://x", "u", "p", "k", "g", "l", "p1", "p5b", 2, 7, 3, 9 },
                new object[] { r.filename, r.Description, r.url, r.user, r.password, r.TVTKeyID, r.TVTKeyRoomListG, r.logo, r.Param1, r.Param5, r.mode, r.nbreJours, r.Flags1, r.calendarNum });
        }

        [Fact]
        public void L25_buildings_added_with_their_rooms_come_back_by_booking_configuration()
        {
            var b = new TVTBookingElt { filename = "site" };
            db.TVTBookingEltUpdateCE(b, 40);
            var west = new Batiment { name = "West", description = "w", Flags2 = 4, Param3 = "x" };
            west.Rooms.Add(new Room { name = "W2", capacity = 8 });
            west.Rooms.Add(new Room { name = "W1", calendarId = "cal", order = 2 });
            var east = new Batiment { name = "East" };
            b.Batiments.Add(west);
            b.Batiments.Add(east);
            db.BatimentAddAllCE(b);

            List<Batiment> l = db.getBatiments(b.idBElt);
            Assert.Equal(new[] { "East", "West" }, l.Select(x => x.name));
            Assert.Equal(b.idBElt, l[1].bookingElt);
            Assert.Equal(new object[] { "w", 4, "x" }, new object[] { l[1].description, l[1].Flags2, l[1].Param3 });
            Assert.Empty(l[0].Rooms);
            Assert.Equal(new[] { "W1", "W2" }, l[1].Rooms.Select(x => x.name));
            Assert.Equal(new object[] { west.id, "cal", 2 }, new object[] { l[1].Rooms[0].site, l[1].Rooms[0].calendarId, l[1].Rooms[0].order });
            Assert.Equal(8, l[1].Rooms[1].capacity);

            // rename one, add one, then delete one
            west.name = "North";
            b.Batiments = new List<Batiment> { west, new Batiment { name = "South" } };
            Assert.True(db.BatimentUpdateAllCE(b));
            db.BatimentDeleteCE(east.id);
            Assert.Equal(new[] { "North", "South" }, db.getBatiments(b.idBElt).Select(x => x.name));
            db.BatimentDeleteAllCE(b);
            Assert.Empty(db.getBatiments(b.idBElt));
        }

        [Fact]
        public void L26_rooms_added_updated_and_deleted()
        {
            var r = new Room { site = 77, name = "Blue", description = "d", user = "u", password = "pw", type = 1, capacity = 12, logo = "lg", mid = 5, Param2 = "q" };
            db.RoomAddCE(r);
            db.RoomAddCE(new Room { site = 77, name = "Amber" });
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
            back.Flags1 = 6;
            site.Rooms.Add(back);
            site.Rooms.Add(new Room { name = "Dune" });
            Assert.True(db.RoomUpdateAllCE(site));
            Assert.Equal(new[] { "Amber", "Cyan", "Dune" }, db.getRoomCE(77).Select(x => x.name));
            Assert.Equal(6, db.getRoomCE(77).Single(x => x.id == r.id).Flags1);

            db.RoomDeleteCE(r.id);
            Assert.Equal(new[] { "Amber", "Dune" }, db.getRoomCE(77).Select(x => x.name));
            db.RoomDeleteAllCE(site);
            Assert.Empty(db.getRoomCE(77));
        }

        [Fact]
        public void L37_iptv_channels_added_updated_and_deleted()
        {
            var c1 = new IPTVChannel { number = 1, name = "News", logo = "n.png" };
            var c2 = new IPTVChannel { number = 2, name = "Arts" };
            db.TVTIPTVChannelAddCE(c1);
            db.TVTIPTVChannelAddCE(c2);
            Assert.True(c1.compteur > 0 && c2.compteur > c1.compteur);
            c1.name = "Docs";
            c1.number = 7;
            db.TVTIPTVChannelUpdateCE(c1);

            List<IPTVChannel> l = db.getIPTVChannelsListCE(0);
            Assert.Equal(new[] { "Arts", "Docs" }, l.Select(x => x.name));   // by name
            Assert.Equal(new object[] { c1.compteur, 7, "n.png" }, new object[] { l[1].compteur, l[1].number, l[1].logo });
            Assert.Equal("", l[0].logo);                                       // a null logo is stored empty

            db.TVTIPTVChannelDeleteCE(c2.compteur);
            Assert.Equal(new[] { c1.compteur }, db.getIPTVChannelsListCE(0).Select(x => x.compteur));
        }
    }
}
