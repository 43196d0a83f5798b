/*
 * Data-access helpers on SQL Server that save, load and delete schedule elements (rows of
 * ScheduleElements) and their items (rows of ScheduleElementItems), apply a batch of pending
 * changes, and run a multi-query search. Public wrappers each open their own SqlConnection, call a
 * ref-connection overload that does the SQL work, and close the connection in finally. Exceptions
 * are caught there and their message is stored in the shared error field, so callers must check
 * error rather than expect a throw. The ref-connection overloads throw freely, so the whole chain
 * of calls made on one connection stops at the first failure. Item rows are decoded by
 * readSEItemSQL, which several loaders share. Writes made with idUser set are also recorded
 * through logsInsertSQL.
 */
using System;
using System.ServiceProcess;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlServerCe;
using Microsoft.Win32;
using System.Net.Mail;
using System.Text;
using Chilkat;
using System.Data.SqlClient;
using System.Security.Principal;
using System.Collections.Generic;
using System.DirectoryServices;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Saves one element and then calls updateScheduleLastModifiedSQL with scheduleID and dt,
        /// both on one connection. If the element write throws, the last-modified call is skipped
        /// and only error is set.
        /// </summary>
        public void updateSElementSQL(ref SElement se, int scheduleID, int idUser, DateTime dt)
        {
            System.Data.SqlClient.SqlConnection myConnection = null;
            try
            {
                // This wrapper and the element delete and read wrappers build their connection
                // from myConnectionStringRead, while the item wrappers, the batch method and the
                // schedule delete use myConnectionString.
                myConnection = new System.Data.SqlClient.SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    updateSElementOuCreeSQL(ref myConnection, ref se, scheduleID, idUser);
                    updateScheduleLastModifiedSQL(ref myConnection, scheduleID, dt);
                }
            }
            catch (System.Exception ex)
            {
                error = ex.Message;
            }
            finally
            {
                // The State check avoids closing a connection that failed to open or was already
                // closed; Dispose runs in both cases.
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Upsert for an element. A CompteurSE of 0 means the element is new and is inserted under
        /// scheduleID. Any other value is probed first, then updated if the row exists or
        /// re-inserted if it was removed. With idUser 0 nothing is logged.
        /// </summary>
        public void updateSElementOuCreeSQL(ref System.Data.SqlClient.SqlConnection myConnection, ref SElement se, int scheduleID, int idUser)
        {
            string myQuery;
            if (se.CompteurSE == 0)
            {
                // ScheduleID is only set on this branch; when a known but deleted element is
                // re-inserted below, it keeps whatever ScheduleID it already had.
                se.ScheduleID = scheduleID;
                creeSElementSQL(ref myConnection, ref se);
            }
            else
            {
                myQuery = "SELECT ScheduleElements.* FROM ScheduleElements WHERE (((ScheduleElements.CompteurSE)=@CompteurSE));";
                System.Data.SqlClient.SqlCommand myCommand = new System.Data.SqlClient.SqlCommand(myQuery);
                myCommand.Connection = myConnection;
                myCommand.Parameters.Add("@CompteurSE", System.Data.SqlDbType.Int).Value = se.CompteurSE;
                System.Data.SqlClient.SqlDataReader myReader = myCommand.ExecuteReader();
                // The reader and command are closed before the update or insert runs, because a
                // SqlConnection cannot run a second command while a reader is still open on it.
                if (myReader.Read())
                {
                    myReader.Close();
                    myReader.Dispose();
                    myCommand.Dispose();
                    updateSElementSQL(ref myConnection, ref se);
                }
                else
                {
                    myReader.Close();
                    myReader.Dispose();
                    myCommand.Dispose();
                    creeSElementSQL(ref myConnection, ref se);
                }
            }
            // The log records CompteurSE as it stands after the write, so for a new element it
            // takes the value the insert left in se.
            if (idUser != 0)
            {
                logs leLog = new logs();
                leLog.dt = DateTime.Now;
                leLog.idElt = se.CompteurSE;
                leLog.idUser = idUser;
                leLog.type = 2;// _logSElement
                this.logsInsertSQL(myConnection, leLog);
            }
        }
        /// <summary>
        /// Opens a connection and deletes one element and its items through the overload below.
        /// Failures only set error.
        /// </summary>
        public void detruitSElementSQL(int compteurSE,int idUser)
        {
            System.Data.SqlClient.SqlConnection myConnection = null;
            try
            {
                myConnection = new System.Data.SqlClient.SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    detruitSElementSQL(ref myConnection, compteurSE,idUser);
                }
            }
            catch (System.Exception ex)
            {
                error = ex.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Deletes the element row, then every item whose SEID equals the same counter, then logs
        /// the deletion. There is no transaction and no check that a row existed, so deleting an
        /// unknown counter still writes a log entry.
        /// </summary>
        public void detruitSElementSQL(ref System.Data.SqlClient.SqlConnection myConnection, int compteurSE, int idUser)
        {
            string myQuery;
            AjouteDebugSQL("doit detruire SElement Compteur1:" + compteurSE.ToString());
            myQuery = "DELETE FROM ScheduleElements WHERE ((CompteurSE)=@compteurSE);";
            SqlCommand myCommand = new SqlCommand(myQuery);
            myCommand.Connection = myConnection;
            myCommand.Parameters.Add("@compteurSE", SqlDbType.Int).Value = compteurSE;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();
            // Items are matched by their parent's counter (SEID), not by their own CompteurSEI. If
            // this second delete fails, the element row is already gone and its items remain.
            myQuery = "DELETE FROM ScheduleElementItems WHERE ((SEID)=@compteurSE);";
            myCommand = new SqlCommand(myQuery);
            myCommand.Connection = myConnection;
            myCommand.Parameters.Add("@compteurSE", SqlDbType.Int).Value = compteurSE;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();
            // Unlike the upsert, this log is written even when idUser is 0.
            logs leLog = new logs();
            leLog.dt = DateTime.Now;
            leLog.idElt = compteurSE;
            leLog.idUser = idUser;
            leLog.type = 4;// _logSElementDel
            this.logsInsertSQL(myConnection, leLog);

        }

        /// <summary>
        /// Maps the current row by column position, not by name. The order is 0 CompteurSEI, 1
        /// SEID, 2 MediaItemID, 3 typeSEI, 4 order, 5 condSEI, 6 duration, 7 paramSEI, 8 FlagsWA,
        /// so the ScheduleElementItems columns returned by SELECT * must keep this order.
        /// </summary>
        public SEItem readSEItemSQL(SqlDataReader myReader)
        {   // suppose que myReader.read() deja passé
            SEItem sei = new SEItem();
            // Each NULL column is skipped, so that field keeps the default value of a new SEItem.
            if (!myReader.IsDBNull(0))
            {
                sei.CompteurSEI = myReader.GetInt32(0);
            }
            if (!myReader.IsDBNull(1))
            {
                sei.SEID = myReader.GetInt32(1);
            }
            if (!myReader.IsDBNull(2))
            {
                sei.MediaItemID = myReader.GetInt32(2);
            }
            if (!myReader.IsDBNull(3))
            {
                sei.typeSEI = myReader.GetInt32(3);
            }
            if (!myReader.IsDBNull(4))
            {
                sei.order = myReader.GetInt32(4);
            }
            if (!myReader.IsDBNull(5))
            {
                sei._condSEI = myReader.GetString(5);
            }
            if (!myReader.IsDBNull(6))
            {
                sei._duration = myReader.GetInt32(6);
            }
            if (!myReader.IsDBNull(7))
            {
                sei._paramSEI = myReader.GetString(7);
            }
            if (!myReader.IsDBNull(8))
            {
                sei._FlagsWA = myReader.GetInt32(8);
            }
            return sei;
        }
        /// <summary>
        /// Appends the element's items to se._seil in order1 order. The list must already exist,
        /// and it is not cleared first, so calling this twice doubles the items.
        /// </summary>
        public void readAllSEItemOfSElementSQL(ref System.Data.SqlClient.SqlConnection myConnection, SElement se)
        {
            string myQuery;
            int compteur = se.CompteurSE;
            // order1 is the column that readSEItemSQL reads into sei.order, at position 4.
            myQuery = "SELECT * FROM ScheduleElementItems WHERE SEID=@SEID ORDER BY order1;";
            System.Data.SqlClient.SqlCommand myCommand = new System.Data.SqlClient.SqlCommand(myQuery);
            myCommand.Connection = myConnection;
            myCommand.Parameters.Add("@SEID", System.Data.SqlDbType.Int).Value = compteur;
            System.Data.SqlClient.SqlDataReader myReader = myCommand.ExecuteReader();
            while (myReader.Read())
            {
                SEItem sc = readSEItemSQL(myReader);
                se._seil.Add(sc);
            }
            myReader.Close();
            myReader.Dispose();
            myCommand.Dispose();
        }
        /// <summary>
        /// Loads one element row by its counter, without its items. It returns null when no row
        /// matches or on any error; the error path also writes a debug line.
        /// </summary>
        public SElement getScheduleElementSQL(int ID)
        {
            SElement se = null;
            System.Data.SqlClient.SqlConnection myConnection = null;
            try
            {
                myConnection = new System.Data.SqlClient.SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string myQuery="SELECT * FROM ScheduleElements WHERE CompteurSE=@ID;";
                    System.Data.SqlClient.SqlCommand myCommand = new System.Data.SqlClient.SqlCommand(myQuery);
                    myCommand.Connection = myConnection;
                    myCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = ID;
                    System.Data.SqlClient.SqlDataReader myReader = myCommand.ExecuteReader();
                    // CompteurSE is used as a unique key, so at most one row is expected; if
                    // several came back, the last one read would win.
                    while (myReader.Read())
                    {
                        se = readSElementSQL(myReader);
                    }
                    myReader.Close();
                    myReader.Dispose();
                    myCommand.Dispose();
                }
            }
            catch (System.Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("getScheduleElementSQL error=" + ex.Message);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            return se;

        }

        /// <summary>
        /// Loads an element together with its items on one connection. The result is null only when
        /// neither the element row nor any item exists.
        /// </summary>
        public SElement getSElementSQL(int ID)
        {
            SElement se = null;
            System.Data.SqlClient.SqlConnection myConnection = null;
            try
            {
                myConnection = new System.Data.SqlClient.SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string myQuery;
                    myQuery= "SELECT * FROM ScheduleElements WHERE CompteurSE=@ID;";
                    System.Data.SqlClient.SqlCommand myCommand = new System.Data.SqlClient.SqlCommand(myQuery);
                    myCommand.Connection = myConnection;
                    myCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = ID;
                    System.Data.SqlClient.SqlDataReader myReader = myCommand.ExecuteReader();
                    while (myReader.Read())
                    {
                        se = readSElementSQL(myReader);
                    }
                    myReader.Close();
                    myReader.Dispose();
                    myCommand.Dispose();
                    // This second query uses the same ID as a parent key (SEID), so it returns the
                    // items of the element loaded above.
                    myQuery = "SELECT * FROM ScheduleElementItems WHERE SEID=@SEID ORDER BY order1;";
                    myCommand = new System.Data.SqlClient.SqlCommand(myQuery);
                    myCommand.Connection = myConnection;
                    myCommand.Parameters.Add("@SEID", System.Data.SqlDbType.Int).Value = ID;
                    myReader = myCommand.ExecuteReader();
                    while (myReader.Read())
                    {
                        // Items whose element row is missing still come back, wrapped in a new
                        // SElement that carries only the items and a CompteurSE.
                        if (se == null)
                        {
                            se = new SElement();
                        }
                        SEItem sc = readSEItemSQL(myReader);
                        se._seil.Add(sc);
                        // Every item has SEID equal to ID, so this sets CompteurSE to ID; it
                        // matters only for the element created just above.
                        se.CompteurSE = sc.SEID;
                    }
                    myReader.Close();
                    myReader.Dispose();
                    myCommand.Dispose();
                }
            }
            catch (System.Exception ex)
            {
                // On failure the method still returns whatever se held at that point, which can be
                // an element with only part of its items.
                error = ex.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            return se;
        }

        /// <summary>
        /// Returns the items of element compteur as a new list ordered by order1.
        /// </summary>
        public List<SEItem> readAllSEItemOfSElementSQL(int compteur)
        {   
            // A counter of 0 marks an element that was never saved, so there is nothing to load
            // and null is returned instead of an empty list.
            if (compteur == 0)
            {
                return null;
            }
            // The list exists before the try, so an empty list means no rows were found, and after
            // an error it holds the items read before the failure.
            List<SEItem> lSEI = new List<SEItem>();
            System.Data.SqlClient.SqlConnection myConnection = null;
            try
            {
                myConnection = new System.Data.SqlClient.SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string myQuery;
                    int idSE = compteur;
                    myQuery = "SELECT ScheduleElementItems.* FROM ScheduleElementItems WHERE (((ScheduleElementItems.SEID)=@SEID)) ORDER BY ScheduleElementItems.order1;";
                    System.Data.SqlClient.SqlCommand myCommand = new System.Data.SqlClient.SqlCommand(myQuery);
                    myCommand.Connection = myConnection;
                    myCommand.Parameters.Add("@SEID", System.Data.SqlDbType.Int).Value = idSE;
                    System.Data.SqlClient.SqlDataReader myReader = myCommand.ExecuteReader();
                    while (myReader.Read())
                    {
                        SEItem sc = readSEItemSQL(myReader);
                        lSEI.Add(sc);
                    }
                    myReader.Close();
                    myReader.Dispose();
                    myCommand.Dispose();
                }
            }
            catch (System.Exception ex)
            {
                error = ex.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            return lSEI;
        }

        /// <summary>
        /// Inserts one item on its own connection, and logs it with type 12 when idUser is not 0.
        /// The logged id is the new CompteurSEI set by the insert.
        /// </summary>
        public void creeSEItemSQL(ref SEItem sei,int idUser)
        {
            System.Data.SqlClient.SqlConnection myConnection = null;
            try
            {
                myConnection = new System.Data.SqlClient.SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    this.creeSEItemSQL(ref myConnection, ref sei);
                    if (idUser != 0)
                    {
                        logs leLog = new logs();
                        leLog.dt = DateTime.Now;
                        leLog.idElt = sei.CompteurSEI;
                        leLog.idUser = idUser;
                        leLog.type = 12;
                        this.logsInsertSQL(myConnection, leLog);
                    }
                }
            }
            catch (System.Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("updateLastModifScheduleGroupsSQL error:" + this.error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Updates one item on its own connection, and logs it with type 12 when idUser is not 0. A
        /// failure only sets error and writes a debug line.
        /// </summary>
        public void updateSEItemSQL(ref SEItem sei, int idUser)
        {
            System.Data.SqlClient.SqlConnection myConnection = null;
            try
            {
                myConnection = new System.Data.SqlClient.SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    this.updateSEItemSQL(ref myConnection, ref sei);
                    if (idUser != 0)
                    {
                        logs leLog = new logs();
                        leLog.dt = DateTime.Now;
                        leLog.idElt = sei.CompteurSEI;
                        leLog.idUser = idUser;
                        leLog.type = 12;
                        this.logsInsertSQL(myConnection, leLog);
                    }
                }
            }
            catch (System.Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("updateLastModifScheduleGroupsSQL error:" + this.error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Inserts the item under sei.SEID, which the caller must set, then stores the generated
        /// key back into sei.CompteurSEI.
        /// </summary>
        public void creeSEItemSQL(ref System.Data.SqlClient.SqlConnection myConnection, ref SEItem sei)
        {
            string myQuery;
            myQuery="INSERT INTO ScheduleElementItems([SEID],[MediaItemID],[typeSEI],[order1],[condSEI],[duration],[FlagsWA],[paramSEI]) VALUES (@SEID,@MediaItemID,@typeSEI,@order,@condSEI,@duration,@FlagsWA,@paramSEI);";            
            System.Data.SqlClient.SqlCommand myCommand = new System.Data.SqlClient.SqlCommand(myQuery);
            myCommand.Parameters.Add("@SEID", System.Data.SqlDbType.Int).Value = sei.SEID;
            myCommand.Parameters.Add("@MediaItemID", System.Data.SqlDbType.Int).Value = sei.MediaItemID;
            myCommand.Parameters.Add("@typeSEI", System.Data.SqlDbType.Int).Value = sei.typeSEI;
            myCommand.Parameters.Add("@order", System.Data.SqlDbType.Int).Value = sei.order;
            myCommand.Parameters.Add("@duration", System.Data.SqlDbType.Int).Value = sei._duration;
            myCommand.Parameters.Add("@FlagsWA", System.Data.SqlDbType.Int).Value = sei._FlagsWA;
            // A size of -1 maps to nvarchar(max). Null strings are sent as empty strings, so the
            // item is written with "" rather than NULL.
            myCommand.Parameters.Add("@condSEI", System.Data.SqlDbType.NVarChar,-1).Value = sei._condSEI??"";
            myCommand.Parameters.Add("@paramSEI", System.Data.SqlDbType.NVarChar, -1).Value = sei._paramSEI??"";
            myCommand.Connection = myConnection;

            myCommand.ExecuteNonQuery();
            // The same command object is reused for the identity query, so it runs on the same
            // session as the INSERT. The parameters still attached are not used by this text.
            myQuery = "Select @@Identity";
            myCommand.CommandText = myQuery;
            // @@Identity is the last identity value created in this session, which here is the
            // item just inserted.
            sei.CompteurSEI = Convert.ToInt32(myCommand.ExecuteScalar());
            myCommand.Dispose();
        }

        /// <summary>
        /// Overwrites every editable column of the item whose CompteurSEI matches. SEID is not in
        /// the SET list, so an item cannot be moved to another element through this call. If no row
        /// matches, nothing is changed and no error is raised.
        /// </summary>
        public void updateSEItemSQL(ref System.Data.SqlClient.SqlConnection myConnection,ref SEItem sei)
        {
            string myQuery;
            myQuery="UPDATE ScheduleElementItems SET [MediaItemID]=@MediaItemID,[typeSEI]=@typeSEI,[order1]=@order,[condSEI]=@condSEI,[duration]=@duration,[FlagsWA]=@FlagsWA,[paramSEI]=@paramSEI WHERE (([CompteurSEI])=@CompteurSEI);";
            System.Data.SqlClient.SqlCommand myCommand = new System.Data.SqlClient.SqlCommand(myQuery);
            myCommand.Parameters.Add("@MediaItemID", System.Data.SqlDbType.Int).Value = sei.MediaItemID;
            myCommand.Parameters.Add("@typeSEI", System.Data.SqlDbType.Int).Value = sei.typeSEI;
            myCommand.Parameters.Add("@order", System.Data.SqlDbType.Int).Value = sei.order;
            myCommand.Parameters.Add("@duration", System.Data.SqlDbType.Int).Value = sei._duration;
            myCommand.Parameters.Add("@FlagsWA", System.Data.SqlDbType.Int).Value = sei._FlagsWA;
            myCommand.Parameters.Add("@CompteurSEI", System.Data.SqlDbType.Int).Value = sei.CompteurSEI;
            myCommand.Parameters.Add("@condSEI", System.Data.SqlDbType.NVarChar, -1).Value = sei._condSEI??"";
            myCommand.Parameters.Add("@paramSEI", System.Data.SqlDbType.NVarChar, -1).Value = sei._paramSEI??"";
            myCommand.Connection = myConnection;

            myCommand.ExecuteNonQuery();
            myCommand.Dispose();
        }

        /// <summary>
        /// Upsert for an item, following the same steps as updateSElementOuCreeSQL. A CompteurSEI
        /// of 0 means the item is new and is inserted under SEID. Otherwise it is updated if found
        /// and re-inserted if not.
        /// </summary>
        public void updateSEItemOuCreeSQL(ref System.Data.SqlClient.SqlConnection myConnection, ref SEItem sei, int SEID,int idUser)
        {
            // SEID is assigned only for new items; an existing item keeps its own SEID even when
            // it is re-inserted below.
            if (sei.CompteurSEI == 0)
            {
                sei.SEID = SEID;
                creeSEItemSQL(ref myConnection, ref sei);
            }
            else
            {
                string myQuery;
                myQuery = "SELECT ScheduleElementItems.* FROM ScheduleElementItems WHERE (((ScheduleElementItems.CompteurSEI)=@CompteurSEI));";
                System.Data.SqlClient.SqlCommand myCommand = new System.Data.SqlClient.SqlCommand(myQuery);
                myCommand.Connection = myConnection;
                myCommand.Parameters.Add("@CompteurSEI", System.Data.SqlDbType.Int).Value = sei.CompteurSEI;
                System.Data.SqlClient.SqlDataReader myReader = myCommand.ExecuteReader();
                // The reader is closed before the write for the same reason as in the element
                // upsert: one open reader per connection.
                if (myReader.Read())
                {
                    myReader.Close();
                    myReader.Dispose();
                    myCommand.Dispose();
                    updateSEItemSQL(ref myConnection, ref sei);
                }
                else
                {
                    myReader.Close();
                    myReader.Dispose();
                    myCommand.Dispose();
                    creeSEItemSQL(ref myConnection, ref sei);
                }
            }
            // This debug line is written for every upsert, whatever idUser is.
            AjouteDebugSQL("updateSEItemOuCreeSQL:"+sei.CompteurSEI);
            if (idUser != 0)
            {
                logs leLog = new logs();
                leLog.dt = DateTime.Now;
                leLog.idElt = sei.CompteurSEI;
                leLog.idUser = idUser;
                leLog.type = 3;// _logSEltItem
                // Param1 records the media link, e.g. MediaItemID 42 and typeSEI 1 give
                // "mei=42,typeSEI=1".
                leLog.Param1 = "mei=" + sei.MediaItemID+",typeSEI="+sei.typeSEI;
                this.logsInsertSQL(myConnection, leLog);
            }
        }
        /// <summary>
        /// Deletes one item by its own counter and logs type 5. As with element deletion, the log
        /// is written even when no row matched or idUser is 0.
        /// </summary>
        public void detruitSEItemSQL(ref System.Data.SqlClient.SqlConnection myConnection, int compteurSEI,int idUser)
        {
            string myQuery;
            AjouteDebugSQL("doit detruire SEItem Compteur2:" + compteurSEI.ToString());
            myQuery = "DELETE FROM ScheduleElementItems WHERE ((CompteurSEI)=@compteurSEI);";
            SqlCommand myCommand = new SqlCommand(myQuery);
            myCommand.Connection = myConnection;
            myCommand.Parameters.Add("@compteurSEI", SqlDbType.Int).Value = compteurSEI;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();
            logs leLog = new logs();
            leLog.dt = DateTime.Now;
            leLog.idElt = compteurSEI;
            leLog.idUser = idUser;
            leLog.type = 5;// _logSEltItemDel
            this.logsInsertSQL(myConnection, leLog);
        }
        /// <summary>
        /// Opens a connection and deletes one item through the overload above. Failures only set
        /// error and write a debug line.
        /// </summary>
        public void detruitSEItemSQL(int compteurSEI,int idUser)
        {
            System.Data.SqlClient.SqlConnection myConnection = null;
            try
            {
                myConnection = new System.Data.SqlClient.SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    this.detruitSEItemSQL(ref myConnection, compteurSEI,idUser);
                }
            }
            catch (System.Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("detruitSEItemSQLs: error:" + this.error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
        }        

        /// <summary>
        /// Applies a batch of changes held in vAM on one connection. Saves come first: schedules
        /// with their elements and items, then loose elements, then loose items. Deletions follow:
        /// elements, then items, then schedules. No transaction is opened, so after an exception
        /// the writes already made stay in the database and the remaining steps are skipped.
        /// </summary>
        public void effectueModifsSQL(valiseAModif vAM, int idUser)
        {
            this.AjouteDebugSQL("effectueModifs");
            int i, j, k;
            System.Data.SqlClient.SqlConnection myConnection = null;
            try
            {
                myConnection = new System.Data.SqlClient.SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // Each schedule is saved before its children, so that s.CompteurS and then
                    // se.CompteurSE, read after each call, can be passed to the children as their
                    // parent key.
                    List<Schedule> l = vAM.sl;
                    if ((l != null) && (l.Count > 0))
                    {
                        for (i = 0; i < l.Count; i++)
                        {
                            Schedule s = l[i];
                            if (s != null)
                            {
                                this.updateScheduleOuCreeSQL(ref myConnection, ref s,idUser);
                                if ((s.sel != null) && (s.sel.Count > 0))
                                {
                                    for (j = 0; j < s.sel.Count; j++)
                                    {
                                        SElement se = s.sel[j];
                                        // A null element in s.sel is not checked for here and
                                        // would throw on its CompteurSE, stopping the batch.
                                        this.updateSElementOuCreeSQL(ref myConnection, ref se, s.CompteurS,idUser);
                                        if ((se._seil != null) && (se._seil.Count > 0))
                                        {
                                            for (k = 0; k < se._seil.Count; k++)
                                            {
                                                SEItem sei = se._seil[k];
                                                // Items with lie set are skipped in all three save
                                                // loops, so they are never inserted or updated by
                                                // this method.
                                                if (!sei.lie)
                                                    this.updateSEItemOuCreeSQL(ref myConnection, ref sei, se.CompteurSE,idUser);
                                            }
                                        }
                                    }
                                }

                            }
                        }
                    }
                    // Loose elements are saved under the ScheduleID they already carry. Their own
                    // items are saved after them using the counter the element holds once it is
                    // written.
                    List<SElement> leL = vAM.se;
                    if ((leL != null) && (leL.Count > 0))
                    {
                        for (i = 0; i < leL.Count; i++)
                        {
                            SElement s = leL[i];

                            this.updateSElementOuCreeSQL(ref myConnection, ref s, s.ScheduleID, idUser);
                            if ((s._seil != null) && (s._seil.Count > 0))
                            {
                                for (k = 0; k < s._seil.Count; k++)
                                {
                                    SEItem sei = s._seil[k];
                                    if (!sei.lie)
                                        this.updateSEItemOuCreeSQL(ref myConnection, ref sei, s.CompteurSE, idUser);
                                }
                            }
                            // After each loose element, its schedule's last-modified time is set
                            // to now. The schedules saved in the first loop do not get this call
                            // here.
                            this.updateScheduleLastModifiedSQL(ref myConnection, s.ScheduleID, DateTime.Now);
                            
                        }
                    }
                    // Loose items are saved under their own SEID, so for new items that SEID must
                    // already be set by the caller.
                    List<SEItem> leSei = vAM.sei;
                    if ((leSei != null) && (leSei.Count > 0))
                    {
                        for (i = 0; i < leSei.Count; i++)
                        {
                            SEItem sei = leSei[i];
                            if (!sei.lie)
                                this.updateSEItemOuCreeSQL(ref myConnection, ref sei, sei.SEID, idUser);
                        }
                    }
                    // Deletion runs after all saves, so a counter listed both for saving and for
                    // removal ends up deleted.
                    if ((vAM.SElementAVirer != null) && (vAM.SElementAVirer.Count > 0))
                    {
                        for (i = 0; i < vAM.SElementAVirer.Count; i++)
                        {
                            this.detruitSElementSQL(ref myConnection, vAM.SElementAVirer[i],idUser);
                        }
                    }
                    if ((vAM.SEItemAVirer != null) && (vAM.SEItemAVirer.Count > 0))
                    {
                        for (i = 0; i < vAM.SEItemAVirer.Count; i++)
                        {
                            this.detruitSEItemSQL(ref myConnection, vAM.SEItemAVirer[i],idUser);
                        }
                    }
                    if ((vAM.ScheduleAVirer != null) && (vAM.ScheduleAVirer.Count > 0))
                    {
                        for (i = 0; i < vAM.ScheduleAVirer.Count; i++)
                        {
                            // The fourth argument is passed as 0 here, as in the public
                            // detruitScheduleSQL wrapper.
                            this.detruitScheduleSQL(ref myConnection, vAM.ScheduleAVirer[i],idUser,0);
                        }
                    }

                }
            }
            catch (System.Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("effectueModifsCE: error:" + this.error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            this.AjouteDebugSQL("effectueModifs fin");
        }

        /// <summary>
        /// Opens a connection and deletes one schedule through the ref-connection overload, passing
        /// 0 as the last argument. Failures only set error; the closing debug line is written in
        /// both cases.
        /// </summary>
        public void detruitScheduleSQL(int scheduleID,int idUser)
        {
            System.Data.SqlClient.SqlConnection myConnection = null;
            try
            {
                myConnection = new System.Data.SqlClient.SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    this.detruitScheduleSQL(ref myConnection, scheduleID, idUser,0);
                }
            }
            catch (System.Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("detruitScheduleSQL: error:" + this.error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            this.AjouteDebugSQL("detruitScheduleSQL fin");
        }

        //***********************************************************************************
        // Database
        //***********************************************************************************

        public Boolean deleteDatabaseSQL(int myCompanyID)
        {
            // Counts the rows of Companies and calls resetDatabaseSQL(myCompanyID) only when there
            // are at least two. For example, 1 company returns false and changes nothing, and 3
            // companies trigger the reset and return true.
            System.Data.SqlClient.SqlConnection myConnection = null;
            Int32 nbrCompanies = 0;
            try
            {
                myConnection = new System.Data.SqlClient.SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string myQuery;
                    myQuery="SELECT * FROM Companies;";
                    System.Data.SqlClient.SqlCommand myCommand = new System.Data.SqlClient.SqlCommand(myQuery);
                    myCommand.Connection = myConnection;
                    // CloseConnection makes myReader.Close() also close the connection, so in
                    // finally the State check finds it closed and only Dispose runs.
                    System.Data.SqlClient.SqlDataReader myReader = myCommand.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
                    while (myReader.Read())
                    {
                        nbrCompanies++;
                    }
                    myReader.Close();
                    myReader.Dispose();
                    myCommand.Dispose();
                }
            }
            catch (System.Exception ex)
            {
                error = ex.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            // If the count query failed, nbrCompanies is still 0, so an error also ends in false
            // with no reset.
            if (nbrCompanies < 2)
            {
                return false;
            }
            else
            {
                this.resetDatabaseSQL(myCompanyID);
            }
            return true;
        }

        // recherche

        public RechercheElementRes DoSearchCompleterSQL(ref System.Data.SqlClient.SqlConnection myConnection, RechercheElementRes source, RechercheElementInfoT search, Int32 colonne) 
        {
            // res is the same object as source, so the column is filled in place, and the returned
            // reference is the one passed in.
            RechercheElementRes res = source;
            string req="";
            // search.type selects the table and value kind: 1 reads an int from RensNum, 2 a
            // string from RensString, 6 a string from RensMemo, 3 a date from RensDate. Any other
            // type returns source untouched, without running a query.
            switch (search.type)
            {
                case 1:
                    req = "SELECT RensNum.[val] FROM RensNum WHERE (((RensNum.[numeroChamp])=@numeroChamp) AND ((RensNum.[numId])=@numId))";
                    break;
                case 2:
                    req = "SELECT RensString.[datas] FROM RensString WHERE (((RensString.[numeroChamp])=@numeroChamp) AND ((RensString.[numId])=@numId))";
                    break;
                case 6:
                    req = "SELECT RensMemo.[val] FROM RensMemo WHERE (((RensMemo.[numeroChamp])=@numeroChamp) AND ((RensMemo.[numId])=@numId))";
                    break;
                case 3:
                    req = "SELECT RensDate.[val] FROM RensDate WHERE (((RensDate.[numeroChamp])=@numeroChamp) AND ((RensDate.[numId])=@numId))";
                    break;
                default:
                    return res;
            }
            System.Data.SqlClient.SqlCommand myCommand = new System.Data.SqlClient.SqlCommand(req);
            myCommand.Connection = myConnection;
            myCommand.Parameters.Add("@numeroChamp", System.Data.SqlDbType.Int).Value = search.numeroChamp;
            // Values are looked up for the result's own id in the numId column and for the field
            // number in numeroChamp.
            myCommand.Parameters.Add("@numId", System.Data.SqlDbType.Int).Value = source.id;
            System.Data.SqlClient.SqlDataReader myReader = myCommand.ExecuteReader();
            // Only the first matching row is used. With no row, the slot at colonne keeps its
            // previous value, which for a new result is null.
            if (myReader.Read())
            {
                RechercheElementResColumn c = new RechercheElementResColumn();
                c.id = res.id;
                switch(search.type)
                {
                    case 1:
                        if (!myReader.IsDBNull(0))
                        {
                            c.valNum = myReader.GetInt32(0);
                        }
                        break;
                    case 2:
                    case 6:
                        if (!myReader.IsDBNull(0))
                        {
                            c.valString = myReader.GetString(0);
                        }
                        break;
                    case 3:
                        if (!myReader.IsDBNull(0))
                        {
                            c.valDate = myReader.GetDateTime(0);
                        }
                        break;
                }
                // source.columns must already exist with more than colonne slots; DoSearchSQL
                // sizes it to the number of queries.
                res.columns[colonne] = c;
            }
            myReader.Close();
            myReader.Dispose();
            myCommand.Dispose();
            return res;
        }

        /// <summary>
        /// Runs each query of the list and merges the ids they return into one result. Each entry's
        /// andOr, 0 for AND and anything else for OR, chooses intersection or union. Column 0 of
        /// each query must be an int id, and when sort is not 0, column 1 holds a value to keep for
        /// that id. It returns null when nothing matches or on an error caught before results are
        /// built.
        /// </summary>
        public List<RechercheElementRes> DoSearchSQL(List<RechercheElementInfoT> myQueryL)
        {
            string req = "";
            List<Int32> result = null;
            RechercheElementRes coll = new RechercheElementRes();
            // Maps each id to its result row, whose columns array has one slot per query, so slot
            // j holds the value returned by query j.
            Dictionary<Int32,RechercheElementRes> allColumns = new Dictionary<Int32,RechercheElementRes>();
            List<RechercheElementRes> finalResult = null;
            System.Data.SqlClient.SqlConnection myConnection = null;
            try
            {
                myConnection = new System.Data.SqlClient.SqlConnection(myConnectionStringRead);
                
                if (myConnection != null)
                {
                    myConnection.Open();
                    Int32 j;
                    for (j = 0; j < myQueryL.Count; j++)
                    {
                        // Entries with empty text are not run and do not filter; they are used
                        // only later, to fill their column through DoSearchCompleterSQL.
                        if (myQueryL[j].myQuery != "")
                        {
                            // The stored SQL text is executed as given, with no parameters added.
                            req = myQueryL[j].myQuery;
                            System.Data.SqlClient.SqlCommand myCommand = new System.Data.SqlClient.SqlCommand(req);
                            myCommand.Connection = myConnection;

                            System.Data.SqlClient.SqlDataReader myReader = myCommand.ExecuteReader();
                            List<Int32> reqInt = new List<Int32>();
                            while (myReader.Read())
                            {
                                Boolean okId = false;
                                Int32 id = 0;
                                if (!myReader.IsDBNull(0))
                                {
                                    id = myReader.GetInt32(0);
                                    // Ids are collected in row order and duplicates returned by a
                                    // query are kept; a NULL id is ignored and gets no column
                                    // value.
                                    reqInt.Add(id);
                                    okId = true;
                                }
                                if (okId && (myQueryL[j].sort != 0))
                                {
                                    Int32 type = myQueryL[j].type;
                                    RechercheElementResColumn c = new RechercheElementResColumn();
                                    c.id = id;
                                    switch (type)
                                    {
                                        case 1:
                                            if (!myReader.IsDBNull(1))
                                            {
                                                c.valNum = myReader.GetInt32(1);
                                            }
                                            break;
                                        case 2:
                                        case 6:
                                            if (!myReader.IsDBNull(1))
                                            {
                                                c.valString = myReader.GetString(1);
                                            }
                                            break;
                                        case 3:
                                            if (!myReader.IsDBNull(1))
                                            {
                                                c.valDate = myReader.GetDateTime(1);
                                            }
                                            break;
                                    }

                                    // Sort values are stored for every returned id, even ids that
                                    // a later AND query removes; only ids left in result are used
                                    // at the end.
                                    if (allColumns.ContainsKey(id))
                                    {
                                        RechercheElementRes rer = allColumns[id];
                                        rer.columns[j] = c;
                                    }
                                    else
                                    {
                                        RechercheElementRes rerT = new RechercheElementRes();
                                        rerT.columns = new RechercheElementResColumn[myQueryL.Count];
                                        rerT.id = id;
                                        rerT.columns[j] = c;
                                        allColumns.Add(id, rerT);
                                    }
                                }
                            }
                            myReader.Close();
                            myReader.Dispose();
                            myCommand.Dispose();
                            // Example: query 0 (AND) returns {1,2,3}, query 1 (AND) returns
                            // {2,3,4}, so result is {2,3}; then query 2 (OR) returns {5}, so
                            // result becomes {2,3,5}.
                            if (myQueryL[j].andOr == 0) // and
                            {
                                // An AND query that finds nothing empties the whole search and
                                // stops the loop, so later queries, OR ones included, are not run.
                                if (reqInt.Count == 0)
                                {
                                    result = null;
                                    break;
                                }
                                else
                                {
                                    // When result is still null, as for the first query run or
                                    // after only empty OR queries, the query's ids seed it
                                    // whatever its andOr is.
                                    if (result == null)
                                    {
                                        result = new List<int>();
                                        result.AddRange(reqInt);
                                    }
                                    else
                                    {
                                        result.RemoveAll(elem => !reqInt.Contains(elem));
                                    }
                                }
                            }
                            else
                            {
                                // An OR query with no rows leaves result unchanged.
                                if (reqInt.Count > 0)
                                {
                                    if (result == null)
                                    {
                                        result = new List<int>();
                                        result.AddRange(reqInt);
                                    }
                                    else
                                    {
                                        // Only ids not yet in result are added, so earlier order
                                        // is kept and new ids are appended in their query's order.
                                        List<Int32> lres = reqInt.FindAll(elem => !result.Contains(elem));
                                        foreach (Int32 i in lres)
                                        {
                                            result.Add(i);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // An empty merge gives null rather than an empty list, so callers must test
                    // for null.
                    if ((result != null) && (result.Count > 0))
                    {
                        finalResult = new List<RechercheElementRes>();
                        for (j = 0; j < result.Count; j++)
                        {
                            // Ids that never got a stored value, because no query had sort set or
                            // their value was NULL, still get a row with an empty columns array.
                            if (allColumns.ContainsKey(result[j]))
                            {
                                finalResult.Add(allColumns[result[j]]);
                            }
                            else
                            {
                                RechercheElementRes rerT = new RechercheElementRes();
                                rerT.columns = new RechercheElementResColumn[myQueryL.Count];
                                rerT.id = result[j];
                                finalResult.Add(rerT);
                            }
                        }
                        // Second pass: every entry with empty text, sort not 0 and a type not 0
                        // fills its column j for each result with a per-id lookup on the same
                        // connection.
                        for (j = 0; j < myQueryL.Count; j++)
                        {
                            if (myQueryL[j].myQuery == "")
                            {
                                if (myQueryL[j].sort != 0)
                                {
                                    if (myQueryL[j].type != 0)
                                    {
                                        for (int i = 0; i < finalResult.Count; i++)
                                        {
                                            finalResult[i] = DoSearchCompleterSQL(ref myConnection, finalResult[i], myQueryL[j], j);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Results built before the failure are still returned, possibly with unfilled
                // columns.
                error = ex.Message;
                AjouteDebugSQL("DoSearchCE: error:" + this.error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }        
            return finalResult;
        }

    }
}
