using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// One user activity entry to write to Activity; ApiActiveTime goes to Dur_millis.
    /// </summary>
    public class DTO_ActivityAudit
    {
        public int UserId { get; set; }
        public string SessionId { get; set; }
        public string IPAddress { get; set; }
        public DateTime AuditedOn { get; set; }
        public ActivityType ActivityType { get; set; }
        public string ActivityMessage { get; set; }
        public int ApiActiveTime { get; set; }
    }
}
