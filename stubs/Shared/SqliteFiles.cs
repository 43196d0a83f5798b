// Part of the database stand-ins (stubs/SqlServerCe and stubs/SqlServer): opens the SQLite file that
// stands for a database, builds translated commands with their parameters, and reads rows back
// with the types SQL Server would give them.
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using Mono.Data.Sqlite;

namespace System.Data.Sqlite.StandIn
{
    /// <summary>
    /// Opens the SQLite file that a connection string names and binds the parameters of translated
    /// SQL, storing dates as DateFormat text, bools as 0 or 1 and enums as ints. TypedReader wraps
    /// each reader and converts every value according to its column's declared type, so that
    /// callers get the types SQL Server would give. Command binds each parameter twice, once under
    /// its own name and once under its positional name, so the translated text may use either form.
    /// Connections from Open use WAL journaling and a 30-second busy timeout. The static
    /// constructor registers the NOCASE collation, which ignores case and trailing spaces, before
    /// any member of the class is used.
    /// </summary>
    public static class SqliteFiles
    {
        public const string DateFormat = SqlTranslator.DateFormat;

        static SqliteFiles()
        {
            SqliteFunction.RegisterFunction(typeof(NoCase));
        }

        /// <summary>Text columns are declared COLLATE NOCASE; in this process NOCASE compares as SQL Server's
        /// default collation does: case-insensitive, accent-sensitive, trailing spaces ignored.</summary>
        [SqliteFunction(Name = "NOCASE", FuncType = FunctionType.Collation)]
        sealed class NoCase : SqliteFunction
        {
            public override int Compare(string param1, string param2)
            {
                return string.Compare((param1 ?? "").TrimEnd(' '), (param2 ?? "").TrimEnd(' '), CultureInfo.InvariantCulture, CompareOptions.IgnoreCase);
            }
        }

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

        /// <summary>The path with Windows separators made native; where it does not exist as written, the
        /// existing file or folder whose name differs only in case (as MONO_IOMAP=all finds it).</summary>
        public static string NativePath(string path)
        {
            if (System.IO.Path.DirectorySeparatorChar != '/' || string.IsNullOrEmpty(path)) return path;
            path = path.Replace('\\', '/');
            if (System.IO.File.Exists(path) || System.IO.Directory.Exists(path)) return path;
            string[] parts = path.Split('/');
            string current = path.StartsWith("/") ? "/" : ".";
            for (int i = 0; i < parts.Length; i++)
            {
                if (parts[i].Length == 0) continue;
                string next = System.IO.Path.Combine(current, parts[i]);
                if (!System.IO.File.Exists(next) && !System.IO.Directory.Exists(next) && System.IO.Directory.Exists(current))
                    foreach (string e in System.IO.Directory.GetFileSystemEntries(current))
                        if (string.Equals(System.IO.Path.GetFileName(e), parts[i], StringComparison.OrdinalIgnoreCase)) { next = e; break; }
                current = next;
            }
            return path.StartsWith("/") ? current : current.Substring(2);
        }

