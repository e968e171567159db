/*
 * Carries one help request between layers as plain settable properties, joining the request's own
 * columns with its creator's EmailAddress, FirstName and LastName.
 */
using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A help request (a HelpRequest row) with its creator's name and email.
    /// </summary>
    public class DTO_HelpRequest
    {
        public int Id { get; set; }
        public string helpRequestGuid { get; set; }
        public int CreatorId { get; set; }
        public bool flag_deleted { get; set; }
        public string Subject { get; set; }
        public string Description { get; set; }
        public int status { get; set; }
        public int functionalArea { get; set; }
        public int priority { get; set; }
        public int typeOfRequest { get; set; }
        public DateTime createdOn { get; set; }
        public DateTime lastUpdatedOn { get; set; }
        public int assignedTo { get; set; }
        public string EmailAddress { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        /// <summary>
        /// The estimate, progress and actual-completion members are nullable, so a request without
        /// an estimate or finish yet holds null rather than a zero date or count.
        /// </summary>
        public DateTime? estimatedCompletion { get; set; }
        public int? estimatedHours { get; set; }
        public int? percentage_completion { get; set; }
        public DateTime? actualCompletionDate { get; set; }
        public int? actual_hours { get; set; }
        public DateTime CurrTime { get; set; }
        /// <summary>
        /// attachmentGuids and attachmentNotes are separate arrays, and nothing here ties their
        /// lengths or orders to each other.
        /// </summary>
        public string[] attachmentGuids { get; set; }
        public string[] attachmentNotes { get; set; }
    }
}
