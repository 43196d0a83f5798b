using System;
using System.ServiceProcess;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Net.Mail;
using System.Net.Mime;
using System.Web;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Security.Principal;
using System.Data;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.Web.Security;
using System.Security.Authentication;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
namespace QuaviZo.sources
{
    //
    // CLASS sousFichier: management for tvt data base within local database
    // 
    //
    public partial class TVToolsLocalDatabase
    {
		//
		// FONCTION updateDatabaseDefinition
		//
		// Initialisation / correction de la database
		//
		// Parametres d'entree: myConnection : connection databse OLE
		// retour aucun
		//
		//Passage sur bdd mssql
		public	void updateDatabaseDefinition(ref OleDbConnection myConnection)
		{
			// v is the schema version this code brings the database to, vo is the number read from
			// databaseVersion (0 when absent or null), and fmaj becomes 1 when the upgrade block
			// must run. To add tables or columns, append calls to the block and raise v above
			// every stored value; otherwise databases already at v never run the new calls.
			int v=110;
			int vo=0;
			int fmaj=0;
			// The new number is written only once the upgrade block has run, as
			// updateDatabaseDefinitionCE does. Any exception from the version check or from the
			// upgrade block ends the method at the catch, which only logs the message; the number
			// stays as it was, so the upgrade runs again next time, and the caller gets no signal.
			string versionSt="";
			try {
			string es ="SELECT * FROM databaseVersion;";
			OleDbCommand myCommand = new OleDbCommand(es);
			myCommand.Connection = myConnection;

			// Only the first row of databaseVersion is used. If the table itself is missing,
			// ExecuteReader throws and nothing below runs.
			OleDbDataReader myReader = myCommand.ExecuteReader();
			if (myReader.Read())
			{
				//Table existe => update
				string vs=myReader["version"].ToString();
				// The number is read by column position 1 rather than by the name read just above,
				// so the table's second column must hold it; a null there leaves vo at 0 and
				// forces the upgrade.
				if (!myReader.IsDBNull(1))
				{
					vo=myReader.GetInt32(1);
				}
				myReader.Close();
				myCommand.Dispose();
				// Example: a stored 105 gives 105 < 110, so every row is set to 110 and the block
				// runs; a stored 110 or higher skips everything below.
				if (vo<v) {
				//update
					versionSt="UPDATE databaseVersion SET databaseVersion.[version]="+v+";";
					fmaj=1;
				}
			}
				else{
					myReader.Close();
					myCommand.Dispose();
					//Table n'existe pas , la creer et la valoriser
						es = "INSERT INTO databaseVersion([version]) VALUES (";
						 // Reached when databaseVersion returns no row. The row is inserted with
						 // the number written as a quoted literal, and the upgrade block then runs
						 // exactly as it does for an old version.
						 versionSt=es+"'"+v+"');";
					fmaj=1;
				}
			// Every call in this block runs on each upgrade, including those from earlier
			// versions, so the list is cumulative. Each createTable call, given the table name and
			// a second name such as compteur, comes ahead of the createField calls for that table.
			if (fmaj==1) {
					//Upgrade database
					//conversion  var bin -> char pour passage sur MSSQL
					es = "UPDATE mainOptions SET mainOptions.[bufMemo1]=?;";
					myCommand = new OleDbCommand(es);
					myCommand.Parameters.Add("@bufMemo1", OleDbType.Char, 255).Value= "";
					myCommand.Connection = myConnection;
					myCommand.ExecuteNonQuery();
					myCommand.Dispose();
					//conversion  var bin -> char pour passage sur MSSQL
					es = "UPDATE usersOptions SET usersOptions.[bufMemo1]=?;";
					myCommand = new OleDbCommand(es);
					myCommand.Parameters.Add("@bufMemo1", OleDbType.Char, 255).Value= "";
					myCommand.Connection = myConnection;
					myCommand.ExecuteNonQuery();
					myCommand.Dispose();
					//
					// listeCompany
                    createField(ref myConnection, "Companies", "key", "Memo");
                    //
                    // listeMediaItem
					createField(ref myConnection, "MediaItems", "company_ID", "Long");
					createField(ref myConnection, "MediaItems", "flag", "Yes/No");
					createField(ref myConnection, "MediaItems", "Duration", "Long");
                    createField(ref myConnection, "MediaItems", "paramSEI", "Memo");
                    createField(ref myConnection, "MediaItems", "condSEI", "Memo");
                    createField(ref myConnection, "MediaItems", "descriptionRTF", "Memo");
                    createField(ref myConnection, "MediaItems", "typeIDRens", "Long");
                    createField(ref myConnection, "MediaItems", "realName", "Text(255)");
                    createField(ref myConnection, "MediaItems", "created", "datetime");
					createField(ref myConnection, "MediaItems", "encoded", "Long");
                    //
                    // listeScheduleElemnt
                    createField(ref myConnection, "ScheduleElements", "paramSE", "Memo");
                    //
                    // listeScheduleElementItem
                    createField(ref myConnection, "ScheduleElementItems", "order", "Long");
                    createField(ref myConnection, "ScheduleElementItems", "condSEI", "Memo");
                    createField(ref myConnection, "ScheduleElementItems", "duration", "Long");
                    createField(ref myConnection, "ScheduleElementItems", "paramSEI", "Memo");
                    //
                    // listeGroup
                    createTable(ref myConnection, "ScheduleGroups", "compteur");
                    // ScheduleGroups gets more columns again further down (title, description,
                    // paramSEI, condSEI), so its layout is spread over two places in this list.
                    createField(ref myConnection, "ScheduleGroups", "level", "Long");
                    createField(ref myConnection, "ScheduleGroups", "name", "Text(50)");
					createField(ref myConnection, "ScheduleGroups", "company_ID", "Long");
					createField(ref myConnection, "ScheduleGroups", "dirType", "Long");
					createField(ref myConnection, "ScheduleGroups", "Duration", "Long");
                    //
                    // listeScheduleLevel
                    createField(ref myConnection, "ScheduleLevels", "paramSL", "Memo");
                    //
                    //listeMainOption
					createField(ref myConnection, "mainOptions", "bufMemo1", "Memo");
					createField(ref myConnection, "mainOptions", "bufMemo2", "Memo");
                    //
                    //listeUserOption
					createField(ref myConnection, "usersOptions", "bufMemo1", "Memo");
					createField(ref myConnection, "usersOptions", "bufMemo2", "Memo");
                    //
                    //listeUser
					createField(ref myConnection, "users", "startingLevel", "Long");
					createField(ref myConnection, "users", "rightString", "Memo");
					 //
                    // Group
                    createField(ref myConnection, "ScheduleGroups", "title", "Text(255)");
                    createField(ref myConnection, "ScheduleGroups", "description", "Text(255)");
                    createField(ref myConnection, "ScheduleGroups", "paramSEI", "Memo");
                    createField(ref myConnection, "ScheduleGroups", "condSEI", "Memo");
					//
					// listeUser
					createField(ref myConnection, "users", "startingLevelDesigns", "Long");
					createField(ref myConnection, "users", "startingLevelVideos", "Long");
					createField(ref myConnection, "users", "startingLevelGroups", "Long");
					createField(ref myConnection, "users", "startingLevelTemplates", "Long");
					// RensCategory is built here and continued at the catOrder to bufVS9 calls
					// below. chercheCategoryCE reads it by position 0 to 14 as compteur, catNum,
					// catName, catOrder, catColor, bufVX0 to bufVX9, which is the same order as
					// these calls, so keep that sequence.
					createTable(ref myConnection, "RensCategory", "compteur");
					createField(ref myConnection, "RensCategory", "catNum", "Long");
					createField(ref myConnection, "RensCategory", "catName", "Text(50)");
					//
					createTable(ref myConnection, "jobs", "compteur");
					createField(ref myConnection, "jobs", "typeJob", "Long");
					createField(ref myConnection, "jobs", "doneJob", "Long");
					createField(ref myConnection, "jobs", "errorJob", "Memo");
					createField(ref myConnection, "jobs", "numID", "Long");
					createField(ref myConnection, "jobs", "user", "Text(255)");
					createField(ref myConnection, "jobs", "creationDate", "datetime");
					createField(ref myConnection, "jobs", "effectiveDate", "datetime");
                    createField(ref myConnection, "jobs", "s1", "Text(255)");
                    createField(ref myConnection, "jobs", "s2", "Text(255)");
                    createField(ref myConnection, "jobs", "s3", "Text(255)");
                    createField(ref myConnection, "jobs", "s4", "Text(255)");
					createField(ref myConnection, "jobs", "s5", "Text(255)");
                    createField(ref myConnection, "jobs", "s6", "Text(255)");
                    createField(ref myConnection, "jobs", "s7", "Text(255)");
                    createField(ref myConnection, "jobs", "s8", "Text(255)");
					createField(ref myConnection, "jobs", "v1", "Long");
					createField(ref myConnection, "jobs", "v2", "Long");
					createField(ref myConnection, "jobs", "v3", "Long");
					createField(ref myConnection, "jobs", "v4", "Long");
					createField(ref myConnection, "jobs", "v5", "Long");
					createField(ref myConnection, "jobs", "v6", "Long");
					createField(ref myConnection, "jobs", "v7", "Long");
					createField(ref myConnection, "jobs", "v8", "Long");
					// Journal passes IDMachine as the createTable second argument, whereas the
					// other tables in this list pass compteur.
					createTable(ref myConnection, "Journal", "IDMachine");
					createField(ref myConnection, "Journal", "user", "Text(255)");
					createField(ref myConnection, "Journal", "connexionDate", "datetime");
					createField(ref myConnection, "Journal", "exitDate", "datetime");
					createField(ref myConnection, "Journal", "param", "Text(255)");
					createField(ref myConnection, "Journal", "val", "Long");
					createTable(ref myConnection, "JournalModif", "compteur");
					createField(ref myConnection, "JournalModif", "IDMachine", "Long");
					createField(ref myConnection, "JournalModif", "type", "Long");
					createField(ref myConnection, "JournalModif", "numID", "Long");
					createField(ref myConnection, "JournalModif", "lockDate", "datetime");
					createField(ref myConnection, "JournalModif", "unlockDate", "datetime");
					createField(ref myConnection, "JournalModif", "done", "Long");
					createField(ref myConnection, "JournalModif", "user", "Text(255)");
					// RensListeDef and RensFields get columns here without any createTable call
					// for them in this list.
					createField(ref myConnection, "RensListeDef", "defaultValue", "Long");
					createField(ref myConnection, "RensFields", "paramSEI", "Memo");
					createTable(ref myConnection, "RensMemo", "compteur");
					createField(ref myConnection, "RensMemo", "numID", "Long");
					createField(ref myConnection, "RensMemo", "numeroChamp", "Long");
					createField(ref myConnection, "RensMemo", "val", "Memo");
					// catOrder, catColor and bufVX0 to bufVX9 fill RensCategory positions 3 to 14.
					// bufVX0 holds the display position that chercheCategoryCE sorts on and
					// saveModifRensCategoryCE writes.
					createField(ref myConnection, "RensCategory", "catOrder", "Long");
					createField(ref myConnection, "RensCategory", "catColor", "Long");
					createField(ref myConnection, "RensCategory", "bufVX0", "Long");
					createField(ref myConnection, "RensCategory", "bufVX1", "Long");
					createField(ref myConnection, "RensCategory", "bufVX2", "Long");
					createField(ref myConnection, "RensCategory", "bufVX3", "Long");
					createField(ref myConnection, "RensCategory", "bufVX4", "Long");
					createField(ref myConnection, "RensCategory", "bufVX5", "Long");
					createField(ref myConnection, "RensCategory", "bufVX6", "Long");
					createField(ref myConnection, "RensCategory", "bufVX7", "Long");
					createField(ref myConnection, "RensCategory", "bufVX8", "Long");
					createField(ref myConnection, "RensCategory", "bufVX9", "Long");
					createField(ref myConnection, "RensCategory", "bufVS0", "Text(255)");
					createField(ref myConnection, "RensCategory", "bufVS1", "Text(255)");
					createField(ref myConnection, "RensCategory", "bufVS2", "Text(255)");
					createField(ref myConnection, "RensCategory", "bufVS3", "Text(255)");
					createField(ref myConnection, "RensCategory", "bufVS4", "Text(255)");
					createField(ref myConnection, "RensCategory", "bufVS5", "Text(255)");
					createField(ref myConnection, "RensCategory", "bufVS6", "Text(255)");
					createField(ref myConnection, "RensCategory", "bufVS7", "Text(255)");
					createField(ref myConnection, "RensCategory", "bufVS8", "Text(255)");
					createField(ref myConnection, "RensCategory", "bufVS9", "Text(255)");
					createTable(ref myConnection, "userProfiles", "compteur");
					createField(ref myConnection, "userProfiles", "profile", "Text(255)");
					createField(ref myConnection, "userProfiles", "profileName", "Text(255)");
					createTable(ref myConnection, "Serveurs", "compteur");
					createField(ref myConnection, "Serveurs", "Company", "Text(255)");
					createField(ref myConnection, "Serveurs", "key1", "Text(255)");
					createField(ref myConnection, "Serveurs", "key2", "Text(255)");
					createField(ref myConnection, "Serveurs", "URL", "Text(255)");
					// This column name contains a space, so any SQL statement that refers to it
					// must put it in brackets.
					createField(ref myConnection, "Serveurs", "Last Connexion", "Text(255)");
					createField(ref myConnection, "Serveurs", "Problem", "Long");
					createField(ref myConnection, "Companies", "key1", "Long");
					createField(ref myConnection, "users", "startingLevelTemplates1", "Text(255)");
					createField(ref myConnection, "users", "Admin", "Long");
					createField(ref myConnection, "users", "referencedUser", "Long");
					createField(ref myConnection, "users", "startingLevelDatabase", "Long");
					createField(ref myConnection, "users", "startingLevelTemplates1b", "Long");
					createTable(ref myConnection, "Applications", "compteur");
					createField(ref myConnection, "Applications", "company_ID", "Long");
					createField(ref myConnection, "Applications", "name", "Text(255)");
					createField(ref myConnection, "Applications", "Bdds", "Text(255)");
					createField(ref myConnection, "Applications", "Level", "Long");
					createField(ref myConnection, "Applications", "Param1", "Memo");
					createField(ref myConnection, "Applications", "Param2", "Memo");
					createField(ref myConnection, "Applications", "Param3", "Memo");
					createField(ref myConnection, "Applications", "Param4", "Memo");
					createField(ref myConnection, "Applications", "Param5", "Memo");
					createField(ref myConnection, "Applications", "dirType", "Long");
					createTable(ref myConnection, "ApplicationItems", "compteur");
					createField(ref myConnection, "ApplicationItems", "dashboard", "Long");
					createField(ref myConnection, "ApplicationItems", "type", "Long");
					createField(ref myConnection, "ApplicationItems", "mid", "Long");
					createField(ref myConnection, "ApplicationItems", "order", "Long");
					createField(ref myConnection, "ApplicationItems", "name", "Text(255)");
					createField(ref myConnection, "ApplicationItems", "Param1", "Memo");
					createField(ref myConnection, "ApplicationItems", "Param2", "Memo");
					createField(ref myConnection, "ApplicationItems", "Param3", "Memo");
					createField(ref myConnection, "ApplicationItems", "Param4", "Memo");
					createField(ref myConnection, "ApplicationItems", "Param5", "Memo");
					createField(ref myConnection, "users", "dashboardNum", "Long");
					createTable(ref myConnection, "Languages", "compteur");
					createField(ref myConnection, "Languages", "name", "Text(50)");
					createField(ref myConnection, "Languages", "extension", "Text(50)");
					createField(ref myConnection, "Languages", "Default", "Long");
					createField(ref myConnection, "Languages", "filename", "Text(255)");
					createField(ref myConnection, "Languages", "order", "Long");
					createField(ref myConnection, "users", "startingLevelDashboard", "Long");
					createField(ref myConnection, "users", "startingLevelCommands", "Long");
					createField(ref myConnection, "users", "startingLevelMD", "Long");
					createTable(ref myConnection, "scheduledJobs", "compteur");
					createField(ref myConnection, "scheduledJobs", "company_ID", "Long");
					createField(ref myConnection, "scheduledJobs", "level", "Long");
					createField(ref myConnection, "scheduledJobs", "name", "Text(255)");
					createField(ref myConnection, "scheduledJobs", "type", "Long");
					createField(ref myConnection, "scheduledJobs", "recurType", "Long");
					createField(ref myConnection, "scheduledJobs", "recurInterval", "Long");
					createField(ref myConnection, "scheduledJobs", "beginDate", "datetime");
					createField(ref myConnection, "scheduledJobs", "endDate", "datetime");
					createField(ref myConnection, "scheduledJobs", "jobDate", "datetime");
					createField(ref myConnection, "scheduledJobs", "lastExecuted", "datetime");
					createField(ref myConnection, "scheduledJobs", "Param1", "Memo");
					createField(ref myConnection, "scheduledJobs", "Param2", "Memo");
					createField(ref myConnection, "scheduledJobs", "Param3", "Memo");
					createField(ref myConnection, "scheduledJobs", "Param4", "Memo");
					createField(ref myConnection, "scheduledJobs", "Param5", "Memo");
					createTable(ref myConnection, "MMessages", "compteur");
					createField(ref myConnection, "MMessages", "company_ID", "Long");
					createField(ref myConnection, "MMessages", "name", "Text(255)");
					createField(ref myConnection, "MMessages", "Bdds", "Text(255)");
					createField(ref myConnection, "MMessages", "Level", "Long");
					createField(ref myConnection, "MMessages", "Param1", "Memo");
					createField(ref myConnection, "MMessages", "Param2", "Memo");
					createField(ref myConnection, "MMessages", "Param3", "Memo");
					createField(ref myConnection, "MMessages", "Param4", "Memo");
					createField(ref myConnection, "MMessages", "Param5", "Memo");
					createField(ref myConnection, "MMessages", "dirType", "Long");
					createTable(ref myConnection, "MMessageItems", "compteur");
					createField(ref myConnection, "MMessageItems", "dashboard", "Long");
					createField(ref myConnection, "MMessageItems", "type", "Long");
					createField(ref myConnection, "MMessageItems", "mid", "Long");
					createField(ref myConnection, "MMessageItems", "order", "Long");
					createField(ref myConnection, "MMessageItems", "name", "Text(255)");
					createField(ref myConnection, "MMessageItems", "Param1", "Memo");
					createField(ref myConnection, "MMessageItems", "Param2", "Memo");
					createField(ref myConnection, "MMessageItems", "Param3", "Memo");
					createField(ref myConnection, "MMessageItems", "Param4", "Memo");
					createField(ref myConnection, "MMessageItems", "Param5", "Memo");
					createField(ref myConnection, "MMessageItems", "dt", "datetime");
					createField(ref myConnection, "users", "startingLevelMessage", "Long");
					createField(ref myConnection, "users", "param1", "Memo");
					createField(ref myConnection, "users", "param2", "Memo");
					createField(ref myConnection, "users", "param3", "Memo");
					createField(ref myConnection, "users", "param4", "Memo");
					createField(ref myConnection, "users", "param5", "Memo");
					createTable(ref myConnection, "Licences", "compteur");
					createField(ref myConnection, "Licences", "Level", "Long");
					createField(ref myConnection, "Licences", "name", "Text(255)");
					createField(ref myConnection, "Licences", "Param1", "Memo");
					createField(ref myConnection, "Licences", "Param2", "Memo");
					createField(ref myConnection, "Licences", "Param3", "Memo");
					//Booking app
					createField(ref myConnection, "ScheduleLevels", "ParamSL1", "Memo");
					createTable(ref myConnection, "bookingElt", "compteur");
					createField(ref myConnection, "bookingElt", "company_ID", "Long");
					createField(ref myConnection, "bookingElt", "filename", "Text(255)");
					createField(ref myConnection, "bookingElt", "mode", "Long");
					createField(ref myConnection, "bookingElt", "mode1", "Long");
					createField(ref myConnection, "bookingElt", "Description", "Memo");
					createField(ref myConnection, "bookingElt", "nbreJours", "Long");
					createField(ref myConnection, "bookingElt", "nbreJours1", "Long");
					createField(ref myConnection, "bookingElt", "url", "Text(255)");
					createField(ref myConnection, "bookingElt", "user", "Text(255)");
					createField(ref myConnection, "bookingElt", "password", "Text(255)");
					createField(ref myConnection, "bookingElt", "logoID", "Long");
					createField(ref myConnection, "bookingElt", "logo", "Text(255)");
					createField(ref myConnection, "bookingElt", "calendarNum", "Long");
					createField(ref myConnection, "bookingElt", "TVTKeyID", "Text(255)");
					createField(ref myConnection, "bookingElt", "TVTKeyRoomListG", "Text(255)");
					createField(ref myConnection, "bookingElt", "Flags1", "Long");
					createField(ref myConnection, "bookingElt", "Flags2", "Long");
					createField(ref myConnection, "bookingElt", "Param1", "Memo");
					createField(ref myConnection, "bookingElt", "Param2", "Memo");
					createField(ref myConnection, "bookingElt", "Param3", "Memo");
					createField(ref myConnection, "bookingElt", "Param4", "Memo");
					createField(ref myConnection, "bookingElt", "Param5", "Memo");
					createTable(ref myConnection, "Site", "compteur");
					createField(ref myConnection, "Site", "bookingElt", "Long");
					createField(ref myConnection, "Site", "name", "Text(255)");
					createField(ref myConnection, "Site", "Description", "Memo");
					createField(ref myConnection, "Site", "Flags1", "Long");
					createField(ref myConnection, "Site", "Flags2", "Long");
					createField(ref myConnection, "Site", "Param1", "Memo");
					createField(ref myConnection, "Site", "Param2", "Memo");
					createField(ref myConnection, "Site", "Param3", "Memo");
					createField(ref myConnection, "Site", "Param4", "Memo");
					createField(ref myConnection, "Site", "Param5", "Memo");
					createTable(ref myConnection, "Room", "compteur");
					createField(ref myConnection, "Room", "site", "Long");
					createField(ref myConnection, "Room", "name", "Text(255)");
					createField(ref myConnection, "Room", "Description", "Memo");
					createField(ref myConnection, "Room", "calendarName", "Text(255)");
					createField(ref myConnection, "Room", "calendarID", "Text(255)");
					createField(ref myConnection, "Room", "user", "Text(255)");
					createField(ref myConnection, "Room", "password", "Text(255)");
					createField(ref myConnection, "Room", "type", "Long");
					createField(ref myConnection, "Room", "capacity", "Long");
					createField(ref myConnection, "Room", "Flags1", "Long");
					createField(ref myConnection, "Room", "Flags2", "Long");
					createField(ref myConnection, "Room", "logoID", "Long");
					createField(ref myConnection, "Room", "logo", "Text(255)");
					createField(ref myConnection, "Room", "mid", "Long");
					createField(ref myConnection, "Room", "order", "Long");
					createField(ref myConnection, "Room", "Param1", "Memo");
					createField(ref myConnection, "Room", "Param2", "Memo");
					createField(ref myConnection, "Room", "Param3", "Memo");
					createField(ref myConnection, "Room", "Param4", "Memo");
					createField(ref myConnection, "Room", "Param5", "Memo");
					createField(ref myConnection, "MediaItems", "masterLevel", "Long");
					createField(ref myConnection, "users", "headLevelDesigns", "Long");
					createField(ref myConnection, "users", "headLevelVideos", "Long");
					createField(ref myConnection, "users", "headLevelTemplates", "Long");
					createField(ref myConnection, "users", "headLevelDatabase", "Long");
					createField(ref myConnection, "users", "headLevelTemplates1b", "Long");
					createField(ref myConnection, "users", "headLevel", "Long");
					createField(ref myConnection, "ScheduleLevels", "masterLevel", "Long");
					createField(ref myConnection, "users", "bookingConfigurationNum", "Long");

					myCommand= new OleDbCommand(versionSt);
					myCommand.Connection = myConnection;
					myCommand.ExecuteNonQuery();
					myCommand.Dispose();
				}
			//Fin d'upgrade
		}
		catch (Exception e)
		{
			// The message is logged with the method name as a prefix and is not rethrown.
			TVT.AjouteDebug("updateDatabaseDefinition error:"+e.Message);
		}
		//end
		}
        //
        // FONCTION cleanBackupDatabase
        // Suppression backups anciennes des bases
        // Needed before BackupDatabase
        //
        // Parametres d'entree: databasePath lieu de la base
        //						 databaseName nom de la base

