using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A notification for one user (row of NotificationInstance); notificationText and
    /// notificationSubject fill TargetText and Subject.
    /// </summary>
    public class DTO_NotificationInstance
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public string TargetText { get; set; }
        public string notificationText { get { return TargetText; } set { TargetText = value; } }
        public string Subject { get; set; }
        public string notificationSubject { get { return Subject; } set { Subject = value; } }
        public bool DeliveredToUser { get; set; }
        public bool ReadByUser { get; set; }
        public DateTime CreatedOn { get; set; }
        public int TemplateUsed { get; set; }
        public DateTime ExpiredBy { get; set; }
        public string IncludeInEmail { get; set; }
    }
}
