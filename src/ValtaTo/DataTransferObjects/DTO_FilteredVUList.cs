using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A VisualUnit row found by a name or description search.
    /// </summary>
    public class DTO_FilteredVUList
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int ViewerType { get; set; }
        public int UserId { get; set; }
        public int PrivacyLock { get; set; }
        public int? UpdatedByUserId { get; set; }
        public string AppGUID { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime LastUpdatedOn { get; set; }
    }
}
