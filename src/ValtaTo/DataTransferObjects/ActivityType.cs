using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// Kind of a user activity; Activity.fk_activity holds the value, which is the dim_ActivityType key.
    /// </summary>
    public enum ActivityType
    {
        None = 1,
        AppearedOnList,
        DetailedView,
        API_Access,
        API_Access_Minimal,
        Auto_Refresh_ReportView,
        PACS_Order_launch,
        PACS_Order_close,
        PACS_Viewer_shutdown,
        PACS_MISC,
        ClientData,
        Auto_Refresh_DrillThruView
    }
}
