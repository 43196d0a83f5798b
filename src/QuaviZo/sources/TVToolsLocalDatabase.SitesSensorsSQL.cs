/*
 * Reads and writes the modification timestamp, sites, site-user links and sensors in SQL Server,
 * with one method per operation. Most public methods open their own connection, using
 * myConnectionString for writes and myConnectionStringRead for reads. Each runs one or two
 * parameterized commands and then closes and disposes the connection in a finally block. The
 * overloads that take a SqlConnection run on a connection the caller has already opened and leave
 * it open. No exception leaves any method: each catch stores the message in the shared error field
 * and passes it to AjouteDebugSQL, so callers get an empty list, null, 0 or an unchanged row and
 * must read error to tell failure from no data.
 */
namespace QuaviZo.sources {
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Data;
    public partial class TVToolsLocalDatabase {

        /// <summary>
        /// Keeps one timestamp row in CCF. It reads the row with the latest dt, then either inserts
        /// a first row holding the current time or overwrites dt on that row, so once a row exists,
        /// repeated calls never add more.
        /// </summary>
        public void CCFsetModifiedTimeSQL()
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string SQLText;
                    SqlCommand myCommand;
                    // Starts true so that an empty table, where Read returns false, leads to the
                    // INSERT branch.
                    bool emptyTable = true;
                    // Stays 0 when the first column of the newest row is null, and the UPDATE then
                    // filters on compteur = 0.
                    Int32 existID = 0;

                    // vérifie s'il existe déjà une ligne dans la table CCF

                    SQLText = "SELECT * FROM CCF ORDER BY CCF.dt DESC;";
                    // SELECT * is read by position: the value in column 0 becomes @compteur in the
                    // UPDATE below.
                    myCommand = new SqlCommand(SQLText);
                    myCommand.Connection = myConnection;
                    SqlDataReader ccfEntry = (SqlDataReader)myCommand.ExecuteReader();
                    // Only the first row is read; with ORDER BY dt DESC that is the row with the
                    // latest dt, and any older rows are never touched.
                    if (ccfEntry.Read())
                    {
                        emptyTable = false;
                        if (!ccfEntry.IsDBNull(0))
                        {
                            existID = ccfEntry.GetInt32(0);
                        }

                    }
                    // The reader must be closed before the next command runs on this same
                    // connection, because a SqlConnection allows only one open reader unless MARS
                    // is enabled.
                    ccfEntry.Close();
                    ccfEntry.Dispose();
                    myCommand.Dispose();

