using System;
using ValtaTo.Utilities;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A numeric target; when TargetInputType is a business parameter, TargetValue holds its id.
    /// </summary>
    public class DTO_Target
    {
        public int Id { get; set; }
        public Helper.TargetType TargetType { get; set; }
        public float TargetValue { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime LastUpdatedOn { get; set; }
        public int TargetInputType { get; set; }
    }
}
