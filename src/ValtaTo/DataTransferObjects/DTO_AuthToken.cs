using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A device's auth token for a user; the AuthToken column fills AuthTokenString.
    /// </summary>
    public class DTO_AuthToken
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public int DeviceId { get; set; }
        public string AuthTokenString { get; set; }
        public string AuthToken { get { return AuthTokenString; } set { AuthTokenString = value; } }
    }
}
