// Part of the SQL Server stand-in for the tests and the example (see Program.cs).
// The T-SQL front end: a tokenizer, a splitter that turns a batch into statements, IF/ELSE and
// BEGIN..END blocks, and the table of rewrites that turns SQL Server spellings into SQLite's.
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn;

enum TokKind { Word, Str, Ident, Num, Var, Punct }

sealed record Tok(TokKind Kind, string Text, int Start, int End)
{
    public string Up => Kind == TokKind.Word ? Text.ToUpperInvariant() : "";
}

abstract class Node { }
sealed class StmtNode : Node { public int From, To; }
sealed class IfNode : Node { public int CondFrom, CondTo; public Node Then, Else; }
sealed class BlockNode : Node { public List<Node> Items = new(); public bool IsTry, IsCatch; }
sealed class WhileNode : Node { public int CondFrom, CondTo; public Node Body; }

/// <summary>One batch (between GO lines): its tokens and its statement tree.</summary>
sealed class Script
{
    public readonly string Source;
    public readonly List<Tok> Toks;
    public readonly List<Node> Nodes;
    int i;

    public static readonly HashSet<string> Starters = new()
    {
        "SELECT", "INSERT", "UPDATE", "DELETE", "IF", "ELSE", "BEGIN", "END", "DECLARE", "SET", "CREATE", "ALTER",
        "DROP", "EXEC", "EXECUTE", "WITH", "PRINT", "RETURN", "TRUNCATE", "COMMIT", "ROLLBACK", "WHILE", "GRANT",
        "DENY", "REVOKE", "MERGE", "USE", "RAISERROR", "THROW", "OPEN", "FETCH", "CLOSE", "DEALLOCATE", "BREAK", "CONTINUE",
    };

    /// <summary>
    /// A count after GO is matched only so that the line is removed. Each batch is returned once,
    /// while sqlcmd and SSMS run the batch that many times.
    /// </summary>
    public static IEnumerable<string> SplitGo(string sql) =>
        Regex.Split(sql, @"^[ \t]*GO[ \t]*(?:\d+[ \t]*)?\r?$", RegexOptions.Multiline | RegexOptions.IgnoreCase);

    public Script(string sql)
    {
        Source = sql;
        Toks = Tokenize(sql);
        Nodes = ParseList(untilEnd: false);
    }

    public string Up(int k) => k < Toks.Count ? Toks[k].Up : "";
    bool IsPunct(int k, string p) => k < Toks.Count && Toks[k].Kind == TokKind.Punct && Toks[k].Text == p;

    /// <summary>Statement text with string literals masked as \u0001index\u0001 (see Unmask).</summary>
    public string Text(int from, int to)
    {
        var sb = new StringBuilder();
        for (int k = from; k < to && k < Toks.Count; k++)
        {
            if (k > from && (Toks[k].Start > Toks[k - 1].End || Toks[k - 1].Kind == TokKind.Num && Toks[k].Kind == TokKind.Word)) sb.Append(' '); // 5And: SQLite wants a space
            if (Toks[k].Kind == TokKind.Str) sb.Append('\u0001').Append(k).Append('\u0001');
            else sb.Append(Toks[k].Text);
        }
        return sb.ToString();
    }

    public string Unmask(string s) => Regex.Replace(s, "\u0001(\\d+)\u0001", m =>
    {
        string t = Toks[int.Parse(m.Groups[1].Value)].Text;
        return t[0] is 'N' or 'n' ? t[1..] : t;
    });

    /// <summary>Top-level comma-separated pieces of the token range [from, to).</summary>
    public List<(int From, int To)> SplitCommas(int from, int to)
    {
        var parts = new List<(int, int)>();
        int depth = 0, start = from;
        for (int k = from; k < to; k++)
        {
            if (IsPunct(k, "(")) depth++;
            else if (IsPunct(k, ")")) depth--;
            else if (depth == 0 && IsPunct(k, ",")) { parts.Add((start, k)); start = k + 1; }
        }
        parts.Add((start, to));
        return parts;
    }

    public int FindWord(int from, int to, string word)
    {
        int depth = 0;
        for (int k = from; k < to; k++)
        {
            if (IsPunct(k, "(")) depth++;
            else if (IsPunct(k, ")")) depth--;
            else if (depth == 0 && Up(k) == word) return k;
        }
        return -1;
    }

