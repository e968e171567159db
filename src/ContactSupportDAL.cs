/*
 * Stores contact-support requests. Initialize delegates table setup to SchemaInitDAL, and
 * AddContactSupport inserts one row and returns its identity from the SELECT scope_identity() in
 * the same batch.
 */
using ValtaTo.DataTransferObjects;
using System.Collections.Generic;

namespace ValtaTo.DataLayer
{
    public class ContactSupportDAL : BaseDAL
    {
        public static void Initialize()
        {
            SchemaInitDAL.Initialize_SchemaContactSupport();
        }

        public int AddContactSupport(DTO_ContactSupport cst)
        {
            string query = @"INSERT INTO ContactSupport (CreatedOn, FullName, EmailAddress, PhoneNumber, Organization, Message) 
						VALUES (@CreatedOn, @FullName, @EmailAddress, @PhoneNumber, @Organization, @Message); SELECT CAST(scope_identity() AS INT)";

            // CreatedOn is taken from the DTO rather than the clock, so callers must set it.
            Dictionary<string, object> parms = new Dictionary<string, object>
            {
              { "CreatedOn", cst.CreatedOn },
              { "FullName", cst.FullName },
              { "EmailAddress", cst.EmailAddress },
              { "PhoneNumber", cst.PhoneNumber },
              { "Organization", cst.Organization },
              { "Message", cst.Message },
            };

            int id = ExecuteAndReturnIdentity(query, parms);
            return id;
        }
    }
}
