using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A note on a snapshot (row of SnapshotNotes) with the name and email of its author.
    /// </summary>
    public class DTO_SnapshotNote_Details
    {
        public int Id { get; set; }
        public string NoteGuid { get; set; }
        public int UserId { get; set; }
        public string Note { get; set; }
        public string Deleted { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime LastUpdatedOn { get; set; }
        public string EmailAddress { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }
}
