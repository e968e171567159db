// Part of the SQL Server stand-in for the tests and the example (see Program.cs).
// The SQLite side: one in-memory database shared by every client connection, the catalog views
// (sysobjects, sys.*, INFORMATION_SCHEMA.*), the SQL Server functions, and the small interpreter
// that carries IF/ELSE, BEGIN..END, DECLARE/SET variables, transactions and the routine table.
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using SQLitePCL;

namespace SqlServerStandIn;

sealed class EngineSession
{
    static int lastId;
    public readonly int Id = Interlocked.Increment(ref lastId);
    public string Database = "master";
    public int TranDepth, TransactionSerial;
    public long FetchStatus = -1;
    public StandInError Error; // the error a CATCH block is handling
    public void Reset() => Engine.Rollback(this);
    public void Close() => Engine.Rollback(this);
}

sealed class Result
{
    public List<string> Names, DeclTypes;
    public List<object[]> Rows;
    public long Count;
    public bool HasCount;
    public ushort CurCmd;
}

sealed class BatchOutcome
{
    public readonly List<Result> Results = new();
    public string Error;
}

sealed class StandInError(string message, int number = 50000) : Exception(message)
{
    public readonly int Number = number;
    public string Procedure;
    public int? Line;
}
sealed class ReturnSignal : Exception;

static class Engine
{
    static SqliteConnection connection;
    static sqlite3 db;
    static readonly object gate = new();
    static EngineSession owner;
    public static string CurrentDatabase = "master";

    public static void Init()
    {
        connection = new SqliteConnection("Data Source=standin;Mode=Memory;Cache=Shared");
        connection.Open();
        db = connection.Handle;
        Functions.Register(connection);
        foreach (var sql in Catalog.Setup) Exec(sql);
    }

    static readonly EngineSession system = new();

    public static void NoteDatabase(string name)
    {
        Acquire(system);
        try { Query("INSERT OR IGNORE INTO standin_databases(name) VALUES (@n)", new() { ["n"] = name }); }
        finally { Release(system); }
    }

    // ---- one session at a time; a session inside a transaction keeps the database until it ends ----

    static void Acquire(EngineSession s)
    {
        lock (gate)
        {
            // A session waits for the whole database, not for the rows it touches, and gives up
            // after a fixed 30 seconds; SQL Server locks rows, pages or tables and by default
            // (LOCK_TIMEOUT -1) waits without a limit.
            var deadline = DateTime.UtcNow.AddSeconds(30);
            while (owner != null && owner != s)
                if (!Monitor.Wait(gate, deadline - DateTime.UtcNow < TimeSpan.Zero ? TimeSpan.Zero : deadline - DateTime.UtcNow))
                    throw new StandInError("Lock request time out period exceeded (another connection holds an open transaction).");
            owner = s;
            CurrentDatabase = s.Database;
        }
    }

    static void Release(EngineSession s)
    {
        lock (gate)
        {
            if (owner == s && s.TranDepth == 0) { owner = null; Monitor.PulseAll(gate); }
        }
    }

    public static void Begin(EngineSession s)
    {
        Acquire(s);
        if (s.TranDepth++ == 0) { Exec("BEGIN"); s.TransactionSerial++; }
    }

    // release=false inside a batch: the batch itself gives the database back when it ends.
    public static void Commit(EngineSession s, bool release = true)
    {
        // COMMIT with no open transaction does nothing here; SQL Server raises error 3902 because
        // the COMMIT has no corresponding BEGIN TRANSACTION.
        if (s.TranDepth > 0 && --s.TranDepth == 0 && raw.sqlite3_get_autocommit(db) == 0) Exec("COMMIT");
        if (release) Release(s);
    }

    public static void Rollback(EngineSession s, bool release = true)
    {
        // ROLLBACK with no open transaction returns quietly; SQL Server raises error 3903 in that
        // case.
        if (s.TranDepth == 0) return;
        s.TranDepth = 0;
        if (raw.sqlite3_get_autocommit(db) == 0) Exec("ROLLBACK");
        if (release) Release(s);
    }

    public static BatchOutcome Execute(EngineSession s, string sql, Dictionary<string, object> args)
    {
        var ctx = new Interpreter(s, args);
        try
        {
            Acquire(s);
            foreach (var part in Script.SplitGo(sql))
            {
                try { ctx.Run(new Script(part)); }
                catch (ReturnSignal) { }
            }
        }
        catch (Exception e)
        {
            // Any error ends the rest of the text, including the parts after later GO lines; SQL
            // Server ends only the failing statement for many errors, such as a key violation
            // outside TRY, and runs the rest of the batch.
            ctx.Outcome.Error = e.Message;
            if (trace) Console.Error.WriteLine("[standin] error: " + e.Message);
        }
        finally
        {
            ctx.DropTableVariables();
            Release(s);
        }
        return ctx.Outcome;
    }

    /// <summary>A recorded scalar function becomes a SQLite function of its name that runs its body.</summary>
    public static void RegisterFunction(string name) =>
        connection.CreateFunction<object>(name, args => new Interpreter(owner, null).CallFunction(name, args), isDeterministic: false);

    /// <summary>The object name without brackets, schema or database: [db].[dbo].[X] -> X.</summary>
    public static string BareName(string name)
    {
        var parts = Regex.Matches(name ?? "", @"\[([^\]]*)\]|""([^""]*)""|([^.\s\[\]""]+)");
        if (parts.Count == 0) return name ?? "";
        var last = parts[^1];
        return last.Groups[1].Success ? last.Groups[1].Value : last.Groups[2].Success ? last.Groups[2].Value : last.Groups[3].Value;
    }

    // ---- running SQL in SQLite ----

    public static void Exec(string sql) => Query(sql, new());

    static readonly bool trace = Environment.GetEnvironmentVariable("STANDIN_TRACE") == "1";

    /// <summary>Runs every statement in sql; a statement returning columns gives a result set.</summary>
    public static List<Result> Query(string sql, Dictionary<string, object> vars)
    {
        if (trace) Console.Error.WriteLine("[standin] " + sql);
        var results = new List<Result>();
        string rest = sql;
        while (!string.IsNullOrWhiteSpace(rest))
        {
            // Every SQLite error becomes error number 50000, so ERROR_NUMBER() gives 50000 for a
            // duplicate key as for anything else; SQL Server gives each error its own number, such
            // as 2627 for a unique constraint violation.
            if (raw.sqlite3_prepare_v2(db, rest, out sqlite3_stmt stmt, out string tail) != raw.SQLITE_OK)
                throw new StandInError(raw.sqlite3_errmsg(db).utf8_to_string());
            rest = tail;
            if (stmt == null || stmt.IsInvalid) continue;
            using (stmt)
            {
                for (int p = 1; p <= raw.sqlite3_bind_parameter_count(stmt); p++)
                {
                    string name = raw.sqlite3_bind_parameter_name(stmt, p).utf8_to_string();
                    if (name == null || !vars.TryGetValue(name[1..], out var value))
                        throw new StandInError($"Must declare the scalar variable \"{name}\".");
                    Bind(stmt, p, value);
                }
                int cols = raw.sqlite3_column_count(stmt);
                var r = new Result { Rows = new() };
                if (cols > 0)
                {
                    r.Names = new(); r.DeclTypes = new();
                    for (int c = 0; c < cols; c++)
                    {
                        string name = raw.sqlite3_column_name(stmt, c).utf8_to_string();
                        r.Names.Add(name.StartsWith("standin_noname") ? "" : name);
                        r.DeclTypes.Add(raw.sqlite3_column_decltype(stmt, c).utf8_to_string());
                    }
                }
                int rc;
                while ((rc = raw.sqlite3_step(stmt)) == raw.SQLITE_ROW)
                {
                    if (cols == 0) continue;
                    var row = new object[cols];
                    for (int c = 0; c < cols; c++) row[c] = Column(stmt, c);
                    r.Rows.Add(row);
                }
                if (rc != raw.SQLITE_DONE) throw new StandInError(raw.sqlite3_errmsg(db).utf8_to_string());
                string verb = Regex.Match(raw.sqlite3_sql(stmt).utf8_to_string() ?? "", @"^\s*(\w+)").Groups[1].Value.ToUpperInvariant();
                if (cols > 0) { r.Count = r.Rows.Count; r.HasCount = true; r.CurCmd = 0xC1; }
                else if (verb is "INSERT" or "UPDATE" or "DELETE" or "REPLACE" or "WITH")
                {
                    r.Count = raw.sqlite3_changes(db); // direct changes only, not those of triggers
                    r.HasCount = true;
                    r.CurCmd = verb switch { "INSERT" => 0xC3, "UPDATE" => 0xC5, "DELETE" => 0xC4, _ => 0xC3 };
                }
                else continue; // DDL and the like: no DONE of their own
                results.Add(r);
            }
        }
        return results;
    }

