using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// An alert that a rubric's value left its range (row of KMI_Notification).
    /// </summary>
    public class DTO_KMINotification
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public int RubricId { get; set; }
        public int VisualUnitId { get; set; }
        public int RangeType { get; set; }
        public double CurrentValue { get; set; }
        public double? LowValue { get; set; }
        public double? HighValue { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime ExpiredBy { get; set; }
        public string Message { get; set; }
    }
}
