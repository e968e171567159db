using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A site the user may pick for a workload request; Id 0 is the "Select Site" placeholder.
    /// </summary>
    public class DTO_PermittedSite
    {
        public int Id { get; set; }
        public string SiteName { get; set; }
        public string TzCode { get; set; }
    }
}
