/*
 * Stores help requests, their transaction log, and per-ticket watchers through BaseDAL's Query,
 * Execute and ExecuteAndReturnIdentity. AddHelpRequest must insert first, because the identity it
 * reads back keys both the creation log entry and every attachment comment it creates afterwards.
 * UpdateHelpRequest overwrites the editable fields and stamps ts_updated; when the status is 2 it
 * also records how long the request stayed open. Watchers are soft-deleted through DeletedOn and
 * restored when added again, so re-adding a watcher does not insert a duplicate row.
 */
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;

namespace ValtaTo.DataLayer;

public class HelpRequestDAL : BaseDAL
{
    public static string HelpRequestGuid { get; set; }
    
    /// <summary>
    /// Initialize the schemas necessary
    /// </summary>
    public static void Initialize()
    {
        // Delegates creation of the help-request tables to SchemaInitDAL.
        SchemaInitDAL.Initialize_HelpRequestSchema();
    }

    /// <summary>
    /// Add a new help request to the database
    /// </summary>
    /// <param name="hr"></param>
    /// <param name="uc"></param>
    /// <returns></returns>
    public static int AddHelpRequest(DTO_HelpRequest hr, DTO_User uc)
    {
        bool Help_Request_table_Exist = SchemaInitDAL.check_table_exist("HelpRequest");
        int NewId = -1;
        // The batch ends with SELECT CAST(scope_identity() AS INT), which lets
        // ExecuteAndReturnIdentity return the Id of the row just inserted in this scope.
        string sql = @"INSERT INTO HelpRequest ( fk_user, Subject, Description, ts_createdon, enum_nextaction, ts_updated, flag_deleted, fk_assignedto, enum_functionalarea, RequestGuid, enum_priority, 
                enum_typeofrequest) 
                VALUES ( @fk_user, @Subject, @Description, @ts_createdon, @enum_nextaction, @ts_updated, @flag_deleted, @fk_assignedto, @enum_functionalarea,
                @RequestGuid, @enum_priority, @enum_typeofrequest); SELECT CAST(scope_identity() AS INT)";
        // Both timestamps come from hr.CurrTime, so a new request starts with equal created and
        // updated times. flag_deleted is fixed at 0 and fk_assignedto at -1, whatever hr holds.
        Dictionary<string, object> param = new Dictionary<string, object>
            {
                { "fk_user", hr.CreatorId},
                { "Subject", hr.Subject},
                { "Description", hr.Description},
                { "ts_createdon", hr.CurrTime},
                { "enum_nextaction", hr.status },
                { "ts_updated", hr.CurrTime},
                { "flag_deleted", 0},
                { "fk_assignedto", -1},
                { "enum_functionalarea", hr.functionalArea},
                { "RequestGuid", hr.helpRequestGuid},
                { "enum_priority", hr.priority},
                { "enum_typeofrequest", hr.typeOfRequest}
            };

        // NewId must be known before logging and attachment creation, because both reference it.
        NewId = ExecuteAndReturnIdentity(sql, param);

        // INSERT initial log transaction into transaction log table
        DTO_HelpRequestTransactionLogItem logInformation = new DTO_HelpRequestTransactionLogItem(NewId, hr.CreatorId, "created a help Request", null, null, null, null);

        // The creation log entry is written before any attachment comments, so the log starts with
        // the creation action.
        LogTransaction(logInformation);

        string[] attachmentGuids = hr.attachmentGuids;
        string[] attachmentNotes = hr.attachmentNotes;
        // A null or empty attachmentGuids skips the loop, and the request is created with no
        // attachment comments.
        if(attachmentGuids != null)
        {
            if(attachmentGuids.Length > 0)
            {
                for(int i = 0; i < attachmentGuids.Length; i++)
                {
                    DTO_HelpComment comment = new DTO_HelpComment();
                    comment.NoteGuid = attachmentGuids[i];
                    comment.HelpRequestId = NewId;
                    comment.UserId = hr.CreatorId;
                    // attachmentNotes is indexed with the same i as attachmentGuids. When it is
                    // non-null it must hold at least as many entries as attachmentGuids. When it
                    // is null, every attachment gets an empty note.
                    comment.Note = attachmentNotes != null ? attachmentNotes[i] : string.Empty;
                    comment.Deleted = false;
                    comment.CreatedOn = DateTime.Now;
                    comment.LastUpdatedOn = DateTime.Now;
                    comment.noteType = Helper.NoteType.RequestAttachment;
                    // The abstraction object is looked up by the guid plus ".png", so each
                    // attachment must already be stored under that file name. Its Id is read
                    // directly from the returned object.
                    comment.ALObjectId = AbstractionDAL.ReadALObjectFromDBUsingFileName(comment.NoteGuid + ".png").Id;
                    var returnValue = HelpCommentDAL.CreateNewHelpRequestComment(comment, uc);
                }
            }
        }
        

