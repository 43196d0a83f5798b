// Stand-in for Microsoft SQL Server Compact 4.0 (assembly System.Data.SqlServerCe).
// Only the members the project calls. The .sdf file named by "Data Source" is a SQLite file;
// each statement is translated by stubs/Shared/SqlTranslator and run by Mono.Data.Sqlite.
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Sqlite.StandIn;
using Mono.Data.Sqlite;

[assembly: System.Reflection.AssemblyVersion("4.0.0.0")]

namespace System.Data.SqlServerCe
{
    public class SqlCeException : DbException
    {
        public SqlCeException(string message, Exception inner) : base(message, inner) { }
    }

    public enum RepairOption { DeleteCorruptedRows, RecoverCorruptedRows, RecoverAllPossibleRows, RecoverAllOrFail }

    public class SqlCeConnection : DbConnection
    {
        string connectionString = "";
        internal SqliteConnection inner;

        public SqlCeConnection() { }
        public SqlCeConnection(string connectionString) { this.connectionString = connectionString; }

        public override string ConnectionString { get { return connectionString; } set { connectionString = value; } }
        public override string Database { get { return DataSource; } }
        public override string DataSource { get { return SqliteFiles.DataSourceOf(connectionString); } }
        /// <summary>
        /// The version string is fixed in this stub, while SQL Server Compact reports the version
        /// of the engine that is actually loaded.
        /// </summary>
        public override string ServerVersion { get { return "4.0.8876.1"; } }
        public override ConnectionState State { get { return inner == null ? ConnectionState.Closed : inner.State; } }

        public override void Open()
        {
            if (State == ConnectionState.Open) return;
            string path = DataSource;
            if (!System.IO.File.Exists(path))
                throw new SqlCeException("The database file cannot be found. Check the path to the database. [ Data Source = " + path + " ]", null);
            inner = SqliteFiles.Open(path);
        }

        public override void Close()
        {
            if (inner != null) { inner.Close(); inner.Dispose(); inner = null; }
        }

        public override void ChangeDatabase(string databaseName) { throw new NotSupportedException(); }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            // The isolation level argument is ignored, and the transaction returned is the SQLite
            // connection's own transaction rather than a SqlCeTransaction.
            return inner.BeginTransaction();
        }

        public new SqlCeCommand CreateCommand() { return new SqlCeCommand(null, this); }
        protected override DbCommand CreateDbCommand() { return CreateCommand(); }

        public override DataTable GetSchema(string collectionName, string[] restrictionValues)
        {
            if (inner == null) throw new InvalidOperationException("The connection is not open.");
            if (!string.Equals(collectionName, "Tables", StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("The requested collection (" + collectionName + ") is not defined.");
            return SqliteFiles.Tables(inner, restrictionValues);
        }

        protected override void Dispose(bool disposing) { if (disposing) Close(); base.Dispose(disposing); }
    }

    public sealed class SqlCeParameter : DbParameter
    {
        /// <summary>
        /// SqlDbType and DbType are independent properties in this stub, so setting one leaves the
        /// other unchanged; in SQL Server Compact, setting either one updates the other.
        /// </summary>
        public SqlDbType SqlDbType { get; set; }
        public override DbType DbType { get; set; }
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; }
        public override int Size { get; set; }
        public override string SourceColumn { get; set; }
        public override bool SourceColumnNullMapping { get; set; }
        public override object Value { get; set; }
        /// <summary>
        /// Empty in this stub, so DbType is not reset; SQL Server Compact resets it to the type
        /// inferred from Value.
        /// </summary>
        public override void ResetDbType() { }
    }

    public sealed class SqlCeParameterCollection : DbParameterCollection
    {
        readonly List<SqlCeParameter> items = new List<SqlCeParameter>();

        public SqlCeParameter Add(string parameterName, SqlDbType type)
        {
            var p = new SqlCeParameter { ParameterName = parameterName, SqlDbType = type };
            items.Add(p);
            return p;
        }
        public SqlCeParameter Add(string parameterName, SqlDbType type, int size)
        {
            var p = Add(parameterName, type);
            p.Size = size;
            return p;
        }
        public SqlCeParameter AddWithValue(string parameterName, object value)
        {
            // SqlDbType keeps its enum default here instead of being inferred from the value's
            // type as SQL Server Compact does, and Build then classifies the parameter by that
            // default.
            var p = new SqlCeParameter { ParameterName = parameterName, Value = value };
            items.Add(p);
            return p;
        }
        public new SqlCeParameter this[int index] { get { return items[index]; } }
        public new SqlCeParameter this[string name] { get { return items[IndexOf(name)]; } }

