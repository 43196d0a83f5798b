/*
 * Loads and saves option, licence, message and booking rows for a program that can run on three
 * kinds of database. The constructor turns path into a connection string according to TVT.typeDB,
 * and chargeOptions uses the same value to pick its loader. The loaders use the read string and
 * the save methods use the write string. Each database method opens and disposes its own
 * connection and passes values as command parameters. It catches every exception into error plus a
 * debug line, and it logs its elapsed time when TVT.traceDuration is set. The option save methods
 * insert a bare row when none exists and then update it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SqlServerCe;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        // who uses this data layer (e.g. "NVS" for the web service); prefixes some error messages
        public string fromWho = "";

        /// <summary>
        /// path is the database: the mdb file (typeDB 0) or the sdf file (typeDB 1), e.g.
        /// TVToolsPath\prive\QuaviZo.sdf, or the connection string of the SQL server (typeDB 2).
        /// TVT.typeDB must be set before.
        /// </summary>
        public TVToolsLocalDatabase(masterTVTClass TVT, string path, string fromWho)
        {
            // TVT supplies typeDB, the debug log and the traceDuration flag, and the methods below
            // read all three.
            this.TVT = TVT;
            this.fromWho = fromWho;
            // Both fields start cleared. The database methods put an exception message into error
            // on failure, and the three option loaders set ok to 1 when they find a row, so
            // callers inspect these fields after a call.
            error = null;
            ok = 0;
            // Only 1 and 2 are matched. Any other value, including 0, falls to the Jet branch.
            // Each branch gives the read string and the write string the same value.
            switch (TVT.typeDB)
            {
                case 1:
                    // For Compact, path is a file path wrapped into a Data Source string with a
                    // Max Database Size cap. For example, path C:\data\QuaviZo.sdf gives "Data
                    // Source=C:\data\QuaviZo.sdf;Max Database Size=4091;".
                    myConnectionString = "Data Source=" + path + ";Max Database Size=4091;";
                    myConnectionStringRead = myConnectionString;
                    break;
                case 2:
                    // For SQL Server, path is already a full connection string and is used
                    // unchanged.
                    myConnectionString = path;
                    myConnectionStringRead = path;
                    break;
                default:
                    // The mdb file path is wrapped into a Jet 4.0 OLE DB provider string.
                    myConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + path + ";";
                    myConnectionStringRead = myConnectionString;
                    break;
            }
        }

        /// <summary>
        /// Passes mess unchanged to TVT.AjouteDebug. The SqlClient methods report their errors
        /// through this method, while the other methods call TVT.AjouteDebug directly, which writes
        /// to the same log.
        /// </summary>
        public void AjouteDebugSQL(string mess)
        {
            TVT.AjouteDebug(mess);
        }

        /// <summary>
        /// The int in s, 0 when s is null, empty or not a number.
        /// </summary>
        public int myIntParse(string s)
        {
            // The text is trimmed before parsing, so " 42 " gives 42. The inputs "4.5", "abc", a
            // whitespace-only string and an out-of-range value such as "3000000000" all fail
            // TryParse and give 0, as do null and "". A returned 0 can therefore mean either a
            // parsed zero or a failure.
            int res = 0;
            if (s == null || s == "")
            {
                return 0;
            }
            if (!Int32.TryParse(s.Trim(), out res))
            {
                return 0;
            }
            return res;
        }

        /// <summary>
        /// Loads the options of the company (mainOptions). When none exist and creeSiAbsent is
        /// true, default options are saved for it and loaded. Null when there are none.
        /// </summary>
        public TVTOptionsEVW chargeOptions(int company_ID, bool creeSiAbsent)
        {
            TVTOptionsEVW tvt = null;
            // Picks the loader that matches the back end the constructor built the strings for.
            // The SqlClient and OleDb loaders return null when no row exists and also when their
            // query threw; in the second case error holds the message.
            switch (TVT.typeDB)
            {
                case 1:
                    tvt = chargeOptionsCE(company_ID);
                    break;
                case 2:
                    tvt = chargeOptionsSQL(company_ID);
                    break;
                default:
                    tvt = chargeOptionsOLE(company_ID);
                    break;
            }
            // A null caused by a failed query also reaches this branch, so a read error leads to
            // saving defaults too. The recursive call passes false, so at most one creation is
            // tried: if the save or the reload fails, null comes back instead of looping.
            if (tvt == null && creeSiAbsent)
            {
                TVT.AjouteDebug("chargeOptions: no options for company " + company_ID + ", create them");
                // The new TVTOptionsEVW carries whatever values its constructor sets, and those
                // are the values written as the company's row.
                sauveOptions(new TVTOptionsEVW(), company_ID);
                tvt = chargeOptions(company_ID, false);
            }
            // This is the loaded options, the just-created options, or null when both the load and
            // the creation attempt gave nothing.
            return tvt;
        }

        /// <summary>
        /// The company options of the mainOptions row the reader stands on, for chargeOptionsSQL
        /// and chargeOptionsOLE: an empty bufSX12 (the videos directory) becomes bufSX11 + "/videos".
        /// </summary>
        TVTOptionsEVW optionsFromRow(IDataRecord myReader)
        {
            // Every field is read by column name, so the row only needs these columns and may hold
            // them in any order.
            TVTOptionsEVW tvt = new TVTOptionsEVW();
            // A database NULL reaches the indexer as DBNull.Value rather than null, so the != null
            // test passes. DBNull's ToString gives "", so a NULL column becomes "" and the null
            // branch does not run for it. The same holds for the bufSX, bufVX and memo reads
            // below.
            if (myReader["tvtoolsLocalDir"] != null) { tvt.tvtoolsLocalDir = myReader["tvtoolsLocalDir"].ToString(); } else { tvt.tvtoolsLocalDir = null; }
            // Column names come from the 1-based index, so i = 0 reads bufSX1 and bufVX1. A column
            // missing for some i makes the indexer throw. That exception is not caught here, so
            // the caller's load ends with error set and null returned.
            for (int i = 0; i < tvt.optionsNumber; i++)
            {
                string field = "bufSX" + (i + 1);
                if (myReader[field] != null)
                    tvt.bufSX[i] = myReader[field].ToString();
                else
                    tvt.bufSX[i] = null;
                field = "bufVX" + (i + 1);
                // bufVX values go through myIntParse on their text, so a NULL column (text "") or
                // a non-numeric value stores 0.
                if (myReader[field] != null)
                    tvt.bufVX[i] = myIntParse(myReader[field].ToString());
                else
                    tvt.bufVX[i] = 0;
            }
            // Indexes 11 and 10 are the columns bufSX12 and bufSX11, so bufSX must have at least
            // twelve entries. For example, bufSX11 "D:/TVTools" with an empty bufSX12 gives
            // bufSX12 "D:/TVTools/videos". If bufSX11 is also empty, bufSX12 stays as read.
            if ((tvt.bufSX[11] == null) || (tvt.bufSX[11] == ""))
            {
                if ((tvt.bufSX[10] != null) && (tvt.bufSX[10] != ""))
                {
                    tvt.bufSX[11] = tvt.bufSX[10] + "/videos";
                }
            }
            // The memo columns are read inside a catch-all, so a row without them still loads. A
            // failure on bufMemo1 also skips bufMemo2, leaving both as the new object set them.
            try
            {
                if (myReader["bufMemo1"] != null) tvt.bufMemo1 = myReader["bufMemo1"].ToString(); else tvt.bufMemo1 = null;
                if (myReader["bufMemo2"] != null) tvt.bufMemo2 = myReader["bufMemo2"].ToString(); else tvt.bufMemo2 = null;
            }
            catch { }
            return tvt;
        }

        public TVTOptionsEVW chargeOptionsOLE(int company_ID)
        {
            TVTOptionsEVW tvt = null;
            // error is cleared first, so after the call a null error means the query ran without
            // an exception, whether or not a row was found.
            error = null;

            OleDbConnection myConnection = null;
            // Masking TickCount with Int32.MaxValue clears its sign bit, so the start stamp is
            // never negative. The end stamp is masked the same way before the difference is taken.
            int time0 = System.Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new OleDbConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // OleDb binds ? placeholders by position, not by name. The "@company_ID" name
                    // given to the parameter is not matched against the text, so the single
                    // parameter simply fills the single ?.
                    string query = "SELECT * FROM mainOptions WHERE ((mainOptions.company_ID)=?);";
                    OleDbCommand myCommand = new OleDbCommand(query);
                    myCommand.Parameters.Add("@company_ID", OleDbType.Integer).Value = company_ID;
                    myCommand.Connection = myConnection;
                    // CloseConnection makes closing the reader close the connection as well, so on
                    // success the finally block finds the connection closed and only disposes it.
                    OleDbDataReader myReader = myCommand.ExecuteReader(CommandBehavior.CloseConnection);

                    // Only the first matching row is read, and any further rows for the same
                    // company are ignored. ok becomes 1 only when a row is found and is not set
                    // back to 0 when none is.
                    if (myReader.Read())
                    {
                        tvt = optionsFromRow(myReader);
                        ok = 1;
                    }
                    myReader.Close();
                    myReader.Dispose();
                }
            }
            catch (Exception e)
            {
                // Any exception, including one thrown inside optionsFromRow, is stored in error
                // and logged instead of being thrown, and tvt stays null.
                error = e.Message;
                TVT.AjouteDebug("chargeOptions error=" + error);
            }
            finally
            {
                // This runs on success and on failure. The state test skips Close for a connection
                // that never opened or that the reader already closed.
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            // The duration is logged even when the query failed, and it includes opening the
            // connection as well as running the query.
            if (TVT.traceDuration)
            {
                int duration = (System.Environment.TickCount & Int32.MaxValue) - time0;
                TVT.AjouteDebug("chargeOptions: duration of SQL: " + duration.ToString() + "ms");
            }
            return tvt;
        }

        //*********************   OPTIONS SQL ************************

        public TVTOptionsEVW chargeOptionsSQL(int company_ID)
        {
            TVTOptionsEVW tvt = null;
            error = null;

            SqlConnection myConnection = null;
            int time0 = System.Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // SqlClient binds the parameter by the @company_ID name in the text, unlike
                    // the positional ? of the OleDb version.
                    string query = "SELECT * FROM mainOptions WHERE ((mainOptions.company_ID)=@company_ID);";
                    SqlCommand myCommand = new SqlCommand(query);
                    myCommand.Parameters.Add("@company_ID", SqlDbType.Int).Value = company_ID;
                    myCommand.Connection = myConnection;
                    SqlDataReader myReader = myCommand.ExecuteReader(CommandBehavior.CloseConnection);

                    // The same single-row rule as chargeOptionsOLE applies. The shared
                    // optionsFromRow also fills in the bufSX12 default here.
                    if (myReader.Read())
                    {
                        tvt = optionsFromRow(myReader);
                        ok = 1;
                    }
                    myReader.Close();
                    myReader.Dispose();
                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                // Errors go through AjouteDebugSQL, which writes to the same TVT log.
                AjouteDebugSQL("chargeOptionsSQL error=" + error);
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
            if (TVT.traceDuration)
            {
                int duration = (System.Environment.TickCount & Int32.MaxValue) - time0;
                TVT.AjouteDebug("chargeOptions: duration of SQL: " + duration.ToString() + "ms");
            }
            return tvt;
        }

        /// <summary>
        /// Writes the options row of the company, inserting it first when missing.
        /// </summary>
        public void sauveOptionsSQL(TVTOptionsEVW tvto, int company_ID)
        {
            error = null;
            SqlConnection myConnection = null;
            int time0 = System.Environment.TickCount & Int32.MaxValue;
            try
            {
                // Saves open myConnectionString, the write string, while the loaders open
                // myConnectionStringRead.
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string query = "SELECT COUNT(*) FROM mainOptions WHERE ((mainOptions.company_ID)=@company_ID);";
                    SqlCommand myCommand = new SqlCommand(query);
                    myCommand.Parameters.Add("@company_ID", SqlDbType.Int).Value = company_ID;
                    myCommand.Connection = myConnection;
                    // ExecuteScalar returns the count as an object, and Convert.ToInt32 turns it
                    // into the number of rows already stored for the company.
                    int nb = Convert.ToInt32(myCommand.ExecuteScalar());
                    myCommand.Dispose();

                    // The insert sets only company_ID, so every other column keeps the table's
                    // default until the UPDATE below fills it. The three statements run without a
                    // transaction, so an exception in the UPDATE leaves this bare row in place.
                    if (nb == 0)
                    {
                        AjouteDebugSQL("cannot find Options in mainOptions Table. ReCreate Options for this company");
                        query = "INSERT INTO mainOptions([company_ID]) VALUES (@company_ID);";
                        myCommand = new SqlCommand(query);
                        myCommand.Parameters.Add("@company_ID", SqlDbType.Int).Value = company_ID;
                        myCommand.Connection = myConnection;
                        myCommand.ExecuteNonQuery();
                        myCommand.Dispose();
                    }

                    // The SET list is built from optionsNumber. With a value of 2 it reads
                    // tvtoolsLocalDir=@tvtoolsLocalDir, mainOptions.[bufVX1]=@bufVX1,
                    // mainOptions.[bufVX2]=@bufVX2, mainOptions.[bufSX1]=@bufSX1,
                    // mainOptions.[bufSX2]=@bufSX2, followed by the two memos and the WHERE. Each
                    // loop piece ends in a comma, and the memo assignments that always follow keep
                    // the list valid.
                    query = "UPDATE mainOptions SET ";
                    query = query + "tvtoolsLocalDir=@tvtoolsLocalDir,";
                    int i;
                    for (i = 0; i < tvto.optionsNumber; i++)
                    {
                        query = query + " mainOptions.[bufVX" + (i + 1) + "]=@bufVX" + (i + 1) + ",";
                    }
                    for (i = 0; i < tvto.optionsNumber; i++)
                    {
                        query = query + " mainOptions.[bufSX" + (i + 1) + "]=@bufSX" + (i + 1) + ",";
                    }
                    // The table must hold bufVX and bufSX columns 1 to optionsNumber, or the whole
                    // UPDATE fails and nothing is written.
                    query = query + " mainOptions.[bufMemo1]=@bufMemo1,mainOptions.[bufMemo2]=@bufMemo2 WHERE ((mainOptions.company_ID)=@company_ID);";

                    myCommand = new SqlCommand(query);
                    // Parameters are added in the same order as the SET list, but SqlClient
                    // matches them by name. Null strings are sent as "", so a later load returns
                    // "" for them rather than null.
                    myCommand.Parameters.Add("@tvtoolsLocalDir", SqlDbType.NVarChar, 255).Value = tvto.tvtoolsLocalDir == null ? "" : tvto.tvtoolsLocalDir;
                    for (i = 0; i < tvto.optionsNumber; i++)
                    {
                        myCommand.Parameters.Add("@bufVX" + (i + 1), SqlDbType.Int).Value = tvto.bufVX[i];
                    }
                    for (i = 0; i < tvto.optionsNumber; i++)
                    {
                        myCommand.Parameters.Add("@bufSX" + (i + 1), SqlDbType.NVarChar, 255).Value = tvto.bufSX[i] == null ? "" : tvto.bufSX[i];
                    }
                    // A size of -1 declares the memo parameters as nvarchar(max).
                    myCommand.Parameters.Add("@bufMemo1", SqlDbType.NVarChar, -1).Value = tvto.bufMemo1 == null ? "" : tvto.bufMemo1;
                    myCommand.Parameters.Add("@bufMemo2", SqlDbType.NVarChar, -1).Value = tvto.bufMemo2 == null ? "" : tvto.bufMemo2;
                    myCommand.Parameters.Add("@company_ID", SqlDbType.Int).Value = company_ID;
                    myCommand.Connection = myConnection;
                    // The UPDATE runs whether the row already existed or was just inserted, so
                    // both paths end with the same stored values.
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("sauveOptionsSQL error=" + error);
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
            if (TVT.traceDuration)
            {
                int duration = (System.Environment.TickCount & Int32.MaxValue) - time0;
                TVT.AjouteDebug("sauveOptions: duration of SQL: " + duration.ToString() + "ms");
            }
        }

        //*********************   USER OPTIONS SQL ************************

        public TVTUserOptions chargeUserOptionsSQL(int userNum)
        {
            TVTUserOptions tvto = null;
            error = null;
            SqlConnection myConnection = null;
            int d = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // Rows are keyed by userNum, and only the first match is read.
                    string query = "SELECT * FROM usersOptions WHERE ((usersOptions.userNum)=@userNum);";
                    SqlCommand myCommand = new SqlCommand(query);
                    myCommand.Parameters.Add("@userNum", SqlDbType.Int).Value = userNum;
                    myCommand.Connection = myConnection;
                    SqlDataReader myReader = myCommand.ExecuteReader(CommandBehavior.CloseConnection);

                    if (myReader.Read())
                    {
                        tvto = new TVTUserOptions();
                        // This is the same column loop as optionsFromRow, but for TVTUserOptions.
                        // No tvtoolsLocalDir column is read and no bufSX12 default is applied. A
                        // NULL becomes "" for strings and 0 for bufVX.
                        for (int i = 0; i < tvto.optionsNumber; i++)
                        {
                            string s = "bufSX" + (i + 1);
                            if (myReader[s] != null)
                                tvto.bufSX[i] = myReader[s].ToString();
                            else
                                tvto.bufSX[i] = null;
                            s = "bufVX" + (i + 1);
                            if (myReader[s] != null)
                                tvto.bufVX[i] = myIntParse(myReader[s].ToString());
                            else
                                tvto.bufVX[i] = 0;
                        }
                        // The memo columns are optional here too, so a missing one is skipped
                        // without an error.
                        try
                        {
                            if (myReader["bufMemo1"] != null) tvto.bufMemo1 = myReader["bufMemo1"].ToString(); else tvto.bufMemo1 = null;
                            if (myReader["bufMemo2"] != null) tvto.bufMemo2 = myReader["bufMemo2"].ToString(); else tvto.bufMemo2 = null;
                        }
                        catch
                        {
                        }
                        // ok is set only when a row exists. A missing row returns null while error
                        // stays null.
                        ok = 1;
                    }
                    myReader.Close();
                    myReader.Dispose();
                    myCommand.Dispose();
                }
            }
            catch (Exception er)
            {
                error = er.Message;
                AjouteDebugSQL("chargeUserOptionsSQL error=" + error);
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
            if (TVT.traceDuration)
            {
                int duration = (Environment.TickCount & Int32.MaxValue) - d;
                TVT.AjouteDebug("chargeUserOptions: duration of SQL: " + duration.ToString() + "ms");
            }
            // Null means either that no row exists or that the query failed; error tells the two
            // cases apart.
            return tvto;
        }

        /// <summary>
        /// Saves the user's options (the row is created when missing), then stamps the current
        /// time as exitDate in the Journal row of machine BDDID.
        /// </summary>
        public void sauveUserOptionsSQL(TVTUserOptions tvto, int userNum, int BDDID)
        {
            error = null;
            int i;
            SqlConnection myConnection = null;
            int d = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // This follows the same count-then-insert pattern as sauveOptionsSQL, keyed by
                    // userNum, so the UPDATE below has a row to change.
                    string requete = "SELECT COUNT(*) FROM usersOptions WHERE ((usersOptions.userNum)=@userNum);";
                    SqlCommand myCommand = new SqlCommand(requete);
                    myCommand.Parameters.Add("@userNum", SqlDbType.Int).Value = userNum;
                    myCommand.Connection = myConnection;
                    int foundOption = Convert.ToInt32(myCommand.ExecuteScalar());
                    myCommand.Dispose();

                    if (foundOption == 0)
                    {
                        requete = "INSERT INTO usersOptions([userNum]) VALUES (@userNum);";
                        myCommand = new SqlCommand(requete);
                        myCommand.Parameters.Add("@userNum", SqlDbType.Int).Value = userNum;
                        myCommand.Connection = myConnection;
                        myCommand.ExecuteNonQuery();
                        myCommand.Dispose();
                    }

                    // Here bufSX and bufVX alternate per index. With optionsNumber 1 the list
                    // reads usersOptions.[bufSX1]=@bufSX1, usersOptions.[bufVX1]=@bufVX1, followed
                    // by the memos and the WHERE. Each piece starts with a space, so it joins
                    // cleanly onto "SET" and onto the previous comma.
                    requete = "UPDATE usersOptions SET";
                    for (i = 0; i < tvto.optionsNumber; i++)
                    {
                        requete = requete + " usersOptions.[bufSX" + (i + 1) + "]=@bufSX" + (i + 1) + ",";
                        requete = requete + " usersOptions.[bufVX" + (i + 1) + "]=@bufVX" + (i + 1) + ",";
                    }
                    requete = requete + " usersOptions.[bufMemo1]=@bufMemo1,usersOptions.[bufMemo2]=@bufMemo2 WHERE ((usersOptions.userNum)=@userNum);";

                    myCommand = new SqlCommand(requete);
                    // Parameters follow the same interleaving, and because SqlClient binds them by
                    // name their order need not match the text.
                    for (i = 0; i < tvto.optionsNumber; i++)
                    {
                        myCommand.Parameters.Add("@bufSX" + (i + 1), SqlDbType.NVarChar, 255).Value = tvto.bufSX[i] == null ? "" : tvto.bufSX[i];
                        myCommand.Parameters.Add("@bufVX" + (i + 1), SqlDbType.Int).Value = tvto.bufVX[i];
                    }
                    myCommand.Parameters.Add("@bufMemo1", SqlDbType.NVarChar, -1).Value = tvto.bufMemo1 == null ? "" : tvto.bufMemo1;
                    myCommand.Parameters.Add("@bufMemo2", SqlDbType.NVarChar, -1).Value = tvto.bufMemo2 == null ? "" : tvto.bufMemo2;
                    myCommand.Parameters.Add("@userNum", SqlDbType.Int).Value = userNum;
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                    // update exit date
                    requete = "UPDATE Journal SET Journal.[exitDate]=@exitDate WHERE ((Journal.IDMachine)=@IDMachine);";
                    myCommand = new SqlCommand(requete);
                    // DateTime.Now is local time. Every Journal row whose IDMachine equals BDDID
                    // gets the same stamp; if no row matches, nothing changes and no error is
                    // raised. The stamp is written only after the options UPDATE succeeded,
                    // because an exception there jumps straight to the catch.
                    myCommand.Parameters.Add("@exitDate", SqlDbType.DateTime).Value = DateTime.Now;
                    myCommand.Parameters.Add("@IDMachine", SqlDbType.Int).Value = BDDID;
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception er)
            {
                error = er.Message;
                AjouteDebugSQL("sauveUserOptionsSQL error= " + error);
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
            if (TVT.traceDuration)
            {
                int duration = (Environment.TickCount & Int32.MaxValue) - d;
                TVT.AjouteDebug("sauveUserOptions: duration of SQL: " + duration.ToString() + "ms");
            }
        }

        //*********************   LICENCES CE ************************

        /// <summary>
        /// The licence items whose level is dashboard.
        /// </summary>
        public List<TVTLicenceItem> getTVTLicenceItemListCE(int dashboard)
        {
            // The list is created before the query, so callers get an empty list rather than null
            // when nothing matches or the query fails.
            List<TVTLicenceItem> llicenceItem = new List<TVTLicenceItem>();
            SqlCeConnection myConnection = null;
            int t1 = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // The dashboard argument is compared with the level column.
                    string myQuery = "SELECT * FROM Licences WHERE ((Licences.level)=@dashboard);";
                    SqlCeCommand myCommand = new SqlCeCommand(myQuery);
                    myCommand.Connection = myConnection;
                    myCommand.Parameters.Add("@dashboard", SqlDbType.Int).Value = dashboard;

                    // The reader is opened without CloseConnection, so the connection stays open
                    // until the finally block closes it.
                    SqlCeDataReader myReader = myCommand.ExecuteReader();
                    // Columns are read by position, so SELECT * must return compteur, level, name,
                    // Param1, Param2 and Param3 as columns 0 to 5. A NULL column leaves the item's
                    // field at its constructed value. A column of another type makes GetInt32 or
                    // GetString throw, and the items read before it are still returned.
                    while (myReader.Read())
                    {
                        TVTLicenceItem ciq = new TVTLicenceItem();
                        if (!myReader.IsDBNull(0))
                        {
                            ciq.compteur = myReader.GetInt32(0);
                        }
                        if (!myReader.IsDBNull(1))
                        {
                            ciq.level = myReader.GetInt32(1);
                        }
                        if (!myReader.IsDBNull(2))
                        {
                            ciq.name = myReader.GetString(2);
                        }
                        if (!myReader.IsDBNull(3))
                        {
                            ciq.Param1 = myReader.GetString(3);
                        }
                        if (!myReader.IsDBNull(4))
                        {
                            ciq.Param2 = myReader.GetString(4);
                        }
                        if (!myReader.IsDBNull(5))
                        {
                            ciq.Param3 = myReader.GetString(5);
                        }
                        // putArgument runs after all six fields are set, so it works on the values
                        // read from this row.
                        ciq.putArgument();
                        llicenceItem.Add(ciq);
                    }
                    myReader.Close();
                    myReader.Dispose();
                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                TVT.AjouteDebug("getTVTLicenceList: error:" + error);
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
            if (TVT.traceDuration)
            {
                int duree = (Environment.TickCount & Int32.MaxValue) - t1;
                TVT.AjouteDebug("getTVTLicenceList: duration of SQL: " + duree.ToString() + "ms");
            }
            return (llicenceItem);
        }

        /// <summary>
        /// Saves a licence's items over one connection: ldi entries with compteur 0 are inserted
        /// and get their new key, the others are updated, then the ldiD entries are deleted.
        /// Returns true when at least one insert completed.
        /// </summary>
        public bool TVTLicenceItemsUpdateAllCE(TVTLicence dashboard)
        {
            SqlCeConnection myConnection = null;
            int t1 = Environment.TickCount & Int32.MaxValue;
            bool newItem = false;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // Items in ldi are written in list order on one open connection without a
                    // transaction. If one fails, the earlier ones stay saved, and the remaining
                    // items and every delete are skipped.
                    if (dashboard.ldi != null && dashboard.ldi.Count > 0)
                    {
                        for (int i = 0; i < dashboard.ldi.Count; i++)
                        {
                            TVTLicenceItem user = dashboard.ldi[i];
                            // A compteur of 0 marks an item that is not stored yet; any other
                            // value is taken as an existing row key.
                            if (user.compteur == 0)
                            {
                                //insert
                                string myQuery = "INSERT INTO Licences([level],[name],[Param1],[Param2],[Param3]) VALUES (@level,@name,@Param1,@Param2,@Param3);";
                                SqlCeCommand myCommand = new SqlCeCommand(myQuery);
                                myCommand.Parameters.Add("@level", SqlDbType.Int).Value = user.level;
                                myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name == null ? "" : user.name;
                                myCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = user.Param1 == null ? "" : user.Param1;
                                myCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = user.Param2 == null ? "" : user.Param2;
                                myCommand.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = user.Param3 == null ? "" : user.Param3;
                                myCommand.Connection = myConnection;
                                myCommand.ExecuteNonQuery();

                                // Compact runs one statement per command, so the new key is
                                // fetched by a second execution on the same command and
                                // connection. The old parameters are cleared first because this
                                // query takes none.
                                myQuery = "Select @@Identity";
                                myCommand.CommandText = myQuery;
                                myCommand.Parameters.Clear();
                                // Writing the key back into the item means a later call with the
                                // same ldi updates this item instead of inserting it again.
                                user.compteur = Convert.ToInt32(myCommand.ExecuteScalar());
                                myCommand.Dispose();
                                newItem = true;
                            }
                            else
                            {
                                // The UPDATE leaves level untouched, so an item keeps the level it
                                // was inserted with.
                                string myQuery = "UPDATE Licences SET Licences.[name]=@name,Licences.[Param1]=@Param1,Licences.[Param2]=@Param2,Licences.[Param3]=@Param3 WHERE ((Licences.Compteur)=@compteur);";
                                SqlCeCommand myCommand = new SqlCeCommand(myQuery);
                                myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name == null ? "" : user.name;
                                myCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = user.Param1 == null ? "" : user.Param1;
                                myCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = user.Param2 == null ? "" : user.Param2;
                                myCommand.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = user.Param3 == null ? "" : user.Param3;
                                myCommand.Parameters.Add("@compteur", SqlDbType.Int).Value = user.compteur;
                                myCommand.Connection = myConnection;
                                myCommand.ExecuteNonQuery();
                                myCommand.Dispose();
                            }
                        }
                    }
                    // Deletes run only after every ldi item was written. Each ldiD item is removed
                    // by its compteur; a key with no row deletes nothing and raises no error.
                    if (dashboard.ldiD != null && dashboard.ldiD.Count > 0)
                    {
                        for (int i = 0; i < dashboard.ldiD.Count; i++)
                        {
                            TVTLicenceItem user = dashboard.ldiD[i];
                            string myQuery = "DELETE FROM Licences WHERE (((Licences.compteur)=@compteur));";
                            SqlCeCommand myCommand = new SqlCeCommand(myQuery);
                            myCommand.Connection = myConnection;
                            myCommand.Parameters.Add("@compteur", SqlDbType.Int).Value = user.compteur;
                            myCommand.ExecuteNonQuery();
                            myCommand.Dispose();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                TVT.AjouteDebug("TVTLicenceItemsUpdateAllCE: error:" + error);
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
            if (TVT.traceDuration)
            {
                int duree = (Environment.TickCount & Int32.MaxValue) - t1;
                TVT.AjouteDebug("TVTLicenceItemsUpdateAll: duration of SQL: " + duree.ToString() + "ms");
            }
            return (newItem);
        }

        //*********************   MESSAGES CE ************************

        /// <summary>
        /// The items of one message board, newest first.
        /// </summary>
        public List<TVTMessageItem> getTVTMessageItemListCE(int dashboard)
        {
            // lt is returned in every case, so a failure or an empty board yields an empty list,
            // never null.
            List<TVTMessageItem> lt = new List<TVTMessageItem>();
            SqlCeConnection myConnection = null;
            int t1 = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // The order comes from the query's ORDER BY alone; rows are added to the list
                    // in the order the reader returns them.
                    string sql = "SELECT * FROM MMessageItems WHERE ((MMessageItems.dashboard)=@dashboard) ORDER BY MMessageItems.dt DESC;";
                    SqlCeCommand command = new SqlCeCommand(sql);
                    command.Connection = myConnection;
                    command.Parameters.Add("@dashboard", SqlDbType.Int).Value = dashboard;

                    SqlCeDataReader dr = command.ExecuteReader();
                    // Columns are read by position, so SELECT * must return compteur, dashboard,
                    // type, mid, order, name, Param1 to Param5 and dt as columns 0 to 11. A NULL
                    // column leaves the item's default value. A type mismatch throws, and the
                    // items read so far are returned.
                    while (dr.Read())
                    {
                        TVTMessageItem ptp = new TVTMessageItem();
                        if (!dr.IsDBNull(0)) ptp.compteur = dr.GetInt32(0);
                        if (!dr.IsDBNull(1)) ptp.dashboard = dr.GetInt32(1);
                        if (!dr.IsDBNull(2)) ptp.type = dr.GetInt32(2);
                        if (!dr.IsDBNull(3)) ptp.mid = dr.GetInt32(3);
                        if (!dr.IsDBNull(4)) ptp.order = dr.GetInt32(4);
                        if (!dr.IsDBNull(5)) ptp.name = dr.GetString(5);
                        if (!dr.IsDBNull(6)) ptp.Param1 = dr.GetString(6);
                        if (!dr.IsDBNull(7)) ptp.Param2 = dr.GetString(7);
                        if (!dr.IsDBNull(8)) ptp.Param3 = dr.GetString(8);
                        if (!dr.IsDBNull(9)) ptp.Param4 = dr.GetString(9);
                        if (!dr.IsDBNull(10)) ptp.Param5 = dr.GetString(10);
                        if (!dr.IsDBNull(11)) ptp.dt = dr.GetDateTime(11);
                        lt.Add(ptp);
                    }
                    dr.Close();
                    dr.Dispose();
                    command.Dispose();
                }
            }
            catch (Exception ex)
            {
                this.error = ex.Message;
                TVT.AjouteDebug("getTVTMessageList: error:" + this.error);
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
            if (TVT.traceDuration)
            {
                int duree = (Environment.TickCount & Int32.MaxValue) - t1;
                TVT.AjouteDebug("getTVTMessageList: duration of SQL: " + duree.ToString() + "ms");
            }
            return lt;
        }

        /// <summary>
        /// Overwrites the stored fields of the message item whose key is user.compteur (not its
        /// dashboard).
        /// </summary>
        public void TVTMessageItemsUpdateCE(TVTMessageItem user)
        {
            SqlCeConnection myConnection = null;
            int t1 = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // The columns are named type1 and order1, while the item's properties are type
                    // and order. A compteur with no matching row updates nothing and raises no
                    // error.
                    string sql = "UPDATE MMessageItems SET MMessageItems.[name]=@name,MMessageItems.[type1]=@type1,MMessageItems.[mid]=@mid,MMessageItems.[order1]=@order1,MMessageItems.[Param1]=@Param1,MMessageItems.[Param2]=@Param2,MMessageItems.[Param3]=@Param3,MMessageItems.[Param4]=@Param4,MMessageItems.[Param5]=@Param5,MMessageItems.[dt]=@maDate WHERE ((MMessageItems.Compteur)=@compteur);";
                    // The logged text contains only the parameter names, not the values.
                    TVT.AjouteDebug("TVTMessageItemUpdate:" + sql);

                    SqlCeCommand command = new SqlCeCommand(sql);
                    // All ten columns are overwritten on every call, so a field left null on user
                    // is stored as "" rather than keeping its old value.
                    command.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name != null ? user.name : "";
                    command.Parameters.Add("@type1", SqlDbType.Int).Value = user.type;
                    command.Parameters.Add("@mid", SqlDbType.Int).Value = user.mid;
                    command.Parameters.Add("@order1", SqlDbType.Int).Value = user.order;
                    command.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = user.Param1 != null ? user.Param1 : "";
                    command.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = user.Param2 != null ? user.Param2 : "";
                    command.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = user.Param3 != null ? user.Param3 : "";
                    command.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = user.Param4 != null ? user.Param4 : "";
                    command.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = user.Param5 != null ? user.Param5 : "";
                    command.Parameters.Add("@maDate", SqlDbType.DateTime).Value = user.dt;
                    command.Parameters.Add("@compteur", SqlDbType.Int).Value = user.compteur;
                    command.Connection = myConnection;
                    command.ExecuteNonQuery();
                    command.Dispose();
                }
            }
            catch (Exception ex)
            {
                this.error = ex.Message;
                TVT.AjouteDebug("TVTMessageUpdate: error:" + this.error);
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
            if (TVT.traceDuration)
            {
                int duree = (Environment.TickCount & Int32.MaxValue) - t1;
                TVT.AjouteDebug("TVTMessageUpdate: duration of SQL: " + duree.ToString() + "ms");
            }
        }

        //*********************   BOOKING CE ************************

        /// <summary>
        /// Inserts a booking configuration for company_ID and writes its new key into user.idBElt.
        /// </summary>
        public void TVTBookingEltAddCE(TVTBookingElt user, int company_ID)
        {
            SqlCeConnection myConnection = null;
            int sqltime1 = System.Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // the sdf table has no Param6 column
                    String sql = "INSERT INTO bookingElt([company_ID],[filename],[mode],[mode1],[Description],[nbreJours],[nbreJours1],[url],[user],[password],[logoID],[logo],[calendarNum],[TVTKeyID],[TVTKeyRoomListG],[Flags1],[Flags2],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (@company_ID,@filename,@mode,@mode1,@Description,@nbreJours,@nbreJours1,@url,@user,@password,@logoID,@logo,@calendarNum,@TVTKeyID,@TVTKeyRoomListG,@Flags1,@Flags2,@Param1,@Param2,@Param3,@Param4,@Param5);";
                    SqlCeCommand myCommand = new SqlCeCommand(sql);
                    // Twenty-two columns and parameters are matched by name. Null strings are sent
                    // as "" through ??, so a reloaded booking has "" wherever null was.
                    myCommand.Parameters.Add("@company_ID", SqlDbType.Int).Value = company_ID;
                    myCommand.Parameters.Add("@filename", SqlDbType.NVarChar, 255).Value = user.filename ?? "";
                    myCommand.Parameters.Add("@mode", SqlDbType.Int).Value = user.mode;
                    myCommand.Parameters.Add("@mode1", SqlDbType.Int).Value = user.mode1;
                    myCommand.Parameters.Add("@Description", SqlDbType.NVarChar, 4000).Value = user.Description ?? "";
                    myCommand.Parameters.Add("@nbreJours", SqlDbType.Int).Value = user.nbreJours;
                    myCommand.Parameters.Add("@nbreJours1", SqlDbType.Int).Value = user.nbreJours1;
                    myCommand.Parameters.Add("@url", SqlDbType.NVarChar, 255).Value = user.url ?? "";
                    myCommand.Parameters.Add("@user", SqlDbType.NVarChar, 255).Value = user.user ?? "";
                    myCommand.Parameters.Add("@password", SqlDbType.NVarChar, 255).Value = user.password ?? "";
                    myCommand.Parameters.Add("@logoID", SqlDbType.Int).Value = user.logoID;
                    myCommand.Parameters.Add("@logo", SqlDbType.NVarChar, 255).Value = user.logo ?? "";
                    myCommand.Parameters.Add("@calendarNum", SqlDbType.Int).Value = user.calendarNum;
                    myCommand.Parameters.Add("@TVTKeyID", SqlDbType.NVarChar, 255).Value = user.TVTKeyID ?? "";
                    myCommand.Parameters.Add("@TVTKeyRoomListG", SqlDbType.NVarChar, 255).Value = user.TVTKeyRoomListG ?? "";
                    myCommand.Parameters.Add("@Flags1", SqlDbType.Int).Value = user.Flags1;
                    myCommand.Parameters.Add("@Flags2", SqlDbType.Int).Value = user.Flags2;
                    myCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = user.Param1 ?? "";
                    myCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = user.Param2 ?? "";
                    myCommand.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = user.Param3 ?? "";
                    myCommand.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = user.Param4 ?? "";
                    myCommand.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = user.Param5 ?? "";
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                    // This is the same key fetch as the licence insert: a second execution on the
                    // same command and connection, with its parameters cleared.
                    sql = "Select @@Identity";
                    myCommand.CommandText = sql;
                    myCommand.Parameters.Clear();
                    // If the insert or the key fetch throws, idBElt keeps its previous value and
                    // error holds the message.
                    user.idBElt = Convert.ToInt32(myCommand.ExecuteScalar());
                    myCommand.Dispose();
                }
            }
            catch (Exception exc)
            {
                error = exc.Message;
                TVT.AjouteDebug("TVTBookingEltAddCE error: " + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int sqlTime = (System.Environment.TickCount & Int32.MaxValue) - sqltime1;
                TVT.AjouteDebug("TVTBookingEltAdd: duration of SQL: " + sqlTime.ToString() + "ms");
            }
        }
    }

    /// <summary>
    /// Kinds of the custom fields ("Rens") by the table that holds their values.
    /// </summary>
    public static class mesFusions
    {
        /// <summary>
        /// The members skip 4 and 5. A cast from int is not checked, so a value of this type can
        /// hold a number that none of these four members names.
        /// </summary>
        public enum typeChampRens
        {
            TYPE_NUM = 1,     // RensNum
            TYPE_CHAINE = 2,  // RensString
            TYPE_DATE = 3,    // RensDate
            TYPE_MEMO = 6,    // RensMemo
        }
    }

    /// <summary>
    /// logs.type of the media actions (the other actions write their numbers directly: 1 schedule,
    /// 2-5 schedule elements and items, 6 schedule delete, 7 schedule level, 8 schedule group, 12
    /// copy).
    /// </summary>
    public enum LogsID
    {
        UPDATE_MEDIA = 9,
        DELETE_MEDIA = 10,
    }

    /// <summary>
    /// MediaItems.type values.
    /// </summary>
    public enum mediatype
    {
        /// <summary>
        /// Only type 1 has a name here; any other MediaItems.type number is used without a member.
        /// </summary>
        M_DATABASE = 1,
    }
}
