/*
 * Reads and writes a SQL Server database for this partial class: IPTV channel rows,
 * EveryWhereTechniciens assignments, per-row masterLevel updates, a bulk data reset, dated file
 * copies of the database with pruning, and schema helpers that add missing tables and columns.
 * Most public methods open their own connection, from myConnectionStringRead for the two list
 * readers and from myConnectionString for writes, and close it in a finally block. Failures are
 * caught there and surface only through the shared error field, often also through AjouteDebugSQL,
 * plus an empty list or null result. The helpers taking a ref SqlConnection need a connection the
 * caller has already opened; of these, only createFieldSQL catches errors itself.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Returns every IPTVChannels row sorted by name, read over the read-only connection
        /// string. If the query fails partway, the rows read so far are still returned and the
        /// exception text lands in error, so an empty or short list does not by itself mean the
        /// table is empty.
        /// </summary>
        public List<IPTVChannel> getIPTVChannelsListSQL(int company_ID)
        {
            List<IPTVChannel> myHotspots = new List<IPTVChannel>();
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(this.myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string query = "SELECT * FROM IPTVChannels ORDER BY IPTVChannels.name;";
                    SqlCommand cmd1 = new SqlCommand(query);
                    cmd1.Connection = myConnection;
                    SqlDataReader myReader;
                    myReader = cmd1.ExecuteReader();
                    while (myReader.Read())
                    {
                        IPTVChannel mySong = new IPTVChannel();
                        // Columns are read by position from SELECT *, so the table's column order
                        // must stay compteur, number, name, logo; reordering them would mismatch
                        // the fields or throw a cast error. A NULL column leaves the field at the
                        // IPTVChannel default.
                        if (!myReader.IsDBNull(0)) { mySong.compteur = myReader.GetInt32(0); }
                        if (!myReader.IsDBNull(1)) { mySong.number = myReader.GetInt32(1); }
                        if (!myReader.IsDBNull(2)) { mySong.name = myReader.GetString(2); }
                        if (!myReader.IsDBNull(3)) { mySong.logo = myReader.GetString(3); }
                        myHotspots.Add(mySong);
                    }
                    myReader.Close();
                    myReader.Dispose();
                    cmd1.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Nothing in this method clears error on success, so callers should only read it
                // right after a failure they expect.
                error = ex.Message;
                this.AjouteDebugSQL("getIPTVChannelsListCE: error:" + error);
            }
            finally
            {
                // Runs whether the query worked or threw, so the connection is released even when
                // Open itself failed.
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) { myConnection.Close(); }
                    myConnection.Dispose();
                    myConnection = null;
                }
            }
            return myHotspots;
        }
        /// <summary>
        /// Overwrites name, logo and number of the row whose compteur matches; a compteur with no
        /// matching row changes nothing and raises no error.
        /// </summary>
        public void TVTIPTVChannelUpdateSQL(IPTVChannel user)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(this.myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string query = "UPDATE IPTVChannels SET IPTVChannels.[name]=@name,IPTVChannels.[logo]=@logo,IPTVChannels.[number]=@number WHERE ((IPTVChannels.compteur)=@compteur);";
                    // Only the SQL text with its placeholders is logged, not the values being
                    // written.
                    this.AjouteDebugSQL("TVTIPTVChannelUpdate:" + query);
                    SqlCommand cmd1 = new SqlCommand(query);
                    // The size of 50 makes SqlClient send at most 50 characters, so a longer name
                    // or logo is stored cut short; a null becomes an empty string rather than SQL
                    // NULL.
                    cmd1.Parameters.Add("@name", SqlDbType.NVarChar, 50).Value = user.name ?? "";
                    cmd1.Parameters.Add("@logo", SqlDbType.NVarChar, 50).Value = user.logo ?? "";
                    cmd1.Parameters.Add("@number", SqlDbType.Int).Value = user.number;
                    cmd1.Parameters.Add("@compteur", SqlDbType.Int).Value = user.compteur;
                    cmd1.Connection = myConnection;
                    cmd1.ExecuteNonQuery();
                    cmd1.Dispose();
                }
            }
            catch (Exception e)
            {
                // Unlike most methods here, a failure is only stored in error and not sent to
                // AjouteDebugSQL.
                error = e.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) { myConnection.Close(); }
                    myConnection.Dispose();
                    myConnection = null;
                }
            }
        }
        /// <summary>
        /// Deletes one channel by compteur on a connection the caller has already opened and still
        /// owns; it neither opens nor closes it. There is no catch, so a SQL error propagates to
        /// the caller.
        /// </summary>
        public void TVTIPTVChannelDelete1SQL(ref SqlConnection myConnection, int id)
        {
            string query = "DELETE FROM IPTVChannels WHERE (((IPTVChannels.compteur)=@id));";
            SqlCommand cmd1 = new SqlCommand(query);
            cmd1.Connection = myConnection;
            cmd1.Parameters.Add("@id", SqlDbType.Int).Value = id;
            cmd1.ExecuteNonQuery();
            cmd1.Dispose();
        }
        /// <summary>
        /// Standalone form of the delete: opens its own connection, calls TVTIPTVChannelDelete1SQL,
        /// and turns any exception into the error field.
        /// </summary>
        public void TVTIPTVChannelDeleteSQL(int id)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(this.myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    TVTIPTVChannelDelete1SQL(ref myConnection, id);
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
                    if (myConnection.State == ConnectionState.Open) { myConnection.Close(); }
                    myConnection.Dispose();
                    myConnection = null;
                }
            }
        }
        /// <summary>
        /// Inserts a channel and writes the new identity value back into user.compteur, so the
        /// caller's object gains its key. On failure compteur keeps whatever value it had before
        /// the call.
        /// </summary>
        public void TVTIPTVChannelAddSQL(IPTVChannel user)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(this.myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string query = "INSERT INTO IPTVChannels([name],[logo],[number]) VALUES (@name,@logo,@number);";
                    // Logged before the null checks below, so a null name shows as nothing after
                    // the colon.
                    this.AjouteDebugSQL("TVTIPTVChannelAdd:" + user.name);
                    // These assignments change the caller's object: after the call a null name or
                    // logo reads as an empty string.
                    if (user.name == null) { user.name = ""; }
                    if (user.logo == null) { user.logo = ""; }
                    SqlCommand cmd1 = new SqlCommand(query);
                    // Size -1 maps to nvarchar(max), so unlike the update method the insert does
                    // not cut long values to 50 characters.
                    cmd1.Parameters.Add("@name", SqlDbType.NVarChar, -1).Value = user.name ?? "";
                    cmd1.Parameters.Add("@logo", SqlDbType.NVarChar, -1).Value = user.logo ?? "";
                    cmd1.Parameters.Add("@number", SqlDbType.Int).Value = user.number;
                    cmd1.Connection = myConnection;
                    cmd1.ExecuteNonQuery();
                    // @@Identity is scoped to the session, so it must run on this same open
                    // connection right after the INSERT; closing or swapping the connection in
                    // between would lose the new key. The parameters still attached to cmd1 are
                    // not referenced by this query.
                    query = "Select @@Identity";
                    cmd1.CommandText = query;
                    // If the insert created no identity value, ExecuteScalar yields DBNull and
                    // Convert.ToInt32 throws, which the catch below records.
                    user.compteur = Convert.ToInt32(cmd1.ExecuteScalar());
                    cmd1.Dispose();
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
                    if (myConnection.State == ConnectionState.Open) { myConnection.Close(); }
                    myConnection.Dispose();
                    myConnection = null;
                }
            }
        }
        /// <summary>
        /// Asks SQL Server to list the files inside a backup file and keeps the logical names of
        /// the data file ("D") and the log file ("L"). The path is opened by the database server,
        /// not by this process, so it must be reachable from the server machine. Returns null on
        /// any failure.
        /// </summary>
        private DatabaseFileList GetDatabaseFileList(string connectionString, string localDatabasePath)
        {
            try
            {
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    string restoreQuery = "RESTORE FILELISTONLY FROM DISK = @localDatabasePath";
                    connection.Open();
                    using (SqlCommand command1 = new SqlCommand(restoreQuery, connection))
                    {
                        command1.CommandType = System.Data.CommandType.Text;
                        command1.Parameters.AddWithValue("@localDatabasePath", localDatabasePath);
                        using (SqlDataReader reader = command1.ExecuteReader())
                        {
                            DatabaseFileList databaseFileList = new DatabaseFileList();
                            while (reader.Read())
                            {
                                string type = reader["Type"].ToString();
                                // Other file types in the listing are ignored; if the backup holds
                                // several data or log files, the last one read wins.
                                switch (type)
                                {
                                    case "D":
                                        databaseFileList.DataName = reader["LogicalName"].ToString();
                                        break;
                                    case "L":
                                        databaseFileList.LogName = reader["LogicalName"].ToString();
                                        break;
                                }
                            }
                            return databaseFileList;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.error = ex.Message;
                this.AjouteDebugSQL("GetDatabaseFileList error:" + this.error);
            }
            return null;
        }
        /// <summary>
        /// Empties a fixed list of tables, keeping only the Companies and mainOptions rows that
        /// belong to myCompanyID. Each DELETE runs as its own statement with no transaction, so if
        /// one fails the remaining tables are left as they were while the ones before it stay
        /// emptied.
        /// </summary>
        public void resetDatabaseSQL(int myCompanyID)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(this.myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string query = "DELETE FROM EmergencyTimes;";
                    SqlCommand cmd0 = new SqlCommand(query);
                    cmd0.Connection = myConnection;
                    cmd0.ExecuteNonQuery();
                    cmd0.Dispose();
                    query = "DELETE FROM MediaItems;";
                    SqlCommand cmd1 = new SqlCommand(query);
                    cmd1.Connection = myConnection;
                    cmd1.ExecuteNonQuery();
                    cmd1.Dispose();
                    query = "DELETE FROM RensDate;";
                    cmd1 = new SqlCommand(query);
                    cmd1.Connection = myConnection;
                    cmd1.ExecuteNonQuery();
                    cmd1.Dispose();
                    query = "DELETE FROM RensNum;";
                    cmd1 = new SqlCommand(query);
                    cmd1.Connection = myConnection;
                    cmd1.ExecuteNonQuery();
                    cmd1.Dispose();
                    query = "DELETE FROM RensString;";
                    cmd1 = new SqlCommand(query);
                    cmd1.Connection = myConnection;
                    cmd1.ExecuteNonQuery();
                    cmd1.Dispose();
                    query = "DELETE FROM RensMemo;";
                    cmd1 = new SqlCommand(query);
                    cmd1.Connection = myConnection;
                    cmd1.ExecuteNonQuery();
                    cmd1.Dispose();
                    query = "DELETE FROM Schedules;";
                    cmd1 = new SqlCommand(query);
                    cmd1.Connection = myConnection;
                    cmd1.ExecuteNonQuery();
                    cmd1.Dispose();
                    query = "DELETE FROM ScheduleLevels;";
                    cmd1 = new SqlCommand(query);
                    cmd1.Connection = myConnection;
                    cmd1.ExecuteNonQuery();
                    cmd1.Dispose();
                    query = "DELETE FROM ScheduleGroups;";
                    cmd1 = new SqlCommand(query);
                    cmd1.Connection = myConnection;
                    cmd1.ExecuteNonQuery();
                    cmd1.Dispose();
                    query = "DELETE FROM ScheduleElements;";
                    cmd1 = new SqlCommand(query);
                    cmd1.Connection = myConnection;
                    cmd1.ExecuteNonQuery();
                    cmd1.Dispose();
                    query = "DELETE FROM ScheduleElementItems;";
                    cmd1 = new SqlCommand(query);
                    cmd1.Connection = myConnection;
                    cmd1.ExecuteNonQuery();
                    cmd1.Dispose();
                    // Removes every company except the given one; if myCompanyID matches no row,
                    // all companies are deleted.
                    query = "DELETE FROM Companies WHERE ((Companies.companyID)<>@myCompanyID);";
                    cmd1 = new SqlCommand(query);
                    cmd1.Connection = myConnection;
                    cmd1.Parameters.Add("@myCompanyID", SqlDbType.Int).Value = myCompanyID;
                    cmd1.ExecuteNonQuery();
                    cmd1.Dispose();
                    query = "DELETE FROM users;";
                    cmd1 = new SqlCommand(query);
                    cmd1.Connection = myConnection;
                    cmd1.ExecuteNonQuery();
                    cmd1.Dispose();
                    query = "DELETE FROM logs;";
                    cmd1 = new SqlCommand(query);
                    cmd1.Connection = myConnection;
                    cmd1.ExecuteNonQuery();
                    cmd1.Dispose();
                    query = "DELETE FROM logsStats;";
                    cmd1 = new SqlCommand(query);
                    cmd1.Connection = myConnection;
                    cmd1.ExecuteNonQuery();
                    cmd1.Dispose();
                    query = "DELETE  FROM usersLog;";
                    cmd1 = new SqlCommand(query);
                    cmd1.Connection = myConnection;
                    cmd1.ExecuteNonQuery();
                    cmd1.Dispose();
                    query = "DELETE FROM usersOptions;";
                    cmd1 = new SqlCommand(query);
                    cmd1.Connection = myConnection;
                    cmd1.ExecuteNonQuery();
                    cmd1.Dispose();
                    // Same company filter as for Companies, applied to company_ID, so the kept
                    // company's options survive the reset.
                    query = "DELETE FROM mainOptions WHERE ((mainOptions.company_ID)<>@myCompanyID);";
                    cmd1 = new SqlCommand(query);
                    cmd1.Connection = myConnection;
                    cmd1.Parameters.Add("@myCompanyID", SqlDbType.Int).Value = myCompanyID;
                    cmd1.ExecuteNonQuery();
                    cmd1.Dispose();
                    query = "DELETE FROM Journal;";
                    cmd1 = new SqlCommand(query);
                    cmd1.Connection = myConnection;
                    cmd1.ExecuteNonQuery();
                    cmd1.Dispose();
                    query = "DELETE FROM JournalModif;";
                    cmd1 = new SqlCommand(query);
                    cmd1.Connection = myConnection;
                    cmd1.ExecuteNonQuery();
                    cmd1.Dispose();
                    query = "DELETE FROM Jobs;";
                    cmd1 = new SqlCommand(query);
                    cmd1.Connection = myConnection;
                    cmd1.ExecuteNonQuery();
                    cmd1.Dispose();
                    query = "DELETE FROM masterDBKeywords;";
                    cmd1 = new SqlCommand(query);
                    cmd1.Connection = myConnection;
                    cmd1.ExecuteNonQuery();
                    cmd1.Dispose();
                    query = "DELETE FROM Computers;";
                    cmd1 = new SqlCommand(query);
                    cmd1.Connection = myConnection;
                    cmd1.ExecuteNonQuery();
                    cmd1.Dispose();
                    query = "DELETE FROM ComputersStates;";
                    cmd1 = new SqlCommand(query);
                    cmd1.Connection = myConnection;
                    cmd1.ExecuteNonQuery();
                    cmd1.Dispose();
                    query = "DELETE FROM ComputersProblems;";
                    cmd1 = new SqlCommand(query);
                    cmd1.Connection = myConnection;
                    cmd1.ExecuteNonQuery();
                    cmd1.Dispose();
                    query = "DELETE FROM databaseValidation;";
                    cmd1 = new SqlCommand(query);
                    cmd1.Connection = myConnection;
                    cmd1.ExecuteNonQuery();
                    cmd1.Dispose();
                    query = "DELETE FROM MediasDatabases;";
                    cmd1 = new SqlCommand(query);
                    cmd1.Connection = myConnection;
                    cmd1.ExecuteNonQuery();
                    cmd1.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("resetDatabaseCE: error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) { myConnection.Close(); }
                    myConnection.Dispose();
                    myConnection = null;
                }
            }
        }
        /// <summary>
        /// Deletes older dated copies of the database in the backups folder and keeps one. It looks
        /// for names built as the database name up to its last dot, a dash, a yyyy-MM-dd date and
        /// TVT.extDB, for each day from 3 to 30 days before today; copies from today and the two
        /// days before are never touched.
        /// </summary>
        public void cleanBackupDatabaseSQL(String databasePath, String databaseName)
        {
            try
            {
                List<String> delfiles = new List<String>();
                DateTime backupDate = DateTime.Now;
                // A databaseName with no dot gives -1 here, and Substring(0, -1) then throws,
                // which the catch below logs.
                int indexDB = databaseName.LastIndexOf(".");
                String extensionD = databaseName.Substring(indexDB + 1);
                String dbnameD = databaseName.Substring(0, indexDB);
                // Starting two days back and subtracting one more day before each check makes the
                // first date tested three days ago and the 28th tested thirty days ago.
                TimeSpan aspan = new TimeSpan(2, 0, 0, 0, 0);
                backupDate = backupDate.Subtract(aspan);
                for (int i = 0; i < 28; i++)
                {
                    aspan = new TimeSpan(1, 0, 0, 0, 0);
                    backupDate = backupDate.Subtract(aspan);
                    String backupDatabaseName = dbnameD + "-" + backupDate.ToString("yyyy-MM-dd") + "." + this.TVT.extDB;
                    String fullDatabasePath = databasePath + "\\backups\\" + backupDatabaseName;
                    if (System.IO.File.Exists(fullDatabasePath))
                    {
                        delfiles.Add(fullDatabasePath);
                    }
                }
                // Files were collected newest first, so this loop deletes all but the last, which
                // is the oldest found. Example: copies from 3, 10 and 25 days ago give a list of
                // three; the first two are deleted and the 25-day-old copy remains. With one match
                // or none, nothing is deleted.
                if (delfiles.Count > 1)
                {
                    for (int i = 0; i < delfiles.Count - 1; i++)
                    {
                        System.IO.File.Delete(delfiles[i]);
                    }
                }
            }
            catch (Exception e)
            {
                AjouteDebugSQL("backupDatabase error:" + e.Message);
            }
        }
        /// <summary>
        /// Calls cleanBackupDatabase first, then copies the database file to backups under today's
        /// date. Because an existing copy for today is left alone, repeated calls on the same day
        /// produce at most one copy, holding the file as it was at the first call.
        /// </summary>
        public void backupDatabaseSQL(String databasePath, String databaseName)
        {
            cleanBackupDatabase(databasePath, databaseName);
            try
            {
                // The local clock picks the date, so the name matches what cleanBackupDatabaseSQL
                // builds for the same day.
                DateTime backupDate = DateTime.Now;
                int indexDB = databaseName.LastIndexOf(".");
                String extensionD = databaseName.Substring(indexDB + 1);
                String dbnameD = databaseName.Substring(0, indexDB);
                String backupDatabaseName = dbnameD + "-" + backupDate.ToString("yyyy-MM-dd") + "." + this.TVT.extDB;
                String backupDatabasePath = databasePath + "\\backups\\" + backupDatabaseName;
                String databaseFileFullPath = databasePath + "\\" + databaseName;
                if (!System.IO.File.Exists(backupDatabasePath))
                {
                    // creeTousDirectory receives the full target file path; it runs before the
                    // copy so the copy has a destination.
                    this.TVT.creeTousDirectory(backupDatabasePath);
                    System.IO.File.Copy(databaseFileFullPath, backupDatabasePath, true);
                }
            }
            catch (Exception e)
            {
                AjouteDebugSQL("backupDatabase error:" + e.Message);
            }
        }
        /// <summary>
        /// Sets masterLevel on one ScheduleLevels row chosen by compteur; no match changes nothing
        /// and raises no error.
        /// </summary>
        public void updateSLLEltSQL(int compteur, int level)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(this.myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string query = "UPDATE ScheduleLevels SET ScheduleLevels.[masterLevel]=@level WHERE ((ScheduleLevels.[compteur])=@compteur);";
                    SqlCommand cmd1 = new SqlCommand(query);
                    cmd1.Connection = myConnection;
                    cmd1.Parameters.Add("@level", SqlDbType.Int).Value = level;
                    cmd1.Parameters.Add("@compteur", SqlDbType.Int).Value = compteur;
                    cmd1.ExecuteNonQuery();
                    cmd1.Dispose();
                }
            }
            catch (Exception e)
            {
                // Failures are both logged and kept in error.
                if (e.Message != null) { this.AjouteDebugSQL("updateSLLEltSQL error:" + e.Message); }
                error = e.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) { myConnection.Close(); }
                    myConnection.Dispose();
                    myConnection = null;
                }
            }
        }
        /// <summary>
        /// Same operation as updateSLLEltSQL, applied to a MediaItems row.
        /// </summary>
        public void updateMILEltSQL(int compteur, int level)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(this.myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string query = "UPDATE MediaItems SET MediaItems.[masterLevel]=@level WHERE ((MediaItems.[compteur])=@compteur);";
                    SqlCommand cmd1 = new SqlCommand(query);
                    cmd1.Connection = myConnection;
                    cmd1.Parameters.Add("@level", SqlDbType.Int).Value = level;
                    cmd1.Parameters.Add("@compteur", SqlDbType.Int).Value = compteur;
                    cmd1.ExecuteNonQuery();
                    cmd1.Dispose();
                }
            }
            catch (Exception e)
            {
                if (e.Message != null) { this.AjouteDebugSQL("updateMILEltSQL error:" + e.Message); }
                error = e.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) { myConnection.Close(); }
                    myConnection.Dispose();
                    myConnection = null;
                }
            }
        }
        /// <summary>
        /// Reads EveryWhereTechniciens rows chosen by mode: 1 by technician, 2 by userLevelId, 3 by
        /// compteur, 4 by technician and current date, any other value gives all rows. The id
        /// argument matters only for modes 1 to 4.
        /// </summary>
        public List<EveryWhereTechnicien> getEveryWhereTechnicienSQL(int id, String filter = "", int mode = 0)
        {
            List<EveryWhereTechnicien> myHotspots = new List<EveryWhereTechnicien>();
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(this.myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string query = "";
                    // Mode 3 filters on the primary key, so it yields at most one row, still
                    // returned as a list.
                    switch (mode)
                    {
                        case 1: query = "SELECT * FROM EveryWhereTechniciens WHERE TechnicienId=@id ORDER BY StartDate DESC;"; break;
                        case 2: query = "SELECT * FROM EveryWhereTechniciens WHERE userLevelId=@id ORDER BY TechnicienId DESC;"; break;
                        case 3: query = "SELECT * FROM EveryWhereTechniciens WHERE compteur=@id ORDER BY TechnicienId DESC;"; break;
                        case 4:
                            // EndDate is treated as inclusive of its whole day. Adding one day and
                            // comparing with "<" lets an assignment ending on day D at midnight
                            // still match throughout day D. A start at any time of the current
                            // day also matches, as it is before the next midnight.
                            query = "SELECT * FROM EveryWhereTechniciens WHERE TechnicienId=@id AND StartDate < DATEADD(day, 1, @CurrentDate) AND @CurrentDate < DATEADD(day, 1, EndDate) ORDER BY StartDate DESC;";
                            break;
                        default: query = "SELECT * FROM EveryWhereTechniciens ORDER BY TechnicienId, StartDate DESC;"; break;
                    }
                    SqlCommand cmd1 = new SqlCommand(query);
                    cmd1.Connection = myConnection;
                    // The default query has no @id placeholder, so the parameter is only attached
                    // for the modes that reference it.
                    if ((mode >= 1) && (mode <= 4)) { cmd1.Parameters.Add("@id", SqlDbType.Int).Value = id; }
                    // Date drops the time, so @CurrentDate is today's local midnight and the mode
                    // 4 window covers the whole day regardless of when the call happens.
                    // AddWithValue infers the SQL type from the DateTime value.
                    if (mode == 4) { cmd1.Parameters.AddWithValue("@CurrentDate", DateTime.Now.Date); }
                    SqlDataReader myReader;
                    myReader = cmd1.ExecuteReader();
                    while (myReader.Read())
                    {
                        EveryWhereTechnicien mySong = new EveryWhereTechnicien();
                        // Columns are read by position from SELECT *, so the table must keep this
                        // 14-column order; a reorder would mismatch the fields or throw a cast
                        // error.
                        if (!myReader.IsDBNull(0)) { mySong.compteur = myReader.GetInt32(0); }
                        if (!myReader.IsDBNull(1)) { mySong.TechnicienId = myReader.GetInt32(1); }
                        if (!myReader.IsDBNull(2)) { mySong.TechnicienFullName = myReader.GetString(2); }
                        if (!myReader.IsDBNull(3)) { mySong.userLevelId = myReader.GetInt32(3); }
                        if (!myReader.IsDBNull(4)) { mySong.userLevelName = myReader.GetString(4); }
                        if (!myReader.IsDBNull(5)) { mySong.Created = myReader.GetDateTime(5); }
                        if (!myReader.IsDBNull(6)) { mySong.CreatedId = myReader.GetInt32(6); }
                        if (!myReader.IsDBNull(7)) { mySong.CreatedName = myReader.GetString(7); }
                        if (!myReader.IsDBNull(8)) { mySong.LastUpdated = myReader.GetDateTime(8); }
                        if (!myReader.IsDBNull(9)) { mySong.LastUpdatedId = myReader.GetInt32(9); }
                        if (!myReader.IsDBNull(10)) { mySong.LastUpdatedName = myReader.GetString(10); }
                        if (!myReader.IsDBNull(11)) { mySong.StartDate = myReader.GetDateTime(11); }
                        if (!myReader.IsDBNull(12)) { mySong.EndDate = myReader.GetDateTime(12); }
                        if (!myReader.IsDBNull(13)) { mySong.Extra = myReader.GetString(13); }
                        myHotspots.Add(mySong);
                    }
                    myReader.Close();
                    myReader.Dispose();
                    cmd1.Dispose();
                }
            }
            catch (Exception ex)
            {
                // The message is logged with no method prefix, unlike the other methods here.
                error = ex.Message;
                AjouteDebugSQL(error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) { myConnection.Close(); }
                    myConnection.Dispose();
                    myConnection = null;
                }
            }
            return myHotspots;
        }
        /// <summary>
        /// Rewrites one assignment by compteur and returns the same object on success or null on
        /// failure. Created, CreatedId and CreatedName are not in the SET list, so stored creation
        /// details survive any values the caller put in them.
        /// </summary>
        public EveryWhereTechnicien EveryWhereTechnicienUpdateSQL(EveryWhereTechnicien technicien)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(this.myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string query = "UPDATE EveryWhereTechniciens SET TechnicienId=@TechnicienId,TechnicienFullName=@TechnicienFullName,userLevelId=@userLevelId,userLevelName=@userLevelName,LastUpdated=@LastUpdated,LastUpdatedId=@LastUpdatedId,LastUpdatedName=@LastUpdatedName,StartDate=@StartDate,EndDate=@EndDate,Extra=@Extra WHERE (compteur=@compteur);";
                    SqlCommand cmd1 = new SqlCommand(query);
                    cmd1.Parameters.Add("@TechnicienId", SqlDbType.Int).Value = technicien.TechnicienId;
                    // Names are capped at 512 characters by the parameter size; longer text is
                    // stored cut short.
                    cmd1.Parameters.Add("@TechnicienFullName", SqlDbType.NVarChar, 512).Value = technicien.TechnicienFullName ?? "";
                    cmd1.Parameters.Add("@userLevelId", SqlDbType.Int).Value = technicien.userLevelId;
                    cmd1.Parameters.Add("@userLevelName", SqlDbType.NVarChar, 512).Value = technicien.userLevelName ?? "";
                    // SQL datetime cannot hold DateTime.MinValue, so an unset date makes the
                    // update fail and the method return null.
                    cmd1.Parameters.Add("@LastUpdated", SqlDbType.DateTime).Value = technicien.LastUpdated;
                    cmd1.Parameters.Add("@LastUpdatedId", SqlDbType.Int).Value = technicien.LastUpdatedId;
                    cmd1.Parameters.Add("@LastUpdatedName", SqlDbType.NVarChar, 512).Value = technicien.LastUpdatedName ?? "";
                    cmd1.Parameters.Add("@StartDate", SqlDbType.DateTime).Value = technicien.StartDate;
                    cmd1.Parameters.Add("@EndDate", SqlDbType.DateTime).Value = technicien.EndDate;
                    cmd1.Parameters.Add("@Extra", SqlDbType.Text).Value = technicien.Extra ?? "";
                    cmd1.Parameters.Add("@compteur", SqlDbType.Int).Value = technicien.compteur;
                    cmd1.Connection = myConnection;
                    cmd1.ExecuteNonQuery();
                    cmd1.Dispose();
                    // Returning from inside try still runs the finally block, so the connection is
                    // closed before the caller gets the object.
                    return technicien;
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("EveryWhereTechnicienUpdateSQL: error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) { myConnection.Close(); }
                    myConnection.Dispose();
                    myConnection = null;
                }
            }
            return null;
        }
        /// <summary>
        /// Deletes one assignment by compteur; an id with no matching row is not an error.
        /// </summary>
        public void EveryWhereTechnicienDeleteSQL(int id)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(this.myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string query = "DELETE FROM EveryWhereTechniciens WHERE (compteur=@id);";
                    SqlCommand cmd1 = new SqlCommand(query);
                    cmd1.Connection = myConnection;
                    cmd1.Parameters.Add("@id", SqlDbType.Int).Value = id;
                    cmd1.ExecuteNonQuery();
                    cmd1.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("EveryWhereTechnicienDeleteSQL: error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) { myConnection.Close(); }
                    myConnection.Dispose();
                    myConnection = null;
                }
            }
        }
        /// <summary>
        /// Inserts an assignment, including the Created fields that the update leaves untouched,
        /// and returns it with compteur set from the new identity value, or null on failure.
        /// </summary>
        public EveryWhereTechnicien EveryWhereTechnicienAddSQL(EveryWhereTechnicien technicien)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(this.myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string query = "INSERT INTO EveryWhereTechniciens(TechnicienId, TechnicienFullName, userLevelId, userLevelName, Created, CreatedId, CreatedName, LastUpdated, LastUpdatedId, LastUpdatedName, StartDate, EndDate, Extra) VALUES (@TechnicienId,@TechnicienFullName,@userLevelId,@userLevelName,@Created,@CreatedId,@CreatedName,@LastUpdated,@LastUpdatedId,@LastUpdatedName,@StartDate,@EndDate,@Extra);";
                    SqlCommand cmd1 = new SqlCommand(query);
                    cmd1.Parameters.Add("@TechnicienId", SqlDbType.Int).Value = technicien.TechnicienId;
                    cmd1.Parameters.Add("@TechnicienFullName", SqlDbType.NVarChar, -1).Value = technicien.TechnicienFullName ?? ""; ;
                    cmd1.Parameters.Add("@userLevelId", SqlDbType.Int).Value = technicien.userLevelId;
                    cmd1.Parameters.Add("@userLevelName", SqlDbType.NVarChar, -1).Value = technicien.userLevelName ?? ""; ;
                    cmd1.Parameters.Add("@Created", SqlDbType.DateTime).Value = technicien.Created;
                    cmd1.Parameters.Add("@CreatedId", SqlDbType.Int).Value = technicien.CreatedId;
                    cmd1.Parameters.Add("@CreatedName", SqlDbType.NVarChar, -1).Value = technicien.CreatedName ?? "";
                    cmd1.Parameters.Add("@LastUpdated", SqlDbType.DateTime).Value = technicien.LastUpdated;
                    cmd1.Parameters.Add("@LastUpdatedId", SqlDbType.Int).Value = technicien.LastUpdatedId;
                    cmd1.Parameters.Add("@LastUpdatedName", SqlDbType.NVarChar, -1).Value = technicien.LastUpdatedName ?? ""; ;
                    cmd1.Parameters.Add("@StartDate", SqlDbType.DateTime).Value = technicien.StartDate;
                    cmd1.Parameters.Add("@EndDate", SqlDbType.DateTime).Value = technicien.EndDate;
                    cmd1.Parameters.Add("@Extra", SqlDbType.NVarChar, -1).Value = technicien.Extra ?? ""; ;
                    cmd1.Connection = myConnection;
                    cmd1.ExecuteNonQuery();
                    // Must run on the same open connection as the INSERT, because @@Identity
                    // reports the last identity value of this session.
                    query = "Select @@Identity";
                    cmd1.CommandText = query;
                    technicien.compteur = Convert.ToInt32(cmd1.ExecuteScalar());
                    cmd1.Dispose();
                    return technicien;
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("EveryWhereTechnicienAddSQL exception: " + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) { myConnection.Close(); }
                    myConnection.Dispose();
                    myConnection = null;
                }
            }
            return null;
        }
        /// <summary>
        /// A zero compteur means the row was never stored and is inserted; any other value,
        /// negative included, is treated as an existing key and updated.
        /// </summary>
        public EveryWhereTechnicien updateOrCreateEveryWhereTechnicienSQL(EveryWhereTechnicien technicien)
        {
            if (technicien.compteur != 0) { return EveryWhereTechnicienUpdateSQL(technicien); } else return EveryWhereTechnicienAddSQL(technicien);
        }
        /// <summary>
        /// Checks for a table by name on an already open connection. GetSchema("Tables") takes
        /// catalog, schema, table name and table type as restrictions; only the name is set, so a
        /// table of that name in any schema counts.
        /// </summary>
        public bool DoesTableExistSQL(ref SqlConnection myConnection, String tblName)
        {
            bool result = false;
            DataTable dtTablesList = myConnection.GetSchema("Tables", new string[] { null, null, tblName });
            if (dtTablesList.Rows.Count == 0) { result = false; }
            else { result = true; }
            dtTablesList.Dispose();
            return result;
        }
        /// <summary>
        /// Checks for a column by selecting at most one row and reading the columns Fill creates in
        /// the DataTable; column definitions are loaded even when the table is empty. A missing
        /// table makes the SELECT throw, and that exception is not caught here.
        /// </summary>
        public bool DoesFieldExistSQL(ref SqlConnection myConnection, String tblName, String fldName)
        {
            bool result = false;
            // Create an empty DataTable to load the schema into.
            DataTable schemaTable = new DataTable();
            String strAccessSelect = @"Select TOP 1 * from " + tblName;
            SqlDataAdapter dbAdapter = new SqlDataAdapter(strAccessSelect, myConnection);

            dbAdapter.Fill(schemaTable);
            int ind = schemaTable.Columns.IndexOf(fldName);
            if (ind == -1) { result = false; }
            else { result = true; }
            schemaTable.Dispose();
            return result;
        }
        /// <summary>
        /// Creates the table only when DoesTableExistSQL finds none, with a single integer key
        /// column that numbers rows from 1 upward. Exceptions reach the caller.
        /// </summary>
        public void createTableSQL(ref SqlConnection myConnection, string tableName, string indexName)
        {
            if (!DoesTableExistSQL(ref myConnection, tableName))
            {
                string queryCreateTable = "CREATE TABLE " + tableName + " ([" + indexName + "] INTEGER IDENTITY(1,1) PRIMARY KEY);";
                SqlCommand cmd1 = new SqlCommand(queryCreateTable);
                cmd1.Connection = myConnection;
                cmd1.ExecuteNonQuery();
                cmd1.Dispose();
            }
        }
        /// <summary>
        /// Adds the column only when DoesFieldExistSQL does not find it; fieldType is pasted in as
        /// SQL type text, such as "NVARCHAR(50)". Unlike createTableSQL, errors are caught, logged
        /// and kept in error, so a failed column add does not stop the caller from continuing with
        /// the next one.
        /// </summary>
        public void createFieldSQL(ref SqlConnection myConnection, string tableName, string fieldName, string fieldType)
        {
            try
            {
                if (!DoesFieldExistSQL(ref myConnection, tableName, fieldName))
                {
                    string queryCreateField = "ALTER TABLE " + tableName + " ADD [" + fieldName + "] " + fieldType + ";";
                    SqlCommand cmd1 = new SqlCommand(queryCreateField);
                    cmd1.Connection = myConnection;
                    cmd1.ExecuteNonQuery();
                    cmd1.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL(error);
            }
        }
    }
}
