using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// One user's row of UserPreferences; the Id column holds the user's id and fills UserId.
    /// The flags are 'Y' or 'N'.
    /// </summary>
    public class DTO_UserPreference
    {
        public int UserId { get; set; }
        public int Id { get { return UserId; } set { UserId = value; } }
        public string ShowFirstTimeHelpWorkspace { get; set; } = "Y";
        public int CurrentDashBoardId { get; set; }
        public int TempVUNumber { get; set; }
        public string EmailSummaryReport { get; set; } = "N";
        public string EmailNewNotes { get; set; } = "N";
        public string EmailNewDictValues { get; set; } = "N";
        public string EmailListenerActivity { get; set; } = "N";
        public string MostRecentSiteCode { get; set; }
        public string UserFavWorkspace { get; set; }
        public bool DeveloperMode { get; set; }
    }
}
