using System;
using ValtaTo.Utilities;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// Chart display settings of a report; ApplySettings asks for them to be saved.
    /// </summary>
    public class DTO_ChartSettings
    {
        public Helper.SortOrder ChartSortOrder { get; set; }
        public bool ShowChartAnimation { get; set; }
        public bool ShowChartDataLabel { get; set; }
        public bool showPercentageTrend { get; set; }
        public bool ShowChartZeroValue { get; set; }
        public bool ShowChartSummation { get; set; }
        public bool ShowStacked { get; set; }
        public bool ApplySettings { get; set; }
    }
}
