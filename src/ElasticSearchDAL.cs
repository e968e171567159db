/*
 * Serves the search-backed measure path. ComputeElasticSQL hands a visual unit run to a new
 * VisualUnit_QueryEngine, and ComputeElasticFunction maps an aggregate function to a SQL template.
 */
using System;
using System.Collections.Generic;
using Microsoft.Data.SqlClient;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;

namespace ValtaTo.DataLayer
{
	public class ElasticSearchDAL : BaseDAL
	{
		/// <summary>
		/// Passes every argument unchanged and in order to RunVU_Query on a fresh engine instance,
		/// and rethrows any exception.
		/// </summary>
		public static DDTO_RunVisualUnitResult ComputeElasticSQL(DTO_User userObject,
			DDTO_VisualUnit ddtoVisualUnitDef, int dtMeasureId, bool isDrillThru, int drillThruSetId = -1, string searchText = "",
			bool disableSort = false, List<SearchColumnValues> InputSearchList = default(List<SearchColumnValues>),
			bool skipFetchRowCount = false, string sortColumns = "", bool IsElasticMeasure = false)
		{
			VisualUnit_QueryEngine vuExEngine = new VisualUnit_QueryEngine();
			DDTO_RunVisualUnitResult ddtoRunVU = null;
			try
			{
				ddtoRunVU = vuExEngine.RunVU_Query(userObject, ddtoVisualUnitDef, dtMeasureId, isDrillThru,
				drillThruSetId, searchText, disableSort, InputSearchList, skipFetchRowCount, sortColumns, IsElasticMeasure);
			}
			catch (Exception ex)
			{
				throw ex;
			}
			return ddtoRunVU;
		}

		public static string ComputeElasticFunction(Helper.HLAggregateFunction aggregateFunction)
		{
			// The returned text holds the literal token [ColumnName], for example
			// "AVG([ColumnName])". Functions other than AVG and Count return an empty string.
			switch (aggregateFunction)
			{
				case Helper.HLAggregateFunction.AVG:
					return "AVG([ColumnName])";
				case Helper.HLAggregateFunction.Count:
					return "Count([ColumnName])";
				default:
					return string.Empty;
			}
		}
	}
}
