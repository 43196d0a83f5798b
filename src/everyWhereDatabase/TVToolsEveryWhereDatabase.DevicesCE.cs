/*
 * Registers and looks up devices in the Computers table of a SQL Server Compact database, and
 * lists companies from the Companies table. findAndroidCE and findDeviceCE look a device up by
 * name and type. A found row is checked for a conflicting machine code, and its stored IP, MAC and
 * other fields are compared so the caller knows whether to rewrite them through mustSetIP. A
 * missing row is inserted only while the device count is below a limit read from the company key
 * via searchKey and extraitMatru. findPlayerPCCE loads one full row, updatePlayerPCCE renames and
 * reassigns one, and getCompaniesListEVWCE returns a company list. Every method returns at once
 * when the field ok is not 1, and failures are reported through the errorT text rather than
 * thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.Data.SqlServerCe;
using System.Data;
using QuaviZo;
using QuaviZo.sources;

namespace everyWhereDatabase
{
	public partial class TVToolsEveryWhereDatabase
	{

		/// <summary>
		/// Returns the device's counterID as text, or "0" when the device is refused or anything
		/// fails. A found row is checked and compared; a missing row leads to a count of type 2
		/// rows and possibly an insert.
		/// </summary>
		public string findAndroidCE(string name, string machineCode, string mac, int myCompanyID, string ipC, ref bool mustSetIP, ref string errorT)
		{
			int id = 0;
			SqlCeConnection myConnection = null;

			// An empty code becomes "Android", which the conflict check below accepts against any
			// stored code.
			if (machineCode == "") machineCode = "Android";
			int type = 2;

			if (ok != 1) { return id.ToString(); }
			// Default device limit. It is replaced by the number parsed from type1 when the
			// company key decodes, then raised to at least 2. For example, type1 "1" gives 1,
			// which becomes 2, while "10" gives 10; a parse failure keeps 2.
			int myAccountMax = 2;
			//read what key is inside the company level 1 and get the infos needed
			String key1 = searchKey(myCompanyID, ref errorT);
			if (key1 != "0")
			{
				string amount2 = "";
				String type1 = "";
				String startDate1 = "";
				String endDate1 = "";
				String callServer1 = "";
				String text1 = "";
				String extraInfo1 = "";
				// Only type1 is used from the decoded key; the other outputs are ignored here.
				bool izOk2 = extraitMatru(key1, ref amount2, ref type1, ref startDate1, ref endDate1, ref callServer1, ref text1, ref extraInfo1, ref errorT);
				if (izOk2)
				{
					try
					{
						myAccountMax = myIntParse(type1);
					}
					catch
					{
					}
				}
			}
			if (myAccountMax < 2) myAccountMax = 2;
			try
			{
				using (myConnection = new SqlCeConnection(myConnectionString))
				{
					if (myConnection != null)
					{
						myConnection.Open();

						// The type is the constant 2 written into the text; only the name goes
						// through the positional parameter.
						String query = "SELECT * FROM Computers WHERE (((Computers.PCName)=?) AND ((Computers.type)=" + type + "));";
				
						SqlCeCommand command = new SqlCeCommand(query);
						command.Connection = myConnection;
						command.Parameters.AddWithValue("@PCName", name);
						String machineCodeT = "";
						String SXXT = "";
						String SXXT1="";

						SqlCeDataReader myReader = command.ExecuteReader();
						if (myReader.Read())
						{
							try
							{
								// If a read here throws, errorT is set but processing continues
								// with whatever id was already parsed.
								id = myIntParse(myReader["counterID"].ToString());
								machineCodeT = myReader["machineCode"].ToString();
								SXXT = myReader["S4"].ToString();
								SXXT1 = myReader["S5"].ToString();
								myReader.Close();
								myReader.Dispose();
							}
							catch (Exception ee)
							{
								errorT = "findAndroid: error in Parse " + ee.Message;
							}

							// A device is refused only when both the incoming and stored codes are
							// real codes (neither is "Android") and they differ. For example,
							// "abc" against a stored "xyz" resets id to 0, while "Android" against
							// "xyz" is accepted.
							if (machineCode != "Android" && machineCode != machineCodeT && machineCodeT != "Android")
							{
								errorT = "findAndroid error: same device name, but not the same uniqueID in database. Cannot connect.";
								id = 0;
							}

							String ipDb = "";
							// The stored IP is field 4 of S4 as returned by getArgument; an empty
							// S4 with a non-empty ipC also asks for an update.
							if (SXXT != null && SXXT != "")
							{
								ipDb = getArgument(SXXT, 4);
								if (ipC != "" && ipDb != ipC)
								{
									//we will update the database with new IP
									mustSetIP = true;
								}
							}
							else
							if (ipC != "")
							{
								mustSetIP = true;
							}
							//MAC
							String macDB = getArgument(SXXT1, 1);
							// Unlike the IP check, this comparison is exact, so an empty incoming
							// mac against a stored MAC still sets mustSetIP.
							if (mac != macDB ) 
							{
								mustSetIP = true;		//new MAC address, must be updated in Database
							}

						}
						else
						{
							myReader.Close();
							myReader.Dispose();

							int countComputers = 0;
							// Counts every type 2 row in the table, with no filter on company.
							query = "SELECT Count(Computers.counterID) as amount FROM Computers WHERE ((Computers.type)=" + type + ");";
							try
							{
								command = new SqlCeCommand(query);
								command.Connection = myConnection;
								countComputers = Convert.ToInt32(command.ExecuteScalar());
								command.Dispose();
							}
							catch (Exception e)
							{
								errorT = " findAndroid error getting number of device in Computers " + e.Message;
							}
							// For example, with a limit of 2 and 2 existing rows, the insert is
							// skipped and id stays 0.
							if (countComputers >= myAccountMax)
							{
								errorT = " findAndroid error inserting Device: too many android devices! (" + countComputers + "/" + myAccountMax + ")";
							}
							else
							{
								mustSetIP = true;
								// Type and company ID are written as quoted literals; name and
								// machine code are bound in order to the two placeholders.
								query = "INSERT INTO Computers([PCName], [machineCode],[type],[company_ID]) VALUES (?, ?,'" + type + "','" + myCompanyID + "');";
								command = new SqlCeCommand(query);
								command.Parameters.Add("@PCName", SqlDbType.NVarChar, 50).Value = name;
								command.Parameters.Add("@machineCode", SqlDbType.NVarChar, 50).Value = machineCode;

								try
								{
									command.Connection = myConnection;
									command.ExecuteNonQuery();
									// @@Identity on the same connection returns the counterID
									// created by the insert just above.
									String a = "Select @@Identity";
									command.CommandText = a;
									id  = Convert.ToInt32(command.ExecuteScalar());
									command.Dispose();
								}
								catch (Exception e)
								{
									errorT = " findAndroid error inserting Device: must be already inserted with a different company or different machine code error=" + e.Message;
								}
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				errorT = "findAndroid " + e.Message;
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

			return id.ToString();
		}


		/// <summary>
		/// Generalises findAndroidCE to types 2, 4 and 5. It also reads the stored schedule (S1)
		/// and Level, and compares more S5 fields. The device limit counts all three types
		/// together.
		/// </summary>
		public string findDeviceCE(int type, string name, string machineCode, string mac, string ipLocal, string freeSpace, ref String scheduleLevel,int myCompanyID, string ipC, ref bool mustSetIP, ref int level, string vars0, string vars1, string vars2, ref string errorT)
		{
			int id = 0;
			SqlCeConnection myConnection = null;

			// Only types 2, 4 and 5 get a placeholder code; any other type keeps an empty code.
			if (machineCode == "")
			{
				switch (type)
				{
					case 2: machineCode = "Android"; break;
					case 4: machineCode = "Samsung"; break;
					case 5: machineCode = "HTML5"; break;
				}
			}
			if (ok != 1) { return id.ToString(); }
			int myAccountMax = 2;
			//read what key is inside the company level 1 and get the infos needed
			String key1 = searchKey(myCompanyID, ref errorT);
			if (key1 != "0")
			{
				string amount2 = "";
				String type1 = "";
				String startDate1 = "";
				String endDate1 = "";
				String callServer1 = "";
				String text1 = "";
				String extraInfo1 = "";
				bool izOk2 = extraitMatru(key1, ref amount2, ref type1, ref startDate1, ref endDate1, ref callServer1, ref text1, ref extraInfo1, ref errorT);
				if (izOk2)
				{
					try
					{
						myAccountMax = myIntParse(type1);
					}
					catch
					{
					}
				}
			}
			if (myAccountMax < 2) myAccountMax = 2;
			try
			{
				using (myConnection = new SqlCeConnection(myConnectionString))
				{
					if (myConnection != null)
					{
						myConnection.Open();

						String query = "SELECT * FROM Computers WHERE (((Computers.PCName)=?) AND ((Computers.type)=" + type + "));";

						SqlCeCommand command = new SqlCeCommand(query);
						command.Connection = myConnection;
						command.Parameters.AddWithValue("@PCName", name);
						String machineCodeT = "";
						String schedulerT="";
						String SXXT = "";
						String SXXT1 = "";
						SqlCeDataReader myReader = command.ExecuteReader();
						if (myReader.Read())
						{
							try
							{
								id = myIntParse(myReader["counterID"].ToString());
								machineCodeT = myReader["machineCode"].ToString();
								try
								{
									// Each optional column is read in its own try, so a read
									// failure leaves that value empty.
									schedulerT = myReader["S1"].ToString();
								}
								catch
								{
								}
								if (schedulerT == null) schedulerT = "";
								try
								{
									SXXT = myReader["S4"].ToString();
								}
								catch
								{
								}
								if (SXXT == null) SXXT = "";
								// Level is read outside a try; if Int32.Parse fails, the caller's
								// level is left as passed in.
								String levelT = myReader["Level"].ToString();
								try
								{
									level = Int32.Parse(levelT);
								}
								catch
								{
								}
								try
								{
									SXXT1 = myReader["S5"].ToString();
								}
								catch
								{
								}
								if (SXXT1 == null) SXXT1 = "";
								myReader.Close();
								myReader.Dispose();
							}
							catch (Exception ee)
							{
								errorT = "findDeviceCE: error in Parse " + ee.Message;
							}

							// Any of the three placeholder codes on either side skips the conflict
							// check; otherwise differing codes refuse the device.
							if (machineCode != "Samsung" && machineCode != "HTML5" && machineCode != "Android" && machineCode != machineCodeT && machineCodeT != "Android" && machineCodeT != "HTML5" && machineCodeT != "Samsung")
							{
								errorT = "findDeviceCE error: same device name, but not the same uniqueID in database. Cannot connect.";
								id = 0;
							}
							// errorT is shared with searchKey and extraitMatru, so text left there
							// by those calls also skips all comparisons and the S1 write below.
							if (errorT == null || errorT == "")
							{
								//IP
								String ipDb = "";
								if (SXXT != null && SXXT != "")
								{
									ipDb = getArgument(SXXT, 4);
									if (ipC != "" && ipDb != ipC)
									{
										//we will update the database with new IP
										mustSetIP = true;
									}
								}
								else
								if (ipC != "")
								{
									mustSetIP = true;
								}
								//MAC
								String macDB = getArgument(SXXT1, 1);
								// S5 fields as read here: 1 MAC, 2 free space, 3 local IP, 5 to 7
								// the free vars. An empty incoming value never triggers an update.
								if (mac != "" && mac != macDB) mustSetIP = true;
								//ipLocal
								String ipLocalDB = getArgument(SXXT1, 3);
								if (ipLocal != "" && ipLocalDB != ipLocal) mustSetIP = true;
								//freeSpace
								String freeDB = getArgument(SXXT1, 2);
								if (freeSpace != "" && freeSpace != freeDB) mustSetIP = true;
								//free vars
								freeDB = getArgument(SXXT1, 5);
								if (vars0 != "" && vars0 != freeDB) mustSetIP = true;
								freeDB = getArgument(SXXT1, 6);
								if (vars1 != "" && vars1 != freeDB) mustSetIP = true;
								freeDB = getArgument(SXXT1, 7);
								if (vars2 != "" && vars2 != freeDB) mustSetIP = true;

								// A stored schedule wins and is copied back to the caller; only an
								// empty stored S1 is filled from the caller's scheduleLevel.
								if (schedulerT != null && schedulerT != "")
								{
									if (schedulerT != scheduleLevel)
									{
										scheduleLevel = schedulerT;
									}
								}
								else
								{
									query = "UPDATE Computers SET [S1]=?";
									query = query + " WHERE (([counterID])=" + id + ");";
									command = new SqlCeCommand(query);
									command.Parameters.Add("@S1", SqlDbType.NVarChar, 255).Value = scheduleLevel;
									command.Connection = myConnection;
									command.ExecuteNonQuery();
									command.Dispose();
								}


							}
						}
						else
						{
							myReader.Close();
							myReader.Dispose();

							int countComputers = 0;
							// The limit applies to types 2, 4 and 5 together, whatever type was
							// requested.
							query = "SELECT Count(Computers.counterID) as amount FROM Computers WHERE ((Computers.type=2) OR (Computers.type=4) OR (Computers.type=5));";
							try
							{
								command = new SqlCeCommand(query);
								command.Connection = myConnection;
								countComputers = Convert.ToInt32(command.ExecuteScalar());
								command.Dispose();
							}
							catch (Exception e)
							{
								errorT = " findDeviceCE error getting number of device in Computers " + e.Message;
							}
							if (countComputers >= myAccountMax)
							{
								errorT = " findDeviceCE error inserting Device: too many android devices! (" + countComputers + "/" + myAccountMax + ")";
							}
							else
							{
								mustSetIP = true;
								// The new row also stores the caller's scheduleLevel in S1.
								query = "INSERT INTO Computers([PCName], [machineCode],[S1],[type],[company_ID]) VALUES (?, ?,?,'" + type + "','" + myCompanyID + "');";
								command = new SqlCeCommand(query);
								command.Parameters.Add("@PCName", SqlDbType.NVarChar, 50).Value = name;
								command.Parameters.Add("@machineCode", SqlDbType.NVarChar, 50).Value = machineCode;
								command.Parameters.Add("@S1", SqlDbType.NVarChar, 255).Value = scheduleLevel;

								try
								{
									command.Connection = myConnection;
									command.ExecuteNonQuery();
									String a = "Select @@Identity";
									command.CommandText = a;
									id = Convert.ToInt32(command.ExecuteScalar());
									command.Dispose();
								}
								catch (Exception e)
								{
									errorT = " findDeviceCE error inserting Device: must be already inserted with a different company or different machine code error=" + e.Message;
								}
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				errorT = "findDeviceCE " + e.Message;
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

			return id.ToString();
		}


		/// <summary>
		/// Loads the row matching both id and machineCode into a new t and returns its PCName, or
		/// "" when nothing matches or PCName is null.
		/// </summary>
		public string findPlayerPCCE(int id, string machineCode, ref QuaviZo.sources.TVToolsResponseComputersEVW t, ref String errorT)
		{
			string group = "";
			SqlCeConnection myConnection = null;

			if (ok != 1) { return group; }


			try
			{
				using (myConnection = new SqlCeConnection(myConnectionString))
				{
					if (myConnection != null)
					{
						myConnection.Open();
						string query = "SELECT * FROM Computers WHERE (((Computers.counterID)=" + id + ") AND ((Computers.machineCode)=?));";
						SqlCeCommand command = new SqlCeCommand(query);
						command.Connection = myConnection;
						command.Parameters.AddWithValue("@machineCode", machineCode);
						// With CloseConnection, closing the reader also closes the connection.
						SqlCeDataReader myReader = command.ExecuteReader(CommandBehavior.CloseConnection);
						if (myReader.Read())
						{
							t = new TVToolsResponseComputersEVW();
							// Columns are read by position, so the table's column order must match
							// 0 to 16 as mapped here; null columns keep t's defaults.
							if (!myReader.IsDBNull(0)) t.counterID = myReader.GetInt32(0);
							if (!myReader.IsDBNull(1))
							{
								t.PCName = myReader.GetString(1);
								group = t.PCName;
							}
							if (!myReader.IsDBNull(2)) t.machineCode = myReader.GetString(2);
							if (!myReader.IsDBNull(3)) t.type = myReader.GetInt32(3);
							if (!myReader.IsDBNull(4)) t.company_ID = myReader.GetInt32(4);
							if (!myReader.IsDBNull(5)) t.Description = myReader.GetString(5);
							if (!myReader.IsDBNull(6)) t.MaintenanceType = myReader.GetInt32(6);
							if (!myReader.IsDBNull(7)) t.MaintenanceLogin = myReader.GetString(7);
							if (!myReader.IsDBNull(8)) t.MaintenancePassword = myReader.GetString(8);
							if (!myReader.IsDBNull(9)) t.MaintenanceName = myReader.GetString(9);
							if (!myReader.IsDBNull(10)) t.S1 = myReader.GetString(10);
							if (!myReader.IsDBNull(11)) t.S2= myReader.GetString(11);
							if (!myReader.IsDBNull(12)) t.S3 = myReader.GetString(12);
							if (!myReader.IsDBNull(13)) t.S4 = myReader.GetString(13);
							if (!myReader.IsDBNull(14)) t.S5 = myReader.GetString(14);
							if (!myReader.IsDBNull(15)) t.S6 = myReader.GetString(15);
							if (!myReader.IsDBNull(16)) t.level = myReader.GetInt32(16);
						}
						else
						{
							errorT = "cannot find PlayerPC in Database2";
						}
						myReader.Close();
						myReader.Dispose();
					}
				}
			}
			catch (Exception e)
			{
				errorT = e.Message;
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
			return group;
		}
		/// <summary>
		/// Sets the row's name to the text before the first '¤' in nameComplet and moves it to
		/// myCompanyID. The return value is always "".
		/// </summary>
		public string updatePlayerPCCE(int id, string machineCode, string nameComplet, int myCompanyID, ref String errorT)
		{
			string group = "";
			SqlCeConnection myConnection = null;

			if (ok != 1) { return group; }
			String name;
			//cutName
			int index = nameComplet.IndexOf('¤');
			if (index != -1)
			{
				name = nameComplet.Substring(0, index);
			}
			else
			{
				name = nameComplet;
			}
			try
			{
				using (myConnection = new SqlCeConnection(myConnectionString))
				{
					if (myConnection != null)
					{
						myConnection.Open();
						String query = "UPDATE Computers SET PCName=? WHERE ((Computers.counterID)=" + id + ");";

						SqlCeCommand command = new SqlCeCommand(query);
						command.Connection = myConnection;
						command.Parameters.AddWithValue("@PCName", name);
						command.ExecuteNonQuery();
						command.Dispose();
						//update company
						query = "UPDATE Computers SET company_ID='" + myCompanyID + "' WHERE ((Computers.counterID)=" + id + ");";
						command = new SqlCeCommand(query);
						command.Connection = myConnection;
						command.ExecuteNonQuery();
						command.Dispose();
					}
				}
			}
			catch (Exception e)
			{
				errorT = e.Message;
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
			return group;
		}

		/// <summary>
		/// Reads all companies ordered by name and fills response from the row whose companyID
		/// matches.
		/// </summary>
		public TVToolsResponseGetCompaniesEVW getCompaniesListEVWCE(int companyID, ref string errorT)
		{
			SqlCeConnection myConnection = null;
			TVToolsResponseGetCompaniesEVW response = new TVToolsResponseGetCompaniesEVW();
			List<Int32> ids = new List<Int32>();
			List<Int32> master = new List<Int32>();
			List<String> accounts = new List<String>();
			if (ok != 1) { response.error = "error"; return response; }
			try
			{
				using (myConnection = new SqlCeConnection(myConnectionString))
				{
					if (myConnection != null)
					{
						myConnection.Open();
						//1° companies
						String query = "SELECT * FROM Companies ORDER BY Companies.Name;";
						SqlCeCommand command = new SqlCeCommand(query);
						command.Connection = myConnection;
						SqlCeDataReader myReader = command.ExecuteReader(CommandBehavior.CloseConnection);
						while (myReader.Read())
						{
							ids.Add(myIntParse(myReader["companyID"].ToString()));
							master.Add(myIntParse(myReader["master_companyID"].ToString()));
							accounts.Add(myReader["Name"].ToString());
						}
						myReader.Close();
						myReader.Dispose();
						int i = 0;
						// A company whose master is 0 gets the full list; any other hands its
						// index to getCompaniesList1 to fill the response lists.
						for (i = 0; i < ids.Count; i++)
						{
							if (ids[i] == companyID)
							{
								if (master[i] == 0)
								{
									response.id = ids;
									response.master = master;
									response.name = accounts;
									break;
								}
								else
								{
									//search the calling company
									getCompaniesList1(ref response.id, ref response.master, ref response.name, i, ids, master, accounts); 
									break;
								}

							}
						}
						// break leaves i below ids.Count, so i reaches Count only when no row
						// matched. For example, 3 companies and no match give i = 3.
						if (i >= ids.Count)
						{
							response.error = "cannot find master company";
						}

					}
				}
			}
			catch (Exception e)
			{
				response.error = e.Message;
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
			return response;
		}



	}
}
