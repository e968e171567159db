/*
 * Stores and reads authentication tokens, kept one per user and device pair. AddAuthToken
 * overwrites the token for an existing pair or inserts a new row. GetAuthToken reads the pair back
 * as a fresh DTO and returns null when the read fails.
 */
using ValtaTo.DataTransferObjects;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValtaTo.DataLayer
{
    public class AuthTokenDAL : BaseDAL
    {
        /// <summary>
        /// Creates the AuthToken table, one token per user and device, if needed.
        /// </summary>
        public static void Initialize()
        {
            SchemaInitDAL.check_create_table("AuthToken", @"CREATE TABLE [dbo].[AuthToken](
	                [Id] [int] IDENTITY(1,1) NOT NULL PRIMARY KEY,
	                [UserId] [int] NOT NULL,
	                [DeviceId] [int] NOT NULL,
	                [AuthToken] [nvarchar](4000) NOT NULL
                ) ON [PRIMARY]");
        }

        public static int AddAuthToken(DTO_AuthToken authToken)
        {
            // The UPDATE runs first, and the INSERT runs only when @@ROWCOUNT shows no row
            // matched, so repeated calls for the same user and device replace the token instead of
            // adding rows.
            string query = @"UPDATE AuthToken SET AuthToken=@AuthToken WHERE UserId=@UserId AND DeviceId=@DeviceId

                        IF @@ROWCOUNT = 0
                        INSERT INTO AuthToken (UserId, DeviceId, AuthToken) VALUES (@UserId, @DeviceId, @AuthToken)";

            var sqlParams = new Dictionary<string, object?>()
            {
                { "UserId", authToken.UserId },
                { "DeviceId", authToken.DeviceId },
                { "AuthToken", authToken.AuthTokenString },
            };
            int resultId = ExecuteAndReturnIdentity(query, sqlParams);

            return resultId;
        }
        public static DTO_AuthToken? GetAuthToken(int userId, int deviceId)
        {
            try
            {
                string query = @" SELECT * FROM AuthToken WHERE UserId=@UserId AND DeviceId=@DeviceId";

                var sqlParams = new Dictionary<string, object?>()
            {
                { "UserId", userId},
                { "DeviceId", deviceId },
            };

                // With no matching row, result is null and reading result.Id throws. The catch
                // below then returns null, so a missing token and a database error both give null.
                DTO_AuthToken? result = Query<DTO_AuthToken>(query, sqlParams).FirstOrDefault();

                DTO_AuthToken retValue = new DTO_AuthToken()
                {
                    Id = result.Id,
                    UserId = result.UserId,
                    DeviceId = result.DeviceId,
                    AuthTokenString = result.AuthTokenString
                };

                return retValue;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
