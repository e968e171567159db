/*
 * Resolves dimension lookup data. Dimension tables named in app_DimensionList are loaded once and
 * cached in memory by upper-cased name, and the attribute readers filter that cached table.
 * GetDimension builds its own SELECT from field lookup metadata instead of using the cache.
 * Initialize must run before any cached read, since it creates the dictionary the cache depends
 * on.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Microsoft.Data.SqlClient;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;


namespace ValtaTo.DataLayer
{
	public class DimensionDAL : BaseDAL
	{
		/// <summary>
		/// Holds the DataTable instances themselves. Any table returned to a caller is the cached
		/// object, so changes the caller makes show up in later lookups.
		/// </summary>
		protected static ConcurrentDictionary<String, DataTable> dimensionlist;

		/// <summary>
		/// Replaces the cache with an empty dictionary, so previously loaded dimensions are
		/// reloaded the next time they are requested.
		/// </summary>
		public static Boolean Initialize(string initcontext)
		{
			SchemaInitDAL.Initialize_DimensionSchema();
			dimensionlist = new ConcurrentDictionary<String, DataTable>();
			return true;
		}

		/// <summary>
		/// On a cache miss, the method reads the available app_DimensionList row for the name and
		/// builds "select * from TableName", adding " where FilterSQL" when a filter is present. It
		/// caches the first result table and returns it. Example: TableName z_dim_x with FilterSQL
		/// "Available=1" runs "select * from z_dim_x where Available=1".
		/// </summary>
		protected static DataTable GetCacheDimensions(string dimName)
		{
			DataTable dt = null;
			// Throws if Initialize has not run, because dimensionlist is still null.
			bool found = dimensionlist.TryGetValue(dimName.ToUpper(), out dt);
			if (found)
			{
				return dt;
			}
			string sqlstr = String.Empty;
			try
			{
				Dictionary<String, DataTable> _dimlist = new Dictionary<String, DataTable>();
				sqlstr = @"SELECT * FROM app_DimensionList where available=1 and Name=@Name";
				DataSet ds;
				ds = BaseDAL.Query(sqlstr, new Dictionary<string, object> { { "Name", dimName } });
				if (Helper.GetDataSetRowCount(ds) > 0)
				{
					foreach (DataRow rowd in Helper.GetDataSetRows(ds))
					{
						try
						{
							string tablename = Helper.ConvertToString(Helper.GetDataRowFieldValue(rowd, "TableName"));
							string FilterSQL = Helper.ConvertToString(Helper.GetDataRowFieldValue(rowd, "FilterSQL"));
							string name = Helper.ConvertToString(Helper.GetDataRowFieldValue(rowd, "Name"));
							string selectStatement = "select * from ";

							selectStatement += tablename;
							selectStatement += FilterSQL != "" ? " where " + FilterSQL : "";
							DataSet dimds = BaseDAL.Query(selectStatement);
							// The cache key comes from the Name column of the row, upper-cased,
							// not from dimName. If two threads miss at the same moment, both run
							// the query and the later write wins.
							dimensionlist[name.ToUpper()] = dimds.Tables[0];
							return dimensionlist[name.ToUpper()];
						}
						catch (Exception ex)
						{
							// When one row fails, including a SQL error on its own table, the
							// error is logged and the next row is tried.
							ErrorHandler.AppHandleError(ex, "Platform");
						}
					}
				}
			}
			catch (SqlException ex)
			{
				// A SQL failure on the app_DimensionList query is wrapped with its SQL text and
				// rethrown. Other failures are logged, and the method falls through to return
				// null.
				var error = new FoundationsException("SQL WITH BAD DATA", "We ran into issue running into following: " + sqlstr + ex, false);
				error.Data["SqlStrings"] = sqlstr;
				throw error;
			}
			catch (Exception ex)
			{
				ErrorHandler.AppHandleError(ex, "Platform");
			}
			return null;
		}

		/// <summary>
		/// Looks up the lookup table, the name, value and filter columns for fieldname through
		/// metadata, using -1 as the first argument. It then selects distinct friendly names with
		/// their key values from available rows, excludes key -1, and orders by the name column.
		/// </summary>
		public static List<DTO_Dimension> GetDimension(string fieldname, string dimtablename, string alternatecolumnname = null)
		{
			string tablename = dimtablename;

			string mdlkuptable = string.Empty;
			string mdlkupname = string.Empty;
			string mdlkupvalue = string.Empty;
			string mdlkupfltr = string.Empty;
			string mdlkupkind = string.Empty;
			bool IsFiltered = false;
			String neighborhood = String.Empty;
			String neighborTable = String.Empty;
			String extValKey = String.Empty;
			String extTable = String.Empty;
			String SQLString = string.Empty;
			try
			{
				MetaDataDAL.GetMetaDataLookUp(-1, fieldname, ref mdlkuptable, ref mdlkupname, ref mdlkupvalue, ref mdlkupfltr, ref mdlkupkind, ref IsFiltered, ref neighborhood, ref neighborTable, ref extValKey, ref extTable);
				// Example: with alternatecolumnname "Code" the select list begins "dname.Code as
				// Code, dname.Friendlyname as FriendlyName". The optional metadata filter is
				// appended after an AND.
				SQLString = "SELECT DISTINCT " + (alternatecolumnname != null ? "dname." + alternatecolumnname + " as " + alternatecolumnname + ", dname.Friendlyname as FriendlyName" : " dname.Friendlyname as FriendlyName") + " , dname." + mdlkupvalue + " as KeyValue  \r\n                    FROM " + mdlkuptable + " dname\r\n                        " +
					"WHERE dname.Available = 1  AND dname." + mdlkupvalue + " <> -1 " + (mdlkupfltr != string.Empty ? "AND " + mdlkupfltr : "")
					+ " ORDER BY dname." + mdlkupname;

				return BaseDAL.Query<DTO_Dimension>(SQLString);

			}
			catch (SqlException ex)
			{
				var error = new FoundationsException("SQL WITH BAD DATA", "We ran into issue running into following: " + SQLString + ex, false);
				error.Data["SQLString"] = SQLString;
				throw error;
			}

		}

		/// <summary>
		/// Returns the attributename value from the first cached row whose lookupColumn equals
		/// matchcolumnvalue. It returns null when the dimension is not cached or cannot be loaded,
		/// when nothing matches, or when an error is logged.
		/// </summary>
		public static string GetAttributeValue(string dimName, string lookupColumn, string matchcolumnvalue, string attributename)
		{
			string attributeValue = null;
			try
			{
				var dt = GetCacheDimensions(dimName);
				// Builds a DataTable.Select expression. For example, column Name with value
				// O'Brien becomes "Name = 'O''Brien'".
				var filter = lookupColumn + " = '" + EscapeFilterValue(matchcolumnvalue) + "'";
				if (dt != null)
				{
					var rows = dt.Select(filter);
					if (rows.Count() > 0)
					{
						attributeValue = Helper.GetDataRowFieldValue(rows[0], attributename);
					}
				}
			}
			catch (Exception ex)
			{
				ErrorHandler.AppHandleError(ex, "Error in DimensionDal.GetAttributeValue ");
				attributeValue = null;
			}

			return attributeValue;
		}

		/// <summary>
		/// Gives one value for each matching row, in table order. The list is empty when there is
		/// no table, no match, or any error, because errors are swallowed silently.
		/// </summary>
		public static List<string> GetAttributeValueList(string dimName, string lookupColumn, string matchcolumnvalue, string attributename)
		{
			List<string> attributeValue = new List<string>();
			try
			{
				var dt = GetCacheDimensions(dimName);
				var filter = lookupColumn + " = '" + EscapeFilterValue(matchcolumnvalue) + "'";
				if (dt != null)
				{
					var rows = dt.Select(filter);
					if (rows.Count() > 0)
					{
						string temp;

						foreach (var row in rows)
						{
							temp = Helper.GetDataRowFieldValue(row, attributename);
							attributeValue.Add(temp);
						}
					}
				}
			}
			catch (Exception)
			{
			}

			return attributeValue;
		}

		private static string EscapeFilterValue(string value)
		{
			// Doubles single quotes so that the value stays inside the quoted literal of the
			// filter. A null value stays null.
			return value?.Replace("'", "''");
		}

		/// <summary>
		/// Returns the cached table, or null when loading fails, including when a wrapped SQL error
		/// is thrown.
		/// </summary>
		public static DataTable GetDimensionDataTable(string dimName)
		{
			DataTable dt = null;
			try
			{
				dt = GetCacheDimensions(dimName);
			}
			catch (Exception)
			{
				dt = null;
			}
			return dt;
		}

		/// <summary>
		/// Each DTO_Dimension is cast through object to T, so the cast works only when T is
		/// DTO_Dimension or one of its base types. A failed cast or query is logged, and whatever
		/// had been added before the failure is returned.
		/// </summary>
		public static List<T> GetDimensionAsList<T>(string dimname, string dimtablename, string alternatecolumnname = null) where T : new()
		{
			List<T> dimlist = new List<T>();
			try
			{
				var dimension = GetDimension(dimname, dimtablename, alternatecolumnname);
				foreach (var d in dimension)
				{
					dimlist.Add((T)(object)d);
				}
			}
			catch (Exception ex)
			{
				ErrorHandler.AppHandleError(ex, "API user");
			}
			return dimlist;

		}
	}
}
