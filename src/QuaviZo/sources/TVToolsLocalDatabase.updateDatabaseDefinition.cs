/*
 * Updates the database schema for whichever provider TVT.typeDB selects, on a connection opened
 * just for the update. Each provider method clears the shared error field, opens its connection,
 * hands it by ref to a schema-updating overload, then closes and disposes the connection whatever
 * happened. The string returned is the error field: null on success, otherwise a message.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Brings the schema of the database up to date (the variant of TVT.typeDB) on a
        /// connection of its own. null when it went through, otherwise the error text.
        /// </summary>
        public string updateDatabaseDefinition()
        {
            // A value of 1 picks the CE variant and 2 picks SQL Server; any other value, including
            // 0, falls back to OLE DB.
            switch (TVT.typeDB)
            {
                case 1:
                    return updateDatabaseDefinitionCE();
                case 2:
                    return updateDatabaseDefinitionSQL();
                default:
                    return updateDatabaseDefinitionOLE();
            }
        }

        public string updateDatabaseDefinitionSQL()
        {
            // The field is cleared first because it is shared, so a message left by an earlier
            // call would otherwise be reported as this call's failure.
            error = null;
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // logs and keeps its first failure in error, never throws
                    updateDatabaseDefinitionSQL(ref myConnection, false);
                }
            }
            catch (Exception ex)
            {
                if (ex.Message != null) TVT.AjouteDebug("updateDatabaseDefinitionSQL error:" + ex.Message);
                // The overload never throws, so this catch is reached only through the constructor
                // or Open, such as a bad connection string or an unreachable server.
                error = ex.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    // Close is called only on an open connection, so a failed Open goes straight
                    // to Dispose.
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            return (error);
        }

        public string updateDatabaseDefinitionOLE()
        {
            // Failures inside the OLE overload are only logged, so error is non-null here only
            // when creating or opening the connection failed.
            error = null;
            OleDbConnection myConnection = null;
            try
            {
                myConnection = new OleDbConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // logs its own failures, never throws
                    updateDatabaseDefinition(ref myConnection);
                }
            }
            catch (Exception ex)
            {
                if (ex.Message != null) TVT.AjouteDebug("updateDatabaseDefinitionOLE error:" + ex.Message);
                error = ex.Message;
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
            return (error);
        }
    }
}
