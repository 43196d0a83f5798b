/*
 * Stores and reads saved user profiles (userProfiles), server licence records (Serveurs) and each
 * company's tree of schedule levels (ScheduleLevels) with their schedules (Schedules) in SQL
 * Server. Each public method opens its own SqlConnection and closes it in a finally block. Reads
 * go through myConnectionStringRead and writes through myConnectionString. Exceptions are caught,
 * their message is kept in the shared error field and passed to AjouteDebugSQL, and the method
 * returns its default result. A level row's level column holds its parent's compteur, with 0
 * marking the root. Deleting a level walks that link recursively on one shared connection.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using System.Data.SqlClient;

using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.BZip2;
using ICSharpCode.SharpZipLib.Tar;
using System.Data;

namespace QuaviZo.sources {
    public partial class TVToolsLocalDatabase {

        /****************************************   TVTUserProfilePersonalise   ***************************************************/

        public List<TVTUserProfilePersonalise> getTVTUserProfilePersonaliseListSQL() {
            // Returns every saved profile sorted by profileName, one object per row. The list is
            // empty when the table is empty or when opening fails, and a failure part way through
            // the read returns the rows collected so far.
            List<TVTUserProfilePersonalise> sl = new List<TVTUserProfilePersonalise>();
            SqlConnection myConnection = null;
            try {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null) {
                    myConnection.Open();
                    // SELECT * is read by position below, so the code depends on compteur, profile
                    // and profileName being the first three columns in that order; reordering the
                    // table would put values in the wrong properties or make GetInt32 throw.
                    string strCommand = "SELECT * FROM userProfiles ORDER BY userProfiles.profileName;";
                    SqlCommand command = new SqlCommand(strCommand);
                    command.Connection = myConnection;
                    SqlDataReader reader = command.ExecuteReader();
                    while (reader.Read()) {
                        TVTUserProfilePersonalise p = new TVTUserProfilePersonalise();
                        // A NULL column is skipped rather than read, because GetInt32 and
                        // GetString throw on NULL; the property then keeps the value the new
                        // object starts with.
                        if (!reader.IsDBNull(0)) {
                            p.Compteur = reader.GetInt32(0);
                        }
                        if (!reader.IsDBNull(1)) {
                            p.Profile = reader.GetString(1);
                        }
                        if (!reader.IsDBNull(2)) {
                            p.ProfileName = reader.GetString(2);
                        }
                        sl.Add(p);
                    }
                    reader.Close();
                    reader.Dispose();
                    command.Dispose();
                }
            }
            catch (Exception ex) {
                // The exception does not leave the method: callers get the list as built so far
                // and must look at error to tell a failure from an empty table.
                error = ex.Message;
                AjouteDebugSQL("getTVTUserProfilePersonaliseListCE error=" + error);
            }
            finally {
                // State is checked because the constructor can succeed while Open fails, leaving a
                // closed connection that still has to be disposed.
                if (myConnection != null) {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }

            return sl;
        }
		/// <summary>
		/// Overwrites profile and profileName of the row whose compteur equals sl.Compteur. If no
		/// row matches, nothing changes and no error is reported. Null strings are stored as empty
		/// strings, so a NULL never gets written through this method.
		/// </summary>
		public void TVTUserProfilePersonaliseUpdateProfileSQL(TVTUserProfilePersonalise sl) {
			SqlConnection myConnection = null;
			try
			{
				myConnection = new SqlConnection(myConnectionString);
				if (myConnection != null)
				{
					myConnection.Open();
					string strCommand = "UPDATE userProfiles SET userProfiles.[profile]=@profile,userProfiles.[profileName]=@profileName";
					strCommand += " WHERE ((userProfiles.compteur)=@compteur);";

					SqlCommand command = new SqlCommand(strCommand);

					command.Parameters.Add("@compteur", SqlDbType.Int).Value = sl.Compteur;

					// Size -1 maps the parameter to nvarchar(max), so profile text of any length
					// is sent whole.
					command.Parameters.Add("@profile", SqlDbType.NVarChar, -1).Value = (sl.Profile == null ? "" : sl.Profile);
					command.Parameters.Add("@profileName", SqlDbType.NVarChar, -1).Value = (sl.ProfileName == null ? "" : sl.ProfileName);
						
					command.Connection = myConnection;

					command.ExecuteNonQuery();
                    command.Dispose();
				}
			}
			catch (Exception ex)
			{
				error = ex.Message;
				AjouteDebugSQL("TVTUserProfilePersonaliseUpdateProfileCE error=" + error);
			}
			finally
			{
				if (myConnection != null)
				{
					if (myConnection.State == ConnectionState.Open)
						myConnection.Close();
					myConnection.Dispose();
				}
			}
		}
		/// <summary>
		/// Inserts a profile row and returns its generated compteur, or 0 when the insert or the
		/// identity lookup fails, so a caller can treat 0 as "not created".
		/// </summary>
		public int TVTUserProfilePersonaliseAddProfileSQL(string profile, string profileName) {
			int id = 0;
			SqlConnection myConnection = null;
			try
			{
				myConnection = new SqlConnection(myConnectionString);
				if (myConnection != null)
				{
					myConnection.Open();
					string strCommand = "INSERT INTO userProfiles([profile],[profileName]) VALUES (";
					strCommand += "@profile,";
					strCommand += "@profileName);";

					SqlCommand command = new SqlCommand(strCommand);
						
					command.Parameters.Add("@profile", SqlDbType.NVarChar, -1).Value = (profile == null ? "" : profile);
					command.Parameters.Add("@profileName", SqlDbType.NVarChar, -1).Value = (profileName == null ? "" : profileName);
						
					command.Connection = myConnection;
					
					command.ExecuteNonQuery();
					
					// The same command and open connection are reused because @@Identity is scoped
					// to the session and returns the identity value produced by the insert just
					// run; the leftover parameters are not referenced by this text.
					strCommand = "Select @@Identity";
		            
					command.CommandText = strCommand;
					// @@Identity comes back as a decimal, which is why Convert.ToInt32 is used
					// rather than a cast; a returned 57 becomes the int 57.
					id = Convert.ToInt32(command.ExecuteScalar());
					
					command.Dispose();
				}
			}
			catch (Exception ex)
			{
				error = ex.Message;
				AjouteDebugSQL("TVTUserProfilePersonaliseAddProfileCE error=" + error);
			}
			finally
			{
				if (myConnection != null)
				{
					if (myConnection.State == ConnectionState.Open)
						myConnection.Close();
					myConnection.Dispose();
				}
			}
			return id;
		}
		/// <summary>
		/// Deletes the profile whose compteur equals id; an id with no matching row affects nothing
		/// and raises no error.
		/// </summary>
		public void TVTUserProfilePersonaliseDeleteSQL(int id) {
			SqlConnection myConnection = null;
			try
			{
				myConnection = new SqlConnection(myConnectionString);
				if (myConnection != null)
				{
					myConnection.Open();
					string strCommand = "DELETE FROM userProfiles WHERE (((userProfiles.compteur)=@id));";
						SqlCommand command = new SqlCommand(strCommand);
						command.Connection = myConnection;
						command.Parameters.Add("@id", SqlDbType.Int).Value = id;
						command.ExecuteNonQuery();
                        command.Dispose();
				}
			}
			catch (Exception ex)
			{
				error = ex.Message;
				AjouteDebugSQL("TVTUserProfilePersonaliseDeleteCE error=" + error);
			}
			finally
			{
				if (myConnection != null)
				{
					if (myConnection.State == ConnectionState.Open)
						myConnection.Close();
					myConnection.Dispose();
				}
			}
		}

        /****************************************   SLicense   ***************************************************/

        public List<SLicense> getSLicenseListSQL() {
            // Returns all licence rows sorted by Company, mapped by column position 0 to 6
            // (compteur, Company, key1, key2, URL, LastConnexion, Problem). NULL columns keep the
            // new object's defaults, and a failure returns the rows read so far.
            List<SLicense> sl = new List<SLicense>();
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string strCommand = "SELECT * FROM Serveurs ORDER BY Serveurs.Company;";
                    SqlCommand command = new SqlCommand(strCommand);
                    command.Connection = myConnection;
                    SqlDataReader reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        SLicense p = new SLicense();
                        if (!reader.IsDBNull(0))
                        {
                            p.compteur = reader.GetInt32(0);
                        }
                        if (!reader.IsDBNull(1))
                        {
                            p.Company = reader.GetString(1);
                        }
                        if (!reader.IsDBNull(2))
                        {
                            p.key1 = reader.GetString(2);
                        }
                        if (!reader.IsDBNull(3))
                        {
                            p.key2 = reader.GetString(3);
                        }
                        if (!reader.IsDBNull(4))
                        {
                            p.URL = reader.GetString(4);
                        }
                        if (!reader.IsDBNull(5))
                        {
                            // LastConnexion is read with GetString, so the read only succeeds
                            // while that column holds character data; any other type throws here
                            // and ends the loop through the catch.
                            p.LastConnexion = reader.GetString(5);
                        }
                        if (!reader.IsDBNull(6))
                        {
                            p.Problem = reader.GetInt32(6);
                        }

                        sl.Add(p);
                    }
                    reader.Close();
                    reader.Dispose();
                    command.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("getSLicenseListCE error=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }

            return sl;
        }
        /// <summary>Update SLicense.</summary>
        public void SLicenseUpdateProfileSQL(SLicense sl) {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // Only Company, key1, key2, URL and Problem are written. LastConnexion is not
                    // part of this statement, so a value changed on sl is not saved by this
                    // method.
                    string strCommand = "UPDATE Serveurs SET Serveurs.[Company]=@Company,Serveurs.[key1]=@key1";
                    strCommand += ",Serveurs.[key2]=@key2,Serveurs.[URL]=@URL,Serveurs.[Problem]=@Problem";
                    strCommand += " WHERE ((Serveurs.compteur)=@compteur);";

                    SqlCommand command = new SqlCommand(strCommand);

                    // Parameters are bound by name, so the order in which they are added does not
                    // have to follow their order in the SQL text.
                    command.Parameters.Add("@Problem", SqlDbType.Int).Value = sl.Problem;
                    command.Parameters.Add("@compteur", SqlDbType.Int).Value = sl.compteur;
                    
                    command.Parameters.Add("@Company", SqlDbType.NVarChar, -1).Value = (sl.Company == null ? "" : sl.Company);
                    command.Parameters.Add("@key1", SqlDbType.NVarChar, -1).Value = (sl.key1 == null ? "" : sl.key1);
                    command.Parameters.Add("@key2", SqlDbType.NVarChar, -1).Value = (sl.key2 == null ? "" : sl.key2);
                    command.Parameters.Add("@URL", SqlDbType.NVarChar, -1).Value = (sl.URL == null ? "" : sl.URL);

                    command.Connection = myConnection;

                    command.ExecuteNonQuery();
                    command.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("SLicenseUpdateProfileCE error=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }
        public int SLicenseAddProfileSQL(string company, string key1) {
            int id = 0;
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string strCommand = "INSERT INTO Serveurs([Company],[key1]) VALUES (";
                    strCommand += "@company,";
                    strCommand += "@key1);";

                    SqlCommand command = new SqlCommand(strCommand);

                    command.Parameters.Add("@company", SqlDbType.NVarChar, -1).Value = (company == null ? "" : company);
                    command.Parameters.Add("@key1", SqlDbType.NVarChar, -1).Value = (key1 == null ? "" : key1);

                    command.Connection = myConnection;

                    command.ExecuteNonQuery();

                    strCommand = "Select @@Identity";

                    command.CommandText = strCommand;
                    id = Convert.ToInt32(command.ExecuteScalar());

                    command.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("SLicenseAddProfileCE error=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return id;
        }
        /// <summary>
        /// Removes the licence row whose compteur equals id; nothing in other tables is touched.
        /// </summary>
        public void SLicenseDeleteSQL(int id) {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string strCommand = "DELETE FROM Serveurs WHERE (((Serveurs.compteur)=@id));";
                    SqlCommand command = new SqlCommand(strCommand);
                    command.Connection = myConnection;
                    command.Parameters.Add("@id", SqlDbType.Int).Value = id;
                    command.ExecuteNonQuery();
                    command.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("SLicenseDeleteCE error=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        /****************************************   ScheduleLevels   ***************************************************/



        /// <summary>Retourne la liste des Schedules Levels.</summary>
        public List<ScheduleLevels> getScheduleLevelsListSQL(int company_ID, TVTUser user, int id=0, int mode=0, string textToSearch="") {
            // Runs one of three queries, all limited to company_ID. With id 0 it returns every
            // level ordered by compteur. With a nonzero id and mode 1 it returns the levels whose
            // level column equals id, which are the direct children of that level. With a nonzero
            // id and any other mode it returns the single level whose compteur is id.
            List<ScheduleLevels> sl = new List<ScheduleLevels>();
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string strCommand;
                    SqlCommand command;
                    if (id == 0)
                    {
                         strCommand = "SELECT * FROM ScheduleLevels WHERE (((ScheduleLevels.company_ID)=@company_ID)) ORDER BY ScheduleLevels.compteur;";
                         command = new SqlCommand(strCommand);
                        command.Connection = myConnection;
                        command.Parameters.Add("@company_ID", SqlDbType.Int).Value = company_ID;
                    }
                    else {
                        switch (mode) {
                            case 1: strCommand = "SELECT * FROM ScheduleLevels WHERE (((ScheduleLevels.company_ID)=@company_ID) AND ((ScheduleLevels.level)=@id));";
                                 command = new SqlCommand(strCommand);
                                command.Connection = myConnection;
                                command.Parameters.Add("@company_ID", SqlDbType.Int).Value = company_ID;
                                command.Parameters.Add("@id", SqlDbType.Int).Value = id;
                                break;
                            default: strCommand = "SELECT * FROM ScheduleLevels WHERE (((ScheduleLevels.company_ID)=@company_ID) AND ((ScheduleLevels.compteur)=@compteur));";
                                 command = new SqlCommand(strCommand);
                                command.Connection = myConnection;
                                command.Parameters.Add("@company_ID", SqlDbType.Int).Value = company_ID;
                                command.Parameters.Add("@compteur", SqlDbType.Int).Value = id;
                                break;
                        }

                    }
                    
                    // The columns are read by position: compteur, level, name, description,
                    // company_ID, paramSL, paramSL1, masterLevel and FlagsWA, in that order.
                    SqlDataReader reader = command.ExecuteReader();

                    while (reader.Read())
                    {
                        ScheduleLevels p = new ScheduleLevels();

                        if (!reader.IsDBNull(0))
                        {
                            p.compteur = reader.GetInt32(0);
                        }

                        if (!reader.IsDBNull(1))
                        {
                            p.level = reader.GetInt32(1);
                        }

                        if (!reader.IsDBNull(2))
                        {
                            p.name = reader.GetString(2);
                        }

                        if (!reader.IsDBNull(3))
                        {
                            p.description = reader.GetString(3);
                        }

                        if (!reader.IsDBNull(4))
                        {
                            p.company_ID = reader.GetInt32(4);
                        }

                        if (!reader.IsDBNull(5))
                        {
                            p.paramSL = reader.GetString(5);
                        }

                        if (!reader.IsDBNull(6))
                        {
                            p.paramSL1 = reader.GetString(6);
                        }

                        if (!reader.IsDBNull(7))
                        {
                            p.masterLevel = reader.GetInt32(7);
                        }

                        if (!reader.IsDBNull(8))
                        {
                            p.FlagsWA = reader.GetInt32(8);
                        }

                        // A non-root row (level not 0) is dropped when the user has a nonzero
                        // headLevel and the row's masterLevel differs from it; a null user or a
                        // headLevel of 0 sees every row. Example: with headLevel 12, a row with
                        // level 5 and masterLevel 12 is kept, one with masterLevel 9 is dropped,
                        // and the root row with level 0 is always kept.
                        bool b = true;
                        if (p.level != 0 && user != null && user.headLevel != 0 && p.masterLevel != user.headLevel) {
                            b = false;
                        }

                        if (b == true)
                        {
                            sl.Add(p);
                        }
                    }
                    reader.Close();
                    reader.Dispose();
                    command.Dispose();

                    // The count is taken after the headLevel filter. Only the company-wide query
                    // (id 0, mode 0) creates a root here: a row named "Master Level" with level 0,
                    // so the caller gets at least one level back. By-id and mode-1 lookups return
                    // their empty list as is.
                    if (sl.Count == 0 && id == 0 && mode == 0)
                    {
                        myConnection.Close();
                        myConnection.Dispose();
                        // The read connection is closed and replaced by one on myConnectionString
                        // because this branch writes; the finally block then closes and disposes
                        // this second connection.
                        myConnection = new SqlConnection(myConnectionString);
                        myConnection.Open();
                        if (myConnection != null)
                        {
                            string query = "INSERT INTO ScheduleLevels([name],[level],[company_ID]) VALUES (@name,@level,@company_ID);";
                            command = new SqlCommand(query);
                            command.Parameters.Add("@name", SqlDbType.NVarChar, -1).Value = "Master Level";
                            command.Parameters.Add("@level", SqlDbType.Int).Value = 0;
                            command.Parameters.Add("@company_ID", SqlDbType.Int).Value = (int)company_ID;
                            command.Connection = myConnection;
                            command.ExecuteNonQuery();
                            query = "Select @@Identity";
                            command.CommandText = query;
                            // The returned object is filled by hand from the inserted values plus
                            // the identity, so masterLevel, paramSL, paramSL1 and FlagsWA keep the
                            // object's defaults instead of being read back from the row.
                            ScheduleLevels pf = new ScheduleLevels();
                            // This compteur is what sub-levels created under the root will store
                            // in their level column.
                            pf.compteur = Convert.ToInt32(command.ExecuteScalar());
                            pf.level = 0;
                            pf.name = "Master Level";
                            pf.description = "";
                            pf.company_ID = (int)company_ID;
                            sl.Add(pf);
                            command.Dispose();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("getScheduleLevelsListCE error=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }

            return sl;
        }

        /// <summary>Rename ScheduleLevels.</summary>
        public void ScheduleLevelsRenameSQL(int id, string name)
        {
            // Renames the level whose compteur equals id without writing an audit record. The name
            // parameter is sized 50, so SqlClient sends at most the first 50 characters of a
            // longer name.
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string strCommand = "UPDATE ScheduleLevels SET ScheduleLevels.[name]=@name WHERE ((ScheduleLevels.compteur)=@compteur);";

                    SqlCommand command = new SqlCommand(strCommand);

                    command.Parameters.Add("@name", SqlDbType.NVarChar, 50).Value = (name == null ? "" : name); ;
                    command.Parameters.Add("@compteur", SqlDbType.Int).Value = id;

                    command.Connection = myConnection;

                    command.ExecuteNonQuery();
                    command.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("ScheduleLevelsRenameCE error=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }
        /// <summary>
        /// Performs the same rename with a 255-character name parameter. When user.Compteur is
        /// nonzero, it then writes an audit record of type 7 on the connection that is still open.
        /// </summary>
        public void ScheduleLevelsRenameSQL(int company_ID, TVTUser user, int id, string name)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string strCommand = "UPDATE ScheduleLevels SET ScheduleLevels.[name]=@name WHERE ((ScheduleLevels.compteur)=@compteur);";

                    SqlCommand command = new SqlCommand(strCommand);

                    command.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = (name == null ? "" : name); ;
                    command.Parameters.Add("@compteur", SqlDbType.Int).Value = id;

                    command.Connection = myConnection;

                    command.ExecuteNonQuery();
                    command.Dispose();

                    // The log is written only after ExecuteNonQuery returned, because an exception
                    // there jumps straight to the catch; with user.Compteur 0 the rename still
                    // happens but leaves no record.
                    if (user.Compteur != 0)
                    {
                        logs l = new logs();
                        l.dt = System.DateTime.Now;
                        l.idElt = id;
                        l.idUser = user.Compteur;
                        l.type = 7;
                        // Param1 holds the action and the new name; renaming to "News" stores
                        // "rename News". Type 7 is shared by the rename, update and updateLevel
                        // records in this class, and only Param1 tells them apart.
                        l.Param1 = "rename " + name;
                        logsInsertSQL(myConnection, l);
                    }
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("ScheduleLevelsRenameSQL error=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Writes the editable fields of a level (name, description, paramSL, paramSL1,
        /// masterLevel, FlagsWA) to the row whose compteur is sl.compteur. The level and company_ID
        /// columns are not written, so moving a level in the tree goes through
        /// ScheduleLevelsUpdateLevelSQL. With idUser nonzero, an audit record "update &lt;name&gt;"
        /// of type 7 follows.
        /// </summary>
        public void ScheduleLevelsUpdateSQL(ScheduleLevels sl, int idUser)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string strCommand = "UPDATE ScheduleLevels SET ScheduleLevels.[name]=@name";
                    strCommand += ",ScheduleLevels.[description]=@description,ScheduleLevels.[paramSL]=@paramSL,ScheduleLevels.[paramSL1]=@paramSL1,ScheduleLevels.[masterLevel]=@masterLevel,ScheduleLevels.[FlagsWA]=@FlagsWA";
                    strCommand += " WHERE ((ScheduleLevels.compteur)=@compteur);";

                    SqlCommand command = new SqlCommand(strCommand);

                    command.Parameters.Add("@compteur", SqlDbType.Int).Value = sl.compteur;
                    command.Parameters.Add("@masterLevel", SqlDbType.Int).Value = sl.masterLevel;
                    command.Parameters.Add("@FlagsWA", SqlDbType.Int).Value = sl.FlagsWA;
                    
                    // The name is sized 50 here, as in the first rename overload, so longer names
                    // are sent cut to 50 characters.
                    command.Parameters.Add("@name", SqlDbType.NVarChar, 50).Value = (sl.name == null ? "" : sl.name);
                    // Only a non-empty description goes through valideLongueur with 255, the same
                    // size as the @description parameter. The result is assigned back to
                    // sl.description before it is bound.
                    if (sl.description != null && sl.description != "") {
                        sl.description = valideLongueur(sl.description, 255);
                    }
                    command.Parameters.Add("@description", SqlDbType.NVarChar, 255).Value = (sl.description == null ? "" : sl.description);
                    command.Parameters.Add("@paramSL", SqlDbType.NVarChar, -1).Value = (sl.paramSL == null ? "" : sl.paramSL);
                    command.Parameters.Add("@paramSL1", SqlDbType.NVarChar, -1).Value = (sl.paramSL1 == null ? "" : sl.paramSL1);
                    command.Connection = myConnection;
                    command.ExecuteNonQuery();
                    command.Dispose();
                    if (idUser != 0)
                    {
                        logs l = new logs();
                        l.dt = System.DateTime.Now;
                        l.idElt = sl.compteur;
                        l.idUser = idUser;
                        l.type = 7;
                        l.Param1 = "update " + sl.name;
                        logsInsertSQL(myConnection, l);
                    }

                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("ScheduleLevelsUpdateCE error=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }

        }
        /// <summary>
        /// Moves a level by rewriting only its level (the parent's compteur) and masterLevel. The
        /// name and other fields are not written, although sl.name is used in the log text.
        /// Children keep pointing at this row's compteur, so they move with it. Their own
        /// masterLevel values are not changed by this statement.
        /// </summary>
        public void ScheduleLevelsUpdateLevelSQL(ScheduleLevels sl, int idUser)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string strCommand = "UPDATE ScheduleLevels SET ScheduleLevels.[level]=@level,ScheduleLevels.[masterLevel]=@masterLevel";
                    strCommand += " WHERE ((ScheduleLevels.compteur)=@compteur);";

                    SqlCommand command = new SqlCommand(strCommand);

                    command.Parameters.Add("@level", SqlDbType.Int).Value = sl.level;
                    command.Parameters.Add("@masterLevel", SqlDbType.Int).Value = sl.masterLevel;
                    command.Parameters.Add("@compteur", SqlDbType.Int).Value = sl.compteur;

                    command.Connection = myConnection;
                    command.ExecuteNonQuery();
                    command.Dispose();
                    if (idUser != 0)
                    {
                        logs l = new logs();
                        l.dt = System.DateTime.Now;
                        l.idElt = sl.compteur;
                        l.idUser = idUser;
                        l.type = 7;
                        // Moving a level named "Sport" logs Param1 "updateLevel Sport", with idElt
                        // set to the moved level's compteur.
                        l.Param1 = "updateLevel " + sl.name;
                        logsInsertSQL(myConnection, l);
                    }

                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("ScheduleLevelsUpdateLevelSQL error=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>Delete ScheduleLevels1.</summary>
        public void ScheduleLevelsDelete1SQL(ref SqlConnection myConnection, int id) {

            // Deletes level id and everything below it on the caller's open connection. It first
            // deletes the child levels (rows whose level equals id) through recursion, then each
            // schedule of this level through detruitScheduleSQL, and last the level row itself.
            // There is no try/catch here, so an exception goes to the caller. No transaction is
            // opened, so rows deleted before the exception stay deleted.
            string strCommand;
            SqlCommand command;
            List<int> idGroup = new List<int>();

            strCommand = "SELECT * FROM ScheduleLevels WHERE ((ScheduleLevels.level)=@id);";
            command = new SqlCommand(strCommand);
            command.Connection = myConnection;
            command.Parameters.Add("@id", SqlDbType.Int).Value = id;

            // The ids are collected into a list and the reader is closed before recursing. A
            // SqlConnection without multiple active result sets allows only one open reader, and
            // each recursive call opens its own reader on the same connection.
            SqlDataReader reader = command.ExecuteReader();

            while (reader.Read())
            {
                int p = 0;
                if (!reader.IsDBNull(0))
                {
                    p = reader.GetInt32(0);
                }
                // A NULL or 0 compteur is skipped, so the recursion never runs with id 0, which
                // would select every row whose level is 0, the roots.
                if (p != 0)
                {
                    idGroup.Add(p);
                }
            }
            reader.Close();
            reader.Dispose();
            command.Dispose();

            // The walk is depth-first. For level 3 with children 7 and 8, where 7 has child 11,
            // the order is 11's schedules and row, then 7's, then 8's, and only then 3's schedules
            // and row.
            for (int i = 0; i < idGroup.Count; i++) {
                ScheduleLevelsDelete1SQL(ref myConnection, idGroup[i]);
            }

            // A new list is started because the first one held child level ids, which are already
            // processed.
            idGroup = new List<int>();
            strCommand = "SELECT * FROM Schedules WHERE ((Schedules.SLevel)=@id);";
            command = new SqlCommand(strCommand);
            command.Connection = myConnection;
            command.Parameters.Add("@id", SqlDbType.Int).Value = id;

            reader = command.ExecuteReader();

            while (reader.Read())
            {
                int p = 0;
                if (!reader.IsDBNull(0))
                {
                    p = reader.GetInt32(0);
                }
                if (p != 0)
                {
                    idGroup.Add(p);
                }
            }
            reader.Close();
            reader.Dispose();
            command.Dispose();

            for (int i = 0; i < idGroup.Count; i++)
            {
                // Both trailing arguments are 0 in this call, whereas
                // deleteAllSchedulesForLevelSQL passes its except value as the last one.
                detruitScheduleSQL(ref myConnection, idGroup[i], 0,0);
            }

            // The level row goes last, after its children and schedules, so a completed walk
            // leaves no child level or schedule referring to a removed row.
            strCommand = "DELETE FROM ScheduleLevels WHERE (((ScheduleLevels.compteur)=@compteur));";
            command = new SqlCommand(strCommand);
            command.Parameters.Add("@compteur", SqlDbType.Int).Value = id;
            command.Connection = myConnection;
            command.ExecuteNonQuery();
            command.Dispose();

        }
        /// <summary>
        /// Opens a write connection and runs the recursive delete of level id and its subtree. Any
        /// exception from the walk is caught and logged here, including one raised deep in the
        /// recursion.
        /// </summary>
        public void ScheduleLevelsDeleteSQL(int id) {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    ScheduleLevelsDelete1SQL(ref myConnection, id);
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("ScheduleLevelsDeleteCE error=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }
        /// <summary>
        /// Destroys every schedule whose SLevel equals id and leaves the level row in place. No
        /// schedule id is skipped here: except is only forwarded as the last argument of
        /// detruitScheduleSQL for each schedule.
        /// </summary>
        public void deleteAllSchedulesForLevelSQL(int id, int except)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // Ids are gathered and the reader is closed before any deletion, because the
                    // connection may have only one open reader while detruitScheduleSQL runs its
                    // own commands.
                    List<int> idGroup = new List<int>();
                    string strCommand = "SELECT * FROM Schedules WHERE ((Schedules.SLevel)=@id);";
                    SqlCommand command = new SqlCommand(strCommand);
                    command.Connection = myConnection;
                    command.Parameters.Add("@id", SqlDbType.Int).Value = id;
                    
                    SqlDataReader reader = command.ExecuteReader();

                    while (reader.Read())
                    {
                        int p = 0;
                        if (!reader.IsDBNull(0))
                        {
                            p = reader.GetInt32(0);
                        }
                        if (p != 0)
                        {
                            idGroup.Add(p);
                        }
                    }
                    reader.Close();
                    reader.Dispose();
                    command.Dispose();

                    for (int i = 0; i < idGroup.Count; i++)
                    {
                        detruitScheduleSQL(ref myConnection, idGroup[i], 0, except);
                    }

                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("deleteAllSchedulesForLevelSQL error=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }
        /// <summary>
        /// Uses except differently from deleteAllSchedulesForLevelSQL. The schedule whose id equals
        /// except is left out of the list and survives, and the others are destroyed with both
        /// extra arguments set to 0. Example: with schedules 40, 41 and 42 on the level and except
        /// 42, schedules 40 and 41 are destroyed and 42 remains; except 0 destroys them all.
        /// </summary>
        public void deleteAllSchedulesForLevel2SQL(int id, int except)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    List<int> idGroup = new List<int>();
                    string strCommand = "SELECT * FROM Schedules WHERE ((Schedules.SLevel)=@id);";
                    SqlCommand command = new SqlCommand(strCommand);
                    command.Connection = myConnection;
                    command.Parameters.Add("@id", SqlDbType.Int).Value = id;

                    SqlDataReader reader = command.ExecuteReader();

                    while (reader.Read())
                    {
                        int p = 0;
                        if (!reader.IsDBNull(0))
                        {
                            p = reader.GetInt32(0);
                        }
                        if (p != 0 && p != except)
                        {
                            idGroup.Add(p);
                        }
                    }
                    reader.Close();
                    reader.Dispose();
                    command.Dispose();

                    for (int i = 0; i < idGroup.Count; i++)
                    {
                        detruitScheduleSQL(ref myConnection, idGroup[i], 0, 0);
                    }

                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("deleteAllSchedulesForLevelSQL error=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }
        public int ScheduleLevelsAddSubLevelSQL(int company_ID,  int master, string name, string paramSL, int masterLevel) {
            int id = 0;
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // The description, paramSL1 and FlagsWA columns are not part of this insert.
                    string strCommand = "INSERT INTO ScheduleLevels([name],[level],[masterLevel],[paramSL],[company_ID]) VALUES (@name,@master,@masterLevel,@paramSL,@company_ID);";
                    if (name == null) {
                        name = "";
                    }
                    SqlCommand command = new SqlCommand(strCommand);
                    
                    command.Parameters.Add("@name", SqlDbType.NVarChar, -1).Value = (name == null ? "" : name);
                    command.Parameters.Add("@master", SqlDbType.Int).Value = master;
                    command.Parameters.Add("@masterLevel", SqlDbType.Int).Value = masterLevel;
                    command.Parameters.Add("@paramSL", SqlDbType.NVarChar, -1).Value = (paramSL == null ? "" : paramSL);
                    command.Parameters.Add("@company_ID", SqlDbType.Int).Value = company_ID;

                    command.Connection = myConnection;

                    command.ExecuteNonQuery();

                    // The identity query runs on the same command and connection right after the
                    // insert, so it picks up this session's newly generated compteur.
                    strCommand = "Select @@Identity";

                    command.CommandText = strCommand;
                    id = Convert.ToInt32(command.ExecuteScalar());

                    command.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("ScheduleLevelsAddSubLevelCE error=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return id;
        }
    }
}
