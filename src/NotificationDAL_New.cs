/*
 * Moves notifications through SQL tables, with each method sending one parameterised statement
 * through the inherited Query and Execute helpers. Queued rows in New_Notifications and
 * KMI_Notification start with Processed false and are read back by GetUnprocessedNotifications
 * until a Mark...Processed call sets the flag. Per-user rows in NotificationInstance are written
 * by CreateNotificationInstance and carry two flags that other methods flip. GetNotifications sets
 * DeliveredToUser to 1 after reading, and MarkNoficationSent sets IncludeInEmail to 'N', which
 * takes rows out of the set loadNotificationList groups for email. The remaining methods resolve
 * recipients from snapshots, sites and forms, and purge old instances.
 */
using System;
using System.Collections.Generic;
using ValtaTo.DataTransferObjects;
using System.Linq;
using ValtaTo.Utilities;
using Newtonsoft.Json;
using System.Collections.Concurrent;
using Microsoft.EntityFrameworkCore;
using Microsoft.Data.SqlClient;

namespace ValtaTo.DataLayer
{
    public class NotificationDAL_New : BaseDAL
    {

        /// <summary>
        /// Runs four SchemaInitDAL steps in a fixed sequence with no error handling, so a failing
        /// step raises its exception and the steps after it do not run.
        /// </summary>
        public static void Initialize()
        {
            SchemaInitDAL.Initialize_NotificationsSchema();
            SchemaInitDAL.CreateKMINotificationTable();
            SchemaInitDAL.Initialize_subproc_dimensionalize();
            SchemaInitDAL.CreateNotificationObjectType();
        }

        /// <summary>
        /// Returns the distinct ids of approved users with UserTypeId below 4 who are linked to the
        /// snapshot's visual unit and also hold a dashboard that contains that visual unit. A user
        /// linked to the visual unit but without such a dashboard is left out, and an unknown
        /// snapshot id gives an empty list.
        /// </summary>
        public List<int> GetUsersfromSnapshotId(int snapshotId)
        {

            string query = @"SELECT DISTINCT u.id as userId FROM Snapshots s
                            inner join VisualUnit vu on vu.Id = s.VisualUnitId
                            inner join UserVisualUnit uvu on uvu.VisualUnitId = vu.Id
                            inner join Users u on u.Id = uvu.UserId and u.UserTypeId < 4 and u.UserStatus = 'Approved'
                            inner join DashBoardDetail dbd on dbd.VisualUnitId = vu.id
                            inner join UserDashBoard udb on udb.UserId = uvu.UserId and udb.DashBoardId = dbd.DashBoardId
                            WHERE s.Id = @snapshotId";



                Dictionary<string, Object> parms = new Dictionary<string, Object>() { { "snapshotId", snapshotId } };
                var users = Query<int>(query, parms);

            return users;
        }


        /// <summary>
        /// Uses the same joins as GetUsersfromSnapshotId, so a name comes back only when at least
        /// one qualifying user exists for the snapshot. The id is sent in its string form, which
        /// SQL Server converts when comparing it with s.Id.
        /// </summary>
        public string GetReportNamefromSnapshotId(int snapshotId)
        {

            string query = @"SELECT DISTINCT vu.Name as VisualUnitName FROM Snapshots s
                            inner join VisualUnit vu on vu.Id = s.VisualUnitId
                            inner join UserVisualUnit uvu on uvu.VisualUnitId = vu.Id
                            inner join Users u on u.Id = uvu.UserId and u.UserTypeId < 4 and u.UserStatus = 'Approved'
                            inner join DashBoardDetail dbd on dbd.VisualUnitId = vu.id
                            inner join UserDashBoard udb on udb.UserId = uvu.UserId and udb.DashBoardId = dbd.DashBoardId
                            WHERE s.Id = @snapshotId";



            Dictionary<string, Object> parms = new Dictionary<string, Object>() { { "snapshotId", snapshotId.ToString() } };
            var reportNames = Query<string>(query, parms);


            // Returns the first name the query yields, or null when no row matches.
            return reportNames.Count()>0? reportNames[0]:null;
        }



