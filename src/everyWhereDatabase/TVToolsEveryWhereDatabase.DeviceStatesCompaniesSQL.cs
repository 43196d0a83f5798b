/*
 * Reads and writes SQL Server tables for device states, companies and registered computers. Each
 * method opens its own connection from myConnectionString and releases it in a finally block or a
 * using statement. Every method except updateDatabaseDefinitionSQL does nothing and returns its
 * default value when the shared ok field is not 1. The pending-command methods load device rows,
 * change the command held in each row's StateData XML through the DeviceState object, and write
 * the XML back one row at a time. The registration methods fetch the company key with searchKeySQL
 * and decode a device limit from it with extraitMatru. They insert into Computers only while the
 * count of that device type stays below the limit, and they report failures through AjouteDebugSQL
 * or the errorT or error reference parameter instead of throwing.
 */
using System;
using System.Web;
using ICSharpCode.SharpZipLib;
using System.Net.Sockets;
using System.Collections.Generic;
using ICSharpCode.SharpZipLib.Zip;
using System.Data.SqlClient;
using System.Data;
using System.Web.Services;
using System.Security.Cryptography;
using System.Data.SqlServerCe;
using Chilkat;
using System.ServiceProcess;

namespace everyWhereDatabase
{
    public partial class TVToolsEveryWhereDatabase
    {
        /// <summary>
        /// Sets command as the pending command of every device in roomId whose DeviceType is not 1
        /// and that has no pending command yet. Devices that already carry a command keep it.
        /// Errors are only logged, so the caller cannot tell whether the call failed or how many
        /// devices changed.
        /// </summary>
        public void UpdatePendingCommandForRoomSQL(int roomId, string command)
        {
            // Declared outside the try so the finally block can close and dispose it, whichever
            // step fails.
            SqlConnection connectionDB = null;


            // When ok is not 1 the method returns without touching the database.
            if (ok == 1)
            {
                try
                {
                    connectionDB = new SqlConnection(myConnectionString);
                    if (connectionDB != null)
                    {
                        connectionDB.Open();

                        // First, get all devices in this room
                        List<QuaviZo.sources.DeviceState> devices = new List<QuaviZo.sources.DeviceState>();

                        using (SqlCommand selectCommand = connectionDB.CreateCommand())
                        {
                            // StateData.value reads the XML fields inside SQL Server. A row whose
                            // XML has no DeviceType or RoomId element yields NULL there, and a
                            // comparison with NULL is not true, so that row is skipped. The IS NOT
                            // NULL test also leaves out rows that have no StateData at all.
                            selectCommand.CommandText = @"
                    SELECT DeviceId,
                   LastUpdateTime,
                   CompanyId,
                   CurrentState,
                   ErrorState,
                   DownloadState,
                   StartTime,
                   StateData FROM DeviceStates 
                    WHERE StateData IS NOT NULL
                    AND StateData.value('(/ExtraDeviceState/DeviceType)[1]', 'int') != 1
                    AND StateData.value('(/ExtraDeviceState/RoomId)[1]', 'int') = @RoomId";

                            // roomId is sent as a typed Int parameter rather than being
                            // concatenated into the query text.
                            selectCommand.Parameters.Add("@RoomId", SqlDbType.Int).Value = roomId;

                            using (SqlDataReader reader = selectCommand.ExecuteReader())
                            {
                                // Rows are only collected here. The updates run after the reader
                                // is disposed, because a SqlConnection cannot run another command
                                // while a reader on it is open unless multiple active result sets
                                // are enabled.
                                while (reader.Read())
                                {
                                    // Columns are read by position, so this order must match the
                                    // SELECT list above. A NULL StartTime becomes the current UTC
                                    // time, while NULL text columns stay null.
                                    QuaviZo.sources.DeviceState device = new QuaviZo.sources.DeviceState
                                    {
                                        DeviceId = reader.GetInt32(0),
                                        LastUpdateTime = reader.GetDateTime(1),
                                        CompanyId = reader.GetInt32(2),
                                        CurrentState = reader.IsDBNull(3) ? null : reader.GetString(3),
                                        ErrorState = reader.IsDBNull(4) ? null : reader.GetString(4),
                                        DownloadState = reader.IsDBNull(5) ? null : reader.GetString(5),
                                        StartTime = reader.IsDBNull(6) ? DateTime.UtcNow : reader.GetDateTime(6)
                                    };

                                    // Read StateData XML
                                    if (!reader.IsDBNull(7))
                                    {
                                        // The XML is stored as a string, and the pending-command
                                        // check below reads device.Extra as it stands after this
                                        // assignment.
                                        device.StateData = reader.GetString(7);
                                    }
                                    else
                                    {
                                        // Gives the device an empty ExtraDeviceState so that the
                                        // PendingCommand check below has an object to read.
                                        device.Extra = new QuaviZo.sources.ExtraDeviceState();
                                    }

                                    // Only add device if it doesn't already have a pending command
                                    if (string.IsNullOrEmpty(device.Extra.PendingCommand))
                                    {
                                        // Devices with a non-empty PendingCommand are left out, so
                                        // this call does not overwrite a command that is already
                                        // queued.
                                        devices.Add(device);
                                    }
                                }
                            }
                        }

                        // Update each device's StateData XML
                        foreach (var device in devices)
                        {
                            // Every collected device gets the same command. CommandTime is taken
                            // in UTC at each device's own turn, so the times differ slightly
                            // across devices.
                            device.Extra.PendingCommand = command;
                            device.Extra.CommandTime = DateTime.UtcNow;
                            device.UpdateExtraState(); // This serializes the Extra to StateData

                            // Each device is written by its own UPDATE keyed on DeviceId, and no
                            // transaction wraps the loop. If one update throws, devices already
                            // written keep the new command and the remaining ones are skipped.
                            using (SqlCommand updateCommand = connectionDB.CreateCommand())
                            {
                                updateCommand.CommandText = @"
                        UPDATE DeviceStates 
                        SET StateData = @StateData 
                        WHERE DeviceId = @DeviceId";

                                updateCommand.Parameters.Add("@DeviceId", SqlDbType.Int).Value = device.DeviceId;
                                // AddWithValue infers the parameter type from the string. When
                                // StateData is null, DBNull.Value is sent and the column is set to
                                // NULL.
                                updateCommand.Parameters.AddWithValue("@StateData", device.StateData ?? (object)DBNull.Value); // XML string

                                updateCommand.ExecuteNonQuery();
                            }
                        }

                    }
                }
                catch (Exception es)
                {
                    // Only the message is logged, and the exception does not reach the caller.
                    AjouteDebugSQL("UpdatePendingCommandForRoomSQL error:" + es.Message);
                }
                finally
                {
                    // connectionDB is null if the constructor threw and not open if Open threw;
                    // both cases are handled before Dispose.
                    if (connectionDB != null)
                    {
                        if (connectionDB.State == ConnectionState.Open)
                        {
                            connectionDB.Close();
                        }
                        connectionDB.Dispose();
                    }
                }

            }
        }

