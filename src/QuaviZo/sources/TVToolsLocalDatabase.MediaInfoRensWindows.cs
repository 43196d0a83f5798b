/*
 * Reads the pixel size and audio duration of media files through the MediaInfo library, and writes
 * edits of list definitions, list entries and field definitions to a database over OleDb. The
 * sauve methods pick a backend from TVT.typeDB. In the OleDb case they open one connection and
 * pass each change record to an effectueModifs method, which switches on Action: 0 updates, 1
 * inserts and reads the new key back, and 2 deletes. Field deletions and field type changes also
 * purge stored values through vireIDRensFieldWindow. Failures are kept in the shared error member
 * and logged through TVT.AjouteDebug.
 */
using System.Web.Services;
using System.Data;
using System.Data.SqlServerCe;
using System.Data.OleDb;
using System.Drawing;
using System.Xml.Serialization;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using System.Web.UI.WebControls;
using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
	//
	// pour les databases qui sont en local (donc sur l'appareil MOBILE
	// et qui sont effectuees par les applications mobiles te les autres PC clients
	//
	public partial class TVToolsLocalDatabase
	{
		/// <summary>
		/// Fills w and h with the width and height that MediaInfo reports for the file; both stay 0
		/// when the library check fails or when the first value does not parse.
		/// </summary>
		public void getMediaInfoSize(string name, out int w, out int h)
		{
			w = 0;
			h = 0;
			try
			{
                MediaInfoLib.MediaInfo MI = new MediaInfoLib.MediaInfo();
                String ToDisplay = MI.Option("Info_Version", "0.7.0.0;MediaInfoDLL_Example_CS;0.7.0.0");
                // When Option returns an empty string, the file is never opened and both outputs
                // keep their initial 0.
                if (ToDisplay.Length == 0)
                {
                    TVT.AjouteDebug("MediaInfo.Dll: this version of the DLL is not compatible");
                }
                else
                {
					bool isImage = false;
					string ext;
					// The text after the last dot is compared case-insensitively with the list, so
					// "scan.JPG" takes the image branch, while "clip.mp4" or a name with no dot
					// takes the video branch.
					int i = name.LastIndexOf('.');
					if (i != -1)
					{
						ext = name.Substring(i + 1);
						List<string> fileExtensions = new List<string>();
						fileExtensions.Add("tga");
						fileExtensions.Add("cr2");
						fileExtensions.Add("tif");
						fileExtensions.Add("jpeg");
						fileExtensions.Add("jpg");
						fileExtensions.Add("png");
						fileExtensions.Add("bmp");
						fileExtensions.Add("doc");
						fileExtensions.Add("docx");
						fileExtensions.Add("txt");
						fileExtensions.Add("pdf");
						fileExtensions.Add("psd");
						fileExtensions.Add("gif");
						fileExtensions.Add("tiff");
						fileExtensions.Add("swf");
						fileExtensions.Add("fla");
						fileExtensions.Add("xls");
						fileExtensions.Add("xlsx");
						fileExtensions.Add("xlsm");
						fileExtensions.Add("xlsmx");
						fileExtensions.Add("indd");
						fileExtensions.Add("eps");
						fileExtensions.Add("ai");
						fileExtensions.Add("exe");
						fileExtensions.Add("dmg");
						fileExtensions.Add("aep");
						fileExtensions.Add("prproj");
						fileExtensions.Add("etc");
						for (int j = 0; j < fileExtensions.Count; j++)
						{
							if (ext.Equals(fileExtensions[j], StringComparison.InvariantCultureIgnoreCase))
							{
								isImage = true;
								break;
							}
						}
					}
					string pathName;
					// convert le path to the short format
					StringBuilder shortPath = new StringBuilder(255);
					GetShortPathName(name, shortPath, shortPath.Capacity);
					pathName=shortPath.ToString();
					// If the short form comes back empty, the original name is opened instead.
					if (pathName.Length == 0) pathName = name;
					MI.Open(pathName);
					string s1 = "";
					string s2 = "";
					// Extensions in the list read both values from the first image stream; all
					// other files read them from the first video stream.
					if (isImage)
					{
						s1 = MI.Get(MediaInfoLib.StreamKind.Image, 0, 32);
						s2 = MI.Get(MediaInfoLib.StreamKind.Image, 0, 34);
					}
					else
					{
						s1 = MI.Get(MediaInfoLib.StreamKind.Video, 0, 86);
						s2 = MI.Get(MediaInfoLib.StreamKind.Video, 0, 90);
					}
					// The unit word and all spaces are stripped so that Int32.Parse sees bare
					// digits; for example, "1 920 pixels" becomes "1920" and then 1920.
					if (s1.Contains("pixels"))
					{
						s1 = s1.Replace("pixels", "");
					}
					if (s2.Contains("pixels"))
					{
						s2 = s2.Replace("pixels", "");
					}
					if (s1.Contains(" "))
					{
						s1 = s1.Replace(" ", "");
					}
					if (s2.Contains(" "))
					{
						s2 = s2.Replace(" ", "");
					}
					MI.Close();
					// A parse failure jumps to the catch. If s1 fails, both outputs stay 0; if
					// only s2 fails, w keeps its value and h stays 0. The message is also kept in
					// error.
					w = Int32.Parse(s1);
					h = Int32.Parse(s2);
                }
			}
			catch (Exception Ex)
			{
				error = Ex.Message;
				TVT.AjouteDebug("getMediaInfoSiz ERROR:" + error);
			}
		}

		/// <summary>
		/// Returns the duration of the first audio stream in whole milliseconds, or 0 when the
		/// library check fails, the value is empty, or any part of it is missing or fails to parse.
		/// </summary>
		public int getMediaInfoDuration(string name)
		{
			int duration = 0;
			try
			{
                MediaInfoLib.MediaInfo MI = new MediaInfoLib.MediaInfo();
                String ToDisplay = MI.Option("Info_Version", "0.7.0.0;MediaInfoDLL_Example_CS;0.7.0.0");
                if (ToDisplay.Length == 0)
                {
                    TVT.AjouteDebug("MediaInfo.Dll: this version of the DLL is not compatible");
                }
                else
                {
                    MI.Open(name);
					string s1 = MI.Get(MediaInfoLib.StreamKind.Audio, 0,61);
					// Parse errors are swallowed here so that MI.Close still runs and the method
					// returns 0 instead of a partial value.
					try
					{
						string f;
						int indicex;
						int min = 0;
						int hr = 0;
						int sec = 0;
						// 00:30:34.114
						if (s1 != "")
						{
							// Splits at the first colon, then the next colon, then the dot. For
							// example, 00:30:34.114 gives hr 0, min 30, sec 34, so 34 + 30*60 =
							// 1834 s and 1834000 ms; the .114 fraction is dropped.
							indicex = s1.IndexOf(':');
							if (indicex != -1)
							{
								f = s1.Substring(0, indicex);
								s1 = s1.Substring(indicex + 1);
								hr = Int32.Parse(f);
								indicex = s1.IndexOf(':');
								if (indicex != -1)
								{
									f = s1.Substring(0, indicex);
									s1 = s1.Substring(indicex + 1);
									min = Int32.Parse(f);
									indicex = s1.IndexOf('.');
									if (indicex != -1)
									{
										f = s1.Substring(0, indicex);
										s1 = s1.Substring(indicex + 1);
										sec = Int32.Parse(f);
										// Duration is assigned only after all three parts have
										// parsed, so a value that lacks any separator leaves 0.
										duration = sec + min * 60 + hr * 3600;
										duration = duration * 1000;
									}
								}
							}
						}
					}
					catch 
					{
					}
					MI.Close();
				}
			}
			catch (Exception Ex)
			{
				error = Ex.Message;
				TVT.AjouteDebug("chargeIDInfosFile ERROR:" + error);
			}
			return duration;
		}

        //
        // =======================================
		// Ecriture via la page web de gestion
        // =======================================
        //

        public void effectueModifsIDListesWindow(ref System.Data.OleDb.OleDbConnection myConnection, valiseAModifIDListe1 vl)
		{
			// Applies one list-entry change to RensListeTable on the caller's open connection:
			// delete by CompteurLR, update Nom and ordre, or insert and write the new key back
			// into vl.CompteurLR.
			string SQLString;
			System.Data.OleDb.OleDbCommand myCommand;
			int i;
			int taille1;
			// Action 2 deletes, 0 updates and 1 inserts; any other value runs no SQL.
			switch (vl.Action)
			{
				case 2:
					// DELETE
					SQLString = "DELETE * FROM RensListeTable WHERE ((CompteurLR)=" + vl.CompteurLR + ");";
					myCommand = new System.Data.OleDb.OleDbCommand(SQLString);
					myCommand.Connection = myConnection;
					myCommand.ExecuteNonQuery();
					break;
				case 0:
					// OleDb binds ? placeholders by position, not by name, so parameters must be
					// added in the same order as the marks: Nom, then ordre.
					SQLString = "UPDATE RensListeTable SET [Nom]=?,[ordre]=? WHERE (([CompteurLR])=" + vl.CompteurLR + ");";
					TVT.AjouteDebug("update effectueModifsIDString:"+SQLString);
					myCommand = new System.Data.OleDb.OleDbCommand(SQLString);
					// A null or empty name is stored as "" with size 255. Otherwise the size is
					// (length+1)*2; for example, "Abc" gives 8.
					if ((vl.Nom == null) || (vl.Nom == ""))
					{
						myCommand.Parameters.Add("@Nom", System.Data.OleDb.OleDbType.Char, 255).Value = "";
					}
					else
					{
						taille1 = vl.Nom.Length;
						taille1 = taille1 + 1;
						myCommand.Parameters.Add("@Nom", System.Data.OleDb.OleDbType.Char, taille1 * 2).Value = vl.Nom;
					}
					myCommand.Parameters.AddWithValue("@ordre", "" + vl.ordre);
					myCommand.Connection = myConnection;
					myCommand.ExecuteNonQuery();
					break;
				case 1:
					{
						// numeroListe is written into the SQL text itself, so only two
						// placeholders remain: Nom first and ordre last.
						SQLString = "INSERT INTO RensListeTable([Nom],[numeroListe],[ordre]) VALUES (?,";
						SQLString = SQLString + "'" + vl.numeroListe + "',";
						SQLString = SQLString + "?);";
						TVT.AjouteDebug("ajoute effectueModifsIDString:" + SQLString);
						myCommand = new System.Data.OleDb.OleDbCommand(SQLString);
						if ((vl.Nom == null) || (vl.Nom == ""))
						{
							myCommand.Parameters.Add("@Nom", System.Data.OleDb.OleDbType.Char, 255).Value = "";
						}
						else
						{
							taille1 = vl.Nom.Length;
							taille1 = taille1 + 1;
							myCommand.Parameters.Add("@Nom", System.Data.OleDb.OleDbType.Char, taille1 * 2).Value = vl.Nom;
						}
						myCommand.Parameters.AddWithValue("@ordre", "" + vl.ordre);
						myCommand.Connection = myConnection;
						myCommand.ExecuteNonQuery();
						// @@Identity is read on the same connection straight after the insert to
						// get the new CompteurLR. The parameters are cleared first because this
						// query has no placeholders.
						string SQLString2 = "Select @@Identity";
						myCommand.CommandText = SQLString2;
						myCommand.Parameters.Clear();
						vl.CompteurLR = (int)myCommand.ExecuteScalar();
					}
					break;
			}
		}

		/// <summary>
		/// Applies one list-definition change to RensListeDef: delete by CompteurLRD, update
		/// designation, type, defaultValue and classement, or insert and then push the child
		/// entries held in vAL_vAL1.
		/// </summary>
		public void effectueModifsIDDefWindow(ref System.Data.OleDb.OleDbConnection myConnection, valiseAModifIDListe vl)
		{
			string SQLString;
			System.Data.OleDb.OleDbCommand myCommand;
			int i;
			int taille1;
			valiseAModifIDListe1 vl2;
			switch (vl.Action)
			{
				case 2:
					// DELETE
					SQLString = "DELETE * FROM RensListeDef WHERE ((CompteurLRD)=" + vl.CompteurLRD + ");";
					myCommand = new System.Data.OleDb.OleDbCommand(SQLString);
					myCommand.Connection = myConnection;
					myCommand.ExecuteNonQuery();
					break;
				case 0:
					// The four placeholders bind in the order designation, type, defaultValue,
					// classement, so the parameters below must be added in that order.
					SQLString = "UPDATE RensListeDef SET [designation]=?,[type]=?,[defaultValue]=?,[classement]=? WHERE (([CompteurLRD])=" + vl.CompteurLRD + ");";
					TVT.AjouteDebug("update effectueModifsIDString:"+SQLString);
					myCommand = new System.Data.OleDb.OleDbCommand(SQLString);
					if ((vl.designation == null) || (vl.designation == ""))
					{
						myCommand.Parameters.Add("@designation", System.Data.OleDb.OleDbType.Char, 255).Value = "";
					}
					else
					{
						taille1 = vl.designation.Length;
						taille1 = taille1 + 1;
						myCommand.Parameters.Add("@designation", System.Data.OleDb.OleDbType.Char, taille1 * 2).Value = vl.designation;
					}
					myCommand.Parameters.AddWithValue("@type", "" + vl.type);
					myCommand.Parameters.AddWithValue("@defaultValue", "" + vl.defaultValue);
					myCommand.Parameters.AddWithValue("@classement", "" + vl.classement);
					myCommand.Connection = myConnection;
					myCommand.ExecuteNonQuery();
					break;
				case 1:
					{
						SQLString = "INSERT INTO RensListeDef([designation],[numeroListe],[type],[defaultValue],[classement]) VALUES (?,";
						// numeroListe is placed into the text, so the four ? marks still map to
						// designation, type, defaultValue and classement in that order.
						SQLString = SQLString + "'" + vl.numeroListe + "',";
						SQLString = SQLString + "?,";
						SQLString = SQLString + "?,";
						SQLString = SQLString + "?);";
						TVT.AjouteDebug("ajoute effectueModifsIDString:" + SQLString);
						myCommand = new System.Data.OleDb.OleDbCommand(SQLString);
						if ((vl.designation == null) || (vl.designation == ""))
						{
							myCommand.Parameters.Add("@designation", System.Data.OleDb.OleDbType.Char, 255).Value = "";
						}
						else
						{
							taille1 = vl.designation.Length;
							taille1 = taille1 + 1;
							myCommand.Parameters.Add("@designation", System.Data.OleDb.OleDbType.Char, taille1 * 2).Value = vl.designation;
						}
						myCommand.Parameters.AddWithValue("@type", "" + vl.type);
						myCommand.Parameters.AddWithValue("@defaultValue", "" + vl.defaultValue);
						myCommand.Parameters.AddWithValue("@classement", "" + vl.classement);
						myCommand.Connection = myConnection;
						myCommand.ExecuteNonQuery();
						SQLString = "Select @@Identity";
						myCommand.CommandText = SQLString;
						myCommand.Parameters.Clear();
						// The new key must be read before the children are handled, because each
						// child is given it as numeroListe.
						vl.CompteurLRD = (int)myCommand.ExecuteScalar();
						// Each child is stamped with the new definition key and then follows its
						// own Action through effectueModifsIDListesWindow on the same connection.
						if (vl.vAL_vAL1 != null && vl.vAL_vAL1.Count > 0)
						{
							for (i = 0; i < vl.vAL_vAL1.Count; i++)
							{
								vl2 = vl.vAL_vAL1[i];
								vl2.numeroListe = vl.CompteurLRD;
								effectueModifsIDListesWindow(ref myConnection, vl2);
							}
						}
					}
					break;
			}
		}

		/// <summary>
		/// Deletes every stored value whose numeroChamp equals compteur. The table is chosen from
		/// the field type code tc.
		/// </summary>
		public void vireIDRensFieldWindow(ref System.Data.OleDb.OleDbConnection myConnection, int tc, int compteur)
		{
			// correct
			if ((tc > 40) && (tc < 80))
			{
				tc = 1;
			}
			// correct
			if ((tc > 100) && (tc < 140))
			{
				tc = 0;
			}
			string SQLString;
			System.Data.OleDb.OleDbCommand myCommand;
			// Codes are folded first: 41–79 count as 1 and 101–139 count as 0. Then 0 maps to
			// RensString, 1–3 to RensNum, 4 to RensMemo and 5 to RensDate. For example, 60 clears
			// RensNum and 120 clears RensString, while 40, 80 or 140 delete nothing.
			switch (tc)
			{
				case 0:
					SQLString = "DELETE * FROM RensString WHERE ((numeroChamp)=" + compteur + ");";
					myCommand = new System.Data.OleDb.OleDbCommand(SQLString);
					myCommand.Connection = myConnection;
					myCommand.ExecuteNonQuery();
					break;
				case 1:
				case 2:
				case 3:
					SQLString = "DELETE * FROM RensNum WHERE ((numeroChamp)=" + compteur + ");";
					myCommand = new System.Data.OleDb.OleDbCommand(SQLString);
					myCommand.Connection = myConnection;
					myCommand.ExecuteNonQuery();
					break;
				case 4:
					SQLString = "DELETE * FROM RensMemo WHERE ((numeroChamp)=" + compteur + ");";
					myCommand = new System.Data.OleDb.OleDbCommand(SQLString);
					myCommand.Connection = myConnection;
					myCommand.ExecuteNonQuery();
					break;
				case 5:
					SQLString = "DELETE * FROM RensDate WHERE ((numeroChamp)=" + compteur + ");";
					myCommand = new System.Data.OleDb.OleDbCommand(SQLString);
					myCommand.Connection = myConnection;
					myCommand.ExecuteNonQuery();
					break;
			}
		}

		/// <summary>
		/// Applies one field-definition change to RensFields: delete the field and its values,
		/// update it and purge its old values when the type changes, or insert it and store the new
		/// key in vl.CompteurNomsChamps.
		/// </summary>
		public void effectueModifsIDRensFieldWindow(ref System.Data.OleDb.OleDbConnection myConnection, valiseAModifIDRens vl)
		{
			string SQLString;
			System.Data.OleDb.OleDbCommand myCommand;
			int i;
			int taille1;
			switch (vl.Action)
			{
				case 2:
					// DELETE
					SQLString = "DELETE * FROM RensFields WHERE ((CompteurNomsChamps)=" + vl.CompteurNomsChamps + ");";
					myCommand = new System.Data.OleDb.OleDbCommand(SQLString);
					myCommand.Connection = myConnection;
					myCommand.ExecuteNonQuery();
					// The field row is deleted first, and then its stored values are removed from
					// the table that matches its current typeChamp.
					vireIDRensFieldWindow(ref myConnection, vl.typeChamp, vl.CompteurNomsChamps);
					break;
				case 0:
					// typeChamp is written into the SQL text, so the four placeholders bind as
					// nomChamp, paramSEI, ordreChamp, typeCategorieID.
					SQLString = "UPDATE RensFields SET [nomChamp]=?,[paramSEI]=?,[typeChamp]='" + vl.typeChamp + "',[ordreChamp]=?,[typeCategorieID]=? WHERE (([CompteurNomsChamps])=" + vl.CompteurNomsChamps + ");";
					TVT.AjouteDebug("update effectueModifsIDRensField:" + SQLString);
					myCommand = new System.Data.OleDb.OleDbCommand(SQLString);
					if ((vl.nomsChamp == null) || (vl.nomsChamp == ""))
					{
						myCommand.Parameters.Add("@nomChamp", System.Data.OleDb.OleDbType.Char, 255).Value = "";
					}
					else
					{
						taille1 = vl.nomsChamp.Length;
						taille1 = taille1 + 1;
						myCommand.Parameters.Add("@nomChamp", System.Data.OleDb.OleDbType.Char, taille1 * 2).Value = vl.nomsChamp;
					}
					if ((vl.paramSEI == null) || (vl.paramSEI == ""))
					{
						myCommand.Parameters.Add("@paramSEI", System.Data.OleDb.OleDbType.Char, 255).Value = "";
					}
					else
					{
						taille1 = vl.paramSEI.Length;
						taille1 = taille1 + 1;
						myCommand.Parameters.Add("@paramSEI", System.Data.OleDb.OleDbType.Char, taille1 * 2).Value = vl.paramSEI;
					}
					myCommand.Parameters.AddWithValue("@ordreChamp", "" + vl.ordreChamp);
					myCommand.Parameters.AddWithValue("@typeCategorieID", "" + vl.typeCategorieID);
					myCommand.Connection = myConnection;
					myCommand.ExecuteNonQuery();
					// When the type changes, the values kept under the old type's table are
					// deleted, because they belong to a table the new type no longer uses.
					if (vl.typeChamp != vl.oldTypeChamp)
					{
						vireIDRensFieldWindow(ref myConnection, vl.oldTypeChamp, vl.CompteurNomsChamps);
					}
					break;
				case 1:
					{
						// Here too typeChamp goes into the text, leaving ? marks for nomChamp,
						// paramSEI, ordreChamp and typeCategorieID in that order.
						SQLString = "INSERT INTO RensFields([nomChamp],[paramSEI],[typeChamp],[ordreChamp],[typeCategorieID]) VALUES (?,?,";
						SQLString = SQLString + "'" + vl.typeChamp + "',";
						SQLString = SQLString + "?,";
						SQLString = SQLString + "?);";
						TVT.AjouteDebug("ajoute effectueModifsIDString:" + SQLString);
						myCommand = new System.Data.OleDb.OleDbCommand(SQLString);
						if ((vl.nomsChamp == null) || (vl.nomsChamp == ""))
						{
							myCommand.Parameters.Add("@nomChamp", System.Data.OleDb.OleDbType.Char, 255).Value = "";
						}
						else
						{
							taille1 = vl.nomsChamp.Length;
							taille1 = taille1 + 1;
							myCommand.Parameters.Add("@nomChamp", System.Data.OleDb.OleDbType.Char, taille1 * 2).Value = vl.nomsChamp;
						}
						if ((vl.paramSEI == null) || (vl.paramSEI == ""))
						{
							myCommand.Parameters.Add("@paramSEI", System.Data.OleDb.OleDbType.Char, 255).Value = "";
						}
						else
						{
							taille1 = vl.paramSEI.Length;
							taille1 = taille1 + 1;
							myCommand.Parameters.Add("@paramSEI", System.Data.OleDb.OleDbType.Char, taille1 * 2).Value = vl.paramSEI;
						}
						myCommand.Parameters.AddWithValue("@ordreChamp", "" + vl.ordreChamp);
						myCommand.Parameters.AddWithValue("@typeCategorieID", "" + vl.typeCategorieID);
						myCommand.Connection = myConnection;
						myCommand.ExecuteNonQuery();
						SQLString = "Select @@Identity";
						myCommand.CommandText = SQLString;
						myCommand.Parameters.Clear();
						// The new key is read with @@Identity on the same connection, after the
						// parameters are cleared for the parameterless query.
						vl.CompteurNomsChamps = (int)myCommand.ExecuteScalar();
					}
					break;
			}
		}

		//
		// sauve les modifs via des webs services
		//
		public void sauveIDRensFieldWindow(valiseAModifIDRensDef va)
		{
			// TVT.typeDB 1 and 2 hand the whole batch to the CE and SQL variants; every other
			// value runs the OleDb path below.
			switch (TVT.typeDB)
			{
				case 1:
					sauveIDRensFieldWindowCE(va);
					break;
				case 2:
					sauveIDRensFieldWindowSQL(va);
					break;
				default:
					// A null batch or an empty vAL list returns at once, without opening a
					// connection or logging the end message.
					if (va == null || va.vAL == null || va.vAL.Count == 0)
					{
						return;
					}
					// The mask keeps the tick count non-negative, so the later subtraction gives
					// elapsed milliseconds.
					int threadId2 = Environment.TickCount & Int32.MaxValue;
					int duration2;
					System.Data.OleDb.OleDbConnection myConnection = null;
					try
					{
						myConnection = new System.Data.OleDb.OleDbConnection(myConnectionString);
						if (myConnection != null)
						{
							// boot le document
							myConnection.Open();
							int i;
							// Entries are applied in list order on one connection. The first
							// exception stops the loop, and entries already applied stay written.
							for (i = 0; i < va.vAL.Count; i++)
							{
								effectueModifsIDRensFieldWindow(ref myConnection, va.vAL[i]);
							}
						}
					}
					catch (Exception Ex)
					{
						error = Ex.Message;
						TVT.AjouteDebug(error);
					}
					finally
					{
						// The connection is closed if it is still open and then disposed, whether
						// the batch succeeded or not.
						if (myConnection != null)
						{
							if (myConnection.State == ConnectionState.Open)
							{
								myConnection.Close();
							}
							myConnection.Dispose();
						}
					}
					// Elapsed time is logged only when TVT.traceDuration is set.
					if (TVT.traceDuration)
					{
						duration2 = (Environment.TickCount & Int32.MaxValue) - threadId2;
						TVT.AjouteDebug("sauveIDRensFieldWindow: duration of SQL: " + duration2.ToString() + "ms");
					}
					TVT.AjouteDebug("effectueModifsID fin");
					break;
			}
		}

		/// <summary>
		/// Saves a batch of list definitions and list entries, choosing the backend from TVT.typeDB
		/// like sauveIDRensFieldWindow.
		/// </summary>
		public void sauveIDListesWindow(valiseAModifIDListeDef va)
		{
			switch (TVT.typeDB)
			{
				case 1:
					sauveIDListesWindowCE(va);
					break;
				case 2:
					sauveIDListesWindowSQL(va);
					break;
				default:
					// Both lists must be non-null, but either may be empty, in which case its loop
					// simply does nothing.
					if (va == null || va.vAL == null || va.vAL1 == null)
					{
						return;
					}
					int threadId2 = Environment.TickCount & Int32.MaxValue;
					int duration2;
					System.Data.OleDb.OleDbConnection myConnection = null;
					try
					{
						myConnection = new System.Data.OleDb.OleDbConnection(myConnectionString);
						if (myConnection != null)
						{
							// boot le document
							myConnection.Open();
							int i;
							// All definition changes, including their own children, run before the
							// separate list-entry changes in vAL1.
							for (i = 0; i < va.vAL.Count; i++)
							{
								effectueModifsIDDefWindow(ref myConnection, va.vAL[i]);
							}
							for (i = 0; i < va.vAL1.Count; i++)
							{
								effectueModifsIDListesWindow(ref myConnection, va.vAL1[i]);
							}
						}
					}
					catch (Exception Ex)
					{
						error = Ex.Message;
						TVT.AjouteDebug(error);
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
						duration2 = (Environment.TickCount & Int32.MaxValue) - threadId2;
						TVT.AjouteDebug("sauveIDListesWindow: duration of SQL: " + duration2.ToString() + "ms");
					}
					TVT.AjouteDebug("effectueModifsID fin");
					break;
			}
		}

		// =================================
		// classes
		// =================================
		public class DatabaseFileList
		{
			/// <summary>
			/// Nested holder that pairs a data name with a log name, both starting as empty
			/// strings.
			/// </summary>
			public string DataName = "";
			public string LogName = "";
		}
	}
}
