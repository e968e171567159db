using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// One report run timing for VU_Perf; status 2 is a failure and 3 a run with no data.
    /// </summary>
    public class DDTO_VUPerf
    {
        public int UserId { get; set; }
        public int VUId { get; set; }
        public double dur_runtime { get; set; }
        public string QueryString { get; set; }
        public DateTime ts_start { get; set; } = DateTime.Now;
        public DateTime ts_end { get; set; } = DateTime.Now;
        public int status { get; set; } = 1;
        public int fk_AutoTestRun { get; set; } = -1;
    }
}