    static void Bind(sqlite3_stmt stmt, int p, object v)
    {
        switch (v)
        {
            case null: case DBNull: raw.sqlite3_bind_null(stmt, p); break;
            case long l: raw.sqlite3_bind_int64(stmt, p, l); break;
            case int i: raw.sqlite3_bind_int64(stmt, p, i); break;
            case bool b: raw.sqlite3_bind_int64(stmt, p, b ? 1 : 0); break;
            case double d: raw.sqlite3_bind_double(stmt, p, d); break;
            case float f: raw.sqlite3_bind_double(stmt, p, f); break;
            // A decimal is stored as a double, so values past about 15 significant digits lose
            // their last digits; SQL Server keeps a decimal exact to its declared precision.
            case decimal m: raw.sqlite3_bind_double(stmt, p, (double)m); break;
            case byte[] bytes: raw.sqlite3_bind_blob(stmt, p, bytes); break;
            case DateTime dt: raw.sqlite3_bind_text(stmt, p, Values.FormatDate(dt)); break;
            default: raw.sqlite3_bind_text(stmt, p, Convert.ToString(v, CultureInfo.InvariantCulture)); break;
        }
    }

    static object Column(sqlite3_stmt stmt, int c) => raw.sqlite3_column_type(stmt, c) switch
    {
        raw.SQLITE_INTEGER => raw.sqlite3_column_int64(stmt, c),
        raw.SQLITE_FLOAT => raw.sqlite3_column_double(stmt, c),
        raw.SQLITE_TEXT => raw.sqlite3_column_text(stmt, c).utf8_to_string(),
        raw.SQLITE_BLOB => raw.sqlite3_column_blob(stmt, c).ToArray(),
        _ => null,
    };
}

/// <summary>Runs one batch: statements, IF/ELSE, blocks, variables, and the T-SQL-only statements.</summary>
sealed class Interpreter
{
    readonly EngineSession session;
    public readonly BatchOutcome Outcome = new();
    readonly Dictionary<string, object> vars = new(StringComparer.OrdinalIgnoreCase);
    readonly Dictionary<string, string> types = new(StringComparer.OrdinalIgnoreCase);
    long rowcount;
    Script sc;
    const RegexOptions Opt = RegexOptions.IgnoreCase | RegexOptions.Singleline;

    public Interpreter(EngineSession session, Dictionary<string, object> args)
    {
        this.session = session;
        if (args != null) foreach (var kv in args) vars[kv.Key] = kv.Value;
    }

    public void Run(Script script)
    {
        var saved = sc;
        sc = script;
        try { RunList(script.Nodes); }
        finally { sc = saved; }
    }

    /// <summary>Runs the statements in order; a TRY block's error runs the CATCH block that follows it.</summary>
    void RunList(List<Node> nodes)
    {
        for (int k = 0; k < nodes.Count; k++)
        {
            if (nodes[k] is not BlockNode { IsTry: true } tryBlock || k + 1 >= nodes.Count || nodes[k + 1] is not BlockNode { IsCatch: true } catchBlock)
            {
                Run(nodes[k]);
                continue;
            }
            k++;
            try { Run(tryBlock); }
            catch (StandInError e)
            {
                var saved = session.Error;
                session.Error = e;
                try { RunList(catchBlock.Items); }
                finally { session.Error = saved; }
            }
        }
    }

    void Run(Node node)
    {
        switch (node)
        {
            case BlockNode b:
                if (!b.IsCatch) RunList(b.Items);
                break;
            case WhileNode wh:
                while (Values.ToLong(Scalar($"SELECT CASE WHEN {sc.Text(wh.CondFrom, wh.CondTo)} THEN 1 ELSE 0 END")) == 1) Run(wh.Body);
                break;
            case IfNode f:
                if (Values.ToLong(Scalar($"SELECT CASE WHEN {sc.Text(f.CondFrom, f.CondTo)} THEN 1 ELSE 0 END")) == 1) Run(f.Then);
                else if (f.Else != null) Run(f.Else);
                break;
            case StmtNode st:
                try { Statement(st.From, st.To); }
                catch (StandInError e) when (e.Line == null)
                {
                    // Inside a procedure sc holds only the body after AS, so the line counts from
                    // there; SQL Server counts a procedure's ERROR_LINE from the start of the text
                    // that created it.
                    e.Line = 1 + sc.Source[..sc.Toks[st.From].Start].Count(c => c == '\n');
                    throw;
                }
                break;
        }
    }

    // x = 'true' / 'false' in a condition: SQL Server turns the text into a bit when x is one
    static readonly Regex BitText = new("\\b(WHERE|AND|OR|ON|WHEN|HAVING|NOT)(\\s+[\\w.\\[\\]]+\\s*)(=|<>|!=)\\s*\u0001(\\d+)\u0001", Opt);

