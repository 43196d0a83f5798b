/*
 * Provides the schedule-group and company operations of the local database class. Each entry
 * method reads TVT.typeDB, hands the call to its ...CE or ...SQL counterpart for the values 1 and
 * 2, and otherwise does the same work over OLE DB. In that branch it opens its own connection,
 * builds SQL text around the numeric ids and binds names and passwords as positional parameters.
 * It catches any exception into the shared error field and closes and disposes the connection in
 * finally. Deletes cascade by hand: the recursive ...Delete1 helpers take an already opened
 * connection by reference, collect child ids first and remove dependent rows before the parent
 * row.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.SessionState;
using System.Web.Security;
using System.Web.Caching;
using System.Web.Services;
using System.Security.Cryptography;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlServerCe;
using System.Xml.Schema;
using System.ServiceProcess;
using ICSharpCode.SharpZipLib.Zip;
using Chilkat;

namespace QuaviZo.sources
{
public partial class TVToolsLocalDatabase {

/// <summary>
/// Deletes one schedule group and what lies under it, on the caller's open connection; the caller
/// owns opening, closing and catching errors. When dirType is 1 it first recurses into every group
/// whose level column equals id, passing the same dirType down, so subgroups go before their
/// parent. Then it deletes the group's element items and finally the group row. No transaction
/// wraps the statements, so an exception partway leaves the rows already deleted gone and
/// propagates to the caller.
/// </summary>
public void ScheduleGroupsDelete1(ref OleDbConnection myConnection,int id,int dirType) {

  // dirType =type Groupe
  String sql;
  OleDbCommand command;

  // Only dirType 1 triggers the search for child groups; for any other value only this group's
  // items and row are removed.
  if( dirType == 1 ) {  // Vrifier s'il y a un Dossier  dtruire
    // Child ids are gathered in a list so the reader can be closed before the recursive calls run
    // their own commands on this same connection.
    List<int> ListCompteur = new List<int>();


    // recherche des Dossiers dans le dossier a dtruire
    sql = "SELECT * FROM ScheduleGroups WHERE ((ScheduleGroups.level)="+id.ToString()+");";
    command = new OleDbCommand(sql);
    command.Connection = myConnection;
    // Column 0 of ScheduleGroups is read as the group id; rows with a null or zero id are skipped
    // and never recursed into.
    OleDbDataReader dr = command.ExecuteReader();
    while (dr.Read()) {
       int datum_ID = 0;
       if( !dr.IsDBNull(0) ) datum_ID = dr.GetInt32(0); 
       if( datum_ID != 0 ) ListCompteur.Add(datum_ID);
    }
    dr.Close();
    dr.Dispose();

    // Supprimer les Dossiers de maniere recursive 
    for(int i=0;i<ListCompteur.Count;i++) ScheduleGroupsDelete1(ref myConnection,ListCompteur[i],dirType);
  }

  // Supprimer les SEI de la ScheduleGroup a detruire
  int SEID = -id;
  // Items of a group are stored with SEID equal to the negated group id, e.g. group 42 owns the
  // rows with SEID -42. They are removed before the group row.
  sql = "DELETE * FROM ScheduleElementItems WHERE ((SEID)="+SEID.ToString()+");";
  command = new OleDbCommand(sql);
  command.Connection = myConnection;
  command.ExecuteNonQuery();
  command.Dispose();
 
  // Supprimer la ScheduleGroup dans la database
  sql = "DELETE * FROM ScheduleGroups WHERE (((ScheduleGroups.compteur)="+id.ToString()
        +"));";
  // The group row itself goes last, matched on its compteur id, after its children and items.
  command = new OleDbCommand(sql);
  command.Connection = myConnection;
  command.ExecuteNonQuery();
  command.Dispose();
}


/// <summary>
/// Public entry for deleting a group tree. Outside typeDB 1 and 2 it opens a connection from
/// myConnectionString and lets ScheduleGroupsDelete1 do the recursive work. Failure is reported
/// only through the error field.
/// </summary>
public void ScheduleGroupsDelete(int id,int dirType) { 
  // dirType =type Groupe
    switch(TVT.typeDB) {
      case 1 : ScheduleGroupsDeleteCE(id,dirType); break;
      case 2 : ScheduleGroupsDeleteSQL(id,dirType); break;
      default : {
        OleDbConnection myConnection = null;
        // Masking with Int32.MaxValue clears the sign bit, so the tick value stays non-negative
        // even when Environment.TickCount itself has gone negative; the end tick gets the same
        // mask.
        int tick0 = Environment.TickCount & Int32.MaxValue;
        try {
          // creer connection a la source
          myConnection = new OleDbConnection(myConnectionString);
          if (myConnection != null) {
            myConnection.Open();
            ScheduleGroupsDelete1(ref myConnection,id, dirType);
          } // myConnection != null
        } catch (Exception ex) {  // oups erruer dans la lecture des Data
          error = ex.Message;
        } finally {  // Fermer la database
          // Close is only called when the connection actually reached Open, since the constructor
          // or Open may be what threw. Dispose runs either way.
          if (myConnection != null) { // Fermer la database
            if (myConnection.State == ConnectionState.Open) {
              myConnection.Close();
            }
            myConnection.Dispose();
          }
        }
        // The duration is only logged when TVT.traceDuration is set, and it covers connecting, the
        // SQL and closing together.
        if (TVT.traceDuration) {
          int tick1 = (Environment.TickCount & Int32.MaxValue) - tick0;
          TVT.AjouteDebug("ScheduleGroupsDelete: duration of SQL: "+tick1.ToString()+"ms");
        }
       break; }
    }
    return;
}


/// <summary>
/// Inserts a new group under the parent group master for the given company. It returns a
/// ScheduleGroups object filled with the stored values and its new id, or null when the connection
/// failed or the insert threw, with the message in error. Duration is stored as 0.
/// </summary>
public ScheduleGroups ScheduleGroupsAddSubLevel
    (int company_ID, int master,int type, string name) {
  // type =type Groupe
    switch(TVT.typeDB) {
      case 1 : return ScheduleGroupsAddSubLevelCE(company_ID,master,type,name);
      case 2 : return ScheduleGroupsAddSubLevelSQL(company_ID,master,type,name);
      default : {
        ScheduleGroups ScheduleGroup = null;
        OleDbConnection myConnection = null;
        int tick0 = Environment.TickCount & Int32.MaxValue;
        try {
          // creer connection a la source
          myConnection = new OleDbConnection(myConnectionString);
          if (myConnection != null) {
            myConnection.Open();
            string sql;
            // Only the name is bound as a parameter; level, company_ID and dirType are written as
            // quoted numeric text, e.g. master 7 becomes '7'. OLE DB fills ? placeholders by
            // position, so the single parameter added below fills it whatever its name.
            sql = "INSERT INTO ScheduleGroups([name],[level],[company_ID],[dirType],[duration]) VALUES (";
            sql = sql + "?,";
            sql = sql + "'"+master+"',";
            sql = sql + "'"+company_ID+"',";
            sql = sql + "'"+type+"',";
            sql = sql + "'0');";
            TVT.AjouteDebug("ScheduleGroupsAddSubLevel:" + master.ToString() + " name:" + name);
            // A null name is replaced by an empty string before binding; the parameter is declared
            // as Char of size 50.
            if (name == null) name = "";
            OleDbCommand command;
              command = new OleDbCommand(sql);
              command.Parameters.Add("@name", OleDbType.Char, 50).Value = name;
              command.Connection = myConnection;
              command.ExecuteNonQuery();
              // @@Identity returns the last identity generated on this connection, so it has to
              // run on the same still-open connection right after the insert.
              sql = "Select @@Identity";
              command.CommandText = sql;
              ScheduleGroup = new ScheduleGroups();
              ScheduleGroup.company_ID = company_ID;
              ScheduleGroup.dirType = type;
              ScheduleGroup._name = name;
              ScheduleGroup.level = master;
              // ExecuteScalar returns an object, cast here to int. It becomes the group's
              // compteur, the id later used for child lookups and for the negated SEID of its
              // items.
              ScheduleGroup.compteur = (int)command.ExecuteScalar();
            command.Dispose();

          } // myConnection != null
        } catch (Exception ex) {  // oups erruer dans la lecture des Data
          error = ex.Message;
        } finally {  // Fermer la database
          if (myConnection != null) { // Fermer la database
            if (myConnection.State == ConnectionState.Open) {
              myConnection.Close();
            }
            myConnection.Dispose();
          }
        }
        if (TVT.traceDuration) {
          int tick1 = (Environment.TickCount & Int32.MaxValue) - tick0;
          TVT.AjouteDebug("ScheduleGroupsAddSubLevel: duration of SQL: "+tick1.ToString()+"ms");
        }
        return ScheduleGroup;
      }
    }
}


/// <summary>
/// Runs the same insert as ScheduleGroupsAddSubLevel with the arguments in another order: level is
/// the parent group and type the dirType. Returns the filled ScheduleGroups with its new compteur,
/// or null on any failure.
/// </summary>
public ScheduleGroups creeScheduleGroup(string name,int level, int type, int company_ID) {
  //  cre ScheduleGroup
  //
  // type =type Groupe
  //
   switch(TVT.typeDB) {
      case 1 : return creeScheduleGroupCE(name,level, type,company_ID);
      case 2 : return creeScheduleGroupSQL(name,level,type,company_ID);
      default : {
        ScheduleGroups ScheduleGroup = null;
        OleDbConnection myConnection = null;
        int tick0 = Environment.TickCount & Int32.MaxValue;
        try {
          // creer connection a la source
          myConnection = new OleDbConnection(myConnectionString);
          if (myConnection != null) {
            myConnection.Open();
            string sql;
            // Level, company_ID and type become quoted literals, e.g. level 3 is written as '3',
            // while name is bound to the ? placeholder.
            sql = "INSERT INTO ScheduleGroups([name],[level],[company_ID],[dirType],[duration]) VALUES (";
            sql = sql + "?,";
            sql = sql + "'"+level+"',";
            sql = sql + "'"+company_ID+"',";
            sql = sql + "'"+type+"',";            
            sql = sql + "'0');";
            TVT.AjouteDebug("ScheduleGroupsAddSubLevel:" + level.ToString() + " name:" + name);
            if( name == null) name = "";
            OleDbCommand command;
              command = new OleDbCommand(sql);
              command.Parameters.Add("@name", OleDbType.Char, 50).Value = name;
              command.Connection = myConnection;
              command.ExecuteNonQuery();
              sql = "Select @@Identity";
              command.CommandText = sql;
              ScheduleGroup = new ScheduleGroups();
              ScheduleGroup.company_ID = company_ID;
              ScheduleGroup.dirType = type;
              ScheduleGroup._name = name;
              ScheduleGroup.level = level;
              // The new id is read through @@Identity on the same connection that ran the insert.
              ScheduleGroup.compteur = (int)command.ExecuteScalar();
            command.Dispose();

          } // myConnection != null
        } catch (Exception ex) {  // oups erruer dans la lecture des Data
          error = ex.Message;
        } finally {  // Fermer la database
          if (myConnection != null) { // Fermer la database
            if (myConnection.State == ConnectionState.Open) {
              myConnection.Close();
            }
            myConnection.Dispose();
          }
        }
        if (TVT.traceDuration) {
          int tick1 = (Environment.TickCount & Int32.MaxValue) - tick0;
          TVT.AjouteDebug("creeScheduleGroup: duration of SQL: "+tick1.ToString()+"ms");
        }
        return ScheduleGroup;
      }
    }
}

/// <summary>
/// Stores sg as a new group and returns the new id, or 0 when anything fails. Only sg.name,
/// sg.level and sg.company_ID are used, dirType is written as 0 whatever sg holds, and sg is not
/// updated with the id.
/// </summary>
public int ScheduleGroupsCreateGroup(ScheduleGroups sg) {
  // Create ScheduleGroup
  // in the same fashion as creeScheduleGroup
  // return id the ScheduleGroup created  
   switch(TVT.typeDB) {
      case 1 : return ScheduleGroupsCreateGroupCE(sg);
      case 2 : return ScheduleGroupsCreateGroupSQL(sg);
      default : {
        int ret = 0;
        OleDbConnection myConnection = null;
        int tick0 = Environment.TickCount & Int32.MaxValue;
        try {
          // These reads sit inside try, so a null sg raises an exception that is caught into
          // error, and the method returns 0.
          int company_ID = sg.company_ID;
          int level = sg.level;
          string name = sg.name;
          // creer connection a la source
          myConnection = new OleDbConnection(myConnectionString);
          if (myConnection != null) {
            myConnection.Open();
            string sql;
            sql = "INSERT INTO ScheduleGroups([name],[level],[company_ID],[dirType],[duration]) VALUES (";
            sql = sql + "?,";
            sql = sql + "'"+level+"',";
            sql = sql + "'"+company_ID+"',";
            sql = sql + "'0',";  // set dirType to folder
            sql = sql + "'0');";
            TVT.AjouteDebug("ScheduleGroupsAddSubLevel:" + level.ToString() + " name:" + name);
            if( name == null) name = "";
            OleDbCommand command;
              command = new OleDbCommand(sql);
              command.Parameters.Add("@name", OleDbType.Char, 50).Value = name;
              command.Connection = myConnection;
              command.ExecuteNonQuery();
              sql = "Select @@Identity";
              command.CommandText = sql;
              // ret keeps its initial 0 unless this identity read is reached and succeeds.
              ret = (int)command.ExecuteScalar();
            command.Dispose();

          } // myConnection != null
        } catch (Exception ex) {  // oups erruer dans la lecture des Data
          error = ex.Message;
        } finally {  // Fermer la database
          if (myConnection != null) { // Fermer la database
            if (myConnection.State == ConnectionState.Open) {
              myConnection.Close();
            }
            myConnection.Dispose();
          }
        }
        if (TVT.traceDuration) {
          int tick1 = (Environment.TickCount & Int32.MaxValue) - tick0;
          TVT.AjouteDebug("ScheduleGroupsCreateGroup: duration of SQL: "+tick1.ToString()+"ms");
        }
        return ret;
      }
    }
}


/// <summary>
/// Returns the element items of group compteur, sorted by their order column, each row built by
/// readSEItem. In the OLE DB branch a compteur of 0 returns null. A read failure returns the list
/// gathered so far, possibly empty, with the message in error.
/// </summary>
public List<SEItem> readAllSEItemOfScheduleGroup(int compteur) {
    switch(TVT.typeDB) {
      case 1 : return readAllSEItemOfScheduleGroupCE(compteur);
      case 2 : return readAllSEItemOfScheduleGroupSQL(compteur);
      default : {
        if (compteur == 0) return null;
        List<SEItem> ret = new List<SEItem>();
        OleDbConnection myConnection = null;
        int tick0 = Environment.TickCount & Int32.MaxValue;
        try {
          // creer connection a la source
          myConnection = new OleDbConnection(myConnectionStringRead);
          if (myConnection != null) {
            myConnection.Open();
            // Items are matched on the negated group id, e.g. compteur 12 selects SEID -12, the
            // same key that ScheduleGroupsDelete1 removes.
            int SEID = -compteur;
            string sql = "SELECT ScheduleElementItems.* FROM ScheduleElementItems WHERE (((ScheduleElementItems.SEID)="+SEID.ToString()+")) ORDER BY ScheduleElementItems.order;";
            OleDbCommand command = new OleDbCommand(sql);
            command.Connection = myConnection;
            OleDbDataReader dr = command.ExecuteReader();
            while (dr.Read()) {
              SEItem SEI = this.readSEItem(dr);
              ret.Add(SEI);
            }
            dr.Close();
            dr.Dispose();
          } // myConnection != null
        } catch (Exception ex) {  // oups erruer dans la lecture des Data
          error = ex.Message;
        } finally {  // Fermer la database
          if (myConnection != null) { // Fermer la database
            if (myConnection.State == ConnectionState.Open) {
              myConnection.Close();
            }
            myConnection.Dispose();
          }
        }
        if (TVT.traceDuration) {
          int tick1 = (Environment.TickCount & Int32.MaxValue) - tick0;
          TVT.AjouteDebug("readAllSEItemOfScheduleGroup: duration of SQL: "+tick1.ToString()+"ms");
        }
        return ret;
      }
    }
}


/// <summary>
/// Reports whether any schedule element item refers to media item compteur through its MediaItemID
/// column. It returns false for 0 without querying, and also when the query fails.
/// </summary>
public bool testeSiMediaItemUtilise(int compteur) {
  //  ! testier SI un medium Item est utilis
  //
    switch(TVT.typeDB) {
      case 1 : return testeSiMediaItemUtiliseCE(compteur);
      case 2 : return testeSiMediaItemUtiliseSQL(compteur);
      default : {
        if (compteur == 0) return false;

        bool ret = false;
        OleDbConnection myConnection = null;
        int tick0 = Environment.TickCount & Int32.MaxValue;
        try {
          // creer connection a la source
          myConnection = new OleDbConnection(myConnectionStringRead);
          if (myConnection != null) {
            myConnection.Open();
            int SEID = compteur; // MediaItemID
            string sql = "SELECT ScheduleElementItems.* FROM ScheduleElementItems WHERE ((ScheduleElementItems.MediaItemID)="+SEID.ToString()+");";
            OleDbCommand command = new OleDbCommand(sql);
            command.Connection = myConnection;
            OleDbDataReader dr = command.ExecuteReader();
            // One row is enough for the answer, so only the first Read is made.
            if (dr.Read()) {
                ret = true;
            }
            dr.Close();
            dr.Dispose();
          } // myConnection != null
        } catch (Exception ex) {  // oups erruer dans la lecture des Data
          error = ex.Message;
        } finally {  // Fermer la database
          if (myConnection != null) { // Fermer la database
            if (myConnection.State == ConnectionState.Open) {
              myConnection.Close();
            }
            myConnection.Dispose();
          }
        }
        if (TVT.traceDuration) {
          int tick1 = (Environment.TickCount & Int32.MaxValue) - tick0;
          TVT.AjouteDebug("readAllSEItemOfScheduleGroup: duration of SQL: "+tick1.ToString()+"ms");
        }
        return ret;
      }
    }
}


/// <summary>
/// Hands the save of sg to saveScheduleGroupCE or saveScheduleGroupSQL for typeDB 1 or 2; in the
/// OLE DB branch a null sg returns at once.
/// </summary>
public void saveScheduleGroup(ScheduleGroups sg) {
    switch(TVT.typeDB) {
      case 1 : saveScheduleGroupCE(sg); break;
      case 2 : saveScheduleGroupSQL(sg); break;
      default : {
        if (sg == null) return;
        OleDbConnection myConnection = null;
        int tick0 = Environment.TickCount & Int32.MaxValue;
        try {
          // creer connection a la source
          myConnection = new OleDbConnection(myConnectionString);
          if (myConnection != null) {
            myConnection.Open();
          } // myConnection != null
        } catch (Exception ex) {  // oups erruer dans la lecture des Data
          error = ex.Message;
        } finally {  // Fermer la database
          if (myConnection != null) { // Fermer la database
            if (myConnection.State == ConnectionState.Open) {
              myConnection.Close();
            }
            myConnection.Dispose();
          }
        }
        if (TVT.traceDuration) {
          int tick1 = (Environment.TickCount & Int32.MaxValue) - tick0;
          TVT.AjouteDebug("saveScheduleGroup: duration of SQL: "+tick1.ToString()+"ms");
        }
        return;
      }
    }
    return;
}


/// <summary>
/// Lists the rows of Companies sorted by Name as CompaniesLevels objects. On failure the list holds
/// the rows read before the error, and the message is both stored in error and logged.
/// </summary>
public List<CompaniesLevels> getCompaniesLevelsList(int company_ID) {
  //  le lever des CompaniesLevels
  // 
    switch(TVT.typeDB) {
      case 1 : return getCompaniesLevelsListCE(company_ID);
      case 2 : return getCompaniesLevelsListSQL(company_ID);
      default : {
        List<CompaniesLevels> ret = new List<CompaniesLevels>();
        OleDbConnection myConnection = null;
        int tick0 = Environment.TickCount & Int32.MaxValue;
        try {
          // creer connection a la source
          myConnection = new OleDbConnection(myConnectionStringRead);
          if (myConnection != null) {
            myConnection.Open();
            string sql = "SELECT * FROM Companies ORDER BY Companies.Name;";
            OleDbCommand command = new OleDbCommand(sql);
            command.Connection = myConnection;
            OleDbDataReader dr = command.ExecuteReader();
            while (dr.Read()) {
              CompaniesLevels cl = new CompaniesLevels();
              // Columns are read by position: 0 compteur, 1 name, 2 password, 3 level, 4
              // passwordforRegister, so the Companies column order must keep this layout. A null
              // column leaves the field at its default.
              if( !dr.IsDBNull(0) ) cl.compteur = dr.GetInt32(0); 
              if( !dr.IsDBNull(1) ) cl.name = dr.GetString(1);
              if( !dr.IsDBNull(2) ) cl.password = dr.GetString(2);
              if( !dr.IsDBNull(3) ) cl.level = dr.GetInt32(3);
              if( !dr.IsDBNull(4) ) cl.passwordforRegister = dr.GetString(4);
              ret.Add(cl);
            }
            dr.Close();
            dr.Dispose();
          } // myConnection != null
        } catch (Exception ex) {  // oups erruer dans la lecture des Data
          error = ex.Message;
          // Besides storing the message in error, this method also writes it to the debug log.
          TVT.AjouteDebug(error);
        } finally {  // Fermer la database
          if (myConnection != null) { // Fermer la database
            if (myConnection.State == ConnectionState.Open) {
              myConnection.Close();
            }
            myConnection.Dispose();
          }
        }
        if (TVT.traceDuration) {
          int tick1 = (Environment.TickCount & Int32.MaxValue) - tick0;
          TVT.AjouteDebug("getCompaniesLevelsList: duration of SQL: "+tick1.ToString()+"ms");
        }
        return ret;
      }
    }
}


/// <summary>
/// Writes name into the key column of the Companies row whose companyID is id and sets key1 to the
/// text '0'. Errors land in error; no duration is traced.
/// </summary>
public void matru(int id, string name) {
  //  changer la clef de companiesLevels a partir de son nom 
    switch(TVT.typeDB) {
      case 1 : matruCE(id,name); break;
      case 2 : matruSQL(id,name); break;
      default : {
        OleDbConnection myConnection = null;
        try {
          // creer connection a la source
          myConnection = new OleDbConnection(myConnectionString);
          if (myConnection != null) {
            myConnection.Open();
            string sql = "UPDATE Companies SET Companies.[key]";
            sql = sql + "=?,Companies.[key1]='0'";
            sql = sql + " WHERE ((Companies.companyID)=" +id +");";
            OleDbCommand command = new OleDbCommand(sql);
            // A null or empty name is stored as an empty string with a parameter size of 50.
            if( name == null || name == "") {
              command.Parameters.Add("@key", OleDbType.Char, 50).Value = "";
            } else {
              // Otherwise the parameter size is twice the length plus one, e.g. a 10-character
              // name gives (10 + 1) * 2 = 22.
              int len = name.Length;
              len++;
              command.Parameters.Add("@key", OleDbType.Char, len * 2).Value = name;
            }
            command.Connection = myConnection;
            command.ExecuteNonQuery();
            command.Dispose();
          } // myConnection != null
        } catch (Exception ex) {  // oups erruer dans la lecture des Data
          error = ex.Message;
        } finally {  // Fermer la database
          if (myConnection != null) { // Fermer la database
            if (myConnection.State == ConnectionState.Open) {
              myConnection.Close();
            }
            myConnection.Dispose();
          }
        }
        return;
      }
    }
    return;
}

/// <summary>
/// Updates the Name and password of the company whose companyID is cl.compteur. The two ?
/// placeholders are filled by position, so the parameters must be added in the order Name, then
/// password; each is a Char of size 50.
/// </summary>
public void CompaniesRename(CompaniesLevels cl) {
  //  rname a compagnie 
    switch(TVT.typeDB) {
      case 1 : CompaniesRenameCE(cl); break;
      case 2 : CompaniesRenameSQL(cl); break;
      default : {
        OleDbConnection myConnection = null;
        int tick0 = Environment.TickCount & Int32.MaxValue;
        try {
          // creer connection a la source
          myConnection = new OleDbConnection(myConnectionString);
          if (myConnection != null) {
            myConnection.Open();
            string sql;
            sql = "UPDATE Companies SET Companies.[Name]=?,";
            sql = sql + "Companies.[password]=?";
            sql = sql + " WHERE ((Companies.companyID)=";
            sql = sql + cl.compteur +");";
            // The logged text is the SQL with its ? placeholders, not the name or password values.
            TVT.AjouteDebug("CompaniesLevelsRename:" + sql);
            OleDbCommand command;
            // Workarround for Chinese Chars 
            command = new OleDbCommand(sql);
            command.Parameters.Add("@Name", OleDbType.Char, 50).Value = cl.name;
            command.Parameters.Add("@password", OleDbType.Char, 50).Value = cl.password;
            command.Connection = myConnection;
            command.ExecuteNonQuery();
            command.Dispose();
          } // myConnection != null
        } catch (Exception ex) {  // oups erruer dans la lecture des Data
          error = ex.Message;
        } finally {  // Fermer la database
          if (myConnection != null) { // Fermer la database
            if (myConnection.State == ConnectionState.Open) {
              myConnection.Close();
            }
            myConnection.Dispose();
          }
        }
        if (TVT.traceDuration) {
          int tick1 = (Environment.TickCount & Int32.MaxValue) - tick0;
          TVT.AjouteDebug("CompaniesRename: duration of SQL: "+tick1.ToString()+"ms");
        }
        return;
      }
    }
    return;
}

/// <summary>
/// Renames the company row whose companyID is id, leaving its password and other columns untouched;
/// name fills the single ? placeholder.
/// </summary>
public void CompaniesLevelsRename(int id, string name) {
  //  rname a compagnie level
    switch(TVT.typeDB) {
      case 1 : CompaniesLevelsRenameCE(id,name); break;
      case 2 : CompaniesLevelsRenameSQL(id,name); break;
      default : {
        OleDbConnection myConnection = null;
        int tick0 = Environment.TickCount & Int32.MaxValue;
        try {
          // creer connection a la source
          myConnection = new OleDbConnection(myConnectionString);
          if (myConnection != null) {
            myConnection.Open();
            string sql;
            sql = "UPDATE Companies SET Companies.[Name]=?";
            sql = sql + " WHERE ((Companies.companyID)=";
            sql = sql + id +");";
            TVT.AjouteDebug("CompaniesLevelsRename:" + sql);
            OleDbCommand command;
            // Workarround for Chinese Chars 
            command = new OleDbCommand(sql);
            command.Parameters.Add("@Name", OleDbType.Char, 50).Value = name;
            command.Connection = myConnection;
            command.ExecuteNonQuery();
            command.Dispose();
          } // myConnection != null
        } catch (Exception ex) {  // oups erruer dans la lecture des Data
          error = ex.Message;
        } finally {  // Fermer la database
          if (myConnection != null) { // Fermer la database
            if (myConnection.State == ConnectionState.Open) {
              myConnection.Close();
            }
            myConnection.Dispose();
          }
        }
        if (TVT.traceDuration) {
          int tick1 = (Environment.TickCount & Int32.MaxValue) - tick0;
          TVT.AjouteDebug("CompaniesLevelsRename: duration of SQL: "+tick1.ToString()+"ms");
        }
        return;
      }
    }
    return;
}

/// <summary>
/// Removes a company's data on the caller's open connection. It first recurses into each company
/// whose master_companyID is id, with the same mode. Then it deletes the company's schedule levels
/// through ScheduleLevelsDelete1, the element items of its schedule groups, and the groups. Below
/// mode 2 it also removes media items and orphaned Rens rows; below mode 1 it also removes users,
/// mainOptions and the Companies row. For example mode 1 runs the media step but keeps users,
/// options and the company row.
/// </summary>
public void CompaniesLevelsDelete1(ref OleDbConnection myConnection,int id,int mode) {
  // Supprimer la compagnie de 2nd niveau et leur fonds en mode recurssif 
  // mode 0 delete all data
  // mode 1 keep user only 
  // mode 2 keep user and data base
String sql;
OleDbCommand command;

  
  // Sub-company ids are collected and the reader closed before recursing, so the nested calls can
  // run their own commands on this connection.
  List<int> ListCompteur = new List<int>();
  // Effacer les sous-company de manire recurssif 
  sql = "SELECT * FROM Companies WHERE ((Companies.master_companyID)="+id.ToString()+");";
  command = new OleDbCommand(sql);
  command.Connection = myConnection;
  OleDbDataReader dr = command.ExecuteReader();
  while (dr.Read()) {
     int datum_ID = 0;
     if( !dr.IsDBNull(0) ) datum_ID = dr.GetInt32(0); 
     if( datum_ID != 0 ) ListCompteur.Add(datum_ID);
  }
  dr.Close();
  dr.Dispose();

  // Depth-first: each sub-company is processed with the same mode before this company's own rows
  // are touched.
  for(int i=0;i<ListCompteur.Count;i++) CompaniesLevelsDelete1(ref myConnection,ListCompteur[i],mode);



// Eliminer les ScheduleLevels de la Company 
  // Trouver les ScheduleLevels de la Company en question 
  ListCompteur = new List<int>();
  // Column 0 of ScheduleLevels is taken as the level id handed to ScheduleLevelsDelete1; null or
  // zero ids are skipped.
  sql = "SELECT * FROM ScheduleLevels WHERE ((ScheduleLevels.company_ID)="+id.ToString()+");";
  command = new OleDbCommand(sql);
  command.Connection = myConnection;
  dr = command.ExecuteReader();
  while (dr.Read()) {
     int datum_ID = 0;
     if( !dr.IsDBNull(0) ) datum_ID = dr.GetInt32(0); 
     if( datum_ID != 0 ) ListCompteur.Add(datum_ID);
  }
  dr.Close();
  dr.Dispose();

  // Eliminer tous les scheduleLevels de la company 
  for(int i=0;i<ListCompteur.Count;i++) ScheduleLevelsDelete1(ref myConnection,ListCompteur[i]);



// Eliminer tous les ScheduleGroups de la company 
  // detecter les ScheduleGroups de la company en question
  ListCompteur = new List<int>();
  // Group ids are only needed to derive the SEID of their items. The groups are then removed in
  // one statement by company_ID, without the dirType recursion of ScheduleGroupsDelete1.
  sql = "SELECT * FROM ScheduleGroups WHERE ((ScheduleGroups.company_ID)="+id.ToString()+");";
  command = new OleDbCommand(sql);
  command.Connection = myConnection;
  dr = command.ExecuteReader();
  while (dr.Read()) {
     int datum_ID = 0;
     if( !dr.IsDBNull(0) ) datum_ID = dr.GetInt32(0); 
     if( datum_ID != 0 ) ListCompteur.Add(datum_ID);
  }
  dr.Close();
  dr.Dispose();
//
  // Supprimer tous les ScheduleElementItems de la database 
  for(int i=0;i<ListCompteur.Count;i++) {
    // Supprimer les SEI de la ScheduleGroup a detruire
    int SEID = -ListCompteur[i];
    // Each group's items use SEID equal to the negated group id, e.g. group 5 owns the rows with
    // SEID -5.
    sql = "DELETE * FROM ScheduleElementItems WHERE ((SEID)="+SEID.ToString()+");";
    command = new OleDbCommand(sql);
    command.Connection = myConnection;
    command.ExecuteNonQuery();
    command.Dispose();
  }



// Detruire les ScheduleGroups de la company en question. 
  sql = "DELETE * FROM ScheduleGroups WHERE (((company_ID)="+id.ToString()+"));";
  // This delete comes after the item deletes because the item SEIDs were derived from these group
  // ids.
  command = new OleDbCommand(sql);
  command.Connection = myConnection;
  command.ExecuteNonQuery();
  command.Dispose();






  // Modes 0 and 1 remove the company's media items; mode 2 and above keep them.
  if( mode < 2 ) {
    // Detruire les MediaItems de la database 
    sql = "DELETE * FROM MediaItems WHERE (((MediaItems.company_ID)="+id.ToString()+"));";
    command = new OleDbCommand(sql);
    command.Connection = myConnection;
    command.ExecuteNonQuery();
    command.Dispose();
    // renseigner toutes les tables annexe
    sql = "DELETE * FROM RensDate WHERE numID NOT IN (SELECT compteur FROM MediaItems);";
      // These cleanups are not limited to this company: they drop each RensDate, RensNum,
      // RensString and RensMemo row whose numID matches no remaining MediaItems compteur, so they
      // must run after the media delete.
      command = new OleDbCommand(sql);
      command.Connection = myConnection;
      command.ExecuteNonQuery();
      command.Dispose();
    sql = "DELETE * FROM RensNum WHERE numID NOT IN (SELECT compteur FROM MediaItems);";
      command = new OleDbCommand(sql);
      command.Connection = myConnection;
      command.ExecuteNonQuery();
      command.Dispose();
    sql = "DELETE * FROM RensString WHERE numID NOT IN (SELECT compteur FROM MediaItems);";
      command = new OleDbCommand(sql);
      command.Connection = myConnection;
      command.ExecuteNonQuery();
      command.Dispose();
    sql = "DELETE * FROM RensMemo WHERE numID NOT IN (SELECT compteur FROM MediaItems);";
      command = new OleDbCommand(sql);
      command.Connection = myConnection;
      command.ExecuteNonQuery();
      command.Dispose();
  }

  // Only mode 0 removes users, preferences and the Companies row, so after modes 1 and 2 the
  // company itself still exists.
  if( mode < 1 ) {
    // Detruire les users de la database 
    sql = "DELETE * FROM users WHERE (((users.company_ID)="+id.ToString()+"));";
    command = new OleDbCommand(sql);
    command.Connection = myConnection;
    command.ExecuteNonQuery();
    command.Dispose();

    // Detruire les Preferences de la Company dans la database 
    sql = "DELETE * FROM mainOptions WHERE (((mainOptions.company_ID)="+id.ToString()+"));";
    command = new OleDbCommand(sql);
    command.Connection = myConnection;
    command.ExecuteNonQuery();
    command.Dispose();

    // Detruire la company dans la database  *
    sql = "DELETE * FROM Companies WHERE (((Companies.companyID)="+id.ToString()+"));";
    // The company row goes last, after the rows that refer to it.
    command = new OleDbCommand(sql);
    command.Connection = myConnection;
    command.ExecuteNonQuery();
    command.Dispose();
  }

}


/// <summary>
/// Deletes a company and all its data in mode 0, but only when Companies holds at least 2 rows, so
/// the last company cannot be removed. Counting and deleting use two separate connections. Returns
/// false when the count is below 2, and true otherwise, also when the delete step threw and left
/// its message in error.
/// </summary>
public bool CompaniesLevelsDelete(int id) {
    //  detruire la compagnie de 2nd niveau et leur fonds  en mode 0 

    // vrifier si on peut dtruire, il faut au moins 2 compagnie
      switch(TVT.typeDB) {
        case 1 : return CompaniesLevelsDeleteCE(id);
        case 2 : return CompaniesLevelsDeleteSQL(id);
        default : {
          OleDbConnection myConnection = null;
          int tick0 = Environment.TickCount & Int32.MaxValue;
          int nbCompanies = 0;
          try {
            myConnection = new OleDbConnection(myConnectionString);
            if (myConnection != null) {
              myConnection.Open();
              // updateDatabaseDefinition runs on the open connection before the count query.
              updateDatabaseDefinition(ref myConnection);
                string sql = "SELECT * FROM Companies;";
                OleDbCommand command = new OleDbCommand(sql);
                command.Connection = myConnection;
                // CloseConnection makes closing the reader close the connection as well, so
                // finally sees it closed and only disposes it.
                OleDbDataReader dr = command.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
                while (dr.Read()) {
                  // Every row is counted, sub-companies included, e.g. one company with one
                  // sub-company gives 2 and lets the delete go ahead.
                  nbCompanies++;
                }
                dr.Close();
              dr.Dispose();
            } // myConnection != null
          } catch (Exception ex) {  // oups erruer dans la lecture des Data
            error = ex.Message;
          } finally {  // Fermer la database
            if (myConnection != null) { // Fermer la database
              if (myConnection.State == ConnectionState.Open) {
                myConnection.Close();
              }
              myConnection.Dispose();
            }
          }
        if (TVT.traceDuration) {
          int tick1 = (Environment.TickCount & Int32.MaxValue) - tick0;
          TVT.AjouteDebug("CompaniesLevelsDelete: duration of SQL: "+tick1.ToString()+"ms");
        }
        // If the count step threw, nbCompanies stays 0 and the method returns false. The message
        // is left in error.
        if (nbCompanies < 2) return false; 
        // dtruire la company t toutes ses donnes
        try {
          // creer connection a la source
          myConnection = new OleDbConnection(myConnectionString);
          if (myConnection != null) {
            myConnection.Open();
            this.CompaniesLevelsDelete1(ref myConnection,id,0);

          } // myConnection != null
        } catch (Exception ex) {  // oups erruer dans la lecture des Data
          error = ex.Message;
        } finally {  // Fermer la database
          if (myConnection != null) { // Fermer la database
            if (myConnection.State == ConnectionState.Open) {
              myConnection.Close();
            }
            myConnection.Dispose();
          }
        }
        // tick0 is not reset, so this trace covers the count and the delete together.
        if (TVT.traceDuration) {
          int tick1 = (Environment.TickCount & Int32.MaxValue) - tick0;
          TVT.AjouteDebug("CompaniesLevelsDelete suite: duration of SQL: "+tick1.ToString()+"ms");
        }
        return true;
      }
    }
}

/// <summary>
/// Clears a company with the caller's mode, recursing into its sub-companies, with no check on how
/// many companies remain; mode 0 also deletes the company rows. Failures go to error.
/// </summary>
public void CompaniesLevelsClear(int id, int mode) {
  //  clear all data of a company (mode 0 total cleanup)
  // (mode 1 users are kept, mode 2 users and media items are kept)
    switch(TVT.typeDB) {
      case 1 : CompaniesLevelsClearCE(id,mode); break;
      case 2 : CompaniesLevelsClearSQL(id,mode); break;
      default : {
        OleDbConnection myConnection = null;
        int tick0 = Environment.TickCount & Int32.MaxValue;
        try {
          // creer connection a la source
          myConnection = new OleDbConnection(myConnectionString);
          if (myConnection != null) {
            myConnection.Open();
            this.CompaniesLevelsDelete1(ref myConnection,id,mode);

          } // myConnection != null
        } catch (Exception ex) {  // oups erruer dans la lecture des Data
          error = ex.Message;
        } finally {  // Fermer la database
          if (myConnection != null) { // Fermer la database
            if (myConnection.State == ConnectionState.Open) {
              myConnection.Close();
            }
            myConnection.Dispose();
          }
        }
        if (TVT.traceDuration) {
          int tick1 = (Environment.TickCount & Int32.MaxValue) - tick0;
          TVT.AjouteDebug("CompaniesLevelsClear: duration of SQL: "+tick1.ToString()+"ms");
        }
        return;
      }
    }
    return;
}


/// <summary>
/// Inserts a company named name whose master_companyID is master. A null name becomes empty and is
/// bound to the ? placeholder with size 50. The new id is not read back.
/// </summary>
public void CompaniesLevelsAddSubLevel(int master, string name) {
  //  ajoute une compagnie 
    switch(TVT.typeDB) {
      case 1 : CompaniesLevelsAddSubLevelCE(master,name); break;
      case 2 : CompaniesLevelsAddSubLevelSQL(master,name); break;
      default : {
        OleDbConnection myConnection = null;
        int tick0 = Environment.TickCount & Int32.MaxValue;
        try {
          // creer connection a la source
          myConnection = new OleDbConnection(myConnectionString);
          if (myConnection != null) {
            myConnection.Open();
            string sql;
            sql = "INSERT INTO Companies([Name],[master_companyID]) VALUES (";
            sql = sql + "?,";
            // master is written as a quoted literal, e.g. 3 becomes '3'.
            sql = sql + "'"+master+"');";
            TVT.AjouteDebug("CompaniesLevelsAddSubLevel:" + master.ToString() + " name:" + name);
            if( name == null) name = "";
            OleDbCommand command;
              command = new OleDbCommand(sql);
              command.Parameters.Add("@Name", OleDbType.Char, 50).Value = name;
              command.Connection = myConnection;
              command.ExecuteNonQuery();
            command.Dispose();

          } // myConnection != null
        } catch (Exception ex) {  // oups erruer dans la lecture des Data
          error = ex.Message;
        } finally {  // Fermer la database
          if (myConnection != null) { // Fermer la database
            if (myConnection.State == ConnectionState.Open) {
              myConnection.Close();
            }
            myConnection.Dispose();
          }
        }
        if (TVT.traceDuration) {
          int tick1 = (Environment.TickCount & Int32.MaxValue) - tick0;
          TVT.AjouteDebug("CompaniesLevelsAddSubLevel: duration of SQL: "+tick1.ToString()+"ms");
        }
        return;
      }
    }
    return;
}



}
}
