using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// The person to invite: address and names.
    /// </summary>
    public class InviteDetails
    {
        public string EmailAddress { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }
}