    List<Result> Sql(string masked)
    {
        masked = BitText.Replace(masked, m => sc.Toks[int.Parse(m.Groups[4].Value)].Text is var lit && Regex.IsMatch(lit, "^N?'(true|false)'$", Opt)
            ? $"{m.Groups[1].Value}{m.Groups[2].Value}{(m.Groups[3].Value == "=" ? "" : "NOT ")}IN (\u0001{m.Groups[4].Value}\u0001, {(lit.EndsWith("true'", StringComparison.OrdinalIgnoreCase) ? 1 : 0)})" : m.Value);
        vars["__rowcount"] = rowcount;
        vars["__trancount"] = (long)session.TranDepth;
        vars["__spid"] = (long)session.Id + 50;
        vars["__version"] = "Microsoft SQL Server stand-in (SQLite " + raw.sqlite3_libversion().utf8_to_string() + ")";
        vars.TryAdd("__scopeid", null);
        vars["__fetchstatus"] = session.FetchStatus;
        var err = session.Error;
        vars["__error_number"] = err?.Number;
        vars["__error_message"] = err?.Message;
        // ERROR_SEVERITY() always gives 16 and ERROR_STATE() always 1 here; SQL Server gives the
        // severity and state the error was raised with.
        vars["__error_severity"] = err == null ? null : 16;
        vars["__error_state"] = err == null ? null : 1;
        vars["__error_procedure"] = err?.Procedure;
        vars["__error_line"] = err?.Line;
        // a table variable is a temp table of this scope; + next to a text variable joins text
        masked = Regex.Replace(masked, @"(?<![@\w])@(\w+)\b(\s*\+(?!=))?", m => tableVars.TryGetValue(m.Groups[1].Value, out var tv) ? $"temp.[{tv}]{m.Groups[2].Value}"
            : m.Groups[2].Success && IsText(m.Groups[1].Value) ? $"@{m.Groups[1].Value} ||" : m.Value);
        masked = Regex.Replace(masked, @"(?<![+=|]\s*)\+\s*@(\w+)\b", m => IsText(m.Groups[1].Value) ? $"|| @{m.Groups[1].Value}" : m.Value);
        // text compared with a text variable: SQL Server's default collation ignores case
        masked = Regex.Replace(masked, @"(?<=(?:[=<>]|!=)\s*)@(\w+)\b|(?<![@\w])@(\w+)\b(?=\s*(?:[=<>]|!=))", m => IsText(m.Groups[1].Value + m.Groups[2].Value) ? m.Value + " COLLATE NOCASE" : m.Value);
        // Only a comparison next to a text variable gets NOCASE; a column compared with a literal
        // or with another column keeps SQLite's case-sensitive BINARY collation, where SQL
        // Server's default collation ignores case.
        var rs = Engine.Query(sc.Unmask(Rewriter.Rewrite(masked)), vars);
        var into = Regex.Match(masked, @"^\s*INSERT\s+(?:INTO\s+)?([^\s(]+)", Opt); // a table with an identity: its INTEGER PRIMARY KEY
        if (into.Success && rs.Count > 0 && rs[^1].Count > 0 && Engine.Query("SELECT 1 FROM pragma_table_info(@t) WHERE pk = 1 AND upper(type) = 'INTEGER'",
                new() { ["t"] = Engine.BareName(into.Groups[1].Value) })[0].Rows.Count > 0)
            vars["__scopeid"] = Engine.Query("SELECT last_insert_rowid()", new())[0].Rows[0][0];
        return rs;
    }

    bool IsText(string name) => types.TryGetValue(name, out var type) ? Regex.IsMatch(type, "char|text|sysname", Opt) : vars.TryGetValue(name, out var v) && v is string;

    /// <summary>Runs SQL whose results go to the client; @@ROWCOUNT follows the last statement.</summary>
    void Emit(string masked) => Forward(Sql(masked));

    void Forward(IEnumerable<Result> results)
    {
        foreach (var r in results) { Outcome.Results.Add(r); rowcount = r.Count; }
    }

    /// <summary>After a called scope ends: its results go to the client, its table variables are dropped.</summary>
    void EndScope(Interpreter callee)
    {
        Forward(callee.Outcome.Results);
        callee.DropTableVariables();
    }

    object Scalar(string masked)
    {
        var rs = Sql(masked);
        return rs.Count > 0 && rs[0].Rows.Count > 0 ? rs[0].Rows[0][0] : null;
    }

    void Statement(int from, int to)
    {
        var t = sc.Toks;
        string text = sc.Text(from, to);
        string w = sc.Up(from);
        switch (w)
        {
            case "SET":
                if (to - from > 3 && t[from + 1].Kind == TokKind.Var && !t[from + 1].Text.StartsWith("@@") && t[from + 2].Text is "=" or "+=" or "-=")
                {
                    string name = t[from + 1].Text[1..], expr = sc.Text(from + 3, to);
                    if (t[from + 2].Text != "=") expr = $"@{name} {t[from + 2].Text[0]} ({expr})";
                    Assign(name, expr);
                    rowcount = 1;
                }
                // SET NOCOUNT ON still leaves a row count on every result, where SQL Server stops
                // sending them, and SET XACT_ABORT ON does not roll back the transaction on an
                // error.
                return; // SET NOCOUNT / ANSI_NULLS / QUOTED_IDENTIFIER / XACT_ABORT ...: ignored
            case "DECLARE":
                if (t[from + 1].Kind != TokKind.Var && sc.Up(from + 2) == "CURSOR")
                {
                    int query = sc.FindWord(from + 3, to, "FOR") + 1;
                    cursors[t[from + 1].Text] = (sc, query, to, null);
                    return;
                }
                Declare(from + 1, to);
                return;
            case "OPEN":
            case "FETCH":
            case "CLOSE":
            case "DEALLOCATE":
                Cursor(w, from, to);
                return;
            // These statements are skipped: PRINT sends no message and USE switches nothing, while
            // in SQL Server PRINT reaches the client as an informational message and USE changes
            // the connection's database.
            case "PRINT": case "GRANT": case "DENY": case "REVOKE": case "USE": return;
            case "RETURN":
                if (returnType != null && from + 1 < to) returned = Scalar("SELECT " + Rewriter.Cast(sc.Text(from + 1, to), returnType));
                throw new ReturnSignal();
            case "BEGIN": Engine.Begin(session); return; // BEGIN TRAN[SACTION]
            case "COMMIT": Engine.Commit(session, release: false); return;
            case "ROLLBACK": Engine.Rollback(session, release: false); return;
            case "RAISERROR":
            case "THROW":
                var args = sc.SplitCommas(from + (sc.Up(from + 1) == "" && t[from + 1].Text == "(" ? 2 : 1), to);
                var msgArg = w == "THROW" ? (args.Count > 1 ? args[1] : args[0]) : args[0];
                // The error always has number 50000 and the message as written: RAISERROR's %s and
                // %d placeholders are not filled from its later arguments, and THROW's own error
                // number and state are dropped, where SQL Server keeps them.
                string msg = Convert.ToString(Scalar("SELECT " + sc.Text(msgArg.From, msgArg.To).TrimEnd(')')), CultureInfo.InvariantCulture);
                if (w == "RAISERROR" && args.Count > 1 && Values.ToLong(Scalar("SELECT " + sc.Text(args[1].From, args[1].To))) < 11) return;
                throw new StandInError(msg);
            case "EXEC":
            case "EXECUTE":
                if (from + 1 < to && t[from + 1].Text == "(")
                {
                    // The dynamic text runs in this interpreter, so it sees and can change the
                    // caller's variables; SQL Server runs EXEC (string) in a scope of its own,
                    // where the caller's variables are not declared.
                    var dynamicSql = Convert.ToString(Scalar("SELECT " + sc.Text(from + 1, to)), CultureInfo.InvariantCulture);
                    Run(new Script(dynamicSql ?? ""));
                    return;
                }
                int k = from + 1;
                // EXEC @status = proc skips the @status =, and @status keeps its old value; SQL
                // Server sets it to the procedure's return status.
                if (k + 1 < to && t[k].Kind == TokKind.Var && t[k + 1].Text == "=") k += 2;
                CallProcedure(k, to);
                return;
            case "TRUNCATE":
                string table = sc.Text(from + 2, to);
                Sql($"DELETE FROM {table}");
                if (Engine.Query("SELECT 1 FROM main.sqlite_master WHERE name = 'sqlite_sequence'", new()).Single().Rows.Count > 0)
                    Engine.Query("DELETE FROM sqlite_sequence WHERE name = @n COLLATE NOCASE", new() { ["n"] = Engine.BareName(table) });
                return;
            case "CREATE": case "ALTER": case "DROP":
                if (Ddl(text)) return;
                break;
            case "MERGE": Emit(Merge(from, to)); return;
            case "INSERT":
                int exec = Math.Max(sc.FindWord(from + 1, to, "EXEC"), sc.FindWord(from + 1, to, "EXECUTE"));
                if (exec > 0) { InsertExec(sc.Text(sc.Up(from + 1) == "INTO" ? from + 2 : from + 1, exec), exec, to); return; }
                if (SeededInsert(from, to)) return;
                break;
            case "WITH":
                int select = sc.FindWord(from + 1, to, "SELECT"), intoCte = select < 0 ? -1 : sc.FindWord(select + 1, to, "INTO");
                if (intoCte > 0)
                {
                    // WITH cte AS (...) SELECT ... INTO target FROM ...: CREATE TABLE target AS WITH ... SELECT ...
                    int at = sc.FindWord(intoCte, to, "FROM");
                    Emit($"CREATE TABLE {sc.Text(intoCte + 1, at < 0 ? to : at)} AS {sc.Text(from, intoCte)} {(at < 0 ? "" : sc.Text(at, to))}");
                    return;
                }
                break;
            case "UPDATE":
                if (UpdateFrom(from, to) is string update) { Emit(update); return; }
                break;
            case "DELETE":
                if (DeleteFrom(from, to) is string delete) { Emit(delete); return; }
                break;
            case "SELECT":
                int first = sc.Up(from + 1) == "DISTINCT" ? from + 2 : from + 1;
                if (to - first > 1 && t[first].Kind == TokKind.Var && t[first + 1].Text is "=" or "+=") { SelectAssign(first - 1, to, first > from + 1); return; }
                int into = sc.FindWord(from + 1, to, "INTO");
                if (into > 0)
                {
                    // SELECT ... INTO target FROM ...: CREATE TABLE target AS SELECT ...
                    int at = sc.FindWord(into, to, "FROM");
                    // SQLite's CREATE TABLE AS copies no IDENTITY property or primary key; SQL
                    // Server's SELECT INTO usually keeps a source column's IDENTITY property.
                    Emit($"CREATE TABLE {sc.Text(into + 1, at < 0 ? to : at)} AS SELECT {sc.Text(from + 1, into)} {(at < 0 ? "" : sc.Text(at, to))}");
                    return;
                }
                break;
            default:
                // a batch may begin with a procedure's name and its arguments, without EXEC
                if (from == 0 && t[from].Kind is TokKind.Word or TokKind.Ident && !Script.Starters.Contains(w) && Find(Engine.BareName(t[from].Text), "P") != null)
                {
                    CallProcedure(from, to);
                    return;
                }
                break;
        }
        Emit(text);
    }

    readonly Dictionary<string, (Script Sc, int From, int To, Queue<object[]> Rows)> cursors = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>OPEN runs the cursor's query; FETCH [NEXT] FROM c INTO @a, ... takes its next row; CLOSE, DEALLOCATE.</summary>
    void Cursor(string verb, int from, int to)
    {
        var t = sc.Toks;
        int at = verb == "FETCH" ? sc.FindWord(from + 1, to, "FROM") + 1 : sc.Up(from + 1) == "GLOBAL" ? from + 2 : from + 1;
        string name = t[at].Text;
        if (!cursors.TryGetValue(name, out var c)) throw new StandInError($"A cursor with the name '{name}' does not exist.", 16916);
        switch (verb)
        {
            case "OPEN":
                var saved = sc;
                sc = c.Sc;
                // The query's rows are read once at OPEN, as for a STATIC cursor; SQL Server's
                // default cursor can show changes made to the tables after OPEN.
                try { cursors[name] = c with { Rows = new Queue<object[]>(Sql(sc.Text(c.From, c.To))[0].Rows) }; }
                finally { sc = saved; }
                break;
            case "FETCH":
                if (c.Rows == null) throw new StandInError($"The cursor is not open.", 16917);
                session.FetchStatus = c.Rows.TryDequeue(out var row) ? 0 : -1;
                if (row == null) return;
                var names = sc.SplitCommas(sc.FindWord(at, to, "INTO") + 1, to);
                for (int i = 0; i < names.Count && i < row.Length; i++)
                {
                    string v = t[names[i].From].Text[1..];
                    vars[v] = row[i];
                    if (types.ContainsKey(v)) Assign(v, "@" + v);
                }
                break;
            case "CLOSE": cursors[name] = c with { Rows = null }; break;
            default: cursors.Remove(name); break;
        }
    }

    /// <summary>INSERT [INTO] target [(cols)] EXEC ...: the rows of the procedure's result sets go into the target.</summary>
    void InsertExec(string target, int exec, int to)
    {
        int first = Outcome.Results.Count;
        Statement(exec, to);
        var produced = Outcome.Results.Skip(first).Where(r => r.Names != null).ToList();
        Outcome.Results.RemoveRange(first, Outcome.Results.Count - first);
        long count = 0;
        foreach (var row in produced.SelectMany(r => r.Rows))
        {
            for (int i = 0; i < row.Length; i++) vars["__insert" + i] = row[i];
            Sql($"INSERT INTO {target} VALUES ({string.Join(", ", row.Select((_, i) => "@__insert" + i))})");
            count++;
        }
        rowcount = count;
    }

    static int tableSerial;
    readonly Dictionary<string, string> tableVars = new(StringComparer.OrdinalIgnoreCase);

    public void DropTableVariables()
    {
        foreach (var tv in tableVars.Values) Engine.Exec($"DROP TABLE IF EXISTS temp.[{tv}]");
        tableVars.Clear();
    }

    void Assign(string name, string expr)
    {
        if (types.TryGetValue(name, out var type)) expr = Rewriter.Cast(expr, type);
        vars[name] = Scalar("SELECT " + expr);
    }

    void Declare(int from, int to)
    {
        foreach (var (f, e) in sc.SplitCommas(from, to))
        {
            if (f >= e || sc.Toks[f].Kind != TokKind.Var) throw new StandInError("Incorrect syntax near 'DECLARE'.");
            string name = sc.Toks[f].Text[1..];
            int typeFrom = sc.Up(f + 1) == "AS" ? f + 2 : f + 1;
            int eq = typeFrom;
            while (eq < e && sc.Toks[eq].Text != "=") eq++;
            string type = sc.Text(typeFrom, eq);
            if (sc.Up(typeFrom) == "TABLE")
            {
                // declared once per scope, even inside a loop, as SQL Server does
                if (!tableVars.ContainsKey(name))
                {
                    tableVars[name] = $"standin_tv{Interlocked.Increment(ref tableSerial)}_{name}";
                    // A table variable here is a SQLite temp table, so ROLLBACK also undoes the
                    // rows written to it; in SQL Server the rows of a table variable outlive a
                    // rollback.
                    Sql($"CREATE TABLE temp.[{tableVars[name]}] {sc.Text(typeFrom + 1, e)}");
                }
                continue;
            }
            types[name] = type;
            vars[name] = null;
            if (eq < e) Assign(name, sc.Text(eq + 1, e));
        }
    }

    /// <summary>SELECT @a = expr, @b = expr FROM ...: the last row's values go to the variables.</summary>
    void SelectAssign(int from, int to, bool distinct = false)
    {
        int fromKw = sc.FindWord(from + 1, to, "FROM");
        int listEnd = fromKw < 0 ? to : fromKw;
        var names = new List<string>();
        var exprs = new List<string>();
        var adds = new List<bool>();
        foreach (var (f, e) in sc.SplitCommas(from + 1, listEnd))
        {
            if (e - f < 3 || sc.Toks[f].Kind != TokKind.Var || sc.Toks[f + 1].Text is not ("=" or "+="))
                throw new StandInError("A SELECT statement that assigns a value to a variable must not be combined with data-retrieval operations.");
            names.Add(sc.Toks[f].Text[1..]);
            exprs.Add(sc.Text(f + 2, e));
            adds.Add(sc.Toks[f + 1].Text == "+=");
        }
        var rs = Sql((distinct ? "SELECT DISTINCT " : "SELECT ") + string.Join(", ", exprs) + " " + sc.Text(listEnd, to));
        var rows = rs.Count > 0 ? rs[0].Rows : new List<object[]>();
        // Values assigned by SELECT skip the cast to the declared type that SET and DECLARE apply,
        // and += on a number adds as double; SQL Server converts each value to the variable's
        // type.
        foreach (var row in rows) // SELECT @s += expr FROM ...: each row adds to the variable
            for (int i = 0; i < names.Count; i++)
                vars[names[i]] = !adds[i] ? row[i] : vars[names[i]] is string text ? text + Values.ToText(row[i]) : Values.ToDouble(vars[names[i]]) + Values.ToDouble(row[i]);
        rowcount = rows.Count;
    }

    static readonly Regex Routine = new(@"^(CREATE|ALTER)\s+(OR\s+ALTER\s+)?(PROC|PROCEDURE|FUNCTION|TRIGGER|VIEW|TYPE)\s+((?:\[[^\]]+\]|[\w#$]+)(?:\s*\.\s*(?:\[[^\]]+\]|[\w#$]+))*)", Opt);
    static readonly Regex DropRoutine = new(@"^DROP\s+(PROC|PROCEDURE|FUNCTION|TRIGGER|TYPE)\s+(IF\s+EXISTS\s+)?(.*)$", Opt);
    static readonly Regex AlterTable = new(@"^ALTER\s+TABLE\s*((?:\[[^\]]+\]|[\w#$]+)(?:\s*\.\s*(?:\[[^\]]+\]|[\w#$]+))*)\s+(?:WITH\s+(?:NO)?CHECK\s+)?(.*)$", Opt);

    /// <summary>The DDL that SQLite cannot take as is. Returns false to let SQLite run the text.</summary>
    bool Ddl(string text)
    {
        var m = Routine.Match(text);
        if (m.Success)
        {
            string kind = m.Groups[3].Value.ToUpperInvariant(), name = Engine.BareName(m.Groups[4].Value);
            bool replace = m.Groups[1].Value.Equals("ALTER", StringComparison.OrdinalIgnoreCase) || m.Groups[2].Success;
            if (kind == "VIEW")
            {
                if (replace) Sql($"DROP VIEW IF EXISTS [{name}]");
                Emit(Regex.Replace(text, @"^(CREATE\s+OR\s+ALTER|ALTER|CREATE)\s+VIEW", "CREATE VIEW", Opt));
                try { Engine.Query($"SELECT * FROM [{name}] LIMIT 0", new()); }
                catch (StandInError e)
                {
                    // SQL Server refuses a view over missing objects; SQLite would keep it and then
                    // fail every catalog query that lists columns.
                    Engine.Exec($"DROP VIEW IF EXISTS [{name}]");
                    throw new StandInError(Regex.Replace(e.Message, @"^error in view \S+: ", ""));
                }
                return true;
            }
            string type = kind switch
            {
                "TRIGGER" => "TR",
                "TYPE" => "TT",
                "FUNCTION" => Regex.IsMatch(text, @"\bRETURNS\s+TABLE\b", Opt) ? "IF" : Regex.IsMatch(text, @"\bRETURNS\s+@\w+\s+TABLE\b", Opt) ? "TF" : "FN",
                _ => "P",
            };
            Engine.Query("INSERT OR REPLACE INTO standin_routines(name, type, definition, created) VALUES (@n, @t, @d, @c)",
                new() { ["n"] = name, ["t"] = type, ["d"] = sc.Unmask(text), ["c"] = Values.FormatDate(DateTime.Now) });
            Recorded(name, type, sc.Unmask(text));
            return true;
        }
        m = DropRoutine.Match(text);
        if (m.Success)
        {
            foreach (var part in m.Groups[3].Value.Split(','))
            {
                string name = Engine.BareName(part.Trim());
                long before = Engine.Query("SELECT count(*) FROM standin_routines WHERE name = @n", new() { ["n"] = name })[0].Rows[0][0] is long c ? c : 0;
                if (before == 0 && !m.Groups[2].Success)
                    throw new StandInError($"Cannot drop the {m.Groups[1].Value.ToLowerInvariant()} '{name}', because it does not exist or you do not have permission.");
                Engine.Query("DELETE FROM standin_routines WHERE name = @n", new() { ["n"] = name });
            }
            return true;
        }
        var syn = Regex.Match(text, @"^CREATE\s+SYNONYM\s+(\S+)\s+FOR\s+(\S+)\s*$", Opt); // a synonym is a view over its object
        if (syn.Success)
        {
            Emit($"CREATE VIEW {syn.Groups[1].Value} AS SELECT * FROM {syn.Groups[2].Value}");
            Engine.Query("INSERT INTO standin_synonyms VALUES (@n, @b)", new() { ["n"] = Engine.BareName(syn.Groups[1].Value), ["b"] = Regex.Replace(syn.Groups[2].Value, @"\[[^\]]*\]|[^.\s]+", p => p.Value[0] == '[' ? p.Value : $"[{p.Value}]") });
            return true;
        }
        if (Regex.IsMatch(text, @"^(CREATE|DROP)\s+(SCHEMA|DATABASE|LOGIN|USER|ROLE|STATISTICS|SYNONYM)\b|^ALTER\s+(DATABASE|INDEX|SCHEMA|AUTHORIZATION|LOGIN|USER|ROLE)\b", Opt))
            return true; // nothing to do in SQLite
        var di = Regex.Match(text, @"^DROP\s+INDEX\s+(IF\s+EXISTS\s+)?(\S+)\s+ON\s+\S+\s*$", Opt);
        if (di.Success) { Emit($"DROP INDEX {di.Groups[1].Value}{di.Groups[2].Value}"); return true; }

        var seed = Regex.Match(text, @"^CREATE\s+TABLE\s+([^#\s(]+?)\s*\(.*?(\[[^\]]+\]|\w+)\s*\[?\w+\]?\s+IDENTITY\s*\(\s*(-?\d+)", Opt);
        // Only the seed is read: rows still step by 1 whatever IDENTITY's increment says, while
        // SQL Server adds the given increment.
        if (seed.Success && long.Parse(seed.Groups[3].Value, CultureInfo.InvariantCulture) is var first && first != 1)
        {
            // IDENTITY(seed, 1): SQLite numbers from past sqlite_sequence, and never below 1 (see SeededInsert)
            Emit(text);
            var parameters = new Dictionary<string, object> { ["n"] = Engine.BareName(seed.Groups[1].Value), ["c"] = Engine.BareName(seed.Groups[2].Value), ["s"] = first };
            Engine.Query(first > 1 ? "INSERT INTO sqlite_sequence(name, seq) VALUES (@n, @s - 1)" : "INSERT OR REPLACE INTO standin_identity VALUES (@n, @c, @s)", parameters);
            return true;
        }
        m = AlterTable.Match(text);
        if (!m.Success) return false;
        string tbl = m.Groups[1].Value, rest = m.Groups[2].Value.Trim();
        var df = Regex.Match(rest, @"^ADD\s+(?:CONSTRAINT\s*(?:\[[^\]]+\]|\w+)\s+)?DEFAULT\s+(.+?)\s+FOR\s+(\S+)\s*$", Opt);
        if (df.Success)
        {
            SetDefault(Engine.BareName(tbl), Engine.BareName(df.Groups[2].Value), sc.Unmask(Rewriter.Rewrite(df.Groups[1].Value)));
            return true;
        }
        var uq = Regex.Match(rest, @"^ADD\s+CONSTRAINT\s*(\[[^\]]+\]|\w+)\s+UNIQUE\b[^(]*(\([^)]*\))", Opt);
        if (uq.Success) { Emit($"CREATE UNIQUE INDEX {uq.Groups[1].Value} ON {tbl} {uq.Groups[2].Value} /* UNIQUE constraint */"); return true; }
        // These constraints and ALTER COLUMN are accepted and dropped, so later rows are not
        // checked against them and the column keeps its type; SQL Server enforces them, and WITH
        // CHECK tests the existing rows too.
        if (Regex.IsMatch(rest, @"^(ADD\s+(CONSTRAINT|PRIMARY|FOREIGN|UNIQUE|CHECK|DEFAULT|INDEX)\b|(NO)?CHECK\s+CONSTRAINT|DROP\s+CONSTRAINT|ALTER\s+COLUMN|(ENABLE|DISABLE)\s+TRIGGER|SET\s*\()", Opt))
            return true; // constraints and column type changes: SQLite keeps what it has
        var add = Regex.Match(rest, @"^ADD\s+(?!COLUMN\b)(.*)$", Opt);
        var drop = Regex.Match(rest, @"^DROP\s+COLUMN\s+(?:IF\s+EXISTS\s+)?(.*)$", Opt);
        if (!add.Success && !drop.Success) return false;
        foreach (var piece in SplitTopLevel(add.Success ? add.Groups[1].Value : drop.Groups[1].Value))
        {
            string def = piece.Trim();
            if (def.Length == 0 || Regex.IsMatch(def, @"^(CONSTRAINT|PRIMARY|FOREIGN|UNIQUE|CHECK|INDEX)\b", Opt)) continue;
            if (drop.Success) { Emit($"ALTER TABLE {tbl} DROP COLUMN {def}"); continue; }
            // Without a DEFAULT the added column loses NOT NULL, so later inserts of NULL succeed;
            // SQL Server keeps the column NOT NULL.
            if (!Regex.IsMatch(def, @"\bDEFAULT\b", Opt)) def = Regex.Replace(def, @"\bNOT\s+NULL\b", "", Opt);
            Emit($"ALTER TABLE {tbl} ADD COLUMN {def}");
        }
        return true;
    }

    // ---- calling the recorded procedures and scalar functions ----

    sealed record Param(string Name, string Type, string Default);
    sealed record RoutineDef(List<Param> Params, string Returns, string Body);

    string returnType;
    object returned;

    /// <summary>After CREATE/ALTER of a routine: a function becomes callable, and sys.parameters lists the parameters.</summary>
    static void Recorded(string name, string type, string definition)
    {
        if (type is not ("P" or "FN")) return;
        if (type == "FN") Engine.RegisterFunction(name);
        Engine.Query("DELETE FROM standin_parameters WHERE routine = @n", new() { ["n"] = name });
        var ps = Parse(definition).Params;
        for (int i = 0; i < ps.Count; i++)
            Engine.Query("INSERT INTO standin_parameters VALUES (@n, @i, @p, @t)", new() { ["n"] = name, ["i"] = i + 1, ["p"] = "@" + ps[i].Name, ["t"] = ps[i].Type });
    }

    static RoutineDef Find(string name, string type)
    {
        var rows = Engine.Query("SELECT definition FROM standin_routines WHERE name = @n AND type = @t", new() { ["n"] = name, ["t"] = type })[0].Rows;
        return rows.Count == 0 ? null : Parse((string)rows[0][0]);
    }

    /// <summary>A routine's header (parameters with their types and defaults, the return type) and body, from its CREATE text.</summary>
    static RoutineDef Parse(string def)
    {
        var s = new Script(def);
        var t = s.Toks;
        int n = t.Count, k = 0;
        while (k < n && t[k].Up is not ("PROC" or "PROCEDURE" or "FUNCTION")) k++;
        bool fn = k < n && t[k].Up == "FUNCTION";
        k += 2;
        while (k < n && t[k].Text == ".") k += k + 1 < n && t[k + 1].Text != "." ? 2 : 1;
        int from = k, to = k, depth = 0, body;
        for (; to < n; to++)
        {
            if (t[to].Text == "(") depth++;
            else if (t[to].Text == ")" && --depth == 0 && fn) break;
            else if (depth == 0 && !fn && t[to].Up is "AS" or "WITH") break;
        }
        string returns = null;
        if (fn)
        {
            from++;
            body = to + 2; // past ") RETURNS"
            while (body < n && t[body].Up is not ("AS" or "BEGIN")) body++;
            returns = body > to + 2 ? def[t[to + 2].Start..t[body - 1].End] : null;
            if (body < n && t[body].Up == "AS") body++;
        }
        else
        {
            body = to;
            if (body < n && t[body].Up == "WITH") while (body < n && !(t[body].Up == "AS" && t[body - 1].Up != "EXECUTE")) body++;
            body++;
            if (from < to && t[from].Text == "(" && t[to - 1].Text == ")") { from++; to--; }
        }
        var ps = new List<Param>();
        foreach (var (f, e) in from < to ? s.SplitCommas(from, to) : new())
        {
            if (f >= e || t[f].Kind != TokKind.Var) continue;
            int j = t[f + 1].Up == "AS" ? f + 2 : f + 1, end = e, eq = j;
            while (end > j && t[end - 1].Up is "OUTPUT" or "OUT" or "READONLY") end--;
            while (eq < end && t[eq].Text != "=") eq++;
            ps.Add(new Param(t[f].Text[1..], def[t[j].Start..t[eq - 1].End], eq + 1 < end ? def[t[eq + 1].Start..t[end - 1].End] : null));
        }
        return new RoutineDef(ps, returns, body < n ? def[t[body].Start..] : "");
    }

    /// <summary>EXEC name args / EXEC @variable args (the variable holds the name): the procedure's body runs in a scope of its own.</summary>
    void CallProcedure(int k, int to)
    {
        var t = sc.Toks;
        string proc;
        int e = k + 1;
        if (k < to && t[k].Kind == TokKind.Var)
            proc = vars.TryGetValue(t[k].Text[1..], out var held) ? Values.ToText(held) ?? "" : throw new StandInError($"Must declare the scalar variable \"{t[k].Text}\".");
        else
        {
            while (e < to && t[e].Text == ".") e += e + 1 < to && t[e + 1].Text != "." ? 2 : 1;
            proc = sc.Unmask(sc.Text(k, e));
        }
        string name = Engine.BareName(proc);
        var pieces = e < to ? sc.SplitCommas(e, to) : new();
        if (name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase)) { ExecuteSql(pieces); return; }
        var r = Find(name, "P") ?? throw new StandInError($"Could not find stored procedure '{proc.Replace("[", "").Replace("]", "")}'.", 2812);
        var given = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        for (int i = 0; i < pieces.Count; i++)
        {
            var (f, pe) = pieces[i];
            string pname = i < r.Params.Count ? r.Params[i].Name : throw new StandInError($"Procedure or function {name} has too many arguments specified.");
            if (pe - f >= 3 && t[f].Kind == TokKind.Var && t[f + 1].Text == "=")
            {
                pname = t[f].Text[1..];
                f += 2;
                if (!r.Params.Any(p => p.Name.Equals(pname, StringComparison.OrdinalIgnoreCase)))
                    throw new StandInError($"@{pname} is not a parameter for procedure {name}.");
            }
            if (pe - f == 1 && sc.Up(f) == "DEFAULT") continue;
            given[pname] = Scalar("SELECT " + sc.Text(f, pe));
        }
        var callee = new Interpreter(session, null);
        var before = TempTables();
        // Values the procedure gives its OUTPUT parameters are not copied back to the caller's
        // variables here; SQL Server writes them back for arguments marked OUTPUT.
        try { callee.RunRoutine(name, r, given); }
        finally
        {
            EndScope(callee);
            // the procedure's #tables end with it too
            foreach (var tmp in TempTables().Except(before)) Engine.Exec($"DROP TABLE IF EXISTS temp.\"{tmp}\"");
        }
    }