    static List<Tok> Tokenize(string s)
    {
        var toks = new List<Tok>();
        int i = 0, n = s.Length;
        while (i < n)
        {
            char c = s[i];
            int start = i;
            if (char.IsWhiteSpace(c)) { i++; continue; }
            if (c == '-' && i + 1 < n && s[i + 1] == '-') { while (i < n && s[i] != '\n') i++; continue; }
            if (c == '/' && i + 1 < n && s[i + 1] == '*')
            {
                int end = s.IndexOf("*/", i + 2, StringComparison.Ordinal);
                i = end < 0 ? n : end + 2;
                continue;
            }
            if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < n && s[i + 1] == '\''))
            {
                i = s.IndexOf('\'', start) + 1;
                while (i < n && !(s[i] == '\'' && (i + 1 >= n || s[i + 1] != '\''))) i += s[i] == '\'' ? 2 : 1;
                i = Math.Min(n, i + 1);
                toks.Add(new Tok(TokKind.Str, s[start..i], start, i));
                continue;
            }
            if (c == '[' || c == '"')
            {
                char close = c == '[' ? ']' : '"';
                i++;
                while (i < n && !(s[i] == close && (i + 1 >= n || s[i + 1] != close))) i += s[i] == close ? 2 : 1;
                i = Math.Min(n, i + 1);
                toks.Add(new Tok(TokKind.Ident, s[start..i], start, i));
                continue;
            }
            if (c == '0' && i + 1 < n && (s[i + 1] == 'x' || s[i + 1] == 'X'))
            {
                i += 2;
                while (i < n && Uri.IsHexDigit(s[i])) i++;
                string hex = s[(start + 2)..i];
                toks.Add(new Tok(TokKind.Num, "X'" + (hex.Length % 2 == 1 ? "0" : "") + hex + "'", start, i));
                continue;
            }
            if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(s[i + 1])))
            {
                while (i < n && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                if (i < n && (s[i] == 'e' || s[i] == 'E') && i + 1 < n && (char.IsDigit(s[i + 1]) || s[i + 1] is '+' or '-')) { i += 2; while (i < n && char.IsDigit(s[i])) i++; }
                toks.Add(new Tok(TokKind.Num, s[start..i], start, i));
                continue;
            }
            if (c == '@' || char.IsLetter(c) || c == '_' || c == '#')
            {
                i++;
                while (i < n && (char.IsLetterOrDigit(s[i]) || s[i] is '_' or '@' or '#' or '$')) i++;
                toks.Add(new Tok(c == '@' ? TokKind.Var : TokKind.Word, s[start..i], start, i));
                continue;
            }
            string two = i + 1 < n ? s.Substring(i, 2) : "";
            int len = two is "<>" or "!=" or ">=" or "<=" or "||" or "+=" or "-=" or "*=" or "/=" or "!<" or "!>" ? 2 : 1;
            i += len;
            toks.Add(new Tok(TokKind.Punct, s.Substring(start, len), start, i));
        }
        return toks;
    }

    List<Node> ParseList(bool untilEnd)
    {
        var list = new List<Node>();
        while (i < Toks.Count)
        {
            if (IsPunct(i, ";")) { i++; continue; }
            if (untilEnd && Up(i) == "END")
            {
                i++;
                if (Up(i) is "TRY" or "CATCH") i++;
                return list;
            }
            list.Add(ParseOne());
        }
        return list;
    }

    Node ParseOne()
    {
        while (IsPunct(i, ";")) i++;
        if (i >= Toks.Count) return new BlockNode();
        string w = Up(i);
        if (w == "IF")
        {
            var node = new IfNode { CondFrom = ++i };
            Collect(condition: true);
            node.CondTo = i;
            node.Then = ParseOne();
            int save = i;
            while (IsPunct(i, ";")) i++;
            if (Up(i) == "ELSE") { i++; node.Else = ParseOne(); }
            else i = save;
            return node;
        }
        if (w == "WHILE")
        {
            var node = new WhileNode { CondFrom = ++i };
            Collect(condition: true);
            node.CondTo = i;
            node.Body = ParseOne();
            return node;
        }
        if (w == "BEGIN" && Up(i + 1) is not ("TRAN" or "TRANSACTION" or "DISTRIBUTED"))
        {
            bool isTry = Up(i + 1) == "TRY", isCatch = Up(i + 1) == "CATCH";
            i++;
            if (Up(i) is "TRY" or "CATCH") i++;
            return new BlockNode { Items = ParseList(untilEnd: true), IsTry = isTry, IsCatch = isCatch };
        }
        int from = i;
        if (w is "ELSE" or "END") i++; // stray keyword: let SQLite report it
        else Collect(condition: false);
        return new StmtNode { From = from, To = i };
    }

    /// <summary>Advances i to the end of one statement (or of an IF condition).</summary>
    void Collect(bool condition)
    {
        int start = i;
        string first = condition ? "IF" : Up(i);
        if (!condition && IsRoutineDdl(i)) { i = Toks.Count; return; } // CREATE PROC etc. take the whole batch
        int depth = 0, cases = 0;
        bool sawSet = false, sawBody = false;
        for (; i < Toks.Count; i++)
        {
            var t = Toks[i];
            if (t.Kind == TokKind.Punct)
            {
                if (t.Text == "(") depth++;
                else if (t.Text == ")") depth--;
                else if (t.Text == ";" && depth <= 0) return;
                continue;
            }
            if (t.Kind != TokKind.Word || depth > 0) continue;
            string w = t.Up;
            if (w == "CASE") { cases++; continue; }
            if (w == "END" && cases > 0) { cases--; continue; }
            if ((i > start || condition) && cases == 0 && StartsStatement(w, first, sawSet, sawBody)) return;
            if (w == "SET") sawSet = true;
            if (w is "VALUES" or "SELECT" || (first == "WITH" && w is "INSERT" or "UPDATE" or "DELETE")) sawBody = true;
        }
    }

    bool StartsStatement(string w, string first, bool sawSet, bool sawBody)
    {
        string prev = i > 0 ? Toks[i - 1].Up : "";
        switch (w)
        {
            case "SELECT":
                if (prev is "UNION" or "ALL" or "EXCEPT" or "INTERSECT" or "FOR") return false; // FOR: a cursor's query
                return !(first is "INSERT" or "WITH" && !sawBody);
            case "INSERT": case "UPDATE": case "DELETE":
                if ((prev == "ON" && first != "SET") || prev == "THEN" || first is "GRANT" or "DENY" or "REVOKE") return false; // THEN INSERT: MERGE's
                return !(first == "WITH" && !sawBody);
            case "SET":
                if (first == "UPDATE" && !sawSet) return false;
                return prev is not ("DELETE" or "UPDATE") && first != "ALTER";
            case "DROP": return Up(i + 1) is not ("COLUMN" or "CONSTRAINT");
            case "ALTER": return Up(i + 1) != "COLUMN";
            case "IF": return prev is not ("TABLE" or "VIEW" or "INDEX" or "PROC" or "PROCEDURE" or "FUNCTION" or "TRIGGER" or "COLUMN" or "CONSTRAINT" or "SCHEMA" or "TYPE");
            case "WITH":
                return i + 2 < Toks.Count && Toks[i + 1].Kind is TokKind.Word or TokKind.Ident && (Up(i + 2) == "AS" || IsPunct(i + 2, "("));
            case "EXEC": case "EXECUTE": return !(first == "INSERT" && !sawBody);
            case "FETCH": return prev is not ("ROW" or "ROWS"); // OFFSET .. ROWS FETCH NEXT
            default: return Starters.Contains(w);
        }
    }

    bool IsRoutineDdl(int k)
    {
        if (Up(k) is not ("CREATE" or "ALTER")) return false;
        k++;
        if (Up(k) == "OR" && Up(k + 1) == "ALTER") k += 2;
        return Up(k) is "PROC" or "PROCEDURE" or "FUNCTION" or "TRIGGER" or "VIEW";
    }
}

