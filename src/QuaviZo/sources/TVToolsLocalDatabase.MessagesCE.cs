/*
 * Stores message folders and their items in a local SQL Server Compact database. Rows of MMessages
 * form a tree through their level column, and rows of MMessageItems point to a message row through
 * their dashboard column. Every public method opens its own connection, runs its commands, and
 * records any exception message in the shared error field instead of throwing; it then closes and
 * disposes the connection in finally. Inserts read back the new key with @@Identity on the same
 * connection and store it in the object's compteur, which later update and delete calls use to
 * find the row. Deleting a folder goes through a recursive helper that reuses one open connection
 * for the whole subtree.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using System.Data.OleDb;
using ICSharpCode.SharpZipLib.Zip;
using System.Security;
using Microsoft.Win32;
using System.Data.SqlServerCe;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Saves the item list of a message. Items whose compteur is 0 are inserted and receive
        /// their new key, other items update the row with that key, and then each item in ldiD is
        /// deleted by key. Returns true only if at least one insert ran, so an update-only call and
        /// a failing call both return false. Each statement commits on its own, so if one throws,
        /// the items handled before it stay written, the rest are skipped, and the message is left
        /// in error.
        /// </summary>
        public bool TVTMessageItemsUpdateAllCE(TVTMessage dashboard)
        {
            SqlCeConnection myConnection = null;
            // Clearing the sign bit keeps the tick value non-negative, e.g. a raw TickCount of -5
            // becomes 2147483643; the start and end values are masked alike, and their difference
            // is logged as the elapsed milliseconds.
            int t1 = Environment.TickCount & Int32.MaxValue;
            bool reponse = false;
            int i;
            TVTMessageItem user;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string MyString;
                    // A null or empty ldi skips straight to the deletions, so the method can also
                    // carry only pending removals.
                    if (dashboard.ldi != null && dashboard.ldi.Count > 0)
                    {
                        for (i = 0; i < dashboard.ldi.Count; i++)
                        {
                            user = dashboard.ldi[i];
                            string serialized;
                            // Dates are stored as text down to the minute; seconds and fractions
                            // are dropped, so two times within the same minute store identical
                            // text.
                            serialized = user.dt.ToString("yyyy-MM-dd HH:mm");

                            // A compteur of 0 marks an item with no row yet; once the insert below
                            // sets it, a second call with the same object takes the update branch
                            // instead of inserting another row.
                            if (user.compteur == 0)
                            {
                                // The numeric values are written into the SQL text, while name and
                                // the five Param values go through the six ? placeholders.
                                MyString = "INSERT INTO MMessageItems(" + "[dashboard],[type1],[mid],[order1],[name],[Param1],[Param2],[Param3],[Param4],[Param5],[dt]" + ") VALUES (";
                                MyString += "'" + user.dashboard + "',";
                                MyString += "'" + user.type + "',";
                                MyString += "'" + user.mid + "',";
                                MyString += "'" + user.order + "',";
                                MyString += "?,";
                                MyString += "?,";
                                MyString += "?,";
                                MyString += "?,";
                                MyString += "?,";
                                MyString += "?,";
                                MyString += "'" + serialized + "');";
                                System.Data.SqlServerCe.SqlCeCommand myCommand1 = new System.Data.SqlServerCe.SqlCeCommand(MyString);
                                // With ? placeholders the values bind by position, not by the @
                                // names, so these Add calls must stay in the order name, Param1 to
                                // Param5 to match the column list above.
                                myCommand1.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = user.name;
                                myCommand1.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 255).Value = user.Param1;
                                myCommand1.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 255).Value = user.Param2;
                                myCommand1.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 255).Value = user.Param3;
                                myCommand1.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, 255).Value = user.Param4;
                                myCommand1.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, 255).Value = user.Param5;
                                myCommand1.Connection = myConnection;
                                myCommand1.ExecuteNonQuery();

                                // @@Identity gives the last identity value generated on this
                                // connection, so it is run on the same open connection straight
                                // after the insert, reusing the command object.
                                MyString = "Select @@Identity";
                                myCommand1.CommandText = MyString;
                                // Writing the key back into the item is what lets later updates
                                // and deletes find this row.
                                user.compteur = Convert.ToInt32(myCommand1.ExecuteScalar());
                                myCommand1.Dispose();
                                reponse = true;
                            }
                            else
                            {
                                // The update sets the same columns as the insert except dashboard,
                                // so an item keeps its message here; the five Param placeholders
                                // follow name, and the Add calls below keep that order.
                                MyString = "UPDATE MMessageItems SET MMessageItems.[name]=?";
                                MyString += ",MMessageItems.[type1]='" + user.type + "'";
                                MyString += ",MMessageItems.[mid]='" + user.mid + "'";
                                MyString += ",MMessageItems.[order1]='" + user.order + "'";
                                MyString += ",MMessageItems.[Param1]=?";
                                MyString += ",MMessageItems.[Param2]=?";
                                MyString += ",MMessageItems.[Param3]=?";
                                MyString += ",MMessageItems.[Param4]=?";
                                MyString += ",MMessageItems.[Param5]=?";
                                MyString += ",MMessageItems.[dt]='" + serialized + "'";
                                MyString += " WHERE ((MMessageItems.Compteur)=" + user.compteur + ");";
                                // Only the statement text is logged; the placeholder values are
                                // bound separately, so name and the Param values do not appear in
                                // this line.
                                TVT.AjouteDebug("TVTMessageItemUpdate:" + MyString);
                                System.Data.SqlServerCe.SqlCeCommand myCommand1 = new System.Data.SqlServerCe.SqlCeCommand(MyString);
                                myCommand1.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = user.name;
                                myCommand1.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param1;
                                myCommand1.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param2;
                                myCommand1.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param3;
                                myCommand1.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param4;
                                myCommand1.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param5;
                                myCommand1.Connection = myConnection;
                                myCommand1.ExecuteNonQuery();
                                myCommand1.Dispose();
                            }
                        }
                    }
                    // Deletions run after the saves and match only by compteur, so an item listed
                    // in both ldi and ldiD is first written and then removed.
                    if (dashboard.ldiD != null && dashboard.ldiD.Count > 0)
                    {
                        for (i = 0; i < dashboard.ldiD.Count; i++)
                        {
                            user = dashboard.ldiD[i];
                            MyString = "DELETE FROM MMessageItems WHERE (((MMessageItems.compteur)=" + user.compteur + "));";
                            SqlCeCommand myCommand1 = new System.Data.SqlServerCe.SqlCeCommand(MyString);
                            myCommand1.Connection = myConnection;
                            myCommand1.ExecuteNonQuery();
                            myCommand1.Dispose();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are reported only through error and the debug log; the return value
                // alone cannot tell a failure from an update-only save.
                error = ex.Message;
                TVT.AjouteDebug("TVTMessageItemsUpdateAllCE: error:" + error);
            }
            finally
            {
                // The connection stays null if its constructor threw and is not open if Open
                // failed, so both are checked before cleanup.
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            // The logged time covers connection setup, all statements and cleanup, and is written
            // only when tracing is on.
            if (TVT.traceDuration)
            {
                int t2 = Environment.TickCount & Int32.MaxValue;
                int duree = t2 - t1;
                TVT.AjouteDebug("TVTMessageUpdate: duration of SQL: " + duree.ToString() + "ms");
            }
            return reponse;
        }

        /// <summary>
        /// Deletes one item row by its compteur key, with the same connection handling, error
        /// capture and timing as the other methods; callers learn of a failure only through error.
        /// </summary>
        public void TVTMessageItemDeleteCE(int id)
        {
            SqlCeConnection myConnection = null;
            int t1 = Environment.TickCount & Int32.MaxValue;
            string MyString;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // A key that matches no row deletes nothing and leaves error unchanged.
                    MyString = "DELETE FROM MMessageItems WHERE (((MMessageItems.compteur)=" + id + "));";
                    System.Data.SqlServerCe.SqlCeCommand myCommand1 = new System.Data.SqlServerCe.SqlCeCommand(MyString);
                    myCommand1.Connection = myConnection;
                    myCommand1.ExecuteNonQuery();
                    myCommand1.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int t2 = Environment.TickCount & Int32.MaxValue;
                int duree = t2 - t1;
                TVT.AjouteDebug("TVTMessageDelete: duration of SQL: " + duree.ToString() + "ms");
            }
        }

        /// <summary>
        /// Empties the whole item table for every message in one statement; rows in MMessages are
        /// left as they are.
        /// </summary>
        public void TVTMessageItemClearCE()
        {
            SqlCeConnection myConnection = null;
            int t1 = Environment.TickCount & Int32.MaxValue;
            string MyString;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    MyString = "DELETE FROM MMessageItems;";
                    System.Data.SqlServerCe.SqlCeCommand myCommand1 = new System.Data.SqlServerCe.SqlCeCommand(MyString);
                    myCommand1.Connection = myConnection;
                    myCommand1.ExecuteNonQuery();
                    myCommand1.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int t2 = Environment.TickCount & Int32.MaxValue;
                int duree = t2 - t1;
                TVT.AjouteDebug("TVTMessageItemClearCE: duration of SQL: " + duree.ToString() + "ms");
            }
        }

        /// <summary>
        /// Removes every item row whose dashboard column equals the given message's compteur,
        /// leaving the message row in place; the objects in the message's lists are not changed, so
        /// their compteur values still hold the keys of rows now gone.
        /// </summary>
        public void TVTMessageItemDeleteAllCE(TVTMessage dashboard)
        {
            SqlCeConnection myConnection = null;
            int t1 = Environment.TickCount & Int32.MaxValue;
            string MyString;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    MyString = "DELETE FROM MMessageItems WHERE (((MMessageItems.dashboard)=" + dashboard.compteur + "));";
                    System.Data.SqlServerCe.SqlCeCommand myCommand1 = new System.Data.SqlServerCe.SqlCeCommand(MyString);
                    myCommand1.Connection = myConnection;
                    myCommand1.ExecuteNonQuery();
                    myCommand1.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int t2 = Environment.TickCount & Int32.MaxValue;
                int duree = t2 - t1;
                TVT.AjouteDebug("TVTMessageDelete: duration of SQL: " + duree.ToString() + "ms");
            }
        }

        /// <summary>
        /// Inserts one item whatever its current compteur and then overwrites compteur with the new
        /// key; calling it twice with the same object creates two rows, and the object keeps the
        /// second key.
        /// </summary>
        public void TVTMessageItemAddCE(TVTMessageItem user)
        {
            SqlCeConnection myConnection = null;
            int t1 = Environment.TickCount & Int32.MaxValue;
            string MyString;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string serialized;
                    // Year-first, zero-padded text makes string order match time order for rows
                    // written by any of these methods.
                    serialized = user.dt.ToString("yyyy-MM-dd HH:mm");

                    MyString = "INSERT INTO MMessageItems(" + "[dashboard],[type1],[mid],[order1],[name],[Param1],[Param2],[Param3],[Param4],[Param5],[dt]" + ") VALUES (";
                    MyString += "'" + user.dashboard + "',";
                    MyString += "'" + user.type + "',";
                    MyString += "'" + user.mid + "',";
                    MyString += "'" + user.order + "',";
                    MyString += "?,";
                    MyString += "?,";
                    MyString += "?,";
                    MyString += "?,";
                    MyString += "?,";
                    MyString += "?,";
                    MyString += "'" + serialized + "');";
                    System.Data.SqlServerCe.SqlCeCommand myCommand1 = new System.Data.SqlServerCe.SqlCeCommand(MyString);
                    myCommand1.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = user.name;
                    myCommand1.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 255).Value = user.Param1;
                    myCommand1.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 255).Value = user.Param2;
                    myCommand1.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 255).Value = user.Param3;
                    myCommand1.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, 255).Value = user.Param4;
                    myCommand1.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, 255).Value = user.Param5;
                    myCommand1.Connection = myConnection;
                    myCommand1.ExecuteNonQuery();

                    MyString = "Select @@Identity";
                    myCommand1.CommandText = MyString;
                    // If the insert throws, this assignment is never reached and compteur keeps
                    // its old value.
                    user.compteur = Convert.ToInt32(myCommand1.ExecuteScalar());
                    myCommand1.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int t2 = Environment.TickCount & Int32.MaxValue;
                int duree = t2 - t1;
                TVT.AjouteDebug("TVTMessageAdd: duration of SQL: " + duree.ToString() + "ms");
            }
        }

        /// <summary>
        /// Inserts every item of ldi as a new row without looking at compteur, storing each new key
        /// back in its item. Unlike the batch save it does not test ldi for null, so a null list
        /// throws inside the try and only sets error. A failure partway through keeps the rows
        /// already inserted and leaves the later items with their old compteur.
        /// </summary>
        public void TVTMessageItemAddAllCE(TVTMessage dashboard)
        {
            SqlCeConnection myConnection = null;
            int t1 = Environment.TickCount & Int32.MaxValue;
            string MyString;
            int i;

            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    for (i = 0; i < dashboard.ldi.Count; i++)
                    {
                        TVTMessageItem user;
                        user = dashboard.ldi[i];
                        string serialized;
                        serialized = user.dt.ToString("yyyy-MM-dd HH:mm");

                        // Each item gets its own command, created and disposed inside the loop,
                        // while the one connection stays open for the whole batch.
                        MyString = "INSERT INTO MMessageItems(" + "[dashboard],[type1],[mid],[order1],[name],[Param1],[Param2],[Param3],[Param4],[Param5],[dt]" + ") VALUES (";
                        MyString += "'" + user.dashboard + "',";
                        MyString += "'" + user.type + "',";
                        MyString += "'" + user.mid + "',";
                        MyString += "'" + user.order + "',";
                        MyString += "?,";
                        MyString += "?,";
                        MyString += "?,";
                        MyString += "?,";
                        MyString += "?,";
                        MyString += "?,";
                        MyString += "'" + serialized + "');";
                        System.Data.SqlServerCe.SqlCeCommand myCommand1 = new System.Data.SqlServerCe.SqlCeCommand(MyString);
                        myCommand1.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = user.name;
                        myCommand1.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 255).Value = user.Param1;
                        myCommand1.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 255).Value = user.Param2;
                        myCommand1.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 255).Value = user.Param3;
                        myCommand1.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, 255).Value = user.Param4;
                        myCommand1.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, 255).Value = user.Param5;
                        myCommand1.Connection = myConnection;
                        myCommand1.ExecuteNonQuery();

                        MyString = "Select @@Identity";
                        myCommand1.CommandText = MyString;
                        user.compteur = Convert.ToInt32(myCommand1.ExecuteScalar());
                        myCommand1.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int t2 = Environment.TickCount & Int32.MaxValue;
                int duree = t2 - t1;
                TVT.AjouteDebug("TVTMessageAdd: duration of SQL: " + duree.ToString() + "ms");
            }
        }


        /// <summary>
        /// Returns the message rows of one company sorted by name. When the company has none, it
        /// creates a root row named Master Level and returns that as the only entry. Reading uses
        /// the read connection string, and the creating insert switches to the write one. On error
        /// the list built so far is returned, possibly empty.
        /// </summary>
        public List<TVTMessage> getTVTMessageListCE(int company_ID)
        {
            List<TVTMessage> ldt = new List<TVTMessage>();
            SqlCeConnection myConnection = null;
            int t1 = Environment.TickCount & Int32.MaxValue;
            string MyString;
            try
            {
                myConnection = new SqlCeConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // SELECT * ties the mapping below to the table's column order: ordinal 0 is
                    // the key, 1 the company, 2 name, 3 Bdds, 4 level, 5 to 9 the five Param
                    // values and 10 dirType.
                    MyString = "SELECT * FROM MMessages WHERE ((MMessages.company_ID)=" + company_ID + ") ORDER BY MMessages.name;";
                    System.Data.SqlServerCe.SqlCeCommand myCommand1 = new System.Data.SqlServerCe.SqlCeCommand(MyString);
                    myCommand1.Connection = myConnection;
                    System.Data.SqlServerCe.SqlCeDataReader msdr1 = myCommand1.ExecuteReader();
                    while (msdr1.Read())
                    {
                        TVTMessage user = new TVTMessage();
                        // Each column is read only when it is not NULL, so a NULL field leaves
                        // whatever value the new object starts with.
                        if (!msdr1.IsDBNull(0))
                        {
                            user.compteur = msdr1.GetInt32(0);
                        }
                        if (!msdr1.IsDBNull(1))
                        {
                            user.company_ID = msdr1.GetInt32(1);
                        }
                        if (!msdr1.IsDBNull(2))
                        {
                            user.name = msdr1.GetString(2);
                        }
                        if (!msdr1.IsDBNull(3))
                        {
                            user.Bdds = msdr1.GetString(3);
                        }
                        if (!msdr1.IsDBNull(4))
                        {
                            user.level = msdr1.GetInt32(4);
                        }
                        if (!msdr1.IsDBNull(5))
                        {
                            user.Param1 = msdr1.GetString(5);
                        }
                        if (!msdr1.IsDBNull(6))
                        {
                            user.Param2 = msdr1.GetString(6);
                        }
                        if (!msdr1.IsDBNull(7))
                        {
                            user.Param3 = msdr1.GetString(7);
                        }
                        if (!msdr1.IsDBNull(8))
                        {
                            user.Param4 = msdr1.GetString(8);
                        }
                        if (!msdr1.IsDBNull(9))
                        {
                            user.Param5 = msdr1.GetString(9);
                        }
                        if (!msdr1.IsDBNull(10))
                        {
                            user.dirType = msdr1.GetInt32(10);
                        }
                        ldt.Add(user);
                    }
                    // The reader is closed before the connection is closed or replaced below.
                    msdr1.Close();
                    msdr1.Dispose();
                    // Level 0 makes this a top-level entry, since children are found by matching
                    // level to a parent's compteur, and dirType 1 makes the delete helper search
                    // it for children.
                    if (ldt.Count == 0)
                    {
                        // case of the service, add first directoty
                        if (myConnection.State == System.Data.ConnectionState.Open)
                        {
                            myConnection.Close();
                        }
                        myConnection.Dispose();
                        // The read connection is disposed first and a new one opened with the
                        // write string; the finally block then cleans up this second connection.
                        myConnection = new SqlCeConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();
                            MyString = "INSERT INTO MMessages(" + "[name],[level],[dirType],[company_ID]" + ") VALUES (";
                            MyString += "?,";
                            MyString += "'0',";
                            MyString += "'1',";
                            MyString += "'" + company_ID + "');";
                            myCommand1 = new System.Data.SqlServerCe.SqlCeCommand(MyString);
                            // The name parameter is declared with length 50 here, which fits the
                            // fixed root name.
                            myCommand1.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 50).Value = "Master Level";
                            myCommand1.Connection = myConnection;
                            myCommand1.ExecuteNonQuery();

                            MyString = "Select @@Identity";
                            myCommand1.CommandText = MyString;
                            // The returned root is filled from the same constants written above
                            // plus the read-back key, so no second select is needed.
                            TVTMessage user;
                            user = new TVTMessage();
                            user.compteur = Convert.ToInt32(myCommand1.ExecuteScalar());
                            user.level = 0;
                            user.dirType = 1;
                            user.name = "Master Level";
                            user.company_ID = company_ID;
                            ldt.Add(user);
                            myCommand1.Dispose();
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                error = ex.Message;
                TVT.AjouteDebug("getTVTMessageListCE: error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int t2 = Environment.TickCount & Int32.MaxValue;
                int duree = t2 - t1;
                TVT.AjouteDebug("getTVTMessageList: duration of SQL: " + duree.ToString() + "ms");
            }
            return ldt;
        }

        /// <summary>
        /// Overwrites a message row's name, Bdds, level, dirType and five Param values, matching on
        /// compteur; company_ID is not in the update, so the row stays with its company.
        /// </summary>
        public void TVTMessageUpdateCE(TVTMessage user)
        {
            SqlCeConnection myConnection = null;
            int t1 = Environment.TickCount & Int32.MaxValue;
            string MyString;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // The seven ? placeholders bind by position: name, Bdds, then Param1 to
                    // Param5, which is exactly the order of the Add calls below.
                    MyString = "UPDATE MMessages SET MMessages.[name]=?,MMessages.[Bdds]=?";
                    MyString += ",MMessages.[Level]='" + user.level + "'";
                    MyString += ",MMessages.[dirType]='" + user.dirType + "'";
                    MyString += ",MMessages.[Param1]=?";
                    MyString += ",MMessages.[Param2]=?";
                    MyString += ",MMessages.[Param3]=?";
                    MyString += ",MMessages.[Param4]=?";
                    MyString += ",MMessages.[Param5]=?";
                    MyString += " WHERE ((MMessages.Compteur)=" + user.compteur + ");";
                    // The debug line shows the statement with placeholders; the bound text values
                    // are not included.
                    TVT.AjouteDebug("TVTMessageUpdate:" + MyString);
                    System.Data.SqlServerCe.SqlCeCommand myCommand1 = new System.Data.SqlServerCe.SqlCeCommand(MyString);
                    myCommand1.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = user.name;
                    myCommand1.Parameters.Add("@Bdds", System.Data.SqlDbType.NVarChar, 255).Value = user.Bdds;
                    myCommand1.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param1;
                    myCommand1.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param2;
                    myCommand1.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param3;
                    myCommand1.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param4;
                    myCommand1.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param5;
                    myCommand1.Connection = myConnection;
                    myCommand1.ExecuteNonQuery();
                    myCommand1.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int t2 = Environment.TickCount & Int32.MaxValue;
                int duree = t2 - t1;
                TVT.AjouteDebug("TVTMessageUpdate: duration of SQL: " + duree.ToString() + "ms");
            }
        }

        /// <summary>
        /// Deletes one message and, when dirType is 1, every message whose level equals its id,
        /// then their children in turn, to any depth, on the caller's open connection. Children are
        /// deleted before their parent, and for each message its items go before its own row.
        /// Exceptions are not caught here and pass up to the caller, with the rows deleted so far
        /// staying deleted.
        /// </summary>
        public void TVTMessageDelete1CE(ref SqlCeConnection myConnection, int id, int dirType)
        {
            string MyString;
            if (dirType == 1)
            {
                // is a directory
                List<int> ldi = new List<int>();
                // Children are found through their level column holding this message's compteur.
                MyString = "SELECT * FROM MMessages WHERE ((MMessages.level)=" + id + ");";
                System.Data.SqlServerCe.SqlCeCommand myCommand2 = new System.Data.SqlServerCe.SqlCeCommand(MyString);
                myCommand2.Connection = myConnection;
                System.Data.SqlServerCe.SqlCeDataReader msdr2 = myCommand2.ExecuteReader();
                while (msdr2.Read())
                {
                    int id2 = 0;
                    if (!msdr2.IsDBNull(0))
                    {
                        id2 = msdr2.GetInt32(0);
                    }

                    // A NULL or zero key is skipped, so no recursive call is made for id 0.
                    if (id2 != 0)
                    {
                        ldi.Add(id2);
                    }

                }
                // The ids are collected and the reader closed before recursing, so no reader stays
                // open while the nested selects and deletes run on the same connection.
                msdr2.Close();
                msdr2.Dispose();
                // delete all files in the directory
                for (int z = 0; z < ldi.Count; z++)
                {
                    // The same dirType is passed down, so each child is searched for its own
                    // children whatever its stored dirType; a leaf simply finds none.
                    TVTMessageDelete1CE(ref myConnection, ldi[z], dirType);
                }
            }
            // The message's items are removed before the message row itself, keeping
            // children-before-parent order at this last level too.
            MyString = "DELETE FROM MMessageItems WHERE (((MMessageItems.dashboard)=" + id + "));";
            System.Data.SqlServerCe.SqlCeCommand myCommand1 = new System.Data.SqlServerCe.SqlCeCommand(MyString);
            myCommand1.Connection = myConnection;
            myCommand1.ExecuteNonQuery();
            myCommand1.Dispose();
            MyString = "DELETE FROM MMessages WHERE (((MMessages.Compteur)=" + id + "));";
            myCommand1 = new System.Data.SqlServerCe.SqlCeCommand(MyString);
            myCommand1.Connection = myConnection;
            myCommand1.ExecuteNonQuery();
            myCommand1.Dispose();
        }

        /// <summary>
        /// Opens a write connection and hands it to the recursive helper, so the whole subtree is
        /// removed over one connection; any exception from the helper is caught here and stored in
        /// error, and the deletions already made are kept.
        /// </summary>
        public void TVTMessageDeleteCE(int id, int dirType)
        {
            SqlCeConnection myConnection = null;
            int t1 = Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    TVTMessageDelete1CE(ref myConnection, id, dirType);
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int t2 = Environment.TickCount & Int32.MaxValue;
                int duree = t2 - t1;
                TVT.AjouteDebug("TVTMessageDelete: duration of SQL: " + duree.ToString() + "ms");
            }
        }

        /// <summary>
        /// Inserts a new message row and stores the new key in user.compteur. The company written
        /// comes from the company_ID argument; the object's own company_ID field is neither read
        /// nor set.
        /// </summary>
        public void TVTMessageAddCE(TVTMessage user, int company_ID)
        {
            SqlCeConnection myConnection = null;
            int t1 = Environment.TickCount & Int32.MaxValue;
            string MyString;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    MyString = "INSERT INTO MMessages(" + "[company_ID],[name],[Bdds],[Level],[dirType],[Param1],[Param2],[Param3],[Param4],[Param5]" + ") VALUES (";
                    MyString += "'"+ company_ID +"',";
                    // Of the ten values, company, level and dirType are written into the text, and
                    // the other seven use ? placeholders bound in order as name, Bdds, then Param1
                    // to Param5.
                    MyString += "?,";
                    MyString += "?,";
                    MyString += "'" + user.level + "',";
                    MyString += "'" + user.dirType + "',";
                    MyString += "?,";
                    MyString += "?,";
                    MyString += "?,";
                    MyString += "?,";
                    MyString += "?);";
                    System.Data.SqlServerCe.SqlCeCommand myCommand1 = new System.Data.SqlServerCe.SqlCeCommand(MyString);
                    myCommand1.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = user.name;
                    myCommand1.Parameters.Add("@Bdds", System.Data.SqlDbType.NVarChar, 255).Value = user.Bdds;

                    myCommand1.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 255).Value = user.Param1;
                    myCommand1.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 255).Value = user.Param2;
                    myCommand1.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 255).Value = user.Param3;
                    myCommand1.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, 255).Value = user.Param4;
                    myCommand1.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, 255).Value = user.Param5;
                    myCommand1.Connection = myConnection;
                    myCommand1.ExecuteNonQuery();

                    // Read back on the same connection right after the insert, so the identity
                    // returned is the one this insert generated.
                    MyString = "Select @@Identity";
                    myCommand1.CommandText = MyString;
                    user.compteur = Convert.ToInt32(myCommand1.ExecuteScalar());
                    myCommand1.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int t2 = Environment.TickCount & Int32.MaxValue;
                int duree = t2 - t1;
                TVT.AjouteDebug("TVTMessageAdd: duration of SQL: " + duree.ToString() + "ms");
            }
        }

    }
}
