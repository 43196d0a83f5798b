/*
 * Reads and writes a local SQL Server Compact database that holds field definitions, value lists
 * and the values stored for each record. Each read method opens its own connection from
 * myConnectionStringRead, maps every result row into model objects by column position, and closes
 * the connection in a finally block. On any exception, a read method stores the message in error
 * and returns whatever it had built up to that point. chargeIDCE gathers one record's values from
 * four typed tables into a single IDRens. effectueModifsIDCE opens one connection from
 * myConnectionString and sends each requested change to the String, Num, Memo or Date helper,
 * which deletes, updates or inserts a row and reports back the counters of new rows.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;

using System.Data.SqlServerCe;
namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Returns every RensFields row as a Champs, sorted by ordreChamp. Because the query uses
        /// SELECT *, columns are read by ordinal, so the table's column order must match the
        /// mapping below (0 counter through 9 paramSEI). An empty table gives an empty list, not
        /// null. On failure the list holds only the rows read before the exception, so callers must
        /// check error to tell a failed read from a short one.
        /// </summary>
        public List<QuaviZo.sources.Champs> chercheChampsCE()
        {
            List<QuaviZo.sources.Champs> myChamps = new List<QuaviZo.sources.Champs>();
            SqlCeConnection myConnection = null;
            // The mask clears the sign bit, so the start tick stays non-negative after
            // Environment.TickCount turns negative on a long-running machine. The same mask is
            // applied at the end so both readings are on the same scale.
            int ticks = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string cmd;
                    cmd = "SELECT RensFields.* FROM RensFields ORDER BY RensFields.ordreChamp;";
                    SqlCeCommand myCommand = new SqlCeCommand(cmd);
                    myCommand.Connection = myConnection;
                    SqlCeDataReader myReader = myCommand.ExecuteReader();

                    while (myReader.Read())
                    {

                        Champs val = new Champs();
                        // Each column is checked for DBNull before it is read, because GetInt32 or
                        // GetString would throw on a NULL. A NULL column leaves that field at
                        // whatever Champs starts with.
                        if (!myReader.IsDBNull(0))
                        {
                            val._CompteurNomsChamps = myReader.GetInt32(0);
                        }
                        if (!myReader.IsDBNull(1))
                        {
                            val._typeChamp = myReader.GetInt32(1);
                        }
                        if (!myReader.IsDBNull(2))
                        {
                            val._ordreChamp = myReader.GetInt32(2);
                        }
                        if (!myReader.IsDBNull(3))
                        {
                            val._descriptionChamp = myReader.GetString(3);
                        }
                        if (!myReader.IsDBNull(4))
                        {
                            val._nomChamp = myReader.GetString(4);
                        }
                        if (!myReader.IsDBNull(5))
                        {
                            val._recherche = myReader.GetInt32(5);
                        }
                        if (!myReader.IsDBNull(6))
                        {
                            val._dupliquer = myReader.GetInt32(6);
                        }
                        if (!myReader.IsDBNull(7))
                        {
                            val._typeCategorieID = myReader.GetInt32(7);
                        }
                        if (!myReader.IsDBNull(8))
                        {
                            val._format = myReader.GetInt32(8);
                        }
                        if (!myReader.IsDBNull(9))
                        {
                            // Column 9 is the last one mapped. Any further columns in RensFields
                            // are ignored.
                            val.paramSEI = myReader.GetString(9);
                        }
                        myChamps.Add(val);
                    }
                    // The reader is closed here, on the success path. The connection itself is
                    // closed in the finally block.
                    myReader.Close();
                    myReader.Dispose();

                }
            }
            catch (Exception ex)
            {
                // Only the message is kept, and it overwrites any earlier value of error. The
                // method still falls through and returns the partial list.
                error = ex.Message;
            }
            finally
            {
                // This runs whether or not an exception was thrown. Open may have failed, so the
                // state is checked before calling Close; Dispose is called in every case.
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
                // Elapsed milliseconds between the two masked readings. For example, a start of
                // 1000 and an end of 1250 gives 250.
                int duration = (Environment.TickCount & Int32.MaxValue) - ticks;
                TVT.AjouteDebug("chercheChamps: duration of SQL: " + duration.ToString() + "ms");
            }
            return myChamps;
        }



        /// <summary>
        /// Loads every RensListeDef row and then fills each definition's _m_RensListe with its
        /// RensListeTable entries. Both steps run on one connection. The first query has no ORDER
        /// BY, so definitions come back in whatever order the engine returns them. A failure in the
        /// second step leaves the definitions already filled complete and the rest empty or partly
        /// filled. The exception is still reported only through error.
        /// </summary>
        public List<QuaviZo.sources.RensListeDef> chercheListesCE()
        {
            List<QuaviZo.sources.RensListeDef> myListeDef = new List<QuaviZo.sources.RensListeDef>();
            SqlCeConnection myConnection = null;
            int ticks = Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new SqlCeConnection(myConnectionStringRead);

                if (myConnection != null)
                {
                    myConnection.Open();
                    string cmd = "SELECT RensListeDef.* FROM RensListeDef;";
                    SqlCeCommand myCommand = new SqlCeCommand(cmd);
                    myCommand.Connection = myConnection;
                    SqlCeDataReader myReader = myCommand.ExecuteReader();

                    while (myReader.Read())
                    {
                        RensListeDef val = new RensListeDef();
                        // Column mapping is by position: 0 counter, 1 category, 2 type, 3
                        // classement, 4 designation, 5 default value. A NULL column leaves the
                        // field at its initial value.
                        if (!myReader.IsDBNull(0))
                        {
                            val._compteurLRD = myReader.GetInt32(0);
                        }
                        if (!myReader.IsDBNull(1))
                        {
                            val._categorie = myReader.GetInt32(1);
                        }
                        if (!myReader.IsDBNull(2))
                        {
                            val._type = myReader.GetInt32(2);
                        }
                        if (!myReader.IsDBNull(3))
                        {
                            val._classement = myReader.GetInt32(3);
                        }
                        if (!myReader.IsDBNull(4))
                        {
                            val._designation = myReader.GetString(4);
                        }
                        if (!myReader.IsDBNull(5))
                        {
                            val._defaultValue = myReader.GetInt32(5);
                        }
                        myListeDef.Add(val);
                    }
                    myReader.Close();
                    myReader.Dispose();

                }

                // Second pass: one query per definition, reusing the connection opened above. This
                // is why the first reader is closed before this loop starts.
                for (int j = 0; j < myListeDef.Count; j++)
                {
                    RensListeDef ld = myListeDef[j];

                    int num = ld._compteurLRD;
                    string cmd;
                    int t = ld._type;
                    // The sort order depends on type and classement. With type 2 and a non-zero
                    // classement, entries sort by ordre. Type 2 with classement 0, and every other
                    // type, sort by Nom. For example, a type 2 list with classement 1 keeps its
                    // stored order, while a type 5 list comes back alphabetical.
                    switch (t)
                    {
                        case 2:
                            if (ld._classement != 0)
                            {
                                cmd = "SELECT RensListeTable.* FROM RensListeTable WHERE (((RensListeTable.numeroListe)=" + num.ToString() + ")) ORDER BY RensListeTable.ordre;";
                            }
                            else
                            {
                                cmd = "SELECT RensListeTable.* FROM RensListeTable WHERE (((RensListeTable.numeroListe)=" + num.ToString() + ")) ORDER BY RensListeTable.Nom;";
                            }
                            break;
                        default:
                            cmd = "SELECT RensListeTable.* FROM RensListeTable WHERE (((RensListeTable.numeroListe)=" + num.ToString() + ")) ORDER BY RensListeTable.Nom;";
                            break;
                    }
                    SqlCeCommand myCommand = new SqlCeCommand(cmd);
                    myCommand.Connection = myConnection;
                    SqlCeDataReader myReader = myCommand.ExecuteReader();

                    while (myReader.Read())
                    {
                        RensListe val = new RensListe();
                        // RensListeTable columns are read by position: 0 counter, 1 list number, 2
                        // ordre, 3 Nom.
                        if (!myReader.IsDBNull(0))
                        {
                            val._compteur = myReader.GetInt32(0);
                        }
                        if (!myReader.IsDBNull(1))
                        {
                            val._numeroListe = myReader.GetInt32(1);
                        }
                        if (!myReader.IsDBNull(2))
                        {
                            val._ordre = myReader.GetInt32(2);
                        }
                        if (!myReader.IsDBNull(3))
                        {
                            val._Nom = myReader.GetString(3);
                        }
                        // Entries are added to the definition object itself rather than to a
                        // separate list. The returned definitions therefore already carry their
                        // entries.
                        ld._m_RensListe.Add(val);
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
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int duration = (Environment.TickCount & Int32.MaxValue) - ticks;
                TVT.AjouteDebug("chercheListes: duration of SQL: " + duration.ToString() + "ms");
            }
            return myListeDef;
        }


        /// <summary>
        /// Re-reads the entries of a single list, using the same ordering rule as chercheListesCE
        /// (ordre only for type 2 with non-zero classement, otherwise Nom). The result is null, not
        /// empty, when the list has no rows or when the query fails before its first row. Callers
        /// must therefore test for null before using it.
        /// </summary>
        public List<QuaviZo.sources.RensListe> reloadListeCE(int compteurLRD, int type, int classement)
        {
            List<QuaviZo.sources.RensListe> myListe = null;
            SqlCeConnection myConnection = null;
            int ticks = Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new SqlCeConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    int num = compteurLRD;
                    string cmd;
                    int t = type;
                    switch (t)
                    {
                        case 2:
                            if (classement != 0)
                            {
                                cmd = "SELECT RensListeTable.* FROM RensListeTable WHERE (((RensListeTable.numeroListe)=" + num.ToString() + ")) ORDER BY RensListeTable.ordre;";
                            }
                            else
                            {
                                cmd = "SELECT RensListeTable.* FROM RensListeTable WHERE (((RensListeTable.numeroListe)=" + num.ToString() + ")) ORDER BY RensListeTable.Nom;";
                            }
                            break;
                        default:
                            cmd = "SELECT RensListeTable.* FROM RensListeTable WHERE (((RensListeTable.numeroListe)=" + num.ToString() + ")) ORDER BY RensListeTable.Nom;";
                            break;
                    }
                    SqlCeCommand myCommand = new SqlCeCommand(cmd);
                    myCommand.Connection = myConnection;
                    SqlCeDataReader myReader = myCommand.ExecuteReader();

                    while (myReader.Read())
                    {
                        RensListe val = new RensListe();
                        if (!myReader.IsDBNull(0))
                        {
                            val._compteur = myReader.GetInt32(0);
                        }
                        if (!myReader.IsDBNull(1))
                        {
                            val._numeroListe = myReader.GetInt32(1);
                        }
                        if (!myReader.IsDBNull(2))
                        {
                            val._ordre = myReader.GetInt32(2);
                        }
                        if (!myReader.IsDBNull(3))
                        {
                            val._Nom = myReader.GetString(3);
                        }
                        // The list is created lazily, on the first row. This is what makes a list
                        // with zero rows come back as null.
                        if (myListe == null)
                        {
                            myListe = new List<QuaviZo.sources.RensListe>();
                        }

                        myListe.Add(val);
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
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int duration = (Environment.TickCount & Int32.MaxValue) - ticks;
                TVT.AjouteDebug("chercheListes: duration of SQL: " + duration.ToString() + "ms");
            }
            return myListe;
        }



        /// <summary>
        /// Builds an IDRens for one record by reading its rows from RensString, RensMemo, RensNum
        /// and RensDate, in that order, into one _lid collection. It then passes the result to
        /// chargeIDInfosFile. The returned object is never null. On failure, it holds the number,
        /// the name and whatever items were read before the exception.
        /// </summary>
        public IDRens chargeIDCE(int numIDRens, string realName)
        {
            // The id number and name are set before any database work. They are therefore present
            // even when the connection or a query fails.
            IDRens leId = new IDRens();
            leId._numIDRens = numIDRens;
            leId._realName = realName;

            SqlCeConnection myConnection = null;
            int ticks = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string cmd;

                    // Each table is filtered on numID, with the record number placed directly into
                    // the SQL text as an integer.
                    cmd = "SELECT RensString.* FROM RensString WHERE (RensString.numID=" + numIDRens.ToString() + ");";
                    SqlCeCommand myCommand = new SqlCeCommand(cmd);
                    myCommand.Connection = myConnection;
                    SqlCeDataReader myReader = myCommand.ExecuteReader();

                    while (myReader.Read())
                    {

                        IDRensItem val = new IDRensItem();
                        if (!myReader.IsDBNull(0))
                        {
                            val._numIDRensItem = myReader.GetInt32(0);
                        }
                        if (!myReader.IsDBNull(1))
                        {
                            val._numIDRens = myReader.GetInt32(1);
                        }
                        if (!myReader.IsDBNull(2))
                        {
                            val._numeroChamp = myReader.GetInt32(2);
                        }
                        if (!myReader.IsDBNull(3))
                        {
                            val._rensString = myReader.GetString(3);
                        }
                        // Every item loaded by this method gets _mode 1, the same value in all
                        // four loops.
                        val._mode = 1;
                        leId._lid.Add(val);
                    }
                    myReader.Close();

                    // Memo rows are read into _rensString, just like string rows. Nothing on the
                    // item records which of the two tables it came from; only _numeroChamp can
                    // tell them apart.
                    cmd = "SELECT RensMemo.* FROM RensMemo WHERE (RensMemo.numID=" + numIDRens.ToString() + ");";
                    myCommand = new SqlCeCommand(cmd);
                    myCommand.Connection = myConnection;
                    myReader = myCommand.ExecuteReader();

                    while (myReader.Read())
                    {

                        IDRensItem val = new IDRensItem();
                        if (!myReader.IsDBNull(0))
                        {
                            val._numIDRensItem = myReader.GetInt32(0);
                        }
                        if (!myReader.IsDBNull(1))
                        {
                            val._numIDRens = myReader.GetInt32(1);
                        }
                        if (!myReader.IsDBNull(2))
                        {
                            val._numeroChamp = myReader.GetInt32(2);
                        }
                        if (!myReader.IsDBNull(3))
                        {
                            val._rensString = myReader.GetString(3);
                        }
                        val._mode = 1;
                        leId._lid.Add(val);
                    }
                    myReader.Close();

                    // Numeric values are read with GetInt32 into _rensNum. The value column must
                    // therefore hold 32-bit integers, or the read throws and the remaining tables
                    // are skipped.
                    cmd = "SELECT RensNum.* FROM RensNum WHERE (RensNum.numID=" + numIDRens.ToString() + ");";
                    myCommand = new SqlCeCommand(cmd);
                    myCommand.Connection = myConnection;
                    myReader = myCommand.ExecuteReader();

                    while (myReader.Read())
                    {

                        IDRensItem val = new IDRensItem();
                        if (!myReader.IsDBNull(0))
                        {
                            val._numIDRensItem = myReader.GetInt32(0);
                        }
                        if (!myReader.IsDBNull(1))
                        {
                            val._numIDRens = myReader.GetInt32(1);
                        }
                        if (!myReader.IsDBNull(2))
                        {
                            val._numeroChamp = myReader.GetInt32(2);
                        }
                        if (!myReader.IsDBNull(3))
                        {
                            val._rensNum = myReader.GetInt32(3);
                        }
                        val._mode = 1;
                        leId._lid.Add(val);
                    }
                    myReader.Close();
                    myReader.Dispose();

                    // Date values go into _rensDate as DateTime. This is the last of the four
                    // tables, so date items always end up at the end of _lid.
                    cmd = "SELECT RensDate.* FROM RensDate WHERE (RensDate.numID=" + numIDRens.ToString() + ");";
                    myCommand = new SqlCeCommand(cmd);
                    myCommand.Connection = myConnection;
                    myReader = myCommand.ExecuteReader();

                    while (myReader.Read())
                    {

                        IDRensItem val = new IDRensItem();
                        if (!myReader.IsDBNull(0))
                        {
                            val._numIDRensItem = myReader.GetInt32(0);
                        }
                        if (!myReader.IsDBNull(1))
                        {
                            val._numIDRens = myReader.GetInt32(1);
                        }
                        if (!myReader.IsDBNull(2))
                        {
                            val._numeroChamp = myReader.GetInt32(2);
                        }
                        if (!myReader.IsDBNull(3))
                        {
                            val._rensDate = myReader.GetDateTime(3);
                        }

                        val._mode = 1;
                        leId._lid.Add(val);
                    }
                    myReader.Close();
                    myReader.Dispose();


                    // This call runs only after all four queries have succeeded, while the
                    // connection is still open. If any query throws, the call is skipped.
                    chargeIDInfosFile(leId, realName);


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
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int duration = (Environment.TickCount & Int32.MaxValue) - ticks;
                TVT.AjouteDebug("chargeID: duration of SQL: " + duration.ToString() + "ms");
            }
            return leId;
        }












        /// <summary>
        /// Applies one change to RensString on a connection the caller has already opened; this
        /// method neither opens nor closes it. commande 1 deletes the row, 2 rewrites its text, and
        /// 3 inserts a new row and adds its counter to res. Any other commande does nothing.
        /// </summary>
        public void effectueModifsIDStringCE(ref SqlCeConnection myConnection, valiseAModifIDLigne vl, ref valiseAModifRes res)
        {

            string cmd;


            int num;

            switch (vl.commande)
            {
                case 1:
                    {
                        // The row to delete is identified by its CompteurRens counter, taken from
                        // vl.numIDRensItem.
                        cmd = "DELETE FROM RensString WHERE ((CompteurRens)=" + vl.numIDRensItem + ");";
                        SqlCeCommand myCommand = new SqlCeCommand(cmd);
                        myCommand.Connection = myConnection;
                        myCommand.ExecuteNonQuery();


                        break;
                    }
                case 2:
                    {
                        // The question mark is a positional placeholder. The parameter added below
                        // fills it by position, and its @datas name acts only as a label.
                        cmd = "UPDATE RensString SET [datas]=? WHERE (([CompteurRens])=" + vl.numIDRensItem + ");";

                        TVT.AjouteDebug("update effectueModifsIDString:" + cmd);
                        SqlCeCommand myCommand = new SqlCeCommand(cmd);

                        // Null and empty text are both stored as an empty string, so the two
                        // cannot be told apart after saving.
                        if ((vl.str == null) || (vl.str == ""))
                        {
                            myCommand.Parameters.Add("@datas", SqlDbType.NVarChar, 255).Value = "";
                        }
                        else
                        {
                            // The declared size is the length plus one, doubled. For example,
                            // "abc" gives (3 + 1) * 2 = 8.
                            int taille = vl.str.Length;
                            taille = taille + 1;
                            myCommand.Parameters.Add("@datas", SqlDbType.NVarChar, taille * 2).Value = vl.str;

                        }

                        myCommand.Connection = myConnection;
                        myCommand.ExecuteNonQuery();


                        break;
                    }
                case 3:
                    {
                        // Only the text travels as a parameter. numID and numeroChamp are added to
                        // the SQL as quoted literals.
                        cmd = "INSERT INTO RensString([datas],[numId],[numeroChamp]) VALUES (?,";
                        cmd = cmd + "'" + vl.numID + "',";
                        cmd = cmd + "'" + vl.numeroChamp + "');";

                        TVT.AjouteDebug("ajoute effectueModifsIDString:" + cmd);
                        SqlCeCommand myCommand = new SqlCeCommand(cmd);

                        if ((vl.str == null) || (vl.str == ""))
                        {
                            myCommand.Parameters.Add("@datas", SqlDbType.NVarChar, 255).Value = "";
                        }
                        else
                        {
                            int taille = vl.str.Length;
                            taille = taille + 1;
                            myCommand.Parameters.Add("@datas", SqlDbType.NVarChar, taille * 2).Value = vl.str;
                        }

                        myCommand.Connection = myConnection;
                        myCommand.ExecuteNonQuery();

                        // Reusing the same command and connection, @@Identity returns the counter
                        // the insert just assigned. This read must come right after the insert,
                        // before any other insert on this connection.
                        cmd = "Select @@Identity";
                        myCommand.CommandText = cmd;
                        num = Convert.ToInt32(myCommand.ExecuteScalar());

                        // The result pairs the item's position in the caller's list with its new
                        // database counter. This lets the caller attach the counter to the right
                        // in-memory item.
                        valiseAModifResLigne resLigne = new valiseAModifResLigne();
                        resLigne.placeDansLID = vl.placeDansLID;
                        resLigne.compteur = num;
                        res.ligne.Add(resLigne);
                        break;
                    }
            }

        }

        /// <summary>
        /// Same flow as effectueModifsIDStringCE, but against RensMemo. There the text column is
        /// val and the row counter is compteur.
        /// </summary>
        public void effectueModifsIDMemoCE(ref SqlCeConnection myConnection, valiseAModifIDLigne vl, ref valiseAModifRes res)
        {
            string cmd;
            int num;
            switch (vl.commande)
            {
                case 1:
                    {
                        // Deletes the memo row whose compteur matches vl.numIDRensItem.
                        cmd = "DELETE FROM RensMemo WHERE ((compteur)=" + vl.numIDRensItem + ");";

                        SqlCeCommand myCommand = new SqlCeCommand(cmd);
                        myCommand.Connection = myConnection;
                        myCommand.ExecuteNonQuery();


                        break;
                    }
                case 2:
                    {
                        cmd = "UPDATE RensMemo SET [val]=? WHERE (([compteur])=" + vl.numIDRensItem + ");";

                        TVT.AjouteDebug("update effectueModifsIDString:" + cmd);
                        SqlCeCommand myCommand = new SqlCeCommand(cmd);

                        // As in the string helper, a null or empty value is saved as an empty
                        // string with size 255. Any other value gets (length + 1) * 2.
                        if ((vl.str == null) || (vl.str == ""))
                        {
                            myCommand.Parameters.Add("@val", SqlDbType.NVarChar, 255).Value = "";
                        }
                        else
                        {
                            int taille = vl.str.Length;
                            taille = taille + 1;
                            myCommand.Parameters.Add("@val", SqlDbType.NVarChar, taille * 2).Value = vl.str;

                        }

                        myCommand.Connection = myConnection;
                        myCommand.ExecuteNonQuery();

                        break;
                    }
                case 3:
                    {
                        cmd = "INSERT INTO RensMemo([val],[numId],[numeroChamp]) VALUES (?,";
                        cmd = cmd + "'" + vl.numID + "',";
                        cmd = cmd + "'" + vl.numeroChamp + "');";

                        TVT.AjouteDebug("ajoute effectueModifsIDString:" + cmd);
                        SqlCeCommand myCommand = new SqlCeCommand(cmd);

                        if ((vl.str == null) || (vl.str == ""))
                        {
                            myCommand.Parameters.Add("@val", SqlDbType.NVarChar, 255).Value = "";
                        }
                        else
                        {
                            int taille = vl.str.Length;
                            taille = taille + 1;
                            myCommand.Parameters.Add("@val", SqlDbType.NVarChar, taille * 2).Value = vl.str;
                        }

                        myCommand.Connection = myConnection;
                        myCommand.ExecuteNonQuery();
                        // After the insert, @@Identity fetches the new compteur so that res can
                        // report it against vl.placeDansLID.
                        cmd = "Select @@Identity";
                        myCommand.CommandText = cmd;
                        num = Convert.ToInt32(myCommand.ExecuteScalar());

                        valiseAModifResLigne resLigne = new valiseAModifResLigne();
                        resLigne.placeDansLID = vl.placeDansLID;
                        resLigne.compteur = num;
                        res.ligne.Add(resLigne);
                        break;
                    }
            }
        }

        /// <summary>
        /// Applies one change to RensNum on the caller's open connection. Unlike the text helpers,
        /// no parameter is used: vl.num is written into the SQL as a quoted literal.
        /// </summary>
        public void effectueModifsIDNumCE(ref SqlCeConnection myConnection, valiseAModifIDLigne vl, ref valiseAModifRes res)
        {
            string cmd;
            int num;
            switch (vl.commande)
            {
                case 1:
                    {
                        // Deletes the numeric row whose CompteurRensNum equals vl.numIDRensItem.
                        cmd = "DELETE FROM RensNum WHERE ((CompteurRensNum)=" + vl.numIDRensItem + ");";

                        SqlCeCommand myCommand = new SqlCeCommand(cmd);
                        myCommand.Connection = myConnection;
                        myCommand.ExecuteNonQuery();

                        break;
                    }
                case 2:
                    {
                        // The number is quoted as text in the SET clause, so the engine converts
                        // it to the column type when the statement runs.
                        cmd = "UPDATE RensNum SET [val]='" + vl.num + "' WHERE (([CompteurRensNum])=" + vl.numIDRensItem + ");";

                        TVT.AjouteDebug("update effectueModifsIDNum:" + cmd);
                        SqlCeCommand myCommand = new SqlCeCommand(cmd);

                        myCommand.Connection = myConnection;
                        myCommand.ExecuteNonQuery();


                        break;
                    }
                case 3:
                    {

                        // All three values (number, record id and field number) are placed in the
                        // statement as quoted literals.
                        cmd = "INSERT INTO RensNum([val],[numId],[numeroChamp]) VALUES (";
                        cmd = cmd + "'" + vl.num + "',";
                        cmd = cmd + "'" + vl.numID + "',";
                        cmd = cmd + "'" + vl.numeroChamp + "');";

                        TVT.AjouteDebug("ajoute effectueModifsIDNum:" + cmd);
                        SqlCeCommand myCommand = new SqlCeCommand(cmd);

                        myCommand.Connection = myConnection;
                        myCommand.ExecuteNonQuery();

                        cmd = "Select @@Identity";
                        myCommand.CommandText = cmd;
                        // The counter of the new RensNum row is read back on the same connection
                        // and reported against the item's position.
                        num = Convert.ToInt32(myCommand.ExecuteScalar());

                        valiseAModifResLigne resLigne = new valiseAModifResLigne();
                        resLigne.placeDansLID = vl.placeDansLID;
                        resLigne.compteur = num;
                        res.ligne.Add(resLigne);

                        break;
                    }
            }
        }
        /// <summary>
        /// Applies one change to RensDate on the caller's open connection. The date is first turned
        /// into text and then written into the SQL as a literal.
        /// </summary>
        public void effectueModifsIDDateCE(ref SqlCeConnection myConnection, valiseAModifIDLigne vl, ref valiseAModifRes res)
        {
            string cmd;
            int num;
            string dtstr;
            switch (vl.commande)
            {
                case 1:
                    {
                        cmd = "DELETE FROM RensDate WHERE ((CompteurRensDate)=" + vl.numIDRensItem + ");";

                        SqlCeCommand myCommand = new SqlCeCommand(cmd);
                        myCommand.Connection = myConnection;
                        myCommand.ExecuteNonQuery();

                        break;
                    }
                case 2:
                    {
                        // The format keeps only the minute, so seconds and fractions of vl.date
                        // are dropped. A time of 10:15:42 is saved as 10:15.
                        dtstr = vl.date.ToString("yyyy-MM-dd HH:mm");

                        cmd = "UPDATE RensDate SET [val]='" + dtstr + "' WHERE (([CompteurRensDate])=" + vl.numIDRensItem + ");";

                        TVT.AjouteDebug("update effectueModifsIDDate:" + cmd);
                        SqlCeCommand myCommand = new SqlCeCommand(cmd);

                        myCommand.Connection = myConnection;
                        myCommand.ExecuteNonQuery();

                        break;
                    }
                case 3:
                    {

                        // Inserts use the same minute-precision text as updates, so dates saved
                        // either way can be compared at the minute.
                        dtstr = vl.date.ToString("yyyy-MM-dd HH:mm");
                        cmd = "INSERT INTO RensDate([val],[numId],[numeroChamp]) VALUES (";

                        cmd = cmd + "'" + dtstr + "',";
                        cmd = cmd + "'" + vl.numID + "',";
                        cmd = cmd + "'" + vl.numeroChamp + "');";

                        TVT.AjouteDebug("ajoute effectueModifsIDDate:" + cmd);
                        SqlCeCommand myCommand = new SqlCeCommand(cmd);

                        myCommand.Connection = myConnection;
                        myCommand.ExecuteNonQuery();

                        cmd = "Select @@Identity";
                        myCommand.CommandText = cmd;
                        // The counter of the new date row is read back and reported to the caller,
                        // just as in the other insert branches.
                        num = Convert.ToInt32(myCommand.ExecuteScalar());

                        valiseAModifResLigne resLigne = new valiseAModifResLigne();
                        resLigne.placeDansLID = vl.placeDansLID;
                        resLigne.compteur = num;
                        res.ligne.Add(resLigne);
                        break;
                    }
            }
        }




        /// <summary>
        /// Applies a batch of changes in list order on one connection opened from
        /// myConnectionString, which is distinct from the read string. Each line goes to the helper
        /// for its typeChamp. The statements are not grouped: if one throws, the lines before it
        /// stay written, the rest are skipped, and the returned result still lists the inserts
        /// already made.
        /// </summary>
        public valiseAModifRes effectueModifsIDCE(valiseAModifID vAM)
        {
            valiseAModifRes myRes = new valiseAModifRes();

            TVT.AjouteDebug("effectueModifsID");
            // A null or empty batch returns null rather than an empty result. Callers therefore
            // need a null check in addition to reading res.ligne.
            if ((vAM == null) || (vAM.val == null) || (vAM.val.Count == 0))
            {
                return null;
            }

            SqlCeConnection myConnection = null;
            int ticks = Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();


                    for (int i = 0; i < vAM.val.Count; i++)
                    {

                        valiseAModifIDLigne vl = vAM.val[i];

                        // Only the typeChamp values 1, 2, 3 and 5 lead to a database change. Any
                        // other value, such as 4, is passed over without a statement and without a
                        // result line.
                        switch (vl.typeChamp)
                        {
                            case 1:
                                effectueModifsIDStringCE(ref myConnection, vl, ref myRes);
                                break;		// 1 String
                            case 2:
                                effectueModifsIDNumCE(ref myConnection, vl, ref myRes);
                                break;		// 2 Num
                            case 3:
                                effectueModifsIDMemoCE(ref myConnection, vl, ref myRes);
                                break;		// 3 Memo non indexed
                            case 5:
                                effectueModifsIDDateCE(ref myConnection, vl, ref myRes);
                                break;		// 5 Date
                            default:
                                break;
                        }

                    }
                }

            }
            catch (Exception ex)
            {
                // Besides being stored in error, the message is written to the debug log, because
                // the caller otherwise receives a normal-looking result.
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
            if (TVT.traceDuration)
            {
                int duration = (Environment.TickCount & Int32.MaxValue) - ticks;
                TVT.AjouteDebug("effectueModifsID: duration of SQL: " + duration.ToString() + "ms");
            }
            TVT.AjouteDebug("effectueModifsID fin");
            // myRes is returned even after a failure. It then holds one line for each insert
            // completed before the exception.
            return myRes;
        }

    }

}