/// <summary>The rewrites from SQL Server spellings to SQLite's, applied to masked statement text.</summary>
static class Rewriter
{
    const RegexOptions Opt = RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;
    static Regex R(string p) => new(p, Opt | RegexOptions.Compiled);
    const string Name = @"(?:\[[^\]]+\]|[\w#$]+)";
    const string Now = "strftime('%Y-%m-%d %H:%M:%f','now','localtime')";

    static readonly (Regex Rx, string To)[] Table =
    {
        (R($@"(?:{Name}\s*\.\s*)?(?:\[dbo\]|\bdbo)\s*\.\s*"), ""),                     // db.dbo.x, [dbo].x -> x
        (R($@"\b{Name}\s*\.\s*\.\s*"), ""),                                              // db..x -> x
        (R($@"(?:{Name}\s*\.\s*)?(?:\[sys\]|\bsys)\s*\.\s*\[?(\w+)\]?"), "sys_$1"),      // sys.tables -> sys_tables
        (R($@"(?:{Name}\s*\.\s*)?(?:\[INFORMATION_SCHEMA\]|\bINFORMATION_SCHEMA)\s*\.\s*\[?(\w+)\]?"), "INFORMATION_SCHEMA_$1"),
        (R(@"@@ROWCOUNT\b"), "@__rowcount"),
        (R(@"@@TRANCOUNT\b"), "@__trancount"),
        (R(@"@@IDENTITY\b"), "last_insert_rowid()"),
        (R(@"@@ERROR\b"), "0"),
        (R(@"@@VERSION\b"), "@__version"),
        (R(@"@@SPID\b"), "@__spid"),
        (R(@"@@FETCH_STATUS\b"), "@__fetchstatus"),
        (R(@"\bERROR_(NUMBER|MESSAGE|SEVERITY|STATE|PROCEDURE|LINE)\s*\(\s*\)"), "@__error_$1"), // inside a CATCH block, else NULL
        (R(@"\bSCOPE_IDENTITY\s*\(\s*\)"), "@__scopeid"), // the batch's last inserted id: NULL until it inserts a row
        (R(@"\b(?:GETDATE|SYSDATETIME)\s*\(\s*\)|\bCURRENT_TIMESTAMP\b"), Now),
        (R(@"\b(?:GETUTCDATE|SYSUTCDATETIME)\s*\(\s*\)"), "strftime('%Y-%m-%d %H:%M:%f','now')"),
        (R(@"\bNEWSEQUENTIALID\s*\(\s*\)"), "newid()"),
        (R(@"\bDB_NAME\s*\(\s*\)"), "standin_dbname()"),
        (R(@"\bISNULL\s*\("), "ifnull("),
        (R(@"\bLEFT\s*\("), "standin_left("),
        (R(@"\bRIGHT\s*\("), "standin_right("),
        (R(@"(?<![\w.@$])FORMAT\s*\("), "standin_format("),                          // SQLite's own format() is printf
        (R(@"\b(DATEADD|DATEDIFF|DATEPART|DATENAME)\s*\(\s*(\w+)\s*,"), "$1('$2',"),
        (R(@"(\[?\b(?:n?varchar|varbinary)\]?)\s*\(\s*max\s*\)"), "$1"),                  // nvarchar(max) -> nvarchar
        (R(@"\bCOLLATE\s+(?:SQL_|Latin1_)\w+"), ""),
        (R(@"\bTEXTIMAGE_ON\s*\[\w+\]|\bTEXTIMAGE_ON\s+\w+"), ""),
        (R(@"\bWITH\s*\(\s*(?:PAD_INDEX|STATISTICS_NORECOMPUTE|IGNORE_DUP_KEY|ALLOW_ROW_LOCKS|ALLOW_PAGE_LOCKS|FILLFACTOR|OPTIMIZE_FOR_SEQUENTIAL_KEY|DATA_COMPRESSION|SORT_IN_TEMPDB|ONLINE|DROP_EXISTING)\b[^)]*\)"), ""),
        (R(@"\bON\s*\[PRIMARY\]|\bON\s+PRIMARY\b"), ""),
        (R(@"\b(?:NON)?CLUSTERED\b"), ""),
        (R(@"\bNOT\s+FOR\s+REPLICATION\b"), ""),
        (R(@"\bWITH\s*\(\s*(?:NOLOCK|ROWLOCK|UPDLOCK|HOLDLOCK|READPAST|READUNCOMMITTED|TABLOCKX?|PAGLOCK|XLOCK)(?:\s*,\s*\w+)*\s*\)|\(\s*NOLOCK\s*\)"), ""),
        (R(@"\bOPTION\s*\(\s*(?:RECOMPILE|MAXDOP|OPTIMIZE|FAST)[^)]*\)"), ""),
        (R(@"\bINCLUDE\s*\([^)]*\)"), ""),
        (R(@"\bOFFSET\s+(\([^()]*\)|\S+)\s+ROWS?\s+FETCH\s+(?:NEXT|FIRST)\s+(\S+)\s+ROWS?\s+ONLY\b"), "LIMIT $2 OFFSET $1"), // also OFFSET (@a * @b) ROWS
        (R(@"\bOFFSET\s+(\S+)\s+ROWS?\b"), "LIMIT -1 OFFSET $1"),
        (R($@"^(\s*DELETE)\s+(?!FROM\b)(?={Name}(?:\s+WHERE\b|\s*$))"), "$1 FROM "),     // DELETE t WHERE -> DELETE FROM t WHERE
        (R(@"(?s)\bOUTPUT\s+(?:deleted|inserted)\.(\[?\w+\]?)\s+(WHERE\b.*|VALUES\s*\(.*\))$"), "$2 RETURNING $1"), // UPDATE .. OUTPUT deleted.x WHERE .. (x unchanged), INSERT .. OUTPUT inserted.x VALUES (..)
        (R("(\u0001\\d+\u0001)\\s*\\+(?!=)"), "$1 ||"),                                  // 'a' + x -> 'a' || x
        (R("(?<![+=])\\+\\s*(\u0001\\d+\u0001)"), "|| $1"),                              // x + 'a' -> x || 'a'
        (R("(\\|\\|\\s*\u0001\\d+\u0001\\s*\\))\\s*\\+(?!=)"), "$1 ||"),                      // (x || 'a') + y -> (x || 'a') || y
        (R($@"^(\s*ALTER\s+TABLE\s+{Name}\s+ADD\s+(?:COLUMN\s+)?{Name})\s+AS\s+(?!\()(.+)$"), "$1 AS ($2)"), // computed column
    };

