/*
 * Stores building records (the Site table) and booking-element records (the bookingElt table) in a
 * SQL Server Compact database, and reads booking elements back per company. Each public method
 * that takes no connection opens its own SqlCeConnection from myConnectionString, or
 * myConnectionStringRead for the read. It runs its statements, then closes and disposes the
 * connection in finally. Exceptions are caught there and their message is stored in the shared
 * error field, which nothing here clears. A building whose id is 0 has no row yet: inserts read
 * back the new identity into the object, and BatimentAddAllCE relies on those ids when it passes
 * buildings on to RoomAddAllCE.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;  // Trace
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlServerCe;

namespace QuaviZo.sources
{
public partial class TVToolsLocalDatabase
{

// Batiment
public bool BatimentUpdateAllCE(TVTBookingElt b)
{
// Saves every building of booking element b on one connection. A building with id 0 is inserted
// under b.idBElt and gets its new id back; any other id updates the Site row whose compteur equals
// it. The result becomes true once an insert completes, so a call that only updates rows returns
// false, and an exception after an insert still returns true.
SqlCeConnection myConnection=null; 

// Masking with Int32.MaxValue clears the sign bit so the start tick is non-negative. The logged
// duration is the end tick minus the start tick in milliseconds, for example 1000 then 1250 gives
// 250 ms. It covers opening the connection, all statements and closing.
int sqltime1 = System.Environment.TickCount & Int32.MaxValue;
bool bSuccess = false;

try
  {
  myConnection = new SqlCeConnection(myConnectionString);
  if (myConnection!=null)
    {
    myConnection.Open();
    // A null or empty building list skips all work, and the method returns false.
    if (b.Batiments!=null && b.Batiments.Count>0)
	     {
	 	  for(int i=0;i<b.Batiments.Count;i++)
	  	    {
	  	    Batiment bat = b.Batiments[i];
		    if (bat.id==0)
		        {String sql;
		         // The owner id is stamped on the object as well as in the row, so the object
		         // stays linked to its booking element in memory.
		         bat.bookingElt = b.idBElt;
		         // bookingElt and the two flags are written into the text as quoted literals. The
		         // other seven values are ? markers, filled by position from the parameters added
		         // below, so the Add calls must follow the ? order: name, Description, Param1 to
		         // Param5.
		         sql = "INSERT INTO Site([bookingElt],[name],[Description],[Flags1],[Flags2],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";
		         sql += "'" + b.idBElt + "',";
			     sql += "?,";
			     sql += "?,";
			     sql += "'" + bat.Flags1 + "',";
			     sql += "'" + bat.Flags2 + "',";
			     sql += "?,";
			     sql += "?,";
			     sql += "?,";
			     sql += "?,";
			     sql += "?);";		
                 SqlCeCommand myCommand = new SqlCeCommand(sql);
					            myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = bat.name;
					            myCommand.Parameters.Add("@Description", SqlDbType.NVarChar,4000).Value = bat.description;
					            myCommand.Parameters.Add("@Param1", SqlDbType.NVarChar,4000).Value = bat.Param1;
					            myCommand.Parameters.Add("@Param2", SqlDbType.NVarChar,4000).Value = bat.Param2;
					            myCommand.Parameters.Add("@Param3", SqlDbType.NVarChar,4000).Value = bat.Param3;
					            myCommand.Parameters.Add("@Param4", SqlDbType.NVarChar,4000).Value = bat.Param4;
					            myCommand.Parameters.Add("@Param5", SqlDbType.NVarChar,4000).Value = bat.Param5;
     				myCommand.Connection = myConnection;
					myCommand.ExecuteNonQuery();
		            // @@Identity is read on the same connection straight after the insert, giving
		            // the compteur just generated. Storing it in bat.id makes the next save of
		            // this building an update instead of a second insert.
		            sql = "Select @@Identity";
		            myCommand.CommandText = sql; 
		            bat.id=Convert.ToInt32(myCommand.ExecuteScalar());
					myCommand.Dispose();
					bSuccess = true;  
		             }
		     else{
                 String sql;
				  // The column set matches the insert except bookingElt, which an update leaves
				  // unchanged. The ? markers again take the seven parameters in Add order.
				  sql = "UPDATE Site SET Site.[name]=?";
				  sql += ",Site.[Description]=?";
				  sql += ",Site.[Flags1]='" + bat.Flags1 + "'";
				  sql += ",Site.[Flags2]='" + bat.Flags2 + "'";
				  sql += ",Site.[Param1]=?";
				  sql += ",Site.[Param2]=?";
				  sql += ",Site.[Param3]=?";
				  sql += ",Site.[Param4]=?";
				  sql += ",Site.[Param5]=?";
				  sql += " WHERE ((Site.compteur)=" + bat.id + ");";
				// The logged text holds the flag literals and the ? markers, not the parameter
				// values.
				TVT.AjouteDebug("BatimentUpdateAllCE:" + sql);

				    SqlCeCommand myCommand = new SqlCeCommand(sql);
              
					myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = bat.name;
					myCommand.Parameters.Add("@Description", SqlDbType.NVarChar,4000).Value = bat.description;
					myCommand.Parameters.Add("@Param1", SqlDbType.NVarChar,4000).Value = bat.Param1;
					myCommand.Parameters.Add("@Param2", SqlDbType.NVarChar,4000).Value = bat.Param2;
					myCommand.Parameters.Add("@Param3", SqlDbType.NVarChar,4000).Value = bat.Param3;
					myCommand.Parameters.Add("@Param4", SqlDbType.NVarChar,4000).Value = bat.Param4;
					myCommand.Parameters.Add("@Param5", SqlDbType.NVarChar,4000).Value = bat.Param5;
     				myCommand.Connection = myConnection;
					myCommand.ExecuteNonQuery();
					myCommand.Dispose();
		    	    }
  
	     		}  
	 		}
 	}
  }
catch (Exception exc)
  {
   // An exception ends the loop at the failing building; buildings saved before it keep their rows
   // and their ids.
   error = exc.Message;
   TVT.AjouteDebug("BatimentUpdateAllCE error:" + error);	
  }
finally
  {
   // This runs on success and on failure, so the connection is released either way.
   if (myConnection!=null)
     {
      if (myConnection.State==ConnectionState.Open) myConnection.Close();
      myConnection.Dispose();
     }
  }
if (TVT.traceDuration) 
     {
      int sqlTime = (System.Environment.TickCount & Int32.MaxValue) - sqltime1;           
      TVT.AjouteDebug("BatimentUpdateAllCE: duration of SQL: " +  sqlTime.ToString() + "ms");
     }


return bSuccess;
}

/// <summary>
/// Deletes the single Site row whose compteur equals id. Room rows are not touched. A failure is
/// reported only through the error field.
/// </summary>
public void BatimentDeleteCE(int id)
{
SqlCeConnection myConnection=null; 

int sqltime1 = System.Environment.TickCount & Int32.MaxValue;

try
  {
  myConnection = new SqlCeConnection(myConnectionString);
  if (myConnection!=null)
    {
    myConnection.Open();

    String sql;
    sql = "DELETE FROM Site WHERE (((Site.compteur)=" + id + "));";

    SqlCeCommand myCommand = new SqlCeCommand(sql);
    
    myCommand.Connection = myConnection;
    myCommand.ExecuteNonQuery();
    myCommand.Dispose();

    }
  }
catch (Exception exc)
  {
   error = exc.Message;
  }
finally
  {
   if (myConnection!=null)
     {
      if (myConnection.State==ConnectionState.Open) myConnection.Close();
      myConnection.Dispose();
     }
  }
if (TVT.traceDuration) 
     {
      int sqlTime = (System.Environment.TickCount & Int32.MaxValue) - sqltime1;           
      TVT.AjouteDebug("BatimentDeleteCE: duration of SQL: " +  sqlTime.ToString() + "ms");
     }

return;
}


/// <summary>
/// Deletes every Site row that belongs to booking element b.idBElt. The Batiment objects in
/// b.Batiments keep their ids. Room rows are not removed here, unlike in TVTBookingEltDelete1CE.
/// </summary>
public void BatimentDeleteAllCE(TVTBookingElt b)
{
SqlCeConnection myConnection=null; 

int sqltime1 = System.Environment.TickCount & Int32.MaxValue;

try
  {
  myConnection = new SqlCeConnection(myConnectionString);
  if (myConnection!=null)
    {
    myConnection.Open();

    String sql;
    sql = "DELETE FROM Site WHERE (((Site.bookingElt)=" + b.idBElt + "));";

    SqlCeCommand myCommand = new SqlCeCommand(sql);
    
    myCommand.Connection = myConnection;
    myCommand.ExecuteNonQuery();
    myCommand.Dispose();

    }
  }
catch (Exception exc)
  {
   error = exc.Message;
  }
finally
  {
   if (myConnection!=null)
     {
      if (myConnection.State==ConnectionState.Open) myConnection.Close();
      myConnection.Dispose();
     }
  }
if (TVT.traceDuration) 
     {
      int sqlTime = (System.Environment.TickCount & Int32.MaxValue) - sqltime1;           
      TVT.AjouteDebug("BatimentDeleteAllCE: duration of SQL: " +  sqlTime.ToString() + "ms");
     }

return;
}


/// <summary>
/// Inserts one building under its own bookingElt value, whatever its current id, and writes the
/// generated compteur back into user.id. On failure user.id keeps its previous value and the
/// message goes to the error field.
/// </summary>
public void BatimentAddCE(Batiment user)
{
SqlCeConnection myConnection=null; 

int sqltime1 = System.Environment.TickCount & Int32.MaxValue;


try
  {
  myConnection = new SqlCeConnection(myConnectionString);
  if (myConnection!=null)
    {
    myConnection.Open();

	   String sql;
		         sql = "INSERT INTO Site([bookingElt],[name],[Description],[Flags1],[Flags2],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";
		         sql += "'" + user.bookingElt + "',";
			     sql += "?,";
			     sql += "?,";
			     sql += "'" + user.Flags1 + "',";
			     sql += "'" + user.Flags2 + "',";
			     sql += "?,";
			     sql += "?,";
			     sql += "?,";
			     sql += "?,";
			     sql += "?);";

					SqlCeCommand myCommand = new SqlCeCommand(sql);
					            myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name;
					            myCommand.Parameters.Add("@Description", SqlDbType.NVarChar,4000).Value = user.description;
					            myCommand.Parameters.Add("@Param1", SqlDbType.NVarChar,4000).Value = user.Param1;
					            myCommand.Parameters.Add("@Param2", SqlDbType.NVarChar,4000).Value = user.Param2;
					            myCommand.Parameters.Add("@Param3", SqlDbType.NVarChar,4000).Value = user.Param3;
					            myCommand.Parameters.Add("@Param4", SqlDbType.NVarChar,4000).Value = user.Param4;
					            myCommand.Parameters.Add("@Param5", SqlDbType.NVarChar,4000).Value = user.Param5;
     				myCommand.Connection = myConnection;
					myCommand.ExecuteNonQuery();
		            sql = "Select @@Identity";
		            myCommand.CommandText = sql; 
		            // This is the same identity read as in BatimentUpdateAllCE, made on the
		            // connection that just ran the insert.
		            user.id=Convert.ToInt32(myCommand.ExecuteScalar());
					myCommand.Dispose();
    }
  }
catch (Exception exc)
  {
   error = exc.Message;
   TVT.AjouteDebug("TVTDashboardAdd: error:" + error);	
  }
finally
  {
   if (myConnection!=null)
     {
      if (myConnection.State==ConnectionState.Open) myConnection.Close();
      myConnection.Dispose();
     }
  }
if (TVT.traceDuration) 
     {
      int sqlTime = (System.Environment.TickCount & Int32.MaxValue) - sqltime1;           
      TVT.AjouteDebug("TVTDashboardAdd: duration of SQL: " +  sqlTime.ToString() + "ms");
     }

}



/// <summary>
/// Inserts every building of b as a new Site row, whatever its current id. Then, once the
/// connection is closed, it adds each building's rooms through RoomAddAllCE. A null Batiments list
/// throws inside the try, is caught, and causes the rooms step to be skipped.
/// </summary>
public void BatimentAddAllCE(TVTBookingElt b)
{
SqlCeConnection myConnection=null; 

int sqltime1 = System.Environment.TickCount & Int32.MaxValue;
bool bSuccess = false;
try
  {
  myConnection = new SqlCeConnection(myConnectionString);
  if (myConnection!=null)
    {
    myConnection.Open();

	 	  for(int i=0;i<b.Batiments.Count;i++)
	  	    {
	  	    Batiment bat = b.Batiments[i];
			// The link to the booking element is set before the insert text below reads
			// bat.bookingElt.
			bat.bookingElt = b.idBElt;
		    {String sql;
		         sql = "INSERT INTO Site([bookingElt],[name],[Description],[Flags1],[Flags2],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";
		         sql += "'" + bat.bookingElt + "',";
			     sql += "?,";
			     sql += "?,";
			     sql += "'" + bat.Flags1 + "',";
			     sql += "'" + bat.Flags2 + "',";
			     sql += "?,";
			     sql += "?,";
			     sql += "?,";
			     sql += "?,";
			     sql += "?);";		
					SqlCeCommand myCommand = new SqlCeCommand(sql);
					            myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = bat.name;
					            myCommand.Parameters.Add("@Description", SqlDbType.NVarChar,4000).Value = bat.description;
					            myCommand.Parameters.Add("@Param1", SqlDbType.NVarChar,4000).Value = bat.Param1;
					            myCommand.Parameters.Add("@Param2", SqlDbType.NVarChar,4000).Value = bat.Param2;
					            myCommand.Parameters.Add("@Param3", SqlDbType.NVarChar,4000).Value = bat.Param3;
					            myCommand.Parameters.Add("@Param4", SqlDbType.NVarChar,4000).Value = bat.Param4;
					            myCommand.Parameters.Add("@Param5", SqlDbType.NVarChar,4000).Value = bat.Param5;
     				myCommand.Connection = myConnection;
					myCommand.ExecuteNonQuery();
		            sql = "Select @@Identity";
		            myCommand.CommandText = sql; 
		            // RoomAddAllCE later receives these same objects, so the id read here is the
		            // one its rooms are attached to.
		            bat.id=Convert.ToInt32(myCommand.ExecuteScalar());
					myCommand.Dispose();
		     }
		     }
		 // This is set only after the whole loop. If any insert throws, no rooms are added, even
		 // for buildings already inserted.
		 bSuccess = true;    
    }
  }
catch (Exception exc)
  {
   error = exc.Message;
  }
finally
  {
   if (myConnection!=null)
     {
      if (myConnection.State==ConnectionState.Open) myConnection.Close();
      myConnection.Dispose();
     }
  }
if (TVT.traceDuration) 
     {
      int sqlTime = (System.Environment.TickCount & Int32.MaxValue) - sqltime1;           
      TVT.AjouteDebug("TVTDashboardAdd: duration of SQL: " +  sqlTime.ToString() + "ms");
     }


// This runs after the building connection has been closed and disposed.
if (bSuccess)
    {
 	  for(int i=0;i<b.Batiments.Count;i++)
	  	    {
	  	    Batiment bat = b.Batiments[i];                    
			RoomAddAllCE(bat);
		    }
    }

}


/// <summary>
/// Returns the booking elements of one company, ordered by filename, using the read connection
/// string. If an error occurs partway, the rows read so far are still returned and the message is
/// stored in error.
/// </summary>
public List<TVTBookingElt> getTVTRoomBookingEltsCE(int company_ID)
{
List<TVTBookingElt> myTVTDashboard = new List<TVTBookingElt>();
SqlCeConnection myConnection=null;

int sqltime1 = System.Environment.TickCount & Int32.MaxValue;

try
  {
  myConnection = new SqlCeConnection(myConnectionStringRead);
  if (myConnection!=null)
    {
    myConnection.Open();

    String sql;
    sql = "SELECT * FROM bookingElt WHERE ((bookingElt.company_ID)=" + company_ID + ") ORDER BY bookingElt.filename;";

    SqlCeCommand myCommand = new SqlCeCommand(sql);
    myCommand.Connection=myConnection;
    // Columns are read by ordinal, so SELECT * must return them in the order mapped below: 0 for
    // the id through 22 for Param5. Any change in column count or order shifts every field after
    // it.
    SqlCeDataReader dataReader = myCommand.ExecuteReader();

    while (dataReader.Read())
       {
       TVTBookingElt dashboard = new TVTBookingElt();
       // A field is assigned only when its column is not NULL, so a NULL leaves the TVTBookingElt
       // default for that field.
       if (!dataReader.IsDBNull(0)) dashboard.idBElt = dataReader.GetInt32(0);
       if (!dataReader.IsDBNull(1)) dashboard.company_ID = dataReader.GetInt32(1);
       if (!dataReader.IsDBNull(2)) dashboard.filename = dataReader.GetString(2);
       if (!dataReader.IsDBNull(3)) dashboard.mode = dataReader.GetInt32(3);
       if (!dataReader.IsDBNull(4)) dashboard.mode1 = dataReader.GetInt32(4);
       if (!dataReader.IsDBNull(5)) dashboard.Description = dataReader.GetString(5);
       if (!dataReader.IsDBNull(6)) dashboard.nbreJours = dataReader.GetInt32(6);
       if (!dataReader.IsDBNull(7)) dashboard.nbreJours1 = dataReader.GetInt32(7);
       if (!dataReader.IsDBNull(8)) dashboard.url = dataReader.GetString(8);
       if (!dataReader.IsDBNull(9)) dashboard.user = dataReader.GetString(9);
       if (!dataReader.IsDBNull(10)) dashboard.password = dataReader.GetString(10);
       if (!dataReader.IsDBNull(11)) dashboard.logoID = dataReader.GetInt32(11);
       if (!dataReader.IsDBNull(12)) dashboard.logo = dataReader.GetString(12);
       if (!dataReader.IsDBNull(13)) dashboard.calendarNum = dataReader.GetInt32(13);
       if (!dataReader.IsDBNull(14)) dashboard.TVTKeyID = dataReader.GetString(14);
       if (!dataReader.IsDBNull(15)) dashboard.TVTKeyRoomListG = dataReader.GetString(15);
       if (!dataReader.IsDBNull(16)) dashboard.Flags1 = dataReader.GetInt32(16);
       if (!dataReader.IsDBNull(17)) dashboard.Flags2 = dataReader.GetInt32(17);
       if (!dataReader.IsDBNull(18)) dashboard.Param1 = dataReader.GetString(18);
       if (!dataReader.IsDBNull(19)) dashboard.Param2 = dataReader.GetString(19);
       if (!dataReader.IsDBNull(20)) dashboard.Param3 = dataReader.GetString(20);
       if (!dataReader.IsDBNull(21)) dashboard.Param4 = dataReader.GetString(21);
       if (!dataReader.IsDBNull(22)) dashboard.Param5 = dataReader.GetString(22);
       myTVTDashboard.Add(dashboard);
       }

    // These lines are reached only when reading finishes without an exception.
    dataReader.Close();
    dataReader.Dispose();

    }
  }
catch (Exception exc)
  {
   error = exc.Message;
   TVT.AjouteDebug(error);
  }
finally
  {
   if (myConnection!=null)
     {
      if (myConnection.State==ConnectionState.Open) myConnection.Close();
      myConnection.Dispose();
     }
  }
if (TVT.traceDuration) 
     {
      int sqlTime = (System.Environment.TickCount & Int32.MaxValue) - sqltime1;           
      TVT.AjouteDebug("getTVTDashboardList: duration of SQL: " +  sqlTime.ToString() + "ms");
     }


return myTVTDashboard;
}


/// <summary>
/// Saves a booking element of the given company. When idBElt is 0 the element goes to
/// TVTBookingEltAddCE with company_ID and nothing more happens here. Any other id updates the
/// bookingElt row whose Compteur matches. The update does not write company_ID, so an existing row
/// keeps its company.
/// </summary>
public void TVTBookingEltUpdateCE(TVTBookingElt user, int company_ID)
{
if (user.idBElt==0)
   {
   TVTBookingEltAddCE(user, company_ID);
   return;
   }

SqlCeConnection myConnection=null; 

int sqltime1 = System.Environment.TickCount & Int32.MaxValue;


try
  {
  myConnection = new SqlCeConnection(myConnectionString);
  if (myConnection!=null)
    {
    myConnection.Open();

     {
     String sql;
     // Numeric fields (mode, mode1, nbreJours, nbreJours1, logoID, calendarNum and the flags) go
     // into the text as quoted literals. The thirteen text fields are ? markers bound by position.
     sql = "UPDATE bookingElt SET bookingElt.[filename]=?";
 	 sql += ",bookingElt.[mode]='" + user.mode + "'";
 	 sql += ",bookingElt.[mode1]='" + user.mode1 + "'";
     sql += ",bookingElt.[Description]=?";
 	 sql += ",bookingElt.[nbreJours]='" + user.nbreJours + "'";
 	 sql += ",bookingElt.[nbreJours1]='" + user.nbreJours1 + "'";
     sql += ",bookingElt.[url]=?";
     sql += ",bookingElt.[user]=?";
     sql += ",bookingElt.[password]=?";
 	 sql += ",bookingElt.[logoID]='" + user.logoID + "'";
 	 sql += ",bookingElt.[logo]=?";
 	 sql += ",bookingElt.[calendarNum]='" + user.calendarNum + "'";
 	 sql += ",bookingElt.[TVTKeyID]=?";
 	 sql += ",bookingElt.[TVTKeyRoomListG]=?";
 	 sql += ",bookingElt.[Flags1]='" + user.Flags1 + "'";
 	 sql += ",bookingElt.[Flags2]='" + user.Flags2 + "'";
     sql += ",bookingElt.[Param1]=?";
     sql += ",bookingElt.[Param2]=?";
     sql += ",bookingElt.[Param3]=?";
     sql += ",bookingElt.[Param4]=?";
     sql += ",bookingElt.[Param5]=?";
     sql += " WHERE ((bookingElt.Compteur)=" + user.idBElt + ");";

// The logged statement shows the literals and the ? markers, not the bound values.
TVT.AjouteDebug("TVTBookingEltUpdate:" + sql);
    SqlCeCommand myCommand = new SqlCeCommand(sql);
    // The parameters are added in the exact order of the ? markers above: filename, Description,
    // url, user, password, logo, TVTKeyID, TVTKeyRoomListG, Param1 to Param5. A column added to
    // the SET list needs its parameter added at the same position here.
    myCommand.Parameters.Add("@filename", SqlDbType.NVarChar, 255).Value = user.filename;
    myCommand.Parameters.Add("@Description", SqlDbType.NVarChar,4000).Value = user.Description;
    myCommand.Parameters.Add("@url", SqlDbType.NVarChar, 255).Value = user.url;
    myCommand.Parameters.Add("@user", SqlDbType.NVarChar, 255).Value = user.user;
    myCommand.Parameters.Add("@password", SqlDbType.NVarChar, 255).Value = user.password;
    myCommand.Parameters.Add("@logo", SqlDbType.NVarChar, 255).Value = user.logo;
    myCommand.Parameters.Add("@TVTKeyID", SqlDbType.NVarChar, 255).Value = user.TVTKeyID;
    myCommand.Parameters.Add("@TVTKeyRoomListG", SqlDbType.NVarChar, 255).Value = user.TVTKeyRoomListG;
    myCommand.Parameters.Add("@Param1", SqlDbType.NVarChar,4000).Value = user.Param1;
    myCommand.Parameters.Add("@Param2", SqlDbType.NVarChar,4000).Value = user.Param2;
    myCommand.Parameters.Add("@Param3", SqlDbType.NVarChar,4000).Value = user.Param3;
    myCommand.Parameters.Add("@Param4", SqlDbType.NVarChar,4000).Value = user.Param4;
    myCommand.Parameters.Add("@Param5", SqlDbType.NVarChar,4000).Value = user.Param5;

    myCommand.Connection = myConnection;
    myCommand.ExecuteNonQuery();

    myCommand.Dispose();
    }
    }
  }
catch (Exception exc)
  {
   error = exc.Message;
   TVT.AjouteDebug("TVTBookingEltUpdate: error:" + error);	
  }
finally
  {
   if (myConnection!=null)
     {
      if (myConnection.State==ConnectionState.Open) myConnection.Close();
      myConnection.Dispose();
     }
  }
if (TVT.traceDuration) 
     {
      int sqlTime = (System.Environment.TickCount & Int32.MaxValue) - sqltime1;           
      TVT.AjouteDebug("TVTBookingEltUpdate: duration of SQL: " +  sqlTime.ToString() + "ms");
     }

}



/// <summary>
/// As TVTBookingDeleteSQL, on the caller's connection: the bookingElt row, then its buildings and their rooms.
/// </summary>
public void TVTBookingEltDelete1CE(ref SqlCeConnection myConnection, int id, int dirType)
{
// The caller owns the connection and must pass it already open. Nothing here catches exceptions,
// so a failed statement stops the remaining deletes and the exception reaches the caller. One @id
// parameter serves all three statements.
SqlCeCommand myCommand = new SqlCeCommand("DELETE FROM bookingElt WHERE (((bookingElt.Compteur)=@id));", myConnection);
myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
myCommand.ExecuteNonQuery();
// Rooms must be deleted before their Site rows, because this subquery finds them through
// Site.bookingElt. Deleting the Site rows first would leave those rooms behind.
myCommand.CommandText = "DELETE FROM Room WHERE Room.site IN (SELECT Site.compteur FROM Site WHERE Site.bookingElt=@id);";
myCommand.ExecuteNonQuery();
// The buildings are removed only after their rooms are gone.
myCommand.CommandText = "DELETE FROM Site WHERE (((Site.bookingElt)=@id));";
myCommand.ExecuteNonQuery();
myCommand.Dispose();
}

/// <summary>
/// Deletes a booking element, its buildings and their rooms on a new connection. The three deletes
/// run as separate statements with no transaction here, so a failure partway leaves the earlier
/// deletes done. The failure message is stored in error.
/// </summary>
public void TVTBookingEltDeleteCE(int id, int dirType)
{
SqlCeConnection myConnection=null; 
int sqltime1 = System.Environment.TickCount & Int32.MaxValue;

try
  {
  myConnection = new SqlCeConnection(myConnectionString);
  if (myConnection!=null)
    {
    myConnection.Open();

    TVTBookingEltDelete1CE(ref myConnection, id, dirType);
    }
  }
catch (Exception exc)
  {
   error = exc.Message;
  }
finally
  {
   if (myConnection!=null)
     {
      if (myConnection.State==ConnectionState.Open) myConnection.Close();
      myConnection.Dispose();
     }
  }
if (TVT.traceDuration) 
     {
      int sqlTime = (System.Environment.TickCount & Int32.MaxValue) - sqltime1;           
      TVT.AjouteDebug("TVTDashboardDelete: duration of SQL: " +  sqlTime.ToString() + "ms");
     }


return;
}


}
}
