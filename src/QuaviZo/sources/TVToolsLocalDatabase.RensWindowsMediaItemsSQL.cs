/*
 * Reads and writes SQL Server rows for media items and for user-defined fields, list definitions
 * and list entries. The two save entry points open one write connection and apply each change
 * object in their lists in turn. Each object goes to a routine that switches on its Action code: 0
 * updates, 1 inserts, 2 deletes, and any other value does nothing. Inserts read the new identity
 * back into the object, and deleting or retyping a field also clears its stored values. The read
 * methods open their own connection, run a SELECT on MediaItems and build objects with
 * getMediaItemSQL; failures are logged, and connections are closed in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using Microsoft.Win32;
using System.Data;

namespace QuaviZo.sources
{
	public partial class TVToolsLocalDatabase
	{
		/// <summary>
		/// Applies one list-entry change to RensListeTable, keyed by CompteurLR, on a connection
		/// the caller has already opened. This method neither opens nor closes that connection.
		/// After an insert, vl.CompteurLR holds the new row's key, so the caller's object can be
		/// used for later updates or deletes.
		/// </summary>
		public void effectueModifsIDListesWindowSQL(ref SqlConnection myConnection, valiseAModifIDListe1 vl)
		{
			string req;
			SqlCommand cmd;
			switch (vl.Action)
			{
				case 2://delete
					{
						req = "DELETE FROM RensListeTable WHERE ((CompteurLR)=" + vl.CompteurLR + ");";

						cmd = new SqlCommand(req);

						cmd.Connection = myConnection;
						cmd.ExecuteNonQuery();
					}
					break;
				case 0://modify
					{
						req = "UPDATE RensListeTable SET [Nom]=@Nom,[ordre]=@ordre WHERE (([CompteurLR])=" + vl.CompteurLR + ");";
						TVT.AjouteDebug("update effectueModifsIDString:" + req);

						cmd = new SqlCommand(req);
						// A null ordre is replaced by an empty string, so the parameter always
						// carries a value.
						cmd.Parameters.AddWithValue("@ordre", (object)vl.ordre ?? "");

						// A null or empty Nom is stored as an empty string with a fixed size of
						// 255. Otherwise the size comes from the text length.
						if (vl.Nom == null || vl.Nom == "")
						{
							cmd.Parameters.Add("@Nom", SqlDbType.NVarChar, 255).Value = "";
						}
						else
						{
							// The declared size is (length + 1) * 2. For "Drama" (5 characters), l
							// becomes 6 and the size 12, which is larger than the value itself.
							int l = vl.Nom.Length;
							l++;
							cmd.Parameters.Add("@Nom", SqlDbType.NVarChar, l * 2).Value = vl.Nom;
						}

						cmd.Connection = myConnection;
						cmd.ExecuteNonQuery();
					}
					break;
				case 1://insert
					{
						req = "INSERT INTO RensListeTable([Nom],[numeroListe],[ordre]) VALUES (@Nom,";
						req += "'" + vl.numeroListe + "',";
						req += "@ordre);";
						TVT.AjouteDebug("ajoute effectueModifsIDString:" + req);

						cmd = new SqlCommand(req);
						cmd.Parameters.AddWithValue("@ordre", (object)vl.ordre ?? "");

						if (vl.Nom == null || vl.Nom == "")
						{
							cmd.Parameters.Add("@Nom", SqlDbType.NVarChar, 255).Value = "";
						}
						else
						{
							int l = vl.Nom.Length;
							l++;
							cmd.Parameters.Add("@Nom", SqlDbType.NVarChar, l * 2).Value = vl.Nom;
						}

						cmd.Connection = myConnection;
						cmd.ExecuteNonQuery();

						// The same command is reused with new text on the same connection.
						// @@Identity is per connection, so this must run right after the INSERT
						// and before any other insert on this connection.
						req = "Select @@Identity";
						cmd.CommandText = req;
						vl.CompteurLR = Convert.ToInt32(cmd.ExecuteScalar());
					}
					break;
			}
		}

		/// <summary>
		/// Applies one change to RensListeDef, keyed by CompteurLRD, on an already open connection.
		/// The insert case also applies the list entries attached to the definition, each pointing
		/// at the new definition's key.
		/// </summary>
		public void effectueModifsIDDefWindowSQL(ref SqlConnection myConnection, valiseAModifIDListe vl)
		{
			string req;
			SqlCommand cmd;

			switch (vl.Action)
			{
				case 2://delete
					{
						req = "DELETE FROM RensListeDef WHERE ((CompteurLRD)=" + vl.CompteurLRD + ");";

						cmd = new SqlCommand(req);

						cmd.Connection = myConnection;
						cmd.ExecuteNonQuery();
					}
					break;
				case 0://modify
					{
						req = "UPDATE RensListeDef SET [designation]=@designation,[type]=@type,[defaultValue]=@defaultValue,[classement]=@classement WHERE (([CompteurLRD])=" + vl.CompteurLRD + ");";
						TVT.AjouteDebug("update effectueModifsIDString:" + req);

						cmd = new SqlCommand(req);
						// A null type, defaultValue or classement is sent as an empty string.
						cmd.Parameters.AddWithValue("@type", (object)vl.type ?? "");
						cmd.Parameters.AddWithValue("@defaultValue", (object)vl.defaultValue ?? "");
						cmd.Parameters.AddWithValue("@classement", (object)vl.classement ?? "");

						if (vl.designation == null || vl.designation == "")
						{
							cmd.Parameters.Add("@designation", SqlDbType.NVarChar, 255).Value = "";
						}
						else
						{
							int l = vl.designation.Length;
							l++;
							cmd.Parameters.Add("@designation", SqlDbType.NVarChar, l * 2).Value = vl.designation;
						}

						cmd.Connection = myConnection;
						cmd.ExecuteNonQuery();
					}
					break;
				case 1://insert
					{
						req = "INSERT INTO RensListeDef([designation],[numeroListe],[type],[defaultValue],[classement]) VALUES (@designation,";
						req += "@numeroListe,";
						req += "@type,";
						req += "@defaultValue,";
						req += "@classement);";
						TVT.AjouteDebug("ajoute effectueModifsIDString:" + req);

						cmd = new SqlCommand(req);
						cmd.Parameters.AddWithValue("@numeroListe", (object)vl.numeroListe ?? "");
						cmd.Parameters.AddWithValue("@type", (object)vl.type ?? "");
						cmd.Parameters.AddWithValue("@defaultValue", (object)vl.defaultValue ?? "");
						cmd.Parameters.AddWithValue("@classement", (object)vl.classement ?? "");

						if (vl.designation == null || vl.designation == "")
						{
							cmd.Parameters.Add("@designation", SqlDbType.NVarChar, 255).Value = "";
						}
						else
						{
							int l = vl.designation.Length;
							l++;
							cmd.Parameters.Add("@designation", SqlDbType.NVarChar, l * 2).Value = vl.designation;
						}

						cmd.Connection = myConnection;
						cmd.ExecuteNonQuery();

						req = "Select @@Identity";
						cmd.CommandText = req;
						// The new key has to be read before the loop below. Each child insert runs
						// its own identity query, which would otherwise replace the value this one
						// returns.
						vl.CompteurLRD = Convert.ToInt32(cmd.ExecuteScalar());

						//listes associees ?
						if (vl.vAL_vAL1 != null && vl.vAL_vAL1.Count > 0)
						{
							int j;
							// Each attached entry gets numeroListe set to the parent's new key and
							// is then applied with whatever Action it carries. The shared
							// connection keeps each child's identity read next to its own insert.
							for (j = 0; j < vl.vAL_vAL1.Count; j++)
							{
								valiseAModifIDListe1 vi1 = vl.vAL_vAL1[j];
								vi1.numeroListe = vl.CompteurLRD;
								effectueModifsIDListesWindowSQL(ref myConnection, vi1);
							}
						}
					}
					break;
			}
		}

		/// <summary>
		/// Deletes every stored value of field compteur from the value table chosen by type code
		/// tc. The field row itself is not touched.
		/// </summary>
		public void vireIDRensFieldWindowSQL(ref SqlConnection myConnection, int tc, int compteur)
		{
			// Two ranges are folded into base codes before the switch. For example, tc 50 becomes
			// 1 and clears RensNum, and tc 120 becomes 0 and clears RensString.
			if (tc > 40 && tc < 80) tc = 1;
			if (tc > 100 && tc < 140) tc = 0;
			string req;
			SqlCommand cmd;
			switch (tc)
			{
				case 0:
					{
						req = "DELETE FROM RensString WHERE ((numeroChamp)=" + compteur + ");";
						cmd = new SqlCommand(req);
						cmd.Connection = myConnection;
						cmd.ExecuteNonQuery();
					}
					break;
				// Codes 1, 2 and 3 share RensNum. A code that matches no case, such as 6, 40 or
				// 80, deletes nothing.
				case 1:
				case 2:
				case 3:
					{
						req = "DELETE FROM RensNum WHERE ((numeroChamp)=" + compteur + ");";
						cmd = new SqlCommand(req);
						cmd.Connection = myConnection;
						cmd.ExecuteNonQuery();
					}
					break;
				case 4:
					{
						req = "DELETE FROM RensMemo WHERE ((numeroChamp)=" + compteur + ");";
						cmd = new SqlCommand(req);
						cmd.Connection = myConnection;
						cmd.ExecuteNonQuery();
					}
					break;
				case 5:
					{
						req = "DELETE FROM RensDate WHERE ((numeroChamp)=" + compteur + ");";
						cmd = new SqlCommand(req);
						cmd.Connection = myConnection;
						cmd.ExecuteNonQuery();
					}
					break;
			}

		}

		/// <summary>
		/// Applies one field-definition change to RensFields, keyed by CompteurNomsChamps, on an
		/// already open connection. Deletes and type changes also remove value rows through
		/// vireIDRensFieldWindowSQL.
		/// </summary>
		public void effectueModifsIDRensFieldWindowSQL(ref SqlConnection myConnection, valiseAModifIDRens vl)
		{
			string req;
			SqlCommand cmd;

			switch (vl.Action)
			{
				case 2://delete
					{
						req = "DELETE FROM RensFields WHERE ((CompteurNomsChamps)=" + vl.CompteurNomsChamps + ");";

						cmd = new SqlCommand(req);

						cmd.Connection = myConnection;
						cmd.ExecuteNonQuery();

						// After the field row is gone, its values are removed from the table
						// matching its current typeChamp.
						vireIDRensFieldWindowSQL(ref myConnection, vl.typeChamp, vl.CompteurNomsChamps);
					}
					break;
				case 0://modify
					{
						// typeChamp is written straight into the text while the other columns go
						// through parameters. The order of parameter additions below does not
						// matter, because SqlClient binds parameters by name.
						req = "UPDATE RensFields SET [nomChamp]=@nomChamp,[paramSEI]=@paramSEI,[typeChamp]='" + vl.typeChamp + "',[ordreChamp]=@ordreChamp,[typeCategorieID]=@typeCategorieID WHERE (([CompteurNomsChamps])=" + vl.CompteurNomsChamps + ");";
						TVT.AjouteDebug("update effectueModifsIDRensField:" + req);

						cmd = new SqlCommand(req);
						cmd.Parameters.AddWithValue("@ordreChamp", (object)vl.ordreChamp ?? "");
						cmd.Parameters.AddWithValue("@typeCategorieID", (object)vl.typeCategorieID ?? "");

						if (vl.nomsChamp == null || vl.nomsChamp == "")
						{
							cmd.Parameters.Add("@nomChamp", SqlDbType.NVarChar, 255).Value = "";
						}
						else
						{
							int l = vl.nomsChamp.Length;
							l++;
							cmd.Parameters.Add("@nomChamp", SqlDbType.NVarChar, l * 2).Value = vl.nomsChamp;
						}

						// paramSEI follows the same empty-string and (length + 1) * 2 sizing rule
						// as nomChamp.
						if (vl.paramSEI == null || vl.paramSEI == "")
						{
							cmd.Parameters.Add("@paramSEI", SqlDbType.NVarChar, 255).Value = "";
						}
						else
						{
							int l = vl.paramSEI.Length;
							l++;
							cmd.Parameters.Add("@paramSEI", SqlDbType.NVarChar, l * 2).Value = vl.paramSEI;
						}

						cmd.Connection = myConnection;
						cmd.ExecuteNonQuery();

						// Values of a field are stored in the table for its type. When the type
						// changes, the rows saved under oldTypeChamp are deleted, because the new
						// type reads a different table. If both codes fold to the same table,
						// those values are deleted as well.
						if (vl.typeChamp != vl.oldTypeChamp)
						{
							vireIDRensFieldWindowSQL(ref myConnection, vl.oldTypeChamp, vl.CompteurNomsChamps);
						}
					}
					break;
				case 1://insert
					{
						req = "INSERT INTO RensFields([nomChamp],[paramSEI],[typeChamp],[ordreChamp],[typeCategorieID]) VALUES (@nomChamp,@paramSEI,";
						req += "'" + vl.typeChamp + "',";
						req += "@ordreChamp,";
						req += "@typeCategorieID);";

						TVT.AjouteDebug("ajoute effectueModifsIDString:" + req);

						cmd = new SqlCommand(req);
						cmd.Parameters.AddWithValue("@ordreChamp", (object)vl.ordreChamp ?? "");
						cmd.Parameters.AddWithValue("@typeCategorieID", (object)vl.typeCategorieID ?? "");

						if (vl.nomsChamp == null || vl.nomsChamp == "")
						{
							cmd.Parameters.Add("@nomChamp", SqlDbType.NVarChar, 255).Value = "";
						}
						else
						{
							int l = vl.nomsChamp.Length;
							l++;
							cmd.Parameters.Add("@nomChamp", SqlDbType.NVarChar, l * 2).Value = vl.nomsChamp;
						}

						if (vl.paramSEI == null || vl.paramSEI == "")
						{
							cmd.Parameters.Add("@paramSEI", SqlDbType.NVarChar, 255).Value = "";
						}
						else
						{
							int l = vl.paramSEI.Length;
							l++;
							cmd.Parameters.Add("@paramSEI", SqlDbType.NVarChar, l * 2).Value = vl.paramSEI;
						}

						cmd.Connection = myConnection;
						cmd.ExecuteNonQuery();

						req = "Select @@Identity";
						cmd.CommandText = req;
						// The new key goes back into the change object, as in the list insert.
						vl.CompteurNomsChamps = Convert.ToInt32(cmd.ExecuteScalar());
					}
					break;
			}
		}

		/// <summary>
		/// Saves a batch of field definitions on one write connection. A null batch or an empty
		/// list returns before any connection is made.
		/// </summary>
		public void sauveIDRensFieldWindowSQL(valiseAModifIDRensDef va)
		{
			if (va == null || va.vAL == null || va.vAL.Count == 0) return;
			SqlConnection myConnection = null;
			// Masking clears the sign bit, so both tick readings are non-negative millisecond
			// counts.
			int tstart0 = System.Environment.TickCount & Int32.MaxValue;
			try
			{
				myConnection = new SqlConnection(myConnectionString);
				if (myConnection != null)
				{
					myConnection.Open();
					int j;
					// Entries are applied in list order. The first exception ends the loop, so
					// later entries are skipped, and this method does not roll back the ones
					// already executed.
					for (j = 0; j < va.vAL.Count; j++)
					{
						effectueModifsIDRensFieldWindowSQL(ref myConnection, va.vAL[j]);
					}
				}
			}
			catch (Exception ex)
			{
				// The message goes to the shared error field, which other methods also overwrite,
				// so it only reflects the latest failure.
				error = ex.Message;
				TVT.AjouteDebug(error);
			}
			finally
			{
				if (myConnection != null)
				{
					if (myConnection.State == ConnectionState.Open) myConnection.Close();
					myConnection.Dispose();
				}
			}
			if (TVT.traceDuration)
			{
				int tend = System.Environment.TickCount & Int32.MaxValue;
				int deltaT = tend - tstart0;
				TVT.AjouteDebug("sauveIDRensFieldWindow: duration of SQL: " + deltaT.ToString() + "ms");
			}
			// This end marker is logged whether or not an error was caught.
			TVT.AjouteDebug("effectueModifsID fin");
		}

		/// <summary>
		/// Saves list definitions and then standalone list entries on one write connection. Both
		/// lists must be non-null, but either may be empty.
		/// </summary>
		public void sauveIDListesWindowSQL(valiseAModifIDListeDef va)
		{
			if (va == null || va.vAL == null || va.vAL1 == null) return;
			SqlConnection myConnection = null;
			int tstart0 = System.Environment.TickCount & Int32.MaxValue;
			try
			{
				myConnection = new SqlConnection(myConnectionString);
				if (myConnection != null)
				{
					myConnection.Open();
					int j;
					// Definitions run first, so any definition inserts, along with their cascaded
					// child entries, happen before the entries in vAL1.
					for (j = 0; j < va.vAL.Count; j++)
					{
						effectueModifsIDDefWindowSQL(ref myConnection, va.vAL[j]);
					}
					for (j = 0; j < va.vAL1.Count; j++)
					{
						effectueModifsIDListesWindowSQL(ref myConnection, va.vAL1[j]);
					}
				}
			}
			catch (Exception ex)
			{
				error = ex.Message;
				TVT.AjouteDebug(error);
			}
			finally
			{
				if (myConnection != null)
				{
					if (myConnection.State == ConnectionState.Open) myConnection.Close();
					myConnection.Dispose();
				}
			}
			if (TVT.traceDuration)
			{
				int tend = System.Environment.TickCount & Int32.MaxValue;
				int deltaT = tend - tstart0;
				TVT.AjouteDebug("sauveIDListesWindow: duration of SQL: " + deltaT.ToString() + "ms");
			}
			TVT.AjouteDebug("effectueModifsID fin");
		}

		/// <summary>
		/// Sets the encoded column of the MediaItems row whose compteur matches. If no row matches,
		/// nothing changes and no error occurs. A failure is only logged through AjouteDebugSQL and
		/// does not set the error field.
		/// </summary>
		public void updateMediaItemsEncodedSQL(int compteur, int level)
		{
			SqlConnection myConnection = null;
			try
			{
				myConnection = new SqlConnection(myConnectionString);
				if (myConnection != null)
				{
					myConnection.Open();
					string req = "UPDATE MediaItems SET MediaItems.[encoded]=@level WHERE ((MediaItems.[compteur])=@compteur);";

					SqlCommand cmd = new SqlCommand(req);
					cmd.Connection = myConnection;
					cmd.Parameters.Add("@level", SqlDbType.Int).Value = (object)level;
					cmd.Parameters.Add("@compteur", SqlDbType.Int).Value = (object)compteur;

					cmd.ExecuteNonQuery();
					cmd.Dispose();

				}
			}
			catch (Exception ex)
			{
				AjouteDebugSQL("updateMediaItemsEncodedCE error: " + ex.Message);
			}
			finally
			{
				if (myConnection != null)
				{
					if (myConnection.State == ConnectionState.Open) myConnection.Close();
					myConnection.Dispose();
				}
			}
		}

		/// <summary>
		/// Builds a MediaItems object from the row the reader is currently on, so Read must already
		/// have returned true. Columns are read by position, which ties this method to the column
		/// order that SELECT * returns for MediaItems. A NULL column leaves that member at its
		/// default.
		/// </summary>
		public MediaItems getMediaItemSQL(ref SqlDataReader myReader)
		{
			MediaItems media = new MediaItems();
			if (!myReader.IsDBNull(0)) media.compteur = myReader.GetInt32(0);
			if (!myReader.IsDBNull(1)) media.type = myReader.GetInt32(1);
			if (!myReader.IsDBNull(2)) media.level = myReader.GetInt32(2);
			if (!myReader.IsDBNull(3)) media.name = myReader.GetString(3);
			if (!myReader.IsDBNull(4)) media.dirType = myReader.GetInt32(4);
			if (!myReader.IsDBNull(5)) media.title = myReader.GetString(5);
			if (!myReader.IsDBNull(6)) media.description = myReader.GetString(6);
			if (!myReader.IsDBNull(7)) media.subtype = myReader.GetString(7);
			if (!myReader.IsDBNull(8)) media.sizex = myReader.GetInt32(8);
			if (!myReader.IsDBNull(9)) media.sizey = myReader.GetInt32(9);
			if (!myReader.IsDBNull(10)) media.lastModified = myReader.GetDateTime(10);
			if (!myReader.IsDBNull(11)) media.company_ID = myReader.GetInt32(11);
			// Ordinal 12 is not read.
			if (!myReader.IsDBNull(13)) media.duration = myReader.GetInt32(13);
			if (!myReader.IsDBNull(14)) media.paramSEI = myReader.GetString(14);
			if (!myReader.IsDBNull(15)) media.condSEI = myReader.GetString(15);
			if (!myReader.IsDBNull(16)) media.descriptionRTF = myReader.GetString(16);
			if (!myReader.IsDBNull(17)) media._typeIDRens = myReader.GetInt32(17);
			if (!myReader.IsDBNull(18)) media.realName = myReader.GetString(18);
			if (!myReader.IsDBNull(19)) media.created = myReader.GetDateTime(19);
			if (!myReader.IsDBNull(20)) media.encoded = myReader.GetInt32(20);
			if (!myReader.IsDBNull(21)) media.masterLevel = myReader.GetInt32(21);
			if (!myReader.IsDBNull(22)) media.Param6 = myReader.GetString(22);
			if (!myReader.IsDBNull(23)) media.canvaId = myReader.GetString(23);
			if (!myReader.IsDBNull(24)) media.createdBy = myReader.GetString(24);
			if (!myReader.IsDBNull(25)) media.lastModifiedBy = myReader.GetString(25);
			if (!myReader.IsDBNull(26)) media.nameForSearch = myReader.GetString(26);

			// A freshly loaded item is marked as unchanged.
			media.change = false;
			return media;
		}

		/// <summary>
		/// Returns the compteur of the first item, by ascending compteur, at the given level and
		/// type whose name equals name, ignoring case. The match is done in memory after loading
		/// every candidate row. Returns 0 when nothing matches or when an error occurs.
		/// </summary>
		public int chercheMediaItemIDFromNameSQL(string name, int level, int type)
		{
			int r = 0;
			SqlConnection myConnection = null;
			try
			{
				myConnection = new SqlConnection(myConnectionStringRead);
				if (myConnection != null)
				{
					myConnection.Open();
					string req = "SELECT * FROM MediaItems WHERE (((MediaItems.level)=@level) AND ((MediaItems.type)=@type)) ORDER BY MediaItems.compteur;";

					SqlCommand cmd = new SqlCommand(req);
					cmd.Connection = myConnection;
					cmd.Parameters.Add("@level", SqlDbType.Int).Value = (object)level;
					cmd.Parameters.Add("@type", SqlDbType.Int).Value = (object)type;

					SqlDataReader myReader = cmd.ExecuteReader();
					while (myReader.Read())
					{
						MediaItems media = getMediaItemSQL(ref myReader);
						// string.Compare accepts nulls, and a null name only matches an item whose
						// name is also null.
						if (string.Compare(media.name, name, StringComparison.OrdinalIgnoreCase) == 0)
						{
							r = media.compteur;
							break;
						}
					}
					myReader.Close();
					myReader.Dispose();
					cmd.Dispose();
				}
			}
			catch (Exception ex)
			{
				error = "chercheMediaItemIDFromNameSQL error=" + ex.Message;
				AjouteDebugSQL(error);
			}
			finally
			{
				if (myConnection != null)
				{
					if (myConnection.State == ConnectionState.Open) myConnection.Close();
					myConnection.Dispose();
				}
			}
			return r;
		}

		/// <summary>
		/// Same search as chercheMediaItemIDFromNameSQL, but it returns the whole item, or null
		/// when nothing matches or an error occurs.
		/// </summary>
		public MediaItems chercheMediaItemFromNameSQL(string name, int level, int type)
		{
			MediaItems r = null;
			SqlConnection myConnection = null;
			try
			{
				myConnection = new SqlConnection(myConnectionStringRead);
				if (myConnection != null)
				{
					myConnection.Open();
					string req = "SELECT * FROM MediaItems WHERE (((MediaItems.level)=@level) AND ((MediaItems.type)=@type)) ORDER BY MediaItems.compteur;";

					SqlCommand cmd = new SqlCommand(req);
					cmd.Connection = myConnection;
					cmd.Parameters.Add("@level", SqlDbType.Int).Value = (object)level;
					cmd.Parameters.Add("@type", SqlDbType.Int).Value = (object)type;

					SqlDataReader myReader = cmd.ExecuteReader();
					while (myReader.Read())
					{
						MediaItems media = getMediaItemSQL(ref myReader);
						if (string.Compare(media.name, name, StringComparison.OrdinalIgnoreCase) == 0)
						{
							r = media;
							break;
						}
					}
					myReader.Close();
					myReader.Dispose();
					cmd.Dispose();
				}
			}
			catch (Exception ex)
			{
				error = "chercheMediaItemIDFromNameSQL error=" + ex.Message;
				AjouteDebugSQL(error);
			}
			finally
			{
				if (myConnection != null)
				{
					if (myConnection.State == ConnectionState.Open) myConnection.Close();
					myConnection.Dispose();
				}
			}
			return r;
		}

		/// <summary>
		/// Finds the first item at the given level and type whose title equals name, or equals name
		/// without its last extension, ignoring case. Returns null when nothing matches or an error
		/// occurs.
		/// </summary>
		public MediaItems chercheMediaItemFromTitleSQL(string name, int level, int type)
		{
			MediaItems r = null;
			SqlConnection myConnection = null;
			try
			{
				string title0 = "";
				// For "clip.final.mp4", title0 becomes "clip.final". If there is no dot, or the
				// dot is the first character, title0 stays empty and only the full name is tried.
				// A null name throws here, the exception is caught and null is returned.
				int j = name.LastIndexOf('.');
				if (j != -1) { title0 = name.Substring(0, j); }

				myConnection = new SqlConnection(myConnectionStringRead);
				if (myConnection != null)
				{
					myConnection.Open();
					string req = "SELECT * FROM MediaItems WHERE (((MediaItems.level)=@level) AND ((MediaItems.type)=@type)) ORDER BY MediaItems.compteur;";

					SqlCommand cmd = new SqlCommand(req);
					cmd.Connection = myConnection;
					cmd.Parameters.Add("@level", SqlDbType.Int).Value = (object)level;
					cmd.Parameters.Add("@type", SqlDbType.Int).Value = (object)type;

					SqlDataReader myReader = cmd.ExecuteReader();
					while (myReader.Read())
					{
						MediaItems media = getMediaItemSQL(ref myReader);
						if (media != null)
						{
							// Both forms are checked on each row before moving on, so the lowest
							// compteur matching either form wins. A full-name match is not
							// preferred over a stripped-name match on a later row.
							if (string.Compare(media.title, name, StringComparison.OrdinalIgnoreCase) == 0)
							{
								r = media;
								break;
							}
							if (title0 != "")
							{
								if (string.Compare(media.title, title0, StringComparison.OrdinalIgnoreCase) == 0)
								{
									r = media;
									break;
								}
							}
						}
					}
					myReader.Close();
					myReader.Dispose();
					cmd.Dispose();
				}
			}
			catch (Exception ex)
			{
				error = "chercheMediaItemIDFromTitleSQL error=" + ex.Message;
				AjouteDebugSQL(error);
			}
			finally
			{
				if (myConnection != null)
				{
					if (myConnection.State == ConnectionState.Open) myConnection.Close();
					myConnection.Dispose();
				}
			}
			return r;
		}

		/// <summary>
		/// Returns MediaItems rows filtered by company and type, mapped through getMediaItemSQL. A
		/// company_ID of 0 means all companies and a type of 0 means all types. A non-empty
		/// alternativeConnexion replaces the read connection string. On error the list holds
		/// whatever was read before the failure, and it is never null.
		/// </summary>
		public List<MediaItems> getMediaItemsListSQL(int company_ID, TVTUser user, int type, string alternativeConnexion = "")
		{
			List<MediaItems> media = new List<MediaItems>();
			SqlConnection myConnection = null;
			try
			{
				if (alternativeConnexion != "")
				{
					myConnection = new SqlConnection(alternativeConnexion);
				}
				else
				{
					myConnection = new SqlConnection(myConnectionStringRead);
				}
				if (myConnection != null)
				{
					bool take0 = false;
					if (user != null)
					{
						if (user.headLevelDesigns != 0) take0 = true;
						if (user.headLevelVideos != 0) take0 = true;
						if (user.headLevelTemplates != 0) take0 = true;
						if (user.headLevelDatabase != 0) take0 = true;
						if (user.headLevelTemplates1b != 0) take0 = true;
					}
					take0 = false;
					myConnection.Open();

					string req;
					// The flag is taken before the decrement below. A type of 1 becomes 0, so
					// testing type afterwards would drop the filter.
					bool filterByType = type != 0;
					if (type != 0)
					{
						// The caller's type is one higher than the stored value: a caller value of
						// 3 queries rows where MediaItems.type is 2.
						type--;
						if (company_ID != 0)
						{
							req = "SELECT * FROM MediaItems WHERE (((MediaItems.company_ID)=@company_ID) AND ((MediaItems.type)=@type) ) ORDER BY MediaItems.compteur;";
						}
						else
						{
							// This query and the unfiltered one have no ORDER BY, so the row order
							// is not fixed.
							req = "SELECT * FROM MediaItems WHERE ((MediaItems.type)=@type);";
						}
					}
					else
					{
						if (company_ID != 0)
						{
							req = "SELECT * FROM MediaItems WHERE (((MediaItems.company_ID)=@company_ID))ORDER BY MediaItems.compteur;";
						}
						else
						{
							req = "SELECT * FROM MediaItems;";
						}
					}


					SqlCommand cmd = new SqlCommand(req);
					cmd.Connection = myConnection;
					// Parameters are added to match whichever of the four query texts was chosen
					// above.
					if (filterByType && company_ID != 0)
					{
						cmd.Parameters.Add("@company_ID", SqlDbType.Int).Value = (object)company_ID;
						cmd.Parameters.Add("@type", SqlDbType.Int).Value = (object)type;
					}
					else if (filterByType)
					{
						cmd.Parameters.Add("@type", SqlDbType.Int).Value = (object)type;
					}
					else if (company_ID != 0)
					{
						cmd.Parameters.Add("@company_ID", SqlDbType.Int).Value = (object)company_ID;
					}


					SqlDataReader myReader = cmd.ExecuteReader();
					while (myReader.Read())
					{
						MediaItems mediaT = getMediaItemSQL(ref myReader);

						bool take = true;
						if (mediaT.level != 0)
						{
							if (take0)
							{
								switch (mediaT.type)
								{
									case 0:
										//design
										if (user.headLevelDesigns != 0 && mediaT.masterLevel != user.headLevelDesigns)
											take = false;
										break;
									case 1:
										//video
										if (user.headLevelVideos != 0 && mediaT.masterLevel != user.headLevelVideos)
											take = false;
										break;
									case 4:
										//template
										if (user.headLevelTemplates != 0 && mediaT.masterLevel != user.headLevelTemplates)
											take = false;
										break;
									case 5:
										//database
										if (user.headLevelDatabase != 0 && mediaT.masterLevel != user.headLevelDatabase)
											take = false;
										break;
									case 6:
										//template
										if (user.headLevelTemplates1b != 0 && mediaT.masterLevel != user.headLevelTemplates1b)
											take = false;
										break;
								}
							}
						}
						if (take) media.Add(mediaT);
					}
					myReader.Close();
					myReader.Dispose();
					cmd.Dispose();
				}
			}
			catch (Exception ex)
			{
				error = "getMediaItemsListSQL error=" + ex.Message;
				AjouteDebugSQL(error);
			}
			finally
			{
				if (myConnection != null)
				{
					if (myConnection.State == ConnectionState.Open) myConnection.Close();
					myConnection.Dispose();
				}
			}
			return media;
		}

		/// <summary>
		/// Returns the item of this company and type whose level equals dirID and whose name equals
		/// file exactly, with case mattering. Returns null when there is no match or an error
		/// occurs.
		/// </summary>
		public MediaItems findIfMediasIsAllreadyHereSQL(int company_ID, int dirID, string file, int type)
		{
			MediaItems media = null;
			SqlConnection myConnection = null;
			try
			{
				myConnection = new SqlConnection(myConnectionStringRead);
				if (myConnection != null)
				{
					myConnection.Open();

					string req = "SELECT * FROM MediaItems WHERE (((MediaItems.company_ID)=@company_ID) AND((MediaItems.type)= @type) AND ((MediaItems.level)=@dirID) ) ;";
					SqlCommand cmd = new SqlCommand(req);

					cmd.Connection = myConnection;
					cmd.Parameters.Add("@company_ID", SqlDbType.Int).Value = (object)company_ID;
					cmd.Parameters.Add("@type", SqlDbType.Int).Value = (object)type;
					cmd.Parameters.Add("@dirID", SqlDbType.Int).Value = (object)dirID;

					SqlDataReader myReader = cmd.ExecuteReader();
					while (myReader.Read())
					{
						media = getMediaItemSQL(ref myReader);
						if (media.name == file)
						{
							// Returning from inside try still runs the finally block, which closes
							// and disposes the connection.
							return media;
						}
					}
					myReader.Close();
					myReader.Dispose();
					cmd.Dispose();
				}
			}
			catch (Exception ex)
			{
				error = "findIfMediasIsAllreadyHereSQL error=" + ex.Message;
				AjouteDebugSQL(error);
			}
			finally
			{
				if (myConnection != null)
				{
					if (myConnection.State == ConnectionState.Open) myConnection.Close();
					myConnection.Dispose();
				}
			}

			// media may hold the last row read, but a non-match still returns null here.
			return null;
		}

		/// <summary>
		/// Returns the compteur of a level-0 item for this company and type, or 0 when none exists
		/// or an error occurs.
		/// </summary>
		public int getRootMediaItemIDSQL(int company_ID, int type)
		{
			int returnValue = 0;
			MediaItems media = null;
			SqlConnection myConnection = null;
			try
			{
				myConnection = new SqlConnection(myConnectionStringRead);
				if (myConnection != null)
				{
					myConnection.Open();

					string req = "SELECT * FROM MediaItems WHERE (((MediaItems.company_ID)=@company_ID) AND((MediaItems.type)= @type) AND ((MediaItems.level)=0) ) ;";
					SqlCommand cmd = new SqlCommand(req);

					cmd.Connection = myConnection;
					cmd.Parameters.Add("@company_ID", SqlDbType.Int).Value = (object)company_ID;
					cmd.Parameters.Add("@type", SqlDbType.Int).Value = (object)type;

					SqlDataReader myReader = cmd.ExecuteReader();
					while (myReader.Read())
					{
						// The query has no ORDER BY, so if several level-0 rows exist, which one
						// comes first is not fixed.
						media = getMediaItemSQL(ref myReader);
						returnValue = media.compteur;
						break;
					}
					myReader.Close();
					myReader.Dispose();
					cmd.Dispose();
				}
			}
			catch (Exception ex)
			{
				error = "getMediaItemFromIdSQL error=" + ex.Message;
				AjouteDebugSQL(error);
			}
			finally
			{
				if (myConnection != null)
				{
					if (myConnection.State == ConnectionState.Open) myConnection.Close();
					myConnection.Dispose();
				}
			}

			return returnValue;
		}

		/// <summary>
		/// Returns the item with this compteur only if it also belongs to company_ID, and null
		/// otherwise or on error.
		/// </summary>
		public MediaItems getMediaItemFromIdSQL(int company_ID, int id)
		{
			MediaItems media = null;
			SqlConnection myConnection = null;
			try
			{
				myConnection = new SqlConnection(myConnectionStringRead);
				if (myConnection != null)
				{
					myConnection.Open();

					string req = "SELECT * FROM MediaItems WHERE (((MediaItems.company_ID)=@company_ID) AND ((MediaItems.compteur)=@id) ) ;";
					SqlCommand cmd = new SqlCommand(req);

					cmd.Connection = myConnection;
					cmd.Parameters.Add("@company_ID", SqlDbType.Int).Value = (object)company_ID;
					cmd.Parameters.Add("@id", SqlDbType.Int).Value = (object)id;

					SqlDataReader myReader = cmd.ExecuteReader();
					// If several rows matched, the last one read would be the one kept.
					while (myReader.Read())
					{
						media = getMediaItemSQL(ref myReader);
					}
					myReader.Close();
					myReader.Dispose();
					cmd.Dispose();
				}
			}
			catch (Exception ex)
			{
				error = "getMediaItemFromIdSQL error=" + ex.Message;
				AjouteDebugSQL(error);
			}
			finally
			{
				if (myConnection != null)
				{
					if (myConnection.State == ConnectionState.Open) myConnection.Close();
					myConnection.Dispose();
				}
			}

			return media;
		}
	}
}