        //
        // retour aucun
        //
        public void cleanBackupDatabase(string databasePath, string databaseName)
        {
            // Finds the dated backups of databaseName under databasePath\backups and deletes all
            // but one. Any failure, such as a name without a dot, is caught and logged.
            try
            {
                // Existing backup paths are collected newest first, because the loop below walks
                // back one day at a time.
                List<string> ls = new List<string>();

                DateTime dt = DateTime.Now;
                // name
                int i1 = databaseName.LastIndexOf(".");
                // Splits at the last dot, so "base.db" gives name "base". ext is not used, because
                // backup names take TVT.extDB instead. A name with no dot gives -1, and
                // Substring(0, -1) throws.
                string ext = databaseName.Substring(i1 + 1);
                string name = databaseName.Substring(0, i1);

                //verifie le nbre de fichiers
                TimeSpan ts = new TimeSpan(2, 0, 0, 0, 0);

                // on subtract this timespan from the current time to get your answer
                dt = dt.Subtract(ts);

                // dt already stands two days back, and each pass subtracts one more day before
                // checking. The 28 passes therefore test days D-3 through D-30 for a run on day D.
                // Copies from today, D-1 and D-2, and anything older than D-30, are never
                // examined.
                for (int i = 0; i < 28; i++)
                {
                    ts = new TimeSpan(1, 0, 0, 0, 0);

                    // utilisée pour compter le nbre de fichiers
                    dt = dt.Subtract(ts);
                    // This must match the name backupDatabase builds: name, a dash, the date as
                    // yyyy-MM-dd, a dot and TVT.extDB, inside the backups subfolder.
                    string fname1 = name + "-" + dt.ToString("yyyy-MM-dd") + "." + TVT.extDB;
                    string path1 = databasePath + @"\backups\" + fname1;
                    if (TVT.isFileExist(path1))
                    {
                        ls.Add(path1);
                    }
                }
                //on en supprime tant qu'on en a plus que de 2
                if (ls.Count > 1)
                {
                    // ls[0] is the newest copy found and ls[Count-1] the oldest, so every found
                    // copy except the oldest is deleted. Example: copies on D-3, D-5 and D-10 give
                    // ls = [D-3, D-5, D-10]; D-3 and D-5 are removed and D-10 stays. With zero or
                    // one copy found, nothing is deleted.
                    for (int i = 0; i < (ls.Count - 1); i++)
                    {
                        // A failing delete jumps to the catch, and the files not yet reached stay
                        // in place.
                        File.Delete(ls[i]);
                    }
                }

            }
            catch (Exception e)
            {
                TVT.AjouteDebug("backupDatabase error:" + e.Message);
            }
        }
        //
        // FONCTION BackupDatabase
        // Backup de la database 
        //
        // Parametres d'entree: databasePath lieu de la base
        //						 databaseName nom de la base

