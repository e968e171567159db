using System.Collections.Generic;
using Microsoft.Data.SqlClient;
using ValtaTo.DataLayer;
using Xunit;

namespace ValtaTo.DataLayer.Tests
{
    /// <summary>
    /// Starts the SQL Server stand-in on the port of the library's own connection string and runs
    /// the host's start (every Initialize step) once for all the tests of the "database"
    /// collection, which share its one database. Failures keeps the steps that failed.
    /// </summary>
    public class StandInFixture
    {
        public Dictionary<string, string> Failures { get; }

        public StandInFixture()
        {
            var builder = new SqlConnectionStringBuilder(BaseDAL.ConnectionString);
            SqlServerStandIn.StandIn.Start(int.Parse(builder.DataSource.Split(',')[1]));
            Failures = Host.Initialize(builder.InitialCatalog);
        }
    }

    [CollectionDefinition("database")]
    public class DatabaseCollection : ICollectionFixture<StandInFixture>
    {
    }
}
