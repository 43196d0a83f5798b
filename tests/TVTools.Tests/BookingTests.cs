/*
 * Xunit tests for TVTBooking persistence and for the TVTBookingElt settings string. The booking
 * part writes to XML and reads it back through a file and through a string, checks that loading
 * tolerates a bare root, bad values and a missing file, and checks the difference text that
 * compare reports. The settings part round-trips the "key,value¤..." string, reads single keys
 * with getArgument, and checks modification tracking through clearModifs and regardeModifs as well
 * as copie and compare.
 */
using System;
using System.Collections.Generic;
using System.IO;
using QuaviZo.sources;
using Xunit;

namespace TVTools.Tests
{
    // TVTBooking, TVTBookingElt.
    public class BookingTests
    {
        /// <summary>
        /// One room, one event and one room list with two rooms, so a round trip exercises every
        /// nested collection that compare walks.
        /// </summary>
        static TVTBooking Make()
        {
            var b = new TVTBooking { flags = 3, startDate = new DateTime(2024, 3, 5, 8, 0, 0) };
            b.TVTRoomInfos.Add(new TVTRoomInfo { id = 1, name = "R1", capacity = 8 });
            b.TVTRoomEvents.Add(new TVTRoomEvent { eventId = "e1", roomId = 1, StartDate = new DateTime(2024, 3, 5, 9, 0, 0), title = "Meet" });
            b.rlu = new List<RoomLU> { new RoomLU { rl = "L", ug = "G", rooms = new List<string> { "R1", "R2" } } };
            return b;
        }

        [Fact]
        public void WriteLoad_RoundTripComparesEqual()
        {
            var b = Make();
            var l = PlainTemp.With(null, f => { b.write(f); return new TVTBooking().load(f); });
            string dbg = "";
            // compare writes a description of the difference it finds into dbg, which serves as
            // the assertion message.
            Assert.True(b.compare(l, ref dbg), dbg);
            Assert.Equal(3, l.flags);
            Assert.Equal("R2", l.rlu[0].rooms[1]);
            var s = new TVTBooking().loadFromString(b.SerializeObjectToString(b));
            Assert.True(b.compare(s, ref dbg), dbg);
        }

        [Theory]
        [InlineData("<TVTBooking><logo xsi:nil=\"true\" /><flags>4</flags></TVTBooking>", 4)]  // xsi namespace added
        [InlineData("<TVTBooking><flags>x</flags></TVTBooking>", 0)]  // bad XML: a default booking
        [InlineData(null, -1)]  // missing file: null
        public void Load_BareRootParsesBadGivesDefaultMissingGivesNull(string xml, int flags)
        {
            var l = PlainTemp.With(xml, f => new TVTBooking().load(f));
            Assert.Equal(flags, l == null ? -1 : l.flags);
        }

        [Theory]
        [InlineData("roomName", false, "TVTRoomInfo.name")]
        [InlineData("eventCount", false, "TVTRoomEvents.Count(1)")]
        [InlineData("rluNullVsEmpty", true, "")]
        [InlineData("rluNull", false, "rlu: one null")]
        [InlineData("roomOrder", false, "rlu[0]")]
        public void Compare_FindsDifference(string change, bool equal, string reason)
        {
            TVTBooking a = Make(), b = Make();
            switch (change)
            {
                case "roomName": b.TVTRoomInfos[0].name = "X"; break;
                case "eventCount": b.TVTRoomEvents.Clear(); break;
                // A null rlu and an empty rlu count as equal, but null against a filled list, or
                // the same rooms in reverse order, is a difference.
                case "rluNullVsEmpty": a.rlu = null; b.rlu.Clear(); break;
                case "rluNull": b.rlu = null; break;
                case "roomOrder": b.rlu[0].rooms.Reverse(); break;
            }
            string dbg = "";
            Assert.Equal(equal, a.compare(b, ref dbg));
            Assert.Contains(reason, dbg);
        }

