// Stand-in for SQL Server (which can't be had here): it speaks TDS to SqlClient and hands the statements
// to PostgreSQL. This file rewrites T-SQL text into PostgreSQL SQL, token by token, for what this
// project's statements and schema script use; HelperSql holds the functions and operators the rewritten
// text relies on (T-SQL's ISNULL, CONVERT, string '+', implicit varchar-to-number conversion, ...).
using System.Globalization;
using System.Text;

static class TSqlTranslator
{
    enum K { Space, Word, Str, Num, Punct }
    readonly record struct Tok(K Kind, string Text)
    {
        public bool Is(string s) => (Kind == K.Word || Kind == K.Punct) && string.Equals(Text, s, StringComparison.OrdinalIgnoreCase);
    }

    public sealed class Result { public string Sql; public Dictionary<string, string> Names; public bool Star; }

    sealed class Ctx
    {
        public IDictionary<string, object> Args;   // @name -> value, inlined as literals
        public List<string> FnParams;               // inside a function body: @name -> $n
        public bool Ddl, Split;                     // schema script: map column types, split statements
    }

    // Words that name no column, so a result column named after one of them is an unnamed expression.
    static readonly HashSet<string> Keywords = new(StringComparer.OrdinalIgnoreCase) {
        "SELECT", "FROM", "WHERE", "AND", "OR", "NOT", "LEFT", "RIGHT", "OUTER", "INNER", "FULL", "CROSS", "JOIN",
        "ON", "AS", "CASE", "WHEN", "THEN", "ELSE", "END", "IS", "NULL", "IN", "ORDER", "GROUP", "BY", "HAVING",
        "UNION", "ALL", "ASC", "DESC", "INSERT", "INTO", "VALUES", "UPDATE", "SET", "DELETE", "TOP", "DISTINCT",
        "BETWEEN", "LIKE", "EXISTS", "CREATE", "TABLE", "PRIMARY", "KEY", "DEFAULT", "FUNCTION", "RETURNS",
        "RETURN", "BEGIN", "VARCHAR", "NVARCHAR", "NUMERIC", "DECIMAL", "INT", "DATETIME", "IMAGE", "VARBINARY" };

    // Column types of the schema script (CREATE statements only).
    static readonly Dictionary<string, string> DdlTypes = new(StringComparer.OrdinalIgnoreCase) {
        ["DATETIME"] = "timestamp(3)", ["SMALLDATETIME"] = "timestamp(0)", ["DATETIME2"] = "timestamp",
        ["IMAGE"] = "bytea", ["VARBINARY"] = "bytea", ["NVARCHAR"] = "varchar", ["NCHAR"] = "char",
        ["NTEXT"] = "text", ["TINYINT"] = "smallint", ["MONEY"] = "numeric(19,4)", ["CLUSTERED"] = "", ["NONCLUSTERED"] = "" };

    // T-SQL functions that keep their arguments but have a helper of another name (see HelperSql).
    static readonly Dictionary<string, string> Renames = new(StringComparer.OrdinalIgnoreCase) {
        ["ISNULL"] = "tsql_isnull", ["LEN"] = "tsql_len", ["DATALENGTH"] = "tsql_datalength",
        ["REPLICATE"] = "tsql_replicate", ["GETDATE"] = "getdate", ["SPACE"] = "tsql_space" };

    static readonly Dictionary<string, string> DateParts = new(StringComparer.OrdinalIgnoreCase) {
        ["YEAR"] = "1 year", ["YY"] = "1 year", ["YYYY"] = "1 year", ["QUARTER"] = "3 month", ["QQ"] = "3 month",
        ["MONTH"] = "1 month", ["MM"] = "1 month", ["M"] = "1 month", ["DAY"] = "1 day", ["DD"] = "1 day",
        ["D"] = "1 day", ["DAYOFYEAR"] = "1 day", ["DY"] = "1 day", ["WEEK"] = "7 day", ["WK"] = "7 day",
        ["WW"] = "7 day", ["HOUR"] = "1 hour", ["HH"] = "1 hour", ["MINUTE"] = "1 minute", ["MI"] = "1 minute",
        ["N"] = "1 minute", ["SECOND"] = "1 second", ["SS"] = "1 second", ["S"] = "1 second",
        ["MILLISECOND"] = "1 millisecond", ["MS"] = "1 millisecond" };

