/*
 * Loads and saves user groups and schedule data through OleDb against a Jet-style database, where
 * dates are written as #...# literals and new keys are read back with @@Identity. Public entry
 * points that open their own connection first check TVT.typeDB: values 1 and 2 go to the ...CE and
 * ...SQL methods, and any other value runs the OleDb code here. Schedules own elements
 * (ScheduleElements.ScheduleID) and elements own items (ScheduleElementItems.SEID), so
 * effectueModifs writes parents before children and reuses the keys that each insert writes back
 * into the object. Helpers that take a connection by ref expect it open and leave closing it to
 * their caller.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Collections.Generic;
using System.Text;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        // reading all scheduls, all objects links ---------------------------------------------------------------
        //TVTUserGroup
        public List<TVTUserGroup> getTVTUserGroupList()
        {
            // Returns one TVTUserGroup per usersgroups row, sorted by name. On any exception the
            // list built so far is returned, so callers get an empty or partial list rather than
            // an exception.
            switch (TVT.typeDB)
            {
                case 1:
                    return getTVTUserGroupListCE();
                case 2:
                    return getTVTUserGroupListSQL();
                default:
                    List<TVTUserGroup> myTVTUserGroupList = new List<TVTUserGroup>();
                    OleDbConnection myConnection = null;
                    // Masking with Int32.MaxValue clears the sign bit so the start tick is never
                    // negative; the end tick below gets the same mask before the subtraction that
                    // gives the elapsed milliseconds.
                    int debTick = Environment.TickCount & Int32.MaxValue;
                    try
                    {
                        // Creates and opens a connection
                        myConnection = new OleDbConnection(this.myConnectionStringRead);
                        if (myConnection != null)
                        {
                            myConnection.Open();
                            // Creates and opens a command
                            string sql = "SELECT * FROM usersgroups ORDER BY usersgroups.name;";
                            OleDbCommand myCommandUsersGroups = new OleDbCommand(sql);
                            myCommandUsersGroups.Connection = myConnection;
                            OleDbDataReader myReader = myCommandUsersGroups.ExecuteReader();
                            while (myReader.Read())
                            {
                                TVTUserGroup tvtUG = new TVTUserGroup();
                                // Columns are read by position, so usersgroups must keep this
                                // order: counter, name, description, log, then the rights flags. A
                                // null in the first four leaves that field at its default.
                                if (!myReader.IsDBNull(0)) tvtUG.Compteur = myReader.GetInt32(0);
                                if (!myReader.IsDBNull(1)) tvtUG.Name = myReader.GetString(1);
                                if (!myReader.IsDBNull(2)) tvtUG.description = myReader.GetString(2);
                                if (!myReader.IsDBNull(3)) tvtUG.log = myReader.GetInt32(3);
                                // droits:
                                int ir = 0;
                                // Fills Rights[1] to Rights[39] from columns 4 to 42 (ir 1 reads
                                // column 4, ir 39 reads column 42); Rights[0] is not set here.
                                // GetBoolean has no null check, so a null rights column throws,
                                // and the catch below ends the read with the groups already added.
                                for (ir = 1; ir < 40; ir++)
                                {
                                    tvtUG.Rights[ir] = myReader.GetBoolean(3 + ir);
                                }
                                myTVTUserGroupList.Add(tvtUG);
                            }
                            // The reader is closed here while the connection is closed in the
                            // finally block, which runs on both the success and the error path.
                            myReader.Close();
                            myReader.Dispose();
                        }
                    }
                    catch (System.Exception myException)
                    {
                        // The message is kept in this.error and logged; the exception is not
                        // rethrown, so callers must inspect this.error to tell an empty table from
                        // a failure.
                        this.error = myException.Message;
                        TVT.AjouteDebug(this.error);
                    }
                    finally
                    {
                        // Releases the connection to the pool
                        if (myConnection != null)
                        {
                            if (myConnection.State == ConnectionState.Open) myConnection.Close();
                            myConnection.Dispose();
                        }
                    }
                    if (TVT.traceDuration)
                    {
                        // Elapsed milliseconds since debTick, logged only when traceDuration is
                        // on.
                        int finTick = (Environment.TickCount & Int32.MaxValue) - debTick;
                        TVT.AjouteDebug("getTVTUserGroupList: duration of SQL: " + finTick.ToString() + "ms");
                    }
                    return myTVTUserGroupList;
            }
        }
        //Schedule -------------------------------------------------------------
        public Schedule readSchedule(OleDbDataReader myReader)
        {
            // Maps one Schedules row by column position with no null checks, so a null in any of
            // the seven columns throws to the caller. The two search fields always start at 0.
            Schedule s = new Schedule();
            s.CompteurS = myReader.GetInt32(0);
            s.SName = myReader.GetString(1);
            s.SDay = myReader.GetDateTime(2);
            s.SDefaultSchedule = myReader.GetInt32(3);
            s.SType = myReader.GetInt32(4);
            s.SDValid = myReader.GetDateTime(5);
            s.SLevel = myReader.GetInt32(6);
            s.STypeTrouve = 0;
            s.TrouveCompteurS = 0;
            return s;
        }

        // creeSchedule
        public void creeSchedule(ref OleDbConnection myConnection, ref Schedule s)
        {
            string sql;
            // Both dates are formatted to the minute and wrapped in # below as Jet date literals,
            // so any seconds are dropped when the row is stored.
            string myDate = s.SDay.ToString("yyyy-MM-dd HH:mm");
            string myDValid = s.SDValid.ToString("yyyy-MM-dd HH:mm");

            // Only SName is a ? parameter; the numeric fields are written as quoted literals,
            // which the database must convert to the column types.
            sql = "INSERT INTO Schedules([SName],[SDay],[SDefaultSchedule],[SType],[SDValid],[SLevel]) VALUES (";
            sql += "?,";
            sql += "#" + myDate + "#,";
            sql += "'" + s.SDefaultSchedule + "',";
            sql += "'" + s.SType + "',";
            sql += "#" + myDValid + "#,";
            sql += "'" + s.SLevel + "');";
            TVT.AjouteDebug("creeSchedule:" + sql);
            // A null name becomes an empty string before binding, and the change stays in s
            // because it is passed by ref.
            if (s.SName == null) s.SName = "";
            OleDbCommand myCommand = new OleDbCommand(sql);
            myCommand.Parameters.Add("@SName", OleDbType.Char, 50).Value = s.SName;
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            // On the same command and connection, @@Identity returns the autonumber just assigned
            // by the insert; it is stored in CompteurS so elements saved afterwards can point at
            // this schedule.
            sql = "Select @@Identity";
            myCommand.CommandText = sql;
            s.CompteurS = (int)myCommand.ExecuteScalar();
            myCommand.Dispose();
        }

        // updateSchedule
        public void updateSchedule(ref OleDbConnection myConnection, ref Schedule s)
        {
            string sql;
            string myDate = s.SDay.ToString("yyyy-MM-dd HH:mm");
            string myDValid = s.SDValid.ToString("yyyy-MM-dd HH:mm");

            // Rewrites all six data columns of the row whose CompteurS matches; if no row matches,
            // nothing changes and no error is raised.
            sql = "UPDATE Schedules SET Schedules.[SName]=?,";
            sql += " Schedules.[SDay]=#" + myDate + "#,";
            sql += " Schedules.[SDefaultSchedule]='" + s.SDefaultSchedule + "',";
            sql += " Schedules.[SType]='" + s.SType + "',";
            sql += " Schedules.[SDValid]=#" + myDValid + "#,";
            sql += " Schedules.[SLevel]='" + s.SLevel + "'";
            sql += " WHERE ((Schedules.CompteurS)=" + s.CompteurS + ");";
            TVT.AjouteDebug("updateSchedule:" + sql);
            if (s.SName == null) s.SName = "";
            OleDbCommand myCommand = new OleDbCommand(sql);
            myCommand.Parameters.Add("@SName", OleDbType.Char, 50).Value = s.SName;
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();
        }

        // updateScheduleOuCree
        public void updateScheduleOuCree(ref OleDbConnection myConnection, ref Schedule s)
        {
            // CompteurS 0 marks a schedule that has never been saved and is inserted; any other
            // value is updated without first checking that the row exists, unlike the element and
            // item variants.
            if (s.CompteurS == 0) creeSchedule(ref myConnection, ref s);
            else updateSchedule(ref myConnection, ref s);
        }

        // detruitSchedule
        public void detruitSchedule(ref OleDbConnection myConnection, int compteurS)
        {
            // Key 0 is treated as unsaved, so nothing is deleted.
            if (compteurS == 0) return;
            TVT.AjouteDebug("doit detruire Schedule Compteur:" + compteurS.ToString());
            // les schedulesElement et leurs items:
            string sql = "SELECT ScheduleElements.* FROM ScheduleElements WHERE (((ScheduleElements.ScheduleID)=" + compteurS + "));";
            OleDbCommand myCommand = new OleDbCommand(sql);
            myCommand.Connection = myConnection;
            OleDbDataReader myReader = myCommand.ExecuteReader();
            List<int> tableSEID = new List<int>();
            while (myReader.Read())
            {
                SElement se = readSElement(myReader);
                tableSEID.Add(se.CompteurSE);
            }
            myReader.Close();
            myReader.Dispose();
            // Items go first, then elements, then the schedule row, so no item or element is left
            // pointing at a deleted parent.
            if (tableSEID.Count > 0)
            {
                for (int i = 0; i < tableSEID.Count; i++)
                {
                    sql = "DELETE * FROM ScheduleElementItems WHERE ((SEID)=" + tableSEID[i] + ");";
                    myCommand = new OleDbCommand(sql);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            sql = "DELETE * FROM ScheduleElements WHERE (((ScheduleElements.ScheduleID)=" + compteurS + "));";
            myCommand = new OleDbCommand(sql);
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();

            sql = "DELETE * FROM Schedules WHERE ((CompteurS)=" + compteurS + ");";
            myCommand = new OleDbCommand(sql);
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();
        }

        //SElement ------------------------------------------------------------------
        public SElement readSElement(OleDbDataReader myReader)
        {
            SElement se = new SElement();
            // Columns are read by position with null checks, so a null column leaves that field at
            // its default instead of throwing; the order must match ScheduleElements.
            if (!myReader.IsDBNull(0)) se.CompteurSE = myReader.GetInt32(0);
            if (!myReader.IsDBNull(1)) se.SEName = myReader.GetString(1);
            if (!myReader.IsDBNull(2)) se._StartTime = myReader.GetDateTime(2);
            if (!myReader.IsDBNull(3)) se._EndTime = myReader.GetDateTime(3);
            if (!myReader.IsDBNull(4)) se.ScheduleID = myReader.GetInt32(4);
            if (!myReader.IsDBNull(5)) se.paramSE = myReader.GetString(5);
            return se;
        }

        // readallSElementOfSchedule
        public void readAllSElementOfSchedule(ref OleDbConnection myConnection, Schedule s)
        {
            // Elements are appended to s.sel in StartTime order without clearing it first, so
            // loading the same schedule twice duplicates them.
            string sql = "SELECT ScheduleElements.* FROM ScheduleElements WHERE (((ScheduleElements.ScheduleID)=" + s.CompteurS + ")) ORDER BY ScheduleElements.StartTime;";
            OleDbCommand myCommand = new OleDbCommand(sql);
            myCommand.Connection = myConnection;
            OleDbDataReader myReader = myCommand.ExecuteReader();
            while (myReader.Read())
            {
                SElement se = readSElement(myReader);
                s.sel.Add(se);
            }
            myReader.Close();
            myReader.Dispose();
            // Items are loaded only after the element reader is closed, because each
            // readAllSEItemOfSElement call opens its own reader on the same connection.
            if (s.sel.Count > 0)
            {
                for (int i = 0; i < s.sel.Count; i++)
                {
                    readAllSEItemOfSElement(ref myConnection, s.sel[i]);
                }
            }
        }

        // creeSElement
        public void creeSElement(ref OleDbConnection myConnection, ref SElement se)
        {
            string sql;
            string myStartTime = se._StartTime.ToString("yyyy-MM-dd HH:mm");
            string myEndTime = se._EndTime.ToString("yyyy-MM-dd HH:mm");

            sql = "INSERT INTO ScheduleElements([SEName],[StartTime],[EndTime],[ScheduleID],[paramSE]) VALUES (";
            // The two ? placeholders take SEName and paramSE; OleDb binds by position, not name,
            // so the Parameters.Add calls below must stay in this order.
            sql += "?,";

            sql += "#" + myStartTime + "#,";
            sql += "#" + myEndTime + "#,";
            sql += "'" + se.ScheduleID + "',";
            sql += "?);";
            TVT.AjouteDebug("creeSElement:" + sql);

            if (se.SEName == null) se.SEName = "";
            // paramSE is normalised here, so of the two tests below only the empty-string one can
            // be true.
            if (se.paramSE == null) se.paramSE = "";
            OleDbCommand myCommand = new OleDbCommand(sql);
            myCommand.Parameters.Add("@SEName", OleDbType.Char, 50).Value = se.SEName;
            if (se.paramSE == null || se.paramSE == "") myCommand.Parameters.Add("@paramSE", OleDbType.Char, 255).Value = "";
            else
            {
                // The parameter size is twice the length plus one: a paramSE of 10 characters
                // gives le 11 and size 22. Empty text is bound with size 255.
                int le = se.paramSE.Length;
                le++;
                myCommand.Parameters.Add("@paramSE", OleDbType.Char, le * 2).Value = se.paramSE;
            }
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            sql = "Select @@Identity";
            myCommand.CommandText = sql;
            // The key from @@Identity is written back through ref, so updateSElementOuCree's
            // caller sees it and can pass it to the element's items.
            se.CompteurSE = (int)myCommand.ExecuteScalar();
            myCommand.Dispose();
        }

        // updateSElement
        public void updateSElement(ref OleDbConnection myConnection, ref SElement se)
        {
            string sql;
            string myStartTime = se._StartTime.ToString("yyyy-MM-dd HH:mm");
            string myEndTime = se._EndTime.ToString("yyyy-MM-dd HH:mm");

            // ScheduleID is not in the SET list, so an update never moves an element to another
            // schedule; the row is matched by CompteurSE.
            sql = "UPDATE ScheduleElements SET [SEName]=?,";
            sql += " [StartTime]=#" + myStartTime + "#,";
            sql += " [EndTime]=#" + myEndTime + "#,";
            sql += " [paramSE]=?";
            sql += " WHERE (([CompteurSE])=" + se.CompteurSE + ");";

            TVT.AjouteDebug("updateSElement:" + sql);

            // Unlike creeSElement, a null paramSE is not written back to the object; it is only
            // bound as an empty string.
            if (se.SEName == null) se.SEName = "";
            OleDbCommand myCommand = new OleDbCommand(sql);
            myCommand.Parameters.Add("@SEName", OleDbType.Char, 50).Value = se.SEName;
            if (se.paramSE == null || se.paramSE == "") myCommand.Parameters.Add("@paramSE", OleDbType.Char, 255).Value = "";
            else
            {
                int le = se.paramSE.Length;
                le++;
                myCommand.Parameters.Add("@paramSE", OleDbType.Char, le * 2).Value = se.paramSE;
            }
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();
        }

        // updateSElementOuCree
        public void updateSElementOuCree(ref OleDbConnection myConnection, ref SElement se, int scheduleID)
        {
            // Key 0 means new: the element is attached to scheduleID and inserted. Otherwise a
            // lookup chooses between update and insert, and in the insert branch the element keeps
            // its own ScheduleID rather than the argument.
            if (se.CompteurSE == 0)
            {
                se.ScheduleID = scheduleID;
                creeSElement(ref myConnection, ref se);
                return;
            }
            // on cherche si il existe déjà:
            string sql = "SELECT ScheduleElements.* FROM ScheduleElements WHERE (((ScheduleElements.CompteurSE)=" + se.CompteurSE + "));";
            OleDbCommand myCommand = new OleDbCommand(sql);
            myCommand.Connection = myConnection;
            OleDbDataReader myReader = myCommand.ExecuteReader();
            // The reader is closed in both branches before the update or insert runs on the same
            // connection.
            if (myReader.Read())
            {
                myReader.Close();
                myReader.Dispose();
                updateSElement(ref myConnection, ref se);
            }
            else
            {
                myReader.Close();
                myReader.Dispose();
                creeSElement(ref myConnection, ref se);
            }
        }

        // detruitSElement
        public void detruitSElement(ref OleDbConnection myConnection, int compteurSE)
        {
            // Deletes the element row, then every item whose SEID matches. There is no zero guard
            // here, unlike detruitSchedule.
            TVT.AjouteDebug("doit detruire SElement Compteur:" + compteurSE.ToString());
            // SE:
            string sql = "DELETE * FROM ScheduleElements WHERE ((CompteurSE)=" + compteurSE + ");";
            OleDbCommand myCommand = new OleDbCommand(sql);
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();
            // les SEI associés à ce SE:
            sql = "DELETE * FROM ScheduleElementItems WHERE ((SEID)=" + compteurSE + ");";
            myCommand = new OleDbCommand(sql);
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();
        }

        //SEItem ------------------------------------------------------------------
        public SEItem readSEItem(OleDbDataReader myReader)
        {
            SEItem sei = new SEItem();
            // Columns are read by position with null checks; a null leaves the field at its
            // default, for example order stays at whatever SEItem starts with.
            if (!myReader.IsDBNull(0)) sei.CompteurSEI = myReader.GetInt32(0);
            if (!myReader.IsDBNull(1)) sei.SEID = myReader.GetInt32(1);
            if (!myReader.IsDBNull(2)) sei.MediaItemID = myReader.GetInt32(2);
            if (!myReader.IsDBNull(3)) sei.typeSEI = myReader.GetInt32(3);
            if (!myReader.IsDBNull(4)) sei.order = myReader.GetInt32(4);
            if (!myReader.IsDBNull(5)) sei._condSEI = myReader.GetString(5);
            if (!myReader.IsDBNull(6)) sei._duration = myReader.GetInt32(6);
            if (!myReader.IsDBNull(7)) sei._paramSEI = myReader.GetString(7);
            return sei;
        }

        // readAllSEItemOfScheduleElement
        public void readAllSEItemOfSElement(ref OleDbConnection myConnection, SElement se)
        {
            // Appends the element's items to se._seil in the order of the order column, without
            // clearing the list first; the caller's connection stays open.
            int i = se.CompteurSE;
            string sql = "SELECT ScheduleElementItems.* FROM ScheduleElementItems WHERE (((ScheduleElementItems.SEID)=" + i + ")) ORDER BY ScheduleElementItems.order;";
            OleDbCommand myCommand = new OleDbCommand(sql);
            myCommand.Connection = myConnection;
            OleDbDataReader myReader = myCommand.ExecuteReader();
            while (myReader.Read())
            {
                SEItem sei = readSEItem(myReader);
                se._seil.Add(sei);
            }
            myReader.Close();
            myReader.Dispose();
        }
        public List<SEItem> readAllSEItemOfSElement(int compteur)
        {
            switch (TVT.typeDB)
            {
                case 1:
                    return readAllSEItemOfSElementCE(compteur);
                case 2:
                    return readAllSEItemOfSElementSQL(compteur);
                default:
                    // Key 0 returns null instead of an empty list, so callers must handle both. On
                    // failure only this.error is set (nothing is logged), and the items read so
                    // far are returned.
                    if (compteur == 0) return null;
                    List<SEItem> l_seil = new List<SEItem>();
                    OleDbConnection myConnection = null;
                    int debTick = Environment.TickCount & Int32.MaxValue;
                    try
                    {
                        // Creates and opens a connection
                        myConnection = new OleDbConnection(this.myConnectionStringRead);
                        if (myConnection != null)
                        {
                            myConnection.Open();
                            int i = compteur;
                            string sql = "SELECT ScheduleElementItems.* FROM ScheduleElementItems WHERE (((ScheduleElementItems.SEID)=" + i + ")) ORDER BY ScheduleElementItems.order;";
                            OleDbCommand myCommand = new OleDbCommand(sql);
                            myCommand.Connection = myConnection;
                            OleDbDataReader myReader = myCommand.ExecuteReader();
                            while (myReader.Read())
                            {
                                SEItem sei = readSEItem(myReader);
                                l_seil.Add(sei);
                            }
                            myReader.Close();
                            myReader.Dispose();
                        }
                    }
                    catch (System.Exception myException)
                    {
                        this.error = myException.Message;
                    }
                    finally
                    {
                        // Releases the connection to the pool
                        if (myConnection != null)
                        {
                            if (myConnection.State == ConnectionState.Open) myConnection.Close();
                            myConnection.Dispose();
                        }
                    }
                    if (TVT.traceDuration)
                    {
                        int finTick = (Environment.TickCount & Int32.MaxValue) - debTick;
                        TVT.AjouteDebug("readAllSEItemOfSElement: duration of SQL: " + finTick.ToString() + "ms");
                    }
                    return l_seil;
            }
        }

        // creeSEItem
        public void creeSEItem(ref OleDbConnection myConnection, ref SEItem sei)
        {
            // condSEI and paramSEI are the two ? placeholders, bound in that order below. SEID
            // must already hold the parent element's key; updateSEItemOuCree sets it for new
            // items.
            string sql = "INSERT INTO ScheduleElementItems([SEID],[MediaItemID],[typeSEI],[order],[condSEI],[duration],[paramSEI]) VALUES (";
            sql += "'" + sei.SEID + "',";
            sql += "'" + sei.MediaItemID + "',";
            sql += "'" + sei.typeSEI + "',";
            sql += "'" + sei.order + "',";
            sql += "?,";
            sql += "'" + sei._duration + "',";
            sql += "?);";
            TVT.AjouteDebug("creeSEItem:" + sql);
            OleDbCommand myCommand = new OleDbCommand(sql);
            // Null or empty text is bound as an empty string with size 255 but not written back to
            // sei. Other text follows the size rule: a 20-character condSEI gives le 21 and size
            // 42.
            if (sei._condSEI == null || sei._condSEI == "") myCommand.Parameters.Add("@condSEI", OleDbType.Char, 255).Value = "";
            else
            {
                int le = sei._condSEI.Length;
                le++;
                myCommand.Parameters.Add("@condSEI", OleDbType.Char, le * 2).Value = sei._condSEI;
            }
            if (sei._paramSEI == null || sei._paramSEI == "") myCommand.Parameters.Add("@paramSEI", OleDbType.Char, 255).Value = "";
            else
            {
                int le = sei._paramSEI.Length;
                le++;
                myCommand.Parameters.Add("@paramSEI", OleDbType.Char, le * 2).Value = sei._paramSEI;
            }
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            sql = "Select @@Identity";
            myCommand.CommandText = sql;
            // The new key is written back through ref so the item is updated, not inserted again,
            // the next time it is saved.
            sei.CompteurSEI = (int)myCommand.ExecuteScalar();
            myCommand.Dispose();
        }

        // updateSEItem
        public void updateSEItem(ref OleDbConnection myConnection, ref SEItem sei)
        {
            // SEID is not in the SET list, so an item stays under its element; the row is matched
            // by CompteurSEI, and the two ? placeholders take condSEI then paramSEI.
            string sql = "UPDATE ScheduleElementItems SET [MediaItemID]='" + sei.MediaItemID + "',[typeSEI]='" + sei.typeSEI + "',[order]='" + sei.order + "',[condSEI]=?," +
                "[duration]='" + sei._duration + "',[paramSEI]=?";
            sql += " WHERE (([CompteurSEI])=" + sei.CompteurSEI + ");";
            TVT.AjouteDebug("updateSEItem:" + sql);
            OleDbCommand myCommand = new OleDbCommand(sql);
            if (sei._condSEI == null || sei._condSEI == "") myCommand.Parameters.Add("@condSEI", OleDbType.Char, 255).Value = "";
            else
            {
                int le = sei._condSEI.Length;
                le++;
                myCommand.Parameters.Add("@condSEI", OleDbType.Char, le * 2).Value = sei._condSEI;
            }
            if (sei._paramSEI == null || sei._paramSEI == "") myCommand.Parameters.Add("@paramSEI", OleDbType.Char, 255).Value = "";
            else
            {
                int le = sei._paramSEI.Length;
                le++;
                myCommand.Parameters.Add("@paramSEI", OleDbType.Char, le * 2).Value = sei._paramSEI;
            }
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();
        }

        // updateSEItemOuCree
        public void updateSEItemOuCree(ref OleDbConnection myConnection, ref SEItem sei, int SEID)
        {
            // Key 0 means new: the item gets the given SEID and is inserted. Otherwise a lookup by
            // CompteurSEI chooses update or insert, and in the insert branch the item keeps its
            // own SEID.
            if (sei.CompteurSEI == 0)
            {
                sei.SEID = SEID;
                creeSEItem(ref myConnection, ref sei);
                return;
            }
            // on cherche si il existe déjà:
            string sql = "SELECT ScheduleElementItems.* FROM ScheduleElementItems WHERE (((ScheduleElementItems.CompteurSEI)=" + sei.CompteurSEI + "));";
            OleDbCommand myCommand = new OleDbCommand(sql);
            myCommand.Connection = myConnection;
            OleDbDataReader myReader = myCommand.ExecuteReader();
            // The reader is closed in both branches before the next command runs on this
            // connection.
            if (myReader.Read())
            {
                myReader.Close();
                myReader.Dispose();
                updateSEItem(ref myConnection, ref sei);
            }
            else
            {
                myReader.Close();
                myReader.Dispose();
                creeSEItem(ref myConnection, ref sei);
            }
        }

        // detruitSEItem
        public void detruitSEItem(ref OleDbConnection myConnection, int compteurSEI)
        {
            TVT.AjouteDebug("doit detruire SEItem Compteur:" + compteurSEI.ToString());
            // Removes only the one item row; its element is left in place.
            string sql = "DELETE * FROM ScheduleElementItems WHERE ((CompteurSEI)=" + compteurSEI + ");";
            OleDbCommand myCommand = new OleDbCommand(sql);
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();
        }

        /// <summary>
        /// Writes a valiseAModif batch over one connection: saves first, deletes last. idUser is
        /// passed only to the effectueModifsSQL variant.
        /// </summary>
        public void effectueModifs(valiseAModif vAM, int idUser)
        {
            switch (TVT.typeDB)
            {
                case 1:
                    effectueModifsCE(vAM);
                    break;
                case 2:
                    effectueModifsSQL(vAM, idUser);
                    break;
                default:
                    TVT.AjouteDebug("effectueModifs");
                    int j, i, k;
                    OleDbConnection myConnection = null;
                    int debTick = Environment.TickCount & Int32.MaxValue;
                    try
                    {
                        // Creates and opens a connection
                        myConnection = new OleDbConnection(this.myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();
                            if (vAM.sl != null && vAM.sl.Count > 0)
                            {
                                for (j = 0; j < vAM.sl.Count; j++)
                                {
                                    Schedule s = vAM.sl[j];
                                    if (s != null)
                                    {
                                        // Saving the schedule first fills s.CompteurS for a new
                                        // one, and that key is passed to each of its elements on
                                        // the next step.
                                        updateScheduleOuCree(ref myConnection, ref s);
                                        if (s.sel != null && s.sel.Count > 0)
                                        {
                                            for (i = 0; i < s.sel.Count; i++)
                                            {
                                                SElement se = s.sel[i];
                                                // After the save se.CompteurSE holds the element's
                                                // key, new or existing, which each of its items then
                                                // receives as SEID.
                                                updateSElementOuCree(ref myConnection, ref se, s.CompteurS);
                                                if (se._seil != null && se._seil.Count > 0)
                                                {
                                                    for (k = 0; k < se._seil.Count; k++)
                                                    {
                                                        SEItem sei = se._seil[k];
                                                        // Items whose lie flag is true are skipped and not
                                                        // written by this batch.
                                                        if (sei.lie == false)
                                                        {
                                                            updateSEItemOuCree(ref myConnection, ref sei, se.CompteurSE);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            if (vAM.se != null && vAM.se.Count > 0)
                            {
                                for (j = 0; j < vAM.se.Count; j++)
                                {
                                    SElement se = vAM.se[j];
                                    // Elements listed on their own are saved under the ScheduleID
                                    // they already carry.
                                    updateSElementOuCree(ref myConnection, ref se, se.ScheduleID);
                                    if (se._seil != null && se._seil.Count > 0)
                                    {
                                        for (k = 0; k < se._seil.Count; k++)
                                        {
                                            SEItem sei = se._seil[k];
                                            if (sei.lie == false)
                                            {
                                                updateSEItemOuCree(ref myConnection, ref sei, se.CompteurSE);
                                            }
                                        }
                                    }
                                }
                            }
                            if (vAM.sei != null && vAM.sei.Count > 0)
                            {
                                for (j = 0; j < vAM.sei.Count; j++)
                                {
                                    SEItem sei = vAM.sei[j];
                                    if (sei.lie == false)
                                    {
                                        // Items listed on their own keep the SEID they already
                                        // carry.
                                        updateSEItemOuCree(ref myConnection, ref sei, sei.SEID);
                                    }
                                }
                            }
                            // Deletions run only after every save, in order elements, items, then
                            // schedules; detruitSchedule also removes the elements and items still
                            // under each schedule.
                            if (vAM.SElementAVirer != null && vAM.SElementAVirer.Count > 0)
                            {
                                for (j = 0; j < vAM.SElementAVirer.Count; j++)
                                {
                                    detruitSElement(ref myConnection, vAM.SElementAVirer[j]);
                                }
                            }
                            if (vAM.SEItemAVirer != null && vAM.SEItemAVirer.Count > 0)
                            {
                                for (j = 0; j < vAM.SEItemAVirer.Count; j++)
                                {
                                    detruitSEItem(ref myConnection, vAM.SEItemAVirer[j]);
                                }
                            }
                            if (vAM.ScheduleAVirer != null && vAM.ScheduleAVirer.Count > 0)
                            {
                                for (j = 0; j < vAM.ScheduleAVirer.Count; j++)
                                {
                                    detruitSchedule(ref myConnection, vAM.ScheduleAVirer[j]);
                                }
                            }
                        }
                    }
                    catch (System.Exception myException)
                    {
                        this.error = myException.Message;
                        TVT.AjouteDebug("localDatabase effectueModifs " + this.error);
                    }
                    finally
                    {
                        // Releases the connection to the pool
                        if (myConnection != null)
                        {
                            if (myConnection.State == ConnectionState.Open) myConnection.Close();
                            myConnection.Dispose();
                        }
                    }
                    if (TVT.traceDuration)
                    {
                        int finTick = (Environment.TickCount & Int32.MaxValue) - debTick;
                        TVT.AjouteDebug("effectueModifs: duration of SQL: " + finTick.ToString() + "ms");
                    }
                    TVT.AjouteDebug("effectueModifs fin");
                    break;
            }
        }

        // deleteDatabase
        public bool deleteDatabase(int myCompanyID)
        {
            // Returns false when there are fewer than two companies, otherwise resets the database
            // for myCompanyID and returns true.
            switch (TVT.typeDB)
            {
                case 1:
                    return deleteDatabaseCE(myCompanyID);
                case 2:
                    return deleteDatabaseSQL(myCompanyID);
                default:
                    // version JET de la base de donnée
                    OleDbConnection myConnection = null;
                    int debTick = Environment.TickCount & Int32.MaxValue;
                    int nbe = 0;
                    try
                    {
                        // Creates and opens a connection
                        myConnection = new OleDbConnection(this.myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();
                            // The database definition is updated on this open connection before
                            // the count runs.
                            updateDatabaseDefinition(ref myConnection);
                            // Creates and opens a command
                            // nb Companies > 1
                            string sql = "SELECT * FROM Companies;";
                            OleDbCommand myCommand = new OleDbCommand(sql);
                            myCommand.Connection = myConnection;
                            // CommandBehavior.CloseConnection makes closing the reader close the
                            // connection too, so the finally block normally finds it already
                            // closed and only disposes it.
                            OleDbDataReader myReader = myCommand.ExecuteReader(CommandBehavior.CloseConnection);
                            while (myReader.Read())
                            {
                                nbe++;
                            }
                            myReader.Close();
                            myReader.Dispose();
                        }
                    }
                    catch (System.Exception myException)
                    {
                        this.error = myException.Message;
                        TVT.AjouteDebug("deleteDatabase " + this.error);
                    }
                    finally
                    {
                        // Releases the connection to the pool
                        if (myConnection != null)
                        {
                            if (myConnection.State == ConnectionState.Open) myConnection.Close();
                            myConnection.Dispose();
                        }
                    }
                    if (TVT.traceDuration)
                    {
                        int finTick = (Environment.TickCount & Int32.MaxValue) - debTick;
                        TVT.AjouteDebug("deleteDatabase: duration of SQL: " + finTick.ToString() + "ms");
                    }
                    // Fewer than two Companies rows, including the case where the count failed and
                    // nbe stayed 0, returns false without a reset. With two or more, resetDatabase
                    // runs after this connection is closed.
                    if (nbe < 2) return false;
                    resetDatabase(myCompanyID);
                    return true;
            }
        }

        public RechercheElementRes DoSearchCompleter(ref OleDbConnection myConnection, RechercheElementRes source, RechercheElementInfoT search, int colonne)
        {
            // ret starts as source itself; at most one of its columns is filled, for source.id,
            // and it is returned.
            RechercheElementRes ret = source;
            string sql = "";
            // Type 1 reads RensNum.val, 2 RensString.datas, 6 RensMemo.val and 3 RensDate.val,
            // each for search.numeroChamp; any other type returns source without running a query.
            switch (search.type)
            {
                case 1:
                    sql = "SELECT RensNum.[val] FROM RensNum WHERE (((RensNum.[numeroChamp])=" + search.numeroChamp + ") AND ((RensNum.[numId])=" + source.id + "))";
                    break;
                case 2:
                    sql = "SELECT RensString.[datas] FROM RensString WHERE (((RensString.[numeroChamp])=" + search.numeroChamp + ") AND ((RensString.[numId])=" + source.id + "))";
                    break;
                case 6:
                    sql = "SELECT RensMemo.[val] FROM RensMemo WHERE (((RensMemo.[numeroChamp])=" + search.numeroChamp + ") AND ((RensMemo.[numId])=" + source.id + "))";
                    break;
                case 3:
                    sql = "SELECT RensDate.[val] FROM RensDate WHERE (((RensDate.[numeroChamp])=" + search.numeroChamp + ") AND ((RensDate.[numId])=" + source.id + "))";
                    break;
                default:
                    return ret;
            }

            OleDbCommand myCommand = new OleDbCommand(sql);
            myCommand.Connection = myConnection;
            OleDbDataReader myReader = myCommand.ExecuteReader();
            // Only the first matching row is used; with no row, columns[colonne] keeps its
            // previous value. A null value still stores a new column, with its value field left at
            // the default.
            if (myReader.Read())
            {
                RechercheElementResColumn curCol = new RechercheElementResColumn();
                curCol.id = ret.id;
                switch (search.type)
                {
                    case 1:
                        if (!myReader.IsDBNull(0)) curCol.valNum = myReader.GetInt32(0);
                        break;
                    case 2:
                    // Types 2 and 6 both yield text, so both fill valString.
                    case 6:
                        if (!myReader.IsDBNull(0)) curCol.valString = myReader.GetString(0);
                        break;
                    case 3:
                        if (!myReader.IsDBNull(0)) curCol.valDate = myReader.GetDateTime(0);
                        break;
                }
                // colonne must be a valid index into ret.columns; an out-of-range index throws
                // before the reader below is closed.
                ret.columns[colonne] = curCol;
            }
            myReader.Close();
            myReader.Dispose();

            return ret;
        }
    }
}
