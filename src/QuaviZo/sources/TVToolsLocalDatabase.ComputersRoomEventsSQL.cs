/*
 * Reads and writes the Computers and RoomEvents tables in SQL Server for the TVToolsLocalDatabase
 * partial class. Each method opens its own SqlConnection, runs one parameterized command and
 * closes the connection in finally. Reads use myConnectionStringRead and writes use
 * myConnectionString. The get methods choose a WHERE clause from a mode number and copy each row,
 * by column position, into a new object. The updateOrCreate methods update when compteur is
 * non-zero and insert otherwise, and the inserts write the new identity back into compteur.
 * Failures never reach the caller: the message goes into the shared error field and, in most
 * methods, to AjouteDebugSQL.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Microsoft.Win32;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {

        public List<TVTComputer> getTVTComputersSQL(int id, string name,int mode)
        {
            // The list is created before the try so it can still be returned when opening the
            // connection or running the query throws.
            List<TVTComputer> list = new List<TVTComputer>();
            // data provider (ADO)
            SqlConnection connection = null;

            try
            {
                // Reads go through the read connection string, while every insert, update and
                // delete in this class uses myConnectionString.
                connection = new SqlConnection(myConnectionStringRead);   // SQL server
                if (connection != null)
                {
                    connection.Open();
                    string soustring = "";
                    // comparaison Int choix
                    switch (mode)
                    {
                        case 1: 
                            soustring = "SELECT * FROM Computers WHERE Computers.compteur=@id;";
                            break;
                        case 2:
                            soustring = "SELECT * FROM Computers WHERE Computers.PCName=@name;";
                            break;
                        case 3:
                            soustring = "SELECT * FROM Computers WHERE Computers.MAC=@name;";
                            break;
                        case 4:
                            soustring = "SELECT * FROM Computers WHERE Computers.compteurEVW=@id;";
                            break;
                        default:
                            soustring = "SELECT * FROM Computers ORDER BY Computers.PCName;";
                            break;
                    }
                     
                    // The SQL text is fixed for each mode and values travel only as parameters, so
                    // name and MAC are never joined into the query string.
                    SqlCommand sc = new SqlCommand(soustring);
                    sc.Connection = connection;

                    // Only the parameter the chosen query names is bound: @id for modes 1 and 4,
                    // @name for modes 2 and 3, and none for the full listing.
                    if ((mode == 1)||(mode==4)) // id
                    {
                        sc.Parameters.Add("@id", SqlDbType.Int).Value = id;
                    }
                    if ((mode == 2) || (mode == 3)) // name
                    {
                        // A null name is sent as an empty string, not DBNull, so mode 2 with null
                        // finds rows whose PCName is empty, not rows where it is NULL. Size -1
                        // maps to nvarchar(max).
                        sc.Parameters.Add("@name", SqlDbType.NVarChar, -1).Value = ((name == null) || name.Equals("")) ? "" : name;
                    }



                    // SELECT * is read by ordinal below, so the mapping relies on the table's
                    // column order: 0 compteur, 1 company_ID, 2 PCName, and so on up to 19 state.
                    // Adding or reordering columns in Computers shifts every later field.
                    SqlDataReader reader = sc.ExecuteReader();
                    while (reader.Read())
                    {                      
                        TVTComputer user = new TVTComputer();
                        // Each column is tested with IsDBNull first because the typed getters
                        // throw on NULL; a NULL column leaves that TVTComputer field at its
                        // initial value.
                        if (!reader.IsDBNull(0))
                        {
                            user.compteur = reader.GetInt32(0);
                        }
                        if (!reader.IsDBNull(1))
                        {
                            user.company_ID = reader.GetInt32(1);
                        }
                        if (!reader.IsDBNull(2))
                        {
                            user.PCName = reader.GetString(2);
                        }      

                        if (!reader.IsDBNull(3))
                        {
                            user.type = reader.GetInt32(3);
                        }
                        if (!reader.IsDBNull(4))
                        {
                            user.machineCode = reader.GetString(4);
                        }
                        if (!reader.IsDBNull(5))
                        {
                            user.MAC = reader.GetString(5);
                        }
                        if (!reader.IsDBNull(6))
                        {
                            user.Level = reader.GetInt32(6);
                        }
                        if (!reader.IsDBNull(7))
                        {
                            user.Param1 = reader.GetString(7);
                        }
                        if (!reader.IsDBNull(8))
                        {
                            user.Param2 = reader.GetString(8);
                        }
                        if (!reader.IsDBNull(9))
                        {
                            user.Param3 = reader.GetString(9);
                        }
                        if (!reader.IsDBNull(10))
                        {
                            user.Param4 = reader.GetString(10);
                        }
                        if (!reader.IsDBNull(11))
                        {
                            user.Param5 = reader.GetString(11);
                        }
                        if (!reader.IsDBNull(12))
                        {
                            // The writes in this class set lastModified with DateTime.Now, so it
                            // holds the local clock time of the machine that last saved the row.
                            user.lastModified = (DateTime)reader.GetDateTime(12);
                        }
                        if (!reader.IsDBNull(13))
                        {
                            user.compteurEVW = reader.GetInt32(13);
                        }
                        if (!reader.IsDBNull(14))
                        {
                            user.dateCommande = (DateTime)reader.GetDateTime(14);
                        }
                        if (!reader.IsDBNull(15))
                        {
                            user.dateFinGarantie = (DateTime)reader.GetDateTime(15);
                        }
                        if (!reader.IsDBNull(16))
                        {
                            user.numeroSerie = reader.GetString(16);
                        }
                        if (!reader.IsDBNull(17))
                        {
                            user.numeroCommande = reader.GetString(17);
                        }
                        if (!reader.IsDBNull(18))
                        {
                            user.site = reader.GetString(18);
                        }
                        if (!reader.IsDBNull(19))
                        {
                            user.state = reader.GetInt32(19);
                        }
          
                        list.Add(user);
                    }
                    // The reader and command are released here on success; the finally block then
                    // closes the connection.
                    reader.Close();
                    reader.Dispose();
                    sc.Dispose();
                }
            }
            catch (Exception e)
            {
                // The message is stored in the shared error field and logged, and the caller only
                // gets an empty or shorter list. Checking error is the only way to tell a failure
                // from no match, and nothing here clears error after a success.
                error = e.Message;
                AjouteDebugSQL(error);
            }
            finally
            {
                // Close is called only when Open succeeded, and Dispose runs on every path,
                // success or failure.
                if (connection != null)
                {
                    if (connection.State == System.Data.ConnectionState.Open)
                    {
                        connection.Close();
                    }
                    connection.Dispose();
                }
            }
            return list;
        }





        /// <summary>
        /// Picks update or insert from compteur alone: 0 means the row was never saved, and any
        /// other value is taken as an existing Computers key. After an insert, user.compteur holds
        /// the new identity, so calling this again with the same object updates that row instead of
        /// adding a second one. A non-zero compteur with no matching row makes the UPDATE touch
        /// nothing, and no row is created.
        /// </summary>
        public void updateOrCreateTVTComputersSQL(TVTComputer user)
        {
            if (user.compteur != 0)
            {
                // The user already exists, then update
                TVTComputerUpdateSQL(user);
            }
            else
            {
                // The User does not exist, create new one  
                TVTComputerdAddSQL(user, user.company_ID);
            }
        }


        /// <summary>
        /// Overwrites every column of the Computers row whose compteur equals user.compteur, except
        /// company_ID, which only the insert sets. lastModified is always replaced with the local
        /// DateTime.Now, not with user.lastModified. The affected-row count from ExecuteNonQuery is
        /// not checked, so a compteur that matches nothing passes silently.
        /// </summary>
        public void TVTComputerUpdateSQL(TVTComputer user)
        {
            SqlConnection connection = null;

            try
            {
                connection = new SqlConnection(myConnectionString);

                if (connection != null)
                {
                    connection.Open();
                    string soustring;
                    soustring = "UPDATE Computers SET Computers.[PCName]=@name,Computers.[type]=@type,Computers.[machineCode]=@machineCode,Computers.[MAC]=@MAC,Computers.[Level]=@Level,Computers.[state]=@state,Computers.[lastModified]=@maDate,Computers.[compteurEVW]=@compteurEVW,Computers.[dateCommande]=@maDate1,Computers.[dateFinGarantie]=@maDate2,Computers.[numeroSerie]=@numeroSerie,Computers.[numeroCommande]=@numeroCommande,Computers.[site]=@site,Computers.[Param1]=@Param1,Computers.[Param2]=@Param2,Computers.[Param3]=@Param3,Computers.[Param4]=@Param4,Computers.[Param5]=@Param5 WHERE ((Computers.Compteur)=@compteur);";
                        
                    SqlCommand sc = new SqlCommand(soustring);

                    // Affectation des parametres constants

                    sc.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = ((user.PCName == null) || user.PCName.Equals("")) ? "" : user.PCName;     
                    sc.Parameters.Add("@type", SqlDbType.Int).Value = user.type;
                    // Null or empty strings are sent as empty strings, so these columns never
                    // receive NULL from this method. Size 255 limits what is sent for PCName,
                    // machineCode and MAC, and longer values are cut to 255 characters.
                    sc.Parameters.Add("@machineCode", SqlDbType.NVarChar, 255).Value = ((user.machineCode == null) || user.machineCode.Equals("")) ? "" : user.machineCode;
                    sc.Parameters.Add("@MAC", SqlDbType.NVarChar, 255).Value = ((user.MAC == null) || user.MAC.Equals("")) ? "" : user.MAC;

                    sc.Parameters.Add("@Level", SqlDbType.Int).Value = user.Level;


                    sc.Parameters.Add("@state", SqlDbType.Int).Value = user.state;                  
                    // lastModified is taken from the local clock on every update, whatever value
                    // was loaded into user.lastModified.
                    sc.Parameters.Add("@maDate", SqlDbType.DateTime).Value = DateTime.Now;
                    sc.Parameters.Add("@compteurEVW", SqlDbType.Int).Value = user.compteurEVW;
                    // SqlDbType.DateTime holds only dates from 1753 onward. An earlier value such
                    // as DateTime.MinValue makes the command throw, the catch absorbs it, and the
                    // row is left unchanged.
                    sc.Parameters.Add("@maDate1", SqlDbType.DateTime).Value = user.dateCommande;
                    sc.Parameters.Add("@maDate2", SqlDbType.DateTime).Value =user.dateFinGarantie;
                    sc.Parameters.Add("@numeroSerie", SqlDbType.NVarChar, 255).Value = ((user.numeroSerie == null) || user.numeroSerie.Equals("")) ? "" : user.numeroSerie;
                    sc.Parameters.Add("@numeroCommande", SqlDbType.NVarChar, 255).Value = ((user.numeroCommande == null) || user.numeroCommande.Equals("")) ? "" : user.numeroCommande;
                    // Size -1 sends site and Param1 to Param5 as nvarchar(max), with no length
                    // limit.
                    sc.Parameters.Add("@site", SqlDbType.NVarChar, -1).Value = ((user.site == null) || user.site.Equals("")) ? "" : user.site;
                    sc.Parameters.Add("@Param1", SqlDbType.NVarChar, -1).Value = ((user.Param1 == null) || user.Param1.Equals("")) ? "" : user.Param1;
                    sc.Parameters.Add("@Param2", SqlDbType.NVarChar, -1).Value = ((user.Param2 == null) || user.Param2.Equals("")) ? "" : user.Param2;
                    sc.Parameters.Add("@Param3", SqlDbType.NVarChar, -1).Value = ((user.Param3 == null) || user.Param3.Equals("")) ? "" : user.Param3;
                    sc.Parameters.Add("@Param4", SqlDbType.NVarChar, -1).Value = ((user.Param4 == null) || user.Param4.Equals("")) ? "" : user.Param4;
                    sc.Parameters.Add("@Param5", SqlDbType.NVarChar, -1).Value = ((user.Param5 == null) || user.Param5.Equals("")) ? "" : user.Param5;
                    // compteur is the only key in the WHERE clause, so the row is found by
                    // compteur regardless of company_ID.
                    sc.Parameters.Add("@compteur", SqlDbType.Int).Value = user.compteur;
                    sc.Connection = connection;
                    // Parameters are matched by name, so the order in which they were added does
                    // not have to follow their order in the SQL text.
                    sc.ExecuteNonQuery();
                    sc.Dispose();

                }
            }
            catch (Exception e)
            {
                // The error is logged with the method name in front and kept in error; the caller
                // gets no exception and no return value.
                error = e.Message;
                AjouteDebugSQL("TVTComputerUpdateSQL: error:" + error);

            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == System.Data.ConnectionState.Open)
                    {
                        connection.Close();
                    }
                    connection.Dispose();
                }
            }
        }
        

        /// <summary>
        /// Deletes the one Computers row whose compteur equals id. An id that matches nothing
        /// deletes nothing and raises no error.
        /// </summary>
        public void TVTComputerDeleteSQL(int id, int dirType)
        {
            // data provider (ADO)

            SqlConnection connection = null;

            try
            {
                connection = new SqlConnection(myConnectionString);   // SQL server
                if (connection != null)
                {
                    connection.Open();

                    string soustring;

                    soustring = "DELETE FROM Computers WHERE (((Computers.compteur)=@id));";

                    SqlCommand sc = new SqlCommand(soustring);
                    sc.Connection = connection;

                    sc.Parameters.Add("@id", SqlDbType.Int).Value = id;



                    sc.ExecuteNonQuery();
                    sc.Dispose();

                }
            }
            catch (Exception e)
            {
                // This catch only stores the message; unlike the read and update methods, it
                // writes nothing to the debug log.
                error = e.Message;
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == System.Data.ConnectionState.Open)
                    {
                        connection.Close();
                    }
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Inserts a new Computers row with the company_ID argument rather than user.company_ID,
        /// then reads the generated key back into user.compteur. updateOrCreateTVTComputersSQL
        /// passes user.company_ID, so the two match on that path. lastModified is set to the insert
        /// time from the local clock.
        /// </summary>
        public void TVTComputerdAddSQL(TVTComputer user,int company_ID)
        {
            SqlConnection connection = null;
            try
            {
                connection = new SqlConnection(myConnectionString);
                if (connection != null)
                {
                    connection.Open();
                        string soustring;
                        // compteur is left out of the column list, so the database generates it;
                        // the @@Identity query below reads that value.
                        soustring = "INSERT INTO Computers([company_ID],[PCName],[type],[machineCode],[MAC],[Level],[state],[lastModified],[compteurEVW],[dateCommande],[dateFinGarantie],[numeroSerie],[numeroCommande],[site],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (@company_ID,@name,@type,@machineCode,@MAC,@Level,@state,@maDate,@compteurEVW,@maDate1,@maDate2,@numeroSerie,@numeroCommande,@site,@Param1,@Param2,@Param3,@Param4,@Param5);";

                        SqlCommand sc = new SqlCommand(soustring);

                        // Affectation des parametres constants


                        sc.Parameters.Add("@company_ID", SqlDbType.Int).Value = company_ID;
                        // Same string rule as the update: null or empty becomes an empty string,
                        // so an inserted row never holds NULL in these text columns.
                        sc.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = ((user.PCName == null) || user.PCName.Equals("")) ? "" : user.PCName;
                        sc.Parameters.Add("@type", SqlDbType.Int).Value = user.type;
                        sc.Parameters.Add("@machineCode", SqlDbType.NVarChar, 255).Value = ((user.machineCode == null) || user.machineCode.Equals("")) ? "" : user.machineCode;
                        sc.Parameters.Add("@MAC", SqlDbType.NVarChar, 255).Value = ((user.MAC == null) || user.MAC.Equals("")) ? "" : user.MAC;

                        sc.Parameters.Add("@Level", SqlDbType.Int).Value = user.Level;

                        sc.Parameters.Add("@state", SqlDbType.Int).Value = user.state;
                        sc.Parameters.Add("@maDate", SqlDbType.DateTime).Value = DateTime.Now;
                        sc.Parameters.Add("@compteurEVW", SqlDbType.Int).Value = user.compteurEVW;
                        sc.Parameters.Add("@maDate1", SqlDbType.DateTime).Value = user.dateCommande;
                        sc.Parameters.Add("@maDate2", SqlDbType.DateTime).Value = user.dateFinGarantie;
                        sc.Parameters.Add("@numeroSerie", SqlDbType.NVarChar, 255).Value = ((user.numeroSerie == null) || user.numeroSerie.Equals("")) ? "" : user.numeroSerie;
                        sc.Parameters.Add("@numeroCommande", SqlDbType.NVarChar, 255).Value = ((user.numeroCommande == null) || user.numeroCommande.Equals("")) ? "" : user.numeroCommande;
                        sc.Parameters.Add("@site", SqlDbType.NVarChar, -1).Value = ((user.site == null) || user.site.Equals("")) ? "" : user.site;
                        sc.Parameters.Add("@Param1", SqlDbType.NVarChar, -1).Value = ((user.Param1 == null) || user.Param1.Equals("")) ? "" : user.Param1;
                        sc.Parameters.Add("@Param2", SqlDbType.NVarChar, -1).Value = ((user.Param2 == null) || user.Param2.Equals("")) ? "" : user.Param2;
                        sc.Parameters.Add("@Param3", SqlDbType.NVarChar, -1).Value = ((user.Param3 == null) || user.Param3.Equals("")) ? "" : user.Param3;
                        sc.Parameters.Add("@Param4", SqlDbType.NVarChar, -1).Value = ((user.Param4 == null) || user.Param4.Equals("")) ? "" : user.Param4;
                        sc.Parameters.Add("@Param5", SqlDbType.NVarChar, -1).Value = ((user.Param5 == null) || user.Param5.Equals("")) ? "" : user.Param5;

                        sc.Connection = connection;
                        // The INSERT and the identity query are two commands on the same open
                        // connection. @@Identity is per session, so it must be read before the
                        // connection closes.
                        sc.ExecuteNonQuery();

                        // get dernier id
                        soustring = "Select @@Identity";
                        // Reusing sc keeps the INSERT parameters attached, but the new text names
                        // none of them, so they have no effect on the result.
                        sc.CommandText = soustring;
                        // Convert.ToInt32 turns the numeric value returned by Select @@Identity
                        // into an int; a new row numbered 57 leaves user.compteur at 57. If the
                        // insert throws, this line never runs and compteur stays 0, so a later
                        // updateOrCreate call tries the insert again.
                        user.compteur = Convert.ToInt32(sc.ExecuteScalar());

                        sc.Dispose();

                }
            }
            catch (Exception e)
            {
                // Insert failures are kept in error and logged; the visible sign for the caller is
                // compteur still at 0.
                error = e.Message;
                AjouteDebugSQL("TVTComputerdAddSQL: error:" + error);
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == System.Data.ConnectionState.Open)
                    {
                        connection.Close();
                    }
                    connection.Dispose();
                }
            }

        }


        // **********   TVTRoomEventBDD  ****************
        public List<TVTRoomEventBDD> getTVTRoomEventsSQL(int id, string eventId, int mode)
        {
            // Returns the RoomEvents rows chosen by mode: 0 by compteur, 1 by roomId, 2 by
            // eventId, 3 by bookingId. id is used for modes 0, 1 and 3, and eventId for mode 2;
            // mode 1 with id 12, for example, returns every event for room 12. Any other mode
            // leaves the query text empty, ExecuteReader throws, and the catch logs it and returns
            // an empty list.
            List<TVTRoomEventBDD> list = new List<TVTRoomEventBDD>();
            // data provider (ADO)
            SqlConnection connection = null;

            try
            {
                // Marks the modes that bind @eventId; the switch sets it and it is read after the
                // command is built.
                bool useEventId = false;
                connection = new SqlConnection(myConnectionStringRead);   // SQL server
                if (connection != null)
                {
                    connection.Open();
                    string soustring = "";
                    // comparaison Int choix
                    switch (mode)
                    {
                        case 0:
                            soustring = "SELECT * FROM RoomEvents WHERE RoomEvents.compteur=@id;";
                            break;
                        case 1:
                            soustring = "SELECT * FROM RoomEvents WHERE RoomEvents.roomId=@id;";
                            break;                            
                        case 2:
                            // eventId is compared as a string. updateOrCreateTVTRoomEventsSQL
                            // calls this mode to find an existing row before it inserts.
                            soustring = "SELECT * FROM RoomEvents WHERE (RoomEvents.eventId=@eventId);";
                            useEventId = true;
                            break;
                        case 3:
                            soustring = "SELECT * FROM RoomEvents WHERE RoomEvents.bookingId=@id;";
                            useEventId = true;
                            break;
                    }
                     
                    SqlCommand sc = new SqlCommand(soustring);
                    sc.Connection = connection;

                    // @id is bound for modes 0, 1 and 3, which all compare an integer column.
                    if ((mode == 0) || (mode==1)|| (mode == 3)) // id
                    {
                        sc.Parameters.Add("@id", SqlDbType.Int).Value = id;
                    }
                    if (useEventId) // name
                    {
                        // A null eventId is sent as an empty string, so it matches rows stored
                        // with an empty eventId, which is what the insert writes for a null one.
                        sc.Parameters.Add("@eventId", SqlDbType.NVarChar, -1).Value = ((eventId == null) || eventId.Equals("")) ? "" : eventId;
                    }



                    // Columns are read by position 0 to 20, so RoomEvents must keep the order
                    // compteur, roomId, eventId, status, author, authorId, StartDate, EndDate,
                    // CreatedDate, lastModifiedDate, lastModifiedBy, lastModifiedId, Param1 to
                    // Param5, bookingId, siteId, siteName, roomName. The INSERT lists its columns
                    // in another order, which does not affect this read.
                    SqlDataReader reader = sc.ExecuteReader();
                    while (reader.Read())
                    {                      
                        TVTRoomEventBDD user = new TVTRoomEventBDD();
                        // NULL columns are skipped so the typed getters do not throw; those fields
                        // keep their initial values.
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
                            user.eventId = reader.GetString(2);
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
                            user.authorId = reader.GetInt32(5);
                        }
                        if (!reader.IsDBNull(6))
                        {
                            user.StartDate = reader.GetDateTime(6);
                        }
                        if (!reader.IsDBNull(7))
                        {
                            user.EndDate = reader.GetDateTime(7);
                        }
                        if (!reader.IsDBNull(8))
                        {
                            user.CreatedDate = reader.GetDateTime(8);
                        }
                        if (!reader.IsDBNull(9))
                        {
                            user.lastModifiedDate = reader.GetDateTime(9);
                        }
                        if (!reader.IsDBNull(10))
                        {
                            user.lastModifiedBy = reader.GetString(10);
                        }
                        if (!reader.IsDBNull(11))
                        {
                            user.lastModifiedId = reader.GetInt32(11);
                        }
                        if (!reader.IsDBNull(12))
                        {
                            user.Param1 = reader.GetString(12);
                        }
                        if (!reader.IsDBNull(13))
                        {
                            user.Param2 = reader.GetString(13);
                        }
                        if (!reader.IsDBNull(14))
                        {
                            user.Param3 = reader.GetString(14);
                        }
                        if (!reader.IsDBNull(15))
                        {
                            user.Param4 = reader.GetString(15);
                        }
                        if (!reader.IsDBNull(16))
                        {
                            user.Param5 = reader.GetString(16);
                        }
                        if (!reader.IsDBNull(17))
                        {
                            user.bookingId = reader.GetInt32(17);
                        }
                        if (!reader.IsDBNull(18))
                        {
                            user.siteId = reader.GetInt32(18);
                        }
                        if (!reader.IsDBNull(19))
                        {
                            user.siteName = reader.GetString(19);
                        }
                        if (!reader.IsDBNull(20))
                        {
                            user.roomName = reader.GetString(20);
                        }

                        list.Add(user);
                    }
                    reader.Close();
                    reader.Dispose();
                    sc.Dispose();
                }
            }
            catch (Exception e)
            {
                // The message is stored in error and logged; the returned list cannot tell a
                // failure apart from no matching event.
                error = e.Message;
                AjouteDebugSQL(error);
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == System.Data.ConnectionState.Open)
                    {
                        connection.Close();
                    }
                    connection.Dispose();
                }
            }
            return list;
        }





        /// <summary>
        /// Saves an event without creating duplicates by eventId. A non-zero compteur updates that
        /// row directly. With compteur 0, it first looks up the eventId: if found, it copies the
        /// first match's compteur into user and updates that row, otherwise it inserts. For
        /// example, compteur 0 with eventId "E1" already stored under compteur 42 becomes an update
        /// of row 42 and leaves user.compteur at 42.
        /// </summary>
        public void updateOrCreateTVTRoomEventsSQL(TVTRoomEventBDD user)
        {
            // Logs the title and compteur before the path is chosen, so the log shows which event
            // each later "found" or "not found" line refers to.
            AjouteDebugSQL("updateOrCreateTVTRoomEventsSQL " + user.title+" compteur="+user.compteur);
            if (user.compteur != 0)
            {
                // The user already exists, then update
                TVTRoomEventUpdateSQL(user); 
            }
            else
            {
                // chercher si l'eventId existe
                List<TVTRoomEventBDD> ls = getTVTRoomEventsSQL(0,  user.eventId,2);
                // When several rows share the eventId, only the first one returned is updated; the
                // others are left as they are.
                if ((ls != null) && (ls.Count > 0))
                {
                    AjouteDebugSQL("updateOrCreateTVTRoomEventsSQL found");
                    // il existe, alors il faut le modifier
                    user.compteur = ls[0].compteur;
                    // The update keeps the stored row's roomId, eventId, bookingId, siteId,
                    // siteName, roomName and CreatedDate; only the fields the UPDATE lists take
                    // the new values.
                    TVTRoomEventUpdateSQL(user);
                }
                else
                {
                    AjouteDebugSQL("updateOrCreateTVTRoomEventsSQL not found");
                    // The User does not exist, create new one  
                    TVTRoomEventAddSQL(user);
                }
            }
        }


        /// <summary>
        /// Writes the changeable fields of the RoomEvents row whose compteur equals user.compteur:
        /// status, author and authorId, start and end dates, the last-modified fields and Param1 to
        /// Param5. roomId, eventId, bookingId, siteId, siteName, roomName and CreatedDate are
        /// written only by the insert. Unlike the Computers update, lastModifiedDate comes from the
        /// caller, not from the clock.
        /// </summary>
        public void TVTRoomEventUpdateSQL(TVTRoomEventBDD user)
        {
            SqlConnection connection = null;

            try
            {
                connection = new SqlConnection(myConnectionString);

                if (connection != null)
                {
                    connection.Open();
                    string soustring;
                    soustring = "UPDATE RoomEvents SET RoomEvents.[status]=@status,RoomEvents.[author]=@author,RoomEvents.[authorId]=@authorId,RoomEvents.[StartDate]=@StartDate,RoomEvents.[EndDate]=@EndDate,RoomEvents.[lastModifiedDate]=@lastModifiedDate,RoomEvents.[lastModifiedBy]=@lastModifiedBy,RoomEvents.[lastModifiedId]=@lastModifiedId,RoomEvents.[Param1]=@Param1,RoomEvents.[Param2]=@Param2,RoomEvents.[Param3]=@Param3,RoomEvents.[Param4]=@Param4,RoomEvents.[Param5]=@Param5 WHERE ((RoomEvents.Compteur)=@compteur);";
                    // Only the SQL text with its placeholders goes to the log, not the parameter
                    // values.
                    AjouteDebugSQL("TVTRoomEventBDDUpdateSQL:"+soustring);
                    SqlCommand sc = new SqlCommand(soustring);

                    // Affectation des parametres constants

                    sc.Parameters.Add("@status", SqlDbType.Int).Value = user.status;
                    // author and lastModifiedBy use size 512, so at most 512 characters of each
                    // are sent; null becomes an empty string.
                    sc.Parameters.Add("@author", SqlDbType.NVarChar, 512).Value = ((user.author == null) || user.author.Equals("")) ? "" : user.author;
                    sc.Parameters.Add("@authorId", SqlDbType.Int).Value = user.authorId;
                    // These dates must fall within the SQL datetime range, which starts in 1753.
                    // An unset DateTime makes the command throw, the catch logs it, and the row
                    // stays unchanged.
                    sc.Parameters.Add("@StartDate", SqlDbType.DateTime).Value = user.StartDate;
                    sc.Parameters.Add("@EndDate", SqlDbType.DateTime).Value = user.EndDate;
                    sc.Parameters.Add("@lastModifiedDate", SqlDbType.DateTime).Value = user.lastModifiedDate;
                    sc.Parameters.Add("@lastModifiedBy", SqlDbType.NVarChar, 512).Value = ((user.lastModifiedBy == null) || user.lastModifiedBy.Equals("")) ? "" : user.lastModifiedBy;
                    sc.Parameters.Add("@lastModifiedId", SqlDbType.Int).Value = user.lastModifiedId;
                    sc.Parameters.Add("@Param1", SqlDbType.NVarChar, -1).Value = ((user.Param1 == null) || user.Param1.Equals("")) ? "" : user.Param1;
                    sc.Parameters.Add("@Param2", SqlDbType.NVarChar, -1).Value = ((user.Param2 == null) || user.Param2.Equals("")) ? "" : user.Param2;
                    sc.Parameters.Add("@Param3", SqlDbType.NVarChar, -1).Value = ((user.Param3 == null) || user.Param3.Equals("")) ? "" : user.Param3;
                    sc.Parameters.Add("@Param4", SqlDbType.NVarChar, -1).Value = ((user.Param4 == null) || user.Param4.Equals("")) ? "" : user.Param4;
                    sc.Parameters.Add("@Param5", SqlDbType.NVarChar, -1).Value = ((user.Param5 == null) || user.Param5.Equals("")) ? "" : user.Param5;

                    sc.Parameters.Add("@compteur", SqlDbType.Int).Value = user.compteur;
                    sc.Connection = connection;
                    // A compteur that matches no row gives zero rows affected, which passes
                    // silently.
                    sc.ExecuteNonQuery();
                    sc.Dispose();

                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("TVTRoomEventBDDUpdateSQL: error:" + error);

            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == System.Data.ConnectionState.Open)
                    {
                        connection.Close();
                    }
                    connection.Dispose();
                }
            }
        }
        

        /// <summary>
        /// Deletes RoomEvents rows by mode: 1 removes all rows whose bookingId equals id, 2 removes
        /// all rows with that eventId, and 0 removes the single row whose compteur is id. Modes 1
        /// and 2 can remove several rows at once, for example every event that belongs to one
        /// booking.
        /// </summary>
        public void TVTRoomEventDeleteSQL(int id,string eventId, int mode)
        {
            // data provider (ADO)

            SqlConnection connection = null;

            try
            {
                AjouteDebugSQL("TVTComputerDelete mode="+mode+" eventId="+eventId);
                connection = new SqlConnection(myConnectionString);   // SQL server
                if (connection != null)
                {
                    connection.Open();
                    string soustring;
                    switch (mode)
                    {

                        case 1: // bookingId
                            soustring = "DELETE FROM RoomEvents WHERE (((RoomEvents.bookingId)=@id));";
                            break;

                        case 2:  // eventId
                            soustring = "DELETE FROM RoomEvents WHERE (RoomEvents.eventId=@eventId);";
                            break;
                        default:  // compteur
                            soustring = "DELETE FROM RoomEvents WHERE (((RoomEvents.compteur)=@id));";
                        break;
                    }

                    SqlCommand sc = new SqlCommand(soustring);
                    if ((mode == 1) || (mode==0))
                    { //  bookingId ou id à supprimer
                        sc.Parameters.Add("@id", SqlDbType.Int).Value = id;
                    }
                    // A null eventId is matched as an empty string, so it deletes the rows that
                    // were inserted with a null eventId.
                    if (mode == 2)
                    {
                        // eventId
                        sc.Parameters.Add("@eventId", SqlDbType.NVarChar,-1).Value = ((eventId == null) || eventId.Equals("")) ? "" : eventId;
                    }
                    sc.Connection = connection;
                    sc.ExecuteNonQuery();
                    sc.Dispose();

                }
            }
            catch (Exception e)
            {
                // The failure is logged and kept in error; the caller gets no other sign of it.
                AjouteDebugSQL("TVTComputerDelete: exception: "+ e.Message);
                error = e.Message;
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == System.Data.ConnectionState.Open)
                    {
                        connection.Close();
                    }
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Inserts a full RoomEvents row, including the fields the update never changes, then reads
        /// the generated compteur back into user. CreatedDate and lastModifiedDate are written
        /// exactly as set on the object; nothing here stamps them. updateOrCreateTVTRoomEventsSQL
        /// checks the eventId before calling this, so one event is not stored twice.
        /// </summary>
        public void TVTRoomEventAddSQL(TVTRoomEventBDD user)
        {
            SqlConnection connection = null;
            try
            {
                    connection = new SqlConnection(myConnectionString);
                if (connection != null)
                {
                    connection.Open();
                    string soustring;
                    // compteur is not in the column list; the database generates it, and Select
                    // @@Identity returns it below.
                    soustring = "INSERT INTO RoomEvents([bookingId],[siteId],[roomId],[eventId],[status],[author],[authorId],[StartDate],[EndDate],[CreatedDate],[lastModifiedDate],[lastModifiedBy],[lastModifiedId],[siteName],[roomName],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (@bookingId,@siteId,@roomId,@eventId,@status,@author,@authorId,@StartDate,@EndDate,@CreatedDate,@lastModifiedDate,@lastModifiedBy,@lastModifiedId,@siteName,@roomName,@Param1,@Param2,@Param3,@Param4,@Param5);";

                    SqlCommand sc = new SqlCommand(soustring);

                    // Affectation des parametres constants


                    sc.Parameters.Add("@bookingId", SqlDbType.Int).Value = user.bookingId;
                    sc.Parameters.Add("@siteId", SqlDbType.Int).Value = user.siteId;
                    sc.Parameters.Add("@roomId", SqlDbType.Int).Value = user.roomId;
                    // A null eventId is stored as an empty string, which is also what the eventId
                    // lookups and deletes send for a null argument, so such rows can still be
                    // found.
                    sc.Parameters.Add("@eventId", SqlDbType.NVarChar, -1).Value = ((user.eventId == null) || user.eventId.Equals("")) ? "" : user.eventId;
                    sc.Parameters.Add("@status", SqlDbType.Int).Value = user.status;
                    sc.Parameters.Add("@author", SqlDbType.NVarChar, 512).Value = ((user.author == null) || user.author.Equals("")) ? "" : user.author;
                    sc.Parameters.Add("@authorId", SqlDbType.Int).Value = user.authorId;
                    sc.Parameters.Add("@StartDate", SqlDbType.DateTime).Value = user.StartDate;
                    sc.Parameters.Add("@EndDate", SqlDbType.DateTime).Value = user.EndDate;
                    sc.Parameters.Add("@CreatedDate", SqlDbType.DateTime).Value = user.CreatedDate;
                    sc.Parameters.Add("@lastModifiedDate", SqlDbType.DateTime).Value = user.lastModifiedDate;
                    sc.Parameters.Add("@lastModifiedBy", SqlDbType.NVarChar, 512).Value = ((user.lastModifiedBy == null) || user.lastModifiedBy.Equals("")) ? "" : user.lastModifiedBy;
                    sc.Parameters.Add("@lastModifiedId", SqlDbType.Int).Value = user.lastModifiedId;
                    sc.Parameters.Add("@siteName", SqlDbType.NVarChar, -1).Value = ((user.siteName == null) || user.siteName.Equals("")) ? "" : user.siteName;
                    // roomName is limited to 512 characters, while siteName is sent as
                    // nvarchar(max).
                    sc.Parameters.Add("@roomName", SqlDbType.NVarChar, 512).Value = ((user.roomName == null) || user.roomName.Equals("")) ? "" : user.roomName;
                    sc.Parameters.Add("@Param1", SqlDbType.NVarChar, -1).Value = ((user.Param1 == null) || user.Param1.Equals("")) ? "" : user.Param1;
                    sc.Parameters.Add("@Param2", SqlDbType.NVarChar, -1).Value = ((user.Param2 == null) || user.Param2.Equals("")) ? "" : user.Param2;
                    sc.Parameters.Add("@Param3", SqlDbType.NVarChar, -1).Value = ((user.Param3 == null) || user.Param3.Equals("")) ? "" : user.Param3;
                    sc.Parameters.Add("@Param4", SqlDbType.NVarChar, -1).Value = ((user.Param4 == null) || user.Param4.Equals("")) ? "" : user.Param4;
                    sc.Parameters.Add("@Param5", SqlDbType.NVarChar, -1).Value = ((user.Param5 == null) || user.Param5.Equals("")) ? "" : user.Param5;
                        
                    sc.Connection = connection;
                    // The identity query must run on this same connection before it closes,
                    // because @@Identity is scoped to the session.
                    sc.ExecuteNonQuery();

                    // get dernier id
                    soustring = "Select @@Identity";
                    sc.CommandText = soustring;
                    // A new row numbered 88 sets user.compteur to 88, so later updateOrCreate
                    // calls update that row by compteur. If the insert failed, compteur stays 0.
                    user.compteur = Convert.ToInt32(sc.ExecuteScalar());

                    sc.Dispose();

                }
            }
            catch (Exception e)
            {
                // The message is stored in error and logged; compteur left at 0 is the visible
                // sign that the insert failed.
                error = e.Message;
                AjouteDebugSQL("TVTRoomEventAddSQL: error:" + error);
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == System.Data.ConnectionState.Open)
                    {
                        connection.Close();
                    }
                    connection.Dispose();
                }
            }

        }

    }
}
