/*
 * Reads and writes companies, users and schedule-group items in a SQL Server database through
 * ADO.NET. Each public method opens its own SqlConnection, runs parameterized commands and closes
 * and disposes the connection in its finally block. Queries use myConnectionStringRead and changes
 * use myConnectionString. Errors raised inside the try blocks are caught and their message is
 * stored in the shared error field, sometimes also logged through AjouteDebugSQL, so callers see
 * an empty or partial list, null or false rather than an exception. Company deletion works over
 * one shared connection: CompaniesLevelsDeleteSQL and CompaniesLevelsClearSQL open it and pass it
 * by ref to CompaniesLevelsDelete1SQL, which handles child companies depth-first and then clears
 * the company's own data according to a mode number. User rows are turned into TVTUser objects by
 * getTVTUserSQLOne, which reads SELECT * columns by position.
 */
using System;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Data;

namespace QuaviZo.sources
{
    // --------------------------------------------------------------------

    public partial class TVToolsLocalDatabase
    {
        // --------------------------------------------------------------------
        public List<SEItem> readAllSEItemOfScheduleGroupSQL(int compteur)
        {
            // Zero is treated as "no group" and yields null, while a failed or empty query yields
            // an empty list, so callers have to handle both null and empty.
            if (compteur == 0) return null;
            //
            List<SEItem> alr = new List<SEItem>();
            //
            SqlConnection myConnection = null;
            try
            {
                // Uses the read connection string, as do the other query-only methods here.
                myConnection = new SqlConnection(this.myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    //
                    String mySql = "SELECT ScheduleElementItems.* FROM ScheduleElementItems WHERE (((ScheduleElementItems.SEID)=@ID)) ORDER BY ScheduleElementItems.order1;";
                    SqlCommand myCommand = new SqlCommand(mySql);
                    myCommand.Connection = myConnection;
                    // items of group N have SEID = -N
                    myCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = -compteur;
                    //
                    SqlDataReader myReader = myCommand.ExecuteReader();
                    // Rows arrive sorted by order1, and each one is mapped by readSEItemSQL while
                    // the reader is positioned on it, so the list keeps that ordering.
                    while (myReader.Read())
                    {
                        SEItem item = readSEItemSQL(myReader);
                        alr.Add(item);
                    }
                    myReader.Close();
                    myReader.Dispose();
                    myCommand.Dispose();
                }
            }
            catch (Exception ee)
            {
                // The list is still returned after a failure and then holds only the items read
                // before the exception.
                this.error = ee.Message;
                AjouteDebugSQL("readAllSEItemOfScheduleGroup: error=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    // Close is only called on an open connection; Dispose runs in every case, so
                    // nothing is left open after an early exception.
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return alr;
        }


        // --------------------------------------------------------------------
        public Boolean testeSiMediaItemUtiliseSQL(int compteur)
        {
            // Zero returns false without touching the database. Otherwise the method answers
            // whether any ScheduleElementItems row references this media item.
            if (compteur == 0) return false;
            //
            SqlConnection myConnection = null;
            Boolean val = false;
            try
            {
                myConnection = new SqlConnection(this.myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    //
                    String mySql = "SELECT ScheduleElementItems.* FROM ScheduleElementItems WHERE ((ScheduleElementItems.MediaItemID)=@ID);";
                    SqlCommand myCommand = new SqlCommand(mySql);
                    myCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = compteur;
                    myCommand.Connection = myConnection;
                    //
                    SqlDataReader myReader = myCommand.ExecuteReader();
                    // Only the first row is needed: one match is enough to report the media item
                    // as in use.
                    if (myReader.Read()) val = true;
                    myReader.Close();
                    myReader.Dispose();
                    myCommand.Dispose();
                }
            }
            catch (Exception ee)
            {
                // A failed query also leaves val false, so the caller cannot tell "not used" apart
                // from "could not check" except through error.
                this.error = ee.Message;
                AjouteDebugSQL("readAllSEItemOfScheduleGroup: error=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return val;
        }

        // ----------------------------------------------------
        public void saveScheduleGroupSQL(ScheduleGroups sg)
        {
            // A null group returns at once without opening a connection.
            if (sg == null) return;
            //
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(this.myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                }
            }
            catch (Exception ee)
            {
                // A failure to open the connection only leaves its message in error.
                this.error = ee.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }


        // --------------------------------------------------------------------
        public List<CompaniesLevels> getCompaniesLevelsListSQL(int company_ID)
        {
            // The list starts empty and is returned even on failure, holding whatever rows were
            // read before the exception.
            List<CompaniesLevels> clr = new List<CompaniesLevels>();
            //
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(this.myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    //
                    String mySql = "SELECT * FROM Companies;";
                    SqlCommand myCommand = new SqlCommand(mySql);
                    myCommand.Connection = myConnection;
                    //
                    SqlDataReader myReader = myCommand.ExecuteReader();
                    while (myReader.Read())
                    {
                        CompaniesLevels cl = new CompaniesLevels();
                        // Columns are taken by position: 0 id, 1 name, 2 password, 3 level, 4
                        // passwordforRegister. Reordering the table's columns would silently fill
                        // the wrong fields. NULL columns keep the new object's default.
                        if (!myReader.IsDBNull(0)) cl.compteur = myReader.GetInt32(0);
                        if (!myReader.IsDBNull(1)) cl.name = myReader.GetString(1);
                        if (!myReader.IsDBNull(2)) cl.password = myReader.GetString(2);
                        if (!myReader.IsDBNull(3)) cl.level = myReader.GetInt32(3);
                        if (!myReader.IsDBNull(4)) cl.passwordforRegister = myReader.GetString(4);
                        clr.Add(cl);
                    }
                    myReader.Close();
                    myReader.Dispose();
                    myCommand.Dispose();
                }
            }
            catch (Exception ee)
            {
                this.error = ee.Message;
                // The raw message is logged without a method prefix, unlike the other read
                // methods.
                AjouteDebugSQL(this.error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return clr;
        }

        // ---------------------------------------------------
        public void matruSQL(int id, String name)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(this.myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    //
                    String mySql = "UPDATE Companies SET Companies.[key]=@key,Companies.[key1]='0' WHERE ((Companies.companyID)=@companyID);";
                    SqlCommand myCommand = new SqlCommand(mySql);
                    myCommand.Parameters.Add("@companyID", System.Data.SqlDbType.Int).Value = id;
                    // A size of -1 declares the parameter as nvarchar(max), and a null name is
                    // stored as an empty string rather than NULL.
                    myCommand.Parameters.Add("@key", System.Data.SqlDbType.NVarChar, -1).Value = (name == null) ? "" : name;
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception ee)
            {
                this.error = ee.Message;
                // Failures are both kept in error and written to the debug log.
                AjouteDebugSQL("matruCE: error = " + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }
        // ---------------------------------------------------
        public void CompaniesRenameSQL(CompaniesLevels cl)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(this.myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    //
                    //
                    String mySql = "UPDATE Companies SET Companies.[Name]=@Name,Companies.[password]=@password WHERE ((Companies.companyID)=@compteur);";
                    //
                    AjouteDebugSQL("CompaniesLevelsRename:" + mySql);
                    // Name and password are updated together for the row whose companyID equals
                    // cl.compteur.
                    SqlCommand myCommand = new SqlCommand(mySql);
                    // Both text parameters are declared with size 50, and null values become empty
                    // strings.
                    myCommand.Parameters.Add("@Name", System.Data.SqlDbType.NVarChar, 50).Value = (cl.name == null) ? "" : cl.name;
                    myCommand.Parameters.Add("@password", System.Data.SqlDbType.NVarChar, 50).Value = (cl.password == null) ? "" : cl.password;
                    // If cl itself is null, the first member access throws inside the try, so the
                    // only effect is a message in error.
                    myCommand.Parameters.Add("@compteur", System.Data.SqlDbType.Int).Value = cl.compteur;
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception ee)
            {
                // Unlike the read methods, this failure is stored in error but not passed to
                // AjouteDebugSQL.
                this.error = ee.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        // ---------------------------------------------------
        public void CompaniesLevelsRenameSQL(int id, String name)
        {
            SqlConnection myConnection = null;
            try
            {
                // Only the Name column changes here; password and every other company column keep
                // their values.
                myConnection = new SqlConnection(this.myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    //
                    //
                    String mySql = "UPDATE Companies SET Companies.[Name]=@Name WHERE ((Companies.companyID)=@companyID);";
                    //
                    AjouteDebugSQL("CompaniesLevelsRename:" + mySql);
                    SqlCommand myCommand = new SqlCommand(mySql);
                    // Null names are written as empty strings, with the parameter declared at size
                    // 50.
                    myCommand.Parameters.Add("@Name", System.Data.SqlDbType.NVarChar, 50).Value = (name == null) ? "" : name;
                    myCommand.Parameters.Add("@companyID", System.Data.SqlDbType.Int).Value = id;
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception ee)
            {
                this.error = ee.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        // ---------------------------------------------------
        public void CompaniesLevelsDelete1SQL(ref SqlConnection myConnection, int id, int mode)
        {
            // Works on a connection the caller has already opened. It neither opens, closes nor
            // catches, so any exception goes straight back to the caller. No transaction is used,
            // so statements that ran before a failure stay applied. The mode sets how far the
            // clearing goes: every mode removes schedule levels, schedule groups and their items;
            // mode below 2 also removes media items and orphaned dependent rows; mode below 1 also
            // removes users, options and the company row itself. For example, mode 1 runs the
            // first two stages but keeps the company.
            String mySql;
            SqlCommand myCommand;
            //
            // on boucle sur le sous niveau
            //
            List<int> alr = new List<int>();
            //
            {
                // Child companies are the rows whose master_companyID points at this id;
                // sub-levels are added that way by CompaniesLevelsAddSubLevelSQL.
                mySql = "SELECT * FROM Companies WHERE ((Companies.master_companyID)=@id);";
                myCommand = new SqlCommand(mySql);
                myCommand.Connection = myConnection;
                myCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                //
                SqlDataReader myReader = myCommand.ExecuteReader();
                while (myReader.Read())
                {
                    int id1 = 0;
                    // Column 0 is taken as the child's id. NULL or zero values are skipped, so a
                    // zero id is never recursed into.
                    if (!myReader.IsDBNull(0)) id1 = myReader.GetInt32(0);
                    if (id1 != 0)
                        alr.Add(id1);
                }
                // The reader is closed before recursing because each recursive call opens its own
                // reader on the same connection, and a connection without MARS allows only one
                // open reader.
                myReader.Close();
                myReader.Dispose();
                myCommand.Dispose();


                // Recursion passes the same mode down and is depth-first. With company 1 whose
                // child is 2, whose child is 3, the data of 3 is handled before that of 2, and the
                // data of 2 before that of 1.
                for (int i = 0; i < alr.Count; i++)
                    CompaniesLevelsDelete1SQL(ref myConnection, alr[i], mode);
            }
            //
            // si mode = 0 on efface de partout
            //
            {
                // This block runs for every mode. Each schedule level of the company is handed to
                // ScheduleLevelsDelete1SQL on the same connection after the ids have been
                // collected and the reader closed.
                alr = new List<int>();
                mySql = "SELECT * FROM ScheduleLevels WHERE ((ScheduleLevels.company_ID)=@id);";
                myCommand = new SqlCommand(mySql);
                myCommand.Connection = myConnection;
                myCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                //
                SqlDataReader myReader = myCommand.ExecuteReader();
                while (myReader.Read())
                {
                    int id2 = 0;
                    if (!myReader.IsDBNull(0)) id2 = myReader.GetInt32(0);
                    if (id2 != 0)
                        alr.Add(id2);
                }
                myReader.Close();
                myReader.Dispose();
                myCommand.Dispose();


                for (int i = 0; i < alr.Count; i++)
                    ScheduleLevelsDelete1SQL(ref myConnection, alr[i]);
            }
            //

            // on efface les scheduleGroups
            {
                // Group ids are gathered first so the reader is closed before the delete commands
                // run on the same connection.
                alr = new List<int>();
                mySql = "SELECT * FROM ScheduleGroups WHERE ((ScheduleGroups.company_ID)=@id);";
                myCommand = new SqlCommand(mySql);
                myCommand.Connection = myConnection;
                myCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                //
                SqlDataReader myReader = myCommand.ExecuteReader();
                while (myReader.Read())
                {
                    int id3 = 0;
                    if (!myReader.IsDBNull(0)) id3 = myReader.GetInt32(0);
                    if (id3 != 0)
                        alr.Add(id3);
                }
                myReader.Close();
                myReader.Dispose();
                myCommand.Dispose();

                for (int i = 0; i < alr.Count; i++)
                {
                    // The group id is negated to reach its items, for example group 12 removes the
                    // rows with SEID -12.
                    int SEID = -alr[i];
                    mySql = "DELETE FROM ScheduleElementItems WHERE ((SEID)=@SEID);";
                    myCommand = new SqlCommand(mySql);
                    myCommand.Connection = myConnection;
                    myCommand.Parameters.Add("@SEID", System.Data.SqlDbType.Int).Value = SEID;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                }
            }
            {
                // efface les scheduleGroups
                mySql = "DELETE FROM ScheduleGroups WHERE (((company_ID)=@id));";
                // The groups themselves go only after their items, in one statement covering all
                // groups of this company.
                myCommand = new SqlCommand(mySql);
                myCommand.Connection = myConnection;
                myCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();

            }
            //
            if (mode < 2)
            {
                // supprime les mediasitems
                mySql = "DELETE FROM MediaItems WHERE (((MediaItems.company_ID)=@id));";
                // Runs for mode 0 and 1. The company's media items are deleted first so that the
                // following cleanups treat their dependent rows as orphans.
                myCommand = new SqlCommand(mySql);
                myCommand.Connection = myConnection;
                myCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();

                // supprime les thesaurus
                mySql = "DELETE FROM RensDate WHERE numID NOT IN (SELECT compteur FROM MediaItems);";
                myCommand = new SqlCommand(mySql);
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
                //
                mySql = "DELETE FROM RensNum WHERE numID NOT IN (SELECT compteur FROM MediaItems);";
                myCommand = new SqlCommand(mySql);
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
                //
                mySql = "DELETE FROM RensString WHERE numID NOT IN (SELECT compteur FROM MediaItems);";
                myCommand = new SqlCommand(mySql);
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
                //
                mySql = "DELETE FROM RensMemo WHERE numID NOT IN (SELECT compteur FROM MediaItems);";
                myCommand = new SqlCommand(mySql);
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();

                // supprime les keywords
                mySql = "DELETE FROM masterDBKeywords WHERE databaseID NOT IN (SELECT compteur FROM MediaItems);";
                myCommand = new SqlCommand(mySql);
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();

                // MediasDatabases rows are matched on dataBaseId in the same way.
                mySql = "DELETE FROM MediasDatabases WHERE dataBaseId NOT IN (SELECT compteur FROM MediaItems);";
                myCommand = new SqlCommand(mySql);
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
            }
            //
            // début des effacements
            if (mode < 1)
            {
                //
                mySql = "DELETE FROM users WHERE (((users.company_ID)=@id));";
                // Only mode 0 or lower reaches here. Users and options are removed before the
                // Companies row, which is deleted last.
                myCommand = new SqlCommand(mySql);
                myCommand.Connection = myConnection;
                myCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
                //
                mySql = "DELETE FROM mainOptions WHERE (((mainOptions.company_ID)=@id));";
                myCommand = new SqlCommand(mySql);
                myCommand.Connection = myConnection;
                myCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
                //
                mySql = "DELETE FROM Companies WHERE (((Companies.companyID)=@id));";
                myCommand = new SqlCommand(mySql);
                myCommand.Connection = myConnection;
                myCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
                //
            }
        }


        // ---------------------------------------------------
        public Boolean CompaniesLevelsDeleteSQL(int id)
        {
            SqlConnection myConnection = null;
            // Counts every row of Companies, sub-levels included, before allowing a deletion.
            int cnt = 0;
            try
            {
                myConnection = new SqlConnection(this.myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    //
                    //
                    String mySql = "SELECT * FROM Companies;";
                    //
                    SqlCommand myCommand = new SqlCommand(mySql);
                    myCommand.Connection = myConnection;
                    // CloseConnection makes the reader's Close also close the connection, so the
                    // finally block finds it closed and only disposes it.
                    SqlDataReader myReader = myCommand.ExecuteReader(CommandBehavior.CloseConnection);
                    while (myReader.Read())
                    {
                        cnt = cnt + 1;
                    }
                    myReader.Close();
                    myReader.Dispose();
                    myCommand.Dispose();

                }
            }
            catch (Exception ee)
            {
                // If the count fails, cnt stays at 0 or at the rows counted so far, which usually
                // makes the method return false below.
                this.error = ee.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            // With fewer than two companies nothing is deleted, so the last remaining company
            // cannot be removed. With exactly two rows, cnt is 2 and deletion goes ahead.
            if (cnt < 2) return false;

            //
            //
            try
            {
                // A second, fresh connection is assigned to the same variable once the first one
                // has been disposed.
                myConnection = new SqlConnection(this.myConnectionString);
                if (myConnection != null)
                {
                    // Mode 0 is passed, so the company, its whole sub-tree, and their users,
                    // options, media and schedules are all removed. An id that is not in Companies
                    // still returns true, since each statement simply matches no rows.
                    myConnection.Open();
                    //


                    CompaniesLevelsDelete1SQL(ref myConnection, id, 0);

                }
            }
            catch (Exception ee)
            {
                // Any exception thrown during the recursive delete returns false. Statements that
                // had already run are not rolled back.
                this.error = ee.Message;
                return false;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return true;
        }


        // ---------------------------------------------------
        public void CompaniesLevelsClearSQL(int id, int mode)
        {
            // Unlike CompaniesLevelsDeleteSQL, there is no company-count check here, and the
            // caller's mode is passed through unchanged, so mode 0 deletes the company row as
            // well.
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(this.myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    //
                    //
                    CompaniesLevelsDelete1SQL(ref myConnection, id, mode);

                }
            }
            catch (Exception ee)
            {
                // A failure only sets error; the caller gets no return value to test.
                this.error = ee.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }


        // ---------------------------------------------------
        public void CompaniesLevelsAddSubLevelSQL(int master, String name)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(this.myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    //
                    //
                    String mySql = "INSERT INTO Companies([Name],[master_companyID]) VALUES (@Name,@master);";
                    //
                    AjouteDebugSQL("CompaniesLevelsAddSubLevel:" + master.ToString() + " name:" + name);
                    if (name == null) name = "";
                    SqlCommand myCommand = new SqlCommand(mySql);
                    // The size -1 declares the parameter as nvarchar(max).
                    myCommand.Parameters.Add("@Name", System.Data.SqlDbType.NVarChar, -1).Value = (name == null) ? "" : name;
                    myCommand.Parameters.Add("@master", System.Data.SqlDbType.Int).Value = master;
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception ee)
            {
                this.error = ee.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        // -------------------------------------------------------
        public void CompaniesAddNewCompanySQL(String name, String password)
        {
            // The connection is created outside the try, so an exception from this constructor
            // reaches the caller instead of being stored in error.
            SqlConnection myConnection = new SqlConnection(this.myConnectionString);
            try
            {
                if (myConnection != null)
                {
                    myConnection.Open();
                    //
                    //
                    String mySql = "INSERT INTO Companies([Name],[password]) VALUES (";
                    mySql += "@Name,";
                    mySql += "@password);";
                    if (name == null) name = "";
                    if (password == null) password = "";
                    //
                    SqlCommand myCommand = new SqlCommand(mySql);
                    // No size is given, so the parameter size is taken from the value itself.
                    myCommand.Parameters.Add("@Name", System.Data.SqlDbType.NVarChar).Value = (name == null) ? "" : name;
                    myCommand.Parameters.Add("@password", System.Data.SqlDbType.NVarChar).Value = (password == null) ? "" : password;
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }

            catch (Exception ee)
            {
                this.error = ee.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }


        // -------------------------------------------------------
        public TVTUser getTVTUserSQLOne(SqlDataReader myReader, Boolean import)
        {
            // Maps the row the reader is currently on. The caller must already have had Read
            // return true. Columns are read by position 0 to 44 of SELECT * FROM users, so the
            // table's column order has to match. NULL columns leave the TVTUser defaults in place.
            // At the end, rightString is handed to user.R.chargeRights.
            TVTUser user = new TVTUser();

            if (!myReader.IsDBNull(0)) user.Compteur = myReader.GetInt32(0);
            if (!myReader.IsDBNull(1)) user.Name = myReader.GetString(1);
            if (import)
            {
                // The import flag selects which column fills Password: true reads column 2 and
                // skips column 24, false reads column 24 instead. For example, an import read with
                // column 2 set to "a" and column 24 set to "b" gives Password "a".
                if (!myReader.IsDBNull(2)) user.Password = myReader.GetString(2);
            }
            if (!myReader.IsDBNull(3)) user.Groupe = myReader.GetInt32(3);
            if (!myReader.IsDBNull(4)) user.email = myReader.GetString(4);
            if (!myReader.IsDBNull(5)) user.info = myReader.GetString(5);
            if (!myReader.IsDBNull(6)) user.company_ID = myReader.GetInt32(6);
            if (!myReader.IsDBNull(7)) user.startingLevel = myReader.GetInt32(7);
            if (!myReader.IsDBNull(8)) user.rightString = myReader.GetString(8);
            if (!myReader.IsDBNull(9)) user.startingLevelDesigns = myReader.GetInt32(9);
            if (!myReader.IsDBNull(10)) user.startingLevelVideos = myReader.GetInt32(10);
            if (!myReader.IsDBNull(11)) user.startingLevelGroups = myReader.GetInt32(11);
            if (!myReader.IsDBNull(12)) user.startingLevelTemplates = myReader.GetInt32(12);
            if (!myReader.IsDBNull(13)) user.flag = myReader.GetInt32(13);
            if (!myReader.IsDBNull(14)) user.startingLevelTemplates1 = myReader.GetString(14);
            if (!myReader.IsDBNull(15)) user.Admin = myReader.GetInt32(15);
            if (!myReader.IsDBNull(16)) user.referencedUser = myReader.GetInt32(16);
            if (!myReader.IsDBNull(17)) user.startingLevelDatabase = myReader.GetInt32(17);
            if (!myReader.IsDBNull(18)) user.startingLevelTemplates1b = myReader.GetInt32(18);
            if (!myReader.IsDBNull(19)) user.dashboardNum = myReader.GetInt32(19);
            if (!myReader.IsDBNull(20)) user.startingLevelDashboard = myReader.GetInt32(20);
            if (!myReader.IsDBNull(21)) user.startingLevelMessage = myReader.GetInt32(21);
            if (!myReader.IsDBNull(22)) user.param1 = myReader.GetString(22);
            if (!myReader.IsDBNull(23)) user.param2 = myReader.GetString(23);
            if (!import)
            {
                if (!myReader.IsDBNull(24)) user.Password = myReader.GetString(24);
            }
            if (!myReader.IsDBNull(25)) user.param4 = myReader.GetString(25);
            if (!myReader.IsDBNull(26)) user.param5 = myReader.GetString(26);

            if (!myReader.IsDBNull(27)) user.headLevelDesigns = myReader.GetInt32(27);
            if (!myReader.IsDBNull(28)) user.headLevelVideos = myReader.GetInt32(28);
            if (!myReader.IsDBNull(29)) user.headLevelTemplates = myReader.GetInt32(29);
            if (!myReader.IsDBNull(30)) user.headLevelDatabase = myReader.GetInt32(30);
            if (!myReader.IsDBNull(31)) user.headLevelTemplates1b = myReader.GetInt32(31);
            if (!myReader.IsDBNull(32)) user.headLevel = myReader.GetInt32(32);
            if (!myReader.IsDBNull(33)) user.bookingConfigurationNum = myReader.GetInt32(33);

            if (!myReader.IsDBNull(34)) user.startingLevelCommands = myReader.GetInt32(34);
            if (!myReader.IsDBNull(35)) user.startingLevelMD = myReader.GetInt32(35);

            if (!myReader.IsDBNull(36)) user.param6 = myReader.GetString(36);
            if (!myReader.IsDBNull(37)) user.param7 = myReader.GetString(37);
            if (!myReader.IsDBNull(38)) user.param8 = myReader.GetString(38);
            if (!myReader.IsDBNull(39)) user.userType = myReader.GetInt32(39);

            if (!myReader.IsDBNull(40)) user.var1 = myReader.GetInt32(40);
            if (!myReader.IsDBNull(41)) user.var2 = myReader.GetInt32(41);
            //
            if (!myReader.IsDBNull(42))
                user.nameForSearch = myReader.GetString(42);
            //
            String s = "";
            // A non-empty column 43 replaces the Name read from column 1. Column 1 "x" with column
            // 43 "y" ends as Name "y", while NULL or an empty column 43 keeps "x".
            if (!myReader.IsDBNull(43))
                s = myReader.GetString(43);
            if (s != "" && s != null)
                user.Name = s;
            //
            if (!myReader.IsDBNull(44))
                user.AIApiKey = myReader.GetString(44);
            //
            user.R.chargeRights(user.rightString);
            //
            return user;
        }

        // -------------------------------------------------------
        public List<TVTUser> getTVTUserListSQL(int company_ID, Boolean import, int id = 0, int type = 0, String nameForSearch = "")
        {
            // The type picks the filter. Type 0, and any other value besides 1 and 2, lists all
            // users of the company. Type 1 also requires Admin to equal id. Type 2 runs a
            // full-text CONTAINS over Name, email and NameForSearch, which needs a full-text index
            // on users. Results are ordered by name in every case.
            List<TVTUser> utr = new List<TVTUser>();
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(this.myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    //
                    String mySql = "SELECT * FROM users WHERE ((users.company_ID)=@company_ID) ORDER BY users.name;";
                    //
                    switch (type)
                    {
                        case 1: mySql = "SELECT * FROM users WHERE (((users.company_ID)=@company_ID) AND ((users.Admin)=@id)) ORDER BY users.name;"; break;
                        case 2: mySql = "SELECT * FROM users WHERE (((users.company_ID)=@company_ID) AND Contains((Name, email, NameForSearch), @searchTerm)) ORDER BY users.name;"; break;
                    }

                    SqlCommand myCommand = new SqlCommand(mySql);
                    myCommand.Connection = myConnection;
                    myCommand.Parameters.Add("@company_ID", System.Data.SqlDbType.Int).Value = company_ID;

                    // Only the parameters that the chosen SQL text refers to are added.
                    if (type == 1)
                    {
                        myCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                    }
                    else if (type == 2)
                    {
                        // The term is wrapped in double quotes with a trailing asterisk, which
                        // makes it a prefix search: "smi" becomes "smi*" in quotes and matches
                        // words starting with smi in any of the three columns.
                        myCommand.Parameters.Add("@searchTerm", System.Data.SqlDbType.NVarChar, 4000).Value = "\"" + nameForSearch + "*\"";
                    }
                    //
                    SqlDataReader myReader = myCommand.ExecuteReader();
                    while (myReader.Read())
                    {
                        // Each row is mapped with the caller's import flag, so the password comes
                        // from column 2 or column 24 accordingly.
                        TVTUser user = getTVTUserSQLOne(myReader, import);
                        //
                        utr.Add(user);
                    }
                    myReader.Close();
                    myReader.Dispose();
                    myCommand.Dispose();
                }
            }
            catch (Exception ee)
            {
                this.error = ee.Message;
                // The log keeps the filter arguments next to the message, and the list returned
                // holds any users read before the failure.
                AjouteDebugSQL("getTVTUserListSQL: id=" + id + " type=" + type + " nameForSearch=" + nameForSearch + " error = " + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return utr;
        }

        // -------------------------------------------------------
        public TVTUser getTVTUserFromNameSQL(String email)
        {
            //
            SqlConnection myConnection = null;
            TVTUser user = null;
            try
            {
                myConnection = new SqlConnection(this.myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    //
                    String mySql = "SELECT * FROM users WHERE (users.Name=@email);";
                    SqlCommand myCommand = new SqlCommand(mySql);
                    myCommand.Connection = myConnection;
                    // The parameter is declared at size 50, and null is searched as an empty
                    // string.
                    myCommand.Parameters.Add("@email", System.Data.SqlDbType.NVarChar, 50).Value = (email == null) ? "" : email;
                    //
                    SqlDataReader myReader = myCommand.ExecuteReader();
                    // Only the first matching row is used. There is no ORDER BY, so with several
                    // matches the server decides which one is returned.
                    if (myReader.Read())
                    {
                        // Single lookups always map with import false, so Password comes from
                        // column 24.
                        user = getTVTUserSQLOne(myReader, false);
                    }
                    myReader.Close();
                    myReader.Dispose();
                    myCommand.Dispose();
                }
            }
            catch (Exception ee)
            {
                this.error = ee.Message;
                AjouteDebugSQL(error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            // null means no match or a failed query; error shows which.
            return user;
        }

        // -------------------------------------------------------
        public TVTUser getTVTUserSQL(String email, int mode = 0, int admin = 0)
        {
            //
            SqlConnection myConnection = null;
            TVTUser user = null;
            try
            {
                myConnection = new SqlConnection(this.myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    //
                    //
                    String mySql = "";
                    // Mode 0 matches email among users whose userType is 0 or NULL. Mode 1 matches
                    // Name and also accepts userType 15. Mode 2 matches email together with the
                    // Admin flag. Mode 3 matches email with userType 1. Any other mode leaves the
                    // SQL empty; ExecuteReader then throws, which is caught, so the result is null
                    // with error set.
                    switch (mode)
                    {
                        case 0: mySql = "SELECT * FROM users WHERE users.email=@email AND (users.userType=0 OR users.userType IS NULL);"; break;
                        case 1: mySql = "SELECT * FROM users WHERE users.Name=@email AND (users.userType=0 OR users.userType IS NULL OR users.userType=15);"; break;
                        case 2: mySql = "SELECT * FROM users WHERE (users.email=@email AND users.Admin=@admin);"; break;
                        case 3: mySql = "SELECT * FROM users WHERE users.email=@email AND users.userType=1;"; break;
                    }
                    SqlCommand myCommand = new SqlCommand(mySql);
                    myCommand.Connection = myConnection;
                    myCommand.Parameters.Add("@email", System.Data.SqlDbType.NVarChar, 50).Value = (email == null) ? "" : email;
                    // The admin value is bound as a bit only in mode 2, the only query that refers
                    // to @admin.
                    if (mode == 2) myCommand.Parameters.Add("@admin", System.Data.SqlDbType.Bit).Value = admin;
                    //
                    SqlDataReader myReader = myCommand.ExecuteReader();
                    // The first row wins, and its order is not fixed because the query has no
                    // ORDER BY.
                    if (myReader.Read())
                    {
                        user = getTVTUserSQLOne(myReader, false);
                    }
                    myReader.Close();
                    myReader.Dispose();
                    myCommand.Dispose();
                }
            }
            catch (Exception ee)
            {
                this.error = ee.Message;
                AjouteDebugSQL(error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return user;
        }

        // -------------------------------------------------------
        public TVTUser getTVTUserFromIdSQL(int id)
        {
            //
            SqlConnection myConnection = null;
            TVTUser user = null;
            try
            {
                myConnection = new SqlConnection(this.myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    //
                    String mySql = "SELECT * FROM users WHERE (users.Compteur=@id);";
                    SqlCommand myCommand = new SqlCommand(mySql);
                    myCommand.Connection = myConnection;
                    myCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                    //
                    SqlDataReader myReader = myCommand.ExecuteReader();
                    if (myReader.Read())
                    {
                        // A missing id or a failed query leaves user null. Otherwise the row is
                        // mapped with import false, like the other single-user lookups.
                        user = getTVTUserSQLOne(myReader, false);
                    }
                    myReader.Close();
                    myReader.Dispose();
                    myCommand.Dispose();
                }
            }
            catch (Exception ee)
            {
                this.error = ee.Message;
                AjouteDebugSQL(error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return user;
        }
    }
}