    static readonly Regex Identity = R($@"({Name})(?:\s+|(?<=\])(?=\[))(\[?\w+\]?(?:\s*\(\s*\d+(?:\s*,\s*\d+)?\s*\))?)\s+IDENTITY\b(?:\s*\(\s*-?\d+\s*,\s*-?\d+\s*\))?");
    static readonly Regex ColumnPk = R(@"AUTOINCREMENT((?:\s+NOT)?\s+NULL)?\s+(?:CONSTRAINT\s+\S+\s+)?PRIMARY\s+KEY");
    static readonly Regex TablePk = R($@",\s*(?:CONSTRAINT\s*{Name}\s*)?PRIMARY\s+KEY\s*\(([^)]*)\)");
    // T-SQL lets a table's PRIMARY KEY (...) follow the last column without a comma; SQLite does not.
    static readonly Regex PkComma = R($@"(?<![,(]\s*)(?<!\bCONSTRAINT\s*{Name}\s*)(\s*)((?:\bCONSTRAINT\s*{Name}\s*)?\bPRIMARY\s+KEY\s*\()");
    static readonly Regex TempTable = R(@"(?<![\w\]""'.#])(##?\w+)");
    static readonly Regex SelectWord = R(@"\bSELECT\b");
    static readonly Regex TextColumn = R($@"((?:[(,]|\bCOLUMN)\s*{Name}\s+\[?\b(?:n?varchar|n?char|n?text|sysname)\b\]?(?:\s*\(\s*\d+\s*\))?)");
    /// <summary>
    /// TOP n PERCENT gets no LIMIT, so it returns every row, where SQL Server returns that share of
    /// the rows. WITH TIES is dropped and gives a plain LIMIT n, so rows that tie with the last one
    /// are not added as SQL Server would add them.
    /// </summary>
    static readonly Regex Top = R(@"\bTOP\s*(?:\(\s*([^()]+?)\s*\)|(\d+))(\s+PERCENT)?(\s+WITH\s+TIES)?");