        [Fact]
        public void FaitArgument_MetArgument_RoundTrip()
        {
            var e = new TVTBookingElt { dureeMaxEvenement = 30, nomListeSalles = "Salles, A", sboTenant = "t", btimezone = -60,
                lastMailForExpiredToken = new DateTime(2024, 3, 5, 14, 30, 0), lastStateExpiredToken = 2 };
            e.faitArgument();
            // Zero and empty fields are left out, so only keys 1, 2, 4, 15, 19 and 20 appear.
            // "Salles, A" keeps its comma because only the first comma after a key separates the
            // key from the value.
            Assert.Equal("1,30¤2,Salles, A¤4,t¤15,-60¤19,2024/03/05 14:30:00¤20,2", e.Param1);
            var r = new TVTBookingElt { Param1 = e.Param1 };
            r.metArgument();
            Assert.Equal("Salles, A", r.nomListeSalles);
            Assert.Equal(e.lastMailForExpiredToken, r.lastMailForExpiredToken);
            r.faitArgument();
            Assert.Equal(e.Param1, r.Param1);
        }

        [Theory]
        [InlineData("1,30¤2,S¤8,5", 8, "5")]
        [InlineData("1,30¤2,S¤8,5", 3, "")]     // absent: stops at 8
        [InlineData("1,30¤x,1¤8,5", 8, "")]     // malformed key hides the rest
        [InlineData("1,a,b¤2,c", 1, "a,b")]     // comma inside a value
        [InlineData("", 1, "")]
        public void GetArgument_ReadsKey(string source, int num, string expected)
        {
            Assert.Equal(expected, new TVTBookingElt().getArgument(source, num));
        }

        [Fact]
        public void MetArgument_MissingOrBadValuesResetToDefaults()
        {
            // "abc" is no integer and 05/03/2024 is not in the packed date format, so both reset.
            // Fields absent from Param1, such as sboTenant and nbreJours2, also reset, so
            // repacking gives an empty string.
            var e = new TVTBookingElt { Param1 = "1,abc¤19,05/03/2024", sboTenant = "old", nbreJours2 = 4,
                lastMailForExpiredToken = new DateTime(2020, 1, 1) };
            e.metArgument();
            e.faitArgument();
            Assert.Equal("", e.Param1);
        }

        [Theory]
        [InlineData("batiment")]
        [InlineData("room")]
        [InlineData("capteur")]
        [InlineData("ipx")]
        [InlineData("deletedRoom")]
        [InlineData("deletedBatiment")]
        public void ClearModifs_RegardeModifs_TrackEveryChange(string change)
        {
            var e = new TVTBookingElt();
            var bat = new Batiment { modifs = true };
            bat.Rooms.Add(new Room { modifs = true });
            bat.capteurs.Add(new capteur { modifs = true });
            bat.IPX800s.Add(new IPX800 { modifs = true });
            bat.deletedRooms.Add(1);
            e.Batiments.Add(bat);
            // After clearModifs, regardeModifs is false even though deletedRooms still holds the
            // entry 1 added before the call. Each case then sets exactly one kind of change, and
            // each must be detected.
            e.clearModifs();
            Assert.False(e.regardeModifs());
            switch (change)
            {
                case "batiment": bat.modifs = true; break;
                case "room": bat.Rooms[0].modifs = true; break;
                case "capteur": bat.capteurs[0].modifs = true; break;
                case "ipx": bat.IPX800s[0].modifs = true; break;
                case "deletedRoom": bat.deletedRooms.Add(2); break;
                case "deletedBatiment": e.deleteBatiments.Add(1); break;
            }
            Assert.True(e.regardeModifs());
        }

        [Fact]
        public void Copie_ComparesEqualUntilASettingChanges()
        {
            var e = new TVTBookingElt { filename = "f", requeaURL = "http://r", TVTKeyID = "k", Param1 = "1,30", Flags2 = 2, modifs = true };
            var c = e.copie();
            // The copy starts with modifs false. compare ignores idBElt but sees Param1.
            Assert.False(c.modifs);
            Assert.True(e.compare(c));
            c.idBElt = 9;
            Assert.True(e.compare(c));
            c.Param1 = "1,31";
            Assert.False(e.compare(c));
        }
    }

    static class PlainTemp
    {
        // Runs f on a path in a new temp folder (file = xml unless null), then removes the folder.
        public static T With<T>(string xml, Func<string, T> f)
        {
            // A folder with a GUID name per call keeps tests apart, and the finally block removes
            // the folder even when f throws.
            string d = Path.Combine(Path.GetTempPath(), "tvtt_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(d);
            try
            {
                string p = Path.Combine(d, "f.xml");
                if (xml != null) File.WriteAllText(p, xml);
                return f(p);
            }
            finally { Directory.Delete(d, true); }
        }
    }
}
