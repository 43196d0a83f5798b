/*
 * Upgrades a SQL Server schema and runs company and device operations against a SQL Server Compact
 * database, all inside one partial class. updateDatabaseDefinitionSQL uses a caller-supplied open
 * SqlConnection, while every CE method opens, uses and disposes its own SqlCeConnection built from
 * myConnectionString. chargeOptionsCE must run first, because it is the only place that sets ok to
 * 1, and every other CE method returns a fixed failure value until then. Failures are not thrown
 * to callers: each method catches the exception, writes its message into the ref error string and
 * returns its default value. insertPlayerPCCE ties the parts together: it reads the company key,
 * takes a device limit from it, and adds rows to Computers only while the count of devices of that
 * type stays below the limit.
 */
using System;

using System.Security.Cryptography;

using System.Timers;

using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Web.Security;






using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.SqlServerCe;




using System.IO.Compression;


using System.ServiceProcess;



using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;



namespace everyWhereDatabase
{
    public partial class TVToolsEveryWhereDatabase
    {
        
        /// <summary>
        /// Compares the single row of databaseVersion with expectedVersiondatabaseVersion, and when
        /// the stored value is lower or absent, writes the new version and replays the whole table,
        /// column and index list below. The connection must already be open, and it is left open
        /// for the caller. Errors are logged through AjouteDebugSQL and stored in errorT rather
        /// than thrown.
        /// </summary>
        public void updateDatabaseDefinitionSQL(ref SqlConnection myConnection, ref string errorT) // 14/11/2020 renvoyer myConnection pour utilisation en // !!! 
        {
            try
            {
                string reqSQL="SELECT * FROM databaseVersion;";
                SqlCommand myCommand1 =new SqlCommand(reqSQL);
                myCommand1.Connection=myConnection;

                // Raising this number is what makes the definition list run again. For example, if
                // the stored version is 19 and this is 20, the row becomes 20 and every create
                // call below runs once. If the stored version is already 20, nothing below runs.
                int expectedVersiondatabaseVersion=20; // augmenter de 1 a chaque nouvelle table
                int currentVersiondatabaseVersion=0;
                // Set to 1 on both the upgrade path and the empty-table path, so either one leads
                // into the definition block.
                int changed=0; // indique si les tables changent

                SqlDataReader myReader1 = myCommand1.ExecuteReader();
                if (myReader1.Read())
                {
                    string versionDBStr=myReader1["version"].ToString();
                    // Reads the second column of SELECT * by position, not the version column by
                    // name. A NULL leaves the current version at 0, which is always below the
                    // expected value and forces an upgrade.
                    if (!myReader1.IsDBNull(1)) {currentVersiondatabaseVersion=myReader1.GetInt32(1);}
                    
                    // The reader is closed before any new command runs on the same connection,
                    // because a SqlConnection without multiple active result sets accepts only one
                    // open reader at a time.
                    myReader1.Close();
                    myReader1.Dispose();
                    myCommand1.Dispose();
                    
                    if (currentVersiondatabaseVersion<expectedVersiondatabaseVersion)
                    {
                        // There is no WHERE clause, so every row in databaseVersion receives the
                        // new value. The code assumes the table holds one row.
                        reqSQL="UPDATE databaseVersion SET databaseVersion.[version]=@version;";
                        myCommand1=new SqlCommand(reqSQL);
                        myCommand1.Connection=myConnection;
                        myCommand1.Parameters.Add ("@version", SqlDbType.Int).Value = expectedVersiondatabaseVersion;
                        myCommand1.ExecuteNonQuery();
                        myCommand1.Dispose();
                        changed=1;
                    }
                } // end of data
                else
                {
                    // No row means the table is empty, so a first row is inserted with the
                    // expected version instead of being updated.
                    myReader1.Close();
                    myReader1.Dispose();
                    myCommand1.Dispose();
                    
                    reqSQL="INSERT INTO databaseVersion([version]) VALUES (@version);";
                    myCommand1 =new SqlCommand(reqSQL);
                    myCommand1.Parameters.Add ("@version", SqlDbType.Int).Value = expectedVersiondatabaseVersion;
                    myCommand1.Connection=myConnection;
                    myCommand1.ExecuteNonQuery();
                    myCommand1.Dispose();
                    changed=1;
                }
                // The full list is replayed on every version bump, not only the newest entries. To
                // add a column, append a createFieldSQL call in the right table group and raise
                // expectedVersiondatabaseVersion by one; otherwise the new call never runs on
                // databases that are already current.
                if (changed==1)  // definition des tables par defauts
                {
                    AjouteDebugSQL("updateDatabaseDefinitionSQL");

                    // The third argument names the key column passed to createTableSQL. Every
                    // table here uses compteur except RefreshTokens, which uses id.
                    createTableSQL(ref myConnection,"Customers","compteur");
                    createFieldSQL(ref myConnection,"Customers","Title","INT",ref errorT);
                    createFieldSQL(ref myConnection,"Customers","FirstName","NVARCHAR(255)",ref errorT);
                    createFieldSQL(ref myConnection,"Customers","LastName","NVARCHAR(255)",ref errorT);
                    createFieldSQL(ref myConnection,"Customers","Address1","NVARCHAR(255)",ref errorT);
                    createFieldSQL(ref myConnection,"Customers","Address2","NVARCHAR(255)",ref errorT);
                    createFieldSQL(ref myConnection,"Customers","Town","NVARCHAR(255)",ref errorT);
                    createFieldSQL(ref myConnection,"Customers","ZIP","NVARCHAR(255)",ref errorT);
                    createFieldSQL(ref myConnection,"Customers","State","NVARCHAR(255)",ref errorT);
                    createFieldSQL(ref myConnection,"Customers","Country","INT",ref errorT);
                    createFieldSQL(ref myConnection,"Customers","Language","INT",ref errorT);
                    createFieldSQL(ref myConnection,"Customers","Location","INT",ref errorT);
                    createFieldSQL(ref myConnection,"Customers","Tariff","INT",ref errorT);
                    createFieldSQL(ref myConnection,"Customers","Status","INT",ref errorT);
                    createFieldSQL(ref myConnection,"Customers","PIN","NVARCHAR(255)",ref errorT);
                    createFieldSQL(ref myConnection,"Customers","RightStart","DATETIME",ref errorT);
                    createFieldSQL(ref myConnection,"Customers","RightEnd","DATETIME",ref errorT);

                    // V8 14/10/2020
                    createFieldSQL(ref myConnection,"Customers","LocationName","NVARCHAR(255)",ref errorT);
                    createFieldSQL(ref myConnection,"Customers","TariffName","NVARCHAR(255)",ref errorT);

                    // !!! V9 23/11/2020
                    createFieldSQL(ref myConnection,"Customers","customerGroup","INT",ref errorT);
                    createFieldSQL(ref myConnection,"Customers","customerGroupName","NVARCHAR(255)",ref errorT);
                    createFieldSQL(ref myConnection,"Customers","company","INT",ref errorT);
                    createFieldSQL(ref myConnection,"Customers","companyName","NVARCHAR(255)",ref errorT);
                    createFieldSQL(ref myConnection,"Customers","kodiLanguage","INT",ref errorT);

                    // MediasI and MediasInfo below receive identical column lists. A change meant
                    // for both tables has to be made in both groups.
                    createTableSQL(ref myConnection,"MediasI","compteur");
                    createFieldSQL(ref myConnection,"MediasI","idTVT","INT",ref errorT); // obsolete !!! car la method MediaType ne fonctionne pas encore
                    createFieldSQL(ref myConnection,"MediasI","Title","NVARCHAR(255)",ref errorT);
                    createFieldSQL(ref myConnection,"MediasI","filename","NVARCHAR(255)",ref errorT);
                    createFieldSQL(ref myConnection,"MediasI","startD","DATETIME",ref errorT);
                    createFieldSQL(ref myConnection,"MediasI","endD","DATETIME",ref errorT);
                    createFieldSQL(ref myConnection,"MediasI","maxCount","INT",ref errorT);
                    createFieldSQL(ref myConnection,"MediasI","param1","NVARCHAR(4000)",ref errorT);
                    createFieldSQL(ref myConnection,"MediasI","param2","NVARCHAR(4000)",ref errorT);
                    createFieldSQL(ref myConnection,"MediasI","param3","NVARCHAR(4000)",ref errorT);
                    createFieldSQL(ref myConnection,"MediasI","param4","NVARCHAR(4000)",ref errorT);


                    // idMediasI and idComputer hold row numbers from other tables. No constraint
                    // is declared for them here, so their consistency depends on the code that
                    // writes them.
                    createTableSQL(ref myConnection,"subMediasI","compteur");
                    createFieldSQL(ref myConnection,"subMediasI","idMediasI","INT",ref errorT);
                    createFieldSQL(ref myConnection,"subMediasI","idComputer","INT",ref errorT);
                    createFieldSQL(ref myConnection,"subMediasI","startD","DATETIME",ref errorT);
                    createFieldSQL(ref myConnection,"subMediasI","endD","DATETIME",ref errorT);
                    createFieldSQL(ref myConnection,"subMediasI","maxCount","INT",ref errorT);
                    createFieldSQL(ref myConnection,"subMediasI","curCount","INT",ref errorT);
                    createFieldSQL(ref myConnection,"subMediasI","param1","NVARCHAR(4000)",ref errorT);
                    createFieldSQL(ref myConnection,"subMediasI","param2","NVARCHAR(4000)",ref errorT);
                    createFieldSQL(ref myConnection,"subMediasI","param3","NVARCHAR(4000)",ref errorT);
                    createFieldSQL(ref myConnection,"subMediasI","param4","NVARCHAR(4000)",ref errorT);

                    // table statsMDB
                    createTableSQL(ref myConnection,"statsMDB","compteur");
                    createFieldSQL(ref myConnection,"statsMDB","mdbId","INT",ref errorT);
                    createFieldSQL(ref myConnection,"statsMDB","mdbName","NVARCHAR(512)",ref errorT);
                    createFieldSQL(ref myConnection,"statsMDB","mdbRecordId","INT",ref errorT);
                    createFieldSQL(ref myConnection,"statsMDB","Title","NVARCHAR(4000)",ref errorT);
                    createFieldSQL(ref myConnection,"statsMDB","lastModified","DATETIME",ref errorT);

                    // table statsMDBSub
                    createTableSQL(ref myConnection,"statsMDBSub","compteur");
                    createFieldSQL(ref myConnection,"statsMDBSub","statsMDBId","INT",ref errorT);
                    createFieldSQL(ref myConnection,"statsMDBSub","idComputer","INT",ref errorT);
                    createFieldSQL(ref myConnection,"statsMDBSub","startD","DATETIME",ref errorT);
                    createFieldSQL(ref myConnection,"statsMDBSub","version","INT",ref errorT);

                    // table Besat
                    createTableSQL(ref myConnection,"Besat","compteur");
                    createFieldSQL(ref myConnection,"Besat","idMEI","INT",ref errorT);
                    createFieldSQL(ref myConnection,"Besat","idSEI","INT",ref errorT);
                    createFieldSQL(ref myConnection,"Besat","nbreP","INT",ref errorT);
                    createFieldSQL(ref myConnection,"Besat","nbreR","INT",ref errorT);

                    // table Besat Logs
                    createTableSQL(ref myConnection,"BesatLogs","compteur");
                    createFieldSQL(ref myConnection,"BesatLogs","idMEI","INT",ref errorT);
                    createFieldSQL(ref myConnection,"BesatLogs","idSEI","INT",ref errorT);
                    createFieldSQL(ref myConnection,"BesatLogs","dateDiff","DATETIME",ref errorT);
                    createFieldSQL(ref myConnection,"BesatLogs","mode","INT",ref errorT);

                    // table for mapbox geocoing caching queries (address --> long lat)
                    createTableSQL(ref myConnection,"MapBox","compteur");
                    // type is the only integer column in MapBox. The rest are four free text
                    // parameters and two timestamps.
                    createFieldSQL(ref myConnection,"MapBox","type","INT",ref errorT);
                    createFieldSQL(ref myConnection,"MapBox","param1","NVARCHAR(4000)",ref errorT);
                    createFieldSQL(ref myConnection,"MapBox","param2","NVARCHAR(4000)",ref errorT);
                    createFieldSQL(ref myConnection,"MapBox","param3","NVARCHAR(4000)",ref errorT);
                    createFieldSQL(ref myConnection,"MapBox","param4","NVARCHAR(4000)",ref errorT);
                    createFieldSQL(ref myConnection,"MapBox","asked","DATETIME",ref errorT);
                    createFieldSQL(ref myConnection,"MapBox","last","DATETIME",ref errorT);
                    
                    
                    // table for mapbox multi requests
                    createTableSQL(ref myConnection,"MapBoxMT","compteur");
                    createFieldSQL(ref myConnection,"MapBoxMT","type","INT",ref errorT); // 0: ruby  1:python 2:c++
                    createFieldSQL(ref myConnection,"MapBoxMT","param1","NVARCHAR(4000)",ref errorT);
                    createFieldSQL(ref myConnection,"MapBoxMT","param2","NVARCHAR(4000)",ref errorT);
                    createFieldSQL(ref myConnection,"MapBoxMT","param3","NVARCHAR(4000)",ref errorT);
                    createFieldSQL(ref myConnection,"MapBoxMT","param4","NVARCHAR(4000)",ref errorT);
                    createFieldSQL(ref myConnection,"MapBoxMT","asked","DATETIME",ref errorT);
                    createFieldSQL(ref myConnection,"MapBoxMT","last","DATETIME",ref errorT);
                    createFieldSQL(ref myConnection,"MapBoxMT","authorized","INT",ref errorT); // 0 not sure  1 authorized 2:unauthorized
                    createFieldSQL(ref myConnection,"MapBoxMT","refreshEvery","INT",ref errorT);  // min 30 min
                    createFieldSQL(ref myConnection,"MapBoxMT","maxCallsPerDay","INT",ref errorT);  // on est pas obligé de relire toutes les adresses !!!!
                    createFieldSQL(ref myConnection,"MapBoxMT","iparam1","INT",ref errorT);          // -1:unset 0:OK   code d'erreur for various purpose
                    createFieldSQL(ref myConnection,"MapBoxMT","iparam2","INT",ref errorT);
                    createFieldSQL(ref myConnection,"MapBoxMT","iparam3","INT",ref errorT);
                    createFieldSQL(ref myConnection,"MapBoxMT","iparam4","INT",ref errorT);


                    createTableSQL(ref myConnection,"MediasInfo","compteur");
                    createFieldSQL(ref myConnection,"MediasInfo","idTVT","INT",ref errorT); // obsolete !!! car la method MediaType ne fonctionne pas encore
                    createFieldSQL(ref myConnection,"MediasInfo","Title","NVARCHAR(255)",ref errorT);
                    createFieldSQL(ref myConnection,"MediasInfo","filename","NVARCHAR(255)",ref errorT);
                    createFieldSQL(ref myConnection,"MediasInfo","startD","DATETIME",ref errorT);
                    createFieldSQL(ref myConnection,"MediasInfo","endD","DATETIME",ref errorT);
                    createFieldSQL(ref myConnection,"MediasInfo","maxCount","INT",ref errorT);
                    createFieldSQL(ref myConnection,"MediasInfo","param1","NVARCHAR(4000)",ref errorT);
                    createFieldSQL(ref myConnection,"MediasInfo","param2","NVARCHAR(4000)",ref errorT);
                    createFieldSQL(ref myConnection,"MediasInfo","param3","NVARCHAR(4000)",ref errorT);
                    createFieldSQL(ref myConnection,"MediasInfo","param4","NVARCHAR(4000)",ref errorT);

                    
                    // table statsDiffs suite à extraction stats
                    createTableSQL(ref myConnection,"statsDiffs","compteur");
                    createFieldSQL(ref myConnection,"statsDiffs","diffId","INT",ref errorT);
                    createFieldSQL(ref myConnection,"statsDiffs","mdbId","INT",ref errorT);
                    createFieldSQL(ref myConnection,"statsDiffs","mdbType","INT",ref errorT);
                    createFieldSQL(ref myConnection,"statsDiffs","lastModified","DATETIME",ref errorT);

                    // --- REFRESH TOKEN TABLE ---
                    // Crée la table si elle n'existe pas
                    createTableSQL(ref myConnection, "RefreshTokens", "id");
                    createFieldSQL(ref myConnection, "RefreshTokens", "token", "NVARCHAR(255)", ref errorT);
                    createFieldSQL(ref myConnection, "RefreshTokens", "user_id", "INT", ref errorT);
                    createFieldSQL(ref myConnection, "RefreshTokens", "username", "NVARCHAR(255)", ref errorT);
                    createFieldSQL(ref myConnection, "RefreshTokens", "issued_at", "DATETIME", ref errorT);
                    createFieldSQL(ref myConnection, "RefreshTokens", "expires_at", "DATETIME", ref errorT);
                    createFieldSQL(ref myConnection, "RefreshTokens", "is_revoked", "BIT", ref errorT);
                    createFieldSQL(ref myConnection, "RefreshTokens", "device_info", "NVARCHAR(1000)", ref errorT);
                    createFieldSQL(ref myConnection, "RefreshTokens", "ip_address", "NVARCHAR(50)", ref errorT);
                    createFieldSQL(ref myConnection, "RefreshTokens", "jwt_id", "NVARCHAR(255)", ref errorT);

                    // Évite les doublons sur le token
                    string indexToken = "IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name = 'IX_RefreshTokens_Token') CREATE UNIQUE INDEX IX_RefreshTokens_Token ON RefreshTokens(token);";
                    // This constructor takes the connection directly, so no separate Connection
                    // assignment is needed. Each index command is disposed before the variable is
                    // reused.
                    SqlCommand cmdIndex = new SqlCommand(indexToken, myConnection);
                    cmdIndex.ExecuteNonQuery();
                    cmdIndex.Dispose();

                    // Accélère les requêtes par user_id
                    indexToken = "IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name = 'IX_RefreshTokens_UserId') CREATE INDEX IX_RefreshTokens_UserId ON RefreshTokens(user_id);";
                    cmdIndex = new SqlCommand(indexToken, myConnection);
                    cmdIndex.ExecuteNonQuery();
                    cmdIndex.Dispose();

                    // Accélère les requêtes par date d'expiration
                    indexToken = "IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name = 'IX_RefreshTokens_ExpiresAt') CREATE INDEX IX_RefreshTokens_ExpiresAt ON RefreshTokens(expires_at);";
                    cmdIndex = new SqlCommand(indexToken, myConnection);
                    cmdIndex.ExecuteNonQuery();
                    cmdIndex.Dispose();

                    // Accélère la recherche par jwt_id
                    indexToken = "IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name = 'IX_RefreshTokens_JwtId') CREATE INDEX IX_RefreshTokens_JwtId ON RefreshTokens(jwt_id);";
                    cmdIndex = new SqlCommand(indexToken, myConnection);
                    cmdIndex.ExecuteNonQuery();
                    cmdIndex.Dispose();

                } // creations des tables propre à la base
            }
            catch (Exception e) {AjouteDebugSQL("updateDatabaseDefinitionSQL1 error="+e.Message);errorT=e.Message;}
        } // end updateDatabaseDefinitionSQL










