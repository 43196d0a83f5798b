/*
 * Exercises the EveryWhere layer on SQL Server CE end to end. Each test builds its own database
 * through EveryWhereCeDatabase inside a using block, so every test starts from a new temporary
 * directory that is deleted on dispose. A company is created first with AddCompany, because every
 * device, player PC and command below is tied to a company id. Devices are registered through
 * findDevice (wrapped by Find), findAndroid or insertPlayerPCCE, then read back through
 * getPlayerPCCE, findPlayerPC or getPlayerPCList1CE to check what was stored. Errors come back
 * through a ref string rather than exceptions, so tests reset err or assert on it after the calls.
 */
using System.Data.SqlServerCe;
using everyWhereDatabase;
using QuaviZo.sources;
using Xunit;

namespace TVTools.Tests
{
    /// <summary>The EveryWhere layer (devices, player PCs, companies) on SQL Server CE (typeDB 1).</summary>
    public class EveryWhereCeTests
    {
        // findDevice with the values a player sends; the level, the IP flag and the error come back.
        static string Find(EveryWhereCeDatabase db, int type, string name, string code, int company, ref string level, out bool setIP, out string err,
            string ipC = "1.2.3.4", string mac = "aa", string ipLocal = "10.0.0.2", string free = "5")
        {
            // err and setIP are out parameters, so they must be assigned before the call that
            // takes them by ref; the result written into lvl is never inspected by the tests.
            err = "";
            setIP = false;
            int lvl = 0;
            // The fixed client IP, MAC, local IP and free-space defaults keep each call identical
            // except for what a test overrides, which lets known_device_refresh_and_schedule_level
            // change one value at a time.
            return db.Evw.findDevice(type, name, code, mac, ipLocal, free, ref level, company, ipC, ref setIP, ref lvl, "", "", "", ref err);
        }

        [Fact]
        public void device_registered_then_found_again()
        {
            using (var db = new EveryWhereCeDatabase())
            {
                // Master 0 is the value used for companies without a parent, as in
                // companies_keys_and_hierarchy; the returned id scopes every device call below.
                int co = db.AddCompany(0, "Acme", "pw");
                string level = "L1", err;
                bool setIP;
                // First sighting of tv1 with code MC1: a new row is created, so the id is not "0",
                // err stays empty, and setIP is raised for the newly registered device.
                string id = Find(db, 2, "tv1", "MC1", co, ref level, out setIP, out err);
                Assert.Equal("", err);
                Assert.NotEqual("0", id);
                Assert.True(setIP);

                level = "L2";
                // The same name and code again return the same id instead of adding a row; level
                // goes in as L2 to check that the ref value is overwritten.
                Assert.Equal(id, Find(db, 2, "tv1", "MC1", co, ref level, out setIP, out err));
                Assert.Equal("", err);
                Assert.Equal("L1", level); // the stored schedule level wins

                var t = new TVToolsResponseComputersEVW();
                // findPlayerPC looks a device up by id plus machine code, returns its name and
                // fills t with the company, type and schedule level S1 stored at first
                // registration.
                Assert.Equal("tv1", db.Evw.findPlayerPC(int.Parse(id), "MC1", ref t, ref err));
                Assert.Equal(co, t.company_ID);
                Assert.Equal(2, t.type);
                Assert.Equal("L1", t.S1);
                // t is set to null before the miss, so the lookup is also run with no holder
                // object; the right id with a wrong code returns an empty name and this fixed
                // error text.
                t = null;
                Assert.Equal("", db.Evw.findPlayerPC(int.Parse(id), "other", ref t, ref err));
                Assert.Equal("cannot find PlayerPC in Database2", err);
            }
        }

