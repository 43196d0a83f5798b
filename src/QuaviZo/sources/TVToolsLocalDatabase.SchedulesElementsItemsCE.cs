/*
 * Loads, saves and deletes schedules, their elements and the elements' items in a SQL Server
 * Compact database, one level of the hierarchy at a time. effectueModifsCE opens one connection
 * and walks a batch of changes down the tree: each parent is saved before its children, so a key
 * the database has just assigned can become the children's foreign key. The create, update and
 * delete helpers all work on a connection the caller has already opened. Keys read from the
 * database or from @@Identity are written back into the passed objects, and the timing and error
 * reporting go through TVT and the shared error field.
 */
using System;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;

namespace QuaviZo.sources
{
	public partial class TVToolsLocalDatabase
	{
        /// <summary>
        /// Removes a schedule with all its elements and their items; the caller must pass an open
        /// connection.
        /// </summary>
        public void detruitScheduleCE(ref SqlCeConnection myConnection, int compteurS)
        {
            // Si compteur vaut 0, passe au suivant
            if (compteurS == 0)
            {
                // A counter of 0 is the value the save methods read as "not stored yet", so there
                // is nothing to delete.
                return;
            }

            // Efface
            TVT.AjouteDebug("doit detruire Schedule Compteur:" + compteurS.ToString());
            string sql = "SELECT ScheduleElements.* FROM ScheduleElements WHERE (((ScheduleElements.ScheduleID)=" + compteurS + "));";

            // Query can be constructed using the SqlCommand class
            SqlCeCommand myCommand = new SqlCeCommand(sql);
            myCommand.Connection = myConnection;

            // The element IDs are collected into a list and the reader is closed before any DELETE
            // runs on the same connection.
            SqlCeDataReader myReader = myCommand.ExecuteReader();
            List<int> lesSels = new List<int>();
            while (myReader.Read())
            {
                SElement s = readSElementCE(myReader);
                if (s != null)
                {
                    lesSels.Add(s.CompteurSE);
                }
            }
            myReader.Close();
            myReader.Dispose();

            if (lesSels.Count > 0)
            {
                for (int i = 0; i < lesSels.Count; i++)
                {
                    // Items point at their element through SEID, so each element's items are
                    // deleted by that key before the element rows go.
                    sql = "DELETE FROM ScheduleElementItems WHERE SEID=" + lesSels[i] + ";";

                    myCommand = new SqlCeCommand(sql);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }

            // The order runs from children to parents: items first, then elements, then the
            // schedule row itself.
            sql = "DELETE FROM ScheduleElements WHERE (((ScheduleElements.ScheduleID)=" + compteurS + "));";

            myCommand = new SqlCeCommand(sql);
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();

            sql = "DELETE FROM Schedules WHERE ((CompteurS)=" + compteurS + ");";

            myCommand = new SqlCeCommand(sql);
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();
        }

        /// <summary>
        /// Maps the current reader row to an SElement by column position (0 counter, 1 name, 2
        /// start, 3 end, 4 schedule ID, 5 parameter string), so it relies on the ScheduleElements.*
        /// column order. A NULL column leaves that field at the SElement default, and the method
        /// always returns a new object.
        /// </summary>
        public SElement readSElementCE(SqlCeDataReader myReader)
        {
            SElement se = new SElement();

            if (!myReader.IsDBNull(0))
            {
                se.CompteurSE = myReader.GetInt32(0);
            }
            if (!myReader.IsDBNull(1))
            {
                se.SEName = myReader.GetString(1);
            }
            if (!myReader.IsDBNull(2))
            {
                se._StartTime = myReader.GetDateTime(2);
            }
            if (!myReader.IsDBNull(3))
            {
                se._EndTime = myReader.GetDateTime(3);
            }
            if (!myReader.IsDBNull(4))
            {
                se.ScheduleID = myReader.GetInt32(4);
            }
            if (!myReader.IsDBNull(5))
            {
                se.paramSE = myReader.GetString(5);
            }

            return se;
        }

        /// <summary>
        /// Appends, and does not replace, the elements of schedule s to s.sel, ordered by start
        /// time. It then loads each element's items into that element's _seil.
        /// </summary>
        public void readAllSElementOfScheduleCE(ref SqlCeConnection myConnection, Schedule s)
        {
            string sql = "SELECT ScheduleElements.* FROM ScheduleElements WHERE (((ScheduleElements.ScheduleID)=" + s.CompteurS + ")) ORDER BY ScheduleElements.StartTime;";

            // Query can be constructed using the SqlCommand class
            SqlCeCommand myCommand = new SqlCeCommand(sql);
            myCommand.Connection = myConnection;

            SqlCeDataReader myReader = myCommand.ExecuteReader();
            while (myReader.Read())
            {
                SElement se = readSElementCE(myReader);
                s.sel.Add(se);
            }
            myReader.Close();
            myReader.Dispose();

            // The items are read only after the element reader is closed, one query per element,
            // on the same connection.
            if (s.sel.Count > 0)
            {
                for (int i = 0; i < s.sel.Count; i++)
                {
                    readAllSEItemOfSElementCE(ref myConnection, s.sel[i]);
                }
            }
        }

        /// <summary>
        /// Inserts se as a new ScheduleElements row. It keeps ScheduleID from se and writes the new
        /// identity back into se.CompteurSE.
        /// </summary>
        public void creeSElementCE(ref SqlCeConnection myConnection, ref SElement se)
        {
            string sql;

            // Dates are stored to the minute only; a start of 14:05:37 is written as '... 14:05',
            // so the seconds are lost on a round trip.
            string strStartTime = se._StartTime.ToString("yyyy-MM-dd HH:mm");
            string strEndTime = se._EndTime.ToString("yyyy-MM-dd HH:mm");

            string astrColumns = "[SEName],[StartTime],[EndTime],[ScheduleID],[paramSE]";

            sql = "INSERT INTO ScheduleElements(" + astrColumns + ") VALUES (";
            // The two ? markers are positional, so the parameters must be added in the same order:
            // SEName first, then paramSE.
            sql += "?,";
            sql += "'" + strStartTime + "',";
            sql += "'" + strEndTime + "',";
            sql += "'" + se.ScheduleID + "',";
            sql += "?);";
            TVT.AjouteDebug("creeSElement:" + sql);

            // Because se is passed by ref, these null-to-empty replacements stay in the caller's
            // object after the call.
            if (se.SEName == null) { se.SEName = ""; }
            if (se.paramSE == null) { se.paramSE = ""; }

            SqlCeCommand myCommand = new SqlCeCommand(sql);

            myCommand.Parameters.Add("@SEName", SqlDbType.NVarChar, 50).Value = se.SEName;
            if ((se.paramSE == null) || (se.paramSE == ""))
            {
                myCommand.Parameters.Add("@paramSE", SqlDbType.NVarChar, 255).Value = "";
            }
            else
            {
                // The declared parameter size is (length + 1) * 2. For "abc" that gives 4 * 2 = 8;
                // an empty value uses a fixed size of 255 instead.
                int len1 = se.paramSE.Length;
                len1++;
                myCommand.Parameters.Add("@paramSE", SqlDbType.NVarChar, len1 * 2).Value = se.paramSE;
            }

            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();

            // @@Identity is read on the same command and connection right after the insert, which
            // gives the key of the row just created.
            sql = "Select @@Identity";
            myCommand.CommandText = sql;
            se.CompteurSE = Convert.ToInt32(myCommand.ExecuteScalar());
            myCommand.Dispose();
        }

        /// <summary>
        /// Rewrites the name, times and parameter string of the row whose CompteurSE matches.
        /// ScheduleID is not changed, and if no row matches, nothing is updated and no error is
        /// raised.
        /// </summary>
        public void updateSElementCE(ref SqlCeConnection myConnection, ref SElement se)
        {
            string sql;

            string strStartTime = se._StartTime.ToString("yyyy-MM-dd HH:mm");
            string strEndTime = se._EndTime.ToString("yyyy-MM-dd HH:mm");

            sql = "UPDATE ScheduleElements SET [SEName]=?,";
            sql += " [StartTime]='" + strStartTime + "',";
            sql += " [EndTime]='" + strEndTime + "',";
            sql += " [paramSE]=?";
            sql += " WHERE (([CompteurSE])=" + se.CompteurSE + ");";
            TVT.AjouteDebug("updateSElement:" + sql);

            // Only SEName is normalized here; a null paramSE is sent as an empty string but is
            // left null in se.
            if (se.SEName == null) { se.SEName = ""; }

            SqlCeCommand myCommand = new SqlCeCommand(sql);

            myCommand.Parameters.Add("@SEName", SqlDbType.NVarChar, 50).Value = se.SEName;
            if ((se.paramSE == null) || (se.paramSE == ""))
            {
                myCommand.Parameters.Add("@paramSE", SqlDbType.NVarChar, 255).Value = "";
            }
            else
            {
                int len1 = se.paramSE.Length;
                len1++;
                myCommand.Parameters.Add("@paramSE", SqlDbType.NVarChar, len1 * 2).Value = se.paramSE;
            }

            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();
        }

        /// <summary>
        /// Saves se by choosing between insert and update. Counter 0 inserts under scheduleID; an
        /// existing row is updated; a non-zero counter with no row is inserted again under a new
        /// key.
        /// </summary>
        public void updateSElementOuCreeCE(ref SqlCeConnection myConnection, ref SElement se, int scheduleID)
        {
            // Si compteur vaut 0, crée
            if (se.CompteurSE == 0)
            {
                // The parent's ID is assigned only on this path; on the two other paths se keeps
                // the ScheduleID it already has.
                se.ScheduleID = scheduleID;
                creeSElementCE(ref myConnection, ref se);
                return;
            }
            // Sinon, cherche existant
            string sql = "SELECT ScheduleElements.* FROM ScheduleElements WHERE (((ScheduleElements.CompteurSE)=" + se.CompteurSE + "));";

            // Query can be constructed using the SqlCommand class
            SqlCeCommand myCommand = new SqlCeCommand(sql);
            myCommand.Connection = myConnection;

            SqlCeDataReader myReader = myCommand.ExecuteReader();
            // The reader is only used to test whether a row exists, and it is closed before the
            // update command runs on the same connection.
            if (myReader.Read())
            {
                // Fait un update
                myReader.Close();
                myReader.Dispose();

                updateSElementCE(ref myConnection, ref se);
                return;
            }
            // Sinon, crée
            myReader.Close();
            myReader.Dispose();

            // The counter was not found, so a new row is created and se.CompteurSE is replaced by
            // the newly assigned identity.
            creeSElementCE(ref myConnection, ref se);
        }

        /// <summary>
        /// Deletes one element row, then every item whose SEID equals that counter. Both statements
        /// run even when no element row matched.
        /// </summary>
        public void detruitSElementCE(ref SqlCeConnection myConnection, int compteurSE)
        {
            // Efface
            TVT.AjouteDebug("doit detruire SElement Compteur:" + compteurSE.ToString());
            string sql;

            sql = "DELETE FROM ScheduleElements WHERE ((CompteurSE)=" + compteurSE + ");";

            SqlCeCommand myCommand = new SqlCeCommand(sql);
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();

            // Efface les seitems
            sql = "DELETE FROM ScheduleElementItems WHERE ((SEID)=" + compteurSE + ");";

            myCommand = new SqlCeCommand(sql);
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();
        }

        /// <summary>
        /// Maps the current reader row to an SEItem by position (0 counter, 1 SEID, 2 media item, 3
        /// type, 4 order1, 5 condition, 6 duration, 7 parameter string). NULL columns keep their
        /// defaults.
        /// </summary>
        public SEItem readSEItemCE(SqlCeDataReader myReader)
        {
            SEItem sei = new SEItem();

            if (!myReader.IsDBNull(0))
            {
                sei.CompteurSEI = myReader.GetInt32(0);
            }
            if (!myReader.IsDBNull(1))
            {
                sei.SEID = myReader.GetInt32(1);
            }
            if (!myReader.IsDBNull(2))
            {
                sei.MediaItemID = myReader.GetInt32(2);
            }
            if (!myReader.IsDBNull(3))
            {
                sei.typeSEI = myReader.GetInt32(3);
            }
            if (!myReader.IsDBNull(4))
            {
                sei.order = myReader.GetInt32(4);
            }
            if (!myReader.IsDBNull(5))
            {
                sei._condSEI = myReader.GetString(5);
            }
            if (!myReader.IsDBNull(6))
            {
                sei._duration = myReader.GetInt32(6);
            }
            if (!myReader.IsDBNull(7))
            {
                sei._paramSEI = myReader.GetString(7);
            }

            return sei;
        }

        /// <summary>
        /// Appends the items of se to se._seil, ordered by order1, using the caller's open
        /// connection.
        /// </summary>
        public void readAllSEItemOfSElementCE(ref SqlCeConnection myConnection, SElement se)
        {
            int compte = se.CompteurSE;

            string sql = "SELECT * FROM ScheduleElementItems WHERE SEID=" + compte + " ORDER BY order1;";

            // Query can be constructed using the SqlCommand class
            SqlCeCommand myCommand = new SqlCeCommand(sql);
            myCommand.Connection = myConnection;

            SqlCeDataReader myReader = myCommand.ExecuteReader();
            while (myReader.Read())
            {
                SEItem sei = readSEItemCE(myReader);
                se._seil.Add(sei);
            }
            myReader.Close();
            myReader.Dispose();
        }

        /// <summary>
        /// Reads an element's items on its own connection opened with the read connection string. A
        /// counter of 0 returns null, while a failure stores the message in error and returns the
        /// items read so far, possibly an empty list.
        /// </summary>
        public List<SEItem> readAllSEItemOfSElementCE(int compteur)
        {
            if (compteur == 0)
            {
                return null;
            }

            List<SEItem> peis = new List<SEItem>();
            
            SqlCeConnection myConnection = null;
            // TickCount is masked with Int32.MaxValue so that the start and end values, and their
            // difference, stay non-negative.
            int duree0 = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(this.myConnectionStringRead);
                
                if (myConnection != null)
                {
                    myConnection.Open();

                    int compte = compteur;

                    string sql = "SELECT ScheduleElementItems.* FROM ScheduleElementItems WHERE (((ScheduleElementItems.SEID)=" + compte + ")) ORDER BY ScheduleElementItems.order1;";

                    // Query can be constructed using the SqlCommand class
                    SqlCeCommand myCommand = new SqlCeCommand(sql);
                    myCommand.Connection = myConnection;

                    SqlCeDataReader myReader = myCommand.ExecuteReader();
                    while (myReader.Read())
                    {
                        SEItem sei = readSEItemCE(myReader);
                        peis.Add(sei);
                    }
                    myReader.Close();
                    myReader.Dispose();
                }
            }
            catch (Exception e)
            {
                // The exception is not rethrown; the caller can tell that it happened only through
                // error.
                error = e.Message;
            }
            finally 
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) { myConnection.Close(); }
                    myConnection.Dispose();
                }
            }

            if (TVT.traceDuration)
            {
                int duree1 = Environment.TickCount & Int32.MaxValue;
                // The mask also handles wraparound: with duree0 = 2147483640 and duree1 = 5, 5 -
                // 2147483640 = -2147483635, and masking that gives 13 ms.
                int duree = (duree1 - duree0) & Int32.MaxValue;
                TVT.AjouteDebug("readAllSEItemOfSElement: duration of SQL: " + duree.ToString() + "ms");
            }

            return peis;
        }

        /// <summary>
        /// Inserts sei as a new ScheduleElementItems row and writes the new identity into
        /// sei.CompteurSEI. Unlike the element insert, null strings are not written back into sei.
        /// </summary>
        public void creeSEItemCE(ref SqlCeConnection myConnection, ref SEItem sei)
        {
            string sql;

            string astrColumns = "[SEID],[MediaItemID],[typeSEI],[order1],[condSEI],[duration],[paramSEI]";
            
            sql = "INSERT INTO ScheduleElementItems(" + astrColumns + ") VALUES (";
            // The numeric fields are written as quoted literals, and only the condition and
            // parameter strings go through the two positional ? parameters.
            sql += "'" + sei.SEID + "',";
            sql += "'" + sei.MediaItemID +"',";
            sql += "'" + sei.typeSEI +"',";
            sql += "'" + sei.order + "',";
            sql += "?,";
            sql += "'" + sei._duration + "',";
            sql += "?);";
            TVT.AjouteDebug("creeSEItem:" + sql);

            SqlCeCommand myCommand = new SqlCeCommand(sql);

            // The condition parameter must be added before the parameter string, matching the
            // order of the ? markers in the statement.
            if ((sei._condSEI == null) || (sei._condSEI == ""))
            {
                myCommand.Parameters.Add("@condSEI", SqlDbType.NVarChar, 255).Value = "";
            }
            else
            {
                int len1 = sei._condSEI.Length;
                len1++;
                myCommand.Parameters.Add("@condSEI", SqlDbType.NVarChar, len1 * 2).Value = sei._condSEI;
            }
            
            
            if ((sei._paramSEI == null) || (sei._paramSEI == ""))
            {
                myCommand.Parameters.Add("@paramSEI", SqlDbType.NVarChar, 255).Value = "";
            }
            else
            {
                int len2 = sei._paramSEI.Length;
                len2++;
                myCommand.Parameters.Add("@paramSEI", SqlDbType.NVarChar, len2 * 2).Value = sei._paramSEI;
            }

            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();

            sql = "Select @@Identity";
            myCommand.CommandText = sql;
            // The key comes from @@Identity on the same connection, read straight after the
            // insert.
            sei.CompteurSEI = Convert.ToInt32(myCommand.ExecuteScalar());
            myCommand.Dispose();
        }

        /// <summary>
        /// Updates every item column except SEID for the row with the matching CompteurSEI, so an
        /// item cannot be moved to another element this way.
        /// </summary>
        public void updateSEItemCE(ref SqlCeConnection myConnection, ref SEItem sei)
        {
            string sql;

            sql = "UPDATE ScheduleElementItems SET " + "[MediaItemID]='" + sei.MediaItemID + "'," + "[typeSEI]='" + sei.typeSEI + "'," + "[order1]='" + sei.order + "'," + "[condSEI]=?," + "[duration]='" + sei._duration + "'," + "[paramSEI]=?" + " WHERE (([CompteurSEI])=" + sei.CompteurSEI + ");";
            TVT.AjouteDebug("updateSEItem:" + sql);

            SqlCeCommand myCommand = new SqlCeCommand(sql);

            if ((sei._condSEI == null) || (sei._condSEI == ""))
            {
                myCommand.Parameters.Add("@condSEI", SqlDbType.NVarChar, 255).Value = "";
            }
            else
            {
                int len1 = sei._condSEI.Length;
                len1++;
                myCommand.Parameters.Add("@condSEI", SqlDbType.NVarChar, len1 * 2).Value = sei._condSEI;
            }


            if ((sei._paramSEI == null) || (sei._paramSEI == ""))
            {
                myCommand.Parameters.Add("@paramSEI", SqlDbType.NVarChar, 255).Value = "";
            }
            else
            {
                int len2 = sei._paramSEI.Length;
                len2++;
                myCommand.Parameters.Add("@paramSEI", SqlDbType.NVarChar, len2 * 2).Value = sei._paramSEI;
            }

            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();
        }

        /// <summary>
        /// Chooses between insert and update in the same way as updateSElementOuCreeCE. SEID is
        /// taken from the argument only when the counter is 0; otherwise the item keeps its own
        /// SEID.
        /// </summary>
        public void updateSEItemOuCreeCE(ref SqlCeConnection myConnection, ref SEItem sei, int SEID)
        {
            // Si compteur vaut 0, crée
            if (sei.CompteurSEI == 0)
            {
                sei.SEID = SEID;
                creeSEItemCE(ref myConnection, ref sei);
                return;
            }
            // Sinon, cherche existant
            string sql = "SELECT ScheduleElementItems.* FROM ScheduleElementItems WHERE (((ScheduleElementItems.CompteurSEI)=" + sei.CompteurSEI + "));";

            // Query can be constructed using the SqlCommand class
            SqlCeCommand myCommand = new SqlCeCommand(sql);
            myCommand.Connection = myConnection;

            SqlCeDataReader myReader = myCommand.ExecuteReader();
            if (myReader.Read())
            {
                // Fait un update
                myReader.Close();
                myReader.Dispose();

                updateSEItemCE(ref myConnection, ref sei);
                return;
            }
            // Sinon, crée
            myReader.Close();
            myReader.Dispose();

            creeSEItemCE(ref myConnection, ref sei);
        }

        public void detruitSEItemCE(ref SqlCeConnection myConnection, int compteurSEI)
        {
            // Efface
            TVT.AjouteDebug("doit detruire SEItem Compteur:" + compteurSEI.ToString());
            string sql;

            sql = "DELETE FROM ScheduleElementItems WHERE ((CompteurSEI)=" + compteurSEI + ");";

            SqlCeCommand myCommand = new SqlCeCommand(sql);
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();
        }


        /// <summary>
        /// Applies a whole change batch on one connection opened with the write connection string:
        /// saves for nested schedules, then standalone elements, then standalone items, then
        /// deletes elements, items and schedules. The first exception stops the batch and is logged
        /// and kept in error. No transaction is opened here, so statements that already ran stay
        /// applied.
        /// </summary>
        public void effectueModifsCE(valiseAModif vAM)
        {
            int compte;
            TVT.AjouteDebug("effectueModifs");
            SqlCeConnection myConnection = null;
            int duree0 = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(this.myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();

                    List<Schedule> lesSLs = vAM.sl;
                    if ((lesSLs != null) && lesSLs.Count > 0)
                    {
                        for (compte = 0; compte < lesSLs.Count; compte++)
                        {
                            Schedule sl = lesSLs[compte];
                            if (sl != null)
                            {
                                // The schedule is saved first so that sl.CompteurS, including a
                                // key just assigned by an insert, can be passed to its elements.
                                updateScheduleOuCreeCE(ref myConnection, ref sl);

                                if ((sl.sel != null) && (sl.sel.Count > 0))
                                {
                                    for (int i = 0; i < sl.sel.Count; i++)
                                    {
                                        SElement se = (SElement)sl.sel[i];

                                        // Likewise, se.CompteurSE read after this call is the key
                                        // its items are saved under.
                                        updateSElementOuCreeCE(ref myConnection, ref se, sl.CompteurS);

                                        if ((se._seil != null) && (se._seil.Count > 0))
                                        {
                                            for (int j = 0; j < se._seil.Count; j++)
                                            {
                                                SEItem sei = (SEItem)se._seil[j];

                                                // Items with lie set are skipped and never written
                                                // by this batch.
                                                if (!sei.lie)
                                                {
                                                    updateSEItemOuCreeCE(ref myConnection, ref sei, se.CompteurSE);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }


                    // Standalone elements are saved under the ScheduleID they already carry.
                    List<SElement> lesSEs = vAM.se;
                    if ((lesSEs != null) && lesSEs.Count > 0)
                    {
                        for (compte = 0; compte < lesSEs.Count; compte++)
                        {
                            SElement se = lesSEs[compte];

                            updateSElementOuCreeCE(ref myConnection, ref se, se.ScheduleID);

                            if ((se._seil != null) && (se._seil.Count > 0))
                            {
                                for (int j = 0; j < se._seil.Count; j++)
                                {
                                    SEItem sei = (SEItem)se._seil[j];

                                    if (!sei.lie)
                                    {
                                        updateSEItemOuCreeCE(ref myConnection, ref sei, se.CompteurSE);
                                    }
                                }
                            }
                        }
                    }


                    // Standalone items use their own SEID, so their element must already have a
                    // stored key.
                    List<SEItem> lesSEIs = vAM.sei;
                    if ((lesSEIs != null) && lesSEIs.Count > 0)
                    {
                        for (compte = 0; compte < lesSEIs.Count; compte++)
                        {
                            SEItem sei = lesSEIs[compte];

                            if (!sei.lie)
                            {
                                updateSEItemOuCreeCE(ref myConnection, ref sei, sei.SEID);
                            }
                        }
                    }


                    // Deletions run only after all saves, in the order elements, items, schedules;
                    // each delete helper also removes the children of its row.
                    if ((vAM.SElementAVirer != null) && vAM.SElementAVirer.Count > 0)
                    {
                        for (compte = 0; compte < vAM.SElementAVirer.Count; compte++)
                        {
                            detruitSElementCE(ref myConnection, vAM.SElementAVirer[compte]);
                        }
                    }


                    if ((vAM.SEItemAVirer != null) && vAM.SEItemAVirer.Count > 0)
                    {
                        for (compte = 0; compte < vAM.SEItemAVirer.Count; compte++)
                        {
                            detruitSEItemCE(ref myConnection, vAM.SEItemAVirer[compte]);
                        }
                    }


                    if ((vAM.ScheduleAVirer != null) && vAM.ScheduleAVirer.Count > 0)
                    {
                        for (compte = 0; compte < vAM.ScheduleAVirer.Count; compte++)
                        {
                            detruitScheduleCE(ref myConnection, vAM.ScheduleAVirer[compte]);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Only the message is kept, and the finally block still closes the connection.
                error = e.Message;
                TVT.AjouteDebug("effectueModifsCE: error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) { myConnection.Close(); }
                    myConnection.Dispose();
                }
            }
             
            
            if (TVT.traceDuration)
            {
                int duree1 = Environment.TickCount & Int32.MaxValue;
                int duree = (duree1 - duree0) & Int32.MaxValue;
                TVT.AjouteDebug("effectueModifs: duration of SQL: " + duree.ToString() + "ms");
            }
            TVT.AjouteDebug("effectueModifs fin");
        }

        /// <summary>
        /// Counts the Companies rows and calls resetDatabase(myCompanyID) only when there are at
        /// least two; it returns whether the reset was called.
        /// </summary>
        public bool deleteDatabaseCE(int myCompanyID)
        {
            SqlCeConnection myConnection = null;
            int duree0 = Environment.TickCount & Int32.MaxValue;
            int compteurSociete = 0;
            try
            {
                myConnection = new SqlCeConnection(this.myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();

                    string sql = "SELECT * FROM Companies;";

                    // Query can be constructed using the SqlCommand class
                    SqlCeCommand myCommand = new SqlCeCommand(sql);
                    myCommand.Connection = myConnection;

                    // CloseConnection makes closing the reader close the connection too, so the
                    // finally block usually finds it already closed and only disposes it.
                    SqlCeDataReader myReader = myCommand.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
                    while (myReader.Read())
                    {
                        compteurSociete++;
                    }
                    myReader.Close();
                    myReader.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug("deleteDatabaseCE: error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) { myConnection.Close(); }
                    myConnection.Dispose();
                }
            }

            if (TVT.traceDuration)
            {
                int duree1 = Environment.TickCount & Int32.MaxValue;
                int duree = (duree1 - duree0) & Int32.MaxValue;
                TVT.AjouteDebug("deleteDatabase: duration of SQL: " + duree.ToString() + "ms");
            }

            // Fewer than two rows in Companies means no reset happens. A failed count leaves
            // compteurSociete at 0 and records the message in error, so a failure also
            // returns false without resetting.
            if (compteurSociete < 2)
            { // 2 car il y a toujours le premier comppte ADMIN
                return false;
            }

            // resetDatabase runs outside the try block, so an exception it throws reaches the
            // caller.
            resetDatabase(myCompanyID);

            return true;
        }


        /// <summary>
        /// Fills column colonne of a search result with the value of field search.numeroChamp for
        /// record source.id. Because res is the same object as source, the caller's object is
        /// changed and also returned.
        /// </summary>
        public RechercheElementRes DoSearchCompleterCE(ref SqlCeConnection myConnection, RechercheElementRes source, RechercheElementInfoT search, int colonne)
        {
            RechercheElementRes res = source;
            string sql = "";
            // The field type picks both the table and the value column: RensNum.val,
            // RensString.datas, RensMemo.val or RensDate.val.
            switch (search.type)
            {
                case (int)mesFusions.typeChampRens.TYPE_NUM:
                    sql = "SELECT RensNum.[val] FROM RensNum WHERE (((RensNum.[numeroChamp])=" + search.numeroChamp + ") AND ((RensNum.[numId])=" + source.id + "))";
                    break;
                case (int)mesFusions.typeChampRens.TYPE_CHAINE:
                    sql = "SELECT RensString.[datas] FROM RensString WHERE (((RensString.[numeroChamp])=" + search.numeroChamp + ") AND ((RensString.[numId])=" + source.id + "))";
                    break;
                case (int)mesFusions.typeChampRens.TYPE_MEMO:
                    sql = "SELECT RensMemo.[val] FROM RensMemo WHERE (((RensMemo.[numeroChamp])=" + search.numeroChamp + ") AND ((RensMemo.[numId])=" + source.id + "))";
                    break;
                case (int)mesFusions.typeChampRens.TYPE_DATE:
                    sql = "SELECT RensDate.[val] FROM RensDate WHERE (((RensDate.[numeroChamp])=" + search.numeroChamp + ") AND ((RensDate.[numId])=" + source.id + "))";
                    break;
                default:
                    // An unknown type returns the source unchanged without running any query.
                    return res;
            }

            // Query can be constructed using the SqlCommand class
            SqlCeCommand myCommand = new SqlCeCommand(sql);
            myCommand.Connection = myConnection;

            SqlCeDataReader myReader = myCommand.ExecuteReader();
            // Only the first matching row is used; with no row, the columns are left as they were.
            if (myReader.Read())
            {
                RechercheElementResColumn e = new RechercheElementResColumn();
                // The column is stored even when the value is NULL; its value fields then keep
                // their defaults.
                e.id = res.id;
                switch (search.type)
                {
                    case (int)mesFusions.typeChampRens.TYPE_NUM:
                        if (!myReader.IsDBNull(0))
                        {
                            e.valNum = myReader.GetInt32(0);
                        }
                        break;
                    case (int)mesFusions.typeChampRens.TYPE_CHAINE:
                    case (int)mesFusions.typeChampRens.TYPE_MEMO:
                        if (!myReader.IsDBNull(0))
                        {
                            e.valString = myReader.GetString(0);
                        }
                        break;
                    case (int)mesFusions.typeChampRens.TYPE_DATE:
                        if (!myReader.IsDBNull(0))
                        {
                            e.valDate = myReader.GetDateTime(0);
                        }
                        break;
                }
                // Any column already stored at index colonne is replaced.
                res.columns[colonne] = e;
            }
            myReader.Close();
            myReader.Dispose();

            return res;
        }
    }
}
