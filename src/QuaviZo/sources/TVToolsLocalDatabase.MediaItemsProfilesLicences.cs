/*
 * Provides the media-item, user-profile and licence-server data operations of
 * TVToolsLocalDatabase, plus two helpers that trim text and list template XML files on disk. Each
 * database method switches on TVT.typeDB: 1 hands the call to a CE-suffixed method, 2 to an
 * SQL-suffixed method, and any other value runs the inline OleDb code shown here. Each inline path
 * opens its own OleDbConnection from myConnectionString, runs its statements, then closes and
 * disposes it in finally. Failures are caught rather than thrown, so callers learn of them only
 * through the shared error field or TVT.AjouteDebug. Media items form a tree in which a row's
 * level holds its parent's compteur.
 */
using System;
using System.IO;
using System.DirectoryServices;
using System.Xml.Serialization;
using ICSharpCode;
using System.Security.Cryptography;
using System.Web;
using System.Web.Mail;
using System.Web.Services;
using System.Data.SqlServerCe;
using System.Data.OleDb;
using System.Text;
using System.Data;
using System.Net.NetworkInformation;
using System.Collections.Generic;


namespace QuaviZo.sources
{
    //Classe Pour le acces a la base de donnée
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Writes a new level for the MediaItems row whose compteur matches, which moves that item
        /// under another parent, because MediaItemsDelete1 finds children by level equal to the
        /// parent's compteur and createRootDirectory gives roots level 0.
        /// </summary>
        public void updateLevelMediaItems(int compteur, int level)
        {
            // Same three-way dispatch as the other database methods here: typeDB 1 goes to the CE
            // method, 2 to the SQL method, and every other value uses the OleDb block under
            // default.
            switch (TVT.typeDB)
            {
                case 1:
                    updateLevelMediaItemsCE(compteur, level);
                    break;
                case 2:
                    updateLevelMediaItemsSQL(compteur, level);
                    break;
                default:
                    {
                        String sTr;
                        OleDbConnection myConnection = null;
                        // ANDing with Int32.MaxValue clears the sign bit of Environment.TickCount,
                        // so the start reading is never negative. Subtracting it from a second
                        // masked reading gives the elapsed milliseconds that are logged below.
                        int startTime = (Environment.TickCount & Int32.MaxValue);
                        try
                        {

                            myConnection = new OleDbConnection(myConnectionString);
                            if (myConnection != null)
                            {
                                myConnection.Open();
                                // The level is sent as a quoted string and the compteur unquoted;
                                // for compteur 12 and level 3 the text is UPDATE MediaItems SET
                                // MediaItems.[level]='3' WHERE ((MediaItems.[compteur])=12); an
                                // unknown compteur matches no row and raises no error.
                                sTr = "UPDATE MediaItems SET MediaItems.[level]='" + level.ToString() + "' WHERE ((MediaItems.[compteur])=" + compteur.ToString() + ");";
                                OleDbCommand myCommand = new OleDbCommand(sTr);
                                myCommand.Connection = myConnection;
                                myCommand.ExecuteNonQuery();
                                myCommand.Dispose();
                            }

                        }
                        catch (Exception ex)
                        {
                            // The exception is swallowed: the shared error field is overwritten
                            // with its message and a debug line is written, so it holds only the
                            // latest failure and the caller gets no return value to test.
                            error = ex.Message;
                            TVT.AjouteDebug("updateLevelMediaItems error: " + error);
                        }
                        finally
                        {
                            // Open may have thrown and left the connection closed, so Close is
                            // called only when the state is Open, while Dispose always runs once a
                            // connection object exists.
                            if (myConnection != null)
                            {
                                if (myConnection.State == System.Data.ConnectionState.Open)
                                    myConnection.Close();
                                myConnection.Dispose();
                            }
                        }
                        // Duration logging happens after finally, so the figure includes opening
                        // and closing the connection as well as the statement itself.
                        if (TVT.traceDuration)
                        {
                            var res = (Environment.TickCount & Int32.MaxValue) - startTime;
                            TVT.AjouteDebug("updateLevelMediaItems: duration of SQL: " + res.ToString() + "ms");
                        }

                        break;
                    }
            }
        }

        /// <summary>
        /// Returns name cut to fit len, replacing the tail with "...". For len 8 and "abcdefghij"
        /// (10 chars), 10 &gt; 3, so the result is "abc..." (6 chars). The output is therefore at
        /// most len - 2 characters. A name whose length is exactly len - 5 is kept unchanged.
        /// </summary>
        public String valideLongueur(String name, int len)
        {
            String name2 = "";

            // A null or empty name, or any len of 5 or less, returns "" rather than null. Callers
            // that pass null therefore get an empty string back and store it.
            if (name != null && name != "" && len > 5)
            {
                int l = name.Length;
                // With len 255, a 251-character name becomes its first 250 characters plus "...",
                // 253 in all, while a 250-character name passes through untouched.
                if (l > len - 5)
                {
                    name2 = name.Substring(0, len - 5) + "...";
                }
                else
                {
                    name2 = name;
                }
            }

            return name2;
        }

