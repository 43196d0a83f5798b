/*
 * Registers and looks up player devices in a SQL Server Computers table, and reads the company
 * list, as part of a partial class whose shared members (myConnectionString, the ok field,
 * getArgument and the licence helpers) live elsewhere. Each method opens its own SqlConnection
 * from myConnectionString, runs its commands, and closes and disposes the connection in a finally
 * block, so no connection is shared between calls. Database exceptions are caught and reported
 * through a message (errorT, or tGet.error for the company list), while the return value carries
 * the id, name or response object. findDeviceSQL either matches an existing row and reports
 * whether the caller's details differ from the stored ones, or inserts a new row within a device
 * limit taken from the licence key.
 */
using System;
using System.Web.Services;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Web;
using System.Web.Services.Protocols;
using System.Text;
using System.Collections.Generic;

using System.DirectoryServices;
using System.Web.Mail;
using System.DirectoryServices.AccountManagement;

using System.Data;
using System.Data.SqlClient;
using QuaviZo.sources;

namespace everyWhereDatabase
{
#region TVToolsEveryWhereDatabase

    public partial class TVToolsEveryWhereDatabase
    {
        // FindDeviceSQL
        public string findDeviceSQL(int type, string name, string machineCode, string mac, string ipLocal, string freeSpace, ref string scheduleLevel, int myCompanyID, string ipC, ref bool mustSetIP, ref int level, string vars0, string vars1, string vars2, ref string errorT)
        {
            // maxID is the result: the counterID of the matched or inserted row. It stays 0 when
            // nothing is found, the request is refused or an error occurs, so the caller receives
            // "0" in those cases.
            int maxID = 0;
            SqlConnection myConnection = null;

            // A device that sends no machine code gets a fixed label from its type: 2 becomes
            // "Android", 4 "Samsung" and 5 "HTML5". Any other type keeps the empty code. These
            // three labels are later exempt from the machine-code conflict check.
            if (machineCode == "")
            {
                switch (type)
                {
                    case 2: machineCode = "Android"; break;
                    case 4: machineCode = "Samsung"; break;
                    case 5: machineCode = "HTML5"; break;
                }
            }

            // Work proceeds only when the shared ok field equals 1. Otherwise the method returns
            // "0" without touching the database or errorT.
            if (ok != 1) return maxID.ToString();

            // test maxDevice
            int maxDevice = 2;
            // The device limit starts at 2. It is replaced only when searchKeySQL returns a key
            // other than "0" and extraitMatru decodes it successfully; the limit is then parsed
            // from the value written into myMaxChannel. errorT goes to both helpers by ref, so any
            // message they leave also affects the errorT checks below.
            string licenceKey = searchKeySQL(myCompanyID, ref errorT);
            if (licenceKey != "0")
            {
                string myCompanyName = "", myMaxChannel = "", myDateEnd = "", myMaxDevice = "", myMaxRecorder = "", myConfig = "", myError = "";
                bool ok1 = extraitMatru(licenceKey, ref myCompanyName, ref myMaxChannel, ref myDateEnd, ref myMaxDevice, ref myMaxRecorder, ref myConfig, ref myError, ref errorT);
                if (ok1)
                {
                    // A value that fails to parse leaves the limit at 2, because the exception is
                    // swallowed.
                    try { maxDevice = myIntParse(myMaxChannel); } catch { }
                }
            }
            // The limit never drops below 2: a parsed 0 or 1 becomes 2, while 10 stays 10.
            if (maxDevice < 2) maxDevice = 2;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // First look to see if it is already in table
                    string mySQL = "SELECT * FROM Computers WHERE (((Computers.PCName)=@PCName) AND ((Computers.type)=@Type));";
                    SqlCommand myCommand = new SqlCommand(mySQL);
                    myCommand.Connection = myConnection;
                    // The lookup matches name and type together, so the same name under another
                    // type does not match here. Such a row can still be found by the
                    // case-insensitive company scan further down.
                    myCommand.Parameters.Add("@PCName", SqlDbType.NVarChar, 255).Value = name;
                    myCommand.Parameters.Add("@Type", SqlDbType.Int).Value = type;
                    string saveMachineCode = "";
                    string scheduleS1 = "";
                    string preview1 = "";
                    string mydebug = "";
                    SqlDataReader reader = myCommand.ExecuteReader();
                    // Only the first matching row is used. Its id, stored machine code, S1, S4,
                    // Level and S5 are read, and the reader is closed before the UPDATE below runs
                    // on the same connection.
                    if (reader.Read())
                    {                        
                        try
                        {
                            maxID = reader.GetInt32(reader.GetOrdinal("counterID"));
                            saveMachineCode = reader["machineCode"].ToString();
                            // A column read that throws is ignored and leaves the empty default.
                            // ToString on a DBNull value gives an empty string, so the null checks
                            // are only a fallback.
                            try { scheduleS1 = reader["S1"].ToString(); } catch { }
                            if (scheduleS1 == null) scheduleS1 = "";
                            try { preview1 = reader["S4"].ToString(); } catch { }
                            if (preview1 == null) preview1 = "";
                            string myLevel = reader["Level"].ToString();
                            // A Level that does not parse leaves the caller's level unchanged.
                            try { level = Int32.Parse(myLevel); } catch { }
                            try { mydebug = reader["S5"].ToString(); } catch { }
                            if (mydebug == null) mydebug = "";
                            reader.Close(); reader.Dispose(); myCommand.Dispose();
                        }
                        catch (System.Exception ex1)
                        {
                            // A read failure records errorT, which skips the comparison block
                            // below, although maxID may already hold the row's id.
                            errorT = "findDeviceCE: error in Parse " + ex1.Message;
                        }

                        // The name is refused only when the incoming and stored machine codes
                        // differ and neither is one of the three platform labels. Example:
                        // incoming "A1" against stored "B2" fails and maxID is reset to 0.
                        // Incoming "A1" against stored "Android", or incoming "Samsung" against
                        // anything, is accepted.
                        if (machineCode != "Samsung" && machineCode != "HTML5" && machineCode != "Android" && machineCode != saveMachineCode && saveMachineCode != "Android" && saveMachineCode != "HTML5" && saveMachineCode != "Samsung")
                        {
                            errorT = "findDeviceCE error: same device name, but not the same uniqueID in database. Cannot connect.";
                            maxID = 0;
                        }

                        // The comparisons run only while errorT is empty. A conflict, a read error
                        // or any message already in errorT therefore skips both the change
                        // detection and the S1 update.
                        if (errorT == null || errorT == "")
                        {
                            // ipC
                            string saveIPC = "";
                            // mustSetIP is only ever set to true, never cleared here, so it ends
                            // up true when at least one supplied value differs from what is
                            // stored. ipC is compared with argument 4 of the S4 string; when S4 is
                            // empty, any non-empty ipC counts as a change.
                            if (preview1 != null && preview1 != "")
                            {
                                saveIPC = getArgument(preview1, 4);
                                if (ipC != "" && saveIPC != ipC) mustSetIP = true;
                            }
                            else if (ipC != "") mustSetIP = true;

                            // mac and localIP
                            string saveMac = getArgument(mydebug, 1);
                            // Incoming values are compared with arguments of the S5 string: index
                            // 1 against mac, 3 against ipLocal, 2 against freeSpace and 5 to 7
                            // against vars0 to vars2. An empty incoming value never counts as a
                            // change; for example, mac "" against any stored value leaves
                            // mustSetIP alone.
                            if (mac != "" && mac != saveMac) mustSetIP = true;
                            string saveIPLocal = getArgument(mydebug, 3);
                            if (ipLocal != "" && saveIPLocal != ipLocal) mustSetIP = true;

                            // freeSpace
                            string saveFreeSpace = getArgument(mydebug, 2);
                            if (freeSpace != "" && freeSpace != saveFreeSpace) mustSetIP = true;

                            // vars
                            saveFreeSpace = getArgument(mydebug, 5);
                            if (vars0 != "" && vars0 != saveFreeSpace) mustSetIP = true;
                            saveFreeSpace = getArgument(mydebug, 6);
                            if (vars1 != "" && vars1 != saveFreeSpace) mustSetIP = true;
                            saveFreeSpace = getArgument(mydebug, 7);
                            if (vars2 != "" && vars2 != saveFreeSpace) mustSetIP = true;

                            // A stored S1 takes precedence and is copied back into the ref
                            // scheduleLevel, so the caller receives the stored value. Only when S1
                            // is empty is the caller's scheduleLevel written into the row, keyed
                            // by maxID.
                            if (scheduleS1 != null && scheduleS1 != "")
                            {
                                if (scheduleS1 != scheduleLevel) scheduleLevel = scheduleS1;
                            }
                            else
                            {
                                // Set the scheduleS1 in the table
                                mySQL = "UPDATE Computers SET [S1]=@S1 WHERE (([counterID])=@ID);";
                                myCommand = new SqlCommand(mySQL);
                                myCommand.Parameters.Add("@S1", SqlDbType.NVarChar, 255).Value = scheduleLevel;
                                myCommand.Parameters.Add("@ID", SqlDbType.Int).Value = maxID;
                                myCommand.Connection = myConnection;
                                myCommand.ExecuteNonQuery();
                                myCommand.Dispose();
                            }
                        }
                    }
                    else
                    {
                        // The exact lookup found nothing, so its reader is closed before the
                        // company-wide query reuses the connection.
                        reader.Close(); reader.Dispose(); myCommand.Dispose();

                        // check if this name exists in the company with a different case,
                        // because this name do not exist yet
                        bool mustAdjustName = true;
                        // Every row of the caller's company is scanned and compared with name,
                        // ignoring case. For example, "Lobby" finds a stored "LOBBY" of any type,
                        // and that row is reused instead of a new one being inserted.
                        mySQL = "SELECT * FROM Computers WHERE (Computers.company_ID=@CompanyID) ORDER BY Computers.PCName;";
                        myCommand = new SqlCommand(mySQL);
                        myCommand.Connection = myConnection;
                        myCommand.Parameters.Add("@CompanyID", SqlDbType.Int).Value = myCompanyID;
                        reader = myCommand.ExecuteReader();
                        while (reader.Read())
                        {
                            // Column 1 is read by position, so this depends on the column order of
                            // Computers. GetString throws on a NULL value, which ends the method
                            // through the outer catch.
                            string otherName = reader.GetString(1);
                            if (String.Compare(otherName, name, StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                // What follows repeats the exact-match handling for the
                                // case-insensitive match, including closing the reader inside the
                                // loop. The break afterwards stops the loop from reading the
                                // closed reader.
                                mustAdjustName = false;
                                try
                                {
                                    maxID = reader.GetInt32(reader.GetOrdinal("counterID"));
                                    saveMachineCode = reader["machineCode"].ToString();
                                    try { scheduleS1 = reader["S1"].ToString(); } catch { }
                                    if (scheduleS1 == null) scheduleS1 = "";
                                    try { preview1 = reader["S4"].ToString(); } catch { }
                                    if (preview1 == null) preview1 = "";
                                    string myLevel = reader["Level"].ToString();
                                    try { level = Int32.Parse(myLevel); } catch { }
                                    try { mydebug = reader["S5"].ToString(); } catch { }
                                    if (mydebug == null) mydebug = "";
                                    reader.Close(); reader.Dispose(); myCommand.Dispose();
                                }
                                catch (System.Exception ex1)
                                {
                                    errorT = "findDeviceCE: error in Parse " + ex1.Message;
                                }

                                if (machineCode != "Samsung" && machineCode != "HTML5" && machineCode != "Android" && machineCode != saveMachineCode && saveMachineCode != "Android" && saveMachineCode != "HTML5" && saveMachineCode != "Samsung")
                                {
                                    errorT = "findDeviceCE error: same device name, but not the same uniqueID in database. Cannot connect.";
                                    maxID = 0;
                                }

                                if (errorT == null || errorT == "")
                                {
                                    // ipC
                                    string saveIPC = "";
                                    if (preview1 != null && preview1 != "")
                                    {
                                        saveIPC = getArgument(preview1, 4);
                                        if (ipC != "" && saveIPC != ipC) mustSetIP = true;
                                    }
                                    else if (ipC != "") mustSetIP = true;

                                    // mac and localIP
                                    string saveMac = getArgument(mydebug, 1);
                                    if (mac != "" && mac != saveMac) mustSetIP = true;
                                    string saveIPLocal = getArgument(mydebug, 3);
                                    if (ipLocal != "" && saveIPLocal != ipLocal) mustSetIP = true;

                                    // freeSpace
                                    string saveFreeSpace = getArgument(mydebug, 2);
                                    if (freeSpace != "" && freeSpace != saveFreeSpace) mustSetIP = true;

                                    // vars
                                    saveFreeSpace = getArgument(mydebug, 5);
                                    if (vars0 != "" && vars0 != saveFreeSpace) mustSetIP = true;
                                    saveFreeSpace = getArgument(mydebug, 6);
                                    if (vars1 != "" && vars1 != saveFreeSpace) mustSetIP = true;
                                    saveFreeSpace = getArgument(mydebug, 7);
                                    if (vars2 != "" && vars2 != saveFreeSpace) mustSetIP = true;

                                    if (scheduleS1 != null && scheduleS1 != "")
                                    {
                                        if (scheduleS1 != scheduleLevel) scheduleLevel = scheduleS1;
                                    }
                                    else
                                    {
                                        // Set the scheduleS1 in the table
                                        mySQL = "UPDATE Computers SET [S1]=@S1 WHERE (([counterID])=@ID);";
                                        myCommand = new SqlCommand(mySQL);
                                        myCommand.Parameters.Add("@S1", SqlDbType.NVarChar, 255).Value = scheduleLevel;
                                        myCommand.Parameters.Add("@ID", SqlDbType.Int).Value = maxID;
                                        myCommand.Connection = myConnection;
                                        myCommand.ExecuteNonQuery();
                                        myCommand.Dispose();
                                    }
                                }
                                break;
                            }
                        }
                        // mustAdjustName stays true only when no row of the company matched; only
                        // then is a new device considered.
                        if (mustAdjustName)
                        {
                            reader.Close(); reader.Dispose(); myCommand.Dispose();

                            // Count the number of computers
                            int nbOfDevice = 0;
                            // The count covers every row of types 2, 4 and 5 in the whole table,
                            // not only this company's. Example: with 2 such rows and a limit of 2
                            // the insert is refused with "(2/2)" in errorT; with 1 row it goes
                            // ahead.
                            mySQL = "SELECT Count(Computers.counterID) as amount FROM Computers WHERE ((Computers.type=2) OR (Computers.type=4) OR (Computers.type=5));";
                            try
                            {
                                myCommand = new SqlCommand(mySQL);
                                myCommand.Connection = myConnection;
                                nbOfDevice = Convert.ToInt32(myCommand.ExecuteScalar());
                                myCommand.Dispose();                                
                            }
                            catch (System.Exception e1)
                            {
                                errorT = " findDeviceCE error getting number of device in Computers " + e1.Message;
                            }

                            if (nbOfDevice >= maxDevice)
                            {
                                errorT = " findDeviceCE error inserting Device: too many android devices! (" + nbOfDevice + "/" + maxDevice + ")";
                            }
                            else
                            {
                                // A newly inserted device always reports mustSetIP as true. Its
                                // row stores the name, the machine code (possibly a label from the
                                // type switch), the caller's scheduleLevel as S1, the type and the
                                // company.
                                mustSetIP = true;
                                mySQL = "INSERT INTO Computers([PCName], [machineCode],[S1],[type],[company_ID]) VALUES (@PCName, @machineCode, @S1, @type, @company_ID);";
                                myCommand = new SqlCommand(mySQL);
                                myCommand.Parameters.Add("@PCName", SqlDbType.NVarChar, 255).Value = name;
                                myCommand.Parameters.Add("@machineCode", SqlDbType.NVarChar, 255).Value = machineCode;
                                myCommand.Parameters.Add("@S1", SqlDbType.NVarChar, 255).Value = scheduleLevel;
                                myCommand.Parameters.Add("@type", SqlDbType.Int).Value = type;
                                myCommand.Parameters.Add("@company_ID", SqlDbType.Int).Value = myCompanyID;
                                try
                                {
                                    myCommand.Connection = myConnection;
                                    myCommand.ExecuteNonQuery();
                                    // Select @@Identity runs on the same command and connection,
                                    // returns the last identity value generated in this session,
                                    // and that value becomes the counterID returned to the caller.
                                    string saveSQL = "Select @@Identity";
                                    myCommand.CommandText = saveSQL;
                                    maxID = Convert.ToInt32(myCommand.ExecuteScalar());
                                    myCommand.Dispose();
                                }
                                catch (System.Exception e1)
                                {
                                    // A failed insert leaves maxID at 0 and records the database
                                    // message in errorT.
                                    errorT = " findDeviceCE error inserting Device: must be already inserted with a different company or different machine code error=" + e1.Message;
                                }
                            }
                        }// mustAdjustName
                    }
                    
                }// myConnection
            }
            catch (System.Exception e)
            {
                // Any other exception is recorded in errorT; maxID keeps whatever value it had
                // reached.
                errorT = "findDeviceCE " + e.Message;
            }
            finally
            {
                // The finally block closes and disposes the connection on every path once it has
                // been constructed, including failures inside Open.
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return maxID.ToString();
        } // findDeviceSQL
        

