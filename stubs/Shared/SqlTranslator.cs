// Part of the database stand-ins (stubs/SqlServerCe and stubs/SqlServer): turns the SQL Server /
// SQL Server CE statements the project sends into SQLite statements.
using System.Collections.Generic;
using System.Globalization;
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
                name = name ?? "";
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

        /// <summary>How DATETIME values are stored: text that sorts and compares in time order.</summary>
        public const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";

        static readonly string[] DateFormats =
        {
            "yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-dd",
            "yyyy-MM-ddTHH:mm:ss.FFFFFFF", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-ddTHH:mm",
            "yyyyMMdd", "yyyyMMdd HH:mm:ss", "yyyyMMdd HH:mm:ss.FFFFFFF", "yyyyMMdd HH:mm",
        };

        /// <summary>A date written as SQL Server takes it: ISO forms first, then the forms of the
        /// current culture (DateTime.ToString() put into the text), then the invariant ones.</summary>
        public static bool ParseDate(string s, out DateTime d)
        {
            s = (s ?? "").Trim();
            if (DateTime.TryParseExact(s, DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out d)) return true;
            if (s.Length == 0) return false;
            // Text not in the ISO forms is read by the process's culture, then by the invariant
            // one, where SQL Server goes by the session's DATEFORMAT. '03/04' followed by a year
            // is 3 April under a fr-FR culture here, and 4 March under us_english.
            return DateTime.TryParse(s, CultureInfo.CurrentCulture, DateTimeStyles.AllowWhiteSpaces, out d)
                || DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out d);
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
            return Translate(sql, parameters, null);
        }

        /// <summary>The SQLite text for one SQL Server / CE command text. columnsOf gives the declared
        /// type of each column of a table (null for an unknown table); with it, quoted literals compared
        /// with or stored into DATETIME, BIT and INT columns are written the way those columns hold them.</summary>
        public static string Translate(string sql, List<Param> parameters, Func<string, IDictionary<string, string>> columnsOf)
        {
            if (sql == null) return "";
            sql = Positional(sql, parameters);
            var sb = new StringBuilder();
            foreach (string statement in Statements(sql))
                sb.Append(Statement(statement, columnsOf));
            return sb.ToString();
        }

        /// <summary>The name the n-th '?' placeholder is given (SqliteFiles binds the n-th parameter under it too).</summary>
        public static string PositionalName(int n) { return "@p__" + n; }

        /// <summary>'?' placeholders take the command's parameters in order, whatever their names.</summary>
        static string Positional(string sql, List<Param> parameters)
        {
            if (parameters == null || parameters.Count == 0 || sql.IndexOf('?') < 0) return sql;
            int n = 0;
            return OnCode(sql, code =>
            {
                var sb = new StringBuilder();
                foreach (char c in code)
                {
                    if (c == '?' && n < parameters.Count) sb.Append(PositionalName(n++) + " ");
                    else sb.Append(c);
                }
                return sb.ToString();
            });
        }

        /// <summary>The statements of a batch, each with its ';' (quotes and brackets respected).</summary>
        static List<string> Statements(string sql)
        {
            var list = new List<string>();
            int start = 0;
            char close = '\0';
            for (int i = 0; i < sql.Length; i++)
            {
                char c = sql[i];
                if (close != '\0')
                {
                    if (c == close)
                    {
                        if (close == '\'' && i + 1 < sql.Length && sql[i + 1] == '\'') { i++; continue; }
                        close = '\0';
                    }
                    continue;
                }
                if (c == '\'') close = '\'';
                else if (c == '[') close = ']';
                else if (c == '"') close = '"';
                else if (c == ';') { list.Add(sql.Substring(start, i + 1 - start)); start = i + 1; }
            }
            if (start < sql.Length) list.Add(sql.Substring(start));
            return list;
        }

        /// <summary>T-SQL only constructs (stubs/SqlServer adds them in SqlTranslator.TSql.cs).</summary>
        static partial void TSql(ref string code);

        static string Statement(string statement, Func<string, IDictionary<string, string>> columnsOf)
        {
            string sql = OnCode(statement, Code);
            if (Regex.IsMatch(sql, @"^\s*(CREATE|ALTER)\s+TABLE\b", I)) sql = OnCode(sql, Collate);
            List<Tok> toks = Tokens(sql);
            if (toks.Count == 0) return sql;
            foreach (Tok t in toks)
                if (t.Type == T.Name && t.Text.Length >= 2 && t.Text.StartsWith("[") && t.Text.EndsWith("]")) t.Text = "[" + t.Text.Substring(1, t.Text.Length - 2).TrimEnd(' ') + "]";
            SetTargets(toks);
            Top(toks);
            if (columnsOf != null) Literals(toks, columnsOf);
            var sb = new StringBuilder();
            foreach (Tok t in toks) sb.Append(t.Text);
            return sb.ToString();
        }

        /// <summary>Rewrites inside one code fragment (between quoted strings).</summary>
        static string Code(string code)
        {
            // After an insert whose trigger inserts into another table, last_insert_rowid gives
            // the outer insert's row. SQL Server's @@IDENTITY gives the trigger's identity value
            // instead.
            code = Regex.Replace(code, @"\bSELECT\s+@@IDENTITY\b(?!\s+AS\b)", "SELECT last_insert_rowid() AS " + IdentityColumn, I);
            code = Regex.Replace(code, @"@@IDENTITY\b", "last_insert_rowid()", I);
            TSql(ref code);
            // The seed and step of IDENTITY(seed, step) are dropped. AUTOINCREMENT numbers from 1
            // by 1, so with IDENTITY(100, 10) the first row gets 1 here and 100 under SQL Server.
            code = Regex.Replace(code, @"\b(INT|INTEGER)\s+IDENTITY\s*(\(\s*\d+\s*,\s*\d+\s*\))?\s*(NOT\s+NULL\s+)?PRIMARY\s+KEY", "INTEGER PRIMARY KEY AUTOINCREMENT", I);
            code = Regex.Replace(code, @"\b(INT|INTEGER)\s+(NOT\s+NULL\s+)?PRIMARY\s+KEY\s+IDENTITY\s*(\(\s*\d+\s*,\s*\d+\s*\))?", "INTEGER PRIMARY KEY AUTOINCREMENT", I);
            // An IDENTITY column with no PRIMARY KEY becomes the table's primary key here too. SQL
            // Server does not imply this, and there the identity column may stand beside another
            // key.
            code = Regex.Replace(code, @"\b(INT|INTEGER)\s+IDENTITY\s*(\(\s*\d+\s*,\s*\d+\s*\))?", "INTEGER PRIMARY KEY AUTOINCREMENT", I);
            code = Regex.Replace(code, @"\bALTER\s+TABLE\s+(\[[^\]]+\]|\w+)\s+ADD\s+(?!COLUMN\b|CONSTRAINT\b)", "ALTER TABLE $1 ADD COLUMN ", I);
            code = Regex.Replace(code, @"\bDEFAULT\s+(GETDATE|GETUTCDATE)\s*\(\s*\)", "DEFAULT ($1())", I);
            code = Regex.Replace(code, @"\bGETDATE\s*\(\s*\)", "strftime('%Y-%m-%d %H:%M:%f','now','localtime')", I);
            code = Regex.Replace(code, @"\bGETUTCDATE\s*\(\s*\)", "strftime('%Y-%m-%d %H:%M:%f','now')", I);
            return code;
        }

        /// <summary>The name given to SELECT @@IDENTITY's column: TypedReader gives it back as a nameless decimal, as SQL Server does.</summary>
        public const string IdentityColumn = "[__identity__]";

        /// <summary>Text columns compare without regard to case, as under SQL Server's default collation.</summary>
        static string Collate(string code)
        {
            // NOCASE folds only the ASCII letters A to Z, so 'É' and 'é' differ here but are equal
            // under SQL Server's default case-insensitive collation.
            return Regex.Replace(code, @"\b(N?VARCHAR|NCHAR|CHAR|NTEXT|TEXT)(\s*\(\s*(\d+|MAX)\s*\))?(?=\s*(,|\)|;|$|NULL\b|NOT\b|DEFAULT\b|PRIMARY\b|UNIQUE\b))", "$0 COLLATE NOCASE", I);
        }

        enum T { Space, Str, Name, Word, Num, Param, Op, Open, Close, Comma, Dot, Semi, Other }

        sealed class Tok
        {
            public T Type;
            public string Text;
            public Tok(T type, string text) { Type = type; Text = text; }
            public bool Is(string word) { return Type == T.Word && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase); }
        }

        /// <summary>Splits a statement into tokens; joining their texts gives the statement back.</summary>
        static List<Tok> Tokens(string s)
        {
            var list = new List<Tok>();
            int i = 0;
            while (i < s.Length)
            {
                char c = s[i];
                int j = i + 1;
                T type;
                if (char.IsWhiteSpace(c))
                {
                    while (j < s.Length && char.IsWhiteSpace(s[j])) j++;
                    type = T.Space;
                }
                else if (c == '-' && j < s.Length && s[j] == '-')
                {
                    while (j < s.Length && s[j] != '\n') j++;
                    type = T.Space;
                }
                else if (c == '/' && j < s.Length && s[j] == '*')
                {
                    int e = s.IndexOf("*/", j + 1, StringComparison.Ordinal);
                    j = e < 0 ? s.Length : e + 2;
                    type = T.Space;
                }
                else if (c == '\'' || ((c == 'N' || c == 'n') && j < s.Length && s[j] == '\''))
                {
                    if (c != '\'') { i++; j++; } // N'...' : SQLite strings are Unicode already
                    while (j < s.Length)
                    {
                        if (s[j] == '\'' && j + 1 < s.Length && s[j + 1] == '\'') { j += 2; continue; }
                        if (s[j] == '\'') { j++; break; }
                        j++;
                    }
                    type = T.Str;
                }
                else if (c == '[' || c == '"')
                {
                    char close = c == '[' ? ']' : '"';
                    while (j < s.Length && s[j] != close) j++;
                    j = Math.Min(j + 1, s.Length);
                    type = T.Name;
                }
                else if (char.IsLetter(c) || c == '_' || c == '#')
                {
                    while (j < s.Length && (char.IsLetterOrDigit(s[j]) || s[j] == '_' || s[j] == '$' || s[j] == '#')) j++;
                    type = T.Word;
                }
                else if (char.IsDigit(c))
                {
                    while (j < s.Length && (char.IsDigit(s[j]) || s[j] == '.')) j++;
                    type = T.Num;
                }
                else if (c == '@' || c == ':' || c == '$')
                {
                    while (j < s.Length && (char.IsLetterOrDigit(s[j]) || s[j] == '_' || s[j] == '@')) j++;
                    type = T.Param;
                }
                else if (c == '<' || c == '>' || c == '!' || c == '=')
                {
                    if (j < s.Length && (s[j] == '=' || (c == '<' && s[j] == '>'))) j++;
                    type = T.Op;
                }
                else if (c == '(') type = T.Open;
                else if (c == ')') type = T.Close;
                else if (c == ',') type = T.Comma;
                else if (c == '.') type = T.Dot;
                else if (c == ';') type = T.Semi;
                else type = T.Other;
                list.Add(new Tok(type, s.Substring(i, j - i)));
                i = j;
            }
            return list;
        }

        static int Next(List<Tok> toks, int i)
        {
            for (i++; i < toks.Count; i++) if (toks[i].Type != T.Space) return i;
            return -1;
        }

        static int Prev(List<Tok> toks, int i)
        {
            for (i--; i >= 0; i--) if (toks[i].Type != T.Space) return i;
            return -1;
        }

        static bool IsName(Tok t) { return t.Type == T.Name || t.Type == T.Word; }

        static string Bare(string name)
        {
            if (name.Length >= 2 && (name[0] == '[' || name[0] == '"')) return name.Substring(1, name.Length - 2).TrimEnd(' ');
            return name;
        }

        /// <summary>UPDATE t SET t.[c]=... : SQLite takes bare column names as SET targets.</summary>
        static void SetTargets(List<Tok> toks)
        {
            int i = Next(toks, -1);
            if (i < 0 || !toks[i].Is("UPDATE")) return;
            int depth = 0;
            bool inSet = false, target = false;
            for (; i < toks.Count; i++)
            {
                Tok t = toks[i];
                if (t.Type == T.Open) depth++;
                else if (t.Type == T.Close) depth--;
                if (depth != 0) continue;
                if (t.Is("SET")) { inSet = true; target = true; continue; }
                if (t.Is("WHERE") || t.Is("FROM") || t.Type == T.Semi) inSet = false;
                if (!inSet) continue;
                if (t.Type == T.Comma) { target = true; continue; }
                if (t.Type == T.Space) continue;
                if (target && IsName(t))
                {
                    int dot = Next(toks, i), col = dot < 0 ? -1 : Next(toks, dot), op = col < 0 ? -1 : Next(toks, col);
                    if (dot > 0 && toks[dot].Type == T.Dot && col > 0 && IsName(toks[col]) && op > 0 && toks[op].Text == "=")
                    {
                        for (int k = i; k < col; k++) toks[k].Text = "";
                        i = col;
                    }
                }
                target = false;
            }
        }

        /// <summary>SELECT [DISTINCT] TOP n ... becomes SELECT ... LIMIT n, the LIMIT closing that SELECT
        /// (at its ';', at the parenthesis closing a subquery, or at the end).</summary>
        static void Top(List<Tok> toks)
        {
            for (int i = 0; i < toks.Count; i++)
            {
                if (!toks[i].Is("SELECT")) continue;
                int k = Next(toks, i);
                if (k > 0 && (toks[k].Is("DISTINCT") || toks[k].Is("ALL"))) k = Next(toks, k);
                if (k < 0 || !toks[k].Is("TOP")) continue;
                int n = Next(toks, k);
                bool paren = n > 0 && toks[n].Type == T.Open;
                if (paren) n = Next(toks, n);
                if (n < 0 || toks[n].Type != T.Num) continue;
                int last = paren ? Next(toks, n) : n;
                if (last < 0 || (paren && toks[last].Type != T.Close)) continue;
                string count = toks[n].Text;
                for (int r = k; r <= last; r++) toks[r].Text = "";
                int d = 0, end = toks.Count;
                for (int r = last + 1; r < toks.Count; r++)
                {
                    if (toks[r].Type == T.Open) d++;
                    else if (toks[r].Type == T.Close) { if (d == 0) { end = r; break; } d--; }
                    else if (toks[r].Type == T.Semi && d == 0) { end = r; break; }
                }
                while (end > 0 && toks[end - 1].Type == T.Space) end--;
                toks.Insert(end, new Tok(T.Other, " LIMIT " + count));
            }
        }

        /// <summary>Quoted literals next to a column of a known table (compared with it, set into it,
        /// inserted into it) take the form that column holds: DATETIME as DateFormat text, BIT and
        /// INT as numbers ('true'/'false' as 1/0).</summary>
        static void Literals(List<Tok> toks, Func<string, IDictionary<string, string>> columnsOf)
        {
            bool any = false;
            foreach (Tok t in toks) if (t.Type == T.Str) { any = true; break; }
            if (!any) return;

            // The tables named by the statement, with their aliases.
            var tables = new Dictionary<string, IDictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
            var order = new List<IDictionary<string, string>>();
            string into = null;
            for (int i = 0; i < toks.Count; i++)
            {
                if (!(toks[i].Is("FROM") || toks[i].Is("JOIN") || toks[i].Is("UPDATE") || toks[i].Is("INTO"))) continue;
                int k = i;
                while (true)
                {
                    k = Next(toks, k);
                    if (k < 0 || !IsName(toks[k])) break;
                    while (Next(toks, k) > 0 && toks[Next(toks, k)].Type == T.Dot && Next(toks, Next(toks, k)) > 0) k = Next(toks, Next(toks, k));
                    string name = Bare(toks[k].Text);
                    IDictionary<string, string> cols = columnsOf(name);
                    if (cols == null) break;
                    if (toks[i].Is("INTO")) into = name;
                    tables[name] = cols;
                    order.Add(cols);
                    int a = Next(toks, k);
                    if (a > 0 && toks[a].Is("AS")) a = Next(toks, a);
                    if (a > 0 && IsName(toks[a]) && !IsKeyword(toks[a])) { tables[Bare(toks[a].Text)] = cols; k = a; a = Next(toks, a); }
                    if (a < 0 || toks[a].Type != T.Comma || !toks[i].Is("FROM")) break;
                    k = a;
                }
            }
            if (order.Count == 0) return;

            Func<int, int, string> typeOf = (first, lastIndex) =>
            {
                string col = Bare(toks[lastIndex].Text);
                string type;
                if (first != lastIndex)
                {
                    IDictionary<string, string> cols;
                    if (tables.TryGetValue(Bare(toks[first].Text), out cols)) return cols.TryGetValue(col, out type) ? type : null;
                }
                foreach (var cols in order) if (cols.TryGetValue(col, out type)) return type;
                return null;
            };

            // INSERT INTO t (c1, c2, ...) VALUES (v1, v2, ...)
            if (into != null)
            {
                int i = 0;
                while (i < toks.Count && !toks[i].Is("INTO")) i++;
                int open = i;
                while (open < toks.Count && toks[open].Type != T.Open && !toks[open].Is("VALUES") && !toks[open].Is("SELECT")) open++;
                if (open < toks.Count && toks[open].Type == T.Open)
                {
                    var names = new List<string>();
                    int k = open + 1;
                    for (; k < toks.Count && toks[k].Type != T.Close; k++) if (IsName(toks[k])) names.Add(Bare(toks[k].Text));
                    while (k < toks.Count && !toks[k].Is("VALUES")) k++;
                    while (k < toks.Count && toks[k].Type != T.Open) k++;
                    int n = 0, depth = 0, single = -1, count = 0;
                    for (k++; k < toks.Count; k++)
                    {
                        Tok t = toks[k];
                        if (depth == 0 && (t.Type == T.Comma || t.Type == T.Close))
                        {
                            string type;
                            if (count == 1 && single >= 0 && n < names.Count && tables[into].TryGetValue(names[n], out type)) ConvertLiteral(toks[single], type);
                            n++; count = 0; single = -1;
                            if (t.Type == T.Close) break;
                            continue;
                        }
                        if (t.Type == T.Open) depth++;
                        else if (t.Type == T.Close) depth--;
                        if (t.Type == T.Space) continue;
                        count++;
                        if (t.Type == T.Str) single = k;
                    }
                }
            }

            // col op 'literal' and 'literal' op col (parentheses between them allowed)
            for (int i = 0; i < toks.Count; i++)
            {
                if (toks[i].Type != T.Str) continue;
                int op = Prev(toks, i);
                while (op >= 0 && (toks[op].Type == T.Open || toks[op].Type == T.Close)) op = Prev(toks, op);
                int col = -1, first = -1;
                if (op >= 0 && toks[op].Type == T.Op)
                {
                    col = Prev(toks, op);
                    while (col >= 0 && (toks[col].Type == T.Close || toks[col].Type == T.Open)) col = Prev(toks, col);
                    if (col >= 0 && IsName(toks[col]) && !IsKeyword(toks[col]))
                    {
                        first = col;
                        int dot = Prev(toks, col);
                        if (dot >= 0 && toks[dot].Type == T.Dot && Prev(toks, dot) >= 0 && IsName(toks[Prev(toks, dot)])) first = Prev(toks, dot);
                    }
                    else col = -1;
                }
                if (col < 0)
                {
                    op = Next(toks, i);
                    while (op > 0 && (toks[op].Type == T.Open || toks[op].Type == T.Close)) op = Next(toks, op);
                    if (op < 0 || toks[op].Type != T.Op) continue;
                    first = Next(toks, op);
                    while (first > 0 && (toks[first].Type == T.Open || toks[first].Type == T.Close)) first = Next(toks, first);
                    if (first < 0 || !IsName(toks[first]) || IsKeyword(toks[first])) continue;
                    col = first;
                    int dot = Next(toks, first);
                    if (dot > 0 && toks[dot].Type == T.Dot && Next(toks, dot) > 0 && IsName(toks[Next(toks, dot)])) col = Next(toks, dot);
                }
                string type2 = typeOf(first, col);
                if (type2 != null) ConvertLiteral(toks[i], type2);
            }
        }

        static readonly HashSet<string> Keywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "SELECT", "FROM", "WHERE", "AND", "OR", "NOT", "SET", "VALUES", "ORDER", "GROUP", "BY", "ON", "JOIN", "INNER", "LEFT",
            "RIGHT", "OUTER", "CROSS", "AS", "IS", "NULL", "LIKE", "IN", "BETWEEN", "UNION", "HAVING", "LIMIT", "INTO", "WHEN", "THEN", "ELSE", "CASE", "END",
        };

        static bool IsKeyword(Tok t) { return t.Type == T.Word && Keywords.Contains(t.Text); }

        static void ConvertLiteral(Tok literal, string declared)
        {
            string v = literal.Text.Substring(1, Math.Max(0, literal.Text.Length - 2)).Replace("''", "'");
            string d = (declared ?? "").ToUpperInvariant();
            if (d.Contains("DATE") || d.Contains("TIME") && !d.Contains("STAMP"))
            {
                DateTime dt;
                // Times keep three fraction digits here with no rounding to SQL Server's 1/300
                // second. A time ending in .001 stays .001, where a SQL Server datetime column
                // holds .000, and a datetime2 fraction of .1234567 is cut to .123.
                if (ParseDate(v, out dt)) literal.Text = "'" + dt.ToString(DateFormat, CultureInfo.InvariantCulture) + "'";
                // A text that does not parse as a date is left as written and compared as text,
                // where SQL Server stops with a conversion error.
                return;
            }
            bool bit = d.StartsWith("BIT");
            if (!bit && !d.Contains("INT")) return;
            // An INT literal that is not true, false or empty is left as written. SQL Server stops
            // with a conversion error on text such as 'abc'.
            string s = v.Trim();
            if (s.Equals("true", StringComparison.OrdinalIgnoreCase)) literal.Text = "1";
            else if (s.Equals("false", StringComparison.OrdinalIgnoreCase)) literal.Text = "0";
            else if (s.Length == 0 && !bit) literal.Text = "0";
            else if (bit)
            {
                double x;
                if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out x)) literal.Text = x != 0 ? "1" : "0";
            }
        }
    }
}
