// Part of the database stand-ins (stubs/SqlServerCe and stubs/SqlServer): turns the SQL Server /
// SQL Server CE statements the project sends into SQLite statements.
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Data.Sqlite.StandIn
{
    public static partial class SqlTranslator
    {
        public enum Kind { Other, Text, Int, DateTime, Bit }

        public sealed class Param
        {
            public string Name;
            public object Value;
            public Kind Kind;
            public Param(string name, object value, Kind kind)
            {
                Name = name.StartsWith("@") ? name : "@" + name;
                Value = value;
                Kind = kind;
            }
        }

        public static Kind KindOf(SqlDbType t)
        {
            switch (t)
            {
                case SqlDbType.NVarChar: case SqlDbType.VarChar: case SqlDbType.NText: case SqlDbType.Text: case SqlDbType.NChar: case SqlDbType.Char: return Kind.Text;
                case SqlDbType.Int: case SqlDbType.BigInt: case SqlDbType.SmallInt: case SqlDbType.TinyInt: return Kind.Int;
                case SqlDbType.DateTime: case SqlDbType.Date: case SqlDbType.SmallDateTime: case SqlDbType.DateTime2: return Kind.DateTime;
                case SqlDbType.Bit: return Kind.Bit;
                default: return Kind.Other;
            }
        }

        const RegexOptions I = RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;

        /// <summary>Splits the text into code and quoted parts, so that rewriting touches code only.</summary>
        internal static List<KeyValuePair<bool, string>> Split(string sql)
        {
            var parts = new List<KeyValuePair<bool, string>>();
            var sb = new StringBuilder();
            int i = 0;
            while (i < sql.Length)
            {
                char c = sql[i];
                if (c == '\'')
                {
                    if (sb.Length > 0) { parts.Add(new KeyValuePair<bool, string>(true, sb.ToString())); sb.Clear(); }
                    int j = i + 1;
                    while (j < sql.Length)
                    {
                        if (sql[j] == '\'' && j + 1 < sql.Length && sql[j + 1] == '\'') { j += 2; continue; }
                        if (sql[j] == '\'') break;
                        j++;
                    }
                    j = Math.Min(j + 1, sql.Length);
                    parts.Add(new KeyValuePair<bool, string>(false, sql.Substring(i, j - i)));
                    i = j;
                    continue;
                }
                sb.Append(c);
                i++;
            }
            if (sb.Length > 0) parts.Add(new KeyValuePair<bool, string>(true, sb.ToString()));
            return parts;
        }

        static string Join(List<KeyValuePair<bool, string>> parts)
        {
            var sb = new StringBuilder();
            foreach (var p in parts) sb.Append(p.Value);
            return sb.ToString();
        }

        /// <summary>Applies f to the code parts only (not to quoted strings).</summary>
        internal static string OnCode(string sql, Func<string, string> f)
        {
            var parts = Split(sql);
            for (int k = 0; k < parts.Count; k++)
                if (parts[k].Key) parts[k] = new KeyValuePair<bool, string>(true, f(parts[k].Value));
            return Join(parts);
        }

        /// <summary>The SQLite text for one SQL Server / CE command text.</summary>
        public static string Translate(string sql, List<Param> parameters)
        {
            if (sql == null) return "";
            sql = Positional(sql, parameters);
            sql = OnCode(sql, Code);
            return sql;
        }

        /// <summary>'?' placeholders take the command's parameters in order.</summary>
        static string Positional(string sql, List<Param> parameters)
        {
            if (parameters == null || parameters.Count == 0 || sql.IndexOf('?') < 0) return sql;
            int n = 0;
            return OnCode(sql, code =>
            {
                var sb = new StringBuilder();
                foreach (char c in code)
                {
                    if (c == '?' && n < parameters.Count) sb.Append(parameters[n++].Name + " ");
                    else sb.Append(c);
                }
                return sb.ToString();
            });
        }

        /// <summary>T-SQL only constructs (stubs/SqlServer adds them in SqlTranslator.TSql.cs).</summary>
        static partial void TSql(ref string code);

        static string Code(string code)
        {
            TSql(ref code);
            code = Regex.Replace(code, @"\b(INT|INTEGER)\s+IDENTITY\s*(\(\s*\d+\s*,\s*\d+\s*\))?\s*(NOT\s+NULL\s+)?PRIMARY\s+KEY", "INTEGER PRIMARY KEY AUTOINCREMENT", I);
            code = Regex.Replace(code, @"\b(INT|INTEGER)\s+IDENTITY\s*(\(\s*\d+\s*,\s*\d+\s*\))?", "INTEGER PRIMARY KEY AUTOINCREMENT", I);
            code = Regex.Replace(code, @"\bALTER\s+TABLE\s+(\[[^\]]+\]|\w+)\s+ADD\s+(?!COLUMN\b|CONSTRAINT\b)", "ALTER TABLE $1 ADD COLUMN ", I);
            code = Regex.Replace(code, @"\b(N?VARCHAR|NCHAR|CHAR|NTEXT|TEXT)(\s*\(\s*(\d+|MAX)\s*\))?(?=\s*(,|\)|;|$|NULL|NOT|DEFAULT|PRIMARY))", "$0 COLLATE NOCASE", I);
            code = Regex.Replace(code, @"SELECT\s+@@IDENTITY", "SELECT last_insert_rowid()", I);
            code = Regex.Replace(code, @"\bGETDATE\s*\(\s*\)", "strftime('%Y-%m-%d %H:%M:%f','now','localtime')", I);
            code = Regex.Replace(code, @"\bGETUTCDATE\s*\(\s*\)", "strftime('%Y-%m-%d %H:%M:%f','now')", I);
            code = SetTargets(code);
            code = Top(code);
            return code;
        }

        /// <summary>UPDATE t SET t.[c]=... : SQLite takes bare column names as SET targets.</summary>
        static string SetTargets(string code)
        {
            if (!Regex.IsMatch(code, @"^\s*UPDATE\b", I)) return code;
            return Regex.Replace(code, @"(?<=(\bSET\s+|,\s*))(\[[^\]]+\]|\w+)\.(?=(\[[^\]]+\]|\w+)\s*=)", "", I);
        }

        /// <summary>SELECT TOP n ... becomes SELECT ... LIMIT n.</summary>
        static string Top(string code)
        {
            Match m = Regex.Match(code, @"\bSELECT\s+(DISTINCT\s+)?TOP\s*\(?\s*(\d+)\s*\)?\s+", I);
            if (!m.Success) return code;
            string head = code.Substring(0, m.Index) + "SELECT " + m.Groups[1].Value;
            string rest = code.Substring(m.Index + m.Length).TrimEnd();
            bool semi = rest.EndsWith(";");
            if (semi) rest = rest.Substring(0, rest.Length - 1);
            return head + rest + " LIMIT " + m.Groups[2].Value + (semi ? ";" : "");
        }
    }
}