        /// <summary>
        /// Log rows are persisted only when typeDB is 2. For 1 and any other value the call does
        /// nothing, without error.
        /// </summary>
        public void sauveLogs(logs log, int idUser)
        {
            switch (TVT.typeDB)
            {
                case 1:
                    //pas de log sur cette base
                    break;
                case 2:
                    sauveLogsSQL(log, idUser);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Saves the editable fields of mi over the stored row with its compteur and stamps
        /// lastModified with the current time. On the OleDb path it also changes mi itself,
        /// trimming five text fields first. idUser is passed on only to the SQL variant; the CE
        /// variant receives mi alone.
        /// </summary>
        public void updateModifsMediaItems(MediaItems mi, int idUser)
        {
            switch (TVT.typeDB)
            {
                case 1:
                    updateModifsMediaItemsCE(mi);
                    break;
                case 2:
                    updateModifsMediaItemsSQL(mi, idUser, 0);
                    break;
                default:
                {
                    String sTr;
                    OleDbConnection myConnection = null;
                    int startTime = (Environment.TickCount & Int32.MaxValue);
                    try
                    {
                        myConnection = new OleDbConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();

                            // The timestamp is formatted to the minute, so seconds are dropped.
                            // mi.lastModified is not updated, so the caller's object keeps its old
                            // value even though the row changes.
                            DateTime lastmodified = DateTime.Now;
                            String dateTime = lastmodified.ToString("yyyy-MM-dd HH:mm");

                            // Truncation is assigned back into mi, so the caller's object is
                            // altered even if the update later fails. Subtype is trimmed to at
                            // most 48 characters and the others to 253. Nulls in these five fields
                            // become "". paramSEI, condSEI and descriptionRTF are not trimmed.
                            mi.name = valideLongueur(mi.name, 255);
                            mi.subtype = valideLongueur(mi.subtype, 50);
                            mi.title = valideLongueur(mi.title, 255);
                            mi.description = valideLongueur(mi.description, 255);
                            mi.realName = valideLongueur(mi.realName, 255);

                            // The statement mixes eight positional ? markers for text with values
                            // written straight into the SQL text: the #-delimited date literal,
                            // flag forced to false, and duration, sizex, sizey and _typeIDRens as
                            // quoted strings. compteur appears unquoted in the WHERE clause.
                            sTr = "UPDATE MediaItems SET [lastModified]=#" + dateTime + "#," +
                             "name=?," +
                             "subtype=?," +
                             "title=?," +
                             "description=?," +
                             "paramSEI=?," +
                             "condSEI=?," +
                             "descriptionRTF=?," +
                             "[flag]=false" +
                             ",[Duration]='" + mi.duration.ToString() + "',[sizex]='" + mi.sizex.ToString() +
                             "',[sizey]='" + mi.sizey.ToString() + "',[typeIDRens]='" + mi._typeIDRens.ToString() + "'," +
                             "realName=? " +
                             "WHERE ((MediaItems.[compteur])=" + mi.compteur + ");";

                            // OleDb binds ? markers by position, not by name, so the
                            // Parameters.Add calls below must stay in the marker order: name,
                            // subtype, title, description, paramSEI, condSEI, descriptionRTF,
                            // realName. The "@name"-style labels have no effect on matching, and
                            // reordering the calls would put values into the wrong columns.
                            OleDbCommand myCommand = new OleDbCommand(sTr);
                            myCommand.Connection = myConnection;

                            //name
                            if (mi.name == null || mi.name == "")
                            {
                                // Null or empty text is bound as "" so the column receives an
                                // empty string and never DBNull. The same rule is repeated for
                                // every parameter that follows.
                                myCommand.Parameters.Add("@name", System.Data.OleDb.OleDbType.Char, 255).Value = "";
                            }
                            else
                            {
                                myCommand.Parameters.Add("@name", System.Data.OleDb.OleDbType.Char, 255).Value = mi.name;
                            }

                            //subtype
                            if (mi.subtype == null || mi.subtype == "")
                            {
                                myCommand.Parameters.Add("@subtype", System.Data.OleDb.OleDbType.Char, 255).Value = "";
                            }
                            else
                            {
                                myCommand.Parameters.Add("@subtype", System.Data.OleDb.OleDbType.Char, 255).Value = mi.subtype;
                            }

                            //title
                            if (mi.title == null || mi.title == "")
                            {
                                myCommand.Parameters.Add("@title", System.Data.OleDb.OleDbType.Char, 255).Value = "";
                            }
                            else
                            {
                                myCommand.Parameters.Add("@title", System.Data.OleDb.OleDbType.Char, 255).Value = mi.title;
                            }

                            //description
                            if (mi.description == null || mi.description == "")
                            {
                                myCommand.Parameters.Add("@description", System.Data.OleDb.OleDbType.Char, 255).Value = "";
                            }
                            else
                            {
                                myCommand.Parameters.Add("@description", System.Data.OleDb.OleDbType.Char, 255).Value = mi.description;
                            }

                            //paramSEI
                            if (mi.paramSEI == null || mi.paramSEI == "")
                            {
                                myCommand.Parameters.Add("@paramSEI", System.Data.OleDb.OleDbType.Char, 255).Value = "";
                            }
                            else
                            {
                                // Long text fields are sized from their content rather than the
                                // fixed 255: (Length + 1) * 2, so a 300-character paramSEI gets a
                                // parameter size of 602.
                                int len = mi.paramSEI.Length;
                                len += 1;
                                myCommand.Parameters.Add("@paramSEI", System.Data.OleDb.OleDbType.Char, len * 2).Value = mi.paramSEI;
                            }

                            //condSEI
                            if (mi.condSEI == null || mi.condSEI == "")
                            {
                                myCommand.Parameters.Add("@condSEI", System.Data.OleDb.OleDbType.Char, 255).Value = "";
                            }
                            else
                            {
                                // condSEI follows the same sizing as paramSEI; a 99-character
                                // value gives (99 + 1) * 2 = 200.
                                int len = mi.condSEI.Length;
                                len += 1;
                                myCommand.Parameters.Add("@condSEI", System.Data.OleDb.OleDbType.Char, len * 2).Value = mi.condSEI;
                            }

                            //descriptionRTF
                            if (mi.descriptionRTF == null || mi.descriptionRTF == "")
                            {
                                myCommand.Parameters.Add("@descriptionRTF", System.Data.OleDb.OleDbType.Char, 255).Value = "";
                            }
                            else
                            {
                                // descriptionRTF uses the same content-based size.
                                int len = mi.descriptionRTF.Length;
                                len += 1;
                                myCommand.Parameters.Add("@descriptionRTF", System.Data.OleDb.OleDbType.Char, len * 2).Value = mi.descriptionRTF;
                            }

                            //realName
                            if (mi.realName == null || mi.realName == "")
                            {
                                myCommand.Parameters.Add("@realName", System.Data.OleDb.OleDbType.Char, 255).Value = "";
                            }
                            else
                            {
                                // realName is bound last because its ? marker comes after the
                                // inlined numeric fields and just before WHERE in the statement
                                // text.
                                myCommand.Parameters.Add("@realName", System.Data.OleDb.OleDbType.Char, 255).Value = mi.realName;
                            }

                            // The affected-row count is ignored, so an mi.compteur with no
                            // matching row completes silently with nothing changed.
                            myCommand.ExecuteNonQuery();
                            myCommand.Dispose();

                        }

                    }
                    catch (Exception ex)
                    {
                        error = ex.Message;
                        TVT.AjouteDebug("updateModifsMediaItems error: " + error);
                    }
                    finally
                    {
                        if (myConnection != null)
                        {
                            if (myConnection.State == System.Data.ConnectionState.Open)
                                myConnection.Close();
                            myConnection.Dispose();
                        }
                    }
                    if (TVT.traceDuration)
                    {
                        var res = (Environment.TickCount & Int32.MaxValue) - startTime;
                        TVT.AjouteDebug("updateModifsMediaItems: duration of SQL: " + res.ToString() + "ms");
                    }
                        
                    break;
                }
            }
        }

        /// <summary>
        /// Deletes one media item and its attached rows through the caller's already open
        /// connection, and for dirType 1 first deletes every descendant. Nothing here catches
        /// exceptions or uses a transaction. A failure therefore stops the cascade part-way, leaves
        /// earlier deletions in place, and propagates to the caller.
        /// </summary>
        public void MediaItemsDelete1(ref OleDbConnection myConnection, int id, int dirType)
        {
            String sTr;
            // Only dirType 1 walks children. For any other value just this item's own rows are
            // removed, and rows whose level equals id stay in the table.
            if (dirType == 1)
            {
                List<int> vl = new List<int>();
                // Children are the rows whose level equals id. Column 0 of SELECT * is read as
                // their compteur, which relies on compteur being the table's first column.
                sTr = "SELECT * FROM MediaItems WHERE ((MediaItems.level)=" + id + ");";
                OleDbCommand myCommand = new OleDbCommand(sTr);
                myCommand.Connection = myConnection;
                OleDbDataReader myReader = myCommand.ExecuteReader();
                while (myReader.Read())
                {
                    int compteur = 0;
                    if (!myReader.IsDBNull(0)) compteur = myReader.GetInt32(0);

                    // A null or zero compteur is skipped, so a child can never trigger a recursive
                    // delete of id 0.
                    if (compteur != 0)
                        vl.Add(compteur);
                }
                // All child ids are gathered into vl and the reader is closed before any
                // recursion. The recursive calls run their own commands on this same connection,
                // and they start only after the reader is released.
                myReader.Close();
                myReader.Dispose();

                for (int i = 0; i < vl.Count; i++)
                {
                    // The parent's dirType is passed down, not the child's own, so every
                    // descendant is searched for children in turn. For id 10 with children 11 and
                    // 12, and 13 under 11, rows are deleted in the order 13, 11, 12, 10.
                    MediaItemsDelete1(ref myConnection, vl[i], dirType);
                }
            }

            //Efface l'élément et ses renseignements
            {

                // After the children, the item's own MediaItems row goes first. Then come its
                // RensDate, RensNum, RensString and RensMemo rows keyed by numId, and finally its
                // ScheduleElementItems references keyed by MediaItemID.
                sTr = "DELETE * FROM MediaItems WHERE (((MediaItems.compteur)=" + id + "));";
                OleDbCommand myCommand = new OleDbCommand(sTr);
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();

                // Each of these tables gets its own DELETE through a new command on the shared
                // connection. A table with no rows for this id is simply a no-op.
                sTr = "DELETE * FROM RensDate WHERE (((RensDate.numId)=" + id + "));";
                myCommand = new OleDbCommand(sTr);
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();

                sTr = "DELETE * FROM RensNum WHERE (((RensNum.numId)=" + id + "));";
                myCommand = new OleDbCommand(sTr);
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();

                sTr = "DELETE * FROM RensString WHERE (((RensString.numId)=" + id + "));";
                myCommand = new OleDbCommand(sTr);
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();

                sTr = "DELETE * FROM RensMemo WHERE (((RensMemo.numId)=" + id + "));";
                myCommand = new OleDbCommand(sTr);
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();

                //Efface les reférences des items de diffusions
                sTr = "DELETE * FROM ScheduleElementItems WHERE ((ScheduleElementItems.MediaItemID)=" + id + ");";
                myCommand = new OleDbCommand(sTr);
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
            }
            return;
        }

        /// <summary>
        /// Public entry for deleting a media item. The OleDb path opens one connection and hands it
        /// to MediaItemsDelete1, so the whole recursive cascade shares that connection. idUser and
        /// name reach only the type 2 variant.
        /// </summary>
        public void MediaItemsDelete(int id, int dirType, int idUser, string name)
        {
            switch (TVT.typeDB)
            {
                case 1:
                    MediaItemsDeleteCE(id, dirType);
                    break;
                case 2:
                    MediaItemsDeleteSQL(id, dirType, idUser, name);
                    break;
                default:
                    {
                        OleDbConnection myConnection = null;
                        int startTime = (Environment.TickCount & Int32.MaxValue);
                        try
                        {
                            myConnection = new OleDbConnection(myConnectionString);
                            if (myConnection != null)
                            {
                                myConnection.Open();
                                // Any exception from anywhere in the recursion lands in the catch
                                // below. Only the error field is set there, with no debug line, so
                                // a half-finished cascade is visible only through that field.
                                MediaItemsDelete1(ref myConnection, id, dirType);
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
                                    myConnection.Close();
                                myConnection.Dispose();
                            }
                        }
                        if (TVT.traceDuration)
                        {
                            var res = (Environment.TickCount & Int32.MaxValue) - startTime;
                            TVT.AjouteDebug("MediaItemsDelete: duration of SQL: " + res.ToString() + "ms");
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Inserts a top-level directory row and returns it as a MediaItems object. dirName is
        /// stored in the name column and name in the title column. The new compteur is read back
        /// from the database.
        /// </summary>
        public MediaItems createRootDirectory(String dirName, String name, int company_ID)
        {
            switch (TVT.typeDB)
            {
                case 1:
                    return (createRootDirectoryCE(dirName, name, company_ID));
                case 2:
                    return(createRootDirectorySQL(dirName, name, company_ID));
                default:
                    {
                        MediaItems mi = new MediaItems();
                        String sTr;
                        OleDbConnection myConnection = null;
                        int startTime = (Environment.TickCount & Int32.MaxValue);
                        try
                        {
                            myConnection = new OleDbConnection(myConnectionString);
                            if (myConnection != null)
                            {
                                myConnection.Open();

                                // level 0 makes the row a root, matching the level-equals-parent
                                // link used by MediaItemsDelete1. type 1, dirType 2 and duration 0
                                // are fixed here, while sizex, sizey and subtype keep whatever
                                // values a new MediaItems has.
                                mi.level = 0;
                                mi.type = 1;
                                mi.dirType = 2;
                                mi.company_ID = company_ID;
                                mi.name = dirName;
                                mi.title = name;
                                mi.lastModified = DateTime.Now;
                                mi.duration = 0;

                                // lastModified and created are both written from this one
                                // minute-precision string, so a new root has identical values in
                                // both.
                                String dateTime = mi.lastModified.ToString("yyyy-MM-dd HH:mm");


                                // Text values go through three ? markers in column order name,
                                // title, subtype, while the remaining values are written directly
                                // into the SQL, numbers quoted and dates between # signs.
                                sTr = "INSERT INTO MediaItems([type],[level],[name],[dirType],[title],[subtype],[sizex],[sizey],[lastModified],[created],[company_ID],[Duration]) VALUES (";
                                sTr += "'" + mi.type + "',";
                                sTr += "'" + mi.level + "',";
                                sTr += "?,";
                                sTr += "'" + mi.dirType + "',";
                                sTr += "?,";
                                sTr += "?,";
                                sTr += "'" + mi.sizex + "',";
                                sTr += "'" + mi.sizey + "',";
                                sTr += "#" + dateTime + "#,";
                                sTr += "#" + dateTime + "#,";
                                sTr += "'" + mi.company_ID + "',";
                                sTr += "'" + mi.duration + "');";

                                // A null subtype is replaced by "" so its parameter carries an
                                // empty string rather than DBNull.
                                if (mi.subtype == null)
                                {
                                    mi.subtype = "";
                                }


                                OleDbCommand myCommand = new OleDbCommand(sTr);

                                // These three calls must stay in the same order as the ? markers,
                                // name then title then subtype, because OleDb matches them by
                                // position.
                                myCommand.Parameters.Add("@name", System.Data.OleDb.OleDbType.Char, 255).Value = mi.name;
                                myCommand.Parameters.Add("@title", System.Data.OleDb.OleDbType.Char, 255).Value = mi.title;
                                myCommand.Parameters.Add("@subtype", System.Data.OleDb.OleDbType.Char, 255).Value = mi.subtype;

                                myCommand.Connection = myConnection;
                                myCommand.ExecuteNonQuery();

                                // Select @@Identity is run with the same command and the same open
                                // connection right after the insert, which is what ties the
                                // returned number to this insert. It must run before the
                                // connection is closed in finally.
                                sTr = "Select @@Identity";
                                myCommand.CommandText = sTr;
                                mi.compteur = (int)myCommand.ExecuteScalar();

                                myCommand.Dispose();
                            }

                        }
                        catch (Exception ex)
                        {
                            // On failure mi is still returned with the fields set above, but
                            // compteur is not assigned by this path. A caller can tell a failed
                            // insert only through the error field.
                            error = ex.Message;
                        }
                        finally
                        {
                            if (myConnection != null)
                            {
                                if (myConnection.State == System.Data.ConnectionState.Open)
                                    myConnection.Close();
                                myConnection.Dispose();
                            }
                        }
                        if (TVT.traceDuration)
                        {
                            var res = (Environment.TickCount & Int32.MaxValue) - startTime;
                            TVT.AjouteDebug("createMediaItems: duration of SQL: " + res.ToString() + "ms");
                        }
                        return (mi);
                    }
            }
        }

        /// <summary>
        /// Inserts a media item under parent level and returns it with the compteur assigned by the
        /// database. filename goes to the name column and name to the title column. user is
        /// forwarded only to the SQL variant; the CE variant receives all the other arguments.
        /// </summary>
        public MediaItems createMediaItems(int level, int type, int dirType, int company_ID, String name, string filename, int duration, int encoded, string user = "")
        {
            switch (TVT.typeDB)
            {
                case 1:
                    return (createMediaItemsCE(level, type, dirType, company_ID, name, filename, duration, encoded));
                case 2:
                    return(createMediaItemsSQL(level, type, dirType, company_ID, name, filename, duration, encoded, user));
                default:
                    {
                        MediaItems mi = new MediaItems();
                        String sTr;
                        OleDbConnection myConnection = null;
                        int startTime = (Environment.TickCount & Int32.MaxValue);
                        try
                        {
                            myConnection = new OleDbConnection(myConnectionString);
                            if (myConnection != null)
                            {
                                myConnection.Open();

                                mi.level = level;
                                mi.type = type;
                                mi.dirType = dirType;
                                mi.company_ID = company_ID;
                                mi.name = filename;
                                mi.title = name;
                                // A row of type mediatype.M_DATABASE with dirType 1 gets
                                // lastModified 1900-01-01 00:00. Every other row gets the current
                                // time.
                                if (mi.type == (int)mediatype.M_DATABASE && mi.dirType == 1)
                                {
                                    mi.lastModified = new DateTime(1900, 1, 1);
                                }
                                else
                                {
                                    mi.lastModified = DateTime.Now;
                                }
                                mi.created = DateTime.Now;
                                mi.duration = duration;
                                mi.encoded = encoded;


                                // lastModified is written from this string and created from
                                // mi.created, so a type 1 / dirType 1 item keeps its 1900-01-01
                                // lastModified but records its real creation time.
                                String dateTime = mi.lastModified.ToString("yyyy-MM-dd HH:mm");


                                // The column list is the one used by createRootDirectory plus
                                // encoded, with thirteen values in the same order: three ? markers
                                // for name, title and subtype, and everything else written
                                // directly into the SQL text.
                                sTr = "INSERT INTO MediaItems([type],[level],[name],[dirType],[title],[subtype],[sizex],[sizey],[lastModified],[created],[company_ID],[Duration],[encoded]) VALUES (";
                                sTr += "'" + mi.type + "',";
                                sTr += "'" + mi.level + "',";
                                sTr += "?,";
                                sTr += "'" + mi.dirType + "',";
                                sTr += "?,";
                                sTr += "?,";
                                sTr += "'" + mi.sizex + "',";
                                sTr += "'" + mi.sizey + "',";
                                sTr += "#" + dateTime + "#,";
                                sTr += "#" + mi.created.ToString("yyyy-MM-dd HH:mm") + "#,";
                                sTr += "'" + mi.company_ID + "',";
                                sTr += "'" + mi.duration + "',";
                                sTr += "'" + mi.encoded + "');";

                                // As in createRootDirectory, a null subtype becomes "" before
                                // binding.
                                if (mi.subtype == null)
                                {
                                    mi.subtype = "";
                                }


                                OleDbCommand myCommand = new OleDbCommand(sTr);

                                // Parameter order name, title, subtype must match the ? marker
                                // order in the VALUES list above.
                                myCommand.Parameters.Add("@name", System.Data.OleDb.OleDbType.Char, 255).Value = mi.name;
                                myCommand.Parameters.Add("@title", System.Data.OleDb.OleDbType.Char, 255).Value = mi.title;
                                myCommand.Parameters.Add("@subtype", System.Data.OleDb.OleDbType.Char, 255).Value = mi.subtype;

                                myCommand.Connection = myConnection;
                                myCommand.ExecuteNonQuery();


                                // The identity query reuses the same command and connection right
                                // after the insert, so the compteur read back belongs to this row.
                                sTr = "Select @@Identity";
                                myCommand.CommandText = sTr;
                                mi.compteur = (int)myCommand.ExecuteScalar();
                                myCommand.Dispose();
                            }

                        }
                        catch (Exception ex)
                        {
                            // Errors are recorded only in the error field. The returned mi then
                            // holds the caller's values but has no compteur set by this path.
                            error = ex.Message;
                        }
                        finally
                        {
                            if (myConnection != null)
                            {
                                if (myConnection.State == System.Data.ConnectionState.Open)
                                    myConnection.Close();
                                myConnection.Dispose();
                            }
                        }
                        if (TVT.traceDuration)
                        {
                            var res = (Environment.TickCount & Int32.MaxValue) - startTime;
                            TVT.AjouteDebug("createMediaItems: duration of SQL: " + res.ToString() + "ms");
                        }
                        return (mi);
                    }
            }
            
        }

        /// <summary>
        /// Sets the Duration column of the MediaItems row whose compteur is numID. Unlike the other
        /// OleDb paths here, it never writes the error field and never logs timing.
        /// </summary>
        public void setMediaItemsDuration(int numID, int duration)
        {

            switch (TVT.typeDB)
            {
                case 1:
                    setMediaItemsDurationCE(numID, duration);
                    break;
                case 2:
                    setMediaItemsDurationSQL(numID, duration);
                    break;
                default:
                    {
                        OleDbConnection myConnection = null;
                        String sTr = "";
                        try
                        {
                            myConnection = new OleDbConnection(myConnectionString);
                            if (myConnection != null)
                            {
                                myConnection.Open();
                                // For numID 7 and duration 1500 the text is UPDATE MediaItems SET
                                // MediaItems.[Duration]='1500' WHERE ((MediaItems.[compteur])=7);,
                                // with the number sent as a quoted string.
                                sTr = "UPDATE MediaItems SET MediaItems.[Duration]='" + duration.ToString() + "' WHERE ((MediaItems.[compteur])=" + numID + ");";
                                OleDbCommand myCommand = new OleDbCommand(sTr);
                                myCommand.Connection = myConnection;
                                myCommand.ExecuteNonQuery();
                                myCommand.Dispose();
                            }

                        }
                        catch (Exception ex)
                        {
                            // The failing statement is logged along with the message. sTr starts
                            // as "", so a failure while opening the connection logs an empty
                            // statement.
                            TVT.AjouteDebug("error for " + sTr + " error:" + ex.Message);
                        }
                        finally
                        {
                            if (myConnection != null)
                            {
                                if (myConnection.State == System.Data.ConnectionState.Open)
                                    myConnection.Close();
                                myConnection.Dispose();
                            }
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Returns the base names of the .xml files directly inside the TVTSTemplate folder under
        /// tvtoolsDir, without their extensions. Subfolders are not searched. The result is null,
        /// not empty, when no file is found or the folder cannot be read.
        /// </summary>
        public List<String> chercheTVTSTemplate(string tvtoolsDir)
        {
            List<String> templates = null;
            // The folder name is appended after a single backslash, so a tvtoolsDir ending in a
            // separator produces a doubled one.
            String templateDir = tvtoolsDir + "\\TVTSTemplate";

            try
            {
                // Any exception, including a missing folder, is caught by the empty catch below.
                // In that case the method returns null or the names gathered so far. A
                // three-character extension pattern such as *.xml can also match longer extensions
                // that begin with xml.
                string[] fileList = Directory.GetFiles(templateDir, "*.xml");

                foreach (string file in fileList)
                {
                    // The name starts after the last \ or /; when neither is present
                    // LastIndexOfAny gives -1, so +1 starts at 0 and keeps the whole string.
                    String name = file.Substring(file.LastIndexOfAny(new[] { '\\', '/' }) + 1);
                    // Only the last extension is removed: "news.xml" gives "news" and "a.b.xml"
                    // gives "a.b".
                    int pos = name.LastIndexOf('.');
                    if (pos != -1) name = name.Substring(0, pos);

                    // The list is created only when the first file is found, which is what makes
                    // the result null when nothing matches.
                    if (templates == null) templates = new List<string>();
                    templates.Add(name);
                }
            }
            catch
            {
            }

            return templates;
        }

        /// <summary>
        /// Walks dir depth-first and appends one TemplateListElement per subfolder (type 1) and per
        /// .xml file, each with level set to the id of its parent folder's element (master at the
        /// top). curID is a running counter shared through every recursive call, so ids are unique
        /// within one walk. For a top folder holding subfolder A with x.xml, plus y.xml, called
        /// with master 0 and curID 1: A gets id 1 level 0, x id 2 level 1, y id 3 level 0, and
        /// curID ends at 4.
        /// </summary>
        public void chercheTVTSTemplate2(string dir, ref List<TemplateListElement> res, int master, ref int curID)
        {
            try
            {
                //Directories
                string[] directoryList;
                // Subfolders are handled before files at every level, so a folder's children
                // follow it directly in res, ahead of that folder's sibling files.
                directoryList = Directory.GetDirectories(dir);
                foreach (string d in directoryList)
                {
                    String name = d.Substring(d.LastIndexOfAny(new[] { '\\', '/' }) + 1);

                    //Ignore le repertoire temp
                    if (!name.Equals("temp", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // A folder named temp, in any letter case, is skipped together with
                        // everything below it; every other folder gets its element before its
                        // contents are visited.
                        TemplateListElement tle = new TemplateListElement();
                        tle.name = name;
                        tle.level = master;
                        // Post-increment hands out the current value and advances the shared
                        // counter, so the recursive call below numbers this folder's contents
                        // after it.
                        tle.id = curID++;
                        tle.type = 1;

                        res.Add(tle);

                        //parcourt ce répertoire
                        chercheTVTSTemplate2(d, ref res, tle.id, ref curID);
                    }
                }

                string[] fileList;
                fileList = Directory.GetFiles(dir, "*.xml");

                foreach (string file in fileList)
                {
                    String name = file.Substring(file.LastIndexOfAny(new[] { '\\', '/' }) + 1);
                    int pos = name.LastIndexOf('.');
                    if (pos != -1) name = name.Substring(0, pos);

                    // File elements leave type at the TemplateListElement default, which is the
                    // only thing that tells them apart from folder elements in res.
                    TemplateListElement tle = new TemplateListElement();
                    tle.name = name;
                    tle.level = master;
                    tle.id = curID++;
                    res.Add(tle);
                }

            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns every row of userProfiles ordered by profileName, as TVTUserProfilePersonalise
        /// objects. On the OleDb path the result is never null: failure gives an empty list, or the
        /// rows read before the error.
        /// </summary>
        public List<TVTUserProfilePersonalise> getTVTUserProfilePersonaliseList()
        {
            switch (TVT.typeDB)
            {
                case 1:
                    return (getTVTUserProfilePersonaliseListCE());
                case 2:
                    return (getTVTUserProfilePersonaliseListSQL());
                default:
                    {
                        List<TVTUserProfilePersonalise> sll = new List<TVTUserProfilePersonalise>();
                        OleDbConnection myConnection = null; int startTime = (Environment.TickCount & Int32.MaxValue);
                        try
                        {
                            myConnection = new OleDbConnection(myConnectionString);
                            if (myConnection != null)
                            {
                                myConnection.Open();

                                // Columns are read by position from SELECT *, which relies on the
                                // table order compteur, profile, profileName; a null column leaves
                                // that property at its default.
                                String sTr = "SELECT * FROM userProfiles ORDER BY userProfiles.profileName;";


                                OleDbCommand myCommand = new OleDbCommand(sTr);
                                myCommand.Connection = myConnection;
                                System.Data.OleDb.OleDbDataReader myReader = myCommand.ExecuteReader();

                                while (myReader.Read())
                                {
                                    TVTUserProfilePersonalise sl = new TVTUserProfilePersonalise();

                                    //Compteur  N°1
                                    if (!myReader.IsDBNull(0)) sl.Compteur = myReader.GetInt32(0);

                                    //Profile N°2
                                    if (!myReader.IsDBNull(1)) sl.Profile = myReader.GetString(1);

                                    //ProfileName N°3
                                    if (!myReader.IsDBNull(2)) sl.ProfileName = myReader.GetString(2);
                                    

                                    sll.Add(sl);
                                }

                                // The reader is closed before finally closes the connection. If an
                                // exception is thrown during reading, this line is skipped and the
                                // reader is left to the connection's Close and Dispose.
                                myReader.Close();
                                myReader.Dispose();
                            }

                        }
                        catch (Exception ex)
                        {
                            // The message is both stored in error and logged, and the list built
                            // so far is still returned below.
                            error = ex.Message;
                            TVT.AjouteDebug(error);
                        }
                        finally
                        {
                            if (myConnection != null)
                            {
                                if (myConnection.State == System.Data.ConnectionState.Open)
                                    myConnection.Close();
                                myConnection.Dispose();
                            }
                        }
                        if (TVT.traceDuration)
                        {
                            var res = (Environment.TickCount & Int32.MaxValue) - startTime;
                            TVT.AjouteDebug("getScheduleLevelsList: duration of SQL: " + res.ToString() + "ms");
                        }
                        return (sll);
                    }
            }
        }

        /// <summary>
        /// Overwrites profile and profileName of the userProfiles row whose compteur equals
        /// sl.Compteur. Errors are recorded only in the error field, with no debug line.
        /// </summary>
        public void TVTUserProfilePersonaliseUpdateProfile(TVTUserProfilePersonalise sl)
        {
            switch (TVT.typeDB)
            {
                case 1:
                    TVTUserProfilePersonaliseUpdateProfileCE(sl);
                    break;
                case 2:
                    TVTUserProfilePersonaliseUpdateProfileSQL(sl);
                    break;
                default:
                    {
                        String sTr;
                        OleDbConnection myConnection = null;
                        int startTime = (Environment.TickCount & Int32.MaxValue);
                        try
                        {
                            myConnection = new OleDbConnection(myConnectionString);
                            if (myConnection != null)
                            {
                                myConnection.Open();

                                // The two ? markers are bound positionally, profile first and
                                // profileName second, so the Add calls below must keep that order.
                                sTr = "UPDATE userProfiles SET userProfiles.[profile]=?,userProfiles.[profileName]=?";
                                sTr += " WHERE ((userProfiles.compteur)=" + sl.Compteur + ");";

                                OleDbCommand myCommand = new OleDbCommand(sTr);
                                //Profile
                                if (sl.Profile == null || sl.Profile == "")
                                {
                                    myCommand.Parameters.Add("@profile", System.Data.OleDb.OleDbType.Char, 255).Value = "";
                                }
                                else
                                {
                                    int len = sl.Profile.Length;
                                    len += 1;
                                    // Non-empty text gets a size of (Length + 1) * 2, for example
                                    // 801 characters give 1604, while empty or null text is bound
                                    // as "" with size 255.
                                    myCommand.Parameters.Add("@profile", System.Data.OleDb.OleDbType.Char, len * 2).Value = sl.Profile;
                                }

                                //ProfileName
                                if (sl.ProfileName == null || sl.ProfileName == "")
                                {
                                    myCommand.Parameters.Add("@profileName", System.Data.OleDb.OleDbType.Char, 255).Value = "";
                                }
                                else
                                {
                                    int len = sl.ProfileName.Length;
                                    len += 1;
                                    myCommand.Parameters.Add("@profileName", System.Data.OleDb.OleDbType.Char, len * 2).Value = sl.ProfileName;
                                }

                                myCommand.Connection = myConnection;
                                myCommand.ExecuteNonQuery();
                                myCommand.Dispose();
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
                                    myConnection.Close();
                                myConnection.Dispose();
                            }
                        }
                        if (TVT.traceDuration)
                        {
                            var res = (Environment.TickCount & Int32.MaxValue) - startTime;
                            TVT.AjouteDebug("ScheduleLevelsUpdate: duration of SQL: " + res.ToString() + "ms");
                        }
                        break;
                    }
            }

        }

        /// <summary>
        /// Inserts a userProfiles row and returns its new compteur. 0 is returned when opening or
        /// inserting fails, since id starts at 0 and is assigned only after the identity query.
        /// </summary>
        public int TVTUserProfilePersonaliseAddProfile(String profile, String profileName)
        {
            switch (TVT.typeDB)
            {
                case 1:
                    return(TVTUserProfilePersonaliseAddProfileCE(profile, profileName));
                case 2:
                    return (TVTUserProfilePersonaliseAddProfileSQL(profile, profileName));
                default:
                    {
                        int id = 0;
                        OleDbConnection myConnection = null;
                        int startTime = (Environment.TickCount & Int32.MaxValue);
                        try
                        {
                            myConnection = new OleDbConnection(myConnectionString);
                            if (myConnection != null)
                            {
                                myConnection.Open();
                                String sTr = "INSERT INTO userProfiles([profile],[profileName]) VALUES (";
                                sTr += "?,";
                                sTr += "?);";

                                OleDbCommand myCommand = new OleDbCommand(sTr);

                                //Profile
                                if (profile == null || profile == "")
                                {
                                    // Null or empty profile is bound as ""; otherwise it is sized
                                    // from its length as in the update method.
                                    myCommand.Parameters.Add("@profile", System.Data.OleDb.OleDbType.Char, 255).Value = "";
                                }
                                else
                                {
                                    int len = profile.Length;
                                    len += 1;
                                    myCommand.Parameters.Add("@profile", System.Data.OleDb.OleDbType.Char, len * 2).Value = profile;
                                }

                                //ProfileName
                                if (profileName == null || profileName == "")
                                {
                                    myCommand.Parameters.Add("@profileName", System.Data.OleDb.OleDbType.Char, 255).Value = "";
                                }
                                else
                                {
                                    int len = profileName.Length;
                                    len += 1;
                                    myCommand.Parameters.Add("@profileName", System.Data.OleDb.OleDbType.Char, len * 2).Value = profileName;
                                }


                                myCommand.Connection = myConnection;
                                myCommand.ExecuteNonQuery();


                                // @@Identity is queried on the same command and open connection
                                // right after the insert so it yields this row's compteur.
                                sTr = "Select @@Identity";
                                myCommand.CommandText = sTr;
                                id = (int)myCommand.ExecuteScalar();
                                myCommand.Dispose();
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
                                    myConnection.Close();
                                myConnection.Dispose();
                            }
                        }
                        if (TVT.traceDuration)
                        {
                            var res = (Environment.TickCount & Int32.MaxValue) - startTime;
                            TVT.AjouteDebug("ScheduleLevelsAddSubLevel: duration of SQL: " + res.ToString() + "ms");
                        }
                        return (id);
                    }
            }            
        }

        /// <summary>
        /// Removes the userProfiles row whose compteur equals id. An id with no row deletes nothing
        /// and raises no error.
        /// </summary>
        public void TVTUserProfilePersonaliseDelete(int id)
        {
            switch (TVT.typeDB)
            {
                case 1:
                    TVTUserProfilePersonaliseDeleteCE(id);
                    break;
                case 2:
                    TVTUserProfilePersonaliseDeleteSQL(id);
                    break;
                default:
                    {
                        String sTr;
                        OleDbConnection myConnection = null;
                        int startTime = (Environment.TickCount & Int32.MaxValue);
                        try
                        {
                            myConnection = new OleDbConnection(myConnectionString);
                            if (myConnection != null)
                            {
                                myConnection.Open();

                                // For id 4 the text is DELETE * FROM userProfiles WHERE
                                // (((userProfiles.compteur)=4)); with the id written directly into
                                // the SQL.
                                sTr = "DELETE * FROM userProfiles WHERE (((userProfiles.compteur)=" + id + "));";

                                OleDbCommand myCommand = new OleDbCommand(sTr);
                                myCommand.Connection = myConnection;
                                myCommand.ExecuteNonQuery();
                                myCommand.Dispose();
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
                                    myConnection.Close();
                                myConnection.Dispose();
                            }
                        }
                        if (TVT.traceDuration)
                        {
                            var res = (Environment.TickCount & Int32.MaxValue) - startTime;
                            TVT.AjouteDebug("TVTUserProfilePersonaliseDelete: duration of SQL: " + res.ToString() + "ms");
                        }
                        break;
                    }
            }            
        }

        /// <summary>
        /// Returns every row of Serveurs ordered by Company as SLicense objects. On the OleDb path
        /// the result is never null: a failure returns the rows read before it.
        /// </summary>
        public List<SLicense> getSLicenseList()
        {
            switch (TVT.typeDB)
            {
                case 1:
                    return(getSLicenseListCE());
                case 2:
                    return(getSLicenseListSQL());
                default:
                {
                    List<SLicense> sll = new List<SLicense>();
                    OleDbConnection myConnection = null;
                    int startTime = (Environment.TickCount & Int32.MaxValue);
                    try
                    {
                        myConnection = new OleDbConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();

                            // Seven columns are read by position: compteur and Problem as
                            // integers, and Company, key1, key2, URL and LastConnexion as strings.
                            // A column whose stored type does not match the getter throws, which
                            // ends the read and is handled by the catch below.
                            String sTr = "SELECT * FROM Serveurs ORDER BY Serveurs.Company;";


                            OleDbCommand myCommand = new OleDbCommand(sTr);
                            myCommand.Connection = myConnection;
                            System.Data.OleDb.OleDbDataReader myReader = myCommand.ExecuteReader();
    
                            while (myReader.Read())
                            {
                                SLicense sl = new SLicense();

                                //compteur N°1
                                if (!myReader.IsDBNull(0)) sl.compteur = myReader.GetInt32(0);

                                //Company N°2
                                if (!myReader.IsDBNull(1)) sl.Company = myReader.GetString(1);

                                //key1 N°3
                                if (!myReader.IsDBNull(2)) sl.key1 = myReader.GetString(2);

                                //key2 N°4
                                if (!myReader.IsDBNull(3)) sl.key2 = myReader.GetString(3);

                                //URL N°5
                                if (!myReader.IsDBNull(4)) sl.URL = myReader.GetString(4);

                                //lastconnexion N°6
                                if (!myReader.IsDBNull(5)) sl.LastConnexion = myReader.GetString(5);

                                //Problem N°7
                                if (!myReader.IsDBNull(6)) sl.Problem = myReader.GetInt32(6);

                                // Null columns leave the matching SLicense property at its
                                // default, so a row is always added even when most of its fields
                                // are missing.
                                sll.Add(sl);
                            }

                            myReader.Close();
                            myReader.Dispose();
                        }

                    }
                    catch (Exception ex)
                    {
                        // The message is kept in error and written to the debug log, then the
                        // partly or fully built list is returned after finally.
                        error = ex.Message;
                        TVT.AjouteDebug(error);
                    }
                    finally
                    {
                        if (myConnection != null)
                        {
                            if (myConnection.State == System.Data.ConnectionState.Open)
                                myConnection.Close();
                            myConnection.Dispose();
                        }
                    }
                    if (TVT.traceDuration)
                    {
                        var res = (Environment.TickCount & Int32.MaxValue) - startTime;
                        TVT.AjouteDebug("getScheduleLevelsList: duration of SQL: " + res.ToString() + "ms");
                    }
                    return (sll);
                }
            }
        }

    }
}
