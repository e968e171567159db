using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// One workload request type: its id and name.
    /// </summary>
    public class DTO_WlmRequestType
    {
        public int id { get; set; }
        public string requestType { get; set; }
    }
}