        // The licence key is refused (extraitMatru), so a company keeps the unlicensed cap of 2 devices,
        // keyed or not; types 2, 4 and 5 share the count of findDevice.
        [Theory]
        [InlineData("findDevice", null)]
        [InlineData("findDevice", "SOME-KEY")]
        [InlineData("findAndroid", null)]
        [InlineData("insertPlayerPC", null)]
        public void third_new_device_is_refused(string call, string key)
        {
            using (var db = new EveryWhereCeDatabase())
            {
                int co = db.AddCompany(0, "Acme", "pw");
                string err = "";
                // In the keyed case the key is stored before any device exists, so all three
                // attempts run against a company that holds a key.
                if (key != null) db.Evw.changeKeyCE(co, key, ref err);
                string[] ids = new string[3];
                for (int i = 0; i < 3; i++)
                {
                    bool setIP = false;
                    err = "";
                    string level = "";
                    // The first device is type 2 and the next two are type 4, so the limit is seen
                    // to count across device types rather than per type.
                    if (call == "findDevice") ids[i] = Find(db, i == 0 ? 2 : 4, "dev" + i, "MC" + i, co, ref level, out setIP, out err);
                    else if (call == "findAndroid") ids[i] = db.Evw.findAndroid("dev" + i, "MC" + i, "aa", co, "1.2.3.4", ref setIP, ref err);
                    else ids[i] = db.Evw.insertPlayerPCCE("MC" + i, "dev" + i, 2, co, ref err);
                    // The first two registrations must succeed; the third is the one expected to
                    // return "0".
                    if (i < 2) Assert.NotEqual("0", ids[i]);
                }
                // err is reset on every round, so the message checked here is the one of the
                // third, refused call, which reports the count against the cap as (2/2).
                Assert.Equal("0", ids[2]);
                Assert.Contains("too many", err);
                Assert.Contains("(2/2)", err);
                // The refused call leaves no row behind: the company still lists exactly two
                // devices.
                Assert.Equal(2, db.Evw.getPlayerPCList1CE(new[] { co }, ref err).Count);
            }
        }

        [Fact]
        public void same_name_with_another_unique_id_is_refused()
        {
            using (var db = new EveryWhereCeDatabase())
            {
                int co = db.AddCompany(0, "Acme", "pw");
                string level = "L1", err;
                bool setIP = false;
                // Registers tv1 with code MC1 so the next call, same name with MC2, hits the name
                // clash.
                Find(db, 2, "tv1", "MC1", co, ref level, out setIP, out err);
                // level is set again because Find passes it by ref and the previous call may have
                // replaced it.
                level = "L1";
                Assert.Equal("0", Find(db, 2, "tv1", "MC2", co, ref level, out setIP, out err));
                Assert.Contains("same device name, but not the same uniqueID", err);
                Assert.False(setIP); // no refresh for a clash
                Find(db, 2, "tv1", "", co, ref level, out setIP, out err); // no code: the placeholder "Android" passes
                Assert.Equal("", err);

                // findAndroid keeps the same name-versus-code rule: the call with MA1 registers
                // tvA, the call with MA2 is refused with the same message.
                err = "";
                db.Evw.findAndroid("tvA", "MA1", "aa", co, "", ref setIP, ref err);
                Assert.Equal("0", db.Evw.findAndroid("tvA", "MA2", "aa", co, "", ref setIP, ref err));
                Assert.Contains("same device name, but not the same uniqueID", err);
            }
        }

        // A known device asks for a refresh only when what it sends differs from S4/S5; a device with no
        // schedule level stored takes the caller's.
        [Fact]
        public void known_device_refresh_and_schedule_level()
        {
            using (var db = new EveryWhereCeDatabase())
            {
                int co = db.AddCompany(0, "Acme", "pw");
                string level = "L1", err;
                bool setIP;
                int id = int.Parse(Find(db, 2, "tv1", "MC1", co, ref level, out setIP, out err));
                // S4 and S5 are written to carry the client IP and the MAC, free space and local
                // IP that Find sends by default, so the next identical call has nothing new to
                // report.
                TVToolsResponseComputersEVW t = db.Evw.getPlayerPCCE(id, ref err);
                t.S4 = "4,1.2.3.4";
                t.S5 = "1,aa¤2,5¤3,10.0.0.2";
                Assert.True(db.Evw.saveComputerCE(t, ref err));
                Find(db, 2, "tv1", "MC1", co, ref level, out setIP, out err);
                Assert.Equal("", err);
                // With the stored values matching what was sent, setIP stays false and no error is
                // raised.
                Assert.False(setIP);
                // Changing only the client IP, and then only the free space, each raises setIP, so
                // both S4 and S5 take part in the comparison.
                Find(db, 2, "tv1", "MC1", co, ref level, out setIP, out err, ipC: "5.6.7.8");
                Assert.True(setIP);
                Find(db, 2, "tv1", "MC1", co, ref level, out setIP, out err, free: "9");
                Assert.True(setIP);

                bool b = false;
                // tvA is registered through findAndroid, which takes no schedule level; findDevice
                // with the same name and code then returns the same id and stores L9 as its S1.
                int idA = int.Parse(db.Evw.findAndroid("tvA", "MA1", "aa", co, "", ref b, ref err));
                level = "L9";
                Assert.Equal(idA.ToString(), Find(db, 2, "tvA", "MA1", co, ref level, out setIP, out err));
                Assert.Equal("L9", db.Evw.getPlayerPCCE(idA, ref err).S1);
            }
        }

