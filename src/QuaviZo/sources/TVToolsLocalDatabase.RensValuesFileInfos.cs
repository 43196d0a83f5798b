/*
 * Reads and writes the descriptive data ("Rens" records) of one database through OleDb, and
 * gathers technical file details with MediaInfoLib. Each public database entry point first checks
 * TVT.typeDB and hands the call to a CE or SQL variant for the two direct database types; any
 * other value runs the OleDb code here. Reads open a connection with myConnectionStringRead, and
 * effectueModifsID opens one with myConnectionString. effectueModifsID then sends each change line
 * to a per-type helper on that one open connection. Failures are not thrown to the caller: the
 * message goes into the shared error field and whatever was built so far is returned.
 */
namespace QuaviZo.sources
{
    using System;
    using System.Text;
    using MediaInfoLib;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.OleDb;
    using System.Data.SqlClient;
    using System.Data.SqlServerCe;
    using System.IO;

    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Returns every list definition with its entries already loaded, using two passes over one
        /// open connection. The first pass reads all RensListeDef rows. The second runs one
        /// RensListeTable query per definition and fills that definition's _m_RensListe. The result
        /// is never null; on failure it holds whatever was read before the exception.
        /// </summary>
        public List<RensListeDef> chercheListes()
        {
            // Only the two direct database types are diverted; every other TVT.typeDB value,
            // including any added later, falls through to the OleDb code below.
            switch (TVT.typeDB)
            {
                case (QuaviZo.masterTVTClass.eTypeDB.SQLITE_DIRECT):
                    return chercheListesCE();
                case (QuaviZo.masterTVTClass.eTypeDB.SQLSERVER_DIRECT):
                    return chercheListesSQL();
            }


            List<RensListeDef> res = new List<RensListeDef>();
            OleDbConnection myConnection = null;
            // Masking with Int32.MaxValue clears the sign bit so the tick value is never negative,
            // e.g. a raw -5 becomes 2147483643.
            int startTick = Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new OleDbConnection(myConnectionStringRead);

                if (myConnection != null)
                {
                    myConnection.Open();
                    // The query takes every column and every row, so the loop below depends on the
                    // table's column order rather than on column names.
                    string SQLreq = "SELECT RensListeDef.* FROM RensListeDef;";

                    OleDbCommand myCommand = new OleDbCommand(SQLreq);
                    myCommand.Connection = myConnection;

                    OleDbDataReader myReader = myCommand.ExecuteReader();
                    while (myReader.Read())
                    {
                        RensListeDef rld = new RensListeDef();

                        // Columns are read by position: 0 counter, 1 category, 2 type, 3 ranking,
                        // 4 designation, 5 default value. A NULL column leaves the field at
                        // whatever a new RensListeDef holds.
                        if (!myReader.IsDBNull(0))
                        {
                            rld._compteurLRD = myReader.GetInt32(0);
                        }
                        if (!myReader.IsDBNull(1))
                        {
                            rld._categorie = myReader.GetInt32(1);
                        }
                        if (!myReader.IsDBNull(2))
                        {
                            rld._type = myReader.GetInt32(2);
                        }
                        if (!myReader.IsDBNull(3))
                        {
                            rld._classement = myReader.GetInt32(3);
                        }
                        if (!myReader.IsDBNull(4))
                        {
                            rld._designation = myReader.GetString(4);
                        }

                        if (!myReader.IsDBNull(5))
                        {
                            rld._defaultValue = myReader.GetInt32(5);
                        }

                        res.Add(rld);
                    }
                    // The definitions reader is closed before the loop below runs further commands
                    // on the same connection.
                    myReader.Close();
                    myReader.Dispose();
                }
                // Each definition costs one extra query, so n definitions make n + 1 round trips
                // in total.
                for (int i = 0; i < res.Count; i++)
                {
                    RensListeDef rld = res[i];

                    int cpt = rld._compteurLRD;
                    int type = rld._type;
                    string SQLreq;
                    // Picks the sort column for the entries. Type 2 with a non-zero _classement
                    // sorts by ordre. Type 2 with _classement 0 sorts by Nom, and so does every
                    // other type. For example, type 2 with ranking 1 gives ORDER BY ordre, while
                    // type 3 with ranking 1 still gives ORDER BY Nom.
                    switch (type)
                    {
                        case (2):
                            {
                                if (rld._classement != 0)
                                {
                                    // The list number comes from the definition's own counter
                                    // field, which was read from the first column of RensListeDef.
                                    SQLreq = "SELECT RensListeTable.* FROM RensListeTable WHERE (((RensListeTable.numeroListe)=" + cpt.ToString() + ")) ORDER BY RensListeTable.ordre;";
                                }
                                else
                                {
                                    SQLreq = "SELECT RensListeTable.* FROM RensListeTable WHERE (((RensListeTable.numeroListe)=" + cpt.ToString() + ")) ORDER BY RensListeTable.Nom;";
                                }
                            }
                            break;
                        default:
                            {
                                SQLreq = "SELECT RensListeTable.* FROM RensListeTable WHERE (((RensListeTable.numeroListe)=" + cpt.ToString() + ")) ORDER BY RensListeTable.Nom;";
                            }
                            break;
                    }
                    // This runs on the connection opened for the definitions, so every list is
                    // read within the one Open call.
                    OleDbCommand myCommand = new OleDbCommand(SQLreq);
                    myCommand.Connection = myConnection;
                    OleDbDataReader myReader = myCommand.ExecuteReader();

                    while (myReader.Read())
                    {
                        RensListe rl = new RensListe();
                        // Entry columns are read by position: 0 counter, 1 list number, 2 order, 3
                        // name. A NULL column keeps the field's value from a new RensListe.
                        if (!myReader.IsDBNull(0))
                        {
                            rl._compteur = myReader.GetInt32(0);
                        }
                        if (!myReader.IsDBNull(1))
                        {
                            rl._numeroListe = myReader.GetInt32(1);
                        }
                        if (!myReader.IsDBNull(2))
                        {
                            rl._ordre = myReader.GetInt32(2);
                        }
                        if (!myReader.IsDBNull(3))
                        {
                            rl._Nom = myReader.GetString(3);
                        }
                        // Entries are attached to their definition in the order the query returned
                        // them, which is the sort chosen above.
                        rld._m_RensListe.Add(rl);
                    }
                    myReader.Close();
                    myReader.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Only the message is kept. A failure in the second pass leaves earlier
                // definitions filled and later ones with empty entry lists.
                error = ex.Message;

            }
            finally
            {
                // Runs on success and on failure. The connection is closed only if it reached the
                // Open state, and it is disposed in every case where it was created.
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            // The timing is written to the debug log only when TVT.traceDuration is set, and only
            // after the connection has been released.
            if (TVT.traceDuration)
            {
                int endTick = Environment.TickCount & Int32.MaxValue;

                // Both ticks are masked the same way, so the difference is the elapsed
                // milliseconds as long as the counter did not wrap between the two reads.
                int duration = endTick - startTick;
                TVT.AjouteDebug("chercheListes: duration of SQL: " + duration.ToString() + "ms");
            }
            return res;
        }

        /// <summary>
        /// Reloads the entries of a single list. It uses the same sort rule as chercheListes, but
        /// the type and ranking are passed in rather than read from a definition. Unlike
        /// chercheListes, it returns the entries themselves.
        /// </summary>
        public List<RensListe> reloadListe(int compteurLRD, int type, int classement)
        {
            switch (TVT.typeDB)
            {
                case (QuaviZo.masterTVTClass.eTypeDB.SQLITE_DIRECT):
                    return reloadListeCE(compteurLRD, type, classement);
                case (QuaviZo.masterTVTClass.eTypeDB.SQLSERVER_DIRECT):
                    return reloadListeSQL(compteurLRD, type, classement);
            }


            // The list stays null until a row arrives, so callers get null when the list has no
            // entries or when the query fails before the first row.
            List<RensListe> res=null;
            OleDbConnection myConnection = null;
            int startTick = Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new OleDbConnection(myConnectionStringRead);

                if (myConnection != null)
                {
                    myConnection.Open();
                    {
                        int cpt = compteurLRD;
                        int type2 = type;
                        string SQLreq;
                        // Same choice as in chercheListes. Type 2 with a non-zero classement sorts
                        // by ordre; everything else sorts by Nom.
                        switch (type2)
                        {
                            case (2):
                                {
                                    if (classement != 0)
                                    {
                                        SQLreq = "SELECT RensListeTable.* FROM RensListeTable WHERE (((RensListeTable.numeroListe)=" + cpt.ToString() + ")) ORDER BY RensListeTable.ordre;";
                                    }
                                    else
                                    {
                                        SQLreq = "SELECT RensListeTable.* FROM RensListeTable WHERE (((RensListeTable.numeroListe)=" + cpt.ToString() + ")) ORDER BY RensListeTable.Nom;";
                                    }
                                }
                                break;
                            default:
                                {
                                    SQLreq = "SELECT RensListeTable.* FROM RensListeTable WHERE (((RensListeTable.numeroListe)=" + cpt.ToString() + ")) ORDER BY RensListeTable.Nom;";
                                }
                                break;
                        }
                        OleDbCommand myCommand = new OleDbCommand(SQLreq);
                        myCommand.Connection = myConnection;
                        OleDbDataReader myReader = myCommand.ExecuteReader();

                        while (myReader.Read())
                        {
                            RensListe rl = new RensListe();
                            if (!myReader.IsDBNull(0))
                            {
                                rl._compteur = myReader.GetInt32(0);
                            }
                            if (!myReader.IsDBNull(1))
                            {
                                rl._numeroListe = myReader.GetInt32(1);
                            }
                            if (!myReader.IsDBNull(2))
                            {
                                rl._ordre = myReader.GetInt32(2);
                            }
                            if (!myReader.IsDBNull(3))
                            {
                                rl._Nom = myReader.GetString(3);
                            }
                            // The list is created on the first row read, so an empty result and a
                            // failed read both return null rather than an empty list.
                            if (res == null)
                            {
                                res = new List<RensListe>();
                            }
                            res.Add(rl);
                        }
                        myReader.Close();
                        myReader.Dispose();
                    }
                }

            }
            catch (Exception ex)
            {
                // The message is stored and the method still returns. The caller then receives
                // null, or the rows read before the error.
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
            if (TVT.traceDuration)
            {
                int endTick = Environment.TickCount & Int32.MaxValue;

                int duration = endTick - startTick;
                TVT.AjouteDebug("chercheListes: duration of SQL: " + duration.ToString() + "ms");
            }
            return res;
        }


        /// <summary>
        /// Builds the complete record for one ID. It reads that ID's rows from the four value
        /// tables in a fixed order: strings, memos, numbers, then dates. Each row becomes an
        /// IDRensItem in _lid. It then appends technical details of the file named by realName to
        /// _lidInfo. A non-null IDRens always comes back, even when a query fails.
        /// </summary>
        public IDRens chargeID(int numIDRens, string realName)
        {
            switch (TVT.typeDB)
            {
                case (QuaviZo.masterTVTClass.eTypeDB.SQLITE_DIRECT):
                    return chargeIDCE(numIDRens, realName);
                case (QuaviZo.masterTVTClass.eTypeDB.SQLSERVER_DIRECT):
                    return chargeIDSQL(numIDRens, realName);
            }

            // The ID and name are set before any query runs, so they are present even if the
            // database read fails.
            IDRens res = new IDRens();

            res._numIDRens = numIDRens;
            res._realName = realName;


            OleDbConnection myConnection = null;
            int startTick = Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new OleDbConnection(myConnectionStringRead);

                if (myConnection != null)
                {
                    myConnection.Open();
                    string SQLreq;

                    // All four queries filter on the numID column, and each reads columns 0 to 3
                    // in the same positions: item counter, owning ID, field number, value.
                    SQLreq = "SELECT RensString.* FROM RensString WHERE (RensString.numID=" + numIDRens.ToString() + ");";

                    OleDbCommand myCommand = new OleDbCommand(SQLreq);
                    myCommand.Connection = myConnection;

                    OleDbDataReader myReader = myCommand.ExecuteReader();

                    while (myReader.Read())
                    {
                        IDRensItem rli = new IDRensItem();

                        if (!myReader.IsDBNull(0))
                        {
                            rli._numIDRensItem = myReader.GetInt32(0);
                        }
                        if (!myReader.IsDBNull(1))
                        {
                            rli._numIDRens = myReader.GetInt32(1);
                        }
                        if (!myReader.IsDBNull(2))
                        {
                            rli._numeroChamp = myReader.GetInt32(2);
                        }
                        if (!myReader.IsDBNull(3))
                        {
                            rli._rensString = myReader.GetString(3);
                        }

                        // Mode 1 is set on every item loaded from the database here, whichever
                        // table it came from.
                        rli._mode = 1;

                        res._lid.Add(rli);
                    }
                    myReader.Close();




                    // The command and reader variables are reused for the next table; the previous
                    // reader was closed first.
                    SQLreq = "SELECT RensMemo.* FROM RensMemo WHERE (RensMemo.numID=" + numIDRens.ToString() + ");";

                    myCommand = new OleDbCommand(SQLreq);
                    myCommand.Connection = myConnection;

                    myReader = myCommand.ExecuteReader();

                    while (myReader.Read())
                    {
                        IDRensItem rli = new IDRensItem();

                        if (!myReader.IsDBNull(0))
                        {
                            rli._numIDRensItem = myReader.GetInt32(0);
                        }
                        if (!myReader.IsDBNull(1))
                        {
                            rli._numIDRens = myReader.GetInt32(1);
                        }
                        if (!myReader.IsDBNull(2))
                        {
                            rli._numeroChamp = myReader.GetInt32(2);
                        }
                        if (!myReader.IsDBNull(3))
                        {
                            // Memo text is stored in the same _rensString field as short strings.
                            // The only thing separating them in _lid is their position after the
                            // string rows.
                            rli._rensString = myReader.GetString(3);
                        }

                        rli._mode = 1;

                        res._lid.Add(rli);
                    }
                    myReader.Close();

                    // Numeric values use the same four-column layout, but the value is read as a
                    // 32-bit integer into _rensNum.
                    SQLreq = "SELECT RensNum.* FROM RensNum WHERE (RensNum.numID=" + numIDRens.ToString() + ");";

                    myCommand = new OleDbCommand(SQLreq);
                    myCommand.Connection = myConnection;

                    myReader = myCommand.ExecuteReader();

                    while (myReader.Read())
                    {
                        IDRensItem rli = new IDRensItem();

                        if (!myReader.IsDBNull(0))
                        {
                            rli._numIDRensItem = myReader.GetInt32(0);
                        }
                        if (!myReader.IsDBNull(1))
                        {
                            rli._numIDRens = myReader.GetInt32(1);
                        }
                        if (!myReader.IsDBNull(2))
                        {
                            rli._numeroChamp = myReader.GetInt32(2);
                        }
                        if (!myReader.IsDBNull(3))
                        {
                            rli._rensNum = myReader.GetInt32(3);
                        }

                        rli._mode = 1;

                        res._lid.Add(rli);
                    }
                    myReader.Close();
                    myReader.Dispose();

                    // Date values go into _rensDate through GetDateTime, so the fourth column must
                    // be a date column.
                    SQLreq = "SELECT RensDate.* FROM RensDate WHERE (RensDate.numID=" + numIDRens.ToString() + ");";

                    myCommand = new OleDbCommand(SQLreq);
                    myCommand.Connection = myConnection;

                    myReader = myCommand.ExecuteReader();

                    while (myReader.Read())
                    {
                        IDRensItem rli = new IDRensItem();

                        if (!myReader.IsDBNull(0))
                        {
                            rli._numIDRensItem = myReader.GetInt32(0);
                        }
                        if (!myReader.IsDBNull(1))
                        {
                            rli._numIDRens = myReader.GetInt32(1);
                        }
                        if (!myReader.IsDBNull(2))
                        {
                            rli._numeroChamp = myReader.GetInt32(2);
                        }
                        if (!myReader.IsDBNull(3))
                        {
                            rli._rensDate = myReader.GetDateTime(3);
                        }

                        rli._mode = 1;

                        res._lid.Add(rli);
                    }
                    myReader.Close();
                    myReader.Dispose();


                    // File details are added only when all four queries succeed. An exception
                    // above skips this call, because it sits inside the same try block.
                    chargeIDInfosFile(res, realName);

                }
            }
            catch (Exception ex)
            {
                // A failure leaves whichever items were already added in _lid, and the record is
                // still returned.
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
            if (TVT.traceDuration)
            {
                int endTick = Environment.TickCount & Int32.MaxValue;

                int duration = endTick - startTick;
                TVT.AjouteDebug("chargeID: duration of SQL: " + duration.ToString() + "ms");
            }
            return res;
        }

        /// <summary>
        /// Applies one change line to the RensString table on a connection the caller has already
        /// opened. The command code 1 deletes, 2 updates and 3 inserts; any other code does
        /// nothing. Only an insert adds a line to res, giving the new row's counter.
        /// </summary>
        public void effectueModifsIDString(ref OleDbConnection myConnection, valiseAModifIDLigne vl, ref valiseAModifRes res)
        {
            string SQLreq;
            OleDbCommand myCommand;

            switch (vl.commande)
            {
                case 1: // DEL
                    // The row is found by its own counter, vl.numIDRensItem, not by the owning ID.
                    SQLreq = "DELETE * FROM RensString WHERE ((CompteurRens)=" + vl.numIDRensItem + ");";
                    myCommand = new OleDbCommand(SQLreq);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    break;
                case 2: // UPD
                    // The new text goes in through the single positional ? placeholder. OleDb
                    // binds parameters by position, so the @datas name only labels the value.
                    SQLreq = "UPDATE RensString SET [datas]=? WHERE (([CompteurRens])=" + vl.numIDRensItem + ");";
                    TVT.AjouteDebug("update effectueModifsIDString:" + SQLreq);
                    myCommand = new OleDbCommand(SQLreq);

                    // A null or empty string is stored as an empty string with a declared size of
                    // 255.
                    if ((vl.str == null) || (vl.str == ""))
                    {
                        myCommand.Parameters.Add("@datas", OleDbType.Char, 255).Value = "";
                    }
                    else
                    {
                        // The declared size is (length + 1) * 2. For example, "abc" gives 4 * 2 =
                        // 8.
                        int sl = vl.str.Length;
                        sl++;
                        myCommand.Parameters.Add("@datas", OleDbType.Char, sl * 2).Value = vl.str;
                    }

                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    break;
                case 3: // AJOUT
                    // Only the text is passed as a parameter. The owning ID and field number are
                    // written into the SQL as quoted literals, e.g. '12' and '3'.
                    SQLreq = "INSERT INTO RensString([datas],[numId],[numeroChamp]) VALUES (?,";
                    SQLreq = SQLreq + "'" + vl.numID + "',";
                    SQLreq = SQLreq + "'" + vl.numeroChamp + "');";
                    TVT.AjouteDebug("ajoute effectueModifsIDString:" + SQLreq);
                    myCommand = new OleDbCommand(SQLreq);

                    if ((vl.str == null) || (vl.str == ""))
                    {
                        myCommand.Parameters.Add("@datas", OleDbType.Char, 255).Value = "";
                    }
                    else
                    {
                        int sl = vl.str.Length;
                        sl++;
                        myCommand.Parameters.Add("@datas", OleDbType.Char, sl * 2).Value = vl.str;
                    }

                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                    // @@Identity returns the last identity generated on this connection. It
                    // therefore has to run on the same connection straight after the insert for
                    // the counter to belong to the new row.
                    SQLreq = "Select @@Identity";
                    myCommand.CommandText = SQLreq;
                    // The cast assumes the scalar comes back as a boxed Int32. Any other type
                    // makes the cast throw, and that exception is caught in effectueModifsID.
                    int newCpt = (int)myCommand.ExecuteScalar();
                    valiseAModifResLigne resL = new valiseAModifResLigne();
                    // placeDansLID carries the position of the line in the caller's list through
                    // to the result, so the new counter can be matched back to the item that
                    // caused it.
                    resL.placeDansLID = vl.placeDansLID;
                    resL.compteur = newCpt;

                    res.ligne.Add(resL);
                    break;

            } // switch
        }

        /// <summary>
        /// Same three operations as the string version, but on RensMemo. There the counter column
        /// is compteur and the text column is val.
        /// </summary>
        public void effectueModifsIDMemo(ref OleDbConnection myConnection, valiseAModifIDLigne vl, ref valiseAModifRes res)
        {
            string SQLreq;
            OleDbCommand myCommand;

            switch (vl.commande)
            {
                case 1: // DEL
                    SQLreq = "DELETE * FROM RensMemo WHERE ((compteur)=" + vl.numIDRensItem + ");";
                    myCommand = new OleDbCommand(SQLreq);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    break;
                case 2: // UPD
                    // The text is bound by position to the one ? placeholder, with the same size
                    // rule as strings: an empty value gets 255, otherwise (length + 1) * 2.
                    SQLreq = "UPDATE RensMemo SET [val]=? WHERE (([compteur])=" + vl.numIDRensItem + ");";
                    TVT.AjouteDebug("update effectueModifsIDString:" + SQLreq);
                    myCommand = new OleDbCommand(SQLreq);

                    if ((vl.str == null) || (vl.str == ""))
                    {
                        myCommand.Parameters.Add("@val", OleDbType.Char, 255).Value = "";
                    }
                    else
                    {
                        int sl = vl.str.Length;
                        sl++;
                        
                        myCommand.Parameters.Add("@val", OleDbType.Char, sl * 2).Value = vl.str;
                    }

                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    
                    break;
                case 3: // AJOUT
                    // The owning ID and field number are quoted literals in the SQL text; only the
                    // memo text is passed as a parameter.
                    SQLreq = "INSERT INTO RensMemo([val],[numId],[numeroChamp]) VALUES (?,";
                    SQLreq = SQLreq + "'" + vl.numID + "',";
                    SQLreq = SQLreq + "'" + vl.numeroChamp + "');";
                    TVT.AjouteDebug("ajoute effectueModifsIDString:" + SQLreq);
                    myCommand = new OleDbCommand(SQLreq);

                    if ((vl.str == null) || (vl.str == ""))
                    {
                        myCommand.Parameters.Add("@val", OleDbType.Char, 255).Value = "";
                    }
                    else
                    {
                        int sl = vl.str.Length;
                        sl++;

                        myCommand.Parameters.Add("@val", OleDbType.Char, sl * 2).Value = vl.str;
                    }

                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                    // The new memo row's counter is read back on the same connection, and it is
                    // recorded against the line's placeDansLID.
                    SQLreq = "Select @@Identity";
                    myCommand.CommandText = SQLreq;
                    int newCpt = (int)myCommand.ExecuteScalar();
                    valiseAModifResLigne resL = new valiseAModifResLigne();
                    resL.placeDansLID = vl.placeDansLID;
                    resL.compteur = newCpt;

                    res.ligne.Add(resL);
                    break;

            } // switch
        }


        /// <summary>
        /// Changes numeric values in RensNum. Here every value, including the number itself, is
        /// written into the SQL text as a quoted literal; no parameter is used.
        /// </summary>
        public void effectueModifsIDNum(ref OleDbConnection myConnection, valiseAModifIDLigne vl, ref valiseAModifRes res)
        {
            string SQLreq;
            OleDbCommand myCommand;

            switch (vl.commande)
            {
                case 1: // DEL
                    SQLreq = "DELETE * FROM RensNum WHERE ((CompteurRensNum)=" + vl.numIDRensItem + ");";
                    myCommand = new OleDbCommand(SQLreq);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    break;
                case 2: // UPD
                    // The number is written between single quotes, e.g. '42', and the row is found
                    // by CompteurRensNum.
                    SQLreq = "UPDATE RensNum SET [val]='" + vl.num + "' WHERE (([CompteurRensNum])=" + vl.numIDRensItem + ");";
                    TVT.AjouteDebug("update effectueModifsIDNum:" + SQLreq);
                    myCommand = new OleDbCommand(SQLreq);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    break;
                case 3: // AJOUT
                    // The value, owning ID and field number are written in that order as quoted
                    // literals, matching the column list [val],[numId],[numeroChamp].
                    SQLreq = "INSERT INTO RensNum([val],[numId],[numeroChamp]) VALUES (";
                    SQLreq = SQLreq + "'" + vl.num + "',";
                    SQLreq = SQLreq + "'" + vl.numID + "',";
                    SQLreq = SQLreq + "'" + vl.numeroChamp + "');";
                    TVT.AjouteDebug("ajoute effectueModifsIDNum:" + SQLreq);
                    myCommand = new OleDbCommand(SQLreq);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                    // As with the other inserts, the new counter is read with @@Identity on this
                    // connection and returned through res.
                    SQLreq = "Select @@Identity";
                    myCommand.CommandText = SQLreq;
                    int newCpt = (int)myCommand.ExecuteScalar();
                    valiseAModifResLigne resL = new valiseAModifResLigne();
                    resL.placeDansLID = vl.placeDansLID;
                    resL.compteur = newCpt;

                    res.ligne.Add(resL);

                    break;

            } // switch
        }

        /// <summary>
        /// Changes date values in RensDate. The date is formatted into the SQL text between #
        /// delimiters rather than passed as a parameter.
        /// </summary>
        public void effectueModifsIDDate(ref OleDbConnection myConnection, valiseAModifIDLigne vl, ref valiseAModifRes res)
        {
            string SQLreq;
            OleDbCommand myCommand;

            switch (vl.commande)
            {
                case 1: // DEL
                    SQLreq = "DELETE * FROM RensDate WHERE ((CompteurRensDate)=" + vl.numIDRensItem + ");";
                    myCommand = new OleDbCommand(SQLreq);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    break;
                case 2: // UPD
                    // The format keeps minutes but drops seconds and fractions, so a stored value
                    // never carries seconds written by this method.
                    string f2 = vl.date.ToString("yyyy-MM-dd HH:mm");
                    SQLreq = "UPDATE RensDate SET [val]=#" + f2 + "# WHERE (([CompteurRensDate])=" + vl.numIDRensItem + ");";
                    TVT.AjouteDebug("update effectueModifsIDDate:" + SQLreq);
                    myCommand = new OleDbCommand(SQLreq);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    break;
                case 3: // AJOUT
                    // The insert uses the same format as the update. A value saved and then
                    // reloaded through chargeID comes back with the seconds set to zero.
                    string f = vl.date.ToString("yyyy-MM-dd HH:mm");

                    SQLreq = "INSERT INTO RensDate([val],[numId],[numeroChamp]) VALUES (";
                    SQLreq = SQLreq + "#" + f + "#,";
                    SQLreq = SQLreq + "'" + vl.numID + "',";
                    SQLreq = SQLreq + "'" + vl.numeroChamp + "');";
                    TVT.AjouteDebug("ajoute effectueModifsIDDate:" + SQLreq);
                    myCommand = new OleDbCommand(SQLreq);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    // The command object from the insert is reused with new text to read the
                    // identity on the same connection.
                    SQLreq = "Select @@Identity";
                    myCommand.CommandText = SQLreq;
                    int newCpt = (int)myCommand.ExecuteScalar();
                    valiseAModifResLigne resL = new valiseAModifResLigne();
                    resL.placeDansLID = vl.placeDansLID;
                    resL.compteur = newCpt;

                    res.ligne.Add(resL);

                    break;

            } // switch
        }


        /// <summary>
        /// Applies a batch of change lines, all on one connection opened with myConnectionString.
        /// Each line goes to the helper for its field type, and the returned object collects the
        /// counters of any newly inserted rows.
        /// </summary>
        public valiseAModifRes effectueModifsID(valiseAModifID vAM)
        {

            switch (TVT.typeDB)
            {
                case (QuaviZo.masterTVTClass.eTypeDB.SQLITE_DIRECT):
                    return effectueModifsIDCE(vAM);
                case (QuaviZo.masterTVTClass.eTypeDB.SQLSERVER_DIRECT):
                    return effectueModifsIDSQL(vAM);
            }
            // The result object is created before the checks, but a null batch or an empty batch
            // returns null rather than this empty result.
            valiseAModifRes res = new valiseAModifRes();

            TVT.AjouteDebug("effectueModifsID");
            if (vAM == null)
            {
                return null;
            }
            if (vAM.val == null || vAM.val.Count == 0)
            {
                return null;
            }

            OleDbConnection myConnection = null;
            int startTick = Environment.TickCount & Int32.MaxValue;

            try
            {
                // Writes use myConnectionString, while every read in this class uses
                // myConnectionStringRead.
                myConnection = new OleDbConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();
                    // Lines run in list order, and no transaction wraps the loop. If a line
                    // throws, the changes made by earlier lines stay in the database and later
                    // lines are not applied.
                    for (int i = 0; i < vAM.val.Count; i++)
                    {
                        valiseAModifIDLigne vL = vAM.val[i];
                        // Field types: 1 is a string, 2 a number, 3 a memo and 5 a date. Any other
                        // type, 4 included, is skipped without a trace.
                        switch (vL.typeChamp)
                        {
                            case (1): // String
                                effectueModifsIDString(ref myConnection, vL, ref res);
                                break;
                            case (2): // Numérique
                                effectueModifsIDNum(ref myConnection, vL, ref res);
                                break;
                            case (3): // memo
                                effectueModifsIDMemo(ref myConnection, vL, ref res);
                                break;
                            case (5):
                                effectueModifsIDDate(ref myConnection, vL, ref res);
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is both stored and logged. The partly filled result is still returned
                // below.
                error = ex.Message;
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
            if (TVT.traceDuration)
            {
                int endTick = Environment.TickCount & Int32.MaxValue;

                int duration = endTick - startTick;
                TVT.AjouteDebug("effectueModifsID: duration of SQL: " + duration.ToString() + "ms");
            }
            TVT.AjouteDebug("effectueModifsID fin");
            // The result is returned even after a failure. It then lists only the inserts that
            // completed before the exception.
            return res;
        }



        /// <summary>
        /// Builds a display item that is not tied to any stored row. Its field number and owning ID
        /// are 0, and a new Champs carries the given title and type. The info text goes into
        /// _rensString whatever the type.
        /// </summary>
        public IDRensItem IDInfosFileElt(string title, string info, int type)
        {
            IDRensItem res = new IDRensItem();
            Champs chp = new Champs();
            chp._nomChamp = title;
            chp._typeChamp = type;

            res._numeroChamp = 0;
            res._numIDRens = 0;
            res._champs = chp;
            // _typeChamp is copied from the new Champs, so the item and its field description
            // always agree.
            res._typeChamp = res._champs._typeChamp;
            res._rensString = info;


            return res;
        }
        /// <summary>
        /// Appends file details read by MediaInfo to idr._lidInfo. General-stream fields are always
        /// added. After them come either image fields or video and audio fields, depending on the
        /// file's extension. Any exception is logged and swallowed, and items added before it are
        /// kept.
        /// </summary>
        public void chargeIDInfosFile(IDRens idr, string name)
        {
            try
            {
                // MediaInfoLib

                string MI_Version;
                // A MediaInfo object is created on each call, and the file is opened and closed
                // within this method.
                MediaInfo MI = new MediaInfo();

                // Get Version
                MI_Version = MI.Option("Info_Version", "0.7.0.0;MediaInfoDLL_Example_CS;0.7.0.0");
                // An empty version string means the loaded library rejected the requested version.
                // No file details are added in that case.
                if (MI_Version.Length == 0)
                {
                    TVT.AjouteDebug("MediaInfo.Dll: this version of the DLL is not compatible");
                }
                else
                {
                    // traitements specifiques si l'extension correspond a un fichier qui n'a pas de video/audio
                    bool bImageOnly = false;

                    // The extension is whatever follows the last dot in the whole path. For
                    // example, "clip.JPG" gives "JPG". A name with no dot, or one whose last dot
                    // is in a folder name, matches nothing and is treated as video/audio.
                    int PosExt = name.LastIndexOf('.');
                    if (PosExt != -1)
                    {
                        string ext = name.Substring(PosExt + 1);
                        List<string> lst = new List<string>();
                        lst.Add("tga");
                        lst.Add("cr2");
                        lst.Add("tif");
                        lst.Add("jpeg");
                        lst.Add("jpg");
                        lst.Add("png");
                        lst.Add("bmp");
                        lst.Add("doc");
                        lst.Add("docx");
                        lst.Add("txt");
                        lst.Add("pdf");
                        lst.Add("psd");
                        lst.Add("gif");
                        lst.Add("tiff");
                        lst.Add("swf");
                        lst.Add("flv");
                        lst.Add("fla");
                        lst.Add("xls");
                        lst.Add("xlsx");
                        lst.Add("xlsm");
                        lst.Add("xlsmx");
                        lst.Add("indd");
                        lst.Add("eps");
                        lst.Add("ai");
                        lst.Add("exe");
                        lst.Add("dmg");
                        lst.Add("aep");
                        lst.Add("prproj");
                        lst.Add("etc");

                        // The comparison ignores case, so "JPG" matches "jpg". The first match
                        // stops the search.
                        for (int pl = 0; pl < lst.Count; pl++)
                        {
                            if (ext.Equals(lst[pl], StringComparison.InvariantCultureIgnoreCase))
                            {
                                bImageOnly = true;
                                break;
                            }
                        }
                    } // PosExt!=-1


                    string nameShort;
                    // The builder's capacity, 255, is passed as the buffer length the call may
                    // fill.
                    StringBuilder psTemp = new StringBuilder(255);

                    // MediaInfo is opened with the short form of the path, built in a
                    // 255-character buffer, or with the full name when no short form is returned.
                    // The full name is still the one shown to the user.
                    GetShortPathName(name, psTemp, psTemp.Capacity);

                    nameShort = psTemp.ToString();
                    if (nameShort.Length == 0)
                    {
                        nameShort = name;
                    }

                    // Open a file
                    MI.Open(nameShort);

                    // Items are added in display order. A type-10 item with an empty value opens
                    // each section, and the fields of that section follow it.
                    idr._lidInfo.Add(IDInfosFileElt("383", "", 10)); // Séparateur 'File'

                    idr._lidInfo.Add(IDInfosFileElt("155", name, 0)); // Full location, name path

                    // Each value comes from the first stream of the given kind (index 0), picked
                    // by parameter number. The result is stored as text whatever it holds.
                    idr._lidInfo.Add(IDInfosFileElt("344", MI.Get(StreamKind.General, 0, 81), 0)); // Format
                    idr._lidInfo.Add(IDInfosFileElt("345", MI.Get(StreamKind.General, 0, 114), 0)); // Format profile
                    idr._lidInfo.Add(IDInfosFileElt("346", MI.Get(StreamKind.General, 0, 115), 0)); // Stream id
                    idr._lidInfo.Add(IDInfosFileElt("347", MI.Get(StreamKind.General, 0, 259), 0)); // UUID
                    idr._lidInfo.Add(IDInfosFileElt("348", MI.Get(StreamKind.General, 0, 147), 0)); // Director
                    idr._lidInfo.Add(IDInfosFileElt("349", MI.Get(StreamKind.General, 0, 200), 0)); // Encoded application
                    idr._lidInfo.Add(IDInfosFileElt("350", MI.Get(StreamKind.General, 0, 186), 0)); // comry
                    idr._lidInfo.Add(IDInfosFileElt("351", MI.Get(StreamKind.General, 0, 168), 0)); // Copyright
                    idr._lidInfo.Add(IDInfosFileElt("352", MI.Get(StreamKind.General, 0, 183), 0)); // Title 
                    idr._lidInfo.Add(IDInfosFileElt("353", MI.Get(StreamKind.General, 0, 152), 0)); // Description
                    idr._lidInfo.Add(IDInfosFileElt("354", MI.Get(StreamKind.General, 0, 157), 0)); // Duration
                    idr._lidInfo.Add(IDInfosFileElt("355", MI.Get(StreamKind.General, 0, 231), 0)); // Album
                    idr._lidInfo.Add(IDInfosFileElt("356", MI.Get(StreamKind.General, 0, 179), 0)); // Track name
                    idr._lidInfo.Add(IDInfosFileElt("357", MI.Get(StreamKind.General, 0, 201), 0)); // Encoded date
                    idr._lidInfo.Add(IDInfosFileElt("358", MI.Get(StreamKind.General, 0, 206), 0)); // Recorded date
                    idr._lidInfo.Add(IDInfosFileElt("359", MI.Get(StreamKind.General, 0, 208), 0)); // File created date
                    idr._lidInfo.Add(IDInfosFileElt("380", MI.Get(StreamKind.General, 0, 76), 0)); // Format/Info
                    idr._lidInfo.Add(IDInfosFileElt("360", MI.Get(StreamKind.General, 0, 47), 0)); // File size
                    idr._lidInfo.Add(IDInfosFileElt("361", MI.Get(StreamKind.General, 0, 85), 0)); // File modified date
                    idr._lidInfo.Add(IDInfosFileElt("362", MI.Get(StreamKind.General, 0, 87), 0)); // File accessed date
                    idr._lidInfo.Add(IDInfosFileElt("363", MI.Get(StreamKind.General, 0, 93), 0)); // File server

                    // The extension test decides which section follows the general one. Matching
                    // extensions get only an image section; all others get both a video and an
                    // audio section.
                    if (bImageOnly)
                    {
                        idr._lidInfo.Add(IDInfosFileElt("862", "", 10)); // Séparateur 'Image'

                        // Image fields are read from the first image stream, and some of their
                        // titles are reused from the video section for width, height and bit
                        // depth.
                        idr._lidInfo.Add(IDInfosFileElt("386", MI.Get(StreamKind.Image, 0, 13), 0)); // Format/Info
                        idr._lidInfo.Add(IDInfosFileElt("364", MI.Get(StreamKind.Image, 0, 33), 0)); // Width
                        idr._lidInfo.Add(IDInfosFileElt("365", MI.Get(StreamKind.Image, 0, 35), 0)); // Height
                        idr._lidInfo.Add(IDInfosFileElt("368", MI.Get(StreamKind.Image, 0, 39), 0)); // Bit depth

                    }
                    else
                    {
                        // The video section reuses the title "344" already used in the general
                        // section. _lidInfo can therefore hold several items with the same title,
                        // told apart only by their position after a separator.
                        idr._lidInfo.Add(IDInfosFileElt("382", "", 10)); // Séparateur 'Video'

                        idr._lidInfo.Add(IDInfosFileElt("344", MI.Get(StreamKind.Video, 0, 68), 0)); // Format
                        idr._lidInfo.Add(IDInfosFileElt("364", MI.Get(StreamKind.Video, 0, 85), 0)); // Width
                        idr._lidInfo.Add(IDInfosFileElt("365", MI.Get(StreamKind.Video, 0, 89), 0)); // Height	
                        idr._lidInfo.Add(IDInfosFileElt("366", MI.Get(StreamKind.Video, 0, 98), 0)); // Display aspect ratio
                        idr._lidInfo.Add(IDInfosFileElt("367", MI.Get(StreamKind.Video, 0, 78), 0)); // Frame rate
                        idr._lidInfo.Add(IDInfosFileElt("368", MI.Get(StreamKind.Video, 0, 125), 0)); // Bit depth
                        idr._lidInfo.Add(IDInfosFileElt("369", MI.Get(StreamKind.Video, 0, 108), 0)); // Compression mode
                        idr._lidInfo.Add(IDInfosFileElt("370", MI.Get(StreamKind.Video, 0, 42), 0)); // Duration
                        idr._lidInfo.Add(IDInfosFileElt("371", MI.Get(StreamKind.Video, 0, 12), 0)); // Codec
                        idr._lidInfo.Add(IDInfosFileElt("372", MI.Get(StreamKind.Video, 0, 75), 0)); // Format/Info
                        idr._lidInfo.Add(IDInfosFileElt("373", MI.Get(StreamKind.Video, 0, 148), 0)); // Codec/Info/Capabilities
                        // The audio section follows directly after the video fields. It again
                        // reuses titles "344", "360", "370" and "373" from earlier sections.
                        idr._lidInfo.Add(IDInfosFileElt("381", "", 10)); // Séparateur 'Audio'

                        idr._lidInfo.Add(IDInfosFileElt("344", MI.Get(StreamKind.Audio, 0, 61), 0)); // Format
                        idr._lidInfo.Add(IDInfosFileElt("360", MI.Get(StreamKind.Audio, 0, 12), 0)); // File size
                        idr._lidInfo.Add(IDInfosFileElt("374", MI.Get(StreamKind.Audio, 0, 18), 0)); // Bit rate
                        idr._lidInfo.Add(IDInfosFileElt("370", MI.Get(StreamKind.Audio, 0, 37), 0)); // Duration
                        idr._lidInfo.Add(IDInfosFileElt("375", MI.Get(StreamKind.Audio, 0, 63), 0)); // Sampling rate
                        idr._lidInfo.Add(IDInfosFileElt("376", MI.Get(StreamKind.Audio, 0, 65), 0)); // Channel(s)
                        idr._lidInfo.Add(IDInfosFileElt("377", MI.Get(StreamKind.Audio, 0, 72), 0)); // Format/Info
                        idr._lidInfo.Add(IDInfosFileElt("378", MI.Get(StreamKind.Audio, 0, 77), 0)); // Codec
                        idr._lidInfo.Add(IDInfosFileElt("379", MI.Get(StreamKind.Audio, 0, 81), 0)); //  Codec/Info/Capabilities
                        idr._lidInfo.Add(IDInfosFileElt("373", MI.Get(StreamKind.Audio, 0, 110), 0)); // Codec/Info/Capabilities
                    }
                    // Close the file
                    MI.Close();
                }
            }
            catch (Exception ex)
            {
                // The message is stored in the shared error field and also logged with the method
                // name. The caller, chargeID, carries on and returns the record.
                error = ex.Message;
                TVT.AjouteDebug("chargeIDInfosFile ERROR:" + error);
            }
        }


    }
}
