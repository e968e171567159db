using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// An invite sent by a user (a row of Invite).
    /// </summary>
    public class DTO_Invitee
    {
        public string EmailAddress { get; set; }
        public Guid EmailGuid { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Status { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime LastUpdatedOn { get; set; }
    }
}
