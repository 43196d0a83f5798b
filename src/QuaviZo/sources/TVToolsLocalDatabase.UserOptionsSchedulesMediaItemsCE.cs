/*
 * Reads and writes a per-user options row, looks up the schedules for a span of days, and loads or
 * updates media items in a SQL Server Compact database. Each public method opens its own
 * SqlCeConnection, using myConnectionStringRead for lookups and myConnectionString for statements
 * that write, and closes and disposes it in a finally block. Failures are caught and logged
 * through TVT.AjouteDebug and most methods also store the message in the shared error field, so
 * callers learn of a failure from that field or from a null or empty result, not from an
 * exception. chercheSemaineCE works day by day, calling trouveScheduleCE on one shared open
 * connection for each day and loading schedule elements only once per distinct schedule. When
 * TVT.traceDuration is on, most methods log their elapsed time in milliseconds.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlServerCe;
using System.Diagnostics.Eventing.Reader;
using System.Collections.Generic;


namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase 
    {
        //*********************   USER OPTION SQL ************************ // userOptions SQL

        public TVTUserOptions chargeUserOptionsCE(int userNum)
        {
            // Returns null when no usersOptions row exists for userNum or when the query fails;
            // error is cleared first so that after the call it holds only this call's failure
            // message.
            TVTUserOptions tvto = null;
            error = null;
            SqlCeConnection myConnection = null;


            // Masking with Int32.MaxValue clears the sign bit so the start stamp is never
            // negative; the same masking is applied to the end stamp before the difference in
            // milliseconds is taken.
            int d = Environment.TickCount & Int32.MaxValue;

            try
            {

                // charge les options en memoire depuis la base de donnee
                myConnection = new SqlCeConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    String req1B = "SELECT * FROM usersOptions" + " WHERE ((usersOptions.userNum)=" + userNum + ");";
                    SqlCeCommand myCommand = new SqlCeCommand(req1B);
                    myCommand.Connection = myConnection;
                    // CloseConnection makes closing the reader also close the connection, so by
                    // the time the finally block runs the connection is usually already closed and
                    // only Dispose is left to do.
                    SqlCeDataReader myReader = myCommand.ExecuteReader(CommandBehavior.CloseConnection);

                    if (myReader.Read())
                    {
                        tvto = new TVTUserOptions();

                        int i = 0;
                        // Column names use a 1-based suffix: i = 0 reads bufSX1 and bufVX1, i = 1
                        // reads bufSX2 and bufVX2, up to tvto.optionsNumber; a missing column
                        // makes the indexer throw, and the outer catch then returns the partly
                        // filled tvto.
                        for (i = 0; i < tvto.optionsNumber; i++)
                        {
                            String s = "bufSX" + ((i + 1).ToString());
                            // A database NULL arrives as DBNull rather than null, so it passes
                            // this test and ToString turns it into an empty string.
                            if (myReader[s] != null)
                            {
                                tvto.bufSX[i] = myReader[s].ToString();
                            }
                            else
                            {
                                tvto.bufSX[i] = null;

                            }

                            s = "bufVX" + ((i + 1).ToString());
                            if (myReader[s] != null)
                            {
                                String a1 = myReader[s].ToString();
                                // The integer slots are stored as text in the row and converted
                                // back with myIntParse.
                                tvto.bufVX[i] = myIntParse(a1);

                            }
                            else
                            {
                                tvto.bufVX[i] = 0;
                            }

                        }

                        // bufMemo1

                        try
                        {

                            // The memo columns are read inside their own try so that any failure
                            // here is swallowed and the string and integer slots already read are
                            // still returned.
                            String s = "bufMemo1";
                            if (myReader[s] != null)
                            {
                                tvto.bufMemo1 = myReader[s].ToString();
                            }
                            else
                            {
                                tvto.bufMemo1 = null;

                            }

                            s = "bufMemo2";
                            if (myReader[s] != null)
                            {
                                tvto.bufMemo2 = myReader[s].ToString();
                            }
                            else
                            {
                                tvto.bufMemo2 = null;

                            }


                        }
                        catch
                        {


                        }


                        // ok is set to 1 only when a row was found and copied.
                        ok = 1;
                    }

                    myReader.Close();
                    myReader.Dispose();
                }

            }
            catch (Exception er)
            {

                // If the exception happens after tvto was created, the caller still receives that
                // partly filled object along with the message in error.
                error = er.Message;
                TVT.AjouteDebug("chargeUserOptionsCE error=" + error.ToString());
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

            // Elapsed time is logged only when duration tracing is switched on; the start stamp is
            // taken even when it is off.
            if (TVT.traceDuration)
            {
                int d2 = Environment.TickCount & Int32.MaxValue;
                int duration = d2 - d;
                TVT.AjouteDebug("chargeUserOptions: duration of SQL: " + duration.ToString() + "ms");
            }


            return tvto;
        }



        // sauvegarde les options entre les sessions dans la base de donnee
        public void sauveUserOptionsCE(TVTUserOptions tvto, int userNum, int BDDID)
        {

            // Saves in three statements on one write connection: insert the row if it is missing,
            // update every option column, then stamp the exit date in Journal for this machine.
            error = null;
            int i;
            SqlCeConnection myConnection = null;

            int d = Environment.TickCount & Int32.MaxValue;

            try
            {

                // sauvegrde les options en base de donnee
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string requete = "SELECT * FROM usersOptions" + " WHERE ((usersOptions.userNum)=" + userNum + ");";
                    SqlCeCommand myCommand = new SqlCeCommand(requete);
                    myCommand.Connection = myConnection;
                    // The reader is used only to test whether a row already exists for userNum; it
                    // is closed before the next command runs on the same connection.
                    SqlCeDataReader myReader = myCommand.ExecuteReader();
                    int foundOption = 0;
                    if (myReader.Read())
                    {
                        foundOption = 1;
                    }

                    myReader.Close();
                    myReader.Dispose();


                    // A row holding only userNum is created first so that the UPDATE below always
                    // has a row to change.
                    if (foundOption == 0)
                    {
                        // il faut creer l'option utilisateur dans la base de donnee
                        requete = "INSERT INTO usersOptions([userNum]) VALUES (";
                        { Object o = requete; requete = o + "'" + userNum + "');"; }

                        myCommand = new SqlCeCommand(requete);
                        myCommand.Connection = myConnection;
                        myCommand.ExecuteNonQuery();
                        myCommand.Dispose();
                    }




                    // Builds one UPDATE in which the string slots and memos become ? markers while
                    // the integer slots are written inline; with optionsNumber = 2 the text is
                    // "UPDATE usersOptions SET usersOptions.[bufSX1]=?,
                    // usersOptions.[bufVX1]='v1', usersOptions.[bufSX2]=?,
                    // usersOptions.[bufVX2]='v2',
                    // usersOptions.[bufMemo1]=?,usersOptions.[bufMemo2]=? WHERE ...".
                    requete = "UPDATE usersOptions SET";
                    for (i = 0; i < tvto.optionsNumber; i++)
                    {
                        { Object o = requete; requete = o + " usersOptions.[bufSX" + (i + 1) + "]=?,"; }
                        { Object o = requete; requete = o + " usersOptions.[bufVX" + (i + 1) + "]='" + tvto.bufVX[i] + "'" + ","; }

                    }

                    { Object o = requete; requete = o + " usersOptions.[bufMemo1]=?,usersOptions.[bufMemo2]=?" + " WHERE ((usersOptions.userNum)=" + userNum + ");"; }



                    // Parameters are added in the same order the ? markers appear in the text,
                    // bufSX1 to bufSXn and then bufMemo1 and bufMemo2, so reordering either the
                    // text or these Add calls misaligns values and columns.
                    myCommand = new SqlCeCommand(requete);

                    for (i = 0; i < tvto.optionsNumber; i++)
                    {
                        String s = "@bufSX" + (i + 1);

                        // A null string slot is stored as an empty string with a declared size of
                        // 255.
                        if (tvto.bufSX[i] == null) { myCommand.Parameters.Add(s, SqlDbType.NVarChar, 255).Value = ""; }
                        else myCommand.Parameters.Add(s, SqlDbType.NVarChar, 255).Value = tvto.bufSX[i];

                    }

                    // Null and empty memos are both written as an empty string, so a memo saved as
                    // null is read back by chargeUserOptionsCE as an empty string.
                    if (tvto.bufMemo1 == null || tvto.bufMemo1 == "")
                    {
                        myCommand.Parameters.Add("@bufMemo1", SqlDbType.NVarChar, 255).Value = "";

                    }
                    else
                    {

                        // The declared size is derived from the text: for "abc", Length 3 becomes
                        // 4, and the size passed is 4 * 2 = 8.
                        int length = tvto.bufMemo1.Length;
                        length = length + 1;

                        myCommand.Parameters.Add("@bufMemo1", SqlDbType.NVarChar, length * 2).Value = tvto.bufMemo1;


                    }

                    if (tvto.bufMemo2 == null || tvto.bufMemo2 == "")
                    {
                        myCommand.Parameters.Add("@bufMemo2", SqlDbType.NVarChar, 255).Value = "";

                    }
                    else
                    {
                        int length = tvto.bufMemo2.Length;
                        length = length + 1;

                        myCommand.Parameters.Add("@bufMemo2", SqlDbType.NVarChar, length * 2).Value = tvto.bufMemo2;



                    }



                    // The connection is attached only after all parameters are bound, just before
                    // the command runs.
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                    // Local time formatted as year-month-day hours:minutes:seconds is written as
                    // the exit date.
                    string strDateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"); // update exit date


                    // Every Journal row whose IDMachine equals BDDID receives the new exit date;
                    // no transaction spans the three statements, so a failure here leaves the
                    // options update already written.
                    requete = "UPDATE Journal SET";
                    requete = requete + " Journal.[exitDate]='" + strDateTime + "'";
                    requete = requete + " WHERE ((Journal.IDMachine)=" + BDDID.ToString() + ");";



                    myCommand = new SqlCeCommand(requete);

                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                }

            }

            catch (Exception er)
            {

                // The message is stored in error and logged; statements that ran before the
                // failure are not undone.
                error = er.Message;
                TVT.AjouteDebug("sauveUserOptionsCE error= " + error.ToString());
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
                int d2 = Environment.TickCount & Int32.MaxValue;
                int duration = d2 - d;
                TVT.AjouteDebug("sauveUserOptions: duration of SQL: " + duration.ToString() + "ms");
            }



        }


        // cherche une semaine de planning en base de donnee
        public List<Schedule> chercheSemaineCE(DateTime debutJournee, int levelID, int dayNumber, int mode)
        {

            // Returns one entry per requested day, null where no schedule was found, except in
            // mode 1 (see below); on failure the list holds whatever was added before the
            // exception.
            SqlCeConnection myConnection = null;

            int d = Environment.TickCount & Int32.MaxValue;

            List<Schedule> scheduleList = new List<Schedule>();
            try
            {
                // recherche les plannings en base de donnee

                myConnection = new SqlCeConnection(myConnectionStringRead);

                if (myConnection != null)
                {
                    myConnection.Open();



                    int i;

                    // Mode 0 walks real dates from debutJournee, mode 1 repeats one schedule, mode
                    // 2 walks the normalized 1900 week; any other mode returns an empty list.
                    switch (mode)
                    {
                        case 0: // cherche le planning actuel de la semaine courante en fonction du jour de la semaine.
                            for (i = 0; i < dayNumber; i++)
                            {

                                // One day is 86 400 s × 10 000 000 ticks = 864 000 000 000 ticks,
                                // so i = 2 gives debutJournee plus exactly two days, time of day
                                // kept.
                                long ticks = debutJournee.Ticks;
                                ticks = ticks + i * ((long)86400L * (long)10000000L); // 10 000 000 ticks per second

                                DateTime dateTimeTick = new DateTime(ticks);

                                // .NET numbers Sunday 0 to Saturday 6; the remap gives Monday 0 to
                                // Sunday 6, so Sunday 0 becomes 6 and Wednesday 3 becomes 2.
                                int dayOfWeek = (int)dateTimeTick.DayOfWeek;

                                // convertit l'index de jour de la semaine, par defaut, en France, la semaine commence le lundi
                                if (dayOfWeek == 0) dayOfWeek = 6;
                                else dayOfWeek--;


                                // The day index is passed so trouveScheduleCE can fall back to
                                // that weekday's default schedule when no dated schedule exists.
                                Schedule sch = trouveScheduleCE(ref myConnection, dateTimeTick, dayOfWeek, levelID);
                                if (sch != null)
                                {
                                    // Several days can resolve to the same schedule; schedules are
                                    // compared by CompteurS against every non-null entry already
                                    // in the list.
                                    int isFound = 0;

                                    // recherche un doublon de plan pour ne pas avoir à le charger
                                    if (scheduleList.Count > 0)
                                    {
                                        for (int j = 0; j < scheduleList.Count; j++)
                                        {
                                            if ((scheduleList[j] != null) && (sch.CompteurS == scheduleList[j].CompteurS))
                                            {
                                                // on a deja charge le doublon, pas besoin de le charger
                                                sch.STypeTrouve = 4; // en mode double
                                                // TrouveCompteurS points at the list index of the
                                                // first copy, which is also that day's offset
                                                // because every day adds exactly one entry.
                                                sch.TrouveCompteurS = j;
                                                isFound = 1;
                                                break;
                                            }
                                        }
                                    }

                                    if (isFound == 0)
                                    {
                                        // Only the first occurrence of a schedule has its elements
                                        // loaded, which avoids repeating those queries for
                                        // duplicates.
                                        readAllSElementOfScheduleCE(ref myConnection, sch);
                                    }

                                    scheduleList.Add(sch);
                                }
                                else
                                {
                                    // A null entry keeps list positions aligned with day offsets.
                                    scheduleList.Add(null);
                                }


                            }

                            break;
                        case 1: // cherche juste la journee courante

                            // The fixed date 1900-01-01 with day index -2 makes trouveScheduleCE
                            // try that exact SDay and then the SType 1 fallback, skipping the
                            // per-weekday default.
                            DateTime dt1 = new DateTime(1900, 1, 1);
                            Schedule sch2 = trouveScheduleCE(ref myConnection, dt1, -2, levelID);
                            if (sch2 != null)
                            {
                                readAllSElementOfScheduleCE(ref myConnection, sch2);
                                scheduleList.Add(sch2);

                                // Each extra day gets a copy from copySchedule flagged as a
                                // duplicate of index 0, so elements are loaded once for all days.
                                if (dayNumber > 1)
                                {
                                    for (i = 1; i < dayNumber; i++)
                                    {
                                        Schedule sch3 = sch2.copySchedule();
                                        sch3.STypeTrouve = 4; // en mode double
                                        sch3.TrouveCompteurS = 0;
                                        scheduleList.Add(sch3);
                                    }
                                }
                            }
                            else
                            {
                                // When nothing is found, mode 1 returns a single null entry
                                // whatever dayNumber is, unlike modes 0 and 2.
                                scheduleList.Add(null);
                            }

                            break;


                        case 2:
                            {
                                // cherche toute la semaine

                                int firstDayOfTheWeek = 0; // 0=lundi...  // on considere que la semaine commnce le lundi

                                // Maps a normalized date to the starting weekday: 1900-02-01 gives
                                // 0 up to 1900-02-07 giving 6; any other debutJournee leaves the
                                // start at 0.
                                if (debutJournee == new DateTime(1900, 2, 1)) { firstDayOfTheWeek = 0; };
                                if (debutJournee == new DateTime(1900, 2, 2)) { firstDayOfTheWeek = 1; };
                                if (debutJournee == new DateTime(1900, 2, 3)) { firstDayOfTheWeek = 2; };
                                if (debutJournee == new DateTime(1900, 2, 4)) { firstDayOfTheWeek = 3; };
                                if (debutJournee == new DateTime(1900, 2, 5)) { firstDayOfTheWeek = 4; };
                                if (debutJournee == new DateTime(1900, 2, 6)) { firstDayOfTheWeek = 5; };
                                if (debutJournee == new DateTime(1900, 2, 7)) { firstDayOfTheWeek = 6; };

                                {
                                    for (i = 0; i < dayNumber; i++)
                                    {
                                        // The index wraps around the week: starting at 5 with i =
                                        // 3 gives (5 + 3) % 7 = 1, so the lookup uses 1900-02-02.
                                        int k = (firstDayOfTheWeek + i) % 7;

                                        DateTime dt = new DateTime(1900, 2, k + 1); //     date normalisee

                                        // Day index -2 skips the per-weekday default lookup,
                                        // leaving the exact normalized date and then the SType 1
                                        // fallback.
                                        Schedule schd = trouveScheduleCE(ref myConnection, dt, -2, levelID);
                                        if (schd != null)
                                        {
                                            int isFound = 0;

                                            // recherche un doublon de plan pour ne pas avoir à le charger
                                            if (scheduleList.Count > 0)
                                            {
                                                for (int j = 0; j < scheduleList.Count; j++)
                                                {
                                                    if ((scheduleList[j] != null) && (schd.CompteurS == scheduleList[j].CompteurS))
                                                    {
                                                        // on a deja charge le doublon, pas besoin de le charger
                                                        schd.STypeTrouve = 4; // en mode double
                                                        schd.TrouveCompteurS = j;
                                                        isFound = 1;
                                                        break;
                                                    }
                                                }
                                            }

                                            if (isFound == 0)
                                            {
                                                readAllSElementOfScheduleCE(ref myConnection, schd);
                                            }

                                            scheduleList.Add(schd);
                                        }
                                        else
                                        {
                                            scheduleList.Add(null);
                                        }

                                    }
                                }





                            }
                            break;

                    } // switch

                }

            }
            catch (Exception er)
            {
                // The list is still returned, holding only the days processed before the
                // exception.
                error = er.Message;

                TVT.AjouteDebug("dans ChercheSemaine Error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }


            // debugging
            if (TVT.traceDuration)
            {
                int d2 = Environment.TickCount & Int32.MaxValue;
                int duration = d2 - d;
                TVT.AjouteDebug("chercheSemaine: duration of SQL: " + duration.ToString() + "ms");
            }

            return scheduleList;


        }



        // modifie le jour d'un schedule demo pour le placer sur le jour de la semaine courant
        // (date normalisee en 1900, car les schedules ne gardent que l'annee 1900)
        public void modifieScheduleDemoCE(int id)
        {
            // Uses the write connection string because it updates Schedules.
            SqlCeConnection myConnection = null;


            int d = Environment.TickCount & Int32.MaxValue;


            try
            {
                myConnection = new SqlCeConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();


                    //   Modification du schedule

                    {
                        String req;
                        SqlCeCommand myCommand;

                        DateTime dateTime_DayOfWeek = DateTime.Now;

                        // .NET gives Sunday 0 and Monday 1 to Saturday 6; only Sunday is remapped,
                        // to 7, so the week runs Monday 1 to Sunday 7.
                        int dayOfWeek = (int)dateTime_DayOfWeek.DayOfWeek;

                        // convertit l'index de jour de la semaine, par defaut, en France, la semaine commence le lundi
                        if (dayOfWeek == 0) dayOfWeek = 7;


                        // Wednesday (3) gives 1900-02-03 and Sunday (7) gives 1900-02-07, the same
                        // normalized dates that mode 2 of chercheSemaineCE looks up.
                        DateTime dateTime_CurrentDate = new DateTime(1900, 2, dayOfWeek);

                        String s1 = dateTime_CurrentDate.ToString("yyyy-MM-dd");

                        // on modifie la date aujourd'hui pour le schedule demo de base
                        req = "UPDATE Schedules SET";
                        // Only the SDay of the schedule whose CompteurS equals id changes; if no
                        // row matches, nothing is written and no error is reported.
                        req = req + " Schedules.[SDay]='" + s1 + "'";
                        req = req + " WHERE ((Schedules.CompteurS)=" + id.ToString() + ");";


                        myCommand = new SqlCeCommand(req);

                        myCommand.Connection = myConnection;
                        myCommand.ExecuteNonQuery();
                        myCommand.Dispose();
                    }

                }

            }

            catch (Exception er)
            {
                error = er.Message;

                TVT.AjouteDebug("modifieScheduleDemo:" + error);

            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }

            if (TVT.traceDuration)
            {
                int d2 = Environment.TickCount & Int32.MaxValue;
                int duration = d2 - d;
                TVT.AjouteDebug("modifieScheduleDemo: duration of SQL: " + duration.ToString() + "ms");
            }


        }



        // teste si un Schedule existe pour la date donnee, mustDelete permet de 
        // detruire le schedule trouve, retourne le compteur du schedule trouvé
        public int trouveSiScheduleExisteCE(DateTime date1, int levelID, bool mustDelete)
        {
            // Returns the CompteurS of a schedule on date1 for levelID, or 0 when none exists or
            // the lookup fails.
            int result = 0;
            SqlCeConnection myConnection = null;

            try
            {
                // trouve schedule en base de donnee
                myConnection = new SqlCeConnection(myConnectionStringRead);

                if (myConnection != null)
                {
                    myConnection.Open();


                    // Only the date part of date1 takes part in the comparison, and TOP 1 with no
                    // ORDER BY returns any one of several matching rows.
                    String s1 = "SELECT TOP 1 Schedules.* FROM Schedules" + " WHERE (((Schedules.SDay)='" + date1.ToString("yyyy-MM-dd") + "') AND ((Schedules.SLevel)=" + levelID.ToString() + ") );";


                    SqlCeCommand myCommand = new SqlCeCommand(s1);
                    myCommand.Connection = myConnection;
                    SqlCeDataReader myReader = myCommand.ExecuteReader();
                    if (myReader.Read())
                    {
                        Schedule sch = readScheduleCE(myReader);
                        if (sch != null)
                        {
                            result = sch.CompteurS;
                        }

                    }

                    myReader.Close();
                    myReader.Dispose();


                    // result is not reset after the delete, so the caller receives the counter of
                    // the schedule that was removed.
                    if ((mustDelete == true) && (result != 0))
                    {
                        // il faut detruire le schedule trouve
                        if (myConnection.State == ConnectionState.Open) myConnection.Close();  // on change de descripteur car on est pas sur que le premier soit passé sur OK
                        myConnection.Dispose();





                        // Deletion runs on a newly opened write connection, which is passed to
                        // detruitScheduleCE and then closed by the finally block below.
                        myConnection = new SqlCeConnection(myConnectionString);

                        if (myConnection != null)
                        {
                            myConnection.Open();
                            detruitScheduleCE(ref myConnection, result);
                        }


                    }


                }

            }
            catch (Exception er)
            {

                error = er.Message;
                TVT.AjouteDebug("trouveSiScheduleExisteCE error=" + error.ToString());

            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }

            return result;
        }




        // cherche le planning correspondant au jour courant en base de donnee
        // numeroJour permet de choisir schedule par default du jour courant: 0=lundi...
        public Schedule trouveScheduleCE(ref SqlCeConnection myConnection, DateTime curDate, int numeroJour, int levelID)
        {
            // The caller owns myConnection and must pass it already open; this method runs its
            // queries on it and leaves it open.
            Schedule sc = null;


            String s1 = "";
            try
            {
                // The same date string serves all three lookups, so only the calendar day of
                // curDate matters in the SQL.
                String d = curDate.ToString("yyyy-MM-dd");

                // sc is always null at this point, so the exact-date lookup always runs first.
                if (sc == null) // nouveau Schedule
                {
                    // on cherche l'horaire du jour

                    s1 = "SELECT TOP 1 Schedules.* FROM Schedules" + " WHERE (((Schedules.SDay)='" + d + "') AND ((Schedules.SLevel)=" + levelID.ToString() + ") )"
                        + " ORDER BY Schedules.SDay DESC"
                        + ";";

                    SqlCeCommand myCommand = new SqlCeCommand(s1);
                    myCommand.Connection = myConnection;
                    SqlCeDataReader myReader = myCommand.ExecuteReader();
                    if (myReader.Read())
                    {
                        sc = readScheduleCE(myReader);

                    }

                    myReader.Close();
                    myReader.Dispose();

                    // A non-zero SDefaultSchedule redirects the day to another schedule row
                    // identified by that CompteurS.
                    if ((sc != null) && (sc.SDefaultSchedule != 0))
                    {
                        // ON doit recharger les schedule du jour courant comme s'ils etaient ceux par defaut !
                        int buf1 = sc.CompteurS; // on garde le compteur du schedule en cours
                        s1 = "SELECT Schedules.* FROM Schedules" + " WHERE (((Schedules.CompteurS)=" + sc.SDefaultSchedule.ToString() + "));";


                        myCommand = new SqlCeCommand(s1);
                        myCommand.Connection = myConnection;
                        myReader = myCommand.ExecuteReader();

                        if (myReader.Read())
                        {
                            sc = readScheduleCE(myReader);
                            // STypeTrouve 1 marks a schedule reached through redirection, 2 the
                            // per-weekday default, 3 the SType 1 fallback; chercheSemaineCE sets 4
                            // on duplicates.
                            sc.STypeTrouve = 1;
                            sc.TrouveCompteurS = buf1;


                        }
                        else
                        {
                            // A missing redirect target sets error and clears sc, which lets the
                            // fallback lookups below still run.
                            error = "DB ERROR (trouveScheduleCourant): cannot find schedule id:" + sc.SDefaultSchedule.ToString();
                            sc = null; // pas trouve, on arrete.


                        }

                        myReader.Close();
                        myReader.Dispose();
                    }


                }

                // cherche schedule par defaut

                if ((sc == null) && (numeroJour != -2)) // pas de schedule trouvé, on prend le schedule par defaut.
                {

                    // The weekday default uses SType 2 + day index: index 0 searches SType 2 and
                    // index 6 searches SType 8, taking the most recent row with SDay on or before
                    // the date.
                    int schedType = 2 + numeroJour;

                    // cherche le schedule interne
                    s1 = "SELECT TOP 1 Schedules.* FROM Schedules" + " WHERE (((Schedules.SDay)<='" + d + "') AND ((Schedules.SType)=" + schedType.ToString() + ")  AND ((Schedules.SLevel)=" + levelID.ToString() + "))"
                        + "ORDER BY Schedules.SDay DESC"
                        + ";";

                    SqlCeCommand myCommand = new SqlCeCommand(s1);
                    myCommand.Connection = myConnection;
                    SqlCeDataReader myReader = myCommand.ExecuteReader();

                    if (myReader.Read())
                    {
                        sc = readScheduleCE(myReader);
                        if (sc != null)
                        {
                            sc.STypeTrouve = 2;

                            // A schedule whose SDValid lies before curDate is discarded unless
                            // SDValid equals 1901-01-01, in which case the check is skipped.
                            DateTime a = new DateTime(1901, 1, 1);
                            if ((sc.SDValid != a) && (sc.SDValid < curDate))
                            {
                                sc = null;
                            }
                        }

                    }

                    myReader.Close();
                    myReader.Dispose();

                }

                // Last fallback: the most recent SType 1 schedule on or before the date, with the
                // same SDValid rule; it also runs when the weekday default was found and then
                // discarded.
                if (sc == null) // pas de schedule trouvé, on prend le schedule par defaut.
                {

                    // cherche le schedule interne 1 (normal)
                    s1 = "SELECT TOP 1 Schedules.* FROM Schedules" + " WHERE (((Schedules.SDay)<='" + d + "') AND ((Schedules.SType)=1)  AND ((Schedules.SLevel)=" + levelID.ToString() + "))"
                        + "ORDER BY Schedules.SDay DESC"
                        + ";";


                    SqlCeCommand myCommand = new SqlCeCommand(s1);
                    myCommand.Connection = myConnection;
                    SqlCeDataReader myReader = myCommand.ExecuteReader();

                    if (myReader.Read())
                    {
                        sc = readScheduleCE(myReader);
                        if (sc != null)
                        {
                            // STypeTrouve 3 marks a schedule found through this last fallback.
                            sc.STypeTrouve = 3;

                            DateTime a = new DateTime(1901, 1, 1);
                            if ((sc.SDValid != a) && (sc.SDValid < curDate))
                            {
                                sc = null;
                            }

                        }


                    }

                    myReader.Close();
                    myReader.Dispose();
                }

            }
            catch (Exception er)
            {

                // The exception is logged and the method returns whatever sc held when it was
                // raised.
                error = er.Message;
                TVT.AjouteDebug("trouveScheduleCE error=" + error.ToString());
            }

            return sc;

        }

        // sauvegarde l'attribut encoded d'un media
        public void updateMediaItemsEncodedCE(int compteur, int level)
        {
            // Failures here are only logged; unlike the other methods, error is not set and no
            // duration is traced.
            SqlCeConnection myConnection = null;

            int d = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();


                    // The new value is written as a quoted literal and the row is chosen by its
                    // compteur; if no row matches, nothing changes.
                    String req2 = "UPDATE MediaItems"
                          + " SET MediaItems.[encoded]='" + level + "'"
                          + " WHERE ((MediaItems.[compteur])=" + compteur + ");";

                    SqlCeCommand myCommand = new SqlCeCommand(req2);

                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }

            }

            catch (Exception er)
            {

                TVT.AjouteDebug("updateMediaItemsEncodedCE error: " + er.Message);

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

        //--------------------------- MEDIA ITEMS SQL -------------------- // MEDIA ITEM SQL

        public MediaItems getMediaItemCE(ref SqlCeDataReader myReader)
        {
            // Columns are read by position, so this mapping holds only while the query returns the
            // MediaItems columns in table order, as SELECT * does; column 12 is not copied, and
            // NULL columns leave the member at its default.
            MediaItems m1 = new MediaItems();

            if (!myReader.IsDBNull(0)) m1.compteur = myReader.GetInt32(0);
            if (!myReader.IsDBNull(1)) m1.type = myReader.GetInt32(1);
            if (!myReader.IsDBNull(2)) m1.level = myReader.GetInt32(2);
            if (!myReader.IsDBNull(3)) m1.name = myReader.GetString(3);
            if (!myReader.IsDBNull(4)) m1.dirType = myReader.GetInt32(4);
            if (!myReader.IsDBNull(5)) m1.title = myReader.GetString(5);
            if (!myReader.IsDBNull(6)) m1.description = myReader.GetString(6);
            if (!myReader.IsDBNull(7)) m1.subtype = myReader.GetString(7);
            if (!myReader.IsDBNull(8)) m1.sizex = myReader.GetInt32(8);
            if (!myReader.IsDBNull(9)) m1.sizey = myReader.GetInt32(9);
            if (!myReader.IsDBNull(10)) m1.lastModified = myReader.GetDateTime(10);
            if (!myReader.IsDBNull(11)) m1.company_ID = myReader.GetInt32(11);
            if (!myReader.IsDBNull(13)) m1.duration = myReader.GetInt32(13);
            if (!myReader.IsDBNull(14)) m1.paramSEI = myReader.GetString(14);
            if (!myReader.IsDBNull(15)) m1.condSEI = myReader.GetString(15);
            if (!myReader.IsDBNull(16)) m1.descriptionRTF = myReader.GetString(16);
            if (!myReader.IsDBNull(17)) m1._typeIDRens = myReader.GetInt32(17);
            if (!myReader.IsDBNull(18)) m1.realName = myReader.GetString(18);
            if (!myReader.IsDBNull(19)) m1.created = myReader.GetDateTime(19);
            if (!myReader.IsDBNull(20)) m1.encoded = myReader.GetInt32(20);
            // change is set to false after the copy, so a freshly loaded item starts out
            // unmodified.
            m1.change = false;
            return m1;

        }



        // charge la liste des mediaitems de company_id en base de donnee

        public List<MediaItems> getMediaItemsListCE(int company_ID, TVTUser user)
        {

            // Returns every item read before any failure; on error the list is partial and error
            // holds the message prefixed with the method name.
            List<MediaItems> mediaItemsList = new List<MediaItems>();

            SqlCeConnection myConnection = null;

            int d = Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new SqlCeConnection(myConnectionStringRead);

                if (myConnection != null)
                {
                    myConnection.Open();


                    String s1;

                    // A company_ID of 0 loads every media item with no ordering; any other value
                    // loads only that company's items ordered by compteur.
                    if (company_ID != 0)
                    {
                        s1 = "SELECT * FROM MediaItems" + " WHERE (((MediaItems.company_ID)=" + company_ID + "))ORDER BY MediaItems.compteur;";
                    }
                    else
                    {
                        s1 = "SELECT * FROM MediaItems;";
                    }

                    SqlCeCommand myCommand = new SqlCeCommand(s1);
                    myCommand.Connection = myConnection;
                    SqlCeDataReader myReader = myCommand.ExecuteReader();


                    while (myReader.Read())
                    {
                        // Each row is mapped by position through the reader overload of
                        // getMediaItemCE, so that overload's column order applies here too.
                        MediaItems m1 = getMediaItemCE(ref myReader);

                        mediaItemsList.Add(m1);

                    }

                    myReader.Close();
                    myReader.Dispose();
                }

            }
            catch (Exception er)
            {

                error = "getMediaItemsListCE error=" + er.Message;
                TVT.AjouteDebug(error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }


            if (TVT.traceDuration)
            {
                int d2 = Environment.TickCount & Int32.MaxValue;
                int duration = d2 - d;
                TVT.AjouteDebug("getMediaItemsList: duration of SQL: " + duration.ToString() + "ms");
            }

            return mediaItemsList;

        }





        // retourne le mediaitem numID si trouvé
        public MediaItems getMediaItemCE(int numID)
        {
            // Returns the media item whose compteur equals numID, or null when none exists or the
            // query fails.
            MediaItems m2 = null;
            SqlCeConnection myConnection = null;

            int d = Environment.TickCount & Int32.MaxValue;

            try
            {
                // trouve mediaItem correspondant en base de donnee
                myConnection = new SqlCeConnection(myConnectionStringRead);

                if (myConnection != null)
                {
                    myConnection.Open();



                    String s1 = "SELECT * FROM MediaItems" + " WHERE (((MediaItems.compteur)=" + numID + "));";


                    SqlCeCommand myCommand = new SqlCeCommand(s1);
                    myCommand.Connection = myConnection;
                    SqlCeDataReader myReader = myCommand.ExecuteReader();
                    if (myReader.Read())
                    {
                        // Only the first matching row is read.
                        m2 = getMediaItemCE(ref myReader);
                    }

                    myReader.Close();
                    myReader.Dispose();

                }

            }
            catch (Exception er)
            {
                // The message is prefixed with the text of the fromWho field before being stored
                // and logged.
                error = fromWho + " getMediaItemCE:" + er.Message;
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
                int d2 = Environment.TickCount & Int32.MaxValue;
                int duration = d2 - d;
                TVT.AjouteDebug("getMediaItem: duration of SQL: " + duration.ToString() + "ms");
            }










            return m2;
        }




        // met a jour le level d'un mediaitem

        public void updateLevelMediaItemsCE(int compteur, int level)
        {
            // Rewrites the level column of one media item on a write connection; failures set
            // error and are logged.
            SqlCeConnection myConnection = null;

            int d = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();

                    // The level is written as a quoted literal and the row is chosen by compteur;
                    // if no row matches, nothing changes and no error is reported.
                    String req2 = "UPDATE MediaItems"
                        + " SET MediaItems.[level]='" + level + "'"
                        + " WHERE ((MediaItems.[compteur])=" + compteur + ");";

                    SqlCeCommand myCommand = new SqlCeCommand(req2);

                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }

            }

            catch (Exception er)
            {

                error = er.Message;
                TVT.AjouteDebug("updateLevelMediaItems error: " + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }

            if (TVT.traceDuration)
            {
                int d2 = Environment.TickCount & Int32.MaxValue;
                int duration = d2 - d;
                TVT.AjouteDebug("updateLevelMediaItems: duration of SQL: " + duration.ToString() + "ms");
            }

        }



    }



} // end of namespace
