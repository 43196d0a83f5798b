/*
 * Reads and writes SQL Server tables for the job queue (Jobs), the cross-machine change journal
 * (JournalModif and Journal), registered servers (Serveurs) and per-item information tables. Each
 * method opens its own SqlConnection and closes it in a finally block; plain reads use
 * myConnectionStringRead, while writes and the server lookups use myConnectionString. Exceptions
 * are caught and recorded through AjouteDebugSQL, the shared error field or findServeurSQL's
 * message, and the method then returns its default value, so null, 0, false or "" can mean either
 * no data or a failure. An edit on an item is bracketed by signaleChangementPourMediaItemSQL,
 * which returns the new journal row's identity, and finChangementPourMediaItemSQL, which closes
 * that row; other machines poll with verifieChangementPourMediaItemSQL and the chercheChangements
 * methods. findServeurSQL stamps a server's Last Connexion and returns the stamp, which
 * findServeur1SQL later compares.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Text;
using System.Web;
using System.Xml.Serialization;
using System.Data.SqlClient;
using System.Security.Cryptography;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Collects the first column of every row as an int, skipping rows where it is NULL.
        /// Returns null for a null or empty query and for a result with no usable values. On an
        /// error, the message is logged and stored in error, and whatever values were read before
        /// the failure are returned, or null if there were none.
        /// </summary>
        public List<int> DoSearchQuerySQL(string myQuery)
        {
            List<int> returnList = null;
            if ((myQuery == null) || (myQuery == "")) return null;
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // The text runs exactly as given, with no parameters, so it must be a complete
                    // statement whose first column is an int type; GetInt32 throws on any other
                    // type and ends in the catch.
                    SqlCommand myCommand = new SqlCommand(myQuery);
                    myCommand.Connection = myConnection;
                    SqlDataReader reader = myCommand.ExecuteReader();
                    while (reader.Read())
                    {
                        int nid = 0;
                        if (!reader.IsDBNull(0))
                        {
                            nid = reader.GetInt32(0);
                            // The list is created only when the first value is found, which is why
                            // an empty result comes back as null rather than as an empty list.
                            if (returnList == null) returnList = new List<int>();
                            returnList.Add(nid);
                        }
                    }
                    reader.Close();
                    reader.Dispose();
                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL(error);
            }
            finally
            {
                // Close is called only when the connection is Open, because a failed Open leaves
                // it closed; Dispose runs in either case.
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return returnList;
        }

        /// <summary>
        /// Deletes every Jobs row with this numID, which may be none or several. Errors are only
        /// logged, and the caller gets no indication of whether anything was removed.
        /// </summary>
        public void deleteJobSQL(int numID)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();
                    string myQuery = "";
                    myQuery = "DELETE FROM Jobs WHERE numID=@numID;";
                    SqlCommand myCommand = new SqlCommand(myQuery);
                    myCommand.Connection = myConnection;
                    myCommand.Parameters.Add("@numID", System.Data.SqlDbType.Int).Value = numID;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                AjouteDebugSQL("deleteJobSQL error:" + ex.Message);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Queues a job for numID unless a pending job (typeJob 1, doneJob 0) already exists for
        /// it. The check ignores the requested typeJob: a pending type-1 job blocks any new job for
        /// the item, while pending jobs of other types block nothing. The check and the insert are
        /// separate commands on one connection, and failures are only logged.
        /// </summary>
        public void createNewJobSQL(int numID, string filename, int mustVLC, string serverFileName, int dirPictures, int typeJob = 0)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();
                    string myQuery = "";
                    SqlCommand myCommand;
                    bool doit = true;
                    myQuery = "SELECT jobs.[numID] FROM jobs WHERE ( ((jobs.[typeJob])=1) AND ((jobs.[doneJob])=0) AND ((jobs.[numID])=@numID) );";
                    AjouteDebugSQL("createNewJob myQuery: " + myQuery);
                    myCommand = new SqlCommand(myQuery);
                    myCommand.Connection = myConnection;
                    myCommand.Parameters.Add("@numID", System.Data.SqlDbType.Int).Value = numID;
                    SqlDataReader reader = myCommand.ExecuteReader();
                    // Any returned row is enough to skip the insert; the value it holds is not
                    // read.
                    if (reader.Read())
                    {
                        AjouteDebugSQL("createNewJob: Job is allready there for this ID!");
                        doit = false;
                    }
                    reader.Close();
                    reader.Dispose();
                    myCommand.Dispose();

                    AjouteDebugSQL("createNewJob doit: " + doit.ToString());

                    if (doit)
                    {
                        myQuery = "INSERT INTO jobs([typeJob],[doneJob],[numID],[v2],[v3],[creationDate],[s1],[s2]) VALUES (@typeJob,@doneJob,@numID,@v2,@v3,@maDate,@s1,@s2);";
                        AjouteDebugSQL(myQuery);
                        myCommand = new SqlCommand(myQuery);
                        // A typeJob of 0, the default, is stored as 1, the same type the duplicate
                        // check looks for. For example, createNewJobSQL(5, f, 1, s, 0) inserts
                        // typeJob 1, doneJob 0 and numID 5.
                        myCommand.Parameters.Add("@typeJob", System.Data.SqlDbType.Int).Value = (typeJob==0?1:typeJob);
                        myCommand.Parameters.Add("@doneJob", System.Data.SqlDbType.Int).Value = 0;
                        myCommand.Parameters.Add("@numID", System.Data.SqlDbType.Int).Value = numID;
                        myCommand.Parameters.Add("@v2", System.Data.SqlDbType.Bit).Value = mustVLC;
                        myCommand.Parameters.Add("@v3", System.Data.SqlDbType.Int).Value = dirPictures;
                        // creationDate is local time from DateTime.Now, like every timestamp this
                        // file writes, so the date filters in the polling queries assume that
                        // callers also pass local times.
                        myCommand.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = DateTime.Now;
                        // Null file names are stored as empty strings; a size of -1 sends the
                        // value as nvarchar(max).
                        myCommand.Parameters.Add("@s1", System.Data.SqlDbType.NVarChar, -1).Value = (filename ?? "");
                        myCommand.Parameters.Add("@s2", System.Data.SqlDbType.NVarChar, -1).Value = (serverFileName ?? "");
                        myCommand.Connection = myConnection;
                        myCommand.ExecuteNonQuery();
                        myCommand.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                AjouteDebugSQL("createNewJob error:" + ex.Message);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Loads every jobs row into an encodeJob by column ordinal: 0 to _compteur, 1 _typeJob, 2
        /// _doneJob, 3 _errorJob, 4 _numID, 5 and 6 the creation and effective dates, 7 to 14 s1 to
        /// s8, 15 to 22 v1 to v8, and 23 _user. A NULL column leaves the field at whatever
        /// encodeJob's constructor gives it. Returns null for an empty table. On an error, it
        /// returns the rows completed before the failure, or null.
        /// </summary>
        public List<encodeJob> chercheEncodeJobsSQL()
        {
            List<encodeJob> returnList = null;
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);

                if (myConnection != null)
                {
                    myConnection.Open();
                    string myQuery = "";
                    // Because the query uses SELECT *, the ordinal reads below depend on the
                    // physical column order; adding or reordering columns in jobs shifts every
                    // mapping.
                    myQuery = "SELECT * FROM jobs;";
                    SqlCommand myCommand = new SqlCommand(myQuery);
                    myCommand.Connection = myConnection;
                    SqlDataReader reader = myCommand.ExecuteReader();
                    while (reader.Read())
                    {
                        if (returnList == null) returnList = new List<encodeJob>();
                        encodeJob nj = new encodeJob();
                        if (!reader.IsDBNull(0)) nj._compteur = reader.GetInt32(0);
                        if (!reader.IsDBNull(1)) nj._typeJob = reader.GetInt32(1);
                        if (!reader.IsDBNull(2)) nj._doneJob = reader.GetInt32(2);
                        // The getters are typed, so a column whose SQL type does not match its
                        // slot throws InvalidCastException, and the whole call drops into the
                        // catch.
                        if (!reader.IsDBNull(3)) nj._errorJob = reader.GetString(3);
                        if (!reader.IsDBNull(4)) nj._numID = reader.GetInt32(4);
                        if (!reader.IsDBNull(5)) nj.creationDate = reader.GetDateTime(5);
                        if (!reader.IsDBNull(6)) nj.effectiveDate = reader.GetDateTime(6);
                        if (!reader.IsDBNull(7)) nj.s1 = reader.GetString(7);
                        if (!reader.IsDBNull(8)) nj.s2 = reader.GetString(8);
                        if (!reader.IsDBNull(9)) nj.s3 = reader.GetString(9);
                        if (!reader.IsDBNull(10)) nj.s4 = reader.GetString(10);
                        if (!reader.IsDBNull(11)) nj.s5 = reader.GetString(11);
                        if (!reader.IsDBNull(12)) nj.s6 = reader.GetString(12);
                        if (!reader.IsDBNull(13)) nj.s7 = reader.GetString(13);
                        if (!reader.IsDBNull(14)) nj.s8 = reader.GetString(14);
                        if (!reader.IsDBNull(15)) nj.v1 = reader.GetInt32(15);
                        if (!reader.IsDBNull(16)) nj.v2 = reader.GetInt32(16);
                        if (!reader.IsDBNull(17)) nj.v3 = reader.GetInt32(17);
                        if (!reader.IsDBNull(18)) nj.v4 = reader.GetInt32(18);
                        if (!reader.IsDBNull(19)) nj.v5 = reader.GetInt32(19);
                        if (!reader.IsDBNull(20)) nj.v6 = reader.GetInt32(20);
                        if (!reader.IsDBNull(21)) nj.v7 = reader.GetInt32(21);
                        if (!reader.IsDBNull(22)) nj.v8 = reader.GetInt32(22);
                        if (!reader.IsDBNull(23)) nj._user = reader.GetString(23);
                        returnList.Add(nj);
                    }
                    reader.Close();
                    reader.Dispose();
                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                AjouteDebugSQL("chercheEncodeJobs error: " + ex.Message);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return returnList;
        }

        /// <summary>
        /// Opens a change-journal entry by inserting a JournalModif row. The row marks item numID
        /// of this type as locked by IDMachine and user, with lockDate set to now and done false.
        /// Returns that row's identity, which finChangementPourMediaItemSQL takes as
        /// compteurJournalModif to close the same row. On failure it returns 0, which
        /// finChangementPourMediaItemSQL treats as "no open row", inserting a complete row instead.
        /// </summary>
        public int signaleChangementPourMediaItemSQL(int IDMachine, int numID, int type, string user)
        {
            int nout = 0;
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string myQuery = "";
                    myQuery = "INSERT INTO JournalModif([IDMachine],[type],[numID],[lockDate],[done],[user]) VALUES (@IDMachine,@type,@numID,@maDate,@done,@user);";
                    SqlCommand myCommand = new SqlCommand(myQuery);
                    myCommand.Parameters.Add("@IDMachine", System.Data.SqlDbType.Int).Value = IDMachine;
                    myCommand.Parameters.Add("@type", System.Data.SqlDbType.Int).Value = type;
                    myCommand.Parameters.Add("@numID", System.Data.SqlDbType.Int).Value = numID;
                    myCommand.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = DateTime.Now;
                    myCommand.Parameters.Add("@done", System.Data.SqlDbType.Bit).Value = false;
                    myCommand.Parameters.Add("@user", System.Data.SqlDbType.NVarChar, -1).Value = (user ?? "");
                    myCommand.Connection = myConnection;                   
                    myCommand.ExecuteNonQuery();

                    // @@Identity gives the last identity value generated in this connection's
                    // session in any scope, so it must run on the same open connection straight
                    // after the insert. The reused command keeps its parameters attached, but this
                    // text ignores them.
                    myQuery = "Select @@Identity";
                   
                    myCommand.CommandText = myQuery;
                    // If ExecuteScalar returns DBNull, Convert.ToInt32 throws, and the method
                    // returns 0 from the catch.
                    nout = Convert.ToInt32(myCommand.ExecuteScalar());
                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                AjouteDebugSQL(fromWho + " signaleChangementPourMediaItem error: " + ex.Message);
                if (user != null) AjouteDebugSQL("IDMachine=" + IDMachine + " numID=" + numID + " type=" + type + " user=" + user);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return nout;
        }
        /// <summary>
        /// Removes every JournalModif row for this numID and type, whatever the machine or done
        /// state. This includes entries that other machines would otherwise see through
        /// verifieChangementPourMediaItemSQL or the chercheChangements methods.
        /// </summary>
        public void cleanJournalModifSQL(int numID, int type)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string myQuery = "";
                    myQuery = "DELETE FROM JournalModif WHERE (((JournalModif.numID)=@numID) AND ((JournalModif.type)=@type));";
                    SqlCommand myCommand = new SqlCommand(myQuery);
                    myCommand.Connection = myConnection;
                    myCommand.Parameters.Add("@numID", System.Data.SqlDbType.Int).Value = numID;
                    myCommand.Parameters.Add("@type", System.Data.SqlDbType.Int).Value = type;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                AjouteDebugSQL("cleanJournalModif error: " + ex.Message);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }
        /// <summary>
        /// Closes a change-journal entry. With compteurJournalModif 0 there is no row to update, so
        /// it inserts an already finished row whose lockDate and unlockDate are both now, with no
        /// user written. Otherwise it sets unlockDate and done on the row with that compteur. An id
        /// that matches no row updates nothing and raises no error. myQuery is declared outside the
        /// try so the catch can log the failing statement.
        /// </summary>
        public void finChangementPourMediaItemSQL(int compteurJournalModif, int done, int IDMachine, int numID, int type, string user)
        {
            SqlConnection myConnection = null;
            string myQuery = "";
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    SqlCommand myCommand;
                    if (compteurJournalModif == 0)
                    {
                        myQuery = "INSERT INTO JournalModif([IDMachine],[type],[numID],[lockDate],[unlockDate],[done]) VALUES (@IDMachine,@type,@numID,@maDate,@maDate1,@done);";
                        myCommand = new SqlCommand(myQuery);
                        myCommand.Parameters.Add("@IDMachine", System.Data.SqlDbType.Int).Value = IDMachine;
                        myCommand.Parameters.Add("@type", System.Data.SqlDbType.Int).Value = type;
                        myCommand.Parameters.Add("@numID", System.Data.SqlDbType.Int).Value = numID;
                        myCommand.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = DateTime.Now;
                        // The two DateTime.Now reads can differ by a few ticks, so unlockDate may
                        // come out slightly later than lockDate.
                        myCommand.Parameters.Add("@maDate1", System.Data.SqlDbType.DateTime).Value = DateTime.Now;
                        myCommand.Parameters.Add("@done", System.Data.SqlDbType.Bit).Value = done;
                    }
                    else
                    {
                        // IDMachine, numID, type and user are unused on this branch; the row keeps
                        // the values signaleChangementPourMediaItemSQL stored.
                        myQuery = "UPDATE JournalModif SET JournalModif.[unlockDate]=@maDate1,JournalModif.[done]=@done WHERE ((JournalModif.compteur)=@compteur);";
                        myCommand = new SqlCommand(myQuery);
                        myCommand.Parameters.Add("@maDate1", System.Data.SqlDbType.DateTime).Value = DateTime.Now;
                        myCommand.Parameters.Add("@done", System.Data.SqlDbType.Bit).Value = done;
                        myCommand.Parameters.Add("@compteur", System.Data.SqlDbType.Int).Value = compteurJournalModif;
                    }
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                AjouteDebugSQL("finChangementPourMediaItem myQuery: " + myQuery);
                AjouteDebugSQL("finChangementPourMediaItem error: " + ex.Message);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }       
        /// <summary>
        /// Checks whether another machine holds, or has just finished, a change on this item. It
        /// matches JournalModif rows for numID and type from any other IDMachine that are still
        /// open (done 0) or closed (done 1) with unlockDate after dt. Only the first row counts,
        /// with no ORDER BY. Returns "" for no match or an error, the user for an open row, and
        /// "changed" for a closed one. For example, another machine's done row unlocked at 10:05,
        /// checked against a dt of 10:00, yields "changed".
        /// </summary>
        public string verifieChangementPourMediaItemSQL(int IDMachine, int numID, int type, DateTime dt)
        {
            string nout = "";
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);

                if (myConnection != null)
                {
                    myConnection.Open();
                    string myQuery = "";
                    myQuery = "SELECT JournalModif.[user],JournalModif.[done] FROM JournalModif WHERE (((JournalModif.[IDMachine])<>@IDMachine) AND ((JournalModif.[type])=@type) AND ((JournalModif.[numID])=@numID) AND ((((JournalModif.[done])=0)) OR (((JournalModif.[unlockDate])>@maDate) AND ((JournalModif.[done])=1) )));";
                    SqlCommand myCommand = new SqlCommand(myQuery);
                    myCommand.Connection = myConnection;
                    myCommand.Parameters.Add("@IDMachine", System.Data.SqlDbType.Int).Value = IDMachine;
                    myCommand.Parameters.Add("@type", System.Data.SqlDbType.Int).Value = type;
                    myCommand.Parameters.Add("@numID", System.Data.SqlDbType.Int).Value = numID;
                    myCommand.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = dt;
                    SqlDataReader reader = myCommand.ExecuteReader();
                    if (reader.Read())
                    {
                        // Columns are read by name, so column order does not matter here; a NULL
                        // user reads as "", which looks the same as no match.
                        nout = reader["user"].ToString();
                        string done = reader["done"].ToString();
                        // myIntParse turns the done value's text into an int; only a result of 1
                        // replaces the user name with "changed".
                        int idone = myIntParse(done);
                        if (idone == 1) nout = "changed";
                    }
                    reader.Close();
                    reader.Dispose();
                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                AjouteDebugSQL(fromWho + " verifieChangementPourMediaItemCE error: " + ex.Message);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return nout;
        }

        /// <summary>
        /// Reports whether any other machine finished a change after dt, using the same filter as
        /// chercheChangementsSQL and stopping at the first row. Rows still open have a NULL
        /// unlockDate, which never satisfies the &gt; comparison, so in-progress edits do not
        /// count. Returns false on an error, the same as when there are no changes.
        /// </summary>
        public bool chercheChangementsBoolSQL(int IDMachine, DateTime dt)
        {
            bool nout = false;
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);

                if (myConnection != null)
                {
                    myConnection.Open();
                    string myQuery = "";
                    // Type 1 entries are excluded from both polling queries, whereas
                    // verifieChangementPourMediaItemSQL checks whatever type it is given.
                    myQuery = "SELECT DISTINCT JournalModif.[type],JournalModif.[numID] FROM JournalModif WHERE (((JournalModif.[IDMachine])<>@IDMachine) AND ((JournalModif.[type])<>1) AND (JournalModif.[unlockDate])>@maDate);";
                    SqlCommand myCommand = new SqlCommand(myQuery);
                    myCommand.Connection = myConnection;
                    myCommand.Parameters.Add("@IDMachine", System.Data.SqlDbType.Int).Value = IDMachine;
                    myCommand.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = dt;
                    SqlDataReader reader = myCommand.ExecuteReader();
                    if (reader.Read())
                    {
                        nout = true;
                    }
                    reader.Close();
                    reader.Dispose();
                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                AjouteDebugSQL(fromWho + " chercheChangementsBoolSQL error: " + ex.Message);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return nout;
        }
        /// <summary>
        /// Lists the distinct (type, numID, IDMachine) combinations changed by other machines after
        /// dt. An item edited several times by one machine appears once, but it appears once per
        /// machine if several machines edited it. Returns null when nothing matches. On an error,
        /// it returns the entries read before the failure, or null.
        /// </summary>
        public List<changementsBase> chercheChangementsSQL(int IDMachine, DateTime dt)
        {
            List<changementsBase> nout = null;
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);

                if (myConnection != null)
                {
                    myConnection.Open();
                    string myQuery = "";
                    myQuery = "SELECT DISTINCT JournalModif.[type],JournalModif.[numID],JournalModif.[IDMachine] FROM JournalModif WHERE (((JournalModif.[IDMachine])<>@IDMachine) AND ((JournalModif.[type])<>1) AND (JournalModif.[unlockDate])>@maDate);";
                    SqlCommand myCommand = new SqlCommand(myQuery);
                    myCommand.Connection = myConnection;
                    myCommand.Parameters.Add("@IDMachine", System.Data.SqlDbType.Int).Value = IDMachine;
                    myCommand.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = dt;
                    SqlDataReader reader = myCommand.ExecuteReader();
                    while (reader.Read())
                    {
                        if (nout == null) nout = new List<changementsBase>();
                        changementsBase nouveau = new changementsBase();
                        // Values are read by name and converted through text, so a NULL becomes ""
                        // before myIntParse sees it.
                        string sout = reader["type"].ToString();
                        string sout1 = reader["numID"].ToString();
                        string sout2 = reader["IDMachine"].ToString();
                        nouveau.type = myIntParse(sout);
                        nouveau.id = myIntParse(sout1);
                        nouveau.IDMachine = myIntParse(sout2);
                        nout.Add(nouveau);
                    }
                    reader.Close();
                }
            }
            catch (Exception ex)
            {
                AjouteDebugSQL(fromWho + " chercheChangementsCE error: " + ex.Message);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return nout;
        }

        /// <summary>
        /// Finds a registered server by company and key, records the connection, and returns its
        /// compteur; it returns 0 when no matching name has an equal key. A match sets problem from
        /// the Problem column when that text parses, and stops the scan. Key mismatches only append
        /// lines to message, which is appended to and never cleared. For a found id, it writes the
        /// stamp into Last Connexion and myDatas into URL.
        /// </summary>
        public int findServeurSQL(string key,string company, string myDatas, string url, ref string dts, ref int problem, ref string message)
        {
            int nout = 0;
            // dts stays empty unless a server matches; then it holds the stamp stored in Last Connexion.
            dts = "";
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();
                    string myQuery="";
                    string cpName = "";
                    string sKey;
                    string sProblem;
                    bool doit = false;
                    myQuery = "SELECT * FROM Serveurs;";
                    SqlCommand myCommand;
                    SqlDataReader reader;
                    // First pass: a row matches when its Company plus "_" plus url equals company.
                    // For example, Company "C1" with url "u" needs company "C1_u". A null url also
                    // takes this branch, because it is not equal to "".
                    if (url != "")
                    {
                        myCommand = new SqlCommand(myQuery);
                        myCommand.Connection = myConnection;
                        myCommand.Parameters.Add("@company", System.Data.SqlDbType.NVarChar, 255).Value = (company ?? "");
                        reader = myCommand.ExecuteReader();
                        while (reader.Read())
                        {
                            cpName = reader["Company"].ToString();
                            cpName = cpName + "_" + url;
                            string sout = reader["compteur"].ToString();                          
                            // The name and key comparisons use C# string equality, which is
                            // ordinal and case-sensitive, not the database collation.
                            if (company == cpName)
                            {
                                sKey = reader["key1"].ToString();
                                message = message + "company Trouvée! company_url=" + company + "\r\n";
                                if (sKey == key)
                                {
                                    message = message + "même key!!\r\n";
                                    doit = true;
                                    nout = 0;
                                    try
                                    {
                                        // If myIntParse throws, nout stays 0 while doit is already
                                        // true, so no update happens and 0 is returned even though
                                        // the key matched.
                                        nout = myIntParse(sout);
                                    }
                                    catch { };
                                    sProblem = reader["Problem"].ToString();
                                    try
                                    {
                                        // Int32.Parse throws on empty or non-numeric Problem text;
                                        // either way the scan ends, and on failure problem keeps
                                        // the value the caller passed in.
                                        problem = Int32.Parse(sProblem);
                                        break;
                                    }
                                    catch
                                    {
                                        break;
                                    }
                                }                              
                                else
                                {
                                    message = message + "not the same key!\r\n";
                                }
                            }
                        }
                        reader.Close();
                        reader.Dispose();
                        myCommand.Dispose();
                    }
                    // The second pass runs when url is "" or when the first pass found no matching
                    // key; it repeats the same unfiltered query.
                    if (!doit)
                    {
                        myCommand = new SqlCommand(myQuery);
                        myCommand.Connection = myConnection;                       
                        reader = myCommand.ExecuteReader();
                        while (reader.Read())
                        {
                            cpName = reader["Company"].ToString();
                            string sout = reader["compteur"].ToString();                           
                            // This pass compares the plain Company value, so a company string that
                            // carries a "_url" suffix cannot match here.
                            if (company == cpName)
                            {
                                sKey = reader["key1"].ToString();
                                if (sKey == key)
                                {
                                    message = message + "même key!!\r\n";
                                    doit = true;
                                    nout = 0;
                                    try
                                    {
                                        nout = myIntParse(sout);
                                    }
                                    catch { };
                                    sProblem = reader["Problem"].ToString();
                                    try
                                    {
                                        problem = Int32.Parse(sProblem);
                                        break;
                                    }
                                    catch
                                    {
                                        break;
                                    }
                                }
                                else
                                {
                                    message = message + "not the same key!\r\n";
                                }
                            }
                        }
                        reader.Close();
                        reader.Dispose();
                        myCommand.Dispose();
                    }
                    // nout becomes non-zero only inside a key match, so the stamp is written only
                    // for an authenticated server.
                    if (nout != 0)
                    {
                        message = message + "ID=" + nout + "\r\n";
                        myQuery = "UPDATE Serveurs SET Serveurs.[Last Connexion]=@maDate,Serveurs.[URL]=@URL WHERE ((Serveurs.compteur)=@compteur);";
                        myCommand = new SqlCommand(myQuery);
                        myCommand.Connection = myConnection;
                        // built as findServeurCE does: findServeur1 compares this exact string
                        DateTime now = DateTime.Now;
                        // The time part comes from ToShortTimeString, which follows the current
                        // thread culture, so the exact stamp text depends on the machine's
                        // regional settings.
                        dts = now.ToString("dd/MM/yyyy", new System.Globalization.CultureInfo("fr-FR")) + " " + now.ToShortTimeString();
                        // Last Connexion is written as text rather than as a datetime, which is
                        // why findServeur1SQL can compare it as a plain string.
                        myCommand.Parameters.Add("@maDate", System.Data.SqlDbType.NVarChar, 255).Value = dts;
                        myCommand.Parameters.Add("@compteur", System.Data.SqlDbType.Int).Value = nout;
                        // The URL column receives myDatas, not the url argument; url is used only
                        // for matching.
                        myCommand.Parameters.Add("@URL", System.Data.SqlDbType.NVarChar, -1).Value = (myDatas ?? "");
                        myCommand.ExecuteNonQuery();
                        myCommand.Dispose();
                    }
                    else
                    {
                        message = message + "ID=0!!!\r\n";
                    }
                    if (!doit)
                    {
                        message = message + "doit=false!!!\r\n";
                        nout = 0;
                    }
                }
                else
                {
                    message = message + "myConnection is null \r\n";
                }
            }
            catch (Exception ex)
            {
                    // Errors reach only error and message, not AjouteDebugSQL, and nout keeps its
                    // value. For example, a failed update after a match still returns the found
                    // id, with dts already set.
                    error = "findAndroid " + ex.Message;
                    message = message + " exception: " + ex.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                }
            }
            return nout;
        }
        /// <summary>
        /// Checks that the Serveurs row with compteur ID still carries the Last Connexion stamp the
        /// caller got from findServeurSQL, and returns true only when the stored text equals dts
        /// exactly. For any found row, match or not, dtsBase receives the stored stamp and name the
        /// Company. For a missing id, dtsBase stays "", name is unchanged and error is set. A later
        /// findServeurSQL for the same server replaces the stamp, so an older dts then compares
        /// false.
        /// </summary>
        public bool findServeur1SQL(int ID, string dts,ref string dtsBase,ref string name)
        {
            bool nout=false;           
            dtsBase = "";
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string myQuery="";
                    myQuery = "SELECT * FROM Serveurs WHERE ((Serveurs.compteur)=@ID);";
                    SqlCommand myCommand = new SqlCommand(myQuery);
                    myCommand.Connection = myConnection;
                    myCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = ID;
                    SqlDataReader reader = myCommand.ExecuteReader();
                    if (reader.Read())
                    {
                        // A NULL stamp reads as "" through ToString.
                        dtsBase = reader["Last Connexion"].ToString();
                        if (dtsBase == dts)
                        {
                            nout = true;
                        }
                        name = reader["Company"].ToString();
                    }
                    else
                    {
                        error = "findServeur1CE error cannot find id=" + ID;
                    }
                    reader.Close();
                    reader.Dispose();
                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                    error = "findServeur1CE " + ex.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                }
            }
            return nout;
        }
        /// <summary>
        /// Registers a server by name. If a Serveurs row has Company equal to serveurName, it
        /// stores the new key and resets Problem; otherwise it inserts a row with that name and
        /// key. Returns the row's compteur in both cases, or 0 on an error. For example, with rows
        /// (3, "A") and (7, "B") and serveurName "B", it updates compteur 7 and returns 7.
        /// </summary>
        public int findServeur2SQL(string serveurName, string key)
        {
            int nout = 0;
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();
                    string myQuery="";
                    myQuery = "SELECT * FROM Serveurs;";
                    SqlCommand myCommand = new SqlCommand(myQuery);
                    myCommand.Connection = myConnection;
                    string name = "";
                    bool doit = false;
                    SqlDataReader reader = myCommand.ExecuteReader();
                    while (reader.Read())
                    {                       
                        name = reader["Company"].ToString();
                        string sout = reader["compteur"].ToString(); 
                        // nout is reset and parsed on every row so that the break leaves it
                        // holding the matched row's compteur. With no match it holds the last
                        // row's value, but doit stays false and the insert branch overwrites it.
                        nout = 0;
                        try
                        {
                            nout = myIntParse(sout);
                        }
                        catch { };
                        if (serveurName == name)
                        {
                            doit = true;
                            break;
                        }                        
                    }
                    reader.Close();
                    reader.Dispose();
                    myCommand.Dispose();
                    if (doit)
                    {
                        // Problem is stored as the text '0', which findServeurSQL later parses
                        // back to a problem value of 0.
                        myQuery = "UPDATE Serveurs SET Serveurs.[key1]=@key1,Serveurs.[Problem]='0' WHERE ((Serveurs.compteur)=@compteur);";
                        myCommand = new SqlCommand(myQuery);
                        myCommand.Parameters.Add("@compteur", System.Data.SqlDbType.Int).Value = nout;
                        myCommand.Parameters.Add("@key1", System.Data.SqlDbType.NVarChar, -1).Value = (key ?? "");                       
                        myCommand.Connection = myConnection;
                        myCommand.ExecuteNonQuery();
                        myCommand.Dispose();
                    }
                    else
                    {
                        myQuery = "INSERT INTO Serveurs([Company],[key1]) VALUES (";
                        myQuery += "@Company,";
                        myQuery += "@key1);";
                        myCommand = new SqlCommand(myQuery);
                        myCommand.Parameters.Add("@Company", System.Data.SqlDbType.NVarChar, -1).Value = (serveurName ?? "");
                        myCommand.Parameters.Add("@key1", System.Data.SqlDbType.NVarChar, -1).Value = (key ?? "");
                        myCommand.Connection = myConnection;

                        myCommand.ExecuteNonQuery();                       
                        // The same command and connection run @@Identity straight after the
                        // insert, so it returns the new row's identity.
                        myCommand.CommandText = "Select @@Identity";
                        nout = Convert.ToInt32(myCommand.ExecuteScalar());
                        myCommand.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                error = "findServeur2CE " + ex.Message;
                // 0 signals failure even when a matching row was found before the update or insert
                // failed.
                nout = 0;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                }
            }
            return nout;
        }

        /// <summary>
        /// Empties Journal and then JournalModif as two separate statements with no transaction, so
        /// a failure on the second leaves Journal already emptied. Open change entries are lost,
        /// and later finChangementPourMediaItemSQL calls with their ids update nothing.
        /// </summary>
        public void resetJournalModifSQL()
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string myQuery = "";
                    myQuery = "DELETE FROM Journal;";
                    SqlCommand myCommand = new SqlCommand(myQuery);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                    myQuery = "DELETE FROM JournalModif;";
                    myCommand = new SqlCommand(myQuery);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                AjouteDebugSQL("resetJournalModif error: " + ex.Message);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Deletes every Jobs row, pending and done alike; afterwards createNewJobSQL finds no
        /// existing job and will queue again for any item.
        /// </summary>
        public void clearJobsSQL()
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string myQuery = "";                    
                    myQuery = "DELETE FROM Jobs;";
                    SqlCommand myCommand = new SqlCommand(myQuery);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();                  
                }
            }
            catch (Exception ex)
            {
                AjouteDebugSQL("clearJobs error: " + ex.Message);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Removes everything stored for one id from RensDate, RensNum, RensString and RensMemo
        /// (matched on numId) and from databaseValidation (matched on databaseId), with one DELETE
        /// per table on a single connection. There is no transaction: if one delete fails, the
        /// tables before it are already cleared and the remaining ones are skipped.
        /// </summary>
        public void clearInfosIDSQL(int id)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string myQuery = "";
                    myQuery = "DELETE FROM RensDate WHERE (((RensDate.numId)=@id));";
                    SqlCommand myCommand = new SqlCommand(myQuery);
                    myCommand.Connection = myConnection;
                    myCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();


                    myQuery = "DELETE FROM RensNum WHERE (((RensNum.numId)=@id));";
                    myCommand = new SqlCommand(myQuery);
                    myCommand.Connection = myConnection;
                    myCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                    myQuery = "DELETE FROM RensString WHERE (((RensString.numId)=@id));";
                    myCommand = new SqlCommand(myQuery);
                    myCommand.Connection = myConnection;
                    myCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                    myQuery = "DELETE FROM RensMemo WHERE (((RensMemo.numId)=@id));";
                    myCommand = new SqlCommand(myQuery);
                    myCommand.Connection = myConnection;
                    myCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                    myQuery = "DELETE FROM databaseValidation WHERE ((databaseValidation.databaseId)=@id);";
                    myCommand = new SqlCommand(myQuery);
                    myCommand.Connection = myConnection;
                    myCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                AjouteDebugSQL("clearJobs error: " + ex.Message);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }
    }
}