        //
        // retour aucun
        //
        public void backupDatabase(string databasePath, string databaseName)
        {
            // Pruning runs first on every call, even when today's copy already exists, so the D-3
            // to D-30 window is reduced before any new copy is added.
            cleanBackupDatabase(databasePath, databaseName);

            // copie de la database
            try
            {
                DateTime dt = DateTime.Now;
                // name
                int i1 = databaseName.LastIndexOf(".");
                string ext = databaseName.Substring(i1 + 1);
                string name = databaseName.Substring(0, i1);
                // Today's backup name, built the same way cleanBackupDatabase builds the names it
                // looks for. The same dot rule applies, so a name without a dot throws here and is
                // logged.
                string fname = name + "-" + dt.ToString("yyyy-MM-dd") + "." + TVT.extDB;
                string path1 = databasePath + @"\backups\" + fname;
                string path = databasePath + @"\" + databaseName;
                // At most one backup per calendar day: if today's file already exists, the method
                // does nothing more.
                if (!TVT.isFileExist(path1))
                {
                    //can create inconsistency if database is modified during backup...
                    //create backup
                    if (TVT.typeDB == 1) {
						// When TVT.typeDB is 1, the SQL Server Compact file is compacted in place
						// through SqlCeEngine with myConnectionString before the copy. A failure
						// there is kept in error, and the copy still goes ahead.
						try {
							SqlCeEngine se= new SqlCeEngine(myConnectionString);
							se.Compact(null);
							se.Dispose();
						}
						catch (Exception e) {
							error=e.Message;
						}
					}
                    // Called with the backup file path before the copy; File.Copy throws if the
                    // backups folder does not exist.
                    TVT.creeTousDirectory(path1);
                    // Copies the live file databasePath\databaseName. Overwrite is set, although
                    // the check above already rules out an existing target.
                    File.Copy(path, path1, true);
                }
            }
            catch (Exception e)
            {
                TVT.AjouteDebug("backupDatabase error:" + e.Message);
            }
        }
	//CE
	//
	// FONCTION chercheCategoryCE
	//
	// Cherche les categories de rens dans la table de configuration et retourne la categorie 0 et les n premieres categories.
	//
	//
        // Parametres maxC ; maximum de categories à retourner
        //

