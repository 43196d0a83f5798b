/*
 * Reads and writes three SQL Server tables, Customers, statsMDB and statsMDBSub, turning each row
 * into a QuaviZo.sources object and back. Every public method has the same shape: return a
 * default result at once unless ok equals 1, open a fresh SqlConnection from myConnectionString,
 * run one parameterised statement, map columns by ordinal, then close and dispose the connection
 * in finally. Inserts follow their INSERT with Select @@Identity on the same connection to return
 * the new row's key. No connection, command or reader outlives a call, so calls may come in any
 * order, and the only shared state read is ok and myConnectionString. Errors never reach the
 * caller as exceptions: they land in the ref errorT string, and the method returns an empty list,
 * 0 or false.
 */
using System;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.Data.Common;

namespace everyWhereDatabase
{
    public partial class TVToolsEveryWhereDatabase
    {
        /// <summary>
        /// Returns every customer when status is 0, or only the customers whose Status column
        /// equals status otherwise. On failure it returns whatever rows were already read, and
        /// errorT gets a fixed message rather than the exception text.
        /// </summary>
        public List<QuaviZo.sources.TVToolsResponseCustomerEVW> getCustomerListSQL(int status, ref string errorT)
        {
            List<QuaviZo.sources.TVToolsResponseCustomerEVW> chaines = new List<QuaviZo.sources.TVToolsResponseCustomerEVW>();
            SqlConnection conn = null;
            // Guard shared by every method: unless ok equals 1, nothing touches the database and
            // the caller gets the default result with errorT left untouched.
            if (ok != 1)
            {
                return chaines;
            }
            try
            {
                conn = new SqlConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();
                    string sql = "";
                    // The two modes also sort differently: status 0 returns all rows ordered by
                    // LastName, while a status such as 2 returns only Status=2 rows ordered by
                    // FirstName.
                    if (status == 0)
                    {
                        sql = "SELECT * FROM Customers ORDER BY Customers.LastName;";
                    }
                    else
                    {
                        sql = "SELECT * FROM Customers WHERE (Customers.Status=@status) ORDER BY Customers.FirstName;";
                    }
                    SqlCommand cmd = new SqlCommand(sql);
                    cmd.Connection = conn;
                    // The parameter is bound only in the filtered mode, because the unfiltered
                    // query has no @status placeholder.
                    if (status != 0)
                    {
                        cmd.Parameters.Add("@status", SqlDbType.Int).Value = status;
                    }
                    // Columns are read by position from SELECT *, so the mapping below depends on
                    // the physical column order of Customers; adding or reordering table columns
                    // shifts every later field.
                    SqlDataReader reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        QuaviZo.sources.TVToolsResponseCustomerEVW tvc = new QuaviZo.sources.TVToolsResponseCustomerEVW();
                        // Each field is set only when the column is not NULL, so a NULL leaves the
                        // property at whatever the TVToolsResponseCustomerEVW constructor gave it.
                        if (!reader.IsDBNull(0)) tvc.counter = reader.GetInt32(0);
                        if (!reader.IsDBNull(1)) tvc.Title = reader.GetInt32(1);
                        if (!reader.IsDBNull(2)) tvc.FirstName = reader.GetString(2);
                        if (!reader.IsDBNull(3)) tvc.LastName = reader.GetString(3);
                        if (!reader.IsDBNull(4)) tvc.Address1 = reader.GetString(4);
                        if (!reader.IsDBNull(5)) tvc.Address2 = reader.GetString(5);
                        if (!reader.IsDBNull(6)) tvc.Town = reader.GetString(6);
                        if (!reader.IsDBNull(7)) tvc.Zip = reader.GetString(7);
                        if (!reader.IsDBNull(8)) tvc.State = reader.GetString(8);
                        if (!reader.IsDBNull(9)) tvc.Country = reader.GetInt32(9);
                        if (!reader.IsDBNull(10)) tvc.Language = reader.GetInt32(10);
                        if (!reader.IsDBNull(11)) tvc.Location = reader.GetInt32(11);
                        if (!reader.IsDBNull(12)) tvc.Tariff = reader.GetInt32(12);
                        if (!reader.IsDBNull(13)) tvc.Status = reader.GetInt32(13);
                        if (!reader.IsDBNull(14)) tvc.PIN = reader.GetString(14);
                        // RightStart and RightEnd are the customer's access period; a NULL in
                        // either column leaves the matching property unset.
                        if (!reader.IsDBNull(15)) tvc.RightStart = reader.GetDateTime(15);
                        if (!reader.IsDBNull(16)) tvc.RightEnd = reader.GetDateTime(16);
                        if (!reader.IsDBNull(17)) tvc.LocationName = reader.GetString(17);
                        if (!reader.IsDBNull(18)) tvc.TariffName = reader.GetString(18);
                        if (!reader.IsDBNull(19)) tvc.customerGroup = reader.GetInt32(19);
                        if (!reader.IsDBNull(20)) tvc.customerGroupName = reader.GetString(20);
                        if (!reader.IsDBNull(21)) tvc.company = reader.GetInt32(21);
                        if (!reader.IsDBNull(22)) tvc.companyName = reader.GetString(22);
                        if (!reader.IsDBNull(23)) tvc.kodiLanguage = reader.GetInt32(23);

                        // Rows are added in reader order, so the list keeps the ORDER BY chosen
                        // above.
                        chaines.Add(tvc);
                    }
                    reader.Close();
                    reader.Dispose();
                    cmd.Dispose();
                }
            }
            catch (Exception e)
            {
                // The exception text goes only to AjouteDebugSQL; the caller sees a generic
                // message, and since errorT is written only here, a caller must clear it
                // beforehand to tell success from failure.
                AjouteDebugSQL("getCustomerListSQL error=" + e.Message);
                errorT = "Database error: failed to get customer list";
            }
            finally
            {
                // Runs on success and on failure, so every call releases its own connection; the
                // open-state check keeps Close from being called on a connection that failed to
                // open.
                if (conn != null)
                {
                    if (conn.State == System.Data.ConnectionState.Open) conn.Close();
                    conn.Dispose();
                }
            }