        public override int Add(object value) { items.Add((SqlCeParameter)value); return items.Count - 1; }
        public override void AddRange(Array values) { foreach (object v in values) Add(v); }
        public override void Clear() { items.Clear(); }
        public override bool Contains(object value) { return items.Contains((SqlCeParameter)value); }
        public override bool Contains(string value) { return IndexOf(value) >= 0; }
        public override void CopyTo(Array array, int index) { ((ICollection)items).CopyTo(array, index); }
        public override int Count { get { return items.Count; } }
        public override IEnumerator GetEnumerator() { return items.GetEnumerator(); }
        public override int IndexOf(object value) { return items.IndexOf((SqlCeParameter)value); }
        public override int IndexOf(string parameterName) { return items.FindIndex(p => string.Equals(p.ParameterName, parameterName, StringComparison.OrdinalIgnoreCase)); }
        public override void Insert(int index, object value) { items.Insert(index, (SqlCeParameter)value); }
        public override bool IsFixedSize { get { return false; } }
        public override bool IsReadOnly { get { return false; } }
        public override bool IsSynchronized { get { return false; } }
        public override void Remove(object value) { items.Remove((SqlCeParameter)value); }
        public override void RemoveAt(int index) { items.RemoveAt(index); }
        public override void RemoveAt(string parameterName) { items.RemoveAt(IndexOf(parameterName)); }
        public override object SyncRoot { get { return items; } }
        protected override DbParameter GetParameter(int index) { return items[index]; }
        protected override DbParameter GetParameter(string parameterName) { return items[IndexOf(parameterName)]; }
        protected override void SetParameter(int index, DbParameter value) { items[index] = (SqlCeParameter)value; }
        protected override void SetParameter(string parameterName, DbParameter value) { items[IndexOf(parameterName)] = (SqlCeParameter)value; }
    }

    public sealed class SqlCeCommand : DbCommand
    {
        readonly SqlCeParameterCollection parameters = new SqlCeParameterCollection();

        public SqlCeCommand() { }
        public SqlCeCommand(string commandText) { CommandText = commandText; }
        public SqlCeCommand(string commandText, SqlCeConnection connection) { CommandText = commandText; Connection = connection; }

        public override string CommandText { get; set; }
        public override int CommandTimeout { get; set; }
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public new SqlCeConnection Connection { get; set; }
        protected override DbConnection DbConnection { get { return Connection; } set { Connection = (SqlCeConnection)value; } }
        public new SqlCeParameterCollection Parameters { get { return parameters; } }
        protected override DbParameterCollection DbParameterCollection { get { return parameters; } }
        protected override DbTransaction DbTransaction { get; set; }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        public override void Cancel() { }
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() { return new SqlCeParameter(); }

        SqliteCommand Build()
        {
            if (Connection == null || Connection.inner == null)
                throw new InvalidOperationException("ExecuteReader requires an open and available Connection. The connection's current state is Closed.");
            var list = new List<SqlTranslator.Param>();
            foreach (SqlCeParameter p in parameters)
            {
                object v = p.Value;
                // An input value longer than the parameter's size is cut to that size.
                if (v is string && p.Size > 0 && ((string)v).Length > p.Size && SqlTranslator.KindOf(p.SqlDbType) == SqlTranslator.Kind.Text)
                    v = ((string)v).Substring(0, p.Size);
                list.Add(new SqlTranslator.Param(p.ParameterName, v, SqlTranslator.KindOf(p.SqlDbType)));
            }
            return SqliteFiles.Command(Connection.inner, CommandText, list);
        }

        T Run<T>(Func<SqliteCommand, T> f)
        {
            try
            {
                using (var c = Build()) return f(c);
            }
            catch (SqliteException e)
            {
                throw new SqlCeException(e.Message + " [" + CommandText + "]", e);
            }
        }

