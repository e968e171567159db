/*
 * Holds a report's identity, owner, SQL text and display options, with defaults set in property
 * initializers. The two Collapsed members share one value.
 */
using System;
using ValtaTo.Utilities;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A report with its display settings; the defaults match the VisualUnit column defaults. Collapsed comes back as collapseBool.
    /// </summary>
    public class DTO_VisualUnit
    {
        public int VisualUnitId { get; set; }
        /// <summary>
        /// Id and VisualUnitId are separate properties, so setting one leaves the other unchanged.
        /// </summary>
        public int Id { get; set; }
        public int DashBoardId { get; set; }
        public int DisplayOrder { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public Helper.VisualUnitViewerType ViewerType { get; set; }
        public int UserId { get; set; }
        public string Deleted { get; set; } = "N";
        public string Preview { get; set; } = "N";
        public int RefreshInterval { get; set; }
        public Helper.PrivacyLock PrivacyLock { get; set; }
        public string AllowDrillThru { get; set; } = "Y";
        public int UpdatedByUserId { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime LastUpdatedOn { get; set; }
        public string AppGUID { get; set; }
        /// <summary>
        /// TableSettings, ChartSettings and ChartSwitch have no initializer and are null on a new
        /// object.
        /// </summary>
        public DTO_TableSettings TableSettings { get; set; }
        public DTO_ChartSettings ChartSettings { get; set; }
        public DTO_ChartSwitch ChartSwitch { get; set; }
        public string CustomSQL { get; set; }
        public string CustomDTSQL { get; set; }
        public bool IsEnabledAutoNavigation { get; set; } = true;
        public int DrillthruPageSize { get; set; } = 10;
        public bool Collapsed { get; set; }
        /// <summary>
        /// Keeps no value of its own. Reading gives "Y" or "N" from Collapsed. Writing runs
        /// Helper.ConvertToBool, so "y" or "1" sets true and null or "N" sets false.
        /// </summary>
        public string collapseBool { get { return Collapsed ? "Y" : "N"; } set { Collapsed = Helper.ConvertToBool(value); } }
    }
}
