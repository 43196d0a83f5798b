/*
 * Provides SQL Server access for the computers, companies and customers tables: a string-command
 * dispatcher that parses "code!payload" messages and runs inserts, updates, deletes and lookups,
 * plus typed methods that read Computers rows into objects, build a "!"-delimited list of
 * computers, and update single columns or whole Computers rows. Every method opens its own
 * SqlConnection from myConnectionString and closes and disposes it in a finally block. Each method
 * returns early without touching the database unless the ok field equals 1. Failures are reported
 * through the ref errorT parameter rather than thrown: the dispatcher copies the exception
 * message, while the other methods pass the message to AjouteDebugSQL and set a fixed text. The
 * two object-reading methods read Computers columns 0 to 16 by position, so they depend on that
 * table's column order.
 */
using System;
using System.Collections.Generic;
using Chilkat;
using System.Data.SqlClient;
using System.Data;
using System.Text;
using QuaviZo.sources;

namespace everyWhereDatabase
{
    public partial class TVToolsEveryWhereDatabase
    {

        // ============================================================
        // string sendCommandDatabaseSQL(string mes, ref string errorT)
        // ============================================================    
        public string sendCommandDatabaseSQL(string mes, ref string errorT)
        {
            // ==========  COMMUNICATION VIA SQL WITH SERVER ========// 
            string toReturn = "";
            // toReturn is the only result. It stays empty when the message has no valid code, when
            // the code is not 1 to 8, or when a case throws before setting it; in the last case
            // errorT holds the exception message. get is reused as a scratch slice for each field
            // cut off the front of mes.
            string get = "";
            int Code = 0;
            SqlConnection myConnection = null;

            // When ok is not 1 the method returns the empty string before creating a connection,
            // and errorT is left untouched.
            if (ok != 1) return toReturn;

            try
            {
                // A fresh connection is made per call; the finally block closes it if still open
                // and disposes it on every path, including when a case returns early via break.
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // The message must begin with a code followed by '!'. For example "3!42" gives
                    // code 3 and payload "42". A missing '!' (index -1) or a leading '!' (index 0)
                    // skips the switch, and the result stays empty with no error text.
                    int index = mes.IndexOf('!');
                    if (index != -1 && index != 0)
                    {
                        get = mes.Substring(0, index);
                        mes = mes.Substring(index + 1);
                        // The code comes from myIntParse, and only the values 1 to 8 match a case;
                        // any other value runs nothing and returns the empty string.
                        Code = myIntParse(get);

                        switch (Code)
                        {
                            case 1: // New Company
                                // Each case has its own try/catch, so a failure inside it sets
                                // errorT and leaves the switch. The outer catch only handles
                                // failures in opening the connection or splitting off the code.
                                try
                                {
                                    // Parse: 1!master_id!name!password

                                    // Extract master_id
                                    index = mes.IndexOf('!');
                                    // Substring throws when the payload lacks a second '!'
                                    // (IndexOf returns -1), and the case's catch turns that into
                                    // errorT. For example "5!Acme!pw" gives master_id 5, name
                                    // "Acme" and password "pw".
                                    get = mes.Substring(0, index);
                                    mes = mes.Substring(index + 1);
                                    int master_id = myIntParse(get);

                                    // Extract name
                                    index = mes.IndexOf('!');
                                    string name = mes.Substring(0, index);
                                    // Everything after the second '!' becomes the password, so the
                                    // password may itself contain '!' characters.
                                    string password = mes.Substring(index + 1);

                                    // Validate master company ID
                                    if (master_id <= 0)
                                    {
                                        errorT = "Invalid master company ID: must be greater than 0";
                                        toReturn = "error:invalid_master_id";
                                        // This break leaves the switch before any database work.
                                        // Unlike a thrown error, it sets a tagged error text in
                                        // toReturn as well as errorT.
                                        break;
                                    }

                                    // Check if master company exists
                                    string checkMasterQuery = "SELECT COUNT(*) FROM Companies WHERE companyID = @master_id AND companyID > 0;";
                                    SqlCommand checkMasterCmd = new SqlCommand(checkMasterQuery);
                                    checkMasterCmd.Connection = myConnection;
                                    checkMasterCmd.Parameters.Add("@master_id", SqlDbType.Int).Value = master_id;
                                    // COUNT(*) comes back as a boxed int, so a direct cast works.
                                    // A zero count means no company row has this id, so the new
                                    // company would have no master.
                                    int masterExists = (int)checkMasterCmd.ExecuteScalar();
                                    checkMasterCmd.Dispose();

                                    if (masterExists == 0)
                                    {
                                        // Both outputs are set so the caller can tell a missing
                                        // master apart from an empty result.
                                        errorT = "Master company not found: " + master_id;
                                        toReturn = "error:master_not_found";
                                        break;
                                    }

                                    // Create new company with master ID
                                    string myQuery = "INSERT INTO Companies([Name], [password],[master_companyID]) VALUES (@Name, @password, @master_companyID);";
                                    SqlCommand myCommand = new SqlCommand(myQuery);
                                    myCommand.Connection = myConnection;
                                    myCommand.Parameters.Add("@Name", SqlDbType.NVarChar, 255).Value = name ?? "";
                                    myCommand.Parameters.Add("@password", SqlDbType.NVarChar, 255).Value = password ?? "";
                                    myCommand.Parameters.Add("@master_companyID", SqlDbType.Int).Value = master_id;
                                    myCommand.Connection = myConnection;
                                    myCommand.ExecuteNonQuery();
                                    // The same command object is reused with new text after the
                                    // insert. @@Identity reads the last identity value generated
                                    // on this connection's session, which is returned as
                                    // "ok:<id>", for example "ok:17".
                                    myQuery = "Select @@Identity";
                                    myCommand.CommandText = myQuery;
                                    // Convert.ToInt32 is needed because @@Identity is returned as
                                    // a numeric value (a decimal in .NET), which a direct (int)
                                    // cast from object would reject.
                                    int id = Convert.ToInt32(myCommand.ExecuteScalar());
                                    myCommand.Dispose();
                                    toReturn = "ok:" + id.ToString();
                                }
                                catch (System.Exception exc)
                                {
                                    errorT = exc.Message;
                                }
                                break;
                            case 2: // Modify company
                                try
                                {
                                    // Extract id
                                    index = mes.IndexOf('!');
                                    // The payload is "id!name!password"; for example "12!Acme!pw"
                                    // sets company 12's name to "Acme" and its password to "pw".
                                    // The affected row count is not checked, so an id matching no
                                    // company still produces the "ok" text.
                                    get = mes.Substring(0, index);
                                    mes = mes.Substring(index + 1);
                                    int id = myIntParse(get);

                                    // Extract name
                                    index = mes.IndexOf('!');
                                    string name = mes.Substring(0, index);
                                    string password = mes.Substring(index + 1);

                                    string myQuery = "UPDATE Companies SET Companies.[Name]=@Name, Companies.[password]=@password WHERE ((Companies.companyID)=@id);";
                                    // toReturn holds the query text until the update succeeds. If
                                    // ExecuteNonQuery throws, the caller gets this text back
                                    // together with errorT.
                                    toReturn = myQuery;
                                    SqlCommand myCommand = new SqlCommand(myQuery);
                                    myCommand.Connection = myConnection;
                                    myCommand.Parameters.Add("@Name", SqlDbType.NVarChar, 255).Value = name;
                                    myCommand.Parameters.Add("@password", SqlDbType.NVarChar, 255).Value = password;
                                    myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
                                    myCommand.ExecuteNonQuery();
                                    myCommand.Dispose();
                                    // On success the reply begins with "ok" and echoes the query
                                    // and the values written.
                                    toReturn = "ok myQuery:" + myQuery + " name:" + name + " password:" + password;
                                }
                                catch (System.Exception exc)
                                {
                                    errorT = exc.Message;
                                }
                                break;
                            case 3: // Delete company
                                try
                                {
                                    // The whole payload is the company id; for example "3!12"
                                    // deletes company 12. The reply is "ok" even when no row
                                    // matched.
                                    int id = myIntParse(mes);
                                    string myQuery = "DELETE FROM Companies WHERE ((Companies.companyID)=@id);";
                                    SqlCommand myCommand = new SqlCommand(myQuery);
                                    myCommand.Connection = myConnection;
                                    myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
                                    myCommand.ExecuteNonQuery();
                                    myCommand.Dispose();
                                    toReturn = "ok";
                                }
                                catch (System.Exception exc)
                                {
                                    errorT = exc.Message;
                                }
                                break;
                            case 4: // delete computer(s)
                                try
                                {
                                    // The payload is one counterID or a comma-separated list, for
                                    // example "4!7,8,9". With a comma, each pass cuts off one id:
                                    // "7,8,9" gives 7 with "8,9" left, then 8 with "9" left, then
                                    // 9 with mes set to null, which ends the loop. A trailing
                                    // comma, as in "7,8,", stops after 8 because mes becomes "".
                                    index = mes.IndexOf(',');
                                    if (index != -1)
                                    {
                                        do
                                        {
                                            index = mes.IndexOf(',');
                                            // With no further comma the remainder is the last id,
                                            // and mes becomes null so the while condition fails.
                                            if (index == -1)
                                            {
                                                get = mes;
                                                mes = null;
                                            }
                                            else
                                            {
                                                get = mes.Substring(0, index);
                                                mes = mes.Substring(index + 1);
                                            }

                                            // Each id runs its own DELETE on the shared open
                                            // connection. If one fails midway, earlier deletes
                                            // stay done, the catch sets errorT, and toReturn stays
                                            // empty.
                                            int id = myIntParse(get);
                                            string myQuery = "DELETE FROM Computers WHERE ((Computers.counterID)=@id);";
                                            SqlCommand myCommand = new SqlCommand(myQuery);
                                            myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
                                            myCommand.Connection = myConnection;
                                            myCommand.ExecuteNonQuery();
                                            myCommand.Dispose();

                                        } while (mes != null && mes != "");

                                    }
                                    else
                                    {
                                        // Without a comma the whole payload is a single id,
                                        // deleted with the same statement.
                                        int id = myIntParse(mes);
                                        string myQuery = "DELETE FROM Computers WHERE ((Computers.counterID)=@id);";
                                        SqlCommand myCommand = new SqlCommand(myQuery);
                                        myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
                                        myCommand.Connection = myConnection;
                                        myCommand.ExecuteNonQuery();
                                        myCommand.Dispose();
                                    }
                                    toReturn = "ok";
                                }
                                catch (System.Exception exc)
                                {
                                    errorT = exc.Message;
                                }
                                break;
                            case 5: //verif communication client via SQL
                                try
                                {
                                    // The payload is a company id. The reply is always prefixed
                                    // "com:5!", followed either by that company's password column
                                    // or by an error text containing the query.
                                    int id = myIntParse(mes);
                                    string myQuery = "SELECT * FROM Companies WHERE (Companies.companyID)=@id;";
                                    SqlCommand myCommand = new SqlCommand(myQuery);
                                    myCommand.Connection = myConnection;
                                    myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
                                    // CommandBehavior.CloseConnection makes closing the reader
                                    // also close the connection. The finally block then finds the
                                    // connection not open and only disposes it.
                                    SqlDataReader dr = myCommand.ExecuteReader(CommandBehavior.CloseConnection);
                                    if (dr.Read())
                                    { // found id in database
                                        // The password column is looked up by name, and only the
                                        // first returned row is read.
                                        toReturn = "com:5!" + dr["password"].ToString();
                                    }
                                    else
                                    {
                                        toReturn = "com:5!error:id not found in database (" + myQuery + ")";
                                    }
                                    dr.Close();
                                    dr.Dispose();
                                    myCommand.Dispose();

                                }
                                catch (System.Exception exc)
                                {
                                    errorT = exc.Message;
                                }
                                break;
                            case 6: //clear computers not linked to company or master company
                                try
                                {
                                    // This deletes every computer whose company_ID is 0, and the
                                    // payload is ignored. The message still needs the '!' after
                                    // the code, as in "6!", because "6" alone fails the code
                                    // check.
                                    string myQuery = "DELETE FROM Computers WHERE ((Computers.company_ID)=@company_ID);";
                                    SqlCommand myCommand = new SqlCommand(myQuery);
                                    myCommand.Connection = myConnection;
                                    myCommand.Parameters.Add("@company_ID", SqlDbType.Int).Value = 0;
                                    myCommand.ExecuteNonQuery();
                                    myCommand.Dispose();
                                    toReturn = "ok";
                                }
                                catch (System.Exception exc)
                                {
                                    errorT = exc.Message;
                                }
                                break;
                            case 7: // delete customer(s)
                                try
                                {
                                    // This uses the same comma-list parsing as case 4, for example
                                    // "7!3,4" deletes customers 3 and 4. The key is the
                                    // Customers.compteur column.
                                    index = mes.IndexOf(',');
                                    if (index != -1)
                                    {
                                        do
                                        {
                                            index = mes.IndexOf(',');
                                            if (index == -1)
                                            {
                                                get = mes;
                                                mes = null;
                                            }
                                            else
                                            {
                                                get = mes.Substring(0, index);
                                                mes = mes.Substring(index + 1);
                                            }

                                            int id = myIntParse(get);
                                            string myQuery = "DELETE FROM Customers WHERE ((Customers.compteur)=@id);";
                                            SqlCommand myCommand = new SqlCommand(myQuery);
                                            myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
                                            myCommand.Connection = myConnection;
                                            myCommand.ExecuteNonQuery();
                                            myCommand.Dispose();

                                        } while (mes != null && mes != "");

                                    }
                                    else
                                    {
                                        int id = myIntParse(mes);
                                        string myQuery = "DELETE FROM Customers WHERE ((Customers.compteur)=@id);";
                                        SqlCommand myCommand = new SqlCommand(myQuery);
                                        myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
                                        myCommand.Connection = myConnection;
                                        myCommand.ExecuteNonQuery();
                                        myCommand.Dispose();
                                    }
                                    toReturn = "ok";
                                }
                                catch (System.Exception exc)
                                {
                                    errorT = exc.Message;
                                }
                                break;
                            case 8: //verif PCname exist in SQL
                                try
                                {
                                    // The whole payload after the code is matched against PCName.
                                    // The reply is "com:8!found" or "com:8!not found". As in case
                                    // 5, closing the reader also closes the connection.
                                    string myQuery = "SELECT * FROM Computers WHERE (Computers.PCName)=@PCName;";
                                    SqlCommand myCommand = new SqlCommand(myQuery);
                                    myCommand.Connection = myConnection;
                                    myCommand.Parameters.Add("@PCName", SqlDbType.NVarChar, 255).Value = mes;
                                    SqlDataReader dr = myCommand.ExecuteReader(CommandBehavior.CloseConnection);
                                    if (dr.Read())
                                    { // found PCName in database
                                        toReturn = "com:8!found";
                                    }
                                    else
                                    {
                                        toReturn = "com:8!not found";
                                    }
                                    dr.Close();
                                    dr.Dispose();
                                    myCommand.Dispose();

                                }
                                catch (System.Exception exc)
                                {
                                    errorT = exc.Message;
                                }
                                break;
                        }
                    }
                }

            }
            catch (System.Exception exc)
            {
                // This catch handles failures outside the cases, such as a failed Open or a null
                // mes reaching IndexOf. errorT gets the raw exception message.
                errorT = exc.Message;
            }
            finally
            {
                // myConnection can still be null here if the SqlConnection constructor threw, for
                // example on a malformed connection string.
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }

            }
            return toReturn;
        }


        public List<TVToolsResponseComputersEVW> getPlayerPCList1SQL(int[] companyIDs, ref string errorT)
        {
            // The method returns a list, never null. The list is empty when ok is not 1, and on a
            // failure it keeps the rows already read before the error.
            List<TVToolsResponseComputersEVW> response = new List<TVToolsResponseComputersEVW>();
            SqlConnection myConnection = null;

            if (ok != 1) return response;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // reconstruit la list de PC avec les infos pour chaque company
                    foreach (int id in companyIDs)
                    {
                        string myQuery = "SELECT * FROM Computers WHERE (Computers.company_ID=@CompanyID) ORDER BY Computers.PCName;";
                        SqlCommand myCommand = new SqlCommand(myQuery);
                        myCommand.Connection = myConnection;
                        myCommand.Parameters.Add("@CompanyID", SqlDbType.Int).Value = id;
                        // The connection stays open across iterations, so each reader is closed
                        // before the next ExecuteReader on the same connection. Without that, the
                        // next command would fail while a reader is still open.
                        SqlDataReader dr = myCommand.ExecuteReader();
                        while (dr.Read())
                        {
                            TVToolsResponseComputersEVW computerInfos = new TVToolsResponseComputersEVW();
                            // Columns are read by position in this order: counterID, PCName,
                            // machineCode, type, company_ID, Description, MaintenanceType,
                            // MaintenanceLogin, MaintenancePassword, MaintenanceName, S1 to S6,
                            // and level. A NULL column leaves the property at its default, and a
                            // column of another type makes the typed getter throw, which ends the
                            // whole read.
                            if (!dr.IsDBNull(0)) computerInfos.counterID = dr.GetInt32(0);
                            if (!dr.IsDBNull(1)) computerInfos.PCName = dr.GetString(1);
                            if (!dr.IsDBNull(2)) computerInfos.machineCode = dr.GetString(2);
                            if (!dr.IsDBNull(3)) computerInfos.type = dr.GetInt32(3);
                            if (!dr.IsDBNull(4)) computerInfos.company_ID = dr.GetInt32(4);
                            if (!dr.IsDBNull(5)) computerInfos.Description = dr.GetString(5);
                            if (!dr.IsDBNull(6)) computerInfos.MaintenanceType = dr.GetInt32(6);
                            if (!dr.IsDBNull(7)) computerInfos.MaintenanceLogin = dr.GetString(7);
                            if (!dr.IsDBNull(8)) computerInfos.MaintenancePassword = dr.GetString(8);
                            if (!dr.IsDBNull(9)) computerInfos.MaintenanceName = dr.GetString(9);
                            if (!dr.IsDBNull(10)) computerInfos.S1 = dr.GetString(10);
                            if (!dr.IsDBNull(11)) computerInfos.S2 = dr.GetString(11);
                            if (!dr.IsDBNull(12)) computerInfos.S3 = dr.GetString(12);
                            if (!dr.IsDBNull(13)) computerInfos.S4 = dr.GetString(13);
                            if (!dr.IsDBNull(14)) computerInfos.S5 = dr.GetString(14);
                            if (!dr.IsDBNull(15)) computerInfos.S6 = dr.GetString(15);
                            if (!dr.IsDBNull(16)) computerInfos.level = dr.GetInt32(16);

                            response.Add(computerInfos);
                        }
                        dr.Close();
                        dr.Dispose();

                        myCommand.Dispose();
                    }

                }

            }
            catch (System.Exception exc)
            {
                // The raw exception message goes only to AjouteDebugSQL; the caller receives the
                // fixed text in errorT.
                AjouteDebugSQL("getPlayerPCList1SQL  errorT=" + exc.Message);
                errorT = "Database error: failed to get player PC list";
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }

            }
            return response;
        }


        public TVToolsResponseComputersEVW getPlayerPCSQL(int ID, ref string errorT)
        {
            // The method returns null when ok is not 1, when no row has this counterID, or when
            // the query throws before a row is read.
            TVToolsResponseComputersEVW response = null;
            SqlConnection myConnection = null;

            if (ok != 1) return response;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string myQuery = "SELECT * FROM Computers WHERE (Computers.counterID=@ID);";
                    SqlCommand myCommand = new SqlCommand(myQuery);
                    myCommand.Parameters.Add("@ID", SqlDbType.Int).Value = ID;
                    myCommand.Connection = myConnection;
                    SqlDataReader dr = myCommand.ExecuteReader();
                    // A new object is created for each row read, so if several rows share the
                    // counterID only the last one is returned. The column mapping is the same
                    // positional one used by getPlayerPCList1SQL.
                    while (dr.Read())
                    {
                        response = new TVToolsResponseComputersEVW();
                        if (!dr.IsDBNull(0)) response.counterID = dr.GetInt32(0);
                        if (!dr.IsDBNull(1)) response.PCName = dr.GetString(1);
                        if (!dr.IsDBNull(2)) response.machineCode = dr.GetString(2);
                        if (!dr.IsDBNull(3)) response.type = dr.GetInt32(3);
                        if (!dr.IsDBNull(4)) response.company_ID = dr.GetInt32(4);
                        if (!dr.IsDBNull(5)) response.Description = dr.GetString(5);
                        if (!dr.IsDBNull(6)) response.MaintenanceType = dr.GetInt32(6);
                        if (!dr.IsDBNull(7)) response.MaintenanceLogin = dr.GetString(7);
                        if (!dr.IsDBNull(8)) response.MaintenancePassword = dr.GetString(8);
                        if (!dr.IsDBNull(9)) response.MaintenanceName = dr.GetString(9);
                        if (!dr.IsDBNull(10)) response.S1 = dr.GetString(10);
                        if (!dr.IsDBNull(11)) response.S2 = dr.GetString(11);
                        if (!dr.IsDBNull(12)) response.S3 = dr.GetString(12);
                        if (!dr.IsDBNull(13)) response.S4 = dr.GetString(13);
                        if (!dr.IsDBNull(14)) response.S5 = dr.GetString(14);
                        if (!dr.IsDBNull(15)) response.S6 = dr.GetString(15);
                        if (!dr.IsDBNull(16)) response.level = dr.GetInt32(16);
                    }
                    dr.Close();
                    dr.Dispose();

                    myCommand.Dispose();

                }

            }
            catch (System.Exception exc)
            {
                // As in the list method, the detailed message is logged and the caller gets a
                // fixed error text.
                AjouteDebugSQL("getPlayerPCSQL error=" + exc.Message);
                errorT = "Database error: failed to get player PC";
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }

            }
            return response;
        }

        public void metAJourDateDerniereActiviteSQL(int idComputer, bool stop, ref string errorT)
        {
            SqlConnection myConnection = null;

            if (ok != 1) return;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // This overwrites column S3 of the computer row with the current local time.
                    // saveComputerSQL also writes S3, so whichever call runs last wins. The method
                    // returns nothing, so a failure is visible only through errorT.
                    string myQuery = "UPDATE Computers SET [S3]=@S3 WHERE (([counterID])=@idComputer);";
                    SqlCommand myCommand = new SqlCommand(myQuery);
                    myCommand.Parameters.Add("@idComputer", SqlDbType.Int).Value = idComputer;
               
                    DateTime myDateTime = DateTime.Now;
                    System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo("fr-FR");

                    // The format is day-month-year followed by 24-hour hours and minutes. A fixed
                    // culture keeps the separators the same whatever the server's culture. When
                    // stop is true, ", Stop" is appended to the text.
                    string mydate = myDateTime.ToString("dd-MM-yyyy HH:mm", culture);
                    
                    if (stop) mydate = mydate + ", " + "Stop";

                    myCommand.Parameters.Add("@S3", SqlDbType.NVarChar, 4000).Value = mydate;
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                }

            }
            catch (System.Exception exc)
            {
                AjouteDebugSQL("metAJourDateDerniereActiviteSQL error=" + exc.Message);
                errorT = "Database error: failed to update last activity date";
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }

            }
            return;
        }


        public bool saveComputerScheduleLevelSQL(int idComputer, int idLevel, string leveName, ref string errorT)
        {
            SqlConnection myConnection = null;
            // The local bool ok shadows the class field, so the guard below must use this.ok. The
            // return value is true only if the UPDATE ran without an exception.
            bool ok = false;

            if (this.ok != 1) return ok;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string myQuery = "UPDATE Computers SET [Level]=@idLevel,[S1]=@S1 WHERE (([counterID])=@idComputer);";
                    SqlCommand myCommand = new SqlCommand(myQuery);
                    // idLevel goes through an NVarChar parameter, and SQL Server converts it to
                    // the Level column's type.
                    myCommand.Parameters.Add("@idLevel", SqlDbType.NVarChar, 255).Value = idLevel;
                    myCommand.Parameters.Add("@idComputer", SqlDbType.Int).Value = idComputer;

                    // A null or empty name is stored as an empty string, never as NULL; otherwise
                    // the name is stored as given.
                    if (leveName == null || leveName == "") myCommand.Parameters.Add("@S1", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        myCommand.Parameters.Add("@S1", SqlDbType.NVarChar, 4000).Value = leveName;
                    }

                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                    // true means the statement executed; it does not mean a row with this
                    // counterID existed.
                    ok = true;
                }

            }
            catch (System.Exception exc)
            {
                AjouteDebugSQL("saveComputerScheduleLevelSQL error=" + exc.Message);
                errorT = "Database error: failed to save computer schedule level";
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }

            }
            return ok;
        }

        public bool saveComputerNameSQL(int idComputer, string PCName, ref string errorT)
        {
            SqlConnection myConnection = null;
            bool ok = false;

            if (this.ok != 1) return ok;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // Only PCName changes; the rest of the row is left as it was. As with the
                    // other updates, a counterID that matches no row still returns true.
                    string myQuery = "UPDATE Computers SET [PCName]=@PCName WHERE (([counterID])=@idComputer);";
                    SqlCommand myCommand = new SqlCommand(myQuery);
                    myCommand.Parameters.Add("@PCName", SqlDbType.NVarChar, 255).Value = PCName;
                    myCommand.Parameters.Add("@idComputer", SqlDbType.Int).Value = idComputer;
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                    ok = true;

                }

            }
            catch (System.Exception exc)
            {
                AjouteDebugSQL("saveComputerNameSQL error=" + exc.Message);
                errorT = "Database error: failed to save computer name";
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }

            }
            return ok;
        }

        public bool saveComputerSQL(TVToolsResponseComputersEVW computer, ref string errorT)
        {
            SqlConnection myConnection = null;
            bool ok = false;

            if (this.ok != 1) return ok;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // Every editable column except PCName, machineCode, type, company_ID and
                    // Description is overwritten for the row with this counterID. This includes S1
                    // (also written by saveComputerScheduleLevelSQL) and S3 (also written by
                    // metAJourDateDerniereActiviteSQL), so stale values in the object replace
                    // newer ones.
                    string myQuery = "UPDATE Computers SET [MaintenanceType]=@MaintenanceType,[Level]=@Level,[MaintenanceLogin]=@MaintenanceLogin,[MaintenancePassword]=@MaintenancePassword,[MaintenanceName]=@MaintenanceName,[S1]=@S1,[S2]=@S2,[S3]=@S3,[S4]=@S4,[S5]=@S5,[S6]=@S6 WHERE (([counterID])=@counterID);";
                    SqlCommand myCommand = new SqlCommand(myQuery);

                    // A null computer throws here, and the catch turns that into the fixed error
                    // text with a false result. MaintenanceType and level are numbers sent through
                    // NVarChar parameters, converted on the server side.
                    myCommand.Parameters.Add("@MaintenanceType", SqlDbType.NVarChar, 255).Value = computer.MaintenanceType;
                    myCommand.Parameters.Add("@Level", SqlDbType.NVarChar, 255).Value = computer.level;
                    myCommand.Parameters.Add("@counterID", SqlDbType.Int).Value = computer.counterID;

                    // Each string field below follows the same rule: null or empty is stored as an
                    // empty string, and anything else is sent as it is.
                    if (computer.MaintenanceLogin == null || computer.MaintenanceLogin == "") myCommand.Parameters.Add("@MaintenanceLogin", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        myCommand.Parameters.Add("@MaintenanceLogin", SqlDbType.NVarChar, 4000).Value = computer.MaintenanceLogin;
                    }

                    if (computer.MaintenancePassword == null || computer.MaintenancePassword == "") myCommand.Parameters.Add("@MaintenancePassword", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        myCommand.Parameters.Add("@MaintenancePassword", SqlDbType.NVarChar, 4000).Value = computer.MaintenancePassword;
                    }

                    if (computer.MaintenanceName == null || computer.MaintenanceName == "") myCommand.Parameters.Add("@MaintenanceName", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        myCommand.Parameters.Add("@MaintenanceName", SqlDbType.NVarChar, 4000).Value = computer.MaintenanceName;
                    }

                    if (computer.S1 == null || computer.S1 == "") myCommand.Parameters.Add("@S1", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        myCommand.Parameters.Add("@S1", SqlDbType.NVarChar, 4000).Value = computer.S1;
                    }

                    if (computer.S2 == null || computer.S2 == "") myCommand.Parameters.Add("@S2", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        myCommand.Parameters.Add("@S2", SqlDbType.NVarChar, 4000).Value = computer.S2;
                    }

                    if (computer.S3 == null || computer.S3 == "") myCommand.Parameters.Add("@S3", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        myCommand.Parameters.Add("@S3", SqlDbType.NVarChar, 4000).Value = computer.S3;
                    }

                    if (computer.S4 == null || computer.S4 == "") myCommand.Parameters.Add("@S4", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        myCommand.Parameters.Add("@S4", SqlDbType.NVarChar, 4000).Value = computer.S4;
                    }

                    if (computer.S5 == null || computer.S5 == "") myCommand.Parameters.Add("@S5", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        myCommand.Parameters.Add("@S5", SqlDbType.NVarChar, 4000).Value = computer.S5;
                    }

                    if (computer.S6 == null || computer.S6 == "") myCommand.Parameters.Add("@S6", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        myCommand.Parameters.Add("@S6", SqlDbType.NVarChar, 4000).Value = computer.S6;
                    }

                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                    // true only after ExecuteNonQuery returned. Any exception, including a
                    // conversion failure on the numeric fields, leaves the result false.
                    ok = true;

                }

            }
            catch (System.Exception exc)
            {
                AjouteDebugSQL("saveComputerSQL error=" + exc.Message);
                errorT = "Database error: failed to save computer";
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }

            }
            return ok;
        }

        public string getPlayerPCListSQL(int[] companyIDs, ref string errorT)
        {
            string myls = "";
            SqlConnection myConnection = null;

            if (ok != 1) return myls;

            // When bufVX[8] is 0 it is set to 60 and kept in the field, and its value always
            // starts the result string, for example "60".
            if (bufVX[8] == 0) bufVX[8] = 60;
            myls = bufVX[8].ToString();

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // reconstruit la list de PC avec les infos pour chaque company
                    foreach (int id in companyIDs)
                    {
                        // This runs the same per-company query and ordering as
                        // getPlayerPCList1SQL, but appends text fields instead of building
                        // objects.
                        string myQuery = "SELECT * FROM Computers WHERE (Computers.company_ID=@CompanyID) ORDER BY Computers.PCName;";
                        SqlCommand myCommand = new SqlCommand(myQuery);
                        myCommand.Connection = myConnection;
                        myCommand.Parameters.Add("@CompanyID", SqlDbType.Int).Value = id;
                        SqlDataReader dr = myCommand.ExecuteReader();
                        while (dr.Read())
                        {

                            // type is read by column name, not by position. A NULL type makes
                            // GetInt32 throw, which abandons the rest of the list through the
                            // catch. Rows whose type is 1 are left out.
                            int type = dr.GetInt32(dr.GetOrdinal("type"));
                            if (type != 1)
                            {
                                if (dr["PCName"] != null && dr["counterID"] != null)
                                {
                                    // Each kept row appends three fields,
                                    // "!PCName!counterID!companyID". For example, company 3 with
                                    // PCs Lobby (7) and Desk (9) gives "60!Desk!9!3!Lobby!7!3".
                                    myls = myls + "!" + dr["PCName"].ToString();
                                    myls = myls + "!" + dr["counterID"].ToString();
                                    myls = myls + "!" + id;
                                }
                            }
                        }
                        dr.Close();
                        dr.Dispose();

                        myCommand.Dispose();
                    }

                }

            }
            catch (System.Exception exc)
            {
                // On failure the string built so far, which starts with the bufVX[8] prefix, is
                // still returned alongside the fixed errorT text.
                AjouteDebugSQL("getPlayerPCListSQL error=" + exc.Message);
                errorT = "Database error: failed to get player PC list";
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }

            }
            // Callers split the result on '!'. The first field is the prefix, and each following
            // group of three fields describes one computer.
            return myls;
        }




    }
}