    /// <summary>One client statement (batch or sp_executesql), its @parameters inlined as literals.</summary>
    public static Result Translate(string tsql, IDictionary<string, object> args)
    {
        var t = Lex(tsql);
        // T-SQL's DELETE [FROM] table takes no alias after the table (PostgreSQL's does): refuse it as SQL Server does.
        int del = Skip(t, 0), table = Skip(t, del + 1);
        if (del < t.Count && t[del].Is("DELETE") && table < t.Count && t[table].Is("FROM")) table = Skip(t, table + 1);
        int alias = Skip(t, table + 1);
        if (del < t.Count && t[del].Is("DELETE") && alias < t.Count && t[alias].Kind == K.Word && !t[alias].Is("WHERE"))
            throw new FormatException($"Incorrect syntax near '{t[alias].Text}'.");
        bool star = t.Where((x, i) => x.Is("*") && (t[Prev(t, i)].Is(".") || t[Prev(t, i)].Is("SELECT") || t[Prev(t, i)].Is(","))).Any();
        return new Result { Sql = Emit(t, 0, t.Count, new Ctx { Args = args }), Names = NamesOf(t), Star = star };
    }

    /// <summary>One GO batch of the schema script: CREATE TABLE (types mapped), CREATE FUNCTION, INSERT ...</summary>
    public static string TranslateScriptBatch(string batch, Dictionary<string, string> names)
    {
        var t = Lex(batch);
        foreach (var kv in NamesOf(t)) names.TryAdd(kv.Key, kv.Value);
        var w = t.Where(x => x.Kind != K.Space).Take(2).ToList();
        if (w.Count == 2 && w[0].Is("CREATE") && w[1].Is("FUNCTION")) return Function(t);
        return Emit(t, 0, t.Count, new Ctx { Args = new Dictionary<string, object>(), Ddl = true, Split = true });
    }

    // CREATE FUNCTION name(@p type, ...) RETURNS type AS BEGIN RETURN (expr) END -> a LANGUAGE sql function.
    static string Function(List<Tok> t)
    {
        int open = Next(t, -1, "("), close = Match(t, open);
        int fn = Next(t, 0, "FUNCTION");
        string name = Raw(t, fn + 1, open).Trim();
        var ps = new List<string>(); var types = new List<string>();
        foreach (var (a, b) in SplitArgs(t, open + 1, close))
        {
            int p = Skip(t, a);
            ps.Add(t[p].Text);
            types.Add(DdlType(t, p + 1, b));
        }
        int ret = Next(t, close, "RETURNS"), @as = Next(t, ret, "AS"), begin = Next(t, @as, "BEGIN");
        int rtn = Next(t, begin, "RETURN"), end = t.FindLastIndex(x => x.Is("END"));
        // Only a body of the form BEGIN RETURN expression END is taken here, and any other body
        // throws NotSupportedException; SQL Server also accepts declarations and other statements
        // in a scalar function body.
        if (ret < 0 || begin < 0 || rtn < 0 || end < rtn) throw new NotSupportedException("CREATE FUNCTION must be BEGIN RETURN (expression) END");
        string rtype = DdlType(t, ret + 1, @as);
        string body = Emit(t, rtn + 1, end, new Ctx { FnParams = ps });
        return $"CREATE OR REPLACE FUNCTION {name}({string.Join(", ", types)}) RETURNS {rtype} LANGUAGE sql STABLE AS $fn$ SELECT CAST(({body}) AS {rtype}) $fn$";
    }

    static string DdlType(List<Tok> t, int a, int b) => Emit(t, a, b, new Ctx { Ddl = true }).Trim();