                    if (emptyTable)
                    {
                        // s'il n'y a pas de ligne
                        // ajout la ligne

                        SQLText = "INSERT INTO CCF([dt]) VALUES (";
                        SQLText += "@dt);";
                        myCommand = new SqlCommand(SQLText);
                        // gestion des dates
                        myCommand.Parameters.Add("@dt", System.Data.SqlDbType.DateTime).Value = DateTime.Now;

                        myCommand.Connection = myConnection;
                        myCommand.ExecuteNonQuery();
                    }
                    else
                    {
                        // sinon on set la date
                        SQLText = "UPDATE CCF SET CCF.[dt]=@dt WHERE ((CCF.compteur)=@compteur);";
                        myCommand = new SqlCommand(SQLText);
                        // gestion des dates
                        myCommand.Parameters.Add("@dt", System.Data.SqlDbType.DateTime).Value = DateTime.Now;

                        myCommand.Parameters.Add("@compteur", System.Data.SqlDbType.Int).Value = existID;
                        myCommand.Connection = myConnection;
                        myCommand.ExecuteNonQuery();
                        myCommand.Dispose();
                    }
                }
            }
            catch (Exception e)
            {
                // Failure is reported only through the error field and the debug log; the CCF row
                // may be unchanged.
                this.error = e.Message;
                this.AjouteDebugSQL(" CCFsetModifiedTimeSQL: error:" + this.error);
            }
            finally
            {
                // Close runs only when Open succeeded, because a failed Open leaves the connection
                // closed; Dispose runs in every case.
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }

        } // CCFsetModifiedTimeSQL


        //==========================================
        // Création de la version 5 - iAlerte
        //==========================================
        public List<GCMSite> getGCMSitesSQL(int id)
        {
            // Returns every site ordered by Name when id is 0; otherwise it returns the sites
            // whose compteur equals id, which for an identity key is zero or one row. Columns are
            // read by position 0 to 9, so the column order of GCMSites must match the mapping
            // below, and a null column leaves that GCMSite field at its default. On error the list
            // holds whatever rows were read before the failure.
            List<GCMSite> l = new List<GCMSite>();

            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string SQLText;
                    SqlCommand command;
                    // id 0 is the 'all sites' switch, so a site whose compteur is 0 can never be
                    // fetched alone through this method.
                    if (id == 0)
                    {
                        SQLText = "SELECT * FROM GCMSites ORDER BY GCMSites.Name;";
                        command = new SqlCommand(SQLText);
                        command.Connection = myConnection;
                    }
                    else
                    {
                        SQLText = "SELECT * FROM GCMSites WHERE (((GCMSites.compteur)=@id));";
                        command = new SqlCommand(SQLText);
                        command.Connection = myConnection;
                        command.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                    }
                    // table GCMSites
                    SqlDataReader found = (SqlDataReader)command.ExecuteReader();
                    // Each row creates a new GCMSite, so the list holds one object per row in the
                    // reader's order.
                    while (found.Read())
                    {
                        GCMSite item = new GCMSite();

                        // id 
                        if (!found.IsDBNull(0))
                        {
                            item.compteur = found.GetInt32(0);
                        }

                        // nom de l'unité
                        if (!found.IsDBNull(1))
                        {
                            item.Name = found.GetString(1);
                        }

                        // Nom du centre
                        if (!found.IsDBNull(2))
                        {
                            item.Centre = found.GetString(2);
                        }

                        // Désignation du site

                        if (!found.IsDBNull(3))
                        {
                            item.Designation = found.GetString(3);
                        }

                        // Column 4 goes to Centre1 as stored, with no conversion.
                        if (!found.IsDBNull(4))
                        {
                            item.Centre1 = found.GetString(4);
                        }

                        // Fermeture site

                        if (!found.IsDBNull(5))
                        {
                            item.fermetures = found.GetString(5);
                        }

                        if (!found.IsDBNull(6))
                        {
                            item.jour = found.GetString(6);
                        }

                        if (!found.IsDBNull(7))
                        {
                            item.specialite = found.GetString(7);
                        }

                        // situation horaires

                        if (!found.IsDBNull(8))
                        {
                            item.horaire = found.GetString(8);
                        }

                        if (!found.IsDBNull(9))
                        {
                            item.telephone = found.GetString(9);
                        }

                        // A row is added even when every column is null, giving an item with all
                        // defaults.
                        l.Add(item);

                    }

                    found.Close();
                    found.Dispose();
                    command.Dispose();
                }

            }
            catch (Exception e)
            {
                this.error = e.Message;
                // Failures here are logged under the label getCCFUniteNotablesSQL, the same label
                // getGCMSitesOnlyOneSQL uses.
                this.AjouteDebugSQL("getCCFUniteNotablesSQL: error=" + this.error);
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

            // Returns an empty list both when no site matches and when the query fails; only the
            // error field tells the two apart.
            return l;
        } // getGCMSitesSQL

        /// <summary>
        /// Loads one site by compteur on a connection the caller has already opened, and never
        /// opens, closes or disposes it. The connection must be open with no other reader active on
        /// it. Returns null when no row matches or when an exception occurs. If several rows
        /// matched, the last one read wins, because item is replaced on every pass of the loop.
        /// </summary>
        public GCMSite getGCMSitesOnlyOneSQL(SqlConnection myConnection,int id)
        {
            // Remains null unless a row is read, which is how callers such as getGCMSites1SQL
            // detect a missing site.
            GCMSite item = null;
            
            try
            {
                { 
                    string SQLText;
                    SqlCommand command;
                    {
                        SQLText = "SELECT * FROM GCMSites WHERE (((GCMSites.compteur)=@id));";
                        command = new SqlCommand(SQLText);
                        command.Connection = myConnection;
                        command.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                    }
                    // table GCMSites
                    SqlDataReader found = (SqlDataReader)command.ExecuteReader();
                    // While loop rather than a single Read: a new GCMSite replaces item on each
                    // row, so only the final row's values are returned.
                    while (found.Read())
                    {
                        item = new GCMSite();

                        // id 
                        if (!found.IsDBNull(0))
                        {
                            item.compteur = found.GetInt32(0);
                        }

                        // nom de l'unité
                        if (!found.IsDBNull(1))
                        {
                            item.Name = found.GetString(1);
                        }

                        // Nom du centre
                        if (!found.IsDBNull(2))
                        {
                            item.Centre = found.GetString(2);
                        }

                        // Désignation du site

                        if (!found.IsDBNull(3))
                        {
                            item.Designation = found.GetString(3);
                        }

                        if (!found.IsDBNull(4))
                        {
                            item.Centre1 = found.GetString(4);
                        }

                        // Fermeture site

                        if (!found.IsDBNull(5))
                        {
                            item.fermetures = found.GetString(5);
                        }

                        if (!found.IsDBNull(6))
                        {
                            item.jour = found.GetString(6);
                        }

                        if (!found.IsDBNull(7))
                        {
                            item.specialite = found.GetString(7);
                        }

                        // situation horaires

                        if (!found.IsDBNull(8))
                        {
                            item.horaire = found.GetString(8);
                        }

                        if (!found.IsDBNull(9))
                        {
                            item.telephone = found.GetString(9);
                        }                        
                    }

                    // The reader is closed before returning so the caller can run its next command
                    // on the same connection, as the loop in getGCMSites1SQL does.
                    found.Close();
                    found.Dispose();
                    command.Dispose();
                }

            }
            catch (Exception e)
            {
                this.error = e.Message;
                this.AjouteDebugSQL("getCCFUniteNotablesSQL: error=" + this.error);
            }

            // Returns null on error as well as on no match; a caller only sees the error field
            // set.
            return item;
        } 

        /// <summary>
        /// Returns the sites linked to user id in two steps. It first reads every GCMSiteUsers row
        /// for that user and collects the value in column 1, then loads each collected site in
        /// order with getGCMSitesOnlyOneSQL on the same open connection. Linked ids that match no
        /// site are skipped, and a site linked twice to the user appears twice in the result. For
        /// example, links to sites 3, 7 and 3 give three lookups and up to three entries.
        /// </summary>
        public List<GCMSite> getGCMSites1SQL(int id)
        {
            List<GCMSite> l = new List<GCMSite>();
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string SQLText;
                    SqlCommand command;
                    // Column 1 is the column getGCMSiteUsersSQL reads into idSite, so the values
                    // collected here, including the local userid, are site ids. No ORDER BY is
                    // used, so the order is whatever SQL Server returns.
                    List<int> list = new List<int>(); // liste des sites associés aux utilisateurs
                    // On doit d'abord rassembler la liste des sites
                    {
                        SQLText = "SELECT * FROM GCMSiteUsers WHERE (((GCMSiteUsers.idUser)=@id));";
                        command = new SqlCommand(SQLText);
                        command.Connection = myConnection;
                        command.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;

                        SqlDataReader found = (SqlDataReader)command.ExecuteReader();
                        while (found.Read())
                        {
                            // rentre l'id du site
                            if (!found.IsDBNull(1))
                            {
                                int userid = found.GetInt32(1);
                                list.Add(userid);
                            }

                        }
                        // The reader must be closed here because each getGCMSitesOnlyOneSQL call
                        // opens its own reader on this same connection.
                        found.Close();
                        found.Dispose();
                        command.Dispose();
                    }

                    // puis il faut parcourir la listes des ids de sites dans l'ordre
                    {
                        if (list.Count > 0)
                        {
                            for (int i = 0; i < list.Count; i++)
                            {
                                // One query per linked site, so N links cost N+1 round trips.
                                // Errors inside getGCMSitesOnlyOneSQL are caught there and return
                                // null, so a failing site is skipped and the loop goes on.
                                GCMSite gcmsite = getGCMSitesOnlyOneSQL(myConnection, list[i]);
                                if (gcmsite != null)
                                {
                                    l.Add(gcmsite);
                                }

                            }
                        }
                    }

               
                }

            }
            catch (Exception e)
            {
                error = e.Message;
                // Failures in this method are logged under the label getGCMSiteUsersSQL.
                this.AjouteDebugSQL("getGCMSiteUsersSQL: error=" + error);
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

            return l;
        } // getGCMSites1SQL

     
        /// <summary>
        /// Overwrites all nine text columns of the GCMSites row whose compteur equals
        /// user.compteur; if no row has that id, nothing changes and no error is reported. Null
        /// string fields are sent as empty strings, so this method can never store NULL in these
        /// columns.
        /// </summary>
        public void GCMSiteUpdateSQL(GCMSite user)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string SQLText;
                    SqlCommand myCommand;
                    SQLText = "UPDATE GCMSites SET GCMSites.[Name]=@Name,GCMSites.[Centre]=@Centre,GCMSites.[Designation]=@Designation,GCMSites.[Centre1]=@Centre1,GCMSites.[fermetures]=@fermetures,GCMSites.[jour]=@jour,GCMSites.[specialite]=@specialite,GCMSites.[horaire]=@horaire,GCMSites.[telephone]=@telephone WHERE ((GCMSites.compteur)=@compteur);";
                    myCommand = new SqlCommand(SQLText);
                    // With a declared size of 255, longer strings are cut to that length when the
                    // parameter is sent.
                    myCommand.Parameters.Add("@Name", System.Data.SqlDbType.NVarChar, 255).Value = (user.Name == null) ? "" : user.Name;

                    myCommand.Parameters.Add("@compteur", System.Data.SqlDbType.Int).Value = user.compteur;
                    myCommand.Parameters.Add("@Centre", System.Data.SqlDbType.NVarChar, 255).Value = (user.Centre == null) ? "" : user.Centre;
                    myCommand.Parameters.Add("@Designation", System.Data.SqlDbType.NVarChar, 255).Value = (user.Designation == null) ? "" : user.Designation;

                    // These assignments change the caller's object: after the call, the six fields
                    // that were null hold empty strings. Because of them, the null checks in the
                    // parameter lines below always take the non-null branch.
                    if (user.Centre1 == null)
                        user.Centre1 = "";
                    if (user.fermetures == null)
                        user.fermetures = "";
                    if (user.jour == null)
                        user.jour = "";
                    if (user.horaire == null)
                        user.horaire = "";
                    if (user.specialite == null)
                        user.specialite = "";
                    if (user.telephone == null)
                        user.telephone = "";

                    myCommand.Parameters.Add("@Centre1", SqlDbType.NVarChar,255).Value = (user.Centre1 == null) ? "" : user.Centre1;
                    // Size -1 maps to nvarchar(max), so fermetures, jour and horaire have no
                    // length cap, while Centre1, specialite and telephone are capped at 255.
                    myCommand.Parameters.Add("@fermetures", SqlDbType.NVarChar, -1).Value = (user.fermetures == null) ? "" : user.fermetures;
                    myCommand.Parameters.Add("@jour", SqlDbType.NVarChar, -1).Value = (user.jour == null) ? "" : user.jour;
                    myCommand.Parameters.Add("@horaire", SqlDbType.NVarChar, -1).Value = (user.horaire == null) ? "" : user.horaire;
                    myCommand.Parameters.Add("@specialite", SqlDbType.NVarChar, 255).Value = (user.specialite == null) ? "" : user.specialite;
                    myCommand.Parameters.Add("@telephone", SqlDbType.NVarChar, 255).Value = (user.telephone == null) ? "" : user.telephone;
                   
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                this.error = e.Message;
                // The row may be unchanged after a failure; only the error field and the log
                // record it.
                this.AjouteDebugSQL("GCMSiteUpdateSQL: error:" + this.error);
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

        } // GCMSiteUpdateSQL


        /// <summary>
        /// Deletes every row in GCMSites with no filter. GCMSiteUsers links that point at those
        /// sites are left in place, and getGCMSites1SQL skips them because their lookups return
        /// null.
        /// </summary>
        public void GCMSiteDeleteAllSQL()
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string SQLText;
                    SqlCommand myCommand;
                    SQLText = "DELETE FROM GCMSites;";

                    myCommand = new SqlCommand(SQLText);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                this.error = e.Message;
                this.AjouteDebugSQL(" GCMSiteDeleteAllSQL: error:" + this.error);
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

        } // GCMSiteDeleteAllSQL


        /// <summary>
        /// Deletes only the site whose compteur equals id. A missing id deletes nothing and reports
        /// no error, and links in GCMSiteUsers to that site are left as they are.
        /// </summary>
        public void GCMSiteDeleteSQL(Int32 id)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string SQLText;
                    SqlCommand myCommand;
                    SQLText = "DELETE FROM GCMSites WHERE (((GCMSites.compteur)=@id));";

                    myCommand = new SqlCommand(SQLText);
                    myCommand.Connection = myConnection;
                    myCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                this.error = e.Message;
                this.AjouteDebugSQL(" GCMSiteDeleteSQ: error:" + this.error);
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

        } // GCMSiteDeleteSQL


        /// <summary>
        /// Inserts a site and writes the new identity value back into user.compteur, so the
        /// caller's object can then be passed to GCMSiteUpdateSQL. Null string fields are stored as
        /// empty strings, and the six optional ones are also set to empty strings on the caller's
        /// object.
        /// </summary>
        public void GCMSiteAddSQL(GCMSite user)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string SQLText;
                    SqlCommand myCommand;
                    // An empty Name returns before any insert and leaves compteur unchanged. A
                    // null Name does not meet this test and is inserted as an empty string.
                    if (user.Name == "")
                    {
                        // Returning inside try still runs finally, so the connection opened above
                        // is closed.
                        return;
                    }
                    SQLText = "INSERT INTO GCMSites([Name],[Centre],[Designation],[Centre1],[fermetures],[jour],[specialite],[horaire],[telephone]) VALUES (";
                    SQLText += "@Name,";
                    SQLText += "@Centre,";
                    SQLText += "@Designation,";
                    SQLText += "@Centre1,";
                    SQLText += "@fermetures,";
                    SQLText += "@jour,";
                    SQLText += "@specialite,";
                    SQLText += "@horaire,";
                    SQLText += "@telephone);";

                    myCommand = new SqlCommand(SQLText);
                    
                    myCommand.Parameters.Add("@Name", System.Data.SqlDbType.NVarChar, 255).Value = (user.Name == null) ? "" : user.Name;

                    myCommand.Parameters.Add("@Centre", System.Data.SqlDbType.NVarChar, 255).Value = (user.Centre == null) ? "" : user.Centre;
                    myCommand.Parameters.Add("@Designation", System.Data.SqlDbType.NVarChar, 255).Value = (user.Designation == null) ? "" : user.Designation;

                    // As in GCMSiteUpdateSQL, null fields on the caller's object become empty
                    // strings.
                    if (user.Centre1 == null)
                        user.Centre1 = "";
                    if (user.fermetures == null)
                        user.fermetures = "";
                    if (user.jour == null)
                        user.jour = "";
                    if (user.horaire == null)
                        user.horaire = "";
                    if (user.specialite == null)
                        user.specialite = "";
                    if (user.telephone == null)
                        user.telephone = "";

                    myCommand.Parameters.Add("@Centre1", System.Data.SqlDbType.NVarChar, 255).Value = (user.Centre1 == null) ? "" : user.Centre1;
                    // Size -1 (nvarchar(max)) for fermetures, jour and horaire; the other text
                    // columns use 255 and longer values are cut when sent.
                    myCommand.Parameters.Add("@fermetures", System.Data.SqlDbType.NVarChar, -1).Value = (user.fermetures == null) ? "" : user.fermetures;
                    myCommand.Parameters.Add("@jour", System.Data.SqlDbType.NVarChar, -1).Value = (user.jour == null) ? "" : user.jour;
                    myCommand.Parameters.Add("@horaire", System.Data.SqlDbType.NVarChar, -1).Value = (user.horaire == null) ? "" : user.horaire;
                    myCommand.Parameters.Add("@specialite", System.Data.SqlDbType.NVarChar, 255).Value = (user.specialite == null) ? "" : user.specialite;
                    myCommand.Parameters.Add("@telephone", System.Data.SqlDbType.NVarChar, 255).Value = (user.telephone == null) ? "" : user.telephone;

                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                    // recuperation de l'id l'insert

                    SQLText = "Select @@Identity";
                    // The same command and connection are reused because @@Identity is scoped to
                    // the session. The insert's parameters stay attached, and the SELECT ignores
                    // them.
                    myCommand.CommandText = SQLText;

                    // @@Identity comes back as a numeric value, hence Convert.ToInt32. If the
                    // insert threw, this line is never reached and compteur keeps its old value.
                    user.compteur = Convert.ToInt32(myCommand.ExecuteScalar());
                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                this.error = e.Message;
                this.AjouteDebugSQL(" GCMSiteAddSQL: error:" + this.error);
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

        } // GCMSiteAddSQL


        //==========================================
        // Création de la version 4
        //==========================================

        public List<GCMSiteUser> getGCMSiteUsersSQL(int idSite, int id)
        {
            // Returns the links of site idSite when id is 0. Otherwise it returns the link whose
            // compteur equals id, and idSite is then ignored. For example, (5, 0) returns every
            // link of site 5, while (5, 12) returns link 12 whatever its site. Returns an empty
            // list on no match or on error.
            List<GCMSiteUser> l = new List<GCMSiteUser>();

            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string SQLText;
                    SqlCommand command;
                    if (id == 0)
                    {
                        SQLText = "SELECT * FROM GCMSiteUsers WHERE (((GCMSiteUsers.idSite)=@idSite));";
                        command = new SqlCommand(SQLText);
                        command.Connection = myConnection;

                        command.Parameters.Add("@idSite", System.Data.SqlDbType.Int).Value = idSite;
                    }
                    else
                    {
                        SQLText = "SELECT * FROM GCMSiteUsers WHERE (((GCMSiteUsers.compteur)=@id));";
                        command = new SqlCommand(SQLText);
                        command.Connection = myConnection;
                        command.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                    }


                    // table GCMSiteUsers
                    SqlDataReader found = (SqlDataReader)command.ExecuteReader();
                    while (found.Read())
                    {
                        GCMSiteUser item = new GCMSiteUser();

                        // id 
                        if (!found.IsDBNull(0))
                        {
                            item.compteur = found.GetInt32(0);
                        }

                        // id du site
                        if (!found.IsDBNull(1))
                        {
                            item.idSite = found.GetInt32(1);
                        }

                        // id de l'utilisateur
                        if (!found.IsDBNull(2))
                        {
                            item.idUser = found.GetInt32(2);
                        }

                        // Columns are read by position 0 to 2; a null column leaves the field at
                        // its default of 0.
                        l.Add(item);

                    }

                    found.Close();
                    found.Dispose();
                    command.Dispose();
                }

            }
            catch (Exception e)
            {
                error = e.Message;
                this.AjouteDebugSQL("getGCMSiteUsersSQL: error=" + error);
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

            return l;
        } // getGCMSiteUsersSQL

        /// <summary>
        /// Rewrites idSite and idUser of the link whose compteur equals user.compteur; a missing id
        /// changes nothing and reports no error. Nothing here checks that the site or the user
        /// exists.
        /// </summary>
        public void GCMSiteUserUpdateSQL(GCMSiteUser user)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string SQLText;
                    SqlCommand myCommand;
                    SQLText = "UPDATE GCMSiteUsers SET GCMSiteUsers.[idSite]=@idSite,GCMSiteUsers.[idUser]=@idUser WHERE ((GCMSiteUsers.compteur)=@compteur);";
                    myCommand = new SqlCommand(SQLText);

                    myCommand.Parameters.Add("@idSite", System.Data.SqlDbType.Int).Value = user.idSite;
                    myCommand.Parameters.Add("@idUser", System.Data.SqlDbType.Int).Value = user.idUser;
                    myCommand.Parameters.Add("@compteur", System.Data.SqlDbType.Int).Value = user.compteur;
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                this.error = e.Message;
                this.AjouteDebugSQL("GCMSiteUserUpdateSQL: error:" + this.error);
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

        } // GCMSiteUserUpdateSQL

        /// <summary>
        /// Removes every site-user link; after this, getGCMSites1SQL returns an empty list for
        /// every user.
        /// </summary>
        public void GCMSiteUserDeleteAllSQL()
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string SQLText;
                    SqlCommand myCommand;
                    SQLText = "DELETE FROM GCMSiteUsers;";

                    myCommand = new SqlCommand(SQLText);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                this.error = e.Message;
                this.AjouteDebugSQL(" GCMSiteUserDeleteAllSQL: error:" + this.error);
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

        } // GCMSiteUserDeleteAllSQL


        /// <summary>
        /// Deletes one link by its compteur, not by site or user id; a missing id deletes nothing
        /// and reports no error.
        /// </summary>
        public void GCMSiteUserDeleteSQL(Int32 id)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string SQLText;
                    SqlCommand myCommand;
                    SQLText = "DELETE FROM GCMSiteUsers WHERE (((GCMSiteUsers.compteur)=@id));";

                    myCommand = new SqlCommand(SQLText);
                    myCommand.Connection = myConnection;
                    myCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                this.error = e.Message;
                this.AjouteDebugSQL(" GCMSiteUserDeleteSQ: error:" + this.error);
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

        } // GCMSiteUserDeleteSQL


        /// <summary>
        /// Inserts a site-user link and writes the new identity into user.compteur. There is no
        /// duplicate check, so adding the same pair twice makes getGCMSites1SQL return that site
        /// twice for the user.
        /// </summary>
        public void GCMSiteUserAddSQL(GCMSiteUser user)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string SQLText;
                    SqlCommand myCommand;

                    SQLText = "INSERT INTO GCMSiteUsers([idSite],[idUser]) VALUES (@idSite,@idUser);";

                    myCommand = new SqlCommand(SQLText);
                    myCommand.Parameters.Add("@idSite", System.Data.SqlDbType.Int).Value = user.idSite;
                    myCommand.Parameters.Add("@idUser", System.Data.SqlDbType.Int).Value = user.idUser;

                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                    // recuperation de l'id l'insert

                    SQLText = "Select @@Identity";
                    // Reuses the command on the same session so @@Identity returns the id
                    // generated by the insert just above.
                    myCommand.CommandText = SQLText;

                    // If the insert throws, this line is never reached and compteur keeps its
                    // previous value.
                    user.compteur = Convert.ToInt32(myCommand.ExecuteScalar());
                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                this.error = e.Message;
                this.AjouteDebugSQL(" GCMSiteUserAddSQL: error:" + this.error);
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

        } // GCMSiteUserAddSQL



        //==========================================
        // Création de la version 3
        //==========================================

        // récupération des parametres des capteurs (batterie/ ouvert ou non / etc...)
        public List<capteur> getCapteursSQL(int site,int mode)
        {
            // With mode 0, site is matched against batID and every matching sensor is returned
            // sorted by name. With any other mode, site is matched against the sensor's compteur,
            // giving at most one sensor. For example, (4, 0) lists all sensors with batID 4, and
            // (4, 1) returns only sensor 4. Columns 0 to 18 are read by position, and null columns
            // keep the capteur defaults.
            List<capteur> l = new List<capteur>();
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string SQLText;
                    if (mode == 0)
                    {
                        SQLText = "SELECT * FROM capteurs WHERE ((capteurs.batID)=@site) ORDER BY capteurs.name;";
                    } else
                    {
                        SQLText = "SELECT * FROM capteurs WHERE ((capteurs.compteur)=@site);";
                    }
                    SqlCommand command = new SqlCommand(SQLText);
                    command.Connection = myConnection;
                    // The same @site parameter serves both queries; only the column it is compared
                    // with changes with mode.
                    command.Parameters.Add("@site", System.Data.SqlDbType.Int).Value = site;

                    // table capteurs
                    SqlDataReader found = (SqlDataReader)command.ExecuteReader();
                    while (found.Read())
                    {
                        capteur item = new capteur ();
                        if (!found.IsDBNull(0))
                        {
                            // Column 0 is stored in id, and capteurUpdateSQL uses id as the
                            // compteur in its WHERE clause, so reading a sensor, editing it and
                            // updating it targets the same row.
                            item.id = found.GetInt32(0);
                        }
                        if (!found.IsDBNull(1))
                        {
                            item.IEEE = found.GetString(1);
                        }

                        if (!found.IsDBNull(2))
                        {
                            item.name = found.GetString(2);
                        }
                        if (!found.IsDBNull(3))
                        {
                            item.batID = found.GetInt32(3);
                        }
                        if (!found.IsDBNull(4))
                        {
                            item.roomID = found.GetInt32(4);
                        }
                        if (!found.IsDBNull(5))
                        {
                            // bat, batDate, occupancy, occupancyDate and lastMessage are read
                            // here, but capteurUpdateSQL never writes them, so those columns are
                            // changed only outside this code.
                            item.bat = found.GetInt32(5);
                        }
                        if (!found.IsDBNull(6))
                        {
                            item.batDate = found.GetDateTime(6);
                        }
                        if (!found.IsDBNull(7))
                        {
                            item.occupancy = found.GetInt32(7);
                        }
                        if (!found.IsDBNull(8))
                        {
                            item.occupancyDate = found.GetDateTime(8);
                        }
                        if (!found.IsDBNull(9))
                        {
                            item.lastMessage = found.GetDateTime(9);
                        }
                        if (!found.IsDBNull(10))
                        {
                            item.Param1 = found.GetString(10);
                        }
                        if (!found.IsDBNull(11))
                        {
                            item.Param2 = found.GetString(11);
                        }
                        if (!found.IsDBNull(12))
                        {
                            item.Param3 = found.GetString(12);
                        }
                        if (!found.IsDBNull(13))
                        {
                            item.Param4 = found.GetString(13);
                        }
                        if (!found.IsDBNull(14))
                        {
                            item.Param5 = found.GetString(14);
                        }
                        if (!found.IsDBNull(15))
                        {
                            item.Flags = found.GetInt32(15);
                        }
                        if (!found.IsDBNull(16))
                        {
                            item.ctype = found.GetInt32(16);
                        }
                        if (!found.IsDBNull(17))
                        {
                            // ipx800ID and ipx800Port are written back unchanged by
                            // capteurUpdateSQL along with the other settings.
                            item.ipx800ID = found.GetInt32(17);
                        }
                        if (!found.IsDBNull(18))
                        {
                            item.ipx800Port = found.GetInt32(18);
                        }
                        l.Add(item);

                    }

                    found.Close();
                    found.Dispose();
                    command.Dispose();
                }

            }
            catch (Exception e)
            {
                error = e.Message;
                // Returns an empty list or the rows read so far on error; the cause is only in the
                // error field.
                AjouteDebugSQL("getcapteursSQL: error=" + error);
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

            return l;
        } // getcapteursSQL

        /// <summary>
        /// Opens a write connection, delegates to the overload that takes a connection, then closes
        /// it. That overload catches its own errors, so this catch only sees failures in creating
        /// or opening the connection.
        /// </summary>
        public void capteurUpdateSQL(capteur user)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    this.capteurUpdateSQL(myConnection, user);
                }
            }
            catch (Exception e)
            {
                this.error = e.Message;
                this.AjouteDebugSQL("capteurUpdateSQL: error:" + this.error);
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

        } // capteurUpdateSQL
        /// <summary>
        /// Updates the sensor whose compteur equals user.id on a connection the caller has already
        /// opened, and leaves that connection open. It sets 13 columns; bat, batDate, occupancy,
        /// occupancyDate and lastMessage are not in the SET list and keep their stored values. Null
        /// strings are sent as empty strings without changing the caller's object.
        /// </summary>
        public void capteurUpdateSQL(SqlConnection myConnection, capteur user)
        {

            try
            {
                string SQLText;
                SqlCommand myCommand;

          
                    SQLText = "UPDATE capteurs SET capteurs.[IEEE]=@IEEE,capteurs.[name]=@name,capteurs.[batID]=@batID,capteurs.[roomID]=@roomID,capteurs.[Param1]=@Param1,capteurs.[Param2]=@Param2,capteurs.[Param3]=@Param3,capteurs.[Param4]=@Param4,capteurs.[Param5]=@Param5,capteurs.[flags]=@flags,capteurs.[ctype]=@ctype,capteurs.[ipx800ID]=@ipx800ID,capteurs.[ipx800Port]=@ipx800Port WHERE ((capteurs.compteur)=@id);";
                    // Logs the SQL text on every call; this is the parameter names only, not the
                    // values.
                    this.AjouteDebugSQL("capteurUpdateCE:" + SQLText);
                    myCommand = new SqlCommand(SQLText);

                    myCommand.Parameters.Add("@IEEE", System.Data.SqlDbType.NVarChar, 255).Value = (user.IEEE == null) ? "" : user.IEEE;
                    myCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = (user.name == null) ? "" : user.name;
                    myCommand.Parameters.Add("@batID", System.Data.SqlDbType.Int).Value = user.batID;
                    myCommand.Parameters.Add("@roomID", System.Data.SqlDbType.Int).Value = user.roomID;

                    // Size -1 makes Param1 to Param5 nvarchar(max), so they have no length cap;
                    // IEEE and name are capped at 255.
                    myCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, -1).Value = (user.Param1 == null) ? "" : user.Param1;
                    myCommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, -1).Value = (user.Param2 == null) ? "" : user.Param2;
                    myCommand.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, -1).Value = (user.Param3 == null) ? "" : user.Param3;
                    myCommand.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, -1).Value = (user.Param4 == null) ? "" : user.Param4;
                    myCommand.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, -1).Value = (user.Param5 == null) ? "" : user.Param5;
                    // The Flags property is written to the column named flags.
                    myCommand.Parameters.Add("@flags", System.Data.SqlDbType.Int).Value = user.Flags;
                    myCommand.Parameters.Add("@ctype", System.Data.SqlDbType.Int).Value = user.ctype;
                    myCommand.Parameters.Add("@ipx800ID", System.Data.SqlDbType.Int).Value = user.ipx800ID;
                    myCommand.Parameters.Add("@ipx800Port", System.Data.SqlDbType.Int).Value = user.ipx800Port;
                    // user.id selects the row; if no sensor has that compteur, the update affects
                    // nothing and reports no error.
                    myCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = user.id;
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                

            }
            catch (Exception e)
            {
                this.error = e.Message;
                this.AjouteDebugSQL("capteurUpdateCE error:" + this.error);
            }


        } // capteurUpdateSQL

        /// <summary>
        /// Deletes one sensor by compteur on a connection the caller has opened and keeps open. A
        /// missing id deletes nothing and reports no error.
        /// </summary>
        public void capteurDeleteSQL(SqlConnection myConnection, int id)
        {

            try
            {
                string SQLText;
                SqlCommand myCommand;
                SQLText = "DELETE FROM capteurs WHERE (((capteurs.compteur)=@id));";

                myCommand = new SqlCommand(SQLText);
                myCommand.Connection = myConnection;
                myCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
            }
            catch (Exception e)
            {
                this.error = e.Message;
                // The log text here begins with 'duration of SQL:' followed by the exception
                // message.
                this.AjouteDebugSQL("capteurDeleteSQL: duration of SQL: " + e.Message);
            }

        } // capteurDeleteSQL

        /// <summary>
        /// Deletes every sensor whose batID equals id, the same filter getCapteursSQL uses in mode
        /// 0, so id here is a batID and not a sensor compteur. It runs on the caller's open
        /// connection.
        /// </summary>
        public void capteurDeleteAllSQL(SqlConnection myConnection, int id)
        {

            try
            {
                string SQLText;
                SqlCommand myCommand;
                SQLText = "DELETE FROM capteurs WHERE (((capteurs.batID)=@id));";

                myCommand = new SqlCommand(SQLText);
                myCommand.Connection = myConnection;
                myCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
            }
            catch (Exception e)
            {
                this.error = e.Message;
                this.AjouteDebugSQL("capteurDeleteAllSQL error:" + e.Message);
            }

        } // capteurDeleteAllSQL


        /// <summary>
        /// Opens a write connection, lets the overload that takes a connection insert the sensor,
        /// then closes the connection and returns the id that overload gave back. If opening the
        /// connection or that call throws, the result stays 0 and the failure is logged under the
        /// label capteurUpdateSQL.
        /// </summary>
        public int capteurAddSQL(capteur user)
        {
            // 0 is returned when no id is obtained, so callers can test for 0 before using the new
            // sensor id.
            int NewID = 0;
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    NewID = this.capteurAddSQL(myConnection, user);
                }
            }
            catch (Exception e)
            {
                this.error = e.Message;
                this.AjouteDebugSQL("capteurUpdateSQL: error:" + this.error);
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

            return NewID;
        } // capteurAddSQL
    }
}
