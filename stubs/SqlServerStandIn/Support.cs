// Part of the SQL Server stand-in for the tests and the example (see Program.cs).
// Value conversions, the SQL Server functions registered in SQLite, and the catalog views.
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

static class Values
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    static readonly Regex DateTimeText = new(@"^\d{4}-\d{2}-\d{2}[ T]\d{2}:\d{2}:\d{2}(\.\d{1,7})?$", RegexOptions.Compiled);
    static readonly string[] Formats =
    {
        "yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyy-MM-dd'T'HH:mm:ss.FFFFFFF", "yyyy-MM-dd HH:mm", "yyyy-MM-dd", "yyyyMMdd",
        "yyyy-MM-dd'T'HH:mm:ss.FFFFFFFK", "HH:mm:ss.FFFFFFF", "yyyyMMdd HH:mm:ss.FFFFFFF", "yyyyMMdd HH:mm",
    };

    public static string FormatDate(DateTime dt) => dt.ToString("yyyy-MM-dd HH:mm:ss.fff", Inv);
    public static bool LooksLikeDateTime(string s) => DateTimeText.IsMatch(s);

    public static DateTime? ParseDate(object v)
    {
        if (v is string s)
        {
            s = s.Trim();
            if (DateTime.TryParseExact(s, Formats, Inv, DateTimeStyles.AllowWhiteSpaces, out var dt)) return dt;
            if (DateTime.TryParse(s, Inv, DateTimeStyles.None, out dt)) return dt;
            return null;
        }
        if (v is long or double) return new DateTime(1900, 1, 1).AddDays(Convert.ToDouble(v, Inv)); // SQL Server: days since 1900
        return null;
    }

    public static bool TryLong(object v, out long l)
    {
        l = 0;
        switch (v)
        {
            case long x: l = x; return true;
            case double d when d == Math.Floor(d) && Math.Abs(d) < 9e18: l = (long)d; return true;
            case string s: return long.TryParse(s.Trim(), NumberStyles.Integer, Inv, out l);
            default: return false;
        }
    }

    public static long ToLong(object v) => TryLong(v, out var l) ? l : v is double d ? (long)d : ToDouble(v) is double e ? (long)e : 0;

    public static double? ToDouble(object v) => v switch
    {
        long l => l,
        double d => d,
        string s when double.TryParse(s.Trim(), NumberStyles.Float, Inv, out var d) => d,
        _ => null,
    };

    public static bool? ToBit(object v) => v switch
    {
        long l => l != 0,
        double d => d != 0,
        string s when s.Trim().Equals("true", StringComparison.OrdinalIgnoreCase) => true,
        string s when s.Trim().Equals("false", StringComparison.OrdinalIgnoreCase) => false,
        string s when double.TryParse(s.Trim(), NumberStyles.Float, Inv, out var d) => d != 0,
        _ => null,
    };

    public static string ToText(object v) => v switch
    {
        null => null,
        string s => s,
        double d => d.ToString("R", Inv),
        byte[] b => "0x" + Convert.ToHexString(b),
        _ => Convert.ToString(v, Inv),
    };

    public static byte[] ToBytes(object v) => v as byte[] ?? Encoding.UTF8.GetBytes(ToText(v));
}

static class Functions
{
    static object Null(object v) => v is DBNull ? null : v;