        return NewId;
    }

    /// <summary>
    /// Get a singular help request from the id
    /// </summary>
    /// <param name="Id"></param>
    /// <returns></returns>
    public static DTO_HelpRequest GetSingularHelpRequest(int Id, DTO_User user)
    {
        // The implicit join to Users drops any request whose fk_user has no user row. Soft-deleted
        // requests are excluded. The aliases rename columns to the DTO property names that Query
        // maps into.
        string sql = @"SELECT S.Id as Id, S.RequestGuid as helpRequestGuid, S.fk_user as CreatorId, S.flag_deleted, S.Subject as Subject,S.Description as Description,
                            S.enum_nextaction as status, S.enum_functionalarea as functionalArea, S.enum_priority as priority, S.enum_typeofrequest as typeOfRequest,S.ts_createdon as createdOn, S.ts_updated as lastUpdatedOn, fk_assignedto as assignedTo,
                                U.EmailAddress, U.FirstName as FirstName, U.LastName as LastName, S.ts_estimatedcompletion as estimatedCompletion, S.ts_estimatedhours as estimatedHours, S.percentage_completion as percentage_completion, S.ts_actualcompletion as actualCompletionDate, S.ts_actualhours as actual_hours  FROM HelpRequest S,Users U WHERE S.fk_user = U.Id AND S.flag_deleted = 0 AND S.Id = @Id ORDER BY S.ts_createdon ";

        Dictionary<string, object> param = new Dictionary<string, object>();
        param["Id"] = Id;

        List<DTO_HelpRequest> hr = Query<DTO_HelpRequest>(sql, param);
        // Returns null when no live request has this Id; otherwise it returns the first row.
        return hr.Count > 0 ? hr[0] : null;
    }

    /// <summary>
    /// Update the help request new information
    /// </summary>
    /// <param name="hr"></param>
    /// <param name="uc"></param>
    /// <returns></returns>
    public static bool UpdateHelpRequest(DTO_HelpRequest hr, DTO_User uc)
    {
        string sql = "";
        // Each listed field is overwritten from hr, including null values, so the caller must pass
        // the full current state, not only the changed fields.
        sql = @"UPDATE [HelpRequest]
                        SET Subject=@Subject, Description=@Description,  enum_functionalarea=@enum_functionalarea, 
                            enum_typeofrequest=@enum_typeofrequest, enum_priority=@enum_priority,enum_nextaction = @enum_nextaction, 
                            ts_estimatedhours= @ts_estimatedhours, ts_estimatedcompletion= @ts_estimatedcompletion, percentage_completion= @percentage_completion, 
                            ts_actualcompletion= @actualCompletionDate, fk_assignedto= @assignedTo, ts_actualhours=@actual_hours, ";
        
        // Status 2 adds the open duration in seconds, measured from ts_createdon to the database's
        // getdate(). For example, a request created at 10:00:00 and saved at 10:05:00 gets 300.
        // Each later save with status 2 recomputes the value.
        if(hr.status == 2)
        {
            // The trailing comma is required because the ts_updated assignment is appended after
            // this fragment.
            sql += "dur_create_close = datediff(second,ts_createdon,getdate()) ,";
        }

        // ts_updated is the last assignment, so it has no trailing comma before WHERE.
        sql += "ts_updated=@ts_updated WHERE Id=@Id; ";
        // ts_updated uses the application clock (DateTime.Now), while dur_create_close uses the
        // database clock.
        Dictionary<string, object> param = new Dictionary<string, object>
            {
                { "Subject", hr.Subject },
                { "Description", hr.Description },
                { "enum_functionalarea", hr.functionalArea},
                { "enum_typeofrequest", hr.typeOfRequest},
                { "enum_priority", hr.priority},
                { "enum_nextaction", hr.status},
                { "ts_estimatedhours", hr.estimatedHours},
                { "ts_estimatedcompletion", hr.estimatedCompletion},
                { "percentage_completion", hr.percentage_completion},
                { "actualCompletionDate", hr.actualCompletionDate},
                { "assignedTo", hr.assignedTo},
                { "actual_hours", hr.actual_hours},
                { "ts_updated", DateTime.Now },
                { "Id", hr.Id }
            };

        int r = Execute(sql, param);
        // Returns true when at least one row changed and false when no HelpRequest has hr.Id.
        return r > 0 ? true : false;
    }

    /// <summary>
    /// Log the change here
    /// </summary>
    /// <param name="hrtransactionLogITem"></param>
    /// <returns></returns>
    public static void LogTransaction(DTO_HelpRequestTransactionLogItem hrtransactionLogITem)
    {
        string sql = @"INSERT INTO HelpRequestTransactionLog (RequestId, fk_user, Action, Date, NoteId, field, oldData, newData)
                VALUES (@RequestId, @fk_user, @Action, @Date,@NoteId, @field, @oldData, @newData)";
        // Date is taken from DateTime.Now at the moment of writing, not from the log item. NoteId,
        // field, oldData and newData may be null, as the creation entry passes them.
        Dictionary<string, object> param = new Dictionary<string, object>
            {
                { "RequestId", hrtransactionLogITem.RequestId },
                { "NoteId", hrtransactionLogITem.NoteId },
                { "fk_user", hrtransactionLogITem.fk_user },
                { "Action", hrtransactionLogITem.Action },
                { "field", hrtransactionLogITem.field },
                { "oldData", hrtransactionLogITem.oldData },
                { "newData", hrtransactionLogITem.newData },
                { "Date", DateTime.Now }
            };

        Execute(sql, param);
    }

    /// <summary>
    /// Will add the specified userid to the watcher ID on help ticket watchers table for the specified helprerquest ID
    /// Returns system generated id if add was succesful
    /// </summary>
    /// <param name="helpRequestId"></param>
    /// <param name="userId"></param>
    /// <returns></returns>
    public static int addHelpRequestWatcher(int helpRequestId, int userId)
    {
        int key = -1;
        // Reads any existing watcher row, active or soft-deleted, so an existing pair is reused
        // instead of inserted again.
        string sql = @"SELECT * FROM AFH_Ticket_Watchers atw WHERE AFH_TicketId = @helpRequestId AND userId = @userId";

        Dictionary<string, object> param = new Dictionary<string, object>()
        {
            { "helpRequestId", helpRequestId },
            { "userId", userId}
        };

        List< DTO_AFHTicketWatcher > userWatchingHelpRequest = Query<DTO_AFHTicketWatcher>(sql,param);

        // if watcher already exists and is deleted, undelete it, if watcher already exists and NOT deleted, do nothing, if watcher does NOT exit, add it to the database.
        if (userWatchingHelpRequest.Count > 0)
        {
            // A soft-deleted watcher is restored by clearing DeletedOn. An active watcher is left
            // unchanged.
            if (userWatchingHelpRequest[0].DeletedOn.HasValue)
            {
                sql = @"UPDATE AFH_Ticket_Watchers SET DeletedOn = NULL WHERE AFH_TicketId = @helpRequestId AND userId = @userId";

                Dictionary<string, object> param1 = new Dictionary<string, object>()
                {
                    { "helpRequestId", helpRequestId },
                    { "userId", userId}
                };

                Execute(sql, param1);
            }
            // For an existing pair, the key of the first matching row is returned, whether or not
            // it was just restored.
            key = userWatchingHelpRequest[0]._key;
        }
        else
        {
            sql = @"INSERT INTO AFH_Ticket_Watchers (AFH_TicketId, userId) VALUES (@helpRequestId, @userId)";

            Dictionary<string, object> param2 = new Dictionary<string, object>()
            {
                { "helpRequestId", helpRequestId },
                { "userId", userId}
            };

            // Only a new pair inserts a row, and the returned key is that row's new identity.
            key = ExecuteAndReturnIdentity(sql, param2);
        }

        return key;
    }

    /// <summary>
    /// Will delete the specified user from the help request watcher list for the helprequest Id
    /// Returns true when delete is successful
    /// </summary>
    /// <param name="helpRequestId"></param>
    /// <param name="userId"></param>
    /// <returns></returns>
    public static bool deleteHelpRequestWatcher(int helpRequestId, int userId)
    {
        // Soft delete: every matching row gets the current database time in DeletedOn, so
        // addHelpRequestWatcher can restore it later.
        string sql = @"UPDATE AFH_Ticket_Watchers SET DeletedOn = GETDATE() WHERE AFH_TicketId = @helpRequestId AND userId = @userId";

        Dictionary<string, object> param = new Dictionary<string, object>()
        {
            { "helpRequestId", helpRequestId },
            { "userId", userId}
        };

        Execute(sql, param);

        // Returns true even when no watcher row matched, so the result does not confirm that
        // anything was deleted.
        return true;
    }

    /// <summary>
    /// Gets all the watching users for the specified help request
    /// </summary>
    /// <param name="helpRequestId"></param>
    /// <returns></returns>
    public static List<int> getWatchingUsers(int helpRequestId)
    {
        List<int> users = new List<int>();
        // Only active watchers, those with DeletedOn null, are returned.
        string sql = @"SELECT * FROM AFH_Ticket_Watchers atw WHERE AFH_TicketId = @helpRequestId and DeletedOn is null";

        Dictionary<string, object> param = new Dictionary<string, object>();
        param["helpRequestId"] = helpRequestId;

        List<DTO_AFHTicketWatcher> userWatchingHelpRequest = new List<DTO_AFHTicketWatcher>();

        userWatchingHelpRequest = Query<DTO_AFHTicketWatcher>(sql, param);

        // just want to add user IDs to users list
        foreach (DTO_AFHTicketWatcher watcher in userWatchingHelpRequest)
        {
            // Only the user ids are kept, with one entry per active watcher row.
            users.Add(watcher.userId);
        }

        return users;
    }

}
