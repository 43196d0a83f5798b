/*
 * Reads and writes three kinds of rows: license profiles in Serveurs, the ScheduleLevels tree and
 * ScheduleGroups. Each call picks a backend from TVT.typeDB. Values 1 and 2 go to the same-named
 * CE and SQL methods, and any other value runs the OleDb code shown here. Each public OleDb branch
 * opens its own connection from myConnectionString, runs one or more commands, then closes and
 * disposes the connection in finally. Exceptions are caught, their message is stored in the shared
 * error field, and the method returns its default. Inserts read the new key with @@Identity on the
 * same open connection, and list reads seed a root row when a company has none.
 */
using System;
using System.Data.OleDb;
using System.Collections.Generic;
using System.Text;
using System.Net.Mail;
using System.Drawing.Drawing2D;

// TOOLS/LOCAL DATABASE

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
                //---------
        // SERVER/SLicense
        //---------
        //

        public void SLicenseUpdateProfile(SLicense sl)
        {

            // The code in this file covers only the default branch, which runs for any TVT.typeDB
            // value other than 1 or 2.
            switch (TVT.typeDB)
            {
                case 1: SLicenseUpdateProfileCE(sl); break; // TYPE_DB_WINDOWS
                case 2: SLicenseUpdateProfileSQL(sl); break; // TYPE_DB_WINDOWS_SQL
                default:
                    OleDbConnection myConnection = null;
                    // Masking off the sign bit keeps the tick count non-negative. The later
                    // difference with a second masked reading gives the elapsed milliseconds for
                    // the trace.
                    int t0 = Environment.TickCount & Int32.MaxValue;
                    try
                    {
                        myConnection = new OleDbConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();
                            // OleDb binds '?' placeholders by position, not by name. The five
                            // Parameters.Add calls below must therefore stay in the order Company,
                            // key1, key2, URL, Problem.
                            string requete = "UPDATE Serveurs SET " + "Serveurs.[Company]=?," + "Serveurs.[key1]=?," + "Serveurs.[key2]=?," + "Serveurs.[URL]=?," + "Serveurs.[Problem]=?";
                            // The row is picked by sl.compteur, written into the SQL text. All
                            // five columns are overwritten from the object, so an empty field
                            // clears the stored value.
                            requete += " WHERE ((Serveurs.compteur)=" + sl.compteur + ");";
                            OleDbCommand myCommand = new OleDbCommand(requete);
                            // Null and empty are treated alike: an empty string is bound with size
                            // 255, so the column gets "" rather than DBNull.
                            if (sl.Company == null || sl.Company == "")
                                myCommand.Parameters.Add("@Company", OleDbType.Char, 255).Value = "";
                            else
                            {
                                int longueur = sl.Company.Length;
                                longueur++;
                                // The size is twice the length plus one. A 10-character company
                                // gives longueur 11 and a parameter size of 22.
                                myCommand.Parameters.Add("@Company", OleDbType.Char, longueur * 2).Value = sl.Company;
                            }
                            if (sl.key1 == null || sl.key1 == "")
                                myCommand.Parameters.Add("@key1", OleDbType.Char, 255).Value = "";
                            else
                            {
                                int longueur = sl.key1.Length;
                                longueur++;
                                myCommand.Parameters.Add("@key1", OleDbType.Char, longueur * 2).Value = sl.key1;
                            }
                            if (sl.key2 == null || sl.key2 == "")
                                myCommand.Parameters.Add("@key2", OleDbType.Char, 255).Value = "";
                            else
                            {
                                int longueur = sl.key2.Length;
                                longueur++;
                                myCommand.Parameters.Add("@key2", OleDbType.Char, longueur * 2).Value = sl.key2;
                            }
                            if (sl.URL == null || sl.URL == "")
                                myCommand.Parameters.Add("@URL", OleDbType.Char, 255).Value = "";
                            else
                            {
                                int longueur = sl.URL.Length;
                                longueur++;
                                myCommand.Parameters.Add("@URL", OleDbType.Char, longueur * 2).Value = sl.URL;
                            }
                            // Concatenating with "" turns sl.Problem into a string whatever its
                            // type, and a null becomes "". The single empty test below therefore
                            // covers both cases.
                            string problem = "" + sl.Problem;
                            if (problem == "")
                                myCommand.Parameters.Add("@Problem", OleDbType.Char, 255).Value = "";
                            else
                            {
                                int longueur = problem.Length;
                                longueur++;
                                myCommand.Parameters.Add("@Problem", OleDbType.Char, longueur * 2).Value = problem;
                            }
                            // The connection is attached once all five parameters exist.
                            // ExecuteNonQuery needs it set and already open.
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            myCommand.Dispose();
                        }
                    }
                    catch (Exception exp)
                    {
                        // The exception goes no further. The caller gets no signal except the
                        // message left in the shared error field, so it must check error to know
                        // the row was not updated.
                        error = exp.Message;
                    }
                    finally
                    {
                        // This runs after success or failure. Close applies only when Open
                        // succeeded, while Dispose releases the connection either way.
                        if (myConnection != null)
                        {
                            if (myConnection.State == System.Data.ConnectionState.Open)
                            {
                                myConnection.Close();
                            }
                            myConnection.Dispose();
                        }
                    }
                    // The trace is written even when the command failed, because it sits after the
                    // try block.
                    if (TVT.traceDuration)
                    {
                        int duree = (Environment.TickCount & Int32.MaxValue) - t0;
                        TVT.AjouteDebug("ScheduleLevelsUpdate: duration of SQL: " + duree + "ms");
                    }
                    break;
            }
        }

        /// <summary>
        /// Inserts a Serveurs row with only Company and key1 and returns its new compteur. The
        /// default branch returns 0 when any step fails.
        /// </summary>
        public int SLicenseAddProfile(string company,string key1)
        {
            switch (TVT.typeDB)
            {
                case 1: return SLicenseAddProfileCE(company,key1); // TYPE_DB_WINDOWS
                case 2: return SLicenseAddProfileSQL(company,key1); // TYPE_DB_WINDOWS_SQL
                default:
                    int id=0;
                    OleDbConnection myConnection = null;
                    int t0 = Environment.TickCount & Int32.MaxValue;
                    try
                    {
                        myConnection = new OleDbConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();
                            // Columns other than Company and key1 take the table's defaults.
                            // SLicenseUpdateProfile can fill them later by compteur.
                            string requete = "INSERT INTO Serveurs("
                                + "[Company]"
                                + ",[key1]";
                            requete += ") VALUES (";
                            requete += "?,";
                            requete += "?"; 
                            requete += ");";
                            OleDbCommand myCommand = new OleDbCommand(requete);
                            // Same rule as the update: null or empty binds "" with size 255, and
                            // other values get the length-based size.
                            if (company == null || company == "")
                                myCommand.Parameters.Add("@company", OleDbType.Char, 255).Value = "";
                            else
                            {
                                int longueur = company.Length;
                                longueur++;
                                myCommand.Parameters.Add("@company", OleDbType.Char, longueur * 2).Value = company;
                            }
                            if (key1 == null || key1 == "")
                                myCommand.Parameters.Add("@key1", OleDbType.Char, 255).Value = "";
                            else
                            {
                                int longueur = key1.Length;
                                longueur++;
                                myCommand.Parameters.Add("@key1", OleDbType.Char, longueur * 2).Value = key1;
                            }
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            // @@Identity returns the key made by the last insert on this
                            // connection. It must run here, before finally closes the connection.
                            requete = "Select @@Identity";
                            myCommand.CommandText = requete;
                            // The scalar is cast to int. If the insert or this read throws, the
                            // assignment is skipped and id stays 0.
                            id = (int)myCommand.ExecuteScalar();

                            myCommand.Dispose();
                        }
                    }
                    catch (Exception exp)
                    {
                        error = exp.Message;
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
                        int duree = (Environment.TickCount & Int32.MaxValue) - t0;
                        TVT.AjouteDebug("ScheduleLevelsAddSubLevel: duration of SQL: " + duree + "ms");
                    }
                    return id;
            }
        }

        /// <summary>
        /// Removes the single Serveurs row whose compteur equals id. No other table is touched.
        /// </summary>
        public void SLicenseDelete(int id)
        {
            switch (TVT.typeDB)
            {
                case 1: SLicenseDeleteCE(id); break; // TYPE_DB_WINDOWS
                case 2: SLicenseDeleteSQL(id); break; // TYPE_DB_WINDOWS_SQL
                default:
                    OleDbConnection myConnection = null;
                    int t0 = Environment.TickCount & Int32.MaxValue;
                    try
                    {
                        myConnection = new OleDbConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();

                            // An id with no matching row deletes nothing and raises no exception.
                            string requete = "DELETE * FROM Serveurs WHERE (((Serveurs.compteur)=" + id + "));";
                            OleDbCommand myCommand = new OleDbCommand(requete);
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            myCommand.Dispose();
                        }
                    }
                    catch (Exception exp)
                    {
                        error = exp.Message;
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
                        int duree = (Environment.TickCount & Int32.MaxValue) - t0;
                        TVT.AjouteDebug("SLicenseDelete: duration of SQL: " + duree + "ms");
                    }
                    break;
            }
        }

                //------------
        // SERVER/scheduleLevels
        //------------
        //
        // retourner la liste des levels d'une société
        // ---------------------------------------------------
        public List<ScheduleLevels> getScheduleLevelsList(int company_ID,TVTUser user)
        {
            // Returns a company's schedule levels ordered by compteur. When the company has none,
            // a root "Master Level" row is inserted first and returned as the only item.
            switch (TVT.typeDB)
            {
                case 1: return getScheduleLevelsListCE(company_ID,user); // TYPE_DB_WINDOWS
                case 2: return getScheduleLevelsListSQL(company_ID,user,0,0,""); // TYPE_DB_WINDOWS_SQL
                default:
                    // The list is created before the try, so the caller still gets a list if a
                    // later step throws.
                    List<ScheduleLevels> la = new List<ScheduleLevels>();
                    OleDbConnection myConnection = null;
                    int t0 = Environment.TickCount & Int32.MaxValue;
                    try
                    {
                        myConnection = new OleDbConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();
                            // The loop below reads columns by ordinal, so this SELECT * depends on
                            // the column order: compteur, level, name, description, company_ID,
                            // paramSL, paramSL1, masterLevel.
                            string requete = "SELECT * FROM ScheduleLevels WHERE (((ScheduleLevels.company_ID)=" + company_ID + ")) ORDER BY ScheduleLevels.compteur;";
                            OleDbCommand myCommand = new OleDbCommand(requete);
                            myCommand.Connection = myConnection;
                            // The reader holds the connection until it is closed. No other command
                            // runs on it during the loop.
                            OleDbDataReader reader = myCommand.ExecuteReader();
                            while (reader.Read())
                            {
                                ScheduleLevels sl = new ScheduleLevels();
                                // Each ordinal is tested for DBNull first. A null column leaves
                                // that field at the ScheduleLevels default instead of throwing on
                                // the Get call.
                                if (!reader.IsDBNull(0)) sl.compteur = reader.GetInt32(0);
                                if (!reader.IsDBNull(1)) sl.level = reader.GetInt32(1);
                                if (!reader.IsDBNull(2)) sl.name = reader.GetString(2);
                                if (!reader.IsDBNull(3)) sl.description = reader.GetString(3);
                                if (!reader.IsDBNull(4)) sl.company_ID = reader.GetInt32(4);
                                if (!reader.IsDBNull(5)) sl.paramSL = reader.GetString(5);
                                if (!reader.IsDBNull(6)) sl.paramSL1 = reader.GetString(6);
                                if (!reader.IsDBNull(7)) sl.masterLevel = reader.GetInt32(7);
                                // ajouter le level à la liste
                                la.Add(sl);
                            }
                            // The reader has to be closed before the same connection can run the
                            // seeding INSERT below.
                            reader.Close();
                            reader.Dispose();

                            // securité : ajouter au moins le Master Level
                            
                            if (la.Count == 0)
                            {
                                // The root row gets level 0. Sub-levels from
                                // ScheduleLevelsAddSubLevel store their parent's compteur in
                                // level, and ScheduleLevelsDelete1 follows that column to find
                                // children.
                                requete = "INSERT INTO ScheduleLevels([name],[level],[company_ID]) VALUES (";
                                requete += "?,";
                                requete += "'0',";
                                requete += "'" + company_ID + "');";
                                myCommand = new OleDbCommand(requete);
                                // Only the name goes through the '?' placeholder. Level and
                                // company_ID are quoted literals in the text.
                                myCommand.Parameters.Add("@name", OleDbType.Char, 50).Value = "Master Level";

                                myCommand.Connection = myConnection;
                                myCommand.ExecuteNonQuery();
                                requete = "Select @@Identity";
                                myCommand.CommandText = requete;
                                ScheduleLevels sl = new ScheduleLevels();
                                // The object mirrors the inserted row, with compteur read back
                                // through @@Identity on the same connection. paramSL, paramSL1 and
                                // masterLevel keep their defaults.
                                sl.compteur = (int)myCommand.ExecuteScalar();
                                sl.level = 0;
                                sl.name = "Master Level";
                                sl.description = "";
                                sl.company_ID = company_ID;
                                la.Add(sl);
                                myCommand.Dispose();
                            }

                        }
                    }
                    catch (Exception exp)
                    {
                        // Unlike the write methods, this read also sends the error message to the
                        // debug log.
                        error = exp.Message;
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
                        int duree = (Environment.TickCount & Int32.MaxValue) - t0;
                        TVT.AjouteDebug("getScheduleLevelsList: duration of SQL: " + duree + "ms");
                    }
                    // An empty list comes back only when the query or the seeding insert failed.
                    // If reading failed partway, the rows read so far are returned.
                    return la;
            }
        }

        // renommer un level à un compteur donné
        // -----------------------------------
        public void ScheduleLevelsRename(int id, string name)
        {
            switch (TVT.typeDB)
            {
                case 1: ScheduleLevelsRenameCE(id, name); break ; // TYPE_DB_WINDOWS
                case 2: ScheduleLevelsRenameSQL(id, name); break; // TYPE_DB_WINDOWS_SQL
                default:
                    OleDbConnection myConnection = null;
                    int t0 = Environment.TickCount & Int32.MaxValue;
                    try
                    {
                        myConnection = new OleDbConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();

                            // Only the name column changes, on the row whose compteur equals id.
                            // The name is bound as given, with size 50 and no null or empty
                            // substitution.
                            string requete = "UPDATE ScheduleLevels SET ScheduleLevels.[name]=?";
                            requete += " WHERE ((ScheduleLevels.compteur)=" + id + ");";
                            // The logged text shows the placeholder, not the new name, since the
                            // name travels as a parameter.
                            TVT.AjouteDebug("ScheduleLevelsRename:" + requete);
                            OleDbCommand myCommand = new OleDbCommand(requete);
                            myCommand.Parameters.Add("@name", OleDbType.Char, 50).Value = name;
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            myCommand.Dispose();
                        }
                    }
                    catch (Exception exp)
                    {
                        error = exp.Message;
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
                        int duree = (Environment.TickCount & Int32.MaxValue) - t0;
                        TVT.AjouteDebug("ScheduleLevelsRename: duration of SQL: " + duree + "ms");
                    }
                    break;
            }
        }

        // modifier un level à un compteur donné
        // -----------------------------------
        public void ScheduleLevelsUpdate(ScheduleLevels sl,int idUser)
        {
            // The idUser argument reaches only the SQL backend. The CE call and the OleDb code
            // below do not use it.
            switch (TVT.typeDB)
            {
                case 1: ScheduleLevelsUpdateCE(sl); break; // TYPE_DB_WINDOWS
                case 2: ScheduleLevelsUpdateSQL(sl, idUser); break; // TYPE_DB_WINDOWS_SQL
                default:
                    OleDbConnection myConnection = null;
                    int t0 = Environment.TickCount & Int32.MaxValue;
                    try
                    {
                        myConnection = new OleDbConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();

                            // Four columns use '?' placeholders, in the order name, description,
                            // paramSL, paramSL1. masterLevel is written into the text as a quoted
                            // literal, so there is no fifth parameter.
                            string requete = "UPDATE ScheduleLevels SET " + "ScheduleLevels.[name]=?,"
                                + "ScheduleLevels.[description]=?,"
                                + "ScheduleLevels.[paramSL]=?,"
                                + "ScheduleLevels.[paramSL1]=?,"
                                + "ScheduleLevels.[masterLevel] = '" + sl.masterLevel + "'";
                            requete += " WHERE ((ScheduleLevels.compteur)=" + sl.compteur + ");";
                            TVT.AjouteDebug("ScheduleLevelsRename:" + requete);
                            OleDbCommand myCommand = new OleDbCommand(requete);
                            // Bound first to match the first placeholder. Unlike the other
                            // columns, name is not tested for null or empty.
                            myCommand.Parameters.Add("@name", OleDbType.Char, 50).Value = sl.name;
                            if (sl.description == null || sl.description == "")
                                myCommand.Parameters.Add("@description", OleDbType.Char, 255).Value = "";
                            else
                            {
                                // valideLongueur is called with 255, the size the parameter is
                                // declared with. Its result is stored back into sl.description, so
                                // the caller's object changes as well.
                                sl.description = valideLongueur(sl.description, 255);
                                myCommand.Parameters.Add("@description", OleDbType.Char, 255).Value = sl.description;
                            }
                            if (sl.paramSL == null || sl.paramSL == "")
                                myCommand.Parameters.Add("@paramSL", OleDbType.Char, 255).Value = "";
                            else
                            {
                                int longueur = sl.paramSL.Length;
                                longueur++;
                                // paramSL gets the length-based size: a 4-character value gives 5
                                // and a size of 10.
                                myCommand.Parameters.Add("@paramSL", OleDbType.Char, longueur * 2).Value = sl.paramSL;
                            }
                            if (sl.paramSL1 == null || sl.paramSL1 == "")
                                myCommand.Parameters.Add("@paramSL1", OleDbType.Char, 255).Value = "";
                            else
                            {
                                int longueur = sl.paramSL1.Length;
                                longueur++;
                                // paramSL1 follows the same rule and must stay the fourth
                                // parameter added.
                                myCommand.Parameters.Add("@paramSL1", OleDbType.Char, longueur * 2).Value = sl.paramSL1;
                            }
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            myCommand.Dispose();
                        }
                    }
                    catch (Exception exp)
                    {
                        error = exp.Message;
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
                        int duree = (Environment.TickCount & Int32.MaxValue) - t0;
                        TVT.AjouteDebug("ScheduleLevelsUpdate: duration of SQL: " + duree + "ms");
                    }
                    break;
            }
        }
        // supprimer series de recurivite
        //
        public void ScheduleLevelsDelete1(ref OleDbConnection myConnection, int id)
        {
            // les enfants recursivement
            string requete = "SELECT * FROM ScheduleLevels WHERE ((ScheduleLevels.level)=" + id + ");";
            // Works depth-first on the open connection supplied by the caller, which every
            // recursive call reuses. Child levels are those whose level column equals id, and each
            // is removed with its own subtree and schedules. After that come this level's
            // schedules and then the level row.
            OleDbCommand myCommand = new OleDbCommand(requete);
            myCommand.Connection = myConnection;
            // Child ids are gathered into a list first, because the reader must be closed before
            // the recursive calls run new commands on the same connection.
            List<int> lids = new List<int>();
            OleDbDataReader reader = myCommand.ExecuteReader();
            while (reader.Read())
            {
                int idc = 0;
                if (!reader.IsDBNull(0)) idc = reader.GetInt32(0);
                // A null first column leaves idc at 0, and 0 is never added, so such a row is
                // never followed.
                if (idc != 0)
                    lids.Add(idc);
            }
            reader.Close();
            reader.Dispose();
            // Example: for a chain 5, 8, 12 where 8's level is 5 and 12's level is 8, deleting 5
            // recurses into 8 and then into 12. The schedules and row of 12 go first, then those
            // of 8, then those of 5.
            for (int i = 0; i < lids.Count; i++)
            {
                ScheduleLevelsDelete1(ref myConnection,(int)lids[i]);
            }
            // supprimer les schedule
            lids= new List<int>();
            // Schedules point to a level through their SLevel column. Their ids are gathered the
            // same way before the reader closes.
            requete = "SELECT * FROM Schedules WHERE ((Schedules.SLevel)=" + id + ");";
            myCommand = new OleDbCommand(requete);
            myCommand.Connection = myConnection;
            reader = myCommand.ExecuteReader();
            while (reader.Read())
            {
                int idc = 0;
                if (!reader.IsDBNull(0)) idc = reader.GetInt32(0);
                if (idc != 0)
                    lids.Add(idc);
            }
            reader.Close();
            reader.Dispose();
            for (int i = 0; i < lids.Count; i++)
            {
                // Each schedule is removed one at a time through detruitSchedule, on the same
                // connection the caller opened.
                detruitSchedule(ref myConnection,(int)lids[i]);
            }

            // effacer le level maintenant
            requete = "DELETE * FROM ScheduleLevels WHERE (((ScheduleLevels.compteur)=" + id + "));";
            myCommand = new OleDbCommand(requete);
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();
        }

        // suppression d'un level a partir du dernier fils
        // -----------------------------------
        public void ScheduleLevelsDelete(int id)
        {
            switch (TVT.typeDB)
            {
                case 1: ScheduleLevelsDeleteCE(id); break; // TYPE_DB_WINDOWS
                case 2: ScheduleLevelsDeleteSQL(id); break; // TYPE_DB_WINDOWS_SQL
                default:
                    OleDbConnection myConnection = null;
                    int t0 = Environment.TickCount & Int32.MaxValue;
                    try
                    {
                        myConnection = new OleDbConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();

                            // One connection is opened here and passed by ref through the whole
                            // recursion, and it is closed only in this method's finally. An
                            // exception at any depth stops the deletion at that point. Rows
                            // removed by earlier commands stay removed, and the message lands in
                            // error.
                            ScheduleLevelsDelete1(ref myConnection, id);
                        }
                    }
                    catch (Exception exp)
                    {
                        error = exp.Message;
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
                        int duree = (Environment.TickCount & Int32.MaxValue) - t0;
                        TVT.AjouteDebug("ScheduleLevelsDelete: duration of SQL: " + duree + "ms");
                    }
                    break;
            }
        }
        // -----------------------------------
        // ajouter un sous-level pour account
        //
        public int ScheduleLevelsAddSubLevel(int company_ID,int master,string name,string paramSL,int masterLevel)
        {
            // Inserts a child of level master and returns its new compteur. The default branch
            // returns 0 when any step fails.
            switch (TVT.typeDB)
            {
                case 1: return ScheduleLevelsAddSubLevelCE(company_ID,master,name,paramSL,masterLevel) ; // TYPE_DB_WINDOWS
                case 2: return ScheduleLevelsAddSubLevelSQL(company_ID, master, name, paramSL,masterLevel); // TYPE_DB_WINDOWS_SQL
                default:
                    int id = 0;
                    OleDbConnection myConnection = null;
                    int t0 = Environment.TickCount & Int32.MaxValue;
                    try
                    {
                        myConnection = new OleDbConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();

                            // Five columns are set, but only name and paramSL use '?'. The two
                            // parameters below must be added in the order name, paramSL.
                            string requete = "INSERT INTO ScheduleLevels("
                                + "[name]"
                                + ",[level]"
                                + ",[masterLevel]"
                                + ",[paramSL]"
                                + ",[company_ID]";
                            requete += ") VALUES (";
                            requete += "?,";
                            // level receives master, the parent's compteur, which links the new
                            // row into the tree that ScheduleLevelsDelete1 walks.
                            requete += "'" + master + "',";
                            // masterLevel and company_ID are written as quoted literals, like
                            // level.
                            requete += "'" + masterLevel + "',";
                            requete += "?,";
                            requete += "'" + company_ID + "');";
                            // This log line runs before the null check, so a null name is printed
                            // as empty text here.
                            TVT.AjouteDebug("ScheduleLevelsAddSubLevel:" + master.ToString() + " name:"+name);
                            // A null name is replaced by "" before it is bound with size 50.
                            if (name == null) name = "";
                            OleDbCommand myCommand = new OleDbCommand(requete);
                            myCommand.Parameters.Add("@name", OleDbType.Char, 50).Value = name;
                            if (paramSL == null || paramSL == "")
                                myCommand.Parameters.Add("@paramSL", OleDbType.Char, 255).Value = "";
                            else
                            {
                                int longueur = paramSL.Length;
                                longueur++;
                                // Same length-based sizing as elsewhere: a 7-character paramSL
                                // gives size 16.
                                myCommand.Parameters.Add("@paramSL", OleDbType.Char, longueur * 2).Value = paramSL;
                            }


                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            requete = "Select @@Identity";
                            myCommand.CommandText = requete;
                            // Read on the same connection right after the insert. If anything
                            // before it throws, id stays 0.
                            id = (int)myCommand.ExecuteScalar();
                            myCommand.Dispose();
                        }
                    }
                    catch (Exception exp)
                    {
                        error = exp.Message;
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
                        int duree = (Environment.TickCount & Int32.MaxValue) - t0;
                        TVT.AjouteDebug("ScheduleLevelsAddSubLevel: duration of SQL: " + duree + "ms");
                    }
                    return id;
            }
        }


        //------------
        // scheduleGroups
        //------------
        //
        public ScheduleGroups getScheduleGroups(int ID)
        {

            // Returns the group whose compteur is ID. It returns null when no row matches or when
            // the read fails.
            switch (TVT.typeDB)
            {
                case 1: return getScheduleGroupsCE(ID); // TYPE_DB_WINDOWS
                case 2: return getScheduleGroupsSQL(ID); // TYPE_DB_WINDOWS_SQL
                default:

                    ScheduleGroups ls = null;
                    OleDbConnection myConnection = null;
                    int t0 = Environment.TickCount & Int32.MaxValue;
                    try
                    {
                        myConnection = new OleDbConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();
                            // Only the first row read is used, so the ORDER BY does not change the
                            // result for a single matching row.
                            string requete = "SELECT * FROM ScheduleGroups WHERE (((ScheduleGroups.compteur)=" + ID +  ")) ORDER BY ScheduleGroups.name;";
                            OleDbCommand myCommand = new OleDbCommand(requete);
                            myCommand.Connection = myConnection;
                            OleDbDataReader reader = myCommand.ExecuteReader();
                            // Uses if rather than while, so at most one row becomes an object. ls
                            // stays null when the reader is empty.
                            if (reader.Read())
                            {
                                ls = new ScheduleGroups();
                                // Ordinals follow the ScheduleGroups column order: compteur,
                                // level, name, company_ID, dirType, then ordinal 5 into _duration,
                                // title, description, paramSEI, condSEI.
                                if (!reader.IsDBNull(0)) ls.compteur = reader.GetInt32(0);
                                if (!reader.IsDBNull(1)) ls.level = reader.GetInt32(1);
                                if (!reader.IsDBNull(2)) ls.name = reader.GetString(2);
                                if (!reader.IsDBNull(3)) ls.company_ID = reader.GetInt32(3);
                                if (!reader.IsDBNull(4)) ls.dirType = reader.GetInt32(4);
                                if (!reader.IsDBNull(5)) ls._duration = reader.GetInt32(5);
                                if (!reader.IsDBNull(6)) ls.title = reader.GetString(6);
                                if (!reader.IsDBNull(7)) ls.description = reader.GetString(7);
                                if (!reader.IsDBNull(8)) ls.paramSEI = reader.GetString(8);
                                if (!reader.IsDBNull(9)) ls.condSEI = reader.GetString(9);
                            }
                            reader.Close();
                            reader.Dispose();
                        }
                    }
                    catch (Exception exp)
                    {
                        error = exp.Message;
                        // As with the level list, read failures are written to the debug log as
                        // well as to error.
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
                        int duree = (Environment.TickCount & Int32.MaxValue) - t0;
                        TVT.AjouteDebug("getScheduleGroupsList: duration of SQL: " + duree + "ms");
                    }
                    return ls;
             }   
        }

        // retourner la liste des groups d'une société
        // ---------------------------------------------------
        public List<ScheduleGroups> getScheduleGroupsList(int company_ID)
        {

            // Returns a company's groups sorted by name. When none exist, a root group named
            // "Groups" is inserted and returned, the same way getScheduleLevelsList seeds its
            // Master Level.
            switch (TVT.typeDB)
            {
                case 1: return getScheduleGroupsListCE(company_ID); // TYPE_DB_WINDOWS
                case 2: return getScheduleGroupsListSQL(company_ID); // TYPE_DB_WINDOWS_SQL
                default:

                    // The list is created before the try, so a failure still returns a list,
                    // possibly partly filled.
                    List<ScheduleGroups> la = new List<ScheduleGroups>();
                    OleDbConnection myConnection = null;
                    int t0 = Environment.TickCount & Int32.MaxValue;
                    try
                    {
                        myConnection = new OleDbConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();
                            string requete = "SELECT * FROM ScheduleGroups WHERE (((ScheduleGroups.company_ID)=" + company_ID + ")) ORDER BY ScheduleGroups.name;";
                            OleDbCommand myCommand = new OleDbCommand(requete);
                            myCommand.Connection = myConnection;
                            OleDbDataReader reader = myCommand.ExecuteReader();
                            while (reader.Read())
                            {
                                ScheduleGroups sl = new ScheduleGroups();
                                // Null columns are skipped and keep the ScheduleGroups defaults.
                                if (!reader.IsDBNull(0)) sl.compteur = reader.GetInt32(0);
                                if (!reader.IsDBNull(1)) sl.level = reader.GetInt32(1);
                                if (!reader.IsDBNull(2)) sl.name = reader.GetString(2);
                                if (!reader.IsDBNull(3)) sl.company_ID = reader.GetInt32(3);
                                if (!reader.IsDBNull(4)) sl.dirType = reader.GetInt32(4);
                                if (!reader.IsDBNull(5)) sl._duration = reader.GetInt32(5);
                                if (!reader.IsDBNull(6)) sl.title = reader.GetString(6);
                                if (!reader.IsDBNull(7)) sl.description = reader.GetString(7);
                                if (!reader.IsDBNull(8)) sl.paramSEI = reader.GetString(8);
                                if (!reader.IsDBNull(9)) sl.condSEI = reader.GetString(9);
                                la.Add(sl);
                            }
                            // The reader must close before the seeding INSERT can use the
                            // connection.
                            reader.Close();
                            reader.Dispose();

                            // securité : ajouter au moins le groupe racine
                            if (la.Count == 0)
                            {
                                // The root gets level 0, dirType 1 and Duration 0, all as quoted
                                // literals. Only the name uses the placeholder.
                                requete = "INSERT INTO ScheduleGroups([name],[level],[company_ID],[dirType],[Duration]) VALUES (";
                                requete += "?,";
                                requete += "'0',";
                                requete += "'" + company_ID + "',";
                                requete += "'1',";
                                requete += "'0');";
                                myCommand = new OleDbCommand(requete);
                                myCommand.Parameters.Add("@name", OleDbType.Char, 50).Value = "Groups";

                                myCommand.Connection = myConnection;
                                myCommand.ExecuteNonQuery();
                                requete = "Select @@Identity";
                                myCommand.CommandText = requete;
                                ScheduleGroups sch = new ScheduleGroups();
                                // The returned object repeats the inserted values, with compteur
                                // from @@Identity. title, description, paramSEI and condSEI keep
                                // their defaults.
                                sch.compteur = (int)myCommand.ExecuteScalar();
                                sch.level = 0;
                                sch.name = "Groups";
                                sch.company_ID = company_ID;
                                sch.dirType = 1;
                                sch._duration = 0;
                                la.Add(sch);
                                myCommand.Dispose();
                            }

                        }
                    }
                    catch (Exception exp)
                    {
                        error = exp.Message;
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
                        int duree = (Environment.TickCount & Int32.MaxValue) - t0;
                        TVT.AjouteDebug("getScheduleGroupsList: duration of SQL: " + duree + "ms");
                    }
                    // Empty only when the query or the seeding insert failed.
                    return la;
            }
        }
        
        // renommer un groupe à un compteur donné
        // -----------------------------------
        public void ScheduleGroupsRename(int id, string name)
        {

            switch (TVT.typeDB)
            {
                case 1: ScheduleGroupsRenameCE(id, name); break; // TYPE_DB_WINDOWS
                case 2: ScheduleGroupsRenameSQL(id, name); break; // TYPE_DB_WINDOWS_SQL
                default:

                    OleDbConnection myConnection = null;
                    int t0 = Environment.TickCount & Int32.MaxValue;
                    try
                    {
                        myConnection = new OleDbConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();

                            // Same pattern as ScheduleLevelsRename, but on ScheduleGroups. Only
                            // name changes, bound with size 50 on the row whose compteur equals
                            // id.
                            string requete = "UPDATE ScheduleGroups SET ScheduleGroups.[name]=?";
                            requete += " WHERE ((ScheduleGroups.compteur)=" + id + ");";
                            // The logged query shows the placeholder, not the new name.
                            TVT.AjouteDebug("ScheduleGroupsRename:" + requete);
                            OleDbCommand myCommand = new OleDbCommand(requete);
                            myCommand.Parameters.Add("@name", OleDbType.Char, 50).Value = name;
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            myCommand.Dispose();
                        }
                    }
                    catch (Exception exp)
                    {
                        error = exp.Message;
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
                        int duree = (Environment.TickCount & Int32.MaxValue) - t0;
                        TVT.AjouteDebug("ScheduleGroupsRename: duration of SQL: " + duree + "ms");
                    }
                    break;
            }
        }



        //------------
        // SEI_V2
        //------------
        //
        // modifier les group d'un sei
        // -----------------------------------
        public void updateModifsScheduleGroups(ScheduleGroups mi, int idUser)
        {

            // The idUser argument is passed only to the SQL backend.
            switch (TVT.typeDB)
            {
                case 1: updateModifsScheduleGroupsCE(mi); break; // TYPE_DB_WINDOWS
                case 2: updateModifsScheduleGroupsSQL(mi,idUser); break; // TYPE_DB_WINDOWS_SQL
                default:

                    OleDbConnection myConnection = null;
                    int t0 = Environment.TickCount & Int32.MaxValue;
                    try
                    {
                        myConnection = new OleDbConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            // Lengths are adjusted before Open, on the caller's own object, with
                            // limits 50 and 255 matching the parameter sizes below. paramSEI and
                            // condSEI do not go through valideLongueur.
                            mi.name = valideLongueur(mi.name, 50);
                            mi.title = valideLongueur(mi.title, 255);
                            mi.description = valideLongueur(mi.description, 255);

                            myConnection.Open();
                            // METTRE A JOUR DANS LA DB
                            // ----------------
                            string requete = "UPDATE ScheduleGroups SET " + "name=?"
                                + ",title=?" 
                                + ",description=?" 
                                + ",paramSEI=?" 
                                + ",condSEI=?"
                                + ",[Duration]='" + mi.duration.ToString() + "'"
                                + " WHERE ((ScheduleGroups.[compteur])=" + mi.compteur + ");";
                            // Five '?' placeholders, in the order name, title, description,
                            // paramSEI, condSEI. Duration comes from mi.duration as a quoted
                            // literal, and the row is chosen by mi.compteur.
                            OleDbCommand myCommand = new OleDbCommand(requete);
                            // The connection is attached before the parameters here. OleDb only
                            // needs it set and open when ExecuteNonQuery runs.
                            myCommand.Connection = myConnection;
                            // name, title and description use fixed sizes of 50 or 255. paramSEI
                            // and condSEI below use the length-based size, so a 100-character
                            // condSEI gets size 202.
                            if (mi.name == null || mi.name == "") myCommand.Parameters.Add("@name", OleDbType.Char, 50).Value = ""; else myCommand.Parameters.Add("@name", OleDbType.Char, 50).Value = mi.name;
                            if (mi.title == null || mi.title == "") myCommand.Parameters.Add("@title", OleDbType.Char, 255).Value = ""; else myCommand.Parameters.Add("@title", OleDbType.Char, 255).Value = mi.title;
                            if (mi.description == null || mi.description == "") myCommand.Parameters.Add("@description", OleDbType.Char, 255).Value = ""; else myCommand.Parameters.Add("@description", OleDbType.Char, 255).Value = mi.description;
                            if (mi.paramSEI == null || mi.paramSEI == "")
                                myCommand.Parameters.Add("@paramSEI", OleDbType.Char, 255).Value = "";
                            else
                            {
                                int longueur = mi.paramSEI.Length;
                                longueur++;
                                // Must stay the fourth parameter added, after description and
                                // before condSEI, to match the placeholder order.
                                myCommand.Parameters.Add("@paramSEI", OleDbType.Char, longueur * 2).Value = mi.paramSEI;
                            }
                            if (mi.condSEI == null || mi.condSEI == "")
                                myCommand.Parameters.Add("@condSEI", OleDbType.Char, 255).Value = "";
                            else
                            {
                                int longueur = mi.condSEI.Length;
                                longueur++;
                                myCommand.Parameters.Add("@condSEI", OleDbType.Char, longueur * 2).Value = mi.condSEI;
                            }
                            // The logged text shows the placeholders, not the bound values.
                            TVT.AjouteDebug("updateModifsScheduleGroups:" + requete);
                            myCommand.ExecuteNonQuery();
                            myCommand.Dispose();
                        }
                    }
                    catch (Exception exp)
                    {
                        // The message goes to error and is also logged with the method name as
                        // prefix.
                        error = exp.Message;
                        TVT.AjouteDebug("updateModifsScheduleGroups error:" + error);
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
                    // Runs after the finally block, so the duration is logged whether or not the
                    // update succeeded.
                    if (TVT.traceDuration)
                    {
                        int duree = (Environment.TickCount & Int32.MaxValue) - t0;
                        TVT.AjouteDebug("updateModifsScheduleGroups: duration of SQL: " + duree + "ms");
                    }
                    break;
            }
        }
    }
}
