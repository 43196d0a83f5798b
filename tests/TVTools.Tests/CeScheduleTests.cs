/*
 * Tests schedules in the CE database. A Schedule holds SElements, which hold SEItems, and a
 * valiseAModif batch sent to effectueModifs creates, updates or deletes all three levels at once.
 * Reads go through readAllSEItemOfSElement for one element's items, and through
 * chercheSemaine(date, level, count, mode) for a run of days. The tests check the STypeTrouve and
 * TrouveCompteurS values that each day of that run carries. Save relies on the batch writing
 * counters back into the objects passed in, so tests keep using s.CompteurS and se.CompteurSE
 * afterwards.
 */
using System;
using System.Collections.Generic;
using QuaviZo.sources;
using Xunit;

namespace TVTools.Tests
{
    /// <summary>Week lookup, demo date shift, "schedule exists?"; schedule batch edit and item reads (CE).</summary>
    public class CeScheduleTests : IClassFixture<CeDatabase>
    {
        // one database for the class: each test works on its own schedule level
        readonly CeDatabase ce;
        public CeScheduleTests(CeDatabase ce) { this.ce = ce; }

        internal static Schedule NewSchedule(string name, DateTime day, int type, int level, params SElement[] elements)
        {
            var s = new Schedule { SName = name, SDay = day, SType = type, SLevel = level };
            s.sel.AddRange(elements);
            return s;
        }

        internal static SElement NewElement(string name, int fromHour, params SEItem[] items)
        {
            // Each element spans fromHour to fromHour + 1:30 on 1900-01-01, so
            // NewElement("morning", 8) runs from 08:00 to 09:30.
            var se = new SElement { SEName = name, _StartTime = new DateTime(1900, 1, 1, fromHour, 0, 0), _EndTime = new DateTime(1900, 1, 1, fromHour + 1, 30, 0) };
            se._seil.AddRange(items);
            return se;
        }

        internal static SEItem NewItem(int media, int order, string param = "")
        {
            // Derived fields make items recognisable on read-back: media 30 gives a duration of
            // 300 and the condition "c30".
            return new SEItem { MediaItemID = media, order = order, typeSEI = 1, _duration = 10 * media, _paramSEI = param, _condSEI = "c" + media };
        }

        Schedule Save(Schedule s)
        {
            var v = new valiseAModif();
            v.sl.Add(s);
            // Sends a batch holding this one schedule with its elements and items, then requires
            // error to stay null.
            ce.Db.effectueModifs(v, 1);
            Assert.Null(ce.Db.error);
            return s;
        }

        [Fact]
        public void batch_creates_schedule_element_items_and_they_come_back()
        {
            Schedule s = Save(NewSchedule("week", new DateTime(1900, 2, 1), 0, 11,
                NewElement("morning", 8, NewItem(30, 2, new string('p', 600)), NewItem(20, 1))));
            SElement se = s.sel[0];
            Assert.True(s.CompteurS > 0 && se.CompteurSE > 0);
            List<SEItem> items = ce.Db.readAllSEItemOfSElement(se.CompteurSE);
            Assert.Equal(new[] { 20, 30 }, items.ConvertAll(i => i.MediaItemID));
            Assert.Equal(se.CompteurSE, items[1].SEID);
            Assert.Equal(300, items[1]._duration);
            Assert.Equal("c30", items[1]._condSEI);
            Assert.Equal(600, items[1]._paramSEI.Length);

            // Level 11, starting 1900-02-01, two days in mode 2. The first entry is the schedule
            // saved above.
            Schedule back = ce.Db.chercheSemaine(new DateTime(1900, 2, 1), 11, 1, 2)[0];
            Assert.Equal("week", back.SName);
            // SDValid was never set, yet it reads back as 1901-01-01.
            Assert.Equal(new DateTime(1901, 1, 1), back.SDValid);
            Assert.Equal("morning", back.sel[0].SEName);
            Assert.Equal(new DateTime(1900, 1, 1, 9, 30, 0), back.sel[0]._EndTime);
            Assert.Equal(2, back.sel[0]._seil.Count);
        }

