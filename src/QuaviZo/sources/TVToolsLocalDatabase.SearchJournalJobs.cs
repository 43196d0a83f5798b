/*
 * Implements the OLE DB path for record searches, the jobs queue and the JournalModif change
 * journal. Every public method first checks TVT.typeDB and hands values 1 and 2 to a CE or SQL
 * counterpart with the same arguments; only other values reach the OleDb code shown. Each OleDb
 * path opens its own connection, closes and disposes it in a finally block, and reports exceptions
 * through TVT.AjouteDebug instead of throwing, so callers see null, 0, false or an empty string.
 * The journal methods work as a pair: signaleChangementPourMediaItem opens a row and returns its
 * counter, which finChangementPourMediaItem later closes, while the other journal methods read
 * rows written by other machines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.OleDb;
namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Runs one query per criterion in myQueryL and merges the record IDs they return, using
        /// each criterion's andOr flag. A criterion's query must return the record ID as its first
        /// column. When sort is nonzero, the second column is also kept, and type chooses how it is
        /// read. Returns the merged records in merge order, or null when nothing matched or an
        /// exception occurred.
        /// </summary>
        public List<RechercheElementRes> DoSearch(List<RechercheElementInfoT> myQueryL)
        {
            // Backend switch: typeDB 1 goes to the CE variant and 2 to the SQL variant. Any other
            // value falls through to the OleDb code below. The same pattern opens every public
            // method here.
            switch (TVT.typeDB)
            {
                case 1:
                    return DoSearchCE(myQueryL);
                case 2:
                    return DoSearchSQL(myQueryL);
            }
            string myQuery = "";
            // Null means no criterion has been merged yet, which differs from an empty list. The
            // OR branch below relies on this to seed the result from its first non-empty
            // criterion.
            List<int> res = null;
            RechercheElementRes toto;
            // Holds sort values keyed by record ID. A record returned by several sorted criteria
            // gets a single entry, whose columns array has one slot per criterion.
            Dictionary<int, RechercheElementRes> ListRes=new Dictionary<int,RechercheElementRes>();
            List<RechercheElementRes> ListRes2 = null;
            OleDbConnection myConnection = null;
            // Masking with Int32.MaxValue clears the sign bit, so the tick count used for the
            // duration log is never negative.
            int Tstart = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new OleDbConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    for (int i = 0; i < myQueryL.Count; i++)
                    {
                        // Criteria with an empty query run no SQL and take no part in the AND/OR
                        // merge. If they are sorted, they are filled in per record after the
                        // merge, further down.
                        if (myQueryL[i].myQuery != "")
                        {
                            myQuery=myQueryL[i].myQuery;
                            OleDbCommand myCommand1 = new OleDbCommand(myQuery);
                            myCommand1.Connection = myConnection;
                            OleDbDataReader reader = myCommand1.ExecuteReader();
                            List<int> res1 = new List<int>();
                            while (reader.Read())
                            {
                                // A row whose first column is NULL adds no ID and stores no sort
                                // value.
                                bool OkRecord = false;
                                int RecordID = 0;
                                if (!reader.IsDBNull(0))
                                {
                                    RecordID = reader.GetInt32(0);
                                    res1.Add(RecordID);
                                    OkRecord = true;
                                }
                                // Only sorted criteria store a value. Type 1 reads an Int32, types
                                // 2 and 6 read a string, and type 3 reads a DateTime. Any other
                                // type, or a NULL second column, leaves the column with only its
                                // id set.
                                if (OkRecord && myQueryL[i].sort != 0)
                                {
                                    int myQType = myQueryL[i].type;
                                    RechercheElementResColumn myval = new RechercheElementResColumn();
                                    myval.id = RecordID;
                                    switch (myQType)
                                    {
                                        case 1:
                                            if (!reader.IsDBNull(1))
                                                myval.valNum = reader.GetInt32(1);
                                            break;
                                        case 2:
                                        case 6:
                                            if (!reader.IsDBNull(1))
                                                myval.valString = reader.GetString(1);
                                            break;
                                        case 3:
                                            if (!reader.IsDBNull(1))
                                                myval.valDate = reader.GetDateTime(1);
                                            break;
                                    }
                                    // A record already seen in an earlier sorted criterion reuses
                                    // its entry, and the value goes into slot i. This keeps column
                                    // positions aligned with criterion indexes.
                                    if (ListRes.ContainsKey(RecordID))
                                    {
                                        toto = ListRes[RecordID];
                                        toto.columns[i] = myval;
                                    }
                                    else
                                    {
                                        RechercheElementRes myItem = new RechercheElementRes();
                                        // The array is sized to the full criteria list, so slot i
                                        // matches criterion i. Slots for criteria that did not
                                        // return this record stay null.
                                        myItem.columns = new RechercheElementResColumn[myQueryL.Count];
                                        myItem.id = RecordID;
                                        myItem.columns[i] = myval;
                                        ListRes.Add(RecordID, myItem);
                                    }
                                }
                            }
                            // The reader is closed before the next criterion's command runs on the
                            // same connection.
                            reader.Close();
                            reader.Dispose();
                            // On combine chaque critere et on met à jour la liste des resultats
                            if (myQueryL[i].andOr == 0)
                            {
                                // An AND criterion with no rows empties the whole result. res
                                // becomes null and the loop stops, so later criteria, OR ones
                                // included, are never run and the method returns null.
                                if (res1.Count == 0)
                                {
                                    res = null;
                                    break;
                                }
                                // The first criterion that reaches the merge seeds res with a new
                                // list, so the shrinking and growing below never change res1.
                                if (res == null)
                                {
                                    res = new List<int>();
                                    res.AddRange(res1);
                                }
                                else
                                {
                                    // Intersection keeps only the IDs also present in res1. For
                                    // example, res {3,5,8} and res1 {5,8,9} give {5,8}. Contains
                                    // scans the list, so the cost grows with the product of both
                                    // sizes.
                                    res.RemoveAll((elem) =>
                                    {
                                        return !res1.Contains(elem);
                                    });
                                }
                            }
                            else
                            {
                                // An OR criterion that returns no rows leaves res as it is. If res
                                // is still null, it stays null, and a later criterion seeds it.
                                if (res1.Count != 0)
                                {
                                    if (res == null)
                                    {
                                        // On va vraiment modifier la liste, on fait donc une nouvelle instance ici
                                        res = new List<int>();
                                        res.AddRange(res1);
                                    }
                                    else
                                    {
                                        List<int> resT;
                                        resT = res1;
                                        // Union appends the IDs of res1 that are not yet in res,
                                        // after the existing ones. For example, res {3,5} and res1
                                        // {5,9} give {3,5,9}, keeping the order of first
                                        // appearance.
                                        List<int> ints2 = resT.FindAll(delegate(int elem) { return !res.Contains(elem); });
                                        foreach (int ii in ints2)
                                        {
                                            res.Add(ii);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // When the merge ends null or empty, ListRes2 stays null and the method
                    // returns null. Otherwise the results follow the order of res.
                    if (res != null && res.Count > 0)
                    {
                        ListRes2 = new List<RechercheElementRes>();
                        for (int j = 0; j < res.Count; j++)
                        {
                            // IDs that no sorted criterion touched get a bare RechercheElementRes
                            // with only id set, and its columns array is left null.
                            if (ListRes.ContainsKey(res[j]))
                                ListRes2.Add(ListRes[res[j]]);
                            else
                            {
                                RechercheElementRes toto2 = new RechercheElementRes();
                                toto2.id = res[j];
                                ListRes2.Add(toto2);
                            }
                        }
                        // This second pass handles sorted criteria that have no query. It calls
                        // DoSearchCompleter once per result record, passing the still-open
                        // connection by ref and the criterion index i, and replaces the record
                        // with whatever that call returns.
                        for (int i = 0; i < myQueryL.Count; i++)
                        {
                            if (myQueryL[i].myQuery == "" && myQueryL[i].sort != 0 && myQueryL[i].type != 0)
                            {
                                for (int k = 0; k < ListRes2.Count; k++)
                                {
                                    ListRes2[k] = this.DoSearchCompleter(ref myConnection, ListRes2[k], myQueryL[i], i);
                                }
                            }
                        }
                    }
                    
                }
            }
            catch (Exception E)
            {
                // On any exception, the message is stored in the error field and logged, and the
                // method returns null. Results gathered so far are discarded.
                error = E.Message;
                TVT.AjouteDebug(error);
                ListRes2 = null;
            }
            finally
            {
                /// close the database connection
                if (myConnection != null)
                {
                    // Close runs only on an open connection, because Open may have failed. Dispose
                    // runs either way.
                    if (myConnection.State == ConnectionState.Open)
                        // l'état de la connection est actuellement ouvert
                        myConnection.Close();
                    myConnection.Dispose();
                    // la connection se ferme ici
                }
            }
            // The logged duration covers the whole method after dispatch, including opening the
            // connection and the completion pass.
            if (TVT.traceDuration)
            {
                int Tend = Environment.TickCount & Int32.MaxValue;
                TVT.AjouteDebug("DoSearch: duration of SQL:" + (Tend - Tstart).ToString() + "ms");
            }
            return ListRes2;
        }
        /// <summary>
        /// Returns the non-null Int32 values from the first column of myQuery, in reader order. The
        /// result is null for a null or empty query, for no rows, or for an exception before the
        /// first row. An exception after some rows still returns the IDs read so far, and the error
        /// field is set.
        /// </summary>
        public List<int> DoSearchQuery(string myQuery)
        {
            switch (TVT.typeDB)
            {
                case 1:
                    return DoSearchQueryCE(myQuery);
                case 2:
                    return DoSearchQuerySQL(myQuery);
            }
            List<int> res = null;
            // This check comes after the backend switch, so the CE and SQL variants receive a null
            // or empty query unchanged.
            if (myQuery == null || myQuery == "")
                return null;
            OleDbConnection myConnection = null;
            int Tstart = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new OleDbConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    OleDbCommand myCommand1 = new OleDbCommand(myQuery);
                    myCommand1.Connection = myConnection;
                    OleDbDataReader reader = myCommand1.ExecuteReader();
                    while (reader.Read())
                    {
                        int RecordID = 0;
                        if (!reader.IsDBNull(0))
                        {
                            // GetInt32 requires the first column to be a 32-bit integer. Any other
                            // type throws, and the exception is caught below.
                            RecordID = reader.GetInt32(0);
                            // The list is created only when a row has a non-null ID, so a query
                            // with no usable rows returns null rather than an empty list.
                            if (res == null)
                                res = new List<int>();
                            res.Add(RecordID);
                        }
                    }
                    reader.Close();
                    reader.Dispose();
                }
            }
            catch (Exception E)
            {
                error = E.Message;
                TVT.AjouteDebug(error);
            }
            finally
            {
                /// close the database connection
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        // l'état de la connection est actuellement ouvert
                        myConnection.Close();
                    myConnection.Dispose();
                    // la connection se ferme ici
                }
            }
            if (TVT.traceDuration)
            {
                int Tend = Environment.TickCount & Int32.MaxValue;
                TVT.AjouteDebug("DoSearch: duration of SQL:" + (Tend - Tstart).ToString() + "ms");
            }
            return res;
        }
        /// <summary>
        /// Queues a job of type 1 for numID unless an unfinished type-1 job already exists for it.
        /// The typeJob argument is passed only to the SQL variant; this path and the CE variant
        /// always write type 1. Failures are logged only, so the caller cannot tell whether a row
        /// was inserted.
        /// </summary>
        public void createNewJob(int numID, string filename, int mustVLC, string serverFileName, int dirPictures, int typeJob = 0)
        {
            switch (TVT.typeDB)
            {
                case 1:
                    createNewJobCE(numID, filename, mustVLC, serverFileName, dirPictures);
                    return;
                case 2:
                    createNewJobSQL(numID, filename, mustVLC, serverFileName, dirPictures, typeJob);
                    return;
            }
            OleDbConnection myConnection = null;
            int Tstart = Environment.TickCount & Int32.MaxValue;
            try
            {
                // Uses myConnectionString, while the search methods use myConnectionStringRead.
                myConnection = new OleDbConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string myQuery = "";
                    bool doit = true;
                    // si un job pas fini est deja en cours pour ce fichier, on n'en cree pas de nouveau
                    myQuery = "SELECT jobs.[numID] FROM jobs WHERE ( ((jobs.[typeJob])=1) AND ((jobs.[doneJob])=0) AND ((jobs.[numID])=" +numID+") );";
                    TVT.AjouteDebug("createNewJob myQuery: " + myQuery);
                    OleDbCommand myCommand = new OleDbCommand(myQuery);
                    myCommand.Connection = myConnection;
                    OleDbDataReader reader2 = myCommand.ExecuteReader();
                    // Any returned row means a pending job exists, and doit turns false.
                    if (reader2.Read())
                    {
                        TVT.AjouteDebug("createNewJob: Job is allready there for this ID!");
                        doit = false;
                    }
                    reader2.Close();
                    reader2.Dispose();
                    TVT.AjouteDebug("createNewJob doit: " + doit.ToString());
                    if (doit)
                    {
                        // The values are stored as follows: typeJob 1, doneJob 0, v2 from mustVLC,
                        // v3 from dirPictures, s1 from filename and s2 from serverFileName. The
                        // numbers are written as quoted literals.
                        myQuery = "INSERT INTO jobs([typeJob],[doneJob],[numID],[v2],[v3],[creationDate],[s1],[s2]) VALUES (";
                        myQuery += "'1',";
                        myQuery += "'0',";
                        myQuery += "'" + numID + "',";
                        myQuery += "'" + mustVLC + "',";
                        myQuery += "'" + dirPictures + "',";
                        // Uses local time at minute precision, wrapped in the # delimiters that
                        // this SQL dialect uses for date literals.
                        string DateC = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm");
                        myQuery += "#" + DateC + "#,";
                        // OLE DB uses positional ? placeholders. Parameters bind in the order they
                        // are added, so @s1 must be added before @s2 whatever their names.
                        myQuery += "?,";
                        myQuery += "?);";
                        TVT.AjouteDebug(myQuery);
                        myCommand = new OleDbCommand(myQuery);
                        myCommand.Parameters.Add(new OleDbParameter("@s1", OleDbType.Char, 255)).Value = filename;
                        // A null or empty server file name is stored as an empty string.
                        if (serverFileName == null || serverFileName == "")
                            myCommand.Parameters.Add(new OleDbParameter("@s2", OleDbType.Char, 255)).Value = "";
                        else
                            myCommand.Parameters.Add(new OleDbParameter("@s2", OleDbType.Char, 255)).Value = serverFileName;
                        myCommand.Connection = myConnection;
                        myCommand.ExecuteNonQuery();
                        myCommand.Dispose();
                    }
                }
            }
            catch (Exception E)
            {
                TVT.AjouteDebug("createNewJob error:" + E.Message);
            }
            finally
            {
                /// close the database connection
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        // l'état de la connection est actuellement ouvert
                        myConnection.Close();
                    myConnection.Dispose();
                    // la connection se ferme ici
                }
            }
            if (TVT.traceDuration)
            {
                int Tend = Environment.TickCount & Int32.MaxValue;
                TVT.AjouteDebug("createNewJob: duration of SQL: " + (Tend - Tstart).ToString() + "ms");
            }
        }
        /// <summary>
        /// Reads every row of the jobs table into encodeJob objects. Returns null when the table is
        /// empty or an exception occurs before the first row. An exception partway through returns
        /// the jobs read so far.
        /// </summary>
        public List<encodeJob> chercheEncodeJobs()
        {
            switch (TVT.typeDB)
            {
                case 1:
                    return chercheEncodeJobsCE();
                case 2:
                    return chercheEncodeJobsSQL();
            }
            List<encodeJob> LencodeJobs=null;
            OleDbConnection myConnection = null;
            int Tstart = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new OleDbConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string myQuery = "";
                    // SELECT * is mapped by position below, so the fields line up only while the
                    // table keeps this column order: counter, typeJob, doneJob, error text, numID,
                    // user, two dates, then s1 to s8 and v1 to v8.
                    myQuery = "SELECT * FROM jobs;";
                    OleDbCommand myCommand = new OleDbCommand(myQuery);
                    myCommand.Connection = myConnection;
                    OleDbDataReader reader = myCommand.ExecuteReader();
                    while (reader.Read())
                    {
                        if (LencodeJobs == null)
                            LencodeJobs = new List<encodeJob>();
                        encodeJob myJob = new encodeJob();
                        // Each column is checked with IsDBNull, so a NULL leaves that field at its
                        // default instead of throwing.
                        if (!reader.IsDBNull(0)) myJob._compteur= reader.GetInt32(0);
                        if (!reader.IsDBNull(1)) myJob._typeJob = reader.GetInt32(1);
                        if (!reader.IsDBNull(2)) myJob._doneJob = reader.GetInt32(2);
                        if (!reader.IsDBNull(3)) myJob._errorJob = reader.GetString(3);
                        if (!reader.IsDBNull(4)) myJob._numID = reader.GetInt32(4);
                        if (!reader.IsDBNull(5)) myJob._user = reader.GetString(5);
                        if (!reader.IsDBNull(6)) myJob.creationDate = reader.GetDateTime(6);
                        if (!reader.IsDBNull(7)) myJob.effectiveDate = reader.GetDateTime(7);
                        if (!reader.IsDBNull(8)) myJob.s1 = reader.GetString(8);
                        if (!reader.IsDBNull(9)) myJob.s2 = reader.GetString(9);
                        if (!reader.IsDBNull(10)) myJob.s3 = reader.GetString(10);
                        if (!reader.IsDBNull(11)) myJob.s4 = reader.GetString(11);
                        if (!reader.IsDBNull(12)) myJob.s5 = reader.GetString(12);
                        if (!reader.IsDBNull(13)) myJob.s6 = reader.GetString(13);
                        if (!reader.IsDBNull(14)) myJob.s7 = reader.GetString(14);
                        if (!reader.IsDBNull(15)) myJob.s8 = reader.GetString(15);
                        if (!reader.IsDBNull(16)) myJob.v1 = reader.GetInt32(16);
                        if (!reader.IsDBNull(17)) myJob.v2 = reader.GetInt32(17);
                        if (!reader.IsDBNull(18)) myJob.v3 = reader.GetInt32(18);
                        if (!reader.IsDBNull(19)) myJob.v4 = reader.GetInt32(19);
                        if (!reader.IsDBNull(20)) myJob.v5 = reader.GetInt32(20);
                        if (!reader.IsDBNull(21)) myJob.v6 = reader.GetInt32(21);
                        if (!reader.IsDBNull(22)) myJob.v7 = reader.GetInt32(22);
                        if (!reader.IsDBNull(23)) myJob.v8 = reader.GetInt32(23);
                        LencodeJobs.Add(myJob);
                    }
                    reader.Close();
                    reader.Dispose();
                }
            }
            catch (Exception E)
            {
                TVT.AjouteDebug("chercheEncodeJobs error: " + E.Message);
            }
            finally
            {
                /// close the database connection
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        // l'état de la connection est actuellement ouvert
                        myConnection.Close();
                    myConnection.Dispose();
                    // la connection se ferme ici
                }
            }
            if (TVT.traceDuration)
            {
                int Tend = Environment.TickCount & Int32.MaxValue;
                TVT.AjouteDebug("chercheEncodeJobs: duration of SQL: " + (Tend - Tstart).ToString() + "ms");
            }
            return LencodeJobs;
        }
        /// <summary>
        /// Opens a journal entry: inserts a JournalModif row for this machine, item and type with
        /// lockDate set to now and done 0. Returns the row's identity counter, which
        /// finChangementPourMediaItem takes as compteurJournalModif to close that row. Returns 0
        /// when anything fails.
        /// </summary>
        public int signaleChangementPourMediaItem(int IDMachine, int numID, int type, string user)
        {
            switch (TVT.typeDB)
            {
                case 1:
                    return signaleChangementPourMediaItemCE(IDMachine, numID, type, user);
                case 2:
                    return signaleChangementPourMediaItemSQL(IDMachine, numID, type, user);
            }
            int identity = 0;
            OleDbConnection myConnection = null;
            int Tstart = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new OleDbConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string myQuery = "";
                    // Uses second precision, unlike createNewJob, so unlockDate comparisons
                    // against a DateTime in the journal readers work to the second.
                    string DateC = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    myQuery = "INSERT INTO JournalModif([IDMachine],[type],[numID],[lockDate],[done],[user]) VALUES (";
                    myQuery += "'" + IDMachine.ToString() + "',";
                    myQuery += "'" + type.ToString() + "',";
                    myQuery += "'" + numID.ToString() + "',";
                    myQuery += "#" + DateC + "#,";
                    myQuery += "'0',";
                    myQuery += "?);";
                    OleDbCommand myCommand = new OleDbCommand(myQuery);
                    // A null user is stored as an empty string, and the value is bound to the
                    // single ? placeholder.
                    if (user == null)
                        myCommand.Parameters.Add(new OleDbParameter("@user", OleDbType.Char, 255)).Value = "";
                    else
                        myCommand.Parameters.Add(new OleDbParameter("@user", OleDbType.Char, 255)).Value = user;
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    // @@Identity returns the last identity generated on this connection. It must
                    // therefore run on the same open connection right after the insert, before the
                    // connection is closed.
                    string sqlidentity = "Select @@Identity";
                    myCommand.CommandText = sqlidentity;
                    // The cast needs the provider to return an Int32. Any other type throws, the
                    // exception is caught, and 0 is returned.
                    identity = (int)myCommand.ExecuteScalar();
                    myCommand.Dispose();
                }
            }
            catch (Exception E)
            {
                TVT.AjouteDebug("signaleChangementPourMediaItem error: " + E.Message);
            }
            finally
            {
                /// close the database connection
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        // l'état de la connection est actuellement ouvert
                        myConnection.Close();
                    myConnection.Dispose();
                    // la connection se ferme ici
                }
            }
            if (TVT.traceDuration)
            {
                int Tend = Environment.TickCount & Int32.MaxValue;
                TVT.AjouteDebug("signaleChangementPourMediaItem: duration of SQL: " + (Tend - Tstart).ToString() + "ms");
            }
            return identity;
        }
        /// <summary>
        /// Deletes every JournalModif row for this numID and type, whichever machine wrote it and
        /// whether or not it is done.
        /// </summary>
        public void cleanJournalModif(int numID, int type)
        {
            switch (TVT.typeDB)
            {
                case 1:
                    cleanJournalModifCE(numID, type);
                    return;
                case 2:
                    cleanJournalModifSQL(numID, type);
                    return;
            }
            OleDbConnection myConnection = null;
            int Tstart = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new OleDbConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string myQuery = "";
                    myQuery = "DELETE * FROM JournalModif WHERE (((JournalModif.numID)=" + numID.ToString() + ") AND ((JournalModif.type)=" + type.ToString() + "));";
                    OleDbCommand myCommand = new OleDbCommand(myQuery);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception E)
            {
                TVT.AjouteDebug("cleanJournalModif error: " + E.Message);
            }
            finally
            {
                /// close the database connection
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        // l'état de la connection est actuellement ouvert
                        myConnection.Close();
                    myConnection.Dispose();
                    // la connection se ferme ici
                }
            }
            if (TVT.traceDuration)
            {
                int Tend = Environment.TickCount & Int32.MaxValue;
                TVT.AjouteDebug("cleanJournalModif: duration of SQL: " + (Tend - Tstart).ToString() + "ms");
            }
        }
        /// <summary>
        /// Closes a journal entry. With compteurJournalModif 0 it inserts a row that is already
        /// complete: lockDate and unlockDate are both now, and done is as given. Otherwise it
        /// updates the row with that counter. The user argument is passed to the other backends but
        /// is not written here.
        /// </summary>
        public void finChangementPourMediaItem(int compteurJournalModif,int done,int IDMachine, int numID, int type, string user)
        {
            switch (TVT.typeDB)
            {
                case 1:
                    finChangementPourMediaItemCE(compteurJournalModif, done, IDMachine, numID, type, user);
                    return;
                case 2:
                    finChangementPourMediaItemSQL(compteurJournalModif, done, IDMachine, numID, type,user);
                    return;
            }
            OleDbConnection myConnection = null;
            int Tstart = Environment.TickCount & Int32.MaxValue;
            // Declared outside the try block so the catch block can log the statement that failed.
            string myQuery = "";
            try
            {
                myConnection = new OleDbConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string DateC = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    // For example, 0 inserts a finished row for IDMachine, while 42 sets
                    // unlockDate and done on the row whose compteur is 42.
                    if (compteurJournalModif == 0)
                    {
                        myQuery = "INSERT INTO JournalModif([IDMachine],[type],[numID],[lockDate],[unlockDate],[done]) VALUES (";
                        myQuery += "'" + IDMachine.ToString() + "',";
                        myQuery += "'" + type.ToString() + "',";
                        myQuery += "'" + numID.ToString() + "',";
                        myQuery += "#" + DateC + "#,";
                        myQuery += "#" + DateC + "#,";
                        myQuery += "'" + done.ToString() + "');";
                    }
                    else
                    {
                        myQuery = "UPDATE JournalModif SET";
                        myQuery += " JournalModif.[unlockDate]=#" + DateC + "#,JournalModif.[done]='"+done.ToString()+"'";
                        // If no row has this counter, the UPDATE changes nothing and raises no
                        // error.
                        myQuery += " WHERE ((JournalModif.compteur)=" + compteurJournalModif.ToString() + ");";
                    }
                    OleDbCommand myCommand = new OleDbCommand(myQuery);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception E)
            {
                TVT.AjouteDebug("finChangementPourMediaItem myQuery: " + myQuery);
                TVT.AjouteDebug("finChangementPourMediaItem error: " + E.Message);
            }
            finally
            {
                /// close the database connection
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        // l'état de la connection est actuellement ouvert
                        myConnection.Close();
                    myConnection.Dispose();
                    // la connection se ferme ici
                }
            }
            if (TVT.traceDuration)
            {
                int Tend = Environment.TickCount & Int32.MaxValue;
                TVT.AjouteDebug("finChangementPourMediaItem: duration of SQL: " + (Tend - Tstart).ToString() + "ms");
            }
            return;
        }
        /// <summary>
        /// Checks whether another machine holds or has changed this item. Returns the user of the
        /// first matching row, "changed" when that row has done 1, or an empty string when there is
        /// no match or an error occurs.
        /// </summary>
        public string verifieChangementPourMediaItem(int IDMachine, int numID, int type,DateTime dt)
        {
            switch (TVT.typeDB)
            {
                case 1:
                    return verifieChangementPourMediaItemCE(IDMachine, numID, type, dt);
                case 2:
                    return verifieChangementPourMediaItemSQL(IDMachine, numID, type, dt);
            }
            string user = "";
            OleDbConnection myConnection = null;
            int Tstart = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new OleDbConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string myQuery = "";
                    myQuery = "SELECT JournalModif.[user],JournalModif.[done] FROM JournalModif WHERE (";
                    myQuery += "((JournalModif.[IDMachine])<>" + IDMachine.ToString() + ") AND ";
                    myQuery += "((JournalModif.[type])=" + type.ToString() + ") AND ";
					myQuery += "((JournalModif.[numID])=" + numID.ToString() + ") AND ";
                    // The done = 0 and unlockDate > dt branches are grouped, so both stay limited
                    // to this item, type and other machines.
                    // Only the first row read is used.
                    myQuery += "(((JournalModif.[done])=0) OR ";
					// dt is formatted to the second, matching the way the journal writers store
					// unlockDate.
					string DateS=dt.ToString("yyyy-MM-dd HH:mm:ss");
                    myQuery += "(((JournalModif.[unlockDate])>#" + DateS + "#) AND ((JournalModif.[done])=1)) ));";
                    OleDbCommand myCommand = new OleDbCommand(myQuery);
                    myCommand.Connection = myConnection;
                    OleDbDataReader reader = myCommand.ExecuteReader();
                    // With no ORDER BY, when both an open row and a finished row match, the result
                    // depends on which one the provider returns first.
                    if (reader.Read())
                    {
                        user = reader["user"].ToString();
                        string user2 = reader["done"].ToString();
                        // Only a done value that parses to 1 turns the answer into "changed". An
                        // open row (done 0) returns its user text, which may be empty.
                        int userI = myIntParse(user2);
                        if(userI==1)
                            user = "changed";
                    }
                    reader.Close();
                    reader.Dispose();
                }
            }
            catch (Exception E)
            {
                TVT.AjouteDebug("signaleChangementPourMediaItem error: " + E.Message);
            }
            finally
            {
                /// close the database connection
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        // l'état de la connection est actuellement ouvert
                        myConnection.Close();
                    myConnection.Dispose();
                    // la connection se ferme ici
                }
            }
            if (TVT.traceDuration)
            {
                int Tend = Environment.TickCount & Int32.MaxValue;
                TVT.AjouteDebug("verifieChangementPourMediaItem: duration of SQL: " + (Tend - Tstart).ToString() + "ms");
            }
            return user;
        }
        /// <summary>
        /// Returns true as soon as one JournalModif row exists from another machine with a type
        /// other than 1 and an unlockDate later than dt. Rows still open have no unlockDate set,
        /// and the comparison does not match them. Errors return false. This method logs no
        /// duration.
        /// </summary>
        public bool chercheChangementsBool(int IDMachine, DateTime dt)
        {
            switch (TVT.typeDB)
            {
                case 1:
                    return chercheChangementsBoolCE(IDMachine, dt);
                case 2:
                    return chercheChangementsBoolSQL(IDMachine, dt);
            }
            bool res = false;
            OleDbConnection myConnection = null;
            try
            {
                myConnection = new OleDbConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string myQuery = "";
                    myQuery = "SELECT DISTINCT JournalModif.[type],JournalModif.[numID] FROM JournalModif WHERE (";
                    myQuery += "((JournalModif.[IDMachine])<>" + IDMachine.ToString() + ") AND ";
                    myQuery += "((JournalModif.[type])<>1) AND ";
                    string DateS = dt.ToString("yyyy-MM-dd HH:mm:ss");
                    myQuery += "((JournalModif.[unlockDate])>#" + DateS + "#));";
                    OleDbCommand myCommand = new OleDbCommand(myQuery);
                    myCommand.Connection = myConnection;
                    OleDbDataReader reader = myCommand.ExecuteReader();
                    // Only the first row is checked, so DISTINCT has no effect on the boolean
                    // result.
                    if (reader.Read())
                    {
                        res = true;
                    }
                    reader.Close();
                    reader.Dispose();
                }
            }
            catch (Exception E)
            {
                TVT.AjouteDebug("signaleChangementPourMediaItem error: " + E.Message);
            }
            finally
            {
                /// close the database connection
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        // l'état de la connection est actuellement ouvert
                        myConnection.Close();
                    myConnection.Dispose();
                    // la connection se ferme ici
                }
            }
            return res;
        }
        /// <summary>
        /// Uses the same filter as chercheChangementsBool but returns each distinct triple of type,
        /// numID and IDMachine. The same item changed by two other machines therefore appears
        /// twice. Returns null when there are no rows or an exception occurs before the first row.
        /// </summary>
        public List<changementsBase> chercheChangements(int IDMachine, DateTime dt)
        {
            switch (TVT.typeDB)
            {
                case 1:
                    return chercheChangementsCE(IDMachine, dt);
                case 2:
                    return chercheChangementsSQL(IDMachine, dt);
            }
            List<changementsBase> myCB = null;
            OleDbConnection myConnection = null;
            int Tstart = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new OleDbConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string myQuery = "";
                    myQuery = "SELECT DISTINCT JournalModif.[type],JournalModif.[numID],JournalModif.[IDMachine] FROM JournalModif WHERE (";
                    myQuery += "((JournalModif.[IDMachine])<>" + IDMachine.ToString() + ") AND ";
                    myQuery += "((JournalModif.[type])<>1) AND ";
                    string DateS = dt.ToString("yyyy-MM-dd HH:mm:ss");
                    myQuery += "((JournalModif.[unlockDate])>#" + DateS + "#));";
                    OleDbCommand myCommand = new OleDbCommand(myQuery);
                    myCommand.Connection = myConnection;
                    OleDbDataReader reader = myCommand.ExecuteReader();
                    while (reader.Read())
                    {
                        if (myCB == null)
                            myCB = new List<changementsBase>();
                        changementsBase myCS =new changementsBase();
                        // Columns are read by name as text and converted with myIntParse, so the
                        // code does not depend on the provider's numeric column types.
                        string Stype=reader["type"].ToString();
                        string SnumID=reader["numID"].ToString();
                        string SIDMachine=reader["IDMachine"].ToString();
                        myCS.type=myIntParse(Stype);
                        myCS.id=myIntParse(SnumID);
                        myCS.IDMachine=myIntParse(SIDMachine);
                        myCB.Add(myCS);
                    }
                    reader.Close();
                }
            }
            catch (Exception E)
            {
                TVT.AjouteDebug("signaleChangementPourMediaItem error: " + E.Message);
            }
            finally
            {
                /// close the database connection
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        // l'état de la connection est actuellement ouvert
                        myConnection.Close();
                    myConnection.Dispose();
                    // la connection se ferme ici
                }
            }
            if (TVT.traceDuration)
            {
                int Tend = Environment.TickCount & Int32.MaxValue;
                TVT.AjouteDebug("verifieChangementPourMediaItem: duration of SQL: " + (Tend - Tstart).ToString() + "ms");
            }
            return myCB;
        }
        /// <summary>
        /// Empties the Journal table and then JournalModif on one connection. If the first DELETE
        /// throws, control jumps to the catch block and JournalModif is left untouched.
        /// </summary>
        public void resetJournalModif()
        {
            switch (TVT.typeDB)
            {
                case 1:
                    resetJournalModifCE();
                    return;
                case 2:
                    resetJournalModifSQL();
                    return;
            }
            OleDbConnection myConnection = null;
            int Tstart = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new OleDbConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string myQuery = "";
                    myQuery = "DELETE * FROM Journal;";
                    OleDbCommand myCommand = new OleDbCommand(myQuery);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                    myQuery = "DELETE * FROM JournalModif;";
                    myCommand = new OleDbCommand(myQuery);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                }
            }
            catch (Exception E)
            {
                TVT.AjouteDebug("resetJournalModif error: " + E.Message);
            }
            finally
            {
                /// close the database connection
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        // l'état de la connection est actuellement ouvert
                        myConnection.Close();
                    myConnection.Dispose();
                    // la connection se ferme ici
                }
            }
            if (TVT.traceDuration)
            {
                int Tend = Environment.TickCount & Int32.MaxValue;
                TVT.AjouteDebug("resetJournalModif: duration of SQL: " + (Tend - Tstart).ToString() + "ms");
            }
        }
        /// <summary>
        /// Deletes every row of the Jobs table, including unfinished jobs, so createNewJob will
        /// queue a fresh job for any numID afterward.
        /// </summary>
        public void clearJobs()
        {
            switch (TVT.typeDB)
            {
                case 1:
                    clearJobsCE();
                    return;
                case 2:
                    clearJobsSQL();
                    return;
            }
            OleDbConnection myConnection = null;
            int Tstart = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new OleDbConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string myQuery = "";
                    myQuery = "DELETE * FROM Jobs;";
                    OleDbCommand myCommand = new OleDbCommand(myQuery);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception E)
            {
                TVT.AjouteDebug("clearJobs error: " + E.Message);
            }
            finally
            {
                /// close the database connection
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        // l'état de la connection est actuellement ouvert
                        myConnection.Close();
                    myConnection.Dispose();
                    // la connection se ferme ici
                }
            }
            if (TVT.traceDuration)
            {
                int Tend = Environment.TickCount & Int32.MaxValue;
                TVT.AjouteDebug("clearJobs: duration of SQL: " + (Tend - Tstart).ToString() + "ms");
            }
        }
    }
}
