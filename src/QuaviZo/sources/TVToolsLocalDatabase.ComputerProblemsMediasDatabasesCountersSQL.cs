using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;


namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Recherche les records des erreurs d'un poste en fonction des critères 
        /// mode=0 quelque soit le mode on renvoie la liste des erreurs
        ///                    mode=1 cherche les erreurs du poste id
        ///                    mode=2 cherche les erreurs du poste EVW id
        ///                    mode=3 cherche la dernière erreur du poste EVW id
        ///                    mode=4 cherche les erreurs des postes de la liste name id
        /// </summary>
        /// <param name="id">id du poste sql du poste ou id poste evw</param>
        /// <param name="name">nom du poste</param>
        /// <param name="mode">mode de recherche</param>
        /// <returns></returns>
        //search records computers problem by mode
        // mode=0 => return all error msg sql records
        // mode=1 => searching error msg for sql record TVTComputer id=id 
        // mode=2 => searching error msg for TVToolsDB evw Computer id=id
        // mode=3 => searching last error msg for TVToolsDB evw Computer id=id
        // mode=4 => searching for last error in listof ids
        public List<TVTComputerProblem> getTVTComputerProblemsSQL(int id, string name, int mode)
        {
            // Initializing the DataTable
            List<TVTComputerProblem> userList = new List<TVTComputerProblem>();
            // The connection is declared outside the try so that the finally block can close and
            // dispose it even when Open or the query throws.
            SqlConnection myConnection = null;
            try
            {
                // Database connection String
                myConnection = new SqlConnection(myConnectionStringRead);
                // Open the Database Connection
                if(myConnection!=null)
                { 		
                myConnection.Open();

                // Simple Select Query
                string sSQL = "";
                    // Simple Select Query
                    // quelque soit le mode on renvoie la liste des erreurs
                //                    mode=1 cherche les erreurs du poste id
                //                    mode=2 cherche les erreurs du poste EVW id
                //                    mode=3 cherche la dernière erreur du poste EVW id
                //                    mode=4 cherche les erreurs des postes de la liste name id
                switch (mode)
                    {
                        case 1:
                            // Mode 1 filters on the row's own key, compteur, so it returns at most
                            // one row when compteur is unique. The other filtered modes match
                            // compteurEVW instead.
                            sSQL = "SELECT * FROM ComputersProblems WHERE ComputersProblems.compteur=@id;";
                            break;
                        case 2:
                            sSQL = "SELECT * FROM ComputersProblems WHERE ComputersProblems.compteurEVW=@id ORDER BY ComputersProblems.dt DESC;";
                            break;
                        case 3:
                            // TOP 1 combined with dt DESC returns only the newest error of that
                            // workstation. If it has no rows, the list comes back empty.
                            sSQL = "SELECT TOP 1 * FROM ComputersProblems WHERE ComputersProblems.compteurEVW=@id ORDER BY ComputersProblems.dt DESC;";
                            break;
                        case 4:
                            // @name is a comma-separated list of compteurEVW values, for example
                            // "12,40,7". STRING_SPLIT cuts it into pieces and each piece is cast
                            // to INT. A piece that is not a number makes the CAST fail, the
                            // exception is logged and the list comes back empty. The result is
                            // capped at the 2000 newest rows across all listed workstations.
                            sSQL = "SELECT TOP 2000 * FROM ComputersProblems WHERE ComputersProblems.compteurEVW IN (SELECT CAST(value AS INT) FROM STRING_SPLIT(@name, ',')) ORDER BY ComputersProblems.dt DESC;";
                            break;
                        default:
                            // Mode 0 and any mode not listed above return every row, newest first.
                            sSQL = "SELECT * FROM ComputersProblems ORDER BY ComputersProblems.dt DESC;";
                        break;
                }


                // SQL Command
                SqlCommand myCommand = new SqlCommand(sSQL);
                myCommand.Connection = myConnection;
                    // Add parameters
                    if (mode >= 1 && mode <= 3)
                    {
                        // Only modes 1 to 3 use @id, so the parameter is added for those modes
                        // alone.
                        myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
                    }
                    // A null name is sent as an empty string, so the parameter always has a value.
                    if (mode == 4)  
                    { 
                     // Utilisation du paramètre nvarchar(max) pour passer la chaîne de valeurs
                    myCommand.Parameters.Add("@name", SqlDbType.NVarChar, -1).Value = name ?? "";
                    }
                // Read the results (records)
                SqlDataReader myReader = myCommand.ExecuteReader();
                while (myReader.Read())
                {
                        // Add item to temporary list
                        TVTComputerProblem user = new TVTComputerProblem();
                        // With SELECT *, the ordinals 0 to 9 must follow the column order of
                        // ComputersProblems. A NULL column leaves the matching field at its
                        // default value.
                        if (myReader.IsDBNull(0) == false)
                            user.compteur = myReader.GetInt32(0);
                        if (myReader.IsDBNull(1) == false)
                            user.compteurEVW = myReader.GetInt32(1);
                        if (myReader.IsDBNull(2) == false)
                            user.dt = myReader.GetDateTime(2);
                        if (myReader.IsDBNull(3) == false)
                            user.type = myReader.GetInt32(3);
                        if (myReader.IsDBNull(4) == false)
                            user.state = myReader.GetInt32(4);
                        if (myReader.IsDBNull(5) == false)
                            user.stateDate = myReader.GetDateTime(5);
                        if (myReader.IsDBNull(6) == false)
                            user.infos = myReader.GetString(6);
                        if (myReader.IsDBNull(7) == false)
                            user.mails = myReader.GetString(7);
                        if (myReader.IsDBNull(8) == false)
                            user.Param1 = myReader.GetString(8);
                        if (myReader.IsDBNull(9) == false)
                            user.Param2 = myReader.GetString(9);

                        // Every row read before a failure stays in the list, because the catch
                        // does not clear it.
                        userList.Add(user);
                }
                // Close the myReader Connection
                myReader.Close();
                myReader.Dispose();
                myCommand.Dispose();
                }
            }
            catch (Exception localException)
            {
                // Errors are not rethrown. The caller gets whatever list was built so far, which
                // is empty if the failure happened before reading, and the message is kept in
                // error.
                error = localException.Message;
                AjouteDebugSQL(error);
            }
            finally
            {
                // The connection is disposed on every path. Close is called only when Open
                // succeeded.
                if( myConnection != null )
                {
                    if( myConnection.State == ConnectionState.Open )
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
            // Return list
            return userList;
        }

        //create computers problem record
        public void updateOrCreateTVTComputerProblemsSQL(TVTComputerProblem user)
        {
            // A compteur of 0 marks a record that has never been stored. Any other value is taken
            // as an existing key, and the record is updated.
            if (user.compteur != 0)
                TVTComputerProblemUpdateSQL(user);
            else
                TVTComputerProblemdAddSQL(user);
        }

        //update computers problem record
        public void TVTComputerProblemUpdateSQL(TVTComputerProblem user)
        {
            SqlConnection myConnection = null;
            try
            {
                  // Update SQL database
                // Database connection String
                myConnection = new SqlConnection(myConnectionString);
                // Open the Database Connection
                if (myConnection != null)
                { 
                    myConnection.Open();
                    // The UPDATE overwrites every column, so fields left at their default on the
                    // object replace the stored values.
                    string sSQL = "UPDATE ComputersProblems SET ComputersProblems.[compteurEVW]=@compteurEVW,ComputersProblems.[dt]=@maDate,ComputersProblems.[type]=@type,ComputersProblems.[state]=@state,ComputersProblems.[stateDate]=@maDate1,ComputersProblems.[infos]=@infos,ComputersProblems.[mails]=@mails,ComputersProblems.[Param1]=@Param1,ComputersProblems.[Param2]=@Param2 WHERE ((ComputersProblems.Compteur)=@compteur);";
                    // The logged text is the SQL with placeholders only. Parameter values are not
                    // written to the log.
                    AjouteDebugSQL("TVTComputerProblemUpdateSQL:" + sSQL); 
                    SqlCommand myCommand = new SqlCommand(sSQL);
                    myCommand.Parameters.Add("@compteurEVW", SqlDbType.Int).Value = user.compteurEVW;
                    myCommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value = user.dt;
                    myCommand.Parameters.Add("@type", SqlDbType.Int).Value = user.type;
                    myCommand.Parameters.Add("@state", SqlDbType.Int).Value = user.state;
                    myCommand.Parameters.Add("@maDate1", SqlDbType.DateTime).Value = user.stateDate;
                    // Null strings are stored as empty strings, so after a round trip these
                    // columns read back as "" and no longer as null.
                    myCommand.Parameters.Add("@infos", SqlDbType.NVarChar, -1).Value = user.infos ?? "";
                    myCommand.Parameters.Add("@mails", SqlDbType.NVarChar, 512).Value = user.mails ?? "";
                    myCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, -1).Value = user.Param1 ?? "";
                    myCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, -1).Value = user.Param2 ?? "";
                    myCommand.Parameters.Add("@compteur", SqlDbType.Int).Value = user.compteur;
                    myCommand.Connection = myConnection;
                    // If no row has this compteur, nothing is changed and nothing is reported.
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception localException)
            {
                error = localException.Message;
                AjouteDebugSQL("TVTComputerProblemUpdateSQL: error:"+error);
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

        //delete computers problem record
        // mode=0 => delete records with compteur = id
        // mode=1 => delete all records with compteurEVW = id and before date
        public void TVTComputerProblemDeleteSQL(int id, int mode ,DateTime maDate)
        {
            SqlConnection myConnection = null;
            try
            {
                // Database connection String
                myConnection = new SqlConnection(myConnectionString);
                // Open the Database Connection
                if (myConnection != null)
                { 
                    myConnection.Open();
                    // Delete Entry in SQL database
                    string sSQL = "DELETE FROM ComputersProblems WHERE (((ComputersProblems.compteur)=@id));";
                    // Mode 1 is the only alternative. Mode 0 and any other value delete the single
                    // row whose compteur equals id.
                    switch (mode)
                    {
                        case 1:
                            // The date bound is inclusive: rows stamped exactly at maDate are
                            // deleted too.
                            sSQL = "DELETE FROM ComputersProblems WHERE ComputersProblems.compteurEVW=@id AND ComputersProblems.dt<=@maDate;";
                            break;
                    }
                    SqlCommand myCommand = new SqlCommand(sSQL);
                    myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
                    // @maDate appears only in the mode 1 statement, so maDate is ignored in the
                    // other modes.
                    if (mode == 1)
                    {
                        myCommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value = maDate;
                    }
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception localException)
            {
                // Failures here are stored in error but not logged, unlike the other methods.
                error = localException.Message;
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

        //create computers problem record
        public void TVTComputerProblemdAddSQL(TVTComputerProblem user)
        {

            SqlConnection myConnection = null;
            try
            {
                // Add Entry in SQL database
                // Database connection String
                myConnection = new SqlConnection(myConnectionString);
                // Open the Database Connection
                if (myConnection != null)
                { 
                    myConnection.Open();
                    // compteur is left out because the database fills it in. It is read back just
                    // below.
                    string sSQL = "INSERT INTO ComputersProblems([compteurEVW],[dt],[type],[state],[stateDate],[infos],[mails],[Param1],[Param2]) VALUES (@compteurEVW,@maDate,@type,@state,@maDate1,@infos,@mails,@Param1,@Param2);";
                    SqlCommand myCommand = new SqlCommand(sSQL);

                    myCommand.Parameters.Add("@compteurEVW", SqlDbType.Int).Value = user.compteurEVW;
                    myCommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value = user.dt;
                    myCommand.Parameters.Add("@type", SqlDbType.Int).Value = user.type;
                    myCommand.Parameters.Add("@state", SqlDbType.Int).Value = user.state;
                    myCommand.Parameters.Add("@maDate1", SqlDbType.DateTime).Value = user.stateDate;
                    myCommand.Parameters.Add("@infos", SqlDbType.NVarChar, -1).Value = user.infos ?? "";
                    myCommand.Parameters.Add("@mails", SqlDbType.NVarChar, 512).Value = user.mails ?? "";
                    myCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, -1).Value = user.Param1 ?? "";
                    myCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, -1).Value = user.Param2 ?? "";

                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                    // @@Identity is read on the same open connection, which keeps it inside the
                    // session of the INSERT. It returns the last identity produced in that
                    // session.
                    sSQL = "Select @@Identity";
                    myCommand.CommandText = sSQL;
                    // Writing the new key back into the object means a later
                    // updateOrCreateTVTComputerProblemsSQL call on it takes the update path. If
                    // the insert fails, compteur stays 0.
                    user.compteur = Convert.ToInt32(myCommand.ExecuteScalar());

                    myCommand.Dispose();

                }
            }
            catch (Exception localException)
            {
                error = localException.Message;
                AjouteDebugSQL("TVTComputerProblemdAddSQL  exception: " + error);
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

        // Searching for a TVTMediasDatabases
        // mode=0         return all the tvtMediasDatabases
        // mode=1         return the tvtMediasDatabases for mediaId
        // mode=2         return the tvtMediasDatabases for mediaId in databaseId
        public List<TVTMediasDatabase> getTVTMediasDatabasesSQL(int mediaId, int databaseId, int mode)
        {
            List<TVTMediasDatabase> userList = new List<TVTMediasDatabase>();
            SqlConnection myConnection = null;
            try
            {
                // Database connection String
                myConnection = new SqlConnection(myConnectionStringRead);
                // Open the Database Connection
                if (myConnection != null)
                { 	
                    myConnection.Open();
                    string sSQL = "";
// Simple Select Query
                switch (mode)
                {
                    case 1:
                        // Mode 1 returns every database linked to the media.
                        sSQL = "SELECT * FROM MediasDatabases WHERE MediasDatabases.mediaId=@mediaId;";
                        break;

                    case 2:
                        sSQL = "SELECT * FROM MediasDatabases WHERE MediasDatabases.mediaId=@mediaId AND MediasDatabases.databaseId=@databaseId;";
                        break;

                    default:
                        // Mode 0 and any other mode return the whole table.
                        sSQL = "SELECT * FROM MediasDatabases;";
                        break;
                }
                
                // SQL Command
                SqlCommand myCommand = new SqlCommand(sSQL);
                myCommand.Connection = myConnection;
                // @mediaId is added in every mode, including mode 0, whose query does not use it.
                myCommand.Parameters.Add("@mediaId", SqlDbType.Int).Value = mediaId;
                if (mode == 2 )
                { 
                myCommand.Parameters.Add("@databaseId", SqlDbType.Int).Value = databaseId;
                }

                // Read the results (records)
                SqlDataReader myReader = myCommand.ExecuteReader();
                    while (myReader.Read())
                    {
                        // Add item to temporary list
                        TVTMediasDatabase user = new TVTMediasDatabase();
                        // The ordinals 0 to 3 must follow the column order of MediasDatabases:
                        // compteur, mediaId, dataBaseId, recordId.
                        if (myReader.IsDBNull(0) == false)
                            user.compteur = myReader.GetInt32(0);
                        if (myReader.IsDBNull(1) == false)
                            user.mediaId = myReader.GetInt32(1);
                        if (myReader.IsDBNull(2) == false)
                            user.dataBaseId = myReader.GetInt32(2);
                        if (myReader.IsDBNull(3) == false)
                            user.recordId = myReader.GetInt32(3);
 
                       userList.Add(user);
                    }
                // Close the myReader Connection
                myReader.Close();
                myReader.Dispose();
                myCommand.Dispose();
                }
            }
            catch (Exception localException)
            {
                error = localException.Message;
                AjouteDebugSQL(error);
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
            // Return list
            return userList;
        }

        // mode=1         appelé par le watcher si le media est trouvé on met a jour la bdd addl
        //                si le media n'existe pas on ajoute l'entrée
        // setFlag permet de mettre les flags de réinitialisation a 0 avant que le watcher finisses son travail
        public bool createTVTMediasDatabasesSQL(int mediaId, int databaseId,bool setFlag=true)
        {
            // The lookup uses mode 2, so only links for this exact media and database pair count.
            List<TVTMediasDatabase> users = getTVTMediasDatabasesSQL(mediaId, databaseId, 2);
            // A failed lookup also returns an empty list, so a read error leads to an insert here.
            if(users == null || users.Count == 0 )
                { TVTMediasDatabasedAddSQL(mediaId, databaseId); 
                return true; 
                }
            else
            { 
                // recordId serves as the "seen" flag. The watcher first sets every flag to 0
                // (SetFlag mode 0), then marks each link it finds as 1 through this path, and
                // finally removes the links still at 0 (Delete mode 1). With setFlag false, an
                // existing link keeps its current flag.
                if (setFlag == true)
                {
                    // More than one row can match the same pair, and each one is marked.
                    for (int i = 0; i < users.Count; i++)
                    {
                        TVTMediasDatabasedSetFlagSQL(1, users[i].compteur);
                    }
                }
                // true means a link was added, false means it already existed.
                return false;
            }
        }

        //delete tvtMediasDatabases record
        // mode=0 delete the record with id dans database 
        // mode=1 delete tous le records qui n'ont pas été verifié par le watcher 
        // mode=2 delete tous les records dont le mediaId et dataBaseId sont id et mdbId
        // mode=3  dataBaseId mdbId 
        public void TVTMediasDatabaseDeleteSQL(int id, int mode, int mdbId = 0)
        {
            SqlConnection myConnection = null;
            try
            {
                // Database connection String
                myConnection = new SqlConnection(myConnectionString);
                // Open the Database Connection
                if (myConnection != null)
                { 
                 //delete from mdbId DataBases
                myConnection.Open();
                string sSQL = "";
                    switch (mode)
                    {
                        case 1:
                            // Removes every link the watcher did not mark during the pass, meaning
                            // links still at 0 after the reset.
                            sSQL = "DELETE FROM MediasDatabases WHERE MediasDatabases.recordId=0;";
                            break;
                        case 2:
                            // In this mode, id holds a mediaId and not a compteur.
                            sSQL = "DELETE FROM MediasDatabases WHERE MediasDatabases.mediaId=@id AND MediasDatabases.dataBaseId=@mdbId;";
                            break;
                        case 3:
                            // Removes every link that points to database mdbId.
                            sSQL = "DELETE FROM MediasDatabases WHERE MediasDatabases.dataBaseId=@mdbId;";
                            break;
                        default:
                            // Mode 0 and any other value delete by row key.
                            sSQL = "DELETE FROM MediasDatabases WHERE MediasDatabases.compteur=@id;";
                            break;
                    }
                // Delete Entry in SQL database
                SqlCommand myCommand = new SqlCommand(sSQL);
                myCommand.Connection = myConnection;
                // Each parameter is added only for the modes whose statement uses it. mdbId
                // defaults to 0, which modes 2 and 3 would then use as the value.
                if (mode == 0 || mode == 2)
                {
                    myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
                }
                if (mode == 2 || mode == 3)
                {
                    myCommand.Parameters.Add("@mdbId", SqlDbType.Int).Value = mdbId;
                }
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
                }
            }
            catch (Exception localException)
            {
                error = localException.Message;
                AjouteDebugSQL("TVTMediasDatabaseDelete error="+ localException.Message);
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

        //create tvtMediasDatabases record
        public void TVTMediasDatabasedAddSQL(int mediaId, int databaseId)
        {
            SqlConnection myConnection = null;
            try
            {
                // Add Entry in SQL database
                // Database connection String
                myConnection = new SqlConnection(myConnectionString);
                // Open the Database Connection
                if (myConnection != null)
                { 
                    myConnection.Open();
                    // recordId is fixed at 1, so a new link counts as seen for the pass in
                    // progress.
                    string sSQL = "INSERT INTO MediasDatabases([mediaId],[dataBaseId],[recordId]) VALUES (@mediaId,@databaseId,@recordId);";
                    SqlCommand myCommand = new SqlCommand(sSQL);

                    myCommand.Parameters.Add("@mediaId", SqlDbType.Int).Value = mediaId;
                    myCommand.Parameters.Add("@databaseId", SqlDbType.Int).Value = databaseId;
                    myCommand.Parameters.Add("@recordId", SqlDbType.Int).Value = 1;


                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                }
            }
            catch (Exception localException)
            {
                AjouteDebugSQL("TVTMediasDatabasedAddSQL error=" + localException.Message);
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

        // mode=0 tous les records flag à 0
        // mode=1 tous les records flag dont l'id est pasé en param à 1
        // appelé par le watcher pour réinitialisé les jobs 

        public void TVTMediasDatabasedSetFlagSQL(int mode,int id)
        {
            SqlConnection myConnection = null;
            try
            {
                // Update SQL database
                // Database connection String
                myConnection = new SqlConnection(myConnectionString);
                // Open the Database Connection
                if (myConnection != null)
                { 
                    myConnection.Open();
                    string sSQL = "";
                    // Mode 1 sets the flag of one row. Mode 0 and any other value reset every row
                    // in the table to 0.
                    if (mode == 1)
                    {
                        // The value '1' is a string literal that SQL Server converts to the
                        // integer column type.
                        sSQL = "UPDATE MediasDatabases SET MediasDatabases.[recordId]='1' WHERE MediasDatabases.compteur=@id;";
                    }
                    else
                    {
                        sSQL = "UPDATE MediasDatabases SET MediasDatabases.[recordId]='0';";
                    }
                    SqlCommand myCommand = new SqlCommand(sSQL);
                    if (mode == 1)
                    {
                        myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
                    }
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                }
            }
            catch (Exception localException)
            {
                AjouteDebugSQL("TVTMediasDatabasedSetFlagSQL error=" + localException.Message);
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

        // Searching for a TVTMediasDatabases2
        // mode=0         return all the tvtMediasDatabases2
        // mode=1         return the tvtMediasDatabases2 for mediaId
        // mode=2         return the tvtMediasDatabases2 for mediaId in databaseId
        // mode=3         return the tvtMediasDatabases2 in databaseId
        public List<TVTMediasDatabase> getTVTMediasDatabases2SQL(int mediaId, int databaseId, int mode)
        {
            List<TVTMediasDatabase> userList = new List<TVTMediasDatabase>();
            SqlConnection myConnection = null;
            try
            {
                // Database connection String
                myConnection = new SqlConnection(myConnectionStringRead);
                // Open the Database Connection
                if (myConnection != null)
                { 	
                    myConnection.Open();
                    string sSQL = "";
                    // Simple Select Query
                    switch (mode)
                    {
                        case 1:
                            // MediasDatabases2 is handled exactly like MediasDatabases: same
                            // columns, same flag cycle.
                            sSQL = "SELECT * FROM MediasDatabases2 WHERE MediasDatabases2.mediaId=@mediaId;";
                            break;

                        case 2:
                            sSQL = "SELECT * FROM MediasDatabases2 WHERE MediasDatabases2.mediaId=@mediaId AND MediasDatabases2.databaseId=@databaseId;";
                            break;

                        case 3:
                            // Mode 3 is only available on this table. It lists every media linked
                            // to one database.
                            sSQL = "SELECT * FROM MediasDatabases2 WHERE MediasDatabases2.databaseId=@databaseId;";
                            break;

                        default:
                            sSQL = "SELECT * FROM MediasDatabases2;";
                            break;
                    }

                    // SQL Command
                    SqlCommand myCommand = new SqlCommand(sSQL);
                    myCommand.Connection = myConnection;
                    // Each parameter is added only for the modes whose query uses it.
                    if (mode == 1 || mode == 2)
                    {
                        myCommand.Parameters.Add("@mediaId", SqlDbType.Int).Value = mediaId;
                    }
                    if (mode == 2 || mode == 3)
                    {
                        myCommand.Parameters.Add("@databaseId", SqlDbType.Int).Value = databaseId;
                    }

                    // Read the results (records)
                    SqlDataReader myReader = myCommand.ExecuteReader();
                while (myReader.Read())
                {
                        // Add item to temporary list
                        TVTMediasDatabase user = new TVTMediasDatabase();
                        // The ordinals must follow the column order of MediasDatabases2: compteur,
                        // mediaId, dataBaseId, recordId.
                        if (myReader.IsDBNull(0) == false)
                            user.compteur = myReader.GetInt32(0);
                        if (myReader.IsDBNull(1) == false)
                            user.mediaId = myReader.GetInt32(1);
                        if (myReader.IsDBNull(2) == false)
                            user.dataBaseId = myReader.GetInt32(2);
                        if (myReader.IsDBNull(3) == false)
                            user.recordId = myReader.GetInt32(3);

                        userList.Add(user);
                }
                // Close the myReader Connection
                myReader.Close();
                myReader.Dispose();
                myCommand.Dispose();
                }
            }
            catch (Exception localException)
            {
                error = localException.Message;
                AjouteDebugSQL(error);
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
            // Return list
            return userList;
        }

        // mode=1         appelé par le watcher si le media est trouvé on met a jour la bdd addl
        //                si le media n'existe pas on ajoute l'entrée
        // setFlag permet de mettre les flags de réinitialisation a 0 avant que le watcher finisses son travail
        public bool createTVTMediasDatabases2SQL(int mediaId, int databaseId, bool setFlag = true)
        {
            // Mode 2 looks up the exact media and database pair, the same as
            // createTVTMediasDatabasesSQL does for the first table.
            List<TVTMediasDatabase> users = getTVTMediasDatabases2SQL(mediaId, databaseId, 2);
            if (users == null || users.Count == 0)
            {
                // Inserted with recordId 1, already marked as seen.
                TVTMediasDatabase2AddSQL(mediaId, databaseId);
                return true;
            }
            else
            {
                // Marks every matching row as seen so the delete of unflagged rows (Delete mode 1)
                // keeps it.
                if (setFlag == true)
                {
                    for (int i = 0; i < users.Count; i++)
                    {
                        TVTMediasDatabase2SetFlagSQL(1, users[i].compteur);
                    }
                }
                // true means a link was added, false means it already existed.
                return false;
            }
        }

        //delete tvtMediasDatabases2 record
        // mode=0 delete the record with id dans database 
        // mode=1 delete tous le records qui n'ont pas été verifié par le watcher 
        // mode=2 delete tous les records dont le mediaId et dataBaseId sont id et mdbId
        // mode=3  dataBaseId mdbId 
        public void TVTMediasDatabase2DeleteSQL(int id, int mode, int mdbId = 0)
        {
            SqlConnection myConnection = null;
            try
            {
                // Database connection String
                myConnection = new SqlConnection(myConnectionString);
                // Open the Database Connection
                if (myConnection != null)
                { 
                    myConnection.Open();
                    //delete from mdbId DataBases
                    string sSQL = "";
                    switch (mode)
                    {
                        case 1:
                            // Removes the links left at recordId 0 after a watcher pass.
                            sSQL = "DELETE FROM MediasDatabases2 WHERE MediasDatabases2.recordId=0;";
                            break;
                        case 2:
                            // In this mode, id holds a mediaId.
                            sSQL = "DELETE FROM MediasDatabases2 WHERE MediasDatabases2.mediaId=@id AND MediasDatabases2.dataBaseId=@mdbId;";
                            break;
                        case 3:
                            sSQL = "DELETE FROM MediasDatabases2 WHERE MediasDatabases2.dataBaseId=@mdbId;";
                            break;
                        default:
                            sSQL = "DELETE FROM MediasDatabases2 WHERE MediasDatabases2.compteur=@id;";
                            break;
                    }
                    // Delete Entry in SQL database
                    SqlCommand myCommand = new SqlCommand(sSQL);
                    myCommand.Connection = myConnection;
                    // Parameters follow the modes that use them. Mode 1 takes none.
                    if (mode == 0 || mode == 2)
                    {
                        myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
                    }
                    if (mode == 2 || mode == 3)
                    {
                        myCommand.Parameters.Add("@mdbId", SqlDbType.Int).Value = mdbId;
                    }
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception localException)
            {
                error = localException.Message;
                AjouteDebugSQL("TVTMediasDatabase2Delete error=" + localException.Message);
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

        //create tvtMediasDatabases2 record
        public void TVTMediasDatabase2AddSQL(int mediaId, int databaseId)
        {
            SqlConnection myConnection = null;
            try
            {
                // Add Entry in SQL database
                // Database connection String
                myConnection = new SqlConnection(myConnectionString);
                // Open the Database Connection
                if (myConnection != null)
                { 
                    myConnection.Open();
                    // recordId starts at 1, marked as seen.
                    string sSQL = "INSERT INTO MediasDatabases2([mediaId],[dataBaseId],[recordId]) VALUES (@mediaId,@databaseId,@recordId);";
                    SqlCommand myCommand = new SqlCommand(sSQL);

                    myCommand.Parameters.Add("@mediaId", SqlDbType.Int).Value = mediaId;
                    myCommand.Parameters.Add("@databaseId", SqlDbType.Int).Value = databaseId;
                    myCommand.Parameters.Add("@recordId", SqlDbType.Int).Value = 1;


                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                }
            }
            catch (Exception localException)
            {
                AjouteDebugSQL("TVTMediasDatabase2AddSQL error=" + localException.Message);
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

        // mode=0 tous les records flag à 0
        // mode=1 tous les records flag dont l'id est pasé en param à 1
        // appelé par le watcher pour réinitialisé les jobs 

        public void TVTMediasDatabase2SetFlagSQL(int mode, int id)
        {
            SqlConnection myConnection = null;
            try
            {
                // Update SQL database
                // Database connection String
                myConnection = new SqlConnection(myConnectionString);
                // Open the Database Connection
                if (myConnection != null)
                { 
                    myConnection.Open();
                    string sSQL = "";
                    // Mode 0 and any other value reset the flag on every row in MediasDatabases2.
                    if (mode == 1)
                    {
                        sSQL = "UPDATE MediasDatabases2 SET MediasDatabases2.[recordId]='1' WHERE MediasDatabases2.compteur=@id;";
                    }
                    else
                    {
                        sSQL = "UPDATE MediasDatabases2 SET MediasDatabases2.[recordId]='0';";
                    }
                    SqlCommand myCommand = new SqlCommand(sSQL);
                    if (mode == 1)
                    {
                        myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
                    }
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                }
            }
            catch (Exception localException)
            {
                AjouteDebugSQL("TVTMediasDatabase2SetFlagSQL error=" + localException.Message);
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

        //===============================================================
        //            gestion des Unique Numbers
        //===============================================================
        // Système de nombres uniques avec SQL Server
        // Récupère la valeur actuelle d'une séquence sans l'incrémenter
        public int GetCurrentSequenceValue(string sequenceName)
        {
            SqlConnection myConnection = null;
            // 0 is returned both when the sequence does not exist and when the read fails.
            int currentValue = 0;
            
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string sSQL = "SELECT CurrentValue FROM Sequences WHERE SequenceName = @SequenceName";
                    
                    SqlCommand myCommand = new SqlCommand(sSQL, myConnection);
                    myCommand.Parameters.AddWithValue("@SequenceName", sequenceName);
                    
                    // This is the value the next GetNextSequenceValue call hands out, because that
                    // call returns CurrentValue before incrementing it.
                    object result = myCommand.ExecuteScalar();
                    if (result != null && result != DBNull.Value)
                    {
                        currentValue = Convert.ToInt32(result);
                    }
                }
            }
            catch (Exception ex)
            {
                // En cas d'erreur, retourner 0 (séquence non trouvée)
                Console.WriteLine("GetCurrentSequenceValue exception: " + ex.Message);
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
            
            return currentValue;
        }
        
        // Obtient le prochain nombre de façon atomique avec une transaction SQL
        // Simplifié: retourne directement le numéro utilisé
        public int GetNextSequenceValue(string sequenceName)
        {
            // A result of 0 means failure, because a created sequence starts at 1000 and only
            // grows.
            SqlConnection myConnection = null;
            int nextValue = 0;
            
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    
                    // Transaction pour garantir l'atomicité
                    using (SqlTransaction transaction = myConnection.BeginTransaction())
                    {
                        try
                        {
                            // 1. Récupérer la valeur actuelle
                            string updateSQL = @"
                            DECLARE @NextValue INT;
                            
                            UPDATE Sequences 
                            SET @NextValue = CurrentValue, 
                                CurrentValue = CurrentValue + 1,
                                LastUpdated = GETUTCDATE()
                            WHERE SequenceName = @SequenceName;
                            
                            SELECT @NextValue;";
                            
                            SqlCommand updateCommand = new SqlCommand(updateSQL, myConnection, transaction);
                            updateCommand.Parameters.AddWithValue("@SequenceName", sequenceName);
                            
                            object result = updateCommand.ExecuteScalar();
                            // If no row matches, the UPDATE never assigns @NextValue, so the
                            // SELECT returns NULL and the sequence is created below.
                            if (result != null && result != DBNull.Value)
                            {
                                nextValue = Convert.ToInt32(result);
                            }
                            else
                            {
                                // Créer la séquence si elle n'existe pas
                                string insertSQL = @"
                                INSERT INTO Sequences (SequenceName, CurrentValue, Description)
                                VALUES (@SequenceName, 1001, 'Séquence créée automatiquement');
                                
                                SELECT 1000;"; // Retourner la valeur qui sera utilisée
                                
                                SqlCommand insertCommand = new SqlCommand(insertSQL, myConnection, transaction);
                                insertCommand.Parameters.AddWithValue("@SequenceName", sequenceName);
                                
                                nextValue = Convert.ToInt32(insertCommand.ExecuteScalar());
                            }
                            
                            transaction.Commit();
                        }
                        catch
                        {
                            // The rollback undoes the partial work. The rethrow sends the
                            // exception to the outer catch, which makes the method return 0.
                            transaction.Rollback();
                            throw;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // En cas d'erreur, retourner 0
                Console.WriteLine("GetNextSequenceValue exception: " + ex.Message);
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
            
            return nextValue;
        }
        
        // Force la valeur d'une séquence (pour correction manuelle)
        public bool SetSequenceValue(string sequenceName, int newValue)
        {
            SqlConnection myConnection = null;
            bool success = false;
            
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    
                    // The statement updates the row if it exists and inserts it otherwise, so it
                    // works for both new and existing sequence names.
                    string sSQL = @"
                    IF EXISTS (SELECT 1 FROM Sequences WHERE SequenceName = @SequenceName)
                    BEGIN
                        UPDATE Sequences 
                        SET CurrentValue = @NewValue,
                            LastUpdated = GETUTCDATE()
                        WHERE SequenceName = @SequenceName;
                    END
                    ELSE
                    BEGIN
                        INSERT INTO Sequences (SequenceName, CurrentValue, Description)
                        VALUES (@SequenceName, @NewValue, 'Séquence créée manuellement');
                    END";
                    
                    SqlCommand myCommand = new SqlCommand(sSQL, myConnection);
                    myCommand.Parameters.AddWithValue("@SequenceName", sequenceName);
                    myCommand.Parameters.AddWithValue("@NewValue", newValue);
                    
                    myCommand.ExecuteNonQuery();
                    // true only means the statement ran without an exception.
                    success = true;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("SetSequenceValue exception: " + ex.Message);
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
            
            return success;
        }
        
        // nouvelles fonctions
        // retourne la liste des UniqueId presents en SQL
        // Return a list of UniqueIds
        public List<int> getUniqueIdsSQL()
        {
            // Initializing the DataTable
            List<int> userList =new List<int>();
            SqlConnection myConnection = null;
            try
            {
                // Database connection String
                myConnection = new SqlConnection(myConnectionStringRead);
                // Open the Database Connection
                if (myConnection != null)
                {
                    myConnection.Open();

                    // Simple Select Query
                    string sSQL = "";
                    // Only column ordinal 1 is read, so it must hold the id value. A NULL in that
                    // column throws, and the list then holds only the rows read before it.
                    sSQL = "SELECT * FROM UniqueIDs;";

                    // SQL Command
                    SqlCommand myCommand = new SqlCommand(sSQL);
                    myCommand.Connection = myConnection;

                    // Read the results (records)
                    SqlDataReader myReader = myCommand.ExecuteReader();
                    while (myReader.Read())
                    {
                        // Add item to temporary list
                        int sqlUniqueId = (myReader.GetInt32(1));
                            userList.Add(sqlUniqueId);
                    }
                    // Close the myReader Connection
                    myReader.Close();
                    myReader.Dispose();
                    myCommand.Dispose();
                }
            }
            catch (Exception localException)
            {
                error = localException.Message;
                AjouteDebugSQL("getUniqueIdsSQL exception:" + error);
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
            // Return list
            return userList;
        }

/// <summary>
/// createUniqueIDSQL pour les jobs. generates a unique number of 6 digits
        /// all UniqueIDs are stored on SQL server (UniqueId)
        /// one the number is created it is associated with userId (in order to find it later)
/// </summary>
/// <param name="userId"></param>
/// <returns></returns>
            public int createUniqueIDSQL(int userId)
            {
            // A fresh Random object is created on every call. Random.Next excludes its upper
            // bound, so ids fall between 100000 and 999998.
            Random rnd = new Random();
            // If the read fails, the list is empty, and the id is then generated without checking
            // for duplicates.
            List<int> dbIds = getUniqueIdsSQL();

            // Si dbIds est null ou vide, on peut directement générer un ID sans vérification
            if (dbIds == null || dbIds.Count == 0)
            {
                // With no known ids, any value is taken as it comes.
                int rndint = rnd.Next(100000, 999999);
                try
                {
                    createUniqueID1SQL(rndint, userId);
                }
                catch (Exception localException)
                {
                    error = localException.Message;
                    AjouteDebugSQL("createUniqueIDSQL exception:" + error);
                    return 0;
                }
                // The id is returned only once it has been stored. createUniqueID1SQL logs
                // its own errors and rethrows them, and 0 is returned on failure.
                return rndint;
            }

            int uniqueId;
            do
            {
                // Draws are repeated until the value is not among the ids that were read. The list
                // is a snapshot, so ids added after the read are not seen.
                uniqueId = rnd.Next(100000, 999999);
            } while (dbIds.Contains(uniqueId));

            // Sauvegarder l'ID unique dans la base de données
            try
            {
                createUniqueID1SQL(uniqueId, userId);
            }
            catch (Exception localException)
            {
                error = localException.Message;
                AjouteDebugSQL("createUniqueIDSQL exception:" + error);
                return 0;
            }
            // The number is returned only when the insert succeeded.
            return uniqueId;
        }


        public void createUniqueID1SQL(int Id, int userId)
        {
            SqlConnection myConnection = null;
            try
            {
                // Add Entry in SQL database
                // Database connection String
                myConnection = new SqlConnection(myConnectionString);
                // Open the Database Connection
                if(myConnection != null)
                {
                    myConnection.Open();
                    // The new id is linked to userId so it can be found again later.
                    string sSQL = "INSERT INTO UniqueIDs([uniqueId],[userId]) VALUES (@Id,@userId);";
                    SqlCommand myCommand = new SqlCommand(sSQL);
                    myCommand.Parameters.Add("@Id", SqlDbType.Int).Value = Id;
                    myCommand.Parameters.Add("@userId", SqlDbType.Int).Value = userId;
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                }
            }
            catch (Exception localException)
            {
                // Failures are logged and rethrown, so the catch blocks in createUniqueIDSQL
                // receive them.
                AjouteDebugSQL("createUniqueID1SQL error="+localException.Message);
                throw;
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
