/*
 * Stores resources owned by rooms and buildings, reads and writes activity log and log-statistics
 * rows, purges aged rows from several tables, and reads and updates CCFUniteNotables, all through
 * parameterised SQL Server commands. Many operations come in pairs. A public overload opens its
 * own SqlConnection, from myConnectionString for writes or myConnectionStringRead for reads,
 * delegates the work, and closes and disposes the connection in finally. A second overload takes
 * an already open connection, so a caller can chain several statements on it. Most failures are
 * caught, stored in the shared error field and written through AjouteDebugSQL; the two
 * connection-taking insert overloads let errors reach their caller. Readers map columns by
 * ordinal, so results depend on each table's column order.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;

using System.DirectoryServices;
using System.Security.Principal;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Data.SqlClient;
using System.Net.NetworkInformation;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {

        //------------------------------------------------------- ressources ----------------------------------
        public void ressourcesUpdateSQL(SqlConnection myConnection, ressource user)
        {
            // Writes every editable column of one ressourcesTVT row, the one whose compteur equals
            // user.id, on a connection the caller has already opened. If no row has that key, the
            // UPDATE affects zero rows and nothing signals it. Any exception, including one from a
            // null user, lands in the catch. There the message is recorded and, for a non-null
            // user, modifs is raised again so the row stays pending for the next
            // ressourcesUpdateAllSQL pass.
            try
            {
                String sSQL;

                // The statement sets Name, both owner columns, Flags, Type and the five Param
                // columns, and never changes compteur itself. Only this SQL text, not the bound
                // values, goes to the debug log.
                sSQL = "UPDATE ressourcesTVT SET ressourcesTVT.[Name]=@Name,ressourcesTVT.[ownerId]=@ownerId,ressourcesTVT.[ownerType]=@ownerType,ressourcesTVT.[Flags]=@Flags,ressourcesTVT.[Type]=@Type,ressourcesTVT.[Param1]=@Param1,ressourcesTVT.[Param2]=@Param2,ressourcesTVT.[Param3]=@Param3,ressourcesTVT.[Param4]=@Param4,ressourcesTVT.[Param5]=@Param5 WHERE ((ressourcesTVT.compteur)=@id);";
                AjouteDebugSQL("ressourcesUpdateSQL:" + sSQL);
                SqlCommand lhCommand = new SqlCommand(sSQL);
                // Null strings are stored as empty strings rather than database NULL, here and for
                // Param1 to Param5. Name is declared as nvarchar(255), and size -1 declares each
                // Param as nvarchar(max).
                lhCommand.Parameters.Add("@Name", System.Data.SqlDbType.NVarChar, 255).Value = user.Name == null ? "" : user.Name;
                lhCommand.Parameters.Add("@ownerId", System.Data.SqlDbType.Int).Value = user.ownerId;
                lhCommand.Parameters.Add("@ownerType", System.Data.SqlDbType.Int).Value = user.ownerType;
                lhCommand.Parameters.Add("@Flags", System.Data.SqlDbType.Int).Value = user.Flags;
                lhCommand.Parameters.Add("@Type", System.Data.SqlDbType.Int).Value = user.Type;
                lhCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, -1).Value = user.Param1 == null ? "" : user.Param1;
                lhCommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, -1).Value = user.Param2 == null ? "" : user.Param2;
                lhCommand.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, -1).Value = user.Param3 == null ? "" : user.Param3;
                lhCommand.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, -1).Value = user.Param4 == null ? "" : user.Param4;
                lhCommand.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, -1).Value = user.Param5 == null ? "" : user.Param5;
                lhCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = user.id;
                lhCommand.Connection = myConnection;
                lhCommand.ExecuteNonQuery();
                lhCommand.Dispose();
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("ressourcesUpdateSQL error:" + error);
                if (user != null) user.modifs = true;
            }
        }

        /// <summary>
        /// Syncs the resources of a Room. Entries with id 0 are new and get inserted, entries with
        /// a non-zero id are updated only when modifs is set, and all others are skipped. The
        /// result is true only if at least one insert ran; updates alone leave it false. Example:
        /// entries with ids 0, 5 (modifs set) and 8 (not set) give one insert, one update and one
        /// skip, and the method returns true.
        /// </summary>
        public bool ressourcesUpdateAllSQL(SqlConnection myConnection, Room site)
        {
            bool change = false;
            try
            {
                // A null or empty resource list sends no SQL and returns false.
                if (site.ressources != null)
                {
                    if (site.ressources.Count > 0)
                    {
                        for (int lpp = 0; lpp < site.ressources.Count; lpp++)
                        {
                            ressource room = site.ressources[lpp];
                            // An id of 0 marks a resource not yet stored. The owner fields are
                            // stamped before the insert, and the id that ressourcesInsertSQL
                            // returns replaces the 0, so later passes take the update branch for
                            // this entry.
                            if (room.id == 0)
                            {
                                //ajout d'une ressource de room....
                                room.ownerId = site.id;
                                // Owner type 1 marks a room owner and the Batiment overload uses
                                // 2. ressourcesDeleteAllSQL deletes by the same ownerId and
                                // ownerType pair, so the two kinds of owner never collide even
                                // when their ids are equal.
                                room.ownerType = 1;
                                room.id = ressourcesInsertSQL(myConnection, room);
                                change = true;
                            }
                            else
                            {
                                if (room.modifs)
                                {
                                    // modifs is cleared before the call; ressourcesUpdateSQL sets
                                    // it again when the row could not be written.
                                    room.modifs = false;
                                    ressourcesUpdateSQL(myConnection, room);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception anywhere in the loop ends it, so later entries are not processed in
                // this call. The return value still reports any insert made before the failure.
                error = ex.Message;
                AjouteDebugSQL("FloorUpdateAllSQL error:" + error);
            }
            return change;
        }

        /// <summary>
        /// Same sync as the Room overload, but for a Batiment: new resources are owned by the
        /// building with owner type 2, and the result again reports only whether any insert was
        /// made.
        /// </summary>
        public bool ressourcesUpdateAllSQL(SqlConnection myConnection, Batiment site)
        {
            bool change = false;
            try
            {
                if (site.ressources != null)
                {
                    if (site.ressources.Count > 0)
                    {
                        for (int lpp = 0; lpp < site.ressources.Count; lpp++)
                        {
                            ressource room = site.ressources[lpp];
                            if (room.id == 0)
                            {
                                //ajout d'une ressource de batiment....
                                room.ownerId = site.id;
                                room.ownerType = 2;
                                room.id = ressourcesInsertSQL(myConnection, room);
                                change = true;
                            }
                            else
                            {
                                if (room.modifs)
                                {
                                    room.modifs = false;
                                    ressourcesUpdateSQL(myConnection, room);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("FloorUpdateAllSQL error:" + error);
            }
            return change;
        }


        /// <summary>
        /// Deletes one resource row on a connection opened from myConnectionString for this call.
        /// The overload below catches its own SQL errors, so this catch mainly sees failures to
        /// create or open the connection.
        /// </summary>
        public void ressourcesDeleteSQL(int id)
        {

            SqlConnection myConnection = null;
            try
            {
                //=============================================
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    //-------------------------------------------------
                    ressourcesDeleteSQL(myConnection, id);
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("FloorUpdateSQL: error:" + error);
            }
            finally
            {
                // The connection is closed only if it reached the Open state, then disposed in
                // every case, so a failed Open still releases the object. The other
                // self-connecting methods repeat this pattern.
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Removes the ressourcesTVT row whose compteur equals id, on the caller's connection. A
        /// key with no row deletes nothing and raises no error. Failures are stored in error and
        /// logged, not thrown.
        /// </summary>
        public void ressourcesDeleteSQL(SqlConnection myConnection, int id)
        {
            try
            {
                String lhSelect;

                lhSelect = "DELETE FROM ressourcesTVT WHERE (((ressourcesTVT.compteur)=@id));";
                SqlCommand lhCommand = new SqlCommand(lhSelect);
                lhCommand.Connection = myConnection;
                lhCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                lhCommand.ExecuteNonQuery();
                lhCommand.Dispose();
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("ressourcesDeleteSQL: duration of SQL: " + ex.Message);
            }
        }


        /// <summary>
        /// Removes every resource of one owner, matching both ownerId and ownerType. A room and a
        /// building that share a numeric id therefore keep each other's resources.
        /// </summary>
        public void ressourcesDeleteAllSQL(SqlConnection myConnection, int id, int type)
        {
            try
            {
                String lhSelect;

                lhSelect = "DELETE FROM ressourcesTVT WHERE (((ressourcesTVT.ownerId)=@id) AND ((ressourcesTVT.ownerType)=@type));";
                SqlCommand lhCommand = new SqlCommand(lhSelect);
                lhCommand.Connection = myConnection;
                lhCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                lhCommand.Parameters.Add("@type", System.Data.SqlDbType.Int).Value = type;
                lhCommand.ExecuteNonQuery();
                lhCommand.Dispose();
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("ressourcesDeleteAllSQL error:" + ex.Message);
            }
        }


        //------------------------------------------------------- logs ----------------------------------

        public List<logs> getlogsSQL(int id, int type, int mode, DateTime dt, DateTime dtEnd, string InList)
        {

            // Reads log rows through myConnectionStringRead and leaves the query to the overload
            // below. If opening fails, the empty list created here is returned instead of null, so
            // callers can always iterate the result.
            System.Collections.Generic.List<logs> ScanCameras = new System.Collections.Generic.List<logs> { };
            SqlConnection myConnection = null;
            try
            {
                //=============================================
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    //-------------------------------------------------
                    ScanCameras = getlogsSQL(myConnection, id, type, mode, dt, dtEnd, InList);
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("getlogsSQL: error=" + error);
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

            return ScanCameras;
        }

        /// <summary>
        /// Selects log rows according to mode, which picks both the WHERE clause and the parameters
        /// bound. Mode 0 returns one user's rows, newest first, and 1 one row by compteur and type.
        /// Mode 2 returns every row with a non-zero idUser, 3 the distinct users seen since dt, 4
        /// rows between dt and dtEnd for the users in InList, 5 the distinct users of that filter,
        /// and 6 all rows of the listed users. Modes 10, 11 and 12 are 0, 1 and 2 limited to rows
        /// dated at or after dt.
        /// </summary>
        public List<logs> getlogsSQL(SqlConnection myConnection, int id, int type, int mode, DateTime dt, DateTime dtEnd, string InList)
        {
            System.Collections.Generic.List<logs> ScanCameras = new System.Collections.Generic.List<logs> { };

            try
            {

                String lhSelect = "";
                // A mode not listed leaves the command text empty. Executing it throws, the catch
                // logs the message, and an empty list comes back.
                switch (mode)
                {
                    case 0:
                        lhSelect = "SELECT * FROM logs WHERE logs.idUser=@id ORDER BY logs.dt DESC;";
                        break;
                    case 1:
                        lhSelect = "SELECT * FROM logs WHERE (((logs.compteur)=@id) AND ((logs.type)=@type));";
                        break;
                    case 2: //all
                        lhSelect = "SELECT * FROM logs WHERE (logs.idUser<>0);";
                        break;
                    case 3:
                        lhSelect = "SELECT DISTINCT idUser FROM logs WHERE logs.dt>=@maDate;";
                        break;
                    case 4:
                        // STRING_SPLIT turns InList, a comma-separated list of user ids, into rows
                        // cast to int; for example "4,9,15" filters on idUser 4, 9 and 15. An
                        // entry that is not a number makes the server raise a conversion error,
                        // which the catch logs. BETWEEN includes both dt and dtEnd.
                        lhSelect = "SELECT * FROM logs WHERE (logs.dt BETWEEN @maDate AND @maDateEnd) AND (logs.idUser IN (SELECT CAST(value AS INT) FROM STRING_SPLIT(@InList, ',')));";
                        break;
                    case 5:
                        lhSelect = "SELECT DISTINCT idUser FROM logs WHERE (logs.dt BETWEEN @maDate AND @maDateEnd) AND (logs.idUser IN (SELECT CAST(value AS INT) FROM STRING_SPLIT(@InList, ',')));";
                        break;
                    case 6:
                        lhSelect = "SELECT * FROM logs WHERE logs.idUser IN (SELECT CAST(value AS INT) FROM STRING_SPLIT(@InList, ','));";
                        break;

                    case 10:
                        lhSelect = "SELECT * FROM logs WHERE (((logs.idUser)=@id) AND ((logs.dt)>=@maDate));";
                        break;
                    case 11:
                        lhSelect = "SELECT * FROM logs WHERE (((logs.compteur)=@id)  AND ((logs.dt)>=@maDate) AND ((logs.type)=@type));";
                        break;
                    case 12:
                        lhSelect = "SELECT * FROM logs WHERE (logs.idUser<>0  AND ((logs.dt)>=@maDate));";
                        break;
                }
                SqlCommand lhCommand = new SqlCommand(lhSelect);
                lhCommand.Connection = myConnection;
                // Each mode binds only the parameters its statement names. A new mode must
                // therefore be added to the matching conditions below as well as to the switch, or
                // the server rejects the query because the variable is not declared.
                if (mode == 0 || mode == 1 || mode == 10 || mode == 11)
                {
                    lhCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                }
                if (mode == 1 || mode == 11)
                {
                    lhCommand.Parameters.Add("@type", System.Data.SqlDbType.Int).Value = type;
                }
                if (mode == 3 ||
                    mode == 10 || mode == 11 ||
                    mode == 12 ||
                    mode == 4 ||
                    mode == 5)
                {
                    lhCommand.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = dt;
                }
                if (mode == 4 || mode == 5)
                {
                    lhCommand.Parameters.Add("@maDateEnd", System.Data.SqlDbType.DateTime).Value = dtEnd;
                }
                if (mode == 4 || mode == 5 || mode == 6)
                {
                    lhCommand.Parameters.Add("@InList", System.Data.SqlDbType.NVarChar, -1).Value = InList == null ? "" : InList;
                }
                SqlDataReader dr = lhCommand.ExecuteReader();

                logs user;
                while (dr.Read())
                {
                    user = new logs();
                    //modes 3 et 5: idUser seul
                    if (mode == 3 || mode == 5)
                    {
                        // These modes return a single column, so every other field of the entry
                        // keeps its default.
                        if (!dr.IsDBNull(0)) user.idUser = dr.GetInt32(0); // idUser
                    }
                    else
                    {
                        // Reading by position ties this mapping to the column order of the logs
                        // table: adding or reordering columns shifts every field. A NULL column
                        // just leaves its field at the default instead of throwing.
                        if (!dr.IsDBNull(0)) user.id = dr.GetInt32(0); //compteur
                        if (!dr.IsDBNull(1)) user.type = dr.GetInt32(1); //type
                        if (!dr.IsDBNull(2)) user.idElt = dr.GetInt32(2); //idElt
                        if (!dr.IsDBNull(3)) user.idUser = dr.GetInt32(3); //idUser
                        if (!dr.IsDBNull(4)) user.dt = dr.GetDateTime(4); //date
                        if (!dr.IsDBNull(5)) user.Param1 = dr.GetString(5); //param1
                        if (!dr.IsDBNull(6)) user.Param2 = dr.GetString(6); //param2
                    }
                    // Each row read becomes one entry, so modes 3 and 5 give one entry per
                    // distinct user.
                    ScanCameras.Add(user);
                }
                dr.Close();
                dr.Dispose();
                lhCommand.Dispose();
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("getlogsSQL: error=" + error);
            }
            return ScanCameras;
        }

        /// <summary>
        /// Inserts one log entry on its own write connection and discards the new id. The
        /// connection overload has no catch of its own, so its SQL errors are caught and logged
        /// here.
        /// </summary>
        public void logsInsertSQL(logs user)
        {
            SqlConnection myConnection = null;
            try
            {
                //=============================================
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    //-------------------------------------------------
                    logsInsertSQL(myConnection, user);
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("logsInsertSQL: error:" + error);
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
        }


        /// <summary>
        /// Inserts a log row stamped with this machine's current local time, ignoring user.dt, and
        /// returns the identity value the server assigned. For a null entry, or when idElt equals
        /// idUser, it returns 0 without touching the database, so 0 covers both cases. Errors are
        /// not caught here.
        /// </summary>
        public int logsInsertSQL(SqlConnection myConnection, logs user)
        {
            if (user == null)
            {
                return 0;
            }
            if (user.idElt == user.idUser)
            {
                //on ne notifie pas ses propres actions.
                return 0;
            }

            String lhSelect;

            lhSelect = "INSERT INTO logs([type],[idElt],[idUser],[dt],[Param1],[Param2]) VALUES (@type,@idElt,@idUser,@dt,@Param1,@Param2);";
            SqlCommand lhCommand = new SqlCommand(lhSelect);
            lhCommand.Parameters.Add("@type", System.Data.SqlDbType.Int).Value = user.type;
            lhCommand.Parameters.Add("@idElt", System.Data.SqlDbType.Int).Value = user.idElt;
            lhCommand.Parameters.Add("@idUser", System.Data.SqlDbType.Int).Value = user.idUser;
            lhCommand.Parameters.Add("@dt", System.Data.SqlDbType.DateTime).Value = DateTime.Now;
            lhCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, -1).Value = user.Param1 == null ? "" : user.Param1;
            lhCommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, -1).Value = user.Param2 == null ? "" : user.Param2;
            lhCommand.Connection = myConnection;
            lhCommand.ExecuteNonQuery();
            //récupèration du compteur Identity (dernier loggé, ce que l'on cherche)
            lhSelect = "Select @@Identity";
            lhCommand.CommandText = lhSelect;
            var myid = Convert.ToInt32(lhCommand.ExecuteScalar());
            lhCommand.Dispose();
            return myid;
        }

        /// <summary>
        /// Deletes log rows on a write connection opened for this call; id, type and mode are
        /// passed through to the overload below unchanged.
        /// </summary>
        public void logsDeleteSQL(int id, int type, int mode)
        {

            SqlConnection myConnection = null;
            try
            {
                //=============================================
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    //-------------------------------------------------
                    logsDeleteSQL(myConnection, id, type, mode);
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("logsDeleteSQL: error:" + error);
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
        }

        /// <summary>
        /// mode selects what is removed: 0 every row of user id, 1 the row whose compteur is id
        /// with the given type, and 2 the whole logs table with no filter. Any other mode leaves
        /// the text empty, so execution throws and is only logged. Parameters are bound per mode,
        /// as in getlogsSQL.
        /// </summary>
        public void logsDeleteSQL(SqlConnection myConnection, int id, int type, int mode)
        {
            try
            {
                String lhSelect = "";
                switch (mode)
                {
                    case 0:
                        lhSelect = "DELETE FROM logs WHERE (((logs.idUser)=@id));";
                        break;
                    case 1: //logs
                        lhSelect = "DELETE FROM logs WHERE (((logs.compteur)=@id) AND ((logs.type)=@type));";
                        break;
                    case 2: //tous...
                        // Mode 2 ignores id and type and empties the table.
                        lhSelect = "DELETE FROM logs;";
                        break;
                }
                SqlCommand lhCommand = new SqlCommand(lhSelect);
                lhCommand.Connection = myConnection;
                if (mode == 0 || mode == 1) lhCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                if (mode == 1) lhCommand.Parameters.Add("@type", System.Data.SqlDbType.Int).Value = type;
                lhCommand.ExecuteNonQuery();
                lhCommand.Dispose();
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("logsDeleteSQL: duration of SQL: " + ex.Message);
            }
        }

        /// <summary>
        /// Deletes every log row of one user on a connection the caller owns. It has the same
        /// effect as logsDeleteSQL mode 0, without the mode switch.
        /// </summary>
        public void logsDeleteAllSQL(SqlConnection myConnection, int user)
        {
            try
            {
                String lhSelect;

                lhSelect = "DELETE FROM logs WHERE ((logs.idUser)=@user);";
                SqlCommand lhCommand = new SqlCommand(lhSelect);
                lhCommand.Connection = myConnection;
                lhCommand.Parameters.Add("@user", System.Data.SqlDbType.Int).Value = user;
                lhCommand.ExecuteNonQuery();
                lhCommand.Dispose();
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("logsDeleteAllSQL error:" + ex.Message);
            }
        }

        //ménage dans les logs: supprime les logs > 3 mois
        public void logsCleanSQL()
        {

            // Runs the whole purge below on a write connection opened and released within this
            // call.
            SqlConnection myConnection = null;
            try
            {
                //=============================================
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    //-------------------------------------------------
                    logsCleanSQL(myConnection);
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("logsCleanSQL: error:" + error);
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
        }

        // purge les logs > 3 mois + Journal > 2 mois + ComputersStates
        public void logsCleanSQL(SqlConnection myConnection)
        {
            // The deletes run one after another inside a single try: logs, ComputersStates,
            // ComputersProblems, logsStats, Journal, then EveryWhereTechniciens. A failure or
            // timeout on one table skips every table after it until the next run.
            try
            {
                String lhSelect;

                //logs >3 mois
                DateTime maDate;
                maDate = DateTime.Now;
                // Cutoffs come from this machine's local clock and are compared with <=, so a row
                // stamped exactly at the cutoff is deleted too. A run at noon removes logs rows up
                // to noon 90 days earlier.
                maDate = maDate.AddDays(-90);

                lhSelect = "DELETE FROM logs WHERE (logs.dt<=@maDate);";
                SqlCommand lhCommand = new SqlCommand(lhSelect);
                lhCommand.Connection = myConnection;
                // A CommandTimeout of 300 seconds gives each purge five minutes, instead of the
                // SqlCommand default of 30 seconds, before it is aborted.
                lhCommand.CommandTimeout = 300;
                lhCommand.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = maDate;
                lhCommand.ExecuteNonQuery();
                lhCommand.Dispose();

                //ComputersStates>60jours
                maDate = DateTime.Now;
                maDate = maDate.AddDays(-60);

                lhSelect = "DELETE FROM ComputersStates WHERE (ComputersStates.stateDate<=@maDate);";
                lhCommand = new SqlCommand(lhSelect);
                lhCommand.Connection = myConnection;
                lhCommand.CommandTimeout = 300;
                lhCommand.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = maDate;
                lhCommand.ExecuteNonQuery();
                lhCommand.Dispose();

                //ComputersProblems>60jours
                lhSelect = "DELETE FROM ComputersProblems WHERE (ComputersProblems.stateDate<=@maDate);";
                lhCommand = new SqlCommand(lhSelect);
                lhCommand.Connection = myConnection;
                lhCommand.CommandTimeout = 300;
                lhCommand.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = maDate;
                lhCommand.ExecuteNonQuery();
                lhCommand.Dispose();



                //logsStats >365j
                maDate = DateTime.Now;
                // logsStats rows are kept 365 days, longer than the 90 days kept for logs.
                maDate = maDate.AddDays(-365);

                lhSelect = "DELETE FROM logsStats WHERE (logsStats.dt<=@maDate);";
                lhCommand = new SqlCommand(lhSelect);
                lhCommand.Connection = myConnection;
                lhCommand.CommandTimeout = 300;
                lhCommand.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = maDate;
                lhCommand.ExecuteNonQuery();
                lhCommand.Dispose();



                //journal >2 mois
                maDate = DateTime.Now;
                maDate = maDate.AddDays(-60);

                lhSelect = "DELETE FROM Journal WHERE (Journal.connexionDate<=@maDate);";
                lhCommand = new SqlCommand(lhSelect);
                lhCommand.Connection = myConnection;
                lhCommand.CommandTimeout = 600;
                lhCommand.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = maDate;
                lhCommand.ExecuteNonQuery();
                lhCommand.Dispose();

                //everywhereTechnicien expirés
                lhSelect = "DELETE FROM EveryWhereTechniciens WHERE EndDate IS NOT NULL AND EndDate<GETDATE();";
                lhCommand = new SqlCommand(lhSelect);
                lhCommand.Connection = myConnection;
                lhCommand.CommandTimeout = 600;
                lhCommand.ExecuteNonQuery();
                lhCommand.Dispose();
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("logsCleanSQL error:" + ex.Message);
            }
        }

        //------------------------------------------------------- logsStats ----------------------------------

        public List<logsStats> getlogsStatsSQL(int id, int mode)
        {

            // Reads statistics rows on a read connection; as with getlogsSQL, a failure returns
            // the empty list created here.
            System.Collections.Generic.List<logsStats> ScanCameras = new System.Collections.Generic.List<logsStats> { };
            SqlConnection myConnection = null;
            try
            {
                //=============================================
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    //-------------------------------------------------
                    ScanCameras = getlogsStatsSQL(myConnection, id, mode);
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("getlogsStatsSQL: error=" + error);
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

            return ScanCameras;
        }

        /// <summary>
        /// Only mode 0 is defined: every logsStats row of user id, oldest first, the reverse of the
        /// newest-first order of getlogsSQL mode 0. Any other mode leaves the command text empty,
        /// which throws on execution and yields an empty list.
        /// </summary>
        public List<logsStats> getlogsStatsSQL(SqlConnection myConnection, int id, int mode)
        {
            System.Collections.Generic.List<logsStats> ScanCameras = new System.Collections.Generic.List<logsStats> { };

            try
            {
                String lhSelect = "";
                switch (mode)
                {
                    case 0:
                        lhSelect = "SELECT * FROM logsStats WHERE (((logsStats.idUser)=@id)) ORDER BY logsStats.dt;";
                        break;
                }
                SqlCommand lhCommand = new SqlCommand(lhSelect);
                lhCommand.Connection = myConnection;
                // @id is bound for every mode, which fits the single mode that exists; a statement
                // that does not name it simply leaves it unused.
                lhCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                SqlDataReader dr = lhCommand.ExecuteReader();

                logsStats user;
                while (dr.Read())
                {
                    user = new logsStats();
                    {
                        // Positional reads assume the table's column order. A NULL counter stays 0
                        // in the object, so it cannot be told apart from a stored 0.
                        if (!dr.IsDBNull(0)) user.id = dr.GetInt32(0); //compteur
                        if (!dr.IsDBNull(1)) user.idUser = dr.GetInt32(1); //iduser
                        if (!dr.IsDBNull(2)) user.dt = dr.GetDateTime(2); //date
                        if (!dr.IsDBNull(3)) user.compteur1 = dr.GetInt32(3); //compteur1
                        if (!dr.IsDBNull(4)) user.compteur2 = dr.GetInt32(4); //compteur2
                        if (!dr.IsDBNull(5)) user.compteur3 = dr.GetInt32(5); //compteur3
                        if (!dr.IsDBNull(6)) user.compteur4 = dr.GetInt32(6); //compteur4
                        if (!dr.IsDBNull(7)) user.Param1 = dr.GetString(7); //param1
                        if (!dr.IsDBNull(8)) user.Param2 = dr.GetString(8); //param2
                    }
                    ScanCameras.Add(user);
                }
                dr.Close();
                dr.Dispose();
                lhCommand.Dispose();
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("getlogsStatsSQL: error=" + error);
            }
            return ScanCameras;
        }

        /// <summary>
        /// Inserts one statistics row on its own write connection, discarding the returned id and
        /// logging any error from the overload.
        /// </summary>
        public void logsStatsInsertSQL(logsStats user)
        {
            SqlConnection myConnection = null;
            try
            {
                //=============================================
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    //-------------------------------------------------
                    logsStatsInsertSQL(myConnection, user);
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("logsStatsInsertSQL: error:" + error);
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
        }


        /// <summary>
        /// Unlike logsInsertSQL, this keeps the caller's dt instead of stamping the current time,
        /// and it has no check comparing ids. It returns the new identity, read the same way, or 0
        /// for a null entry, and lets database errors reach the caller.
        /// </summary>
        public int logsStatsInsertSQL(SqlConnection myConnection, logsStats user)
        {
            if (user == null)
            {
                return 0;
            }

            String lhSelect;

            lhSelect = "INSERT INTO logsStats([idUser],[dt],[compteur1],[compteur2],[compteur3],[compteur4],[Param1],[Param2]) VALUES (@idUser,@dt,@compteur1,@compteur2,@compteur3,@compteur4,@Param1,@Param2);";
            SqlCommand lhCommand = new SqlCommand(lhSelect);
            lhCommand.Parameters.Add("@idUser", System.Data.SqlDbType.Int).Value = user.idUser;
            lhCommand.Parameters.Add("@dt", System.Data.SqlDbType.DateTime).Value = user.dt;
            lhCommand.Parameters.Add("@compteur1", System.Data.SqlDbType.Int).Value = user.compteur1;
            lhCommand.Parameters.Add("@compteur2", System.Data.SqlDbType.Int).Value = user.compteur2;
            lhCommand.Parameters.Add("@compteur3", System.Data.SqlDbType.Int).Value = user.compteur3;
            lhCommand.Parameters.Add("@compteur4", System.Data.SqlDbType.Int).Value = user.compteur4;
            lhCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, -1).Value = user.Param1 == null ? "" : user.Param1;
            lhCommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, -1).Value = user.Param2 == null ? "" : user.Param2;
            lhCommand.Connection = myConnection;
            lhCommand.ExecuteNonQuery();
            //récupèration du compteur Identity (dernier loggé, ce que l'on cherche)
            lhSelect = "Select @@Identity";
            lhCommand.CommandText = lhSelect;
            var myid = Convert.ToInt32(lhCommand.ExecuteScalar());
            lhCommand.Dispose();
            return myid;
        }

        /// <summary>
        /// Opens a write connection for the delete below; id, type and mode are passed through
        /// unchanged.
        /// </summary>
        public void logsStatsDeleteSQL(int id, int type, int mode)
        {

            SqlConnection myConnection = null;
            try
            {
                //=============================================
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    //-------------------------------------------------
                    logsStatsDeleteSQL(myConnection, id, type, mode);
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("logsStatsDeleteSQL: error:" + error);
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
        }

        /// <summary>
        /// Mirrors logsDeleteSQL for logsStats. Mode 0 removes a user's rows, 1 one row by compteur
        /// and a type column, and 2 the whole table. An unlisted mode leaves an empty command that
        /// fails and is only logged.
        /// </summary>
        public void logsStatsDeleteSQL(SqlConnection myConnection, int id, int type, int mode)
        {
            try
            {
                String lhSelect = "";
                switch (mode)
                {
                    case 0:
                        lhSelect = "DELETE FROM logsStats WHERE (((logsStats.idUser)=@id));";
                        break;
                    case 1: //logsStats
                        lhSelect = "DELETE FROM logsStats WHERE (((logsStats.compteur)=@id) AND ((logsStats.type)=@type));";
                        break;
                    case 2: //tous...
                        lhSelect = "DELETE FROM logsStats;";
                        break;
                }
                SqlCommand lhCommand = new SqlCommand(lhSelect);
                lhCommand.Connection = myConnection;
                if (mode == 0 || mode == 1) lhCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                if (mode == 1) lhCommand.Parameters.Add("@type", System.Data.SqlDbType.Int).Value = type;
                lhCommand.ExecuteNonQuery();
                lhCommand.Dispose();
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("logsStatsDeleteSQL: duration of SQL: " + ex.Message);
            }
        }

        /// <summary>
        /// Removes every statistics row of one user on the caller's connection, the same effect as
        /// logsStatsDeleteSQL mode 0.
        /// </summary>
        public void logsStatsDeleteAllSQL(SqlConnection myConnection, int user)
        {
            try
            {
                String lhSelect;

                lhSelect = "DELETE FROM logsStats WHERE ((logsStats.idUser)=@user);";
                SqlCommand lhCommand = new SqlCommand(lhSelect);
                lhCommand.Connection = myConnection;
                lhCommand.Parameters.Add("@user", System.Data.SqlDbType.Int).Value = user;
                lhCommand.ExecuteNonQuery();
                lhCommand.Dispose();
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("logsStatsDeleteAllSQL error:" + ex.Message);
            }
        }

        //------------------------------------------------------- CCFUniteNotable ----------------------------------

        public List<CCFUniteNotable> getCCFUniteNotablesSQL(int id, int nbreJours)
        {

            // Reads CCFUniteNotables on a read connection it opens and closes itself. With id 0
            // and nbreJours 0 it returns every row, newest first. With id 0 and a non-zero
            // nbreJours it returns rows dated from a day-aligned cutoff onward, newest first. A
            // non-zero id returns the row with that compteur and ignores nbreJours. On an error,
            // the list holds whatever was read before it.
            System.Collections.Generic.List<CCFUniteNotable> datas = new System.Collections.Generic.List<CCFUniteNotable> { };
            SqlConnection myConnection = null;
            try
            {
                //=============================================
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    //-------------------------------------------------
                    String lhSelect;
                    SqlCommand lhCommand;
                    if (id == 0)
                    {
                        if (nbreJours == 0)
                        {
                            lhSelect = "SELECT * FROM CCFUniteNotables ORDER BY CCFUniteNotables.dt DESC;";
                            lhCommand = new SqlCommand(lhSelect);
                            lhCommand.Connection = myConnection;

                        }
                        else
                        {
                            DateTime maDate;
                            maDate = System.DateTime.Now;
                            // Truncating to midnight before subtracting makes the window whole
                            // days: with nbreJours 7, a call at any hour includes everything from
                            // 00:00 seven days earlier. A negative nbreJours moves the cutoff into
                            // the future, so only rows dated after it match.
                            maDate = new DateTime(maDate.Year, maDate.Month, maDate.Day);
                            maDate = maDate.AddDays(-nbreJours); //nbre de jours rétropecteur

                            lhSelect = "SELECT * FROM CCFUniteNotables  WHERE (CCFUniteNotables.dt>=@maDate)  ORDER BY CCFUniteNotables.dt DESC;";
                            lhCommand = new SqlCommand(lhSelect);
                            lhCommand.Connection = myConnection;
                            lhCommand.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = maDate;
                        }
                    }
                    else
                    {
                        lhSelect = "SELECT * FROM CCFUniteNotables WHERE (((CCFUniteNotables.compteur)=@id));";
                        lhCommand = new SqlCommand(lhSelect);
                        lhCommand.Connection = myConnection;
                        lhCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                    }
                    SqlDataReader dr = lhCommand.ExecuteReader();

                    CCFUniteNotable CCFUniteNotable;
                    while (dr.Read())
                    {
                        CCFUniteNotable = new CCFUniteNotable();
                        //lit tout
                        if (!dr.IsDBNull(0)) CCFUniteNotable.compteur = dr.GetInt32(0);
                        if (!dr.IsDBNull(1)) CCFUniteNotable.Name = dr.GetString(1);
                        if (!dr.IsDBNull(2)) CCFUniteNotable.dt = dr.GetDateTime(2);
                        if (!dr.IsDBNull(3)) CCFUniteNotable.unite = dr.GetString(3);
                        if (!dr.IsDBNull(4)) CCFUniteNotable.Objet = dr.GetString(4);
                        if (!dr.IsDBNull(5)) CCFUniteNotable.Color = dr.GetInt32(5);
                        if (!dr.IsDBNull(6)) CCFUniteNotable.styleText = dr.GetInt32(6);
                        datas.Add(CCFUniteNotable);
                    }
                    dr.Close();
                    dr.Dispose();
                    lhCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("getCCFUniteNotablesSQL: error=" + error);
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

            return datas;
        }

        /// <summary>
        /// Rewrites Name, dt, unite, Objet, Color and styleText of the CCFUniteNotables row whose
        /// compteur matches, on a write connection opened for this call only. Null strings become
        /// empty strings. A compteur with no row updates nothing and raises no error. Any failure,
        /// including one from a null argument, is stored in error and logged.
        /// </summary>
        public void CCFUniteNotableUpdateSQL(CCFUniteNotable user)
        {


            SqlConnection myConnection = null;
            try
            {
                //=============================================
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    //-------------------------------------------------

                    String sSQL;

                    sSQL = "UPDATE CCFUniteNotables SET CCFUniteNotables.[Name]=@Name,CCFUniteNotables.[dt]=@dt,CCFUniteNotables.[unite]=@unite,CCFUniteNotables.[Objet]=@objet,CCFUniteNotables.[Color]=@Color,CCFUniteNotables.[styleText]=@styleText WHERE ((CCFUniteNotables.compteur)=@compteur);";
                    SqlCommand lhCommand = new SqlCommand(sSQL);
                    lhCommand.Parameters.Add("@Name", System.Data.SqlDbType.NVarChar, 255).Value = user.Name == null ? "" : user.Name;
                    lhCommand.Parameters.Add("@dt", System.Data.SqlDbType.DateTime).Value = user.dt;
                    // unite is declared as nvarchar(512), and size -1 on the next line declares
                    // Objet as nvarchar(max).
                    lhCommand.Parameters.Add("@unite", System.Data.SqlDbType.NVarChar, 512).Value = user.unite == null ? "" : user.unite;
                    lhCommand.Parameters.Add("@Objet", System.Data.SqlDbType.NVarChar, -1).Value = user.Objet == null ? "" : user.Objet;
                    lhCommand.Parameters.Add("@Color", System.Data.SqlDbType.Int).Value = user.Color;
                    lhCommand.Parameters.Add("@styleText", System.Data.SqlDbType.Int).Value = user.styleText;
                    lhCommand.Parameters.Add("@compteur", System.Data.SqlDbType.Int).Value = user.compteur;

                    AjouteDebugSQL("FloorsUpdateSQL:" + sSQL);
                    lhCommand.Connection = myConnection;
                    lhCommand.ExecuteNonQuery();
                    lhCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("CCFUniteNotableUpdateSQL: error:" + error);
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
        }


    }
}
