using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A password-reset token for a user; the Token column fills AppGUID. A userId of -1 means any user.
    /// </summary>
    public class DTO_UserPassDetails
    {
        public string AppGUID { get; set; }
        public int userId { get; set; }
    }
}
