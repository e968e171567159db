using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A UserVisualUnitDetail row: a user's rubric on one metadata item of a report.
    /// </summary>
    public class DTO_UserVisualUnitDetail
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public int VisualUnitId { get; set; }
        public int MetaDataId { get; set; }
        public string AxisType { get; set; }
        public int RubricId { get; set; }
        public string AggregateFunction { get; set; }
    }
}