    public static void Register(SqliteConnection c)
    {
        string now() => Values.FormatDate(DateTime.Now);
        c.CreateFunction("getdate", now);
        c.CreateFunction("sysdatetime", now);
        c.CreateFunction("standin_now", now, isDeterministic: true); // for computed columns only
        c.CreateFunction("getutcdate", () => Values.FormatDate(DateTime.UtcNow));
        c.CreateFunction("newid", () => Guid.NewGuid().ToString("D").ToUpperInvariant());
        c.CreateFunction("standin_dbname", () => Engine.CurrentDatabase, isDeterministic: false);
        // SCHEMA_ID here gives 1 for no name or 'dbo' and null for every other name. In SQL
        // Server, built-in schemas such as 'sys' also have ids.
        c.CreateFunction("schema_id", (object name) => Null(name) == null || Values.ToText(name).Equals("dbo", StringComparison.OrdinalIgnoreCase) ? 1 : (int?)null, isDeterministic: true);
        c.CreateFunction("len", (object s) => Null(s) is object v ? Values.ToText(v).TrimEnd().Length : (int?)null, isDeterministic: true);
        c.CreateFunction("charindex", (object n, object h) => CharIndex(n, h, 1), isDeterministic: true);
        c.CreateFunction("charindex", (object n, object h, object start) => CharIndex(n, h, Values.ToLong(Null(start) ?? 1L)), isDeterministic: true);
        c.CreateFunction("standin_left", (object s, object n) => Null(s) is object v && Null(n) != null
            ? new string(Values.ToText(v).Take((int)Math.Max(0, Values.ToLong(n))).ToArray()) : null, isDeterministic: true);
        c.CreateFunction("standin_right", (object s, object n) => Null(s) is object v && Null(n) != null
            ? Values.ToText(v) is var t ? t[Math.Max(0, t.Length - (int)Math.Max(0, Values.ToLong(n)))..] : null : null, isDeterministic: true);
        c.CreateFunction("space", (object n) => new string(' ', (int)Math.Max(0, Values.ToLong(Null(n) ?? 0L))), isDeterministic: true);
        c.CreateFunction("replicate", (object s, object n) => Null(s) == null ? null
            : string.Concat(Enumerable.Repeat(Values.ToText(s), (int)Math.Max(0, Values.ToLong(Null(n) ?? 0L)))), isDeterministic: true);
        c.CreateFunction("isnumeric", (object v) => Values.ToDouble(Null(v)) != null ? 1 : 0, isDeterministic: true);
        c.CreateFunction("floor", (object v) => Values.ToDouble(Null(v)) is double d ? Math.Floor(d) : (double?)null, isDeterministic: true);
        c.CreateFunction("ceiling", (object v) => Values.ToDouble(Null(v)) is double d ? Math.Ceiling(d) : (double?)null, isDeterministic: true);
        c.CreateFunction("standin_bit", (object v) => Values.ToBit(Null(v)) is bool b ? (b ? 1 : 0) : (int?)null, isDeterministic: true);
        c.CreateFunction("standin_date", (object v) => Values.ParseDate(Null(v)) is DateTime d ? Values.FormatDate(d.Date) : null, isDeterministic: true);
        c.CreateFunction("standin_datetime", (object v) => Values.ParseDate(Null(v)) is DateTime d ? Values.FormatDate(d) : null, isDeterministic: true);
        c.CreateFunction("standin_objname", (object v) => Null(v) == null ? null : Engine.BareName(Values.ToText(v)), isDeterministic: true);
        c.CreateFunction("parsename", (object name, object part) => Null(name) == null ? null
            : Values.ToText(name).Split('.').Reverse().ElementAtOrDefault((int)Values.ToLong(part) - 1)?.Trim('[', ']') is string p && p != "" ? p : null, isDeterministic: true);
        c.CreateFunction("year", (object v) => Values.ParseDate(Null(v))?.Year, isDeterministic: true);
        c.CreateFunction("month", (object v) => Values.ParseDate(Null(v))?.Month, isDeterministic: true);
        c.CreateFunction("day", (object v) => Values.ParseDate(Null(v))?.Day, isDeterministic: true);
        c.CreateFunction("dateadd", (string part, object n, object d) =>
            Values.ParseDate(Null(d)) is DateTime dt && Null(n) != null ? Values.FormatDate(DateAdd(part, Values.ToLong(n), dt)) : null, isDeterministic: true);
        c.CreateFunction("datediff", (string part, object a, object b) =>
            Values.ParseDate(Null(a)) is DateTime x && Values.ParseDate(Null(b)) is DateTime y ? DateDiff(part, x, y) : (long?)null, isDeterministic: true);
        c.CreateFunction("datepart", (string part, object d) => Values.ParseDate(Null(d)) is DateTime dt ? DatePart(part, dt) : (long?)null, isDeterministic: true);
        c.CreateFunction("datename", (string part, object d) => Values.ParseDate(Null(d)) is DateTime dt
            ? Part(part) switch { "month" => dt.ToString("MMMM", CultureInfo.InvariantCulture), "weekday" => dt.DayOfWeek.ToString(), _ => DatePart(part, dt).ToString(CultureInfo.InvariantCulture) }
            : null, isDeterministic: true);
        c.CreateFunction("standin_typename", (object t) => TypeName(Values.ToText(Null(t))), isDeterministic: true);
        c.CreateFunction("standin_charlen", (object t) => CharLength(Values.ToText(Null(t))), isDeterministic: true);
        // Type ids here are positions 1 to 24 in TypeIds. SQL Server's system_type_id values are
        // its own fixed numbers (56 for int, for example), so code that compares against those
        // numbers finds no match here.
        c.CreateFunction("standin_typeid", (object t) => Array.IndexOf(TypeIds, Values.ToText(Null(t))) is int i && i >= 0 ? i + 1 : (int?)null, isDeterministic: true);
        c.CreateFunction("standin_precision", (object t, long scale) => Precision(Values.ToText(Null(t)), scale == 1), isDeterministic: true);
        // QUOTENAME here quotes input of any length and always uses brackets. SQL Server gives
        // NULL for input over 128 characters and also accepts a second argument for the quote
        // character.
        c.CreateFunction("quotename", (object s) => Null(s) == null ? null : "[" + Values.ToText(s).Replace("]", "]]") + "]", isDeterministic: true);
        c.CreateFunction("stuff", (object s, object start, object length, object insert) => Stuff(Null(s), Null(start), Null(length), Null(insert)), isDeterministic: true);
        c.CreateFunction("standin_format", (object v, object format) => Format(Null(v), Values.ToText(Null(format))), isDeterministic: true);
        c.CreateFunction("standin_datestyle", (object v, object style) => DateStyle(Null(v), Values.ToLong(Null(style) ?? 0L)), isDeterministic: true);
    }

