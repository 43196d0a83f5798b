/*
 * Manages a local database through methods that each pick a backend from TVT.typeDB: 1 and 2 hand
 * the call to a same-named method with a CE or SQL suffix, and any other value runs the inline OLE
 * DB code with Access-style SQL. Each inline path opens its own connection and runs its commands
 * one by one without a transaction. It closes the connection in a finally block and reports
 * failures through the error field or TVT.AjouteDebug instead of throwing. Serveurs rows are
 * registered or re-keyed by findServeur2, matched on company and key by findServeur (which stamps
 * a connection time), and checked against that stamp by findServeur1. Other members clear per-id
 * info rows, wipe most tables except for one company, set a masterLevel column, and create tables
 * or columns only when the schema checks show them missing.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Security;
using System.Security.Cryptography;
using System.Data.SqlServerCe;
using System.Media;
using System.ServiceProcess;

using System.Linq;

using System.Security.Permissions;
using ICSharpCode.SharpZipLib.Zip;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        #region Clear infos
        /// <summary>
        /// Removes every info row tied to one id from RensDate, RensNum, RensString and RensMemo.
        /// typeDB 1 and 2 go to the CE and SQL variants; any other value uses the OLE DB code
        /// below.
        /// </summary>
        public void clearInfosID(int id)
        {
            switch (TVT.typeDB)
            {
                case 1:
                    clearInfosIDCE(id);
                    break;
                case 2:
                    clearInfosIDSQL(id);
                    break;
                default:
                    OleDbConnection myConnection = null;

                    // start time measurement
                    int start = System.Environment.TickCount & Int32.MaxValue;


                    try
                    {

                        // Uses myConnectionStringRead, while the other inline paths in this file
                        // open myConnectionString.
                        myConnection = new OleDbConnection(myConnectionStringRead);

                        if (myConnection != null)
                        {
                            myConnection.Open();
                            string mySql = "";

                            // The id is an int, so it is written into the SQL as plain digits;
                            // e.g. id 42 gives "... (RensDate.numId)=42 ...". The four deletes run
                            // in order on the same open connection. An exception in one skips the
                            // deletes after it, and rows already deleted stay deleted.
                            mySql = "DELETE * FROM RensDate WHERE (((RensDate.numId)=" + id.ToString() + "));";
                            OleDbCommand myCommand = new OleDbCommand(mySql);
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            myCommand.Dispose();

                            mySql = "DELETE * FROM RensNum WHERE (((RensNum.numId)=" + id.ToString() + "));";
                            myCommand = new OleDbCommand(mySql);
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            myCommand.Dispose();

                            mySql = "DELETE * FROM RensString WHERE (((RensString.numId)=" + id.ToString() + "));";
                            myCommand = new OleDbCommand(mySql);
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            myCommand.Dispose();

                            mySql = "DELETE * FROM RensMemo WHERE (((RensMemo.numId)=" + id.ToString() + "));";
                            myCommand = new OleDbCommand(mySql);
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            myCommand.Dispose();
                        }
                    }
                    catch (Exception ex)
                    {
                        // The exception is only logged, so callers get no signal that some deletes
                        // may not have run.
                        TVT.AjouteDebug("clearJobs error: " + ex.Message);
                    }
                    finally
                    {
                        // Runs whether the deletes succeeded or not, so a failed delete does not
                        // leave the connection open.
                        if (myConnection != null)
                        {
                            if (myConnection.State == ConnectionState.Open)
                            {
                                myConnection.Close();
                            }
                            myConnection.Dispose();
                        }
                    }

                    // stop time measurement
                    if (TVT.traceDuration)
                    {

                        // Masking TickCount with Int32.MaxValue clears the sign bit, so both
                        // readings are non-negative; e.g. a raw tick count of -5 becomes
                        // 2147483643. The duration is only logged when TVT.traceDuration is set.
                        int duration = (System.Environment.TickCount & Int32.MaxValue) - start;
                        TVT.AjouteDebug("clearJobs: duration of SQL: " + duration.ToString() + "ms");

                    }
                    break;
            }

        } // clearInfosID
        #endregion

        #region Server Tables management
        // how to find a server
        public int findServeur(string key, string company, string myDatas, string url, ref string dts, ref int problem, ref string message)
        {
            // Returns the compteur of the Serveurs row whose Company equals company and whose key1
            // equals key, or 0 when none matches. On a match it copies the row's Problem into
            // problem, writes a new connection time into Last Connexion, returns that stamp
            // through dts and stores myDatas in the URL column. Progress notes are appended to
            // message throughout.
            switch (TVT.typeDB)
            {
                case 1:
                    return findServeurCE(key, company, myDatas, url, ref dts, ref problem, ref message);
                case 2:
                    return findServeurSQL(key, company, myDatas, url, ref dts, ref problem, ref message);
                default:
                    // 0 doubles as "not found", so a row whose compteur parses to 0 is treated
                    // like no match when deciding whether to stamp it.
                    int myFindServeur = 0; // default at non existant
                    // dts is cleared first, so callers see an empty stamp on every path that does
                    // not reach the update.
                    dts = "";
                    OleDbConnection myConnection = null;


                    try
                    {

                        myConnection = new OleDbConnection(myConnectionString);


                        if (myConnection != null)
                        {

                            myConnection.Open(); // open the base

                            // Every row is fetched and filtered in code rather than in a WHERE
                            // clause; Company and key1 are compared with ordinal string equality.
                            string mySql = "SELECT * FROM Serveurs;";

                            OleDbCommand myCommand;
                            OleDbDataReader myReader;

                            string sKey;
                            string sCompany;
                            int shopId;

                            // doit records that a row with both the company and the key was found.
                            // It decides whether the second scan runs and, at the end, forces the
                            // result back to 0 when no such row was seen.
                            bool doit = false; // to avoid a previous bug if you are no the same referer when the url is the same..if true you are

                            string sProblem;

                            // the back Up Server has no URL recording so we first need to serch form the URL recording


                            if (url != "")
                            {

                                // First scan, run only when url is not empty. A company match
                                // whose key1 differs appends a note, and the scan goes on to later
                                // rows.
                                myCommand = new OleDbCommand(mySql);
                                myCommand.Connection = myConnection;
                                myReader = myCommand.ExecuteReader();
                                while (myReader.Read())
                                {
                                    sCompany = myReader["Company"].ToString();

                                    string sID = myReader["compteur"].ToString();
                                    if (company == sCompany)
                                    {
                                        sKey = myReader["key1"].ToString();
                                        message += "company Trouvée! company_url=" + company + " sKey=" + sKey + " key=" + key + "\r\n";
                                        if (sKey == key)
                                        {
                                            message += "même key!!\r\n";

                                            doit = true;
                                            myFindServeur = 0;
                                            try
                                            {
                                                // If compteur cannot be parsed, the exception is
                                                // swallowed and myFindServeur stays 0, which later
                                                // skips the update.
                                                myFindServeur = myIntParse(sID);
                                            }
                                            catch
                                            { }

                                            // Both branches break, so the first fully matching row
                                            // ends the scan. When Problem is not an integer,
                                            // problem keeps the value the caller passed in.
                                            sProblem = myReader["Problem"].ToString();
                                            try
                                            {
                                                problem = int.Parse(sProblem);
                                                break;
                                            }
                                            catch
                                            {
                                                break;
                                            }

                                        }

                                        message += "not the same key!\r\n";

                                    }
                                }
                                myReader.Close();
                                myReader.Dispose();
                            }

                            // Second scan over the same query, run when url was empty or the first
                            // scan found no matching row. Its matching rules are the same; a key
                            // mismatch here also logs both keys.
                            if (!doit)
                            {

                                myCommand = new OleDbCommand(mySql);
                                myCommand.Connection = myConnection;
                                myReader = myCommand.ExecuteReader();
                                while (myReader.Read())
                                {
                                    sCompany = myReader["Company"].ToString();
                                    string sID = myReader["compteur"].ToString();
                                    if (company == sCompany)
                                    {
                                        sKey = myReader["key1"].ToString();
                                        if (sKey == key)
                                        {
                                            message += "même key!!\r\n";

                                            doit = true;
                                            myFindServeur = 0;
                                            try
                                            {
                                                myFindServeur = myIntParse(sID);
                                            }
                                            catch
                                            { }

                                            sProblem = myReader["Problem"].ToString();
                                            try
                                            {
                                                problem = int.Parse(sProblem);
                                                break;
                                            }
                                            catch
                                            {
                                                break;
                                            }

                                        }

                                        message += "not the same key!\r\n";
                                        message += "sKey=" + sKey + " key=" + key + "\r\n";
                                    }
                                }

                                myReader.Close();
                                myReader.Dispose();
                            }

                            if (myFindServeur != 0)
                            {

                                // Set new connexion time
                                System.DateTime now = DateTime.Now;
                                // The date part is always day/month/four-digit year through the
                                // fr-FR culture. The time part comes from ToShortTimeString, which
                                // follows the current thread culture; the two are joined by a
                                // space.
                                System.Globalization.CultureInfo frCI = new System.Globalization.CultureInfo("fr-FR");
                                dts = now.ToString("dd/MM/yyyy", frCI) + " " + now.ToShortTimeString();
                                // The stamp is concatenated into the SQL as a quoted literal,
                                // while the URL column is filled through the single ? placeholder.
                                // That placeholder takes myDatas; the url argument only decides
                                // whether the first scan runs.
                                mySql = "UPDATE Serveurs SET Serveurs.[Last Connexion]='" + dts + "',Serveurs.[URL]=?";
                                mySql += " WHERE ((Serveurs.compteur)=" + myFindServeur + ");";

                                myCommand = new OleDbCommand(mySql);
                                myCommand.Connection = myConnection;

                                // A null or empty myDatas stores an empty string with size 255.
                                // Otherwise the parameter size is (length + 1) * 2, e.g. a
                                // 20-character value gets size 42.
                                if (myDatas == null || myDatas == "")
                                {
                                    myCommand.Parameters.Add("@URL", OleDbType.Char, 255).Value = "";
                                }
                                else
                                {
                                    int myLength = myDatas.Length;
                                    myLength++;
                                    myCommand.Parameters.Add("@URL", OleDbType.Char, myLength * 2).Value = myDatas;
                                }
                                myCommand.ExecuteNonQuery(); // to record it
                                myCommand.Dispose();
                            }
                            else
                            {
                                message += "ID=0!!!\r\n";

                            }
                            // Guarantees a 0 result whenever no row matched both company and key,
                            // even if the earlier steps changed myFindServeur.
                            if (!doit)
                            {
                                message += "doit=false!!!\r\n";
                                myFindServeur = 0;
                            }


                        }
                        else
                        {
                            message += "myConnection is null\r\n";
                        }
                    }
                    catch (Exception ex)
                    {
                        // The exception text goes to error and to message. The method then returns
                        // whatever myFindServeur held at that point, which is the matched id if
                        // only the update failed.
                        error = "findServeur " + ex.Message;
                        message += " exception: " + ex.Message;
                    }
                    finally
                    {
                        if (myConnection != null)
                        {
                            if (myConnection.State == ConnectionState.Open)
                            {
                                myConnection.Close();
                            }
                        }
                    }

                    // 0 means no row matched or an exception occurred before a match; a non-zero
                    // value is the compteur whose Last Connexion now equals dts.
                    return myFindServeur;
            }
        } // findServeur

        // how to find a server
        public bool findServeur1(int ID, string dts, ref string dtsBase, ref string name)
        {
            // Checks that the Serveurs row with compteur ID still holds the stamp dts that
            // findServeur wrote, and returns true only on an exact string match. The stored Last
            // Connexion goes out through dtsBase and Company through name, even when the stamps
            // differ.
            switch (TVT.typeDB)
            {
                case 1:
                    return findServeur1CE(ID, dts, ref dtsBase, ref name);
                case 2:
                    return findServeur1SQL(ID, dts, ref dtsBase, ref name);
                default:
                    bool myFindServeur = false; // default at non existant
                    // dtsBase is cleared, so a missing row or an error yields an empty string;
                    // name is left untouched in those cases.
                    dtsBase = "";
                    OleDbConnection myConnection = null;


                    try
                    {

                        myConnection = new OleDbConnection(myConnectionString);

                        if (myConnection != null)
                        {
                            myConnection.Open(); // open the base

                            // ID is an int, so it reaches the SQL as plain digits.
                            string mySql = "SELECT * FROM Serveurs WHERE ((Serveurs.compteur)=" + ID + ");";

                            OleDbCommand myCommand = new OleDbCommand(mySql);
                            myCommand.Connection = myConnection;

                            OleDbDataReader myReader;
                            myReader = myCommand.ExecuteReader();

                            // Only the first returned row is read. When no row has that compteur,
                            // error is set and false is returned.
                            if (myReader.Read())
                            {
                                dtsBase = myReader["Last Connexion"].ToString();
                                if (dtsBase == dts)
                                {
                                    myFindServeur = true;
                                }
                                name = myReader["Company"].ToString();
                            }
                            else
                            {
                                error = "findServeur1 error cannot find id=" + ID;
                            }
                            myReader.Close(); // we close it
                            myReader.Dispose();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors go only to the error field; the result stays false.
                        error = "findServeur1 " + ex.Message;
                    }
                    finally
                    {
                        if (myConnection != null)
                        {
                            if (myConnection.State == ConnectionState.Open)
                            {
                                myConnection.Close();
                            }
                        }
                    }


                    return myFindServeur;
            }
        } // findServeur1

        //
        // how to find a server by its name
        public int findServeur2(string serveurName, string key)
        {
            // Looks up the Serveurs row whose Company equals serveurName. If found, it stores key
            // in key1 and resets Problem to '0'; otherwise it inserts a new row with serveurName
            // and key. Returns that row's compteur either way.
            switch (TVT.typeDB)
            {
                case 1:
                    return findServeur2CE(serveurName, key);
                case 2:
                    return findServeur2SQL(serveurName, key);
                default:
                    int myFindServeur = 0; // default at non existant

                    OleDbConnection myConnection = null;

                    try
                    {

                        myConnection = new OleDbConnection(myConnectionString);

                        if (myConnection != null)
                        {

                            myConnection.Open(); // open the base


                            // All rows are read and compared in code. On an empty table the loop
                            // does not run, exist stays false, and a new row is inserted.
                            string mySql = "SELECT * FROM Serveurs;";


                            System.Data.OleDb.OleDbCommand myCommand = new System.Data.OleDb.OleDbCommand(mySql);
                            myCommand.Connection = myConnection;
                            string sCompany = "";



                            bool exist = false;


                            System.Data.OleDb.OleDbDataReader myReader;
                            myReader = myCommand.ExecuteReader();
                            string sID;
                            while (myReader.Read())
                            {
                                sCompany = myReader["Company"].ToString();
                                sID = myReader["compteur"].ToString();
                                // myFindServeur is reset and reparsed on every row, so when the
                                // loop breaks it holds the matched row's compteur. If no row
                                // matches, it holds the last row's value, which the insert branch
                                // then replaces.
                                myFindServeur = 0;
                                try
                                {
                                    myFindServeur = myIntParse(sID);
                                }
                                catch
                                { }

                                if (serveurName == sCompany)
                                {
                                    exist = true;
                                    break;
                                }

                            }
                            myReader.Close();
                            myReader.Dispose();

                            if (exist)
                            {
                                // Problem is written as the quoted text '0', and key goes through
                                // the ? placeholder.
                                mySql = "UPDATE Serveurs SET Serveurs.[key1]=?,Serveurs.[Problem]='0'";
                                mySql += " WHERE ((Serveurs.compteur)=" + myFindServeur + ");";
                                myCommand = new OleDbCommand(mySql);

                                // Same sizing rule as in findServeur: a null or empty key stores
                                // "" with size 255; otherwise the size is (length + 1) * 2, e.g. a
                                // 10-character key gets 22.
                                if (key == null || key == "")
                                {
                                    myCommand.Parameters.Add("@key1", OleDbType.Char, 255).Value = "";
                                }
                                else
                                {
                                    int myLength = key.Length;
                                    myLength++;
                                    myCommand.Parameters.Add("@key1", OleDbType.Char, myLength * 2).Value = key;
                                }


                                myCommand.Connection = myConnection;
                                myCommand.ExecuteNonQuery();
                                myCommand.Dispose();
                            }
                            else
                            {

                                // After an insert, the returned value is the compteur of the new
                                // row, read back with @@IDENTITY on the same connection.
                                mySql = "INSERT INTO Serveurs([Company],[key1]) VALUES (";
                                // OLE DB binds ? markers by position and ignores parameter names,
                                // so the Company parameter must be added before key1.
                                mySql += "?,";   // 0
                                mySql += "?);";   // 1

                                myCommand = new OleDbCommand(mySql);

                                if (serveurName == null || serveurName == "")
                                {
                                    myCommand.Parameters.Add("@Company", OleDbType.Char, 255).Value = "";
                                }
                                else
                                {
                                    int myLength = serveurName.Length;
                                    myLength++;
                                    myCommand.Parameters.Add("@Company", OleDbType.Char, myLength * 2).Value = serveurName;

                                }

                                if (key == null || key == "")
                                {
                                    myCommand.Parameters.Add("@key1", OleDbType.Char, 255).Value = "";
                                }
                                else
                                {
                                    int myLength = key.Length;
                                    myLength++;
                                    myCommand.Parameters.Add("@key1", OleDbType.Char, myLength * 2).Value = key;

                                }


                                myCommand.Connection = myConnection;
                                myCommand.ExecuteNonQuery();
                                myCommand.Dispose();

                                // Convert.ToInt32 turns the scalar into the new compteur. If this
                                // step throws, the catch returns whatever myFindServeur already
                                // held, which after an unmatched scan is the last row's compteur.
                                myCommand = new OleDbCommand("SELECT @@IDENTITY;");
                                myCommand.Connection = myConnection;
                                myFindServeur = Convert.ToInt32(myCommand.ExecuteScalar());
                                myCommand.Dispose();

                            }

                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors go only to the error field; the caller gets the value
                        // myFindServeur held when the exception was raised.
                        error = "findServeur2 " + ex.Message;
                    }
                    finally
                    {
                        if (myConnection != null)
                        {
                            if (myConnection.State == ConnectionState.Open)
                            {
                                myConnection.Close();
                            }
                        }
                    }


                    return myFindServeur;
            }
        } // findServeur2
        #endregion

        public void resetDatabase(int myCompanyID)
        {
            // Deletes all rows from the media, info, schedule, user, journal and job tables. In
            // Companies and mainOptions it deletes every row whose company id differs from
            // myCompanyID, so only that company's rows survive there. An id that matches no row
            // empties those two tables as well.
            switch (TVT.typeDB)
            {
                case 1:
                    resetDatabaseCE(myCompanyID);
                    break;
                case 2:
                    resetDatabaseSQL(myCompanyID);
                    break;
                default:
                    OleDbConnection myConnection = null;

                    // start time measurement
                    int start = System.Environment.TickCount & Int32.MaxValue;


                    try
                    {

                        myConnection = new OleDbConnection(myConnectionString);

                        if (myConnection != null)
                        {
                            myConnection.Open();

                            string mySql;
                            OleDbCommand myCommand;

                            // Each DELETE runs as its own command with no transaction. If one
                            // throws, the remaining deletes are skipped and the earlier deletions
                            // stay in place.
                            mySql = "DELETE * FROM MediaItems;";
                            myCommand = new OleDbCommand(mySql);
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            myCommand.Dispose();

                            mySql = "DELETE * FROM RensDate;";
                            myCommand = new OleDbCommand(mySql);
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            myCommand.Dispose();

                            mySql = "DELETE * FROM RensNum;";
                            myCommand = new OleDbCommand(mySql);
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            myCommand.Dispose();

                            mySql = "DELETE * FROM RensString;";
                            myCommand = new OleDbCommand(mySql);
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            myCommand.Dispose();

                            mySql = "DELETE * FROM RensMemo;";
                            myCommand = new OleDbCommand(mySql);
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            myCommand.Dispose();

                            mySql = "DELETE * FROM Schedules;";
                            myCommand = new OleDbCommand(mySql);
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            myCommand.Dispose();

                            mySql = "DELETE * FROM ScheduleLevels;";
                            myCommand = new OleDbCommand(mySql);
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            myCommand.Dispose();

                            mySql = "DELETE * FROM ScheduleGroups;";
                            myCommand = new OleDbCommand(mySql);
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            myCommand.Dispose();

                            mySql = "DELETE * FROM ScheduleElements;";
                            myCommand = new OleDbCommand(mySql);
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            myCommand.Dispose();

                            mySql = "DELETE * FROM ScheduleElementItems;";
                            myCommand = new OleDbCommand(mySql);
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            myCommand.Dispose();

                            // myCompanyID is an int concatenated as digits, and "<>" keeps only
                            // rows with exactly that id; e.g. 3 keeps the row with companyID 3.
                            mySql = "DELETE * FROM Companies WHERE ((Companies.companyID)<>" + myCompanyID + ");";
                            myCommand = new OleDbCommand(mySql);
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            myCommand.Dispose();

                            mySql = "DELETE * FROM users;";
                            myCommand = new OleDbCommand(mySql);
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            myCommand.Dispose();

                            mySql = "DELETE * FROM usersLog;";
                            myCommand = new OleDbCommand(mySql);
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            myCommand.Dispose();

                            mySql = "DELETE * FROM usersOptions;";
                            myCommand = new OleDbCommand(mySql);
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            myCommand.Dispose();

                            // Filters on company_ID, which is a different column name from
                            // companyID in Companies.
                            mySql = "DELETE * FROM mainOptions WHERE ((mainOptions.company_ID)<>" + myCompanyID + ");";
                            myCommand = new OleDbCommand(mySql);
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            myCommand.Dispose();

                            mySql = "DELETE * FROM Journal;";
                            myCommand = new OleDbCommand(mySql);
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            myCommand.Dispose();

                            mySql = "DELETE * FROM JournalModif;";
                            myCommand = new OleDbCommand(mySql);
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            myCommand.Dispose();

                            mySql = "DELETE * FROM Jobs;";
                            myCommand = new OleDbCommand(mySql);
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            myCommand.Dispose();


                        }
                    }
                    catch (Exception ex)
                    {
                        // The failure is stored in error and logged; nothing is thrown to the
                        // caller.
                        error = ex.Message;
                        TVT.AjouteDebug(error);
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

                    // stop time measurement
                    if (TVT.traceDuration)
                    {

                        // Uses the same sign-bit masking as the start reading, and only logs when
                        // TVT.traceDuration is set.
                        int duration = (System.Environment.TickCount & Int32.MaxValue) - start;
                        TVT.AjouteDebug("resetDatabase: duration of SQL: " + duration.ToString() + "ms");

                    }
                    break;
            }
        } // resetDatabase



        /// <summary>
        ///  does a Table Name exist
        /// </summary>
        public bool DoesTableExist(ref OleDbConnection myConnection, string tblName)
        {
            bool found = false;

            // The third restriction of the OLE DB Tables schema collection is the table name, so
            // the result lists only objects with that name. GetSchema needs the connection to be
            // open already, and any row count above 0 counts as existing.
            DataTable tblDatabaseSchema = myConnection.GetSchema("Tables", new string[] { null, null, tblName });

            if (tblDatabaseSchema.Rows.Count == 0)
            {
                found = false;
            }
            else
            {
                found = true;
            }


            tblDatabaseSchema.Dispose();
            return found;
        }

        /// <summary>
        /// does a field name exist in the table by trying a select statement from it
        /// </summary>
        public bool DoesFieldExist(ref OleDbConnection myConnection, string tblName, string fldName)
        {

            // Reads at most one row with TOP 1 only to learn the column list; Fill still builds
            // the columns when the table has no rows. A missing table makes Fill throw, and that
            // exception reaches the caller.
            bool found = false;

            DataTable TempTable = new DataTable();
            // just select 1 record from the table
            string SQL = "Select TOP 1 * from " + tblName;
            OleDbDataAdapter da = new OleDbDataAdapter(SQL, myConnection);

            da.Fill(TempTable);

            // IndexOf returns -1 when no column carries that name.
            int iFieldindex = TempTable.Columns.IndexOf(fldName);

            if (iFieldindex == -1)
            {
                found = false;
            }
            else
            {
                found = true;
            }



            TempTable.Dispose();
            return found;
        }

        public void createTable(ref OleDbConnection myConnection, string tableName, string indexName)
        {

            // Creates the table only when DoesTableExist reports it missing, with one
            // auto-numbered COUNTER column as primary key. E.g. tableName "Jobs" and indexName
            // "compteur" give "CREATE TABLE Jobs ([compteur] COUNTER CONSTRAINT ndxcompteur
            // PRIMARY KEY);". Exceptions are not caught here. Further columns can then be added
            // with createField.
            if (!DoesTableExist(ref myConnection, tableName))
            {
                string mySql = "CREATE TABLE " + tableName + " ([" + indexName + "] COUNTER CONSTRAINT ndx" + indexName + " PRIMARY KEY);";
                OleDbCommand myCommand = new OleDbCommand(mySql);
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
            }

        }

        /// <summary>
        /// add a field to the table
        /// </summary>
        public void createField(ref OleDbConnection myConnection, string tableName, string fieldName, string fieldType)
        {
            // The try also covers the existence check, so a missing table is logged through error
            // and TVT.AjouteDebug rather than thrown.
            try
            {
                if (!DoesFieldExist(ref myConnection, tableName, fieldName))
                {
                    // fieldType is pasted in as raw SQL type text; e.g. table "Jobs", field "note"
                    // and type "MEMO" give "ALTER TABLE Jobs ADD COLUMN [note] MEMO;".
                    string mySql = "ALTER TABLE " + tableName + " ADD COLUMN [" + fieldName + "] " + fieldType + ";";
                    OleDbCommand myCommand = new OleDbCommand(mySql);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }

            }

            catch (Exception ex)
            {
                error = ex.Message;
                TVT.AjouteDebug(error);
            }
        }

        #region Module management

        //***********
        public void updateMILElt(int compteur, int level)
        {
            // Sets masterLevel of the MediaItems row with that compteur; typeDB 1 and 2 go to the
            // CE and SQL variants.
            switch (TVT.typeDB)
            {
                case 1:
                    updateMILEltCE(compteur, level);
                    break;
                case 2:
                    updateMILEltSQL(compteur, level);
                    break;
                default:
                    OleDbConnection myConnection = null;


                    try
                    {

                        myConnection = new OleDbConnection(myConnectionString);

                        if (myConnection != null)
                        {
                            myConnection.Open();


                            // The level is written as a quoted literal; e.g. level 2 and compteur
                            // 15 give "... SET MediaItems.[masterLevel]='2' WHERE
                            // ((MediaItems.[compteur])=15);". When no row has that compteur,
                            // nothing changes and no error is reported.
                            string mySql =
                              "UPDATE MediaItems SET MediaItems.[masterLevel]='" + level +
                            "' WHERE ((MediaItems.[compteur])=" + compteur + ");";

                            OleDbCommand myCommand = new OleDbCommand(mySql);
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery(); // to record it
                            myCommand.Dispose();


                        }
                    }
                    catch (Exception ex)
                    {
                        // Failures are logged and stored in error; the method has no return value,
                        // so callers must read error to notice them.
                        if (ex.Message != null)
                        {
                            TVT.AjouteDebug("updateMILEltCE1 error:" + ex.Message);
                        }
                        error = ex.Message;
                    }
                    finally
                    {
                        if (myConnection != null)
                        {
                            if (myConnection.State == ConnectionState.Open)
                            {
                                myConnection.Close();
                            }
                        }
                    }


                    break;
            }
        }  // updateMILElt
        #endregion
        #region Scheduler management

        //***********
        public void updateSLLElt(int compteur, int level)
        {
            // Same flow as updateMILElt, but it targets the masterLevel column of ScheduleLevels.
            switch (TVT.typeDB)
            {
                case 1:
                    updateSLLEltCE(compteur, level);
                    break;
                case 2:
                    updateSLLEltSQL(compteur, level);
                    break;
                default:
                    OleDbConnection myConnection = null;


                    try
                    {

                        myConnection = new OleDbConnection(myConnectionString);

                        if (myConnection != null)
                        {
                            myConnection.Open();


                            // Both values are ints and reach the SQL as digits, with level quoted;
                            // e.g. level 1 and compteur 7 give "... SET
                            // ScheduleLevels.[masterLevel]='1' WHERE
                            // ((ScheduleLevels.[compteur])=7);".
                            string mySql =
                              "UPDATE ScheduleLevels SET ScheduleLevels.[masterLevel]='" + level +
                            "' WHERE ((ScheduleLevels.[compteur])=" + compteur + ");";

                            OleDbCommand myCommand = new OleDbCommand(mySql);
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery(); // to record it
                            myCommand.Dispose();


                        }
                    }
                    catch (Exception ex)
                    {
                        if (ex.Message != null)
                        {
                            TVT.AjouteDebug("updateMILEltCE1 error:" + ex.Message);
                        }
                        // The failure is kept in error as well as logged, and nothing is rethrown.
                        error = ex.Message;
                    }
                    finally
                    {
                        if (myConnection != null)
                        {
                            if (myConnection.State == ConnectionState.Open)
                            {
                                myConnection.Close();
                            }
                        }
                    }


                    break;
            }
        }  // updateSLLElt
        #endregion
    }
}
