using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// One workload request status: its id and name.
    /// </summary>
    public class DTO_WlmStatus
    {
        public int id { get; set; }
        public string status { get; set; }
    }
}