    static string Emit(List<Tok> t, int a, int b, Ctx c)
    {
        // SELECT [DISTINCT] TOP n at this nesting level: drop it and put LIMIT n at the end of that
        // SELECT (wrapping it in parentheses when a UNION follows).
        var selects = new Dictionary<int, (int top, int after, int end, string n)>();
        for (int i = a, d = 0; i < b; i++)
        {
            if (t[i].Is("(")) d++; else if (t[i].Is(")")) d--;
            if (d != 0 || !t[i].Is("SELECT")) continue;
            int j = Skip(t, i + 1);
            if (j < b && t[j].Is("DISTINCT")) j = Skip(t, j + 1);
            if (j >= b || !t[j].Is("TOP")) continue;
            int n = Skip(t, j + 1), after = n + 1;
            if (t[n].Is("(")) after = Match(t, n) + 1;
            int end = b;
            for (int k = after, dd = 0; k < b && end == b; k++)
            {
                if (t[k].Is("(")) dd++; else if (t[k].Is(")")) dd--;
                else if (dd == 0 && (t[k].Is("UNION") || t[k].Is("EXCEPT") || t[k].Is("INTERSECT"))) end = k;
            }
            selects[i] = (j, after, end, Raw(t, n, after));
        }
        var sb = new StringBuilder();
        var limits = new List<(int at, string text)>();
        var skips = new Dictionary<int, int>();
        bool first = true, union = false, unionOrder = false;
        for (int i = a; i < b;)
        {
            foreach (var l in limits.Where(l => l.at == i)) sb.Append(l.text);
            if (skips.TryGetValue(i, out int to)) { i = to; continue; }
            var tk = t[i];
            if (selects.TryGetValue(i, out var sel))
            {
                bool wrap = sel.end < b;
                if (wrap) sb.Append('(');
                limits.Add((sel.end, $" LIMIT {sel.n}" + (wrap ? ") " : "")));
                skips[sel.top] = sel.after;
            }
            if (tk.Kind == K.Space) { sb.Append(tk.Text.Contains('\n') ? "\n" : " "); i++; continue; }
            if (c.Split && !first && (tk.Is("CREATE") || tk.Is("INSERT") || tk.Is("ALTER") || tk.Is("DROP")))
                sb.Append(";\n");
            first = false;
            // ORDER BY T1.X after a UNION: PostgreSQL sorts a union by its output column names only.
            union |= tk.Is("UNION");
            unionOrder |= union && tk.Is("ORDER");
            if (unionOrder && tk.Kind == K.Word && Skip(t, i + 1) < b && t[Skip(t, i + 1)].Is("."))
            { i = Skip(t, Skip(t, i + 1) + 1); continue; }
            if (tk.Is("("))
            {
                int m = Match(t, i);
                sb.Append('(').Append(Emit(t, i + 1, m, c)).Append(')');
                i = m + 1; continue;
            }
            if (tk.Kind == K.Word)
            {
                int p = Skip(t, i + 1);
                if (p < b && t[p].Is("(") && Special.Contains(tk.Text) && !(i > a && t[Prev(t, i)].Is(".")))
                {
                    int m = Match(t, p);
                    var args = SplitArgs(t, p + 1, m).Select(r => Emit(t, r.a, r.b, c).Trim()).ToList();
                    sb.Append(Call(tk.Text, t, p, m, args));
                    i = m + 1; continue;
                }
                if (tk.Text.StartsWith('@')) { sb.Append(Param(tk.Text, c)); i++; continue; }
                // A computed column COL AS (expr) of the schema (amounts): a stored generated column.
                if (c.Split && tk.Is("AS") && p < b && t[p].Is("("))
                {
                    int m = Match(t, p);
                    sb.Append("numeric GENERATED ALWAYS AS (").Append(Emit(t, p + 1, m, c)).Append(") STORED");
                    i = m + 1; continue;
                }
                if (c.Ddl && (tk.Is("VARCHAR") || tk.Is("NVARCHAR")) && p + 2 < b && t[p].Is("(") && t[Skip(t, p + 1)].Is("MAX"))
                { sb.Append("text"); i = Match(t, p) + 1; continue; }
                if (c.Ddl && DdlTypes.TryGetValue(tk.Text, out var pg))
                {
                    sb.Append(pg);
                    // VARBINARY(MAX) / VARBINARY(n) -> bytea: the length goes too.
                    if (pg == "bytea" && p < b && t[p].Is("(")) { i = Match(t, p) + 1; continue; }
                    i++; continue;
                }
            }
            sb.Append(tk.Text);
            i++;
        }
        foreach (var l in limits.Where(l => l.at >= b)) sb.Append(l.text);
        return sb.ToString();
    }