    static List<string> TempTables() => Engine.Query("SELECT name FROM temp.sqlite_master WHERE type = 'table' AND name LIKE '#%' AND name NOT LIKE '##%'", new())[0].Rows.Select(r => (string)r[0]).ToList();

    /// <summary>EXEC sp_executesql @sql, N'@p type [OUTPUT], ...', @p = value [OUT], ...: the text runs in its own scope; OUTPUT values come back.</summary>
    void ExecuteSql(List<(int From, int To)> pieces)
    {
        var t = sc.Toks;
        string sql = Values.ToText(Scalar("SELECT " + sc.Text(pieces[0].From, pieces[0].To))) ?? "";
        var decl = new Script(pieces.Count > 1 ? Values.ToText(Scalar("SELECT " + sc.Text(pieces[1].From, pieces[1].To))) ?? "" : "");
        var callee = new Interpreter(session, null);
        var declared = decl.Toks.Count == 0 ? new() : decl.SplitCommas(0, decl.Toks.Count);
        foreach (var (f, pe) in declared)
        {
            int end = decl.Up(pe - 1) is "OUT" or "OUTPUT" ? pe - 1 : pe;
            callee.types[decl.Toks[f].Text[1..]] = decl.Text(f + 1, end);
            callee.vars[decl.Toks[f].Text[1..]] = null;
        }
        var outputs = new List<(string Inner, string Outer)>();
        for (int i = 2; i < pieces.Count; i++)
        {
            var (f, pe) = pieces[i];
            string pname = i - 2 < declared.Count ? decl.Toks[declared[i - 2].From].Text[1..] : throw new StandInError("Procedure or function sp_executesql has too many arguments specified.", 8144);
            if (pe - f >= 3 && t[f].Kind == TokKind.Var && t[f + 1].Text == "=") { pname = t[f].Text[1..]; f += 2; }
            if (sc.Up(pe - 1) is "OUT" or "OUTPUT") { pe--; outputs.Add((pname, t[f].Text[1..])); }
            callee.vars[pname] = Scalar("SELECT " + sc.Text(f, pe));
        }
        try { callee.Run(new Script(sql)); }
        catch (ReturnSignal) { }
        finally { EndScope(callee); }
        foreach (var (inner, outer) in outputs) vars[outer] = callee.vars[inner];
    }