    public static string Rewrite(string s)
    {
        foreach (var (rx, to) in Table) s = rx.Replace(s, to);
        bool createTable = Regex.IsMatch(s, @"^\s*CREATE\s+TABLE\b", Opt);
        if (createTable)
        {
            s = PkComma.Replace(s, ",$1$2");
            s = Regex.Replace(s, @",(\s*\)\s*)$", "$1"); // T-SQL accepts a trailing comma in the column list
            // computed columns are generated columns in SQLite, which want deterministic functions
            if (Regex.IsMatch(s, @"[\w\]]\s+AS\s*\(", Opt)) s = s.Replace(Now, "standin_now()");
        }
        var identity = createTable ? Identity.Match(s) : Match.Empty;
        if (identity.Success)
        {
            // SQLite numbers rows itself only for INTEGER PRIMARY KEY: the identity column becomes the
            // key, and a primary key on other columns becomes a UNIQUE constraint.
            string idName = identity.Groups[1].Value.Trim('[', ']');
            s = Identity.Replace(s, "$1 INTEGER PRIMARY KEY AUTOINCREMENT", 1);
            s = ColumnPk.Replace(s, "AUTOINCREMENT$1");
            s = TablePk.Replace(s, m => Regex.Replace(m.Groups[1].Value, @"[\[\]\s]|\b(ASC|DESC)\b", "", Opt).Equals(idName, StringComparison.OrdinalIgnoreCase)
                ? "" : $", UNIQUE ({m.Groups[1].Value})");
        }
        s = TempTable.Replace(s, "temp.\"$1\"");
        s = Regex.Replace(s, @"^\s*INSERT\s+(?!INTO\b)", "INSERT INTO ", Opt);
        s = DerivedValues(s);
        s = ForXmlPath(s);
        s = CrossApply(s);
        s = WithinGroup(s);
        s = Pivot(s);
        s = SelectAliases(s);
        // Explicit collations were removed by Table, so every character column created or added
        // here compares without case. This holds even where the T-SQL declared a case-sensitive
        // collation.
        if (createTable || Regex.IsMatch(s, @"^\s*ALTER\s+TABLE\b.*\bADD\s+COLUMN\b", Opt | RegexOptions.Singleline))
            s = TextColumn.Replace(s, "$1 COLLATE NOCASE"); // SQL Server's default collation is case-insensitive
        s = Calls(s, "CAST", a => CastArgs(a[0]));
        s = Calls(s, "TRY_CAST", a => CastArgs(a[0]));
        s = Calls(s, "PARSE", a => CastArgs(a[0]));
        s = Calls(s, "CONVERT", a => a.Count >= 2 ? Cast(a.Count > 2 && Regex.IsMatch(a[0], @"^\[?n?(?:var)?char\b", Opt) ? $"standin_datestyle({a[1]}, {a[2]})" : a[1], a[0]) : null);
        s = Calls(s, "TRY_CONVERT", a => a.Count >= 2 ? Cast(a[1], a[0]) : null);
        s = Calls(s, "OBJECT_ID", a => $"coalesce((SELECT id FROM sysobjects WHERE name = standin_objname({a[0]})" + (a.Count > 1 ? $" AND xtype = trim({a[1]}))" : ")")
            + $", (SELECT -rowid FROM temp.sqlite_master WHERE type = 'table' AND name = standin_objname({a[0]})))"); // tempdb..#t: a temp table, with a negative id
        s = Calls(s, "OBJECT_NAME", a => $"(SELECT name FROM sysobjects WHERE id = {a[0]})");
        s = Calls(s, "OBJECT_SCHEMA_NAME", a => $"(SELECT 'dbo' FROM sys_objects WHERE object_id = {a[0]})");
        s = Calls(s, "DB_ID", a => $"(SELECT database_id FROM sys_databases WHERE name = {(a[0] == "" ? "standin_dbname()" : a[0])})");
        s = Calls(s, "OBJECTPROPERTY", a => a.Count < 2 ? null : $"(SELECT CASE lower({a[1]}) WHEN 'isprimarykey' THEN type = 'PK' WHEN 'isuniquecnst' THEN type = 'UQ' "
            + $"WHEN 'isusertable' THEN type = 'U' WHEN 'istable' THEN type = 'U' WHEN 'isview' THEN type = 'V' WHEN 'isprocedure' THEN type = 'P' END FROM sys_objects WHERE object_id = {a[0]})");
        // COL_LENGTH here gives the declared character count for character columns and 8 for any
        // other column. SQL Server gives bytes: 20 for nvarchar(10), 4 for int, and -1 for (max).
        s = Calls(s, "COL_LENGTH", a => a.Count < 2 ? null :
            $"coalesce((SELECT coalesce(CHARACTER_MAXIMUM_LENGTH, 8) FROM INFORMATION_SCHEMA_COLUMNS WHERE TABLE_NAME = standin_objname({a[0]}) AND COLUMN_NAME = {a[1]}), "
            + $"(SELECT 8 FROM pragma_table_info(standin_objname({a[0]}), 'temp') WHERE name = {a[1]} COLLATE NOCASE))"); // tempdb..#t: a temp table
        // IDENT_CURRENT reads sqlite_sequence, which has no row until the table's first insert, so
        // a new table gives NULL. SQL Server gives the identity seed in that case.
        s = Calls(s, "IDENT_CURRENT", a => $"(SELECT seq FROM sqlite_sequence WHERE name = standin_objname({a[0]}))");
        s = OpenJsonWith(s);
        return RewriteTop(s);
    }

    /// <summary>CAST(x AS type) / CONVERT(type, x) in SQLite terms.</summary>
    public static string Cast(string e, string type)
    {
        var m = Regex.Match(type.Replace("[", "").Replace("]", "").Trim(), @"^(\w+)\s*(?:\(\s*(\w+)\s*(?:,\s*(\d+)\s*)?\))?", Opt);
        string t = m.Groups[1].Value.ToLowerInvariant(), len = m.Groups[2].Value, scale = m.Groups[3].Value;
        return t switch
        {
            "int" or "integer" or "bigint" or "smallint" or "tinyint" => $"CAST({e} AS INTEGER)",
            "bit" => $"standin_bit({e})",
            "decimal" or "numeric" when scale != "" => $"round(CAST({e} AS REAL), {scale})",
            "decimal" or "numeric" or "float" or "real" or "money" or "smallmoney" => $"CAST({e} AS REAL)",
            "date" => $"standin_date({e})",
            "datetime" or "datetime2" or "smalldatetime" or "datetimeoffset" => $"standin_datetime({e})",
            "char" or "varchar" or "nchar" or "nvarchar" or "text" or "ntext" or "sysname" or "uniqueidentifier" or "xml" =>
                int.TryParse(len, out _) ? $"substr(CAST({e} AS TEXT), 1, {len})" : $"CAST({e} AS TEXT)",
            "varbinary" or "binary" or "image" => $"CAST({e} AS BLOB)",
            _ => $"CAST({e} AS {type})",
        };
    }

    static string CastArgs(string inside)
    {
        int depth = 0, at = -1;
        foreach (Match m in Regex.Matches(inside, @"[()]|\bAS\b", Opt))
        {
            if (m.Value == "(") depth++;
            else if (m.Value == ")") depth--;
            else if (depth == 0) at = m.Index;
        }
        return at < 0 ? null : Cast(inside[..at].Trim(), inside[(at + 2)..].Trim());
    }