        /// <summary>
        /// Loads the first row of mainOptions into the bufSX and bufVX arrays and sets ok to 1,
        /// which enables every other CE method. It returns true only when a row was read. An empty
        /// table returns false and leaves ok unchanged, and an exception does the same with its
        /// message stored in errorT.
        /// </summary>
        public bool chargeOptionsCE(ref string errorT)
        {
            SqlCeConnection myConnection = null;

            bool functionReturnValue = false;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    var mySQL ="SELECT * FROM mainOptions;";
                    SqlCeCommand cmd = new SqlCeCommand(mySQL);
                    cmd.Connection = myConnection;

                    // With CommandBehavior.CloseConnection, closing the reader also closes the
                    // connection. The finally block still checks the state before closing, so both
                    // paths end disposed.
                    SqlCeDataReader myReader16 = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                    int nbCol=myReader16.FieldCount; // prevenir la supression de champs
                    
                    if (myReader16.Read())
                    {
                        int i=0;
                        // Column names are built from a 1-based suffix while the arrays are
                        // 0-based. For example, when optionsNumber is 3, this reads columns bufSX1
                        // to bufSX3 into bufSX[0] to bufSX[2], and bufVX1 to bufVX3 into bufVX[0]
                        // to bufVX[2].
                        for (i=0;i<optionsNumber;i++)
                        {
                            string temp1="bufSX"+(i + 1);
                            // A NULL column arrives as DBNull, not null, so it passes this check
                            // and ToString gives an empty string. A column that does not exist
                            // makes the name indexer throw, which jumps to the catch before ok is
                            // set.
                            if (myReader16[temp1]!=null) {bufSX[i] = myReader16[temp1].ToString();}
                            temp1="bufVX"+(i + 1);
                            // Each text value goes through myIntParse before being stored as an
                            // integer in bufVX.
                            if (myReader16[temp1]!=null) {string temp=myReader16[temp1].ToString();bufVX[i] = myIntParse(temp);}
                        } // end for
                        // ok is set only after every option column has been read, so a failure
                        // partway through the loop leaves the methods below disabled.
                        ok=1;
                        functionReturnValue = true;
                    }
                    myReader16.Close();
                    myReader16.Dispose();
                } // end connection valid
            }
            catch (Exception ex){errorT=ex.Message;}
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) {myConnection.Close();}
                    myConnection.Dispose();
                }
            }

            return functionReturnValue;
        } // end chargeOptionsCE









        /// <summary>
        /// Returns the companyID of the company whose Name and password both match, or "0" when
        /// there is no match, when options are not loaded or when an error occurs. A caller tells
        /// the error case apart by checking errorT.
        /// </summary>
        public string ConnectCE(string myPassword, string myCompany,ref string errorT)
        {
            string functionReturnValue = "0";
            SqlCeConnection myConnection = null;
            if (ok!=1) return functionReturnValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // Runs on every login, before the credentials are checked, and uses the same
                    // open connection. An error here goes into errorT and may be overwritten by a
                    // later error in this method.
                    updateDatabaseDefinitionCE(ref myConnection,ref errorT); // mise en place automatique des mises à jour de la base de données

                    // SQL Server Compact binds ? placeholders by position, not by name. The name
                    // parameter must therefore be added before the password parameter, in the same
                    // order as in the WHERE clause.
                    var mySQL ="SELECT * FROM Companies WHERE (((Companies.Name)=?) AND ((Companies.password)=?));";
                    SqlCeCommand cmd = new SqlCeCommand(mySQL);
                    // A null company or password becomes an empty string, so the query compares
                    // against an empty value rather than NULL.
                    cmd.Parameters.Add ("@Name", SqlDbType.NVarChar).Value = myCompany ?? "";
                    cmd.Parameters.Add ("@password", SqlDbType.NVarChar).Value = myPassword ?? "";
                    cmd.Connection = myConnection;

                    SqlCeDataReader myReader16 = cmd.ExecuteReader(CommandBehavior.CloseConnection);

                    if (myReader16.Read())
                    {
                        // Only the first matching row is used. If two companies share the same
                        // name and password, the result is whichever row the reader returns first.
                        functionReturnValue=myReader16["companyID"].ToString();
                    }
                    myReader16.Close();
                    myReader16.Dispose();
                } // end connection valid
            }
            catch (Exception ex){errorT=ex.Message;}
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) {myConnection.Close();}
                    myConnection.Dispose();
                }
            }

            return functionReturnValue;
        } // end ConnectCE



        
        /// <summary>
        /// Returns the key column of the company with this companyID, "0" when no row matches, or
        /// "0" when ok is not 1. Because "0" is also the no-key value, callers such as
        /// insertPlayerPCCE compare against "0" to skip key handling.
        /// </summary>
        public string searchKeyCE(int id,ref string errorT)
        {
            string functionReturnValue = "0";
            SqlCeConnection myConnection = null;
            if (ok!=1) return functionReturnValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // id is an int, so the concatenated text is only digits with an optional minus
                    // sign.
                    var mySQL ="SELECT * FROM Companies WHERE ((Companies.companyID)=" + id + ");";
                    SqlCeCommand cmd = new SqlCeCommand(mySQL);
                    cmd.Connection = myConnection;

                    SqlCeDataReader myReader16 = cmd.ExecuteReader(CommandBehavior.CloseConnection);

                    if (myReader16.Read())
                    {
                        functionReturnValue=myReader16["key"].ToString();
                    }
                    myReader16.Close();
                    myReader16.Dispose();
                } // end connection valid
            }
            catch (Exception ex){errorT=ex.Message;}
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) {myConnection.Close();}
                    myConnection.Dispose();
                }
            }

            return functionReturnValue;
        } // end searchKeyCE











    /// <summary>
    /// Sets Name and password for the company with this id. It returns "not ok" before options are
    /// loaded, and otherwise always returns "OK changeCompany", even when no row matched or an
    /// exception was stored in errorT.
    /// </summary>
    public string changeCompanyCE(int id,string company,string password,ref string errorT)
    {
        SqlCeConnection myConnection = null;
        if (ok!=1) return "not ok";
        try
        {
            myConnection = new SqlCeConnection(myConnectionString);
            if (myConnection != null)
            {
                myConnection.Open();
                // The two ? placeholders are filled by position: the first parameter added goes to
                // Name and the second to password.
                var mySQL ="UPDATE Companies SET Companies.[Name]=?, Companies.[password]=? WHERE ((Companies.companyID)=" + id + ");";
                SqlCeCommand cmd = new SqlCeCommand(mySQL);
                cmd.Parameters.Add ("@Name", SqlDbType.NVarChar).Value = company ?? "";
                cmd.Parameters.Add ("@password", SqlDbType.NVarChar).Value = password ?? "";
                cmd.Connection = myConnection;
                cmd.ExecuteNonQuery();
                cmd.Dispose();
            }
        }
        catch (Exception ex){errorT=ex.Message;}
        finally
        {
            if (myConnection != null)
            {
                if (myConnection.State == ConnectionState.Open) {myConnection.Close();}
                myConnection.Dispose();
            }
        }
        return "OK changeCompany";
    } // end changeCompanyCE


    /// <summary>
    /// Sets Name, password and key on every row of Companies, because the UPDATE has no WHERE
    /// clause. error is cleared first, so an empty error after a false return means ok was not 1.
    /// It returns true once the statement has run, whatever number of rows it touched.
    /// </summary>
    public bool forceCompanyCE(string company,string password,string key,ref string error)
    {
        SqlCeConnection myConnection = null;
        bool functionReturnValue = false;error="";
        if (ok!=1) return false;
        try
        {
            myConnection = new SqlCeConnection(myConnectionString);
            if (myConnection != null)
            {
                myConnection.Open();
                var mySQL ="UPDATE Companies SET Companies.[Name]=?, Companies.[password]=?,Companies.[key]=?;";
                SqlCeCommand cmd = new SqlCeCommand(mySQL);
                cmd.Parameters.Add ("@Name", SqlDbType.NVarChar).Value = company ?? "";
                cmd.Parameters.Add ("@password", SqlDbType.NVarChar).Value = password ?? "";
                // Sets the key parameter size from the key's length. An empty or null key is sent
                // as "" with size 50. Otherwise the size is (length + 1) * 2: for a key "ABCD" of
                // length 4, kl becomes 5 and the size becomes 10.
                if (key==null || key=="") cmd.Parameters.Add ("@key", SqlDbType.NVarChar,50).Value ="";else
                {int kl=key.Length;kl=kl+1;cmd.Parameters.Add ("@key", SqlDbType.NVarChar,(kl*2)).Value = key;} // on met le bon parametre dependant de la longueur pour la TABLE SQL
                cmd.Connection = myConnection;
                cmd.ExecuteNonQuery();
                cmd.Dispose();
                functionReturnValue=true;
            }
        }
        catch (Exception ex){error=ex.Message;}
        finally
        {
            if (myConnection != null)
            {
                if (myConnection.State == ConnectionState.Open) {myConnection.Close();}
                myConnection.Dispose();
            }
        }
        return functionReturnValue;
    } // end forceCompanyCE


    /// <summary>
    /// Writes name into the key column of the company with this id, using the same size rule as
    /// forceCompanyCE. It returns "not ok" before options are loaded, and otherwise always returns
    /// the text "OK changeCompany", with any exception message left in errorT.
    /// </summary>
    public string changeKeyCE(int id,string name,ref string errorT)
    {
        SqlCeConnection myConnection = null;
        if (ok!=1) return "not ok";
        try
        {
            myConnection = new SqlCeConnection(myConnectionString);
            if (myConnection != null)
            {
                myConnection.Open();
                var mySQL ="UPDATE Companies SET Companies.[key]=?";
                mySQL=mySQL+" WHERE ((Companies.companyID)=" + id + ");";
                SqlCeCommand cmd = new SqlCeCommand(mySQL);
                // For example, a 7-character key gives kl 8 and a parameter size of 16. An empty
                // or null value is sent as "" with size 50.
                if (name==null || name=="") cmd.Parameters.Add ("@key", SqlDbType.NVarChar,50).Value ="";else
                {int kl=name.Length;kl=kl+1;cmd.Parameters.Add ("@key", SqlDbType.NVarChar,(kl*2)).Value = name;} 
                cmd.Connection = myConnection;
                cmd.ExecuteNonQuery();
                cmd.Dispose();
            }
        }
        catch (Exception ex){errorT=ex.Message;}
        finally
        {
            if (myConnection != null)
            {
                if (myConnection.State == ConnectionState.Open) {myConnection.Close();}
                myConnection.Dispose();
            }
        }
        return "OK changeCompany";
    } // end changeKeyCE


    /// <summary>
    /// Returns the passwordforRegister column of the company with this myCompanyID. It returns "0"
    /// when no row matches, when ok is not 1, or when an error occurs.
    /// </summary>
    public string findCompanyRegisterPasswordCE(int myCompanyID,ref string errorT)
    {
        string functionReturnValue = "0";
        SqlCeConnection myConnection = null;
        if (ok!=1) return functionReturnValue;
        try
        {
            myConnection = new SqlCeConnection(myConnectionString);
            if (myConnection != null)
            {
                myConnection.Open();
                var mySQL ="SELECT * FROM Companies WHERE (((Companies.companyID)=" + myCompanyID + "));";
                SqlCeCommand cmd = new SqlCeCommand(mySQL);
                cmd.Connection = myConnection;

                SqlCeDataReader myReader16 = cmd.ExecuteReader(CommandBehavior.CloseConnection);

                if (myReader16.Read())
                {
                    functionReturnValue=myReader16["passwordforRegister"].ToString();
                }
                myReader16.Close();
                myReader16.Dispose();
            } // end connection valid
        }
        catch (Exception ex){errorT=ex.Message;}
        finally
        {
            if (myConnection != null)
            {
                if (myConnection.State == ConnectionState.Open) {myConnection.Close();}
                myConnection.Dispose();
            }
        }

        return functionReturnValue;
    } // end findCompanyRegisterPasswordCE








        /// <summary>
        /// Returns the counterID of the Computers row for this name, machine code and type, as a
        /// string. If no such row exists, it inserts the device when the count for its type is
        /// below the licensed limit and returns the new identity. It returns "0" when ok is not 1,
        /// when the limit is reached or on error.
        /// </summary>
        public string insertPlayerPCCE(string machineCode, string  nameComplet,int type,int myCompanyID,ref string errorT)
        {
            int functionReturnValue = 0;
            SqlCeConnection myConnection = null;
            if (ok!=1) return functionReturnValue.ToString();
            try
            {
                // recherchons le premier nom
                string firstName;
                // nameComplet is a list split on '¤', and only its first segment is the PC name
                // that gets looked up. A null nameComplet throws here, so the method returns "0"
                // with the message in errorT.
                int pos0x=nameComplet.IndexOf('¤');
                if (pos0x!=-1 ) {firstName=nameComplet.Substring(0,pos0x);} else firstName=nameComplet;

                // The limit starts at 2. It is replaced only when searchKey returns something
                // other than "0" and extraitMatru succeeds, in which case myKey2 is parsed as the
                // limit.
                int maxDevices=2;
                string myKey6=searchKey(myCompanyID,ref errorT);
                if (myKey6!="0")
                {
                    string outputKey="",myKey1="",myKey2="",myKey3="",myKey4="",myKey5="",myKey7="";
                    bool flagXX=extraitMatru(myKey6,ref outputKey,ref  myKey1,ref  myKey2,ref  myKey3,ref  myKey4,ref  myKey5,ref myKey7,ref errorT);
                    if (flagXX)
                    {
                        // A parse failure is swallowed here, so maxDevices keeps whatever value it
                        // had before.
                        try {maxDevices=myIntParse(myKey2);} catch{ } // 1.3.16 remplacement de Convert.ToInt32
                    } // flagXX
                }

                // Enforces a floor of 2. For example, a key giving 1 still allows 2 devices, while
                // a key giving 5 allows 5.
                if (maxDevices<2) maxDevices=2; // au moins 2
		
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // Single quotes are doubled because the name is placed inside a quoted SQL
                    // literal rather than passed as a parameter. The original firstName, not this
                    // escaped copy, is later used for the insert parameter.
                    string myFirstName=firstName.Replace("'","''"); // 26/02/2014
                    var mySQL ="SELECT * FROM Computers WHERE (((Computers.PCName)='" + myFirstName + "') AND ((Computers.machineCode)=?) AND ((Computers.type)="+type+"));";

                    SqlCeCommand cmd = new SqlCeCommand(mySQL);
                    cmd.Parameters.Add ("@machineCode", SqlDbType.NVarChar).Value = machineCode ?? "";
                    cmd.Connection = myConnection;
                    // Opened without CloseConnection, because the same connection is reused for
                    // the count and insert commands after this reader is closed.
                    SqlCeDataReader myReader5 = cmd.ExecuteReader();
                    if (myReader5.Read())
                    {
                        // A device that is already registered returns its existing counterID. No
                        // limit check and no insert take place.
                        functionReturnValue=myIntParse(myReader5["counterID"].ToString());
                        myReader5.Close();
                        myReader5.Dispose();
                    }
                    else
                    {
                        myReader5.Close();
                        myReader5.Dispose();
                        int nbDevicesOfType=0; // combien d'appareils connectes
                        // The count has no company filter, so it covers every device of this type
                        // in the whole table, whatever company_ID they hold.
                        mySQL ="SELECT Count(Computers.counterID) as amount FROM Computers WHERE ((Computers.type)="+type+");";
                        try 
                        {
                            cmd = new SqlCeCommand(mySQL);
                            cmd.Connection = myConnection;
            
                            // If this count throws, errorT records why, and nbDevicesOfType stays
                            // 0, so the insert below still runs.
                            nbDevicesOfType=Convert.ToInt32(cmd.ExecuteScalar());
                            cmd.Dispose();
                        } catch (Exception ej){errorT="insertPlayerPC error getting number of devices in Computers "+ej.Message;}
                        // For example, with 2 devices of this type and a limit of 2, the device is
                        // refused with a message and the method returns "0".
                        if (nbDevicesOfType>=maxDevices)
                        {
                            errorT="insertPlayerPC error inserting Device: too many devices! ("+nbDevicesOfType+"/"+maxDevices+")";
                        } else 
                        {
                            // type and myCompanyID are written into the statement as quoted
                            // literals. Only the name and machine code are bound, in that order,
                            // to the two ? placeholders.
                            mySQL = "INSERT INTO Computers([PCName], [machineCode],[type],[company_ID]) VALUES (?, ?,'"+type+"','"+myCompanyID+"');";

                            cmd = new SqlCeCommand(mySQL);
                            cmd.Parameters.Add ("@PCName", SqlDbType.NVarChar,50).Value =firstName;
                            cmd.Parameters.Add ("@machineCode", SqlDbType.NVarChar,50).Value = machineCode;
                            cmd.Connection = myConnection;
                            cmd.ExecuteNonQuery();
            
                            // The same command object and connection are reused, so @@Identity
                            // reports the identity just generated for the first-name row inserted
                            // on this connection.
                            mySQL = "Select @@Identity";
                            cmd.CommandText = mySQL;
                            functionReturnValue=Convert.ToInt32(cmd.ExecuteScalar());

                            cmd.Dispose();

	
                            // 27/02/2014 recherche des differents noms du PC
                            pos0x=nameComplet.IndexOf('¤');
                            if (pos0x!=-1 ) 
                            {  // ajout des noms !!!!! 
                                nameComplet=nameComplet.Substring(pos0x+1); //on ecarte le premier nom

                                // The loop ends when a segment without a further '¤' sets
                                // nameComplet to null. A trailing '¤' therefore yields an empty
                                // last segment, and a row named "PC-".
                                while (nameComplet!=null)
                                {
                                    pos0x=nameComplet.IndexOf('¤');
                                    if (pos0x!=-1 ) {myFirstName=nameComplet.Substring(0,pos0x);nameComplet=nameComplet.Substring(pos0x+1);} 
                                    else {myFirstName=nameComplet;nameComplet=null;}
                                    mySQL = "INSERT INTO Computers([PCName], [machineCode],[type],[company_ID]) VALUES (?, ?,'"+type+"','"+myCompanyID+"');";
                                    cmd = new SqlCeCommand(mySQL);
                                    cmd.Parameters.Add ("@PCName", SqlDbType.NVarChar,50).Value =firstName+"-"+myFirstName;
                                    cmd.Parameters.Add ("@machineCode", SqlDbType.NVarChar,50).Value = machineCode;
                                    cmd.Connection = myConnection;
                                    cmd.ExecuteNonQuery();
                                    cmd.Dispose();
                                } // end while nameComplet!=null
                            } // end nameComplet.IndexOf('¤')
                        } // mesure au nombre max de devices
                    } // end read counterid
                } // end connection valid
            }
            catch (Exception ex){errorT=ex.Message;}
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) {myConnection.Close();}
                    myConnection.Dispose();
                }
            }

            // Returns the first row's identity, an existing counterID, or "0". Error text,
            // including the device-limit message, is available only through errorT.
            return functionReturnValue.ToString();
        } // end insertPlayerPCCE







	} // end of class
} // of of namespace
