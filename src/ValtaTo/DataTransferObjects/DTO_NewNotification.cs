using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A queued notification (row of New_Notifications); the _key column fills Id. IncludeInEmail is 'Y' or 'N'.
    /// </summary>
    public class DTO_NewNotification
    {
        public int Id { get; set; }
        public bool Processed { get; set; }
        public int ObjectId { get; set; }
        public int ObjectType { get; set; }
        public int Action { get; set; }
        public int IssuerId { get; set; }
        public int IssuerType { get; set; }
        public int RecipientId { get; set; }
        public int RecipientType { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime ExpiredBy { get; set; }
        public string Message { get; set; }
        public string IncludeInEmail { get; set; }
        public string EmailAddress { get; set; }
        public string Subject { get; set; }
        public DTO_NotificationTemplate TemplateInfo { get; set; }
    }
}
