using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// One workload modality: its id and name.
    /// </summary>
    public class DTO_WlmModality
    {
        public int id { get; set; }
        public string modality { get; set; }
    }
}
