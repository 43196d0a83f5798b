/*
 * SqlRun runs plain SQL on the fixture's database, outside TVToolsLocalDatabase, to add rows the
 * tests need and to count what the methods wrote. SqlOptionsTests saves and reloads company
 * options (mainOptions) and user options (usersOptions), and each test uses its own company or
 * user. The tests check that saving twice keeps a single row, and that saving user options stamps
 * the exitDate of the given Journal row.
 */
using System;
using System.Data.SqlClient;
using QuaviZo.sources;
using Xunit;

namespace TVTools.Tests
{
    /// <summary>Plain SQL on a fixture's database through SqlClient, for setting up and checking rows.</summary>
    internal static class SqlRun
    {
        /// <summary>
        /// Each call opens its own connection, and the using block closes it. A DBNull result is
        /// turned into null; callers run COUNT results through Convert.ToInt32.
        /// </summary>
        public static object Scalar(SqlDatabase sql, string text)
        {
            using (var c = new SqlConnection(sql.ConnectionString))
            {
                c.Open();
                object o = new SqlCommand(text, c).ExecuteScalar();
                return o is DBNull ? null : o;
            }
        }

        /// <summary>
        /// Used for inserts whose row count is not needed.
        /// </summary>
        public static void Exec(SqlDatabase sql, string text)
        {
            using (var c = new SqlConnection(sql.ConnectionString))
            {
                c.Open();
                new SqlCommand(text, c).ExecuteNonQuery();
            }
        }
    }

    /// <summary>Company options and user options on SQL Server.</summary>
    public class SqlOptionsTests : IClassFixture<SqlDatabase>
    {
        // one database for the class: each test works on its own company or user
        readonly SqlDatabase sql;
        /// <summary>
        /// Db is shared by the fixture, so error is cleared for every new test instance.
        /// </summary>
        public SqlOptionsTests(SqlDatabase sql) { this.sql = sql; sql.Db.error = null; }

        [Fact]
        public void company_options_saved_come_back_on_sql()
        {
            TVTOptionsEVW o = sql.Db.chargeOptions(5, true);
            Assert.NotNull(o);
            o.bufSX[4] = "videos-folder";
            o.bufVX[7] = 42;
            sql.Db.sauveOptions(o, 5);
            // Reloads with false as the second argument and expects the slots saved above.
            TVTOptionsEVW back = sql.Db.chargeOptions(5, false);
            Assert.Equal("videos-folder", back.bufSX[4]);
            Assert.Equal(42, back.bufVX[7]);
        }

        [Fact]
        public void saving_without_a_row_creates_one_row_and_keeps_long_memos_and_the_last_slots()
        {
            // Company 6 has no options row yet, so the load gives null.
            Assert.Null(sql.Db.chargeOptionsSQL(6));
            var o = new TVTOptionsEVW { tvtoolsLocalDir = "C:\\TVTools", bufMemo2 = new string('m', 3000) };
            o.bufSX[10] = "\\\\server\\share";
            o.bufSX[49] = "last";
            o.bufVX[49] = -3;
            // The first save creates the row and the second updates it, so the count below stays
            // at 1.
            sql.Db.sauveOptionsSQL(o, 6);
            sql.Db.sauveOptionsSQL(o, 6);
            Assert.Null(sql.Db.error);
            TVTOptionsEVW back = sql.Db.chargeOptionsSQL(6);
            // The 3000-character memo comes back whole, and so do slot 49 of bufSX and bufVX.
            Assert.Equal(new object[] { "C:\\TVTools", "last", -3, 3000 }, new object[] { back.tvtoolsLocalDir, back.bufSX[49], back.bufVX[49], back.bufMemo2.Length });
            // an empty bufSX12 is read as bufSX11 + "/videos"
            Assert.Equal("\\\\server\\share/videos", back.bufSX[11]);
            Assert.Equal(1, Convert.ToInt32(SqlRun.Scalar(sql, "SELECT COUNT(*) FROM mainOptions WHERE company_ID=6")));
        }

        [Fact]
        public void user_options_saved_come_back_and_stamp_the_session_exit()
        {
            // Seeds a session row for alice; MAX(IDMachine) then picks up its id, which is passed
            // to sauveUserOptions.
            SqlRun.Exec(sql, "INSERT INTO Journal([user], connexionDate) VALUES ('alice', '2020-01-01')");
            int bddid = Convert.ToInt32(SqlRun.Scalar(sql, "SELECT MAX(IDMachine) FROM Journal"));
            // User 4 has no options yet, so the load gives null.
            Assert.Null(sql.Db.chargeUserOptions(4));
            var o = new TVTUserOptions();
            o.bufSX[0] = "fr";
            o.bufVX[2] = 12;
            o.bufMemo1 = "layout";
            sql.Db.sauveUserOptions(o, 4, bddid);
            Assert.Null(sql.Db.error);
            o.bufVX[2] = 13;
            // The second save overwrites bufVX[2] with 13 on the same row.
            sql.Db.sauveUserOptions(o, 4, bddid);
            TVTUserOptions back = sql.Db.chargeUserOptions(4);
            // bufMemo2 was never set, and it reads back as "".
            Assert.Equal(new object[] { "fr", 13, "layout", "" }, new object[] { back.bufSX[0], back.bufVX[2], back.bufMemo1, back.bufMemo2 });
            Assert.Equal(1, Convert.ToInt32(SqlRun.Scalar(sql, "SELECT COUNT(*) FROM usersOptions WHERE userNum=4")));
            var exit = (DateTime)SqlRun.Scalar(sql, "SELECT exitDate FROM Journal WHERE IDMachine=" + bddid);
            // An exitDate within two minutes of now shows that the save stamped the session row.
            Assert.True(Math.Abs((DateTime.Now - exit).TotalMinutes) < 2);
        }
    }
}
