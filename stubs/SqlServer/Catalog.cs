// Stand-in for SQL Server: the databases. Each database name is a SQLite file <data>/<name>.sqlite,
// created with the base schema when first opened. Also the catalog views (sys.objects, sys.indexes,
// sys.columns, sys.default_constraints, sys.foreign_keys, and INFORMATION_SCHEMA.TABLES, which
// SqlClient's GetSchema("Tables") reads) as temporary SQLite views, DEFAULT constraints added to
// existing columns, and the xml methods (.modify replace value of, .value) as SQLite functions.
using System;
using System.Collections.Generic;
using System.Data.Sqlite.StandIn;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>
    /// Opens one SQLite file per database name under DataDir, building a new file from the
    /// SchemaPath script under a shared lock, and gives each connection temporary views named like
    /// the catalog views. Rewrite turns sys.* and INFORMATION_SCHEMA.TABLES names, OBJECT_ID,
    /// COL_NAME, integer CAST and xml .modify/.value calls into queries on those views and calls to
    /// xml_replace, xml_value and tsql_int. RegisterFunctions must run before any rewritten
    /// statement uses those functions.
    /// </summary>
    public static class Catalog
    {
        const RegexOptions I = RegexOptions.IgnoreCase | RegexOptions.CultureInvariant | RegexOptions.Singleline;
        public static string DataDir = ".";
        public static string SchemaPath;
        static readonly object gate = new object();

        public static void RegisterFunctions()
        {
            SqliteFunction.RegisterFunction(typeof(XmlReplace));
            SqliteFunction.RegisterFunction(typeof(XmlValue));
            SqliteFunction.RegisterFunction(typeof(ToInt));
        }

        /// <summary>The connection to a database's file, made with the base schema if it is new.</summary>
        public static SqliteConnection Open(string database)
        {
            if (database.Length == 0 || database.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || database.StartsWith("."))
                throw new SqlError(4060, "Cannot open database \"" + database + "\" requested by the login. The login failed.");
            string path = SqliteFiles.NativePath(Path.Combine(DataDir, database + ".sqlite")); // an existing file whose name differs in case is the same database
            // A database that does not exist yet is created here, whereas SQL Server rejects the
            // login with error 4060.
            lock (gate)
                if (!File.Exists(path)) Create(path, SchemaPath == null ? new string[0] : new[] { SchemaPath });
            var c = SqliteFiles.Open(path);
            Views(c, database);
            return c;
        }

        /// <summary>A new SQLite file with the schema scripts applied in order (statements end with ';' at a line end).</summary>
        public static void Create(string path, string[] schemaPaths)
        {
            try
            {
                using (var c = SqliteFiles.Open(path))
                {
                    string name = Path.GetFileNameWithoutExtension(path);
                    Views(c, name);
                    foreach (string schema in schemaPaths) new Session(name, c).Script(File.ReadAllText(schema));
                }
            }
            catch
            {
                try { File.Delete(path); } catch (IOException) { }
                throw;
            }
        }

        static void Views(SqliteConnection c, string database)
        {
            string db = database.Replace("'", "''");
            const string Tables = "FROM main.sqlite_master m WHERE m.type IN ('table', 'view') AND m.name NOT LIKE 'sqlite!_%' ESCAPE '!'";
            const string Cols = "FROM main.sqlite_master m JOIN pragma_table_info(m.name) p WHERE m.type = 'table' AND m.name NOT LIKE 'sqlite!_%' ESCAPE '!'";
            // Here object_id is the lowercased table name, a text, where SQL Server gives an int.
            // Every index reports type 2 NONCLUSTERED, though SQL Server reports a clustered index
            // as type 1.
            string[] views =
            {
                "sys_objects AS SELECT lower(m.name) AS object_id, m.name COLLATE NOCASE AS name, 1 AS schema_id, NULL AS parent_object_id, CASE m.type WHEN 'table' THEN 'U' ELSE 'V' END AS type, CASE m.type WHEN 'table' THEN 'USER_TABLE' ELSE 'VIEW' END AS type_desc " + Tables,
                "sys_indexes AS SELECT lower(m.name) AS object_id, l.name COLLATE NOCASE AS name, l.seq + 1 AS index_id, 2 AS type, 'NONCLUSTERED' AS type_desc, l.\"unique\" AS is_unique, l.origin = 'pk' AS is_primary_key FROM main.sqlite_master m JOIN pragma_index_list(m.name) l WHERE m.type = 'table'",
                "sys_columns AS SELECT lower(m.name) AS object_id, p.name COLLATE NOCASE AS name, p.cid + 1 AS column_id, p.type AS type_name, 1 - p.\"notnull\" AS is_nullable " + Cols,
                "sys_default_constraints AS SELECT 'DF_' || m.name || '_' || p.name AS name, lower('DF_' || m.name || '_' || p.name) AS object_id, lower(m.name) AS parent_object_id, p.cid + 1 AS parent_column_id, '(' || p.dflt_value || ')' AS definition, 'D' AS type " + Cols + " AND p.dflt_value IS NOT NULL",
                "sys_foreign_keys AS SELECT 'FK_' || m.name || '_' || f.\"table\" || '_' || f.\"from\" AS name, lower(m.name) AS parent_object_id, lower(f.\"table\") AS referenced_object_id FROM main.sqlite_master m JOIN pragma_foreign_key_list(m.name) f WHERE m.type = 'table'",
                "isc_TABLES AS SELECT '" + db + "' AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, m.name COLLATE NOCASE AS TABLE_NAME, CASE m.type WHEN 'table' THEN 'BASE TABLE' ELSE 'VIEW' END AS TABLE_TYPE " + Tables,
            };
            foreach (string v in views)
                using (var cmd = new SqliteCommand("CREATE TEMP VIEW IF NOT EXISTS " + v, c)) cmd.ExecuteNonQuery();
        }

        /// <summary>Server-side names and calls: sys.* and INFORMATION_SCHEMA.TABLES views, OBJECT_ID, COL_NAME,
        /// the xml methods; then the T-SQL calls of the shared translator.</summary>
        public static string Rewrite(string sql)
        {
            sql = XmlMethods(sql);
            sql = SqlTranslator.OnCode(sql, code =>
            {
                code = Regex.Replace(code, @"(\[sys\]|\bsys)\s*\.\s*\[?(objects|indexes|columns|default_constraints|foreign_keys)\b\]?", "sys_$2", I);
                return Regex.Replace(code, @"(\[INFORMATION_SCHEMA\]|\bINFORMATION_SCHEMA)\s*\.\s*\[?TABLES\b\]?", "isc_TABLES", I);
            });
            return SqlTranslator.TSqlCalls(sql, Call);
        }

        static string Call(string name, List<string> a)
        {
            switch (name)
            {
                case "OBJECT_ID":
                    // Any object-type argument to OBJECT_ID is ignored, so a name of another kind
                    // still yields an id, unlike SQL Server, which then gives NULL.
                    return a.Count >= 1 ? "(SELECT so.object_id FROM sys_objects so WHERE so.name = " + BareName(a[0]) + ")" : null;
                case "COL_NAME":
                    return a.Count == 2 ? "(SELECT sc.name FROM sys_columns sc WHERE sc.object_id = " + a[0] + " AND sc.column_id = " + a[1] + ")" : null;
                case "CAST":
                    {
                        // to an integer type: a text that is no whole number is an error, as on SQL Server
                        Match m = a.Count == 1 ? Regex.Match(a[0], @"^(?<x>.*)\s+AS\s+(INT|BIGINT|SMALLINT|TINYINT)\s*$", I) : Match.Empty;
                        return m.Success ? "tsql_int(" + m.Groups["x"].Value + ")" : null;
                    }
            }
            return null;
        }

        /// <summary>SQL for a name without brackets and dbo. prefix.</summary>
        static string BareName(string x)
        {
            if (Regex.IsMatch(x, @"^N'", I)) x = x.Substring(1);
            return "replace(replace(replace(replace(" + x + ", '[', ''), ']', ''), 'dbo.', ''), 'DBO.', '')";
        }

        /// <summary>col.modify('replace value of (path/text())[1] with …') and col.value('(path)[1]', 'type') as
        /// the SQLite functions xml_replace and xml_value.</summary>
        static string XmlMethods(string sql)
        {
            if (sql.IndexOf(".modify", StringComparison.OrdinalIgnoreCase) < 0 && sql.IndexOf(".value", StringComparison.OrdinalIgnoreCase) < 0) return sql;
            var sb = new StringBuilder();
            int i = 0;
            while (i < sql.Length)
            {
                char c = sql[i];
                if (c == '\'' || c == '"' || c == '[')
                {
                    int j = SqlTranslator.SkipQuoted(sql, i);
                    sb.Append(sql, i, j - i);
                    i = j;
                    continue;
                }
                Match m = c == '.' ? new Regex(@"\G\.(modify|value)\s*\(", I).Match(sql, i) : Match.Empty;
                Match col = m.Success ? Regex.Match(sb.ToString(), @"((\[[^\]]+\]|\w+)\.)*(\[[^\]]+\]|\w+)$") : Match.Empty;
                int close = m.Success ? SqlTranslator.MatchParen(sql, i + m.Length - 1) : -1;
                if (col.Success && close > 0)
                {
                    var args = SqlTranslator.SplitTop(sql.Substring(i + m.Length, close - i - m.Length), ',');
                    string target = col.Value, method = m.Groups[1].Value.ToLowerInvariant(), rep = null;
                    if (method == "modify" && args.Count == 1)
                    {
                        Match x = Regex.Match(Unstring(args[0]), @"^\s*replace\s+value\s+of\s+\(?\s*(?<p>.*?)(?:/text\(\))?\s*\)?\s*(?:\[\s*1\s*\])?\s+with\s+(?<v>.*?)\s*$", I);
                        if (x.Success)
                        {
                            string v = x.Groups["v"].Value;
                            Match var = Regex.Match(v, @"^sql:variable\(\s*""(@\w+)""\s*\)$", I);
                            Match colv = Regex.Match(v, @"^sql:column\(\s*""([^""]+)""\s*\)$", I);
                            if (var.Success) v = var.Groups[1].Value;
                            else if (colv.Success) v = colv.Groups[1].Value;
                            else v = "'" + v.Trim('"', '(', ')', ' ').Replace("'", "''") + "'";
                            rep = target + " = xml_replace(" + target + ", '" + XPath(x.Groups["p"].Value) + "', " + v + ")";
                        }
                    }
                    else if (method == "value" && args.Count == 2)
                        rep = "xml_value(" + target + ", '" + XPath(Unstring(args[0])) + "', " + args[1].Trim() + ")";
                    if (rep != null)
                    {
                        sb.Length -= col.Length;
                        sb.Append(rep);
                        i = close + 1;
                        continue;
                    }
                }
                sb.Append(c);
                i++;
            }
            return sb.ToString();
        }

        static string Unstring(string arg)
        {
            arg = arg.Trim();
            if (arg.StartsWith("N'", StringComparison.OrdinalIgnoreCase)) arg = arg.Substring(1);
            return arg.Length >= 2 && arg[0] == '\'' ? arg.Substring(1, arg.Length - 2).Replace("''", "'") : arg;
        }

        /// <summary>An XQuery path such as (/a/b)[1] as an XPath for the first node, quoted for SQL.</summary>
        static string XPath(string p)
        {
            p = p.Trim();
            p = Regex.Replace(p, @"^\((.*)\)\s*\[\s*1\s*\]$", "$1", I).Trim();
            p = Regex.Replace(p, @"\[\s*1\s*\]$", "");
            return p.Replace("'", "''");
        }

        /// <summary>Adds DEFAULT (expr) to a column of an existing table by editing its stored definition,
        /// the way SQLite documents for changing defaults.</summary>
        public static void AddDefault(SqliteConnection c, string table, string column, string expr)
        {
            string sql;
            using (var cmd = new SqliteCommand("SELECT sql FROM sqlite_master WHERE type = 'table' AND name = @t COLLATE NOCASE", c))
            {
                cmd.Parameters.AddWithValue("@t", table);
                sql = cmd.ExecuteScalar() as string;
            }
            if (sql == null) throw new SqlError(4902, "Cannot find the object \"" + table + "\" because it does not exist or you do not have permissions.");
            int open = sql.IndexOf('('), close = SqlTranslator.MatchParen(sql, open);
            var defs = SqlTranslator.SplitTop(sql.Substring(open + 1, close - open - 1), ',');
            int k = defs.FindIndex(d => Unquote(Regex.Match(d, @"^\s*(\[[^\]]+\]|""[^""]+""|`[^`]+`|\S+)").Value.Trim()).Equals(column, StringComparison.OrdinalIgnoreCase));
            if (k < 0) throw new SqlError(1752, "Column '" + column + "' in table '" + table + "' is invalid for creating a default constraint.");
            string def = defs[k];
            string masked = Parser.Mask(def);
            Match old = Regex.Match(masked, @"\s+DEFAULT\s+", I);
            if (old.Success)
            {
                int from = old.Index + old.Length, to = from;
                if (def[from] == '(') to = SqlTranslator.MatchParen(def, from) + 1;
                else if (def[from] == '\'' || def[from] == '"') to = SqlTranslator.SkipQuoted(def, from);
                else while (to < def.Length && !char.IsWhiteSpace(def[to])) to++;
                def = def.Substring(0, old.Index) + def.Substring(to);
            }
            defs[k] = def.TrimEnd() + " DEFAULT (" + expr.Trim().TrimEnd(';') + ")";
            string created = sql.Substring(0, open + 1) + string.Join(",", defs) + sql.Substring(close);
            long version;
            using (var cmd = new SqliteCommand("PRAGMA schema_version", c)) version = Convert.ToInt64(cmd.ExecuteScalar());
            using (var cmd = new SqliteCommand("PRAGMA writable_schema = ON; UPDATE sqlite_master SET sql = @s WHERE type = 'table' AND name = @t COLLATE NOCASE; PRAGMA schema_version = " + (version + 1) + "; PRAGMA writable_schema = OFF;", c))
            {
                cmd.Parameters.AddWithValue("@s", created);
                cmd.Parameters.AddWithValue("@t", table);
                cmd.ExecuteNonQuery();
            }
        }

        public static string Unquote(string name)
        {
            name = name.Trim();
            name = Regex.Replace(name, @"^(\[dbo\]|dbo)\.", "", I);
            if (name.Length >= 2 && ((name[0] == '[' && name[name.Length - 1] == ']') || (name[0] == '"' && name[name.Length - 1] == '"') || (name[0] == '`' && name[name.Length - 1] == '`')))
                name = name.Substring(1, name.Length - 2);
            return name;
        }

        internal static XmlNode Node(object xml, object path, out XmlDocument doc)
        {
            doc = null;
            if (xml == null || xml is DBNull || path == null) return null;
            try
            {
                doc = new XmlDocument();
                doc.LoadXml(Convert.ToString(xml, CultureInfo.InvariantCulture));
                return doc.SelectSingleNode(Convert.ToString(path, CultureInfo.InvariantCulture));
            }
            catch (XmlException) { return null; }
            catch (System.Xml.XPath.XPathException) { return null; }
        }
    }

    [SqliteFunction(Name = "xml_replace", Arguments = 3, FuncType = FunctionType.Scalar)]
    public sealed class XmlReplace : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            XmlDocument doc;
            XmlNode node = Catalog.Node(args[0], args[1], out doc);
            if (node == null) return args[0];
            object v = args[2];
            node.InnerText = v == null || v is DBNull ? "" : Convert.ToString(v, CultureInfo.InvariantCulture);
            if (doc.FirstChild is XmlDeclaration) doc.RemoveChild(doc.FirstChild);
            return doc.OuterXml;
        }
    }

    [SqliteFunction(Name = "xml_value", Arguments = 3, FuncType = FunctionType.Scalar)]
    public sealed class XmlValue : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            XmlDocument doc;
            XmlNode node = Catalog.Node(args[0], args[1], out doc);
            if (node == null) return DBNull.Value;
            string text = node.InnerText, type = Convert.ToString(args[2], CultureInfo.InvariantCulture).ToLowerInvariant();
            long l;
            double d;
            if ((type.Contains("int") || type == "bit") && long.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out l)) return l;
            if (type == "bit") return text.Trim().Equals("true", StringComparison.OrdinalIgnoreCase) ? 1L : 0L;
            if ((type.StartsWith("float") || type.StartsWith("real") || type.StartsWith("decimal") || type.StartsWith("numeric")) && double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return d;
            // Text that does not parse as the requested number type gives NULL, where SQL Server's
            // value() raises a conversion error.
            if (type.Contains("int") || type.StartsWith("float") || type.StartsWith("real") || type.StartsWith("decimal") || type.StartsWith("numeric")) return DBNull.Value;
            return text;
        }
    }

    [SqliteFunction(Name = "tsql_int", Arguments = 1, FuncType = FunctionType.Scalar)]
    public sealed class ToInt : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            object v = args[0];
            long l;
            // No range check is made, so a value too large for INT, SMALLINT or TINYINT passes
            // through, where SQL Server raises an overflow error. The message below always names
            // int, even for BIGINT, while SQL Server names the requested type.
            if (v == null || v is DBNull || v is long) return v;
            if (v is double) return (long)(double)v;
            string t = Convert.ToString(v, CultureInfo.InvariantCulture);
            if (long.TryParse(t.Trim(), NumberStyles.AllowLeadingSign | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite, CultureInfo.InvariantCulture, out l)) return l;
            throw new SqlError(245, "Conversion failed when converting the nvarchar value '" + t + "' to data type int.");
        }
    }
}
