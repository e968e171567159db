using System;
using System.Data;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A parameter value for an admin tool's stored procedure, as sent by the caller.
    /// </summary>
    public class DDTO_AdminToolParam
    {
        public int Position { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
        public DbType DataType { get; set; }
        public bool IsNull { get; set; }
    }
}
