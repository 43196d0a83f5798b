// Part of the database stand-ins (stubs/SqlServerCe and stubs/SqlServer): opens the SQLite file that
// stands for a database, builds translated commands with their parameters, and reads rows back
// with the types SQL Server would give them.
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using Mono.Data.Sqlite;

namespace System.Data.Sqlite.StandIn
{
    public static class SqliteFiles
    {
        public const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";

        /// <summary>The file named by "Data Source" in a CE connection string, with Windows separators made native.</summary>
        public static string DataSourceOf(string connectionString)
        {
            foreach (string part in (connectionString ?? "").Split(';'))
            {
                int eq = part.IndexOf('=');
                if (eq < 0) continue;
                string key = part.Substring(0, eq).Trim().ToLowerInvariant();
                if (key == "data source" || key == "datasource")
                    return NativePath(part.Substring(eq + 1).Trim().Trim('"', '\''));
            }
            return "";
        }

        public static string NativePath(string path)
        {
            return System.IO.Path.DirectorySeparatorChar == '/' ? path.Replace('\\', '/') : path;
        }

        public static SqliteConnection Open(string path)
        {
            var c = new SqliteConnection("Data Source=" + NativePath(path) + ";Version=3;DateTimeFormat=ISO8601;");
            c.Open();
            using (var cmd = new SqliteCommand("PRAGMA busy_timeout=10000; PRAGMA case_sensitive_like=OFF;", c)) cmd.ExecuteNonQuery();
            return c;
        }

        /// <summary>The rows GetSchema("Tables") gives: one per user table, TABLE_NAME filtered by restriction 2.</summary>
        public static DataTable Tables(SqliteConnection c, string[] restrictions)
        {
            var t = new DataTable("Tables");
            foreach (string col in new[] { "TABLE_CATALOG", "TABLE_SCHEMA", "TABLE_NAME", "TABLE_TYPE" }) t.Columns.Add(col, typeof(string));
            string name = restrictions != null && restrictions.Length > 2 ? restrictions[2] : null;
            using (var cmd = new SqliteCommand("SELECT name FROM sqlite_master WHERE type='table' AND name NOT LIKE 'sqlite_%'" + (name != null ? " AND name = @n COLLATE NOCASE" : "") + " ORDER BY name", c))
            {
                if (name != null) cmd.Parameters.AddWithValue("@n", name);
                using (var r = cmd.ExecuteReader())
                    while (r.Read()) t.Rows.Add(null, null, r.GetString(0), "TABLE");
            }
            return t;
        }

        /// <summary>A SQLite command for the translated text, with the parameters bound by name, or by position where the text uses '?'.</summary>
        public static SqliteCommand Command(SqliteConnection c, string sql, List<SqlTranslator.Param> parameters)
        {
            var cmd = new SqliteCommand(SqlTranslator.Translate(sql, parameters), c);
            foreach (var p in parameters)
                cmd.Parameters.AddWithValue(p.Name, Storable(p.Value));
            return cmd;
        }

        public static object Storable(object v)
        {
            if (v == null) return DBNull.Value;
            if (v is DateTime) return ((DateTime)v).ToString(DateFormat, CultureInfo.InvariantCulture);
            if (v is bool) return (bool)v ? 1 : 0;
            if (v is Enum) return Convert.ToInt32(v);
            return v;
        }

        /// <summary>ExecuteScalar as SQL Server answers it: identities as decimal, counts as int.</summary>
        public static object Scalar(SqliteCommand cmd)
        {
            using (var r = new TypedReader(cmd.ExecuteReader()))
            {
                if (!r.Read()) return null;
                return r.GetValue(0);
            }
        }
    }

    /// <summary>A reader whose values have the types SQL Server gives for the declared column types.</summary>
    public class TypedReader : DbDataReader
    {
        protected readonly DbDataReader inner;
        public TypedReader(DbDataReader inner) { this.inner = inner; }

        static Type TypeOf(string declared)
        {
            string d = (declared ?? "").ToUpperInvariant();
            if (d.StartsWith("BIGINT")) return typeof(long);
            if (d.Contains("INT")) return typeof(int);
            if (d.StartsWith("BIT")) return typeof(bool);
            if (d.Contains("DATE") || d.Contains("TIME")) return typeof(DateTime);
            if (d.StartsWith("FLOAT") || d.StartsWith("REAL") || d.StartsWith("DOUBLE")) return typeof(double);
            if (d.StartsWith("DECIMAL") || d.StartsWith("NUMERIC") || d.StartsWith("MONEY")) return typeof(decimal);
            if (d.Contains("BINARY") || d.StartsWith("IMAGE") || d.StartsWith("BLOB")) return typeof(byte[]);
            if (d.Length == 0) return null;
            return typeof(string);
        }

        object Raw(int i)
        {
            try { return inner.GetValue(i); }
            catch (FormatException) { return inner.GetString(i); }
            catch (InvalidCastException) { return inner.GetString(i); }
        }