    /// <summary>STUFF(s, start, length, insert): NULL when start is outside s or length is negative.</summary>
    static string Stuff(object s, object start, object length, object insert)
    {
        if (s == null || start == null || length == null) return null;
        string t = Values.ToText(s);
        long at = Values.ToLong(start), n = Values.ToLong(length);
        if (at < 1 || at > t.Length || n < 0) return null;
        return t[..(int)(at - 1)] + Values.ToText(insert) + t[(int)Math.Min(t.Length, at - 1 + n)..];
    }

    /// <summary>FORMAT(value, format): the .NET format string applied to a number or a date; NULL for a format .NET refuses.</summary>
    static string Format(object v, string format)
    {
        if (v == null || format == null) return null;
        try
        {
            if (v is long l) return l.ToString(format, CultureInfo.InvariantCulture);
            if (v is double d) return d.ToString(format, CultureInfo.InvariantCulture);
            return Values.ParseDate(v) is DateTime dt ? dt.ToString(format, CultureInfo.InvariantCulture) : null;
        }
        catch (FormatException) { return null; }
    }

    /// <summary>CONVERT(char type, date, style) for the styles 101 (mm/dd/yyyy) and 126 (yyyy-mm-ddThh:mi:ss.mmm); other values pass unchanged.</summary>
    static object DateStyle(object v, long style)
    {
        if (v is not string s || !Regex.IsMatch(s, @"^\s*\d{4}-\d{2}-\d{2}") || Values.ParseDate(s) is not DateTime dt) return v;
        return style switch
        {
            101 => dt.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture),
            126 => dt.ToString(dt.Millisecond == 0 ? "yyyy-MM-dd'T'HH:mm:ss" : "yyyy-MM-dd'T'HH:mm:ss.fff", CultureInfo.InvariantCulture), // no .mmm when it is 0
            _ => v,
        };
    }

    static long? CharIndex(object needle, object hay, long start)
    {
        if (Null(needle) == null || Null(hay) == null) return null;
        string h = Values.ToText(hay), n = Values.ToText(needle);
        int from = (int)Math.Clamp(start - 1, 0, h.Length);
        return h.IndexOf(n, from, StringComparison.OrdinalIgnoreCase) + 1;
    }

    static string Part(string p) => p.ToLowerInvariant() switch
    {
        "year" or "yy" or "yyyy" => "year",
        "quarter" or "qq" or "q" => "quarter",
        "month" or "mm" or "m" => "month",
        "dayofyear" or "dy" or "y" => "dayofyear",
        "day" or "dd" or "d" => "day",
        "week" or "wk" or "ww" => "week",
        "weekday" or "dw" or "w" => "weekday",
        "hour" or "hh" => "hour",
        "minute" or "mi" or "n" => "minute",
        "second" or "ss" or "s" => "second",
        "millisecond" or "ms" => "millisecond",
        _ => throw new InvalidOperationException($"date part '{p}' is not supported by the SQL Server stand-in"),
    };

    static DateTime DateAdd(string part, long n, DateTime d) => Part(part) switch
    {
        "year" => d.AddYears((int)n),
        "quarter" => d.AddMonths((int)n * 3),
        "month" => d.AddMonths((int)n),
        "week" => d.AddDays(7 * n),
        "hour" => d.AddHours(n),
        "minute" => d.AddMinutes(n),
        "second" => d.AddSeconds(n),
        "millisecond" => d.AddMilliseconds(n),
        _ => d.AddDays(n),
    };

    // SQL Server counts the boundaries crossed between the two dates.
    static long DateDiff(string part, DateTime a, DateTime b) => Part(part) switch
    {
        "year" => b.Year - a.Year,
        "quarter" => (b.Year - a.Year) * 4 + (b.Month - 1) / 3 - (a.Month - 1) / 3,
        "month" => (b.Year - a.Year) * 12 + b.Month - a.Month,
        "week" => (long)Math.Floor((b.Date.AddDays(-(int)b.DayOfWeek) - a.Date.AddDays(-(int)a.DayOfWeek)).TotalDays / 7),
        "hour" => (long)(Trunc(b, TimeSpan.TicksPerHour) - Trunc(a, TimeSpan.TicksPerHour)).TotalHours,
        "minute" => (long)(Trunc(b, TimeSpan.TicksPerMinute) - Trunc(a, TimeSpan.TicksPerMinute)).TotalMinutes,
        "second" => (long)(Trunc(b, TimeSpan.TicksPerSecond) - Trunc(a, TimeSpan.TicksPerSecond)).TotalSeconds,
        "millisecond" => (long)(b - a).TotalMilliseconds,
        _ => (long)(b.Date - a.Date).TotalDays,
    };

    static DateTime Trunc(DateTime d, long ticks) => new(d.Ticks - d.Ticks % ticks);

    static long DatePart(string part, DateTime d) => Part(part) switch
    {
        "year" => d.Year,
        "quarter" => (d.Month - 1) / 3 + 1,
        "month" => d.Month,
        "dayofyear" => d.DayOfYear,
        "week" => CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(d, CalendarWeekRule.FirstDay, DayOfWeek.Sunday),
        "weekday" => (int)d.DayOfWeek + 1,
        "hour" => d.Hour,
        "minute" => d.Minute,
        "second" => d.Second,
        "millisecond" => d.Millisecond,
        _ => d.Day,
    };

    static string TypeName(string decl)
    {
        if (string.IsNullOrWhiteSpace(decl)) return "sql_variant";
        string t = Regex.Match(decl.Replace("[", "").Replace("]", ""), @"^\s*(\w+)").Groups[1].Value.ToLowerInvariant();
        return t == "integer" ? "int" : t;
    }

    static readonly string[] TypeIds =
    {
        "int", "bigint", "smallint", "tinyint", "bit", "float", "real", "decimal", "numeric", "money", "datetime", "datetime2",
        "date", "time", "char", "varchar", "nchar", "nvarchar", "text", "ntext", "varbinary", "uniqueidentifier", "xml", "sql_variant",
    };

    static long Precision(string decl, bool scale)
    {
        string t = TypeName(decl);
        var m = Regex.Match(decl ?? "", @"\(\s*(\d+)\s*(?:,\s*(\d+))?");
        if (t is "decimal" or "numeric")
            return scale ? (m.Groups[2].Success ? long.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture) : 0) : m.Success ? long.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture) : 18;
        if (scale) return t is "money" ? 4 : t is "datetime" ? 3 : 0;
        return t switch { "tinyint" => 3, "smallint" => 5, "int" => 10, "bigint" => 19, "bit" => 1, "float" => 53, "real" => 24, "money" => 19, "datetime" => 23, _ => 0 };
    }

    /// <summary>
    /// max_length here is the declared character count, -1 when none is given, and null for types
    /// that are not character or binary. SQL Server's sys.columns gives bytes instead: nvarchar(10)
    /// is 20, int is 4, and (max) is -1.
    /// </summary>
    static long? CharLength(string decl)
    {
        if (string.IsNullOrWhiteSpace(decl)) return null;
        if (!Regex.IsMatch(decl, @"char|text|sysname|binary", RegexOptions.IgnoreCase)) return null;
        var m = Regex.Match(decl, @"\(\s*(\d+)");
        return m.Success ? long.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture) : -1;
    }
}

