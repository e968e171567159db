/*
 * Reads and writes the metadata rows that describe drill-through sets, tables, table relations,
 * fields and filters. It also answers a few schema questions from SQL Server's INFORMATION_SCHEMA
 * views. Most methods build a SQL string, pass a dictionary of named parameters to the base
 * class's Query, Query<T> or Execute helpers, and map the rows to strings, ints or DTOs. Where one
 * value is wanted, they take the first row, giving null or 0 when there are no rows. The table and
 * relation inserts write the new identity back onto the DTO they were given. New field keys come
 * from the higher of two table maximums, with a floor of 50000. InsertCustomFilters hands off to
 * CheckAndUpdateFilter to keep an existing filter's SQL condition current.
 */
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Linq;

namespace ValtaTo.DataLayer
{
    public partial class MetaDataDAL : BaseDAL
    {
        #region SqlStatements

        /// <summary>
        /// Builds a name-to-value map of render settings for one drill-through set. A positive
        /// DrillThruSetId selects that set by id. A value of zero or less selects the default set
        /// (isDefault = 1) whose drill-through type is linked to the field with FieldKey =
        /// MeasureId. For example, DrillThruSetId 0 and MeasureId 12 give "mds.Id = 0 OR (0 &lt;= 0
        /// AND mds.isDefault = 1 AND MDF.FieldKey = 12)".
        /// </summary>
        public static Dictionary<string, object> getMDSRenderMetadataJSON(int DrillThruSetId, int MeasureId)
        {
            // Both ids are written into the text as plain integers. The OR branch can only be true
            // when DrillThruSetId is zero or negative, because no other value makes "<= 0" hold.
            string sql = "SELECT mds.RenderMode as renderMode,\r\n                                  mds.AdditionalButtons as additionalButtons,\r\n                                  mds.IsSearchAllowed as isSearchAllowed,   \r\n                                  mds.isColumnSearchAllowed as isColumnSearchAllowed,\r\n                                  MDFG.FactGroupName as FactGroupName\r\n                            FROM \r\n                                 MetaDataDrillThruSet mds\r\n                                 INNER JOIN MetaDataTable MT ON MT.Id= mds.fk_factTable\r\n                                 Left JOIN MetaDataFactGroup MDFG on MDFG._key = MT.fk_FactGroup\r\n                                 LEFT JOIN MetadataField MDF on mds.fk_drillthruType = MDF.[fk_DrillThruTypeId] \r\n\r\n                            WHERE mds.Id = " + DrillThruSetId.ToString() + "\r\n                                  OR ( " + DrillThruSetId.ToString() + " <= 0\r\n                                      AND mds.isDefault = 1\r\n                                      AND MDF.FieldKey = " + MeasureId.ToString() + ")";
            DataSet ds = MetaDataDAL.Query(sql);
            Dictionary<string, object> RenderMetadataRecrd = new Dictionary<string, object>();


            // Each row overwrites the same five keys, so when several rows match the last one
            // wins. The LEFT JOIN to MetadataField can produce several such rows. When nothing
            // matches, the dictionary is returned empty.
            foreach (DataRow tempRow in Helper.GetDataSetRows(ds))
            {
                RenderMetadataRecrd["renderMode"] = Helper.ConvertToString(Helper.GetDataRowFieldValue(tempRow, "renderMode")).Trim();
                // additionalButtons is the only value stored without trimming.
                RenderMetadataRecrd["additionalButtons"] = Helper.ConvertToString(Helper.GetDataRowFieldValue(tempRow, "additionalButtons"));
                RenderMetadataRecrd["isSearchAllowed"] = Helper.ConvertToString(Helper.GetDataRowFieldValue(tempRow, "isSearchAllowed")).Trim();
                RenderMetadataRecrd["isColumnSearchAllowed"] = Helper.ConvertToString(Helper.GetDataRowFieldValue(tempRow, "isColumnSearchAllowed")).Trim();
                RenderMetadataRecrd["FactGroupName"] = Helper.ConvertToString(Helper.GetDataRowFieldValue(tempRow, "FactGroupName")).Trim();
            }

            return RenderMetadataRecrd;

        }

        /// <summary>
        /// Returns the foreign key name recorded for a table and related table pair. FK_Name is
        /// selected first, ahead of the other columns. LINQ's FirstOrDefault gives null when no
        /// relation row exists.
        /// </summary>
        public static string getFK_NamebyTableandRelatedTableName(string tableName, string RelatedTableName)
        {
            string sql = "select FK_Name,* from MetadataTableRelation where TableName = @tableName and RelatedTableName = @RelatedTableName";
            Dictionary<string, object> args = new Dictionary<string, object>() {
                { "tableName", tableName },
                { "RelatedTableName", RelatedTableName }
            };

            return Query<string>(sql, args).FirstOrDefault();
        }