        public override object GetValue(int i)
        {
            if (inner.IsDBNull(i)) return DBNull.Value;
            object v = Raw(i);
            Type t = TypeOf(inner.GetDataTypeName(i));
            if (t == null) return v is long && (long)v <= int.MaxValue && (long)v >= int.MinValue ? (object)(int)(long)v : v;
            if (v.GetType() == t) return v;
            if (t == typeof(bool))
            {
                string s = Convert.ToString(v, CultureInfo.InvariantCulture).Trim();
                if (s == "0" || s.Equals("false", StringComparison.OrdinalIgnoreCase) || s.Length == 0) return false;
                return true;
            }
            if (t == typeof(DateTime))
                return v is DateTime ? v : DateTime.Parse(Convert.ToString(v, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
            if (t == typeof(string)) return v is byte[] ? System.Text.Encoding.UTF8.GetString((byte[])v) : Convert.ToString(v, CultureInfo.InvariantCulture);
            if (t == typeof(byte[])) return v;
            if (t == typeof(int) && v is string && ((string)v).Equals("true", StringComparison.OrdinalIgnoreCase)) return 1;
            if (t == typeof(int) && v is string && ((string)v).Equals("false", StringComparison.OrdinalIgnoreCase)) return 0;
            return Convert.ChangeType(v, t, CultureInfo.InvariantCulture);
        }

        public override Type GetFieldType(int i) { return TypeOf(inner.GetDataTypeName(i)) ?? inner.GetFieldType(i); }
        public override string GetDataTypeName(int i) { return inner.GetDataTypeName(i); }
        public override int FieldCount { get { return inner.FieldCount; } }
        public override string GetName(int i) { return inner.GetName(i); }
        public override int GetOrdinal(string name) { return inner.GetOrdinal(name); }
        public override object this[int i] { get { return GetValue(i); } }
        public override object this[string name] { get { return GetValue(GetOrdinal(name)); } }
        public override bool IsDBNull(int i) { return inner.IsDBNull(i); }
        public override bool Read() { return inner.Read(); }
        public override bool NextResult() { return inner.NextResult(); }
        public override bool HasRows { get { return inner.HasRows; } }
        public override bool IsClosed { get { return inner.IsClosed; } }
        public override int RecordsAffected { get { return inner.RecordsAffected; } }
        public override int Depth { get { return 0; } }
        public override void Close() { inner.Close(); }
        public override DataTable GetSchemaTable()
        {
            DataTable t = inner.GetSchemaTable();
            if (t == null) return null;
            foreach (DataRow row in t.Rows)
            {
                Type ft = GetFieldType((int)row["ColumnOrdinal"]);
                if (ft != null) row["DataType"] = ft;
            }
            return t;
        }
        public override System.Collections.IEnumerator GetEnumerator() { return new DbEnumerator(this); }

        public override bool GetBoolean(int i) { return Convert.ToBoolean(GetValue(i)); }
        public override byte GetByte(int i) { return Convert.ToByte(GetValue(i)); }
        public override char GetChar(int i) { return Convert.ToChar(GetValue(i)); }
        public override DateTime GetDateTime(int i) { object v = GetValue(i); return v is DateTime ? (DateTime)v : DateTime.Parse(Convert.ToString(v, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture); }
        public override decimal GetDecimal(int i) { return Convert.ToDecimal(GetValue(i), CultureInfo.InvariantCulture); }
        public override double GetDouble(int i) { return Convert.ToDouble(GetValue(i), CultureInfo.InvariantCulture); }
        public override float GetFloat(int i) { return Convert.ToSingle(GetValue(i), CultureInfo.InvariantCulture); }
        public override Guid GetGuid(int i) { object v = GetValue(i); return v is Guid ? (Guid)v : new Guid(Convert.ToString(v)); }
        public override short GetInt16(int i) { return Convert.ToInt16(GetValue(i), CultureInfo.InvariantCulture); }
        public override int GetInt32(int i) { return Convert.ToInt32(GetValue(i), CultureInfo.InvariantCulture); }
        public override long GetInt64(int i) { return Convert.ToInt64(GetValue(i), CultureInfo.InvariantCulture); }
        public override string GetString(int i)
        {
            object v = GetValue(i);
            if (v is DBNull) throw new System.Data.SqlTypes.SqlNullValueException("Data is Null. This method or property cannot be called on Null values.");
            if (v is DateTime) return ((DateTime)v).ToString(SqliteFiles.DateFormat, CultureInfo.InvariantCulture);
            return Convert.ToString(v, CultureInfo.InvariantCulture);
        }
        public override int GetValues(object[] values)
        {
            int n = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < n; i++) values[i] = GetValue(i);
            return n;
        }
        public override long GetBytes(int i, long offset, byte[] buffer, int bufferOffset, int length)
        {
            byte[] b = (byte[])GetValue(i);
            if (buffer == null) return b.Length;
            int n = (int)Math.Max(0, Math.Min(length, b.Length - offset));
            Array.Copy(b, offset, buffer, bufferOffset, n);
            return n;
        }
        public override long GetChars(int i, long offset, char[] buffer, int bufferOffset, int length)
        {
            string s = GetString(i);
            if (buffer == null) return s.Length;
            int n = (int)Math.Max(0, Math.Min(length, s.Length - offset));
            s.CopyTo((int)offset, buffer, bufferOffset, n);
            return n;
        }
    }
}
