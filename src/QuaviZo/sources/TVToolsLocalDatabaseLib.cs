/*
 * Reads and writes dashboard entries in the Applications table, plus their linked ApplicationItems
 * rows and Room records, in a local SQL Server Compact database. Every public method opens its own
 * connection and closes and disposes it in a finally block. Read queries use
 * myConnectionStringRead and writes use myConnectionString. An exception is never rethrown: its
 * message goes into the shared error field, and callers get an empty or partial list, or an object
 * left unchanged. Elapsed time is logged through TVT.AjouteDebug when TVT.traceDuration is set.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Data;
using System.Data.SqlServerCe;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Returns the Applications rows of one company, ordered by name. If the company has none,
        /// it inserts a root folder named "Master Level" and returns that one row, so a caller
        /// always gets at least one entry unless an exception occurs.
        /// </summary>
        public List<TVTDashboard> getTVTDashboardListCE(int company_ID)
        {
            List<TVTDashboard> liste = new List<TVTDashboard>();

            SqlCeConnection myConnection = null;

            // Masking with Int32.MaxValue clears the sign bit of TickCount, so start and end
            // readings stay non-negative before they are subtracted.
            int elapsed, startTime = Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new SqlCeConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();    // connection must be open for using parameters insert [string]

                    // company_ID is an int, so putting it straight into the SQL text yields only
                    // digits.
                    string sql = "SELECT * FROM Applications WHERE ((Applications.company_ID)=" + company_ID + ") ORDER BY Applications.name;";

                    SqlCeCommand command = new SqlCeCommand(sql);

                    command.Connection = myConnection;

                    SqlCeDataReader reader = command.ExecuteReader();

                    // Columns are read by position, not by name: 0 compteur, 1 company_ID, 2 name,
                    // 3 Bdds, 4 level, 5 to 9 Param1 to Param5, 10 dirType. A change to the
                    // table's column order must be matched here. A NULL column leaves the default
                    // value of the new object.
                    while (reader.Read())
                    {
                        TVTDashboard user = new TVTDashboard();

                        if (!reader.IsDBNull(0)) user.compteur = reader.GetInt32(0);
                        if (!reader.IsDBNull(1)) user.company_ID = reader.GetInt32(1);
                        if (!reader.IsDBNull(2)) user.name = reader.GetString(2);
                        if (!reader.IsDBNull(3)) user.Bdds = reader.GetString(3);
                        if (!reader.IsDBNull(4)) user.level = reader.GetInt32(4);
                        if (!reader.IsDBNull(5)) user.Param1 = reader.GetString(5);
                        if (!reader.IsDBNull(6)) user.Param2 = reader.GetString(6);
                        if (!reader.IsDBNull(7)) user.Param3 = reader.GetString(7);
                        if (!reader.IsDBNull(8)) user.Param4 = reader.GetString(8);
                        if (!reader.IsDBNull(9)) user.Param5 = reader.GetString(9);
                        if (!reader.IsDBNull(10)) user.dirType = reader.GetInt32(10);


                        liste.Add(user);
                    }
                    // The reader is closed before the connection is swapped below, because the
                    // read connection is disposed in the empty-list branch.
                    reader.Close();
                    reader.Dispose();

                    // si pas de master level, on en cree un.
                    if (liste.Count == 0)
                    {
                            // The insert needs the write connection string, so the read connection
                            // is closed and disposed first. The finally block then releases only
                            // the new write connection.
                            if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();

                            myConnection.Dispose();

                            myConnection = new SqlCeConnection(myConnectionString);

                            if (myConnection != null)
                            {
                                myConnection.Open(); // connection must be open for using parameters insert [string]

                                // Level 0 puts the entry at the top, because the delete code finds
                                // children by matching level to a parent's compteur. dirType 1
                                // marks it as a folder, which the recursive delete walks into.
                                sql = "INSERT INTO Applications([name],[level],[dirType],[company_ID]) VALUES (";

                                // The ? marker is filled from the single parameter added below.
                                // The other values are written as quoted literals.
                                sql += "?,";  //[name]
                                sql += "'0',"; //[level]
                                sql += "'1',";  // dirtype=1 (dash)
                                sql += "'" + company_ID + "');";


                                command = new SqlCeCommand(sql);

                                command.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 50).Value = "Master Level";

                                command.Connection = myConnection;

                                command.ExecuteNonQuery();

                                // The command and connection are reused so that @@Identity returns
                                // the compteur just created by the insert on this connection.
                                sql = "Select @@Identity";

                                command.CommandText = sql;

                                TVTDashboard user = new TVTDashboard();

                                // Only the fields the insert set are copied into the returned
                                // object. Bdds and Param1 to Param5 stay at their defaults, which
                                // matches the NULL columns in the new row.
                                user.compteur = Convert.ToInt32(command.ExecuteScalar());
                                user.level = 0;
                                user.dirType = 1;  // dash
                                user.name = "Master Level";
                                user.company_ID = company_ID;

                                liste.Add(user);

                                command.Dispose();
                            }
                        

                    }
                }
            }
            catch (Exception ex)
            {
                // On any failure the list may be empty or partly filled. For example, if the
                // insert fails after an empty read, the caller gets an empty list.
                error = ex.Message;
                TVT.AjouteDebug(error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }

            // If the insert branch ran, the logged duration covers both the read and the insert.
            if (TVT.traceDuration)
            {
                elapsed = (Environment.TickCount & Int32.MaxValue) - startTime;
                TVT.AjouteDebug("getTVTDashboardList: duration of SQL: " + elapsed.ToString() + "ms");
            }


            return (liste);
        }

        /// <summary>
        /// Rewrites every editable column of one Applications row, found by its compteur.
        /// company_ID is not touched.
        /// </summary>
        public void TVTDashboardUpdateCE(TVTDashboard user)
        {
            SqlCeConnection myConnection = null;

            int elapsed, startTime = Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();    // connection must be open for using parameters insert [string]

                    // The ? markers are bound by position, in the order the parameters are added
                    // below: name, Bdds, Param1 to Param5. Reordering either the SQL or the Add
                    // calls would write values into the wrong columns.
                    string sql = "UPDATE Applications SET Applications.[name]=?,Applications.[Bdds]=?";

                    // level and dirType are ints, so they are concatenated as quoted literals
                    // instead of being passed as parameters.
                    sql += ",Applications.[Level]='" + user.level + "'";
                    sql += ",Applications.[dirType]='" + user.dirType + "'";
                    sql += ",Applications.[Param1]=?";
                    sql += ",Applications.[Param2]=?";
                    sql += ",Applications.[Param3]=?";
                    sql += ",Applications.[Param4]=?";
                    sql += ",Applications.[Param5]=?";
                    sql += " WHERE ((Applications.Compteur)=" + user    .compteur + ");";

                    // The logged text shows only the ? markers, not the string values, because
                    // those travel as parameters.
                    TVT.AjouteDebug("TVTDashboardUpdate:" + sql);

                    SqlCeCommand command = new SqlCeCommand(sql);

                    // A null string is sent as DBNull.Value, which writes NULL to the column. This
                    // mirrors the reader, which skips NULL columns when loading.
                    command.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = (object)user.name ?? DBNull.Value;
                    command.Parameters.Add("@Bdds", System.Data.SqlDbType.NVarChar, 255).Value = (object)user.Bdds ?? DBNull.Value;
                    command.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 4000).Value = (object)user.Param1 ?? DBNull.Value;
                    command.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 4000).Value = (object)user.Param2 ?? DBNull.Value;
                    command.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 4000).Value = (object)user.Param3 ?? DBNull.Value;
                    command.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, 4000).Value = (object)user.Param4 ?? DBNull.Value;
                    command.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, 4000).Value = (object)user.Param5 ?? DBNull.Value;


                    command.Connection = myConnection;

                    command.ExecuteNonQuery();

                    command.Dispose();
                }
            }
            catch (Exception ex)
            {
                // A missing compteur is not an error: the UPDATE matches no row and the method
                // returns quietly.
                error = ex.Message;
                TVT.AjouteDebug("TVTDashboardUpdate: error:" + error);

            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }

            if (TVT.traceDuration)
            {
                elapsed = (Environment.TickCount & Int32.MaxValue) - startTime;
                TVT.AjouteDebug("TVTDashboardUpdate: duration of SQL: " + elapsed.ToString() + "ms");
            }
        }

        /// <summary>
        /// Deletes one Applications entry, its ApplicationItems rows, and, when dirType is 1, every
        /// entry beneath it. It works on a connection the caller has already opened. The connection
        /// is passed by ref and shared across the recursion, so no new connection is opened per
        /// level.
        /// </summary>
        public void TVTDashboardDelete1CE(ref SqlCeConnection myConnection, int id, int dirType)
        {
            string sql;   
            SqlCeCommand command;

            // si dossier, lister id inclus dedans, et supprimer chaque récursivement avec la procédure
            if (dirType == 1)
            {
                List<int> liste = new List<int>();

                sql = "SELECT * FROM Applications WHERE ((Applications.level)=" + id + ");";


                command = new SqlCeCommand(sql);
                command.Connection = myConnection;

                SqlCeDataReader reader = command.ExecuteReader();

                // Only column 0 (compteur) is used, and a zero or NULL value is skipped. All ids
                // are collected into a list and the reader is closed before recursing, so only one
                // reader is open on the connection at a time.
                while (reader.Read())
                {
                    int compteur = 0;

                    if (!reader.IsDBNull(0)) compteur = reader.GetInt32(0);

                    if (compteur != 0) liste.Add(compteur);
                }
                reader.Close();
                reader.Dispose();

                // The walk is depth-first, and children go before their parent. For example, with
                // folder 5 holding 8 and 9, and 8 holding 12, rows are deleted in the order 12, 8,
                // 9, 5.
                for (int i = 0; i < liste.Count; i++)
                {
                    TVTDashboardDelete1CE(ref myConnection, liste[i], dirType);
                }
            }

            // delete item
            sql = "DELETE FROM ApplicationItems WHERE (((ApplicationItems.dashboard)=" + id + "));";

            command = new SqlCeCommand(sql);
            command.Connection = myConnection;
            // No transaction wraps these statements. If a later delete throws, rows already
            // deleted stay deleted, and the exception goes up to the caller.
            command.ExecuteNonQuery();
            command.Dispose();

            // puis on supprime le dashboard
            sql = "DELETE FROM Applications WHERE (((Applications.Compteur)=" + id + "));";

            command = new SqlCeCommand(sql);
            command.Connection = myConnection;

            command.ExecuteNonQuery();
            command.Dispose();
        }
        /// <summary>
        /// Opens the write connection and starts the recursive delete from id. The dirType the
        /// caller passes decides whether the subtree is walked at all: any value other than 1
        /// deletes only this entry and its items.
        /// </summary>
        public void TVTDashboardDeleteCE(int id, int dirType)
        {
            SqlCeConnection myConnection = null;

            int elapsed, startTime = Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();    // connection must be open for using parameters insert [string]

                    TVTDashboardDelete1CE(ref myConnection, id, dirType);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from any depth of the recursion end here. Only the message is stored,
                // without a debug log line, so a partial delete shows up only through the error
                // field.
                error = ex.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }

            if (TVT.traceDuration)
            {
                elapsed = (Environment.TickCount & Int32.MaxValue) - startTime;
                TVT.AjouteDebug("TVTDashboardDelete: duration of SQL: " + elapsed.ToString() + "ms");
            }
        }

        /// <summary>
        /// Inserts a new Applications row for the given company and writes the generated identity
        /// back into user.compteur. The caller's object is updated in place.
        /// </summary>
        public void TVTDashboardAddCE(TVTDashboard user, int company_ID)
        {
            SqlCeConnection myConnection = null;

            int elapsed, startTime = Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open(); // connection must be open for using parameters insert [string]

                    // The column list and the VALUES list must stay in the same order. The six ?
                    // markers are bound by position to the six parameters added below: name, Bdds,
                    // Param1 to Param5.
                    string sql = "INSERT INTO Applications([company_ID],[name],[Bdds],[Level],[dirType],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";

                    sql += "'" + company_ID + "',";
                    sql += "?,";  //[name]
                    sql += "?,";  //[Bdds]
                    sql += "'"+user.level+"',";
                    sql += "'"+user.dirType+"',";
                    sql += "?,";  //[Param1]
                    sql += "?,";  //[Param2]
                    sql += "?,";  //[Param3]
                    sql += "?,";  //[Param4]
                    sql += "?);";  //[Param5]


                    SqlCeCommand command = new SqlCeCommand(sql);

                    // These values are assigned as they are, with no DBNull substitution like the
                    // one in the update methods.
                    command.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = user.name;
                    command.Parameters.Add("@Bdds", System.Data.SqlDbType.NVarChar, 255).Value = user.Bdds;
                    command.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param1;
                    command.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param2;
                    command.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param3;
                    command.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param4;
                    command.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param5;

                    command.Connection = myConnection;

                    command.ExecuteNonQuery();

                    // Reusing the same command and open connection makes @@Identity return the
                    // compteur of the row just inserted.
                    sql = "Select @@Identity";

                    command.CommandText = sql;

                    // If the insert or this query throws, compteur keeps its earlier value, so the
                    // caller can tell that no row was created only by checking compteur or the
                    // error field.
                    user.compteur = Convert.ToInt32(command.ExecuteScalar());

                    command.Dispose();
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
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }

            if (TVT.traceDuration)
            {
                elapsed = (Environment.TickCount & Int32.MaxValue) - startTime;
                TVT.AjouteDebug("TVTDashboardAdd: duration of SQL: " + elapsed.ToString() + "ms");
            }
        }
        /// <summary>
        /// Returns the Room rows of one site, ordered by name, as read from the read-only
        /// connection string. On failure it returns the rows read before the exception, possibly
        /// none.
        /// </summary>
        public List<Room> getRoomCE(int site)
        {
            List<Room> liste = new List<Room>();

            SqlCeConnection myConnection = null;

            int elapsed, startTime = Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new SqlCeConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();    // connection must be open for using parameters insert [string]

                    // site is an int, so concatenating it produces only digits in the WHERE
                    // clause.
                    string sql = "SELECT * FROM Room WHERE ((Room.site)=" + site + ") ORDER BY Room.name;";

                    SqlCeCommand command = new SqlCeCommand(sql);

                    command.Connection = myConnection;

                    SqlCeDataReader reader = command.ExecuteReader();

                    // Twenty-one columns are mapped by position, 0 to 20. Column 0 goes to id, and
                    // RoomUpdateCE matches it against compteur. A NULL column leaves the field at
                    // its default.
                    while (reader.Read())
                    {
                        Room user = new Room();

                        if (!reader.IsDBNull(0)) user.id = reader.GetInt32(0);
                        if (!reader.IsDBNull(1)) user.site = reader.GetInt32(1);
                        if (!reader.IsDBNull(2)) user.name = reader.GetString(2);
                        if (!reader.IsDBNull(3)) user.description = reader.GetString(3);
                        if (!reader.IsDBNull(4)) user.calendarName = reader.GetString(4);
                        if (!reader.IsDBNull(5)) user.calendarId = reader.GetString(5);
                        if (!reader.IsDBNull(6)) user.user = reader.GetString(6);
                        if (!reader.IsDBNull(7)) user.password = reader.GetString(7);
                        if (!reader.IsDBNull(8)) user.type = reader.GetInt32(8);
                        if (!reader.IsDBNull(9)) user.capacity = reader.GetInt32(9);
                        if (!reader.IsDBNull(10)) user.Flags1 = reader.GetInt32(10);
                        if (!reader.IsDBNull(11)) user.Flags2 = reader.GetInt32(11);
                        if (!reader.IsDBNull(12)) user.logoID = reader.GetInt32(12);
                        if (!reader.IsDBNull(13)) user.logo = reader.GetString(13);
                        if (!reader.IsDBNull(14)) user.mid = reader.GetInt32(14);
                        if (!reader.IsDBNull(15)) user.order = reader.GetInt32(15);
                        if (!reader.IsDBNull(16)) user.Param1 = reader.GetString(16);
                        if (!reader.IsDBNull(17)) user.Param2 = reader.GetString(17);
                        if (!reader.IsDBNull(18)) user.Param3 = reader.GetString(18);
                        if (!reader.IsDBNull(19)) user.Param4 = reader.GetString(19);
                        if (!reader.IsDBNull(20)) user.Param5 = reader.GetString(20);

                        liste.Add(user);


                    }
                    reader.Close();
                    reader.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                TVT.AjouteDebug("getRoomCE: error=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }

            if (TVT.traceDuration)
            {
                elapsed = (Environment.TickCount & Int32.MaxValue) - startTime;
                TVT.AjouteDebug("getRoomCE: duration of SQL: " + elapsed.ToString() + "ms");
            }

            return (liste);
        }

    
        /// <summary>
        /// Rewrites every column of one Room row except site, found by the compteur column equal to
        /// user.id.
        /// </summary>
        public void RoomUpdateCE(Room user)
        {
            SqlCeConnection myConnection = null;

            int elapsed, startTime = Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();    // connection must be open for using parameters insert [string]

                    // The twelve ? markers are bound by position, in the order the parameters are
                    // added below: name, Description, calendarName, calendarID, user, password,
                    // logo, Param1 to Param5. Note that logo sits between Flags2 and mid in the
                    // SQL, and its Add call follows password to keep that order.
                    string sql = "UPDATE Room SET Room.[name]=?";

                     sql += ",Room.[Description]=?";
                     sql += ",Room.[calendarName]=?";
                     sql += ",Room.[calendarID]=?";
                     sql += ",Room.[user]=?";
                     sql += ",Room.[password]=?";
                     // The int fields type, capacity, Flags1, Flags2, logoID, mid and order are
                     // written as quoted literals, not as parameters, so they add no ? markers.
                     sql += ",Room.[type]='" + user.type + "'";
                     sql += ",Room.[capacity]='" + user .capacity + "'";
                     sql += ",Room.[Flags1]='" + user.Flags1 + "'";
                     sql += ",Room.[Flags2]='" + user.Flags2 + "'";
                     sql += ",Room.[logoID]='" + user.logoID + "'";
                     sql += ",Room.[logo]=?";
                     sql += ",Room.[mid]='" + user.mid + "'";
                     sql += ",Room.[order]='" + user.order + "'";
                     sql += ",Room.[Param1]=?";
                     sql += ",Room.[Param2]=?";
                     sql += ",Room.[Param3]=?";
                     sql += ",Room.[Param4]=?";
                     sql += ",Room.[Param5]=?";
                    sql += " WHERE ((Room.compteur)=" + user.id + ");";

                    // The logged SQL contains the int literals but not the string values, such as
                    // password, because those are passed as parameters.
                    TVT.AjouteDebug("RoomUpdateCE:" + sql);

                    SqlCeCommand command = new SqlCeCommand(sql);

                    // A null string becomes DBNull.Value and stores NULL. getRoomCE then leaves
                    // that field unset when the room is loaded again.
                    command.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = (object)user.name ?? DBNull.Value;
                    command.Parameters.Add("@Description", System.Data.SqlDbType.NVarChar, 4000).Value = (object)user.description ?? DBNull.Value;
                    command.Parameters.Add("@calendarName", System.Data.SqlDbType.NVarChar, 255).Value = (object)user.calendarName ?? DBNull.Value;
                    command.Parameters.Add("@calendarID", System.Data.SqlDbType.NVarChar, 255).Value = (object)user.calendarId ?? DBNull.Value;
                    command.Parameters.Add("@user", System.Data.SqlDbType.NVarChar, 255).Value = (object)user.user ?? DBNull.Value;
                    command.Parameters.Add("@password", System.Data.SqlDbType.NVarChar, 255).Value = (object)user.password ?? DBNull.Value;
                    command.Parameters.Add("@logo", System.Data.SqlDbType.NVarChar, 255).Value = (object)user.logo ?? DBNull.Value;

                    command.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 4000).Value = (object)user.Param1 ?? DBNull.Value;
                    command.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 4000).Value = (object)user.Param2 ?? DBNull.Value;
                    command.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 4000).Value = (object)user.Param3 ?? DBNull.Value;
                    command.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, 4000).Value = (object)user.Param4 ?? DBNull.Value;
                    command.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, 4000).Value = (object)user.Param5 ?? DBNull.Value;


                    command.Connection = myConnection;

                    command.ExecuteNonQuery();

                    command.Dispose();
                }
            }
            catch (Exception ex)
            {
                // An id that matches no row updates nothing and raises no error. Only exceptions
                // are logged here.
                error = ex.Message;
                TVT.AjouteDebug("RoomUpdateCE error:" + error );

            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }

            if (TVT.traceDuration)
            {
                elapsed = (Environment.TickCount & Int32.MaxValue) - startTime;
                TVT.AjouteDebug("RoomUpdateCE: duration of SQL: " + elapsed.ToString() + "ms");
            }
        }
    }
}
