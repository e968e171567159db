/*
 * Turns a visual unit definition and a user context into query-side detail objects, then prepares
 * them for querying. The constructor copies the unit's scalar settings and wraps each entry of its
 * X axis, Y axis, filterable, AND/OR filterable and measure lists. It merges all but the AND/OR
 * filters into lstOrganizeBy and keeps the AND/OR filters apart in ANDORlstOrganizeBy. Initialize
 * is called afterwards on the built lists. Each detail receives its own list and this object.
 */
using System;
using System.Collections.Generic;
using ValtaTo.Utilities;
using ValtaTo.DataTransferObjects;

namespace ValtaTo.DataTransferObjects
{
    public class DDTO_VisualUnit_CoreQuery
    {
        /// <summary>
        /// Combined working list in the order X axis, Y axis, filterable, measure; AND/OR filter
        /// entries never go here.
        /// </summary>
        public List<DDTO_VisualUnitDetail_CoreQuery> lstOrganizeBy;
        /// <summary>
        /// Holds only the AND/OR filter entries, so they are initialized against their own list
        /// rather than the combined one.
        /// </summary>
        public List<DDTO_VisualUnitDetail_CoreQuery> ANDORlstOrganizeBy;
        public int Id { get; set; }
        public DTO_User user { get; set; }
        public string Name { get; set; }
        public string CustomSQL { get; set; }
        public string CustomDTSQL { get; set; }
        public int PageSize { get; set;}
        public int PageNumber { get; set; }

        public List<DDTO_VisualUnitDetail_CoreQuery> NewQ_MeasureList { get; set; }
        public List<DDTO_VisualUnitDetail_CoreQuery> NewQ_FilterableList { get; set; }
        public List<DDTO_VisualUnitDetail_CoreQuery> NewQ_ANDORFilterableList { get; set; }
        public List<DDTO_VisualUnitDetail_CoreQuery> NewQ_XAxisList { get; set; }
        public List<DDTO_VisualUnitDetail_CoreQuery> NewQ_YAxisList { get; set; }
        /// <summary>
        /// Each source list is enumerated with foreach, so a null list on invu throws here.
        /// </summary>
        public DDTO_VisualUnit_CoreQuery(DDTO_VisualUnit invu, DTO_User userContext)
        {
            Id = invu.Id;
            Name = invu.Name;
            CustomSQL = invu.CustomSQL;
            CustomDTSQL = invu.CustomDTSQL;
            PageSize = invu.PageSize;
            PageNumber = invu.PageNumber;
            user = userContext;
            NewQ_XAxisList = new List<DDTO_VisualUnitDetail_CoreQuery>();
            foreach (ValtaTo.DataTransferObjects.DDTO_VisualUnitDetail f in invu.XAxisList)
            {
                var i = new DDTO_VisualUnitDetail_CoreQuery(f);
                NewQ_XAxisList.Add(i);

            }
            this.NewQ_YAxisList = new List<DDTO_VisualUnitDetail_CoreQuery>();
            foreach (ValtaTo.DataTransferObjects.DDTO_VisualUnitDetail m in invu.YAxisList)
            {
                var i = new DDTO_VisualUnitDetail_CoreQuery(m);
                NewQ_YAxisList.Add(i);
            }
            NewQ_FilterableList = new List<DDTO_VisualUnitDetail_CoreQuery>();
            foreach (ValtaTo.DataTransferObjects.DDTO_VisualUnitDetail r in invu.FilterableList)
            {
                var i = new DDTO_VisualUnitDetail_CoreQuery(r);
                NewQ_FilterableList.Add(i);

            }
            NewQ_ANDORFilterableList = new List<DDTO_VisualUnitDetail_CoreQuery>();
            foreach (ValtaTo.DataTransferObjects.DDTO_VisualUnitDetail r in invu.__ANDORFilterableList)
            {
                var i = new DDTO_VisualUnitDetail_CoreQuery(r);
                NewQ_ANDORFilterableList.Add(i);

            }
            NewQ_MeasureList = new List<DDTO_VisualUnitDetail_CoreQuery>();
            foreach (ValtaTo.DataTransferObjects.DDTO_VisualUnitDetail m in invu.MeasureList)
            {
                var i = new DDTO_VisualUnitDetail_CoreQuery(m);
                NewQ_MeasureList.Add(i);

            }

            // combine to
            lstOrganizeBy = new List<DDTO_VisualUnitDetail_CoreQuery>();
            // Order of the AddRange calls fixes positions: with 2 X, 1 Y, 3 filters and 1 measure,
            // indices 0–1 are X, 2 is Y, 3–5 are filters and 6 is the measure.
            lstOrganizeBy.AddRange(NewQ_XAxisList);
            lstOrganizeBy.AddRange(NewQ_YAxisList);
            lstOrganizeBy.AddRange(NewQ_FilterableList);
            lstOrganizeBy.AddRange(NewQ_MeasureList);

            ANDORlstOrganizeBy = new List<DDTO_VisualUnitDetail_CoreQuery>();
            ANDORlstOrganizeBy.AddRange(NewQ_ANDORFilterableList);
        }

        public void Initialize()
        {

            // lets check that we have a date range in the filters
            bool noDateRangeFilter = true;

            // The check passes only when some entry has axis type "F" and a non-empty
            // SqlFactTableName; AND/OR entries are not searched.
            foreach (DDTO_VisualUnitDetail_CoreQuery detail in
                       lstOrganizeBy)
            {
                bool IsDateFilter =
                    (detail.vudetaildef
                      .AxisType == "F" &&
                     !String.IsNullOrEmpty(detail.vudetaildef
                                            .MetaData.SqlFactTableName));
                if (IsDateFilter) {
                    // One match clears the flag and ends the search.
                    noDateRangeFilter = false;
                    break;
                }
            }
            // Throwing here happens before any detail has been initialized.
            if (noDateRangeFilter)
            throw new Exception("Must have at least one filter with a date range as an example");

            // Measure entries get a pass of their own, so they are initialized before every other
            // entry wherever they sit in the list.
            foreach (DDTO_VisualUnitDetail_CoreQuery detail in lstOrganizeBy)
            {
                // The list goes by ref, so a detail's Initialize may reassign the lstOrganizeBy
                // field itself.
                if (detail.vudetaildef.AxisType == "M")
                    detail.Initialize(ref this.lstOrganizeBy, this);

            }
            foreach (DDTO_VisualUnitDetail_CoreQuery detail in lstOrganizeBy)
            {
                if (detail.vudetaildef.AxisType != "M")
                    detail.Initialize(ref this.lstOrganizeBy, this);
            }
            // AND/OR entries are initialized after the combined list, and any with axis type "M"
            // are skipped.
            foreach (DDTO_VisualUnitDetail_CoreQuery detail in ANDORlstOrganizeBy)
            {
                if (detail.vudetaildef.AxisType != "M")
                    detail.Initialize(ref this.ANDORlstOrganizeBy, this);
            }
            // Computed measures are set up last, after every basic initialization, and only
            // entries in the combined list are checked.
            foreach (DDTO_VisualUnitDetail_CoreQuery detail in lstOrganizeBy)
            {
                if (Helper.IsComputed(detail.vudetaildef.MetaData.SqlColumnFunctionText))
                {
                    detail.InitializeComputedMeasures(this.lstOrganizeBy);
                }
            }

        }
    }
}