	//
	// retour : liste categories
	public List<rensCategory> chercheCategoryCE(int maxC)
	{
		// The list always starts with a built-in category (compteur -1, catNum 0, name from
		// message 88). It is followed by at most maxC RensCategory rows, ordered by their bufVX0
		// position.
		List<rensCategory> cl=new List<rensCategory>();
            SqlCeConnection myConnection = null;
			// TickCount is masked with Int32.MaxValue so the start time stays non-negative for the
			// duration logged at the end.
			int etime = (Environment.TickCount & Int32.MaxValue);

			// 0 means no limit, and any value at or above 46 is capped, so at most 46 rows are
			// read. Example: maxC 10 reads up to 10 rows and returns up to 11 entries, counting
			// the built-in one. A negative value is kept as given and stops the loop after the
			// first row.
			if (maxC==0 || maxC>=46) maxC=46;
            try
            {
                    //creation descriptions categories
                    rensCategory rc=new rensCategory();
                    // This entry is added before the query, so it is returned even when the
                    // database cannot be opened.
                    rc._compteur=-1;
                    rc._catNum=0;
                    rc._catName=TVT.getMessage(88);
                    cl.Add(rc);
                    List<rensCategory> cl1=new List<rensCategory>();
                    //recherche
                myConnection = new SqlCeConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    //recherche les valeurs impactées
                    string es = "SELECT RensCategory.* FROM RensCategory ORDER BY RensCategory.catNum;";
                    SqlCeCommand myCommand = new SqlCeCommand(es);
                    myCommand.Connection = myConnection;

                    // Rows come in catNum order.
                    SqlCeDataReader myReader = myCommand.ExecuteReader();
					int i=0;
                    while (myReader.Read())
                    {
                          rc = new rensCategory();
                          // Columns are read by position, so each read depends on the RensCategory
                          // layout built in updateDatabaseDefinition. A null column leaves the
                          // value the new rensCategory already holds.
                          if (!myReader.IsDBNull(0)) rc._compteur = myReader.GetInt32(0);
                          if (!myReader.IsDBNull(1)) rc._catNum = myReader.GetInt32(1);
                          if (!myReader.IsDBNull(2)) rc._catName = myReader.GetString(2);
                          if (!myReader.IsDBNull(3)) rc._catOrder = myReader.GetInt32(3);
                          if (!myReader.IsDBNull(4)) rc._catColor = myReader.GetInt32(4);
                          if (!myReader.IsDBNull(5)) rc._bufVX[0] = myReader.GetInt32(5);
                          if (!myReader.IsDBNull(6)) rc._bufVX[1] = myReader.GetInt32(6);
                          if (!myReader.IsDBNull(7)) rc._bufVX[2] = myReader.GetInt32(7);
                          if (!myReader.IsDBNull(8)) rc._bufVX[3] = myReader.GetInt32(8);
                          if (!myReader.IsDBNull(9)) rc._bufVX[4] = myReader.GetInt32(9);
                          if (!myReader.IsDBNull(10)) rc._bufVX[5] = myReader.GetInt32(10);
                          if (!myReader.IsDBNull(11)) rc._bufVX[6] = myReader.GetInt32(11);
                          if (!myReader.IsDBNull(12)) rc._bufVX[7] = myReader.GetInt32(12);
                          if (!myReader.IsDBNull(13)) rc._bufVX[8] = myReader.GetInt32(13);
                          if (!myReader.IsDBNull(14)) rc._bufVX[9] = myReader.GetInt32(14);
						  // i is the 1-based row count. A zero bufVX0 (a position never saved)
						  // takes the row position, and values above 46 are capped at 46. Example:
						  // a third row with bufVX0 0 gets 3.
						  i++;
						  if (rc._bufVX[0]==0) rc._bufVX[0]=i;
						  else if (rc._bufVX[0]>46) rc._bufVX[0]=46;

						  cl1.Add(rc);

							// Stops after maxC rows. Because rows arrive in catNum order, the rows
							// with the highest catNum are the ones left out.
							if (i>= maxC) break;

                    }
                    // The reader is closed before reordering; the rest works only on the in-memory
                    // list.
                    myReader.Close();
                    myReader.Dispose();
				}
				//Reordonne les  cl1
				for (int i=0;i<=46;i++) {
					// For each position from 0 to 46, the first remaining row whose bufVX0 equals
					// it moves to the result; position 0 never matches, because zeros were
					// replaced above. Example: rows A(3), B(1), C(30) in catNum order give B, A,
					// then C. If two rows both hold 2, the first comes at 2
					// and the second after all matched rows.
					for (int j=0;j<cl1.Count;j++) {
						if (cl1[j]._bufVX[0]== i) {
							cl.Add(cl1[j]);
							cl1.RemoveAt(j);
							break;
						}
					}
				}
				// Rows left over follow in their catNum order: positions above 46, negative
				// positions, and duplicates.
				for (int j=0;j<cl1.Count;j++) {
							cl.Add(cl1[j]);
				}
            }
            catch (Exception e)
            {
                // The message is kept in the error field, and the list built so far is returned,
                // which holds at least the built-in entry.
                error = e.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
			if (TVT.traceDuration) {
				// Elapsed milliseconds since etime; logged only when TVT.traceDuration is set.
				int i1 = ((Environment.TickCount & Int32.MaxValue) - etime);
				TVT.AjouteDebug("chercheCategory: duration of SQL: " + i1 + "ms");
			}
            return cl;
		}
        //
        // FONCTION  saveModifRensCategory1CE
        //
        // sauve la modif d'une categorie en passant pa sl'ole ... qui peut assurer la validité de wchar, mais pas la memoire entrainant une perte sur des parametres
        //
        // Parametres d'entree:  myConnection:objet OLE
        //						 rc: renscat
        //
        // retour : rien
        //
        public void saveModifRensCategory1CE(ref SqlCeConnection myConnection, rensCategory rc)
        {
            //preparation de requete:update structure complexe car utilisée pour des tableaux...
            string     es = "UPDATE RensCategory SET [catName]=?";
            // catName goes through the ? parameter, while catOrder, catColor and bufVX0 to bufVX9
            // are written as quoted literals. catNum and the bufVS columns are not touched.
            // Example: catOrder 2 and catColor 255 append ,[catOrder]='2',[catColor]='255'.
            es = es + ",[catOrder]='" + rc._catOrder + "'";
            es = es + ",[catColor]='" + rc._catColor + "'";
			int i;
            // All ten bufVX slots are written, so rc._bufVX must have at least ten entries.
            for (i = 0; i < 10; i++) es = es + ",[bufVX" + i + "]='" + rc._bufVX[i] + "'";
            //where
            es = es + " WHERE (([compteur])=" + (rc._compteur) + ");";
            // Only the row whose compteur equals rc._compteur changes; the built-in entry from
            // chercheCategoryCE carries -1. The full statement is logged before it runs.
            TVT.AjouteDebug("update effectueModifsIDString:" + es);
            SqlCeCommand myCommand = new SqlCeCommand(es);
            //catName
            if (rc._catName == null || rc._catName == "")
            {
                // An empty or null name is sent as an empty string with size 255.
                myCommand.Parameters.Add("@catName", SqlDbType.NVarChar, 255).Value = "";
            }
            else
            {
                // Size is (length + 1) * 2; for example, "News" gives 5 * 2 = 10.
                int len = rc._catName.Length;
                len++;
                myCommand.Parameters.Add("@catName", SqlDbType.NVarChar, len * 2).Value = rc._catName;
            }

			// The connection comes from the caller and must already be open. This method neither
			// opens nor closes it, and exceptions pass up to the caller.
			myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();


        }

