/*
 * Reads and writes a local SQL Server Compact database through SqlCeConnection. It matches,
 * registers and timestamps rows of the Serveurs table, lists and edits IPTVChannels rows, empties
 * groups of tables, and adds missing tables or columns. Every public method that does not take a
 * ref connection opens its own connection from myConnectionString (or myConnectionStringRead for
 * the channel list), runs its statements in sequence and closes it in finally, so calls share no
 * open state. Those methods catch exceptions and report them through the error field, the message
 * trace or TVT.AjouteDebug, so callers see a 0, false, partial list or unchanged row rather than
 * an exception. The ref-connection helpers expect an already open connection, and all of them
 * except createFieldCE let exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Data;
using System.Text;
using System.Globalization;

namespace QuaviZo.sources
{
	public partial class TVToolsLocalDatabase
	{
		/// <summary>
		/// Finds the Serveurs row whose Company and key1 both match, returns its compteur and
		/// stamps that row with the current time and myDatas. It returns 0 when nothing matches.
		/// dts receives the stamp, problem receives the row's Problem value when it parses, and
		/// message collects a step-by-step trace.
		/// </summary>
		public int findServeurCE(String key,String company,String myDatas,string url, ref String dts,ref int problem,ref String message)
		{
			int myid = 0;
			dts = "";
			SqlCeConnection myConnection = null;
			try
			{

				myConnection = new SqlCeConnection(myConnectionString);
				if (myConnection != null)
				{
					myConnection.Open();
					String myKey = "";
					String myCompany = "";
					String myProblem = "";
					Boolean doit = false;
					// Every row is read and compared in C#, so matching follows the string
					// comparisons below and not the SQL text.
					String myCommand = "SELECT * FROM Serveurs;";

					// The first pass runs only when url is non-empty. It compares against the
					// stored Company with "_" + url appended, so for Company "S1" and url "u" the
					// caller must pass "S1_u".
					if (url != "")
					{
						SqlCeCommand commande = new SqlCeCommand(myCommand);
						commande.Parameters.Add("@Name", SqlDbType.NVarChar).Value = company ?? "";
						commande.Connection = myConnection;
						SqlCeDataReader reader = commande.ExecuteReader();
						while (reader.Read())
						{
							myCompany = reader["Company"].ToString();
							myCompany = myCompany + "_" + url;

							String xx = reader["compteur"].ToString();
							// When the company matches but the key differs, the scan continues, so
							// a later row with the same company and the right key can still be
							// found.
							if (company == myCompany)
							{
								myKey = reader["key1"].ToString();
								message = message + "company Trouvée! company_url="+company+" sKey=" + myKey + " key=" + key + "\r\n";
								if (myKey == key)
								{
									message = message + "même key!!\r\n";
									doit = true;
									myid = 0;
									try
									{
										// If the parse throws, myid stays 0. The row still counts
										// as found (doit is true), but the UPDATE below is
										// skipped.
										myid = myIntParse(xx);
									}
									catch
									{
									}
									myProblem = reader["Problem"].ToString();
									// Both branches break, so the first row matching company and
									// key ends the scan. If Problem does not parse, problem keeps
									// the value the caller passed in.
									try
									{
										problem = Int32.Parse(myProblem);
										break;
									}
									catch
									{
										break;
									}
								}
								else
								{
									message = message + "not the same key!\r\n";
								}
							}
						}
						// The reader is closed before the next command runs on the same
						// connection.
						reader.Close();
						reader.Dispose();
					}

					// The second pass runs only when the first found no match or was skipped. Here
					// company is compared with the raw Company value, with no url suffix.
					if (!doit)
					{
						SqlCeCommand commande = new SqlCeCommand(myCommand);
						commande.Parameters.Add("@Name", SqlDbType.NVarChar).Value = company ?? "";
						commande.Connection = myConnection;
						SqlCeDataReader reader = commande.ExecuteReader();
						while (reader.Read())
						{
							myCompany = reader["Company"].ToString();
							String xx = reader["compteur"].ToString();
							if (company == myCompany)
							{
								myKey = reader["key1"].ToString();
								if (myKey == key)
								{
									message = message + "même key!!\r\n";
									doit = true;
									myid = 0;
									try
									{
										myid = myIntParse(xx);
									}
									catch
									{
									}
									myProblem = reader["Problem"].ToString();
									try
									{
										problem = Int32.Parse(myProblem);
										break;
									}
									catch
									{
                                        break;
									}
								}
								else
								{
									message = message + "not the same key!\r\n";
									message = message + "sKey=" + myKey + " key=" + key + "\r\n";
								}
							}
						}
						reader.Close();
						reader.Dispose();
					}


					// The row is written only when a nonzero compteur was parsed from the matched
					// row.
					if (myid != 0)
					{
						message = message + "ID=" + myid + "\r\n";
						DateTime MyDateTime = DateTime.Now;
						CultureInfo provider = new CultureInfo("fr-FR");
						// The stamp is day/month/year in fr-FR, a space, then ToShortTimeString in
						// the current culture. The same string goes into Last Connexion and back
						// to the caller in dts, and findServeur1CE later tests it for exact
						// equality.
						dts = MyDateTime.ToString("dd/MM/yyyy", provider) + " " + MyDateTime.ToShortTimeString();
						// Last Connexion is inlined as a quoted literal. URL is the single
						// positional ? and takes the parameter added below.
						myCommand = "UPDATE Serveurs SET Serveurs.[Last Connexion]='" + dts + "',Serveurs.[URL]=?";
						myCommand = myCommand + " WHERE ((Serveurs.compteur)=" + myid + ");";

						SqlCeCommand commande = new SqlCeCommand(myCommand);
						commande.Connection = myConnection;
						
						
						
						// Null or empty myDatas stores an empty string with a declared size of
						// 255.
						if (myDatas == null || myDatas == "")
						{
                            SqlCeParameter myParam1 = commande.Parameters.Add("@URL", SqlDbType.NVarChar, 255);
                            myParam1.Value = "";
						}
						else
						{
							Int32 i;
							i = myDatas.Length;
							i = i + 1;
                            // The declared size is (length + 1) * 2, so a 10-character value gets
                            // 22.
                            SqlCeParameter myParam1 = commande.Parameters.Add("@URL", SqlDbType.NVarChar, i * 2);
							myParam1.Value = myDatas;
						}

						commande.ExecuteNonQuery();
						commande.Dispose();
					}
					else
					{
						message = message + "ID=0!!!\r\n";
					}
					// A call that found no matching row returns 0 and adds a trace line saying so.
					if (!doit)
					{
						message = message + "doit=false!!!\r\n";
						myid = 0;
					}
				}
				else
				{
					message = message + "myConnection is null \r\n";
				}
			}

			catch (Exception ex)
			{
				// An exception raised after a match, for example during the UPDATE, still returns
				// the id found so far, and dts may already hold the new stamp.
				error = "findAndroid " + ex.Message;
				message = message + " exception: " + ex.Message;
			}
			finally
			{
				if (myConnection != null)
					if (myConnection.State == ConnectionState.Open)
						myConnection.Close();
			}

			return myid;
		}

		/// <summary>
		/// Reports whether the Serveurs row with compteur = ID still has Last Connexion exactly
		/// equal to dts, which is the string findServeurCE returned. name gets the row's Company
		/// only when the row exists. A missing row or an exception sets error and returns false.
		/// </summary>
		public Boolean findServeur1CE(Int32 ID, String dts, ref String dtsBase, ref String name)
		{
			Boolean doit = false;
			dtsBase = "";
			SqlCeConnection myConnection = null;
			try
			{

				myConnection = new SqlCeConnection(myConnectionString);
				if (myConnection != null)
				{
					myConnection.Open();
					String myCommand = "SELECT * FROM Serveurs WHERE ((Serveurs.compteur)=" + ID + ");";
					SqlCeCommand commande = new SqlCeCommand(myCommand);
					commande.Connection = myConnection;
					SqlCeDataReader reader = commande.ExecuteReader();
					if (reader.Read())
					{
						dtsBase = reader["Last Connexion"].ToString();
						// This is a plain string comparison, so any difference in format or time,
						// even of one minute, makes the result false.
						if (dtsBase == dts)
						{
							doit = true;
						}
						name = reader["Company"].ToString();
					}
					else
					{
						error = "findServeur1CE error cannot find id=" + ID;
					}
					reader.Close();
					reader.Dispose();
				}
			}

			catch (Exception ex)
			{
				error = "findServeur1CE " + ex.Message;
			}
			finally
			{
				if (myConnection != null)
					if (myConnection.State == ConnectionState.Open)
						myConnection.Close();
			}

			return doit;
		}

		/// <summary>
		/// Registers a server by Company name. If a row with that name exists, its key1 is replaced
		/// and Problem is reset to '0'. Otherwise a new row is inserted. Either way the row's
		/// compteur is returned, or 0 after an exception.
		/// </summary>
		public int findServeur2CE(String serveurName, String key)
		{
			int myid = 0;
			SqlCeConnection myConnection = null;
			try
			{

				myConnection = new SqlCeConnection(myConnectionString);
				if (myConnection != null)
				{
					myConnection.Open();
					Int32 i;
					String myName = "";
					String myCommand = "SELECT * FROM Serveurs;";
					SqlCeCommand commande = new SqlCeCommand(myCommand);
					commande.Connection = myConnection;
					Boolean doit = false;
					SqlCeDataReader reader = commande.ExecuteReader();
					while (reader.Read())
					{
						myName = reader["Company"].ToString();
						String xx = reader["compteur"].ToString();
						// myid is reset and re-parsed for every row, so after a break it holds the
						// compteur of the matching row.
						myid = 0;
						try
						{
							myid = myIntParse(xx);
						}
						catch
						{
						}
						
						if (serveurName == myName)
						{
							doit = true;
							break;
						}
					}
					reader.Close();
					reader.Dispose();
					if (doit)
					{
						// key1 is the single positional ?. Problem is written as the literal '0'.
						myCommand = "UPDATE Serveurs SET Serveurs.[key1]=?,Serveurs.[Problem]='0'";
						myCommand = myCommand + " WHERE ((Serveurs.compteur)=" + myid + ");";
						commande = new SqlCeCommand(myCommand);
						// A null or empty key is stored as an empty string with size 255.
						// Otherwise the size is (length + 1) * 2.
						if (key == null || key == "")
						{
                            SqlCeParameter myParam1 = commande.Parameters.Add("@key1", SqlDbType.NVarChar, 255);
                            myParam1.Value = "";
						}
						else
						{
							i = key.Length;
							i = i + 1;
                            SqlCeParameter myParam1 = commande.Parameters.Add("@key1", SqlDbType.NVarChar, i * 2);
							myParam1.Value = key;
						}
						commande.Connection = myConnection;
						commande.ExecuteNonQuery();
						commande.Dispose();
					}
					else
					{
						// The two ? placeholders are bound in the order the parameters are added:
						// Company first, then key1. Other columns take their table defaults.
						myCommand = "INSERT INTO Serveurs([Company],[key1]) VALUES (";

						myCommand = myCommand + "?,";
						myCommand = myCommand + "?);";
						commande = new SqlCeCommand(myCommand);
						if (serveurName == null || serveurName == "")
						{
                            SqlCeParameter myParam1 = commande.Parameters.Add("@Company", SqlDbType.NVarChar, 255);
                            myParam1.Value = "";
						}
						else
						{
							i = serveurName.Length;
							i = i + 1;
                            SqlCeParameter myParam1 = commande.Parameters.Add("@Company", SqlDbType.NVarChar, i * 2);
							myParam1.Value = serveurName;
						}
						if (key == null || key == "")
						{
                            SqlCeParameter myParam1 = commande.Parameters.Add("@key1", SqlDbType.NVarChar, 255);
                            myParam1.Value = "";
						}
						else
						{
							i = key.Length;
							i = i + 1;
                            SqlCeParameter myParam1 = commande.Parameters.Add("@key1", SqlDbType.NVarChar, i * 2);
							myParam1.Value = key;
						}

						commande.Connection = myConnection;
						commande.ExecuteNonQuery();
						// The same command, still on the same open connection, is reused to read
						// the identity generated by the INSERT, which becomes the returned
						// compteur.
						commande.CommandText = "Select @@Identity";
						myid = Convert.ToInt32(commande.ExecuteScalar());
						commande.Dispose();
					}
				}
			}

			catch (Exception ex)
			{
                error = "findServeur2CE " + ex.Message;
                myid = 0;
			}
			finally
			{
				if (myConnection != null)
					if (myConnection.State == ConnectionState.Open)
						myConnection.Close();
			}

			return myid;
		}

		/// <summary>
		/// Empties Journal and then JournalModif with two separate statements and no transaction.
		/// If the second fails, Journal stays emptied and the error goes to TVT.AjouteDebug.
		/// </summary>
		public void resetJournalModifCE()
		{
			SqlCeConnection myConnection = null;
            // Masking with Int32.MaxValue keeps the tick count non-negative. The logged duration
            // is the difference in milliseconds, so a start of 1000 and an end of 1250 gives
            // 250ms.
            int v_start = System.Environment.TickCount & Int32.MaxValue;
			try
			{
				myConnection = new SqlCeConnection(myConnectionString);
				if (myConnection != null)
				{
					myConnection.Open();

					String myCommand = "";

					myCommand = "DELETE FROM Journal;";
					SqlCeCommand commande = new SqlCeCommand(myCommand);
					commande.Connection = myConnection;
					commande.ExecuteNonQuery();
					commande.Dispose();

					myCommand = "DELETE FROM JournalModif;";

					commande = new SqlCeCommand(myCommand);
					commande.Connection = myConnection;
					commande.ExecuteNonQuery();
					commande.Dispose();

				}
			}
			catch (Exception ex)
			{
				TVT.AjouteDebug("resetJournalModif error: " + ex.Message);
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
			// The duration is logged whenever traceDuration is set, including after a caught
			// exception.
			if (TVT.traceDuration)
			{
                Int32 v_duration = (System.Environment.TickCount & Int32.MaxValue) - v_start;
				TVT.AjouteDebug("resetJournalModif: duration of SQL: " + v_duration.ToString() + "ms");
			}
		}

		/// <summary>
		/// Removes every row from Jobs. Errors are logged, not thrown.
		/// </summary>
		public void clearJobsCE()
		{
			SqlCeConnection myConnection = null;
			int v_start = System.Environment.TickCount & Int32.MaxValue;
			try
			{
				myConnection = new SqlCeConnection(myConnectionString);
				if (myConnection != null)
				{
					myConnection.Open();

					String myCommand = "";
					myCommand = "DELETE FROM Jobs;";
					SqlCeCommand commande = new SqlCeCommand(myCommand);
					commande.Connection = myConnection;
					commande.ExecuteNonQuery();
					commande.Dispose();

				}
			}
			catch (Exception ex)
			{
				TVT.AjouteDebug("clearJobs error: " + ex.Message);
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
			if (TVT.traceDuration)
			{
				Int32 v_duration = (System.Environment.TickCount & Int32.MaxValue) - v_start;
				TVT.AjouteDebug("clearJobs: duration of SQL: " + v_duration.ToString() + "ms");
			}
		}


		/// <summary>
		/// Deletes the rows with numId = id from RensDate, RensNum, RensString and RensMemo, in
		/// that order. A failure stops the remaining deletes, and the earlier ones stay applied.
		/// </summary>
		public void clearInfosIDCE(int id)
		{
			SqlCeConnection myConnection = null;
			int v_start = System.Environment.TickCount & Int32.MaxValue;
			try
			{
				myConnection = new SqlCeConnection(myConnectionString);
				if (myConnection != null)
				{
					myConnection.Open();

					String myCommand = "";
					//mediaDate
					myCommand = "DELETE FROM RensDate WHERE (((RensDate.numId)=" + id + "));";
					SqlCeCommand commande = new SqlCeCommand(myCommand);
					commande.Connection = myConnection;
					commande.ExecuteNonQuery();
					commande.Dispose();

					//mediaNum
					myCommand = "DELETE FROM RensNum WHERE (((RensNum.numId)=" + id + "));";
					commande = new SqlCeCommand(myCommand);
					commande.Connection = myConnection;
					commande.ExecuteNonQuery();
					commande.Dispose();

					//mediaString
					myCommand = "DELETE FROM RensString WHERE (((RensString.numId)=" + id + "));";
					commande = new SqlCeCommand(myCommand);
					commande.Connection = myConnection;
					commande.ExecuteNonQuery();
					commande.Dispose();

					//mediaMemo
					myCommand = "DELETE FROM RensMemo WHERE (((RensMemo.numId)=" + id + "));";
					commande = new SqlCeCommand(myCommand);
					commande.Connection = myConnection;
					commande.ExecuteNonQuery();
					commande.Dispose();
				}
			}
			catch (Exception ex)
			{
				TVT.AjouteDebug("clearJobs error: " + ex.Message);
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
			if (TVT.traceDuration)
			{
				Int32 v_duration = (System.Environment.TickCount & Int32.MaxValue) - v_start;
				TVT.AjouteDebug("clearJobs: duration of SQL: " + v_duration.ToString() + "ms");
			}
		}


		/// <summary>
		/// Returns every IPTVChannels row sorted by name, using the read connection string. After
		/// an exception, the list holds the rows read before the failure.
		/// </summary>
		public List<IPTVChannel> getIPTVChannelsListCE(Int32 company_ID)
		{
			List<IPTVChannel> myList = new List<IPTVChannel>();
			SqlCeConnection myConnection = null;
			try
			{
				myConnection = new SqlCeConnection( myConnectionStringRead);
				if (myConnection != null)
				{
					myConnection.Open();

                    String myCommand = "SELECT * FROM IPTVChannels ORDER BY IPTVChannels.name;";

					SqlCeCommand commande = new SqlCeCommand(myCommand);
					commande.Connection = myConnection;
					SqlCeDataReader reader = commande.ExecuteReader();
					while (reader.Read())
					{
                        IPTVChannel myItem = new IPTVChannel();
                        // Columns are read by ordinal through SELECT *: 0 is compteur, 1 is
                        // number, 2 is name and 3 is logo. A NULL column leaves that field at the
                        // IPTVChannel default.
                        if (!reader.IsDBNull(0))
                        {
                            myItem.compteur = reader.GetInt32(0);
                        }
                        
						if (!reader.IsDBNull(1))
						{
							myItem.number = reader.GetInt32(1);
						}
						if (!reader.IsDBNull(2))
						{
							myItem.name = reader.GetString(2);
						}
						if (!reader.IsDBNull(3))
						{
							myItem.logo = reader.GetString(3);
						}
						myList.Add(myItem);
					}
					reader.Close();
					reader.Dispose();
				}
			}
			catch (Exception ex)
			{
				error = ex.Message;
                TVT.AjouteDebug("getIPTVChannelsListCE: error:" + error);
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

			return myList;
		}

		/// <summary>
		/// Rewrites name, logo and number of the channel identified by user.compteur. Null name or
		/// logo becomes an empty string. Errors only set the error field.
		/// </summary>
		public void TVTIPTVChannelUpdateCE(IPTVChannel user)
		{
			SqlCeConnection myConnection = null;
			try
			{
				myConnection = new SqlCeConnection(myConnectionString);
				if (myConnection != null)
				{
					myConnection.Open();
                    String myCommand = "UPDATE IPTVChannels SET IPTVChannels.[name]=?,IPTVChannels.[logo]=?,";
                    // number is inlined as a quoted literal. name and logo fill the two ?
                    // placeholders in the order the parameters are added, each declared with size
                    // 50.
                    myCommand = myCommand + "IPTVChannels.[number]='" + user.number + "'";
					myCommand = myCommand + " WHERE ((IPTVChannels.compteur)=" + user.compteur + ");";
					// The full command text, with both ? placeholders still unfilled, is passed to
					// the debug trace.
					TVT.AjouteDebug("TVTIPTVChannelUpdate:" + myCommand);

					SqlCeCommand commande = new SqlCeCommand(myCommand);
                    SqlCeParameter myParam1 = commande.Parameters.Add("@name", SqlDbType.NVarChar, 50);
                    myParam1.Value = user.name ?? "";
					SqlCeParameter myParam2 = commande.Parameters.Add("@logo", SqlDbType.NVarChar, 50);
					myParam2.Value = user.logo ?? "";

					commande.Connection = myConnection;
					commande.ExecuteNonQuery();
					commande.Dispose();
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
					if (myConnection.State == ConnectionState.Open)
						myConnection.Close();
					myConnection.Dispose();
				}
			}
		}

		/// <summary>
		/// Runs a single DELETE on a connection the caller has already opened, and leaves that
		/// connection open. Exceptions propagate to the caller.
		/// </summary>
		public void TVTIPTVChannelDelete1CE(ref SqlCeConnection myConnection, int id)
		{
			String myCommand = "DELETE FROM IPTVChannels WHERE (((IPTVChannels.compteur)=" + id + "));";
			SqlCeCommand commande = new SqlCeCommand(myCommand);
			commande.Connection = myConnection;
			commande.ExecuteNonQuery();
			commande.Dispose();
		}

		/// <summary>
		/// Opens a connection only for the delete, so callers that already hold an open connection
		/// can call TVTIPTVChannelDelete1CE directly.
		/// </summary>
		public void TVTIPTVChannelDeleteCE(int id)
		{
			SqlCeConnection myConnection = null;
			try
			{

				myConnection = new SqlCeConnection(myConnectionString);
				if (myConnection != null)
				{
					myConnection.Open();
					TVTIPTVChannelDelete1CE(ref myConnection, id);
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
					if (myConnection.State == ConnectionState.Open)
						myConnection.Close();
					myConnection.Dispose();
				}
			}
		}

		/// <summary>
		/// Inserts user as a new channel and writes the generated identity back into user.compteur.
		/// If an exception occurs, compteur keeps its previous value.
		/// </summary>
		public void TVTIPTVChannelAddCE(IPTVChannel user)
		{
			SqlCeConnection myConnection = null;
			try
			{
				myConnection = new SqlCeConnection(myConnectionString);
				if (myConnection != null)
				{
					myConnection.Open();

                    String myCommand = "INSERT INTO IPTVChannels([name],[logo],[number]) VALUES (";
					myCommand = myCommand + "?,";
					myCommand = myCommand + "?,";
					myCommand = myCommand + "'" + user.number + "');";

					TVT.AjouteDebug("TVTIPTVChannelAdd:" + user.name);

					// A null name or logo is replaced with an empty string on the caller's own
					// object, not only in the parameter.
					if (user.name == null)
						user.name = "";
					if (user.logo == null)
						user.logo = "";

					SqlCeCommand commande = new SqlCeCommand(myCommand);
                    SqlCeParameter myParam1 = commande.Parameters.Add("@name", SqlDbType.NVarChar, 50);
                    myParam1.Value = user.name;
					SqlCeParameter myParam2 = commande.Parameters.Add("@logo", SqlDbType.NVarChar, 50);
					myParam2.Value = user.logo;

					commande.Connection = myConnection;
					commande.ExecuteNonQuery();
					// The identity query runs on the same command and connection, right after the
					// INSERT, so it returns the key of the row just added.
					myCommand = "Select @@Identity";
					commande.CommandText = myCommand;
					user.compteur = Convert.ToInt32(commande.ExecuteScalar());
					commande.Dispose();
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
				    if (myConnection.State == ConnectionState.Open)
						myConnection.Close();
					myConnection.Dispose();
				}
			}
		}

		/// <summary>
		/// reset databse tables
		/// </summary>
		public void resetDatabaseCE(int myCompanyID)
		{
			// Empties the media, Rens, schedule, user, journal and job tables completely, but
			// keeps the Companies and mainOptions rows whose id equals myCompanyID. Statements run
			// one at a time with no transaction, so the first failure leaves the earlier deletions
			// applied and skips the rest.
			SqlCeConnection myConnection = null;
			int v_start = System.Environment.TickCount & Int32.MaxValue;
			try
			{
				myConnection = new SqlCeConnection(myConnectionString );
				if (myConnection != null)
				{
					myConnection.Open();

					String myCommand = "";

					// MEDIAS
					myCommand = "DELETE FROM MediaItems;";
					SqlCeCommand commande = new SqlCeCommand(myCommand);
					commande.Connection = myConnection;
					commande.ExecuteNonQuery();
					commande.Dispose();

					// RENS
					myCommand = "DELETE FROM RensDate;";
					commande = new SqlCeCommand(myCommand);
					commande.Connection = myConnection;
					commande.ExecuteNonQuery();
					commande.Dispose();
					myCommand = "DELETE FROM RensNum;";
					commande = new SqlCeCommand(myCommand);
					commande.Connection = myConnection;
					commande.ExecuteNonQuery();
					commande.Dispose();
					myCommand = "DELETE FROM RensString;";
					commande = new SqlCeCommand(myCommand);
					commande.Connection = myConnection;
					commande.ExecuteNonQuery();
					commande.Dispose();
					myCommand = "DELETE FROM RensMemo;";
					commande = new SqlCeCommand(myCommand);
					commande.Connection = myConnection;
					commande.ExecuteNonQuery();
					commande.Dispose();

					// SCHEDULES
					myCommand = "DELETE FROM Schedules;";
					commande = new SqlCeCommand(myCommand);
					commande.Connection = myConnection;
					commande.ExecuteNonQuery();
					commande.Dispose();
					myCommand = "DELETE FROM ScheduleLevels;";
					commande = new SqlCeCommand(myCommand);
					commande.Connection = myConnection;
					commande.ExecuteNonQuery();
					commande.Dispose();
					myCommand = "DELETE FROM ScheduleGroups;";
					commande = new SqlCeCommand(myCommand);
					commande.Connection = myConnection;
					commande.ExecuteNonQuery();
					commande.Dispose();
					myCommand = "DELETE FROM ScheduleElements;";
					commande = new SqlCeCommand(myCommand);
					commande.Connection = myConnection;
					commande.ExecuteNonQuery();
					commande.Dispose();
					myCommand = "DELETE FROM ScheduleElementItems;";
					commande = new SqlCeCommand(myCommand);
					commande.Connection = myConnection;
					commande.ExecuteNonQuery();
					commande.Dispose();

					// COMPANIES
					myCommand = "DELETE FROM Companies WHERE ((Companies.companyID)<>" + myCompanyID + ");";
					commande = new SqlCeCommand(myCommand);
					commande.Connection = myConnection;
					commande.ExecuteNonQuery();
					commande.Dispose();

					// USERS
					myCommand = "DELETE FROM users;";
					commande = new SqlCeCommand(myCommand);
					commande.Connection = myConnection;
					commande.ExecuteNonQuery();
					commande.Dispose();
					myCommand = "DELETE  FROM usersLog;";
					commande = new SqlCeCommand(myCommand);
					commande.Connection = myConnection;
					commande.ExecuteNonQuery();
					commande.Dispose();
					myCommand = "DELETE FROM usersOptions;";
					commande = new SqlCeCommand(myCommand);
					commande.Connection = myConnection;
					commande.ExecuteNonQuery();
					commande.Dispose();

					// main OPTIONS
					myCommand = "DELETE FROM mainOptions WHERE ((mainOptions.company_ID)<>" + myCompanyID + ");";
					commande = new SqlCeCommand(myCommand);
					commande.Connection = myConnection;
					commande.ExecuteNonQuery();
					commande.Dispose();

					// TRAPS
					myCommand = "DELETE FROM Journal;";
					commande = new SqlCeCommand(myCommand);
					commande.Connection = myConnection;
					commande.ExecuteNonQuery();
					commande.Dispose();

					myCommand = "DELETE FROM JournalModif;";
					commande = new SqlCeCommand(myCommand);
					commande.Connection = myConnection;
					commande.ExecuteNonQuery();
					commande.Dispose();

					// JOBS
					myCommand = "DELETE FROM Jobs;";
					commande = new SqlCeCommand(myCommand);
					commande.Connection = myConnection;
					commande.ExecuteNonQuery();
					commande.Dispose();
				}
			}
			catch (Exception ex)
			{
				error = ex.Message;
				TVT.AjouteDebug("resetDatabaseCE: error:" + error);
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
			if (TVT.traceDuration)
			{
                Int32 v_duration = (System.Environment.TickCount & Int32.MaxValue) - v_start;
				TVT.AjouteDebug("resetDatabase: duration of SQL: " + v_duration.ToString() + "ms");
			}
		}

		//' General function to see if a table exists
		public bool DoesTableExistCE(ref SqlCeConnection myConnection, string tblName)
		{
			// The Tables schema takes restrictions as catalog, schema and table name. Leaving the
			// first two null means only the table name filters the result, and any returned row
			// means the table exists.
			bool Result;
			Result = false;
			string[] myArray = new string[3];
			myArray[2] = tblName;
			DataTable oTables = myConnection.GetSchema("Tables", myArray);
			if (oTables.Rows.Count == 0)
			{
				Result = false;
			}
			else
			{
				Result = true;
			}
			oTables.Dispose();

			return Result;
		}


		//' General function to see if a field exists
		public bool DoesFieldExistCE(ref SqlCeConnection myConnection, string tblName, string fldName)
		{
			// Fetches at most one row just to obtain the result columns. Columns.IndexOf returns
			// -1 when fldName is absent. The check also works on an empty table, because Fill adds
			// the columns from the result schema. A table that does not exist makes Fill throw.
			bool Result;
			Int32 i;
			DataTable oTable = new DataTable();
			String query = "Select TOP 1 * from " + tblName;
			SqlCeDataAdapter Adapter = new SqlCeDataAdapter(query, myConnection);
			Adapter.Fill(oTable);
			i = oTable.Columns.IndexOf(fldName);
			Result = false;
			if (i == -1)
			{
				Result = false;
			}
			else
			{
				Result = true;
			}
			oTable.Dispose();
			return Result;

		}

		//' General function to make certain a table exists
		public void createTableCE(ref SqlCeConnection myConnection, string tableName, String indexName)
		{
			// Creates the table with only an INTEGER identity primary key that starts at 1 and
			// steps by 1. Other columns are expected to be added afterwards through createFieldCE.
			if (DoesTableExistCE(ref myConnection, tableName) == false)
			{
				//'do create
				String myCommand = "CREATE TABLE " + tableName + " ([" + indexName + "] INTEGER IDENTITY(1,1) PRIMARY KEY);";

				SqlCeCommand commande = new SqlCeCommand(myCommand);
				commande.Connection = myConnection;
				commande.ExecuteNonQuery();
				commande.Dispose();
			}
		}

		//' General function to make certain a field exists
		public void createFieldCE(ref SqlCeConnection myConnection, string tableName, string fieldName, string fieldType)
		{

			try
			{
				// fieldType is appended verbatim as SQL. For example, table T, field F and type
				// "nvarchar(50)" give "ALTER TABLE T ADD [F] nvarchar(50);". Any exception,
				// including one for a missing table, is caught and written to error and the debug
				// trace.
				if (DoesFieldExistCE(ref myConnection, tableName, fieldName) == false)
				{
					//'do create
					String myCommand = "ALTER TABLE " + tableName + " ADD [" + fieldName + "] " + fieldType + ";";

					SqlCeCommand commande = new SqlCeCommand(myCommand);
					commande.Connection = myConnection;
					commande.ExecuteNonQuery();
					commande.Dispose();
				}

			}
			catch (Exception ex)
			{
				error = ex.Message;
                TVT.AjouteDebug(error);
			}
		}
	}
}
