/*
 * Turns one visual-unit detail (an X/Y axis, filter or measure definition) into SQL fragments for
 * a larger query builder: inner CTE column expressions, a column alias, display text, join type, a
 * temp name, and WHERE/HAVING filter text. Initialize switches on the axis type and fills
 * placeholders such as [AliasName1] and [ColumnName1] from the detail's metadata. For filter axes
 * it then calls GetFilter. GetFilter parses the filter value syntax: brace-wrapped business
 * parameter ids, [Include]/[Exclude] and [All] tags, "__"-separated value lists, the "(unknown)"
 * null marker, bin filters and metadata templates with [valN] slots. For "ALL" matching it builds
 * nested subqueries through ie_all_innerprepare. Results land in the Qry* properties and in
 * GetFilter's ref parameters, and Initialize sets InputFilterType before calling GetFilter because
 * GetFilter reads it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValtaTo.Utilities;
using ValtaTo.DataLayer;
using System.Transactions;
using static ValtaTo.Utilities.Helper;
using System.Text.RegularExpressions;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// Wraps one DDTO_VisualUnitDetail and holds the SQL text derived from it; it inherits from
    /// BaseDAL, whose Query method loads business parameters.
    /// </summary>
    public class DDTO_VisualUnitDetail_CoreQuery : BaseDAL
    {
        /// <summary>
        /// The detail every method reads from; Initialize also writes fact-table defaults back into
        /// its MetaData, so later readers of the same object see them.
        /// </summary>
        public DDTO_VisualUnitDetail vudetaildef = null;
        /// <summary>
        /// CTOR
        /// </summary>
        /// <param name="invudef"></param>
        public DDTO_VisualUnitDetail_CoreQuery(DDTO_VisualUnitDetail invudef)
        {
            // Only the reference is stored, so changes Initialize makes to vudetaildef.MetaData
            // are shared with the caller's object.
            vudetaildef = invudef;
        }
      
        /// <summary>
        /// The bin's raw CASE template as read from metadata, before any placeholder is replaced;
        /// it stays empty for details without a positive bin id.
        /// </summary>
        public string QrySqlCaseStmt { get; set; }
        /// <summary>
        /// Set only for non-measure details that carry a metadata SqlFilter; that condition also
        /// wraps QryInnerCTEColName in a CASE.
        /// </summary>
        public string QrySqlFilterCaseStmt { get; set; }
        /// <summary>
        /// Name for the inner temp result, built from the aggregation type and fact group name,
        /// e.g. "window" and "sales" give "window_tmp_sales".
        /// </summary>
        public string QryInnerTmpName { get; set; }
        /// <summary>
        /// The column expression placed in the inner CTE, with alias, column and user-setting
        /// placeholders already replaced.
        /// </summary>
        public string QryInnerCTEColName { get; set; }
        /// <summary>
        /// Alias for the CTE column, with spaces removed and each '-' turned into "__" so it can be
        /// used unquoted.
        /// </summary>
        public string QryInnerCTEFieldName { get; set; }
        /// <summary>
        /// "inner" when the fact column is non-nullable, otherwise "left".
        /// </summary>
        public string QryInnerCTEJoinType { get; set; }
        public string QryDisplayText { get; set; }
        public string QrySqlFilter { get; set; }
        /// <summary>
        /// HAVING text for measure filters: the CTE column expression followed by the processed
        /// right-hand side returned through filter_rhs.
        /// </summary>
        public string QrySqlFilter_havingclause { get; set; }


        /// <summary>
        /// Filter mode copied from the detail; the value 1 makes GetFilter expand brace-wrapped
        /// business parameter ids.
        /// </summary>
        public int InputFilterType { get; set; }
       
        #region METHODS
        public void InitializeComputedMeasures(List<DDTO_VisualUnitDetail_CoreQuery> lstOrganizeBy)
        {

        }


        /// <summary>
        /// Method to Initialize
        /// </summary>
        /// <param name="lstOrganizeBy"></param>
        public void Initialize(ref List<DDTO_VisualUnitDetail_CoreQuery> lstOrganizeBy, DDTO_VisualUnit_CoreQuery vu_def_forcontext)
        {
            // Suffix that separates measure columns from dimension columns, e.g. FieldKey 42 gives
            // "_42_m" on a measure axis and "_42_d" on any other axis.
            string SqlIColumnName = "_" + vudetaildef.MetaData.FieldKey.ToString() + (vudetaildef.AxisType == "M" ? "_m" : "_d");
            // Axis types that reach the default case leave these empty, so the Qry* fields built
            // from them are set to empty strings.
            string SqlColumn = "", SqlDisplayColumn = "", SqlCaseStmt = "", SqlSubCaseStmt = "", newcolname = "";
            switch (vudetaildef.AxisType)
            {
                // The X, Y and F axes share dimension logic: a bin with a positive id brings its
                // own CASE template, and otherwise the plain column is used.
                case "X":case "Y":case "F":
                    {
                        if (vudetaildef.MetaDataBin != null && vudetaildef.MetaDataBin.Id > 0)
                        {
                            SqlCaseStmt = vudetaildef.MetaDataBin.BinCaseFilter;
                            // Only the column placeholder is filled here; [AliasName1] stays in
                            // the template and is resolved when QryInnerCTEColName is built
                            // further down.
                            SqlSubCaseStmt = SqlCaseStmt.Replace("[ColumnName1]", vudetaildef.MetaData.SqlColumnName1);
                            // Example: SqlFieldName "Order Date", bin id 3 and suffix "_7_d" give
                            // "Order Datebin3_7_d", which the next line turns into
                            // "OrderDatebin3_7_d".
                            SqlColumn = vudetaildef.MetaData.SqlFieldName + "bin" + vudetaildef.MetaDataBin.Id.ToString() + SqlIColumnName;
                            SqlColumn = SqlColumn.Replace("[FieldName]", vudetaildef.MetaData.SqlFieldName).Replace(" ", "").Replace("-", "__");
                            // Display text is the field name followed by the bin's field-name
                            // template, with [FieldName] replaced by the real field name.
                            SqlDisplayColumn = vudetaildef.MetaData.FieldName + " " + (vudetaildef.MetaDataBin == null ? "" : vudetaildef.MetaDataBin.BinFieldName.Replace("[FieldName]", vudetaildef.MetaData.FieldName));
                        }
                        else
                        {
                            // A plain column reference; the alias placeholder is replaced once the
                            // switch ends.
                            SqlSubCaseStmt = "[AliasName1]." + vudetaildef.MetaData.SqlColumnName1;
                            // A bin with id zero or below still adds its id, e.g. "Region", bin -2
                            // and "_5_d" give "Regionbin-2_5_d", which becomes "Regionbin__2_5_d".
                            SqlColumn = vudetaildef.MetaData.SqlFieldName + (vudetaildef.MetaDataBin != null ? "bin" + vudetaildef.MetaDataBin.Id.ToString() : "") + SqlIColumnName;
                            SqlColumn = SqlColumn.Replace(" ", "").Replace("-", "__");

                            // Negative-id bins show the bin name before the field name; other
                            // details show the field name, or the raw column name when
                            // DrillThruDefault is "X".
                            if (vudetaildef.MetaDataBin != null && vudetaildef.MetaDataBin.Id < 0)
                            {
                                SqlDisplayColumn = vudetaildef.MetaDataBin.Name + " " + vudetaildef.MetaData.FieldName;
                            }
                            else
                            {
                                if (vudetaildef.MetaData.DrillThruDefault == "X")
                                {
                                    SqlDisplayColumn = vudetaildef.MetaData.SqlColumnName1;
                                }
                                else
                                    SqlDisplayColumn = vudetaildef.MetaData.FieldName;
                            }

                            // Elastic details select the column directly, with the display text as
                            // a double-quoted alias and no alias placeholder; the formatted string
                            // is never empty, so the aliased form is the one kept.
                            if (IsElasticMetadata(vudetaildef))
                            {
                                newcolname = string.Format("{0} as  \"{1}\"", vudetaildef.MetaData.SqlColumnName1, SqlDisplayColumn);
                                SqlSubCaseStmt = vudetaildef.MetaData.SqlColumnName1;
                                if (!string.IsNullOrEmpty(newcolname))
                                {
                                    SqlSubCaseStmt = newcolname;
                                }
                            }
                        }

                        break;
                    }
                case "M":
                    {
                        // Default alias for measures, e.g. "Sales Amount" with suffix "_9_m"
                        // becomes "SalesAmount_9_m"; when an aggregate exists it is replaced by
                        // the prefixed form below.
                        SqlColumn = vudetaildef.MetaData.SqlFieldName + SqlIColumnName;
                        SqlColumn = SqlColumn.Replace(" ", "").Replace("-", "__");
                        // A measure-level condition; when present, the aggregate wraps a CASE so
                        // that only matching rows contribute.
                        string SqlFilter = vudetaildef.MetaData.SqlFilter;
                        if (IsElasticMetadata(vudetaildef))
                        {
                            // On the Elastic path MetaDataAggregate must be non-null, because its
                            // function name is parsed here without a check; ElasticSearchDAL
                            // supplies the aggregate expression.
                            string IComputedFn = ValtaTo.DataLayer.ElasticSearchDAL.ComputeElasticFunction(EnumParse<HLAggregateFunction>(vudetaildef.MetaDataAggregate.AggregateFunction));

                            // Example: aggregate "SUM" and field "Revenue" give "SUM Revenue"; a
                            // null function name leaves only the field name.
                            SqlDisplayColumn = (vudetaildef.MetaDataAggregate.AggregateFunction == null ? "" : vudetaildef.MetaDataAggregate.AggregateFunction + " ") + vudetaildef.MetaData.FieldName;

                            newcolname = string.Format("{0} as  \"{1}\"", IComputedFn, SqlDisplayColumn);
                            if (!string.IsNullOrEmpty(newcolname))
                            {
                                SqlSubCaseStmt = newcolname;
                            }
                        }
                        else
                        {
                            // Without an aggregate, newcolname stays empty, so SqlSubCaseStmt
                            // stays empty and SqlColumn keeps its unprefixed form.
                            if (vudetaildef.MetaDataAggregate != null)
                            {
                                if (!string.IsNullOrEmpty(SqlFilter))
                                {
                                    // Example: SUM, alias f, column amt, filter f.status='A' and
                                    // an empty distinct text give "SUM( case when (f.status='A')
                                    // then f.amt else NULL end )"; SqlColumnName1_distinct goes
                                    // just before CASE.
                                    newcolname = string.Format("{0}({4} case when ({3}) then {1}.{2} else NULL end )"
                                    , vudetaildef.MetaDataAggregate.SqlAggregateFunction
                                    , vudetaildef.MetaData.SqlAliasName1
                                    , vudetaildef.MetaData.SqlColumnName1
                                    , SqlFilter
                                    , vudetaildef.MetaData.SqlColumnName1_distinct
                                    );
                                }
                                else
                                {
                                    // IndexOf > 0 means a __MEASURENAME__ token at the very start
                                    // of the template does not select this branch; on the window
                                    // branch SqlAggregateFunction must be non-null.
                                    if (string.Equals(vudetaildef.MetaDataAggregate.AggregationType, "window", StringComparison.OrdinalIgnoreCase) //has potential to change parked aggregation to wtavg
                                        || vudetaildef.MetaDataAggregate.SqlAggregateFunction != null && vudetaildef.MetaDataAggregate.SqlAggregateFunction.IndexOf("__MEASURENAME__") > 0
                                        )//has potential to change parked aggregation to wtavg
                                    {
                                        newcolname = vudetaildef.MetaDataAggregate.SqlAggregateFunction.Replace("__MEASURENAME__", vudetaildef.MetaData.SqlColumnName1);
                                        //further change in grammar for WTAVG
                                        if (newcolname.IndexOf("__WTMEASURENAME__") > 0)
                                        {
                                            // The weight column comes from the first measure in
                                            // lstOrganizeBy, which may be this detail; if the list
                                            // has no measure, the token stays in the text.
                                            foreach (DDTO_VisualUnitDetail_CoreQuery detail in lstOrganizeBy)
                                            {
                                                if (detail.vudetaildef.AxisType == "M")
                                                {
                                                    newcolname = newcolname.Replace("__WTMEASURENAME__", detail.vudetaildef.MetaData.SqlColumnName1);
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {//default, most of the stuff happens here
                                        // Plain column names get the alias prepended, e.g. "SUM(
                                        // f.amt )"; a column that is already an expression (it
                                        // contains '(') keeps its own [AliasName1] placeholders,
                                        // which are then replaced.
                                        if (!vudetaildef.MetaData.SqlColumnName1.ToLowerInvariant().Contains('('))
                                        {
                                            newcolname = string.Format("{0}( {3} {1}.{2} )"
                                        , vudetaildef.MetaDataAggregate.SqlAggregateFunction
                                        , vudetaildef.MetaData.SqlAliasName1
                                        , vudetaildef.MetaData.SqlColumnName1, vudetaildef.MetaData.SqlColumnName1_distinct);
                                        }
                                        else
                                        {
                                            newcolname = string.Format("{0}( {3} {1}{2} )"
                                            , vudetaildef.MetaDataAggregate.SqlAggregateFunction
                                            , ""
                                            , vudetaildef.MetaData.SqlColumnName1, vudetaildef.MetaData.SqlColumnName1_distinct
                                            ).Replace("[AliasName1]",vudetaildef.MetaData.SqlAliasName1);
                                        }
                                    }
                                }
                                // Example: aggregate "SUM", SqlFieldName "Sales Amount" and suffix
                                // "_9_m" give "SUM_Sales Amount_9_m", which becomes
                                // "SUM_SalesAmount_9_m".
                                SqlColumn = string.Format("{0}_{1}", vudetaildef.MetaDataAggregate.AggregateFunction, (vudetaildef.MetaData.SqlFieldName + SqlIColumnName));
                                SqlColumn = SqlColumn.Replace(" ", "").Replace("-", "__");
                                // Business-parameter and single-value-report measures add their
                                // ids to the label, so two measures on the same field get
                                // different display texts.
                                switch (vudetaildef.AxisSubType)
                                {
                                    case AxisSubType.BusinessParameter:
                                        {
                                            SqlDisplayColumn = string.Format("{0}_{1}", vudetaildef.MetaData.FieldName, vudetaildef.BusinessParameterId);
                                            break;
                                        }
                                    case AxisSubType.SingleValueReport:
                                        {
                                            SqlDisplayColumn = string.Format("{0}_{1}", vudetaildef.SVUName.Name, vudetaildef.SingleValueReportId);
                                            break;
                                        }
                                    default:
                                        {
                                            SqlDisplayColumn = (vudetaildef.MetaDataAggregate.AggregateFunction == null ? "" : vudetaildef.MetaDataAggregate.AggregateFunction + " ") + vudetaildef.MetaData.FieldName;
                                            break;
                                        }
                                }
                            }

                            // newcolname is empty only when there is no aggregate, and then
                            // SqlSubCaseStmt keeps its initial empty value.
                            if (!string.IsNullOrEmpty(newcolname))
                            {
                                SqlSubCaseStmt = newcolname;
                            }
                        }

                        break;
                    }
                // Other axis types build no expressions, but the fact-table defaults, temp name,
                // join type and FactFilter steps below still run for them.
                default:
                    {
                        break;
                    }
            }
            // With no separate fact table, the dimension table and its key and alias act as the
            // fact table; these values are written into the shared metadata, and GetFilter reads
            // them later.
            if (string.IsNullOrEmpty(vudetaildef.MetaData.SqlFactTableName))
            {
                vudetaildef.MetaData.SqlFactTableName = vudetaildef.MetaData.SqlTableName1;
                vudetaildef.MetaData.SqlFactTableName_PK = vudetaildef.MetaData.SqlTableName1_PK;
                vudetaildef.MetaData.SqlFactTableAliasName = vudetaildef.MetaData.SqlAliasName1;
            }

            // Example: AggregationType "window" and fact group "sales" give "window_tmp_sales";
            // without an aggregation type the name is "inner__tmp_sales".
            if (vudetaildef.MetaDataAggregate != null && !string.IsNullOrEmpty(vudetaildef.MetaDataAggregate.AggregationType))
                QryInnerTmpName = vudetaildef.MetaDataAggregate.AggregationType + "_tmp_" + vudetaildef.MetaData.SqlFactGroupName;
            else
                QryInnerTmpName = "inner__tmp_" + vudetaildef.MetaData.SqlFactGroupName;

            QryInnerCTEJoinType = vudetaildef.MetaData.IsFactColNonNullable ? "inner" : "left";

            QrySqlCaseStmt = SqlCaseStmt;
            // Both spellings of each placeholder are resolved; they cannot overlap, because each
            // spelling includes its closing bracket.
            QryInnerCTEColName = SqlSubCaseStmt
                .Replace("[AliasName]", vudetaildef.MetaData.SqlAliasName1)
                .Replace("[AliasName1]", vudetaildef.MetaData.SqlAliasName1);
            QryInnerCTEColName = QryInnerCTEColName.Replace("[ColumnName]", vudetaildef.MetaData.SqlColumnName1)
                .Replace("[ColumnName1]", vudetaildef.MetaData.SqlColumnName1);
            //For User Settings
            if (QryInnerCTEColName.Contains("[asPerUserSetting]") && vudetaildef.MetaDataUserAttribute.Count > 0)

            {
                // The block runs only when the column expression asks for user-setting values and
                // at least one user attribute exists.
                string tempName = string.Empty;
                string datafilter = string.Empty;
                // Each value is quoted with inner quotes doubled, e.g. O'Neil and X give
                // "'O''Neil','X'", a list ready for an IN clause.
                string newfilter = string.Join(",", vudetaildef.MetaDataUserAttribute.Select(x => "'" + (x.FilterValue ?? "").Replace("'", "''") + "'"));
                QryInnerCTEColName = QryInnerCTEColName.Replace("[asPerUserSetting]", newfilter);

            }
            QryInnerCTEFieldName = SqlColumn;

            QryDisplayText = SqlDisplayColumn;

            // For non-measure details, the metadata condition wraps the column so that rows
            // failing it yield NULL, e.g. "(case when r.active=1 then r.name else NULL end)".
            if (vudetaildef.AxisType != "M" && !string.IsNullOrEmpty(vudetaildef.MetaData.SqlFilter))
            {
                QrySqlFilterCaseStmt = vudetaildef.MetaData.SqlFilter;
                QryInnerCTEColName = string.Format("{0}(case when {1} then {2} else NULL end)"
                , ""
                , QrySqlFilterCaseStmt
                , QryInnerCTEColName
                );
            }

            if ((vudetaildef.AxisType == "X" || vudetaildef.AxisType == "Y") || vudetaildef.AxisType == "M")
            {
                // The condition is appended directly, with no AND, to whatever QrySqlFilter
                // already holds; a null property becomes the bare condition.
                QrySqlFilter += string.IsNullOrEmpty(vudetaildef.MetaData.SqlFilter) ? "" : vudetaildef.MetaData.SqlFilter;
            }

            //build var from
            if (vudetaildef.AxisType == "F" && vudetaildef.MetaData.DataType == HLDataType.Measure)
            {
                // For a filter on a measure, GetFilter runs once here to get the right-hand side
                // for the HAVING text, and it runs again in the next block to build QrySqlFilter.
                string sqlIntersectStmt = "";
                string filterRhs = string.Empty;
                string cte2ndhavingclause = string.Empty;
                // InputFilterType must be copied before GetFilter, because GetFilter uses it to
                // decide whether to expand business parameters.
                InputFilterType = vudetaildef.InputFilterType;
                GetFilter(vudetaildef.FilterValue, ref filterRhs, ref sqlIntersectStmt, vu_def_forcontext,ref cte2ndhavingclause);
                QrySqlFilter_havingclause = QryInnerCTEColName + " " + filterRhs;
            }


            //build other related scripts for filter
            if (vudetaildef.AxisType == "F")
            {
                // Builds QrySqlFilter for every filter axis; GetFilter's result replaces any
                // earlier value instead of being appended.
                string sqlIntersectStmt = "";
                string filterRhs = string.Empty;

                InputFilterType = vudetaildef.InputFilterType;

                string cte2ndhavingclause = string.Empty;
                // A null or empty FilterValue comes back unchanged, and the += that follows turns
                // null into an empty string before Contains runs.
                QrySqlFilter = GetFilter(vudetaildef.FilterValue, ref filterRhs, ref sqlIntersectStmt, vu_def_forcontext, ref cte2ndhavingclause);
                // Example: "t.[region] IN ('A','B')" followed by " AND t.active=1" when the
                // metadata carries its own condition.
                QrySqlFilter += string.IsNullOrEmpty(vudetaildef.MetaData.SqlFilter) ? "" : " AND " + vudetaildef.MetaData.SqlFilter;

                //For User Settings
                if (QrySqlFilter.Contains("[asPerUserSetting]") && vudetaildef.MetaDataUserAttribute != null)

                {
                    // The values are quoted the same way as for the column expression, but here a
                    // non-null attribute list is enough, even if it is empty.
                    string tempName = string.Empty;
                    string datafilter = string.Empty;
                    string newfilter = string.Join(",", vudetaildef.MetaDataUserAttribute.Select(x => "'" + (x.FilterValue ?? "").Replace("'", "''") + "'"));
                    QrySqlFilter = QrySqlFilter.Replace("[asPerUserSetting]", newfilter);
                }
            }

            //other conditions for filter
            QrySqlFilter += string.IsNullOrEmpty(vudetaildef.MetaData.FactFilter) ? "" : string.IsNullOrEmpty(QrySqlFilter) ? " " + vudetaildef.MetaData.FactFilter : " AND " + vudetaildef.MetaData.FactFilter;
        }

        /// <summary>
        /// Compares the fact group name to "elastic" after ToLower, so any casing matches; a null
        /// detail gives false, but its MetaData and group name must be non-null.
        /// </summary>
        public static bool IsElasticMetadata(DDTO_VisualUnitDetail metadata)
        {
            return (metadata != null && metadata.MetaData.SqlFactGroupName.ToLower().Equals("elastic")) ? true : false;
        }

        /// <summary>
        /// get filter
        /// </summary>
        /// <param name="filterValue"></param>
        /// <returns></returns>
        public string GetFilter(string filterValue, ref string filter_rhs, ref string sqlIntersectStmt, DDTO_VisualUnit_CoreQuery vu_def_forcontext,ref string cte2ndhavingclause)
        {
            // A null or empty value is returned as it is, and the ref outputs are left untouched;
            // any other value goes through the full overload as a non-drill-through filter with no
            // alias override.
            if (string.IsNullOrEmpty(filterValue)) return filterValue;

            string newfilter = string.Empty;
            return GetFilter(filterValue, ref filter_rhs, false, "", ref sqlIntersectStmt, ref newfilter, vu_def_forcontext,  ref cte2ndhavingclause);
        }

        /// <summary>
        /// Method to Get Filter
        /// </summary>
        /// <param name="filterValue"></param>
        /// <returns></returns>
        public string GetFilter(string filterValue, ref string filter_rhs, bool isDrillThru, string drillThruAliasName, ref string sqlIntersectStmt, ref string newfilter, DDTO_VisualUnit_CoreQuery vu_def_forcontext,  ref string cte2ndhavinglause, DDTO_VisualUnitDetail ddtVUDetail = null)
        {
            // filterValue must be non-null here. The method returns the WHERE qualification and
            // sets filter_rhs, newfilter (join-key form for ALL and drill-through) and
            // cte2ndhavinglause (HAVING form).
            filterValue = filterValue.Trim();

            // When this text is non-empty, non-Elastic metadata templates wrap the aliased column
            // in it.
            string SqlColumn = vudetaildef.MetaData.SqlColumnFunctionText;
            string SqlFilterValue = "";
            string CTEAlias = "";

            // Each {digits} token is replaced by its parameter's computed value. A missing or
            // expired parameter throws an Exception whose Data holds FilterError and VUId for the
            // caller.
            if (InputFilterType == 1) //business parameter
            {
                Regex regex = new Regex("{\\d+}");//business parameter values are captured from meta 
                var matches = regex.Matches(filterValue);
                if (matches.Count > 0)
                {
                    //get foreach business parameter id
                    foreach (var item in matches)
                    {
                        // Example: the match "{12}" becomes the id text "12".
                        string businessParameterId = item.ToString().Replace("{", "").Replace("}", "");//extracts id
                        var businessParameter = GetBusinessParamaterFilterValue(businessParameterId); //get the parameter object from server
                        // A parameter counts as expired only when its ValidUntil date is before
                        // today's local date, so one valid until today still passes. The matches
                        // were found in the original text, so a repeated id is looked up again but
                        // has nothing left to replace.
                        if (businessParameter != null)
                        {
                            //check for expiration date. Convert business parameter filtervalue to sql value
                            //selectively computes the businessparameter value based on its type use case "SYSDT" ie. today as system date subtract the value                    

                            if (businessParameter.ValidUntil.HasValue && businessParameter.ValidUntil.HasValue && (businessParameter.ValidUntil.Value.Date < System.DateTime.Now.Date))
                            {
                                Exception ex = new Exception();
                                ex.Data.Add("FilterError", string.Format("Sorry, displaying data failed.Business parameter({0} : [{1}]) has expired.", businessParameter.Name,businessParameter.Guid));
                                ex.Data.Add("VUId", vu_def_forcontext.Id);
                                throw ex;
                            }
                            else
                                GetBPComptedValue(ref filterValue, businessParameter);
                        }
                        else
                        {
                            Exception ex = new Exception();
                            ex.Data.Add("FilterError", string.Format("Sorry, report failed.Business parameter Id: {0} not found.", businessParameterId));
                            ex.Data.Add("VUId", vu_def_forcontext.Id);
                            throw ex;
                        }
                    }
                }
            }
            // Operator used by the plain comparison and passed on to the dimension key-set
            // lookups.
            string match_operator = "=";
            HLDataType column_datatype = HLDataType.MeasureName;

            //Multiuser Settings
            if ((filterValue.Contains("- personalized via user setting -") || filterValue.Contains("-k36a963-")) && vudetaildef.MetaDataUserAttribute != null)
            {
                // Either user-setting marker is replaced by the user's attribute values joined
                // with "__", the multi-value separator, so they are later parsed as a value list.
                string userFilter = string.Join("__", vudetaildef.MetaDataUserAttribute.Select(x => x.FilterValue));
                filterValue = filterValue.Replace("- personalized via user setting -", userFilter);
                filterValue = filterValue.Replace("-k36a963-", userFilter);
            }
            // Doubling quotes, e.g. O'Neil to O''Neil, keeps the value valid once it is wrapped in
            // SQL string literals below.
            if (filterValue.Contains("'"))
            {
                //system avoids single quote in IN Operator
                filterValue = filterValue.Replace("'", "''");
            }

            // Drill-through uses the given alias even when it is empty; otherwise an empty
            // argument falls back to the metadata alias, and an empty alias leaves column
            // references unqualified.
            if (isDrillThru)
            {
                CTEAlias = drillThruAliasName;
            }
            else
            {
                CTEAlias = drillThruAliasName == "" ? vudetaildef.MetaData.SqlAliasName1 : drillThruAliasName;
            }

            column_datatype = vudetaildef.MetaData.DataType;

            // A custom filter template from the value metadata, or empty when there is none.
            string columnFilter = (vudetaildef.MetaDataValue != null && vudetaildef.MetaDataValue.SqlFilter != null) ? vudetaildef.MetaDataValue.SqlFilter : "";

            if (IsElasticMetadata(vudetaildef))
            {

                // Elastic templates reference the bare column, wrapped in LCase for strings; the
                // value substitution later lower-cases values when LCase is present.
                columnFilter = vudetaildef.MetaData.DataType == HLDataType.String ? columnFilter.Replace("[AliasName1].[[ColumnName1]]", "LCase([ColumnName1])") : columnFilter.Replace("[AliasName1].[[ColumnName1]]", "[ColumnName1]");
            }

            //asume not a bin by default
            bool isbin = false;
            // A bin with a nonzero id takes over the data type, which decides quoting, and the
            // bin's own filter logic is used.
            if (vudetaildef.MetaDataBin != null && vudetaildef.MetaDataBin.Id != 0)
            {
                column_datatype = vudetaildef.MetaDataBin.DataType;
                isbin = true;
            }
            bool isQuotedText = false;
            // Date and text types are quoted; other types are quoted only when the bin's SQL type
            // is datetime.
            switch (column_datatype)
            {
                case HLDataType.Date:
                case HLDataType.String:
                case HLDataType.CHAR:
                case HLDataType.NCHAR:

                    isQuotedText = true;
                    break;
                default:
                    isQuotedText = vudetaildef.MetaDataBin != null && vudetaildef.MetaDataBin.SqlDataType == HelperDAL.SqlDataType.SQLDateTime;
                    break;
            }
            bool quotedValue = isQuotedText;


            //see if custom filter is available from meta, if so use it before the default app generated will be used
            if (isbin)
            {
                // The bin's own filter comes first. Otherwise a bin column makes a simple equality
                // with a [val1] slot, and the value is bracketed so that slot extraction finds it,
                // e.g. "AgeBand = '[val1]'" with "[20-29]".
                columnFilter = vudetaildef.MetaDataBin.GetSqlFilterForBin(filterValue);
                if (string.IsNullOrEmpty(columnFilter) && !string.IsNullOrEmpty(vudetaildef.MetaDataBin.SqlColumnName))
                {
                    if (quotedValue)
                    {
                        columnFilter = string.Format("{0} = '[val1]'", vudetaildef.MetaDataBin.SqlColumnName);
                    }
                    else
                    {
                        columnFilter = string.Format("{0} = [val1]", vudetaildef.MetaDataBin.SqlColumnName);
                    }
                    filterValue = "[" + filterValue + "]";
                }
            }

            //build final filter for cte qualification
            string filter_qualification = String.Empty, filterValue2 = string.Empty;
            // A list filter is recognised by an [INCLUDE] or [EXCLUDE] tag in any casing, or by
            // any "__" separator.
            string uppercase_filterValue = filterValue.ToUpper();
            bool bIsIncludeExclude = uppercase_filterValue.Contains("[INCLUDE]") || uppercase_filterValue.Contains("[EXCLUDE]") || filterValue.ToLower().Contains(multipleValueFilterkeyValue.ToLower());
            bool isNotIn = false;
            bool isAll = false;
            int nbrOfNotFilterValues = 0;
            List<string> filter_value2ex = new List<string>();
            string[] filter_value3ex = null;

            //group includes and excludes for drilldown
            if (bIsIncludeExclude)
            {
                //handle with [Include] /[Exclude]                
                if (filterValue.Contains('['))
                {
                    //start of processing for "include"
                    filter_value2ex = BuildIncludeExclude(filterValue);

                    // Example: "[Exclude] [All] [a__b]" splits into "[Exclude]", "[All]" and
                    // "[a__b]", giving NOT mode, ALL mode, split parts "[a" and "b]", and
                    // filterValue "a__b". With fewer than three parts the value is kept, in
                    // include mode and not ALL.
                    if (filter_value2ex.Count() > 2)
                    {
                        var include = filter_value2ex[0].ToUpper();
                        var all = filter_value2ex[1].ToUpper();
                        filter_value3ex = filter_value2ex[2].Split(new string[] { "__" }, StringSplitOptions.None);
                        nbrOfNotFilterValues = filter_value3ex.Count();
                        if (string.Equals(include.Replace("[", "").Replace("]", ""), "EXCLUDE", StringComparison.OrdinalIgnoreCase))
                        {
                            isNotIn = true;
                        }
                        if (string.Equals(all.Replace("[", "").Replace("]", ""), "ALL", StringComparison.OrdinalIgnoreCase))
                        {
                            isAll = true;
                        }
                        filterValue = filter_value2ex[2].Substring(1, filter_value2ex[2].Length - 2);//skip enclosing [ ] removes
                    }
                }

                // A per-value LIKE is built only for drill-through with a like operator, an ALL
                // tag and split values; each part becomes alias.[col] [NOT] like '%v%', joined by
                // OR and wrapped in parentheses.
                if (isDrillThru && string.Equals(match_operator, "like", StringComparison.OrdinalIgnoreCase) && filter_value3ex != null && isAll)
                {
                    foreach (var val in filter_value3ex)
                    {
                        filter_qualification += (string.IsNullOrEmpty(filter_qualification) ? "" : " OR ")
                            + string.Format("{2}[{0}] {3} like '%{1}%'", vudetaildef.MetaData.SqlColumnName1, val, CTEAlias != "" ? (CTEAlias + ".") : "", isNotIn ? "NOT" : "");
                    }

                    filter_qualification = "(" + filter_qualification + ")";
                }
                else
                {
                    // Quoted values turn "__" into "','", e.g. a__b becomes 'a','b'; unquoted
                    // values use a plain comma, e.g. 1__2 becomes 1,2.
                    if (quotedValue)
                    {
                        filterValue = "'" + filterValue + "'";
                        filterValue = filterValue.Replace(multipleValueFilterkeyValue, multipleValueFilterkeyValueInj);

                    }
                    else
                    {
                        filterValue = filterValue.Replace(multipleValueFilterkeyValue, ",");
                    }
                    // Without ALL this is a plain list test, e.g. "t.[region] NOT IN ('a','b')";
                    // filterValue2 is still empty here, so no OR part is added.
                    if (!isAll)
                    {
                        //Normal In/not in clause
                        filter_qualification = string.Format("{2}[{0}] {3} IN ({1})", vudetaildef.MetaData.SqlColumnName1, filterValue, CTEAlias != "" ? (CTEAlias + ".") : "", isNotIn ? "NOT" : "") + ((filterValue2 != "") ? (" OR "+filterValue2) : "");
                    }
                    else
                    {
                        // With ALL, each comma piece not shaped like '%…%' becomes a LIKE clause
                        // and is removed from the IN list. Example: "'x','%y%'" gives "t.[col] IN
                        // ('%y%') AND t.[col] like ('x')". Values that contain commas are split
                        // apart as well.
                        string[] filssplit = filterValue.Split(',');

                        foreach (string aFilter in filssplit)
                        {
                            Match m = System.Text.RegularExpressions.Regex.Match(aFilter, @"(\'%.*?%\')");

                            if (!m.Success)
                            {
                                if (filterValue2 != "") filterValue2 += " AND ";
                                filterValue2 += string.Format("{2}[{0}] {3} like ({1})", vudetaildef.MetaData.SqlColumnName1, aFilter, CTEAlias != "" ? CTEAlias + "." : "", isNotIn ? "NOT" : "");

                                filterValue = filterValue.Replace(aFilter + ",", "");
                                filterValue = filterValue.Replace(aFilter, "");
                            }
                        }
                        // When every piece became a LIKE clause, the qualification is only those
                        // clauses joined by AND.
                        if (filterValue != "")
                        {
                            filter_qualification = string.Format("{2}[{0}] {3} IN ({1})", vudetaildef.MetaData.SqlColumnName1, filterValue, CTEAlias != "" ? (CTEAlias + ".") : "", isNotIn ? "NOT" : "") + ((filterValue2 != "") ? (" AND " + filterValue2) : "");
                        }
                        else
                            filter_qualification = filterValue2;

                    }
                }
            }
            else
            {
                // The "(unknown)" marker matches in any casing, since the value is lower-cased and
                // the constant is lowercase, and it produces an IS NULL test.
                if (filterValue.ToLower().Contains(nullValueFilterkeyValue))
                {
                    filter_qualification = string.Format("{1}[{0}] is NULL", vudetaildef.MetaData.SqlColumnName1, CTEAlias != "" ? CTEAlias + "." : "");
                }
                else if (!string.IsNullOrEmpty(columnFilter) && (filterValue.Contains('[') || columnFilter.Contains('[')))
                {
                    // The template path runs when a metadata filter exists and either it or the
                    // value uses brackets. Brace-wrapped segments of the template are optional
                    // parts, removed when their value is empty.
                    string pattern = @"\{(.*?)\}";
                    List<String> columnFilterPlaceHolders = new List<string>();
                 
                    // Elastic templates are used as they are; other templates get the aliased
                    // column wrapped in SqlColumnFunctionText when that is set.
                    if (IsElasticMetadata(vudetaildef))
                    {
                        filter_qualification = columnFilter;

                        if (filterValue.Contains("contain") && filterValue.Contains(",") && !filterValue.Contains("not contain"))
                        {
                            // Example: "contain [x,y]" becomes "x,y", so x fills [val1], and a
                            // copy of the template with val1 renamed val2 is ORed on for y.
                            int i = 1;

                            filterValue = filterValue.Replace("contain", "");
                            filterValue = filterValue.Trim();
                            filterValue = filterValue.Substring(1, filterValue.Length - 2);

                            string[] filterValueArray = filterValue.Split(',');
                            if (filterValueArray != null && filterValueArray.Count() > 0)
                            {
                                foreach (var item in filterValueArray)
                                {
                                    if (i != 1) //skipping 1st
                                        filter_qualification = (filter_qualification + " OR " + columnFilter.Replace("val1", "val" + i.ToString()));

                                    filter_value2ex.Add(item);
                                    i++;
                                }
                            }
                        }

                    }
                    else
                        filter_qualification = (SqlColumn != "") ? columnFilter.Replace("[AliasName1].[[ColumnName1]]", string.Format("{0}([AliasName1].[[ColumnName1]])", SqlColumn)) : columnFilter;

                    // Collects the text of each brace segment in order; the n-th segment belongs
                    // to the n-th value slot.
                    Match m = Regex.Match(filter_qualification, pattern);

                    while (m.Success)
                    {
                        string val1 = m.Value;
                        val1 = val1.Replace("{", "").Replace("}", "");
                        columnFilterPlaceHolders.Add(val1);

                        m = m.NextMatch();
                    }
                    //create filterValueExceptions array

                    if (filter_value2ex.Count() <= 0)
                    {
                        // Unless the Elastic branch already filled the list, the values are the
                        // bracketed parts of filterValue, e.g. "[10] and [20]" gives 10 and 20.
                        var patternd = @"\[(.*?)\]";

                        Match md = Regex.Match(filterValue, patternd);

                        while (md.Success)
                        {
                            var val1 = md.Value;
                            val1 = val1.Replace("[", "").Replace("]", "");
                            filter_value2ex.Add(val1);
                            md = md.NextMatch();
                        }
                    }

                    // Fills [val1], [val2], … in turn until the next number is missing, e.g. "x
                    // between [val1] and [val2]" with 10 and 20 gives "x between 10 and 20". There
                    // must be at least as many values as slots.
                    int index = 0, itr = 1;
                    String placeholder = string.Format("[val{0}]", itr.ToString());
                    index = filter_qualification.IndexOf(placeholder);
                    while (index != -1)
                    {
                        var val1 = filter_value2ex[itr - 1];
                        // An empty value removes the text inside its matching brace segment, which
                        // leaves empty braces that are stripped below; the loop stops if the
                        // slot's position is now past the end.
                        if (string.IsNullOrEmpty(val1))
                        {
                            //remove placeholder and keep going
                            filter_qualification = filter_qualification.Replace(columnFilterPlaceHolders[itr - 1], "");
                            if (index >= filter_qualification.Length)
                            {
                                break;
                                //no space to continue
                            }
                        }
                        // Lower-casing the value matches the LCase wrapper used for Elastic string
                        // templates.
                        filter_qualification = (vudetaildef.MetaData.DataType == HLDataType.String && filter_qualification.Contains("LCase")) ? filter_qualification.Replace(placeholder, val1.ToLower()) : filter_qualification.Replace(placeholder, val1);
                        itr++;
                        placeholder = string.Format("[val{0}]", itr.ToString());

                        index = filter_qualification.IndexOf(placeholder);
                    }

                    // The check ignores case, but Replace swaps only lowercase "now", putting the
                    // current time there as "yyyy-MM-dd HH:mm:ss".
                    if (!string.IsNullOrEmpty(filter_qualification) && filter_qualification.ToLower().Contains("dbo.") && filter_qualification.ToLower().Contains("now"))
                    {
                        // With the EnableTimezone setting on and a user time zone set, the time is
                        // UTC converted to the "<TimeZone> Standard Time" zone;
                        // FindSystemTimeZoneById throws if that id is unknown.
                        if (ConvertToBool(AppSettingDAL.AppSettingValue("EnableTimezone", "No", false)) && !string.IsNullOrEmpty(vu_def_forcontext.user.TimeZone))
                        {
                            DateTime todate = DateTime.UtcNow;

                            TimeZoneInfo destinationTimeZone = TimeZoneInfo.FindSystemTimeZoneById(vu_def_forcontext.user.TimeZone+ " Standard Time");

                            DateTime todate2 = TimeZoneInfo.ConvertTimeFromUtc(todate, destinationTimeZone);

                            filter_qualification = filter_qualification.Replace("now", todate2.ToString("yyyy-MM-dd HH:mm:ss"));
                        }
                        else
                        {
                            filter_qualification = filter_qualification.Replace("now", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                        }
                    }

                    // The text before processing is kept, so it can be restored when the processed
                    // result contains "result_" in any casing.
                    string filter_qualification2 = filter_qualification;
                    filter_qualification = SQLScalarToCSharpProcessor.GetProcessedFilter(filter_qualification);

                    if (filter_qualification.ToLower().Contains("result_"))
                    {

                        filter_qualification = filter_qualification2;
                    }
                    //for business parameter
                    filter_qualification = filter_qualification.Replace("{", "").Replace("}", "").Trim();

                    // Braces left from business parameters and emptied segments are stripped
                    // first. A leading or trailing lowercase "and", left when an optional segment
                    // was removed, is then cut off, e.g. "and x > 5" becomes " x > 5".
                    if (filter_qualification.Trim().StartsWith("and")) filter_qualification = filter_qualification.Substring(3);
                    if (filter_qualification.Trim().EndsWith("and")) filter_qualification = filter_qualification.Substring(0, filter_qualification.Length - 3);

                }
                else
                {
                    // The plain path quotes text values. For drill-through, like wraps the value
                    // in %…% and in wraps it in parentheses; other cases get simple quotes.
                    if (quotedValue)
                    {
                        
                        if (isDrillThru)
                        {
                            if (string.Equals(match_operator, "like", StringComparison.OrdinalIgnoreCase))
                            {
                                filterValue = "'%" + filterValue + "%'";
                                // Inside LIKE, '[' starts a character class, so it is written as
                                // "[[]", e.g. 'a[1' becomes '%a[[]1%'.
                                filterValue = filterValue.Replace("[", "[[]");//escape [ for sql like
                            }
                            else if (string.Equals(match_operator, "in", StringComparison.OrdinalIgnoreCase))
                            {
                                filterValue = "('" + filterValue + "')";
                            }
                            else
                            {
                                filterValue = "'" + filterValue + "'";
                            }
                        }
                        else
                        {
                            filterValue = "'" + filterValue + "'";
                        }
                    }

                    // Example: alias "t", column "region" and value "'East'" give "t.[region] =
                    // 'East'".
                    filter_qualification = string.Format("{0}[{1}] {2} {3}", CTEAlias != "" ? CTEAlias + "." : "", vudetaildef.MetaData.SqlColumnName1, match_operator, filterValue);
                }
            }

            // Callers receive the processed value: quoted, comma-listed or bracketed, depending on
            // which path ran.
            filter_rhs = filterValue;

            //prepare filter|having clause in cte qualification
            string having_cte_qual = filter_qualification;            
            filter_qualification = filter_qualification.Replace("[ColumnName1]", vudetaildef.MetaData.SqlColumnName1);
            filter_qualification = filter_qualification.Replace("[AliasName1]", CTEAlias);
            // The HAVING form keeps the original placeholders but maps either alias/column form to
            // CTEColName, e.g. "[AliasName1].[[ColumnName1]] > 100" becomes "CTEColName > 100".
            having_cte_qual = having_cte_qual.Replace("[AliasName1].[[ColumnName1]]", "CTEColName");
            having_cte_qual = having_cte_qual.Replace("[AliasName1].[ColumnName1]", "CTEColName");

            string filter_qualificationCase = filter_qualification;

            filter_qualificationCase = !string.IsNullOrEmpty(QrySqlFilterCaseStmt) ? " and " + QrySqlFilterCaseStmt : "";

                //build customized joins for fact tables having cube reference
            string SqlFactTableJoinKey = vudetaildef.MetaData.SqlFactTableJoinKey;
            string mSqlTableName = vudetaildef.MetaData.SqlTableName1;
            string mSqlAliasName = vudetaildef.MetaData.SqlAliasName1;
            string SqlFactTableName = vudetaildef.MetaData.SqlFactTableName;
            string SqlFactTableName_PK = vudetaildef.MetaData.SqlFactTableName_PK;
            string SqlFactTableAliasName = vudetaildef.MetaData.SqlFactTableAliasName;

            string SqlTableColumn = mSqlAliasName + "." + vudetaildef.MetaData.SqlColumnName1;

            // In ALL mode newfilter filters the fact table's aggregation key, and only when the
            // qualification is non-empty.
            if (!string.IsNullOrEmpty(filter_qualification))
            {
                if (isAll)
                {
                    var SqlFactTableJoinKey_dim = SqlFactTableAliasName + "." + SqlFactTableName_PK;
                    string filter_qualification_dim = SqlFactTableJoinKey_dim;

                    // Example: "'a','b'" gives the parts 'a' and 'b', each adding one nesting
                    // level. The null marker or an empty value instead gives an IS [NOT] NULL test
                    // on the join key.
                    if (!string.IsNullOrEmpty(filterValue) && !filterValue.ToLower().Contains(nullValueFilterkeyValue))
                    {
                        int loopcount = 0;

                        string[] filList;
                        filList = filterValue.Split(',');

                        string aggregationmeasurekeyvalue = string.Empty;

                        // The foreign key between this fact table and the first measure's table
                        // drives the subqueries, so NewQ_MeasureList needs at least one item and a
                        // relation must exist, or an exception is thrown.
                        var fkrel = MetaDataDAL.GetMetadataTableRelation(vudetaildef.MetaData.SqlFactTableName, vu_def_forcontext.NewQ_MeasureList[0].vudetaildef.MetaData.SqlTableName1);
                        string aggregationkeyname2 = fkrel == null ? "" : fkrel.FK_Name;
                        if (string.IsNullOrEmpty(aggregationkeyname2)) throw new System.Exception("Internal configuration error, tables unrelated " + vudetaildef.MetaData.SqlFactTableName + " " + vu_def_forcontext.NewQ_MeasureList[0].vudetaildef.MetaData.SqlFactTableName);
                        string aggregationkeyname = aggregationkeyname2;
                        // Only the outermost subquery applies NOT, so with exclude the fact keys
                        // found for all values together are excluded.
                        filter_qualification = SqlFactTableAliasName + "." + aggregationkeyname + " in (" + ie_all_innerprepare(aggregationkeyname, loopcount, SqlFactTableName, SqlFactTableJoinKey, filList[loopcount], filList.Count(), isNotIn, match_operator, columnFilter, ref filList) + " ) ";

                        newfilter = filter_qualification;
                    }
                    else
                        newfilter = "(" + CTEAlias + "." + vudetaildef.MetaData.SqlFactTableJoinKey + " is " + (isNotIn ? " NOT " : "") + " null ";
                }
            }

            // For drill-through on CHAR/NCHAR columns, the values are resolved to dimension
            // primary keys and the fact join key is filtered by them; other types reuse the
            // qualification.
            if (isDrillThru)
            {
                var zdatetype = vudetaildef.MetaData.DataType;
                var singlevaluedatatype = vudetaildef.MetaData.DataType;
                switch (singlevaluedatatype)
                {
                    case (HLDataType.CHAR):case (HLDataType.NCHAR):
                        {
                            if (isAll)
                            {
                                newfilter = filter_qualification;
                            }
                            else
                            {
                                if (columnFilter != "")
                                {
                                    // "AliasName1" is replaced without its brackets, so
                                    // "[AliasName1]" becomes the bracketed table name.
                                    columnFilter = columnFilter.Replace("AliasName1", vudetaildef.MetaData.SqlTableName1).Replace("[ColumnName1]", vudetaildef.MetaData.SqlColumnName1);
                                }

                                if (!filterValue.ToLower().Contains(nullValueFilterkeyValue))
                                {
                                    
                                    // Example: matching keys 3 and 7 give "(t.fk in (3,7) )", or
                                    // "(t.fk NOT  in (3,7) )" in exclude mode.
                                    var keySet = MetaDataDAL.GetDimension_KeySet(vudetaildef.MetaData.DataType, vudetaildef.MetaData.SqlTableName1,
                                        vudetaildef.MetaData.SqlTableName1_PK, vudetaildef.MetaData.SqlColumnName1, match_operator, filterValue, columnFilter);
                                    
                                    var newFilterList = string.Join(",", keySet.ToArray().Select(n => n.ToString()));
                                    newfilter = "(" + CTEAlias + "." + vudetaildef.MetaData.SqlFactTableJoinKey + (isNotIn ? " NOT " : "") + " in (" + (newFilterList) + ") )";
                                }
                                else
                                    newfilter = "(" + CTEAlias + "." + vudetaildef.MetaData.SqlFactTableJoinKey + " is " + (isNotIn ? " NOT " : "") + " null  )";
                            }
                            break;
                        }
                    default:
                        newfilter = filter_qualification;
                        break;
                }
            }

            // The HAVING variant is handed back through the ref parameter whatever path ran.
            cte2ndhavinglause = having_cte_qual;
            return filter_qualification;
        }

        /// <summary>
        /// Returns the first two bracket groups and the text after them, or an empty list when
        /// there are fewer than two groups. It expects exactly one space between the two groups and
        /// at least one more character after them.
        /// </summary>
        private static List<String> BuildIncludeExclude(string input)
        {
            List<string> values = new List<string>();

            var pattern = @"\[(.*?)\]";

            MatchCollection m = new Regex(pattern).Matches(input);

            if (m.Count > 1)
            {
                // The offset of the remainder is the two groups plus one separating space plus the
                // space after them.
                string tmp1 = m[0].Value + " " + m[1].Value;

                values.Add(m[0].Value.Trim());
                values.Add(m[1].Value.Trim());

                tmp1 = input.Substring(tmp1.Length + 1);
                values.Add(tmp1.Trim());
            }

            return values;

        }

        /// <summary>
        /// Method to get BusinessParamater value
        /// </summary>
        /// <param name="businessParameterId"></param>
        /// <returns></returns>
        private static DTO_BusinessParameter GetBusinessParamaterFilterValue(string businessParameterId)
        {
            // Looks up an available parameter by numeric id, passed as the @Id parameter, and
            // returns null when no row matches.
            string filterValue = "0";
            string businessParameterSql = @"SELECT
                            [Scope] AS [_Scope], 
                            [Name] AS [Name], 
                            [CreatedBy] AS [_CreatedBy], 
                            [CreatedOn] AS [_createdOnDate], 
                            [LastUpdatedOn] AS [_lastUpdatedOnDate], 
                            [Available] AS [Available], 
                            [DataType] AS [_dataTypeString], 
                            [DataTypeLength] AS [DataTypeLength], 
                            [Description] AS [Description], 
                            [ForDepartmentId] AS [ForDepartmentId], 
                            [ForUserId] AS [ForUserId], 
                            [BPValue] AS [BPValue], 
                            [ValidUntil] AS [_validUntilDate], 
                            [IsSecured] AS [IsSecured]
                            FROM BusinessParameters 

							WHERE Available = 'Y'  
							AND Id = @Id ";
            Dictionary<string, object> dctparams = new Dictionary<string, object>() { { "Id", ConvertToInt32(businessParameterId) } };

            return Query<DTO_BusinessParameter>(businessParameterSql, dctparams).FirstOrDefault();
        }

        /// <summary>
        /// Method to compute businessparameter filtervalue selectively.
        /// - today as system date combination
        /// </summary>
        /// <param name="businessParameter"></param>
        /// <returns></returns>
        private static void GetBPComptedValue(ref string filterValue, DTO_BusinessParameter businessParameter)
        {
            // Time parameters become seconds, e.g. "01:30:15" gives 3600 + 1800 + 15 = 5415.
            // Without an h:m:s match the value stays "0", and other types use BPValue as it is.
            string Value = "0";
            HLDataType DataType = EnumParse<HLDataType>(businessParameter.DataType);

            switch (DataType)
            {
                case HLDataType.Time:
                    {
                        //Just the date or time component
                        var m = System.Text.RegularExpressions.Regex.Match(businessParameter.BPValue, @"(\d{1,2}):(\d{1,2}):(\d{1,2})", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                        if (m.Success)
                        {
                            Value = (ConvertToInt32(m.Groups[1].Value) * 60 * 60 + ConvertToInt32(m.Groups[2].Value) * 60 + ConvertToInt32(m.Groups[3].Value)).ToString();
                        }
                        break;
                    }
                default:
                    {
                        Value = businessParameter.BPValue;
                        break;
                    }
            }
        
            // Replaces every "{id}" occurrence of this parameter in the filter text at once.
            filterValue = filterValue.Replace("{" + businessParameter.Id.ToString() + "}", Value);
        }

        /// <summary>
        /// "__" separates multiple values in a filter; inside quoted lists it becomes "','", and
        /// "(unknown)" marks a NULL filter.
        /// </summary>
        const string multipleValueFilterkeyValue = "__";
        const string multipleValueFilterkeyValueInj = "','";
        const string nullValueFilterkeyValue = "(unknown)";

        /// <summary>
        /// Builds one nested SELECT level per value. Level 0 has no key filter and applies NOT when
        /// excluding, and each deeper level n restricts the join key to the dimension keys of value
        /// n-1. Example: two values give loop0 ⊃ loop1 (keys of the first value) ⊃ loop2 (keys of
        /// the second value), leaving the aggregation keys that have fact rows for both.
        /// </summary>
        String ie_all_innerprepare(string aggregationkeyname, int loopcount, string facttablename, string facttablejoinkey,
           string keyvalue, int numberofitems, bool exclude, string matchOperator, string filterCondition, ref string[] filList)
        {
            string looptableName = "loop" + loopcount.ToString();
            string is_query = "";
            var filterValue = MetaDataDAL.GetDimension_KeySet(vudetaildef.MetaData.DataType, vudetaildef.MetaData.SqlTableName1,
                           vudetaildef.MetaData.SqlTableName1_PK, vudetaildef.MetaData.SqlColumnName1, matchOperator, keyvalue, filterCondition);
            var newFilterList = string.Join(",", filterValue.ToArray().Select(n => n.ToString()));

            // Recursion stops when loopcount reaches the number of values; that innermost level
            // filters only by the keys of the last value.
            if (loopcount < numberofitems)
            {
                is_query = " select distinct " + looptableName + "." + aggregationkeyname + " from " + facttablename + " " + looptableName + " where "
                + (loopcount == 0 ? " (1=1) " : looptableName + "." + facttablejoinkey + " in (" + (newFilterList) + ") ") + "  and "
                + looptableName + "." + aggregationkeyname + ((loopcount == 0) && exclude ? " NOT " : "") + " in ( "
                + ie_all_innerprepare(aggregationkeyname, loopcount + 1, facttablename, facttablejoinkey, filList[loopcount], numberofitems, exclude, matchOperator, filterCondition, ref filList) + " ) ";
            }
            else
                is_query = " select distinct " + looptableName + "." + aggregationkeyname + " from " + facttablename + " " + looptableName + " where "
               + looptableName + "." + facttablejoinkey + " in (" + (newFilterList) + ") ";

            return is_query;
        }
        #endregion
    }
}
