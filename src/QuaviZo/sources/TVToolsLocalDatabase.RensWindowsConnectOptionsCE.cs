/*
 * Saves list definitions, list entries, field definitions and per-company options to a SQL Server
 * Compact database, and also handles company login, a provider check and database repair. The
 * batch methods sauveIDRensFieldWindowCE and sauveIDListesWindowCE open one connection from
 * myConnectionString and pass it by ref to the per-item workers. Each worker chooses DELETE,
 * UPDATE or INSERT from the item's Action code (2, 0, 1), and after an insert it reads the new key
 * back with @@Identity into the item. Exceptions are caught only in the public entry points, which
 * store the message in the shared error field and log it through TVT.AjouteDebug. Elapsed SQL time
 * is logged when TVT.traceDuration is set.
 */
using System;
using System.Web;
using System.Web.Services;
using System.IO;
using System.Security.Cryptography;
using System.Data.SqlClient;
using System.Data.SqlTypes;

using System.IO.Compression;
using QuaviZo.communs;
using System.Configuration;
using System.ServiceProcess;
using System.DirectoryServices.AccountManagement;


namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {

        /// <summary>
        /// Applies one list-entry change to RensListeTable on a connection the caller has already
        /// opened. Action 2 deletes the row with key CompteurLR, 0 updates Nom and ordre, and 1
        /// inserts a row and stores its new key in vl.CompteurLR; any other Action returns without
        /// touching the database. Nothing is caught here, so an exception reaches the caller, which
        /// stops its loop at that item.
        /// </summary>
        public void effectueModifsIDListesWindowCE(ref System.Data.SqlServerCe.SqlCeConnection myConnection,
                                            valiseAModifIDListe1 vl)
        {
            string sqlString;
            System.Data.SqlServerCe.SqlCeCommand myCommand;
            int tailleString;
            string MyString;

            // The Action codes 2 = delete, 0 = update and 1 = insert are used the same way by the
            // other two workers in this file.
            switch (vl.Action)
            {
                default:
                    return;
                case 2:
                    // The row is chosen by vl.CompteurLR, written straight into the statement
                    // text.
                    sqlString = "DELETE FROM RensListeTable WHERE ((CompteurLR)=" + vl.CompteurLR + ");";

                    myCommand = new System.Data.SqlServerCe.SqlCeCommand(sqlString);
                    myCommand.Connection = myConnection;

                    myCommand.ExecuteNonQuery();
                    break;
                case 0:
                    // Only Nom goes through the single '?' placeholder; ordre and the key are
                    // written into the text as literals.
                    sqlString = "UPDATE RensListeTable SET [Nom]=?,[ordre]='" + vl.ordre + "' WHERE (([CompteurLR])=" + vl.CompteurLR + ");";
                    TVT.AjouteDebug("update effectueModifsIDString:" + sqlString);
                    myCommand = new System.Data.SqlServerCe.SqlCeCommand(sqlString);
                    // A null or empty name is bound as an empty string with size 255. Otherwise
                    // the size is (length + 1) * 2; for example, a 5-character name gives 6 * 2 =
                    // 12.
                    if (vl.Nom == null || vl.Nom == "") { myCommand.Parameters.Add("@Nom", System.Data.SqlDbType.NVarChar, 255).Value = ""; }
                    else
                    {
                        tailleString = vl.Nom.Length;
                        tailleString++;
                        myCommand.Parameters.Add("@Nom", System.Data.SqlDbType.NVarChar, tailleString * 2).Value = vl.Nom;
                    }
                    myCommand.Connection = myConnection;

                    myCommand.ExecuteNonQuery();
                    break;
                case 1:
                    // The new entry is linked to its definition through vl.numeroListe, which
                    // effectueModifsIDDefWindowCE sets before calling here for the entries of a
                    // new definition.
                    sqlString = "INSERT INTO RensListeTable([Nom],[numeroListe],[ordre]) VALUES (?,";
                    sqlString = sqlString + "'" + vl.numeroListe + "',";
                    sqlString = sqlString + "'" + vl.ordre + "');";
                    TVT.AjouteDebug("ajoute effectueModifsIDString:" + sqlString);
                    myCommand = new System.Data.SqlServerCe.SqlCeCommand(sqlString);
                    if (vl.Nom == null || vl.Nom == "") { myCommand.Parameters.Add("@Nom", System.Data.SqlDbType.NVarChar, 255).Value = ""; }
                    else
                    {
                        tailleString = vl.Nom.Length;
                        tailleString++;
                        myCommand.Parameters.Add("@Nom", System.Data.SqlDbType.NVarChar, tailleString * 2).Value = vl.Nom;
                    }
                    myCommand.Connection = myConnection;

                    myCommand.ExecuteNonQuery();
                    // The same command object is reused for "Select @@Identity" on the same
                    // connection right after the insert, so that it returns the identity value
                    // that insert generated.
                    MyString = "Select @@Identity";
                    myCommand.CommandText = MyString;
                    // The scalar is converted with Convert.ToInt32 and becomes the entry's key for
                    // any later update or delete.
                    vl.CompteurLR = Convert.ToInt32(myCommand.ExecuteScalar());
                    break;
            }
        }


        /// <summary>
        /// Applies one list-definition change to RensListeDef, keyed by CompteurLRD, using the same
        /// Action codes as the entry worker. On insert it also processes the definition's attached
        /// entries with the new key. As in the entry worker, exceptions are left to the caller.
        /// </summary>
        public void effectueModifsIDDefWindowCE(ref System.Data.SqlServerCe.SqlCeConnection myConnection,
                                            valiseAModifIDListe vl)
        {
            string sqlString;
            System.Data.SqlServerCe.SqlCeCommand myCommand;
            int tailleString;

            switch (vl.Action)
            {
                default:
                    return;
                case 2:
                    sqlString = "DELETE FROM RensListeDef WHERE ((CompteurLRD)=" + vl.CompteurLRD + ");";

                    myCommand = new System.Data.SqlServerCe.SqlCeCommand(sqlString);
                    myCommand.Connection = myConnection;

                    myCommand.ExecuteNonQuery();
                    break;
                case 0:
                    // The four '?' placeholders are filled by the parameters in the order they are
                    // added below: designation, type, defaultValue, classement.
                    sqlString = "UPDATE RensListeDef SET [designation]=?,[type]=?,[defaultValue]=?,[classement]=? WHERE (([CompteurLRD])=" + vl.CompteurLRD + ");";
                    TVT.AjouteDebug("update effectueModifsIDString:" + sqlString);
                    myCommand = new System.Data.SqlServerCe.SqlCeCommand(sqlString);
                    // The designation is sized the same way as the entry name: 255 when null or
                    // empty, otherwise (length + 1) * 2.
                    if (vl.designation == null || vl.designation == "") { myCommand.Parameters.Add("@designation", System.Data.SqlDbType.NVarChar, 255).Value = ""; }
                    else
                    {
                        tailleString = vl.designation.Length;
                        tailleString++;
                        myCommand.Parameters.Add("@designation", System.Data.SqlDbType.NVarChar, tailleString * 2).Value = vl.designation;
                    }
                    // The (object)x ?? "" form binds an empty string when a value is null. A
                    // non-null value is passed with its own type, and AddWithValue infers the
                    // parameter type from it.
                    myCommand.Parameters.AddWithValue("@type", (object)vl.type ?? "");
                    myCommand.Parameters.AddWithValue("@defaultValue", (object)vl.defaultValue ?? "");
                    myCommand.Parameters.AddWithValue("@classement", (object)vl.classement ?? "");
                    myCommand.Connection = myConnection;

                    myCommand.ExecuteNonQuery();
                    break;
                case 1:
                    // All five values are parameters here, numeroListe included. They are added in
                    // column order to match the five '?' marks.
                    sqlString = "INSERT INTO RensListeDef([designation],[numeroListe],[type],[defaultValue],[classement]) VALUES (?,?,?,?,?);";
                    TVT.AjouteDebug("ajoute effectueModifsIDString:" + sqlString);
                    myCommand = new System.Data.SqlServerCe.SqlCeCommand(sqlString);
                    if (vl.designation == null || vl.designation == "") { myCommand.Parameters.Add("@designation", System.Data.SqlDbType.NVarChar, 255).Value = ""; }
                    else
                    {
                        tailleString = vl.designation.Length;
                        tailleString++;
                        myCommand.Parameters.Add("@designation", System.Data.SqlDbType.NVarChar, tailleString * 2).Value = vl.designation;
                    }
                    myCommand.Parameters.AddWithValue("@numeroListe", (object)vl.numeroListe ?? "");
                    myCommand.Parameters.AddWithValue("@type", (object)vl.type ?? "");
                    myCommand.Parameters.AddWithValue("@defaultValue", (object)vl.defaultValue ?? "");
                    myCommand.Parameters.AddWithValue("@classement", (object)vl.classement ?? "");
                    myCommand.Connection = myConnection;

                    myCommand.ExecuteNonQuery();
                    // The new definition key is read back through @@Identity on the same
                    // connection and command.
                    sqlString = "Select @@Identity";
                    myCommand.CommandText = sqlString;
                    vl.CompteurLRD = Convert.ToInt32(myCommand.ExecuteScalar());

                    // Only an insert cascades to the attached entries. Each entry gets numeroListe
                    // set to the new CompteurLRD before it is applied. For example, if the insert
                    // yields 17, every entry in vAL_vAL1 is saved with numeroListe 17, whatever
                    // its own Action is.
                    if ((vl.vAL_vAL1 != null) && (vl.vAL_vAL1.Count > 0))
                    {
                        for (int i = 0; i < vl.vAL_vAL1.Count; i++)
                        {
                            valiseAModifIDListe1 vl1 = vl.vAL_vAL1[i];
                            vl1.numeroListe = vl.CompteurLRD;
                            effectueModifsIDListesWindowCE(ref myConnection, vl1);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Deletes the stored values of field number compteur from the value table that matches
        /// type code tc. Codes 41–79 are first folded to 1 and codes 101–139 to 0. Then 0 uses
        /// RensString, 1–3 use RensNum, 4 uses RensMemo and 5 uses RensDate. Any other code returns
        /// without a delete; this includes 40, 80, 100 and 140, which the folding does not cover.
        /// For example, tc = 55 becomes 1, so rows go from RensNum.
        /// </summary>
        public void vireIDRensFieldWindowCE(ref System.Data.SqlServerCe.SqlCeConnection myConnection, int tc, int compteur)
        {
            if ((tc > 40) && (tc < 80)) tc = 1;
            if ((tc > 100) && (tc < 140)) tc = 0;

            string sqlString;
            System.Data.SqlServerCe.SqlCeCommand myCommand;

            switch (tc)
            {
                default:
                    return;
                case 0:
                    // Values are matched to their field through numeroChamp, which holds the field
                    // definition's CompteurNomsChamps.
                    sqlString = "DELETE FROM RensString WHERE ((numeroChamp)=" + compteur + ");";
                    myCommand = new System.Data.SqlServerCe.SqlCeCommand(sqlString);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    break;
                case 1:
                case 2:
                case 3:
                    sqlString = "DELETE FROM RensNum WHERE ((numeroChamp)=" + compteur + ");";
                    myCommand = new System.Data.SqlServerCe.SqlCeCommand(sqlString);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    break;
                case 4:
                    sqlString = "DELETE FROM RensMemo WHERE ((numeroChamp)=" + compteur + ");";
                    myCommand = new System.Data.SqlServerCe.SqlCeCommand(sqlString);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    break;
                case 5:
                    sqlString = "DELETE FROM RensDate WHERE ((numeroChamp)=" + compteur + ");";
                    myCommand = new System.Data.SqlServerCe.SqlCeCommand(sqlString);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    break;
            }
        }

        /// <summary>
        /// Applies one field-definition change to RensFields, keyed by CompteurNomsChamps, with
        /// Action 2 = delete, 0 = update and 1 = insert. Delete and type-changing updates also
        /// remove the field's stored values through vireIDRensFieldWindowCE.
        /// </summary>
        public void effectueModifsIDRensFieldWindowCE(ref System.Data.SqlServerCe.SqlCeConnection myConnection,
                                           valiseAModifIDRens vl)
        {
            string sqlString;
            System.Data.SqlServerCe.SqlCeCommand myCommand;
            int tailleString;

            switch (vl.Action)
            {
                default:
                    return;
                case 2:
                    // The definition row is deleted first and the field's values after it. These
                    // are two separate statements with no transaction, so an exception in the
                    // second leaves the first already applied.
                    sqlString = "DELETE FROM RensFields WHERE ((CompteurNomsChamps)=" + vl.CompteurNomsChamps + ");";

                    myCommand = new System.Data.SqlServerCe.SqlCeCommand(sqlString);
                    myCommand.Connection = myConnection;

                    myCommand.ExecuteNonQuery();
                    // The current typeChamp chooses which value table is cleared.
                    vireIDRensFieldWindowCE(ref myConnection, vl.typeChamp, vl.CompteurNomsChamps);
                    break;
                case 0:

                    // nomChamp and paramSEI are bound to the two '?' marks in that order.
                    // typeChamp, ordreChamp and typeCategorieID are written as quoted literals.
                    sqlString = "UPDATE RensFields SET [nomChamp]=?,[paramSEI]=?,[typeChamp]='" + vl.typeChamp + "',[ordreChamp]='" + vl.ordreChamp + "',[typeCategorieID]='" + vl.typeCategorieID + "' WHERE (([CompteurNomsChamps])=" + vl.CompteurNomsChamps + ");";
                    TVT.AjouteDebug("update effectueModifsIDRensField:" + sqlString);
                    myCommand = new System.Data.SqlServerCe.SqlCeCommand(sqlString);
                    if (vl.nomsChamp == null || vl.nomsChamp == "") { myCommand.Parameters.Add("@nomChamp", System.Data.SqlDbType.NVarChar, 255).Value = ""; }
                    else
                    {
                        tailleString = vl.nomsChamp.Length;
                        tailleString++;
                        myCommand.Parameters.Add("@nomChamp", System.Data.SqlDbType.NVarChar, tailleString * 2).Value = vl.nomsChamp;
                    }
                    // paramSEI uses the same sizing rule as the name: 255 when null or empty,
                    // otherwise (length + 1) * 2.
                    if (vl.paramSEI == null || vl.paramSEI == "") { myCommand.Parameters.Add("@paramSEI", System.Data.SqlDbType.NVarChar, 255).Value = ""; }
                    else
                    {
                        tailleString = vl.paramSEI.Length;
                        tailleString++;
                        myCommand.Parameters.Add("@paramSEI", System.Data.SqlDbType.NVarChar, tailleString * 2).Value = vl.paramSEI;
                    }
                    myCommand.Connection = myConnection;

                    myCommand.ExecuteNonQuery();
                    // When the type changes, the values stored under the old type are deleted,
                    // because later reads use the new type's table. For example, oldTypeChamp 0
                    // with a new typeChamp 4 deletes this field's RensString rows.
                    if (vl.typeChamp != vl.oldTypeChamp)
                    {
                        vireIDRensFieldWindowCE(ref myConnection, vl.oldTypeChamp, vl.CompteurNomsChamps);
                    }
                    break;

                case 1:

                    // The insert places the two parameters first and the three literals after
                    // them, in column order.
                    sqlString = "INSERT INTO RensFields([nomChamp],[paramSEI],[typeChamp],[ordreChamp],[typeCategorieID]) VALUES (?,?,";
                    sqlString = sqlString + "'" + vl.typeChamp + "',";
                    sqlString = sqlString + "'" + vl.ordreChamp + "',";
                    sqlString = sqlString + "'" + vl.typeCategorieID + "');";
                    TVT.AjouteDebug("ajoute effectueModifsIDString:" + sqlString);
                    myCommand = new System.Data.SqlServerCe.SqlCeCommand(sqlString);
                    if (vl.nomsChamp == null || vl.nomsChamp == "") { myCommand.Parameters.Add("@nomChamp", System.Data.SqlDbType.NVarChar, 255).Value = ""; }
                    else
                    {
                        tailleString = vl.nomsChamp.Length;
                        tailleString++;
                        myCommand.Parameters.Add("@nomChamp", System.Data.SqlDbType.NVarChar, tailleString * 2).Value = vl.nomsChamp;
                    }
                    // On insert, paramSEI is bound with AddWithValue, and null becomes an empty
                    // string. The update path above sizes it explicitly instead.
                    myCommand.Parameters.AddWithValue("@paramSEI", vl.paramSEI ?? "");
                    myCommand.Connection = myConnection;

                    myCommand.ExecuteNonQuery();
                    sqlString = "Select @@Identity";
                    myCommand.CommandText = sqlString;
                    // The new CompteurNomsChamps is read back through @@Identity and stored in the
                    // item.
                    vl.CompteurNomsChamps = Convert.ToInt32(myCommand.ExecuteScalar());
                    break;
            }
        }

        /// <summary>
        /// Saves a batch of field-definition changes on one connection, in list order. It returns
        /// at once if the batch, its list or the list's contents are missing or empty. The first
        /// exception ends the loop: earlier items stay applied, later ones are skipped, and the
        /// message is left in error and logged.
        /// </summary>
        public void sauveIDRensFieldWindowCE(valiseAModifIDRensDef va)
        {
            if ((va == null) || (va.vAL == null) || (va.vAL.Count == 0))
            {
                return;
            }

            System.Data.SqlServerCe.SqlCeConnection myConnection = null;
            // Masking with Int32.MaxValue clears the sign bit of TickCount, so the start time is
            // non-negative. The later masked reading minus this value gives the elapsed
            // milliseconds.
            int time0 = System.Environment.TickCount & Int32.MaxValue;

            try
            {

                myConnection = new System.Data.SqlServerCe.SqlCeConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();

                    int i = 0;
                    for (i = 0; i < va.vAL.Count; i++)
                    {
                        effectueModifsIDRensFieldWindowCE(ref myConnection, va.vAL[i]);
                    }
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug(error);
            }
            finally
            {
                // Runs on success and on failure: the connection is closed if it is still open,
                // then disposed.
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }

            }

            // The duration line depends on TVT.traceDuration, but the closing debug line is
            // written on every call that gets past the early return.
            if (TVT.traceDuration)
            {
                int duration = (System.Environment.TickCount & Int32.MaxValue) - time0;
                TVT.AjouteDebug("sauveIDRensFieldWindow: duration of SQL: " + duration.ToString() + "ms");
            }
            TVT.AjouteDebug("effectueModifsID fin");
        }

        /// <summary>
        /// Saves a batch of list changes on one connection. Both vAL and vAL1 must be non-null, but
        /// either may be empty. All definitions are applied first, together with any entries
        /// attached to inserted definitions. The standalone entries in vAL1 come after that, and
        /// each uses its own numeroListe. The first exception stops all remaining work and is kept
        /// in error.
        /// </summary>
        public void sauveIDListesWindowCE(valiseAModifIDListeDef va)
        {
            if ((va == null) || (va.vAL == null) || (va.vAL1 == null))
            {
                return;
            }

            System.Data.SqlServerCe.SqlCeConnection myConnection = null;
            int time0 = System.Environment.TickCount & Int32.MaxValue;

            try
            {

                myConnection = new System.Data.SqlServerCe.SqlCeConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();

                    int i = 0;
                    for (i = 0; i < va.vAL.Count; i++)
                    {
                        effectueModifsIDDefWindowCE(ref myConnection, va.vAL[i]);
                    }

                    for (i = 0; i < va.vAL1.Count; i++)
                    {
                        effectueModifsIDListesWindowCE(ref myConnection, va.vAL1[i]);
                    }
                }
            }
            catch (Exception e)
            {
                error = e.Message;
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
                int duration = (System.Environment.TickCount & Int32.MaxValue) - time0;
                TVT.AjouteDebug("sauveIDListesWindow: duration of SQL: " + duration.ToString() + "ms");
            }
            TVT.AjouteDebug("effectueModifsID fin");
        }


        /// <summary>
        /// Returns true only when two checks both pass. First, the SQL Server Compact 4.0 assembly
        /// must load by its full strong name. Second, a provider factory must be registered under
        /// the invariant name System.Data.SqlServerCe.4.0. A FileNotFoundException from the load,
        /// or a ConfigurationException or ArgumentException from GetFactory, makes it return false
        /// with the message in error. Other exceptions are not caught.
        /// </summary>
        public bool IsV40Installed()
        {

            try
            { // detect SqlServerCE 4.0 
                System.Reflection.Assembly.Load("System.Data.SqlServerCe, Version=4.0.0.0, Culture=neutral, PublicKeyToken=89845dcd8080cc91");
            }
            catch (System.IO.FileNotFoundException e)
            {
                error = e.Message;
                return false;
            }

            try
            {
                System.Data.Common.DbProviderFactories.GetFactory("System.Data.SqlServerCe.4.0");
            }
            catch (System.Configuration.ConfigurationException e)
            {
                error = e.Message;
                return false;
            }
            catch (System.ArgumentException e)
            {
                error = e.Message;
                return false;
            }

            return true;

        }

        /// <summary>
        /// Checks the database with SqlCeEngine.Verify and returns a text report, with lines
        /// separated by CRLF. If the database is corrupted, it repairs with DeleteCorruptedRows and
        /// verifies again. If the database is healthy and mode is true, the file is also shrunk.
        /// Problems are reported only through the returned string; the error field is not set.
        /// </summary>
        public string repairDatabaseCE(bool mode)
        {

            string repair = "";
            System.Data.SqlServerCe.SqlCeEngine engine = null;

            try
            {
                engine = new System.Data.SqlServerCe.SqlCeEngine(myConnectionString);
                // Verify whether SQL Server Compact database 
                // is corrupted. 
                if (!engine.Verify())
                {
                    repair = "repairDatabaseCE: Database is corrupted.";
                    // A failed repair is recorded, but the second Verify still runs, so the report
                    // says whether corruption remains.
                    try
                    {
                        // Try to repair the database. 
                        engine.Repair(null, System.Data.SqlServerCe.RepairOption.DeleteCorruptedRows);
                    }
                    catch (Exception e)
                    {
                        repair += "\r\nrepairDatabaseCE exception error:" + e.Message;
                    }


                    if (!engine.Verify())
                    {
                        // Repair failed. 
                        repair += "\r\nalways corrupted";
                    }
                    else
                    {
                        repair += "\r\nNow Database is OK";
                    }
                    // Returning early still runs the finally block, which disposes the engine.
                    return repair;
                }

                repair = "repairDatabaseCE: Database is OK";
                if (mode)
                {
                    engine.Shrink();
                }
            }
            catch (Exception e)
            {
                // Exceptions from creating the engine, from the first Verify or from Shrink are
                // appended here. When this happens before the "OK" message is set, the report
                // starts with a CRLF.
                repair += "\r\nrepairDatabaseCE exception error2:" + e.Message;
            }
            finally
            {
                if (engine != null)
                {
                    engine.Dispose();
                }
            }


            return repair;
        }


        /// <summary>
        /// Logs a company in by looking for a Companies row whose Name and password match the
        /// arguments. It returns the row's companyID as text, or "0" if there is no match or an
        /// exception occurs. On a match it also parses key1 into prot, copies key into codeServer,
        /// adds a Journal row for user and sets BDDID to that row's new key.
        /// </summary>
        public string ConnectCE(string myPassword, string myCompany, ref int BDDID, string user,
            ref string codeServer, ref int prot)
        {
            // Outputs are reset up front, so a failed lookup leaves prot and BDDID at 0.
            // codeServer keeps the caller's value unless a row is found.
            error = null;
            prot = 0;
            string id = "0";
            BDDID = 0;

            System.Data.SqlServerCe.SqlCeConnection myConnection = null;
            int time0 = System.Environment.TickCount & Int32.MaxValue;


            try
            {
                myConnection = new System.Data.SqlServerCe.SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // The schema update runs on the open connection before any query, so the
                    // tables and columns below exist as this method expects.
                    updateDatabaseDefinitionCE(ref myConnection);

                    String query = "SELECT * FROM Companies WHERE ((Name=?) AND (password=?));";
                    TVT.AjouteDebug("ConnectCE query=" + query);

                    System.Data.SqlServerCe.SqlCeCommand myCommand = new System.Data.SqlServerCe.SqlCeCommand(query);
                    // A null company name or password is bound as an empty string, so null only
                    // matches empty stored values.
                    myCommand.Parameters.Add("@Name", System.Data.SqlDbType.NVarChar, 255).Value = (myCompany == null) ? "" : myCompany;
                    myCommand.Parameters.Add("@password", System.Data.SqlDbType.NVarChar, 255).Value = (myPassword == null) ? "" : myPassword;


                    myCommand.Connection = myConnection;
                    System.Data.SqlServerCe.SqlCeDataReader myReader;
                    myReader = myCommand.ExecuteReader();

                    // Only the first matching row is used, even if several rows have the same name
                    // and password.
                    if (myReader.Read())
                    {
                        id = myReader["key1"].ToString();
                        try
                        {
                            // A key1 value that myIntParse rejects is ignored, and prot stays 0.
                            prot = myIntParse(id);
                        }
                        catch
                        {
                        }
                        id = myReader["companyID"].ToString();
                        // For a NULL column the reader gives DBNull, whose ToString returns an
                        // empty string.
                        codeServer = myReader["key"].ToString();
                        if (codeServer == null)
                            codeServer = "";
                    }


                    // The reader is closed before the Journal insert runs on the same connection.
                    myReader.Close();
                    myReader.Dispose();
                    // The Journal row is written only when the returned companyID is not "0".
                    if (id != "0")
                    {
                        // The connection time is local time in 24-hour form, written into the
                        // statement as a quoted literal.
                        String date = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                        query = "INSERT INTO Journal([user],[connexionDate]) VALUES (";
                        query = query + "?,";
                        query = query + "'" + date + "');";

                        System.Data.SqlServerCe.SqlCeCommand myCommand1 = new System.Data.SqlServerCe.SqlCeCommand(query);
                        if (user == null) { myCommand1.Parameters.Add("@user", System.Data.SqlDbType.NVarChar, 255).Value = ""; }
                        else { myCommand1.Parameters.Add("@user", System.Data.SqlDbType.NVarChar, 255).Value = user; }

                        myCommand1.Connection = myConnection;

                        myCommand1.ExecuteNonQuery();

                        String MyString = "Select @@Identity";
                        myCommand1.CommandText = MyString;
                        // BDDID receives the Journal row's identity value through @@Identity on
                        // the same connection.
                        BDDID = Convert.ToInt32(myCommand1.ExecuteScalar());
                        myCommand1.Dispose();
                    }
                }
            }

            catch (Exception e)
            {
                // The message is logged and kept in error. The method then returns whatever id
                // held when the exception occurred.
                if (e.Message != null)
                {
                    TVT.AjouteDebug("ConnectCE error:" + e.Message);
                }
                error = e.Message;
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
                int duration = (System.Environment.TickCount & Int32.MaxValue) - time0;
                TVT.AjouteDebug("Connect: duration of SQL: " + duration.ToString() + "ms");
            }
            return id;
        }

        /// <summary>
        /// Creates the options for a new company. It first inserts a mainOptions row holding only
        /// company_ID. It then saves either a copy of the master company's options (when
        /// masterCompany_ID is nonzero) or a fresh TVTOptionsEVW, and returns the options reloaded
        /// for company_ID. A failed insert is logged and stored in error, but the save and reload
        /// below still run.
        /// </summary>
        public TVTOptionsEVW CreateOptionsCE(int company_ID, int masterCompany_ID)
        {
            System.Data.SqlServerCe.SqlCeConnection myConnection = null;
            int time0 = System.Environment.TickCount & Int32.MaxValue;
            TVTOptionsEVW tvt = null;
            String query;


            try
            {
                myConnection = new System.Data.SqlServerCe.SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();


                    query = "INSERT INTO mainOptions([company_ID]) VALUES (";
                    query = query + "'" + company_ID + "');";

                    System.Data.SqlServerCe.SqlCeCommand myCommand = new System.Data.SqlServerCe.SqlCeCommand(query);

                    myCommand.Connection = myConnection;

                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug("CreateOptionsCE error=" + error);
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
                int duration = (System.Environment.TickCount & Int32.MaxValue) - time0;
                TVT.AjouteDebug("CreateOptions: duration of SQL: " + duration.ToString() + "ms");
            }

            // This step runs after the insert's connection has been closed, because chargeOptions
            // and sauveOptions are separate calls.
            if (masterCompany_ID != 0)
            {
                tvt = chargeOptions(masterCompany_ID, false);
                sauveOptions(tvt, company_ID);
            }
            else
            {
                tvt = new TVTOptionsEVW();
                sauveOptions(tvt, company_ID);
            }
            tvt = chargeOptions(company_ID, false);
            return tvt;
        }

        /// <summary>
        /// Loads the mainOptions row for company_ID through myConnectionStringRead. It returns null
        /// if the row is missing or an exception occurs. On success it fills the local directory,
        /// the numbered string and integer options, and the two memos, and sets the shared ok flag
        /// to 1.
        /// </summary>
        public TVTOptionsEVW chargeOptionsCE(int company_ID)
        {
            TVTOptionsEVW tvt = null;
            error = null;

            System.Data.SqlServerCe.SqlCeConnection myConnection = null;
            int time0 = System.Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new System.Data.SqlServerCe.SqlCeConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();


                    string query = "SELECT * FROM mainOptions WHERE ((mainOptions.company_ID)=" + company_ID + ");";

                    System.Data.SqlServerCe.SqlCeCommand myCommand = new System.Data.SqlServerCe.SqlCeCommand(query);


                    myCommand.Connection = myConnection;
                    System.Data.SqlServerCe.SqlCeDataReader myReader;
                    // With CommandBehavior.CloseConnection, closing the reader also closes the
                    // connection. The finally block then only needs to dispose it.
                    myReader = myCommand.ExecuteReader(System.Data.CommandBehavior.CloseConnection);

                    if (myReader.Read())
                    {
                        tvt = new TVTOptionsEVW();
                        // A SQL NULL comes back from the reader as DBNull rather than null, and
                        // its ToString gives an empty string.
                        if (myReader["tvtoolsLocalDir"] != null) { tvt.tvtoolsLocalDir = myReader["tvtoolsLocalDir"].ToString(); } else { tvt.tvtoolsLocalDir = null; }
                        {
                            int i = 0;
                            // Columns are numbered from 1 and the arrays from 0, so bufSX1 fills
                            // bufSX[0] and bufVXn fills bufVX[n-1], for optionsNumber pairs.
                            for (i = 0; i < tvt.optionsNumber; i++)
                            {
                                string field = "bufSX" + (i + 1);
                                if (myReader[field] != null)
                                {
                                    tvt.bufSX[i] = myReader[field].ToString();
                                }
                                else
                                {
                                    tvt.bufSX[i] = null;
                                }
                                field = "bufVX" + (i + 1);
                                // Integer options are read as text and converted with myIntParse.
                                if (myReader[field] != null)
                                    tvt.bufVX[i] = myIntParse(myReader[field].ToString());
                                else
                                    tvt.bufVX[i] = 0;
                            }
                            // When option 12 (bufSX[11]) is empty and option 11 (bufSX[10]) is
                            // set, option 12 defaults to option 11 with "/videos" appended. For
                            // example, "D:/tv" gives "D:/tv/videos".
                            if ((tvt.bufSX[11] == null) || (tvt.bufSX[11] == ""))
                            {
                                if ((tvt.bufSX[10] != null) && (tvt.bufSX[10] != ""))
                                {
                                    tvt.bufSX[11] = tvt.bufSX[10] + "/videos";
                                }
                            }
                        }
                        // The memo columns are read inside their own try block, so a missing
                        // column or read failure leaves the memos as they are while the rest of
                        // the options are still returned. If bufMemo1 fails, bufMemo2 is not read
                        // either.
                        try
                        {
                            string field = "bufMemo1";
                            if (myReader[field] != null)
                                tvt.bufMemo1 = myReader[field].ToString();
                            else
                                tvt.bufMemo1 = null;
                            field = "bufMemo2";
                            if (myReader[field] != null)
                                tvt.bufMemo2 = myReader[field].ToString();
                            else
                                tvt.bufMemo2 = null;
                        }
                        catch { }
                        // ok is set only when a row was found and read.
                        ok = 1;
                    }
                    myReader.Close();
                    myReader.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug("chargeOptionsCE error=" + error);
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
                int duration = (System.Environment.TickCount & Int32.MaxValue) - time0;
                TVT.AjouteDebug("chargeOptions: duration of SQL: " + duration.ToString() + "ms");
            }

            return tvt;


        }

        /// <summary>
        /// Writes all options for company_ID to its mainOptions row in one UPDATE, inserting an
        /// empty row first if none exists. Failures are logged and kept in error, and nothing is
        /// returned.
        /// </summary>
        public void sauveOptionsCE(TVTOptionsEVW tvto, int company_ID)
        {
            error = null;




            System.Data.SqlServerCe.SqlCeConnection myConnection = null;
            int time0 = System.Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new System.Data.SqlServerCe.SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();


                    String query = "SELECT * FROM mainOptions WHERE ((mainOptions.company_ID)=" + company_ID + ");";

                    System.Data.SqlServerCe.SqlCeCommand myCommand = new System.Data.SqlServerCe.SqlCeCommand(query);


                    myCommand.Connection = myConnection;
                    System.Data.SqlServerCe.SqlCeDataReader myReader;
                    myReader = myCommand.ExecuteReader();

                    // The existence check reads one row. If none is found, the insert runs while
                    // the reader is still open on the same connection.
                    if (myReader.Read() == false)
                    {
                        TVT.AjouteDebug("cannot find Options in mainOptions Table. ReCreate Options for this company");
                        query = "INSERT INTO mainOptions([company_ID]) VALUES (";
                        query = query + "'" + company_ID + "');";

                        myCommand = new System.Data.SqlServerCe.SqlCeCommand(query);

                        myCommand.Connection = myConnection;

                        myCommand.ExecuteNonQuery();
                        myCommand.Dispose();
                    }

                    myReader.Close();
                    myReader.Dispose();
                    // on met à jour maintenant

                    query = "UPDATE mainOptions SET ";
                    query = query + "tvtoolsLocalDir=?,";
                    int i;
                    for (i = 0; i < tvto.optionsNumber; i++)
                    {
                        // The integer options are written into the text as literals, so they add
                        // no placeholders.
                        query = query + " mainOptions.[bufVX" + (i + 1) + "]='" + tvto.bufVX[i] + "',";
                    }
                    for (i = 0; i < tvto.optionsNumber; i++)
                    {
                        query = query + " mainOptions.[bufSX" + (i + 1) + "]=?,";
                    }
                    query = query + " mainOptions.[bufMemo1]=?,mainOptions.[bufMemo2]=? WHERE ((mainOptions.company_ID)=" + company_ID + ");";


                    myCommand = new System.Data.SqlServerCe.SqlCeCommand(query);

                    // Parameters are added in the same order as the '?' marks: tvtoolsLocalDir,
                    // bufSX1..n, bufMemo1, bufMemo2. tvtoolsLocalDir has size 50 and its value is
                    // bound as it is, without the empty-string substitution used for the others.
                    myCommand.Parameters.Add("@tvtoolsLocalDir", System.Data.SqlDbType.NVarChar, 50).Value = tvto.tvtoolsLocalDir;
                    for (i = 0; i < tvto.optionsNumber; i++)
                    {
                        string strfield = "@bufSX" + (i + 1);
                        // A null string option is stored as an empty string and the others are
                        // bound as given, all with size 255.
                        if (tvto.bufSX[i] == null)
                        {
                            myCommand.Parameters.Add(strfield, System.Data.SqlDbType.NVarChar, 255).Value = "";
                        }
                        else
                        {
                            myCommand.Parameters.Add(strfield, System.Data.SqlDbType.NVarChar, 255).Value = tvto.bufSX[i];
                        }
                    }

                    // Memos use the same sizing rule as the names: 255 when null or empty,
                    // otherwise (length + 1) * 2. For example, a 100-character memo gives size
                    // 202.
                    if (tvto.bufMemo1 == null || tvto.bufMemo1 == "")
                    {
                        myCommand.Parameters.Add("@bufMemo1", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int tailleString = tvto.bufMemo1.Length;
                        tailleString++;

                        myCommand.Parameters.Add("@bufMemo1", System.Data.SqlDbType.NVarChar, tailleString * 2).Value = tvto.bufMemo1;

                    }
                    if (tvto.bufMemo2 == null || tvto.bufMemo2 == "")
                    {
                        myCommand.Parameters.Add("@bufMemo2", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int tailleString = tvto.bufMemo2.Length;
                        tailleString++;

                        myCommand.Parameters.Add("@bufMemo2", System.Data.SqlDbType.NVarChar, tailleString * 2).Value = tvto.bufMemo2;

                    }


                    myCommand.Connection = myConnection;


                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                }
            }
            catch (Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug("sauveOptionsCE error=" + error);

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
                int duration = (System.Environment.TickCount & Int32.MaxValue) - time0;
                TVT.AjouteDebug("sauveOptions: duration of SQL: " + duration.ToString() + "ms");
            }
        }




    }
}
