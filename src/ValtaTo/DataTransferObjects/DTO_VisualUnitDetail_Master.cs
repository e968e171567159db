/*
 * Carries one report detail flattened with its metadata field, function and drill-through columns.
 * Enum-like values are kept as plain ints and strings.
 */
using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A VisualUnitDetail row joined to its MetaData, MetaDataField and drill-through type.
    /// </summary>
    public class DTO_VisualUnitDetail_Master
    {
        public int Id { get; set; }
        public int VisualUnitId { get; set; }
        public int MetaDataId { get; set; }
        public string AxisType { get; set; }
        public string FilterValue { get; set; }
        public string FilterValueType { get; set; }
        public int FilterValueListId { get; set; }
        public string FilterDisplayText { get; set; }
        public int MetaDataFilterId { get; set; }
        public int DisplayOrder { get; set; }
        /// <summary>
        /// Text rather than Helper.HLAggregateFunction. Helper.EnumParse turns "Median" into Median
        /// and unknown text into AVG.
        /// </summary>
        public string AggregateFunction { get; set; }
        /// <summary>
        /// Nullable, whereas DTO_VisualUnitDetail.DrillThruSetId is int, so copying across needs a
        /// value for null, for example GetValueOrDefault() giving 0.
        /// </summary>
        public int? DrillThruSetId { get; set; }
        public int DefaultTargetId { get; set; }
        /// <summary>
        /// A Helper.AxisSubType as a number: 1 for BusinessParameter, 2 for SingleValueReport and 0
        /// for a plain detail.
        /// </summary>
        public int AxisSubType { get; set; }
        public int BusinessParameterId { get; set; }
        public int SingleValueReportId { get; set; }
        public int MeasureSetId { get; set; }
        public int FieldKey { get; set; }
        public string CategoryName { get; set; }
        public string FieldName { get; set; }
        public string FieldDesc { get; set; }
        public int ScaleId { get; set; }
        public int RankOrganizer { get; set; }
        public string FunctionName { get; set; }
        public string FunctionNameText { get; set; }
        public string DataType { get; set; }
        /// <summary>
        /// A flag kept as text, readable through Helper.ConvertToBool.
        /// </summary>
        public string DisplayInPalette { get; set; }
        public string DrillThruType { get; set; }
        public int MetaDataBinId { get; set; }
        public int InputFilterType { get; set; }
        public int RubricId { get; set; }
        public string FactTableName { get; set; }
        public string SortColumns { get; set; }
    }
}
