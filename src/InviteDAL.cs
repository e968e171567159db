/*
 * Keeps the invitations a user sends in the Invite table, queried by the inviting UserId and the
 * invitee's EmailAddress. SendInvite inserts a row with a freshly generated EmailGuid and both
 * timestamps set to now. ReInvite later updates Status and LastUpdatedOn on rows matched by
 * inviter and email, while UpdateInviteeStatus changes Status by email alone. GetInvitees lists a
 * user's rows, and GetInviteDetails checks whether a matching invite exists. Unlike
 * HelpCommentDAL, these are instance methods, each running one parameterized statement.
 */
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;

namespace ValtaTo.DataLayer
{
    public class InviteDAL : BaseDAL
    {

        /// <summary>
        /// This function retrieves all Invitee details
        /// </summary>
        /// <param name="userId">Signed in user Id</param>
        /// <returns>list of DTO_Invitee object</returns>
        public List<DTO_Invitee> GetInvitees(int userId)
        {
            // Returns every invite the user sent, in no set order; the row Id is not selected.
            string SQL = @"SELECT EmailAddress, EmailGuid, FirstName, LastName, Status, CreatedOn, LastUpdatedOn 
							FROM Invite WHERE UserId = @UserId ";

            Dictionary<string, object> param = new()
            {
                { "UserId", userId }
            };

            return Query<DTO_Invitee>(SQL, param);
        }

        /// <summary>
        /// This function sends the invite 
        /// </summary>
        /// <param name="userId">Signed in user Id</param>
        /// <param name="invite">Invitee object</param>
        /// <param name="status">Invitee Status</param>
        /// <returns>int</returns>
        public int SendInvite(int userId, InviteDetails invite, string status)
        {
            // The trailing SELECT of scope_identity() cast to int returns the new Invite row's id
            // from the same batch.
            string SQL = @"INSERT INTO Invite(UserId, EmailAddress, EmailGuid, FirstName, LastName, Status, CreatedOn, LastUpdatedOn) 
							VALUES (@UserId, @EmailAddress, @EmailGuid, @FirstName, @LastName, @Status, @CreatedOn, @LastUpdatedOn); SELECT CAST(scope_identity() AS INT)";

            Dictionary<String, Object> param = new()
            {
                { "UserId", userId },
                { "EmailAddress", invite.EmailAddress },
                { "EmailGuid", Guid.NewGuid().ToString() },
                { "FirstName", invite.FirstName },
                { "LastName", invite.LastName },
                { "Status", status },
                { "CreatedOn", DateTime.Now },
                { "LastUpdatedOn", DateTime.Now }
            };
            return ExecuteAndReturnIdentity(SQL, param);
        }

        /// <summary>
        /// This function sends re-invite
        /// </summary>
        /// <param name="userId">Signed in user Id</param>
        /// <param name="invite">Invitee Object</param>
        /// <param name="status">Invitee Status</param>
        /// <returns>int</returns>
        public int ReInvite(int userId, InviteDetails invite, string status)
        {
            // Only Status and LastUpdatedOn change, so EmailGuid and CreatedOn keep their values
            // from SendInvite; every row for this inviter and address is updated.
            string SQL = @"UPDATE Invite SET 
							Status = @Status, 
							LastUpdatedOn = @LastUpdatedOn 
                            WHERE EmailAddress = @EmailAddress 
							AND UserId = @UserId; ";

            Dictionary<String, Object> param = new()
            {
                { "UserId", userId },
                { "EmailAddress", invite.EmailAddress },
                { "Status", status },
                { "LastUpdatedOn", DateTime.Now }
            };

            return Execute(SQL, param);
        }


        /// <summary>
        /// This function updates Invitee status
        /// </summary>
        /// <param name="emailAddress">Invitee email</param>
        /// <param name="inviteeStatus">Invitee status</param>
        /// <returns>int</returns>
        public int UpdateInviteeStatus(string emailAddress, string inviteeStatus)
        {
            // Matches on email alone, so invites from every inviter to that address get the new
            // status, and LastUpdatedOn is left as it was.
            string SQL = @"UPDATE Invite SET 
							Status = @Status
                            WHERE EmailAddress = @EmailAddress ";

            Dictionary<String, Object> param = new()
            {
                { "Status", inviteeStatus },
                { "EmailAddress", emailAddress }
            };

            return Execute(SQL, param);
        }

        public int GetInviteDetails(int userId, InviteDetails invite)
        {
            Dictionary<string, object> param = new()
            {
                { "EmailAddress", invite.EmailAddress },
                { "SignedInUserId", userId },
                { "firstname", invite.FirstName},
                { "LastName", invite.LastName }
            };
            // The WHERE clause pins UserId to the signed-in user, so the result is either that
            // user's id or 0. For userId 42 and a matching invite it returns 42; with no match,
            // FirstOrDefault gives 0.
            string SQL = @"select  UserId from Invite where EmailAddress=@EmailAddress and
                        UserId=@SignedInUserId and FirstName=@firstname and LastName=@lastName;";
            return Query<int>(SQL, param).FirstOrDefault();     
        }
    }
}
