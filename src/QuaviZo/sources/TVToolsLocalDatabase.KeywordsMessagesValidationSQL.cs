/*
 * Reads and writes rows of the Floors, masterDBKeywords, ressourcesMess, databaseValidation and
 * ressourcesTVT tables in SQL Server through parameterized ADO.NET commands. Many operations come
 * in pairs. A public wrapper creates and opens its own SqlConnection, using myConnectionStringRead
 * for queries and myConnectionString for changes. It passes that connection to an overload that
 * does the work, then closes and disposes it in finally. Callers that already hold an open
 * connection can call those overloads directly, and they stay responsible for closing it. The
 * wrappers catch every exception, store its message in the shared error field and log it through
 * AjouteDebugSQL, so callers must check error or an empty result rather than wait for an
 * exception. Inserts that need the new key run Select @@Identity on the same command right after
 * the INSERT.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.ServiceProcess;
using System.Text;
using System.Web;
using System.Web.Hosting;
using System.Web.Mail;
using System.Web.Security;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

using System.Data.SqlClient;
using System.Data.SqlServerCe;


namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Inserts one Floors row on the caller's already open connection, which it neither opens
        /// nor closes, then writes the generated key back into user.id. An empty name skips the
        /// insert without any message. A null name gets past that check and is stored as an empty
        /// string through the ?? fallbacks below. Any exception is caught and recorded in error and
        /// user.id keeps its old value, so a caller that needs the key should look at error after
        /// the call.
        /// </summary>
        public void FloorAddSQL(SqlConnection myConnection, Floor user)
        {
            try
            {
                // Only the exact empty string stops the insert here; a name made only of spaces is
                // still written.
                if (user.name == "") return;

                // Each VALUES placeholder must have a matching Parameters.Add below, or
                // ExecuteNonQuery fails with an undeclared variable error. Any column added to
                // this list needs both parts.
                string mySQLCommand = "INSERT INTO Floors([idBat],[name],[description],[order],[planID],[planID2],[planID3],[planName],[planName2],[planMask],[lastModified],[Param1],[Param2],[Param3],[Param4],[Param5])" +
                "VALUES (@idBat,@name,@description,@order,@planID,@planID2,@planID3,@planName,@planName2,@planMask,@lastModified,@Param1,@Param2,@Param3,@Param4,@Param5);";
                System.Data.SqlClient.SqlCommand myCommand = new System.Data.SqlClient.SqlCommand(mySQLCommand);

                myCommand.Parameters.Add("@idBat", System.Data.SqlDbType.Int).Value = user.idBat ;
                myCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar,255).Value = user.name ?? "";
                // A size of -1 declares nvarchar(max), so description and Param1 to Param5 have no
                // length limit on the client side. name is declared with 255 characters and the
                // three plan text fields with 512.
                myCommand.Parameters.Add("@description", System.Data.SqlDbType.NVarChar,-1).Value = user.description ?? "";
                myCommand.Parameters.Add("@order", System.Data.SqlDbType.Int).Value = user.order;
                myCommand.Parameters.Add("@planID", System.Data.SqlDbType.Int).Value = user.planID;
                myCommand.Parameters.Add("@planID2", System.Data.SqlDbType.Int).Value = user.planID2;
                myCommand.Parameters.Add("@planID3", System.Data.SqlDbType.Int).Value = user.planID3;
                myCommand.Parameters.Add("@planName", System.Data.SqlDbType.NVarChar,512).Value = user.planName ?? "";
                myCommand.Parameters.Add("@planName2", System.Data.SqlDbType.NVarChar,512).Value = user.planName2 ?? "";
                myCommand.Parameters.Add("@planMask", System.Data.SqlDbType.NVarChar,512).Value = user.planMask ?? "";
                // lastModified always holds the local time of this process at the moment of the
                // insert, not a value carried in the Floor object.
                myCommand.Parameters.Add("@lastModified", System.Data.SqlDbType.DateTime).Value = System.DateTime.Now;
                myCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar,-1).Value = user.Param1 ?? "";
                myCommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar,-1).Value = user.Param2 ?? "";
                myCommand.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar,-1).Value = user.Param3 ?? "";
                myCommand.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar,-1).Value = user.Param4 ?? "";
                myCommand.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar,-1).Value = user.Param5 ?? "";

                myCommand.Connection = myConnection;

                myCommand.ExecuteNonQuery();

                // The identity lookup reuses the same command and connection, so it runs in the
                // same session as the INSERT. @@Identity returns the last identity value generated
                // in that session.
                mySQLCommand = "Select @@Identity";
                myCommand.CommandText = mySQLCommand;
                // Convert.ToInt32 turns the numeric value that @@Identity returns into an int. A
                // null result or a value too large for an int throws, and the catch below handles
                // it.
                user.id = Convert.ToInt32(myCommand.ExecuteScalar());//1.4.2014
                myCommand.Dispose();
            }
            catch (Exception ex)
            {
                // The exception goes no further: the message stays in the shared error field for
                // the caller to inspect, and the debug log gets a copy tagged with the method
                // name.
                this.error = ex.Message;
                AjouteDebugSQL("FloorAddSQL: error:" + error);
            }
        }
        //end floor management
        public List<masterDBKeywords> getmasterDBKeywordsSQL(string dbKeyword)
        {
            // Returns every masterDBKeywords row whose dbKeyword equals the argument, using a
            // connection it opens itself. This list is returned even when the query fails, so an
            // empty result can mean either no match or an error; the error field tells them apart.
            List<masterDBKeywords> result = new List<masterDBKeywords>();
            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null) //connection exists
                {
                    myConnection.Open();

                    // The placeholder is named @email but carries dbKeyword. The test is a plain
                    // equality, so whether case matters depends on the column's collation.
                    string mySQLCommand = "SELECT * FROM masterDBKeywords WHERE (masterDBKeywords.dbKeyword=@email);";

                    System.Data.SqlClient.SqlCommand myCommand = new System.Data.SqlClient.SqlCommand(mySQLCommand);

                    myCommand.Connection = myConnection;
                    // The parameter is declared as nvarchar(50), and SqlClient cuts a longer value
                    // to that size before sending it. A null keyword becomes the empty string,
                    // which matches only rows stored with an empty dbKeyword.
                    myCommand.Parameters.Add("@email", System.Data.SqlDbType.NVarChar,50).Value = dbKeyword ?? "";

                     SqlDataReader myReader = myCommand.ExecuteReader();
                    while (myReader.Read())
                    {
                        // Columns are read by position from SELECT *, so the table's first three
                        // columns must be id, databaseID and dbKeyword in that order. A NULL
                        // column leaves the field at the value the new object starts with.
                        masterDBKeywords user = new masterDBKeywords();

                        //   id,databaseID,dbKeyword      
                        if (!myReader.IsDBNull(0)) user.id = myReader.GetInt32(0);
                        if (!myReader.IsDBNull(1)) user.databaseID = myReader.GetInt32(1);
                        if (!myReader.IsDBNull(2)) user.dbKeyword = myReader.GetString(2);
                        result.Add(user);
                    }

                    myReader.Close();
                    myReader.Dispose();
                    myCommand.Dispose();
                }

            }
            catch (Exception ex)
            {
                this.error = ex.Message;
                AjouteDebugSQL("getmasterDBKeywordsSQL: error=" + error);
            }
            finally
            {
                // Runs whether the query succeeded or not. The State check means only a connection
                // that actually opened gets Close; one whose Open threw is just disposed.
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }

            }


            return result;
        }
        /// <summary>
        /// Inserts one masterDBKeywords row on its own write connection and does not read back the
        /// new key. The connection opens before the empty-keyword check, so an empty dbKeyword
        /// still costs an open and a close: the return inside try still runs the finally block.
        /// </summary>
        public void masterDBKeywordsInsertSQL(masterDBKeywords user)
        {
            SqlConnection myConnection = null;
             try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null) //connection exists
                {
                    myConnection.Open();
                    // A null dbKeyword gets past this test and is stored as an empty string by the
                    // ?? fallback below.
                    if (user.dbKeyword == "") return;

                    string mySQLCommand = "INSERT INTO masterDBKeywords([databaseID],[dbKeyword])" +
                    "VALUES (@databaseID,@dbKeyword);";
                    System.Data.SqlClient.SqlCommand myCommand = new System.Data.SqlClient.SqlCommand(mySQLCommand);

                    myCommand.Parameters.Add("@databaseID", System.Data.SqlDbType.Int).Value = user.databaseID;
                    myCommand.Parameters.Add("@dbKeyword", System.Data.SqlDbType.NVarChar, 255).Value = user.dbKeyword ?? "";
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                 }
            }
            catch (Exception ex)
            {
                this.error = ex.Message;
                AjouteDebugSQL("masterDBKeywordsInsertSQL: error:" + error);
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
        /// Opens a write connection only to run the connection overload. That overload catches its
        /// own errors, so this catch only sees failures from creating or opening the connection.
        /// </summary>
        public void masterDBKeywordsDeleteSQL(int id)
        {
            SqlConnection myConnection = null;
             try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null) //connection exists
                {
                    myConnection.Open();
                    masterDBKeywordsDeleteSQL(myConnection, id);

                }
            }
            catch (Exception ex)
            {
                this.error = ex.Message;
                AjouteDebugSQL("masterDBKeywordsDeleteSQL: error:" + error);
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
        /// Removes every keyword row that belongs to one database. The id argument is compared with
        /// databaseID, not with the row key, so id 7 deletes all rows whose databaseID is 7. It
        /// uses the caller's open connection and leaves it open. Deleting zero rows is not an
        /// error.
        /// </summary>
        public void masterDBKeywordsDeleteSQL(SqlConnection myConnection, int id)
        {
             try
            {

                string mySQLCommand = "DELETE FROM masterDBKeywords WHERE (masterDBKeywords.databaseID=@id);";
                System.Data.SqlClient.SqlCommand myCommand = new System.Data.SqlClient.SqlCommand(mySQLCommand);
                myCommand.Connection = myConnection;
                myCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                myCommand.ExecuteNonQuery();

                myCommand.Dispose();
            }
            catch (Exception ex)
            {
                // Errors are caught here and reported through error, so a caller never gets an
                // exception from this overload.
                this.error = ex.Message;
                AjouteDebugSQL("masterDBKeywordsDeleteSQL: duration of SQL: " + ex.Message);
            }
             finally
            {
             }
        }

        //ressourcessMess management
        public List<ressourceMess> getressourcesMessSQL(int id,int mode)
        {
            // An Open failure leaves this empty list as the result, because the assignment from
            // the overload below never runs.
            List<ressourceMess> result = new List<ressourceMess>();
            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null) //connection exists
                {
                    myConnection.Open();

                    result = getressourcesMessSQL(myConnection, id, mode);
                }

            }
            catch (Exception ex)
            {
                this.error = ex.Message;
                AjouteDebugSQL("getressourcesMessSQL: error=" + error);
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


            return result;
        }
        /// <summary>
        /// Loads ressourcesMess rows on the caller's connection. Mode 0 returns the whole table and
        /// ignores id. Any other mode returns the rows whose compteur equals id; for example, mode
        /// 1 with id 12 returns the row or rows with compteur 12. If an exception interrupts the
        /// read loop, the rows read before it stay in the returned list.
        /// </summary>
        public List<ressourceMess> getressourcesMessSQL(SqlConnection myConnection, int id, int mode)
        {
            List<ressourceMess> result = new List<ressourceMess>();
            try
             {
                string mySQLCommand;
                if (mode == 0)
                {
                    mySQLCommand = "SELECT * FROM ressourcesMess;";
                }
                else
                {
                    mySQLCommand = "SELECT * FROM ressourcesMess WHERE (" +
                      "(ressourcesMess.compteur)=@id);";
                }

                System.Data.SqlClient.SqlCommand myCommand = new System.Data.SqlClient.SqlCommand(mySQLCommand);

                myCommand.Connection = myConnection;
                // Only the filtered query has an @id placeholder, so the parameter is bound only
                // when mode is not 0.
                if (mode != 0)
                    myCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;

                SqlDataReader myReader = myCommand.ExecuteReader();
                while (myReader.Read())
                {
                    // Columns are read by position. The first goes into id, then idRoom, idBat,
                    // idBElt, categorie, Type, Name and Param1 to Param5, and the thirteenth is
                    // read as a DateTime into dt. A reordered table would misplace values or make
                    // the typed Get calls throw.
                    ressourceMess user = new ressourceMess();

                    // id, idRoom,idBat,idBElt,categorie,Type,name,Param1,Parma2,Param3,Parma4,Param5,dt    
                    if (!myReader.IsDBNull(0)) user.id = myReader.GetInt32(0);
                    if (!myReader.IsDBNull(1)) user.idRoom= myReader.GetInt32(1);
                    if (!myReader.IsDBNull(2)) user.idBat = myReader.GetInt32(2);
                    if (!myReader.IsDBNull(3)) user.idBElt = myReader.GetInt32(3);
                    if (!myReader.IsDBNull(4)) user.categorie = myReader.GetInt32(4);
                    if (!myReader.IsDBNull(5)) user.Type = myReader.GetInt32(5);
                    if (!myReader.IsDBNull(6)) user.Name = myReader.GetString(6);
                    if (!myReader.IsDBNull(7)) user.Param1 = myReader.GetString(7);
                    if (!myReader.IsDBNull(8)) user.Param2 = myReader.GetString(8);
                    if (!myReader.IsDBNull(9)) user.Param3 = myReader.GetString(9);
                    if (!myReader.IsDBNull(10)) user.Param4 = myReader.GetString(10);
                    if (!myReader.IsDBNull(11)) user.Param5 = myReader.GetString(11);
                    if (!myReader.IsDBNull(12)) user.dt = myReader.GetDateTime(12);
                    result.Add(user);
                }

                myReader.Close();
                myReader.Dispose();
                myCommand.Dispose();
            }
            catch (Exception ex)
            {
                this.error = ex.Message;
                AjouteDebugSQL("getressourcesMessSQL: error=" + error);
            }
            finally
            {
            }


            return result;
        }
       /// <summary>
       /// Inserts a ressourcesMess row on its own write connection. The new key returned by the
       /// overload is thrown away here, so a caller that needs it must use the connection overload.
       /// An empty Name stops the insert after the connection has opened, and finally still closes
       /// it.
       /// </summary>
       public void ressourceMessInsertSQL(ressourceMess user)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null) //connection exists
                {
                    myConnection.Open();
                    if (user.Name == "") return;

                    // The overload has no catch of its own, so its SQL errors land in the catch of
                    // this wrapper.
                    ressourceMessInsertSQL(myConnection, user);
                }
            }
            catch (Exception ex)
            {
                this.error = ex.Message;
                AjouteDebugSQL("ressourceMessInsertSQL: error:" + error);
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
             return;
        }
        /// <summary>
        /// Inserts one ressourcesMess row on the caller's open connection and returns its identity
        /// value. This overload has no try/catch and no empty-Name check, so errors reach the
        /// caller and empty names are stored. dt always gets the current local time, not user.dt.
        /// </summary>
        public int ressourceMessInsertSQL(SqlConnection myConnection, ressourceMess user)
        {


            string mySQLCommand = "INSERT INTO ressourcesMess([idRoom],[idBat],[idBElt]," +
                "[categorie],[Type],[dt],[Name],[Param1],[Param2],[Param3],[Param4],[Param5])" +
            "VALUES (@idRoom,@idBat,@idBElt,@categorie,@Type,@dt,@Name,@Param1,@Param2,@Param3,@Param4,@Param5);";
            System.Data.SqlClient.SqlCommand myCommand = new System.Data.SqlClient.SqlCommand(mySQLCommand);

            myCommand.Parameters.Add("@idRoom", System.Data.SqlDbType.Int).Value = user.idRoom;
            myCommand.Parameters.Add("@idBat", System.Data.SqlDbType.Int).Value = user.idBat;
            myCommand.Parameters.Add("@idBElt", System.Data.SqlDbType.Int).Value = user.idBElt;
            myCommand.Parameters.Add("@categorie", System.Data.SqlDbType.Int).Value = user.categorie;
            myCommand.Parameters.Add("@Type", System.Data.SqlDbType.Int).Value = user.Type;
            myCommand.Parameters.Add("@dt", System.Data.SqlDbType.DateTime).Value = System.DateTime.Now;
            myCommand.Parameters.Add("@Name", System.Data.SqlDbType.NVarChar,255).Value = user.Name ?? "";
            myCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar,-1).Value = user.Param1 ?? "";
            myCommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar,-1).Value = user.Param2 ?? "";
            myCommand.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar,-1).Value = user.Param3 ?? "";
            myCommand.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar,-1).Value = user.Param4 ?? "";
            myCommand.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar,-1).Value = user.Param5 ?? "";

            myCommand.Connection = myConnection;

            myCommand.ExecuteNonQuery();

            // The lookup runs in the same session as the INSERT just executed, so it yields that
            // row's generated key.
            mySQLCommand = "Select @@Identity";
            myCommand.CommandText = mySQLCommand;
            // The numeric identity value becomes an int. A null or out-of-range value throws to
            // the caller.
            int n = Convert.ToInt32(myCommand.ExecuteScalar());
            myCommand.Dispose();

            return n;
        }
        /// <summary>
        /// Wrapper around the connection overload. Because that overload catches its own errors,
        /// this catch only handles failures from creating or opening the connection.
        /// </summary>
        public void ressourcesMessDeleteSQL(int id)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null) //connection exists
                {
                    myConnection.Open();

                    ressourcesMessDeleteSQL(myConnection, id);
                }
            }
            catch (Exception ex)
            {
                this.error = ex.Message;
                AjouteDebugSQL("ressourcesMessDeleteSQL: error:" + error);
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
            return;
        }
        /// <summary>
        /// Deletes the ressourcesMess row whose compteur equals id, on the caller's open
        /// connection. A missing row deletes nothing without error, and SQL errors are recorded in
        /// error instead of thrown.
        /// </summary>
        public void ressourcesMessDeleteSQL(SqlConnection myConnection, int id)
        {
            try
            {

                string mySQLCommand = "DELETE FROM ressourcesMess WHERE (((ressourcesMess.compteur)=@id));";
                System.Data.SqlClient.SqlCommand myCommand = new System.Data.SqlClient.SqlCommand(mySQLCommand);
                myCommand.Connection = myConnection;
                myCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                myCommand.ExecuteNonQuery();

                myCommand.Dispose();
            }
            catch (Exception ex)
            {
                this.error = ex.Message;
                AjouteDebugSQL("ressourcesMessDeleteSQL: duration of SQL: " + ex.Message);
            }
            finally
            {
            }
        }
        /// <summary>
        /// Deletes every ressourcesMess row whose idRoom equals id; for example, id 5 removes all
        /// rows with idRoom 5, whatever their compteur. It runs on the caller's open connection,
        /// and errors are recorded rather than thrown.
        /// </summary>
        public void ressourcesMessDeleteAllSQL(SqlConnection myConnection, int id, int type)
        {
            try
            {
                string mySQLCommand = "DELETE FROM ressourcesMess WHERE ((ressourcesMess.idRoom)=@id);";
                System.Data.SqlClient.SqlCommand myCommand = new System.Data.SqlClient.SqlCommand(mySQLCommand);
                myCommand.Connection = myConnection;
                myCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                myCommand.ExecuteNonQuery();


                myCommand.Dispose();
            }
            catch (Exception ex)
            {
                this.error = ex.Message;
                AjouteDebugSQL("ressourcesMessDeleteAllSQL error:" + ex.Message);
            }
        }
        //end ressourceMess management

        public List<databaseValidation> getDatabaseValidationSQL(int id, int id1, int mode)
        {
            // Opens a read connection and passes it to the overload. If Open fails, this empty
            // list is what the caller gets.
            List<databaseValidation> result = new List<databaseValidation>();
            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null) //connection exists
                {
                    myConnection.Open();

                    result = getDatabaseValidationSQL(myConnection, id, id1, mode);
                }

            }
            catch (Exception ex)
            {
                this.error = ex.Message;
                AjouteDebugSQL("getDatabaseValidationSQL: error=" + error);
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


            return result;
        }

        /// <summary>
        /// Mode selects the filter. Mode 1 returns the row with compteur equal to id. Mode 2
        /// returns rows matching both databaseId = id and recordId = id1; for example, id 4 and id1
        /// 90 select the rows for record 90 of database 4. Any other mode returns the whole table.
        /// Rows read before an exception stay in the returned list.
        /// </summary>
        public List<databaseValidation> getDatabaseValidationSQL(SqlConnection myConnection, int id, int id1, int mode)
        {
            List<databaseValidation> result = new List<databaseValidation>();

            try
            {
                string mySQLCommand;
                switch (mode)
                {
                    case 1:
                        mySQLCommand = "SELECT * FROM databaseValidation WHERE (" +
                               "(databaseValidation.compteur)=@id);";
                        break;
                    case 2:
                        mySQLCommand = "SELECT * FROM databaseValidation WHERE (" +
                               "(databaseValidation.databaseId)=@id AND " +
                               "(databaseValidation.recordId)=@id1);";
                        break;
                    default:
                        mySQLCommand = "SELECT * FROM databaseValidation;";
                        break;
                }
               SqlCommand myCommand = new SqlCommand(mySQLCommand);
                myCommand.Connection = myConnection;
                // Parameters are bound only for the placeholders the chosen query uses. id1 is
                // ignored unless mode is 2, and both ids are ignored in the unfiltered case.
                if (mode == 1)
                {
                    myCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                }
                else if (mode == 2)
                {
                    myCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                    myCommand.Parameters.Add("@id1", System.Data.SqlDbType.Int).Value = id1;
                 }

                SqlDataReader myReader = myCommand.ExecuteReader();

                while (myReader.Read())
                {
                    // Fields are filled by column position: id, databaseId, databaseLevelId, type,
                    // databaseName, dt, Param1, Param2, then recordId as the ninth column. NULL
                    // columns leave the object's starting values.
                    databaseValidation user = new databaseValidation();
               

                 //   id, databaseId, databaseLevelId, type, databaseName,dt,Param1,Param2,recordId
                    if (!myReader.IsDBNull(0)) user.id = myReader.GetInt32(0);
                    if (!myReader.IsDBNull(1)) user.databaseId = myReader.GetInt32(1);
                    if (!myReader.IsDBNull(2)) user.databaseLevelId= myReader.GetInt32(2);
                    if (!myReader.IsDBNull(3)) user.type = myReader.GetInt32(3);
                    if (!myReader.IsDBNull(4)) user.databaseName = myReader.GetString(4);
                    if (!myReader.IsDBNull(5)) user.dt = myReader.GetDateTime(5);
                    if (!myReader.IsDBNull(6)) user.Param1 = myReader.GetString(6);
                    if (!myReader.IsDBNull(7)) user.Param2 = myReader.GetString(7);
                    if (!myReader.IsDBNull(8)) user.recordId = myReader.GetInt32(8);
                    result.Add(user);
                }

                myReader.Close();
                myReader.Dispose();
                myCommand.Dispose();
            }
            catch (Exception ex)
            {
                this.error = ex.Message;
                AjouteDebugSQL("getDatabaseValidationSQL: error=" + error);
            }
            finally
            {
            }


            return result;
        }
        /// <summary>
        /// Inserts on its own write connection and throws away the key the overload returns. Errors
        /// from the overload reach this catch because the overload does not catch them.
        /// </summary>
        public void databaseValidationInsertSQL(databaseValidation user)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null) //connection exists
                {
                    myConnection.Open();

                    databaseValidationInsertSQL(myConnection, user);
                }
            }
            catch (Exception ex)
            {
                this.error = ex.Message;
                AjouteDebugSQL("databaseValidationInsertSQL: error:" + error);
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
            return ;
        }
        /// <summary>
        /// Inserts one databaseValidation row on the caller's open connection and returns the new
        /// identity value. There is no catch, so errors reach the caller. dt is stamped with the
        /// current local time instead of user.dt.
        /// </summary>
        public int databaseValidationInsertSQL(SqlConnection myConnection, databaseValidation user)
        {


            string mySQLCommand = "INSERT INTO databaseValidation([databaseId],[databaseLevelId],[type]," +
                "[databaseName],[dt],[Param1],[Param2],[recordId])" +
            "VALUES (@databaseId,@databaseLevelId,@type,@Name,@dt,@Param1,@Param2,@recordId);";
            System.Data.SqlClient.SqlCommand myCommand = new System.Data.SqlClient.SqlCommand(mySQLCommand);

            myCommand.Parameters.Add("@databaseId", System.Data.SqlDbType.Int).Value = user.databaseId;
            myCommand.Parameters.Add("@databaseLevelId", System.Data.SqlDbType.Int).Value = user.databaseLevelId;
            myCommand.Parameters.Add("@type", System.Data.SqlDbType.Int).Value = user.type;
            // databaseName is bound through the @Name placeholder and sent as nvarchar(max), so
            // its length is not limited on the client side.
            myCommand.Parameters.Add("@Name", System.Data.SqlDbType.NVarChar, -1).Value = user.databaseName ?? "";
            myCommand.Parameters.Add("@dt", System.Data.SqlDbType.DateTime).Value = System.DateTime.Now;
            myCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, -1).Value = user.Param1 ?? "";
            myCommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, -1).Value = user.Param2 ?? "";
            myCommand.Parameters.Add("@recordId", System.Data.SqlDbType.Int).Value = user.recordId;

            myCommand.Connection = myConnection;

            myCommand.ExecuteNonQuery();

            mySQLCommand = "Select @@Identity";
            myCommand.CommandText = mySQLCommand;
            int n = Convert.ToInt32(myCommand.ExecuteScalar());
            myCommand.Dispose();
            return n;
        }
        /// <summary>
        /// Runs the update on its own write connection. Errors from the overload, which has no
        /// catch, are recorded here.
        /// </summary>
        public void databaseValidationUpdateSQL(databaseValidation user)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null) //connection exists
                {
                    myConnection.Open();

                    databaseValidationUpdateSQL(myConnection, user);
                }
            }
            catch (Exception ex)
            {
                this.error = ex.Message;
                AjouteDebugSQL("databaseValidationUpdateSQL: error:" + error);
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
            return;
        }
        /// <summary>
        /// Changes only type, dt and Param1 of the row whose compteur equals user.id. databaseId,
        /// databaseLevelId, databaseName, Param2 and recordId keep their stored values. If no row
        /// matches, nothing changes and no error is raised. Exceptions reach the caller.
        /// </summary>
        public void databaseValidationUpdateSQL(SqlConnection myConnection, databaseValidation user)
        {


            string mySQLCommand = "UPDATE databaseValidation SET " +
                "databaseValidation.[type]=@type,databaseValidation.[dt]=@dt,databaseValidation.[Param1]=@Param1 " +
                "WHERE (" +
                "(databaseValidation.compteur)=@compteur);";
            System.Data.SqlClient.SqlCommand myCommand = new System.Data.SqlClient.SqlCommand(mySQLCommand);

            myCommand.Parameters.Add("@type", System.Data.SqlDbType.Int).Value = user.type;
            myCommand.Parameters.Add("@dt", System.Data.SqlDbType.DateTime).Value = System.DateTime.Now;
            myCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, -1).Value = user.Param1 ?? "";
            // user.id is matched against compteur, so the object must carry the key of an existing
            // row, such as the value returned by databaseValidationInsertSQL.
            myCommand.Parameters.Add("@compteur", System.Data.SqlDbType.Int).Value = user.id;

            myCommand.Connection = myConnection;

            myCommand.ExecuteNonQuery();

            myCommand.Dispose();
        }
        /// <summary>
        /// Wrapper that opens a write connection for the delete overload. Because that overload
        /// catches its own SQL errors, this catch sees only connection failures.
        /// </summary>
        public void databaseValidationDeleteSQL(int id, int id1, int mode)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null) //connection exists
                {
                    myConnection.Open();

                    databaseValidationDeleteSQL(myConnection, id, id1, mode);
                }
            }
            catch (Exception ex)
            {
                this.error = ex.Message;
                AjouteDebugSQL("databaseValidationDeleteSQL: error:" + error);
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
            return;
        }
        /// <summary>
        /// Deletes by mode, and the numbering here differs from getDatabaseValidationSQL. Mode 1
        /// removes rows matching databaseId = id and recordId = id1, which is the filter that mode
        /// 2 uses for reading. Mode 2 removes every row with databaseLevelId = id; for example, id
        /// 3 clears all rows at level 3. Any other mode removes the row whose compteur equals id.
        /// </summary>
        public void databaseValidationDeleteSQL(SqlConnection myConnection, int id, int id1, int mode)
        {
            try
            {
                string mySQLCommand;
                switch (mode)
                {
                    case 1:
                        mySQLCommand = "DELETE FROM databaseValidation WHERE (" +
                              "(databaseValidation.databaseId)=@id AND " +
                              "(databaseValidation.recordId)=@id1);";
                        break;
                    case 2:
                        mySQLCommand = "DELETE FROM databaseValidation WHERE " +
                               "(databaseValidation.databaseLevelId)=@id;";
                        break;
                    default:
                        mySQLCommand = "DELETE FROM databaseValidation WHERE (" +
                          "((databaseValidation.compteur)=@id));";
                        break;
                }
                SqlCommand myCommand = new SqlCommand(mySQLCommand);
                myCommand.Connection = myConnection;
                // Only mode 1 uses @id1. Every other mode, including the default, binds just @id.
                if (mode == 1)
                {
                    myCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                    myCommand.Parameters.Add("@id1", System.Data.SqlDbType.Int).Value = id1;
                }
                else
                {
                    myCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                }

                myCommand.ExecuteNonQuery();

                myCommand.Dispose();
            }
            catch (Exception ex)
            {
                this.error = ex.Message;
                AjouteDebugSQL("databaseValidationDeleteSQL: duration of SQL: " + ex.Message);
            }
            finally
            {
            }
        }

        /// <summary>
        /// Opens a read connection and passes it to the overload. If Open fails, this list is
        /// returned empty.
        /// </summary>
        public List<ressource> getressourcesSQL(int ownerId, int ownerType, int mode)
        {
            List<ressource> result = new List<ressource>();
            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null) //connection exists
                {
                    myConnection.Open();

                    result = getressourcesSQL(myConnection, ownerId, ownerType, mode);
                }

            }
            catch (Exception ex)
            {
                this.error = ex.Message;
                AjouteDebugSQL("getressourcesSQL: error=" + error);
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


            return result;
        }
        /// <summary>
        /// In mode 0, returns the ressourcesTVT rows whose ownerId and ownerType both match. In any
        /// other mode, the ownerId argument is reused as the compteur key and ownerType is ignored;
        /// for example, mode 1 with ownerId 40 returns the row with compteur 40. Rows read before
        /// an exception stay in the returned list.
        /// </summary>
        public List<ressource> getressourcesSQL(SqlConnection myConnection, int ownerId, int ownerType, int mode)
        {
            List<ressource> result = new List<ressource>();
            try
            {
                string mySQLCommand;
                if (mode == 0)
                {
                    mySQLCommand = "SELECT * FROM ressourcesTVT WHERE (" +
                        "ressourcesTVT.ownerId=@ownerId) AND (" +
                      "ressourcesTVT.ownerType=@ownerType);";
                }
                else
                {
                    mySQLCommand = "SELECT * FROM ressourcesTVT WHERE (" +
                      "(ressourcesTVT.compteur)=@ownerId);";
                }
                System.Data.SqlClient.SqlCommand myCommand = new System.Data.SqlClient.SqlCommand(mySQLCommand);
                myCommand.Connection = myConnection;
                // The parameters bound match the placeholders of the query chosen above. In the
                // compteur case only @ownerId exists, holding the key value.
                if (mode == 0)
                {
                    myCommand.Parameters.Add("@ownerId", System.Data.SqlDbType.Int).Value = ownerId;
                    myCommand.Parameters.Add("@ownerType", System.Data.SqlDbType.Int).Value = ownerType;
                }
                else
                    myCommand.Parameters.Add("@ownerId", System.Data.SqlDbType.Int).Value = ownerId;

                SqlDataReader myReader = myCommand.ExecuteReader();

                while (myReader.Read())
                {
                    // Columns are read by position: id, ownerId, ownerType, Type, Name and Param1
                    // to Param5 from the first ten, with Flags taken from the eleventh column. Any
                    // change to the table's column order must be reflected in these indexes.
                    ressource user = new ressource();

                    //  ownerId, ownerType, Flags, Type,Name,Param1, Param2, Param3, Param4,Param5
                    if (!myReader.IsDBNull(0)) user.id = myReader.GetInt32(0);
                    if (!myReader.IsDBNull(1)) user.ownerId = myReader.GetInt32(1);
                    if (!myReader.IsDBNull(2)) user.ownerType = myReader.GetInt32(2);
                    if (!myReader.IsDBNull(3)) user.Type = myReader.GetInt32(3);
                    if (!myReader.IsDBNull(4)) user.Name = myReader.GetString(4);
                    if (!myReader.IsDBNull(5)) user.Param1 = myReader.GetString(5);
                    if (!myReader.IsDBNull(6)) user.Param2 = myReader.GetString(6);
                    if (!myReader.IsDBNull(7)) user.Param3 = myReader.GetString(7);
                    if (!myReader.IsDBNull(8)) user.Param4 = myReader.GetString(8);
                    if (!myReader.IsDBNull(9)) user.Param5 = myReader.GetString(9);
                    if (!myReader.IsDBNull(10)) user.Flags = myReader.GetInt32(10);
                    result.Add(user);
                }

                myReader.Close();
                myReader.Dispose();
                myCommand.Dispose();
            }
            catch (Exception ex)
            {
                this.error = ex.Message;
                AjouteDebugSQL("getressourcesSQL: error=" + error);
            }
            finally
            {
            }


            return result;
        }
        /// <summary>
        /// Opens a write connection and passes it to the connection overload of
        /// ressourcesUpdateSQL. Failures are logged with the text FloorUpdateSQL, which is what to
        /// search for in the debug log.
        /// </summary>
        public void ressourcesUpdateSQL(ressource user)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null) //connection exists
                {
                    myConnection.Open();

                    ressourcesUpdateSQL(myConnection, user);
                }
            }
            catch (Exception ex)
            {
                this.error = ex.Message;
                AjouteDebugSQL("FloorUpdateSQL: error:" + error);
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
            return;
        }
        /// <summary>
        /// Inserts on its own write connection and throws away the returned key. An empty Name
        /// returns after Open, and the finally block still closes the connection. A null Name is
        /// stored as an empty string.
        /// </summary>
        public void ressourcesInsertSQL(ressource user)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null) //connection exists
                {
                    myConnection.Open();
                    if (user.Name == "") return;
                    ressourcesInsertSQL(myConnection, user);
                }
            }
            catch (Exception ex)
            {
                this.error = ex.Message;
                AjouteDebugSQL("ressourcesInsertSQL: error:" + error);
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
            return;
        }
        /// <summary>
        /// Inserts one ressourcesTVT row on the caller's open connection and returns its identity
        /// value. Flags and Type are stored exactly as given, and this table gets no timestamp.
        /// Exceptions reach the caller because there is no catch.
        /// </summary>
        public int ressourcesInsertSQL(SqlConnection myConnection, ressource user)
        {


            // The ten columns listed here line up with the ten Parameters.Add calls below. Adding
            // a column needs both a placeholder and a parameter.
            string mySQLCommand = "INSERT INTO ressourcesTVT([ownerId],[ownerType],[Flags]," +
                "[Type],[Name],[Param1],[Param2],[Param3],[Param4],[Param5])" +
            "VALUES (@ownerId,@ownerType,@Flags,@Type,@Name,@Param1,@Param2,@Param3,@Param4,@Param5);";

            System.Data.SqlClient.SqlCommand myCommand = new System.Data.SqlClient.SqlCommand(mySQLCommand);

            myCommand.Parameters.Add("@ownerId", System.Data.SqlDbType.Int).Value = user.ownerId;
            myCommand.Parameters.Add("@ownerType", System.Data.SqlDbType.Int).Value = user.ownerType;
            myCommand.Parameters.Add("@Flags", System.Data.SqlDbType.Int).Value = user.Flags;
            myCommand.Parameters.Add("@Type", System.Data.SqlDbType.Int).Value = user.Type;
            myCommand.Parameters.Add("@Name", System.Data.SqlDbType.NVarChar, 255).Value = user.Name ?? "";
            myCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, -1).Value = user.Param1 ?? "";
            myCommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, -1).Value = user.Param2 ?? "";
            myCommand.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, -1).Value = user.Param3 ?? "";
            myCommand.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, -1).Value = user.Param4 ?? "";
            myCommand.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, -1).Value = user.Param5 ?? "";

            myCommand.Connection = myConnection;

            myCommand.ExecuteNonQuery();

            mySQLCommand = "Select @@Identity";
            myCommand.CommandText = mySQLCommand;
            // Reads the key generated by the INSERT in this session. A null or out-of-range result
            // throws to the caller.
            int n = Convert.ToInt32(myCommand.ExecuteScalar());//1.4.2014
            myCommand.Dispose();

            return n;
        }
    }
}
