/*
 * Reads, writes and deletes rows of the Site table through SqlClient and turns them into Batiment
 * objects that carry their resources, IPX800 rows, sensors, rooms and floors. All reading goes
 * through getBatimentSQL. It fills each Batiment from one row and loads resources on its
 * still-open connection. After closing that connection it loads the other child lists and links
 * sensors to rooms by roomID. Most writers come in pairs: a public method that opens, closes and
 * disposes its own connection, and a ...1 or overloaded method that runs the command on a
 * connection the caller has already opened, so several writes can share one. Exceptions raised
 * inside their try blocks are caught and the message is copied into the shared error field, and
 * most catch blocks also pass it to AjouteDebugSQL. A failure therefore shows up there, as a zero
 * id or as a false result, rather than as an exception.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.Data;
using System.Data.Sql;
using System.Data.SqlTypes;
using System.Data.SqlClient;
using QuaviZo.sources;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// When mode is 0, returns the sites of one booking element, sorted by name. For any other
        /// mode it returns the Site rows whose compteur equals the argument, so the same int is
        /// either a booking element id or a site key. Example: getBatimentSQL(12, 0) returns every
        /// Site with bookingElt 12, while getBatimentSQL(12, 1) returns Site rows with compteur 12.
        /// If anything throws, the list built so far is still returned, but without the child lists
        /// that are loaded after the connection closes.
        /// </summary>
        public List<Batiment> getBatimentSQL(int bookingElt, int mode)
        {
            List<Batiment> myList = new List<Batiment>();

            SqlConnection myConnection = null;
            // pasd becomes true only after the read and the resource loading have both finished.
            // It gates the second phase, so a failed read does not trigger the remaining child
            // queries.
            Boolean pasd = false;
            try
            {
                // Reads and most updates use myConnectionStringRead, while BatimentInsertSQL and
                // BatimentUpdateAllSQL open theirs with myConnectionString.
                myConnection = new SqlConnection(myConnectionStringRead);

                if (myConnection != null)
                {
                    myConnection.Open();

                    string SqlCmdText;
                    if (mode == 0)
                        SqlCmdText = "SELECT * FROM Site WHERE ((Site.bookingElt)=@bookingElt) ORDER BY Site.name;";
                    else
                        SqlCmdText = "SELECT * FROM Site WHERE ((Site.compteur)=@bookingElt);";


                    SqlCommand myCommand = new SqlCommand(SqlCmdText);
                    myCommand.Connection = myConnection;
                    myCommand.Parameters.Add("@bookingElt", SqlDbType.Int).Value = bookingElt;

                    SqlDataReader reader = myCommand.ExecuteReader();

                    while (reader.Read())
                    {
                        // Columns are read by ordinal from SELECT *, so this mapping depends on
                        // the physical column order of Site: 0 id, 1 bookingElt, 2 name, and so on
                        // up to 14 lastModifiedEvent. Adding or reordering table columns shifts
                        // every later field, and a type mismatch makes the Get call throw into the
                        // catch. A NULL column leaves that field at whatever the Batiment
                        // constructor set.
                        Batiment d = new Batiment();

                        if (!reader.IsDBNull(0))
                            d.id = reader.GetInt32(0);
                        if (!reader.IsDBNull(1))
                            d.bookingElt = reader.GetInt32(1);
                        if (!reader.IsDBNull(2))
                            d.name = reader.GetString(2);
                        if (!reader.IsDBNull(3))
                            d.description = reader.GetString(3);
                        if (!reader.IsDBNull(4))
                            d.Flags1 = reader.GetInt32(4);
                        if (!reader.IsDBNull(5))
                            d.Flags2 = reader.GetInt32(5);

                        if (!reader.IsDBNull(6))
                            d.Param1 = reader.GetString(6);
                        if (!reader.IsDBNull(7))
                            d.Param2 = reader.GetString(7);

                        if (!reader.IsDBNull(8))
                            d.Param3 = reader.GetString(8);
                        if (!reader.IsDBNull(9))
                            d.Param4 = reader.GetString(9);

                        if (!reader.IsDBNull(10))
                            d.Param5 = reader.GetString(10);

                        if (!reader.IsDBNull(11))
                            d.capteurLastModified = reader.GetDateTime(11);

                        if (!reader.IsDBNull(12))
                            d.ubeeState = reader.GetInt32(12);
                        if (!reader.IsDBNull(13))
                            d.ubeeStateLastModified = reader.GetDateTime(13);

                        if (!reader.IsDBNull(14))
                            d.lastModifiedEvent = reader.GetDateTime(14);


                        myList.Add(d);
                    }

                    // The reader must be closed before this connection runs another command,
                    // because a SqlConnection allows only one open reader unless MARS is enabled,
                    // and getressourcesSQL below reuses the connection.
                    reader.Close();
                    reader.Dispose();


                    myCommand.Dispose();

                    if (myList != null && myList.Count > 0)
                    {
                        for (int i = 0; i < myList.Count; i++)
                        {
                            // Resources are loaded on the connection that is still open, with type
                            // 2. This is the same type value that BatimentDeleteSQL passes to
                            // ressourcesDeleteAllSQL when it removes a site.
                            myList[i].ressources = getressourcesSQL(myConnection, myList[i].id, 2, 0);
                        }
                    }

                    pasd = true;
                }

            }
            catch (System.Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("getBatimentCE: error=" + error);
            }

            finally
            {
                // finally runs on success and on failure. It closes the connection only if it is
                // open and then disposes it, so a failed Open still releases the object.
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();

                    myConnection.Dispose();
                }
            }

            // Second phase, run after the connection is closed: for each site, the IPX800 rows,
            // sensors, rooms and floors are fetched by passing only the site id and 0.
            if (pasd && myList != null && myList.Count > 0)
            {

                for (int i = 0; i < myList.Count; i++)
                {
                    myList[i].IPX800s = getIPX800SQL(myList[i].id, 0);
                    myList[i].capteurs = getCapteursSQL(myList[i].id, 0);
                    myList[i].Rooms = getRoomSQL(myList[i].id, 0);
                    if (myList[i].Rooms != null && myList[i].Rooms.Count > 0)
                    {
                        for (int j = 0; j < myList[i].Rooms.Count; j++)
                        {
                            // Every room gets the booking element id read from its Site row.
                            myList[i].Rooms[j].idBElt = myList[i].bookingElt;
                        }
                    }
                    myList[i].Floors = getFloorsSQL(myList[i].id, 0);



                    // ici on va reference des salles.
                    if (myList[i].capteurs != null && myList[i].capteurs.Count > 0)
                    {
                        // Links sensors to rooms by matching capteur.roomID against Room.id. Only
                        // the first room with that id is updated, and a later matching sensor
                        // overwrites the id an earlier one stored. Example: a sensor with id 40,
                        // roomID 7, ctype 0 and Flags 6 sets idCapteur to 40 on room 7, because 6
                        // & 2 is 2.
                        if (myList[i].Rooms != null && myList[i].Rooms.Count > 0)
                        {
                            for (int j = 0; j < myList[i].capteurs.Count; j++)
                            {
                                capteur c = myList[i].capteurs[j];
                                if (c.roomID != 0)
                                {
                                    // Only sensors of ctype 0 or 21 with bit 1 set (mask 2) become
                                    // a room's idCapteur. With Flags 5, 5 & 2 is 0, so the sensor
                                    // is skipped.
                                    if ((c.ctype == 0 || c.ctype == 21) && getBitFromValue(c.Flags, 1) == true)
                                    {
                                        for (int k = 0; k < myList[i].Rooms.Count; k++)
                                        {
                                            Room a = myList[i].Rooms[k];

                                            if (a.id == c.roomID)
                                            {
                                                a.idCapteur = c.id;
                                                break;
                                            }
                                        }
                                    }

                                }
                                // Sensors of ctype 1 or 22 set idCapteurLum on the matching room.
                                // This test sits outside the roomID != 0 check, so roomID is
                                // compared as it is, including 0.
                                if (c.ctype == 1 || c.ctype == 22)
                                {
                                    for (int k = 0; k < myList[i].Rooms.Count; k++)
                                    {
                                        Room a = myList[i].Rooms[k];

                                        if (a.id == c.roomID)
                                        {
                                            a.idCapteurLum = c.id;
                                            break;
                                        }
                                    }
                                }

                            }
                        }

                    }




                }
            }

            // The returned list is never null. It is empty when nothing matched or when the query
            // failed before the first row.
            return myList;
        }

        // pour faire les update 

        public void BatimentUpdateCapteurLastModifiedSQL(int id)
        {
            // Opens its own connection, stamps capteurLastModified through the ...1 overload and
            // closes the connection in finally. The overload catches its own command errors, so
            // this catch only sees failures to create or open the connection.
            SqlConnection myConnection = null;


            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);

                if (myConnection != null)
                {
                    myConnection.Open();
                    BatimentUpdateCapteurLastModifiedSQL1(myConnection, id);

                }

            }
            catch (System.Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("BatimentUpdateCapteurLastModifiedSQ=" + error);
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
        /// On a connection the caller has already opened, sets capteurLastModified of the Site row
        /// whose compteur is id. getBatimentSQL reads the value back into
        /// Batiment.capteurLastModified. An id with no row updates nothing and raises nothing.
        /// </summary>
        public void BatimentUpdateCapteurLastModifiedSQL1(SqlConnection myConnection, int id)
        {
            try
            {

                string SqlCmdText = "UPDATE Site SET Site.[capteurLastModified]=@maDate WHERE ((Site.compteur)=@id);";

                SqlCommand myCommand = new SqlCommand(SqlCmdText);

                myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
                // Local time from DateTime.Now is stored, not UTC. Every timestamp written in this
                // file is taken the same way.
                myCommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value = DateTime.Now;

                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();

                myCommand.Dispose();



            }
            catch (System.Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("BatimentUpdateCapteurLastModifiedSQL1"+ error);
            }
        }



        // pour faire les update IPX800
        public void IPX800UpdateLastModifiedSQL(int id, int com)
        {
            // Same open, delegate and close pattern as the other wrappers, here for the state of
            // one IPX800 row.
            SqlConnection myConnection = null;


            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);

                if (myConnection != null)
                {
                    myConnection.Open();
                    IPX800UpdateLastModifiedSQL1(myConnection, id, com);

                }

            }
            catch (System.Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("IPX800UpdateLastModifiedSQL=" + error);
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
        /// Writes com into the state column of the IPX800 row whose compteur is id and stamps
        /// stateLastModified, so both columns change in one statement. The caller owns the
        /// connection and must have opened it.
        /// </summary>
        public void IPX800UpdateLastModifiedSQL1(SqlConnection myConnection, int id, int com)
        {
            try
            {

                string SqlCmdText = "UPDATE IPX800 SET IPX800.[stateLastModified]=@maDate,IPX800.[state]=@com WHERE ((IPX800.compteur)=@id);";

                SqlCommand myCommand = new SqlCommand(SqlCmdText);
                myCommand.Parameters.Add("@com", SqlDbType.Int).Value = com;

                myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
                myCommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value = DateTime.Now;

                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();

                myCommand.Dispose();



            }
            catch (System.Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("IPX800UpdateLastModifiedSQL1"+ error);
            }
        }

        // pour faire les update IPX800
        public void IPX800ValsLastModifiedSQL(int id, int i1,int i2,int o1,int o2)
        {
            // Wrapper giving IPX800ValsLastModifiedSQL1 a connection of its own, which is closed
            // and disposed in finally whatever happens.
            SqlConnection myConnection = null;


            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);

                if (myConnection != null)
                {
                    myConnection.Open();
                    IPX800ValsLastModifiedSQL1(myConnection, id, i1,i2,o1,o2);

                }

            }
            catch (System.Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("IPX800ValsLastModifiedSQL=" + error);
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
        /// For the IPX800 row whose compteur is id, stores two input values and two output values
        /// in the columns intput1, intput2, output1 and output2, and sets valsLastModified to the
        /// local time. Parameters are bound by name, so the order of the Add calls does not matter.
        /// </summary>
        public void IPX800ValsLastModifiedSQL1(SqlConnection myConnection, int id, int i1, int i2, int o1, int o2)
        {
            try
            {

                string SqlCmdText = "UPDATE IPX800 SET IPX800.[valsLastModified]=@maDate,IPX800.[intput1]=@i1,IPX800.[intput2]=@i2,IPX800.[output1]=@o1,IPX800.[output2]=@o2 WHERE ((IPX800.compteur)=@id);";

                SqlCommand myCommand = new SqlCommand(SqlCmdText);

                myCommand.Parameters.Add("@i1", SqlDbType.Int).Value = i1;
                myCommand.Parameters.Add("@i2", SqlDbType.Int).Value = i2;
                myCommand.Parameters.Add("@o1", SqlDbType.Int).Value = o1;
                myCommand.Parameters.Add("@o2", SqlDbType.Int).Value = o2;
                myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
                myCommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value = DateTime.Now;

                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();

                myCommand.Dispose();



            }
            catch (System.Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("IPX800ValsLastModifiedSQL1"+ error);
            }
        }


        /// <summary>
        /// Wrapper that opens a connection for BatimentUpdateUbeeLastModifiedSQL1 and always closes
        /// and disposes it.
        /// </summary>
        public void BatimentUpdateUbeeLastModifiedSQL(int id, int com)
        {
            SqlConnection myConnection = null;


            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);

                if (myConnection != null)
                {
                    myConnection.Open();
                    BatimentUpdateUbeeLastModifiedSQL1(myConnection, id, com);

                }

            }
            catch (System.Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("BatimentUpdateUbeeLastModifiedSQL=" + error);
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
        /// For the site whose compteur is id, stores com in Site.ubeeState and the local time in
        /// ubeeStateLastModified. getBatimentSQL reads both back into the fields of the same names.
        /// </summary>
        public void BatimentUpdateUbeeLastModifiedSQL1(SqlConnection myConnection, int id, int com)
        {
            try
            {

                string SqlCmdText = "UPDATE Site SET Site.[ubeeStateLastModified]=@maDate,Site.[ubeeState]=@com WHERE ((Site.compteur)=@id);";

                SqlCommand myCommand = new SqlCommand(SqlCmdText);
                myCommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value = DateTime.Now;
                myCommand.Parameters.Add("@com", SqlDbType.Int).Value = com;

                myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;


                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();

                myCommand.Dispose();



            }
            catch (System.Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("BatimentUpdateUbeeLastModifiedSQL1"+ error);
            }
        }

        /// <summary>
        /// Unlike the other wrappers, this runs its UPDATE inline with no overload that takes a
        /// connection, so it cannot share a caller's connection. It stamps lastModifiedEvent, the
        /// column that BatimentUpdateSQL and BatimentUpdateAllSQL also set when they update a site.
        /// </summary>
        public void BatimentUpdateLastModifiedEventSQL(int id)
        {
            SqlConnection myConnection = null;


            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);

                if (myConnection != null)
                {
                    myConnection.Open();

                    string SqlCmdText = "UPDATE Site SET Site.[lastModifiedEvent]=@maDate WHERE ((Site.compteur)=@compteur);";

                    SqlCommand myCommand = new SqlCommand(SqlCmdText);
                    myCommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value = DateTime.Now;
                    myCommand.Parameters.Add("@compteur", SqlDbType.Int).Value = id;

                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                    myCommand.Dispose();





                }

            }
            catch (System.Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("BatimentUpdateLastModifiedEventSQL1" + error);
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
        /// Opens a connection for BatimentUpdateParam5SQL1 and closes it in finally. Errors from
        /// the UPDATE itself are caught inside the overload.
        /// </summary>
        public void BatimentUpdateParam5SQL(int id, string Param5)
        {
            SqlConnection myConnection = null;


            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);

                if (myConnection != null)
                {
                    myConnection.Open();
                    BatimentUpdateParam5SQL1(myConnection, id,Param5);
                    

                    

                }

            }
            catch (System.Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("BatimentUpdateParam5SQL=" + error);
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
        /// Replaces Site.Param5 for the site whose compteur is id. A null Param5 is stored as an
        /// empty string, and size -1 binds it as NVARCHAR(MAX). Param5 is written only here, by
        /// BatimentAddSQL and by BatimentAddAllSQL, never by the full updates.
        /// </summary>
        public void BatimentUpdateParam5SQL1(SqlConnection myConnection, int id, string Param5)
        {
            try
            {

                string SqlCmdText = "UPDATE Site SET Site.[Param5]=@Param5 WHERE ((Site.compteur)=@compteur);";

                SqlCommand myCommand = new SqlCommand(SqlCmdText);

                myCommand.Parameters.Add("@Param5", SqlDbType.NVarChar, -1).Value = Param5 ?? "";
                myCommand.Parameters.Add("@compteur", SqlDbType.Int).Value = id;


                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();

                myCommand.Dispose();



            }
            catch (System.Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("BatimentUpdateParam5SQL1"+ error);
            }
        }



        /// <summary>
        /// Tests one bit of val. numByte is a bit index, so numByte 1 builds the mask 1 &lt;&lt; 1
        /// = 2: val 6 returns true and val 5 returns false. C# masks an int shift count to its low
        /// five bits, so numByte 33 acts like 1.
        /// </summary>
        public bool getBitFromValue(int val, int numByte)
        {
            int val2;
            val2 = 1 << numByte;
            if ((val & val2) != 0)
            {
                return true;
            }

            return false;
        }



        /// <summary>
        /// Same connection handling as the other wrappers. The overload's own catch handles UPDATE
        /// failures, so this catch covers creating and opening the connection.
        /// </summary>
        public void BatimentUpdateSQL(Batiment user)
        {
            SqlConnection myConnection = null;


            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);

                if (myConnection != null)
                {
                    myConnection.Open();
                    BatimentUpdateSQL(myConnection, user);

                }

            }
            catch (System.Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("getBatimentCE: error=" + error);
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
        /// Updates name, Description, both flag words, Param1 to Param4 and lastModifiedEvent of
        /// the Site row whose compteur is user.id, then updates the site's resources on the same
        /// connection. bookingElt and Param5 are left unchanged. If the UPDATE throws, the catch
        /// skips the resource update.
        /// </summary>
        public void BatimentUpdateSQL(SqlConnection myConnection, Batiment user)
        {
            try
            {

                // metArgument runs before lastModified is set and faitArgument runs after it. The
                // parameters are read only after both calls, so whatever those calls leave in the
                // Batiment is what gets written.
                user.metArgument();
                user.lastModified = DateTime.Now;
                user.faitArgument();


                string SqlCmdText = "UPDATE Site SET Site.[name]=@name,Site.[Description]=@Description,Site.[Flags1]=@Flags1,Site.[Flags2]=@Flags2,Site.[Param1]=@Param1,Site.[Param2]=@Param2,Site.[Param3]=@Param3,Site.[Param4]=@Param4,Site.[lastModifiedEvent]=@maDate WHERE ((Site.compteur)=@id);";

                // The command text and Param1 are logged before execution, so they appear in the
                // debug output even when the update fails.
                AjouteDebugSQL("BatimentUpdateSQL:" + SqlCmdText);
                AjouteDebugSQL("BatimentUpdateSQL Param1:" + user.Param1);

                SqlCommand myCommand = new SqlCommand(SqlCmdText);

                // name is bound as NVARCHAR(255) and the long text fields with size -1, meaning
                // NVARCHAR(MAX). Null strings become empty strings, so these columns never receive
                // NULL from this method.
                myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name ?? "";
                myCommand.Parameters.Add("@Description", SqlDbType.NVarChar, -1).Value = user.description ?? "";

                myCommand.Parameters.Add("@Flags1", SqlDbType.Int).Value = user.Flags1;
                myCommand.Parameters.Add("@Flags2", SqlDbType.Int).Value = user.Flags2;

                myCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, -1).Value = user.Param1 ?? "";
                myCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, -1).Value = user.Param2 ?? "";
                myCommand.Parameters.Add("@Param3", SqlDbType.NVarChar, -1).Value = user.Param3 ?? "";
                myCommand.Parameters.Add("@Param4", SqlDbType.NVarChar, -1).Value = user.Param4 ?? "";



                myCommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value = DateTime.Now;
                myCommand.Parameters.Add("@id", SqlDbType.Int).Value = user.id;

                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();

                myCommand.Dispose();


                // mise a jour des ressources
                ressourcesUpdateAllSQL(myConnection, user);


            }
            catch (System.Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("BatimentUpdateSQL error:" + error);
            }
        }


        /// <summary>
        /// Inserts a Site row with only bookingElt, name and Description, leaving the other columns
        /// to whatever the table supplies, and returns the new key. resultat stays 0 if the insert
        /// or the identity query throws, so 0 signals failure.
        /// </summary>
        public int BatimentInsertSQL(Batiment bat)
        {
            int resultat = 0;
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();

                    string SqlCmdText = "INSERT INTO Site([bookingElt],[name],[Description]) VALUES (@bookingElt,@name,@Description);";

                    SqlCommand myCommand = new SqlCommand(SqlCmdText);
                    myCommand.Parameters.Add("@bookingElt", SqlDbType.Int).Value = bat.bookingElt;
                    myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = bat.name ?? "";
                    myCommand.Parameters.Add("@Description", SqlDbType.NVarChar, -1).Value = bat.description ?? "";

                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                    // @@IDENTITY is scoped to the session, so it has to run on this same open
                    // connection right after the INSERT. Convert.ToInt32 turns the numeric value
                    // it returns into an int.
                    SqlCmdText = "Select @@Identity";
                    myCommand.CommandText = SqlCmdText;
                    resultat = Convert.ToInt32(myCommand.ExecuteScalar());

                    myCommand.Dispose();
                }

            }
            catch (System.Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("BatimentUpdateAllCE error:" + error);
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
            return resultat;
        }

        /// <summary>
        /// For each Batiment of b, inserts it when id is 0, taking bookingElt from b.idBElt, or
        /// otherwise updates the existing row by compteur. Returns true only when at least one
        /// insert ran, so a call that only updates returns false. All rows share one connection
        /// with no transaction, so an exception stops the loop and leaves the earlier rows written.
        /// </summary>
        public Boolean BatimentUpdateAllSQL(TVTBookingElt b)
        {


            SqlConnection myConnection = null;
            Boolean etat = false;
            try
            {
                myConnection = new SqlConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();



                    // A null or empty Batiments list just opens and closes the connection and
                    // returns false.
                    if (b.Batiments != null && b.Batiments.Count > 0)
                    {
                        for (int i = 0; i < b.Batiments.Count; i++)
                        {
                            Batiment bat = b.Batiments[i];

                            // on ajoute l'argument pour le sécuriser
                            bat.metArgument();
                            bat.lastModified = DateTime.Now;
                            bat.faitArgument();


                            string SqlCmdText;
                            SqlCommand myCommand;
                            // Example: with Batiments whose ids are 0 and 15, the first is
                            // inserted and receives its new key in bat.id, the second updates Site
                            // row 15, and the method returns true.
                            if (bat.id == 0)
                            {
                                bat.bookingElt = b.idBElt;
                                // This insert writes the flags and Param1 to Param4 but not
                                // Param5, which BatimentAddSQL and BatimentAddAllSQL do include.
                                SqlCmdText = "INSERT INTO Site([bookingElt],[name],[Description],[Flags1],[Flags2],[Param1],[Param2],[Param3],[Param4]) VALUES (@bookingElt,@name,@Description,@Flags1,@Flags2,@Param1,@Param2,@Param3,@Param4);";

                                myCommand = new SqlCommand(SqlCmdText);

                                myCommand.Parameters.Add("@bookingElt", SqlDbType.Int).Value = b.idBElt;
                                myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = bat.name ?? "";
                                myCommand.Parameters.Add("@Description", SqlDbType.NVarChar, -1).Value = bat.description ?? "";
                                myCommand.Parameters.Add("@Flags1", SqlDbType.Int).Value = bat.Flags1;
                                myCommand.Parameters.Add("@Flags2", SqlDbType.Int).Value = bat.Flags2;

                                myCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, -1).Value = bat.Param1 ?? "";
                                myCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, -1).Value = bat.Param2 ?? "";

                                myCommand.Parameters.Add("@Param3", SqlDbType.NVarChar, -1).Value = bat.Param3 ?? "";
                                myCommand.Parameters.Add("@Param4", SqlDbType.NVarChar, -1).Value = bat.Param4 ?? "";

                                myCommand.Connection = myConnection;
                                myCommand.ExecuteNonQuery();

                                SqlCmdText = "Select @@Identity";
                                myCommand.CommandText = SqlCmdText;
                                // The new key is written back into the caller's Batiment. A later
                                // call with the same object therefore takes the update branch
                                // instead of inserting again.
                                bat.id = Convert.ToInt32(myCommand.ExecuteScalar());

                                myCommand.Dispose();
                                etat = true;
                            }
                            else
                            {
                                // The update path leaves bookingElt and Param5 as they are, stamps
                                // lastModifiedEvent and does not change etat.
                                SqlCmdText = "UPDATE Site SET Site.[name]=@name,Site.[Description]=@Description,Site.[Flags1]=@Flags1,Site.[Flags2]=@Flags2,Site.[Param1]=@Param1,Site.[Param2]=@Param2,Site.[Param3]=@Param3,Site.[Param4]=@Param4,Site.[lastModifiedEvent]=@maDate WHERE ((Site.compteur)=@compteur);";


                                AjouteDebugSQL("BatimentUpdateAllCE:" + SqlCmdText);

                                myCommand = new SqlCommand(SqlCmdText);

                                myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = bat.name ?? "";
                                myCommand.Parameters.Add("@Description", SqlDbType.NVarChar, -1).Value = bat.description ?? "";

                                myCommand.Parameters.Add("@Flags1", SqlDbType.Int).Value = bat.Flags1;
                                myCommand.Parameters.Add("@Flags2", SqlDbType.Int).Value = bat.Flags2;

                                myCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, -1).Value = bat.Param1 ?? "";
                                myCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, -1).Value = bat.Param2 ?? "";
                                myCommand.Parameters.Add("@Param3", SqlDbType.NVarChar, -1).Value = bat.Param3 ?? "";
                                myCommand.Parameters.Add("@Param4", SqlDbType.NVarChar, -1).Value = bat.Param4 ?? "";


                                myCommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value = DateTime.Now;

                                myCommand.Parameters.Add("@compteur", SqlDbType.Int).Value = bat.id;

                                myCommand.Connection = myConnection;
                                myCommand.ExecuteNonQuery();

                                myCommand.Dispose();




                            }
                        }
                    }





                }

            }
            catch (System.Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("BatimentUpdateAllCE error:" + error);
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

            return etat;
        }


        /// <summary>
        /// Deletes a site on one connection. The overload removes rooms, floors, sensors, IPX800
        /// rows and then the Site row, and afterwards the site's type-2 resources are deleted. An
        /// exception thrown out of these calls lands in this catch and skips the steps after it.
        /// </summary>
        public void BatimentDeleteSQL(int id)
        {
            SqlConnection myConnection = null;


            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);

                if (myConnection != null)
                {
                    myConnection.Open();
                    BatimentDeleteSQL(myConnection, id);
                    // on efface toutes les ressources attachés au batiment.
                    ressourcesDeleteAllSQL(myConnection, id,2);


                }

            }
            catch (System.Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("getBatimentCE: error=" + error);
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
        /// Children are removed before the Site row. These four calls sit outside the try, so an
        /// exception from any of them leaves this method and the Site row is kept. A failure of the
        /// DELETE itself only sets error, with no debug line.
        /// </summary>
        public void BatimentDeleteSQL(SqlConnection myConnection, int id)
        {
            RoomDeleteAllSQL(myConnection, id);
            FloorDeleteAllSQL(myConnection, id);
            capteurDeleteAllSQL(myConnection, id);
            IPX800DeleteAllSQL(myConnection, id);

            try
            {
                string SqlCmdText = "DELETE FROM Site WHERE (((Site.compteur)=@id));";

                SqlCommand myCommand = new SqlCommand(SqlCmdText);

                myCommand.Connection = myConnection;
                myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;

                myCommand.ExecuteNonQuery();

                myCommand.Dispose();



            }
            catch (System.Exception e)
            {
                error = e.Message;
            }
        }

        /// <summary>
        /// Inserts user as a new Site under booking element id, writing all ten columns including
        /// Param5, and stores the new key in user.id before RoomAddAllSQL runs, so that call
        /// receives the site with its id. If the insert throws, the rooms are skipped and user.id
        /// keeps its old value.
        /// </summary>
        public void BatimentAddSQL(SqlConnection myConnection, Batiment user, int id)
        {
            try
            {




                user.metArgument();
                user.lastModified = DateTime.Now;
                user.faitArgument();


                // bookingElt is overwritten from the id argument, so any value already in user is
                // ignored.
                user.bookingElt = id;
                string SqlCmdText = "INSERT INTO Site([bookingElt],[name],[Description],[Flags1],[Flags2],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (@bookingElt,@name,@Description,@Flags1,@Flags2,@Param1,@Param2,@Param3,@Param4,@Param5);";

                SqlCommand myCommand = new SqlCommand(SqlCmdText);
                myCommand.Parameters.Add("@bookingElt", SqlDbType.Int).Value = user.bookingElt;
                myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name ?? "";
                myCommand.Parameters.Add("@Description", SqlDbType.NVarChar, -1).Value = user.description ?? "";

                myCommand.Parameters.Add("@Flags1", SqlDbType.Int).Value = user.Flags1;
                myCommand.Parameters.Add("@Flags2", SqlDbType.Int).Value = user.Flags2;

                myCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, -1).Value = user.Param1 ?? "";
                myCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, -1).Value = user.Param2 ?? "";
                myCommand.Parameters.Add("@Param3", SqlDbType.NVarChar, -1).Value = user.Param3 ?? "";
                myCommand.Parameters.Add("@Param4", SqlDbType.NVarChar, -1).Value = user.Param4 ?? "";
                myCommand.Parameters.Add("@Param5", SqlDbType.NVarChar, -1).Value = user.Param5 ?? "";



                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();

                // As in BatimentInsertSQL, the identity is read on the same connection straight
                // after the insert.
                SqlCmdText = "Select @@Identity";
                myCommand.CommandText = SqlCmdText;
                user.id = Convert.ToInt32(myCommand.ExecuteScalar());

                myCommand.Dispose();

                RoomAddAllSQL(myConnection, user);
                

            }
            catch (System.Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("BatimentAddSQL: error:" + error);
            }
        }

        // pour le moment on en gere pas les options
        public void BatimentAddAllSQL(SqlConnection myConnection, TVTBookingElt b)
        {
            // Inserts every Batiment of b as a new Site row without looking at its current id, so
            // each call adds rows and replaces every bat.id with a fresh key. Each site gets
            // bookingElt from b.idBElt, has modifs cleared and receives its key before its rooms
            // are added. A null Batiments list, or any failing insert, lands in the catch and
            // stops the remaining sites.
            try
            {




                for (int i = 0; i < b.Batiments.Count; i++)
                {
                    // on ajoute l'argument pour le sécuriser
                    Batiment bat = b.Batiments[i];
                    bat.metArgument();
                    bat.lastModified = DateTime.Now;
                    bat.faitArgument();
                    bat.bookingElt = b.idBElt;
                    // modifs is cleared before the insert runs, so it stays false even if this
                    // insert then fails.
                    bat.modifs = false;

                    string SqlCmdText = "INSERT INTO Site([bookingElt],[name],[Description],[Flags1],[Flags2],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (@bookingElt,@name,@Description,@Flags1,@Flags2,@Param1,@Param2,@Param3,@Param4,@Param5);";

                    SqlCommand myCommand = new SqlCommand(SqlCmdText);
                    myCommand.Parameters.Add("@bookingElt", SqlDbType.Int).Value = bat.bookingElt;
                    myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = bat.name ?? "";
                    myCommand.Parameters.Add("@Description", SqlDbType.NVarChar, -1).Value = bat.description ?? "";

                    myCommand.Parameters.Add("@Flags1", SqlDbType.Int).Value = bat.Flags1;
                    myCommand.Parameters.Add("@Flags2", SqlDbType.Int).Value = bat.Flags2;

                    myCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, -1).Value = bat.Param1 ?? "";
                    myCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, -1).Value = bat.Param2 ?? "";
                    myCommand.Parameters.Add("@Param3", SqlDbType.NVarChar, -1).Value = bat.Param3 ?? "";
                    myCommand.Parameters.Add("@Param4", SqlDbType.NVarChar, -1).Value = bat.Param4 ?? "";
                    myCommand.Parameters.Add("@Param5", SqlDbType.NVarChar, -1).Value = bat.Param5 ?? "";

                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                    SqlCmdText = "Select @@Identity";
                    myCommand.CommandText = SqlCmdText;
                    bat.id = Convert.ToInt32(myCommand.ExecuteScalar());

                    myCommand.Dispose();
                    // on enregistre les sous éléments.

                    RoomAddAllSQL(myConnection, b.Batiments[i]);
                    

                }


            }
            catch (System.Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("BatimentAddAllSQL: error:" + error);
            }
        }

    }






}