        // findPlayerPCSQL
        public string findPlayerPCSQL(int id, string machineCode, ref TVToolsResponseComputersEVW t, ref string errorT)
        {
            // Returns the PCName of the row whose counterID and machineCode both match, with the
            // whole row placed in the ref t. The result is an empty string when ok is not 1, no
            // row matches, the name is NULL or a database error occurs.
            string name = "";
            SqlConnection myConnection = null;

            if (ok != 1)
            {
                return name;
            }
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string mySQL = "SELECT * FROM Computers WHERE (((Computers.counterID)=@id) AND ((Computers.machineCode)=@machineCode));";
                    SqlCommand myCommand = new SqlCommand(mySQL);
                    myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
                    myCommand.Parameters.Add("@machineCode", SqlDbType.NVarChar, 255).Value = machineCode;
                    myCommand.Connection = myConnection;
                    // CommandBehavior.CloseConnection makes closing the reader also close the
                    // connection, so the finally block usually finds it closed and only disposes
                    // it.
                    SqlDataReader reader = myCommand.ExecuteReader(CommandBehavior.CloseConnection);
                    if (reader.Read())
                    {
                        // t is replaced only on a match; otherwise the caller's object is left as
                        // it was. Columns are read by position 0 to 16, so the mapping depends on
                        // the column order of Computers, and NULL columns keep the new object's
                        // defaults.
                        t = new TVToolsResponseComputersEVW();
                        if (!reader.IsDBNull(0)) t.counterID = reader.GetInt32(0);
                        if (!reader.IsDBNull(1)) { t.PCName = reader.GetString(1); name = t.PCName; }
                        if (!reader.IsDBNull(2)) t.machineCode = reader.GetString(2);
                        if (!reader.IsDBNull(3)) t.type = reader.GetInt32(3);
                        if (!reader.IsDBNull(4)) t.company_ID = reader.GetInt32(4);
                        if (!reader.IsDBNull(5)) t.Description = reader.GetString(5);
                        if (!reader.IsDBNull(6)) t.MaintenanceType = reader.GetInt32(6);
                        if (!reader.IsDBNull(7)) t.MaintenanceLogin = reader.GetString(7);
                        if (!reader.IsDBNull(8)) t.MaintenancePassword = reader.GetString(8);
                        if (!reader.IsDBNull(9)) t.MaintenanceName = reader.GetString(9);
                        if (!reader.IsDBNull(10)) t.S1 = reader.GetString(10);
                        if (!reader.IsDBNull(11)) t.S2 = reader.GetString(11);
                        if (!reader.IsDBNull(12)) t.S3 = reader.GetString(12);
                        if (!reader.IsDBNull(13)) t.S4 = reader.GetString(13);
                        if (!reader.IsDBNull(14)) t.S5 = reader.GetString(14);
                        if (!reader.IsDBNull(15)) t.S6 = reader.GetString(15);
                        if (!reader.IsDBNull(16)) t.level = reader.GetInt32(16);
                    }
                    else
                    {
                        errorT = "cannot find PlayerPC in Database for id=" + id + " machineCode=" + machineCode;
                    }
                    reader.Close(); reader.Dispose(); myCommand.Dispose();
                }
            }
            catch (System.Exception e)
            {
                // The exception text goes only to AjouteDebugSQL, while the caller receives a
                // fixed message in errorT.
                AjouteDebugSQL("getComputerSQL error=" + e.Message);
                errorT = "Database error: failed to get computer";
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return name;
        } // findPlayerPCSQL
        

