/*
 * Holds one user's view settings for a report, and its table, chart-switch and chart settings
 * objects are already created when the object is constructed.
 */
using System;
using ValtaTo.Utilities;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// One user's settings for a report; deferredbindingGetVisualUnit(id, ignoreVuCache) loads the report.
    /// </summary>
    public class DTO_UserVisualUnit
    {
        /// <summary>
        /// Static, so one assignment serves all instances. It stays null until assigned, and
        /// invoking it before then throws NullReferenceException.
        /// </summary>
        public static Func<int, bool, DTO_VisualUnit> deferredbindingGetVisualUnit;
        public int _internal_vuid { get; set; }
        public string IncludeInEmail { get; set; }
        public bool Collapsed { get; set; }
        public Helper.VisualUnitViewerType ViewerType { get; set; }
        public int MyFav { get; set; }
        public DTO_TableSettings TableSettings { get; set; } = new DTO_TableSettings();
        public DTO_ChartSwitch ChartSwitch { get; set; } = new DTO_ChartSwitch();
        public DTO_ChartSettings ChartSettings { get; set; } = new DTO_ChartSettings();
    }
}
