using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// The result of one report within an automated test run (a RunReportMapping row).
    /// </summary>
    public class DTO_RunReportMapping
    {
        public int _key { get; set; }
        public int fk_runId { get; set; }
        public int fk_reportId { get; set; }
        public int fk_statusId { get; set; }
        public int fk_userId { get; set; }
        public int fk_drillThruId { get; set; }
        public int fk_runtypeId { get; set; }
        public DateTime? ts_start { get; set; }
        public DateTime? ts_end { get; set; }
        public string errormessage { get; set; }
        public bool? Available { get; set; }
    }
}
