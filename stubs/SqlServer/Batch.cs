// Stand-in for SQL Server: runs a T-SQL batch (or the statement of an sp_executesql call) on the
// SQLite file of the database. It splits the batch into statements, runs IF/ELSE, BEGIN…END,
// DECLARE/SET and variable assignments, MERGE, ALTER TABLE … DEFAULT and transactions itself, and
// hands every other statement, translated, to SQLite.
using System;
using System.Collections.Generic;
using System.Data.Sqlite.StandIn;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>Receives what the statements of a batch produce.</summary>
    public interface IResults
    {
        void ResultSet(List<Column> columns, List<object[]> rows);
        void Done(bool counted, long rows, ushort curCmd);
        void Transaction(int envChange, long id);
    }

    public sealed class NoResults : IResults
    {
        public void ResultSet(List<Column> columns, List<object[]> rows) { }
        public void Done(bool counted, long rows, ushort curCmd) { }
        public void Transaction(int envChange, long id) { }
    }

    /// <summary>An error SQL Server would report, with its number.</summary>
    public sealed class SqlError : Exception
    {
        public readonly int Number;
        public SqlError(int number, string message) : base(message) { Number = number; }

        /// <summary>The SQL Server error for an exception of SQLite or of the stand-in.</summary>
        public static SqlError From(Exception e)
        {
            if (e is SqlError) return (SqlError)e;
            string m = e.Message.Replace("\r", "").Replace("\n", " ").Trim();
            m = Regex.Replace(m, @"^SQLite error\s*", "");
            Match x;
            if ((x = Regex.Match(m, @"no such table: (?:main\.)?(\S+)")).Success) return new SqlError(208, "Invalid object name '" + x.Groups[1].Value + "'.");
            if ((x = Regex.Match(m, @"no such column: (\S+)")).Success || (x = Regex.Match(m, @"has no column named (\S+)")).Success) return new SqlError(207, "Invalid column name '" + x.Groups[1].Value + "'.");
            if ((x = Regex.Match(m, @"table (\S+) already exists")).Success) return new SqlError(2714, "There is already an object named '" + x.Groups[1].Value + "' in the database.");
            if ((x = Regex.Match(m, @"duplicate column name: (\S+)")).Success) return new SqlError(2705, "Column names in each table must be unique. Column name '" + x.Groups[1].Value + "' is specified more than once.");
            if ((x = Regex.Match(m, @"index (\S+) already exists")).Success) return new SqlError(1913, "The operation failed because an index or statistics with name '" + x.Groups[1].Value + "' already exists.");
            // Every UNIQUE failure becomes error 2601 here, while SQL Server gives 2601 only for a
            // unique index and 2627 for a PRIMARY KEY or UNIQUE constraint.
            if (m.Contains("UNIQUE constraint failed")) return new SqlError(2601, "Cannot insert duplicate key row. (" + m + ")");
            if (m.Contains("NOT NULL constraint failed")) return new SqlError(515, "Cannot insert the value NULL into a column. (" + m + ")");
            if (m.Contains("Insufficient parameters supplied")) return new SqlError(137, "Must declare the scalar variable. (" + m + ")");
            if (m.Contains("database is locked")) return new SqlError(1222, "Lock request time out period exceeded. (" + m + ")");
            return new SqlError(e is SqliteException ? 102 : 50000, m);
        }
    }

    sealed class Token { public int Start, End; public string Up; public bool Word; }

    abstract class Stmt { }
    sealed class Simple : Stmt { public string Text; }
    sealed class Block : Stmt { public List<Stmt> Body = new List<Stmt>(); }
    sealed class If : Stmt { public string Condition; public Stmt Then, Else; }
    sealed class Tran : Stmt { public string Verb, Name; }

    /// <summary>Splits a T-SQL batch into statements, IF/ELSE and BEGIN…END blocks.</summary>
    static class Parser
    {
        static readonly HashSet<string> Starters = new HashSet<string> { "SELECT", "INSERT", "UPDATE", "DELETE", "CREATE", "ALTER", "DROP", "DECLARE", "SET", "IF", "BEGIN", "EXEC", "EXECUTE", "PRINT", "RETURN", "MERGE", "TRUNCATE", "RAISERROR", "THROW", "RESTORE", "BACKUP", "USE", "COMMIT", "ROLLBACK", "SAVE", "WHILE", "GO", "WITH", "DBCC", "GRANT" };

        /// <summary>Comments become blanks, so offsets stay and nothing else needs to skip them.</summary>
        public static string BlankComments(string s)
        {
            var sb = new StringBuilder(s);
            for (int i = 0; i < s.Length; )
            {
                char c = s[i];
                bool comment = (c == '-' && i + 1 < s.Length && s[i + 1] == '-') || (c == '/' && i + 1 < s.Length && s[i + 1] == '*');
                if (c == '\'' || c == '"' || c == '[' || comment)
                {
                    int j = SqlTranslator.SkipQuoted(s, i);
                    if (comment) for (int k = i; k < j; k++) if (s[k] != '\n') sb[k] = ' ';
                    i = j;
                    continue;
                }
                i++;
            }
            return sb.ToString();
        }

        /// <summary>Same length as s: quoted text and the inside of parentheses replaced by \u0001, so that
        /// regular expressions see the top level only.</summary>
        public static string Mask(string s)
        {
            var sb = new StringBuilder(s);
            int depth = 0;
            for (int i = 0; i < s.Length; )
            {
                char c = s[i];
                if (c == '\'' || c == '"' || c == '[')
                {
                    int j = SqlTranslator.SkipQuoted(s, i);
                    for (int k = i + (depth > 0 ? 0 : 1); k < j - (depth > 0 ? 0 : 1); k++) sb[k] = '\u0001';
                    i = j;
                    continue;
                }
                if (c == ')') depth--;
                if (depth > 0) sb[i] = '\u0001';
                if (c == '(') depth++;
                i++;
            }
            return sb.ToString();
        }

        static List<Token> Tokens(string s)
        {
            var list = new List<Token>();
            int i = 0, n = s.Length;
            while (i < n)
            {
                char c = s[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                int j = i + 1;
                bool word = false;
                if (c == '\'' || c == '"' || c == '[') j = SqlTranslator.SkipQuoted(s, i);
                else if (char.IsLetterOrDigit(c) || c == '_' || c == '@' || c == '#')
                {
                    while (j < n && (char.IsLetterOrDigit(s[j]) || s[j] == '_' || s[j] == '@' || s[j] == '#' || s[j] == '$')) j++;
                    word = true;
                }
                list.Add(new Token { Start = i, End = j, Word = word, Up = word ? s.Substring(i, j - i).ToUpperInvariant() : s.Substring(i, 1) });
                i = j;
            }
            return list;
        }

        public static List<Stmt> Parse(string batch)
        {
            string s = BlankComments(batch);
            var p = new State { Text = s, T = Tokens(s) };
            var list = new List<Stmt>();
            p.List(list, false);
            return list;
        }

        sealed class State
        {
            public string Text;
            public List<Token> T;
            public int I;

            string Up(int k) { return k < T.Count ? T[k].Up : ""; }
            string Span(int a, int b) { return Text.Substring(T[a].Start, T[b].End - T[a].Start); }
            /// <summary>
            /// A GO token is skipped here like a semicolon, whereas SQL Server rejects GO inside a
            /// batch with a syntax error, since only client tools treat it as a batch separator.
            /// </summary>
            void Semis() { while (I < T.Count && (T[I].Up == ";" || T[I].Up == "GO")) I++; }

            public void List(List<Stmt> into, bool block)
            {
                while (true)
                {
                    Semis();
                    if (I >= T.Count) return;
                    if (block && Up(I) == "END") return;
                    into.Add(One());
                }
            }

            Stmt One()
            {
                Semis();
                if (I >= T.Count) return new Block();
                string u = Up(I);
                if (u == "IF")
                {
                    int start = ++I, depth = 0;
                    while (I < T.Count)
                    {
                        string v = Up(I);
                        if (v == "(") depth++;
                        else if (v == ")") depth--;
                        else if (depth == 0 && I > start && T[I].Word && Starters.Contains(v) && !(v == "WITH" && Up(I + 1) == "(")) break;
                        I++;
                    }
                    if (I == start || I >= T.Count) throw new SqlError(102, "Incorrect syntax near 'IF'.");
                    var st = new If { Condition = Span(start, I - 1) };
                    st.Then = One();
                    int save = I;
                    Semis();
                    if (Up(I) == "ELSE") { I++; st.Else = One(); }
                    else I = save;
                    return st;
                }
                if (u == "BEGIN")
                {
                    string v = Up(I + 1);
                    if (v == "TRAN" || v == "TRANSACTION") { I += 2; return new Tran { Verb = "BEGIN", Name = Name() }; }
                    // BEGIN TRY, BEGIN CATCH and BEGIN DISTRIBUTED fail here with error 102, while
                    // SQL Server runs TRY…CATCH blocks and distributed transactions.
                    if (v == "TRY" || v == "CATCH" || v == "DISTRIBUTED") throw new SqlError(102, "BEGIN " + v + " is not supported by the SQL Server stand-in.");
                    I++;
                    var b = new Block();
                    List(b.Body, true);
                    if (Up(I) != "END") throw new SqlError(102, "Incorrect syntax: BEGIN without END.");
                    I++;
                    return b;
                }
                if (u == "COMMIT" || u == "ROLLBACK" || u == "SAVE")
                {
                    I++;
                    string v = Up(I);
                    if (v == "TRAN" || v == "TRANSACTION" || v == "WORK") I++;
                    return new Tran { Verb = u, Name = Name() };
                }
                if (u == "END" || u == "ELSE") throw new SqlError(156, "Incorrect syntax near the keyword '" + u + "'.");
                int first = I;
                I = End(I);
                return new Simple { Text = Span(first, I - 1) };
            }

            string Name()
            {
                if (I < T.Count && (T[I].Word || T[I].Up == "[") && !Starters.Contains(Up(I)) && Up(I) != "END" && Up(I) != "ELSE")
                    return Text.Substring(T[I].Start, T[I++].End - T[I - 1].Start).Trim('[', ']');
                return null;
            }

            /// <summary>The token after the statement that starts at i.</summary>
            int End(int i)
            {
                string k = Up(i);
                int depth = 0, cases = 0;
                bool values = false, set = false, dml = false;
                string prev = k;
                for (int j = i + 1; j < T.Count; j++)
                {
                    string v = Up(j);
                    if (v == "(") depth++;
                    else if (v == ")") depth--;
                    else if (depth == 0)
                    {
                        if (v == ";") return j;
                        if (v == "CASE") cases++;
                        else if (v == "END") { if (cases > 0) cases--; else return j; }
                        else if (v == "ELSE" && cases == 0) return j;
                        else if (T[j].Word && cases == 0 && Starters.Contains(v))
                        {
                            bool go;
                            if (k == "MERGE") go = true;
                            else if (v == "SELECT") go = (k == "INSERT" && !values) || prev == "UNION" || prev == "ALL" || prev == "EXCEPT" || prev == "INTERSECT" || prev == "AS" || (k == "WITH" && !dml);
                            else if (v == "SET") { go = k == "UPDATE" && !set; set = true; }
                            else if (v == "WITH") go = Up(j + 1) == "(";
                            else if (v == "INSERT" || v == "UPDATE" || v == "DELETE") { go = k == "WITH" && !dml; dml = true; }
                            else go = false;
                            if (v == "SELECT" && k == "WITH") dml = true;
                            if (!go) return j;
                        }
                        if (v == "VALUES") values = true;
                    }
                    prev = v;
                }
                return T.Count;
            }
        }
    }

    /// <summary>One connection's database: its SQLite connection and transaction.</summary>
    public sealed class Session : IDisposable
    {
        public readonly string Database;
        public readonly SqliteConnection Conn;
        public long TranId;
        long tranCount;

        public Session(string database, SqliteConnection conn) { Database = database; Conn = conn; }

        public void Dispose() { Conn.Dispose(); }

        internal void Exec(string sql)
        {
            using (var cmd = new SqliteCommand(sql, Conn)) cmd.ExecuteNonQuery();
        }

        public void Begin(IResults res)
        {
            // A BEGIN inside an open transaction does nothing here, so the first COMMIT ends it.
            // SQL Server instead counts nested BEGIN TRANSACTION in @@TRANCOUNT and commits only
            // when the outermost COMMIT brings the count to zero.
            if (TranId != 0) return;
            Exec("BEGIN IMMEDIATE");
            TranId = ++tranCount;
            res.Transaction(8, TranId);
        }

        public void Commit(IResults res)
        {
            if (TranId == 0) throw new SqlError(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
            Exec("COMMIT");
            long id = TranId;
            TranId = 0;
            res.Transaction(9, id);
        }

        public void Rollback(IResults res)
        {
            if (TranId == 0) throw new SqlError(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
            long id = TranId;
            TranId = 0;
            Exec("ROLLBACK");
            res.Transaction(10, id);
        }

        /// <summary>A pooled connection handed out again: an open transaction is rolled back.</summary>
        public void Reset()
        {
            if (TranId == 0) return;
            TranId = 0;
            try { Exec("ROLLBACK"); } catch (SqliteException) { }
        }

        /// <summary>Runs a batch with the parameters of its sp_executesql call (none for a plain batch).</summary>
        public void Run(string batch, List<SqlTranslator.Param> parameters, IResults res)
        {
            var run = new Run(this, parameters, res);
            foreach (Stmt st in Parser.Parse(batch))
                if (!run.Exec(st)) break;
        }

        /// <summary>Applies a schema script: statements end with ';' at the end of a line (or a GO line).</summary>
        public void Script(string text)
        {
            var sb = new StringBuilder();
            foreach (string raw in text.Replace("\r", "").Split('\n'))
            {
                string line = raw.TrimEnd();
                if (line.Trim().Equals("GO", StringComparison.OrdinalIgnoreCase)) { Statement(sb.ToString()); sb.Clear(); continue; }
                sb.Append(line).Append('\n');
                if (line.EndsWith(";")) { Statement(sb.ToString()); sb.Clear(); }
            }
            Statement(sb.ToString());
        }

        void Statement(string sql)
        {
            if (Parser.BlankComments(sql).Trim().Length == 0) return;
            try { Run(sql, new List<SqlTranslator.Param>(), new NoResults()); }
            catch (Exception e) { throw new SqlError(SqlError.From(e).Number, SqlError.From(e).Message + " [" + sql.Trim() + "]"); }
        }
    }

    /// <summary>The run of one batch: its variables and parameters, and where results go.</summary>
    sealed class Run
    {
        const RegexOptions I = RegexOptions.IgnoreCase | RegexOptions.CultureInvariant | RegexOptions.Singleline;
        readonly Session s;
        readonly IResults res;
        readonly Dictionary<string, SqlTranslator.Param> vars = new Dictionary<string, SqlTranslator.Param>(StringComparer.OrdinalIgnoreCase);

        public Run(Session s, List<SqlTranslator.Param> parameters, IResults res)
        {
            this.s = s;
            this.res = res;
            foreach (var p in parameters) vars[p.Name] = p;
        }

        /// <summary>Runs one statement; false after RETURN.</summary>
        public bool Exec(Stmt st)
        {
            if (st is Block)
            {
                foreach (Stmt x in ((Block)st).Body) if (!Exec(x)) return false;
                return true;
            }
            if (st is If)
            {
                var f = (If)st;
                if (Convert.ToInt32(Scalar("SELECT CASE WHEN " + f.Condition + " THEN 1 ELSE 0 END")) == 1) return Exec(f.Then);
                return f.Else == null || Exec(f.Else);
            }
            if (st is Tran)
            {
                var t = (Tran)st;
                switch (t.Verb)
                {
                    case "BEGIN": s.Begin(res); break;
                    case "COMMIT": s.Commit(res); break;
                    // A SAVE without a name uses "sp", while SQL Server requires a savepoint name.
                    // Outside a transaction, SQLite's SAVEPOINT opens one, whereas SQL Server
                    // refuses SAVE TRANSACTION there.
                    case "SAVE": s.Exec("SAVEPOINT " + Quote(t.Name ?? "sp")); break;
                    default:
                        // A named ROLLBACK first tries the SQLite savepoint of that name and
                        // otherwise rolls back everything. SQL Server rolls back everything only
                        // for the outermost transaction's name, and gives an error for a name that
                        // is neither.
                        if (t.Name != null && s.TranId != 0 && SavepointRollback(t.Name)) break;
                        s.Rollback(res);
                        break;
                }
                return true;
            }
            return Statement(((Simple)st).Text);
        }

        bool SavepointRollback(string name)
        {
            try { s.Exec("ROLLBACK TO " + Quote(name)); return true; }
            catch (SqliteException) { return false; }
        }

        static string Quote(string name) { return "\"" + name.Replace("\"", "\"\"") + "\""; }

        bool Statement(string text)
        {
            Match m = Regex.Match(text, @"^\s*(\w+)", I);
            string verb = m.Success ? m.Groups[1].Value.ToUpperInvariant() : "";
            switch (verb)
            {
                // Only assignment to a variable has an effect. Session options such as SET NOCOUNT
                // ON are ignored, so row counts are still reported, whereas SQL Server leaves the
                // count out of its done messages under NOCOUNT.
                case "SET":
                    m = Regex.Match(text, @"^\s*SET\s+(@\w+)\s*([-+*/%]?)=\s*(.*?)\s*;?\s*$", I);
                    if (m.Success)
                    {
                        string e = m.Groups[2].Value.Length > 0 ? m.Groups[1].Value + " " + m.Groups[2].Value + " (" + m.Groups[3].Value + ")" : m.Groups[3].Value;
                        Assign(m.Groups[1].Value, Scalar("SELECT " + e));
                    }
                    return true; // SET NOCOUNT, ANSI_…, IDENTITY_INSERT, TRANSACTION ISOLATION LEVEL …: nothing to do here
                case "DECLARE": Declare(text); return true;
                // PRINT sends nothing here, while SQL Server returns its text to the client as an
                // informational message.
                case "PRINT": return true;
                case "RETURN": return false;
                case "USE":
                    m = Regex.Match(text, @"^\s*USE\s+\[?([^\]\s;]+)", I);
                    // USE of another database fails with error 40508, the behaviour of Azure SQL
                    // Database, whereas SQL Server itself switches the connection to that
                    // database.
                    if (m.Success && !m.Groups[1].Value.Equals(s.Database, StringComparison.OrdinalIgnoreCase))
                        throw new SqlError(40508, "USE statement is not supported to switch between databases. Use a new connection to connect to a different database.");
                    return true;
                case "RAISERROR":
                case "THROW":
                    // Both statements raise error 50000 with the first quoted string as message,
                    // ignoring any number, severity and state given. In SQL Server, THROW raises
                    // its own error number, and RAISERROR with severity 10 or lower only sends an
                    // informational message.
                    m = Regex.Match(text, @"N?'((?:[^']|'')*)'", I);
                    throw new SqlError(50000, m.Success ? m.Groups[1].Value.Replace("''", "'") : text.Trim());
                // Each verb listed fails with error 40000, though SQL Server runs them. Stored
                // procedures, loops and server commands cannot be used in a batch here.
                case "RESTORE": case "BACKUP": case "DBCC": case "EXEC": case "EXECUTE": case "WHILE": case "GRANT": case "KILL": case "SHUTDOWN":
                    throw new SqlError(40000, verb + " is not supported by the SQL Server stand-in (a SQLite file stands for the database).");
                case "SELECT":
                    if (Regex.IsMatch(text, @"^\s*SELECT\s+(TOP\s*\(?\s*\d+\s*\)?\s+)?@\w+\s*=(?!=)", I)) { SelectAssign(text); return true; }
                    break;
                case "UPDATE":
                    if (UpdateAssign(ref text)) return true;
                    break;
                case "MERGE": Merge(text); return true;
                case "ALTER": if (Alter(text)) return true; break;
                case "DROP":
                    m = Regex.Match(text, @"^\s*DROP\s+INDEX\s+(IF\s+EXISTS\s+)?(?<i>\[[^\]]+\]|\w+)\s+ON\s+\S+\s*;?\s*$", I);
                    if (!m.Success) m = Regex.Match(text, @"^\s*DROP\s+INDEX\s+(IF\s+EXISTS\s+)?(\[[^\]]+\]|\w+)\.(?<i>\[[^\]]+\]|\w+)\s*;?\s*$", I);
                    if (m.Success) text = "DROP INDEX " + m.Groups[1].Value + m.Groups["i"].Value;
                    break;
            }
            Execute(text, verb);
            return true;
        }

        List<SqlTranslator.Param> Params() { return new List<SqlTranslator.Param>(vars.Values); }

        void Assign(string name, object value)
        {
            SqlTranslator.Param p;
            SqlTranslator.Kind kind = vars.TryGetValue(name, out p) ? p.Kind : SqlTranslator.Kind.Other;
            if (!vars.ContainsKey(name)) throw new SqlError(137, "Must declare the scalar variable \"" + name + "\".");
            vars[name] = new SqlTranslator.Param(name, value is DBNull ? null : value, kind);
        }

        void Declare(string text)
        {
            string body = Regex.Replace(text, @"^\s*DECLARE\s+", "", I).TrimEnd(' ', '\t', '\r', '\n', ';');
            foreach (string item in SqlTranslator.SplitTop(body, ','))
            {
                Match m = Regex.Match(item, @"^\s*(@\w+)\s+(?:AS\s+)?(\w+(?:\s*\([^)]*\))?)\s*(?:=\s*(.*?))?\s*$", I);
                // Table variables (DECLARE @t TABLE …) are refused with error 40000, while SQL
                // Server supports them.
                if (!m.Success || m.Groups[2].Value.Equals("TABLE", StringComparison.OrdinalIgnoreCase))
                    throw new SqlError(40000, "DECLARE " + item.Trim() + " is not supported by the SQL Server stand-in.");
                string name = m.Groups[1].Value;
                vars[name] = new SqlTranslator.Param(name, null, KindOfType(m.Groups[2].Value));
                if (m.Groups[3].Success && m.Groups[3].Value.Length > 0) Assign(name, Scalar("SELECT " + m.Groups[3].Value));
            }
        }

        static SqlTranslator.Kind KindOfType(string type)
        {
            string t = type.ToUpperInvariant();
            if (t.Contains("CHAR") || t.Contains("TEXT")) return SqlTranslator.Kind.Text;
            if (t.Contains("INT")) return SqlTranslator.Kind.Int;
            if (t.Contains("DATE") || t.Contains("TIME")) return SqlTranslator.Kind.DateTime;
            if (t == "BIT") return SqlTranslator.Kind.Bit;
            return SqlTranslator.Kind.Other;
        }

        /// <summary>SELECT @a = x, @b = y FROM …: the variables take the values of the last row.</summary>
        void SelectAssign(string text)
        {
            string masked = Parser.Mask(text);
            Match head = Regex.Match(masked, @"^\s*SELECT\s+(TOP\s*\(?\s*\d+\s*\)?\s+)?", I);
            Match from = Regex.Match(masked.Substring(head.Length), @"\bFROM\b", I);
            int end = from.Success ? head.Length + from.Index : text.Length;
            var names = new List<string>();
            var exprs = new List<string>();
            foreach (string item in SqlTranslator.SplitTop(text.Substring(head.Length, end - head.Length).TrimEnd(' ', '\t', '\r', '\n', ';'), ','))
            {
                Match m = Regex.Match(item, @"^\s*(@\w+)\s*=\s*(.*)$", I);
                if (!m.Success) throw new SqlError(141, "A SELECT statement that assigns a value to a variable must not be combined with data-retrieval operations.");
                names.Add(m.Groups[1].Value);
                exprs.Add(m.Groups[2].Value);
            }
            List<Column> cols;
            List<object[]> rows = Query("SELECT " + head.Groups[1].Value + string.Join(", ", exprs) + " " + text.Substring(end), out cols);
            if (rows.Count == 0) return;
            object[] last = rows[rows.Count - 1];
            for (int i = 0; i < names.Count; i++) Assign(names[i], last[i]);
        }

        /// <summary>UPDATE t SET @v = col, … : the variable takes the value before the update. True when
        /// nothing is left to run.</summary>
        bool UpdateAssign(ref string text)
        {
            string masked = Parser.Mask(text);
            Match set = Regex.Match(masked, @"\bSET\b", I);
            if (!set.Success) return false;
            int from = set.Index + set.Length;
            Match rest = Regex.Match(masked.Substring(from), @"\b(FROM|WHERE|OUTPUT|OPTION)\b|;\s*$", I);
            int end = rest.Success ? from + rest.Index : text.Length;
            var keep = new List<string>();
            var names = new List<string>();
            var exprs = new List<string>();
            foreach (string item in SqlTranslator.SplitTop(text.Substring(from, end - from), ','))
            {
                Match m = Regex.Match(item, @"^\s*(@\w+)\s*=\s*(.*?)\s*$", I);
                if (m.Success) { names.Add(m.Groups[1].Value); exprs.Add(m.Groups[2].Value); }
                else keep.Add(item);
            }
            if (names.Count == 0) return false;
            string table = Regex.Replace(text.Substring(0, set.Index), @"^\s*UPDATE\s+", "", I).Trim();
            string tail = text.Substring(end);
            string query = "SELECT " + string.Join(", ", exprs) + (Regex.IsMatch(tail, @"^\s*FROM\b", I) ? " " : " FROM " + table + " ") + tail;
            List<Column> cols;
            List<object[]> rows = Query(query, out cols);
            if (rows.Count > 0)
                for (int i = 0; i < names.Count; i++) Assign(names[i], rows[rows.Count - 1][i]);
            if (keep.Count == 0) { res.Done(true, rows.Count, TdsWriter.CmdUpdate); return true; }
            text = "UPDATE " + table + " SET " + string.Join(",", keep) + " " + tail;
            return false;
        }

        /// <summary>MERGE t AS target USING (VALUES …|SELECT …) AS source (cols) ON … WHEN [NOT] MATCHED THEN …;
        /// run as an UPDATE/DELETE of the matched rows and an INSERT of the others.</summary>
        void Merge(string text)
        {
            string masked = Parser.Mask(text);
            Match m = Regex.Match(masked, @"^\s*MERGE\s+(?:INTO\s+)?(?<t>\[[^\]]*\]|[\w.]+)\s*(?:WITH\s*\(\u0001*\)\s*)?(?:AS\s+)?(?<ta>(?!USING\b)\w+)?\s*USING\s*\((?<src>\u0001*)\)\s*(?:AS\s+)?(?<sa>\w+)\s*(?:\((?<scols>\u0001*)\))?\s*ON\s+(?<on>.*?)\s+(?<whens>WHEN\b.*?)\s*;?\s*$", I);
            if (!m.Success) throw new SqlError(102, "MERGE form not supported by the SQL Server stand-in.");
            Func<string, string> part = g => text.Substring(m.Groups[g].Index, m.Groups[g].Length);
            string table = part("t"), ta = m.Groups["ta"].Success ? part("ta") : table, sa = part("sa"), on = part("on");
            string src = part("src").Trim();
            string cte = "WITH " + sa + (m.Groups["scols"].Success ? "(" + part("scols") + ")" : "") + " AS (" + src + ") ";
            long count = 0;
            int wi = m.Groups["whens"].Index;
            string whens = masked.Substring(wi, m.Groups["whens"].Length);
            var heads = Regex.Matches(whens, @"\bWHEN\s+(?<not>NOT\s+)?MATCHED(?:\s+BY\s+(?<by>TARGET|SOURCE))?(?:\s+AND\s+(?<cond>.*?))?\s+THEN\s+", I);
            string insert = null, insertCond = null;
            for (int k = 0; k < heads.Count; k++)
            {
                Match h = heads[k];
                int aStart = h.Index + h.Length, aEnd = k + 1 < heads.Count ? heads[k + 1].Index : whens.Length;
                string action = text.Substring(wi + aStart, aEnd - aStart).Trim().TrimEnd(';').Trim();
                string cond = h.Groups["cond"].Success ? " AND (" + text.Substring(wi + h.Groups["cond"].Index, h.Groups["cond"].Length) + ")" : "";
                // WHEN NOT MATCHED BY SOURCE, which SQL Server supports, is refused here with
                // error 102.
                if (h.Groups["by"].Value.Equals("SOURCE", StringComparison.OrdinalIgnoreCase)) throw new SqlError(102, "MERGE … WHEN NOT MATCHED BY SOURCE is not supported by the SQL Server stand-in.");
                if (h.Groups["not"].Success) { insert = action; insertCond = cond; continue; }
                Match u = Regex.Match(action, @"^UPDATE\s+SET\s+(.*)$", I);
                if (u.Success)
                {
                    var sets = new List<string>();
                    foreach (string item in SqlTranslator.SplitTop(u.Groups[1].Value, ','))
                        sets.Add(Regex.Replace(item, @"^\s*(\[[^\]]+\]|\w+)\.", "", I));
                    count += NonQuery(cte + "UPDATE " + table + " AS " + ta + " SET " + string.Join(",", sets) + " FROM " + sa + " WHERE (" + on + ")" + cond);
                }
                else if (Regex.IsMatch(action, @"^DELETE$", I))
                    count += NonQuery(cte + "DELETE FROM " + table + " AS " + ta + " WHERE EXISTS (SELECT 1 FROM " + sa + " WHERE (" + on + ")" + cond + ")");
                else throw new SqlError(102, "MERGE action not supported by the SQL Server stand-in: " + action);
            }
            if (insert != null)
            {
                string im = Parser.Mask(insert);
                Match i = Regex.Match(im, @"^INSERT\s*(?:\((?<c>\u0001*)\))?\s*VALUES\s*\((?<v>\u0001*)\)\s*$", I);
                // Only INSERT … VALUES is accepted as the NOT MATCHED action, whereas SQL Server
                // also allows INSERT DEFAULT VALUES.
                if (!i.Success) throw new SqlError(102, "MERGE action not supported by the SQL Server stand-in: " + insert);
                string cols = i.Groups["c"].Success ? "(" + insert.Substring(i.Groups["c"].Index, i.Groups["c"].Length) + ")" : "";
                string vals = insert.Substring(i.Groups["v"].Index, i.Groups["v"].Length);
                count += NonQuery(cte + "INSERT INTO " + table + " " + cols + " SELECT " + vals + " FROM " + sa + " WHERE NOT EXISTS (SELECT 1 FROM " + table + " AS " + ta + " WHERE (" + on + "))" + insertCond);
            }
            res.Done(true, count, TdsWriter.CmdUpdate);
        }

        /// <summary>ALTER TABLE forms SQLite lacks; true when handled.</summary>
        bool Alter(string text)
        {
            string masked = Parser.Mask(text);
            const string Name = @"(\[[^\]]*\]|""[^""]*""|[\w.]+)";
            Match m = Regex.Match(masked, @"^\s*ALTER\s+TABLE\s+(?<t>" + Name + @")\s+ADD\s+(?:CONSTRAINT\s+(?<n>" + Name + @")\s+)?DEFAULT\s+(?<e>.+?)\s+FOR\s+(?<c>" + Name + @")\s*;?\s*$", I);
            Func<string, string> part = g => text.Substring(m.Groups[g].Index, m.Groups[g].Length);
            if (m.Success)
            {
                string expr = SqlTranslator.Translate(Catalog.Rewrite(part("e")), new List<SqlTranslator.Param>());
                Catalog.AddDefault(s.Conn, Catalog.Unquote(part("t")), Catalog.Unquote(part("c")), expr);
                res.Done(false, 0, 0);
                return true;
            }
            m = Regex.Match(masked, @"^\s*ALTER\s+TABLE\s+(?<t>" + Name + @")\s+(?:WITH\s+(?:NO)?CHECK\s+)?ADD\s+CONSTRAINT\s+(?<n>" + Name + @")\s+(?<k>FOREIGN\s+KEY|PRIMARY\s+KEY|UNIQUE|CHECK)\b(?<r>.*)$", I);
            if (m.Success)
            {
                if (m.Groups["k"].Value.ToUpperInvariant() == "UNIQUE")
                {
                    Match c = Regex.Match(m.Groups["r"].Value, @"\((\u0001*)\)");
                    if (c.Success) Execute("CREATE UNIQUE INDEX " + part("n") + " ON " + part("t") + " (" + text.Substring(m.Groups["r"].Index + c.Groups[1].Index, c.Groups[1].Length) + ")", "CREATE");
                    return true;
                }
                res.Done(false, 0, 0); // foreign keys, primary keys and checks are not added to an existing SQLite table
                return true;
            }
            m = Regex.Match(masked, @"^\s*ALTER\s+TABLE\s+(?<t>" + Name + @")\s+(?:NO)?CHECK\s+CONSTRAINT\b|^\s*ALTER\s+TABLE\s+(?<t2>" + Name + @")\s+DROP\s+CONSTRAINT\b", I);
            // CHECK, NOCHECK and DROP CONSTRAINT are acknowledged without changing anything,
            // whereas SQL Server enables, disables or removes the named constraint.
            if (m.Success) { res.Done(false, 0, 0); return true; }
            m = Regex.Match(masked, @"^\s*(?<h>ALTER\s+TABLE\s+" + Name + @"\s+ADD\s+)(?<cols>.*?)\s*;?\s*$", I);
            if (m.Success && !Regex.IsMatch(m.Groups["cols"].Value, @"^CONSTRAINT\b", I))
            {
                var items = SqlTranslator.SplitTop(text.Substring(m.Groups["cols"].Index, m.Groups["cols"].Length), ',');
                if (items.Count > 1)
                {
                    foreach (string item in items) Execute(part("h") + item.Trim(), "ALTER");
                    return true;
                }
            }
            return false;
        }

        object Scalar(string sql)
        {
            List<Column> cols;
            List<object[]> rows = Query(sql, out cols);
            return rows.Count > 0 && rows[0].Length > 0 ? rows[0][0] : null;
        }

        SqliteCommand Command(string sql)
        {
            return SqliteFiles.Command(s.Conn, Canonical(Catalog.Rewrite(sql)), Params());
        }

        /// <summary>Variables and parameters written as they were declared: T-SQL names ignore case, SQLite's do not.</summary>
        string Canonical(string sql)
        {
            return SqlTranslator.OnCode(sql, code => Regex.Replace(code, @"(?<![@\w$#])@\w+", m =>
            {
                SqlTranslator.Param p;
                return vars.TryGetValue(m.Value, out p) ? p.Name : m.Value;
            }));
        }

        List<object[]> Query(string sql, out List<Column> cols)
        {
            using (var cmd = Command(sql))
            using (var r = new TypedReader(cmd.ExecuteReader()))
            {
                var rows = Read(r);
                cols = Shape(r, rows);
                return rows;
            }
        }

        long NonQuery(string sql)
        {
            using (var cmd = Command(sql)) return Math.Max(0, cmd.ExecuteNonQuery());
        }

        /// <summary>Runs a statement on SQLite and reports its result set or row count.</summary>
        void Execute(string text, string verb)
        {
            using (var cmd = Command(text))
            using (var r = new TypedReader(cmd.ExecuteReader()))
            {
                bool rowsOut = false;
                do
                {
                    if (r.FieldCount == 0) continue;
                    var rows = Read(r);
                    var cols = Shape(r, rows);
                    res.ResultSet(cols, rows);
                    res.Done(true, rows.Count, TdsWriter.CmdSelect);
                    rowsOut = true;
                }
                while (r.NextResult());
                if (rowsOut) return;
                int n = Math.Max(0, r.RecordsAffected);
                switch (verb)
                {
                    case "INSERT": res.Done(true, n, TdsWriter.CmdInsert); break;
                    case "UPDATE": res.Done(true, n, TdsWriter.CmdUpdate); break;
                    case "DELETE": case "TRUNCATE": res.Done(true, n, TdsWriter.CmdDelete); break;
                    default: res.Done(false, 0, 0); break;
                }
            }
        }

        static List<object[]> Read(TypedReader r)
        {
            var rows = new List<object[]>();
            int n = r.FieldCount;
            while (r.Read())
            {
                var row = new object[n];
                for (int i = 0; i < n; i++)
                {
                    try { row[i] = r.GetValue(i); }
                    catch (FormatException) { row[i] = DBNull.Value; }
                    catch (InvalidCastException) { row[i] = DBNull.Value; }
                    catch (OverflowException) { row[i] = DBNull.Value; }
                }
                rows.Add(row);
            }
            return rows;
        }

        static readonly Regex DateText = new Regex(@"^\d{4}-\d{2}-\d{2}[ T]\d{2}:\d{2}:\d{2}(\.\d{1,7})?$");

        /// <summary>The SQL Server type of each column: from the declared column type, or else from the values;
        /// the values are converted to it.</summary>
        static List<Column> Shape(TypedReader r, List<object[]> rows)
        {
            var cols = new List<Column>();
            for (int i = 0; i < r.FieldCount; i++)
            {
                string declared = r.GetDataTypeName(i) ?? "";
                Type t = declared.Length > 0 ? r.GetFieldType(i) : Infer(rows, i);
                var c = new Column { Name = r.GetName(i) };
                if (t == typeof(int) || t == typeof(short) || t == typeof(byte)) c.Kind = ColumnKind.Int;
                else if (t == typeof(long)) c.Kind = ColumnKind.BigInt;
                else if (t == typeof(bool)) c.Kind = ColumnKind.Bit;
                else if (t == typeof(double) || t == typeof(float)) c.Kind = ColumnKind.Float;
                else if (t == typeof(DateTime)) c.Kind = ColumnKind.DateTime;
                else if (t == typeof(decimal)) c.Kind = ColumnKind.Decimal;
                else if (t == typeof(byte[])) c.Kind = ColumnKind.VarBinary;
                else c.Kind = ColumnKind.NVarChar;
                foreach (object[] row in rows)
                {
                    object v = row[i];
                    if (v == null || v is DBNull) { row[i] = DBNull.Value; continue; }
                    try
                    {
                        switch (c.Kind)
                        {
                            case ColumnKind.NVarChar:
                            case ColumnKind.NVarCharMax:
                                if (v is DateTime) v = ((DateTime)v).ToString(SqliteFiles.DateFormat, CultureInfo.InvariantCulture);
                                else if (v is byte[]) v = Encoding.UTF8.GetString((byte[])v);
                                else v = Convert.ToString(v, CultureInfo.InvariantCulture);
                                if (((string)v).Length > 4000) c.Kind = ColumnKind.NVarCharMax;
                                break;
                            case ColumnKind.VarBinary:
                            case ColumnKind.VarBinaryMax:
                                if (!(v is byte[])) v = Encoding.UTF8.GetBytes(Convert.ToString(v, CultureInfo.InvariantCulture));
                                if (((byte[])v).Length > 8000) c.Kind = ColumnKind.VarBinaryMax;
                                break;
                            case ColumnKind.DateTime:
                                if (!(v is DateTime)) v = DateTime.Parse(Convert.ToString(v, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                                break;
                            case ColumnKind.Decimal:
                                v = Convert.ToDecimal(v, CultureInfo.InvariantCulture);
                                c.Scale = (byte)Math.Max(c.Scale, (decimal.GetBits((decimal)v)[3] >> 16) & 0xFF);
                                break;
                            case ColumnKind.Bit:
                                if (!(v is bool)) v = Convert.ToInt64(v, CultureInfo.InvariantCulture) != 0;
                                break;
                            case ColumnKind.Int: v = Convert.ToInt32(v, CultureInfo.InvariantCulture); break;
                            case ColumnKind.BigInt: v = Convert.ToInt64(v, CultureInfo.InvariantCulture); break;
                            case ColumnKind.Float: v = Convert.ToDouble(v, CultureInfo.InvariantCulture); break;
                        }
                    }
                    catch (FormatException) { v = DBNull.Value; }
                    catch (InvalidCastException) { v = DBNull.Value; }
                    catch (OverflowException) { v = DBNull.Value; }
                    row[i] = v;
                }
                cols.Add(c);
            }
            return cols;
        }

        /// <summary>The type of a column without a declared type (an expression), from its values.</summary>
        static Type Infer(List<object[]> rows, int i)
        {
            bool any = false, text = false, dates = true, real = false, big = false, blob = false, dec = false, flag = false, date = false;
            foreach (object[] row in rows)
            {
                object v = row[i];
                if (v == null || v is DBNull) continue;
                any = true;
                if (v is string) { text = true; if (!DateText.IsMatch((string)v)) dates = false; }
                else if (v is double || v is float) real = true;
                else if (v is long) big = true;
                else if (v is byte[]) blob = true;
                else if (v is decimal) dec = true;
                else if (v is bool) flag = true;
                else if (v is DateTime) date = true;
            }
            if (!any) return typeof(string);
            if (text) return dates && !real && !big && !blob && !dec && !flag ? typeof(DateTime) : typeof(string);
            if (blob) return typeof(byte[]);
            if (real) return typeof(double);
            if (dec) return typeof(decimal);
            if (big) return typeof(long);
            if (date) return typeof(DateTime);
            if (flag) return typeof(bool);
            return typeof(int);
        }
    }
}
