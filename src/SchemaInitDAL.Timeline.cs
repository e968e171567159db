/*
 * Sets up the timeline metadata table and the stored procedure that reads it, then registers a set
 * of date functions. The table is created first and seeded only when it was missing beforehand.
 * Its rows steer every query the procedure builds at run time, so the seed values must match the
 * column and chart-type names the procedure looks for. The procedure returns result sets in a
 * fixed order: vital names and vital data, then events for each label row, then arrival and
 * discharge times for each case.
 */
using Microsoft.Data.SqlClient;
using System.Linq;

namespace ValtaTo.DataLayer
{
	public partial class SchemaInitDAL:BaseDAL
	{
		private static void CreateMetadataTimelineTable()
		{
            // The existence check runs before check_create_table, so the seed insert below fires
            // only on the call that finds the table missing. On later calls, existing rows are
            // left as they are even if they differ from the seed.
            bool metadatacheck = check_table_exist("MetaDataTimeline"); 
            string query = "";
            // Column widths limit what any row can hold: table, column and name entries up to 48
            // characters, the timestamp column name up to 16, and the chart type up to 8, which
            // fits 'Series', 'Label' and 'Scatter'.
            query = @"CREATE TABLE [dbo].[MetaDataTimeline](
                        	[_id] [bigint] NOT NULL,
	                        [timeline_column] [nvarchar](48) NULL,
	                        [timeline_table] [nvarchar](48) NULL,
	                        [FriendlyName] [nvarchar](48) NULL,
	                        [join_table] [nvarchar](48) NULL,
	                        [join_key] [nvarchar](48) NULL,
	                        [timestamp_column] [nvarchar](16) NULL,
	                        [join_table_friendlyName] [nvarchar](48) NULL,
	                        [timeline_chart_type] [nvarchar](8) NULL)";

            check_create_table("MetadataTimeline", query);

            if (!metadatacheck)
            {
                // Each seed row repeats this INSERT prefix, and all rows are joined into one batch
                // that goes out in a single Execute call.
                string insert_query = @"INSERT [dbo].[MetaDataTimeline] ([_id], [timeline_column], [timeline_table], [FriendlyName], [join_table], [join_key], [timestamp_column], [join_table_friendlyName], [timeline_chart_type])";
                // 'Series' rows all name Exam_CQI. The procedure reads their timeline_column
                // values as the vital columns and their FriendlyName values as display labels.
                query = insert_query + " VALUES (1, N'val_maxHR', N'Exam_CQI', N'HR', NULL, NULL, N'ts_start', NULL, N'Series');";
                query = query + insert_query + " VALUES (2, N'val_maxRR', N'Exam_CQI', N'RR', NULL, NULL, N'ts_start', NULL, N'Series');";
                query = query + insert_query + " VALUES (3, N'val_maxSpO2', N'Exam_CQI', N'SPO2', NULL, NULL, N'ts_start', NULL, N'Series');";
                // 'Label' rows name a fact table, the dimension table it joins to, and the
                // timestamp column to sort by. The procedure joins on the dimension's _key column
                // and selects its FriendlyName, so join_key and join_table_friendlyName are not
                // read for these rows.
                query = query + insert_query + " VALUES (4, N'fk_procedurename', N'fact_performedprocedures', N'Procedure', N'dim_procedurename', N'_key', N'_ts_when', N'FriendlyName', N'Label');";
                query = query + insert_query + " VALUES (5, N'fk_med_name', N'fact_meds', N'Meds', N'dim_medication', N'_key', N'ts_when', N'FriendlyName', N'Label')";
                query = query + insert_query + " VALUES (6, N'val_maxsystolic', N'Exam_CQI', N'BP Systolic', NULL, NULL, N'ts_start', NULL, N'Series');";
                query = query + insert_query + " VALUES (7, N'val_maxsystolic_maxdiastolic', N'Exam_CQI', N'BP Diastolic', NULL, NULL, N'ts_start', NULL, N'Series');";
                // The single 'Scatter' row drives the arrival and discharge grouping. Its join_key
                // is the join column and its join_table_friendlyName the case-number column.
                query = query + insert_query + " VALUES (8, N'fk_case', N'fact_workflow', N'Patient Workflow', N'Exam_CQI', N'ExamKey', N'ts_when', N'anumber', N'Scatter')";
                Execute(query);
            }

            // The procedure is created only when check_sub_procedure_exist reports it absent, so
            // edits to the text below do not reach a database that already has it.
            bool procedure_check = check_sub_procedure_exist("TimelineDataFiller");

            if (!procedure_check)
            {
                // The vitals section takes the table of the 'Series' rows and, if it exists, joins
                // their timeline_column values into a comma list with STUFF over FOR XML PATH,
                // which drops the leading comma. With the seed, the list holds the five Exam_CQI
                // columns such as val_maxHR. It returns the FriendlyName values first, then those
                // columns plus ts_start as timestamp, sorted by ts_start. Keys at or below zero
                // become NULL. The time filter applies only when both bounds are given, and they
                // pass as sp_executesql parameters. An empty result adds a one-row message set,
                // and a missing table yields two message sets instead.
                query = @"CREATE Procedure [dbo].[TimelineDataFiller] @patientkey int , @startTime varchar(48), @endTime varchar(48)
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
	
								    else '' end + ' Order by ts_start ASC'
										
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
                // A local cursor then walks the 'label' rows. Where both the fact table and its
                // join table exist, it returns distinct FriendlyName and timestamp pairs for the
                // patient; the & of two OBJECT_ID values is NULL if either is. Seed row 4 reads
                // _ts_when from fact_performedprocedures joined to dim_procedurename on
                // fk_procedurename = _key. The last section uses the 'Scatter' row to join
                // fact_workflow to Exam_CQI on ExamKey = fk_case and group by anumber. It reports
                // the earliest and latest ts_when per case as arrival and discharge, labels each
                // case as '*-' plus its last six characters, and sorts by discharge.
                Execute(query);
            }
		}

        /// <summary>
        /// Registers eight date user-defined functions in turn, passing check_create_sqludf each
        /// name together with the member of the same name.
        /// </summary>
        static void CreateMetaDataFilterFunctions()
        {
            check_create_sqludf("fnDateIsPeriod", fnDateIsPeriod);
            check_create_sqludf("fnDateIsTo", fnDateIsTo);
            check_create_sqludf("fnDateIsToWithComparison", fnDateIsToWithComparison);
            check_create_sqludf("fnDatePrevious", fnDatePrevious);
            check_create_sqludf("fnDatePrevNext", fnDatePrevNext);
            check_create_sqludf("fnDateTimeGetBoundary_Back", fnDateTimeGetBoundary_Back);
            check_create_sqludf("fnDateTimeGetBoundary_Forward", fnDateTimeGetBoundary_Forward);
            check_create_sqludf("fnDateTimeRange_StartEnd", fnDateTimeRange_StartEnd);
        }
    }
}
