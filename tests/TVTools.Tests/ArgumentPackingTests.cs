/*
 * Xunit tests for how several model classes pack selected fields into a "key,value¤key,value"
 * string and unpack them again. They check that round trips are exact, that bad, misordered or
 * missing items reset fields to defaults, and that copies carry only the packed string until it is
 * unpacked. For ScheduleGroups they also check which differences each comparison method notices.
 */
using System;
using System.Collections.Generic;
using QuaviZo.sources;
using Xunit;

namespace TVTools.Tests
{
    // capteur, ScheduleGroups, TVTRoomTVToolsEventBDD.
    public class ArgumentPackingTests
    {
        [Fact]
        public void Capteur_PackUnpackAndCopie()
        {
            var c = new capteur { id = 5, IEEE = "00:11", name = "S1", occupancy = 1, alarmSentValue = 3, alarmSentDate = new DateTime(2024, 3, 5) };
            c.faitArgument();
            // Only alarmSentValue (key 1) and alarmSentDate as yyyy-MM-dd (key 2) are packed; id,
            // IEEE, name and occupancy stay out of Param1.
            Assert.Equal("1,3¤2,2024-03-05", c.Param1);
            var k = c.copie();
            Assert.Equal("00:11", k.IEEE);
            // The copy keeps IEEE and Param1 but not the unpacked field, which stays 0 until
            // metArgument reads Param1.
            Assert.Equal(0, k.alarmSentValue);
            k.metArgument();
            Assert.Equal(3, k.alarmSentValue);
            Assert.Equal(new DateTime(2024, 3, 5), k.alarmSentDate);
        }

        [Theory]
        [InlineData("1,x¤2,2024-03-05", 0, "2024-03-05")]
        [InlineData("1,4¤2,2024-13-45", 4, "1900-01-01")]
        [InlineData("2,2024-03-05¤1,4", 0, "2024-03-05")]  // keys must ascend
        [InlineData("", 0, "1900-01-01")]
        public void Capteur_MetArgument_BadOrMissingItemsGiveDefaults(string p, int value, string date)
        {
            // The starting values 9 and 2020-01-01 make it visible that every row overwrites both
            // fields: with 0 when the number does not parse and with 1900-01-01 when the date does
            // not parse or is absent.
            var c = new capteur { Param1 = p, alarmSentValue = 9, alarmSentDate = new DateTime(2020, 1, 1) };
            c.metArgument();
            Assert.Equal(value, c.alarmSentValue);
            Assert.Equal(DateTime.Parse(date), c.alarmSentDate);
        }

        static SElementRights R(int u, int r) { return new SElementRights { _userID = u, _right = r }; }

        [Fact]
        public void ScheduleGroups_PackUnpack_RoundTrip()
        {
            var g = new ScheduleGroups { Flags = 5, jobStats = 9, statsConfig = "cfg" };
            g.slRightL = new List<SElementRights> { R(12, 34), R(45, 67) };
            g.slRightL1.Add(R(1, 2));
            g.faitArgument();
            // Trace: slRightL becomes "12:34,45:67" as userID:right pairs under key 1, Flags 5
            // goes under key 2, slRightL1 under 3, jobStats under 4 and statsConfig under 5.
            Assert.Equal("1,12:34,45:67¤2,5¤3,1:2¤4,9¤5,cfg", g.paramSEI);
            var r = new ScheduleGroups { paramSEI = g.paramSEI };
            r.putArgument();
            Assert.Equal(67, r.slRightL[1]._right);
            r.faitArgument();
            Assert.Equal(g.paramSEI, r.paramSEI);
        }

        [Fact]
        public void ScheduleGroups_PutArgument_SkipsBadPiecesAndResets()
        {
            var g = new ScheduleGroups { paramSEI = "1,12:34,bad,45:67¤2,x¤5,c", Flags = 3, jobStats = 2 };
            g.slRightL1.Add(R(1, 1));
            g.putArgument();
            g.faitArgument();
            // "bad" is dropped from the list, and "x" leaves Flags at 0, so key 2 vanishes. The
            // slRightL1 entry and jobStats 2 are reset because their keys are absent, so keys 3
            // and 4 vanish too.
            Assert.Equal("1,12:34,45:67¤5,c", g.paramSEI);
        }

        static ScheduleGroups MakeGroup()
        {
            var g = new ScheduleGroups { compteur = 1, level = 2, name = "G", title = "T", paramSEI = "2,5", loaded = true };
            g.seil.Add(new SEItem { MediaItemID = 7, order = 1 });
            return g;
        }

        [Theory]
        [InlineData("none", true, true)]
        [InlineData("item", false, true)]
        [InlineData("loaded", false, true)]
        [InlineData("title", false, false)]
        [InlineData("copyForCompare", false, true)]
        public void ScheduleGroups_Compare_AndCompareForProperties(string change, bool same, bool sameProps)
        {
            // compare sees item contents and the loaded flag, compareForProperties ignores both
            // but sees title, and a copyForCompare result passes both.
            ScheduleGroups a = MakeGroup(), b = MakeGroup();
            switch (change)
            {
                case "item": b.seil[0].MediaItemID = 8; break;
                case "loaded": b.loaded = false; break;
                case "title": b.title = "U"; break;
                case "copyForCompare": b = a.copyForCompare(); break;
            }
            Assert.Equal(same, a.compare(b));
            Assert.Equal(sameProps, a.compareForProperties(b));
        }

        [Fact]
        public void RoomEvent_PackUnpackAndCopie()
        {
            var e = new TVTRoomTVToolsEventBDD { title = "Meet", consentName = "Bob", consentId = 4, consentDate = new DateTime(2024, 3, 5, 9, 30, 0) };
            e.myRecurBooking = new recurBooking { recurrenceType = 2, weeklyEvery = 1, endAfter = 5, startDate = "2024-03-05" };
            e.faitArgument();
            // consentDate is packed as yyyy/MM/dd HH:mm:ss under 18, and the recurBooking fields
            // go under keys 1, 3, 15 and 16.
            Assert.Equal("1,2¤3,1¤15,5¤16,2024-03-05¤18,2024/03/05 09:30:00¤19,Bob¤20,4", e.Param1);
            var c = e.copie();
            Assert.NotSame(e.myRecurBooking, c.myRecurBooking);
            Assert.Equal("", c.consentName);
            c.putArgument();
            Assert.Equal("Bob", c.consentName);
            c.faitArgument();
            Assert.Equal(e.Param1, c.Param1);
        }

        [Theory]
        [InlineData("16,2024-03-05¤17,2024-03-06", false)]  // dates alone make no recurrence
        [InlineData("14,x", true)]                          // bad value still creates it
        public void RoomEvent_PutArgument_RecurBookingOnlyFromNumericSlots(string p, bool recur)
        {
            var e = new TVTRoomTVToolsEventBDD { Param1 = p, myRecurBooking = new recurBooking { endAfter = 3 } };
            e.putArgument();
            // Keys 16 and 17 alone leave myRecurBooking null, dropping the preset instance; a
            // numeric-slot key, even with an unreadable value, yields one whose endMode is 0.
            Assert.Equal(recur, e.myRecurBooking != null);
            if (recur) Assert.Equal(0, e.myRecurBooking.endMode);
        }
    }
}
