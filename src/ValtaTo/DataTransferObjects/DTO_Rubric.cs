using System;
using ValtaTo.Utilities;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A rubric (row of Rubric), with the report a user's detail links it to; _DataType and
    /// _AggregateFunction read and write DataType and AggregateFunction as enums.
    /// </summary>
    public class DTO_Rubric
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int UserId { get; set; }
        public int VisualUnitId { get; set; }
        public int MetaDataId { get; set; }
        public string DataType { get; set; }
        public Helper.HLDataType _DataType { get { return Helper.EnumParse<Helper.HLDataType>(DataType); } set { DataType = value.ToString(); } }
        public string AggregateFunction { get; set; }
        public Helper.HLAggregateFunction _AggregateFunction { get { return Helper.EnumParse<Helper.HLAggregateFunction>(AggregateFunction); } set { AggregateFunction = value.ToString(); } }
        public DateTime CreatedOn { get; set; }
        public DateTime LastUpdatedOn { get; set; }
        public bool NotifyRangeChange { get; set; }
        public bool emailnotify { get; set; }
        public DateTime? LastNotifiedOn { get; set; }
        public int TargetId { get; set; }
    }
}
