using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// An approved user who takes email summaries, with the user's email preferences ('Y' or 'N').
    /// </summary>
    public class DTO_EmailNotification
    {
        public int Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string EmailAddress { get; set; }
        public string ExternalUserEmail { get; set; }
        public string ExternalUserId { get; set; }
        public string EmailSummaryReport { get; set; }
        public string EmailNewNotes { get; set; }
        public string EmailNewDictValues { get; set; }
        public string EmailListenerActivity { get; set; }
    }
}
