/*
 * Carries one automated test run's key, GUID text, name, user, times, status and scope. fk_userId,
 * ts_start and ts_end are nullable, so a row may lack any of them.
 */
using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// An automated test run (a RunDetail row).
    /// </summary>
    public class DTO_RunDetail
    {
        public int _key { get; set; }
        public string Guid { get; set; }
        public string RunName { get; set; }
        public int? fk_userId { get; set; }
        public DateTime? ts_start { get; set; }
        public DateTime? ts_end { get; set; }
        public int fk_statusId { get; set; }
        public int fk_scopeId { get; set; }
    }
}
