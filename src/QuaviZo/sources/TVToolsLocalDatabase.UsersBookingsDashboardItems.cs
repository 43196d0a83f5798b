/*
 * Stores and loads companies, users, booking configurations and dashboard items, choosing the
 * backend from TVT.typeDB. A value of 1 goes to the CE methods and 2 to the SQL methods; any other
 * value runs Jet (mdb) code written inline here with OleDb. Each inline path opens its own
 * connection, catches every exception into the shared error field instead of throwing, and closes
 * and disposes the connection in finally. When TVT.traceDuration is set, the elapsed milliseconds
 * go to TVT.AjouteDebug. Room, building and IPX800 methods act only for type 2, and booking
 * methods only for types 1 and 2.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Drawing.Imaging;
using System.Text;
namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
   /// <summary>
        /// Adds a company in the company table of the database
        /// </summary>
        /// <param name="name">name of the company</param>
        /// <param name="password">password of the company (not encrypted)</param>
        public void CompaniesAddNewCompany(string name, string password)
        {
            // Types 1 and 2 hand off to the CE and SQL variants and return at once, so the timing,
            // error capture and duration trace below apply only to the Jet path.
            switch (TVT.typeDB)
            {
                case 1:
                    CompaniesAddNewCompanyCE(name, password);
                    return;
                case 2:
                    CompaniesAddNewCompanySQL(name, password);
                    return;
                default:
                    /*
                     * DB Type = DB_TYPE_MDB
                     * the default type is for jet (mdb file), e.g. default.
                     */
                    int timeStart = Environment.TickCount & Int32.MaxValue;

                    // The connection stays null until it is built, so the finally block can tell
                    // whether there is anything to close or dispose.
                    OleDbConnection myConnection = null;
                    try
                    {
                        myConnection = new OleDbConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();
                            // Each ? is a positional OleDb marker. OleDb ignores the names given
                            // to Add and binds values in the order they are added, so the two Add
                            // calls below must stay in the order of the columns Name, password.
                            String nameSQL = "INSERT INTO Companies([Name],[password]) VALUES (";
                            nameSQL += "?,";
                            nameSQL += "?);";

                            // Null arguments are stored as empty strings. The 50 passed to each
                            // Add below is the declared parameter size.
                            if (name == null) name = "";
                            if (password == null) password = "";

                            OleDbCommand cmd = new OleDbCommand(nameSQL);
                            cmd.Parameters.Add("@Name", OleDbType.Char, 50).Value = name;
                            cmd.Parameters.Add("@password", OleDbType.Char, 50).Value = password;
                            cmd.Connection = myConnection;
                            cmd.ExecuteNonQuery();
                            cmd.Dispose();
                        }
                    }
                    catch (Exception exp)
                    {
                        // Failures are not rethrown. Only the message is kept in the shared error
                        // field, and nothing in these methods resets that field on success, so a
                        // caller must clear and then inspect it to know whether the insert
                        // happened.
                        error = exp.Message;
                    }
                    finally
                    {
                        if (myConnection != null)
                        {
                            if (myConnection.State == ConnectionState.Open)
                            { myConnection.Close(); }
                            myConnection.Dispose();
                        }
                    }
                    if (TVT.traceDuration)
                    {
                        // Masking TickCount with Int32.MaxValue clears the sign bit, so each stamp
                        // lies in 0..Int32.MaxValue even after the counter turns negative. For
                        // example, a start of 1000 and an end of 1250 log "250ms". The trace is
                        // written whether or not the command failed.
                        int duration = (Environment.TickCount & Int32.MaxValue) - timeStart;
                        TVT.AjouteDebug("CompaniesAddNewCompany: duration of SQL: " + duration.ToString() + "ms");
                    }
                    break;
            }
        }

        /// <summary>
        /// retrieve all the users of a given company
        /// </summary>
        /// <param name="company_ID">company id</param>
        /// <param name="import">true if imports are autorized</param>
        public List<TVTUser> getTVTUserList(int company_ID, bool import)
        {
            // Case 1 receives only company_ID, so the import flag has an effect only through the
            // SQL variant, which is also passed the fixed values 0, 0 and "".
            switch (TVT.typeDB)
            {
                case 1:
                    return getTVTUserListCE(company_ID);
                case 2:
                    return getTVTUserListSQL(company_ID, import, 0, 0, "");
                default:
                    /*
                     * DB Type = DB_TYPE_MDB
                     * the default type is for jet (mdb file), e.g. default.
                     */
                    List<TVTUser> list = new List<TVTUser>();
                    OleDbConnection myConnection = null;
                    // The start time is taken before the connection is opened, so the traced
                    // duration includes connecting as well as the query.
                    int timeStart = Environment.TickCount & Int32.MaxValue;
                    try
                    {
                        // Reads here use myConnectionStringRead, while the insert, update and
                        // delete paths use myConnectionString.
                        myConnection = new OleDbConnection(myConnectionStringRead);

                        if (myConnection != null)
                        {
                            myConnection.Open();

                            // company_ID is an int, so it is concatenated as plain digits: 12
                            // gives "...((users.company_ID)=12) ORDER BY users.name;".
                            String nameSQL =
                                "SELECT * FROM users WHERE ((users.company_ID)=" + company_ID + ") ORDER BY users.name;";

                            OleDbCommand cmd = new OleDbCommand(nameSQL);
                            cmd.Connection = myConnection;
                            OleDbDataReader rd = cmd.ExecuteReader();
                            while (rd.Read())
                            {
                                TVTUser user = new TVTUser();
                                // Columns are read by ordinal from SELECT *, so this mapping
                                // depends on the column order of the users table, and inserting or
                                // moving a column shifts every later index. A NULL column leaves
                                // the matching field at whatever value a new TVTUser starts with.
                                if (!rd.IsDBNull(0)) user.Compteur = rd.GetInt32(0);
                                if (!rd.IsDBNull(1)) user.Name = rd.GetString(1);
                                if (!rd.IsDBNull(2)) user.Password = rd.GetString(2);
                                if (!rd.IsDBNull(3)) user.Groupe = rd.GetInt32(3);
                                if (!rd.IsDBNull(4)) user.email = rd.GetString(4);
                                if (!rd.IsDBNull(5)) user.info = rd.GetString(5);
                                if (!rd.IsDBNull(6)) user.company_ID = rd.GetInt32(6);
                                if (!rd.IsDBNull(7)) user.flag = rd.GetInt32(7);
                                if (!rd.IsDBNull(8)) user.startingLevel = rd.GetInt32(8);
                                if (!rd.IsDBNull(9)) user.rightString = rd.GetString(9);
                                if (!rd.IsDBNull(10)) user.startingLevelDesigns = rd.GetInt32(10);
                                if (!rd.IsDBNull(11)) user.startingLevelVideos = rd.GetInt32(11);
                                if (!rd.IsDBNull(12)) user.startingLevelGroups = rd.GetInt32(12);
                                if (!rd.IsDBNull(13)) user.startingLevelTemplates = rd.GetInt32(13);
                                if (!rd.IsDBNull(14)) user.startingLevelTemplates1 = rd.GetString(14);
                                if (!rd.IsDBNull(15)) user.Admin = rd.GetInt32(15);
                                if (!rd.IsDBNull(16)) user.referencedUser = rd.GetInt32(16);
                                if (!rd.IsDBNull(17)) user.startingLevelDatabase = rd.GetInt32(17);
                                if (!rd.IsDBNull(18)) user.startingLevelTemplates1b = rd.GetInt32(18);
                                if (!rd.IsDBNull(19)) user.dashboardNum = rd.GetInt32(19);
                                if (!rd.IsDBNull(20)) user.startingLevelDashboard = rd.GetInt32(20);
                                if (!rd.IsDBNull(21)) user.startingLevelMessage = rd.GetInt32(21);
                                if (!rd.IsDBNull(22)) user.param1 = rd.GetString(22);
                                if (!rd.IsDBNull(23)) user.param2 = rd.GetString(23);
                                if (!rd.IsDBNull(24)) user.param3 = rd.GetString(24);
                                if (!rd.IsDBNull(25)) user.param4 = rd.GetString(25);
                                if (!rd.IsDBNull(26)) user.param5 = rd.GetString(26);
                                if (!rd.IsDBNull(27)) user.headLevelDesigns = rd.GetInt32(27);
                                if (!rd.IsDBNull(28)) user.headLevelVideos = rd.GetInt32(28);
                                if (!rd.IsDBNull(29)) user.headLevelTemplates = rd.GetInt32(29);
                                if (!rd.IsDBNull(30)) user.headLevelDatabase = rd.GetInt32(30);
                                if (!rd.IsDBNull(31)) user.headLevelTemplates1b = rd.GetInt32(31);
                                if (!rd.IsDBNull(32)) user.headLevel = rd.GetInt32(32);
                                if (!rd.IsDBNull(33)) user.bookingConfigurationNum = rd.GetInt32(33);
                                if (!rd.IsDBNull(34)) user.startingLevelCommands = rd.GetInt32(34);
                                if (!rd.IsDBNull(35)) user.startingLevelMD = rd.GetInt32(35);
                                // This runs once per row, after all 36 columns are read. It
                                // receives rightString as loaded from column 9, or that field's
                                // initial value when the column is NULL.
                                user.R.chargeRights(user.rightString);
                                list.Add(user);
                            }
                            rd.Close();
                            rd.Dispose();
                        }
                    }
                    catch (Exception exp)
                    {
                        // On failure the users added before the exception are still returned. A
                        // partial or empty list therefore looks like success except for the error
                        // field, which this path also sends to the debug log.
                        error = exp.Message;
                        TVT.AjouteDebug(error);
                    }
                    finally
                    {
                        if (myConnection != null)
                        {
                            if (myConnection.State == ConnectionState.Open)
                            { myConnection.Close(); }
                            myConnection.Dispose();
                        }
                    }
                    if (TVT.traceDuration)
                    {
                        int duration = (Environment.TickCount & Int32.MaxValue) - timeStart;
                        TVT.AjouteDebug("getTVTUserList: duration of SQL: " + duration.ToString() + "ms");
                    }
                    return list;
            }
        }

        public void TVTUserUpdate(TVTUser user)
        {
            // The cannotSaveRights check comes before the backend switch, so such a user is
            // skipped on all three backends, not only on Jet.
            if (user.cannotSaveRights) return;
            switch (TVT.typeDB)
            {
                case 1:
                    TVTUserUpdateCE(user);
                    return;
                case 2:
                    TVTUserUpdateSQL(user);
                    return;
                default:
                    /*
                     * DB Type = DB_TYPE_MDB
                     * the default type is for jet (mdb file), e.g. default.
                     */
                    {
                        OleDbConnection myConnection = null;
                        int timeStart = Environment.TickCount & Int32.MaxValue;
                        try
                        {
                            myConnection = new OleDbConnection(myConnectionString);

                            if (myConnection != null)
                            {
                                myConnection.Open();

                                // Only the text fields use ? markers. The integer fields are
                                // written into the SQL text as quoted literals, so a Groupe of 3
                                // becomes users.[Groupe]='3'. The row is matched on Compteur, and
                                // a Compteur with no row updates nothing without raising an error.
                                String nameSQL =
                                    "UPDATE users SET users.[Name]=?,users.[Password]=?,users.[param1]=?,users.[param2]=?,users.[param3]=?,users.[param4]=?,users.[param5]=?,"
                                    + "users.[Groupe]='" + user.Groupe + "',"
                                    + "users.[email]=?,"
                                    + "users.[info]=?,"
                                    + "users.[flag]='" + user.flag + "'," +
                                    "users.[startingLevel]='" + user.startingLevel + "'," +
                                    "users.[rightString]=?," +
                                    "users.[startingLevelDesigns]='" + user.startingLevelDesigns + "'," +
                                    "users.[startingLevelCommands]='" + user.startingLevelCommands + "'," +
                                    "users.[startingLevelVideos]='" + user.startingLevelVideos + "'," +
                                    "users.[startingLevelGroups]='" + user.startingLevelGroups + "'," +
                                    "users.[startingLevelDashboard]='" + user.startingLevelDashboard + "'," +
                                    "users.[startingLevelMessage]='" + user.startingLevelMessage + "'," +
                                    "users.[startingLevelTemplates]='" + user.startingLevelTemplates + "'," +
                                    "users.[startingLevelDatabase]='" + user.startingLevelDatabase + "'," +
                                    "users.[startingLevelMD]='" + user.startingLevelMD + "'," +
                                    "users.[startingLevelTemplates1]=?," +
                                    "users.[startingLevelTemplates1b]='" + user.startingLevelTemplates1b + "'," +
                                    "users.[Admin]='" + user.Admin + "'," +
                                    "users.[dashboardNum]='" + user.dashboardNum + "'," +
                                    "users.[referencedUser]='" + user.referencedUser + "'," +
                                    "users.[bookingConfigurationNum]='" + user.bookingConfigurationNum + "'," +
                                    "users.[headLevelDesigns]='" + user.headLevelDesigns + "'," +
                                    "users.[headLevelVideos]='" + user.headLevelVideos + "'," +
                                    "users.[headLevelTemplates]='" + user.headLevelTemplates + "'," +
                                    "users.[headLevelDatabase]='" + user.headLevelDatabase + "'," +
                                    "users.[headLevelTemplates1b]='" + user.headLevelTemplates1b + "'," +
                                    "users.[headLevel]='" + user.headLevel + "'" +
                                    " WHERE ((users.Compteur)=" + user.Compteur + ");";

                                OleDbCommand cmd = new OleDbCommand(nameSQL);
                                // These eleven values must be added in the order of the ? markers
                                // above: Name, Password, param1 to param5, email, info,
                                // rightString, startingLevelTemplates1. OleDb binds by position
                                // and ignores these names. Unlike TVTUserAdd, a null Name or
                                // Password is passed on as null here.
                                cmd.Parameters.Add("@Name", OleDbType.Char, 50).Value = user.Name;
                                cmd.Parameters.Add("@Password", OleDbType.Char, 50).Value = user.Password;
                                cmd.Parameters.Add("@param1", OleDbType.Char, 4000).Value = user.param1;
                                cmd.Parameters.Add("@param2", OleDbType.Char, 4000).Value = user.param2;
                                cmd.Parameters.Add("@param3", OleDbType.Char, 4000).Value = user.param3;
                                cmd.Parameters.Add("@param4", OleDbType.Char, 4000).Value = user.param4;
                                cmd.Parameters.Add("@param5", OleDbType.Char, 4000).Value = user.param5;
                                cmd.Parameters.Add("@email", OleDbType.Char, 50).Value = user.email;
                                cmd.Parameters.Add("@info", OleDbType.Char, 512).Value = user.info;
                                // The declared size of rightString follows its length. An empty or
                                // null string binds "" with size 50. Otherwise the size is (length
                                // + 1) * 2, so a 20-character string gets size 42.
                                if (user.rightString == null || user.rightString == "")
                                {
                                    cmd.Parameters.Add("@rightString", OleDbType.Char, 50).Value = "";
                                }
                                else
                                {
                                    int l = user.rightString.Length;
                                    l = l + 1;
                                    cmd.Parameters.Add("@rightString", OleDbType.Char, l * 2).Value = user.rightString;
                                }
                                cmd.Parameters.Add("@startingLevelTemplates1", OleDbType.Char, 255).Value = user.startingLevelTemplates1;
                                cmd.Connection = myConnection;
                                cmd.ExecuteNonQuery();
                                cmd.Dispose();
                            }
                        }
                        catch (Exception exp)
                        {
                            // As in the other Jet paths, the message is stored but not logged, and
                            // the method returns normally.
                            error = exp.Message;
                        }
                        finally
                        {
                            if (myConnection != null)
                            {
                                if (myConnection.State == ConnectionState.Open)
                                { myConnection.Close(); }
                                myConnection.Dispose();
                            }
                        }
                        if (TVT.traceDuration)
                        {
                            int duration = (Environment.TickCount & Int32.MaxValue) - timeStart;
                            TVT.AjouteDebug("TVTUserUpdate: duration of SQL: " + duration.ToString() + "ms");
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Runs on a connection the caller has already opened and leaves that connection open. It
        /// neither catches exceptions nor disposes the connection, so both are left to the caller,
        /// as TVTUserDelete does. DELETE * is the Jet form of a row delete.
        /// </summary>
        public void TVTUserDelete1(ref OleDbConnection myConnection, int id)
        {
            String nameSQL =
                "DELETE * FROM users WHERE (((users.Compteur)=" + id + "));";

            OleDbCommand cmd = new OleDbCommand(nameSQL);
            cmd.Connection = myConnection;
            cmd.ExecuteNonQuery();
            cmd.Dispose();

        }
        /// <summary>
        /// Delete a user with its id
        /// </summary>
        /// <param name="id">user id</param>
        public void TVTUserDelete(int id)
        {
            switch (TVT.typeDB)
            {
                case 1:
                    TVTUserDeleteCE(id);
                    return;
                case 2:
                    TVTUserDeleteSQL(id);
                    return;
                default:
                    /*
                     * DB Type = DB_TYPE_MDB
                     * the default type is for jet (mdb file), e.g. default.
                     */
                    OleDbConnection myConnection = null;
                    int timeStart = Environment.TickCount & Int32.MaxValue;
                    try
                    {
                        myConnection = new OleDbConnection(myConnectionString);

                        if (myConnection != null)
                        {
                            myConnection.Open();
                            // The open connection is passed to TVTUserDelete1, and any exception
                            // from the delete lands in the catch below.
                            TVTUserDelete1(ref myConnection, id);
                        }
                    }
                    catch (Exception exp)
                    {
                        // A failed delete leaves only its message in error. A Compteur with no row
                        // deletes nothing and reports nothing.
                        error = exp.Message;
                    }
                    finally
                    {
                        if (myConnection != null)
                        {
                            if (myConnection.State == ConnectionState.Open)
                            { myConnection.Close(); }
                            myConnection.Dispose();
                        }
                    }
                    if (TVT.traceDuration)
                    {
                        int duration = (Environment.TickCount & Int32.MaxValue) - timeStart;
                        TVT.AjouteDebug("TVTUserDelete: duration of SQL: " + duration.ToString() + "ms");
                    }
                    break;
            }
        }
        /// <summary>
        /// Adds a new user.
        /// </summary>
        /// <param name="user">user to add</param>
        /// <param name="company_ID">ID of its company</param>
        public void TVTUserAdd(TVTUser user, int company_ID)
        {
            // Types 1 and 2 receive company_ID separately from the user, like the Jet path below.
            switch (TVT.typeDB)
            {
                case 1:
                    TVTUserAddCE(user, company_ID);
                    return;
                case 2:
                    TVTUserAddSQL(user, company_ID);
                    return;
                default:
                    /*
                     * DB Type = DB_TYPE_MDB
                     * the default type is for jet (mdb file), e.g. default.
                     */
                    OleDbConnection myConnection = null;
                    int timeStart = Environment.TickCount & Int32.MaxValue;
                    try
                    {
                        myConnection = new OleDbConnection(myConnectionString);

                        if (myConnection != null)
                        {
                            myConnection.Open();
                            // The VALUES list below must keep the same thirty positions as this
                            // column list. Six of the positions are ? markers and the rest are
                            // literals built from the user fields.
                            String nameSQL =
                                "INSERT INTO users([Name],[Password],[Groupe],[email],[info],[company_ID],[flag],[startingLevel],[rightString],[startingLevelDesigns],[startingLevelCommands],[startingLevelVideos],[startingLevelGroups],[startingLevelDashboard],[startingLevelMessage],[startingLevelTemplates],[startingLevelDatabase],[startingLevelMD],[startingLevelTemplates1],[startingLevelTemplates1b],[Admin],[dashboardNum],[referencedUser],[bookingConfigurationNum],[headLevelDesigns],[headLevelVideos],[headLevelTemplates],[headLevelDatabase],[headLevelTemplates1b],[headLevel]) VALUES (";

                            nameSQL += "?,";

                            nameSQL += "?,";
                            nameSQL += "'" + user.Groupe + "',";
                            nameSQL += "?,";
                            nameSQL += "?,";
                            // The new row gets the company_ID argument, not user.company_ID.
                            nameSQL += "'" + company_ID + "',";
                            nameSQL += "'" + user.flag + "',";
                            nameSQL += "'" + user.startingLevel + "',";
                            nameSQL += "?,";
                            nameSQL += "'" + user.startingLevelDesigns + "',";
                            nameSQL += "'" + user.startingLevelCommands + "',";
                            nameSQL += "'" + user.startingLevelVideos + "',";
                            nameSQL += "'" + user.startingLevelGroups + "',";
                            nameSQL += "'" + user.startingLevelDashboard + "',";
                            nameSQL += "'" + user.startingLevelMessage + "',";
                            nameSQL += "'" + user.startingLevelTemplates + "',";
                            nameSQL += "'" + user.startingLevelDatabase + "',";
                            nameSQL += "'" + user.startingLevelMD + "',";
                            nameSQL += "?,";
                            nameSQL += "'" + user.startingLevelTemplates1b + "',";
                            nameSQL += "'" + user.Admin + "',";
                            nameSQL += "'" + user.dashboardNum + "',";
                            nameSQL += "'" + user.referencedUser + "',";
                            nameSQL += "'" + user.bookingConfigurationNum + "',";
                            nameSQL += "'" + user.headLevelDesigns + "',";
                            nameSQL += "'" + user.headLevelVideos + "',";
                            nameSQL += "'" + user.headLevelTemplates + "',";
                            nameSQL += "'" + user.headLevelDatabase + "',";
                            nameSQL += "'" + user.headLevelTemplates1b + "',";
                            nameSQL += "'" + user.headLevel + "');";


                            // The name is logged before the null check below, so a null name shows
                            // as nothing after the colon.
                            TVT.AjouteDebug("TVTUserAdd:" + user.Name);
                            // Replacing a null Name or Password changes the caller's TVTUser
                            // object as well as the stored row.
                            if (user.Name == null) user.Name = "";
                            if (user.Password == null) user.Password = "";

                            OleDbCommand cmd = new OleDbCommand(nameSQL);
                            // The six Add calls follow the order of the six ? markers: Name,
                            // Password, email, info, rightString, startingLevelTemplates1. Their
                            // sizes match those used in TVTUserUpdate.
                            cmd.Parameters.Add("@Name", OleDbType.Char, 50).Value = user.Name;
                            cmd.Parameters.Add("@Password", OleDbType.Char, 50).Value = user.Password;
                            cmd.Parameters.Add("@email", OleDbType.Char, 50).Value = user.email;
                            cmd.Parameters.Add("@info", OleDbType.Char, 512).Value = user.info;
                            if (user.rightString == null || user.rightString == "")
                            {
                                cmd.Parameters.Add("@rightString", OleDbType.Char, 50).Value = "";
                            }
                            else
                            {
                                int l = user.rightString.Length;
                                l = l + 1;
                                cmd.Parameters.Add("@rightString", OleDbType.Char, l * 2).Value = (object)user.rightString;
                            }
                            cmd.Parameters.Add("@startingLevelTemplates1", OleDbType.Char, 255).Value = (object)user.startingLevelTemplates1;

                            cmd.Connection = myConnection;
                            cmd.ExecuteNonQuery();
                            // @@Identity returns the last identity value generated on this
                            // connection. It is therefore read with the same command, right after
                            // the insert and before finally closes the connection, to give the new
                            // row's Compteur back to the caller through user.Compteur.
                            nameSQL = "Select @@Identity";
                            cmd.CommandText = nameSQL;
                            // The scalar is cast to Int32. If the insert or this cast throws,
                            // Compteur keeps the value it had before the call.
                            user.Compteur = (Int32)cmd.ExecuteScalar();
                            cmd.Dispose();
                        }
                    }
                    catch (Exception exp)
                    {
                        // Unlike the other Jet write paths, the add failure is also sent to the
                        // debug log with a method prefix.
                        error = exp.Message;
                        TVT.AjouteDebug("TVTUserAdd: error: " + error);
                    }
                    finally
                    {
                        if (myConnection != null)
                        {
                            if (myConnection.State == ConnectionState.Open)
                            { myConnection.Close(); }
                            myConnection.Dispose();
                        }
                    }
                    if (TVT.traceDuration)
                    {
                        int duration = (Environment.TickCount & Int32.MaxValue) - timeStart;
                        TVT.AjouteDebug("TVTUserAdd: duration of SQL: " + duration.ToString() + "ms");
                    }

                    break;
            }
        }

        /// <summary>
        /// Finds a room with an ID. returns null if not found.
        /// </summary>
        /// <param name="id">id of the room</param>
        public Room findRoom(int company_ID, int id)
        {

            // The switch has only a default label, so the inner test alone decides the result. For
            // typeDB 2 the first room from getRoomSQL(id, 1) is returned. For any other type, or a
            // null or empty list, the method returns null.
            List<Room> list;
            switch (TVT.typeDB)
            {
                default:
                    if (TVT.typeDB != 2)
                    {
                        break;
                    }
                    list = getRoomSQL(id, 1);
                    if (list != null && list.Count > 0) return list[0];
                    break;

            }
            return null;
        }
        public Batiment findBatiment(int id)
        {
            // Same pattern as findRoom. Mode 1 looks a building up by its own ID, according to the
            // summary of getBatiments. Types other than 2, and empty or null results, give null.
            List<Batiment> list;
            switch (TVT.typeDB)
            {
                default:
                    if (TVT.typeDB != 2)
                    {
                        break;
                    }
                    list = getBatimentSQL(id, 1);
                    if (list != null && list.Count > 0) return list[0];
                    break;

            }
            return null;
        }

        public void BatimentUpdateUbeeLastModified(int id, int com)
        {
            // Only typeDB 2 passes id and com on to the SQL variant. Every other backend returns
            // without doing or reporting anything.
            switch (TVT.typeDB)
            {
                default:
                    if (TVT.typeDB != 2)
                    {
                        break;
                    }
                    BatimentUpdateUbeeLastModifiedSQL(id, com);
                    break;

            }

        }

        public void IPX800UpdateLastModified(int id, int com)
        {
            // Acts only for typeDB 2. Other types return silently.
            switch (TVT.typeDB)
            {
                default:
                    if (TVT.typeDB != 2)
                    {
                        break;
                    }
                    IPX800UpdateLastModifiedSQL(id, com);
                    break;

            }

        }
        public void IPX800ValsLastModified(int id, int i1, int i2, int o1, int o2)
        {
            // Only typeDB 2 forwards the four values i1, i2, o1 and o2. Other types do nothing.
            switch (TVT.typeDB)
            {
                default:
                    if (TVT.typeDB != 2)
                    {
                        break;
                    }
                    IPX800ValsLastModifiedSQL(id, i1, i2, o1, o2);
                    break;

            }

        }


        public List<TVTBookingElt> getTVTRoomBookingElts(int company_ID, int id)
        {
            // Case 1 receives only company_ID, and id is not passed on. Jet and unknown types
            // return null rather than an empty list, so callers must check for null.
            switch (TVT.typeDB)
            {
                case 1:
                    return getTVTRoomBookingEltsCE(company_ID);
                case 2:
                    return getTVTRoomBookingEltsSQL(company_ID, id);
                default:
                    return null;
            }
        }
        public void TVTBookingUpdate(TVTBookingElt user, int company_ID)
        {
            switch (TVT.typeDB)
            {
                // An idBElt of 0 marks a configuration that has no row yet.
                case 1:
                    // as TVTBookingUpdateSQL: a new configuration is added with its buildings and their rooms
                    if (user.idBElt == 0)
                    {
                        TVTBookingEltUpdateCE(user, company_ID);
                        if (user.idBElt == 0) return;   // the insert failed: modifs stays set, no buildings under id 0
                        user.modifs = false;
                        if (user.Batiments != null && user.Batiments.Count > 0)
                        {
                            BatimentAddAllCE(user);
                        }
                        return;
                    }
                    if (user.modifs)
                    {
                        TVTBookingEltUpdateCE(user, company_ID);
                        user.modifs = false;
                    }
                    // For an existing configuration, the element row is rewritten only when modifs
                    // is set, but buildings and their rooms are always written.
                    BatimentUpdateAllCE(user);
                    if (user.Batiments != null)
                    {
                        foreach (Batiment b in user.Batiments)
                        {
                            RoomUpdateAllCE(b);
                            // Rooms queued in deletedRooms are removed after the building's rooms
                            // are updated. The queue is then replaced by a new empty list so that
                            // a later save does not delete them again.
                            foreach (int id in b.deletedRooms)
                            {
                                RoomDeleteCE(id);
                            }
                            b.deletedRooms = new List<int>();
                        }
                    }
                    if (user.deleteBatiments != null)
                    {
                        foreach (int id in user.deleteBatiments)
                        {
                            // A stub Batiment that carries only the id is enough to remove that
                            // building's rooms. The rooms are removed first and then the building
                            // row.
                            RoomDeleteAllCE(new Batiment { id = id });
                            BatimentDeleteCE(id);
                        }
                    }
                    return;
                case 2:
                    // The SQL variant is given the whole configuration. Jet and unknown types do
                    // nothing.
                    TVTBookingUpdateSQL(user, company_ID);
                    return;
                default:
                    return;
            }

        }
        /// <summary>
        /// Returns the list of the batiments of a booking configuration
        /// if mode = 0, returns the batiments of the room 
        /// if mode = 1, returns the batiments from the ID of the batiment
        /// </summary>
        public List<Batiment> getBatiments(int bookingElt, int mode = 0)
        {
            // Case 1 ignores mode and gets only bookingElt. Jet and unknown types return null.
            switch (TVT.typeDB)
            {
                case 1:
                    return getBatimentCE(bookingElt);
                case 2:
                    return getBatimentSQL(bookingElt, mode);
                default:
                    return null;
            }
        }

        public void TVTBookingDelete(int bookingElt)
        {
            switch (TVT.typeDB)
            {
                case 1:
                    // Case 1 is called with a fixed second argument of 0. Jet and unknown types
                    // delete nothing.
                    TVTBookingEltDeleteCE(bookingElt, 0);
                    return;
                case 2:
                    TVTBookingDeleteSQL(bookingElt);
                    return;
                default:
                    return;
            }

        }

        public List<TVTDashboardItem> getTVTDashboardItemList(int dashboard)
        {
            switch (TVT.typeDB)
            {
                case 1:
                    return getTVTDashboardItemListCE(dashboard);
                case 2:
                    return getTVTDashboardItemListSQL(dashboard);
                default:
                    /*
                     * DB Type = DB_TYPE_MDB
                     * the default type is for jet (mdb file), e.g. default.
                     */
                    List<TVTDashboardItem> list = new List<TVTDashboardItem>();
                    OleDbConnection myConnection = null;
                    // The timing covers opening the read connection as well as running the query.
                    int timeStart = Environment.TickCount & Int32.MaxValue;
                    try
                    {
                        myConnection = new OleDbConnection(myConnectionStringRead);

                        if (myConnection != null)
                        {
                            myConnection.Open();

                            // [order] is bracketed because ORDER is an SQL reserved word. Items
                            // come back sorted by that column within one dashboard.
                            String nameSQL =
                                "SELECT * FROM ApplicationItems WHERE ((ApplicationItems.dashboard)=" + dashboard + ") ORDER BY ApplicationItems.[order];";

                            OleDbCommand cmd = new OleDbCommand(nameSQL);
                            cmd.Connection = myConnection;
                            OleDbDataReader rd = cmd.ExecuteReader();
                            while (rd.Read())
                            {
                                TVTDashboardItem dim = new TVTDashboardItem();
                                // The eleven columns of ApplicationItems are read by ordinal from
                                // SELECT *, so a change in column order shifts these indexes. A
                                // NULL column leaves the matching field at its initial value.
                                if (!rd.IsDBNull(0)) dim.compteur = rd.GetInt32(0);
                                if (!rd.IsDBNull(1)) dim.dashboard = rd.GetInt32(1);
                                if (!rd.IsDBNull(2)) dim.type = rd.GetInt32(2);
                                if (!rd.IsDBNull(3)) dim.mid = rd.GetInt32(3);
                                if (!rd.IsDBNull(4)) dim.order = rd.GetInt32(4);
                                if (!rd.IsDBNull(5)) dim.name = rd.GetString(5);
                                if (!rd.IsDBNull(6)) dim.Param1 = rd.GetString(6);
                                if (!rd.IsDBNull(7)) dim.Param2 = rd.GetString(7);
                                if (!rd.IsDBNull(8)) dim.Param3 = rd.GetString(8);
                                if (!rd.IsDBNull(9)) dim.Param4 = rd.GetString(9);
                                if (!rd.IsDBNull(10)) dim.Param5 = rd.GetString(10);
                                list.Add(dim);
                            }
                            rd.Close();
                            rd.Dispose();
                        }
                    }
                    catch (Exception exp)
                    {
                        // As in getTVTUserList, a failure returns the items read so far and logs
                        // the message.
                        error = exp.Message;
                        TVT.AjouteDebug(error);
                    }
                    finally
                    {
                        if (myConnection != null)
                        {
                            if (myConnection.State == ConnectionState.Open)
                            { myConnection.Close(); }
                            myConnection.Dispose();
                        }
                    }
                    if (TVT.traceDuration)
                    {
                        int duration = (Environment.TickCount & Int32.MaxValue) - timeStart;
                        TVT.AjouteDebug("getTVTDashboardList: duration of SQL: " + duration.ToString() + "ms");
                    }
                    return list;
            }
        }

        public void TVTDashboardItemsUpdate(TVTDashboardItem user)
        {
            switch (TVT.typeDB)
            {
                case 1:
                    TVTDashboardItemsUpdateCE(user);
                    return;
                case 2:
                    TVTDashboardItemsUpdateSQL(user);
                    return;
                default:
                    /*
                     * DB Type = DB_TYPE_MDB
                     * the default type is for jet (mdb file), e.g. default.
                     */
                    {
                        OleDbConnection myConnection = null;
                        int timeStart = Environment.TickCount & Int32.MaxValue;
                        try
                        {
                            myConnection = new OleDbConnection(myConnectionString);

                            if (myConnection != null)
                            {
                                myConnection.Open();

                                // name and Param1 to Param5 are ? markers, bound in that order by
                                // the six Add calls below. type, mid and order are written into
                                // the text as quoted literals. The row is matched on compteur.
                                String nameSQL =
                                    "UPDATE ApplicationItems SET ApplicationItems.[name]=?"
                                    + ",ApplicationItems.[type]='" + user.type + "'"
                                    + ",ApplicationItems.[mid]='" + user.mid + "'"
                                    + ",ApplicationItems.[order]='" + user.order + "'"
                                    + ",ApplicationItems.[Param1]=?"
                                    + ",ApplicationItems.[Param2]=?"
                                    + ",ApplicationItems.[Param3]=?"
                                    + ",ApplicationItems.[Param4]=?"
                                    + ",ApplicationItems.[Param5]=?"
                                    + " WHERE ((ApplicationItems.Compteur)=" + user.compteur + ");";
                                // The full statement text is logged on every call, not only when
                                // traceDuration is set. The text values show as ? because they are
                                // bound separately.
                                TVT.AjouteDebug("TVTDashboardItem:" + nameSQL);

                                OleDbCommand cmd = new OleDbCommand(nameSQL);
                                // The Add order must match the marker order name, Param1, Param2,
                                // Param3, Param4, Param5, because OleDb binds by position.
                                cmd.Parameters.Add("@name", OleDbType.Char, 255).Value = user.name;
                                cmd.Parameters.Add("@Param1", OleDbType.Char, 4000).Value = user.Param1;
                                cmd.Parameters.Add("@Param2", OleDbType.Char, 4000).Value = user.Param2;
                                cmd.Parameters.Add("@Param3", OleDbType.Char, 4000).Value = user.Param3;
                                cmd.Parameters.Add("@Param4", OleDbType.Char, 4000).Value = user.Param4;
                                cmd.Parameters.Add("@Param5", OleDbType.Char, 4000).Value = user.Param5;

                                cmd.Connection = myConnection;
                                cmd.ExecuteNonQuery();
                                cmd.Dispose();
                            }
                        }
                        catch (Exception exp)
                        {
                            // The error is stored without being logged, and the duration trace
                            // below still runs.
                            error = exp.Message;
                        }
                        finally
                        {
                            if (myConnection != null)
                            {
                                if (myConnection.State == ConnectionState.Open)
                                { myConnection.Close(); }
                                myConnection.Dispose();
                            }
                        }
                        if (TVT.traceDuration)
                        {
                            int duration = (Environment.TickCount & Int32.MaxValue) - timeStart;
                            TVT.AjouteDebug("TVTDashboardUpdate: duration of SQL: " + duration.ToString() + "ms");
                        }
                        break;
                    }
            }
        }
    }
}
