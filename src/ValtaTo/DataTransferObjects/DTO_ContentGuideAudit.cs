using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A content guide audit entry (a ContentGuideAudit row).
    /// </summary>
    public class DTO_ContentGuideAudit
    {
        public string UserId { get; set; }
        public string SessionId { get; set; }
        public string Source { get; set; }
        public DateTime AuditedOn { get; set; }
        public string AuditType { get; set; }
        public string AuditMessage { get; set; }
    }
}
