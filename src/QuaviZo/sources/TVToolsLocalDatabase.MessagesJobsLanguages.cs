/*
 * Stores and loads three kinds of records: message entries in MMessages, scheduled jobs in
 * scheduledJobs and languages in Languages. Every public method first switches on TVT.typeDB. The
 * values 1 and 2 hand the whole call to a matching ...CE or ...SQL method, and any other value
 * runs the OleDb code written here. That OleDb path opens a new connection for each call
 * (myConnectionStringRead for the two list readers, myConnectionString otherwise), builds SQL
 * text, binds the string fields through positional ? parameters, and closes and disposes the
 * connection in a finally block. Exceptions raised inside that work are caught and their message
 * is kept in the shared error field, and when TVT.traceDuration is set the elapsed milliseconds
 * are logged through TVT.AjouteDebug.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.OleDb;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Rewrites the stored columns of the MMessages row whose Compteur equals user.compteur. On
        /// the OleDb path a failure is reported only through the error field, not by an exception.
        /// </summary>
        public void TVTMessageUpdate(TVTMessage user)
        {
            // Backend choice: 1 goes to TVTMessageUpdateCE, 2 to TVTMessageUpdateSQL, and any
            // other value, including 0, falls through to the inline OleDb code.
            switch (TVT.typeDB)
            {
                case 1:
                    TVTMessageUpdateCE(user);
                    break;
                case 2:
                    TVTMessageUpdateSQL(user);
                    break;
                default:
                    OleDbConnection myConnection = null;
                    // Masking with Int32.MaxValue clears the sign bit, so a TickCount that has
                    // gone negative, say -5, becomes 2147483643. The end tick is masked the same
                    // way before the subtraction.
                    int tickStart = System.Environment.TickCount & Int32.MaxValue;
                    try
                    {
                        myConnection = new OleDbConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();

                            // OleDb binds ? placeholders by position and ignores the @ names, so
                            // the seven ? in this text must stay in the same order as the seven
                            // Parameters.Add calls below: name, Bdds, then Param1 to Param5.
                            String strSql = "UPDATE MMessages SET MMessages.[name]=?,MMessages.[Bdds]=?";
                            // level and dirType are written into the SQL text as quoted literals
                            // rather than bound, so inserting a new ? between them would shift
                            // every later parameter.
                            strSql += ",MMessages.[Level]='" + user.level + "'";
                            strSql += ",MMessages.[dirType]='" + user.dirType + "'";
                            strSql += ",MMessages.[Param1]=?";
                            strSql += ",MMessages.[Param2]=?";
                            strSql += ",MMessages.[Param3]=?";
                            strSql += ",MMessages.[Param4]=?";
                            strSql += ",MMessages.[Param5]=?";
                            // The row is chosen by the counter value alone. If no row matches, the
                            // update changes nothing and nothing records that.
                            strSql += " WHERE ((MMessages.Compteur)=" + user.compteur + ");";

                            // The logged text still shows the ? placeholders, not the bound name,
                            // Bdds or Param values.
                            TVT.AjouteDebug("TVTMessage:" + strSql);

                            OleDbCommand myCommand = new OleDbCommand(strSql);
                            //name
                            myCommand.Parameters.Add("@name", OleDbType.Char, 255).Value = user.name;
                            // The sizes 255 and 4000 are the declared parameter lengths for the
                            // short fields and the five Param fields respectively.
                            myCommand.Parameters.Add("@Bdds", OleDbType.Char, 255).Value = user.Bdds;
                            myCommand.Parameters.Add("@Param1", OleDbType.Char, 4000).Value = user.Param1;
                            myCommand.Parameters.Add("@Param2", OleDbType.Char, 4000).Value = user.Param2;
                            myCommand.Parameters.Add("@Param3", OleDbType.Char, 4000).Value = user.Param3;
                            myCommand.Parameters.Add("@Param4", OleDbType.Char, 4000).Value = user.Param4;
                            myCommand.Parameters.Add("@Param5", OleDbType.Char, 4000).Value = user.Param5;

                            myCommand.Connection = myConnection;
                            // The count of affected rows is discarded, so the caller cannot tell
                            // an update of zero rows from a successful one.
                            myCommand.ExecuteNonQuery();
                            myCommand.Dispose();
                        }
                    }
                    catch (Exception err)
                    {
                        // Only the message is kept. The caller gets no exception and has to read
                        // error to learn that the update failed.
                        error = err.Message;
                    }
                    finally
                    {
                        // This runs on success and failure alike. It closes the connection only if
                        // Open had succeeded, then disposes it in either case.
                        if (myConnection != null)
                        {
                            if (myConnection.State == ConnectionState.Open) myConnection.Close();
                            myConnection.Dispose();
                        }
                    }
                    // tickStart was taken before the try, so the logged duration includes opening
                    // the connection as well as running the statement.
                    if (TVT.traceDuration)
                    {
                        int tickEnd = System.Environment.TickCount & Int32.MaxValue;
                        int timeDiff = tickEnd - tickStart;
                        TVT.AjouteDebug("TVTMessageUpdate: duration of SQL: " + timeDiff.ToString() + "ms");
                    }

                    break;

            }
        }

        /// <summary>
        /// Deletes one MMessages row together with its MMessageItems rows, and, when dirType is 1,
        /// first deletes every row whose level equals id, recursively. It has no try/catch of its
        /// own, so errors reach the caller. TVTMessageDelete calls it inside its try, on the
        /// connection it has already opened.
        /// </summary>
        public void TVTMessageDelete1(ref OleDbConnection myConnection,int id,int dirType)
        {
            //on suprime les sous elements de cette forme
            if (dirType == 1)
            {
                // Child ids are gathered into a list first and deleted only after the reader is
                // finished with.
                List<int> delete = new List<int>();
                // SELECT * is used and column 0 is read as each child's counter, so the table's
                // first column must stay the counter.
                String strSql = "SELECT * FROM MMessages WHERE ((MMessages.level)=" + id + ");";
                OleDbCommand myCommand = new OleDbCommand(strSql);
                myCommand.Connection = myConnection;
                OleDbDataReader myReader = myCommand.ExecuteReader();
                while (myReader.Read())
                {
                    Int32 value = 0;
                    // A null or zero first column is skipped, so a call is never made recursively
                    // for id 0.
                    if (!myReader.IsDBNull(0)) value = myReader.GetInt32(0);
                    if (value != 0) delete.Add(value);
                }
                // The reader is closed before the recursive calls issue their own commands on this
                // same connection.
                myReader.Close();
                myReader.Dispose();
                // The recursion goes depth first. For example, if row 5 has children 7 and 9 and
                // row 7 has child 12, the rows go in the order 12, 7, 9, then 5, and each row's
                // MMessageItems are deleted just before the row itself.
                for (int i = 0; i < delete.Count; i++)
                {
                    // The parent's dirType is passed on unchanged, so each descendant is also
                    // searched for children whatever its own dirType is.
                    TVTMessageDelete1(ref myConnection, delete[i], dirType);
                }
            }
            // Items whose dashboard column points at this id are removed before the row they
            // belong to.
            String strSql1 = "DELETE * FROM MMessageItems WHERE (((MMessageItems.dashboard)=" + id + "));";
            OleDbCommand myCommand1 = new OleDbCommand(strSql1);
            myCommand1.Connection = myConnection;
            myCommand1.ExecuteNonQuery();
            myCommand1.Dispose();

            // The row itself is deleted last, after its children and its items are gone.
            String strSql2 = "DELETE * FROM MMessages WHERE (((MMessages.compteur)=" + id + "));";
            OleDbCommand myCommand2 = new OleDbCommand(strSql2);
            myCommand2.Connection = myConnection;
            myCommand2.ExecuteNonQuery();
            myCommand2.Dispose();
        }
        /// <summary>
        /// Deletes a message and, for dirType 1, its whole subtree, using the backend chosen by
        /// TVT.typeDB. Failures on the OleDb path end up in error.
        /// </summary>
        public void TVTMessageDelete(int id,int dirType)
        {
            // This logging happens before the switch, so it runs for all three backends.
            TVT.AjouteDebug("TVTMessageDelete id=" + id);

            switch (TVT.typeDB)
            {
                case 1:
                    TVTMessageDeleteCE(id,dirType);
                    break;
                case 2:
                    TVTMessageDeleteSQL(id,dirType);
                    break;
                default:
                    OleDbConnection myConnection = null;
                    int tickStart = System.Environment.TickCount & Int32.MaxValue;
                    try
                    {
                        myConnection = new OleDbConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();
                            // The whole subtree is deleted on one connection with no transaction,
                            // so an exception part of the way through leaves the rows already
                            // deleted gone and stops at that point.
                            TVTMessageDelete1(ref myConnection, id, dirType);
                        }
                    }
                    catch (Exception err)
                    {
                        error = err.Message;
                        // Unlike TVTMessageUpdate, the error here is also written to the debug
                        // log.
                        TVT.AjouteDebug("TVTMessageDelete error=" + error);
                    }
                    finally
                    {
                        if (myConnection != null)
                        {
                            if (myConnection.State == ConnectionState.Open) myConnection.Close();
                            myConnection.Dispose();
                        }
                    }
                    if (TVT.traceDuration)
                    {
                        int tickEnd = System.Environment.TickCount & Int32.MaxValue;
                        int timeDiff = tickEnd - tickStart;
                        TVT.AjouteDebug("TVTMessageDelete: duration of SQL: " + timeDiff.ToString() + "ms");
                    }

                    break;

            }
        }

        /// <summary>
        /// Inserts a new MMessages row for company_ID and writes the generated counter back into
        /// user.compteur on success.
        /// </summary>
        public void TVTMessageAdd(TVTMessage user,int company_ID)
        {
            switch (TVT.typeDB)
            {
                case 1:
                    TVTMessageAddCE(user, company_ID);
                    break;
                case 2:
                    TVTMessageAddSQL(user, company_ID);
                    break;
                default:
                    OleDbConnection myConnection = null;
                    int tickStart = System.Environment.TickCount & Int32.MaxValue;
                    try
                    {
                        myConnection = new OleDbConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();

                            String strSql;
                            // The column list and the VALUES list must stay in the same order.
                            // Here company_ID, level and dirType are quoted literals and the
                            // remaining seven are ? bound in the order name, Bdds, Param1 to
                            // Param5.
                            strSql = "INSERT INTO MMessages([company_ID],[name],[Bdds],[Level],[dirType],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";
                            strSql += "'" + company_ID + "',";
                            strSql += "?,";
                            strSql += "?,";
                            strSql += "'" + user.level + "',";
                            strSql += "'" + user.dirType + "',";
                            strSql += "?,";
                            strSql += "?,";
                            strSql += "?,";
                            strSql += "?,";
                            strSql += "?);";

                            // Only the name is logged, not the SQL text.
                            TVT.AjouteDebug("TVTMessageAdd:" + user.name);

                            OleDbCommand myCommand = new OleDbCommand(strSql);
                            //name
                            myCommand.Parameters.Add("@name", OleDbType.Char, 255).Value = user.name;
                            myCommand.Parameters.Add("@Bdds", OleDbType.Char, 255).Value = user.Bdds;
                            myCommand.Parameters.Add("@Param1", OleDbType.Char, 4000).Value = user.Param1;
                            myCommand.Parameters.Add("@Param2", OleDbType.Char, 4000).Value = user.Param2;
                            myCommand.Parameters.Add("@Param3", OleDbType.Char, 4000).Value = user.Param3;
                            myCommand.Parameters.Add("@Param4", OleDbType.Char, 4000).Value = user.Param4;
                            myCommand.Parameters.Add("@Param5", OleDbType.Char, 4000).Value = user.Param5;
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();

                            // @@Identity is asked on the same open connection right after the
                            // insert, so it returns the counter generated by that insert.
                            strSql = "Select @@Identity";
                            myCommand.CommandText = strSql;
                            // The (int) cast needs the scalar to come back as a boxed Int32. Any
                            // other type raises InvalidCastException, which is caught, and then
                            // the row exists but user.compteur keeps its old value.
                            user.compteur = (int)myCommand.ExecuteScalar();
                            myCommand.Dispose();

                        }
                    }
                    catch (Exception err)
                    {
                        error = err.Message;
                        // The error message is kept and also logged with the method name.
                        TVT.AjouteDebug("TVTMessageAdd: error: " + error);
                    }
                    finally
                    {
                        if (myConnection != null)
                        {
                            if (myConnection.State == ConnectionState.Open) myConnection.Close();
                            myConnection.Dispose();
                        }
                    }
                    if (TVT.traceDuration)
                    {
                        int tickEnd = System.Environment.TickCount & Int32.MaxValue;
                        int timeDiff = tickEnd - tickStart;
                        TVT.AjouteDebug("TVTMessageAdd: duration of SQL: " + timeDiff.ToString() + "ms");
                    }

                    break;

            }
        }

        /// <summary>
        /// Returns the scheduled jobs of one company ordered by name. An empty list means either
        /// that there are no rows or that the query failed, and error tells the two apart.
        /// </summary>
        public List<ScheduledJobs> getScheduledJobsList(int company_ID)
        {
            switch (TVT.typeDB)
            {
                case 1:
                    return getScheduledJobsListCE(company_ID);
                case 2:
                    return getScheduledJobsListSQL(company_ID);
                default:
                    List<ScheduledJobs> listOItems = new List<ScheduledJobs>();
                    OleDbConnection myConnection = null;
                    int tickStart = System.Environment.TickCount & Int32.MaxValue;
                    try
                    {
                        // Reading uses the separate myConnectionStringRead, while every write
                        // method here uses myConnectionString.
                        myConnection = new OleDbConnection(myConnectionStringRead);
                        if (myConnection != null)
                        {
                            myConnection.Open();

                            // company_ID is the only filter, and the sort by name sets the order
                            // of the returned list.
                            String strSql = "SELECT * FROM scheduledJobs WHERE ((scheduledJobs.company_ID)=" + company_ID + ") ORDER BY scheduledJobs.name;";
                            OleDbCommand myCommand = new OleDbCommand(strSql);
                            myCommand.Connection = myConnection;

                            OleDbDataReader myReader = myCommand.ExecuteReader();
                            while (myReader.Read())
                            {
                                ScheduledJobs item = new ScheduledJobs();
                                // Columns are read by position 0 to 15 of SELECT *, so the table's
                                // column order must match these ordinals. A null column leaves
                                // that field at whatever a new ScheduledJobs holds.
                                if (!myReader.IsDBNull(0)) item.compteur = myReader.GetInt32(0);
                                if (!myReader.IsDBNull(1)) item.company_ID = myReader.GetInt32(1);
                                if (!myReader.IsDBNull(2)) item.level = myReader.GetInt32(2);
                                if (!myReader.IsDBNull(3)) item.name = myReader.GetString(3);
                                if (!myReader.IsDBNull(4)) item.type = myReader.GetInt32(4);
                                if (!myReader.IsDBNull(5)) item.recurType = myReader.GetInt32(5);
                                if (!myReader.IsDBNull(6)) item.recurInterval = myReader.GetInt32(6);
                                // The four date columns are read only when not null, so a null
                                // date in the table stays unset on the item.
                                if (!myReader.IsDBNull(7)) item.beginDate = myReader.GetDateTime(7);
                                if (!myReader.IsDBNull(8)) item.endDate = myReader.GetDateTime(8);
                                if (!myReader.IsDBNull(9)) item.jobDate = myReader.GetDateTime(9);
                                if (!myReader.IsDBNull(10)) item.lastExecuted = myReader.GetDateTime(10);
                                if (!myReader.IsDBNull(11)) item.Param1 = myReader.GetString(11);
                                if (!myReader.IsDBNull(12)) item.Param2 = myReader.GetString(12);
                                if (!myReader.IsDBNull(13)) item.Param3 = myReader.GetString(13);
                                if (!myReader.IsDBNull(14)) item.Param4 = myReader.GetString(14);
                                if (!myReader.IsDBNull(15)) item.Param5 = myReader.GetString(15);

                                // Each row is added as soon as it is read, so an exception part of
                                // the way through still returns the rows read before it.
                                listOItems.Add(item);
                            }
                            myReader.Close();
                            myReader.Dispose();
                        }
                    }
                    catch (Exception err)
                    {
                        // After an exception, the partly filled list is returned below rather than
                        // null.
                        error = err.Message;
                        TVT.AjouteDebug(error);
                    }
                    finally
                    {
                        if (myConnection != null)
                        {
                            if (myConnection.State == ConnectionState.Open) myConnection.Close();
                            myConnection.Dispose();
                        }
                    }
                    if (TVT.traceDuration)
                    {
                        int tickEnd = System.Environment.TickCount & Int32.MaxValue;
                        int timeDiff = tickEnd - tickStart;
                        TVT.AjouteDebug("getTVTMessageList: duration of SQL: " + timeDiff.ToString() + "ms");
                    }
                    // The list is returned after the finally block has closed the connection.
                    return listOItems;

            }
        }

        /// <summary>
        /// Overwrites the stored fields of the scheduledJobs row whose compteur equals
        /// user.compteur. company_ID is not part of the update.
        /// </summary>
        public void ScheduledJobsUpdate(ScheduledJobs user)
        {
            switch (TVT.typeDB)
            {
                case 1:
                    ScheduledJobsUpdateCE(user);
                    break;
                case 2:
                    ScheduledJobsUpdateSQL(user);
                    break;
                default:
                    OleDbConnection myConnection = null;
                    int tickStart = System.Environment.TickCount & Int32.MaxValue;
                    try
                    {
                        myConnection = new OleDbConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();
                            String strSql;
                            String begin, end, jobDate, lastExecuted;
                            DateTime tBegin;
                            // A null date is replaced by a fixed fallback so that the column
                            // always receives a value. beginDate, jobDate and lastExecuted share
                            // one early fallback, and endDate uses a later one.
                            if (user.beginDate.HasValue) tBegin = user.beginDate.Value;
                            else tBegin = new DateTime(2000, 1, 1);
                            // Dates are written to the minute, so a time such as 14:05:37 is
                            // stored as 14:05 and the seconds are lost.
                            begin = tBegin.ToString("yyyy-MM-dd HH:mm");
                            DateTime tEnd;
                            if (user.endDate.HasValue) tEnd = user.endDate.Value;
                            else tEnd = new DateTime(2040, 1, 1);
                            end = tEnd.ToString("yyyy-MM-dd HH:mm");
                            DateTime tjobDate;
                            if (user.jobDate.HasValue) tjobDate = user.jobDate.Value;
                            else tjobDate = new DateTime(2000, 1, 1);
                            jobDate = tjobDate.ToString("yyyy-MM-dd HH:mm");
                            DateTime tlastExecuted;
                            if (user.lastExecuted.HasValue) tlastExecuted = user.lastExecuted.Value;
                            else tlastExecuted = new DateTime(2000, 1, 1);
                            lastExecuted = tlastExecuted.ToString("yyyy-MM-dd HH:mm");

                            // Six ? are bound here, in the order name, then Param1 to Param5. The
                            // number and date fields between them are literal text and take no
                            // parameter slot.
                            strSql = "UPDATE scheduledJobs SET scheduledJobs.[name]=?";
                            strSql += ",scheduledJobs.[level]='" + user.level + "'";
                            strSql += ",scheduledJobs.[type]='" + user.type + "'";
                            strSql += ",scheduledJobs.[recurType]='" + user.recurType + "'";
                            strSql += ",scheduledJobs.[recurInterval]='" + user.recurInterval + "'";
                            // The # delimiters mark a date literal in the Jet/Access SQL dialect
                            // that this OleDb path targets.
                            strSql += ",scheduledJobs.[beginDate]=#" + begin + "#";
                            strSql += ",scheduledJobs.[endDate]=#" + end + "#";
                            strSql += ",scheduledJobs.[jobDate]=#" + jobDate + "#";
                            strSql += ",scheduledJobs.[lastExecuted]=#" + lastExecuted + "#";
                            strSql += ",scheduledJobs.[Param1]=?";
                            strSql += ",scheduledJobs.[Param2]=?";
                            strSql += ",scheduledJobs.[Param3]=?";
                            strSql += ",scheduledJobs.[Param4]=?";
                            strSql += ",scheduledJobs.[Param5]=?";
                            // As in TVTMessageUpdate, a counter with no matching row updates
                            // nothing and goes unnoticed.
                            strSql += " WHERE ((scheduledJobs.compteur)=" + user.compteur + ");";

                            OleDbCommand myCommand = new OleDbCommand(strSql);
                            //name
                            myCommand.Parameters.Add("@name", OleDbType.Char, 255).Value = user.name;
                            myCommand.Parameters.Add("@Param1", OleDbType.Char, 4000).Value = user.Param1;
                            myCommand.Parameters.Add("@Param2", OleDbType.Char, 4000).Value = user.Param2;
                            myCommand.Parameters.Add("@Param3", OleDbType.Char, 4000).Value = user.Param3;
                            myCommand.Parameters.Add("@Param4", OleDbType.Char, 4000).Value = user.Param4;
                            myCommand.Parameters.Add("@Param5", OleDbType.Char, 4000).Value = user.Param5;
                            myCommand.Connection = myConnection;
                            // The affected-row count is ignored here as well.
                            myCommand.ExecuteNonQuery();
                            myCommand.Dispose();


                        }
                    }
                    catch (Exception err)
                    {
                        error = err.Message;
                        // The error message is kept and also logged with the method name.
                        TVT.AjouteDebug("ScheduledJobsUpdate: error: " + error);
                    }
                    finally
                    {
                        if (myConnection != null)
                        {
                            if (myConnection.State == ConnectionState.Open) myConnection.Close();
                            myConnection.Dispose();
                        }
                    }
                    if (TVT.traceDuration)
                    {
                        int tickEnd = System.Environment.TickCount & Int32.MaxValue;
                        int timeDiff = tickEnd - tickStart;
                        TVT.AjouteDebug("ScheduledJobsUpdate: duration of SQL: " + timeDiff.ToString() + "ms");
                    }

                    break;

            }
        }

        /// <summary>
        /// Deletes one scheduledJobs row by counter, but an id of 0 deletes every row in the table,
        /// for every company. Exceptions are not caught here and go to the caller.
        /// </summary>
        public void ScheduledJobsDelete1(ref OleDbConnection myConnection, int id)
        {
            String strSql;
            if (id == 0)
                strSql = "DELETE * FROM scheduledJobs;";
            else
                strSql = "DELETE * FROM scheduledJobs WHERE (((scheduledJobs.compteur)=" + id + "));";
            OleDbCommand myCommand = new OleDbCommand(strSql);
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();
        }
        /// <summary>
        /// Deletes a scheduled job, or all of them when id is 0 on the OleDb path, using the
        /// backend chosen by TVT.typeDB.
        /// </summary>
        public void ScheduledJobsDelete(int id)
        {
            // This logging runs before the switch, so it covers every backend.
            TVT.AjouteDebug("ScheduledJobsDelete id=" + id);

            switch (TVT.typeDB)
            {
                case 1:
                    ScheduledJobsDeleteCE(id);
                    break;
                case 2:
                    ScheduledJobsDeleteSQL(id);
                    break;
                default:
                    OleDbConnection myConnection = null;
                    int tickStart = System.Environment.TickCount & Int32.MaxValue;
                    try
                    {
                        myConnection = new OleDbConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();
                            // The helper runs inside this try, so any failure it raises becomes
                            // the error message below.
                            ScheduledJobsDelete1(ref myConnection, id);
                        }
                    }
                    catch (Exception err)
                    {
                        error = err.Message;
                        // The error message is kept and also logged with the method name.
                        TVT.AjouteDebug("ScheduledJobsDelete error=" + error);
                    }
                    finally
                    {
                        if (myConnection != null)
                        {
                            if (myConnection.State == ConnectionState.Open) myConnection.Close();
                            myConnection.Dispose();
                        }
                    }
                    if (TVT.traceDuration)
                    {
                        int tickEnd = System.Environment.TickCount & Int32.MaxValue;
                        int timeDiff = tickEnd - tickStart;
                        TVT.AjouteDebug("ScheduledJobsDelete: duration of SQL: " + timeDiff.ToString() + "ms");
                    }

                    break;

            }
        }

        /// <summary>
        /// Inserts a new scheduledJobs row for company_ID and, on success, stores the generated
        /// counter in user.compteur.
        /// </summary>
        public void ScheduledJobsdAdd(ScheduledJobs user, int company_ID)
        {
            switch (TVT.typeDB)
            {
                case 1:
                    ScheduledJobsAddCE(user,company_ID);
                    break;
                case 2:
                    ScheduledJobsAddSQL(user, company_ID);
                    break;
                default:
                    OleDbConnection myConnection = null;
                    int tickStart = System.Environment.TickCount & Int32.MaxValue;
                    try
                    {
                        myConnection = new OleDbConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();
                            String strSql;
                            String begin, end, jobDate, lastExecuted;
                            DateTime tBegin;
                            // The same null-date fallbacks as in ScheduledJobsUpdate are applied,
                            // so a job added and later updated keeps the same default values.
                            if (user.beginDate.HasValue) tBegin = user.beginDate.Value;
                            else tBegin = new DateTime(2000, 1, 1);
                            begin = tBegin.ToString("yyyy-MM-dd HH:mm");
                            DateTime tEnd;
                            if (user.endDate.HasValue) tEnd = user.endDate.Value;
                            else tEnd = new DateTime(2040, 1, 1);
                            end = tEnd.ToString("yyyy-MM-dd HH:mm");
                            DateTime tjobDate;
                            if (user.jobDate.HasValue) tjobDate = user.jobDate.Value;
                            else tjobDate = new DateTime(2000, 1, 1);
                            jobDate = tjobDate.ToString("yyyy-MM-dd HH:mm");
                            DateTime tlastExecuted;
                            if (user.lastExecuted.HasValue) tlastExecuted = user.lastExecuted.Value;
                            else tlastExecuted = new DateTime(2000, 1, 1);
                            lastExecuted = tlastExecuted.ToString("yyyy-MM-dd HH:mm");

                            // The values follow the column list exactly. Only name and Param1 to
                            // Param5 are ?, so the six Parameters.Add calls below must keep that
                            // order.
                            strSql = "INSERT INTO scheduledJobs([company_ID],[level],[name],[type],[recurType],[recurInterval],[beginDate],[endDate],[jobDate],[lastExecuted],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";
                            strSql += "'" + company_ID + "',";
                            strSql += "'" + user.level + "',";
                            strSql += "?,";
                            strSql += "'" + user.type + "',";
                            strSql += "'" + user.recurType + "',";
                            strSql += "'" + user.recurInterval + "',";
                            strSql += "#" + begin + "#,";
                            strSql += "#" + end + "#,";
                            strSql += "#" + jobDate + "#,";
                            strSql += "#" + lastExecuted + "#,";
                            strSql += "?,";
                            strSql += "?,";
                            strSql += "?,";
                            strSql += "?,";
                            strSql += "?);";

                            // Only the job name is logged, not the SQL text.
                            TVT.AjouteDebug("ScheduledJobsAdd:" + user.name);

                            OleDbCommand myCommand = new OleDbCommand(strSql);
                            //name
                            myCommand.Parameters.Add("@name", OleDbType.Char, 255).Value = user.name;
                            myCommand.Parameters.Add("@Param1", OleDbType.Char, 4000).Value = user.Param1;
                            myCommand.Parameters.Add("@Param2", OleDbType.Char, 4000).Value = user.Param2;
                            myCommand.Parameters.Add("@Param3", OleDbType.Char, 4000).Value = user.Param3;
                            myCommand.Parameters.Add("@Param4", OleDbType.Char, 4000).Value = user.Param4;
                            myCommand.Parameters.Add("@Param5", OleDbType.Char, 4000).Value = user.Param5;
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();

                            // The identity is asked for on the same connection straight after the
                            // insert, so it belongs to this row.
                            strSql = "Select @@Identity";
                            myCommand.CommandText = strSql;
                            // As in TVTMessageAdd, a scalar that is not an Int32 fails the cast
                            // and leaves compteur unchanged even though the row was inserted.
                            user.compteur = (int)myCommand.ExecuteScalar();
                            myCommand.Dispose();

                        }
                    }
                    catch (Exception err)
                    {
                        error = err.Message;
                        TVT.AjouteDebug("ScheduledJobsAdd: error: " + error);
                    }
                    finally
                    {
                        if (myConnection != null)
                        {
                            if (myConnection.State == ConnectionState.Open) myConnection.Close();
                            myConnection.Dispose();
                        }
                    }
                    if (TVT.traceDuration)
                    {
                        int tickEnd = System.Environment.TickCount & Int32.MaxValue;
                        int timeDiff = tickEnd - tickStart;
                        TVT.AjouteDebug("ScheduledJobsAdd: duration of SQL: " + timeDiff.ToString() + "ms");
                    }

                    break;

            }
        }

        /// <summary>
        /// Returns every language ordered by the order column. If the table is empty, it inserts
        /// one default language and returns that row.
        /// </summary>
        public List<TVTLangue> getTVTLangue()
        {
            switch (TVT.typeDB)
            {
                case 1:
                    return getTVTLangueCE();
                case 2:
                    return getTVTLangueSQL();
                default:
                    List<TVTLangue> listOItems = new List<TVTLangue>();
                    OleDbConnection myConnection = null;
                    int tickStart = System.Environment.TickCount & Int32.MaxValue;
                    try
                    {
                        myConnection = new OleDbConnection(myConnectionStringRead);
                        if (myConnection != null)
                        {
                            myConnection.Open();

                            // No filter is applied; all rows are read with the read-only
                            // connection string.
                            String strSql = "SELECT * FROM Languages ORDER BY Languages.order;";
                            OleDbCommand myCommand = new OleDbCommand(strSql);
                            myCommand.Connection = myConnection;

                            OleDbDataReader myReader = myCommand.ExecuteReader();
                            while (myReader.Read())
                            {
                                TVTLangue item = new TVTLangue();
                                // Columns 0 to 5 are read by position, so the Languages column
                                // order must match these ordinals.
                                if (!myReader.IsDBNull(0)) item.compteur = myReader.GetInt32(0);
                                if (!myReader.IsDBNull(1)) item.name = myReader.GetString(1);
                                if (!myReader.IsDBNull(2)) item.extension = myReader.GetString(2);
                                if (!myReader.IsDBNull(3)) item.Default = myReader.GetInt32(3);
                                if (!myReader.IsDBNull(4)) item.filename = myReader.GetString(4);
                                if (!myReader.IsDBNull(5)) item.order = myReader.GetInt32(5);
                                listOItems.Add(item);
                            }
                            myReader.Close();
                            myReader.Dispose();
                            // The seeding runs only when the read found no rows, so once it has
                            // succeeded later calls read that row instead of inserting again.
                            if (listOItems.Count==0)
                            {
                                // The column names are spelled exactly as in the insert and
                                // update of TVTLangueUpdateAll.
                                strSql = "INSERT INTO Languages([name],[extension],[filename]) VALUES (";
                                strSql += "?,";
                                strSql += "?,";
                                strSql += "?);";
                                myCommand = new OleDbCommand(strSql);
                                // These parameters are declared with lengths 50, 50 and 255 and
                                // are bound by position in the same order as the three ? above.
                                myCommand.Parameters.Add("@name", OleDbType.Char, 50).Value = "Français";
                                myCommand.Parameters.Add("@extension", OleDbType.Char, 50).Value ="FR";
                                myCommand.Parameters.Add("@filename", OleDbType.Char, 255).Value = "France.png";
                                myCommand.Connection = myConnection;
                                myCommand.ExecuteNonQuery();
                                strSql = "Select @@Identity";
                                myCommand.CommandText = strSql;
                                TVTLangue item = new TVTLangue();
                                // Convert.ToInt32 accepts whatever numeric type the provider
                                // returns for @@Identity, unlike the (int) casts used elsewhere
                                // here.
                                item.compteur = Convert.ToInt32(myCommand.ExecuteScalar());
                                // Only the counter, name, extension and filename are filled in, so
                                // Default and order on the returned item keep their initial
                                // values.
                                item.name = "Français";
                                item.extension = "FR";
                                item.filename = "France.png";
                                listOItems.Add(item);
                                myCommand.Dispose();
                            }

                        }
                    }
                    catch (Exception err)
                    {
                        // If seeding fails, the list comes back empty and error holds the message.
                        error = err.Message;
                        TVT.AjouteDebug(error);
                    }
                    finally
                    {
                        if (myConnection != null)
                        {
                            if (myConnection.State == ConnectionState.Open) myConnection.Close();
                            myConnection.Dispose();
                        }
                    }
                    if (TVT.traceDuration)
                    {
                        int tickEnd = System.Environment.TickCount & Int32.MaxValue;
                        int timeDiff = tickEnd - tickStart;
                        TVT.AjouteDebug("getTVTMessageList: duration of SQL: " + timeDiff.ToString() + "ms");
                    }
                    return listOItems;

            }
        }

        /// <summary>
        /// Saves a set of language edits. Each entry in ldi is inserted if its compteur is 0 and
        /// updated otherwise, then each entry in ldiD is deleted. On the OleDb path the result is
        /// true only if at least one insert ran.
        /// </summary>
        public Boolean TVTLangueUpdateAll(HeadTVTLangue dashboard)
        {
            switch (TVT.typeDB)
            {
                case 1:
                    return TVTLangueUpdateAllCE(dashboard);
                case 2:
                    return TVTLangueUpdateAllSQL(dashboard);
                default:
                    Boolean result = false;
                    OleDbConnection myConnection = null;
                    int tickStart = System.Environment.TickCount & Int32.MaxValue;
                    try
                    {
                        myConnection = new OleDbConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();

                            // A null or empty ldi skips straight to the deletions.
                            if (dashboard.ldi != null && dashboard.ldi.Count > 0)
                            {
                                for (int i = 0; i < dashboard.ldi.Count; i++)
                                {
                                    TVTLangue dashboard1 = dashboard.ldi[i];
                                    // A compteur of 0 marks an entry that is not yet stored.
                                    if (dashboard1.compteur == 0)
                                    {
                                        // Default and order go in as quoted literals, and the
                                        // three ? are bound below in the order name, extension,
                                        // filename.
                                        String strSql = "INSERT INTO Languages([Default],[order],[name],[extension],[filename]) VALUES (";
                                        strSql += "'" + dashboard1.Default + "',";
                                        strSql += "'" + dashboard1.order + "',";
                                        strSql += "?,";
                                        strSql += "?,";
                                        strSql += "?);";

                                        OleDbCommand myCommand = new OleDbCommand(strSql);
                                        myCommand.Parameters.Add("@name", OleDbType.Char, 255).Value = dashboard1.name;
                                        myCommand.Parameters.Add("@extension", OleDbType.Char, 255).Value = dashboard1.extension;
                                        myCommand.Parameters.Add("@filename", OleDbType.Char, 255).Value = dashboard1.filename;
                                        myCommand.Connection = myConnection;
                                        myCommand.ExecuteNonQuery();

                                        strSql = "Select @@Identity";
                                        myCommand.CommandText = strSql;
                                        // The new counter is written back into the list entry, so
                                        // the caller's object carries the stored key after the
                                        // call.
                                        dashboard1.compteur = (int)myCommand.ExecuteScalar();
                                        myCommand.Dispose();

                                        // For example, a list with one new entry and two existing
                                        // ones returns true, while a list with only existing
                                        // entries, or only deletions, returns false even when
                                        // everything succeeds.
                                        result = true;
                                    }
                                    else
                                    {
                                        String strSql;
                                        // Three ? are bound in the order name, extension,
                                        // filename, and Default and order sit between them as
                                        // literals.
                                        strSql = "UPDATE Languages SET Languages.[name]=?";
                                        strSql += ",Languages.[Default]='" + dashboard1.Default + "'";
                                        strSql += ",Languages.[order]='" + dashboard1.order + "'";
                                        strSql += ",Languages.[extension]=?";
                                        strSql += ",Languages.[filename]=?";
                                        // The entry is matched by its counter. Each statement runs
                                        // on its own with no transaction around the loop.
                                        strSql += " WHERE ((Languages.Compteur)=" + dashboard1.compteur + ");";

                                        OleDbCommand myCommand = new OleDbCommand(strSql);
                                        myCommand.Parameters.Add("@name", OleDbType.Char, 255).Value = dashboard1.name;
                                        myCommand.Parameters.Add("@extension", OleDbType.Char, 255).Value = dashboard1.extension;
                                        myCommand.Parameters.Add("@filename", OleDbType.Char, 255).Value = dashboard1.filename;
                                        myCommand.Connection = myConnection;
                                        myCommand.ExecuteNonQuery();
                                        myCommand.Dispose();
                                    }

                                }
                            }

                            // Deletions run only after all inserts and updates, and over the same
                            // connection.
                            if (dashboard.ldiD != null && dashboard.ldiD.Count > 0)
                            {
                                for (int i = 0; i < dashboard.ldiD.Count; i++)
                                {
                                    TVTLangue dashboard1 = dashboard.ldiD[i];
                                    String strSql;
                                    // Only the Languages row is removed. Nothing else is deleted
                                    // alongside it, unlike the message deletion above.
                                    strSql = "DELETE * FROM Languages WHERE (((Languages.compteur)=" + dashboard1.compteur + "));";
                                    OleDbCommand myCommand = new OleDbCommand(strSql);
                                    myCommand.Connection = myConnection;
                                    myCommand.ExecuteNonQuery();
                                    myCommand.Dispose();
                                }
                            }
                        }
                    }
                    catch (Exception err)
                    {
                        // On an exception the loops stop where they are, statements already run
                        // stay applied, and result keeps its value, true if an insert completed
                        // first.
                        error = err.Message;
                    }
                    finally
                    {
                        if (myConnection != null)
                        {
                            if (myConnection.State == ConnectionState.Open) myConnection.Close();
                            myConnection.Dispose();
                        }
                    }
                    if (TVT.traceDuration)
                    {
                        int tickEnd = System.Environment.TickCount & Int32.MaxValue;
                        int timeDiff = tickEnd - tickStart;
                        TVT.AjouteDebug("TVTMessageUpdate: duration of SQL: " + timeDiff.ToString() + "ms");
                    }
                    // This return is reached on success and after a caught exception alike.
                    return result;

            }
        }
    }
}