    /// <summary>A call of a recorded scalar function from SQLite: the value of its RETURN.</summary>
    public object CallFunction(string name, object[] args)
    {
        var r = Find(name, "FN") ?? throw new StandInError($"Cannot find either column \"dbo\" or the user-defined function or aggregate \"dbo.{name}\", or the name is ambiguous.");
        if (args.Length != r.Params.Count)
            throw new StandInError($"An insufficient number of arguments were supplied for the procedure or function dbo.{name}.");
        var given = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        for (int i = 0; i < args.Length; i++) given[r.Params[i].Name] = args[i] is DBNull ? null : args[i];
        return RunRoutine(name, r, given);
    }

    /// <summary>Declares the routine's parameters (given value, else default), runs its body; RETURN ends it.</summary>
    object RunRoutine(string name, RoutineDef r, Dictionary<string, object> given)
    {
        sc = new Script(r.Body);
        returnType = r.Returns;
        foreach (var p in r.Params)
        {
            types[p.Name] = p.Type;
            if (given.TryGetValue(p.Name, out var v)) { vars[p.Name] = v; Assign(p.Name, "@" + p.Name); }
            else if (p.Default != null) Run(new Script($"SET @{p.Name} = {p.Default}"));
            else throw new StandInError($"Procedure or function '{name}' expects parameter '@{p.Name}', which was not supplied.", 201) { Procedure = name };
        }
        try { Run(sc); }
        catch (ReturnSignal) { }
        catch (StandInError e) when (e.Procedure == null)
        {
            e.Procedure = name;
            throw;
        }
        return returned;
    }

