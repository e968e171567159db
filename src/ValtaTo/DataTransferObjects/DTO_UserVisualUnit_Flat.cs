/*
 * Carries a report id with the user's stored settings for it. Every setting is nullable or a
 * string, so an unset value comes through as null rather than as 0 or false.
 */
using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A UserVisualUnit row joined to its report, vuId being the report Id; NULL means not set.
    /// </summary>
    public class DTO_UserVisualUnit_Flat
    {
        public int vuId { get; set; }
        public int? Id { get; set; }
        public int? UserId { get; set; }
        public int? VisualUnitId { get; set; }
        /// <summary>
        /// A Helper.VisualUnitViewerType as a number, for example 2 for DbTableSummary.
        /// </summary>
        public int? ViewerType { get; set; }
        /// <summary>
        /// Flags are text here. Helper.ConvertToBool maps "Y" to true, and "N", null or empty to
        /// false.
        /// </summary>
        public string Collapsed { get; set; }
        public string IncludeInEmail { get; set; }
        public int? MyFav { get; set; }
        /// <summary>
        /// Category, series and filter each have a metadata id and a bin id, and either can be null
        /// on its own.
        /// </summary>
        public int? CategoryMetaDataId { get; set; }
        public int? CategoryMetaDataBinId { get; set; }
        public int? SeriesMetaDataId { get; set; }
        public int? SeriesMetaDataBinId { get; set; }
        public int? FilterMetaDataId { get; set; }
        public int? FilterMetaDataBinId { get; set; }
        public string ShowChartSummation { get; set; }
        public int? ChartSortOrder { get; set; }
        public string ShowChartAnimation { get; set; }
        public string ShowChartDataLabel { get; set; }
        public string ShowPercentageTrend { get; set; }
        public string ShowChartZeroValue { get; set; }
        public string ShowGrandTotals { get; set; }
        public string ShowTablePercentages { get; set; }
        public string ShowTableZeroValues { get; set; }
        public string ShowRepeatedRows { get; set; }
        public string ShowSubTotals { get; set; }
        public string ShowStacked { get; set; }
        public string ShowNullOrEmpty { get; set; }
        public string ShowGrandTotalCol { get; set; }
        public string ShowGrandTotalRow { get; set; }
    }
}
