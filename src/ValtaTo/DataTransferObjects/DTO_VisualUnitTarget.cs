using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A user's target override for one measure of a report (row of UserVisualUnitTarget).
    /// </summary>
    public class DTO_VisualUnitTarget
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public int VisualUnitId { get; set; }
        public int MetaDataId { get; set; }
        public string AggregateFunction { get; set; }
        public int TargetId { get; set; }
        public int SubVisualUnitId { get; set; }
    }
}