        /// <summary>
        /// Finds the form_notification row whose Id is objid and takes its fk_ObjectLocator. It
        /// then selects every form_notification row with that locator whose metadataId is the id of
        /// the 'Upload File' form field, joins these to z_dim_notification through ETLOutputKey =
        /// keyValue, and returns the first FriendlyName, or null when nothing matches.
        /// </summary>
        public string GetSendNotificationAttachmentObj(int objid)
        {
            // The subquery is fixed text spliced into the statement, while objid still travels as
            // the @ObjectId parameter.
            string uploadFilemetaid = "(select fk_MetaDataField from MetaDataFormsFields where FieldName = 'Upload File')";

            string query1 = @"select noti.FriendlyName from z_dim_notification noti
                            join form_notification fn on noti.ETLOutputKey = fn.keyValue
                            where fn.fk_ObjectLocator = (select fnn.fk_ObjectLocator from form_notification fnn where fnn.Id = @ObjectId) and 
                            fn.metadataId =" + uploadFilemetaid + ";";

            Dictionary<string, Object> parms = new Dictionary<string, Object>() { { "ObjectId", objid } };
            var friendlyNames = Query<string>(query1, parms);

            return friendlyNames.Count()==0?null:friendlyNames[0];
        }

        /// <summary>
        /// Worked example: with 12 undelivered rows the user gets the newest 50 rows whether
        /// delivered or not. With 80 undelivered rows they get all 80, newest first, and no rows
        /// that were already delivered.
        /// </summary>
        public List<DTO_NotificationInstance> GetNotifications(int userId)
        {
            List<DTO_NotificationInstance> notificationList = new List<DTO_NotificationInstance>();
            // The count and the choice between the two SELECTs happen on the server inside one
            // batch.
            String query = @"DECLARE @var1 int
                            SET @var1 = (SELECT COUNT(*) FROM NotificationInstance WHERE UserId=@UserId AND DeliveredToUser = 0)
                            IF @var1 < 50
                                SELECT TOP(50) * FROM NotificationInstance WHERE UserId=@UserId ORDER BY Id DESC
                            ELSE
                                SELECT * FROM NotificationInstance WHERE UserId=@UserId AND DeliveredToUser = 0 ORDER BY Id DESC
                            ";

            Dictionary<string, Object> parms = new Dictionary<string, Object>() { { "UserId", userId } };
            var nL = Query<DTO_NotificationInstance>(query, parms);
            notificationList.AddRange(nL);


            // Runs only after the read, so the returned list still shows each row's
            // DeliveredToUser value from before this call. Afterwards every row of the user is
            // marked delivered, including rows older than the 50 returned, and
            // GetNewNotificationCount gives 0 until new instances are written.
            query = @"UPDATE NotificationInstance SET 
							    DeliveredToUser = 1 
							    WHERE UserId = @UserId";

           
            Execute(query, parms);

            return notificationList;
        }

        /// <summary>
        /// Counts the user's NotificationInstance rows still at DeliveredToUser = 0, which are the
        /// rows the next GetNotifications call flags as delivered.
        /// </summary>
        public int GetNewNotificationCount(int userId)
        {
            int messageCount = 0;
            string query = String.Empty;

            query = "SELECT COUNT(*) FROM NotificationInstance WHERE UserId=@UserId AND DeliveredToUser = 0";
            Dictionary<string, Object> parms = new Dictionary<string, Object>() { { "UserId", userId } };

            messageCount = ExecuteAndReturnIdentity(query, parms);
            return messageCount;
        }

        #region DTO_NewNotification


