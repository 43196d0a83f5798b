/*
 * Reads and writes descriptive data in a SQL Server database through SqlClient: categories, field
 * definitions, list definitions with their entries, and per-record values spread over the
 * RensString, RensMemo, RensNum and RensDate tables. The query methods open their own connection
 * from myConnectionStringRead. The top-level write methods open theirs from myConnectionString and
 * pass it by ref to per-row helpers, which let exceptions rise back to them. Every top-level
 * method closes and disposes its connection in a finally block, stores a caught exception's
 * message in error instead of throwing, and returns whatever it had built so far. When
 * TVT.traceDuration is set, elapsed milliseconds are logged through TVT.AjouteDebug after cleanup.
 */
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlServerCe;
using System.Resources;
using System.Data.SqlClient;
using System.Security.AccessControl;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Connection string for the write paths, saveModifRensCategorySQL and effectueModifsIDSQL;
        /// the per-row helpers never read it and work on the connection they are handed.
        /// </summary>
        public string myConnectionString = null;
        /// <summary>
        /// Connection string for the query methods, which only run SELECT statements on it.
        /// </summary>
        public string myConnectionStringRead = null;
        public string info = null;
        public int  ok = 0;
        /// <summary>
        /// Supplies messages, the debug log and the traceDuration flag. The methods read
        /// TVT.traceDuration outside their try blocks, so TVT must be set before any of them is
        /// called or a NullReferenceException escapes to the caller.
        /// </summary>
        private masterTVTClass TVT;

        //-------------------------------------------------------


        // Windows' kernel32 GetShortPathName, which Mono does not have: no 8.3 names here, so the short path is the path.
        public static int GetShortPathName(
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPTStr)] string path,
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPTStr)] System.Text.StringBuilder shortPath,
        int shortPathLength) { shortPath.Append(path); return path.Length; }

        /// <summary>
        /// Holds the message of the last exception caught by a top-level method. Nothing here
        /// resets it, so a message from an earlier failing call stays until something else clears
        /// it.
        /// </summary>
        public string error = null;
        //-------------------------------------------------------
        //-------------------------------------------------------
        //-------------------------------------------------------
        //-------------------SQL---------------------------------
        //-------------------------------------------------------
        //-------------------------------------------------------
        //-------------------------------------------------------
        public List<rensCategory> chercheCategorySQL(int maxC)
        {
            // Builds the category list in display order. It starts with a synthetic entry, then
            // adds up to maxC rows read in catNum order and rearranged by their first bufVX value,
            // which the sorting pass below uses as a slot number.
            List<rensCategory> res = new List<rensCategory>();
            SqlConnection myConnection = null;
            // Masking with Int32.MaxValue clears the sign bit, so the start tick stays
            // non-negative even after TickCount has wrapped to negative values. The end tick is
            // masked the same way so the two can be subtracted.
            int startTick = System.Environment.TickCount & Int32.MaxValue;

            // A maxC of 0, or any value of 46 or more, becomes 46. For example, 0 gives 46, 100
            // gives 46 and 10 stays 10. A negative maxC is left as it is, so the first row read
            // already meets cpt >= maxC and only one category is kept.
            if (maxC == 0 || maxC >= 46)
            {
                maxC = 46;

            }

            try
            {

                // The synthetic entry is added before the connection is opened, so it heads the
                // result even when the query fails. If getMessage itself throws, the catch leaves
                // res empty.
                rensCategory trc = new rensCategory();
                trc._compteur = -1;
                trc._catNum = 0;
                trc._catName = TVT.getMessage(88);
                res.Add(trc);

                // Holds the rows in read order until the sorting pass moves them into res. A
                // failure during the read therefore returns only the synthetic entry.
                List<rensCategory> tempString = new List<rensCategory>();

                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // The loop below maps the columns by position: 0 compteur, 1 catNum, 2
                    // catName, 3 catOrder, 4 catColor, then 5 to 14 into _bufVX[0..9]. The table's
                    // column order has to match this layout.
                    string query = "SELECT RensCategory.* FROM RensCategory ORDER BY RensCategory.catNum;";
                    SqlCommand myCommand = new SqlCommand(query);

                    myCommand.Connection = myConnection;
                    SqlDataReader MyReader = myCommand.ExecuteReader();
                   
                    int cpt = 0;
                    while (MyReader.Read())
                    {

                        // A NULL column leaves the default value of the new rensCategory. _bufVX
                        // has to exist with at least ten slots for indexes 0 to 9.
                        rensCategory rc = new rensCategory();
                        if (MyReader.IsDBNull(0) == false)
                        {
                            rc._compteur = MyReader.GetInt32(0);
                        }
                        if (MyReader.IsDBNull(1) == false)
                        {
                            rc._catNum = MyReader.GetInt32(1);
                        }
                        if (MyReader.IsDBNull(2) == false)
                        {
                            rc._catName = MyReader.GetString(2);
                        }
                        if (MyReader.IsDBNull(3) == false)
                        {
                            rc._catOrder = MyReader.GetInt32(3);
                        }
                        if (MyReader.IsDBNull(4) == false)
                        {
                            rc._catColor = MyReader.GetInt32(4);
                        }

                        if (MyReader.IsDBNull(5) == false)
                        {
                            rc._bufVX[0] = MyReader.GetInt32(5);
                        }
                        if (MyReader.IsDBNull(6) == false)
                        {
                            rc._bufVX[1] = MyReader.GetInt32(6);
                        }
                        if (MyReader.IsDBNull(7) == false)
                        {
                            rc._bufVX[2] = MyReader.GetInt32(7);
                        }
                        if (MyReader.IsDBNull(8) == false)
                        {
                            rc._bufVX[3] = MyReader.GetInt32(8);
                        }
                        if (MyReader.IsDBNull(9) == false)
                        {
                            rc._bufVX[4] = MyReader.GetInt32(9);
                        }
                        if (MyReader.IsDBNull(10) == false)
                        {
                            rc._bufVX[5] = MyReader.GetInt32(10);
                        }
                        if (MyReader.IsDBNull(11) == false)
                        {
                            rc._bufVX[6] = MyReader.GetInt32(11);
                        }
                        if (MyReader.IsDBNull(12) == false)
                        {
                            rc._bufVX[7] = MyReader.GetInt32(12);
                        }
                        if (MyReader.IsDBNull(13) == false)
                        {
                            rc._bufVX[8] = MyReader.GetInt32(13);
                        }
                        if (MyReader.IsDBNull(14) == false)
                        {
                            rc._bufVX[9] = MyReader.GetInt32(14);
                        }
                        // cpt is the 1-based position of the row just read. It drives both the
                        // slot fallback below and the maxC limit.
                        cpt++;
                        // A category whose first bufVX value is zero takes its 1-based read
                        // position as its slot value instead. For example, the third row read with
                        // bufVX[0] = 0 gets slot 3. A value above 46 is capped to 46, so it sorts
                        // after every lower slot value.
                        if (rc._bufVX[0] == 0)
                        {
                            rc._bufVX[0] = cpt;
                        }
                        else
                        if (rc._bufVX[0] > 46)
                        {
                            rc._bufVX[0] = 46;
                        }

                        tempString.Add(rc);
                        // The check comes after the Add, so exactly maxC rows are kept. With maxC
                        // 46 and 50 rows in the table, rows 47 to 50 are never read.
                        if (cpt >= maxC)
                        {
                            break;
                        }
                    }


                    // The reader has to be closed before the connection is closed in finally. If
                    // an exception interrupts the loop, the reader is left open and goes away with
                    // the connection.
                    MyReader.Close(); 
                    MyReader.Dispose();

                }
                // Sorting pass: slot values 0 to 46 are tried in turn, and each one moves only the
                // first category carrying that slot value into the result. Categories with a slot
                // value above 46, and any later duplicates of a slot value, stay in tempString and
                // are added afterwards in their catNum order. The RemoveAt is safe only because of
                // the break right after it, which stops the inner loop before it can skip an
                // index.
                for (int i = 0; i <= 46; i++)
                {
                    // Slot 0 never matches, because the read replaces a zero with cpt, which is at
                    // least 1. Example: three rows read with bufVX[0] values 3, 1 and 0. The third
                    // becomes 3 (cpt 3), pass 1 takes row two, pass 3 takes row one, and row three
                    // is left for the trailing loop. The result is synthetic, row two, row one,
                    // row three.
                    for (int j = 0; j < tempString.Count; j++)
                    {

                        if (tempString[j]._bufVX[0] == i)
                        {
                            res.Add(tempString[j]);
                            tempString.RemoveAt(j);
                            break;
                        }

                    }
                }
                // Any category with a negative slot value also ends up here, since no pass from 0
                // to 46 matches it.
                for (int j = 0; j < tempString.Count; j++)
                {
                    res.Add(tempString[j]);
                }

            }
            catch (Exception ex)
            {
                // Categories already moved into res stay there, so a failure during sorting
                // returns a partial list.
                error = ex.Message;
                

            }
            finally
            {
                // Close is called only on an open connection, because Open may have thrown before
                // the state changed. Dispose runs either way.
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            // The timing is taken after the finally block, so the logged duration includes closing
            // the connection.
            if (TVT.traceDuration == true)
            {

                int interval = (System.Environment.TickCount & Int32.MaxValue) - startTick;

                TVT.AjouteDebug("chercheCategory: duration of SQL: " + interval.ToString() + "ms");
            }
            return res;

        }
        //-------------------------------------------------------
        //-------------------------------------------------------
        //-------------------------------------------------------
        public void saveModifRensCategory1SQL(ref SqlConnection myConnection, rensCategory rc)
        {


            // Rewrites one RensCategory row, chosen by rc._compteur. catName goes in as a
            // parameter; catOrder, catColor and the ten bufVX values are written into the SQL text
            // as quoted literals. The caller supplies an already open connection and handles any
            // exception, since nothing is caught here.
            string q = "UPDATE RensCategory SET [catName]=@catName,[catOrder]='" +
                rc._catOrder + "',[catColor]='" +
                rc._catColor + "'";

            // Adds ten assignments, bufVX0 through bufVX9. For compteur 7 the statement ends with
            // ",[bufVX9]='<value>' WHERE (([compteur])=7);".
            for (int x = 0; x < 10; x++)
            {

                q = q + ",[bufVX" + x + "]='" + rc._bufVX[x] + "'";
            }



            q = q + " WHERE (([compteur])=" + rc._compteur + ");";

            // The full statement is logged before it runs, so the debug log keeps the text of an
            // update that then fails.
            TVT.AjouteDebug("update effectueModifsIDString:" + q);

            SqlCommand myCommand = new SqlCommand(q);

            // A null or empty name is stored as an empty string with size 255. Otherwise the size
            // is (length + 1) * 2: a five-character name gives taille 6 and size 12. For NVarChar
            // the size counts characters, so the value is never cut short.
            if (rc._catName == null || rc._catName == "")
            {

                myCommand.Parameters.Add("@catName", SqlDbType.NVarChar, 255).Value = "";
            }
            else
            {
                int taille = rc._catName.Length;
                taille++;
                myCommand.Parameters.Add("@catName", SqlDbType.NVarChar, taille * 2).Value = rc._catName;

            }



            // A compteur that matches no row, such as the synthetic entry's -1, updates nothing
            // and raises no error.
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();

        }
        //-------------------------------------------------------
        //-------------------------------------------------------
        //-------------------------------------------------------
        public void saveModifRensCategorySQL(List<rensCategory> rcl)
        {
            // Saves the categories in list order. Each one first gets bufVX[0] set to its 1-based
            // position, so the third item gets slot 3 and chercheCategorySQL reads them back in
            // this order. The caller's objects are changed in place.
            SqlConnection myConnection = null;
            // A null or empty list returns before any connection is opened.
            if (rcl == null || rcl.Count == 0)
            {
                return;
            }

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();



                    // All updates share one connection with no transaction. The first failing
                    // update ends the loop, earlier rows stay written, and error holds the
                    // message.
                    for (int i = 0; i<rcl.Count ; i++)
                    {
                        rcl[i]._bufVX[0] = i + 1;
                        saveModifRensCategory1SQL(ref myConnection, rcl[i]);

                    }


                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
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



        }

        //-------------------------------------------------------
        //-------------------------------------------------------
        //-------------------------------------------------------
        //-------------------------------------------------------
        //-------------------------------------------------------

        public List<Champs> chercheChampsSQL()
        {

            // Loads every field definition from RensFields, ordered by ordreChamp so that list
            // position follows the field order. On failure it returns the rows read before the
            // exception, with the message in error.
            List<Champs> res = new List<Champs>();
            

            SqlConnection myConnection = null;
            int startTick = System.Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string query = "SELECT RensFields.* FROM RensFields ORDER BY RensFields.ordreChamp;";
                    SqlCommand myCommand = new SqlCommand(query);

                    myCommand.Connection = myConnection;
                    SqlDataReader MyReader = myCommand.ExecuteReader();

                    while (MyReader.Read())
                    {

                        // Columns are mapped by position 0 to 9. A NULL column leaves the default
                        // of the new Champs. Column 9 is read as a string into paramSEI.
                        Champs c = new Champs();

                        if (MyReader.IsDBNull(0) == false)
                        {
                            c._CompteurNomsChamps = MyReader.GetInt32(0);
                        }
                        if (MyReader.IsDBNull(1) == false)
                        {
                            c._typeChamp = MyReader.GetInt32(1);
                        }
                        if (MyReader.IsDBNull(2) == false)
                        {
                            c._ordreChamp = MyReader.GetInt32(2);
                        }
                        if (MyReader.IsDBNull(3) == false)
                        {
                            c._descriptionChamp = MyReader.GetString(3);
                        }
                        if (MyReader.IsDBNull(4) == false)
                        {
                            c._nomChamp = MyReader.GetString(4);
                        }
                        if (MyReader.IsDBNull(5) == false)
                        {
                            c._recherche = MyReader.GetInt32(5);
                        }
                        if (MyReader.IsDBNull(6) == false)
                        {
                            c._dupliquer = MyReader.GetInt32(6);
                        }

                        if (MyReader.IsDBNull(7) == false)
                        {
                            c._typeCategorieID = MyReader.GetInt32(7);
                        }
                        if (MyReader.IsDBNull(8) == false)
                        {
                            c._format = MyReader.GetInt32(8);
                        }
                        if (MyReader.IsDBNull(9) == false)
                        {
                            c.paramSEI = MyReader.GetString(9);
                        }

                        res.Add(c);
                    }
                    MyReader.Close(); 
                    MyReader.Dispose();

                }

            }
            catch (Exception ex)
            {
                error = ex.Message;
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

            if (TVT.traceDuration == true)
            {

                int interval = (System.Environment.TickCount & Int32.MaxValue) - startTick;
                TVT.AjouteDebug("chercheChamps: duration of SQL: " + interval.ToString() + "ms");
            }


            return res;

        }
        //-------------------------------------------------------
        //-------------------------------------------------------
        //-------------------------------------------------------
        //-------------------------------------------------------
        //-------------------------------------------------------

        public List<RensListeDef> chercheListesSQL()
        {

            // Works in two phases on one connection. It first reads every RensListeDef row, then
            // runs a second query for each definition to fill its _m_RensListe with the matching
            // RensListeTable rows.
            List<RensListeDef> res = new List<RensListeDef>();
           

            SqlConnection myConnection = null;
            int startTick = System.Environment.TickCount & Int32.MaxValue;
            string query;
            SqlCommand myCommand;
            SqlDataReader myReader;

            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // There is no ORDER BY here, so the definitions come back in whatever order
                    // the server returns them.
                    query = "SELECT RensListeDef.* FROM RensListeDef;";

                    myCommand = new SqlCommand(query);

                    myCommand.Connection = myConnection;
                    myReader = myCommand.ExecuteReader();


                    while (myReader.Read())
                    {

                        RensListeDef rl = new RensListeDef();

                        if (myReader.IsDBNull(0) == false)
                        {
                            rl._compteurLRD = myReader.GetInt32(0);
                        }
                        if (myReader.IsDBNull(1) == false)
                        {
                            rl._categorie = myReader.GetInt32(1);
                        }
                        if (myReader.IsDBNull(2) == false)
                        {
                            rl._type = myReader.GetInt32(2);
                        }
                        if (myReader.IsDBNull(3) == false)
                        {
                            rl._classement = myReader.GetInt32(3);
                        }
                        if (myReader.IsDBNull(4) == false)
                        {
                            rl._designation = myReader.GetString(4);
                        }
                        if (myReader.IsDBNull(5) == false)
                        {
                            rl._defaultValue = myReader.GetInt32(5);
                        }

                        res.Add(rl);
                    }
                    // The first reader is closed before the per-list queries start, because an
                    // ordinary SqlConnection allows only one open reader at a time.
                    myReader.Close();
                    myReader.Dispose();

                }

                //initialise les listes du LRD
                

                for (int i = 0; i < res.Count; i++)
                {

                    // Choice of sort order: type 2 with a nonzero classement sorts its entries by
                    // ordre; type 2 with classement 0, and every other type, sort by Nom. For
                    // example, type 2 with classement 1 uses ordre, while type 1 with classement 1
                    // uses Nom.
                    RensListeDef rl = res[i];
                    int id = rl._compteurLRD;
                    switch (rl._type)
                    {
                        case 2:
                            if (rl._classement != 0)
                            {
                                // The definition's _compteurLRD is the numeroListe value that its
                                // entries carry.
                                query = "SELECT RensListeTable.* FROM RensListeTable WHERE (((RensListeTable.numeroListe)=" + id.ToString() + ")) ORDER BY RensListeTable.ordre;";
                            }
                            else
                            {
                                query = "SELECT RensListeTable.* FROM RensListeTable WHERE (((RensListeTable.numeroListe)=" + id.ToString() + ")) ORDER BY RensListeTable.Nom;";
                            }
                            break;
                        default:
                            query = "SELECT RensListeTable.* FROM RensListeTable WHERE (((RensListeTable.numeroListe)=" + id.ToString() + ")) ORDER BY RensListeTable.Nom;";
                            break;

                    }


                    // The query, command and reader variables are reused on each pass. Each reader
                    // is closed at the end of its pass so the next ExecuteReader can run.
                    myCommand = new SqlCommand(query);

                    myCommand.Connection = myConnection;
                    myReader = myCommand.ExecuteReader();


                    while (myReader.Read())
                    {

                        // Columns 0 to 3 map to _compteur, _numeroListe, _ordre and _Nom. A NULL
                        // column leaves the default of the new RensListe.
                        RensListe rle = new RensListe();
                        if (myReader.IsDBNull(0) == false)
                        {
                            rle._compteur = myReader.GetInt32(0);
                        }
                        if (myReader.IsDBNull(1) == false)
                        {
                            rle._numeroListe = myReader.GetInt32(1);
                        }
                        if (myReader.IsDBNull(2) == false)
                        {
                            rle._ordre = myReader.GetInt32(2);
                        }
                        if (myReader.IsDBNull(3) == false)
                        {
                            rle._Nom = myReader.GetString(3);
                        }
                      
                            // Entries are appended to a list the definition must already have
                            // created, since nothing here allocates _m_RensListe.
                            rl._m_RensListe.Add( rle);

                    }
                    myReader.Close();
                    myReader.Dispose();



                }
            




            }
            catch (Exception ex)
            {
                // If a per-list query fails, every definition is still returned, but the lists
                // from the failing one onward stay unfilled.
                error = ex.Message;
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

            if (TVT.traceDuration == true)
            {

                int interval = (System.Environment.TickCount & Int32.MaxValue) - startTick;
                TVT.AjouteDebug("chercheListes: duration of SQL: " + interval.ToString() + "ms");
            }


            return res;

        }
        //-------------------------------------------------------
        //-------------------------------------------------------
        //-------------------------------------------------------
        //-------------------------------------------------------
        //-------------------------------------------------------

        public List<RensListe> reloadListeSQL(int compteurLRD,int type, int classement)
        {
            // Reloads the entries of one list, using the same ordering rule as chercheListesSQL.
            // res is created only when the first row arrives, so the method returns null, not an
            // empty list, when no row matches or when the query fails. Callers must check for
            // null.
            List<RensListe> res =null;


            SqlConnection myConnection = null;
            int startTick = System.Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                   
                    int id = compteurLRD;

                    string query;
                    switch (type)
                    {
                        case 2:
                            if (classement != 0)
                            {
                                query = "SELECT RensListeTable.* FROM RensListeTable WHERE (((RensListeTable.numeroListe)=" + id.ToString() + ")) ORDER BY RensListeTable.ordre;";
                            }
                            else
                            {
                                query = "SELECT RensListeTable.* FROM RensListeTable WHERE (((RensListeTable.numeroListe)=" + id.ToString() + ")) ORDER BY RensListeTable.Nom;";
                            }
                            break;
                        default:
                            query = "SELECT RensListeTable.* FROM RensListeTable WHERE (((RensListeTable.numeroListe)=" + id.ToString() + ")) ORDER BY RensListeTable.Nom;";
                            break;

                    }


                    SqlCommand myCommand = new SqlCommand(query);

                    myCommand.Connection = myConnection;
                    SqlDataReader myReader = myCommand.ExecuteReader();


                    while (myReader.Read())
                    {

                        RensListe rle = new RensListe();
                        if (myReader.IsDBNull(0) == false)
                        {
                            rle._compteur = myReader.GetInt32(0);
                        }
                        if (myReader.IsDBNull(1) == false)
                        {
                            rle._numeroListe = myReader.GetInt32(1);
                        }
                        if (myReader.IsDBNull(2) == false)
                        {
                            rle._ordre = myReader.GetInt32(2);
                        }
                        if (myReader.IsDBNull(3) == false)
                        {
                            rle._Nom = myReader.GetString(3);
                        }

                        // Lazy creation is what makes zero matching rows come back as null.
                        if (res == null)
                        {
                            res = new List<RensListe>();
                        }
                        res.Add(rle);

                    }
                    myReader.Close();
                    myReader.Dispose();

                }

            }
            catch (Exception ex)
            {
                error = ex.Message;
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

            if (TVT.traceDuration == true)
            {

                int interval = (System.Environment.TickCount & Int32.MaxValue) - startTick;
                // This log line carries the same label as chercheListesSQL, so the two methods'
                // timings cannot be told apart in the log.
                TVT.AjouteDebug("chercheListes: duration of SQL: " + interval.ToString() + "ms");
            }


            return res;

        }
        //-------------------------------------------------------
        //-------------------------------------------------------
        //-------------------------------------------------------
        public IDRens chargeIDSQL(int numIDRens, string realName)
        {
            // Loads record numIDRens from four tables in a fixed order: RensString, RensMemo,
            // RensNum, then RensDate. Every row is appended to res._lid as an IDRensItem with
            // _mode 1. String and memo rows both fill _rensString, while numeric and date rows
            // fill _rensNum and _rensDate. After the four reads it hands the object to
            // chargeIDInfosFile together with realName.
            IDRens res = new IDRens();
            // The id and name are set before any query runs, so even a failed load returns an
            // object that carries them.
            res._numIDRens = numIDRens;
            res._realName = realName;

            SqlConnection myConnection = null;
            int startTick = System.Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string query = "SELECT RensString.* FROM RensString WHERE (RensString.numID=" + numIDRens.ToString() + ");";

                    SqlCommand myCommand = new SqlCommand(query);

                    myCommand.Connection = myConnection;
                    SqlDataReader myReader = myCommand.ExecuteReader();


                    // Columns 0 to 2 give the item id, the record id and the field number. Column
                    // 3 holds the value, read here as a string.
                    while (myReader.Read())
                    {

                        IDRensItem ir = new IDRensItem();

                        if (myReader.IsDBNull(0) == false)
                        {
                            ir._numIDRensItem = myReader.GetInt32(0);
                        }
                        if (myReader.IsDBNull(1) == false)
                        {
                            ir._numIDRens = myReader.GetInt32(1);
                        }
                        if (myReader.IsDBNull(2) == false)
                        {
                            ir._numeroChamp = myReader.GetInt32(2);
                        }
                        if (myReader.IsDBNull(3) == false)
                        {
                            ir._rensString = myReader.GetString(3);
                        }

                        ir._mode = 1;

                        res._lid.Add(ir);
                    }
                    // Each reader is closed before the next ExecuteReader on the same connection.
                    // Without that, the next query would fail on an open reader.
                    myReader.Close();

                    query = "SELECT RensMemo.* FROM RensMemo WHERE (RensMemo.numID=" + numIDRens.ToString() + ");";

                    myCommand = new SqlCommand(query);

                    myCommand.Connection = myConnection;
                    myReader = myCommand.ExecuteReader();


                    while (myReader.Read())
                    {

                        IDRensItem ir = new IDRensItem();

                        if (myReader.IsDBNull(0) == false)
                        {
                            ir._numIDRensItem = myReader.GetInt32(0);
                        }
                        if (myReader.IsDBNull(1) == false)
                        {
                            ir._numIDRens = myReader.GetInt32(1);
                        }
                        if (myReader.IsDBNull(2) == false)
                        {
                            ir._numeroChamp = myReader.GetInt32(2);
                        }
                        if (myReader.IsDBNull(3) == false)
                        {
                            ir._rensString = myReader.GetString(3);
                        }

                        ir._mode = 1;

                        res._lid.Add(ir);
                    }
                    myReader.Close();

                    query = "SELECT RensNum.* FROM RensNum WHERE (RensNum.numID=" + numIDRens.ToString() + ");";

                    myCommand = new SqlCommand(query);

                    myCommand.Connection = myConnection;
                    myReader = myCommand.ExecuteReader();


                    while (myReader.Read())
                    {

                        IDRensItem ir = new IDRensItem();

                        if (myReader.IsDBNull(0) == false)
                        {
                            ir._numIDRensItem = myReader.GetInt32(0);
                        }
                        if (myReader.IsDBNull(1) == false)
                        {
                            ir._numIDRens = myReader.GetInt32(1);
                        }
                        if (myReader.IsDBNull(2) == false)
                        {
                            ir._numeroChamp = myReader.GetInt32(2);
                        }
                        if (myReader.IsDBNull(3) == false)
                        {
                            // Numeric rows read column 3 as an Int32 into _rensNum, so the column
                            // must hold a 32-bit integer.
                            ir._rensNum = myReader.GetInt32(3);
                        }

                        ir._mode = 1;

                        res._lid.Add(ir);
                    }
                    myReader.Close();

                    myReader.Dispose();

                    query = "SELECT RensDate.* FROM RensDate WHERE (RensDate.numID=" + numIDRens.ToString() + ");";


                    myCommand = new SqlCommand(query);

                    myCommand.Connection = myConnection;
                    myReader = myCommand.ExecuteReader();

                    while (myReader.Read())
                    {



                        IDRensItem ir = new IDRensItem();

                        if (myReader.IsDBNull(0) == false)
                        {
                            ir._numIDRensItem = myReader.GetInt32(0);
                        }
                        if (myReader.IsDBNull(1) == false)
                        {
                            ir._numIDRens = myReader.GetInt32(1);
                        }
                        if (myReader.IsDBNull(2) == false)
                        {
                            ir._numeroChamp = myReader.GetInt32(2);
                        }
                        if (myReader.IsDBNull(3) == false)
                        {
                            // Date rows read column 3 with GetDateTime into _rensDate.
                            ir._rensDate = myReader.GetDateTime(3);
                        }


                        ir._mode = 1;

                        res._lid.Add(ir);
                    }
                    myReader.Close();
                    myReader.Dispose();

                    // Runs only when all four queries succeed. An exception in any of them skips
                    // this call, and the items read so far stay in _lid.
                    chargeIDInfosFile(res, realName);
                } 

            }
            catch (Exception ex)
            {
                // On failure, the returned IDRens holds the items from the tables read before the
                // exception.
                error = ex.Message;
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
            if (TVT.traceDuration == true)
            {

                int interval = (System.Environment.TickCount & Int32.MaxValue) - startTick;

                TVT.AjouteDebug("chargeID: duration of SQL: " + interval.ToString() + "ms");
            }

            return res;

        }
        //-------------------------------------------------------
        //-------------------------------------------------------
        //-------------------------------------------------------
        public void effectueModifsIDStringSQL(ref SqlConnection myConnection, valiseAModifIDLigne vl, ref valiseAModifRes res)
        {
            // Applies one change line to RensString according to vl.commande: 1 deletes the row
            // whose CompteurRens is numIDRensItem, 2 replaces its datas, and 3 inserts a new row
            // for numID and numeroChamp. Any other command does nothing. Exceptions go up to
            // effectueModifsIDSQL, which stops the batch.
            string query;
            SqlCommand myCommand;
            int taille;
            valiseAModifResLigne vrs;
            int compteur;

            switch (vl.commande)
            {
                case 1:
                    query = "DELETE FROM RensString WHERE ((CompteurRens)=" + vl.numIDRensItem + ");";
                    
                    myCommand = new SqlCommand(query);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    break;

                case 2:
                    query = "UPDATE RensString SET [datas]=@datas WHERE (([CompteurRens])=" + vl.numIDRensItem + ");";


                    TVT.AjouteDebug("update effectueModifsIDString:" + query);

                    myCommand = new SqlCommand(query);
                    // Same sizing rule as for category names: empty text gets size 255, otherwise
                    // (length + 1) * 2 characters.
                    if (vl.str == null || vl.str == "")
                    {

                        myCommand.Parameters.Add("@datas", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                      taille = vl.str.Length;
                        taille++;
                        myCommand.Parameters.Add("@datas", SqlDbType.NVarChar, taille * 2).Value = vl.str;

                    }
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    break;
                case 3:
                    query = "INSERT INTO RensString([datas],[numId],[numeroChamp]) VALUES (@datas,";

                    // numID and numeroChamp are written into the statement text as quoted
                    // literals, while the text value goes through @datas.
                    query = query + "'" + vl.numID + "',";
                    query = query + "'" + vl.numeroChamp + "');";

                    TVT.AjouteDebug("ajoute effectueModifsIDString:" + query);

                    myCommand = new SqlCommand(query);
                    if (vl.str == null || vl.str == "")
                    {

                        myCommand.Parameters.Add("@datas", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        taille = vl.str.Length;
                        taille++;
                        myCommand.Parameters.Add("@datas", SqlDbType.NVarChar, taille * 2).Value = vl.str;

                    }
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();


                    // The command object is reused with its @datas parameter still attached, which
                    // the new text does not use. The identity query has to run on the same
                    // connection right after the insert, because @@Identity reports the last
                    // identity value generated in that session.
                    query = "Select @@Identity";
                    myCommand.CommandText = query;

                    compteur = Convert.ToInt32(myCommand.ExecuteScalar());

                    vrs = new valiseAModifResLigne();
                    // The pair records where the caller holds this line and the identity of the
                    // new row, so the caller can attach the stored id to its item. Only inserts
                    // add an entry.
                    vrs.placeDansLID = vl.placeDansLID;
                    vrs.compteur = compteur;
                    res.ligne.Add(vrs);

                    break;
            }
        }
        //-------------------------------------------------------
        //-------------------------------------------------------
        //-------------------------------------------------------
        public void effectueModifsIDMemoSQL(ref SqlConnection myConnection, valiseAModifIDLigne vl, ref valiseAModifRes res)
        {
            // Same three commands as the string helper, applied to RensMemo: the key column is
            // compteur and the text goes into val through the @val parameter. The debug lines
            // reuse the string helper's labels.
            string query;
            SqlCommand myCommand;
            int taille;
            valiseAModifResLigne vrs;
            int compteur;

            switch (vl.commande)
            {
                case 1://supression
                    query = "DELETE FROM RensMemo WHERE ((compteur)=" + vl.numIDRensItem + ");";
                    myCommand = new SqlCommand(query);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    break;

                case 2://modif

                    query = "UPDATE RensMemo SET [val]=@val WHERE (([compteur])=" + vl.numIDRensItem + ");";


                    TVT.AjouteDebug("update effectueModifsIDString:" + query);

                    myCommand = new SqlCommand(query);
                    // Same sizing rule: empty text gets size 255, otherwise (length + 1) * 2
                    // characters.
                    if (vl.str == null || vl.str == "")
                    {

                        myCommand.Parameters.Add("@val", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                taille = vl.str.Length;
                        taille++;
                        myCommand.Parameters.Add("@val", SqlDbType.NVarChar, taille * 2).Value = vl.str;

                    }
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    break;
                case 3://ajout
                    query = "INSERT INTO RensMemo([val],[numId],[numeroChamp]) VALUES (@val,";

                    query = query + "'" + vl.numID + "',";
                    query = query + "'" + vl.numeroChamp + "');";

                    TVT.AjouteDebug("ajoute effectueModifsIDString:" + query);

                    myCommand = new SqlCommand(query);
                    if (vl.str == null || vl.str == "")
                    {

                        myCommand.Parameters.Add("@val", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        taille = vl.str.Length;
                        taille++;
                        myCommand.Parameters.Add("@val", SqlDbType.NVarChar, taille * 2).Value = vl.str;

                    }
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();


                    // As in the string helper, the identity is read on the same connection
                    // straight after the insert.
                    query = "Select @@Identity";
                    myCommand.CommandText = query;

                    compteur = Convert.ToInt32(myCommand.ExecuteScalar());

                    vrs = new valiseAModifResLigne();
                    vrs.placeDansLID = vl.placeDansLID;
                    vrs.compteur = compteur;
                    res.ligne.Add(vrs);
                    break;
            }
        }
        //-------------------------------------------------------
        //-------------------------------------------------------
        //-------------------------------------------------------
        public void effectueModifsIDNumSQL(ref SqlConnection myConnection, valiseAModifIDLigne vl, ref valiseAModifRes res)
        {
            // Applies one change line to RensNum, keyed by CompteurRensNum. Unlike the text
            // helpers, there is no parameter: vl.num is written into the SQL text as a quoted
            // literal for both update and insert.
            string query;
            SqlCommand myCommand;
            valiseAModifResLigne vrs;
            int compteur;
            switch (vl.commande)
            {
                case 1:
                    query = "DELETE FROM RensNum WHERE ((CompteurRensNum)=" + vl.numIDRensItem + ");";
                    
                    myCommand = new SqlCommand(query);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    break;
                case 2:
                    query = "UPDATE RensNum SET [val]='" + vl.num + "' WHERE (([CompteurRensNum])=" + vl.numIDRensItem + ");";
                    TVT.AjouteDebug("update effectueModifsIDNum:" + query);

                    myCommand = new SqlCommand(query);

                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    break;
                case 3:
                    query = "INSERT INTO RensNum([val],[numId],[numeroChamp]) VALUES (";

                    query = query + "'" + vl.num + "',";
                    query = query + "'" + vl.numID + "',";
                    query = query + "'" + vl.numeroChamp + "');";

                    // The full statement is logged before it runs, so a failing insert still
                    // leaves its query in the debug log.
                    TVT.AjouteDebug("ajoute effectueModifsIDNum:" + query);

                    myCommand = new SqlCommand(query);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                    // The identity of the new row is read on the same connection and reported
                    // through res.ligne, as for the other insert paths.
                    query = "Select @@Identity";
                    myCommand.CommandText = query;

                    compteur = Convert.ToInt32(myCommand.ExecuteScalar());

                    vrs = new valiseAModifResLigne();
                    vrs.placeDansLID = vl.placeDansLID;
                    vrs.compteur = compteur;
                    res.ligne.Add(vrs);
                    break;
            }
        }
        //-------------------------------------------------------
        //-------------------------------------------------------
        //-------------------------------------------------------
        public void effectueModifsIDDateSQL(ref SqlConnection myConnection, valiseAModifIDLigne vl, ref valiseAModifRes res)
        {
            // Applies one change line to RensDate, keyed by CompteurRensDate, with the date
            // written into the SQL text as a quoted literal.
            string query;
            SqlCommand myCommand;
            valiseAModifResLigne vrs;
            int compteur;
            string date;



            switch (vl.commande)
            {
                case 1:
                    query = "DELETE FROM RensDate WHERE ((CompteurRensDate)=" + vl.numIDRensItem + ");";
                    myCommand = new SqlCommand(query);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    break;
                case 2:
                    // The format keeps minutes but drops seconds and fractions, so a value saved
                    // and read back has its seconds at zero.
                    date = vl.date.ToString("yyyy-MM-dd HH:mm");
                    query = "UPDATE RensDate SET [val]='" + date + "' WHERE (([CompteurRensDate])=" + vl.numIDRensItem + ");";
                    TVT.AjouteDebug("update effectueModifsIDDate:" + query);

                    myCommand = new SqlCommand(query);

                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    break;
                case 3:
                    date = vl.date.ToString("yyyy-MM-dd HH:mm");
                    query = "INSERT INTO RensDate([val],[numId],[numeroChamp]) VALUES (";

                    query = query + "'" + date + "',";
                    query = query + "'" + vl.numID + "',";
                    query = query + "'" + vl.numeroChamp + "');";

                    TVT.AjouteDebug("ajoute effectueModifsIDDate:" + query);

                    myCommand = new SqlCommand(query);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                    query = "Select @@Identity";
                    myCommand.CommandText = query;

                    // As in the other helpers, the new identity is read on the insert's connection
                    // and paired with placeDansLID.
                    compteur = Convert.ToInt32(myCommand.ExecuteScalar());

                    vrs = new valiseAModifResLigne();
                    vrs.placeDansLID = vl.placeDansLID;
                    vrs.compteur = compteur;
                    res.ligne.Add(vrs);
                    break;
            }
        }
        //-------------------------------------------------------
        //-------------------------------------------------------
        //-------------------------------------------------------
        public valiseAModifRes effectueModifsIDSQL(valiseAModifID vAM)
        {
            // Applies a batch of change lines on one write connection and returns the identities
            // of the rows it inserted. Each line goes by typeChamp to the string (1), numeric (2),
            // memo (3) or date (5) helper. Any other type, 4 included, is skipped without notice.
            valiseAModifRes vAMR = new valiseAModifRes();
            TVT.AjouteDebug("effectueModifsID");

            // A null or empty batch returns null, not an empty result, so callers must tell the
            // two apart.
            if (vAM == null || vAM.val == null || vAM.val.Count == 0)
            {
                return null;
            }

            SqlConnection myConnection = null;
            int startTick = System.Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // Lines run in list order with no transaction. The first exception ends the
                    // batch, earlier changes stay written, and vAMR still returns the identities
                    // of the inserts made before the failure.
                    for (int i = 0; i < vAM.val.Count; i++)
                    {
                        valiseAModifIDLigne vl = vAM.val[i];
                        switch (vl.typeChamp)
                        {


                            case 1://modif ou ajoute ou supprime un string
                                // vAMR goes by ref, and the helpers only append to its ligne list.
                                effectueModifsIDStringSQL(ref myConnection, vl, ref vAMR);

                                break;
                            case 2://modif ou ajoute ou supprime un num
                                effectueModifsIDNumSQL(ref myConnection, vl, ref vAMR);

                                break;
                            case 3://modif ou ajoute ou supprime un memo
                                effectueModifsIDMemoSQL(ref myConnection, vl, ref vAMR);

                                break;
                            case 5://modif ou ajoute ou supprime un date
                                effectueModifsIDDateSQL(ref myConnection, vl, ref vAMR);

                                break;
                        }


                    }


                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                // Unlike the query methods, this path also sends the message to the debug log.
                TVT.AjouteDebug(error);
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

            if (TVT.traceDuration == true)
            {

                int interval = (System.Environment.TickCount & Int32.MaxValue) - startTick;

                TVT.AjouteDebug("effectueModifsID: duration of SQL: " + interval.ToString() + "ms");
            }

            // This end marker is logged after a failure too, so it does not mean the batch
            // succeeded.
            TVT.AjouteDebug("effectueModifsID fin");
            return vAMR;


        }
        //-------------------------------------------------------
        //-------------------------------------------------------
        //-------------------------------------------------------
    }
}