/// <summary>SQL Server's catalog views as temp views over SQLite's own catalog and the routine table.</summary>
static class Catalog
{
    const string UserObjects = "main.sqlite_master m WHERE m.type IN ('table','view') AND m.name NOT LIKE 'sqlite%'";
    const string ColumnsOf = "main.sqlite_master m JOIN pragma_table_xinfo(m.name, 'main') p WHERE m.type IN ('table','view') AND m.name NOT LIKE 'sqlite%'";

    /// <summary>
    /// In sys_objects, tables, views and triggers have a NULL create_date and modify_date, where
    /// SQL Server always fills them. In sys_indexes, every index reports type 2 and is_primary_key
    /// 0, whereas in SQL Server a clustered index is type 1 and a primary key's index has
    /// is_primary_key 1.
    /// </summary>
    public static readonly string[] Setup =
    {
        "CREATE TEMP TABLE standin_routines(name TEXT PRIMARY KEY COLLATE NOCASE, type TEXT, definition TEXT, created TEXT)",
        "CREATE TEMP TABLE standin_databases(name TEXT PRIMARY KEY COLLATE NOCASE)",
        "CREATE TEMP TABLE standin_identity(name TEXT PRIMARY KEY COLLATE NOCASE, col TEXT, next INTEGER)",
        "INSERT INTO standin_databases VALUES ('master'), ('tempdb'), ('model'), ('msdb')",
        @"CREATE TEMP VIEW sys_objects AS
          SELECT m.name COLLATE NOCASE AS name, m.rowid AS object_id,
                 CASE m.type WHEN 'table' THEN 'U' WHEN 'view' THEN 'V' ELSE 'TR' END AS type,
                 CASE m.type WHEN 'table' THEN 'USER_TABLE' WHEN 'view' THEN 'VIEW' ELSE 'SQL_TRIGGER' END AS type_desc,
                 1 AS schema_id, 0 AS parent_object_id, 0 AS is_ms_shipped, NULL AS create_date, NULL AS modify_date
          FROM main.sqlite_master m WHERE m.type IN ('table','view','trigger') AND m.name NOT LIKE 'sqlite%' AND m.name NOT LIKE 'standin%'
          UNION ALL
          SELECT name, 1000000 + rowid, type,
                 CASE type WHEN 'P' THEN 'SQL_STORED_PROCEDURE' WHEN 'TR' THEN 'SQL_TRIGGER' WHEN 'TT' THEN 'TYPE_TABLE'
                           WHEN 'IF' THEN 'SQL_INLINE_TABLE_VALUED_FUNCTION' WHEN 'TF' THEN 'SQL_TABLE_VALUED_FUNCTION'
                           ELSE 'SQL_SCALAR_FUNCTION' END,
                 1, 0, 0, created, created FROM standin_routines
          UNION ALL
          SELECT 'PK_' || m.name, 2000000 + m.rowid, 'PK', 'PRIMARY_KEY_CONSTRAINT', 1, m.rowid, 0, NULL, NULL
          FROM main.sqlite_master m WHERE m.type = 'table' AND EXISTS (SELECT 1 FROM pragma_table_info(m.name, 'main') WHERE pk > 0)
          UNION ALL
          SELECT i.name, i.rowid, 'UQ', 'UNIQUE_CONSTRAINT', 1, t.rowid, 0, NULL, NULL
          FROM main.sqlite_master i JOIN main.sqlite_master t ON t.type = 'table' AND t.name = i.tbl_name
          WHERE i.type = 'index' AND i.sql LIKE '%/* UNIQUE constraint */'",
        "CREATE TEMP VIEW sysobjects AS SELECT name, object_id AS id, type AS xtype, type, 0 AS parent_obj, 1 AS uid, create_date AS crdate FROM sys_objects",
        "CREATE TEMP VIEW sys_tables AS SELECT * FROM sys_objects WHERE type = 'U'",
        "CREATE TEMP VIEW sys_views AS SELECT * FROM sys_objects WHERE type = 'V'",
        "CREATE TEMP VIEW sys_procedures AS SELECT * FROM sys_objects WHERE type = 'P'",
        "CREATE TEMP VIEW sys_triggers AS SELECT * FROM sys_objects WHERE type = 'TR'",
        "CREATE TEMP TABLE standin_parameters(routine TEXT COLLATE NOCASE, parameter_id INTEGER, name TEXT, type TEXT)",
        @"CREATE TEMP VIEW sys_parameters AS
          SELECT 1000000 + r.rowid AS object_id, p.name, p.parameter_id, standin_typeid(standin_typename(p.type)) AS system_type_id,
                 standin_typeid(standin_typename(p.type)) AS user_type_id, standin_charlen(p.type) AS max_length
          FROM standin_parameters p JOIN standin_routines r ON r.name = p.routine",
        $@"CREATE TEMP VIEW sys_columns AS
           SELECT m.rowid AS object_id, p.name COLLATE NOCASE AS name, p.cid + 1 AS column_id,
                  standin_typename(p.type) AS type_name, standin_charlen(p.type) AS max_length,
                  CASE WHEN p.""notnull"" THEN 0 ELSE 1 END AS is_nullable,
                  CASE WHEN p.pk = 1 AND upper(p.type) = 'INTEGER' THEN 1 ELSE 0 END AS is_identity,
                  standin_typeid(standin_typename(p.type)) AS system_type_id, standin_typeid(standin_typename(p.type)) AS user_type_id,
                  standin_precision(p.type, 0) AS precision, standin_precision(p.type, 1) AS scale,
                  CASE WHEN p.hidden IN (2, 3) THEN 1 ELSE 0 END AS is_computed, standin_charlen(p.type) IS NOT NULL AS is_ansi_padded
           FROM {ColumnsOf}",
        "CREATE TEMP VIEW sys_all_columns AS SELECT * FROM sys_columns",
        "CREATE TEMP VIEW sys_identity_columns AS SELECT * FROM sys_columns WHERE is_identity = 1",
        "CREATE TEMP VIEW syscolumns AS SELECT name, object_id AS id, column_id AS colid, max_length AS length FROM sys_columns",
        @"CREATE TEMP VIEW sys_indexes AS
          SELECT i.name COLLATE NOCASE AS name, t.rowid AS object_id, i.rowid AS index_id, 2 AS type, 0 AS is_primary_key,
                 CASE WHEN i.sql LIKE 'CREATE UNIQUE%' THEN 1 ELSE 0 END AS is_unique
          FROM main.sqlite_master i JOIN main.sqlite_master t ON t.type = 'table' AND t.name = i.tbl_name
          WHERE i.type = 'index' AND i.sql IS NOT NULL",
        "CREATE TEMP VIEW sys_schemas AS SELECT 'dbo' AS name, 1 AS schema_id",
        "CREATE TEMP VIEW sys_databases AS SELECT name, rowid AS database_id FROM standin_databases",
        @"CREATE TEMP VIEW sys_types AS
          SELECT column1 AS name, 0 AS is_table_type, 0 AS is_user_defined, standin_typeid(column1) AS system_type_id,
                 standin_typeid(column1) AS user_type_id FROM (VALUES ('int'), ('bigint'), ('smallint'),
                 ('tinyint'), ('bit'), ('float'), ('real'), ('decimal'), ('numeric'), ('money'), ('datetime'), ('datetime2'),
                 ('date'), ('time'), ('char'), ('varchar'), ('nchar'), ('nvarchar'), ('text'), ('ntext'), ('varbinary'),
                 ('uniqueidentifier'), ('xml'), ('sql_variant'))
          UNION ALL SELECT name, 1, 1, 0, 1000 + rowid FROM standin_routines WHERE type = 'TT'",
        // Constraints are not kept by the stand-in: these views exist so the checks run, and find nothing.
        "CREATE TEMP VIEW sysconstraints AS SELECT 0 AS constid, 0 AS id, 0 AS colid, 0 AS status WHERE 0",
        "CREATE TEMP VIEW sys_default_constraints AS SELECT '' AS name, 0 AS object_id, 0 AS parent_object_id, 0 AS parent_column_id, '' AS definition WHERE 0",
        "CREATE TEMP VIEW sys_check_constraints AS SELECT '' AS name, 0 AS object_id, 0 AS parent_object_id, 0 AS parent_column_id, '' AS definition, 0 AS is_disabled WHERE 0",
        "CREATE TEMP VIEW sys_foreign_keys AS SELECT '' AS name, 0 AS object_id, 0 AS parent_object_id, 0 AS referenced_object_id WHERE 0",
        "CREATE TEMP VIEW sys_foreign_key_columns AS SELECT 0 AS constraint_object_id, 0 AS parent_object_id, 0 AS parent_column_id, 0 AS referenced_object_id, 0 AS referenced_column_id WHERE 0",
        "CREATE TEMP VIEW sys_index_columns AS SELECT 0 AS object_id, 0 AS index_id, 0 AS column_id, 0 AS key_ordinal WHERE 0",
        "CREATE TEMP TABLE standin_synonyms(name TEXT PRIMARY KEY COLLATE NOCASE, base_object_name TEXT)",
        "CREATE TEMP VIEW sys_synonyms AS SELECT name, 3000000 + rowid AS object_id, base_object_name FROM standin_synonyms",
        $@"CREATE TEMP VIEW INFORMATION_SCHEMA_TABLES AS
           SELECT standin_dbname() AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, m.name COLLATE NOCASE AS TABLE_NAME,
                  CASE m.type WHEN 'view' THEN 'VIEW' ELSE 'BASE TABLE' END AS TABLE_TYPE
           FROM {UserObjects}",
        $@"CREATE TEMP VIEW INFORMATION_SCHEMA_COLUMNS AS
           SELECT standin_dbname() AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, m.name COLLATE NOCASE AS TABLE_NAME,
                  p.name COLLATE NOCASE AS COLUMN_NAME, p.cid + 1 AS ORDINAL_POSITION, p.dflt_value AS COLUMN_DEFAULT,
                  CASE WHEN p.""notnull"" OR p.pk > 0 THEN 'NO' ELSE 'YES' END AS IS_NULLABLE,
                  standin_typename(p.type) AS DATA_TYPE, standin_charlen(p.type) AS CHARACTER_MAXIMUM_LENGTH
           FROM {ColumnsOf}",
        $@"CREATE TEMP VIEW INFORMATION_SCHEMA_VIEWS AS
           SELECT standin_dbname() AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, m.name COLLATE NOCASE AS TABLE_NAME, m.sql AS VIEW_DEFINITION
           FROM main.sqlite_master m WHERE m.type = 'view'",
        @"CREATE TEMP VIEW INFORMATION_SCHEMA_ROUTINES AS
          SELECT standin_dbname() AS ROUTINE_CATALOG, 'dbo' AS ROUTINE_SCHEMA, name AS ROUTINE_NAME, name AS SPECIFIC_NAME,
                 CASE WHEN type = 'P' THEN 'PROCEDURE' ELSE 'FUNCTION' END AS ROUTINE_TYPE, definition AS ROUTINE_DEFINITION,
                 created AS CREATED, created AS LAST_ALTERED
          FROM standin_routines WHERE type IN ('P', 'FN', 'IF', 'TF')",
        $@"CREATE TEMP VIEW INFORMATION_SCHEMA_TABLE_CONSTRAINTS AS
           SELECT DISTINCT standin_dbname() AS CONSTRAINT_CATALOG, 'dbo' AS CONSTRAINT_SCHEMA, 'PK_' || m.name AS CONSTRAINT_NAME,
                  'dbo' AS TABLE_SCHEMA, m.name COLLATE NOCASE AS TABLE_NAME, 'PRIMARY KEY' AS CONSTRAINT_TYPE
           FROM {ColumnsOf} AND p.pk > 0",
        $@"CREATE TEMP VIEW INFORMATION_SCHEMA_KEY_COLUMN_USAGE AS
           SELECT 'PK_' || m.name AS CONSTRAINT_NAME, 'dbo' AS CONSTRAINT_SCHEMA, 'dbo' AS TABLE_SCHEMA, m.name COLLATE NOCASE AS TABLE_NAME,
                  p.name COLLATE NOCASE AS COLUMN_NAME, p.pk AS ORDINAL_POSITION
           FROM {ColumnsOf} AND p.pk > 0",
        "CREATE TEMP VIEW INFORMATION_SCHEMA_CONSTRAINT_COLUMN_USAGE AS SELECT * FROM INFORMATION_SCHEMA_KEY_COLUMN_USAGE",
    };
}
