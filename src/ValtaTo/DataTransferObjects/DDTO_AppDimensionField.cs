using System.Data;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A field value of a dimension row being added or edited, with its database type and, for
    /// computed fields, the SQL expression or stored procedure that sets it.
    /// </summary>
    public class DDTO_AppDimensionField
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public string OldValue { get; set; }
        public DbType DataType { get; set; }
        public bool Computed { get; set; }
        public string ComputedValue { get; set; }
        public string ComputedValueExt { get; set; }
    }
}
