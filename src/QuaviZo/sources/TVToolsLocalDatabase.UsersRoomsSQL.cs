/*
 * Stores and reads user and room records in SQL Server through SqlClient, with each public method
 * opening its own connection, running parameterized statements and closing that connection in its
 * finally block. Failures are not rethrown: the exception message goes into the shared error
 * field, and most methods also pass it to AjouteDebugSQL, so a caller learns of a failure only by
 * checking error, which nothing here clears on success. User rows are keyed by users.Compteur.
 * Adding a user writes the new identity back into the TVTUser object, an update rewrites every
 * listed column from that object, and a delete removes the user together with its logs and
 * logsStats rows. Reading rooms maps SELECT * results by column position into Room objects and
 * then loads each room's resources on the same open connection, while each room update method sets
 * a single column.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.OleDb;
using System.Data;
using System.Data.SqlClient;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Overwrites the users row whose Compteur equals user.Compteur with the values held in the
        /// object, using a fresh connection built from myConnectionString. Every column in the SET
        /// list is written on each call, so a field left at its default in the object replaces
        /// whatever the row held before. Errors are caught, stored in error and logged with a
        /// TVTUserUpdate prefix.
        /// </summary>
        public void TVTUserUpdateSQL(TVTUser user)
        {
            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // The SET list and the parameters added below are matched by name, not by
                    // position, so a new column needs both an @name entry here and a
                    // Parameters.Add call, or execution fails and only error shows it.
                    string strSQL = "UPDATE users "
                        + "SET users.[Name]=@Name"
                        + ",users.[param1]=@param1"
                        + ",users.[param2]=@param2"
                        + ",users.[param3]=@param3"
                        + ",users.[param4]=@param4"
                        + ",users.[param5]=@param5"
                        + ",users.[param6]=@param6"
                        + ",users.[param7]=@param7"
                        + ",users.[param8]=@param8"
                        + ",users.[Groupe]=@Groupe"
                        + ",users.[email]=@email"
                        + ",users.[info]=@info"
                        + ",users.[flag]=@flag"
                        + ",users.[startingLevel]=@startingLevel"
                        + ",users.[rightString]=@rightString"
                        + ",users.[startingLevelDesigns]=@startingLevelDesigns"
                        + ",users.[startingLevelCommands]=@startingLevelCommands"
                        + ",users.[startingLevelVideos]=@startingLevelVideos"
                        + ",users.[startingLevelGroups]=@startingLevelGroups"
                        + ",users.[startingLevelDashboard]=@startingLevelDashboard"
                        + ",users.[startingLevelMessage]=@startingLevelMessage"
                        + ",users.[startingLevelTemplates]=@startingLevelTemplates"
                        + ",users.[startingLevelDatabase]=@startingLevelDatabase"
                        + ",users.[startingLevelMD]=@startingLevelMD"
                        + ",users.[startingLevelTemplates1]=@startingLevelTemplates1"
                        + ",users.[startingLevelTemplates1b]=@startingLevelTemplates1b"
                        + ",users.[Admin]=@Admin"
                        + ",users.[dashboardNum]=@dashboardNum"
                        + ",users.[referencedUser]=@referencedUser"
                        + ",users.[bookingConfigurationNum]=@bookingConfigurationNum"
                        + ",users.[headLevelDesigns]=@headLevelDesigns"
                        + ",users.[headLevelVideos]=@headLevelVideos"
                        + ",users.[headLevelTemplates]=@headLevelTemplates"
                        + ",users.[headLevelDatabase]=@headLevelDatabase"
                        + ",users.[headLevel]=@headLevel"
                        + ",users.[userType]=@userType"
                        + ",users.[var1]=@var1"
                        + ",users.[var2]=@var2"
                        + ",users.[NameForSearch]=@NameForSearch"
                        + ",users.[fullName]=@fullName"
                        + " WHERE ((users.Compteur)=@Compteur);";

                    // The command is built without a connection and is attached just before it
                    // runs. Parameters can be added in any order because SqlClient binds them by
                    // name.
                    SqlCommand commandOleDb = new SqlCommand(strSQL);

                    // Each nullable string is replaced by an empty string, so these columns never
                    // receive NULL from this method. Size -1 on NVarChar declares a max-length
                    // parameter, while 50, 255 and 512 give fixed upper bounds.
                    commandOleDb.Parameters.Add("@Name", SqlDbType.NVarChar, 50).Value = user.Name != null ? user.Name : "";
                    commandOleDb.Parameters.Add("@param1", SqlDbType.NVarChar, -1).Value = user.param1 != null ? user.param1 : "";
                    commandOleDb.Parameters.Add("@param2", SqlDbType.NVarChar, -1).Value = user.param2 != null ? user.param2 : "";
                    // The @param3 column is filled from user.Password, not from a field named
                    // param3. TVTUserAddSQL uses the same mapping, so both paths write the
                    // password into the same column.
                    commandOleDb.Parameters.Add("@param3", SqlDbType.NVarChar, -1).Value = user.Password != null ? user.Password : "";
                    commandOleDb.Parameters.Add("@param4", SqlDbType.NVarChar, -1).Value = user.param4 != null ? user.param4 : "";
                    commandOleDb.Parameters.Add("@param5", SqlDbType.NVarChar, -1).Value = user.param5 != null ? user.param5 : "";
                    commandOleDb.Parameters.Add("@param6", SqlDbType.NVarChar, -1).Value = user.param6 != null ? user.param6 : "";
                    commandOleDb.Parameters.Add("@param7", SqlDbType.NVarChar, -1).Value = user.param7 != null ? user.param7 : "";
                    commandOleDb.Parameters.Add("@param8", SqlDbType.NVarChar, -1).Value = user.param8 != null ? user.param8 : "";
                    // Integer fields are value types and are copied as they are, so a field never
                    // set on the object writes 0 into its column.
                    commandOleDb.Parameters.Add("@Groupe", SqlDbType.Int).Value = user.Groupe;
                    commandOleDb.Parameters.Add("@email", SqlDbType.NVarChar, 50).Value = user.email != null ? user.email : "";
                    commandOleDb.Parameters.Add("@info", SqlDbType.NVarChar, 512).Value = user.info != null ? user.info : "";
                    commandOleDb.Parameters.Add("@flag", SqlDbType.Int).Value = user.flag;
                    commandOleDb.Parameters.Add("@startingLevel", SqlDbType.Int).Value = user.startingLevel;
                    commandOleDb.Parameters.Add("@startingLevelDesigns", SqlDbType.Int).Value = user.startingLevelDesigns;
                    commandOleDb.Parameters.Add("@startingLevelCommands", SqlDbType.Int).Value = user.startingLevelCommands;
                    commandOleDb.Parameters.Add("@startingLevelVideos", SqlDbType.Int).Value = user.startingLevelVideos;
                    commandOleDb.Parameters.Add("@startingLevelGroups", SqlDbType.Int).Value = user.startingLevelGroups;
                    commandOleDb.Parameters.Add("@startingLevelDashboard", SqlDbType.Int).Value = user.startingLevelDashboard;
                    commandOleDb.Parameters.Add("@startingLevelMessage", SqlDbType.Int).Value = user.startingLevelMessage;
                    commandOleDb.Parameters.Add("@startingLevelTemplates", SqlDbType.Int).Value = user.startingLevelTemplates;
                    commandOleDb.Parameters.Add("@startingLevelDatabase", SqlDbType.Int).Value = user.startingLevelDatabase;
                    commandOleDb.Parameters.Add("@startingLevelMD", SqlDbType.Int).Value = user.startingLevelMD;
                    // startingLevelTemplates1 is sent as a string, unlike the surrounding
                    // startingLevel columns, and it uses the same null-to-empty rule as the other
                    // strings.
                    commandOleDb.Parameters.Add("@startingLevelTemplates1", SqlDbType.NVarChar, -1).Value = user.startingLevelTemplates1 != null ? user.startingLevelTemplates1 : "";
                    commandOleDb.Parameters.Add("@startingLevelTemplates1b", SqlDbType.Int).Value = user.startingLevelTemplates1b;
                    commandOleDb.Parameters.Add("@Admin", SqlDbType.Int).Value = user.Admin;
                    commandOleDb.Parameters.Add("@dashboardNum", SqlDbType.Int).Value = user.dashboardNum;
                    commandOleDb.Parameters.Add("@referencedUser", SqlDbType.Int).Value = user.referencedUser;
                    commandOleDb.Parameters.Add("@bookingConfigurationNum", SqlDbType.Int).Value = user.bookingConfigurationNum;
                    commandOleDb.Parameters.Add("@headLevelDesigns", SqlDbType.Int).Value = user.headLevelDesigns;
                    commandOleDb.Parameters.Add("@headLevelVideos", SqlDbType.Int).Value = user.headLevelVideos;
                    commandOleDb.Parameters.Add("@headLevelTemplates", SqlDbType.Int).Value = user.headLevelTemplates;
                    commandOleDb.Parameters.Add("@headLevelDatabase", SqlDbType.Int).Value = user.headLevelDatabase;
                    commandOleDb.Parameters.Add("@headLevel", SqlDbType.Int).Value = user.headLevel;
                    commandOleDb.Parameters.Add("@userType", SqlDbType.Int).Value = user.userType;
                    commandOleDb.Parameters.Add("@var1", SqlDbType.Int).Value = user.var1;
                    commandOleDb.Parameters.Add("@var2", SqlDbType.Int).Value = user.var2;

                    // NameForSearch is computed by getNameForSearch from the user name and an
                    // empty second argument, and the result is logged before it is bound. A null
                    // result is stored as an empty string.
                    string tName = getNameForSearch(user.Name, "");
                    AjouteDebugSQL("TVTUserUpdate: NameForSearch=" + tName);
                    commandOleDb.Parameters.Add("@NameForSearch", SqlDbType.NVarChar, 255).Value = tName != null ? tName : "";
                    // fullName gets the same user.Name value as Name but allows up to 255
                    // characters, so the two columns hold the same text.
                    commandOleDb.Parameters.Add("@fullName", SqlDbType.NVarChar, 255).Value = user.Name != null ? user.Name : "";
                    commandOleDb.Parameters.Add("@rightString", SqlDbType.NVarChar, -1).Value = user.rightString != null ? user.rightString : "";
                    // Compteur selects the row. If no row has this id, ExecuteNonQuery changes
                    // nothing and no exception is raised, so error stays untouched.
                    commandOleDb.Parameters.Add("@Compteur", SqlDbType.Int).Value = user.Compteur;

                    commandOleDb.Connection = myConnection;
                    commandOleDb.ExecuteNonQuery();

                    commandOleDb.Dispose();
                }
            }
            catch (Exception calExcep)
            {
                // The exception ends the statement without a retry. Only its message is kept, and
                // the finally block still closes the connection.
                error = calExcep.Message;
                AjouteDebugSQL("TVTUserUpdate: error=" + error);
            }
            finally
            {
                // The connection is closed only when it actually opened, and it is disposed in
                // every case, including when Open itself threw.
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();

                }
            }

        }

        /// <summary>
        /// Sets only the AIApiKey column of the users row whose Compteur equals userId, leaving
        /// every other column as it is. A null key is stored as an empty string, so calling this
        /// with null clears the column instead of writing NULL.
        /// </summary>
        public void TVTUserUpdateAPIKeySQL(int userId, string AIAPIKey)
        {
            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string strSQL = "UPDATE users "
                        + "SET users.[AIApiKey]=@AIAPIKey"
                        + " WHERE users.Compteur=@userId";

                    // This command gets its connection through the constructor, so it needs no
                    // separate Connection assignment before ExecuteNonQuery.
                    SqlCommand commandOleDb = new SqlCommand(strSQL, myConnection);

                    commandOleDb.Parameters.Add("@AIAPIKey", SqlDbType.NVarChar, 255).Value = AIAPIKey != null ? AIAPIKey : "";
                    commandOleDb.Parameters.Add("@userId", SqlDbType.Int).Value = userId;
                    commandOleDb.ExecuteNonQuery();

                    commandOleDb.Dispose();
                }
            }
            catch (Exception calExcep)
            {
                error = calExcep.Message;
                AjouteDebugSQL("TVTUserUpdateAPIKeySQL: error=" + error);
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
        /// Deletes a user and its dependent rows on a connection that the caller owns and must
        /// already have opened. This method neither opens nor closes it. It has no try block, so
        /// any SQL error propagates to the caller. Each DELETE is its own statement, so if one
        /// throws, the statements before it have already run and the remaining ones are skipped.
        /// </summary>
        public void TVTUserDelete1SQL(ref SqlConnection myConnection, int id)
        {
            // The users row is removed first, by Compteur, which is the same key the update and
            // add methods use.
            string strSQL = "DELETE FROM users WHERE (((users.Compteur)=@id));";

            SqlCommand commande = new SqlCommand(strSQL);
            commande.Connection = myConnection;
            commande.Parameters.Add("@id", SqlDbType.Int).Value = id;
            commande.ExecuteNonQuery();

            commande.Dispose();

            // logs rows are matched by their idUser column, so every log entry written for this
            // user id is removed, whatever its number.
            strSQL = "DELETE FROM logs WHERE (((logs.idUser)=@id));";

            commande = new SqlCommand(strSQL);
            commande.Connection = myConnection;
            commande.Parameters.Add("@id", SqlDbType.Int).Value = id;
            commande.ExecuteNonQuery();

            commande.Dispose();

            // logsStats is cleared in the same way as logs. A user with no rows in either table
            // simply leaves these two statements affecting zero rows.
            strSQL = "DELETE FROM logsStats WHERE (((logsStats.idUser)=@id));";

            commande = new SqlCommand(strSQL);
            commande.Connection = myConnection;
            commande.Parameters.Add("@id", SqlDbType.Int).Value = id;
            commande.ExecuteNonQuery();

            commande.Dispose();


        }

        /// <summary>
        /// Opens a connection from myConnectionString, runs TVTUserDelete1SQL on it, and closes it
        /// in finally. Any exception from the three deletes ends up in the catch here.
        /// </summary>
        public void TVTUserDeleteSQL(int id)
        {
            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {

                    myConnection.Open();
                    // The connection is passed by ref and is already open at this point, which
                    // TVTUserDelete1SQL requires.
                    TVTUserDelete1SQL(ref myConnection,id);

                }
            }
            catch (Exception e)
            {
                // Unlike the other methods in this class, this catch stores the message in error
                // without calling AjouteDebugSQL.
                error = e.Message;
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
        /// Inserts a new users row from the object and the given company_ID, then reads the
        /// generated identity back into user.Compteur so the caller holds the new id. If the insert
        /// fails, Compteur keeps its earlier value and the message goes to error.
        /// </summary>
        public void TVTUserAddSQL(TVTUser user, int company_ID)
        {
            SqlConnection myConnection = null;

            try
            {

                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {

                    myConnection.Open();

                    // Column list and VALUES list are written in the same order, and each @name is
                    // bound by name below. param1 is not among the inserted columns, and neither
                    // is AIApiKey, which only TVTUserUpdateAPIKeySQL sets.
                    string strSQL = "INSERT INTO users(" +
                        "[Name]" +
                        ",[Groupe]" +
                        ",[email]" +
                        ",[info]" +
                        ",[company_ID]" +
                        ",[flag]" +
                        ",[startingLevel]" +
                        ",[rightString]" +
                        ",[startingLevelDesigns]" +
                        ",[startingLevelCommands]" +
                        ",[startingLevelVideos]" +
                        ",[startingLevelGroups]" +
                        ",[startingLevelDashboard]" +
                        ",[startingLevelMessage]" +
                        ",[startingLevelTemplates]" +
                        ",[startingLevelDatabase]" +
                        ",[startingLevelMD]" +
                        ",[startingLevelTemplates1]" +
                        ",[startingLevelTemplates1b]" +
                        ",[Admin]" +
                        ",[dashboardNum]" +
                        ",[referencedUser]" +
                        ",[bookingConfigurationNum]" +
                        ",[headLevelDesigns]" +
                        ",[headLevelVideos]" +
                        ",[headLevelTemplates]" +
                        ",[headLevelDatabase]" +
                        ",[headLevel]" +
                        ",[param2]" +
                        ",[param3]" +
                        ",[param4]" +
                        ",[param5]" +
                        ",[param6]" +
                        ",[param7]" +
                        ",[param8]" +
                        ",[userType]" +
                        ",[var1]" +
                        ",[var2]" +
                        ",[NameForSearch]" +
                        ",[fullName]" +
                        ") VALUES (" +
                        "@Name" +
                        ",@Groupe" +
                        ",@email" +
                        ",@info" +
                        ",@company_ID" +
                        ",@flag" +
                        ",@startingLevel" +
                        ",@rightString" +
                        ",@startingLevelDesigns" +
                        ",@startingLevelCommands" +
                        ",@startingLevelVideos" +
                        ",@startingLevelGroups" +
                        ",@startingLevelDashboard" +
                        ",@startingLevelMessage" +
                        ",@startingLevelTemplates" +
                        ",@startingLevelDatabase" +
                        ",@startingLevelMD" +
                        ",@startingLevelTemplates1" +
                        ",@startingLevelTemplates1b" +
                        ",@Admin" +
                        ",@dashboardNum" +
                        ",@referencedUser" +
                        ",@bookingConfigurationNum" +
                        ",@headLevelDesigns" +
                        ",@headLevelVideos" +
                        ",@headLevelTemplates" +
                        ",@headLevelDatabase" +
                        ",@headLevel" +
                        ",@param2" +
                        ",@param3" +
                        ",@param4" +
                        ",@param5" +
                        ",@param6" +
                        ",@param7" +
                        ",@param8" +
                        ",@userType" +
                        ",@var1" +
                        ",@var2" +
                        ",@NameForSearch" +
                        ",@fullName)";

                    // These two assignments change the caller's own TVTUser object, so after the
                    // call its Name and Password are empty strings instead of null.
                    if (user.Name == null)
                        user.Name = "";
                    if (user.Password == null)
                        user.Password = "";

                    SqlCommand commandOleDb = new SqlCommand(strSQL);

                    // As in the update, null strings become empty strings and integer fields are
                    // copied directly.
                    commandOleDb.Parameters.Add("@Name", SqlDbType.NVarChar, 50).Value = user.Name != null ? user.Name : "";
                    commandOleDb.Parameters.Add("@Groupe", SqlDbType.Int).Value = user.Groupe;
                    commandOleDb.Parameters.Add("@email", SqlDbType.NVarChar, 50).Value = user.email != null ? user.email : "";
                    commandOleDb.Parameters.Add("@info", SqlDbType.NVarChar, 512).Value = user.info != null ? user.info : "";
                    // company_ID comes from the method argument, not from the user object, and the
                    // update method never rewrites it.
                    commandOleDb.Parameters.Add("@company_ID", SqlDbType.Int).Value = company_ID;
                    commandOleDb.Parameters.Add("@flag", SqlDbType.Int).Value = user.flag;
                    commandOleDb.Parameters.Add("@startingLevel", SqlDbType.Int).Value = user.startingLevel;
                    commandOleDb.Parameters.Add("@startingLevelDesigns", SqlDbType.Int).Value = user.startingLevelDesigns;
                    commandOleDb.Parameters.Add("@startingLevelCommands", SqlDbType.Int).Value = user.startingLevelCommands;
                    commandOleDb.Parameters.Add("@startingLevelVideos", SqlDbType.Int).Value = user.startingLevelVideos;
                    commandOleDb.Parameters.Add("@startingLevelGroups", SqlDbType.Int).Value = user.startingLevelGroups;
                    commandOleDb.Parameters.Add("@startingLevelDashboard", SqlDbType.Int).Value = user.startingLevelDashboard;
                    commandOleDb.Parameters.Add("@startingLevelMessage", SqlDbType.Int).Value = user.startingLevelMessage;
                    commandOleDb.Parameters.Add("@startingLevelTemplates", SqlDbType.Int).Value = user.startingLevelTemplates;
                    commandOleDb.Parameters.Add("@startingLevelDatabase", SqlDbType.Int).Value = user.startingLevelDatabase;
                    commandOleDb.Parameters.Add("@startingLevelMD", SqlDbType.Int).Value = user.startingLevelMD;
                    commandOleDb.Parameters.Add("@startingLevelTemplates1", SqlDbType.NVarChar, -1).Value = user.startingLevelTemplates1 != null ? user.startingLevelTemplates1 : "";
                    commandOleDb.Parameters.Add("@startingLevelTemplates1b", SqlDbType.Int).Value = user.startingLevelTemplates1b;
                    commandOleDb.Parameters.Add("@Admin", SqlDbType.Int).Value = user.Admin;
                    commandOleDb.Parameters.Add("@dashboardNum", SqlDbType.Int).Value = user.dashboardNum;
                    commandOleDb.Parameters.Add("@referencedUser", SqlDbType.Int).Value = user.referencedUser;
                    commandOleDb.Parameters.Add("@bookingConfigurationNum", SqlDbType.Int).Value = user.bookingConfigurationNum;
                    commandOleDb.Parameters.Add("@headLevelDesigns", SqlDbType.Int).Value = user.headLevelDesigns;
                    commandOleDb.Parameters.Add("@headLevelVideos", SqlDbType.Int).Value = user.headLevelVideos;
                    commandOleDb.Parameters.Add("@headLevelTemplates", SqlDbType.Int).Value = user.headLevelTemplates;
                    commandOleDb.Parameters.Add("@headLevelDatabase", SqlDbType.Int).Value = user.headLevelDatabase;
                    commandOleDb.Parameters.Add("@headLevel", SqlDbType.Int).Value = user.headLevel;
                    commandOleDb.Parameters.Add("@param2", SqlDbType.NVarChar, -1).Value = user.param2 != null ? user.param2 : "";
                    commandOleDb.Parameters.Add("@param3", SqlDbType.NVarChar, -1).Value = user.Password != null ? user.Password : "";
                    commandOleDb.Parameters.Add("@param4", SqlDbType.NVarChar, -1).Value = user.param4 != null ? user.param4 : "";
                    commandOleDb.Parameters.Add("@param5", SqlDbType.NVarChar, -1).Value = user.param5 != null ? user.param5 : "";
                    commandOleDb.Parameters.Add("@param6", SqlDbType.NVarChar, -1).Value = user.param6 != null ? user.param6 : "";
                    commandOleDb.Parameters.Add("@param7", SqlDbType.NVarChar, -1).Value = user.param7 != null ? user.param7 : "";
                    commandOleDb.Parameters.Add("@param8", SqlDbType.NVarChar, -1).Value = user.param8 != null ? user.param8 : "";
                    commandOleDb.Parameters.Add("@userType", SqlDbType.Int).Value = user.userType;
                    commandOleDb.Parameters.Add("@var1", SqlDbType.Int).Value = user.var1;
                    commandOleDb.Parameters.Add("@var2", SqlDbType.Int).Value = user.var2;
                    // Unlike the update path, the result of getNameForSearch is bound here without
                    // a null check and without being logged.
                    commandOleDb.Parameters.Add("@NameForSearch", SqlDbType.NVarChar, 255).Value = getNameForSearch(user.Name, "");
                    commandOleDb.Parameters.Add("@fullName", SqlDbType.NVarChar, 255).Value = user.Name != null ? user.Name : "";
                    commandOleDb.Parameters.Add("@rightString", SqlDbType.NVarChar, -1).Value = user.rightString != null ? user.rightString : "";
                    commandOleDb.Connection = myConnection;

                    commandOleDb.ExecuteNonQuery();

                    // The same command object, still on the same open connection, is reused with
                    // new text. The parameters left from the insert stay attached, but this query
                    // does not refer to them.
                    strSQL = "Select @@Identity";
                    commandOleDb.CommandText = strSQL;
                    // ExecuteScalar returns the single value of the identity query, which
                    // Convert.ToInt32 turns into the new row id. For example, if the insert
                    // created row 42, user.Compteur becomes 42.
                    user.Compteur = Convert.ToInt32(commandOleDb.ExecuteScalar());

                    commandOleDb.Dispose();

                }

            }
            catch (Exception e)
            {
                // The message is logged before it is stored in error. A failure in either the
                // insert or the identity read lands here.
                AjouteDebugSQL("TVTUserSQL error=:"+e.Message);
                error = e.Message;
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

        ////////////////////////////////////////// room
        public List<Room> getRoomSQL(int site, int mode)
        {

            // Returns the rooms of a site, or a single room, each with its resources filled in.
            // The list is created before the try, so on failure the caller still gets a list,
            // holding whatever rooms were read before the exception, possibly without their
            // resources.
            List<Room> values = new List<Room>();
            SqlConnection myConnection = null;

            try
            {
                // Reads use myConnectionStringRead, a different connection string field from the
                // one the update methods use.
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string strSQL;
                    // With mode 0, site is a site number and every room of that site comes back
                    // ordered by name. With any other mode, the same value is matched against
                    // Room.compteur, so it acts as a room id and yields at most one row.
                    if (mode == 0)
                        strSQL = "SELECT * FROM Room WHERE ((Room.site)=@site) ORDER BY Room.name;";
                    else
                        strSQL = "SELECT * FROM Room WHERE ((Room.compteur)=@site);";

                    SqlCommand commande = new SqlCommand(strSQL);
                    commande.Connection = myConnection;
                    commande.Parameters.Add("@site", SqlDbType.Int).Value = site;

                    // The reader yields one row per room. Every matched row is turned into a Room,
                    // so no row is skipped.
                    SqlDataReader dr = commande.ExecuteReader();

                    while (dr.Read())
                    {
                        Room user = new Room();

                        // Columns are read by position from SELECT *, so ordinals 0 to 28 depend
                        // on the Room table's column order. A NULL column leaves the matching
                        // field at the default it has in a new Room.
                        if (!dr.IsDBNull(0))
                            user.id = dr.GetInt32(0);

                        if (!dr.IsDBNull(1))
                            user.site = dr.GetInt32(1);

                        if (!dr.IsDBNull(2))
                            user.name = dr.GetString(2);

                        if (!dr.IsDBNull(3))
                            user.description = dr.GetString(3);

                        if (!dr.IsDBNull(4))
                            user.calendarName = dr.GetString(4);

                        if (!dr.IsDBNull(5))
                            user.calendarId = dr.GetString(5);

                        // Ordinals 6 and 7 are read as strings into the room's user and password
                        // fields. As with every GetString call here, a column of a different type
                        // would throw and stop the whole read.
                        if (!dr.IsDBNull(6))
                            user.user = dr.GetString(6);

                        if (!dr.IsDBNull(7))
                            user.password = dr.GetString(7);

                        if (!dr.IsDBNull(8))
                            user.type = dr.GetInt32(8);

                        if (!dr.IsDBNull(9))
                            user.capacity = dr.GetInt32(9);

                        if (!dr.IsDBNull(10))
                            user.Flags1 = dr.GetInt32(10);

                        if (!dr.IsDBNull(11))
                            user.Flags2 = dr.GetInt32(11);

                        if (!dr.IsDBNull(12))
                            user.logoID = dr.GetInt32(12);

                        if (!dr.IsDBNull(13))
                            user.logo = dr.GetString(13);

                        if (!dr.IsDBNull(14))
                            user.mid = dr.GetInt32(14);

                        if (!dr.IsDBNull(15))
                            user.order = dr.GetInt32(15);

                        if (!dr.IsDBNull(16))
                            user.Param1 = dr.GetString(16);

                        if (!dr.IsDBNull(17))
                            user.Param2 = dr.GetString(17);

                        if (!dr.IsDBNull(18))
                            user.Param3 = dr.GetString(18);

                        if (!dr.IsDBNull(19))
                            user.Param4 = dr.GetString(19);

                        if (!dr.IsDBNull(20))
                            user.Param5 = dr.GetString(20);

                        // The two timestamps at ordinals 21 and 22 are the ones that
                        // RoomUpdateStatsSQL and RoomUpdateErrorSQL write.
                        if (!dr.IsDBNull(21))
                            user.lastStat = dr.GetDateTime(21);

                        if (!dr.IsDBNull(22))
                            user.lastError = dr.GetDateTime(22);

                        if (!dr.IsDBNull(23))
                            user.signageName = dr.GetString(23);

                        if (!dr.IsDBNull(24))
                            user.Param6 = dr.GetString(24);

                        // occupied is stored as an integer and becomes a bool: 0 or NULL gives
                        // false, and any other value gives true. For example, 1 gives true and so
                        // does 2. The same rule applies to clign and clign1 below, matching the 0
                        // and 1 that the update methods write.
                        int tInt = 0;
                        if (!dr.IsDBNull(25))
                            tInt = dr.GetInt32(25);
                        if(tInt==0)
                            user.occupied = false;
                        else
                            user.occupied = true;


                        if (!dr.IsDBNull(26))
                            user.lastModifiedEvent = dr.GetDateTime(26);

                        tInt = 0;
                        if (!dr.IsDBNull(27))
                            tInt = dr.GetInt32(27);
                        if (tInt == 0)
                            user.clign = false;
                        else
                            user.clign = true;

                        tInt = 0;
                        if (!dr.IsDBNull(28))
                            tInt = dr.GetInt32(28);
                        if (tInt == 0)
                            user.clign1 = false;
                        else
                            user.clign1 = true;
                        
                        // Each room is added once its last column has been read, so the list keeps
                        // the reader's row order, which is by name in mode 0.
                        values.Add(user);
                    }

                    // The reader is closed before the resource queries run. SqlClient allows only
                    // one open reader per connection unless multiple active result sets are
                    // enabled, and getressourcesSQL reuses this same connection.
                    dr.Close();
                    dr.Dispose();
                    commande.Dispose();

                    if (values != null && values.Count > 0)
                    {
                        int i;
                        for (i = 0; i < values.Count; i++)
                        {
                            Room room = values[i];
                            // Resources are loaded one room at a time with room.id and the fixed
                            // arguments 1 and 0. The Room objects in the list are replaced in
                            // place with their resources filled in, so N rooms cost N more
                            // queries.
                            room.ressources = getressourcesSQL(myConnection, room.id, 1, 0);

                        }

                    }

                }

            }
            catch (Exception e)
            {
                // The log prefix here reads getRoomCE, so searches in the debug log need that text
                // rather than the method name.
                error = e.Message;
                AjouteDebugSQL("getRoomCE: error=" + error);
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

            // values is never null when returned, and it holds zero rooms if nothing matched or if
            // the connection failed to open.
            return values;

        }

        /// <summary>
        /// Sets lastError of the Room row whose compteur equals id to the given time, which
        /// getRoomSQL reads back at ordinal 22.
        /// </summary>
        public void RoomUpdateErrorSQL(int id, DateTime dt)
        {
            SqlConnection myConnection = null;


            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string strSQL = "UPDATE Room SET Room.[lastError]=@lastError WHERE ((Room.compteur)=@id);";

                    SqlCommand commandOleDb = new SqlCommand(strSQL);

                    commandOleDb.Parameters.Add("@id", SqlDbType.Int).Value = id;
                    // The caller chooses the time, so the column holds exactly dt, whatever its
                    // time zone.
                    commandOleDb.Parameters.Add("@lastError", SqlDbType.DateTime).Value = dt;
                    commandOleDb.Connection = myConnection;
                    commandOleDb.ExecuteNonQuery();

                    commandOleDb.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("RoomUpdateErrorSQL: error:" + error);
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
        /// Writes only the lastStat time of the given room, matched by user.id against
        /// Room.compteur. The other Room fields in the object are ignored.
        /// </summary>
        public void RoomUpdateStatsSQL(Room user)
        {
            SqlConnection myConnection = null;


            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string strSQL = "UPDATE Room SET Room.[lastStat]=@lastStat WHERE ((Room.compteur)=@compteur);";

                    SqlCommand commandOleDb = new SqlCommand(strSQL);

                    commandOleDb.Parameters.Add("@lastStat", SqlDbType.DateTime).Value = user.lastStat;
                    // The Room object's id field maps to the compteur column, the same column that
                    // getRoomSQL reads into id at ordinal 0.
                    commandOleDb.Parameters.Add("@compteur", SqlDbType.Int).Value = user.id;
                    commandOleDb.Connection = myConnection;
                    commandOleDb.ExecuteNonQuery();

                    commandOleDb.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("RoomUpdateStatsSQL: error:" + error);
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
        /// Stamps lastModifiedEvent of the room with the current time, without any time supplied by
        /// the caller.
        /// </summary>
        public void RoomUpdateLastModifiedEventSQL(int id)
        {
            SqlConnection myConnection = null;


            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string strSQL = "UPDATE Room SET Room.[lastModifiedEvent]=@maDate WHERE ((Room.compteur)=@id);";

                    SqlCommand commandOleDb = new SqlCommand(strSQL);

                    // DateTime.Now is the local time of the machine running this code, not the
                    // database server's time.
                    commandOleDb.Parameters.Add("@maDate", SqlDbType.DateTime).Value = DateTime.Now;
                    commandOleDb.Parameters.Add("@id", SqlDbType.Int).Value = id;
                    commandOleDb.Connection = myConnection;
                    commandOleDb.ExecuteNonQuery();

                    commandOleDb.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("RoomUpdateLastModifiedEventSQL: error:" + error);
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
        /// Stores the occupied flag as 1 for true and 0 for false, the integer form that getRoomSQL
        /// turns back into a bool.
        /// </summary>
        public void RoomUpdateOccupiedSQL(int id, bool occupied)
        {
            SqlConnection myConnection = null;


            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // tval starts at 0 and becomes 1 only when occupied is true, so no value other
                    // than 0 or 1 is ever written.
                    int tval = 0;
                    if (occupied)
                        tval = 1;
                    
                    string strSQL = "UPDATE Room SET Room.[occupied]=@val WHERE ((Room.compteur)=@id);";

                    SqlCommand commandOleDb = new SqlCommand(strSQL);

                    commandOleDb.Parameters.Add("@val", SqlDbType.Int).Value = tval;
                    commandOleDb.Parameters.Add("@id", SqlDbType.Int).Value = id;
                    commandOleDb.Connection = myConnection;
                    commandOleDb.ExecuteNonQuery();

                    commandOleDb.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("RoomUpdateOccupiedSQL: error:" + error);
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
        /// Writes the clign flag of the room whose compteur equals id, using the same 0 and 1
        /// encoding as RoomUpdateOccupiedSQL. Its catch logs with the RoomUpdateOccupiedSQL prefix.
        /// </summary>
        public void RoomUpdateClignSQL(int id, bool clign)
        {
            SqlConnection myConnection = null;


            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    int tval = 0;
                    if (clign)
                        tval = 1;

                    string strSQL = "UPDATE Room SET Room.[clign]=@val WHERE ((Room.compteur)=@compteur);";

                    SqlCommand commandOleDb = new SqlCommand(strSQL);

                    commandOleDb.Parameters.Add("@val", SqlDbType.Int, -1).Value = tval;
                    commandOleDb.Parameters.Add("@compteur", SqlDbType.Int).Value = id;
                    commandOleDb.Connection = myConnection;
                    commandOleDb.ExecuteNonQuery();

                    commandOleDb.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("RoomUpdateOccupiedSQL: error:" + error);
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
        /// Same as RoomUpdateClignSQL but for the clign1 column, which getRoomSQL reads at ordinal
        /// 28. Errors are also logged under the RoomUpdateOccupiedSQL prefix.
        /// </summary>
        public void RoomUpdateClign1SQL(int id, bool clign)
        {
            SqlConnection myConnection = null;


            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    int tval = 0;
                    if (clign)
                        tval = 1;

                    string strSQL = "UPDATE Room SET Room.[clign1]=@val WHERE ((Room.compteur)=@compteur);";

                    SqlCommand commandOleDb = new SqlCommand(strSQL);

                    commandOleDb.Parameters.Add("@val", SqlDbType.Int).Value = tval;
                    commandOleDb.Parameters.Add("@compteur", SqlDbType.Int).Value = id;
                    commandOleDb.Connection = myConnection;
                    commandOleDb.ExecuteNonQuery();

                    commandOleDb.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("RoomUpdateOccupiedSQL: error:" + error);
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
        /// Opens a connection from myConnectionString and hands it with the room to the
        /// RoomUpdateSQL overload that takes a connection. This method keeps ownership of the
        /// connection and closes it in finally.
        /// </summary>
        public void RoomUpdateSQL(Room user)
        {
            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // The overload runs while the connection is open. Anything it throws is caught
                    // here, stored in error and logged under RoomUpdateSQL.
                    RoomUpdateSQL(myConnection, user);

                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("RoomUpdateSQL: error:" + error);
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

    }
}
