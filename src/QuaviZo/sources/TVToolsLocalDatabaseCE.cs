/*
 * Keeps the local database current and reads or saves categories and field definitions. The schema
 * upgrade compares a stored version number with a fixed target and, only when the stored value is
 * behind, replays a long list of table and column creations. Two small updaters each write a
 * masterLevel value into one ScheduleLevels or MediaItems row. The backup pair keeps one dated
 * copy per day under a backups folder and thins older copies within a window of 3 to 30 days. The
 * category and field methods choose a path by TVT.typeDB: 1 and 2 go to other methods, and any
 * other value uses OLE DB here. Each public method opens and closes its own connection and reports
 * failures through the shared error field, TVT.AjouteDebug or both, while the helpers that take a
 * ref connection let exceptions reach their caller.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.IO;
using System.Text;
using System.Data.OleDb;
using System.Data.SqlServerCe;


namespace QuaviZo.sources
{
  // *****************************************************
  public partial class TVToolsLocalDatabase
  // *****************************************************
  {

    // *********************************************************
    public void updateSLLEltCE(int compteur, int level)
    // *********************************************************
    {
      // Sets masterLevel on the ScheduleLevels row whose compteur matches. That column is one of
      // those the schema upgrade adds, so the upgrade must have run first. Each call opens and
      // closes its own connection.
      SqlCeConnection myConnection = null;

      try
      {
        myConnection = new SqlCeConnection(myConnectionString);
        if (myConnection != null)
        {
            myConnection.Open();
          // Both values are ints, so the inserted text is only digits and a sign. level is written
          // as a quoted literal and depends on the database converting it for the column. A
          // compteur that matches no row updates nothing and raises no error.
          String s1 = "UPDATE ScheduleLevels SET ScheduleLevels.[masterLevel]='" + level + "' WHERE ((ScheduleLevels.[compteur])=" + compteur + ");";
          SqlCeCommand myCommand = new SqlCeCommand(s1);
          myCommand.Connection = myConnection;
          myCommand.ExecuteNonQuery();
          myCommand.Dispose();
        }
      }
      catch (Exception ex)
      {
        // A failure is logged and kept in the shared error field. error is only written on failure
        // and not cleared on success, so it can still hold a message from an earlier call.
        if (ex.Message != null) TVT.AjouteDebug("updateSLLEltCE1 error:" + ex.Message);
        error = ex.Message;
      }
      finally
      {
        // Runs even when Open or the command throws. The State check avoids closing a connection
        // that never opened, and Dispose releases it in both cases.
        if (myConnection != null)
        {
          if (myConnection.State == System.Data.ConnectionState.Open)
          {
            myConnection.Close();
          }
          myConnection.Dispose();
        }
      }
    }




    // *********************************************************
    public void updateMILEltCE(int compteur, int level)
    // *********************************************************
    {
      // Same steps as updateSLLEltCE, but against MediaItems, whose masterLevel column is also
      // created by the schema upgrade.
      SqlCeConnection myConnection = null;

      try
      {
        myConnection = new SqlCeConnection(myConnectionString);
        if (myConnection != null)
        {
            myConnection.Open();
          String s1 = "UPDATE MediaItems SET MediaItems.[masterLevel]='" + level + "' WHERE ((MediaItems.[compteur])=" + compteur + ");";
          SqlCeCommand myCommand = new SqlCeCommand(s1);
          myCommand.Connection = myConnection;
          myCommand.ExecuteNonQuery();
          myCommand.Dispose();
        }
      }
      catch (Exception ex)
      {
        if (ex.Message != null) TVT.AjouteDebug("updateMILEltCE1 error:" + ex.Message);
        // Same error handling as updateSLLEltCE: logged, stored in error, never thrown to the
        // caller.
        error = ex.Message;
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
    }



    // ***********************************************
    public String updateDatabaseDefinitionCE()
    // ***********************************************
    {
      // error is cleared first so the return value reflects only this call: null when the upgrade
      // finished, otherwise the exception message.
      error = null;
      SqlCeConnection myConnection = null;

      try
      {
        myConnection = new SqlCeConnection(myConnectionString);
        if (myConnection != null)
        {
            myConnection.Open();
          // The overload throws on any failure; the catch below turns that into the return value,
          // and the finally closes the connection.
          updateDatabaseDefinitionCE(ref myConnection);
        }
      }
      catch (Exception ex)
      {
        if (ex.Message != null) TVT.AjouteDebug("updateDatabaseDefinitionCE error:" + ex.Message);
        error = ex.Message;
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
      return(error);
    }

    // ***********************************************
    public void updateDatabaseDefinitionCE(ref SqlCeConnection myConnection)
    // ***********************************************
    {
      // Only the first row of databaseVersion is examined.
      String s1 = "SELECT * FROM databaseVersion;";
      SqlCeCommand myCommand = new SqlCeCommand(s1);
      myCommand.Connection = myConnection;
      // Target schema version. Any stored value below it triggers the full replay below. After
      // adding a createTableCE or createFieldCE call, raise this number, or databases already at
      // the old target will never run it.
      Int32 maxVersion = 110;
      Int32 currentVersion = 0;
      Int32 isChanged = 0;

      SqlCeDataReader myReader = myCommand.ExecuteReader();

        if (myReader.Read())
        {
          String s = myReader["version"].ToString();
          // currentVersion comes from the second column of the first row, and a NULL leaves it at
          // 0, which forces an upgrade. Example: a stored 105 is rewritten to 110 and isChanged
          // becomes 1; a stored 110 leaves everything untouched.
          if (!myReader.IsDBNull(1)) currentVersion = myReader.GetInt32(1);
          if (currentVersion < maxVersion)
          {
          s1 = "UPDATE databaseVersion SET databaseVersion.[version]=" + maxVersion + ";";
          isChanged = 1;
          }
        }
        else
        {
        // An empty databaseVersion table counts as a fresh database: a row holding maxVersion is
        // inserted and the full schema list runs.
        s1 = "INSERT INTO databaseVersion([version]) VALUES (";
        s1 = s1 + "'" + maxVersion + "');";
        isChanged = 1;
        }
      myReader.Close();
      myReader.Dispose();
      String versionSt = s1;

      // The block runs only when the version changed, and it replays the whole list each time.
      // That includes tables and columns created by earlier upgrades, so it also runs against
      // databases that already hold some of them.
      if (isChanged == 1)
      {
      // With no WHERE clause, bufMemo1 is set to an empty string in every row of mainOptions, and
      // the next statement does the same for usersOptions.
      s1 = "UPDATE mainOptions SET mainOptions.[bufMemo1]=?;";
      myCommand = new SqlCeCommand(s1);
      myCommand.Parameters.Add("@bufMemo1", System.Data.SqlDbType.NVarChar, 255).Value = "";
      myCommand.Connection = myConnection;
      myCommand.ExecuteNonQuery();
      myCommand.Dispose();

      s1 = "UPDATE usersOptions SET usersOptions.[bufMemo1]=?;";
      myCommand = new SqlCeCommand(s1);
        myCommand.Parameters.Add("@bufMemo1", System.Data.SqlDbType.NVarChar, 255).Value = "";
      myCommand.Connection = myConnection;
      myCommand.ExecuteNonQuery();
      myCommand.Dispose();

        // Each createTableCE call comes before the createFieldCE calls for its table, so the
        // columns have a table to go into. Keep that order when adding tables.
        createFieldCE(ref myConnection, "users", "flag", "INT");

        createTableCE(ref myConnection, "userProfiles", "compteur");
        createFieldCE(ref myConnection, "userProfiles", "profile", "NVARCHAR(255)");
        createFieldCE(ref myConnection, "userProfiles", "profileName", "NVARCHAR(255)");

        createTableCE(ref myConnection, "Serveurs", "compteur");
      createFieldCE(ref myConnection, "Serveurs", "Company", "NVARCHAR(255)");
        createFieldCE(ref myConnection, "Serveurs", "key1", "NVARCHAR(255)");
        createFieldCE(ref myConnection, "Serveurs", "key2", "NVARCHAR(255)");
      createFieldCE(ref myConnection, "Serveurs", "URL", "NVARCHAR(255)");
      createFieldCE(ref myConnection, "Serveurs", "Last Connexion", "NVARCHAR(255)");
        createFieldCE(ref myConnection, "Serveurs", "Problem", "INT");



        createFieldCE(ref myConnection, "Companies", "key1", "INT");


        createFieldCE(ref myConnection, "users", "startingLevelTemplates1", "NVARCHAR(255)");
      createFieldCE(ref myConnection, "users", "Admin", "INT");
      createFieldCE(ref myConnection, "users", "referencedUser", "INT");
      createFieldCE(ref myConnection, "users", "startingLevelDatabase", "INT");
      createFieldCE(ref myConnection, "users", "startingLevelTemplates1b", "INT");

        createTableCE(ref myConnection, "Applications", "compteur");
      createFieldCE(ref myConnection, "Applications", "company_ID", "INT");
      createFieldCE(ref myConnection, "Applications", "name", "NVARCHAR(255)");
      createFieldCE(ref myConnection, "Applications", "Bdds", "NVARCHAR(255)");
      createFieldCE(ref myConnection, "Applications", "Level", "INT");
      createFieldCE(ref myConnection, "Applications", "Param1", "NVARCHAR(4000)");
      createFieldCE(ref myConnection, "Applications", "Param2", "NVARCHAR(4000)");
      createFieldCE(ref myConnection, "Applications", "Param3", "NVARCHAR(4000)");
      createFieldCE(ref myConnection, "Applications", "Param4", "NVARCHAR(4000)");
      createFieldCE(ref myConnection, "Applications", "Param5", "NVARCHAR(4000)");
      createFieldCE(ref myConnection, "Applications", "dirType", "INT");

      createTableCE(ref myConnection, "ApplicationItems", "compteur");
      createFieldCE(ref myConnection, "ApplicationItems", "dashboard", "INT");
      createFieldCE(ref myConnection, "ApplicationItems", "type1", "INT");
      createFieldCE(ref myConnection, "ApplicationItems", "mid", "INT");
      createFieldCE(ref myConnection, "ApplicationItems", "order1", "INT");
      createFieldCE(ref myConnection, "ApplicationItems", "name", "NVARCHAR(255)");
      createFieldCE(ref myConnection, "ApplicationItems", "Param1", "NVARCHAR(4000)");
      createFieldCE(ref myConnection, "ApplicationItems", "Param2", "NVARCHAR(4000)");
      createFieldCE(ref myConnection, "ApplicationItems", "Param3", "NVARCHAR(4000)");
      createFieldCE(ref myConnection, "ApplicationItems", "Param4", "NVARCHAR(4000)");
      createFieldCE(ref myConnection, "ApplicationItems", "Param5", "NVARCHAR(4000)");


        createTableCE(ref myConnection, "MMessages", "compteur");
        createFieldCE(ref myConnection, "MMessages", "company_ID", "INT");
        createFieldCE(ref myConnection, "MMessages", "name", "NVARCHAR(255)");
        createFieldCE(ref myConnection, "MMessages", "Bdds", "NVARCHAR(255)");
        createFieldCE(ref myConnection, "MMessages", "Level", "INT");
        createFieldCE(ref myConnection, "MMessages", "Param1", "NVARCHAR(4000)");
        createFieldCE(ref myConnection, "MMessages", "Param2", "NVARCHAR(4000)");
        createFieldCE(ref myConnection, "MMessages", "Param3", "NVARCHAR(4000)");
        createFieldCE(ref myConnection, "MMessages", "Param4", "NVARCHAR(4000)");
        createFieldCE(ref myConnection, "MMessages", "Param5", "NVARCHAR(4000)");
        createFieldCE(ref myConnection, "MMessages", "dirType", "INT");

        createTableCE(ref myConnection, "MMessageItems", "compteur");
        createFieldCE(ref myConnection, "MMessageItems", "dashboard", "INT");
        createFieldCE(ref myConnection, "MMessageItems", "type1", "INT");
        createFieldCE(ref myConnection, "MMessageItems", "mid", "INT");
        createFieldCE(ref myConnection, "MMessageItems", "order1", "INT");
        createFieldCE(ref myConnection, "MMessageItems", "name", "NVARCHAR(255)");
        createFieldCE(ref myConnection, "MMessageItems", "Param1", "NVARCHAR(4000)");
        createFieldCE(ref myConnection, "MMessageItems", "Param2", "NVARCHAR(4000)");
        createFieldCE(ref myConnection, "MMessageItems", "Param3", "NVARCHAR(4000)");
        createFieldCE(ref myConnection, "MMessageItems", "Param4", "NVARCHAR(4000)");
        createFieldCE(ref myConnection, "MMessageItems", "Param5", "NVARCHAR(4000)");
        createFieldCE(ref myConnection, "MMessageItems", "dt", "DATETIME");


        createFieldCE(ref myConnection, "users", "dashboardNum", "INT");

        createTableCE(ref myConnection, "Languages", "compteur");
        createFieldCE(ref myConnection, "Languages", "name", "NVARCHAR(255)");
        createFieldCE(ref myConnection, "Languages", "extension", "NVARCHAR(255)");
        createFieldCE(ref myConnection, "Languages", "Default", "INT");
        createFieldCE(ref myConnection, "Languages", "filename", "NVARCHAR(255)");
        createFieldCE(ref myConnection, "Languages", "order1", "INT");

        createFieldCE(ref myConnection, "users", "startingLevelDashboard", "INT");

        createFieldCE(ref myConnection, "users", "startingLevelCommands", "INT");

        createFieldCE(ref myConnection, "users", "startingLevelMD", "INT");

        createTableCE(ref myConnection, "scheduledJobs", "compteur");
        createFieldCE(ref myConnection, "scheduledJobs", "company_ID", "INT");
        createFieldCE(ref myConnection, "scheduledJobs", "level", "INT");
        createFieldCE(ref myConnection, "scheduledJobs", "name", "NVARCHAR(255)");
        createFieldCE(ref myConnection, "scheduledJobs", "type", "INT");
        createFieldCE(ref myConnection, "scheduledJobs", "recurType", "INT");
        createFieldCE(ref myConnection, "scheduledJobs", "recurInterval", "INT");
        createFieldCE(ref myConnection, "scheduledJobs", "beginDate", "DATETIME");
        createFieldCE(ref myConnection, "scheduledJobs", "endDate", "DATETIME");
        createFieldCE(ref myConnection, "scheduledJobs", "jobDate", "DATETIME");
        createFieldCE(ref myConnection, "scheduledJobs", "lastExecuted", "DATETIME");
        createFieldCE(ref myConnection, "scheduledJobs", "Param1", "NVARCHAR(4000)");
        createFieldCE(ref myConnection, "scheduledJobs", "Param2", "NVARCHAR(4000)");
        createFieldCE(ref myConnection, "scheduledJobs", "Param3", "NVARCHAR(4000)");
        createFieldCE(ref myConnection, "scheduledJobs", "Param4", "NVARCHAR(4000)");
        createFieldCE(ref myConnection, "scheduledJobs", "Param5", "NVARCHAR(4000)");

        createFieldCE(ref myConnection, "MediaItems", "encoded", "INT");
        createFieldCE(ref myConnection, "jobs", "user", "NVARCHAR(255)");
        createFieldCE(ref myConnection, "users", "startingLevelMessage", "INT");

        createFieldCE(ref myConnection, "users", "param1", "NVARCHAR(4000)");
        createFieldCE(ref myConnection, "users", "param2", "NVARCHAR(4000)");
        createFieldCE(ref myConnection, "users", "param3", "NVARCHAR(4000)");
        createFieldCE(ref myConnection, "users", "param4", "NVARCHAR(4000)");
        createFieldCE(ref myConnection, "users", "param5", "NVARCHAR(4000)");

        createTableCE(ref myConnection, "Licences", "compteur");
        createFieldCE(ref myConnection, "Licences", "Level", "INT");
        createFieldCE(ref myConnection, "Licences", "name", "NVARCHAR(255)");
        createFieldCE(ref myConnection, "Licences", "Param1", "NVARCHAR(4000)");
        createFieldCE(ref myConnection, "Licences", "Param2", "NVARCHAR(4000)");
        createFieldCE(ref myConnection, "Licences", "Param3", "NVARCHAR(4000)");

        createFieldCE(ref myConnection, "ScheduleLevels", "ParamSL1", "NVARCHAR(4000)");

        createTableCE(ref myConnection, "bookingElt", "compteur");
        createFieldCE(ref myConnection, "bookingElt", "company_ID", "INT");
        createFieldCE(ref myConnection, "bookingElt", "filename", "NVARCHAR(255)");
        createFieldCE(ref myConnection, "bookingElt", "mode", "INT");
        createFieldCE(ref myConnection, "bookingElt", "mode1", "INT");
        createFieldCE(ref myConnection, "bookingElt", "Description", "NVARCHAR(4000)");
        createFieldCE(ref myConnection, "bookingElt", "nbreJours", "INT");
        createFieldCE(ref myConnection, "bookingElt", "nbreJours1", "INT");
        createFieldCE(ref myConnection, "bookingElt", "url", "NVARCHAR(255)");
        createFieldCE(ref myConnection, "bookingElt", "user", "NVARCHAR(255)");
        createFieldCE(ref myConnection, "bookingElt", "password", "NVARCHAR(255)");
        createFieldCE(ref myConnection, "bookingElt", "logoID", "INT");
        createFieldCE(ref myConnection, "bookingElt", "logo", "NVARCHAR(255)");
        createFieldCE(ref myConnection, "bookingElt", "calendarNum", "INT");
        createFieldCE(ref myConnection, "bookingElt", "TVTKeyID", "NVARCHAR(255)");
        createFieldCE(ref myConnection, "bookingElt", "TVTKeyRoomListG", "NVARCHAR(255)");
        createFieldCE(ref myConnection, "bookingElt", "Flags1", "INT");
        createFieldCE(ref myConnection, "bookingElt", "Flags2", "INT");
        createFieldCE(ref myConnection, "bookingElt", "Param1", "NVARCHAR(4000)");
        createFieldCE(ref myConnection, "bookingElt", "Param2", "NVARCHAR(4000)");
        createFieldCE(ref myConnection, "bookingElt", "Param3", "NVARCHAR(4000)");
        createFieldCE(ref myConnection, "bookingElt", "Param4", "NVARCHAR(4000)");
        createFieldCE(ref myConnection, "bookingElt", "Param5", "NVARCHAR(4000)");

        createTableCE(ref myConnection, "Site", "compteur");
        createFieldCE(ref myConnection, "Site", "bookingElt", "INT");
        createFieldCE(ref myConnection, "Site", "name", "NVARCHAR(255)");
        createFieldCE(ref myConnection, "Site", "Description", "NVARCHAR(4000)");
        createFieldCE(ref myConnection, "Site", "Flags1", "INT");
        createFieldCE(ref myConnection, "Site", "Flags2", "INT");
        createFieldCE(ref myConnection, "Site", "Param1", "NVARCHAR(4000)");
        createFieldCE(ref myConnection, "Site", "Param2", "NVARCHAR(4000)");
        createFieldCE(ref myConnection, "Site", "Param3", "NVARCHAR(4000)");
        createFieldCE(ref myConnection, "Site", "Param4", "NVARCHAR(4000)");
        createFieldCE(ref myConnection, "Site", "Param5", "NVARCHAR(4000)");

        createTableCE(ref myConnection, "Room", "compteur");
        createFieldCE(ref myConnection, "Room", "site", "INT");
        createFieldCE(ref myConnection, "Room", "name", "NVARCHAR(255)");
        createFieldCE(ref myConnection, "Room", "Description", "NVARCHAR(4000)");
        createFieldCE(ref myConnection, "Room", "calendarName", "NVARCHAR(255)");
        createFieldCE(ref myConnection, "Room", "calendarID", "NVARCHAR(255)");
        createFieldCE(ref myConnection, "Room", "user", "NVARCHAR(255)");
        createFieldCE(ref myConnection, "Room", "password", "NVARCHAR(255)");
        createFieldCE(ref myConnection, "Room", "type", "INT");
        createFieldCE(ref myConnection, "Room", "capacity", "INT");
        createFieldCE(ref myConnection, "Room", "Flags1", "INT");
        createFieldCE(ref myConnection, "Room", "Flags2", "INT");
        createFieldCE(ref myConnection, "Room", "logoID", "INT");
        createFieldCE(ref myConnection, "Room", "logo", "NVARCHAR(255)");
        createFieldCE(ref myConnection, "Room", "mid", "INT");
        createFieldCE(ref myConnection, "Room", "order", "INT");
        createFieldCE(ref myConnection, "Room", "Param1", "NVARCHAR(4000)");
        createFieldCE(ref myConnection, "Room", "Param2", "NVARCHAR(4000)");
        createFieldCE(ref myConnection, "Room", "Param3", "NVARCHAR(4000)");
        createFieldCE(ref myConnection, "Room", "Param4", "NVARCHAR(4000)");
        createFieldCE(ref myConnection, "Room", "Param5", "NVARCHAR(4000)");

        // This column is written by updateMILEltCE, and the ScheduleLevels masterLevel column
        // further down is written by updateSLLEltCE.
        createFieldCE(ref myConnection, "MediaItems", "masterLevel", "INT");

        createFieldCE(ref myConnection, "users", "headLevelDesigns", "INT");
        createFieldCE(ref myConnection, "users", "headLevelVideos", "INT");
        createFieldCE(ref myConnection, "users", "headLevelTemplates", "INT");
        createFieldCE(ref myConnection, "users", "headLevelDatabase", "INT");
        createFieldCE(ref myConnection, "users", "headLevelTemplates1b", "INT");
        createFieldCE(ref myConnection, "users", "headLevel", "INT");
        createFieldCE(ref myConnection, "ScheduleLevels", "masterLevel", "INT");

        createFieldCE(ref myConnection, "users", "bookingConfigurationNum", "INT");

        myCommand = new SqlCeCommand(versionSt);
        myCommand.Connection = myConnection;
        myCommand.ExecuteNonQuery();
        myCommand.Dispose();
      }
    }


    // ***********************************************
    public void cleanBackupDatabaseCE(String databasePath, String databaseName)
    // ***********************************************
    {
      try
      {
        List<String> fileList = new List<String>();
        DateTime t1 = DateTime.Now;
        // The name is split at its last dot. A name without a dot gives -1, and Substring(0, -1)
        // then throws, which the catch below only logs.
        Int32 i1 = databaseName.LastIndexOf(".");
        String s2 = databaseName.Substring(i1 + 1);
        String s1 = databaseName.Substring(0, i1);
        // The scan starts two days back and steps one more day before each check, so it probes 3
        // through 30 days ago (28 days), newest first. Backups from today and the two previous
        // days are never touched.
        TimeSpan ts1 = new TimeSpan(2, 0, 0, 0, 0);
        t1 = t1.Subtract(ts1);
        for (int i = 0; i < 28; i++)
        {
          ts1 = new TimeSpan(1, 0, 0, 0, 0); // 1 day
          t1 = t1.Subtract(ts1);
          // Names are built from the base name, a yyyy-MM-dd date and TVT.extDB, the same pattern
          // backupDatabaseCE uses to write backups.
          String s = s1 + "-" + t1.ToString("yyyy-MM-dd") + "." + TVT.extDB;
          String s3 = databasePath + "\\backups\\" + s;
          if (TVT.isFileExist(s3)) fileList.Add(s3);
        }
        // Every file found except the last is deleted, and the last is the oldest in the window.
        // Example: backups 4, 10 and 20 days old form a list of three; the 4- and 10-day files are
        // deleted and the 20-day file stays. A single match is kept.
        if (fileList.Count > 1)
        {
          for (int i2 = 0; i2 < fileList.Count - 1; i2++)
          {
            // If one delete throws, the remaining deletes are skipped and the error is only
            // logged.
            File.Delete(fileList[i2]);
          }
        }
      }
      catch (Exception ex)
      {
        TVT.AjouteDebug("backupDatabase error:" + ex.Message);
      }
    }


    // *********************************************************
    public void backupDatabaseCE(String databasePath, String databaseName)
    // *********************************************************
    {
      // Pruning through cleanBackupDatabase runs before today's copy is considered.
      cleanBackupDatabase(databasePath, databaseName);
      try
      {
        DateTime t1 = DateTime.Now;
        Int32 i1 = databaseName.LastIndexOf(".");
        String s2 = databaseName.Substring(i1 + 1);
        String s1 = databaseName.Substring(0, i1);
        // One backup per calendar day. The date in the name makes a second call on the same day
        // find the file and skip the copy.
        String s = s1 + "-" + t1.ToString("yyyy-MM-dd") + "." + TVT.extDB;
        String s3 = databasePath + "\\backups\\" + s;
        String s4 = databasePath + "\\" + databaseName;
        if (!TVT.isFileExist(s3))
        {
            // creeTousDirectory is given the full target path before the copy. File.Copy may
            // overwrite, but the existence check above means it only runs when no copy for today
            // exists.
            TVT.creeTousDirectory(s3);
            File.Copy(s4, s3, true);
        }
      }
      catch (Exception ex)
      {
        TVT.AjouteDebug("backupDatabase error:" + ex.Message);
      }
    }

    // *****************************************************
    public List<rensCategory> chercheCategory(Int32 maxC)
    // *****************************************************
    {
      // typeDB 1 and 2 hand off to chercheCategoryCE and chercheCategorySQL; any other value reads
      // through OLE DB below.
      if (TVT.typeDB == 1) return (chercheCategoryCE(maxC));
      if (TVT.typeDB == 2) return (chercheCategorySQL(maxC));

      List<rensCategory> rcl = new List<rensCategory>();
      OleDbConnection myConnection = null;
      // Masking with Int32.MaxValue clears the sign bit, so the tick count used for the duration
      // trace is never negative.
      Int32 startTime = Environment.TickCount & Int32.MaxValue;
      // maxC caps how many rows are read, and 0 or any value from 46 up means 46. A negative value
      // stops after the first row, because nbRead >= maxC is then true at once.
      if (maxC == 0 || maxC >= 46) maxC = 46;

      try
      {
        // The result always starts with a placeholder entry: compteur -1, catNum 0, and a name
        // from TVT.getMessage(88).
        rensCategory rc = new rensCategory();
        rc._compteur = -1;
        rc._catNum = 0;
        rc._catName = TVT.getMessage(88);
        rcl.Add(rc);
        List<rensCategory> unsortedList = new List<rensCategory>();
        myConnection = new OleDbConnection(myConnectionStringRead);
        if (myConnection != null)
        {
          myConnection.Open();
          String s1 = "SELECT RensCategory.* FROM RensCategory ORDER BY RensCategory.catNum;";
          OleDbCommand myCommand = new OleDbCommand(s1);
          myCommand.Connection = myConnection;
          OleDbDataReader myReader = myCommand.ExecuteReader();
          Int32 nbRead = 0;
          while (myReader.Read())
          {
            rensCategory rc1 = new rensCategory();
            // Fields are filled by column position 0 to 14: compteur, catNum, catName, catOrder,
            // catColor, then bufVX0 to bufVX9. The RensCategory column order must match, and NULL
            // columns keep the rensCategory defaults.
            if (!myReader.IsDBNull(0)) rc1._compteur = myReader.GetInt32(0);
            if (!myReader.IsDBNull(1)) rc1._catNum = myReader.GetInt32(1);
            if (!myReader.IsDBNull(2)) rc1._catName = myReader.GetString(2);
            if (!myReader.IsDBNull(3)) rc1._catOrder = myReader.GetInt32(3);
            if (!myReader.IsDBNull(4)) rc1._catColor = myReader.GetInt32(4);
            for (int i = 0; i < 10; i++)
            {
              if (!myReader.IsDBNull(5 + i)) rc1._bufVX[i] = myReader.GetInt32(5 + i);
            }
            nbRead++;
            // bufVX[0] holds the display order. Zero takes the row's 1-based read position, and
            // values above 46 are clamped to 46.
            if (rc1._bufVX[0] == 0) rc1._bufVX[0] = nbRead;
            else if (rc1._bufVX[0] > 46) rc1._bufVX[0] = 46;
            unsortedList.Add(rc1);
            if (nbRead >= maxC) break;
          }
          myReader.Close();
          myReader.Dispose();
        }
        // For each order value from 0 to 46, the first remaining row carrying that value is
        // placed, and everything left is then appended in catNum order. Negative values never
        // match here. Example: rows A, B, C with bufVX[0] of 2, 0, 2 become
        // 2, 2, 2 (B takes its read position 2); order 2 places A, and B and C follow as
        // leftovers.
        for (int order = 0; order <= 46; order++)
        {
          for (int i2 = 0; i2 < unsortedList.Count; i2++)
          {
            if (unsortedList[i2]._bufVX[0] == order)
            {
              rcl.Add(unsortedList[i2]);
              // RemoveAt followed by break keeps the inner index valid and places at most one row
              // for each order value.
              unsortedList.RemoveAt(i2);
              break;
            }
          }
        }
        for (int i3 = 0; i3 < unsortedList.Count; i3++) rcl.Add(unsortedList[i3]);
      }
      catch (Exception ex)
      {
        // Rows move into rcl only after reading finishes, so a failure during the query returns
        // just the placeholder. The message goes to error and is not logged.
        error = ex.Message;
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
      // The duration line is written only when TVT.traceDuration is set.
      if (TVT.traceDuration)
      {
        Int32 duration = (Environment.TickCount & Int32.MaxValue) - startTime;
        TVT.AjouteDebug("chercheCategory: duration of SQL: " + duration.ToString() + "ms");
      }
      return (rcl);
    }


    // *********************************************************
    public void saveModifRensCategory1(ref OleDbConnection myConnection, rensCategory rc)
    // *********************************************************
    {
      String mySt;
      Int32 i1;

      // catName is bound to the single ? placeholder. catOrder, catColor and the ten bufVX values
      // are ints written as quoted literals, and compteur selects the row to update.
      mySt = "UPDATE RensCategory SET [catName]=?,[catOrder]='" + rc._catOrder + "',[catColor]='" + rc._catColor + "'";
      for (i1 = 0; i1 < 10; i1++) mySt = mySt + ",[bufVX" + i1 + "]='" + rc._bufVX[i1] + "'";
      mySt = mySt + " WHERE (([compteur])=" + rc._compteur + ");";
      // The full statement text is logged on every save.
      TVT.AjouteDebug("update effectueModifsIDString:" + mySt);
      OleDbCommand myCommand = new OleDbCommand(mySt);
      // A null or empty name is bound as an empty string with size 255.
      if (rc._catName == null || rc._catName == "")
      {
        myCommand.Parameters.Add("@catName", OleDbType.Char, 255).Value = "";
      }
      else
      {
        // Otherwise the size is (length + 1) * 2; for example, a 5-character name gives 12.
        i1 = rc._catName.Length;
        i1++;
        myCommand.Parameters.Add("@catName", OleDbType.VarWChar, i1 * 2).Value = rc._catName;
      }
      myCommand.Connection = myConnection;
      // Exceptions are not caught here, so a failure ends the caller's loop.
      myCommand.ExecuteNonQuery();
    }


    // *********************************************************
    public void saveModifRensCategory(List<rensCategory> rcl)
    // *********************************************************
    {
      // typeDB 1 and 2 hand off to the CE and SQL savers; any other value saves through OLE DB
      // below.
      if (TVT.typeDB == 1)
      {
        saveModifRensCategoryCE(rcl);
        return;
      }
      if (TVT.typeDB == 2)
      {
        saveModifRensCategorySQL(rcl);
        return;
      }

      OleDbConnection myConnection = null;
      // A null or empty list returns before any connection is opened.
      if (rcl == null || rcl.Count == 0) return;

      try
      {
        myConnection = new OleDbConnection(myConnectionString);
        if (myConnection != null)
        {
          myConnection.Open();
          for (int i = 0; i < rcl.Count; i++)
          {
            // bufVX[0] is overwritten with the 1-based list position, so the list's current order
            // becomes the stored display order that chercheCategory sorts by. The caller's objects
            // are changed in place.
            rcl[i]._bufVX[0] = i + 1;
            // Each entry is its own UPDATE on one shared connection. If one throws, earlier rows
            // keep their new values and later ones are not written.
            saveModifRensCategory1(ref myConnection, rcl[i]);
          }
        }
      }
      catch (Exception ex)
      {
        error = ex.Message;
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
    }


    // *****************************************************
    public List<Champs> chercheChamps()
    // *****************************************************
    {
      // typeDB 1 and 2 hand off to chercheChampsCE and chercheChampsSQL; any other value reads
      // through OLE DB below.
      if (TVT.typeDB == 1) return (chercheChampsCE());
      if (TVT.typeDB == 2) return (chercheChampsSQL());

      List<Champs> champsList = new List<Champs>();
      OleDbConnection myConnection = null;
      Int32 startTime = Environment.TickCount & Int32.MaxValue;

      try
      {
        myConnection = new OleDbConnection(myConnectionStringRead);
        if (myConnection != null)
        {
          myConnection.Open();
          // Rows arrive sorted by ordreChamp and are added in that order; no further sorting
          // happens.
          String s1 = "SELECT RensFields.* FROM RensFields ORDER BY RensFields.ordreChamp;";
          OleDbCommand myCommand = new OleDbCommand(s1);
          myCommand.Connection = myConnection;
          OleDbDataReader myReader = myCommand.ExecuteReader();
          while (myReader.Read())
          {
            Champs ch = new Champs();
            // Fields are read by column position 0 to 9, so the RensFields column order must match
            // these fields, and NULL columns keep the Champs defaults.
            if (!myReader.IsDBNull(0)) ch._CompteurNomsChamps = myReader.GetInt32(0);
            if (!myReader.IsDBNull(1)) ch._typeChamp = myReader.GetInt32(1);
            if (!myReader.IsDBNull(2)) ch._ordreChamp = myReader.GetInt32(2);
            if (!myReader.IsDBNull(3)) ch._descriptionChamp = myReader.GetString(3);
            if (!myReader.IsDBNull(4)) ch._nomChamp = myReader.GetString(4);
            if (!myReader.IsDBNull(5)) ch._recherche = myReader.GetInt32(5);
            if (!myReader.IsDBNull(6)) ch._dupliquer = myReader.GetInt32(6);
            if (!myReader.IsDBNull(7)) ch._typeCategorieID = myReader.GetInt32(7);
            if (!myReader.IsDBNull(8)) ch._format = myReader.GetInt32(8);
            if (!myReader.IsDBNull(9)) ch.paramSEI = myReader.GetString(9);
            champsList.Add(ch);
          }
          myReader.Close();
          myReader.Dispose();
        }
      }
      catch (Exception ex)
      {
        // A failure keeps the rows read before it and stores the message in error without logging.
        error = ex.Message;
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
        Int32 duration = (Environment.TickCount & Int32.MaxValue) - startTime;
        TVT.AjouteDebug("chercheChamps: duration of SQL: " + duration.ToString() + "ms");
      }
      return (champsList);
    }


    }  // class TVToolsLocalDatabase

} // namespace QuaviZo.sources
