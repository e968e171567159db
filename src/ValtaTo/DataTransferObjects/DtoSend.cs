using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A download token request: the customer guid and the caller's IP address.
    /// </summary>
    public class DtoSend
    {
        public string customerGuid { get; set; }
        public string ip { get; set; }
    }
}
