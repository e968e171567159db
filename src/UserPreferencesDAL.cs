/*
 * Reads and writes one row per user in the UserPreferences table, keyed by the user id held in its
 * Id column. Inserts copy every preference column from a DTO, while single-column reads and
 * updates build the column name from a UserPreference enum value and pass the id and value as
 * parameters. GetUserPreferenceObject inserts a default row when none exists, so later
 * SetUserPreference calls for that user find a row to update.
 */
using ValtaTo.DataTransferObjects;
using static ValtaTo.Utilities.Helper;


namespace ValtaTo.DataLayer
{
    public class UserPreferencesDAL : BaseDAL
    {

        #region Constructor and Destructor

        public UserPreferencesDAL() { }

        public static int CreateNewUserPreference(DTO_UserPreference pref)
        {

            // The DTO's UserId fills the Id column and every other column takes the field of the
            // same name, so adding a column means changing both the SQL text and the dictionary.
            string sql = @"INSERT INTO UserPreferences (Id, ShowFirstTimeHelpWorkspace, CurrentDashBoardId, TempVUNumber, 
						EmailSummaryReport, EmailNewNotes, EmailNewDictValues, EmailListenerActivity, DeveloperMode) 
						VALUES (@UserId, @ShowFirstTimeHelpWorkspace, @CurrentDashBoardId, @TempVUNumber, 
						@EmailSummaryReport, @EmailNewNotes, @EmailNewDictValues, @EmailListenerActivity, @DeveloperMode)";

            Dictionary<string, object> dict = new Dictionary<string, object>
            {
                { "UserId", pref.UserId },
                { "ShowFirstTimeHelpWorkspace", pref.ShowFirstTimeHelpWorkspace },
                { "CurrentDashBoardId", pref.CurrentDashBoardId },
                { "TempVUNumber", pref.TempVUNumber },
                { "EmailSummaryReport", pref.EmailSummaryReport },
                { "EmailNewNotes", pref.EmailNewNotes },
                { "EmailNewDictValues", pref.EmailNewDictValues },
                { "EmailListenerActivity", pref.EmailListenerActivity },
                { "DeveloperMode", pref.DeveloperMode },
            };

            return BaseDAL.Execute(sql, dict);
        }

        /// <summary>
        /// Touches no row if the user has none yet, because this method never inserts.
        /// </summary>
        public static int SetUserPreference<T>(int userid, UserPreference preferenceName, T preferenceValue)
        {
            int returnValue = 0;
         
            // The column name is the enum member's ToString text, so each UserPreference member
            // must match a column name exactly; only the value and the id are parameters.
            string updateSql = "UPDATE UserPreferences SET " + preferenceName.ToString() + " = @PreferenceValue " +
                                " WHERE Id = @Id ";
            
            var updateDict = new Dictionary<string, object>
            {
                { "Id", userid},
                { "PreferenceValue", preferenceValue },
            };
            returnValue= BaseDAL.Execute(updateSql, updateDict);
            
            return returnValue;
        }

        public static DTO_UserPreference? GetUserPreferenceObject(int userid)
        {
            string sql = @"SELECT * FROM UserPreferences " +
                               " WHERE Id = @Id ";

            Dictionary<string, object> dict = new Dictionary<string, object>
            {
                { "Id", userid },
            };

            DTO_UserPreference? result = BaseDAL.Query<DTO_UserPreference>(sql, dict).FirstOrDefault();
            // With no stored row, a new DTO with only UserId set is inserted and returned, so this
            // method never returns null.
            if (result == null) 
            {
                result = new DTO_UserPreference();
                result.UserId = userid;
                int newPref = CreateNewUserPreference(result);
            }
            return result;
        }

        public static string? GetPreference(int userid, UserPreference preferenceName)
        {
            string? returnValue = null;
            string sql = @"SELECT " + preferenceName.ToString() + " FROM UserPreferences " +
                                " WHERE Id = @Id ";

            Dictionary<string, object> dict = new Dictionary<string, object>
            {
                { "Id", userid },
            };

            // Yields the first matching value as a string, or null when the user has no row.
            returnValue = BaseDAL.Query<string>(sql, dict).FirstOrDefault();
            return returnValue;
        }


        #endregion
    }
}