    static readonly HashSet<string> Special = new(Renames.Keys.Concat(new[] { "CONVERT", "DATEADD", "CHARINDEX" }), StringComparer.OrdinalIgnoreCase);

    // A call of a T-SQL function that has no PostgreSQL namesake.
    static string Call(string name, List<Tok> t, int open, int close, List<string> args)
    {
        string u = name.ToUpperInvariant();
        if (u == "CONVERT") return Convert(t, open, close, args);
        if (u == "DATEADD")
        {
            // A date part not listed in DateParts, such as WEEKDAY, MICROSECOND or NANOSECOND,
            // throws here, while SQL Server's DATEADD accepts them.
            if (!DateParts.TryGetValue(args[0], out var unit)) throw new NotSupportedException("DATEADD part " + args[0]);
            // The number multiplies the interval as it stands, so DATEADD(DAY, 1.5, d) adds a day
            // and a half here, while SQL Server truncates the number and adds one day.
            return $"(tsql_datetime({args[2]}) + ({args[1]}) * interval '{unit}')";
        }
        // A third argument, the start position, is dropped, so the search always begins at the
        // first character, unlike SQL Server's CHARINDEX.
        if (u == "CHARINDEX") return $"strpos({args[1]}, {args[0]})";
        return $"{Renames[name]}({string.Join(", ", args)})";
    }

    // CONVERT(type, expr [, style]).
    static string Convert(List<Tok> t, int open, int close, List<string> args)
    {
        var ranges = SplitArgs(t, open + 1, close);
        int ti = Skip(t, ranges[0].a);
        string type = t[ti].Text.ToUpperInvariant();
        var size = new List<string>();
        int tp = Skip(t, ti + 1);
        if (tp < ranges[0].b && t[tp].Is("("))
            size = SplitArgs(t, tp + 1, Match(t, tp)).Select(r => Raw(t, r.a, r.b).Trim().ToUpperInvariant()).ToList();
        string e = args[1], style = args.Count > 2 ? ", " + args[2] : "";
        switch (type)
        {
            case "VARCHAR": case "NVARCHAR": case "CHAR": case "NCHAR":
                string s = $"tsql_str({e}{style})";
                if (size.Count > 0 && size[0] == "MAX") return s;
                string n = size.Count > 0 ? size[0] : "30";
                return type.EndsWith("VARCHAR") ? $"left({s}, {n})" : $"rpad({s}, {n})";
            case "INT": case "INTEGER": case "SMALLINT": case "TINYINT": return $"tsql_int({e})";
            case "BIGINT": return $"CAST(trunc(CAST({e} AS numeric)) AS bigint)";
            case "NUMERIC": case "DECIMAL":
                return $"CAST({e} AS numeric({(size.Count > 0 ? size[0] : "18")},{(size.Count > 1 ? size[1] : "0")}))";
            case "MONEY": return $"CAST({e} AS numeric(19,4))";
            // REAL becomes double precision here, while SQL Server's REAL is a 4-byte float, so
            // results can keep more digits than SQL Server would give.
            case "FLOAT": case "REAL": return $"CAST({e} AS double precision)";
            // A style argument is ignored for date targets here, while SQL Server uses it to read
            // the string (style 103 reads dd/mm/yyyy). DATETIME2 read from a string is also kept
            // only to milliseconds by tsql_datetime, where SQL Server keeps up to 100 ns.
            case "DATETIME": case "SMALLDATETIME": case "DATETIME2": return $"tsql_datetime({e})";
            // SQL Server returns a date value here; this gives a timestamp at midnight of that
            // day, which keeps a 00:00 time part when turned into text.
            case "DATE": return $"date_trunc('day', tsql_datetime({e}))";
            default: throw new NotSupportedException("CONVERT to " + type);
        }
    }

    static string Param(string name, Ctx c)
    {
        if (c.FnParams != null)
        {
            int k = c.FnParams.FindIndex(p => string.Equals(p, name, StringComparison.OrdinalIgnoreCase));
            if (k >= 0) return "$" + (k + 1);
        }
        else if (c.Args != null && c.Args.TryGetValue(name, out var v)) return Literal(v);
        throw new InvalidOperationException($"Must declare the scalar variable \"{name}\".");
    }

