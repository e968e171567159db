using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A row of vwMetadataFilter: a predefined filter condition for a data type.
    /// </summary>
    public class DTO_MetaDataFilter
    {
        public int Id { get; set; }
        public string DataTypeString { get; set; }
        public string FilterCondition { get; set; }
        public string DisplayText { get; set; }
        public bool Available { get; set; }
        public long KeyValue { get; set; }
        public int? DisplayOrder { get; set; }
        public string SqlFilterCondition { get; set; }
        public bool HideInPalette { get; set; }
    }
}
