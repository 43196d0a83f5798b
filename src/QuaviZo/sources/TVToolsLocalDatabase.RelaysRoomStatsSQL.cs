/*
 * Stores and reads sensor rows, IPX800 rows and room statistics in SQL Server through ADO.NET,
 * with every value passed as a typed command parameter. Writes use myConnectionString and reads
 * use myConnectionStringRead. Methods that take a SqlConnection run on the caller's already open
 * connection and leave it open. The others open their own connection and close it in a finally
 * block. No method throws: each catches its exceptions, stores the message in the shared error
 * field and usually passes it to AjouteDebugSQL, then returns 0, false, nothing or the rows read
 * so far.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using System.Data;


namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {


        /// <summary>
        /// Inserts one capteurs row on the caller's open connection and returns the new identity,
        /// also written into user.id. It returns 0 when nothing was added, either because both keys
        /// were empty or because a step threw. Only the throwing case sets error, so callers can
        /// tell the two apart by checking error.
        /// </summary>
        public int capteurAddSQL(SqlConnection myConnection, capteur user)
        {
            try
            {
                // The guard fires only when both IEEE and name are empty strings. A null value
                // does not equal "", so a capteur whose IEEE and name are both null passes and is
                // inserted with two empty strings.
                if (user.IEEE == "" && user.name == "")
                    return 0;
                // The columns bat, batDate, occupancy and occupancyDate are not set here. They get
                // whatever the table provides until gereCapteurCommande writes them.
                string strSQL = "INSERT INTO capteurs([IEEE],[name],[batID],[roomID],[flags],[ctype],[ipx800ID],[ipx800Port],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (@IEEE,@name,@batID,@roomID,@flags,@ctype,@ipx800ID,@ipx800Port,@Param1,@Param2,@Param3,@Param4,@Param5);";
                AjouteDebugSQL("capteurAddSql:" + strSQL);
                SqlCommand myCommand = new SqlCommand(strSQL);
                // Null strings are sent as "" so the command never carries a null parameter value,
                // and the NVarChar columns receive empty text instead.
                myCommand.Parameters.Add("@IEEE", SqlDbType.NVarChar, 255).Value = user.IEEE == null ? "" : user.IEEE; 
                myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name == null ? "" : user.name;
                myCommand.Parameters.Add("@batID", SqlDbType.Int).Value = user.batID;
                myCommand.Parameters.Add("@roomID", SqlDbType.Int).Value = user.roomID;
                myCommand.Parameters.Add("@flags", SqlDbType.Int).Value = user.Flags;
                myCommand.Parameters.Add("@ctype", SqlDbType.Int).Value = user.ctype;
                myCommand.Parameters.Add("@ipx800ID", SqlDbType.Int).Value = user.ipx800ID;
                myCommand.Parameters.Add("@ipx800Port", SqlDbType.Int).Value = user.ipx800Port;
                // A size of -1 declares the parameter as nvarchar(max), so Param1 to Param5 are
                // sent without a length limit, while IEEE and name are declared with 255
                // characters.
                myCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, -1).Value = user.Param1 == null ? "" : user.Param1;
                myCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, -1).Value = user.Param2 == null ? "" : user.Param2;
                myCommand.Parameters.Add("@Param3", SqlDbType.NVarChar, -1).Value = user.Param3 == null ? "" : user.Param3;
                myCommand.Parameters.Add("@Param4", SqlDbType.NVarChar, -1).Value = user.Param4 == null ? "" : user.Param4;
                myCommand.Parameters.Add("@Param5", SqlDbType.NVarChar, -1).Value = user.Param5 == null ? "" : user.Param5;
                // The command takes the caller's connection. This method neither opens nor closes
                // it, so the connection must already be open.
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();

                // The same command object and connection are reused. @@Identity returns the last
                // identity value produced in this session, which here is the row just inserted.
                strSQL = "Select @@Identity";
                myCommand.CommandText = strSQL;
                user.id = Convert.ToInt32(myCommand.ExecuteScalar());
                myCommand.Dispose();
          
                  return user.id;
            }
            catch (Exception e)
            {
                // Only the message is kept. The caller learns of the failure through error and the
                // return value of 0.
                error = e.Message;
                AjouteDebugSQL("capteurAddSql: error:" + error);
              
            }
            return 0;
        }
        /// <summary>
        /// Applies one of four single-column updates to the capteurs row whose compteur equals
        /// idCapteur, on a connection it opens itself. numCom selects the update. numParam, dt and
        /// Param1 are used only by the cases that name them. If no row matches idCapteur, the
        /// UPDATE affects nothing and raises no error.
        /// </summary>
        public void gereCapteurCommande(int idCapteur,int numCom,int numParam,DateTime dt,string Param1)
        {
            SqlConnection myConnection = null;
            try
            {
                // This runs on the write connection string because every branch modifies capteurs.
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string strSQL;
                    SqlCommand myCommand;

                    // A numCom outside 1 to 4 matches no case. The connection is then opened and
                    // closed without running any statement.
                    switch (numCom)
                    {
                        // For example, gereCapteurCommande(12, 1, 3, dt, null) sets ctype to 3 on
                        // row 12. dt and Param1 are ignored in this case.
                        case 1:
                            // switch type 
                            strSQL = "UPDATE capteurs SET capteurs.[ctype]=@numParam WHERE ((capteurs.compteur)=@idCapteur);";
                            myCommand = new SqlCommand(strSQL);
                            myCommand.Parameters.Add("@numParam", SqlDbType.Int).Value = numParam;
                            myCommand.Parameters.Add("@idCapteur", SqlDbType.Int).Value = idCapteur;
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            myCommand.Dispose();
                            break;
                        // Stores numParam in bat and dt in batDate. For example, (12, 2, 85, now,
                        // null) leaves row 12 with bat 85 and batDate now.
                        case 2:
                            strSQL = "UPDATE capteurs SET capteurs.[bat]=@numParam,capteurs.[batDate]=@batDate WHERE ((capteurs.compteur)=@idCapteur);";
                            myCommand = new SqlCommand(strSQL);
                            myCommand.Parameters.Add("@numParam", SqlDbType.Int).Value = numParam;
                            myCommand.Parameters.Add("@idCapteur", SqlDbType.Int).Value = idCapteur;
                            myCommand.Parameters.Add("@batDate", SqlDbType.DateTime).Value = dt;
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            myCommand.Dispose();
                            break;
                    // Stores numParam in occupancy and stamps both occupancyDate and batDate with
                    // dt. As a result, batDate holds the time of the latest case 2 or case 3 call,
                    // whichever came last.
                    case 3:
                        strSQL = "UPDATE capteurs SET capteurs.[occupancy]=@numParam,capteurs.[occupancyDate]=@occupancyDate,capteurs.[batDate]=@batDate WHERE ((capteurs.compteur)=@idCapteur);";
                        myCommand = new SqlCommand(strSQL);
                        myCommand.Parameters.Add("@numParam", SqlDbType.Int).Value = numParam;
                        myCommand.Parameters.Add("@idCapteur", SqlDbType.Int).Value = idCapteur;
                        myCommand.Parameters.Add("@occupancyDate", SqlDbType.DateTime).Value = dt;
                        myCommand.Parameters.Add("@batDate", SqlDbType.DateTime).Value = dt;
                        myCommand.Connection = myConnection;
                        myCommand.ExecuteNonQuery();
                        myCommand.Dispose();
                        // Log the event
                        AjouteDebugSQL("gereCapteurCommande: id=" + idCapteur + " occupancy=" + numParam);
                        break;
                    // Replaces only Param1 with the string argument, with null sent as "".
                    // numParam and dt are not used here.
                    case 4:
                        strSQL = "UPDATE capteurs SET capteurs.[Param1]=@param1 WHERE ((capteurs.compteur)=@idCapteur);";
                        myCommand = new SqlCommand(strSQL);
                        myCommand.Parameters.Add("@param1", SqlDbType.NVarChar, -1).Value = Param1 == null ? "" : Param1;
                        myCommand.Parameters.Add("@idCapteur", SqlDbType.Int).Value = idCapteur;
                        myCommand.Connection = myConnection;
                        myCommand.ExecuteNonQuery();
                        myCommand.Dispose();
                        break;

                }
                }

            }
            catch (Exception e)
            {
                // The exception is recorded and logged. The finally block below still runs, so the
                // connection is released on every path.
                error = e.Message;
                AjouteDebugSQL("gereCapteurCommande: error:" + error);
                
            }
            finally
            {
                // Close is called only on an open connection; Dispose is called in every case,
                // including after a failed Open.
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns IPX800 rows as objects. With mode 0, site is matched against batimentId and the
        /// rows come sorted by name. With any other mode, site is matched against compteur. On
        /// failure the list holds whatever was read before the exception, possibly nothing.
        /// </summary>
        public List<IPX800> getIPX800SQL(int site,int mode)
        {
         
            List<IPX800> li = new List<IPX800>();
            SqlConnection myConnection = null;
            try
            {
                // Reads go through the separate read connection string, unlike the update, add and
                // delete methods.
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string strSQL;
                    // For example, getIPX800SQL(4, 0) returns every row with batimentId 4, while
                    // getIPX800SQL(4, 1) returns the row whose compteur is 4.
                    if (mode==0)
                        strSQL = "SELECT * FROM IPX800 WHERE ((IPX800.batimentId)=@site) ORDER BY IPX800.name;";
                    else
                        strSQL = "SELECT * FROM IPX800 WHERE ((IPX800.compteur)=@site);";
                    SqlCommand myCommand = new SqlCommand(strSQL);

                    myCommand.Connection = myConnection;
                    myCommand.Parameters.Add("@site", SqlDbType.Int).Value = site;
                   
                    // SELECT * is read by column position, 0 to 17. The mapping below holds only
                    // while the IPX800 table keeps exactly this column order: id, batimentId,
                    // name, description, Flags1, Flags2, Param1 to Param5, state,
                    // stateLastModified, output1, output2, input1, input2, valsLastModified.
                    SqlDataReader reader = myCommand.ExecuteReader();
                    while (reader.Read())
                    {

                        IPX800 has = new IPX800();
                        // A NULL column is skipped, so the matching field keeps the default it has
                        // after new IPX800().
                        if (!reader.IsDBNull(0))
                            has.id = reader.GetInt32(0);
                        if (!reader.IsDBNull(1))
                            has.batimentId =reader.GetInt32(1);
                        if (!reader.IsDBNull(2))
                            has.name = reader.GetString(2);
                        if (!reader.IsDBNull(3))
                            has.description = reader.GetString(3);
                        if (!reader.IsDBNull(4))
                            has.Flags1 = reader.GetInt32(4);
                        if (!reader.IsDBNull(5))
                            has.Flags2 = reader.GetInt32(5);
                        if (!reader.IsDBNull(6))
                            has.Param1 = reader.GetString(6);
                        if (!reader.IsDBNull(7))
                            has.Param2 = reader.GetString(7);
                        if (!reader.IsDBNull(8))
                            has.Param3 = reader.GetString(8);
                        if (!reader.IsDBNull(9))
                            has.Param4 = reader.GetString(9);
                        if (!reader.IsDBNull(10))
                            has.Param5 = reader.GetString(10);
                        if (!reader.IsDBNull(11))
                            has.state = reader.GetInt32(11);
                        if (!reader.IsDBNull(12))
                            has.stateLastModified = reader.GetDateTime(12);
                        if (!reader.IsDBNull(13))
                            has.output1 = reader.GetInt32(13);
                        if (!reader.IsDBNull(14))
                            has.output2 = reader.GetInt32(14);
                        if (!reader.IsDBNull(15))
                            has.input1 = reader.GetInt32(15);
                        if (!reader.IsDBNull(16))
                            has.input2 = reader.GetInt32(16);
                        if (!reader.IsDBNull(17))
                            has.valsLastModified = reader.GetDateTime(17);
                   
                        li.Add(has);
                    }
                    // The reader is closed and disposed before the connection. Only then does the
                    // finally block close the connection.
                    reader.Close();
                    reader.Dispose();
                    myCommand.Dispose();
                }

            }
            catch (Exception e)
            {
                // No rethrow happens here. The caller cannot tell a failed query from a partial
                // result except by checking error.
                error = e.Message;
                AjouteDebugSQL("getIPX800SQL: error=" + error);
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
            return li;
        }

        /// <summary>
        /// Opens its own write connection and hands the update to the overload that takes a
        /// connection.
        /// </summary>
        public void IPX800UpdateSQL(IPX800 user)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // The overload catches its own exceptions. The catch below therefore mainly
                    // sees failures to create or open the connection.
                    IPX800UpdateSQL(myConnection, user);
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("IPX800UpdateSQL: error:" + error);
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
        /// Overwrites the editable columns of the IPX800 row whose compteur equals user.id, on the
        /// caller's open connection. batimentId and the state, output, input and timestamp columns
        /// are left untouched. A user.id that matches no row changes nothing and raises no error.
        /// </summary>
        public void IPX800UpdateSQL(SqlConnection myConnection, IPX800 user)
        {
            try
            {
                string strSQL = "UPDATE IPX800 SET IPX800.[name]=@name,IPX800.[Description]=@Description,IPX800.[Flags1]=@Flags1,IPX800.[Flags2]=@Flags2," +
                                "IPX800.[Param1]=@Param1,IPX800.[Param2]=@Param2,IPX800.[Param3]=@Param3,IPX800.[Param4]=@Param4,IPX800.[Param5]=@Param5"+
                                " WHERE ((IPX800.compteur)=@id);";
                // The full statement text and the Param1 value are sent to AjouteDebugSQL on every
                // call.
                AjouteDebugSQL("IPX800UpdateSQL:" + strSQL);
                AjouteDebugSQL("IPX800UpdateSQL Param1:" + user.Param1);
                SqlCommand myCommand = new SqlCommand(strSQL);
                myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name == null ? "" : user.name;
                // Description is declared as nvarchar(max) here, while the insert declares it with
                // 255 characters.
                myCommand.Parameters.Add("@Description", SqlDbType.NVarChar, -1).Value = user.description == null ? "" : user.description;
                myCommand.Parameters.Add("@Flags1", SqlDbType.Int).Value = user.Flags1;
                myCommand.Parameters.Add("@Flags2", SqlDbType.Int).Value = user.Flags2;
                myCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, -1).Value = user.Param1 == null ? "" : user.Param1;
                myCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, -1).Value = user.Param2 == null ? "" : user.Param2;
                myCommand.Parameters.Add("@Param3", SqlDbType.NVarChar, -1).Value = user.Param3 == null ? "" : user.Param3;
                myCommand.Parameters.Add("@Param4", SqlDbType.NVarChar, -1).Value = user.Param4 == null ? "" : user.Param4;
                myCommand.Parameters.Add("@Param5", SqlDbType.NVarChar, -1).Value = user.Param5 == null ? "" : user.Param5;
                myCommand.Parameters.Add("@id", SqlDbType.Int).Value = user.id;
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("IPX800UpdateSQL error:" + error);
            }
        }

        /// <summary>
        /// Deletes at most the rows whose compteur equals id, on the caller's open connection. An
        /// id with no row deletes nothing without error.
        /// </summary>
        public void IPX800DeleteSQL(SqlConnection myConnection,int id)
        {
           
            try
            {
                string strSQL;
                strSQL = "DELETE FROM IPX800 WHERE (((IPX800.compteur)=@id));";
                SqlCommand myCommand = new SqlCommand(strSQL);
                myCommand.Connection = myConnection;
                myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
             

            }
            catch (Exception e)
            {
                // The exception message goes both to error and to the debug log.
                error = e.Message;
                AjouteDebugSQL("IPX800DeleteSQL: duration of SQL: " + e.Message);
            }
        }
        /// <summary>
        /// Deletes every IPX800 row whose batimentId equals id, on the caller's open connection.
        /// For example, id 4 removes all rows listed by getIPX800SQL(4, 0).
        /// </summary>
        public void IPX800DeleteAllSQL(SqlConnection myConnection, int id)
        {

            try
            {
                string strSQL;
                strSQL = "DELETE FROM IPX800 WHERE (((IPX800.batimentId)=@id));";
                SqlCommand myCommand = new SqlCommand(strSQL);
                myCommand.Connection = myConnection;
                myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();


            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("IPX800DeleteAllSQL error:" + e.Message); 
            }
        }

        /// <summary>
        /// Opens its own write connection, inserts through the overload and returns the new id. It
        /// returns 0 when the connection fails or when the overload itself returns 0.
        /// </summary>
        public int IPX800AddSQL(IPX800 user)
        {
            int verif = 0;
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    verif = IPX800AddSQL(myConnection, user);


                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("IPX800UpdateSQL: error:" + error);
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
            // verif keeps its initial 0 when Open throws, because the overload is then never
            // called.
            return verif;
        }

        /// <summary>
        /// Inserts one IPX800 row on the caller's open connection and returns its identity, also
        /// stored in user.id. The state, output, input and timestamp columns are not part of the
        /// insert.
        /// </summary>
        public int IPX800AddSQL(SqlConnection myConnection, IPX800 user)
        {
            try
            {
                string strSQL = "INSERT INTO IPX800([name],[batimentId],[Description],[Flags1],[Flags2],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (@name,@batimentId,@description,@Flags1,@Flags2,@Param1,@Param2,@Param3,@Param4,@Param5);";
                AjouteDebugSQL("IPX800AddSql:" + strSQL);
                SqlCommand myCommand = new SqlCommand(strSQL);
                myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name == null ? "" : user.name;
                myCommand.Parameters.Add("@batimentId", SqlDbType.Int).Value = user.batimentId;
                // Here description is declared with 255 characters, unlike the nvarchar(max)
                // declaration used by the update.
                myCommand.Parameters.Add("@description", SqlDbType.NVarChar, 255).Value = user.description == null ? "" : user.description;
                myCommand.Parameters.Add("@Flags1", SqlDbType.Int).Value = user.Flags1;
                myCommand.Parameters.Add("@Flags2", SqlDbType.Int).Value = user.Flags2;
                myCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, -1).Value = user.Param1 == null ? "" : user.Param1;
                myCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, -1).Value = user.Param2 == null ? "" : user.Param2;
                myCommand.Parameters.Add("@Param3", SqlDbType.NVarChar, -1).Value = user.Param3 == null ? "" : user.Param3;
                myCommand.Parameters.Add("@Param4", SqlDbType.NVarChar, -1).Value = user.Param4 == null ? "" : user.Param4;
                myCommand.Parameters.Add("@Param5", SqlDbType.NVarChar, -1).Value = user.Param5 == null ? "" : user.Param5;
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();

                // The command is reused on the same connection, so @@Identity yields the identity
                // value just generated by this insert.
                strSQL = "Select @@Identity";
                myCommand.CommandText = strSQL;
                user.id = Convert.ToInt32(myCommand.ExecuteScalar());
                myCommand.Dispose();
                return user.id;
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("IPX800AddSql: error:" + error);
            }
            // Reached only after an exception. user.id may then keep its previous value.
            return 0;
        }


        /// <summary>
        /// read room stats from the local database,
        /// only those of one event when an event id is given
        /// </summary>
        /// <param name="eventId"></param>
        public List<RoomStat> getRoomStatAllSQL(string eventId="")
        {
            // The list is returned in every case. It is empty when the table has no rows or the
            // connection fails, and partly filled when reading stops midway.
            List<RoomStat> lRoomStats = new List<RoomStat>();
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                  
                    string strSQL = "SELECT * FROM roomStats;";
                    // Only the empty string selects the unfiltered query. Any other value,
                    // including null, filters on evId.
                    if(eventId!="")
                        strSQL = "SELECT * FROM roomStats WHERE roomStats.evId=@evId;";
                    SqlCommand myCommand = new SqlCommand(strSQL);

                    myCommand.Connection = myConnection;
                    // A null eventId reaches this branch and is sent as "". For example,
                    // getRoomStatAllSQL(null) returns only rows whose evId is an empty string, not
                    // every row.
                    if (eventId != "")
                        myCommand.Parameters.Add("@evId", SqlDbType.NVarChar, -1).Value = eventId == null ? "" : eventId;


                    // Columns are read by position 0 to 13 in table order. The same mapping is
                    // repeated in getRoomStatSQL, so a change to the roomStats layout must be made
                    // in both places.
                    SqlDataReader reader = myCommand.ExecuteReader();
                    while (reader.Read())
                    {

                        RoomStat has = new RoomStat();
                        if (!reader.IsDBNull(0))
                            has.id = reader.GetInt32(0);
                        if (!reader.IsDBNull(1))
                            has.roomID = reader.GetInt32(1);
                        if (!reader.IsDBNull(2))
                            has.startDate = reader.GetDateTime(2);
                        if (!reader.IsDBNull(3))
                            has.endDate = reader.GetDateTime(3);
                        if (!reader.IsDBNull(4))
                            has.hdeb = reader.GetInt32(4);
                        if (!reader.IsDBNull(5))
                            has.hfin = reader.GetInt32(5);
                        if (!reader.IsDBNull(6))
                            has.jour = reader.GetInt32(6);
                        if (!reader.IsDBNull(7))
                            has.jourM = reader.GetInt32(7);
                        if (!reader.IsDBNull(8))
                            has.title = reader.GetString(8);
                        if (!reader.IsDBNull(9))
                            has.author = reader.GetString(9);
                        if (!reader.IsDBNull(10))
                            has.authorId = reader.GetInt32(10);
                        if (!reader.IsDBNull(11))
                            has.batId = reader.GetInt32(11);
                        if (!reader.IsDBNull(12))
                           has.solId = reader.GetInt32(12);
                        // Column 13 is evId, the column filtered above. It is stored in the
                        // object's eventId field.
                        if (!reader.IsDBNull(13))
                            has.eventId = reader.GetString(13);

                        lRoomStats.Add(has);
                    }
                    reader.Close();
                    reader.Dispose();
                    myCommand.Dispose();
                }

            }
            catch (Exception e)
            {
                // The message is logged under the getRoomStatSQL label, the same label used by the
                // period query below.
                error = e.Message;
                AjouteDebugSQL("getRoomStatSQL: error:" + error);
             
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
            return lRoomStats;
        }

        /// <summary>
        /// read the room stats of one room within a period
        /// from the local database
        /// </summary>
        /// <param name="idRoom"></param>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        public List<RoomStat> getRoomStatSQL(int idRoom,DateTime startTime,DateTime endTime)
        {
            List<RoomStat> lRoomStats = new List<RoomStat>();
            SqlConnection myConnection = null;
            // This log entry is written on every call, before the connection is opened.
            AjouteDebugSQL("getRoomStatSQL");
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                 
                    // Only stats lying wholly inside the window are returned. For example, a stat
                    // from 09:00 to 11:00 matches a 08:00–12:00 window but not a 10:00–12:00
                    // window, because its startDate precedes the window start. Rows with a NULL
                    // startDate or endDate never match, because comparisons with NULL are not
                    // true.
                    string strSQL = "SELECT * FROM roomStats WHERE ( ((roomStats.roomID)=@idRoom) AND (roomStats.startDate>=@startDate) AND (roomStats.endDate<=@endDate) );";
                    
                    SqlCommand myCommand = new SqlCommand(strSQL);

                    myCommand.Connection = myConnection;
                    myCommand.Parameters.Add("@idRoom", SqlDbType.Int).Value = idRoom;
                    myCommand.Parameters.Add("@startDate", SqlDbType.DateTime).Value = startTime;
                    myCommand.Parameters.Add("@endDate", SqlDbType.DateTime).Value = endTime;

                    // Same column-position mapping as getRoomStatAllSQL. NULL columns leave the
                    // defaults of new RoomStat().
                    SqlDataReader reader = myCommand.ExecuteReader();
                    while (reader.Read())
                    {

                        RoomStat has = new RoomStat();
                        if (!reader.IsDBNull(0))
                            has.id = reader.GetInt32(0);
                        if (!reader.IsDBNull(1))
                            has.roomID = reader.GetInt32(1);
                        if (!reader.IsDBNull(2))
                            has.startDate = reader.GetDateTime(2);
                        if (!reader.IsDBNull(3))
                            has.endDate = reader.GetDateTime(3);
                        if (!reader.IsDBNull(4))
                            has.hdeb = reader.GetInt32(4);
                        if (!reader.IsDBNull(5))
                            has.hfin = reader.GetInt32(5);
                        if (!reader.IsDBNull(6))
                            has.jour = reader.GetInt32(6);
                        if (!reader.IsDBNull(7))
                            has.jourM = reader.GetInt32(7);
                        if (!reader.IsDBNull(8))
                            has.title = reader.GetString(8);
                        if (!reader.IsDBNull(9))
                            has.author = reader.GetString(9);
                        if (!reader.IsDBNull(10))
                            has.authorId = reader.GetInt32(10);
                        if (!reader.IsDBNull(11))
                            has.batId = reader.GetInt32(11);
                        if (!reader.IsDBNull(12))
                            has.solId = reader.GetInt32(12);
                        if (!reader.IsDBNull(13))
                            has.eventId = reader.GetString(13);

                        lRoomStats.Add(has);
                    }
                    reader.Close();
                    reader.Dispose();
                    myCommand.Dispose();
                }

            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("getRoomStatSQL: error:" + error);
              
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
            // As with the other readers, a failure returns the rows gathered so far, possibly
            // none, with the message in error.
            return lRoomStats;
        }

        /// <summary>
        /// insert new room stats and update existing ones
        /// in the local database
        /// </summary>
        /// <param name="lrs"></param>
        public bool RoomStatsUpdateSQL(List<RoomStat> lrs)
        {
            // Writes each RoomStat in turn on one write connection, with no transaction. A failure
            // partway leaves the earlier rows written and skips the rest.
            SqlConnection myConnection = null;
            bool ret = false;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string strSQL;
                    // A null or empty list opens and closes the connection without any statement
                    // and returns false.
                    if ((lrs!=null)&&(lrs.Count > 0))
                    {
                        for (int i = 0; i < lrs.Count; i++)
                        {
                            RoomStat st = lrs[i];
                            // An id of 0 marks a stat not yet stored, so it is inserted. Any other
                            // id is treated as the compteur of an existing row and updated.
                            if (st.id == 0)
                            {
                                strSQL = "INSERT INTO roomStats([roomID],[startDate],[endDate],[hdeb],[hfin],[jour],[jourM],[title],[author],[authorId],[batId],[solId],[evId]) VALUES " +
                                                "(@roomID,@startDate,@endDate,@hdeb,@hfin,@jour,@jourM,@title,@author,@authorId,@batId,@solId,@evId);";
                                SqlCommand myCommand = new SqlCommand(strSQL);
                                myCommand.Parameters.Add("@roomID", SqlDbType.Int).Value = st.roomID;
                                myCommand.Parameters.Add("@startDate", SqlDbType.DateTime).Value = st.startDate;
                                myCommand.Parameters.Add("@endDate", SqlDbType.DateTime).Value = st.endDate;
                                myCommand.Parameters.Add("@hdeb", SqlDbType.Int).Value = st.hdeb;
                                myCommand.Parameters.Add("@hfin", SqlDbType.Int).Value = st.hfin;
                                myCommand.Parameters.Add("@jour", SqlDbType.Int).Value = st.jour;
                                myCommand.Parameters.Add("@jourM", SqlDbType.Int).Value = st.jourM;
                                myCommand.Parameters.Add("@title", SqlDbType.NVarChar, 255).Value = st.title == null ? "" : st.title;
                                myCommand.Parameters.Add("@author", SqlDbType.NVarChar, 255).Value = st.author == null ? "" : st.author;
                                myCommand.Parameters.Add("@authorId", SqlDbType.Int).Value = st.authorId;
                                myCommand.Parameters.Add("@batId", SqlDbType.Int).Value = st.batId;
                                myCommand.Parameters.Add("@solId", SqlDbType.Int).Value = st.solId;
                                myCommand.Parameters.Add("@evId", SqlDbType.NVarChar, -1).Value = st.eventId == null ? "" : st.eventId;
                                myCommand.Connection = myConnection;
                                myCommand.ExecuteNonQuery();

                                // The identity of the inserted row is stored in st.id. A later
                                // call with the same object then takes the update branch instead
                                // of inserting a duplicate.
                                strSQL = "Select @@Identity";
                                myCommand.CommandText = strSQL;
                                st.id = Convert.ToInt32(myCommand.ExecuteScalar());
                                myCommand.Dispose();
                                // ret becomes true only through an insert. A list of only existing
                                // stats returns false even when every update succeeds. For
                                // example, [id 0, id 7] inserts one row, updates row 7 and returns
                                // true.
                                ret = true;
                            }
                            else
                            {
                                // Every column except compteur is rewritten from st. A st.id with
                                // no matching row changes nothing and raises no error.
                                strSQL = "UPDATE roomStats SET roomStats.[roomID]=@roomID,roomStats.[startDate]=@startDate,roomStats.[endDate]=@endDate,roomStats.[hdeb]=@hdeb,roomStats.[hfin]=@hfin,roomStats.[jour]=@jour,roomStats.[jourM]=@jourM" +
                                    ",roomStats.[title]=@title,roomStats.[author]=@author,roomStats.[authorId]=@authorId,roomStats.[batId]=@batId,roomStats.[solId]=@solId,roomStats.[evId]=@evId WHERE ((roomStats.compteur)=@id);";
                                // Updates log their statement text for each row; inserts do not.
                                AjouteDebugSQL("RoomStatUpdate:" + strSQL);
                                SqlCommand myCommand = new SqlCommand(strSQL);
                                myCommand.Parameters.Add("@roomID", SqlDbType.Int).Value = st.roomID;
                                myCommand.Parameters.Add("@startDate", SqlDbType.DateTime).Value = st.startDate;
                                myCommand.Parameters.Add("@endDate", SqlDbType.DateTime).Value = st.endDate;
                                myCommand.Parameters.Add("@hdeb", SqlDbType.Int).Value = st.hdeb;
                                myCommand.Parameters.Add("@hfin", SqlDbType.Int).Value = st.hfin;
                                myCommand.Parameters.Add("@jour", SqlDbType.Int).Value = st.jour;
                                myCommand.Parameters.Add("@jourM", SqlDbType.Int).Value = st.jourM;
                                myCommand.Parameters.Add("@title", SqlDbType.NVarChar, 255).Value = st.title == null ? "" : st.title;
                                myCommand.Parameters.Add("@author", SqlDbType.NVarChar, 255).Value = st.author == null ? "" : st.author;
                                myCommand.Parameters.Add("@authorId", SqlDbType.Int).Value = st.authorId;
                                myCommand.Parameters.Add("@batId", SqlDbType.Int).Value = st.batId;
                                myCommand.Parameters.Add("@solId", SqlDbType.Int).Value = st.solId;
                                myCommand.Parameters.Add("@evId", SqlDbType.NVarChar, -1).Value = st.eventId == null ? "" : st.eventId;
                                myCommand.Parameters.Add("@id", SqlDbType.Int).Value = st.id;
                                myCommand.Connection = myConnection;
                                myCommand.ExecuteNonQuery();
                                myCommand.Dispose();
                            }
                        }

                    }


                }

            }
            catch (Exception e)
            {
                // An exception ends the loop. The value returned is whatever ret held at that
                // point, so it is true if an earlier insert completed.
                error = e.Message;
                AjouteDebugSQL("RoomStatsUpdateSQL: error:" + error);
                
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
            return ret;
        }

        /// <summary>
        /// Opens its own write connection and removes room statistics matched by the argument.
        /// </summary>
        public void RoomStatDeleteSQL(int id)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string strSQL;
                    // The argument is compared with roomID, not compteur. For example,
                    // RoomStatDeleteSQL(5) removes every stat of room 5, however many there are.
                    strSQL = "DELETE FROM roomStats WHERE (((roomStats.roomID)=@id));";
                    SqlCommand myCommand = new SqlCommand(strSQL);
                    myCommand.Connection = myConnection;
                    myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }


            }
            catch (Exception e)
            {
                // Failures are recorded only in error; nothing is sent to AjouteDebugSQL.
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
        /// Empties the whole roomStats table on its own write connection.
        /// </summary>
        public void RoomStatClearSQL()
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string strSQL;
                    // There is no WHERE clause, so every row of every room is removed.
                    strSQL = "DELETE FROM roomStats;";
                    SqlCommand myCommand = new SqlCommand(strSQL);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }


            }
            catch (Exception e)
            {
                // As in RoomStatDeleteSQL, the failure is only stored in error.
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
    }
}
