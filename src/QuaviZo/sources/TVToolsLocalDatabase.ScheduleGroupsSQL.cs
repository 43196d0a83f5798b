/*
 * Reads and writes the ScheduleGroups table, which holds a tree of folders for each company. Each
 * row's level column holds the compteur of its parent, and the root has level 0. Read methods
 * connect through myConnectionStringRead and map SELECT * columns by position into ScheduleGroups
 * objects; write methods connect through myConnectionString. Every method opens and disposes its
 * own connection, except ScheduleGroupsDelete1SQL, which recurses on the connection
 * ScheduleGroupsDeleteSQL has opened. No exception leaves a method: each stores the message in the
 * shared error field, usually logs it through AjouteDebugSQL, and returns null, 0 or what it has
 * built so far.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data.SqlClient;
using System.Data;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        //-------------------------- Schedule Groups --------------------------
        /// <summary>
        /// get a group  from the db
        /// </summary>
        /// <param name="ID">the ID of the group</param>
        /// <returns>Null in case of error, or the group = Schedule-object</returns>
        public ScheduleGroups getScheduleGroupsSQL(int ID)
        {
            // Stays null when no row matches ID or when the query fails, so callers must test for
            // null and read error to tell the two apart.
            ScheduleGroups mi = null;
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // Columns are read by ordinal below, so the table's column order must stay
                    // compteur, level, name, company_ID, dirType, duration, title, description,
                    // paramSEI, condSEI, lastModified. Adding or reordering table columns shifts
                    // every mapping in this file's readers.
                    string SQL = "SELECT * FROM ScheduleGroups WHERE (((ScheduleGroups.compteur)=@ID)) ORDER BY ScheduleGroups.name;";
                    SqlCommand com = new SqlCommand(SQL);
                    com.Connection = myConnection;
                    com.Parameters.Add("@id", SqlDbType.Int).Value = ID;
                    SqlDataReader reader = com.ExecuteReader();
                    // Only the first row is read. A NULL column leaves the matching field at
                    // whatever the ScheduleGroups constructor gave it.
                    if (reader.Read())
                    {//we cherche ez le groupe
                        mi = new ScheduleGroups();
                        if (!reader.IsDBNull(0))
                            mi.compteur = reader.GetInt32(0);
                        if (!reader.IsDBNull(1))
                            mi.level = reader.GetInt32(1);
                        if (!reader.IsDBNull(2))
                            mi.name = reader.GetString(2);
                        if (!reader.IsDBNull(3))
                            mi.company_ID = reader.GetInt32(3);
                        if (!reader.IsDBNull(4))
                            mi.dirType = reader.GetInt32(4);
                        if (!reader.IsDBNull(5))
                            mi._duration = reader.GetInt32(5);
                        if (!reader.IsDBNull(6))
                            mi.title = reader.GetString(6);
                        if (!reader.IsDBNull(7))
                            mi.description = reader.GetString(7);
                        if (!reader.IsDBNull(8))
                            mi.paramSEI = reader.GetString(8);
                        if (!reader.IsDBNull(9))
                            mi.condSEI = reader.GetString(9);
                        if (!reader.IsDBNull(10))
                            mi.lastModified = reader.GetDateTime(10);
                    }
                    reader.Close();
                    reader.Dispose();
                    com.Dispose();
                }
            }
            catch (Exception expt)
            {
                // If the exception is thrown while the fields are being copied, mi is already
                // created and is returned partly filled rather than null.
                error = expt.Message;
                AjouteDebugSQL("getScheduleGroupsCE error=" + error);
            }
            finally
            {
                // The finally runs on success and failure alike, so the connection is always
                // closed and disposed before the method returns; every method here repeats this
                // pattern.
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            return mi;        }

        /// <summary>
        /// Returns the compteur of the company's root folder, the row whose level is 0. It returns
        /// 0 when there is no such row, when its id is NULL or when the query fails, so a missing
        /// root and an error look the same unless error is checked.
        /// </summary>
        public int getRootGroupIDSQL(int company_ID)
        {
            int ID = 0;
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string SQL = "SELECT * FROM ScheduleGroups WHERE (((ScheduleGroups.company_ID)=@company_ID) AND ((ScheduleGroups.level)=0) );";
                    SqlCommand com = new SqlCommand(SQL); 
                    com.Connection = myConnection;
                    com.Parameters.Add("@company_ID", System.Data.SqlDbType.Int).Value = company_ID;
                    SqlDataReader reader = com.ExecuteReader();
                    // The body always breaks after the first row. With several level-0 rows for
                    // one company, the one returned depends on the row order SQL Server yields,
                    // since there is no ORDER BY.
                    while (reader.Read())
                    {//we cherche un a un, on sort au premier
                        if (!reader.IsDBNull(0))
                        {//id
                            ID = reader.GetInt32(0);
                        }
                        else
                            break;
                        break;
                    }
                    reader.Close();
                    reader.Dispose();
                    com.Dispose();
                }
            }
            catch (Exception expt)
            {
                error = "getRootGroupIDSQL error=" + expt.Message;
                AjouteDebugSQL(error);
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
            return ID;
        }
        /// <summary>
        /// Fetches one folder by its compteur, but only if the row also carries company_ID. An id
        /// belonging to another company gives null, the same as an unknown id.
        /// </summary>
        public ScheduleGroups getScheduleGroupsFromIdSQL(int company_ID, int id)
        {
            SqlConnection myConnection = null;
            ScheduleGroups mi = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string SQL = "SELECT * FROM ScheduleGroups WHERE (((ScheduleGroups.company_ID)=@company_ID) AND ((ScheduleGroups.compteur)=@id) );";
                    SqlCommand com = new SqlCommand(SQL);
                    com.Connection = myConnection;
                    com.Parameters.Add("@company_ID", System.Data.SqlDbType.Int).Value = company_ID;
                    com.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                    SqlDataReader reader = com.ExecuteReader();
                    // At most the first row is read: both exits leave the loop, and the NULL test
                    // on lastModified only decides whether that field is set before leaving.
                    while (reader.Read())
                    {//we cherche ez le group
                        mi = new ScheduleGroups();
                        if (!reader.IsDBNull(0))
                            mi.compteur = reader.GetInt32(0);
                        if (!reader.IsDBNull(1))
                            mi.level = reader.GetInt32(1);
                        if (!reader.IsDBNull(2))
                            mi.name = reader.GetString(2);
                        if (!reader.IsDBNull(3))
                            mi.company_ID = reader.GetInt32(3);
                        if (!reader.IsDBNull(4))
                            mi.dirType = reader.GetInt32(4);
                        if (!reader.IsDBNull(5))
                            mi._duration = reader.GetInt32(5);
                        if (!reader.IsDBNull(6))
                            mi.title = reader.GetString(6);
                        if (!reader.IsDBNull(7))
                            mi.description = reader.GetString(7);
                        if (!reader.IsDBNull(8))
                            mi.paramSEI = reader.GetString(8);
                        if (!reader.IsDBNull(9))
                            mi.condSEI = reader.GetString(9);
                        if (reader.IsDBNull(10))
                            break;
                        mi.lastModified = reader.GetDateTime(10);
                        break;
                    }
                    reader.Close();
                    reader.Dispose();
                    com.Dispose();
                }
            }
            catch (Exception expt)
            {
                error = expt.Message;
                AjouteDebugSQL("getScheduleGroupsFromIdSQL error=" + error);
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
            return mi;        }
        /// <summary>
        /// Whatever the parameter name suggests, id is compared with the level column, so this
        /// returns the direct children of folder id within the company, sorted by name. Passing 0
        /// returns the company's root rows. An empty list means either no children or a failed
        /// query.
        /// </summary>
        public List<ScheduleGroups> getScheduleGroupsFromLevelSQL(int company_ID, int id)
        {
            List<ScheduleGroups> S = new List<ScheduleGroups>();
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string SQL = "SELECT * FROM ScheduleGroups WHERE (((ScheduleGroups.company_ID)=@company_ID) AND ((ScheduleGroups.level)=@id) ) ORDER BY ScheduleGroups.name;";
                    SqlCommand com = new SqlCommand(SQL);
                    com.Connection = myConnection;
                    com.Parameters.Add("@company_ID", System.Data.SqlDbType.Int).Value = company_ID;
                    com.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                    SqlDataReader reader = com.ExecuteReader();
                    // Each row becomes a new ScheduleGroups object, mapped by the same column
                    // positions as getScheduleGroupsSQL.
                    while (reader.Read())
                    {//we cherche ez le group
                        ScheduleGroups mi = new ScheduleGroups();
                        if (!reader.IsDBNull(0))
                            mi.compteur = reader.GetInt32(0);
                        if (!reader.IsDBNull(1))
                            mi.level = reader.GetInt32(1);
                        if (!reader.IsDBNull(2))
                            mi.name = reader.GetString(2);
                        if (!reader.IsDBNull(3))
                            mi.company_ID = reader.GetInt32(3);
                        if (!reader.IsDBNull(4))
                            mi.dirType = reader.GetInt32(4);
                        if (!reader.IsDBNull(5))
                            mi._duration = reader.GetInt32(5);
                        if (!reader.IsDBNull(6))
                            mi.title = reader.GetString(6);
                        if (!reader.IsDBNull(7))
                            mi.description = reader.GetString(7);
                        if (!reader.IsDBNull(8))
                            mi.paramSEI = reader.GetString(8);
                        if (!reader.IsDBNull(9))
                            mi.condSEI = reader.GetString(9);
                        if (!reader.IsDBNull(10))
                            mi.lastModified = reader.GetDateTime(10);
                        S.Add(mi);
                    }
                    reader.Close();
                    reader.Dispose();
                    com.Dispose();
                }
            }
            catch (Exception expt)
            {
                error = expt.Message;
                AjouteDebugSQL("getScheduleGroupsFromLevelSQL error=" + error);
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
            return S;
        }
        /// <summary>
        /// Returns every folder of the company, at all depths, in one list sorted by name, so
        /// callers rebuild the tree from each item's level. When the company has no folder at all,
        /// it seeds a root named Groups and returns a list holding just that root.
        /// </summary>
        public List<ScheduleGroups> getScheduleGroupsListSQL(int company_ID)
        {
            List<ScheduleGroups> S = new List<ScheduleGroups>();
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string SQL = "SELECT * FROM ScheduleGroups WHERE (((ScheduleGroups.company_ID)=@company_ID)) ORDER BY ScheduleGroups.name;";
                    SqlCommand com = new SqlCommand(SQL);
                    com.Connection = myConnection;
                    com.Parameters.Add("@company_ID", System.Data.SqlDbType.Int).Value = company_ID;
                    SqlDataReader reader = com.ExecuteReader();
                    while (reader.Read())
                    {//we cherche un a un par ordre alpha
                        ScheduleGroups mi = new ScheduleGroups();
                        if (!reader.IsDBNull(0))
                            mi.compteur = reader.GetInt32(0);
                        if (!reader.IsDBNull(1))
                            mi.level = reader.GetInt32(1);
                        if (!reader.IsDBNull(2))
                            mi.name = reader.GetString(2);
                        if (!reader.IsDBNull(3))
                            mi.company_ID = reader.GetInt32(3);
                        if (!reader.IsDBNull(4))
                            mi.dirType = reader.GetInt32(4);
                        if (!reader.IsDBNull(5))
                            mi._duration = reader.GetInt32(5);
                        if (!reader.IsDBNull(6))
                            mi.title = reader.GetString(6);
                        if (!reader.IsDBNull(7))
                            mi.description = reader.GetString(7);
                        if (!reader.IsDBNull(8))
                            mi.paramSEI = reader.GetString(8);
                        if (!reader.IsDBNull(9))
                            mi.condSEI = reader.GetString(9);
                        if (!reader.IsDBNull(10))
                            mi.lastModified = reader.GetDateTime(10);
                        S.Add(mi);
                    }
                    reader.Close();
                    reader.Dispose();
                    com.Dispose();

                    // Example: for a new company the SELECT returns nothing, S.Count is 0, and a
                    // row with name Groups, level 0, dirType 1 and duration 0 is inserted;
                    // getRootGroupIDSQL will then find it. If the first query throws instead, the
                    // catch skips this block, so no root is created.
                    if (S.Count == 0)
                    {//we create a "Groups" 
                        AjouteDebugSQL("!!!!!! plus aucun group TVTools !!!!!!!");
                        // The read connection is closed and disposed before myConnection is
                        // pointed at a new connection on the write string, so the finally only has
                        // to clean up the second one.
                        if (myConnection.State == System.Data.ConnectionState.Open)
                        {
                            myConnection.Close();
                        }
                        myConnection.Dispose();

                        myConnection = new SqlConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();
                            SQL = "INSERT INTO ScheduleGroups([name],[level],[company_ID],[dirType],[Duration]) VALUES (@name,@level,@company_ID,@dirType,@duration);";
                            com = new SqlCommand(SQL); 
                            com.Parameters.Add("@name", SqlDbType.NVarChar, -1).Value = "Groups";
                            com.Parameters.Add("@level", SqlDbType.Int).Value = 0;
                            com.Parameters.Add("@company_ID", SqlDbType.Int).Value = company_ID;
                            com.Parameters.Add("@dirType", SqlDbType.Int).Value = 1;
                            com.Parameters.Add("@duration", SqlDbType.Int).Value = 0;
                            com.Connection = myConnection;
                            com.ExecuteNonQuery();
                            // @@Identity runs on the same open connection right after the INSERT,
                            // so it returns the latest identity generated in this session, which
                            // is the compteur of the new root.
                            SQL = "Select @@Identity";
                            com.CommandText = SQL;
                            // The returned object is filled from the inserted values rather than
                            // re-read from the table, so lastModified, title, description and the
                            // SEI fields keep their defaults.
                            ScheduleGroups mi = new ScheduleGroups();
                            mi.compteur = Convert.ToInt32(com.ExecuteScalar());
                            mi.level = 0;
                            mi.name = "Groups";
                            mi.company_ID = company_ID;
                            mi.dirType = 1;
                            mi._duration = 0;

                            S.Add(mi);
                            com.Dispose();
                        }
                    }


                }
            }
            catch (Exception expt)
            {
                error = expt.Message;
                AjouteDebugSQL("getScheduleGroupsList error=" + error);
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
            return S;
        }



        /// <summary>
        /// Changes only the name of the folder whose compteur is id. lastModified is left as it was
        /// and nothing is logged. A null name is stored as an empty string, and an id that matches
        /// no row updates nothing and raises no error.
        /// </summary>
        public void ScheduleGroupsRenameSQL(int id,String name)
        {//rename en sql
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string SQL = "UPDATE ScheduleGroups SET ScheduleGroups.[name]=@name WHERE ((ScheduleGroups.compteur)=@compteur);";
                    AjouteDebugSQL("ScheduleGroupsRename:" + SQL);
                    SqlCommand com = new SqlCommand(SQL);
                    com.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 50).Value = name ?? "";
                    com.Parameters.Add("@compteur", System.Data.SqlDbType.Int).Value = id;
                    com.Connection = myConnection;
                    com.ExecuteNonQuery();
                    com.Dispose();
                }
            }
            catch (Exception expt)
            {
                error = expt.Message;
                AjouteDebugSQL("ScheduleGroupsRename error=" + error);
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

        /// <summary>
        /// update settings of existing group
        /// </summary>
        /// <param name="mi">the group</param>
        /// <param name="idUser">the user to log the change for, 0 for no log</param>
        public void updateModifsScheduleGroupsSQL(ScheduleGroups mi,int idUser)
        {
            // Writes every editable field of mi in one UPDATE keyed on mi.compteur. level,
            // company_ID and dirType are not in the SET list, so this call never moves a folder or
            // changes its type.
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    // The results of valideLongueur replace the fields of mi itself, so the
                    // caller's object changes as a side effect. The lengths match the NVarChar
                    // sizes declared for @name, @title and @description below.
                    mi.name = valideLongueur(mi.name, 50);
                    mi.title = valideLongueur(mi.title, 255);
                    mi.description = valideLongueur(mi.description, 255);
                    myConnection.Open();
                    string SQL = "UPDATE ScheduleGroups SET name=@name,title=@title,description=@description,paramSEI=@paramSEI,condSEI=@condSEI,lastModified=@lastModified,[Duration]=@duration WHERE ((ScheduleGroups.[compteur])=@compteur);";
                    SqlCommand com = new SqlCommand(SQL); ;
                    com.Connection = myConnection;
                    com.Parameters.Add("@duration", System.Data.SqlDbType.Int).Value = mi.duration;
                    com.Parameters.Add("@compteur", System.Data.SqlDbType.Int).Value = mi.compteur;
                    // A null or empty name is stored as an empty string rather than NULL, and the
                    // other text fields get the same treatment through ??.
                    if (mi.name == null || mi.name == "")
                        com.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 50).Value = "";
                    else
                        com.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 50).Value = mi.name ?? "";
                    com.Parameters.Add("@title", System.Data.SqlDbType.NVarChar, 255).Value = mi.title ?? "";
                    com.Parameters.Add("@description", System.Data.SqlDbType.NVarChar, 255).Value = mi.description ?? "";
                    com.Parameters.Add("@paramSEI", System.Data.SqlDbType.NVarChar, -1).Value = mi.paramSEI ?? "";
                    com.Parameters.Add("@condSEI", System.Data.SqlDbType.NVarChar, -1).Value = mi.condSEI ?? "";
                    // lastModified always takes the local time of this process at save time. Any
                    // value already in mi.lastModified is ignored, and mi is not given the new
                    // stamp.
                    com.Parameters.Add("@lastModified", System.Data.SqlDbType.DateTime).Value = DateTime.Now;

                    AjouteDebugSQL("updateModifsScheduleGroups:" + SQL);
                    com.ExecuteNonQuery();
                    com.Dispose();

                    // The log entry is written only after the UPDATE has returned, on the same
                    // still-open connection. If the UPDATE throws, the catch skips the logging.
                    // Type 8 is the same code updateLastModifScheduleGroupsSQL uses, and Param1
                    // carries the folder name.
                    if (idUser != 0)
                    {//we need to log this
                        logs l = new logs();
                        l.dt = DateTime.Now;
                        l.idElt = mi.compteur;
                        l.idUser = idUser;
                        l.type = 8;
                        l.Param1 = "update SG:" + mi.name;
                        logsInsertSQL(myConnection, l);
                    }


                }
            }
            catch (Exception expt)
            {
                error = expt.Message;
                AjouteDebugSQL("updateModifsScheduleGroups error:" + error);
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
        /// <summary>
        /// Sets only lastModified of folder id to the current local time. When idUser is non-zero
        /// it also adds a type 8 log entry, through the same connection, with no Param1 text.
        /// </summary>
        public void updateLastModifScheduleGroupsSQL(int id, int idUser)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string SQL = "UPDATE ScheduleGroups SET lastModified=@lastModified WHERE ((ScheduleGroups.[compteur])=@id);";
                    SqlCommand com = new SqlCommand(SQL); 
                    com.Connection = myConnection;
                    com.Parameters.Add("@lastModified", System.Data.SqlDbType.DateTime).Value = DateTime.Now;
                    com.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                    AjouteDebugSQL("updateLastModifScheduleGroupsSQL:" + SQL);
                    com.ExecuteNonQuery();
                    com.Dispose();

                    if (idUser != 0)
                    {
                        logs l = new logs();
                        l.dt = DateTime.Now;
                        l.idElt = id;
                        l.idUser = idUser;
                        l.type = 8;
                        logsInsertSQL(myConnection, l);
                    }

                }
            }
            catch (Exception expt)
            {
                error = expt.Message;
                AjouteDebugSQL("updateLastModifScheduleGroupsSQL error:" + error);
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

        /// <summary>
        /// Deletes folder id together with all of its subfolders, and the ScheduleElementItems rows
        /// whose SEID equals each deleted id. It runs on the caller's open connection and has no
        /// try/catch, so any SQL error ends the whole walk and reaches the caller.
        /// </summary>
        public void ScheduleGroupsDelete1SQL(ref SqlConnection myConnection,int id, int dirType)
        {//who touche pas a la racine
            // An id of 0 is ignored and deletes nothing, so the 0 that roots carry as their level
            // is never treated as a folder to remove.
            if (id == 0)
                return; 
            string SQL;
            SqlCommand com;
            // Only directories (dirType 1) are searched for children. Any other type goes straight
            // to deleting its own item rows and its row.
            if (dirType == 1)
            {//directory
                //child il y en a peut etre 
                List<int> group = new List<int>();
                // Children are the rows whose level equals id; the folder's own row is read too so
                // its level can be checked. The query does not filter on company_ID, so children
                // are found purely by parent id.
                SQL = "SELECT * FROM ScheduleGroups WHERE ((ScheduleGroups.level)=@id) OR ((ScheduleGroups.compteur)=@id);";
                com = new SqlCommand(SQL);
                com.Connection = myConnection;
                com.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                SqlDataReader reader = com.ExecuteReader();
                while (reader.Read())
                {//we cherche un a un
                    int compteur = 0;
                    int level = 0;
                    if (!reader.IsDBNull(0))
                    {
                        compteur = reader.GetInt32(0);
                    }
                    // Child ids are only collected here. Deleting them has to wait until the
                    // reader is closed, because the recursive calls run new commands on this same
                    // connection, and a SqlConnection without multiple active result sets allows
                    // only one open reader.
                    if (compteur != 0 && compteur != id)
                        group.Add(compteur);
                    if (!reader.IsDBNull(1))
                    {
                        level = reader.GetInt32(1);
                    }
                    // A row with level 0, or with a NULL level that leaves level at 0, stops the
                    // deletion of this folder. The method returns before anything in this branch
                    // has been deleted.
                    if (level == 0)
                    {//the root! not possible to delete...happen quite frequently.
                        AjouteDebugSQL("!!!!!! ScheduleGroupsDelete: somebody wants to delete root level!!!");
                        reader.Close();
                        reader.Dispose();
                        com.Dispose();
                        return;
                    }
                }
                reader.Close();
                reader.Dispose();
                com.Dispose();

                //delete the child first
                for (int i = 0; i < group.Count; i++)
                {
                    // Children are deleted depth first, before their parent, and each gets the
                    // parent's dirType, so every child is searched for its own children too.
                    // Example: deleting 10, whose children are 11 and 12, where 12 has child 13,
                    // removes 11, then 13, then 12, then 10.
                    ScheduleGroupsDelete1SQL(ref myConnection,group[i], dirType);
                }

            }          
            // Item rows keyed by -id (items of group N have SEID = -N) are removed before the folder
            // row itself. Each DELETE commits on its own, because no transaction is opened.
            SQL = "DELETE  FROM ScheduleElementItems WHERE ((SEID)=@ID);";
            com = new SqlCommand(SQL);
            com.Connection = myConnection;
            com.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = -id;
            com.ExecuteNonQuery();
            com.Dispose();
            //delete the group
            SQL = "DELETE  FROM ScheduleGroups WHERE (((ScheduleGroups.compteur)=@id));";
            com = new SqlCommand(SQL);
            com.Connection = myConnection;
            com.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
            com.ExecuteNonQuery();
            com.Dispose();
        }
        /// <summary>
        /// Opens a write connection and runs the recursive delete on it. An exception anywhere in
        /// the walk is caught here, recorded in error and logged, and rows deleted before it stay
        /// deleted.
        /// </summary>
        public void ScheduleGroupsDeleteSQL(int id, int dirType)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    ScheduleGroupsDelete1SQL(ref myConnection,id, dirType);
                }
            }
            catch (Exception expt)
            {
                error = expt.Message;
                AjouteDebugSQL("ScheduleGroupsDelete: error=" + error);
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
        /// <summary>
        /// Inserts a new folder under master, which is stored as its level, and returns an object
        /// holding the new compteur, or null if the INSERT fails. lastModified is not in this
        /// INSERT, so the column gets whatever the table supplies.
        /// </summary>
        public ScheduleGroups ScheduleGroupsAddSubLevelSQL(int company_ID,int master, int type, String name)/*in fact add sub level */
        {//type = directory or element
            ScheduleGroups mi = null;
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string SQL = "INSERT INTO ScheduleGroups([name],[level],[company_ID],[dirType],[duration]) VALUES (@name,@master,@company_ID,@type,@duration);";
                    AjouteDebugSQL("ScheduleGroupsAddSubLevel:" + master.ToString() + " name:" + name);
                    // A null name becomes an empty string before it is bound, so the returned
                    // object and the stored row hold the same name.
                    if (name == null)
                        name = "";
                    SqlCommand com = new SqlCommand(SQL);
                    com.Parameters.Add("@name", SqlDbType.NVarChar, -1).Value = name ?? "";
                    com.Parameters.Add("@master", SqlDbType.Int).Value = master;
                    com.Parameters.Add("@company_ID", SqlDbType.Int).Value = company_ID;
                    com.Parameters.Add("@type", SqlDbType.Int).Value = type;
                    com.Parameters.Add("@duration", SqlDbType.Int).Value = 0;
                    com.Connection = myConnection;
                    com.ExecuteNonQuery();
                    // CommandText is switched to @@Identity on the same command and connection, so
                    // the identity is read in the same session as the INSERT.
                    SQL = "Select @@Identity";
                    com.CommandText = SQL;
                    mi = new ScheduleGroups();
                    mi.company_ID = company_ID;
                    mi.dirType = type;
                    mi._name = name;
                    mi.level = master;
                    // compteur is set last. If ExecuteScalar throws, mi already exists with
                    // compteur 0 and is still returned instead of null.
                    mi.compteur = Convert.ToInt32(com.ExecuteScalar());
                    com.Dispose();
                }
            }
            catch (Exception expt)
            {
                error = expt.Message;
                AjouteDebugSQL("ScheduleGroupsAddSubLevel: error=" + error);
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
            return mi;
        }

        /// <summary>
        /// creates a group , returning the ID of group
        /// </summary>
        /// <param name="name">name of group</param>
        /// <param name="level">parent</param>
        /// <param name="type">=dirType</param>
        public ScheduleGroups creeScheduleGroupSQL(String name, int level, int type, int company_ID) /*in fact add sub level */
        {//type = directory or element
            // Works like ScheduleGroupsAddSubLevelSQL but also stamps lastModified with the local
            // time. Its catch records error without writing a debug line.
            ScheduleGroups mi = null;
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string SQL = "INSERT INTO ScheduleGroups([name],[level],[company_ID],[dirType],[lastModified],[duration]) VALUES (@name,@level,@company_ID,@type,@lastModified,@duration);";
                    AjouteDebugSQL("ScheduleGroupsAddSubLevel:" + level.ToString() + " name:" + name);
                    if (name == null)
                        name = "";
                    SqlCommand com = new SqlCommand(SQL);
                    com.Parameters.Add("@name", SqlDbType.NVarChar, -1).Value = name ?? "";
                    com.Parameters.Add("@level", SqlDbType.Int).Value = level;
                    com.Parameters.Add("@company_ID", SqlDbType.Int).Value = company_ID;
                    com.Parameters.Add("@type", SqlDbType.Int).Value = type;
                    com.Parameters.Add("@lastModified", SqlDbType.DateTime).Value = DateTime.Now;
                    com.Parameters.Add("@duration", SqlDbType.Int).Value = 0;
                    com.Connection = myConnection;
                    com.ExecuteNonQuery();
                    SQL = "Select @@Identity";
                    com.CommandText = SQL;
                    mi = new ScheduleGroups();
                    mi.company_ID = company_ID;
                    mi.dirType = type;
                    mi._name = name;
                    mi.level = level;
                    // As in ScheduleGroupsAddSubLevelSQL, an exception here leaves a non-null mi
                    // whose compteur is 0.
                    mi.compteur = Convert.ToInt32(com.ExecuteScalar());
                    com.Dispose();
                }
            }
            catch (Exception expt)
            {
                error = expt.Message;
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
            return mi;
        }
        /// <summary>
        /// Inserts sg as a new child of sg.level, with dirType always 0 whatever sg.dirType holds,
        /// and returns the new compteur. It returns 0 on any failure, including a null sg, which
        /// throws inside the try. sg itself is not given the new id, so callers must use the return
        /// value.
        /// </summary>
        public int ScheduleGroupsCreateGroupSQL(ScheduleGroups sg)
        {//init a group
            int id = 0;
            SqlConnection myConnection = null;
            try
            {
                int company_ID = sg.company_ID;
                int master = sg.level;
                string name = sg.name;
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string SQL = "INSERT INTO ScheduleGroups([name],[level],[company_ID],[dirType],[lastModified],[duration]) VALUES (@name,@master,@company_ID,@dirType,@lastModified,@duration);";
                    AjouteDebugSQL("ScheduleGroupsAddSubLevel:" + master.ToString() + " name:" + name);
                    if (name == null)
                        name = "";
                    SqlCommand com = new SqlCommand(SQL);
                    com.Parameters.Add("@name", SqlDbType.NVarChar, -1).Value = name ?? "";
                    com.Parameters.Add("@master", SqlDbType.Int).Value = master;
                    com.Parameters.Add("@company_ID", SqlDbType.Int).Value = company_ID;
                    com.Parameters.Add("@dirType", SqlDbType.Int).Value = 0;
                    com.Parameters.Add("@lastModified", SqlDbType.DateTime).Value = DateTime.Now;
                    com.Parameters.Add("@duration", SqlDbType.Int).Value = 0;
                    com.Connection = myConnection;
                    com.ExecuteNonQuery();
                    SQL = "Select @@Identity";
                    com.CommandText = SQL;
                    // @@Identity comes back as a decimal, and Convert.ToInt32 turns it into the
                    // int id; id is only assigned once this succeeds.
                    id = Convert.ToInt32(com.ExecuteScalar());
                    com.Dispose();
                }
            }
            catch (Exception expt)
            {
                error = expt.Message;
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
            return id;
        }

        /// <summary>
        /// param is a comma-separated list of MediaItemID values, such as 12,15. Three queries
        /// narrow it in turn: from media items to the SEID of the ScheduleElementItems using them,
        /// then to the ScheduleID of the ScheduleElements with that CompteurSE, then to the
        /// distinct SLevel of those Schedules. The levels come back in ascending order, or as null
        /// when any step finds nothing or fails, never as an empty list.
        /// </summary>
        public List<int> findScheduleLevelsUsedByPlaylists(string param)
        {//from param=CompteurMI computes list of Schedule.Slevel
            List<int> Levels = null;
            SqlConnection myConnection = null;
            AjouteDebugSQL("findScheduleLevelsUsedByPlaylists: param=" + param);
            try
            {
                string s = "";
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // STRING_SPLIT needs SQL Server 2016 or later at database compatibility level
                    // 130 or higher. Each token is cast to INT, so a token that is not a number
                    // makes the query fail and the method return null.
                    string SQL = "SELECT DISTINCT ScheduleElementItems.SEID FROM ScheduleElementItems WHERE (ScheduleElementItems.MediaItemID IN (SELECT CAST(value AS INT) FROM STRING_SPLIT(@param, ',')));";
                    SqlCommand com = new SqlCommand(SQL);
                    com.Connection = myConnection;
                    com.Parameters.Add("@param", SqlDbType.NVarChar, -1).Value = param ?? "";
                    SqlDataReader reader = com.ExecuteReader();
                    while (reader.Read())
                    { 
                        int SEI = reader.GetInt32(0);
                        // The ids are joined into s as a comma list; for example, SEIDs 3 and 7
                        // give 3,7, which becomes the @s parameter of the next step.
                        if (s != "")
                            s += ",";
                        s += SEI;
                    }
                    AjouteDebugSQL("findScheduleLevelsUsedByPlaylists: s=" + s);
                    reader.Close();
                    reader.Dispose();
                    com.Dispose();

                    // An empty s means no item uses these media, so the later queries are skipped
                    // and Levels stays null.
                    if (s != "")
                    {//seconde step!
                        SQL = "SELECT DISTINCT ScheduleElements.ScheduleID FROM ScheduleElements WHERE (ScheduleElements.CompteurSE IN (SELECT CAST(value AS INT) FROM STRING_SPLIT(@s, ',')));";
                        com = new SqlCommand(SQL);
                        com.Connection = myConnection;
                        com.Parameters.Add("@s", SqlDbType.NVarChar, -1).Value = s ?? "";
                        reader = com.ExecuteReader();
                        // s is cleared only after the command has taken its value, so it can
                        // collect this step's ScheduleIDs, for example 40.
                        s = "";
                        while (reader.Read())
                        {
                            int ID = reader.GetInt32(0);
                            if (s != "")
                                s += ",";
                            s += ID;
                        }
                        AjouteDebugSQL("findScheduleLevelsUsedByPlaylists: s2=" + s);
                        reader.Close();
                        reader.Dispose();
                        com.Dispose();
                        if (s != "")
                        {//third step
                            SQL = "SELECT DISTINCT Schedules.SLevel FROM Schedules WHERE (Schedules.CompteurS IN (SELECT CAST(value AS INT) FROM STRING_SPLIT(@s, ','))) ORDER BY Schedules.SLevel;";
                            com = new SqlCommand(SQL);
                            com.Connection = myConnection;
                            com.Parameters.Add("@s", SqlDbType.NVarChar, -1).Value = s ?? "";
                            reader = com.ExecuteReader();
                            // From here on, s only feeds the debug line; the result is gathered in
                            // Levels.
                            s = "";
                            while (reader.Read())
                            {
                                int ID = reader.GetInt32(0);
                                if (s != "")
                                    s += ",";
                                s += ID;
                                // Levels is created on the first row only, which is why callers
                                // get null rather than an empty list when no schedule matches. For
                                // example, schedule 40 in folder 5 gives the list 5.
                                if (Levels == null)
                                    Levels = new List<int>();
                                Levels.Add(ID);
                            }
                            reader.Close();
                            reader.Dispose();
                            com.Dispose();
                            AjouteDebugSQL("findScheduleLevelsUsedByPlaylists: s3=" + s);
                        }
                    }

                }
            }
            catch (Exception expt)
            {
                // A failure during the third read can leave Levels holding the levels read before
                // it, while a failure in an earlier step leaves it null.
                error = expt.Message;
                AjouteDebugSQL("findScheduleLevelsUsedByPlaylists: error=" + error);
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
            return Levels;
        }
    }
} 
