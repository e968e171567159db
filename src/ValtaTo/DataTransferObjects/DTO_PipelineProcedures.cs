using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A procedure the pipeline runs (a PipelineConfig row); ThreadDelay is in milliseconds.
    /// </summary>
    public class DTO_PipelineProcedures
    {
        public string ProcedureName { get; set; }
        public int ThreadDelay { get; set; }
        public bool Available { get; set; }
    }
}