    /// <summary>Replaces every call name(args) (innermost first); a null replacement keeps the call.</summary>
    static string Calls(string s, string name, Func<List<string>, string> replace)
    {
        var matches = Regex.Matches(s, $@"(?<![\w.@$]){name}\s*\(", Opt);
        for (int k = matches.Count - 1; k >= 0; k--)
        {
            var m = matches[k];
            int depth = 0, start = m.Index + m.Length, pieceStart = start;
            var args = new List<string>();
            int close = -1;
            for (int j = start; j < s.Length && close < 0; j++)
            {
                char c = s[j];
                if (c == '(') depth++;
                else if (c == ')' && depth-- == 0) { args.Add(s[pieceStart..j].Trim()); close = j; }
                else if (c == ',' && depth == 0) { args.Add(s[pieceStart..j].Trim()); pieceStart = j + 1; }
            }
            if (close < 0) continue;
            string to = replace(args);
            if (to != null) s = s[..m.Index] + to + s[(close + 1)..];
        }
        return s;
    }

    static readonly Regex OpenJsonCall = R(@"\bOPENJSON\s*\(");
    static readonly Regex JsonWith = R(@"\G\s*WITH\s*\(");
    static readonly Regex OuterApply = R(@"\G\s*OUTER\s+APPLY\s+OPENJSON\s*\(");
    static readonly Regex JsonAlias = R($@"\G\s*(?:AS\s+)?(?!(?:WHERE|ON|JOIN|LEFT|INNER|CROSS|OUTER|FULL|UNION|EXCEPT|INTERSECT|ORDER|GROUP|HAVING|FOR|OPTION)\b)({Name})");
    static readonly Regex JsonColumn = R($"^({Name})\\s+(.+?)\\s*(\u0001\\d+\u0001)\\s*(AS\\s+JSON)?$");

    /// <summary>OPENJSON(x) WITH (col type 'path' [AS JSON], ...) [OUTER APPLY OPENJSON(col) WITH (...)]... [AS t] becomes a derived
    /// table over SQLite's json_each: one row for an object x, one per element of an array x; its columns are the WITH columns in order.</summary>
    static string OpenJsonWith(string s)
    {
        int n = 0;
        for (Match m = OpenJsonCall.Match(s); m.Success; m = OpenJsonCall.Match(s, m.Index + 1))
        {
            var cols = new List<(string Name, string Expr)>();
            string from = "";
            int k = m.Index;
            for (Match call = m; call.Success; call = OuterApply.Match(s, k))
            {
                var (args, close) = Parens(s, call.Index + call.Length - 1);
                var with = close < 0 ? Match.Empty : JsonWith.Match(s, close + 1);
                var (defs, end) = with.Success ? Parens(s, with.Index + with.Length - 1) : (null, -1);
                var parsed = defs?.Select(d => JsonColumn.Match(d)).ToList();
                if (end < 0 || parsed.Any(c => !c.Success)) { k = -1; break; } // no WITH: the default key/value/type schema is not supported
                // OPENJSON(col) of an earlier WITH column reads that column's value
                string x = cols.FirstOrDefault(c => c.Name.Trim('[', ']').Equals(args[0].Trim('[', ']'), StringComparison.OrdinalIgnoreCase)).Expr ?? args[0];
                string j = $"standin_json{++n}";
                from += (from == "" ? "" : " LEFT JOIN ") + $"json_each(json_array(json({x})), CASE json_type({x}) WHEN 'array' THEN '$[0]' WHEN 'object' THEN '$' END) AS {j}"
                    + (from == "" ? "" : " ON 1");
                foreach (var c in parsed)
                {
                    string path = $"{j}.fullkey || substr({c.Groups[3].Value}, 2)", nested = $"json_type({j}.json, {path}) IN ('object', 'array')";
                    cols.Add((c.Groups[1].Value, c.Groups[4].Success ? $"IIF({nested}, json_extract({j}.json, {path}), NULL)"
                        : Cast($"IIF({nested}, NULL, json_extract({j}.json, {path}))", c.Groups[2].Value)));
                }
                k = end + 1;
            }
            if (k < 0) continue;
            var alias = JsonAlias.Match(s, k);
            string table = $"(SELECT {string.Join(", ", cols.Select(c => $"{c.Expr} AS {c.Name}"))} FROM {from})";
            s = s[..m.Index] + table + (alias.Success ? $" AS {alias.Groups[1].Value}" : "") + s[(alias.Success ? alias.Index + alias.Length : k)..];
        }
        return s;
    }

    /// <summary>The top-level comma-separated pieces inside the parentheses opened at s[open], and where they close (-1: never).</summary>
    static (List<string> Parts, int Close) Parens(string s, int open)
    {
        var parts = new List<string>();
        int depth = 0, start = open + 1;
        for (int j = open; j < s.Length; j++)
        {
            if (s[j] == '(') depth++;
            else if (s[j] == ')' && --depth == 0) { parts.Add(s[start..j].Trim()); return (parts, j); }
            else if (s[j] == ',' && depth == 1) { parts.Add(s[start..j].Trim()); start = j + 1; }
        }
        return (parts, -1);
    }

    static readonly Regex ValuesOpen = R(@"\(\s*VALUES\b");
    static readonly Regex ColumnList = R($@"^\s*(?:AS\s+)?(?!(?:WHERE|ON|JOIN|UNION|ORDER|GROUP)\b)({Name})\s*\(([^()]*)\)");

