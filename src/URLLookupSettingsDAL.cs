/*
 * Looks up a stored URL by lookup key and context and returns a DTO holding the row's Id and URL
 * together with the two values it was found with.
 */
using System.Collections.Generic;
using ValtaTo.Utilities;
using ValtaTo.DataTransferObjects;
using System.Linq;

namespace ValtaTo.DataLayer
{
    public class URLLookupSettingsDAL : BaseDAL
    {
        public static void Initialize()
        {
            SchemaInitDAL.Initialize_URLLookupSettings();
        }

        public static DTO_URLLookupSetting getURL(string lookupKey, string lookupContext)
        {
            string sql = @"SELECT Id,URL FROM URLLookupSettings WHERE LookupKey=@lookupKey AND LookupContext=@lookupContext";
            Dictionary<string, object> parameters = new Dictionary<string, object>()
            {
                {"lookupKey", lookupKey},
                {"lookupContext", lookupContext}
            };

            // FirstOrDefault returns null when no row matches, and null is then returned as is.
            DTO_URLLookupSetting urlLookupSetting = Query<DTO_URLLookupSetting>(sql, parameters).FirstOrDefault();
            if (urlLookupSetting == null)
                return null;
            // The query selects only Id and URL, so the key and context are copied onto the result
            // from the arguments.
            urlLookupSetting.lookupKey = lookupKey;
            urlLookupSetting.lookupContext = lookupContext;
            return urlLookupSetting;
        }
    }
}