    /// <summary>
    /// A NUL character is removed from string values here, while SQL Server keeps it in the string.
    /// </summary>
    public static string Literal(object v) => v switch
    {
        null or DBNull => "NULL",
        string s => "'" + s.Replace("\0", "").Replace("'", "''") + "'",
        byte[] b => "'\\x" + System.Convert.ToHexString(b) + "'::bytea",
        DateTime d => "'" + d.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + "'",
        bool x => x ? "1" : "0",
        IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
        _ => Literal(v.ToString())
    };

    // Spelling of each identifier in the text, by lower case: PostgreSQL names result columns in lower case.
    static Dictionary<string, string> NamesOf(List<Tok> t)
    {
        var d = new Dictionary<string, string>();
        for (int i = 0; i < t.Count; i++)
        {
            if (t[i].Kind != K.Word || t[i].Text.StartsWith('@') || Keywords.Contains(t[i].Text)) continue;
            int p = Skip(t, i + 1);
            if (p < t.Count && t[p].Is("(")) continue;
            d.TryAdd(t[i].Text.ToLowerInvariant(), t[i].Text);
        }
        return d;
    }

    static List<Tok> Lex(string s)
    {
        var t = new List<Tok>();
        for (int i = 0; i < s.Length;)
        {
            char ch = s[i]; int j = i + 1;
            if (char.IsWhiteSpace(ch)) { while (j < s.Length && char.IsWhiteSpace(s[j])) j++; t.Add(new(K.Space, s[i..j])); }
            else if (ch == '-' && j < s.Length && s[j] == '-') { while (j < s.Length && s[j] != '\n') j++; t.Add(new(K.Space, "\n")); }
            else if (ch == '/' && j < s.Length && s[j] == '*') { j = s.IndexOf("*/", j + 1); j = j < 0 ? s.Length : j + 2; t.Add(new(K.Space, " ")); }
            else if (ch == '\'' || ((ch == 'N' || ch == 'n') && j < s.Length && s[j] == '\''))
            {
                int q = ch == '\'' ? i : i + 1; j = q + 1;
                while (j < s.Length && (s[j] != '\'' || (j + 1 < s.Length && s[j + 1] == '\''))) j += s[j] == '\'' ? 2 : 1;
                j = Math.Min(j + 1, s.Length);
                t.Add(new(K.Str, s[q..j]));
            }
            else if (ch == '[' || ch == '"')
            {
                j = s.IndexOf(ch == '[' ? ']' : '"', j); j = j < 0 ? s.Length : j + 1;
                string id = s[(i + 1)..(j - 1)];
                t.Add(new(K.Word, id.All(x => char.IsLetterOrDigit(x) || x == '_') ? id : "\"" + id.Replace("\"", "\"\"") + "\""));
            }
            else if (char.IsDigit(ch) || (ch == '.' && j < s.Length && char.IsDigit(s[j])))
            {
                while (j < s.Length && (char.IsDigit(s[j]) || s[j] == '.')) j++;
                if (j < s.Length && (s[j] == 'e' || s[j] == 'E')) { j++; if (j < s.Length && (s[j] == '+' || s[j] == '-')) j++; while (j < s.Length && char.IsDigit(s[j])) j++; }
                t.Add(new(K.Num, s[i..j]));
            }
            else if (char.IsLetter(ch) || ch == '_' || ch == '@' || ch == '#')
            {
                while (j < s.Length && (char.IsLetterOrDigit(s[j]) || s[j] == '_' || s[j] == '@' || s[j] == '#' || s[j] == '$')) j++;
                t.Add(new(K.Word, s[i..j]));
            }
            else
            {
                if (j < s.Length && new[] { "<=", ">=", "<>", "!=", "!<", "!>" }.Contains(s.Substring(i, 2))) j++;
                string op = s[i..j];
                t.Add(new(K.Punct, op == "!<" ? ">=" : op == "!>" ? "<=" : op));
            }
            i = j;
        }
        return t;
    }

    static int Skip(List<Tok> t, int i) { while (i < t.Count && t[i].Kind == K.Space) i++; return i; }
    static int Prev(List<Tok> t, int i) { i--; while (i > 0 && t[i].Kind == K.Space) i--; return i; }
    static int Next(List<Tok> t, int from, string w) { for (int i = from + 1; i < t.Count; i++) if (t[i].Is(w)) return i; return -1; }
    static string Raw(List<Tok> t, int a, int b) => string.Concat(t.Skip(a).Take(b - a).Select(x => x.Text));