            // On an exception part-way through reading, the rows already added are still returned.
            return chaines;
        }

        /// <summary>
        /// Inserts one customer and returns the identity value of the new row, or 0 when ok is not
        /// 1 or the insert failed. The customer's counter is not written; the database assigns the
        /// key.
        /// </summary>
        public int insertCustomerSQL(QuaviZo.sources.TVToolsResponseCustomerEVW computer, ref string errorT)
        {
            SqlConnection conn = null;
            int identifiant = 0;
            if (ok != 1)
            {
                return 0;
            }
            try
            {
                conn = new SqlConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();
                    // The column list is built in pieces so the two access-period columns can be
                    // left out; without them those columns take whatever the table gives them.
                    string sql = "INSERT INTO Customers([Title],[FirstName],[LastName],[Address1],[Address2],[Town],[Zip],[State],[Country],[Language],[Tariff],[Status],[PIN],[Location],[LocationName],[TariffName],[customerGroup],[customerGroupName],[company],[companyName]," +
                        "[kodiLanguage]";

                    // Each optional column is appended under the same test as its value
                    // placeholder and its parameter further down, which keeps the column list and
                    // VALUES list aligned by position.
                    if (computer.RightStart != null)
                    {
                        sql = sql + ",[RightStart]";
                    }
                    if (computer.RightEnd != null)
                    {
                        sql = sql + ",[RightEnd]";
                    }

                    // Example: with RightStart set and RightEnd null, the columns end
                    // "[kodiLanguage],[RightStart]" and the values end "@kodiLanguage,@maDate", so
                    // the date goes into RightStart.
                    sql = sql + ") VALUES (";

                    sql = sql + "@Title,";
                    sql = sql + "@FirstName,";
                    sql = sql + "@LastName,";
                    sql = sql + "@Address1,";
                    sql = sql + "@Address2,";
                    sql = sql + "@Town,";
                    sql = sql + "@Zip,";
                    sql = sql + "@State,";
                    sql = sql + "@Country,";
                    sql = sql + "@Language,";
                    sql = sql + "@Tariff,";
                    sql = sql + "@Status,";
                    sql = sql + "@PIN,";
                    sql = sql + "@Location,";
                    sql = sql + "@LocationName,";
                    sql = sql + "@TariffName,";
                    sql = sql + "@customerGroup,";
                    sql = sql + "@customerGroupName,";
                    sql = sql + "@company,";
                    sql = sql + "@companyName,";

                    // The last fixed placeholder has no trailing comma, because each optional date
                    // placeholder brings its own leading comma.
                    sql = sql + "@kodiLanguage";

                    if (computer.RightStart != null)
                    {
                        sql = sql + ",@maDate";
                    }
                    if (computer.RightEnd != null)
                    {
                        sql = sql + ",@maDate1";
                    }

                    sql = sql + ");";


                    // The command is attached to the connection only after all parameters are
                    // added, right before it executes.
                    SqlCommand cmd = new SqlCommand(sql);

                    // @maDate and @maDate1 are added only when their placeholders were written
                    // into the SQL, under the same tests.
                    if (computer.RightStart != null)
                    {
                        cmd.Parameters.Add("@maDate", SqlDbType.DateTime).Value = computer.RightStart;
                    }
                    if (computer.RightEnd != null)
                    {
                        cmd.Parameters.Add("@maDate1", SqlDbType.DateTime).Value = computer.RightEnd;
                    }

                    // SqlClient binds parameters by name, so the order of these Add calls need not
                    // match the placeholder order in the statement text.
                    cmd.Parameters.Add("@Title", SqlDbType.Int).Value = computer.Title;
                    cmd.Parameters.Add("@Country", SqlDbType.Int).Value = computer.Country;
                    cmd.Parameters.Add("@Language", SqlDbType.Int).Value = computer.Language;
                    cmd.Parameters.Add("@Tariff", SqlDbType.Int).Value = computer.Tariff;
                    cmd.Parameters.Add("@Status", SqlDbType.Int).Value = computer.Status;
                    cmd.Parameters.Add("@Location", SqlDbType.Int).Value = computer.Location;
                    cmd.Parameters.Add("@customerGroup", SqlDbType.Int).Value = computer.customerGroup;
                    cmd.Parameters.Add("@company", SqlDbType.Int).Value = computer.company;
                    cmd.Parameters.Add("@kodiLanguage", SqlDbType.Int).Value = computer.kodiLanguage;

                    // Null and empty text fields are both stored as an empty string, never as
                    // NULL, so rows written here read back with "" rather than leaving the
                    // property unset. The declared size is 255 for the empty case and 4000
                    // otherwise; the same pattern repeats for every text column below.
                    if ((computer.FirstName == null) || (computer.FirstName == ""))
                    {
                        cmd.Parameters.Add("@FirstName", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        cmd.Parameters.Add("@FirstName", SqlDbType.NVarChar, 4000).Value = computer.FirstName;
                    }
                    if ((computer.LastName == null) || (computer.LastName == ""))
                    {
                        cmd.Parameters.Add("@LastName", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        cmd.Parameters.Add("@LastName", SqlDbType.NVarChar, 4000).Value = computer.LastName;
                    }
                    if ((computer.Address1 == null) || (computer.Address1 == ""))
                    {
                        cmd.Parameters.Add("@Address1", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        cmd.Parameters.Add("@Address1", SqlDbType.NVarChar, 4000).Value = computer.Address1;
                    }
                    if ((computer.Address2 == null) || (computer.Address2 == ""))
                    {
                        cmd.Parameters.Add("@Address2", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        cmd.Parameters.Add("@Address2", SqlDbType.NVarChar, 4000).Value = computer.Address2;
                    }
                    if ((computer.Town == null) || (computer.Town == ""))
                    {
                        cmd.Parameters.Add("@Town", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        cmd.Parameters.Add("@Town", SqlDbType.NVarChar, 4000).Value = computer.Town;
                    }
                    if ((computer.Zip == null) || (computer.Zip == ""))
                    {
                        cmd.Parameters.Add("@Zip", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        cmd.Parameters.Add("@Zip", SqlDbType.NVarChar, 4000).Value = computer.Zip;
                    }
                    if ((computer.State == null) || (computer.State == ""))
                    {
                        cmd.Parameters.Add("@State", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        cmd.Parameters.Add("@State", SqlDbType.NVarChar, 4000).Value = computer.State;
                    }
                    if ((computer.PIN == null) || (computer.PIN == ""))
                    {
                        cmd.Parameters.Add("@PIN", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        cmd.Parameters.Add("@PIN", SqlDbType.NVarChar, 4000).Value = computer.PIN;
                    }
                    if ((computer.LocationName == null) || (computer.LocationName == ""))
                    {
                        cmd.Parameters.Add("@LocationName", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        cmd.Parameters.Add("@LocationName", SqlDbType.NVarChar, 4000).Value = computer.LocationName;
                    }
                    if ((computer.TariffName == null) || (computer.TariffName == ""))
                    {
                        cmd.Parameters.Add("@TariffName", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        cmd.Parameters.Add("@TariffName", SqlDbType.NVarChar, 4000).Value = computer.TariffName;
                    }
                    if ((computer.customerGroupName == null) || (computer.customerGroupName == ""))
                    {
                        cmd.Parameters.Add("@customerGroupName", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        cmd.Parameters.Add("@customerGroupName", SqlDbType.NVarChar, 4000).Value = computer.customerGroupName;
                    }
                    if ((computer.companyName == null) || (computer.companyName == ""))
                    {
                        cmd.Parameters.Add("@companyName", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        cmd.Parameters.Add("@companyName", SqlDbType.NVarChar, 4000).Value = computer.companyName;
                    }

                    // ExecuteNonQuery runs the INSERT; a constraint or conversion error here jumps
                    // to the catch, and identifiant stays 0.
                    cmd.Connection = conn;
                    cmd.ExecuteNonQuery();

                    // The command is reused on the same open connection, since the identity value
                    // is read back in the same session that made the insert.
                    sql = "Select @@Identity";
                    cmd.CommandText = sql;
                    // ExecuteScalar returns the identity as a decimal-typed value, and
                    // Convert.ToInt32 turns it into the int that is returned.
                    identifiant = Convert.ToInt32(cmd.ExecuteScalar());

                    cmd.Dispose();
                }
            }
            catch (Exception e)
            {
                // errorT gets a fixed message while the exception text goes to AjouteDebugSQL.
                AjouteDebugSQL("addCustomerSQL error=" + e.Message);
                errorT = "Database error: failed to add customer";
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == System.Data.ConnectionState.Open) conn.Close();
                    conn.Dispose();
                }
            }

            // 0 means no id was obtained, whether because of the ok guard or an exception.
            return identifiant;
        }

        /// <summary>
        /// Overwrites every editable column of the customer whose compteur matches
        /// computer.counter, which getCustomerListSQL fills from column 0. The access-period
        /// columns are written only when set; otherwise their stored values are kept.
        /// </summary>
        public bool saveCustomerSQL(QuaviZo.sources.TVToolsResponseCustomerEVW computer, ref string errorT)
        {
            SqlConnection conn = null;
            bool saved = false;
            if (ok != 1)
            {
                return saved;
            }
            try
            {
                conn = new SqlConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();
                    // Fixed columns come first; the optional date assignments are spliced in
                    // before the location and company block, each with a leading comma.
                    string sql = "UPDATE Customers SET "
                        + " [Title]=@Title,"
                        + "[FirstName]=@FirstName,"
                        + "[LastName]=@LastName,"
                        + "[Address1]=@Address1,"
                        + "[Address2]=@Address2,"
                        + "[Town]=@Town,"
                        + "[Zip]=@Zip,"
                        + "[State]=@State,"
                        + "[Country]=@Country,"
                        + "[Language]=@Language,"
                        + "[Tariff]=@Tariff,"
                        + "[Status]=@Status,"
                        + "[PIN]=@PIN";

                    // Leaving [RightStart]=@maDate out of the SET list keeps the stored start date
                    // instead of overwriting it.
                    if (computer.RightStart != null)
                    {
                        sql = sql + ",[RightStart]=@maDate";
                    }
                    if (computer.RightEnd != null)
                    {
                        sql = sql + ",[RightEnd]=@maDate1";
                    }

                    sql = sql + ",[Location]=@Location,"
                        + "[LocationName]=@LocationName,"
                        + "[TariffName]=@TariffName,"
                        + "[customerGroup]=@customerGroup,"
                        + "[customerGroupName]=@customerGroupName,"
                        + "[company]=@company,"
                        + "[companyName]=@companyName,"
                        + "[kodiLanguage]=@kodiLanguage";


                    // The WHERE clause limits the update to the one row whose compteur equals
                    // @counter; if no row matches, nothing changes.
                    sql = sql + " WHERE (([compteur])=@counter);";

                    SqlCommand cmd = new SqlCommand(sql);

                    cmd.Parameters.Add("@Title", SqlDbType.Int).Value = computer.Title;
                    cmd.Parameters.Add("@Country", SqlDbType.Int).Value = computer.Country;
                    cmd.Parameters.Add("@Language", SqlDbType.Int).Value = computer.Language;
                    cmd.Parameters.Add("@Tariff", SqlDbType.Int).Value = computer.Tariff;
                    cmd.Parameters.Add("@Status", SqlDbType.Int).Value = computer.Status;
                    cmd.Parameters.Add("@Location", SqlDbType.Int).Value = computer.Location;
                    cmd.Parameters.Add("@customerGroup", SqlDbType.Int).Value = computer.customerGroup;
                    cmd.Parameters.Add("@company", SqlDbType.Int).Value = computer.company;
                    cmd.Parameters.Add("@kodiLanguage", SqlDbType.Int).Value = computer.kodiLanguage;
                    // The key is bound from computer.counter; with a counter of 0 or of a deleted
                    // row, no row is updated.
                    cmd.Parameters.Add("@counter", SqlDbType.NVarChar, 255).Value = computer.counter;

                    if (computer.RightStart != null)
                    {
                        cmd.Parameters.Add("@maDate", SqlDbType.DateTime).Value = computer.RightStart;
                    }
                    if (computer.RightEnd != null)
                    {
                        cmd.Parameters.Add("@maDate1", SqlDbType.DateTime).Value = computer.RightEnd;
                    }

                    // Text fields use the same null-or-empty to "" substitution as
                    // insertCustomerSQL, so an update clears a field rather than keeping it when
                    // the property is null.
                    if ((computer.FirstName == null) || (computer.FirstName == ""))
                    {
                        cmd.Parameters.Add("@FirstName", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        cmd.Parameters.Add("@FirstName", SqlDbType.NVarChar, 4000).Value = computer.FirstName;
                    }
                    if ((computer.LastName == null) || (computer.LastName == ""))
                    {
                        cmd.Parameters.Add("@LastName", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        cmd.Parameters.Add("@LastName", SqlDbType.NVarChar, 4000).Value = computer.LastName;
                    }
                    if ((computer.Address1 == null) || (computer.Address1 == ""))
                    {
                        cmd.Parameters.Add("@Address1", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        cmd.Parameters.Add("@Address1", SqlDbType.NVarChar, 4000).Value = computer.Address1;
                    }
                    if ((computer.Address2 == null) || (computer.Address2 == ""))
                    {
                        cmd.Parameters.Add("@Address2", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        cmd.Parameters.Add("@Address2", SqlDbType.NVarChar, 4000).Value = computer.Address2;
                    }
                    if ((computer.Town == null) || (computer.Town == ""))
                    {
                        cmd.Parameters.Add("@Town", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        cmd.Parameters.Add("@Town", SqlDbType.NVarChar, 4000).Value = computer.Town;
                    }
                    if ((computer.Zip == null) || (computer.Zip == ""))
                    {
                        cmd.Parameters.Add("@Zip", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        cmd.Parameters.Add("@Zip", SqlDbType.NVarChar, 4000).Value = computer.Zip;
                    }
                    if ((computer.State == null) || (computer.State == ""))
                    {
                        cmd.Parameters.Add("@State", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        cmd.Parameters.Add("@State", SqlDbType.NVarChar, 4000).Value = computer.State;
                    }
                    if ((computer.PIN == null) || (computer.PIN == ""))
                    {
                        cmd.Parameters.Add("@PIN", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        cmd.Parameters.Add("@PIN", SqlDbType.NVarChar, 4000).Value = computer.PIN;
                    }
                    if ((computer.LocationName == null) || (computer.LocationName == ""))
                    {
                        cmd.Parameters.Add("@LocationName", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        cmd.Parameters.Add("@LocationName", SqlDbType.NVarChar, 4000).Value = computer.LocationName;
                    }
                    if ((computer.TariffName == null) || (computer.TariffName == ""))
                    {
                        cmd.Parameters.Add("@TariffName", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        cmd.Parameters.Add("@TariffName", SqlDbType.NVarChar, 4000).Value = computer.TariffName;
                    }
                    if ((computer.customerGroupName == null) || (computer.customerGroupName == ""))
                    {
                        cmd.Parameters.Add("@customerGroupName", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        cmd.Parameters.Add("@customerGroupName", SqlDbType.NVarChar, 4000).Value = computer.customerGroupName;
                    }
                    if ((computer.companyName == null) || (computer.companyName == ""))
                    {
                        cmd.Parameters.Add("@companyName", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        cmd.Parameters.Add("@companyName", SqlDbType.NVarChar, 4000).Value = computer.companyName;
                    }

                    cmd.Connection = conn;
                    // The row count returned by ExecuteNonQuery is not checked.
                    cmd.ExecuteNonQuery();

                    cmd.Dispose();

                    // saved becomes true whenever the statement ran without an exception,
                    // including when no row matched the counter.
                    saved = true;
                }
            }
            catch (Exception e)
            {
                // Unlike the other methods, only the exception message is passed back through
                // errorT; AjouteDebugSQL is not called.
                errorT = e.Message;
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == System.Data.ConnectionState.Open) conn.Close();
                    conn.Dispose();
                }
            }

            return saved;
        }

        /// <summary>
        /// Returns every statsMDB row when id is 0, or the row whose compteur equals id otherwise,
        /// so a non-zero id yields a list of at most the matching rows.
        /// </summary>
        public List<QuaviZo.sources.statsMDB> getStatsMDBSQL(int id, ref string errorT)
        {
            List<QuaviZo.sources.statsMDB> chaines = new List<QuaviZo.sources.statsMDB>();
            SqlConnection conn = null;
            if (ok != 1)
            {
                return chaines;
            }
            try
            {
                conn = new SqlConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();
                    string sql = "";
                    // 0 means "no filter" here, so a real row with compteur 0 could never be
                    // fetched on its own.
                    if (id == 0)
                    {
                        sql = "SELECT * FROM statsMDB;";
                    }
                    else
                    {
                        sql = "SELECT * FROM statsMDB WHERE statsMDB.compteur=@compteur;";
                    }
                    SqlCommand cmd = new SqlCommand(sql);
                    cmd.Connection = conn;
                    if (id != 0)
                    {
                        cmd.Parameters.Add("@compteur", SqlDbType.Int).Value = id;
                    }
                    // Columns are read by ordinal from SELECT *, so the mapping depends on the
                    // physical column order of statsMDB.
                    SqlDataReader reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        QuaviZo.sources.statsMDB tvc = new QuaviZo.sources.statsMDB();
                        // As in the customer reader, a NULL column leaves the matching property at
                        // its default.
                        if (!reader.IsDBNull(0)) tvc.counter = reader.GetInt32(0);
                        if (!reader.IsDBNull(1)) tvc.mdbId = reader.GetInt32(1);
                        if (!reader.IsDBNull(2)) tvc.mdbName = reader.GetString(2);
                        if (!reader.IsDBNull(3)) tvc.mdbRecordId = reader.GetInt32(3);
                        if (!reader.IsDBNull(4)) tvc.Title = reader.GetString(4);
                        if (!reader.IsDBNull(5)) tvc.lastModified = reader.GetDateTime(5);

                        chaines.Add(tvc);
                    }
                    reader.Close();
                    reader.Dispose();
                    cmd.Dispose();
                }
            }
            catch (Exception e)
            {
                // Here the exception text goes both to AjouteDebugSQL and back to the caller
                // through errorT.
                AjouteDebugSQL("getStatsMDBSQL error=" + e.Message);
                errorT = e.Message;
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == System.Data.ConnectionState.Open) conn.Close();
                    conn.Dispose();
                }
            }

            return chaines;
        }

        /// <summary>
        /// Inserts a statsMDB row and returns its new identity value, or 0 when ok is not 1 or the
        /// statement failed.
        /// </summary>
        public int insertStatsMDBSQL(QuaviZo.sources.statsMDB computer, ref string errorT)
        {
            SqlConnection conn = null;
            int identifiant = 0;
            if (ok != 1)
            {
                return 0;
            }
            try
            {
                conn = new SqlConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();
                    // counter is not inserted; the database assigns compteur, which is read back
                    // below.
                    string sql = "INSERT INTO statsMDB([mdbId],[mdbName],[mdbRecordId],[Title],[lastModified]) VALUES (@mdbId, @mdbName, @mdbRecordId, @Title, @lastModified);";

                    // lastModified is always the server's local time at insert; any value in
                    // computer.lastModified is not used.
                    DateTime ladatedujour = DateTime.Now;

                    SqlCommand cmd = new SqlCommand(sql);
                    cmd.Parameters.Add("@mdbId", SqlDbType.Int).Value = computer.mdbId;
                    // mdbName is passed through as given, with no empty-string substitution,
                    // unlike Title.
                    cmd.Parameters.Add("@mdbName", SqlDbType.NVarChar, 512).Value = (object)computer.mdbName ?? DBNull.Value;
                    cmd.Parameters.Add("@mdbRecordId", SqlDbType.Int).Value = computer.mdbRecordId;
                    cmd.Parameters.Add("@lastModified", SqlDbType.DateTime).Value = ladatedujour;


                    // A null or empty Title is stored as an empty string, never as NULL.
                    if ((computer.Title == null) || (computer.Title == ""))
                    {
                        cmd.Parameters.Add("@Title", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        cmd.Parameters.Add("@Title", SqlDbType.NVarChar, 4000).Value = computer.Title ?? "";
                    }

                    cmd.Connection = conn;
                    cmd.ExecuteNonQuery();

                    // Same identity read-back as insertCustomerSQL, on the same open connection.
                    sql = "Select @@Identity";
                    cmd.CommandText = sql;
                    identifiant = Convert.ToInt32(cmd.ExecuteScalar());

                    cmd.Dispose();
                }
            }
            catch (Exception e)
            {
                AjouteDebugSQL("insertStatsMDBSQL error=" + e.Message);
                errorT = e.Message;
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == System.Data.ConnectionState.Open) conn.Close();
                    conn.Dispose();
                }
            }

            return identifiant;
        }

        /// <summary>
        /// Updates only Title and lastModified of the statsMDB row whose compteur equals
        /// computer.counter; mdbId, mdbName and mdbRecordId stay as stored.
        /// </summary>
        public bool updateStatsMDBSQL(QuaviZo.sources.statsMDB computer, ref string errorT)
        {
            SqlConnection conn = null;
            bool saved = false;
            if (ok != 1)
            {
                return saved;
            }
            try
            {
                conn = new SqlConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();
                    // The SET list is fixed, so every call overwrites both columns.
                    string sql = "UPDATE statsMDB SET "
                        + "[Title]=@Title,[lastModified]=@lastModified"
                        + " WHERE (([compteur])=@counter);";

                    // lastModified is stamped with the local time of this call, not taken from
                    // computer.
                    DateTime ladatedujour = DateTime.Now;

                    SqlCommand cmd = new SqlCommand(sql);

                    // The row key comes from computer.counter, as read into that field by
                    // getStatsMDBSQL.
                    cmd.Parameters.Add("@counter", SqlDbType.NVarChar, 255).Value = computer.counter;
                    cmd.Parameters.Add("@lastModified", SqlDbType.DateTime).Value = ladatedujour;

                    // A null or empty Title clears the stored title to an empty string.
                    if ((computer.Title == null) || (computer.Title == ""))
                    {
                        cmd.Parameters.Add("@Title", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        cmd.Parameters.Add("@Title", SqlDbType.NVarChar, 4000).Value = computer.Title ?? "";
                    }

                    cmd.Connection = conn;
                    cmd.ExecuteNonQuery();

                    cmd.Dispose();

                    // true means the statement ran without an exception, not that a row matched.
                    saved = true;
                }
            }
            catch (Exception e)
            {
                AjouteDebugSQL("updateStatsMDBSQL error=" + e.Message);
                errorT = e.Message;
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == System.Data.ConnectionState.Open) conn.Close();
                    conn.Dispose();
                }
            }

            return saved;
        }

        /// <summary>
        /// Deletes the statsMDB row whose compteur equals id; statsMDBSub rows are not touched
        /// here.
        /// </summary>
        public bool deleteStatsMDBSQL(int id, ref string errorT)
        {
            SqlConnection conn = null;
            bool effaced = false;

            if (ok != 1)
            {
                return effaced;
            }
            try
            {
                conn = new SqlConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();
                    // With an id that matches no row, the DELETE removes nothing and still
                    // succeeds.
                    string sql = "DELETE FROM statsMDB WHERE ((statsMDB.compteur)=@id);";

                    SqlCommand cmd = new SqlCommand(sql);
                    cmd.Connection = conn;
                    cmd.Parameters.Add("@id", SqlDbType.Int).Value = id;

                    // The affected-row count is not checked.
                    cmd.ExecuteNonQuery();

                    cmd.Dispose();

                    // effaced is true whenever the statement ran, so a missing row still reports
                    // success.
                    effaced = true;
                }
            }
            catch (Exception e)
            {
                // Only errorT receives the exception message; nothing is passed to AjouteDebugSQL.
                errorT = e.Message;
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == System.Data.ConnectionState.Open) conn.Close();
                    conn.Dispose();
                }
            }

            return effaced;
        }

        /// <summary>
        /// Returns every statsMDBSub row when statsMDBId is 0, or only the rows whose statsMDBId
        /// column equals the argument.
        /// </summary>
        public List<QuaviZo.sources.statsMDBSub> getStatsMDBSubSQL(int statsMDBId, ref string errorT)
        {
            List<QuaviZo.sources.statsMDBSub> chaines = new List<QuaviZo.sources.statsMDBSub>();
            SqlConnection conn = null;
            if (ok != 1)
            {
                return chaines;
            }
            try
            {
                conn = new SqlConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();
                    string sql = "";
                    // As in getStatsMDBSQL, 0 is the "all rows" switch rather than a key value.
                    if (statsMDBId == 0)
                    {
                        sql = "SELECT * FROM statsMDBSub;";
                    }
                    else
                    {
                        sql = "SELECT * FROM statsMDBSub WHERE statsMDBSub.statsMDBId=@statsMDBId;";
                    }
                    SqlCommand cmd = new SqlCommand(sql);
                    cmd.Connection = conn;
                    if (statsMDBId != 0)
                    {
                        cmd.Parameters.Add("@statsMDBId", SqlDbType.Int).Value = statsMDBId;
                    }
                    // Columns are read by ordinal, so the mapping relies on the statsMDBSub column
                    // order: counter, statsMDBId, idComputer, startD, version.
                    SqlDataReader reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        QuaviZo.sources.statsMDBSub tvc = new QuaviZo.sources.statsMDBSub();
                        // A NULL column leaves the property at its default instead of failing the
                        // read.
                        if (!reader.IsDBNull(0)) tvc.counter = reader.GetInt32(0);
                        if (!reader.IsDBNull(1)) tvc.statsMDBId = reader.GetInt32(1);
                        if (!reader.IsDBNull(2)) tvc.idComputer = reader.GetInt32(2);
                        if (!reader.IsDBNull(3)) tvc.startD = reader.GetDateTime(3);
                        if (!reader.IsDBNull(4)) tvc.version = reader.GetInt32(4);

                        chaines.Add(tvc);
                    }
                    reader.Close();
                    reader.Dispose();
                    cmd.Dispose();
                }
            }
            catch (Exception e)
            {
                AjouteDebugSQL("getStatsMDBSubSQL error=" + e.Message);
                errorT = e.Message;
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == System.Data.ConnectionState.Open) conn.Close();
                    conn.Dispose();
                }
            }

            return chaines;
        }

        /// <summary>
        /// Inserts one statsMDBSub row and returns its new identity value, or 0 when ok is not 1 or
        /// the insert failed.
        /// </summary>
        public int insertStatsMDBSubSQL(QuaviZo.sources.statsMDBSub computer, ref string errorT)
        {
            SqlConnection conn = null;
            int identifiant = 0;
            if (ok != 1)
            {
                return 0;
            }
            try
            {
                conn = new SqlConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();
                    // counter is not inserted; compteur comes from the database and is read back
                    // after the insert.
                    string sql = "INSERT INTO statsMDBSub([statsMDBId],[idComputer],[startD],[version]) VALUES (@statsMDBId, @idComputer, @startD, @version);";

                    // startD is always the local time of this call; computer.startD is not used.
                    DateTime ladatedujour = DateTime.Now;

                    SqlCommand cmd = new SqlCommand(sql);
                    cmd.Parameters.Add("@statsMDBId", SqlDbType.Int).Value = computer.statsMDBId;
                    cmd.Parameters.Add("@idComputer", SqlDbType.Int).Value = computer.idComputer;
                    cmd.Parameters.Add("@startD", SqlDbType.DateTime).Value = ladatedujour;
                    cmd.Parameters.Add("@version", SqlDbType.Int).Value = computer.version;

                    cmd.Connection = conn;
                    cmd.ExecuteNonQuery();

                    // Reads back the new row's identity on the same connection, as the other
                    // insert methods do.
                    sql = "Select @@Identity";
                    cmd.CommandText = sql;
                    identifiant = Convert.ToInt32(cmd.ExecuteScalar());

                    cmd.Dispose();
                }
            }
            catch (Exception e)
            {
                AjouteDebugSQL("insertStatsMDBSubSQL error=" + e.Message);
                errorT = e.Message;
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == System.Data.ConnectionState.Open) conn.Close();
                    conn.Dispose();
                }
            }

            // 0 tells the caller that no row id was obtained.
            return identifiant;
        }
    }
}
