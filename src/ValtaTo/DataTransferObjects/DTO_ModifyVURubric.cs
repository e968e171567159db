using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// Request to change or remove a user's rubric on one measure of a report.
    /// </summary>
    public class DTO_ModifyVURubric
    {
        public int VisualUnitId { get; set; }
        public int MetaDataId { get; set; }
        public int UserRubricId { get; set; }
        public int TargetId { get; set; }
    }
}