        /// <summary>
        /// Follows the same flow as UpdatePendingCommandForRoomSQL without the room filter: every
        /// device whose DeviceType is not 1 and that has no pending command receives command. On
        /// success the number of updated devices is logged.
        /// </summary>
        public void UpdatePendingCommandForAllDevicesSQL(string command)
        {




            // Returns at once when ok is not 1, so nothing is logged in that case.
            if (ok != 1) return;

            try
            {
                // Use instant connection for immediate update

                using (SqlConnection connectionDB = new SqlConnection(myConnectionString))
                {
                    // The using block disposes the connection on every path, so this method needs
                    // no finally block.
                    connectionDB.Open();

                    // First, get all players
                    List<QuaviZo.sources.DeviceState> devices = new List<QuaviZo.sources.DeviceState>();

                    using (SqlCommand selectCommand = connectionDB.CreateCommand())
                    {
                        // Without a RoomId test the only filters are that StateData is present and
                        // DeviceType is not 1. Rows whose XML has no DeviceType element give NULL
                        // and are skipped as well.
                        selectCommand.CommandText = @"
                   SELECT DeviceId,
                   LastUpdateTime,
                   CompanyId,
                   CurrentState,
                   ErrorState,
                   DownloadState,
                   StartTime,
                   StateData FROM DeviceStates 
                   WHERE StateData IS NOT NULL
                   AND StateData.value('(/ExtraDeviceState/DeviceType)[1]', 'int') != 1";

                        using (SqlDataReader reader = selectCommand.ExecuteReader())
                        {
                            // Rows are held in a list until the reader closes, because the
                            // connection cannot run the UPDATE commands while the reader is open.
                            while (reader.Read())
                            {
                                QuaviZo.sources.DeviceState device = new QuaviZo.sources.DeviceState
                                {
                                    DeviceId = reader.GetInt32(0),
                                    LastUpdateTime = reader.GetDateTime(1),
                                    CompanyId = reader.GetInt32(2),
                                    CurrentState = reader.IsDBNull(3) ? null : reader.GetString(3),
                                    ErrorState = reader.IsDBNull(4) ? null : reader.GetString(4),
                                    DownloadState = reader.IsDBNull(5) ? null : reader.GetString(5),
                                    StartTime = reader.IsDBNull(6) ? DateTime.UtcNow : reader.GetDateTime(6)
                                };

                                // ✅ Read StateData XML
                                if (!reader.IsDBNull(7))
                                {
                                    device.StateData = reader.GetString(7);
                                }
                                else
                                {
                                    // Create new StateData if it doesn't exist
                                    device.Extra = new QuaviZo.sources.ExtraDeviceState();
                                }

                                // Only add player if it doesn't already have a pending command
                                if (string.IsNullOrEmpty(device.Extra.PendingCommand))
                                {
                                    // Devices that already hold a non-empty PendingCommand are not
                                    // queued, so their command is preserved.
                                    devices.Add(device);
                                }
                            }
                        }
                    }

                    // Update each player's StateData XML
                    foreach (var device in devices)
                    {
                        // All queued devices get the same command, while CommandTime is read
                        // separately for each device.
                        device.Extra.PendingCommand = command;
                        device.Extra.CommandTime = DateTime.UtcNow;
                        device.UpdateExtraState(); // This serializes the Extra to StateData

                        // There is one UPDATE per device and no transaction. An exception stops
                        // the loop and skips the count log below, and the rows written before it
                        // keep their new command.
                        using (SqlCommand updateCommand = connectionDB.CreateCommand())
                        {
                            updateCommand.CommandText = @"
                       UPDATE DeviceStates 
                       SET StateData = @StateData 
                       WHERE DeviceId = @DeviceId";

                            updateCommand.Parameters.Add("@DeviceId", SqlDbType.Int).Value = device.DeviceId;
                            updateCommand.Parameters.AddWithValue("@StateData", device.StateData ?? (object)DBNull.Value); // XML string

                            updateCommand.ExecuteNonQuery();
                        }
                    }

                    // devices.Count is the number of rows written and excludes devices skipped
                    // because they already had a pending command. Example: 10 eligible rows with 3
                    // already pending logs 7.
                    AjouteDebugSQL($"UpdatePendingCommandForAllDevices: {devices.Count} devices updated with command {command}");
                }
            }
            catch (Exception ex)
            {
                AjouteDebugSQL($"UpdatePendingCommandForAllDevices error:{ex.Message}");
            }
        }

