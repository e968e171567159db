using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// One resource usage sample of a node; ID is the node's NodeDiscovery ID.
    /// </summary>
    public class DTO_NodeStatistics
    {
        public int ID { get; set; }
        public DateTime ts_event { get; set; }
        public double CPUUsage { get; set; }
        public double MemoryUsage { get; set; }
        public double? Disk1Usage { get; set; }
        public double? Disk2Usage { get; set; }
        public double? Disk3Usage { get; set; }
        public double? Disk4Usage { get; set; }
    }
}
