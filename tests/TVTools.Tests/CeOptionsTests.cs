/*
 * Round-trips company and user option rows through the CE database. Each test builds options with
 * CreateOptionsCE or new, writes them with sauveOptions or sauveUserOptions, then reads them back
 * with chargeOptionsCE or chargeUserOptions and checks single slots of the bufSX and bufVX arrays.
 * Every test opens its own CeDatabase, so no option row carries over between tests. Open and Count
 * read the database file directly to check what the saves leave behind, such as row counts and the
 * Journal exit stamp.
 */
using System;
using System.Data.SqlServerCe;
using QuaviZo.sources;
using Xunit;

namespace TVTools.Tests
{
    public class CeOptionsTests
    {
        [Fact]
        public void company_options_saved_come_back()
        {
            using (var ce = new CeDatabase())
            {
                // The second argument is 0 here. The sub-company test passes the master's number 1
                // in that place.
                TVTOptionsEVW o = ce.Db.CreateOptionsCE(3, 0);
                Assert.NotNull(o);
                o.bufSX[4] = "videos-folder";
                o.bufVX[7] = 42;
                ce.Db.sauveOptions(o, 3);
                Assert.Null(ce.Db.error);
                TVTOptionsEVW back = ce.Db.chargeOptionsCE(3);
                Assert.Equal("videos-folder", back.bufSX[4]);
                Assert.Equal(42, back.bufVX[7]);
            }
        }
            [Fact]
        public void options_of_a_sub_company_start_as_a_copy_of_the_master()
        {
            using (var ce = new CeDatabase())
            {
                TVTOptionsEVW master = ce.Db.CreateOptionsCE(1, 0);
                master.tvtoolsLocalDir = "C:\\TVTools";
                master.bufSX[10] = "\\\\server\\share";
                master.bufVX[0] = 7;
                master.bufMemo2 = new string('m', 3000);
                ce.Db.sauveOptions(master, 1);
                // Company 2 is created with company 1 as the second argument. The asserts below
                // show it starts with the master's saved values, down to the full 3000-character
                // memo.
                TVTOptionsEVW sub = ce.Db.CreateOptionsCE(2, 1);
                Assert.Equal("C:\\TVTools", sub.tvtoolsLocalDir);
                Assert.Equal(7, sub.bufVX[0]);
                Assert.Equal(3000, sub.bufMemo2.Length);
                // an empty bufSX12 is read as bufSX11 + "/videos"
                Assert.Equal("\\\\server\\share/videos", sub.bufSX[11]);
                // Changing and saving the copy must leave the master's row alone: company 1 still
                // reads 7 and company 2 reads 8.
                sub.bufVX[0] = 8;
                ce.Db.sauveOptions(sub, 2);
                Assert.Equal(7, ce.Db.chargeOptionsCE(1).bufVX[0]);
                Assert.Equal(8, ce.Db.chargeOptionsCE(2).bufVX[0]);
            }
        }

        [Fact]
        public void saving_options_of_a_company_without_a_row_creates_it()
        {
            using (var ce = new CeDatabase())
            {
                // With no row for company 5, the loader returns null rather than an empty object.
                Assert.Null(ce.Db.chargeOptionsCE(5));
                var o = new TVTOptionsEVW();
                o.bufSX[49] = "last";
                o.bufVX[49] = -3;
                // The second save must update the row that the first save created, so the count
                // below is 1, not 2.
                ce.Db.sauveOptions(o, 5);
                ce.Db.sauveOptions(o, 5);
                TVTOptionsEVW back = ce.Db.chargeOptionsCE(5);
                Assert.Equal("last", back.bufSX[49]);
                Assert.Equal(-3, back.bufVX[49]);
                Assert.Equal(1, Count(ce, "SELECT COUNT(*) FROM mainOptions WHERE company_ID=5"));
            }
        }

        [Fact]
        public void user_options_saved_come_back_and_stamp_the_session_exit()
        {
            using (var ce = new CeDatabase())
            {
                // ConnectCE fills bddid through its ref parameter. That value is then passed to
                // sauveUserOptions as the machine id and used to find the Journal row.
                ce.Db.CompaniesAddNewCompany("Acme", "pw");
                int bddid = 0, prot = 0;
                string code = "";
                ce.Db.ConnectCE("pw", "Acme", ref bddid, "alice", ref code, ref prot);
                Assert.Null(ce.Db.chargeUserOptions(4));
                var o = new TVTUserOptions();
                o.bufSX[0] = "fr";
                o.bufVX[2] = 12;
                o.bufMemo1 = "layout";
                // User 4 has no options yet (the null above), so this save creates the row. The
                // second save, with bufVX[2] changed from 12 to 13, must overwrite it, leaving one
                // row that reads 13.
                ce.Db.sauveUserOptions(o, 4, bddid);
                Assert.Null(ce.Db.error);
                o.bufVX[2] = 13;
                ce.Db.sauveUserOptions(o, 4, bddid);
                TVTUserOptions back = ce.Db.chargeUserOptions(4);
                Assert.Equal("fr", back.bufSX[0]);
                Assert.Equal(13, back.bufVX[2]);
                Assert.Equal("layout", back.bufMemo1);
                // bufMemo2 was never set, and it comes back as an empty string, not null.
                Assert.Equal("", back.bufMemo2);
                Assert.Equal(1, Count(ce, "SELECT COUNT(*) FROM usersOptions WHERE userNum=4"));
                using (var c = Open(ce))
                {
                    // Saving user options stamps exitDate on the Journal row for this machine. The
                    // check allows up to two minutes of difference from DateTime.Now.
                    var exit = (DateTime)new SqlCeCommand("SELECT exitDate FROM Journal WHERE IDMachine=" + bddid, c).ExecuteScalar();
                    Assert.True(Math.Abs((DateTime.Now - exit).TotalMinutes) < 2);
                }
            }
        }

        /// <summary>
        /// Opens a second connection straight to prive\QuaviZo.sdf under the test database's
        /// directory. The caller owns the connection and disposes it.
        /// </summary>
        static SqlCeConnection Open(CeDatabase ce)
        {
            var c = new SqlCeConnection("Data Source=" + ce.Dir + "\\prive\\QuaviZo.sdf;");
            c.Open();
            return c;
        }

        static int Count(CeDatabase ce, string sql)
        {
            return Convert.ToInt32(ce.Scalar(sql));
        }
    }
}
