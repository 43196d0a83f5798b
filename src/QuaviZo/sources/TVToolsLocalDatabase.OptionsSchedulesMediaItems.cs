/*
 * Saves and loads company and user option rows, works out which schedule applies to each day of a
 * span, and reads media item records. Each method picks its storage path from TVT.typeDB: 1 hands
 * off to the CE variant, 2 to the SQL variant, and any other value runs the OleDb code written
 * here. The sauve methods, modifieScheduleDemo and updateMediaItemsEncoded open
 * myConnectionString; the other database methods open myConnectionStringRead, and each closes and
 * disposes its connection in finally. chercheSemaine drives trouveSchedule and
 * readAllSElementOfSchedule over one shared open connection, and getMediaItem(ref reader) maps
 * rows for both media readers. Failures are caught rather than rethrown: the message goes to
 * this.error, the debug log or both, and the method returns whatever it held by then.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Drawing.Imaging;

namespace QuaviZo.sources
{
	public partial class TVToolsLocalDatabase
	{
		/// <summary>
		/// Writes the company's option set to mainOptions. When no row exists for company_ID it
		/// first creates one, then rewrites every option column in a single UPDATE. For typeDB 1
		/// and 2 it only delegates and returns. After a success this.error is null; after a failure
		/// it holds the message, which is also logged.
		/// </summary>
		public void sauveOptions(TVTOptionsEVW tvto, int company_ID)
		{
			switch (this.TVT.typeDB)
			{
				case 1:
					this.sauveOptionsCE(tvto, company_ID);
					return;
			
				case 2:
					this.sauveOptionsSQL(tvto, company_ID);
					return;
					
				default:
					break;
			}
			
			this.error = null;
			OleDbConnection myConnection = null;
			// Masking with Int32.MaxValue clears the sign bit, so the start tick is non-negative.
			// The elapsed time traced at the end is the masked tick at that point minus this
			// value.
			int ctick = (System.Environment.TickCount & Int32.MaxValue);
			try
			{
				myConnection = new OleDbConnection(this.myConnectionString);
				
				
				if (myConnection != null)
				{
					myConnection.Open();
					
					string mySelectQuery = "";
					mySelectQuery = "SELECT * FROM mainOptions WHERE ((mainOptions.company_ID)=" + company_ID + ");";
					
					OleDbCommand myCommand = new OleDbCommand(mySelectQuery);
					myCommand.Connection = myConnection;
					OleDbDataReader myReader;
					myReader = myCommand.ExecuteReader();
					// No row exists yet for this company, so one holding only company_ID is
					// inserted. Without it the UPDATE below would match no row and the options
					// would not be stored.
					if (myReader.Read() == false)
					{
						this.TVT.AjouteDebug("cannot find Options in mainOptions Table. ReCreate Options for this company");
						
						mySelectQuery = "INSERT INTO mainOptions([company_ID]) VALUES (";
						mySelectQuery = mySelectQuery + "'" + company_ID + "')" + ";";
						
						myCommand = new OleDbCommand(mySelectQuery);
						myCommand.Connection = myConnection;
						myCommand.ExecuteNonQuery();
						myCommand.Dispose();
					}
					
					// The reader stays open while the INSERT above runs and is closed here, before
					// the UPDATE.
					myReader.Close();
					myReader.Dispose();
					
					// The UPDATE text puts the bufVX values in as quoted literals, while
					// tvtoolsLocalDir, each bufSX and both memos use ? placeholders. With
					// optionsNumber 2 it reads tvtoolsLocalDir=?, [bufVX1]='..', [bufVX2]='..',
					// [bufSX1]=?, [bufSX2]=?, [bufMemo1]=?, [bufMemo2]=?.
					mySelectQuery = "UPDATE mainOptions SET ";
					mySelectQuery = mySelectQuery + "tvtoolsLocalDir=?,";
					int num = 0;
					for (num = 0; num < tvto.optionsNumber; num++)
					{
						mySelectQuery = mySelectQuery + " mainOptions.[bufVX" + (num + 1) + "]='" + tvto.bufVX[num] + "',";
					}
					for (num = 0; num < tvto.optionsNumber; num++)
					{
						mySelectQuery = mySelectQuery + " mainOptions.[bufSX" + (num + 1) + "]=?,";
					}
					mySelectQuery = mySelectQuery + " mainOptions.[bufMemo1]=?,mainOptions.[bufMemo2]=? WHERE ((mainOptions.company_ID)=" + company_ID + ");";
					
					// OleDb binds ? markers by position, not by name. The parameters must
					// therefore be added in exactly the placeholder order: tvtoolsLocalDir,
					// bufSX1..n, bufMemo1, bufMemo2. Reordering either the query or these Add
					// calls moves values into the wrong columns.
					myCommand = new OleDbCommand(mySelectQuery);
					myCommand.Parameters.Add("@tvtoolsLocalDir", OleDbType.Char, 50).Value = tvto.tvtoolsLocalDir;
					for (num = 0; num < tvto.optionsNumber; num++)
					{
						String txt = "@bufSX" + (num + 1);
						
						// A null bufSX entry is stored as an empty string rather than NULL.
						if (tvto.bufSX[num] == null)
						{
							myCommand.Parameters.Add(txt, OleDbType.Char, 255).Value = "";
						}
						else
						{
							myCommand.Parameters.Add(txt, OleDbType.Char, 255).Value = tvto.bufSX[num];
						}
					}
					// A non-empty memo parameter is sized to (Length + 1) * 2, so a 10-character
					// memo gets size 22. An empty or null memo is written as an empty string with
					// size 255.
					int longueur = 0;
					if (((tvto.bufMemo1 == null) || (tvto.bufMemo1 == "")))
					{

						myCommand.Parameters.Add("@bufMemo1", OleDbType.Char, 255).Value = "";
					}
					else
					{
						longueur = tvto.bufMemo1.Length;
	                    longueur += 1;
						myCommand.Parameters.Add("@bufMemo1", OleDbType.Char, longueur*2).Value = tvto.bufMemo1;
					}
					
					if (((tvto.bufMemo2 == null) || (tvto.bufMemo2 == "")))
					{
						myCommand.Parameters.Add("@bufMemo2", OleDbType.Char, 255).Value = "";
					}
					else
					{
						longueur = tvto.bufMemo2.Length;
	                    longueur += 1;
						myCommand.Parameters.Add("@bufMemo2", OleDbType.Char, longueur*2).Value = tvto.bufMemo2;
					}
					myCommand.Connection = myConnection;
					myCommand.ExecuteNonQuery();
					myCommand.Dispose();
				}
			}
			catch (Exception ex)
			{
				this.error = ex.Message;
				this.TVT.AjouteDebug(this.error.ToString());
			}
			finally
			{
				// Open can throw and leave the connection closed, so Close is called only when it
				// is open, and Dispose runs in every case.
				if (myConnection != null)
				{
					if (myConnection.State == System.Data.ConnectionState.Open)
					{
						myConnection.Close();
					}
					myConnection.Dispose();
				}
				
			}
			if (this.TVT.traceDuration)
			{
				int ctickF = (System.Environment.TickCount & Int32.MaxValue) - ctick;
				this.TVT.AjouteDebug("sauveOptions: duration of SQL: " + ctickF.ToString() + "ms");
			}
			
		}
		/// <summary>
		/// Loads the usersOptions row for userNum into a new TVTUserOptions. typeDB 1 and 2
		/// delegate. On the OleDb path this.ok is set to 1 only when a row was read completely
		/// through the bufSX/bufVX loop.
		/// </summary>
		public TVTUserOptions chargeUserOptions(int userNum)
		{
			int typeD = this.TVT.typeDB;
			switch (typeD)
			{
				case 1:
				{
					return this.chargeUserOptionsCE(userNum);
				}
				
				
				case 2:
				{
					return this.chargeUserOptionsSQL(userNum);
				}
				
				default:
				{
					TVTUserOptions tvto = null;        
					this.error = null;
					OleDbConnection myConnection = null;
					int ctick = (System.Environment.TickCount & Int32.MaxValue);
					try
					{
						myConnection = new OleDbConnection(this.myConnectionStringRead);
						
						
						if (myConnection != null)
						{
							myConnection.Open();
							
							string mySelectQuery = "SELECT * FROM usersOptions WHERE ((usersOptions.userNum)=" + userNum + ");";
							OleDbCommand myCommand = new OleDbCommand(mySelectQuery);
							myCommand.Connection = myConnection;
							
							OleDbDataReader myReader;
							// CloseConnection makes closing the reader also close the connection.
							// The finally block therefore normally finds the connection already
							// closed and only disposes it.
							myReader = myCommand.ExecuteReader(CommandBehavior.CloseConnection);
							
							if (myReader.Read() == true)
							{
								// The object is created only when a row exists, so a missing row
								// makes the method return null. An exception after this point
								// returns the object partly filled.
								tvto = new TVTUserOptions();
								int num = 0;
								
								
								// Slot num reads column bufSXn as text and column bufVXn through
								// myIntParse, with n = num + 1. A column missing from the table
								// makes the indexer throw, which ends the load through the outer
								// catch.
								for (num = 0; num < tvto.optionsNumber; num++)
								{
									string nom = "bufSX" + (num + 1);
									
									// A NULL column comes back as DBNull, whose ToString is an
									// empty string, so a NULL text option loads as an empty
									// string.
									if (myReader[nom] != null)
									{
										tvto.bufSX[num] = myReader[nom].ToString();
									}
									else
									{
										tvto.bufSX[num] = null;
									}
									
									nom = "bufVX" + (num + 1);
									if (myReader[nom] != null)
									{
										string svalue = myReader[nom].ToString();
										tvto.bufVX[num] = this.myIntParse(svalue);
									}
									else
									{
										tvto.bufVX[num] = 0;
									}
								}
								// The memo columns are read inside their own try, so a failure
								// here, for example a missing memo column, is ignored and this.ok
								// is still set. If reading bufMemo1 fails, bufMemo2 is not read.
								try
								{
									string nom;
									nom = "bufMemo1";
									if (myReader[nom] != null)
									{
										tvto.bufMemo1 = myReader[nom].ToString();
									}
									else
									{
										tvto.bufMemo1 = null;
									}
									nom = "bufMemo2";
									if (myReader[nom] != null)
									{
										tvto.bufMemo2 = myReader[nom].ToString();
									}
									else
									{
										tvto.bufMemo2 = null;
									}
								}
								catch
								{
								}
								
								this.ok = 1;
							}
							
						
							
							myReader.Close();
							myReader.Dispose();
						}
					}
					catch (Exception ex)
					{
						this.error = ex.Message;
						this.TVT.AjouteDebug(this.error.ToString());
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
					if (this.TVT.traceDuration)
					{
						int ctickF = (System.Environment.TickCount & Int32.MaxValue) - ctick;
						this.TVT.AjouteDebug("chargeUserOptions: duration of SQL: " + ctickF.ToString() + "ms");
					}
					
					return tvto;
				}
				
			}
		}
		/// <summary>
		/// Saves a user's options to usersOptions, inserting a row keyed by userNum when none
		/// exists. It then stamps exitDate on the Journal rows of machine BDDID with the current
		/// local time. On the OleDb path all four statements share one connection, so a failure in
		/// any step skips the remaining steps and is logged.
		/// </summary>
		public void sauveUserOptions(TVTUserOptions tvto, int userNum, int BDDID)
		{
			int typeD = this.TVT.typeDB;
			switch (typeD)
			{
				
				case 1:
				{
					this.sauveUserOptionsCE(tvto, userNum, BDDID);
					break;
				}
				
				
				
				case 2:
				{
					
					this.sauveUserOptionsSQL(tvto, userNum, BDDID);
					break;
				}
				
				
				default:
				{
					
					this.error = null;
					OleDbConnection myConnection = null;
					int ctick = (System.Environment.TickCount & Int32.MaxValue);
					try
					{
						myConnection = new OleDbConnection(this.myConnectionString);
						
						if (myConnection != null)
						{
							myConnection.Open();
							
							string mySelectQuery = "SELECT * FROM usersOptions WHERE ((usersOptions.userNum)=" + userNum + ");";
							OleDbCommand myCommand = new OleDbCommand(mySelectQuery);
							myCommand.Connection = myConnection;
							OleDbDataReader myReader;
							myReader = myCommand.ExecuteReader();
							// The reader is closed before the INSERT and UPDATE run on the same
							// connection.
							int trouve = 0;
							if (myReader.Read() == true)
							{
								trouve = 1;
							}
							myReader.Close();
							myReader.Dispose();
							
							if (trouve == 0)
							{
								mySelectQuery = "INSERT INTO usersOptions([userNum]) VALUES (";
								mySelectQuery = mySelectQuery + "'" + userNum + "')" + ";";
								
								myCommand = new OleDbCommand(mySelectQuery);
								myCommand.Connection = myConnection;
								myCommand.ExecuteNonQuery();
								myCommand.Dispose();
							}
							
							// Unlike the company UPDATE, this one has no tvtoolsLocalDir column
							// and interleaves bufSXn with bufVXn. Because the bufVX values are
							// literals, the ? placeholders still run bufSX1..n, bufMemo1,
							// bufMemo2, which is the order the parameters are added below.
							mySelectQuery = "UPDATE usersOptions SET";
							
							int num = 0;
							for (num = 0; num < tvto.optionsNumber; num++)
							{
								mySelectQuery = mySelectQuery + " usersOptions.[bufSX" + (num + 1) + "]=?,";
								mySelectQuery = mySelectQuery + " usersOptions.[bufVX" + (num + 1) + "]='" + tvto.bufVX[num] + "',";
							}
							
							mySelectQuery = mySelectQuery + " usersOptions.[bufMemo1]=?,usersOptions.[bufMemo2]=? WHERE ((usersOptions.userNum)=" + userNum + ");";
							
							myCommand = new OleDbCommand(mySelectQuery);
							
							for (num = 0; num < tvto.optionsNumber; num++)
							{
								String txt = "@bufSX" + (num + 1);
								
								if (tvto.bufSX[num] == null)
								{
									myCommand.Parameters.Add(txt, OleDbType.Char, 255).Value = "";
								}
								else
								{
									myCommand.Parameters.Add(txt, OleDbType.Char, 255).Value = tvto.bufSX[num];
								}
							}
							int longueur = 0;
							if (((tvto.bufMemo1 == null) || (tvto.bufMemo1 == "")))
							{
								myCommand.Parameters.Add("@bufMemo1", OleDbType.Char, 255).Value = "";
							}
							else
							{
								longueur = tvto.bufMemo1.Length;
		                        longueur += 1;
								myCommand.Parameters.Add("@bufMemo1", OleDbType.Char, longueur*2).Value = tvto.bufMemo1;
							}
							
							if (((tvto.bufMemo2 == null) || (tvto.bufMemo2 == "")))
							{
								myCommand.Parameters.Add("@bufMemo2", OleDbType.Char, 255).Value = "";
							}
							else
							{
								longueur = tvto.bufMemo2.Length;
		                        longueur += 1;
								myCommand.Parameters.Add("@bufMemo2", OleDbType.Char, longueur*2).Value = tvto.bufMemo2;
							}
							myCommand.Connection = myConnection;
							myCommand.ExecuteNonQuery();
							myCommand.Dispose();
							
							
							// The timestamp is written as a #yyyy-MM-dd HH:mm:ss# date literal.
							// Every Journal row whose IDMachine equals BDDID receives it, and no
							// matching row is not an error.
							string datel = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
							mySelectQuery = "UPDATE Journal SET";
							mySelectQuery = mySelectQuery + " Journal.[exitDate]=#" + datel + "#";
							mySelectQuery = mySelectQuery + " WHERE ((Journal.IDMachine)=" + BDDID.ToString() + ");";
							myCommand = new OleDbCommand(mySelectQuery);
							myCommand.Connection = myConnection;
							myCommand.ExecuteNonQuery();
							myCommand.Dispose();
						}
					}
					catch (Exception ex)
					{
						this.error = ex.Message;
						this.TVT.AjouteDebug(this.error.ToString());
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
					if (this.TVT.traceDuration)
					{
						int ctickF = (System.Environment.TickCount & Int32.MaxValue) - ctick;
						this.TVT.AjouteDebug("sauveUserOptions: duration of SQL: " + ctickF.ToString() + "ms");
					}
					
					break;
				}
			}
		}
		/// <summary>
		/// Returns one list entry per resolved day, with null where no schedule applies. Mode 0
		/// walks dayNumber real dates from debutJournee, mode 1 repeats the schedule dated
		/// 1900-01-01, and mode 2 walks the weekday slots dated 1900-02-01 to 1900-02-07. Any other
		/// mode, or a failure, returns the list as filled so far. An entry that repeats an earlier
		/// schedule gets STypeTrouve 4 and the earlier entry's index in TrouveCompteurS, and its
		/// elements are not loaded.
		/// </summary>
		public List<Schedule> chercheSemaine(DateTime debutJournee, int levelID, int dayNumber, int mode)
		{
			List<Schedule> listeS = new List<Schedule>();
			
			int typeD = this.TVT.typeDB;
			switch (typeD)
			{
				case 1:
				{
					return this.chercheSemaineCE(debutJournee, levelID, dayNumber, mode);
				}
				
				
				case 2:
				{
					return this.chercheSemaineSQL(debutJournee, levelID, dayNumber, mode);
				}
				
				
				default:
				{
					OleDbConnection myConnection = null;
					int ctick = (System.Environment.TickCount & Int32.MaxValue);
					try
					{
						myConnection = new OleDbConnection(this.myConnectionStringRead);
						
						if (myConnection != null)
						{
							myConnection.Open();
							switch (mode)
							{
								case 0:
								{
									int i = 0;
									for (i = 0; i < dayNumber; i++)
									{
										long curt = debutJournee.Ticks;
										
										// Advances i whole days in ticks, at 10,000,000 ticks per
										// second and 86,400 seconds per day. For i = 2 this adds
										// 1,728,000,000,000 ticks.
										curt = curt + (i * 86400L * 10000000L);
										DateTime curd = new DateTime(curt);
										
										int jourSemaine = (int)curd.DayOfWeek; // A partir de 0 dimanche a 6 samedi
										
										// Rebases DayOfWeek to Monday = 0 through Sunday = 6, the
										// numeroJour that trouveSchedule expects. Sunday (0)
										// becomes 6 and Wednesday (3) becomes 2.
										if (jourSemaine == 0)
										{
											jourSemaine = 6;
										}
										else
										{
											jourSemaine = jourSemaine - 1;
										}
										
										Schedule trouveS = this.trouveSchedule(ref myConnection, curd, jourSemaine, levelID);
										if (trouveS != null)
										{
											// Each day adds exactly one entry, so j is also the
											// day offset of the first day that resolved to the
											// same CompteurS. After a SDefaultSchedule redirect,
											// CompteurS is the target's id, so days redirected to
											// the same default also count as repeats. Only the
											// first occurrence has its elements read.
											int trouve = 0;
											if (listeS.Count > 0)
											{
												int j = 0;
												for (j = 0; j < listeS.Count; j++)
												{
													if (listeS[j] != null)
													{
														if (trouveS.CompteurS == listeS[j].CompteurS)
														{
															trouveS.STypeTrouve = 4;
															trouveS.TrouveCompteurS = j;
															trouve = 1;
															break;
														}
													}
												}
											}
											if (trouve == 0)
											{
												this.readAllSElementOfSchedule(ref myConnection, trouveS);
											}
											listeS.Add(trouveS);
										}
										else
										{
											
											// The null keeps list positions aligned with days, so
											// indices stored in TrouveCompteurS point at the right
											// entry.
											listeS.Add(null);
										}
									}
									break;
								}
								
								case 1:
								{
									// Mode 1 looks up only the schedule dated 1900-01-01. A
									// numeroJour of -2 skips trouveSchedule's weekday-type search,
									// but its SType 1 fallback still runs.
									DateTime curdate = new DateTime(1900, 1, 1);
									
									Schedule trouveCopyS = this.trouveSchedule(ref myConnection, curdate, -2, levelID);
									if (trouveCopyS != null)
									{
										this.readAllSElementOfSchedule(ref myConnection, trouveCopyS);
										listeS.Add(trouveCopyS);
										// Days 2..dayNumber get copies made by copySchedule that
										// point back at index 0. When no schedule is found, a
										// single null is added whatever dayNumber is.
										if (dayNumber > 1)
										{
											int i = 1;
											for (i = 1; i < dayNumber; i++)
											{
												Schedule copyCopyS = trouveCopyS.copySchedule();
												copyCopyS.STypeTrouve = 4;
												copyCopyS.TrouveCompteurS = 0;
												listeS.Add(copyCopyS);
											}
										}
									}
									else
									{
										listeS.Add(null);
									}
									
									break;
								}
								case 2:
								{
									
									int i = 0;
									
									
									// Maps debutJournee 1900-02-01..1900-02-07 to a starting slot
									// 0..6. Any other date leaves the starting slot at 0.
									int debut = 0;
									if (debutJournee == new DateTime(1900, 2, 1))
									{
										debut = 0;
									}
									if (debutJournee == new DateTime(1900, 2, 2))
									{
										debut = 1;
									}
									if (debutJournee == new DateTime(1900, 2, 3))
									{
										debut = 2;
									}
									if (debutJournee == new DateTime(1900, 2, 4))
					                                {
					                                        debut = 3;
					                                }
									if (debutJournee == new DateTime(1900, 2, 5))
									{
										debut = 4;
									}
									if (debutJournee == new DateTime(1900, 2, 6))
					                                {
					                                        debut = 5;
					                                }
									if (debutJournee == new DateTime(1900, 2, 7))
									{
										debut = 6;
									}
									
									for (i = 0; i < dayNumber; i++)
									{
										// Wraps around the seven slots. With debut = 5 and i = 3,
										// numjour = 8 % 7 = 1, so the date looked up is
										// 1900-02-02.
										int numjour = (debut + i) % 7;
										
										DateTime curdate = new DateTime(1900, 2, numjour + 1);
										
										// A numeroJour of -2 tries the exact slot date and then
										// the SType 1 fallback, without the weekday-type search.
										Schedule trouveJourS = this.trouveSchedule(ref myConnection, curdate, -2, levelID);
										if (trouveJourS != null)
										{
											int trouve = 0;
											if (listeS.Count > 0)
											{
												int j = 0;
												for (j = 0; j < listeS.Count; j++)
												{
													if (listeS[j] != null)
													{
														if (trouveJourS.CompteurS == listeS[j].CompteurS)
														{
															trouveJourS.STypeTrouve = 4;
															trouveJourS.TrouveCompteurS = j;
															trouve = 1;
															break;
														}
													}
												}
											}
											if (trouve == 0)
											{
												this.readAllSElementOfSchedule(ref myConnection, trouveJourS);
											}
											listeS.Add(trouveJourS);
										}
										else
										{
											listeS.Add(null);
										}
									}
									break;
								}
							}
						}
					}
					catch (Exception ex)
					{
						this.error = ex.Message;
						this.TVT.AjouteDebug("dans ChercheSemaine Error:" + this.error);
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
					if (this.TVT.traceDuration)
					{
						int ctickF = (System.Environment.TickCount & Int32.MaxValue) - ctick;
						this.TVT.AjouteDebug("chercheSemaine: duration of SQL: " + ctickF.ToString() + "ms");
					}
					break;
				}
				
			}
			
			
			return listeS;
		}
		/// <summary>
		/// Moves schedule id onto today's weekday slot by setting its SDay to 1900-02-n, where n
		/// runs from 1 for Monday to 7 for Sunday. On a Thursday (DayOfWeek 4) SDay becomes
		/// 1900-02-04. This uses the same slot dates as chercheSemaine mode 2 and
		/// trouveSiScheduleExiste.
		/// </summary>
		public void modifieScheduleDemo(int id)
		{
			int typeD = this.TVT.typeDB;
			switch (typeD)
			{
				
				case 1:
				{
					this.modifieScheduleDemoCE(id);
					break;
				}
				
				
				case 2:
				{
					this.modifieScheduleDemoSQL(id);
					break;
				}
				
				default:
				{

					OleDbConnection myConnection = null;
					int ctick = (System.Environment.TickCount & Int32.MaxValue);
					try
					{
						myConnection = new OleDbConnection(this.myConnectionString);
						
						if (myConnection != null)
						{
							myConnection.Open();
							
							string mySelectQuery;
							OleDbCommand myCommand;
							
							DateTime curd = DateTime.Now;
							int jourSemaine = (int)curd.DayOfWeek; // A partir de 0 dimanche a 6 samedi
							
							if (jourSemaine == 0)
							{
								jourSemaine = 7;
							}
							
							curd = new DateTime(1900, 2, jourSemaine);
							string d = curd.ToString("yyyy-MM-dd");
							
							mySelectQuery = "UPDATE Schedules SET";
							
							mySelectQuery = mySelectQuery + " Schedules.[SDay]=#" + d + "#";
							mySelectQuery = mySelectQuery + " WHERE ((Schedules.CompteurS)=" + id + ");";
							
							myCommand = new OleDbCommand(mySelectQuery);
							myCommand.Connection = myConnection;
							myCommand.ExecuteNonQuery();
							myCommand.Dispose();
						}
					}
					catch (Exception ex)
					{
						this.error = ex.Message;
						this.TVT.AjouteDebug("modifieScheduleDemo:" + this.error);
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
					if (this.TVT.traceDuration)
					{
						int ctickF = (System.Environment.TickCount & Int32.MaxValue) - ctick;
						this.TVT.AjouteDebug("modifieScheduleDemo: duration of SQL: " + ctickF.ToString() + "ms");
					}
					
					break;
				}
			}
			
		}
		
		/// <summary>
		/// Returns the CompteurS of a Schedules row dated at the slot for type and at levelID, or 0
		/// when none exists or the lookup fails, and can delete that schedule. Type 1 selects
		/// 1900-01-01 and types 10..16 select 1900-02-01..1900-02-07. Any other type keeps
		/// 1900-01-01.
		/// </summary>
		public int trouveSiScheduleExiste(int type, string curDate, int levelID, bool mustDelete)
		{
			DateTime dayC = new DateTime(1900, 1, 1);
			switch (type)
			{
				case 1:
				{
					dayC = new DateTime(1900, 1, 1);
					break;
				}
				
				case 10:
				{
					dayC = new DateTime(1900, 2, 1);
					break;
				}
				
				case 11:
				{
					dayC = new DateTime(1900, 2, 2);
					break;
				}
				
				case 12:
				{
					dayC = new DateTime(1900, 2, 3);
					break;
				}
				
				case 13:
				{
					dayC = new DateTime(1900, 2, 4);
					break;
				}
				
				case 14:
				{
					dayC = new DateTime(1900, 2, 5);
					break;
				}
				
				case 15:
				{
					dayC = new DateTime(1900, 2, 6);
					break;
				}
				
				case 16:
				{
					dayC = new DateTime(1900, 2, 7);
					break;
				}
			}
			
			
			int typeD = this.TVT.typeDB;
			switch (typeD)
			{
				case 1:
				{
					return this.trouveSiScheduleExisteCE(dayC, levelID, mustDelete);
				}
				
				
				
				case 2:
				{
					return this.trouveSiScheduleExisteSQL(dayC, levelID, mustDelete);
				}
				
				default:
				{
					int idFound = 0;
					OleDbConnection myConnection = null;
					try
					{
						myConnection = new OleDbConnection(this.myConnectionStringRead);
						
						if (myConnection != null)
						{
							myConnection.Open();
							
							string mySelectQuery;
							OleDbCommand myCommand;
							
							mySelectQuery = "SELECT TOP 1 Schedules.* FROM Schedules WHERE (((Schedules.SDay)=#" + dayC.ToString("yyyy-MM-dd") + "#) AND ((Schedules.SLevel)=" + levelID.ToString() +") );";
							myCommand = new OleDbCommand(mySelectQuery);
							myCommand.Connection = myConnection;
							OleDbDataReader myReader;
							myReader = myCommand.ExecuteReader();
							if (myReader.Read() == true)
							{
								Schedule curS = this.readSchedule(myReader);
								if (curS != null)
								{
									idFound = curS.CompteurS;
								}
							}
							
							
							myReader.Close();
							myReader.Dispose();
							
							// Deletion reuses the still-open connection and runs only after the
							// reader is closed; with idFound 0 nothing is deleted. If the delete
							// throws, idFound stays set, so a non-zero result does not prove the
							// delete happened.
							if (mustDelete)
							{
								if (idFound != 0)
								{
									this.detruitSchedule(ref myConnection, idFound);
								}
							}
							
						}
					}
					catch (Exception ex)
					{
						this.error = ex.Message;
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
					return idFound;
				}
			}
		}
		
		/// <summary>
		/// Resolves the schedule in force on curDate for levelID over the caller's open connection,
		/// which it neither opens nor closes. Up to three lookups run in order, each only if
		/// nothing is held yet. They are an exact SDay match, the newest schedule of SType 2 +
		/// numeroJour (skipped for -2), and the newest SType 1 schedule. On an exception the
		/// message goes to this.error and the value held at that point is returned.
		/// </summary>
		public Schedule trouveSchedule(ref OleDbConnection myConnection, DateTime curDate, int numeroJour, int levelID)
		{
			string mySelectQuery;
			Schedule foundS = null;
			try
			{
				
				string cD = curDate.ToString("yyyy-MM-dd");
				
				
				if (foundS == null)
				{
					mySelectQuery = "SELECT TOP 1 Schedules.* FROM Schedules WHERE (((Schedules.SDay)=#" + cD + "#) AND ((Schedules.SLevel)=" + levelID.ToString() +") ) ORDER BY Schedules.SDay DESC;";
					OleDbCommand myCommand = new OleDbCommand(mySelectQuery);
					myCommand.Connection = myConnection;
					OleDbDataReader myReader;
					myReader = myCommand.ExecuteReader();
					if (myReader.Read() == true)
					{
						foundS = this.readSchedule(myReader);
					}
					myReader.Close();
					myReader.Dispose();
					
					// A nonzero SDefaultSchedule redirects the exact-date row to another schedule
					// by its CompteurS. The target is returned with STypeTrouve 1 and with
					// TrouveCompteurS set to the redirecting row's id. If the target is missing,
					// the result becomes null and the later lookups take over.
					if ((foundS != null) && (foundS.SDefaultSchedule != 0))
					{
						int compteurS = foundS.CompteurS;
						
						mySelectQuery = "SELECT Schedules.* FROM Schedules WHERE (((Schedules.CompteurS)=" + foundS.SDefaultSchedule.ToString() + "));";
						myCommand = new OleDbCommand(mySelectQuery);
						myCommand.Connection = myConnection;
						myReader = myCommand.ExecuteReader();
						if (myReader.Read() == true)
						{
							foundS = this.readSchedule(myReader);
							foundS.STypeTrouve = 1;
							foundS.TrouveCompteurS = compteurS;
						}
						else
						{
							this.error = "DB ERROR (trouveScheduleCourant): cannot find schedule id:" + foundS.SDefaultSchedule.ToString() ;
							
							foundS = null;
						}
						myReader.Close();
						myReader.Dispose();
						
					}
				}
				if ((foundS == null) && numeroJour != -2)
				{
					// numeroJour 0..6 (Monday..Sunday) maps to SType 2..8, so Wednesday, with
					// numeroJour 2, searches SType 4.
					int n1 = 2 + numeroJour;
					
					mySelectQuery = "SELECT TOP 1 Schedules.* FROM Schedules WHERE (((Schedules.SDay)<=#" + cD + "#) AND ((Schedules.SType)=" + n1.ToString() + ")  AND ((Schedules.SLevel)=" + levelID.ToString() + "))ORDER BY Schedules.SDay DESC;";
					
					OleDbCommand myCommand = new OleDbCommand(mySelectQuery);
					myCommand.Connection = myConnection;
					OleDbDataReader myReader;
					myReader = myCommand.ExecuteReader();
					if (myReader.Read() == true)
					{
						foundS = this.readSchedule(myReader);
						if (foundS != null)
						{
							foundS.STypeTrouve = 2;
							//on controle si valid value...
							DateTime dt1 = new DateTime(1901, 1, 1);
							// An SDValid equal to 1901-01-01 means no end date; otherwise a
							// schedule whose SDValid is before curDate is dropped. Only the single
							// newest row is checked, so an expired newest row is not replaced by
							// an older row of the same type.
							if ((foundS.SDValid != dt1) && (foundS.SDValid < curDate))
							{
								foundS = null;
							}
						}
					}
					myReader.Close();
					myReader.Dispose();
				}
				
				
				if (foundS == null)
				{
					// Last lookup: the newest SType 1 schedule dated on or before curDate, marked
					// STypeTrouve 3 and put through the same SDValid check.
					mySelectQuery = "SELECT TOP 1 Schedules.* FROM Schedules WHERE (((Schedules.SDay)<=#" + cD + "#) AND ((Schedules.SType)=1)  AND ((Schedules.SLevel)=" + levelID.ToString() + "))ORDER BY Schedules.SDay DESC;";
					
					OleDbCommand myCommand = new OleDbCommand(mySelectQuery);
					myCommand.Connection = myConnection;
					OleDbDataReader myReader;
					myReader = myCommand.ExecuteReader();
					if (myReader.Read() == true)
					{
						foundS = this.readSchedule(myReader);
						if (foundS != null)
						{
							foundS.STypeTrouve = 3;
							//on controle si valid value...
							DateTime dt1 = new DateTime(1901, 1, 1);
							if ((foundS.SDValid != dt1) && (foundS.SDValid < curDate))
							{
								foundS = null;
							}
						}
					}
					myReader.Close();
					myReader.Dispose();
				}
			}
			catch (Exception ex)
			{
				this.error = ex.Message;
			}
			
			return foundS;
		}
		/// <summary>
		/// Sets the encoded value of the MediaItems row with this compteur to level. On the OleDb
		/// path a failure is only written to the debug log; this.error is not changed and no
		/// duration is traced.
		/// </summary>
		public void updateMediaItemsEncoded(int compteur, int level)
		{

			
			int typeD = this.TVT.typeDB;
			switch (typeD)
			{
				case 1:
				{
					
					this.updateMediaItemsEncodedCE(compteur, level);
					break;
				}
				
				
				case 2:
				{
					
					this.updateMediaItemsEncodedSQL(compteur, level);
					break;
				}
				
				default:
				{

					OleDbConnection myConnection = null;
					int ctick = (System.Environment.TickCount & Int32.MaxValue);
					try
					{
						myConnection = new OleDbConnection(this.myConnectionString);
						
						if (myConnection != null)
						{
							myConnection.Open();
							
							string mySelectQuery;
							OleDbCommand myCommand;
							
							// The level is written as a quoted text literal and compteur as a bare
							// number; no matching row is not an error.
							mySelectQuery = "UPDATE MediaItems SET MediaItems.[encoded]='" + level + "' WHERE ((MediaItems.[compteur])=" + compteur + ");";
							myCommand = new OleDbCommand(mySelectQuery);
							myCommand.Connection = myConnection;
							myCommand.ExecuteNonQuery();
							myCommand.Dispose();
						}
					}
					catch (Exception ex)
					{
						
						this.TVT.AjouteDebug("updateMediaItemsEncoded error: " + ex.Message);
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
					
					
					break;
				}
				
			}
			
			
			
			
			
		}
		/// <summary>
		/// Deletes the thumbnails that the service's getFullName names, so that they are made again:
		/// temp\<name>_<ext>.jpg (or <name>.jpg) of each media in VideosDir and its folders, the
		/// designs\temp\<name>_vign folders and the templates\temp\<name>.png files. The media, the
		/// IDs folders and the other files of the temp folders stay.
		/// </summary>
		public void resetThumbnails(string TVToolsDir, string VideosDir)
		{
			// One exception stops the whole pass and is only logged; thumbnails deleted before it
			// stay deleted.
			try
			{
				// The list holds VideosDir and every folder below it, so media at any depth are
				// covered. A missing VideosDir leaves the list empty and moves straight on to
				// designs and templates.
				List<string> dirs = new List<string>();
				if (System.IO.Directory.Exists(VideosDir))
				{
					dirs.Add(VideosDir);
					dirs.AddRange(System.IO.Directory.GetDirectories(VideosDir, "*", System.IO.SearchOption.AllDirectories));
				}
				foreach (string dir in dirs)
				{
					foreach (string file in System.IO.Directory.GetFiles(dir))
					{
						string name = System.IO.Path.GetFileName(file);
						int pos = name.LastIndexOf('.');
						// The thumbnail name is the file name with its last dot turned into an
						// underscore, plus .jpg. So movie.mp4 gives temp\movie_mp4.jpg, a.b.avi
						// gives temp\a.b_avi.jpg, and clip with no dot gives temp\clip.jpg.
						string vign = dir + "\\temp\\" + (pos != -1 ? name.Substring(0, pos) + "_" + name.Substring(pos + 1) : name) + ".jpg";
						if (this.TVT.isFileExist(vign))
						{
							System.IO.File.Delete(vign);
						}
					}
				}
				foreach (string sub in new[] { "designs", "templates" })
				{
					string dir = TVToolsDir + "\\" + sub;
					if (!System.IO.Directory.Exists(dir)) continue;
					// Only files directly inside designs and templates are looked at, and files
					// without an extension are skipped. For designs\show.xml the folder
					// designs\temp\show_vign is removed recursively; for templates\card.tpl the
					// file templates\temp\card.png is deleted.
					foreach (string file in System.IO.Directory.GetFiles(dir))
					{
						string name = System.IO.Path.GetFileName(file);
						int pos = name.LastIndexOf('.');
						if (pos == -1) continue;
						string vign = dir + "\\temp\\" + name.Substring(0, pos);
						if (sub == "designs")
						{
							this.TVT.deleteDirectory(vign + "_vign", true);
						}
						else if (this.TVT.isFileExist(vign + ".png"))
						{
							System.IO.File.Delete(vign + ".png");
						}
					}
				}
			}
			catch (Exception ex)
			{
				this.TVT.AjouteDebug("resetThumbnails error: " + ex.Message);
			}
		}
		
		/// <summary>
		/// Maps the reader's current row to a new MediaItems by column position, so it depends on
		/// the column order of MediaItems: 0 compteur, 1 type, 2 level, 3 name, and so on through
		/// 20 encoded; index 12 is not read. A NULL column leaves its field at the default, and
		/// change is set to false. The caller must already have called Read and keeps ownership of
		/// the reader.
		/// </summary>
		public MediaItems getMediaItem(ref OleDbDataReader myReader)
		{
			MediaItems currentM = new MediaItems();
			
			if (myReader.IsDBNull(0) == false)
			{
				currentM.compteur = myReader.GetInt32(0);
			}
			
			
			if (myReader.IsDBNull(1) == false)
			{
				currentM.type = myReader.GetInt32(1);
			}
			
			
			if (myReader.IsDBNull(2) == false)
			{
				currentM.level = myReader.GetInt32(2);
			}
			
			if (myReader.IsDBNull(3) == false)
			{
				currentM.name = myReader.GetString(3);
			}
			if (myReader.IsDBNull(4) == false)
			{
				currentM.dirType = myReader.GetInt32(4);
			}
			if (myReader.IsDBNull(5) == false)
			{
				currentM.title = myReader.GetString(5);
			}
			if (myReader.IsDBNull(6) == false)
			{
				currentM.description = myReader.GetString(6);
			}
			if (myReader.IsDBNull(7) == false)
			{
				currentM.subtype = myReader.GetString(7);
			}
			if (myReader.IsDBNull(8) == false)
			{
				currentM.sizex = myReader.GetInt32(8);
			}
			if (myReader.IsDBNull(9) == false)
			{
				currentM.sizey = myReader.GetInt32(9);
			}
			if (myReader.IsDBNull(10) == false)
			{
				currentM.lastModified = myReader.GetDateTime(10);
			}
			if (myReader.IsDBNull(11) == false)
			{
				currentM.company_ID = myReader.GetInt32(11);
			}
			if (myReader.IsDBNull(13) == false)
			{
				currentM.duration = myReader.GetInt32(13);
			}
			
			if (myReader.IsDBNull(14) == false)
			{
				currentM.paramSEI = myReader.GetString(14);
			}
			
			if (myReader.IsDBNull(15) == false)
			{
				currentM.condSEI = myReader.GetString(15);
			}
			if (myReader.IsDBNull(16) == false)
			{
				currentM.descriptionRTF = myReader.GetString(16);
			}
			if (myReader.IsDBNull(17) == false)
			{
				currentM._typeIDRens = myReader.GetInt32(17);
			}
			
			if (myReader.IsDBNull(18) == false)
			{
				currentM.realName = myReader.GetString(18);
			}
			if (myReader.IsDBNull(19) == false)
			{
				currentM.created = myReader.GetDateTime(19);
			}
			if (myReader.IsDBNull(20) == false)
			{
				currentM.encoded = myReader.GetInt32(20);
			}
			
			
			currentM.change = false;
			return currentM;
		}
		/// <summary>
		/// Returns the MediaItems rows of company_ID ordered by compteur, or all rows with no ORDER
		/// BY when company_ID is 0. The SQL variant is called with 0 and an empty string as extra
		/// arguments, and user is passed only to the CE and SQL variants. On failure the list holds
		/// the rows read so far and this.error holds the message.
		/// </summary>
		public List<MediaItems> getMediaItemsList(int company_ID, TVTUser user)
		{
			
			
			int typeD = this.TVT.typeDB;
			
			switch (typeD)
			{
				case 1:
				{
					return this.getMediaItemsListCE(company_ID, user);
				}
				
				
				case 2:
				{
					return this.getMediaItemsListSQL(company_ID, user, 0, "");
				}
				
				
				default:
				{
					
					
					List<MediaItems> listeMedia = new List<MediaItems>();
					OleDbConnection myConnection = null;
					int ctick = (System.Environment.TickCount & Int32.MaxValue);
					try
					{
						
						
						
						myConnection = new OleDbConnection(this.myConnectionStringRead);
						
						
						if (myConnection != null)
						{
							myConnection.Open();
							string mySelectQuery;
							
							if (company_ID != 0)
							{
								mySelectQuery = "SELECT * FROM MediaItems WHERE (((MediaItems.company_ID)=" + company_ID + "))ORDER BY MediaItems.compteur;";
							}
							else
							{
								mySelectQuery = "SELECT * FROM MediaItems;";
							}
							
							
							OleDbCommand myCommand = new OleDbCommand(mySelectQuery);
							myCommand.Connection = myConnection;
							OleDbDataReader myReader;
							myReader = myCommand.ExecuteReader();
							
							while (myReader.Read() == true)
							{
								MediaItems currentM = this.getMediaItem(ref myReader);
								
								
								listeMedia.Add(currentM);
								
							}
							
							myReader.Close();
							myReader.Dispose();
						}
					}
					catch (Exception ex)
					{
						this.error = ex.Message;
						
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
					if (this.TVT.traceDuration)
					{
						int ctickF = (System.Environment.TickCount & Int32.MaxValue) - ctick;
						this.TVT.AjouteDebug("getMediaItemsList: duration of SQL: " + ctickF.ToString() + "ms");
					}
					
					return listeMedia;
				}
			}
		}
		/// <summary>
		/// Reads the single MediaItems row whose compteur is numID through the positional row
		/// mapper. It returns null when no row matches or when the query fails, in which case
		/// this.error holds the message.
		/// </summary>
		public MediaItems getMediaItem(int numID)
		{
			
			int typeD = this.TVT.typeDB;
			switch (typeD)
			{
				case 1:
				{
					
					return this.getMediaItemCE(numID);
				}
				
				
				case 2:
				{
					
					return this.getMediaItemSQL(numID);
				}
				
				
				default:
				{
					MediaItems currentM = null;
					
					OleDbConnection myConnection = null;
					int ctick = (System.Environment.TickCount & Int32.MaxValue);
					try
					{
						myConnection = new OleDbConnection(this.myConnectionStringRead);
						
						
						if (myConnection != null)
						{
							myConnection.Open();
							string mySelectQuery;
							
							mySelectQuery = "SELECT * FROM MediaItems WHERE (((MediaItems.compteur)=" + numID + "));";
							
							
							OleDbCommand myCommand = new OleDbCommand(mySelectQuery);
							myCommand.Connection = myConnection;
							OleDbDataReader myReader;
							myReader = myCommand.ExecuteReader();
							
							if (myReader.Read() == true)
							{
								currentM = this.getMediaItem(ref myReader);
								
							}
							
							myReader.Close();
							myReader.Dispose();
						}
					}
					catch (Exception ex)
					{
						this.error = ex.Message;
						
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
					if (this.TVT.traceDuration)
					{
						int ctickF = (System.Environment.TickCount & Int32.MaxValue) - ctick;
						this.TVT.AjouteDebug("getMediaItem: duration of SQL: " + ctickF.ToString() + "ms");
					}
					
					return currentM;
				}
			}
		}
	}
}