        // getDevice
        public TVToolsResponseComputersEVW getDeviceSQL(int id, ref string errorT)
        {
            // Returns the row as a new object. It returns null when no row has this counterID or
            // the query fails, with the reason in errorT. Unlike the other methods here, it does
            // not check the ok field before querying.
            TVToolsResponseComputersEVW t = null;
            SqlConnection myConnection = null;
           
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string mySQL = "SELECT * FROM Computers WHERE (Computers.counterID=@id);";
                    SqlCommand myCommand = new SqlCommand(mySQL);
                    myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
                    myCommand.Connection = myConnection;
                    SqlDataReader reader = myCommand.ExecuteReader(CommandBehavior.CloseConnection);
                    if (reader.Read())
                    {
                        t = new TVToolsResponseComputersEVW();
                        // This is the same positional mapping as in findPlayerPCSQL, so both must
                        // change together if the column order of Computers changes.
                        if (!reader.IsDBNull(0)) t.counterID = reader.GetInt32(0);
                        if (!reader.IsDBNull(1)) { t.PCName = reader.GetString(1); }
                        if (!reader.IsDBNull(2)) t.machineCode = reader.GetString(2);
                        if (!reader.IsDBNull(3)) t.type = reader.GetInt32(3);
                        if (!reader.IsDBNull(4)) t.company_ID = reader.GetInt32(4);
                        if (!reader.IsDBNull(5)) t.Description = reader.GetString(5);
                        if (!reader.IsDBNull(6)) t.MaintenanceType = reader.GetInt32(6);
                        if (!reader.IsDBNull(7)) t.MaintenanceLogin = reader.GetString(7);
                        if (!reader.IsDBNull(8)) t.MaintenancePassword = reader.GetString(8);
                        if (!reader.IsDBNull(9)) t.MaintenanceName = reader.GetString(9);
                        if (!reader.IsDBNull(10)) t.S1 = reader.GetString(10);
                        if (!reader.IsDBNull(11)) t.S2 = reader.GetString(11);
                        if (!reader.IsDBNull(12)) t.S3 = reader.GetString(12);
                        if (!reader.IsDBNull(13)) t.S4 = reader.GetString(13);
                        if (!reader.IsDBNull(14)) t.S5 = reader.GetString(14);
                        if (!reader.IsDBNull(15)) t.S6 = reader.GetString(15);
                        if (!reader.IsDBNull(16)) t.level = reader.GetInt32(16);
                    }
                    else
                    {
                        errorT = "cannot find PlayerPC in Database for id=" + id.ToString();
                    }
                    reader.Close(); reader.Dispose(); myCommand.Dispose();
                }
            }
            catch (System.Exception e)
            {
                AjouteDebugSQL("getComputerByIdSQL error=" + e.Message);
                errorT = "Database error: failed to get computer by ID";
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return t;
        } // getDevice


        // updatePlayerPCSQL
        public string updatePlayerPCSQL(int id, string machineCode, string nameComplet, int myCompanyID, ref string errorT)
        {
            string name = "";
            SqlConnection myConnection = null;
            string s2;

            // Without ok equal to 1, nothing is updated and an empty string is returned.
            if (ok != 1) return name;
            // The stored name is nameComplet up to the first '¤'. For example, "Hall¤x" becomes
            // "Hall", while a name without the marker is stored whole. A null nameComplet throws
            // here, outside the try block.
            int lp2 = nameComplet.IndexOf('¤');
            if (lp2 != -1)
            {
                s2 = nameComplet.Substring(0, lp2);
            }
            else s2 = nameComplet;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // The name and the company are written by two separate commands with no
                    // transaction, so a failure in the second leaves the new name in place with
                    // the old company. An id that matches no row updates nothing and raises no
                    // error, since the affected-row count is ignored.
                    string mySQL = "UPDATE Computers SET PCName=@name WHERE ((Computers.counterID)=@id);";
                    SqlCommand myCommand = new SqlCommand(mySQL);
                    myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = s2;
                    myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                    mySQL = "UPDATE Computers SET company_ID=@company_ID WHERE ((Computers.counterID)=@id);";
                    myCommand = new SqlCommand(mySQL);
                    myCommand.Parameters.Add("@company_ID", SqlDbType.NVarChar, 255).Value = myCompanyID;
                    myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (System.Exception e)
            {
                AjouteDebugSQL("updatePlayerPCSQL error=" + e.Message);
                errorT = "Database error: failed to update player PC";
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return name;
        }// updatePlayerPCSQL


        // getCompaniesListEVWSQL
        public TVToolsResponseGetCompaniesEVW getCompaniesListEVWSQL(int companyID, ref string errorT)
        {
            // tGet is returned on every path. Failures are signalled through tGet.error, and this
            // method never writes errorT.
            SqlConnection myConnection = null;           
            TVToolsResponseGetCompaniesEVW tGet = new TVToolsResponseGetCompaniesEVW();
            List<int> id = new List<int>();
            List<int> master = new List<int>();
            List<string> name = new List<string>();

            if (ok != 1)
            {
                tGet.error = "error";
                return tGet;
            }

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // All companies are loaded in name order into three parallel lists, so index i
                    // in id, master and name describes the same company.
                    string mySQL = "SELECT * FROM Companies ORDER BY Companies.Name;";
                    SqlCommand myCommand = new SqlCommand(mySQL);
                    myCommand.Connection = myConnection;
                    SqlDataReader reader = myCommand.ExecuteReader(CommandBehavior.CloseConnection);
                    while (reader.Read())
                    {
                        // GetInt32 throws on a NULL companyID or master_companyID, which ends the
                        // method through the catch with the message in tGet.error.
                        id.Add(reader.GetInt32(reader.GetOrdinal("companyID")));
                        master.Add(reader.GetInt32(reader.GetOrdinal("master_companyID")));
                        name.Add(reader["Name"].ToString());
                    }
                    reader.Close(); reader.Dispose(); myCommand.Dispose();

                    int i = 0;
                    for (i = 0; i < id.Count; i++)
                    {
                        // A company whose master_companyID is 0 receives the full lists, assigned
                        // by reference rather than copied. Any other company gets the lists that
                        // getCompaniesList1 fills from its index i and the full lists.
                        if (id[i] == companyID)
                        {
                            // We are the master, send all
                            if (master[i] == 0)
                            {
                                tGet.id = id; tGet.master = master; tGet.name = name;
                                break;
                            }

                            // We are a sub-account
                            else
                            {
                                getCompaniesList1(ref tGet.id, ref tGet.master, ref tGet.name, i, id, master, name);
                                break;
                            }
                        }
                    }
                    // i reaches id.Count only when the loop finishes without a break, meaning no
                    // company has companyID. Example: with ids 3 and 7, companyID 7 breaks at i =
                    // 1, while companyID 9 ends with i = 2 and sets the error.
                    if (i >= id.Count)
                    {
                        tGet.error = "cannot find master company";
                    }
                }
            }
            catch (System.Exception e)
            {
                // The exception message is placed directly in tGet.error, so the caller sees the
                // database text here rather than a fixed message.
                tGet.error = e.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }

            return tGet;
        } // getCompaniesListEVWSQL        
    }
#endregion
}
