using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace ValtaTo.DataLayer
{
    /// <summary>
    /// Named settings kept in the AppSettings table (Name, Value), read with a default for a
    /// missing name.
    /// </summary>
    public class AppSettingDAL : BaseDAL
    {
        private static ConcurrentDictionary<string, string> cache = new ConcurrentDictionary<string, string>();

        public static void Initialize()
        {
            SchemaInitDAL.check_create_table("AppSettings", @"CREATE TABLE [dbo].[AppSettings](
	                [Id] [int] IDENTITY(1,1) NOT NULL PRIMARY KEY,
	                [Name] [nvarchar](100) NOT NULL,
	                [Value] [nvarchar](max) NULL,
	                [DefaultValue] [nvarchar](max) NULL,
	                [Description] [nvarchar](max) NULL,
	                [IsRestricted] [bit] NOT NULL DEFAULT 0
                ) ON [PRIMARY]");

            // The metadata fields whose user attributes grant (include) or take away (exclude) a
            // security code; UserDAL reads them with these values as defaults, and its SQL needs
            // the rows.
            foreach (var setting in new Dictionary<string, string> { { "IncludeSecurityMetadata", "73" }, { "ExcludeSecurityMetadata", "74" } })
            {
                Execute(@"IF NOT EXISTS (SELECT 1 FROM AppSettings WHERE Name = @Name)
                        INSERT INTO AppSettings (Name, Value, DefaultValue) VALUES (@Name, @Value, @Value)",
                    new Dictionary<string, object> { { "Name", setting.Key }, { "Value", setting.Value } });
            }
        }

        /// <summary>
        /// The setting's value, or defaultValue when no row has that name. With useCache a value
        /// once read is kept for the life of the process.
        /// </summary>
        public static string AppSettingValue(string name, string defaultValue, bool useCache = true)
        {
            if (useCache && cache.TryGetValue(name, out string cached))
            {
                return cached;
            }
            string value = Query<string>("SELECT Value FROM AppSettings WHERE Name = @Name",
                new Dictionary<string, object> { { "Name", name } }).FirstOrDefault() ?? defaultValue;
            if (useCache)
            {
                cache[name] = value;
            }
            return value;
        }

        /// <summary>
        /// Stores the value under the name, adding the row when there is none.
        /// </summary>
        public static void CheckAndUpdateAppSetting(string name, string value)
        {
            Execute(@"IF EXISTS (SELECT 1 FROM AppSettings WHERE Name = @Name)
                        UPDATE AppSettings SET Value = @Value WHERE Name = @Name
                      ELSE
                        INSERT INTO AppSettings (Name, Value) VALUES (@Name, @Value)",
                new Dictionary<string, object> { { "Name", name }, { "Value", value } });
            cache[name] = value;
        }
    }
}