    /// <summary>A derived table with a column list, (VALUES ...) [AS] t (a, b), becomes (SELECT column1 AS a, column2 AS b FROM (VALUES ...)) AS t.</summary>
    static string DerivedValues(string s)
    {
        for (Match m = ValuesOpen.Match(s); m.Success; m = ValuesOpen.Match(s, m.Index + 1))
        {
            int close = Close(s, m.Index);
            var named = close < 0 ? Match.Empty : ColumnList.Match(s[(close + 1)..]);
            if (!named.Success) continue;
            var cols = named.Groups[2].Value.Split(',').Select((c, i) => $"column{i + 1} AS {c.Trim()}");
            s = s[..m.Index] + $"(SELECT {string.Join(", ", cols)} FROM {s[m.Index..(close + 1)]}) AS {named.Groups[1].Value}" + s[(close + 1 + named.Length)..];
        }
        return s;
    }

    // a select item that has a name: a column (t.c, t.*, *), or an expression with an alias
    static readonly Regex NamedItem = R(@"^\s*(?:(?:[\w\]""]+\s*\.\s*)*(?:\*|\[[^\]]+\]|""[^""]+""|(?!\d)\w+)|[\s\S]*[\w\]""'\u0001)]\s+(?:AS\s+)?(?:\[[^\]]+\]|""[^""]+""|\u0001\d+\u0001|(?!END\b|\d)\w+))\s*$");
    static readonly Regex Unnamed = R(@"^\s*$|AS \[standin_noname\]\s*$");

    /// <summary>T-SQL's select-list alias form "Name = expr" becomes "expr AS Name".</summary>
    static string SelectAliases(string s)
    {
        var selects = SelectWord.Matches(s);
        for (int k = selects.Count - 1; k >= 0; k--)
        {
            int start = selects[k].Index + selects[k].Length, depth = 0, end = s.Length;
            var cuts = new List<int> { start };
            for (int j = start; j < s.Length && end == s.Length; j++)
            {
                char c = s[j];
                if (c == '(') depth++;
                else if (c == ')' && depth-- == 0) end = j;
                else if (depth == 0 && c == ',') cuts.Add(j + 1);
                else if (depth == 0 && c == ';') end = j;
                else if (depth == 0 && char.IsLetter(c) && (j == 0 || !char.IsLetterOrDigit(s[j - 1]) && s[j - 1] is not '_' and not '@' and not '.')
                         && Regex.IsMatch(s[j..Math.Min(s.Length, j + 10)], @"^(FROM|WHERE|INTO|UNION|ORDER|GROUP|HAVING|EXCEPT|INTERSECT)\b", Opt))
                    end = j;
            }
            cuts.Add(end + 1);
            for (int c = cuts.Count - 2; c >= 0; c--)
            {
                int from = cuts[c], to = cuts[c + 1] - 1;
                string item = s[from..to];
                var m = Regex.Match(item, $@"^(\s*)((?:\[[^\]]+\]|[A-Za-z_]\w*))\s*=(?![=<>])\s*(.*?)(\s*)$", Opt | RegexOptions.Singleline);
                if (m.Success && !Regex.IsMatch(m.Groups[2].Value, @"^(DISTINCT|ALL|TOP)$", Opt))
                    s = s[..from] + m.Groups[1].Value + m.Groups[3].Value + " AS " + m.Groups[2].Value + m.Groups[4].Value + s[to..];
                else if (!Unnamed.IsMatch(item) && Regex.Replace(item, @"^\s*(?:(?:DISTINCT|ALL)\b)?\s*(?:TOP\s*(?:\([^()]*\)|\d+)(?:\s+PERCENT)?(?:\s+WITH\s+TIES)?)?", "", Opt) is var bare && !NamedItem.IsMatch(bare) && !Unnamed.IsMatch(bare))
                    s = s[..to] + " AS [standin_noname]" + s[to..]; // SQL Server gives an expression without an alias no column name

            }
        }
        return s;
    }

    /// <summary>The index of the ')' that closes the '(' at open, or -1.</summary>
    static int Close(string s, int open) => Parens(s, open).Close;

    /// <summary>The index of the first match of word (a \G pattern) outside parentheses in s[from..], or -1.</summary>
    static int TopLevel(string s, int from, Regex word)
    {
        for (int j = from, depth = 0; j < s.Length; j++)
            if (s[j] == '(') depth++;
            else if (s[j] == ')') depth--;
            else if (depth == 0 && (j == 0 || !char.IsLetterOrDigit(s[j - 1]) && s[j - 1] != '_') && word.IsMatch(s, j)) return j;
        return -1;
    }

    static readonly Regex ForXml = R("\\bFOR\\s+XML\\s+PATH\\s*\\(\\s*\u0001\\d+\u0001\\s*\\)(\\s*,\\s*TYPE\\b)?\\s*\\)(\\s*\\.\\s*value\\s*\\(\\s*\u0001\\d+\u0001\\s*,\\s*\u0001\\d+\u0001\\s*\\))?");
    static readonly Regex SelectHead = R(@"^\s*SELECT\s+(DISTINCT\s+)?");
    static readonly Regex FromWord = R(@"\GFROM\b");

    /// <summary>
    /// (SELECT [DISTINCT] expr FROM ... FOR XML PATH('') [, TYPE])[.value('.', type)] becomes the rows' text joined in
    /// their order; without .value the text is escaped as XML text is. The path's element name is dropped: only
    /// .value('.') of it is used, which is the same joined text.
    /// </summary>
    static string ForXmlPath(string s)
    {
        for (Match m = ForXml.Match(s); m.Success; m = ForXml.Match(s))
        {
            int open = m.Index - 1; // the '(' before the SELECT
            for (int depth = 0; open >= 0; open--)
                if (s[open] == ')') depth++;
                else if (s[open] == '(' && depth-- == 0) break;
            var head = SelectHead.Match(s[(open + 1)..m.Index]);
            if (open < 0 || !head.Success) throw new StandInError("FOR XML other than (SELECT expr FROM ... FOR XML PATH('')) is not supported by the SQL Server stand-in");
            int start = open + 1 + head.Length, from = TopLevel(s[..m.Index], start, FromWord);
            if (from < 0) from = m.Index;
            string x = m.Groups[2].Success ? "standin_x" : "replace(replace(replace(standin_x, '&', '&amp;'), '<', '&lt;'), '>', '&gt;')";
            s = s[..open] + $"(SELECT group_concat({x}, '') FROM (SELECT {head.Groups[1].Value}{s[start..from].Trim()} AS standin_x {s[from..m.Index]}))" + s[(m.Index + m.Length)..];
        }
        return s;
    }

