/*
 * Runs searches, job records and a change journal against a SQL Server Compact database, through
 * methods that each open their own SqlCeConnection, run one or a few commands and close it in a
 * finally block. SELECT-only methods connect with myConnectionStringRead, and methods that insert,
 * update or delete connect with myConnectionString. Search methods run SQL text supplied by the
 * caller and combine the integer ids from column 0 into one list. Journal methods write
 * JournalModif rows. signaleChangementPourMediaItemCE returns the identity of the row it inserts,
 * finChangementPourMediaItemCE closes a row selected by its compteur, and the verifie/cherche
 * methods look for rows left by other machines. Every method catches exceptions, logs them through
 * TVT.AjouteDebug and returns a default (null, 0, false or ""), except chercheChangementsBoolCE,
 * which also optionally logs elapsed milliseconds when TVT.traceDuration is set.
 */
using System;
using System.Collections.Generic;

using System.Data;
using System.Data.SqlClient;

using System.Linq;
using System.Text;
using System.Data.SqlServerCe;

using System.Data.Common;

namespace QuaviZo.sources {
    public partial class TVToolsLocalDatabase {

    /// <summary>
    /// Runs each entry's SQL in list order, reading an int id from column 0, and merges the id sets
    /// by the entry's andOr: 0 intersects, any other value unions. Entries with nonzero sort also
    /// keep column 1 per id, in slot i of a columns array indexed by entry position. Entries with
    /// no SQL are filled in afterwards by DoSearchCompleterCE. Returns null when no id survives or
    /// when an exception is thrown before the result list exists.
    /// </summary>
    public List<RechercheElementRes> DoSearchCE(List<RechercheElementInfoT> myQueryL) {
        string myQuery = "";
        // Null means no entry has contributed ids yet, which the AND and OR branches treat as
        // "start from this query's ids" rather than as an empty set.
        List<int> myListC = null;
        // Holds captured column values for every id seen by any sorting query, including ids that
        // a later AND drops; only ids still in myListC are copied out at the end.
        Dictionary<int, RechercheElementRes> myListC2 = new Dictionary<int, RechercheElementRes>();
        List<RechercheElementRes> myListF = null;
        RechercheElementRes myRes=new RechercheElementRes();
        

        SqlCeConnection myConnection = null;
        // Masking with Int32.MaxValue clears the sign bit, so the tick value stays non-negative
        // after Environment.TickCount turns negative.
        int startTime = Environment.TickCount & Int32.MaxValue;

        try {            
            
            

            myConnection = new SqlCeConnection(myConnectionStringRead);
            if (myConnection != null) {
                myConnection.Open();

                for (int i = 0; i < myQueryL.Count; i++) {
                    // Entries whose query is empty contribute no ids here; the second pass below
                    // handles them.
                    if (myQueryL[i].myQuery!="") {
                        
                        myQuery = myQueryL[i].myQuery;
                        SqlCeCommand myCommand = new SqlCeCommand(myQuery);
                        myCommand.Connection = myConnection;
                        SqlCeDataReader reader = myCommand.ExecuteReader();
                        // Ids from this entry only. Rows whose column 0 is NULL are skipped, so
                        // they never reach the AND/OR merge.
                        List<int> myListC3 = new List<int>();
                        while (reader.Read()) {
                            bool res = false;
                            int res1 = 0;
                            if (!reader.IsDBNull(0)) {
                                res1 = reader.GetInt32(0);
                                myListC3.Add(res1);
                                res = true;
                            }
                            // Column 1 is read only for rows with a non-null id and only for
                            // entries that sort.
                            if (res && myQueryL[i].sort!=0){                            
                                int type=myQueryL[i].type;
                                RechercheElementResColumn colum=new RechercheElementResColumn();
                                colum.id = res1;
                                // Type 1 reads an int, types 2 and 6 read a string, and type 3
                                // reads a DateTime. Any other type, or a NULL column 1, stores a
                                // column object that carries only its id.
                                switch (type) {
                                    case 1:
                                        if (!reader.IsDBNull(1)) {
                                            colum.valNum = reader.GetInt32(1);                                            
                                        }
                                        break;
                                    case 2:
                                    case 6:
                                        if (!reader.IsDBNull(1)) {
                                            colum.valString = reader.GetString(1);                                            
                                        }
                                        break;
                                    case 3:
                                        if (!reader.IsDBNull(1)) {
                                            colum.valDate = reader.GetDateTime(1);
                                        }
                                        break;
                                }
                                // An id already seen by an earlier entry reuses its result object,
                                // so values from several entries collect on one object. If one
                                // query returns the same id twice, the later row overwrites
                                // columns[i].
                                if (myListC2.ContainsKey(res1)) {                                    
                                    RechercheElementRes columN = myListC2[res1];
                                    columN.columns[i] = colum;
                                }
                                else {
                                    RechercheElementRes columT=new RechercheElementRes();
                                    // The array is sized to the full entry count, so any index i
                                    // fits. Slots for entries that do not sort stay null.
                                    columT.columns = new RechercheElementResColumn[myQueryL.Count];
                                    columT.id = res1;
                                    columT.columns[i] = colum;
                                    myListC2.Add(res1, columT);
                                }
                            }
                        }

                        reader.Close();
                        reader.Dispose();

                        // Example: entry 0 AND returns {1,2,3}, so myListC is {1,2,3}. Entry 1 AND
                        // returns {2,3,4}, leaving {2,3}. Entry 2 OR returns {5,2}, which appends
                        // 5 and gives {2,3,5}, in order of first appearance.
                        if (myQueryL[i].andOr == 0) {
                            // AND

                            if (myListC3.Count == 0) {
                                // An AND entry with no ids empties the whole result whatever came
                                // before. The break also skips every later entry, OR entries
                                // included.
                                myListC = null;
                                break;
                            } else {

                                // When no earlier entry produced ids, for example when the first
                                // entry was an OR with no rows, this AND simply adopts its own
                                // ids.
                                if (myListC == null) {
                                    myListC = new List<int>();
                                    myListC.AddRange(myListC3);

                                } else {
                                    // List.Contains is a linear scan, so this intersection costs
                                    // roughly the product of the two list sizes.
                                    myListC.RemoveAll(elem => !myListC3.Contains(elem));
                                }

                            }

                        } else {
                            // OR

                            if (myListC3.Count > 0) {
                                if (myListC == null) {
                                    myListC = new List<int>();
                                    myListC.AddRange(myListC3);

                                } else {
                                    // Ids already in myListC are not appended again, but an id
                                    // repeated inside myListC3 itself is appended as often as it
                                    // repeats.
                                    List<int> myListCT = myListC3.FindAll(elem => !myListC.Contains(elem));
                                    foreach (int j in myListCT) {
                                        myListC.Add(j);
                                    }
                                }
                            }
                        }
                    }
                }

                // A null list and an empty list both leave myListF null, so callers get null for
                // "no match".
                if ((myListC!=null) && (myListC.Count > 0)) {
                    myListF = new List<RechercheElementRes>();
                    for (int i = 0; i < myListC.Count; i++) {
                        // Ids that were never captured by a sorting entry get a bare result with
                        // only id set.
                        if (myListC2.ContainsKey(myListC[i])) {
                            myListF.Add(myListC2[myListC[i]]);
                        }
                        else {
                            RechercheElementRes myRes2 = new RechercheElementRes();
                            myRes2.id = myListC[i];
                            myListF.Add(myRes2);
                        }
                    }
                    
                    // en fonction des colonnes pas d'info deja dans la requete
                    for (int j = 0; j < myQueryL.Count; j++) {
                        // This pass must run before finally closes the connection, because
                        // DoSearchCompleterCE receives the open connection by ref. For every entry
                        // with no SQL but with nonzero sort and type, each result is replaced by
                        // what DoSearchCompleterCE returns for that entry and its index j.
                        if (myQueryL[j].myQuery == ""){
                            
                            if ((myQueryL[j].sort != 0) && (myQueryL[j].type != 0)) {
                                for (int i = 0; i < myListF.Count; i++) {
                                    myListF[i] = DoSearchCompleterCE(ref myConnection, myListF[i], myQueryL[j], j);
                                }                            
                            }                        
                        }
                    }
                }
            }

        } catch (Exception ex) {
            // The message is kept in the error field. If the failure happens during the completion
            // pass, the partly completed myListF is still returned below.
            error = ex.Message;
            TVT.AjouteDebug("DoSearchCE: error:"+error);
        }finally {
            if (myConnection != null) {
                if (myConnection.State == ConnectionState.Open) {
                    myConnection.Close();
                }
                myConnection.Dispose();
            }
        }

        if (TVT.traceDuration) {
            int tookTime=(Environment.TickCount & Int32.MaxValue) - startTime;
            TVT.AjouteDebug("DoSearch: duration of SQL:" + tookTime.ToString()+"ms");
        }
                
        return myListF;
    }