        public override int ExecuteNonQuery() { return Run(c => c.ExecuteNonQuery()); }
        public override object ExecuteScalar() { return Run(c => SqliteFiles.Scalar(c)); }
        public new SqlCeDataReader ExecuteReader() { return ExecuteReader(CommandBehavior.Default); }
        public new SqlCeDataReader ExecuteReader(CommandBehavior behavior)
        {
            var owner = Connection;
            return Run(c => new SqlCeDataReader(c.ExecuteReader(), (behavior & CommandBehavior.CloseConnection) != 0 ? owner : null, CommandText));
        }
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) { return ExecuteReader(behavior); }
    }

    public sealed class SqlCeDataReader : TypedReader
    {
        readonly SqlCeConnection closeWith;
        readonly string commandText;
        internal SqlCeDataReader(DbDataReader inner, SqlCeConnection closeWith, string commandText) : base(inner) { this.closeWith = closeWith; this.commandText = commandText; }
        public override bool Read()
        {
            try { return base.Read(); }
            catch (SqliteException e) { throw new SqlCeException(e.Message + " [" + commandText + "]", e); }
        }
        public override void Close()
        {
            base.Close();
            if (closeWith != null) closeWith.Close();
        }
    }

    public sealed class SqlCeDataAdapter
    {
        readonly SqlCeCommand select;
        public SqlCeDataAdapter(string selectCommandText, SqlCeConnection connection) { select = new SqlCeCommand(selectCommandText, connection); }
        /// <summary>Adds the columns of the result (even when it has no rows) and its rows; opens and
        /// closes the connection itself when it is closed.</summary>
        public int Fill(DataTable table)
        {
            bool open = select.Connection.State != ConnectionState.Open;
            if (open) select.Connection.Open();
            try
            {
                using (var r = select.ExecuteReader())
                {
                    var ordinals = new int[r.FieldCount];
                    for (int i = 0; i < r.FieldCount; i++)
                    {
                        string name = r.GetName(i);
                        if (name.Length == 0) name = "Column" + (i + 1);
                        int k = table.Columns.IndexOf(name);
                        if (k < 0) k = table.Columns.Add(name, r.GetFieldType(i)).Ordinal;
                        ordinals[i] = k;
                    }
                    int n = 0;
                    table.BeginLoadData();
                    while (r.Read())
                    {
                        DataRow row = table.NewRow();
                        for (int i = 0; i < r.FieldCount; i++) row[ordinals[i]] = r.GetValue(i);
                        table.Rows.Add(row);
                        n++;
                    }
                    table.EndLoadData();
                    return n;
                }
            }
            finally
            {
                if (open) select.Connection.Close();
            }
        }
    }

    /// <summary>The provider registered as "System.Data.SqlServerCe.4.0" (DbProviderFactories).</summary>
    public sealed class SqlCeProviderFactory : DbProviderFactory
    {
        public static readonly SqlCeProviderFactory Instance = new SqlCeProviderFactory();
        public override DbConnection CreateConnection() { return new SqlCeConnection(); }
        public override DbCommand CreateCommand() { return new SqlCeCommand(); }
        public override DbParameter CreateParameter() { return new SqlCeParameter(); }
    }

    public sealed class SqlCeEngine : IDisposable
    {
        public SqlCeEngine() { }
        public SqlCeEngine(string connectionString) { LocalConnectionString = connectionString; }
        public string LocalConnectionString { get; set; }
        string Path { get { return SqliteFiles.DataSourceOf(LocalConnectionString); } }

        SqliteConnection OpenFile()
        {
            if (!System.IO.File.Exists(Path))
                throw new SqlCeException("The database file cannot be found. Check the path to the database. [ Data Source = " + Path + " ]", null);
            return SqliteFiles.Open(Path);
        }

        void Run(string sql)
        {
            try
            {
                using (var c = OpenFile())
                using (var cmd = new SqliteCommand(sql, c)) cmd.ExecuteNonQuery();
            }
            catch (SqliteException e) { throw new SqlCeException(e.Message, e); }
        }

        /// <summary>Rewrites the file without its free pages (into the file named by connectionString when one
        /// is given), folding the write-ahead log into it so that a copy of the file alone is complete.</summary>
        public void Compact(string connectionString)
        {
            string dest = string.IsNullOrEmpty(connectionString) ? null : SqliteFiles.DataSourceOf(connectionString);
            if (dest == null || dest == Path) Run("VACUUM; PRAGMA wal_checkpoint(TRUNCATE);");
            else Run("VACUUM INTO '" + dest.Replace("'", "''") + "'");
        }
        public void Shrink() { Run("VACUUM; PRAGMA wal_checkpoint(TRUNCATE);"); }
        public bool Verify()
        {
            try
            {
                using (var c = OpenFile())
                using (var cmd = new SqliteCommand("PRAGMA integrity_check", c))
                    return "ok".Equals(Convert.ToString(cmd.ExecuteScalar()));
            }
            catch (SqliteException) { return false; }
        }
        /// <summary>
        /// Both arguments are ignored, and the file is always reindexed and rebuilt in place; SQL
        /// Server Compact applies the chosen RepairOption and writes the repaired database to the
        /// file named by connectionString.
        /// </summary>
        public void Repair(string connectionString, RepairOption options) { Run("REINDEX; VACUUM; PRAGMA wal_checkpoint(TRUNCATE);"); }
        public void Dispose() { }
    }
}
