/*
 * Reports one report as a single flat row. Chart and table options are Y/N strings, while the
 * metadata and bin ids are plain ints that start at 0, unlike the -1 defaults of DTO_ChartSwitch.
 */
using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A VisualUnit row with its newest custom SQL; ChartSortOrder comes back as ChartSortOrderConv. Flags are Y or N.
    /// </summary>
    public class DTO_FlatVisualUnit
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int ViewerType { get; set; }
        public int UserId { get; set; }
        public string Deleted { get; set; }
        public string Preview { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime LastUpdatedOn { get; set; }
        public int RefreshInterval { get; set; }
        public int PrivacyLock { get; set; }
        /// <summary>
        /// Nullable, so a missing editor reads null instead of 0.
        /// </summary>
        public int? UpdatedByUserId { get; set; }
        public string AppGUID { get; set; }
        public string AllowDrillThru { get; set; }
        public int ChartSortOrderConv { get; set; }
        /// <summary>
        /// Has no storage of its own. ChartSortOrder and ChartSortOrderConv read and write one int,
        /// so setting ChartSortOrder to 2 makes ChartSortOrderConv read 2.
        /// </summary>
        public int ChartSortOrder { get { return ChartSortOrderConv; } set { ChartSortOrderConv = value; } }
        public string ShowChartAnimation { get; set; }
        public string ShowChartDataLabel { get; set; }
        public string ShowPercentageTrend { get; set; }
        public string ShowChartZeroValue { get; set; }
        public string ShowChartSummation { get; set; }
        /// <summary>
        /// This id and the five below it default to 0 when unset, not -1.
        /// </summary>
        public int CategoryMetaDataId { get; set; }
        public int FilterMetaDataId { get; set; }
        public int SeriesMetaDataId { get; set; }
        public int CategoryMetaDataBinId { get; set; }
        public int FilterMetaDataBinId { get; set; }
        public int SeriesMetaDataBinId { get; set; }
        public string ShowGrandTotals { get; set; }
        public string ShowRepeatedRows { get; set; }
        public string ShowSubTotals { get; set; }
        public string ShowTablePercentages { get; set; }
        public string ShowTableZeroValues { get; set; }
        public string CustomSQL { get; set; }
        public string CustomDTSSQL { get; set; }
        /// <summary>
        /// Unlike the surrounding Y/N flags, this is a real bool and defaults to false.
        /// </summary>
        public bool EnableAutoNavigation { get; set; }
        public string ShowGrandTotalRow { get; set; }
        public string ShowGrandTotalCol { get; set; }
        public string ShowNullOrEmpty { get; set; }
        public string ShowStacked { get; set; }
        /// <summary>
        /// A plain int page size that reads 0 when unset.
        /// </summary>
        public int DrillthruPageSize { get; set; }
    }
}
