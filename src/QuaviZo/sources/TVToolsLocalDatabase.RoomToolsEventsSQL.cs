/*
 * Reads, inserts, updates and deletes rows of the RoomTVToolsEvents booking table and its
 * RoomTVToolsEventsRecur occurrence table over ADO.NET. Each method opens its own SqlConnection:
 * reads use myConnectionStringRead and writes use myConnectionString, and the connection is closed
 * and disposed in a finally block. The two readers pick a SQL text from a mode number, bind only
 * the parameters that text needs, and map columns by position onto the row objects. No method lets
 * an exception escape. Every method stores the message in the shared error field and logs it
 * through AjouteDebugSQL, so callers must check error to tell a failure from an empty result.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Returns the bookings selected by mode: 0 by compteur, 1 by roomId, 2 by eventId, 3 and 4
        /// by solId, 5 by batId and 6 by roomId, with 5 and 6 limited to the window from dt to
        /// dt plus nbreJour days. id is used by every mode except 2, and eventId only by mode 2.
        /// The list is never null: on failure it holds whatever rows were read before the
        /// exception.
        /// </summary>
        public List<TVTRoomTVToolsEventBDD> getTVTRoomTVToolsEventsSQL(int id, string eventId, int mode, DateTime dt, int nbreJour = 1)
        {
            // Created before the try so the method can still return a list when opening the
            // connection or running the query throws.
            List < TVTRoomTVToolsEventBDD> box = new List<TVTRoomTVToolsEventBDD>();
            // Declared outside the try so the finally block can close and dispose whatever
            // connection was created, even when Open throws.
            SqlConnection conn = null;
            try
            {
                // Selects which extra parameters to bind below: 0 binds only @id, 1 also binds
                // @eventId, 2 also binds the date window.
                int modePreciseEvent = 0;
                // Create new connection.
                conn = new SqlConnection(myConnectionStringRead);
                if (conn != null)
                {
                    // Open connection.
                    conn.Open();
                    string myQuery = "";
                    // An unlisted mode leaves myQuery empty, so ExecuteReader throws, the catch
                    // records the message in error, and an empty list is returned.
                    switch (mode)
                    {
                        case 0:
                            myQuery = "SELECT * FROM RoomTVToolsEvents WHERE RoomTVToolsEvents.compteur=@id;";
                            break;
                        case 1:
                            myQuery = "SELECT * FROM RoomTVToolsEvents WHERE RoomTVToolsEvents.roomId=@id;";
                            break;
                        // This is the only mode that filters on the eventId string, so it is the
                        // only one that does not bind @id.
                        case 2:
                            myQuery = "SELECT * FROM RoomTVToolsEvents WHERE (RoomTVToolsEvents.eventId=@eventId);";
                            modePreciseEvent = 1;
                            break;
                        // Modes 3 and 4 run the same query and bind the same parameters, so
                        // callers get the same rows from either.
                        case 3:
                            myQuery = "SELECT * FROM RoomTVToolsEvents WHERE RoomTVToolsEvents.solId=@id;";
                            modePreciseEvent = 1;
                            break;
                        case 4:
                            myQuery = "SELECT * FROM RoomTVToolsEvents WHERE RoomTVToolsEvents.solId=@id;";
                            modePreciseEvent = 1;
                            break;
                        // Matches every booking that overlaps the half-open window from @maDate to
                        // @maDateEnd: one that lies inside it, one that starts before it and ends
                        // after its start, one that starts before its end and ends after it, or
                        // one that covers it. For a window from midnight to the next midnight, a
                        // booking from 23:00 to 01:00 matches the second clause. A booking ending
                        // exactly at @maDate or starting exactly at @maDateEnd matches none of
                        // them.
                        case 5:
                            myQuery = "SELECT * FROM RoomTVToolsEvents WHERE RoomTVToolsEvents.batId=@id AND ((RoomTVToolsEvents.StartDate >= @maDate AND RoomTVToolsEvents.EndDate <= @maDateEnd) OR (RoomTVToolsEvents.StartDate < @maDate AND RoomTVToolsEvents.EndDate > @maDate) OR (RoomTVToolsEvents.StartDate < @maDateEnd AND RoomTVToolsEvents.EndDate > @maDateEnd) OR (RoomTVToolsEvents.StartDate < @maDate AND RoomTVToolsEvents.EndDate > @maDateEnd));";
                            modePreciseEvent = 2;
                            break;
                        case 6:
                            // Same overlap test as mode 5, but filtered by roomId instead of
                            // batId, so id means a room here.
                            myQuery = "SELECT * FROM RoomTVToolsEvents WHERE RoomTVToolsEvents.roomId=@id AND ((RoomTVToolsEvents.StartDate >= @maDate AND RoomTVToolsEvents.EndDate <= @maDateEnd) OR (RoomTVToolsEvents.StartDate < @maDate AND RoomTVToolsEvents.EndDate > @maDate) OR (RoomTVToolsEvents.StartDate < @maDateEnd AND RoomTVToolsEvents.EndDate > @maDateEnd) OR (RoomTVToolsEvents.StartDate < @maDate AND RoomTVToolsEvents.EndDate > @maDateEnd));";
                            modePreciseEvent = 2;
                            break;
                    }

                    // The command is tied to the connection opened above, which must already be
                    // open before ExecuteReader runs.
                    SqlCommand cmdRead = new SqlCommand(myQuery);
                    cmdRead.Connection = conn;

                    // Every mode except 2 filters on @id, so the integer key is bound for all of
                    // them.
                    if (mode == 0 || mode == 1 || mode == 3 || mode == 4 || mode == 5 || mode == 6)
                    {
                        cmdRead.Parameters.Add("@id", SqlDbType.Int).Value = id;
                    }
                    // Modes 3 and 4 also land here, so @eventId is bound for them even though
                    // their text refers only to @id. Null becomes an empty string, so no booking
                    // matches a null eventId.
                    if (modePreciseEvent == 1)
                    {
                        // A size of -1 declares the parameter as nvarchar(max), so an eventId of
                        // any length is sent whole.
                        cmdRead.Parameters.Add("@eventId", SqlDbType.NVarChar, -1).Value = (eventId ?? "");
                    }
                    if (modePreciseEvent == 2)
                    {
                        cmdRead.Parameters.Add("@maDate", SqlDbType.DateTime).Value = dt;
                        // The end of the window is dt moved forward by nbreJour whole days. With
                        // the default of 1 and dt at midnight, the window ends at the next
                        // midnight. A value of 0 makes an empty window, so only bookings that span
                        // the instant dt can match.
                        cmdRead.Parameters.Add("@maDateEnd", SqlDbType.DateTime).Value = dt.AddDays(nbreJour);
                    }
                    // request.
                    SqlDataReader reader = cmdRead.ExecuteReader();
                    // Iterate result.
                    while (reader.Read())
                    {
                        // Create Value Read Object.
                        TVTRoomTVToolsEventBDD user = new TVTRoomTVToolsEventBDD();

                        // Columns are read by position from SELECT *, so the table's column order
                        // must match these indexes 0 to 41. Adding or reordering columns shifts
                        // every later field. A NULL column leaves the matching field at the value
                        // the new object starts with.
                        if (!reader.IsDBNull(0)) 
                        {
                            user.compteur = reader.GetInt32(0);
                        }
                        if (!reader.IsDBNull(1))
                        {
                            user.roomId = reader.GetInt32(1);
                        }
                        if (!reader.IsDBNull(2))
                        {
                            // eventId is read as a string here, which is why mode 2 binds it as
                            // nvarchar rather than int.
                            user.eventId=reader.GetString(2);
                        }
                        if (!reader.IsDBNull(3))
                        {
                            user.status = reader.GetInt32(3);
                        }
                        if (!reader.IsDBNull(4))
                        {
                            user.author = reader.GetString(4);
                        }
                        if (!reader.IsDBNull(5))
                        {
                            user.authorMail = reader.GetString(5);
                        }
                        if (!reader.IsDBNull(6))
                        {
                            user.authorId = reader.GetInt32(6);
                        }
                        if (!reader.IsDBNull(7))
                        {
                            user.StartDate = reader.GetDateTime(7);
                        }
                        if (!reader.IsDBNull(8))
                        {
                            user.EndDate = reader.GetDateTime(8);
                        }
                        if (!reader.IsDBNull(9))
                        {
                            user.CreatedDate = reader.GetDateTime(9);
                        }
                        if (!reader.IsDBNull(10))
                        {
                            user.lastModifiedDate = reader.GetDateTime(10);
                        }
                        if (!reader.IsDBNull(11))
                        {
                            user.lastModifiedBy = reader.GetString(11);
                        }
                        if (!reader.IsDBNull(12))
                        {
                            user.lastModifiedId = reader.GetInt32(12);
                        }
                        if (!reader.IsDBNull(13))
                        {
                            user.Param1 = reader.GetString(13);
                        }
                        if (!reader.IsDBNull(14))
                        {
                            user.Param2 = reader.GetString(14);
                        }
                        if (!reader.IsDBNull(15))
                        {
                            user.Param3 = reader.GetString(15);
                        }
                        if (!reader.IsDBNull(16))
                        {
                            user.Param4 = reader.GetString(16);
                        }
                        if (!reader.IsDBNull(17))
                        {
                            user.Param5 = reader.GetString(17);
                        }
                        if (!reader.IsDBNull(18))
                        {
                            user.title = reader.GetString(18);
                        }
                        if (!reader.IsDBNull(19))
                        {
                            user.description = reader.GetString(19);
                        }
                        if (!reader.IsDBNull(20))
                        {
                            user.participants = reader.GetString(20);
                        }
                        if (!reader.IsDBNull(21))
                        {
                            user.attachment1 = reader.GetString(21);
                        }
                        if (!reader.IsDBNull(22))
                        {
                            user.attachment2 = reader.GetString(22);
                        }
                        if (!reader.IsDBNull(23))
                        {
                            user.attachment3 = reader.GetString(23);
                        }
                        if (!reader.IsDBNull(24))
                        {
                            user.colorID = reader.GetString(24);
                        }
                        if (!reader.IsDBNull(25))
                        {
                            user.categories = reader.GetString(25);
                        }
                        if (!reader.IsDBNull(26))
                        {
                            user.location = reader.GetString(26);
                        }
                        if (!reader.IsDBNull(27))
                        {
                            user.alterName = reader.GetString(27);
                        }
                        if (!reader.IsDBNull(28))
                        {
                            user.recurrenceType = reader.GetInt32(28);
                        }
                        if (!reader.IsDBNull(29))
                        {
                            user.recurrence = reader.GetString(29);
                        }
                        if (!reader.IsDBNull(30))
                        {
                            user.exception = reader.GetString(30);
                        }
                        if (!reader.IsDBNull(31))
                        {
                            // recurringEventId is the integer that links a booking to its rows in
                            // RoomTVToolsEventsRecur, as read by getTVTRoomTVToolsEventsRecurSQL.
                            user.recurringEventId = reader.GetInt32(31);
                        }
                        if (!reader.IsDBNull(32))
                        {
                            user.placeN = reader.GetString(32);
                        }
                        if (!reader.IsDBNull(33))
                        {
                            user.placeT = reader.GetString(33);
                        }
                        if (!reader.IsDBNull(34))
                        {
                            user.linked = reader.GetInt32(34);
                        }
                        if (!reader.IsDBNull(35))
                        {
                            user.synchro = reader.GetInt32(35);
                        }
                        if (!reader.IsDBNull(36))
                        {
                            user.confCode = reader.GetInt32(36);
                        }
                        if (!reader.IsDBNull(37))
                        {
                            user.confirmed = reader.GetInt32(37);
                        }
                        if (!reader.IsDBNull(38))
                        {
                            user.batId = reader.GetInt32(38);
                        }
                        if (!reader.IsDBNull(39))
                        {
                            user.solId = reader.GetInt32(39);
                        }
                        if (!reader.IsDBNull(40))
                        {
                            user.doNotShow = reader.GetInt32(40);
                        }
                        if (!reader.IsDBNull(41))
                        {
                            user.anonymous = reader.GetInt32(41);
                        }

                        bool ajoute = true;
                        if (ajoute)
                        {
                            // Add to list.
                            box.Add(user);
                        }
                    }

                    // close the reader.
                    reader.Close();
                    // The reader must be closed before the command and connection are released. An
                    // exception inside the loop skips these lines, and the connection disposal in
                    // finally is left to clean them up.
                    reader.Dispose();
                    cmdRead.Dispose();           
                }
            }
            catch (Exception ex)
            {
                // error keeps only the latest message and is not cleared on success, so an older
                // message can remain after a later call that worked.
                this.error = ex.Message;
                AjouteDebugSQL(this.error);
            }
            finally
            {
                // Closing only an open connection and then disposing it releases it on every path,
                // including when Open itself failed and the state is still Closed.
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }
            // Returns the same list in all cases: full on success, empty when the query never ran,
            // partial when reading stopped halfway.
            return box;
        }

        /// <summary>
        /// Overwrites every column of the booking whose compteur equals user.compteur with the
        /// object's values. roomId is not in the SET list, so a booking cannot move to another room
        /// through this method. If no row has that compteur, nothing changes and no error is
        /// recorded.
        /// </summary>
        public void TVTRoomTVToolsEventUpdateSQL(TVTRoomTVToolsEventBDD user)
        {
            // Runs before any connection is created, so it runs even when the update later fails.
            user.faitArgument();
            SqlConnection conn = null;
            try
            { 
                // Writes go through myConnectionString, not the read connection string used by the
                // readers.
                conn = new SqlConnection(myConnectionString);
                if (conn != null)
                {
                    // write into db.
                    conn.Open();
                    string strQuerryUpdate = "UPDATE RoomTVToolsEvents SET RoomTVToolsEvents.[eventId]=@eventId"
                            +",RoomTVToolsEvents.[status]=@status"
                            + ",RoomTVToolsEvents.[author]=@author,RoomTVToolsEvents.[authorMail]=@authorMail,RoomTVToolsEvents.[authorId]=@authorId,RoomTVToolsEvents.[StartDate]=@StartDate,RoomTVToolsEvents.[EndDate]=@EndDate,RoomTVToolsEvents.[CreatedDate]=@CreatedDate,RoomTVToolsEvents.[lastModifiedDate]=@lastModifiedDate,RoomTVToolsEvents.[lastModifiedBy]=@lastModifiedBy,RoomTVToolsEvents.[lastModifiedId]=@lastModifiedId,RoomTVToolsEvents.[Param1]=@Param1,RoomTVToolsEvents.[Param2]=@Param2,RoomTVToolsEvents.[Param3]=@Param3,RoomTVToolsEvents.[Param4]=@Param4,RoomTVToolsEvents.[Param5]=@Param5,RoomTVToolsEvents.[title]=@title,RoomTVToolsEvents.[description]=@description,RoomTVToolsEvents.[participants]=@participants,RoomTVToolsEvents.[attachment1]=@attachment1,RoomTVToolsEvents.[attachment2]=@attachment2,RoomTVToolsEvents.[attachment3]=@attachment3,RoomTVToolsEvents.[colorID]=@colorID,RoomTVToolsEvents.[categories]=@categories,RoomTVToolsEvents.[location]=@location,RoomTVToolsEvents.[alterName]=@alterName,RoomTVToolsEvents.[recurrenceType]=@recurrenceType,RoomTVToolsEvents.[recurrence]=@recurrence,RoomTVToolsEvents.[exception]=@exception,RoomTVToolsEvents.[recurringEventId]=@recurringEventId,RoomTVToolsEvents.[placeN]=@placeN,RoomTVToolsEvents.[placeT]=@placeT,RoomTVToolsEvents.[linked]=@linked,RoomTVToolsEvents.[synchro]=@synchro,RoomTVToolsEvents.[confCode]=@confCode,RoomTVToolsEvents.[confirmed]=@confirmed,RoomTVToolsEvents.[batId]=@batId,RoomTVToolsEvents.[solId]=@solId,RoomTVToolsEvents.[doNotShow]=@doNotShow,RoomTVToolsEvents.[anonymous]=@anonymous"
                + " WHERE ((RoomTVToolsEvents.Compteur)=@compteur);";

                    // Logs the SQL text only. The parameter values are not included in the log.
                    AjouteDebugSQL("TVTRoomEventBDDUpdateSQL:" + strQuerryUpdate);
                    SqlCommand cmdUpdate = new SqlCommand(strQuerryUpdate);

                    cmdUpdate.Parameters.Add("@eventId", SqlDbType.NVarChar, -1).Value = (user.eventId ?? "");
                    cmdUpdate.Parameters.Add("@status", SqlDbType.Int).Value = user.status;
                    cmdUpdate.Parameters.Add("@author", SqlDbType.NVarChar, 512).Value = (user.author ?? "");
                    // authorMail is declared with 255 characters here but 512 in the insert, so a
                    // longer value is cut to 255 characters on update.
                    cmdUpdate.Parameters.Add("@authorMail", SqlDbType.NVarChar, 255).Value = (user.authorMail ?? "");
                    cmdUpdate.Parameters.Add("@authorId", SqlDbType.Int).Value = user.authorId;

                    cmdUpdate.Parameters.Add("@StartDate", SqlDbType.DateTime).Value = user.StartDate;
                    cmdUpdate.Parameters.Add("@EndDate", SqlDbType.DateTime).Value = user.EndDate;
                    // CreatedDate keeps the creation time that was read with the booking.
                    cmdUpdate.Parameters.Add("@CreatedDate", SqlDbType.DateTime).Value = user.CreatedDate;
                    cmdUpdate.Parameters.Add("@lastModifiedDate", SqlDbType.DateTime).Value = user.lastModifiedDate;
                    cmdUpdate.Parameters.Add("@lastModifiedBy", SqlDbType.NVarChar, 512).Value = (user.lastModifiedBy ?? "");
                    cmdUpdate.Parameters.Add("@lastModifiedId", SqlDbType.Int).Value = user.lastModifiedId;
                    // Param1 to Param5 and description are bound as SQL text, null as an empty
                    // string, as the insert does.
                    cmdUpdate.Parameters.Add("@Param1", SqlDbType.Text).Value = (user.Param1 ?? "");
                    cmdUpdate.Parameters.Add("@Param2", SqlDbType.Text).Value = (user.Param2 ?? "");
                    cmdUpdate.Parameters.Add("@Param3", SqlDbType.Text).Value = (user.Param3 ?? "");
                    cmdUpdate.Parameters.Add("@Param4", SqlDbType.Text).Value = (user.Param4 ?? "");
                    cmdUpdate.Parameters.Add("@Param5", SqlDbType.Text).Value = (user.Param5 ?? "");
                    // For the nvarchar parameters sized 512, a null string is sent as an empty
                    // string, and a longer string is cut to 512 characters before it is sent.
                    cmdUpdate.Parameters.Add("@title", SqlDbType.NVarChar, 512).Value = (user.title ?? "");
                    cmdUpdate.Parameters.Add("@description", SqlDbType.Text).Value = (user.description ?? "");
                    cmdUpdate.Parameters.Add("@participants", SqlDbType.NVarChar, 512).Value = (user.participants ?? "");
                    cmdUpdate.Parameters.Add("@attachment1", SqlDbType.NVarChar, 512).Value = (user.attachment1 ?? "");
                    cmdUpdate.Parameters.Add("@attachment2", SqlDbType.NVarChar, 512).Value = (user.attachment2 ?? "");
                    cmdUpdate.Parameters.Add("@attachment3", SqlDbType.NVarChar, 512).Value = (user.attachment3 ?? "");
                    cmdUpdate.Parameters.Add("@colorID", SqlDbType.NVarChar, 512).Value = (user.colorID ?? "");
                    cmdUpdate.Parameters.Add("@categories", SqlDbType.NVarChar, -1).Value = (user.categories ?? "");
                    cmdUpdate.Parameters.Add("@location", SqlDbType.NVarChar, 512).Value = (user.location ?? "");
                    cmdUpdate.Parameters.Add("@alterName", SqlDbType.NVarChar, 512).Value = (user.alterName ?? "");
                    cmdUpdate.Parameters.Add("@recurrenceType", SqlDbType.Int).Value = user.recurrenceType;
                    cmdUpdate.Parameters.Add("@recurrence", SqlDbType.NVarChar, 512).Value = (user.recurrence ?? "");
                    cmdUpdate.Parameters.Add("@exception", SqlDbType.NVarChar, 512).Value = (user.exception ?? "");
                    cmdUpdate.Parameters.Add("@recurringEventId", SqlDbType.Int).Value = user.recurringEventId;
                    cmdUpdate.Parameters.Add("@placeN", SqlDbType.NVarChar, 512).Value = (user.placeN ?? "");
                    cmdUpdate.Parameters.Add("@placeT", SqlDbType.NVarChar, 512).Value = (user.placeT ?? "");
                    cmdUpdate.Parameters.Add("@linked", SqlDbType.Int).Value = user.linked;
                    cmdUpdate.Parameters.Add("@synchro", SqlDbType.Int).Value = user.synchro;
                    cmdUpdate.Parameters.Add("@confCode", SqlDbType.Int).Value = user.confCode;
                    cmdUpdate.Parameters.Add("@confirmed", SqlDbType.Int).Value = user.confirmed;
                    cmdUpdate.Parameters.Add("@batId", SqlDbType.Int).Value = user.batId;
                    cmdUpdate.Parameters.Add("@solId", SqlDbType.Int).Value = user.solId;
                    cmdUpdate.Parameters.Add("@doNotShow", SqlDbType.Int).Value = user.doNotShow;
                    cmdUpdate.Parameters.Add("@anonymous", SqlDbType.Int).Value = user.anonymous;
                    
                    // compteur is the row key named in the WHERE clause, so a default or stale
                    // value updates the wrong row or none at all.
                    cmdUpdate.Parameters.Add("@compteur", SqlDbType.Int).Value = user.compteur;
                    cmdUpdate.Connection = conn;
                    
                    // The number of affected rows is discarded, so callers cannot tell whether a
                    // row was found.
                    cmdUpdate.ExecuteNonQuery();
                    cmdUpdate.Dispose();                    
                }
            }
            catch (Exception ex)
            {
                // The failure is recorded and logged but not rethrown, so the caller's object
                // keeps its values while the row stays unchanged.
                this.error = ex.Message;
                AjouteDebugSQL("TVTRoomTVToolsEventBDDUpdateSQL: error:" + this.error);
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }
        }

        /// <summary>
        /// Deletes bookings by mode: 1 removes every row with solId equal to id, 2 removes
        /// every row whose eventId string matches, and any other mode removes the single row whose
        /// compteur equals id. Occurrence rows in RoomTVToolsEventsRecur are not touched here. They
        /// are removed by TVTRoomTVToolsEventRecurDeleteSQL.
        /// </summary>
        public void TVTRoomTVToolsEventDeleteSQL(int id, string eventId, int mode)
        {
            SqlConnection conn = null;
            try
            {
                // Logged before connecting, so the request is traced even if the connection fails.
                AjouteDebugSQL("TVTRoomTVToolsEventDeleteSQL mode=" + mode + " eventId=" + eventId);
                // Create new connection.
                conn = new SqlConnection(myConnectionString);
                // make connection.
                if (conn != null)
                {
                    // open connection.
                    conn.Open();

                    // formulate command
                    string mycmd;
                    // The default branch catches every mode other than 1 and 2, including negative
                    // values, and deletes by compteur.
                    switch(mode)
                    {
                        case 1:
                            mycmd = "DELETE FROM RoomTVToolsEvents WHERE (((RoomTVToolsEvents.solId)=@id));";
                            break;
                        case 2:
                            mycmd = "DELETE FROM RoomTVToolsEvents WHERE (RoomTVToolsEvents.eventId=@eventId);";
                            break;
                        default:
                            mycmd = "DELETE FROM RoomTVToolsEvents WHERE (((RoomTVToolsEvents.compteur)=@id));";
                            break;

                    }
                    SqlCommand myDelCmd = new SqlCommand(mycmd);
                    // Only the parameter the chosen text names is bound. A null eventId becomes an
                    // empty string, so it deletes only rows whose eventId is empty.
                    if (mode == 2)
                    {
                        myDelCmd.Parameters.Add("@eventId", SqlDbType.NVarChar, -1).Value = (eventId ?? "");
                    }
                    else
                    {
                        myDelCmd.Parameters.Add("@id", SqlDbType.Int).Value = id;
                    }
                    myDelCmd.Connection = conn;
                    // Deleting zero rows is not an error. The affected-row count is ignored.
                    myDelCmd.ExecuteNonQuery();
                    myDelCmd.Dispose();
               }
           }
            catch (Exception ex) {
                // Failures are logged and stored in error. The caller receives no other signal.
                AjouteDebugSQL("TVTRoomTVToolsEventDeleteSQL: exception: " + ex.Message);
                this.error = ex.Message;
            } finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }
        }

        /// <summary>
        /// Inserts the booking as a new row and returns the same object with compteur set to the
        /// generated key. On failure the object comes back with compteur unchanged and the message
        /// stored in error, so a caller can test error or compare compteur with its value before
        /// the call.
        /// </summary>
        public TVTRoomTVToolsEventBDD TVTRoomTVToolsEventAddSQL(TVTRoomTVToolsEventBDD user)
        {
            // Runs before the connection is opened, like the call in the update method.
            user.faitArgument();
            SqlConnection conn = null;
            // Logged before the try, so this line runs even when creating the connection throws.
            AjouteDebugSQL("TVTRoomTVToolsEventAddSQL");
            try
            {
                // Create new connection.
                conn = new SqlConnection(myConnectionString);
                if (conn != null)
                {
                    // write into db.
                    conn.Open();

                    // formulate INSERT COMMAND.
                    string myAddQuery = "INSERT INTO RoomTVToolsEvents([roomId],[eventId],[status],[author],[authorMail],[authorId],[StartDate],[EndDate],[CreatedDate],[lastModifiedDate],[lastModifiedBy],[lastModifiedId],[Param1],[Param2],[Param3],[Param4],[Param5],[title],[description],[participants],[attachment1],[attachment2],[attachment3],[colorID],[categories],[location],[alterName],[recurrenceType],[recurrence],[exception],[recurringEventId],[placeN],[placeT],[linked],[synchro],[confCode],[confirmed],[batId],[solId],[doNotShow],[anonymous]) VALUES (@roomId,@eventId,@status,@author,@authorMail,@authorId,@StartDate,@EndDate,@CreatedDate,@lastModifiedDate,@lastModifiedBy,@lastModifiedId,@Param1,@Param2,@Param3,@Param4,@Param5,@title,@description,@participants,@attachment1,@attachment2,@attachment3,@colorID,@categories,@location,@alterName,@recurrenceType,@recurrence,@exception,@recurringEventId,@placeN,@placeT,@linked,@synchro,@confCode,@confirmed,@batId,@solId,@doNotShow,@anonymous);";

                    AjouteDebugSQL("TVTRoomTVToolsEventAddSQL: myQuery=" + myAddQuery);

                    SqlCommand cmdAdd = new SqlCommand(myAddQuery);

                    cmdAdd.Parameters.Add("@roomId", SqlDbType.Int).Value = user.roomId;
                    cmdAdd.Parameters.Add("@eventId", SqlDbType.NVarChar, -1).Value = (user.eventId ?? "");
                    cmdAdd.Parameters.Add("@status", SqlDbType.Int).Value = user.status;
                    cmdAdd.Parameters.Add("@author", SqlDbType.NVarChar, 512).Value = (user.author ?? "");
                    cmdAdd.Parameters.Add("@authorMail", SqlDbType.NVarChar, 512).Value = (user.authorMail ?? "");
                    cmdAdd.Parameters.Add("@authorId", SqlDbType.Int).Value = user.authorId;

                    cmdAdd.Parameters.Add("@StartDate", SqlDbType.DateTime).Value = user.StartDate;
                    cmdAdd.Parameters.Add("@EndDate", SqlDbType.DateTime).Value = user.EndDate;
                    // The insert stores CreatedDate as UTC; the update keeps it.
                    cmdAdd.Parameters.Add("@CreatedDate", SqlDbType.DateTime).Value = DateTime.UtcNow;
                    cmdAdd.Parameters.Add("@lastModifiedDate", SqlDbType.DateTime).Value = user.lastModifiedDate;
                    cmdAdd.Parameters.Add("@lastModifiedBy", SqlDbType.NVarChar, 512).Value = (user.lastModifiedBy ?? "");
                    cmdAdd.Parameters.Add("@lastModifiedId", SqlDbType.Int).Value = user.lastModifiedId;
                    // Every string is replaced with an empty string when null, including the
                    // text-typed fields, so no parameter is sent without a value.
                    cmdAdd.Parameters.Add("@Param1", SqlDbType.Text).Value = (user.Param1 ?? "");
                    cmdAdd.Parameters.Add("@Param2", SqlDbType.Text).Value = (user.Param2 ?? "");
                    cmdAdd.Parameters.Add("@Param3", SqlDbType.Text).Value = (user.Param3 ?? "");
                    cmdAdd.Parameters.Add("@Param4", SqlDbType.Text).Value = (user.Param4 ?? "");
                    cmdAdd.Parameters.Add("@Param5", SqlDbType.Text).Value = (user.Param5 ?? "");
                    cmdAdd.Parameters.Add("@title", SqlDbType.NVarChar, 512).Value = (user.title ?? "");
                    cmdAdd.Parameters.Add("@description", SqlDbType.Text).Value = (user.description ?? "");
                    cmdAdd.Parameters.Add("@participants", SqlDbType.NVarChar, 512).Value = (user.participants ?? "");
                    cmdAdd.Parameters.Add("@attachment1", SqlDbType.NVarChar, 512).Value = (user.attachment1 ?? "");
                    cmdAdd.Parameters.Add("@attachment2", SqlDbType.NVarChar, 512).Value = (user.attachment2 ?? "");
                    cmdAdd.Parameters.Add("@attachment3", SqlDbType.NVarChar, 512).Value = (user.attachment3 ?? "");
                    cmdAdd.Parameters.Add("@colorID", SqlDbType.NVarChar, 512).Value = (user.colorID ?? "");
                    // categories is sent as nvarchar(max), so it is not cut to 512 characters like
                    // most other strings.
                    cmdAdd.Parameters.Add("@categories", SqlDbType.NVarChar, -1).Value = (user.categories ?? "");
                    cmdAdd.Parameters.Add("@location", SqlDbType.NVarChar, 512).Value = (user.location ?? "");
                    cmdAdd.Parameters.Add("@alterName", SqlDbType.NVarChar, 512).Value = (user.alterName ?? "");
                    cmdAdd.Parameters.Add("@recurrenceType", SqlDbType.Int).Value = user.recurrenceType;
                    cmdAdd.Parameters.Add("@recurrence", SqlDbType.NVarChar, 512).Value = (user.recurrence ?? "");
                    cmdAdd.Parameters.Add("@exception", SqlDbType.NVarChar, 512).Value = (user.exception ?? "");
                    cmdAdd.Parameters.Add("@recurringEventId", SqlDbType.Int).Value = user.recurringEventId;
                    cmdAdd.Parameters.Add("@placeN", SqlDbType.NVarChar, 512).Value = (user.placeN ?? "");
                    cmdAdd.Parameters.Add("@placeT", SqlDbType.NVarChar, 512).Value = (user.placeT ?? "");
                    cmdAdd.Parameters.Add("@linked", SqlDbType.Int).Value = user.linked;
                    cmdAdd.Parameters.Add("@synchro", SqlDbType.Int).Value = user.synchro;
                    cmdAdd.Parameters.Add("@confCode", SqlDbType.Int).Value = user.confCode;
                    cmdAdd.Parameters.Add("@confirmed", SqlDbType.Int).Value = user.confirmed;
                    cmdAdd.Parameters.Add("@batId", SqlDbType.Int).Value = user.batId;
                    cmdAdd.Parameters.Add("@solId", SqlDbType.Int).Value = user.solId;
                    cmdAdd.Parameters.Add("@doNotShow", SqlDbType.Int).Value = user.doNotShow;
                    cmdAdd.Parameters.Add("@anonymous", SqlDbType.Int).Value = user.anonymous;
                    cmdAdd.Connection = conn;
                    // The insert and the identity query below must run on this same open
                    // connection, because the identity value is scoped to the session.
                    cmdAdd.ExecuteNonQuery();

                    // @@Identity returns the last identity value generated in this session in any
                    // scope, so it is the new row's key as long as nothing else inserts into an
                    // identity table during this insert. The parameters from the insert stay
                    // attached, and this query ignores them.
                    myAddQuery = "Select @@Identity";
                    cmdAdd.CommandText = myAddQuery;
                    // ExecuteScalar returns the identity as a numeric object, and Convert.ToInt32
                    // turns it into the int key. If the insert threw, this line never runs and
                    // compteur keeps its old value.
                    user.compteur = Convert.ToInt32(cmdAdd.ExecuteScalar());
                    cmdAdd.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Logged first and then stored, so error holds the raw message without the method
                // prefix.
                AjouteDebugSQL("TVTRoomTVToolsEventAddSQL: error=" + ex.Message);
                this.error = ex.Message;
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }
            // Returns the same object that was passed in, never a copy, so the caller's reference
            // already carries the new key.
            return user;
        }

        /// <summary>
        /// Returns occurrence rows of recurring bookings: 0 by compteur, 1 by roomId, 2 by eventId,
        /// 4 by roomId and 5 by eventId, with 4 and 5 limited to occurrences starting between dt
        /// and dt plus nbreJour days. Here eventId is an integer column, unlike the string eventId
        /// of the booking table.
        /// </summary>
        public List<TVTRoomTVToolsEventRecurBDD> getTVTRoomTVToolsEventsRecurSQL(int id, int mode, DateTime dt, int nbreJour = 1)
        {
            List <TVTRoomTVToolsEventRecurBDD> box = new List<TVTRoomTVToolsEventRecurBDD>();
            SqlConnection conn = null;
            try
            {
                // Only 0 or 1 here. When it is 1, the two date bounds are bound in addition to
                // @id.
                int modePreciseEvent = 0;
                // Create new connection.
                conn = new SqlConnection(myConnectionStringRead);
                if (conn != null)
                {
                    // Open connection.
                    conn.Open();
                    string myQuery = "";
                    // Mode 3 and any other unlisted value leave the query empty, so the command
                    // throws, the error is recorded, and an empty list is returned.
                    switch (mode)
                    {
                        case 0:
                            myQuery = "SELECT * FROM RoomTVToolsEventsRecur WHERE RoomTVToolsEventsRecur.compteur=@id;";
                            break;
                        case 1:
                            myQuery = "SELECT * FROM RoomTVToolsEventsRecur WHERE RoomTVToolsEventsRecur.roomId=@id;";
                            break;
                        case 2:
                            myQuery = "SELECT * FROM RoomTVToolsEventsRecur WHERE RoomTVToolsEventsRecur.eventId=@id;";
                            break;
                        
                        case 4:
                            // BETWEEN includes both ends, and only StartDate is tested. With dt at
                            // midnight and nbreJour 1, an occurrence starting exactly at the next
                            // midnight is included, but one that started before midnight and runs
                            // into the window is not.
                            myQuery = "SELECT * FROM RoomTVToolsEventsRecur WHERE RoomTVToolsEventsRecur.roomId=@id AND (RoomTVToolsEventsRecur.StartDate BETWEEN @maDate AND @maDateEnd);";
                            modePreciseEvent = 1;
                            break;
                        case 5:
                            myQuery = "SELECT * FROM RoomTVToolsEventsRecur WHERE RoomTVToolsEventsRecur.eventId=@id AND (RoomTVToolsEventsRecur.StartDate BETWEEN @maDate AND @maDateEnd);";
                            modePreciseEvent = 1;
                            break;
                    }

                    SqlCommand cmdRead = new SqlCommand(myQuery);
                    cmdRead.Connection = conn;
                    // @id is bound for every mode, because every listed query filters on it.
                    cmdRead.Parameters.Add("@id", SqlDbType.Int).Value = id;
                    if (modePreciseEvent == 1)
                    {
                        cmdRead.Parameters.Add("@maDate", SqlDbType.DateTime).Value = dt;
                        cmdRead.Parameters.Add("@maDateEnd", SqlDbType.DateTime).Value = dt.AddDays(nbreJour);
                    }
                    // request.
                    SqlDataReader reader = cmdRead.ExecuteReader();
                    // Iterate result.

                    while (reader.Read())
                    {
                        // Create Value Read Object.
                        TVTRoomTVToolsEventRecurBDD user = new TVTRoomTVToolsEventRecurBDD();

                        // Columns 0 to 6 are mapped by position, so the recurrence table's column
                        // order must stay compteur, solId, batId, roomId, eventId, StartDate,
                        // EndDate.
                        if (!reader.IsDBNull(0))
                        {
                            user.compteur = reader.GetInt32(0);
                        }
                        if (!reader.IsDBNull(1))
                        {
                            user.solId = reader.GetInt32(1);
                        }
                        if (!reader.IsDBNull(2))
                        {
                            user.batId = reader.GetInt32(2);
                        }
                        if (!reader.IsDBNull(3))
                        {
                            user.roomId = reader.GetInt32(3);
                        }
                        if (!reader.IsDBNull(4))
                        {
                            user.eventId = reader.GetInt32(4);
                        }
                        if (!reader.IsDBNull(5))
                        {
                            user.StartDate = reader.GetDateTime(5);
                        }
                        if (!reader.IsDBNull(6))
                        {
                            user.EndDate = reader.GetDateTime(6);
                        }

                        // Every row read is added. NULL columns leave the matching fields at the
                        // object's starting values.
                        box.Add(user);
                    }

                    // close the reader.
                    reader.Close();
                    reader.Dispose();
                    cmdRead.Dispose();
                }
            }
            catch (Exception ex)
            {
                // As in the booking reader, the message is kept in error and the list is still
                // returned, empty or partial.
                this.error = ex.Message;
                AjouteDebugSQL(this.error);
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }
            // The caller receives the list even on failure, so it must check error to tell a
            // failure from a range with no occurrences.
            return box;
        }

        /// <summary>
        /// Deletes occurrence rows: mode 1 removes every occurrence whose eventId equals id, and
        /// any other mode removes the single row whose compteur equals id.
        /// </summary>
        public void TVTRoomTVToolsEventRecurDeleteSQL(int id, int mode)
        {
            SqlConnection conn = null;
            try
            {
                // Create new connection.
                conn = new SqlConnection(myConnectionString);
                // make connection.
                if (conn != null)
                {
                    // open connection.
                    conn.Open();

                    // formulate command
                    string mycmd;
                    // default is listed first but still matches only values other than 1, so mode
                    // 0, 2 or any other value deletes by compteur.
                    switch (mode)
                    {
                        default:
                            mycmd = "DELETE FROM RoomTVToolsEventsRecur WHERE RoomTVToolsEventsRecur.compteur=@id;";
                            break;
                        case 1:
                            mycmd = "DELETE FROM RoomTVToolsEventsRecur WHERE RoomTVToolsEventsRecur.eventId=@id;";
                            break;
                    }
                    SqlCommand myDelCmd = new SqlCommand(mycmd);
                    myDelCmd.Connection = conn;
                    // Both texts use @id, so one integer parameter covers every mode.
                    myDelCmd.Parameters.Add("@id", SqlDbType.Int).Value = id;
                    // No rows matching is silent. The affected-row count is not checked.
                    myDelCmd.ExecuteNonQuery();
                    myDelCmd.Dispose();
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and stored in error, and nothing is rethrown to the
                // caller.
                AjouteDebugSQL("TVTRoomTVToolsEventRecurDeleteSQL: exception: " + ex.Message);
                this.error = ex.Message;
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }
        }
    }
}
