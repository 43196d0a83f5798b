/*
 * A single method takes the caller's open SqlClient connection and, inside one try block, first
 * blanks the names of level-0 MediaItems directory rows on every call. It then compares the stored
 * databaseVersion value with the target of 243. Only when the stored value is lower, absent or
 * NULL, or when force is set, does it write the new version and run the long schema block;
 * otherwise it returns after the two name updates. The schema block is a fixed sequence of
 * createTableSQL, createFieldSQL, AddDefaultConstraintSQL and CreateIndexSQL calls, plus raw
 * guarded SQL for unique indexes and the TicketID seed row, and each table's columns must exist
 * before its defaults and indexes. No transaction is used, so finished steps stay applied; the
 * first exception ends the run, is logged through AjouteDebugSQL and is kept in error.
 */
using System;
using System.Web;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Expects an open connection: SqlCommand.ExecuteNonQuery and ExecuteReader throw
        /// InvalidOperationException on a closed one, and the catch below turns that into a logged
        /// message. The connection is passed by ref and handed on by ref to every call, but nothing
        /// here reassigns it. force makes the schema block run even when the stored version already
        /// equals or exceeds 243. For example, a database whose version row says 243 but whose
        /// tables are incomplete only gets its columns added again when force is true.
        /// </summary>
        public void updateDatabaseDefinitionSQL(ref System.Data.SqlClient.SqlConnection myConnection, bool force)
        {
            // One try covers every step, so the first failing statement skips all later ones.
            // Nothing runs in a transaction, so statements that already ran stay committed. For
            // example, if a Site step throws, userProfiles through bookingElt keep their new
            // columns, while Site and everything after it stay as they were until the next run
            // that reaches the schema block.
            try
            {
                //Fix incorrect empty names for root directories
                string sqlStr = "UPDATE MediaItems SET MediaItems.[name]='' WHERE (MediaItems.[type]=1 AND MediaItems.[dirType]=1 AND MediaItems.[level]=0);";
                // The two root-name updates run on every call, before the version check and
                // independent of it, so even an up-to-date database gets them. They match only
                // rows whose dirType is 1 and level is 0. A row with type 1, dirType 1, level 0
                // and name 'Videos' ends with name '', while the same row at level 1 is left
                // alone.
                System.Data.SqlClient.SqlCommand myCmd1 = new System.Data.SqlClient.SqlCommand(sqlStr);
                myCmd1.Connection = myConnection;
                myCmd1.ExecuteNonQuery();
                myCmd1.Dispose();

                // Same update for rows of type 0. The two statements differ only in the type
                // value, so together they cover types 0 and 1 and leave rows of any other type
                // untouched.
                sqlStr = "UPDATE MediaItems SET MediaItems.[name]='' WHERE (MediaItems.[type]=0 AND MediaItems.[dirType]=1 AND MediaItems.[level]=0);";
                myCmd1 = new System.Data.SqlClient.SqlCommand(sqlStr);
                myCmd1.Connection = myConnection;
                myCmd1.ExecuteNonQuery();
                myCmd1.Dispose();

                //check database version
                int QuaviZoVersion = 243;
                // Stays 0 when the databaseVersion table has no row or its value is NULL. Because
                // 0 always compares below the target 243, both cases lead to the version being
                // written and the schema block running.
                int databaseVersion = 0;
                // Used as a flag. 1 means the version row was just inserted or updated, and it is
                // the only gate for the schema block below; nothing sets it back to 0.
                int bSave = 0;
                // SELECT * with no ORDER BY and a single Read call. When the table holds several
                // rows, only whichever row comes back first is compared, while the UPDATE below
                // has no WHERE and rewrites every row.
                sqlStr = "SELECT * FROM databaseVersion;";
                myCmd1 = new System.Data.SqlClient.SqlCommand(sqlStr);
                myCmd1.Connection = myConnection;
                // If the databaseVersion table itself does not exist, ExecuteReader throws and the
                // catch logs it. In that case neither the version nor any schema step runs, but
                // the two root-name updates above have already been applied.
                System.Data.SqlClient.SqlDataReader myReader = myCmd1.ExecuteReader();
                if (myReader.Read())
                {
                    string buf = myReader["version"].ToString();
                    // The version is read by ordinal 1, the second column returned by SELECT *, as
                    // an Int32. A NULL there is passed over by this check, leaving 0; a column of
                    // another type would make GetInt32 throw into the catch.
                    if (!myReader.IsDBNull(1))
                    {
                        databaseVersion = myReader.GetInt32(1);
                    }
                    // The reader is closed before any further command is sent, because SqlClient
                    // refuses to execute a new command on a connection that still has an open data
                    // reader unless MARS is enabled. The else branch closes it first for the same
                    // reason.
                    myReader.Close();
                    myReader.Dispose();
                    myCmd1.Dispose();

                    //update database version if necessary
                    if ((databaseVersion < QuaviZoVersion) || (force == true))
                    {
                        // Reached when the stored version is below 243 or force is true. Stored
                        // 242: 242 < 243, so every row becomes 243 and bSave is 1. Stored 243 with
                        // force false: this is skipped, bSave stays 0 and the method ends. Stored
                        // 250 with force false: also skipped, so a higher value is not lowered.
                        // Stored 250 with force true: rewritten to 243.
                        sqlStr = "UPDATE databaseVersion SET databaseVersion.[version]=@version;";
                        myCmd1 = new System.Data.SqlClient.SqlCommand(sqlStr);
                        myCmd1.Connection = myConnection;
                        // The target goes in as a typed Int parameter rather than being
                        // concatenated into the SQL text; the value is already an int.
                        myCmd1.Parameters.Add("@version", System.Data.SqlDbType.Int).Value = (int)QuaviZoVersion;
                        myCmd1.ExecuteNonQuery();
                        myCmd1.Dispose();
                        // The flag is set only after the UPDATE has succeeded, so the schema block
                        // runs only once the new version is stored. A run that then throws partway
                        // leaves the stored version at 243, and a later call only reaches the
                        // schema block again when force is true.
                        bSave = 1;
                    }
                }
                else
                {
                    myReader.Close();
                    myReader.Dispose();
                    myCmd1.Dispose();

                    // The table exists but is empty, so a single row holding the target version is
                    // inserted. Only the version column is given, so any other columns of
                    // databaseVersion get their table defaults or NULL.
                    sqlStr = "INSERT INTO databaseVersion([version]) VALUES (@version);";
                    myCmd1 = new System.Data.SqlClient.SqlCommand(sqlStr);
                    myCmd1.Connection = myConnection;
                    myCmd1.Parameters.Add("@version", System.Data.SqlDbType.Int).Value = (int)QuaviZoVersion;
                    myCmd1.ExecuteNonQuery();
                    myCmd1.Dispose();
                    // An empty version table always leads to the schema block, whatever force is.
                    // databaseVersion is still 0 here and is logged as 0 below.
                    bSave = 1;
                }

                if (bSave == 1)
                {
                    // Logs the target and the value read before the update, for example
                    // "updateDatabaseDefinitionSQL QuaviZoVersion=243 databaseVersion = 242".
                    // A first install or a NULL stored value shows databaseVersion = 0.
                    AjouteDebugSQL("updateDatabaseDefinitionSQL QuaviZoVersion=" + QuaviZoVersion + " databaseVersion = " + databaseVersion);

                    //TVTS update database No specific server update
                    sqlStr = "UPDATE mainOptions SET mainOptions.[bufMemo1]=@bufMemo1;";
                    // No WHERE clause: bufMemo1 becomes an empty string on every row of
                    // mainOptions, and the next statement does the same on every row of
                    // usersOptions. This happens each time the schema block runs, including forced
                    // runs.
                    myCmd1 = new System.Data.SqlClient.SqlCommand(sqlStr);
                    // The parameter is NVarChar with size 255. The value is empty, so the size
                    // never cuts anything here.
                    myCmd1.Parameters.Add("@bufMemo1", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    myCmd1.Connection = myConnection;
                    myCmd1.ExecuteNonQuery();
                    myCmd1.Dispose();

                    sqlStr = "UPDATE usersOptions SET usersOptions.[bufMemo1]=@bufMemo1;";
                    myCmd1 = new System.Data.SqlClient.SqlCommand(sqlStr);
                    myCmd1.Parameters.Add("@bufMemo1", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    myCmd1.Connection = myConnection;
                    myCmd1.ExecuteNonQuery();
                    myCmd1.Dispose();

                    // From here on, each new table gets a createTableSQL call with its name and a
                    // second argument, followed by one createFieldSQL call per column with a SQL
                    // type string. A table's createTableSQL call always precedes its column calls.
                    // The whole block reruns whenever the version is behind or force is set,
                    // including against databases that already hold these tables, so every
                    // statement added here must be repeatable, like the IF NOT EXISTS statements
                    // further down.
                    createTableSQL(ref myConnection, "userProfiles", "compteur");
                    createFieldSQL(ref myConnection, "userProfiles", "profile", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "userProfiles", "profileName", "NVARCHAR(255)");

                    // Serveurs gets its own table and seven columns. The Companies call at the end
                    // of this group belongs to a different table.
                    createTableSQL(ref myConnection, "Serveurs", "compteur");
                    createFieldSQL(ref myConnection, "Serveurs", "Company", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "Serveurs", "key1", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "Serveurs", "key2", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "Serveurs", "URL", "NVARCHAR(255)");
                    // The column name contains a space, so any T-SQL that reads or writes it must
                    // quote it, for example [Last Connexion].
                    createFieldSQL(ref myConnection, "Serveurs", "Last Connexion", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "Serveurs", "Problem", "INT");
                    // Adds a column to Companies, but no createTableSQL call for Companies appears
                    // in this method, so this relies on that table already existing.
                    createFieldSQL(ref myConnection, "Companies", "key1", "INT");

                    // Applications and MMessages receive the same column set: company_ID, name,
                    // Bdds, Level, Param1 to Param5 and dirType. ApplicationItems and
                    // MMessageItems also mirror each other, except that MMessageItems gets an
                    // extra dt DATETIME column.
                    createTableSQL(ref myConnection, "Applications", "compteur");
                    createFieldSQL(ref myConnection, "Applications", "company_ID", "INT");
                    createFieldSQL(ref myConnection, "Applications", "name", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "Applications", "Bdds", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "Applications", "Level", "INT");
                    // NVARCHAR(4000) is the largest nvarchar length short of NVARCHAR(MAX). Each
                    // Param column of this kind holds at most 4000 characters, and SQL Server
                    // rejects longer values with a truncation error.
                    createFieldSQL(ref myConnection, "Applications", "Param1", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "Applications", "Param2", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "Applications", "Param3", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "Applications", "Param4", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "Applications", "Param5", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "Applications", "dirType", "INT");

                    createTableSQL(ref myConnection, "ApplicationItems", "compteur");
                    createFieldSQL(ref myConnection, "ApplicationItems", "dashboard", "INT");
                    createFieldSQL(ref myConnection, "ApplicationItems", "type1", "INT");
                    createFieldSQL(ref myConnection, "ApplicationItems", "mid", "INT");
                    createFieldSQL(ref myConnection, "ApplicationItems", "order1", "INT");
                    createFieldSQL(ref myConnection, "ApplicationItems", "name", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "ApplicationItems", "Param1", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "ApplicationItems", "Param2", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "ApplicationItems", "Param3", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "ApplicationItems", "Param4", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "ApplicationItems", "Param5", "NVARCHAR(4000)");

                    createTableSQL(ref myConnection, "MMessages", "compteur");
                    createFieldSQL(ref myConnection, "MMessages", "company_ID", "INT");
                    createFieldSQL(ref myConnection, "MMessages", "name", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "MMessages", "Bdds", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "MMessages", "Level", "INT");
                    createFieldSQL(ref myConnection, "MMessages", "Param1", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "MMessages", "Param2", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "MMessages", "Param3", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "MMessages", "Param4", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "MMessages", "Param5", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "MMessages", "dirType", "INT");

                    createTableSQL(ref myConnection, "MMessageItems", "compteur");
                    createFieldSQL(ref myConnection, "MMessageItems", "dashboard", "INT");
                    createFieldSQL(ref myConnection, "MMessageItems", "type1", "INT");
                    createFieldSQL(ref myConnection, "MMessageItems", "mid", "INT");
                    createFieldSQL(ref myConnection, "MMessageItems", "order1", "INT");
                    createFieldSQL(ref myConnection, "MMessageItems", "name", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "MMessageItems", "Param1", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "MMessageItems", "Param2", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "MMessageItems", "Param3", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "MMessageItems", "Param4", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "MMessageItems", "Param5", "NVARCHAR(4000)");
                    // dt is the only column that sets MMessageItems apart from ApplicationItems.
                    createFieldSQL(ref myConnection, "MMessageItems", "dt", "DATETIME");

                    createTableSQL(ref myConnection, "Languages", "compteur");
                    createFieldSQL(ref myConnection, "Languages", "name", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "Languages", "extension", "NVARCHAR(255)");
                    // Default is a T-SQL reserved word, so queries must bracket this column as
                    // [Default].
                    createFieldSQL(ref myConnection, "Languages", "Default", "INT");
                    createFieldSQL(ref myConnection, "Languages", "filename", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "Languages", "order1", "INT");

                    // users only receives added columns here, as do MediaItems, jobs,
                    // ScheduleLevels, ScheduleGroups, Schedules and ScheduleElementItems further
                    // down. None of these gets a createTableSQL call in this method, so they must
                    // already exist before it runs.
                    createFieldSQL(ref myConnection, "users", "flag", "INT");
                    createFieldSQL(ref myConnection, "users", "startingLevelTemplates1", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "users", "Admin", "INT");
                    createFieldSQL(ref myConnection, "users", "referencedUser", "INT");
                    createFieldSQL(ref myConnection, "users", "startingLevelDatabase", "INT");
                    createFieldSQL(ref myConnection, "users", "startingLevelTemplates1b", "INT");
                    createFieldSQL(ref myConnection, "users", "dashboardNum", "INT");
                    createFieldSQL(ref myConnection, "users", "startingLevelDashboard", "INT");
                    createFieldSQL(ref myConnection, "users", "startingLevelMessage", "INT");
                    createFieldSQL(ref myConnection, "users", "param1", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "users", "param2", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "users", "param3", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "users", "param4", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "users", "param5", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "users", "headLevelDesigns", "INT");
                    createFieldSQL(ref myConnection, "users", "headLevelVideos", "INT");
                    createFieldSQL(ref myConnection, "users", "headLevelTemplates", "INT");
                    createFieldSQL(ref myConnection, "users", "headLevelDatabase", "INT");
                    createFieldSQL(ref myConnection, "users", "headLevelTemplates1b", "INT");
                    createFieldSQL(ref myConnection, "users", "headLevel", "INT");
                    createFieldSQL(ref myConnection, "users", "bookingConfigurationNum", "INT");
                    createFieldSQL(ref myConnection, "users", "startingLevelCommands", "INT");
                    createFieldSQL(ref myConnection, "users", "startingLevelMD", "INT");
                    createFieldSQL(ref myConnection, "users", "param6", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "users", "param7", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "users", "param8", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "users", "userType", "INT");
                    createFieldSQL(ref myConnection, "users", "var1", "INT");
                    createFieldSQL(ref myConnection, "users", "var2", "INT");
                    createFieldSQL(ref myConnection, "users", "NameForSearch", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "users", "fullName", "NVARCHAR(255)");
                    // The users group mixes INT level columns with NVARCHAR(4000) param columns
                    // and NVARCHAR(255) name columns. A later addition belongs at the end of the
                    // group with its own type string.
                    createFieldSQL(ref myConnection, "users", "AIApiKey", "NVARCHAR(255)");

                    createTableSQL(ref myConnection, "scheduledJobs", "compteur");
                    createFieldSQL(ref myConnection, "scheduledJobs", "company_ID", "INT");
                    createFieldSQL(ref myConnection, "scheduledJobs", "level", "INT");
                    createFieldSQL(ref myConnection, "scheduledJobs", "name", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "scheduledJobs", "type", "INT");
                    createFieldSQL(ref myConnection, "scheduledJobs", "recurType", "INT");
                    createFieldSQL(ref myConnection, "scheduledJobs", "recurInterval", "INT");
                    // beginDate, endDate, jobDate and lastExecuted are DATETIME. That type stores
                    // times to about 1/300 of a second and only from 1753 onward, unlike the
                    // DATETIME2 columns of RecordSetCache further down.
                    createFieldSQL(ref myConnection, "scheduledJobs", "beginDate", "DATETIME");
                    createFieldSQL(ref myConnection, "scheduledJobs", "endDate", "DATETIME");
                    createFieldSQL(ref myConnection, "scheduledJobs", "jobDate", "DATETIME");
                    createFieldSQL(ref myConnection, "scheduledJobs", "lastExecuted", "DATETIME");
                    createFieldSQL(ref myConnection, "scheduledJobs", "Param1", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "scheduledJobs", "Param2", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "scheduledJobs", "Param3", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "scheduledJobs", "Param4", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "scheduledJobs", "Param5", "NVARCHAR(4000)");

                    createFieldSQL(ref myConnection, "MediaItems", "encoded", "INT");
                    createFieldSQL(ref myConnection, "MediaItems", "masterLevel", "INT");
                    // text is SQL Server's legacy large-text type. It cannot be compared with =,
                    // sorted or indexed, only tested with LIKE or IS NULL, so lookups on Param6 or
                    // canvaId need LIKE or a CAST to nvarchar(max).
                    createFieldSQL(ref myConnection, "MediaItems", "Param6", "text");
                    createFieldSQL(ref myConnection, "MediaItems", "canvaId", "text");
                    createFieldSQL(ref myConnection, "MediaItems", "createdBy", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "MediaItems", "lastModifiedBy", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "MediaItems", "nameForSearch", "NVARCHAR(255)");

                    // USER is a T-SQL built-in function, so an unbracketed user in a query returns
                    // the current database user name instead of this column. This column, and the
                    // user columns of bookingElt and Room, must be written [user].
                    createFieldSQL(ref myConnection, "jobs", "user", "NVARCHAR(255)");

                    // Licences carries only a Level, a name and three NVARCHAR(4000) params
                    // besides what createTableSQL itself creates.
                    createTableSQL(ref myConnection, "Licences", "compteur");
                    createFieldSQL(ref myConnection, "Licences", "Level", "INT");
                    createFieldSQL(ref myConnection, "Licences", "name", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "Licences", "Param1", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "Licences", "Param2", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "Licences", "Param3", "NVARCHAR(4000)");

                    createFieldSQL(ref myConnection, "ScheduleLevels", "ParamSL1", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "ScheduleLevels", "masterLevel", "INT");
                    createFieldSQL(ref myConnection, "ScheduleLevels", "FlagsWA", "INT");

                    // bookingElt follows the common pattern of Param1 to Param5 as NVARCHAR(4000)
                    // plus a Param6 of type text, the same split used on MediaItems and Room.
                    createTableSQL(ref myConnection, "bookingElt", "compteur");
                    createFieldSQL(ref myConnection, "bookingElt", "company_ID", "INT");
                    createFieldSQL(ref myConnection, "bookingElt", "filename", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "bookingElt", "mode", "INT");
                    createFieldSQL(ref myConnection, "bookingElt", "mode1", "INT");
                    createFieldSQL(ref myConnection, "bookingElt", "Description", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "bookingElt", "nbreJours", "INT");
                    createFieldSQL(ref myConnection, "bookingElt", "nbreJours1", "INT");
                    createFieldSQL(ref myConnection, "bookingElt", "url", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "bookingElt", "user", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "bookingElt", "password", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "bookingElt", "logoID", "INT");
                    createFieldSQL(ref myConnection, "bookingElt", "logo", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "bookingElt", "calendarNum", "INT");
                    createFieldSQL(ref myConnection, "bookingElt", "TVTKeyID", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "bookingElt", "TVTKeyRoomListG", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "bookingElt", "Flags1", "INT");
                    createFieldSQL(ref myConnection, "bookingElt", "Flags2", "INT");
                    createFieldSQL(ref myConnection, "bookingElt", "Param1", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "bookingElt", "Param2", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "bookingElt", "Param3", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "bookingElt", "Param4", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "bookingElt", "Param5", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "bookingElt", "Param6", "text");


                    createTableSQL(ref myConnection, "Site", "compteur");
                    // This INT column is named bookingElt, the same as the table created just
                    // above. No foreign key or index is created for it here, so the database
                    // accepts any int value.
                    createFieldSQL(ref myConnection, "Site", "bookingElt", "INT");
                    createFieldSQL(ref myConnection, "Site", "name", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "Site", "Description", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "Site", "Flags1", "INT");
                    createFieldSQL(ref myConnection, "Site", "Flags2", "INT");
                    createFieldSQL(ref myConnection, "Site", "Param1", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "Site", "Param2", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "Site", "Param3", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "Site", "Param4", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "Site", "Param5", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "Site", "capteurLastModified", "DATETIME");
                    createFieldSQL(ref myConnection, "Site", "ubeeState", "INT");
                    createFieldSQL(ref myConnection, "Site", "ubeeStateLastModified", "DATETIME");
                    createFieldSQL(ref myConnection, "Site", "lastModifiedEvent", "DATETIME");


                    createTableSQL(ref myConnection, "IPX800", "compteur");
                    createFieldSQL(ref myConnection, "IPX800", "batimentId", "INT");
                    createFieldSQL(ref myConnection, "IPX800", "name", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "IPX800", "Description", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "IPX800", "Flags1", "INT");
                    createFieldSQL(ref myConnection, "IPX800", "Flags2", "INT");
                    createFieldSQL(ref myConnection, "IPX800", "Param1", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "IPX800", "Param2", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "IPX800", "Param3", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "IPX800", "Param4", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "IPX800", "Param5", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "IPX800", "state", "INT");
                    createFieldSQL(ref myConnection, "IPX800", "stateLastModified", "DATETIME");
                    createFieldSQL(ref myConnection, "IPX800", "output1", "INT");
                    createFieldSQL(ref myConnection, "IPX800", "output2", "INT");
                    // Column names are created exactly as spelled here, including intput1 and
                    // intput2, so queries must use the same spelling.
                    createFieldSQL(ref myConnection, "IPX800", "intput1", "INT");
                    createFieldSQL(ref myConnection, "IPX800", "intput2", "INT");
                    createFieldSQL(ref myConnection, "IPX800", "valslastModified", "DATETIME");

                    createTableSQL(ref myConnection, "Room", "compteur");
                    createFieldSQL(ref myConnection, "Room", "site", "INT");
                    createFieldSQL(ref myConnection, "Room", "name", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "Room", "Description", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "Room", "calendarName", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "Room", "calendarID", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "Room", "user", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "Room", "password", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "Room", "type", "INT");
                    createFieldSQL(ref myConnection, "Room", "capacity", "INT");
                    createFieldSQL(ref myConnection, "Room", "Flags1", "INT");
                    createFieldSQL(ref myConnection, "Room", "Flags2", "INT");
                    createFieldSQL(ref myConnection, "Room", "logoID", "INT");
                    createFieldSQL(ref myConnection, "Room", "logo", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "Room", "mid", "INT");
                    // ORDER is a T-SQL reserved word, so this column, and the order column of
                    // Floors, must be written [order] in queries.
                    createFieldSQL(ref myConnection, "Room", "order", "INT");
                    createFieldSQL(ref myConnection, "Room", "Param1", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "Room", "Param2", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "Room", "Param3", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "Room", "Param4", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "Room", "Param5", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "Room", "lastStat", "DATETIME");
                    createFieldSQL(ref myConnection, "Room", "lastError", "DATETIME");
                    createFieldSQL(ref myConnection, "Room", "signageName", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "Room", "Param6", "text");
                    createFieldSQL(ref myConnection, "Room", "occupied", "INT");
                    createFieldSQL(ref myConnection, "Room", "lastModifiedEvent", "DATETIME");
                    createFieldSQL(ref myConnection, "Room", "clign", "INT");
                    createFieldSQL(ref myConnection, "Room", "clign1", "INT");

                    // hdeb, hfin, jour and jourM are INT columns with no check constraint, so the
                    // database accepts any int value for them.
                    createTableSQL(ref myConnection, "roomStats", "compteur");
                    createFieldSQL(ref myConnection, "roomStats", "roomID", "INT");
                    createFieldSQL(ref myConnection, "roomStats", "startDate", "DATETIME");
                    createFieldSQL(ref myConnection, "roomStats", "endDate", "DATETIME");
                    createFieldSQL(ref myConnection, "roomStats", "hdeb", "INT");
                    createFieldSQL(ref myConnection, "roomStats", "hfin", "INT");
                    createFieldSQL(ref myConnection, "roomStats", "jour", "INT");
                    createFieldSQL(ref myConnection, "roomStats", "jourM", "INT");
                    createFieldSQL(ref myConnection, "roomStats", "title", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "roomStats", "author", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "roomStats", "authorId", "INT");
                    createFieldSQL(ref myConnection, "roomStats", "batId", "INT");
                    createFieldSQL(ref myConnection, "roomStats", "solId", "INT");
                    createFieldSQL(ref myConnection, "roomStats", "evId", "NVARCHAR(4000)");

                    createTableSQL(ref myConnection, "capteurs", "compteur");
                    createFieldSQL(ref myConnection, "capteurs", "IEEE", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "capteurs", "name", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "capteurs", "batID", "INT");
                    createFieldSQL(ref myConnection, "capteurs", "roomID", "INT");
                    createFieldSQL(ref myConnection, "capteurs", "bat", "INT");
                    createFieldSQL(ref myConnection, "capteurs", "batDate", "DATETIME");
                    createFieldSQL(ref myConnection, "capteurs", "occupancy", "INT");
                    createFieldSQL(ref myConnection, "capteurs", "occupancyDate", "DATETIME");
                    createFieldSQL(ref myConnection, "capteurs", "lastMessage", "DATETIME");
                    createFieldSQL(ref myConnection, "capteurs", "Param1", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "capteurs", "Param2", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "capteurs", "Param3", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "capteurs", "Param4", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "capteurs", "Param5", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "capteurs", "flags", "INT");
                    createFieldSQL(ref myConnection, "capteurs", "ctype", "INT");

                    createFieldSQL(ref myConnection, "capteurs", "ipx800ID", "INT");
                    createFieldSQL(ref myConnection, "capteurs", "ipx800Port", "INT");

                    createTableSQL(ref myConnection, "Floors", "compteur");
                    createFieldSQL(ref myConnection, "Floors", "idBat", "INT");
                    createFieldSQL(ref myConnection, "Floors", "name", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "Floors", "description", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "Floors", "order", "INT");
                    createFieldSQL(ref myConnection, "Floors", "planID", "INT");
                    createFieldSQL(ref myConnection, "Floors", "planName", "NVARCHAR(512)");
                    createFieldSQL(ref myConnection, "Floors", "Param1", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "Floors", "Param2", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "Floors", "Param3", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "Floors", "Param4", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "Floors", "Param5", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "Floors", "planName2", "NVARCHAR(512)");
                    createFieldSQL(ref myConnection, "Floors", "planID2", "INT");
                    createFieldSQL(ref myConnection, "Floors", "planMask", "NVARCHAR(512)");
                    createFieldSQL(ref myConnection, "Floors", "planID3", "INT");
                    createFieldSQL(ref myConnection, "Floors", "lastModified", "DATETIME");

                    // The four CCFUniteNotables tables share the same six columns. Only the
                    // third and fourth also get myorder.
                    createTableSQL(ref myConnection, "CCFUniteNotables", "compteur");
                    createFieldSQL(ref myConnection, "CCFUniteNotables", "Name", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "CCFUniteNotables", "dt", "DATETIME");
                    createFieldSQL(ref myConnection, "CCFUniteNotables", "unite", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "CCFUniteNotables", "Objet", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "CCFUniteNotables", "Color", "INT");
                    createFieldSQL(ref myConnection, "CCFUniteNotables", "styleText", "INT");

                    createTableSQL(ref myConnection, "CCFUniteNotables2", "compteur");
                    createFieldSQL(ref myConnection, "CCFUniteNotables2", "Name", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "CCFUniteNotables2", "dt", "DATETIME");
                    createFieldSQL(ref myConnection, "CCFUniteNotables2", "unite", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "CCFUniteNotables2", "Objet", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "CCFUniteNotables2", "Color", "INT");
                    createFieldSQL(ref myConnection, "CCFUniteNotables2", "styleText", "INT");

                    createTableSQL(ref myConnection, "CCFUniteNotables3", "compteur");
                    createFieldSQL(ref myConnection, "CCFUniteNotables3", "Name", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "CCFUniteNotables3", "dt", "DATETIME");
                    createFieldSQL(ref myConnection, "CCFUniteNotables3", "unite", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "CCFUniteNotables3", "Objet", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "CCFUniteNotables3", "Color", "INT");
                    createFieldSQL(ref myConnection, "CCFUniteNotables3", "styleText", "INT");
                    createFieldSQL(ref myConnection, "CCFUniteNotables3", "myorder", "INT");

                    createTableSQL(ref myConnection, "CCFUniteNotables4", "compteur");
                    createFieldSQL(ref myConnection, "CCFUniteNotables4", "Name", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "CCFUniteNotables4", "dt", "DATETIME");
                    createFieldSQL(ref myConnection, "CCFUniteNotables4", "unite", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "CCFUniteNotables4", "Objet", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "CCFUniteNotables4", "Color", "INT");
                    createFieldSQL(ref myConnection, "CCFUniteNotables4", "styleText", "INT");
                    createFieldSQL(ref myConnection, "CCFUniteNotables4", "myorder", "INT");

                    // CCF gets only a dt column on top of whatever createTableSQL creates.
                    createTableSQL(ref myConnection, "CCF", "compteur");
                    createFieldSQL(ref myConnection, "CCF", "dt", "DATETIME");

                    createTableSQL(ref myConnection, "GCMSites", "compteur");
                    createFieldSQL(ref myConnection, "GCMSites", "Name", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "GCMSites", "Centre", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "GCMSites", "Designation", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "GCMSites", "Centre1", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "GCMSites", "fermetures", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "GCMSites", "jour", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "GCMSites", "specialite", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "GCMSites", "horaire", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "GCMSites", "telephone", "NVARCHAR(255)");

                    // Only two INT columns, with no unique index added, so the same idSite and
                    // idUser pair can be stored more than once.
                    createTableSQL(ref myConnection, "GCMSiteUsers", "compteur");
                    createFieldSQL(ref myConnection, "GCMSiteUsers", "idSite", "INT");
                    createFieldSQL(ref myConnection, "GCMSiteUsers", "idUser", "INT");

                    //ressources
                    createTableSQL(ref myConnection, "ressourcesTVT", "compteur");
                    createFieldSQL(ref myConnection, "ressourcesTVT", "ownerId", "INT");
                    createFieldSQL(ref myConnection, "ressourcesTVT", "ownerType", "INT");
                    createFieldSQL(ref myConnection, "ressourcesTVT", "Type", "INT");
                    createFieldSQL(ref myConnection, "ressourcesTVT", "Name", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "ressourcesTVT", "Param1", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "ressourcesTVT", "Param2", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "ressourcesTVT", "Param3", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "ressourcesTVT", "Param4", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "ressourcesTVT", "Param5", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "ressourcesTVT", "Flags", "INT");

                    // ressourcesMess has three separate id columns (idRoom, idBat, idBElt) and no
                    // index on any of them here, so lookups by those ids scan the table.
                    createTableSQL(ref myConnection, "ressourcesMess", "compteur");
                    createFieldSQL(ref myConnection, "ressourcesMess", "idRoom", "INT");
                    createFieldSQL(ref myConnection, "ressourcesMess", "idBat", "INT");
                    createFieldSQL(ref myConnection, "ressourcesMess", "idBElt", "INT");
                    createFieldSQL(ref myConnection, "ressourcesMess", "categorie", "INT");
                    createFieldSQL(ref myConnection, "ressourcesMess", "Type", "INT");
                    createFieldSQL(ref myConnection, "ressourcesMess", "Name", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "ressourcesMess", "Param1", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "ressourcesMess", "Param2", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "ressourcesMess", "Param3", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "ressourcesMess", "Param4", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "ressourcesMess", "Param5", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "ressourcesMess", "dt", "DATETIME");

                    createTableSQL(ref myConnection, "logs", "compteur");
                    createFieldSQL(ref myConnection, "logs", "type", "INT");
                    createFieldSQL(ref myConnection, "logs", "idElt", "INT");
                    createFieldSQL(ref myConnection, "logs", "idUser", "INT");
                    createFieldSQL(ref myConnection, "logs", "dt", "DATETIME");
                    // Param1 and Param2 here are NVARCHAR(512), narrower than the 4000-character
                    // Param columns elsewhere. Longer values must be shortened before insert, or
                    // SQL Server rejects them with a truncation error.
                    createFieldSQL(ref myConnection, "logs", "Param1", "NVARCHAR(512)");
                    createFieldSQL(ref myConnection, "logs", "Param2", "NVARCHAR(512)");

                    // These three calls add single columns to scheduling tables that are never
                    // created in this method. They only work on a database where those tables are
                    // already present.
                    createFieldSQL(ref myConnection, "ScheduleGroups", "lastModified", "DATETIME");
                    createFieldSQL(ref myConnection, "Schedules", "lastModifiedDate", "DATETIME");
                    createFieldSQL(ref myConnection, "ScheduleElementItems", "FlagsWA", "INT");

                    //TVTS update database TVTS server only update 
                    createTableSQL(ref myConnection, "databaseValidation", "compteur");
                    createFieldSQL(ref myConnection, "databaseValidation", "databaseId", "INT");
                    createFieldSQL(ref myConnection, "databaseValidation", "databaseLevelId", "INT");
                    createFieldSQL(ref myConnection, "databaseValidation", "type", "INT");
                    createFieldSQL(ref myConnection, "databaseValidation", "databaseName", "NVARCHAR(512)");
                    createFieldSQL(ref myConnection, "databaseValidation", "dt", "DATETIME");
                    createFieldSQL(ref myConnection, "databaseValidation", "Param1", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "databaseValidation", "Param2", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "databaseValidation", "recordId", "INT");

                    createTableSQL(ref myConnection, "masterDBKeywords", "compteur");
                    createFieldSQL(ref myConnection, "masterDBKeywords", "databaseID", "INT");
                    createFieldSQL(ref myConnection, "masterDBKeywords", "dbKeyword", "NVARCHAR(255)");

                    createTableSQL(ref myConnection, "EmergencyTimes", "compteur");
                    createFieldSQL(ref myConnection, "EmergencyTimes", "databaseID", "INT");
                    createFieldSQL(ref myConnection, "EmergencyTimes", "recordID", "INT");
                    createFieldSQL(ref myConnection, "EmergencyTimes", "dtStart", "DATETIME");
                    createFieldSQL(ref myConnection, "EmergencyTimes", "dtEnd", "DATETIME");
                    createFieldSQL(ref myConnection, "EmergencyTimes", "Param1", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "EmergencyTimes", "Param2", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "EmergencyTimes", "Param3", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "EmergencyTimes", "Param4", "NVARCHAR(4000)");

                    createTableSQL(ref myConnection, "Computers", "compteur");
                    createFieldSQL(ref myConnection, "Computers", "company_ID", "INT");
                    createFieldSQL(ref myConnection, "Computers", "PCName", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "Computers", "type", "INT");
                    createFieldSQL(ref myConnection, "Computers", "machineCode", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "Computers", "MAC", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "Computers", "Level", "INT");
                    // Unlike most tables here, Computers stores Param1 to Param5 as text rather
                    // than NVARCHAR(4000). Comparing them with =, or joining them to other tables'
                    // Param columns, needs a CAST.
                    createFieldSQL(ref myConnection, "Computers", "Param1", "text");
                    createFieldSQL(ref myConnection, "Computers", "Param2", "text");
                    createFieldSQL(ref myConnection, "Computers", "Param3", "text");
                    createFieldSQL(ref myConnection, "Computers", "Param4", "text");
                    createFieldSQL(ref myConnection, "Computers", "Param5", "text");
                    createFieldSQL(ref myConnection, "Computers", "lastModified", "DATETIME");
                    createFieldSQL(ref myConnection, "Computers", "compteurEVW", "INT");
                    createFieldSQL(ref myConnection, "Computers", "dateCommande", "DATETIME");
                    createFieldSQL(ref myConnection, "Computers", "dateFinGarantie", "DATETIME");
                    createFieldSQL(ref myConnection, "Computers", "numeroSerie", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "Computers", "numeroCommande", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "Computers", "site", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "Computers", "state", "INT");


                    createTableSQL(ref myConnection, "ComputersStates", "compteur");
                    // compteurC and compteurEVW are plain INT columns with no foreign key here, so
                    // the database does not check them against Computers.
                    createFieldSQL(ref myConnection, "ComputersStates", "compteurC", "INT");
                    createFieldSQL(ref myConnection, "ComputersStates", "compteurEVW", "INT");
                    createFieldSQL(ref myConnection, "ComputersStates", "state", "INT");
                    createFieldSQL(ref myConnection, "ComputersStates", "stateDate", "DATETIME");

                    createTableSQL(ref myConnection, "logsStats", "compteur");
                    createFieldSQL(ref myConnection, "logsStats", "idUser", "INT");
                    createFieldSQL(ref myConnection, "logsStats", "dt", "DATETIME");
                    createFieldSQL(ref myConnection, "logsStats", "compteur1", "INT");
                    createFieldSQL(ref myConnection, "logsStats", "compteur2", "INT");
                    createFieldSQL(ref myConnection, "logsStats", "compteur3", "INT");
                    createFieldSQL(ref myConnection, "logsStats", "compteur4", "INT");
                    createFieldSQL(ref myConnection, "logsStats", "Param1", "NVARCHAR(512)");
                    createFieldSQL(ref myConnection, "logsStats", "Param2", "NVARCHAR(512)");
                    createFieldSQL(ref myConnection, "logsStats", "type", "INT");

                    createTableSQL(ref myConnection, "ComputersProblems", "compteur");
                    createFieldSQL(ref myConnection, "ComputersProblems", "compteurEVW", "INT");
                    createFieldSQL(ref myConnection, "ComputersProblems", "dt", "DATETIME");
                    createFieldSQL(ref myConnection, "ComputersProblems", "type", "INT");
                    createFieldSQL(ref myConnection, "ComputersProblems", "state", "INT");
                    createFieldSQL(ref myConnection, "ComputersProblems", "stateDate", "DATETIME");
                    createFieldSQL(ref myConnection, "ComputersProblems", "infos", "NVARCHAR(4000)");
                    // mails is NVARCHAR(512), so values over 512 characters are rejected on
                    // insert.
                    createFieldSQL(ref myConnection, "ComputersProblems", "mails", "NVARCHAR(512)");
                    createFieldSQL(ref myConnection, "ComputersProblems", "Param1", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "ComputersProblems", "Param2", "NVARCHAR(4000)");

                    createTableSQL(ref myConnection, "MediasDatabases", "compteur");
                    createFieldSQL(ref myConnection, "MediasDatabases", "mediaId", "INT");
                    createFieldSQL(ref myConnection, "MediasDatabases", "dataBaseId", "INT");
                    createFieldSQL(ref myConnection, "MediasDatabases", "recordId", "INT");

                    // MediasDatabases2 has exactly the same three INT columns as MediasDatabases.
                    createTableSQL(ref myConnection, "MediasDatabases2", "compteur");
                    createFieldSQL(ref myConnection, "MediasDatabases2", "mediaId", "INT");
                    createFieldSQL(ref myConnection, "MediasDatabases2", "dataBaseId", "INT");
                    createFieldSQL(ref myConnection, "MediasDatabases2", "recordId", "INT");

                    createTableSQL(ref myConnection, "UniqueIDs", "compteur");
                    createFieldSQL(ref myConnection, "UniqueIDs", "uniqueId", "INT");
                    createFieldSQL(ref myConnection, "UniqueIDs", "userId", "INT");

                    createTableSQL(ref myConnection, "RoomEvents", "compteur");
                    createFieldSQL(ref myConnection, "RoomEvents", "roomId", "INT");
                    // eventId is NVARCHAR(4000), up to 8000 bytes, which is beyond SQL Server's
                    // index key size. An index on this column alone would be refused or would fail
                    // for long values.
                    createFieldSQL(ref myConnection, "RoomEvents", "eventId", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "RoomEvents", "status", "INT");
                    createFieldSQL(ref myConnection, "RoomEvents", "author", "NVARCHAR(512)");
                    createFieldSQL(ref myConnection, "RoomEvents", "authorId", "INT");
                    createFieldSQL(ref myConnection, "RoomEvents", "StartDate", "DATETIME");
                    createFieldSQL(ref myConnection, "RoomEvents", "EndDate", "DATETIME");
                    createFieldSQL(ref myConnection, "RoomEvents", "CreatedDate", "DATETIME");
                    createFieldSQL(ref myConnection, "RoomEvents", "lastModifiedDate", "DATETIME");
                    createFieldSQL(ref myConnection, "RoomEvents", "lastModifiedBy", "NVARCHAR(512)");
                    createFieldSQL(ref myConnection, "RoomEvents", "lastModifiedId", "INT");
                    createFieldSQL(ref myConnection, "RoomEvents", "Param1", "text");
                    createFieldSQL(ref myConnection, "RoomEvents", "Param2", "text");
                    createFieldSQL(ref myConnection, "RoomEvents", "Param3", "text");
                    createFieldSQL(ref myConnection, "RoomEvents", "Param4", "text");
                    createFieldSQL(ref myConnection, "RoomEvents", "Param5", "text");
                    createFieldSQL(ref myConnection, "RoomEvents", "bookingId", "INT");
                    createFieldSQL(ref myConnection, "RoomEvents", "siteId", "INT");
                    createFieldSQL(ref myConnection, "RoomEvents", "siteName", "NVARCHAR(512)");
                    createFieldSQL(ref myConnection, "RoomEvents", "roomName", "NVARCHAR(512)");

                    createTableSQL(ref myConnection, "RoomTVToolsEvents", "compteur");
                    createFieldSQL(ref myConnection, "RoomTVToolsEvents", "roomId", "INT");
                    createFieldSQL(ref myConnection, "RoomTVToolsEvents", "eventId", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "RoomTVToolsEvents", "status", "INT");
                    createFieldSQL(ref myConnection, "RoomTVToolsEvents", "author", "NVARCHAR(512)");
                    createFieldSQL(ref myConnection, "RoomTVToolsEvents", "authorMail", "NVARCHAR(512)");
                    createFieldSQL(ref myConnection, "RoomTVToolsEvents", "authorId", "INT");
                    createFieldSQL(ref myConnection, "RoomTVToolsEvents", "StartDate", "DATETIME");
                    createFieldSQL(ref myConnection, "RoomTVToolsEvents", "EndDate", "DATETIME");
                    createFieldSQL(ref myConnection, "RoomTVToolsEvents", "CreatedDate", "DATETIME");
                    createFieldSQL(ref myConnection, "RoomTVToolsEvents", "lastModifiedDate", "DATETIME");
                    createFieldSQL(ref myConnection, "RoomTVToolsEvents", "lastModifiedBy", "NVARCHAR(512)");
                    createFieldSQL(ref myConnection, "RoomTVToolsEvents", "lastModifiedId", "INT");
                    createFieldSQL(ref myConnection, "RoomTVToolsEvents", "Param1", "text");
                    createFieldSQL(ref myConnection, "RoomTVToolsEvents", "Param2", "text");
                    createFieldSQL(ref myConnection, "RoomTVToolsEvents", "Param3", "text");
                    createFieldSQL(ref myConnection, "RoomTVToolsEvents", "Param4", "text");
                    createFieldSQL(ref myConnection, "RoomTVToolsEvents", "Param5", "text");
                    createFieldSQL(ref myConnection, "RoomTVToolsEvents", "title", "NVARCHAR(512)");
                    // description is text while title and the other descriptive columns are
                    // NVARCHAR(512), so only description is limited to LIKE or IS NULL tests.
                    createFieldSQL(ref myConnection, "RoomTVToolsEvents", "description", "text");
                    createFieldSQL(ref myConnection, "RoomTVToolsEvents", "participants", "NVARCHAR(512)");
                    createFieldSQL(ref myConnection, "RoomTVToolsEvents", "attachment1", "NVARCHAR(512)");
                    createFieldSQL(ref myConnection, "RoomTVToolsEvents", "attachment2", "NVARCHAR(512)");
                    createFieldSQL(ref myConnection, "RoomTVToolsEvents", "attachment3", "NVARCHAR(512)");
                    createFieldSQL(ref myConnection, "RoomTVToolsEvents", "colorID", "NVARCHAR(512)");
                    createFieldSQL(ref myConnection, "RoomTVToolsEvents", "categories", "NVARCHAR(512)");
                    createFieldSQL(ref myConnection, "RoomTVToolsEvents", "location", "NVARCHAR(512)");
                    createFieldSQL(ref myConnection, "RoomTVToolsEvents", "alterName", "NVARCHAR(512)");
                    createFieldSQL(ref myConnection, "RoomTVToolsEvents", "recurrenceType", "INT");
                    createFieldSQL(ref myConnection, "RoomTVToolsEvents", "recurrence", "NVARCHAR(512)");
                    createFieldSQL(ref myConnection, "RoomTVToolsEvents", "exception", "NVARCHAR(512)");
                    createFieldSQL(ref myConnection, "RoomTVToolsEvents", "recurringEventId", "INT");
                    createFieldSQL(ref myConnection, "RoomTVToolsEvents", "placeN", "NVARCHAR(512)");
                    createFieldSQL(ref myConnection, "RoomTVToolsEvents", "placeT", "NVARCHAR(512)");
                    createFieldSQL(ref myConnection, "RoomTVToolsEvents", "linked", "INT");
                    createFieldSQL(ref myConnection, "RoomTVToolsEvents", "synchro", "INT");
                    createFieldSQL(ref myConnection, "RoomTVToolsEvents", "confCode", "INT");
                    createFieldSQL(ref myConnection, "RoomTVToolsEvents", "confirmed", "INT");
                    createFieldSQL(ref myConnection, "RoomTVToolsEvents", "batId", "INT");
                    createFieldSQL(ref myConnection, "RoomTVToolsEvents", "solId", "INT");
                    createFieldSQL(ref myConnection, "RoomTVToolsEvents", "doNotShow", "INT");
                    createFieldSQL(ref myConnection, "RoomTVToolsEvents", "anonymous", "INT");

                    createTableSQL(ref myConnection, "RoomTVToolsEventsRecur", "compteur");
                    createFieldSQL(ref myConnection, "RoomTVToolsEventsRecur", "solId", "INT");
                    createFieldSQL(ref myConnection, "RoomTVToolsEventsRecur", "batId", "INT");
                    createFieldSQL(ref myConnection, "RoomTVToolsEventsRecur", "roomId", "INT");
                    // eventId is INT here, while RoomEvents and RoomTVToolsEvents store eventId as
                    // NVARCHAR(4000). Comparing the two makes SQL Server convert the string side
                    // to int, which throws on any non-numeric value.
                    createFieldSQL(ref myConnection, "RoomTVToolsEventsRecur", "eventId", "INT");
                    createFieldSQL(ref myConnection, "RoomTVToolsEventsRecur", "StartDate", "DATETIME");
                    createFieldSQL(ref myConnection, "RoomTVToolsEventsRecur", "EndDate", "DATETIME");

                    createTableSQL(ref myConnection, "Demandes", "compteur");
                    createFieldSQL(ref myConnection, "Demandes", "userLevelId", "INT");
                    createFieldSQL(ref myConnection, "Demandes", "demandParentId", "INT");
                    createFieldSQL(ref myConnection, "Demandes", "Created", "DATETIME");
                    createFieldSQL(ref myConnection, "Demandes", "CreatedId", "INT");
                    createFieldSQL(ref myConnection, "Demandes", "CreatedName", "NVARCHAR(512)");
                    createFieldSQL(ref myConnection, "Demandes", "LastUpdated", "DATETIME");
                    createFieldSQL(ref myConnection, "Demandes", "LastUpdatedId", "INT");
                    createFieldSQL(ref myConnection, "Demandes", "LastUpdatedName", "NVARCHAR(512)");
                    createFieldSQL(ref myConnection, "Demandes", "Status", "INT");
                    createFieldSQL(ref myConnection, "Demandes", "AssigneeId", "INT");
                    createFieldSQL(ref myConnection, "Demandes", "AssigneeName", "NVARCHAR(512)");
                    createFieldSQL(ref myConnection, "Demandes", "Priority", "INT");
                    createFieldSQL(ref myConnection, "Demandes", "AuthorId", "INT");
                    createFieldSQL(ref myConnection, "Demandes", "AuthorName", "NVARCHAR(512)");
                    createFieldSQL(ref myConnection, "Demandes", "Title", "NVARCHAR(512)");
                    createFieldSQL(ref myConnection, "Demandes", "ContentForFrontEnd", "text");
                    createFieldSQL(ref myConnection, "Demandes", "Extra", "text");
                    createFieldSQL(ref myConnection, "Demandes", "StoreName", "NVARCHAR(512)");
                    createFieldSQL(ref myConnection, "Demandes", "CategoryId", "INT");
                    createFieldSQL(ref myConnection, "Demandes", "CategoryName", "NVARCHAR(512)");
                    // TicketID is a plain INT column with no default or uniqueness added here.
                    // Nothing in this method links it to the TicketID row seeded in Sequences
                    // further down.
                    createFieldSQL(ref myConnection, "Demandes", "TicketID", "INT");

                    //techniciens de la table Everywhere
                    createTableSQL(ref myConnection, "EveryWhereTechniciens", "compteur");
                    createFieldSQL(ref myConnection, "EveryWhereTechniciens", "TechnicienId", "INT");
                    createFieldSQL(ref myConnection, "EveryWhereTechniciens", "TechnicienFullName", "NVARCHAR(512)");
                    createFieldSQL(ref myConnection, "EveryWhereTechniciens", "userLevelId", "INT");
                    createFieldSQL(ref myConnection, "EveryWhereTechniciens", "userLevelName", "NVARCHAR(512)");
                    createFieldSQL(ref myConnection, "EveryWhereTechniciens", "Created", "DATETIME");
                    createFieldSQL(ref myConnection, "EveryWhereTechniciens", "CreatedId", "INT");
                    createFieldSQL(ref myConnection, "EveryWhereTechniciens", "CreatedName", "NVARCHAR(512)");
                    createFieldSQL(ref myConnection, "EveryWhereTechniciens", "LastUpdated", "DATETIME");
                    createFieldSQL(ref myConnection, "EveryWhereTechniciens", "LastUpdatedId", "INT");
                    createFieldSQL(ref myConnection, "EveryWhereTechniciens", "LastUpdatedName", "NVARCHAR(512)");
                    createFieldSQL(ref myConnection, "EveryWhereTechniciens", "StartDate", "DATETIME");
                    createFieldSQL(ref myConnection, "EveryWhereTechniciens", "EndDate", "DATETIME");
                    // Extra is text, like ContentForFrontEnd on Demandes, so the same LIKE-only
                    // comparison limits apply.
                    createFieldSQL(ref myConnection, "EveryWhereTechniciens", "Extra", "text");
                    
                    // Créer la table UserSessionCache si elle n'existe pas
                    createTableSQL(ref myConnection, "UserSessionCache", "compteur");
                    // Each type string carries NOT NULL. SQL Server only accepts adding a NOT NULL
                    // column without a default to a table that has no rows, so these columns
                    // depend on being added while UserSessionCache is still empty. Every insert
                    // must then supply all six values, LastAccess and ExpiresAt included.
                    createFieldSQL(ref myConnection, "UserSessionCache", "GuidId", "NVARCHAR(50) NOT NULL");
                    createFieldSQL(ref myConnection, "UserSessionCache", "UserEmail", "NVARCHAR(255) NOT NULL");
                    createFieldSQL(ref myConnection, "UserSessionCache", "UserId", "INT NOT NULL");
                    // NVARCHAR(MAX) cannot be an index key column, so UserData can be stored and
                    // read but not indexed.
                    createFieldSQL(ref myConnection, "UserSessionCache", "UserData", "NVARCHAR(MAX) NOT NULL");
                    createFieldSQL(ref myConnection, "UserSessionCache", "LastAccess", "DATETIME NOT NULL");
                    createFieldSQL(ref myConnection, "UserSessionCache", "ExpiresAt", "DATETIME NOT NULL");

                    // Créer la table Sequences si elle n'existe pas
                    createTableSQL(ref myConnection, "Sequences", "compteur");
                    // SequenceName is nullable. The unique index built on it below treats NULLs as
                    // equal, so at most one row may have a NULL SequenceName.
                    createFieldSQL(ref myConnection, "Sequences", "SequenceName", "NVARCHAR(100)");
                    // CurrentValue has no identity or default. The seed row below sets it, and
                    // nothing in this method changes it afterwards.
                    createFieldSQL(ref myConnection, "Sequences", "CurrentValue", "INT");
                    createFieldSQL(ref myConnection, "Sequences", "Description", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "Sequences", "Created", "DATETIME");
                    createFieldSQL(ref myConnection, "Sequences", "LastUpdated", "DATETIME");

                    // Créer la table RecordSetCache si elle n'existe pas
                    createTableSQL(ref myConnection, "RecordSetCache", "Id");
                    // SourceUrl can reach 4000 bytes, which is too wide for an index key, so the
                    // indexes below use the 64-character UrlHash column instead.
                    createFieldSQL(ref myConnection, "RecordSetCache", "SourceUrl", "NVARCHAR(2000)");
                    createFieldSQL(ref myConnection, "RecordSetCache", "UrlHash", "VARCHAR(64)");
                    createFieldSQL(ref myConnection, "RecordSetCache", "CachePath", "NVARCHAR(500)");
                    // The RecordSetCache date columns are DATETIME2, not the DATETIME used
                    // elsewhere, so comparisons with DATETIME columns in other tables involve an
                    // implicit conversion.
                    createFieldSQL(ref myConnection, "RecordSetCache", "LastFetch", "DATETIME2");
                    createFieldSQL(ref myConnection, "RecordSetCache", "LastAccess", "DATETIME2");
                    createFieldSQL(ref myConnection, "RecordSetCache", "RefCount", "INT");
                    createFieldSQL(ref myConnection, "RecordSetCache", "ExpiresAt", "DATETIME2");
                    createFieldSQL(ref myConnection, "RecordSetCache", "SourceType", "VARCHAR(50)");
                    createFieldSQL(ref myConnection, "RecordSetCache", "UpdateFrequency", "INT");
                    createFieldSQL(ref myConnection, "RecordSetCache", "Title", "NVARCHAR(255)");
                    // IsPrivate, IsActive and IsFeatured are BIT and nullable. Only the defaults
                    // added below give new rows a value when an insert leaves them out.
                    createFieldSQL(ref myConnection, "RecordSetCache", "IsPrivate", "BIT");
                    createFieldSQL(ref myConnection, "RecordSetCache", "MediaRootId", "INT");
                    createFieldSQL(ref myConnection, "RecordSetCache", "MediaRootPath", "NVARCHAR(500)");
                    createFieldSQL(ref myConnection, "RecordSetCache", "CreatorUserId", "INT");
                    createFieldSQL(ref myConnection, "RecordSetCache", "IsActive", "BIT");
                    createFieldSQL(ref myConnection, "RecordSetCache", "LastDeviceAccess", "DATETIME2");
                    createFieldSQL(ref myConnection, "RecordSetCache", "DeactivatedDate", "DATETIME2");
                    createFieldSQL(ref myConnection, "RecordSetCache", "DeactivationReason", "VARCHAR(50)");
                    createFieldSQL(ref myConnection, "RecordSetCache", "ScheduledDeletionDate", "DATETIME2");
                    createFieldSQL(ref myConnection, "RecordSetCache", "IsFeatured", "BIT");
                    createFieldSQL(ref myConnection, "RecordSetCache", "FeaturedOrder", "INT");
                    createFieldSQL(ref myConnection, "RecordSetCache", "FeaturedDate", "DATETIME2");
                    createFieldSQL(ref myConnection, "RecordSetCache", "FeaturedByUserId", "INT");
                    createFieldSQL(ref myConnection, "RecordSetCache", "DownloadDate", "DATETIME2");

                    // Ajouter les valeurs par défaut
                    AddDefaultConstraintSQL(ref myConnection, "RecordSetCache", "RefCount", "0");
                    // GETUTCDATE() records UTC rather than the server's local time. Code that
                    // compares LastFetch or LastAccess with local times is off by the server's UTC
                    // offset.
                    AddDefaultConstraintSQL(ref myConnection, "RecordSetCache", "LastFetch", "GETUTCDATE()");
                    AddDefaultConstraintSQL(ref myConnection, "RecordSetCache", "LastAccess", "GETUTCDATE()");
                    AddDefaultConstraintSQL(ref myConnection, "RecordSetCache", "DownloadDate", "GETUTCDATE()");
                    // With these defaults, a row inserted with only SourceUrl, UrlHash and
                    // CachePath starts with RefCount 0, IsPrivate 0, IsActive 1 and IsFeatured 0.
                    // New entries therefore count as active until something sets IsActive to 0.
                    AddDefaultConstraintSQL(ref myConnection, "RecordSetCache", "IsPrivate", "0");
                    AddDefaultConstraintSQL(ref myConnection, "RecordSetCache", "IsActive", "1");
                    AddDefaultConstraintSQL(ref myConnection, "RecordSetCache", "IsFeatured", "0");

                    // Créer les index
                    CreateIndexSQL(ref myConnection, "RecordSetCache", "IX_UrlHash", "UrlHash");
                    CreateIndexSQL(ref myConnection, "RecordSetCache", "IX_LastAccess", "LastAccess");
                    CreateIndexSQL(ref myConnection, "RecordSetCache", "IX_RecordSetCache_RefCount", "RefCount");
                    CreateIndexSQL(ref myConnection, "RecordSetCache", "IX_RecordSetCache_Title", "Title");
                    CreateIndexSQL(ref myConnection, "RecordSetCache", "IX_RecordSetCache_MediaRootId", "MediaRootId");
                    // Each call names a table, an index name and one column. The names do not
                    // share one prefix pattern (IX_UrlHash and IX_LastAccess beside the
                    // IX_RecordSetCache_ ones), and the raw checks below look up indexes by name,
                    // so new index names must not repeat existing ones.
                    CreateIndexSQL(ref myConnection, "RecordSetCache", "IX_RecordSetCache_IsActive", "IsActive");

                    // Créer l'index unique pour la séquence (en SQL brut car createFieldSQL ne supporte pas les index uniques)
                    string createSequenceIndex = @"
    IF NOT EXISTS (
        SELECT * FROM sys.indexes 
        WHERE name='IX_Sequences_SequenceName' AND object_id = OBJECT_ID('Sequences')
    )
    BEGIN
        CREATE UNIQUE INDEX IX_Sequences_SequenceName ON Sequences(SequenceName);
    END";

                    // This check filters sys.indexes by both the name and OBJECT_ID('Sequences'),
                    // so an index of the same name on another table does not stop this one from
                    // being created.
                    System.Data.SqlClient.SqlCommand createIndexCommand = new System.Data.SqlClient.SqlCommand(createSequenceIndex, myConnection);
                    // Must run after SequenceName exists. If duplicate SequenceName values are
                    // already stored, CREATE UNIQUE INDEX throws, and the catch skips the TicketID
                    // seed, the UserSessionCache indexes and the whole RefreshTokens section.
                    createIndexCommand.ExecuteNonQuery();




                    // Inserts the TicketID row only when no row of that name exists, starting
                    // CurrentValue at 1000 with UTC Created and LastUpdated. An existing row is
                    // left as it is, so a rerun never resets the counter: a CurrentValue of 1057
                    // stays 1057.
                    string initTicketID = @"
    IF NOT EXISTS (SELECT 1 FROM Sequences WHERE SequenceName = 'TicketID')
    BEGIN
        INSERT INTO Sequences (SequenceName, CurrentValue, Description, Created, LastUpdated) 
        VALUES ('TicketID', 1000, 'Séquence pour les numéros de tickets', GETUTCDATE(), GETUTCDATE());
    END";

                    // Runs after the unique index exists. Even if two runs both passed the NOT
                    // EXISTS check, the second INSERT would fail on the index rather than leave
                    // two TicketID rows.
                    System.Data.SqlClient.SqlCommand initTicketCmd = new System.Data.SqlClient.SqlCommand(initTicketID, myConnection);
                    initTicketCmd.ExecuteNonQuery();


                    // Créer les index uniques et autres si nécessaire
                    sqlStr = "IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name = 'IX_UserSessionCache_GuidId') CREATE UNIQUE INDEX IX_UserSessionCache_GuidId ON UserSessionCache(GuidId);";
                    myCmd1 = new System.Data.SqlClient.SqlCommand(sqlStr, myConnection);
                    myCmd1.ExecuteNonQuery();

                    sqlStr = "IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name = 'IX_UserSessionCache_UserId') CREATE INDEX IX_UserSessionCache_UserId ON UserSessionCache(UserId);";
                    // Reuses the same command object with new text; it keeps the connection given
                    // in its constructor.
                    myCmd1.CommandText = sqlStr;
                    myCmd1.ExecuteNonQuery();

                    // Auth create tables in installer SQL must be same

                    // Créer la table RefreshTokens après les tables utilisateurs
                    createTableSQL(ref myConnection, "RefreshTokens", "id");
                    // Column types must match those created by the installer SQL, since both paths
                    // define the same table.
                    createFieldSQL(ref myConnection, "RefreshTokens", "token", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "RefreshTokens", "user_id", "INT");
                    createFieldSQL(ref myConnection, "RefreshTokens", "username", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "RefreshTokens", "issued_at", "DATETIME");
                    createFieldSQL(ref myConnection, "RefreshTokens", "expires_at", "DATETIME");
                    // is_revoked and is_trustedDevice get no default, so rows inserted without
                    // them hold NULL. A filter such as is_revoked = 0 does not match those NULL
                    // rows.
                    createFieldSQL(ref myConnection, "RefreshTokens", "is_revoked", "BIT");
                    createFieldSQL(ref myConnection, "RefreshTokens", "device_info", "NVARCHAR(1000)");
                    createFieldSQL(ref myConnection, "RefreshTokens", "ip_address", "NVARCHAR(50)");
                    createFieldSQL(ref myConnection, "RefreshTokens", "jwt_id", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "RefreshTokens", "is_trustedDevice", "BIT");
                    createFieldSQL(ref myConnection, "RefreshTokens", "logasEmail", "NVARCHAR(255)");

                    // Créer les index uniques et autres
                    sqlStr = "IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name = 'IX_RefreshTokens_Token') CREATE UNIQUE INDEX IX_RefreshTokens_Token ON RefreshTokens(token);";
                    myCmd1 = new System.Data.SqlClient.SqlCommand(sqlStr, myConnection);
                    myCmd1.ExecuteNonQuery();
                    myCmd1.Dispose();

                    // The remaining three are plain indexes with the same name-only existence
                    // check, so duplicate user_id, expires_at or jwt_id values are allowed.
                    sqlStr = "IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name = 'IX_RefreshTokens_UserId') CREATE INDEX IX_RefreshTokens_UserId ON RefreshTokens(user_id);";
                    myCmd1 = new System.Data.SqlClient.SqlCommand(sqlStr, myConnection);
                    myCmd1.ExecuteNonQuery();
                    myCmd1.Dispose();

                    sqlStr = "IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name = 'IX_RefreshTokens_ExpiresAt') CREATE INDEX IX_RefreshTokens_ExpiresAt ON RefreshTokens(expires_at);";
                    myCmd1 = new System.Data.SqlClient.SqlCommand(sqlStr, myConnection);
                    myCmd1.ExecuteNonQuery();
                    myCmd1.Dispose();

                    sqlStr = "IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name = 'IX_RefreshTokens_JwtId') CREATE INDEX IX_RefreshTokens_JwtId ON RefreshTokens(jwt_id);";
                    myCmd1 = new System.Data.SqlClient.SqlCommand(sqlStr, myConnection);
                    myCmd1.ExecuteNonQuery();
                    myCmd1.Dispose();
                }
            }
            catch (Exception ex)
            {
                if (ex.Message != null)
                {
                    // Every failure, from the root-name updates to the last index, is logged with
                    // the same prefix, so the message text is the only clue to which step failed.
                    // The exception is not rethrown, so the caller returns normally either way.
                    AjouteDebugSQL("Connect SQL error:" + ex.Message);
                }
                // error is written only on failure. A successful run leaves whatever value error
                // held before, so a caller must clear it before the call to tell a new failure
                // from an old one.
                error = ex.Message;
            }
        }
    }
}