    /// <summary>
    /// Runs one caller-supplied query and collects the non-null int ids from column 0 in row order,
    /// duplicates included. Returns null for a null or empty query, for a query with no non-null
    /// ids, and for an exception thrown before the first id. A failure partway through returns the
    /// ids read so far.
    /// </summary>
    public List<int> DoSearchQueryCE(string myQuery) {

        List<int> myListC = null;

        if ((myQuery == null)||(myQuery=="")) {
            return null;
        }
        
        SqlCeConnection myConnection = null;
        int startTime = Environment.TickCount & Int32.MaxValue;

        try {
            

            myConnection = new SqlCeConnection(myConnectionStringRead);
            if (myConnection != null) {
                myConnection.Open();

                SqlCeCommand myCommand = new SqlCeCommand(myQuery);
                myCommand.Connection = myConnection;
                SqlCeDataReader reader = myCommand.ExecuteReader();
                    
                while (reader.Read()) {
                    int res1 = 0;
                    if (!reader.IsDBNull(0)) {
                        res1 = reader.GetInt32(0);
                        if (myListC == null) {
                            myListC = new List<int>();
                        }
                        myListC.Add(res1);                            
                    }
                }

                reader.Close();
                reader.Dispose();
            }

        } catch (Exception ex) {
            error = ex.Message;
            TVT.AjouteDebug(error);
        }finally {
            if (myConnection != null) {
                if (myConnection.State == ConnectionState.Open) {
                    myConnection.Close();
                }
                myConnection.Dispose();
            }
        }

        if (TVT.traceDuration) {
            int tookTime=(Environment.TickCount & Int32.MaxValue) - startTime;
            TVT.AjouteDebug("DoSearch: duration of SQL:" + tookTime.ToString()+"ms");
        }
    
        return myListC;
    }

