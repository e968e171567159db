/*
 * Finds the drill-through sets that apply to a measure and records a chosen set on a visual unit
 * detail, using BaseDAL's Query and Execute. A set belongs to a measure when its fk_drillthruType
 * matches the fk_drillthruTypeId on the measure's MetadataField row.
 */
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using System.Collections.Generic;
using System.Linq;


namespace ValtaTo.DataLayer
{
	public class VisualUnitDrillThruDAL : BaseDAL
	{
		/// <summary>
		/// Lists the sets for a measure that are not deleted and are either Visible or the default.
		/// </summary>
		public List<DDTO_DrillThruSetForPresentation> GetDrillThruSets(int measureId)
		{
			string sql = @"Select MDS.Id, MDS.Name as SetName, LTRIM(RTRIM(MDTT.DrillThruType)) as DrillThruType, MDS.isDefault from 
                            MetaDataDrillThruSet MDS
                            inner join MetadataField MF on MF.fk_drillthruTypeId = MDS.fk_drillthruType
                            Inner join MetaDataDrillThruType MDTT on MDS.fk_drillthruType = MDTT._key
where MDS.DeletedOn is null and MF.FieldKey = @MeasureId and (MDS.Visible=1 or MDS.isDefault=1);";

			var sqlParams = new Dictionary<string, object> { { "MeasureId", measureId } };
			var items = Query<DDTO_DrillThruSetForPresentation>(sql, sqlParams);
			return items;
		}

		/// <summary>
		/// Fetches a set by its id. When drillThruSetId is 0 or less, it falls back to the default,
		/// non-deleted set for measureId. Returns null when nothing matches. DeepestFactTable is
		/// FromTableQuery in upper case, and the alias falls back to the table's AliasName when
		/// DefaultAliasName is NULL.
		/// </summary>
		public static DDTO_DrillThruSet GetDrillThruSet(int drillThruSetId, int measureId)
		{
			string sql = @"Select mds.Id, mds.Name as SetName, LTRIM(RTRIM(MDTT.DrillThruType)) as DrillThruType, mds.FromTableQuery, UPPER(mds.FromTableQuery) as DeepestFactTable, MT.PrimaryKeyName as FromTableQuery_PK, Upper(isnull(mds.DefaultAliasName, MT.AliasName)) as DeepestFactTable_Alias, mds.isDefault as systemdefault, mds.SortColumns as sortcolumn, mds.FactGroupName 
                            from MetaDataDrillThruSet mds
                           inner join MetaDataTable MT on MT.Tablename = mds.FromTableQuery
                           inner join MetadataField MF on MF.fk_drillthruTypeId = MDS.fk_drillthruType
                            left join MetaDataDrillThruType MDTT on MDTT._key = MDS.fk_drillthruType
                            where (mds.Id = @Id) 
                            or (@Id <= 0 and mds.isDefault = 1 and MDS.DeletedOn is null and MF.FieldKey = @MeasureId) ";
			var sqlParams = new Dictionary<string, object> { { "Id", drillThruSetId }, { "MeasureId", measureId } };
			DDTO_DrillThruSet item = Query<DDTO_DrillThruSet>(sql, sqlParams).FirstOrDefault();
			return item;
		}

		/// <summary>
		/// Stores the chosen set and its sort columns on one detail row. An empty or null
		/// sortColumns clears the column to NULL.
		/// </summary>
		public int SetDrillThruSetDefaultForMeasure(int visualUnitDetailId, int drillThruSetId, string sortColumns = "")
		{
			string sql = string.Format(@"Update VisualUnitDetail Set SortColumns=@SortColumns,DrillThruSetId = @DrillThruSetId   where Id = @VisualUnitDetailId");
			var sqlParams = new Dictionary<string, object>
			{
				{ "DrillThruSetId", drillThruSetId },
				{ "VisualUnitDetailId", visualUnitDetailId },{ "SortColumns", string.IsNullOrEmpty(sortColumns)? System.DBNull.Value : (object)sortColumns }
			};
			return Execute(sql, sqlParams);
		}
		}

					}
