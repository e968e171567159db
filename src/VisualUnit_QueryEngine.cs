/*
 * Builds and runs the SQL for a visual unit report and for its drill-through listings, reading
 * table relationships from the MetadataTable and MetadataTableRelation catalog. RunVU_Query
 * forwards to RunVU_Query_WindowingSubQuery. That method prepares a DDTO_VisualUnit_CoreQuery and
 * stores its organize-by list in the lstOrganizeBy field. For each fact group it then builds inner
 * subqueries, whose FROM clauses are chained from catalog relations, and wraps them in a CTE named
 * "cte" plus the group name. The CTEs feed an outer select; drill-through runs instead use a flat
 * join whose extra joins are ordered by GenerateDependencyGraph. The statement is prefixed with
 * SET DATEFIRST and run through the inherited Query unless only its text is wanted. The formula
 * evaluators and GetSingleValueReportValue read lstOrganizeBy, so they depend on a run having set
 * it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using System.Diagnostics;

namespace ValtaTo.DataLayer
{

    /// <summary>
    /// Keeps per-run state in lstOrganizeBy, which each call to RunVU_Query_WindowingSubQuery
    /// overwrites. All SQL goes through the Query method inherited from BaseDAL.
    /// </summary>
    internal class VisualUnit_QueryEngine : BaseDAL
    {
        /// <summary>
        /// Organize-by items of the current run. They are taken from the core query object after
        /// Initialize, then narrowed when only one fact group is in play. The formula evaluators
        /// and GetSingleValueReportValue search this field rather than a parameter, so they only
        /// find items once that assignment has happened.
        /// </summary>
        List<DDTO_VisualUnitDetail_CoreQuery> lstOrganizeBy;

        /// <summary>
        /// Returns catalog relations for the tables named in tablenames, which must already be a
        /// SQL list of quoted names such as 'A','B' because it is pasted inside in (...). The first
        /// select of the union returns relations owned by those tables. The second adds relations
        /// of Map tables that point at more than one of them, found by grouping inner relation rows
        /// per owning table and keeping counts above one.
        /// </summary>
        protected static List<DDTO_MetadataTableRelation_CoreQuery> GetTableRelations_CoreQuery(string tablenames)
        {
            string sqlQuery = " select mtt.TableName as TableName, mt.TableName as RelatedTableName,mtr.fk_Name , LTRIM(RTRIM(mt.PrimaryKeyName)) as PrimaryKeyName, LTRIM(RTRIM(mt.AliasName)) as AliasName,\r\n" +
                               "                                        LTRIM(RTRIM(mtt.AliasName)) as TableAliasName,mtt.TableType as TableType from MetadataTableRelation mtr \r\n" +
                               "                                    inner join MetadataTable mt on LTRIM(RTRIM(mt.Id))= LTRIM(RTRIM(mtr.fk_RelatedTableName))\r\n" +
                               "                                    left join MetadataTable mtt on LTRIM(RTRIM(mtt.Id)) = LTRIM(RTRIM(mtr.fk_TableName))\r\n" +
                               "                                    " + (string.IsNullOrEmpty(tablenames) ? "" : " where  LTRIM(RTRIM(mtt.TableName))" + " in (" + tablenames + ")");

            // UNION rather than UNION ALL, so a relation returned by both halves comes back once.
            sqlQuery += " union ";

            sqlQuery += "select mtt.TableName as TableName, mt.TableName as RelatedTableName,mtr.fk_Name , LTRIM(RTRIM(mt.PrimaryKeyName)) as PrimaryKeyName, LTRIM(RTRIM(mt.AliasName))  as AliasName\r\n" +
                        "                                    , LTRIM(RTRIM(mtt.AliasName)) as TableAliasName,mtt.TableType as TableType from MetadataTableRelation mtr\r\n" +
                        "                                    inner join MetadataTable mt on LTRIM(RTRIM(mt.Id)) = LTRIM(RTRIM(mtr.fk_RelatedTableName))\r\n" +
                        "                                    left join MetadataTable mtt on LTRIM(RTRIM(mtt.Id)) = LTRIM(RTRIM(mtr.fk_TableName))\r\n" +
                        "                                    where mtt.TableName in (select LTRIM(RTRIM(mt_t_inr.TableName)) as TableName from MetadataTableRelation MTR_inr Left Join MetadataTable mt_r_inr on MTR_inr.fk_RelatedTableName=mt_r_inr.Id \r\n" +
                        "                                     Left join MetadataTable mt_t_inr on MTR_inr.fk_TableName=mt_t_inr.Id "+ (string.IsNullOrEmpty(tablenames) ? "" : " where  LTRIM(RTRIM(mt_r_inr.TableName))" + " in  (" + tablenames + " ) group by mt_t_inr.TableName having count(*) > 1) and mtt.TableType = 'Map'");

            // Columns are read back by their SQL aliases below. Most values are trimmed once in
            // SQL with LTRIM/RTRIM and again with Trim when mapped, so padding in the catalog does
            // not reach the generated join text.
            DataSet results = Query(sqlQuery);
            DataRow[] rows = Helper.GetDataSetRows(results).ToArray();

            List<DDTO_MetadataTableRelation_CoreQuery> response = new List<DDTO_MetadataTableRelation_CoreQuery>();

            foreach (DataRow row in rows)
            {
                // TableName is the owning table that holds the foreign key column TableName_FK;
                // RelatedTable is the referenced table, matched on RelatedPK. Both sides keep
                // their catalog alias because the join builder writes ON conditions with aliases,
                // not table names.
                DDTO_MetadataTableRelation_CoreQuery tablerelation = new DDTO_MetadataTableRelation_CoreQuery();
                tablerelation.TableName = Helper.ConvertToString(Helper.GetDataRowFieldValue(row, "TableName")).Trim();
                tablerelation.TableName_Alias = Helper.ConvertToString(Helper.GetDataRowFieldValue(row, "TableAliasName")).Trim();
                tablerelation.TableName_FK = Helper.ConvertToString(Helper.GetDataRowFieldValue(row, "FK_Name")).Trim();
                tablerelation.RelatedTable = Helper.ConvertToString(Helper.GetDataRowFieldValue(row, "RelatedTableName")).Trim();
                tablerelation.RelatedPK = Helper.ConvertToString(Helper.GetDataRowFieldValue(row, "PrimaryKeyName")).Trim();
                tablerelation.RelatedTable_Alias = Helper.ConvertToString(Helper.GetDataRowFieldValue(row, "AliasName")).Trim();
                // Reset on every load. The join builder sets used once a relation has been turned
                // into a join, and later tables in the same FROM clause skip relations already
                // used.
                tablerelation.used = false;
                tablerelation.TableType = Helper.ConvertToString(Helper.GetDataRowFieldValue(row, "TableType")).Trim();
                response.Add(tablerelation);
            }

            return response;
        }

        /// <summary>
        /// Same query as the second half of GetTableRelations_CoreQuery: relations of any table
        /// that points at more than one listed table. It has no Map type filter and no TableType
        /// column, so TableType and used are left at the object's defaults.
        /// </summary>
        protected static List<DDTO_MetadataTableRelation_CoreQuery> GetTableRelations_MultipleJoinQuery(string tablenames)
        {
            string sqlQuery = "select mtt.TableName as TableName, mt.TableName as RelatedTableName,mtr.fk_Name , LTRIM(RTRIM(mt.PrimaryKeyName)) as PrimaryKeyName, LTRIM(RTRIM(mt.AliasName))  as AliasName\r\n" +
                        "                                    , LTRIM(RTRIM(mtt.AliasName)) as TableAliasName from MetadataTableRelation mtr\r\n" +
                        "                                    inner join MetadataTable mt on LTRIM(RTRIM(mt.Id)) = LTRIM(RTRIM(mtr.fk_RelatedTableName))\r\n" +
                        "                                    left join MetadataTable mtt on LTRIM(RTRIM(mtt.Id)) = LTRIM(RTRIM(mtr.fk_TableName))\r\n" +
                        "                                    where mtt.TableName in (select LTRIM(RTRIM(mt_t_inr.TableName)) as TableName from MetadataTableRelation MTR_inr Left Join MetadataTable mt_r_inr on MTR_inr.fk_RelatedTableName=mt_r_inr.Id \r\n" +
                        "                                     Left join MetadataTable mt_t_inr on MTR_inr.fk_TableName=mt_t_inr.Id " + (string.IsNullOrEmpty(tablenames) ? "" : " where  LTRIM(RTRIM(mt_r_inr.TableName))" + " in  (" + tablenames + " ) group by mt_t_inr.TableName having count(*) > 1)"); ;

            DataSet results = Query(sqlQuery);
            DataRow[] rows = Helper.GetDataSetRows(results).ToArray();

            List<DDTO_MetadataTableRelation_CoreQuery> response = new List<DDTO_MetadataTableRelation_CoreQuery>();

            foreach (DataRow row in rows)
            {
                DDTO_MetadataTableRelation_CoreQuery tablerelation = new DDTO_MetadataTableRelation_CoreQuery();
                tablerelation.TableName = Helper.ConvertToString(Helper.GetDataRowFieldValue(row, "TableName")).Trim();
                tablerelation.TableName_Alias = Helper.ConvertToString(Helper.GetDataRowFieldValue(row, "TableAliasName")).Trim();
                tablerelation.TableName_FK = Helper.ConvertToString(Helper.GetDataRowFieldValue(row, "FK_Name")).Trim();
                tablerelation.RelatedTable = Helper.ConvertToString(Helper.GetDataRowFieldValue(row, "RelatedTableName")).Trim();
                tablerelation.RelatedPK = Helper.ConvertToString(Helper.GetDataRowFieldValue(row, "PrimaryKeyName")).Trim();
                tablerelation.RelatedTable_Alias = Helper.ConvertToString(Helper.GetDataRowFieldValue(row, "AliasName")).Trim();

                response.Add(tablerelation);
            }

            return response;
        }

        /// <summary>
        /// Passes every argument unchanged to RunVU_Query_WindowingSubQuery and returns its result.
        /// </summary>
        public DDTO_RunVisualUnitResult RunVU_Query(DTO_User usercontext, DDTO_VisualUnit invu, int dtMeasureId, bool isDrillThru, int drillThruSetId = -1, string searchText = "", bool disableSort = false, List<SearchColumnValues> InputSearchList = null,
            bool skipFetchRowCount = false, string sortColumns = "",bool IsElasticMeasure = false)
        {
            return RunVU_Query_WindowingSubQuery(usercontext, invu, dtMeasureId, isDrillThru, drillThruSetId, searchText, disableSort, InputSearchList, skipFetchRowCount,sortColumns, IsElasticMeasure);
        }

        /// <summary>
        /// Match evaluator for computed-measure formulas. It takes the digits of an
        /// &lt;m&gt;n&lt;/m&gt; token and looks in lstOrganizeBy for a measure (axis M) whose
        /// metadata FieldKey is n, returning that item's QryInnerCTEFieldName. For example,
        /// &lt;m&gt;42&lt;/m&gt; becomes the field name of the measure with FieldKey 42. With no
        /// such measure the token becomes the literal 0, so the formula stays valid SQL.
        /// </summary>
        protected string ReplaceMetadataIdWithQryRawValue(Match m)
        {
            string id = Regex.Match(m.Value, @"\d+").Value;
            int metadataId = Helper.ConvertToInt32(id);

            foreach (var item in lstOrganizeBy)
            {
                if (item.vudetaildef.MetaData.FieldKey == metadataId && item.vudetaildef.AxisType == "M")
                {
                    return item.QryInnerCTEFieldName;
                }
            }

            return "0";
        }
        /// <summary>
        /// Applied to the SQL copy of a formula while the method above is applied to the message
        /// copy; the lookup and the 0 fallback are identical.
        /// </summary>
        protected string ReplaceMetadataIdWithQryValue(Match m)
        {
            string id = Regex.Match(m.Value, @"\d+").Value;
            int metadataId = Helper.ConvertToInt32(id);

            foreach (var item in lstOrganizeBy)
            {
                if (item.vudetaildef.MetaData.FieldKey == metadataId && item.vudetaildef.AxisType == "M")
                {
                    return item.QryInnerCTEFieldName;
                }
            }

            return "0";
        }

        /// <summary>
        /// Match evaluator for &lt;bp&gt;n&lt;/bp&gt; tokens: takes n from the token and returns
        /// that parameter's value as SQL text.
        /// </summary>
        protected string GetBusinessParameterValue(Match m)
        {
            return GetBusinessParameterValue(GetBusinessParameterId(m));
        }

        /// <summary>
        /// Returns a business parameter's stored value as SQL literal text. It defaults to "0" when
        /// the id is zero or below or when no parameter row comes back. With several rows the last
        /// one wins. Values of data type Time are turned into a total number of seconds; any other
        /// type is returned exactly as stored.
        /// </summary>
        protected string GetBusinessParameterValue(int businessParameterId)
        {
            string value = "0";
            if (businessParameterId > 0)
            {
                BusinessParameterDAL businessParameterDAL = new BusinessParameterDAL();
                List<DTO_BusinessParameter> businessParameters = businessParameterDAL.GetBusinessParameterById(businessParameterId);
                if (businessParameters.Count > 0)
                {
                    foreach (DTO_BusinessParameter businessParameter in businessParameters)
                    {
                        value = businessParameter.BPValue;
                        Helper.HLDataType dataType = Helper.EnumParse<Helper.HLDataType>(businessParameter.DataType);
                        switch (dataType)
                        {
                            case Helper.HLDataType.Time:
                                // Accepts a duration that may start at days, hours, minutes or
                                // seconds, each part ending in its letter and separated by colons.
                                // A Time value that does not match keeps its raw text.
                                Match matchTime = Regex.Match(value, @"(?:(?<days>[0-9]{1,3})[dD](?::(?<hours>[01]?\d|2[0-3])[hH](?::(?<minutes>[0-5]?\d)[mM](?::(?<seconds>[0-5]?\d)[sS])?)?)?|(?<hours>[01]?\d|2[0-3])[hH](?::(?<minutes>[0-5]?\d)[mM](?::(?<seconds>[0-5]?\d)[sS])?)?|(?<minutes>[0-5]?\d)[mM](?::(?<seconds>[0-5]?\d)[sS])?|(?<seconds>[0-5]?\d)[sS])", RegexOptions.IgnoreCase);
                                if (matchTime.Success)
                                {
                                    int days = Helper.ConvertToInt32(matchTime.Groups["days"].Value);
                                    int hours = Helper.ConvertToInt32(matchTime.Groups["hours"].Value);
                                    int minutes = Helper.ConvertToInt32(matchTime.Groups["minutes"].Value);
                                    int seconds = Helper.ConvertToInt32(matchTime.Groups["seconds"].Value);

                                    // Days, hours and minutes are scaled to seconds, so
                                    // 1d:2h:3m:4s gives 86400 + 7200 + 180 + 4 = 93784.
                                    double lValue = (days * 24 * 60 * 60) + (hours * 60 * 60) + (minutes * 60) + (seconds);

                                    value = lValue.ToString();
                                }
                                break;
                        }
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// Takes the first run of digits in the match, so &lt;bp&gt;17&lt;/bp&gt; yields 17.
        /// </summary>
        protected int GetBusinessParameterId(Match m)
        {
            string id = Regex.Match(m.Value, @"\d+").Value;
            return Helper.ConvertToInt32(id);
        }

        /// <summary>
        /// Finds the single-value-report measure with this id among the measures in lstOrganizeBy
        /// and returns the first cell of the first table of its stored result, or 0 when no such
        /// measure exists. A matched measure must carry a result with at least one table and one
        /// row, or the indexing throws.
        /// </summary>
        protected double GetSingleValueReportValue(List<DDTO_VisualUnitDetail_CoreQuery> lstOrganize, int singleValueReportId)
        {
            double value = 0;
            var singleValueMeasure = lstOrganizeBy.Where(m => m.vudetaildef.AxisType == "M" && m.vudetaildef.AxisSubType == Helper.AxisSubType.SingleValueReport && m.vudetaildef.SingleValueReportId == singleValueReportId).FirstOrDefault();
            if (singleValueMeasure != null)
            {
                DataSet dataSet = singleValueMeasure.vudetaildef.SVUResult.VisualUnitData;
                value = Helper.ConvertToDouble(dataSet.Tables[0].Rows[0][0].ToString());
            }
            return value;
        }

        /// <summary>
        /// Builds the report SQL in stages. First a guard requires at least one filter, and
        /// drill-through runs load their set. Then one CTE is built per fact group, computed
        /// measures are resolved, and the outer select is assembled with ranking and paging.
        /// Finally the statement runs with timing. Elastic measures return only the first inner
        /// query text. When invu.BuildQuery is set, the SQL is returned in SqlString without being
        /// run. Any exception is logged with the SQL built so far and rethrown.
        /// </summary>
        public DDTO_RunVisualUnitResult RunVU_Query_WindowingSubQuery(DTO_User userContext, DDTO_VisualUnit invu, int dtMeasureId, bool isDrillThru, int drillThruSetId = -1, string searchText = "", bool disableSort = false,
            List<SearchColumnValues> InputSearchList = null,
             bool skipFetchRowCount = false, string sortColumns = "", bool IsElasticMeasure = false)
        {
            // Declared outside the try so the catch block can attach whatever SQL has been built
            // to the exception.
            string sqlCTE = "";
            List<String> lstSearchClauseItems = new List<string>();
            string searchClauseItems = "", searchClause = "";
            string fromClause = string.Empty;
            bool useNOlock;
            // Lower-case aliases already declared in a FROM clause. The drill-through join step
            // checks it to spot an alias that would otherwise be declared twice.
            List<string> listunjoinedtables = new List<String>();
            string sortoderby = string.Empty;

            try
            {

                // Defaults to yes, so the fact table gets WITH (NOLOCK) unless the setting turns
                // it off; elastic queries never get the hint.
                useNOlock = Helper.ConvertToBool(AppSettingDAL.AppSettingValue("UseNOLOCK", "yes"));
                DDTO_VisualUnit_CoreQuery corequeryObj = new DDTO_VisualUnit_CoreQuery(invu, userContext);
                var newrundef = new DDTO_RunVisualUnitResult();
                // A run with no filter is refused before any SQL is built; the result carries only
                // the message, null data and -1 as the database time.
                if (corequeryObj.NewQ_FilterableList.Count() <= 0)
                {
                    newrundef.DimensionValues = null;
                    newrundef.VisualUnitData = null;
                    newrundef.DbTimeInMillisecs = -1;
                    newrundef.VURunMessage = "Please add at least one filter, typically with a date range, such as Date of Service.";
                    return newrundef;
                }


                string selectClause = string.Empty;
                string groupByClause = string.Empty;

                string drillThruFromTableSql = String.Empty;
                string drillThruFromTableSql_PK = String.Empty;
                string drillthrufacttable_alias = string.Empty;
                DDTO_DrillThruSet ddtoDrillThruSet = null;
                string drillthrufacttable_name = string.Empty;
                string leftjoin_Pk = string.Empty;
                string leftjoin_Name = string.Empty;

                DDTO_MetadataTableRelation_CoreQuery drillThruTableRelation = null;

                if (isDrillThru)
                {
                    // When the drill-through set cannot be found, the still-empty result object is
                    // returned with no message.
                    ddtoDrillThruSet = VisualUnitDrillThruDAL.GetDrillThruSet(drillThruSetId, dtMeasureId);
                    if (ddtoDrillThruSet == null)
                    {
                        return newrundef;
                    }

                    // Sort choice: empty when disableSort is set. Otherwise the caller's
                    // sortColumns when they are given for a real set id (not -1), else the set's
                    // stored sort columns.
                    newrundef.SortColumns = disableSort ? "" : (!String.IsNullOrEmpty(sortColumns) && drillThruSetId != -1) ? sortColumns : ddtoDrillThruSet.SortColumns;
                    // Holds the drill set's fact group name, not a SQL clause; the fact group loop
                    // compares against it to skip every other group.
                    groupByClause = ddtoDrillThruSet.FactGroupName;
                    drillThruFromTableSql = ddtoDrillThruSet.FromTableQuery;
                    drillThruFromTableSql_PK = ddtoDrillThruSet.FromTableQuery_PK;
                    drillthrufacttable_alias = ddtoDrillThruSet.DeepestFactTable_Alias;
                }

                // Initialize must run before the organize-by list is copied, since the list is
                // read from the core query object afterwards.
                corequeryObj.Initialize();
                this.lstOrganizeBy = corequeryObj.lstOrganizeBy;

                // True when there is no X or Y axis item. In that case inner subqueries and fact
                // group CTEs are combined with cross join, because there is no dimension column to
                // join them on.
                bool BusinessRuleJoin = (corequeryObj.NewQ_XAxisList.Count() != 0 || corequeryObj.NewQ_YAxisList.Count() != 0) ? false : true;

                #region Measure Fact Table & distinct fact groups

                try
                {
                    // An id of zero or below means the first measure's FieldKey. An empty measure
                    // list throws here, and the catch tags the exception with a configuration
                    // message before rethrowing.
                    if (dtMeasureId <= 0)
                        dtMeasureId = corequeryObj.NewQ_MeasureList[0].vudetaildef.MetaData.FieldKey;
                }
                catch (Exception e)
                {
                    string UserType1ErrorMsg = string.Format("<br/><b>Message</b>: {0} <br/><b>StackTrace</b>: {1}", "NewQ_measurelist in vuqueryengine is empty.Measure is misconfigure.", e.StackTrace);
                    // The outer catch checks this key and keeps the message set here instead of
                    // writing its own.
                    e.Data.Add("UserType1ErrorMsg", UserType1ErrorMsg);
                    throw e;
                }

                //fact tablename required for reverting joins
                List<string> MeasureFactTable = corequeryObj.NewQ_MeasureList.Select(x => x.vudetaildef.MetaData.SqlFactTableName).Distinct().ToList();

                // One entry per distinct fact group of the real measures. Computed formulas and
                // Matrix or Geometry measures do not contribute a group.
                IEnumerable<string> lstFactGroups = lstOrganizeBy
                                                    .Where(item => item.vudetaildef.AxisType == "M" && !string.Equals(item.vudetaildef.MetaData.SqlColumnFunctionText, "Computed", StringComparison.OrdinalIgnoreCase) &&
                                                    item.vudetaildef.MetaData.DataType != Helper.HLDataType.Matrix && item.vudetaildef.MetaData.DataType != Helper.HLDataType.Geometry)
                                                    .Select(item => item.vudetaildef.MetaData.SqlFactGroupName).Distinct();

                // For drill-through only the drill set's fact group is kept, matched
                // case-insensitively.
                if (isDrillThru) lstFactGroups = lstOrganizeBy.Where(item => item.vudetaildef.AxisType == "M" && string.Equals(item.vudetaildef.MetaData.SqlFactGroupName, ddtoDrillThruSet.FactGroupName, StringComparison.OrdinalIgnoreCase)).Select(item => item.vudetaildef.MetaData.SqlFactGroupName).Distinct();

                // With exactly one fact group, items from other groups are dropped. An item stays
                // when it is in that group, is a BusinessParameter or SingleValueReport subtype,
                // or is computed. This narrows the field the formula evaluators search, so a
                // formula can only resolve measures that survive here.
                if (lstFactGroups.Distinct().Count() == 1)
                {
                    string singlefactgroup = lstFactGroups.Distinct().First();
                    lstOrganizeBy = lstOrganizeBy.Where(item => !(!String.Equals(item.vudetaildef.MetaData.SqlFactGroupName, singlefactgroup, StringComparison.OrdinalIgnoreCase)
                                                                                        && item.vudetaildef.AxisSubType != Helper.AxisSubType.BusinessParameter
                                                                                        && item.vudetaildef.AxisSubType != Helper.AxisSubType.SingleValueReport)
                                                                                        || item.vudetaildef.MetaData.SqlColumnFunctionText == "Computed").ToList();
                }

                foreach (string factgroup in lstFactGroups)
                {
                    // During drill-through only the drill set's fact group is processed.
                    if (isDrillThru && !string.Equals(groupByClause, factgroup, StringComparison.OrdinalIgnoreCase)) continue;

                    #region list of descendent tables and their relationship

                    //List of all the visuals and filters including relationships exists for those tables
                    IEnumerable<DDTO_VisualUnitDetail_CoreQuery> lstAllVisuals = lstOrganizeBy.Where(item => String.Equals(item.vudetaildef.MetaData.SqlFactGroupName, factgroup, StringComparison.OrdinalIgnoreCase));
                    // Items from the core query's AND/OR list for this group. Their filters are
                    // ORed together, while the main filters are ANDed.
                    IEnumerable<DDTO_VisualUnitDetail_CoreQuery> lstRelationVisuals = corequeryObj.ANDORlstOrganizeBy.Where(item => String.Equals(item.vudetaildef.MetaData.SqlFactGroupName, factgroup, StringComparison.OrdinalIgnoreCase));

                    // Each distinct inner subquery name of this group becomes one parenthesised
                    // subquery in the group's CTE.
                    IEnumerable<string> innersubqueryname = lstAllVisuals.Where(item => !String.IsNullOrEmpty(item.QryInnerTmpName) && String.Equals(item.vudetaildef.MetaData.SqlFactGroupName, factgroup, StringComparison.OrdinalIgnoreCase)).Select(item => item.QryInnerTmpName).Distinct();

                    List<DDTO_VisualUnitDetail_CoreQuery> lstInnerFromSubQueries = new List<DDTO_VisualUnitDetail_CoreQuery>();

                    string subQueryNames = string.Empty;
                    string prevInnerSubQueryName = string.Empty;
                    #endregion

                    foreach (var innersubqueryname_item in innersubqueryname)
                    {
                        // Names starting with inner (any case) get a GROUP BY on the X/Y columns;
                        // other subqueries are not grouped. Each name must be at least five
                        // characters long or Substring throws.
                        bool isInnerSubQuery = string.Equals(innersubqueryname_item.Substring(0, 5), "inner", StringComparison.OrdinalIgnoreCase);

                        // complete list of fact tables along with alias, that has been used to select columns from / for filter / for drillthru
                        var listfacttables_wholeobject = lstAllVisuals
                                                            .Where(item => !String.IsNullOrEmpty(item.vudetaildef.MetaData.SqlFactTableName) || String.Equals(item.vudetaildef.MetaData.SqlFactTableName, item.vudetaildef.MetaData.SqlTableName1, StringComparison.OrdinalIgnoreCase))
                                                            .Select(item => new { SqlFactTableName = item.vudetaildef.MetaData.SqlFactTableName, SqlFactTableAliasName = item.vudetaildef.MetaData.SqlFactTableAliasName, SqlFactTableName_PK = item.vudetaildef.MetaData.SqlFactTableName_PK }).Distinct();

                        // Builds the quoted list passed to GetTableRelations_CoreQuery. For fact
                        // tables A and B the result is " 'A','B'", the leading space coming from
                        // the first pass.
                        string factTableNames = string.Empty;

                        foreach (var factablename_item in listfacttables_wholeobject)
                        {
                            factTableNames = factTableNames + (!String.IsNullOrEmpty(factTableNames) ? "," : " ") + "'" + factablename_item.SqlFactTableName + "'";
                        }

                        // Relations owned by these fact tables plus Map tables bridging them. The
                        // same list is also used to choose between outer and inner joins for Map
                        // tables.
                        var relatedtableslist = GetTableRelations_CoreQuery(factTableNames);

                        // Rank per table, deciding the order in which tables are placed into the
                        // FROM clause. Add throws if one fact table name appears with two
                        // different aliases or keys, because the distinct step above compares all
                        // three properties.
                        Dictionary<string, int> factableCounts = new Dictionary<string, int>();

                        foreach (var factablename_item in listfacttables_wholeobject)
                            factableCounts.Add(factablename_item.SqlFactTableName, 0);

                        // Relations whose referenced table is one of the fact tables. These drive
                        // the join chain, and their used flags change as joins are written.
                        var relatedTablePath = relatedtableslist
                                                .SelectMany(item => listfacttables_wholeobject, (item, factTable) => new { item, factTable })
                                                .Where(e => String.Equals(e.item.RelatedTable, e.factTable.SqlFactTableName, StringComparison.OrdinalIgnoreCase))
                                                .Select(e => e.item);

                        // Tables that hold a foreign key to one of the measure fact tables.
                        var RelatedtoMesaureFactTable = relatedtableslist.Where(item => MeasureFactTable.ConvertAll(x => x.ToLower()).Contains(item.RelatedTable.ToLower())).Select(item => item.TableName);
                        // Those referenced tables that are themselves in the set above, that is
                        // tables sitting between a measure fact table and a table that refers to
                        // them.
                        var RelatedMesaureFactTable = relatedtableslist.Where(item => RelatedtoMesaureFactTable.ToList<string>().ConvertAll(x => x.ToLower()).Contains(item.RelatedTable.ToLower())).Select(item => item.RelatedTable);

                        // One group per owning table; a group with two relations marks a table
                        // that bridges two fact tables.
                        var groupedtablepath_2 = relatedTablePath
                                                .GroupBy(R => R.TableName).Select(grp => grp.ToList())
                                                .ToList();

                        // True whenever any grouped path exists. It allows a second full join per
                        // table and stops the already-placed check below from skipping relations.
                        bool TableCountat2 = groupedtablepath_2.Count() > 0 ? true : false;

                        foreach (var grp in groupedtablepath_2)
                        {
                            var groupTableName = grp.Distinct().Select(R => R.TableName).First().ToString();

                            // A table not yet ranked is added only when it owns exactly two
                            // relations, which gives the bridging table its own place in the FROM
                            // ordering.
                            if (!factableCounts.Keys.ToList<string>().ConvertAll(x => x.ToLower()).Contains(groupTableName.ToLower()) && grp.Count() == 2)
                                factableCounts.Add(groupTableName, grp.Count());
                        }

                        var factableCounts_copy = new Dictionary<string, int>(factableCounts);

                        // Ranks: 0 for a measure fact table, 1 for a table that references a
                        // measure fact table and is itself referenced, 2 for one that only
                        // references it, 3 for the rest. Iterating a copy lets the original be
                        // updated inside the loop. Sorting by rank next puts the measure fact
                        // table into the {F} placeholder before any join refers to its alias.
                        foreach (var entry in factableCounts_copy)
                        {
                            if (MeasureFactTable.ConvertAll(x => x.ToLower()).Contains(entry.Key.ToLower()))
                                factableCounts[entry.Key] = 0;

                            else if (RelatedtoMesaureFactTable.ToList<string>().ConvertAll(x => x.ToLower()).Contains((entry.Key.ToLower())) && RelatedMesaureFactTable.ToList<string>().ConvertAll(x => x.ToLower()).Contains((entry.Key.ToLower())))
                                factableCounts[entry.Key] = 1;

                            else if (RelatedtoMesaureFactTable.ToList<string>().ConvertAll(x => x.ToLower()).Contains((entry.Key.ToLower())))
                                factableCounts[entry.Key] = 2;

                            else
                                factableCounts[entry.Key] = 3;
                        }

                        // LINQ orderby is a stable sort, so tables with equal rank keep their
                        // dictionary enumeration order.
                        var factTableCounts = from entry in factableCounts orderby entry.Value select entry;

                        // {F} is the placeholder the measure fact table replaces; the FROM clause
                        // is rebuilt from scratch for each inner subquery.
                        fromClause = IsElasticMeasure ? "{F}" : "{F} " + (useNOlock ? " WITH (NOLOCK) " : " ");
                        string factablename = string.Empty;

                        // Names of tables already written into this FROM clause, compared
                        // case-insensitively.
                        List<string> listrownames = new List<string>();

                        foreach (var factablepairs in factTableCounts)
                        {
                            factablename = factablepairs.Key;

                            //Relation join only
                            List<DDTO_MetadataTableRelation_CoreQuery> joinRHSitems = new List<DDTO_MetadataTableRelation_CoreQuery>(relatedTablePath.Where(factableitem => String.Equals(factableitem.TableName, factablename, StringComparison.OrdinalIgnoreCase) && (!factableitem.used)));

                            // A table already written that has no unused relations left adds
                            // nothing, so it is skipped.
                            if (listrownames.ConvertAll(x => x.ToLower()).Contains(factablename.ToLower()) && joinRHSitems.Count() == 0)
                                continue;


                            // A measure fact table fills {F} with its name and alias, or its name
                            // alone for elastic queries, and its alias is recorded as taken.
                            if (MeasureFactTable.ConvertAll(x => x.ToLower()).Contains(factablename.ToLower()))
                            {
                                var factitem = listfacttables_wholeobject.Where(item => String.Equals(item.SqlFactTableName, factablename, StringComparison.OrdinalIgnoreCase)).First();
                                fromClause = IsElasticMeasure ? fromClause.Replace("{F}", String.Format(" {0} ", factablename)) : fromClause.Replace("{F}", String.Format(" {0} {1} ", factablename, factitem.SqlFactTableAliasName));

                                if (!listunjoinedtables.Contains(factitem.SqlFactTableAliasName.ToLower()))
                                {
                                    listunjoinedtables.Add(factitem.SqlFactTableAliasName.ToLower());
                                }
                                listrownames.Add(factablename);

                                //prepare sort columns
                                if (String.IsNullOrEmpty(newrundef.SortColumns) && !String.IsNullOrEmpty(drillThruFromTableSql_PK))
                                {
                                    // Default drill-through sort when none was chosen and the set
                                    // has a from-table key, for example ORDER BY f.Id with f.[Id]
                                    // asc as the reported sort columns.
                                    sortoderby = String.Format("ORDER BY {0}.{1}", drillthrufacttable_alias, drillThruFromTableSql_PK);
                                    newrundef.SortColumns = string.Format("{0}.[{1}] asc", drillthrufacttable_alias, drillThruFromTableSql_PK);
                                }
                            }

                            // Marks this table's relations as used before writing them.
                            // joinRHSitems was captured first, so the loop below still writes
                            // them, while later tables no longer pick them up.
                            foreach (var joinitem in relatedTablePath.Where(factableItem => String.Equals(factableItem.TableName, factablename, StringComparison.OrdinalIgnoreCase) && !factableItem.used).ToList())
                            {
                                joinitem.used = true;
                            }

                            // to manage the same tables joined in Left join section
                            var joinitemcount = 0;
                            // Counts the relations written for this table. The first one, or the
                            // first two when TableCountat2 is set, become full join clauses; any
                            // further relation only adds an and condition to the ON clause written
                            // last.
                            foreach (var joinitem in joinRHSitems)
                            {

                                // Without a grouped path, a relation whose owning table is already
                                // in the FROM clause is not written again.
                                if (listrownames.ConvertAll(x => x.ToLower()).Contains(joinitem.TableName.ToLower()) && !TableCountat2)
                                {
                                    continue;
                                }

                                if (joinitemcount == 0 || (TableCountat2 && joinitemcount < 2))
                                {
                                    // A Map table joins left outer, so a fact row without a
                                    // mapping row is kept; any other table joins inner.
                                    var tableType = relatedtableslist.Where(x => string.Equals(x.TableName, joinitem.TableName, StringComparison.OrdinalIgnoreCase)).FirstOrDefault()?.TableType == "Map" ? "left outer" : "inner";
                                    var factablestr = String.Format(" {0} {1} ", joinitem.TableName, joinitem.TableName_Alias);
                                    var rhstr = String.Format(" {0} {1} ", joinitem.RelatedTable, joinitem.RelatedTable_Alias);
                                    String joinwithcondstring = String.Empty;

                                    // Positions used to tell which side of the relation is already
                                    // present: the owning table text, the referenced table text
                                    // and the {0} insertion marker. Table texts are matched as "
                                    // name alias " with surrounding spaces, ignoring case.
                                    int IndexOfFactablestr = fromClause.IndexOf(factablestr, StringComparison.CurrentCultureIgnoreCase);
                                    int IndexOfJoinStr = fromClause.IndexOf(rhstr, StringComparison.CurrentCultureIgnoreCase);
                                    int factablemarker = fromClause.IndexOf("{0}");

                                    //Measure fact table will not get printed if we break before.
                                    if ((IndexOfFactablestr >= 0 && IndexOfJoinStr >= 0 && factablemarker >= -1))
                                    {
                                        continue;
                                    }
                                    if ((IndexOfFactablestr >= 0 && IndexOfJoinStr >= 0 && factablemarker >= 0))
                                    {
                                        if ((factablemarker > IndexOfFactablestr) && (factablemarker < IndexOfJoinStr)) IndexOfJoinStr = -1;
                                        else if ((factablemarker < IndexOfFactablestr) && (factablemarker > IndexOfJoinStr)) IndexOfFactablestr = -1;  //positioned before factable
                                        else
                                        {
                                            continue;
                                        }
                                    }

                                    // Owning table present: join the referenced table on its key
                                    // against the owning alias's foreign key. For example, table R
                                    // alias r with key Id, owner alias o and key R_Id gives inner
                                    // join R r on r.Id = o.R_Id. With a pending marker the join is
                                    // spliced in at the marker, otherwise it is appended.
                                    if (IndexOfFactablestr >= 0)   //positioned after
                                    {

                                        joinwithcondstring = string.Format(" {0} join {1} {2} on {2}.{3} = {4}.{5} ",
                                                                    tableType,
                                                                            joinitem.RelatedTable,
                                                                            joinitem.RelatedTable_Alias,
                                                                            joinitem.RelatedPK,
                                                                            joinitem.TableName_Alias,
                                                                            joinitem.TableName_FK);

                                        if (factablemarker >= 0) fromClause = fromClause.Replace("{0}", joinwithcondstring);
                                        else fromClause += joinwithcondstring;
                                        listrownames.Add(joinitem.RelatedTable);

                                        if (!listunjoinedtables.Contains(joinitem.RelatedTable_Alias.ToLower()))
                                        {
                                            listunjoinedtables.Add(joinitem.RelatedTable_Alias.ToLower());
                                        }
                                    }
                                    else if (IndexOfJoinStr >= 0)    //positioned before
                                    {
                                        // Referenced table present: join the owning table instead,
                                        // on its foreign key against the referenced alias's key.
                                        joinwithcondstring = string.Format(" {0} join {1} {2} on {2}.{3} = {4}.{5} ",
                                                                                tableType,
                                                                                joinitem.TableName,
                                                                                joinitem.TableName_Alias,
                                                                                joinitem.TableName_FK,
                                                                                joinitem.RelatedTable_Alias,
                                                                                joinitem.RelatedPK);


                                        if (factablemarker >= 0) fromClause = fromClause.Replace("{0}", joinwithcondstring);
                                        else fromClause += joinwithcondstring;
                                        listrownames.Add(joinitem.TableName);

                                        if (!listunjoinedtables.Contains(joinitem.TableName_Alias.ToLower()))
                                        {
                                            listunjoinedtables.Add(joinitem.TableName_Alias.ToLower());
                                        }
                                    }
                                    else
                                    {
                                        // Neither side present yet. If {F} is still unfilled with
                                        // no marker, or a marker exists and the owning alias is
                                        // already referenced, the owning table is joined against
                                        // the referenced alias. Otherwise the referenced table is
                                        // joined and a {0} marker is left in front of it.
                                        if ((factablemarker > 0 && fromClause.IndexOf(joinitem.TableName_Alias + ".", StringComparison.CurrentCultureIgnoreCase) > 0) || (fromClause.IndexOf("{F}", StringComparison.CurrentCultureIgnoreCase) > -1 && factablemarker == -1))
                                        {
                                            joinwithcondstring = string.Format(" {0} join {1} {2} on {2}.{3} = {4}.{5} ",
                                                                                    tableType,
                                                                                    joinitem.TableName,
                                                                                    joinitem.TableName_Alias,
                                                                                    joinitem.TableName_FK,
                                                                                    joinitem.RelatedTable_Alias,
                                                                                    joinitem.RelatedPK);


                                            if (factablemarker > 0) fromClause = fromClause.Replace("{0}", joinwithcondstring);
                                            else fromClause += joinwithcondstring;
                                            listrownames.Add(joinitem.TableName);

                                            if (!listunjoinedtables.Contains(joinitem.TableName_Alias.ToLower()))
                                            {
                                                listunjoinedtables.Add(joinitem.TableName_Alias.ToLower());
                                            }
                                        }
                                        else
                                        {
                                            // The marker sits before this join, so a later Replace
                                            // of {0} places the linking join ahead of it. Any
                                            // marker still left over is removed after the loop.
                                            fromClause += (" {0} " + string.Format(" {0} join {1} {2} on {2}.{3} = {4}.{5} ",
                                                                                    tableType,
                                                                                    joinitem.RelatedTable,
                                                                                    joinitem.RelatedTable_Alias,
                                                                                    joinitem.RelatedPK,
                                                                                    joinitem.TableName_Alias,
                                                                                    joinitem.TableName_FK));

                                            listrownames.Add(joinitem.RelatedTable);

                                            if (!listunjoinedtables.Contains(joinitem.RelatedTable_Alias.ToLower()))
                                            {
                                                listunjoinedtables.Add(joinitem.RelatedTable_Alias.ToLower());
                                            }
                                        }
                                    }

                                }
                                else
                                {
                                    // Extra relation for the same table: appended as and o.FK =
                                    // r.PK, which extends the ON clause written last.
                                    fromClause += string.Format(" {0} {1}.{2} = {3}.{4} "," and ",
                                                                    joinitem.TableName_Alias,
                                                                    joinitem.TableName_FK,
                                                                    joinitem.RelatedTable_Alias,
                                                                    joinitem.RelatedPK);
                                    if (!listunjoinedtables.Contains(joinitem.TableName_Alias.ToLower()))
                                    {
                                        listunjoinedtables.Add(joinitem.TableName_Alias.ToLower());
                                    }
                                }

                                joinitemcount++;
                            }

                        }

                        // Drops any unused insertion marker so it does not reach the SQL.
                        fromClause = fromClause.Replace("{0}", "");

                        string selectClause_extracols = string.Empty;
                        selectClause = string.Empty;

                        // Drill through
                        if (isDrillThru)
                        {
                            selectClause = string.Format(" {0}.{1} as {2} ", drillthrufacttable_alias, drillThruFromTableSql_PK, drillThruFromTableSql_PK);

                            // dtMeasureId must name a measure in this fact group, since its
                            // metadata is read directly from the match.
                            var measureIndrillThru = lstAllVisuals.Where(vuDet => vuDet.vudetaildef.AxisType == "M" && vuDet.vudetaildef.MetaData.FieldKey == dtMeasureId).FirstOrDefault();
                            var measureFactTablealias = measureIndrillThru.vudetaildef.MetaData.SqlAliasName1;
                            var measureFactpk = measureIndrillThru.vudetaildef.MetaData.SqlFactTableName_PK;
                            // The drilled measure's fact table key is the only inner column. Its
                            // table name, alias and key are kept for the drill-through join tree.
                            // The catalog relation from the drill set's from-table to that table
                            // supplies the foreign key used when the from-table is joined.
                            selectClause = string.Format(" {0}.{1} as {2} ", measureFactTablealias, measureFactpk, measureFactpk);
                            drillthrufacttable_name = measureIndrillThru.vudetaildef.MetaData.SqlTableName1;
                            leftjoin_Name = measureIndrillThru.vudetaildef.MetaData.SqlAliasName1;
                            leftjoin_Pk = measureIndrillThru.vudetaildef.MetaData.SqlTableName1_PK;
                            var tablerelations = GetTableRelations_CoreQuery("'" + drillThruFromTableSql + "'");
                            drillThruTableRelation = tablerelations.Where(item => string.Equals(item.TableName, drillThruFromTableSql, StringComparison.OrdinalIgnoreCase) && string.Equals(item.RelatedTable, drillthrufacttable_name, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                        }
                        else
                        {
                            // Inner select for a normal run: all non-filter items plus filters on
                            // key integers. From those, this subquery's measures and every X/Y
                            // item are written as " col as field ".
                            var selectColumns = lstAllVisuals.Where(vuDet => vuDet.vudetaildef.AxisType != "F" || (vuDet.vudetaildef.AxisType == "F" && vuDet.vudetaildef.MetaData.DataType == Helper.HLDataType.KeyInteger));
                            var selectcolumnname = selectColumns.Where(vuDet => (vuDet.vudetaildef.AxisType == "M" && String.Equals(innersubqueryname_item, vuDet.QryInnerTmpName, StringComparison.OrdinalIgnoreCase)) || (vuDet.vudetaildef.AxisType != "M" && vuDet.vudetaildef.AxisType != "F"))
                                                                .Select(vuDet => String.Format(" {0} as {1} ", vuDet.QryInnerCTEColName, vuDet.QryInnerCTEFieldName)).Distinct();

                            // Elastic queries select bare column expressions without aliases.
                            if (selectColumns != null & IsElasticMeasure)
                            {
                                selectcolumnname = selectColumns.Where(vuDet => (vuDet.vudetaildef.AxisType == "M" && String.Equals(innersubqueryname_item, vuDet.QryInnerTmpName, StringComparison.OrdinalIgnoreCase)) || (vuDet.vudetaildef.AxisType != "M" && vuDet.vudetaildef.AxisType != "F"))
                                                                .Select(vuDet => String.Format(" {0} ", vuDet.QryInnerCTEColName)).Distinct();
                            }

                            selectcolumnname = selectcolumnname.Distinct();

                            // Columns are joined with commas; no matching columns gives an empty
                            // select list.
                            var selectclausestring = selectcolumnname.Count() > 0 ? selectcolumnname.Aggregate((current, next) => current + ", " + next) : "";

                            selectClause = selectclausestring;
                        }

                        // Adds a join for each dimension table that is not yet in the FROM text as
                        // "table alias", linking its key to the fact alias's join key. Map tables
                        // join left outer; others use the item's QryInnerCTEJoinType. The Contains
                        // test reads fromClause lazily, and Count and Aggregate both enumerate it
                        // before fromClause is extended, so both see the same state.
                        var selectcolumnnames = lstAllVisuals.Union(lstRelationVisuals)
                                               .Where(vuDet => !string.Equals(vuDet.vudetaildef.MetaData.SqlTableName1, vuDet.vudetaildef.MetaData.SqlFactTableName, StringComparison.OrdinalIgnoreCase)
                                                                        && !string.IsNullOrEmpty(vuDet.vudetaildef.MetaData.SqlFactTableName)
                                                                        && (!string.IsNullOrEmpty(fromClause)
                                                                        && !fromClause.ToLower().Contains($"{vuDet.vudetaildef.MetaData.SqlTableName1} {vuDet.vudetaildef.MetaData.SqlAliasName1}".ToLower())))
                .Select(vuDet => String.Format(" {5} join {0} {1} on {1}.{2} = {3}.{4} ",
                                                            vuDet.vudetaildef.MetaData.SqlTableName1,
                                                            vuDet.vudetaildef.MetaData.SqlAliasName1,
                                                            vuDet.vudetaildef.MetaData.SqlTableName1_PK,
                                                            vuDet.vudetaildef.MetaData.SqlFactTableAliasName,
                                                            vuDet.vudetaildef.MetaData.SqlFactTableJoinKey,
                                                            relatedtableslist.Where(x => string.Equals(x.TableName, vuDet.vudetaildef.MetaData.SqlTableName1, StringComparison.OrdinalIgnoreCase)).FirstOrDefault()?.TableType == "Map" ? "left outer" : vuDet.QryInnerCTEJoinType))
                                                .Distinct();



                        var fromclausestring = "";

                        fromclausestring = selectcolumnnames.Count() > 0 ? selectcolumnnames.Aggregate((current, next) => current + " " + next) : "";

                        fromClause += fromclausestring;

                        // Every alias these visuals use is marked as taken, so the drill-through
                        // join step can rename an alias that would clash.
                        listunjoinedtables.AddRange(lstAllVisuals.Select(x => x.vudetaildef.MetaData.SqlAliasName1.ToLower()).ToList<string>());
                        listunjoinedtables.AddRange(lstRelationVisuals.Select(x => x.vudetaildef.MetaData.SqlAliasName1.ToLower()).ToList<string>());

                        // prepare where clause conditions
                        var whereClause_extraFilters = lstAllVisuals
                            .Where(vuDet => !String.IsNullOrEmpty(vuDet.QrySqlFilter) && ((vuDet.vudetaildef.AxisType == "F" && vuDet.vudetaildef.MetaData.DataType != Helper.HLDataType.KeyInteger)
                                                            || (vuDet.vudetaildef.AxisType == "X" || vuDet.vudetaildef.AxisType == "Y")))
                            .Select(vuDet => String.Format("{0}", vuDet.QrySqlFilter)).Distinct();

                        // Filters come from non-key filter items and from X/Y items that carry a
                        // SQL filter. The main list is later ANDed; the relationship list is ORed
                        // inside one parenthesised group.
                        var whereClause_extraFilters_relationshipdatatables = lstRelationVisuals
                            .Where(vuDet => !String.IsNullOrEmpty(vuDet.QrySqlFilter) && ((vuDet.vudetaildef.AxisType == "F" && vuDet.vudetaildef.MetaData.DataType != Helper.HLDataType.KeyInteger)
                                                            || (vuDet.vudetaildef.AxisType == "X" || vuDet.vudetaildef.AxisType == "Y")))
                            .Select(vuDet => String.Format("{0}", vuDet.QrySqlFilter)).Distinct();

                        if (isDrillThru)
                        {
                            // Drill-through also applies the drilled measure's own filter from
                            // this fact group.
                            var whereClause_drillthrumeasure = lstAllVisuals
                                .Where(vuDet => vuDet.vudetaildef.AxisType == "M" && String.Equals(vuDet.vudetaildef.MetaData.SqlFactGroupName, factgroup, StringComparison.OrdinalIgnoreCase) && !String.IsNullOrEmpty(vuDet.QrySqlFilter) && vuDet.vudetaildef.MetaData.FieldKey == dtMeasureId)
                                .Select(vuDet => String.Format("{0}", vuDet.QrySqlFilter));
                            whereClause_extraFilters = whereClause_extraFilters.Union(whereClause_drillthrumeasure).Distinct();
                        }

                        // FilterEmpty tells the caller that no extra filter was found.
                        if (Helper.IsNullOrEmpty(whereClause_extraFilters))
                        {
                            newrundef.FilterEmpty = true;
                        }

                        // Example: main filters a and b with relationship filters r1 and r2 give a
                        // and b AND (r1 OR r2). With neither, the clause is (1 = 1) AND ( (1 =
                        // 1)). Elastic runs with no main filter get an empty string in place of
                        // the first (1 = 1).
                        var whereClause_relationshipFilters = "(" + (whereClause_extraFilters_relationshipdatatables.Count() > 0 ? whereClause_extraFilters_relationshipdatatables.Aggregate((current, next) => current + " OR " + next) : " (1 = 1)") + ")";

                        searchClause = whereClause_extraFilters.Count() > 0 ? whereClause_extraFilters.Aggregate((current, next) => current + " and " + next) : (IsElasticMeasure ? "" : " (1 = 1)");
                        searchClause = searchClause + " AND " + whereClause_relationshipFilters;

                        // prepare  group by clause
                        string _groupByClause = String.Empty;
                        if (!isDrillThru)
                        {
                            // Group by list of X and Y column expressions joined as c1 , c2;
                            // elastic runs group by this fact group's raw column names instead.
                            var groupBy_X_Columns = lstAllVisuals
                                                .Where(item => item.vudetaildef.AxisType == "X" || item.vudetaildef.AxisType == "Y")
                                                .Select(item => item.QryInnerCTEColName)
                                                .Distinct();

                            if (lstAllVisuals != null & IsElasticMeasure)
                            {
                                groupBy_X_Columns = lstAllVisuals.Where(item => (item.vudetaildef.AxisType == "X" || item.vudetaildef.AxisType == "Y") && item.vudetaildef.MetaData.SqlFactGroupName.ToLower().Equals(factgroup.ToLower()))
                                   .Select(item => item.vudetaildef.MetaData.SqlColumnName1)
                                                .Distinct();
                            }

                            if (groupBy_X_Columns.Count() > 0)
                                _groupByClause = groupBy_X_Columns.Aggregate((current, next) => current + " , " + next);
                        }

                        if (IsElasticMeasure)
                        {

                            // Elastic path: fromClause holds only the table name, which is
                            // double-quoted here. The first inner query's text is returned in
                            // SqlString without being run.
                            sqlCTE = String.Format("Select {0} from \"{1}\" where {2} {3}", selectClause.Trim(), fromClause.Trim(), searchClause, !String.IsNullOrEmpty(_groupByClause) ? " group by " + _groupByClause : " ");
                            newrundef.SqlString = sqlCTE;
                            return newrundef;
                        }

                        // Select expressions may contain __GROUPBY__, replaced by the group by
                        // list or by null when there is none.
                        selectClause = selectClause.Replace("__GROUPBY__", String.IsNullOrEmpty(_groupByClause) ? "null" : _groupByClause);

                        // Produces " ( Select distinct cols from from-clause where search group by
                        // cols ) as name "; the group by part is written only for inner subqueries
                        // that have X/Y columns.
                        string innersubquery = String.Format(" ( Select distinct {1} from {2} {3} where {4} {5} {6} ) as {7} ",
                                        "cte" + factgroup,
                                        selectClause,
                                        fromClause,
                                        selectClause_extracols,   //special case for drillthru
                                        searchClause,
                                        isInnerSubQuery && !String.IsNullOrEmpty(_groupByClause) ? " group by " + _groupByClause : " ",
                                        " "     //special case for drillthru
                                        , innersubqueryname_item);

                        // These items later decide the CTE's columns and which subquery each
                        // column is read from.
                        lstInnerFromSubQueries.AddRange(lstAllVisuals.Where(vuDet => vuDet.vudetaildef.AxisType != "F" || (vuDet.vudetaildef.AxisType == "F" && vuDet.vudetaildef.MetaData.DataType == Helper.HLDataType.KeyInteger)));


                        // The first subquery stands alone. Each later one is cross joined when
                        // there is no dimension; otherwise it is left joined to the previous
                        // subquery on equality of each dimension field name.
                        if (String.IsNullOrEmpty(subQueryNames))
                        {
                            subQueryNames = innersubquery;
                        }
                        else
                        {
                            if (BusinessRuleJoin)
                                subQueryNames = subQueryNames + " cross join " + innersubquery;
                            else
                            {
                                var joinerMeasure = lstAllVisuals.Where(joiner => joiner.vudetaildef.AxisType != "M" && joiner.vudetaildef.AxisType != "F");

                                String joinString = string.Empty;

                                subQueryNames = subQueryNames + " left join " + innersubquery + " on ";

                                foreach (var joiner in joinerMeasure)
                                {

                                    joinString += String.IsNullOrEmpty(joinString) ? "  " : " and ";
                                    joinString += joinString + " " + innersubqueryname_item + "." + joiner.QryInnerCTEFieldName + "  = " + prevInnerSubQueryName + "." + joiner.QryInnerCTEFieldName + " ";
                                }

                                subQueryNames = subQueryNames + " " + joinString + " ";

                            }

                        }

                        // Remembered so the next subquery's join condition refers to this one.
                        prevInnerSubQueryName = innersubqueryname_item;
                    }

                    #region Select clause of final query on bottom of every cte

                    if (!isDrillThru)
                    {
                        // For each distinct field name the first subquery exposing it is chosen,
                        // giving CTE columns such as inner1.f1, inner2.f2.
                        var lstSqlFilters = lstInnerFromSubQueries
                                            .Select(vuDet => new { cte = vuDet.QryInnerTmpName, colname = vuDet.QryInnerCTEFieldName })
                                            .Distinct();

                        var lstSelectClause = lstInnerFromSubQueries
                                            .Select(vuDet => vuDet.QryInnerCTEFieldName)
                                            .Distinct();

                        var query_columns = String.Empty;
                        foreach (var visual in lstSelectClause)
                        {
                            var ctename = lstSqlFilters.Where(item => String.Equals(item.colname, visual, StringComparison.OrdinalIgnoreCase)).Select(item => item.cte).FirstOrDefault();
                            query_columns += HelperDAL.SuffixComma(query_columns) + (ctename + "." + visual);
                        }

                        // The first group opens the chain with "with" and later ones add ", ", so
                        // all CTEs precede the one outer select appended at the end, e.g. with
                        // cteA as ( select ... ) , cteB as ( ... ).
                        sqlCTE += (sqlCTE == "" ? " with " : " , ") + String.Format(" {0} as ( select {1} from  {2} ) {3} {4}  ",
                                           "cte" + factgroup,
                                           query_columns,
                                           subQueryNames,
                                           "",
                                           "");

                    }
                    #endregion

                }//End of each factgroup loop

                #endregion End Of Cte

                // Runs after every CTE is built, so a resolved formula is used only by the outer
                // select. <m>n</m> tokens become measure field names and <bp>n</bp> tokens become
                // parameter values. The result replaces the item's QryInnerCTEFieldName, so
                // <m>5</m>/<m>6</m> becomes the two measures' field names divided, with 0 for a
                // measure that is not present.
                foreach (var item in lstOrganizeBy)
                {
                    // if measure is computed, resolve and appened back  metadataid by respective cte table name

                    if (item.vudetaildef.AxisType == "M" && Helper.IsComputed(item.vudetaildef.MetaData.SqlColumnFunctionText))
                    {
                        string formulaTextRaw = item.vudetaildef.MetaData.SqlColumnFunction;
                        string sqlMessageRaw = formulaTextRaw;
                        string sqlTextRaw = item.vudetaildef.MetaData.SqlColumnFunction;

                        Regex metadataRegexRaw = new Regex(@"<m>[0-9]+</m>");
                        if (metadataRegexRaw.IsMatch(formulaTextRaw))
                        {
                            sqlMessageRaw = metadataRegexRaw.Replace(sqlMessageRaw, new MatchEvaluator(ReplaceMetadataIdWithQryRawValue));
                            sqlTextRaw = metadataRegexRaw.Replace(sqlTextRaw, new MatchEvaluator(ReplaceMetadataIdWithQryValue));
                        }

                        // The business parameter test runs against the message copy, which carries
                        // the same tokens as the SQL copy.
                        Regex businessParameterRegexRaw = new Regex(@"<bp>[0-9]+</bp>");
                        if (businessParameterRegexRaw.IsMatch(sqlMessageRaw))
                        {
                            sqlMessageRaw = businessParameterRegexRaw.Replace(sqlMessageRaw, new MatchEvaluator(GetBusinessParameterValue));
                            sqlTextRaw = businessParameterRegexRaw.Replace(sqlTextRaw, new MatchEvaluator(GetBusinessParameterValue));
                        }

                        // Overwriting the field name makes the outer select and the final CTE join
                        // list read the formula from this item.
                        item.QryInnerCTEFieldName = sqlTextRaw;

                    }

                }


                //final query
                string selectcolOuterQuery = string.Empty;
                string selectcolOuterQuery_withoutagg = string.Empty;
                string selectcolOuterQuery_withoutalias = string.Empty;
                string ordergroupbyClause = string.Empty;
                List<DTO_MetadataDrillThruColumn> MetaCols = null;
                // Parallel lists returned to the caller for drill-through column formatting; the
                // data type list is also filled for a normal outer select.
                List<Helper.HLDataType> lstDataType1 = new List<Helper.HLDataType>();
                List<string> FinallstEmptyColor = new List<string>();
                List<string> JavascriptTarget = new List<string>();
                List<int> DisplayOrder = new List<int>();
                List<int> FinallstFieldKeys = new List<int>();
                VisualUnitDrillThruDAL objVUDrillThruDAL = new VisualUnitDrillThruDAL();

                #region FiterClause

                if (isDrillThru)
                {

                    // Matches digits with optional dot, comma or space separators, such as 12, 34,
                    // so a purely numeric search can also match numeric columns.
                    Regex regEx_double = new Regex(@"^(?:\d*(?:[., ]\d*)*|\d+)$");
                    string searchTextdouble = string.Empty;
                    searchText = searchText == null ? string.Empty : searchText;
                    Boolean IsSearchTempDouble = regEx_double.IsMatch(searchText);

                    if (IsSearchTempDouble)
                    {
                        List<long> lstlongTypeInput = new List<long>();

                        string pattern = "[^\\d]"; //Regex pattern to replace with non digit to single digit.

                        // Every non-digit splits the text, so 12, 34 gives 12, an empty piece and
                        // 34, joined as 12,34 for IN (...); 1.5 likewise becomes 1,5. A digit run
                        // beyond the long range makes Convert.ToInt64 throw, which the outer catch
                        // handles.
                        string[] values = Regex.Split(searchText, pattern);

                        foreach (string value in values)
                        {
                            if (!string.IsNullOrWhiteSpace(value))
                            {
                                long longvalue = Convert.ToInt64(value);
                                lstlongTypeInput.Add(longvalue);
                            }
                        }
                        searchTextdouble = string.Join(",", lstlongTypeInput);
                    }

                    // Drill-through ordering starts from the sort columns chosen earlier.
                    ordergroupbyClause = newrundef.SortColumns;

                    if (ddtoDrillThruSet != null)
                    {
                        // Each drill-through column adds one select expression and, in select
                        // order, its type, empty color, JavaScript target and display order to the
                        // parallel lists.
                        MetaCols = MetaDataDAL.GetMetaDataDrillThruColumns(ddtoDrillThruSet.Id);

                        foreach (var MetaDrillcol in MetaCols)
                        {
                            lstDataType1.Add(Helper.EnumParse<Helper.HLDataType>(MetaDrillcol.DataType));
                            FinallstEmptyColor.Add(MetaDrillcol.EmptyColor);
                            JavascriptTarget.Add(MetaDrillcol.JavascriptTarget);
                            DisplayOrder.Add(MetaDrillcol.DisplayOrder);
                            selectcolOuterQuery += HelperDAL.SuffixComma(selectcolOuterQuery);

                            // Text containing a quote or bracket is taken as a ready SQL
                            // expression and used as is. Otherwise it is a column qualified by its
                            // alias, e.g. t.[Code] as [Code Label].
                            if (MetaDrillcol.SqlColumnName1.Contains("'") || MetaDrillcol.SqlColumnName1.Contains("["))
                            {
                                selectcolOuterQuery += String.Format("{0} as [{1}]", MetaDrillcol.SqlColumnName1, MetaDrillcol.FieldName);
                            }
                            else
                            {
                                selectcolOuterQuery += String.Format("{0}.[{1}] as [{2}]", MetaDrillcol.SqlAliasName1, MetaDrillcol.SqlColumnName1, MetaDrillcol.FieldName);
                            }
                            // Free search text: text-like columns get a LIKE against the
                            // @holderSearchString parameter, wrapped in % unless the user typed %,
                            // e.g. (t.Code LIKE '%' + @holderSearchString + '%'). Measure and key
                            // columns get an IN list when the text was numeric.
                            if (!String.IsNullOrEmpty(searchText))
                            {
                                if (MetaDrillcol.DataType == Helper.HLDataType.Nominal.ToString() || MetaDrillcol.DataType == Helper.HLDataType.Description.ToString() || MetaDrillcol.DataType == Helper.HLDataType.Text.ToString())
                                {
                                    string ClauseItemsearch = string.Empty;
                                    if (MetaDrillcol.SqlColumnName1.Contains("'") || MetaDrillcol.SqlColumnName1.Contains("["))
                                    {
                                        ClauseItemsearch = String.Format("({0} LIKE " + (searchText.Contains('%') ? "@holderSearchString)" : "'%' + @holderSearchString + '%')"), MetaDrillcol.SqlColumnName1);
                                    }
                                    else
                                    {
                                        ClauseItemsearch = String.Format("({0}.{1} LIKE " + (searchText.Contains('%') ? "@holderSearchString)" : "'%' + @holderSearchString + '%')"), MetaDrillcol.SqlAliasName1, MetaDrillcol.SqlColumnName1);
                                    }


                                    if (!String.IsNullOrEmpty(ClauseItemsearch))
                                    {
                                        lstSearchClauseItems.Add(ClauseItemsearch);
                                    }

                                }
                                if (IsSearchTempDouble)
                                {
                                    string ClauseItemsearchdouble = string.Empty;

                                    if (MetaDrillcol.DataType == Helper.HLDataType.Measure.ToString() || MetaDrillcol.DataType == Helper.HLDataType.KeyInteger.ToString())
                                    {
                                        if (MetaDrillcol.SqlColumnName1.Contains("'") || MetaDrillcol.SqlColumnName1.Contains("["))
                                        {
                                            ClauseItemsearchdouble = String.Format("({0} in ({1}))", (MetaDrillcol.SqlColumnName1), searchTextdouble);
                                        }
                                        else
                                        {
                                            ClauseItemsearchdouble = String.Format("({0}.{1} in ({2}))", (MetaDrillcol.SqlAliasName1), MetaDrillcol.SqlColumnName1, searchTextdouble);
                                        }

                                        lstSearchClauseItems.Add(ClauseItemsearchdouble);

                                    }

                                }

                            }
                        }
                        // Per-column search inputs: each InputValue is matched to the
                        // drill-through column with the same MDSColumnId, and a matching column
                        // must exist. The numeric test and digit list are recomputed for each
                        // input.
                        if (InputSearchList != null && InputSearchList.Count > 0)
                        {
                            foreach (var input in InputSearchList)
                            {
                                regEx_double = new Regex(@"^(?:\d*(?:[., ]\d*)*|\d+)$");
                                searchTextdouble = string.Empty;
                                string searchtextItem = (input.InputValue == null ? string.Empty : input.InputValue.ToString());
                                IsSearchTempDouble = regEx_double.IsMatch(searchtextItem);

                                if (IsSearchTempDouble)
                                {
                                    List<long> lstlongTypeInput = new List<long>();

                                    string pattern = "[^\\d]"; //Regex pattern to replace with non digit to single digit.

                                    string[] values = Regex.Split(searchtextItem, pattern);

                                    foreach (string value in values)
                                    {
                                        if (!string.IsNullOrWhiteSpace(value))
                                        {
                                            long longvalue = Convert.ToInt64(value);
                                            lstlongTypeInput.Add(longvalue);
                                        }
                                    }
                                    searchTextdouble = string.Join(",", lstlongTypeInput);
                                }

                                var getDrillThruColumn = MetaCols.Where(x => (x.MDSColumnId == input.MetadataId)).FirstOrDefault();
                                string ClauseItemsearch = string.Empty;
                                string ClauseItemsearchdouble = string.Empty;

                                if (getDrillThruColumn.DataType == Helper.HLDataType.Nominal.ToString() || getDrillThruColumn.DataType == Helper.HLDataType.Description.ToString() || getDrillThruColumn.DataType == Helper.HLDataType.Text.ToString())
                                {
                                    // Comma-separated text values become one LIKE per value joined
                                    // with or, e.g. a,b on t.c gives (t.c like '%a%'or t.c like
                                    // '%b%'). Values containing a quote go through Helper.Replace
                                    // with the SQL replace type first.
                                    string pattern = ",";

                                    string[] values = Regex.Split(searchtextItem, pattern);
                                    List<string> columnfilter = new List<string>();
                                    string join_columnfilter = string.Empty;
                                    string searchcolumn_item = string.Empty;
                                    string escapeQuote_text = string.Empty;
                                    if (getDrillThruColumn.SqlColumnName1.Contains("'") || getDrillThruColumn.SqlColumnName1.Contains("["))
                                    {
                                        foreach (string value in values)
                                        {
                                            escapeQuote_text = value.Contains("'") ? Helper.Replace(value, Helper.ReplaceType.Sql).Trim() : value.Trim();
                                            searchcolumn_item = String.Format(@"{1} like '%{0}%'", (escapeQuote_text), getDrillThruColumn.SqlColumnName1);
                                            columnfilter.Add(searchcolumn_item);

                                        }
                                        join_columnfilter = string.Join("or", columnfilter);

                                        ClauseItemsearch = String.Format(join_columnfilter.ToString().Contains('%') ? "({1})" : "'%{1}%')", getDrillThruColumn.SqlColumnName1, join_columnfilter);
                                    }
                                    else
                                    {
                                        foreach (string value in values)
                                        {
                                            escapeQuote_text = value.Contains("'") ? Helper.Replace(value, Helper.ReplaceType.Sql).Trim() : value.Trim();
                                            searchcolumn_item = String.Format(@"{1}.{2} like '%{0}%'", (escapeQuote_text), getDrillThruColumn.SqlAliasName1, getDrillThruColumn.SqlColumnName1);
                                            columnfilter.Add(searchcolumn_item);

                                        }
                                        join_columnfilter = string.Join("or ", columnfilter);

                                        ClauseItemsearch = String.Format(join_columnfilter.ToString().Contains('%') ? "({2})" : "'%{2}%')", getDrillThruColumn.SqlAliasName1, getDrillThruColumn.SqlColumnName1, join_columnfilter);
                                    }


                                    if (!String.IsNullOrEmpty(ClauseItemsearch))
                                    {
                                        lstSearchClauseItems.Add(ClauseItemsearch);
                                    }

                                }
                                if (IsSearchTempDouble)
                                {
                                    if (getDrillThruColumn.DataType == Helper.HLDataType.Measure.ToString() || getDrillThruColumn.DataType == Helper.HLDataType.KeyInteger.ToString())
                                    {
                                        if (getDrillThruColumn.SqlColumnName1.Contains("'") || getDrillThruColumn.SqlColumnName1.Contains("["))
                                        {
                                            ClauseItemsearchdouble = String.Format("({0} in ({1}))", (getDrillThruColumn.SqlColumnName1), searchTextdouble);
                                        }
                                        else
                                        {
                                            ClauseItemsearchdouble = String.Format("({0}.{1} in ({2}))", (getDrillThruColumn.SqlAliasName1), getDrillThruColumn.SqlColumnName1, searchTextdouble);
                                        }

                                        lstSearchClauseItems.Add(ClauseItemsearchdouble);

                                    }

                                }

                            }
                        }

                    }

                    // Per-column inputs must all hold, so all items, free-text items included, are
                    // ANDed: where (A and B). A free search alone may match any column, so its
                    // items are ORed: where (A or B).
                    if (lstSearchClauseItems.Count > 0 && InputSearchList != null && InputSearchList.Count > 0)
                    {
                        searchClauseItems = string.Join(" and ", lstSearchClauseItems.ToArray());
                        searchClauseItems = @"where (" + searchClauseItems + ")";
                    }
                    else if (lstSearchClauseItems.Count > 0 && !String.IsNullOrEmpty(searchText))
                    {
                        searchClauseItems = string.Join(" or ", lstSearchClauseItems.ToArray());
                        searchClauseItems = "where" + " (" + searchClauseItems + ")";
                    }

                    drillThruFromTableSql = ddtoDrillThruSet.FromTableQuery;
                    drillThruFromTableSql_PK = ddtoDrillThruSet.FromTableQuery_PK;

                }
                #endregion

                #region SelectClause
                if (isDrillThru)
                {
                    // Drill-through where clause: the filter clause of the last inner subquery,
                    // plus the search items with their where word removed, e.g. where filters AND
                    // (A or B).
                    searchClause = string.IsNullOrEmpty(searchClauseItems) ? String.Format(" where {0}", searchClause) : String.Format(" where {0} AND {1}", searchClause, searchClauseItems.Replace("where", ""));
                }

                if (isDrillThru)
                {
                    // DISTINCT removes repeated rows from the flat join. TotalRows, unless
                    // skipped, is a window count that SQL Server computes before OFFSET/FETCH
                    // paging, so each row of a page reports the count for the whole result.
                    selectcolOuterQuery = "distinct " + selectcolOuterQuery;
                    if (!skipFetchRowCount) selectcolOuterQuery += ",COUNT(1) OVER() as TotalRows";
                }
                else
                {
                    // Outer select columns for a normal run: non-filter items of the active fact
                    // groups plus items whose fact table name contains computed, deduplicated on
                    // the listed properties.
                    var lstOrganizeByNew = lstOrganizeBy
                                .Where(vuDet => vuDet.vudetaildef.AxisType != "F" && (vuDet.vudetaildef.MetaData.SqlFactTableName.ToLower().Contains("computed") || lstFactGroups.ToList().ConvertAll(x => x.ToLower()).Contains(vuDet.vudetaildef.MetaData.SqlFactGroupName.ToLower())))
                                .Select(vuDet => new
                                {
                                    tmpDataType = vuDet.vudetaildef.MetaData.DataType,
                                    mdaggrType = vuDet.vudetaildef.MetaDataAggregate.DataType,
                                    SqlFactColName = vuDet.QryInnerCTEFieldName,
                                    DisplayText = vuDet.QryDisplayText,
                                    AxisType = vuDet.vudetaildef.AxisType,
                                    axisSubType = vuDet.vudetaildef.AxisSubType,
                                    businessParameterId = vuDet.vudetaildef.BusinessParameterId,
                                    singleValueReportId = vuDet.vudetaildef.SingleValueReportId,
                                    binId = vuDet.vudetaildef.MetaDataBin
                                })
                                .Distinct();

                    foreach (var eachCol in lstOrganizeByNew)
                    {
                        bool hasColumn = selectcolOuterQuery.ToLower().Contains(eachCol.SqlFactColName.ToLower());

                        if (!selectcolOuterQuery.ToLower().Contains(eachCol.SqlFactColName.ToLower()) || hasColumn || eachCol.axisSubType == Helper.AxisSubType.BusinessParameter || eachCol.axisSubType == Helper.AxisSubType.SingleValueReport)
                        {
                            lstDataType1.Add(eachCol.tmpDataType);
                            // Business parameters and single-value reports become literal values,
                            // e.g. 3600 as [Threshold]. Other items select their CTE field name,
                            // or resolved formula, under their display text.
                            switch (eachCol.axisSubType)
                            {
                                case Helper.AxisSubType.BusinessParameter:
                                    var businessValue = GetBusinessParameterValue(eachCol.businessParameterId);
                                    selectcolOuterQuery += HelperDAL.SuffixComma(selectcolOuterQuery) + String.Format("{0} as [{1}]", businessValue, eachCol.DisplayText);
                                    break;
                                case Helper.AxisSubType.SingleValueReport:
                                    double singleValue = GetSingleValueReportValue(lstOrganizeBy, eachCol.singleValueReportId);
                                    selectcolOuterQuery += HelperDAL.SuffixComma(selectcolOuterQuery) + String.Format("{0} as [{1}]", singleValue, eachCol.DisplayText);
                                    break;
                                default:
                                    if (BusinessRuleJoin)
                                    {
                                        selectcolOuterQuery += HelperDAL.SuffixComma(selectcolOuterQuery) + String.Format("{0} as [{1}]", (BusinessRuleJoin ? eachCol.SqlFactColName : eachCol.SqlFactColName), eachCol.DisplayText);
                                    }
                                    else
                                    {
                                        selectcolOuterQuery += HelperDAL.SuffixComma(selectcolOuterQuery) + String.Format("{0} as [{1}]", eachCol.SqlFactColName, eachCol.DisplayText);
                                    }
                                    break;
                            }
                            // Measures are also gathered into the list without aggregation. X/Y
                            // items with a normal bin feed the group by list, and items of axis C
                            // add nothing further.
                            switch (eachCol.AxisType)
                            {
                                case "M":
                                    switch (eachCol.axisSubType)
                                    {
                                        case Helper.AxisSubType.BusinessParameter:
                                            var businessValue = GetBusinessParameterValue(eachCol.businessParameterId);
                                            selectcolOuterQuery_withoutagg += HelperDAL.SuffixComma(selectcolOuterQuery_withoutagg) + String.Format("{0} as [{1}]", businessValue, eachCol.DisplayText);
                                            break;
                                        case Helper.AxisSubType.SingleValueReport:
                                            double singleValue = GetSingleValueReportValue(lstOrganizeBy, eachCol.singleValueReportId);
                                            selectcolOuterQuery_withoutagg += HelperDAL.SuffixComma(selectcolOuterQuery_withoutagg) + String.Format("{0} as [{1}]", singleValue, eachCol.DisplayText);
                                            break;
                                        default:
                                            selectcolOuterQuery_withoutagg += HelperDAL.SuffixComma(selectcolOuterQuery_withoutagg) + String.Format("{0} as [{1}]", eachCol.SqlFactColName, eachCol.DisplayText);
                                            break;
                                    }
                                    break;
                                case "C":
                                    break;
                                default:
                                    if (eachCol.binId != null && eachCol.binId.BinType == Helper.BinType.Normal)
                                        selectcolOuterQuery_withoutalias += HelperDAL.SuffixComma(selectcolOuterQuery_withoutalias) + eachCol.SqlFactColName;
                                    break;

                            }
                        }
                    }
                }

                //query for Measure group: If Fact groups are more than one
                string queryForMeasures = string.Empty;

                //Create a middle cte table for final drill through query for attaching dimension to the measure cte
                var lstFinalCTE = lstOrganizeBy
                            .SelectMany(vuDet => lstFactGroups, (vuDet, matchfactgroupitem) => new { vuDet, matchfactgroupitem })
                            .Where(e => String.Equals(e.vuDet.vudetaildef.MetaData.SqlFactGroupName, e.matchfactgroupitem, StringComparison.OrdinalIgnoreCase))
                            .Select(e => new
                            {
                                SqlFactGroupName = e.vuDet.vudetaildef.MetaData.SqlFactGroupName,
                                QryFieldName = HelperDAL.RightOf(e.vuDet.QryInnerCTEFieldName, "."),
                                AxisType = e.vuDet.vudetaildef.AxisType,
                                QryFieldKey = e.vuDet.vudetaildef.MetaData.FieldKey,
                                QryBinId = e.vuDet.vudetaildef.MetaDataBin != null ? e.vuDet.vudetaildef.MetaDataBin.Id : 0
                            }).Distinct();

                // With several fact groups the CTEs are combined. They are cross joined when there
                // is no X/Y item; otherwise they are full outer joined on matching dimension
                // fields, so a dimension value found in only one group still yields a row.
                if (lstFactGroups.Count() > 1)
                {
                    if (BusinessRuleJoin)
                    {
                        foreach (var factgroupItem in lstFactGroups)
                        {
                            if (!String.IsNullOrEmpty(queryForMeasures))
                            {
                                queryForMeasures += String.Format(" cross join {0}  ", "cte" + factgroupItem);
                            }
                            else
                            {
                                queryForMeasures += String.Format("{0} ", "cte" + factgroupItem);
                            }
                        }
                    }
                    else
                    {
                        // Pairs each non-filter field with the field of equal axis, field key and
                        // bin id in a different fact group. Join names are the part of the CTE
                        // field name that HelperDAL.RightOf returns after the dot.
                        var lstFinalCTEOrdered = lstFinalCTE.Where(allField => allField.AxisType != "F").Select(allField => allField);
                        var lstFinalCTEJoins = lstFinalCTEOrdered.SelectMany(allField => lstFinalCTE, (allField, joinField) => new { allField, joinField })
                                                                    .Where(e => e.joinField.AxisType == e.allField.AxisType && e.allField.QryFieldKey == e.joinField.QryFieldKey && e.allField.QryBinId == e.joinField.QryBinId && !String.Equals(e.allField.SqlFactGroupName, e.joinField.SqlFactGroupName, StringComparison.OrdinalIgnoreCase)).OrderBy(e => e.allField.SqlFactGroupName).ThenBy(e => e.joinField.SqlFactGroupName).Select(e => new { SqlFactGroupName = e.allField.SqlFactGroupName, allFieldCteSqlFactName = e.allField.QryFieldName, JoinQryCTEName = e.joinField.SqlFactGroupName, joinFieldCteSqlFactName = e.joinField.QryFieldName, QryJoinFields = String.Format(" {0} = {1} ", e.allField.QryFieldName, e.joinField.QryFieldName) });

                        // Conditions between the same two groups are ANDed, e.g. cteA full outer
                        // join cteB on a = b and c = d.
                        var lstFinalCTEJoinGroup = lstFinalCTEJoins.GroupBy(allField => new { allField.SqlFactGroupName, allField.JoinQryCTEName })
                                                    .OrderBy(grp => grp.Key.SqlFactGroupName)
                                                    .Select(grp => new { SqlFactGroupName = grp.Key.SqlFactGroupName, JoinQryCTEName = grp.Key.JoinQryCTEName, QryJoinFields = grp.Select(x => x.QryJoinFields).Aggregate((current, next) => current + " and " + next) });

                        List<string> joinedCteNames = new List<string>();
                        foreach (var strItem in lstFinalCTEJoinGroup)
                        {
                            // The mirrored pair, B with A after A with B, is skipped once both
                            // CTEs are already in the chain.
                            if (joinedCteNames.ConvertAll(x => x.ToLower()).Contains(strItem.SqlFactGroupName.ToLower()) && joinedCteNames.ConvertAll(x => x.ToLower()).Contains(strItem.JoinQryCTEName.ToLower()))
                            {
                                continue;
                            }
                            if (String.IsNullOrEmpty(queryForMeasures))
                            {
                                // The first pair also writes its own CTE as the start of the
                                // chain.
                                queryForMeasures += String.Format("{0}  ", "cte" + strItem.SqlFactGroupName, strItem);
                                joinedCteNames.Add(strItem.SqlFactGroupName);
                            }
                            queryForMeasures += String.Format("full outer join {0} on {1}", "cte" + strItem.JoinQryCTEName, strItem.QryJoinFields);
                            joinedCteNames.Add(strItem.JoinQryCTEName);
                        }

                        //Attach dimensions to One measure cte
                        var lstFinalCTEDimCols = lstOrganizeBy
                                                .Where(vuDet => vuDet.vudetaildef.AxisType != "F" && vuDet.vudetaildef.AxisType != "M" && lstFactGroups.ToList().ConvertAll(x => x.ToLower()).Contains(vuDet.vudetaildef.MetaData.SqlFactGroupName.ToLower()))
                                                .Select(vuDet => new
                                                {
                                                    FieldKey = vuDet.vudetaildef.MetaData.FieldKey,
                                                    mdType = vuDet.vudetaildef.MetaDataAggregate.DataType,
                                                    mdaggrType = vuDet.vudetaildef.MetaDataAggregate.DataType,
                                                    QryBinId = vuDet.vudetaildef.MetaDataBin != null ? vuDet.vudetaildef.MetaDataBin.Id : 0,
                                                    SqlFactTableName = vuDet.vudetaildef.MetaData.SqlFactTableName,
                                                    QryInnerCTEFieldName = vuDet.QryInnerCTEFieldName,
                                                    QryDisplayText = vuDet.QryDisplayText,
                                                })
                                                .Distinct();

                        // The same dimension from two fact tables becomes COALESCE(a,b), so rows
                        // that come from only one side of the full outer join still show the
                        // value. Display texts already emitted are skipped.
                        var lstFinalCTEDimJoins = lstFinalCTEDimCols.SelectMany(allField => lstFinalCTEDimCols, (allField, joinField) => new { allField, joinField })
                                                                    .Where(e => e.allField.FieldKey == e.joinField.FieldKey && !String.Equals(e.allField.SqlFactTableName, e.joinField.SqlFactTableName, StringComparison.OrdinalIgnoreCase) && e.allField.QryBinId == e.joinField.QryBinId).OrderBy(e => e.allField.FieldKey)
                                                                    .Select(e => new { QryDisplayText = e.allField.QryDisplayText, mdType = e.allField.mdType, mdaggrType = e.allField.mdaggrType, SelectCol = String.Format("COALESCE({0},{1})", e.allField.QryInnerCTEFieldName, e.joinField.QryInnerCTEFieldName) });

                        var displayTexts = String.Empty;
                        foreach (var col in lstFinalCTEDimJoins)
                        {
                            if (!displayTexts.ToLower().Contains(col.QryDisplayText.ToLower()))
                            {
                                lstDataType1.Add(col.mdType);
                                displayTexts += HelperDAL.SuffixComma(displayTexts) + String.Format("{0} as [{1}]", col.SelectCol, col.QryDisplayText);
                            }

                        }

                        // Original select items that mention any of those display texts are
                        // dropped; the COALESCE columns are appended in their place below.
                        var selectColumnsOuterQuery_original = selectcolOuterQuery;

                        if (!String.IsNullOrEmpty(selectColumnsOuterQuery_original))
                        {
                            var selectColumnItems = selectColumnsOuterQuery_original.Split(',').ToList<string>();
                            var dimJoinList = lstFinalCTEDimJoins.Select(x => x.QryDisplayText).ToList<string>();

                            foreach (var dimText in dimJoinList)
                            {
                                selectColumnItems = selectColumnItems.Where(x => !x.ToLower().Contains(dimText.ToLower())).ToList<string>();
                            }

                            selectcolOuterQuery = string.Join(",", selectColumnItems);

                        }

                        if (!String.IsNullOrEmpty(displayTexts))
                        {
                            selectcolOuterQuery = selectcolOuterQuery + HelperDAL.SuffixComma(selectcolOuterQuery) + displayTexts;
                        }

                        // The group by list is cleared for multi-group joins, so the ranking scan
                        // below does not run for them.
                        selectcolOuterQuery_withoutalias = "";
                    }
                }
                else
                {
                    // Single fact group: the outer select reads its CTE directly, e.g. from cteA.
                    queryForMeasures += string.Format(" {0} ", "cte" + lstFactGroups.First());
                }
                #endregion

                #region Group Clause

                int selectxorycols = corequeryObj.NewQ_XAxisList.Count() + corequeryObj.NewQ_YAxisList.Count();

                int topBottomCount = 0;
                int TopBottomByOrder = -1;
                string topBottomCountSql = string.Empty;
                string arrangementSql = string.Empty;

                // Ranking is looked up only when a group by list exists. An X or Y item whose
                // display text starts with Top or Bottom sets the direction and the row count. For
                // Top 10 Items, Substring(4) gives 10 Items, its first space is at 2, so the count
                // is 10; Bottom 5 Items gives 5.
                if (!String.IsNullOrEmpty(selectcolOuterQuery_withoutalias))
                {
                    selectcolOuterQuery_withoutalias = "group by " + selectcolOuterQuery_withoutalias;

                    foreach (var vuDet in corequeryObj.NewQ_XAxisList)
                    {
                        if (vuDet.QryDisplayText.IndexOf("Top ", StringComparison.CurrentCultureIgnoreCase) == 0)
                        {
                            // 1 means top (descending) and 0 bottom (ascending); -1 stays when no
                            // ranking item exists.
                            TopBottomByOrder = 1;
                            topBottomCount++;
                            arrangementSql = vuDet.QryDisplayText.Substring(4);
                            topBottomCountSql = vuDet.QryDisplayText.Substring(4, arrangementSql.IndexOf(' '));

                        }
                        if (vuDet.QryDisplayText.IndexOf("Bottom ", StringComparison.CurrentCultureIgnoreCase) == 0)
                        {
                            TopBottomByOrder = 0;
                            topBottomCount++;
                            arrangementSql = vuDet.QryDisplayText.Substring(7);
                            topBottomCountSql = vuDet.QryDisplayText.Substring(7, arrangementSql.IndexOf(' '));
                        }

                    }

                    foreach (var vuDet in corequeryObj.NewQ_YAxisList)
                    {

                        if (vuDet.QryDisplayText.IndexOf("Top ", StringComparison.CurrentCultureIgnoreCase) == 0)
                        {
                            TopBottomByOrder = 1;
                            topBottomCount++;
                            arrangementSql = vuDet.QryDisplayText.Substring(4);
                            topBottomCountSql = vuDet.QryDisplayText.Substring(4, arrangementSql.IndexOf(' '));
                        }

                        if (vuDet.QryDisplayText.IndexOf("Bottom ", StringComparison.CurrentCultureIgnoreCase) == 0)
                        {
                            TopBottomByOrder = 0;
                            topBottomCount++;
                            arrangementSql = vuDet.QryDisplayText.Substring(7);
                            topBottomCountSql = vuDet.QryDisplayText.Substring(7, arrangementSql.IndexOf(' '));
                        }
                    }

                }
                else
                {
                    selectcolOuterQuery_withoutalias = "";
                }
                #endregion

                string finaltablesetbinedcontext = string.Empty;

                #region Drill Thru Context set 

                // Drill-through FROM: starts from the fact group's FROM clause and adds one join
                // per drill-through column table, except the measure's own fact table. The joins
                // follow the order GenerateDependencyGraph returns.
                if (isDrillThru)
                {
                    var lstDrillThruCols = MetaCols;
                    // One descriptor per column: the table to join, its key, and the parent alias
                    // and key it hangs from. An empty parent alias means the drilled measure's
                    // fact table and key.
                    var lstleftJoin = lstDrillThruCols.Select(ddto_leftjoin => new DTO_leftjoins
                    {
                        leftjointablename = ddto_leftjoin.SqlTableName1,
                        leftjoinaliasname = ddto_leftjoin.SqlAliasName1,
                        leftjoin_pk = ddto_leftjoin.SqlTableName1_PK,
                        fk_tablename = ddto_leftjoin.SqlFactTableName,
                        fk_aliasname = ddto_leftjoin.SqlFactTableAliasName,
                        fk_name = ddto_leftjoin.SqlFactTableJoinKey,
                        IsFactColNonNullable = ddto_leftjoin.IsFactColNonNullable
                    }).Distinct().ToList();

                    finaltablesetbinedcontext += fromClause;
                    LinkedList<HelperDAL.Node> outputlist = GenerateDependencyGraph(lstleftJoin, leftjoin_Name, drillThruSetId);
                    if (outputlist != null)
                    {
                        int intincrement = 0;
                        foreach (var node in outputlist)
                        {
                            var lstDistinctDrillThruTableRelation = lstleftJoin.Where(x => x.leftjoinaliasname.ToLower().Equals(node.val.ToLower())).FirstOrDefault();
                            if (lstDistinctDrillThruTableRelation != null && !String.IsNullOrEmpty(lstDistinctDrillThruTableRelation.leftjointablename) && !String.Equals(lstDistinctDrillThruTableRelation.leftjointablename, drillthrufacttable_name, StringComparison.OrdinalIgnoreCase))
                            {
                                string lftjoinAliasName = lstDistinctDrillThruTableRelation.leftjoinaliasname;
                                string lftjoinTableString = (lstDistinctDrillThruTableRelation.leftjointablename + " " + lftjoinAliasName);
                                // Join text has the form T t on t.key = p.fk. The key is the
                                // relation's foreign key when T is the drill set's from-table and
                                // the table's own key otherwise. p.fk falls back to the fact alias
                                // and key when there is no parent alias.
                                string lftJoinTreeElements = lftjoinTableString + " on " + lftjoinAliasName + "." + (lstDistinctDrillThruTableRelation.leftjointablename.ToUpper().Equals(drillThruFromTableSql.ToUpper()) ? drillThruTableRelation.TableName_FK : lstDistinctDrillThruTableRelation.leftjoin_pk) + " = " + (string.IsNullOrEmpty(lstDistinctDrillThruTableRelation.fk_aliasname) ? leftjoin_Name + "." + leftjoin_Pk : lstDistinctDrillThruTableRelation.fk_aliasname + "." + lstDistinctDrillThruTableRelation.fk_name) + " ";

                                // An alias already taken, whose join is not yet in the FROM text,
                                // is renamed with _____ and a counter, e.g. t_____0, so it is not
                                // declared twice. The text comparison ignores case and collapses
                                // whitespace.
                                if (listunjoinedtables.Contains(lftjoinAliasName.ToLower()) && !Regex.Replace(fromClause, @"\s+", " ", RegexOptions.Multiline).ToLower().Contains(Regex.Replace(lftJoinTreeElements, @"\s+", " ", RegexOptions.Multiline).ToLower()))
                                {
                                    lftjoinAliasName = lstDistinctDrillThruTableRelation.leftjoinaliasname + "_____" + intincrement++;
                                    lftjoinTableString = (lstDistinctDrillThruTableRelation.leftjointablename + " " + lftjoinAliasName);
                                    lftJoinTreeElements = lftjoinTableString + " on " + lftjoinAliasName + "." + (lstDistinctDrillThruTableRelation.leftjointablename.ToUpper().Equals(drillThruFromTableSql.ToUpper()) ? drillThruTableRelation.TableName_FK : lstDistinctDrillThruTableRelation.leftjoin_pk) + " = " + (string.IsNullOrEmpty(lstDistinctDrillThruTableRelation.fk_aliasname) ? leftjoin_Name + "." + leftjoin_Pk : lstDistinctDrillThruTableRelation.fk_aliasname + "." + lstDistinctDrillThruTableRelation.fk_name) + " ";
                                }
                                listunjoinedtables.Add(lftjoinAliasName);


                                // Joins already present in the text are not repeated. Non-nullable
                                // fact columns use inner join; others use left join, so drill rows
                                // without a match are kept.
                                if (!Regex.Replace(fromClause, @"\s+", " ", RegexOptions.Multiline).ToLower().Contains(Regex.Replace(lftJoinTreeElements, @"\s+", " ", RegexOptions.Multiline).ToLower()))
                                {
                                    if (lstDistinctDrillThruTableRelation.IsFactColNonNullable)
                                    {
                                        finaltablesetbinedcontext = finaltablesetbinedcontext + " inner join " + lftJoinTreeElements;
                                    }
                                    else
                                    {
                                        finaltablesetbinedcontext = finaltablesetbinedcontext + " left join " + lftJoinTreeElements;
                                    }
                                }

                            }
                        }
                    }
                    else
                    {
                        // When the graph could not be built, the descriptors are joined in list
                        // order with the same rules.
                        foreach (var joinitem in lstleftJoin)
                        {
                            if (!string.IsNullOrEmpty(joinitem.leftjointablename) && !string.Equals(joinitem.leftjointablename, drillthrufacttable_name, StringComparison.OrdinalIgnoreCase))
                            {
                                string lftJoinTreeElements = joinitem.leftjointablename + " " + joinitem.leftjoinaliasname
                                    + " on " + joinitem.leftjoinaliasname + "." + (joinitem.leftjointablename.ToUpper().Equals(drillThruFromTableSql.ToUpper()) ? drillThruTableRelation.TableName_FK : joinitem.leftjoin_pk) + " = "
                                    + (string.IsNullOrEmpty(joinitem.fk_aliasname) ? leftjoin_Name + "." + leftjoin_Pk : joinitem.fk_aliasname + "." + joinitem.fk_name) + " ";


                                if (!Regex.Replace(fromClause, @"\s+", " ", RegexOptions.Multiline).ToLower().Contains(Regex.Replace(lftJoinTreeElements, @"\s+", " ", RegexOptions.Multiline).ToLower()))
                                {
                                    if (joinitem.IsFactColNonNullable)
                                    {
                                        finaltablesetbinedcontext = finaltablesetbinedcontext + " inner join " + lftJoinTreeElements;
                                    }
                                    else
                                    {
                                        finaltablesetbinedcontext = finaltablesetbinedcontext + " left join " + lftJoinTreeElements;
                                    }
                                }
                            }
                        }
                    }
                }
                #endregion

                // Ranking with more than one X/Y item is refused with a message, and no query is
                // built or run.
                if (topBottomCount >= 1 && selectxorycols > 1)
                {
                    newrundef.DimensionValues = null;
                    newrundef.VisualUnitData = null;
                    newrundef.DbTimeInMillisecs = -1;
                    newrundef.VURunMessage = "Ambiguous Organization, multiple row column organization with ranking requests may yield information that does not answer the intended question.";
                }
                else
                {
                    string topBottomCondition = "";
                    string orderString = "";
                    // Ranking orders by the first measure's display text used as a column alias,
                    // e.g. order by [Total] desc.
                    string measureAlias = "[" + corequeryObj.NewQ_MeasureList[0].QryDisplayText + "]";
                    Helper.HLDataType measureDataType = corequeryObj.NewQ_MeasureList[0].vudetaildef.MetaData.DataType;
                    string descSortOrder = " desc ";
                    string ascSortOrder = " ";

                    // For Time measures the direction flips, so Top orders ascending and returns
                    // the smallest durations.
                    if (measureDataType == Helper.HLDataType.Time && TopBottomByOrder > -1)
                    {
                        TopBottomByOrder = TopBottomByOrder == 1 ? 0 : 1;
                    }
                    if (TopBottomByOrder > -1)
                    {
                        topBottomCondition = " top " + topBottomCountSql;
                        orderString = orderString + "order by " + measureAlias + (TopBottomByOrder == 0 ? ascSortOrder : descSortOrder);
                        // SortColumns is rewritten to the measure column so the caller reports the
                        // ranking order.
                        newrundef.SortColumns = String.Format("{0}.[{1}] {2}", corequeryObj.NewQ_MeasureList[0].vudetaildef.MetaData.SqlAliasName1, corequeryObj.NewQ_MeasureList[0].vudetaildef.MetaData.SqlColumnName1, TopBottomByOrder == 0 ? "asc" : descSortOrder);
                    }
                    else
                    {
                        orderString = ordergroupbyClause;
                    }

                    string pagination_condition = string.Empty;
                    // Paging applies only to drill-through with sort columns, because OFFSET/FETCH
                    // needs an ORDER BY. Page 3 with size 50 gives OFFSET 100 ROWS FETCH NEXT 50
                    // ROWS ONLY.
                    if (corequeryObj.PageSize != 0 && corequeryObj.PageNumber != 0)
                    {
                        pagination_condition = (isDrillThru && !Helper.IsNullOrEmpty(newrundef.SortColumns)) ? " OFFSET " + (corequeryObj.PageNumber - 1) * (corequeryObj.PageSize) + " ROWS FETCH NEXT " + corequeryObj.PageSize + " ROWS ONLY" : "";
                    }
                    // generate final RUN sql for measure
                    if (isDrillThru)
                    {
                        // Drill-through statement: select list, joined FROM, where clause, order,
                        // paging and, when a search is present and EnableMaxdopOption is on,
                        // option (maxdop 1) on a new line.
                        sqlCTE = String.Format("Select {0} {1} {2} from {3} {4} {5} {6} {7} {8}",
                                                                    "",
                                                                    topBottomCondition,
                                                                    selectcolOuterQuery,
                                                                    finaltablesetbinedcontext,
                                                                    "",
                                                                    searchClause,
                                                                    " order by " + (String.IsNullOrEmpty(orderString) ? sortoderby : orderString),
                                                                    pagination_condition,
                                                                    (isDrillThru && !String.IsNullOrEmpty(searchClauseItems) && Helper.ConvertToBool(AppSettingDAL.AppSettingValue("EnableMaxdopOption", "No")) ? "\n option (maxdop 1)" : ""));
                    }
                    else
                    {
                        // Normal statement appended after the CTE chain, e.g. with cteA as (...)
                        // Select cols from cteA order by [Total] desc; the positions meant for
                        // drill-through evaluate to empty strings here.
                        sqlCTE += string.Format("Select {0} {1} {2} from {3} {10} {4} {5} {6} {7} {8} {9}",
                                                                    "",
                                                                    topBottomCondition,
                                                                    selectcolOuterQuery,
                                                                    queryForMeasures,
                                                                    (isDrillThru ? finaltablesetbinedcontext : ""),
                                                                    "",
                                                                    searchClauseItems,
                                                                    String.IsNullOrEmpty(orderString) ? sortoderby : orderString,
                                                                    pagination_condition,
                                                                    (isDrillThru && !String.IsNullOrEmpty(searchClauseItems) && Helper.ConvertToBool(AppSettingDAL.AppSettingValue("EnableMaxdopOption", "No")) ? "\n option (maxdop 1)" : ""),
                                                                    (isDrillThru ? "WITH (NOLOCK)" : ""));
                    }

                    // A custom SQL text on the core query replaces everything built above.
                    if (!String.IsNullOrEmpty(corequeryObj.CustomSQL)) sqlCTE = corequeryObj.CustomSQL;
                    DataSet dsVisualValue = null;

                    // SET DATEFIRST from settings, default 7, precedes the statement so weekday
                    // functions use the configured first day of the week.
                    int dateFirstValue = Helper.ConvertToInt32(AppSettingDAL.AppSettingValue("DATEFIRSTVALUE", "7"));
                    string dateFirstString = "SET DATEFIRST " + dateFirstValue.ToString();
                    if (!string.IsNullOrEmpty(dateFirstString))
                    {
                        sqlCTE = string.Format("{0}; {1}", dateFirstString, sqlCTE);
                    }
                    // SqlString is stored before the search parameter is filled in and before the
                    // trace comment is added, so it still holds @holderSearchString.
                    newrundef.SqlString = sqlCTE;
                    newrundef.SearchString = searchText;

                    // With BuildQuery set, the SQL is only returned and nothing is run.
                    if (!invu.BuildQuery)
                    {
                        if (isDrillThru)
                        {
                            // The search text is inlined as an N'...' literal with every single
                            // quote doubled, so it's becomes N'it''s'.
                            sqlCTE = sqlCTE.Replace("@holderSearchString", "N'" + searchText.Replace("'", "''") + "'");
                        }

                        // A trailing -- comment tags the statement with user, report and drill set
                        // for tracing. Line breaks become spaces so the names stay inside that
                        // one-line SQL comment.
                        string traceComment = string.Format(" --username : {0} reportname : {1} vuId : {2} DrillthruId : {3}", userContext != null ? userContext.FullName : "User context not found", invu.Name, invu.Id, drillThruSetId);
                        traceComment = traceComment.Replace("\r", " ").Replace("\n", " ");
                        sqlCTE = string.Format("{0} \n {1} ", sqlCTE, traceComment);
                        TracerHelper.Info("In VuQueryEngine query execution:" + sqlCTE, "Platform", "RunVU_Query_WindowingSubQuery");

                        Stopwatch stopWatchMS = new Stopwatch();
                        newrundef.Ts_startime = DateTime.Now;
                        // A configured timeout of zero or below falls back to 60.
                        int timeout = Helper.ConvertToInt32(Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.ReportTimeout));
                        stopWatchMS.Start();

                        int defaultTimeout = (timeout <= 0) ? 60 : timeout;
                        // SQL errors are made to throw only around this call; the global option is
                        // set back to false afterwards.
                        EntityFrameworkCore.RawSQLExtensions.Options.RawSQLExtensionsOptions.ThrowSqlExceptions = true;
                        dsVisualValue = Query(sqlCTE, null, defaultTimeout);
                        EntityFrameworkCore.RawSQLExtensions.Options.RawSQLExtensionsOptions.ThrowSqlExceptions = false;
                        stopWatchMS.Stop();
                        newrundef.Ts_endtime = DateTime.Now;

                        newrundef.DimensionValues = null;
                        // DimensionValues stays null; the data set, the elapsed database time and
                        // the drill-through column lists are returned.
                        newrundef.VisualUnitData = dsVisualValue;
                        newrundef.DbTimeInMillisecs = stopWatchMS.ElapsedMilliseconds;
                        newrundef.DrillThruColumns_DataTypes = lstDataType1;
                        newrundef.DrillThruColumns_EmptyColor = FinallstEmptyColor;
                        newrundef.DrillThruColumns_JavascriptTarget = JavascriptTarget;
                        newrundef.DrillThruColumns_DisplayOrder = DisplayOrder;
                        newrundef.DrillThruColumns_FieldKey = FinallstFieldKeys;
                    }
                }
                return newrundef;

            }
            catch (Exception e)
            {

                // Failure path. It builds a log line with report id, name and user, and attaches
                // the SQL text under querystring. It keeps any earlier UserType1ErrorMsg, passes a
                // wrapping ApplicationException to the error handler, and rethrows the original
                // exception.
                string errMessage1 = String.Format("[Error] [username-{2}] RunVU Id: ({0})-{1}; SQL: ", invu.Id, invu.Name,
                    userContext != null ? userContext.FullName : "User context not found");
                string errMessage2 = "<b>Message</b>: " + e.Message;
                if (sqlCTE != null)
                {
                    e.Data.Add("querystring", sqlCTE);
                    errMessage2 += "<br/><b>CteSQL</b>: " + sqlCTE;
                }

                errMessage2 += "<br/><b>StackTrace</b>: " + e.StackTrace;
                if (e.Data["UserType1ErrorMsg"] == null)
                {
                    e.Data.Add("UserType1ErrorMsg", errMessage2);
                }
                TracerHelper.Error(errMessage1, "Platform", "RunVU_Query_WindowingSubQuery");
                ApplicationException ae = new ApplicationException(errMessage1, e);
                ErrorHandler.AppHandleError(ae, "-DAL-");
                throw e;
            }
        }

        /// <summary>
        /// Builds a parent-to-child graph of join aliases for the drill-through joins. Each
        /// descriptor's alias is a child of its parent alias, or of the fact table alias when it
        /// has none; the fact alias itself is never a child. All vertices go to HelperDAL.Dfs,
        /// which fills the returned list. Any exception is logged with the set id and null is
        /// returned, which makes the caller join in list order.
        /// </summary>
        LinkedList<HelperDAL.Node> GenerateDependencyGraph(IEnumerable<DTO_leftjoins> lstleftjoins, string drillthrufacttable_alias, int drillthruSetId)
        {
            LinkedList<HelperDAL.Node> outputlist = new LinkedList<HelperDAL.Node>();
            try
            {
                Dictionary<string, List<string>> tabledict = new Dictionary<string, List<string>>();

                foreach (var item in lstleftjoins)
                {
                    var left = item.leftjoinaliasname;
                    var right = string.IsNullOrEmpty(item.fk_aliasname) ? drillthrufacttable_alias : item.fk_aliasname;
                    // Dictionary keys are case-sensitive, so aliases differing only in case become
                    // separate vertices; only the fact alias test ignores case.
                    if (!left.ToLower().Equals(drillthrufacttable_alias.ToLower()))
                    {
                        if (!string.IsNullOrEmpty(right) && !tabledict.ContainsKey(right))
                            tabledict.Add(right, new List<string>());
                        if (!string.IsNullOrEmpty(right))
                            tabledict[right].Add(left);
                        if (!tabledict.ContainsKey(left))
                            tabledict.Add(left, new List<string>());
                    }
                }
                List<HelperDAL.Node> myVertices = new List<HelperDAL.Node>();
                List<HelperDAL.Node> roots = new List<HelperDAL.Node>();

                foreach (var keyvaluepair in tabledict)
                {
                    HelperDAL.Node temp = new HelperDAL.Node(keyvaluepair.Key);
                    myVertices.Add(temp);
                }
                foreach (var vertex in myVertices)
                {
                    vertex.neighbors = new List<HelperDAL.Node>();
                    var childs = tabledict[vertex.val];
                    foreach (var child in childs)
                    {
                        // Links each vertex to the vertex objects of its child aliases, looked up
                        // by exact alias text.
                        var newV = myVertices.Find(item => item.val == child);
                        if (newV is object)
                            vertex.neighbors.Add(newV);
                    }
                    // Every vertex, not only those without a parent, is passed to the traversal as
                    // a root.
                    roots.Add(vertex);
                }

                HelperDAL.Dfs(roots, outputlist);
            }
            catch (Exception)
            {
                TracerHelper.Error("Dependency graph generation for drillthru set id :" + drillthruSetId.ToString() + " failed", "Platform", "GenerateDependencyGraph");
                return null;
            }

            return outputlist;
        }
    }
}
