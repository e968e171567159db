using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// The caller of a token request: customer and listener guids and the IP address.
    /// </summary>
    public class DTO_HLClientInfo
    {
        public string CustomerGuid { get; set; }
        public string ListenerGuid { get; set; }
        public string IPAddress { get; set; }
    }
}
