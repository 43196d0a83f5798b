using System;
using System.Data.SqlClient;

namespace QuaviZo.sources
{
  public partial class TVToolsLocalDatabase
  {
    /// <summary>
    /// Vérifie si un index existe sur une colonne spécifique.
    /// </summary>
    /// <param name="tableName">Nom de la table.</param>
    /// <param name="indexName">Nom de l'index.</param>
    /// <returns>True si l'index existe, False sinon.</returns>
    public bool DoesIndexExistSQL(ref SqlConnection myConnection, string tableName, string indexName)
    {
      bool indexExists = false;
			
      try
      {
        // The match is on the bare table name without schema, so a same-named table in another
        // schema also counts as having the index.
        string query = @"
            SELECT COUNT(1)
            FROM sys.indexes i
            INNER JOIN sys.objects o ON i.object_id = o.object_id
            WHERE o.name = @TableName
            AND i.name = @IndexName";

        SqlCommand command = new SqlCommand(query, myConnection);
        command.Parameters.AddWithValue("@TableName", tableName);
        command.Parameters.AddWithValue("@IndexName", indexName);

        int count = Convert.ToInt32(command.ExecuteScalar());
        indexExists = count > 0;
				
				command.Dispose();
				
      }
      catch (Exception ex)
      {
        // Any failure, including a closed connection, is recorded in error and turned into false
        // rather than thrown.
        error = "DoesIndexExist error=" + ex.Message;
				AjouteDebugSQL(error);
				
      }		
			
			return indexExists;
		}

		/// <summary>
    /// Crée un index sur la colonne indiquée si il n'existe pas déjà.
    /// </summary>
    /// <param name="tableName">Nom de la table.</param>
    /// <param name="indexName">Nom de l'index.</param>
    /// <param name="columnName">Nom de la colonne.</param>
    public void CreateIndexSQL(ref SqlConnection myConnection, string tableName, string indexName, string columnName)
    {
      try
      {
        // A failure inside the existence check is logged there and reads as "not found", so the
        // CREATE is still tried and its own error is logged here.
        if (!DoesIndexExistSQL(ref myConnection, tableName, indexName))
        {
          // Names are inserted as they are, not bracketed or parameterized, because DDL
          // identifiers cannot be bound as parameters; a name with spaces or a reserved word needs
          // its brackets from the caller.
          string query = string.Format("CREATE INDEX {0} ON {1} ({2});", indexName, tableName, columnName);
          SqlCommand command = new SqlCommand(query, myConnection);
          command.ExecuteNonQuery();
					command.Dispose();
					
          AjouteDebugSQL("Created index " + indexName + " on table " + tableName);										

				}
      }
      catch (Exception ex)
      {
        error = ex.Message;
				AjouteDebugSQL("Error creating index " + indexName + ": " + error);				
			}
			
		}

    /// <summary>
    /// Crée une contrainte de clé étrangère si elle n'existe pas déjà.
    /// </summary>
    /// <param name="tableName">Nom de la table à modifier.</param>
    /// <param name="columnName">Colonne de référence.</param>
    /// <param name="referencedTable">Table référencée.</param>
    /// <param name="referencedColumn">Colonne référencée.</param>
    public void CreateForeignKeySQL(ref SqlConnection myConnection, string tableName, string columnName, string referencedTable, string referencedColumn)
    {
      // Every failure is swallowed and logged, so callers get no signal beyond error and the debug
      // log.
      try
      {
        // Nom de la contrainte
        string constraintName = string.Format("FK_{0}_{1}_{2}", tableName, referencedTable, columnName);

        // Vérification si la contrainte existe déjà
        string checkConstraintQuery = @"
            SELECT COUNT(*)
            FROM sys.foreign_keys
            WHERE name = @ConstraintName";

        SqlCommand checkCommand = new SqlCommand(checkConstraintQuery, myConnection);
        checkCommand.Parameters.AddWithValue("@ConstraintName", constraintName);

        int constraintExists = Convert.ToInt32(checkCommand.ExecuteScalar());
				
				checkCommand.Dispose();
				
        // A constraint is added only when the count is exactly zero.
        if (constraintExists == 0)
        {
          // Requête pour ajouter la contrainte de clé étrangère
          string addConstraintQuery = string.Format(
              "ALTER TABLE {0} " +
              "ADD CONSTRAINT {1} " +
              "FOREIGN KEY ({2}) REFERENCES {3}({4});",
              tableName, constraintName, columnName, referencedTable, referencedColumn);

          SqlCommand addCommand = new SqlCommand(addConstraintQuery, myConnection);
          addCommand.ExecuteNonQuery();
					addCommand.Dispose();
					
          AjouteDebugSQL("Created foreign key " + constraintName + " on table " + tableName);
        }
      }
      catch (Exception ex)
      {
        error = ex.Message;
				AjouteDebugSQL("Error creating foreign key on table " + tableName + ": " + error);
			}			
		}
		
    /// <summary>
    /// Ajoute une contrainte par défaut si elle n'existe pas déjà.
    /// </summary>
    /// <param name="tableName">Nom de la table.</param>
    /// <param name="columnName">Nom de la colonne.</param>
    /// <param name="defaultValue">Valeur par défaut.</param>
    public void AddDefaultConstraintSQL(ref SqlConnection myConnection, string tableName, string columnName, string defaultValue)
    {
      try
      {
        // The name is built here but the check below looks for any default on the column, so an
        // existing default under another name also counts and no second one is added.
        string constraintName = string.Format("DF_{0}_{1}", tableName, columnName);

        string checkConstraintQuery = @"
            SELECT COUNT(*)
            FROM sys.default_constraints
            WHERE parent_object_id = OBJECT_ID(@TableName)
            AND COL_NAME(parent_object_id, parent_column_id) = @ColumnName";

        SqlCommand checkCommand = new SqlCommand(checkConstraintQuery, myConnection);
        checkCommand.Parameters.AddWithValue("@TableName", tableName);
        checkCommand.Parameters.AddWithValue("@ColumnName", columnName);

        int constraintExists = Convert.ToInt32(checkCommand.ExecuteScalar());
				
				checkCommand.Dispose();
				
        if (constraintExists == 0)
        {
          // defaultValue is pasted as raw SQL text, so a string default must arrive already
          // quoted, e.g. "'N'", while a number can be passed as "0".
          string addConstraintQuery = string.Format(
              "ALTER TABLE {0} ADD CONSTRAINT {1} DEFAULT {2} FOR {3};",
              tableName, constraintName, defaultValue, columnName);

          SqlCommand addCommand = new SqlCommand(addConstraintQuery, myConnection);
          addCommand.ExecuteNonQuery();
					addCommand.Dispose();
					
          AjouteDebugSQL("Added default constraint for " + columnName + " in table " + tableName);
        }
      }
      catch (Exception ex)
      {
        error = ex.Message;
				AjouteDebugSQL("Error adding default constraint for " + columnName + ": " + error);
			}
			
		}
	
	}
	
}
