using System;
using ValtaTo.Utilities;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// An aggregate function offered for a data type (vwMetaDataAggregate); DataTypeString fills
    /// DataType, and the ...toString columns fill the members of the same name.
    /// </summary>
    public class DTO_MetaDataAggregate
    {
        public int Id { get; set; }
        public Helper.HLDataType DataType { get; set; }
        public string DataTypeString { get { return DataType.ToString(); } set { DataType = value.EnumParse<Helper.HLDataType>(); } }
        public string AggregateFunction { get; set; }
        public string AggregateFunctiontoString { get { return AggregateFunction; } set { AggregateFunction = value; } }
        public string SqlAggregateFunction { get; set; }
        public string SqlAggregateFunctiontoString { get { return SqlAggregateFunction; } set { SqlAggregateFunction = value; } }
        public string DefaultChar { get; set; }
        public string AggregationType { get; set; }
        public string AggregationTypetoString { get { return AggregationType; } set { AggregationType = value; } }
    }
}
