/*
 * An Entity Framework Core context over SQL Server. It is built either from options supplied by
 * the caller or from a raw connection string that is applied during configuration.
 */
using Microsoft.EntityFrameworkCore;

namespace ValtaTo.DataLayer;

public class FoundationsContext : DbContext
{
    private string connectionString = string.Empty;

    public FoundationsContext(DbContextOptions<FoundationsContext> options)
        : base(options) { }

    public FoundationsContext(string connectionString)
        : base()
    {
        // A null connection string becomes empty, so UseSqlServer in OnConfiguring always receives
        // a non-null argument.
        this.connectionString = connectionString ?? string.Empty;
    }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        base.OnModelCreating(modelBuilder);
    }

    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
        // Runs on every configuration; options already configured through the other constructor
        // are left as they are.
        if (!optionsBuilder.IsConfigured)
        {
            optionsBuilder.UseSqlServer(connectionString);
        }
    }
}
