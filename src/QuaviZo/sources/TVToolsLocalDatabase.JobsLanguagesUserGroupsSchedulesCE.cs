/*
 * Reads and writes scheduled jobs, languages, user groups and schedules in a SQL Server Compact
 * database for this partial class. Each public method opens its own SqlCeConnection, using
 * myConnectionStringRead for the list reads and myConnectionString for writes, runs its
 * statements, and closes and disposes the connection in a finally block. Failures are caught,
 * their message is kept in the shared error field and logged through TVT.AjouteDebug by most of
 * them, so callers get an empty or partial result instead of an exception. The schedule helpers
 * and ScheduledJobsDelete1CE instead take a connection the caller has already opened and let
 * exceptions pass up. Every method that opens its own connection logs its duration in milliseconds
 * when TVT.traceDuration is set.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.Net.Sockets;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Security.Cryptography;
using System.ServiceProcess;
using System.Web;
using System.Web.Services.Protocols;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices.ActiveDirectory;

namespace QuaviZo.sources
{
    /// <summary>
    /// manage the server sql data base
    /// en mode CE
    /// </summary>
    public partial class TVToolsLocalDatabase
    {
        #region variables
        #endregion
        #region Scheduled Jobs
        /// <summary>
        /// Returns the jobs of one company sorted by name, one ScheduledJobs per row. Columns are
        /// read by position from SELECT *, so the field mapping below depends on the table's column
        /// order, and a NULL column leaves that field at the value a new ScheduledJobs has. If
        /// reading fails part way, the rows read so far are returned and the message is left in
        /// error.
        /// </summary>
        public List<ScheduledJobs> getScheduledJobsListCE(int company_ID)
        {
            List<ScheduledJobs> list = new List<ScheduledJobs>();

            SqlCeConnection myConnection = null;
            // Masking with int.MaxValue clears the sign bit so the start time is never negative;
            // for example a tick count of int.MinValue + 5 becomes 5. The same mask is applied to
            // the stop time below.
            int startTime = Environment.TickCount & int.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    // Opening happens inside the try, so a bad connection string or an unreachable
                    // database file ends in the catch and an empty list is returned.
                    myConnection.Open();
                    string Sql = "SELECT * FROM scheduledJobs WHERE ((scheduledJobs.company_ID)=" + company_ID + ") ORDER BY scheduledJobs.name;";
                    SqlCeCommand myCommand = new SqlCeCommand(Sql);
                    myCommand.Connection = myConnection;

                    SqlCeDataReader myReader2 = myCommand.ExecuteReader();
                    while (myReader2.Read())
                    {
                        ScheduledJobs user = new ScheduledJobs();
                        if (!myReader2.IsDBNull(0)) user.compteur = myReader2.GetInt32(0);
                        if (!myReader2.IsDBNull(1)) user.company_ID = myReader2.GetInt32(1);
                        if (!myReader2.IsDBNull(2)) user.level = myReader2.GetInt32(2);
                        if (!myReader2.IsDBNull(3)) user.name = myReader2.GetString(3);
                        if (!myReader2.IsDBNull(4)) user.type = myReader2.GetInt32(4);
                        if (!myReader2.IsDBNull(5)) user.recurType = myReader2.GetInt32(5);
                        if (!myReader2.IsDBNull(6)) user.recurInterval = myReader2.GetInt32(6);
                        if (!myReader2.IsDBNull(7)) user.beginDate = myReader2.GetDateTime(7);
                        if (!myReader2.IsDBNull(8)) user.endDate = myReader2.GetDateTime(8);
                        if (!myReader2.IsDBNull(9)) user.jobDate = myReader2.GetDateTime(9);
                        if (!myReader2.IsDBNull(10)) user.lastExecuted = myReader2.GetDateTime(10);
                        if (!myReader2.IsDBNull(11)) user.Param1 = myReader2.GetString(11);
                        if (!myReader2.IsDBNull(12)) user.Param2 = myReader2.GetString(12);
                        if (!myReader2.IsDBNull(13)) user.Param3 = myReader2.GetString(13);
                        if (!myReader2.IsDBNull(14)) user.Param4 = myReader2.GetString(14);
                        if (!myReader2.IsDBNull(15)) user.Param5 = myReader2.GetString(15);
                        list.Add(user);
                    }
                    myReader2.Close();
                    myReader2.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug("getScheduledJobsListCE: error:" + error);
            }
            finally
            {
                // The connection may still be null if its constructor threw, and may be closed if
                // Open failed, which is why both checks come before Dispose.
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            // The measured time covers opening the connection and reading every row, not only the
            // query itself.
            if (TVT.traceDuration)
            {
                int duration;
                int stopTime = Environment.TickCount & int.MaxValue;
                duration = stopTime - startTime;
                TVT.AjouteDebug("getScheduledJobsList: duration of SQL: " + duration.ToString() + "ms");
            }
            return list;
        }
        /// <summary>
        /// Overwrites every editable column of the job whose compteur matches user.compteur;
        /// company_ID is left as it is. If no row has that key, the statement changes nothing and
        /// no error is raised.
        /// </summary>
        public void ScheduledJobsUpdateCE(ScheduledJobs user)
        {
            SqlCeConnection myConnection = null;
            int startTime = Environment.TickCount & int.MaxValue;
            string Sql;

            try
            {
                // Writes go through myConnectionString, not the read connection string used by
                // getScheduledJobsListCE.
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    DateTime d;
                    String begin;
                    // A null date is replaced with a fixed placeholder before formatting, with a
                    // later placeholder for endDate, so every date column always receives a value
                    // and reading the row back gives those placeholders, not null.
                    if (user.beginDate.HasValue) d = Convert.ToDateTime(user.beginDate);
                    else d = new DateTime(2000, 1, 1);
                    // The yyyy-MM-dd HH:mm format keeps minutes only, so seconds and fractions of
                    // seconds are lost on every save.
                    begin = d.ToString("yyyy-MM-dd HH:mm");
                    String end;
                    if (user.endDate.HasValue) d = Convert.ToDateTime(user.endDate);
                    else d = new DateTime(2040, 1, 1);
                    end = d.ToString("yyyy-MM-dd HH:mm");
                    String jobD;
                    if (user.jobDate.HasValue) d = Convert.ToDateTime(user.jobDate);
                    else d = new DateTime(2000, 1, 1);
                    jobD = d.ToString("yyyy-MM-dd HH:mm");
                    String lastE;
                    if (user.lastExecuted.HasValue) d = Convert.ToDateTime(user.lastExecuted);
                    else d = new DateTime(2000, 1, 1);
                    lastE = d.ToString("yyyy-MM-dd HH:mm");

                    // name and the five Param columns use ? markers bound to parameters below,
                    // while the numbers, dates and key are written straight into the text as
                    // literals.
                    Sql = "UPDATE scheduledJobs SET scheduledJobs.[name]=?";
                    Sql = Sql + ",scheduledJobs.[level]='" + user.level + "'";
                    Sql = Sql + ",scheduledJobs.[type]='" + user.type + "'";
                    Sql = Sql + ",scheduledJobs.[recurType]='" + user.recurType + "'";
                    Sql = Sql + ",scheduledJobs.[recurInterval]='" + user.recurInterval + "'";
                    Sql = Sql + ",scheduledJobs.[beginDate]='" + begin + "'";
                    Sql = Sql + ",scheduledJobs.[endDate]='" + end + "'";
                    Sql = Sql + ",scheduledJobs.[jobDate]='" + jobD + "'";
                    Sql = Sql + ",scheduledJobs.[lastExecuted]='" + lastE + "'";
                    Sql = Sql + ",scheduledJobs.[Param1]=?";
                    Sql = Sql + ",scheduledJobs.[Param2]=?";
                    Sql = Sql + ",scheduledJobs.[Param3]=?";
                    Sql = Sql + ",scheduledJobs.[Param4]=?";
                    Sql = Sql + ",scheduledJobs.[Param5]=?";
                    Sql = Sql + " WHERE ((scheduledJobs.compteur)=" + user.compteur + ");";

                    SqlCeCommand myCommand = new SqlCeCommand(Sql);

                    // The parameters are added in the same order as the ? markers in the
                    // statement: name first, then Param1 to Param5. Adding, removing or reordering
                    // a marker needs the same change here.
                    myCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = user.name;
                    myCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param1;
                    myCommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param2;
                    myCommand.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param3;
                    myCommand.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param4;
                    myCommand.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param5;

                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug("ScheduledJobsUpdate: error: " + error);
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
            if (TVT.traceDuration)
            {
                int duration;
                int stopTime = Environment.TickCount & int.MaxValue;
                duration = stopTime - startTime;
                TVT.AjouteDebug("ScheduledJobsUpdate: duration of SQL: " + duration.ToString() + "ms");
            }
        }
        /// <summary>
        /// Deletes one job by key on a connection the caller has already opened, and lets any
        /// exception reach the caller. An id of 0 is special: it removes every row of
        /// scheduledJobs, not a job with key 0.
        /// </summary>
        public void ScheduledJobsDelete1CE(ref SqlCeConnection myConnection, int id)
        {
            string Sql;
            if (id == 0)
            {
                Sql = "DELETE FROM scheduledJobs;";
            }
            else
            {
                Sql = "DELETE FROM scheduledJobs WHERE (((scheduledJobs.Compteur)=" + id + "));";
            }

            SqlCeCommand myCommand = new SqlCeCommand(Sql);
            myCommand.Connection = myConnection;

            myCommand.ExecuteNonQuery();
            myCommand.Dispose();
        }
        /// <summary>
        /// Opens a write connection, passes the same id to ScheduledJobsDelete1CE, so 0 still
        /// empties the table, and closes it again. A failure only sets error; it is not logged
        /// here.
        /// </summary>
        public void ScheduledJobsDeleteCE(int id)
        {
            SqlCeConnection myConnection = null;
            int startTime = Environment.TickCount & int.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    ScheduledJobsDelete1CE(ref myConnection, id);
                }
            }
            catch (Exception e)
            {
                error = e.Message;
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
            if (TVT.traceDuration)
            {
                int duration;
                int stopTime = Environment.TickCount & int.MaxValue;
                duration = stopTime - startTime;
                TVT.AjouteDebug("ScheduledJobsDelete: duration of SQL: " + duration.ToString() + "ms");
            }
        }
        /// <summary>
        /// Inserts user as a new job of company_ID, ignoring user.company_ID and user.compteur,
        /// then stores the key the database assigned in user.compteur. Null dates get the same
        /// placeholders as in ScheduledJobsUpdateCE.
        /// </summary>
        public void ScheduledJobsAddCE(ScheduledJobs user, int company_ID)
        {
            SqlCeConnection myConnection = null;
            int startTime = Environment.TickCount & int.MaxValue;
            string Sql;

            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    DateTime d;
                    String begin;
                    if (user.beginDate.HasValue) d = Convert.ToDateTime(user.beginDate);
                    else d = new DateTime(2000, 1, 1);
                    begin = d.ToString("yyyy-MM-dd HH:mm");
                    String end;
                    if (user.endDate.HasValue) d = Convert.ToDateTime(user.endDate);
                    else d = new DateTime(2040, 1, 1);
                    end = d.ToString("yyyy-MM-dd HH:mm");
                    String jobD;
                    if (user.jobDate.HasValue) d = Convert.ToDateTime(user.jobDate);
                    else d = new DateTime(2000, 1, 1);
                    jobD = d.ToString("yyyy-MM-dd HH:mm");
                    String lastE;
                    if (user.lastExecuted.HasValue) d = Convert.ToDateTime(user.lastExecuted);
                    else d = new DateTime(2000, 1, 1);
                    lastE = d.ToString("yyyy-MM-dd HH:mm");

                    Sql = "INSERT INTO scheduledJobs([company_ID],[level],[name],[type],[recurType],[recurInterval],[beginDate],[endDate],[jobDate],[lastExecuted],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";
                    Sql = Sql + "'" + company_ID + "',";
                    Sql = Sql + "'" + user.level + "',";
                    Sql = Sql + "?,";
                    Sql = Sql + "'" + user.type + "',";
                    Sql = Sql + "'" + user.recurType + "',";
                    Sql = Sql + "'" + user.recurInterval + "',";
                    Sql = Sql + "'" + begin + "',";
                    Sql = Sql + "'" + end + "',";
                    Sql = Sql + "'" + jobD + "',";
                    Sql = Sql + "'" + lastE + "',";
                    Sql = Sql + "?,";
                    Sql = Sql + "?,";
                    Sql = Sql + "?,";
                    Sql = Sql + "?,";
                    Sql = Sql + "?);";

                    // The name is logged before the insert runs, so it appears even when the
                    // insert then fails.
                    TVT.AjouteDebug("ScheduledJobsAdd:" + user.name);

                    SqlCeCommand myCommand = new SqlCeCommand(Sql);

                    // The six parameters follow the ? markers in order: name, then Param1 to
                    // Param5.
                    myCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = user.name;
                    myCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param1;
                    myCommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param2;
                    myCommand.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param3;
                    myCommand.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param4;
                    myCommand.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param5;

                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    // Select @@Identity runs on the same command and the same open connection, so
                    // it returns the key of the row just inserted; if the insert threw, this is
                    // not reached and user.compteur keeps its old value.
                    Sql = "Select @@Identity";
                    myCommand.CommandText = Sql;
                    user.compteur = Convert.ToInt32(myCommand.ExecuteScalar());
                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug("ScheduledJobsAdd: error: " + error);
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
            if (TVT.traceDuration)
            {
                int duration;
                int stopTime = Environment.TickCount & int.MaxValue;
                duration = stopTime - startTime;
                TVT.AjouteDebug("ScheduledJobsAdd: duration of SQL: " + duration.ToString() + "ms");
            }
        }
        #endregion
        #region TVT langue
        /// <summary>
        /// Returns all languages ordered by order1. If the table is empty it seeds it with a single
        /// French language row and returns that row alone, so callers get at least one entry unless
        /// an error occurs.
        /// </summary>
        public List<TVTLangue> getTVTLangueCE()
        {
            List<TVTLangue> list = new List<TVTLangue>();

            SqlCeConnection myConnection = null;
            int startTime = Environment.TickCount & int.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string Sql = "SELECT * FROM Languages ORDER BY Languages.order1;";
                    SqlCeCommand myCommand = new SqlCeCommand(Sql);
                    myCommand.Connection = myConnection;

                    SqlCeDataReader myReader2 = myCommand.ExecuteReader();
                    while (myReader2.Read())
                    {
                        TVTLangue user = new TVTLangue();
                        if (!myReader2.IsDBNull(0)) user.compteur = myReader2.GetInt32(0);
                        if (!myReader2.IsDBNull(1)) user.name = myReader2.GetString(1);
                        if (!myReader2.IsDBNull(2)) user.extension = myReader2.GetString(2);
                        if (!myReader2.IsDBNull(3)) user.Default = myReader2.GetInt32(3);
                        if (!myReader2.IsDBNull(4)) user.filename = myReader2.GetString(4);
                        if (!myReader2.IsDBNull(5)) user.order = myReader2.GetInt32(5);
                        list.Add(user);
                    }
                    myReader2.Close();
                    myReader2.Dispose();

                    // Seeding needs a write connection, so the read connection is closed and
                    // disposed and myConnection is replaced; the finally block then closes the new
                    // one.
                    if (list.Count == 0)
                    {
                        if (myConnection.State == ConnectionState.Open)
                        {
                            myConnection.Close();
                        }
                        myConnection.Dispose();
                        myConnection = new SqlCeConnection(myConnectionString);

                        if (myConnection != null)
                        {
                            myConnection.Open();

                            Sql = "INSERT INTO Languages([name],[extension ],[filename]) VALUES (";
                            Sql = Sql + "?,";
                            Sql = Sql + "?,";
                            Sql = Sql + "?);";

                            myCommand = new SqlCeCommand(Sql);

                            // The three parameters follow the three ? markers in order: name,
                            // extension, filename.
                            myCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 50).Value = "Français";
                            myCommand.Parameters.Add("@extension", System.Data.SqlDbType.NVarChar, 50).Value = "FR";
                            myCommand.Parameters.Add("@filename", System.Data.SqlDbType.NVarChar, 50).Value = "France.png";
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            Sql = "Select @@Identity";
                            myCommand.CommandText = Sql;

                            // The returned entry is built from the same literal values that were
                            // inserted, with Default and order left at the values a new TVTLangue
                            // has and its key taken from @@Identity.
                            TVTLangue user = new TVTLangue();
                            user.compteur = Convert.ToInt32(myCommand.ExecuteScalar());
                            user.name = "Français";
                            user.extension = "FR";
                            user.filename = "France.png";
                            list.Add(user);
                            myCommand.Dispose();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug("getTVTLangueCE: error:" + error);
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
            if (TVT.traceDuration)
            {
                int duration;
                int stopTime = Environment.TickCount & int.MaxValue;
                duration = stopTime - startTime;
                TVT.AjouteDebug("getTVTDashboardList: duration of SQL: " + duration.ToString() + "ms");
            }
            return list;
        }
        /// <summary>
        /// Saves a set of language changes on one connection: every entry of dashboard.ldi is
        /// inserted or updated, then every entry of dashboard.ldiD is deleted by key. Returns true
        /// only when at least one insert ran; updates and deletes alone return false. Statements
        /// run one by one with no transaction, so if one throws, the earlier ones stay applied, the
        /// rest are skipped, and only error is set.
        /// </summary>
        public bool TVTLangueUpdateAllCE(HeadTVTLangue dashboard)
        {
            SqlCeConnection myConnection = null;
            int startTime = Environment.TickCount & int.MaxValue;
            string Sql;
            bool miseajour = false;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // A null or empty ldi skips straight to the deletions.
                    if ((dashboard.ldi != null) && (dashboard.ldi.Count > 0))
                    {
                        for (int i = 0; i < dashboard.ldi.Count; i++)
                        {
                            TVTLangue l = dashboard.ldi[i];
                            // A compteur of 0 marks a language not yet stored; after the insert
                            // its new key is written back into l.compteur from @@Identity on the
                            // same connection.
                            if (l.compteur == 0)
                            {
                                Sql = "INSERT INTO Languages([Default],[order1],[name],[extension],[filename]) VALUES (";
                                Sql = Sql + "'" + l.Default + "',";
                                Sql = Sql + "'" + l.order + "',";
                                Sql = Sql + "?,";
                                Sql = Sql + "?,";
                                Sql = Sql + "?);";

                                SqlCeCommand myCommand = new SqlCeCommand(Sql);
                                myCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = l.name;
                                myCommand.Parameters.Add("@extension", System.Data.SqlDbType.NVarChar, 255).Value = l.extension;
                                myCommand.Parameters.Add("@filename", System.Data.SqlDbType.NVarChar, 255).Value = l.filename;
                                myCommand.Connection = myConnection;
                                myCommand.ExecuteNonQuery();
                                Sql = "Select @@Identity";
                                myCommand.CommandText = Sql;
                                l.compteur = Convert.ToInt32(myCommand.ExecuteScalar());
                                myCommand.Dispose();
                                miseajour = true;
                            }
                            else
                            {
                                // Existing entries are overwritten by key with every field,
                                // Default and order1 included; name, extension and filename are
                                // bound in that order to the three ? markers.
                                Sql = "UPDATE Languages SET Languages.[name]=?";
                                Sql = Sql + ",Languages.[Default]='" + l.Default + "'";
                                Sql = Sql + ",Languages.[order1]='" + l.order + "'";
                                Sql = Sql + ",Languages.[extension]=?";
                                Sql = Sql + ",Languages.[filename]=?";
                                Sql = Sql + " WHERE ((Languages.Compteur)=" + l.compteur + ");";
                                SqlCeCommand myCommand = new SqlCeCommand(Sql);

                                myCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = l.name;
                                myCommand.Parameters.Add("@extension", System.Data.SqlDbType.NVarChar, 4000).Value = l.extension;
                                myCommand.Parameters.Add("@filename", System.Data.SqlDbType.NVarChar, 4000).Value = l.filename;
                                myCommand.Connection = myConnection;
                                myCommand.ExecuteNonQuery();
                                myCommand.Dispose();
                            }
                        }
                    }
                    // Deletions run after the inserts and updates, so an existing entry that
                    // appears in both lists ends up deleted.
                    if ((dashboard.ldiD != null) && (dashboard.ldiD.Count > 0))
                    {
                        for (int i = 0; i < dashboard.ldiD.Count; i++)
                        {
                            TVTLangue c = dashboard.ldiD[i];
                            Sql = "DELETE FROM Languages WHERE (((Languages.compteur)=" + c.compteur + "));";
                            SqlCeCommand myCommand = new SqlCeCommand(Sql);
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            myCommand.Dispose();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                error = e.Message;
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
            if (TVT.traceDuration)
            {
                int duration;
                int stopTime = Environment.TickCount & int.MaxValue;
                duration = stopTime - startTime;
                TVT.AjouteDebug("TVTDashboardUpdate: duration of SQL: " + duration.ToString() + "ms");
            }
            return miseajour;
        }
        #endregion
        #region usersGroups
        /// <summary>
        /// Returns all user groups sorted by name, each with its fixed fields and a rights array
        /// filled from the columns that follow them; on failure the groups read so far are
        /// returned.
        /// </summary>
        public List<TVTUserGroup> getTVTUserGroupListCE()
        {
            List<TVTUserGroup> list = new List<TVTUserGroup>();

            SqlCeConnection myConnection = null;
            int startTime = Environment.TickCount & int.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string Sql = "SELECT * FROM usersgroups ORDER BY usersgroups.name;";
                    SqlCeCommand myCommand = new SqlCeCommand(Sql);
                    myCommand.Connection = myConnection;

                    SqlCeDataReader myReader2 = myCommand.ExecuteReader();
                    while (myReader2.Read())
                    {
                        TVTUserGroup user = new TVTUserGroup();
                        // Columns 0 to 3 hold the key, name, description and log value; a NULL
                        // leaves that field at its default.
                        if (!myReader2.IsDBNull(0)) user.Compteur = myReader2.GetInt32(0);
                        if (!myReader2.IsDBNull(1)) user.Name = myReader2.GetString(1);
                        if (!myReader2.IsDBNull(2)) user.description = myReader2.GetString(2);
                        if (!myReader2.IsDBNull(3)) user.log = myReader2.GetInt32(3);

                        // Rights are read from column 4 onward, so Rights[i] comes from column 3 +
                        // i for i from 1 to 39. A NULL right is skipped and keeps the default of
                        // the new TVTUserGroup, while later rights are still read.
                        // Rights[0] is never set here. If rights columns are added
                        // or moved, this offset and the bound of 40 must change with them.
                        for (int i = 1; i < 40; i++)
                        {
                            if (myReader2.IsDBNull(3 + i)) continue;
                            user.Rights[i] = myReader2.GetBoolean(3 + i);
                        }
                        list.Add(user);
                    }
                    myReader2.Close();
                    myReader2.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug("getTVTUserGroupListCE: error:" + error);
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
            if (TVT.traceDuration)
            {
                int duration;
                int stopTime = Environment.TickCount & int.MaxValue;
                duration = stopTime - startTime;
                TVT.AjouteDebug("getTVTUserGroupList: duration of SQL: " + duration.ToString() + "ms");
            }
            return list;
        }
        #endregion
        #region Schedule
        /// <summary>
        /// Builds a Schedule from the current row of a reader the caller has already advanced,
        /// reading columns 0 to 6 by position. Unlike the list readers it makes no NULL checks, so
        /// a NULL in any of those columns makes the Get call throw. STypeTrouve and TrouveCompteurS
        /// always start at 0.
        /// </summary>
        public Schedule readScheduleCE(SqlCeDataReader myReader)
        {
            Schedule s = new Schedule();
            s.CompteurS = myReader.GetInt32(0);
            s.SName = myReader.GetString(1);
            // Convert.ToDateTime on a DateTime returns the same value, so SDay and SDValid hold
            // exactly the stored dates.
            s.SDay = Convert.ToDateTime(myReader.GetDateTime(2));
            s.SDefaultSchedule = myReader.GetInt32(3);
            s.SType = myReader.GetInt32(4);
            s.SDValid = Convert.ToDateTime(myReader.GetDateTime(5));
            s.SLevel = myReader.GetInt32(6);
            s.STypeTrouve = 0;
            s.TrouveCompteurS = 0;
            return s;
        }
        /// <summary>
        /// Inserts s on a connection the caller has opened, then writes the new key back into
        /// s.CompteurS through the ref parameter. Exceptions are not caught here.
        /// </summary>
        public void creeScheduleCE(ref SqlCeConnection myConnection, ref Schedule s)
        {
            string Sql;
            // Both dates are formatted to the minute, so their seconds are dropped when stored.
            String day = s.SDay.ToString("yyyy-MM-dd HH:mm");
            String valid = s.SDValid.ToString("yyyy-MM-dd HH:mm");

            Sql = "INSERT INTO Schedules([SName],[SDay],[SDefaultSchedule],[SType],[SDValid],[SLevel]) VALUES (";
            Sql = Sql + "?,";
            Sql = Sql + "'" + day + "',";
            Sql = Sql + "'" + s.SDefaultSchedule + "',";
            Sql = Sql + "'" + s.SType + "',";
            Sql = Sql + "'" + valid + "',";
            Sql = Sql + "'" + s.SLevel + "');";

            // The logged text shows the ? marker, not the name, since the name is bound as a
            // parameter.
            TVT.AjouteDebug("creeSchedule:" + Sql);

            // A null SName is turned into an empty string, and because s is passed by ref the
            // caller's Schedule keeps that change.
            if (s.SName == null) s.SName = "";
            SqlCeCommand myCommand = new SqlCeCommand(Sql);
            myCommand.Parameters.Add("@SName", System.Data.SqlDbType.NVarChar, 50).Value = s.SName;
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            Sql = "Select @@Identity";
            myCommand.CommandText = Sql;
            s.CompteurS = Convert.ToInt32(myCommand.ExecuteScalar());
            myCommand.Dispose();
        }
        /// <summary>
        /// Overwrites every column of the Schedules row whose CompteurS matches s.CompteurS; SName
        /// is bound as the single ? parameter and the other values are written into the text.
        /// Exceptions reach the caller.
        /// </summary>
        public void updateScheduleCE(ref SqlCeConnection myConnection, ref Schedule s)
        {
            string Sql;
            String day = s.SDay.ToString("yyyy-MM-dd HH:mm");
            String valid = s.SDValid.ToString("yyyy-MM-dd HH:mm");

            Sql = "UPDATE Schedules SET Schedules.[SName]=?,";
            Sql = Sql + " Schedules.[SDay]='" + day + "',";
            Sql = Sql + " Schedules.[SDefaultSchedule]='" + s.SDefaultSchedule + "',";
            Sql = Sql + " Schedules.[SType]='" + s.SType + "',";
            Sql = Sql + " Schedules.[SDValid]='" + valid + "',";
            Sql = Sql + " Schedules.[SLevel]='" + s.SLevel + "'";
            Sql = Sql + " WHERE ((Schedules.CompteurS)=" + s.CompteurS + ");";

            TVT.AjouteDebug("updateSchedule:" + Sql);

            if (s.SName == null) s.SName = "";
            SqlCeCommand myCommand = new SqlCeCommand(Sql);
            myCommand.Parameters.Add("@SName", System.Data.SqlDbType.NVarChar, 50).Value = s.SName;
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();
        }

        /// <summary>
        /// Chooses between insert and update by key: a CompteurS of 0 means the schedule is not
        /// stored yet. For example, a new Schedule with CompteurS 0 is inserted and gets, say, 12
        /// back, so a second call with the same s updates row 12 instead of adding another row.
        /// </summary>
        public void updateScheduleOuCreeCE(ref SqlCeConnection myConnection, ref Schedule s)
        {
            if (s.CompteurS == 0)
                creeScheduleCE(ref myConnection, ref s);
            else
                updateScheduleCE(ref myConnection, ref s);
        }
        #endregion
    }
}