    /// <summary>
    /// Gives a column a default by editing the table's stored CREATE TABLE text, the way SQLite's
    /// documentation describes for changes that leave the stored rows as they are.
    /// </summary>
    static void SetDefault(string table, string column, string expr)
    {
        var rows = Engine.Query("SELECT sql FROM main.sqlite_master WHERE type = 'table' AND name = @n COLLATE NOCASE", new() { ["n"] = table })[0].Rows;
        if (rows.Count == 0) throw new StandInError($"Cannot find the object \"{table}\" because it does not exist or you do not have permissions.");
        string sql = (string)rows[0][0];
        int open = sql.IndexOf('('), close = sql.LastIndexOf(')');
        var defs = SplitTopLevel(sql[(open + 1)..close]).ToList();
        int at = defs.FindIndex(d => Engine.BareName(Regex.Match(d, @"^\s*(\[[^\]]+\]|""[^""]+""|\w+)").Value).Equals(column, StringComparison.OrdinalIgnoreCase));
        if (at < 0) throw new StandInError($"Invalid column name '{column}'.");
        // A column that already has a DEFAULT keeps it and no error is raised; SQL Server refuses
        // a second default on a column.
        if (Regex.IsMatch(defs[at], @"\bDEFAULT\b", Opt)) return;
        defs[at] = defs[at].TrimEnd() + $" DEFAULT ({expr})";
        string changed = sql[..(open + 1)] + string.Join(",", defs) + sql[close..];
        long version = (long)Engine.Query("PRAGMA main.schema_version", new())[0].Rows[0][0];
        Engine.Exec("PRAGMA writable_schema = ON");
        try
        {
            Engine.Query("UPDATE main.sqlite_master SET sql = @s WHERE type = 'table' AND name = @n COLLATE NOCASE", new() { ["s"] = changed, ["n"] = table });
            Engine.Exec($"PRAGMA main.schema_version = {version + 1}");
        }
        finally { Engine.Exec("PRAGMA writable_schema = OFF"); }
    }

