// Stand-in for SQL Server (stubs/SqlServer; linked into stubs/SqlServerCe as well): the T-SQL-only
// constructs the project sends, rewritten for SQLite. TSql works on the code between quoted strings;
// TSqlCalls rewrites whole function calls whose arguments may hold quoted strings.
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Data.Sqlite.StandIn
{
    public static partial class SqlTranslator
    {
        const string DateTimeText = "'%Y-%m-%d %H:%M:%f'";
        const string DateText = "'%Y-%m-%d 00:00:00.000'";

        static partial void TSql(ref string code)
        {
            code = Regex.Replace(code, @"\bSELECT\s+SCOPE_IDENTITY\s*\(\s*\)(?!\s+AS\b)", "SELECT last_insert_rowid() AS " + IdentityColumn, I);
            code = Regex.Replace(code, @"\bSCOPE_IDENTITY\s*\(\s*\)", "last_insert_rowid()", I);
            code = Regex.Replace(code, @"\bISNULL\s*\(", "IFNULL(", I);
            // LENGTH counts trailing spaces and LEN does not: for 'ab  ', SQL Server's LEN gives 2
            // and this text gives 4.
            code = Regex.Replace(code, @"\bLEN\s*\(", "LENGTH(", I);
            // (MAX) sizes: SQLite wants a number; SQL Server's largest nvarchar length stands for it
            code = Regex.Replace(code, @"\b(N?VARCHAR|VARBINARY)\s*\(\s*MAX\s*\)", "$1(1073741823)", I);
            code = Regex.Replace(code, @"\bDEFAULT\s+((GETDATE|GETUTCDATE|SYSDATETIME|SYSUTCDATETIME|NEWID)\s*\(\s*\))", "DEFAULT ($1)", I);
            code = Regex.Replace(code, @"\bNEWID\s*\(\s*\)", "upper(hex(randomblob(4)) || '-' || hex(randomblob(2)) || '-4' || substr(hex(randomblob(2)), 2) || '-' || substr('89AB', 1 + (abs(random()) % 4), 1) || substr(hex(randomblob(2)), 2) || '-' || hex(randomblob(6)))", I);
            code = Regex.Replace(code, @"\bSYSDATETIME\s*\(\s*\)", "GETDATE()", I);
            code = Regex.Replace(code, @"\bSYSUTCDATETIME\s*\(\s*\)", "GETUTCDATE()", I);
            // N'...': the N before a quoted string
            code = Regex.Replace(code, @"(?<![\w@#$\]""])N$", "", I);
            // + next to a quoted string joins strings
            code = Regex.Replace(code, @"\+\s*$", "|| ");
            code = Regex.Replace(code, @"^\s*\+", " ||");
            // The table hints are dropped, so NOLOCK, UPDLOCK and the others have no effect here,
            // unlike under SQL Server.
            code = Regex.Replace(code, @"\bWITH\s*\(\s*(NOLOCK|HOLDLOCK|ROWLOCK|UPDLOCK|PAGLOCK|READPAST|TABLOCK|TABLOCKX|XLOCK|READUNCOMMITTED|READCOMMITTED|REPEATABLEREAD|SERIALIZABLE)(\s*,\s*\w+)*\s*\)", "", I);
            code = Regex.Replace(code, @"(\[dbo\]|\bdbo)\s*\.\s*(?=[\[\w""])", "", I);
            code = Regex.Replace(code, @"\b(NON)?CLUSTERED\b", "", I);
            // TRUNCATE TABLE resets a SQL Server identity to its seed. DELETE FROM leaves SQLite's
            // AUTOINCREMENT counter as it is, so the next row goes on numbering after the old
            // highest one.
            code = Regex.Replace(code, @"\bTRUNCATE\s+TABLE\b", "DELETE FROM", I);
            code = Regex.Replace(code, @"\bOFFSET\s+(\S+?)\s+ROWS?\s+FETCH\s+(NEXT|FIRST)\s+(\S+?)\s+ROWS?\s+ONLY\b", "LIMIT $3 OFFSET $1", I);
            code = Regex.Replace(code, @"\bOFFSET\s+(\S+?)\s+ROWS?\b", "LIMIT -1 OFFSET $1", I);
            // SQLite adds no NOT NULL column without a default; SQL Server adds it to an empty table
            if (Regex.IsMatch(code, @"^\s*ALTER\s+TABLE\s+\S+\s+ADD\s+(?!CONSTRAINT\b)", I) && !Regex.IsMatch(code, @"\bDEFAULT\b", I))
                code = Regex.Replace(code, @"\s+NOT\s+NULL\b", "", I);
        }

        /// <summary>Rewrites the T-SQL function calls SQLite lacks (STRING_SPLIT, CONTAINS, DATEADD, DATEDIFF,
        /// DATEPART, YEAR/MONTH/DAY, CONVERT, CAST to dates and strings, CHARINDEX). extra may rewrite more
        /// calls (name, arguments) and returns null to leave a call as it is.</summary>
        public static string TSqlCalls(string sql, Func<string, List<string>, string> extra = null)
        {
            if (string.IsNullOrEmpty(sql)) return sql;
            var sb = new StringBuilder();
            int i = 0, n = sql.Length;
            while (i < n)
            {
                char c = sql[i];
                if (c == '\'' || c == '"' || c == '[' || (c == '-' && i + 1 < n && sql[i + 1] == '-') || (c == '/' && i + 1 < n && sql[i + 1] == '*'))
                {
                    int j = SkipQuoted(sql, i);
                    sb.Append(sql, i, j - i);
                    i = j;
                    continue;
                }
                if ((char.IsLetter(c) || c == '_') && (i == 0 || !(char.IsLetterOrDigit(sql[i - 1]) || sql[i - 1] == '_' || sql[i - 1] == '@' || sql[i - 1] == '.' || sql[i - 1] == '#')))
                {
                    int j = i;
                    while (j < n && (char.IsLetterOrDigit(sql[j]) || sql[j] == '_')) j++;
                    int k = j;
                    while (k < n && char.IsWhiteSpace(sql[k])) k++;
                    if (k < n && sql[k] == '(')
                    {
                        int close = MatchParen(sql, k);
                        if (close > k)
                        {
                            string name = sql.Substring(i, j - i);
                            var args = new List<string>();
                            foreach (string a in SplitTop(sql.Substring(k + 1, close - k - 1), ',')) args.Add(TSqlCalls(a.Trim(), extra));
                            string rep = extra != null ? extra(name.ToUpperInvariant(), args) : null;
                            if (rep == null) rep = Call(name.ToUpperInvariant(), args);
                            if (rep != null)
                            {
                                sb.Append(rep);
                                i = close + 1;
                                continue;
                            }
                            sb.Append(sql, i, k - i).Append('(').Append(string.Join(", ", args)).Append(')');
                            i = close + 1;
                            continue;
                        }
                    }
                    sb.Append(sql, i, j - i);
                    i = j;
                    continue;
                }
                sb.Append(c);
                i++;
            }
            return sb.ToString();
        }

        static string Call(string name, List<string> a)
        {
            switch (name)
            {
                case "STRING_SPLIT":
                    if (a.Count != 2) return null;
                    // Through IFNULL, STRING_SPLIT of NULL yields one empty value here, where SQL
                    // Server yields no rows. json_each also gives more columns than SQL Server's
                    // single value column.
                    return "json_each('[\"' || replace(replace(replace(IFNULL(" + a[0] + ", ''), '\\', '\\\\'), '\"', '\\\"'), " + a[1] + ", '\",\"') || '\"]')";
                case "CONTAINS":
                case "FREETEXT":
                    {
                        if (a.Count != 2) return null;
                        string cols = a[0].Trim();
                        if (cols.StartsWith("(") && cols.EndsWith(")")) cols = cols.Substring(1, cols.Length - 2);
                        // CONTAINS and FREETEXT become a substring LIKE over each column, with
                        // double quotes and asterisks stripped from the term. AND, OR and NEAR are
                        // not read as SQL Server's full-text search reads them, so CONTAINS(c,
                        // '"tv AND radio"') looks for the text tv AND radio.
                        string term = "('%' || trim(replace(replace(" + a[1] + ", '\"', ''), '*', '')) || '%')";
                        var ors = new List<string>();
                        foreach (string col in SplitTop(cols, ',')) ors.Add("IFNULL(" + col.Trim() + ", '') LIKE " + term);
                        return "(" + string.Join(" OR ", ors) + ")";
                    }
                case "DATEADD":
                    {
                        if (a.Count != 3) return null;
                        string unit = a[0].Trim().ToLowerInvariant(), num = "(" + a[1] + ")", mod;
                        switch (unit)
                        {
                            case "year": case "yy": case "yyyy": mod = num + " || ' years'"; break;
                            case "quarter": case "qq": case "q": mod = "(" + num + " * 3) || ' months'"; break;
                            // SQLite carries an overflowing day into the next month, where SQL
                            // Server stops at the month's last day. One month after 31 January
                            // gives 3 March here in a non-leap year, and 28 February under SQL
                            // Server.
                            case "month": case "mm": case "m": mod = num + " || ' months'"; break;
                            case "week": case "wk": case "ww": mod = "(" + num + " * 7) || ' days'"; break;
                            case "hour": case "hh": mod = num + " || ' hours'"; break;
                            case "minute": case "mi": case "n": mod = num + " || ' minutes'"; break;
                            case "second": case "ss": case "s": mod = num + " || ' seconds'"; break;
                            case "millisecond": case "ms": mod = "(" + num + " / 1000.0) || ' seconds'"; break;
                            default: mod = num + " || ' days'"; break;
                        }
                        return "strftime(" + DateTimeText + ", " + a[2] + ", " + mod + ")";
                    }
                case "DATEDIFF":
                    {
                        if (a.Count != 3) return null;
                        string unit = a[0].Trim().ToLowerInvariant(), x = a[1], y = a[2];
                        Func<string, string> secs = d => "CAST(strftime('%s', " + d + ") AS INTEGER)";
                        Func<string, string, string> part = (f, d) => "CAST(strftime('" + f + "', " + d + ") AS INTEGER)";
                        switch (unit)
                        {
                            case "year": case "yy": case "yyyy": return "(" + part("%Y", y) + " - " + part("%Y", x) + ")";
                            case "quarter": case "qq": case "q": return "((" + part("%Y", y) + " * 4 + (" + part("%m", y) + " - 1) / 3) - (" + part("%Y", x) + " * 4 + (" + part("%m", x) + " - 1) / 3))";
                            case "month": case "mm": case "m": return "((" + part("%Y", y) + " * 12 + " + part("%m", y) + ") - (" + part("%Y", x) + " * 12 + " + part("%m", x) + "))";
                            // Weeks are whole seven-day spans here, where SQL Server counts the
                            // Sunday boundaries crossed. From a Saturday to the next day gives 0
                            // here and 1 under SQL Server.
                            case "week": case "wk": case "ww": return "(CAST(julianday(date(" + y + ")) - julianday(date(" + x + ")) AS INTEGER) / 7)";
                            case "hour": case "hh": return "(" + secs(y) + " / 3600 - " + secs(x) + " / 3600)";
                            case "minute": case "mi": case "n": return "(" + secs(y) + " / 60 - " + secs(x) + " / 60)";
                            case "second": case "ss": case "s": return "(" + secs(y) + " - " + secs(x) + ")";
                            case "millisecond": case "ms": return "CAST(round((julianday(" + y + ") - julianday(" + x + ")) * 86400000) AS INTEGER)";
                            default: return "CAST(julianday(date(" + y + ")) - julianday(date(" + x + ")) AS INTEGER)";
                        }
                    }
                case "DATEPART":
                    {
                        if (a.Count != 2) return null;
                        string f;
                        switch (a[0].Trim().ToLowerInvariant())
                        {
                            case "year": case "yy": case "yyyy": f = "%Y"; break;
                            case "month": case "mm": case "m": f = "%m"; break;
                            case "dayofyear": case "dy": case "y": f = "%j"; break;
                            case "hour": case "hh": f = "%H"; break;
                            case "minute": case "mi": case "n": f = "%M"; break;
                            case "second": case "ss": case "s": f = "%S"; break;
                            // Sunday is always 1 here, as under us_english's DATEFIRST of 7,
                            // whatever the session sets. A week or quarter part falls to the
                            // default below and gives the day of the month.
                            case "weekday": case "dw": return "(CAST(strftime('%w', " + a[1] + ") AS INTEGER) + 1)";
                            default: f = "%d"; break;
                        }
                        return "CAST(strftime('" + f + "', " + a[1] + ") AS INTEGER)";
                    }
                case "YEAR": return a.Count == 1 ? "CAST(strftime('%Y', " + a[0] + ") AS INTEGER)" : null;
                case "MONTH": return a.Count == 1 ? "CAST(strftime('%m', " + a[0] + ") AS INTEGER)" : null;
                case "DAY": return a.Count == 1 ? "CAST(strftime('%d', " + a[0] + ") AS INTEGER)" : null;
                case "CHARINDEX": return a.Count == 2 ? "instr(" + a[1] + ", " + a[0] + ")" : null;
                // CONVERT's third argument, the style, is ignored, so a date converted to text
                // comes out in the stored form whatever style is asked.
                case "CONVERT": return a.Count >= 2 ? Cast(a[1], a[0]) : null;
                // TRY_CAST is handled as CAST, and SQLite's CAST does not fail: TRY_CAST('abc' AS
                // INT) gives 0 here and NULL under SQL Server.
                case "TRY_CAST":
                case "CAST":
                    {
                        if (a.Count != 1) return null;
                        Match m = Regex.Match(a[0], @"^(?<x>.*)\s+AS\s+(?<t>\w+(\s*\([^)]*\))?)\s*$", I | RegexOptions.Singleline);
                        return m.Success ? Cast(m.Groups["x"].Value, m.Groups["t"].Value) : null;
                    }
            }
            return null;
        }

        /// <summary>CAST/CONVERT of x to a SQL Server type: dates as the stored date text, strings as text.</summary>
        static string Cast(string x, string type)
        {
            string t = Regex.Replace(type.Trim().ToUpperInvariant(), @"\s*\(.*$", "");
            switch (t)
            {
                case "DATE": return "strftime(" + DateText + ", " + x + ")";
                case "DATETIME": case "DATETIME2": case "SMALLDATETIME": case "DATETIMEOFFSET": return "strftime(" + DateTimeText + ", " + x + ")";
                // A length such as VARCHAR(3) is ignored, so nothing is cut: CAST('abcdef' AS
                // VARCHAR(3)) gives abcdef here and abc under SQL Server.
                case "NVARCHAR": case "VARCHAR": case "NCHAR": case "CHAR": case "NTEXT": case "TEXT": case "SYSNAME": case "XML": return "('' || " + x + ")";
                case "INT": case "BIGINT": case "SMALLINT": case "TINYINT": case "BIT": return "CAST(" + x + " AS INTEGER)";
                case "FLOAT": case "REAL": return "CAST(" + x + " AS REAL)";
                case "DECIMAL": case "NUMERIC": case "MONEY": case "SMALLMONEY": return "CAST(" + x + " AS NUMERIC)";
            }
            return "CAST(" + x + " AS " + type + ")";
        }

        /// <summary>The index just past the quoted string, [bracketed] or "quoted" name, or comment starting at i.</summary>
        internal static int SkipQuoted(string s, int i)
        {
            int n = s.Length;
            char c = s[i];
            if (c == '-' && i + 1 < n && s[i + 1] == '-')
            {
                int e = s.IndexOf('\n', i);
                return e < 0 ? n : e;
            }
            if (c == '/' && i + 1 < n && s[i + 1] == '*')
            {
                int e = s.IndexOf("*/", i + 2, StringComparison.Ordinal);
                return e < 0 ? n : e + 2;
            }
            char close = c == '[' ? ']' : c;
            int j = i + 1;
            while (j < n)
            {
                if (s[j] == close)
                {
                    if (j + 1 < n && s[j + 1] == close) { j += 2; continue; }
                    return j + 1;
                }
                j++;
            }
            return n;
        }

        /// <summary>The index of the parenthesis closing the one at open, or -1.</summary>
        internal static int MatchParen(string s, int open)
        {
            int depth = 0;
            for (int i = open; i < s.Length; )
            {
                char c = s[i];
                if (c == '\'' || c == '"' || c == '[' || (c == '-' && i + 1 < s.Length && s[i + 1] == '-') || (c == '/' && i + 1 < s.Length && s[i + 1] == '*')) { i = SkipQuoted(s, i); continue; }
                if (c == '(') depth++;
                else if (c == ')' && --depth == 0) return i;
                i++;
            }
            return -1;
        }

        /// <summary>Splits s at sep outside parentheses and quotes.</summary>
        internal static List<string> SplitTop(string s, char sep)
        {
            var parts = new List<string>();
            int depth = 0, start = 0;
            for (int i = 0; i < s.Length; )
            {
                char c = s[i];
                if (c == '\'' || c == '"' || c == '[' || (c == '-' && i + 1 < s.Length && s[i + 1] == '-') || (c == '/' && i + 1 < s.Length && s[i + 1] == '*')) { i = SkipQuoted(s, i); continue; }
                if (c == '(') depth++;
                else if (c == ')') depth--;
                else if (c == sep && depth == 0)
                {
                    parts.Add(s.Substring(start, i - start));
                    start = i + 1;
                }
                i++;
            }
            parts.Add(s.Substring(start));
            return parts;
        }
    }
}
