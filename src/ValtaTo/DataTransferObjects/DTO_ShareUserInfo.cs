using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A user a workspace is shared with (or can be shared with), with how and by whom it was shared.
    /// </summary>
    public class DTO_ShareUserInfo
    {
        public int UserId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string EmailAddress { get; set; }
        public int sharedbyint { get; set; }
        public string ShareType { get; set; }
        public int DashBoardId { get; set; }
        public string rgborname_color { get; set; }
    }
}
