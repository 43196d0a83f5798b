/*
 * Reads and writes the media item tree, the saved user profiles and the server licence list in a
 * SQL Server Compact database. Each public method opens its own connection, from
 * myConnectionString or, for the two list reads, from myConnectionStringRead. It runs its commands
 * and closes the connection in finally, so no connection is kept between calls. Failures are not
 * thrown: the message goes into the error field and is logged through TVT.AjouteDebug, and callers
 * get back whatever was built so far. A media delete goes through MediaItemsDeleteCE, which opens
 * one connection and hands it to the recursive MediaItemsDelete1CE for the whole subtree.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.Text;
namespace QuaviZo.sources
{
  public partial class TVToolsLocalDatabase
  {
    /// <summary>
    /// Writes the editable fields of an existing media row, found by mi.compteur, and resets its
    /// flag column to 'false'. The strings returned by valideLongueur are stored back into mi
    /// itself, so the caller sees the changed values even when the update then fails.
    /// </summary>
    public void updateModifsMediaItemsCE(MediaItems mi)
    {

      SqlCeConnection myConnection = null;
      // Masking with Int32.MaxValue clears the sign bit that TickCount gains after long uptime, so
      // the start value lies in 0..2147483647. For example, a raw value of -10 becomes 2147483638.
      int tickCountBegin = (Environment.TickCount & Int32.MaxValue);
      try
      {
        myConnection = new SqlCeConnection(myConnectionString);
        if (myConnection != null)
        {

          myConnection.Open();
          TVT.AjouteDebug("updateModifsMediaItemsCE for " + mi.name);
          mi.name = valideLongueur(mi.name, 255);
          mi.subtype = valideLongueur(mi.subtype, 255);
          mi.title = valideLongueur(mi.title, 255);
          mi.description = valideLongueur(mi.description, 255);
          mi.realName = valideLongueur(mi.realName, 255);

          // The nine "?" markers are filled in the order the parameters are added below:
          // lastModified, name, subtype, title, description, paramSEI, condSEI, descriptionRTF,
          // realName. Duration, sizex, sizey, typeIDRens and the compteur in the WHERE clause are
          // written into the text and take no marker slot, so adding a column means keeping both
          // lists in step. A compteur that matches no row changes nothing and raises no error.
          String sql = "UPDATE MediaItems SET lastModified=?,name=?,subtype=?,title=?,description=?,paramSEI=?,condSEI=?,descriptionRTF=?,[flag]='false',[Duration]='" + mi.duration + "',[sizex]='" + mi.sizex + "',[sizey]='" + mi.sizey + "',[typeIDRens]='" + mi._typeIDRens + "',realName=? WHERE ((MediaItems.[compteur])=" + mi.compteur + ");";
     

          SqlCeCommand myCommand = new SqlCeCommand(sql);
          myCommand.Connection = myConnection;
          // Only an item whose type is mediatype.M_DATABASE with dirType 1 keeps its own
          // lastModified. Every other item is stamped with the current time on each save.
          if ((mi.type == (int)mediatype.M_DATABASE) && (mi.dirType == 1))
          {
            myCommand.Parameters.Add("@lastModified", System.Data.SqlDbType.DateTime).Value = mi.lastModified;
          }
          else myCommand.Parameters.Add("@lastModified", System.Data.SqlDbType.DateTime).Value = DateTime.Now;
          // A null or empty name is sent as an empty string, so the column ends up holding "" and
          // not NULL. The same holds for each text field below.
          if ((mi.name == null) || (mi.name == ""))
          {
            myCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = "";
          }
          else myCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = mi.name;
          if ((mi.subtype == null) || (mi.subtype == ""))
          {
            myCommand.Parameters.Add("@subtype", System.Data.SqlDbType.NVarChar, 255).Value = "";
          }
          else myCommand.Parameters.Add("@subtype", System.Data.SqlDbType.NVarChar, 255).Value = mi.subtype;
          if ((mi.title == null) || (mi.title == ""))
          {
            myCommand.Parameters.Add("@title", System.Data.SqlDbType.NVarChar, 255).Value = "";
          }
          else myCommand.Parameters.Add("@title", System.Data.SqlDbType.NVarChar, 255).Value = mi.title;
          if ((mi.description == null) || (mi.description == ""))
          {
            myCommand.Parameters.Add("@description", System.Data.SqlDbType.NVarChar, 255).Value = "";
          }
          else myCommand.Parameters.Add("@description", System.Data.SqlDbType.NVarChar, 255).Value = mi.description;
          if ((mi.paramSEI == null) || (mi.paramSEI == ""))
          {
            myCommand.Parameters.Add("@paramSEI", System.Data.SqlDbType.NVarChar, 255).Value = "";
          }
          else
          {
            // The declared size is twice the length plus one, so a 100-character value gives len
            // 101 and a size of 202. The size is therefore always above the string's length,
            // unlike the fixed 255 used for the short fields.
            int len = mi.paramSEI.Length;
            len++;
            myCommand.Parameters.Add("@paramSEI", System.Data.SqlDbType.NVarChar, len * 2).Value = mi.paramSEI;
          }
          if ((mi.condSEI == null) || (mi.condSEI == ""))
          {
            myCommand.Parameters.Add("@condSEI", System.Data.SqlDbType.NVarChar, 255).Value = "";
          }
          else
          {
            int len = mi.condSEI.Length;
            len++;
            myCommand.Parameters.Add("@condSEI", System.Data.SqlDbType.NVarChar, len * 2).Value = mi.condSEI;
          }
          if ((mi.descriptionRTF == null) || (mi.descriptionRTF == ""))
          {
            myCommand.Parameters.Add("@descriptionRTF", System.Data.SqlDbType.NVarChar, 255).Value = "";
          }
          else
          {
            int len = mi.descriptionRTF.Length;
            len++;
            myCommand.Parameters.Add("@descriptionRTF", System.Data.SqlDbType.NVarChar, len * 2).Value = mi.descriptionRTF;
          }
          if ((mi.realName == null) || (mi.realName == ""))
          {
            myCommand.Parameters.Add("@realName", System.Data.SqlDbType.NVarChar, 255).Value = "";
          }
          else myCommand.Parameters.Add("@realName", System.Data.SqlDbType.NVarChar, 255).Value = mi.realName;
          myCommand.ExecuteNonQuery();
          myCommand.Dispose();
        }
      }
      catch (Exception ex)
      {
        // error is shared by every method here and is never cleared on success, so it holds only
        // the most recent failure.
        error = ex.Message;
        TVT.AjouteDebug("updateModifsMediaItems error: " + error);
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
      // The duration is logged after finally, so it is written for failed updates too and includes
      // opening and closing the connection.
      if (TVT.traceDuration)
      {
        int tickCountEnd = (Environment.TickCount & Int32.MaxValue) - tickCountBegin;
        TVT.AjouteDebug("updateModifsMediaItems: duration of SQL: " + tickCountEnd.ToString() + "ms");
      }
    }

    /// <summary>
    /// Deletes the media row with compteur id, together with the rows keyed to it in RensDate,
    /// RensNum, RensString, RensMemo and ScheduleElementItems. The connection belongs to the caller
    /// and must already be open. This method neither opens nor closes it, and any exception passes
    /// up to the caller.
    /// </summary>
    public void MediaItemsDelete1CE(ref SqlCeConnection myConnection, int id, int dirType)
    {
        String sql;
        SqlCeCommand myCommand;
        // Children are looked up only when dirType is 1. Each child is then searched with that
        // same dirType, so every descendant is scanned for its own children whatever its own
        // dirType column holds.
        if ((dirType == 1))
        {
            List<int> ipids = new List<int>();
            // Children are the rows whose level equals this id. Only column 0 is read, so the id
            // has to stay the first column of MediaItems.
            sql = "SELECT * FROM MediaItems WHERE ((MediaItems.level)=" + id + ");";
            myCommand = new SqlCeCommand(sql);
            myCommand.Connection = myConnection;
            SqlCeDataReader reader1 = myCommand.ExecuteReader();
            while (reader1.Read())
            {
                int ipid = 0;
                if (!reader1.IsDBNull(0)) ipid = reader1.GetInt32(0);
                // A null or zero id is skipped, so the recursion never runs on a row with no
                // usable id.
                if (ipid != 0)
                {
                    ipids.Add(ipid);
                }
            }
            // The reader is closed before recursing, so the nested commands run on this connection
            // with no reader still open on it.
            reader1.Close();
            reader1.Dispose();
            // Children are deleted before their parent, so a tree is removed from the leaves up.
            // For item 5 with child 8, which has child 12, the deletes run for 12, then 8, then 5.
            for (int i = 0; i < ipids.Count; i++)
            {
                MediaItemsDelete1CE(ref myConnection, ipids[i], dirType);
            }
        }

        // Each of the six deletes matches by id alone and affects zero rows when nothing refers to
        // it, so an id that is already gone raises no error. Nothing runs in a transaction, so a
        // failure part-way leaves the earlier deletes done.
        sql = "DELETE FROM MediaItems WHERE (((MediaItems.compteur)=" + id + "));";
        myCommand = new SqlCeCommand(sql);
        myCommand.Connection = myConnection;
        myCommand.ExecuteNonQuery();
        myCommand.Dispose();
        sql = "DELETE FROM RensDate WHERE (((RensDate.numId)=" + id + "));";
        myCommand = new SqlCeCommand(sql);
        myCommand.Connection = myConnection;
        myCommand.ExecuteNonQuery();
        myCommand.Dispose();
        sql = "DELETE FROM RensNum WHERE (((RensNum.numId)=" + id + "));";
        myCommand = new SqlCeCommand(sql);
        myCommand.Connection = myConnection;
        myCommand.ExecuteNonQuery();
        myCommand.Dispose();
        sql = "DELETE FROM RensString WHERE (((RensString.numId)=" + id + "));";
        myCommand = new SqlCeCommand(sql);
        myCommand.Connection = myConnection;
        myCommand.ExecuteNonQuery();
        myCommand.Dispose();
        sql = "DELETE FROM RensMemo WHERE (((RensMemo.numId)=" + id + "));";
        myCommand = new SqlCeCommand(sql);
        myCommand.Connection = myConnection;
        myCommand.ExecuteNonQuery();
        myCommand.Dispose();
        sql = "DELETE FROM ScheduleElementItems WHERE ((ScheduleElementItems.MediaItemID)=" + id + ");";
        myCommand = new SqlCeCommand(sql);
        myCommand.Connection = myConnection;
        myCommand.ExecuteNonQuery();
        myCommand.Dispose();
    }
    /// <summary>
    /// Entry point for removing a media item and, when dirType is 1, its subtree. The single
    /// connection opened here is passed by ref to MediaItemsDelete1CE at every depth. When any
    /// delete throws, the walk stops and the message goes to error. Whatever was removed before
    /// that point stays removed.
    /// </summary>
    public void MediaItemsDeleteCE(int id, int dirType)
    {
      SqlCeConnection myConnection = null;
      int tickCountBegin = (Environment.TickCount & Int32.MaxValue);
      try
      {
        myConnection = new SqlCeConnection(myConnectionString);
        if (myConnection != null)
        {
          myConnection.Open();
          MediaItemsDelete1CE(ref myConnection, id, dirType);
        }
      }
      catch (Exception ex)
      {
        error = ex.Message;
        TVT.AjouteDebug("MediaItemsDeleteCE error=" + error.ToString());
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
        int tickCountEnd = (Environment.TickCount & Int32.MaxValue) - tickCountBegin;
        TVT.AjouteDebug("MediaItemsDelete: duration of SQL: " + tickCountEnd.ToString() + "ms");
      }
    }
    /// <summary>
    /// Inserts a top-level directory row (level 0, type 1, dirType 2) for the company and returns
    /// it with compteur set to the new identity. dirName goes to the name column and name goes to
    /// title. On failure, the returned object still carries the assigned fields, but compteur keeps
    /// the value a new MediaItems starts with, so callers must check error.
    /// </summary>
    public MediaItems createRootDirectoryCE(String dirName, String name, int company_ID)
    {
      MediaItems mi = new MediaItems();
      SqlCeConnection myConnection = null;
      int tickCountBegin = (Environment.TickCount & Int32.MaxValue);
      try
      {
        myConnection = new SqlCeConnection(myConnectionString);
        if (myConnection != null)
        {
          myConnection.Open();
          mi.level=0;
          mi.type=1;
          mi.dirType=2;
          mi.company_ID=company_ID;
          mi.name=dirName;
          mi.title=name;
          mi.lastModified = DateTime.Now;
          mi.duration=0;
    
          // The format keeps only minutes, so seconds are dropped: a time of 08:15:42 is stored as
          // 08:15. This one string fills both lastModified and created.
          String slm = mi.lastModified.ToString("yyyy-MM-dd HH:mm");
          

          String sql = "INSERT INTO MediaItems([type],[level],[name],[dirType],[title],[subtype],[sizex],[sizey],[lastModified],[created],[company_ID],[Duration]) VALUES (";
          sql += "'" + mi.type + "',";
          sql += "'" + mi.level + "',";
          // The three markers bind name, title and subtype in that order. Every other value is a
          // quoted literal in the text.
          sql += "?,";
          sql += "'" + mi.dirType + "',";
          sql += "?,";
          sql += "?,";
          sql += "'" + mi.sizex + "',";
          sql += "'" + mi.sizey + "',";
          sql += "'" + slm + "',";
          sql += "'" + slm + "',";
          sql += "'" + mi.company_ID + "',";
          sql += "'" + mi.duration + "');";
          
          SqlCeCommand myCommand = new SqlCeCommand(sql);
          myCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = mi.name;
          myCommand.Parameters.Add("@title", System.Data.SqlDbType.NVarChar, 255).Value = mi.title;
          myCommand.Parameters.Add("@subtype", System.Data.SqlDbType.NVarChar, 255).Value = mi.subtype;
          myCommand.Connection = myConnection;
          myCommand.ExecuteNonQuery();
          // @@Identity gives the last identity made on this connection, so it must run on the same
          // open connection right after the insert. Convert.ToInt32 turns the returned scalar into
          // the int compteur.
          sql = "Select @@Identity";
          myCommand.CommandText = sql;
          mi.compteur = Convert.ToInt32(myCommand.ExecuteScalar());
          myCommand.Dispose();
        }
      }
      catch (Exception ex)
      {
        error = ex.Message;
        TVT.AjouteDebug("createRootDirectoryC error=" + error.ToString());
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
        int tickCountEnd = (Environment.TickCount & Int32.MaxValue) - tickCountBegin;
        TVT.AjouteDebug("createMediaItems: duration of SQL: " + tickCountEnd.ToString() + "ms");
      }
      return mi;
    }
    /// <summary>
    /// Inserts a media item at the given place in the tree and returns it with compteur filled from
    /// the new identity. The filename argument is stored in the name column and the name argument
    /// in title. sizex and sizey come from a freshly built MediaItems, so they hold that type's
    /// starting values.
    /// </summary>
    public MediaItems createMediaItemsCE(int level, int type, int dirType, int company_ID, String name, String filename, int duration, int encoded)
    {
      MediaItems mi = new MediaItems();
      SqlCeConnection myConnection = null;
      int tickCountBegin = (Environment.TickCount & Int32.MaxValue);
      try
      {
        myConnection = new SqlCeConnection(myConnectionString);
        if (myConnection != null)
        {
          myConnection.Open();
          mi.level = level;
          mi.type = type;
          mi.dirType = dirType;
          mi.company_ID = company_ID;
          mi.name = filename;
          mi.title = name;
          // An item whose type is mediatype.M_DATABASE with dirType 1 starts with the fixed early
          // lastModified set here instead of the current time. updateModifsMediaItemsCE then keeps
          // that stored value for such items.
          if ((mi.type == (int)mediatype.M_DATABASE) && (mi.dirType == 1))
          {
            mi.lastModified = new DateTime(1900, 1, 1);
          }
          else
          {
            mi.lastModified = DateTime.Now;
          }
          // created is always the current time, while lastModified can differ, so the two columns
          // are formatted separately below.
          mi.created = DateTime.Now;
          mi.duration = duration;
          mi.encoded = encoded;
          String slm = mi.lastModified.ToString("yyyy-MM-dd HH:mm");

          String sql = "INSERT INTO MediaItems([type],[level],[name],[dirType],[title],[subtype],[sizex],[sizey],[lastModified],[created],[company_ID],[Duration],[encoded]) VALUES (";
          sql += "'" + mi.type + "',";
          sql += "'" + mi.level + "',";
          sql += "?,";
          sql += "'" + mi.dirType + "',";
          sql += "?,";
          sql += "?,";
          sql += "'" + mi.sizex + "',";
          sql += "'" + mi.sizey + "',";
          sql += "'" + slm + "',";
          sql += "'" + mi.created.ToString("yyyy-MM-dd HH:mm") + "',";
          sql += "'" + mi.company_ID + "',";
          sql += "'" + mi.duration + "',";
          sql += "'" + mi.encoded + "');";

          // A null subtype becomes an empty string before binding, so the column receives "" and
          // not NULL.
          if (mi.subtype == null) mi.subtype = "";
          SqlCeCommand myCommand = new SqlCeCommand(sql);
          myCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = mi.name;
          myCommand.Parameters.Add("@title", System.Data.SqlDbType.NVarChar, 255).Value = mi.title;
          myCommand.Parameters.Add("@subtype", System.Data.SqlDbType.NVarChar, 255).Value = mi.subtype;
          myCommand.Connection = myConnection;
          myCommand.ExecuteNonQuery();
          sql = "Select @@Identity";
          myCommand.CommandText = sql;
          mi.compteur = Convert.ToInt32(myCommand.ExecuteScalar());
          myCommand.Dispose();
        }
      }
      catch (Exception ex)
      {
        error = ex.Message;
        TVT.AjouteDebug("createMediaItemsCE error=" + error.ToString());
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
        int tickCountEnd = (Environment.TickCount & Int32.MaxValue) - tickCountBegin;
        TVT.AjouteDebug("createMediaItems: duration of SQL: " + tickCountEnd.ToString() + "ms");
      }
      return mi;
    }
    /// <summary>
    /// Overwrites only the Duration column of the row whose compteur is numID, and logs no timing.
    /// sql is declared before the try so the catch can log the statement that failed, or an empty
    /// string if the failure came before it was built.
    /// </summary>
    public void setMediaItemsDurationCE(int numID, int duration)
    {
      SqlCeConnection myConnection = null;
      string sql = "";
      try
      {
        myConnection = new SqlCeConnection(myConnectionString);
        if (myConnection != null)
        {
          myConnection.Open();
          sql = "UPDATE MediaItems SET MediaItems.[Duration]='" + duration + "' WHERE ((MediaItems.[compteur])=" + numID + ");";
          SqlCeCommand myCommand = new SqlCeCommand(sql);
          myCommand.Connection = myConnection;
          myCommand.ExecuteNonQuery();
          myCommand.Dispose();
        }
      }
      catch (Exception ex)
      {
        error = ex.Message;
        TVT.AjouteDebug("error for " + sql + " error:" + ex.Message);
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
    }

    /// <summary>
    /// Returns every saved user profile sorted by profileName, read through the read connection
    /// string. Columns are taken by position as compteur, profile, profileName, and a null column
    /// leaves the matching property at its default. On error, the rows read so far are returned and
    /// the message is kept in error.
    /// </summary>
    public List<sources.TVTUserProfilePersonalise> getTVTUserProfilePersonaliseListCE()
    {
      List<sources.TVTUserProfilePersonalise> upList = new List<sources.TVTUserProfilePersonalise>();
      SqlCeConnection myConnection = null;
      int tickCountBegin = (Environment.TickCount & Int32.MaxValue);
      try
      {
        myConnection = new SqlCeConnection(myConnectionStringRead);
        String sql;
        if (myConnection != null)
        {
          myConnection.Open();
          sql = "SELECT * FROM userProfiles ORDER BY userProfiles.profileName;";
          SqlCeCommand myCommand = new SqlCeCommand(sql);
          myCommand.Connection = myConnection;
          SqlCeDataReader reader = myCommand.ExecuteReader();
          while (reader.Read())
          {
            sources.TVTUserProfilePersonalise up = new sources.TVTUserProfilePersonalise();
            if (!reader.IsDBNull(0)) up.Compteur = reader.GetInt32(0);
            if (!reader.IsDBNull(1)) up.Profile = reader.GetString(1);
            if (!reader.IsDBNull(2)) up.ProfileName = reader.GetString(2);

            upList.Add(up);
          }
          reader.Close();
          reader.Dispose();
        }
      }
      catch (Exception ex)
      {
        error = ex.Message;
        TVT.AjouteDebug("getTVTUserProfilePersonaliseListCE error=" + error);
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
        int tickCountEnd = (Environment.TickCount & Int32.MaxValue) - tickCountBegin;
        TVT.AjouteDebug("getScheduleLevelsList: duration of SQL: " + tickCountEnd.ToString() + "ms");
      }
      return upList;
    }

    /// <summary>
    /// Rewrites profile and profileName of the row whose compteur equals sl.Compteur. A compteur
    /// that matches no row changes nothing and raises no error.
    /// </summary>
    public void TVTUserProfilePersonaliseUpdateProfileCE(TVTUserProfilePersonalise sl)
    {
      SqlCeConnection myConnection = null;
      int tickCountBegin = (Environment.TickCount & Int32.MaxValue);
      try
      {
        myConnection = new SqlCeConnection(myConnectionString);
        if (myConnection != null)
        {
          myConnection.Open();

          String sql="UPDATE userProfiles SET userProfiles.[profile]=?,userProfiles.[profileName]=?";
          sql += " WHERE ((userProfiles.compteur)=" + sl.Compteur + ");";
          SqlCeCommand myCommand = new SqlCeCommand(sql);
          // A null or empty value is sent as an empty string with size 255. Any other value gets a
          // size of twice its length plus one, so a 40-character profile is declared with size 82.
          if ((sl.Profile == null) || (sl.Profile == ""))
          {
            myCommand.Parameters.Add("@profile", System.Data.SqlDbType.NVarChar, 255).Value = "";
          }
          else
          {
            int len = sl.Profile.Length;
            len++;
            myCommand.Parameters.Add("@profile", System.Data.SqlDbType.NVarChar, len * 2).Value = sl.Profile;
          }
          if ((sl.ProfileName == null) || (sl.ProfileName == ""))
          {
            myCommand.Parameters.Add("@profileName", System.Data.SqlDbType.NVarChar, 255).Value = "";
          }
          else
          {
            int len = sl.ProfileName.Length;
            len++;
            myCommand.Parameters.Add("@profileName", System.Data.SqlDbType.NVarChar, len * 2).Value = sl.ProfileName;
          }
          // The two markers are filled in the order profile, then profileName, which is the order
          // of the column assignments in the statement.
          myCommand.Connection = myConnection;
          myCommand.ExecuteNonQuery();
          myCommand.Dispose();
        }
      }
      catch (Exception ex)
      {
        error = ex.Message;
        TVT.AjouteDebug("TVTUserProfilePersonaliseUpdateProfileCE error=" + error);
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
        int tickCountEnd = (Environment.TickCount & Int32.MaxValue) - tickCountBegin;
        TVT.AjouteDebug("ScheduleLevelsUpdate: duration of SQL: " + tickCountEnd.ToString() + "ms");
      }
    }

    public int TVTUserProfilePersonaliseAddProfileCE(String profile,String profileName)
    {
      SqlCeConnection myConnection = null;
      int res = 0;
      int tickCountBegin = (Environment.TickCount & Int32.MaxValue);
      try
      {
        myConnection = new SqlCeConnection(myConnectionString);
        if (myConnection != null)
        {
          myConnection.Open();
          String sql = "INSERT INTO userProfiles([profile],[profileName]) VALUES (";
          sql += "?,";
          sql += "?);";

          SqlCeCommand myCommand = new SqlCeCommand(sql);
          if ((profile == null) || (profile == ""))
          {
            myCommand.Parameters.Add("@profile", System.Data.SqlDbType.NVarChar, 255).Value = "";
          }
          else
          {
            int len = profile.Length;
            len++;
            myCommand.Parameters.Add("@profile", System.Data.SqlDbType.NVarChar, len * 2).Value = profile;
          }
          if ((profileName == null) || (profileName == ""))
          {
            myCommand.Parameters.Add("@profileName", System.Data.SqlDbType.NVarChar, 255).Value = "";
          }
          else
          {
            int len = profileName.Length;
            len++;
            myCommand.Parameters.Add("@profileName", System.Data.SqlDbType.NVarChar, len * 2).Value = profileName;
          }
          myCommand.Connection = myConnection;
          myCommand.ExecuteNonQuery();
          sql = "Select @@Identity";
          myCommand.CommandText = sql;
          res = Convert.ToInt32(myCommand.ExecuteScalar());
          myCommand.Dispose();
        }
      }
      catch (Exception ex)
      {
        error = ex.Message;
        TVT.AjouteDebug("TVTUserProfilePersonaliseAddProfileCE error=" + error);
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
        int tickCountEnd = (Environment.TickCount & Int32.MaxValue) - tickCountBegin;
        TVT.AjouteDebug("ScheduleLevelsAddSubLevel: duration of SQL: " + tickCountEnd.ToString() + "ms");
      }
      return res;
    }

    /// <summary>
    /// Deletes the single profile row with compteur id. No other table is touched, and an id that
    /// matches nothing is not an error.
    /// </summary>
    public void TVTUserProfilePersonaliseDeleteCE(int id)
    {
      SqlCeConnection myConnection = null;
      int tickCountBegin = (Environment.TickCount & Int32.MaxValue);
      try
      {
        myConnection = new SqlCeConnection(myConnectionString);
        if (myConnection != null)
        {
          myConnection.Open();
          String sql = "DELETE FROM userProfiles WHERE (((userProfiles.compteur)=" + id + "));";
          SqlCeCommand myCommand = new SqlCeCommand(sql);
          myCommand.Connection = myConnection;
          myCommand.ExecuteNonQuery();
          myCommand.Dispose();
        }
      }
      catch (Exception ex)
      {
        error = ex.Message;
        TVT.AjouteDebug("TVTUserProfilePersonaliseDeleteCE error=" + error);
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
        int tickCountEnd = (Environment.TickCount & Int32.MaxValue) - tickCountBegin;
        TVT.AjouteDebug("TVTUserProfilePersonaliseDelete: duration of SQL: " + tickCountEnd.ToString() + "ms");
      }
    }
    /// <summary>
    /// Returns all rows of the Serveurs table sorted by Company, read through the read connection
    /// string. Columns are taken by position: compteur, Company, key1, key2, URL, LastConnexion and
    /// Problem, with LastConnexion read as text and Problem as an int. A null column keeps the
    /// SLicense default. On error, the list holds whatever was read before the failure.
    /// </summary>
    public List<SLicense> getSLicenseListCE()
    {
      List<SLicense> slList = new List<SLicense>();
      SqlCeConnection myConnection = null;
      int tickCountBegin = (Environment.TickCount & Int32.MaxValue);
      try
      {
        myConnection = new SqlCeConnection(myConnectionStringRead);
        String sql;
        if (myConnection != null)
        {
          myConnection.Open();
          sql = "SELECT * FROM Serveurs ORDER BY Serveurs.Company;";
          SqlCeCommand myCommand = new SqlCeCommand(sql);
          myCommand.Connection = myConnection;
          SqlCeDataReader reader = myCommand.ExecuteReader();
          while (reader.Read())
          {
            SLicense sl = new SLicense();
            if (!reader.IsDBNull(0)) sl.compteur = reader.GetInt32(0);
            if (!reader.IsDBNull(1)) sl.Company = reader.GetString(1);
            if (!reader.IsDBNull(2)) sl.key1 = reader.GetString(2);
            if (!reader.IsDBNull(3)) sl.key2 = reader.GetString(3);
            if (!reader.IsDBNull(4)) sl.URL = reader.GetString(4);
            if (!reader.IsDBNull(5)) sl.LastConnexion = reader.GetString(5);
            if (!reader.IsDBNull(6)) sl.Problem = reader.GetInt32(6);
            slList.Add(sl);
          }
          reader.Close();
          reader.Dispose();
        }
      }
      catch (Exception ex)
      {
        error = ex.Message;
        TVT.AjouteDebug("getSLicenseListCE error=" + error);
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
        int tickCountEnd = (Environment.TickCount & Int32.MaxValue) - tickCountBegin;
        TVT.AjouteDebug("getScheduleLevelsList: duration of SQL: " + tickCountEnd.ToString() + "ms");
      }
      return slList;
    }
  }
}
