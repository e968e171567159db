using System;
using ValtaTo.Utilities;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A filter value of a metadata field: its display text and key, or a MetaDataFilter row.
    /// </summary>
    public class DTO_FilterValue
    {
        public int Id { get; set; }
        public int MetaDataId { get; set; }
        public string DisplayText { get; set; }
        public string KeyValue { get; set; }
        public int DisplayOrder { get; set; }
        public int _internal_types_filterlookup { get; set; }
        public Helper.HLDataType DataType { get; set; }
        public string FilterCondition { get; set; }
        public bool Available { get; set; }
        public string SqlFilterCondition { get; set; }
    }
}
