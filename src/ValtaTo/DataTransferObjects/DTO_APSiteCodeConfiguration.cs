using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A site's row of the location table with its notification mail settings.
    /// </summary>
    public class DTO_APSiteCodeConfiguration
    {
        public string FriendlyName { get; set; }
        public string ToAddress { get; set; }
        public string ToLabel { get; set; }
        public string FromAddress { get; set; }
        public string FromLabel { get; set; }
    }
}
