using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A report in a workspace, with the app GUIDs of the report and of the workspace.
    /// </summary>
    public class DTO_DashBoardVisualUnits
    {
        public int vuId { get; set; }
        public string Name { get; set; }
        public string VisualUnitAppGuid { get; set; }
        public string DashboardAppGuid { get; set; }
    }
}
