/*
 * Records audit entries for content guide activity. Initialize delegates table setup to
 * SchemaInitDAL, and the static AddContentGuideAudit inserts one row and returns the identity read
 * back by scope_identity() in the same batch.
 */
using ValtaTo.DataTransferObjects;
using System.Collections.Generic;

namespace ValtaTo.DataLayer
{
    public class ContentGuideAuditDAL : BaseDAL
    {
        public static void Initialize()
        {
            SchemaInitDAL.Initialize_ContentGuideAuditSchema();
        }


        public static int AddContentGuideAudit(DTO_ContentGuideAudit audit)
        {
            string query = @"INSERT INTO ContentGuideAudit (UserId, SessionId, Source, AuditedOn, AuditType, AuditMessage) 
                            VALUES (@UserId, @SessionId, @Source, @AuditedOn, @AuditType, @AuditMessage); SELECT CAST(scope_identity() AS INT)";

            // A null SessionId is stored as the text "null" rather than a database NULL, so any
            // search for entries without a session has to look for that string.
            Dictionary<string, object> parms = new Dictionary<string, object>
            {
                { "UserId", audit.UserId},
                { "SessionId", audit.SessionId == null ? "null" :  audit.SessionId},
                { "Source", audit.Source},
                { "AuditedOn", audit.AuditedOn},
                { "AuditType", audit.AuditType},
                { "AuditMessage", audit.AuditMessage}
            };
            return ExecuteAndReturnIdentity(query, parms);

        }

    }
}
