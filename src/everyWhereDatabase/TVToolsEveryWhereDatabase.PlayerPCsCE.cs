/*
 * Reads and writes the Companies, Computers and Customers tables of a SQL Server Compact database
 * for the partial class TVToolsEveryWhereDatabase. Each public method opens its own
 * SqlCeConnection from myConnectionString, does its work, and closes and disposes it in a finally
 * block, so no connection is shared between calls. Every method returns its default result at once
 * unless the ok field equals 1. sendCommandDatabaseCE takes a '!'-separated text command and
 * dispatches on its leading number, while the other methods read Computers rows into
 * TVToolsResponseComputersEVW objects or update single Computers rows by counterID. Failures are
 * caught and their message is written to errorT instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlServerCe;
using QuaviZo.sources;

namespace everyWhereDatabase
{
    public partial class TVToolsEveryWhereDatabase
    {
        /// <summary>
        /// Parses mes as "tag!rest", where tag is the number chosen in the switch below, and
        /// returns a reply string. An empty reply means the command was not recognised or failed;
        /// for example "3!42" deletes company 42 and returns "ok". errorT is only assigned when an
        /// exception is caught, so on success it keeps whatever the caller passed in.
        /// </summary>
        public string sendCommandDatabaseCE(string mes, ref string errorT)
        {
            // The reply stays "" unless one of the cases runs to its end.
            string value = "";
            string tag, data;
            int tagID;
            SqlCeConnection connection = null;

            // Returns "" without touching the database when ok is not 1.
            if (this.ok != 1) return value;
            try
            {
                connection = new SqlCeConnection(this.myConnectionString);

                if (connection != null)
                {
                    connection.Open();

                    // An index of 0 (empty tag) or -1 (no '!') skips the switch, so the method
                    // returns "" with errorT unchanged; a tag that matches no case also falls
                    // through and returns "".
                    int index = mes.IndexOf('!');
                    if (index != -1 && index != 0)
                    {
                        tag = mes.Substring(0, index);
                        mes = mes.Substring(index + 1);
                        tagID = myIntParse(tag);

                        switch (tagID)
                        {
                            case 1: // new company
                                try
                                {
                                    // Expects "masterCompanyID!name!password": the name is cut at
                                    // the next '!' and everything after it becomes the password,
                                    // so the password may itself contain '!' while the name
                                    // cannot. If the second '!' is missing, IndexOf gives -1,
                                    // Substring throws, and the catch leaves the reply as "".
                                    index = mes.IndexOf('!');
                                    tag = mes.Substring(0, index);
                                    mes = mes.Substring(index + 1);
                                    int masterCompanyID = myIntParse(tag);

                                    index = mes.IndexOf('!');
                                    string name = mes.Substring(0, index);
                                    string password = mes.Substring(index + 1);
                                    // Name and password are bound to the two ? markers in the
                                    // order they are added below, while the master company ID is
                                    // written straight into the SQL text.
                                    string myQuery = "INSERT INTO Companies([Name], [password],[master_companyID]) VALUES (?, ?,'" + masterCompanyID + "');";
                                    SqlCeCommand command = new SqlCeCommand(myQuery); ;
                                    command.Connection = connection;
                                    command.Parameters.Add("@Name", SqlDbType.NVarChar, 50).Value = name;
                                    command.Parameters.Add("@password", SqlDbType.NVarChar, 50).Value = password;
                                    command.Connection = connection;
                                    command.ExecuteNonQuery();

                                    // @@Identity is read on the same connection right after the
                                    // insert, so it gives the companyID just generated; the reply
                                    // is "ok:" followed by that number, e.g. "ok:17".
                                    myQuery = "Select @@Identity";
                                    command.CommandText = myQuery;
                                    int companyID = Convert.ToInt32(command.ExecuteScalar());
                                    command.Dispose();

                                    value = "ok:" + companyID.ToString();
                                }
                                catch (Exception ex) { errorT = ex.Message; }
                                break;
                            case 2: // change password or name
                                try
                                {
                                    // Expects "companyID!name!password", split the same way as
                                    // case 1, so again only the password may contain '!'.
                                    index = mes.IndexOf('!');
                                    tag = mes.Substring(0, index);
                                    mes = mes.Substring(index + 1);
                                    int companyID = myIntParse(tag);

                                    index = mes.IndexOf('!');
                                    string name = mes.Substring(0, index);
                                    string password = mes.Substring(index + 1);

                                    // The new name and password go through the two ? markers in
                                    // the order they are added, and the company ID is written into
                                    // the SQL text.
                                    string myQuery = "UPDATE Companies SET Companies.[Name]=?, Companies.[password]=? WHERE ((Companies.companyID)=" +companyID+ ");";
                                    value = myQuery;

                                    SqlCeCommand command = new SqlCeCommand(myQuery);
                                    command.Connection = connection;
                                    command.Parameters.AddWithValue("@Name", name);
                                    command.Parameters.AddWithValue("@password", password);
                                    command.ExecuteNonQuery();
                                    command.Dispose();

                                    // On success the reply echoes the SQL text, the new name and
                                    // the new password after "ok myQuery:", replacing the earlier
                                    // assignment of the query alone.
                                    value = "ok myQuery:" +myQuery+ " name:" +name+ " password:" +password;

                                }
                                catch (Exception ex) { errorT = ex.Message; }
                                break;
                            case 3: // delete company
                                try
                                {
                                    // The whole remainder is the companyID, e.g. "3!42" deletes
                                    // the Companies row with companyID 42; no other table is
                                    // touched here.
                                    int companyID = myIntParse(mes);

                                    string myQuery = "DELETE FROM Companies WHERE ((Companies.companyID)=" + companyID + ");";
                                    SqlCeCommand command = new SqlCeCommand(myQuery); ;
                                    command.Connection = connection;
                                    command.ExecuteNonQuery();
                                    command.Dispose();

                                    value = "ok";
                                }
                                catch (Exception ex) { errorT = ex.Message; }
                                break;
                            case 4: // deleteComputerEVW
                                try
                                {
                                    // Accepts either one counterID or a comma-separated list. With
                                    // a list, each pass takes the text before the next comma and
                                    // keeps the rest: "5,6" gives "5" with mes "6", then "6" with
                                    // mes set to null, which ends the loop. A trailing comma as in
                                    // "5," leaves mes empty after the first pass, so no empty ID
                                    // is parsed.
                                    int index1 = mes.IndexOf(',');

                                    if (index1 != -1)
                                    {
                                        while (mes != null && mes != "")
                                        {
                                            index1 = mes.IndexOf(',');
                                            if (index1 == -1)
                                            {
                                                data = mes;

                                                mes = null;
                                            }
                                            else
                                            {
                                                data = mes.Substring(0, index1);
                                                mes = mes.Substring(index1 + 1);
                                            }

                                            // Each ID gets its own DELETE on the shared
                                            // connection; if one throws, the catch stops the loop,
                                            // rows already deleted stay deleted and the reply
                                            // stays "".
                                            int computerID = myIntParse(data);

                                            string myQuery = "DELETE FROM Computers WHERE ((Computers.counterID)=" + computerID + ");";
                                            SqlCeCommand command = new SqlCeCommand(myQuery); ;
                                            command.Connection = connection;
                                            command.ExecuteNonQuery();
                                            command.Dispose();
                                        }
                                    }
                                    else
                                    {
                                        int computerID = myIntParse(mes);

                                        string myQuery = "DELETE FROM Computers WHERE ((Computers.counterID)=" + computerID + ");";
                                        SqlCeCommand command = new SqlCeCommand(myQuery); ;
                                        command.Connection = connection;
                                        command.ExecuteNonQuery();
                                        command.Dispose();
                                    }

                                    value = "ok";
                                }
                                catch (Exception ex) { errorT = ex.Message; }
                                break;
                            case 5: // getPasswordCompany
                                try
                                {

                                    // Looks up one company by companyID and replies "com:5!"
                                    // followed by its password column, or "com:5!error:..." with
                                    // the query text when no row matches.
                                    int companyID = myIntParse(mes);

                                    string myQuery = "SELECT * FROM Companies WHERE (Companies.companyID)=" + companyID + ";";
                                    SqlCeCommand command = new SqlCeCommand(myQuery); ;
                                    command.Connection = connection;

                                    // CloseConnection makes closing the reader also close the
                                    // connection, which is why the finally block checks State
                                    // before calling Close.
                                    SqlCeDataReader reader = command.ExecuteReader(CommandBehavior.CloseConnection);


                                    if (reader.Read())
                                    {
                                        string password = reader["password"].ToString();
                                        value = "com:5!" + password;
                                    }
                                    else value = "com:5!error:id not found in database (" + myQuery + ")";

                                    // The reader is closed before the finally block, so by then
                                    // the connection is already closed through CloseConnection.
                                    reader.Close();
                                    reader.Dispose();

                                }
                                catch (Exception ex) { errorT = ex.Message; }
                                break;
                            case 6: // delete allcomputerEVW
                                try
                                {
                                    // The company ID is fixed at 0, so this removes only Computers
                                    // rows whose company_ID is 0, whatever follows the '!' in mes.
                                    int companyID = 0;
                                    string myQuery = "DELETE FROM Computers WHERE ((Computers.company_ID)=" + companyID + ");";
                                    SqlCeCommand command = new SqlCeCommand(myQuery); ;
                                    command.Connection = connection;
                                    command.ExecuteNonQuery();
                                    command.Dispose();

                                    value = "ok";
                                }
                                catch (Exception ex) { errorT = ex.Message; }
                                break;
                            case 7: // delete customer
                                try
                                {
                                    // Same single-ID or comma-list parsing as case 4, applied to
                                    // Customers rows matched on compteur, with one DELETE command
                                    // per ID.
                                    int index1 = mes.IndexOf(',');
                                    if (index1 != -1)
                                    {
                                        while (mes != null && mes != "")
                                        {
                                            index1 = mes.IndexOf(',');
                                            if (index1 == -1)
                                            {
                                                data = mes;

                                                mes = null;
                                            }
                                            else
                                            {
                                                data = mes.Substring(0, index1);
                                                mes = mes.Substring(index1 + 1);
                                            }

                                            int customerID = myIntParse(data);
                                            string myQuery = "DELETE FROM Customers WHERE ((Customers.compteur)=" + customerID + ");";

                                            SqlCeCommand command = new SqlCeCommand(myQuery); ;
                                            command.Connection = connection;
                                            command.ExecuteNonQuery();
                                            command.Dispose();
                                        }
                                    }
                                    else
                                    {
                                        int customerID = myIntParse(mes);
                                        string myQuery = "DELETE FROM Customers WHERE ((Customers.compteur)=" + customerID + ");";
                                        SqlCeCommand command = new SqlCeCommand(myQuery); ;
                                        command.Connection = connection;
                                        command.ExecuteNonQuery();
                                        command.Dispose();
                                    }

                                    value = "ok";
                                }
                                catch (Exception ex) { errorT = ex.Message; }
                                break;
                            case 8: // IsComputerNameFound
                                try
                                {
                                    // The whole remainder of mes is the PC name, bound to the ?
                                    // marker and compared for equality; the reply only tells
                                    // whether at least one row matched, "com:8!found" or
                                    // "com:8!not found".
                                    string myQuery = "SELECT * FROM Computers WHERE (Computers.PCName)=?;";
                                    SqlCeCommand command = new SqlCeCommand(myQuery); ;
                                    command.Connection = connection;
                                    command.Parameters.AddWithValue("@PCName", mes);

                                    SqlCeDataReader reader = command.ExecuteReader(CommandBehavior.CloseConnection);


                                    if (reader.Read()) value = "com:8!found";
                                    else value = "com:8!not found";

                                    reader.Close();

                                }
                                catch (Exception ex) { errorT = ex.Message; }
                                break;
                        }
                    }
                }
            }
            catch (Exception ex) { errorT = ex.Message; }
            finally
            {
                // The connection is created per call and released here whatever happened,
                // including when Open itself threw.
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open) connection.Close();
                    connection.Dispose();
                }
            }

            return value;
        }
        /// <summary>
        /// Returns every Computers row for each ID in companyIDs, one query per ID, sorted by
        /// PCName within each company and appended in the order of companyIDs, so a repeated ID
        /// gives repeated rows. An empty array gives an empty list; a null array throws inside the
        /// try, sets errorT and returns the empty list. If a later query fails, rows already read
        /// are still returned.
        /// </summary>
        public List<TVToolsResponseComputersEVW> getPlayerPCList1CE(int[] companyIDs, ref string errorT)
        {
            List<TVToolsResponseComputersEVW> value = new List<TVToolsResponseComputersEVW>();
            SqlCeConnection connection = null;

            if (this.ok != 1) return value;
            try
            {
                connection = new SqlCeConnection(this.myConnectionString);
                if (connection != null)
                {
                    connection.Open();

                    foreach (int companyID in companyIDs)
                    {

                        // The company ID is written into the query text, and a new command is
                        // built for each ID while the one connection stays open across the loop.
                        string myQuery = "SELECT * FROM Computers WHERE (Computers.company_ID=" + companyID + ") ORDER BY Computers.PCName;";
                        SqlCeCommand command = new SqlCeCommand(myQuery); ;
                        command.Connection = connection;

                        SqlCeDataReader reader = command.ExecuteReader();

                        while (reader.Read())
                        {
                            TVToolsResponseComputersEVW data = new TVToolsResponseComputersEVW();
                            // Columns are read by position from SELECT *, so ordinals 0 to 16
                            // depend on the column order of the Computers table; a NULL column
                            // leaves that field at its default value.
                            if (!reader.IsDBNull(0)) data.counterID = reader.GetInt32(0);
                            if (!reader.IsDBNull(1)) data.PCName = reader.GetString(1);
                            if (!reader.IsDBNull(2)) data.machineCode = reader.GetString(2);
                            if (!reader.IsDBNull(3)) data.type = reader.GetInt32(3);
                            if (!reader.IsDBNull(4)) data.company_ID = reader.GetInt32(4);
                            if (!reader.IsDBNull(5)) data.Description = reader.GetString(5);
                            if (!reader.IsDBNull(6)) data.MaintenanceType = reader.GetInt32(6);
                            if (!reader.IsDBNull(7)) data.MaintenanceLogin = reader.GetString(7);
                            if (!reader.IsDBNull(8)) data.MaintenancePassword = reader.GetString(8);
                            if (!reader.IsDBNull(9)) data.MaintenanceName = reader.GetString(9);
                            if (!reader.IsDBNull(10)) data.S1 = reader.GetString(10);
                            if (!reader.IsDBNull(11)) data.S2 = reader.GetString(11);
                            if (!reader.IsDBNull(12)) data.S3 = reader.GetString(12);
                            if (!reader.IsDBNull(13)) data.S4 = reader.GetString(13);
                            if (!reader.IsDBNull(14)) data.S5 = reader.GetString(14);
                            if (!reader.IsDBNull(15)) data.S6 = reader.GetString(15);
                            if (!reader.IsDBNull(16)) data.level = reader.GetInt32(16);

                            value.Add(data);
                        }
                        reader.Close();
                        reader.Dispose();
                    }
                }
            }
            catch (Exception ex) { errorT = ex.Message; }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open) connection.Close();
                    connection.Dispose();
                }
            }
            return value;
        }
        /// <summary>
        /// Returns the Computers row whose counterID equals ID, or null when no row matches, when
        /// ok is not 1 or when the query fails. If several rows matched, each pass builds a new
        /// object, so the last row read wins.
        /// </summary>
        public TVToolsResponseComputersEVW getPlayerPCCE(int ID, ref string errorT)
        {
            TVToolsResponseComputersEVW value = null;
            SqlCeConnection connection = null;

            if (this.ok != 1) return value;
            try
            {
                connection = new SqlCeConnection(this.myConnectionString);

                if (connection != null)
                {
                    connection.Open();

                    string myQuery = "SELECT * FROM Computers WHERE (Computers.counterID=" + ID + ") ;";
                    SqlCeCommand command = new SqlCeCommand(myQuery); ;
                    command.Connection = connection;
                    SqlCeDataReader reader = command.ExecuteReader();

                    while (reader.Read())
                    {
                        value = new TVToolsResponseComputersEVW();
                        if (!reader.IsDBNull(0)) value.counterID = reader.GetInt32(0);
                        if (!reader.IsDBNull(1)) value.PCName = reader.GetString(1);
                        if (!reader.IsDBNull(2)) value.machineCode = reader.GetString(2);
                        if (!reader.IsDBNull(3)) value.type = reader.GetInt32(3);
                        if (!reader.IsDBNull(4)) value.company_ID = reader.GetInt32(4);
                        if (!reader.IsDBNull(5)) value.Description = reader.GetString(5);
                        if (!reader.IsDBNull(6)) value.MaintenanceType = reader.GetInt32(6);
                        if (!reader.IsDBNull(7)) value.MaintenanceLogin = reader.GetString(7);
                        if (!reader.IsDBNull(8)) value.MaintenancePassword = reader.GetString(8);
                        if (!reader.IsDBNull(9)) value.MaintenanceName = reader.GetString(9);
                        if (!reader.IsDBNull(10)) value.S1 = reader.GetString(10);
                        if (!reader.IsDBNull(11)) value.S2 = reader.GetString(11);
                        if (!reader.IsDBNull(12)) value.S3 = reader.GetString(12);
                        if (!reader.IsDBNull(13)) value.S4 = reader.GetString(13);
                        if (!reader.IsDBNull(14)) value.S5 = reader.GetString(14);
                        if (!reader.IsDBNull(15)) value.S6 = reader.GetString(15);
                        if (!reader.IsDBNull(16)) value.level = reader.GetInt32(16);
                    }

                    reader.Close();
                    reader.Dispose();
                }
            }
            catch (Exception ex) { errorT = ex.Message; }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open) connection.Close();
                    connection.Dispose();
                }
            }

            return value;
        }
        /// <summary>
        /// Stamps the S3 column of one Computers row with the current local time formatted
        /// "dd-MM-yyyy HH:mm" under the fr-FR culture, adding ", Stop" when stop is true. Nothing
        /// is returned; a failure only sets errorT.
        /// </summary>
        public void metAJourDateDerniereActiviteCE(int idComputer, bool stop, ref string errorT)
        {
            SqlCeConnection connection = null;
            if (this.ok != 1) return;
            try
            {
                connection = new SqlCeConnection(this.myConnectionString);
                if (connection != null)
                {
                    connection.Open();
                    // The timestamp is bound to the single ? marker while the row ID is written
                    // into the query text.
                    string query = "UPDATE Computers SET [S3]=?";

                    query += " WHERE (([counterID])=" + idComputer + ");";
                    SqlCeCommand command = new SqlCeCommand(query);
                    DateTime myDate = DateTime.Now;
                    System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo("fr-FR");
                    string st;
                    st = myDate.ToString("dd-MM-yyyy HH:mm", ci);
                    if (stop) st += ", Stop";

                    // The parameter size is the text length plus one, doubled: the formatted time
                    // is 16 characters, giving 34, and with ", Stop" it is 22 characters, giving
                    // 46.
                    int lg = st.Length;
                    lg++;
                    command.Parameters.Add("@S3", SqlDbType.NVarChar, lg * 2).Value = st;
                    command.Connection = connection;
                    command.ExecuteNonQuery();
                    command.Dispose();
                }
            }
            catch (Exception ex) { errorT = ex.Message; }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open) connection.Close();
                    connection.Dispose();
                }
            }

        }
        /// <summary>
        /// Writes idLevel into Level and leveName into S1 for the Computers row with counterID
        /// idComputer. Returns true once the update ran, even if no row matched; false means ok was
        /// not 1 or an exception was caught.
        /// </summary>
        public bool saveComputerScheduleLevelCE(int idComputer, int idLevel, string leveName, ref string errorT)
        {
            SqlCeConnection connection = null;
            bool value = false;

            if (this.ok != 1) return value;
            try
            {
                connection = new SqlCeConnection(this.myConnectionString);
                if (connection != null)
                {
                    connection.Open();
                    // Level is written as quoted text from idLevel, and only S1 takes a bound
                    // parameter.
                    string query = "UPDATE Computers SET [Level]='" + idLevel + "',[S1]=?";

                    query += " WHERE (([counterID])=" + idComputer + ");";
                    SqlCeCommand command = new SqlCeCommand(query);
                    // A null or empty name is stored as an empty string with size 255 rather than
                    // as NULL; otherwise the size is (length + 1) * 2, e.g. 8 for a 3-character
                    // name.
                    if (leveName == null || leveName == "") command.Parameters.Add("@S1", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int lg = leveName.Length; lg++;
                        command.Parameters.Add("@S1", SqlDbType.NVarChar, lg * 2).Value = leveName;
                    }

                    command.Connection = connection;
                    command.ExecuteNonQuery();
                    command.Dispose();
                    value = true;
                }
            }
            catch (Exception ex) { errorT = ex.Message; }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open) connection.Close();
                    connection.Dispose();
                }
            }
            return value;
        }

        /// <summary>
        /// Renames the Computers row with counterID idComputer to PCName and returns true after the
        /// update ran. A null PCName throws at its Length, which the catch turns into a false
        /// result with errorT set.
        /// </summary>
        public bool saveComputerNameCE(int idComputer, string PCName, ref string errorT)
        {
            SqlCeConnection connection = null;
            bool value = false;

            if (this.ok != 1) return value;
            try
            {
                connection = new SqlCeConnection(this.myConnectionString);
                if (connection != null)
                {
                    connection.Open();
                    string query = "UPDATE Computers SET [PCName]=?";

                    query += " WHERE (([counterID])=" + idComputer + ");";
                    SqlCeCommand command = new SqlCeCommand(query);
                    // Same size rule as the other updates, e.g. "PC-01" has length 5, so the size
                    // is 12.
                    int lg = PCName.Length; lg++;
                    command.Parameters.Add("@PCName", SqlDbType.NVarChar, lg * 2).Value = PCName;

                    command.Connection = connection;
                    command.ExecuteNonQuery();
                    command.Dispose();
                    value = true;
                }
            }
            catch (Exception ex) { errorT = ex.Message; }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open) connection.Close();
                    connection.Dispose();
                }
            }
            return value;
        }
        /// <summary>
        /// Updates the Computers row identified by computer.counterID from the fields of computer:
        /// MaintenanceType and level go into the SQL text, and the nine string fields are bound to
        /// ? markers. PCName, machineCode, type, company_ID and Description are not written. A null
        /// computer throws inside the try and the method returns false.
        /// </summary>
        public bool saveComputerCE(TVToolsResponseComputersEVW computer, ref string errorT)
        {
            SqlCeConnection connection = null;
            bool value = false;

            if (this.ok != 1) return value;
            try
            {
                connection = new SqlCeConnection(this.myConnectionString);
                if (connection != null)
                {
                    connection.Open();
                    string query = "UPDATE Computers SET [MaintenanceType]='" + computer.MaintenanceType
                        + "',[Level]='" + computer.level
                        + "',[MaintenanceLogin]=?"
                        + ",[MaintenancePassword]=?"
                        + ",[MaintenanceName]=?"
                        + ",[S1]=?"
                        + ",[S2]=?"
                        + ",[S3]=?"
                        + ",[S4]=?"
                        + ",[S5]=?"
                        + ",[S6]=?";

                    query += " WHERE (([counterID])=" + computer.counterID + ");";
                    SqlCeCommand command = new SqlCeCommand(query);
                    // Parameters are added in the same order as the ? markers in the SET list, and
                    // each follows the rule used in the other updates: null or empty becomes ""
                    // with size 255, other text gets size (length + 1) * 2.
                    if (computer.MaintenanceLogin == null || computer.MaintenanceLogin == "") command.Parameters.Add("@MaintenanceLogin", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int lg = computer.MaintenanceLogin.Length; lg++;
                        command.Parameters.Add("@MaintenanceLogin", SqlDbType.NVarChar, lg * 2).Value = computer.MaintenanceLogin;
                    }
                    if (computer.MaintenancePassword == null || computer.MaintenancePassword == "") command.Parameters.Add("@MaintenancePassword", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int lg = computer.MaintenancePassword.Length; lg++;
                        command.Parameters.Add("@MaintenancePassword", SqlDbType.NVarChar, lg * 2).Value = computer.MaintenancePassword;
                    }
                    if (computer.MaintenanceName == null || computer.MaintenanceName == "") command.Parameters.Add("@MaintenanceName", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int lg = computer.MaintenanceName.Length; lg++;
                        command.Parameters.Add("@MaintenanceName", SqlDbType.NVarChar, lg * 2).Value = computer.MaintenanceName;
                    }
                    if (computer.S1 == null || computer.S1 == "") command.Parameters.Add("@S1", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int lg = computer.S1.Length; lg++;
                        command.Parameters.Add("@S1", SqlDbType.NVarChar, lg * 2).Value = computer.S1;
                    }
                    if (computer.S2 == null || computer.S2 == "") command.Parameters.Add("@S2", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int lg = computer.S2.Length; lg++;
                        command.Parameters.Add("@S2", SqlDbType.NVarChar, lg * 2).Value = computer.S2;
                    }
                    if (computer.S3 == null || computer.S3 == "") command.Parameters.Add("@S3", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int lg = computer.S3.Length; lg++;
                        command.Parameters.Add("@S3", SqlDbType.NVarChar, lg * 2).Value = computer.S3;
                    }
                    if (computer.S4 == null || computer.S4 == "") command.Parameters.Add("@S4", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int lg = computer.S4.Length; lg++;
                        command.Parameters.Add("@S4", SqlDbType.NVarChar, lg * 2).Value = computer.S4;
                    }
                    if (computer.S5 == null || computer.S5 == "") command.Parameters.Add("@S5", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int lg = computer.S5.Length; lg++;
                        command.Parameters.Add("@S5", SqlDbType.NVarChar, lg * 2).Value = computer.S5;
                    }
                    if (computer.S6 == null || computer.S6 == "") command.Parameters.Add("@S6", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int lg = computer.S6.Length; lg++;
                        command.Parameters.Add("@S6", SqlDbType.NVarChar, lg * 2).Value = computer.S6;
                    }
                    command.Connection = connection;
                    command.ExecuteNonQuery();
                    command.Dispose();
                    // true only means the statement ran without an exception; a counterID with no
                    // matching row still returns true.
                    value = true;
                }
            }
            catch (Exception ex) { errorT = ex.Message; }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open) connection.Close();
                    connection.Dispose();
                }
            }
            return value;
        }

    }
}
