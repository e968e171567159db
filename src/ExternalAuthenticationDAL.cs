/*
 * Reads the OpenID single sign-on provider settings whose Available flag is 1 from the
 * OpenIDSSOConfig table and returns each row as a DTO_OpenIDProvider through the Query helper.
 * Initialize hands schema setup for these settings to SchemaInitDAL.
 */
using ValtaTo.DataTransferObjects;
using System.Collections.Generic;

namespace ValtaTo.DataLayer
{
    public class ExternalAuthenticationDAL : BaseDAL
    {
        public static void Initialize()
        {
            SchemaInitDAL.Initialize_OpenIDSSOSchema();
        }

        public static List<DTO_OpenIDProvider> GetOpenIDProviders()
        {
            string strSQL = @"SELECT [_key]
                      ,[OpenIdLoginURL]
                      ,[OpenIdScope]
                      ,[OpenIdClientId]
                      ,[OpenIdClientSecret]
                      ,[OpenIdRedirectURL]
                      ,[OpenIdProfileURL]
                      ,[OpenIdTokenURL]
                      ,[OpenIDProvider]
                      ,[OpenIDISS] FROM [OpenIDSSOConfig] 
			                WHERE Available = 1";

            // The query takes no parameters, so an empty dictionary is passed.
            var dicParams = new Dictionary<string, object>();
            return Query<DTO_OpenIDProvider>(strSQL, dicParams);
        }
    }
}
