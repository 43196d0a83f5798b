/*
 * Reads and writes rows of the Serveurs, ScheduleLevels and ScheduleGroups tables in a SQL Server
 * Compact database, as part of the TVToolsLocalDatabase partial class. Every method except
 * ScheduleLevelsDelete1CE opens its own SqlCeConnection, runs its commands, and then closes and
 * disposes the connection in finally. Reads use myConnectionStringRead and writes use
 * myConnectionString. These methods do not throw: a failure's message goes into the shared error
 * field and to TVT.AjouteDebug, and the method returns 0, null or the list built so far. Inserts
 * read the new key back with Select @@Identity on the same connection. Level deletion walks the
 * level tree recursively through ScheduleLevelsDelete1CE on one open connection, and each method
 * logs its elapsed milliseconds when TVT.traceDuration is set.
 */
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Overwrites Company, key1, key2, URL and Problem in the Serveurs row whose compteur
        /// equals sl.compteur and leaves the other columns as they are. If no row matches, the
        /// UPDATE changes nothing and nothing is reported.
        /// </summary>
        public void SLicenseUpdateProfileCE(SLicense sl)
        {

            SqlCeConnection myConnection = null;
            // Masking with Int32.MaxValue clears the sign bit, so the start tick is non-negative
            // even after TickCount has turned negative. The same mask is applied to the end
            // reading at the bottom of the method.
            int startDuration = System.Environment.TickCount & Int32.MaxValue; //stopwatch start
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // The five ? markers are positional, so the parameters below must be added in
                    // the column order used here: Company, key1, key2, URL, Problem. Their @names
                    // are not matched against the query text.
                    string query = "UPDATE Serveurs SET Serveurs.[Company]=?,Serveurs.[key1]=?,Serveurs.[key2]=?,Serveurs.[URL]=?,Serveurs.[Problem]=?";
                    query += " WHERE ((Serveurs.compteur)=" + sl.compteur + ");";
                    SqlCeCommand OleDBcmd = new SqlCeCommand(query);
                    int lenFieldName;
                    // Null and empty strings are both stored as an empty string with size 255.
                    // Otherwise the size is (length + 1) * 2: for example, a Company of "ACME" has
                    // length 4, which gives 5 and a size of 10.
                    if ((sl.Company == null) || (sl.Company == ""))
                    {
                        OleDBcmd.Parameters.Add("@Company", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        lenFieldName = sl.Company.Length;
                        lenFieldName++;
                        OleDBcmd.Parameters.Add("@Company", SqlDbType.NVarChar, lenFieldName * 2).Value = sl.Company;
                    }
                    if ((sl.key1 == null) || (sl.key1 == ""))
                    {
                        OleDBcmd.Parameters.Add("@key1", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        lenFieldName = sl.key1.Length;
                        lenFieldName++;
                        OleDBcmd.Parameters.Add("@key1", SqlDbType.NVarChar, lenFieldName * 2).Value = sl.key1;
                    }
                    if ((sl.key2 == null) || (sl.key2 == ""))
                    {
                        OleDBcmd.Parameters.Add("@key2", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        lenFieldName = sl.key2.Length;
                        lenFieldName++;
                        OleDBcmd.Parameters.Add("@key2", SqlDbType.NVarChar, lenFieldName * 2).Value = sl.key2;
                    }
                    if ((sl.URL == null) || (sl.URL == ""))
                    {
                        OleDBcmd.Parameters.Add("@URL", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        lenFieldName = sl.URL.Length;
                        lenFieldName++;
                        OleDBcmd.Parameters.Add("@URL", SqlDbType.NVarChar, lenFieldName * 2).Value = sl.URL;
                    }
                    // Convert.ToString on an object returns an empty string for null, so a null
                    // Problem is written as an empty string. AddWithValue takes the parameter type
                    // from that string.
                    OleDBcmd.Parameters.AddWithValue("@Problem", Convert.ToString((object)sl.Problem));
                    OleDBcmd.Connection = myConnection;
                    OleDBcmd.ExecuteNonQuery();
                    OleDBcmd.Dispose();
                }
            }
            catch (Exception e)
            {
                // The exception is swallowed here. Its message is kept in the shared error field,
                // which the next failing method in this class overwrites, and the caller gets no
                // other signal.
                error = e.Message;
                TVT.AjouteDebug("SLicenseUpdateProfileCE error=" + error);
            }
            finally
            {
                // Runs after both success and failure. The State check skips Close on a connection
                // that never opened, and Dispose runs either way.
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();//adding this free memory
                }
            }
            // Elapsed time is the difference of the two masked tick readings; for example, a start
            // of 1000 and an end of 1250 log 250ms.
            if (TVT.traceDuration)
            {
                int durationms = (System.Environment.TickCount & Int32.MaxValue) - startDuration; //stopwatch
                TVT.AjouteDebug("ScheduleLevelsUpdate: duration of SQL: " + durationms.ToString() + "ms");
            }
        }

        /// <summary>
        /// Inserts a Serveurs row with only Company and key1 set, storing null or empty arguments
        /// as empty strings. Returns the new row's identity, or 0 if anything fails before the
        /// identity is read.
        /// </summary>
        public int SLicenseAddProfileCE(string company, string key1)
        {
            int ID = 0;
            SqlCeConnection myConnection = null;
            int startDuration = System.Environment.TickCount & Int32.MaxValue; //stopwatch start
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string query = "INSERT INTO Serveurs([Company],[key1]) VALUES (";
                    query += "?,";
                    query += "?);";
                    SqlCeCommand OleDBcmd = new SqlCeCommand(query);

                    int lenFieldName;
                    if ((company == null) || (company == ""))
                    {
                        OleDBcmd.Parameters.Add("@company", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        lenFieldName = company.Length;
                        lenFieldName++;
                        OleDBcmd.Parameters.Add("@company", SqlDbType.NVarChar, lenFieldName * 2).Value = company;
                    }
                    if ((key1 == null) || (key1 == ""))
                    {
                        OleDBcmd.Parameters.Add("@key1", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        lenFieldName = key1.Length;
                        lenFieldName++;
                        OleDBcmd.Parameters.Add("@key1", SqlDbType.NVarChar, lenFieldName * 2).Value = key1;
                    }
                    // The connection is attached once all parameters exist, and the command keeps
                    // it for the identity query that follows.
                    OleDBcmd.Connection = myConnection;
                    OleDBcmd.ExecuteNonQuery();
                    /* get ID add */
                    query = "Select @@Identity";
                    // The same command and open connection are reused for Select @@Identity, which
                    // returns the identity of the last insert on this connection. It must run
                    // before the finally block closes that connection.
                    OleDBcmd.CommandText = query;
                    // If the scalar were DBNull, Convert.ToInt32 would throw; the catch would then
                    // log it and ID would stay 0.
                    ID = Convert.ToInt32(OleDBcmd.ExecuteScalar());
                    OleDBcmd.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug("SLicenseAddProfileCE error=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();//adding this free memory
                }
            }
            if (TVT.traceDuration)
            {
                int durationms = (System.Environment.TickCount & Int32.MaxValue) - startDuration; //stopwatch
                TVT.AjouteDebug("ScheduleLevelsAddSubLevel: duration of SQL: " + durationms.ToString() + "ms");
            }
            return ID;
        }

        /// <summary>
        /// Deletes the Serveurs row whose compteur equals id. An id with no matching row deletes
        /// nothing, and nothing is reported.
        /// </summary>
        public void SLicenseDeleteCE(int id)
        {
            SqlCeConnection myConnection = null;
            int startDuration = System.Environment.TickCount & Int32.MaxValue; //stopwatch start
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string query = "DELETE FROM Serveurs WHERE (((Serveurs.compteur)=" + id + "));";
                    SqlCeCommand OleDBcmd = new SqlCeCommand(query);
                    OleDBcmd.Connection = myConnection;
                    OleDBcmd.ExecuteNonQuery();
                    OleDBcmd.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug("SLicenseDeleteCE error=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();//adding this free memory
                }
            }
            if (TVT.traceDuration)
            {
                int durationms = (System.Environment.TickCount & Int32.MaxValue) - startDuration; //stopwatch
                TVT.AjouteDebug("SLicenseDelete: duration of SQL: " + durationms.ToString() + "ms");
            }
        }

        /// <summary>
        /// Returns one company's ScheduleLevels rows in compteur order, filtered for the given
        /// user. When no row passes the filter, it creates and returns a "Master Level" row. It
        /// reads through myConnectionStringRead and switches to a write connection only for that
        /// insert.
        /// </summary>
        public List<ScheduleLevels> getScheduleLevelsListCE(int company_ID, TVTUser user)
        {
            List<ScheduleLevels> sList = new List<ScheduleLevels>();
            SqlCeConnection myConnection = null;
            int startDuration = System.Environment.TickCount & Int32.MaxValue; //stopwatch start
            try
            {
                myConnection = new SqlCeConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // SELECT * is read by ordinal below, so the code depends on the table's column
                    // order: compteur, level, name, description, company_ID, paramSL, paramSL1,
                    // masterLevel.
                    string query = "SELECT * FROM ScheduleLevels WHERE (((ScheduleLevels.company_ID)=" + company_ID + ")) ORDER BY ScheduleLevels.compteur;";
                    SqlCeCommand OleDBcmd = new SqlCeCommand(query);
                    OleDBcmd.Connection = myConnection;
                    SqlCeDataReader myReader = OleDBcmd.ExecuteReader();
                    while (myReader.Read())
                    {
                        ScheduleLevels sl = new ScheduleLevels();
                        // The IsDBNull checks keep GetInt32 and GetString from throwing on NULL; a
                        // NULL column leaves the field at the ScheduleLevels object's initial
                        // value.
                        if (!myReader.IsDBNull(0))
                            sl.compteur = myReader.GetInt32(0);
                        if (!myReader.IsDBNull(1))
                            sl.level = myReader.GetInt32(1);
                        if (!myReader.IsDBNull(2))
                            sl.name = myReader.GetString(2);
                        if (!myReader.IsDBNull(3))
                            sl.description = myReader.GetString(3);
                        if (!myReader.IsDBNull(4))
                            sl.company_ID = myReader.GetInt32(4);
                        if (!myReader.IsDBNull(5))
                            sl.paramSL = myReader.GetString(5);
                        if (!myReader.IsDBNull(6))
                            sl.paramSL1 = myReader.GetString(6);
                        if (!myReader.IsDBNull(7))
                            sl.masterLevel = myReader.GetInt32(7);

                        /* manage superuser and grant access limited only to user masterlevel */
                        bool add = true;
                        // A row is hidden only when all four conditions hold: it is not a root
                        // (level != 0), a user is given, that user has a non-zero headLevel, and
                        // the row's masterLevel differs from it. Example: with headLevel 7, a row
                        // with level 3 and masterLevel 5 is hidden, one with masterLevel 7 is
                        // kept, and every level-0 row is kept. A null user, or a headLevel of 0,
                        // sees every row.
                        if ((sl.level != 0) && (user != null) && (user.headLevel != 0) && (sl.masterLevel != user.headLevel))
                        {
                            add = false;
                        }
                        /* end of superuser case */
                        if (add)
                        {
                            sList.Add(sl);
                        }
                    }
                    // The reader is closed and disposed before the connection is swapped below.
                    myReader.Close();
                    myReader.Dispose();
                    // The list is empty when no row passed the filter. Since level-0 rows always
                    // pass, this happens when the company has no level-0 row and no other row
                    // visible to this user, including when it has no rows at all.
                    if (sList.Count == 0)
                    {
                        /* no level yet: create the master level */
                        if (myConnection.State == System.Data.ConnectionState.Open)
                            myConnection.Close();
                        // The read connection is released and replaced by one on
                        // myConnectionString for the insert. The finally block then disposes
                        // whichever connection myConnection holds at that point.
                        myConnection.Dispose();
                        myConnection = new SqlCeConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();
                            // Creates the root row: level is written as 0 and company_ID comes
                            // from the argument, both as quoted literals. Only the name goes
                            // through the single ? parameter.
                            query = "INSERT INTO ScheduleLevels([name],[level],[company_ID]) VALUES (";
                            query += "?,";
                            query += "'0',";
                            query += "'" + company_ID + "');";
                            OleDBcmd = new SqlCeCommand(query);
                            OleDBcmd.Parameters.Add("@name", SqlDbType.NVarChar, 50).Value = "Master Level";
                            OleDBcmd.Connection = myConnection;
                            OleDBcmd.ExecuteNonQuery();
                            /* get ID add */
                            query = "Select @@Identity";
                            OleDBcmd.CommandText = query;
                            ScheduleLevels sl = new ScheduleLevels();
                            // The returned object is filled from the identity and the inserted
                            // values instead of being read back from the table, so paramSL,
                            // paramSL1 and masterLevel keep their initial values.
                            sl.compteur = Convert.ToInt32(OleDBcmd.ExecuteScalar());
                            sl.level = 0;
                            sl.name = "Master Level";
                            sl.description = "";
                            sl.company_ID = company_ID;
                            sList.Add(sl);
                            OleDBcmd.Dispose();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // An exception part way through reading still returns the rows added to sList
                // before it, because sList is returned after the catch.
                error = e.Message;
                TVT.AjouteDebug("getScheduleLevelsListCE error=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();//adding this free memory
                }
            }
            if (TVT.traceDuration)
            {
                int durationms = (System.Environment.TickCount & Int32.MaxValue) - startDuration; //stopwatch
                TVT.AjouteDebug("getScheduleLevelsList: duration of SQL: " + durationms.ToString() + "ms");
            }
            return (sList);
        }

        /// <summary>
        /// Sets only the name of the ScheduleLevels row whose compteur equals id, using a parameter
        /// size fixed at 50.
        /// </summary>
        public void ScheduleLevelsRenameCE(int id, string name)
        {
            SqlCeConnection myConnection = null;
            int startDuration = System.Environment.TickCount & Int32.MaxValue; //stopwatch start
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string query = "UPDATE ScheduleLevels SET ScheduleLevels.[name]=?";
                    query += " WHERE ((ScheduleLevels.compteur)=" + id + ");";
                    // The logged text shows the ? marker rather than the new name, because the
                    // value is bound separately as a parameter.
                    TVT.AjouteDebug("ScheduleLevelsRename:" + query);
                    SqlCeCommand OleDBcmd = new SqlCeCommand(query);
                    OleDBcmd.Parameters.Add("@name", SqlDbType.NVarChar, 50).Value = name;

                    OleDBcmd.Connection = myConnection;
                    OleDBcmd.ExecuteNonQuery();
                    OleDBcmd.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug("ScheduleLevelsRenameCE error=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();//adding this free memory
                }
            }
            if (TVT.traceDuration)
            {
                int durationms = (System.Environment.TickCount & Int32.MaxValue) - startDuration; //stopwatch
                TVT.AjouteDebug("ScheduleLevelsRename: duration of SQL: " + durationms.ToString() + "ms");
            }
        }

        /// <summary>
        /// Writes name, description, paramSL, paramSL1 and masterLevel of the row whose compteur
        /// equals sl.compteur. The level and company_ID columns are not touched, so a level keeps
        /// its parent and company.
        /// </summary>
        public void ScheduleLevelsUpdateCE(ScheduleLevels sl)
        {
            SqlCeConnection myConnection = null;
            int startDuration = System.Environment.TickCount & Int32.MaxValue; //stopwatch start
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // masterLevel is placed in the SQL text as a quoted literal, not as a
                    // parameter. The four ? markers therefore map, in order, to name, description,
                    // paramSL and paramSL1, which is the order of the Add calls below.
                    string query = "UPDATE ScheduleLevels SET ScheduleLevels.[name]=?,ScheduleLevels.[description]=?,ScheduleLevels.[paramSL]=?,ScheduleLevels.[paramSL1]=?,ScheduleLevels.[masterLevel] = '" + sl.masterLevel + "'";
                    query += " WHERE ((ScheduleLevels.compteur)=" + sl.compteur + ");";
                    TVT.AjouteDebug("ScheduleLevelsRename:" + query);
                    SqlCeCommand OleDBcmd = new SqlCeCommand(query);
                    OleDBcmd.Parameters.Add("@name", SqlDbType.NVarChar, 50).Value = sl.name;
                    int lenFieldName;
                    if ((sl.description == null) || (sl.description == ""))
                    {
                        OleDBcmd.Parameters.Add("@description", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        // The result of valideLongueur with 255 is assigned back to
                        // sl.description, so the caller's object changes as a side effect. The
                        // parameter size matches that 255 limit.
                        sl.description = this.valideLongueur(sl.description, 255);
                        OleDBcmd.Parameters.Add("@description", SqlDbType.NVarChar, 255).Value = sl.description;
                    }
                    if ((sl.paramSL == null) || (sl.paramSL == ""))
                    {
                        OleDBcmd.Parameters.Add("@paramSL", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        // Uses the same sizing as the other string columns: a paramSL of 20
                        // characters gives 21 and a size of 42.
                        lenFieldName = sl.paramSL.Length;
                        lenFieldName++;
                        OleDBcmd.Parameters.Add("@paramSL", SqlDbType.NVarChar, lenFieldName * 2).Value = sl.paramSL;
                    }
                    if ((sl.paramSL1 == null) || (sl.paramSL1 == ""))
                    {
                        OleDBcmd.Parameters.Add("@paramSL1", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        lenFieldName = sl.paramSL1.Length;
                        lenFieldName++;
                        OleDBcmd.Parameters.Add("@paramSL1", SqlDbType.NVarChar, lenFieldName * 2).Value = sl.paramSL1;
                    }
                    OleDBcmd.Connection = myConnection;
                    OleDBcmd.ExecuteNonQuery();
                    OleDBcmd.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug("ScheduleLevelsUpdateCE error=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();//adding this free memory
                }
            }
            if (TVT.traceDuration)
            {
                int durationms = (System.Environment.TickCount & Int32.MaxValue) - startDuration; //stopwatch
                TVT.AjouteDebug("ScheduleLevelsUpdate: duration of SQL: " + durationms.ToString() + "ms");
            }
        }

        /// <summary>
        /// Deletes level id and everything below it on an open connection supplied by the caller.
        /// It has no try/catch, so exceptions reach the caller, and deletions already done are not
        /// undone here. For each level it removes the child levels first (depth-first recursion),
        /// then the level's Schedules through detruitScheduleCE, then the level row itself.
        /// </summary>
        public void ScheduleLevelsDelete1CE(ref SqlCeConnection myConnection, int id)
        {
            string query;
            SqlCeCommand OleDBcmd;
            List<int> sublevels = new List<int>();


            // Child levels are the rows whose level column equals id, because the level column
            // holds the parent's compteur, as ScheduleLevelsAddSubLevelCE writes it.
            query = "SELECT * FROM ScheduleLevels WHERE ((ScheduleLevels.level)=" + id + ");";
            OleDBcmd = new SqlCeCommand(query);
            OleDBcmd.Connection = myConnection;
            SqlCeDataReader myReader = OleDBcmd.ExecuteReader();
            while (myReader.Read())
            {
                int compteur = 0;
                if (!myReader.IsDBNull(0))
                    compteur = myReader.GetInt32(0);
                // Ordinal 0 is taken as the key. A NULL or 0 key is skipped, so the recursion is
                // never entered with id 0.
                if (compteur != 0)
                    sublevels.Add(compteur);
            }
            // The child IDs are collected and the reader is closed before recursing, so the nested
            // calls issue their commands only after this reader is closed.
            myReader.Close();
            myReader.Dispose();
            // Each child is removed completely, with its own descendants and schedules, before the
            // next child is handled.
            for (int i = 0; i < sublevels.Count; i++)
            {
                this.ScheduleLevelsDelete1CE(ref myConnection, sublevels[i]);
            }
            /* Delete Schedules calendars */
            sublevels = new List<int>();
            // Schedules that point at this level through SLevel are collected the same way, then
            // passed one at a time to detruitScheduleCE on the same connection.
            query = "SELECT * FROM Schedules WHERE ((Schedules.SLevel)=" + id + ");";
            OleDBcmd = new SqlCeCommand(query);
            OleDBcmd.Connection = myConnection;
            myReader = OleDBcmd.ExecuteReader();
            while (myReader.Read())
            {
                int compteur = 0;
                if (!myReader.IsDBNull(0))
                    compteur = myReader.GetInt32(0);
                if (compteur != 0)
                    sublevels.Add(compteur);
            }
            myReader.Close();
            myReader.Dispose();
            for (int i = 0; i < sublevels.Count; i++)
            {
                detruitScheduleCE(ref myConnection, sublevels[i]);
            }

            // The level row is deleted last, once its children and schedules have been handled.
            query = "DELETE FROM ScheduleLevels WHERE (((ScheduleLevels.compteur)=" + id + "));";
            OleDBcmd = new SqlCeCommand(query);
            OleDBcmd.Connection = myConnection;
            OleDBcmd.ExecuteNonQuery();
            OleDBcmd.Dispose();
        }

        /// <summary>
        /// Opens a write connection and runs the recursive delete on it. Any exception from
        /// ScheduleLevelsDelete1CE is caught here, logged and stored in error, and the caller gets
        /// no return value that signals it.
        /// </summary>
        public void ScheduleLevelsDeleteCE(int id)
        {
            SqlCeConnection myConnection = null;
            int startDuration = System.Environment.TickCount & Int32.MaxValue; //stopwatch start
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    ScheduleLevelsDelete1CE(ref myConnection, id);
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug("ScheduleLevelsDeleteCE error=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();//adding this free memory
                }
            }
            if (TVT.traceDuration)
            {
                int durationms = (System.Environment.TickCount & Int32.MaxValue) - startDuration; //stopwatch
                TVT.AjouteDebug("ScheduleLevelsDelete: duration of SQL: " + durationms.ToString() + "ms");
            }
        }

        /// <summary>
        /// Inserts a child level and returns its identity, or 0 on failure. master is written to
        /// the level column as the parent's compteur, and masterLevel is written to the masterLevel
        /// column; the two are separate values.
        /// </summary>
        public int ScheduleLevelsAddSubLevelCE(int company_ID, int master, string name, string paramSL, int masterLevel)
        {
            int ID = 0;
            SqlCeConnection myConnection = null;
            int startDuration = System.Environment.TickCount & Int32.MaxValue; //stopwatch start
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // master, masterLevel and company_ID go into the SQL text as quoted literals.
                    // Only name and paramSL use the two ? markers, and they must be added in that
                    // order.
                    string query = "INSERT INTO ScheduleLevels([name],[level],[masterLevel],[paramSL],[company_ID]) VALUES (";
                    query += "?,";
                    query += "'" + master + "',";
                    query += "'" + masterLevel + "',";
                    query += "?,";
                    query += "'" + company_ID + "');";
                    TVT.AjouteDebug("ScheduleLevelsAddSubLevel:" + master.ToString() + " name:" + name);
                    // The name is logged before this null check, then a null name is replaced by
                    // an empty string so the parameter value is never null. Its size is fixed at
                    // 50.
                    if (name == null) name = "";
                    SqlCeCommand OleDBcmd = new SqlCeCommand(query);
                    OleDBcmd.Parameters.Add("@name", SqlDbType.NVarChar, 50).Value = name;
                    int lenFieldName;
                    if ((paramSL == null) || (paramSL == ""))
                    {
                        OleDBcmd.Parameters.Add("@paramSL", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        lenFieldName = paramSL.Length;
                        lenFieldName++;
                        OleDBcmd.Parameters.Add("@paramSL", SqlDbType.NVarChar, lenFieldName * 2).Value = paramSL;
                    }
                    OleDBcmd.Connection = myConnection;
                    OleDBcmd.ExecuteNonQuery();
                    /* get ID add */
                    query = "Select @@Identity";
                    OleDBcmd.CommandText = query;
                    // The identity is read on the same connection right after the insert, so it is
                    // the key of this new row.
                    ID = Convert.ToInt32(OleDBcmd.ExecuteScalar());
                    OleDBcmd.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug("ScheduleLevelsAddSubLevelCE error=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();//adding this free memory
                }
            }
            if (TVT.traceDuration)
            {
                int durationms = (System.Environment.TickCount & Int32.MaxValue) - startDuration; //stopwatch
                TVT.AjouteDebug("ScheduleLevelsAddSubLevel: duration of SQL: " + durationms.ToString() + "ms");
            }
            return ID;
        }

        /// <summary>
        /// Returns the ScheduleGroups row whose compteur equals ID, or null when no row matches or
        /// the query fails. Only the first row read is used.
        /// </summary>
        public ScheduleGroups getScheduleGroupsCE(int ID)
        {
            ScheduleGroups sg = null;
            SqlCeConnection myConnection = null;
            int startDuration = System.Environment.TickCount & Int32.MaxValue; //stopwatch start
            try
            {
                myConnection = new SqlCeConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string query = "SELECT * FROM ScheduleGroups WHERE (((ScheduleGroups.compteur)=" + ID + ")) ORDER BY ScheduleGroups.name;";
                    SqlCeCommand OleDBcmd = new SqlCeCommand(query);
                    OleDBcmd.Connection = myConnection;
                    SqlCeDataReader myReader = OleDBcmd.ExecuteReader();
                    // Columns are read by ordinal in this order: compteur, level, name,
                    // company_ID, dirType, _duration, title, description, paramSEI, condSEI. NULL
                    // columns keep the new object's initial values.
                    if (myReader.Read())
                    {
                        sg = new ScheduleGroups();
                        if (!myReader.IsDBNull(0))
                            sg.compteur = myReader.GetInt32(0);
                        if (!myReader.IsDBNull(1))
                            sg.level = myReader.GetInt32(1);
                        if (!myReader.IsDBNull(2))
                            sg.name = myReader.GetString(2);
                        if (!myReader.IsDBNull(3))
                            sg.company_ID = myReader.GetInt32(3);
                        if (!myReader.IsDBNull(4))
                            sg.dirType = myReader.GetInt32(4);
                        if (!myReader.IsDBNull(5))
                            sg._duration = myReader.GetInt32(5);
                        if (!myReader.IsDBNull(6))
                            sg.title = myReader.GetString(6);
                        if (!myReader.IsDBNull(7))
                            sg.description = myReader.GetString(7);
                        if (!myReader.IsDBNull(8))
                            sg.paramSEI = myReader.GetString(8);
                        if (!myReader.IsDBNull(9))
                            sg.condSEI = myReader.GetString(9);
                    }
                    myReader.Close();
                    myReader.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug("getScheduleGroupsCE error=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();//adding this free memory
                }
            }
            if (TVT.traceDuration)
            {
                int durationms = (System.Environment.TickCount & Int32.MaxValue) - startDuration; //stopwatch
                TVT.AjouteDebug("getScheduleGroupsList: duration of SQL: " + durationms.ToString() + "ms");
            }
            // Callers must check for null, since both a missing row and a caught exception end
            // here with sg still null.
            return (sg);
        }
    }

}
