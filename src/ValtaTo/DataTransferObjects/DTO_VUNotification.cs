using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A report to include in a user's notification email; IncludeInEmail is 'D', 'W' or 'M' and
    /// BlockSequence orders those blocks.
    /// </summary>
    public class DTO_VUNotification
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int DashBoardId { get; set; }
        public int DisplayOrder { get; set; }
        public int VUDisplayOrder { get; set; }
        public string IncludeInEmail { get; set; }
        public int BlockSequence { get; set; }
        public DateTime LastUpdatedOn { get; set; }
    }
}