        //
        // FONCTION  saveModifRensCategoryCE
        //
        // sauve la modif d'une categorie rens : on garde tout le tableau
        //
        // Parametres d'entree:rcl liste des categories
        //						 
        //
        // retour : rien
        //
        public void saveModifRensCategoryCE(List<rensCategory> rcl)
        {
            SqlCeConnection myConnection = null;
            // A null or empty list returns at once, without opening a connection.
            if (rcl == null || rcl.Count == 0)
            {
                return;
            }
            try
            {

                //Open database
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    // Opens the write connection string once and reuses it for every update in the
                    // loop.
                    myConnection.Open();
                    //save drop rule
                    for (int i = 0; i < rcl.Count; i++)
                    {
                        // Each category's bufVX0 becomes its 1-based list position, which also
                        // changes the objects in the caller's list. chercheCategoryCE later sorts
                        // on this value, so the order saved here is the order read back for
                        // positions 1 to 20. Example: [X, Y, Z] store 1, 2 and 3.
                        rcl[i]._bufVX[0] = (i + 1);//pb si categorie 0 non affichée, on la remet. elle est necessaire
                        // Rows are updated one by one without a transaction. A failure stops the
                        // loop, keeps the earlier rows as saved, and leaves the message in error.
                        saveModifRensCategory1CE(ref myConnection, rcl[i]);
                    }
                }
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

}
}
