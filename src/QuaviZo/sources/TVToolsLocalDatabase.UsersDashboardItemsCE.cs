/*
 * Reads and writes users rows and dashboard item rows in a SQL Server Compact database: it deletes
 * and inserts users, and lists, inserts, updates and deletes rows of the ApplicationItems table.
 * Each public method opens its own connection from the shared connection string (the list reader
 * uses the read string), runs its statements, and closes and disposes the connection in a finally
 * block. Failures are not rethrown: the exception message goes into the shared error field, and
 * some methods also write it to the debug trace. Inserts read the new key back with Select
 * @@Identity on the same connection and store it in the caller's object. When TVT.traceDuration is
 * set, each method logs its elapsed milliseconds.
 */
#define debug

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices.ActiveDirectory;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Text;
using System.Xml.Serialization;
using ICSharpCode.SharpZipLib.Tar;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Zip.Compression;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {


        /// <summary>
        /// Deletes the users row whose Compteur equals id, using a connection the caller has
        /// already opened. It neither opens nor closes that connection, so the caller keeps
        /// ownership, as TVTUserDeleteCE does. Exceptions are not caught here and pass to the
        /// caller. An id with no matching row deletes nothing and raises no error.
        /// </summary>
        public void TVTUserDelete1CE(ref System.Data.SqlServerCe.SqlCeConnection myConnection, int id)
        {
            // The integer id goes straight into the WHERE clause: with id 42 the text ends in
            // (((users.Compteur)=42));.
            string myExecuteString = "DELETE FROM users WHERE (((users.Compteur)=" + id + "));";
            System.Data.SqlServerCe.SqlCeCommand myCommand = new System.Data.SqlServerCe.SqlCeCommand(myExecuteString); //prepare command
            // The command is created without a connection, so the caller's connection must be
            // attached before it runs.
            myCommand.Connection = myConnection; //add connection in case...
            myCommand.ExecuteNonQuery(); //execute

            myCommand.Dispose();
        }

        /// <summary>
        /// Opens a connection, hands the delete to TVTUserDelete1CE and then closes the connection.
        /// Any failure, including one in Open, ends up in error rather than being thrown, so
        /// callers must read error to learn whether the delete failed.
        /// </summary>
        public void TVTUserDeleteCE(int id)
        {
            System.Data.SqlServerCe.SqlCeConnection myConnection = null;
            int sqlDurationStart;

            // Masking with Int32.MaxValue clears the sign bit, so the stamp is never negative. For
            // example, a start of 1000 and a masked end of 1250 give a duration of 250 ms.
            sqlDurationStart = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new System.Data.SqlServerCe.SqlCeConnection(myConnectionString); //create connection
                if (myConnection != null)
                {
                    // The open connection is passed by ref, but TVTUserDelete1CE only uses it and
                    // leaves closing to the finally block here.
                    myConnection.Open(); //connect

                    TVTUserDelete1CE(ref myConnection, id);
                }
            }
            catch (Exception ex)
            {
                // Only the message is kept. Each failing call overwrites the shared error field,
                // and nothing in these methods clears it after a call that succeeds.
                error = ex.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    // Close is called only when the connection is open, so a failed Open still
                    // reaches Dispose.
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close(); //close connection
                    }
                    myConnection.Dispose();
                }
            }
            //test duration of SQL:
            if (TVT.traceDuration)
            {
                int sqlDuration;

                // This runs after the finally block, so a duration is logged even when the
                // statement failed.
                sqlDuration = (Environment.TickCount & Int32.MaxValue) - sqlDurationStart;
                TVT.AjouteDebug("TVTUserDelete: duration of SQL: " + sqlDuration.ToString() + "ms");
            }
        }

        /// <summary>
        /// Inserts a new users row built from user, taking company_ID from the argument rather than
        /// from the object, then reads the identity value back into user.Compteur. Text fields go
        /// through ? parameters; numeric and flag fields are joined into the text as quoted
        /// literals. On failure, error is set and Compteur keeps whatever value it had.
        /// </summary>
        public void TVTUserAddCE(TVTUser user, int company_ID)
        {
            System.Data.SqlServerCe.SqlCeConnection myConnection = null;
            int sqlDurationStart;
            string myExecuteString;
            System.Data.SqlServerCe.SqlCeCommand myCommand;
            int l;
            int sqlDuration;

            sqlDurationStart = Environment.TickCount & Int32.MaxValue;
            try
            {
                // Writes use myConnectionString; only the dashboard list reader uses the read
                // string.
                myConnection = new System.Data.SqlServerCe.SqlCeConnection(myConnectionString); //create connection
                if (myConnection != null)
                {
                    myConnection.Open(); //connect

                    //reconstruit la chaine:
                    myExecuteString = "INSERT INTO users([Name],[Password],[Groupe],[email],[info],[company_ID],[flag],[startingLevel],[rightString]," +
                        "[startingLevelDesigns],[startingLevelCommands],[startingLevelVideos],[startingLevelGroups],[startingLevelDashboard]," +
                        "[startingLevelMessage],[startingLevelTemplates],[startingLevelDatabase],[startingLevelMD]," +
                        "[startingLevelTemplates1],[startingLevelTemplates1b]," +
                        "[Admin],[dashboardNum],[referencedUser],[bookingConfigurationNum]," +
                        "[headLevelDesigns],[headLevelVideos],[headLevelTemplates],[headLevelDatabase],[headLevelTemplates1b],[headLevel]" +
                        ") VALUES (";

                    // Each ? marker is filled by the parameters added below, in the order they are
                    // added. The Add calls must therefore follow the marker order: Name, Password,
                    // Groupe, email, info, rightString, startingLevelTemplates1,
                    // startingLevelTemplates1b.
                    myExecuteString += "?,"; //[name],";
                    myExecuteString += "?,"; // [Password],";
                    myExecuteString += "?,"; // [Groupe],";
                    myExecuteString += "?,"; // [email],";
                    myExecuteString += "?,"; // [info],";
                    // company_ID comes from the method argument and is quoted, so 7 becomes '7',.
                    myExecuteString += "'" + company_ID + "',"; //[company_ID],";
                    // The third value here is the ? marker for rightString, placed between two
                    // literal columns. Moving it would shift every later parameter to the wrong
                    // column.
                    myExecuteString += "'" + user.flag + "'," + "'" + user.startingLevel + "'," + "?,"; //flag, startingLevel, rightstring

                    myExecuteString += "'" + user.startingLevelDesigns + "'," + "'" + user.startingLevelCommands + "'," + "'" + user.startingLevelVideos + "',"; // [startingLevelDesigns],[startingLevelCommands],[startingLevelVideos],";
                    myExecuteString += "'" + user.startingLevelGroups + "'," + "'" + user.startingLevelDashboard + "'," + "'" + user.startingLevelMessage + "',"; // [startingLevelGroups],[startingLevelDashboard],[startingLevelMessage],";
                    myExecuteString += "'" + user.startingLevelTemplates + "'," + "'" + user.startingLevelDatabase + "'," + "'" + user.startingLevelMD + "',"; // [startingLevelTemplates],[startingLevelDatabase]&[startingLevelMD]
                    // These two markers take the seventh and eighth parameters, after rightString.
                    myExecuteString += "?,"; // [startingLevelTemplates1]
                    myExecuteString += "?,"; // [startingLevelTemplates1b]

                    myExecuteString += "'" + user.Admin + "'," + "'" + user.dashboardNum + "'," + "'" + user.referencedUser + "'," + "'" + user.bookingConfigurationNum + "',"; // [Admin],[dashboardNum],[referencedUser],[bookingConfigurationNum],";
                    // The last literal closes both the VALUES list and the statement. The column
                    // list above must keep this same order for the values to land in the right
                    // columns.
                    myExecuteString += "'" + user.headLevelDesigns + "'," + "'" + user.headLevelVideos + "'," + "'" + user.headLevelTemplates + "','" + user.headLevelDatabase + "', '" + user.headLevelTemplates1b + "', '" + user.headLevel + "');"; // [headLevelDesigns],[headLevelVideos],[headLevelTemplates],[headLevelDatabase],[headLevelTemplates1b],[headLevel]);";

                    // The trace is written before Name is defaulted, so a null name logs just the
                    // prefix.
                    TVT.AjouteDebug("TVTUserAdd:" + user.Name);

                    // Null Name and Password are replaced with empty strings on the caller's own
                    // object, so the change is still visible after the call returns.
                    if (user.Name == null) user.Name = "";
                    if (user.Password == null) user.Password = "";

                    // The command is created without a connection; one is attached just before it
                    // runs.
                    myCommand = new System.Data.SqlServerCe.SqlCeCommand(myExecuteString); //prepare command

                    myCommand.Parameters.Add("@Name", SqlDbType.NVarChar, 50).Value = user.Name;
                    myCommand.Parameters.Add("@Password", SqlDbType.NVarChar, 50).Value = user.Password;
                    // The ?? gives an empty string if the conversion yields null.
                    myCommand.Parameters.AddWithValue("@Groupe", Convert.ToString(user.Groupe) ?? "");
                    myCommand.Parameters.Add("@email", SqlDbType.NVarChar, 50).Value = user.email;
                    myCommand.Parameters.Add("@info", SqlDbType.NVarChar, 512).Value = user.info;
                    // A null or empty rightString is stored as an empty string with a declared
                    // size of 50.
                    if (user.rightString == null || user.rightString == "")
                    {
                        myCommand.Parameters.Add("@rightString", SqlDbType.NVarChar, 50).Value = "";
                    }
                    else
                    {
                        // Otherwise the declared size is twice the length plus one: for "abc", l
                        // becomes 4 and the size becomes 8.
                        l = user.rightString.Length;
                        l++;
                        myCommand.Parameters.Add("@rightString", SqlDbType.NVarChar, l * 2).Value = user.rightString;
                    }

                    myCommand.Parameters.Add("@startingLevelTemplates1", SqlDbType.NVarChar, 255).Value = user.startingLevelTemplates1;
                    // As with Groupe, an empty string is used if the conversion yields null.
                    myCommand.Parameters.AddWithValue("@startingLevelTemplates1b", Convert.ToString(user.startingLevelTemplates1b) ?? "");


                    myCommand.Connection = myConnection; //add connection in case...
                    myCommand.ExecuteNonQuery(); //execute

                    // Retrieving the Identity column value
                    myExecuteString = "Select @@Identity";
                    // Running Select @@Identity on the same open connection right after the insert
                    // returns the identity produced by that insert.
                    myCommand.CommandText = myExecuteString;
                    // The scalar is converted to int and stored on the caller's object, so the
                    // user now carries its database key.
                    user.Compteur = Convert.ToInt32(myCommand.ExecuteScalar());


                    myCommand.Dispose();
                } // if myconnection!=null
            }
            catch (Exception ex)
            {
                // If the failure comes after the insert but before the identity read, the row is
                // written while Compteur stays unchanged.
                error = ex.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close(); //close connection
                    }
                    myConnection.Dispose();
                }
            }
            //test duration of SQL:
            if (TVT.traceDuration)
            {
                // The same masked tick count is read again. The difference covers opening, the
                // insert, the identity read and closing.
                sqlDuration = (Environment.TickCount & Int32.MaxValue) - sqlDurationStart;
                TVT.AjouteDebug("TVTUserAdd: duration of SQL: " + sqlDuration.ToString() + "ms");
            }
        }

        /// <summary>
        /// Returns the ApplicationItems rows whose dashboard column equals the argument, sorted by
        /// order1, each copied into a new TVTDashboardItem. It connects with myConnectionStringRead
        /// instead of the write string. On error it returns the items read so far, possibly none,
        /// and puts the message in error and in the trace; the result is never null.
        /// </summary>
        public List<TVTDashboardItem> getTVTDashboardItemListCE(int dashboard)
        {
            List<TVTDashboardItem> ans = new List<TVTDashboardItem>();
            System.Data.SqlServerCe.SqlCeCommand myCommand = null;
            System.Data.SqlServerCe.SqlCeDataReader myDataReader = null;
            
            System.Data.SqlServerCe.SqlCeConnection myConnection = null;
            int sqlDurationStart;
            

            sqlDurationStart = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new System.Data.SqlServerCe.SqlCeConnection(myConnectionStringRead); //create connection
                if (myConnection != null)
                {
                    myConnection.Open(); //connect

                    // With dashboard 3 the text becomes ... WHERE ((ApplicationItems.dashboard)=3)
                    // ORDER BY ApplicationItems.order1;, so the list comes back in display order.
                    string myExecuteString = "SELECT * FROM ApplicationItems WHERE ((ApplicationItems.dashboard)=" + dashboard + ") ORDER BY ApplicationItems.order1;";
                    myCommand = new System.Data.SqlServerCe.SqlCeCommand(myExecuteString); //prepare command

                    myCommand.Connection = myConnection; //add connection in case...
                    myDataReader = myCommand.ExecuteReader();

                    // Each Read moves to the next row and returns false after the last one, which
                    // ends the loop.
                    while (myDataReader.Read())
                    {
                        TVTDashboardItem tdi = new TVTDashboardItem();
                        

                        // Always call Read before accessing data.  
                        if (!myDataReader.IsDBNull(0)) tdi.compteur = myDataReader.GetInt32(0);
                        // Columns are read by position, so SELECT * must return the key,
                        // dashboard, type, mid, order, name and then Param1 to Param5 in that
                        // order. Positions 0 to 4 must be int columns and 5 to 10 text. A NULL
                        // column leaves the field at the value the new TVTDashboardItem already
                        // has.
                        if (!myDataReader.IsDBNull(1)) tdi.dashboard = myDataReader.GetInt32(1);
                        if (!myDataReader.IsDBNull(2)) tdi.type = myDataReader.GetInt32(2);
                        if (!myDataReader.IsDBNull(3)) tdi.mid = myDataReader.GetInt32(3);
                        if (!myDataReader.IsDBNull(4)) tdi.order = myDataReader.GetInt32(4);
                        if (!myDataReader.IsDBNull(5)) tdi.name = myDataReader.GetString(5);
                        if (!myDataReader.IsDBNull(6)) tdi.Param1 = myDataReader.GetString(6);
                        if (!myDataReader.IsDBNull(7)) tdi.Param2 = myDataReader.GetString(7);
                        if (!myDataReader.IsDBNull(8)) tdi.Param3 = myDataReader.GetString(8);
                        if (!myDataReader.IsDBNull(9)) tdi.Param4 = myDataReader.GetString(9);
                        if (!myDataReader.IsDBNull(10)) tdi.Param5 = myDataReader.GetString(10);

                        // Items are added in reader order, so the list keeps the order1 sort.
                        ans.Add(tdi);
                    }
                    // close the reader
                    myDataReader.Close();
                    myDataReader.Dispose();
                } // if myconnection!=null
            }
            catch (Exception ex)
            {
                error = ex.Message;
                TVT.AjouteDebug("getTVTDashboardList: error=" + error);
            }
            finally
            {
                // These disposals handle the paths where an exception skipped the cleanup inside
                // try. On the normal path the reader is disposed a second time here.
                if (myDataReader != null) myDataReader.Dispose();
                if (myCommand != null) myCommand.Dispose();
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close(); //close connection
                    }
                    myConnection.Dispose();
                }
            }
            //test duration of SQL:
            if (TVT.traceDuration)
            {
                int sqlDuration;

                sqlDuration = (Environment.TickCount & Int32.MaxValue) - sqlDurationStart;
                // The trace label is getTVTDashboardList, not the method name, when searching the
                // debug output.
                TVT.AjouteDebug("getTVTDashboardList: duration of SQL: " + sqlDuration.ToString() + "ms");
            }
            // ans is created before the try, so even after a failure a list is returned, possibly
            // partial.
            return ans;
        }


        /// <summary>
        /// Rewrites the ApplicationItems row whose Compteur matches user.compteur with the item's
        /// name, type, mid, order and five parameters; the dashboard column is left as it is. The
        /// built statement is traced before it runs. A compteur with no matching row updates
        /// nothing and raises no error.
        /// </summary>
        public void TVTDashboardItemsUpdateCE(TVTDashboardItem user)
        {
            System.Data.SqlServerCe.SqlCeConnection myConnection = null;
            int sqlDurationStart;
            string myExecuteString;
            System.Data.SqlServerCe.SqlCeCommand myCommand;
            int sqlDuration;

            sqlDurationStart = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new System.Data.SqlServerCe.SqlCeConnection(myConnectionString); //create connection
                if (myConnection != null)
                {
                    myConnection.Open(); //connect

                    //reconstruit la chaine:
                    myExecuteString = "UPDATE ApplicationItems SET ApplicationItems.[name]=?";

                    // type, mid and order are written as quoted literals; for instance mid 12
                    // becomes [mid]='12'.
                    myExecuteString += ",ApplicationItems.[type1]='" + user.type + "'";

                    myExecuteString += ",ApplicationItems.[mid]='" + user.mid + "'";

                    myExecuteString += ",ApplicationItems.[order1]='" + user.order + "'";
                    // These five markers follow the name marker. The parameters below must be
                    // added as name, then Param1 to Param5.
                    myExecuteString += ",ApplicationItems.[Param1]=?";
                    myExecuteString += ",ApplicationItems.[Param2]=?";
                    myExecuteString += ",ApplicationItems.[Param3]=?";
                    myExecuteString += ",ApplicationItems.[Param4]=?";
                    myExecuteString += ",ApplicationItems.[Param5]=?";

                    // The key is a bare integer, so compteur 15 gives WHERE
                    // ((ApplicationItems.Compteur)=15);.
                    myExecuteString += " WHERE ((ApplicationItems.Compteur)=" + user.compteur + ");";

                    // Only the statement text is traced: the ? markers appear as they are, not the
                    // parameter values.
                    TVT.AjouteDebug("TVTDashboardItemUpdate:" + myExecuteString);


                    myCommand = new System.Data.SqlServerCe.SqlCeCommand(myExecuteString); //prepare command

                    // name is sized 255 and each Param 4000.
                    myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name;
                    myCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = user.Param1;
                    myCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = user.Param2;
                    myCommand.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = user.Param3;
                    myCommand.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = user.Param4;
                    myCommand.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = user.Param5;

                    myCommand.Connection = myConnection; //add connection in case...
                    myCommand.ExecuteNonQuery(); //execute


                    myCommand.Dispose();
                } // if myconnection!=null
            }
            catch (Exception ex)
            {
                error = ex.Message;
                // Unlike the delete methods, this one also writes the failure to the trace.
                TVT.AjouteDebug("TVTDashboardUpdate error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close(); //close connection
                    }
                    myConnection.Dispose();
                }
            }
            //test duration of SQL:
            if (TVT.traceDuration)
            {
                sqlDuration = (Environment.TickCount & Int32.MaxValue) - sqlDurationStart;
                TVT.AjouteDebug("TVTDashboardUpdate: duration of SQL: " + sqlDuration.ToString() + "ms");
            }
        }

        /// <summary>
        /// Saves a whole dashboard on one connection. Each item in ldi with compteur 0 is inserted
        /// and gets its new identity; every other item updates its row; then each item in ldiD is
        /// deleted by compteur. It returns true only if at least one insert ran, not when only
        /// updates or deletes ran. No transaction wraps the loops, so after an exception the
        /// statements already run stay applied and the rest are skipped.
        /// </summary>
        public bool TVTDashboardItemsUpdateAllCE(TVTDashboard dashboard)
        {
            System.Data.SqlServerCe.SqlCeConnection myConnection = null;
            int sqlDurationStart;
            bool ans = false;
            int i;
            TVTDashboardItem tdi;
            string myExecuteString;
            System.Data.SqlServerCe.SqlCeCommand myCommand;
            int sqlDuration;

            int id;
            TVTDashboardItem tdiD;
            

            sqlDurationStart = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new System.Data.SqlServerCe.SqlCeConnection(myConnectionString); //create connection
                if (myConnection != null)
                {
                    myConnection.Open(); //connect

                    //ajoute les lignes créés:
                    if (dashboard.ldi != null)
                    {
                        // A null list and an empty list both skip the insert and update step.
                        if (dashboard.ldi.Count > 0)
                        {
                            for (i = 0; i < dashboard.ldi.Count; i++)
                            {
                                // The cast requires each entry to be a TVTDashboardItem; any other
                                // entry throws, and the message goes to error.
                                tdi = (TVTDashboardItem)dashboard.ldi[i];
                                // compteur 0 marks an item not yet in the database. After the
                                // insert it holds its identity, so saving the same dashboard again
                                // updates the row instead of adding a duplicate.
                                if (tdi.compteur == 0)
                                {
                                    //reconstruit la chaine:
                                    myExecuteString = "INSERT INTO ApplicationItems([dashboard],[type1],[mid],[order1],[name],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";

                                    // The dashboard value comes from the item itself, not from the
                                    // TVTDashboard argument.
                                    myExecuteString += "'" + tdi.dashboard + "',";

                                    myExecuteString += "'" + tdi.type + "',";

                                    myExecuteString += "'" + tdi.mid + "',";

                                    myExecuteString += "'" + tdi.order + "',";
                                    // Six markers follow, for name and Param1 to Param5, filled in
                                    // the order the parameters are added below.
                                    myExecuteString += "?,";
                                    myExecuteString += "?,";
                                    myExecuteString += "?,";
                                    myExecuteString += "?,";
                                    myExecuteString += "?,";
                                    myExecuteString += "?);";



                                    myCommand = new System.Data.SqlServerCe.SqlCeCommand(myExecuteString); //prepare command

                                    myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = tdi.name;
                                    myCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = tdi.Param1;
                                    myCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = tdi.Param2;
                                    myCommand.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = tdi.Param3;
                                    myCommand.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = tdi.Param4;
                                    myCommand.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = tdi.Param5;



                                    myCommand.Connection = myConnection; //add connection in case...
                                    myCommand.ExecuteNonQuery(); //execute

                                    // Retrieving the Identity column value
                                    myExecuteString = "Select @@Identity";
                                    myCommand.CommandText = myExecuteString;
                                    // Storing the key on the item lets later saves and deletes
                                    // find its row by compteur.
                                    tdi.compteur = Convert.ToInt32(myCommand.ExecuteScalar());


                                    myCommand.Dispose();
                                    // ans turns true at the first insert and stays true for the
                                    // rest of the call.
                                    ans = true;
                                }
                                else //c'est une mise à jour:
                                {
                                    //reconstruit la chaine:
                                    myExecuteString = "UPDATE ApplicationItems SET ApplicationItems.[name]=?";

                                    // Same statement as in TVTDashboardItemsUpdateCE: the
                                    // dashboard column is not rewritten for existing items.
                                    myExecuteString += ",ApplicationItems.[type1]='" + tdi.type + "'";

                                    myExecuteString += ",ApplicationItems.[mid]='" + tdi.mid + "'";

                                    myExecuteString += ",ApplicationItems.[order1]='" + tdi.order + "'";
                                    myExecuteString += ",ApplicationItems.[Param1]=?";
                                    myExecuteString += ",ApplicationItems.[Param2]=?";
                                    myExecuteString += ",ApplicationItems.[Param3]=?";
                                    myExecuteString += ",ApplicationItems.[Param4]=?";
                                    myExecuteString += ",ApplicationItems.[Param5]=?";

                                    myExecuteString += " WHERE ((ApplicationItems.Compteur)=" + tdi.compteur + ");";

                                    TVT.AjouteDebug("TVTDashboardItemUpdate:" + myExecuteString);


                                    myCommand = new System.Data.SqlServerCe.SqlCeCommand(myExecuteString); //prepare command

                                    myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = tdi.name;
                                    myCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = tdi.Param1;
                                    myCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = tdi.Param2;
                                    myCommand.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = tdi.Param3;
                                    myCommand.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = tdi.Param4;
                                    myCommand.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = tdi.Param5;

                                    myCommand.Connection = myConnection; //add connection in case...
                                    myCommand.ExecuteNonQuery(); //execute


                                    myCommand.Dispose();
                                }
                            }
                        } // if dashboard.ldi.Count>0
                    } // if dashboard.ldi!=null

                    // Deletions run only after all inserts and updates have finished, each one
                    // picked by the entry's compteur.
                    if (dashboard.ldiD != null)
                    {
                        if (dashboard.ldiD.Count > 0)
                        {
                            for (i = 0; i < dashboard.ldiD.Count; i++)
                            {
                                tdiD = (TVTDashboardItem)dashboard.ldiD[i];


                                //destruction dans la base:
                                id = tdiD.compteur;
                                // With compteur 15 the text is DELETE FROM ApplicationItems WHERE
                                // (((ApplicationItems.compteur)=15));.
                                string myExecuteString1 = "DELETE FROM ApplicationItems WHERE (((ApplicationItems.compteur)=" + id + "));";
                                System.Data.SqlServerCe.SqlCeCommand myCommand1 = new System.Data.SqlServerCe.SqlCeCommand(myExecuteString1); //prepare command
                                myCommand1.Connection = myConnection; //add connection in case...
                                myCommand1.ExecuteNonQuery(); //execute

                                // The entries stay in ldiD; the list is not cleared here.
                                myCommand1.Dispose();
                            }
                        } // if dashboard.ldiD.Count>0
                    } // if dashboard.ldiD!=null
                } // if myconnection!=null
            }
            catch (Exception ex)
            {
                error = ex.Message;
                TVT.AjouteDebug("TVTDashboardItemsUpdateAllCE error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close(); //close connection
                    }
                    myConnection.Dispose();
                }
            }
            //test duration of SQL:
            if (TVT.traceDuration)
            {
                sqlDuration = (Environment.TickCount & Int32.MaxValue) - sqlDurationStart;
                // The trace label is TVTDashboardUpdate, the same one TVTDashboardItemsUpdateCE
                // uses.
                TVT.AjouteDebug("TVTDashboardUpdate: duration of SQL: " + sqlDuration.ToString() + "ms");
            }

            // false after an exception when no insert had run before it; true if at least one had,
            // even though a later statement failed.
            return ans;
        }

        /// <summary>
        /// Deletes the one ApplicationItems row whose compteur equals id, on its own connection.
        /// Failures only set error, with no trace, and an id that matches no row deletes nothing.
        /// </summary>
        public void TVTDashboardItemDeleteCE(int id)
        {
            System.Data.SqlServerCe.SqlCeConnection myConnection = null;
            int sqlDurationStart;

            sqlDurationStart = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new System.Data.SqlServerCe.SqlCeConnection(myConnectionString); //create connection
                if (myConnection != null)
                {
                    myConnection.Open(); //connect

                    string myExecuteString = "DELETE FROM ApplicationItems WHERE (((ApplicationItems.compteur)=" + id + "));";
                    System.Data.SqlServerCe.SqlCeCommand myCommand = new System.Data.SqlServerCe.SqlCeCommand(myExecuteString); //prepare command

                    myCommand.Connection = myConnection; //add connection in case...
                    myCommand.ExecuteNonQuery(); //execute

                    
                    myCommand.Dispose();
                } // if myconnection!=null
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close(); //close connection
                    }
                    myConnection.Dispose();
                }
            }
            //test duration of SQL:
            if (TVT.traceDuration)
            {
                int sqlDuration;

                sqlDuration = (Environment.TickCount & Int32.MaxValue) - sqlDurationStart;
                TVT.AjouteDebug("TVTDashboardDelete: duration of SQL: " + sqlDuration.ToString() + "ms");
            }
        }

        /// <summary>
        /// Deletes every ApplicationItems row whose dashboard column equals dashboard.compteur,
        /// clearing all the items of that dashboard in one statement. The in-memory ldi list and
        /// its items' compteur values are left as they are.
        /// </summary>
        public void TVTDashboardItemDeleteAllCE(TVTDashboard dashboard)
        {
            System.Data.SqlServerCe.SqlCeConnection myConnection = null;
            int sqlDurationStart;

            sqlDurationStart = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new System.Data.SqlServerCe.SqlCeConnection(myConnectionString); //create connection
                if (myConnection != null)
                {
                    myConnection.Open(); //connect

                    // With dashboard.compteur 3 the text is DELETE FROM ApplicationItems WHERE
                    // (((ApplicationItems.dashboard)=3));.
                    string myExecuteString = "DELETE FROM ApplicationItems WHERE (((ApplicationItems.dashboard)=" + dashboard.compteur + "));";
                    System.Data.SqlServerCe.SqlCeCommand myCommand = new System.Data.SqlServerCe.SqlCeCommand(myExecuteString); //prepare command

                    myCommand.Connection = myConnection; //add connection in case...
                    myCommand.ExecuteNonQuery(); //execute


                    myCommand.Dispose();
                } // if myconnection!=null
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close(); //close connection
                    }
                    myConnection.Dispose();
                }
            }
            //test duration of SQL:
            if (TVT.traceDuration)
            {
                int sqlDuration;

                sqlDuration = (Environment.TickCount & Int32.MaxValue) - sqlDurationStart;
                // The label is the same as in TVTDashboardItemDeleteCE, so the trace cannot tell a
                // single delete from a whole-dashboard delete.
                TVT.AjouteDebug("TVTDashboardDelete: duration of SQL: " + sqlDuration.ToString() + "ms");
            }
        }

        /// <summary>
        /// Inserts one item into ApplicationItems, with its own dashboard, type, mid and order as
        /// literals and name and Param1 to Param5 as parameters, then writes the new identity into
        /// user.compteur. It inserts whatever compteur already holds, so calling it for an item
        /// already saved adds a second row.
        /// </summary>
        public void TVTDashboardItemAddCE(TVTDashboardItem user)
        {
            System.Data.SqlServerCe.SqlCeConnection myConnection = null;
            int sqlDurationStart;
            string myExecuteString;
            System.Data.SqlServerCe.SqlCeCommand myCommand;
            int sqlDuration;

            sqlDurationStart = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new System.Data.SqlServerCe.SqlCeConnection(myConnectionString); //create connection
                if (myConnection != null)
                {
                    myConnection.Open(); //connect

                    //reconstruit la chaine:
                    myExecuteString = "INSERT INTO ApplicationItems([dashboard],[type1],[mid],[order1],[name],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";

                    // Quoted literal, so dashboard 3 becomes '3',.
                    myExecuteString += "'" + user.dashboard + "',";

                    myExecuteString += "'" + user.type + "',";

                    myExecuteString += "'" + user.mid + "',";

                    myExecuteString += "'" + user.order + "',";
                    // Markers for name and Param1 to Param5; the Add calls below must keep this
                    // order.
                    myExecuteString += "?,";
                    myExecuteString += "?,";
                    myExecuteString += "?,";
                    myExecuteString += "?,";
                    myExecuteString += "?,";
                    myExecuteString += "?);";



                    myCommand = new System.Data.SqlServerCe.SqlCeCommand(myExecuteString); //prepare command

                    myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name;
                    myCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = user.Param1;
                    myCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = user.Param2;
                    myCommand.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = user.Param3;
                    myCommand.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = user.Param4;
                    myCommand.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = user.Param5;



                    myCommand.Connection = myConnection; //add connection in case...
                    myCommand.ExecuteNonQuery(); //execute

                    // Retrieving the Identity column value
                    myExecuteString = "Select @@Identity";
                    myCommand.CommandText = myExecuteString;
                    // The identity from the insert on this connection replaces the item's
                    // compteur, overwriting any earlier value.
                    user.compteur = Convert.ToInt32(myCommand.ExecuteScalar());


                    myCommand.Dispose();
                } // if myconnection!=null
            }
            catch (Exception ex)
            {
                error = ex.Message;
                TVT.AjouteDebug("TVTDashboardAdd: error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close(); //close connection
                    }
                    myConnection.Dispose();
                }
            }
            //test duration of SQL:
            if (TVT.traceDuration)
            {
                sqlDuration = (Environment.TickCount & Int32.MaxValue) - sqlDurationStart;
                TVT.AjouteDebug("TVTDashboardAdd: duration of SQL: " + sqlDuration.ToString() + "ms");
            }
        }

        /// <summary>
        /// Inserts every item of dashboard.ldi on one connection and stores each new identity in
        /// that item's compteur. Unlike TVTDashboardItemsUpdateAllCE it does not check compteur, so
        /// every entry becomes a new row. If one insert fails, the items before it are already
        /// inserted and hold their new keys, while later ones are untouched.
        /// </summary>
        public void TVTDashboardItemAddAllCE(TVTDashboard dashboard)
        {
            System.Data.SqlServerCe.SqlCeConnection myConnection = null;
            int sqlDurationStart;
            string myExecuteString;
            System.Data.SqlServerCe.SqlCeCommand myCommand;
            int i;
            TVTDashboardItem tdi;
            int sqlDuration;

            sqlDurationStart = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new System.Data.SqlServerCe.SqlCeConnection(myConnectionString); //create connection
                if (myConnection != null)
                {
                    myConnection.Open(); //connect

                    // ldi is used without a null check here: a null list throws on Count, and the
                    // message ends up in error.
                    for (i = 0; i < dashboard.ldi.Count; i++)
                    {
                       tdi= dashboard.ldi[i];

                        //reconstruit la chaine:
                        myExecuteString = "INSERT INTO ApplicationItems([dashboard],[type1],[mid],[order1],[name],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";

                        // Each item carries its own dashboard number; the argument's compteur is
                        // not used.
                        myExecuteString += "'" + tdi.dashboard + "',";

                        myExecuteString += "'" + tdi.type + "',";

                        myExecuteString += "'" + tdi.mid + "',";

                        myExecuteString += "'" + tdi.order + "',";
                        myExecuteString += "?,";
                        myExecuteString += "?,";
                        myExecuteString += "?,";
                        myExecuteString += "?,";
                        myExecuteString += "?,";
                        myExecuteString += "?);";



                        myCommand = new System.Data.SqlServerCe.SqlCeCommand(myExecuteString); //prepare command

                        myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = tdi.name;
                        myCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = tdi.Param1;
                        myCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = tdi.Param2;
                        myCommand.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = tdi.Param3;
                        myCommand.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = tdi.Param4;
                        myCommand.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = tdi.Param5;



                        myCommand.Connection = myConnection; //add connection in case...
                        myCommand.ExecuteNonQuery(); //execute

                        // Retrieving the Identity column value
                        myExecuteString = "Select @@Identity";
                        myCommand.CommandText = myExecuteString;
                        // Each item gets its key right after its own insert, before the next item
                        // is processed.
                        tdi.compteur = Convert.ToInt32(myCommand.ExecuteScalar());


                        myCommand.Dispose();
                    }
                } // if myconnection!=null
            }
            catch (Exception ex)
            {
                // Only error is set here; no trace is written for the failure.
                error = ex.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close(); //close connection
                    }
                    myConnection.Dispose();
                }
            }
            //test duration of SQL:
            if (TVT.traceDuration)
            {
                sqlDuration = (Environment.TickCount & Int32.MaxValue) - sqlDurationStart;
                TVT.AjouteDebug("TVTDashboardAdd: duration of SQL: " + sqlDuration.ToString() + "ms");
            }
        }
       
       
    }

}