        /// <summary>
        /// Returns the primary key name stored in MetadataTable for the given table. The stored
        /// TableName is trimmed before the comparison, so padded entries still match. If several
        /// distinct key names exist, the loop keeps the last one. The result is null when nothing
        /// matches.
        /// </summary>
        public static string getPrimaryKey(string tableName)
        {
            string sql = "Select distinct PrimaryKeyName from MetadataTable where LTRIM(RTRIM(TableName))=@tableName";
            Dictionary<string, object> args = new Dictionary<string, object>() {
                { "tableName", tableName }
            };
            string result = null;

            List<string> query = Query<string>(sql, args);

            foreach (string str in query)
            {
                result = str;
            }

            return result;
        }

        #endregion

        #region Form section lookup

        /// <summary>
        /// Maps a form section through AppGuidMap to the FromTableQuery of its drill-through set.
        /// The value is trimmed in SQL and again in C#. Only the first of the distinct values is
        /// used.
        /// </summary>
        public static string getPrimaryFormTable(string section)
        {
            string sql = "Select distinct LTRIM(RTRIM(mds.FromTableQuery)) as FromTableQuery from \r\n                        AppGuidMap apm inner join MetaDataDrillThruSet mds \r\n                        ON apm.DTSetId = mds.Id where apm.FormSection=@section";
            Dictionary<string, object> args = new Dictionary<string, object>() {
                        { "section" , section }};
         
            string result = Query<string>(sql,args).FirstOrDefault();

            return Helper.ConvertToString(result).Trim();
        }

        #endregion

        #region Populate Metadata Table
        /// <summary>
        /// Builds an INSERT for one MetaDataField row, with every value written inline. Text values
        /// have their quotes doubled by EscapeSqlString. aliasName, sqlFilter, getFilterFromFact
        /// and factFilter become SQL NULL when null. Every other null text value becomes an empty
        /// quoted string. For example, aliasName "O'Neil" becomes 'O''Neil', and a null aliasName
        /// becomes NULL. Errors are logged under "Bootstrap User" and then rethrown.
        /// </summary>
        public static void create_metadataField(int fieldKey, string columnName, string tableName, string aliasName, string sqlFilter, string facttableName, string factTableJoinKey, string factGroupName, string drillThruDefault, string drillThruType, string dimensionTableJoinKey, string getFilterFromFact, string factFilter)
        {
            try
            {

                // fieldKey goes in unquoted as a number. The four nullable columns take their
                // quotes from the conditional expressions, which is why their placeholders are not
                // wrapped in quotes.
                string sql = string.Format("INSERT INTO [dbo].[MetaDataField](\r\n                            [FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], \r\n                            [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType],\r\n                            [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter]   )\r\n                        Values\r\n                        ( {0},'{1}','{2}',{3},{4},'{5}','{6}','{7}','{8}','{9}','{10}',{11},{12});", fieldKey, EscapeSqlString(columnName), EscapeSqlString(tableName), aliasName != null ? string.Format("'{0}'", EscapeSqlString(aliasName)) : "NULL", sqlFilter != null ? string.Format("'{0}'", EscapeSqlString(sqlFilter)) : "NULL", EscapeSqlString(facttableName), EscapeSqlString(factTableJoinKey), EscapeSqlString(factGroupName), EscapeSqlString(drillThruDefault), EscapeSqlString(drillThruType), EscapeSqlString(dimensionTableJoinKey), getFilterFromFact != null ? string.Format("'{0}'", EscapeSqlString(getFilterFromFact)) : "NULL", factFilter != null ? string.Format("'{0}'", EscapeSqlString(factFilter)) : "NULL");


                // The statement is not executed here. It is passed to
                // SchemaInitDAL.check_insert_row_exist together with the table name, the key
                // column and the key value.
                bool rowExist = SchemaInitDAL.check_insert_row_exist("MetaDataField", "FieldKey", fieldKey.ToString(), sql);
            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, "Bootstrap User", "");
                throw ex;
            }

        }


        /// <summary>
        /// Doubles every single quote so the value can sit inside a quoted SQL literal, and turns
        /// null into an empty string. For example, "it's" becomes "it''s". It does not add the
        /// surrounding quotes, so callers must supply them.
        /// </summary>
        private static string EscapeSqlString(string value)
        {
            return (value ?? string.Empty).Replace("'", "''");
        }

