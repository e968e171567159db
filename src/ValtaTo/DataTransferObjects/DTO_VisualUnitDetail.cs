/*
 * Holds one report detail with its ids, filter and aggregate settings and optional nested metadata
 * objects. Three alias properties read and write the same storage as another member, so either
 * name fills one value.
 */
using System;
using ValtaTo.Utilities;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// One detail of a report: a measure, axis, filter, bin or measure set. The Id, FilterValueListId and AggregateFunctionString columns fill DetailId, _internal_types_filterlookup and AggregateFunction.
    /// </summary>
    public class DTO_VisualUnitDetail
    {
        public int DetailId { get; set; }
        /// <summary>
        /// Alias of DetailId: setting Id = 5 makes DetailId 5 too.
        /// </summary>
        public int Id { get { return DetailId; } set { DetailId = value; } }
        public int VisualUnitId { get; set; }
        public int MetaDataId { get; set; }
        public string AxisType { get; set; }
        public int MetaDataFilterId { get; set; }
        public string FilterValue { get; set; }
        public string FilterValueType { get; set; }
        public int _internal_types_filterlookup { get; set; }
        public int FilterValueListId { get { return _internal_types_filterlookup; } set { _internal_types_filterlookup = value; } }
        public int DisplayOrder { get; set; }
        public Helper.HLAggregateFunction AggregateFunction { get; set; }
        /// <summary>
        /// Reading gives the enum name. Writing parses it ignoring case, so "average" becomes
        /// Average, while null, empty or unknown text falls back to AVG, the default member with
        /// value 0.
        /// </summary>
        public string AggregateFunctionString { get { return AggregateFunction.ToString(); } set { AggregateFunction = Helper.EnumParse<Helper.HLAggregateFunction>(value); } }
        public string AggregateFunctionName { get; set; }
        /// <summary>
        /// A separate string, not tied to AggregateFunction.
        /// </summary>
        public string AggregateFunction_ { get; set; }
        public int MetaDataBinId { get; set; }
        public int RubricId { get; set; }
        public string FilterDisplayText { get; set; }
        public int DrillThruSetId { get; set; }
        public int DefaultTargetId { get; set; }
        /// <summary>
        /// A new object holds 0 here, which has no named member.
        /// </summary>
        public Helper.AxisSubType AxisSubType { get; set; }
        public int BusinessParameterId { get; set; }
        public int SingleValueReportId { get; set; }
        public int MeasureSetId { get; set; }
        public bool availableForRefinement { get; set; }
        public int InputFilterType { get; set; }
        public string SortColumns { get; set; }
        public string FactTableName { get; set; }
        /// <summary>
        /// The four nested objects have no initializer and stay null unless assigned.
        /// </summary>
        public DTO_MetaData MetaData { get; set; }
        public DTO_MetaDataBin MetaDataBin { get; set; }
        public DTO_MeasureSet MeasureSet { get; set; }
        public DTO_MetaDataAggregate MetaDataAggregate { get; set; }
    }
}
