/*
 * Describes one stored procedure parameter, keeping the SQL type name as given and deriving a
 * DbType from it each time that name is assigned.
 */
using System;
using System.Data;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A parameter of an admin tool's stored procedure; setting _DataType to a SQL type name sets DataType.
    /// </summary>
    public class DTO_AdminToolParam
    {
        public int Position { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
        public DbType DataType { get; set; }
        public bool IsNull { get; set; }
        private string dataTypeName;
        public string _DataType
        {
            get { return dataTypeName; }
            set
            {
                dataTypeName = value;
                // Matching is exact and case-sensitive: "int" gives Int32, while "nvarchar", "INT"
                // or null all fall to String. Assigning DataType directly afterwards replaces the
                // derived value without changing _DataType.
                DataType = value switch
                {
                    "bit" => DbType.Boolean,
                    "date" or "datetime" or "datetime2" or "smalldatetime" => DbType.DateTime,
                    "decimal" or "numeric" or "money" or "smallmoney" => DbType.Decimal,
                    "float" or "real" => DbType.Double,
                    "int" or "smallint" or "tinyint" => DbType.Int32,
                    "bigint" => DbType.Int64,
                    "char" or "varchar" or "text" => DbType.AnsiString,
                    _ => DbType.String
                };
            }
        }
    }
}
