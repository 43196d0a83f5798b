/*
 * Reads and writes Room and Floors rows in SQL Server through ADO.NET SqlCommand objects with
 * typed parameters. The room methods run on an already open connection passed in by the caller.
 * Most floor methods open and dispose their own connection, using myConnectionStringRead for
 * reading and myConnectionString otherwise. FloorUpdateSQL and FloorDeleteSQL each come in two
 * forms: the form without a connection opens one and delegates to the other. Every method catches
 * its own exceptions, stores the message in the shared error field and passes it to
 * AjouteDebugSQL. Multi-statement deletes run as separate commands with no transaction, so a
 * failure partway through leaves the earlier deletes in place.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using System.IO.Compression;
namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        #region ROOMS
        /// <summary>
        /// Overwrites the editable columns of the Room row whose compteur equals user.id, on the
        /// caller's open connection. site and lastStat are not in the SET list, so they keep their
        /// stored values. If no row matches, ExecuteNonQuery affects zero rows and raises no error,
        /// and ressourcesUpdateAllSQL still runs.
        /// </summary>
        public void RoomUpdateSQL(SqlConnection myConnection, Room user)
        {
            try
            {
                // lastModifiedEvent is filled from @maDate, which is the local clock at the time
                // of the call, not a value taken from the Room object.
                string query = "UPDATE Room SET Room.[name]=@name,Room.[Description]=@Description,Room.[calendarName]=@calendarName,Room.[signageName]=@signageName,Room.[calendarID]=@calendarID,Room.[user]=@user,Room.[password]=@password,Room.[type]=@type,Room.[capacity]=@capacity,Room.[Flags1]=@Flags1,Room.[Flags2]=@Flags2,Room.[logoID]=@logoID,Room.[logo]=@logo,Room.[mid]=@mid,Room.[order]=@order,Room.[Param1]=@Param1,Room.[Param2]=@Param2,Room.[Param3]=@Param3,Room.[Param4]=@Param4,Room.[Param5]=@Param5,Room.[Param6]=@Param6,Room.[lastModifiedEvent]=@maDate WHERE ((Room.compteur)=@compteur);";
                // The logged text holds the SQL with parameter names, not the values that will be
                // bound to them.
                AjouteDebugSQL("RoomUpdateCE:" + query);
                SqlCommand cmd = new SqlCommand(query);
                // Every string column follows the same rule: a null field becomes an empty string,
                // so this method never writes NULL into a text column.
                cmd.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name == null ? "" : user.name;
                // A size of -1 declares an nvarchar(max) parameter, so description and Param1 to
                // Param5 have no length limit on the parameter side.
                cmd.Parameters.Add("@Description", SqlDbType.NVarChar, -1).Value = user.description == null ? "" : user.description;
                cmd.Parameters.Add("@calendarName", SqlDbType.NVarChar, 255).Value = user.calendarName == null ? "" : user.calendarName;
                cmd.Parameters.Add("@signageName", SqlDbType.NVarChar, 255).Value = user.signageName == null ? "" : user.signageName;
                cmd.Parameters.Add("@calendarID", SqlDbType.NVarChar, 255).Value = user.calendarId == null ? "" : user.calendarId;
                cmd.Parameters.Add("@user", SqlDbType.NVarChar, 255).Value = user.user == null ? "" : user.user;
                cmd.Parameters.Add("@password", SqlDbType.NVarChar, 255).Value = user.password == null ? "" : user.password;
                // Integer fields are passed as they are, so an unset 0 in the object is written as
                // 0, not NULL.
                cmd.Parameters.Add("@type", SqlDbType.Int).Value = user.type;
                cmd.Parameters.Add("@capacity", SqlDbType.Int).Value = user.capacity;
                cmd.Parameters.Add("@Flags1", SqlDbType.Int).Value = user.Flags1;
                cmd.Parameters.Add("@Flags2", SqlDbType.Int).Value = user.Flags2;
                cmd.Parameters.Add("@logoID", SqlDbType.Int).Value = user.logoID;
                cmd.Parameters.Add("@logo", SqlDbType.NVarChar, 255).Value = user.logo == null ? "" : user.logo;
                cmd.Parameters.Add("@mid", SqlDbType.Int).Value = user.mid;
                cmd.Parameters.Add("@order", SqlDbType.Int).Value = user.order;
                cmd.Parameters.Add("@Param1", SqlDbType.NVarChar, -1).Value = user.Param1== null?"":user.Param1;
                cmd.Parameters.Add("@Param2", SqlDbType.NVarChar, -1).Value = user.Param2 == null ? "" : user.Param2;
                cmd.Parameters.Add("@Param3", SqlDbType.NVarChar, -1).Value = user.Param3 == null ? "" : user.Param3;
                cmd.Parameters.Add("@Param4", SqlDbType.NVarChar, -1).Value = user.Param4 == null ? "" : user.Param4;
                cmd.Parameters.Add("@Param5", SqlDbType.NVarChar, -1).Value = user.Param5 == null ? "" : user.Param5;
                // Param6 goes in as a Text parameter; like Param1 to Param5, a null here is
                // turned into an empty string.
                cmd.Parameters.Add("@Param6", SqlDbType.Text).Value = user.Param6 == null ? "" : user.Param6;
                cmd.Parameters.Add("@maDate", SqlDbType.DateTime).Value = DateTime.Now;
                // The WHERE clause matches compteur against the object's id, so the id must
                // already hold the value stored for this row, for example the one RoomAddSQL read
                // back.
                cmd.Parameters.Add("@compteur", SqlDbType.Int).Value = user.id;
                cmd.Connection = myConnection;
                // No transaction is attached, so this UPDATE is committed on its own before the
                // following call runs.
                cmd.ExecuteNonQuery();
                cmd.Dispose();
                // Reached only when the UPDATE did not throw. It receives the same connection and
                // Room object, so a failed UPDATE skips this call entirely.
                ressourcesUpdateAllSQL(myConnection, user);
            }
            catch (System.Exception er)
            {
                // The exception is swallowed: its message replaces whatever the shared error field
                // held before, and nothing is rethrown, so the caller learns of the failure only
                // through error.
                error = er.Message;
                AjouteDebugSQL("RoomUpdateCE error:" + error);
            }
        }
        /// <summary>
        /// Removes one room by id, then the rows matched to that id in four other tables, then
        /// makes two ressources calls with a second argument of 1. Each statement commits
        /// separately. If, for example, the third delete fails, the room and its stats are already
        /// gone, while the event tables and the ressources data keep their rows.
        /// </summary>
        public void RoomDeleteSQL(SqlConnection myConnection, int id)
        {
            try
            {
                string query;
                SqlCommand cmd;
                // A missing id affects zero rows here, and the method still goes on to the
                // dependent tables.
                query = "DELETE FROM Room WHERE (((Room.compteur)=@id));";
                cmd = new SqlCommand(query);
                cmd.Connection = myConnection;
                cmd.Parameters.Add("@id", SqlDbType.Int).Value = id;
                cmd.ExecuteNonQuery();
                cmd.Dispose();
                // Each dependent delete binds the same id, compared with roomStats.roomID and with
                // the roomId column of the three event tables.
                query = "DELETE FROM roomStats WHERE (((roomStats.roomID)=@id));";
                cmd = new SqlCommand(query);
                cmd.Connection = myConnection;
                cmd.Parameters.Add("@id", SqlDbType.Int).Value = id;
                cmd.ExecuteNonQuery();
                cmd.Dispose();
                query = "DELETE FROM RoomTVToolsEvents WHERE (((RoomTVToolsEvents.roomId)=@id));";
                cmd = new SqlCommand(query);
                cmd.Connection = myConnection;
                cmd.Parameters.Add("@id", SqlDbType.Int).Value = id;
                cmd.ExecuteNonQuery();
                cmd.Dispose();
                query = "DELETE FROM RoomTVToolsEventsRecur WHERE (((RoomTVToolsEventsRecur.roomId)=@id));";
                cmd = new SqlCommand(query);
                cmd.Connection = myConnection;
                cmd.Parameters.Add("@id", SqlDbType.Int).Value = id;
                cmd.ExecuteNonQuery();
                cmd.Dispose();
                query = "DELETE FROM RoomEvents WHERE (((RoomEvents.roomId)=@id));";
                cmd = new SqlCommand(query);
                cmd.Connection = myConnection;
                cmd.Parameters.Add("@id", SqlDbType.Int).Value = id;
                cmd.ExecuteNonQuery();
                cmd.Dispose();
                // In this method the ressources clean-ups run last, after the table deletes. Both
                // get the room id together with the literal 1, the same argument RoomDeleteAllSQL
                // passes for each room.
                ressourcesDeleteAllSQL(myConnection, id,1);
                ressourcesMessDeleteAllSQL(myConnection, id,1);
            }
            catch (System.Exception er)
            {
                error = er.Message;
                AjouteDebugSQL("RoomDeleteSQL: duration of SQL: " + er.Message);
            }
        }
        /// <summary>
        /// Removes every room of one site: id is compared with Room.site, not with a room id. The
        /// room ids are collected first, the Room rows are deleted in one statement, and only then
        /// is each room's dependent data removed. The ids must be read before the DELETE because
        /// the rows are gone afterwards.
        /// </summary>
        public void RoomDeleteAllSQL(SqlConnection myConnection, int id)
        {
            try
            {
                string query;
                SqlCommand cmd;
                List<int> roomIDs = new List<int>();
                // Only the first column of SELECT * is used, and it is taken as the room id. This
                // depends on that column coming first in the Room table.
                query = "SELECT * FROM Room WHERE (((Room.site)=@id));";
                cmd = new SqlCommand(query);
                cmd.Connection = myConnection;
                cmd.Parameters.Add("@id", SqlDbType.Int).Value = id;
                // The reader must be closed before another command runs on this connection. A
                // SqlConnection without multiple active result sets allows only one open reader,
                // which is why Close comes before the DELETE.
                SqlDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    int idr = 0;
                    // A NULL or zero first column leaves idr at 0, and that row is not added to
                    // the list, so no dependent rows are removed for it.
                    if (!reader.IsDBNull(0)) idr = reader.GetInt32(0);
                    if (idr != 0)
                    {
                        roomIDs.Add(idr);
                    }
                }
                reader.Close();
                reader.Dispose();
                cmd.Dispose();
                // One statement removes all the site's rooms. For example, if site 7 holds rooms
                // 12 and 15, both Room rows go here, and the loop below runs twice, once for 12
                // and once for 15.
                query = "DELETE FROM Room WHERE (((Room.site)=@id));";
                cmd = new SqlCommand(query);
                cmd.Connection = myConnection;
                cmd.Parameters.Add("@id", SqlDbType.Int).Value = id;
                cmd.ExecuteNonQuery();
                cmd.Dispose();
                // When the site had no rooms the list is empty, and only the Room delete above has
                // run.
                if (roomIDs.Count > 0)
                {
                    for (int i = 0; i < roomIDs.Count; i++)
                    {
                        // Unlike RoomDeleteSQL, this loop runs the ressources clean-ups before the
                        // table deletes for each room. An exception stops the loop, so rooms later
                        // in the list keep their stats and event rows even though their Room rows
                        // were already deleted.
                        ressourcesDeleteAllSQL(myConnection, roomIDs[i], 1);
                        ressourcesMessDeleteAllSQL(myConnection, roomIDs[i], 1);
                        query = "DELETE FROM roomStats WHERE (((roomStats.roomID)=@roomID));";
                        cmd = new SqlCommand(query);
                        cmd.Connection = myConnection;
                        cmd.Parameters.Add("@roomID", SqlDbType.Int).Value = roomIDs[i];
                        cmd.ExecuteNonQuery();
                        cmd.Dispose();
                        query = "DELETE FROM RoomTVToolsEvents WHERE (((RoomTVToolsEvents.roomId)=@roomID));";
                        cmd = new SqlCommand(query);
                        cmd.Connection = myConnection;
                        cmd.Parameters.Add("@roomID", SqlDbType.Int).Value = roomIDs[i];
                        cmd.ExecuteNonQuery();
                        cmd.Dispose();
                        query = "DELETE FROM RoomTVToolsEventsRecur WHERE (((RoomTVToolsEventsRecur.roomId)=@roomID));";
                        cmd = new SqlCommand(query);
                        cmd.Connection = myConnection;
                        cmd.Parameters.Add("@roomID", SqlDbType.Int).Value = roomIDs[i];
                        cmd.ExecuteNonQuery();
                        cmd.Dispose();
                        query = "DELETE FROM RoomEvents WHERE (((RoomEvents.roomId)=@roomID));";
                        cmd = new SqlCommand(query);
                        cmd.Connection = myConnection;
                        cmd.Parameters.Add("@roomID", SqlDbType.Int).Value = roomIDs[i];
                        cmd.ExecuteNonQuery();
                        cmd.Dispose();
                    }
                }
            }
            catch (System.Exception er)
            {
                error = er.Message;
                AjouteDebugSQL("RoomDeleteAllSQL error:" + er.Message);
            }
        }
        /// <summary>
        /// Inserts one new Room row from the object, including site and lastStat, and writes the
        /// generated identity back into user.id for later updates or deletes.
        /// </summary>
        public void RoomAddSQL(SqlConnection myConnection, Room user)
        {
            try
            {
                // Only an exactly empty name is skipped. A null name passes this check and is
                // stored as an empty string by the parameter below. The early return leaves
                // user.id unchanged.
                if (user.name == "") return;
                string query = "INSERT INTO Room([site],[name],[Description],[calendarName],[signageName],[calendarID],[user],[password],[type],[capacity],[lastStat],[Flags1],[Flags2],[logoID],[logo],[mid],[order],[Param1],[Param2],[Param3],[Param4],[Param5],[Param6],[lastModifiedEvent]) VALUES (@site,@name,@Description,@calendarName,@signageName,@calendarID,@user,@password,@type,@capacity,@lastStat,@Flags1,@Flags2,@logoID,@logo,@mid,@order,@Param1,@Param2,@Param3,@Param4,@Param5,@Param6,@maDate);";
                SqlCommand cmd = new SqlCommand(query);
                // site is written only when a room is inserted; RoomUpdateSQL never changes it.
                cmd.Parameters.Add("@site", SqlDbType.Int).Value = user.site;
                cmd.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name == null ? "" : user.name;
                cmd.Parameters.Add("@Description", SqlDbType.NVarChar, -1).Value = user.description == null ? "" : user.description;
                cmd.Parameters.Add("@calendarName", SqlDbType.NVarChar, 255).Value = user.calendarName == null ? "" : user.calendarName;
                cmd.Parameters.Add("@signageName", SqlDbType.NVarChar, 255).Value = user.signageName == null ? "" : user.signageName;
                cmd.Parameters.Add("@calendarID", SqlDbType.NVarChar, 255).Value = user.calendarId == null ? "" : user.calendarId;
                cmd.Parameters.Add("@user", SqlDbType.NVarChar, 255).Value = user.user == null ? "" : user.user;
                cmd.Parameters.Add("@password", SqlDbType.NVarChar, 255).Value = user.password == null ? "" : user.password;
                cmd.Parameters.Add("@type", SqlDbType.Int).Value = user.type;
                cmd.Parameters.Add("@capacity", SqlDbType.Int).Value = user.capacity;
                cmd.Parameters.Add("@Flags1", SqlDbType.Int).Value = user.Flags1;
                cmd.Parameters.Add("@Flags2", SqlDbType.Int).Value = user.Flags2;
                cmd.Parameters.Add("@logoID", SqlDbType.Int).Value = user.logoID;
                cmd.Parameters.Add("@logo", SqlDbType.NVarChar, 255).Value = user.logo == null ? "" : user.logo;
                cmd.Parameters.Add("@mid", SqlDbType.Int).Value = user.mid;
                cmd.Parameters.Add("@order", SqlDbType.Int).Value = user.order;
                cmd.Parameters.Add("@Param1", SqlDbType.NVarChar, -1).Value = user.Param1 == null ? "" : user.Param1;
                cmd.Parameters.Add("@Param2", SqlDbType.NVarChar, -1).Value = user.Param2 == null ? "" : user.Param2;
                cmd.Parameters.Add("@Param3", SqlDbType.NVarChar, -1).Value = user.Param3 == null ? "" : user.Param3;
                cmd.Parameters.Add("@Param4", SqlDbType.NVarChar, -1).Value = user.Param4 == null ? "" : user.Param4;
                cmd.Parameters.Add("@Param5", SqlDbType.NVarChar, -1).Value = user.Param5 == null ? "" : user.Param5;
                cmd.Parameters.Add("@Param6", SqlDbType.Text).Value = user.Param6 == null ? "" : user.Param6;
                // lastStat is sent as given. A DateTime left at its default is year 1, which lies
                // outside SQL Server's datetime range, so the insert would throw and the catch
                // below would handle it.
                cmd.Parameters.Add("@lastStat", SqlDbType.DateTime).Value = user.lastStat;
                cmd.Parameters.Add("@maDate", SqlDbType.DateTime).Value = DateTime.Now;
                cmd.Connection = myConnection;
                cmd.ExecuteNonQuery();
                // The same command, and so the same connection, is reused because @@Identity
                // returns the last identity value generated in this session. It must therefore run
                // on the connection that made the insert, before any other insert on it. The
                // parameters still attached are ignored by this query.
                query = "Select @@Identity";
                cmd.CommandText = query;
                // @@Identity comes back as a decimal, so Convert.ToInt32 is used rather than a
                // direct cast of the boxed value.
                user.id = Convert.ToInt32(cmd.ExecuteScalar());
                cmd.Dispose();
            }
            catch (System.Exception er)
            {
                error = er.Message;
                AjouteDebugSQL("RoomAddSQL: error:" + error);
            }
        }
        /// <summary>
        /// Inserts every room of a Batiment under that building's id, one INSERT and one identity
        /// read per room, and stores each new identity in that room's id.
        /// </summary>
        public void RoomAddAllSQL(SqlConnection myConnection,Batiment site)
        {
            try
            {
                string query;
                SqlCommand cmd;
                for (int i = 0; i < site.Rooms.Count; i++)
                {
                    Room user = site.Rooms[i];
                    // site and modifs are set before the empty-name test, so a room that is
                    // skipped is still assigned to this site and marked unmodified.
                    user.site = site.id;
                    user.modifs = false;
                    if (user.name == "") continue;
                    query = "INSERT INTO Room([site],[name],[Description],[calendarName],[signageName],[calendarID],[user],[password],[type],[capacity],[lastStat],[Flags1],[Flags2],[logoID],[logo],[mid],[order],[Param1],[Param2],[Param3],[Param4],[Param5],[Param6],[lastModifiedEvent]) VALUES (@site_id,@name,@Description,@calendarName,@signageName,@calendarID,@user,@password,@type,@capacity,@lastStat,@Flags1,@Flags2,@logoID,@logo,@mid,@order,@Param1,@Param2,@Param3,@Param4,@Param5,@Param6,@maDate);";
                    cmd = new SqlCommand(query);
                    // The site parameter is taken from site.id directly, which equals the
                    // user.site value just assigned.
                    cmd.Parameters.Add("@site_id", SqlDbType.Int).Value = site.id;
                    cmd.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name == null ? "" : user.name;
                    cmd.Parameters.Add("@Description", SqlDbType.NVarChar, -1).Value = user.description == null ? "" : user.description;
                    cmd.Parameters.Add("@calendarName", SqlDbType.NVarChar, 255).Value = user.calendarName == null ? "" : user.calendarName;
                    cmd.Parameters.Add("@signageName", SqlDbType.NVarChar, 255).Value = user.signageName == null ? "" : user.signageName;
                    cmd.Parameters.Add("@calendarID", SqlDbType.NVarChar, 255).Value = user.calendarId == null ? "" : user.calendarId;
                    cmd.Parameters.Add("@user", SqlDbType.NVarChar, 255).Value = user.user == null ? "" : user.user;
                    cmd.Parameters.Add("@password", SqlDbType.NVarChar, 255).Value = user.password == null ? "" : user.password;
                    cmd.Parameters.Add("@type", SqlDbType.Int).Value = user.type;
                    cmd.Parameters.Add("@capacity", SqlDbType.Int).Value = user.capacity;
                    cmd.Parameters.Add("@Flags1", SqlDbType.Int).Value = user.Flags1;
                    cmd.Parameters.Add("@Flags2", SqlDbType.Int).Value = user.Flags2;
                    cmd.Parameters.Add("@logoID", SqlDbType.Int).Value = user.logoID;
                    cmd.Parameters.Add("@logo", SqlDbType.NVarChar, 255).Value = user.logo == null ? "" : user.logo;
                    cmd.Parameters.Add("@mid", SqlDbType.Int).Value = user.mid;
                    cmd.Parameters.Add("@order", SqlDbType.Int).Value = user.order;
                    cmd.Parameters.Add("@Param1", SqlDbType.NVarChar, -1).Value = user.Param1 == null ? "" : user.Param1;
                    cmd.Parameters.Add("@Param2", SqlDbType.NVarChar, -1).Value = user.Param2 == null ? "" : user.Param2;
                    cmd.Parameters.Add("@Param3", SqlDbType.NVarChar, -1).Value = user.Param3 == null ? "" : user.Param3;
                    cmd.Parameters.Add("@Param4", SqlDbType.NVarChar, -1).Value = user.Param4 == null ? "" : user.Param4;
                    cmd.Parameters.Add("@Param5", SqlDbType.NVarChar, -1).Value = user.Param5 == null ? "" : user.Param5;
                    cmd.Parameters.Add("@Param6", SqlDbType.Text).Value = user.Param6 == null ? "" : user.Param6;
                    cmd.Parameters.Add("@lastStat", SqlDbType.DateTime).Value = user.lastStat;
                    cmd.Parameters.Add("@maDate", SqlDbType.DateTime).Value = DateTime.Now;
                    cmd.Connection = myConnection;
                    cmd.ExecuteNonQuery();
                    query = "Select @@Identity";
                    cmd.CommandText = query;
                    // This is the same identity read as in RoomAddSQL. If an insert throws, the
                    // loop ends there. Earlier rooms are stored with their new ids, and later
                    // rooms are neither reassigned nor inserted.
                    user.id = Convert.ToInt32(cmd.ExecuteScalar());
                    cmd.Dispose();
                }
            }
            catch (System.Exception er)
            {
                error = er.Message;
                AjouteDebugSQL("RoomAddAllSQL error : "+er.Message);
            }
        }
        #endregion
        #region FLOORS
        /// <summary>
        /// Opens its own connection from myConnectionStringRead and turns Floors rows into new
        /// Floor objects. With mode 0, site is a building id and all its floors come back ordered
        /// by name. With any other mode, site is matched against the floor's compteur; for example
        /// getFloorsSQL(42, 1) looks up the floor whose compteur is 42.
        /// </summary>
        public List<Floor> getFloorsSQL(int site , int mode)
        {
            List<Floor> floors = new List<Floor>();
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string query;
                    if (mode == 0)
                        query = "SELECT * FROM Floors WHERE ((Floors.idBat)=@site) ORDER BY Floors.name;";
                    else query = "SELECT * FROM Floors WHERE ((Floors.compteur)=@site);";
                    SqlCommand cmd = new SqlCommand(query);
                    cmd.Connection = myConnection;
                    cmd.Parameters.Add("@site", SqlDbType.Int).Value = site;
                    // Columns are read by position. In order they are: id, idBat, name,
                    // description, order, planID, planName, Param1 to Param5, planName2, planID2,
                    // planMask, planID3, lastModified. This mapping depends on the Floors table
                    // keeping that column order.
                    SqlDataReader reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        Floor user = new Floor();
                        // A NULL column leaves the Floor field at the value its constructor gave
                        // it instead of overwriting it.
                        if (!reader.IsDBNull(0)) user.id = reader.GetInt32(0);
                        if (!reader.IsDBNull(1)) user.idBat = reader.GetInt32(1);
                        if (!reader.IsDBNull(2)) user.name = reader.GetString(2);
                        if (!reader.IsDBNull(3)) user.description = reader.GetString(3);
                        if (!reader.IsDBNull(4)) user.order = reader.GetInt32(4);
                        if (!reader.IsDBNull(5)) user.planID = reader.GetInt32(5);
                        if (!reader.IsDBNull(6)) user.planName = reader.GetString(6);
                        if (!reader.IsDBNull(7)) user.Param1 = reader.GetString(7);
                        if (!reader.IsDBNull(8)) user.Param2 = reader.GetString(8);
                        if (!reader.IsDBNull(9)) user.Param3 = reader.GetString(9);
                        if (!reader.IsDBNull(10)) user.Param4 = reader.GetString(10);
                        if (!reader.IsDBNull(11)) user.Param5 = reader.GetString(11);
                        if (!reader.IsDBNull(12)) user.planName2 = reader.GetString(12);
                        if (!reader.IsDBNull(13)) user.planID2 = reader.GetInt32(13);
                        if (!reader.IsDBNull(14)) user.planMask = reader.GetString(14);
                        if (!reader.IsDBNull(15)) user.planID3 = reader.GetInt32(15);
                        if (!reader.IsDBNull(16)) user.lastModified = reader.GetDateTime(16);
                        // A Floor object is built from every row the reader returns; no filtering
                        // happens here.
                        floors.Add(user);
                    }
                    reader.Close();
                    reader.Dispose();
                    cmd.Dispose();
                }
            }
            catch (System.Exception er)
            {
                // On failure, the list is still returned with the floors read before the error,
                // possibly none, and never null. error holds the message.
                error = er.Message;
                AjouteDebugSQL("getFloorsSQL: error=" + error);
            }
            finally
            {
                // The finally block closes and disposes the connection on every path, including
                // when Open itself throws.
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return floors;
        }
        /// <summary>
        /// Opens its own connection from myConnectionString and sets lastModified of the Floors row
        /// whose compteur equals id to the local current time. The row is chosen by id alone.
        /// </summary>
        public void updateLastModifFloorSQL(int id,int idUser)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string query = "UPDATE Floors SET lastModified=@lastModified WHERE ((Floors.[compteur])=@id);";
                    SqlCommand cmd = new SqlCommand(query);
                    cmd.Connection = myConnection;
                    cmd.Parameters.Add("@id", SqlDbType.Int).Value = id;
                    // DateTime.Now means the stamp uses the local clock of the machine running
                    // this code, not the database server's clock.
                    cmd.Parameters.Add("@lastModified", SqlDbType.DateTime).Value = DateTime.Now;
                    AjouteDebugSQL("updateLastModifFloorSQL:" + query);
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }
            }
            catch (System.Exception er)
            {
                error = er.Message;
                AjouteDebugSQL("updateLastModifFloorSQL error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }
        /// <summary>
        /// Only supplies a connection: it opens one from myConnectionString and hands it to
        /// FloorUpdateSQL(SqlConnection, Floor). That overload catches its own exceptions, so this
        /// catch mostly sees failures to open the connection.
        /// </summary>
        public void FloorUpdateSQL(Floor user)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    FloorUpdateSQL(myConnection, user);
                }
            }
            catch (System.Exception er)
            {
                error = er.Message;
                AjouteDebugSQL("FloorUpdateSQL: error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }
        /// <summary>
        /// Adds one Floors row under building user.idBat, with lastModified set to now. Unlike
        /// RoomAddSQL, it does not read back the generated id, so user.id keeps whatever value it
        /// had.
        /// </summary>
        public void FloorInsertSQL(Floor user)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // The empty-name check comes after Open, but returning from inside try still
                    // runs the finally block, so the connection is closed either way. A null name
                    // passes this check and is stored as an empty string.
                    if (user.name == "") return;
                    string query = "INSERT INTO Floors([idBat],[name],[description],[order],[planID],[planID2],[planID3],[planName],[planName2],[planMask],[lastModified],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (@idBat,@name,@description,@order,@planID,@planID2,@planID3,@planName,@planName2,@planMask,@lastModified,@Param1,@Param2,@Param3,@Param4,@Param5);";
                    SqlCommand cmd = new SqlCommand(query);
                    cmd.Parameters.Add("@idBat", SqlDbType.Int).Value = user.idBat;
                    cmd.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name == null ? "" : user.name;
                    cmd.Parameters.Add("@description", SqlDbType.NVarChar, -1).Value = user.description == null ? "" : user.description;
                    cmd.Parameters.Add("@order", SqlDbType.Int).Value = user.order;
                    cmd.Parameters.Add("@planID", SqlDbType.Int).Value = user.planID;
                    cmd.Parameters.Add("@planID2", SqlDbType.Int).Value = user.planID2;
                    cmd.Parameters.Add("@planID3", SqlDbType.Int).Value = user.planID3;
                    // planName, planName2 and planMask are sent as nvarchar parameters of size
                    // 512, unlike the 255 used for the name.
                    cmd.Parameters.Add("@planName", SqlDbType.NVarChar,512).Value = user.planName == null ? "" : user.planName;
                    cmd.Parameters.Add("@planName2", SqlDbType.NVarChar,512).Value = user.planName2 == null ? "" : user.planName2;
                    cmd.Parameters.Add("@planMask", SqlDbType.NVarChar,512).Value = user.planMask == null ? "" : user.planMask;
                    cmd.Parameters.Add("@lastModified", SqlDbType.DateTime).Value = DateTime.Now;
                    cmd.Parameters.Add("@Param1", SqlDbType.NVarChar, -1).Value = user.Param1 == null ? "" : user.Param1;
                    cmd.Parameters.Add("@Param2", SqlDbType.NVarChar, -1).Value = user.Param2 == null ? "" : user.Param2;
                    cmd.Parameters.Add("@Param3", SqlDbType.NVarChar, -1).Value = user.Param3 == null ? "" : user.Param3;
                    cmd.Parameters.Add("@Param4", SqlDbType.NVarChar, -1).Value = user.Param4 == null ? "" : user.Param4;
                    cmd.Parameters.Add("@Param5", SqlDbType.NVarChar, -1).Value = user.Param5 == null ? "" : user.Param5;
                    cmd.Connection = myConnection;
                    cmd.ExecuteNonQuery();
                }
            }
            catch (System.Exception er)
            {
                error = er.Message;
                AjouteDebugSQL("FloorUpdateSQL: error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }
        /// <summary>
        /// Rewrites the Floors row whose compteur equals user.id, on the caller's connection. idBat
        /// is not in the SET list, so an update never moves a floor to another building. Parameters
        /// are added in a different order from the SQL text; SqlClient binds them by name, so the
        /// order does not matter.
        /// </summary>
        public void FloorUpdateSQL(SqlConnection myConnection, Floor user)
        {
            try
            {
                string query = "UPDATE Floors SET Floors.[name]=@name,Floors.[description]=@Description,Floors.[order]=@order,Floors.[planID]=@planID,Floors.[planID2]=@planID2,Floors.[planID3]=@planID3,Floors.[planName]=@planName,Floors.[lastModified]=@lastModified,Floors.[Param1]=@Param1,Floors.[Param2]=@Param2,Floors.[Param3]=@Param3,Floors.[Param4]=@Param4,Floors.[Param5]=@Param5,Floors.[planName2]=@planName2,Floors.[planMask]=@planMask WHERE ((Floors.compteur)=@compteur);";
                AjouteDebugSQL("FloorsUpdateSQL:" + query);
                SqlCommand cmd = new SqlCommand(query);
                cmd.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name == null ? "" : user.name;
                cmd.Parameters.Add("@Description", SqlDbType.NVarChar, -1).Value = user.description == null ? "" : user.description;
                cmd.Parameters.Add("@order", SqlDbType.Int).Value = user.order;
                cmd.Parameters.Add("@planID", SqlDbType.Int).Value = user.planID;
                cmd.Parameters.Add("@planID2", SqlDbType.Int).Value = user.planID2;
                cmd.Parameters.Add("@planID3", SqlDbType.Int).Value = user.planID3;
                cmd.Parameters.Add("@planName", SqlDbType.NVarChar, 512).Value = user.planName == null ? "" : user.planName;
                // Every update refreshes lastModified with the local time, the same column
                // updateLastModifFloorSQL sets on its own.
                cmd.Parameters.Add("@lastModified", SqlDbType.DateTime).Value = DateTime.Now;
                cmd.Parameters.Add("@Param1", SqlDbType.NVarChar, -1).Value = user.Param1 == null ? "" : user.Param1;
                cmd.Parameters.Add("@Param2", SqlDbType.NVarChar, -1).Value = user.Param2 == null ? "" : user.Param2;
                cmd.Parameters.Add("@Param3", SqlDbType.NVarChar, -1).Value = user.Param3 == null ? "" : user.Param3;
                cmd.Parameters.Add("@Param4", SqlDbType.NVarChar, -1).Value = user.Param4 == null ? "" : user.Param4;
                cmd.Parameters.Add("@Param5", SqlDbType.NVarChar, -1).Value = user.Param5 == null ? "" : user.Param5;
                cmd.Parameters.Add("@planName2", SqlDbType.NVarChar, 512).Value = user.planName2 == null ? "" : user.planName2;
                cmd.Parameters.Add("@planMask", SqlDbType.NVarChar, 512).Value = user.planMask == null ? "" : user.planMask;
                // If no row has this compteur, zero rows change and no error is recorded.
                cmd.Parameters.Add("@compteur", SqlDbType.Int).Value = user.id;
                cmd.Connection = myConnection;
                cmd.ExecuteNonQuery();
                cmd.Dispose();
            }
            catch (System.Exception er)
            {
                error = er.Message;
                AjouteDebugSQL("FloorsUpdateSQL error:" + error);
            }
        }
        /// <summary>
        /// Opens a connection from myConnectionString, delegates to FloorDeleteSQL(SqlConnection,
        /// int), and closes the connection in finally whether or not the delete succeeded.
        /// </summary>
        public void FloorDeleteSQL(int id)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    FloorDeleteSQL(myConnection, id);
                }
            }
            catch (System.Exception er)
            {
                error = er.Message;
                AjouteDebugSQL("FloorUpdateSQL: error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }
        /// <summary>
        /// Removes only the Floors row whose compteur equals id. Unlike RoomDeleteSQL, it touches
        /// no other table.
        /// </summary>
        public void FloorDeleteSQL(SqlConnection myConnection, int id)
        {
            try
            {
                string query = "DELETE FROM Floors WHERE (((Floors.compteur)=@id));";
                SqlCommand cmd = new SqlCommand(query);
                cmd.Connection = myConnection;
                cmd.Parameters.Add("@id", SqlDbType.Int).Value = id;
                cmd.ExecuteNonQuery();
                cmd.Dispose();
            }
            catch (System.Exception er)
            {
                error = er.Message;
                AjouteDebugSQL("FloorDeleteSQL: duration of SQL: " + er.Message);
            }
        }
        /// <summary>
        /// Removes every floor of one building: id is compared with Floors.idBat, the same column
        /// getFloorsSQL filters on in mode 0. A building with no floors affects zero rows and
        /// records no error.
        /// </summary>
        public void FloorDeleteAllSQL(SqlConnection myConnection,int id)
        {
            try
            {
                string query = "DELETE FROM Floors WHERE (((Floors.idBat)=@id));";
                SqlCommand cmd = new SqlCommand(query);
                cmd.Connection = myConnection;
                cmd.Parameters.Add("@id", SqlDbType.Int).Value = id;
                cmd.ExecuteNonQuery();
                cmd.Dispose();
            }
            catch (System.Exception er)
            {
                error = er.Message;
                AjouteDebugSQL("FloorDeleteAllSQL error:" + er.Message);
            }
        }
        #endregion
    }
}
