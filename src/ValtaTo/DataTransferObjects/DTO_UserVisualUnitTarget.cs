using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A new user target override for one measure of a report.
    /// </summary>
    public class DTO_UserVisualUnitTarget
    {
        public int UserId { get; set; }
        public int VisualUnitId { get; set; }
        public int MetaDataId { get; set; }
        public string AggregateFunction { get; set; }
        public int TargetId { get; set; }
        public int SubVisualUnitId { get; set; }
    }
}