        [Fact]
        public void batch_updates_skips_linked_items_and_reinserts_missing_rows()
        {
            Schedule s = Save(NewSchedule("a", new DateTime(1900, 2, 2), 0, 12, NewElement("e", 8, NewItem(1, 1))));
            SElement se = s.sel[0];
            SEItem item = se._seil[0];
            var v = new valiseAModif();
            s.SName = "renamed";
            v.sl.Add(s);
            se.SEName = "e2";
            item._duration = 99;
            // An item with lie set is appended to the element but is not stored: the read below
            // finds only media 1 and 3.
            se._seil.Add(new SEItem { MediaItemID = 7, lie = true });
            // v.se and v.sei hold an element and an item whose counters, 9999 and 8888, match no
            // row. The save inserts them and replaces the counters, as the asserts below check.
            v.se.Add(new SElement { CompteurSE = 9999, SEName = "lost", ScheduleID = s.CompteurS });
            v.sei.Add(new SEItem { CompteurSEI = 8888, SEID = se.CompteurSE, MediaItemID = 3, order = 5 });
            ce.Db.effectueModifs(v, 1);
            Assert.Null(ce.Db.error);

            Assert.NotEqual(9999, v.se[0].CompteurSE);
            Assert.NotEqual(8888, v.sei[0].CompteurSEI);
            List<SEItem> items = ce.Db.readAllSEItemOfSElement(se.CompteurSE);
            Assert.Equal(new[] { 1, 3 }, items.ConvertAll(i => i.MediaItemID));
            Assert.Equal(item.CompteurSEI, items[0].CompteurSEI);
            Assert.Equal(99, items[0]._duration);
            Schedule back = ce.Db.chercheSemaine(new DateTime(1900, 2, 2), 12, 1, 2)[0];
            Assert.Equal("renamed", back.SName);
            // The reinserted element "lost" comes back before "e2".
            Assert.Equal(new[] { "lost", "e2" }, back.sel.ConvertAll(e => e.SEName));
        }

        [Fact]
        public void batch_deletes_cascade_from_schedule_and_element()
        {
            Schedule s1 = Save(NewSchedule("one", new DateTime(1900, 2, 3), 0, 13,
                NewElement("x", 8, NewItem(1, 1), NewItem(2, 2)), NewElement("y", 10, NewItem(3, 1))));
            Schedule s2 = Save(NewSchedule("two", new DateTime(1900, 2, 4), 0, 13, NewElement("z", 8, NewItem(4, 1))));
            var v = new valiseAModif();
            // One batch deletes one item of element x, all of element y, and the whole of schedule
            // two.
            v.SEItemAVirer.Add(s1.sel[0]._seil[0].CompteurSEI);
            v.SElementAVirer.Add(s1.sel[1].CompteurSE);
            v.ScheduleAVirer.Add(s2.CompteurS);
            ce.Db.effectueModifs(v, 1);
            Assert.Null(ce.Db.error);

            Assert.Equal(new[] { 2 }, ce.Db.readAllSEItemOfSElement(s1.sel[0].CompteurSE).ConvertAll(i => i.MediaItemID));
            Assert.Empty(ce.Db.readAllSEItemOfSElement(s1.sel[1].CompteurSE));
            // Deleting a schedule or an element also removes its items, so both reads give an
            // empty list, while element 0 gives null.
            Assert.Empty(ce.Db.readAllSEItemOfSElement(s2.sel[0].CompteurSE));
            Assert.Null(ce.Db.readAllSEItemOfSElement(0));
            List<Schedule> week = ce.Db.chercheSemaine(new DateTime(1900, 2, 3), 13, 2, 2);
            Assert.Equal(new[] { "x" }, week[0].sel.ConvertAll(e => e.SEName));
            // 1900-02-04 lost its only schedule, so its entry in the week is null.
            Assert.Null(week[1]);
        }

