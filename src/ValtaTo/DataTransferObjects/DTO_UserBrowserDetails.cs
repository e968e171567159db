using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// Browser and device details reported for a user's session (a row of UserBrowserDetails).
    /// </summary>
    public class DTO_UserBrowserDetails
    {
        public string UserAgent { get; set; }
        public int UserId { get; set; }
        public string IsMobile { get; set; }
        public string ScreenResolution { get; set; }
        public long Fingerprint { get; set; }
        public string BrowserName { get; set; }
        public string Engine { get; set; }
        public int BrowserMajorVersion { get; set; }
        public string BrowserVersion { get; set; }
        public string OSName { get; set; }
        public string OSVersion { get; set; }
    }
}
