/*
 * Supplies the data for email notifications. One method finds approved users who opted in to
 * email, another lists the visual units a user wants included in a mail, and a third clears a
 * user's session. All SQL runs through BaseDAL with named parameters. The notification type
 * constants choose which visual unit query is used.
 */
using System;
using System.Collections.Generic;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;

namespace ValtaTo.DataLayer
{
	public class EmailNotificationDAL : BaseDAL
	{
		public const string NotificationType_LoadStatus = "LOAD_STATUS";
		public const string NotificationType_Everything = "EVERYTHING";
		public const string NotificationType_AUTOQA = "AUTOQA";

		/// <summary>
		/// Returns approved users for whom at least one of EmailSummaryReport, EmailNewNotes or
		/// EmailNewDictValues is 'Y'. The list is ordered by user Id. EmailListenerActivity is read
		/// but is not used to pick users.
		/// </summary>
		public static List<DTO_EmailNotification> getUsersForNotifications()
		{
			string SQLString = @" SELECT distinct U.Id, U.FirstName, U.LastName, U.EmailAddress, U.ExternalUserEmail,U.ExternalUserId,
						UP.EmailSummaryReport, UP.EmailNewNotes, UP.EmailNewDictValues, UP.EmailListenerActivity
						FROM UserPreferences UP, Users U 
						WHERE UP.Id = U.Id
						AND U.UserStatus = 'Approved'
						AND (UP.EmailSummaryReport = 'Y' OR UP.EmailNewNotes = 'Y' OR UP.EmailNewDictValues = 'Y')
						ORDER by U.Id ";

			var map = new Dictionary<string, object>();
			return BaseDAL.Query<DTO_EmailNotification>(SQLString, map);

		}

		public List<DTO_VUNotification> getVUsForNotification(DTO_User userObject, string notificationType, string includeinemailtypes)
		{
			// The list holds only the SurgeonReport viewer type, so the joined string is that
			// single number, bound later as @viewerIncludeTypes.
			List<int> viewerTypes = new List<int>();
			viewerTypes.Add((int)HLViewerType.SurgeonReport);
			String includedViewerTypes = String.Join(",", viewerTypes);

			List<string> includeTypeParams = new List<string>();
			Dictionary<string, object> includeTypeValues = new Dictionary<string, object>();
			// Each comma-separated include type becomes its own named parameter, with spaces and
			// single quotes trimmed. For example, "'M', 'W'" yields IncludeType0=M and
			// IncludeType1=W and the clause IN (@IncludeType0,@IncludeType1). A null argument is
			// treated as empty text and still yields one parameter.
			foreach (string includeType in (includeinemailtypes ?? "").Split(','))
			{
				string paramName = "IncludeType" + includeTypeParams.Count;
				includeTypeParams.Add("@" + paramName);
				includeTypeValues[paramName] = includeType.Trim().Trim('\'');
			}

			string SQLString = "";
			List<DTO_VUNotification> dtos = null;
			try
			{
				// The AUTOQA query ignores the include type list and returns every qualifying
				// visual unit for the user, ordered by dashboard and then by position within it.
				if (notificationType == NotificationType_AUTOQA)
				{
					SQLString = @"SELECT VU.Id, DBD.DashBoardId, UDB.DisplayOrder,DBD.DisplayOrder as 'VUDisplayOrder', 
                                         case when UVU.IncludeInEmail = 'Y' then 'D' else UVU.IncludeInEmail end as IncludeInEmail,
                                         case when UVU.IncludeInEmail = 'M' then 1
                                              when UVU.IncludeInEmail = 'W' then 2
                                           when UVU.IncludeInEmail in ('Y','D') then 3
                                           end as BlockSequence
                                          FROM UserVisualUnit UVU, VisualUnit VU, DashBoardDetail DBD, UserDashBoard UDB
                                          WHERE UVU.VisualUnitId = VU.Id
                                          AND VU.Deleted = 'N'
                                          AND VU.Preview = 'N'
                                          AND UVU.UserId = @UserId
                                          AND UVU.UserId = UDB.UserId
                                          AND DBD.VisualUnitId = VU.Id
                                          AND UDB.DashBoardId = DBD.DashBoardId
                                          AND VU.ViewerType in (@viewerIncludeTypes)
                                          ORDER BY UDB.DisplayOrder ASC, DBD.DisplayOrder ASC, VU.LastUpdatedOn DESC ";
				}
				else
				{
					// IncludeInEmail 'Y' is reported as 'D'. BlockSequence puts 'M' first (1), 'W'
					// second (2) and 'Y' or 'D' last (3), and that sequence is the main sort key
					// here.
					SQLString = @"SELECT distinct  VU.Id, VU.Name, DBD.DisplayOrder,
                                                    case when UVU.IncludeInEmail = 'Y' then 'D' else UVU.IncludeInEmail end as IncludeInEmail,
                                               case 
	                                            when UVU.IncludeInEmail = 'M' then 1
	                                            when UVU.IncludeInEmail = 'W' then 2
	                                            when UVU.IncludeInEmail in ('Y','D') then 3
	                                            end as BlockSequence,
                                                VU.LastUpdatedOn 
	                                            FROM UserVisualUnit UVU, VisualUnit VU, DashBoardDetail DBD, UserDashBoard udb 
	                                            WHERE UVU.VisualUnitId = VU.Id
                                                AND DBD.VisualUnitId = VU.Id
                                                AND UVU.VisualUnitId = DBD.VisualUnitId
                                                AND UDB.DAshboardId = DBD.DAshboardId 
                                                AND UDB.UserId = UVU.UserId
	                                            AND UVU.IncludeInEmail in (" + String.Join(",", includeTypeParams) + @")
	                                            AND VU.Deleted = 'N' 
	                                            AND VU.Preview = 'N'
	                                            AND UVU.UserId = @UserId and UDB.USerId = @UserId 
                                                AND VU.ViewerType in (@viewerIncludeTypes)
	                                            ORDER BY BlockSequence, DBD.DisplayOrder ASC, VU.LastUpdatedOn DESC  ";
				}

				var map = new Dictionary<string, object>();
				map["UserId"] = userObject.Id;
				map["viewerIncludeTypes"] = includedViewerTypes;
				// Include type parameters are bound only for the non-AUTOQA query, because only
				// that query's text refers to them.
				if (notificationType != NotificationType_AUTOQA)
				{
					foreach (var includeTypeValue in includeTypeValues)
					{
						map[includeTypeValue.Key] = includeTypeValue.Value;
					}
				}

				dtos = BaseDAL.Query<DTO_VUNotification>(SQLString, map);
			}
			catch (Exception ex)
			{

				// The failing SQL text is logged before the exception is rethrown unchanged.
				TracerHelper.Error("Error in fetching VUs for Email Notification SQL-" + SQLString, "Platform", "getVUsForNotification");
				throw;
			}
			return dtos;
		}

		/// <summary>
		/// Clears SessionId only when the row matches the given session, the given user Id and
		/// Approved status. The return value is whatever BaseDAL.Execute reports for the update.
		/// </summary>
		public int ResetTempSession(int tempSignInUserId, string sessionId)
		{
			string SQLString = @"UPDATE Users SET 
							SessionId = NULL 
							WHERE SessionId = @SessionId 
							AND UserStatus = 'Approved'
							AND Id = @UserId ";

			var parameters = new Dictionary<string, Object>{
				{"SessionId",sessionId },
				{"UserId",tempSignInUserId }};
			return BaseDAL.Execute(SQLString, parameters);
		}
	}
}
