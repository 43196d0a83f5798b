/*
 * Reads and writes four SQL Server tables (RoomTVToolsEventsRecur, ComputersStates,
 * EmergencyTimes, scheduledJobs) through ADO.NET. Every public method opens its own connection and
 * closes it in a finally block. Reads use myConnectionStringRead and writes use
 * myConnectionString, both shared fields of this partial class. No method throws: failures are
 * caught, usually logged through AjouteDebugSQL and copied into the shared error field, so callers
 * get an empty list, an unchanged object or a silent no-op. Inserts run "Select @@Identity" on the
 * same connection right after the INSERT and store the new key in the object's compteur, which the
 * update and delete paths then use as the row key.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using System.Web;

namespace QuaviZo.sources
{
	public partial class TVToolsLocalDatabase
	{
		//====================================================
		public void TVTRoomTVToolsEventRecurAddSQL(List<TVTRoomTVToolsEventRecurBDD> userl)
		{
			// Inserts each item of userl as one RoomTVToolsEventsRecur row over one shared
			// connection, in list order and without a transaction. If one insert throws, earlier
			// rows stay in the table, later items are skipped, and the message is left in error.
			SqlConnection myConnection = null;
			AjouteDebugSQL("TVTRoomTVToolsEventRecurAddSQL");
			// A null or empty list returns before any connection is opened, though the call is
			// still logged just above.
			if ((userl==null) || (userl.Count==0)) {return;}
			try
			{
				myConnection = new SqlConnection(myConnectionString);
				if (myConnection != null)
				{
					myConnection.Open();
					{
						string myQuery;
						SqlCommand myCommand;
						for (int i=0;i<userl.Count;i++) 
						{
							TVTRoomTVToolsEventRecurBDD user = userl[i];
							// The query text is the same for every item; only the six typed
							// parameters change, and a fresh command is built and disposed for
							// each item.
							myQuery  = "INSERT INTO RoomTVToolsEventsRecur([solId],[batId],[roomId],[eventId],[StartDate],[EndDate])";
							myQuery += " VALUES (@solId,@batId,@roomId,@eventId,@StartDate,@EndDate);";
							AjouteDebugSQL("TVTRoomTVToolsEventRecurAddSQL: myQuery="+myQuery);
							myCommand = new SqlCommand(myQuery);
							myCommand.Parameters.Add("@solId",SqlDbType.Int).Value = user.solId;
							myCommand.Parameters.Add("@batId",SqlDbType.Int).Value = user.batId;
							myCommand.Parameters.Add("@roomId",SqlDbType.Int).Value = user.roomId;
							myCommand.Parameters.Add("@eventId",SqlDbType.Int).Value = user.eventId;
							// StartDate and EndDate are sent as SqlDbType.DateTime, so a value
							// outside that SQL type's range makes ExecuteNonQuery throw and ends
							// the loop.
							myCommand.Parameters.Add("@StartDate",SqlDbType.DateTime).Value = user.StartDate;
							myCommand.Parameters.Add("@EndDate",SqlDbType.DateTime).Value = user.EndDate;
							myCommand.Connection = myConnection;
							myCommand.ExecuteNonQuery();
							myCommand.Dispose();
						}
					}
				}
			}
			catch (Exception e)
			{
				AjouteDebugSQL("TVTRoomTVToolsEventRecurAddSQL: error="+e.Message);
				error = e.Message;
			}
			finally
			{
				// The finally block runs after success or a caught failure, so the connection is
				// closed only if Open succeeded and is disposed in every case.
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
		
		// Mode: 0=tous les états, 1=un seul état selon son compteurC
		public List<TVTComputerState> getTVTComputerStatesSQL(int id,int mode)
		{
			// Returns ComputersStates rows. Mode 1 filters on compteurC equal to id; any other
			// mode, not just 0, returns the whole table and ignores id. The list is created before
			// the try, so on failure the rows read before the error are still returned.
			List<TVTComputerState> myListUsers = new List<TVTComputerState>();
			SqlConnection myConnection = null;
			try
			{
				myConnection = new SqlConnection(myConnectionStringRead);
				if (myConnection != null)
				{
					myConnection.Open();
					String myQuery = "";
					if (mode==1)
					{
						myQuery = "SELECT * FROM ComputersStates WHERE ComputersStates.compteurC=@id;";
					}
					else
					{
						myQuery = "SELECT * FROM ComputersStates;";
					}
					SqlCommand myCommand = new SqlCommand(myQuery);
					myCommand.Connection = myConnection;
					if (mode==1) {
						// The @id parameter is only added in mode 1, because the unfiltered query
						// has no placeholder for it.
						myCommand.Parameters.Add("@id",SqlDbType.Int).Value = id;
					}
					SqlDataReader myReader = myCommand.ExecuteReader();
					while (myReader.Read())
					{
						TVTComputerState user = new TVTComputerState();
						// Columns are read by position from SELECT *, so this mapping assumes the
						// column order compteur, compteurC, compteurEVW, state, stateDate. A NULL
						// column leaves that property as the new object had it.
						if (!myReader.IsDBNull(0)) {user.compteur = myReader.GetInt32(0);}
						if (!myReader.IsDBNull(1)) {user.compteurC = myReader.GetInt32(1);}
						if (!myReader.IsDBNull(2)) {user.compteurEVW = myReader.GetInt32(2);}
						if (!myReader.IsDBNull(3)) {user.state = myReader.GetInt32(3);}
						if (!myReader.IsDBNull(4)) {user.stateDate = myReader.GetDateTime(4);}
						myListUsers.Add(user);
					}
					myReader.Close();
					myReader.Dispose();
					myCommand.Dispose();
				}
			}
			catch (Exception e)
			{
				// Unlike the write methods, the message is logged here without a method prefix.
				error = e.Message;
				AjouteDebugSQL(error);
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
			return myListUsers;
		}

		//====================================================
		public void updateOrCreateTVTComputerStatesSQL(TVTComputerState user)
		{
			// compteur is the row key that TVTComputerStatedAddSQL fills in from @@Identity, so
			// zero marks an object not yet stored. Example: a new state with compteur 0 is
			// inserted and receives its key, and a second call with the same object then updates
			// that row.
			if (user.compteur!=0)
			{
				TVTComputerStateUpdateSQL(user);
				return;
			}
			TVTComputerStatedAddSQL(user);
			return;
		}
		
		//====================================================
		public void TVTComputerStateUpdateSQL(TVTComputerState user)
		{
			// Overwrites compteurC, compteurEVW, state and stateDate of the row whose Compteur
			// equals user.compteur. If no such row exists, the UPDATE affects nothing and no error
			// is recorded.
			SqlConnection myConnection = null;
			
			try
			{
				myConnection = new SqlConnection(myConnectionString);
				if (myConnection != null)
				{
					myConnection.Open();
					string myQuery = "UPDATE ComputersStates SET ComputersStates.[compteurC]=@compteurC,ComputersStates.[compteurEVW]=@compteurEVW,ComputersStates.[state]=@state,ComputersStates.[stateDate]=@maDate WHERE ((ComputersStates.Compteur)=@compteur);";
					AjouteDebugSQL("TVTComputerStateUpdateSQL:"+myQuery);
					SqlCommand myCommand = new SqlCommand(myQuery);
					myCommand.Parameters.Add("@compteurC",SqlDbType.Int).Value = user.compteurC;
					myCommand.Parameters.Add("@compteurEVW",SqlDbType.Int).Value = user.compteurEVW;
					myCommand.Parameters.Add("@state",SqlDbType.Int).Value = user.state;
					myCommand.Parameters.Add("@maDate",SqlDbType.DateTime).Value = user.stateDate;
					myCommand.Parameters.Add("@compteur",SqlDbType.Int).Value = user.compteur;
					myCommand.Connection = myConnection;
					myCommand.ExecuteNonQuery();
					myCommand.Dispose();
				}
			}
			catch (Exception e)
			{
				error = e.Message;
				AjouteDebugSQL("TVTComputerStateUpdateSQL: error:"+error);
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
		
		// Mode = 0=compteur, 1=compteurC
		public void TVTComputerStateDeleteSQL(int id,int mode)
		{
			// Deletes ComputersStates rows. Mode 1 removes every row whose compteurC equals id;
			// any other mode removes the single row whose compteur equals id. Failures are stored
			// in error but not written to the debug log.
			SqlConnection myConnection = null;
			try
			{
				myConnection = new SqlConnection(myConnectionString);
				if (myConnection != null)
				{
					myConnection.Open();
					string myQuery = "";
					if (mode==1)
					{
						myQuery = "DELETE FROM ComputersStates WHERE (((ComputersStates.compteurC)=@id));";
					}
					else
					{
						myQuery = "DELETE FROM ComputersStates WHERE (((ComputersStates.compteur)=@id));";
					}
					SqlCommand myCommand = new SqlCommand(myQuery);
					myCommand.Connection = myConnection;
					myCommand.Parameters.Add("@id",SqlDbType.Int).Value = id;
					myCommand.ExecuteNonQuery();
					myCommand.Dispose();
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
					{
						myConnection.Close();
					}
					myConnection.Dispose();
				}
			}
		}

		//====================================================
		public void TVTComputerStatedAddSQL(TVTComputerState user)
		{
			// Inserts a new ComputersStates row from user and writes the generated key back into
			// user.compteur. That write-back is what lets updateOrCreateTVTComputerStatesSQL send
			// the next call for the same object to the update path.
			SqlConnection myConnection = null;
			
			try
			{
				myConnection = new SqlConnection(myConnectionString);
				if (myConnection != null)
				{
					myConnection.Open();
					// compteur is not in the column list, so the database assigns it.
					string myQuery = "INSERT INTO ComputersStates([compteurC],[compteurEVW],[state],[stateDate]) VALUES (@compteurC,@compteurEVW,@state,@maDate);";
					SqlCommand myCommand = new SqlCommand(myQuery);
					myCommand.Parameters.Add("@compteurC",SqlDbType.Int).Value = user.compteurC;
					myCommand.Parameters.Add("@compteurEVW",SqlDbType.Int).Value = user.compteurEVW;
					myCommand.Parameters.Add("@state",SqlDbType.Int).Value = user.state;
					myCommand.Parameters.Add("@maDate",SqlDbType.DateTime).Value = user.stateDate;
					myCommand.Connection = myConnection;
					myCommand.ExecuteNonQuery();
					// The same command and open connection are reused for @@Identity, which
					// returns the last identity value created in that connection's session; a new
					// connection would not see this insert.
					myQuery = "Select @@Identity";
					myCommand.CommandText=myQuery;
					// @@Identity comes back as a numeric value boxed in object, hence
					// Convert.ToInt32 rather than a direct cast.
					user.compteur = Convert.ToInt32(myCommand.ExecuteScalar());
					myCommand.Dispose();
				}
			}
			catch (Exception e)
			{
				// Failures here are only logged; error is left unchanged, and user.compteur
				// changes only once the identity query has succeeded.
				AjouteDebugSQL("TVTComputerStateAddSql error="+e.Message);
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


		//=== TABLE: EmergencyTimes ===
		//====================================================
		// retourne la liste des EmergencyTimes de cette databaseID
		public List<EmergencyTimes> getEmergencyTimesListSQL(Int32 databaseID)
		{
			// Returns every EmergencyTimes row for one databaseID, in whatever order the server
			// returns them, since the query has no ORDER BY. An error yields the rows read so far.
			List<EmergencyTimes> myListUsers = new List<EmergencyTimes>();
			SqlConnection myConnection = null;
			try
			{
				myConnection = new SqlConnection(myConnectionStringRead);
				if (myConnection != null)
				{
					myConnection.Open();
					String myQuery = "SELECT * FROM EmergencyTimes WHERE ((EmergencyTimes.databaseID)=@databaseID);";
					SqlCommand myCommand = new SqlCommand(myQuery);
					myCommand.Connection = myConnection;
					myCommand.Parameters.Add("@databaseID",SqlDbType.Int).Value = databaseID;
					SqlDataReader myReader = myCommand.ExecuteReader();
					while (myReader.Read())
					{
						EmergencyTimes user = new EmergencyTimes();
						// Positions 0 to 8 map to compteur, databaseID, recordID, dtStart, dtEnd
						// and Param1 to Param4, so the table's column order must match. The Param
						// columns are read with GetString and so must be character columns.
						if (!myReader.IsDBNull(0)) {user.compteur = myReader.GetInt32(0);}
						if (!myReader.IsDBNull(1)) {user.databaseID = myReader.GetInt32(1);}
						if (!myReader.IsDBNull(2)) {user.recordID = myReader.GetInt32(2);}
						if (!myReader.IsDBNull(3)) {user.dtStart = myReader.GetDateTime(3);}
						if (!myReader.IsDBNull(4)) {user.dtEnd = myReader.GetDateTime(4);}
						if (!myReader.IsDBNull(5)) {user.Param1 = myReader.GetString(5);}
						if (!myReader.IsDBNull(6)) {user.Param2 = myReader.GetString(6);}
						if (!myReader.IsDBNull(7)) {user.Param3 = myReader.GetString(7);}
						if (!myReader.IsDBNull(8)) {user.Param4 = myReader.GetString(8);}
						myListUsers.Add(user);
					}
					myReader.Close();
					myReader.Dispose();
					myCommand.Dispose();
				}
			}
			catch (Exception e)
			{
				error = e.Message;
				AjouteDebugSQL("getEmergencyTimesListSQL: error:"+error);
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
			return myListUsers;
		}


		//====================================================
		// Update ou nouvel enregistrement selon databaseID et recordID
		public EmergencyTimes TVTEmergencyTimesUpdateSQL(EmergencyTimes user)
		{
			// Treats databaseID plus recordID as the logical key. It reads all matching rows,
			// keeps the first one's compteur and deletes any extra duplicates, then updates that
			// row or inserts a new one. The same user object is returned, with compteur set to the
			// existing or newly created key.
			SqlConnection myConnection = null;
			
			try
			{
				myConnection = new SqlConnection(myConnectionString);
				if (myConnection != null)
				{
					myConnection.Open();
					string myQuery = "SELECT * FROM EmergencyTimes WHERE ((EmergencyTimes.databaseID=@databaseID) AND (EmergencyTimes.recordID=@recordID));";
					SqlCommand myCommand = new SqlCommand(myQuery);
					myCommand.Connection = myConnection;
					myCommand.Parameters.Add("@databaseID",SqlDbType.Int).Value = user.databaseID;
					myCommand.Parameters.Add("@recordID",SqlDbType.Int).Value = user.recordID;
					SqlDataReader myReader = myCommand.ExecuteReader();
					// netNew stays true only when the SELECT returns no rows, and that sends
					// control to the INSERT branch below.
					bool netNew=true;
					bool first=true;
					List<Int32> myListDeleted = null;
					while (myReader.Read())
					{
						// Without an ORDER BY, which duplicate counts as first depends on the
						// server's row order. Example: rows with compteur 7, 9 and 12 returned in
						// that order keep 7 and queue 9 and 12 for deletion.
						if (first)
						{
							first = false;
							if (!myReader.IsDBNull(0)) {user.compteur = myReader.GetInt32(0);}
							netNew = false;
						}
						else
						{
							// Enregistrements superflus... suppression !
							Int32 compteur = 0;
							if (!myReader.IsDBNull(0)) {compteur = myReader.GetInt32(0);}
							if (myListDeleted==null) {myListDeleted = new List<Int32>();}
							// Rows whose key reads as NULL or zero are not queued, since the
							// DELETE matches by Compteur.
							if (compteur!=0) {myListDeleted.Add(compteur);}
						}
					}
					// The reader must be closed before the DELETE, UPDATE or INSERT below run on
					// this same connection, because a SqlConnection allows only one open reader at
					// a time unless multiple active result sets are enabled.
					myReader.Close();
					myReader.Dispose();
					myCommand.Dispose();
					// nettoyage des enregistrements db existants
					if (myListDeleted!=null)
					{
						for (int i=0;i<myListDeleted.Count;i++)
						{
							// Each extra row is deleted by its own key, one at a time and without
							// a transaction. A failure part way leaves some duplicates in place
							// and skips the update or insert.
							myQuery = "DELETE FROM EmergencyTimes WHERE (EmergencyTimes.Compteur=@compeur);";
							myCommand = new SqlCommand(myQuery);
							myCommand.Connection = myConnection;
							myCommand.Parameters.Add("@compeur",SqlDbType.Int).Value = myListDeleted[i];
							myCommand.ExecuteNonQuery();
							myCommand.Dispose();
						}
					}
					//--- Mise à jour ou nouveau ?
					if (!netNew)
					{
						// databaseID and recordID are not rewritten because the row was found by
						// them; only the two times and the four parameters change.
						myQuery = "UPDATE EmergencyTimes SET EmergencyTimes.[dtStart]=@dtStart,EmergencyTimes.[dtEnd]=@dtEnd,EmergencyTimes.[Param1]=@Param1,EmergencyTimes.[Param2]=@Param2,EmergencyTimes.[Param3]=@Param3,EmergencyTimes.[Param4]=@Param4 WHERE ((EmergencyTimes.Compteur)=@compteur);";
						AjouteDebugSQL("TVTEmergencyTimesUpdateSQL:"+myQuery);
						myCommand = new SqlCommand(myQuery);
						myCommand.Parameters.Add("@dtStart",SqlDbType.DateTime).Value = user.dtStart;
						myCommand.Parameters.Add("@dtEnd",SqlDbType.DateTime).Value = user.dtEnd;
						// Null strings become empty strings because a SqlParameter whose Value is
						// null counts as not supplied, and the command would fail. Size -1 sends
						// them as nvarchar(max).
						myCommand.Parameters.Add("@Param1",SqlDbType.NVarChar,-1).Value = user.Param1??"";
						myCommand.Parameters.Add("@Param2",SqlDbType.NVarChar,-1).Value = user.Param2??"";
						myCommand.Parameters.Add("@Param3",SqlDbType.NVarChar,-1).Value = user.Param3??"";
						myCommand.Parameters.Add("@Param4",SqlDbType.NVarChar,-1).Value = user.Param4??"";
						myCommand.Parameters.Add("@compteur",SqlDbType.Int).Value = user.compteur;
						myCommand.Connection = myConnection;
						myCommand.ExecuteNonQuery();
						myCommand.Dispose();
					}
					else
					{
						//--- NOUVEAU
						myQuery = "INSERT INTO EmergencyTimes([databaseID],[recordID],[dtStart],[dtEnd],[Param1],[Param2],[Param3],[Param4]) VALUES (@databaseID,@recordID,@dtStart,@dtEnd,@Param1,@Param2,@Param3,@Param4);";
						myCommand = new SqlCommand(myQuery);
						myCommand.Parameters.Add("@databaseID",SqlDbType.Int).Value = user.databaseID;
						myCommand.Parameters.Add("@recordID",SqlDbType.Int).Value = user.recordID;
						myCommand.Parameters.Add("@dtStart",SqlDbType.DateTime).Value = user.dtStart;
						myCommand.Parameters.Add("@dtEnd",SqlDbType.DateTime).Value = user.dtEnd;
						myCommand.Parameters.Add("@Param1",SqlDbType.NVarChar,-1).Value = user.Param1??"";
						myCommand.Parameters.Add("@Param2",SqlDbType.NVarChar,-1).Value = user.Param2??"";
						myCommand.Parameters.Add("@Param3",SqlDbType.NVarChar,-1).Value = user.Param3??"";
						myCommand.Parameters.Add("@Param4",SqlDbType.NVarChar,-1).Value = user.Param4??"";
						myCommand.Connection = myConnection;
						myCommand.ExecuteNonQuery();
						// As in the other inserts, @@Identity is read on the same connection, so
						// the new row's key lands in user.compteur before the object is returned.
						myQuery = "Select @@Identity";
						myCommand.CommandText=myQuery;
						user.compteur = Convert.ToInt32(myCommand.ExecuteScalar());
						myCommand.Dispose();
					}
				}
			}
			catch (Exception e)
			{
				// Errors are logged but not stored in error. The returned object may already carry
				// a compteur found by the SELECT even if a later write failed.
				AjouteDebugSQL("TVTEmergencyTimesUpdateSQL:"+e.Message);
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
			return user;
		}
		
		//====================================================
		public void TVTEmergencyTimesDelete1SQL(ref SqlConnection myConnection,EmergencyTimes user)
		{
			// Deletes every EmergencyTimes row with the given databaseID and recordID, duplicates
			// included, on a connection the caller has already opened. It has no try block, so
			// exceptions reach the caller, which also owns closing the connection.
			String myQuery = "DELETE FROM EmergencyTimes WHERE ((EmergencyTimes.databaseID=@databaseID) AND (EmergencyTimes.recordID=@recordID));";
			SqlCommand myCommand = new SqlCommand(myQuery);
			myCommand.Connection = myConnection;
			myCommand.Parameters.Add("@databaseID",SqlDbType.Int).Value = user.databaseID;
			myCommand.Parameters.Add("@recordID",SqlDbType.Int).Value = user.recordID;
			myCommand.ExecuteNonQuery();
			myCommand.Dispose();
		}
		
		//====================================================
		public void TVTEmergencyTimesDeleteSQL(EmergencyTimes user)
		{
			// Opens a write connection, delegates to TVTEmergencyTimesDelete1SQL and always
			// releases the connection. Failures are logged only, not stored in error.
			SqlConnection myConnection = null;
			
			try
			{
				myConnection = new SqlConnection(myConnectionString);
				if (myConnection != null)
				{
					myConnection.Open();
					TVTEmergencyTimesDelete1SQL(ref myConnection,user);
				}
			}
			catch (Exception e)
			{
				AjouteDebugSQL("TVTEmergencyTimesDeleteSQL:"+e.Message);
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


		//=== TABLE: ScheduledJobs ===
		//====================================================
		// retourne la liste des ScheduledJobs de cette company_ID
		public List<ScheduledJobs> getScheduledJobsListSQL(Int32 company_ID)
		{
			// Returns the scheduledJobs rows of one company, sorted by name in the query. Like the
			// other readers, it maps columns by position 0 to 15, so the table's column order must
			// match the assignments below.
			List<ScheduledJobs> myListUsers = new List<ScheduledJobs>();
			SqlConnection myConnection = null;
			try
			{
				myConnection = new SqlConnection(myConnectionStringRead);
				if (myConnection != null)
				{
					myConnection.Open();
					String myQuery = "SELECT * FROM scheduledJobs WHERE ((scheduledJobs.company_ID)=@company_ID) ORDER BY scheduledJobs.name;";
					SqlCommand myCommand = new SqlCommand(myQuery);
					myCommand.Connection = myConnection;
					myCommand.Parameters.Add("@company_ID",SqlDbType.Int).Value = company_ID;
					SqlDataReader myReader = myCommand.ExecuteReader();
					while (myReader.Read())
					{
						ScheduledJobs user = new ScheduledJobs();
						if (!myReader.IsDBNull(0)) {user.compteur =  myReader.GetInt32(0);}
						if (!myReader.IsDBNull(1)) {user.company_ID = myReader.GetInt32(1);}
						if (!myReader.IsDBNull(2)) {user.level = myReader.GetInt32(2);}
						if (!myReader.IsDBNull(3)) {user.name = myReader.GetString(3);}
						if (!myReader.IsDBNull(4)) {user.type = myReader.GetInt32(4);}
						if (!myReader.IsDBNull(5)) {user.recurType = myReader.GetInt32(5);}
						if (!myReader.IsDBNull(6)) {user.recurInterval = myReader.GetInt32(6);}
						// The write methods treat these four dates as nullable, so a NULL column
						// simply leaves the property unset.
						if (!myReader.IsDBNull(7)) {user.beginDate = myReader.GetDateTime(7);}
						if (!myReader.IsDBNull(8)) {user.endDate = myReader.GetDateTime(8);}
						if (!myReader.IsDBNull(9)) {user.jobDate = myReader.GetDateTime(9);}
						if (!myReader.IsDBNull(10)) {user.lastExecuted = myReader.GetDateTime(10);}
						if (!myReader.IsDBNull(11)) {user.Param1 = myReader.GetString(11);}
						if (!myReader.IsDBNull(12)) {user.Param2 = myReader.GetString(12);}
						if (!myReader.IsDBNull(13)) {user.Param3 = myReader.GetString(13);}
						if (!myReader.IsDBNull(14)) {user.Param4 = myReader.GetString(14);}
						if (!myReader.IsDBNull(15)) {user.Param5 = myReader.GetString(15);}
						myListUsers.Add(user);
					}
					myReader.Close();
					myReader.Dispose();
					myCommand.Dispose();
				}
			}
			catch (Exception e)
			{
				error = e.Message;
				// The log prefix reads getScheduledJobsListCE, so search for that text when
				// tracing this method's failures.
				AjouteDebugSQL("getScheduledJobsListCE: error:"+error);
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
			return myListUsers;
		}

		//====================================================
		public void ScheduledJobsUpdateSQL(ScheduledJobs user)
		{
			// Rewrites every editable column of the scheduledJobs row whose compteur equals
			// user.compteur. company_ID is not changed, and a missing row leaves the table
			// untouched without an error.
			SqlConnection myConnection = null;
			
			try
			{
				myConnection = new SqlConnection(myConnectionString);
				if (myConnection != null)
				{
					myConnection.Open();
					string myQuery;
					SqlCommand myCommand;
					//--- mise à jour
					DateTime maDate1;
					// Null dates are replaced with fixed fallbacks before sending, so the row
					// never receives NULL. beginDate, jobDate and lastExecuted fall back to the
					// same early date and endDate to a later one, so a job saved with no endDate
					// reads back with that later date set.
					if (user.beginDate!=null) {maDate1=user.beginDate.Value;} else {maDate1=new DateTime(2000,1,1);}
					DateTime maDate2;
					if (user.endDate!=null) {maDate2=user.endDate.Value;} else {maDate2=new DateTime(2040,1,1);}
					DateTime maDate3;
					if (user.jobDate!=null) {maDate3=user.jobDate.Value;} else {maDate3=new DateTime(2000,1,1);}
					DateTime maDate4;
					if (user.lastExecuted!=null) {maDate4=user.lastExecuted.Value;} else {maDate4=new DateTime(2000,1,1);}
					myQuery = "UPDATE scheduledJobs SET scheduledJobs.[name]=@name,scheduledJobs.[level]=@level,scheduledJobs.[type]=@type,scheduledJobs.[recurType]=@recurType,scheduledJobs.[recurInterval]=@recurInterval,scheduledJobs.[beginDate]=@maDate1,scheduledJobs.[endDate]=@maDate2,scheduledJobs.[jobDate]=@maDate3,scheduledJobs.[lastExecuted]=@maDate4,";
					myQuery += "scheduledJobs.[Param1]=@Param1,scheduledJobs.[Param2]=@Param2,scheduledJobs.[Param3]=@Param3,scheduledJobs.[Param4]=@Param4,scheduledJobs.[Param5]=@Param5 WHERE ((scheduledJobs.compteur)=@compteur);";
					myCommand = new SqlCommand(myQuery);
					myCommand.Parameters.Add("@name",SqlDbType.NVarChar,255).Value = user.name??"";
					myCommand.Parameters.Add("@level",SqlDbType.Int).Value = user.level;
					myCommand.Parameters.Add("@type",SqlDbType.Int).Value = user.type;
					myCommand.Parameters.Add("@recurType",SqlDbType.Int).Value = user.recurType;
					myCommand.Parameters.Add("@recurInterval",SqlDbType.Int).Value = user.recurInterval;
					myCommand.Parameters.Add("@maDate1",SqlDbType.DateTime).Value = maDate1;
					myCommand.Parameters.Add("@maDate2",SqlDbType.DateTime).Value = maDate2;
					myCommand.Parameters.Add("@maDate3",SqlDbType.DateTime).Value = maDate3;
					myCommand.Parameters.Add("@maDate4",SqlDbType.DateTime).Value = maDate4;
					// Null strings become empty, as with name, because a null parameter Value
					// counts as not supplied and the UPDATE would fail; size -1 means
					// nvarchar(max).
					myCommand.Parameters.Add("@Param1",SqlDbType.NVarChar,-1).Value = user.Param1 ?? "";
					myCommand.Parameters.Add("@Param2",SqlDbType.NVarChar,-1).Value = user.Param2 ?? "";
					myCommand.Parameters.Add("@Param3",SqlDbType.NVarChar,-1).Value = user.Param3 ?? "";
					myCommand.Parameters.Add("@Param4",SqlDbType.NVarChar,-1).Value = user.Param4 ?? "";
					myCommand.Parameters.Add("@Param5",SqlDbType.NVarChar,-1).Value = user.Param5 ?? "";
					myCommand.Parameters.Add("@compteur",SqlDbType.Int).Value = user.compteur;
					myCommand.Connection = myConnection;
					myCommand.ExecuteNonQuery();
					myCommand.Dispose();
				}
			}
			catch (Exception e)
			{
				error = e.Message;
				AjouteDebugSQL("ScheduledJobsUpdate: error: "+error);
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
		
		//====================================================
		// id=0: reset all
		public void ScheduledJobsDelete1SQL(ref SqlConnection myConnection,int id)
		{
			// With id 0 the statement has no WHERE clause and removes every scheduledJobs row for
			// all companies; any other id removes the one row with that Compteur. The caller
			// supplies an open connection and handles any exception.
			string myQuery;
			if (id==0)
			{
				myQuery = "DELETE FROM scheduledJobs;";
			}
			else
			{
				myQuery = "DELETE FROM scheduledJobs WHERE (((scheduledJobs.Compteur)=@id));";
			}
			SqlCommand myCommand = new SqlCommand(myQuery);
			myCommand.Connection = myConnection;
			// The parameter is only added when the query text contains @id.
			if (id!=0) {myCommand.Parameters.Add("@id",SqlDbType.Int).Value = id;}
			myCommand.ExecuteNonQuery();
			myCommand.Dispose();
		}
		
		//====================================================
		// id=0: reset all
		public void ScheduledJobsDeleteSQL(int id)
		{
			// Wraps ScheduledJobsDelete1SQL with its own connection, so ScheduledJobsDeleteSQL(0)
			// empties the whole table. Failures go into error without a log line.
			SqlConnection myConnection = null;
			try
			{
				myConnection = new SqlConnection(myConnectionString);
				if (myConnection != null)
				{
					myConnection.Open();
					ScheduledJobsDelete1SQL(ref myConnection,id);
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
					{
						myConnection.Close();
					}
					myConnection.Dispose();
				}
			}
		}

		//====================================================
		public void ScheduledJobsAddSQL(ScheduledJobs user, int company_ID)
		{
			// Inserts a job under the company_ID argument rather than user.company_ID. It applies
			// the same null-date fallbacks and empty-string defaults as ScheduledJobsUpdateSQL,
			// then stores the new key in user.compteur.
			SqlConnection myConnection = null;
			
			try
			{
				myConnection = new SqlConnection(myConnectionString);
				if (myConnection != null)
				{
					myConnection.Open();
					string myQuery;
					SqlCommand myCommand;
					DateTime maDate1;
					if (user.beginDate!=null) {maDate1=user.beginDate.Value;} else {maDate1=new DateTime(2000,1,1);}
					DateTime maDate2;
					if (user.endDate!=null) {maDate2=user.endDate.Value;} else {maDate2=new DateTime(2040,1,1);}
					DateTime maDate3;
					if (user.jobDate!=null) {maDate3=user.jobDate.Value;} else {maDate3=new DateTime(2000,1,1);}
					DateTime maDate4;
					if (user.lastExecuted!=null) {maDate4=user.lastExecuted.Value;} else {maDate4=new DateTime(2000,1,1);}
					myQuery = "INSERT INTO scheduledJobs([company_ID],[level],[name],[type],[recurType],[recurInterval],[beginDate],[endDate],[jobDate],[lastExecuted],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (@company_ID,@level,@name,@type,@recurType,@recurInterval,@maDate1,@maDate2,@maDate3,@maDate4,@Param1,@Param2,@Param3,@Param4,@Param5);";
					// Only the job name is logged, not the query text.
					AjouteDebugSQL("ScheduledJobsAdd:"+user.name);
					myCommand = new SqlCommand(myQuery);
					myCommand.Parameters.Add("@company_ID",SqlDbType.Int).Value = company_ID;
					myCommand.Parameters.Add("@level",SqlDbType.Int).Value = user.level;
					myCommand.Parameters.Add("@type",SqlDbType.Int).Value = user.type;
					myCommand.Parameters.Add("@recurType",SqlDbType.Int).Value = user.recurType;
					myCommand.Parameters.Add("@recurInterval",SqlDbType.Int).Value = user.recurInterval;
					myCommand.Parameters.Add("@maDate1",SqlDbType.DateTime).Value = maDate1;
					myCommand.Parameters.Add("@maDate2",SqlDbType.DateTime).Value = maDate2;
					myCommand.Parameters.Add("@maDate3",SqlDbType.DateTime).Value = maDate3;
					myCommand.Parameters.Add("@maDate4",SqlDbType.DateTime).Value = maDate4;
					// SqlClient binds parameters by name, so adding @name after the dates still
					// fills the name column.
					myCommand.Parameters.Add("@name",SqlDbType.NVarChar,255).Value = user.name??"";
					myCommand.Parameters.Add("@Param1",SqlDbType.NVarChar,-1).Value = user.Param1 ?? "";
					myCommand.Parameters.Add("@Param2",SqlDbType.NVarChar,-1).Value = user.Param2 ?? "";
					myCommand.Parameters.Add("@Param3",SqlDbType.NVarChar,-1).Value = user.Param3 ?? "";
					myCommand.Parameters.Add("@Param4",SqlDbType.NVarChar,-1).Value = user.Param4 ?? "";
					myCommand.Parameters.Add("@Param5",SqlDbType.NVarChar,-1).Value = user.Param5 ?? "";
					myCommand.Connection = myConnection;
					myCommand.ExecuteNonQuery();
					// @@Identity on the same connection yields the key just generated. On failure,
					// user.compteur keeps its old value and the message is kept in error.
					myQuery = "Select @@Identity";
					myCommand.CommandText=myQuery;
					user.compteur = Convert.ToInt32(myCommand.ExecuteScalar());
					myCommand.Dispose();
				}
			}
			catch (Exception e)
			{
				error = e.Message;
				AjouteDebugSQL("ScheduledJobsAdd: error: "+error);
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
	}
}
