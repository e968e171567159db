using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// An approved user that can be chosen as a proxy, with the name of the user's role.
    /// </summary>
    public class DTO_ProxyUser
    {
        public int id { get; set; }
        public string firstName { get; set; }
        public string lastName { get; set; }
        public string email { get; set; }
        public string role { get; set; }
    }
}
