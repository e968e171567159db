namespace EntityFrameworkCore.RawSQLExtensions.Options
{
    /// <summary>
    /// Settings of the raw SQL runner; ThrowSqlExceptions asks that SQL errors reach the caller.
    /// </summary>
    public static class RawSQLExtensionsOptions
    {
        public static bool ThrowSqlExceptions { get; set; }
    }
}
