/*
 * Tests the EveryWhere data layer on SQL Server through the shared EveryWhereSqlDatabase fixture.
 * The areas covered are devices and player PCs (registered, capped, renamed and moved), companies
 * with their keys and hierarchy, the numbered text commands of sendCommandDatabase, customers, and
 * options, login and schema upgrade. xUnit builds the fixture once for the class, so every test
 * makes its own companies under Root through AddCompany and keeps apart from the others by company
 * id. The constructor empties Computers before every test, so each device test starts from zero
 * rows. Most checks go through the layer's own calls; raw SQL only reads the schema version.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using everyWhereDatabase;
using QuaviZo.sources;
using Xunit;

namespace TVTools.Tests
{
    /// <summary>The EveryWhere layer (devices, player PCs, companies, options) on SQL Server (typeDB 2).</summary>
    public class EveryWhereSqlTests : IClassFixture<EveryWhereSqlDatabase>
    {
        /// <summary>
        /// Shared by all tests of this class, so companies, customers and options written by one
        /// test are still there in the next.
        /// </summary>
        readonly EveryWhereSqlDatabase db;
        readonly TVToolsEveryWhereDatabase evw;

        public EveryWhereSqlTests(EveryWhereSqlDatabase db)
        {
            this.db = db;
            evw = db.Evw;
            // Without this, devices left by an earlier test would count toward the cap in
            // third_new_device_is_refused.
            db.Sql("DELETE FROM Computers;"); // the device caps count the whole table
        }

        /// <summary>
        /// Wraps findDevice with fixed extra arguments. level goes in as the requested schedule
        /// level and comes back as the stored one. The returned text is the device id, or "0" when
        /// refused. The numeric level output is discarded.
        /// </summary>
        string Find(int type, string name, string code, int company, ref string level, out bool setIP, out string err, string ipC = "1.2.3.4")
        {
            err = "";
            setIP = false;
            int lvl = 0;
            return evw.findDevice(type, name, code, "aa", "10.0.0.2", "5", ref level, company, ipC, ref setIP, ref lvl, "", "", "", ref err);
        }

        [Fact]
        public void device_registered_then_found_again()
        {
            int co = db.AddCompany(db.Root, "E1");
            string level = "L1", err;
            bool setIP;
            // The first sight of tv1 with code MC1 in this company registers it: a nonzero id, no
            // error, and setIP true.
            string id = Find(2, "tv1", "MC1", co, ref level, out setIP, out err);
            Assert.Equal("", err);
            Assert.NotEqual("0", id);
            Assert.True(setIP);

            // A different level is asked for on a device that is already known.
            level = "L2";
            Assert.Equal(id, Find(2, "TV1", "MC1", co, ref level, out setIP, out err)); // the name in another case
            Assert.Equal("", err);
            Assert.Equal("L1", level); // the stored schedule level wins

            var t = new TVToolsResponseComputersEVW();
            // findPlayerPC matches on id and machine code together; it returns the stored name and
            // fills t with the company and the level text in S1.
            Assert.Equal("tv1", evw.findPlayerPC(int.Parse(id), "MC1", ref t, ref err));
            Assert.Equal(co, t.company_ID);
            Assert.Equal("L1", t.S1);
            // The same id with a code that does not match gives an empty name and an error that
            // starts with the id.
            Assert.Equal("", evw.findPlayerPC(int.Parse(id), "other", ref t, ref err));
            Assert.StartsWith("cannot find PlayerPC in Database for id=" + id, err);
            Assert.Equal(2, evw.getDeviceSQL(int.Parse(id), ref err).type);
            // Id 0 matches no row, so the result is null rather than an exception.
            Assert.Null(evw.getDeviceSQL(0, ref err));
        }

        // The licence key is refused (extraitMatru), so the unlicensed cap of 2 devices applies, keyed or not.
        [Theory]
        [InlineData("findDevice", null)]
        [InlineData("findDevice", "SOME-KEY")]
        [InlineData("findAndroid", null)]
        [InlineData("insertPlayerPC", null)]
        public void third_new_device_is_refused(string call, string key)
        {
            // The cap counts the whole Computers table, which the constructor emptied, so the
            // count starts at zero whatever company is used.
            int co = db.AddCompany(db.Root, "Cap");
            string err = "";
            // Only the SOME-KEY case stores a key, so the same limit is checked with and without
            // one.
            if (key != null) evw.changeKeySQL(co, key, ref err);
            string[] ids = new string[3];
            for (int i = 0; i < 3; i++)
            {
                bool setIP = false;
                string level = "";
                err = "";
                // The first device is type 2 and the next ones type 5, so the cap counts devices
                // of different types together.
                if (call == "findDevice") ids[i] = Find(i == 0 ? 2 : 5, "dev" + i, "MC" + i, co, ref level, out setIP, out err);
                else if (call == "findAndroid") ids[i] = evw.findAndroid("dev" + i, "MC" + i, "aa", co, "1.2.3.4", ref setIP, ref err);
                else ids[i] = evw.insertPlayerPCSQL("MC" + i, "dev" + i, 2, co, ref err);
                // The first two of the three calls must succeed; the third is checked after the
                // loop.
                if (i < 2) Assert.NotEqual("0", ids[i]);
            }
            Assert.Equal("0", ids[2]);
            Assert.Contains("too many", err);
            // The refusal text reports the count against the limit, here 2 of 2.
            Assert.Contains("(2/2)", err);
            // The refused device left no row: only two are listed for the company.
            Assert.Equal(2, evw.getPlayerPCList1SQL(new[] { co }, ref err).Count);
        }

        [Fact]
        public void same_name_with_another_unique_id_is_refused()
        {
            int co = db.AddCompany(db.Root, "Clash");
            string level = "L1", err;
            bool setIP;
            Find(2, "tv1", "MC1", co, ref level, out setIP, out err);
            // A second device with the same name and another machine code in the same company gets
            // "0", an error, and setIP false.
            Assert.Equal("0", Find(2, "tv1", "MC2", co, ref level, out setIP, out err));
            Assert.Contains("same device name, but not the same uniqueID", err);
            Assert.False(setIP);
            Find(2, "tv1", "", co, ref level, out setIP, out err); // no code: the placeholder "Android" passes
            Assert.Equal("", err);

            err = "";
            // findAndroid applies the same name and code check to its own devices.
            evw.findAndroid("tvA", "MA1", "aa", co, "", ref setIP, ref err);
            Assert.Equal("0", evw.findAndroid("tvA", "MA2", "aa", co, "", ref setIP, ref err));
            Assert.Contains("same device name, but not the same uniqueID", err);
        }

        [Fact]
        public void player_pcs_saved_listed_and_moved()
        {
            int co = db.AddCompany(db.Root, "E2"), co2 = db.AddCompany(db.Root, "E2b");
            string err = "";
            // The ¤ in the name is not kept as is: the list later finds this device under pc-a,
            // and a second insert with pc and MC1 returns the same id.
            int id = int.Parse(evw.insertPlayerPCSQL("MC1", "pc¤a", 3, co, ref err));
            Assert.Equal(id.ToString(), evw.insertPlayerPCSQL("MC1", "pc", 3, co, ref err)); // known name and code
            // A type 1 device, kept out of the string list checked at the end of this test.
            int idPC = int.Parse(evw.insertPlayerPCSQL("MC9", "desk", 1, co, ref err));
            // The full record is read first, so saveComputerSQL writes back every field, including
            // the three changed ones.
            TVToolsResponseComputersEVW t = evw.getPlayerPCSQL(id, ref err);
            t.MaintenanceType = 3;
            t.MaintenanceLogin = "admin";
            t.S6 = "six";
            Assert.True(evw.saveComputerSQL(t, ref err));
            // The name and the schedule level have their own updates; 8 and Lobby come back in
            // level and S1.
            Assert.True(evw.saveComputerNameSQL(id, "pc1b", ref err));
            Assert.True(evw.saveComputerScheduleLevelSQL(id, 8, "Lobby", ref err));
            // The activity update runs last, and the listed S3 must then end with ", Stop".
            evw.metAJourDateDerniereActiviteSQL(id, true, ref err);
            Assert.Equal("", err);

            TVToolsResponseComputersEVW back = evw.getPlayerPCList1SQL(new[] { co }, ref err).Find(c => c.counterID == id);
            Assert.Equal("pc1b", back.PCName);
            Assert.Equal("MC1", back.machineCode);
            Assert.Equal(3, back.MaintenanceType);
            Assert.Equal("admin", back.MaintenanceLogin);
            Assert.Equal("six", back.S6);
            Assert.Equal(8, back.level);
            Assert.Equal("Lobby", back.S1);
            Assert.EndsWith(", Stop", back.S3);

            // The device is found by id and code, renamed and moved to co2; moved¤x then shows as
            // moved in the string list.
            evw.updatePlayerPC(id, "MC1", "moved¤x", co2, ref err);
            Assert.Equal("", err);
            // The id of the pc¤a device is found through its listed name.
            int idA = evw.getPlayerPCList1SQL(new[] { co }, ref err).Find(c => c.PCName == "pc-a").counterID;
            // the string list: the refresh delay, then name!id!company of each device but the PCs (type 1)
            Assert.Equal("60!pc-a!" + idA + "!" + co + "!moved!" + id + "!" + co2, evw.getPlayerPCListSQL(new[] { co, co2 }, ref err));
            // The type 1 PC is absent from the string list but is still read by getDeviceSQL.
            Assert.Equal("desk", evw.getDeviceSQL(idPC, ref err).PCName);
        }

        [Fact]
        public void companies_keys_and_hierarchy()
        {
            // A chain Root > B > C > D, each added under the one before.
            int b = db.AddCompany(db.Root, "B", "pb"), c = db.AddCompany(b, "C", "pc"), d = db.AddCompany(c, "D", "pd");
            string err = "";
            Assert.Contains(d, evw.getCompaniesListEVW(db.Root, ref err).id); // top level: all
            TVToolsResponseGetCompaniesEVW sub = evw.getCompaniesListEVW(b, ref err);
            // From B, the list holds B and every company below it, and each master sits at the
            // same index as its company.
            Assert.Equal(new[] { b, c, d }, sub.id.ToArray());
            Assert.Equal(new[] { db.Root, b, c }, sub.master.ToArray());
            // An unknown master gives a result with its error field set instead of an exception.
            Assert.Equal("cannot find master company", evw.getCompaniesListEVW(99999, ref err).error);

            Assert.Equal("0", evw.searchKey(b, ref err)); // no key yet
            evw.changeKeySQL(b, "KEY-B", ref err);
            Assert.Equal("KEY-B", evw.searchKey(b, ref err));
            // An unknown company also gives "0".
            Assert.Equal("0", evw.searchKey(99999, ref err));

            // ConnectSQL takes the password first and the name second, and returns the company id
            // once the new name and password are stored.
            evw.changeCompanySQL(c, "C2", "new", ref err);
            Assert.Equal(c.ToString(), evw.ConnectSQL("new", "C2", ref err));
            // An unknown id gives "0" here without setting err.
            Assert.Equal("0", evw.findCompanyRegisterPasswordSQL(99999, ref err));
            Assert.Equal("", err);

            Assert.True(evw.forceCompanySQL("Only", "one", "K", ref err)); // every row
            // D, two levels below B, now carries key K.
            Assert.Equal("K", evw.searchKey(d, ref err));
            // With every row sharing the same name and password, ConnectSQL still finds a company.
            Assert.NotEqual("0", evw.ConnectSQL("one", "Only", ref err));
            Assert.All(evw.getCompaniesListEVW(b, ref err).name, n => Assert.Equal("Only", n));
        }

        [Fact]
        public void database_commands()
        {
            string err = "";
            int co = db.AddCompany(db.Root, "Cmd", "pw");
            // Command 5 with a company id answers with com:5! followed by that company's password.
            Assert.Equal("com:5!pw", evw.sendCommandDatabase("5!" + co, ref err));
            // Command 2 sets a new name and password; command 5 then shows pw2.
            Assert.StartsWith("ok", evw.sendCommandDatabase("2!" + co + "!Cmd2!pw2", ref err));
            Assert.Equal("com:5!pw2", evw.sendCommandDatabase("5!" + co, ref err));

            string id1 = evw.insertPlayerPCSQL("MC1", "pc1", 1, co, ref err);
            string id2 = evw.insertPlayerPCSQL("MC2", "pc2", 1, co, ref err);
            // pc3 goes to company 0, so that command 6 can remove it further down.
            evw.insertPlayerPCSQL("MC3", "pc3", 3, 0, ref err);
            // Command 8 looks up a device by name.
            Assert.Equal("com:8!found", evw.sendCommandDatabase("8!pc1", ref err));
            // Command 4 deletes the devices whose ids are listed with commas.
            Assert.Equal("ok", evw.sendCommandDatabase("4!" + id1 + "," + id2, ref err));
            Assert.Equal("com:8!not found", evw.sendCommandDatabase("8!pc1", ref err));
            Assert.Equal("com:8!not found", evw.sendCommandDatabase("8!pc2", ref err));
            Assert.Equal("ok", evw.sendCommandDatabase("6!", ref err)); // devices of company 0
            Assert.Equal("com:8!not found", evw.sendCommandDatabase("8!pc3", ref err));

            // Command 3 deletes the company, so command 5 then reports its id as not found.
            Assert.Equal("ok", evw.sendCommandDatabase("3!" + co, ref err));
            Assert.StartsWith("com:5!error:id not found", evw.sendCommandDatabase("5!" + co, ref err));
            // None of these commands set err, even the ones that answer with an error.
            Assert.Equal("", err);
        }

        // On SQL a new company needs an existing master: none (0) or an unknown one is refused.
        [Theory]
        [InlineData(0, "error:invalid_master_id", "Invalid master company ID")]
        [InlineData(99999, "error:master_not_found", "Master company not found: 99999")]
        public void new_company_needs_an_existing_master(int master, string answer, string error)
        {
            string err = "";
            // The answer carries a short error code, while err carries the readable text.
            Assert.Equal(answer, evw.sendCommandDatabase("1!" + master + "!Orphan!pw", ref err));
            Assert.StartsWith(error, err);
        }

        [Fact]
        public void customers_listed_saved_and_deleted()
        {
            string err = "";
            var c1 = new TVToolsResponseCustomerEVW { FirstName = "Zoe", LastName = "Adams", Status = 2, PIN = "1234", RightStart = new DateTime(2024, 1, 2, 3, 4, 5), kodiLanguage = 4 };
            int id1 = evw.insertCustomerSQL(c1, ref err);
            int id2 = evw.insertCustomerSQL(new TVToolsResponseCustomerEVW { FirstName = "Al", LastName = "Brown", Status = 2 }, ref err);
            int id3 = evw.insertCustomerSQL(new TVToolsResponseCustomerEVW { FirstName = "Bo", LastName = "Carter", Status = 1 }, ref err);
            Assert.Equal("", err);
            // Adams, Brown and Carter, whatever their status.
            Assert.Equal(new[] { id1, id2, id3 }, evw.getCustomerListSQL(0, ref err).ConvertAll(c => c.counter).ToArray()); // by last name
            List<TVToolsResponseCustomerEVW> two = evw.getCustomerListSQL(2, ref err);
            Assert.Equal(new[] { id2, id1 }, two.ConvertAll(c => c.counter).ToArray()); // status 2, by first name
            // two[1] is Zoe: RightStart comes back to the second, and a RightEnd never set reads
            // as null.
            Assert.Equal(new DateTime?[] { new DateTime(2024, 1, 2, 3, 4, 5), null }, new[] { two[1].RightStart, two[1].RightEnd });
            Assert.Equal(new object[] { "1234", 4 }, new object[] { two[1].PIN, two[1].kodiLanguage });

            // The listed record is edited and saved whole. Its status moves from 2 to 1, so it is
            // read back from the status 1 list.
            c1 = two[1];
            c1.Town = "Lyon";
            c1.RightEnd = new DateTime(2025, 6, 7);
            c1.Status = 1;
            Assert.True(evw.saveCustomerSQL(c1, ref err));
            TVToolsResponseCustomerEVW saved = evw.getCustomerListSQL(1, ref err).Find(c => c.counter == id1);
            Assert.Equal(new object[] { "Lyon", new DateTime(2025, 6, 7) }, new object[] { saved.Town, saved.RightEnd });

            // Command 7 deletes the customers whose ids are listed with commas, leaving only Al
            // Brown.
            Assert.Equal("ok", evw.sendCommandDatabase("7!" + id1 + "," + id3, ref err));
            Assert.Equal(new[] { id2 }, evw.getCustomerListSQL(0, ref err).ConvertAll(c => c.counter).ToArray());
        }

        [Fact]
        public void options_login_and_schema()
        {
            string err = "";
            // The options of company 0 are changed in their string and number buffers and saved
            // back.
            TVTOptionsEVW o = evw.chargeOptionsSQL(0, ref err);
            o.bufSX[2] = "three";
            o.bufVX[49] = 50;
            evw.sauveOptionsSQL(o, 0, ref err);
            // After this save err is null, not empty.
            Assert.Null(err);
            Assert.Equal(50, evw.chargeOptionsSQL(0, ref err).bufVX[49]);

            int co = db.AddCompany(db.Root, "Login", "lpw");
            TVToolsEveryWhereDatabase other = db.New();
            Assert.Equal("0", other.ConnectSQL("lpw", "Login", ref err)); // nothing before the options are loaded
            // chargeOptions loads the options saved above: ok becomes 1 and bufSX[2] reads three.
            Assert.True(other.chargeOptions(ref err));
            Assert.Equal(1, other.ok);
            Assert.Equal("three", other.bufSX[2]);
            // With the options loaded, the right password and name give the company id, and a
            // wrong password gives "0".
            Assert.Equal(co.ToString(), other.ConnectSQL("lpw", "Login", ref err));
            Assert.Equal("0", other.ConnectSQL("wrong", "Login", ref err));

            err = "";
            Assert.Equal("0", other.updateDatabaseDefinitionSQL(ref err)); // again: nothing to do
            Assert.Equal("", err);
            // The upgrade run in the fixture leaves the schema at version 20.
            Assert.Equal(20L, Convert.ToInt64(db.Sql("SELECT [version] FROM databaseVersion;")));
            // DoesTableExistSQL and DoesFieldExistSQL take the connection by ref, so it is held in
            // a local variable and opened here.
            var c = new SqlConnection(evw.myConnectionString);
            using (c)
            {
                c.Open();
                Assert.True(evw.DoesTableExistSQL(ref c, "PPCCommands"));
                Assert.True(evw.DoesTableExistSQL(ref c, "RefreshTokens"));
                Assert.False(evw.DoesTableExistSQL(ref c, "NoSuchTable"));
                Assert.True(evw.DoesFieldExistSQL(ref c, "MapBoxMT", "iparam4"));
                Assert.True(evw.DoesFieldExistSQL(ref c, "Customers", "kodiLanguage"));
            }
        }
    }
}
