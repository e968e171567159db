using System;
using ValtaTo.Utilities;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A note on a help request (a HelpComments row) with its author's name and email.
    /// </summary>
    public class DTO_HelpComment
    {
        public int Id { get; set; }
        public string NoteGuid { get; set; }
        public int UserId { get; set; }
        public string Note { get; set; }
        public bool Deleted { get; set; }
        public int HelpRequestId { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime LastUpdatedOn { get; set; }
        public Helper.NoteType noteType { get; set; }
        public string EmailAddress { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public int? ALObjectId { get; set; }
    }
}