    /// <summary>
    /// UPDATE a SET a.x = ... FROM T a [JOIN U b ON ...] WHERE ...  becomes SQLite's
    /// UPDATE T AS a SET x = ... [FROM U b] WHERE (join condition) AND (...).
    /// </summary>
    string UpdateFrom(int from, int to)
    {
        int set = sc.FindWord(from + 1, to, "SET");
        if (set < 0) return null;
        int fromKw = sc.FindWord(set, to, "FROM"), where = sc.FindWord(set, to, "WHERE");
        int setEnd = fromKw > 0 ? fromKw : where > 0 ? where : to;
        string target = Engine.BareName(sc.Unmask(sc.Text(from + 1, set)));
        var items = sc.SplitCommas(set + 1, setEnd).Select(p =>
            p.To - p.From > 3 && sc.Toks[p.From + 1].Text == "." && sc.Toks[p.From + 3].Text == "=" ? sc.Text(p.From + 2, p.To) : sc.Text(p.From, p.To));
        string sets = string.Join(", ", items);
        if (fromKw < 0) return $"UPDATE {sc.Text(from + 1, set)} SET {sets} {sc.Text(setEnd, to)}";

        int k = fromKw + 1, srcEnd = k;
        while (srcEnd < to && sc.Toks[srcEnd].Text != "," && sc.Up(srcEnd) is not ("JOIN" or "INNER" or "LEFT" or "WHERE" or "CROSS")) srcEnd++;
        int aliasAt = srcEnd - 1;
        string table = sc.Text(k, k + 1 + (k + 2 < srcEnd && sc.Toks[k + 1].Text == "." ? 2 : 0));
        string alias = srcEnd - k >= 2 ? Engine.BareName(sc.Toks[aliasAt].Text) : Engine.BareName(table);
        if (!target.Equals(alias, StringComparison.OrdinalIgnoreCase) && !target.Equals(Engine.BareName(table), StringComparison.OrdinalIgnoreCase))
            return JoinedTarget(target, sets, fromKw, where, to);
        string head = $"UPDATE {table} AS [{alias}] SET {sets}";
        if (srcEnd >= to || sc.Up(srcEnd) == "WHERE") return $"{head} {sc.Text(srcEnd, to)}";
        if (sc.Toks[srcEnd].Text == ",") return $"{head} FROM {sc.Text(srcEnd + 1, to)}";
        if (sc.Up(srcEnd) == "LEFT" || sc.Up(srcEnd) == "CROSS")
        {
            // SQLite's UPDATE .. FROM cannot join the target again: each value and the WHERE become subqueries over the joins
            string src = $"(SELECT 1) AS standin_one {sc.Text(srcEnd, where > 0 ? where : to)}";
            var values = sc.SplitCommas(set + 1, setEnd).Select(p =>
            {
                int eq = p.From;
                while (sc.Toks[eq].Text != "=") eq++;
                return $"{sc.Text(eq - 1, eq)} = (SELECT {sc.Text(eq + 1, p.To)} FROM {src})";
            });
            return $"UPDATE {table} AS [{alias}] SET {string.Join(", ", values)} WHERE EXISTS (SELECT 1 FROM {src}{(where > 0 ? " WHERE " + sc.Text(where + 1, to) : "")})";
        }
        // SQLite's FROM cannot name the target: each inner join's ON goes to the WHERE
        int end = where > 0 ? where : to, at = srcEnd;
        var tables = new List<string>();
        var conds = new List<string>();
        while (sc.Up(at) is "JOIN" or "INNER")
        {
            int join = sc.Up(at) == "INNER" ? at + 1 : at, on = sc.FindWord(join, end, "ON");
            if (on < 0) return null;
            at = OnEnd(on, end);
            tables.Add(sc.Text(join + 1, on));
            conds.Add($"({sc.Text(on + 1, at)})");
        }
        if (where > 0) conds.Add($"({sc.Text(where + 1, to)})");
        return $"{head} FROM {string.Join(", ", tables)} {sc.Text(at, end)} WHERE {string.Join(" AND ", conds)}";
    }

