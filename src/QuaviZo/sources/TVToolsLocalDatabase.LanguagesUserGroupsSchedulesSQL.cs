/*
 * Reads and writes SQL Server rows for languages, user groups and schedules. Each public method
 * opens its own SqlConnection, runs its commands and closes the connection in a finally block.
 * Failures are caught and their message is kept in the shared error field, usually also sent to
 * AjouteDebugSQL, so callers get an empty list, null, 0 or false instead of an exception. Schedule
 * resolution centres on the trouveScheduleSQL overload that takes a caller-owned connection:
 * chercheSemaineSQL calls it once per day, and it falls from an exact-date row to a weekday row to
 * a general row. readScheduleSQL maps a Schedules row by column position for every schedule query,
 * and inserts read back the new key with Select @@Identity on the same connection.
 */
using System;
using System.Data;
using System.Globalization;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.Collections.Generic;


namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        //TVTLangue
        public List<TVTLangue> getTVTLangueSQL()
        {
            // Returned in every case; after an exception it holds only the rows read before the
            // failure.
            List<TVTLangue> res = new List<TVTLangue>();

            SqlConnection myConnection = null;
           
            try
            {
                // Reading uses myConnectionStringRead; the seeding insert further down switches to
                // myConnectionString.
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // Columns are read by position 0 to 5 below, so the mapping depends on the
                    // table's column order, not on the names.
                    string strSQL = "SELECT * FROM Languages ORDER BY Languages.order1;";

                    SqlCommand myCommand = new SqlCommand(strSQL);
                    myCommand.Connection = myConnection;

                    SqlDataReader myReader;
                    myReader = myCommand.ExecuteReader();

                    while (myReader.Read())
                    {
                        TVTLangue ldi = new TVTLangue();
                        // Each field is set only when its column is non-null, so a null column
                        // leaves that TVTLangue field at its default value.
                        if (!myReader.IsDBNull(0))
                        {
                            ldi.compteur = myReader.GetInt32(0);
                        }

                        if (!myReader.IsDBNull(1))
                        {
                            ldi.name = myReader.GetString(1);
                        }

                        if (!myReader.IsDBNull(2))
                        {
                            ldi.extension = myReader.GetString(2);
                        }

                        if (!myReader.IsDBNull(3))
                        {
                            ldi.Default = myReader.GetInt32(3);
                        }


                        if (!myReader.IsDBNull(4))
                        {
                            ldi.filename = myReader.GetString(4);
                        }

                        if (!myReader.IsDBNull(5))
                        {
                            ldi.order = myReader.GetInt32(5);
                        }


                        res.Add(ldi);
                    }

                    // The reader has to be closed before the connection is closed or reused for
                    // the seeding insert.
                    myReader.Close();
                    myReader.Dispose();
                    myCommand.Dispose();

                    // An empty table triggers the seeding of one French entry, so a first call
                    // returns one language unless that insert fails.
                    if (res.Count == 0)
                    {
                        //il faut vérifier si il nous faut préparer une base en FR

                        if (myConnection.State == System.Data.ConnectionState.Open)
                            myConnection.Close();

                        // The read connection is closed and disposed here because the variable is
                        // about to be reassigned, and the finally block only cleans up the
                        // instance it points to last.
                        myConnection.Dispose();

                        myConnection = new SqlConnection(myConnectionString);

                        if (myConnection != null)
                        {
                            myConnection.Open();

                            // The seeded row leaves Default and order1 out, and the returned
                            // object likewise keeps those fields at their TVTLangue defaults.
                            strSQL = "INSERT INTO Languages([name],[extension ],[filename]) VALUES (";

                            strSQL += "@name,";
                            strSQL += "@extension,";
                            strSQL += "@filename);";

                            myCommand = new SqlCommand(strSQL);
                            myCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 50).Value = "Français";

                            myCommand.Parameters.Add("@extension", System.Data.SqlDbType.NVarChar, 50).Value = "FR";
                            myCommand.Parameters.Add("@filename", System.Data.SqlDbType.NVarChar, 50).Value = "France.png";



                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            // The same command object is reused to fetch the identity just
                            // generated on this connection, which becomes compteur of the returned
                            // entry.
                            strSQL = "Select @@Identity";
                            myCommand.CommandText = strSQL;

                            TVTLangue ldi = new TVTLangue();

                            ldi.compteur = System.Convert.ToInt32(myCommand.ExecuteScalar());

                            // The returned entry repeats the inserted values instead of rereading
                            // the row.
                            ldi.name = "Français";
                            ldi.extension = "FR";
                            ldi.filename = "France.png";

                            res.Add(ldi);


                            myCommand.Dispose();
                        }
                    }


                }

            }
            catch (Exception ex)
            {

                // error keeps the last failure message for callers; the debug line names
                // getTVTLangueCE.
                error = ex.Message;
                AjouteDebugSQL("getTVTLangueCE: error:" + error);
            }
            finally
            {
                // Runs on success and on failure, closing whichever connection the variable refers
                // to at that point.
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();

                    myConnection.Dispose();
                }
            }

            return res;
        }

        /// <summary>
        /// Saves a language list in one connection: every entry of dashboard.ldi is inserted when
        /// its compteur is 0 or updated by compteur otherwise, then every entry of dashboard.ldiD
        /// is deleted by compteur. Returns true only when at least one insert ran, so a call with
        /// only updates and deletes returns false. No transaction wraps the loops, so an exception
        /// stops at that entry, keeps the earlier writes and sets error.
        /// </summary>
        public bool TVTLangueUpdateAllSQL(HeadTVTLangue dashboard)
        {
            bool res = false;

            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();

                    // A null or empty ldi skips straight to the delete list.
                    if ((dashboard.ldi != null) && (dashboard.ldi.Count > 0))
                    {

                        for (int i = 0; i < dashboard.ldi.Count; i++)
                        {
                            TVTLangue ldi = dashboard.ldi[i];

                            // compteur 0 marks an entry that was never saved; any other value is
                            // taken as the key of an existing row.
                            if (ldi.compteur == 0)
                            {
                                string strSQL;
                                strSQL = "INSERT INTO Languages([Default],[order1],[name],[extension],[filename]) VALUES (";

                                strSQL += "@default,";
                                strSQL += "@order,";
                                strSQL += "@name,";
                                strSQL += "@extension,";
                                strSQL += "@filename);";

                                SqlCommand myCommand = new SqlCommand(strSQL);

                                myCommand.Parameters.Add("@default", System.Data.SqlDbType.Int).Value = ldi.Default;
                                myCommand.Parameters.Add("@order", System.Data.SqlDbType.Int).Value = ldi.order;
                                // Null strings are stored as empty strings, so these columns never
                                // receive NULL from this method.
                                myCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = ldi.name ?? "";
                                myCommand.Parameters.Add("@extension", System.Data.SqlDbType.NVarChar, 255).Value = ldi.extension ?? "";
                                myCommand.Parameters.Add("@filename", System.Data.SqlDbType.NVarChar, 255).Value = ldi.filename ?? "";


                                myCommand.Connection = myConnection;
                                myCommand.ExecuteNonQuery();
                                strSQL = "Select @@Identity";
                                myCommand.CommandText = strSQL;

                                // The new key is written back into the caller's TVTLangue, so
                                // saving the same list again updates this row instead of inserting
                                // a second one.
                                ldi.compteur = System.Convert.ToInt32(myCommand.ExecuteScalar());

                                myCommand.Dispose();

                                res = true;
                            }
                            else
                            {
                                string strSQL;

                                // Matches on Compteur; a key that is not in the table updates
                                // nothing and raises no error.
                                strSQL = "UPDATE Languages SET Languages.[name]=@name,Languages.[Default]=@Default,Languages.[order1]=@order1,Languages.[extension]=@extension,Languages.[filename]=@filename WHERE ((Languages.Compteur)=@Compteur);";

                                SqlCommand myCommand = new SqlCommand(strSQL);

                                myCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = ldi.name ?? "";
                                myCommand.Parameters.Add("@Default", System.Data.SqlDbType.Int).Value = ldi.Default;
                                myCommand.Parameters.Add("@order1", System.Data.SqlDbType.Int).Value = ldi.order;
                                // Size -1 declares these NVarChar parameters as max length, while
                                // the insert path declares 255.
                                myCommand.Parameters.Add("@extension", System.Data.SqlDbType.NVarChar, -1).Value = ldi.extension ?? "";
                                myCommand.Parameters.Add("@filename", System.Data.SqlDbType.NVarChar, -1).Value = ldi.filename ?? "";

                                myCommand.Parameters.Add("@Compteur", System.Data.SqlDbType.Int).Value = ldi.compteur;


                                myCommand.Connection = myConnection;
                                myCommand.ExecuteNonQuery();
                                myCommand.Dispose();
                            }
                        }
                    }

                    // Deletions run after all inserts and updates, so a compteur present in both
                    // lists ends up deleted.
                    if ((dashboard.ldiD != null) && (dashboard.ldiD.Count > 0))
                    {

                        for (int i = 0; i < dashboard.ldiD.Count; i++)
                        {
                            TVTLangue ldi = dashboard.ldiD[i];
                            string strSQL = "DELETE FROM Languages WHERE (((Languages.compteur)=@compteur));";

                            SqlCommand myCommand = new SqlCommand(strSQL);
                            myCommand.Connection = myConnection;

                            // Deletion uses only compteur; the other fields of the entry are
                            // ignored.
                            myCommand.Parameters.Add("@compteur", System.Data.SqlDbType.Int).Value = ldi.compteur;

                            myCommand.ExecuteNonQuery();
                            myCommand.Dispose();

                        }
                    }
                }
            }
            catch (Exception ex)
            {

                // Unlike the reading methods, this path stores the message in error without
                // writing a debug line.
                error = ex.Message;

            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();

                    myConnection.Dispose();
                }
            }

            return res;

        }

        /// <summary>
        /// Loads every user group ordered by name, the fixed columns first and the rights flags
        /// after them; an error returns the groups read before it.
        /// </summary>
        public List<TVTUserGroup> getTVTUserGroupListSQL()
        {
            List<TVTUserGroup> res = new List<TVTUserGroup>();

            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string strSQL = "SELECT * FROM usersgroups ORDER BY usersgroups.name;";

                    SqlCommand myCommand = new SqlCommand(strSQL);
                    myCommand.Connection = myConnection;

                    SqlDataReader myReader;
                    myReader = myCommand.ExecuteReader();

                    while (myReader.Read())
                    {
                        TVTUserGroup ldi = new TVTUserGroup();
                        // Columns 0 to 3 are Compteur, Name, description and log, each left at its
                        // default when null.
                        if (!myReader.IsDBNull(0))
                        {
                            ldi.Compteur = myReader.GetInt32(0);
                        }
                        if (!myReader.IsDBNull(1))
                        {
                            ldi.Name = myReader.GetString(1);
                        }
                        if (!myReader.IsDBNull(2))
                        {
                            ldi.description = myReader.GetString(2);
                        }
                        if (!myReader.IsDBNull(3))
                        {
                            ldi.log = myReader.GetInt32(3);
                        }

                        // Rights come from column 4 onwards: j runs from 1 to 39 and reads column
                        // 3 + j into Rights[j], so column 4 fills Rights[1] and Rights[0] is never
                        // set here. A null column is skipped and leaves that flag at its default,
                        // while later columns are still read.
                        int j = 0;
                        for (j = 1; j < 40; j++)
                        {
                            if (myReader.IsDBNull(3 + j))
                                continue;

                            ldi.Rights[j] = myReader.GetBoolean(3 + j);
                        }

                        res.Add(ldi);
                    }

                    myReader.Close();
                    myReader.Dispose();
                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("getTVTUserGroupListCE: error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();

                    myConnection.Dispose();
                }
            }
            return res;
        }

        /// <summary>
        /// Builds one entry per day for modes 0 and 2, with null where no schedule applies; mode 1
        /// resolves a single schedule and repeats copies of it; any other mode returns an empty
        /// list. A schedule already present at an earlier index is not read again: it is marked
        /// STypeTrouve 4 and TrouveCompteurS is set to that earlier index.
        /// </summary>
        public List<Schedule> chercheSemaineSQL(DateTime debutJournee, int levelID, int dayNumber, int mode)
        {
            SqlConnection myConnection = null;

            List<Schedule> res = new List<Schedule>();
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    // One connection is opened here and passed by reference to every lookup and
                    // element read for all the days.
                    myConnection.Open();

                    switch (mode)
                    {
                        // Mode 0 walks real calendar days starting at debutJournee.
                        case 0:


                            for (int i = 0; i < dayNumber; i++)
                            {
                                long tt = debutJournee.Ticks;
                                // One day is 24 * 3600 * 10,000,000 = 864,000,000,000 ticks, and
                                // the last product is computed as long; for i = 2 the date is
                                // debutJournee plus exactly two days with the same time of day.
                                tt = tt + i * 24 * 3600 * (long)10000000;

                                DateTime date1 = new DateTime(tt);
                                // DayOfWeek counts Sunday as 0; this remaps to Monday 0 through
                                // Sunday 6, so Wednesday (3) becomes 2 and Sunday (0) becomes 6,
                                // the numbering trouveScheduleSQL expects.
                                int numeroJour = (int)date1.DayOfWeek;
                                if (numeroJour == 0)
                                    numeroJour = 6;
                                else
                                    numeroJour -= 1;

                                Schedule s = trouveScheduleSQL(ref myConnection, date1, numeroJour, levelID);
                                // A day with no schedule still gets a null entry, so index i in
                                // the result always stands for day i.
                                if (s != null)
                                {
                                    int trouve = 0;
                                    if (res.Count > 0)
                                    {
                                        // Earlier entries are scanned by CompteurS, skipping
                                        // nulls, so a schedule matched on several days is read in
                                        // full only once. If Monday and Tuesday both resolve to
                                        // CompteurS 12, Tuesday's entry gets STypeTrouve 4 and
                                        // TrouveCompteurS 0, replacing the stage value 1, 2 or 3
                                        // set by the lookup.
                                        for (int j = 0; j < res.Count; j++)
                                        {
                                            if (res[j] != null && s.CompteurS == res[j].CompteurS)
                                            {
                                                //deja la ...
                                                s.STypeTrouve = 4;
                                                s.TrouveCompteurS = j;
                                                trouve = 1;
                                                break;
                                            }
                                        }
                                    }

                                    if (trouve == 0)
                                        readAllSElementOfScheduleSQL(ref myConnection, s);

                                    res.Add(s);
                                }
                                else
                                    res.Add(null);

                            }

                            break;
                        case 1:

                            // Mode 1 looks up the row dated 1900-01-01; numeroJour -2 skips the
                            // weekday stage, so only an exact row for that date (or the schedule
                            // it references) or an SType 1 row dated on or before it can match.
                            DateTime date2 = new DateTime(1900, 1, 1);
                            Schedule s1 = trouveScheduleSQL(ref myConnection, date2, -2, levelID);
                            if (s1 != null)
                            {
                                readAllSElementOfScheduleSQL(ref myConnection, s1);
                                res.Add(s1);

                                // Copies fill the remaining days, each marked as a repeat of index
                                // 0; when nothing is found only one null is added, whatever
                                // dayNumber is.
                                if (dayNumber > 1)
                                {
                                    for (int i = 1; i < dayNumber; i++)
                                    {
                                        Schedule s2 = s1.copySchedule();
                                        s2.STypeTrouve = 4;
                                        s2.TrouveCompteurS = 0;
                                        res.Add(s2);
                                    }

                                }
                            }
                            else
                                res.Add(null);


                            break;

                        // Mode 2 treats the fixed dates 1900-02-01 to 1900-02-07 as weekday slots
                        // 0 to 6, Monday 0 to Sunday 6, the same numbering as mode 0.
                        case 2:
                            // A debutJournee matching none of the seven dates, including one with
                            // a time part, starts at slot 0.
                            int numeroJour0 = 0;
                            if (debutJournee == new DateTime(1900, 2, 1))
                                numeroJour0 = 0;
                            if (debutJournee == new DateTime(1900, 2, 2))
                                numeroJour0 = 1;
                            if (debutJournee == new DateTime(1900, 2, 3))
                                numeroJour0 = 2;
                            if (debutJournee == new DateTime(1900, 2, 4))
                                numeroJour0 = 3;
                            if (debutJournee == new DateTime(1900, 2, 5))
                                numeroJour0 = 4;
                            if (debutJournee == new DateTime(1900, 2, 6))
                                numeroJour0 = 5;
                            if (debutJournee == new DateTime(1900, 2, 7))
                                numeroJour0 = 6;

                            for (int i = 0; i < dayNumber; i++)
                            {
                                // The modulo wraps around the week: starting at slot 5 with
                                // dayNumber 3 gives slots 5, 6 and 0, that is the slot dates with
                                // day parts 6, 7 and 1.
                                int numeroJour1 = (numeroJour0 + i) % 7;


                                DateTime date3 = new DateTime(1900, 2, numeroJour1 + 1);
                                // -2 limits the lookup to the exact slot date and the general
                                // SType 1 stage.
                                Schedule s3 = trouveScheduleSQL(ref myConnection, date3, -2, levelID);
                                if (s3 != null)
                                {
                                    // The same repeat marking as in mode 0, so each distinct slot
                                    // schedule is read in full only once.
                                    int trouve = 0;
                                    if (res.Count > 0)
                                    {
                                        for (int j = 0; j < res.Count; j++)
                                        {
                                            if (res[j] != null && s3.CompteurS == res[j].CompteurS)
                                            {
                                                //deja la ...
                                                s3.STypeTrouve = 4;
                                                s3.TrouveCompteurS = j;
                                                trouve = 1;
                                                break;
                                            }
                                        }
                                    }

                                    if (trouve == 0)
                                        readAllSElementOfScheduleSQL(ref myConnection, s3);

                                    res.Add(s3);
                                }
                                else
                                    res.Add(null);
                            }
                            break;

                        // Any other mode leaves the list empty.
                        default:
                            break;
                    }

                }
            }
            catch (Exception ex)
            {
                // After an exception the list is returned as far as it got, so it can be shorter
                // than dayNumber.
                error = ex.Message;
                AjouteDebugSQL("dans ChercheSemaine Error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();

                    myConnection.Dispose();
                }
            }

            return (res);
        }

        /// <summary>
        /// Moves schedule id onto the fixed weekday slot for today, the same 1900-02 slot dates
        /// that chercheSemaineSQL mode 2 reads.
        /// </summary>
        public void modifieScheduleDemoSQL(int id)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string strSQL;

                    DateTime date1 = System.DateTime.Now;

                    // Sunday becomes 7 and the other days keep their DayOfWeek value, giving
                    // Monday 1 to Sunday 7; on a Wednesday (3) SDay becomes 1900-02-03, which mode
                    // 2 maps to slot 2.
                    int numeroJour = (int)date1.DayOfWeek;
                    if (numeroJour == 0)
                        numeroJour = 7;

                    date1 = new DateTime(1900, 2, numeroJour);

                    strSQL = "UPDATE Schedules SET Schedules.[SDay]=@maDate WHERE ((Schedules.CompteurS)=@compteurS);";

                    SqlCommand myCommand = new SqlCommand(strSQL);

                    myCommand.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = date1;
                    myCommand.Parameters.Add("@compteurS", System.Data.SqlDbType.Int).Value = id;


                    myCommand.Connection = myConnection;
                    // An id with no matching row changes nothing and raises no error.
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("modifieScheduleDemo:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();

                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns the key of a schedule whose SDay equals date1 exactly for the level, or 0 when
        /// none is found or an error occurs. With mustDelete set, a found schedule is passed to
        /// detruitScheduleSQL, and the key that was found is still returned afterwards.
        /// </summary>
        public int trouveSiScheduleExisteSQL(DateTime date1, int levelID, Boolean mustDelete)
        {
            int res = 0;

            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // The match is on the full DateTime, so a date1 carrying a time of day only
                    // finds a row stored with that same time.
                    string strSQL = "SELECT TOP 1 Schedules.* FROM Schedules WHERE (((Schedules.SDay)=@maDate) AND ((Schedules.SLevel)=" + levelID.ToString() + ") );";

                    SqlCommand myCommand = new SqlCommand(strSQL);
                    myCommand.Connection = myConnection;

                    myCommand.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = date1;

                    SqlDataReader myReader;
                    myReader = myCommand.ExecuteReader();
                    if (myReader.Read())
                    {
                        Schedule s = readScheduleSQL(myReader);
                        if (s != null)
                        {
                            res = s.CompteurS;
                        }
                    }

                    myReader.Close();
                    myReader.Dispose();
                    myCommand.Dispose();

                    // 0 means not found, so nothing is passed to detruitScheduleSQL in that case.
                    if ((mustDelete) && (res != 0))
                    {
                        if (myConnection.State == System.Data.ConnectionState.Open)
                            myConnection.Close();

                        myConnection.Dispose();

                        // Deletion runs on a new connection from myConnectionString; the read
                        // connection is closed first because the variable is reassigned.
                        myConnection = new SqlConnection(myConnectionString);

                        if (myConnection != null)
                        {
                            myConnection.Open();

                            detruitScheduleSQL(ref myConnection, res, 0, 0);
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("trouveSiScheduleExisteCE error=" + error.ToString());
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();

                    myConnection.Dispose();
                }
            }
            return (res);
        }

        /// <summary>
        /// Reads one schedule header without its elements. With mode 1, scheduleID is matched
        /// against CompteurS; with any other mode the same value is matched against SLevel and the
        /// first row read is used. Returns null when nothing matches or the query fails.
        /// </summary>
        public Schedule getScheduleSQL(int scheduleID, int mode)
        {
            Schedule s = null;
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string strSQL = "SELECT TOP 1 Schedules.* FROM Schedules WHERE ((Schedules.SLevel)=@scheduleID);";

                    if (mode == 1)
                        strSQL = "SELECT Schedules.* FROM Schedules WHERE ((Schedules.CompteurS)=@scheduleID);";

                    SqlCommand myCommand = new SqlCommand(strSQL);
                    myCommand.Connection = myConnection;

                    myCommand.Parameters.Add("@scheduleID", System.Data.SqlDbType.Int).Value = scheduleID;

                    SqlDataReader myReader;
                    myReader = myCommand.ExecuteReader();
                    if (myReader.Read())
                    {
                        s = readScheduleSQL(myReader);
                    }

                    myReader.Close();
                    myReader.Dispose();
                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                // This debug text names trouveSiScheduleExisteCE, as does getAllSchedulesSQL, so
                // the log line alone does not tell these methods apart.
                AjouteDebugSQL("trouveSiScheduleExisteCE error=" + error.ToString());
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();

                    myConnection.Dispose();
                }
            }

            return (s);

        }

        /// <summary>
        /// Lists every schedule header of one level sorted by SDay ascending, without elements; an
        /// error returns the rows read before it.
        /// </summary>
        public List<Schedule> getAllSchedulesSQL(int scheduleLevel)
        {
            List<Schedule> res = new List<Schedule>();
            Schedule s = null;
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string strSQL = "SELECT Schedules.* FROM Schedules WHERE ((Schedules.SLevel)=@SLevel) ORDER BY Schedules.SDay;";

                    SqlCommand myCommand = new SqlCommand(strSQL);
                    myCommand.Connection = myConnection;

                    myCommand.Parameters.Add("@SLevel", System.Data.SqlDbType.Int).Value = scheduleLevel;

                    SqlDataReader myReader;
                    myReader = myCommand.ExecuteReader();
                    while (myReader.Read())
                    {
                        s = readScheduleSQL(myReader);
                        res.Add(s);
                    }

                    myReader.Close();
                    myReader.Dispose();
                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("trouveSiScheduleExisteCE error=" + error.ToString());
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();

                    myConnection.Dispose();
                }
            }

            return (res);

        }

        /// <summary>
        /// Opens its own connection from myConnectionString and runs the three-stage lookup of the
        /// overload below; the returned schedule carries no elements.
        /// </summary>
        public Schedule trouveScheduleSQL(DateTime curDate, int numeroJour, int levelID)
        {
            Schedule s = null;

            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    s = trouveScheduleSQL(ref myConnection, curDate, numeroJour, levelID);
                }

            }
            catch (Exception ex)
            {
                // Only a failure to open reaches this catch, since the inner overload catches its
                // own errors; this catch does not set error.
                AjouteDebugSQL("trouveScheduleSQ error: " + ex.Message);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();

                    myConnection.Dispose();
                }
            }

            return (s);

        }

        /// <summary>
        /// Returns only a schedule stored for exactly curDate and levelID, with its elements read.
        /// A row that points to another schedule through SDefaultSchedule gives null instead of
        /// being followed, and no weekday or general stage is tried.
        /// </summary>
        public Schedule trouveExactScheduleSQL(DateTime curDate, int numeroJour, int levelID)
        {
            Schedule res = null;

            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string strSQL = "SELECT TOP 1 Schedules.* FROM Schedules WHERE (((Schedules.SDay)=@maDate) AND ((Schedules.SLevel)=" + levelID.ToString() + ") ) ORDER BY Schedules.SDay DESC;";

                    SqlCommand myCommand = new SqlCommand(strSQL);
                    myCommand.Connection = myConnection;

                    myCommand.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = curDate;

                    SqlDataReader myReader;
                    myReader = myCommand.ExecuteReader();
                    if (myReader.Read())
                    {
                        res = readScheduleSQL(myReader);
                    }

                    myReader.Close();
                    myReader.Dispose();
                    myCommand.Dispose();

                    if (res != null)
                    {
                        // A non-zero SDefaultSchedule marks a reference row.
                        if (res.SDefaultSchedule != 0)
                        {
                            res = null;
                        }
                        else
                            readAllSElementOfScheduleSQL(ref myConnection, res);
                    }
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("trouveExactScheduleSQL error=" + error.ToString());
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();

                    myConnection.Dispose();
                }
            }

            return res;
        }

        /// <summary>
        /// Resolves the schedule for one day on the caller's open connection, which it neither
        /// opens nor closes. Stage 1 takes a row dated exactly curDate; stage 2, when numeroJour is
        /// not -2, the latest row of SType 2 + numeroJour dated on or before curDate; stage 3 the
        /// latest SType 1 row dated on or before curDate. STypeTrouve records the stage: 0 exact, 1
        /// exact through a reference, 2 weekday, 3 general.
        /// </summary>
        public Schedule trouveScheduleSQL(ref SqlConnection myConnection, DateTime curDate, int numeroJour, int levelID)
        {
            Schedule res = null;

            try
            {
                if (res == null)
                {
                    string strSQL = "SELECT TOP 1 Schedules.* FROM Schedules WHERE (((Schedules.SDay)=@maDate) AND ((Schedules.SLevel)=" + levelID.ToString() + ") ) ORDER BY Schedules.SDay DESC;";

                    SqlCommand myCommand = new SqlCommand(strSQL);
                    myCommand.Connection = myConnection;

                    myCommand.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = curDate;

                    SqlDataReader myReader;
                    myReader = myCommand.ExecuteReader();
                    if (myReader.Read())
                    {
                        res = readScheduleSQL(myReader);
                    }

                    myReader.Close();
                    myReader.Dispose();
                    myCommand.Dispose();

                    // An exact row with non-zero SDefaultSchedule is a reference: the schedule
                    // whose CompteurS equals that value is returned instead, and TrouveCompteurS
                    // keeps the referring row's key saved in sid.
                    if ((res != null) && (res.SDefaultSchedule != 0))
                    {
                        int sid = res.CompteurS;
                        strSQL = "SELECT Schedules.* FROM Schedules WHERE (((Schedules.CompteurS)=@CompteurS));";

                        myCommand = new SqlCommand(strSQL);
                        myCommand.Connection = myConnection;

                        myCommand.Parameters.Add("@CompteurS", System.Data.SqlDbType.Int).Value = int.Parse(res.SDefaultSchedule.ToString());

                        myReader = myCommand.ExecuteReader();

                        if (myReader.Read())
                        {
                            res = readScheduleSQL(myReader);
                            res.STypeTrouve = 1;
                            res.TrouveCompteurS = sid;
                        }
                        else
                        {
                            // A reference to a missing schedule is reported in error and treated
                            // as not found, so the weekday and general stages still run.
                            error = "DB ERROR (trouveScheduleCourant): cannot find schedule id:" + res.SDefaultSchedule.ToString();
                            res = null;
                        }

                        myReader.Close();
                        myReader.Dispose();
                        myCommand.Dispose();
                    }
                }

                if ((res == null) && (numeroJour != -2))
                {
                    // Maps Monday 0 through Sunday 6 to SType 2 through 8; numeroJour 6 (Sunday)
                    // searches SType 8.
                    int sunday = 2 + numeroJour;
                    string strSQL = "SELECT TOP 1 Schedules.* FROM Schedules WHERE (((Schedules.SDay)<=@maDate) AND ((Schedules.SType)=" + sunday.ToString() + ")  AND ((Schedules.SLevel)=" + levelID.ToString() + "))ORDER BY Schedules.SDay DESC;";

                    SqlCommand myCommand = new SqlCommand(strSQL);
                    myCommand.Connection = myConnection;

                    myCommand.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = curDate;

                    SqlDataReader myReader;
                    myReader = myCommand.ExecuteReader();
                    if (myReader.Read())
                    {
                        res = readScheduleSQL(myReader);

                        if (res != null)
                        {
                            res.STypeTrouve = 2;

                            DateTime zv = new DateTime(1901, 1, 1);

                            // SDValid equal to 1901-01-01 skips the expiry test; any other SDValid
                            // earlier than curDate discards the row. Only the latest candidate is
                            // checked, so a discarded row does not fall back to an older row of
                            // the same SType but passes on to the general stage.
                            if ((res.SDValid != zv) && (res.SDValid < curDate))
                                res = null;

                        }
                    }

                    myReader.Close();
                    myReader.Dispose();
                    myCommand.Dispose();
                }

                if (res == null)
                {

                    // Runs whenever the earlier stages found nothing, including after a discarded
                    // weekday row or when numeroJour is -2; the same SDValid test applies.
                    string strSQL = "SELECT TOP 1 Schedules.* FROM Schedules WHERE (((Schedules.SDay)<=@maDate) AND ((Schedules.SType)=1)  AND ((Schedules.SLevel)=" + levelID.ToString() + "))ORDER BY Schedules.SDay DESC;";

                    SqlCommand myCommand = new SqlCommand(strSQL);
                    myCommand.Connection = myConnection;

                    myCommand.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = curDate;

                    SqlDataReader myReader;
                    myReader = myCommand.ExecuteReader();
                    if (myReader.Read())
                    {
                        res = readScheduleSQL(myReader);

                        if (res != null)
                        {
                            res.STypeTrouve = 3;

                            DateTime zv = new DateTime(1901, 1, 1);

                            if ((res.SDValid != zv) && (res.SDValid < curDate))
                                res = null;

                        }
                    }

                    myReader.Close();
                    myReader.Dispose();
                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                // The error is recorded and whatever res holds at this point, possibly null, is
                // returned; the caller's connection stays open.
                error = ex.Message;
                AjouteDebugSQL("trouveScheduleCE error=" + error.ToString());

            }

            return (res);

        }

        /// <summary>
        /// Maps the current reader row to a Schedule header by column position: CompteurS, SName,
        /// SDay, SDefaultSchedule, SType, SDValid, SLevel, then lastModified. Only the eighth
        /// column is checked for null; a null in the first seven makes the Get call throw to the
        /// caller. Both lookup markers start at 0, so each row read begins as a plain exact match.
        /// </summary>
        public Schedule readScheduleSQL(SqlDataReader myReader)
        {
            Schedule res = new Schedule();

            res.CompteurS = myReader.GetInt32(0);
            res.SName = myReader.GetString(1);
            res.SDay = myReader.GetDateTime(2);
            res.SDefaultSchedule = myReader.GetInt32(3);
            res.SType = myReader.GetInt32(4);
            res.SDValid = myReader.GetDateTime(5);
            res.SLevel = myReader.GetInt32(6);

            if (!myReader.IsDBNull(7))
                res.lastModified = myReader.GetDateTime(7);

            res.STypeTrouve = 0;
            res.TrouveCompteurS = 0;



            return (res);

        }

        /// <summary>
        /// Inserts s on the caller's open connection and stores the generated key in s.CompteurS.
        /// Insert failures are not caught here and reach the caller. When idUser is not 0, a type 1
        /// log entry is written on the same connection, and any failure there is swallowed so the
        /// schedule stays created.
        /// </summary>
        public void creeScheduleSQL(ref SqlConnection myConnection, ref Schedule s, int idUser)
        {
            string strSQL = "INSERT INTO Schedules([SName],[SDay],[SDefaultSchedule],[SType],[SDValid],[lastModifiedDate],[SLevel]) VALUES (";

            // A null name is replaced in s itself, so the caller sees an empty SName afterwards
            // and the log text never contains null.
            if (s.SName == null)
                s.SName = "";

            strSQL += "@SName,";
            strSQL += "@maDate1,";
            strSQL += "@SDefaultSchedule,";
            strSQL += "@SType,";
            strSQL += "@maDate2,";
            strSQL += "@maDate3,";
            strSQL += "@SLevel);";

            SqlCommand myCommand = new SqlCommand(strSQL);

            myCommand.Parameters.Add("@SName", System.Data.SqlDbType.NVarChar, -1).Value = (s.SName ?? "");


            myCommand.Parameters.Add("@maDate1", System.Data.SqlDbType.DateTime).Value = s.SDay;

            myCommand.Parameters.Add("@SDefaultSchedule", System.Data.SqlDbType.Int).Value = s.SDefaultSchedule;

            myCommand.Parameters.Add("@SType", System.Data.SqlDbType.Int).Value = s.SType;

            myCommand.Parameters.Add("@maDate2", System.Data.SqlDbType.DateTime).Value = s.SDValid;
            // lastModifiedDate is stamped with the local time of creation, not taken from s.
            myCommand.Parameters.Add("@maDate3", System.Data.SqlDbType.DateTime).Value = DateTime.Now;

            myCommand.Parameters.Add("@SLevel", System.Data.SqlDbType.Int).Value = s.SLevel;

            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            strSQL = "Select @@Identity";
            myCommand.CommandText = strSQL;

            s.CompteurS = System.Convert.ToInt32(myCommand.ExecuteScalar());

            myCommand.Dispose();

            if (idUser != 0)
            {
                try
                {
                    logs lgs = new logs();
                    lgs.dt = System.DateTime.Now;
                    lgs.idElt = s.CompteurS;
                    lgs.idUser = idUser;
                    lgs.type = 1;

                    CultureInfo fr_US = new CultureInfo("fr-FR");

                    // The day is formatted as dd/MM/yyyy with the fr-FR culture, whatever culture
                    // the machine uses.
                    lgs.Param1 = "create schedule name=" + s.SName + " date=" + s.SDay.ToString("dd/MM/yyyy", fr_US) + ",level=" + s.SLevel;

                    logsInsertSQL(myConnection, lgs);
                }
                catch {  }
            }

        }

        /// <summary>
        /// Opens a connection from myConnectionStringRead only for the overload below; ids of 0 or
        /// less return before any connection is made.
        /// </summary>
        public void updateScheduleLastModifiedSQL(int id, DateTime dt)
        {
            if (id <= 0)
                return;

            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    updateScheduleLastModifiedSQL(ref myConnection, id, dt);
                }
            }
            catch (Exception ex)
            {
                // Only a failure to open reaches here, since the inner overload catches its own
                // errors.
                error = ex.Message;
                AjouteDebugSQL("updateScheduleLastModifiedSQL error1:" + ex.Message);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();

                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Sets lastModifiedDate of schedule id to dt on the caller's open connection; ids of 0 or
        /// less do nothing. Every call writes a debug line, and errors are only logged, neither
        /// stored in error nor thrown.
        /// </summary>
        public void updateScheduleLastModifiedSQL(ref SqlConnection myConnection, int id, DateTime dt)
        {
            if (id <= 0)
                return;

            AjouteDebugSQL("updateScheduleLastModifiedSQL id=" + id);

            try
            {

                string strSQL;

                strSQL = "UPDATE Schedules SET Schedules.[lastModifiedDate]=@maDate WHERE ((Schedules.CompteurS)=@compteurS);";

                SqlCommand myCommand = new SqlCommand(strSQL);

                myCommand.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = dt;
                myCommand.Parameters.Add("@compteurS", System.Data.SqlDbType.Int).Value = id;


                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();

            }
            catch (Exception ex)
            {
                AjouteDebugSQL("updateScheduleLastModifiedSQL error:" + ex.Message);
            }


        }

       

    }
}