        /// <summary>
        /// Inserts one MetaDataTable row with parameters and returns the same DTO, with Id set to
        /// the identity value from ExecuteAndReturnIdentity. A null alias or table type is sent as
        /// SqlString.Null, so the column is stored as NULL. Errors are logged and then rethrown.
        /// </summary>
        public static DTO_MetaDataTable create_metadataTableEntry(DTO_MetaDataTable table)
        {
            try
            {
                string sql = @"INSERT INTO [MetaDataTable]
                                            ([TableName]
                                           ,[PrimaryKeyName]
                                           ,[AliasName]
                                           ,[TableType])
                                            VALUES
                                            ( @tableName, @primaryKeyName, @aliasName, @tableType)";

                var args = new Dictionary<string, object>() {
                    { "tableName", table.TableName },
                    { "primaryKeyName", table.PrimaryKeyName },
                    { "aliasName", table.AliasName  != null ? (SqlString) table.AliasName : SqlString.Null  },
                    { "tableType", table.TableType  != null ? (SqlString) table.TableType : SqlString.Null  }
                };

                int tableId = ExecuteAndReturnIdentity(sql, args);
                table.Id = tableId;

                return table;

            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, "Bootstrap User", "");
                throw ex;
            }
        }

        /// <summary>
        /// Inserts one MetaDataTableRelation row and stores the returned identity in the DTO's _Id
        /// before returning it. Unlike the table insert, the three values are passed as they are,
        /// with no SqlString.Null mapping.
        /// </summary>
        public static DTO_MetaDataTableRelation create_metadataTableRelation(DTO_MetaDataTableRelation table)
        {
            try
            {
                string sql = @"INSERT INTO [MetaDataTableRelation]
                                            ([TableName]
                                           ,[FK_Name]
                                           ,[RelatedTableName])
                                            VALUES
                                            ( @tableName, @FK_Name, @RelatedTableName)";

                var args = new Dictionary<string, object>() {
                    { "tableName", table.TableName },
                    { "FK_Name", table.FK_Name },
                    { "RelatedTableName", table.RelatedTableName }
                };

                int tableId = ExecuteAndReturnIdentity(sql, args);
                table._Id = tableId;

                return table;

            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, "Bootstrap User", "");
                throw ex;
            }
        }

        /// <summary>
        /// Updates the MetaDataTable row whose Id matches table.Id, using the same
        /// null-to-SqlString.Null mapping as the insert. It returns the DTO when at least one row
        /// changed. It returns null when none did, for example when the Id does not exist.
        /// </summary>
        public static DTO_MetaDataTable update_metadataTableEntry(DTO_MetaDataTable table)
        {
            try
            {
                string sql = @"UPDATE [MetaDataTable]
                                            SET [TableName] = @tableName
                                           ,[PrimaryKeyName] = @primaryKeyName 
                                           ,[AliasName] = @aliasName
                                           ,[TableType] = @tableType
                                            WHERE  Id = @id";

                var args = new Dictionary<string, object>() {
                    { "id", table.Id },
                    { "tableName", table.TableName },
                    { "primaryKeyName", table.PrimaryKeyName },
                    { "aliasName", table.AliasName  != null ? (SqlString) table.AliasName : SqlString.Null  },
                    { "tableType", table.TableType  != null ? (SqlString) table.TableType : SqlString.Null  }
                };

                int rowAffected = Execute(sql, args);

                return rowAffected > 0 ? table : null;

            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, "Bootstrap User", "");
                throw ex;
            }
        }

        #endregion

        #region Count_QA_Tile

        /// <summary>
        /// Counts the distinct values of column param1 in table param2. It returns -1 when the
        /// column or table is missing, or when any error occurs. Errors are logged together with
        /// the count SQL and are not rethrown. For example, "CustomerId" in "Sales" with 120
        /// distinct values gives 120.
        /// </summary>
        public static int getTotalCount(string param1,string param2)
        {
            int totalCount = -1;
            string strSql = "select count(distinct " + param1 + ") as TotalCount from "+ param2 +";";

            try
            {
                Dictionary<string, object> strargs = new Dictionary<string, object>()
                {
                  

                   { "paramColName", param1 },

                   { "paramTabName", param2 },                  
                };

                // COL_LENGTH returns NULL when either the table or the column does not exist. The
                // CASE therefore yields 0 in that case, and the count query is skipped.
                int columnExists = Query<int>("select case when COL_LENGTH(@paramTabName, @paramColName) is null then 0 else 1 end;", strargs).FirstOrDefault();

                if (columnExists == 1)
                {
                    // The column and table names are placed into the count text, not bound as
                    // parameters. COUNT(DISTINCT ...) returns one row, so the Sum equals that
                    // single count.
                    List<int> counts = Query<int>(strSql, strargs);

                    totalCount = counts.Sum();
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, "Exception in MetaDataDAL getTotalCount method: " + strSql);
            }

            return totalCount;

        }

        #endregion

        #region
        /// <summary>
        /// Returns implicit filters (sso.ImplicitFilter = 1) for a role. It keeps only filter
        /// fields whose FactTableName equals the TableName of the chosen measure field. With
        /// Factfieldkey -1, the CASE turns into mes.fieldkey = mes.fieldkey, so any measure field's
        /// table qualifies. Rows deleted in any of the three metadata tables are excluded. role is
        /// compared as given; -1 is not a wildcard.
        /// </summary>
        public List<DTO_ImplicitFilter> getimplicitfilter(int Factfieldkey = -1, int role = -1)
        {
            string strSql = $@"select distinct metadataid as metadataid, md.FieldName as fieldName from MetaDataSSOMap sso
                                join metadatafield flt on sso.metadataid = flt.fieldkey
                                join metadatafield mes on mes.fieldkey = case when @measureid = -1 
                                    then mes.fieldkey else @measureid end and mes.tablename = flt.FactTableName
                                join MetaDataPaletteConfiguration md on md.FieldKey = metadataid
                                where md.DeletedOn is null and mes.DeletedOn is null and flt.DeletedOn is null 
                                        and sso.ImplicitFilter = 1 and sso.RoleId =  @roleid";

            Dictionary<string, object> strargs = new Dictionary<string, object>
                    {
                       { "measureid", Factfieldkey },

                       { "roleid", role },
                    };

            // DISTINCT works on both columns, so one metadataid can still arrive with several
            // FieldName values. Grouping by metadataid and keeping each group's last item leaves
            // one filter per id.
            List<DTO_ImplicitFilter> implicitFilters = Query<DTO_ImplicitFilter>(strSql, strargs)
                          .GroupBy(item => item.metadataid)
                          .Select(grp => grp.Last())
                          .ToList();
            

            return implicitFilters;
        }

        /// <summary>
        /// Returns implicit filters for a role whose filter field's FactTableName matches
        /// tablename, ignoring case. The mes join condition refers only to flt, so it acts as a
        /// filter on flt. The extra rows it creates are collapsed by DISTINCT and then by the
        /// grouping below.
        /// </summary>
        public List<DTO_ImplicitFilter> GetImplicitfilterbyTblName(string tablename = "", int role = -1)
        {
            string strSql = @"select distinct metadataid, md.FieldName from MetaDataSSOMap sso                      
								join MetaDataPaletteConfiguration md on md.FieldKey = metadataid
                                join metadatafield flt on sso.metadataid = flt.fieldkey
                                join metadatafield mes on lower(flt.FactTableName) = lower(@tablename)
                                where md.DeletedOn is null and mes.DeletedOn is null and flt.DeletedOn is null and  sso.ImplicitFilter = 1 and sso.RoleId =  @roleid";

            Dictionary<string, object> strargs = new Dictionary<string, object>();
            // A null or empty table name is sent as DBNull. Comparing with NULL never holds, so
            // the query then returns no rows.
            strargs.Add("tablename", !string.IsNullOrEmpty(tablename) ? tablename : (object)DBNull.Value);
            strargs.Add("roleid", role );

            List<DTO_ImplicitFilter> implicitFilters = Query<DTO_ImplicitFilter>(strSql, strargs)
                         .GroupBy(item => item.metadataid)
                         .Select(grp => grp.Last())
                         .ToList();
            

            return implicitFilters;
        }
        #endregion

        public static int getMetadataFieldKey(string colName, string tname, string factGroupName, string factTableName = "", string factTableJoinKey = "")
        {
            int fk = 0;

            try
            {

                string sqlSelectFieldKey = "select Fieldkey from MetaDataField MDF\r\n                    LEFT JOIN MetadataTable MT on MDF.fk_factTable = MT.Id\r\n                    LEFT JOIN MetaDataFactGroup MDFG on MDFG._key = MT.fk_FactGroup\r\n                    where DeletedOn is null and MDF.ColumnName=@colName and MDF.TableName =@tname and MDFG.FactGroupName=@factGroupName";
                Dictionary<string, object> args = new Dictionary<string, object>()
                {
                    { "colName", colName ?? string.Empty },
                    { "tname", tname ?? string.Empty },
                    { "factGroupName", factGroupName ?? string.Empty }
                };

                if (!string.IsNullOrEmpty(factTableName))
                {
                    sqlSelectFieldKey += " and   MT.TableName=@factTableName";
                    args.Add("factTableName", factTableName);
                }

                if (!string.IsNullOrEmpty(factTableJoinKey))
                {
                    sqlSelectFieldKey += " and FactTableJoinKey =@factTableJoinKey";
                    args.Add("factTableJoinKey", factTableJoinKey);
                }

                fk = Query<int>(sqlSelectFieldKey, args).FirstOrDefault();
                return fk;



            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// For example, a Metadata maximum of 50010 gives 50011 and a MetaDataField maximum of
        /// 49000 gives 50000, so the result is 50011. When both tables are below 50000, the result
        /// is 50000.
        /// </summary>
        public static int GetNewMetaDataFieldKey()
        {
            // Decide maxValue between Metadata and MetadataField
            int maxFK_Metadata = _getMaxMetaDataFieldKeyInTable("Metadata");
            int maxFK_MetadataField = _getMaxMetaDataFieldKeyInTable("MetaDataField");

            // return the higher of the 2 values as new fieldkey
            return (maxFK_Metadata >= maxFK_MetadataField) ? maxFK_Metadata : maxFK_MetadataField;
        }
        /// <summary>
        /// The table name is placed directly into the SELECT. A null or empty name falls back to
        /// MetaDataField.
        /// </summary>
        private static int _getMaxMetaDataFieldKeyInTable(string tableName = null)
        {
            string sqlSelectFieldKey = "SELECT MAX(FieldKey) FROM "+ (!string.IsNullOrEmpty(tableName) ? tableName : "MetaDataField");
            // SchemaInitDAL.runsql_returnValue runs the MAX query and returns its value as an int.
            int maxFieldKey = SchemaInitDAL.runsql_returnValue(sqlSelectFieldKey);

            // A new fieldkey needs to start from 50000
            // If the max FieldKey value from table is in 50000-range
            // We'll increment it by 1
            // Otherwise, we will return 50000
            int maxVal = maxFieldKey >= 50000 ? maxFieldKey + 1 : 50000;

           return maxVal;
            
            
        }

        /// <summary>
        /// Opens a FoundationsContext on the given connection string instead of the default one. It
        /// returns the schema of one row from INFORMATION_SCHEMA.TABLES. TOP 1 has no ORDER BY, so
        /// when several schemas exist, which one is returned is not fixed. The result is null when
        /// the database has no tables.
        /// </summary>
        public static string GetDbSchema(string connectionString)
        {
            string sql = "SELECT TOP 1 TABLE_SCHEMA FROM INFORMATION_SCHEMA.TABLES";

            string dbSchema = Query<string>(new FoundationsContext(connectionString), sql).FirstOrDefault();
            return dbSchema;
        }

        /// <summary>
        /// Parses the connection string without opening a connection and returns its Initial
        /// Catalog, which is the database name. SqlConnectionStringBuilder gives an empty string
        /// when no catalog is present. A string that fails to parse is wrapped in a
        /// FoundationsException carrying the original message.
        /// </summary>
        public static string GetDataSoureName(string connectionString)
        {
            try
            {
                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
                builder.ConnectionString = connectionString;
                return builder.InitialCatalog;
            }
            catch (SqlException sqlEx)
            {
                throw new FoundationsException("SQL WITH BAD DATA", $"SqlException has occoured:- {sqlEx.Message}", false);
            }
            catch (Exception ex)
            {
                throw new FoundationsException("SQL WITH BAD DATA", $"Could not establish connection with Database: - {ex.Message}", false);

            }
        }

        /// <summary>
        /// Lists only the fact groups reachable from at least one drill-through set through that
        /// set's fact table, with each name given once.
        /// </summary>
        public static List<string> GetAllFactGroups()
        {
            string sqlGetFactGroups = "Select distinct MDFG.FactGroupName from MetaDataDrillThruSet MDS Inner join MetadataTable MT on MDS.fk_factTable = MT.Id inner join MetaDataFactGroup MDFG on MDFG._key=MT.fk_factGroup";

            List<string> res = Query<string>(sqlGetFactGroups);
            return res;



        }

        /// <summary>
        /// Loads one non-deleted MetaDataField row by FieldKey, or null when none exists. The
        /// aliases rename columns to the DTO property names: _idkey becomes FieldId,
        /// DrillThruDefault becomes DrillThruDefaultString and Get_filterfromFact becomes
        /// GetFilterfromFact.
        /// </summary>
        public static DTO_MetaDataField GetMetaDataFieldWithFieldKey(int fieldKey)
        {
            string sqlGetMetaDataField = @"SELECT [_idkey] as FieldId
                            ,[FieldKey] ,[ColumnName] ,[TableName]
                            ,[AliasName] ,[SqlFilter] ,[FactTableName]
                            ,[FactTableJoinKey] ,[FactGroupName] 
                            ,[DrillThruType]
                            ,[DimensionTableJoinKey] 
                            ,[DrillThruDefault] As DrillThruDefaultString
                           ,[Get_filterfromFact] as GetFilterfromFact
                            ,[Fact_Filter],[fk_DrillThruTypeId],[fk_FactGroupId]
                                FROM [MetaDataField] WHERE DeletedOn is null  AND FieldKey = @fieldKey";

            Dictionary<string, object> args = new Dictionary<string, object>{ {"fieldKey",fieldKey}
                };

            DTO_MetaDataField res = Query<DTO_MetaDataField>(sqlGetMetaDataField, args).FirstOrDefault();
            return res;
        }

        /// <summary>
        /// Reads the DrillThruType column stored on the drill-through sets themselves, across every
        /// set, with no filter on deletion.
        /// </summary>
        public static List<string> GetAllDrillThruType()
        {
            string sqlGetDrillThruTypes = "Select distinct DrillThruType from MetaDataDrillThruSet";

            List<string> res = Query<string>(sqlGetDrillThruTypes);
            return res;
        }

        /// <summary>
        /// Lists every distinct FromTableQuery across the drill-through sets.
        /// </summary>
        public static List<string> GetAllFromTableQuery()
        {
            string sqlGet = "Select distinct FromTableQuery from MetaDataDrillThruSet";

            List<string> res = Query<string>(sqlGet);
            return res;
        }

        /// <summary>
        /// Finds a primary key column of a table in a given schema. It keeps the key-column rows
        /// whose constraint OBJECTPROPERTY reports as a primary key. For a composite key, TOP 1
        /// returns only one column. The result is null when the table has no primary key.
        /// </summary>
        public static string GetPrimaryKeyOfTable(string tableName, string dbSchema)
        {
            string sqlGet = @"SELECT TOP 1 COLUMN_NAME
                           FROM INFORMATION_SCHEMA.KEY_COLUMN_USAGE
                           WHERE OBJECTPROPERTY(OBJECT_ID(CONSTRAINT_SCHEMA + '.' + QUOTENAME(CONSTRAINT_NAME)), 'IsPrimaryKey') = 1
                           AND TABLE_NAME = @tableName  AND TABLE_SCHEMA = @dbSchema";

            Dictionary<string, object> args = new Dictionary<string, object>{ {"tableName",tableName},
                { "dbSchema",dbSchema }
                };

            string pk = Query<string>(sqlGet, args).FirstOrDefault();
            return pk;
        }

        /// <summary>
        /// Returns one column's details within drill-through set drillthruSetId. Each value prefers
        /// the set-column override in mdsc, then falls back to the palette configuration or to
        /// MetaDataField. For example, set 7 with columnName "Amount" matches the row whose trimmed
        /// column name is "Amount". The result is null when no row matches.
        /// </summary>
        public static DTO_MetaData GetMetadataDetails(int drillthruSetId, string columnName, int metadataId = -1, string aliasname = "")
        {
            string sqlGet = @"SELECT  LTRIM(RTRIM(ISNULL(mdsc.FieldName, m.FieldName))) AS 
                         FieldName, mdsc.MetaDataId  as FieldKey,
                        LTRIM(RTRIM(ISNULL(mdsc.DataType, m.DataType))) as DataTypeString,
                        LTRIM(RTRIM(ISNULL(mdsc.ColumnName,mf.ColumnName))) as SqlColumnName1
                        FROM MetaDataDrillThruSetColumn mdsc
                          LEFT JOIN MetaDataPaletteConfiguration m ON m.FieldKey = mdsc.MetaDataId
                          left join MetaDataDrillThruSet mds on mdsc.MetaDataDrillThruSetId=mds.id
                         left join MetaDataField mf on  mf.FieldKey = mdsc.MetaDataId
                        ";
            Dictionary<string, object> args = new Dictionary<string, object>();


            // The MetaDataTable join has to be added before any WHERE text, because the alias test
            // appended later refers to md.
            if (!string.IsNullOrEmpty(aliasname))
            {
                sqlGet += " left join MetaDataTable md on md.TableName=mf.TableName";
            }



            // columnName takes precedence over metadataId. Only one WHERE is built, and metadataId
            // is used only when columnName is empty.
            if (!string.IsNullOrEmpty(columnName))
            {
                sqlGet += " WHERE mf.DeletedOn is null  AND m.DeletedOn is null and  mds.Id = " + drillthruSetId.ToString() + " and LTRIM(RTRIM(ISNULL(mdsc.ColumnName, mf.ColumnName)))=@columnName";
                args.Add("columnName", columnName);
            }
            else if (metadataId > -1)
            {
                // The trimmed ISNULL(mdsc.MetaDataId, mf.FieldKey) is compared with the id written
                // in as a number.
                sqlGet += " WHERE mf.DeletedOn is null  AND m.DeletedOn is null and  mds.Id = " + drillthruSetId.ToString() + " and  LTRIM(RTRIM(ISNULL(mdsc.MetaDataId, mf.FieldKey)))=" + metadataId.ToString();
            }

            if (!string.IsNullOrEmpty(aliasname))
            {
                sqlGet += " and LTRIM(RTRIM(ISNULL( mf.AliasName, md.AliasName)))=@aliasName";
                args.Add("aliasName", aliasname);
            }

            DTO_MetaData metaData = Query<DTO_MetaData>(sqlGet, args).FirstOrDefault();
            return metaData;
        }

        /// <summary>
        /// Returns the id of the MetaDataFilter whose display text matches exactly and whose data
        /// type matches ignoring case. Quotes are doubled, and a null displayText becomes an empty
        /// string. The value is read through SchemaInitDAL.runsql_returnValue.
        /// </summary>
        public static int GetMetadataFilter(string displayText, string datatype)
        {
            string sqlFilterId = "select Id from MetaDataFilter where DisplayText ='" + (displayText ?? string.Empty).Replace("'", "''") + "' and LOWER(DataType)='" + datatype.ToLower().Replace("'", "''") + "'";
            return SchemaInitDAL.runsql_returnValue(sqlFilterId);
        }

        /// <summary>
        /// Unlike GetAllDrillThruType, this reads the type names from MetaDataDrillThruType,
        /// keeping only the types that some drill-through set references through fk_DrillThruType.
        /// </summary>
        public static List<string> GetDrillThruTypes()
        {
            string sql = @"SELECT distinct 
                                  MDTT.[DrillThruType]
                                  FROM [dbo].[MetaDataDrillThruSet] MDS Inner join MetaDataDrillThruType MDTT on MDS.fk_DrillThruType = MDTT._key";

            var res = Query<string>(sql).ToList();
            return res;
        }

        /// <summary>
        /// Adds a filter only when no MetadataFilter row has the same DisplayText, since display
        /// text alone decides whether the filter already exists. The data type is stored as its
        /// string form. The insert uses the statement held in sqlInsertMetaDataFilter.
        /// </summary>
        public static void InsertCustomFilters(DTO_FilterValue filter)
        {
            Dictionary<string, object> filterCondition = new Dictionary<string, object>()
            {
                { "dataType", filter.DataType.ToString() },{ "filterCondition", filter.FilterCondition },{ "displayText", filter.DisplayText },
                { "available", filter.Available },{ "keyValue", filter.KeyValue },{ "displayOrder", filter.DisplayOrder },
                { "sqlFilterCondition", filter.SqlFilterCondition }
            };

            int filterIsExists = Query<int>(@"Select count(Id) from MetadataFilter
                                      Where  DisplayText = @displayText", new Dictionary<string, object>() { { "displayText", filter.DisplayText } }).FirstOrDefault();

            if (filterIsExists == 0)
            {
                int rowAffected = Execute(sqlInsertMetaDataFilter, filterCondition);
            }

            // This runs whether or not an insert happened. For an existing display text, the other
            // stored columns stay unchanged, while the SQL condition is brought in line with the
            // given filter.
            CheckAndUpdateFilter(filter);
        }

        /// <summary>
        /// Finds the first filter with the given display text. It overwrites that filter's SQL
        /// condition only when the condition differs ignoring case, and then returns the affected
        /// row count. It returns -1 when no filter exists or the conditions already match. For
        /// example, stored "x = 1" and new "X = 1" cause no update and return -1.
        /// </summary>
        public static int CheckAndUpdateFilter(DTO_FilterValue filter)
        {
            string query = @"Select Id,SqlFilterCondition,DisplayText from MetadataFilter where DisplayText = @displayText";
            Dictionary<string, object> filterCondition = new Dictionary<string, object>()
            {
                { "displayText", filter.DisplayText }

            };

            DTO_FilterValue res = Query<DTO_FilterValue>(query, filterCondition).FirstOrDefault();
            string sql = " update MetadataFilter set sqlFilterCondition=@sqlFilterCondition where Id=@Id";
            // The parameter dictionary is rebuilt for the update. Id is added only once a matching
            // row is known.
            filterCondition = new Dictionary<string, object>()
            {
                { "sqlFilterCondition", filter.SqlFilterCondition }
            };
            if (res != null && !filter.SqlFilterCondition.ToLower().Equals(res.SqlFilterCondition.ToLower()))
            {
                filterCondition.Add("Id", res.Id);
                int rowAffected = Execute(sql, filterCondition);
                return rowAffected;
            }
            return -1;
        }

        /// <summary>
        /// Lists the non-deleted fields that have both a fact table and a fact join key and are not
        /// yet flagged IsFactColNonNullable. It uses the same projection as
        /// GetMetaDataFieldWithFieldKey. Once UpdateFactColNonNullable sets the flag to 1, the
        /// field no longer appears here.
        /// </summary>
        public static List<DTO_MetaDataField> GetMetadatasUsingFactTable()
        {
            string sqlGetMetaDataField = @"SELECT [_idkey] as FieldId
                            ,[FieldKey] ,[ColumnName] ,[TableName]
                            ,[AliasName] ,[SqlFilter] ,[FactTableName]
                            ,[FactTableJoinKey] ,[FactGroupName] 
                            ,[DrillThruType]
                            ,[DimensionTableJoinKey] 
                            ,[DrillThruDefault] As DrillThruDefaultString
                           ,[Get_filterfromFact] as GetFilterfromFact
                            ,[Fact_Filter],[fk_DrillThruTypeId],[fk_FactGroupId]
                                FROM [MetaDataField] WHERE DeletedOn is null  AND FactTableName IS NOT NULL  AND FactTableJoinKey  IS NOT NULL
																						  and IsFactColNonNullable =0";

            var results = Query<DTO_MetaDataField>(sqlGetMetaDataField).ToList();
            return results;
        }

        /// <summary>
        /// Reads Is_Nullable and COLUMN_DEFAULT for a column from INFORMATION_SCHEMA. Tables are
        /// matched by name only, not by schema, so same-named tables in different schemas can both
        /// match. Only the first row is returned, or null when there is none.
        /// </summary>
        public static DTO_TableColDetails GetColumnDetails(string tableName, string columnName, string uniondataSQL = null)
        {
            string sqlGetColDetails = @"select  c.Is_Nullable,COLUMN_DEFAULT
            from information_schema.tables t join information_schema.columns c
            on t.Table_Name = c.Table_Name
            where t.table_name = @tablename and c.column_name=@colname";

            if (!string.IsNullOrEmpty(uniondataSQL))
            {
                // The extra SQL is joined with UNION. It must therefore return two columns
                // compatible with these, and UNION also removes duplicate rows.
                sqlGetColDetails += " union " + uniondataSQL;
            }
            Dictionary<string, object> args = new Dictionary<string, object>()
            {
                { "tablename", tableName },{ "colname", columnName }

            };

            DTO_TableColDetails res = Query<DTO_TableColDetails>(sqlGetColDetails, args).FirstOrDefault();
            return res;
        }

        /// <summary>
        /// Sets IsFactColNonNullable to 1 on every MetaDataField row with this fact table and join
        /// key, which takes those rows out of GetMetadatasUsingFactTable. The affected count is not
        /// passed back.
        /// </summary>
        public static void UpdateFactColNonNullable(string tableName, string columnName)
        {
            string sqlUpdate = @"Update MetaDataField set IsFactColNonNullable=1 where FactTableName=@tableName and
	  FactTableJoinKey=@columnName";
            Dictionary<string, object> args = new Dictionary<string, object>()
            {
              {"tableName",tableName },{ "columnName",columnName }
            };

            int rowAffected = Execute(sqlUpdate, args);
        }
    }
}