    static readonly Regex CrossApplyOpen = R(@"\bCROSS\s+APPLY\s*\(");
    static readonly Regex ApplyAlias = R($@"\G\s*(?:AS\s+)?({Name})\s*\(\s*({Name})\s*\)");
    static readonly Regex OneValue = R($@"(?s)^\s*SELECT\s+(.*?)(?:\s+AS\s+{Name})?\s*$");

    /// <summary>CROSS APPLY (SELECT expr [AS x]) [AS] a(col) gives one row: the clause goes, and a.col becomes (expr).</summary>
    static string CrossApply(string s)
    {
        for (Match m = CrossApplyOpen.Match(s); m.Success;)
        {
            int open = m.Index + m.Length - 1, close = Close(s, open);
            var alias = close < 0 ? Match.Empty : ApplyAlias.Match(s, close + 1);
            var one = alias.Success ? OneValue.Match(s[(open + 1)..close]) : Match.Empty;
            if (!one.Success || TopLevel(s[(open + 1)..close], 0, FromWord) >= 0) { m = CrossApplyOpen.Match(s, m.Index + 1); continue; }
            s = s[..m.Index] + s[(alias.Index + alias.Length)..];
            string a = Regex.Escape(alias.Groups[1].Value.Trim('[', ']')), col = Regex.Escape(alias.Groups[2].Value.Trim('[', ']'));
            s = Regex.Replace(s, $@"(?<![\w.\]])\[?{a}\]?\s*\.\s*\[?{col}\]?(?![\w\]])", _ => $"({one.Groups[1].Value})", Opt);
            m = CrossApplyOpen.Match(s);
        }
        return s;
    }

    static readonly Regex StringAgg = R(@"\bSTRING_AGG\s*\(");
    static readonly Regex WithinGroupOpen = R(@"\G\s*WITHIN\s+GROUP\s*\(");

    /// <summary>STRING_AGG(x, sep) WITHIN GROUP (ORDER BY ...) becomes SQLite's STRING_AGG(x, sep ORDER BY ...).</summary>
    static string WithinGroup(string s)
    {
        for (Match m = StringAgg.Match(s); m.Success; m = StringAgg.Match(s, m.Index + 1))
        {
            int close = Close(s, m.Index + m.Length - 1);
            var within = close < 0 ? Match.Empty : WithinGroupOpen.Match(s, close + 1);
            if (!within.Success) continue;
            int end = Close(s, within.Index + within.Length - 1);
            s = s[..close] + " " + s[(within.Index + within.Length)..end].Trim() + ")" + s[(end + 1)..];
        }
        return s;
    }

    static readonly Regex PivotClause = R($@"\bFROM\s+({Name})\s+PIVOT\s*\(\s*(\w+)\s*\(\s*({Name})\s*\)\s+FOR\s+({Name})\s+IN\s*\(([^()]*)\)\s*\)\s*(?:AS\s+)?({Name})");

    /// <summary>
    /// FROM t PIVOT (agg(v) FOR c IN ([x], [y])) [AS] p becomes FROM (SELECT others, agg(CASE WHEN c = 'x' THEN v END) AS [x], ...
    /// FROM t GROUP BY others) AS p, where others are t's columns other than v and c.
    /// </summary>
    static string Pivot(string s) => PivotClause.Replace(s, m =>
    {
        string table = m.Groups[1].Value, agg = m.Groups[2].Value, value = Engine.BareName(m.Groups[3].Value), by = Engine.BareName(m.Groups[4].Value);
        var others = Engine.Query("SELECT name FROM pragma_table_info(@t)", new() { ["t"] = Engine.BareName(table) })[0].Rows
            .Select(r => (string)r[0]).Where(c => !c.Equals(value, StringComparison.OrdinalIgnoreCase) && !c.Equals(by, StringComparison.OrdinalIgnoreCase))
            .Select(c => $"[{c}]").ToList();
        var columns = m.Groups[5].Value.Split(',').Select(v => Engine.BareName(v.Trim()))
            .Select(v => $"{agg}(CASE WHEN [{by}] = '{v.Replace("'", "''")}' THEN [{value}] END) AS [{v}]");
        return $"FROM (SELECT {string.Join(", ", others.Concat(columns))} FROM {table}"
            + (others.Count > 0 ? $" GROUP BY {string.Join(", ", others)}" : "") + $") AS {m.Groups[6].Value}";
    });

    /// <summary>SELECT TOP n ... becomes SELECT ... LIMIT n, at the end of the SELECT's own parentheses.</summary>
    static string RewriteTop(string s)
    {
        for (Match m = Top.Match(s); m.Success; m = Top.Match(s))
        {
            string n = m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value;
            int depth = 0, end = s.Length;
            for (int k = m.Index + m.Length; k < s.Length; k++)
            {
                if (s[k] == '(') depth++;
                else if (s[k] == ')' && depth-- == 0) { end = k; break; }
                else if (s[k] == ';' && depth == 0) { end = k; break; }
            }
            string limit = m.Groups[3].Success ? "" : $" LIMIT {n} ";
            s = s[..m.Index] + s[(m.Index + m.Length)..end] + limit + s[end..];
        }
        return s;
    }
}