        public static SqliteConnection Open(string path)
        {
            // WAL: readers and the writer of other connections do not wait for each other (SQL Server CE
            // locks rows, not the file).
            var c = new SqliteConnection("Data Source=" + NativePath(path) + ";Version=3;DateTimeFormat=ISO8601;Journal Mode=WAL;Default Timeout=30;");
            c.Open();
            using (var cmd = new SqliteCommand("PRAGMA busy_timeout=30000; PRAGMA case_sensitive_like=OFF;", c)) cmd.ExecuteNonQuery();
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

        /// <summary>The declared type of each column of a table (null when there is no such table).</summary>
        public static IDictionary<string, string> Columns(SqliteConnection c, string table)
        {
            var cols = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            using (var cmd = new SqliteCommand("PRAGMA table_info(\"" + table.Replace("\"", "\"\"") + "\")", c))
            using (var r = cmd.ExecuteReader())
                while (r.Read()) cols[Convert.ToString(r["name"])] = Convert.ToString(r["type"]);
            return cols.Count == 0 ? null : cols;
        }

        /// <summary>A SQLite command for the translated text, with the parameters bound by name, and by
        /// position where the text uses '?'.</summary>
        public static SqliteCommand Command(SqliteConnection c, string sql, List<SqlTranslator.Param> parameters)
        {
            var cmd = new SqliteCommand(SqlTranslator.Translate(sql, parameters, table => Columns(c, table)), c);
            for (int i = 0; i < parameters.Count; i++)
            {
                object v = Storable(parameters[i]);
                cmd.Parameters.AddWithValue(parameters[i].Name, v);
                cmd.Parameters.AddWithValue(SqlTranslator.PositionalName(i), v);
            }
            return cmd;
        }

        public static object Storable(object v)
        {
            if (v == null) return DBNull.Value;
            if (v is DateTime) return ((DateTime)v).ToString(DateFormat, CultureInfo.InvariantCulture);
            if (v is bool) return (bool)v ? 1 : 0;
            if (v is Enum) return Convert.ToInt32(v);
            if (v is char) return v.ToString();
            if (v is Guid) return v.ToString();
            return v;
        }

        /// <summary>A parameter's value as its SQL type stores it (a date given as text stored as DateFormat, 'true' into BIT as 1).</summary>
        public static object Storable(SqlTranslator.Param p)
        {
            string s = p.Value as string;
            if (s != null && p.Kind == SqlTranslator.Kind.DateTime)
            {
                DateTime d;
                if (SqlTranslator.ParseDate(s, out d)) return d.ToString(DateFormat, CultureInfo.InvariantCulture);
            }
            if (s != null && (p.Kind == SqlTranslator.Kind.Bit || p.Kind == SqlTranslator.Kind.Int))
            {
                if (s.Trim().Equals("true", StringComparison.OrdinalIgnoreCase)) return 1;
                if (s.Trim().Equals("false", StringComparison.OrdinalIgnoreCase)) return 0;
            }
            return Storable(p.Value);
        }

        /// <summary>ExecuteScalar as SQL Server answers it: the first column of the first row (null when
        /// there is none), identities as decimal, counts as int.</summary>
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

        bool IsIdentity(int i) { return inner.GetName(i) == SqlTranslator.IdentityColumn.Trim('[', ']'); }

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
            if (IsIdentity(i)) return Convert.ToDecimal(v, CultureInfo.InvariantCulture);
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
            {
                DateTime d;
                if (SqlTranslator.ParseDate(Convert.ToString(v, CultureInfo.InvariantCulture), out d)) return d;
                throw new FormatException("The stored value '" + v + "' of column " + inner.GetName(i) + " is not a date.");
            }
            if (t == typeof(string)) return v is byte[] ? System.Text.Encoding.UTF8.GetString((byte[])v) : Convert.ToString(v, CultureInfo.InvariantCulture);
            if (t == typeof(byte[])) return v is string ? System.Text.Encoding.UTF8.GetBytes((string)v) : v;
            if (v is string && (t == typeof(int) || t == typeof(long)))
            {
                string s = ((string)v).Trim();
                if (s.Equals("true", StringComparison.OrdinalIgnoreCase)) return Convert.ChangeType(1, t);
                if (s.Equals("false", StringComparison.OrdinalIgnoreCase) || s.Length == 0) return Convert.ChangeType(0, t);
            }
            return Convert.ChangeType(v, t, CultureInfo.InvariantCulture);
        }

        public override Type GetFieldType(int i)
        {
            if (IsIdentity(i)) return typeof(decimal);
            Type t = TypeOf(inner.GetDataTypeName(i)) ?? inner.GetFieldType(i);
            return t == typeof(long) && TypeOf(inner.GetDataTypeName(i)) == null ? typeof(int) : t;
        }
        public override string GetDataTypeName(int i) { return inner.GetDataTypeName(i); }
        public override int FieldCount { get { return inner.FieldCount; } }
        public override string GetName(int i) { return IsIdentity(i) ? "" : inner.GetName(i); }
        public override int GetOrdinal(string name)
        {
            for (int i = 0; i < FieldCount; i++) if (GetName(i) == name) return i;
            for (int i = 0; i < FieldCount; i++) if (string.Equals(GetName(i), name, StringComparison.OrdinalIgnoreCase)) return i;
            throw new IndexOutOfRangeException(name);
        }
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

        /// <summary>
        /// SqlDataReader's typed getters throw InvalidCastException unless the column already has
        /// the requested type; the getters here convert the value with Convert instead, so a
        /// decimal identity read through GetInt32 succeeds.
        /// </summary>
        public override bool GetBoolean(int i) { return Convert.ToBoolean(GetValue(i)); }
        public override byte GetByte(int i) { return Convert.ToByte(GetValue(i)); }
        /// <summary>
        /// SqlDataReader.GetChar throws NotSupportedException; this reader converts the value with
        /// Convert.ToChar instead.
        /// </summary>
        public override char GetChar(int i) { return Convert.ToChar(GetValue(i)); }
        public override DateTime GetDateTime(int i)
        {
            object v = GetValue(i);
            if (v is DateTime) return (DateTime)v;
            DateTime d;
            if (SqlTranslator.ParseDate(Convert.ToString(v, CultureInfo.InvariantCulture), out d)) return d;
            throw new InvalidCastException("The value of column " + GetName(i) + " is not a date.");
        }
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
            // SqlDataReader.GetString throws InvalidCastException on a date column; here a date is
            // formatted with DateFormat instead.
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