        [Fact]
        public void player_pc_saved_comes_back()
        {
            using (var db = new EveryWhereCeDatabase())
            {
                int co = db.AddCompany(0, "Acme", "pw");
                string err = "";
                // Type 1 is a PC here; insertPlayerPCCE returns the new id as a string, which is
                // parsed and required to be positive.
                int id = int.Parse(db.Evw.insertPlayerPCCE("MC1", "pc1", 1, co, ref err));
                Assert.True(id > 0);
                TVToolsResponseComputersEVW t = db.Evw.getPlayerPCCE(id, ref err);
                // Fields set on the object are persisted by saveComputerCE, while the name and the
                // schedule level go through their own save calls, each of which must report true.
                t.MaintenanceType = 3;
                t.MaintenanceLogin = "admin";
                t.S6 = "six";
                t.level = 7;
                Assert.True(db.Evw.saveComputerCE(t, ref err));
                Assert.True(db.Evw.saveComputerNameCE(id, "pc1b", ref err));
                Assert.True(db.Evw.saveComputerScheduleLevelCE(id, 8, "Lobby", ref err));
                // The activity update is the call whose effect shows in S3 below; err must still
                // be empty after all these calls.
                db.Evw.metAJourDateDerniereActiviteCE(id, true, ref err);
                Assert.Equal("", err);

                // Read back through the company list rather than by id, so the list query must
                // return every saved field; level 8 and S1 Lobby come from
                // saveComputerScheduleLevelCE and override the level 7 set on t.
                TVToolsResponseComputersEVW back = db.Evw.getPlayerPCList1CE(new[] { co }, ref err)[0];
                Assert.Equal(id, back.counterID);
                Assert.Equal("pc1b", back.PCName);
                Assert.Equal("MC1", back.machineCode);
                Assert.Equal(3, back.MaintenanceType);
                Assert.Equal("admin", back.MaintenanceLogin);
                Assert.Equal("six", back.S6);
                Assert.Equal(8, back.level);
                Assert.Equal("Lobby", back.S1);
                Assert.EndsWith(", Stop", back.S3);
            }
        }

        // Extra names after '¤' become rows "first-extra"; a known name and code gives its id back;
        // updatePlayerPC renames from the first name and moves the PC to another company.
        [Fact]
        public void insert_with_several_names_and_move_to_another_company()
        {
            using (var db = new EveryWhereCeDatabase())
            {
                // Two top-level companies, so the PC can be moved from the first to the second.
                int co = db.AddCompany(0, "Acme", "pw"), co2 = db.AddCompany(0, "Beta", "pw");
                string err = "";
                // One call with three names: the first name with the code gives the PC's own row,
                // the extra names give pc-a and pc-b.
                string id = db.Evw.insertPlayerPCCE("MC1", "pc¤a¤b", 1, co, ref err);
                Assert.Equal(id, db.Evw.insertPlayerPCCE("MC1", "pc", 1, co, ref err));
                // The exact three-name array also shows that the repeated insert added no fourth
                // row.
                var names = db.Evw.getPlayerPCList1CE(new[] { co }, ref err).ConvertAll(c => c.PCName);
                Assert.Equal(new[] { "pc", "pc-a", "pc-b" }, names);

                // The PC is moved to co2, so it is read back by id with getPlayerPCCE rather than
                // through co's list; the extra name x is not kept.
                db.Evw.updatePlayerPC(int.Parse(id), "MC1", "moved¤x", co2, ref err);
                Assert.Equal("", err);
                TVToolsResponseComputersEVW t = db.Evw.getPlayerPCCE(int.Parse(id), ref err);
                Assert.Equal("moved", t.PCName);
                Assert.Equal(co2, t.company_ID);
            }
        }