    /// <summary>
    /// Adds a job of type 1 with doneJob 0 for numID unless an unfinished type-1 job for that numID
    /// already exists. mustVLC goes to column v2, dirPictures to v3, filename to s1 and
    /// serverFileName to s2. creationDate is stored to the minute. Failures are only logged, so the
    /// caller cannot tell whether a row was written.
    /// </summary>
    public void createNewJobCE(int numID, string filename, int mustVLC, string serverFileName, int dirPictures) {
        SqlCeConnection myConnection = null;

        int startTime = Environment.TickCount & Int32.MaxValue;

        try {
            

            myConnection = new SqlCeConnection(myConnectionString);
            if (myConnection != null) {
                myConnection.Open();

                string myQuery="";

                
                bool doit=true;

                myQuery = "SELECT jobs.[numID] FROM jobs WHERE ( ((jobs.[typeJob])=1) AND ((jobs.[doneJob])=0) AND ((jobs.[numID])="+numID.ToString()+") );";
                TVT.AjouteDebug("createNewJob myQuery: "+myQuery);
                SqlCeCommand myCommand = new SqlCeCommand(myQuery);
                myCommand.Connection = myConnection;
                SqlCeDataReader reader = myCommand.ExecuteReader();

                // One row is enough to mark a duplicate, so only the first Read is checked.
                if (reader.Read()) {
                    TVT.AjouteDebug("createNewJob: Job is allready there for this ID!");
                    doit=false;
                }

                reader.Close();
                reader.Dispose();

                TVT.AjouteDebug("createNewJob doit: "+doit.ToString());
                if (doit) {
                    myQuery = "INSERT INTO jobs([typeJob],[doneJob],[numID],[v2],[v3],[creationDate],[s1],[s2]) VALUES (";
                    myQuery += "'1',";
                    myQuery += "'0',";
                    myQuery += "'" + numID.ToString() + "',";
                    myQuery += "'" + mustVLC.ToString() + "',";
                    myQuery += "'" + dirPictures.ToString() + "',";
                    string dt = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
                    myQuery += "'" + dt + "',";
                    // The two ? markers receive filename and serverFileName, bound in the order
                    // the parameters are added below (@s1 first, then @s2).
                    myQuery += "?,";
                        myQuery += "?);";
                    
                    TVT.AjouteDebug(myQuery);

                    myCommand = new SqlCeCommand(myQuery);
                    myCommand.Parameters.Add("@s1", SqlDbType.NVarChar,255).Value = filename;
                    // Both a null and an empty serverFileName store an empty string in s2.
                    if ((serverFileName == null)||(serverFileName=="")) {
                        myCommand.Parameters.Add("@s2", SqlDbType.NVarChar,255).Value = "";
                    }
                    else {
                        myCommand.Parameters.Add("@s2", SqlDbType.NVarChar,255).Value = serverFileName;
                    }
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }

        } catch (Exception ex) {
            TVT.AjouteDebug("createNewJob error:" + ex.Message);
        }finally {
            if (myConnection != null) {
                if (myConnection.State == ConnectionState.Open) {
                    myConnection.Close();
                }
                myConnection.Dispose();
            }
        }

        if (TVT.traceDuration) {
            int tookTime=(Environment.TickCount & Int32.MaxValue) - startTime;
            TVT.AjouteDebug("createNewJob: duration of SQL: " + tookTime.ToString()+"ms");
        }
    }


    /// <summary>
    /// Reads every row of jobs, whatever its type or done state, into encodeJob objects. The
    /// mapping relies on SELECT * column positions: 0 compteur, 1 typeJob, 2 doneJob, 3 error text,
    /// 4 numID, 5 and 6 dates, 7 to 14 strings s1 to s8, 15 to 22 ints v1 to v8, and 23 user.
    /// Returns null when the table is empty or the first read fails, and a partial list if a later
    /// row fails.
    /// </summary>
    public List<encodeJob> chercheEncodeJobsCE() {

        List<encodeJob> myListC = null;

        SqlCeConnection myConnection = null;
        int startTime = Environment.TickCount & Int32.MaxValue;

        try {
            TVT.AjouteDebug("chercheEncodeJobsCE");
            myConnection = new SqlCeConnection(myConnectionStringRead);
            if (myConnection != null) {
                myConnection.Open();

                string myQuery = "";
                myQuery = "SELECT * FROM jobs;";
                SqlCeCommand myCommand = new SqlCeCommand(myQuery);
                myCommand.Connection = myConnection;
                SqlCeDataReader reader = myCommand.ExecuteReader();
                    
                while (reader.Read()) {
                    TVT.AjouteDebug("chercheEncodeJobsCE1");
                    if (myListC == null) {
                        myListC = new List<encodeJob>();
                    }
                    encodeJob myCourant = new encodeJob();

                    // NULL columns leave the matching field at its default instead of throwing
                    // from the typed getter.
                    if (!reader.IsDBNull(0)) {
                        myCourant._compteur = reader.GetInt32(0);
                    }
                    if (!reader.IsDBNull(1)) {
                        myCourant._typeJob = reader.GetInt32(1);
                    }
                    if (!reader.IsDBNull(2)) {
                        myCourant._doneJob = reader.GetInt32(2);
                    }
                    if (!reader.IsDBNull(3)) {
                        myCourant._errorJob = reader.GetString(3);
                    }
                    if (!reader.IsDBNull(4)) {
                        myCourant._numID = reader.GetInt32(4);
                    }
                    if (!reader.IsDBNull(5)) {
                        myCourant.creationDate = reader.GetDateTime(5);
                    }
                    if (!reader.IsDBNull(6)) {
                        myCourant.effectiveDate = reader.GetDateTime(6);
                    }
                    
                    if (!reader.IsDBNull(7)) {
                        myCourant.s1 = reader.GetString(7);
                    }
                    if (!reader.IsDBNull(8)) {
                        myCourant.s2 = reader.GetString(8);
                    }
                    if (!reader.IsDBNull(9)) {
                        myCourant.s3 = reader.GetString(9);
                    }
                    if (!reader.IsDBNull(10)) {
                        myCourant.s4 = reader.GetString(10);
                    }
                    if (!reader.IsDBNull(11)) {
                        myCourant.s5 = reader.GetString(11);
                    }
                    if (!reader.IsDBNull(12)) {
                        myCourant.s6 = reader.GetString(12);
                    }
                    if (!reader.IsDBNull(13)) {
                        myCourant.s7 = reader.GetString(13);
                    }
                    if (!reader.IsDBNull(14)) {
                        myCourant.s8 = reader.GetString(14);
                    }
                    
                    if (!reader.IsDBNull(15)) {
                        myCourant.v1 = reader.GetInt32(15);
                    }
                    if (!reader.IsDBNull(16)) {
                        myCourant.v2 = reader.GetInt32(16);
                    }
                    if (!reader.IsDBNull(17)) {
                        myCourant.v3 = reader.GetInt32(17);
                    }
                    if (!reader.IsDBNull(18)) {
                        myCourant.v4 = reader.GetInt32(18);
                    }
                    if (!reader.IsDBNull(19)) {
                        myCourant.v5 = reader.GetInt32(19);
                    }
                    if (!reader.IsDBNull(20)) {
                        myCourant.v6 = reader.GetInt32(20);
                    }
                    if (!reader.IsDBNull(21)) {
                        myCourant.v7 = reader.GetInt32(21);
                    }
                    if (!reader.IsDBNull(22)) {
                        myCourant.v8 = reader.GetInt32(22);
                    }
                    if (!reader.IsDBNull(23)) {
                        myCourant._user = reader.GetString(23);
                    }
                    TVT.AjouteDebug("chercheEncodeJobsCE2");
                    myListC.Add(myCourant);
                }

                reader.Close();
                reader.Dispose();
            }

        } catch (Exception ex) {
            TVT.AjouteDebug("chercheEncodeJobs error: " + ex.Message);
        }finally {
            if (myConnection != null) {
                if (myConnection.State == ConnectionState.Open) {
                    myConnection.Close();
                }
                myConnection.Dispose();
            }
        }

        if (TVT.traceDuration) {
            int tookTime=(Environment.TickCount & Int32.MaxValue) - startTime;
            TVT.AjouteDebug("chercheEncodeJobs: duration of SQL: " + tookTime.ToString()+"ms");
        }

        return myListC;
    }


    /// <summary>
    /// Opens a journal entry (done 0) for this machine, item and type, with lockDate set to the
    /// current second, and returns its identity value, or 0 if anything fails. A null user is
    /// stored as an empty string through the single ? parameter.
    /// </summary>
    public int signaleChangementPourMediaItemCE(int IDMachine, int numID, int type, string user) {
        int LatestId = 0;

        SqlCeConnection myConnection = null;
        int startTime = Environment.TickCount & Int32.MaxValue;
        try {

            myConnection = new SqlCeConnection(myConnectionString);
            if (myConnection != null) {
                myConnection.Open();

                string myQuery = "";

                string dt = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                myQuery = "INSERT INTO JournalModif([IDMachine],[type],[numID],[lockDate],[done],[user]) VALUES (";
                myQuery += "'" + IDMachine.ToString() + "',";
                myQuery += "'" + type.ToString() + "',";
                myQuery += "'" + numID.ToString() + "',";
                myQuery += "'" + dt + "',";
                myQuery += "'0',";
                myQuery += "?);";

                SqlCeCommand myCommand = new SqlCeCommand(myQuery);
                if (user == null) {
                    myCommand.Parameters.Add("@user", SqlDbType.NVarChar, 255).Value = "";
                } else {
                    myCommand.Parameters.Add("@user", SqlDbType.NVarChar, 255).Value = user;
                }
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();

                // @@Identity is read on the same open connection, right after the insert, so it
                // returns the identity produced by that insert; after the connection closes it
                // could no longer be read this way.
                string strQuery = "Select @@Identity";
                myCommand.CommandText = strQuery;
                LatestId = Convert.ToInt32(myCommand.ExecuteScalar());

                myCommand.Dispose();
            }

        } catch (Exception ex) {
            // The machine, item, type and user values are logged only when user is non-null.
            TVT.AjouteDebug(fromWho+" signaleChangementPourMediaItem error: " + ex.Message);
            if (user != null) {
                TVT.AjouteDebug("IDMachine=" + IDMachine + " numID=" + numID + " type=" + type + " user=" + user);
            }
        }finally {
            if (myConnection != null) {
                if (myConnection.State == ConnectionState.Open) {
                    myConnection.Close();
                }
                myConnection.Dispose();
            }
        }

        if (TVT.traceDuration) {
            int tookTime=(Environment.TickCount & Int32.MaxValue) - startTime;
            TVT.AjouteDebug("signaleChangementPourMediaItem: duration of SQL: " + tookTime.ToString()+"ms");
        }

        return LatestId;
    }

    /// <summary>
    /// Deletes every JournalModif row for this numID and type, from any machine and in any done
    /// state.
    /// </summary>
    public void cleanJournalModifCE(int numID, int type) {
        SqlCeConnection myConnection = null;
        int startTime = Environment.TickCount & Int32.MaxValue;

        try {
            

            myConnection = new SqlCeConnection(myConnectionString);
            if (myConnection != null) {
                myConnection.Open();

                string myQuery = "";

                myQuery = "DELETE FROM JournalModif WHERE (((JournalModif.numID)=" + numID.ToString() + ") AND ((JournalModif.type)=" + type.ToString() + "));";

                SqlCeCommand myCommand = new SqlCeCommand(myQuery);
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();

                myCommand.Dispose();
            }

        } catch (Exception ex) {
            TVT.AjouteDebug("cleanJournalModif error: " + ex.Message);
        }finally {
            if (myConnection != null) {
                if (myConnection.State == ConnectionState.Open) {
                    myConnection.Close();
                }
                myConnection.Dispose();
            }
        }

        if (TVT.traceDuration) {
            int tookTime=(Environment.TickCount & Int32.MaxValue) - startTime;
            TVT.AjouteDebug("cleanJournalModif: duration of SQL: " + tookTime.ToString()+"ms");
        }
    }

    /// <summary>
    /// With compteurJournalModif equal to 0, inserts a complete journal row whose lockDate and
    /// unlockDate are both now, with the given done value. Otherwise it updates only unlockDate and
    /// done on the row whose compteur matches, which can be the identity returned by
    /// signaleChangementPourMediaItemCE.
    /// </summary>
    public void finChangementPourMediaItemCE(int compteurJournalModif, int done, int IDMachine, int numID, int type, string user) {            
        SqlCeConnection myConnection = null;
        int startTime = Environment.TickCount & Int32.MaxValue;
        string myQuery = "";
        try {
            myConnection = new SqlCeConnection(myConnectionString);
            if (myConnection != null) {
                myConnection.Open();

                string dt = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                if (compteurJournalModif == 0) {

                    myQuery = "INSERT INTO JournalModif([IDMachine],[type],[numID],[lockDate],[unlockDate],[done]) VALUES (";
                    myQuery += "'" + IDMachine.ToString() + "',";
                    myQuery += "'" + type.ToString() + "',";
                    myQuery += "'" + numID.ToString() + "',";
                    myQuery += "'" + dt + "',";
                    myQuery += "'" + dt + "',";
                    myQuery += "'" + done.ToString() + "');";
                } else {
                    myQuery = "UPDATE JournalModif SET";
                    myQuery += " JournalModif.[unlockDate]='" + dt + "',JournalModif.[done]='" + done.ToString() + "'";
                    myQuery += " WHERE ((JournalModif.compteur)=" + compteurJournalModif.ToString() + ");";
                }

                SqlCeCommand myCommand = new SqlCeCommand(myQuery);
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();

                myCommand.Dispose();
            }

        } catch (Exception ex) {
            // The query text is logged before the message so the failing statement can be seen in
            // the debug output.
            TVT.AjouteDebug("finChangementPourMediaItem myQuery: " + myQuery);
            TVT.AjouteDebug("finChangementPourMediaItem error: " + ex.Message);
        }finally {
            if (myConnection != null) {
                if (myConnection.State == ConnectionState.Open) {
                    myConnection.Close();
                }
                myConnection.Dispose();
            }
        }

        if (TVT.traceDuration) {
            int tookTime=(Environment.TickCount & Int32.MaxValue) - startTime;
            TVT.AjouteDebug("finChangementPourMediaItem: duration of SQL: " + tookTime.ToString()+"ms");
        }
    }

    /// <summary>
    /// Looks for a JournalModif row from another machine for this type and numID that is still open
    /// (done 0) or was closed (done 1) after dt. Returns "" when there is none, the row's user when
    /// it is open, and "changed" when it was closed. Only the first row returned is used, and with
    /// no ORDER BY, which row comes first is not fixed.
    /// </summary>
    public string verifieChangementPourMediaItemCE(int IDMachine, int numID, int type, DateTime dt) {

        string user = "";
        string doneS = "0";
        SqlCeConnection myConnection = null;
        int startTime = Environment.TickCount & Int32.MaxValue;
        try {

            
            myConnection = new SqlCeConnection(myConnectionStringRead);
            if (myConnection != null) {
                myConnection.Open();

                string myQuery = "";

                myQuery = "SELECT JournalModif.[user],JournalModif.[done] FROM JournalModif WHERE (";
                myQuery += "((JournalModif.[IDMachine])<>" + IDMachine.ToString() + ") AND ";
                myQuery += "((JournalModif.[type])=" + type.ToString() + ") AND ";
                myQuery += "((JournalModif.[numID])=" + numID.ToString() + ") AND ";
                myQuery += "((((JournalModif.[done])=0)) OR ";
                string dtS = dt.ToString("yyyy-MM-dd HH:mm:ss");
                // Rows with any done value other than 0 or 1 never match. An open row matches even
                // when its unlockDate is NULL, because it qualifies through the done=0 branch.
                myQuery += "(((JournalModif.[unlockDate])>'" + dtS + "') AND ((JournalModif.[done])=1) )));";

                SqlCeCommand myCommand = new SqlCeCommand(myQuery);
                myCommand.Connection = myConnection;
                SqlCeDataReader reader = myCommand.ExecuteReader();

                if (reader.Read()) {
                    // A NULL user column yields an empty string here, since DBNull.ToString
                    // returns "".
                    user = reader["user"].ToString();

                    doneS = reader["done"].ToString();
                    int done = myIntParse(doneS);

                    // A closed row takes precedence over the user name. For example, a row with
                    // done 1 and unlockDate after dt returns "changed" even if user was set.
                    if (done == 1) {
                        user = "changed";
                    }

                }

                reader.Close();
                reader.Dispose();
            }

        } catch (Exception ex) {
            TVT.AjouteDebug(fromWho + " verifieChangementPourMediaItemCE error: " + ex.Message);
        }finally {
            if (myConnection != null) {
                if (myConnection.State == ConnectionState.Open) {
                    myConnection.Close();
                }
                myConnection.Dispose();
            }
        }

        if (TVT.traceDuration) {
            int tookTime=(Environment.TickCount & Int32.MaxValue) - startTime;
            TVT.AjouteDebug("verifieChangementPourMediaItem: duration of SQL: " + tookTime.ToString()+"ms");
        }

        return user;
    }

    /// <summary>
    /// Returns true when at least one JournalModif row of a type other than 1, from another
    /// machine, has an unlockDate later than dt. Rows with a NULL unlockDate fail the comparison
    /// and are not counted. This method writes no duration trace.
    /// </summary>
    public bool chercheChangementsBoolCE(int IDMachine, DateTime dt) {

        bool LatestId = false;

        SqlCeConnection myConnection = null;

        try {
            myConnection = new SqlCeConnection(myConnectionStringRead);
            if (myConnection != null) {
                myConnection.Open();

                string myQuery = "";

                myQuery = "SELECT DISTINCT JournalModif.[type],JournalModif.[numID] FROM JournalModif WHERE (";
                myQuery += "((JournalModif.[IDMachine])<>" + IDMachine.ToString() + ") AND ";
                myQuery += "((JournalModif.[type])<>1) AND ";
                string dtS = dt.ToString("yyyy-MM-dd HH:mm:ss");
                myQuery += "((JournalModif.[unlockDate])>'" + dtS + "'));";

                SqlCeCommand myCommand = new SqlCeCommand(myQuery);
                myCommand.Connection = myConnection;
                SqlCeDataReader reader = myCommand.ExecuteReader();

                if (reader.Read()) {
                    LatestId = true;
                }

                reader.Close();
                reader.Dispose();
            }

        } catch (Exception ex) {
            TVT.AjouteDebug(fromWho + " chercheChangementsBoolCE error: " + ex.Message);
        }finally {
            if (myConnection != null) {
                if (myConnection.State == ConnectionState.Open) {
                    myConnection.Close();
                }
                myConnection.Dispose();
            }
        }

        return LatestId;
    }


    /// <summary>
    /// Same filter as chercheChangementsBoolCE, but returns each distinct (type, numID, IDMachine)
    /// triple, so one item changed by two other machines appears twice. Returns null when nothing
    /// matches or when the query fails before the first row.
    /// </summary>
    public List<changementsBase> chercheChangementsCE(int IDMachine, DateTime dt) {

        List<changementsBase> LatestId = null;

        SqlCeConnection myConnection = null;
        int startTime = Environment.TickCount & Int32.MaxValue;
        try {

            myConnection = new SqlCeConnection(myConnectionStringRead);
            if (myConnection != null) {
                myConnection.Open();

                string myQuery = "";

                myQuery = "SELECT DISTINCT JournalModif.[type],JournalModif.[numID],JournalModif.[IDMachine] FROM JournalModif WHERE (";
                myQuery += "((JournalModif.[IDMachine])<>" + IDMachine.ToString() + ") AND ";
                myQuery += "((JournalModif.[type])<>1) AND ";
                string dtS = dt.ToString("yyyy-MM-dd HH:mm:ss");
                myQuery += "((JournalModif.[unlockDate])>'" + dtS + "'));";

                SqlCeCommand myCommand = new SqlCeCommand(myQuery);
                myCommand.Connection = myConnection;
                SqlCeDataReader reader = myCommand.ExecuteReader();

                while (reader.Read()) {
                    if (LatestId == null) {
                        LatestId = new List<changementsBase>();
                    }

                    changementsBase myCell = new changementsBase();

                    // Values are read as text and converted with myIntParse, rather than with
                    // typed getters, so column types do not have to be Int32 here.
                    string type = reader["type"].ToString();
                    string numID = reader["numID"].ToString();
                    string IDMachineS = reader["IDMachine"].ToString();

                    myCell.type = myIntParse(type);
                    myCell.id = myIntParse(numID);
                    myCell.IDMachine = myIntParse(IDMachineS);

                    LatestId.Add(myCell);
                }

                reader.Close();
            }

        } catch (Exception ex) {
            TVT.AjouteDebug(fromWho + " chercheChangementsCE error: " + ex.Message);
        }finally {
            if (myConnection != null) {
                if (myConnection.State == ConnectionState.Open) {
                    myConnection.Close();
                }
                myConnection.Dispose();
            }
        }
        if (TVT.traceDuration) {
            int tookTime=(Environment.TickCount & Int32.MaxValue) - startTime;
            TVT.AjouteDebug("verifieChangementPourMediaItem: duration of SQL: " + tookTime.ToString()+"ms");
        }

        return LatestId;
    }
    }
}
