/*
 * Handles SQL Server access for the media library: it lists, reads, creates, updates and deletes
 * MediaItems rows, reads ScheduleGroups, and writes and clears rows in the logs table. Every
 * public method opens its own SqlConnection, runs parameterized commands on it, and closes and
 * disposes it in a finally block. Queries use myConnectionStringRead and changes use
 * myConnectionString. Failures are caught, stored in the error field and passed to AjouteDebugSQL,
 * so callers get an empty list, null or a partly filled object instead of an exception. Deletion
 * is split in two: MediaItemsDeleteSQL owns the connection, and MediaItemsDelete1SQL recurses
 * through child items and then removes dependent rows, on that one connection. Log rows are
 * written through logsInsertSQL on a connection that is already open.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Sockets;

using System.IO;
using System.Xml.Serialization;
using System.Drawing.Imaging;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlServerCe;


using System.Data.SqlClient;
using System.Web.Services;
using System.Security.Cryptography;
using System.Web;
using System.Web.UI;



namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        // get a list of MediaItem from a local database
        public List<MediaItems> getMediaItemFromLevelSQL(int company_ID, int id, List<MediaItems> mil = null, string root = "", bool attached = false, string alternativeConnexion = "")
        {           
            // A caller can pass its own list so that results from several calls build up in it;
            // that list is changed in place and returned, and a new list is created only when none
            // is given.
            if (mil == null) { mil = new List<MediaItems>(); }
            MediaItems mi = null;
            SqlConnection myConnectionSQL = null;
            try
            {                
                // An empty alternativeConnexion, the default, means the usual read connection
                // string; any other value is used as the connection string for this single query.
                if (alternativeConnexion != "")
                {
                    myConnectionSQL = new SqlConnection(alternativeConnexion);
                }
                else
                {
                    myConnectionSQL = new SqlConnection(myConnectionStringRead);
                }
                if (myConnectionSQL != null)
                {                    
                    myConnectionSQL.Open();
                    // Picks the rows of one company whose level column equals id. These are the
                    // direct children of the item whose compteur is id, the same relation the
                    // delete cascade follows.
                    string sql = "SELECT * FROM MediaItems WHERE (((MediaItems.company_ID)=@company_ID) AND ((MediaItems.level)=@id) ) ;";
                    SqlCommand myCommand = new SqlCommand(sql);
                    myCommand.Connection = myConnectionSQL;
                    myCommand.Parameters.Add("@company_ID", SqlDbType.Int).Value = company_ID;
                    myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;                    
                    SqlDataReader myReader = myCommand.ExecuteReader();
                    while (myReader.Read())
                    {
                        // The getMediaItemSQL(ref myReader) overload turns the current row into a
                        // MediaItems. Every item from this call then gets the same root and
                        // attached values from the arguments.
                        mi = getMediaItemSQL(ref myReader);
                        mi.root = root;
                        mi.attached = attached;
                        mil.Add(mi);
                    }
                    myReader.Close();
                    myReader.Dispose();
                    myCommand.Dispose();                    
                }
            }
            catch (Exception ex)
            {
                // On an exception the method still returns mil, holding any items the caller
                // passed in and any rows added before the failure.
                error = "getMediaItemFromIdSQL error=" + ex.Message;
                AjouteDebugSQL(error);      
            }
            finally
            {
                // Runs on every path, including when Open threw, so the connection is always
                // released; the State check closes it only if it was opened.
                if (myConnectionSQL != null)
                {
                    if (myConnectionSQL.State == ConnectionState.Open) { myConnectionSQL.Close(); }
                    myConnectionSQL.Dispose();
                }
            }
            return mil;
        }

        // get a list of directory MediaItem from a local database
        public List<MediaItems> getMediaItemDirectoryFromLevelSQL(int company_ID, int id)
        {
            List<MediaItems> mil = new List<MediaItems>();
            MediaItems mi = null;
            SqlConnection myConnectionSQL = null;
            try
            {
                myConnectionSQL = new SqlConnection(myConnectionStringRead);
                if (myConnectionSQL != null)
                {
                    myConnectionSQL.Open();
                    // Same query as getMediaItemFromLevelSQL with one more filter, dirType = 1.
                    // For example, company 2 and id 5 return only the dirType 1 children of item
                    // 5.
                    string sql = "SELECT * FROM MediaItems WHERE (((MediaItems.company_ID)=@company_ID) AND ((MediaItems.level)=@id) AND ((MediaItems.dirType)=@dirType) ) ;";
                    SqlCommand myCommand = new SqlCommand(sql);
                    myCommand.Connection = myConnectionSQL;
                    myCommand.Parameters.Add("@company_ID", SqlDbType.Int).Value = company_ID;
                    myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
                    // The dirType value is fixed at 1 here and is not a caller choice.
                    myCommand.Parameters.Add("@dirType", SqlDbType.Int).Value = (int)1;
                    SqlDataReader myReader = myCommand.ExecuteReader();
                    while (myReader.Read())
                    {
                        mi = getMediaItemSQL(ref myReader);
                        mil.Add(mi);
                    }
                    myReader.Close();
                    myReader.Dispose();
                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = "getMediaItemFromIdSQL error=" + ex.Message;
                AjouteDebugSQL(error);
            }
            finally
            {
                if (myConnectionSQL != null)
                {
                    if (myConnectionSQL.State == ConnectionState.Open) { myConnectionSQL.Close(); }
                    myConnectionSQL.Dispose();
                }
            }
            return mil;
        }

        // get the web access groups as a list of MediaItem
        public List<MediaItems> getWebAccessGroupSQL(int company_ID, int id)
        {
            List<MediaItems> mil = new List<MediaItems>();
            MediaItems mi = null;
            SqlConnection myConnectionSQL = null;
            try
            {
                myConnectionSQL = new SqlConnection(myConnectionStringRead);
                if (myConnectionSQL != null)
                {
                    myConnectionSQL.Open();                    
                    // Only groups of the given company at this level are read, sorted by name;
                    // the query text is written to the debug log before it runs.
                    string sql = "SELECT * FROM ScheduleGroups WHERE (((ScheduleGroups.company_ID)=@company_ID) AND ((ScheduleGroups.level)=@id)) ORDER BY ScheduleGroups.name;";
                    AjouteDebugSQL("getWebAccessGroupSQL query=" + sql);
                    SqlCommand myCommand = new SqlCommand(sql);
                    myCommand.Connection = myConnectionSQL;                    
                    myCommand.Parameters.Add("@company_ID", SqlDbType.Int).Value = company_ID;
                    myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
                    SqlDataReader myReader = myCommand.ExecuteReader();
                    List<ScheduleGroups> temp = new List<ScheduleGroups>();
                    while (myReader.Read())
                    {
                        // Every column is read by position, 0 to 10, so this mapping depends on
                        // the column order that SELECT * returns from ScheduleGroups. A null
                        // column leaves that field at its default.
                        ScheduleGroups s = new ScheduleGroups();                        
                        if (!myReader.IsDBNull(0)) { s.compteur = myReader.GetInt32(0); }
                        if (!myReader.IsDBNull(1)) { s.level = myReader.GetInt32(1); }
                        if (!myReader.IsDBNull(2)) { s.name = myReader.GetString(2); }
                        if (!myReader.IsDBNull(3)) { s.company_ID = myReader.GetInt32(3); }
                        if (!myReader.IsDBNull(4)) { s.dirType = myReader.GetInt32(4); }
                        if (!myReader.IsDBNull(5)) { s._duration = myReader.GetInt32(5); }
                        if (!myReader.IsDBNull(6)) { s.title = myReader.GetString(6); }
                        if (!myReader.IsDBNull(7)) { s.description = myReader.GetString(7); }
                        if (!myReader.IsDBNull(8)) { s.paramSEI = myReader.GetString(8); }
                        if (!myReader.IsDBNull(9)) { s.condSEI = myReader.GetString(9); }
                        if (!myReader.IsDBNull(10)) { s.lastModified = myReader.GetDateTime(10); }
                        // Only two kinds of group are kept: rows with dirType 1, and rows named
                        // exactly "_webaccess". For example, a dirType 0 row named "_webaccess" is
                        // kept, while a dirType 0 row named "news" is dropped.
                        if (s.dirType == 1) { temp.Add(s); }
                        else if(s.name=="_webaccess") { temp.Add(s); }
                    }
                    myReader.Close();
                    myReader.Dispose();
                    myCommand.Dispose();
                    // temp is always created above, so only the Count test matters here; with no
                    // matching rows the method returns an empty list.
                    if (temp != null && temp.Count > 0)
                    {
                        AjouteDebugSQL("migl.Count=" + temp.Count);
                        for (int i = 0; i < temp.Count; i++)
                        {
                            // Each kept group becomes a light MediaItems that carries only name,
                            // level, compteur and dirType, with type forced to 0. The name order
                            // from the query is kept.
                            mi = new MediaItems();
                            mi.name = temp[i].name;
                            mi.level = temp[i].level;
                            mi.compteur = temp[i].compteur;
                            mi.dirType = temp[i].dirType;
                            mi.type = 0;
                            mil.Add(mi);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                error = "getWebAccessGroupSQL error=" + ex.Message;                
                AjouteDebugSQL(error);
            }
            finally
            {
                if (myConnectionSQL != null)
                {
                    if (myConnectionSQL.State == ConnectionState.Open) { myConnectionSQL.Close(); }
                    myConnectionSQL.Dispose();
                }
            }            
            return mil;
        }


        // returns the mediaItem with the given id             
        public MediaItems getMediaItemSQL(int numID)
        {
            MediaItems mi = null;
            SqlConnection myConnectionSQL = null;
            try
            {
                myConnectionSQL = new SqlConnection(myConnectionStringRead);
                if (myConnectionSQL != null)
                {
                    myConnectionSQL.Open();
                    // Looks an item up by compteur. Only the first row is read, and the method
                    // returns null when no row matches or the query fails.
                    string sql = "SELECT * FROM MediaItems WHERE (((MediaItems.compteur)=@numID));";
                    SqlCommand myCommand = new SqlCommand(sql);
                    myCommand.Connection = myConnectionSQL;                    
                    myCommand.Parameters.Add("@numID", SqlDbType.Int).Value = numID;
                    SqlDataReader myReader = myCommand.ExecuteReader();
                    if (myReader.Read())
                    {
                        mi = getMediaItemSQL(ref myReader);
                    }
                    myReader.Close();
                    myReader.Dispose();
                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                // The logged message is prefixed with fromWho.
                error = fromWho + " getMediaItemCE:" + ex.Message;
                AjouteDebugSQL(error);
            }
            finally
            {
                if (myConnectionSQL != null)
                {
                    if (myConnectionSQL.State == ConnectionState.Open) { myConnectionSQL.Close(); }
                    myConnectionSQL.Dispose();
                }
            }
            return mi;
        }

        /// <summary>
        /// Update the level of a mediaItems        
        /// </summary>
        public void updateLevelMediaItemsSQL(int compteur, int level)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // Moves the item under another parent by rewriting level only. The item's own
                    // compteur does not change, so children whose level points at it move with it.
                    // A compteur that matches no row updates nothing and raises no error.
                    string sql = "UPDATE MediaItems SET MediaItems.[level]=@level WHERE ((MediaItems.[compteur])=@compteur);";
                    SqlCommand myCommand = new SqlCommand(sql);
                    myCommand.Connection = myConnection;
                    myCommand.Parameters.Add("@level", SqlDbType.Int).Value = level;
                    myCommand.Parameters.Add("@compteur", SqlDbType.Int).Value = compteur;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("updateLevelMediaItems error: " + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) { myConnection.Close(); }
                    myConnection.Dispose();
                }
            }
        }

        // add a log message in the user's log
        public void addUserLogSQL(int idUser, int idElt, int type, string Param1, string Param2)
        {            
            SqlConnection myConnectionSQL = null;
            try
            {               
                myConnectionSQL = new SqlConnection(myConnectionString);                
                if (myConnectionSQL != null)
                {
                    myConnectionSQL.Open();
                    // An idUser of 0 writes nothing, even though the connection has already been
                    // opened; any other value inserts one log row stamped with the local current
                    // time.
                    if (idUser != 0)
                    {
                        logs log = new logs();
                        log.dt = DateTime.Now;
                        log.idElt = idElt;
                        log.idUser = idUser;
                        log.type = type;
                        log.Param1 = Param1;
                        log.Param2 = Param2;
                        logsInsertSQL(myConnectionSQL, log);
                    }
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("addUserLog error: " + error);
            }
            finally
            {
                if (myConnectionSQL != null)
                {
                    if (myConnectionSQL.State == ConnectionState.Open) { myConnectionSQL.Close(); }
                    myConnectionSQL.Dispose();
                }
            }
        }

        /// <summary>
        /// Update the properties and the date of a mediaItems        
        /// </summary>
        public void updateModifsMediaItemsSQL(MediaItems mi, int idUser, int newMode = 0)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // These four text fields go through valideLongueur with a limit of 255 to
                    // match the 255-length parameters below. The results are written back onto the
                    // caller's mi, so the caller's object changes too.
                    mi.subtype = valideLongueur(mi.subtype, 255);
                    mi.title = valideLongueur(mi.title, 255);
                    mi.description = valideLongueur(mi.description, 255);
                    mi.realName = valideLongueur(mi.realName, 255);
                    string sql = "";
                    // With newMode 0 the base columns are updated; any other value also writes
                    // canvaId, lastModifiedBy and Param6. In both forms flag is set to 'false'.
                    if (newMode==0) {  sql = "UPDATE MediaItems SET [lastModified]=@maDate,name=@name,nameForSearch=@nameForSearch,subtype=@subtype,title=@title,description=@description,paramSEI=@paramSEI,condSEI=@condSEI,descriptionRTF=@descriptionRTF,[flag]='false',[Duration]=@Duration,[sizex]=@sizex,[sizey]=@sizey,[typeIDRens]=@typeIDRens,realName=@realName WHERE ((MediaItems.[compteur])=@compteur);";  }
                    else { sql = "UPDATE MediaItems SET [lastModified]=@maDate,name=@name,nameForSearch=@nameForSearch,subtype=@subtype,title=@title,description=@description,paramSEI=@paramSEI,condSEI=@condSEI,descriptionRTF=@descriptionRTF,[flag]='false',[Duration]=@Duration,[sizex]=@sizex,[sizey]=@sizey,[typeIDRens]=@typeIDRens,realName=@realName,canvaId=@canvaId,lastModifiedBy=@lastModifiedBy,Param6=@Param6 WHERE ((MediaItems.[compteur])=@compteur);"; }
                    SqlCommand myCommand = new SqlCommand(sql);                    
                    myCommand.Connection = myConnection;
                    // An item with type 1 and dirType 1 keeps its own lastModified value; every
                    // other item is stamped with the current time when saved.
                    if (mi.type == (int)mediatype.M_DATABASE && mi.dirType == 1) { myCommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value = mi.lastModified; }
                    else { myCommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value = System.DateTime.Now; }

                    myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = mi.name == null ? "" : mi.name;
                    // nameForSearch is computed again from name and title on each save, so it
                    // keeps up with renames; see getNameForSearch for the rules.
                    string nameForSearch = getNameForSearch(mi.name, mi.title);
                    myCommand.Parameters.Add("@nameForSearch", SqlDbType.NVarChar, 255).Value = nameForSearch == null ? "" : nameForSearch;
                    myCommand.Parameters.Add("@subtype", SqlDbType.NVarChar, 255).Value = mi.subtype == null ? "" : mi.subtype;
                    myCommand.Parameters.Add("@title", SqlDbType.NVarChar, 255).Value = mi.title == null ? "" : mi.title;
                    myCommand.Parameters.Add("@description", SqlDbType.NVarChar, 255).Value = mi.description == null ? "" : mi.description;
                    // A size of -1 binds these parameters as nvarchar(max), so paramSEI, condSEI
                    // and descriptionRTF are not limited to 255 characters.
                    myCommand.Parameters.Add("@paramSEI", SqlDbType.NVarChar, -1).Value = mi.paramSEI == null ? "" : mi.paramSEI;
                    myCommand.Parameters.Add("@condSEI", SqlDbType.NVarChar, -1).Value = mi.condSEI == null ? "" : mi.condSEI;
                    myCommand.Parameters.Add("@descriptionRTF", SqlDbType.NVarChar, -1).Value = mi.descriptionRTF == null ? "" : mi.descriptionRTF;
                    myCommand.Parameters.Add("@realName", SqlDbType.NVarChar, 255).Value = mi.realName == null ? "" : mi.realName;
                    myCommand.Parameters.Add("@Duration", SqlDbType.Int).Value = mi.duration;
                    myCommand.Parameters.Add("@sizex", SqlDbType.Int).Value = mi.sizex;
                    myCommand.Parameters.Add("@sizey", SqlDbType.Int).Value = mi.sizey;
                    myCommand.Parameters.Add("@typeIDRens", SqlDbType.Int).Value = mi._typeIDRens;
                    myCommand.Parameters.Add("@compteur", SqlDbType.Int).Value = mi.compteur;
                    // These three parameters are added only when the second UPDATE text, which
                    // refers to them, was chosen.
                    if (newMode != 0)
                    {
                        myCommand.Parameters.Add("@canvaId", SqlDbType.Text).Value = mi.canvaId;
                        myCommand.Parameters.Add("@lastModifiedBy", SqlDbType.Text).Value = mi.lastModifiedBy;
                        myCommand.Parameters.Add("@Param6", SqlDbType.Text).Value = mi.Param6;
                    }
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                    // if the user exists, add the action to the user's log
                    if (idUser != 0)
                    {
                        logs log = new logs();
                        log.dt = System.DateTime.Now;
                        log.idElt = mi.compteur;
                        log.idUser = idUser;
                        log.type = (int)LogsID.UPDATE_MEDIA;
                        log.Param1 = "update: " + mi.Name;
                        logsInsertSQL(myConnection, log);
                    }
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("updateModifsMediaItems error: " + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) { myConnection.Close(); }
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Save a log entry        
        /// </summary>
        public void sauveLogsSQL(logs log, int idUser)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();                                      
                    // Inserts the given log exactly as the caller filled it in; no fields are set
                    // here.
                    logsInsertSQL(myConnection, log);
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("sauveLogsSQL error: " + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) { myConnection.Close(); }
                    myConnection.Dispose();
                }
            }
        }

        public void deleteLogsSQL(int userID)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string sql="";
                    if(userID==0) { sql = "DELETE FROM logs;"; }
                    else { sql = "DELETE FROM logs WHERE (logs.idUser=@userID);"; }                    
                    SqlCommand myCommand = new SqlCommand(sql);
                    myCommand.Connection = myConnection;
                    if(userID !=0) { myCommand.Parameters.Add("@userID", SqlDbType.Int).Value = userID; }                    
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("deleteLogsSQL error: " + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) { myConnection.Close(); }
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// delete items from the MediaItems table
        /// </summary>        
        public void MediaItemsDelete1SQL(ref SqlConnection myConnection, int id, int dirType, int idUser, string name)
        {
            // Expects an open connection owned by the caller and catches nothing, so any exception
            // reaches the caller. Children are deleted first, depth-first, and then this item's
            // dependent rows and its own row. None of these statements run in a transaction, so
            // rows deleted before an exception stay deleted.
            string sql;
            SqlCommand myCommand;
            List<int> temp;
            SqlDataReader myReader;
            int itemId;
            // Only a dirType of 1 makes the method look for children. Recursive calls pass the
            // same dirType down, so every descendant of a dirType 1 delete is searched for
            // children as well.
            if (dirType == 1)
            {
                temp = new List<int>();
                sql = "SELECT * FROM MediaItems WHERE ((MediaItems.level)=@id);";
                myCommand = new SqlCommand(sql);
                myCommand.Connection = myConnection;
                myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;                
                // The ids are collected and the reader is closed before any recursion starts,
                // because the nested calls run their own commands on this same connection while it
                // may hold only one open reader.
                myReader = myCommand.ExecuteReader();                
                while (myReader.Read())
                {
                    itemId = 0;
                    // Column 0 is taken as the child's compteur. A null or zero value is skipped,
                    // which also keeps a row at level 0 from sending the recursion back to id 0.
                    if (!myReader.IsDBNull(0)) { itemId = myReader.GetInt32(0); }
                    if (itemId != 0) { temp.Add(itemId); }
                }
                myReader.Close();
                myReader.Dispose();
                myCommand.Dispose();
                if (temp.Count > 0)
                {
                    for (int i = 0; i < temp.Count; i++)
                    {
                        // Children are deleted with idUser 0 and an empty name. For example,
                        // deleting folder 10 with children 11 and 12, where 12 has child 13,
                        // deletes 11, then 13, then 12, and finally 10's own rows.
                        MediaItemsDelete1SQL(ref myConnection, temp[i], dirType, 0, "");
                    }
                }
            }

            // Each table below refers to the item through its own column (databaseID, numId,
            // MediaItemID, databaseId), all matched against the same id.
            sql = "DELETE FROM EmergencyTimes WHERE (((EmergencyTimes.databaseID)=@id));";
            myCommand = new SqlCommand(sql);
            myCommand.Connection = myConnection;
            myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();

            // Removes the item's own row. The Rens and other dependent tables that follow are
            // still cleared by id, so this order does not leave rows that point at it.
            sql = "DELETE FROM MediaItems WHERE (((MediaItems.compteur)=@id));";
            myCommand = new SqlCommand(sql);
            myCommand.Connection = myConnection;
            myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();

            sql = "DELETE FROM RensDate WHERE (((RensDate.numId)=@id));";
            myCommand = new SqlCommand(sql);
            myCommand.Connection = myConnection;
            myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();

            sql = "DELETE FROM RensNum WHERE (((RensNum.numId)=@id));";
            myCommand = new SqlCommand(sql);
            myCommand.Connection = myConnection;
            myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();

            sql = "DELETE FROM RensString WHERE (((RensString.numId)=@id));";
            myCommand = new SqlCommand(sql);
            myCommand.Connection = myConnection;
            myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();

            sql = "DELETE FROM RensMemo WHERE (((RensMemo.numId)=@id));";
            myCommand = new SqlCommand(sql);
            myCommand.Connection = myConnection;
            myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();

            // Removes the item from every schedule element that uses it.
            sql = "DELETE FROM ScheduleElementItems WHERE ((ScheduleElementItems.MediaItemID)=@id);";
            myCommand = new SqlCommand(sql);
            myCommand.Connection = myConnection;
            myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();

            sql = "DELETE FROM databaseValidation WHERE ((databaseValidation.databaseId)=@id);";
            myCommand = new SqlCommand(sql);
            myCommand.Connection = myConnection;
            myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();

            sql = "DELETE FROM masterDBKeywords WHERE ((masterDBKeywords.databaseID)=@id);";
            myCommand = new SqlCommand(sql);
            myCommand.Connection = myConnection;
            myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();

            sql = "DELETE FROM MediasDatabases WHERE ((MediasDatabases.databaseId)=@id);";
            myCommand = new SqlCommand(sql);
            myCommand.Connection = myConnection;
            myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();

            // add the action to the user's log
            logs log = new logs();
            log.dt = System.DateTime.Now;
            log.idElt = 0;
            log.idUser = idUser;
            log.type = (int)LogsID.DELETE_MEDIA;
            log.Param1 = name;
            logsInsertSQL(myConnection, log);
        }

        /// <summary>
        /// delete a mediaItems and all his children (whatever his level)         
        /// </summary>
        public void MediaItemsDeleteSQL(int id, int dirType, int idUser, string name)
        {            
            // Opens the write connection and passes it by ref to the recursive worker. Any
            // exception from anywhere in the cascade is caught here and logged, and the caller is
            // not told.
            SqlConnection myConnectionSQL = null;
            try
            {               
                myConnectionSQL = new SqlConnection(myConnectionString);
                if (myConnectionSQL != null)
                {
                    myConnectionSQL.Open();
                    MediaItemsDelete1SQL(ref myConnectionSQL, id, dirType, idUser, name);
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("MediaItemsDeleteCE error=" + error.ToString());
            }
            finally
            {
                if (myConnectionSQL != null)
                {
                    if (myConnectionSQL.State == ConnectionState.Open) { myConnectionSQL.Close(); }
                    myConnectionSQL.Dispose();
                }
            }
        }


        /// <summary>
        /// add the Root Directory in the database with null properties
        /// </summary>
        public MediaItems createRootDirectorySQL(string dirName, string name, int company_ID)
        {            
            // The returned object is created up front, so on failure the caller gets a MediaItems
            // with the fields set so far and compteur left at its default.
            MediaItems mi = new MediaItems();            
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();                    
                    // A root directory is stored with level 0, type 1 and dirType 2. dirName goes
                    // into the name column and the name argument into title.
                    mi.level = 0;
                    mi.type = 1;
                    mi.dirType = 2;
                    mi.company_ID = company_ID;
                    mi.name = dirName;
                    mi.title = name;
                    mi.lastModified = System.DateTime.Now;
                    mi.duration = 0;
                    // @maDate and @maDate1 both receive mi.lastModified, so the created and
                    // lastModified columns start with the same timestamp.
                    string sql = "INSERT INTO MediaItems([type],[level],[name],[dirType],[title],[subtype],[sizex],[sizey],[lastModified],[created],[company_ID],[Duration]) VALUES (@type,@level,@name,@dirType,@title,@subtype,@sizex,@sizey,@maDate,@maDate1,@company_ID,@duration);";
                    SqlCommand myCommand = new SqlCommand(sql);
                    myCommand.Parameters.Add("@type", SqlDbType.Int).Value = mi.type;
                    myCommand.Parameters.Add("@level", SqlDbType.Int).Value = mi.level;
                    myCommand.Parameters.Add("@name", SqlDbType.NVarChar, -1).Value = mi.name == null ? "" : mi.name;
                    myCommand.Parameters.Add("@dirType", SqlDbType.Int).Value = mi.dirType;
                    myCommand.Parameters.Add("@title", SqlDbType.NVarChar, -1).Value = mi.title == null ? "" : mi.title;
                    myCommand.Parameters.Add("@subtype", SqlDbType.NVarChar, -1).Value = mi.subtype == null ? "" : mi.subtype;
                    myCommand.Parameters.Add("@sizex", SqlDbType.Int).Value = mi.sizex;
                    myCommand.Parameters.Add("@sizey", SqlDbType.Int).Value = mi.sizey;
                    myCommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value = mi.lastModified;
                    myCommand.Parameters.Add("@maDate1", SqlDbType.DateTime).Value = mi.lastModified;
                    myCommand.Parameters.Add("@company_ID", SqlDbType.Int).Value = mi.company_ID;
                    myCommand.Parameters.Add("@duration", SqlDbType.Int).Value = mi.duration;
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    // The new identity is read with the same command on the same connection right
                    // after the insert, and becomes mi.compteur.
                    sql = "Select @@Identity";
                    myCommand.CommandText = sql;
                    mi.compteur = System.Convert.ToInt32(myCommand.ExecuteScalar());
                    myCommand.Dispose();                    
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("createRootDirectoryC error=" + error.ToString());
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) { myConnection.Close(); }
                    myConnection.Dispose();
                }
            }
            return mi;
        }

        /// <summary>
        /// Builds the text stored in nameForSearch. When name starts with "ID" and title is not
        /// empty, the title is used instead. Underscores and dots become spaces and outer
        /// whitespace is trimmed. A null name returns null and an empty name returns "".
        /// </summary>
        public string getNameForSearch(string name, string title)
        {
            if (name == null) return null;
            if (name == "") return "";
            string search = "";
            // For example, name "ID_42" with title "Summer_promo.v2" gives "Summer promo v2", and
            // name "_intro.avi" gives " intro avi", which the trims below turn into "intro avi".
            if (title != "" && title != null && name.StartsWith("ID")) { search = title.Replace('_', ' '); }
            else { search = name.Replace('_', ' '); }
            search = search.Replace('.', ' ');
            search = search.TrimStart();
            search = search.TrimEnd();
            return search;

        }

        /// <summary>
        /// add a MediaItem to the database
        /// </summary>
        public MediaItems createMediaItemsSQL(int level, int type, int dirType, int company_ID, string name, string filename, int duration, int encoded, string user = "")
        {
            // The filename argument goes into the name column and the name argument into title.
            // The inserted row's id is returned in mi.compteur.
            MediaItems mi = new MediaItems();
            SqlConnection myConnection = null;
            try
            {                
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    mi.level = level;
                    mi.type = type;
                    mi.dirType = dirType;
                    mi.company_ID = company_ID;
                    mi.name = filename;
                    mi.title = name;
                    // A new item with type M_DATABASE and dirType 1 gets a lastModified of 1
                    // January 1900; every other item is stamped with the current time.
                    if (mi.type == (int)mediatype.M_DATABASE && mi.dirType == 1) { mi.lastModified = new DateTime(1900, 1, 1); }
                    else { mi.lastModified = System.DateTime.Now; }
                    mi.created = System.DateTime.Now;
                    mi.createdBy = user;
                    mi.duration = duration;
                    mi.encoded = encoded;
                    string sql = "INSERT INTO MediaItems([type],[level],[name],[nameForSearch],[dirType],[title],[subtype],[sizex],[sizey],[lastModified],[created],[createdBy],[company_ID],[Duration],[encoded]) VALUES (@type,@level,@name,@nameForSearch,@dirType,@title,@subtype,@sizex,@sizey,@maDate,@maDate1,@createdBy,@company_ID,@duration,@encoded);";
                    // subtype is not set anywhere in this method, so it is always stored as an
                    // empty string.
                    if (mi.subtype == null) { mi.subtype = ""; }                    
                    SqlCommand myCommand = new SqlCommand(sql);
                    myCommand.Parameters.Add("@type", SqlDbType.Int).Value = mi.type;
                    myCommand.Parameters.Add("@level", SqlDbType.Int).Value = mi.level;
                    myCommand.Parameters.Add("@name", SqlDbType.NVarChar, -1).Value = mi.name == null ? "" : mi.name;
                    myCommand.Parameters.Add("@nameForSearch", SqlDbType.NVarChar, -1).Value = getNameForSearch(mi.name, mi.title) == null ? "" : getNameForSearch(mi.name, mi.title);
                    myCommand.Parameters.Add("@dirType", SqlDbType.Int).Value = mi.dirType;
                    myCommand.Parameters.Add("@title", SqlDbType.NVarChar, -1).Value = mi.title == null ? "" : mi.title;
                    myCommand.Parameters.Add("@subtype", SqlDbType.NVarChar, -1).Value = mi.subtype == null ? "" : mi.subtype;
                    myCommand.Parameters.Add("@sizex", SqlDbType.Int).Value = mi.sizex;
                    myCommand.Parameters.Add("@sizey", SqlDbType.Int).Value = mi.sizey;
                    myCommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value = mi.lastModified;
                    // The created column receives mi.created through @maDate1, so it holds the
                    // real creation time even for an M_DATABASE folder.
                    myCommand.Parameters.Add("@maDate1", SqlDbType.DateTime).Value = mi.created;
                    myCommand.Parameters.Add("@createdBy", SqlDbType.NVarChar, -1).Value = mi.createdBy == null ? "" : mi.createdBy;
                    myCommand.Parameters.Add("@company_ID", SqlDbType.Int).Value = mi.company_ID;
                    myCommand.Parameters.Add("@duration", SqlDbType.Int).Value = mi.duration;
                    myCommand.Parameters.Add("@encoded", SqlDbType.Int).Value = mi.encoded;
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    // Reads the new identity on the same connection right after the insert. If the
                    // insert threw, compteur stays at its default and the object is still
                    // returned.
                    sql = "Select @@Identity";
                    myCommand.CommandText = sql;
                    mi.compteur = System.Convert.ToInt32(myCommand.ExecuteScalar());
                    myCommand.Dispose();                    
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("createMediaItemsCE error=" + error.ToString());
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) { myConnection.Close(); }
                    myConnection.Dispose();
                }
            }
            return mi;
        }

        /// <summary>
        /// Update the date of a mediaItems        
        /// </summary>
        public void updateLastModifiedDate(List<MediaItems> cam)
        {
            // A null or empty list is logged and the method returns before any connection is
            // opened.
            if (cam == null || cam.Count <= 0)
            {
                AjouteDebugSQL("updateLastModifiedDate return null");
                return;
            } 
            SqlConnection myConnection = null;
            string sql="";
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // The time is read once, so every item in the batch gets exactly the same
                    // lastModified. Each item gets its own UPDATE on the shared connection, and an
                    // exception stops the loop, leaving the items after it unchanged.
                    DateTime maDate = DateTime.Now;
                    for(int i = 0; i < cam.Count;i++)
                    {
                        sql = "UPDATE MediaItems SET [lastModified]=@maDate WHERE ((MediaItems.[compteur])=@compteur);";                        
                        SqlCommand myCommand = new SqlCommand(sql);
                        myCommand.Connection = myConnection;
                        myCommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value = maDate;
                        myCommand.Parameters.Add("@compteur", SqlDbType.Int).Value = cam[i].compteur;
                        myCommand.ExecuteNonQuery();
                        myCommand.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                // sql holds the UPDATE text at the time of failure and is included in the log
                // message.
                AjouteDebugSQL("updateLastModifiedDate error for "+sql+" error:" + ex.Message);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) { myConnection.Close(); }
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Update the duration of a mediaItems        
        /// </summary>
        public void setMediaItemsDurationSQL(int numID, int duration)
        {            
            SqlConnection myConnection = null;
            string sql = "";
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();                   
                    // Sets only the Duration column. A numID that matches no row affects nothing
                    // and raises no error.
                    sql = "UPDATE MediaItems SET MediaItems.[Duration]=@duration WHERE ((MediaItems.[compteur])=@numID);";
                    SqlCommand myCommand = new SqlCommand(sql);
                    myCommand.Connection = myConnection;
                    myCommand.Parameters.Add("@duration", SqlDbType.Int).Value = duration;
                    myCommand.Parameters.Add("@numID", SqlDbType.Int).Value = numID;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {                
                AjouteDebugSQL("error for " + sql + " error:" + ex.Message);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) { myConnection.Close(); }
                    myConnection.Dispose();
                }
            }
        }
    }
}