        /// <summary>
        /// Reads New_Notifications rows whose Processed is not 1, newest CreatedOn first. Under SQL
        /// comparison rules, a row with Processed NULL also fails the != 1 test and is not
        /// returned. _key and ObjectId are cast to int to fill the DTO's Id and ObjectId, and
        /// MarkNotificationProcessed later matches that Id against _key.
        /// </summary>
        public static List<DTO_NewNotification> GetUnprocessedNotifications()
        {
            List<DTO_NewNotification> unProcessedNotificationList = new List<DTO_NewNotification>();
            try
            {
                string query = @"Select CAST([_key] AS int) AS Id ,[Processed],CAST([ObjectId] AS int) AS ObjectId, [ObjectType],[Action],[IssuerId],[IssuerType],[RecipientId],[RecipientType],[CreatedOn],[ExpiredBy],[Message],[IncludeInEmail],[EmailAddress],[Subject]   from New_Notifications nf 
                                          where nf.Processed != 1
                                          order by nf.CreatedOn desc";

                unProcessedNotificationList = Query<DTO_NewNotification>(query);
            }

            catch (Exception ex)
            {
                throw ex;
            }

            return unProcessedNotificationList;
        }


        /// <summary>
        /// Writes one per-user copy of a queued notification, always starting with DeliveredToUser
        /// and ReadByUser at 0 so that it counts for GetNewNotificationCount. Returns false when
        /// Execute yields 0 or when any exception is caught, and true otherwise.
        /// </summary>
        public bool CreateNotificationInstance(int userId, DTO_NewNotification notification)
        {
            try
            {
                string commandText = @"INSERT INTO [dbo].[NotificationInstance]
                               ([UserId]
                               ,[TargetText]
                               ,[Subject]
                               ,[DeliveredToUser]
                               ,[ReadByUser]
                               ,[CreatedOn]
                               ,[TemplateUsed]
                               ,[ExpiredBy]
                               ,[IncludeInEmail]
                              )
                             VALUES
                               (@UserId
                               ,@TargetText
                               ,@Subject
                               ,0
                               ,0
                               ,@CreatedOn
                               ,@TemplateUsed
                               ,@ExpiredBy
                               ,@IncludeInEmail)";

                var parms = new Dictionary<string, object>();
                parms.Add("UserId", userId);
                parms.Add("TargetText", notification.Message);
                parms.Add("Subject", notification.Subject);
                // A missing TemplateInfo is stored as TemplateUsed -1.
                parms.Add("TemplateUsed", notification.TemplateInfo == null ? -1 : notification.TemplateInfo.Id);
                parms.Add("ExpiredBy", notification.ExpiredBy);
                parms.Add("CreatedOn", notification.CreatedOn);
                parms.Add("IncludeInEmail", notification.IncludeInEmail);
                return (Execute(commandText, parms) == 0 ? false : true);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Flags a New_Notifications row as handled so GetUnprocessedNotifications no longer
        /// returns it. The DTO's Id is the _key value cast to int on read. Returns false on a 0
        /// result or on any exception.
        /// </summary>
        public static bool MarkNotificationProcessed(DTO_NewNotification notification)
        {
            try
            {
                string commandText = @"UPDATE New_Notifications SET 
							    Processed = 1 
							    WHERE _key = @_key ";

                var parms = new Dictionary<string, object>();
                parms.Add("_key", notification.Id);
                return (Execute(commandText, parms) == 0 ? false : true);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Same pattern for KMI_Notification, matched on its Id column, with false on a 0 result or
        /// on any exception.
        /// </summary>
        public static bool MarkKMINotificationProcessed(DTO_KMINotification notification)
        {
            try
            {
                string commandText = @"UPDATE KMI_Notification SET 
							    Processed = 1 
							    WHERE Id = @Id ";

                var parms = new Dictionary<string, object>();
                parms.Add("Id", notification.Id);
                return (Execute(commandText, parms) == 0 ? false : true);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Sets IncludeInEmail to 'N' on every NotificationInstance row of the user, which removes
        /// them all from the 'Y' filter in loadNotificationList.
        /// </summary>
        public static bool MarkNoficationSent(int userId)
        {
            try
            {
                string commandText = @"UPDATE NotificationInstance SET 
							    IncludeInEmail = 'N' 
							    WHERE UserId = @userId ";

                var parms = new Dictionary<string, object>();
                parms.Add("userId", userId);
                Execute(commandText, parms);
                return (Execute(commandText, parms) == 0 ? false : true);
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion

        #region Create
        /// <summary>
        /// Queues a notification in New_Notifications with Processed false, which is the state
        /// GetUnprocessedNotifications selects. The statement ends with a SELECT of
        /// scope_identity(), but the method is void, so no id reaches the caller.
        /// </summary>
        public void CreateNewNotification(DTO_NewNotification notification)
        {
            try
            {
                string commandText = @"INSERT INTO   New_Notifications  ";
                commandText += " (Processed, ObjectId, ObjectType, Action, IssuerId, IssuerType, RecipientId, RecipientType, CreatedOn, ExpiredBy, Message,Subject,IncludeInEmail) ";
                commandText += " VALUES ";
                commandText += " (@Processed, @ObjectId, @ObjectType, @Action, @IssuerId, @IssuerType, @RecipientId, @RecipientType, @CreatedOn, @ExpiredBy, @Message, @Subject, @IncludeInEmail) ";
                commandText += "SELECT CAST(scope_identity() AS INT)";

                var parms = new Dictionary<string, object>();
                parms.Add("Processed", false);
                parms.Add("ObjectId", notification.ObjectId);
                parms.Add("ObjectType", notification.ObjectType);
                parms.Add("Action", notification.Action);
                parms.Add("IssuerId", notification.IssuerId);
                parms.Add("IssuerType", notification.IssuerType);
                parms.Add("RecipientId", notification.RecipientId);
                parms.Add("RecipientType", notification.RecipientType);
                parms.Add("CreatedOn", notification.CreatedOn);
                parms.Add("ExpiredBy", notification.ExpiredBy);
                parms.Add("Message", notification.Message);
                parms.Add("Subject", notification.Subject);
                parms.Add("IncludeInEmail", notification.IncludeInEmail);

                Execute(commandText, parms);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Queues a KMI_Notification row holding the rubric, visual unit, range type and the
        /// current, low and high values. Processed stays false until MarkKMINotificationProcessed
        /// sets it.
        /// </summary>
        public void CreateKMINotification(DTO_KMINotification notification)
        {

            try
            {
                string commandText = @"INSERT INTO   KMI_Notification  ";
                commandText += " (UserId, RubricId, VisualUnitId, RangeType,CurrentValue,LowValue,HighValue,Processed, CreatedOn, ExpiredBy, Message) ";
                commandText += " VALUES ";
                commandText += " (@UserId, @RubricId, @VisualUnitId, @RangeType,@CurrentValue,@LowValue, @HighValue, @Processed,  @CreatedOn, @ExpiredBy,@Message) ";
                commandText += "SELECT CAST(scope_identity() AS INT)";

                var parms = new Dictionary<string, object>();
                parms.Add("UserId", notification.UserId);
                parms.Add("RubricId", notification.RubricId);
                parms.Add("VisualUnitId", notification.VisualUnitId);
                parms.Add("RangeType", notification.RangeType);
                parms.Add("CurrentValue", notification.CurrentValue);
                parms.Add("LowValue", notification.LowValue);
                parms.Add("HighValue", notification.HighValue);
                parms.Add("Processed", false);
                parms.Add("CreatedOn", notification.CreatedOn);
                parms.Add("ExpiredBy", notification.ExpiredBy);
                parms.Add("Message", notification.Message);


                ExecuteAndReturnIdentity(commandText, parms);

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion


        #region Maintenance
        /// <summary>
        /// Deletes delivered rows once ExpiredBy has passed, and undelivered rows once they are
        /// more than 90 days old, whatever their ExpiredBy. Example: an undelivered row created 91
        /// days ago is deleted, and a delivered row whose ExpiredBy is tomorrow is kept.
        /// </summary>
        public static void DeleteExpiredNotificationInstances()
        {
            try
            {
                // getdate() reads the database server's clock, so both cut-offs follow server
                // time.
                string query = @"DELETE FROM NotificationInstance
                             WHERE (
                            ( DeliveredToUser = 1  AND ExpiredBy < getdate() ) 
  							OR 
  							( DeliveredToUser = 0  AND CreatedOn < DATEADD(day, -90, getdate()))
  							)";
                Execute(query);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Merges recent email-flagged notifications into the caller's dictionary, keyed by user
        /// id, and extends entries already present from earlier calls instead of replacing them.
        /// For each user, Message collects every text in query order. Subject ends as the last
        /// non-empty subject seen, so a later row with an empty subject leaves an earlier subject
        /// in place.
        /// </summary>
        public static void loadNotificationList(ref ConcurrentDictionary<int, DTO_NotificationList> notificationList)
        {
            try
            {
                //Get the email notifications of all users from the last two days from notificationInstance.
                string query = $@"Select UserId, NotificationInstance.TargetText as notificationText, NotificationInstance.Subject as notificationSubject from
                                NotificationInstance
								where IncludeInEmail = 'Y' AND
								DATEDIFF(DAY,  CreatedOn, GETDATE()) < 2";
                // The DATEDIFF(DAY, ...) filter counts calendar-day boundaries, so "< 2" keeps
                // rows from today and yesterday only. A row created at 23:59 two days ago gives 2
                // and is excluded, while one created at 00:01 yesterday gives 1 and is kept.
                var notificationListfromDB = Query<DTO_NotificationInstance>(query);

                foreach (DTO_NotificationInstance oneNotification in notificationListfromDB)
                {
                    int userId = oneNotification.UserId;
                    string notificationText = oneNotification.TargetText;
                    string notificationSubject = oneNotification.Subject;

                    if (notificationList.ContainsKey(userId))
                    {
                        DTO_NotificationList notificationTextMessage = notificationList[userId];
                        notificationTextMessage.Message.Add(notificationText);

                        //Check to avoid overiding subject with null value.
                        if (!Helper.IsNullOrEmpty(notificationSubject))
                            notificationTextMessage.Subject = notificationSubject;

                        // Stores the updated entry back under the same user id.
                        notificationList[userId] = notificationTextMessage;
                    }
                    else
                    {
                        DTO_NotificationList notificationTextMessage = new DTO_NotificationList();
                        notificationTextMessage.Message = new List<String>();
                        notificationTextMessage.Message.Add(notificationText);

                        //Check to avoid overiding subject with null value.
                        if (!Helper.IsNullOrEmpty(notificationSubject))
                            notificationTextMessage.Subject = notificationSubject;

                        // TryAdd returns false and leaves the stored entry untouched if the key is
                        // already present by the time it runs.
                        notificationList.TryAdd(userId, notificationTextMessage);
                    }
                }

            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns the ids of approved users whose role is roleid and who have a UserAttributes row
        /// for metadata id locationmetadataid whose KeyValue points at the dim_SiteCode row with
        /// Code sitecode. There is no DISTINCT, so a user with several such attribute rows appears
        /// once per row.
        /// </summary>
        public List<int> GetUsersfromSite(string sitecode, int roleid,int locationmetadataid)
        {
            try
            {
                // All users role with roleid and with given Site code.
                string query = @"select u.Id 
                            from Users u
                            inner join Roles r on r.Id = u.RoleId
                            inner join UserAttributes ua on ua.UserId = u.Id
                            inner join dim_SiteCode dsc on dsc.Id = ua.KeyValue
                            where 
r.Id = @roleid and ua.MetaDataId = @locationmetadataid and dsc.Code = @sitecode and u.UserStatus='Approved'";



                // All three values go as SQL parameters, so sitecode never becomes part of the
                // statement text.
                Dictionary<string, Object> parms = new Dictionary<string, Object>() { { "sitecode", sitecode }, { "roleid", roleid }, { "locationmetadataid", locationmetadataid } };
                var userlist = Query<int>(query,parms);


                return userlist;
            }
            catch(Exception ex)
            {
                throw;
            }
        }
        #endregion
    }
}