    /// <summary>Where a join's ON condition, begun at token on, ends: at the next join or at end.</summary>
    int OnEnd(int on, int end)
    {
        int k = on + 1;
        while (k < end && sc.Up(k) is not ("JOIN" or "INNER" or "LEFT" or "CROSS")) k++;
        return k;
    }

    /// <summary>
    /// DELETE [TOP (n)] FROM T FROM T a JOIN ... [WHERE ...] becomes SQLite's
    /// DELETE FROM T WHERE rowid IN (SELECT [TOP (n)] a.rowid FROM T a JOIN ... [WHERE ...]).
    /// </summary>
    string DeleteFrom(int from, int to)
    {
        int first = sc.FindWord(from + 1, to, "FROM"), second = first < 0 ? -1 : sc.FindWord(first + 1, to, "FROM");
        if (second < 0) return null;
        string target = sc.Text(first + 1, second), alias = target;
        for (int k = second + 1; k < to - 1; k++)
            if (Engine.BareName(sc.Toks[k].Text).Equals(Engine.BareName(target), StringComparison.OrdinalIgnoreCase))
            {
                int a = sc.Up(k + 1) == "AS" ? k + 2 : k + 1;
                if (a < to && sc.Toks[a].Kind is TokKind.Word or TokKind.Ident && sc.Up(a) is not ("JOIN" or "INNER" or "LEFT" or "CROSS" or "WHERE")) alias = sc.Toks[a].Text;
                break;
            }
        return $"DELETE FROM {target} WHERE rowid IN (SELECT {sc.Text(from + 1, first)} {alias}.rowid FROM {sc.Text(second + 1, to)})";
    }

    /// <summary>
    /// UPDATE b SET ... FROM T a INNER JOIN U b ON cond ...: the joined U becomes SQLite's target, the
    /// other tables stay in its FROM, and cond joins the WHERE.
    /// </summary>
    string JoinedTarget(string target, string sets, int fromKw, int where, int to)
    {
        int end = where > 0 ? where : to;
        if (sc.FindWord(fromKw, end, "LEFT") >= 0 || sc.FindWord(fromKw, end, "CROSS") >= 0) return null;
        for (int j = fromKw + 1; j < end; j++)
        {
            int on = sc.Up(j) == "JOIN" ? sc.FindWord(j, end, "ON") : -1;
            if (on < 0 || !Engine.BareName(sc.Toks[on - 1].Text).Equals(target, StringComparison.OrdinalIgnoreCase)) continue;
            int condEnd = OnEnd(on, end), start = sc.Up(j - 1) == "INNER" ? j - 1 : j;
            bool aliased = on - j > 2 && sc.Toks[on - 2].Text != ".";
            string table = sc.Text(j + 1, aliased ? (sc.Up(on - 2) == "AS" ? on - 2 : on - 1) : on);
            return $"UPDATE {table} AS [{target}] SET {sets} FROM {sc.Text(fromKw + 1, start)} {sc.Text(condEnd, end)} WHERE ({sc.Text(on + 1, condEnd)})"
                + (where > 0 ? $" AND ({sc.Text(where + 1, to)})" : "");
        }
        return null;
    }

    /// <summary>
    /// INSERT into a table whose identity starts below 1, naming its columns but not the identity: the
    /// rows get their keys from the next one SQL Server would give, until the keys pass 0.
    /// </summary>
    bool SeededInsert(int from, int to)
    {
        int k = sc.Up(from + 1) == "INTO" ? from + 2 : from + 1, open = k + 1;
        while (open < to && sc.Toks[open].Text == ".") open += 2;
        if (open >= to || sc.Toks[open].Text != "(") return false;
        int close = open;
        var identityRows = Engine.Query("SELECT col, next FROM standin_identity WHERE name = @n AND next <= 0", new() { ["n"] = Engine.BareName(sc.Text(k, open)) })[0].Rows;
        for (int depth = 0; close < to && (depth += sc.Toks[close].Text == "(" ? 1 : sc.Toks[close].Text == ")" ? -1 : 0) > 0; close++) { }
        if (identityRows.Count == 0 || close >= to || sc.Up(close + 1) is "OUTPUT" or "DEFAULT"
            || sc.SplitCommas(open + 1, close).Any(c => Engine.BareName(sc.Text(c.From, c.To)).Equals((string)identityRows[0][0], StringComparison.OrdinalIgnoreCase)))
            return false;
        string table = sc.Text(k, open), col = $"[{identityRows[0][0]}]";
        vars["__idseed"] = Engine.Query($"SELECT max(@s, coalesce(max({col}) + 1, @s)) FROM {Rewriter.Rewrite(table)}", new() { ["s"] = identityRows[0][1] })[0].Rows[0][0];
        Emit($"INSERT INTO {table} ({col}, {sc.Text(open + 1, close)}) SELECT @__idseed + row_number() OVER () - 1, * FROM ({sc.Text(close + 1, to)})");
        Engine.Query("UPDATE standin_identity SET next = @s + @r WHERE col = @c AND name = @n",
            new() { ["s"] = vars["__idseed"], ["r"] = rowcount, ["c"] = identityRows[0][0], ["n"] = Engine.BareName(table) });
        return true;
    }

    /// <summary>
    /// MERGE [INTO] T [AS] t USING source ON cond WHEN NOT MATCHED THEN INSERT (cols) VALUES (vals) becomes
    /// INSERT INTO T (cols) SELECT vals FROM source WHERE NOT EXISTS (SELECT 1 FROM T AS t WHERE cond).
    /// </summary>
    string Merge(int from, int to)
    {
        int k = sc.Up(from + 1) == "INTO" ? from + 2 : from + 1;
        int usingAt = sc.FindWord(k, to, "USING"), on = sc.FindWord(usingAt + 1, to, "ON"), when = sc.FindWord(on + 1, to, "WHEN");
        int insert = sc.FindWord(when + 1, to, "INSERT"), values = sc.FindWord(insert + 1, to, "VALUES");
        if (usingAt < 0 || on < 0 || when < 0 || sc.Up(when + 1) != "NOT" || insert < 0 || values < 0 || sc.FindWord(values, to, "WHEN") > 0)
            throw new StandInError("MERGE other than WHEN NOT MATCHED THEN INSERT is not supported by the SQL Server stand-in");
        var target = sc.Text(k, usingAt).Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string vals = sc.Text(values + 1, to).Trim();
        return $"INSERT INTO {target[0]} {sc.Text(insert + 1, values)} SELECT {vals[1..^1]} FROM {sc.Text(usingAt + 1, on)} "
            + $"WHERE NOT EXISTS (SELECT 1 FROM {target[0]} AS {target[^1]} WHERE {sc.Text(on + 1, when)})";
    }

    static IEnumerable<string> SplitTopLevel(string s)
    {
        int depth = 0, start = 0;
        for (int i = 0; i < s.Length; i++)
        {
            if (s[i] is '\'' or '[' or '"')
            {
                char close = s[i] == '[' ? ']' : s[i];
                int end = s.IndexOf(close, i + 1);
                i = end < 0 ? s.Length - 1 : end;
                continue;
            }
            if (s[i] == '(') depth++;
            else if (s[i] == ')') depth--;
            else if (s[i] == ',' && depth == 0) { yield return s[start..i]; start = i + 1; }
        }
        yield return s[start..];
    }
}
