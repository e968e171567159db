using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A registered cluster node (a NodeDiscovery row).
    /// </summary>
    public class DTO_NodeDetails
    {
        public int ID { get; set; }
        public Guid nodeid { get; set; }
        public string nodename { get; set; }
        public string nodeip { get; set; }
        public string nodetype { get; set; }
        public DateTime? ts_ping { get; set; }
    }
}
