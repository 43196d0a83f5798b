/*
 * Writes and reads the Room and Site tables of a SQL Server Compact database for Batiment and Room
 * objects. Each method opens its own SqlCeConnection, runs its commands and then closes and
 * disposes that connection in a finally block, so no connection is shared between calls. Write
 * methods use myConnectionString and the read method uses myConnectionStringRead. Exceptions do
 * not propagate: the message is stored in the error field, and some methods also log it through
 * TVT.AjouteDebug. Inserts read the new key back with Select @@Identity into the object's id, and
 * updates and single-row deletes match rows on the compteur column. getBatimentCE loads the Site
 * rows first and only then calls getRoomCE for each building.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;

using System.Data.SqlServerCe;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Saves every Room of the building over one connection. A room whose id is 0 is inserted
        /// and gets the building's id and its new key written back. Any other room updates the row
        /// whose compteur equals its id. Returns true only if at least one insert ran, so a list of
        /// updates alone, a null or empty Rooms list, or a failure before the first insert all
        /// return false.
        /// </summary>
        public bool RoomUpdateAllCE(Batiment site)
        {
            System.Data.SqlServerCe.SqlCeConnection myConnection = null;
            // Clearing the sign bit keeps the start tick in 0..Int32.MaxValue even when TickCount
            // is negative; for example a TickCount of -5 becomes 2147483643. The same mask is
            // applied when the duration is computed at the end.
            int startTick = Environment.TickCount & Int32.MaxValue;
            bool returnValue = false;

            // An exception from any room ends the whole loop. Rooms handled before it stay
            // written, later rooms are skipped, and the message lands in error.
            try
            {
                myConnection = new System.Data.SqlServerCe.SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // A null or empty Rooms list skips the loop, so the connection is only opened
                    // and closed and the method returns false.
                    if ((site.Rooms != null) && (site.Rooms.Count > 0))
                    {
                        for (int i = 0; i < site.Rooms.Count; i++)
                        {
                            Room room = site.Rooms[i];

                            // An id of 0 marks a room with no row yet. After the insert below, it
                            // holds the key read back from the database, so a later save of the
                            // same object takes the update branch.
                            if (room.id == 0)
                            {
                                // ADD
                                room.site = site.id;

                                // The ? markers are filled by position from the parameters added
                                // below. The twelve Add calls must therefore stay in the marker
                                // order: name, Description, calendarName, calendarID, user,
                                // password, logo, then Param1 to Param5.
                                string stringC = "INSERT INTO Room([site],[name],[Description],[calendarName],[calendarID],[user],[password],[type],[capacity],[Flags1],[Flags2],[logoID],[logo],[mid],[order],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";
                                stringC = stringC + "'" + site.id + "',";
                                stringC = stringC + "?,";
                                stringC = stringC + "?,";
                                stringC = stringC + "?,";
                                stringC = stringC + "?,";
                                stringC = stringC + "?,";
                                stringC = stringC + "?,";
                                // Numeric and flag fields are written inline as quoted text; for
                                // example a capacity of 12 becomes '12' in the VALUES list, and
                                // the database converts it to the column type.
                                stringC = stringC + "'" + room.type + "',";
                                stringC = stringC + "'" + room.capacity + "',";
                                stringC = stringC + "'" + room.Flags1 + "',";
                                stringC = stringC + "'" + room.Flags2 + "',";
                                stringC = stringC + "'" + room.logoID + "',";
                                stringC = stringC + "?,";
                                stringC = stringC + "'" + room.mid + "',";
                                stringC = stringC + "'" + room.order + "',";
                                stringC = stringC + "?,";
                                stringC = stringC + "?,";
                                stringC = stringC + "?,";
                                stringC = stringC + "?,";
                                stringC = stringC + "?);";

                                System.Data.SqlServerCe.SqlCeCommand cmdInsert = new System.Data.SqlServerCe.SqlCeCommand(stringC);
                                // Text fields go through parameters with NVarChar sizes of 255 or
                                // 4000, so quotes inside a name or description need no escaping in
                                // the SQL string.
                                cmdInsert.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = room.name;
                                cmdInsert.Parameters.Add("@Description", System.Data.SqlDbType.NVarChar, 4000).Value = room.description;
                                cmdInsert.Parameters.Add("@calendarName", System.Data.SqlDbType.NVarChar, 255).Value = room.calendarName;
                                cmdInsert.Parameters.Add("@calendarID", System.Data.SqlDbType.NVarChar, 255).Value = room.calendarId;
                                cmdInsert.Parameters.Add("@user", System.Data.SqlDbType.NVarChar, 255).Value = room.user;
                                cmdInsert.Parameters.Add("@password", System.Data.SqlDbType.NVarChar, 255).Value = room.password;
                                cmdInsert.Parameters.Add("@logo", System.Data.SqlDbType.NVarChar, 255).Value = room.logo;
                                cmdInsert.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 4000).Value = room.Param1;
                                cmdInsert.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 4000).Value = room.Param2;
                                cmdInsert.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 4000).Value = room.Param3;
                                cmdInsert.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, 4000).Value = room.Param4;
                                cmdInsert.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, 4000).Value = room.Param5;

                                cmdInsert.Connection = myConnection;
                                cmdInsert.ExecuteNonQuery();

                                // The same command is reused on the still-open connection because
                                // @@Identity returns the last identity value generated on this
                                // connection. It must run right after the INSERT and before the
                                // connection closes.
                                stringC = "Select @@Identity";
                                cmdInsert.CommandText = stringC;
                                // The key is written into the Room object the caller holds, so the
                                // caller's Rooms list carries the database ids after the call.
                                room.id = Convert.ToInt32(cmdInsert.ExecuteScalar());
                                cmdInsert.Dispose();

                                // Only this branch sets returnValue, so the result means at least
                                // one room was inserted, not that every room was saved.
                                returnValue = true;
                            }
                            else
                            {
                                // UPDATE
                                string stringC = "UPDATE Room SET Room.[name]=?";
                                stringC = stringC + ",Room.[Description]=?";
                                stringC = stringC + ",Room.[calendarName]=?";
                                stringC = stringC + ",Room.[calendarID]=?";
                                stringC = stringC + ",Room.[user]=?";
                                stringC = stringC + ",Room.[password]=?";
                                // As in the insert, the twelve ? markers bind by position to the
                                // Add calls below, and type, capacity, Flags1, Flags2, logoID, mid
                                // and order are inlined as quoted text.
                                stringC = stringC + ",Room.[type]='" + room.type + "'";
                                stringC = stringC + ",Room.[capacity]='" + room.capacity + "'";
                                stringC = stringC + ",Room.[Flags1]='" + room.Flags1 + "'";
                                stringC = stringC + ",Room.[Flags2]='" + room.Flags2 + "'";
                                stringC = stringC + ",Room.[logoID]='" + room.logoID + "'";
                                stringC = stringC + ",Room.[logo]=?";
                                stringC = stringC + ",Room.[mid]='" + room.mid + "'";
                                stringC = stringC + ",Room.[order]='" + room.order + "'";
                                stringC = stringC + ",Room.[Param1]=?";
                                stringC = stringC + ",Room.[Param2]=?";
                                stringC = stringC + ",Room.[Param3]=?";
                                stringC = stringC + ",Room.[Param4]=?";
                                stringC = stringC + ",Room.[Param5]=?";
                                // The row is matched by compteur against room.id. When no row has
                                // that key, ExecuteNonQuery affects zero rows and nothing here
                                // reports it.
                                stringC = stringC + " WHERE ((Room.compteur)=" + room.id + ");";
                                // The logged SQL shows the inlined values but only ? for the
                                // parameterized fields, so names, passwords and Param texts do not
                                // appear in the debug output.
                                TVT.AjouteDebug("RoomUpdateAllCE:" + stringC);

                                System.Data.SqlServerCe.SqlCeCommand cmdInsert = new System.Data.SqlServerCe.SqlCeCommand(stringC);
                                cmdInsert.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = room.name;
                                cmdInsert.Parameters.Add("@Description", System.Data.SqlDbType.NVarChar, 4000).Value = room.description;
                                cmdInsert.Parameters.Add("@calendarName", System.Data.SqlDbType.NVarChar, 255).Value = room.calendarName;
                                cmdInsert.Parameters.Add("@calendarID", System.Data.SqlDbType.NVarChar, 255).Value = room.calendarId;
                                cmdInsert.Parameters.Add("@user", System.Data.SqlDbType.NVarChar, 255).Value = room.user;
                                cmdInsert.Parameters.Add("@password", System.Data.SqlDbType.NVarChar, 255).Value = room.password;
                                cmdInsert.Parameters.Add("@logo", System.Data.SqlDbType.NVarChar, 255).Value = room.logo;
                                cmdInsert.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 4000).Value = room.Param1;
                                cmdInsert.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 4000).Value = room.Param2;
                                cmdInsert.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 4000).Value = room.Param3;
                                cmdInsert.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, 4000).Value = room.Param4;
                                cmdInsert.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, 4000).Value = room.Param5;

                                cmdInsert.Connection = myConnection;
                                cmdInsert.ExecuteNonQuery();
                                cmdInsert.Dispose();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // error is only assigned in catch blocks and never reset on success, so a message
                // from an earlier call can remain after a later successful call.
                this.error = ex.Message;
                TVT.AjouteDebug("RoomUpdateAllCE error:" + this.error);
            }
            finally
            {
                // Runs on both success and failure. Close is skipped when Open itself failed, and
                // Dispose follows in either case.
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            // The duration is taken after the connection is closed, so it covers opening, every
            // command and closing; for example a start of 1000 and an end of 1250 logs 250ms.
            if (TVT.traceDuration)
            {
                // calcul durée d'exécution SQL
                int delta = (Environment.TickCount & Int32.MaxValue) - startTick;
                TVT.AjouteDebug("RoomUpdateAllCE: duration of SQL: " + delta + "ms");
            }

            return (returnValue);
        }



        /// <summary>
        /// Deletes the one Room row whose compteur equals id; an id with no row deletes nothing. A
        /// failure is only stored in error and not logged.
        /// </summary>
        public void RoomDeleteCE(int id)
        {
            System.Data.SqlServerCe.SqlCeConnection myConnection = null;
            int startTick = Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new System.Data.SqlServerCe.SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // id is an int and is formatted straight into the SQL; for example id 42 gives
                    // DELETE FROM Room WHERE (((Room.compteur)=42));
                    string stringC = "DELETE FROM Room WHERE (((Room.compteur)=" + id + "));";

                    System.Data.SqlServerCe.SqlCeCommand cmdInsert = new System.Data.SqlServerCe.SqlCeCommand(stringC);

                    cmdInsert.Connection = myConnection;
                    cmdInsert.ExecuteNonQuery();

                    cmdInsert.Dispose();
                }
            }
            catch (Exception ex)
            {
                this.error = ex.Message;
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
                // calcul durée d'exécution SQL
                int delta = (Environment.TickCount & Int32.MaxValue) - startTick;
                TVT.AjouteDebug("RoomDeleteCE: duration of SQL: " + delta + "ms");
            }
        }

        /// <summary>
        /// Removes every Room row whose site column equals site.id, the value the batch methods
        /// write into each room's site. The Rooms list on the object is left as it is.
        /// </summary>
        public void RoomDeleteAllCE(Batiment site)
        {
            System.Data.SqlServerCe.SqlCeConnection myConnection = null;
            int startTick = Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new System.Data.SqlServerCe.SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // site.id is formatted into the SQL; for example a site id of 7 deletes every
                    // Room row with site 7, whatever their compteur.
                    string stringC = "DELETE FROM Room WHERE (((Room.site)=" + site.id + "));";

                    System.Data.SqlServerCe.SqlCeCommand cmdInsert = new System.Data.SqlServerCe.SqlCeCommand(stringC);

                    cmdInsert.Connection = myConnection;
                    cmdInsert.ExecuteNonQuery();

                    cmdInsert.Dispose();
                }
            }
            catch (Exception ex)
            {
                this.error = ex.Message;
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
                // calcul durée d'exécution SQL
                int delta = (Environment.TickCount & Int32.MaxValue) - startTick;
                TVT.AjouteDebug("RoomDeleteAllCE: duration of SQL: " + delta + "ms");
            }
        }


        /// <summary>
        /// Inserts one Room using the site value already set on it, whereas the batch methods
        /// overwrite site from the building. It then stores the new key in the room's id.
        /// </summary>
        public void RoomAddCE(Room user)
        {
            System.Data.SqlServerCe.SqlCeConnection myConnection = null;
            int startTick = Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new System.Data.SqlServerCe.SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // The ? markers bind by position to the twelve Add calls below, in the same
                    // order as in RoomUpdateAllCE.
                    string stringC = "INSERT INTO Room([site],[name],[Description],[calendarName],[calendarID],[user],[password],[type],[capacity],[Flags1],[Flags2],[logoID],[logo],[mid],[order],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";
                    stringC = stringC + "'" + user.site + "',";
                    stringC = stringC + "?,";
                    stringC = stringC + "?,";
                    stringC = stringC + "?,";
                    stringC = stringC + "?,";
                    stringC = stringC + "?,";
                    stringC = stringC + "?,";
                    stringC = stringC + "'" + user.type + "',";
                    stringC = stringC + "'" + user.capacity + "',";
                    stringC = stringC + "'" + user.Flags1 + "',";
                    stringC = stringC + "'" + user.Flags2 + "',";
                    stringC = stringC + "'" + user.logoID + "',";
                    stringC = stringC + "?,";
                    stringC = stringC + "'" + user.mid + "',";
                    stringC = stringC + "'" + user.order + "',";
                    stringC = stringC + "?,";
                    stringC = stringC + "?,";
                    stringC = stringC + "?,";
                    stringC = stringC + "?,";
                    stringC = stringC + "?);";

                    System.Data.SqlServerCe.SqlCeCommand cmdInsert = new System.Data.SqlServerCe.SqlCeCommand(stringC);
                    cmdInsert.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = user.name;
                    cmdInsert.Parameters.Add("@Description", System.Data.SqlDbType.NVarChar, 4000).Value = user.description;
                    cmdInsert.Parameters.Add("@calendarName", System.Data.SqlDbType.NVarChar, 255).Value = user.calendarName;
                    cmdInsert.Parameters.Add("@calendarID", System.Data.SqlDbType.NVarChar, 255).Value = user.calendarId;
                    cmdInsert.Parameters.Add("@user", System.Data.SqlDbType.NVarChar, 255).Value = user.user;
                    cmdInsert.Parameters.Add("@password", System.Data.SqlDbType.NVarChar, 255).Value = user.password;
                    cmdInsert.Parameters.Add("@logo", System.Data.SqlDbType.NVarChar, 255).Value = user.logo;
                    cmdInsert.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param1;
                    cmdInsert.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param2;
                    cmdInsert.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param3;
                    cmdInsert.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param4;
                    cmdInsert.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param5;

                    cmdInsert.Connection = myConnection;
                    cmdInsert.ExecuteNonQuery();

                    // @@Identity is read on the same open connection right after the insert, so it
                    // returns the key of the row just added.
                    stringC = "Select @@Identity";
                    cmdInsert.CommandText = stringC;
                    user.id = Convert.ToInt32(cmdInsert.ExecuteScalar());
                    cmdInsert.Dispose();
                }
            }
            catch (Exception ex)
            {
                this.error = ex.Message;
                TVT.AjouteDebug("RoomAddCE: error:" + this.error);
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
                // calcul durée d'exécution SQL
                int delta = (Environment.TickCount & Int32.MaxValue) - startTick;
                TVT.AjouteDebug("RoomAddCE: duration of SQL: " + delta + "ms");
            }
        }

        /// <summary>
        /// Inserts every room of the building whatever its current id. A room that already has a
        /// row is added again as a new row, and its id is replaced by the new key.
        /// </summary>
        public void RoomAddAllCE(Batiment site)
        {
            System.Data.SqlServerCe.SqlCeConnection myConnection = null;
            int startTick = Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new System.Data.SqlServerCe.SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // site.Rooms is not checked for null here. A null list throws inside the try
                    // and ends in the catch with only error set.
                    for (int i = 0; i < site.Rooms.Count; i++)
                    {
                        Room user = site.Rooms[i];
                        // The building's id is copied into each room first, so the site column
                        // written below matches the in-memory room.
                        user.site = site.id;
                        string stringC = "INSERT INTO Room([site],[name],[Description],[calendarName],[calendarID],[user],[password],[type],[capacity],[Flags1],[Flags2],[logoID],[logo],[mid],[order],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";
                        stringC = stringC + "'" + user.site + "',";
                        stringC = stringC + "?,";
                        stringC = stringC + "?,";
                        stringC = stringC + "?,";
                        stringC = stringC + "?,";
                        stringC = stringC + "?,";
                        stringC = stringC + "?,";
                        stringC = stringC + "'" + user.type + "',";
                        stringC = stringC + "'" + user.capacity + "',";
                        stringC = stringC + "'" + user.Flags1 + "',";
                        stringC = stringC + "'" + user.Flags2 + "',";
                        stringC = stringC + "'" + user.logoID + "',";
                        stringC = stringC + "?,";
                        stringC = stringC + "'" + user.mid + "',";
                        stringC = stringC + "'" + user.order + "',";
                        stringC = stringC + "?,";
                        stringC = stringC + "?,";
                        stringC = stringC + "?,";
                        stringC = stringC + "?,";
                        stringC = stringC + "?);";

                        System.Data.SqlServerCe.SqlCeCommand cmdInsert = new System.Data.SqlServerCe.SqlCeCommand(stringC);
                        cmdInsert.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = user.name;
                        cmdInsert.Parameters.Add("@Description", System.Data.SqlDbType.NVarChar, 4000).Value = user.description;
                        cmdInsert.Parameters.Add("@calendarName", System.Data.SqlDbType.NVarChar, 255).Value = user.calendarName;
                        cmdInsert.Parameters.Add("@calendarID", System.Data.SqlDbType.NVarChar, 255).Value = user.calendarId;
                        cmdInsert.Parameters.Add("@user", System.Data.SqlDbType.NVarChar, 255).Value = user.user;
                        cmdInsert.Parameters.Add("@password", System.Data.SqlDbType.NVarChar, 255).Value = user.password;
                        cmdInsert.Parameters.Add("@logo", System.Data.SqlDbType.NVarChar, 255).Value = user.logo;
                        cmdInsert.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param1;
                        cmdInsert.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param2;
                        cmdInsert.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param3;
                        cmdInsert.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param4;
                        cmdInsert.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param5;

                        cmdInsert.Connection = myConnection;
                        cmdInsert.ExecuteNonQuery();

                        stringC = "Select @@Identity";
                        cmdInsert.CommandText = stringC;
                        // Each room's id is replaced in turn, so after a failure partway through,
                        // only the rooms before the failing one hold new keys.
                        user.id = Convert.ToInt32(cmdInsert.ExecuteScalar());
                        cmdInsert.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception stops the loop without logging. Rooms already inserted stay in the
                // table and later rooms are not written.
                this.error = ex.Message;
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
                // calcul durée d'exécution SQL
                int delta = (Environment.TickCount & Int32.MaxValue) - startTick;
                TVT.AjouteDebug("RoomAddAllCE: duration of SQL: " + delta + "ms");
            }
        }

        // read the Batiments of a bookingElt, then their Rooms
        public List<Batiment> getBatimentCE(int bookingElt)
        {
            // Returns the buildings of one bookingElt sorted by name, each with Rooms filled by
            // getRoomCE. On failure it returns the buildings read so far, possibly none, without
            // loading their rooms.
            List<Batiment> list = new List<Batiment>();
            System.Data.SqlServerCe.SqlCeConnection myConnection = null;
            int startTick = Environment.TickCount & Int32.MaxValue;
            bool returnValue = false;

            try
            {
                // Reading uses myConnectionStringRead rather than the connection string the write
                // methods use.
                myConnection = new System.Data.SqlServerCe.SqlCeConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // SELECT * means the columns are read by position 0 to 10 below, so the first
                    // eleven columns of Site must stay in the order these reads expect.
                    string stringC = "SELECT * FROM Site WHERE ((Site.bookingElt)=" + bookingElt + ") ORDER BY Site.name;";

                    SqlCeCommand cmdList = new SqlCeCommand(stringC);
                    cmdList.Connection = myConnection;
                    SqlCeDataReader rdrList = cmdList.ExecuteReader();

                    while (rdrList.Read())
                    {
                        Batiment entity = new Batiment();
                        // Each column is checked for DBNull before it is read, so a null column
                        // leaves that Batiment field at the value the new object starts with.
                        if (!rdrList.IsDBNull(0))
                        {
                            entity.id = rdrList.GetInt32(0);
                        }
                        if (!rdrList.IsDBNull(1))
                        {
                            entity.bookingElt = rdrList.GetInt32(1);
                        }
                        if (!rdrList.IsDBNull(2))
                        {
                            entity.name = rdrList.GetString(2);
                        }
                        if (!rdrList.IsDBNull(3))
                        {
                            entity.description = rdrList.GetString(3);
                        }
                        if (!rdrList.IsDBNull(4))
                        {
                            entity.Flags1 = rdrList.GetInt32(4);
                        }

                        if (!rdrList.IsDBNull(5))
                        {
                            entity.Flags2 = rdrList.GetInt32(5);
                        }
                        if (!rdrList.IsDBNull(6))
                        {
                            entity.Param1 = rdrList.GetString(6);
                        }
                        if (!rdrList.IsDBNull(7))
                        {
                            entity.Param2 = rdrList.GetString(7);
                        }
                        if (!rdrList.IsDBNull(8))
                        {
                            entity.Param3 = rdrList.GetString(8);
                        }
                        if (!rdrList.IsDBNull(9))
                        {
                            entity.Param4 = rdrList.GetString(9);
                        }
                        if (!rdrList.IsDBNull(10))
                        {
                            entity.Param5 = rdrList.GetString(10);
                        }
                        list.Add(entity);
                    }
                    // The reader is closed and disposed before the connection is closed in
                    // finally.
                    rdrList.Close();
                    rdrList.Dispose();
                    // returnValue is set only after every row has been read without an exception,
                    // and it controls whether rooms are loaded below.
                    returnValue = true;
                }
            }
            catch (Exception ex)
            {
                this.error = ex.Message;
                TVT.AjouteDebug("getBatimentCE: error=" + this.error);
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
                // calcul durée d'exécution SQL
                int delta = (Environment.TickCount & Int32.MaxValue) - startTick;
                TVT.AjouteDebug("getBatimentCE: duration of SQL: " + delta + "ms");
            }
            // Rooms are loaded after this connection has been closed, one getRoomCE call per
            // building, so each building's rooms come from a separate call.
            if (returnValue && (list != null) && (list.Count > 0))
            {
                for (int i = 0; i < list.Count; i++)
                {
                    list[i].Rooms = getRoomCE(list[i].id);
                }
            }
            return (list);
        }

        /// <summary>
        /// Rewrites name, Description, Flags1, Flags2 and Param1 to Param5 of the Site row whose
        /// compteur equals user.id. bookingElt and the building's rooms are not changed.
        /// </summary>
        public void BatimentUpdateCE(Batiment user)
        {
            System.Data.SqlServerCe.SqlCeConnection myConnection = null;
            int startTick = Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new System.Data.SqlServerCe.SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // The seven ? markers bind by position to the seven Add calls below: name,
                    // Description, then Param1 to Param5. Flags1 and Flags2 are inlined as quoted
                    // text.
                    string stringC = "UPDATE Site SET Site.[name]=?,Site.[Description]=?";
                    stringC = stringC + ",Site.[Flags1]='" + user.Flags1 + "'";
                    stringC = stringC + ",Site.[Flags2]='" + user.Flags2 + "'";
                    stringC = stringC + ",Site.[Param1]=?";
                    stringC = stringC + ",Site.[Param2]=?";
                    stringC = stringC + ",Site.[Param3]=?";
                    stringC = stringC + ",Site.[Param4]=?";
                    stringC = stringC + ",Site.[Param5]=?";
                    // When no Site row has compteur equal to user.id, the UPDATE changes nothing
                    // and no error is raised.
                    stringC = stringC + " WHERE ((Site.compteur)=" + user.id + ");";
                    TVT.AjouteDebug("BatimentUpdateCE:" + stringC);

                    System.Data.SqlServerCe.SqlCeCommand cmdInsert = new System.Data.SqlServerCe.SqlCeCommand(stringC);
                    cmdInsert.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = user.name;
                    cmdInsert.Parameters.Add("@Description", System.Data.SqlDbType.NVarChar, 4000).Value = user.description;
                    cmdInsert.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param1;
                    cmdInsert.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param2;
                    cmdInsert.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param3;
                    cmdInsert.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param4;
                    cmdInsert.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param5;

                    cmdInsert.Connection = myConnection;
                    cmdInsert.ExecuteNonQuery();
                    cmdInsert.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Unlike the delete and batch-insert methods, this method also logs the failure
                // message through AjouteDebug.
                this.error = ex.Message;
                TVT.AjouteDebug("BatimentUpdateCE error:" + this.error);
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
                // calcul durée d'exécution SQL
                int delta = (Environment.TickCount & Int32.MaxValue) - startTick;
                TVT.AjouteDebug("BatimentUpdateCE: duration of SQL: " + delta + "ms");
            }
        }
    }
}
