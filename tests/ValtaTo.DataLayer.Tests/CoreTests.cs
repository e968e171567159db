/*
 * Runs the raw SQL entry points of BaseDAL and runQueryDAL against the database shared by the
 * "database" collection: DDL, parameterized inserts that return the new identity, updates that
 * return affected rows, typed queries and multi-statement DataSets. Errors are expected to surface
 * as SqlException. Being in the collection makes xUnit build the StandInFixture before these tests
 * and run them one after another with the other collection members.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Microsoft.Data.SqlClient;
using ValtaTo.DataLayer;
using Xunit;

namespace ValtaTo.DataLayer.Tests
{
    [Collection("database")]
    public class CoreTests
    {
        [Fact]
        public void RawSqlRunsWithParametersAndReturnsIdentityAndDataSet()
        {
            // IDENTITY(1,1) makes consecutive inserts get consecutive ids, which the first + 1
            // check relies on.
            BaseDAL.Execute("CREATE TABLE CoreItem ([Id] [int] IDENTITY(1,1) NOT NULL, [Name] [nvarchar](50) NOT NULL, [Size] [int] NULL)");
            int first = BaseDAL.ExecuteAndReturnIdentity("INSERT INTO CoreItem (Name, Size) VALUES (@Name, @Size)", new Dictionary<string, object> { { "Name", "alpha" }, { "Size", 3 } });
            // A null value for Size is expected to go through as SQL NULL, which the nullable
            // column accepts.
            int second = BaseDAL.ExecuteAndReturnIdentity("INSERT INTO CoreItem (Name, Size) VALUES (@Name, @Size)", new Dictionary<string, object> { { "Name", "beta" }, { "Size", null } });
            Assert.Equal(first + 1, second);

            Assert.Equal(1, BaseDAL.Execute("UPDATE CoreItem SET Size = @Size WHERE Id = @Id", new Dictionary<string, object> { { "Size", 7 }, { "Id", second } }));
            // Query<int> maps the single column; ORDER BY Id fixes the order to [3, 7] after the
            // update.
            Assert.Equal(new List<int> { 3, 7 }, BaseDAL.Query<int>("SELECT Size FROM CoreItem ORDER BY Id"));

            // Two statements in one batch come back as two DataTables, one per result set.
            DataSet ds = runQueryDAL.GetQuery("SELECT Name FROM CoreItem WHERE Id = " + first + "; SELECT COUNT(*) AS Total FROM CoreItem");
            Assert.Equal(2, ds.Tables.Count);
            Assert.Equal("alpha", ds.Tables[0].Rows[0]["Name"]);
            // The cell is typed object, so it is converted before comparing.
            Assert.Equal(2, System.Convert.ToInt32(ds.Tables[1].Rows[0]["Total"]));
        }

        [Fact]
        public void FailedSqlRaisesSqlException()
        {
            Assert.Throws<SqlException>(() => BaseDAL.Query("SELECT * FROM NoSuchTable"));
            Assert.Throws<SqlException>(() => BaseDAL.RunStoredProcedure("SP_NotThere", new Dictionary<string, object> { { "Id", 1 } }));
        }
    }
}
