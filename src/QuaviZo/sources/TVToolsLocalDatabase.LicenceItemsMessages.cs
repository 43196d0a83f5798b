/*
 * Stores licence items, message items and message headers in the local database. Each public
 * method first checks TVT.typeDB: 1 hands off to its CE variant, 2 to its SQL variant, and any
 * other value runs the OleDb code written here. Every OleDb path opens its own connection per
 * call, using myConnectionString for writes and myConnectionStringRead for reads, and closes it in
 * finally. Rows are keyed by compteur: an item with compteur 0 is inserted and receives its
 * generated key through Select @@Identity on the same connection, while a non-zero compteur is
 * updated or deleted. Exceptions are not rethrown; their message goes into the shared error field.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlServerCe;
using System.Data.SqlClient;


namespace QuaviZo.sources {
    public partial class TVToolsLocalDatabase {

        /// <summary>
        /// Saves a licence's pending changes over one connection. Each ldi entry is inserted when
        /// its compteur is 0 and updated by compteur otherwise, then each ldiD entry is deleted by
        /// compteur. Returns true when at least one insert ran, so a call that only updates or
        /// deletes returns false even when it succeeds. No transaction wraps the loops: if the
        /// third item fails, the first two stay written, the rest are skipped, and the result still
        /// reflects any earlier insert.
        /// </summary>
        public bool TVTLicenceItemsUpdateAll(TVTLicence dashboard) {
            // Only typeDB values 1 and 2 leave here; any other value, 0 included, falls through to
            // the OleDb code below.
            switch (TVT.typeDB) {
                case 1: return TVTLicenceItemsUpdateAllCE(dashboard);
                case 2: return TVTLicenceItemsUpdateAllSQL(dashboard);
            }

            bool t = false;
            OleDbConnection myConnection = null;
            // Masking with Int32.MaxValue clears the sign bit, so a TickCount that has gone
            // negative still gives a non-negative start; for example -5 becomes 2147483643. The
            // end tick gets the same mask before the subtraction.
            int t3 = System.Environment.TickCount & Int32.MaxValue;
            try {
                myConnection = new OleDbConnection(myConnectionString);
                if (myConnection != null) {
                    myConnection.Open();
                    // A null or empty ldi skips the insert and update pass without error, and the
                    // deletion pass below still runs.
                    if ((dashboard.ldi != null) && (dashboard.ldi.Count > 0)) {
                        for (int i = 0; i < dashboard.ldi.Count; i++) {
                            TVTLicenceItem di = dashboard.ldi[i];
                            // compteur 0 marks an item that has never been stored; any other value
                            // is used as the key of an existing Licences row.
                            if (di.compteur == 0) {
                                // level is spliced into the text as a quoted literal, while the
                                // four text columns are bound through the '?' placeholders.
                                string sql = "INSERT INTO Licences([level],[name],[Param1],[Param2],[Param3]) VALUES (";
                                sql += "'" + di.level + "',";
                                sql += "?,";
                                sql += "?,";
                                sql += "?,";
                                sql += "?);";
                                TVT.AjouteDebug("TVTLicenceItemAdd:" + di.name);
                                TVT.AjouteDebug(sql);
                                OleDbCommand myCommand2 = new OleDbCommand(sql);
                                // OleDb binds '?' placeholders by position, not by the @ names.
                                // These Add calls must therefore stay in the order name, Param1,
                                // Param2, Param3 to match the placeholders; 255 and 4000 are the
                                // declared sizes.
                                myCommand2.Parameters.Add("@name", OleDbType.Char, 255).Value = di.name;
                                myCommand2.Parameters.Add("@Param1", OleDbType.Char, 4000).Value = di.Param1;
                                myCommand2.Parameters.Add("@Param2", OleDbType.Char, 4000).Value = di.Param2;
                                myCommand2.Parameters.Add("@Param3", OleDbType.Char, 4000).Value = di.Param3;
                                myCommand2.Connection = myConnection;
                                myCommand2.ExecuteNonQuery();
                                // Reusing this command keeps the query on the same open
                                // connection, which is what lets @@Identity report the key of the
                                // row just inserted.
                                sql = "Select @@Identity";
                                myCommand2.CommandText = sql;
                                // Writing the key back into the item makes a later save of the
                                // same object take the UPDATE branch instead of inserting the row
                                // again.
                                di.compteur = (int)myCommand2.ExecuteScalar();
                                TVT.AjouteDebug("compteur=" + di.compteur.ToString());
                                myCommand2.Dispose();
                                t = true;
                            }
                            else {
                                // The update rewrites only name and Param1–Param3 and leaves level
                                // as stored. If compteur matches no row, the statement changes
                                // nothing and no error is raised.
                                string sql = "UPDATE Licences SET Licences.[name]=?";
                                sql += ",Licences.[Param1]=?";
                                sql += ",Licences.[Param2]=?";
                                sql += ",Licences.[Param3]=?";
                                sql += " WHERE ((Licences.Compteur)="+di.compteur+");";
                                TVT.AjouteDebug("TVTLicenceItem:" + sql);
                                OleDbCommand myCommand2 = new OleDbCommand(sql);
                                myCommand2.Parameters.Add("@name", OleDbType.Char, 255).Value = di.name;
                                myCommand2.Parameters.Add("@Param1", OleDbType.Char, 4000).Value = di.Param1;
                                myCommand2.Parameters.Add("@Param2", OleDbType.Char, 4000).Value = di.Param2;
                                myCommand2.Parameters.Add("@Param3", OleDbType.Char, 4000).Value = di.Param3;
                                myCommand2.Connection = myConnection;
                                myCommand2.ExecuteNonQuery();
                                myCommand2.Dispose();
                            }
                        }
                    }
                    // Deletions run after all inserts and updates, on the same connection. An ldiD
                    // entry whose compteur is absent from the table deletes nothing.
                    if ((dashboard.ldiD != null) && (dashboard.ldiD.Count > 0)) {
                        for (int i = 0; i < dashboard.ldiD.Count; i++) {
                            TVTLicenceItem di = dashboard.ldiD[i];
                            // Rows are removed from the table only; ldiD itself is not cleared
                            // here, so saving the same object again repeats the same deletes.
                            string sql = "DELETE * FROM Licences WHERE (((Licences.compteur)=" + di.compteur + "));";
                            OleDbCommand myCommand2 = new OleDbCommand(sql);
                            myCommand2.Connection = myConnection;
                            myCommand2.ExecuteNonQuery();
                            myCommand2.Dispose();
                        }
                    }
                }
            }
            catch (Exception exc) {
                // Any failure ends up here, including a connection that cannot open. The message
                // overwrites error and is logged, and the method returns whatever t held at that
                // moment.
                error = exc.Message;
                TVT.AjouteDebug("TVTLicenceItemsUpdateAll catch error= "+exc.Message);
            }
            finally {
                // finally runs on success and on failure alike. Close is called only if Open got
                // as far as opening the connection, then the connection is disposed.
                if (myConnection != null) {
                    if (myConnection.State == ConnectionState.Open) { myConnection.Close(); }
                    myConnection.Dispose();
                }
            }
            // Duration is the masked end tick minus t3: a start of 1200 and an end of 1500 logs
            // 300ms. Nothing is measured or logged unless TVT.traceDuration is set.
            if (TVT.traceDuration) { int t4 = (System.Environment.TickCount & Int32.MaxValue) - t3; TVT.AjouteDebug("TVTMessageUpdate: duration of SQL: " + t4.ToString()+ "ms"); }
            return t;
        }


        /// <summary>
        /// Returns the MMessageItems rows whose dashboard column equals the given id, highest order
        /// first. On this path the result is never null: after a failure it holds the rows read
        /// before the error, possibly none.
        /// </summary>
        public List<TVTMessageItem> getTVTMessageItemList(int dashboard) {
            switch (TVT.typeDB) {
                case 1: return getTVTMessageItemListCE(dashboard);
                case 2: return getTVTMessageItemListSQL(dashboard);
            }

            List<TVTMessageItem> t2 = new List<TVTMessageItem>();
            OleDbConnection myConnection = null;
             int t3 = System.Environment.TickCount & Int32.MaxValue;
             try {
                // Reads use myConnectionStringRead, while the save and delete methods use
                // myConnectionString.
                myConnection = new OleDbConnection(myConnectionStringRead);
                if (myConnection != null) {
                    myConnection.Open();
                    // dashboard is an int, so the filter value is a plain number. DESC puts an
                    // item with order 9 ahead of one with order 2.
                    string sql = "SELECT * FROM MMessageItems WHERE ((MMessageItems.dashboard)=" + dashboard + ") ORDER BY MMessageItems.order DESC;";
                    OleDbCommand myCommand2 = new OleDbCommand(sql);
                    myCommand2.Connection = myConnection;
                    OleDbDataReader myReader2 = myCommand2.ExecuteReader();
                    while (myReader2.Read()) {
                        TVTMessageItem di = new TVTMessageItem();
                        // Columns are read by position 0 through 11, so the table's column order
                        // must be compteur, dashboard, type, mid, order, name, Param1–Param5, dt.
                        // A NULL column leaves that property at its TVTMessageItem default. A
                        // stored type that does not match the Get call throws, and the loop ends
                        // through the catch.
                        if (!myReader2.IsDBNull(0)) { di.compteur = myReader2.GetInt32(0); }
                        if (!myReader2.IsDBNull(1)) { di.dashboard = myReader2.GetInt32(1); }
                        if (!myReader2.IsDBNull(2)) { di.type = myReader2.GetInt32(2); }
                        if (!myReader2.IsDBNull(3)) { di.mid = myReader2.GetInt32(3); }
                        if (!myReader2.IsDBNull(4)) { di.order = myReader2.GetInt32(4); }
                        if (!myReader2.IsDBNull(5)) { di.name = myReader2.GetString(5); }
                        if (!myReader2.IsDBNull(6)) { di.Param1 = myReader2.GetString(6); }
                        if (!myReader2.IsDBNull(7)) { di.Param2 = myReader2.GetString(7); }
                        if (!myReader2.IsDBNull(8)) { di.Param3 = myReader2.GetString(8); }
                        if (!myReader2.IsDBNull(9)) { di.Param4 = myReader2.GetString(9); }
                        if (!myReader2.IsDBNull(10)) { di.Param5 = myReader2.GetString(10); }
                        if (!myReader2.IsDBNull(11)) { di.dt = myReader2.GetDateTime(11); }
                        t2.Add(di);
                    }
                    myReader2.Close();
                    myReader2.Dispose();
                }
            }
            catch (Exception exc) {
                error = exc.Message;
                // The bare message is logged with no method prefix, unlike most of the other catch
                // blocks here.
                TVT.AjouteDebug(error);
            }
            finally {
                if (myConnection != null) {
                    if (myConnection.State == ConnectionState.Open) { myConnection.Close(); }
                    myConnection.Dispose();
                }
            }
             if (TVT.traceDuration) { int t4 = (System.Environment.TickCount & Int32.MaxValue) - t3; TVT.AjouteDebug("getTVTMessageList: duration of SQL: " + t4.ToString()+"ms"); }
          return t2;
        }


        /// <summary>
        /// Overwrites one existing MMessageItems row, chosen by user.compteur, with user's name,
        /// type, mid, order, Param1–Param5 and dt; the dashboard column is left as stored. Nothing
        /// is inserted when compteur is 0 or unknown, because the update then matches no row.
        /// Failures set error but write no debug line.
        /// </summary>
        public void TVTMessageItemsUpdate(TVTMessageItem user) {
            switch (TVT.typeDB) {
                case 1: TVTMessageItemsUpdateCE(user); return;
                case 2: TVTMessageItemsUpdateSQL(user); return;
            }

            OleDbConnection myConnection = null;
              // t4 is declared up front here but is filled only when tracing is on.
              int t4 = 0;
              int t3 = System.Environment.TickCount & Int32.MaxValue;
              try {
                  myConnection = new OleDbConnection(myConnectionString);
                  if (myConnection != null) {
                      myConnection.Open();
                      // The date is written as a #yyyy-MM-dd HH:mm# literal, so seconds are
                      // dropped: a dt at 14:05:59 is stored as 14:05.
                      string dt2 = user.dt.ToString("yyyy-MM-dd HH:mm");
                      string sql = "UPDATE MMessageItems SET MMessageItems.[name]=?";
                      // type, mid and order are spliced in as quoted literals. name and
                      // Param1–Param5 go through '?' placeholders, which must stay in the same
                      // order as the Add calls below because OleDb binds by position.
                      sql += ",MMessageItems.[type]='" + user.type + "'";
                      sql += ",MMessageItems.[mid]='" + user.mid + "'";
                      sql += ",MMessageItems.[order]='" + user.order + "'";
                      sql += ",MMessageItems.[Param1]=?";
                      sql += ",MMessageItems.[Param2]=?";
                      sql += ",MMessageItems.[Param3]=?";
                      sql += ",MMessageItems.[Param4]=?";
                      sql += ",MMessageItems.[Param5]=?";
                      sql += ",MMessageItems.[dt]=#" + dt2 + "#";
                      sql += " WHERE ((MMessageItems.Compteur)=" + user.compteur + ");";
                      TVT.AjouteDebug("TVTMessageItem:" + sql);
                      OleDbCommand myCommand2 = new OleDbCommand(sql);
                      // name is declared at 255 and the five parameters at 4000, matching the
                      // sizes used by the insert paths.
                      myCommand2.Parameters.Add("@name", OleDbType.Char, 255).Value = user.name;
                      myCommand2.Parameters.Add("@Param1", OleDbType.Char, 4000).Value = user.Param1;
                      myCommand2.Parameters.Add("@Param2", OleDbType.Char, 4000).Value = user.Param2;
                      myCommand2.Parameters.Add("@Param3", OleDbType.Char, 4000).Value = user.Param3;
                      myCommand2.Parameters.Add("@Param4", OleDbType.Char, 4000).Value = user.Param4;
                      myCommand2.Parameters.Add("@Param5", OleDbType.Char, 4000).Value = user.Param5;
                      myCommand2.Connection = myConnection;
                      myCommand2.ExecuteNonQuery();
                      myCommand2.Dispose();
                  }
              }
              catch (Exception exc) {
                  error = exc.Message;
              }
              finally {
                  if (myConnection != null) {
                      if (myConnection.State == ConnectionState.Open) { myConnection.Close(); }
                      myConnection.Dispose();
                  }
              }
              if (TVT.traceDuration) { t4 = (System.Environment.TickCount & Int32.MaxValue) - t3; TVT.AjouteDebug("TVTMessageUpdate: duration of SQL: " + t4.ToString()+"ms"); }
        }


        /// <summary>
        /// Same save pass as TVTLicenceItemsUpdateAll, but for message items. Items with compteur 0
        /// are inserted, the rest are updated (dt, type, mid and order included), and then every
        /// ldiD entry is deleted by compteur. Returns true only when at least one insert ran. On
        /// failure error is set, but nothing is logged.
        /// </summary>
        public bool TVTMessageItemsUpdateAll(TVTMessage dashboard) {
            switch (TVT.typeDB) {
                case 1: return TVTMessageItemsUpdateAllCE(dashboard);
                case 2: return TVTMessageItemsUpdateAllSQL(dashboard);
            }

            bool t = false;
            OleDbConnection myConnection = null;
            int t3 = System.Environment.TickCount & Int32.MaxValue;
            try {
                myConnection = new OleDbConnection(myConnectionString);
                if (myConnection != null) {
                    myConnection.Open();
                    // Without braces, this if guards only the for loop that follows; the deletion
                    // block further down is checked separately.
                    if ((dashboard.ldi != null) && (dashboard.ldi.Count>0))
                    for (int i = 0; i < dashboard.ldi.Count; i++) {
                        TVTMessageItem di = dashboard.ldi[i];
                        // dt2 is computed before the branch because both the insert and the update
                        // write dt.
                        string dt2 = di.dt.ToString("yyyy-MM-dd HH:mm");
                        if (di.compteur == 0) {
                            string sql = "INSERT INTO MMessageItems([dashboard],[type],[mid],[order],[name],[Param1],[Param2],[Param3],[Param4],[Param5],[dt]) VALUES (";
                            // The item's own dashboard value is inserted; it is not taken from the
                            // argument's compteur, so each new item must already carry its parent
                            // key.
                            sql += "'" + di.dashboard + "',";
                            sql += "'" + di.type + "',";
                            sql += "'" + di.mid + "',";
                            sql += "'" + di.order + "',";
                            sql += "?,";
                            sql += "?,";
                            sql += "?,";
                            sql += "?,";
                            sql += "?,";
                            sql += "?,";
                            sql += "#" + dt2 + "#);";
                            TVT.AjouteDebug("TVTMessageItemAdd:" + di.name);
                            OleDbCommand myCommand2 = new OleDbCommand(sql);
                            myCommand2.Parameters.Add("@name", OleDbType.Char, 255).Value = di.name;
                            myCommand2.Parameters.Add("@Param1", OleDbType.Char, 4000).Value = di.Param1;
                            myCommand2.Parameters.Add("@Param2", OleDbType.Char, 4000).Value = di.Param2;
                            myCommand2.Parameters.Add("@Param3", OleDbType.Char, 4000).Value = di.Param3;
                            myCommand2.Parameters.Add("@Param4", OleDbType.Char, 4000).Value = di.Param4;
                            myCommand2.Parameters.Add("@Param5", OleDbType.Char, 4000).Value = di.Param5;
                            myCommand2.Connection = myConnection;
                            myCommand2.ExecuteNonQuery();
                            sql = "Select @@Identity";
                            myCommand2.CommandText = sql;
                            // The key is written back into the item in the caller's list, so a
                            // repeated save of the same TVTMessage updates this row instead of
                            // adding another.
                            di.compteur = (int)myCommand2.ExecuteScalar();
                            myCommand2.Dispose();
                            t = true;
                        }
                        else {
                            // The update leaves the dashboard column as stored, so an item cannot
                            // be moved to another message through this path.
                            string sql = "UPDATE MMessageItems SET MMessageItems.[name]=?";
                            sql += ",MMessageItems.[type]='" + di.type + "'";
                            sql += ",MMessageItems.[mid]='" + di.mid + "'";
                            sql += ",MMessageItems.[order]='" + di.order + "'";
                            sql += ",MMessageItems.[Param1]=?";
                            sql += ",MMessageItems.[Param2]=?";
                            sql += ",MMessageItems.[Param3]=?";
                            sql += ",MMessageItems.[Param4]=?";
                            sql += ",MMessageItems.[Param5]=?";
                            sql += ",MMessageItems.[dt]=#" + dt2 + "#";
                            sql += " WHERE ((MMessageItems.Compteur)=" + di.compteur + ");";
                            TVT.AjouteDebug("TVTMessageItem:" + sql);
                            OleDbCommand myCommand2 = new OleDbCommand(sql);
                            myCommand2.Parameters.Add("@name", OleDbType.Char, 255).Value = di.name;
                            myCommand2.Parameters.Add("@Param1", OleDbType.Char, 4000).Value = di.Param1;
                            myCommand2.Parameters.Add("@Param2", OleDbType.Char, 4000).Value = di.Param2;
                            myCommand2.Parameters.Add("@Param3", OleDbType.Char, 4000).Value = di.Param3;
                            myCommand2.Parameters.Add("@Param4", OleDbType.Char, 4000).Value = di.Param4;
                            myCommand2.Parameters.Add("@Param5", OleDbType.Char, 4000).Value = di.Param5;
                            myCommand2.Connection = myConnection;
                            myCommand2.ExecuteNonQuery();
                            myCommand2.Dispose();
                        }
                    }
                    // Like the guard above, this if covers only the loop that follows; ldiD is
                    // left as it is after the deletes.
                    if ((dashboard.ldiD != null) && (dashboard.ldiD.Count>0))
                        for (int i = 0; i < dashboard.ldiD.Count; i++) {
                            TVTMessageItem di = dashboard.ldiD[i];
                            string sql = "DELETE * FROM MMessageItems WHERE (((MMessageItems.compteur)=" + di.compteur + "));";
                            OleDbCommand myCommand2 = new OleDbCommand(sql);
                            myCommand2.Connection = myConnection;
                            myCommand2.ExecuteNonQuery();
                            myCommand2.Dispose();
                        }
                }
            }
            catch (Exception exc) {
                error = exc.Message;
            }
            finally {
                if (myConnection != null) {
                    if (myConnection.State == ConnectionState.Open) { myConnection.Close(); }
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration) { int t4 = (System.Environment.TickCount & Int32.MaxValue) - t3; TVT.AjouteDebug("TVTMessageUpdate: duration of SQL: " + t4.ToString()+"ms"); }
            return t;
        }


        /// <summary>
        /// Deletes the single MMessageItems row whose compteur equals id. An id that matches
        /// nothing deletes nothing and is not reported. The id is logged before the dispatch, so
        /// the line appears for every database type.
        /// </summary>
        public void TVTMessageItemDelete(int id) {
            TVT.AjouteDebug("TVTMessageDelete id="+id);
            switch (TVT.typeDB) {
                case 1: TVTMessageItemDeleteCE(id); return;
                case 2: TVTMessageItemDeleteSQL(id); return;
            }

            OleDbConnection myConnection = null;
            int t3 = System.Environment.TickCount & Int32.MaxValue;
            try {
                myConnection = new OleDbConnection(myConnectionString);
                if (myConnection != null) {
                    myConnection.Open();
                    // id is an int, so only a number can reach the WHERE clause.
                    string sql = "DELETE * FROM MMessageItems WHERE (((MMessageItems.compteur)=" + id + "));";
                    OleDbCommand myCommand2 = new OleDbCommand(sql);
                    myCommand2.Connection = myConnection;
                    myCommand2.ExecuteNonQuery();
                    myCommand2.Dispose();
                }
            }
            catch (Exception exc) {
                error = exc.Message;
                TVT.AjouteDebug("TVTMessageDelete error="+error);
            }
            finally {
                if (myConnection != null) {
                    if (myConnection.State == ConnectionState.Open) { myConnection.Close(); }
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration) { int t4 = (System.Environment.TickCount & Int32.MaxValue) - t3; TVT.AjouteDebug("TVTMessageDelete: duration of SQL: " + t4.ToString() + "ms"); }
        }

        /// <summary>
        /// Removes every row of MMessageItems, across all dashboards, in one statement. MMessages
        /// rows are left as they are.
        /// </summary>
        public void TVTMessageItemClear() {
            TVT.AjouteDebug("TVTMessageClear");
            switch (TVT.typeDB) {
                case 1: TVTMessageItemClearCE(); return;
                case 2: TVTMessageItemClearSQL(); return;
            }

            OleDbConnection myConnection = null;
            int t3 = System.Environment.TickCount & Int32.MaxValue;
            try {
                myConnection = new OleDbConnection(myConnectionString);
                if (myConnection != null) {
                    myConnection.Open();
                    string sql = "DELETE * FROM MMessageItems;";
                    OleDbCommand myCommand2 = new OleDbCommand(sql);
                    myCommand2.Connection = myConnection;
                    myCommand2.ExecuteNonQuery();
                    myCommand2.Dispose();
                }
            }
            catch (Exception exc) {
                error = exc.Message;
                TVT.AjouteDebug("TVTMessageItemClear error="+error);
            }
            finally {
                if (myConnection != null) {
                    if (myConnection.State == ConnectionState.Open) { myConnection.Close(); }
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration) { int t4 = (System.Environment.TickCount & Int32.MaxValue) - t3; TVT.AjouteDebug("TVTMessageItemClear: duration of SQL: " + t4.ToString() + "ms"); }
        }

        /// <summary>
        /// Deletes all items belonging to one message by matching the MMessageItems dashboard
        /// column against the message's compteur, the same link getTVTMessageItemList filters on.
        /// The objects in dashboard.ldi are not changed, so their compteur values still refer to
        /// rows that no longer exist.
        /// </summary>
        public void TVTMessageItemDeleteAll(TVTMessage dashboard) {
            switch (TVT.typeDB) {
                case 1: TVTMessageItemDeleteAllCE(dashboard); return;
                case 2: TVTMessageItemDeleteAllSQL(dashboard); return;
            }
            OleDbConnection myConnection = null;
            int t3 = System.Environment.TickCount & Int32.MaxValue;
            try {
                myConnection = new OleDbConnection(myConnectionString);
                if (myConnection != null) {
                    myConnection.Open();
                    string sql = "DELETE * FROM MMessageItems WHERE (((MMessageItems.dashboard)=" + dashboard.compteur + "));";
                    OleDbCommand myCommand2 = new OleDbCommand(sql);
                    myCommand2.Connection = myConnection;
                    myCommand2.ExecuteNonQuery();
                    myCommand2.Dispose();
                }
            }
            catch (Exception exc) {
                error = exc.Message;
                TVT.AjouteDebug("TVTMessageDelete error="+error);
            }
            finally {
                if (myConnection != null) {
                    if (myConnection.State == ConnectionState.Open) { myConnection.Close(); }
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration) { int t4 = (System.Environment.TickCount & Int32.MaxValue) - t3; TVT.AjouteDebug("TVTMessageDelete: duration of SQL: " + t4.ToString() + "ms"); }
        }


        /// <summary>
        /// Inserts user as a new row whatever its current compteur, then replaces compteur with the
        /// generated key, so calling it twice on the same object stores two rows. If the insert
        /// fails, compteur keeps its previous value and the message is in error.
        /// </summary>
        public void TVTMessageItemAdd(TVTMessageItem user) {
            switch (TVT.typeDB) {
                case 1: TVTMessageItemAddCE(user); return;
                case 2: TVTMessageItemAddSQL(user); return;
            }            
            OleDbConnection myConnection = null;
            int t3 = System.Environment.TickCount & Int32.MaxValue;
            try {
                myConnection = new OleDbConnection(myConnectionString);
                if (myConnection != null) {
                    myConnection.Open();
                    // Same minute-precision #yyyy-MM-dd HH:mm# literal as the update paths, so
                    // seconds are lost on insert too.
                    string dt2 = user.dt.ToString("yyyy-MM-dd HH:mm");
                    string sql = "INSERT INTO MMessageItems([dashboard],[type],[mid],[order],[name],[Param1],[Param2],[Param3],[Param4],[Param5],[dt]) VALUES (";
                    sql += "'" + user.dashboard + "',";
                    sql += "'" + user.type + "',";
                    sql += "'" + user.mid + "',";
                    sql += "'" + user.order + "',";
                    sql += "?,";
                    sql += "?,";
                    sql += "?,";
                    sql += "?,";
                    sql += "?,";
                    sql += "?,";
                    sql += "#" + dt2 + "#);";
                    TVT.AjouteDebug("TVTMessageItemAdd:" + user.name);
                    OleDbCommand myCommand2 = new OleDbCommand(sql);
                    myCommand2.Parameters.Add("@name", OleDbType.Char, 255).Value = user.name;
                    myCommand2.Parameters.Add("@Param1", OleDbType.Char, 4000).Value = user.Param1;
                    myCommand2.Parameters.Add("@Param2", OleDbType.Char, 4000).Value = user.Param2;
                    myCommand2.Parameters.Add("@Param3", OleDbType.Char, 4000).Value = user.Param3;
                    myCommand2.Parameters.Add("@Param4", OleDbType.Char, 4000).Value = user.Param4;
                    myCommand2.Parameters.Add("@Param5", OleDbType.Char, 4000).Value = user.Param5;
                    myCommand2.Connection = myConnection;
                    myCommand2.ExecuteNonQuery();
                    // The identity query must run on this same command and connection before the
                    // connection closes in finally; otherwise the new key cannot be read back.
                    sql = "Select @@Identity";
                    myCommand2.CommandText = sql;
                    user.compteur = (int)myCommand2.ExecuteScalar();
                    myCommand2.Dispose();
                }
            }
            catch (Exception exc) {
                error = exc.Message;
                TVT.AjouteDebug("TVTMessageItemAdd: error: " + error);
            }
            finally {
                if (myConnection != null) {
                    if (myConnection.State == ConnectionState.Open) { myConnection.Close(); }
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration) { int t4 = (System.Environment.TickCount & Int32.MaxValue) - t3; TVT.AjouteDebug("TVTMessageItemAdd: duration of SQL: " + t4.ToString()+"ms"); }
        }


        /// <summary>
        /// Inserts every item of dashboard.ldi whatever its compteur, and stores each generated key
        /// back into the item. There is no null check on ldi, so a null list throws inside the try,
        /// sets error and writes nothing. A failure midway leaves the earlier items inserted with
        /// their new keys and the later ones untouched.
        /// </summary>
        public void TVTMessageItemAddAll(TVTMessage dashboard) {
            switch (TVT.typeDB) {
                case 1: TVTMessageItemAddAllCE(dashboard); return;
                case 2: TVTMessageItemAddAllSQL(dashboard); return;
            }
            OleDbConnection myConnection = null;
            int t3 = System.Environment.TickCount & Int32.MaxValue;
            try {
                myConnection = new OleDbConnection(myConnectionString);
                if (myConnection != null) {
                    myConnection.Open();
                    for (int i = 0; i < dashboard.ldi.Count; i++) {
                        TVTMessageItem di = dashboard.ldi[i];
                        string dt2 = di.dt.ToString("yyyy-MM-dd HH:mm");
                        string sql = "INSERT INTO MMessageItems([dashboard],[type],[mid],[order],[name],[Param1],[Param2],[Param3],[Param4],[Param5],[dt]) VALUES (";
                        sql += "'" + di.dashboard + "',";
                        sql += "'" + di.type + "',";
                        sql += "'" + di.mid + "',";
                        sql += "'" + di.order + "',";
                        sql += "?,";
                        sql += "?,";
                        sql += "?,";
                        sql += "?,";
                        sql += "?,";
                        sql += "?,";
                        sql += "#" + dt2 + "#);";
                        TVT.AjouteDebug("TVTMessageItemAdd:" + di.name);
                        OleDbCommand myCommand2 = new OleDbCommand(sql);
                        myCommand2.Parameters.Add("@name", OleDbType.Char, 255).Value = di.name;
                        myCommand2.Parameters.Add("@Param1", OleDbType.Char, 4000).Value = di.Param1;
                        myCommand2.Parameters.Add("@Param2", OleDbType.Char, 4000).Value = di.Param2;
                        myCommand2.Parameters.Add("@Param3", OleDbType.Char, 4000).Value = di.Param3;
                        myCommand2.Parameters.Add("@Param4", OleDbType.Char, 4000).Value = di.Param4;
                        myCommand2.Parameters.Add("@Param5", OleDbType.Char, 4000).Value = di.Param5;
                        myCommand2.Connection = myConnection;
                        myCommand2.ExecuteNonQuery();
                        sql = "Select @@Identity";
                        myCommand2.CommandText = sql;
                        // Each key is read right after its own insert, before the next item is
                        // inserted, because @@Identity reflects only the latest insert on the
                        // connection.
                        di.compteur = (int)myCommand2.ExecuteScalar();
                        myCommand2.Dispose();
                    }
                }
            }
            catch (Exception exc) {
                error = exc.Message;
                TVT.AjouteDebug("TVTMessageItemAdd: error: " + error);
            }
            finally {
                if (myConnection != null) {
                    if (myConnection.State == ConnectionState.Open) { myConnection.Close(); }
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration) { int t4 = (System.Environment.TickCount & Int32.MaxValue) - t3; TVT.AjouteDebug("TVTMessageItemAdd: duration of SQL: " + t4.ToString()+"ms"); }
        }


        /// <summary>
        /// Returns the MMessages rows of one company sorted by name. When the read succeeds but
        /// finds none, it creates a Master Level row with level 0 and dirType 1 and returns that
        /// single entry.
        /// </summary>
        public List<TVTMessage> getTVTMessageList(int company_ID) {
            switch (TVT.typeDB) {
                case 1: return getTVTMessageListCE(company_ID);
                case 2: return getTVTMessageListSQL(company_ID);
            }
            List<TVTMessage> t2 = new List<TVTMessage>();
            OleDbConnection myConnection = null;
            int t3 = System.Environment.TickCount & Int32.MaxValue;
            try {
                // The seeding insert below also runs on this read connection string, not on
                // myConnectionString.
                myConnection = new OleDbConnection(myConnectionStringRead);
                if (myConnection != null) {
                    myConnection.Open();
                    string sql = "SELECT * FROM MMessages WHERE ((MMessages.company_ID)=" + company_ID + ") ORDER BY MMessages.name;";
                    OleDbCommand myCommand2 = new OleDbCommand(sql);
                    myCommand2.Connection = myConnection;
                    OleDbDataReader myReader2 = myCommand2.ExecuteReader();
                    while (myReader2.Read()) {
                        TVTMessage di = new TVTMessage();
                        // Columns are read by position 0 through 10, so the table's column order
                        // must be compteur, company_ID, name, Bdds, level, Param1–Param5, dirType.
                        // A NULL column leaves the TVTMessage default.
                        if (!myReader2.IsDBNull(0)) { di.compteur = myReader2.GetInt32(0); }
                        if (!myReader2.IsDBNull(1)) { di.company_ID = myReader2.GetInt32(1); }
                        if (!myReader2.IsDBNull(2)) { di.name = myReader2.GetString(2); }
                        if (!myReader2.IsDBNull(3)) { di.Bdds = myReader2.GetString(3); }
                        if (!myReader2.IsDBNull(4)) { di.level = myReader2.GetInt32(4); }
                        if (!myReader2.IsDBNull(5)) { di.Param1 = myReader2.GetString(5); }
                        if (!myReader2.IsDBNull(6)) { di.Param2 = myReader2.GetString(6); }
                        if (!myReader2.IsDBNull(7)) { di.Param3 = myReader2.GetString(7); }
                        if (!myReader2.IsDBNull(8)) { di.Param4 = myReader2.GetString(8); }
                        if (!myReader2.IsDBNull(9)) { di.Param5 = myReader2.GetString(9); }
                        if (!myReader2.IsDBNull(10)) { di.dirType = myReader2.GetInt32(10); }
                        t2.Add(di);
                    }
                    myReader2.Close();
                    myReader2.Dispose();
                    // Seeding happens only after a successful read with an empty result. A failure
                    // during the read jumps to catch first, so no default row is created in that
                    // case.
                    if (t2.Count == 0) {
                        sql = "INSERT INTO MMessages([name],[level],[dirType],[company_ID]) VALUES (";
                        sql += "?,";
                        sql += "'0',";
                        sql += "'1',";
                        // company_ID is spliced in as a quoted literal, while the name goes
                        // through the single '?' placeholder declared with size 50.
                        sql += "'" + company_ID + "');";
                        myCommand2 = new OleDbCommand(sql);
                        myCommand2.Parameters.Add("@name", OleDbType.Char, 50).Value = "Master Level";
                        myCommand2.Connection = myConnection;
                        myCommand2.ExecuteNonQuery();
                        sql = "Select @@Identity";
                        myCommand2.CommandText = sql;
                        TVTMessage user = new TVTMessage();
                        // The returned object is built in memory from the values just inserted
                        // plus the new key, so no second SELECT is needed; Bdds and Param1–Param5
                        // keep their TVTMessage defaults.
                        user.compteur = (int)myCommand2.ExecuteScalar();
                        user.level = 0;
                        user.name = "Master Level";
                        user.dirType = 1;
                        user.company_ID = company_ID;
                        t2.Add(user);
                        myCommand2.Dispose();
                    }
                }
            }
            catch (Exception exc) {
                // On failure the caller gets the rows read so far, possibly an empty list.
                error = exc.Message;
                TVT.AjouteDebug(error);
            }
            finally {
                if (myConnection != null) {
                    if (myConnection.State == ConnectionState.Open) { myConnection.Close(); }
                    myConnection.Dispose();
                }
            }
            // The duration covers the read and, when it ran, the seeding insert as well.
            if (TVT.traceDuration) { int t4 = (System.Environment.TickCount & Int32.MaxValue) - t3; TVT.AjouteDebug("getTVTMessageList: duration of SQL: " + t4.ToString() + "ms"); }
            return t2;
        }

    }


}
