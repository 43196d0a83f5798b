/*
 * Stores and loads dashboards, their items and licence items in the Applications, ApplicationItems
 * and Licences tables. Most public methods read TVT.typeDB and hand off to a CE routine for 1 or
 * an SQL routine for 2. For any other value they run their own OLE DB code: open a fresh
 * connection, run the statements, record any exception in the shared error field and
 * TVT.AjouteDebug instead of throwing, close the connection in finally, then optionally log the
 * duration. Inserts copy the new row key back into the object's compteur, which later updates and
 * deletes match on. TVTDashboardDelete1 treats Applications rows whose level equals another row's
 * key as that row's children and deletes the whole subtree on a connection its caller opened.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;

namespace QuaviZo.sources
{
    /// <summary>
    /// database
    /// </summary>
    public partial class TVToolsLocalDatabase
    {
        ///////////////////////////////////
        ///
        /// Dashboard items
        /// 
        /// Update dashboard items
        public Boolean TVTDashboardItemsUpdateAll(TVTDashboard dashboard)
        {
            // The dashboard row is saved before the type check, so every database kind goes
            // through TVTDashboardUpdate, which picks its own routine.
            TVTDashboardUpdate(dashboard);
            // Only 1 and 2 are routed elsewhere, and any other typeDB value, including 0, falls
            // through to the OLE DB code below. TVTDashboardUpdate above opens and closes its own
            // connection and swallows its own errors, so the items below are still saved even when
            // the dashboard row update failed. A later failure here then overwrites that message
            // in error.
            int database = TVT.typeDB;
            if (database == 1) // sdf
            {
                // The CE routine gets the same dashboard object, and the dashboard row itself was
                // already routed to CE by TVTDashboardUpdate above.
                return TVTDashboardItemsUpdateAllCE(dashboard);
            }
            else if (database == 2) // sql
            {
                return TVTDashboardItemsUpdateAllSQL(dashboard);
            }
            // retour is set to true only in the insert branch. The method therefore returns true
            // only when at least one new item was inserted and no exception followed, and a call
            // that only updates or deletes returns false even when every statement succeeds.
            Boolean retour = false;
            OleDbConnection myConnection = null;
            // The mask clears the sign bit so the start stays non-negative when TickCount wraps.
            // The difference can still come out negative if the tick count passes Int32.MaxValue
            // during the call. For example, a start of 2147483000 and an end of 100 give
            // -2147482900.
            int startTime = Environment.TickCount & Int32.MaxValue;
            try
            {
                // No transaction wraps the loops, so each statement commits on its own. If item 3
                // of 5 fails, items 1 and 2 stay written, while items 4 and 5 and all deletions
                // are skipped. Items inserted before the failure already carry their new compteur,
                // so a repeated call updates them instead of inserting them twice.
                myConnection = new OleDbConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // A null or empty ldi list goes straight to the deletions.
                    if (dashboard.ldi != null && dashboard.ldi.Count > 0)
                    {
                        // Items are handled in list order on the one open connection, and each
                        // command is created and disposed per item.
                        for (int i = 0; i < dashboard.ldi.Count; i++)
                        {
                            TVTDashboardItem item = dashboard.ldi[i];
                            // item.compteur = 0 : new else : update
                            if (item.compteur == 0)
                            {
                                // dashboard, type, mid and order are written as quoted literals.
                                // The provider converts them to the column types, so numeric
                                // values arrive as text such as '5'.
                                string sql = "INSERT INTO ApplicationItems(" +
                                                "[dashboard]" +
                                                ",[type]" +
                                                ",[mid]" +
                                                ",[order]" +
                                                ",[name]" +
                                                ",[Param1]" +
                                                ",[Param2]" +
                                                ",[Param3]" +
                                                ",[Param4]" +
                                                ",[Param5]" +
                                                ") VALUES (";
                                // item.dashboard is written as it stands, so it must already hold
                                // the parent Applications key. Nothing here copies
                                // dashboard.compteur into it.
                                sql += "'" + item.dashboard + "'," +
                                        "'" + item.type + "'," +
                                        "'" + item.mid + "'," +
                                        "'" + item.order + "'," +
                                        "?," + // Name 
                                        "?," + // Param1
                                        "?," + // Param2
                                        "?," + // Param3
                                        "?," + // Param4
                                        "?" + // Param5
                                        ");";
                                // Inserts log only the item name, while the update branch below
                                // logs the whole SQL text.
                                TVT.AjouteDebug("TVTDashboardItemAdd:" + item.name);
                                OleDbCommand myCommand1 = new OleDbCommand(sql);

                                // OLE DB binds ? placeholders by position, not by name, so these
                                // Add calls must keep the same order as the ? marks in the SQL.
                                // The @ names only label the parameters.
                                myCommand1.Parameters.Add("@name", OleDbType.Char, 255).Value = item.name;
                                myCommand1.Parameters.Add("@Param1", OleDbType.Char, 4000).Value = item.Param1;
                                myCommand1.Parameters.Add("@Param2", OleDbType.Char, 4000).Value = item.Param2;
                                myCommand1.Parameters.Add("@Param3", OleDbType.Char, 4000).Value = item.Param3;
                                myCommand1.Parameters.Add("@Param4", OleDbType.Char, 4000).Value = item.Param4;
                                myCommand1.Parameters.Add("@Param5", OleDbType.Char, 4000).Value = item.Param5;
                                myCommand1.Connection = myConnection;
                                myCommand1.ExecuteNonQuery();
                                // The new key is read back with @@Identity on the same connection
                                // before anything else runs on it. This works only because the
                                // insert and this query share one command and connection. Running
                                // another insert in between would return the wrong key.
                                sql = "Select @@Identity";
                                myCommand1.CommandText = sql;
                                // Once stored, the key turns the item from new to existing, so a
                                // second call on the same dashboard updates the item instead of
                                // inserting it again. The cast to int assumes a 32-bit identity
                                // column, and a wider value would throw.
                                item.compteur = (int)myCommand1.ExecuteScalar();
                                myCommand1.Dispose();
                                retour = true;
                            }
                            else
                            {
                                // Items are matched by their key only, so an item moved to another
                                // dashboard keeps its old dashboard value. This statement never
                                // changes that column.
                                string sql = "UPDATE ApplicationItems SET " +
                                    "ApplicationItems.[name]=?" +
                                    ",ApplicationItems.[type]='" + item.type + "'" +
                                    ",ApplicationItems.[mid]='" + item.mid + "'" +
                                    ",ApplicationItems.[order]='" + item.order + "'" +
                                    ",ApplicationItems.[Param1]=?" +
                                    ",ApplicationItems.[Param2]=?" +
                                    ",ApplicationItems.[Param3]=?" +
                                    ",ApplicationItems.[Param4]=?" +
                                    ",ApplicationItems.[Param5]=?" +
                                    " WHERE ((ApplicationItems.Compteur)=" + item.compteur + ");";
                                // The logged text holds the literal type, mid, order and key
                                // values, while the name and Param values still show as question
                                // marks.
                                TVT.AjouteDebug("TVTDashboardItem:" + sql);

                                // The parameters follow the ? marks in the SET list: name, then
                                // Param1 to Param5. type, mid and order sit between them as
                                // literals and take no parameter slot.
                                OleDbCommand myCommand1 = new OleDbCommand(sql);
                                myCommand1.Parameters.Add("@name", OleDbType.Char, 255).Value = item.name;
                                myCommand1.Parameters.Add("@Param1", OleDbType.Char, 4000).Value = item.Param1;
                                myCommand1.Parameters.Add("@Param2", OleDbType.Char, 4000).Value = item.Param2;
                                myCommand1.Parameters.Add("@Param3", OleDbType.Char, 4000).Value = item.Param3;
                                myCommand1.Parameters.Add("@Param4", OleDbType.Char, 4000).Value = item.Param4;
                                myCommand1.Parameters.Add("@Param5", OleDbType.Char, 4000).Value = item.Param5;
                                myCommand1.Connection = myConnection;
                                // An item whose compteur matches no row, for instance one already
                                // deleted, updates zero rows without error and is not inserted
                                // again.
                                myCommand1.ExecuteNonQuery();
                                myCommand1.Dispose();
                            }
                        }
                    }

                    // ldiD is processed after ldi, so an item that is in both lists ends up
                    // deleted.
                    if (dashboard.ldiD != null && dashboard.ldiD.Count > 0)
                    {
                        // Deleting here does not remove the item from ldiD or ldi. Both lists are
                        // left as they were for the caller to clear.
                        for (int i = 0; i < dashboard.ldiD.Count; i++)
                        {
                            TVTDashboardItem item = dashboard.ldiD[i];
                            // A compteur of 0 matches no row, so an item that was never saved is
                            // skipped without error.
                            String mySelectQuery = "DELETE * FROM ApplicationItems WHERE (((ApplicationItems.compteur)=" + item.compteur + "));";
                            OleDbCommand myCommandDelete = new OleDbCommand(mySelectQuery);
                            myCommandDelete.Connection = myConnection;
                            myCommandDelete.ExecuteNonQuery();
                            myCommandDelete.Dispose();
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // The exception is not rethrown. Callers see only the false return and the message
                // in the shared error field, which the next failing call overwrites.
                error = ex.Message;
                TVT.AjouteDebug("TVTDashboardItemsUpdateAll: error: " + error);
                retour = false;
            }
            finally
            {
                // This runs on both the normal and the error path, so a connection that failed to
                // open, or failed midway, is still disposed.
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }

            // Duration is measured only on the OLE DB path, because the CE and SQL cases return
            // before startTime is set.
            if (TVT.traceDuration == true)
            {
                startTime = (Environment.TickCount & Int32.MaxValue) - startTime;
                TVT.AjouteDebug("TVTDashboardUpdate: duration of SQL: " + startTime.ToString() + "ms");
            }

            return retour;

        }

        /// <summary>
        /// supprimer un item
        /// </summary>
        /// <param name="id"></param>
        public void TVTDashboardItemDelete(int id)
        {
            // The id is logged before routing, so it reaches the debug log for every database
            // kind.
            TVT.AjouteDebug("TVTDashboardDelete id=" + id);
            // sdf
            int database = TVT.typeDB;
            if (database == 1)
            {
                TVTDashboardItemDeleteCE(id);
                return;
            }
            // sql
            else if (database == 2)
            {
                TVTDashboardItemDeleteSQL(id);
                return;
            }
            OleDbConnection myConnection = null;
            // Same layout as the OLE DB path of the method above: one connection, one statement,
            // errors recorded and not thrown.
            int startTime = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new OleDbConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // id is the ApplicationItems key. An id that matches no row deletes nothing
                    // and raises no error.
                    string sql = "DELETE * FROM ApplicationItems WHERE (((ApplicationItems.compteur)=" + id + "));";
                    OleDbCommand myCommand1 = new OleDbCommand(sql);
                    myCommand1.Connection = myConnection;
                    myCommand1.ExecuteNonQuery();
                    myCommand1.Dispose();
                }
            }
            catch (Exception ex)
            {
                // The method returns normally after a failure, so a caller must read error to
                // learn whether the row was removed.
                error = ex.Message;
                TVT.AjouteDebug("TVTDashboardDelete error=" + error);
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
            if (TVT.traceDuration == true)
            {
                startTime = (Environment.TickCount & Int32.MaxValue) - startTime;
                TVT.AjouteDebug("TVTDashboardDelete: duration of SQL: " + startTime.ToString() + "ms");
            }
        }
        /// <summary>
        /// supprimer tous les items
        /// </summary>
        /// <param name="dashboard"></param>
        public void TVTDashboardItemDeleteAll(TVTDashboard dashboard)
        {
            // sdf
            int database = TVT.typeDB;
            if (database == 1)
            {
                TVTDashboardItemDeleteAllCE(dashboard);
                return;
            }
            // sql
            else if (database == 2)
            {
                TVTDashboardItemDeleteAllSQL(dashboard);
                return;
            }
            OleDbConnection myConnection = null;
            // Follows the same route, connect, run, record and close pattern as
            // TVTDashboardItemDelete, but deletes by parent instead of by key.
            int startTime = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new OleDbConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // Items are chosen by their dashboard column against dashboard.compteur, so
                    // the key must already be set. With a compteur of 0, only items stored with
                    // dashboard 0 are removed. The Applications row and the in-memory ldi list are
                    // left untouched.
                    string sql = "DELETE * FROM ApplicationItems WHERE (((ApplicationItems.dashboard)=" + dashboard.compteur + "));";
                    OleDbCommand myCommand1 = new OleDbCommand(sql);
                    myCommand1.Connection = myConnection;
                    myCommand1.ExecuteNonQuery();
                    myCommand1.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                TVT.AjouteDebug("TVTDashboardDelete error=" + error);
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
            if (TVT.traceDuration == true)
            {
                startTime = (Environment.TickCount & Int32.MaxValue) - startTime;
                TVT.AjouteDebug("TVTDashboardDelete: duration of SQL: " + startTime.ToString() + "ms");
            }
        }

        /// <summary>
        /// ajout d'un nouvel item dashboard
        /// </summary>
        /// <param name="user"></param>
        public void TVTDashboardItemAdd(TVTDashboardItem user)
        {
            // sdf
            int database = TVT.typeDB;
            if (database == 1)
            {
                TVTDashboardItemAddCE(user);
                return;
            }
            // sql
            else if (database == 2)
            {
                TVTDashboardItemAddSQL(user);
                return;
            }
            OleDbConnection myConnection = null;
            int startTime = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new OleDbConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // Same statement as the insert branch of TVTDashboardItemsUpdateAll, run for a
                    // single item on its own connection.
                    string sql = "INSERT INTO ApplicationItems(" +
                                    "[dashboard]" +
                                    ",[type]" +
                                    ",[mid]" +
                                    ",[order]" +
                                    ",[name]" +
                                    ",[Param1]" +
                                    ",[Param2]" +
                                    ",[Param3]" +
                                    ",[Param4]" +
                                    ",[Param5]" +
                                    ") VALUES (";
                            // The item's own key is not in the column list, because the table
                            // assigns it and it is read back below with @@Identity.
                            sql += "'" + user.dashboard + "'," +
                                    "'" + user.type + "'," +
                                    "'" + user.mid + "'," +
                                    "'" + user.order + "'," +
                                    "?," + // Name 
                                    "?," + // Param1
                                    "?," + // Param2
                                    "?," + // Param3
                                    "?," + // Param4
                                    "?" + // Param5
                                    ");";
                    TVT.AjouteDebug("TVTDashboardItemAdd:" + user.name);
                    OleDbCommand myCommand1 = new OleDbCommand(sql);

                    myCommand1.Parameters.Add("@name", OleDbType.Char, 255).Value = user.name;
                    myCommand1.Parameters.Add("@Param1", OleDbType.Char, 4000).Value = user.Param1;
                    myCommand1.Parameters.Add("@Param2", OleDbType.Char, 4000).Value = user.Param2;
                    myCommand1.Parameters.Add("@Param3", OleDbType.Char ,4000).Value = user.Param3;
                    myCommand1.Parameters.Add("@Param4", OleDbType.Char, 4000).Value = user.Param4;
                    myCommand1.Parameters.Add("@Param5", OleDbType.Char, 4000).Value = user.Param5;
                    myCommand1.Connection = myConnection;
                    myCommand1.ExecuteNonQuery();
                    sql = "Select @@Identity";
                    myCommand1.CommandText = sql;
                    // On success the item gets its new key, so a later TVTDashboardItemsUpdateAll
                    // treats it as existing. If the insert throws, compteur keeps its previous
                    // value, and only error records the failure.
                    user.compteur = (int)myCommand1.ExecuteScalar();
                    myCommand1.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                TVT.AjouteDebug("TVTDashboardItemAdd: error: " + error);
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

            if (TVT.traceDuration == true)
            {
                startTime = (Environment.TickCount & Int32.MaxValue) - startTime;
                TVT.AjouteDebug("TVTDashboardItemAdd: duration of SQL: " + startTime.ToString() + "ms");
            }

        }

        /// <summary>
        /// ajout de tous les items dashboard
        /// </summary>
        /// <param name="dashboard"></param>
        public void TVTDashboardItemAddAll(TVTDashboard dashboard)
        {
            // sdf
            int database = TVT.typeDB;
            if (database == 1)
            {
                TVTDashboardItemAddAllCE(dashboard);
                return;
            }
            // sql
            else if (database == 2)
            {
                TVTDashboardItemAddAllSQL(dashboard);
                return;
            }

            OleDbConnection myConnection = null;
            int startTime = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new OleDbConnection(myConnectionString);
                if (myConnection != null)
                {
                    // Every item in ldi is inserted whatever its compteur holds. An item that
                    // already has a row gets a second one, and its compteur is replaced by the new
                    // key. A null ldi makes the Count access throw, and the catch below records
                    // that in error.
                    myConnection.Open();
                    // tous les items
                    for (int i = 0; i < dashboard.ldi.Count; i++)
                    {
                        TVTDashboardItem item = dashboard.ldi[i];
                        String sql = "INSERT INTO ApplicationItems(" +
                                        "[dashboard]" +
                                        ",[type]" +
                                        ",[mid]" +
                                        ",[order]" +
                                        ",[name]" +
                                        ",[Param1]" +
                                        ",[Param2]" +
                                        ",[Param3]" +
                                        ",[Param4]" +
                                        ",[Param5]" +
                                        ") VALUES (";
                        sql += "'" + item.dashboard + "'," +
                                "'" + item.type + "'," +
                                "'" + item.mid + "'," +
                                "'" + item.order + "'," +
                                "?," + // Name 
                                "?," + // Param1
                                "?," + // Param2
                                "?," + // Param3
                                "?," + // Param4
                                "?" + // Param5
                                ");";
                        TVT.AjouteDebug("TVTDashboardItemAdd:" + item.name);
                        OleDbCommand myCommand1 = new OleDbCommand(sql);

                        myCommand1.Parameters.Add("@name", OleDbType.Char, 255).Value = item.name;
                        myCommand1.Parameters.Add("@Param1", OleDbType.Char, 4000).Value = item.Param1;
                        myCommand1.Parameters.Add("@Param2", OleDbType.Char, 4000).Value = item.Param2;
                        myCommand1.Parameters.Add("@Param3", OleDbType.Char, 4000).Value = item.Param3;
                        myCommand1.Parameters.Add("@Param4", OleDbType.Char, 4000).Value = item.Param4;
                        myCommand1.Parameters.Add("@Param5", OleDbType.Char, 4000).Value = item.Param5;
                        myCommand1.Connection = myConnection;
                        myCommand1.ExecuteNonQuery();
                        sql = "Select @@Identity";
                        myCommand1.CommandText = sql;
                        // A failure ends the loop. Earlier items keep their new keys, while the
                        // failing item and the ones after it are not inserted and keep their old
                        // compteur.
                        item.compteur = (int)myCommand1.ExecuteScalar();
                        myCommand1.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                TVT.AjouteDebug("TVTDashboardItemAdd: error: " + error);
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

            if (TVT.traceDuration == true)
            {
                startTime = (Environment.TickCount & Int32.MaxValue) - startTime;
                TVT.AjouteDebug("TVTDashboardItemAdd: duration of SQL: " + startTime.ToString() + "ms");
            }
        }

        /// <summary>
        /// avoir la liste des applications pour la gestion des utilisateurs
        /// </summary>
        /// <returns></returns>
        public List<TVTDashboard> getTVTDashboardList(int company_ID)
        {
            // sdf
            int database = TVT.typeDB;
            if (database == 1)
            {
                return getTVTDashboardListCE(company_ID);
            }
            // sql
            else if (database == 2)
            {
                return getTVTDashboardListSQL(company_ID);
            }
            // On an exception this list is still returned and holds the rows read before the
            // failure, possibly none. Only error tells the two cases apart.
            List<TVTDashboard> list = new List<TVTDashboard>();
            OleDbConnection myConnection = null;
            int startTime = Environment.TickCount & Int32.MaxValue;
            try
            {
                // The read connection string is used, yet the empty-company case below writes
                // through it. That string must therefore allow inserts.
                myConnection = new OleDbConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // company_ID is concatenated as an integer, so only that company's rows come
                    // back, sorted by name.
                    String mySelectQuery = "SELECT * FROM Applications WHERE ((Applications.company_ID)=" + company_ID + ") ORDER BY Applications.name;";
                    OleDbCommand myCommand = new OleDbCommand(mySelectQuery);
                    myCommand.Connection = myConnection;
                    OleDbDataReader myReader = myCommand.ExecuteReader();
                    while (myReader.Read())
                    {
                        TVTDashboard one = new TVTDashboard();
                        // Columns are read by position, so this code depends on the physical
                        // column order of Applications: key, company_ID, name, Bdds, level, Param1
                        // to Param5, then dirType.
                        if (!myReader.IsDBNull(0))
                        {
                            // A null column is skipped, so the matching field keeps whatever value
                            // the new TVTDashboard object was built with.
                            one.compteur = myReader.GetInt32(0);
                        }
                        if (!myReader.IsDBNull(1))
                        {
                            one.company_ID = myReader.GetInt32(1);
                        }
                        if (!myReader.IsDBNull(2))
                        {
                            one.name = myReader.GetString(2);
                        }
                        if (!myReader.IsDBNull(3))
                        {
                            one.Bdds = myReader.GetString(3);
                        }
                        if (!myReader.IsDBNull(4))
                        {
                            // level is the column TVTDashboardDelete1 matches against a parent's
                            // key to find children. The Master Level row created below stores 0.
                            one.level = myReader.GetInt32(4);
                        }
                        if (!myReader.IsDBNull(5))
                        {
                            one.Param1 = myReader.GetString(5);
                        }
                        if (!myReader.IsDBNull(6))
                        {
                            one.Param2 = myReader.GetString(6);
                        }
                        if (!myReader.IsDBNull(7))
                        {
                            one.Param3 = myReader.GetString(7);
                        }
                        if (!myReader.IsDBNull(8))
                        {
                            one.Param4 = myReader.GetString(8);
                        }
                        if (!myReader.IsDBNull(9))
                        {
                            one.Param5 = myReader.GetString(9);
                        }
                        if (!myReader.IsDBNull(10))
                        {
                            // dirType 1 is the value for which TVTDashboardDelete, when given it,
                            // also deletes the rows under this one.
                            one.dirType = myReader.GetInt32(10);
                        }
                        list.Add(one);
                    }
                    // The reader is closed before the insert because the connection cannot run
                    // another command while a reader is open on it.
                    myReader.Close();
                    myReader.Dispose();
                    // A company with no Applications rows gets a root row named Master Level with
                    // level 0 and dirType 1, and the returned list holds only that row. The next
                    // call finds the row, so it is created once per company unless it is deleted
                    // later.
                    if (list.Count == 0)
                    {
                        // add one one level
                        string sql = "INSERT INTO Applications([name],[level],[dirType],[company_ID]) VALUES (";
                        // Level, dirType and company_ID go in as quoted literals, so name is the
                        // only ? mark and only one parameter is added below.
                        sql = sql +
                                "?," + // Name 
                                "'0'," + // Level
                                "'1'," + // dirType
                                "'" + company_ID + "');";
                        myCommand = new OleDbCommand(sql);
                        myCommand.Parameters.Add("@name", OleDbType.Char, 50).Value = "Master Level";
                        myCommand.Connection = myConnection;
                        myCommand.ExecuteNonQuery();
                        sql = "Select @@Identity";
                        myCommand.CommandText = sql;
                        TVTDashboard one = new TVTDashboard();
                        // The returned object is filled from the values just written, not read
                        // back. Bdds and Param1 to Param5 are not set on it.
                        one.compteur = (int)myCommand.ExecuteScalar();
                        one.level = 0;
                        one.name = "Master Level";
                        one.dirType = 1;
                        one.company_ID = company_ID;
                        list.Add(one);
                        myCommand.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                TVT.AjouteDebug(error);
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
            if (TVT.traceDuration == true)
            {
                startTime = (Environment.TickCount & Int32.MaxValue) - startTime;
                TVT.AjouteDebug("getTVTDashboardList: duration of SQL: " + startTime.ToString() + "ms");
            }
            return list;
        }

        /// <summary>
        /// Update application
        /// </summary>
        /// <param name="user"></param>
        public void TVTDashboardUpdate(TVTDashboard user)
        {
            // sdf
            int database = TVT.typeDB;
            if (database == 1)
            {
                TVTDashboardUpdateCE(user);
                return;
            }
            // sql
            else if (database == 2)
            {
                TVTDashboardUpdateSQL(user);
                return;
            }
            OleDbConnection myConnection = null;
            int startTime = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new OleDbConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // The row is matched by user.compteur, so a compteur of 0 or a deleted key
                    // updates no row and raises no error. company_ID is not in the SET list, so
                    // this method never moves a dashboard to another company.
                    string sql = "UPDATE Applications SET " +
                        "Applications.[name]=?" +
                        ",Applications.[Bdds]=?" +
                        ",Applications.[Level]='" + user.level + "'" +
                        ",Applications.[dirType]='" + user.dirType + "'" +
                        ",Applications.[Param1]=?" +
                        ",Applications.[Param2]=?" +
                        ",Applications.[Param3]=?" +
                        ",Applications.[Param4]=?" +
                        ",Applications.[Param5]=?" +
                        " WHERE ((Applications.Compteur)=" + user.compteur + ");";
                    TVT.AjouteDebug("TVTDashboard:" + sql);
                    OleDbCommand myCommand1 = new OleDbCommand(sql);
                    // The seven parameters fill the ? marks in order: name, Bdds, then Param1 to
                    // Param5. Level and dirType sit between them as literals and take no slot.
                    myCommand1.Parameters.Add("@name", OleDbType.Char, 255).Value = user.name;
                    myCommand1.Parameters.Add("@Bdds", OleDbType.Char, 255).Value = user.Bdds;
                    myCommand1.Parameters.Add("@Param1", OleDbType.Char, 4000).Value = user.Param1;
                    myCommand1.Parameters.Add("@Param2", OleDbType.Char, 4000).Value = user.Param2;
                    myCommand1.Parameters.Add("@Param3", OleDbType.Char ,4000).Value = user.Param3;
                    myCommand1.Parameters.Add("@Param4", OleDbType.Char, 4000).Value = user.Param4;
                    myCommand1.Parameters.Add("@Param5", OleDbType.Char, 4000).Value = user.Param5;
                    myCommand1.Connection = myConnection;
                    myCommand1.ExecuteNonQuery();
                    myCommand1.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                TVT.AjouteDebug("TVTDashboardUpdate: error: " + error);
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
            if (TVT.traceDuration == true)
            {
                startTime = (Environment.TickCount & Int32.MaxValue) - startTime;
                TVT.AjouteDebug("TVTDashboardUpdate: duration of SQL: " + startTime.ToString() + "ms");
            }
        }

        /// <summary>
        /// supprimer recursivement les items
        /// </summary>
        /// <param name="id"></param>
        public void TVTDashboardDelete1(ref OleDbConnection myConnection, int id, int dirType)
        {
            // The connection must already be open, with no reader open on it. Nothing here catches
            // exceptions, so a failure goes to the caller, which in TVTDashboardDelete records it
            // in error.
            OleDbCommand myCommand1;
            string mySelectQuery;
            // dirType is passed down unchanged. With 1, every descendant is also searched for
            // children, whatever its own dirType column holds. With any other value, only this row
            // and its items are removed, and rows whose level equals id stay in place.
            if (dirType == 1)
            {
                List<int> ldashboard = new List<int>();
                // headers
                mySelectQuery = "SELECT * FROM Applications WHERE ((Applications.level)=" + id + ");";
                myCommand1 = new OleDbCommand(mySelectQuery);
                myCommand1.Connection = myConnection;
                OleDbDataReader myReader1 = myCommand1.ExecuteReader();
                // Each id is collected into a list before recursing, and the reader is closed
                // first, so the recursive calls can run their own commands on the same connection.
                // Rows with a null or 0 key are skipped, so a zero id never starts a recursive
                // delete.
                while (myReader1.Read())
                {
                    int compteur = 0;
                    if (!myReader1.IsDBNull(0))
                    {
                        compteur = myReader1.GetInt32(0);
                    }
                    if( compteur != 0)
                        ldashboard.Add(compteur);
                }
                myReader1.Close();
                myReader1.Dispose();
                for (int i = 0; i < ldashboard.Count; i++)
                {
                    // The level links must form a tree. A row whose level leads back to an
                    // ancestor or to itself would make this recursion never end.
                    TVTDashboardDelete1(ref myConnection, ldashboard[i],dirType);
                }
            }
            // dashboard
            mySelectQuery = "DELETE * FROM ApplicationItems WHERE (((ApplicationItems.dashboard)=" + id + "));";
            // Items go before their Applications row and children before their parent. No
            // transaction spans the recursion, so a failure partway leaves the rows already
            // deleted gone and the rest in place.
            myCommand1 = new OleDbCommand(mySelectQuery);
            myCommand1.Connection = myConnection;
            myCommand1.ExecuteNonQuery();
            myCommand1.Dispose();
            // header ou dashboard
            mySelectQuery = "DELETE * FROM Applications WHERE (((Applications.compteur)=" + id + "));";
            myCommand1 = new OleDbCommand(mySelectQuery);
            myCommand1.Connection = myConnection;
            myCommand1.ExecuteNonQuery();
            myCommand1.Dispose();
        }

        /// <summary>
        /// supprimer un dashboard
        /// </summary>
        /// <param name="id"></param>
        public void TVTDashboardDelete(int id,int dirType)
        {
            TVT.AjouteDebug("TVTDashboardDelete id=" + id);
            // sdf
            int database = TVT.typeDB;
            if (database == 1)
            {
                TVTDashboardDeleteCE(id, dirType);
                return;
            }
            // sql
            else if (database == 2)
            {
                TVTDashboardDeleteSQL(id, dirType);
                return;
            }
            // dirType comes from the caller and is not read from the row. It alone decides whether
            // the subtree under id is deleted too.
            OleDbConnection myConnection = null;
            int startTime = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new OleDbConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // Every command of the recursive delete shares this single connection, which
                    // the finally block below closes.
                    TVTDashboardDelete1(ref myConnection, id, dirType);
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                TVT.AjouteDebug("TVTDashboardDelete error=" + error);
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
            if (TVT.traceDuration == true)
            {
                startTime = (Environment.TickCount & Int32.MaxValue) - startTime;
                TVT.AjouteDebug("TVTDashboardDelete: duration of SQL: " + startTime.ToString() + "ms");
            }
        }

        /// <summary>
        /// Add dashboard
        /// </summary>
        /// <param name="user"></param>
        public void TVTDashboardAdd(TVTDashboard user, int company_ID)
        {
            // sdf
            int database = TVT.typeDB;
            if (database == 1)
            {
                TVTDashboardAddCE(user, company_ID);
                return;
            }
            // sql
            else if (database == 2)
            {
                TVTDashboardAddSQL(user, company_ID);
                return;
            }
            OleDbConnection myConnection = null;
            int startTime = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new OleDbConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // company_ID comes from the argument rather than from user, and this method
                    // does not write it back into user.company_ID.
                    string sql = "INSERT INTO Applications([company_ID],[name],[Bdds],[Level],[dirType],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";
                    sql += "'" + company_ID + "'," +
                            "?," + // Name 
                            "?," + // Bdds
                            "'" + user.level + "'," + // Level
                            "'" + user.dirType + "'," + // dirType
                            "?," + // Param1
                            "?," + // Param2
                            "?," + // Param3
                            "?," + // Param4
                            "?" + // Param5
                            ");";
                    TVT.AjouteDebug("TVTDashboardAdd:" + user.name);
                    OleDbCommand myCommand1 = new OleDbCommand(sql);
                    // The seven parameters fill the seven ? marks in order: name, Bdds, then
                    // Param1 to Param5. The company, Level and dirType values are literals.
                    myCommand1.Parameters.Add("@name", OleDbType.Char, 255).Value = user.name;
                    myCommand1.Parameters.Add("@Bdds", OleDbType.Char, 255).Value = user.Bdds;
                    myCommand1.Parameters.Add("@Param1", OleDbType.Char, 4000).Value = user.Param1;
                    myCommand1.Parameters.Add("@Param2", OleDbType.Char, 4000).Value = user.Param2;
                    myCommand1.Parameters.Add("@Param3", OleDbType.Char, 4000).Value = user.Param3;
                    myCommand1.Parameters.Add("@Param4", OleDbType.Char, 4000).Value = user.Param4;
                    myCommand1.Parameters.Add("@Param5", OleDbType.Char, 4000).Value = user.Param5;
                    myCommand1.Connection = myConnection;
                    myCommand1.ExecuteNonQuery();
                    sql = "Select @@Identity";
                    myCommand1.CommandText = sql;
                    // user.compteur receives the new key. If the insert throws, it keeps its
                    // previous value, and only error records the failure.
                    user.compteur = (int)myCommand1.ExecuteScalar();
                    myCommand1.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                TVT.AjouteDebug("TVTDashboardAdd: error: " + error);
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

            if (TVT.traceDuration == true)
            {
                startTime = (Environment.TickCount & Int32.MaxValue) - startTime;
                TVT.AjouteDebug("TVTDashboardAdd: duration of SQL: " + startTime.ToString() + "ms");
            }

        }

        /// <summary>
        /// avoir la liste des licences pour la gestion des utilisateurs
        /// </summary>
        /// <returns></returns>
        public List<TVTLicenceItem> getTVTLicenceItemList(int dashboard)
        {
            // sdf
            int database = TVT.typeDB;
            if (database == 1)
            {
                return getTVTLicenceItemListCE(dashboard);
            }
            // sql
            else if (database == 2)
            {
               // The SQL routine takes two more arguments. 0 and an empty string are passed for
               // them here.
               return getTVTLicenceItemListSQL(dashboard, 0, "");
            }
            // As in getTVTDashboardList, a failure still returns the rows read so far, possibly
            // none, and only error records it.
            List<TVTLicenceItem> list = new List<TVTLicenceItem>();
            OleDbConnection myConnection = null;
            int startTime = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new OleDbConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // Licence rows are chosen where their level column equals the dashboard
                    // argument. No ordering is requested, so rows come back in whatever order the
                    // provider returns them.
                    String mySelectQuery = "SELECT * FROM Licences WHERE ((Licences.level)=" + dashboard + ");";
                    OleDbCommand myCommand = new OleDbCommand(mySelectQuery);
                    myCommand.Connection = myConnection;
                    OleDbDataReader myReader = myCommand.ExecuteReader();
                    while (myReader.Read())
                    {
                        // Columns are read by position: key, level, name, then Param1 to Param3.
                        // Any further columns in Licences are ignored, and null columns leave the
                        // field as it was after construction.
                        TVTLicenceItem one = new TVTLicenceItem();
                        if (!myReader.IsDBNull(0))
                        {
                            one.compteur = myReader.GetInt32(0);
                        }
                        if (!myReader.IsDBNull(1))
                        {
                            one.level = myReader.GetInt32(1);
                        }
                        if (!myReader.IsDBNull(2))
                        {
                            one.name = myReader.GetString(2);
                        }
                        if (!myReader.IsDBNull(3))
                        {
                            one.Param1 = myReader.GetString(3);
                        }
                        if (!myReader.IsDBNull(4))
                        {
                            one.Param2 = myReader.GetString(4);
                        }
                        if (!myReader.IsDBNull(5))
                        {
                            one.Param3 = myReader.GetString(5);
                        }
                        list.Add(one);
                    }
                    myReader.Close();
                    myReader.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                TVT.AjouteDebug(error);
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
            if (TVT.traceDuration == true)
            {
                startTime = (Environment.TickCount & Int32.MaxValue) - startTime;
                TVT.AjouteDebug("getTVTLicenceList: duration of SQL: " + startTime.ToString() + "ms");
            }
            return list;
        }
    }
}
