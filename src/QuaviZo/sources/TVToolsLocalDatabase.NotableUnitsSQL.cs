/*
 * Reads and writes entry rows in four SQL Server tables, CCFUniteNotables through
 * CCFUniteNotables4, and reads the newest time from the CCF table. Every method opens its own
 * SqlConnection, runs one or two parameterized commands, then closes and disposes the connection
 * in finally. Reads use myConnectionStringRead and writes use myConnectionString. No exception
 * leaves these methods: the message is stored in the shared error field and passed to
 * AjouteDebugSQL, so a caller gets an empty list, an unchanged object or the default time instead.
 * Add methods write the new identity into the passed object's compteur, which the update and
 * delete methods then use as the key.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {

        /// <summary>
        /// Removes every row from CCFUniteNotables with no filter; an empty table is not an error
        /// and simply affects zero rows.
        /// </summary>
        public void CCFUniteNotableDeleteAllSQL()
        {
            SqlConnection connection = null;
            try
            {
                // The write connection string is used here, as in every method that changes data;
                // only the get methods use the read string.
                connection = new SqlConnection(myConnectionString);

                if (connection != null)
                {
                    connection.Open();

                    string sql = "DELETE FROM CCFUniteNotables;";

                    SqlCommand command = new SqlCommand(sql);

                    command.Connection = connection;

                    command.ExecuteNonQuery();

                    command.Dispose();
                }
            }
            catch (Exception ex)
            {
                // The failure is recorded rather than rethrown, so the caller gets no signal
                // besides the error field; a failed Open also lands here because it is inside the
                // try.
                error = ex.Message;
                AjouteDebugSQL(" CCFUniteNotableDeleteAllSQL: error:" + error);
            }
            finally
            {
                // Runs on success, on failure and on any early return, so the connection is always
                // released; Close is skipped when Open never succeeded.
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open) 
                        connection.Close();
                    connection.Dispose();
                }
            
            }
        }

        /// <summary>
        /// Deletes the CCFUniteNotables row whose compteur equals id; an id that matches nothing
        /// deletes zero rows and raises no error.
        /// </summary>
        public void CCFUniteNotableDeleteSQL(int id)
        {
            SqlConnection connection = null;
            try
            {
                connection = new SqlConnection(myConnectionString);

                if (connection != null)
                {
                    connection.Open();

                    string sql = "DELETE FROM CCFUniteNotables WHERE (((CCFUniteNotables.compteur)=@id));";

                    SqlCommand command = new SqlCommand(sql);

                    command.Connection = connection;

                    // The id is passed as a typed Int parameter rather than being joined into the
                    // SQL text.
                    command.Parameters.Add("@id", SqlDbType.Int).Value = id;


                    command.ExecuteNonQuery();

                    command.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL(" CCFUniteNotableDeleteSQ: error:" + error);
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open) 
                        connection.Close();
                    connection.Dispose();
                }
            
            }
        }

        /// <summary>
        /// Inserts the entry into CCFUniteNotables and then stores the generated key in
        /// user.compteur, so the caller's object can afterwards be passed to the delete method. A
        /// null user throws at the Name check inside the try and is only logged.
        /// </summary>
        public void CCFUniteNotableAddSQL(CCFUniteNotable user)
        {
            SqlConnection connection = null;
            try
            {
                connection = new SqlConnection(myConnectionString);

                if (connection != null)
                {
                    connection.Open();

                    // An entry with an empty Name is not stored and its compteur keeps its old
                    // value; the check runs after Open, so finally still closes the connection. A
                    // null Name passes this check and is saved as an empty string below.
                    if (user.Name == "")
                        return;

                    // compteur is not in the column list, so its value comes from the identity
                    // read after the insert; this table has no myorder column.
                    string sql = "INSERT INTO CCFUniteNotables([Name],[Color],[styleText],[dt],[unite],[Objet]) VALUES (@Name,@Color,@styleText,@dt,@unite,@Objet);";

                    SqlCommand command = new SqlCommand(sql);

                    // Null strings are replaced with empty strings because a C# null Value is not
                    // sent as SQL NULL. Name is sized NVarChar 255, unite 512, and Objet -1, which
                    // ADO.NET sends as nvarchar(max).
                    command.Parameters.Add("@Name", SqlDbType.NVarChar, 255).Value = (user.Name == null) ? "" : user.Name;
                    command.Parameters.Add("@Color", SqlDbType.Int).Value = user.Color;
                    command.Parameters.Add("@styleText", SqlDbType.Int).Value = user.styleText;
                    // dt is sent as SQL DateTime, so a value below that type's range, such as an
                    // unset DateTime.MinValue, makes the insert fail and is only logged.
                    command.Parameters.Add("@dt", SqlDbType.DateTime).Value = user.dt;
                    command.Parameters.Add("@unite", SqlDbType.NVarChar,512).Value = (user.unite==null) ? "" : user.unite;
                    command.Parameters.Add("@Objet", SqlDbType.NVarChar,-1).Value = (user.Objet == null) ? "" : user.Objet;
                  
                    command.Connection = connection;

                    // The INSERT must finish before the identity query below, and both must run on
                    // this same open connection for @@Identity to return the new row's key.
                    command.ExecuteNonQuery();

                    // The same command object is reused with new text; the parameters stay
                    // attached, but the SELECT does not reference them.
                    sql = "Select @@Identity";
                    command.CommandText = sql;
                    // ExecuteScalar returns the identity as a numeric object, which
                    // Convert.ToInt32 turns into the int key stored on the caller's object.
                    user.compteur = Convert.ToInt32(command.ExecuteScalar());
  
                    command.Dispose();
                }
            }
            catch (Exception ex)
            {
                // If the insert failed, compteur is unchanged; if only the identity read failed,
                // the row exists but compteur still holds its old value.
                error = ex.Message;
				AjouteDebugSQL(" CCFUniteNotableAddSQL: error:" + error);
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open) 
                        connection.Close();
                    connection.Dispose();
                }
            
            }
        } // function CCFUniteNotableAdd

        /// <summary>
        /// Returns entries from CCFUniteNotables2. id 0 with nbreJours 0 gives every row; id 0 with
        /// nbreJours above 0 gives rows dated from a day boundary onward; a nonzero id gives the
        /// rows whose compteur equals it and ignores nbreJours. On failure the list holds whatever
        /// rows were read before the error, often none.
        /// </summary>
        public List<CCFUniteNotable> getCCFUniteNotables2SQL(int id, int nbreJours)
        {
            // Created before the try so that the method returns an empty list, never null, when
            // the connection or query fails.
            List<CCFUniteNotable> users = new List<CCFUniteNotable>();

            SqlConnection connection =null;
            try
            {

     
                connection = new SqlConnection(myConnectionStringRead);

                if (connection != null)
                {
                    connection.Open();

                    string sql;
                    SqlCommand command;

                    // id takes priority: any nonzero id ignores nbreJours entirely.
                    if (id == 0)
                    {
                        if (nbreJours == 0)
                        {
                            // Newest dt first.
                            sql = "SELECT * FROM CCFUniteNotables2 ORDER BY CCFUniteNotables2.dt DESC;";

                            command = new SqlCommand(sql);
                            command.Connection = connection;
                        }
                        else
                        {
                            // The cutoff is midnight of today minus nbreJours days. Called at
                            // 15:40 with nbreJours 3, the time is dropped to today's 00:00 and
                            // three days are subtracted, so rows from 00:00 three days ago onward
                            // are returned, which covers four calendar days including today. A
                            // negative nbreJours moves the cutoff into the future.
                            DateTime mydt = DateTime.Now;
                            // Rebuilding the value from Year, Month and Day drops the time of day
                            // so the window starts on a day boundary; DateTime.Now is local time.
                            mydt = new DateTime(mydt.Year, mydt.Month, mydt.Day);
                            mydt = mydt.AddDays(-nbreJours);

                            sql = "SELECT * FROM CCFUniteNotables2" +
                                          "  WHERE (CCFUniteNotables2.dt>=@maDate)" +
                                          "  ORDER BY CCFUniteNotables2.dt DESC;";


                            command = new SqlCommand(sql);
                            command.Connection = connection;
                            // The >= comparison keeps rows dated exactly at the cutoff midnight.
                            command.Parameters.Add("@maDate", SqlDbType.DateTime).Value = mydt;

                        }
                    }
                    else
                    {
                        // No ORDER BY here; the filter is on compteur alone.
                        sql = "SELECT * FROM CCFUniteNotables2 WHERE (((CCFUniteNotables2.compteur)=@id));";

                        command = new SqlCommand(sql);
                        command.Connection = connection;


                        command.Parameters.Add("@id", SqlDbType.Int).Value = id;
                    }
                    // Only one result set is read; the loop below stops when Read returns false.
                    SqlDataReader rdr = command.ExecuteReader();

                    // Each row becomes a new CCFUniteNotable. Columns are read by index from
                    // SELECT *, so the table's column order must be compteur, Name, dt, unite,
                    // Objet, Color, styleText for the mapping to hold.
                    while (rdr.Read())
                    {
                        {
                        	CCFUniteNotable user = new CCFUniteNotable();

                            // Each IsDBNull check leaves the field as the new object holds it when
                            // the column is NULL, because GetInt32, GetString and GetDateTime
                            // throw on NULL. A column of another type makes its getter throw,
                            // which ends the loop and goes to the catch with the rows read so far.
                            if (!rdr.IsDBNull(0))
                                user.compteur = rdr.GetInt32(0);


                            if (!rdr.IsDBNull(1))
                                user.Name = rdr.GetString(1);

                            if (!rdr.IsDBNull(2))
                                user.dt = rdr.GetDateTime(2);

                        	if (!rdr.IsDBNull(3))
                                user.unite = rdr.GetString(3);

                            if (!rdr.IsDBNull(4))
                                user.Objet= rdr.GetString(4);

                            if (!rdr.IsDBNull(5))
                                user.Color = rdr.GetInt32(5);

                            // Reading stops at column 6 for this table, so order keeps the value
                            // the new object holds.
                            if (!rdr.IsDBNull(6))
                                user.styleText= rdr.GetInt32(6);
                            
                            users.Add(user);
                        }
                    }

                    // On an exception these lines are skipped, and only the connection is closed
                    // in finally.
                    rdr.Close();
                    rdr.Dispose();
                    command.Dispose();
                }

            }
            catch (Exception ex)
            {
                // Rows added before the failure stay in the list that is returned below.
                error = ex.Message;
				AjouteDebugSQL("getCCFUniteNotables2SQL: error=" + error);
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open) 
                        connection.Close();
                    connection.Dispose();
                }
            
            }

            // Rows appear in the order the chosen query returns them.
            return users;
        } // get CCFUniteNotables2 SQL

		/// <summary>
		/// Overwrites every stored field of the CCFUniteNotables2 row whose compteur equals
		/// user.compteur. If no row matches, nothing changes and no error is reported, so the
		/// object must carry a key from an add or get call.
		/// </summary>
		public void CCFUniteNotable2UpdateSQL(CCFUniteNotable user)
		{

            SqlConnection connection = null;
            try
            {

                connection = new SqlConnection(myConnectionString);

                if (connection != null)
                {
                    connection.Open();

                    string sql = "UPDATE CCFUniteNotables2 SET CCFUniteNotables2.[Name]=@Name,CCFUniteNotables2.[dt]=@dt,CCFUniteNotables2.[unite]=@unite,CCFUniteNotables2.[Objet]=@objet,CCFUniteNotables2.[Color]=@Color,CCFUniteNotables2.[styleText]=@styleText WHERE ((CCFUniteNotables2.compteur)=@compteur);";

					// The SQL text, not the parameter values, is written to the debug log before
					// every update.
					AjouteDebugSQL("FloorsUpdateSQL:" + sql);

                    SqlCommand command = new SqlCommand(sql);

                    // Parameter order does not need to match the SQL text, since SqlClient binds
                    // parameters by name.
                    command.Parameters.Add("@Name", SqlDbType.NVarChar, 255).Value = (user.Name == null) ? "" : user.Name;
                    command.Parameters.Add("@dt", SqlDbType.DateTime).Value = user.dt;
                    command.Parameters.Add("@unite", SqlDbType.NVarChar, 512).Value = (user.unite == null) ? "" : user.unite;
                    command.Parameters.Add("@Objet", SqlDbType.NVarChar, -1).Value = (user.Objet == null) ? "" : user.Objet;
                    command.Parameters.Add("@Color", SqlDbType.Int).Value = user.Color;
                    command.Parameters.Add("@styleText", SqlDbType.Int).Value = user.styleText;
                    // compteur is used only in the WHERE clause, so this update never changes the
                    // key itself.
                    command.Parameters.Add("@compteur", SqlDbType.Int).Value = user.compteur;

                    command.Connection = connection;

                    // The affected-row count is discarded, so the caller cannot tell an updated
                    // row from a missing one.
                    command.ExecuteNonQuery();

                    command.Dispose();

                }
            }
            catch (Exception ex)
            {
                // A failed update leaves the row as it was; this method never changes the user
                // object.
                error = ex.Message;
				AjouteDebugSQL("CCFUniteNotable2UpdateSQL: error:" + error);
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open)
                        connection.Close();
                    connection.Dispose();

                }

            }
		
		}






        /// <summary>
        /// Empties CCFUniteNotables2. In SQL Server a DELETE does not reset an identity column, so
        /// later adds continue from the previous keys.
        /// </summary>
        public void CCFUniteNotable2DeleteAllSQL()
        {
            SqlConnection connection = null;
            try
            {
                connection = new SqlConnection(myConnectionString);

                if (connection != null)
                {
                    connection.Open();

                    string sql = "DELETE FROM CCFUniteNotables2;";

                    SqlCommand command = new SqlCommand(sql);

                    command.Connection = connection;

                    command.ExecuteNonQuery();

                    command.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
				AjouteDebugSQL(" CCFUniteNotable2DeleteAllSQL: error:" + error);
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open)
                        connection.Close();
                    connection.Dispose();
                }

            }
        }

        /// <summary>
        /// Deletes the CCFUniteNotables2 row keyed by id, with the same failure handling as the
        /// other deletes.
        /// </summary>
        public void CCFUniteNotable2DeleteSQL(int id)
        {
            SqlConnection connection = null;
            try
            {
                connection = new SqlConnection(myConnectionString);

                if (connection != null)
                {
                    connection.Open();

                    string sql = "DELETE FROM CCFUniteNotables2 WHERE (((CCFUniteNotables2.compteur)=@id));";

                    SqlCommand command = new SqlCommand(sql);

                    command.Connection = connection;

                    command.Parameters.Add("@id", SqlDbType.Int).Value = id;


                    command.ExecuteNonQuery();

                    command.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
				AjouteDebugSQL(" CCFUniteNotable2DeleteSQ: error:" + error);
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open)
                        connection.Close();
                    connection.Dispose();
                }

            }
        }

        /// <summary>
        /// Inserts into CCFUniteNotables2 with the same columns, null handling and empty-Name rule
        /// as the CCFUniteNotables insert, then writes the new key back to user.compteur.
        /// </summary>
        public void CCFUniteNotable2AddSQL(CCFUniteNotable user)
        {
            SqlConnection connection = null;
            try
            {
                connection = new SqlConnection(myConnectionString);

                if (connection != null)
                {
                    connection.Open();

                    if (user.Name == "")
                        return;

                    string sql = "INSERT INTO CCFUniteNotables2([Name],[Color],[styleText],[dt],[unite],[Objet]) VALUES (@Name,@Color,@styleText,@dt,@unite,@Objet);";

                    SqlCommand command = new SqlCommand(sql);

                    command.Parameters.Add("@Name", SqlDbType.NVarChar, 255).Value = (user.Name == null) ? "" : user.Name;
                    command.Parameters.Add("@Color", SqlDbType.Int).Value = user.Color;
                    command.Parameters.Add("@styleText", SqlDbType.Int).Value = user.styleText;
                    command.Parameters.Add("@dt", SqlDbType.DateTime).Value = user.dt;
                    command.Parameters.Add("@unite", SqlDbType.NVarChar, 512).Value = (user.unite == null) ? "" : user.unite;
                    command.Parameters.Add("@Objet", SqlDbType.NVarChar, -1).Value = (user.Objet == null) ? "" : user.Objet;

                    command.Connection = connection;

                    command.ExecuteNonQuery();

                    // Must run after the INSERT on this connection so that the identity read
                    // belongs to the row just added.
                    sql = "Select @@Identity";
                    command.CommandText = sql;
                    user.compteur = Convert.ToInt32(command.ExecuteScalar());

                    command.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
				AjouteDebugSQL(" CCFUniteNotable2AddSQL: error:" + error);
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open)
                        connection.Close();
                    connection.Dispose();
                }

            }
        } // function CCFUniteNotables2Add



        /// <summary>
        /// Returns CCFUniteNotables3 entries. id 0 gives all rows sorted by myorder ascending; any
        /// other id gives the rows with that compteur. Failures are logged and return the rows read
        /// so far, often an empty list.
        /// </summary>
        public List<CCFUniteNotable> getCCFUniteNotables3SQL(int id)
        {
            List<CCFUniteNotable> users = new List<CCFUniteNotable>();

            SqlConnection connection = null;
            try
            {


                connection = new SqlConnection(myConnectionStringRead);

                if (connection != null)
                {
                    connection.Open();
                    
                    string sql;
                    if (id == 0)
                    {
                        // Ascending myorder gives the sequence; rows with equal myorder come back
                        // in no set order.
                        sql = "SELECT * FROM CCFUniteNotables3 ORDER BY CCFUniteNotables3.myorder;";
                    }
                    else
                    {
                        sql = "SELECT * FROM CCFUniteNotables3 WHERE (((CCFUniteNotables3.compteur)=@id));";
                    }

                    SqlCommand command = new SqlCommand(sql);

                    command.Connection = connection;

                    // The parameter is added only when the SQL text contains @id, matching the
                    // branch above; both conditions must stay in step.
                    if (id != 0)
                        command.Parameters.Add("@id", SqlDbType.Int).Value = id;


                    SqlDataReader rdr = command.ExecuteReader();

                    while (rdr.Read())
                    {
                        {
                        CCFUniteNotable user = new CCFUniteNotable();

                            if (!rdr.IsDBNull(0))
                                user.compteur = rdr.GetInt32(0);


                            if (!rdr.IsDBNull(1))
                                user.Name = rdr.GetString(1);

                            if (!rdr.IsDBNull(2))
                                user.dt = rdr.GetDateTime(2);

                            if (!rdr.IsDBNull(3))
                                user.unite = rdr.GetString(3);

                            if (!rdr.IsDBNull(4))
                                user.Objet = rdr.GetString(4);

                            if (!rdr.IsDBNull(5))
                                user.Color = rdr.GetInt32(5);

                            if (!rdr.IsDBNull(6))
                                user.styleText = rdr.GetInt32(6);

                            // Column 7 is read as myorder, which assumes it is the eighth column
                            // of the table.
                            if (!rdr.IsDBNull(7))
                                user.order = rdr.GetInt32(7);

                            users.Add(user);
                        }
                    }

                    rdr.Close();
                    rdr.Dispose();
                    command.Dispose();
                }

            }
            catch (Exception ex)
            {
                // Rows added before the failure stay in the returned list.
                error = ex.Message;
				AjouteDebugSQL("getCCFUniteNotables3SQL: error=" + error);
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open)
                        connection.Close();
                    connection.Dispose();
                }

            }

            // Never null.
            return users;
        } // get CCFUniteNotables3 SQL

        /// <summary>
        /// Updates the CCFUniteNotables3 row keyed by user.compteur, including myorder, so changing
        /// the sequence means updating each moved entry with its new order value.
        /// </summary>
        public void CCFUniteNotable3UpdateSQL(CCFUniteNotable user)
        {

            SqlConnection connection = null;
            try
            {

                connection = new SqlConnection(myConnectionString);

                if (connection != null)
                {
                    connection.Open();

                    string sql = "UPDATE CCFUniteNotables3 SET CCFUniteNotables3.[Name]=@Name,CCFUniteNotables3.[dt]=@dt,CCFUniteNotables3.[unite]=@unite,CCFUniteNotables3.[Objet]=@objet,CCFUniteNotables3.[Color]=@Color,CCFUniteNotables3.[styleText]=@styleText,CCFUniteNotables3.[myorder]=@order WHERE ((CCFUniteNotables3.compteur)=@compteur);";

					AjouteDebugSQL("FloorsUpdateSQL:" + sql);

                    SqlCommand command = new SqlCommand(sql);

                    command.Parameters.Add("@Name", SqlDbType.NVarChar, 255).Value = (user.Name == null) ? "" : user.Name;
                    command.Parameters.Add("@dt", SqlDbType.DateTime).Value = user.dt;
                    command.Parameters.Add("@unite", SqlDbType.NVarChar, 512).Value = (user.unite == null) ? "" : user.unite;
                    command.Parameters.Add("@Objet", SqlDbType.NVarChar, -1).Value = (user.Objet == null) ? "" : user.Objet;
                    command.Parameters.Add("@Color", SqlDbType.Int).Value = user.Color;
                    command.Parameters.Add("@styleText", SqlDbType.Int).Value = user.styleText;
                    // user.order fills the myorder column. The SQL here names the parameter
                    // @order, while the insert names it @myorder; both take the same field.
                    command.Parameters.Add("@order", SqlDbType.Int).Value = user.order;
                    command.Parameters.Add("@compteur", SqlDbType.Int).Value = user.compteur;

                    command.Connection = connection;

                    command.ExecuteNonQuery();

                    command.Dispose();

                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
				AjouteDebugSQL("CCFUniteNotableUpdate3SQL: error:" + error);
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open)
                        connection.Close();
                    connection.Dispose();

                }

            }

        }






        /// <summary>
        /// Empties CCFUniteNotables3 with no filter.
        /// </summary>
        public void CCFUniteNotable3DeleteAllSQL()
        {
            SqlConnection connection = null;
            try
            {
                connection = new SqlConnection(myConnectionString);

                if (connection != null)
                {
                    connection.Open();

                    string sql = "DELETE FROM CCFUniteNotables3;";

                    SqlCommand command = new SqlCommand(sql);

                    command.Connection = connection;

                    command.ExecuteNonQuery();

                    command.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL(" CCFUniteNotable3DeleteAllSQL: error:" + error);
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open)
                        connection.Close();
                    connection.Dispose();
                }

            }
        }

        /// <summary>
        /// Deletes by compteur; the remaining rows keep their myorder values, so gaps in the
        /// sequence stay as they are.
        /// </summary>
        public void CCFUniteNotable3DeleteSQL(int id)
        {
            SqlConnection connection = null;
            try
            {
                connection = new SqlConnection(myConnectionString);

                if (connection != null)
                {
                    connection.Open();

                    string sql = "DELETE FROM CCFUniteNotables3 WHERE (((CCFUniteNotables3.compteur)=@id));";

                    SqlCommand command = new SqlCommand(sql);

                    command.Connection = connection;

                    command.Parameters.Add("@id", SqlDbType.Int).Value = id;


                    command.ExecuteNonQuery();

                    command.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL(" CCFUniteNotable3DeleteSQ: error:" + error);
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open)
                        connection.Close();
                    connection.Dispose();
                }

            }
        }

        /// <summary>
        /// Inserts into CCFUniteNotables3 with myorder taken from user.order, then writes the
        /// generated key to user.compteur; an empty Name skips the insert.
        /// </summary>
        public void CCFUniteNotable3AddSQL(CCFUniteNotable user)
        {
            SqlConnection connection = null;
            try
            {
                connection = new SqlConnection(myConnectionString);

                if (connection != null)
                {
                    connection.Open();

                    if (user.Name == "")
                        return;

                    string sql = "INSERT INTO CCFUniteNotables3([Name],[Color],[styleText],[myorder],[dt],[unite],[Objet]) VALUES (@Name,@Color,@styleText,@myorder,@dt,@unite,@Objet);";

                    SqlCommand command = new SqlCommand(sql);

                    command.Parameters.Add("@Name", SqlDbType.NVarChar, 255).Value = (user.Name == null) ? "" : user.Name;
                    command.Parameters.Add("@Color", SqlDbType.Int).Value = user.Color;
                    command.Parameters.Add("@styleText", SqlDbType.Int).Value = user.styleText;
                    // myorder is written as given, with no check against the values of existing
                    // rows.
                    command.Parameters.Add("@myorder", SqlDbType.Int).Value = user.order;
                    command.Parameters.Add("@dt", SqlDbType.DateTime).Value = user.dt;
                    command.Parameters.Add("@unite", SqlDbType.NVarChar, 512).Value = (user.unite == null) ? "" : user.unite;
                    command.Parameters.Add("@Objet", SqlDbType.NVarChar, -1).Value = (user.Objet == null) ? "" : user.Objet;

                    command.Connection = connection;

                    command.ExecuteNonQuery();

                    sql = "Select @@Identity";
                    command.CommandText = sql;
                    // The key read here is the one that the update and delete methods for this
                    // table match on.
                    user.compteur = Convert.ToInt32(command.ExecuteScalar());

                    command.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL(" CCFUniteNotable3AddSQL: error:" + error);
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open)
                        connection.Close();
                    connection.Dispose();
                }

            }
        } // function CCFUniteNotables3Add

		/// <summary>
		/// Same lookup as the CCFUniteNotables3 reader, but against CCFUniteNotables4, with the
		/// same column positions and myorder at index 7.
		/// </summary>
		public List<CCFUniteNotable> getCCFUniteNotables4SQL(int id)
        {
            List<CCFUniteNotable> users = new List<CCFUniteNotable>();

            SqlConnection connection = null;
            try
            {


                connection = new SqlConnection(myConnectionStringRead);

                if (connection != null)
                {
                    connection.Open();

                    string sql;
                    if (id == 0)
                    {
                        sql = "SELECT * FROM CCFUniteNotables4 ORDER BY CCFUniteNotables4.myorder;";
                    }
                    else
                    {
                        sql = "SELECT * FROM CCFUniteNotables4 WHERE (((CCFUniteNotables4.compteur)=@id));";
                    }

                    SqlCommand command = new SqlCommand(sql);

                    command.Connection = connection;

                    if (id != 0)
                        command.Parameters.Add("@id", SqlDbType.Int).Value = id;


                    // Only one result set is read; the loop stops when Read returns false.
                    SqlDataReader rdr = command.ExecuteReader();

                    while (rdr.Read())
                    {
                        {
                            CCFUniteNotable user = new CCFUniteNotable();

                            if (!rdr.IsDBNull(0))
                                user.compteur = rdr.GetInt32(0);


                            if (!rdr.IsDBNull(1))
                                user.Name = rdr.GetString(1);

                            if (!rdr.IsDBNull(2))
                                user.dt = rdr.GetDateTime(2);

                            if (!rdr.IsDBNull(3))
                                user.unite = rdr.GetString(3);

                            if (!rdr.IsDBNull(4))
                                user.Objet = rdr.GetString(4);

                            if (!rdr.IsDBNull(5))
                                user.Color = rdr.GetInt32(5);

                            if (!rdr.IsDBNull(6))
                                user.styleText = rdr.GetInt32(6);

                            if (!rdr.IsDBNull(7))
                                user.order = rdr.GetInt32(7);
							
                            users.Add(user);
                        }
                    }

                    rdr.Close();
                    rdr.Dispose();
                    command.Dispose();
                }

            }
            catch (Exception ex)
            {
                error = ex.Message;
				AjouteDebugSQL("getCCFUniteNotables4SQL: error=" + error);
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open)
                        connection.Close();
                    connection.Dispose();
                }

            }

            // Empty when the table has no rows, when the id matches nothing or when the query
            // failed. The error field is never cleared by these methods, so it holds the last
            // failure from any of them.
            return users;
        } // get CCFUniteNotables4 SQL
	
		
	
		 /// <summary>
		 /// Updates all fields of the CCFUniteNotables4 row keyed by user.compteur, including
		 /// myorder from user.order; zero matching rows is not reported.
		 /// </summary>
		 public void CCFUniteNotable4UpdateSQL(CCFUniteNotable user)
		 {

            SqlConnection connection = null;
            try
            {

                connection = new SqlConnection(myConnectionString);

                if (connection != null)
                {
                    connection.Open();

                    // Same statement shape as the CCFUniteNotables3 update, with only the table
                    // name changed.
                    string sql = "UPDATE CCFUniteNotables4 SET CCFUniteNotables4.[Name]=@Name,CCFUniteNotables4.[dt]=@dt,CCFUniteNotables4.[unite]=@unite,CCFUniteNotables4.[Objet]=@objet,CCFUniteNotables4.[Color]=@Color,CCFUniteNotables4.[styleText]=@styleText,CCFUniteNotables4.[myorder]=@order WHERE ((CCFUniteNotables4.compteur)=@compteur);";

					AjouteDebugSQL("FloorsUpdateSQL:" + sql);

                    SqlCommand command = new SqlCommand(sql);

                    command.Parameters.Add("@Name", SqlDbType.NVarChar, 255).Value = (user.Name == null) ? "" : user.Name;
                    command.Parameters.Add("@dt", SqlDbType.DateTime).Value = user.dt;
                    command.Parameters.Add("@unite", SqlDbType.NVarChar, 512).Value = (user.unite == null) ? "" : user.unite;
                    command.Parameters.Add("@Objet", SqlDbType.NVarChar, -1).Value = (user.Objet == null) ? "" : user.Objet;
                    command.Parameters.Add("@Color", SqlDbType.Int).Value = user.Color;
                    command.Parameters.Add("@styleText", SqlDbType.Int).Value = user.styleText;
                    command.Parameters.Add("@order", SqlDbType.Int).Value = user.order;
                    command.Parameters.Add("@compteur", SqlDbType.Int).Value = user.compteur;

                    command.Connection = connection;

                    command.ExecuteNonQuery();

                    command.Dispose();

                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
				AjouteDebugSQL("CCFUniteNotable4UpdateSQL: error:" + error);
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open)
                        connection.Close();
                    connection.Dispose();

                }

            }
		
		}
		
		
        /// <summary>
        /// Empties CCFUniteNotables4 with no filter; zero rows is not an error.
        /// </summary>
        public void CCFUniteNotable4DeleteAllSQL()
        {
            SqlConnection connection = null;
            try
            {
                connection = new SqlConnection(myConnectionString);

                if (connection != null)
                {
                    connection.Open();

                    string sql = "DELETE FROM CCFUniteNotables4;";

                    SqlCommand command = new SqlCommand(sql);

                    command.Connection = connection;

                    command.ExecuteNonQuery();

                    command.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL(" CCFUniteNotable4DeleteAllSQL: error:" + error);
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open)
                        connection.Close();
                    connection.Dispose();
                }

            }
        }

        /// <summary>
        /// Deletes the CCFUniteNotables4 row keyed by id; zero matching rows is not an error.
        /// </summary>
        public void CCFUniteNotable4DeleteSQL(int id)
        {
            SqlConnection connection = null;
            try
            {
                connection = new SqlConnection(myConnectionString);

                if (connection != null)
                {
                    connection.Open();

                    string sql = "DELETE FROM CCFUniteNotables4 WHERE (((CCFUniteNotables4.compteur)=@id));";

                    SqlCommand command = new SqlCommand(sql);

                    command.Connection = connection;

                    command.Parameters.Add("@id", SqlDbType.Int).Value = id;


                    command.ExecuteNonQuery();

                    command.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL(" CCFUniteNotable4DeleteSQ: error:" + error);
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open)
                        connection.Close();
                    connection.Dispose();
                }

            }
        }

        /// <summary>
        /// Inserts into CCFUniteNotables4 with myorder from user.order and writes the generated key
        /// back to user.compteur. An entry with an empty Name is skipped before any SQL runs.
        /// </summary>
        public void CCFUniteNotable4AddSQL(CCFUniteNotable user)
        {
            SqlConnection connection = null;
            try
            {
                connection = new SqlConnection(myConnectionString);

                if (connection != null)
                {
                    connection.Open();

                    if (user.Name == "")
                        return;

                    string sql = "INSERT INTO CCFUniteNotables4([Name],[Color],[styleText],[myorder],[dt],[unite],[Objet]) VALUES (@Name,@Color,@styleText,@myorder,@dt,@unite,@Objet);";

                    SqlCommand command = new SqlCommand(sql);

                    command.Parameters.Add("@Name", SqlDbType.NVarChar, 255).Value = (user.Name == null) ? "" : user.Name;
                    command.Parameters.Add("@Color", SqlDbType.Int).Value = user.Color;
                    command.Parameters.Add("@styleText", SqlDbType.Int).Value = user.styleText;
                    command.Parameters.Add("@myorder", SqlDbType.Int).Value = user.order;
                    command.Parameters.Add("@dt", SqlDbType.DateTime).Value = user.dt;
                    command.Parameters.Add("@unite", SqlDbType.NVarChar, 512).Value = (user.unite == null) ? "" : user.unite;
                    command.Parameters.Add("@Objet", SqlDbType.NVarChar, -1).Value = (user.Objet == null) ? "" : user.Objet;

                    command.Connection = connection;

                    command.ExecuteNonQuery();

                    sql = "Select @@Identity";
                    command.CommandText = sql;
                    // If this identity query fails after a successful insert, the row exists but
                    // the caller's compteur is not updated.
                    user.compteur = Convert.ToInt32(command.ExecuteScalar());

                    command.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL(" CCFUniteNotable4AddSQL: error:" + error);
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open)
                        connection.Close();
                    connection.Dispose();
                }

            }
        } // function CCFUniteNotables4Add
		
		
		
		    /// <summary>
		    /// Returns the value in the second column of the first row of table CCF sorted by dt
		    /// descending. It returns the fixed default built below when the table is empty or any
		    /// step fails.
		    /// </summary>
		    public DateTime CCFgetModifiedTimeSQL()
		    {
		    	// Fallback returned when no row is read or an exception occurs; callers can
		    	// compare against it to tell that no time was found.
		    	DateTime r = new DateTime(1900,01,01);
		 
            SqlConnection connection = null;
            try
            {


                // Uses the read connection string, like the other readers.
                connection = new SqlConnection(myConnectionStringRead);

                if (connection != null)
                {
                    connection.Open();

                   
                        // All rows are sorted, but only the first is read.
                        string sql = "SELECT * FROM CCF ORDER BY CCF.dt DESC;";
                   
                    SqlCommand command = new SqlCommand(sql);

                    command.Connection = connection;

                 


                    SqlDataReader rdr = command.ExecuteReader();
                    // An empty table skips the read and leaves the default in place.
                    if (rdr.Read())
                    {
                        // Index 1 is read as a DateTime, so the column at that position must hold
                        // a date; a NULL there throws, and after logging the default is returned.
                        r = rdr.GetDateTime(1);
                    }
                    	

                    rdr.Close();
                    rdr.Dispose();
                    command.Dispose();
                }

            }
            catch (Exception ex)
            {
                // The default value survives any failure here, so callers see no difference
                // between an error and an empty table except through the error field.
                error = ex.Message;
                AjouteDebugSQL("CCFgetModifiedTimeSQL: error=" + error);
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open)
                        connection.Close();
                    connection.Dispose();
                }

            }

            // Either the newest value or the default.
            return r;
        }
		
    } // class TVToolsLocalDatabase
} //fin namespace