        [Fact]
        public void normalized_week_falls_back_to_the_generic_schedule_loaded_once()
        {
            Schedule generic = Save(NewSchedule("generic", new DateTime(1900, 1, 1), 1, 14, NewElement("g", 8, NewItem(1, 1))));
            Schedule tuesday = Save(NewSchedule("tuesday", new DateTime(1900, 2, 2), 0, 14, NewElement("t", 8)));
            Save(NewSchedule("other level", new DateTime(1900, 2, 3), 0, 15));

            // a week from Sunday (1900-02-07): Sunday, Monday, Tuesday, Wednesday
            List<Schedule> week = ce.Db.chercheSemaine(new DateTime(1900, 2, 7), 14, 4, 2);
            // The day after 1900-02-07 is read as 1900-02-01, which has no schedule: index 1 gets
            // STypeTrouve 4, TrouveCompteurS 0 and no elements. Index 2 finds "tuesday", dated
            // 1900-02-02, with STypeTrouve 0. Index 3's own day holds only a level 15 schedule, so
            // it gets the generic one. The first use of the generic schedule, at index 0, has
            // STypeTrouve 3 and its element loaded.
            Assert.Equal(4, week.Count);
            Assert.Equal(generic.CompteurS, week[0].CompteurS);
            Assert.Equal(3, week[0].STypeTrouve);
            Assert.Single(week[0].sel);
            Assert.Equal(4, week[1].STypeTrouve);
            Assert.Equal(0, week[1].TrouveCompteurS);
            Assert.Empty(week[1].sel);
            Assert.Equal(tuesday.CompteurS, week[2].CompteurS);
            Assert.Equal(0, week[2].STypeTrouve);
            Assert.Equal(generic.CompteurS, week[3].CompteurS);

            // mode 1: the generic day repeated
            List<Schedule> days = ce.Db.chercheSemaine(DateTime.Today, 14, 3, 1);
            Assert.Equal(new[] { 0, 4, 4 }, days.ConvertAll(d => d.STypeTrouve));
            // Level 15 has no generic schedule, and the result is a single null entry, not three.
            Assert.Equal(new List<Schedule> { null }, ce.Db.chercheSemaine(DateTime.Today, 15, 3, 1));
        }

        [Fact]
        public void dated_week_uses_the_day_then_the_weekday_default_then_the_generic_one()
        {
            var monday = new DateTime(2024, 3, 4);
            // The generic schedule has SType 1. The defaults named for Tuesday and Wednesday below
            // use SType 3 and 4.
            Schedule generic = Save(NewSchedule("generic", new DateTime(2024, 1, 1), 1, 16));
            Schedule tuesdays = Save(NewSchedule("tuesdays", new DateTime(2024, 1, 1), 3, 16));
            Schedule expired = NewSchedule("old wednesdays", new DateTime(2024, 1, 1), 4, 16);
            // The Wednesday default expired on 2024-02-01, before the week of 2024-03-04, so
            // Wednesday gets the generic schedule with STypeTrouve 4.
            expired.SDValid = new DateTime(2024, 2, 1);
            Save(expired);
            Schedule day = Save(NewSchedule("thursday", monday.AddDays(3), 0, 16));
            var redirect = NewSchedule("friday", monday.AddDays(4), 0, 16);
            // Friday's own schedule points at the Tuesday default through SDefaultSchedule. The
            // result shows that default's counter with STypeTrouve 4 and TrouveCompteurS 1.
            redirect.SDefaultSchedule = tuesdays.CompteurS;
            Save(redirect);

            List<Schedule> week = ce.Db.chercheSemaine(monday, 16, 5, 0);
            // Expected, Monday to Friday: generic (3), Tuesday default (2), generic (4),
            // Thursday's own schedule (0), and the redirect to the Tuesday default (4).
            Assert.Equal(new[] { generic.CompteurS, tuesdays.CompteurS, generic.CompteurS, day.CompteurS, tuesdays.CompteurS },
                week.ConvertAll(s => s.CompteurS));
            Assert.Equal(new[] { 3, 2, 4, 0, 4 }, week.ConvertAll(s => s.STypeTrouve));
            Assert.Equal(1, week[4].TrouveCompteurS);
        }

        [Fact]
        public void demo_shift_and_schedule_exists_with_delete()
        {
            Schedule s = Save(NewSchedule("demo", new DateTime(1900, 1, 1), 0, 17, NewElement("d", 8, NewItem(1, 1))));
            Assert.Equal(s.CompteurS, ce.Db.trouveSiScheduleExiste(1, "", 17, false));
            Assert.Equal(0, ce.Db.trouveSiScheduleExiste(1, "", 18, false));

            ce.Db.modifieScheduleDemo(s.CompteurS);
            Assert.Null(ce.Db.error);
            int dow = (int)DateTime.Now.DayOfWeek;
            // The type runs from 10 on Monday to 16 on Sunday. For example, on a Wednesday dow is
            // 3, so type is 12.
            int type = 10 + (dow == 0 ? 6 : dow - 1);
            // After the shift, the schedule is no longer found as type 1. With today's type it is
            // found only when the last argument is true.
            Assert.Equal(0, ce.Db.trouveSiScheduleExiste(1, "", 17, false));
            Assert.Equal(s.CompteurS, ce.Db.trouveSiScheduleExiste(type, "", 17, true));
            Assert.Equal(0, ce.Db.trouveSiScheduleExiste(type, "", 17, false));
            // The shift also empties the element's items.
            Assert.Empty(ce.Db.readAllSEItemOfSElement(s.sel[0].CompteurSE));
        }
    }
}
