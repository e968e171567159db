/*
 * Creates and seeds the metadata lookup tables and the patient timeline stored procedure at
 * startup, and reads palette configuration and field metadata for callers. Initialize runs the
 * three private table builders before SchemaInitDAL.Initialize_MetaDataSchema, then builds
 * MetaDataTimeline, seeds its rows and installs TimelineDataFiller, which reads those rows to
 * decide which tables and columns to query. Each builder and Initialize catch their own exceptions
 * and pass them to ErrorHandler.AppHandleError, so a failure in one step is reported and the
 * remaining steps still run. The read and soft-delete methods share the Execute and Query helpers
 * with dictionary parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using Newtonsoft.Json;

namespace ValtaTo.DataLayer
{
    public partial class MetaDataDAL : BaseDAL
    {
		/// <summary>
		/// Callers get no exception back, since failures are only reported through ErrorHandler.
		/// Running it again adds only seed rows whose marker check fails and lookup values that are
		/// not yet present, and installs the procedure only if it is absent.
		/// </summary>
		public static void Initialize(string moreinfo, string defaultDatabase)
		{
            // The fact group and drill-through tables copy distinct values from MetaDataField, and
            // the category table copies from MetaDataPaletteConfiguration.
            CreateMetaDataFactGroupTable();
            CreateMetaDataDrillThruTypeTable();
            CreateMetaDataCategoryTable();
            SchemaInitDAL.Initialize_MetaDataSchema();

            try
            {
                string sql = "";
				sql = @"CREATE TABLE [dbo].[MetaDataTimeline](
                        	[_id] [bigint] NOT NULL,
	                        [timeline_column] [nvarchar](48) NULL,
	                        [timeline_table] [nvarchar](48) NULL,
	                        [FriendlyName] [nvarchar](48) NULL,
	                        [join_table] [nvarchar](48) NULL,
	                        [join_key] [nvarchar](48) NULL,
	                        [timestamp_column] [nvarchar](16) NULL,
	                        [join_table_friendlyName] [nvarchar](48) NULL,
	                        [timeline_chart_type] [nvarchar](8) NULL)";
                // Each row describes one timeline source: the value column and table, a display
                // name, an optional join table and key for label lookups, the timestamp column and
                // a chart type. The procedure picks rows by chart type: Series for vitals, label
                // for events, Scatter for case spans.
                SchemaInitDAL.check_create_table("MetaDataTimeline", sql);

                sql = @"INSERT [dbo].[MetaDataTimeline] ([_id], [timeline_column], [timeline_table], [FriendlyName], [join_table], [join_key], [timestamp_column], [join_table_friendlyName], [timeline_chart_type])";
                sql += @" VALUES (1, N'val_maxHR', N'Exam_CQI', N'HR', NULL, NULL, N'ts_start', NULL, N'Series'),";
                sql += @" (2, N'val_maxRR', N'Exam_CQI', N'RR', NULL, NULL, N'ts_start', NULL, N'Series'),";
                sql += @" (3, N'val_maxSpO2', N'Exam_CQI', N'SPO2', NULL, NULL, N'ts_start', NULL, N'Series'),";
                sql += @" (4, N'fk_procedurename', N'fact_performedprocedures', N'Procedure', N'dim_procedurename', N'_key', N'_ts_when', N'FriendlyName', N'Label'),";
                sql += @" (5, N'fk_med_name', N'fact_meds', N'Meds', N'dim_medication', N'_key', N'ts_when', N'FriendlyName', N'Label'),";
                sql += @" (6, N'val_maxsystolic', N'Exam_CQI', N'BP Systolic', NULL, NULL, N'ts_start', NULL, N'Series'),";
                sql += @" (7, N'val_maxsystolic_maxdiastolic', N'Exam_CQI', N'BP Diastolic', NULL, NULL, N'ts_start', NULL, N'Series'),";
                sql += @" (8, N'fk_case', N'fact_workflow', N'Patient Workflow', N'Exam_CQI', N'ExamKey', N'ts_when', N'anumber', N'Scatter')";

                // The whole eight-row seed is passed to the check with timeline_column =
                // 'val_maxHR' as its marker value.
                SchemaInitDAL.check_insert_row_exist("MetaDataTimeline", "timeline_column", "val_maxHR", sql);
				
				// The procedure is created only when this check reports it missing, so later
				// changes to the SQL text below do not reach a database that already has the
				// procedure.
				bool b = SchemaInitDAL.check_sub_procedure_exist("TimelineDataFiller");
                if (!b)
                {
                    // Returns several result sets in order: vital friendly names, vital values,
                    // one set per label table, then arrival and discharge per case. The vital
                    // column list is built from MetaDataTimeline; with the seed rows for Exam_CQI
                    // it becomes
                    // "val_maxHR,val_maxRR,val_maxSpO2,val_maxsystolic,val_maxsystolic_maxdiastolic".
                    // The time window is applied to vitals only when both @startTime and @endTime
                    // are given, and ordering by ts_start is added only when they are not. For
                    // label rows such as fact_meds, each event's FriendlyName is joined from
                    // dim_medication through fk_med_name = _key. For the Scatter row, the case
                    // number is '*-' plus the last six characters of anumber, with minimum and
                    // maximum ts_when as arrival and discharge.
                    sql = @"CREATE Procedure [dbo].[TimelineDataFiller] @patientkey int , @startTime varchar(48), @endTime varchar(48)
                            as
                            begin

	                            DECLARE @vitalcols AS NVARCHAR(MAX),
		                            @medtable AS NVARCHAR(MAX),
		                            @vitalTable  AS NVARCHAR(MAX),
		                            @query  AS NVARCHAR(MAX),
		                            @friendlyNames AS NVARCHAR(MAX)
	
	                        
	                            ---- ************* VITALS **************-----
		 
							    SELECT distinct @vitaltable=z.timeline_table from MetaDataTimeline z where z.timeline_chart_type='Series'
							
							    IF (OBJECT_ID('dbo.'+@vitalTable) )  IS NOT NULL
							    BEGIN
	                        
								    set @patientkey = case when @patientkey <= 0 then null else @patientkey end
								    select @vitalcols = STUFF((SELECT ',' + tl.timeline_column from MetaDataTimeline tl where timeline_table=@vitalTable  FOR XML PATH('') ), 1, 1, '')

								    --select @eventcols = STUFF((SELECT ',' + tl.timeline_column from z_timeline tl where timeline_table='fact_meds' FOR XML PATH('')), 1, 1, '')      
	
								    set @friendlyNames =  'SELECT t1.FriendlyName as VitalNames from MetaDataTimeline t1 where timeline_table = ''**VITALTABLE**'''

								    SET @friendlyNames = REPLACE(@friendlyNames, '**VITALTABLE**', @vitalTable);

								    set @query = 'SELECT ' + @vitalcols + ',ec.ts_start as timestamp from '+@vitalTable+' AS ec where ec.fk_patient='+CAST(@patientkey as nvarchar(20))
								    +case when @startTime is not null AND @endTime is not null then +' AND ec.ts_start BETWEEN @startTime AND @endTime'
	
								    else ' Order by ts_start ASC' end
										
								    exec (@friendlyNames)
	
								    exec sp_executesql @query, N'@startTime varchar(48), @endTime varchar(48)', @startTime, @endTime;
								    IF @@ROWCOUNT=0
								    BEGIN
									    select 'no Vitals!'
								    END

							    END
							    ELSE
							    BEGIN
								    SELECT 'No VitalNames'
								    SELECT 'No Vital Data'
							    END

	                            ---- ********* MEDS and Procedures *********----

	                            DECLARE @sql nvarchar(max)
	                            DECLARE @table nvarchar(max)
	                            DECLARE @timestamp nvarchar(MAX)
	                            DECLARE @tableName nvarchar(MAX)
	                            DECLARE @timeline_key nvarchar(MAX)

	
	                            DECLARE Table_Cursor CURSOR LOCAL FOR 
	                            SELECT z.timeline_table from MetaDataTimeline z where z.timeline_chart_type='label'
	
	                            OPEN Table_Cursor

	                            FETCH NEXT FROM Table_Cursor INTO
		                            @tableName

	                            WHILE @@FETCH_STATUS = 0
	                            BEGIN
		
		                            select @table = join_table from MetaDataTimeline where timeline_table = @tableName
								
								    IF (OBJECT_ID('dbo.'+@tableName) & OBJECT_ID('dbo.'+@table))  IS NOT NULL
								    BEGIN
									    select @timeline_key = z.timeline_column from MetaDataTimeline z where z.timeline_table = @tableName
									    select distinct @timestamp = timestamp_column from MetaDataTimeline where timeline_table = @tableName

									    SET @sql = 'select distinct FriendlyName ,**TIMESTAMP** as timestamp from **TABLE** jt,'+@tableName+' fm where fk_patient = '+CAST(@patientkey as nvarchar(20))+' AND fm.'+@timeline_key+'=jt._key order by **TIMESTAMP** ASC';
									    SET @sql = REPLACE(@sql, '**TABLE**', @table);
									    SET @sql = REPLACE(@sql, '**TIMESTAMP**', @timestamp);

									    exec(@sql)
									    IF @@ROWCOUNT=0
									    BEGIN
										    select 'no '+@table
									    END
								
								    END
								    ELSE
								    BEGIN
									    select 'no '+@table+' or '+@tableName 
		                            END

		                            FETCH NEXT FROM Table_Cursor INTO
		                            @tableName

	                            END

	                        CLOSE Table_Cursor



	                        ---- ********* Patient Arrival and Discharge info. grouped by Case Number *********----

	                        DECLARE @ans nvarchar(max)
	                        DECLARE @join_table nvarchar(max)
	                        DECLARE @join_key nvarchar(max)
	                        DECLARE @friendlyName nvarchar(max)


	                        SELECT @table=z.timeline_table from MetaDataTimeline z where z.timeline_chart_type='Scatter'

	
	                        select @join_table = z.join_table,@timeline_key = z.timeline_column, @join_key = z.join_key,@friendlyName = z.join_table_friendlyName
		                        ,@timestamp = timestamp_column from MetaDataTimeline z where timeline_table = @table
							
							IF (OBJECT_ID('dbo.'+@join_table) & OBJECT_ID('dbo.'+@table))  IS NOT NULL
							BEGIN

								SET @ans ='select ''*-''+RIGHT(t.cnumber, 6) as caseNumber, min(t.timestamp1) arrival,max(t.timestamp1) discharge from 
	
								 (select distinct  ex.**FRIENDLY_NAME** as cnumber,  f_w.**TIMESTAMP** as timestamp1  

								from **TABLE** f_w 
						                        --	inner join z_patient pt on pt.PatientKey = f_w.fk_patient
						                        --	inner join dim_workflowstate d_w on d_w._key = f_w.fk_workflow and d_w.Available <> 0
							                        inner join **JOIN_TABLE** ex on ex.**JOIN_KEY** = f_w.**TIMELINE_KEY**  where f_w.fk_patient ='+CAST(@patientkey as nvarchar(20))+') t group by t.cnumber Order by discharge asc'
	
								SET @ans = REPLACE(@ans, '**TABLE**', @table);
								SET @ans = REPLACE(@ans, '**TIMESTAMP**', @timestamp);
								SET @ans = REPLACE(@ans, '**FRIENDLY_NAME**', @friendlyName);
								SET @ans = REPLACE(@ans, '**JOIN_TABLE**', @join_table);

								SET @ans = REPLACE(@ans, '**JOIN_KEY**', @join_key);
								SET @ans = REPLACE(@ans, '**TIMELINE_KEY**', @timeline_key);

								--print @ans
								exec(@ans)
								IF @@ROWCOUNT=0
								BEGIN
									select 'no '+@table
								END

							END
							ELSE
							BEGIN
								select 'no '+@table+' or '+@tableName 
		                    END
    
						END
						";
                    
                    // Execute sends the whole CREATE Procedure text as one batch.
                    Execute(sql);
                }
			}
			catch(Exception ex)
			{
				ErrorHandler.AppHandleError(ex, "error creating MetaDataTimeline table and/or store procedure");
			}
		}

        /// <summary>
        /// Distinct FactGroupName values from MetaDataField are added to a lookup table with
        /// identity keys and an Available flag that defaults to 1.
        /// </summary>
        private static void CreateMetaDataFactGroupTable()
        {
            try
            {
                string sql = @"CREATE TABLE[dbo].[MetaDataFactGroup](
                             [_key][int] IDENTITY(1, 1) NOT NULL,
                             [FactGroupName] [varchar](128) NOT NULL,
                             [Available] [bit] NOT NULL DEFAULT (1)
                            )";

                SchemaInitDAL.check_create_table("MetaDataFactGroup", sql);

                // NOT IN skips names already present, so repeated runs add only new, non-null
                // group names.
                sql = @"INSERT INTO MetaDataFactGroup(FactGroupName)
                                SELECT DISTINCT FactGroupName FROM MetaDataField
                                WHERE FactGroupName IS NOT NULL 
		                            AND FactGroupName NOT IN
		                            (SELECT DISTINCT FactGroupName FROM MetaDataFactGroup)";
                SchemaInitDAL.runsql(sql);
            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, "error creating MetaDataFactGroup table and inserting rows");
            }
        }

        /// <summary>
        /// Builds and fills the drill-through type lookup the same way as the fact group table,
        /// from MetaDataField.DrillThruType.
        /// </summary>
        private static void CreateMetaDataDrillThruTypeTable()
        {
            try
            {
                string sql = @"CREATE TABLE[dbo].[MetaDataDrillThruType](
                             [_key][int] IDENTITY(1, 1) NOT NULL,
                             [DrillThruType] [varchar](128) NOT NULL,
                             [Available] [bit] NOT NULL DEFAULT (1)
                            )";

                SchemaInitDAL.check_create_table("MetaDataDrillThruType", sql);

                // Only non-null types not already in the table are inserted, so reruns do not
                // create duplicates.
                sql = @"INSERT INTO MetaDataDrillThruType(DrillThruType)
                                SELECT DISTINCT DrillThruType FROM MetaDataField
                                WHERE DrillThruType IS NOT NULL 
		                            AND DrillThruType NOT IN
		                            (SELECT DISTINCT DrillThruType FROM MetaDataDrillThruType)";
                SchemaInitDAL.runsql(sql);
            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, "error creating MetaDataDrillThruType table and inserting rows");
            }
        }

        /// <summary>
        /// Keeps MetaDataCategory at an expected four-column layout, fills it from
        /// MetaDataPaletteConfiguration, and after a rebuild remaps MetaData rows to the new
        /// category keys.
        /// </summary>
        private static void CreateMetaDataCategoryTable()
        {
            try
            {
                // Set only when the table is dropped and recreated below; it decides whether
                // MetaData foreign keys must be remapped.
                bool isNewTable = false;  
                string tableName = "MetaDataCategory";
                string sql = @"CREATE TABLE [dbo].[MetaDataCategory](
                [_key] [int] IDENTITY(1,1) NOT NULL,
                [Category] [varchar](128)  NOT NULL,
                [Available] [bit] NOT NULL DEFAULT(1),
                [DisplayOrder] [int] NOT NULL DEFAULT(5)
                )";

                // The layout comparison below runs only when check_create_table returns true.
                if (SchemaInitDAL.check_create_table(tableName, sql))
                {
                    // The expected text ends with ", ". It matches only if every column line
                    // returned by GetTableStructure ends in a newline, because each newline
                    // becomes ", ". For example, four such lines give "_key int, Category varchar,
                    // Available bit, DisplayOrder int, ". The comparison ignores case.
                    string tableDefinition = "_key int, Category varchar, Available bit, DisplayOrder int, ";
                    string existingTableDefintion = SchemaInitDAL.GetTableStructure(tableName).Replace(Environment.NewLine, ", ");
                    if (existingTableDefintion.Equals(tableDefinition, StringComparison.OrdinalIgnoreCase) == false)
                    {
                        // On any mismatch the table and its rows are discarded and recreated from
                        // the same CREATE statement. The identity keys then start again, which is
                        // why the remapping further down is needed.
                        SchemaInitDAL.DropTable(tableName);
                        SchemaInitDAL.runsql(sql);
                        isNewTable = true;
                    }
                }

                // Name, availability and display order are copied together, so one category name
                // with two different display orders or flags yields two rows.
                sql = @"INSERT INTO MetaDataCategory(Category, Available, DisplayOrder)
                SELECT DISTINCT CategoryName, Available, CategoryDisplayOrder 
                FROM MetaDataPaletteConfiguration
                WHERE CategoryName IS NOT NULL AND Available IS NOT NULL AND CategoryDisplayOrder IS NOT NULL
                AND CategoryName NOT IN (SELECT DISTINCT Category FROM MetaDataCategory)";
                SchemaInitDAL.runsql(sql);

                // After a rebuild the old fk_CategoryId values in MetaData no longer match the new
                // keys, so each row is relinked by matching both category name and display order.
                if (isNewTable)
                {
                    sql = @"UPDATE M
                    SET M.fk_CategoryId = C._key
                    FROM MetaData M
                    INNER JOIN MetaDataCategory C ON M.CategoryDisplayOrder = c.DisplayOrder and M.CategoryName = c.Category;";
                    SchemaInitDAL.runsql(sql);
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, "error creating MetaDataCategory table and inserting rows");
            }
        }

        /// <summary>
        /// Soft delete: the row stays in place and only DeletedOn is stamped, which hides it from
        /// GetMetaDataPaletteConfiguration. Returns true when Execute reports a count above zero,
        /// so an unknown fieldKey gives false.
        /// </summary>
        public static bool DeleteMetaDataPaletteConfiguration(int fieldKey)
        {
                var sql = @"Update MetaDataPaletteConfiguration Set DeletedOn = GETDATE() 
                                                                                    WHERE FieldKey = @fieldKey ";

				var parameters = new Dictionary<string, Object>
				{
					{"fieldKey", fieldKey }
				};
			var result = Execute(sql, parameters);

			return result > 0;
        }

		
        /// <summary>
        /// Runs the shared select text sqlSelectMetadataPaletteConfigurations with an empty
        /// parameter set.
        /// </summary>
        public static List<DTO_MetaDataPaletteConfiguration>? GetMetaDataPaletteConfigurations(){
			return Query<DTO_MetaDataPaletteConfiguration>(sqlSelectMetadataPaletteConfigurations, new Dictionary<string, object>());
		}

        /// <summary>
        /// Returns the palette row for fieldKey unless it has been soft-deleted. The result is null
        /// when no row matches, since FirstOrDefault gives the default for an empty list.
        /// </summary>
        public static DTO_MetaDataPaletteConfiguration GetMetaDataPaletteConfiguration(int fieldKey)
        {
            // Text columns are trimmed on both ends. Flag and type columns are aliased with
            // "String" or "SmallInt" suffixes so they bind to those DTO properties rather than to
            // typed ones.
            var sql = @"SELECT [_internalkey]
                                  ,[FieldKey]
                                  ,LTRIM(RTRIM([CategoryName])) as CategoryName
                                  ,LTRIM(RTRIM([FieldName])) as FieldName
                                  ,LTRIM(RTRIM([FieldDesc])) as FieldDesc
                                  ,[DataType] as DataTypeString
                                  ,[DisplayInPalette] as DisplayInPaletteString
                                  ,[Available] As Available
                                  ,[Filterable] as FilterableString
                                  ,[Measurable] as MeasurableString
                                  ,LTRIM(RTRIM([FunctionNameText])) as FunctionNameText
                                  ,[CategoryDisplayOrder]
                                  ,[FieldDisplayOrder]
                                  ,[ShowInUserSettings] as ShowInUserSettingsString
                                  ,[ShowUserSettingsFilter] as ShowUserSettingsFilterString
                                  ,[AddNewVUDefault] as AddNewVUDefaultString
                                  ,[ScaleId] As ScaleIdSmallInt
                                  ,[RankOrganizer]
                                  ,LTRIM(RTRIM([FunctionName])) as FunctionName
                                  ,[Cardinality]
                                  ,[DisplayRows]
                                  ,[IsPii]
                                  ,[fk_CategoryId]
                              FROM  MetaDataPaletteConfiguration WHERE DeletedOn is null  AND FieldKey = @fieldKey ";

			var parameters = new Dictionary<string, Object>
			{
				{"fieldKey", fieldKey}
			};

			return Query<DTO_MetaDataPaletteConfiguration>(sql, parameters).FirstOrDefault();
            
        }

		
		/// <summary>
		/// Builds its query by appending AND clauses to sqlMetadataValues, so that text must
		/// already end inside a WHERE clause. Every call also excludes rows with
		/// ShowInManagerUserSettings other than 'N'.
		/// </summary>
		public static List<DTO_MetaData>? GetMetaDataForTable(string? tableName = null, bool userSetting = false, bool userFilter = false)
		{
			var parameters = new Dictionary<string, Object>();

            string sql = sqlMetadataValues;
          
            // Only this value is bound as a parameter; the other filters are fixed text.
            if (tableName != null)
            {
                sql += " AND MF.TableName=@tableName";
                parameters.Add("tableName", tableName);
            }
            if (userSetting)
            {
                // The ManagerMetadata app setting names one field key to exclude. With the default
                // "-1" the condition becomes "M.FieldKey<>-1".
                sql += " AND ShowInUserSettings='Y' AND M.FieldKey<>" + Helper.ConvertToInt32(AppSettingDAL.AppSettingValue("ManagerMetadata", "-1", false)).ToString();
            }
            // If both userSetting and userFilter are true, the query asks for ShowInUserSettings
            // both 'Y' and 'N', so it returns no rows.
            if (userFilter)
            {
                sql += " AND ShowInUserSettings='N' AND showUserSettingsFilter='Y'";
            }
            sql += " AND ShowInManagerUserSettings='N'";

            List<DTO_MetaData>? params_list = Query<DTO_MetaData>(sql, parameters);

            return params_list;
		}

    }
}
