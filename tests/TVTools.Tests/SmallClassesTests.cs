/*
 * Checks small classes in memory, with no database. It covers the client list that keeps one
 * master and drops stale clients, the merging of reports that share a level, and deep copy and
 * compare of IPTV locations and devices. It also covers the XML round trip of a technician's extra
 * data, including what happens on empty or broken XML.
 */
using System;
using System.Collections.Generic;
using QuaviZo.sources;
using Xunit;

namespace TVTools.Tests
{
    // ClientSynchroHead, reportCpHead, IPTV classes, EveryWhereTechnicien.
    public class SmallClassesTests
    {
        /// <summary>
        /// Builds a client whose last request lies ageSeconds in the past, so each case controls
        /// which clients count as expired.
        /// </summary>
        static ClientSynchro C(int id, bool master, int ageSeconds, string ip)
        {
            return new ClientSynchro { Id = id, IsMaster = master, LastRequestTime = DateTime.Now.AddSeconds(-ageSeconds), ip = ip };
        }

        // c (120 s old) is kept only because isIDInList refreshes it.
        [Theory]
        [InlineData(0, true, "1,a;0,b;0,c")]  // second master demoted
        [InlineData(61, false, "1,b;0,c")]    // expired master dropped, first one promoted
        public void ClientSynchro_RefreshExpireAndKeepOneMaster(int ageA, bool bMaster, string expected)
        {
            var h = new ClientSynchroHead();
            h.diffs.AddRange(new[] { C(1, true, ageA, "a"), C(2, bMaster, 0, "b"), C(3, false, 120, "c") });
            // Looking up 3 refreshes its time; without this call, c would be dropped as expired in
            // both cases.
            Assert.True(h.isIDInList(3));
            // An unknown id gives false and adds no entry; no 9 appears in the expected list.
            Assert.False(h.isIDInList(9));
            h.refaitListSynchro();
            // listSynchro holds one "flag,ip" pair per kept client, separated by ';', with flag 1
            // only for the master.
            Assert.Equal(expected, h.listSynchro);
        }

        [Fact]
        public void ReportCpHead_MergesFirstInfoBySameLevel()
        {
            var h = new reportCpHead();
            // Reports with the same level merge: the third report adds only its first info, "z",
            // to the first item, and "w" is dropped. Level 2 stays a separate item, so there are
            // two items.
            h.ajouteReportCp(new reportCp { level = 1, infos = new List<string> { "x" } });
            h.ajouteReportCp(new reportCp { level = 2, infos = new List<string> { "y" } });
            h.ajouteReportCp(new reportCp { level = 1, infos = new List<string> { "z", "w" } });
            Assert.Equal(2, h.items.Count);
            Assert.Equal(new[] { "x", "z" }, h.items[0].infos);
        }

        static IPTVLocation Loc()
        {
            var l = new IPTVLocation { compteur = 4, name = "101", namePMS = "P101", description = "d" };
            l.idDevices.AddRange(new[] { 1, 2 });
            // The location holds a list and a nested client, so the copy test can check that both
            // are copied deeply, not shared.
            l.client = new IPTVClient2 { civilite = 1, firstName = "Ann", lastName = "Smith", arrivalDate = "2024-03-05" };
            return l;
        }

        [Fact]
        public void IPTV_CopyIsEqualAndIndependent()
        {
            var l = Loc();
            var c = l.copy();
            Assert.True(l.compare(c));
            // The copy resets compteur to 0 yet still compares equal, so compare does not look at
            // compteur; the last case of the theory confirms this.
            Assert.Equal(0, c.compteur);
            c.client.lastName = "Other";
            // Changing the copy's client and device list leaves the original alone.
            c.idDevices.Add(3);
            Assert.Equal("Smith", l.client.lastName);
            Assert.Equal(2, l.idDevices.Count);
            var d = new IPTVDevice { compteur = 2, name = "tv", description = "lobby" };
            var dc = d.copy();
            Assert.True(d.compare(dc));
            dc.description = "bar";
            // Device compare does look at description.
            Assert.False(d.compare(dc));
        }

        [Theory]
        [InlineData("deviceOrder", false)]
        [InlineData("lastNameCase", false)]
        [InlineData("namePMS", false)]
        [InlineData("compteur", true)]
        public void IPTV_CompareFindsDifference(string change, bool equal)
        {
            IPTVLocation a = Loc(), b = Loc();
            switch (change)
            {
                // Compare is sensitive to the order of the device ids and to the case of the
                // client's last name.
                case "deviceOrder": b.idDevices.Reverse(); break;
                case "lastNameCase": b.client.lastName = "smith"; break;
                case "namePMS": b.namePMS = "X"; break;
                case "compteur": b.compteur = 9; break;
            }
            Assert.Equal(equal, a.compare(b));
        }

        [Fact]
        public void Technicien_SetExtraGetFromExtra_RoundTripAndNull()
        {
            var t = new EveryWhereTechnicien { ETExtra = new EveryWhereTechnicienExtra { compteur = 3, truc = 7 } };
            // setExtra writes ETExtra as XML into Extra; a null ETExtra gives an empty string.
            t.setExtra();
            Assert.Contains("<truc>7</truc>", t.Extra);
            var r = new EveryWhereTechnicien { Extra = t.Extra };
            r.getFromExtra();
            Assert.Equal(7, r.ETExtra.truc);
            Assert.Equal(3, r.ETExtra.compteur);
            t.ETExtra = null;
            t.setExtra();
            Assert.Equal("", t.Extra);
        }

        [Theory]
        [InlineData("")]
        [InlineData("<EveryWhereTechnicienExtra><truc>")]
        public void Technicien_GetFromExtra_BadOrEmptyGivesDefault(string extra)
        {
            // ETExtra starts with truc 5. getFromExtra replaces it with a default object (truc 0)
            // when Extra is empty or not valid XML, and does not throw.
            var t = new EveryWhereTechnicien { Extra = extra, ETExtra = new EveryWhereTechnicienExtra { truc = 5 } };
            t.getFromExtra();
            Assert.Equal(0, t.ETExtra.truc);
            if (extra != "")
                Assert.NotNull(Assert.Throws<Exception>(() => EveryWhereTechnicien.DeserializeExtra(extra)).InnerException);
        }
    }
}
