/*
 * Data-access methods for a SQL Server Compact database: they read, seed, create, rename, update
 * and recursively delete rows of ScheduleGroups, read or probe the ScheduleElementItems rows tied
 * to a group or media item, and list or update Companies rows. Each public method opens its own
 * SqlCeConnection and closes and disposes it in a finally block, so no connection is shared
 * between calls; only ScheduleGroupsDelete1CE borrows the caller's open connection. Queries use
 * myConnectionStringRead and writes use myConnectionString. Exceptions are caught, their message
 * is stored in the shared error field and most are logged through TVT.AjouteDebug, so callers see
 * a default return value rather than an exception. When TVT.traceDuration is set, each method logs
 * its elapsed milliseconds.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using OleDb = System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SqlServerCe;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Returns the groups of one company sorted by name and, if that company has none, first
        /// inserts a root group named "Groups" (level 0, dirType 1, duration 0) and returns a list
        /// holding only that row. If an exception is thrown the list holds whatever was read before
        /// it, possibly nothing.
        /// </summary>
        public List<ScheduleGroups> getScheduleGroupsListCE(int company_ID)
        {
            List<ScheduleGroups> sgs = new List<ScheduleGroups>();
            SqlCeConnection myConnection = null;
            // Masking with Int32.MaxValue clears the sign bit, so the start stamp is non-negative
            // even after TickCount has wrapped to negative values; the same mask is applied to the
            // end stamp below.
            int d1 = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string strCommandText;
                    // company_ID is an int, so it is written straight into the SQL text as digits.
                    strCommandText = "SELECT * FROM ScheduleGroups WHERE (((ScheduleGroups.company_ID)="+company_ID+")) ORDER BY ScheduleGroups.name;";
                    SqlCeCommand myCommand = new SqlCeCommand(strCommandText);
                    myCommand.Connection = myConnection;
                    SqlCeDataReader objResultat = myCommand.ExecuteReader();
                    while (objResultat.Read())
                    {
                        ScheduleGroups sg = new ScheduleGroups();
                        // Columns are read by position, so this mapping depends on the
                        // ScheduleGroups column order: 0 compteur, 1 level, 2 name, 3 company_ID,
                        // 4 dirType, 5 duration, 6 title, 7 description, 8 paramSEI, 9 condSEI. A
                        // NULL column leaves the field at its default.
                        if (!objResultat.IsDBNull(0)) sg.compteur = objResultat.GetInt32(0);
                        if (!objResultat.IsDBNull(1)) sg.level = objResultat.GetInt32(1);
                        if (!objResultat.IsDBNull(2)) sg.name = objResultat.GetString(2);
                        if (!objResultat.IsDBNull(3)) sg.company_ID = objResultat.GetInt32(3);
                        if (!objResultat.IsDBNull(4)) sg.dirType = objResultat.GetInt32(4);
                        if (!objResultat.IsDBNull(5)) sg._duration = objResultat.GetInt32(5);
                        if (!objResultat.IsDBNull(6)) sg.title = objResultat.GetString(6);
                        if (!objResultat.IsDBNull(7)) sg.description = objResultat.GetString(7);
                        if (!objResultat.IsDBNull(8)) sg.paramSEI = objResultat.GetString(8);
                        if (!objResultat.IsDBNull(9)) sg.condSEI = objResultat.GetString(9);
                        sgs.Add(sg);
                    }
                    // The reader is closed before the connection is closed and swapped, so nothing
                    // is left reading on the connection that is about to be disposed.
                    objResultat.Close();
                    objResultat.Dispose();
                    // Seeding happens only when the query found no rows, so a company that already
                    // has groups is never given a second root.
                    if (sgs.Count == 0)
                    {
                        if (myConnection.State == ConnectionState.Open) myConnection.Close();
                        myConnection.Dispose();
                        // The read connection is closed and replaced by one opened on the write
                        // connection string for the insert; the finally block below then disposes
                        // whichever connection is current.
                        myConnection = new SqlCeConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();
                            // level 0 makes this row a root: children are found by matching their
                            // level against a parent's compteur, as ScheduleGroupsDelete1CE does.
                            strCommandText = "INSERT INTO ScheduleGroups([name],[level],[company_ID],[dirType],[Duration]) VALUES (";
                            strCommandText += "?,";
                            strCommandText += "'" + 0 + "',";
                            strCommandText += "'" + company_ID + "',";
                            strCommandText += "'" + 1 + "',";
                            strCommandText += "'" + 0 + "');";
                            myCommand = new SqlCeCommand(strCommandText);
                            // The single ? placeholder receives this parameter, so the group name
                            // is not part of the SQL text.
                            myCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 50).Value = "Groups";
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            // @@Identity is read with the same command on the same connection
                            // right after the insert, which yields the compteur just generated for
                            // the new row.
                            strCommandText = "Select @@Identity";
                            myCommand.CommandText = strCommandText;
                            // The in-memory copy mirrors the inserted values, so the caller
                            // receives the new root without a second SELECT; title, description,
                            // paramSEI and condSEI stay at their defaults.
                            ScheduleGroups sg= new ScheduleGroups();
                            sg.compteur = Convert.ToInt32(myCommand.ExecuteScalar());
                            sg.level = 0;
                            sg.name = "Groups";
                            sg.company_ID = company_ID;
                            sg.dirType = 1;
                            sg._duration = 0;
                            sgs.Add(sg);
                            myCommand.Dispose();
                        }
                    }
                }
            }
            catch (Exception E)
            {
                // Exceptions are not rethrown: the message is kept in error and logged, and the
                // method still returns sgs.
                error = E.Message;
                TVT.AjouteDebug("getScheduleGroupsList error=" + error);
            }
            finally
            {
                // Runs on success and on failure, so the connection is closed only if it is still
                // open and is always disposed.
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                // Elapsed time in milliseconds, for example a start of 1000 and an end of 1250
                // gives 250.
                int delai = (Environment.TickCount & Int32.MaxValue) - d1;
                TVT.AjouteDebug("getScheduleGroupsList: duration of SQL: " + delai.ToString() + "ms");
            }
            return sgs;
        }
        /// <summary>
        /// Sets the name of the group whose compteur equals id. It does not check that the row
        /// exists; an unknown id updates nothing and raises no error.
        /// </summary>
        public void ScheduleGroupsRenameCE(int id, string name)
        {
            SqlCeConnection myConnection = null;
            int d1 = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string strCommandText;
                    // Only the name column changes; level, company and the other columns keep
                    // their values.
                    strCommandText = "UPDATE ScheduleGroups SET ScheduleGroups.[name]=?";
                    strCommandText += " WHERE ((ScheduleGroups.compteur)=" + id + ");";
                    TVT.AjouteDebug("ScheduleGroupsRename:" + strCommandText);
                    SqlCeCommand myCommand = new SqlCeCommand(strCommandText);
                    // The name is passed as an NVarChar parameter of size 50 that fills the ?
                    // marker, and the full SQL text is logged before this line.
                    myCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 50).Value = name;
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception E)
            {
                error = E.Message;
                TVT.AjouteDebug("ScheduleGroupsRename error=" + error);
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
                int delai = (Environment.TickCount & Int32.MaxValue) - d1;
                TVT.AjouteDebug("ScheduleGroupsRename: duration of SQL: " + delai.ToString() + "ms");
            }
        }
        /// <summary>
        /// Writes name, title, description, paramSEI, condSEI and duration from mi to the row whose
        /// compteur equals mi.compteur. The name, title and description fields of mi are reassigned
        /// before the write, so the caller's object holds the values that were actually stored.
        /// </summary>
        public void updateModifsScheduleGroupsCE(ScheduleGroups mi)
        {
            SqlCeConnection myConnection = null;
            int d1 = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    // The limits 50 and 255 passed to valideLongueur are the same sizes given to
                    // the name, title and description parameters below.
                    mi.name = valideLongueur(mi.name, 50);
                    mi.title = valideLongueur(mi.title, 255);
                    mi.description = valideLongueur(mi.description, 255);
                    myConnection.Open();
                    string strCommandText;
                    // The five ? markers correspond, in order, to the five parameters added below,
                    // so the Add calls must stay in the order name, title, description, paramSEI,
                    // condSEI. Duration is taken from the duration property and written into the
                    // SQL text as a quoted value.
                    strCommandText = "UPDATE ScheduleGroups SET name=?,title=?,description=?,paramSEI=?,condSEI=?,[Duration]='" + mi.duration.ToString()+"'";
                    strCommandText += " WHERE ((ScheduleGroups.[compteur])=" + mi.compteur + ");";
                    SqlCeCommand myCommand = new SqlCeCommand(strCommandText);
                    myCommand.Connection = myConnection;
                    // A null or empty value is stored as an empty string rather than NULL, so
                    // reads of this row later find a non-NULL string in that column.
                    if ((mi.name == null) || (mi.name == ""))
                    {
                        myCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 50).Value = "";
                    }
                    else
                    {
                        myCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 50).Value = mi.name;
                    }
                    if ((mi.title == null) || (mi.title == ""))
                    {
                        myCommand.Parameters.Add("@title", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        myCommand.Parameters.Add("@title", System.Data.SqlDbType.NVarChar, 255).Value = mi.title;
                    }
                    if ((mi.description == null) || (mi.description == ""))
                    {
                        myCommand.Parameters.Add("@description", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        myCommand.Parameters.Add("@description", System.Data.SqlDbType.NVarChar, 255).Value = mi.description;
                    }

                    if ((mi.paramSEI == null) || (mi.paramSEI == ""))
                    {
                        myCommand.Parameters.Add("@paramSEI", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        // The parameter size is computed from the text: (length + 1) × 2, so a
                        // 100-character paramSEI gets a size of 202 instead of a fixed 255.
                        int ln = mi.paramSEI.Length;
                        ln = ln + 1;
                        myCommand.Parameters.Add("@paramSEI", System.Data.SqlDbType.NVarChar, ln*2).Value = mi.paramSEI;
                    }
                    if ((mi.condSEI == null) || (mi.condSEI == ""))
                    {
                        myCommand.Parameters.Add("@condSEI", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int ln = mi.condSEI.Length;
                        ln = ln + 1;
                        myCommand.Parameters.Add("@condSEI", System.Data.SqlDbType.NVarChar, ln*2).Value = mi.condSEI;
                    }

                    // The logged text still contains the ? markers, not the bound values.
                    TVT.AjouteDebug("updateModifsScheduleGroups:" + strCommandText);
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception E)
            {
                error = E.Message;
                TVT.AjouteDebug("updateModifsScheduleGroups error:" + error);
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
                int delai = (Environment.TickCount & Int32.MaxValue) - d1;
                TVT.AjouteDebug("updateModifsScheduleGroups: duration of SQL: " + delai.ToString() + "ms");
            }
        }
        /// <summary>
        /// Deletes one group, its items and, when dirType is 1, every group below it, using a
        /// connection the caller has already opened. Nothing is opened, closed or caught here, so
        /// any exception travels up to the caller, and deletes already executed stay applied.
        /// </summary>
        public void ScheduleGroupsDelete1CE(ref SqlCeConnection myConnection, int id, int dirType)
        {
            string strCommandText;
            // With dirType 1, rows whose level equals id are treated as children and are deleted
            // first, depth first, before this group's own rows.
            if (dirType == 1)
            {
                List<int> values = new List<int>();
                // Children are the ScheduleGroups rows whose level equals this group's compteur.
                strCommandText = "SELECT * FROM ScheduleGroups WHERE ((ScheduleGroups.level)=" + id + ");";
                SqlCeCommand myCommand = new SqlCeCommand(strCommandText);
                myCommand.Connection = myConnection;
                SqlCeDataReader objResultat = myCommand.ExecuteReader();
                while (objResultat.Read())
                {
                    int compteur = 0;
                    // Only column 0 (compteur) is used; a NULL or zero compteur is skipped, so an
                    // id of 0 is never recursed into.
                    if (!objResultat.IsDBNull(0)) compteur = objResultat.GetInt32(0);
                    if (compteur != 0)
                    {
                        values.Add(compteur);
                    }
                }
                // All child ids are collected and the reader is closed before any recursive delete
                // runs, so no reader is open while the DELETE commands execute on this connection.
                objResultat.Close();
                objResultat.Dispose();
                // Each child is deleted with the parent's dirType, not its own, so all descendants
                // are walked whatever their stored dirType. For example, deleting 5 with children
                // 8 and 9, where 8 has child 12, removes 12, then 8, then 9, and finally 5.
                for (int i = 0; i < values.Count; i++)
                {
                    ScheduleGroupsDelete1CE(ref myConnection, values[i], dirType);
                }
            }
            // suppression des items de groupe
            int master = -id;
            // Items belonging to a group are stored with SEID set to the negated group compteur,
            // so group 7 owns the items whose SEID is −7.
            strCommandText = "DELETE  FROM ScheduleElementItems WHERE ((SEID)=" + master + ");";
            SqlCeCommand myCommand1 = new SqlCeCommand(strCommandText);
            myCommand1.Connection = myConnection;
            myCommand1.ExecuteNonQuery();
            myCommand1.Dispose();
            // suppression du groupe
            strCommandText = "DELETE  FROM ScheduleGroups WHERE (((ScheduleGroups.compteur)=" + id + "));";
            // The group row itself is removed last, after its descendants and its items.
            myCommand1 = new SqlCeCommand(strCommandText);
            myCommand1.Connection = myConnection;
            myCommand1.ExecuteNonQuery();
            myCommand1.Dispose();
        }
        /// <summary>
        /// Opens a write connection and runs the recursive delete on it, so exceptions raised at
        /// any depth of the recursion end up in this catch block and are logged here.
        /// </summary>
        public void ScheduleGroupsDeleteCE(int id, int dirType)
        {
            SqlCeConnection myConnection = null;
            int d1 = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    ScheduleGroupsDelete1CE(ref myConnection, id, dirType);
                }
            }
            catch (Exception E)
            {
                error = E.Message;
                TVT.AjouteDebug("ScheduleGroupsDelete: error=" + error);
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
                int delai = (Environment.TickCount & Int32.MaxValue) - d1;
                TVT.AjouteDebug("ScheduleGroupsDelete: duration of SQL: " + delai.ToString() + "ms");
            }

        }
        /// <summary>
        /// Inserts a group whose level is master, so it becomes a child of the group with that
        /// compteur, and returns an object holding the new compteur. Returns null if the connection
        /// or the insert fails.
        /// </summary>
        public ScheduleGroups ScheduleGroupsAddSubLevelCE(int company_ID, int master, int type, string name)
        {
            ScheduleGroups sg = null;
            SqlCeConnection myConnection = null;
            int d1 = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string strCommandText;
                    // duration is fixed at 0 for every new sub-level group, and the name fills the
                    // ? marker through the parameter added below.
                    strCommandText = "INSERT INTO ScheduleGroups([name],[level],[company_ID],[dirType],[duration]) VALUES (";
                    strCommandText += "?,";
                    strCommandText += "'" + master + "',";
                    strCommandText += "'" + company_ID + "',";
                    strCommandText += "'" + type + "',";
                    strCommandText += "'0');";
                    TVT.AjouteDebug("ScheduleGroupsAddSubLevel:" + master.ToString()+" name:"+name);
                    // The name is logged before null is replaced by an empty string, so a null
                    // name shows as blank in the log and is stored as "".
                    if ((name == null)) name = "";
                    SqlCeCommand myCommand = new SqlCeCommand(strCommandText);
                    myCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 50).Value = name;
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    // The identity is read before the command is disposed and on the same
                    // connection as the insert, so it belongs to the row just added.
                    strCommandText = "Select @@Identity";
                    myCommand.CommandText = strCommandText;
                    sg = new ScheduleGroups();
                    sg.company_ID = company_ID;
                    sg.dirType = type;
                    sg._name = name;
                    sg.level = master;
                    // The new group gets its compteur from @@Identity. It also gets its name by
                    // assigning _name directly, while getScheduleGroupsListCE sets name.
                    sg.compteur = Convert.ToInt32(myCommand.ExecuteScalar());
                    myCommand.Dispose();
                }
            }
            catch (Exception E)
            {
                error = E.Message;
                TVT.AjouteDebug("ScheduleGroupsAddSubLevel: error=" + error);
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
                int delai = (Environment.TickCount & Int32.MaxValue) - d1;
                TVT.AjouteDebug("ScheduleGroupsAddSubLevel: duration of SQL: " + delai.ToString() + "ms");
            }
            return sg;
        }
        /// <summary>
        /// Same insert and result as ScheduleGroupsAddSubLevelCE, with the arguments in a different
        /// order: name, level, type, company_ID. Returns null on failure.
        /// </summary>
        public ScheduleGroups creeScheduleGroupCE(string name, int level, int type, int company_ID)
        {
            ScheduleGroups sg = null;
            SqlCeConnection myConnection = null;
            int d1 = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string strCommandText;
                    strCommandText = "INSERT INTO ScheduleGroups([name],[level],[company_ID],[dirType],[duration]) VALUES (";
                    strCommandText += "?,";
                    strCommandText += "'" + level + "',";
                    strCommandText += "'" + company_ID + "',";
                    strCommandText += "'" + type + "',";
                    strCommandText += "'0');";
                    TVT.AjouteDebug("ScheduleGroupsAddSubLevel:" + level.ToString() + " name:" + name);
                    if ((name == null)) name = "";
                    SqlCeCommand myCommand = new SqlCeCommand(strCommandText);
                    myCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 50).Value = name;
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    strCommandText = "Select @@Identity";
                    myCommand.CommandText = strCommandText;
                    sg = new ScheduleGroups();
                    sg.company_ID = company_ID;
                    sg.dirType = type;
                    sg._name = name;
                    sg.level = level;
                    sg.compteur = Convert.ToInt32(myCommand.ExecuteScalar());
                    myCommand.Dispose();
                }
            }
            catch (Exception E)
            {
                // Here the exception message is only stored in error and is not sent to the debug
                // log.
                error = E.Message;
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
                int delai = (Environment.TickCount & Int32.MaxValue) - d1;
                TVT.AjouteDebug("creeScheduleGroup: duration of SQL: " + delai.ToString() + "ms");
            }
            return sg;
        }
        /// <summary>
        /// Inserts a group built from the level, company_ID and name of sg, with dirType and
        /// duration both 0, and returns the new compteur, or 0 if anything fails. The compteur of
        /// sg itself is not updated.
        /// </summary>
        public int ScheduleGroupsCreateGroupCE(ScheduleGroups sg)
        {
            int new1 = 0;
            // mise à jour de la base de donnée des schedules
            SqlCeConnection myConnection = null;
            int d1 = Environment.TickCount & Int32.MaxValue;
            try
            {
                int company_ID = sg.company_ID;
                int level = sg.level;
                string name = sg.name;
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string strCommandText;
                    strCommandText = "INSERT INTO ScheduleGroups([name],[level],[company_ID],[dirType],[duration]) VALUES (";
                    strCommandText += "?,";
                    strCommandText += "'" + level + "',";
                    strCommandText += "'" + company_ID + "',";
                    // dirType is fixed at 0 here whatever sg.dirType holds, and the dirType of sg
                    // is never read.
                    strCommandText += "'0',";
                    strCommandText += "'0');";
                    TVT.AjouteDebug("ScheduleGroupsAddSubLevel:" + level.ToString() + " name:" + name);
                    if ((name == null)) name = "";
                    SqlCeCommand myCommand = new SqlCeCommand(strCommandText);
                    myCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 50).Value = name;
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    strCommandText = "Select @@Identity";
                    myCommand.CommandText = strCommandText;
                    // The identity is converted to int; 0 stays the result if the insert throws
                    // before this point.
                    new1 = Convert.ToInt32(myCommand.ExecuteScalar());
                    myCommand.Dispose();
                }
            }
            catch (Exception E)
            {
                error = E.Message;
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
                int delai = (Environment.TickCount & Int32.MaxValue) - d1;
                TVT.AjouteDebug("ScheduleGroupsCreateGroup: duration of SQL: " + delai.ToString() + "ms");
            }
            return new1;
        }

        /// <summary>
        /// Returns the items of one group, ordered by order1. A compteur of 0 returns null rather
        /// than an empty list, so callers must handle both null and an empty result.
        /// </summary>
        public List<SEItem> readAllSEItemOfScheduleGroupCE(int compteur)
        {
            if (compteur == 0) return null;
            List<SEItem> leItems = new List<SEItem>();
            SqlCeConnection myConnection = null;
            int d1 = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // Group items are found through a negative SEID: group 12 maps to SEID −12,
                    // matching the convention used when deleting.
                    int master = -compteur;
                    string strCommandText;
                    strCommandText = "SELECT ScheduleElementItems.* FROM ScheduleElementItems WHERE (((ScheduleElementItems.SEID)=" + master + ")) ORDER BY ScheduleElementItems.order1;";
                    SqlCeCommand myCommand = new SqlCeCommand(strCommandText);
                    myCommand.Connection = myConnection;
                    SqlCeDataReader objResultat = myCommand.ExecuteReader();
                    while (objResultat.Read())
                    {
                        // Each row is turned into an SEItem by readSEItemCE, called while the
                        // reader is positioned on that row.
                        SEItem lesItems = readSEItemCE(objResultat);
                        leItems.Add(lesItems);
                    }
                    objResultat.Close();
                    objResultat.Dispose();
                }
            }
            catch (Exception E)
            {
                error = E.Message;
                TVT.AjouteDebug("readAllSEItemOfScheduleGroup: error=" + error);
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
                int delai = (Environment.TickCount & Int32.MaxValue) - d1;
                TVT.AjouteDebug("readAllSEItemOfScheduleGroup: duration of SQL: " + delai.ToString() + "ms");
            }
            // After an exception the list holds the items read before the failure.
            return leItems;
        }
        /// <summary>
        /// Returns true if at least one ScheduleElementItems row references the given MediaItemID.
        /// A compteur of 0 returns false without opening a connection.
        /// </summary>
        public bool testeSiMediaItemUtiliseCE(int compteur)
        {
            if (compteur == 0) return false;
            List<SEItem> leItems = new List<SEItem>();
            SqlCeConnection myConnection = null;
            int d1 = Environment.TickCount & Int32.MaxValue;
            bool trouve = false;
            try
            {
                myConnection = new SqlCeConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    int master = compteur;
                    string strCommandText;
                    // Unlike the group lookup, the id is used as given, without negation, and is
                    // matched against MediaItemID.
                    strCommandText = "SELECT ScheduleElementItems.* FROM ScheduleElementItems WHERE ((ScheduleElementItems.MediaItemID)=" + master + ");";
                    SqlCeCommand myCommand = new SqlCeCommand(strCommandText);
                    myCommand.Connection = myConnection;
                    SqlCeDataReader objResultat = myCommand.ExecuteReader();
                    // Only the first Read matters: one row is enough to answer true, and the
                    // remaining rows are never read.
                    if (objResultat.Read()) trouve = true;
                    objResultat.Close();
                    objResultat.Dispose();
                }
            }
            catch (Exception E)
            {
                error = E.Message;
                TVT.AjouteDebug("readAllSEItemOfScheduleGroup: error=" + error);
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
                int delai = (Environment.TickCount & Int32.MaxValue) - d1;
                TVT.AjouteDebug("readAllSEItemOfScheduleGroup: duration of SQL: " + delai.ToString() + "ms");
            }
            return trouve;
        }
        /// <summary>
        /// A null sg returns at once without opening a connection; otherwise a write connection is
        /// opened and then closed in the finally block.
        /// </summary>
        public void saveScheduleGroupCE(ScheduleGroups sg)
        {
            if (sg == null) return;
            SqlCeConnection myConnection = null;
            int d1 = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                }
            }
            catch (Exception E)
            {
                error = E.Message;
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
                int delai = (Environment.TickCount & Int32.MaxValue) - d1;
                TVT.AjouteDebug("saveScheduleGroup: duration of SQL: " + delai.ToString() + "ms");
            }
        }

        
        /// <summary>
        /// Reads the Companies table in name order and maps each row to a CompaniesLevels object.
        /// An exception leaves the list holding whatever was read, and the message is logged as it
        /// is.
        /// </summary>
        public List<CompaniesLevels> getCompaniesLevelsListCE(int company_ID)
        {
            List<CompaniesLevels> mgs = new List<CompaniesLevels>();
            SqlCeConnection myConnection = null;
            int d1 = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string strCommandText;
                    // The SQL text contains no WHERE clause, so every Companies row is returned.
                    strCommandText = "SELECT * FROM Companies ORDER BY Companies.Name;";
                    SqlCeCommand myCommand = new SqlCeCommand(strCommandText);
                    myCommand.Connection = myConnection;
                    SqlCeDataReader objResultat = myCommand.ExecuteReader();
                    while (objResultat.Read())
                    {
                        CompaniesLevels mg = new CompaniesLevels();
                        // Columns are read by position: 0 compteur, 1 name, 2 password, 3 level, 4
                        // passwordforRegister; NULL columns leave the field at its default.
                        if (!objResultat.IsDBNull(0)) mg.compteur = objResultat.GetInt32(0);
                        if (!objResultat.IsDBNull(1)) mg.name = objResultat.GetString(1);
                        if (!objResultat.IsDBNull(2)) mg.password = objResultat.GetString(2);
                        if (!objResultat.IsDBNull(3)) mg.level = objResultat.GetInt32(3);
                        if (!objResultat.IsDBNull(4)) mg.passwordforRegister = objResultat.GetString(4);
                        mgs.Add(mg);
                    }
                    objResultat.Close();
                    objResultat.Dispose();
                }
            }
            catch (Exception E)
            {
                error = E.Message;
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
                int delai = (Environment.TickCount & Int32.MaxValue) - d1;
                TVT.AjouteDebug("getCompaniesLevelsList: duration of SQL: " + delai.ToString() + "ms");
            }
            return mgs;
        }
        // matriculation
        public void matruCE(int id,string name)
        {
            // Stores name in the [key] column and sets [key1] to '0' for the Companies row whose
            // companyID equals id. Errors are stored in error and logged, and no duration trace is
            // written.
            SqlCeConnection myConnection = null;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string strCommandText;
                    // [key] and [key1] are bracketed in the SQL text, and the single ? marker
                    // takes the parameter added below.
                    strCommandText = "UPDATE Companies SET Companies.[key]=?,Companies.[key1]='0'";
                    strCommandText += " WHERE ((Companies.companyID)=" + id + ");";
                    SqlCeCommand myCommand = new SqlCeCommand(strCommandText);
                    // A null or empty name stores an empty string with parameter size 50.
                    // Otherwise the size is (length + 1) × 2, so "ABC" gets a size of 8.
                    if ((name == null) || (name == ""))
                    {
                        myCommand.Parameters.Add("@key", System.Data.SqlDbType.NVarChar, 50).Value = "";
                    }
                    else
                    {
                        int ln = name.Length;
                        ln = ln + 1;
                        myCommand.Parameters.Add("@key", System.Data.SqlDbType.NVarChar, ln*2).Value = name;
                    }
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception E)
            {
                error = E.Message;
                TVT.AjouteDebug("matruCE: error = " + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }
    }
}
