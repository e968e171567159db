using ValtaTo.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using static ValtaTo.Utilities.Helper;

// Does the host's part: reads the library's settings, calls the Initialize of each DAL class (each
// makes its tables), then runs a few jobs on values it makes and prints what came back.
string connectionName = Helper.GetNodeConfigurationAppSetting(AppSetting.FoundationsDatabaseConnectionString);
string database = new Microsoft.Data.SqlClient.SqlConnectionStringBuilder(BaseDAL.ConnectionString).InitialCatalog;
Console.WriteLine($"Connection string '{connectionName}', database {database}");
foreach (var failure in Host.Initialize(database))
{
    Console.WriteLine($"Initialize {failure.Key} failed: {failure.Value}");
}

int userId = 4242;
UserPreferencesDAL.GetUserPreferenceObject(userId);
UserPreferencesDAL.SetUserPreference(userId, UserPreference.UserFavWorkspace, "reports");
Console.WriteLine($"User {userId} favourite workspace: {UserPreferencesDAL.GetPreference(userId, UserPreference.UserFavWorkspace)}");

AuthTokenDAL.AddAuthToken(new DTO_AuthToken { UserId = userId, DeviceId = 7, AuthTokenString = "token-" + Guid.NewGuid().ToString("N") });
Console.WriteLine($"User {userId} device 7 auth token: {AuthTokenDAL.GetAuthToken(userId, 7)?.AuthTokenString}");

/// <summary>
/// The host's start: the Initialize of each DAL class, and the schema steps that the host runs
/// itself, in order. Gives the steps that failed, with their errors.
/// </summary>
public static class Host
{
    public static Dictionary<string, string> Initialize(string database)
    {
        var steps = new List<(string, Action)>
        {
            ("SchemaInitDAL metadata tables", () => SchemaInitDAL.Initialize_MetaDataAndSupportingTablesSchema()),
            ("SchemaInitDAL content guide", () => SchemaInitDAL.Initialize_ContentGuideSchema()),
            ("AppSettingDAL", () => AppSettingDAL.Initialize()),
            ("UserDAL", () => UserDAL.Initialize("")),
            ("MetaDataDAL", () => MetaDataDAL.Initialize("", database)),
            ("RoleDAL", () => RoleDAL.Initialize("")),
            ("FeatureSecurityDAL", () => FeatureSecurityDAL.Initialize("")),
            ("AuthTokenDAL", () => AuthTokenDAL.Initialize()),
            ("DeviceDAL", () => DeviceDAL.Initialize()),
            ("ExternalAuthenticationDAL", () => ExternalAuthenticationDAL.Initialize()),
            ("UserActivityDAL", () => { UserActivityDAL.Initialize_UserBrowserDetailsSchema(); UserActivityDAL.UpdateBrowserDetailsTWithAvailable(); }),
            ("AuditDAL", () => AuditDAL.Initialize()),
            ("MetadataDrillThruDAL", () => MetadataDrillThruDAL.Initialize()),
            ("MetadataDrillThruColumnDAL", () => MetadataDrillThruColumnDAL.Initialize()),
            ("AppDimensionDAL", () => AppDimensionDAL.Initialize(database)),
            ("DimensionDAL", () => { DimensionDAL.Initialize(""); }),
            ("UtilityDAL", () => UtilityDAL.Initialize(database)),
            ("BusinessParameterDAL", () => BusinessParameterDAL.Initialize(database)),
            ("OCVSettingsDAL", () => OCVSettingsDAL.Initialize(database)),
            ("VisualUnitDAL", () => VisualUnitDAL.Initialize("", database)),
            ("RubricDAL", () => RubricDAL.Initialize()),
            ("UserVisualUnitDAL", () => UserVisualUnitDAL.Initialize()),
            ("DashBoardDAL", () => { DashBoardDAL.Initialize(""); }),
            ("SnapshotDAL", () => SnapshotDAL.Initialize()),
            ("TargetDAL", () => TargetDAL.Initialize()),
            ("NotificationDAL_New", () => NotificationDAL_New.Initialize()),
            ("FormsGen2DAL", () => FormsGen2DAL.Initialize()),
            ("FormsGen2DAL widgets", () => FormsGen2DAL.FormsWidgetMasterDALInitialize()),
            ("GenericObjectViewerDAL", () => GenericObjectViewerDAL.Initialize()),
            ("WorkloadManagerDAL", () => WorkloadManagerDAL.Initialize("")),
            ("LeaveManagerDAL", () => LeaveManagerDAL.Initialize()),
            ("LeaveManagerDAL shifts", () => LeaveManagerDAL.InitializeLMSShiftsSchema()),
            ("LeaveManagerDAL procedures", () => LeaveManagerDAL.InitializeLMSStoredProcs()),
            ("AP_StatCaseManagerDAL", () => { AP_StatCaseManagerDAL.Initialize(""); }),
            ("AbstractionDAL", () => AbstractionDAL.Initialize()),
            ("LocksDAL", () => LocksDAL.Initialize()),
            ("TokenVendorDAL", () => TokenVendorDAL.Initialize()),
            ("MasterNodeMonitorDAL", () => MasterNodeMonitorDAL.initialize(true)),
            ("AutoTestDAL", () => AutoTestDAL.Initialize()),
            ("DFXDAL", () => DFXDAL.Initialize()),
            ("URLLookupSettingsDAL", () => URLLookupSettingsDAL.Initialize()),
            ("CleanUpDAL", () => CleanUpDAL.Initialize()),
            ("AdminToolDAL", () => AdminToolDAL.Initialize()),
            ("PipelineDAL", () => PipelineDAL.Initialize("")),
            ("HelpRequestDAL", () => HelpRequestDAL.Initialize()),
            ("ContactSupportDAL", () => ContactSupportDAL.Initialize()),
            ("ContentGuideAuditDAL", () => ContentGuideAuditDAL.Initialize()),
            ("FoundationsGuideDAL", () => FoundationsGuideDAL.Initialize(database)),
            ("SchemaInitDAL platform metadata", () => SchemaInitDAL.InitPlatformMetadata()),
        };
        var failures = new Dictionary<string, string>();
        foreach (var (name, initialize) in steps)
        {
            try
            {
                initialize();
            }
            catch (Exception ex)
            {
                failures[name] = ex.GetBaseException().Message.Split('\n')[0];
            }
        }
        return failures;
    }
}

