/*
 * Maintains companies and users in a SQL Server Compact database, as methods of the partial
 * TVToolsLocalDatabase class. Each public method opens its own connection from myConnectionString,
 * or myConnectionStringRead for the user list. It runs one or a few statements and closes the
 * connection in finally. On any exception it stores the message in the shared error field instead
 * of throwing, so callers must inspect error. Deleting or clearing a company goes through the
 * recursive CompaniesLevelsDelete1CE, which walks sub-companies depth first on one connection
 * passed down by reference and then removes schedule, media, user and company rows according to a
 * mode. When TVT.traceDuration is set, most methods log how many milliseconds their SQL took.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.Net.Sockets;
using System.Data;

using System.Data.Sql;
using ICSharpCode.SharpZipLib.Zip;
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Overwrites the name and password of the company whose companyID equals cl.compteur and
        /// leaves its other columns and its sub-companies unchanged. Failures are caught and stored
        /// in error, so the method never reports them by throwing.
        /// </summary>
        public void CompaniesRenameCE(CompaniesLevels cl)
        {
            using (System.Data.SqlServerCe.SqlCeConnection myConnection = new System.Data.SqlServerCe.SqlCeConnection(myConnectionString))
            {
                int y, d;

                // Masking with Int32.MaxValue clears the sign bit, so the start tick is always in
                // 0..Int32.MaxValue even after TickCount has gone negative; the end tick is masked
                // the same way when d is computed.
                y = (System.Environment.TickCount & Int32.MaxValue);
                //
                // update the company
                try
                {
                    if (myConnection != null)
                    {
                        myConnection.Open();


                        string sql;
                        // The two ? markers are filled by the parameters in the order they are
                        // added below, so Name must be added before password.
                        sql = "UPDATE Companies SET Companies.[Name]=?,Companies.[password]=?";
                        // The id is written into the text directly while name and password go in
                        // as parameters, so the debug line below shows the id but only ? for the
                        // values.
                        sql += " WHERE ((Companies.companyID)=" + cl.compteur + ");";
                        TVT.AjouteDebug("CompaniesLevelsRename:" + sql);

                        System.Data.SqlServerCe.SqlCeCommand myCommand = new System.Data.SqlServerCe.SqlCeCommand(sql);
                        myCommand.Parameters.Add("@Name", SqlDbType.NVarChar, 50).Value = cl.name;
                        myCommand.Parameters.Add("@password", SqlDbType.NVarChar, 50).Value = cl.password;
                        myCommand.Connection = myConnection;
                        // An id that matches no row updates nothing and raises no exception, so
                        // error stays as it was.
                        myCommand.ExecuteNonQuery();
                        myCommand.Dispose();
                    }
                }
                catch (Exception e)
                {
                    // The message is kept in the shared error field and the method returns
                    // normally. No method here clears error on success, so an old message can
                    // remain from an earlier call.
                    error = e.Message;
                }
                finally
                {
                    // Runs whether or not the update threw, so the connection is closed even after
                    // an exception.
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
                    // Elapsed milliseconds since y; for example, a start of 1000 and an end of
                    // 1250 give d = 250.
                    d = (System.Environment.TickCount & Int32.MaxValue) - y;
                    if (TVT.traceDuration) TVT.AjouteDebug("CompaniesRename: duration of SQL: " + d + "ms");
                }
            }
        }
        /// <summary>
        /// Works like CompaniesRenameCE but changes only the Name column of row id and leaves
        /// password untouched.
        /// </summary>
        public void CompaniesLevelsRenameCE(int id, string name)
        {
            using (System.Data.SqlServerCe.SqlCeConnection myConnection = new System.Data.SqlServerCe.SqlCeConnection(myConnectionString))
            {
                int y, d;
                y = (System.Environment.TickCount & Int32.MaxValue);
                //
                // update the company
                try
                {
                    if (myConnection != null)
                    {
                        myConnection.Open();

                        string sql;
                        sql = "UPDATE Companies SET Companies.[Name]=?";
                        sql += " WHERE ((Companies.companyID)=" + id + ");";
                        TVT.AjouteDebug("CompaniesLevelsRename:" + sql);

                        System.Data.SqlServerCe.SqlCeCommand myCommand = new System.Data.SqlServerCe.SqlCeCommand(sql);
                        // name is bound as given; unlike CompaniesLevelsAddSubLevelCE, there is no
                        // null-to-empty replacement here.
                        myCommand.Parameters.Add("@Name", SqlDbType.NVarChar, 50).Value = name;
                        myCommand.Connection = myConnection;
                        myCommand.ExecuteNonQuery();
                        myCommand.Dispose();

                    }
                }
                catch (Exception e)
                {
                    error = e.Message;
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
                    d = (System.Environment.TickCount & Int32.MaxValue) - y;
                    if (TVT.traceDuration) TVT.AjouteDebug("CompaniesLevelsRename: duration of SQL: " + d + "ms");
                }
            }
        }
        /// <summary>
        /// Recursively removes the data of company id and of every company below it, using an open
        /// connection that the caller owns and that this method neither opens nor closes. It has no
        /// try, so an exception goes back to the caller and the deletions already done stay in
        /// place. Schedule data is always removed; media and its Rens rows go when mode is below 2;
        /// users, main options and the company row itself go only when mode is 0. For example, mode
        /// 1 empties a company of schedules and media but keeps the company, its users and its
        /// sub-companies.
        /// </summary>
        public void CompaniesLevelsDelete1CE(ref  System.Data.SqlServerCe.SqlCeConnection myConnection, int id, int mode)
        {
            string maRequete;
            System.Data.SqlServerCe.SqlCeCommand myCommand;

            //
            // delete levels
            List<Int32> tid = new List<Int32>();

            // Direct children are the rows whose master_companyID is id; column 0 of each row is
            // taken as the child's companyID.
            maRequete = "SELECT * FROM Companies WHERE ((Companies.master_companyID)=" + id + ");";
            myCommand = new System.Data.SqlServerCe.SqlCeCommand(maRequete);
            myCommand.Connection = myConnection;
            System.Data.SqlServerCe.SqlCeDataReader myReader = myCommand.ExecuteReader();
            while (myReader.Read())
            {
                int id1 = 0;
                if (!myReader.IsDBNull(0)) id1 = myReader.GetInt32(0);
                // A null or zero key is skipped, so the method never recurses on id 0.
                if (id1 != 0)
                {
                    tid.Add(id1);
                }

            }
            // The reader is closed before recursing, so the nested commands run on the connection
            // with no reader still open.
            myReader.Close();
            myReader.Dispose();
            //
            // delete subLevels
            for (int i = 0; i < tid.Count; i++)
            {
                // Depth first: each child is processed with the same mode before this company's
                // own rows, so with mode 0 the children's company rows are deleted before their
                // parent's.
                CompaniesLevelsDelete1CE(ref myConnection, tid[i], mode);
            }
            //
            // delete Schedule levels and elements and media 
            tid = new List<Int32>();
            // Collects the schedule levels owned directly by this company; each one's removal is
            // handed to ScheduleLevelsDelete1CE on the same connection.
            maRequete = "SELECT * FROM ScheduleLevels WHERE ((ScheduleLevels.company_ID)=" + id + ");";
            myCommand = new System.Data.SqlServerCe.SqlCeCommand(maRequete);
            myCommand.Connection = myConnection;
            myReader = myCommand.ExecuteReader();
            while (myReader.Read())
            {
                int id1 = 0;
                if (!myReader.IsDBNull(0)) id1 = myReader.GetInt32(0);
                if (id1 != 0)
                {
                    tid.Add(id1);
                }

            }
            myReader.Close();
            myReader.Dispose();
            for (int i = 0; i < tid.Count; i++)
            {
                ScheduleLevelsDelete1CE(ref myConnection, tid[i]);
            }

            //
            // delete Schedule Groups and References
            tid = new List<Int32>();
            // Group ids are collected first so that their element items can be removed before the
            // group rows themselves.
            maRequete = "SELECT * FROM ScheduleGroups WHERE ((ScheduleGroups.company_ID)=" + id + ");";
            myCommand = new System.Data.SqlServerCe.SqlCeCommand(maRequete);
            myCommand.Connection = myConnection;
            myReader = myCommand.ExecuteReader();
            while (myReader.Read())
            {
                int id1 = 0;
                if (!myReader.IsDBNull(0)) id1 = myReader.GetInt32(0);
                if (id1 != 0)
                {
                    tid.Add(id1);
                }

            }
            myReader.Close();
            myReader.Dispose();
            for (int i = 0; i < tid.Count; i++)
            {
                // Items are matched on the negated group id; for example, group 12 removes the
                // ScheduleElementItems rows whose SEID is -12.
                int id2 = -tid[i];
                maRequete = "DELETE FROM ScheduleElementItems WHERE ((SEID)=" + id2 + ");";
                myCommand = new System.Data.SqlServerCe.SqlCeCommand(maRequete);
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
            }

            // All of the company's groups go in one statement once their items are gone.
            maRequete = "DELETE FROM ScheduleGroups WHERE (((company_ID)=" + id + "));";
            myCommand = new System.Data.SqlServerCe.SqlCeCommand(maRequete);
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();
            if (mode < 2)
            {
                // MediaItems must be deleted before the Rens statements, because those remove
                // every row whose numID matches no remaining MediaItems compteur. They scan the
                // whole table rather than only this company's rows, so Rens rows already without a
                // media item anywhere are removed as well.
                maRequete = "DELETE FROM MediaItems WHERE (((MediaItems.company_ID)=" + id + "));";
                myCommand = new System.Data.SqlServerCe.SqlCeCommand(maRequete);
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
                // The Rens rows go with the media items just deleted: those whose item is gone.
                maRequete = "DELETE FROM RensDate WHERE numID NOT IN (SELECT compteur FROM MediaItems);";

                myCommand = new System.Data.SqlServerCe.SqlCeCommand(maRequete);
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
                maRequete = "DELETE FROM RensNum WHERE numID NOT IN (SELECT compteur FROM MediaItems);";

                myCommand = new System.Data.SqlServerCe.SqlCeCommand(maRequete);
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
                maRequete = "DELETE FROM RensString WHERE numID NOT IN (SELECT compteur FROM MediaItems);";

                myCommand = new System.Data.SqlServerCe.SqlCeCommand(maRequete);
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
                maRequete = "DELETE FROM RensMemo WHERE numID NOT IN (SELECT compteur FROM MediaItems);";

                myCommand = new System.Data.SqlServerCe.SqlCeCommand(maRequete);
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
            }

            //
            // Delete Users
            if (mode < 1)
            {
                // Users, options and the company row are removed last, after the children and all
                // schedule and media data, so a failure in an earlier step leaves the company row
                // in place.
                maRequete = "DELETE FROM users WHERE (((users.company_ID)=" + id + "));";
                myCommand = new System.Data.SqlServerCe.SqlCeCommand(maRequete);
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();

                //
                // Delete main options
                maRequete = "DELETE FROM mainOptions WHERE (((mainOptions.company_ID)=" + id + "));";
                myCommand = new System.Data.SqlServerCe.SqlCeCommand(maRequete);
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();

                //
                // Delete Companies
                maRequete = "DELETE FROM Companies WHERE (((Companies.companyID)=" + id + "));";
                myCommand = new System.Data.SqlServerCe.SqlCeCommand(maRequete);
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
            }
        }
        /// <summary>
        /// Fully deletes company id with mode 0 unless the Companies table holds fewer than two
        /// rows. It returns false when the count is under two, which also happens when the count
        /// query failed and x stayed 0. Otherwise it returns true, even if the delete then threw;
        /// in that case error holds the message.
        /// </summary>
        public bool CompaniesLevelsDeleteCE(int id)
        {
            //
            // check levels
            System.Data.SqlServerCe.SqlCeConnection myConnection = null;
            int y, d;
            int x = 0;

            y = (System.Environment.TickCount & Int32.MaxValue);
            try
            {
                myConnection = new System.Data.SqlServerCe.SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string sql;

                    sql = "SELECT * FROM Companies;";
                    System.Data.SqlServerCe.SqlCeCommand myCommand = new System.Data.SqlServerCe.SqlCeCommand(sql);
                    myCommand.Connection = myConnection;

                    // CloseConnection makes closing the reader close the connection too; the
                    // finally block still checks State before closing.
                    System.Data.SqlServerCe.SqlCeDataReader myReader = myCommand.ExecuteReader(CommandBehavior.CloseConnection);
                    // Rows are only counted: two companies give x = 2 and the deletion goes ahead,
                    // while one gives x = 1 and the method stops.
                    while (myReader.Read())
                    {
                        x++;
                    }

                    myReader.Close();
                    myReader.Dispose();
                }

            }
            catch (Exception e)
            {
                error = e.Message;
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
                d = (System.Environment.TickCount & Int32.MaxValue) - y;
                if (TVT.traceDuration) TVT.AjouteDebug("CompaniesLevelsDelete: duration of SQL: " + d + "ms");
            }
            // Refuses to remove the last remaining company; the count covers the whole table, not
            // the companies under one master.
            if (x < 2) return false;

            //
            // Let's delete it
            try
            {
                // A new connection is opened for the delete because the first one was closed along
                // with the reader and then disposed.
                myConnection = new System.Data.SqlServerCe.SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // Mode 0 removes everything, including users, options and the company rows of
                    // id and of all its sub-companies.
                    CompaniesLevelsDelete1CE(ref myConnection, id, 0);
                }
            }
            catch (Exception e)
            {
                error = e.Message;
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
                // y is not reset, so this duration covers both the count and the delete.
                d = (System.Environment.TickCount & Int32.MaxValue) - y;
                if (TVT.traceDuration) TVT.AjouteDebug("CompaniesLevelsDelete suite: duration of SQL: " + d + "ms");
            }
            return true;
        }

        /// <summary>
        /// Runs the recursive delete for id with the caller's mode and no row-count check. With
        /// mode 1 or 2, the company and its users survive while its content is emptied. Passing 0
        /// deletes the company as CompaniesLevelsDeleteCE does, but without the last-company check.
        /// </summary>
        public void CompaniesLevelsClearCE(int id, int mode)
        {
            System.Data.SqlServerCe.SqlCeConnection myConnection = null;
            int y, d;
            y = (System.Environment.TickCount & Int32.MaxValue);

            //
            // Let's delete it
            try
            {
                myConnection = new System.Data.SqlServerCe.SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    CompaniesLevelsDelete1CE(ref myConnection, id, mode);
                }
            }
            catch (Exception e)
            {
                error = e.Message;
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
                d = (System.Environment.TickCount & Int32.MaxValue) - y;
                if (TVT.traceDuration) TVT.AjouteDebug("CompaniesLevelsClear: duration of SQL: " + d + "ms");
            }
        }
        /// <summary>
        /// Inserts a new Companies row named name whose master_companyID is master, making it a
        /// child that CompaniesLevelsDelete1CE will find when master is deleted or cleared.
        /// </summary>
        public void CompaniesLevelsAddSubLevelCE(int master, string name)
        {

            using (System.Data.SqlServerCe.SqlCeConnection myConnection = new System.Data.SqlServerCe.SqlCeConnection(myConnectionString))
            {
                int y, d;
                y = (System.Environment.TickCount & Int32.MaxValue);

                try
                {
                    if (myConnection != null)
                    {
                        myConnection.Open();
                        //
                        // insert the sub level
                        string sql;

                        sql = "INSERT INTO Companies([Name],[master_companyID]) VALUES (";
                        sql += "?,";
                        // Only the name is a parameter; master is placed into the statement text
                        // between quotes.
                        sql += "'" + master + "');";
                        // Logged before the null check; concatenating a null name adds nothing, so
                        // the log shows "name:" followed by nothing.
                        TVT.AjouteDebug("CompaniesLevelsAddSubLevel:" + master + " name:" + name);
                        // A null name is bound as an empty string, not as a database NULL.
                        if (name == null) name = "";
                        System.Data.SqlServerCe.SqlCeCommand myCommand = new System.Data.SqlServerCe.SqlCeCommand(sql);
                        myCommand.Parameters.Add("@Name", SqlDbType.NVarChar, 50).Value = name;
                        myCommand.Connection = myConnection;
                        myCommand.ExecuteNonQuery();
                        myCommand.Dispose();
                    }
                }
                catch (Exception e)
                {
                    error = e.Message;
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
                    d = (System.Environment.TickCount & Int32.MaxValue) - y;
                    if (TVT.traceDuration) TVT.AjouteDebug("CompaniesLevelsAddSubLevel: duration of SQL: " + d + "ms");
                }
            }
        }
        /// <summary>
        /// Inserts a top-level company with the given name and password. No master_companyID is
        /// supplied, so that column takes whatever value the table provides when it is omitted.
        /// Unlike the other writers here, it records no duration.
        /// </summary>
        public void CompaniesAddNewCompanyCE(string name, string password)
        {

            using (System.Data.SqlServerCe.SqlCeConnection myConnection = new System.Data.SqlServerCe.SqlCeConnection(myConnectionString))
            {
                try
                {
                    if (myConnection != null)
                    {
                        myConnection.Open();
                        //
                        // insert the company
                        string sql;

                        sql = "INSERT INTO Companies([Name],[password]) VALUES (";
                        sql += "?,";
                        sql += "?);";
                        // Null arguments become empty strings before binding.
                        if (name == null) name = "";
                        if (password == null) password = "";
                        System.Data.SqlServerCe.SqlCeCommand myCommand = new System.Data.SqlServerCe.SqlCeCommand(sql);
                        // No size is given for these parameters, unlike the 50 used by the rename
                        // methods.
                        myCommand.Parameters.Add("@Name", SqlDbType.NVarChar).Value = name;
                        myCommand.Parameters.Add("@password", SqlDbType.NVarChar).Value = password;

                        myCommand.Connection = myConnection;
                        myCommand.ExecuteNonQuery();
                        myCommand.Dispose();
                    }
                }
                catch (Exception e)
                {
                    error = e.Message;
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
            }
        }
        /// <summary>
        /// Returns the users of company_ID sorted by name, read through the separate
        /// myConnectionStringRead connection string. Columns are mapped by position from 0 to 35,
        /// so the column order of the users table must match this list. A NULL column leaves that
        /// field at its TVTUser default. On failure the message is stored and logged, and the list
        /// holds only the users read before the error, possibly none.
        /// </summary>
        public List<TVTUser> getTVTUserListCE(int company_ID)
        {
            List<TVTUser> usrs = new List<TVTUser>();

            using (System.Data.SqlServerCe.SqlCeConnection myConnection = new System.Data.SqlServerCe.SqlCeConnection(myConnectionStringRead))
            {
                int y, d;

                y = (System.Environment.TickCount & Int32.MaxValue);
                try
                {
                    if (myConnection != null)
                    {
                        myConnection.Open();
                        string maRequete;

                        // company_ID is an int, so it goes into the text as plain digits; ORDER BY
                        // users.name fixes the order of the returned list.
                        maRequete = "SELECT * FROM users WHERE ((users.company_ID)=" + company_ID + ") ORDER BY users.name;";
                        System.Data.SqlServerCe.SqlCeCommand myCommand = new System.Data.SqlServerCe.SqlCeCommand(maRequete);
                        myCommand.Connection = myConnection;

                        System.Data.SqlServerCe.SqlCeDataReader myReader = myCommand.ExecuteReader();
                        while (myReader.Read())
                        {
                            TVTUser user = new TVTUser();
                            if (!myReader.IsDBNull(0)) user.Compteur = myReader.GetInt32(0);
                            if (!myReader.IsDBNull(1)) user.Name = myReader.GetString(1);
                            if (!myReader.IsDBNull(2)) user.Password = myReader.GetString(2);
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
                            if (!myReader.IsDBNull(24)) user.param3 = myReader.GetString(24);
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

                            // Rights are built from rightString only after every field is set;
                            // when that column was NULL, the call receives whatever rightString a
                            // new TVTUser starts with.
                            user.R.chargeRights(user.rightString);

                            usrs.Add(user);
                        }
                        myReader.Close();
                        myReader.Dispose();
                    }
                }
                catch (Exception e)
                {
                    error = e.Message;
                    TVT.AjouteDebug(error);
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
                    d = (System.Environment.TickCount & Int32.MaxValue) - y;
                    if (TVT.traceDuration) TVT.AjouteDebug("getTVTUserList: duration of SQL: " + d + "ms");
                }
            }

            // The list is returned even after an error, so an empty list can mean either no users
            // or a failed query; check error to tell the two apart.
            return usrs;
        }
        /// <summary>
        /// Writes every listed column of the user whose Compteur matches user.Compteur; company_ID
        /// and Compteur themselves are not changed. Text fields go through ? parameters, while
        /// numeric fields are written into the statement as quoted literals.
        /// </summary>
        public void TVTUserUpdateCE(TVTUser user)
        {
            int y, d;
            y = (System.Environment.TickCount & Int32.MaxValue);

            using (System.Data.SqlServerCe.SqlCeConnection myConnection = new System.Data.SqlServerCe.SqlCeConnection(myConnectionString))
            {
                try
                {
                    if (myConnection != null)
                    {
                        myConnection.Open();
                        //
                        // update user
                        string sql;

                        // The eleven ? markers in this statement are, in order, Name, Password,
                        // param1 to param5, email, info, rightString and startingLevelTemplates1,
                        // and the Parameters.Add calls below follow that same order. A new ?
                        // marker needs its parameter added at the matching position.
                        sql = "UPDATE users SET users.[Name]=?,users.[Password]=?,users.[param1]=?,users.[param2]=?,users.[param3]=?,users.[param4]=?,users.[param5]=?,";
                        sql += "users.[Groupe]='" + user.Groupe + "',";

                        sql += "users.[email]=?,";
                        sql += "users.[info]=?,";
                        sql += "users.[flag]='" + user.flag + "',";
                        sql += "users.[startingLevel]='" + user.startingLevel + "',";

                        sql += "users.[rightString]=?,";

                        sql += "users.[startingLevelDesigns]='" + user.startingLevelDesigns + "',";
                        sql += "users.[startingLevelCommands]='" + user.startingLevelCommands + "',";
                        sql += "users.[startingLevelVideos]='" + user.startingLevelVideos + "',";
                        sql += "users.[startingLevelGroups]='" + user.startingLevelGroups + "',";
                        sql += "users.[startingLevelDashboard]='" + user.startingLevelDashboard + "',";
                        sql += "users.[startingLevelMessage]='" + user.startingLevelMessage + "',";
                        sql += "users.[startingLevelTemplates]='" + user.startingLevelTemplates + "',";
                        sql += "users.[startingLevelDatabase]='" + user.startingLevelDatabase + "',";
                        sql += "users.[startingLevelMD]='" + user.startingLevelMD + "',";
                        sql += "users.[startingLevelTemplates1]=?,";
                        sql += "users.[startingLevelTemplates1b]='" + user.startingLevelTemplates1b + "',";
                        sql += "users.[Admin]='" + user.Admin + "',";
                        sql += "users.[dashboardNum]='" + user.dashboardNum + "',";
                        sql += "users.[referencedUser]='" + user.referencedUser + "',";
                        sql += "users.[bookingConfigurationNum]='" + user.bookingConfigurationNum + "',";
                        sql += "users.[headLevelDesigns]='" + user.headLevelDesigns + "',";
                        sql += "users.[headLevelVideos]='" + user.headLevelVideos + "',";
                        sql += "users.[headLevelTemplates]='" + user.headLevelTemplates + "',";
                        sql += "users.[headLevelDatabase]='" + user.headLevelDatabase + "',";
                        sql += "users.[headLevelTemplates1b]='" + user.headLevelTemplates1b + "',";
                        sql += "users.[headLevel]='" + user.headLevel + "'";
                        // Only the row with this Compteur changes; if none matches, nothing is
                        // written and no exception is raised.
                        sql += " WHERE ((users.Compteur)=" + user.Compteur + ");";

                        System.Data.SqlServerCe.SqlCeCommand myCommand = new System.Data.SqlServerCe.SqlCeCommand(sql);
                        myCommand.Parameters.Add("@Name", SqlDbType.NVarChar, 50).Value = user.Name;
                        myCommand.Parameters.Add("@Password", SqlDbType.NVarChar, 50).Value = user.Password;

                        myCommand.Parameters.Add("@param1", SqlDbType.NVarChar, 4000).Value = user.param1;
                        myCommand.Parameters.Add("@param2", SqlDbType.NVarChar, 4000).Value = user.param2;
                        myCommand.Parameters.Add("@param3", SqlDbType.NVarChar, 4000).Value = user.param3;
                        myCommand.Parameters.Add("@param4", SqlDbType.NVarChar, 4000).Value = user.param4;
                        myCommand.Parameters.Add("@param5", SqlDbType.NVarChar, 4000).Value = user.param5;

                        myCommand.Parameters.Add("@email", SqlDbType.NVarChar, 50).Value = user.email;
                        myCommand.Parameters.Add("@info", SqlDbType.NVarChar, 512).Value = user.info;
                        // A null or empty rightString is sent as an empty string with size 50.
                        if ((user.rightString == null) || (user.rightString == ""))
                            myCommand.Parameters.Add("@rightString", SqlDbType.NVarChar, 50).Value = "";
                        else
                        {
                            // Otherwise the size is (Length + 1) * 2; for example, a 10-character
                            // string gets size 22.
                            int lg = user.rightString.Length; lg++;
                            myCommand.Parameters.Add("@rightString", SqlDbType.NVarChar, lg * 2).Value = user.rightString;
                        }
                        myCommand.Parameters.Add("@startingLevelTemplates1", SqlDbType.NVarChar, 255).Value = user.startingLevelTemplates1;

                        myCommand.Connection = myConnection;
                        myCommand.ExecuteNonQuery();
                        myCommand.Dispose();
                    }
                }
                catch (Exception e)
                {
                    error = e.Message;
                    // Unlike most methods here, this one also logs the error message in addition
                    // to storing it.
                    TVT.AjouteDebug("TVTUserUpdate: error=" + error);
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
                    d = (System.Environment.TickCount & Int32.MaxValue) - y;
                    if (TVT.traceDuration) TVT.AjouteDebug("TVTUserUpdate: duration of SQL: " + d + "ms");
                }
            }
        }       
    }
}
