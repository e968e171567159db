using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A snapshot of a report (row of Snapshots) with the name and email of the user who took it.
    /// </summary>
    public class DTO_SnapShot
    {
        public int Id { get; set; }
        public string SnapshotGuid { get; set; }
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