        [Fact]
        public void companies_keys_and_hierarchy()
        {
            using (var db = new EveryWhereCeDatabase())
            {
                // A is the root of the chain A, B, C, and D is a second top-level company; ids
                // come from AddCompany, so the asserts do not depend on numbering.
                int a = db.AddCompany(0, "A", "pa"), b = db.AddCompany(a, "B", "pb"), c = db.AddCompany(b, "C", "pc"), d = db.AddCompany(0, "D", "pd");
                string err = "";
                Assert.Equal(new[] { a, b, c, d }, db.Evw.getCompaniesListEVW(a, ref err).id.ToArray()); // top level: all
                TVToolsResponseGetCompaniesEVW sub = db.Evw.getCompaniesListEVW(b, ref err);
                // From B, only B and its child C come back, and the parallel master list pairs
                // them with their parents A and B.
                Assert.Equal(new[] { b, c }, sub.id.ToArray());
                Assert.Equal(new[] { a, b }, sub.master.ToArray());
                // An unknown id reports its error in the result object, not through err.
                Assert.Equal("cannot find master company", db.Evw.getCompaniesListEVW(999, ref err).error);

                Assert.Equal("0", db.Evw.searchKey(b, ref err)); // no key yet
                db.Evw.changeKeyCE(b, "KEY-B", ref err);
                Assert.Equal("KEY-B", db.Evw.searchKey(b, ref err));
                // An unknown company also answers "0", the same as a company without a key.
                Assert.Equal("0", db.Evw.searchKey(999, ref err));

                // changeCompanyCE renames C and sets a new password; ConnectCE takes the password
                // first, then the name, and returns the matching company id as a string.
                db.Evw.changeCompanyCE(c, "C2", "new", ref err);
                Assert.Equal(c.ToString(), db.Evw.ConnectCE("new", "C2", ref err));
                // An unknown id gives "0" here too.
                Assert.Equal("0", db.Evw.findCompanyRegisterPasswordCE(999, ref err));

                Assert.True(db.Evw.forceCompanyCE("Only", "one", "K", ref err)); // every row
                // D, which was never given a key, now has K, and all four names read Only, so
                // forceCompanyCE rewrote every company.
                Assert.Equal("K", db.Evw.searchKey(d, ref err));
                Assert.Equal(new[] { "Only", "Only", "Only", "Only" }, db.Evw.getCompaniesListEVW(a, ref err).name.ToArray());
                Assert.Equal("", err);
            }
        }

        [Fact]
        public void database_commands()
        {
            using (var db = new EveryWhereCeDatabase())
            {
                string err = "";
                int co = db.AddCompany(0, "Acme", "pw");
                // Command 5 answers with a com: prefix and the company password.
                Assert.Equal("com:5!pw", db.Evw.sendCommandDatabase("5!" + co, ref err));
                // Command 2 renames the company and changes its password, as the next command 5
                // shows with pw2.
                Assert.StartsWith("ok", db.Evw.sendCommandDatabase("2!" + co + "!Acme2!pw2", ref err));
                Assert.Equal("com:5!pw2", db.Evw.sendCommandDatabase("5!" + co, ref err));

                string id1 = db.Evw.insertPlayerPCCE("MC1", "pc1", 1, co, ref err);
                string id2 = db.Evw.insertPlayerPCCE("MC2", "pc2", 1, co, ref err);
                // A third PC is put in company 0 so that command 6 has a row to remove.
                db.Evw.insertPlayerPCCE("MC3", "pc3", 3, 0, ref err);
                // Command 8 reports whether a PC name exists, as found or not found.
                Assert.Equal("com:8!found", db.Evw.sendCommandDatabase("8!pc1", ref err));
                // Command 4 takes a comma-separated list of ids and removes each listed PC.
                Assert.Equal("ok", db.Evw.sendCommandDatabase("4!" + id1 + "," + id2, ref err));
                Assert.Equal("com:8!not found", db.Evw.sendCommandDatabase("8!pc1", ref err));
                Assert.Equal("com:8!not found", db.Evw.sendCommandDatabase("8!pc2", ref err));
                Assert.Equal("ok", db.Evw.sendCommandDatabase("6!", ref err)); // devices of company 0
                Assert.Equal("com:8!not found", db.Evw.sendCommandDatabase("8!pc3", ref err));

                // Command 3 removes the company; asking for its password then returns an error
                // inside the com:5 reply, while err stays empty.
                Assert.Equal("ok", db.Evw.sendCommandDatabase("3!" + co, ref err));
                Assert.StartsWith("com:5!error:id not found", db.Evw.sendCommandDatabase("5!" + co, ref err));
                Assert.Equal("", err);
                // Text with no known command number gives an empty reply.
                Assert.Equal("", db.Evw.sendCommandDatabase("no command", ref err));
            }
        }