        // Fast check for schedule deployment (no full data retrieval)
        public int CountDevicesByScheduleLevelSQL(int level)
        {


   
            // Returns how many rows have scheduleLevel equal to level in their StateData XML. It
            // returns 0 when ok is not 1 or the query fails, so a failure looks the same as having
            // no matching device.
            SqlConnection connectionDB = null;
            int count = 0;

            if (ok == 1)
            {
                try
                {
                    connectionDB = new SqlConnection(myConnectionString);
                    if (connectionDB != null)
                    {
                        connectionDB.Open();

                        using (SqlCommand command = connectionDB.CreateCommand())
                        {
                            // Count devices using XML query directly
                            command.CommandText = @"
                       SELECT COUNT(*)
                       FROM DeviceStates
                       WHERE StateData.value('(/ExtraDeviceState/scheduleLevel)[1]', 'int') = @Level
                       AND StateData is not null";

                            command.Parameters.Add("@Level", SqlDbType.Int).Value = level;
                            // Five seconds. A timeout raises an exception, which is logged, and
                            // the method then returns 0.
                            command.CommandTimeout = 5; // Quick timeout for simple query

                            // COUNT(*) yields an int, so the direct cast holds. ExecuteScalar
                            // returns the first column of the first row.
                            count = (int)command.ExecuteScalar();
                        }
                    }
                }
                catch (Exception ex)
                {
                    AjouteDebugSQL($"CountDevicesByScheduleLevel error for level {level}:{ex.Message}");
                }
                finally
                {
                    if (connectionDB != null)
                    {
                        if (connectionDB.State == ConnectionState.Open)
                        {
                            connectionDB.Close();
                        }
                        connectionDB.Dispose();
                    }
                }
            }

            return count;
        }

        // Fast check for deploying to all devices of specific type
        public int CountDevicesOfTypeSQL(int deviceType)
        {

          

            // Returns how many rows store DeviceType equal to deviceType in StateData. Like
            // CountDevicesByScheduleLevelSQL, it returns 0 when ok is not 1 or on any failure.
            SqlConnection connectionDB = null;
            int count = 0;

            if (ok == 1)
            {
                try
                {
                    connectionDB = new SqlConnection(myConnectionString);
                    if (connectionDB != null)
                    {
                        connectionDB.Open();

                        using (SqlCommand command = connectionDB.CreateCommand())
                        {
                            // Rows whose XML has no DeviceType element give NULL and are not
                            // counted for any deviceType.
                            command.CommandText = @"
                        SELECT COUNT(*)
                        FROM DeviceStates
                        WHERE StateData.value('(/ExtraDeviceState/DeviceType)[1]', 'int') = @DeviceType
                        AND StateData is not null";

                            command.Parameters.Add("@DeviceType", SqlDbType.Int).Value = deviceType;
                            command.CommandTimeout = 5; // Quick timeout

                            count = (int)command.ExecuteScalar();
                        }
                    }
                }
                catch (Exception ex)
                {
                    AjouteDebugSQL($"CountDevicesOfType error for type {deviceType} : {ex.Message}");
                }
                finally
                {
                    if (connectionDB != null)
                    {
                        if (connectionDB.State == ConnectionState.Open)
                        {
                            connectionDB.Close();
                        }
                        connectionDB.Dispose();
                    }
                }
            }

            return count;
        }

