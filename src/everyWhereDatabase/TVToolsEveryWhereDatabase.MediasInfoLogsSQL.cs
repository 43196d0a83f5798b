/*
 * Reads, inserts, updates and deletes rows in the MediasI, MediasInfo, BesatLogs, DeviceStates,
 * MasterDBVersions and PPCCommands tables of a SQL Server database. Every public method first
 * checks the shared ok flag and, unless it equals 1, returns a default (an empty list, 0, false,
 * null or nothing) without touching the database. Past that check, each method opens its own
 * SqlConnection from myConnectionString and closes and disposes it in a finally block, so no
 * connection is held between calls. Exceptions are caught rather than thrown: the message is
 * written into the caller's ref errorT, and some methods also pass it to AjouteDebugSQL. The
 * MediasI and MediasInfo methods share one row shape, which is read by column position and written
 * through named parameters, and on write the start and end dates are optional.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Data;

using QuaviZo.sources;

namespace everyWhereDatabase
{
    public partial class TVToolsEveryWhereDatabase
    {     
        /// <summary>
        /// Returns every MediasI row, sorted by Title, as TVToolsResponseMediasIEVW records. If an
        /// exception occurs, the method still returns the list as built so far: it is empty, or
        /// partly filled if a row fails mid-read, and errorT holds the message. On success errorT
        /// is not assigned, so it keeps whatever value the caller passed in.
        /// </summary>
        public List<TVToolsResponseMediasIEVW> getMediasIListSQL(int status, ref string errorT)
        {
            List<TVToolsResponseMediasIEVW> liste = new List<TVToolsResponseMediasIEVW>();

            SqlConnection cnn = null;

            // The guard sits before the try, so when ok is not 1 the method returns the empty list
            // without opening a connection or touching errorT.
            if (ok != 1) return liste;

            try
            {                                 
                cnn = new SqlConnection(myConnectionString);
                if (cnn != null)
                {
                    cnn.Open();

                    string strQuery = "";
                    // SELECT * returns the columns in table order, and the loop below reads them
                    // by ordinal. The table's order must therefore be compteur, idTVT, Title,
                    // filename, startD, endD, maxCount, then param1 to param4, for each typed
                    // getter to succeed.
                    strQuery = "SELECT * FROM MediasI ORDER BY MediasI.Title;";
                    
                    SqlCommand cmd = new SqlCommand(strQuery);
                    cmd.Connection = cnn;

                    SqlDataReader myReader = cmd.ExecuteReader();

                    while (myReader.Read())
                    {
                        TVToolsResponseMediasIEVW record = new TVToolsResponseMediasIEVW();

                        // Each field is set only when its column is not NULL, so a NULL leaves the
                        // record's field as it was constructed. If a column's type does not match
                        // its getter, the getter throws, which ends the loop and leaves the
                        // earlier rows in the returned list.
                        if (!myReader.IsDBNull(0)) record.compteur = myReader.GetInt32(0);
                        if (!myReader.IsDBNull(1)) record.idTVT = myReader.GetInt32(1);
                        if (!myReader.IsDBNull(2)) record.Title = myReader.GetString(2);
                        if (!myReader.IsDBNull(3)) record.filename = myReader.GetString(3);
                        if (!myReader.IsDBNull(4)) record.startD = myReader.GetDateTime(4);
                        if (!myReader.IsDBNull(5)) record.endD = myReader.GetDateTime(5);
                        if (!myReader.IsDBNull(6)) record.maxCount = myReader.GetInt32(6);

                        if (!myReader.IsDBNull(7)) record.param1 = myReader.GetString(7);
                        if (!myReader.IsDBNull(8)) record.param2 = myReader.GetString(8);
                        if (!myReader.IsDBNull(9)) record.param3 = myReader.GetString(9);
                        if (!myReader.IsDBNull(10)) record.param4 = myReader.GetString(10);

                        liste.Add(record);
                    }

                    // The reader and the command are released here, before finally closes the
                    // connection. If the loop throws, these lines are skipped and only the
                    // connection is closed.
                    myReader.Close();
                    myReader.Dispose();
                    cmd.Dispose();
                }
            }
            catch (Exception e)
            {
                // The message is both logged through AjouteDebugSQL and copied into errorT, and
                // execution then falls through to return the partly filled list.
                AjouteDebugSQL("getMediasIListSQL error=" + e.Message);
                errorT = e.Message;
            }
            finally
            {
                if (cnn != null)
                {
                    // Close runs only if Open succeeded. Dispose runs even when Open threw,
                    // because cnn was assigned before Open was called.
                    if (cnn.State == ConnectionState.Open) cnn.Close();
                    cnn.Dispose();
                }
            }

            return liste;
        }

        /// <summary>
        /// Inserts one MediasI row from the record and returns the identity value that the server
        /// generated for it. It returns 0 when ok is not 1 or when any step throws. The record's
        /// compteur is not sent, and the caller learns the new key only through the return value.
        /// </summary>
        public int insertMediasISQL(TVToolsResponseMediasIEVW computer, ref string errorT)
        {
            SqlConnection cnn = null;
            int res = 0;

            if (ok != 1) return 0;

            try
            {               
                cnn = new SqlConnection(myConnectionString);
                if (cnn != null)
                {
                    cnn.Open();

                    // The column list and the VALUES list are built in the same order, and each
                    // date column is appended together with its placeholder. When startD or endD
                    // is null, that column is left out of the INSERT and the table supplies its
                    // value. Example: with startD set and endD null, the text ends with
                    // ...,[param4],[startD]) VALUES (...,@param4,@maDate);
                    string strQuery = "INSERT INTO MediasI([idTVT],[Title],[filename],[maxCount],[param1],[param2],[param3],[param4]";
                    if (computer.startD != null) strQuery += ",[startD]";
                    if (computer.endD != null) strQuery += ",[endD]";
                    strQuery += ") VALUES (";
                    strQuery += "@idTVT,";
                    strQuery += "@Title,";
                    strQuery += "@filename,";
                    strQuery += "@maxCount,";                        
                    strQuery += "@param1,";
                    strQuery += "@param2,";
                    strQuery += "@param3,";
                    strQuery += "@param4";
                    if (computer.startD != null) strQuery += ",@maDate";
                    if (computer.endD != null) strQuery += ",@maDate1";
                    strQuery += ");";

                    SqlCommand cmd = new SqlCommand(strQuery);

                    // SqlClient binds parameters by name, so these Add calls need not follow the
                    // placeholder order. Only the set of names must match, which is why the date
                    // parameters are added under the same null checks that added their
                    // placeholders.
                    cmd.Parameters.Add("@idTVT", System.Data.SqlDbType.Int).Value = computer.idTVT;
                    // idTVT and maxCount are always sent as integers, so a zero in the record is
                    // written as 0, never as NULL.
                    cmd.Parameters.Add("@maxCount", System.Data.SqlDbType.Int).Value = computer.maxCount;
                    
                    if (computer.startD != null) cmd.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = computer.startD.Value;
                    if (computer.endD != null) cmd.Parameters.Add("@maDate1", System.Data.SqlDbType.DateTime).Value = computer.endD.Value;

                    // Null and empty text are both stored as an empty string, never as SQL NULL.
                    // The parameter is declared with size 255 for the empty value and 4000
                    // otherwise. The same rule applies to filename and param1 to param4 below.
                    if (computer.Title == null || computer.Title == "")
                    {
                        cmd.Parameters.Add("@Title", System.Data.SqlDbType.NVarChar, 255).Value = "";                        
                    }
                    else
                    {
                        cmd.Parameters.Add("@Title", System.Data.SqlDbType.NVarChar, 4000).Value = computer.Title;
                    }
                    if (computer.filename == null || computer.filename == "")
                    {
                        cmd.Parameters.Add("@filename", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int len = computer.filename.Length;
                        len++;

                        cmd.Parameters.Add("@filename", System.Data.SqlDbType.NVarChar, 4000).Value = computer.filename;
                    }
                    if (computer.param1 == null || computer.param1 == "")
                    {
                        cmd.Parameters.Add("@param1", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int len = computer.param1.Length;
                        len++;

                        cmd.Parameters.Add("@param1", System.Data.SqlDbType.NVarChar, 4000).Value = computer.param1;
                    }
                    if (computer.param2 == null || computer.param2 == "")
                    {
                        cmd.Parameters.Add("@param2", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int len = computer.param2.Length;
                        len++;

                        cmd.Parameters.Add("@param2", System.Data.SqlDbType.NVarChar, 4000).Value = computer.param2;
                    }
                    if (computer.param3 == null || computer.param3 == "")
                    {
                        cmd.Parameters.Add("@param3", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int len = computer.param3.Length;
                        len++;

                        cmd.Parameters.Add("@param3", System.Data.SqlDbType.NVarChar, 4000).Value = computer.param3;
                    }
                    if (computer.param4 == null || computer.param4 == "")
                    {
                        cmd.Parameters.Add("@param4", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int len = computer.param4.Length;
                        len++;

                        cmd.Parameters.Add("@param4", System.Data.SqlDbType.NVarChar, 4000).Value = computer.param4;
                    }

                    // The connection is attached only after every parameter is built. The command
                    // needs it only before the first Execute call.
                    cmd.Connection = cnn;

                    cmd.ExecuteNonQuery();

                    // The same command and the same open connection are reused because @@IDENTITY
                    // reports the last identity value produced in this session. The INSERT
                    // parameters stay on the command, but the new text references none of them.
                    strQuery = "Select @@Identity";
                    cmd.CommandText = strQuery;
                    // If this read throws after the INSERT succeeded, the row exists, but res
                    // stays 0 and errorT holds the message.
                    res = Convert.ToInt32(cmd.ExecuteScalar());
                                      
                    cmd.Dispose();                 
                }
            }
            catch (Exception e)
            {
                // This catch does not call AjouteDebugSQL, so an insert failure is reported only
                // through errorT.
                errorT = e.Message;
            }
            finally
            {
                if (cnn != null)
                {
                    if (cnn.State == ConnectionState.Open) cnn.Close();
                    cnn.Dispose();
                }
            }

            return res;
        }

        /// <summary>
        /// Overwrites the MediasI row whose compteur equals the record's compteur and returns true
        /// when the statement ran without an exception. The affected-row count is not checked, so a
        /// compteur that matches no row still returns true.
        /// </summary>
        public bool saveMediasISQL(TVToolsResponseMediasIEVW computer, ref string errorT)
        {
            SqlConnection cnn = null;
            bool res = false;

            if (ok != 1) return res;        

            try
            {                
                cnn = new SqlConnection(myConnectionString);
                if (cnn != null)
                {
                    cnn.Open();

                    // Dates are written only when present, so a null startD or endD keeps the
                    // stored value. Null or empty text fields, by contrast, overwrite the stored
                    // value with an empty string. Example: a record with startD set and endD null
                    // updates startD and keeps the old endD.
                    string strQuery = "UPDATE MediasI SET [idTVT]=@idTVT,[Title]=@Title,[filename]=@filename";
                    if (computer.startD != null) strQuery += ",[startD]=@maDate";
                    if (computer.endD != null) strQuery += ",[endD]=@maDate1";
                    strQuery += ",[maxCount]=@maxCount,[param1]=@param1,[param2]=@param2,[param3]=@param3,[param4]=@param4";
                    strQuery += " WHERE (([compteur])=@compteur);";

                    SqlCommand cmd = new SqlCommand(strQuery);

                    cmd.Parameters.Add("@idTVT", System.Data.SqlDbType.Int).Value = computer.idTVT;
                    cmd.Parameters.Add("@maxCount", System.Data.SqlDbType.Int).Value = computer.maxCount;
                    cmd.Parameters.Add("@compteur", System.Data.SqlDbType.NVarChar, 255).Value = computer.compteur;

                    // These date parameters are added under the same conditions as their SET
                    // clauses above, keeping the named placeholders and the parameters in step.
                    if (computer.startD != null) cmd.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = computer.startD.Value;
                    if (computer.endD != null) cmd.Parameters.Add("@maDate1", System.Data.SqlDbType.DateTime).Value = computer.endD.Value;

                    // This uses the same text rule as the insert: null or empty becomes an empty
                    // string declared at 255, and any other value is declared at 4000.
                    if (computer.Title == null || computer.Title == "")
                    {
                        cmd.Parameters.Add("@Title", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int len = computer.Title.Length;
                        len++;

                        cmd.Parameters.Add("@Title", System.Data.SqlDbType.NVarChar, 4000).Value = computer.Title;
                    }
                    if (computer.filename == null || computer.filename == "")
                    {
                        cmd.Parameters.Add("@filename", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int len = computer.filename.Length;
                        len++;

                        cmd.Parameters.Add("@filename", System.Data.SqlDbType.NVarChar, 4000).Value = computer.filename;
                    }
                    if (computer.param1 == null || computer.param1 == "")
                    {
                        cmd.Parameters.Add("@param1", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int len = computer.param1.Length;
                        len++;

                        cmd.Parameters.Add("@param1", System.Data.SqlDbType.NVarChar, 4000).Value = computer.param1;
                    }
                    if (computer.param2 == null || computer.param2 == "")
                    {
                        cmd.Parameters.Add("@param2", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int len = computer.param2.Length;
                        len++;

                        cmd.Parameters.Add("@param2", System.Data.SqlDbType.NVarChar, 4000).Value = computer.param2;
                    }
                    if (computer.param3 == null || computer.param3 == "")
                    {
                        cmd.Parameters.Add("@param3", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int len = computer.param3.Length;
                        len++;

                        cmd.Parameters.Add("@param3", System.Data.SqlDbType.NVarChar, 4000).Value = computer.param3;
                    }
                    if (computer.param4 == null || computer.param4 == "")
                    {
                        cmd.Parameters.Add("@param4", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int len = computer.param4.Length;
                        len++;

                        cmd.Parameters.Add("@param4", System.Data.SqlDbType.NVarChar, 4000).Value = computer.param4;
                    }

                    cmd.Connection = cnn;

                    // res is set only after this call returns, so an exception here leaves res
                    // false.
                    cmd.ExecuteNonQuery();

                    cmd.Dispose();

                    res = true;
                }
            }
            catch (Exception e)
            {
                // Only errorT receives the message, and the method returns false.
                errorT = e.Message;
            }
            finally
            {
                if (cnn != null)
                {
                    if (cnn.State == ConnectionState.Open) cnn.Close();
                    cnn.Dispose();
                }
            }

            return res;
        }
            
        /// <summary>
        /// Empties the DeviceStates, MasterDBVersions and PPCCommands tables, in that order, over
        /// one connection. Each DELETE has its own try block, so a failure in one is logged and the
        /// next delete still runs. Each failure overwrites errorT, so after several failures it
        /// holds only the last message.
        /// </summary>
        public void deletePlayerPCTableSQL(ref string errorT)
        {
            // When ok is not 1, no connection is created, nothing is deleted and errorT keeps its
            // value.
            if (ok != 1) return;

            SqlConnection cnn = null;

            try
            {               
                cnn = new SqlConnection(myConnectionString);
                if (cnn != null)
                {
                    cnn.Open();

                    // On detruit l'enregistrement
                    try
                    {
                        // There is no WHERE clause, so every row in DeviceStates is removed.
                        string strQuery = "DELETE FROM DeviceStates;";

                        SqlCommand cmd = new SqlCommand(strQuery);
                        cmd.Connection = cnn;

                        cmd.ExecuteNonQuery();
                        cmd.Dispose();
                    }
                    catch (Exception e)
                    {
                        // The suffix error1, error2 or error3 in the logged text tells which of
                        // the three deletes failed.
                        AjouteDebugSQL("deleteMediasInfoSQL error1=" + e.Message);
                        errorT = e.Message;
                    }

                    // On detruit l'enregistrement
                    try
                    {
                        // Because the previous delete's exception was caught, this delete runs
                        // even if the first one failed.
                        string strQuery = "DELETE FROM MasterDBVersions;";

                        SqlCommand cmd = new SqlCommand(strQuery);
                        cmd.Connection = cnn;

                        cmd.ExecuteNonQuery();
                        cmd.Dispose();
                    }
                    catch (Exception e)
                    {
                        AjouteDebugSQL("deleteMediasInfoSQL error2=" + e.Message);
                        errorT = e.Message;
                    }

                    // On detruit l'enregistrement
                    try
                    {
                        // This is the last of the three independent deletes, and it also runs
                        // whatever happened to the first two.
                        string strQuery = "DELETE FROM PPCCommands;";

                        SqlCommand cmd = new SqlCommand(strQuery);
                        cmd.Connection = cnn;

                        cmd.ExecuteNonQuery();
                        cmd.Dispose();
                    }
                    catch (Exception e)
                    {
                        AjouteDebugSQL("deleteMediasInfoSQL error3=" + e.Message);
                        errorT = e.Message;
                    }
                }
            }
            catch (Exception e)
            {
                // This outer catch is reached when creating or opening the connection fails. The
                // inner catches take every exception from the individual deletes, so those never
                // arrive here.
                AjouteDebugSQL("deleteMediasInfoSQL error=" + e.Message);
                errorT = e.Message;
            }
            finally
            {
                if (cnn != null)
                {
                    if (cnn.State == ConnectionState.Open) cnn.Close();
                    cnn.Dispose();
                }
            }
            
        }

        /// <summary>
        /// Deletes rows from MediasInfo. With mode 1 it removes only rows whose startD lies more
        /// than 15 days before the current local time; with any other mode it empties the table.
        /// Results are reported only through errorT and AjouteDebugSQL, and nothing is returned.
        /// </summary>
        public void deleteMediasInfoSQL(ref string errorT, int mode)
        {
            if (ok != 1) return;

            SqlConnection cnn = null;

            try
            {                
                cnn = new SqlConnection(myConnectionString);
                if (cnn != null)
                {
                    cnn.Open();

                    // On detruit l'enregistrement
                    string strQuery = "DELETE FROM MediasInfo;";

                    // The query text and its parameter are chosen by two separate switches on
                    // mode, which must stay in step: @maDate is added exactly when the case-1 text
                    // that uses it was selected.
                    switch (mode)
                    {
                        case 1: strQuery = "DELETE FROM MediasInfo WHERE MediasInfo.startD<@maDate;"; break;
                        default: break;
                    }

                    SqlCommand cmd = new SqlCommand(strQuery);

                    switch (mode)
                    {
                        case 1: 
                            
                                // The cutoff is DateTime.Now, taken from this machine's local
                                // clock, minus 15 days, compared with a strict less-than. Example:
                                // run at 10:00 on the 20th, the cutoff is 10:00 on the 5th. A row
                                // started at 09:59 on the 5th is deleted, while one started at
                                // 10:00 on the 5th is kept. Rows whose startD is NULL fail the
                                // comparison and stay.
                                DateTime dt = DateTime.Now;
                                dt = dt.AddDays(-15);

                                cmd.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = dt; 

                            break;
                        default: break;
                    }                
                    
                    cmd.Connection = cnn;

                    cmd.ExecuteNonQuery();
                                       
                    cmd.Dispose();
                }
            }
            catch (Exception e)
            {
                // This single catch covers opening the connection and running the delete, so a
                // failure leaves the table unchanged only if the statement itself did not run.
                AjouteDebugSQL("deleteMediasInfoSQL error=" + e.Message);
                errorT = e.Message;
            }
            finally
            {
                if (cnn != null)
                {
                    if (cnn.State == ConnectionState.Open) cnn.Close();
                    cnn.Dispose();
                }
            }
        }
    
        /// <summary>
        /// Returns every MediasInfo row, ordered by startD, mapped by column position into
        /// TVToolsResponseMediasInfoEVW using the same eleven-column layout as getMediasIListSQL.
        /// SQL Server sorts NULL lowest in ascending order, so rows with a NULL startD come first.
        /// On failure the rows read so far are still returned.
        /// </summary>
        public List<TVToolsResponseMediasInfoEVW> getMediasInfoListSQL(int status, ref string errorT)
        {
            List<TVToolsResponseMediasInfoEVW> liste = new List<TVToolsResponseMediasInfoEVW>();            

            SqlConnection cnn = null;

            if (ok != 1) return liste;

            try
            {               
                cnn = new SqlConnection(myConnectionString);
                if (cnn != null)
                {
                    cnn.Open();

                    string strQuery = "";                    
                    strQuery = "SELECT * FROM MediasInfo ORDER BY MediasInfo.startD;";
                    
                    SqlCommand cmd = new SqlCommand(strQuery);
                    cmd.Connection = cnn;

                    SqlDataReader myReader = cmd.ExecuteReader();

                    while (myReader.Read())
                    {
                        TVToolsResponseMediasInfoEVW record = new TVToolsResponseMediasInfoEVW();

                        // These ordinals must match the MediasInfo column order, because SELECT *
                        // returns the table's order. A type mismatch throws and stops the loop,
                        // and the records added before it remain in the list.
                        if (!myReader.IsDBNull(0)) record.compteur = myReader.GetInt32(0);
                        if (!myReader.IsDBNull(1)) record.idTVT = myReader.GetInt32(1);
                        if (!myReader.IsDBNull(2)) record.Title = myReader.GetString(2);
                        if (!myReader.IsDBNull(3)) record.filename = myReader.GetString(3);
                        if (!myReader.IsDBNull(4)) record.startD = myReader.GetDateTime(4);
                        if (!myReader.IsDBNull(5)) record.endD = myReader.GetDateTime(5);
                        if (!myReader.IsDBNull(6)) record.maxCount = myReader.GetInt32(6);

                        if (!myReader.IsDBNull(7)) record.param1 = myReader.GetString(7);
                        if (!myReader.IsDBNull(8)) record.param2 = myReader.GetString(8);
                        if (!myReader.IsDBNull(9)) record.param3 = myReader.GetString(9);
                        if (!myReader.IsDBNull(10)) record.param4 = myReader.GetString(10);

                        liste.Add(record);
                    }

                    myReader.Close();
                    myReader.Dispose();
                    cmd.Dispose();
                }
            }
            catch (Exception e)
            {
                // The message is logged and copied into errorT, and the partial list is returned
                // below.
                AjouteDebugSQL("getMediasInfoListSQL error=" + e.Message);
                errorT = e.Message;
            }
            finally
            {
                if (cnn != null)
                {
                    if (cnn.State == ConnectionState.Open) cnn.Close();
                    cnn.Dispose();
                }
            }

            return liste;
        }

        /// <summary>
        /// Inserts one MediasInfo row, built the same way insertMediasISQL builds a MediasI row,
        /// and returns the new identity value. It returns 0 when ok is not 1 or when anything
        /// throws.
        /// </summary>
        public int insertMediasInfoSQL(TVToolsResponseMediasInfoEVW computer,  ref string errorT)
        {
            SqlConnection cnn = null;
            int res = 0;

            if (ok != 1) return 0;

            try
            {               
                cnn = new SqlConnection(myConnectionString);
                if (cnn != null)
                {
                    cnn.Open();

                    // A null startD or endD drops both the column name here and its placeholder
                    // below, so the two lists stay aligned and the table supplies the omitted
                    // value.
                    string strQuery = "INSERT INTO MediasInfo([idTVT],[Title],[filename],[maxCount],[param1],[param2],[param3],[param4]";
                    if (computer.startD != null) strQuery += ",[startD]";
                    if (computer.endD != null) strQuery += ",[endD]";
                    strQuery += ") VALUES (";
                    strQuery += "@idTVT,";
                    strQuery += "@Title,";
                    strQuery += "@filename,";
                    strQuery += "@maxCount,";
                    strQuery += "@param1,";
                    strQuery += "@param2,";
                    strQuery += "@param3,";
                    strQuery += "@param4";
                    if (computer.startD != null) strQuery += ",@maDate";
                    if (computer.endD != null) strQuery += ",@maDate1";
                    strQuery += ");";

                    SqlCommand cmd = new SqlCommand(strQuery);

                    // Parameters are bound by name, so their order here does not have to follow
                    // the VALUES list.
                    cmd.Parameters.Add("@idTVT", System.Data.SqlDbType.Int).Value = computer.idTVT;
                    cmd.Parameters.Add("@maxCount", System.Data.SqlDbType.Int).Value = computer.maxCount;

                    if (computer.startD != null) cmd.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = computer.startD.Value;
                    if (computer.endD != null) cmd.Parameters.Add("@maDate1", System.Data.SqlDbType.DateTime).Value = computer.endD.Value;

                    // Null and empty text are both written as an empty string declared at 255, and
                    // other text is declared at 4000. The same rule applies to every text field
                    // below.
                    if (computer.Title == null || computer.Title == "")
                    {
                        cmd.Parameters.Add("@Title", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int len = computer.Title.Length;
                        len++;

                        cmd.Parameters.Add("@Title", System.Data.SqlDbType.NVarChar, 4000).Value = computer.Title;
                    }
                    if (computer.filename == null || computer.filename == "")
                    {
                        cmd.Parameters.Add("@filename", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int len = computer.filename.Length;
                        len++;

                        cmd.Parameters.Add("@filename", System.Data.SqlDbType.NVarChar, 4000).Value = computer.filename;
                    }
                    if (computer.param1 == null || computer.param1 == "")
                    {
                        cmd.Parameters.Add("@param1", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int len = computer.param1.Length;
                        len++;

                        cmd.Parameters.Add("@param1", System.Data.SqlDbType.NVarChar, 4000).Value = computer.param1;
                    }
                    if (computer.param2 == null || computer.param2 == "")
                    {
                        cmd.Parameters.Add("@param2", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int len = computer.param2.Length;
                        len++;

                        cmd.Parameters.Add("@param2", System.Data.SqlDbType.NVarChar, 4000).Value = computer.param2;
                    }
                    if (computer.param3 == null || computer.param3 == "")
                    {
                        cmd.Parameters.Add("@param3", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int len = computer.param3.Length;
                        len++;

                        cmd.Parameters.Add("@param3", System.Data.SqlDbType.NVarChar, 4000).Value = computer.param3;
                    }
                    if (computer.param4 == null || computer.param4 == "")
                    {
                        cmd.Parameters.Add("@param4", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int len = computer.param4.Length;
                        len++;

                        cmd.Parameters.Add("@param4", System.Data.SqlDbType.NVarChar, 4000).Value = computer.param4;
                    }

                    cmd.Connection = cnn;

                    cmd.ExecuteNonQuery();

                    // @@Identity is read on this same open connection, right after the INSERT, so
                    // that it returns the key just created rather than one from another session.
                    strQuery = "Select @@Identity";
                    cmd.CommandText = strQuery;
                    res = Convert.ToInt32(cmd.ExecuteScalar());

                    cmd.Dispose();
                }
            }
            catch (Exception e)
            {
                // A failure at any step, including one after the row was written, returns 0 with
                // the message in errorT, and nothing is logged through AjouteDebugSQL.
                errorT = e.Message;
            }
            finally
            {
                if (cnn != null)
                {
                    if (cnn.State == ConnectionState.Open) cnn.Close();
                    cnn.Dispose();
                }
            }

            return res;
        }

        /// <summary>
        /// Overwrites the MediasInfo row selected by compteur, following the same rules as
        /// saveMediasISQL. Text fields are always written and dates only when non-null. The result
        /// is true whenever the statement completes, whether or not a row matched.
        /// </summary>
        public bool saveMediasInfoSQL(TVToolsResponseMediasInfoEVW computer, ref string errorT)
        {
            SqlConnection cnn = null;
            bool res = false;

            if (ok != 1) return res;        

            try
            {                
                cnn = new SqlConnection(myConnectionString);
                if (cnn != null)
                {
                    cnn.Open();

                    // Example: a record with both dates null produces SET
                    // [idTVT]=@idTVT,[Title]=@Title,[filename]=@filename,[maxCount]=@maxCount,[param1]=@param1
                    // through [param4]=@param4 WHERE (([compteur])=@compteur);, which keeps both
                    // stored dates.
                    string strQuery = "UPDATE MediasInfo SET [idTVT]=@idTVT,[Title]=@Title,[filename]=@filename";
                    if (computer.startD != null) strQuery += ",[startD]=@maDate";
                    if (computer.endD != null) strQuery += ",[endD]=@maDate1";
                    strQuery += ",[maxCount]=@maxCount,[param1]=@param1,[param2]=@param2,[param3]=@param3,[param4]=@param4";
                    strQuery += " WHERE (([compteur])=@compteur);";

                    SqlCommand cmd = new SqlCommand(strQuery);

                    cmd.Parameters.Add("@idTVT", System.Data.SqlDbType.Int).Value = computer.idTVT;
                    cmd.Parameters.Add("@maxCount", System.Data.SqlDbType.Int).Value = computer.maxCount;
                    cmd.Parameters.Add("@compteur", System.Data.SqlDbType.NVarChar, 255).Value = computer.compteur;

                    // The date parameters are added under the same null checks as their SET
                    // clauses, keeping the placeholders and the parameters matched by name.
                    if (computer.startD != null) cmd.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = computer.startD.Value;
                    if (computer.endD != null) cmd.Parameters.Add("@maDate1", System.Data.SqlDbType.DateTime).Value = computer.endD.Value;

                    if (computer.Title == null || computer.Title == "")
                    {
                        cmd.Parameters.Add("@Title", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int len = computer.Title.Length;
                        len++;

                        cmd.Parameters.Add("@Title", System.Data.SqlDbType.NVarChar, 4000).Value = computer.Title;
                    }
                    if (computer.filename == null || computer.filename == "")
                    {
                        cmd.Parameters.Add("@filename", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int len = computer.filename.Length;
                        len++;

                        cmd.Parameters.Add("@filename", System.Data.SqlDbType.NVarChar, 4000).Value = computer.filename;
                    }
                    if (computer.param1 == null || computer.param1 == "")
                    {
                        cmd.Parameters.Add("@param1", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int len = computer.param1.Length;
                        len++;

                        cmd.Parameters.Add("@param1", System.Data.SqlDbType.NVarChar, 4000).Value = computer.param1;
                    }
                    if (computer.param2 == null || computer.param2 == "")
                    {
                        cmd.Parameters.Add("@param2", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int len = computer.param2.Length;
                        len++;

                        cmd.Parameters.Add("@param2", System.Data.SqlDbType.NVarChar, 4000).Value = computer.param2;
                    }
                    if (computer.param3 == null || computer.param3 == "")
                    {
                        cmd.Parameters.Add("@param3", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int len = computer.param3.Length;
                        len++;

                        cmd.Parameters.Add("@param3", System.Data.SqlDbType.NVarChar, 4000).Value = computer.param3;
                    }
                    if (computer.param4 == null || computer.param4 == "")
                    {
                        cmd.Parameters.Add("@param4", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int len = computer.param4.Length;
                        len++;

                        cmd.Parameters.Add("@param4", System.Data.SqlDbType.NVarChar, 4000).Value = computer.param4;
                    }

                    cmd.Connection = cnn;

                    // res becomes true only after this call returns without throwing. If it
                    // throws, the catch leaves res false and errorT holds the message.
                    cmd.ExecuteNonQuery();

                    cmd.Dispose();

                    res = true;
                }
            }
            catch (Exception e)
            {
                errorT = e.Message;
            }
            finally
            {
                if (cnn != null)
                {
                    if (cnn.State == ConnectionState.Open) cnn.Close();
                    cnn.Dispose();
                }
            }

            return res;
        }

        /// <summary>
        /// Reads BesatLogs rows, filtered by idME and idSEI, into TVToolsResponseSubMediasIEVW
        /// records. Unlike the other readers, it returns null rather than an empty list when ok is
        /// not 1, so callers must check for null before using the result.
        /// </summary>
        public List<TVToolsResponseSubMediasIEVW> chercheBesatLogsSQL(int idME, int idSEI, ref string errorT)
        {
            SqlConnection cnn = null;

            if (ok != 1) return null;

            List<TVToolsResponseSubMediasIEVW> liste = new List<TVToolsResponseSubMediasIEVW>();

            try
            {               
                cnn = new SqlConnection(myConnectionString);
                if (cnn != null)
                {
                    cnn.Open();

                    string strQuery = "";

                    // Both ids at 0 selects all rows; idSEI at 0 alone filters on idMEI only; any
                    // other combination filters on both columns. Example: idME 0 with idSEI 7
                    // takes the third branch and matches only rows with idMEI 0 and idSEI 7,
                    // because idME 0 is not treated as a wildcard there.
                    if (idME == 0 && idSEI == 0)
                        strQuery = "SELECT * FROM BesatLogs;";
                    else if (idSEI == 0)
                        strQuery = "SELECT * FROM BesatLogs WHERE ((BesatLogs.idMEI)=@idMEI);";
                    else 
                        strQuery = "SELECT * FROM BesatLogs WHERE (((BesatLogs.idMEI)=@idMEI) AND ((BesatLogs.idSEI)=@idSEI));";
                    
                    SqlCommand cmd = new SqlCommand(strQuery);
                    cmd.Connection = cnn;

                    // @idMEI is always added, even for the unfiltered query that does not
                    // reference it. @idSEI is added only when it is nonzero, which matches the one
                    // branch whose text uses it.
                    cmd.Parameters.Add("@idMEI", System.Data.SqlDbType.Int).Value = idME;
                    if (idSEI != 0)
                        cmd.Parameters.Add("@idSEI", System.Data.SqlDbType.Int).Value = idSEI;

                    SqlDataReader myReader = cmd.ExecuteReader();

                    while (myReader.Read())
                    {
                        // Columns are read by position from SELECT *: ordinal 0 to compteur, 1 to
                        // idMediasI, 2 to idComputer, 3 to startD and 4 to maxCount. The table's
                        // column order must fit these getters, or the read throws and the partly
                        // filled list is returned.
                        TVToolsResponseSubMediasIEVW record = new TVToolsResponseSubMediasIEVW();
                        // lecture des champs
                        if (!myReader.IsDBNull(0)) record.compteur = myReader.GetInt32(0);
                        if (!myReader.IsDBNull(1)) record.idMediasI = myReader.GetInt32(1);
                        if (!myReader.IsDBNull(2)) record.idComputer = myReader.GetInt32(2);
                        if (!myReader.IsDBNull(3)) record.startD = myReader.GetDateTime(3);
                        if (!myReader.IsDBNull(4)) record.maxCount = myReader.GetInt32(4);

                        liste.Add(record);
                    }

                    myReader.Close();
                    myReader.Dispose();
                    cmd.Dispose();
                }
            }
            catch (Exception e)
            {
                // The failure goes only to errorT, and the rows read so far are still returned.
                errorT = e.Message;
            }
            finally
            {
                if (cnn != null)
                {
                    if (cnn.State == ConnectionState.Open) cnn.Close();
                    cnn.Dispose();
                }
            }

            return liste;
        }

        /// <summary>
        /// Appends one BesatLogs row holding idME in idMEI, idSEI, dt in dateDiff, and mode. No
        /// identity is read back, so success shows only as errorT left unchanged.
        /// </summary>
        public void metBesatLogsSQL(int idME, int idSEI, DateTime dt, int mode, ref string errorT)
        {
            SqlConnection cnn = null;

            if (ok != 1) return;        

            try
            {               
                cnn = new SqlConnection(myConnectionString);
                if (cnn != null)
                {
                    cnn.Open();

                    // The placeholder @idME feeds the column idMEI. The parameter names below must
                    // match these placeholders, not the column names.
                    string strQuery = "INSERT INTO BesatLogs([idMEI],[idSEI],[dateDiff],[mode]) VALUES (@idME, @idSEI, @maDate, @mode);";                    

                    SqlCommand cmd = new SqlCommand(strQuery);

                    cmd.Parameters.Add("@idME", System.Data.SqlDbType.Int).Value = idME;
                    cmd.Parameters.Add("@idSEI", System.Data.SqlDbType.Int).Value = idSEI;
                    // dt is sent as SQL datetime exactly as given, with no time-zone conversion. A
                    // value below the minimum of the SQL datetime type, such as DateTime.MinValue,
                    // makes the execute fail, and the failure is reported through errorT.
                    cmd.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = dt;
                    cmd.Parameters.Add("@mode", System.Data.SqlDbType.Int).Value = mode; 

                    cmd.Connection = cnn;

                    cmd.ExecuteNonQuery();

                    cmd.Dispose();
                }
            }
            catch (Exception e)
            {
                // Nothing is logged here, so the caller learns of the failure only through errorT.
                errorT = e.Message;
            }
            finally
            {
                if (cnn != null)
                {
                    if (cnn.State == ConnectionState.Open) cnn.Close();
                    cnn.Dispose();
                }
            }
        }
    }
}