        [Fact]
        public void options_login_and_schema()
        {
            using (var db = new EveryWhereCeDatabase())
            {
                string err = "";
                using (var c = new SqlCeConnection(db.Evw.myConnectionString))
                {
                    c.Open();
                    // Options are written straight into mainOptions so that a second layer object
                    // can be seen to load them: bufSX3 lands in bufSX[2] and bufVX50 in bufVX[49].
                    new SqlCeCommand("UPDATE mainOptions SET bufSX3='three', bufVX50=50;", c).ExecuteNonQuery();
                    var conn = c;
                    // The upgrade run by EveryWhereCeDatabase leaves the schema at version 20,
                    // with the RefreshTokens table and the iparam4 and kodiLanguage columns
                    // present.
                    Assert.Equal(20, (int)new SqlCeCommand("SELECT [version] FROM databaseVersion;", c).ExecuteScalar());
                    Assert.True(db.Evw.DoesTableExistCE(ref conn, "RefreshTokens"));
                    Assert.True(db.Evw.DoesFieldExistCE(ref conn, "MapBoxMT", "iparam4"));
                    Assert.True(db.Evw.DoesFieldExistCE(ref conn, "Customers", "kodiLanguage"));
                }

                // A second layer object on the same file starts with no options loaded.
                var evw = new TVToolsEveryWhereDatabase(db.TVT, 1, db.Dir + "\\prive\\EveryWhere.sdf", "", "", "", 50);
                int co = db.AddCompany(0, "Acme", "pw");
                Assert.Equal("0", evw.ConnectCE("pw", "Acme", ref err)); // nothing before the options are loaded
                Assert.True(evw.chargeOptions(ref err));
                // ok becomes 1 once the options load succeeds.
                Assert.Equal(1, evw.ok);
                Assert.Equal("three", evw.bufSX[2]);
                Assert.Equal(50, evw.bufVX[49]);
                Assert.Equal(co.ToString(), evw.ConnectCE("pw", "Acme", ref err)); // runs the upgrade again
                // A wrong password gives "0" without setting err.
                Assert.Equal("0", evw.ConnectCE("wrong", "Acme", ref err));
                Assert.Equal("", err);
            }
        }

        [Fact]
        public void no_options_row_leaves_the_layer_disabled()
        {
            using (var db = new EveryWhereCeDatabase())
            {
                using (var c = new SqlCeConnection(db.Evw.myConnectionString))
                {
                    c.Open();
                    // With mainOptions emptied, chargeOptions on a fresh layer object has no row
                    // to load.
                    new SqlCeCommand("DELETE FROM mainOptions;", c).ExecuteNonQuery();
                }
                var evw = new TVToolsEveryWhereDatabase(db.TVT, 1, db.Dir + "\\prive\\EveryWhere.sdf", "", "", "", 50);
                string err = "";
                Assert.False(evw.chargeOptions(ref err));
                Assert.Equal(0, evw.ok);
                // With ok left at 0, getCompaniesListEVW returns the bare text "error" instead of
                // a company list.
                Assert.Equal("error", evw.getCompaniesListEVW(1, ref err).error);
            }
        }
    }
}
