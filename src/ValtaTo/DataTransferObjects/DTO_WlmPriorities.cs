using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// One workload request priority: its id and name.
    /// </summary>
    public class DTO_WlmPriorities
    {
        public int id { get; set; }
        public string priorityName { get; set; }
    }
}
