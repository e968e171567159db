/*
 * Reads and writes rows of the VisualUnitDetail table, each tied to a visual unit by VisualUnitId,
 * through the Query, Execute and ExecuteAndReturnIdentity helpers inherited from BaseDAL. Create
 * turns a detail DTO into an insert and returns the new identity. Both read methods skip rows
 * whose availableForRefinement is set to anything but NULL or 0. GetVisualUnitDetail joins each
 * detail to its metadata and passes every row through ExtractVUDetailItemFromMasterDTO, which
 * calls MetaDataDAL to fill in the metadata, measure set and bin. The delete and display-order
 * methods pass on what Execute returns, except the list delete, which returns nothing.
 */
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataLayer
{
	public class VisualUnitDetailDAL : BaseDAL
	{
		/// <summary>
		/// Inserts one detail row under visualUnitId and returns its identity. SCOPE_IDENTITY is
		/// cast to INT in the same batch so ExecuteAndReturnIdentity can read it. Two columns
		/// ignore the DTO: MetaDataFilterId is always -1 and FilterValueType is always "IGNORE".
		/// </summary>
		public int Create(DTO_VisualUnitDetail dtoVUDetail, int visualUnitId)
		{
			int id = -1;
			string sqlCommand = @"INSERT INTO VisualUnitDetail (VisualUnitId, MetaDataId, AxisType, 
						MetaDataFilterId, MetaDataBinId, FilterValue, FilterValueType, 
                        FilterValueListId,  AggregateFunction, DisplayOrder, FilterDisplayText, 
						DrillThruSetId, DefaultTargetId, AxisSubType, BusinessParameterId, SingleValueReportId, MeasureSetId,InputFilterType,SortColumns)
						VALUES (@VisualUnitId, @MetaDataId, @AxisType, 
						@MetaDataFilterId, @MetaDataBinId, @FilterValue, @FilterValueType, @FilterValueListId, 
                        @AggregateFunction, @DisplayOrder, @FilterDisplayText, 
						@DrillThruSetId, @DefaultTargetId, @AxisSubType, @BusinessParameterId, @SingleValueReportId, @MeasureSetId,@InputFilterType,@SortColumns); SELECT CAST(scope_identity() AS INT)";
			// A null FilterValue or FilterDisplayText is stored as an empty string, but a null or
			// empty SortColumns is stored as DBNull. A missing MeasureSet is stored as -1, the
			// value ExtractVUDetailItemFromMasterDTO treats as having no measure set.
			// AggregateFunction is stored by its enum name, while AxisSubType is stored as its
			// integer value. MetaDataBin is read without a null check, so the DTO must carry a
			// bin.
			var sqlParams = new Dictionary<string, object>
							{
							{ "VisualUnitId", visualUnitId},
							{ "MetaDataId", dtoVUDetail.MetaDataId },
							{ "AxisType", dtoVUDetail.AxisType },
							{ "MetaDataFilterId", -1 },
							{ "MetaDataBinId", dtoVUDetail.MetaDataBin.Id },
							{ "FilterValue", dtoVUDetail.FilterValue == null ? "" : dtoVUDetail.FilterValue },
							{ "FilterValueType", "IGNORE" },
							{ "FilterValueListId", dtoVUDetail._internal_types_filterlookup },
							{ "AggregateFunction", dtoVUDetail.AggregateFunction.ToString() },
							{ "DisplayOrder", dtoVUDetail.DisplayOrder },
							{ "FilterDisplayText", dtoVUDetail.FilterDisplayText == null ? "" : dtoVUDetail.FilterDisplayText },
							{ "DrillThruSetId", dtoVUDetail.DrillThruSetId },
							{ "DefaultTargetId", dtoVUDetail.DefaultTargetId },
							{ "AxisSubType", (int)dtoVUDetail.AxisSubType },
							{ "BusinessParameterId", dtoVUDetail.BusinessParameterId },
							{ "SingleValueReportId", dtoVUDetail.SingleValueReportId },
							{ "MeasureSetId", dtoVUDetail.MeasureSet != null ? dtoVUDetail.MeasureSet.Id : -1 },
							{"InputFilterType",dtoVUDetail.InputFilterType },
							{"SortColumns",string.IsNullOrEmpty(dtoVUDetail.SortColumns) ? DBNull.Value : (object)dtoVUDetail.SortColumns}
							};

			id = ExecuteAndReturnIdentity(sqlCommand, sqlParams);
			return id;
		}

		/// <summary>
		/// Returns the plain detail rows of one visual unit without any metadata joins. AxisType is
		/// cast to CHAR and AggregateFunction is returned under the alias AggregateFunctionString,
		/// so the result columns carry those names. Rows whose availableForRefinement is neither
		/// NULL nor 0 are left out.
		/// </summary>
		public List<DTO_VisualUnitDetail> GetVisualUnitDetails(int visualUnitId)
		{
			string sql = @"
 SELECT [Id],[VisualUnitId],[MetaDataId],CAST(AxisType AS CHAR) as AxisType,[MetaDataFilterId],[FilterValue],[FilterValueType] ,[FilterValueListId],[DisplayOrder]
      ,[AggregateFunction] as AggregateFunctionString,[MetaDataBinId],[RubricId],[FilterDisplayText],[DrillThruSetId] ,[DefaultTargetId]
      ,[AxisSubType],[BusinessParameterId],[SingleValueReportId],[AggregateFunction_] ,[MeasureSetId],[availableForRefinement],[InputFilterType],[SortColumns]
  FROM [dbo].[VisualUnitDetail]		WHERE VisualUnitId = @VisualUnitId AND ((availableForRefinement IS NULL) OR availableForRefinement = 0)";

			var sqlParams = new Dictionary<string, object> { { "VisualUnitId", visualUnitId } };
			return Query<DTO_VisualUnitDetail>(sql, sqlParams);
		}

		/// <summary>
		/// Removes every detail row of one visual unit and passes on Execute's result.
		/// </summary>
		public int DeleteVisualUnitDetails(int visualUnitId)
		{
			string sqlCommand = @"DELETE FROM VisualUnitDetail  
						WHERE VisualUnitId = @VisualUnitId";
			var sqlParams = new Dictionary<string, object> { { "VisualUnitId", visualUnitId } };
			return Execute(sqlCommand, sqlParams);
		}

		/// <summary>
		/// Deletes the details of several visual units in one statement. The IDs are joined with
		/// commas into an IN list, so [3, 7] becomes "in (3,7)".
		/// </summary>
		public static void DeleteVisualUnitDetailList(List<int> vuIDsToBeDeleted)
		{
			string ids = string.Join(",", vuIDsToBeDeleted);
			String deleteSql = "Delete from VisualUnitDetail where VisualUnitId in (" + ids + ");";
			Execute(deleteSql);
		}

		/// <summary>
		/// Loads the details of one visual unit together with their metadata, ordered by
		/// DisplayOrder. Because of the inner joins, a row is dropped when its MetaData entry is
		/// not Available or has been deleted, or when its field has no matching MetaDataTable name
		/// after trimming. DISTINCT collapses identical rows that the joins repeat. FactTableName
		/// comes from the field's own fact table and falls back to the table name when that is
		/// NULL.
		/// </summary>
		public static List<DTO_VisualUnitDetail> GetVisualUnitDetail(int visualUnitId)
		{
			var sqlParams = new Dictionary<string, object> {
					{ "VisualUnitId", visualUnitId } };

			List<DTO_VisualUnitDetail_Master> alist = Query<DTO_VisualUnitDetail_Master>(
					@"SELECT Distinct
                          VUD.Id,
                          VUD.VisualUnitId,
                          VUD.MetaDataId,
                          VUD.AxisType,
                          VUD.FilterValue,
                          VUD.FilterValueType, 
                          VUD.FilterValueListId,
                          VUD.FilterDisplayText,
                          VUD.MetaDataFilterId,
                          VUD.DisplayOrder,
                          VUD.AggregateFunction,
                          VUD.DrillThruSetId,
        			      VUD.DefaultTargetId,
                          VUD.AxisSubType,
                          VUD.BusinessParameterId,
                          VUD.SingleValueReportId,
                          VUD.MeasureSetId,
                          M.FieldKey,
                          LTRIM(RTRIM(M.CategoryName)) as CategoryName, 
                          LTRIM(RTRIM(M.FieldName)) as FieldName, 
                          LTRIM(RTRIM(M.FieldDesc)) as FieldDesc,
                          --M.FieldType,
                          M.ScaleId, 
                          M.RankOrganizer, 
                          LTRIM(RTRIM(M.FunctionName)) as FunctionName, 
                          LTRIM(RTRIM(M.FunctionNameText)) as FunctionNameText, 
                          LTRIM(RTRIM(M.DataType)) as DataType, 
                          M.DisplayInPalette,
                          LTRIM(RTRIM(MDTT.DrillThruType)) as DrillThruType,
                          VUD.MetaDataBinId as MetaDataBinId,
                          VUD.InputFilterType as InputFilterType,
                          --MB.Name as MetaDataBinName,
                          --MB.Description as MetaDataBinDescription,
                          --MB.DefaultBin as MetaDataDefaultBin,
        			--MB.SqlDataType as MetaDataBinSqlDataType,
        			--MB.SortOrder, MB.DataType as BinDataType,
                          --MB.CanDrillThru as MetaDataBinCanDrillThru,
        			VUD.RubricId,
                          --Replace(MB.SqlColumnText,'[FieldName]','') as FieldNameSuffix, 
                           LTRIM(RTRIM(isnull(MF.FactTableName, MT.TableName))) as FactTableName ,
                    VUD.SortColumns 
                      FROM VisualUnitDetail VUD
                      INNER JOIN MetaData M ON VUD.MetaDataId = M.FieldKey and M.Available = 1
                      --LEFT JOIN MetaDataBin MB ON VUD.MetaDataBinId = MB.Id
                      LEFT JOIN MetaDataField MF On M.FieldKey = MF.FieldKey 
                      inner JOIN MetaDataTable MT On LTRIM(RTRIM(MT.TableName))= LTRIM(RTRIM(MF.TableName))
                      left join MetaDataDrillThruType MDTT on MDTT._key = MF.fk_drillThruTypeId
                      WHERE MF.DeletedOn is null AND M.DeletedOn is null and VisualUnitId = @VisualUnitId 
                            AND ((VUD.availableForRefinement IS NULL) OR VUD.availableForRefinement = 0)
                      ORDER BY VUD.DisplayOrder", sqlParams);
			// Each row is converted in query order, so the list keeps the DisplayOrder sort.
			List<DTO_VisualUnitDetail> list = new List<DTO_VisualUnitDetail>();
			foreach (DTO_VisualUnitDetail_Master detail in alist)
			{
				list.Add(ExtractVUDetailItemFromMasterDTO(detail));
			}
			return list;
		}

		/// <summary>
		/// Reads one detail row by its own Id (vudeId). It then looks in visual unit vuId for a row
		/// with the same MetaDataId and the same AggregateFunction name.
		/// </summary>
		public static DTO_VisualUnitDetail GetVisualUnitDetailfromPreview(int vuId, int vudeId)
		{
			var sql = @" SELECT [Id],[VisualUnitId],[MetaDataId],CAST(AxisType AS CHAR) as AxisType,[MetaDataFilterId],[FilterValue],[FilterValueType],[FilterValueListId],
                        [DisplayOrder],[AggregateFunction] as AggregateFunctionString,[MetaDataBinId],[RubricId],[FilterDisplayText],[DrillThruSetId],[DefaultTargetId],
                        [AxisSubType],[BusinessParameterId],[SingleValueReportId],[AggregateFunction_] ,[MeasureSetId],[availableForRefinement],[InputFilterType],[SortColumns]
                        FROM [dbo].[VisualUnitDetail]		WHERE Id = @Id AND ((availableForRefinement IS NULL) OR availableForRefinement = 0)";
			var s = Query<DTO_VisualUnitDetail>(sql, new Dictionary<string, object> { { "Id", vudeId } }).FirstOrDefault();
			sql = @"select Id from VisualUnitDetail where 
                    VisualUnitId = @VisualUnitId AND MetaDataId = @MetaDataId AND AggregateFunction = @AggregateFunction";
			var detailParams = new Dictionary<string, object>
			{
				{ "VisualUnitId", vuId },
				{ "MetaDataId", s.MetaDataId },
				{ "AggregateFunction", s.AggregateFunction.ToString() }
			};
			// FirstOrDefault leaves DetailId at 0 when vuId has no such row. When several rows
			// match, it takes whichever one the server returns first.
			s.DetailId = Query<int>(sql, detailParams).FirstOrDefault();
			return s;
		}

		/// <summary>
		/// Builds a full detail DTO from one joined row. Plain columns are copied,
		/// AggregateFunction and AxisSubType are parsed into their enums, and the measure set,
		/// metadata and bin come from MetaDataDAL lookups.
		/// </summary>
		public static DTO_VisualUnitDetail ExtractVUDetailItemFromMasterDTO(DTO_VisualUnitDetail_Master detail)
		{
			DTO_VisualUnitDetail vuDetailItem = new DTO_VisualUnitDetail();
			// The row's own Id is stored as DetailId.
			vuDetailItem.DetailId = detail.Id;
			vuDetailItem.MetaDataId = detail.MetaDataId;
			vuDetailItem.AxisType = detail.AxisType;
			vuDetailItem.FilterValue = ConvertToString(detail.FilterValue);
			vuDetailItem._internal_types_filterlookup = detail.FilterValueListId;
			vuDetailItem.AggregateFunction = EnumParse<HLAggregateFunction>(detail.AggregateFunction, false);
			// AggregateFunctionName is taken from the parsed enum, so it holds the enum's name
			// rather than the raw column text.
			vuDetailItem.AggregateFunctionName = vuDetailItem.AggregateFunction.ToString();
			vuDetailItem.FilterDisplayText = ConvertToString(detail.FilterDisplayText);
			vuDetailItem.DrillThruSetId = ConvertToInt32(detail.DrillThruSetId);
			vuDetailItem.AxisSubType = EnumParse<AxisSubType>(detail.AxisSubType, false);
			vuDetailItem.BusinessParameterId = detail.BusinessParameterId;
			vuDetailItem.SingleValueReportId = detail.SingleValueReportId;
			// A measure set is looked up only when the id is above -1, so the -1 stored by Create
			// skips it. Any exception from the lookup is handed to ErrorHandler, and the detail is
			// returned without a MeasureSet.
			try
			{
				int measureSetId = detail.MeasureSetId;
				if (measureSetId > -1)
				{
					vuDetailItem.MeasureSet = MetaDataDAL.GetMeasureSet(measureSetId, detail.MetaDataId);
				}
			}
			catch (Exception ex)
			{
				ErrorHandler.AppHandleError(ex, "upgrade schema, need to add MeasureSetId", "");
			}

			// MetaData is built from the same row, and MetaDataId is then reset to its FieldKey.
			// Given the join on VUD.MetaDataId = M.FieldKey, these two values match.
			vuDetailItem.MetaData = MetaDataDAL.GetMetaDataFromReader(detail);
			vuDetailItem.MetaDataId = vuDetailItem.MetaData.FieldKey;
			vuDetailItem.MetaData.DrillThruType = ConvertToString(detail.DrillThruType);
			int metaDataBinId = detail.MetaDataBinId;
			// An X-axis Date field with no bin gets bin 40905 loaded and marked Default. Any other
			// bin that is not None is loaded by its id. A None bin on any other axis or type
			// leaves MetaDataBin unset.
			if (vuDetailItem.AxisType == "X" && vuDetailItem.MetaData.DataType == HLDataType.Date && metaDataBinId == (int)BinsByName.None)
			{
				vuDetailItem.MetaDataBin = MetaDataDAL.GetMetaDataBin(40905, vuDetailItem.MetaData.FieldKey);
				vuDetailItem.MetaDataBin.Default = true;
			}
			else if (metaDataBinId != (int)BinsByName.None)
			{
				vuDetailItem.MetaDataBin = MetaDataDAL.GetMetaDataBin(metaDataBinId, vuDetailItem.MetaData.FieldKey);
			}
			
			vuDetailItem.FactTableName = detail.FactTableName;
			vuDetailItem.DefaultTargetId = detail.DefaultTargetId;
           vuDetailItem.InputFilterType = detail.InputFilterType;
            vuDetailItem.DisplayOrder = detail.DisplayOrder;
            vuDetailItem.SortColumns = detail.SortColumns;
			return vuDetailItem;
		}

		/// <summary>
		/// Sets the DisplayOrder of a single detail row, found by its Id, and passes on Execute's
		/// result.
		/// </summary>
		public static int UpdateVisualUnitDetails(int visualUnitDetailId, int displayOrder)
		{
			string sqlCommand = @"Update VisualUnitDetail  set DisplayOrder = @DisplayOrder
						WHERE Id = @Id";
			var sqlParams = new Dictionary<string, object> {
							{ "Id", visualUnitDetailId },
							{ "DisplayOrder", displayOrder }};
			return Execute(sqlCommand, sqlParams);
		}

	}


}
