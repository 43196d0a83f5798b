/*
 * Stores, reads, changes and removes rows of the Applications, ApplicationItems and Licences
 * tables in SQL Server through ADO.NET, with one parameterized command per row. Every public
 * method opens its own SqlConnection and catches any exception into the shared error field instead
 * of throwing. It then closes and disposes the connection in finally, so callers must check error
 * to learn of a failure. List reads use myConnectionStringRead while every write uses
 * myConnectionString, and inserts fetch the new key with Select @@Identity on the same connection
 * and write it back into the object's compteur. Removing a folder dashboard goes through a
 * recursive helper that shares one open connection down the whole tree.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.Data;
using System.Data.SqlClient;
using System.Data.SqlServerCe;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {

        /// <summary>
        /// Removes the single ApplicationItems row whose compteur equals id; an id with no matching
        /// row deletes nothing and records no error.
        /// </summary>
        public void TVTDashboardItemDeleteSQL(int id)
        {
            // Declared outside try so finally can reach it even when Open throws; it stays null
            // only if the constructor itself throws, for example on a malformed connection string.
            SqlConnection myConnection = null;
            try
            {

                myConnection = new SqlConnection(myConnectionString);
                // A new expression never yields null, so this branch always runs once the
                // constructor returns.
                if (myConnection != null)
                {
                    myConnection.Open();
                    string myQuery = "DELETE FROM ApplicationItems WHERE (((ApplicationItems.compteur)=@id));";
                    SqlCommand myCommand = new SqlCommand(myQuery);
                    myCommand.Connection = myConnection;
                    myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Failures are not rethrown: only the message is kept in error, so the caller sees
                // a normal return and must inspect error to notice anything went wrong.
                error = ex.Message;
            }
            finally
            {
                // Runs on success and failure alike; Close is attempted only when Open succeeded,
                // and Dispose releases the connection in both cases. Every method below repeats
                // this pattern.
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

        /// <summary>
        /// Empties a dashboard by deleting every ApplicationItems row whose dashboard column equals
        /// dashboard.compteur; the dashboard object and its ldi list are left unchanged in memory.
        /// </summary>
        public void TVTDashboardItemDeleteAllSQL(TVTDashboard dashboard)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string myQuery = "DELETE FROM ApplicationItems WHERE (((ApplicationItems.dashboard)=@dashboard));";
                    SqlCommand myCommand = new SqlCommand(myQuery);
                    myCommand.Connection = myConnection;
                    // A null dashboard throws here, inside try, so it ends up only as a message in
                    // error.
                    myCommand.Parameters.Add("@dashboard", SqlDbType.Int).Value = dashboard.compteur;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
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

        /// <summary>
        /// Inserts one ApplicationItems row built from the item, then stores the generated key in
        /// user.compteur so that value can later be handed to TVTDashboardItemDeleteSQL.
        /// </summary>
        public void TVTDashboardItemAddSQL(TVTDashboardItem user)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string myQuery = "INSERT INTO ApplicationItems([dashboard],[type1],[mid],[order1],[name],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (@dashboard,@type1,@mid,@order1,@name,@Param1,@Param2,@Param3,@Param4,@Param5);";
                    SqlCommand myCommand = new SqlCommand(myQuery);

                    // The parameters are bound before the command gets its connection; that order
                    // is harmless because nothing is sent until ExecuteNonQuery.
                    myCommand.Parameters.Add("@dashboard", SqlDbType.Int).Value = user.dashboard;
                    myCommand.Parameters.Add("@type1", SqlDbType.Int).Value = user.type;
                    myCommand.Parameters.Add("@mid", SqlDbType.Int).Value = user.mid;
                    myCommand.Parameters.Add("@order1", SqlDbType.Int).Value = user.order;
                    // Null strings are sent as empty strings, so these columns receive an empty
                    // string rather than NULL; size -1 declares nvarchar(max) for Param1 to Param5
                    // while name is capped at 255.
                    myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name == null ? "" : user.name;
                    myCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, -1).Value = user.Param1 == null ? "" : user.Param1;
                    myCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, -1).Value = user.Param2 == null ? "" : user.Param2;
                    myCommand.Parameters.Add("@Param3", SqlDbType.NVarChar, -1).Value = user.Param3 == null ? "" : user.Param3;
                    myCommand.Parameters.Add("@Param4", SqlDbType.NVarChar, -1).Value = user.Param4 == null ? "" : user.Param4;
                    myCommand.Parameters.Add("@Param5", SqlDbType.NVarChar, -1).Value = user.Param5 == null ? "" : user.Param5;

                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                    // Reuses the same command on the same connection: @@Identity reports the last
                    // identity value produced on this connection, here the row just inserted. The
                    // earlier parameters stay attached, but this query does not refer to them.
                    myQuery = "Select @@Identity";
                    myCommand.CommandText = myQuery;
                    // If the identity comes back NULL, Convert.ToInt32 throws
                    // InvalidCastException, which lands in the catch and leaves compteur at its
                    // earlier value.
                    user.compteur = Convert.ToInt32(myCommand.ExecuteScalar());

                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                // Besides storing it in error, this path also hands the message to AjouteDebugSQL.
                AjouteDebugSQL("TVTDashboardAdd: error:" + error);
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

        /// <summary>
        /// Inserts every item of dashboard.ldi over one shared connection and writes each new key
        /// back into that item's compteur. Each row's dashboard column comes from the item's own
        /// dashboard field, not from the argument's compteur, so callers must set it on every item
        /// first.
        /// </summary>
        public void TVTDashboardItemAddAllSQL(TVTDashboard dashboard)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // There is no transaction and the catch sits outside the loop. If the third of
                    // five inserts fails, the first two rows stay in the table with their compteur
                    // set and the last three are never attempted. A null ldi throws here and is
                    // caught the same way.
                    for (int i = 0; i < dashboard.ldi.Count; i++)
                    {
                        TVTDashboardItem user = dashboard.ldi[i];
                        string myQuery = "INSERT INTO ApplicationItems([dashboard],[type1],[mid],[order1],[name],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (@dashboard,@type1,@mid,@order1,@name,@Param1,@Param2,@Param3,@Param4,@Param5);";
                        SqlCommand myCommand = new SqlCommand(myQuery);

                        myCommand.Parameters.Add("@dashboard", SqlDbType.Int).Value = user.dashboard;
                        myCommand.Parameters.Add("@type1", SqlDbType.Int).Value = user.type;
                        myCommand.Parameters.Add("@mid", SqlDbType.Int).Value = user.mid;
                        myCommand.Parameters.Add("@order1", SqlDbType.Int).Value = user.order;
                        myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name == null ? "" : user.name;
                        myCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, -1).Value = user.Param1 == null ? "" : user.Param1;
                        myCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, -1).Value = user.Param2 == null ? "" : user.Param2;
                        myCommand.Parameters.Add("@Param3", SqlDbType.NVarChar, -1).Value = user.Param3 == null ? "" : user.Param3;
                        myCommand.Parameters.Add("@Param4", SqlDbType.NVarChar, -1).Value = user.Param4 == null ? "" : user.Param4;
                        myCommand.Parameters.Add("@Param5", SqlDbType.NVarChar, -1).Value = user.Param5 == null ? "" : user.Param5;

                        myCommand.Connection = myConnection;
                        myCommand.ExecuteNonQuery();

                        myQuery = "Select @@Identity";
                        myCommand.CommandText = myQuery;
                        // Example: with two items, the first ExecuteScalar returns the key of the
                        // first insert, then the second insert runs and its ExecuteScalar returns
                        // the newer key, so each item holds its own row's key.
                        user.compteur = Convert.ToInt32(myCommand.ExecuteScalar());

                        myCommand.Dispose();
                    }

                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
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

        

        /// <summary>
        /// Returns the company's dashboards sorted by name. A company with none gets one created on
        /// the spot, so a call that records no error always returns at least one entry.
        /// </summary>
        public List<TVTDashboard> getTVTDashboardListSQL(int company_ID)
        {
            // Built up row by row; whatever was added before a failure is still returned, because
            // the catch does not clear it.
            List<TVTDashboard> llicence = new List<TVTDashboard>();

            SqlConnection myConnection = null;
            try
            {

                // Reading goes through myConnectionStringRead; the insert below switches to
                // myConnectionString.
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // SELECT * is read by ordinal below, so the mapping assumes this column order:
                    // 0 compteur, 1 company_ID, 2 name, 3 Bdds, 4 level, 5 to 9 Param1 to Param5,
                    // 10 dirType. Adding or reordering table columns shifts these positions.
                    string myQuery = "SELECT * FROM Applications WHERE ((Applications.company_ID)=@company_ID) ORDER BY Applications.name;";

                    SqlCommand myCommand = new SqlCommand(myQuery);
                    myCommand.Connection = myConnection;
                    myCommand.Parameters.Add("@company_ID", SqlDbType.Int).Value = company_ID;
                    SqlDataReader sqlreader = myCommand.ExecuteReader();
                    while (sqlreader.Read())
                    {
                        TVTDashboard ciq = new TVTDashboard();
                        // Each field is set only when its column is not NULL; otherwise it keeps
                        // whatever value the TVTDashboard constructor gave it.
                        if (!sqlreader.IsDBNull(0))
                        {
                            ciq.compteur = sqlreader.GetInt32(0);
                        }
                        if (!sqlreader.IsDBNull(1))
                        {
                            ciq.company_ID = sqlreader.GetInt32(1);
                        }
                        if (!sqlreader.IsDBNull(2))
                        {
                            ciq.name = sqlreader.GetString(2);
                        }
                        if (!sqlreader.IsDBNull(3))
                        {
                            ciq.Bdds = sqlreader.GetString(3);
                        }
                        if (!sqlreader.IsDBNull(4))
                        {
                            ciq.level = sqlreader.GetInt32(4);
                        }
                        if (!sqlreader.IsDBNull(5))
                        {
                            ciq.Param1 = sqlreader.GetString(5);
                        }
                        if (!sqlreader.IsDBNull(6))
                        {
                            ciq.Param2 = sqlreader.GetString(6);
                        }
                        if (!sqlreader.IsDBNull(7))
                        {
                            ciq.Param3 = sqlreader.GetString(7);
                        }
                        if (!sqlreader.IsDBNull(8))
                        {
                            ciq.Param4 = sqlreader.GetString(8);
                        }
                        if (!sqlreader.IsDBNull(9))
                        {
                            ciq.Param5 = sqlreader.GetString(9);
                        }
                        if (!sqlreader.IsDBNull(10))
                        {
                            ciq.dirType = sqlreader.GetInt32(10);
                        }

                        llicence.Add(ciq);
                    }
                    // Closed before the empty-list check so that the connection can be shut and
                    // replaced below.
                    sqlreader.Close();
                    sqlreader.Dispose();
                    myCommand.Dispose();

                    // Zero rows means the company has no dashboard yet, so a default top-level one
                    // is inserted with name Master Level, level 0 and dirType 1.
                    if (llicence.Count == 0)
                    {
                        // The read connection is closed and disposed, and the same variable is
                        // then pointed at a write connection, so the finally block disposes
                        // whichever connection is current.
                        if (myConnection.State == ConnectionState.Open)
                        {
                            myConnection.Close();
                        }
                        myConnection.Dispose();

                        myConnection = new SqlConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();
                            // Only name, level, dirType and company_ID are supplied; Bdds and
                            // Param1 to Param5 get whatever the table provides for columns left
                            // out of an insert.
                            myQuery = "INSERT INTO Applications([name],[level],[dirType],[company_ID]) VALUES (@name,@level,@dirType,@company_ID);";
                            myCommand = new SqlCommand(myQuery);
                            myCommand.Parameters.Add("@name", SqlDbType.NVarChar, -1).Value = "Master Level";
                            myCommand.Parameters.Add("@level", SqlDbType.Int).Value = 0;
                            myCommand.Parameters.Add("@dirType", SqlDbType.Int).Value = 1;
                            myCommand.Parameters.Add("@company_ID", SqlDbType.Int).Value = company_ID;
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            myQuery = "Select @@Identity";
                            myCommand.CommandText = myQuery;
                            // The returned object is built from the values just inserted rather
                            // than read back, so its Bdds and Param fields keep their constructor
                            // defaults. Example: company 42 with no rows yields a one-entry list
                            // with the new key, company_ID 42, level 0 and dirType 1.
                            TVTDashboard ciq = new TVTDashboard();
                            ciq.compteur = Convert.ToInt32(myCommand.ExecuteScalar());
                            ciq.level = 0;
                            ciq.dirType = 1;
                            ciq.name = "Master Level";
                            ciq.company_ID = company_ID;
                            llicence.Add(ciq);
                            myCommand.Dispose();
                        }
                    }



                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                // Here the raw message goes to AjouteDebugSQL without a prefix, and the list as
                // filled so far is still returned.
                AjouteDebugSQL(error);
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
            return (llicence);
        }

        /// <summary>
        /// Overwrites name, Bdds, level, dirType and Param1 to Param5 of the Applications row whose
        /// Compteur equals user.compteur; company_ID is not touched. When no row matches, nothing
        /// changes and no error is recorded.
        /// </summary>
        public void TVTDashboardUpdateSQL(TVTDashboard user)
        {
            // Logged before any connection is opened, so this call happens even when the
            // connection later fails.
            AjouteDebugSQL("TVTDashboardUpdate user.Param2=" + user.Param2);

            SqlConnection myConnection = null;

            try
            {

                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string myQuery = "UPDATE Applications SET Applications.[name]=@name,Applications.[Bdds]=@Bdds,Applications.[Level]=@Level,Applications.[dirType]=@dirType,Applications.[Param1]=@Param1,Applications.[Param2]=@Param2,Applications.[Param3]=@Param3,Applications.[Param4]=@Param4,Applications.[Param5]=@Param5 WHERE ((Applications.Compteur)=@compteur);";

                    // Only the query text with its @ placeholders is passed here, not the bound
                    // values.
                    AjouteDebugSQL("TVTDashboardUpdate:" + myQuery);

                    SqlCommand myCommand = new SqlCommand(myQuery);
                    myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name == null ? "" : user.name;
                    // name and Bdds are declared with size 255 while Param1 to Param5 use -1, the
                    // nvarchar(max) marker; nulls become empty strings as in the inserts.
                    myCommand.Parameters.Add("@Bdds", SqlDbType.NVarChar, 255).Value = user.Bdds == null ? "" : user.Bdds;
                    myCommand.Parameters.Add("@Level", SqlDbType.Int).Value = user.level;
                    myCommand.Parameters.Add("@dirType", SqlDbType.Int).Value = user.dirType;
                    myCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, -1).Value = user.Param1 == null ? "" : user.Param1;
                    myCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, -1).Value = user.Param2 == null ? "" : user.Param2;
                    myCommand.Parameters.Add("@Param3", SqlDbType.NVarChar, -1).Value = user.Param3 == null ? "" : user.Param3;
                    myCommand.Parameters.Add("@Param4", SqlDbType.NVarChar, -1).Value = user.Param4 == null ? "" : user.Param4;
                    myCommand.Parameters.Add("@Param5", SqlDbType.NVarChar, -1).Value = user.Param5 == null ? "" : user.Param5;
                    myCommand.Parameters.Add("@compteur", SqlDbType.Int).Value = user.compteur;

                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                    myCommand.Dispose();

                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("TVTDashboardUpdate: error:" + error);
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

        /// <summary>
        /// Deletes dashboard id and, when dirType is 1, first every dashboard whose level column
        /// equals id, recursing through the same path. The caller owns myConnection: it must
        /// already be open, and it is neither closed nor reassigned here. Nothing is caught, so any
        /// failure propagates to the caller, and rows already deleted stay deleted.
        /// </summary>
        public void TVTDashboardDelete1SQL(ref SqlConnection myConnection, int id, int dirType)
        {
            // dirType is passed unchanged into every recursive call, so each descendant is also
            // searched for children whatever its own dirType is.
            if (dirType == 1)
            {//special if directory : must delete childs
                List<int> lid = new List<int>();
                // Children are found through level, which holds the parent's Compteur in this
                // tree; only column 0 of each row is read.
                string myQuery = "SELECT * FROM Applications WHERE ((Applications.level)=@id);";
                SqlCommand myCommand = new SqlCommand(myQuery);
                myCommand.Connection = myConnection;
                myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
                SqlDataReader sqlreader = myCommand.ExecuteReader();
                // Keys are gathered into lid first because the reader must be closed before any
                // further command, including the recursive deletes, can run on this same
                // connection.
                while (sqlreader.Read())
                {
                    int id1 = 0;
                    if (!sqlreader.IsDBNull(0))
                    {
                        id1 = sqlreader.GetInt32(0);
                    }
                    // A NULL or zero key is skipped, so such a row is never passed to the
                    // recursion.
                    if (id1 != 0)
                    {
                        lid.Add(id1);
                    }
                }
                sqlreader.Close();
                sqlreader.Dispose();
                myCommand.Dispose();
                // Example: folder 5 has children 7 and 9, and 7 has child 12. The calls go 5, 7,
                // 12; row 12 is deleted first, then 7, then 9, and 5 last, so every child goes
                // before its parent. The level links must form a tree, because a row leading back
                // to an ancestor would recurse without end.
                for (int i = 0; i < lid.Count; i++)
                {
                    int id1 = lid[i];
                    TVTDashboardDelete1SQL(ref myConnection, id1, dirType);
                }
            }
            // Items of the dashboard are removed before the dashboard row itself.
            string myQuery1 = "DELETE FROM ApplicationItems WHERE (((ApplicationItems.dashboard)=@id));";
            SqlCommand myCommand1 = new SqlCommand(myQuery1);
            myCommand1.Connection = myConnection;
            myCommand1.Parameters.Add("@id", SqlDbType.Int).Value = id;
            myCommand1.ExecuteNonQuery();
            myCommand1.Dispose();

            myQuery1 = "DELETE FROM Applications WHERE (((Applications.Compteur)=@id));";
            myCommand1 = new SqlCommand(myQuery1);
            myCommand1.Connection = myConnection;
            myCommand1.Parameters.Add("@id", SqlDbType.Int).Value = id;
            myCommand1.ExecuteNonQuery();
            myCommand1.Dispose();

        }

        /// <summary>
        /// Opens a write connection, hands it to TVTDashboardDelete1SQL and closes it afterwards.
        /// Any exception thrown anywhere in the recursion is caught here and only its message is
        /// kept in error. Pass dirType 1 to remove a whole folder subtree, and any other value to
        /// remove just this dashboard and its items.
        /// </summary>
        public void TVTDashboardDeleteSQL(int id, int dirType)
        {
            SqlConnection myConnection = null;
            try
            {

                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // Passed by ref, but the helper never reassigns it, so finally still closes
                    // the connection opened here.
                    TVTDashboardDelete1SQL(ref myConnection, id, dirType);
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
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

        /// <summary>
        /// Inserts a dashboard for company_ID and writes its new key into user.compteur. The
        /// company comes from the argument; user.company_ID is neither read nor set by this method.
        /// </summary>
        public void TVTDashboardAddSQL(TVTDashboard user, int company_ID)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string myQuery = "INSERT INTO Applications([company_ID],[name],[Bdds],[Level],[dirType],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (@company_ID,@name,@Bdds,@Level,@dirType,@Param1,@Param2,@Param3,@Param4,@Param5);";

                    SqlCommand myCommand = new SqlCommand(myQuery);
                    myCommand.Parameters.Add("@company_ID", SqlDbType.Int).Value = company_ID;
                    myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name == null ? "" : user.name;
                    myCommand.Parameters.Add("@Bdds", SqlDbType.NVarChar, 255).Value = user.Bdds == null ? "" : user.Bdds;
                    myCommand.Parameters.Add("@Level", SqlDbType.Int).Value = user.level;
                    myCommand.Parameters.Add("@dirType", SqlDbType.Int).Value = user.dirType;
                    myCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, -1).Value = user.Param1 == null ? "" : user.Param1;
                    myCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, -1).Value = user.Param2 == null ? "" : user.Param2;
                    myCommand.Parameters.Add("@Param3", SqlDbType.NVarChar, -1).Value = user.Param3 == null ? "" : user.Param3;
                    myCommand.Parameters.Add("@Param4", SqlDbType.NVarChar, -1).Value = user.Param4 == null ? "" : user.Param4;
                    myCommand.Parameters.Add("@Param5", SqlDbType.NVarChar, -1).Value = user.Param5 == null ? "" : user.Param5;



                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                    myQuery = "Select @@Identity";
                    myCommand.CommandText = myQuery;
                    // user.compteur changes only when both the insert and this query succeed; on
                    // failure it keeps its earlier value and error holds the message.
                    user.compteur = Convert.ToInt32(myCommand.ExecuteScalar());

                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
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
        // Licences menu
        public List<TVTLicenceItem> getTVTLicenceItemListSQL(int dashboard, int mode=0, string name = "")
        {
            // mode picks the filter: 0 matches level against dashboard, 1 matches name, and 2
            // returns every licence; the argument a mode does not use is ignored. Example: mode 1
            // with name null looks for rows whose name is an empty string and ignores dashboard.
            List<TVTLicenceItem> llicenceItem = new List<TVTLicenceItem>();

            SqlConnection myConnection = null;
            try
            {

                // Uses the read connection string, as the dashboard list does.
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string myQuery = "SELECT * FROM Licences WHERE ((Licences.level)=@dashboard);";
                    // For a mode other than 0, 1 or 2 the level query is kept but no parameter is
                    // bound below, so execution fails, the message lands in error and an empty
                    // list is returned.
                    if (mode == 1)
                    {
                        myQuery = "SELECT * FROM Licences WHERE ((Licences.name)=@name);";
                    }
                    if (mode == 2)
                    {
                        myQuery = "SELECT * FROM Licences;";
                    }
                    SqlCommand myCommand = new SqlCommand(myQuery);
                    myCommand.Connection = myConnection;
                    if (mode == 0)
                    {
                        myCommand.Parameters.Add("@dashboard", SqlDbType.Int).Value = dashboard;
                    }
                    if (mode == 1)
                    {
                        // Size -1 binds the name as nvarchar(max).
                        myCommand.Parameters.Add("@name", SqlDbType.NVarChar, -1).Value =name==null?"":name;
                    }

                    SqlDataReader sqlreader = myCommand.ExecuteReader();
                    while (sqlreader.Read())
                    {
                        // Column positions assumed: 0 compteur, 1 level, 2 name, 3 to 5 Param1 to
                        // Param3; NULL columns leave the constructor defaults in place.
                        TVTLicenceItem ciq = new TVTLicenceItem();
                        if (!sqlreader.IsDBNull(0))
                        {
                            ciq.compteur = sqlreader.GetInt32(0);
                        }
                        if (!sqlreader.IsDBNull(1))
                        {
                            ciq.level = sqlreader.GetInt32(1);
                        }
                        if (!sqlreader.IsDBNull(2))
                        {
                            ciq.name = sqlreader.GetString(2);
                        }
                        if (!sqlreader.IsDBNull(3))
                        {
                            ciq.Param1 = sqlreader.GetString(3);
                        }

                        if (!sqlreader.IsDBNull(4))
                        {
                            ciq.Param2 = sqlreader.GetString(4);
                        }

                        if (!sqlreader.IsDBNull(5))
                        {
                            ciq.Param3 = sqlreader.GetString(5);
                        }
                        // putArgument runs only after every column has been copied, so it sees the
                        // loaded values.
                        ciq.putArgument();

                        llicenceItem.Add(ciq);
                    }
                    sqlreader.Close();
                    sqlreader.Dispose();
                    myCommand.Dispose();


                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                // The list is returned with whatever rows were read before the failure.
                AjouteDebugSQL("getTVTLicenceList: error:" + error);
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
            return (llicenceItem);
        }

        /// <summary>
        /// Changes name and Param1 to Param3 of the Licences row whose Compteur equals
        /// user.compteur; level is not written, so an item cannot be moved to another level through
        /// this method.
        /// </summary>
        public void TVTLicenceItemsUpdateSQL(TVTLicenceItem user)
        {
            SqlConnection myConnection = null;

            try
            {

                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string myQuery = "UPDATE Licences SET Licences.[name]=@name,Licences.[Param1]=@Param1,Licences.[Param2]=@Param2,Licences.[Param3]=@Param3 WHERE ((Licences.Compteur)=@compteur);";

                    SqlCommand myCommand = new SqlCommand(myQuery);
                    myCommand.Parameters.Add("@name", SqlDbType.NVarChar,255).Value = user.name==null?"":user.name;
                    myCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, -1).Value = user.Param1 == null ? "" : user.Param1;
                    myCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, -1).Value = user.Param2 == null ? "" : user.Param2;
                    myCommand.Parameters.Add("@Param3", SqlDbType.NVarChar, -1).Value = user.Param3 == null ? "" : user.Param3;
                    myCommand.Parameters.Add("@compteur", SqlDbType.Int).Value = user.compteur;

                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                    myCommand.Dispose();

                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("TVTLicenceUpdate: error:" + error);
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

        /// <summary>
        /// Saves a licence's item lists over one connection. Every ldi entry with compteur 0 is
        /// inserted and receives its new key, every other ldi entry is updated in place, and then
        /// each ldiD entry is deleted by compteur. Returns true when at least one insert completed.
        /// </summary>
        public bool TVTLicenceItemsUpdateAllSQL(TVTLicence dashboard)
        {
            SqlConnection myConnection = null;
            // Set only after an insert and its key lookup succeed, so it stays true even if a
            // later step fails and is caught.
            bool newItem = false;
            try
            {

                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // A null or empty ldi is skipped instead of throwing, and the same holds for
                    // ldiD below.
                    if (dashboard.ldi != null && dashboard.ldi.Count > 0)
                    {
                        for (int i = 0; i < dashboard.ldi.Count; i++)
                        {
                            TVTLicenceItem user = dashboard.ldi[i];
                            // compteur 0 marks an entry not yet stored; after the insert it holds
                            // the real key, so calling this method again with the same list
                            // updates the entry instead of inserting it a second time.
                            if (user.compteur == 0)
                            {
                                //insert
                                string myQuery = "INSERT INTO Licences([level],[name],[Param1],[Param2],[Param3]) VALUES (@level,@name,@Param1,@Param2,@Param3);";
                                SqlCommand myCommand = new SqlCommand(myQuery);
                                myCommand.Parameters.Add("@level", SqlDbType.Int).Value = user.level;
                                myCommand.Parameters.Add("@name", SqlDbType.NVarChar,255).Value = user.name==null?"":user.name;
                                // The insert declares Param1 to Param3 with size 255, while the
                                // update branch declares them with -1 (nvarchar(max)).
                                myCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, 255).Value = user.Param1 == null ? "" : user.Param1;
                                myCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, 255).Value = user.Param2 == null ? "" : user.Param2;
                                myCommand.Parameters.Add("@Param3", SqlDbType.NVarChar, 255).Value = user.Param3 == null ? "" : user.Param3;

                                myCommand.Connection = myConnection;
                                myCommand.ExecuteNonQuery();

                                myQuery = "Select @@Identity";
                                myCommand.CommandText = myQuery;
                                user.compteur = Convert.ToInt32(myCommand.ExecuteScalar());

                                myCommand.Dispose();
                                newItem = true;
                            }
                            else
                            {
                                // Like TVTLicenceItemsUpdateSQL, the update leaves level
                                // unchanged.
                                string myQuery = "UPDATE Licences SET Licences.[name]=@name,Licences.[Param1]=@Param1,Licences.[Param2]=@Param2,Licences.[Param3]=@Param3 WHERE ((Licences.Compteur)=@compteur);";

                                SqlCommand myCommand = new SqlCommand(myQuery);
                                myCommand.Parameters.Add("@name", SqlDbType.NVarChar,255).Value = user.name==null?"":user.name;
                                myCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, -1).Value = user.Param1 == null ? "" : user.Param1;
                                myCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, -1).Value = user.Param2 == null ? "" : user.Param2;
                                myCommand.Parameters.Add("@Param3", SqlDbType.NVarChar, -1).Value = user.Param3 == null ? "" : user.Param3;
                                myCommand.Parameters.Add("@compteur", SqlDbType.Int).Value = user.compteur;

                                myCommand.Connection = myConnection;
                                myCommand.ExecuteNonQuery();

                                myCommand.Dispose();
                            }
                        }
                    }
                    // Deletions run after all inserts and updates, so an entry present in both ldi
                    // and ldiD is first written and then removed.
                    if (dashboard.ldiD != null && dashboard.ldiD.Count > 0)
                    {
                        for (int i = 0; i < dashboard.ldiD.Count; i++)
                        {
                            TVTLicenceItem user = dashboard.ldiD[i];
                            string myQuery = "DELETE FROM Licences WHERE (((Licences.compteur)=@compteur));";
                            SqlCommand myCommand = new SqlCommand(myQuery);
                            myCommand.Connection = myConnection;
                            myCommand.Parameters.Add("@compteur", SqlDbType.Int).Value = user.compteur;
                            myCommand.ExecuteNonQuery();

                            myCommand.Dispose();
                        }
                    }


                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("TVTLicenceItemsUpdateAllCE: error:" + error);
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
            return (newItem);
        }

        /// <summary>
        /// Removes one Licences row by compteur; a missing id deletes nothing and records no error.
        /// </summary>
        public void TVTLicenceItemDeleteSQL(int id)
        {
            SqlConnection myConnection = null;
            try
            {

                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string myQuery = "DELETE FROM Licences WHERE (((Licences.compteur)=@id));";
                    SqlCommand myCommand = new SqlCommand(myQuery);
                    myCommand.Connection = myConnection;
                    myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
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

        /// <summary>
        /// Removes every row of Licences, with no filter on level or name.
        /// </summary>
        public void TVTLicenceItemClearSQL()
        {
            SqlConnection myConnection = null;
            try
            {

                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string myQuery = "DELETE FROM Licences;";
                    SqlCommand myCommand = new SqlCommand(myQuery);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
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

        /// <summary>
        /// Removes every licence row whose level equals dashboard.level; the entries in
        /// dashboard.ldi and ldiD are neither read nor cleared.
        /// </summary>
        public void TVTLicenceItemDeleteAllSQL(TVTLicence dashboard)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string myQuery = "DELETE FROM Licences WHERE (((Licences.level)=@level));";
                    SqlCommand myCommand = new SqlCommand(myQuery);
                    myCommand.Connection = myConnection;
                    myCommand.Parameters.Add("@level", SqlDbType.Int).Value = dashboard.level;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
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
        /// <summary>
        /// Inserts one licence row and stores its new key in user.compteur; name and Param1 to
        /// Param3 are all declared with size 255, and null strings are stored as empty strings.
        /// </summary>
        public void TVTLicenceItemAddSQL(TVTLicenceItem user)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string myQuery = "INSERT INTO Licences([level],[name],[Param1],[Param2],[Param3]) VALUES (@level,@name,@Param1,@Param2,@Param3);";
                    
                    SqlCommand myCommand = new SqlCommand(myQuery);
                    myCommand.Parameters.Add("@level", SqlDbType.Int).Value = user.level;
                    myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name == null ? "" : user.name;
                    myCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, 255).Value = user.Param1 == null ? "" : user.Param1;
                    myCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, 255).Value = user.Param2 == null ? "" : user.Param2;
                    myCommand.Parameters.Add("@Param3", SqlDbType.NVarChar, 255).Value = user.Param3 == null ? "" : user.Param3;
                   

                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                    myQuery = "Select @@Identity";
                    myCommand.CommandText = myQuery;
                    user.compteur = Convert.ToInt32(myCommand.ExecuteScalar());

                    myCommand.Dispose();

                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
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

        /// <summary>
        /// Inserts every entry of dashboard.ldi, including ones that already carry a compteur, so
        /// calling it twice stores the list twice; each row's level comes from the entry itself.
        /// Unlike TVTLicenceItemsUpdateAllSQL, ldi is not checked for null, and a failure stops the
        /// loop with earlier rows kept.
        /// </summary>
        public void TVTLicenceItemAddAllSQL(TVTLicence dashboard)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    for (int i = 0; i < dashboard.ldi.Count; i++)
                    {
                        TVTLicenceItem user = dashboard.ldi[i];
                        string myQuery = "INSERT INTO Licences([level],[name],[Param1],[Param2],[Param3]) VALUES (@level,@name,@Param1,@Param2,@Param3);";
                        
                        SqlCommand myCommand = new SqlCommand(myQuery);
                        myCommand.Parameters.Add("@level", SqlDbType.Int).Value = user.level;
                        myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name == null ? "" : user.name;
                        myCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, 255).Value = user.Param1 == null ? "" : user.Param1;
                        myCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, 255).Value = user.Param2 == null ? "" : user.Param2;
                        myCommand.Parameters.Add("@Param3", SqlDbType.NVarChar, 255).Value = user.Param3 == null ? "" : user.Param3;
                        
                        myCommand.Connection = myConnection;
                        myCommand.ExecuteNonQuery();

                        myQuery = "Select @@Identity";
                        myCommand.CommandText = myQuery;
                        // Each entry's compteur is overwritten with the key of the row just
                        // inserted for it.
                        user.compteur = Convert.ToInt32(myCommand.ExecuteScalar());

                        myCommand.Dispose();
                    }

                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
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
}
