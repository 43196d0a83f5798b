/*
 * Reads and writes a SQL Server database that holds options, company logins, PPC command records,
 * master version counters and per-device states. Each method opens its own SqlConnection from
 * myConnectionString and closes it in a finally block. chargeOptionsSQL has to succeed first: it
 * reads one mainOptions row into bufSX and bufVX and sets ok to 1, and every other database method
 * returns early with an empty, null or default result while ok is not 1. Upserts use MERGE with
 * HOLDLOCK keyed on an id, reads map rows into PPCCommand, MasterDBVersion, PlayerPCState or
 * DeviceState objects, and two methods edit the XML in DeviceStates.StateData in place. Failures
 * are logged through AjouteDebugSQL and swallowed, except in InsertOrUpdatePPCCommand, which
 * rethrows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Windows.Interop;
using System.Xml.Serialization;
using QuaviZo.sources;

namespace everyWhereDatabase
{
    public partial class TVToolsEveryWhereDatabase
    {
		       string dataSource;
               string provider;
               string databaseUser;
               string databasePassword;
		/// <summary>
		/// Connection string used by every method below; each call builds a new SqlConnection from
		/// it, so changing it takes effect on the next call without any reconnect step.
		/// </summary>
		public string myConnectionString;
        /// <summary>
        /// Number of bufSX/bufVX column pairs that chargeOptionsSQL reads; with 3 it reads columns
        /// bufSX1..bufSX3 and bufVX1..bufVX3 into indexes 0..2, so both arrays must hold at least
        /// this many slots.
        /// </summary>
        int optionsNumber;
        /// <summary>
        /// Integer option values filled by chargeOptionsSQL: slot i comes from column bufVX(i+1)
        /// after passing through myIntParse.
        /// </summary>
        public int[] bufVX;
        /// <summary>
        /// String option values filled by chargeOptionsSQL: slot i holds the text of column
        /// bufSX(i+1).
        /// </summary>
        public string[] bufSX;
        public int typeDB;
        /// <summary>
        /// Load gate: chargeOptionsSQL sets it to 1 after reading an options row, and every other
        /// database method here checks it is 1 before touching the database.
        /// </summary>
        public int ok;

     

        /// <summary>
        /// Single logging hook for this class; every catch block in this file reports its exception
        /// message through it before returning a fallback value.
        /// </summary>
        public void AjouteDebugSQL(string mess)
        {
             AjouteDebug(mess);
        }

        /// <summary>
        /// Loads the options row and opens the gate for the other methods. Returns true and sets ok
        /// to 1 only when mainOptions has at least one row and every bufSX/bufVX column up to
        /// optionsNumber is read without an exception. An empty table returns false with errorT
        /// untouched; an exception returns false with errorT set to a generic message.
        /// </summary>
        public bool chargeOptionsSQL(ref string errorT)
        {
            SqlConnection connection = null;
            bool retVal = false;

            try
            {
                connection = new SqlConnection(myConnectionString);
                if (connection != null)
                {
                    connection.Open();
                    
                    // Requête simple pour lire toutes les options
                    string sql = "SELECT * FROM mainOptions;";

                    SqlCommand com = new SqlCommand(sql);
                    com.Connection = connection;
                    // CloseConnection ties the connection to the reader, so reader.Close below
                    // also closes the connection and the finally block then only has to dispose
                    // it.
                    SqlDataReader reader = com.ExecuteReader(CommandBehavior.CloseConnection);
                    Int32 count = reader.FieldCount;
                    
                    // Only the first row is read; any further rows in mainOptions are ignored.
                    if (reader.Read())
                    {
                        int i = 0;
                        // Column names are built from the 1-based position: i = 0 reads bufSX1 and
                        // bufVX1 into slot 0. A missing column makes the reader indexer throw,
                        // which lands in the catch and leaves earlier slots already filled but ok
                        // unchanged.
                        for (i = 0; i < this.optionsNumber; i++)
                        {
                            string t = "bufSX" + (i + 1);
                            // A database NULL comes back as DBNull.Value rather than null, so it
                            // passes this test and is stored as an empty string.
                            if (reader[t] != null)
                                bufSX[i] = reader[t].ToString();
                                                    
                            t = "bufVX" + (i + 1);           
                            if (reader[t] != null)
                            {
                                string strTemp = reader[t].ToString();
                                // The column is read as text and converted by myIntParse instead
                                // of read as an int, so the column type does not have to be
                                // integer.
                                bufVX[i] = myIntParse(strTemp);
                            }
                        }
                        // Set only after the whole loop finishes, so a failure partway through
                        // never opens the gate.
                        ok = 1;
                        retVal = true;
                    }

                    reader.Close();
                    reader.Dispose();
                    com.Dispose();
                }
            }
            catch (Exception ex)
            {
                AjouteDebugSQL("chargeOptionsSQL error=" + ex.Message);
                // The caller gets a fixed message while the exception text goes only to the debug
                // log.
                errorT = "Database error: failed to load options";
            }
            finally
            {
                // Runs on success and failure alike; on the success path the connection is usually
                // already closed by the reader, so only Dispose does any work.
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open)
                    {
                        connection.Close();
                    }
                    connection.Dispose();
                }
            }

            return retVal;
        }

        /// <summary>
        /// Looks up a company by name and password and returns its companyID as a string. Returns
        /// "0" when options are not loaded, when no row matches, or when the query fails; errorT is
        /// set only in the failure case, so "0" with an empty errorT means the credentials did not
        /// match.
        /// </summary>
        public String ConnectSQL(string myPassword, string myCompany, ref string errorT)
        {
            string result = "0";
            SqlConnection connection = null;

            // Without a loaded options row the lookup is skipped and "0" is returned with no error
            // text.
            if (ok != 1)
                return result;

            try
            {
                connection = new SqlConnection(myConnectionString);
                if (connection != null)
                {
                    connection.Open();

                    // Requête paramétrée sur Name
                    string sql = "SELECT * FROM Companies WHERE (((Companies.Name)=@Name) AND ((Companies.password)=@password));";

                    // Both values are bound as NVarChar(255) parameters, so they are compared as
                    // data and never spliced into the SQL text.
                    SqlCommand com = new SqlCommand(sql);
                    com.Connection = connection;
                    com.Parameters.Add("@Name", SqlDbType.NVarChar, 255).Value = myCompany;
                    com.Parameters.Add("@password", SqlDbType.NVarChar, 255).Value = myPassword;
                    
                    SqlDataReader reader = com.ExecuteReader(CommandBehavior.CloseConnection);
                    // If several rows match, only the first companyID returned is used.
                    if (reader.Read())
                    {
                        result = reader["companyID"].ToString();
                    }

                    reader.Close();
                    reader.Dispose();
                    com.Dispose();
                }
            }
            catch (Exception ex)
            {
                AjouteDebugSQL("ConnectSQL error=" + ex.Message);
                errorT = "Database error: connection failed";
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open)
                    {
                        connection.Close();
                    }
                    connection.Dispose();
                }
            }

            return result;
        }

        /// <summary>
        /// Writes one PPC command by PPCID, inserting a new row or updating EndFlag and StateData
        /// on an existing one. Unlike the other writers here, a database error is logged and then
        /// rethrown to the caller.
        /// </summary>
        public void InsertOrUpdatePPCCommand(QuaviZo.sources.PPCCommand ppc)
        {
            SqlConnection connection = null;
            if (ok != 1) return;

            // Runs before serialization so the XML stored in StateData reflects what
            // UpdateExtraState sets on the command.
            ppc.UpdateExtraState();

            try
            {
                connection = new SqlConnection(myConnectionString);
                if (connection != null)
                {
                    connection.Open();

                    using (SqlCommand cmd = connection.CreateCommand())
                    {
                        // HOLDLOCK keeps the key range locked for the whole MERGE, so two
                        // concurrent calls for the same PPCID cannot both take the NOT MATCHED
                        // branch and insert duplicate rows.
                        cmd.CommandText = @"
                    MERGE PPCCommands WITH (HOLDLOCK) AS target
                    USING (VALUES (@PPCID, @EndFlag, @CreatedTime, @StateData))
                    AS source (PPCID, EndFlag, CreatedTime, StateData)
                    ON target.PPCID = source.PPCID
                    WHEN MATCHED THEN
                        UPDATE SET
                            EndFlag = @EndFlag,
                            StateData = @StateData
                    WHEN NOT MATCHED THEN
                        INSERT (PPCID, EndFlag, CreatedTime, StateData)
                        VALUES (@PPCID, @EndFlag, @CreatedTime, @StateData);";

                        cmd.Parameters.Add("@PPCID", SqlDbType.Int).Value = ppc.PPCID;
                        cmd.Parameters.Add("@EndFlag", SqlDbType.Int).Value = ppc.EndFlag;
                        // CreatedTime is only used by the INSERT branch; on an update the row
                        // keeps the time it was first created.
                        cmd.Parameters.Add("@CreatedTime", SqlDbType.DateTime).Value = DateTime.UtcNow;
                        // SerializeToXml returns null when Extra is null or cannot be serialized,
                        // and that null becomes DBNull so StateData is stored as SQL NULL.
                        cmd.Parameters.AddWithValue("@StateData", (object)SerializeToXml(ppc.Extra) ?? DBNull.Value);

                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                AjouteDebugSQL("InsertOrUpdatePPCCommand error:" + ex.Message);
                // Rethrow keeps the original stack trace, so callers must be ready to catch
                // database errors from this method.
                throw;
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open)
                    {
                        connection.Close();
                    }
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Reads one PPC command by id. Returns null when options are not loaded, when no row
        /// exists or when the query fails before a row is read; otherwise it returns a new
        /// PPCCommand with PPCID, EndFlag and, if present, the deserialized extra data.
        /// </summary>
        public QuaviZo.sources.PPCCommand GetPPCCommand(int ppcId)
        {
            SqlConnection connection = null;
            if (ok != 1) return null;

            QuaviZo.sources.PPCCommand result = null;

            try
            {
                connection = new SqlConnection(myConnectionString);
                if (connection != null)
                {
                    connection.Open();

                    using (SqlCommand cmd = connection.CreateCommand())
                    {
                        cmd.CommandText = @"
                    SELECT EndFlag, StateData
                    FROM PPCCommands
                    WHERE PPCID = @PPCID";

                        cmd.Parameters.Add("@PPCID", SqlDbType.Int).Value = ppcId;

                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                // PPCID is taken from the argument rather than the row, because
                                // the query selects only EndFlag and StateData.
                                result = new PPCCommand();
                                result.PPCID = ppcId;
                                result.EndFlag = reader.GetInt32(0);

                                // When StateData is NULL, Extra is left as the PPCCommand
                                // constructor sets it.
                                if (!reader.IsDBNull(1))
                                {
                                    // Deserialize XML to PPCCommandExtra
                                    result.Extra = new PPCCommandExtra();
                                    // A stored XML value that fails to deserialize yields null
                                    // here, leaving Extra as a fresh empty PPCCommandExtra instead
                                    // of failing the whole read.
                                    PPCCommandExtra extraData = DeserializeFromXml<PPCCommandExtra>(reader.GetString(1));
                                    if (extraData != null)
                                    {
                                        // Only these three members are copied into the new
                                        // PPCCommandExtra; anything else on the deserialized
                                        // object is not carried over.
                                        result.Extra.DeviceIds = extraData.DeviceIds;
                                        result.Extra.DeviceStates = extraData.DeviceStates;
                                        result.Extra.DeviceMessages = extraData.DeviceMessages;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AjouteDebugSQL("GetPPCCommand error:" + ex.Message);
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open)
                    {
                        connection.Close();
                    }
                    connection.Dispose();
                }
            }

            return result;
        }

        /// <summary>
        /// Removes the PPC command row for ppcId; deleting an id that has no row affects zero rows
        /// and raises no error, and database errors are only logged.
        /// </summary>
        public void DeletePPCCommand(int ppcId)
        {
            SqlConnection connection = null;
            if (ok != 1) return;

            try
            {
                connection = new SqlConnection(myConnectionString);
                if (connection != null)
                {
                    connection.Open();

                    using (SqlCommand cmd = connection.CreateCommand())
                    {
                        cmd.CommandText = "DELETE FROM PPCCommands WHERE PPCID = @PPCID";
                        cmd.Parameters.Add("@PPCID", SqlDbType.Int).Value = ppcId;
                        // The affected row count is ignored, so callers cannot tell from this
                        // method whether a row existed.
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                AjouteDebugSQL("DeletePPCCommand error: " + ex.Message);
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open)
                    {
                        connection.Close();
                    }
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Turns any object into an XML string with XmlSerializer for its static type T. Returns
        /// null for a null input or when serialization throws, which callers turn into a SQL NULL.
        /// </summary>
        private string SerializeToXml<T>(T obj)
        {
            // Null input short-circuits before a serializer is built, so a missing Extra is stored
            // as NULL rather than as an empty XML element.
            if (obj == null) return null;
            try
            {
                // The serializer is built from T, the compile-time type, so an instance of a
                // derived type can fail to serialize unless that type is known to the serializer.
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                using (StringWriter writer = new StringWriter())
                {
                    serializer.Serialize(writer, obj);
                    return writer.ToString();
                }
            }
            catch (Exception ex)
            {
                AjouteDebugSQL("SerializeToXml error:" + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Parses an XML string back into a T with XmlSerializer; null or empty input returns null
        /// without logging, and malformed XML is logged and also returns null, so callers see both
        /// cases the same way.
        /// </summary>
        private T DeserializeFromXml<T>(string xml) where T : class
        {
            // StateData columns that hold an empty string are treated the same as missing data.
            if (string.IsNullOrEmpty(xml)) return null;
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                using (StringReader reader = new StringReader(xml))
                {
                    return (T)serializer.Deserialize(reader);
                }
            }
            catch (Exception ex)
            {
                AjouteDebugSQL("DeserializeFromXml error:" + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Stores the Count and CurrentValue for one VersionId, inserting the row if it does not
        /// exist. LastUpdateTime is stamped with the current UTC time on both insert and update;
        /// errors are only logged.
        /// </summary>
        public void InsertOrUpdateMasterDBVersion(int versionId, int count, int currentValue)
        {
            SqlConnection connection = null;
            if (ok == 1)
            {
                try
                {
                    connection = new SqlConnection(myConnectionString);
                    if (connection != null)
                    {
                        connection.Open();

                        using (SqlCommand cmd = connection.CreateCommand())
                        {
                            // HOLDLOCK makes the existence check and the write one atomic step per
                            // VersionId, so parallel callers update the same row instead of racing
                            // to insert it.
                            cmd.CommandText = @"
                        MERGE MasterDBVersions WITH (HOLDLOCK) AS target
                        USING (VALUES (@VersionId, @Count, @CurrentValue, @LastUpdateTime)) 
                        AS source (VersionId, Count, CurrentValue, LastUpdateTime)
                        ON target.VersionId = source.VersionId
                        WHEN MATCHED THEN
                            UPDATE SET 
                                Count = @Count,
                                CurrentValue = @CurrentValue,
                                LastUpdateTime = @LastUpdateTime
                        WHEN NOT MATCHED THEN
                            INSERT (VersionId, Count, CurrentValue, LastUpdateTime)
                            VALUES (@VersionId, @Count, @CurrentValue, @LastUpdateTime);";

                            cmd.Parameters.Add("@VersionId", SqlDbType.Int).Value = versionId;
                            cmd.Parameters.Add("@Count", SqlDbType.Int).Value = count;
                            cmd.Parameters.Add("@CurrentValue", SqlDbType.Int).Value = currentValue;
                            // UTC is used, matching the DeviceStates queries below, which compare
                            // stored times against GETUTCDATE().
                            cmd.Parameters.Add("@LastUpdateTime", SqlDbType.DateTime).Value = DateTime.UtcNow;

                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                catch (Exception ex)
                {
                    AjouteDebugSQL("InsertOrUpdateMasterDBVersion error:" + ex.Message);
                }
                finally
                {
                    if (connection != null)
                    {
                        if (connection.State == ConnectionState.Open)
                        {
                            connection.Close();
                        }
                        connection.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Reads one version row and returns a MasterDBVersion built from Count and CurrentValue.
        /// Null is returned when options are not loaded, when no row exists, or on error, so
        /// callers cannot tell these cases apart.
        /// </summary>
        public QuaviZo.sources.MasterDBVersion GetMasterDBVersion(int versionId)
        {
            SqlConnection connection = null;
            if (ok != 1) return null;

            try
            {
                connection = new SqlConnection(myConnectionString);
                if (connection != null)
                {
                    connection.Open();

                    using (SqlCommand cmd = connection.CreateCommand())
                    {
                        cmd.CommandText = @"
                    SELECT Count, CurrentValue
                    FROM MasterDBVersions
                    WHERE VersionId = @VersionId";

                        cmd.Parameters.Add("@VersionId", SqlDbType.Int).Value = versionId;

                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                // Returning inside the using blocks still runs the finally below,
                                // so the connection is closed on this path too.
                                return new MasterDBVersion(
                                    reader.GetInt32(0),  // Count
                                    reader.GetInt32(1)   // CurrentValue
                                );
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AjouteDebugSQL("GetMasterDBVersion error:" + ex.Message);
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open)
                    {
                        connection.Close();
                    }
                    connection.Dispose();
                }
            }
            // Reached on a missing row, an exception or a closed gate.
            return null;
        }

        /// <summary>
        /// Returns every version row keyed by VersionId. The dictionary is never null: it is empty
        /// when options are not loaded and holds the rows read so far if an error occurs partway
        /// through.
        /// </summary>
        public Dictionary<int, QuaviZo.sources.MasterDBVersion> GetMasterDBVersionAll()
        {
            Dictionary<int, QuaviZo.sources.MasterDBVersion> result = new Dictionary<int, QuaviZo.sources.MasterDBVersion>();
            SqlConnection connection = null;
            // An empty dictionary is returned instead of null, so callers can iterate without a
            // null check.
            if (ok != 1) return result;

            try
            {
                connection = new SqlConnection(myConnectionString);
                if (connection != null)
                {
                    connection.Open();

                    using (SqlCommand cmd = connection.CreateCommand())
                    {
                        cmd.CommandText = @"
                    SELECT VersionId, Count, CurrentValue
                    FROM MasterDBVersions";

                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                int versionId = reader.GetInt32(0);
                                MasterDBVersion version = new MasterDBVersion(
                                    reader.GetInt32(1),  // Count
                                    reader.GetInt32(2)   // CurrentValue
                                );
                                // Add throws on a repeated key; the exception would end the read
                                // in the catch below with the earlier rows kept.
                                result.Add(versionId, version);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AjouteDebugSQL("GetMasterDBVersionAll error:" + ex.Message);
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open)
                    {
                        connection.Close();
                    }
                    connection.Dispose();
                }
            }
            return result;
        }
        /// <summary>
        /// Returns a light PlayerPCState for one device: id, seconds since StartTime and the three
        /// state strings. It never returns null; a missing row, closed gate or error all produce a
        /// default state carrying the requested id and empty values.
        /// </summary>
        public QuaviZo.sources.PlayerPCState GetOneDeviceStateSQL(int deviceId)
        {
            SqlConnection connection = null;
            if (ok == 1)
            {
                try
                {
                    connection = new SqlConnection(myConnectionString);
                    if (connection != null)
                    {
                        connection.Open();

                        using (SqlCommand cmd = connection.CreateCommand())
                        {
                            // The delay is computed on the server against GETUTCDATE, so StartTime
                            // must be stored in UTC. For a StartTime 90 seconds ago, delay is 90;
                            // a NULL StartTime gives 0, and ISNULL turns NULL state columns into
                            // empty strings so GetString below never sees NULL.
                            cmd.CommandText = @"
                SELECT TOP 1
                    d.DeviceId as id,
                    CASE 
                        WHEN d.StartTime IS NULL THEN 0
                        ELSE DATEDIFF(SECOND, d.StartTime, GETUTCDATE())
                    END as delay,
                    ISNULL(d.CurrentState, '') as state,
                    ISNULL(d.ErrorState, '') as stateE,
                    ISNULL(d.DownloadState, '') as stateD,
                    '' as mess
                FROM DeviceStates d
                WHERE d.DeviceId = @DeviceId";

                            cmd.Parameters.Add("@DeviceId", SqlDbType.Int).Value = deviceId;
                            // A five-second limit keeps a slow or locked DeviceStates table from
                            // holding up the caller; a timeout lands in the catch and yields the
                            // default state.
                            cmd.CommandTimeout = 5;

                            using (SqlDataReader reader = cmd.ExecuteReader())
                            {
                                if (reader.Read())
                                {
                                    int delay = reader.GetInt32(1);
                                    // A StartTime later than the server's current UTC time gives a
                                    // negative DATEDIFF; it is clamped so delay is never below 0.
                                    if (delay < 0) delay = 0;
                                    return new PlayerPCState
                                    {
                                        id = reader.GetInt32(0),
                                        delay = delay,
                                        state = reader.GetString(2),
                                        stateE = reader.GetString(3),
                                        stateD = reader.GetString(4),
                                        mess = reader.GetString(5)
                                    };
                                }

                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    AjouteDebugSQL("GetOneDeviceStateSQL error=" + ex.Message);
                }
                finally
                {
                    if (connection != null)
                    {
                        if (connection.State == ConnectionState.Open)
                        {
                            connection.Close();
                        }
                        connection.Dispose();
                    }
                }
            }
            // Default result for every non-success path; only the id reflects the input.
            return new PlayerPCState
            {
                id = deviceId,
                delay = 0,
                state = "",
                stateE = "",
                stateD = "",
                mess = ""
            };
        }

        /// <summary>
        /// Returns the full DeviceState row for one device, or null when options are not loaded, no
        /// row exists, or the query fails. Nullable text columns stay null here, unlike the
        /// PlayerPCState readers, which turn them into empty strings.
        /// </summary>
        public QuaviZo.sources.DeviceState GetOneDeviceStateFullSQL(int deviceId)
        {
            { SqlConnection connection = null;
                if (ok == 1)
                {
                    try
                    {
                        connection = new SqlConnection(myConnectionString);
                        if (connection != null)
                        {
                            connection.Open();

                            using (SqlCommand cmd = connection.CreateCommand())
                            {
                                // LastUpdateTime and CompanyId are read with GetDateTime and
                                // GetInt32 without a NULL check, so a NULL in either column throws
                                // and the method returns null.
                                cmd.CommandText = @"
               SELECT TOP 1
                   DeviceId,
                   LastUpdateTime,
                   CompanyId,
                   CurrentState,
                   ErrorState,
                   DownloadState,
                   StartTime,
                   StateData
               FROM DeviceStates
               WHERE DeviceId = @DeviceId";

                                cmd.Parameters.Add("@DeviceId", SqlDbType.Int).Value = deviceId;
                                cmd.CommandTimeout = 5;

                                using (SqlDataReader reader = cmd.ExecuteReader())
                                {
                                    if (reader.Read())
                                    {
                                        // A NULL StartTime is replaced with the current UTC time
                                        // at read time, so two reads of the same row can return
                                        // different start times.
                                        DeviceState state = new DeviceState
                                        {
                                            DeviceId = reader.GetInt32(0),
                                            LastUpdateTime = reader.GetDateTime(1),
                                            CompanyId = reader.GetInt32(2),
                                            CurrentState = reader.IsDBNull(3) ? null : reader.GetString(3),
                                            ErrorState = reader.IsDBNull(4) ? null : reader.GetString(4),
                                            DownloadState = reader.IsDBNull(5) ? null : reader.GetString(5),
                                            StartTime = reader.IsDBNull(6) ? DateTime.UtcNow : reader.GetDateTime(6)
                                        };

                                        // The raw XML text is handed to the StateData property;
                                        // when the column is NULL, Extra gets a new empty
                                        // ExtraDeviceState instead.
                                        if (!reader.IsDBNull(7))
                                        {
                                            state.StateData = reader.GetString(7);
                                        }
                                        else {
                                            // Gives callers a non-null Extra to work with on rows
                                            // that have no stored state data.
                                            state.Extra = new ExtraDeviceState();
                                        }
                                        return state;
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        AjouteDebugSQL("GetOneDeviceStateSQL error=" + ex.Message);
                    }
                    finally
                    {
                        if (connection != null)
                        {
                            if (connection.State == ConnectionState.Open)
                            {
                                connection.Close();
                            }
                            connection.Dispose();
                        }
                    }
                }
            }
            // Reached on a missing row, an exception or a closed gate.
            return null;
        }
        /// <summary>
        /// Reads every DeviceStates row into full DeviceState objects using the same column mapping
        /// as GetOneDeviceStateFullSQL. The list is never null: it is empty when options are not
        /// loaded and holds the rows read so far if a row fails or the five-second timeout hits.
        /// </summary>
        public List<QuaviZo.sources.DeviceState> GetAllDeviceStateFullSQL()
        {
            List<DeviceState> states = new List<DeviceState>();
            SqlConnection connection = null;
            if (ok == 1)
            {
                try
                {
                    connection = new SqlConnection(myConnectionString);
                    if (connection != null)
                    {

                        connection.Open();

                        using (SqlCommand cmd = connection.CreateCommand())
                        {
                            cmd.CommandText = @"
                       SELECT 
                           DeviceId,
                           LastUpdateTime,
                           CompanyId,
                           CurrentState,
                           ErrorState,
                           DownloadState,
                           StartTime,
                           StateData
                       FROM DeviceStates";
                            cmd.CommandTimeout = 5;

                            using (SqlDataReader reader = cmd.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    // Same mapping as the single-device read: nullable text stays
                                    // null, and a NULL StartTime becomes the current UTC time.
                                    DeviceState state = new DeviceState
                                    {
                                        DeviceId = reader.GetInt32(0),
                                        LastUpdateTime = reader.GetDateTime(1),
                                        CompanyId = reader.GetInt32(2),
                                        CurrentState = reader.IsDBNull(3) ? null : reader.GetString(3),
                                        ErrorState = reader.IsDBNull(4) ? null : reader.GetString(4),
                                        DownloadState = reader.IsDBNull(5) ? null : reader.GetString(5),
                                        StartTime = reader.IsDBNull(6) ? DateTime.UtcNow : reader.GetDateTime(6)
                                    };

                                    // Rows without StateData get an empty ExtraDeviceState so
                                    // every returned state has a usable Extra or parsed data.
                                    if (!reader.IsDBNull(7))
                                    {
                                        state.StateData = reader.GetString(7);
                                    }
                                    else {
                                        state.Extra = new ExtraDeviceState();
                                    }

                                    states.Add(state);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    AjouteDebugSQL("GetAllDeviceStateFullSQL error=" + ex.Message);
                }
                finally
                {
                    if (connection != null)
                    {
                        if (connection.State == ConnectionState.Open)
                        {
                            connection.Close();
                        }
                        connection.Dispose();
                    }
                }
            }
            // Returned even after an error, so a partial list and a complete one look the same to
            // the caller.
            return states;
        }

        /// <summary>
        /// Returns a PlayerPCState for every device, with delay in seconds since StartTime and
        /// empty strings for NULL states. Unlike the other bulk readers it returns null when
        /// options are not loaded, but an empty or partial list on error.
        /// </summary>
        public List<QuaviZo.sources.PlayerPCState> GetAllDeviceStatesSQL()
        {
            SqlConnection connection = null;
            // Callers must check for null here, while the dictionary and full-state readers return
            // empty collections in the same situation.
            if (ok != 1)
                return null;

            List<PlayerPCState> states = new List<PlayerPCState>();

            try
            {
                connection = new SqlConnection(myConnectionString);
                if (connection != null)
                {
                    connection.Open();

                    using (SqlCommand cmd = connection.CreateCommand())
                    {
                        // On ne charge que les champs nécessaires pour PlayerPCState
                        cmd.CommandText = @"
               SELECT 
                   d.DeviceId as id,
                   CASE 
                       WHEN d.StartTime IS NULL THEN 0
                       ELSE DATEDIFF(SECOND, d.StartTime, GETUTCDATE())
                   END as delay,
                   ISNULL(d.CurrentState, '') as state,
                   ISNULL(d.ErrorState, '') as stateE,
                   ISNULL(d.DownloadState, '') as stateD,
                   '' as mess
               FROM DeviceStates d";

                        cmd.CommandTimeout = 5;

                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // Negative delays, from a StartTime ahead of the server clock, are
                                // clamped to 0, as in the single-device read.
                                int delay = reader.GetInt32(1);
                                if (delay < 0) delay = 0;

                                states.Add(new PlayerPCState
                                {
                                    id = reader.GetInt32(0),
                                    delay = delay,
                                    state = reader.GetString(2),
                                    stateE = reader.GetString(3),
                                    stateD = reader.GetString(4),
                                    mess = reader.GetString(5)
                                });
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AjouteDebugSQL("GetAllDeviceStates error=" + ex.Message);
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open)
                    {
                        connection.Close();
                    }
                    connection.Dispose();
                }
            }

            return states;
        }

        /// <summary>
        /// Same query and mapping as GetAllDeviceStatesSQL but keyed by device id for direct
        /// lookup. Returns null when options are not loaded, and an empty or partly filled
        /// dictionary on error.
        /// </summary>
        public Dictionary<int, QuaviZo.sources.PlayerPCState> GetAllDeviceStatesDicSQL()
        {
            SqlConnection connection = null;
            if (ok != 1)
                return null;

            Dictionary<int, QuaviZo.sources.PlayerPCState> states = new Dictionary<int, QuaviZo.sources.PlayerPCState>();

            try
            {
                connection = new SqlConnection(myConnectionString);
                if (connection != null)
                {
                    connection.Open();

                    using (SqlCommand cmd = connection.CreateCommand())
                    {
                        // On ne charge que les champs nécessaires pour PlayerPCState
                        cmd.CommandText = @"
               SELECT 
                   d.DeviceId as id,
                   CASE 
                       WHEN d.StartTime IS NULL THEN 0
                       ELSE DATEDIFF(SECOND, d.StartTime, GETUTCDATE())
                   END as delay,
                   ISNULL(d.CurrentState, '') as state,
                   ISNULL(d.ErrorState, '') as stateE,
                   ISNULL(d.DownloadState, '') as stateD,
                   '' as mess
               FROM DeviceStates d";

                        cmd.CommandTimeout = 5;

                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                int delay = reader.GetInt32(1);
                                if (delay < 0) delay = 0;

                                PlayerPCState ppc = new PlayerPCState
                                {
                                    id = reader.GetInt32(0),
                                    delay = delay,
                                    state = reader.GetString(2),
                                    stateE = reader.GetString(3),
                                    stateD = reader.GetString(4),
                                    mess = reader.GetString(5)
                                };
                                // The indexer overwrites instead of throwing, so if two rows share
                                // an id the later row wins rather than aborting the read.
                                states[ppc.id] = ppc;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AjouteDebugSQL("GetAllDeviceStates error=" + ex.Message);
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open)
                    {
                        connection.Close();
                    }
                    connection.Dispose();
                }
            }

            return states;
        }


        /// <summary>
        /// Upserts one device row by DeviceId, writing every column from state. It mutates the
        /// passed object: out-of-range dates are replaced with now, and mode 0 also resets
        /// StartTime to the current UTC time, restarting the delay the readers compute. Errors are
        /// only logged.
        /// </summary>
        public void UpdateDeviceStateSQL(QuaviZo.sources.DeviceState state, int mode)
        {
            SqlConnection connection = null;
            if (ok != 1) return;

            // Ensure dates are valid
            DateTime now = DateTime.UtcNow;
            // SQL Server datetime only accepts 1753-01-01 to 9999-12-31; an unset DateTime (year
            // 1) would make the write fail, so it is replaced with the current UTC time instead.
            if (state.LastUpdateTime < new DateTime(1753, 1, 1) || // SQL Server minimum DateTime 
                state.LastUpdateTime > new DateTime(9999, 12, 31))  // SQL Server maximum DateTime
            {
                state.LastUpdateTime = now;
            }
            // Same range check for StartTime, so a default StartTime is stored as now rather than
            // rejected by the database.
            if (state.StartTime < new DateTime(1753, 1, 1) ||
                state.StartTime > new DateTime(9999, 12, 31))
            {
                state.StartTime = now;
            }

            // Update ExtraState before serialization
            state.UpdateExtraState();

            var serializedState = state.Extra;

            try
            {
                connection = new SqlConnection(myConnectionString);
                if (connection != null)
                {
                    connection.Open();

                    // Read after UpdateExtraState has run, so the XML written is whatever that
                    // call leaves in StateData; a null value is stored as SQL NULL.
                    string xmlData = state.StateData;
                    // Mode 0 marks a fresh start: StartTime becomes now, so the next delay read is
                    // near 0. Any other mode keeps the existing or validated StartTime. This
                    // happens after the connection opens, so a failed Open leaves StartTime
                    // untouched.
                    if (mode == 0)
                    {
                        state.StartTime = DateTime.UtcNow;
                    }

                    using (SqlCommand cmd = connection.CreateCommand())
                    {
                        // HOLDLOCK serializes concurrent upserts for the same DeviceId so a first
                        // write from two callers cannot create two rows.
                        cmd.CommandText = @"
                MERGE DeviceStates WITH (HOLDLOCK) AS target
                USING (VALUES (@DeviceId, @LastUpdateTime, @CompanyId, 
                             @CurrentState, @ErrorState, @DownloadState,
                             @StartTime, @StateData)) 
                AS source (DeviceId, LastUpdateTime, CompanyId, CurrentState,
                          ErrorState, DownloadState, StartTime, StateData)
                ON target.DeviceId = source.DeviceId
                WHEN MATCHED THEN
                    UPDATE SET 
                        -- Champs indexés en premier pour optimisation
                        LastUpdateTime = @LastUpdateTime,
                        CurrentState = @CurrentState,
                        ErrorState = @ErrorState,
                        DownloadState = @DownloadState,
                        -- Autres champs
                        CompanyId = @CompanyId,
                        StartTime = @StartTime,
                        StateData = @StateData
                WHEN NOT MATCHED THEN
                    INSERT 
                        (DeviceId, LastUpdateTime, CompanyId, CurrentState,
                         ErrorState, DownloadState, StartTime, StateData)
                    VALUES 
                        (@DeviceId, @LastUpdateTime, @CompanyId, @CurrentState,
                         @ErrorState, @DownloadState, @StartTime, @StateData);";

                        cmd.Parameters.Add("@DeviceId", SqlDbType.Int).Value = state.DeviceId;
                        cmd.Parameters.Add("@LastUpdateTime", SqlDbType.DateTime).Value = state.LastUpdateTime;
                        // Null strings are sent as DBNull so the columns become SQL NULL, which
                        // the light readers then report as empty strings.
                        cmd.Parameters.Add("@CurrentState", SqlDbType.NVarChar, 4000).Value = (object)state.CurrentState ?? DBNull.Value;
                        cmd.Parameters.Add("@ErrorState", SqlDbType.NVarChar, 4000).Value = (object)state.ErrorState ?? DBNull.Value;
                        cmd.Parameters.Add("@DownloadState", SqlDbType.NVarChar, 4000).Value = (object)state.DownloadState ?? DBNull.Value;
                        cmd.Parameters.Add("@CompanyId", SqlDbType.Int).Value = state.CompanyId;
                        cmd.Parameters.Add("@StartTime", SqlDbType.DateTime).Value = state.StartTime;
                        // AddWithValue infers the parameter type from the string, unlike the
                        // explicitly typed parameters above.
                        cmd.Parameters.AddWithValue("@StateData", (object)xmlData ?? DBNull.Value);

                        cmd.CommandTimeout = 5;
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                AjouteDebugSQL("UpdateDeviceStateSQL error=" + ex.Message);
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open)
                    {
                        connection.Close();
                    }
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Sets NotificationStatus inside the StateData XML of every device row that has StateData,
        /// in one UPDATE on the server without loading the rows. The row count is logged; errors
        /// are logged and not thrown.
        /// </summary>
        public void UpdateAllDevicesNotificationStatusSQL(int status)
        {
            SqlConnection connection = null;
            if (ok == 1)
            {
                try
                {
                    connection = new SqlConnection(myConnectionString);
                    if (connection != null)
                    {
                        connection.Open();

                        using (SqlCommand cmd = connection.CreateCommand())
                        {
                            // XML DML modify requires StateData to be an xml column; it replaces
                            // the text of the first NotificationStatus element under the
                            // ExtraDeviceState root with the value of @Status. Rows with NULL
                            // StateData are skipped by the WHERE clause.
                            cmd.CommandText = @"
                       UPDATE DeviceStates
                       SET StateData.modify('
                           replace value of (/ExtraDeviceState/NotificationStatus/text())[1]
                           with sql:variable(""@Status"")
                       ')
                       WHERE StateData is not null";

                            // sql:variable reads this parameter by name inside the XQuery, so the
                            // name must match the one written in the modify expression.
                            cmd.Parameters.Add("@Status", SqlDbType.Int).Value = status;

                            cmd.CommandTimeout = 5;
                            int rowsAffected = cmd.ExecuteNonQuery();
                            // The count covers rows that matched the WHERE clause and is only
                            // written to the debug log.
                            AjouteDebugSQL($"UpdateAllDevicesNotificationStatus: {rowsAffected} devices updated to status {status}");
                        }
                    }
                }
                catch (Exception ex)
                {
                    AjouteDebugSQL("UpdateAllDevicesNotificationStatus error:" + ex.Message);
                }
                finally
                {
                    if (connection != null)
                    {
                        if (connection.State == ConnectionState.Open)
                        {
                            connection.Close();
                        }
                        connection.Dispose();
                    }
                }
            }
        }
        /// <summary>
        /// Sets NotificationStatus to 1 in StateData for every device whose
        /// ExtraDeviceState/scheduleLevel equals level, for example level 3 updates only rows whose
        /// XML holds scheduleLevel 3. The row count is logged; errors are logged with the level and
        /// not thrown.
        /// </summary>
        public void UpdateNotificationStatusForLevelSQL(int level)
        {
            SqlConnection connection = null;
            if (ok == 1)
            {
                try
                {
                    connection = new SqlConnection(myConnectionString);
                    if (connection != null)
                    {
                        connection.Open();

                        using (SqlCommand cmd = connection.CreateCommand())
                        {
                            // value() reads the first scheduleLevel as int; rows where that
                            // element is missing give NULL, which never equals @Level, so those
                            // rows are left unchanged.
                            cmd.CommandText = @"
                       UPDATE DeviceStates
                       SET StateData.modify('
                           replace value of (/ExtraDeviceState/NotificationStatus/text())[1]
                           with sql:variable(""@Status"")
                       ')
                       WHERE StateData.value('(/ExtraDeviceState/scheduleLevel)[1]', 'int') = @Level
                       AND StateData is not null";

                            // The status written is fixed at 1 here, unlike
                            // UpdateAllDevicesNotificationStatusSQL, which takes it as an
                            // argument.
                            cmd.Parameters.Add("@Status", SqlDbType.Int).Value = 1;
                            cmd.Parameters.Add("@Level", SqlDbType.Int).Value = level;

                            cmd.CommandTimeout = 5;
                            int rowsAffected = cmd.ExecuteNonQuery();
                            // The affected row count only reaches the debug log; callers get no
                            // result from this method.
                            AjouteDebugSQL($"UpdateNotificationStatusForLevel: {rowsAffected} devices updated for level {level}");
                        }
                    }
                }
                catch (Exception ex)
                {
                    AjouteDebugSQL($"UpdateNotificationStatusForLevel error for level {level}:" + ex.Message);
                }
                finally
                {
                    if (connection != null)
                    {
                        if (connection.State == ConnectionState.Open)
                        {
                            connection.Close();
                        }
                        connection.Dispose();
                    }
                }
            }
        }    
    }
}