        /// <summary>
        /// Removes the DeviceStates row for deviceId with a five-second timeout. A missing row is
        /// not treated as an error and is only logged.
        /// </summary>
        public void DeleteDeviceStateSQL(int deviceId)
        {
            // Use instant SQL for immediate deletion

        

            SqlConnection connectionDB = null;

            if (ok == 1)
            {
                try
                {
                    connectionDB = new SqlConnection(myConnectionString);
                    if (connectionDB != null)
                    {
                        connectionDB.Open();

                        using (SqlCommand command = connectionDB.CreateCommand())
                        {
                            command.CommandText = "DELETE FROM DeviceStates WHERE DeviceId = @DeviceId";
                            command.Parameters.Add("@DeviceId", SqlDbType.Int).Value = deviceId;
                            command.CommandTimeout = 5; // Short timeout for instant operation

                            int rowsAffected = command.ExecuteNonQuery();
                            // DeviceId is the primary key of DeviceStates, so rowsAffected is 0 or
                            // 1, and 0 means no row existed.
                            if (rowsAffected == 0)
                            {
                                AjouteDebugSQL($"DeleteDeviceStateSQL: device{deviceId} not found");
                            }
                        }
                    }
                }
                catch (Exception es)
                {
                    AjouteDebugSQL($"DeleteDeviceStateSQL error for device {deviceId} error={es.Message}");
                }
                finally
                {
                    if (connectionDB != null)
                    {
                        if (connectionDB.State == ConnectionState.Open)
                        {
                            connectionDB.Close();
                        }
                        connectionDB.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Empties DeviceStates completely and logs how many rows were removed.
        /// </summary>
        public void DeleteAllDeviceStatesSQL()
        {
            // Use instant SQL for immediate deletion


      

            SqlConnection connectionDB = null;

            if (ok == 1)
            {
                try
                {
                    connectionDB = new SqlConnection(myConnectionString);
                    if (connectionDB != null)
                    {
                        connectionDB.Open();

                        using (SqlCommand command = connectionDB.CreateCommand())
                        {
                            command.CommandText = "DELETE FROM DeviceStates";
                            // If the five-second limit is exceeded, the exception is logged and no
                            // rows are removed, because a single DELETE statement either completes
                            // or is rolled back.
                            command.CommandTimeout = 5; // Short timeout for instant operation

                            int rowsAffected = command.ExecuteNonQuery();
                            AjouteDebugSQL($"DeleteAllDeviceStatesSQL:{rowsAffected} devices deleted");
                        }
                    }
                }
                catch (Exception es)
                {
                    AjouteDebugSQL("DeleteAllDeviceStatesSQL error:" + es.Message);
                }
                finally
                {
                    if (connectionDB != null)
                    {
                        if (connectionDB.State == ConnectionState.Open)
                        {
                            connectionDB.Close();
                        }
                        connectionDB.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Creates the DeviceStates, PPCCommands and MasterDBVersions tables when they do not
        /// exist, then passes the same open connection to the overload that takes a SqlConnection
        /// by reference. It does not check ok. Table-creation failures show only in the log, while
        /// failures in the outer try also set errorT.
        /// </summary>
        public string updateDatabaseDefinitionSQL(ref String errorT)
        {
            String ret = "0";
            SqlConnection connectionDB = null;

            try
            {
                connectionDB = new SqlConnection(myConnectionString);
                if (connectionDB != null)
                {
                    connectionDB.Open();

                    // Create DeviceStates table
                    try
                    {
                        using (SqlCommand command = connectionDB.CreateCommand())
                        {
                            // The IF NOT EXISTS check against sys.objects with type U turns each
                            // script into a no-op when the table already exists, so the method can
                            // be run repeatedly without losing data. DeviceId as primary key gives
                            // each device one row, which the DeviceId-keyed UPDATE and DELETE
                            // above rely on.
                            command.CommandText = @"
                IF NOT EXISTS (SELECT * FROM sys.objects 
                             WHERE object_id = OBJECT_ID(N'[dbo].[DeviceStates]') 
                             AND type in (N'U'))
                BEGIN
                    CREATE TABLE DeviceStates (
                        DeviceId int PRIMARY KEY,
                        LastUpdateTime datetime NOT NULL,
                        CompanyId int NOT NULL,
                        CurrentState nvarchar(max),
                        ErrorState nvarchar(max),
                        DownloadState nvarchar(max),
                        StartTime datetime,
                        StateData xml
                    );
                END";
                            command.ExecuteNonQuery();
                        }

                        using (SqlCommand command = connectionDB.CreateCommand())
                        {
                            // The index is created inside the same BEGIN block. It is therefore
                            // only made together with a new table and is never added to an
                            // existing PPCCommands.
                            command.CommandText = @"
                IF NOT EXISTS (SELECT * FROM sys.objects 
                             WHERE object_id = OBJECT_ID(N'[dbo].[PPCCommands]') 
                             AND type in (N'U'))
                BEGIN
                    CREATE TABLE PPCCommands (
                        PPCID int PRIMARY KEY,
                        EndFlag int NOT NULL DEFAULT 0,
                        CreatedTime datetime NOT NULL,
                        StateData xml
                    );

                    CREATE INDEX IX_PPCCommands_CreatedTime 
                    ON PPCCommands(CreatedTime DESC);
                END";
                            command.ExecuteNonQuery();
                        }

                        // Create MasterDBVersion table
                        using (SqlCommand command = connectionDB.CreateCommand())
                        {
                            // Same pattern as above: the table and its LastUpdateTime index are
                            // created together, and only when MasterDBVersions is absent.
                            command.CommandText = @"
                IF NOT EXISTS (SELECT * FROM sys.objects 
                             WHERE object_id = OBJECT_ID(N'[dbo].[MasterDBVersions]') 
                             AND type in (N'U'))
                BEGIN
                    CREATE TABLE MasterDBVersions (
                        VersionId int PRIMARY KEY,
                        Count int NOT NULL,
                        CurrentValue int NOT NULL,
                        LastUpdateTime datetime NOT NULL
                    );

                    CREATE INDEX IX_MasterDBVersions_LastUpdate 
                    ON MasterDBVersions(LastUpdateTime DESC);
                END";
                            command.ExecuteNonQuery();
                        }
                    }
                    catch (Exception e)
                    {
                        // Table-creation errors are caught here so the overload below still runs
                        // on the open connection. errorT is not set for these errors.
                        AjouteDebugSQL("updateDatabaseDefinitionSQL error1=" + e.Message);
                    }

                    // Then do your existing database update
                    updateDatabaseDefinitionSQL(ref connectionDB, ref errorT);
                }
            }
            catch (Exception es)
            {
                AjouteDebugSQL("updateDatabaseDefinitionSQL error=" + es.Message);
                // Set when opening the connection fails or the overload throws.
                errorT = "Database error: failed to update database definition";
            }
            finally
            {
                if (connectionDB != null)
                {
                    if (connectionDB.State == ConnectionState.Open)
                    {
                        connectionDB.Close();
                    }
                    connectionDB.Dispose();
                }
            }

            // ret is never changed, so the result is "0" on success and on failure alike.
            return ret;
        }




        /// <summary>
        /// Returns the key column of the Companies row whose companyID equals id. It returns "0"
        /// when ok is not 1, when no row matches, or when the query fails. The insert methods below
        /// compare the result with "0" to decide whether to decode a device limit from it.
        /// </summary>
        public String searchKeySQL(int id, ref String errorT)
        {
            String key = "0";
            SqlConnection connectionDB = null;

            if (ok != 1) return key;

            try
            {
                connectionDB = new SqlConnection(myConnectionString);
                if (connectionDB != null)
                {
                    connectionDB.Open();
                    String s = "SELECT * FROM Companies WHERE ((Companies.companyID)=@id);";
                    SqlCommand command = new SqlCommand(s);
                    command.Connection = connectionDB;
                    command.Parameters.Add("@id", SqlDbType.Int).Value = id;
                    // CommandBehavior.CloseConnection closes the connection when the reader is
                    // closed, so the finally block finds it closed and only disposes it.
                    SqlDataReader sr1 = command.ExecuteReader(CommandBehavior.CloseConnection);
                    if (sr1.Read())
                    {
                        // Only the first matching row is read. A NULL key becomes an empty string,
                        // because DBNull.ToString returns one.
                        key = sr1["key"].ToString();

                    }
                    sr1.Close();
                    sr1.Dispose();
                    command.Dispose();





                }
            }
            catch (Exception es)
            {
                AjouteDebugSQL("searchKeySQL error=" + es.Message);
                // errorT gets a fixed message, while the exception text goes only to the log.
                errorT = "Database error: key search failed";
            }
            finally
            {
                if (connectionDB != null)
                {
                    if (connectionDB.State == ConnectionState.Open)
                    {
                        connectionDB.Close();
                    }
                    connectionDB.Dispose();
                }
            }


            return key;
        }


        /// <summary>
        /// Sets Name and password on the Companies row with companyID id. It returns "OK
        /// changeCompany" even when the update fails or matches no row, so callers must check
        /// errorT. "not ok" is returned only when ok is not 1.
        /// </summary>
        public String changeCompanySQL(int id, String company, String password, ref String errorT)
        {
            SqlConnection connectionDB = null;

            if (ok != 1) return "not ok";

            try
            {


                connectionDB = new SqlConnection(myConnectionString);
                if (connectionDB != null)
                {
                    connectionDB.Open();


                    String s = "UPDATE Companies SET Companies.[Name]=@Name, Companies.[password]=@password WHERE ((Companies.companyID)=@id);";
                    SqlCommand command = new SqlCommand(s);
                    command.Connection = connectionDB;
                    command.Parameters.Add("@Name", SqlDbType.NVarChar, 255).Value = company;
                    command.Parameters.Add("@password", SqlDbType.NVarChar, 255).Value = password;
                    command.Parameters.Add("@id", SqlDbType.Int).Value = id;

                    // The number of affected rows is ignored, so an id that matches no company is
                    // not reported.
                    command.ExecuteNonQuery();
                    command.Dispose();





                }
            }
            catch (Exception es)
            {
                AjouteDebugSQL("changeCompanySQL error=" + es.Message);
                errorT = "Database error: failed to change company";
            }
            finally
            {
                if (connectionDB != null)
                {
                    if (connectionDB.State == ConnectionState.Open)
                    {
                        connectionDB.Close();
                    }
                    connectionDB.Dispose();
                }
            }

            return "OK changeCompany";
        }

        /// <summary>
        /// Overwrites Name, password and key on every row of Companies, since the UPDATE has no
        /// WHERE clause. Null arguments are stored as empty strings. Returns true only after
        /// ExecuteNonQuery completes; otherwise error holds the exception message.
        /// </summary>
        public bool forceCompanySQL(string company, string password, string key, ref string error)
        {
            SqlConnection connectionDB = null;
            bool ret = false;
            // Cleared before the ok check, so a false result with an empty error means ok was not
            // 1.
            error = "";

            if (ok != 1) return false;

            try
            {
                connectionDB = new SqlConnection(myConnectionString);
                if (connectionDB != null)
                {
                    connectionDB.Open();

                    string s = "UPDATE Companies SET Companies.[Name]=@Name, Companies.[password]=@password, Companies.[key]=@key;";
                    SqlCommand command = new SqlCommand(s);
                    command.Parameters.Add("@Name", SqlDbType.NVarChar, 255).Value = company ?? "";
                    command.Parameters.Add("@password", SqlDbType.NVarChar, 255).Value = password ?? "";
                    command.Parameters.Add("@key", SqlDbType.NVarChar, 4000).Value = key ?? "";
                    command.Connection = connectionDB;
                    command.ExecuteNonQuery();
                    command.Dispose();
                    ret = true;
                }
            }
            catch (Exception es)
            {
                error = es.Message;
            }
            finally
            {
                if (connectionDB != null)
                {
                    if (connectionDB.State == ConnectionState.Open)
                    {
                        connectionDB.Close();
                    }
                    connectionDB.Dispose();
                }
            }

            return ret;
        }

        /// <summary>
        /// Stores name as the key of the company with companyID id, or of every company when id is
        /// 0. A null or empty name stores an empty string. Like changeCompanySQL, it returns "OK
        /// changeCompany" whether or not the update succeeded.
        /// </summary>
        public String changeKeySQL(int id, String name, ref String errorT)
        {
            SqlConnection connectionDB = null;

            if (ok != 1) return "not ok";

            try
            {
                connectionDB = new SqlConnection(myConnectionString);
                if (connectionDB != null)
                {
                    connectionDB.Open();

                    String s;
                    // id 0 selects the statement without a WHERE clause, so every Companies row
                    // gets the same key.
                    if (id == 0)
                    {
                        s = "UPDATE Companies SET Companies.[key]=@key;";
                    }
                    else
                    {
                        s = "UPDATE Companies SET Companies.[key]=@key";
                        s += " WHERE ((Companies.companyID)=@id);";
                    }

                    SqlCommand command = new SqlCommand(s);
                    // @id is added in both cases. When the statement has no @id, the extra
                    // parameter is simply not referenced.
                    command.Parameters.Add("@id", SqlDbType.Int).Value = id;

                    if (name == null || name == "")
                    {
                        command.Parameters.Add("@key", SqlDbType.NVarChar, 4000).Value = "";
                    }
                    else
                    {
                        command.Parameters.Add("@key", SqlDbType.NVarChar, 4000).Value = name;
                    }

                    command.Connection = connectionDB;
                    command.ExecuteNonQuery();
                    command.Dispose();
                }
            }
            catch (Exception es)
            {
                AjouteDebugSQL("updateKeySQL error=" + es.Message);
                errorT = "Database error: failed to update key";
            }
            finally
            {
                if (connectionDB != null)
                {
                    if (connectionDB.State == ConnectionState.Open)
                    {
                        connectionDB.Close();
                    }
                    connectionDB.Dispose();
                }
            }

            return "OK changeCompany";
        }

        /// <summary>
        /// Returns passwordforRegister for the company with companyID myCompanyID. It returns "0"
        /// when ok is not 1, when no row matches, or when the query fails. A NULL column gives an
        /// empty string.
        /// </summary>
        public string findCompanyRegisterPasswordSQL(int myCompanyID, ref string errorT)
        {
            SqlConnection connectionDB = null;
            string retVal = "0";

            if (ok != 1) return retVal;

            try
            {
                connectionDB = new SqlConnection(myConnectionString);
                if (connectionDB != null)
                {
                    connectionDB.Open();

                    string s = "SELECT * FROM Companies WHERE (((Companies.companyID)=@companyID));";
                    SqlCommand command = new SqlCommand(s);
                    command.Connection = connectionDB;
                    command.Parameters.Add("@companyID", SqlDbType.Int).Value = myCompanyID;

                    // As in searchKeySQL, closing the reader also closes the connection, and the
                    // finally block then only disposes it.
                    SqlDataReader sr1 = command.ExecuteReader(CommandBehavior.CloseConnection);
                    if (sr1.Read())
                    {
                        retVal = sr1["passwordforRegister"].ToString();
                    }

                    sr1.Close();
                    sr1.Dispose();
                    command.Dispose();
                }
            }
            catch (Exception es)
            {
                AjouteDebugSQL("getPasswordForRegisterSQL error=" + es.Message);
                errorT = "Database error: failed to get password for register";
            }
            finally
            {
                if (connectionDB != null)
                {
                    if (connectionDB.State == ConnectionState.Open)
                    {
                        connectionDB.Close();
                    }
                    connectionDB.Dispose();
                }
            }

            return retVal;
        }

        /// <summary>
        /// Finds or registers a device in Computers and returns its counterID as a string. It
        /// returns "0" when ok is not 1, when the device limit is reached, or when an error occurs.
        /// nameComplet may hold several names separated by '¤': the first is the device name and
        /// each further one adds a row named after it. The limit comes from the ef field that
        /// extraitMatru decodes from the company key, and it is never below 2.
        /// </summary>
        public String insertPlayerPCSQL(String machineCode, String nameComplet, int type, int myCompanyID, ref String errorT)
        {
            int retVal = 0;
            SqlConnection connectionDB = null;

            if (ok != 1) return retVal.ToString();

            try
            {
                string name;
                // Example: "Hall¤Left¤Right" gives name "Hall", and without a '¤' the whole string
                // is the name. A null nameComplet throws here and ends in the catch with errorT
                // set.
                int i = nameComplet.IndexOf('¤');
                if (i != -1)
                {
                    name = nameComplet.Substring(0, i);
                }
                else
                {
                    name = nameComplet;
                }

                // This default limit is used when the company has no key, the key cannot be
                // decoded, or ef does not parse.
                int nbTV = 2;

                // searchKeySQL opens and closes its own connection before this method opens one.
                // It may set errorT even though registration then continues with the default
                // limit.
                String OUTSTRING_SEARCH = searchKeySQL(myCompanyID, ref errorT);
                if (OUTSTRING_SEARCH != "0")
                {
                    string kf = "";
                    string cf = "";
                    string ef = "";
                    string attf = "";
                    string tf = "";
                    string paramf = "";
                    string codedf = "";

                    bool rf = extraitMatru(OUTSTRING_SEARCH, ref kf, ref cf, ref ef, ref attf, ref tf, ref paramf, ref codedf, ref errorT);
                    if (rf)
                    {
                        try
                        {
                            // A parse failure is swallowed, and nbTV keeps the value 2.
                            nbTV = myIntParse(ef);
                        }
                        catch { }
                    }
                }

                // Limits below 2, including zero or negative values decoded from the key, are
                // raised to 2.
                if (nbTV < 2) nbTV = 2;

                connectionDB = new SqlConnection(myConnectionString);
                if (connectionDB != null)
                {
                    connectionDB.Open();

                    // Check if PC already exists
                    string sreq1 = "SELECT * FROM Computers WHERE (((Computers.PCName)=@PCName) AND ((Computers.machineCode)=@MachineCode) AND ((Computers.type)=@Type));";
                    // An existing row with the same name, machineCode and type is reused: its
                    // counterID is returned and nothing is inserted, so registering the same
                    // device again returns the same id.
                    SqlCommand command = new SqlCommand(sreq1);
                    command.Connection = connectionDB;
                    command.Parameters.Add("@PCName", SqlDbType.NVarChar, 255).Value = name;
                    command.Parameters.Add("@MachineCode", SqlDbType.NVarChar, 255).Value = machineCode;
                    command.Parameters.Add("@Type", SqlDbType.Int).Value = type;

                    // The reader is closed in both branches before the next command runs on this
                    // connection.
                    SqlDataReader sr1 = command.ExecuteReader();
                    if (sr1.Read())
                    {
                        retVal = sr1.GetInt32(sr1.GetOrdinal("counterID"));
                        sr1.Close();
                        sr1.Dispose();
                        command.Dispose();
                    }
                    else
                    {
                        sr1.Close();
                        sr1.Dispose();
                        command.Dispose();

                        // Check device count limit
                        int nbTVX = 0;
                        // The count covers all rows of this type regardless of company_ID, so the
                        // devices of every company count toward one shared limit.
                        sreq1 = "SELECT Count(Computers.counterID) as amount FROM Computers WHERE ((Computers.type)=@type);";
                        try
                        {
                            command = new SqlCommand(sreq1);
                            command.Parameters.Add("@type", SqlDbType.Int).Value = type;
                            command.Connection = connectionDB;
                            nbTVX = Convert.ToInt32(command.ExecuteScalar());
                            command.Dispose();
                        }
                        catch (Exception ef)
                        {
                            // If counting fails, nbTVX stays 0, so the limit check below passes
                            // and the insert is attempted.
                            errorT = "insertPlayerPC error getting number of devices in Computers " + ef.Message;
                        }

                        // Example: with nbTV 5 and 5 stored rows of this type, the device is
                        // refused, errorT explains why, and the method returns "0". With 4 stored
                        // rows it inserts.
                        if (nbTVX >= nbTV)
                        {
                            errorT = "insertPlayerPC error inserting Device: too many devices! (" + nbTVX + "/" + nbTV + ")";
                        }
                        else
                        {
                            // Insert PC 
                            sreq1 = "INSERT INTO Computers([PCName], [machineCode],[type],[company_ID]) VALUES (@PCName, @machineCode, @type, @company_ID);";

                            command = new SqlCommand(sreq1);
                            command.Parameters.Add("@PCName", SqlDbType.NVarChar, 255).Value = name;
                            command.Parameters.Add("@machineCode", SqlDbType.NVarChar, 255).Value = machineCode;
                            command.Parameters.Add("@type", SqlDbType.Int).Value = type;
                            command.Parameters.Add("@company_ID", SqlDbType.Int).Value = myCompanyID;

                            command.Connection = connectionDB;
                            command.ExecuteNonQuery();

                            // @@Identity returns the last identity value generated in this
                            // session, in any scope. Reading it right after the insert on the same
                            // connection gives the new counterID.
                            string myselect1 = "Select @@Identity";
                            command.CommandText = myselect1;
                            retVal = Convert.ToInt32(command.ExecuteScalar());
                            command.Dispose();

                            // Handle additional devices (multiple names separated by ¤)
                            i = nameComplet.IndexOf('¤');
                            // The extra names are inserted after the single count check, each as
                            // name plus "-" plus the segment, with the same machineCode, type and
                            // company. Example: "Hall¤Left¤Right" adds "Hall-Left" and
                            // "Hall-Right". retVal keeps the counterID of the first row.
                            if (i != -1)
                            {
                                nameComplet = nameComplet.Substring(i + 1);
                                // The loop ends when the last segment, which has no further '¤',
                                // sets nameComplet to null. An empty segment, such as the one
                                // after a trailing '¤', still inserts a row named name plus "-".
                                while (nameComplet != null)
                                {
                                    string sf = "";
                                    i = nameComplet.IndexOf('¤');
                                    if (i != -1)
                                    {
                                        sf = nameComplet.Substring(0, i);
                                        nameComplet = nameComplet.Substring(i + 1);
                                    }
                                    else
                                    {
                                        sf = nameComplet;
                                        nameComplet = null;
                                    }

                                    sreq1 = "INSERT INTO Computers([PCName], [machineCode],[type],[company_ID]) VALUES (@PCName, @machineCode, @type, @company_ID);";
                                    command = new SqlCommand(sreq1);
                                    command.Parameters.Add("@PCName", SqlDbType.NVarChar, 255).Value = name + "-" + sf;
                                    command.Parameters.Add("@machineCode", SqlDbType.NVarChar, 255).Value = machineCode;
                                    command.Parameters.Add("@type", SqlDbType.Int).Value = type;
                                    command.Parameters.Add("@company_ID", SqlDbType.Int).Value = myCompanyID;
                                    command.Connection = connectionDB;
                                    command.ExecuteNonQuery();
                                    command.Dispose();
                                }
                            }
                        }
                    }
                    // Returning inside the try still runs the finally block, which closes the
                    // connection.
                    return retVal.ToString();
                }
            }
            catch (Exception es)
            {
                errorT = es.Message;
            }
            finally
            {
                if (connectionDB != null)
                {
                    if (connectionDB.State == ConnectionState.Open)
                    {
                        connectionDB.Close();
                    }
                    connectionDB.Dispose();
                }
            }

            // Reached when an exception was caught. If an extra-name insert fails after the first
            // row, the first counterID is still returned; otherwise the result is "0".
            return retVal.ToString();
        }

        /// <summary>
        /// Finds or registers a type 2 device by name and returns its counterID as a string, or "0"
        /// on refusal or error. mustSetIP is only ever set to true here and never back to false, so
        /// the caller's initial value stands when nothing differs.
        /// </summary>
        public String findAndroidSQL(string name, string machineCode, string mac, int myCompanyID, string ipC, ref bool mustSetIP, ref String errorT)
        {
            int retVal = 0;
            SqlConnection connectionDB = null;

            // An empty machineCode becomes the placeholder "Android", which the comparison below
            // treats as matching any stored code.
            if (machineCode == "") machineCode = "Android";
            int type = 2;

            if (ok != 1) return retVal.ToString();

            // The limit comes from the cf field of the decoded key, not from ef as in
            // insertPlayerPCSQL, and it is raised to at least 2.
            int nbTV = 2;

            string OUTSTRING_SEARCH = searchKeySQL(myCompanyID, ref errorT);
            if (!OUTSTRING_SEARCH.Equals("0"))
            {
                string kf = "";
                string cf = "";
                string ef = "";
                string attf = "";
                string tf = "";
                string paramf = "";
                string codedf = "";

                bool rf = extraitMatru(OUTSTRING_SEARCH, ref kf, ref cf, ref ef, ref attf, ref tf, ref paramf, ref codedf, ref errorT);
                if (rf)
                {
                    try
                    {
                        nbTV = myIntParse(cf);
                    }
                    catch
                    {
                    }
                }
            }

            if (nbTV < 2) nbTV = 2;

            try
            {
                connectionDB = new SqlConnection(myConnectionString);
                if (connectionDB != null)
                {
                    connectionDB.Open();

                    // Check if android device already exists
                    string sreq1 = "SELECT * FROM Computers WHERE (((Computers.PCName)=@PCName) AND ((Computers.type)=@Type));";
                    // The lookup uses name and type only. The stored machineCode is checked after
                    // the read instead of in the query.
                    SqlCommand command = new SqlCommand(sreq1);
                    command.Connection = connectionDB;
                    command.Parameters.Add("@PCName", SqlDbType.NVarChar, 255).Value = name;
                    command.Parameters.Add("@Type", SqlDbType.Int).Value = type;

                    string mySql = "";
                    string S4 = "";
                    string S5 = "";

                    SqlDataReader sr1 = command.ExecuteReader();
                    if (sr1.Read())
                    {
                        try
                        {
                            retVal = sr1.GetInt32(sr1.GetOrdinal("counterID"));
                            // Reads the stored machineCode, S4 and S5. DBNull values become empty
                            // strings.
                            mySql = sr1["machineCode"].ToString();
                            S4 = sr1["S4"].ToString();
                            S5 = sr1["S5"].ToString();
                            sr1.Close();
                            sr1.Dispose();
                            command.Dispose();
                        }
                        catch (Exception ef)
                        {
                            errorT = "findAndroid: error in Parse " + ef.Message;
                        }

                        // A device is refused only when the caller sent a real code and the stored
                        // code is a different real code. Example: a stored "Android" or an equal
                        // code is accepted, while stored "X1" with caller "X2" gives "0". A caller
                        // code of "Android" always matches.
                        if (machineCode != "Android")
                        {
                            if ((machineCode != mySql)
                                && (mySql != "Android"))
                            {
                                errorT = "findAndroid error: same device name, but not the same uniqueID in database. Cannot connect.";
                                retVal = 0;
                            }
                        }

                        // These checks run even after a refusal, so mustSetIP may still be set.
                        string ipCC = "";
                        if (S4 != null && S4 != "")
                        {
                            // The part of S4 at index 4 is compared with ipC. mustSetIP becomes
                            // true when a non-empty ipC differs from it, or when S4 is empty but
                            // ipC is given.
                            ipCC = getArgument(S4, 4);
                            if (ipC != "")
                            {
                                if (ipCC != ipC) mustSetIP = true;
                            }
                        }
                        else if (ipC != "")
                        {
                            mustSetIP = true;
                        }

                        // The part of S5 at index 1 is compared with mac, and any difference sets
                        // mustSetIP.
                        string macC = getArgument(S5, 1);
                        if (mac != macC) mustSetIP = true;
                    }
                    else
                    {
                        sr1.Close();
                        sr1.Dispose();
                        command.Dispose();

                        // Check device count limit
                        int nbTVX = 0;
                        // As in insertPlayerPCSQL, the count spans the type 2 rows of every
                        // company, and a failed count leaves nbTVX at 0.
                        sreq1 = "SELECT Count(Computers.counterID) as amount FROM Computers WHERE ((Computers.type)=@type);";
                        try
                        {
                            command = new SqlCommand(sreq1);
                            command.Parameters.Add("@type", SqlDbType.Int).Value = type;
                            command.Connection = connectionDB;
                            nbTVX = Convert.ToInt32(command.ExecuteScalar());
                            command.Dispose();
                        }
                        catch (Exception ef)
                        {
                            errorT = " findAndroid error getting number of device in Computers " + ef.Message;
                        }

                        // Example: nbTV 3 with 3 stored rows refuses the device; errorT is set and
                        // "0" is returned.
                        if (nbTVX >= nbTV)
                        {
                            errorT = " findAndroid error inserting Device: too many android devices! (" + nbTVX + "/" + nbTV + ")";
                        }
                        else
                        {
                            // A new device always asks the caller to set its IP. This is set
                            // before the insert, so it stays true even if the insert fails.
                            mustSetIP = true;
                            // Insert Android device 
                            sreq1 = "INSERT INTO Computers([PCName], [machineCode],[type],[company_ID]) VALUES (@PCName, @machineCode, @type, @company_ID);";
                            command = new SqlCommand(sreq1);
                            command.Parameters.Add("@PCName", SqlDbType.NVarChar, 255).Value = name;
                            command.Parameters.Add("@machineCode", SqlDbType.NVarChar, 255).Value = machineCode;
                            command.Parameters.Add("@type", SqlDbType.Int).Value = type;
                            command.Parameters.Add("@company_ID", SqlDbType.Int).Value = myCompanyID;

                            try
                            {
                                command.Connection = connectionDB;
                                command.ExecuteNonQuery();

                                // Reading @@Identity on the same connection gives the counterID of
                                // the row just inserted.
                                string myselect1 = "Select @@Identity";
                                command.CommandText = myselect1;
                                retVal = Convert.ToInt32(command.ExecuteScalar());
                                command.Dispose();
                            }
                            catch (Exception ef)
                            {
                                // An insert failure is reported in errorT without rethrowing, and
                                // retVal stays 0.
                                errorT = " findAndroid error inserting Device: must be already inserted with a different company or different machine code error=" + ef.Message;
                            }
                        }
                    }
                }
            }
            catch (Exception es)
            {
                // Covers failures in opening the connection or in the lookup query; retVal keeps
                // whatever value it held at that point.
                errorT = "findAndroid " + es.Message;
            }
            finally
            {
                if (connectionDB != null)
                {
                    if (connectionDB.State == ConnectionState.Open)
                    {
                        connectionDB.Close();
                    }
                    connectionDB.Dispose();
                }
            }
            return retVal.ToString();
        }

    }

}
