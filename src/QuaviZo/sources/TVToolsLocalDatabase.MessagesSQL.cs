/*
 * Keeps two tables in a SQL Server database: MMessages holds boards per company and MMessageItems
 * holds items, with each item's dashboard column pointing at a board's Compteur. Every public
 * method opens its own SqlConnection and closes and disposes it in a finally block. Reads use
 * myConnectionStringRead and writes use myConnectionString. Failures are never thrown to the
 * caller: the exception message goes into this.error, and some methods also pass it to
 * AjouteDebugSQL. Inserts read the new key back with Select @@Identity on the same connection and
 * write it into the object's compteur. Board deletion walks sub-boards depth-first through one
 * shared open connection.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.Security.Cryptography;

using System.Data.SqlClient;
using System.Data;

namespace QuaviZo.sources
{

    public partial class TVToolsLocalDatabase
    {
        #region TVTMessageItem

        /// <summary>
        /// Returns the items of one board, newest first, as TVTMessageItem objects. The list starts
        /// empty and grows one row at a time. On any failure it is still returned, holding the rows
        /// read before the error, and this.error holds the message. A board with no items gives an
        /// empty list, not null.
        /// </summary>
        public List<TVTMessageItem> getTVTMessageItemListSQL(Int32 dashboard)
        {

            List<TVTMessageItem> lt = new List<TVTMessageItem>();
            SqlConnection myConnection=null;
            AjouteDebugSQL("getTVTMessageItemListCE:" + dashboard.ToString());
            try
            {
                // Reads go through the read connection string. The write methods below use
                // myConnectionString instead.
                myConnection = new SqlConnection(myConnectionStringRead);

                if (myConnection != null)
                {
                    myConnection.Open();

                    // Because of SELECT *, the reader below maps columns by position. The table's
                    // column order must therefore stay Compteur, dashboard, type1, mid, order1,
                    // name, Param1 to Param5, dt, or the Get calls will read the wrong fields or
                    // throw on a type mismatch.
                    string sql = "SELECT * FROM MMessageItems WHERE ((MMessageItems.dashboard)=@dashboard) ORDER BY MMessageItems.dt DESC;";
                    SqlCommand command = new SqlCommand(sql);

                    command.Connection = myConnection;
                    command.Parameters.Add("@dashboard", SqlDbType.Int).Value = dashboard;


                    // Each Read advances one row. The loop ends when the rows run out, and the
                    // ORDER BY makes that the oldest dt.
                    SqlDataReader dr = command.ExecuteReader();
                    while (dr.Read())
                    {
                        TVTMessageItem ptp = new TVTMessageItem();


                        // Each column is copied only when it is not DBNull. A NULL column
                        // therefore leaves that field at whatever value a new TVTMessageItem
                        // starts with, rather than throwing from the typed getter.
                        if (!dr.IsDBNull(0))
                            ptp.compteur = dr.GetInt32(0);
                        if (!dr.IsDBNull(1))
                            ptp.dashboard = dr.GetInt32(1);
                        if (!dr.IsDBNull(2))
                            ptp.type = dr.GetInt32(2);
                        if (!dr.IsDBNull(3))
                            ptp.mid = dr.GetInt32(3);
                        if (!dr.IsDBNull(4))
                            ptp.order = dr.GetInt32(4);


                        if (!dr.IsDBNull(5))
                            ptp.name = dr.GetString(5);


                        if (!dr.IsDBNull(6))
                            ptp.Param1 = dr.GetString(6);
                        if (!dr.IsDBNull(7))
                            ptp.Param2 = dr.GetString(7);
                        if (!dr.IsDBNull(8))
                            ptp.Param3 = dr.GetString(8);
                        if (!dr.IsDBNull(9))
                            ptp.Param4 = dr.GetString(9);
                        if (!dr.IsDBNull(10))
                            ptp.Param5 = dr.GetString(10);
                               
                        // Column 11 must be a datetime column, since GetDateTime throws on any
                        // other SQL type.
                        if (!dr.IsDBNull(11))
                            ptp.dt = dr.GetDateTime(11);


                        lt.Add(ptp);
                    }
                    // The reader and command are closed here only on success. On an exception, the
                    // finally block below closes just the connection, which also ends the reader.
                    dr.Close();
                    dr.Dispose();
                    command.Dispose();
                }
            }
            catch (Exception ex)
            {
                // The rows already added to lt stay in the returned list, so a caller cannot tell
                // a short result from a failure unless it checks this.error.
                this.error = ex.Message;
                AjouteDebugSQL("getTVTMessageList: error:" + this.error);
            }
            finally
            {
                // Runs on success and failure alike. It closes the connection only if Open
                // succeeded, then always disposes it.
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }

            return lt;

        }

        
        /// <summary>
        /// Overwrites every editable column of one item row, chosen by user.compteur. The dashboard
        /// column is not in the SET list, so an item cannot be moved to another board through this
        /// method. If no row has that Compteur, the UPDATE touches nothing and no error is
        /// recorded.
        /// </summary>
        public void TVTMessageItemsUpdateSQL(TVTMessageItem user)
        {


            SqlConnection myConnection=null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);


                if (myConnection != null)
                {
                    myConnection.Open();
                    // The class fields type and order map to the columns type1 and order1. The SQL
                    // text, not the values, is passed to AjouteDebugSQL.
                    string sql = "UPDATE MMessageItems SET MMessageItems.[name]=@name,MMessageItems.[type1]=@type1,MMessageItems.[mid]=@mid,MMessageItems.[order1]=@order1,MMessageItems.[Param1]=@Param1,MMessageItems.[Param2]=@Param2,MMessageItems.[Param3]=@Param3,MMessageItems.[Param4]=@Param4,MMessageItems.[Param5]=@Param5,MMessageItems.[dt]=@maDate WHERE ((MMessageItems.Compteur)=@compteur);";
                    AjouteDebugSQL("TVTMessageItemUpdate:" + sql);

                    SqlCommand command = new SqlCommand(sql);
                    // Null strings are sent as empty strings, so this method never writes NULL
                    // into these text columns.
                    command.Parameters.Add("@name", SqlDbType.NVarChar,255).Value = user.name!=null ? user.name : "";
                    command.Parameters.Add("@type1", SqlDbType.Int).Value = user.type;
                    command.Parameters.Add("@mid", SqlDbType.Int).Value = user.mid;
                    command.Parameters.Add("@order1", SqlDbType.Int).Value = user.order;

                    
                    // Size -1 declares the parameter as nvarchar(max), so Param values of any
                    // length are sent whole.
                    command.Parameters.Add("@Param1", SqlDbType.NVarChar,-1).Value = user.Param1!=null ? user.Param1 : "";
                    command.Parameters.Add("@Param2", SqlDbType.NVarChar,-1).Value = user.Param2!=null ? user.Param2 : "";
                    command.Parameters.Add("@Param3", SqlDbType.NVarChar,-1).Value = user.Param3!=null ? user.Param3 : "";
                    command.Parameters.Add("@Param4", SqlDbType.NVarChar, -1).Value = user.Param4 != null ? user.Param4 : "";
                    command.Parameters.Add("@Param5", SqlDbType.NVarChar, -1).Value = user.Param5 != null ? user.Param5 : "";

                    // dt is written as given. SqlDbType.DateTime accepts only dates from the year
                    // 1753 on, so an unset DateTime.MinValue makes ExecuteNonQuery throw and ends
                    // up in this.error.
                    command.Parameters.Add("@maDate", SqlDbType.DateTime).Value = user.dt;
                    command.Parameters.Add("@compteur", SqlDbType.Int).Value = user.compteur;

                    command.Connection = myConnection;
                    command.ExecuteNonQuery();
                    command.Dispose();



                }
            }
            catch (Exception ex)
            {
                this.error = ex.Message;
                AjouteDebugSQL("TVTMessageUpdate: error:" + this.error);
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
        /// Saves a board's item lists in one connection. Items in ldi with compteur 0 are inserted
        /// and given their new key, the other ldi items are updated by key, and every item in ldiD
        /// is then deleted by key. Example: ldi holds items with compteur 0 and 12, and ldiD holds
        /// item 7. The first item is inserted and receives the new identity value, row 12 is
        /// updated, and row 7 is deleted. The method returns true.
        /// </summary>
        public bool TVTMessageItemsUpdateAllSQL(TVTMessage dashboard)
        {


            SqlConnection myConnection=null;
            bool bRet = false;
            try
            {
                myConnection = new SqlConnection(myConnectionString);


                if (myConnection != null)
                {
                    myConnection.Open();
                    // A null or empty ldi skips straight to the deletions.
                    if (dashboard.ldi != null && dashboard.ldi.Count > 0)
                    {
                        for (int i = 0; i < dashboard.ldi.Count; i++)
                        {
                            TVTMessageItem user = dashboard.ldi[i];
                            // compteur 0 marks an item that has no row yet. Every other value is
                            // treated as an existing key.
                            if (user.compteur == 0)
                            {
                                string sql = "INSERT INTO MMessageItems([dashboard],[type1],[mid],[order1],[name],[Param1],[Param2],[Param3],[Param4],[Param5],[dt]) VALUES (@dashboard,@type,@mid,@order,@name,@Param1,@Param2,@Param3,@Param4,@Param5,@maDate);";
                                SqlCommand command = new SqlCommand(sql);
                                command.Parameters.Add("@dashboard", SqlDbType.Int).Value = user.dashboard;
                                command.Parameters.Add("@type", SqlDbType.Int).Value = user.type;
                                command.Parameters.Add("@mid", SqlDbType.Int).Value = user.mid;
                                command.Parameters.Add("@order", SqlDbType.Int).Value = user.order;

                                
                                // In this insert, name is declared with size 255 and the Params
                                // with -1, the same sizes the update branch below uses, so
                                // Param values of any length are sent whole.
                                command.Parameters.Add("@name", SqlDbType.NVarChar,255).Value = user.name!=null ? user.name : "";
                                command.Parameters.Add("@Param1", SqlDbType.NVarChar, -1).Value = user.Param1 != null ? user.Param1 : "";
                                command.Parameters.Add("@Param2", SqlDbType.NVarChar, -1).Value = user.Param2 != null ? user.Param2 : "";
                                command.Parameters.Add("@Param3", SqlDbType.NVarChar, -1).Value = user.Param3 != null ? user.Param3 : "";
                                command.Parameters.Add("@Param4", SqlDbType.NVarChar, -1).Value = user.Param4 != null ? user.Param4 : "";
                                command.Parameters.Add("@Param5", SqlDbType.NVarChar, -1).Value = user.Param5 != null ? user.Param5 : "";

                                
                                command.Parameters.Add("@maDate", SqlDbType.DateTime).Value = user.dt;

                                command.Connection = myConnection;
                                command.ExecuteNonQuery();

                                // The same command object is reused on the same connection.
                                // @@Identity then returns the last identity value generated in
                                // this session, which is the row just inserted, and it is stored
                                // back into the item so that a later save takes the update branch.
                                sql = "Select @@Identity";
                                command.CommandText = sql;
                                user.compteur = Convert.ToInt32(command.ExecuteScalar());

                                command.Dispose();
                                // bRet is set only by this insert branch. Updates and deletes
                                // alone leave the result false, so true means at least one item
                                // was inserted before any error.
                                bRet = true;

                            }
                            else
                            {

                                // Same statement as TVTMessageItemsUpdateSQL. It changes every
                                // column except dashboard for the row whose Compteur equals the
                                // item's compteur.
                                string sql = "UPDATE MMessageItems SET MMessageItems.[name]=@name,MMessageItems.[type1]=@type,MMessageItems.[mid]=@mid,MMessageItems.[order1]=@order,MMessageItems.[Param1]=@Param1,MMessageItems.[Param2]=@Param2,MMessageItems.[Param3]=@Param3,MMessageItems.[Param4]=@Param4,MMessageItems.[Param5]=@Param5,MMessageItems.[dt]=@maDate WHERE ((MMessageItems.Compteur)=@compteur);";
                                AjouteDebugSQL("TVTMessageItemUpdate:" + sql);

                                SqlCommand command = new SqlCommand(sql);
                                command.Parameters.Add("@name", SqlDbType.NVarChar,255).Value = user.name!=null ? user.name : "";
                                command.Parameters.Add("@type", SqlDbType.Int).Value = user.type;
                                command.Parameters.Add("@mid", SqlDbType.Int).Value = user.mid;
                                command.Parameters.Add("@order", SqlDbType.Int).Value = user.order;

                                
                                command.Parameters.Add("@Param1", SqlDbType.NVarChar,-1).Value =  user.Param1!=null ? user.Param1 : "";
                                command.Parameters.Add("@Param2", SqlDbType.NVarChar, -1).Value = user.Param2 != null ? user.Param2 : "";
                                command.Parameters.Add("@Param3", SqlDbType.NVarChar, -1).Value = user.Param3 != null ? user.Param3 : "";
                                command.Parameters.Add("@Param4", SqlDbType.NVarChar, -1).Value = user.Param4 != null ? user.Param4 : "";
                                command.Parameters.Add("@Param5", SqlDbType.NVarChar, -1).Value = user.Param5 != null ? user.Param5 : "";

                                
                                command.Parameters.Add("@maDate", SqlDbType.DateTime).Value = user.dt;

                                command.Parameters.Add("@compteur", SqlDbType.Int).Value = user.compteur;

                                command.Connection = myConnection;
                                command.ExecuteNonQuery();
                                command.Dispose();
                            }
                        }
                    }
                    // Deletions run after all inserts and updates. An item listed in both ldi and
                    // ldiD is therefore saved first and then removed.
                    if (dashboard.ldiD != null && dashboard.ldiD.Count > 0)
                    {
                        for (int i = 0; i < dashboard.ldiD.Count; i++)
                        {
                            TVTMessageItem user = dashboard.ldiD[i];


                            // Deletes by key only. A compteur of 0 matches no row unless one
                            // actually has that key.
                            string sql = "DELETE FROM MMessageItems WHERE (((MMessageItems.compteur)=@compteur));";

                            SqlCommand command = new SqlCommand(sql);
                            command.Connection = myConnection;
                            command.Parameters.Add("@compteur", SqlDbType.Int).Value = user.compteur;
                            command.ExecuteNonQuery();
                            command.Dispose();

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Each statement commits on its own. Rows written before the failing statement
                // stay written, items after it are left untouched, and bRet keeps whatever value
                // it had reached.
                this.error = ex.Message;
                AjouteDebugSQL("TVTMessageItemsUpdateAllCE: error:" + this.error);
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
            return bRet;
        }

        
        /// <summary>
        /// Deletes the single item whose Compteur equals id. A missing id deletes nothing.
        /// </summary>
        public void TVTMessageItemDeleteSQL(Int32 id)
        {


            SqlConnection myConnection=null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);


                if (myConnection != null)
                {
                    myConnection.Open();
                    string sql = "DELETE FROM MMessageItems WHERE (((MMessageItems.compteur)=@id));";

                    SqlCommand command = new SqlCommand(sql);
                    command.Connection = myConnection;
                    command.Parameters.Add("@id", SqlDbType.Int).Value = id;
                    command.ExecuteNonQuery();
                    command.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Only the message is kept. Unlike the list and update methods, nothing is passed
                // to AjouteDebugSQL here.
                this.error = ex.Message;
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
        /// Empties MMessageItems for every board and every company at once.
        /// </summary>
        public void TVTMessageItemClearSQL()
        {


            SqlConnection myConnection=null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);


                if (myConnection != null)
                {
                    myConnection.Open();
                    // There is no WHERE clause, so every row in the table is removed.
                    string sql = "DELETE FROM MMessageItems;";

                    SqlCommand command = new SqlCommand(sql);
                    command.Connection = myConnection;
                    command.ExecuteNonQuery();
                    command.Dispose();
                }
            }
            catch (Exception ex)
            {
                this.error = ex.Message;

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
        /// Deletes all items that belong to one board. Only dashboard.compteur is read, and the
        /// board row itself in MMessages is kept.
        /// </summary>
        public void TVTMessageItemDeleteAllSQL(TVTMessage dashboard)
        {


            SqlConnection myConnection=null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);


                if (myConnection != null)
                {
                    myConnection.Open();
                    // The parameter is named @compteur, but it is matched against the dashboard
                    // column, so it selects items by their owning board's key.
                    string sql = "DELETE FROM MMessageItems WHERE (((MMessageItems.dashboard)=@compteur));";

                    SqlCommand command = new SqlCommand(sql);
                    command.Connection = myConnection;
                    command.Parameters.Add("@compteur", SqlDbType.Int).Value = dashboard.compteur;
                    command.ExecuteNonQuery();
                    command.Dispose();
                }
            }
            catch (Exception ex)
            {
                this.error = ex.Message;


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
        /// Inserts one item and writes its new key into user.compteur. Any compteur the object
        /// already has is ignored by the INSERT and replaced.
        /// </summary>
        public void TVTMessageItemAddSQL(TVTMessageItem user)
        {


            SqlConnection myConnection=null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();
                    // Compteur is not listed in the INSERT, so the database generates it as the
                    // identity value read back below.
                    string sql = "INSERT INTO MMessageItems([dashboard],[type1],[mid],[order1],[name],[Param1],[Param2],[Param3],[Param4],[Param5],[dt]) VALUES (@dashboard,@type,@mid,@order,@name,@Param1,@Param2,@Param3,@Param4,@Param5,@maDate);";

                    SqlCommand command = new SqlCommand(sql);
                    command.Parameters.Add("@dashboard", SqlDbType.Int).Value = user.dashboard;
                    command.Parameters.Add("@type", SqlDbType.Int).Value = user.type;
                    command.Parameters.Add("@mid", SqlDbType.Int).Value = user.mid;
                    command.Parameters.Add("@order", SqlDbType.Int).Value = user.order;

                    
                    command.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name!=null ? user.name : "";
                    command.Parameters.Add("@Param1", SqlDbType.NVarChar,255).Value = user.Param1 != null ? user.Param1 : "";
                    command.Parameters.Add("@Param2", SqlDbType.NVarChar, 255).Value = user.Param2 != null ? user.Param2 : "";
                    command.Parameters.Add("@Param3", SqlDbType.NVarChar, 255).Value = user.Param3 != null ? user.Param3 : "";
                    command.Parameters.Add("@Param4", SqlDbType.NVarChar, 255).Value = user.Param4 != null ? user.Param4 : "";
                    command.Parameters.Add("@Param5", SqlDbType.NVarChar, 255).Value = user.Param5 != null ? user.Param5 : "";

                    
                    command.Parameters.Add("@maDate", SqlDbType.DateTime).Value = user.dt;

                    command.Connection = myConnection;
                    command.ExecuteNonQuery();

                    // This runs on the same connection right after the insert, so @@Identity
                    // reflects that insert.
                    sql = "Select @@Identity";
                    command.CommandText = sql;
                    user.compteur = Convert.ToInt32(command.ExecuteScalar());
                    command.Dispose();

                }
            }
            catch (Exception ex)
            {
                // If the insert or identity read fails, user.compteur keeps its previous value and
                // the message goes to this.error.
                this.error = ex.Message;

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
        /// Inserts every item in dashboard.ldi as a new row, whatever its compteur, and gives each
        /// one its new key. Calling it twice on the same list therefore creates duplicate rows.
        /// ldiD is not looked at.
        /// </summary>
        public void TVTMessageItemAddAllSQL(TVTMessage dashboard)
        {


            SqlConnection myConnection=null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();
                    // A null ldi throws inside the try, so the error is caught into this.error and
                    // nothing is inserted. An empty list inserts nothing.
                    for (int i = 0; i < dashboard.ldi.Count; i++)
                    {
                        TVTMessageItem user = dashboard.ldi[i];
                        string sql = "INSERT INTO MMessageItems([dashboard],[type1],[mid],[order1],[name],[Param1],[Param2],[Param3],[Param4],[Param5],[dt]) VALUES (@dashboard,@type,@mid,@order,@name,@Param1,@Param2,@Param3,@Param4,@Param5,@maDate);";

                        SqlCommand command = new SqlCommand(sql);
                        command.Parameters.Add("@dashboard", SqlDbType.Int).Value = user.dashboard;
                        command.Parameters.Add("@type", SqlDbType.Int).Value = user.type;
                        command.Parameters.Add("@mid", SqlDbType.Int).Value = user.mid;
                        command.Parameters.Add("@order", SqlDbType.Int).Value = user.order;

                        
                                                command.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name!=null ? user.name : "";
                        command.Parameters.Add("@Param1", SqlDbType.NVarChar, 255).Value = user.Param1 != null ? user.Param1 : "";
                        command.Parameters.Add("@Param2", SqlDbType.NVarChar, 255).Value = user.Param2 != null ? user.Param2 : "";
                        command.Parameters.Add("@Param3", SqlDbType.NVarChar, 255).Value = user.Param3 != null ? user.Param3 : "";
                        command.Parameters.Add("@Param4", SqlDbType.NVarChar, 255).Value = user.Param4 != null ? user.Param4 : "";
                        command.Parameters.Add("@Param5", SqlDbType.NVarChar, 255).Value = user.Param5 != null ? user.Param5 : "";

                        
                        command.Parameters.Add("@maDate", SqlDbType.DateTime).Value = user.dt;

                        command.Connection = myConnection;
                        command.ExecuteNonQuery();

                        sql = "Select @@Identity";
                        command.CommandText = sql;
                        // Each item's compteur is overwritten with the key of the row just created
                        // for it. If item 3 of 5 fails, items 1 and 2 keep their new keys and
                        // rows, and items 3 to 5 are left unchanged.
                        user.compteur = Convert.ToInt32(command.ExecuteScalar());
                        command.Dispose();

                    }
                }
            }
            catch (Exception ex)
            {
                this.error = ex.Message;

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

        #endregion

        #region TVTMessage


        /// <summary>
        /// Returns every board of one company, ordered by name. When the company has none, it first
        /// creates one top-level board named "Master Level" and returns a list holding just that
        /// board. A read failure yields a partial or empty list, and this.error holds the message.
        /// </summary>
        public List<TVTMessage> getTVTMessageListSQL(Int32 company_ID)
        {

            List<TVTMessage> lt = new List<TVTMessage>();
            SqlConnection myConnection=null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);

                if (myConnection != null)
                {
                    myConnection.Open();

                    // Columns are read by position, so MMessages must keep the order Compteur,
                    // company_ID, name, Bdds, level, Param1 to Param5, dirType.
                    string sql = "SELECT * FROM MMessages WHERE ((MMessages.company_ID)=@company_ID) ORDER BY MMessages.name;";
                    SqlCommand command = new SqlCommand(sql);

                    command.Connection = myConnection;
                    command.Parameters.Add("@company_ID", SqlDbType.Int).Value = company_ID;


                    SqlDataReader dr = command.ExecuteReader();
                    while (dr.Read())
                    {
                        TVTMessage ptp = new TVTMessage();


                        if (!dr.IsDBNull(0))
                            ptp.compteur = dr.GetInt32(0);
                        if (!dr.IsDBNull(1))
                            ptp.company_ID = dr.GetInt32(1);

                        if (!dr.IsDBNull(2))
                            ptp.name = dr.GetString(2);
                        if (!dr.IsDBNull(3))
                            ptp.Bdds = dr.GetString(3);

                        // level holds a board's parent key. TVTMessageDelete1SQL finds sub-boards
                        // by matching level to a board's Compteur, and the default board below
                        // uses 0 for a top-level board.
                        if (!dr.IsDBNull(4))
                            ptp.level = dr.GetInt32(4);
                        if (!dr.IsDBNull(5))
                            ptp.Param1 = dr.GetString(5);
                        if (!dr.IsDBNull(6))
                            ptp.Param2 = dr.GetString(6);
                        if (!dr.IsDBNull(7))
                            ptp.Param3 = dr.GetString(7);
                        if (!dr.IsDBNull(8))
                            ptp.Param4 = dr.GetString(8);
                        if (!dr.IsDBNull(9))
                            ptp.Param5 = dr.GetString(9);

                        // dirType is the last column read. Its value 1 is the one
                        // TVTMessageDelete1SQL uses to look for sub-boards.
                        if (!dr.IsDBNull(10))
                            ptp.dirType = dr.GetInt32(10);
                        
                        lt.Add(ptp);
                    }
                    dr.Close();
                    dr.Dispose();
                    command.Dispose();

                    // An empty result is the trigger for creating the default board. It is also
                    // reached when the company id simply has no rows, so any company_ID passed in
                    // gets a board created for it.
                    if (lt.Count == 0)
                    {
                        // The read connection is closed and disposed before the variable is
                        // pointed at a new connection. The finally block only sees the last object
                        // stored in myConnection, so skipping this would leave the first
                        // connection open.
                        if (myConnection.State == ConnectionState.Open)
                            myConnection.Close();
                        myConnection.Dispose();

                        // The insert goes through the write connection string.
                        myConnection = new SqlConnection(myConnectionString);

                        if (myConnection != null)
                        {
                            myConnection.Open();
                            // Only name, level, dirType and company_ID are supplied. Bdds and
                            // Param1 to Param5 get whatever the table gives them by default.
                            sql = "INSERT INTO MMessages([name],[level],[dirType],[company_ID]) VALUES (@name,@level,@dirType,@company_ID);";

                            command = new SqlCommand(sql);

                            // The default board has level 0, which makes it top-level, and dirType
                            // 1, which lets it hold sub-boards.
                            command.Parameters.Add("@name", SqlDbType.NVarChar, -1).Value = "Master Level";
                            command.Parameters.Add("@level", SqlDbType.Int).Value = 0;
                            command.Parameters.Add("@dirType", SqlDbType.Int).Value = 1;
                            command.Parameters.Add("@company_ID", SqlDbType.Int).Value = company_ID;
                        

                            command.Connection = myConnection;
                            command.ExecuteNonQuery();

                            sql = "Select @@Identity";
                            command.CommandText = sql;
                            // The returned object is built in memory from the same values rather
                            // than read back. Its Bdds and Param fields therefore stay at their
                            // initial values, even if the table fills those columns with defaults.
                            TVTMessage ptp = new TVTMessage();
                            ptp.compteur = Convert.ToInt32(command.ExecuteScalar());
                            ptp.level = 0;
                            ptp.dirType = 1;
                            ptp.name = "Master Level";
                            ptp.company_ID = company_ID;

                            lt.Add(ptp);
                            command.Dispose();
                        }
                    
                    }
                }
            }
            catch (Exception ex)
            {
                // If the insert fails, lt is still empty, so the caller gets no boards.
                this.error = ex.Message;
                AjouteDebugSQL("getTVTMessageListCE: error:" + this.error);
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

            return lt;

        }

        
        /// <summary>
        /// Overwrites name, Bdds, Level, dirType and Param1 to Param5 of the board whose Compteur
        /// equals user.compteur. company_ID is not in the SET list, so a board never changes
        /// company here.
        /// </summary>
        public void TVTMessageUpdateSQL(TVTMessage user)
        {


            SqlConnection myConnection=null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);


                if (myConnection != null)
                {
                    myConnection.Open();
                    string sql = "UPDATE MMessages SET MMessages.[name]=@name,MMessages.[Bdds]=@Bdds,MMessages.[Level]=@level,MMessages.[dirType]=@dirType,MMessages.[Param1]=@Param1,MMessages.[Param2]=@Param2,MMessages.[Param3]=@Param3,MMessages.[Param4]=@Param4,MMessages.[Param5]=@Param5 WHERE ((MMessages.Compteur)=@compteur);";
                    AjouteDebugSQL("TVTMessageUpdate:" + sql);

                    SqlCommand command = new SqlCommand(sql);
                    // Null strings become empty strings, so these columns never receive NULL from
                    // this method.
                    command.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name!=null ? user.name : "";
                    command.Parameters.Add("@Bdds", SqlDbType.NVarChar, 255).Value = user.Bdds!=null ? user.Bdds : "";
                    command.Parameters.Add("@level", SqlDbType.Int).Value = user.level;
                    command.Parameters.Add("@dirType", SqlDbType.Int).Value = user.dirType;

                    command.Parameters.Add("@Param1", SqlDbType.NVarChar,-1).Value = user.Param1!=null ? user.Param1 : "";
                    command.Parameters.Add("@Param2", SqlDbType.NVarChar, -1).Value = user.Param2 != null ? user.Param2 : "";
                    command.Parameters.Add("@Param3", SqlDbType.NVarChar, -1).Value = user.Param3 != null ? user.Param3 : "";
                    command.Parameters.Add("@Param4", SqlDbType.NVarChar, -1).Value = user.Param4 != null ? user.Param4 : "";
                    command.Parameters.Add("@Param5", SqlDbType.NVarChar, -1).Value = user.Param5 != null ? user.Param5 : "";

                    command.Parameters.Add("@compteur", SqlDbType.Int).Value = user.compteur;

                    command.Connection = myConnection;
                    command.ExecuteNonQuery();
                    command.Dispose();



                }
            }
            catch (Exception ex)
            {
                this.error = ex.Message;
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
        /// Deletes one board together with its items and, when dirType is 1, all its descendants,
        /// using a connection the caller has already opened. It has no try block, so any SQL error
        /// goes up to the caller, and rows deleted before the error stay deleted. Example: board 5
        /// has children 8 and 9, and 8 has child 12. The deletions run 12's items, then 12, then
        /// 8's items, then 8, then 9's items, then 9, then 5's items, and finally 5.
        /// </summary>
        public void TVTMessageDelete1SQL(ref SqlConnection myConnection, Int32 id, Int32 dirType)
        {

            // Sub-boards are searched only when the caller passes dirType 1. Any other value
            // deletes just this board's items and its row.
            if (dirType == 1)
            {
                List<Int32> listId = new List<Int32>();
                {
                    // Children are the boards whose level equals this board's Compteur.
                    string sql = "SELECT * FROM MMessages WHERE ((MMessages.level)=@id);";
                    SqlCommand command = new SqlCommand(sql);
                    command.Connection = myConnection;
                    command.Parameters.Add("@id", SqlDbType.Int).Value = id;

                    SqlDataReader dr = command.ExecuteReader();
                    while (dr.Read())
                    {

                        Int32 compteur = 0;
                        if (!dr.IsDBNull(0))
                            compteur = dr.GetInt32(0);

                        // A zero or NULL key is never followed. Recursing with id 0 would select
                        // every board whose level is 0, meaning every top-level board.
                        if(compteur!=0)
                            listId.Add(compteur);
                    }
                    // Child ids are gathered into a list, and the reader is closed before any
                    // recursive call. The same connection cannot run further commands while a
                    // reader is still open on it.
                    dr.Close();
                    dr.Dispose();
                    command.Dispose();
                }
                for (int i = 0; i < listId.Count; i++)
                {
                    // Each child is visited with the caller's dirType, not with the child's own
                    // stored dirType. With dirType 1, every descendant is therefore searched for
                    // further children.
                    TVTMessageDelete1SQL(ref myConnection, listId[i], dirType);
                }
            }
            {
                // Items go before the board row, so no MMessageItems row is left pointing at a
                // deleted board.
                string sql = "DELETE FROM MMessageItems WHERE (((MMessageItems.dashboard)=@id));";

                SqlCommand command = new SqlCommand(sql);
                command.Connection = myConnection;
                command.Parameters.Add("@id", SqlDbType.Int).Value = id;
                command.ExecuteNonQuery();
                command.Dispose();
            }

            {
                // The board row is removed last, after all its descendants and items.
                string sql = "DELETE FROM MMessages WHERE (((MMessages.Compteur)=@id));";

                SqlCommand command = new SqlCommand(sql);
                command.Connection = myConnection;
                command.Parameters.Add("@id", SqlDbType.Int).Value = id;
                command.ExecuteNonQuery();
                command.Dispose();
            }
            return;
        }

        

        /// <summary>
        /// Opens a write connection and runs the recursive board delete on it. Any exception from
        /// any depth of the recursion is caught here into this.error, and deletions done before it
        /// are kept.
        /// </summary>
        public void TVTMessageDeleteSQL(Int32 id, Int32 dirType)
        {


            SqlConnection myConnection=null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);

                
                if (myConnection != null)
                {
                    myConnection.Open();
                    // The connection is passed by reference, but TVTMessageDelete1SQL only uses it
                    // and never replaces it. The finally block below therefore closes the same
                    // connection.
                    TVTMessageDelete1SQL(ref myConnection, id, dirType);

                }
            }
            catch (Exception ex)
            {
                this.error = ex.Message;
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
        /// Inserts a new board for company_ID and writes its generated key into user.compteur. The
        /// company comes from the parameter, so user.company_ID is ignored and left unchanged.
        /// </summary>
        public void TVTMessageAddSQL(TVTMessage user, Int32 company_ID)
        {


            SqlConnection myConnection=null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();
                    // Level is inserted from user.level, so the caller sets the parent board's
                    // key, with 0 meaning top-level, before the call.
                    string sql = "INSERT INTO MMessages([company_ID],[name],[Bdds],[Level],[dirType],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (@company_ID,@name,@Bdds,@level,@dirType,@Param1,@Param2,@Param3,@Param4,@Param5);";

                    SqlCommand command = new SqlCommand(sql);
                    command.Parameters.Add("@company_ID", SqlDbType.Int).Value = company_ID;
                    command.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name!=null ? user.name : "";
                    command.Parameters.Add("@Bdds", SqlDbType.NVarChar, 255).Value = user.Bdds!=null ? user.Bdds : "";
                    command.Parameters.Add("@level", SqlDbType.Int).Value = user.level;
                    command.Parameters.Add("@dirType", SqlDbType.Int).Value = user.dirType;

                    // These Params use size 255, so longer text is cut to 255 characters when
                    // sent, while TVTMessageUpdateSQL sends them as nvarchar(max).
                    command.Parameters.Add("@Param1", SqlDbType.NVarChar,255).Value = user.Param1!=null ? user.Param1 : "";
                    command.Parameters.Add("@Param2", SqlDbType.NVarChar, 255).Value = user.Param2 != null ? user.Param2 : "";
                    command.Parameters.Add("@Param3", SqlDbType.NVarChar, 255).Value = user.Param3 != null ? user.Param3 : "";
                    command.Parameters.Add("@Param4", SqlDbType.NVarChar, 255).Value = user.Param4 != null ? user.Param4 : "";
                    command.Parameters.Add("@Param5", SqlDbType.NVarChar, 255).Value = user.Param5 != null ? user.Param5 : "";

                    command.Connection = myConnection;
                    command.ExecuteNonQuery();

                    // The identity value of the insert just made on this connection becomes the
                    // board's key.
                    sql = "Select @@Identity";
                    command.CommandText = sql;
                    user.compteur = Convert.ToInt32(command.ExecuteScalar());
                    command.Dispose();

                }
            }
            catch (Exception ex)
            {
                // On failure user.compteur keeps its old value. The message goes to this.error and
                // is not passed to AjouteDebugSQL.
                this.error = ex.Message;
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

        #endregion
    }
}
