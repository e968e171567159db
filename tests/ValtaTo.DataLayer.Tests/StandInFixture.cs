using Microsoft.Data.SqlClient;
using ValtaTo.DataLayer;
using Xunit;

namespace ValtaTo.DataLayer.Tests
{
    /// <summary>
    /// Starts the SQL Server stand-in on the port of the library's own connection string, once for
    /// all the tests of the "database" collection, which share its one database.
    /// </summary>
    public class StandInFixture
    {
        public StandInFixture()
        {
            var builder = new SqlConnectionStringBuilder(BaseDAL.ConnectionString);
            SqlServerStandIn.StandIn.Start(int.Parse(builder.DataSource.Split(',')[1]));
        }
    }

    [CollectionDefinition("database")]
    public class DatabaseCollection : ICollectionFixture<StandInFixture>
    {
    }
}
