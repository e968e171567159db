/*
 * Reads and writes the App_DimensionList and App_DimensionFields catalogue tables, and the data
 * tables that each catalogue row names by TableName. Dimensions are created together with their
 * field rows and then found by Guid. Callers pass back the table name, primary key name and field
 * list to page, search, fetch, insert and edit that table's rows. Inserting reads column metadata
 * from the sys catalog views to choose writable columns, and both insert and edit then apply each
 * computed field's SQL expression and stored procedure to the affected row id. SQL failures
 * surface as FoundationsException carrying a hint and the statement text, and two further methods
 * list data mapper tools and run one tool's stored procedure, naming its result sets from its own
 * output.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Microsoft.Data.SqlClient;
using System.Linq;
using System.Net;
using ValtaTo.Utilities;
using ValtaTo.DataTransferObjects;
using static ValtaTo.Utilities.Helper;
using static ValtaTo.DataLayer.SchemaInitDAL;

namespace ValtaTo.DataLayer
{
    /// <summary>
    /// Holds no per-instance data. Each method builds SQL text, hands it with a parameter
    /// dictionary to the Query, Execute, ExecuteAndReturnIdentity or RunStoredProcedure helpers,
    /// and shapes the result. Table, column and key names arrive as strings and are spliced into
    /// statements, while field values travel as parameters.
    /// </summary>
    public class AppDimensionDAL : BaseDAL
    {
        /// <summary>
        /// Maps each error constant's text to the prefix shown before the failing SQL in a
        /// FoundationsException. The key is the constant's own message, and both constants look up
        /// the same prefix here. The constants are compile-time values, so using them above their
        /// declarations works.
        /// </summary>
        public static Dictionary<string, string> err_message_hints = new Dictionary<string, string>()
        {
            [ERR_INSERTABLE_COLUMNS_NOT_FOUND] = "We ran into issue running this query: ",
            [ERR_SQL_EXCEPTION] = "We ran into issue running this query: "
        };

        /// <summary>
        /// Message and lookup key used when the column-metadata query for a table returns no rows.
        /// </summary>
        public const string ERR_INSERTABLE_COLUMNS_NOT_FOUND = "No Insertable columns could be found for this Dimension";

        /// <summary>
        /// Message and lookup key used when a row insert, a computed-field update or a
        /// computed-field procedure fails with a SqlException.
        /// </summary>
        public const string ERR_SQL_EXCEPTION = "SQL Failed";

        /// <summary>
        /// Returns no rows unless the user holds ManageDimensions or AdminTools_All; a null user
        /// gets an empty list. Only rows with Available = 1 are read, sorted by Name. AccessType
        /// and the two dates are cast so they arrive as int and datetime.
        /// </summary>
        public List<DTO_AppDimension> GetAllAppDimensions(DTO_User? userContext)
        {
            if (userContext != null && (userContext.IsFeatureAllowed(HLOperation.ManageDimensions) || userContext.IsFeatureAllowed(HLOperation.AdminTools_All)))
            {
                string whereClause = string.Empty;
                // Narrows the list to AccessType above 1 for users who manage dimensions without
                // full admin tools, while a user holding AdminTools_All sees every available row.
                // Example: ManageDimensions alone gives WHERE Available = 1 AND AccessType>1.
                if (userContext != null && userContext.IsFeatureAllowed(HLOperation.ManageDimensions) && !userContext.IsFeatureAllowed(HLOperation.AdminTools_All))
                    whereClause = $" AND AccessType>1 ";

                string sql = $@"SELECT [Id]
                                 ,[Guid]
                                 ,[Name]
                                 ,[Description]
                                 ,[TableName]
                                 ,[Available]
                                 ,CAST(AccessType AS INT) AS AccessType
                                 ,CAST(CreatedOn AS datetime) AS CreatedOn
                                 ,CAST(LastUpdatedOn AS datetime) AS LastUpdatedOn
                                 ,[FilterSQL]
                                 ,[SortBySQL]
                                 ,[DisplayRows] FROM App_DimensionList 
							WHERE Available = 1 {whereClause}
                            ORDER BY Name ";
                var parameters = new Dictionary<string, object>();
                return Query<DTO_AppDimension>(sql, parameters);
            }
            return new List<DTO_AppDimension>();
        }
        /// <summary>
        /// Looks up one available dimension by its Guid, with no user check. FirstOrDefault yields
        /// null when no available row has that Guid, which includes rows that exist with Available
        /// = 0.
        /// </summary>
        public DTO_AppDimension? GetAppDimensionByGuid(Guid guid)
        {
            string sql = @"SELECT [Id]
                                 ,[Guid]
                                 ,[Name]
                                 ,[Description]
                                 ,[TableName]
                                 ,[Available]
                                 ,CAST(AccessType AS INT) AS AccessType
                                 ,CAST(CreatedOn AS datetime) AS CreatedOn
                                 ,CAST(LastUpdatedOn AS datetime) AS LastUpdatedOn
                                 ,[FilterSQL]
                                 ,[SortBySQL]
                                 ,[DisplayRows]  FROM App_DimensionList 
							WHERE Available = 1 
							AND Guid = @Guid ";
            var parameters = new Dictionary<string, object>() { { "Guid", guid } };
            return Query<DTO_AppDimension>(sql, parameters).FirstOrDefault();
        }
        public static void Initialize(string? defaultDatabase)
        {
        }
        /// <summary>
        /// Inserts a catalogue row only when no row already uses the same TableName, then always
        /// adds the dimension's field rows. It returns the new identity, or 0 when a row for that
        /// table already existed. CreatedOn and LastUpdatedOn are both set from local DateTime.Now,
        /// and SortBySQL and DisplayRows are not part of this insert.
        /// </summary>
        public static int CreateAppDimension(DTO_AppDimension dimension)
        {
            var sql = @"INSERT INTO [dbo].[App_DimensionList]([Guid],
	                            [Name] ,
	                            [Description],
	                            [TableName],
	                            [Available],
	                            [AccessType],
	                            [CreatedOn],
	                            [LastUpdatedOn],
	                            [FilterSQL]) Values
                                (@guid,@name,@description,@tableName,@available,
                                @AccessType,@createdOn,@lastUpdatedOn,@filterSQL)";

            var parameters = new Dictionary<string, object>() {
                { "guid", dimension.Guid },
                { "name", dimension.Name },
                { "description", dimension.Description },
                { "tableName", dimension.TableName },
                { "available", dimension.Available },
                { "AccessType", dimension.AccessType },
                { "createdOn", DateTime.Now },
                { "lastUpdatedOn", DateTime.Now },
                { "filterSQL", dimension.FilterSQL }
            };

            // TableName acts as the identity of a dimension here. FirstOrDefault on the count
            // gives 0 for an unused name, and that is the only case that reaches the insert.
            var appDimCount = Query<int>("SELECT count(Id) FROM App_DimensionList WHERE TableName = @tableName", new Dictionary<string, object> { { "tableName", dimension.TableName } }).FirstOrDefault();
            var newDimId = 0;
            if (appDimCount == 0)
            {
                newDimId = ExecuteAndReturnIdentity(sql, parameters);
            }
            // Runs even when the catalogue row already existed, so a repeat call with the same
            // TableName and extra fields adds just the missing fields. Example: a table with
            // fields A and B, called again with A, B and C, returns 0 and inserts only C.
            CreateAppDimentionsField(dimension);

            return newDimId;
        }

        /// <summary>
        /// Resolves the catalogue Id by TableName instead of taking it from the insert, so it works
        /// for new and existing dimensions alike. Each field is inserted only when that Id has no
        /// field of the same name, so repeated calls never add a field twice.
        /// </summary>
        private static void CreateAppDimentionsField(DTO_AppDimension dimension)
        {
            // Yields 0 when no catalogue row has this table name, and the guard inside the loop
            // then skips every insert.
            var tableId = Query<int>("SELECT Id FROM App_DimensionList WHERE TableName = @tableName", new Dictionary<string, object> { { "tableName", dimension.TableName } }).FirstOrDefault();
            var sql = @"INSERT INTO [dbo].[App_DimensionFields](AppDimensionId,FieldName,FieldDescription,
                    FieldOrder,FieldType,Available, [PrimaryKey] , [ViewableInUI], [Editable] ,
	                    [Sortable] ,[DefaultValue] ,[AllowEmptyOrNullValue] , [AllowDuplicates],
	                    [Computed] ) Values 
                                (@appDimensionId,@fieldName,@fieldDescription,
                                @fieldOrder,@fieldType,@available, @primaryKey , @viewableInUI, @editable ,
	                            @sortable ,@defaultValue ,@allowEmptyOrNullValue , @allowDuplicates,
	                            @computed )";

            foreach (var field in dimension.AppDimensionFields)
            {
                // FieldType is stored as its string form. A null or empty DefaultValue is sent as
                // SqlString.Null, so the column holds NULL and not an empty string.
                var parameters = new Dictionary<string, object>() {
                    { "appDimensionId", tableId },
                    { "fieldName", field.FieldName },
                    { "fieldDescription", field.FieldDescription },
                    { "fieldOrder", field.FieldOrder },
                    { "fieldType", field.FieldType.ToString() },
                    { "available", field.Available },
                    { "primaryKey", field.PrimaryKey },
                    { "viewableInUI", field.ViewableInUI },
                    { "editable", field.Editable },
                    { "sortable", field.Sortable },
                    { "defaultValue", (field.DefaultValue.IsNullOrEmpty()) ? System.Data.SqlTypes.SqlString.Null : (System.Data.SqlTypes.SqlString)field.DefaultValue },
                    { "allowEmptyOrNullValue", field.AllowEmptyOrNullValue },
                    { "allowDuplicates", field.AllowDuplicates },
                    { "computed", field.Computed }
                };
                if (tableId > 0)
                {
                    // The check runs per field inside the loop, so a name repeated within one call
                    // is inserted once: the first copy finds count 0 and the second finds 1.
                    var fieldCount = Query<int>("SELECT count(Id) FROM App_DimensionFields "
                                    + " WHERE AppDimensionId = @appDimensionId and "
                                    + " FieldName = @fieldName"
                                                   , new Dictionary<string, object>
                                                   {
                                                       { "appDimensionId", tableId },
                                                       { "fieldName", field.FieldName }
                                                   }).FirstOrDefault();
                    if (fieldCount == 0)
                    {
                        var result = Execute(sql, parameters);
                    }
                }
            }


        }

        /// <summary>
        /// Returns the available fields of an available dimension, found by Guid and ordered by
        /// FieldOrder. Field availability is the character 'Y', while dimension availability is 1.
        /// The LEFT JOIN to INFORMATION_SCHEMA.COLUMNS adds CHARACTER_MAXIMUM_LENGTH as
        /// FieldLength; the row is still returned, with NULL there, for non-character columns or
        /// when the current database has no such column. FieldType is aliased to _FieldType so it
        /// binds to that DTO member.
        /// </summary>
        public List<DTO_AppDimensionField> GetAppDimensionFields(Guid guid)
        {
            string sql = @"SELECT DF.[Id]  as Id
                          ,DF.[AppDimensionId] as AppDimensionId
                          ,DF.[FieldName] as FieldName
                          ,DF.[FieldDescription] as FieldDescription
                          ,CAST(DF.[FieldOrder] AS INT) as FieldOrder
                          ,DF.[FieldType]  as [_FieldType]
                          ,DF.[Available] as Available
                          ,DF.[PrimaryKey] as PrimaryKey
                          ,DF.[ViewableInUI] as ViewableInUI
                          ,DF.[Editable] as Editable
                          ,DF.[Sortable] as Sortable
                          ,DF.[DefaultValue] as DefaultValue
                          ,DF.[AllowEmptyOrNullValue] as AllowEmptyOrNullValue
                          ,DF.[AllowDuplicates] as AllowDuplicates
                          ,DF.[Computed] as Computed
                          ,DF.[ComputeSQL] as ComputeSQL
                          ,DF.[ComputeSQLExt] as ComputeSQLExt
                          ,DF.[UpdateFilters] as UpdateFilters
                          ,CAST(DF.[CreatedOn] as DATETIME) as CreatedOn
                          ,DF.[LastUpdatedOn]  as LastUpdatedOn
                          ,DF.[FetchSQL] as FetchSQL
                          ,ic.CHARACTER_MAXIMUM_LENGTH AS FieldLength
                            FROM 
                                App_DimensionFields DF
                            JOIN 
                                App_DimensionList D ON D.Id = DF.AppDimensionId
                            LEFT JOIN 
                                INFORMATION_SCHEMA.COLUMNS ic ON ic.TABLE_NAME = D.TableName AND ic.COLUMN_NAME = DF.FieldName
                            WHERE 
                            D.Available = 1 
							AND D.Guid = @guid 
                            AND DF.Available = 'Y' 
                            ORDER BY DF.FieldOrder ";

            Dictionary<string, object?> parameters = new Dictionary<string, object?>()
            {
                { "Guid", guid }
            };
            return Query<DTO_AppDimensionField>(sql, parameters);
        }

        /// <summary>
        /// Reads one field by Id, without checking field or dimension availability and without the
        /// FieldLength join. Returns null when no row has that Id.
        /// </summary>
        public DTO_AppDimensionField? GetAppDimensionField(int fieldId)
        {
            string sql = @"SELECT [Id]  
                          ,[AppDimensionId]
                          ,[FieldName]
                          ,[FieldDescription]
                          ,CAST(FieldOrder AS INT) AS FieldOrder
                          ,CAST( FieldType AS VARCHAR) AS [_FieldType]
                          ,[Available]
                          ,[PrimaryKey]
                          ,[ViewableInUI]
                          ,[Editable]
                          ,[Sortable]
                          ,[DefaultValue]
                          ,[AllowEmptyOrNullValue]
                          ,[AllowDuplicates]
                          ,[Computed]
                          ,[ComputeSQL]
                          ,[ComputeSQLExt]
                          ,[UpdateFilters]
                          ,CAST( CreatedOn as DATETIME) AS CreatedOn
                          ,[LastUpdatedOn]
                          ,[FetchSQL] FROM App_DimensionFields 
                            WHERE Id = @FieldId ";

            Dictionary<string, object?> parameters = new Dictionary<string, object?>()
            {
                { "FieldId", fieldId }
            };
            return Query<DTO_AppDimensionField>(sql, parameters).FirstOrDefault();
        }

        /// <summary>
        /// Pages through a dimension's table and returns the page with the unpaged total. It
        /// selects rows with a primary key above 0 that match the dimension's FilterSQL. Sorting
        /// uses SortBySQL when set, otherwise the primary key; with neither, every matching row is
        /// returned unpaged.
        /// </summary>
        public Tuple<DataSet?, int> GetAppDimensionRows(DTO_AppDimension appDimension, string primaryKeyName, int pageNumber = 1, int pageSize = 10)
        {
            Tuple<DataSet?, int> returnResult = new Tuple<DataSet?, int>(null, 0);

            var fetchSQL = string.Empty;
            var countSQL = string.Empty;

            var originalSQL = @"SELECT * FROM " + appDimension.TableName + " WHERE " + primaryKeyName + " > 0 ";
            if (!string.IsNullOrEmpty(appDimension.FilterSQL))
            {
                originalSQL += " AND " + appDimension.FilterSQL;
            }
            // Built before ORDER BY is appended, since the count runs on the same filtered
            // statement. Replace swaps every '*' in the text, which turns SELECT * into SELECT
            // COUNT(*).
            countSQL = originalSQL.Replace("*", "COUNT(*)");

            if (!string.IsNullOrEmpty(appDimension.SortBySQL))
            {
                originalSQL += " ORDER BY " + appDimension.SortBySQL;
                // OFFSET skips (pageNumber - 1) * pageSize rows. Example: page 3 of size 10 gives
                // OFFSET 20 ROWS FETCH NEXT 10 ROWS ONLY, which is rows 21 to 30. SQL Server's
                // OFFSET needs the ORDER BY added just before it.
                fetchSQL = originalSQL + " OFFSET " + ((pageNumber - 1) * pageSize).ToString() + " ROWS FETCH NEXT " + pageSize.ToString() + " ROWS ONLY;";
            }
            else
            {
                if (!string.IsNullOrEmpty(primaryKeyName))
                {
                    originalSQL += " ORDER BY " + primaryKeyName;
                    fetchSQL = originalSQL + " OFFSET " + ((pageNumber - 1) * pageSize).ToString() + " ROWS FETCH NEXT " + pageSize.ToString() + " ROWS ONLY;";
                }
                else
                {
                    fetchSQL = originalSQL;
                }
            }

            // Data and total come from two separate queries, and the total ignores paging,
            // counting all matching rows.
            DataSet? ds = Query(fetchSQL);
            var totalRows = Query<int>(countSQL).FirstOrDefault();

            returnResult = new Tuple<DataSet?, int>(ds, totalRows);
            return returnResult;
        }

        /// <summary>
        /// Returns the row whose primary key equals rowId, as a DataSet. The table and key names go
        /// into the text as given.
        /// </summary>
        public DataSet? GetAppDimensionRow(string tableName, int rowId, string primaryKeyName)
        {
            var sql = @"SELECT * FROM " + tableName + " WHERE " + primaryKeyName + " = " + rowId.ToString();

            DataSet? ds = Query(sql);

            return ds;
        }

        /// <summary>
        /// Lists each distinct value of one column, sorted, under the name PulldownValue. The
        /// column name is bracketed and the table name is not. When the column holds NULLs, NULL is
        /// one of the distinct values.
        /// </summary>
        public DataSet? GetAppDimensionFieldPulldownValues(string tableName, string columnName)
        {
            var sql = @"SELECT DISTINCT [" + columnName + "] AS PulldownValue FROM " + tableName + " ORDER BY [" + columnName + "] ";

            DataSet? ds = Query(sql);

            return ds;
        }

        /// <summary>
        /// Returns true when some other row already holds the trimmed value in the column. Rows
        /// whose key equals primaryKeyValue are left out, so editing row 7 doesn't count row 7's
        /// own stored value. The comparison follows the column's collation.
        /// </summary>
        public bool IsAppDimensionFieldValueExists(string tableName, string columnName, string value, string primaryKeyName, int primaryKeyValue)
        {
            bool returnResult = false;

            var sql = @"SELECT COUNT(*) AS ValueCount FROM " + tableName + " WHERE [" + primaryKeyName + "] <> " + primaryKeyValue.ToString() + " AND [" + columnName + "] = @value";
            var parameters = new Dictionary<string, object>() { { "value", value.Trim() } };
            var count = Query<int>(sql, parameters).FirstOrDefault();
            if (count > 0)
                returnResult = true;

            return returnResult;
        }

        /// <summary>
        /// Runs the given SQL text and returns the first item of the result, or null when there is
        /// none.
        /// </summary>
        public object fetchFieldBySQL(string fetchSQL)
        {
            return Query<object>(fetchSQL).FirstOrDefault();
        }

        /// <summary>
        /// Inserts one row into a dimension table and returns the new identity. Column metadata
        /// decides which columns are written: identity and computed columns are skipped, and a
        /// column is written only if it is nullable or the caller supplied a non-empty value. After
        /// the insert, each computed field's SQL expression is applied to the new row, and its
        /// stored procedure, if any, is run with the new id.
        /// </summary>
        public int AddAppDimensionRow(string tableName, List<DDTO_AppDimensionField> appDimFields, string primaryKeyName, DTO_User userContext)
        {
            int returnResult = 0;
            int newRowId = -99999;
            var updatedBy = userContext == null ? "NullUser" : userContext.FullName;
            List<Tuple<string, DbType, string>> columnList = new List<Tuple<string, DbType, string>>();

            // Names a second database used when the table isn't in the current one. 'Not
            // Available' is passed as the default and is compared case-insensitively to mean none.
            var datadbName = AppSettingDAL.AppSettingValue("DataDatabaseName", "Not Available");

            DataSet tableDefs = new DataSet();
            // The current database is tried first. The named data database is used only when the
            // table is absent here and both the database and the table exist there. With neither,
            // tableDefs stays an empty DataSet and no column qualifies.
            if (check_table_exist(tableName))
            {
                tableDefs = GetTableColumnProperties(tableName);
            }
            else if (!string.IsNullOrEmpty(datadbName) && !datadbName.ToLower().Equals("not available")
                && check_database_exists(datadbName)
                && check_table_exist_in_DB(datadbName, tableName))
            {
                tableDefs = GetTableColumnProperties(tableName, datadbName);
            }
            if (GetDataSetRowCount(tableDefs) > 0)
            {
                foreach (DataRow rw in GetDataSetRows(tableDefs))
                {
                    var bIsIdentity = ConvertToBool(GetDataRowFieldValue(rw, "is_identity"));
                    var bIsComputed = ConvertToBool(GetDataRowFieldValue(rw, "is_computed"));
                    if (!(bIsIdentity || bIsComputed))
                    {
                        var columnName = GetDataRowFieldValue(rw, "column_name");
                        var dbType = DbType.String;
                        var valueToDefault = string.Empty;
                        // Matches caller values by exact, case-sensitive Name, and a column with
                        // no matching field keeps an empty value.
                        var columnInfo = appDimFields.Where(f => f.Name == columnName).FirstOrDefault();
                        if (columnInfo != null)
                        {
                            valueToDefault = columnInfo.Value;
                        }
                        string dbValue = GetDataRowFieldValue(rw, "system_data_type");
                        // Maps the SQL type name to a DbType, which picks the converter below. Any
                        // type not listed, varchar and nvarchar included, is treated as a string.
                        switch (dbValue)
                        {
                            case "bit":
                                dbType = DbType.Boolean;
                                break;
                            case "int":
                                dbType = DbType.Int32;
                                break;
                            case "datetime":
                                dbType = DbType.DateTime;
                                break;
                            case "decimal":
                                dbType = DbType.Decimal;
                                break;
                            case "varchar":
                            case "nvarchar":
                            default:
                                dbType = DbType.String;
                                break;
                        }
                        // A non-nullable column with an empty value is left out of the INSERT, so
                        // the column's default applies, or the insert fails if it has none.
                        // Example: a NOT NULL Code with value "" is omitted, while a nullable
                        // Notes with "" is written.
                        if (ConvertToBool(GetDataRowFieldValue(rw, "is_nullable")) || !string.IsNullOrEmpty(valueToDefault))
                            columnList.Add(new Tuple<string, DbType, string>(columnName, dbType, valueToDefault));
                    }
                }
            }
            // Builds INSERT INTO t (A,B) VALUES (@A,@B) from the collected columns in table column
            // order, with parameter names equal to the column names.
            var insertQuery = $" INSERT INTO {tableName} (";
            foreach (var col in columnList)
            {
                insertQuery += $"{col.Item1},";
            }
            insertQuery = insertQuery.TrimEnd(',') + ") VALUES (";
            foreach (var col in columnList)
            {
                insertQuery += "@" + col.Item1 + ",";
            }
            insertQuery = insertQuery.TrimEnd(',') + ") ";
            var parameters = new Dictionary<string, object>();
            foreach (var col in columnList)
            {
                // Each value passes through GetDBNullableValue and then through a converter chosen
                // by the column's DbType. String columns keep the value as returned.
                var polyType = GetDBNullableValue(col.Item3);
                switch (col.Item2)
                {
                    case DbType.Boolean:
                        parameters[col.Item1] = ConvertToBool(polyType);
                        break;
                    case DbType.DateTime:
                        parameters[col.Item1] = ConvertToDateTime_AllowNull(polyType);
                        break;
                    case DbType.Decimal:
                        parameters[col.Item1] = ConvertToDecimal(polyType);
                        break;
                    case DbType.Double:
                        parameters[col.Item1] = ConvertToDouble(polyType);
                        break;
                    case DbType.Int32:
                        parameters[col.Item1] = ConvertToInt32(polyType);
                        break;
                    case DbType.Int64:
                        parameters[col.Item1] = ConvertToLong(polyType);
                        break;
                    case DbType.AnsiString:
                    case DbType.String:
                    default:
                        parameters[col.Item1] = polyType;
                        break;
                }
            }

            // SQL error 8152 is rethrown as the original SqlException. Any other SQL error becomes
            // a FoundationsException whose message is the hint prefix plus the INSERT text.
            // Non-SQL errors are logged with the table name and rethrown.
            try
            {
                returnResult = newRowId = ExecuteAndReturnIdentity(insertQuery, parameters);

            }
            catch (SqlException exS)
            {
                if (exS.Number == 8152)
                {
                    throw exS;
                }
                else
                {
                    throw new FoundationsException(ERR_SQL_EXCEPTION,
                        err_message_hints[ERR_SQL_EXCEPTION] + insertQuery, false);
                }

            }
            catch (Exception exG)
            {
                ErrorHandler.AppHandleError(exG, SafeToString(tableName));
                throw exG;
            }

            // Computed fields are filled only after a positive identity exists, since both
            // follow-up steps target the new row by its key.
            if (newRowId > 0)
            {
                foreach (var appDimField in appDimFields)
                {
                    if (appDimField.Computed)
                    {
                        if (!string.IsNullOrEmpty(appDimField.ComputedValue))
                        {
                            // ComputedValue is SQL text placed directly as the assigned
                            // expression. Example: table Orders, key OrderId, new id 42 and field
                            // Total with Price*Qty give UPDATE Orders SET Total = Price*Qty WHERE
                            // OrderId = 42.
                            insertQuery = string.Format(@"UPDATE {0} SET {1} = {2} WHERE {3} = {4}", tableName, appDimField.Name, appDimField.ComputedValue, primaryKeyName, newRowId);
                            try
                            {
                                Execute(insertQuery);
                            }
                            catch (SqlException exS)
                            {
                                ErrorHandler.AppHandleError(exS, SafeToString(tableName));
                                throw new FoundationsException(ERR_SQL_EXCEPTION,
                                    err_message_hints[ERR_SQL_EXCEPTION] + insertQuery, false);
                            }
                            catch (Exception exG)
                            {
                                ErrorHandler.AppHandleError(exG, SafeToString(tableName));
                                throw exG;
                            }
                        }
                        if (!string.IsNullOrEmpty(appDimField.ComputedValueExt))
                        {
                            // The insert's parameters are no longer needed, so the dictionary is
                            // reused to pass only @rowId to the procedure named by
                            // ComputedValueExt. A failure's message carries insertQuery, which
                            // then holds the INSERT or the last computed UPDATE text.
                            parameters.Clear();
                            parameters["rowId"] = newRowId;
                            try
                            {
                                var outResults = RunStoredProcedure(appDimField.ComputedValueExt, parameters);

                            }
                            catch (SqlException exS)
                            {
                                ErrorHandler.AppHandleError(exS, SafeToString(tableName));
                                throw new FoundationsException(ERR_SQL_EXCEPTION,
                                    err_message_hints[ERR_SQL_EXCEPTION] + insertQuery, false);
                            }
                            catch (Exception exG)
                            {
                                ErrorHandler.AppHandleError(exG, SafeToString(tableName));
                                throw exG;
                            }
                        }
                    }
                }
            }


            return returnResult;
        }

        /// <summary>
        /// Reads column metadata for a table from sys.tables, sys.all_columns and sys.types in
        /// column_id order, excluding system-shipped tables. The insert builder relies on its
        /// column_name, system_data_type, is_identity, is_computed and is_nullable values. Joining
        /// sys.types on both type ids keeps one type row per column. It throws FoundationsException
        /// when no column is found, so callers never receive an empty result.
        /// </summary>
        private DataSet GetTableColumnProperties(string tableName, string? databaseName = null)
        {
            var getDbDefSQL = @"SELECT OBJECT_SCHEMA_NAME(T.[object_id],DB_ID()) AS [schema],
                                    T.[name] AS [table_name], AC.[name] AS [column_name],
                                    TY.[name] AS system_data_type, AC.[max_length],
                                    AC.[precision], AC.[scale], AC.[is_identity],
                                    AC.[is_nullable], AC.[is_ansi_padded],AC.[is_computed]
                            FROM sys.[tables] AS T
                            INNER JOIN sys.[all_columns] AC ON T.[object_id] = AC.[object_id]
                            INNER JOIN sys.[types] TY ON AC.[system_type_id] = TY.[system_type_id] AND AC.[user_type_id] = TY.[user_type_id]
                            WHERE T.[is_ms_shipped] = 0
                              AND T.[name] = @tableName ORDER BY T.[name], AC.[column_id] ";
            // With a database name, the three catalog views are read from that database by
            // prefixing its name, and the table name stays a parameter.
            if (!string.IsNullOrEmpty(databaseName))
            {
                getDbDefSQL = @"SELECT OBJECT_SCHEMA_NAME(T.[object_id],DB_ID()) AS [schema],
                                    T.[name] AS [table_name], AC.[name] AS [column_name],
                                    TY.[name] AS system_data_type, AC.[max_length],
                                    AC.[precision], AC.[scale], AC.[is_identity],
                                    AC.[is_nullable], AC.[is_ansi_padded],AC.[is_computed]
                            FROM " + databaseName + @".sys.[tables] AS T
                            INNER JOIN " + databaseName + @".sys.[all_columns] AC ON T.[object_id] = AC.[object_id]
                            INNER JOIN " + databaseName + @".sys.[types] TY ON AC.[system_type_id] = TY.[system_type_id] AND AC.[user_type_id] = TY.[user_type_id]
                            WHERE T.[is_ms_shipped] = 0
                              AND T.[name] = @tableName ORDER BY T.[name], AC.[column_id] ";
            }

            var parameters = new Dictionary<string, object>() { { "tableName", tableName } };
            DataSet ds = Query(getDbDefSQL, parameters);
            if (GetDataSetRowCount(ds) == 0)
            {
                throw new FoundationsException(ERR_INSERTABLE_COLUMNS_NOT_FOUND,
                    err_message_hints[ERR_INSERTABLE_COLUMNS_NOT_FOUND] + getDbDefSQL, false);
            }
            return ds;
        }

        /// <summary>
        /// Updates one row by primary key from caller-supplied fields and returns the affected
        /// count. Computed fields are left out of the SET clause. When the update hit at least one
        /// row, those fields instead get their SQL expression and procedure applied afterward, as
        /// in the insert path. Field types come from each field's DataType, not from table
        /// metadata.
        /// </summary>
        public int EditAppDimensionRow(string tableName, int rowId, List<DDTO_AppDimensionField> appDimFields, string primaryKeyName, DTO_User userContext)
        {
            var updatedBy = userContext == null ? "NullUser" : userContext.FullName;
            int returnResult = 0;
            var updateQuery = @"UPDATE " + tableName + " SET ";
            foreach (var appDimField in appDimFields)
            {
                if (!appDimField.Computed)
                {
                    updateQuery += " " + appDimField.Name + " = @" + appDimField.Name + ",";
                }
            }
            // Example: fields Name and Total (computed), with key Id and rowId 5, give UPDATE t
            // SET  Name = @Name WHERE Id = 5, and Total is handled below.
            updateQuery = updateQuery.TrimEnd(',') + " WHERE " + primaryKeyName + " = " + rowId.ToString();
            var parameters = new Dictionary<string, object>();
            // Each value goes through GetDBNullableValue and then through the converter for the
            // field's DataType.
            foreach (var appDimField in appDimFields)
            {
                var polyType = GetDBNullableValue(appDimField.Value);
                switch (appDimField.DataType)
                {
                    case DbType.Boolean:
                        parameters[appDimField.Name] = ConvertToBool(polyType);
                        break;
                    case DbType.DateTime:
                        parameters[appDimField.Name] = ConvertToDateTime_AllowNull(polyType);
                        break;
                    case DbType.Decimal:
                        parameters[appDimField.Name] = ConvertToDecimal(polyType);
                        break;
                    case DbType.Double:
                        parameters[appDimField.Name] = ConvertToDouble(polyType);
                        break;
                    case DbType.Int32:
                        parameters[appDimField.Name] = ConvertToInt32(polyType);
                        break;
                    case DbType.Int64:
                        parameters[appDimField.Name] = ConvertToLong(polyType);
                        break;
                    case DbType.AnsiString:
                    case DbType.String:
                    default:
                        parameters[appDimField.Name] = polyType;
                        break;
                }
            }

            try
            {
                returnResult = Execute(updateQuery, parameters);
            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, SafeToString(tableName));
                throw ex;
            }
            if (returnResult >= 1)
            {
                foreach (var appDimField in appDimFields)
                {
                    if (appDimField.Computed)
                    {
                        if (!string.IsNullOrEmpty(appDimField.ComputedValue))
                        {
                            // This UPDATE has no try here, so its exception reaches the caller
                            // unchanged, and returnResult becomes this statement's count. Example:
                            // rowId 5, key Id and field Total with Price*Qty give UPDATE t SET
                            // Total = Price*Qty WHERE Id = 5.
                            updateQuery = string.Format(@"UPDATE {0} SET {1} = {2} WHERE {3} = {4}", tableName, appDimField.Name, appDimField.ComputedValue, primaryKeyName, rowId);
                            returnResult = Execute(updateQuery);
                        }
                        if (!string.IsNullOrEmpty(appDimField.ComputedValueExt))
                        {
                            // The procedure named in ComputedValueExt receives only @rowId. A SQL
                            // failure is logged and rethrown as FoundationsException carrying the
                            // last UPDATE text.
                            parameters.Clear();
                            parameters["rowId"] = rowId;
                            try
                            {
                                var outResults = RunStoredProcedure(appDimField.ComputedValueExt, parameters);

                            }
                            catch (SqlException exS)
                            {
                                ErrorHandler.AppHandleError(exS, SafeToString(tableName));
                                throw new FoundationsException(ERR_SQL_EXCEPTION,
                                    err_message_hints[ERR_SQL_EXCEPTION] + updateQuery, false);
                            }
                            catch (Exception exG)
                            {
                                ErrorHandler.AppHandleError(exG, SafeToString(tableName));
                                throw exG;
                            }
                        }
                    }
                }
            }
            return returnResult;
        }

		/// <summary>
		/// Pages rows of a table like GetAppDimensionRows, adding the caller's filter, a free-text
		/// search over string fields and a caller-chosen sort. It returns the page together with
		/// the total of all matching rows.
		/// </summary>
		public Tuple<DataSet?, int> GetAppDimensionRowsByFilter(DTO_AppDimension appDimension, string tableName, List<DDTO_AppDimensionField> appDimFields, string primaryKeyName, string filterSQL, string? searchText, string sortDir, string? sortField, int displayRows, int pageNumber, int pageSize)
        {
			Tuple<DataSet?, int> returnResult = new Tuple<DataSet?, int>(null, 0);

			var fetchSQL = string.Empty;
			var countSQL = string.Empty;

			var originalSQL = @"SELECT * FROM " + tableName + " WHERE " + primaryKeyName + " > 0 ";
			if (!string.IsNullOrEmpty(filterSQL))
			{
				originalSQL += " AND " + filterSQL;
			}
			// Each comma-separated term becomes one LIKE group per string field, escaped by
			// Helper.Replace with dbEscape. Field groups are joined with OR, and the whole set is
			// wrapped in one AND ( ... ). Terms are not trimmed, so "ab, cd" searches for " cd"
			// with its space. With no string fields the search adds nothing.
			if (!string.IsNullOrEmpty(searchText))
			{
				var searchClauses = string.Empty;
				foreach (var fieldInfo in appDimFields.Where(f => f.DataType == DbType.String).ToList())
                {
					searchClauses += string.IsNullOrEmpty(searchClauses) ? " AND (" : " OR ";
					var searchStrings = searchText.Split(',').ToList();
					var searchStringComponents = string.Empty;
					foreach (var searchString in searchStrings)
					{
						// SuffixString supplies the separator placed between this field's term
						// groups.
						searchStringComponents += HelperDAL.SuffixString(searchStringComponents, " OR ");

						searchStringComponents += " ( " + fieldInfo.Name + " ";

						searchStringComponents += " LIKE '%" + Helper.Replace(searchString, Helper.ReplaceType.dbEscape) + "%' ";
						searchStringComponents += " ) ";
					}
					searchClauses += searchStringComponents;
				}
				originalSQL += searchClauses + (String.IsNullOrEmpty(searchClauses) ? "" : ") ");
            }
            // Counted after the search clause is added and before ORDER BY, so the total reflects
            // the search.
            countSQL = originalSQL.Replace("*", "COUNT(*)");
            // The requested sort field is accepted only when it matches a field name or the
            // primary key, ignoring case and surrounding spaces, and the matching list entry is
            // the one used. Example: " city " with a field City yields ORDER BY City, while an
            // unknown name falls back to SortBySQL and then to the primary key.
            var sortColumn = string.IsNullOrEmpty(sortField) ? null
                : appDimFields.Select(f => f.Name).Append(primaryKeyName)
                    .FirstOrDefault(n => !string.IsNullOrEmpty(n) && string.Equals(n, sortField.Trim(), StringComparison.OrdinalIgnoreCase));
            // Any direction other than DESC, in any case and including null, becomes ASC.
            var sortDirection = string.Equals(sortDir?.Trim(), "DESC", StringComparison.OrdinalIgnoreCase) ? "DESC" : "ASC";
            if (!string.IsNullOrEmpty(sortColumn))
            {
                originalSQL += " ORDER BY " + sortColumn + " " + sortDirection;
                fetchSQL = originalSQL + " OFFSET " + ((pageNumber - 1) * pageSize).ToString() + " ROWS FETCH NEXT " + pageSize.ToString() + " ROWS ONLY;";
            }
            else if (!string.IsNullOrEmpty(appDimension.SortBySQL))
            {
                originalSQL += " ORDER BY " + appDimension.SortBySQL;
                fetchSQL = originalSQL + " OFFSET " + ((pageNumber - 1) * pageSize).ToString() + " ROWS FETCH NEXT " + pageSize.ToString() + " ROWS ONLY;";
            }
            // The last fallback sorts by primary key when neither a valid sort field nor SortBySQL
            // set the fetch text.
            if (string.IsNullOrEmpty(fetchSQL) && !string.IsNullOrEmpty(primaryKeyName))
            {
                originalSQL += " ORDER BY " + primaryKeyName;
                fetchSQL = originalSQL + " OFFSET " + ((pageNumber - 1) * pageSize).ToString() + " ROWS FETCH NEXT " + pageSize.ToString() + " ROWS ONLY;";
            }

            DataSet? ds = Query(fetchSQL);
            var totalRows = Query<int>(countSQL).FirstOrDefault();

			returnResult = new Tuple<DataSet?, int>(ds, totalRows);
			return returnResult;
		}
		
        /// <summary>
        /// Reads one column of the row with the given key and returns the first row's value as a
        /// string. Returns an empty string when no row matches.
        /// </summary>
        public string GetAppDimOldValue(string tableName, string column, int rowId, string primaryKeyName)
        {
            string oldValue = "";
            try
            {
                string sqlStatement = @"select " + column + @" from
                          " + tableName + @" 
						  where " + primaryKeyName + @" = " + rowId.ToString();
                var rows = GetDataSetRows(Query(sqlStatement));
                foreach (var row in rows)
                {
                    oldValue = row[column].ConvertToString();
                    return oldValue;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return "";
        }
        /// <summary>
        /// When a dimension value is renamed, rewrites saved filters in VisualUnitDetail that refer
        /// to it, then returns 1. Only details are touched whose MetadataId is the FieldKey of a
        /// non-deleted MetadataField for this table and column, and whose display text contains the
        /// old value.
        /// </summary>
        public int UpdateVUDetail_Filter_DimensionUpdate(string tableName, int rowId, DDTO_AppDimensionField appDimField, string primaryKeyName)
        {
            try
            {
                // Replacement matches only whole items. In FilterDisplayText the old value must
                // sit between '[' or '; ' and ']' or ';'; in FilterValue it must sit between '['
                // or '__' and ']' or '__'. Example: old South and new Southeast turn [North;
                // South] into [North; Southeast] and [North__South] into [North__Southeast], while
                // [Southern] stays as it is.
                string sqlStatement = @"UPDATE VisualUnitDetail
            SET
            FilterDisplayText = REPLACE(REPLACE(REPLACE(REPLACE(FilterDisplayText, '[' + @oldstring + ']', '[' + @newstring + ']'), '[' + @oldstring + ';', '[' + @newstring + ';'), '; ' + @oldstring + ']', '; ' + @newstring + ']'), '; ' + @oldstring + ';', '; ' + @newstring + ';'),
			FilterValue = REPLACE(REPLACE(REPLACE(REPLACE(FilterValue, '[' + @oldstring + ']', '[' + @newstring + ']'), '[' + @oldstring + '__', '[' + @newstring + '__'), '__' + @oldstring + ']', '__' + @newstring + ']'), '__' + @oldstring + '__', '__' + @newstring + '__')
			WHERE MetadataId IN
			(
			    SELECT FieldKey
			    FROM MetadataField
			    WHERE DeletedOn is null AND TableName = @tableName
                AND MetaDataField.ColumnName = @columnName
			)
			AND(FilterDisplayText LIKE '%' + @oldstring + '%')";
                // -- only update FilterDisplayText portion which contains field name inside [blocks = field]
                var parameters = new Dictionary<string, object>();
                // OldValue is the text being replaced and Value is its replacement, while the
                // field Name selects the MetadataField column.
                parameters["oldstring"] = appDimField.OldValue;
                parameters["newstring"] = appDimField.Value;
                parameters["tableName"] = tableName;
                parameters["columnName"] = appDimField.Name;
                Execute(sqlStatement, parameters);
            }
            catch (Exception exe)
            {
                throw exe;
            }
            return 1;
        }

        /// <summary>
        /// Lists available data mapper tools that are not hidden. A null user passes the access
        /// check and gets every such tool. Otherwise a user needs ManageDimensions or
        /// AdminTools_All, and ManageDimensions alone limits the list to AccessType above 1.
        /// Columns are aliased to key, Value and UserType for the DTO.
        /// </summary>
        public List<DTO_DataMapperTool> GetAvailableDataMapperTools(DTO_User? userContext)
        {

            if ((userContext == null || userContext.IsFeatureAllowed(HLOperation.ManageDimensions)) || userContext.IsFeatureAllowed(HLOperation.AdminTools_All))
            {
                string whereClause = "";
                if (userContext != null && userContext.IsFeatureAllowed(HLOperation.ManageDimensions) && !userContext.IsFeatureAllowed(HLOperation.AdminTools_All))
                    whereClause = $" AND AccessType>1 ";

                string sql = $@"SELECT Id as [key], Name as [Value],Description,HelpText, AccessType as [UserType],[StoredProc] FROM App_DataMapperTools  
							WHERE Available = 1 {((userContext == null) ? "" : whereClause)} and IsHidden = 0                        
                            ORDER BY Name ";
                var parameters = new Dictionary<string, object>();
                return Query<DTO_DataMapperTool>(sql, parameters);
            }
            else
            {
                return new List<DTO_DataMapperTool>() { };
            }
        }


        public object AppDataMapperToolAction(string storedProc, string payLoad)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();

            Dictionary<string, object> processedOutoutForDataMapper = new Dictionary<string, object>();
            parameters["payLoad"] = payLoad;
            var storedProcOutput = RunStoredProcedure(storedProc, parameters);
            if (storedProcOutput != null && storedProcOutput.Count() > 0)
            {
                // Keys are copied with ToList before the loops, so entries can be removed and
                // added without disturbing enumeration. Only the first row of each set is renamed.
                storedProcOutput.Keys.ToList().ForEach(z =>
                {
                    if (storedProcOutput[z] != null && storedProcOutput[z].Count() > 0)
                    {
                        storedProcOutput[z][0].Keys.ToList().ForEach(x =>
                        {
                            if (x.IsNullOrEmpty())
                            {
                                var newColumnName = "Prop0";
                                var value = storedProcOutput[z][0][x];
                                storedProcOutput[z][0].Remove(x);
                                storedProcOutput[z][0].Add(newColumnName, value);
                            }
                        });
                    }

                });
            }
            try
            {
                    // Example: item0's Prop0 is "Summary,Tools" with sets item0 and item1, so
                    // Summary maps to item0 and Tools to item1. A missing item0 or Prop0, a
                    // non-string value or fewer names than sets raises an exception here, which
                    // becomes a FoundationsException with status 500.
                    var desiredKeys = ((string)storedProcOutput["item0"][0]["Prop0"]).Split(',').ToList();
                    var counter = 0;
                    storedProcOutput.Keys.ToList().ForEach(x =>
                    {
                        processedOutoutForDataMapper[desiredKeys[counter++]] = storedProcOutput[x];
                    }
                    );
            }
            catch (Exception ex)
            {
                throw new FoundationsException(HttpStatusCode.InternalServerError, "The StoredProcedure did not Return Data", "This is a Database issue", ex);
            }

            return processedOutoutForDataMapper;

        }
		
        /// <summary>
        /// Sets LastUpdatedOn to local DateTime.Now on the dimension with the given Id and returns
        /// Execute's result. Other columns stay as they are.
        /// </summary>
        public int UpdateAppDimension(int appDimensionId)
        {
            int returnResult = 0;

            try
            {
                var sql = @"update App_DimensionList set LastUpdatedOn = @LastUpdatedOn where Id = @Id";

                var parameters = new Dictionary<string, object>() {
                { "Id", appDimensionId },
                { "LastUpdatedOn", DateTime.Now }
            };

                returnResult = Execute(sql, parameters);
            }
            catch (Exception exg)
            {
                throw exg;
            }
            return returnResult;
        }
    }
}