    static int Match(List<Tok> t, int open)
    {
        for (int i = open, d = 0; i < t.Count; i++)
        {
            if (t[i].Is("(")) d++;
            else if (t[i].Is(")") && --d == 0) return i;
        }
        throw new FormatException("Incorrect syntax: missing ')'.");
    }

    static List<(int a, int b)> SplitArgs(List<Tok> t, int a, int b)
    {
        var r = new List<(int, int)>();
        int start = a;
        for (int i = a, d = 0; i < b; i++)
        {
            if (t[i].Is("(")) d++; else if (t[i].Is(")")) d--;
            else if (d == 0 && t[i].Is(",")) { r.Add((start, i)); start = i + 1; }
        }
        if (b > start && Skip(t, start) < b) r.Add((start, b));
        return r;
    }

    /// <summary>Functions, operators and casts the rewritten statements rely on; run once in a new database.</summary>
    public static string HelperSql()
    {
        // getdate here is statement_timestamp() rounded to milliseconds, while SQL Server's
        // datetime moves in steps of about 1/300 s. tsql_space of a negative count gives an empty
        // string, where SQL Server's SPACE gives NULL.
        var sb = new StringBuilder(@"
CREATE SCHEMA IF NOT EXISTS dbo;
CREATE FUNCTION getdate() RETURNS timestamp LANGUAGE sql STABLE AS 'SELECT CAST(statement_timestamp() AS timestamp(3))';
CREATE FUNCTION tsql_datetime(text) RETURNS timestamp LANGUAGE sql IMMUTABLE STRICT AS
  $$SELECT CASE WHEN trim($1) = '' THEN timestamp '1900-01-01' ELSE CAST(CAST($1 AS timestamp) AS timestamp(3)) END$$;
CREATE FUNCTION tsql_datetime(timestamp) RETURNS timestamp LANGUAGE sql IMMUTABLE AS 'SELECT $1';
CREATE FUNCTION tsql_isnull(text, text) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT coalesce($1, $2)';
CREATE FUNCTION tsql_isnull(text, numeric) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT coalesce($1, CAST($2 AS text))';
CREATE FUNCTION tsql_isnull(numeric, numeric) RETURNS numeric LANGUAGE sql IMMUTABLE AS 'SELECT coalesce($1, $2)';
CREATE FUNCTION tsql_isnull(numeric, text) RETURNS numeric LANGUAGE sql IMMUTABLE AS 'SELECT coalesce($1, CAST($2 AS numeric))';
CREATE FUNCTION tsql_isnull(timestamp, timestamp) RETURNS timestamp LANGUAGE sql IMMUTABLE AS 'SELECT coalesce($1, $2)';
CREATE FUNCTION tsql_isnull(timestamp, text) RETURNS timestamp LANGUAGE sql IMMUTABLE AS 'SELECT coalesce($1, tsql_datetime($2))';
CREATE FUNCTION tsql_isnull(bytea, bytea) RETURNS bytea LANGUAGE sql IMMUTABLE AS 'SELECT coalesce($1, $2)';
CREATE FUNCTION tsql_len(text) RETURNS integer LANGUAGE sql IMMUTABLE STRICT AS $$SELECT length(rtrim($1, ' '))$$;
CREATE FUNCTION tsql_len(numeric) RETURNS integer LANGUAGE sql IMMUTABLE STRICT AS 'SELECT length(CAST($1 AS text))';
CREATE FUNCTION tsql_datalength(text) RETURNS integer LANGUAGE sql IMMUTABLE STRICT AS $$SELECT octet_length(convert_to($1, 'UHC'))$$;
CREATE FUNCTION tsql_datalength(bytea) RETURNS integer LANGUAGE sql IMMUTABLE STRICT AS 'SELECT octet_length($1)';
CREATE FUNCTION tsql_replicate(text, integer) RETURNS text LANGUAGE sql IMMUTABLE STRICT AS 'SELECT CASE WHEN $2 < 0 THEN NULL ELSE repeat($1, $2) END';
CREATE FUNCTION tsql_space(integer) RETURNS text LANGUAGE sql IMMUTABLE STRICT AS $$SELECT repeat(' ', $1)$$;
CREATE FUNCTION tsql_int(numeric) RETURNS integer LANGUAGE sql IMMUTABLE AS 'SELECT CAST(trunc($1) AS integer)';
CREATE FUNCTION tsql_int(double precision) RETURNS integer LANGUAGE sql IMMUTABLE AS 'SELECT CAST(trunc($1) AS integer)';
CREATE FUNCTION tsql_int(integer) RETURNS integer LANGUAGE sql IMMUTABLE AS 'SELECT $1';
CREATE FUNCTION tsql_int(bigint) RETURNS integer LANGUAGE sql IMMUTABLE AS 'SELECT CAST($1 AS integer)';
CREATE FUNCTION tsql_int(text) RETURNS integer LANGUAGE sql IMMUTABLE AS 'SELECT CAST(trim($1) AS integer)';
CREATE FUNCTION tsql_str(timestamp, integer) RETURNS text LANGUAGE sql IMMUTABLE AS $$SELECT CASE $2
  WHEN 112 THEN to_char($1, 'YYYYMMDD') WHEN 120 THEN to_char($1, 'YYYY-MM-DD HH24:MI:SS')
  WHEN 121 THEN to_char($1, 'YYYY-MM-DD HH24:MI:SS.MS') WHEN 23 THEN to_char($1, 'YYYY-MM-DD')
  WHEN 102 THEN to_char($1, 'YYYY.MM.DD') WHEN 111 THEN to_char($1, 'YYYY/MM/DD') WHEN 108 THEN to_char($1, 'HH24:MI:SS')
  ELSE to_char($1, 'Mon ') || lpad(to_char($1, 'FMDD'), 2) || to_char($1, ' YYYY ') || lpad(to_char($1, 'FMHH12:MI'), 5) || to_char($1, 'AM') END$$;
CREATE FUNCTION tsql_str(timestamp) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT tsql_str($1, 0)';
");
        // CONVERT(VARCHAR, x [, style]) of a string or a number: the style only matters for dates.
        foreach (var type in new[] { "text", "numeric", "integer", "bigint", "double precision" })
        {
            sb.Append($"CREATE FUNCTION tsql_str({type}) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT CAST($1 AS text)';\n");
            sb.Append($"CREATE FUNCTION tsql_str({type}, integer) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT CAST($1 AS text)';\n");
        }
        // '+' joins strings; a string met with a number is converted to a number, as T-SQL does.
        sb.Append("CREATE OPERATOR + (LEFTARG = text, RIGHTARG = text, FUNCTION = textcat);\n");
        var ops = new[] { ("+", "add", "numeric"), ("-", "sub", "numeric"), ("*", "mul", "numeric"), ("/", "div", "numeric"),
            ("=", "eq", "boolean"), ("<>", "ne", "boolean"), ("<", "lt", "boolean"), (">", "gt", "boolean"), ("<=", "le", "boolean"), (">=", "ge", "boolean") };
        foreach (var (op, fn, ret) in ops)
        {
            sb.Append($"CREATE FUNCTION tsql_{fn}(text, numeric) RETURNS {ret} LANGUAGE sql IMMUTABLE STRICT AS 'SELECT CAST($1 AS numeric) {op} $2';\n");
            sb.Append($"CREATE FUNCTION tsql_{fn}(numeric, text) RETURNS {ret} LANGUAGE sql IMMUTABLE STRICT AS 'SELECT $1 {op} CAST($2 AS numeric)';\n");
            sb.Append($"CREATE OPERATOR {op} (LEFTARG = text, RIGHTARG = numeric, FUNCTION = tsql_{fn});\n");
            sb.Append($"CREATE OPERATOR {op} (LEFTARG = numeric, RIGHTARG = text, FUNCTION = tsql_{fn});\n");
        }
        // A string expression stored into a number or datetime column is converted (e.g. ISNULL(@p, 0)).
        foreach (var src in new[] { "text", "varchar" })
            foreach (var dst in new[] { "numeric", "integer", "bigint", "smallint", "timestamp" })
                sb.Append($"CREATE CAST ({src} AS {dst}) WITH INOUT AS ASSIGNMENT;\n");
        return sb.ToString();
    }
}
