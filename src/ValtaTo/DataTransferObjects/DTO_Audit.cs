/*
 * Carries one audit entry's user, session, address, time, type and message as plain settable
 * properties.
 */
using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// One audit entry to write to Audit.
    /// </summary>
    public class DTO_Audit
    {
        public int UserId { get; set; }
        public string SessionId { get; set; }
        public string IPAddress { get; set; }
        public DateTime AuditedOn { get; set; }
        public string AuditType { get; set; }
        public string AuditMessage { get; set; }
        /// <summary>
        /// Starts at -1, like DDTO_VUPerf, so entries made without a test run carry -1 rather than
        /// 0.
        /// </summary>
        public int fk_AutoTestRun { get; set; } = -1;
    }
}
