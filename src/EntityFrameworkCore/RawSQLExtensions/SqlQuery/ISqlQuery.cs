using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;

namespace EntityFrameworkCore.RawSQLExtensions.SqlQuery
{
    /// <summary>
    /// This is a raw SQL query over a DbDataReader. Each result shape comes as a synchronous and an
    /// asynchronous pair that return the same rows.
    /// </summary>
    public interface ISqlQuery<T>
    {
    /// <summary>
    /// Get the results returned to DbDataReader
    /// </summary>
    /// <returns>The records or rows saved in the DbDataReader</returns>
    Task<IList<T>> ToListAsync();
    /// <summary>
    /// Get the first result returned to DbDataReader
    /// </summary>
    /// <returns>First row in the DbDataReader</returns>
    Task<T> FirstAsync();
    /// <summary>
    /// Get the first result returned to DbDataReader if there is any, else <value>default</value>
    /// </summary>
    /// <returns>First row in the DbDataReader</returns>
    Task<T> FirstOrDefaultAsync();
    /// <summary>
    /// Get the single result returned by DbDataReader. This throws an exception if there is more than one row in the result.
    /// </summary>
    /// <returns>Single row in the DbDataReader</returns>
    Task<T> SingleAsync();
    /// <summary>
    /// Get the single result returned by DbDataReader. This throws an exception if there is more than one row in the result.
    /// </summary>
    /// <returns>Single row if it exist, else <value>default</value></returns>
    Task<T> SingleOrDefaultAsync();
    /// <summary>
    /// Get the results returned to DbDataReader
    /// </summary>
    /// <returns>The records or rows saved in the DbDataReader</returns>
    IList<T> ToList();
    /// <summary>
    /// Get the first result returned to DbDataReader
    /// </summary>
    /// <returns>First row in the DbDataReader</returns>
    T First();
    /// <summary>
    /// Get the first result returned to DbDataReader if there is any, else null
    /// </summary>
    /// <returns>First row in the DbDataReader</returns>
    T FirstOrDefault();
    /// <summary>
    /// Get the single result returned by DbDataReader. This throws an exception if there is more than one row in the result.
    /// </summary>
    /// <returns>Single row in the DbDataReader</returns>
    T Single();
    /// <summary>
    /// Get the single result returned by DbDataReader. This throws an exception if there is more than one row in the result.
    /// </summary>
    /// <returns>Single row if it exist, else <value>null</value></returns>
    T SingleOrDefault();
    /// <summary>
    /// Get the result returned by DbDataReader in DataTable Format
    /// </summary>
    /// <returns>DataTable object containing data returned by DbDataReader</returns>
    DataTable ToDataTable();
    /// <summary>
    /// Get the result returned by DbDataReader in DataTable Format
    /// </summary>
    /// <returns>DataTable object containing data returned by DbDataReader</returns>
    Task<DataTable> ToDataTableAsync();
    /// <summary>
    /// These expose the same result as stored procedure output or as a DataSet with one table per
    /// result set.
    /// </summary>
    ValtaTo.DataLayer.StoredProcResults toStoredProcResults();
    System.Data.DataSet toDataSet();

    /// <summary>
    /// This is the command timeout applied when the query runs.
    /// </summary>
    int getCommandTimeOut();
    }
}
