/*
 * Reads and writes SQL Server rows through the partial TVToolsEveryWhereDatabase class, using
 * myConnectionString and the shared ok flag. chargeOptionsSQL loads the mainOptions row for a
 * company into a TVTOptionsEVW and sets ok to 1 when that row exists. The Besat and Computers
 * lookups do nothing until ok is 1, so options must be loaded first. Each public data method opens
 * its own connection, reports failures through the errorT string rather than throwing, and closes
 * the connection before returning. The schema helpers work on a connection the caller has already
 * opened and owns.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using QuaviZo.sources;

namespace everyWhereDatabase
{
    public partial class TVToolsEveryWhereDatabase
    {
        //***************************************************************** usefull functions

        //********************** DATABASE Besat function *******************************
        /*********************************************************************************************/
        //	metBesatInfos(int idME, int nbreP, int idSEI, int nbreR)
        /*********************************************************************************************/
        public void metBesatInfosSQL(Int32 mode, Int32 idME, Int32 nbreP, Int32 idSEI, Int32 nbreR, ref String errorT)
        {
            // Declared outside the try so the finally block can close and dispose whatever
            // connection was created.
            SqlConnection myConnection = null;

            // ok is only set to 1 by chargeOptionsSQL after it finds an options row, so this write
            // is skipped until options have loaded.
            if (ok != 1)
                return;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    String myCmd = "";
                    // Looks for an existing row with this idMEI and idSEI pair, which decides
                    // between updating that row and inserting a new one.
                    myCmd = "SELECT * FROM Besat WHERE (((Besat.idMEI)=@idMEI) AND ((Besat.idSEI)=@idSEI));";
                    SqlCommand cmdSel = new SqlCommand(myCmd);
                    cmdSel.Connection = myConnection;
                    cmdSel.Parameters.Add("@idMEI", SqlDbType.Int).Value = idME;
                    cmdSel.Parameters.Add("@idSEI", SqlDbType.Int).Value = idSEI;

                    SqlDataReader recs = cmdSel.ExecuteReader();
                    // If several rows match the pair, only the first one read is updated.
                    if (recs.Read())
                    {
                        Int32 compteur = 0;
                        // Takes the first column of SELECT * as the row key compteur, so this
                        // depends on the Besat column order. A NULL key stays 0 and falls into the
                        // error branch below.
                        if (!recs.IsDBNull(0))
                            compteur = recs.GetInt32(0);
                        // The reader must be closed before another command runs on the same
                        // connection, because a SqlConnection without multiple active result sets
                        // allows only one open reader.
                        recs.Close();

                        // A key of 0 is treated as "no usable key": nothing is written and only
                        // errorT is set.
                        if (compteur != 0)
                        {
                            // Updates by compteur rather than by the idMEI/idSEI pair, so exactly
                            // the row found above is changed.
                            myCmd = "UPDATE Besat SET Besat.[nbreP]=@nbreP, Besat.[nbreR]=@nbreR WHERE ((Besat.compteur)=@compteur);";
                            cmdSel = new SqlCommand(myCmd);
                            cmdSel.Connection = myConnection;
                            cmdSel.Parameters.Add("@nbreP", SqlDbType.Int).Value = nbreP;
                            cmdSel.Parameters.Add("@nbreR", SqlDbType.Int).Value = nbreR;
                            cmdSel.Parameters.Add("@compteur", SqlDbType.Int).Value = compteur;
                            cmdSel.ExecuteNonQuery();
                            cmdSel.Dispose();
                        }
                        else
                        {
                            errorT = "metBesatInfosCE: cannot find compteur!";
                        }
                    }
                    else
                    {
                        // No row exists for the pair: closing the reader frees the connection for
                        // the insert.
                        recs.Close();
                        // The new row gets its compteur from the database; only the two ids and
                        // two counts are supplied.
                        myCmd = "INSERT INTO Besat([idMEI],[idSEI],[nbreP],[nbreR]) VALUES (@idME, @idSEI, @nbreP, @nbreR);";
                        cmdSel = new SqlCommand(myCmd);
                        cmdSel.Parameters.Add("@idME", SqlDbType.Int).Value = idME;
                        cmdSel.Parameters.Add("@idSEI", SqlDbType.Int).Value = idSEI;
                        cmdSel.Parameters.Add("@nbreP", SqlDbType.Int).Value = nbreP;
                        cmdSel.Parameters.Add("@nbreR", SqlDbType.Int).Value = nbreR;
                        cmdSel.Connection = myConnection;
                        cmdSel.ExecuteNonQuery();
                        cmdSel.Dispose();
                    }
                }
            }
            catch (Exception e)
            {
                // Any SQL or connection error ends the method with the message in errorT; an
                // update or insert that had not yet run is simply not done.
                errorT = e.Message;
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

        /*********************************************************************************************/
        //	chercheBesatInfos(int idME, out int nbreP, int idSEI, out int nbreR)
        /*********************************************************************************************/
        public Boolean chercheBesatInfosSQL(Int32 mode, Int32 idME, ref Int32 nbreP, Int32 idSEI, ref Int32 nbreR, ref String errorT)
        {
            // Declared outside the try so the finally block can close and dispose it.
            SqlConnection myConnection = null;

            // Returns false without touching nbreP or nbreR until chargeOptionsSQL has set ok.
            if (ok != 1)
                return false;

            // True only when a row for the pair was read, even if its counts then fail to parse.
            Boolean trouve = false;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    String myCmd = "";
                    myCmd = "SELECT * FROM Besat WHERE (((Besat.idMEI)=@idMEI) AND ((Besat.idSEI)=@idSEI));";
                    SqlCommand cmdSel = new SqlCommand(myCmd);
                    cmdSel.Connection = myConnection;
                    cmdSel.Parameters.Add("@idMEI", SqlDbType.Int).Value = idME;
                    cmdSel.Parameters.Add("@idSEI", SqlDbType.Int).Value = idSEI;

                    // Only the first matching row is used; any further rows for the same pair are
                    // ignored.
                    SqlDataReader recs = cmdSel.ExecuteReader();
                    if (recs.Read())
                    {
                        trouve = true;

                        String bufT;
                        // A NULL column becomes an empty string here, Int32.Parse throws on it,
                        // and the empty catch leaves the caller's nbreP unchanged. So a found row
                        // with NULL counts returns true with the values passed in.
                        bufT = recs["nbreP"].ToString();
                        try
                        {
                            nbreP = Int32.Parse(bufT);
                        }
                        catch
                        {
                        }

                        // Same rule as nbreP: an unparsable value keeps whatever nbreR the caller
                        // passed by ref.
                        bufT = recs["nbreR"].ToString();
                        try
                        {
                            nbreR = Int32.Parse(bufT);
                        }
                        catch
                        {
                        }
                    }

                    recs.Close();
                    recs.Dispose();
                    cmdSel.Dispose();
                }
            }
            catch (Exception e)
            {
                // On an error after the row was read, trouve can still be true while errorT holds
                // the message.
                errorT = e.Message;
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

            return trouve;
        }

        //*********************************************************************************************/
        //    chercheBesatInfosFull(int idME, int idSEI, List<int> ids)
        /*********************************************************************************************/
        public List<besatResult> chercheBesatInfosFullSQL(Int32 idSEI, List<Int32> ids, ref string errorT)
        {
            // Declared outside the try so the finally block can close and dispose it.
            SqlConnection myConnection = null;

            // Returns null, not an empty list, when options have not been loaded; callers must
            // handle both.
            if (ok != 1)
                 return null;

            // Created before the try, so an error part way through returns the rows gathered so
            // far, with errorT set.
            List<besatResult> myList = new List<besatResult>();

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    String myCmd = "";
                    // First pass: all rows specific to this idSEI.
                    myCmd = "SELECT * FROM Besat WHERE ((Besat.idSEI)=@idSEI);";
                    SqlCommand cmdSel = new SqlCommand(myCmd);
                    cmdSel.Connection = myConnection;
                    cmdSel.Parameters.Add("@idSEI", SqlDbType.Int).Value = idSEI;

                    SqlDataReader recs = cmdSel.ExecuteReader();
                    while (recs.Read())
                    {
                        // Fields that fail to parse keep the values a new besatResult starts with.
                        besatResult currBesat = new besatResult();
                        string bufT;
                        bufT = recs["nbreP"].ToString();
                        try
                        {
                            currBesat.nbreP = Int32.Parse(bufT);
                        }
                        catch
                        {
                        }

                        bufT = recs["nbreR"].ToString();
                        try
                        {
                            currBesat.nbreR = Int32.Parse(bufT);
                        }
                        catch
                        {
                        }

                        bufT = recs["idMEI"].ToString();
                        try
                        {
                            currBesat.idME = Int32.Parse(bufT);
                        }
                        catch
                        {
                        }

                        // check if this id is in the list
                        Boolean ajoute = false;
                        // A null or empty ids list means no filter: every row is kept. Otherwise
                        // only rows whose idMEI is in ids are kept, e.g. ids {5, 7} keeps idMEI 5
                        // and 7 and drops idMEI 9.
                        if (ids != null && ids.Count > 0)
                        {
                            for (int i = 0; i < ids.Count; i++)
                            {
                                if (ids[i] == currBesat.idME)
                                {
                                    ajoute = true; break;
                                }
                            }
                        }
                        else
                        {
                            ajoute = true;
                        }
                        // This first pass does not check for duplicates, so two rows with the same
                        // idMEI for this idSEI both appear in the result.
                        if (ajoute)
                            myList.Add(currBesat);
                    }
                    // Closed before the second query because the connection can hold only one open
                    // reader.
                    recs.Close();

                    // ajoute les cas de id nul
                    myCmd = "SELECT * FROM Besat WHERE ((Besat.idSEI)=0);";
                    // Second pass: rows stored with idSEI 0, which fill in any idMEI the first
                    // pass did not supply.
                    cmdSel = new SqlCommand(myCmd);
                    cmdSel.Connection = myConnection;

                    recs = cmdSel.ExecuteReader();
                    while (recs.Read())
                    {
                        besatResult currBesat = new besatResult();

                        string bufT;
                        bufT = recs["nbreP"].ToString();
                        try
                        {
                            // For these rows nbreR is copied from nbreP, and the row's own nbreR
                            // column is not read.
                            currBesat.nbreP = Int32.Parse(bufT);
                            currBesat.nbreR = currBesat.nbreP;
                        }
                        catch
                        {
                        }

                        bufT = recs["idMEI"].ToString();
                        try
                        {
                            currBesat.idME = Int32.Parse(bufT);
                        }
                        catch
                        {
                        }

                        // check if this id is in the list
                        Boolean ajoute = false;
                        // Same ids filter as the first pass: null or empty ids keeps every row.
                        if (ids != null && ids.Count > 0)
                        {
                            for (int i = 0; i < ids.Count; i++)
                            {
                                if (ids[i] == currBesat.idME)
                                {
                                    ajoute = true; break;
                                }
                            }
                        }
                        else
                        {
                            ajoute = true;
                        }
                        // check if not already present
                        if (ajoute)
                        {
                            // A row from the first pass wins over an idSEI 0 row. Example: idSEI 3
                            // has a row for idMEI 5, and idSEI 0 has rows for idMEI 5 and 7; the
                            // result holds the idSEI 3 row for 5 and the idSEI 0 row for 7.
                            if (myList.Count > 0)
                            {
                                for (int z=0; z < myList.Count; z++)
                                {
                                    // Also stops a second idSEI 0 row for the same idMEI from
                                    // being added after the first one.
                                    if (myList[z].idME == currBesat.idME)
                                    {
                                        ajoute = false;
                                        break;
                                    }
                                }
                            }
                        }
                        if (ajoute)
                            myList.Add(currBesat);
                    }

                    recs.Close();
                    recs.Dispose();
                    cmdSel.Dispose();
                }
            }
            catch (Exception e)
            {
                errorT = e.Message;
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
            return myList;
        }

        /*********************************************************************************************/
        //    chercheDiffuseurForCurrentScheduleLevelCE(int scheduleLevel, out String name, out int nbre)
        /*********************************************************************************************/
        public Int32 chercheDiffuseurForCurrentScheduleLevelSQL(Int32 scheduleLevel, ref String name, ref Int32 nbre, ref String errorT)
        {
            // Declared outside the try so the finally block can close it.
            SqlConnection myConnection = null;

            // Returns 0 and leaves name and nbre unchanged until options are loaded. Callers
            // cannot tell this apart from a level with no computers.
            if (ok != 1)
                return 0;

            // Stays 0 when no computer has this level or when counterID cannot be read.
            Int32 index = 0;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    String myCmd = "SELECT * FROM Computers WHERE ((Computers.Level)=@Level);";
                    SqlCommand cmdSel = new SqlCommand(myCmd);
                    cmdSel.Connection = myConnection;
                    // Matches Computers rows whose Level column equals the schedule level passed
                    // in.
                    cmdSel.Parameters.Add("@Level", SqlDbType.NVarChar, 255).Value = scheduleLevel;
                    SqlDataReader recs = cmdSel.ExecuteReader();

                    // Only the first row read supplies the returned counterID and name. Because
                    // the query has no ORDER BY, which row comes first is up to the server.
                    Boolean premier = true;
                    while (recs.Read())
                    {
                        if (premier)
                        {
                            premier = false;
                            try
                            {
                                // A read error here is recorded in errorT, but the loop goes on,
                                // so name and nbre are still filled in.
                                index = recs.GetInt32(recs.GetOrdinal("counterID")); // car selection non ordonee
                            }
                            catch (Exception e)
                            {
                                errorT = "chercheDiffuseurForCurrentScheduleLevelCE: error in Parse " + e.Message;
                            }

                            name = recs["PCName"].ToString();
                        }

                        // Counts every matching row, added to the value the caller passed by ref.
                        // A caller that passes 2 for a level with 3 computers gets 5.
                        nbre = nbre + 1;
                    }

                    recs.Close();
                    recs.Dispose();
                    cmdSel.Dispose();
                }
            }
            catch (Exception e)
            {
                // An error while opening or querying replaces any earlier parse message in errorT.
                errorT = "chercheDiffuseurForCurrentScheduleLevelCE " + e.Message;
            }
            finally
            {
                // Only closes the connection; there is no Dispose call here.
                if (myConnection != null && myConnection.State == ConnectionState.Open)
                {
                    myConnection.Close();
                }
            }

            return index;
        }

        /// <summary>
        /// Returns a TVTOptionsEVW in every case. If there is no row or an error occurs, it keeps
        /// the constructor's values, and ok is not set.
        /// </summary>
        public TVTOptionsEVW chargeOptionsSQL(Int32 company_ID, ref String errorT)
        {
            TVTOptionsEVW tvto = new TVTOptionsEVW();
            // errorT is cleared first, so a null errorT on return means no exception occurred.
            errorT = null;

            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    String myCmd = "SELECT * FROM mainOptions WHERE ((mainOptions.company_ID)=@company_ID);";
                    SqlCommand cmdSel = new SqlCommand(myCmd);
                    cmdSel.Connection = myConnection;
                    cmdSel.Parameters.Add("@company_ID", SqlDbType.Int).Value = company_ID;
                    // CloseConnection makes recs.Close() also close the connection, so the finally
                    // block only has to dispose it.
                    SqlDataReader recs = cmdSel.ExecuteReader(CommandBehavior.CloseConnection);
                    int count = recs.FieldCount;

                    if (recs.Read())
                    {
                        // A NULL column is returned as DBNull.Value, which ToString turns into an
                        // empty string.
                        if (recs["tvtoolsLocalDir"] != null)
                            tvto.tvtoolsLocalDir = recs["tvtoolsLocalDir"].ToString();
                        else
                            tvto.tvtoolsLocalDir = null;

                        int i = 0;
                        // optionsNumber decides how many numbered column pairs are read. Example:
                        // with 3 the columns bufSX1..bufSX3 and bufVX1..bufVX3 fill indexes 0..2.
                        // Each of those columns must exist in mainOptions, or the indexer throws
                        // and the error lands in errorT.
                        for (i = 0; i < tvto.optionsNumber; i++)
                        {
                            String op = "bufSX" + (i + 1);
                            if (recs[op] != null)
                                tvto.bufSX[i] = recs[op].ToString();
                            else
                                tvto.bufSX[i] = null;

                            op = "bufVX" + (i + 1);
                            if (recs[op] != null)
                            {
                                string tt = recs[op].ToString();
                                // The text value is turned into a number by myIntParse, so NULL or
                                // non-numeric text depends on that helper.
                                tvto.bufVX[i] = myIntParse(tt);
                            }
                            else
                                tvto.bufVX[i] = 0;
                        }
                        // Opens the gate for the Besat and Computers methods, and only once a
                        // company row has been found and read.
                        ok = 1;
                    }

                    // Because of CloseConnection, this also closes the connection.
                    recs.Close();
                    recs.Dispose();
                    cmdSel.Dispose();
                }
            }
            catch (Exception e)
            {
                errorT = e.Message;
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

            return tvto;
        }

        /// <summary>
        /// Writes back every option column of the company's existing mainOptions row. It only
        /// updates and never inserts, so a company without a row is left unchanged and no error is
        /// reported.
        /// </summary>
        public void sauveOptionsSQL(QuaviZo.sources.TVTOptionsEVW tvto, Int32 company_ID, ref String errorT)
        {
            // Cleared first so a null errorT means the update ran without an exception.
            errorT = null;

            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    String myCmd = "UPDATE mainOptions SET ";
                    myCmd = myCmd + "tvtoolsLocalDir=@tvtoolsLocalDir,";

                    int ind = 0;

                    // Builds one SET list with a named parameter for each numbered column. With
                    // optionsNumber 2 it produces: tvtoolsLocalDir=@tvtoolsLocalDir,
                    // mainOptions.[bufSX1]=@bufSX1, mainOptions.[bufVX1]=@bufVX1,
                    // mainOptions.[bufSX2]=@bufSX2, mainOptions.[bufVX2]=@bufVX2 WHERE company_ID
                    // matches.
                    for (ind = 0; ind < tvto.optionsNumber; ind++)
                    {
                        String buf1 = "@bufSX" + (ind + 1);
                        String buf2 = "@bufVX" + (ind + 1);
                        myCmd = myCmd + " mainOptions.[" + "bufSX" + (ind + 1) + "]=" + buf1 + ",";
                        myCmd = myCmd + " mainOptions.[" + "bufVX" + (ind + 1) + "]=" + buf2;
                        // Every pair but the last is followed by a comma, and the WHERE clause is
                        // added only after the last pair.
                        if (ind != tvto.optionsNumber - 1) myCmd = myCmd + ",";
                        else
                        {
                            myCmd = myCmd + " WHERE ((mainOptions.company_ID)=@company_ID);";
                        }
                    }

                    SqlCommand cmdSel = new SqlCommand(myCmd);
                    cmdSel.Parameters.Add("@tvtoolsLocalDir", SqlDbType.NVarChar, 255).Value = tvto.tvtoolsLocalDir;
                    cmdSel.Parameters.Add("@company_ID", SqlDbType.Int).Value = company_ID;
                    // Adds the values in the same order and with the same names as the SQL text
                    // built above, so the two loops must stay in step.
                    for (ind = 0; ind < tvto.optionsNumber; ind++)
                    {
                        String buf1 = "@bufSX" + (ind + 1);
                        String buf2 = "@bufVX" + (ind + 1);
                        // A null string option is stored as an empty string rather than as NULL.
                        if (tvto.bufSX[ind] == null)
                        {
                            cmdSel.Parameters.Add(buf1, SqlDbType.NVarChar, 255).Value = "";
                        }
                        else
                        {
                            cmdSel.Parameters.Add(buf1, SqlDbType.NVarChar, 255).Value = tvto.bufSX[ind];
                        }
                        cmdSel.Parameters.Add(buf2, SqlDbType.NVarChar, 255).Value = tvto.bufVX[ind];
                    }
                    cmdSel.Connection = myConnection;
                    cmdSel.ExecuteNonQuery();
                    cmdSel.Dispose();
                }
            }
            catch (Exception e)
            {
                // Errors stop the update and are reported only through errorT.
                errorT = e.Message;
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

        // functions
        public Boolean DoesTableExistSQL(ref SqlConnection myConnection, String tblName)
        {
            // The caller must pass an open connection; it is neither opened nor closed here.
            bool ret = false;
            // The restriction slots for the Tables collection are catalog, owner, table name and
            // table type, so only the name is filtered and a table of that name in any schema
            // counts.
            String[] restrictions = new String[] { null, null, tblName };
            DataTable dt = myConnection.GetSchema("Tables", restrictions);
            if (dt.Rows.Count == 0)
                ret = false;
            else
                ret = true;

            dt.Dispose();

            return ret;
        }

        /// <summary>
        /// Throws when the table does not exist or the query fails; createFieldSQL catches that.
        /// </summary>
        public Boolean DoesFieldExistSQL(ref SqlConnection myConnection, String tblName, String fldName)
        {
            Boolean ret = false;

            DataTable dtm = new DataTable();
            // TOP 1 keeps the read small. Fill still creates every column of the result even when
            // the table has no rows, so the column check works on empty tables.
            String myCmd = "Select TOP 1 * from " + tblName;
            SqlDataAdapter da = new SqlDataAdapter(myCmd, myConnection);
            da.Fill(dtm);

            // IndexOf returns -1 when no column of that name was returned.
            int index = dtm.Columns.IndexOf(fldName);
            if (index == -1)
                ret = false;
            else
                ret = true;

            dtm.Dispose();

            return ret;
        }

        /// <summary>
        /// Creates a table whose only column is an auto-numbered primary key starting at 1; further
        /// columns are added with createFieldSQL. It does nothing if the table exists, and any SQL
        /// error propagates to the caller.
        /// </summary>
        public void createTableSQL(ref SqlConnection myConnection, String tableName, String indexName)
        {
            if (!DoesTableExistSQL(ref myConnection, tableName))
            {
                // Only the key name is bracketed with ] doubled; tableName goes into the statement
                // as given.
                String myCmd = "CREATE TABLE " + tableName + " ([" + indexName.Replace("]", "]]") + "] INTEGER IDENTITY(1,1) PRIMARY KEY);";
                SqlCommand cmdSel = new SqlCommand(myCmd);
                cmdSel.Connection = myConnection;
                cmdSel.ExecuteNonQuery();
                cmdSel.Dispose();
            }
        }

        /// <summary>
        /// Adds a column only when it is missing, so calling it again for an existing field does
        /// nothing. fieldType is raw SQL type text such as INTEGER.
        /// </summary>
        public void createFieldSQL(ref SqlConnection myConnection, String tableName, String fieldName, String fieldType, ref String errorT)
        {
            try
            {
                if (!DoesFieldExistSQL(ref myConnection, tableName, fieldName))
                {
                    // The field name is bracketed with ] doubled, while tableName and fieldType
                    // are placed into the statement unchanged.
                    String myCmd = "ALTER TABLE " + tableName + " ADD [" + fieldName.Replace("]", "]]") + "] " + fieldType + ";";
                    SqlCommand cmdSel = new SqlCommand(myCmd);
                    cmdSel.Connection = myConnection;
                    cmdSel.ExecuteNonQuery();
                    cmdSel.Dispose();
                }
            }
            catch (Exception e)
            {
                // Errors, including a missing table from DoesFieldExistSQL, are returned in errorT
                // and also logged.
                errorT = e.Message;
                AjouteDebugSQL("createFieldSQL error:" + errorT);
            }
        }

        // because sometimes network power supply is off
        public void cleanDatabaseSQL()
        {
            // Declared outside the try so the finally block can close and dispose it.
            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // Removes every DeviceStates row. Unlike the Besat methods, this does not wait
                    // for options to be loaded.
                    String myCmd = "DELETE FROM DeviceStates;";
                    SqlCommand cmdSel = new SqlCommand(myCmd);
                    cmdSel.Connection = myConnection;
                    cmdSel.ExecuteNonQuery();
                    cmdSel.Dispose();
                }
            }
            catch (Exception e)
            {
                // Failures are only logged; the caller gets no error value.
                AjouteDebugSQL("cleanDatabaseSQL error=" + e.Message);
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

    }

}
