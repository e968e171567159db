using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A snapshot as listed in a feed; Guid holds the snapshot's SnapshotGuid.
    /// </summary>
    public class DTO_SnapshotForFeed
    {
        public string Guid { get; set; }
        public int VisualUnitId { get; set; }
        public int UserId { get; set; }
        public string Deleted { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime LastUpdatedOn { get; set; }
        public string EmailAddress { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }
}
