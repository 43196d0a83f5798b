/*
 * Reads and writes the SQL Server rows of a three-level tree: schedules in Schedules, their slots
 * in ScheduleElements (linked by ScheduleID) and the slot items in ScheduleElementItems (linked by
 * SEID). Public wrappers open their own connection, hand it by ref to an overload that expects it
 * already open, store any exception message in the shared error field and close the connection in
 * finally. Export appends the rows under one schedule level to the lists of an
 * exportDatabaseParameters. Import and copy insert parents before children, because each child
 * must carry the new identity of its parent. Saved ids are kept in tempId fields so that later
 * passes can match the old ids to the new ones.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlServerCe;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Overwrites the editable columns of the Schedules row whose CompteurS matches s, on a
        /// connection the caller has already opened. When idUser is nonzero it then writes a type 1
        /// entry to the activity log. A CompteurS that matches no row changes nothing and raises no
        /// error.
        /// </summary>
        public void updateScheduleSQL(ref SqlConnection myConnection, ref Schedule s, int idUser)
        {
            string stringCommand;
           
            stringCommand = "UPDATE Schedules SET Schedules.[SName]=@SName,Schedules.[SDay]=@maDate1,Schedules.[SDefaultSchedule]=@sDefaultSchedule,Schedules.[SType]=@sType,Schedules.[SDValid]=@maDate2,Schedules.[lastModifiedDate]=@maDate3,Schedules.[SLevel]=@sLevel WHERE ((Schedules.CompteurS)=@compteurS);";
            // s is passed by ref, so the caller's Schedule also ends up with an empty name instead
            // of null; the log text built below then never holds a null name.
            if (s.SName == null)
            {
                s.SName = "";
            }
            SqlCommand myCommand = new SqlCommand(stringCommand);
            // The parameter is declared as NVarChar with size 50, so SqlClient sends at most 50
            // characters of the name.
            myCommand.Parameters.Add("@SName", SqlDbType.NVarChar,50).Value = s.SName??"";
            myCommand.Parameters.Add("@maDate1", SqlDbType.DateTime).Value = s.SDay;
            myCommand.Parameters.Add("@sDefaultSchedule", SqlDbType.Int).Value = s.SDefaultSchedule;
            myCommand.Parameters.Add("@sType", SqlDbType.Int).Value = s.SType;
            myCommand.Parameters.Add("@maDate2", SqlDbType.DateTime).Value = s.SDValid;
            // The last-modified column always takes this machine's current local time; any
            // lastModified value held in s is ignored.
            myCommand.Parameters.Add("@maDate3", SqlDbType.DateTime).Value = System.DateTime.Now;
            myCommand.Parameters.Add("@sLevel", SqlDbType.Int).Value = s.SLevel;
            myCommand.Parameters.Add("@compteurS", SqlDbType.Int).Value = s.CompteurS;

            myCommand.Connection = myConnection;
            int rowAffected = myCommand.ExecuteNonQuery();
            myCommand.Dispose();

            // Logging runs only for a nonzero idUser. The import and copy paths pass 0 where they
            // must not log.
            if (idUser != 0)
            {
                // A failure while building or writing the log entry is swallowed, so the schedule
                // update, which has already run, stands either way.
                try
                {
                    logs l = new logs();
                    l.dt = System.DateTime.Now;
                    l.idElt = s.CompteurS;
                    l.idUser = idUser;
                    l.type = 1;
                    // The fr-FR culture together with the explicit pattern gives two-digit day,
                    // two-digit month and four-digit year separated by slashes, whatever the
                    // machine's own culture is.
                    System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo("fr-FR");
                    l.Param1 = "update schedule " + s.SName + " date=" + s.SDay.ToString("dd/MM/yyyy", culture) + ",level=" + s.SLevel;
                    logsInsertSQL(myConnection, l);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Saves s by choosing insert or update. CompteurS 0 marks a schedule that has never been
        /// stored, so creeScheduleSQL runs; any other value overwrites the existing row. Failures
        /// never throw to the caller and are reported only through error.
        /// </summary>
        public void updateScheduleOuCreeSQL(ref Schedule s, int idUser)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    if (s.CompteurS == 0)
                        creeScheduleSQL(ref myConnection, ref s, idUser);
                    else
                        updateScheduleSQL(ref myConnection, ref s, idUser);
                }
            }
            catch (Exception exc)
            {
                // Only the exception message is kept. A caller has to inspect error to learn that
                // the save failed.
                error = exc.Message;
            }
            finally
            {
                // Closes the connection only if it is still open, then disposes it in every case,
                // so a failed Open also releases the object.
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

        /// <summary>
        /// Makes the same insert-or-update choice on a connection the caller owns, and leaves that
        /// connection open.
        /// </summary>
        public void updateScheduleOuCreeSQL(ref SqlConnection myConnection, ref Schedule s, int idUser)
        {
            if (s.CompteurS == 0)
                creeScheduleSQL(ref myConnection, ref s, idUser);
            else
                updateScheduleSQL(ref myConnection, ref s, idUser);
        }

        /// <summary>
        /// Deletes schedule compteurS with all its slots and their items. When except is nonzero,
        /// the slot whose CompteurSE equals except and its items are left in place. Items are
        /// deleted before their slot, and slots before the schedule. A compteurS of 0 returns at
        /// once with nothing deleted and nothing logged.
        /// </summary>
        public void detruitScheduleSQL(ref SqlConnection myConnection, int compteurS, int idUser, int except)
        {
            string stringCommand;

            if (compteurS == 0)
                return;
            // Writes a trace line through AjouteDebugSQL before any row is touched.
            AjouteDebugSQL("doit detruire Schedule Compteur:" + compteurS.ToString());

            //detruire les schedules element
            stringCommand = "SELECT ScheduleElements.* FROM ScheduleElements " +
            "WHERE (((ScheduleElements.ScheduleID)=@ScheduleID));";
            SqlCommand myCommand = new SqlCommand(stringCommand);
            myCommand.Connection = myConnection;
            myCommand.Parameters.Add("@ScheduleID", SqlDbType.Int).Value = compteurS;
            // Slot ids are collected first and the reader is closed before any DELETE runs,
            // because a SqlConnection without multiple active result sets allows only one open
            // reader.
            SqlDataReader myReader = myCommand.ExecuteReader();
            System.Collections.Generic.List<int> toDel = new System.Collections.Generic.List<int>();
            while (myReader.Read())
            {
                SElement se = readSElementSQL(myReader);
                // Example: with except = 42 and slots 41, 42 and 43, toDel receives 41 and 43.
                // With except = 0, every slot of the schedule is listed.
                if (except != 0)
                {
                    if (se.CompteurSE != except)
                        toDel.Add(se.CompteurSE);
                }
                else
                    toDel.Add(se.CompteurSE);
            }
            myReader.Close();
            myReader.Dispose();
            myCommand.Dispose();

            if (toDel.Count > 0)
            {
                for (int i = 0; i < toDel.Count; i++)
                {
                    // For each listed slot, its items are removed by SEID first, then the
                    // ScheduleElements row itself.
                    stringCommand = "DELETE FROM ScheduleElementItems WHERE SEID=@SEID;";
                    myCommand = new SqlCommand(stringCommand);
                    myCommand.Connection = myConnection;
                    myCommand.Parameters.Add("@SEID", SqlDbType.Int).Value = toDel[i];
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                    stringCommand = "DELETE FROM ScheduleElements WHERE (((ScheduleElements.CompteurSE)=@CompteurSE));";
                    myCommand = new SqlCommand(stringCommand);
                    myCommand.Connection = myConnection;
                    myCommand.Parameters.Add("@CompteurSE", SqlDbType.Int).Value = toDel[i];
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }

            //supprime ce schedule de liste schedules
            stringCommand = "DELETE FROM Schedules WHERE ((CompteurS)=@compteurS);";
            myCommand = new SqlCommand(stringCommand);
            myCommand.Connection = myConnection;
            myCommand.Parameters.Add("@compteurS", SqlDbType.Int).Value = compteurS;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();

            // Log type 6 is written only for a nonzero idUser. Unlike the update path, this call
            // is not inside try, so an exception from logging reaches the caller after the deletes
            // have already run.
            if (idUser != 0)
            {
                logs l = new logs();
                l.dt = System.DateTime.Now;
                l.idElt = compteurS;
                l.idUser = idUser;
                l.type = 6;
                logsInsertSQL(myConnection, l);
            }
        }

        /// <summary>
        /// Runs a copy on its own connection and, for a nonzero idUser, writes a type 12 log entry
        /// against the destination CompteurS. That entry is written only if the copy returned
        /// without throwing. mode and scheduleLevelDest default to 0, which selects the whole-level
        /// copy in the connection overload.
        /// </summary>
        public void copyScheduleElementsSQL(int copyCompteurS, int CompteurS, int idUser, int mode=0,int scheduleLevelDest=0)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    copyScheduleElementsSQL(ref myConnection, copyCompteurS, CompteurS, idUser, mode, scheduleLevelDest);
                    if (idUser != 0)
                    {
                        logs l = new logs();
                        l.dt = System.DateTime.Now;
                        l.idElt = CompteurS;
                        l.idUser = idUser;
                        l.type = 12;
                        logsInsertSQL(myConnection, l);
                    }
                }
            }
            catch (Exception exc)
            {
                // The message is kept in error and also written to the debug trace with the method
                // name as prefix.
                error = exc.Message;
                AjouteDebugSQL("copyScheduleElementsSQL error:" + error);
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

        /// <summary>
        /// Runs an import on its own connection. The steps are not wrapped in a transaction, so
        /// rows inserted before an exception remain in the database, and the message lands in error
        /// and the debug trace.
        /// </summary>
        public void importerDatabasePartieSQL(exportDatabaseParameters myParams, int myCompanyID)
        {
            AjouteDebugSQL("importerDatabasePartieSQL P1");
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    importerDatabasePartieSQL(ref myConnection, myParams, myCompanyID);
                }
                else
                {
                    AjouteDebugSQL("importerDatabasePartieSQL P2");
                }
            }
            catch (Exception exc)
            {
                error = exc.Message;
                AjouteDebugSQL("importerDatabasePartieSQL error:" + error);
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

        /// <summary>
        /// Fills myParams.schedules, selements and seitems with the tree found directly under
        /// schedule level compteurS. The connection overload only appends to these lists, so they
        /// must already exist.
        /// </summary>
        public void exportScheduleElementsSQL(exportDatabaseParameters myParams, int compteurS)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    exportScheduleElementsSQL(ref myConnection, myParams, compteurS);
                }
            }
            catch (Exception exc)
            {
                error = exc.Message;
                AjouteDebugSQL("exportScheduleElementsSQL error:" + error);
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

        /// <summary>
        /// Rebuilds an exported tree under myParams.destScheduleLevel in four passes: schedule
        /// levels, schedules, slots, items. Each pass saves the exported id in tempId before the
        /// insert assigns a new id. The next pass finds a row's new parent by matching its stored
        /// parent id against those tempIds. Media items are never inserted: each must already carry
        /// in tempId the id of the matching media item in this database.
        /// </summary>
        public void importerDatabasePartieSQL(ref SqlConnection myConnection, exportDatabaseParameters myParams, int myCompanyID)
        {
            AjouteDebugSQL("importerDatabasePartieSQL");
            if (myParams != null)
            {
                if (myParams.scheduleLevels != null)
                {
                    if (myParams.scheduleLevels.Count > 0)
                    {
                        for (int i = 0; i < myParams.scheduleLevels.Count; i++)
                        {
                            ScheduleLevels sl = myParams.scheduleLevels[i];
                            // tempId keeps the exported id and tempLevelId the exported parent id.
                            // compteur is then overwritten with the id returned for the newly
                            // created level.
                            myParams.scheduleLevels[i].tempId = sl.compteur;
                            myParams.scheduleLevels[i].tempLevelId = sl.level;
                            myParams.scheduleLevels[i].compteur = ScheduleLevelsAddSubLevelSQL(myCompanyID, myParams.destScheduleLevel, sl.name, sl.paramSL, myParams.destScheduleLevel);
                        }
                        AjouteDebugSQL("importerDatabasePartieSQL have created " + myParams.scheduleLevels.Count + " schedule levels");
                        // This second pass runs only after every level exists, so a parent that
                        // appears later in the list can still be found. Each level's parent link
                        // is resolved here.
                        for (int i = 0; i < myParams.scheduleLevels.Count; i++)
                        {
                            int newSLlevel = 0;
                            ScheduleLevels sl = myParams.scheduleLevels[i];
                            // sl.level still holds the exported parent id at this point. 0 means a
                            // level with no parent; such a level is attached to destScheduleLevel
                            // and flagged in the debug trace.
                            if (sl.level == 0)
                            {
                                newSLlevel = myParams.destScheduleLevel;
                                AjouteDebugSQL("!!! not normal importerDatabasePartieSQL head level found for " + sl.name);
                            }
                            else
                            {
                                if (myParams.scheduleLevelIDs != null)
                                {
                                    if (myParams.scheduleLevelIDs.Count > 0)
                                    {
                                        for (int j = 0; j < myParams.scheduleLevelIDs.Count; j++)
                                        {
                                            // A level whose own exported id appears in
                                            // scheduleLevelIDs is attached directly under
                                            // destScheduleLevel.
                                            if (myParams.scheduleLevelIDs[j] == sl.tempId)
                                            {
                                                newSLlevel = myParams.destScheduleLevel;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            if (newSLlevel == 0)
                            {
                                // Otherwise the parent is looked up among the imported levels by
                                // exported id. Example: level 10 with exported parent 5, where 5
                                // was recreated as 207, gets level 207.
                                for (int j = 0; j < myParams.scheduleLevels.Count; j++)
                                {
                                    if (myParams.scheduleLevels[j].tempId == sl.tempLevelId)
                                    {
                                        newSLlevel = myParams.scheduleLevels[j].compteur;
                                        break;
                                    }
                                }
                            }
                            // A level whose parent was found by none of the three rules is only
                            // traced. Its row keeps whatever ScheduleLevelsAddSubLevelSQL gave it.
                            if (newSLlevel == 0)
                            {
                                AjouteDebugSQL("!!! not normal1 importerDatabasePartieSQL for " + sl.name);
                            }
                            else
                            {
                                sl.level = newSLlevel;
                                // Every imported level gets destScheduleLevel as masterLevel,
                                // however deep it sits in the tree.
                                sl.masterLevel = myParams.destScheduleLevel;

                                ScheduleLevelsUpdateSQL(sl, 0);
                                ScheduleLevelsUpdateLevelSQL(sl, 0);
                            }
                        }
                    }

                }
                if (myParams.schedules!=null)
                {
                    if (myParams.schedules.Count>0)
                    {
                        AjouteDebugSQL("myParams.schedules.Count=" + myParams.schedules.Count);
                        for (int i=0; i< myParams.schedules.Count; i++)
                        {
                            int newSLevel=0;
                            Schedule s=myParams.schedules[i];
                            // A schedule's SLevel holds an exported level id and is mapped to the
                            // new level id. This search has no break, so if two levels shared a
                            // tempId, the last match would win.
                            for ( int j = 0; j < myParams.scheduleLevels.Count; j++)
                            {
                                if ( myParams.scheduleLevels[j].tempId == s.SLevel )
                                {
                                    newSLevel=myParams.scheduleLevels[j].compteur;
                                }
                            }
                            // Schedules whose level was not imported are traced and skipped. Their
                            // slots are then skipped too, because the slots pass finds no schedule
                            // with their tempId.
                            if (newSLevel==0)
                            {
                                   AjouteDebugSQL("!!! not normal2 importerDatabasePartieSQL SLevel=0 for "+s.CompteurS+" level="+s.SLevel+" last Modified="+s.lastModified.ToShortDateString());
                            }
                            else
                            {
                                   // The exported id and level are saved before creeScheduleSQL.
                                   // The slots pass then reads CompteurS as the new schedule id.
                                   s.tempId = s.CompteurS;
                                   s.tempLevelId = s.SLevel;
                                   s.SLevel = newSLevel;
                                   creeScheduleSQL(ref myConnection, ref s, 0);
                                   // The update after the insert writes every column again on the
                                   // new row. idUser 0 keeps updateScheduleSQL from logging.
                                   updateScheduleSQL(ref myConnection, ref s, 0);
                            }
                        }
                    }
                }

                if ( myParams.selements!=null)
                {
                    if (myParams.selements.Count > 0)
                    {
                        AjouteDebugSQL("myParams.selements.Count=" + myParams.selements.Count);
                        for (int i = 0; i < myParams.selements.Count; i++)
                        {
                            int newSLevel = 0;
                            int newSCompteur = 0;
                            SElement s = myParams.selements[i];
                            // A slot finds its new schedule by the schedule's tempId. It takes
                            // both the new schedule id and the schedule's already remapped SLevel.
                            for (int j = 0; j < myParams.schedules.Count; j++)
                            {
                                    if (myParams.schedules[j].tempId == s.ScheduleID)
                                    {
                                        newSCompteur = myParams.schedules[j].CompteurS;
                                        newSLevel = myParams.schedules[j].SLevel;
                                    }
                            }
                            // A zero schedule id or a zero level means the slot's schedule was not
                            // imported; the slot is traced and not inserted.
                            if (newSCompteur == 0 || newSLevel==0)
                            {
                                AjouteDebugSQL("!!! not normal3 importerDatabasePartieSQL SLevel=0 for " + s.CompteurSE);
                            }
                            else
                            {
                                // tempId keeps the exported slot id, because creeSElementSQL
                                // overwrites CompteurSE with the new identity. scheduleLevel
                                // carries the level on to the items pass.
                                s.tempId = s.CompteurSE;
                                s.scheduleLevel = newSLevel;
                                s.ScheduleID = newSCompteur;
                                creeSElementSQL(ref myConnection, ref s);
                                updateSElementSQL(ref myConnection, ref s);
                            }
                        }
                    }
                }

                // This loop only traces: it names every media item without a local id in tempId.
                // The items that use such a media item are skipped later by the not normal5 check.
                for ( int i=0; i< myParams.mediaItems.Count;i++)
                {
                    if(myParams.mediaItems[i].tempId==0)
                    {
                        AjouteDebugSQL("!!! pas trouvé tempID for=" + myParams.mediaItems[i].compteur+" name="+ myParams.mediaItems[i].name);
                    }
                }

                if (myParams.seitems!=null)
                {
                    if (myParams.seitems.Count > 0)
                    {
                        // Each item needs its new slot, found through the slot's tempId, and a
                        // local media id, found by matching the exported MediaItemID against
                        // compteur. If either is missing, the item is traced and skipped.
                        for (int i=0; i<myParams.seitems.Count; i++)
                        {
                            int newSCompteur = 0;
                            int newSLevel = 0;
                            int newSEID = 0;
                            int newMediaItemID = 0;
                            SEItem s = myParams.seitems[i];

                            for (int j=0;j<myParams.selements.Count;j++)
                            {
                                if (myParams.selements[j].tempId == s.SEID)
                                {
                                    newSEID = myParams.selements[j].CompteurSE;
                                    newSCompteur = myParams.selements[j].ScheduleID;
                                    newSLevel = myParams.selements[j].scheduleLevel;
                                }
                            }
                            // Example: an item with SEID 30 and MediaItemID 8, where slot 30
                            // became 512 and media 8 has tempId 95, is inserted with SEID 512 and
                            // MediaItemID 95.
                            for (int j=0;j<myParams.mediaItems.Count;j++)
                            {
                                if (myParams.mediaItems[j].compteur == s.MediaItemID)
                                {
                                    newMediaItemID = myParams.mediaItems[j].tempId;
                                    break;
                                }
                            }
                            if (newSCompteur == 0 || newSLevel==0 || newSEID == 0)
                            {
                                AjouteDebugSQL("!!! not normal4 importerDatabasePartieSQL for " + s.CompteurSEI);
                            }
                            else
                            {
                                if (newMediaItemID == 0)
                                {
                                    AjouteDebugSQL("!!! not normal5 importerDatabasePartieSQL MediaItemID=0 for " + s.CompteurSEI);
                                }
                                else
                                {
                                    s.scheduleLevel = newSLevel;
                                    s.SEID = newSEID;
                                    s.MediaItemID = newMediaItemID;
                                    creeSEItemSQL(ref myConnection, ref s);
                                    updateSEItemSQL(ref myConnection, ref s);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads, without changing anything, every schedule whose SLevel equals compteurS, then
        /// each of their slots, then each slot's items, and appends all of them to myParams. Only
        /// schedules directly on that level are collected; sub-levels and media items are not read
        /// here. The rows keep their database ids, which an import later uses as tempIds.
        /// </summary>
        public void exportScheduleElementsSQL(ref SqlConnection myConnection, exportDatabaseParameters myParams, int compteurS)
        {
            string stringCommand;
            SqlCommand myCommand;
            SqlDataReader myReader;
            // A local list is kept beside myParams.schedules, so the loop below walks only the
            // schedules read in this call and not entries already in myParams.
            List<Schedule> schedules = new List<Schedule>();
            if (compteurS == 0)
                return;
            AjouteDebugSQL("exportScheduleElementsSQL Compteur:" + compteurS.ToString());

            //recupère tous les schedules du niveau compteurS dans schedules
            stringCommand = "SELECT Schedules.* FROM Schedules WHERE ((Schedules.SLevel)=@SLevel);";
            myCommand = new SqlCommand(stringCommand);
            myCommand.Connection = myConnection;
            myCommand.Parameters.Add("@SLevel", SqlDbType.Int).Value = compteurS;
            myReader = myCommand.ExecuteReader();
            while (myReader.Read())
            {
                Schedule s = readScheduleSQL(myReader);
                myParams.schedules.Add(s);
                schedules.Add(s);
            }
            // The reader is closed before the per-schedule queries start, because the connection
            // supports one open reader at a time.
            myReader.Close();
            myReader.Dispose();
            myCommand.Dispose();

            if (schedules.Count > 0)
            {
                for (int i = 0; i < schedules.Count; i++)
                {
                    Schedule s = schedules[i];
                    //dans schedules on recupere tous les elements
                    stringCommand = "SELECT ScheduleElements.* FROM ScheduleElements WHERE (((ScheduleElements.ScheduleID)=@ScheduleID));";
                    myCommand = new SqlCommand(stringCommand);
                    myCommand.Connection = myConnection;
                    myCommand.Parameters.Add("@ScheduleID", SqlDbType.Int).Value = s.CompteurS;
                    myReader = myCommand.ExecuteReader();
                    // The slots are buffered in a local list so that the item queries run only
                    // after the slot reader has been closed.
                    List<SElement> selements = new List<SElement>();
                    while (myReader.Read())
                    {
                        SElement se = readSElementSQL(myReader);
                        selements.Add(se);
                        myParams.selements.Add(se);
                    }
                    myReader.Close();
                    myReader.Dispose();
                    myCommand.Dispose();
                    if (selements.Count > 0)
                    {
                        for (int j = 0; j < selements.Count; j++)
                        {
                            SElement se = selements[j];
                            stringCommand = "SELECT * FROM ScheduleElementItems WHERE SEID=@SEID;";
                            myCommand = new SqlCommand(stringCommand);
                            myCommand.Connection = myConnection;
                            myCommand.Parameters.Add("@SEID", SqlDbType.Int).Value = se.CompteurSE;
                            myReader = myCommand.ExecuteReader();
                            while (myReader.Read())
                            {
                                SEItem sei = readSEItemSQL(myReader);
                                myParams.seitems.Add(sei);
                            }
                            myReader.Close();
                            myReader.Dispose();
                            myCommand.Dispose();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Works in two modes. In mode 1, copyCompteurS and CompteurS are slot ids, and copies of
        /// the source slot's items are appended after the destination slot's items. In any other
        /// mode they are schedule level ids, and every schedule on level copyCompteurS is
        /// duplicated onto level CompteurS with its slots and items. A copyCompteurS of 0 returns
        /// at once.
        /// </summary>
        public void copyScheduleElementsSQL(ref SqlConnection myConnection, int copyCompteurS, int CompteurS, int idUser,int mode, int scheduleLevelDest)
        {
            string stringCommand;
            SqlCommand myCommand;
            SqlDataReader myReader;
            if (copyCompteurS == 0)
                return;
            AjouteDebugSQL("copyScheduleElementsSQL Compteur:" + copyCompteurS.ToString()+" mode="+mode);

            if(mode==1)
            {
                stringCommand = "SELECT * FROM ScheduleElementItems WHERE SEID=@SEID;";
                myCommand = new SqlCommand(stringCommand);
                myCommand.Connection = myConnection;
                myCommand.Parameters.Add("@SEID", SqlDbType.Int).Value = CompteurS;
                myReader = myCommand.ExecuteReader();
                // Example: destination items with order 1, 2 and 4 give maxOrder 4, so after the
                // increment the copies are numbered 5, 6 and so on. An empty destination, or one
                // with only non-positive orders, starts at 1.
                int maxOrder = 0;
                while (myReader.Read())
                {
                    SEItem sei = readSEItemSQL(myReader);
                    if ( sei.order>maxOrder)
                    {
                        maxOrder = sei.order;
                    }
                }
                myReader.Close();
                myReader.Dispose();
                myCommand.Dispose();
                maxOrder++;

                stringCommand = "SELECT * FROM ScheduleElementItems WHERE SEID=@SEID;";
                myCommand = new SqlCommand(stringCommand);
                myCommand.Connection = myConnection;
                myCommand.Parameters.Add("@SEID", SqlDbType.Int).Value = copyCompteurS;
                myReader = myCommand.ExecuteReader();
                // The source items are buffered and the reader closed before any insert runs on
                // the same connection.
                List<SEItem> seitems = new List<SEItem>();
                while (myReader.Read())
                {
                    SEItem sei = readSEItemSQL(myReader);
                    seitems.Add(sei);
                }
                myReader.Close();
                myReader.Dispose();
                myCommand.Dispose();

                if(seitems.Count>0)
                {
                    for (int i = 0; i < seitems.Count; i++)
                    {
                        SEItem seI = seitems[i];
                        // The post-increment gives this item the current value and moves maxOrder
                        // on for the next item. The item's scheduleLevel comes from
                        // scheduleLevelDest, not from the source row.
                        seI.order = maxOrder++;
                        seI.SEID = CompteurS;
                        seI.scheduleLevel = scheduleLevelDest;
                        creeSEItemSQL(ref myConnection, ref seI);
                        updateSEItemSQL(ref myConnection, ref seI);
                    }
                }
                return;
            }



            // Whole-level copy: the source schedules are read into memory first, so the inserts
            // below never see the reader open.
            List<Schedule> schedules = new List<Schedule>();
            //recupère tous les schedules du niveau copyCompteurS dans schedules
            stringCommand = "SELECT Schedules.* FROM Schedules WHERE ((Schedules.SLevel)=@SLevel);";
            myCommand = new SqlCommand(stringCommand);
            myCommand.Connection = myConnection;
            myCommand.Parameters.Add("@SLevel", SqlDbType.Int).Value = copyCompteurS;
            myReader = myCommand.ExecuteReader();
            while (myReader.Read())
            {
                Schedule s = readScheduleSQL(myReader);
                schedules.Add(s);
            }
            myReader.Close();
            myReader.Dispose();
            myCommand.Dispose();

            if (schedules.Count > 0)
            {
                for (int i = 0; i < schedules.Count; i++)
                {
                    Schedule s = schedules[i];
                    // S1 keeps the source schedule id. creeScheduleSQL gives s the new id that the
                    // copied slots must point to, but the slot query below still needs the old
                    // one.
                    int S1 = s.CompteurS;
                    s.SLevel = CompteurS;
                    creeScheduleSQL(ref myConnection, ref s, idUser);
                    // Both calls receive idUser, so for a nonzero idUser each copied schedule also
                    // gets a type 1 entry from updateScheduleSQL, besides the wrapper's type 12
                    // entry.
                    updateScheduleSQL(ref myConnection, ref s, idUser);

                    //dans schedules on recupere tous les elements
                    stringCommand = "SELECT ScheduleElements.* FROM ScheduleElements WHERE (((ScheduleElements.ScheduleID)=@ScheduleID));";
                    myCommand = new SqlCommand(stringCommand);
                    myCommand.Connection = myConnection;
                    myCommand.Parameters.Add("@ScheduleID", SqlDbType.Int,-1).Value = S1;
                    myReader = myCommand.ExecuteReader();
                    List<SElement> selements = new List<SElement>();
                    while (myReader.Read())
                    {
                        SElement se = readSElementSQL(myReader);
                        selements.Add(se);
                    }
                    myReader.Close();
                    myReader.Dispose();
                    myCommand.Dispose();
                    if (selements.Count > 0)
                    {
                        for (int j = 0; j < selements.Count; j++)
                        {
                            SElement se = selements[j];
                            // S2 keeps the source slot id for the item query, because
                            // creeSElementSQL overwrites CompteurSE with the new identity.
                            int S2 = se.CompteurSE;
                            se.ScheduleID = s.CompteurS;
                            creeSElementSQL(ref myConnection, ref se);
                            updateSElementSQL(ref myConnection, ref se);
                            stringCommand = "SELECT * FROM ScheduleElementItems WHERE SEID=@SEID;";
                            myCommand = new SqlCommand(stringCommand);
                            myCommand.Connection = myConnection;
                            myCommand.Parameters.Add("@SEID", SqlDbType.Int).Value = S2;
                            myReader = myCommand.ExecuteReader();
                            List<SEItem> seitems = new List<SEItem>();
                            while (myReader.Read())
                            {
                                SEItem sei = readSEItemSQL(myReader);
                                seitems.Add(sei);
                            }
                            myReader.Close();
                            myReader.Dispose();
                            myCommand.Dispose();
                            if (seitems.Count > 0)
                            {
                                for(int k=0;k<seitems.Count;k++)
                                {
                                    SEItem sei = seitems[k];
                                    sei.SEID = se.CompteurSE;
                                    // Copied items take the new schedule's SLevel, which was set
                                    // to CompteurS above, and the new slot's id as SEID.
                                    sei.scheduleLevel = s.SLevel;
                                    creeSEItemSQL(ref myConnection, ref sei);
                                    updateSEItemSQL(ref myConnection, ref sei);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps one ScheduleElements row by column position: 0 CompteurSE, 1 SEName, 2 StartTime, 3
        /// EndTime, 4 ScheduleID, 5 paramSE. The callers select ScheduleElements.*, so this depends
        /// on the table's column order. A NULL column leaves the field at its SElement default.
        /// </summary>
        public SElement readSElementSQL(SqlDataReader myReader)
        {
            SElement se = new SElement();
            if (!myReader.IsDBNull(0))
                se.CompteurSE = myReader.GetInt32(0);
            if (!myReader.IsDBNull(1))
                se.SEName = myReader.GetString(1);
            if (!myReader.IsDBNull(2))
                se._StartTime = myReader.GetDateTime(2);
            if (!myReader.IsDBNull(3))
                se._EndTime = myReader.GetDateTime(3);
            if (!myReader.IsDBNull(4))
                se.ScheduleID = myReader.GetInt32(4);
            if (!myReader.IsDBNull(5))
                se.paramSE = myReader.GetString(5);
            return se;
        }

        /// <summary>
        /// Returns one schedule's slots ordered by StartTime, each with its items loaded by
        /// readAllSEItemOfSElementSQL on the same connection. On failure it returns whatever slots
        /// were gathered so far, possibly none, and leaves the message in error.
        /// </summary>
        public List<SElement> getScheduleElementsSQL(int ScheduleID)
        {
            List<SElement> selements = new List<SElement>();
            SElement p = null;
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string stringCommand = "SELECT ScheduleElements.* FROM ScheduleElements WHERE (((ScheduleElements.ScheduleID)=@ScheduleID)) ORDER BY ScheduleElements.StartTime;";
                    SqlCommand myCommand = new SqlCommand(stringCommand);
                    myCommand.Connection = myConnection;
                    myCommand.Parameters.Add("@ScheduleID", SqlDbType.Int).Value = ScheduleID;
                    SqlDataReader myReader = myCommand.ExecuteReader();
                    while (myReader.Read())
                    {
                        p = readSElementSQL(myReader);
                        selements.Add(p);
                    }
                    myReader.Close();
                    myReader.Dispose();
                    myCommand.Dispose();

                    // Items are loaded only after the slot reader has been closed, because each
                    // item load issues its own query on this connection.
                    if (selements.Count > 0)
                    {
                        for (int i = 0; i < selements.Count; i++)
                        {
                            readAllSEItemOfSElementSQL(ref myConnection, selements[i]);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                error = exc.Message;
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
            return selements;
        }

        /// <summary>
        /// Appends to s.sel instead of replacing it, so s.sel must already exist. The item loop
        /// also runs over slots that were in s.sel before the call, and calling the method twice
        /// lists each slot twice.
        /// </summary>
        public void readAllSElementOfScheduleSQL(ref SqlConnection myConnection,Schedule s)
        {
            string stringCommand;
            SqlCommand myCommand;
            SqlDataReader myReader;
            stringCommand = "SELECT ScheduleElements.* FROM ScheduleElements WHERE (((ScheduleElements.ScheduleID)=@ScheduleID)) ORDER BY ScheduleElements.StartTime;";
            myCommand = new SqlCommand(stringCommand);
            myCommand.Connection = myConnection;
            myCommand.Parameters.Add("@ScheduleID", SqlDbType.Int).Value = s.CompteurS;
            myReader = myCommand.ExecuteReader();
            while (myReader.Read())
            {
                SElement p = readSElementSQL(myReader);
                s.sel.Add(p);
            }
            myReader.Close();
            myReader.Dispose();
            myCommand.Dispose();

            if (s.sel.Count > 0)
            {
                for (int i = 0; i < s.sel.Count; i++)
                {
                    readAllSEItemOfSElementSQL(ref myConnection,s.sel[i]);
                }
            }
        }

        /// <summary>
        /// Loads se's items through the connection overload on a connection of its own. An error
        /// goes to error and the debug trace, and se keeps whatever was loaded before the failure.
        /// </summary>
        public void readAllSEItemOfSElementSQL(ref SElement se)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    readAllSEItemOfSElementSQL(ref myConnection, se);
                }
            }
            catch (Exception exc)
            {
                error = exc.Message;
                AjouteDebugSQL("readAllSEItemOfSElementSQL error:" + error);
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

        /// <summary>
        /// Inserts se on its own connection. On success, se.CompteurSE holds the new identity; on
        /// failure it keeps its previous value.
        /// </summary>
        public void creeSElementSQL(ref SElement se)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    creeSElementSQL(ref myConnection, ref se);
                }
            }
            catch (Exception exc)
            {
                error = exc.Message;
                AjouteDebugSQL("creeSElementSQL error:" + error);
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

        /// <summary>
        /// Updates the slot, then stamps its schedule's last-modified value with dt, both on one
        /// connection. If the slot update throws, the schedule stamp does not run.
        /// </summary>
        public void updateSElementSQL(ref SElement se, DateTime dt)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    updateSElementSQL(ref myConnection, ref se);
                    updateScheduleLastModifiedSQL(ref myConnection, se.ScheduleID, dt);
                }
            }
            catch (Exception exc)
            {
                error = exc.Message;
                AjouteDebugSQL("updateSElement error:" + error);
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

        /// <summary>
        /// Inserts the slot and writes the new identity back into se.CompteurSE. The copy and
        /// import paths use that value as the parent id for the slot's items.
        /// </summary>
        public void creeSElementSQL(ref SqlConnection myConnection, ref SElement se)
        {
            string stringCommand;
            //write new record
            stringCommand = "INSERT INTO ScheduleElements([SEName],[StartTime],[EndTime],[ScheduleID],[paramSE]) VALUES (@SEName,@maDate1,@maDate2,@scheduleID,@paramSE);";
            // Null name and paramSE are replaced with empty strings on the caller's SElement
            // itself, not only in the parameters.
            if (se.SEName == null)
            {
                se.SEName = "";
            }
            if (se.paramSE == null)
            {
                se.paramSE = "";
            }
            SqlCommand myCommand = new SqlCommand(stringCommand);
            myCommand.Parameters.Add("@SEName", SqlDbType.NVarChar,50).Value = se.SEName??"";
            myCommand.Parameters.Add("@maDate1", SqlDbType.DateTime).Value = se._StartTime;
            myCommand.Parameters.Add("@maDate2", SqlDbType.DateTime).Value = se._EndTime;
            myCommand.Parameters.Add("@scheduleID", SqlDbType.Int).Value = se.ScheduleID;
            myCommand.Parameters.Add("@paramSE", SqlDbType.NVarChar,-1).Value = se.paramSE??"";
            myCommand.Connection = myConnection;
            int rowAffected = myCommand.ExecuteNonQuery();

            // Reusing the same command on the same connection straight after the insert makes
            // @@Identity return the identity value that insert generated. Convert.ToInt32 turns
            // the numeric result into an int.
            stringCommand = "Select @@Identity";
            myCommand.CommandText = stringCommand;
            se.CompteurSE = Convert.ToInt32(myCommand.ExecuteScalar());

            myCommand.Dispose();
        }

        /// <summary>
        /// Rewrites the name, times and paramSE of slot se.CompteurSE. ScheduleID is not in the SET
        /// list, so moving a slot to another schedule goes through updateSElementLevelSQL.
        /// </summary>
        public void updateSElementSQL(ref SqlConnection myConnection, ref SElement se)
        {
            string stringCommand;

            stringCommand = "UPDATE ScheduleElements SET [SEName]=@SEName,[StartTime]=@maDate1,[EndTime]=@maDate2,[paramSE]=@paramSE WHERE (([CompteurSE])=@compteurSE);";
            // Only SEName is normalized on se here. A null paramSE is still sent as an empty
            // string through the ?? below.
            if (se.SEName == null)
            {
                se.SEName = "";
            }
            SqlCommand myCommand = new SqlCommand(stringCommand);
            myCommand.Parameters.Add("@SEName", SqlDbType.NVarChar,50).Value = se.SEName??"";
            myCommand.Parameters.Add("@maDate1", SqlDbType.DateTime).Value = se._StartTime;
            myCommand.Parameters.Add("@maDate2", SqlDbType.DateTime).Value = se._EndTime;
            myCommand.Parameters.Add("@compteurSE", SqlDbType.Int).Value = se.CompteurSE;
            myCommand.Parameters.Add("@paramSE", SqlDbType.NVarChar,-1).Value = se.paramSE??"";
            myCommand.Connection = myConnection;
            int rowAffected = myCommand.ExecuteNonQuery();

            myCommand.Dispose();
        }

        /// <summary>
        /// Moves slot se.CompteurSE to schedule se.ScheduleID and changes no other column. Its
        /// items stay attached through SEID, and their scheduleLevel is not touched.
        /// </summary>
        public void updateSElementLevelSQL(SElement se)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string stringCommand="UPDATE ScheduleElements SET [ScheduleID]=@ScheduleID WHERE (([CompteurSE])=@CompteurSE);";
                    SqlCommand myCommand = new SqlCommand(stringCommand);
                    myCommand.Parameters.Add("@ScheduleID", SqlDbType.Int).Value = se.ScheduleID;
                    myCommand.Parameters.Add("@CompteurSE", SqlDbType.Int).Value = se.CompteurSE;
                    myCommand.Connection = myConnection;
                    int rowAffected = myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception exc)
            {
                // Unlike most wrappers here, this one writes no debug trace; only error receives
                // the message.
                error = exc.Message;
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
