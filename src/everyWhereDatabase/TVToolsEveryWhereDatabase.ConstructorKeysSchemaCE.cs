/*
 * Holds the connection settings of the database layer and builds from them the one connection
 * string the query methods open their connections with. It also offers the company licence-key
 * lookup and the SQL Server CE schema upgrade. searchKey sends CE and SQL Server stores to their
 * own variants and queries the OleDb store itself, doing nothing there until ok is 1.
 * updateDatabaseDefinitionCE works on a connection the caller has already opened: it compares the
 * stored version with 20 and, on a lower or missing version, runs createTableCE and createFieldCE
 * for each table. Those two helpers first ask DoesTableExistCE and DoesFieldExistCE, so existing
 * tables and columns are left as they are and only the missing ones are added.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlServerCe;
using QuaviZo;

namespace everyWhereDatabase
{
    public partial class TVToolsEveryWhereDatabase
    {
        // the master class of the application: its debug log
        public masterTVTClass TVT;

        /// <summary>
        /// typeDB: 0 the Access mdb file dataSource opened through the OleDb provider, 1 the sdf
        /// file dataSource (SQL Server CE), 2 the SQL server dataSource (e.g. 127.0.0.1,1433).
        /// optionsNumber is the number of bufSX/bufVX pairs of mainOptions. Nothing is read until
        /// chargeOptions succeeds (it sets ok to 1).
        /// </summary>
        public TVToolsEveryWhereDatabase(masterTVTClass TVT, int typeDB, string dataSource, string provider, string databaseUser, string databasePassword, int optionsNumber)
        {
            this.TVT = TVT;
            this.typeDB = typeDB;
            this.dataSource = dataSource;
            this.provider = provider;
            this.databaseUser = databaseUser;
            this.databasePassword = databasePassword;
            this.optionsNumber = optionsNumber;
            // The guarded methods compare ok with 1 before touching the database; for example
            // searchKey returns "0" on its OleDb path while ok is still 0.
            ok = 0;
            // bufSX and bufVX are parallel arrays with one text/number pair per option;
            // optionsNumber 0 gives two empty arrays, and a negative count makes the array
            // creation throw.
            bufSX = new string[optionsNumber];
            bufVX = new int[optionsNumber];
            // Only the text slots need this loop, turning null into ""; new int[] is already
            // zero-filled.
            for (int i = 0; i < optionsNumber; i++)
            {
                bufSX[i] = "";
            }
            switch (typeDB)
            {
                case 1:
                    myConnectionString = "Data Source=" + dataSource + ";Password=" + databasePassword + ";";
                    break;
                case 2:
                    myConnectionString = "Data Source=" + dataSource + ";User ID=" + databaseUser + ";Password=" + databasePassword + ";";
                    break;
                default:
                    myConnectionString = "Provider=" + provider + ";Data Source=" + dataSource + ";User Id=" + databaseUser + ";Password=" + databasePassword + ";";
                    break;
            }
        }

        /// <summary>
        /// Forwards to the application's debug log; a null TVT makes this throw
        /// NullReferenceException.
        /// </summary>
        public void AjouteDebug(string mess)
        {
            TVT.AjouteDebug(mess);
        }

        /// <summary>
        /// The int in s, 0 when s is null, empty or not a number.
        /// </summary>
        public int myIntParse(string s)
        {
            int res = 0;
            if (s == null || s == "")
            {
                return 0;
            }
            // For example "12a" and "3000000000" (past Int32.MaxValue) both give 0, while " 42 "
            // gives 42.
            if (!Int32.TryParse(s.Trim(), out res))
            {
                return 0;
            }
            return res;
        }

        /// <summary>
        /// Would unpack a licence key into its seven values. No decoder is shipped: every key is
        /// refused (false, with the reason in errorT), so the callers keep their unlicensed
        /// defaults (e.g. 2 devices).
        /// </summary>
        public bool extraitMatru(string key, ref string var0, ref string var1, ref string var2, ref string var3, ref string var4, ref string var5, ref string var6, ref string errorT)
        {
            // The ref outputs var0 to var6 keep whatever the caller passed in; only errorT is
            // written.
            errorT = "extraitMatru: licence key refused";
            return false;
        }

        /// <summary>
        /// The licence key of the company (Companies.key), "0" when the company is not found.
        /// </summary>
        public string searchKey(int id, ref string errorT)
        {
            // Dispatch comes before the ok test below, so that test covers only the OleDb path.
            if (typeDB == 1)//SQLCE
            {
                return searchKeyCE(id, ref errorT);
            }//SQLCE
            else if (typeDB == 2)//SQL usual
            {
                return searchKeySQL(id, ref errorT);
            }//SQL usual

            // key stays "0" when ok is not 1, when no company matches, or when the query fails
            // before a row is read.
            string key = "0";
            OleDbConnection myConnection = null;

            if (ok != 1)
            {
                return key;
            }
            try
            {
                myConnection = new OleDbConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();

                    // OleDb binds ? placeholders by position, so the name "@id" is not matched
                    // against the query text; only the order of the Add calls counts.
                    string myQuery = "SELECT * FROM Companies WHERE ((Companies.companyID)=?);";
                    OleDbCommand selectCommand = new OleDbCommand(myQuery);
                    selectCommand.Parameters.Add("@id", OleDbType.Integer).Value = id;
                    selectCommand.Connection = myConnection;
                    // CommandBehavior.CloseConnection closes the connection together with the
                    // reader, and the finally block closes it only if it is still open.
                    OleDbDataReader myReader = selectCommand.ExecuteReader(CommandBehavior.CloseConnection);

                    // Only the first matching row is read; further rows with the same companyID
                    // are ignored.
                    if (myReader.Read())
                    {
                        key = myReader["key"].ToString();
                    }
                    myReader.Close();
                }
            }
            catch (Exception e)
            {
                // The method still returns normally with key "0", so errorT is the only sign of
                // the failure.
                errorT = (e.Message);
            }
            finally
            {
                // Runs on every path, including when Open threw, and Close is called only on a
                // connection that is still open.
                if ((myConnection != null) && (myConnection.State == ConnectionState.Open))
                    myConnection.Close();
            }

            return key;
        }

        /// <summary>
        /// The CE twin of updateDatabaseDefinitionSQL: when the version in databaseVersion is
        /// lower than 20 (or absent), writes 20 and creates the missing tables and columns. The
        /// connection must be open and is left open. Errors go to errorT and the debug log.
        /// </summary>
        public void updateDatabaseDefinitionCE(ref SqlCeConnection myConnection, ref string errorT)
        {
            try
            {
                // If databaseVersion itself is missing, this SELECT throws and the outer catch
                // records it, so no table step runs.
                string reqSQL = "SELECT * FROM databaseVersion;";
                SqlCeCommand myCommand1 = new SqlCeCommand(reqSQL);
                myCommand1.Connection = myConnection;

                int expectedVersiondatabaseVersion = 20; // same as updateDatabaseDefinitionSQL
                // A NULL version is read as 0, so it triggers the upgrade just like an old number.
                int currentVersiondatabaseVersion = 0;
                int changed = 0;

                // Only the first row is looked at, and column 1 is taken as the version; the
                // UPDATE below has no WHERE and writes 20 into every row.
                SqlCeDataReader myReader1 = myCommand1.ExecuteReader();
                if (myReader1.Read())
                {
                    if (!myReader1.IsDBNull(1)) { currentVersiondatabaseVersion = myReader1.GetInt32(1); }
                    // The reader and its command are released before the next command reuses the
                    // same connection.
                    myReader1.Close();
                    myReader1.Dispose();
                    myCommand1.Dispose();

                    // Example: a stored 18 is rewritten to 20 and sets changed, while a stored 20
                    // or 25 leaves changed at 0 and skips every table step.
                    if (currentVersiondatabaseVersion < expectedVersiondatabaseVersion)
                    {
                        reqSQL = "UPDATE databaseVersion SET databaseVersion.[version]=?;";
                        myCommand1 = new SqlCeCommand(reqSQL);
                        myCommand1.Connection = myConnection;
                        myCommand1.Parameters.Add("@version", SqlDbType.Int).Value = expectedVersiondatabaseVersion;
                        myCommand1.ExecuteNonQuery();
                        myCommand1.Dispose();
                        changed = 1;
                    }
                }
                else
                {
                    myReader1.Close();
                    myReader1.Dispose();
                    myCommand1.Dispose();

                    // An empty databaseVersion table gets one row holding 20, and the schema steps
                    // then run as they do for an old version.
                    reqSQL = "INSERT INTO databaseVersion([version]) VALUES (?);";
                    myCommand1 = new SqlCeCommand(reqSQL);
                    myCommand1.Parameters.Add("@version", SqlDbType.Int).Value = expectedVersiondatabaseVersion;
                    myCommand1.Connection = myConnection;
                    myCommand1.ExecuteNonQuery();
                    myCommand1.Dispose();
                    changed = 1;
                }

                // Both paths above set changed, so the steps below are skipped only when the
                // stored version is already 20 or more.
                if (changed == 1)
                {
                    AjouteDebugSQL("updateDatabaseDefinitionCE");

                    // createTableCE has no try of its own: a failure there jumps to the outer
                    // catch and stops every later table. A failing createFieldCE only records
                    // errorT, and the next column is still tried. For a new Customers table, the
                    // order of these calls gives the physical column order compteur, Title …
                    // kodiLanguage, 0 to 23, which is the order getCustomerListSQL maps by
                    // ordinal.
                    createTableCE(ref myConnection, "Customers", "compteur");
                    // Each failing column overwrites errorT, so after the run it holds only the
                    // last column error.
                    createFieldCE(ref myConnection, "Customers", "Title", "INT", ref errorT);
                    createFieldCE(ref myConnection, "Customers", "FirstName", "NVARCHAR(255)", ref errorT);
                    createFieldCE(ref myConnection, "Customers", "LastName", "NVARCHAR(255)", ref errorT);
                    createFieldCE(ref myConnection, "Customers", "Address1", "NVARCHAR(255)", ref errorT);
                    createFieldCE(ref myConnection, "Customers", "Address2", "NVARCHAR(255)", ref errorT);
                    createFieldCE(ref myConnection, "Customers", "Town", "NVARCHAR(255)", ref errorT);
                    createFieldCE(ref myConnection, "Customers", "ZIP", "NVARCHAR(255)", ref errorT);
                    createFieldCE(ref myConnection, "Customers", "State", "NVARCHAR(255)", ref errorT);
                    createFieldCE(ref myConnection, "Customers", "Country", "INT", ref errorT);
                    createFieldCE(ref myConnection, "Customers", "Language", "INT", ref errorT);
                    createFieldCE(ref myConnection, "Customers", "Location", "INT", ref errorT);
                    createFieldCE(ref myConnection, "Customers", "Tariff", "INT", ref errorT);
                    createFieldCE(ref myConnection, "Customers", "Status", "INT", ref errorT);
                    createFieldCE(ref myConnection, "Customers", "PIN", "NVARCHAR(255)", ref errorT);
                    createFieldCE(ref myConnection, "Customers", "RightStart", "DATETIME", ref errorT);
                    createFieldCE(ref myConnection, "Customers", "RightEnd", "DATETIME", ref errorT);
                    createFieldCE(ref myConnection, "Customers", "LocationName", "NVARCHAR(255)", ref errorT);
                    createFieldCE(ref myConnection, "Customers", "TariffName", "NVARCHAR(255)", ref errorT);
                    createFieldCE(ref myConnection, "Customers", "customerGroup", "INT", ref errorT);
                    createFieldCE(ref myConnection, "Customers", "customerGroupName", "NVARCHAR(255)", ref errorT);
                    createFieldCE(ref myConnection, "Customers", "company", "INT", ref errorT);
                    createFieldCE(ref myConnection, "Customers", "companyName", "NVARCHAR(255)", ref errorT);
                    createFieldCE(ref myConnection, "Customers", "kodiLanguage", "INT", ref errorT);

                    createTableCE(ref myConnection, "MediasI", "compteur");
                    createFieldCE(ref myConnection, "MediasI", "idTVT", "INT", ref errorT);
                    createFieldCE(ref myConnection, "MediasI", "Title", "NVARCHAR(255)", ref errorT);
                    createFieldCE(ref myConnection, "MediasI", "filename", "NVARCHAR(255)", ref errorT);
                    createFieldCE(ref myConnection, "MediasI", "startD", "DATETIME", ref errorT);
                    createFieldCE(ref myConnection, "MediasI", "endD", "DATETIME", ref errorT);
                    createFieldCE(ref myConnection, "MediasI", "maxCount", "INT", ref errorT);
                    createFieldCE(ref myConnection, "MediasI", "param1", "NVARCHAR(4000)", ref errorT);
                    createFieldCE(ref myConnection, "MediasI", "param2", "NVARCHAR(4000)", ref errorT);
                    createFieldCE(ref myConnection, "MediasI", "param3", "NVARCHAR(4000)", ref errorT);
                    createFieldCE(ref myConnection, "MediasI", "param4", "NVARCHAR(4000)", ref errorT);

                    createTableCE(ref myConnection, "subMediasI", "compteur");
                    createFieldCE(ref myConnection, "subMediasI", "idMediasI", "INT", ref errorT);
                    createFieldCE(ref myConnection, "subMediasI", "idComputer", "INT", ref errorT);
                    createFieldCE(ref myConnection, "subMediasI", "startD", "DATETIME", ref errorT);
                    createFieldCE(ref myConnection, "subMediasI", "endD", "DATETIME", ref errorT);
                    createFieldCE(ref myConnection, "subMediasI", "maxCount", "INT", ref errorT);
                    createFieldCE(ref myConnection, "subMediasI", "curCount", "INT", ref errorT);
                    createFieldCE(ref myConnection, "subMediasI", "param1", "NVARCHAR(4000)", ref errorT);
                    createFieldCE(ref myConnection, "subMediasI", "param2", "NVARCHAR(4000)", ref errorT);
                    createFieldCE(ref myConnection, "subMediasI", "param3", "NVARCHAR(4000)", ref errorT);
                    createFieldCE(ref myConnection, "subMediasI", "param4", "NVARCHAR(4000)", ref errorT);

                    // With compteur first, a new statsMDB table has columns 0 to 5 in the order
                    // getStatsMDBSQL maps them onto the statsMDB class.
                    createTableCE(ref myConnection, "statsMDB", "compteur");
                    createFieldCE(ref myConnection, "statsMDB", "mdbId", "INT", ref errorT);
                    createFieldCE(ref myConnection, "statsMDB", "mdbName", "NVARCHAR(512)", ref errorT);
                    createFieldCE(ref myConnection, "statsMDB", "mdbRecordId", "INT", ref errorT);
                    createFieldCE(ref myConnection, "statsMDB", "Title", "NVARCHAR(4000)", ref errorT);
                    createFieldCE(ref myConnection, "statsMDB", "lastModified", "DATETIME", ref errorT);

                    // A new statsMDBSub table gets columns 0 to 4, the order getStatsMDBSubSQL
                    // reads: compteur, statsMDBId, idComputer, startD, version.
                    createTableCE(ref myConnection, "statsMDBSub", "compteur");
                    createFieldCE(ref myConnection, "statsMDBSub", "statsMDBId", "INT", ref errorT);
                    createFieldCE(ref myConnection, "statsMDBSub", "idComputer", "INT", ref errorT);
                    createFieldCE(ref myConnection, "statsMDBSub", "startD", "DATETIME", ref errorT);
                    createFieldCE(ref myConnection, "statsMDBSub", "version", "INT", ref errorT);

                    createTableCE(ref myConnection, "Besat", "compteur");
                    createFieldCE(ref myConnection, "Besat", "idMEI", "INT", ref errorT);
                    createFieldCE(ref myConnection, "Besat", "idSEI", "INT", ref errorT);
                    createFieldCE(ref myConnection, "Besat", "nbreP", "INT", ref errorT);
                    createFieldCE(ref myConnection, "Besat", "nbreR", "INT", ref errorT);

                    createTableCE(ref myConnection, "BesatLogs", "compteur");
                    createFieldCE(ref myConnection, "BesatLogs", "idMEI", "INT", ref errorT);
                    createFieldCE(ref myConnection, "BesatLogs", "idSEI", "INT", ref errorT);
                    createFieldCE(ref myConnection, "BesatLogs", "dateDiff", "DATETIME", ref errorT);
                    createFieldCE(ref myConnection, "BesatLogs", "mode", "INT", ref errorT);

                    createTableCE(ref myConnection, "MapBox", "compteur");
                    createFieldCE(ref myConnection, "MapBox", "type", "INT", ref errorT);
                    createFieldCE(ref myConnection, "MapBox", "param1", "NVARCHAR(4000)", ref errorT);
                    createFieldCE(ref myConnection, "MapBox", "param2", "NVARCHAR(4000)", ref errorT);
                    createFieldCE(ref myConnection, "MapBox", "param3", "NVARCHAR(4000)", ref errorT);
                    createFieldCE(ref myConnection, "MapBox", "param4", "NVARCHAR(4000)", ref errorT);
                    createFieldCE(ref myConnection, "MapBox", "asked", "DATETIME", ref errorT);
                    createFieldCE(ref myConnection, "MapBox", "last", "DATETIME", ref errorT);

                    createTableCE(ref myConnection, "MapBoxMT", "compteur");
                    createFieldCE(ref myConnection, "MapBoxMT", "type", "INT", ref errorT);
                    createFieldCE(ref myConnection, "MapBoxMT", "param1", "NVARCHAR(4000)", ref errorT);
                    createFieldCE(ref myConnection, "MapBoxMT", "param2", "NVARCHAR(4000)", ref errorT);
                    createFieldCE(ref myConnection, "MapBoxMT", "param3", "NVARCHAR(4000)", ref errorT);
                    createFieldCE(ref myConnection, "MapBoxMT", "param4", "NVARCHAR(4000)", ref errorT);
                    createFieldCE(ref myConnection, "MapBoxMT", "asked", "DATETIME", ref errorT);
                    createFieldCE(ref myConnection, "MapBoxMT", "last", "DATETIME", ref errorT);
                    createFieldCE(ref myConnection, "MapBoxMT", "authorized", "INT", ref errorT);
                    createFieldCE(ref myConnection, "MapBoxMT", "refreshEvery", "INT", ref errorT);
                    createFieldCE(ref myConnection, "MapBoxMT", "maxCallsPerDay", "INT", ref errorT);
                    createFieldCE(ref myConnection, "MapBoxMT", "iparam1", "INT", ref errorT);
                    createFieldCE(ref myConnection, "MapBoxMT", "iparam2", "INT", ref errorT);
                    createFieldCE(ref myConnection, "MapBoxMT", "iparam3", "INT", ref errorT);
                    createFieldCE(ref myConnection, "MapBoxMT", "iparam4", "INT", ref errorT);

                    createTableCE(ref myConnection, "MediasInfo", "compteur");
                    createFieldCE(ref myConnection, "MediasInfo", "idTVT", "INT", ref errorT);
                    createFieldCE(ref myConnection, "MediasInfo", "Title", "NVARCHAR(255)", ref errorT);
                    createFieldCE(ref myConnection, "MediasInfo", "filename", "NVARCHAR(255)", ref errorT);
                    createFieldCE(ref myConnection, "MediasInfo", "startD", "DATETIME", ref errorT);
                    createFieldCE(ref myConnection, "MediasInfo", "endD", "DATETIME", ref errorT);
                    createFieldCE(ref myConnection, "MediasInfo", "maxCount", "INT", ref errorT);
                    createFieldCE(ref myConnection, "MediasInfo", "param1", "NVARCHAR(4000)", ref errorT);
                    createFieldCE(ref myConnection, "MediasInfo", "param2", "NVARCHAR(4000)", ref errorT);
                    createFieldCE(ref myConnection, "MediasInfo", "param3", "NVARCHAR(4000)", ref errorT);
                    createFieldCE(ref myConnection, "MediasInfo", "param4", "NVARCHAR(4000)", ref errorT);

                    // A new statsDiffs table gets its columns in the field order of the statsDiffs
                    // class: key, diffId, mdbId, mdbType, lastModified.
                    createTableCE(ref myConnection, "statsDiffs", "compteur");
                    createFieldCE(ref myConnection, "statsDiffs", "diffId", "INT", ref errorT);
                    createFieldCE(ref myConnection, "statsDiffs", "mdbId", "INT", ref errorT);
                    createFieldCE(ref myConnection, "statsDiffs", "mdbType", "INT", ref errorT);
                    createFieldCE(ref myConnection, "statsDiffs", "lastModified", "DATETIME", ref errorT);

                    // the indexes are made with the table (CE has no IF NOT EXISTS)
                    bool newTokens = !DoesTableExistCE(ref myConnection, "RefreshTokens");
                    // newTokens must be taken before this call, since afterwards the table always
                    // exists and the test could no longer tell a new table. This table's key is
                    // named id rather than compteur.
                    createTableCE(ref myConnection, "RefreshTokens", "id");
                    createFieldCE(ref myConnection, "RefreshTokens", "token", "NVARCHAR(255)", ref errorT);
                    createFieldCE(ref myConnection, "RefreshTokens", "user_id", "INT", ref errorT);
                    createFieldCE(ref myConnection, "RefreshTokens", "username", "NVARCHAR(255)", ref errorT);
                    createFieldCE(ref myConnection, "RefreshTokens", "issued_at", "DATETIME", ref errorT);
                    createFieldCE(ref myConnection, "RefreshTokens", "expires_at", "DATETIME", ref errorT);
                    createFieldCE(ref myConnection, "RefreshTokens", "is_revoked", "BIT", ref errorT);
                    createFieldCE(ref myConnection, "RefreshTokens", "device_info", "NVARCHAR(1000)", ref errorT);
                    createFieldCE(ref myConnection, "RefreshTokens", "ip_address", "NVARCHAR(50)", ref errorT);
                    createFieldCE(ref myConnection, "RefreshTokens", "jwt_id", "NVARCHAR(255)", ref errorT);
                    if (newTokens)
                    {
                        // The unique index on token makes a second row with the same token fail to
                        // insert; the other three index user_id, expires_at and jwt_id.
                        string[] indexes = new string[] {
                            "CREATE UNIQUE INDEX IX_RefreshTokens_Token ON RefreshTokens(token);",
                            "CREATE INDEX IX_RefreshTokens_UserId ON RefreshTokens(user_id);",
                            "CREATE INDEX IX_RefreshTokens_ExpiresAt ON RefreshTokens(expires_at);",
                            "CREATE INDEX IX_RefreshTokens_JwtId ON RefreshTokens(jwt_id);" };
                        // An index statement that throws leaves the remaining ones unrun and goes
                        // to the outer catch.
                        foreach (string indexToken in indexes)
                        {
                            SqlCeCommand cmdIndex = new SqlCeCommand(indexToken, myConnection);
                            cmdIndex.ExecuteNonQuery();
                            cmdIndex.Dispose();
                        }
                    }
                }
            }
            catch (Exception e) { AjouteDebugSQL("updateDatabaseDefinitionCE error=" + e.Message); errorT = e.Message; }
        }

        /// <summary>
        /// Asks the connection's schema rather than querying the table, so a missing table gives
        /// false instead of an exception. The third Tables restriction is the table name, and the
        /// nulls leave catalog and schema unfiltered.
        /// </summary>
        public bool DoesTableExistCE(ref SqlCeConnection myConnection, string tblName)
        {
            string[] restrictions = new string[] { null, null, tblName };
            DataTable dt = myConnection.GetSchema("Tables", restrictions);
            bool ret = (dt.Rows.Count != 0);
            dt.Dispose();
            return ret;
        }

        /// <summary>
        /// Unlike DoesTableExistCE, this queries the table itself, so a missing table makes Fill
        /// throw; createFieldCE catches that into errorT.
        /// </summary>
        public bool DoesFieldExistCE(ref SqlCeConnection myConnection, string tblName, string fldName)
        {
            DataTable dtm = new DataTable();
            // TOP 1 loads at most one row; Fill still builds the column list from the result
            // schema, so an empty table also reports its columns.
            string myCmd = "Select TOP 1 * from " + tblName;
            SqlCeDataAdapter da = new SqlCeDataAdapter(myCmd, myConnection);
            da.Fill(dtm);
            // The DataColumnCollection name lookup is case-insensitive when no exact match exists,
            // so "zip" would find a column named "ZIP".
            bool ret = (dtm.Columns.IndexOf(fldName) != -1);
            dtm.Dispose();
            return ret;
        }

        /// <summary>
        /// Creates a table holding only its identity primary key named indexName; every other
        /// column comes later through createFieldCE.
        /// </summary>
        public void createTableCE(ref SqlCeConnection myConnection, string tableName, string indexName)
        {
            if (!DoesTableExistCE(ref myConnection, tableName))
            {
                // For example ("RefreshTokens", "id") runs CREATE TABLE RefreshTokens ([id]
                // INTEGER IDENTITY(1,1) PRIMARY KEY), so keys start at 1 and grow by 1.
                string myCmd = "CREATE TABLE " + tableName + " ([" + indexName + "] INTEGER IDENTITY(1,1) PRIMARY KEY);";
                SqlCeCommand cmdSel = new SqlCeCommand(myCmd);
                cmdSel.Connection = myConnection;
                cmdSel.ExecuteNonQuery();
                cmdSel.Dispose();
            }
        }

        /// <summary>
        /// Adds one column unless a column of that name already exists; unlike createTableCE, it
        /// catches its own errors.
        /// </summary>
        public void createFieldCE(ref SqlCeConnection myConnection, string tableName, string fieldName, string fieldType, ref string errorT)
        {
            try
            {
                if (!DoesFieldExistCE(ref myConnection, tableName, fieldName))
                {
                    // For example ("statsDiffs", "mdbType", "INT") runs ALTER TABLE statsDiffs ADD
                    // [mdbType] INT; the column is nullable, so existing rows get NULL in it.
                    string myCmd = "ALTER TABLE " + tableName + " ADD [" + fieldName + "] " + fieldType + ";";
                    SqlCeCommand cmdSel = new SqlCeCommand(myCmd);
                    cmdSel.Connection = myConnection;
                    cmdSel.ExecuteNonQuery();
                    cmdSel.Dispose();
                }
            }
            catch (Exception e)
            {
                // The error is not rethrown, so updateDatabaseDefinitionCE goes on to its next
                // column.
                errorT = e.Message;
                AjouteDebugSQL("createFieldCE error:" + errorT);
            }
        }
    }
}
