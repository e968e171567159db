using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A processing run of a listener (a DataLoadProcess row).
    /// </summary>
    public class DTO_DataLoadProcess
    {
        public int Id { get; set; }
        public int ListenerId { get; set; }
        public DateTime StartedOn { get; set; }
    }
}
