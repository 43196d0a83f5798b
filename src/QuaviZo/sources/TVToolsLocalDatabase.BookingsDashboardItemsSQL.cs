/*
 * Loads, saves and deletes booking records in the bookingElt table, together with the buildings
 * and devices under them, and the items of a dashboard in the ApplicationItems table, through
 * SqlClient. Reads open a connection with myConnectionStringRead and writes use
 * myConnectionString. Methods without a connection parameter open their own, release it in finally
 * and log failures through AjouteDebugSQL, mostly copying the message into the shared error field.
 * The helpers that take a SqlConnection run on one the caller has opened and rethrow, so the full
 * save can chain the booking insert or update and the per-building writes over one connection. New
 * rows are recognised by a zero id and get their key from @@Identity right after the insert, while
 * the modifs flags and deleted-id lists on the objects decide which writes a save performs.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {

        //--------------------------------------------------
        public List<TVTBookingElt> getTVTRoomBookingEltsSQL(int company_ID,int id)
        {
            // Returns either the bookings of a whole company or one booking by its key. The list
            // is filled row by row and returned even when an exception stops the read, so a caller
            // gets an empty or partial list instead of an exception; the error field then carries
            // the message.
            List<TVTBookingElt> lb = new List<TVTBookingElt>();
            SqlConnection myConnection = null;
            try
            {
                // Reads go through the read connection string, while the writes further down use
                // myConnectionString.
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    String selectSQL;
                    // A zero id selects every row of company_ID; any other id selects the one row
                    // whose compteur equals it and ignores company_ID. For example, id 0 with
                    // company 5 returns every booking of company 5 sorted by filename, while id 12
                    // returns at most the row keyed 12.
                    if (id == 0)
                        selectSQL = "SELECT * FROM bookingElt WHERE ((bookingElt.company_ID)=@company_ID) ORDER BY bookingElt.filename;";
                    else
                        selectSQL = "SELECT * FROM bookingElt WHERE ((bookingElt.compteur)=@id) ORDER BY bookingElt.filename;";

                    SqlCommand myCommand1 = new SqlCommand(selectSQL);
                        myCommand1.Connection = myConnection;
                    // The parameter added has to match the name used in the query text chosen
                    // above, so both places branch on id in the same way.
                    if (id == 0)
                        myCommand1.Parameters.Add("@company_ID", SqlDbType.Int).Value = company_ID;
                    else
                        myCommand1.Parameters.Add("@id", SqlDbType.Int).Value = id;
                    SqlDataReader sqlReader1 = myCommand1.ExecuteReader();

                    // One TVTBookingElt is built per row and appended in the filename order the
                    // query returns.
                    while (sqlReader1.Read())
                    {
                        TVTBookingElt ldl = new TVTBookingElt();

                        // Columns are read by position from SELECT *, so the table's column order
                        // must stay as it is: the key at 0, then the same order as the column list
                        // in TVTBookingEltAddSQL, from company_ID at 1 to Param6 at 23. A NULL
                        // column leaves the field at whatever a new TVTBookingElt holds by
                        // default.
                        if (!sqlReader1.IsDBNull(0))
                            ldl.idBElt = sqlReader1.GetInt32(0);

                        if (!sqlReader1.IsDBNull(1))
                            ldl.company_ID = sqlReader1.GetInt32(1);

                        if (!sqlReader1.IsDBNull(2))
                            ldl.filename = sqlReader1.GetString(2);

                        if (!sqlReader1.IsDBNull(3))
                            ldl.mode = sqlReader1.GetInt32(3);
                        if (!sqlReader1.IsDBNull(4))
                            ldl.mode1 = sqlReader1.GetInt32(4);
                        
                        if (!sqlReader1.IsDBNull(5))
                            ldl.Description = sqlReader1.GetString(5);

                        if (!sqlReader1.IsDBNull(6))
                            ldl.nbreJours = sqlReader1.GetInt32(6);
                        if (!sqlReader1.IsDBNull(7))
                            ldl.nbreJours1 = sqlReader1.GetInt32(7);
                        
                        if (!sqlReader1.IsDBNull(8))
                            ldl.url = sqlReader1.GetString(8);
                        
                        if (!sqlReader1.IsDBNull(9))
                            ldl.user = sqlReader1.GetString(9);

                        if (!sqlReader1.IsDBNull(10))
                            ldl.password = sqlReader1.GetString(10);

                        if (!sqlReader1.IsDBNull(11))
                            ldl.logoID = sqlReader1.GetInt32(11);

                        if (!sqlReader1.IsDBNull(12))
                            ldl.logo = sqlReader1.GetString(12);

                        if (!sqlReader1.IsDBNull(13))
                            ldl.calendarNum = sqlReader1.GetInt32(13);
                        
                        if (!sqlReader1.IsDBNull(14))
                            ldl.TVTKeyID = sqlReader1.GetString(14);

                        if (!sqlReader1.IsDBNull(15))
                            ldl.TVTKeyRoomListG = sqlReader1.GetString(15);

                        if (!sqlReader1.IsDBNull(16))
                            ldl.Flags1 = sqlReader1.GetInt32(16);
                        if (!sqlReader1.IsDBNull(17))
                            ldl.Flags2 = sqlReader1.GetInt32(17);

                        if (!sqlReader1.IsDBNull(18))
                            ldl.Param1 = sqlReader1.GetString(18);
                        if (!sqlReader1.IsDBNull(19))
                            ldl.Param2 = sqlReader1.GetString(19);

                        if (!sqlReader1.IsDBNull(20))
                            ldl.Param3 = sqlReader1.GetString(20);
                        if (!sqlReader1.IsDBNull(21))
                            ldl.Param4 = sqlReader1.GetString(21);

                        if (!sqlReader1.IsDBNull(22))
                            ldl.Param5 = sqlReader1.GetString(22);
                        
                        if (!sqlReader1.IsDBNull(23))
                            ldl.Param6 = sqlReader1.GetString(23);

                        lb.Add(ldl);

                    }

                    sqlReader1.Close();
                    sqlReader1.Dispose();
                    myCommand1.Dispose();

                }

            }

            catch (Exception n)
            {
                // The message is kept in the shared error field and logged, and nothing is
                // rethrown, so the rows read before the failure are still returned below.
                error = n.Message;
                //Add to log
                AjouteDebugSQL(error);
            }
            finally
            {
                // This runs on success and on failure alike, so the connection is released even
                // when Open or the read threw. Close is only called while the connection is still
                // open, and Dispose follows either way.
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            return lb;
        }
	
        //--------------------------------------------------
        public void TVTBookingDeleteSQL(int bookingElt)
        {
            // Deletes one booking row by its key and then every building whose Site row points at
            // it, all on one write connection.
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // The booking row is deleted first. Each statement commits by itself, so if
                    // the later site lookup or a building delete throws, the booking is already
                    // gone and the catch below only logs.
                    String selectSQL = "DELETE FROM bookingElt WHERE (((bookingElt.Compteur)=@bookingElt));";
                    SqlCommand myCommand1 = new SqlCommand(selectSQL);
                        myCommand1.Connection = myConnection;
                        myCommand1.Parameters.Add("@bookingElt", SqlDbType.Int).Value = bookingElt;
                        myCommand1.ExecuteNonQuery();
                        myCommand1.Dispose();

                    //supression des batiements 
                        List<int> lid = new List<int>();
                        // The building ids are collected before anything else is deleted. The open
                        // reader holds the connection, and BatimentDeleteSQL is handed the same
                        // connection, so those calls can only run once this reader is closed.
                        selectSQL = "SELECT * FROM Site WHERE ((Site.bookingElt)=@bookingElt);";
                        myCommand1 = new SqlCommand(selectSQL);
                        myCommand1.Connection = myConnection;
                        myCommand1.Parameters.Add("@bookingElt", SqlDbType.Int).Value = bookingElt;
                        SqlDataReader sqlReader1 = myCommand1.ExecuteReader();

                        while (sqlReader1.Read())
                        {
                            int id = 0;

                            // Column 0 of Site is taken as the building key. NULL reads as 0, and
                            // zero ids are skipped, so a row without a key is never passed on for
                            // deletion.
                            if (!sqlReader1.IsDBNull(0))
                                id = sqlReader1.GetInt32(0);

                            if (id != 0)
                                lid.Add(id);

                        }
                        sqlReader1.Close();
                        sqlReader1.Dispose();
                        myCommand1.Dispose();

                        // Each collected id is deleted through BatimentDeleteSQL on the still open
                        // connection. With an empty list nothing more happens.
                        if (lid.Count > 0)
                        {
                            for (int i = 0; i < lid.Count; i++)
                            {
                                BatimentDeleteSQL(myConnection, lid[i]);
                            }
                        }
                }
            }

            catch (Exception n)
            {
                // The error is logged and swallowed, so apart from the error field the caller gets
                // no sign that the delete stopped partway.
                error = n.Message;
                //Add to log
                AjouteDebugSQL("TVTBookingUpdateSQL: error:"+error);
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

        //--------------------------------------------------
        public void TVTBookingUpdateSQL(TVTBookingElt user,int company_ID)
        {
            // Saves a booking and its building tree over one connection. It chooses insert or
            // update from idBElt and, further down, from each child's id and modifs flag.
            SqlConnection myConnection = null;
            // This is logged before the connection is opened, so it appears even when opening
            // fails.
            AjouteDebugSQL("TVTBookingUpdateSQL: "+user.filename);

            try
            {
                
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    
                    myConnection.Open();

                    //si c'est un add
                    if (user.idBElt == 0)
                    {
                        // This call logs its own errors and throws them on, so when the insert
                        // fails the buildings are not saved and modifs stays set.
                        TVTBookingEltAddSQL(myConnection, user,company_ID);
                        // When this line runs, the insert has already written the new key into
                        // user.idBElt, so the buildings saved next are handed a booking that
                        // carries its database id.
                        user.modifs = false;

                        // For a new booking, all buildings go through the single BatimentAddAllSQL
                        // call. The per-building loop and the deleteBatiments list below are only
                        // used for an existing booking.
                        if (user.Batiments != null && user.Batiments.Count > 0)
                        {
                            // BatimentAddAllSQL receives the whole booking, now carrying its new
                            // idBElt, rather than one building at a time.
                            BatimentAddAllSQL(myConnection, user);
                        }
                    }
                    else
                    {

                        // An existing booking row is rewritten only when modifs is set. When the
                        // flag is clear, the save goes straight to the buildings.
                        if (user.modifs)
                        {
                            TVTBookingEltUpdateSQL(myConnection, user);
                            user.modifs = false;
                        }

                        //Update battiments
                        if (user.Batiments != null && user.Batiments.Count > 0)
                        {
                            // Example walk: booking 7 holds building 3, whose modifs flag is
                            // false, with one room of id 0 and deletedRooms [9]. Building 3 is not
                            // rewritten, the room gets site 3 and is added, then room 9 is deleted
                            // and deletedRooms is replaced by an empty list.
                            for (int i=0;i< user.Batiments.Count ;i++)
                            {
                                Batiment b = user.Batiments[i];

                                // Each building is logged before its writes, so the debug log
                                // shows which building was reached if a later write fails.
                                AjouteDebugSQL("TVTBookingUpdateSQL bat: id=" + b.id + " name=" + b.name + " modifs=" + b.modifs+" param1="+b.Param1);
                                // on cree 
                                if (b.id == 0)
                                {
                                    // A new building is added with the booking key user.idBElt as
                                    // its parent. Its rooms, floors, sensors and IPX800s are not
                                    // walked by this loop in this branch.
                                    BatimentAddSQL(myConnection, b, user.idBElt);
                                    b.modifs = false;
                                }
                                else
                                {
                                    //si modif du battiment 
                                    if (b.modifs)
                                    {
                                        // The building row is rewritten only when its own modifs
                                        // flag is set. Its child lists below are processed whether
                                        // or not it was.
                                        BatimentUpdateSQL(myConnection, b);
                                        b.modifs = false;
                                    }
                                    //ENDIF
                                    //UPDATE ROOMS
                                    if (b.Rooms != null && b.Rooms.Count > 0)
                                    {
                                        // A room with id 0 is new and gets b.id as its building
                                        // key before the add. Floors (idBat), sensors (batID) and
                                        // IPX800s (batimentId) below repeat the pattern, each type
                                        // with its own field name for the parent key.
                                        for (int j = 0; j < b.Rooms.Count; j++)
                                        {
                                            Room r = b.Rooms[j];
                                            // add
                                            if (r.id == 0)
                                            {
                                                r.modifs = false;
                                                r.site = b.id;
                                                RoomAddSQL(myConnection, r);
                                            }
                                            else
                                            {
                                                // An existing room is written only when it is
                                                // flagged as modified; an unflagged room causes no
                                                // database call.
                                                if (r.modifs)
                                                {
                                                    r.modifs = false;
                                                    RoomUpdateSQL(myConnection, r);
                                                }
                                            }
                                        }
                                    }
                                    //ENDIF
                                    //delete
                                    if (b.deletedRessources.Count > 0)
                                    {
                                        // The deleted-id lists are read without a null check. For
                                        // an existing building, deletedRessources, deletedRooms,
                                        // deletedFloors, deletedCapteurs and deletedIPX800s must
                                        // therefore not be null; a null one throws into the outer
                                        // catch and stops the rest of the save.
                                        for (int k = 0; k < b.deletedRessources.Count; k++)
                                            ressourcesDeleteSQL(myConnection, b.deletedRessources[k]);
                                        // The list is replaced only after every id in it was
                                        // deleted, so a later save does not send the same deletes
                                        // again. If one delete throws, the list keeps all its ids.
                                        b.deletedRessources = new List<int>();
                                    }
                                    // Room deletions run after the room adds and updates of the
                                    // same building, and the list is reset in the same way.
                                    if (b.deletedRooms.Count > 0)
                                    {
                                        for (int k = 0; k < b.deletedRooms.Count; k++)
                                            RoomDeleteSQL(myConnection, b.deletedRooms[k]);
                                        b.deletedRooms = new List<int>();
                                    }

                                    //UPDATE FLOORS
                                    if (b.Floors != null && b.Floors.Count > 0)
                                    {
                                        // Floors follow the room pattern: a new floor takes b.id
                                        // in idBat before FloorAddSQL, and an existing floor is
                                        // rewritten only when modified.
                                        for (int j = 0; j < b.Floors.Count; j++)
                                        {
                                            Floor r = b.Floors[j];
                                            // add
                                            if (r.id == 0)
                                            {
                                                r.modifs = false;
                                                r.idBat = b.id;
                                                FloorAddSQL(myConnection, r);
                                            }
                                            else
                                            {
                                                if (r.modifs)
                                                {
                                                    r.modifs = false;
                                                    FloorUpdateSQL(myConnection, r);
                                                }
                                            }
                                        }
                                    }
                                    //ENDIF
                                    if (b.deletedFloors.Count > 0)
                                    {
                                            for (int k = 0; k < b.deletedFloors.Count; k++)
                                                FloorDeleteSQL(myConnection, b.deletedFloors[k]);
                                            b.deletedFloors = new List<int>();
                                    }
                                    //UPDATE CAPTEURS
                                    if (b.capteurs != null && b.capteurs.Count > 0)
                                    {
                                        // Sensors carry the building key in batID. New ones are
                                        // added and modified ones are updated, as for rooms.
                                        for (int j = 0; j < b.capteurs.Count; j++)
                                        {
                                            capteur r = b.capteurs[j];
                                            // add
                                            if (r.id == 0)
                                            {
                                                r.modifs = false;
                                                r.batID = b.id;
                                                capteurAddSQL(myConnection, r);
                                            }
                                            else
                                            {
                                                if (r.modifs)
                                                {
                                                    r.modifs = false;
                                                    capteurUpdateSQL(myConnection, r);
                                                }
                                            }
                                        }
                                    }
                                    //ENDIF
                                    //CAPTEURS
                                    if (b.deletedCapteurs.Count > 0)
                                    {
                                        for (int k=0;k< b.deletedCapteurs.Count;k++)
                                                capteurDeleteSQL(myConnection, b.deletedCapteurs[k]);
                                        b.deletedCapteurs = new List<int>();
                                    }

                                    //UPdate End ipx800s
                                    if (b.IPX800s != null && b.IPX800s.Count > 0)
                                    {
                                        // IPX800 entries carry the building key in batimentId and
                                        // follow the same add-or-update rule.
                                        for (int j = 0; j < b.IPX800s.Count; j++)
                                        {
                                            IPX800 r = b.IPX800s[j];
                                            // add
                                            if (r.id == 0)
                                            {
                                                r.modifs = false;
                                                r.batimentId = b.id;
                                                IPX800AddSQL(myConnection, r);
                                            }
                                            else
                                            {
                                                if (r.modifs)
                                                {
                                                    r.modifs = false;
                                                    IPX800UpdateSQL(myConnection, r);
                                                }
                                            }
                                        }
                                    }
                                    //ENDIF
                                    if (b.deletedIPX800s.Count > 0)
                                    {
                                        for (int k = 0; k < b.deletedIPX800s.Count; k++)
                                            IPX800DeleteSQL(myConnection, b.deletedIPX800s[k]);
                                        b.deletedIPX800s = new List<int>();
                                    }
                                    //ENDIF

                                }
                                //endif creation
                            }
                    }
                        //ENDIF update bat

                        //DELETE BAT
                        if ((user.deleteBatiments!= null) && (user.deleteBatiments.Count > 0))
                        {
                            // Buildings removed from the booking are deleted by id last, after all
                            // kept buildings were saved. This method does not empty the list.
                            for (int i = 0; i < user.deleteBatiments.Count; i++)
                                BatimentDeleteSQL(myConnection, user.deleteBatiments[i]);
                        }
                        //ENDIF
                    }
                }
            }
            catch (Exception n)
            {
                // One catch covers the whole tree, so a failure anywhere stops the remaining
                // writes. Writes already made stay in the database, because each statement commits
                // by itself.
                error = n.Message;
                //Add to log
                AjouteDebugSQL("TVTBookingUpdateSQL: error:" + error);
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

        //--------------------------------------------------
        public void TVTBookingUpdateSQL(TVTBookingElt user)
        {
            // Rewrites only the booking row, without touching buildings or the modifs flag. Unlike
            // the other methods here, the error message is kept in the local res, not in the
            // shared error field.
            SqlConnection myConnection = null;
            
            string res = "";

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // There is no modifs check here, so the row is written on every call.
                    TVTBookingEltUpdateSQL(myConnection, user);
                }
            }
            catch (Exception n)
            {
                res = n.Message;
                //Add to log
                AjouteDebugSQL("TVTBookingUpdateSQL: error:" + res);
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

        //--------------------------------------------------
        public void TVTBookingEltUpdateSQL(SqlConnection myConnection, TVTBookingElt user)
        {
            // This runs on a connection the caller has already opened. It logs its own errors and
            // throws them on, so a failed update leaves the caller's modifs flag set.
            try
            {
                // The SET list covers every column except company_ID and the key, so an update
                // never moves a booking to another company. The WHERE matches Compteur against
                // idBElt, and an id with no row simply updates nothing without an error.
                String selectSQL = "UPDATE bookingElt SET bookingElt.[filename]=@filename,bookingElt.[mode]=@mode,bookingElt.[mode1]=@mode1,bookingElt.[Description]=@Description,bookingElt.[nbreJours]=@nbreJours,bookingElt.[nbreJours1]=@nbreJours1,bookingElt.[url]=@url,bookingElt.[user]=@user,bookingElt.[password]=@password,bookingElt.[logoID]=@logoID,bookingElt.[logo]=@logo,bookingElt.[calendarNum]=@calendarNum,bookingElt.[TVTKeyID]=@TVTKeyID,bookingElt.[TVTKeyRoomListG]=@TVTKeyRoomListG,bookingElt.[Flags1]=@Flags1,bookingElt.[Flags2]=@Flags2,bookingElt.[Param1]=@Param1,bookingElt.[Param2]=@Param2,bookingElt.[Param3]=@Param3,bookingElt.[Param4]=@Param4,bookingElt.[Param5]=@Param5,bookingElt.[Param6]=@Param6 WHERE ((bookingElt.Compteur)=@idBElt);";

                // Only the statement text with its parameter names is logged, not the values.
                AjouteDebugSQL("TVTBookingEltUpdate:" + selectSQL);
                SqlCommand myCommand1 = new SqlCommand(selectSQL);

                // Null strings are sent as empty strings, so these columns receive '' rather than
                // NULL, and a later read gives "" back instead of leaving the field unset.
                myCommand1.Parameters.Add("@filename", SqlDbType.NVarChar, 255).Value = user.filename ?? "";
                myCommand1.Parameters.Add("@mode", SqlDbType.Int).Value = user.mode;
                myCommand1.Parameters.Add("@mode1", SqlDbType.Int).Value = user.mode1;

                // Size -1 sends the value as nvarchar(max). The parameters sized 255 are sent as
                // nvarchar(255).
                myCommand1.Parameters.Add("@Description", SqlDbType.NVarChar, -1).Value = user.Description ?? "";
                myCommand1.Parameters.Add("@nbreJours", SqlDbType.Int).Value = user.nbreJours;
                myCommand1.Parameters.Add("@nbreJours1", SqlDbType.Int).Value = user.nbreJours1;

                myCommand1.Parameters.Add("@url", SqlDbType.NVarChar, 255).Value = user.url ?? "";
                myCommand1.Parameters.Add("@user", SqlDbType.NVarChar, 255).Value = user.user ?? "";
                myCommand1.Parameters.Add("@password", SqlDbType.NVarChar, 255).Value = user.password ?? "";
                myCommand1.Parameters.Add("@logoID", SqlDbType.Int).Value = user.logoID;
                myCommand1.Parameters.Add("@logo", SqlDbType.NVarChar, 255).Value = user.logo ?? "";
                myCommand1.Parameters.Add("@calendarNum", SqlDbType.Int).Value = user.calendarNum;

                myCommand1.Parameters.Add("@TVTKeyID", SqlDbType.NVarChar, 255).Value = user.TVTKeyID ?? "";
                myCommand1.Parameters.Add("@TVTKeyRoomListG", SqlDbType.NVarChar, 255).Value = user.TVTKeyRoomListG ?? "";
                myCommand1.Parameters.Add("@Flags1", SqlDbType.Int).Value = user.Flags1;
                myCommand1.Parameters.Add("@Flags2", SqlDbType.Int).Value = user.Flags2;

                myCommand1.Parameters.Add("@Param1", SqlDbType.NVarChar, -1).Value = user.Param1 ?? "";
                myCommand1.Parameters.Add("@Param2", SqlDbType.NVarChar, -1).Value = user.Param2 ?? "";
                myCommand1.Parameters.Add("@Param3", SqlDbType.NVarChar, -1).Value = user.Param3 ?? "";
                myCommand1.Parameters.Add("@Param4", SqlDbType.NVarChar, -1).Value =  user.Param4 ?? "";
                myCommand1.Parameters.Add("@Param5", SqlDbType.NVarChar, -1).Value = user.Param5 ?? "";
                // Param6 is the only column sent as Text.
                myCommand1.Parameters.Add("@Param6", SqlDbType.Text).Value = user.Param6 ?? "";

                // The key parameter is added last, but SQL Server matches parameters by name, so
                // the order of the Add calls does not affect the statement.
                myCommand1.Parameters.Add("@idBElt", SqlDbType.Int).Value = user.idBElt;

                // The connection belongs to the caller, who opens and closes it, so this method
                // only disposes its command.
                myCommand1.Connection = myConnection;
                myCommand1.ExecuteNonQuery();
                myCommand1.Dispose();

            }
            catch (Exception n)
            {
                // The message is stored and logged here, and the rethrow lets the caller's catch
                // log it again. A failure therefore shows twice in the log, once from here and
                // once from the caller.
                error = n.Message;
                //Add to log
                AjouteDebugSQL("TVTBookingEltUpdate: error:" + error);
                throw;
            }

        }


        //--------------------------------------------------
        public void TVTBookingEltDelete1SQL(ref SqlConnection myConnection,int id, int dirType)
        {
        }

        //--------------------------------------------------
        public void TVTBookingEltAddSQL(SqlConnection myConnection,TVTBookingElt user,int company_ID)
        {
            try
            {
                // Inserts every column except the identity key. company_ID comes from the
                // argument, not from the object, so the row belongs to whichever company the
                // caller passes.
                String selectSQL = "INSERT INTO bookingElt([company_ID],[filename],[mode],[mode1],[Description],[nbreJours],[nbreJours1],[url],[user],[password],[logoID],[logo],[calendarNum],[TVTKeyID],[TVTKeyRoomListG],[Flags1],[Flags2],[Param1],[Param2],[Param3],[Param4],[Param5],[Param6]) VALUES (@company_ID,@filename,@mode,@mode1,@Description,@nbreJours,@nbreJours1,@url,@user,@password,@logoID,@logo,@calendarNum,@TVTKeyID,@TVTKeyRoomListG,@Flags1,@Flags2,@Param1,@Param2,@Param3,@Param4,@Param5,@Param6);";

                SqlCommand myCommand1 = new SqlCommand(selectSQL);

                myCommand1.Parameters.Add("@company_ID", SqlDbType.Int).Value = company_ID;
                myCommand1.Parameters.Add("@filename", SqlDbType.NVarChar, 255).Value = user.filename ?? "";
                myCommand1.Parameters.Add("@mode", SqlDbType.Int).Value = user.mode;
                myCommand1.Parameters.Add("@mode1", SqlDbType.Int).Value = user.mode1;

                myCommand1.Parameters.Add("@Description", SqlDbType.NVarChar, -1).Value = user.Description ?? "";
                myCommand1.Parameters.Add("@nbreJours", SqlDbType.Int).Value = user.nbreJours;
                myCommand1.Parameters.Add("@nbreJours1", SqlDbType.Int).Value = user.nbreJours1;

                myCommand1.Parameters.Add("@url", SqlDbType.NVarChar, 255).Value = user.url ?? "";
                myCommand1.Parameters.Add("@user", SqlDbType.NVarChar, 255).Value = user.user ?? "";

                myCommand1.Parameters.Add("@password", SqlDbType.NVarChar, 255).Value = user.password ?? "";
                myCommand1.Parameters.Add("@logoID", SqlDbType.Int).Value = user.logoID;
                myCommand1.Parameters.Add("@logo", SqlDbType.NVarChar, 255).Value = user.logo ?? "";
                myCommand1.Parameters.Add("@calendarNum", SqlDbType.Int).Value = user.calendarNum;

                myCommand1.Parameters.Add("@TVTKeyID", SqlDbType.NVarChar, 255).Value = user.TVTKeyID ?? "";
                myCommand1.Parameters.Add("@TVTKeyRoomListG", SqlDbType.NVarChar, 255).Value = user.TVTKeyRoomListG ?? "";
                myCommand1.Parameters.Add("@Flags1", SqlDbType.Int).Value = user.Flags1;
                myCommand1.Parameters.Add("@Flags2", SqlDbType.Int).Value = user.Flags2;

                myCommand1.Parameters.Add("@Param1", SqlDbType.NVarChar, -1).Value = user.Param1 ?? "";
                myCommand1.Parameters.Add("@Param2", SqlDbType.NVarChar, -1).Value = user.Param2 ?? "";
                myCommand1.Parameters.Add("@Param3", SqlDbType.NVarChar, -1).Value = user.Param3 ?? "";
                myCommand1.Parameters.Add("@Param4", SqlDbType.NVarChar, -1).Value = user.Param4 ?? "";
                myCommand1.Parameters.Add("@Param5", SqlDbType.NVarChar, -1).Value = user.Param5 ?? "";
                // Param6 is sent as Text, unlike Param1 to Param5.
                myCommand1.Parameters.Add("@Param6", SqlDbType.Text).Value = user.Param6 ?? "";

                myCommand1.Connection = myConnection;
                myCommand1.ExecuteNonQuery();

                // Reusing the same command on the same connection right after the insert makes
                // @@Identity return the key that insert generated. The insert parameters stay
                // attached, but the new text does not use them.
                selectSQL = "Select @@Identity";
                myCommand1.CommandText = selectSQL;
                // ExecuteScalar returns the identity as a numeric object, and Convert.ToInt32
                // turns it into the int key written back into user.idBElt. Once this key is set, a
                // later save of the same object takes the update path instead of inserting again.
                user.idBElt = Convert.ToInt32(myCommand1.ExecuteScalar());
                myCommand1.Dispose();
            }
            catch (Exception n)
            {
                // The message is logged here and rethrown. Since the failure comes before the
                // assignment above, idBElt is still zero.
                error = n.Message;
                AjouteDebugSQL("TVTBookingEltAddSQL error: " + n.Message);
                throw;
            }
        }

        //--------------------------------------------------
        public  List<TVTDashboardItem> getTVTDashboardItemListSQL(int dashboard)
        {
            // Returns the items of one dashboard sorted by order1. As with the booking read, a
            // failure ends the read and returns the items gathered so far, with the message in
            // error.
            List<TVTDashboardItem> lb = new List<TVTDashboardItem>();
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                        String selectSQL = "SELECT * FROM ApplicationItems WHERE ((ApplicationItems.dashboard)=@dashboard) ORDER BY ApplicationItems.order1;";

                        SqlCommand myCommand1 = new SqlCommand(selectSQL);
                            myCommand1.Connection = myConnection;
                            myCommand1.Parameters.Add("@dashboard", SqlDbType.Int).Value = dashboard;
                        
                        SqlDataReader sqlReader1 = myCommand1.ExecuteReader();

                        while (sqlReader1.Read())
                        {
                            TVTDashboardItem ldl = new TVTDashboardItem();

                                // Column positions follow the insert column list used below: the
                                // key at 0, then dashboard, type1, mid, order1, name, and Param1
                                // to Param5 ending at 10. The database columns type1 and order1
                                // land in the fields type and order.
                                if (!sqlReader1.IsDBNull(0))
                                    ldl.compteur = sqlReader1.GetInt32(0);

                                if (!sqlReader1.IsDBNull(1))
                                    ldl.dashboard = sqlReader1.GetInt32(1);

                                if (!sqlReader1.IsDBNull(2))
                                    ldl.type = sqlReader1.GetInt32(2);

                                if (!sqlReader1.IsDBNull(3))
                                    ldl.mid = sqlReader1.GetInt32(3);

                                if (!sqlReader1.IsDBNull(4))
                                    ldl.order = sqlReader1.GetInt32(4);

                                if (!sqlReader1.IsDBNull(5))
                                    ldl.name = sqlReader1.GetString(5);

                                if (!sqlReader1.IsDBNull(6))
                                    ldl.Param1 = sqlReader1.GetString(6);

                                if (!sqlReader1.IsDBNull(7))
                                    ldl.Param2 = sqlReader1.GetString(7);

                                if (!sqlReader1.IsDBNull(8))
                                    ldl.Param3 = sqlReader1.GetString(8);

                                if (!sqlReader1.IsDBNull(9))
                                    ldl.Param4 = sqlReader1.GetString(9);

                                if (!sqlReader1.IsDBNull(10))
                                    ldl.Param5 = sqlReader1.GetString(10);
                            
                            lb.Add(ldl);

                        }

                        sqlReader1.Close();
                        sqlReader1.Dispose();
                        myCommand1.Dispose();
    
                }
            }

            catch (Exception n)
            {
                // The failure is logged and swallowed, and the list returned below may be partial.
                error = n.Message;
                //Add to log
                AjouteDebugSQL("getTVTDashboardList: error=" + error);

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
            return lb;
        }

        //--------------------------------------------------
        public void TVTDashboardItemsUpdateSQL(TVTDashboardItem user)
        {
            // Updates one dashboard item by compteur on its own connection. The owning dashboard
            // is not in the SET list, so an item cannot be moved to another dashboard this way,
            // and a compteur of 0, or one with no row, changes nothing.
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string selectSQL = "UPDATE ApplicationItems SET ApplicationItems.[name]=@name,ApplicationItems.[type1]=@type1,ApplicationItems.[mid]=@mid,ApplicationItems.[order1]=@order1,ApplicationItems.[Param1]=@Param1,ApplicationItems.[Param2]=@Param2,ApplicationItems.[Param3]=@Param3,ApplicationItems.[Param4]=@Param4,ApplicationItems.[Param5]=@Param5 WHERE ((ApplicationItems.Compteur)=@compteur);";

                    AjouteDebugSQL("TVTDashboardItemUpdate:" + selectSQL);
                    SqlCommand myCommand1 = new SqlCommand(selectSQL);

                    // Null text is sent as '', as in the booking writes.
                    myCommand1.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name ?? "";
                    myCommand1.Parameters.Add("@type1", SqlDbType.Int).Value = user.type;
                    myCommand1.Parameters.Add("@mid", SqlDbType.Int).Value = user.mid;
                    myCommand1.Parameters.Add("@order1", SqlDbType.Int).Value = user.order;

                    myCommand1.Parameters.Add("@Param1", SqlDbType.NVarChar, -1).Value = user.Param1 ?? "";
                    myCommand1.Parameters.Add("@Param2", SqlDbType.NVarChar, -1).Value = user.Param2 ?? "";
                    myCommand1.Parameters.Add("@Param3", SqlDbType.NVarChar, -1).Value = user.Param3 ?? "";
                    myCommand1.Parameters.Add("@Param4", SqlDbType.NVarChar, -1).Value = user.Param4 ?? "";
                    myCommand1.Parameters.Add("@Param5", SqlDbType.NVarChar, -1).Value = user.Param5 ?? "";

                    myCommand1.Parameters.Add("@compteur", SqlDbType.Int).Value = user.compteur;

                    myCommand1.Connection = myConnection;
                    myCommand1.ExecuteNonQuery();
                    myCommand1.Dispose();

                }

            }
            catch (Exception n)
            {
                // The failure is only logged; the caller has no return value to test.
                error = n.Message;
                //Add to log
                AjouteDebugSQL("TVTDashboardUpdate error:" + error);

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

        //--------------------------------------------------
        public bool TVTDashboardItemsUpdateAllSQL(TVTDashboard dashboard)
        {
            // Saves a whole dashboard over one connection. Items with compteur 0 are inserted and
            // the others updated, then the items listed in ldiD are deleted.
            SqlConnection myConnection = null;
            // r turns true only when at least one insert ran; updates and deletes never set it.
            // Example: if ldi holds items with compteur 0 and 15, the first is inserted and given
            // its new key, r becomes true, and the second is updated. With only item 15, r stays
            // false even though the update succeeded.
            bool r=false;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    //ajoute
                    if (dashboard.ldi != null)
                    if (dashboard.ldi.Count > 0)
                    {
                        // A null or empty ldi skips straight to the deletions.
                        for (int i=0; i < dashboard.ldi.Count; i++)
                        {
                            TVTDashboardItem ldi = dashboard.ldi[i];
                            string selectSQL;
                            SqlCommand myCommand1;
                            // insert
                            if (ldi.compteur == 0)
                            {
                                selectSQL = "INSERT INTO ApplicationItems([dashboard],[type1],[mid],[order1],[name],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (@dashboard,@type1,@mid,@order1,@name,@Param1,@Param2,@Param3,@Param4,@Param5);";

                                myCommand1 = new SqlCommand(selectSQL);

                                // The inserted dashboard value comes from the item's own dashboard
                                // field, not from the TVTDashboard passed in, so each new item
                                // must already carry its dashboard id.
                                myCommand1.Parameters.Add("@dashboard", SqlDbType.Int).Value = ldi.dashboard;
                                myCommand1.Parameters.Add("@type1", SqlDbType.Int).Value = ldi.type;
                                
                                myCommand1.Parameters.Add("@mid", SqlDbType.Int).Value = ldi.mid;
                                myCommand1.Parameters.Add("@order1", SqlDbType.Int).Value = ldi.order;
                                
                                myCommand1.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = ldi.name ?? "";
                                myCommand1.Parameters.Add("@Param1", SqlDbType.NVarChar, -1).Value = ldi.Param1 ?? "";
                                myCommand1.Parameters.Add("@Param2", SqlDbType.NVarChar, -1).Value = ldi.Param2 ?? "";
                                myCommand1.Parameters.Add("@Param3", SqlDbType.NVarChar, -1).Value = ldi.Param3 ?? "";
                                myCommand1.Parameters.Add("@Param4", SqlDbType.NVarChar, -1).Value = ldi.Param4 ?? "";
                                myCommand1.Parameters.Add("@Param5", SqlDbType.NVarChar, -1).Value = ldi.Param5 ?? "";
                                
                                myCommand1.Connection = myConnection;
                                myCommand1.ExecuteNonQuery();

                                // This is the same identity step as the booking insert. The new
                                // key is written back to compteur, so saving the same dashboard
                                // again updates the item instead of inserting a copy.
                                selectSQL = "Select @@Identity";
                                myCommand1.CommandText = selectSQL;
                                ldi.compteur = Convert.ToInt32(myCommand1.ExecuteScalar());
                                myCommand1.Dispose();

                                r = true;
                            }
                            // update
                            else
                            {
                                // This is the same statement as TVTDashboardItemsUpdateSQL, but it
                                // runs on this shared connection instead of opening a new one.
                                selectSQL = "UPDATE ApplicationItems SET ApplicationItems.[name]=@name,ApplicationItems.[type1]=@type1,ApplicationItems.[mid]=@mid,ApplicationItems.[order1]=@order1,ApplicationItems.[Param1]=@Param1,ApplicationItems.[Param2]=@Param2,ApplicationItems.[Param3]=@Param3,ApplicationItems.[Param4]=@Param4,ApplicationItems.[Param5]=@Param5 WHERE ((ApplicationItems.Compteur)=@compteur);";

                                AjouteDebugSQL("TVTDashboardItemUpdate:" + selectSQL);
                                myCommand1 = new SqlCommand(selectSQL);

                                myCommand1.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = ldi.name ?? "";
                                myCommand1.Parameters.Add("@type1", SqlDbType.Int).Value = ldi.type;
                                myCommand1.Parameters.Add("@mid", SqlDbType.Int).Value = ldi.mid;
                                myCommand1.Parameters.Add("@order1", SqlDbType.Int).Value = ldi.order;

                                myCommand1.Parameters.Add("@Param1", SqlDbType.NVarChar, -1).Value = ldi.Param1 ?? "";
                                myCommand1.Parameters.Add("@Param2", SqlDbType.NVarChar, -1).Value = ldi.Param2 ?? "";
                                myCommand1.Parameters.Add("@Param3", SqlDbType.NVarChar, -1).Value = ldi.Param3 ?? "";
                                myCommand1.Parameters.Add("@Param4", SqlDbType.NVarChar, -1).Value = ldi.Param4 ?? "";
                                myCommand1.Parameters.Add("@Param5", SqlDbType.NVarChar, -1).Value = ldi.Param5 ?? "";

                                myCommand1.Parameters.Add("@compteur", SqlDbType.Int).Value = ldi.compteur;

                                myCommand1.Connection = myConnection;
                                myCommand1.ExecuteNonQuery();
                                myCommand1.Dispose();
                            }

                        }

                    }
                    //supprr
                    if (dashboard.ldiD != null)
                    if (dashboard.ldiD.Count > 0)
                    {
                        // Deletions run by compteur after all inserts and updates, and an entry
                        // with compteur 0 matches no row. This method leaves ldiD unchanged.
                        for (int i = 0; i < dashboard.ldiD.Count; i++)
                        {
                            TVTDashboardItem user = dashboard.ldiD[i];

                            string selectSQL = "DELETE FROM ApplicationItems WHERE (((ApplicationItems.compteur)=@compteur));";
                            SqlCommand myCommand1 = new SqlCommand(selectSQL);
                            myCommand1.Connection = myConnection;

                            myCommand1.Parameters.Add("@compteur", SqlDbType.Int).Value = user.compteur;
                            myCommand1.ExecuteNonQuery();
                            myCommand1.Dispose();
                        }

                        }
                }
            }
            catch (Exception n)
            {
                // An exception stops the remaining items, but the method still returns r, so true
                // can also mean that some inserts happened before a failure.
                error = n.Message;
                //Add to log
                AjouteDebugSQL("TVTDashboardItemsUpdateAllCE error:" + error);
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
            return r;
        }

    }
}
