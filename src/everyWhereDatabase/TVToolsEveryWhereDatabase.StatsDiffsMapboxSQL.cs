/*
 * Stores and reads broadcast statistics, map lookup items and their quota settings in SQL Server
 * through plain ADO.NET commands. Each public method opens its own connection from
 * myConnectionString, runs one parameterised statement (or an insert plus an identity read), maps
 * rows by column position and closes the connection in a finally block, so no connection or
 * transaction is shared between calls. Every method first checks the shared instance field ok and
 * does nothing unless it equals 1. Failures never escape: the exception message goes into the
 * caller's errorT, sometimes also into AjouteDebugSQL, and the method returns false, 0 or whatever
 * list it had built so far.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ServiceProcess;
using System.Net.Mail;
using System.Timers;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.DirectoryServices.AccountManagement;
using Chilkat;
using System.Data;
using System.Data.SqlClient;
using System.Drawing.Imaging;
using System.Xml.Serialization;
using System.Security.Principal;
using System.Security.AccessControl;
namespace everyWhereDatabase
{
    public partial class TVToolsEveryWhereDatabase
    {
        #region EVERYWhERE - stats MDB - subMDB - stopSQL
        /// <summary>
        /// Deletes every statsMDBSub row whose statsMDBId matches the argument and returns true
        /// once the statement has run, or false if the guard failed or the database threw.
        /// </summary>
        public bool deleteStatsMDBSubSQL(int statsMDBId, ref string errorT)
        {
            SqlConnection myConnection = null;
            bool ok = false;
            // The local ok hides the instance field, hence this.ok: unless the shared field equals
            // 1, the method returns false at once and opens no connection.
            if (this.ok != 1)
            {
                return ok;
            }
            try
            {
                // A fresh connection per call keeps this method independent of the others, and the
                // finally block below is what releases it on every path.
                myConnection = new SqlConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();

                    // Every row sharing the id is removed in one statement; an id with no rows is
                    // not an error, so the method still returns true.
                    String sqlRequest = "DELETE FROM statsMDBSub WHERE ((statsMDBSub.statsMDBId)=@statsMDBId);";

                    SqlCommand cmd = new SqlCommand(sqlRequest);
                    cmd.Connection = myConnection;
                    cmd.Parameters.Add("@statsMDBId", SqlDbType.Int).Value = statsMDBId;
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                    // Set only after ExecuteNonQuery returns; the affected-row count is ignored,
                    // so true means the statement ran, not that something was deleted.
                    ok = true;
                }
            }
            catch (Exception ex)
            {
                // errorT is only written on failure, so on success it keeps whatever text the
                // caller passed in; callers that test it should clear it first.
                errorT = ex.Message;
            }
            finally
            {
                // Runs on success and on failure alike; the state check avoids closing a
                // connection whose Open call threw, and Dispose then releases it either way.
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }

            return ok;
        }
        /// <summary>
        /// Reads statsDiffs rows into a list, choosing one of four queries by type: 0 filters on
        /// mdbId and a date range, 1 adds diffId, 2 returns the distinct diffId/mdbId pairs with
        /// mdbType 0, and 3 is type 1 restricted to mdbType 0. An empty list comes back when the
        /// guard fails, when nothing matches or when the query throws before any row is read.
        /// </summary>
        public List<QuaviZo.sources.statsDiffs> getStatsDiffsSQL(int id, int idDiff, int type, DateTime startDate, DateTime endDate, ref string errorT)
        {
            List<QuaviZo.sources.statsDiffs> myComputers = new List<QuaviZo.sources.statsDiffs>();
            SqlConnection myConnection = null;
            if (this.ok != 1)
            {
                return myComputers;
            }
            try
            {
                myConnection = new SqlConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();
                    String sqlRequest = "";
                    // Only 0 to 3 are handled; any other type leaves the command text empty,
                    // ExecuteReader then throws, and the catch turns that into errorT plus an
                    // empty list.
                    switch (type)
                    {
                        case 0:
                            // The stored value is cut to a date and compared with datetime
                            // parameters, so the day is what counts: with endDate at 18:00, a row
                            // from 23:00 that day still matches, while a startDate of 10:00
                            // excludes every row from the start day itself, because that day
                            // compares as midnight.
                            sqlRequest = "SELECT * FROM statsDiffs WHERE (mdbId=@mdbId AND (CONVERT(date,[lastModified]) BETWEEN @maStartDate AND @maEndDate));";
                            break;
                        case 1:
                            sqlRequest = "SELECT * FROM statsDiffs WHERE (mdbId=@mdbId AND diffId=@diffId AND (CONVERT(date,[lastModified]) BETWEEN @maStartDate AND @maEndDate));";
                            break;
                        case 2:
                            // Type 2 takes no filter arguments and returns only two columns per
                            // row, which the reading loop below relies on.
                            sqlRequest = "SELECT DISTINCT diffId,mdbId FROM statsDiffs WHERE mdbType=0;";
                            break;
                        case 3:
                            sqlRequest = "SELECT * FROM statsDiffs WHERE (mdbType=0 AND mdbId=@mdbId AND diffId=@diffId AND (CONVERT(date,[lastModified]) BETWEEN @maStartDate AND @maEndDate));";
                            break;
                    }
                    SqlCommand cmd = new SqlCommand(sqlRequest);
                    cmd.Connection = myConnection;
                    // The four values are bound for types 0, 1 and 3 alike; type 0's text never
                    // names @diffId, so idDiff has no effect there.
                    if (type != 2)
                    {
                        cmd.Parameters.Add("@mdbId", SqlDbType.Int).Value = id;
                        cmd.Parameters.Add("@diffId", SqlDbType.Int).Value = idDiff;
                        cmd.Parameters.Add("@maStartDate", SqlDbType.DateTime).Value = startDate;
                        cmd.Parameters.Add("@maEndDate", SqlDbType.DateTime).Value = endDate;
                    }
                    SqlDataReader myReader = cmd.ExecuteReader();

                    // Columns are read by position, so SELECT * must return counter, diffId,
                    // mdbId, mdbType and lastModified in that order; a NULL column leaves the
                    // field at its default.
                    while (myReader.Read())
                    {
                        QuaviZo.sources.statsDiffs computer = new QuaviZo.sources.statsDiffs();
                        // For type 2 only diffId and mdbId are filled; counter, mdbType and
                        // lastModified keep their defaults on those items.
                        if (type == 2)
                        {
                            if (!myReader.IsDBNull(0)) computer.diffId = myReader.GetInt32(0);
                            if (!myReader.IsDBNull(1)) computer.mdbId = myReader.GetInt32(1);
                        }
                        else
                        {
                            if (!myReader.IsDBNull(0)) computer.counter = myReader.GetInt32(0);
                            if (!myReader.IsDBNull(1)) computer.diffId = myReader.GetInt32(1);
                            if (!myReader.IsDBNull(2)) computer.mdbId = myReader.GetInt32(2);
                            if (!myReader.IsDBNull(3)) computer.mdbType = myReader.GetInt32(3);
                            if (!myReader.IsDBNull(4)) computer.lastModified = myReader.GetDateTime(4);
                        }
                        myComputers.Add(computer);
                    }

                    // The reader is closed before the command is disposed and before the finally
                    // block closes the connection; these lines are skipped if reading throws,
                    // leaving cleanup to the connection close.
                    myReader.Close();
                    myReader.Dispose();
                    cmd.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Unlike the delete methods, read and insert failures are also sent to
                // AjouteDebugSQL with the method name prefixed.
                AjouteDebugSQL("getStatsDiffsSQL error=" + ex.Message);
                errorT = ex.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            // Rows added before an exception stay in the list, so a filled errorT can come with a
            // partial result rather than an empty one.
            return myComputers;
        }
        /// <summary>
        /// Inserts one statsDiffs row and returns its identity value, or 0 when the guard fails,
        /// the insert throws or no identity can be read.
        /// </summary>
        public int insertStatsDiffsSQL(int diffId, int mdbId, int mdbType, DateTime dt, ref string errorT)
        {
            SqlConnection myConnection = null;
            // 0 doubles as the failure value, so callers cannot tell a failed insert from a
            // missing identity.
            int lastId = 0;
            if (this.ok != 1)
            {
                return 0;
            }
            try
            {
                myConnection = new SqlConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();
                    // counter is not listed, so the table supplies it; lastModified takes the
                    // caller's dt, not the current time.
                    String sqlRequest = "INSERT INTO statsDiffs([diffId],[mdbId],[mdbType],[lastModified]) VALUES (@diffId, @mdbId, @mdbType, @lastModified)";
                    SqlCommand cmd = new SqlCommand(sqlRequest);
                    cmd.Parameters.Add("@diffId", SqlDbType.Int).Value = diffId;
                    cmd.Parameters.Add("@mdbId", SqlDbType.Int).Value = mdbId;
                    cmd.Parameters.Add("@mdbType", SqlDbType.Int).Value = mdbType;
                    cmd.Parameters.Add("@lastModified", SqlDbType.DateTime).Value = dt;
                    cmd.Connection = myConnection;

                    // Now, get the inserted record ID from the SQL server
                    sqlRequest = sqlRequest + "; SELECT CAST(SCOPE_IDENTITY() AS INT)";
                    // The identity query is appended to the insert so both run in one batch and
                    // scope; the parameters added for the insert stay attached to it.
                    cmd.CommandText = sqlRequest;
                    object result = cmd.ExecuteScalar();
                    // A null or DBNull result becomes 0 rather than throwing; any other value is
                    // converted with Convert.ToInt32.
                    lastId = (result != null && result != System.DBNull.Value) ? System.Convert.ToInt32(result) : 0;

                    cmd.Dispose();
                }
            }
            catch (Exception ex)
            {
                AjouteDebugSQL("insertStatsMDBSQL error=" + ex.Message);
                errorT = ex.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }

            return lastId;
        }
        /// <summary>
        /// Removes every statsDiffs row with mdbType 0, whatever its date, which empties the set
        /// that types 2 and 3 of getStatsDiffsSQL read; other mdbType values are kept.
        /// </summary>
        public bool deleteStatsDiffsSQL(ref string errorT)
        {
            SqlConnection myConnection = null;
            bool ok = false;
            if (this.ok != 1)
            {
                return ok;
            }
            try
            {
                myConnection = new SqlConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();

                    // Nettoyage
                    String sqlRequest = "DELETE FROM statsDiffs WHERE mdbType=0;";
                    SqlCommand cmd = new SqlCommand(sqlRequest);
                    cmd.Connection = myConnection;
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                    // True once the statement has run, even if no row had mdbType 0.
                    ok = true;
                }
            }
            catch (Exception ex)
            {
                errorT = ex.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }

            return ok;
        }
        /// <summary>
        /// Purges statsDiffs rows older than 94 days across all mdbId and mdbType values, returning
        /// true once the delete has run.
        /// </summary>
        public bool menageStatsDiffsSQL(ref string errorT)
        {
            SqlConnection myConnection = null;
            bool ok = false;
            if (this.ok != 1)
            {
                return ok;
            }
            try
            {
                myConnection = new SqlConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();

                    // Nettoyage des données de plus de 94 jours
                    String sqlRequest = "DELETE FROM statsDiffs WHERE lastModified < @maDate;";
                    SqlCommand cmd = new SqlCommand(sqlRequest);
                    cmd.Connection = myConnection;
                    // The cutoff is local time minus 94 whole days, keeping the time of day: run
                    // at 14:00, it removes rows stamped before 14:00 on the day 94 days back and
                    // keeps later rows from that day.
                    DateTime dateToBeDeleted = DateTime.Now;
                    dateToBeDeleted = dateToBeDeleted.AddDays(-94);
                    // Here lastModified is compared as a full datetime, not cut to a date as in
                    // getStatsDiffsSQL, so the cutoff's time of day matters.
                    cmd.Parameters.Add("@maDate", SqlDbType.DateTime).Value = dateToBeDeleted;
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                    ok = true;
                }
            }
            catch (Exception ex)
            {
                errorT = ex.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }

            return ok;
        }
        #endregion
        #region EVERYWhERE - mapBox
        /// <summary>
        /// Reads MapBox items, all of them when param is empty or only those whose param1 equals
        /// param, and returns them as a list that is empty when the guard fails or the query throws
        /// early.
        /// </summary>
        public List<QuaviZo.sources.mapBoxItem> getMapboxItemSQL(string param, ref string errorT)
        {
            List<QuaviZo.sources.mapBoxItem> myComputers = new List<QuaviZo.sources.mapBoxItem>();
            SqlConnection myConnection = null;
            if (this.ok != 1)
            {
                return myComputers;
            }
            try
            {
                myConnection = new SqlConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();
                    String sqlRequest = "";
                    // The empty string is the only value that means no filter; the same test is
                    // repeated below so the parameter is bound only when the text uses it.
                    if (param == "")
                    {
                        sqlRequest = "SELECT * FROM MapBox;";
                    }
                    else
                    {
                        sqlRequest = "SELECT * FROM MapBox WHERE MapBox.param1=@myParam;";
                    }
                    SqlCommand cmd = new SqlCommand(sqlRequest);
                    cmd.Connection = myConnection;
                    if (param != "")
                    {
                        // Matching is an exact equality on param1 under the column's collation; no
                        // wildcard is applied.
                        cmd.Parameters.Add("@myParam", SqlDbType.NVarChar, 4000).Value = param;
                    }
                    SqlDataReader myReader = cmd.ExecuteReader();

                    while (myReader.Read())
                    {
                        QuaviZo.sources.mapBoxItem computer = new QuaviZo.sources.mapBoxItem();
                        // Positions 0 to 7 are assumed to be compteur, type, param1 to param4,
                        // asked and last; NULL columns leave the item's defaults.
                        if (!myReader.IsDBNull(0)) computer.counter = myReader.GetInt32(0);
                        if (!myReader.IsDBNull(1)) computer.type = myReader.GetInt32(1);
                        if (!myReader.IsDBNull(2)) computer.param1 = myReader.GetString(2);
                        if (!myReader.IsDBNull(3)) computer.param2 = myReader.GetString(3);
                        if (!myReader.IsDBNull(4)) computer.param3 = myReader.GetString(4);
                        if (!myReader.IsDBNull(5)) computer.param4 = myReader.GetString(5);
                        if (!myReader.IsDBNull(6)) computer.asked = myReader.GetDateTime(6);
                        if (!myReader.IsDBNull(7)) computer.last = myReader.GetDateTime(7);
                        myComputers.Add(computer);
                    }

                    myReader.Close();
                    myReader.Dispose();
                    cmd.Dispose();
                }
            }
            catch (Exception ex)
            {
                AjouteDebugSQL("getMapboxItemSQL error=" + ex.Message);
                errorT = ex.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            return myComputers;
        }
        /// <summary>
        /// Inserts a MapBox item built from type, param1 and param2, stamps both asked and last
        /// with the current time and returns the new identity, or 0 on guard failure or error.
        /// </summary>
        public int insertMapboxItemSQL(QuaviZo.sources.mapBoxItem computer, ref string errorT)
        {
            SqlConnection myConnection = null;
            int lastId = 0;
            if (this.ok != 1)
            {
                return 0;
            }
            try
            {
                myConnection = new SqlConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();
                    // param3 and param4 are not in the column list, so a new row gets whatever the
                    // table gives them, whatever the item holds.
                    String sqlRequest = "INSERT INTO MapBox([type],[param1],[param2],[asked],[last]) VALUES (@type, @param1, @param2, @asked, @lastDate);";
                    // One captured timestamp is used for both columns, so asked and last start out
                    // equal.
                    DateTime dateNowTmp = DateTime.Now;
                    SqlCommand cmd = new SqlCommand(sqlRequest);
                    cmd.Parameters.Add("@type", SqlDbType.Int).Value = computer.type;
                    cmd.Parameters.Add("@asked", SqlDbType.DateTime).Value = dateNowTmp;
                    cmd.Parameters.Add("@lastDate", SqlDbType.DateTime).Value = dateNowTmp;
                    // A null or empty param1 is stored as an empty string, never as NULL, so later
                    // reads return "" for it.
                    if (null == computer.param1 || "" == computer.param1)
                    {
                        cmd.Parameters.Add("@param1", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int paramLen = computer.param1.Length;
                        paramLen = paramLen + 1;
                        // Non-empty values are bound with a declared size of 4000 characters.
                        cmd.Parameters.Add("@param1", SqlDbType.NVarChar, 4000).Value = computer.param1;
                    }
                    if (null == computer.param2 || "" == computer.param2)
                    {
                        cmd.Parameters.Add("@param2", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int paramLen = computer.param2.Length;
                        paramLen = paramLen + 1;
                        cmd.Parameters.Add("@param2", SqlDbType.NVarChar, 4000).Value = computer.param2;
                    }
                    // The connection is attached only now; parameters can be added in any order
                    // before execution since they are matched by name.
                    cmd.Connection = myConnection;
                    cmd.ExecuteNonQuery();

                    // Now, get the inserted record ID from the SQL server
                    sqlRequest = "Select @@Identity";
                    cmd.CommandText = sqlRequest;
                    // @@Identity is read on the same session as the insert; its numeric result is
                    // converted with Convert.ToInt32, and a DBNull there would throw
                    // InvalidCastException, caught below with lastId left at 0.
                    lastId = System.Convert.ToInt32(cmd.ExecuteScalar());

                    cmd.Dispose();
                }
            }
            catch (Exception ex)
            {
                AjouteDebugSQL("insertMapboxItemSQL error=" + ex.Message);
                errorT = ex.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }

            return lastId;
        }
        /// <summary>
        /// Overwrites every column of the MapBox row whose compteur equals the item's counter and
        /// returns true once the statement has run, even when no row matched.
        /// </summary>
        public bool updateMapboxItemSQL(QuaviZo.sources.mapBoxItem computer, ref string errorT)
        {
            SqlConnection myConnection = null;
            bool ok = false;
            if (this.ok != 1)
            {
                return ok;
            }
            try
            {
                myConnection = new SqlConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();

                    // All six data columns are rewritten, so the item should come from a full read
                    // such as getMapboxItemSQL; fields left null or empty clear the stored values
                    // to "".
                    String sqlRequest = "UPDATE MapBox SET "
                       + " [type]=@type,"
                       + "[param1]=@param1,"
                       + "[param2]=@param2,"
                       + "[param3]=@param3,"
                       + "[param4]=@param4,"
                       + "[asked]=@asked,"
                       + "[last]=@lastDate"
                       + " WHERE (([compteur])=@compteur);";
                    // last is always set to now, while asked keeps the value carried on the item.
                    DateTime dateNowTmp = DateTime.Now;
                    SqlCommand cmd = new SqlCommand(sqlRequest);
                    cmd.Parameters.Add("@type", SqlDbType.Int).Value = computer.type;
                    // The row is located by the item's counter bound as an NVarChar parameter; an
                    // unknown counter simply updates zero rows.
                    cmd.Parameters.Add("@compteur", SqlDbType.NVarChar, 255).Value = computer.counter;
                    cmd.Parameters.Add("@asked", SqlDbType.DateTime).Value = computer.asked;
                    cmd.Parameters.Add("@lastDate", SqlDbType.DateTime).Value = dateNowTmp;
                    // The same null-or-empty rule as the insert applies to all four text params:
                    // each becomes "" in the row.
                    if (null == computer.param1 || "" == computer.param1)
                    {
                        cmd.Parameters.Add("@param1", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int paramLen = computer.param1.Length;
                        paramLen = paramLen + 1;
                        cmd.Parameters.Add("@param1", SqlDbType.NVarChar, 4000).Value = computer.param1;
                    }
                    if (null == computer.param2 || "" == computer.param2)
                    {
                        cmd.Parameters.Add("@param2", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int paramLen = computer.param2.Length;
                        paramLen = paramLen + 1;
                        cmd.Parameters.Add("@param2", SqlDbType.NVarChar, 4000).Value = computer.param2;
                    }
                    if (null == computer.param3 || "" == computer.param3)
                    {
                        cmd.Parameters.Add("@param3", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int paramLen = computer.param3.Length;
                        paramLen = paramLen + 1;
                        cmd.Parameters.Add("@param3", SqlDbType.NVarChar, 4000).Value = computer.param3;
                    }
                    if (null == computer.param4 || "" == computer.param4)
                    {
                        cmd.Parameters.Add("@param4", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int paramLen = computer.param4.Length;
                        paramLen = paramLen + 1;
                        cmd.Parameters.Add("@param4", SqlDbType.NVarChar, 4000).Value = computer.param4;
                    }
                    cmd.Connection = myConnection;
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                    ok = true;
                }
            }
            catch (Exception ex)
            {
                AjouteDebugSQL("updateMapboxItemSQL error=" + ex.Message);
                errorT = ex.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }

            return ok;
        }
        /// <summary>
        /// Deletes the MapBox row whose compteur equals id, returning true once the statement has
        /// run, even if no row had that id.
        /// </summary>
        public bool deleteMapboxItemSQL(int id, ref string errorT)
        {
            SqlConnection myConnection = null;
            bool ok = false;
            if (this.ok != 1)
            {
                return ok;
            }
            try
            {
                myConnection = new SqlConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();

                    String sqlRequest = "DELETE FROM MapBox WHERE ((MapBox.compteur)=@compteur);";

                    SqlCommand cmd = new SqlCommand(sqlRequest);
                    cmd.Connection = myConnection;
                    // The id is sent as text: 42 is bound as "42" and compared with compteur.
                    cmd.Parameters.Add("@compteur", SqlDbType.NVarChar, 255).Value = id.ToString();
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                    ok = true;
                }
            }
            catch (Exception ex)
            {
                // Failures here only fill errorT; nothing is sent to AjouteDebugSQL.
                errorT = ex.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }

            return ok;
        }
        #endregion
        #region EVERYWhERE - mapBoxMT
        /// <summary>
        /// Reads MapBoxMT items, whose rows add authorization, refresh interval, daily call quota
        /// and four integer params to the MapBox layout; an empty param returns every row,
        /// otherwise only exact param1 matches.
        /// </summary>
        public List<QuaviZo.sources.mapBoxMTItem> getMapBoxMTItemSQL(string param, ref string errorT)
        {
            List<QuaviZo.sources.mapBoxMTItem> myComputers = new List<QuaviZo.sources.mapBoxMTItem>();
            SqlConnection myConnection = null;
            if (this.ok != 1)
            {
                return myComputers;
            }
            try
            {
                myConnection = new SqlConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();
                    String sqlRequest = "";
                    // An empty string is the only value that disables the param1 filter.
                    if (param == "")
                    {
                        sqlRequest = "SELECT * FROM MapBoxMT;";
                    }
                    else
                    {
                        sqlRequest = "SELECT * FROM MapBoxMT WHERE MapBoxMT.param1=@myParam;";
                    }
                    SqlCommand cmd = new SqlCommand(sqlRequest);
                    cmd.Connection = myConnection;
                    if (param != "")
                    {
                        cmd.Parameters.Add("@myParam", SqlDbType.NVarChar, 4000).Value = param;
                    }
                    SqlDataReader myReader = cmd.ExecuteReader();

                    while (myReader.Read())
                    {
                        QuaviZo.sources.mapBoxMTItem computer = new QuaviZo.sources.mapBoxMTItem();
                        // Positions 0 to 14 are mapped in table order: compteur, type, param1 to
                        // param4, asked, last, then the seven integer columns; NULL columns leave
                        // defaults.
                        if (!myReader.IsDBNull(0)) computer.counter = myReader.GetInt32(0);
                        if (!myReader.IsDBNull(1)) computer.type = myReader.GetInt32(1);
                        if (!myReader.IsDBNull(2)) computer.param1 = myReader.GetString(2);
                        if (!myReader.IsDBNull(3)) computer.param2 = myReader.GetString(3);
                        if (!myReader.IsDBNull(4)) computer.param3 = myReader.GetString(4);
                        if (!myReader.IsDBNull(5)) computer.param4 = myReader.GetString(5);
                        if (!myReader.IsDBNull(6)) computer.asked = myReader.GetDateTime(6);
                        if (!myReader.IsDBNull(7)) computer.last = myReader.GetDateTime(7);
                        // authorized, refreshEvery and maxCallsPerDay are read as plain integers;
                        // nothing here checks or enforces the quota they hold.
                        if (!myReader.IsDBNull(8)) computer.authorized = myReader.GetInt32(8);
                        if (!myReader.IsDBNull(9)) computer.refreshEvery = myReader.GetInt32(9);
                        if (!myReader.IsDBNull(10)) computer.maxCallsPerDay = myReader.GetInt32(10);
                        if (!myReader.IsDBNull(11)) computer.iparam1 = myReader.GetInt32(11);
                        if (!myReader.IsDBNull(12)) computer.iparam2 = myReader.GetInt32(12);
                        if (!myReader.IsDBNull(13)) computer.iparam3 = myReader.GetInt32(13);
                        if (!myReader.IsDBNull(14)) computer.iparam4 = myReader.GetInt32(14);
                        myComputers.Add(computer);
                    }

                    myReader.Close();
                    myReader.Dispose();
                    cmd.Dispose();
                }
            }
            catch (Exception ex)
            {
                AjouteDebugSQL("getMapBoxMTItemSQL error=" + ex.Message);
                errorT = ex.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            return myComputers;
        }
        /// <summary>
        /// Inserts a full MapBoxMT row, text, integer and quota columns alike, stamps asked and
        /// last with the current time and returns the new identity, or 0 on guard failure or error.
        /// </summary>
        public int insertMapBoxMTItemSQL(QuaviZo.sources.mapBoxMTItem computer, ref string errorT)
        {
            SqlConnection myConnection = null;
            int lastId = 0;
            if (this.ok != 1)
            {
                return 0;
            }
            try
            {
                myConnection = new SqlConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();
                    // The column list and the VALUES list are built from constant pieces and must
                    // stay in the same order; no caller data enters the text, which goes only
                    // through the named parameters.
                    String sqlRequest = "INSERT INTO MapBoxMT(";
                                         sqlRequest += "[type],";
                                         sqlRequest += "[param1],";
                                         sqlRequest += "[param2],";
                                         sqlRequest += "[param3],";
                                         sqlRequest += "[param4],";
                                         sqlRequest += "[asked],";
                                         sqlRequest += "[last],";
                                         sqlRequest += "[authorized],";
                                         sqlRequest += "[refreshEvery],";
                                         sqlRequest += "[maxCallsPerDay],";
                                         sqlRequest += "[iparam1],";
                                         sqlRequest += "[iparam2],";
                                         sqlRequest += "[iparam3],";
                                         sqlRequest += "[iparam4]";
                                        sqlRequest += ") VALUES (";
                                        sqlRequest += "@type,";
                                        sqlRequest += "@param1,";
                                        sqlRequest += "@param2,";
                                        sqlRequest += "@param3,";
                                        sqlRequest += "@param4,";
                                        sqlRequest += "@asked,";
                                        sqlRequest += "@lastDate,";
                                        sqlRequest += "@authorized,";
                                        sqlRequest += "@refreshEvery,";
                                        sqlRequest += "@maxCallsPerDay,";
                                        sqlRequest += "@iparam1,";
                                        sqlRequest += "@iparam2,";
                                        sqlRequest += "@iparam3,";
                                        sqlRequest += "@iparam4";
                                        sqlRequest += ");";
                    // One timestamp feeds both @asked and @lastDate, so a new row starts with
                    // asked equal to last.
                    DateTime dateNowTmp = DateTime.Now;
                    SqlCommand cmd = new SqlCommand(sqlRequest);
                    cmd.Parameters.Add("@asked", SqlDbType.DateTime).Value = dateNowTmp;
                    cmd.Parameters.Add("@lastDate", SqlDbType.DateTime).Value = dateNowTmp;
                    // Integer settings go in exactly as the item holds them, with no range check.
                    cmd.Parameters.Add("@type", SqlDbType.Int).Value = computer.type;
                    cmd.Parameters.Add("@authorized", SqlDbType.Int).Value = computer.authorized;
                    cmd.Parameters.Add("@refreshEvery", SqlDbType.Int).Value = computer.refreshEvery;
                    cmd.Parameters.Add("@maxCallsPerDay", SqlDbType.Int).Value = computer.maxCallsPerDay;
                    cmd.Parameters.Add("@iparam1", SqlDbType.Int).Value = computer.iparam1;
                    cmd.Parameters.Add("@iparam2", SqlDbType.Int).Value = computer.iparam2;
                    cmd.Parameters.Add("@iparam3", SqlDbType.Int).Value = computer.iparam3;
                    cmd.Parameters.Add("@iparam4", SqlDbType.Int).Value = computer.iparam4;
                    // param1 to param4 follow the same rule as MapBox: null or empty becomes "",
                    // anything else is bound with a size of 4000.
                    if (null == computer.param1 || "" == computer.param1)
                    {
                        cmd.Parameters.Add("@param1", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int paramLen = computer.param1.Length;
                        paramLen = paramLen + 1;
                        cmd.Parameters.Add("@param1", SqlDbType.NVarChar, 4000).Value = computer.param1;
                    }
                    if (null == computer.param2 || "" == computer.param2)
                    {
                        cmd.Parameters.Add("@param2", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int paramLen = computer.param2.Length;
                        paramLen = paramLen + 1;
                        cmd.Parameters.Add("@param2", SqlDbType.NVarChar, 4000).Value = computer.param2;
                    }
                    if (null == computer.param3 || "" == computer.param3)
                    {
                        cmd.Parameters.Add("@param3", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int paramLen = computer.param3.Length;
                        paramLen = paramLen + 1;
                        cmd.Parameters.Add("@param3", SqlDbType.NVarChar, 4000).Value = computer.param3;
                    }
                    if (null == computer.param4 || "" == computer.param4)
                    {
                        cmd.Parameters.Add("@param4", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int paramLen = computer.param4.Length;
                        paramLen = paramLen + 1;
                        cmd.Parameters.Add("@param4", SqlDbType.NVarChar, 4000).Value = computer.param4;
                    }
                    cmd.Connection = myConnection;
                    cmd.ExecuteNonQuery();

                    // Now, get the inserted record ID from the SQL server
                    sqlRequest = "Select @@Identity";
                    cmd.CommandText = sqlRequest;
                    // The identity is read with @@Identity on the same connection and converted to
                    // int; a failure here still leaves the row inserted but returns 0.
                    lastId = System.Convert.ToInt32(cmd.ExecuteScalar());

                    cmd.Dispose();
                }
            }
            catch (Exception ex)
            {
                AjouteDebugSQL("insertMapBoxMTItemSQL error=" + ex.Message);
                errorT = ex.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }

            return lastId;
        }
        /// <summary>
        /// Rewrites every data column of the MapBoxMT row matched by the item's counter, including
        /// all quota and integer settings, and returns true once the statement has run.
        /// </summary>
        public bool updateMapBoxMTItemSQL(QuaviZo.sources.mapBoxMTItem computer, ref string errorT)
        {
            SqlConnection myConnection = null;
            bool ok = false;
            if (this.ok != 1)
            {
                return ok;
            }
            try
            {
                myConnection = new SqlConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();

                    String sqlRequest = "UPDATE MapBoxMT SET "
                       + " [type]=@type,"
                       + "[param1]=@param1,"
                       + "[param2]=@param2,"
                       + "[param3]=@param3,"
                       + "[param4]=@param4,"
                       + "[asked]=@asked,"
                       + "[last]=@lastDate,"
                       + "[authorized]=@authorized,"
                       + "[refreshEvery]=@refreshEvery,"
                       + "[maxCallsPerDay]=@maxCallsPerDay,"
                       + "[iparam1]=@iparam1,"
                       + "[iparam2]=@iparam2,"
                       + "[iparam3]=@iparam3,"
                       + "[iparam4]=@iparam4"
                       + " WHERE (([compteur])=@compteur);";
                    // last becomes the current time on every update, while asked is copied from
                    // the item unchanged.
                    DateTime dateNowTmp = DateTime.Now;
                    SqlCommand cmd = new SqlCommand(sqlRequest);
                    cmd.Parameters.Add("@type", SqlDbType.Int).Value = computer.type;
                    cmd.Parameters.Add("@authorized", SqlDbType.Int).Value = computer.authorized;
                    cmd.Parameters.Add("@refreshEvery", SqlDbType.Int).Value = computer.refreshEvery;
                    cmd.Parameters.Add("@maxCallsPerDay", SqlDbType.Int).Value = computer.maxCallsPerDay;
                    cmd.Parameters.Add("@iparam1", SqlDbType.Int).Value = computer.iparam1;
                    cmd.Parameters.Add("@iparam2", SqlDbType.Int).Value = computer.iparam2;
                    cmd.Parameters.Add("@iparam3", SqlDbType.Int).Value = computer.iparam3;
                    cmd.Parameters.Add("@iparam4", SqlDbType.Int).Value = computer.iparam4;
                    // The counter is bound as NVarChar and compared with compteur; no matching row
                    // means zero rows changed but still a true result.
                    cmd.Parameters.Add("@compteur", SqlDbType.NVarChar, 255).Value = computer.counter;
                    cmd.Parameters.Add("@asked", SqlDbType.DateTime).Value = computer.asked;
                    cmd.Parameters.Add("@lastDate", SqlDbType.DateTime).Value = dateNowTmp;
                    // Null or empty text params overwrite stored values with "", so a partially
                    // filled item erases the other params.
                    if (null == computer.param1 || "" == computer.param1)
                    {
                        cmd.Parameters.Add("@param1", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int paramLen = computer.param1.Length;
                        paramLen = paramLen + 1;
                        cmd.Parameters.Add("@param1", SqlDbType.NVarChar, 4000).Value = computer.param1;
                    }
                    if (null == computer.param2 || "" == computer.param2)
                    {
                        cmd.Parameters.Add("@param2", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int paramLen = computer.param2.Length;
                        paramLen = paramLen + 1;
                        cmd.Parameters.Add("@param2", SqlDbType.NVarChar, 4000).Value = computer.param2;
                    }
                    if (null == computer.param3 || "" == computer.param3)
                    {
                        cmd.Parameters.Add("@param3", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int paramLen = computer.param3.Length;
                        paramLen = paramLen + 1;
                        cmd.Parameters.Add("@param3", SqlDbType.NVarChar, 4000).Value = computer.param3;
                    }
                    if (null == computer.param4 || "" == computer.param4)
                    {
                        cmd.Parameters.Add("@param4", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int paramLen = computer.param4.Length;
                        paramLen = paramLen + 1;
                        cmd.Parameters.Add("@param4", SqlDbType.NVarChar, 4000).Value = computer.param4;
                    }
                    cmd.Connection = myConnection;
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                    ok = true;
                }
            }
            catch (Exception ex)
            {
                AjouteDebugSQL("updateMapBoxMTItemSQL error=" + ex.Message);
                errorT = ex.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }

            return ok;
        }
        /// <summary>
        /// Deletes the MapBoxMT row whose compteur equals id; failures only set errorT and the
        /// result is true once the statement has run, matched or not.
        /// </summary>
        public bool deleteMapBoxMTItemSQL(int id, ref string errorT)
        {
            SqlConnection myConnection = null;
            bool ok = false;
            if (this.ok != 1)
            {
                return ok;
            }
            try
            {
                myConnection = new SqlConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();

                    String sqlRequest = "DELETE FROM MapBoxMT WHERE ((MapBoxMT.compteur)=@compteur);";

                    SqlCommand cmd = new SqlCommand(sqlRequest);
                    cmd.Connection = myConnection;
                    // The integer id is sent as its decimal text, as in deleteMapboxItemSQL.
                    cmd.Parameters.Add("@compteur", SqlDbType.NVarChar, 255).Value = id.ToString();
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                    ok = true;
                }
            }
            catch (Exception ex)
            {
                errorT = ex.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }

            return ok;
        }
        #endregion
    }
}
