/*
 * Holds the T-SQL source for a set of scalar date functions, and static helpers that bootstrap and
 * adjust the database schema. Each SQL function takes a @nowdatetime varchar parameter and casts
 * it to datetime to use as its reference moment. The helpers follow a check-then-act pattern: they
 * look up an object in sysobjects or INFORMATION_SCHEMA, run DDL only when it is missing or has
 * the wrong type, and re-check when the result matters. SQL errors in the probes are wrapped in
 * FoundationsException, with the statement text stored under Data["SQLString"]. UpdateConstraint
 * and ModifyAdminToolsTable depend on their steps running in order, as their comments explain.
 */
using ValtaTo.Utilities;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace ValtaTo.DataLayer
{
    public partial class SchemaInitDAL : BaseDAL
    {
        private const string fnDateIsPeriod = @"create Function [dbo].[fnDateIsPeriod] (@dateperiod varchar(20), @dt datetime,@nowdatetime varchar(20))
                                        returns int
                                        as
                                        Begin

	                                        declare @retVal int
	                                        declare @curdt datetime = cast(cast(cast(@nowdatetime as datetime) as date) as datetime)
	                                        set @dt = cast(cast(@dt as date) as datetime)
	
	                                        set @retVal = case when @dateperiod = 'today' and @dt =  @curdt then 1
				                                           when @dateperiod = 'yesterday' and @dt =  @curdt - 1 then 1
				                                           when @dateperiod = 'tomorrow' and @dt =  @curdt + 1 then 1						
				                                         else 0
				                                         end
	                                        return @retVal
                                        End";
        private const string fnDateIsTo = @"create Function [dbo].[fnDateIsTo] (@datepart varchar(20), @year int, @quarterNumber int, @monthNumber int,@nowdatetime varchar(20))
                                    returns tinyint
                                    as
                                    Begin

	                                    declare @retVal tinyint
	                                    declare @curdt datetime = cast(@nowdatetime as datetime)
	                                    set @retVal = case when @year = Year(@curdt) then
						                                    case 
							                                    when @datepart = 'year'	then 1
							                                    when @datepart = 'month'   and @monthNumber = Month(@curdt) then 1 
							                                    when @datepart = 'quarter' and @quarterNumber = DATEPART(Q, @curdt) then 1
							                                    else 0
						                                    end
					                                    else 0
				                                      end
	                                    return @retVal
                                    End";
        private const string fnDateIsToWithComparison = @"Create Function [dbo].[fnDateIsToWithComparison] (@datepart varchar(20), @noOfYears int, @year int, @quarterNumber int, @monthNumber int, @dayNumber int, @dayOfYearNumber int,@nowdatetime varchar(20))
                                                    returns tinyint
                                                    as
                                                    Begin

	                                                    declare @retVal tinyint
	                                                    declare @curdt datetime = cast(@nowdatetime as datetime)
	                                                    set @retVal = case when @year >= Year(@curdt) - @noOfYears then
						                                                    case 
							                                                    when @datepart = 'month'   and @monthNumber = Month(@curdt) 
								                                                    and @dayNumber < datepart(d,@curdt) then 1 
							                                                    when @datepart = 'quarter' and @quarterNumber = DATEPART(Q, @curdt) and 
									                                                    @dayOfYearNumber < DatePart(dy,cast(cast(MONTH(@curdt) as varchar)+ '/' + cast(DATEPART(dd,@curdt) as varchar) + '/' + cast(@year as varchar) as datetime))
									                                                    then 1
							                                                    else 0
						                                                    end
					                                                    else 0
				                                                      end
	                                                    return @retVal
                                                    End
                                                    ";
        private const string fnDatePrevious = @"create Function [dbo].[fnDatePrevious] (@dateperiod varchar(20), @dt datetime, @val int,@nowdatetime varchar(20))
                                        returns int
                                        as
                                        Begin

	                                        declare @retVal int
	                                        declare @curdt datetime = cast(@nowdatetime as datetime)

	                                        set @retVal = case when @dateperiod = 'days'	 and datediff (DD,@dt, @curdt) <= @val then 1
				                                         when @dateperiod = 'weeks'	 and datediff (WW,@dt, @curdt) > 0 and datediff (WW,@dt, @curdt) <= @val then 1
				                                         -- dt >  (DATEADD(dd, 6 - (Weeks of round of date) - (7* (no of Weeks + if sunday then 1 else 0 end)
				                                         when @dateperiod = 'weekends' and @dt >= (DATEADD(dd, 6-(DATEPART(dw, GETDATE())), CAST(ROUND(CAST(@curdt AS float), 0, 1) AS datetime)) 
										                                        - (7 * (@val + case when datepart(dw,getdate()) = 1 then 1 else 0 end))) and @dt <= GETDATE() and datepart(dw,@dt) in (1,7) then 1
				                                         when @dateperiod = 'weeks - weekdays' and DATEDIFF(WW,@dt,@curdt) > 0 and 
							                                        datepart(dw,@dt) in (2,3,4,5,6) and DATEDIFF(ww,@dt,@curdt) <= @val then 1				 
				                                         when @dateperiod = 'months'	 and datediff (MM,@dt, @curdt) > 0 and datediff (MM,@dt, @curdt) <= @val then 1
				                                         when @dateperiod = 'quarters' and datediff (QQ,@dt, @curdt) > 0 and datediff (QQ,@dt, @curdt) <= @val then 1
				                                         when @dateperiod = 'years'	 and datediff (YY,@dt, @curdt) > 0 and datediff (YY,@dt, @curdt) <= @val then 1
				                                         when @dateperiod = 'hours'	 and datediff (HH,@dt, @curdt) > 0 and datediff (HH,@dt, @curdt) <= @val then 1
				                                         when @dateperiod = 'minutes'  and datediff (MI,@dt, @curdt) > 0 and datediff (MI,@dt, @curdt) <= @val then 1
				                                         else 0
				                                         end
	                                        return @retVal
                                        End
                                        ";
        private const string fnDatePrevNext = @"CREATE Function [dbo].[fnDatePrevNext](@fromDate varchar(20), @prevNumber int, @prevPeriod varchar(20), @toNumber int, @toPeriod varchar(20), @dt datetime,@nowdatetime varchar(20))
                                        returns int
                                        Begin
	                                        declare @curdatetime datetime 
	                                        set @curdatetime = case when @fromDate = 'today' then cast(@nowdatetime as datetime) else cast(@fromDate as datetime) end
	
	                                        declare @curdt datetime = DateAdd(dd,0,DATEDIFF(dd, 0,cast(@nowdatetime as datetime)))
	
	                                        declare @fromDateTime datetime = @curdatetime
	                                        declare @toDateTime datetime = @curdatetime
	
	                                        if @prevNumber <> 0 
	                                        Begin
		                                        set @fromDateTime = case 
						                                        when @prevPeriod = 'minutes'  then dateadd(MI,(DATEDIFF(MI, 0, @curdatetime)) - @prevNumber,0)
						                                        when @prevPeriod = 'hours'	  then dateadd(HH,(DATEDIFF(HH, 0, @curdatetime)) - @prevNumber,0)						
						                                        when @prevPeriod = 'days'	  then dateadd(DD,(DATEDIFF(DD, 0, @curdatetime)) - @prevNumber,0)  
						                                        when @prevPeriod = 'weeks'	  then DATEADD(WK, (DATEDIFF(WK, 0, @curdatetime)) - @prevNumber, 0) - 1  -- Monday - 1
						                                        when @prevPeriod = 'weekends' then DateAdd(WW, -1 * @prevNumber, (DateAdd(dd, 7-(DATEPART(dw, @curdt)),@curdt))) 
						                                        when @prevPeriod = 'weeks - weekdays' then DATEADD(WK, (DATEDIFF(WK, 0, @curdatetime)) - @prevNumber, 0) - 1  -- Monday - 1			
						                                        when @prevPeriod = 'months'	  then dateadd(MM,(DATEDIFF(MM, 0, @curdatetime)) - @prevNumber,0) 
						                                        when @prevPeriod = 'quarters' then dateadd(QQ,(DATEDIFF(QQ, 0, @curdatetime)) - @prevNumber,0) 
						                                        when @prevPeriod = 'years'	  then dateadd(YY,(DATEDIFF(YY, 0, @curdatetime)) - @prevNumber,0)
					                                        end
	                                        END
						
	                                        if @toNumber <> 0 
	                                        Begin						
		                                        set @toDateTime = case 
						                                        when @toPeriod = 'minutes'  then DATEADD(ss,-1,DATEADD(MI, (DATEDIFF(MI, 0, @curdatetime)) + @toNumber + 1,0))  -- current min + 1 - 1 sec
						                                        when @toPeriod = 'hours'	then DATEADD(ss,-1,DATEADD(HH, (DATEDIFF(HH, 0, @curdatetime)) + @toNumber + 1,0))  -- next hour		
						                                        when @toPeriod = 'days'		then DATEADD(ss,-1,DATEADD(DD, (DATEDIFF(DD, 0, @curdatetime)) + @toNumber + 1,0))  -- current day + 1 - 1 sec
						                                        when @toPeriod = 'weeks'	then DATEADD(ss, -1,DATEADD(WK, (DATEDIFF(WK, 0, @curdatetime)) + @toNumber, 6))
						                                        when @toPeriod = 'weekends' then DATEADD(ss, -1,DateAdd(WW, @toNumber, (DateAdd(dd, 7-(DATEPART(dw, @curdt)),@curdt)) ) + 2)
						                                        when @toPeriod = 'weeks - weekdays'	then DATEADD(ss, -1,DATEADD(wk, (DATEDIFF(WK, 0, @curdatetime)) + @toNumber, 5))
						                                        when @toPeriod = 'months'	then DATEADD(ss,-1,DATEADD(MM, (DATEDIFF(MM, 0, @curdatetime)) + @toNumber + 1,0))
						                                        when @toPeriod = 'quarters' then DATEADD(ss,-1,DATEADD(QQ, (DATEDIFF(QQ, 0, @curdatetime)) + @toNumber + 1,0))  -- current quarter  + 1 - 1 sec
						                                        when @toPeriod = 'years'	then DATEADD(ss,-1,DATEADD(YY, (DATEDIFF(YY, 0, @curdatetime)) + @toNumber + 1,0))  -- current year + 1 - 1 sec
						                                        end
	                                        END
	
	                                        declare @retVal tinyint
	                                        set @retVal = case when @dt between @fromDateTime and @toDateTime then 1 else 0 end
	
	                                        if @retVal = 1 and @dt < @curdatetime
	                                        begin
		                                        if @prevPeriod = 'weekends' 
			                                        set @retVal = case when datepart(dw,@dt) in (1,7) then 1 else 0 end
		                                        else if @prevPeriod = 'weeks - weekdays' 
			                                        set @retVal = case when datepart(dw,@dt) in (2,3,4,5,6) then 1 else 0 end
	                                        end
	
	                                        if @retVal = 1 and @dt > @curdatetime
	                                        begin
		                                        if @toPeriod = 'weekends' 
			                                        set @retVal = case when datepart(dw,@dt) in (1,7) then 1 else 0 end
		                                        else if @toPeriod = 'weeks - weekdays' 
			                                        set @retVal = case when datepart(dw,@dt) in (2,3,4,5,6) then 1 else 0 end
	                                        end			

	                                        return @retVal						
                                        End	
                                        ";

        #region DateboundaryFunctions
        /* fnDateTimeGetBoundary takes a given date (or today) and gives 
         * the dates in a given span for a given period 
         */

        private const string fnDateTimeGetBoundary_Back = @"CREATE FUNCTION [dbo].[fnDateTimeGetBoundary_Back] 
                                                    (
	                                                    -- Add the parameters for the function here (indate, plusorminus, and string for compute type day, weeks, etc
	                                                    @indate varchar(20),
	                                                    @span int,
	                                                    @typecompute varchar(20),
						                                @nowdatetime varchar(20)
	
                                                    )
                                                    RETURNS datetime
                                                    AS
                                                    BEGIN

	                                                    declare @curdatetime datetime 
	                                                    set @curdatetime = case when @indate = 'today' then cast(@nowdatetime as datetime) else cast(@indate as datetime) end
	                                                    declare @boundarydatetime datetime
	                                                    declare @curdt datetime = DateAdd(dd,0,DATEDIFF(dd, 0, cast(@nowdatetime as datetime)))

	                                                    set @boundarydatetime = case 
							                                                    when @typecompute like 'minute%'  then dateadd(MI,(DATEDIFF(MI, 0, @curdatetime)) - @span,0)
							                                                    when @typecompute like 'hour%'	  then dateadd(HH,(DATEDIFF(HH, 0, @curdatetime)) - @span,0)						
							                                                    when @typecompute like 'day%'	  then dateadd(DD,(DATEDIFF(DD, 0, @curdatetime)) - @span,0)  
							                                                    when @typecompute like 'week%' and @typecompute not like 'weekend%' and @typecompute not like 'weeks - weekday%'	  then DATEADD(WK, (DATEDIFF(WK, 0, @curdatetime)) - @span, 0) -- Monday - 1
							                                                    when @typecompute like 'weekend%' then DateAdd(WW, -1 * @span, (DateAdd(dd, 7-(DATEPART(dw, @curdt)),@curdt))) 
							                                                    when @typecompute like 'weeks - weekday%' then DATEADD(WK, (DATEDIFF(WK, 0, @curdatetime)) - @span, 0) - 1  -- Monday - 1			
							                                                    when @typecompute like 'month%'	  then dateadd(MM,(DATEDIFF(MM, 0, @curdatetime)) - @span,0) 
							                                                    when @typecompute like 'quarter%' then dateadd(QQ,(DATEDIFF(QQ, 0, @curdatetime)) - @span,0) 
							                                                    when @typecompute like 'year%'	  then dateadd(YY,(DATEDIFF(YY, 0, @curdatetime)) - @span,0)
							                                                    else CAST ('00000000' as datetime)
							                                                    end
	
	                                                    RETURN @boundarydatetime

                                                    END
                                                    ";

        private const string fnDateTimeGetBoundary_Forward = @"CREATE FUNCTION [dbo].[fnDateTimeGetBoundary_Forward] 
                                                        (
	                                                        -- Add the parameters for the function here (indate, plusorminus, and string for compute type day, weeks, etc
	                                                        @indate varchar(20),
	                                                        @span int,
	                                                        @typecompute varchar(20),
								                            @nowdatetime varchar(20)
	
                                                        )
                                                        RETURNS datetime
                                                        AS
                                                        BEGIN

	                                                        declare @curdatetime datetime 
	                                                        set @curdatetime = case when @indate = 'today' then cast(@nowdatetime as datetime) else cast(@indate as datetime) end
	                                                        declare @boundarydatetime datetime
	                                                        declare @curdt datetime = DateAdd(dd,0,DATEDIFF(dd, 0, cast(@nowdatetime as datetime)))

	                                                        set @boundarydatetime = case 
								                                                        when @typecompute like 'minute%'  then DATEADD(ms,-1,DATEADD(MI, (DATEDIFF(MI, 0, @curdatetime)) + @span + 1,0))  -- current min + 1 - 1 sec
								                                                        when @typecompute like 'hour%'	then DATEADD(ms,-1,DATEADD(HH, (DATEDIFF(HH, 0, @curdatetime)) + @span + 1,0))  -- next hour		
								                                                        when @typecompute like  'day%'		then DATEADD(MS,-1,DATEADD(DD, (DATEDIFF(DD, 0, @curdatetime)) + @span + 1,0))  -- current day + 1 - 1 sec
								                                                        when @typecompute like  'week%' and @typecompute not like 'weekend%' and @typecompute not like 'weeks - weekday%'	then DATEADD(ms, -1,DATEADD(WK, (DATEDIFF(WK, 0, @curdatetime)) + @span, 6))+1
								                                                        when @typecompute like  'weekend%' then DATEADD(ms, -1,DateAdd(WW, @span, (DateAdd(dd, 7-(DATEPART(dw, @curdt)),@curdt)) ) + 2)
								                                                        when @typecompute like  'weeks - weekday%'	then DATEADD(ms, -1,DATEADD(wk, (DATEDIFF(WK, 0, @curdatetime)) + @span, 5))
								                                                        when @typecompute like  'month%'	then DATEADD(ms,-1,DATEADD(MM, (DATEDIFF(MM, 0, @curdatetime)) + @span + 1,0))
								                                                        when @typecompute like  'quarter%' then DATEADD(ms,-1,DATEADD(QQ, (DATEDIFF(QQ, 0, @curdatetime)) + @span + 1,0))  -- current quarter  + 1 - 1 sec
								                                                        when @typecompute like  'year%'	then DATEADD(ms,-1,DATEADD(YY, (DATEDIFF(YY, 0, @curdatetime)) + @span + 1,0))  -- current year + 1 - 1 sec
								                                                        else CAST ('00000000' as datetime)
							                                                        end
	                                                        RETURN @boundarydatetime

                                                        END";

        private const string fnDateTimeRange_StartEnd = @"CREATE FUNCTION [dbo].[fnDateTimeRange_StartEnd] 
                (
	                -- Add the parameters for the function here (indate, plusorminus, and string for compute type day, weeks, etc
	                @indate varchar(20),
	                @actualtimestamp datetime,
	                @startorend varchar(10),
					@nowdatetime varchar(20)
                )
                RETURNS datetime
                AS
                BEGIN

	                declare @yesterdaystart datetime = cast(cast(cast(@nowdatetime as datetime)-1 as DATE) as datetime)
	                declare @yesterdayend datetime = DATEADD(MS, 998, DATEADD(SECOND, -1,cast(cast(cast(@nowdatetime as datetime) as DATE) as datetime)))

	                declare @todaystart datetime = cast(cast(cast(@nowdatetime as datetime) as DATE) as datetime)
	                declare @todayend datetime = DATEADD(MS, 998, DATEADD(SECOND, -1,cast(cast(cast(@nowdatetime as datetime)+1 as DATE) as datetime)))

	                declare @tomorrowstart  datetime = cast(cast(cast(@nowdatetime as datetime)+1 as DATE) as datetime)
	                declare @tomorrowend datetime = DATEADD(MS, 998, DATEADD(SECOND, -1,cast(cast(cast(@nowdatetime as datetime)+2 as DATE) as datetime)))

	                RETURN 
	                (case 
		                when @indate = '' and @actualtimestamp is not null and @startorend = 'start' then cast(cast(@actualtimestamp as DATE) as DATETIME)
		                when @indate = '' and @actualtimestamp is not null and @startorend = 'end' then DATEADD(MS, 998, DATEADD(SECOND, -1,cast(cast(DATEADD(DAY, 1, cast(@actualtimestamp as DATE)) as DATE) as datetime)))
		
		                when @indate = 'yesterday' and @startorend = 'start' then @yesterdaystart
		                when @indate  = 'yesterday' and @startorend = 'end'	then @yesterdayend

		                when @indate  = 'today' and @startorend = 'start' then @todaystart
		                when @indate  = 'today' and @startorend = 'end' then @todayend

		                when @indate  = 'tomorrow' and @startorend = 'start' then @tomorrowstart
		                when @indate  = 'tomorrow' and @startorend = 'end' then @tomorrowend

		                else cast('1900-01-01' as datetime)
	                end)
	
                END
                ";

        #endregion

        #region ValtaToUtils

        /// <summary>
        /// Ensures table tname exists, running createtablesql only when check_table_exist reports
        /// it missing. An existing table is left untouched even if its structure differs from
        /// createtablesql. The method returns true or throws; it never returns false.
        /// </summary>
        public static bool check_create_table(String tname, string createtablesql)
        {

            bool retval = check_table_exist(tname);
            if (!retval)
            {

                // The create statement is passed with no parameters, so createtablesql must be
                // complete DDL.
                BaseDAL.Execute(createtablesql, null);
                // Re-checks after the create, so a statement that runs without error but creates
                // no object named tname is still caught below.
                retval = check_table_exist(tname);
            }
            // The message includes both the name and the full DDL, so a bootstrap failure shows
            // exactly which statement did not produce the object.
            if (!retval)
                throw new Exception("BOOTSTRAP ERROR STOP STOP - Cannot Create Table " + tname + "::::" + createtablesql);
            return retval;
        }


        /// <summary>
        /// Does the same check, create and re-check as check_create_table, but for views, using
        /// check_view_exist. An existing view is never altered.
        /// </summary>
        public static bool check_create_view(String vname, string createviewsql)
        {
            bool retval = check_view_exist(vname);
            if (!retval)
            {
                BaseDAL.Execute(createviewsql, null);
                retval = check_view_exist(vname);
            }
            if (!retval)
                throw new Exception("BOOTSTRAP ERROR STOP STOP - Cannot Create View " + vname + "::::" + createviewsql);
            return retval;
        }


        /// <summary>
        /// Returns whether an object named vname with xtype 'V' exists in sysobjects. The match is
        /// on name alone, so the schema is not considered.
        /// </summary>
        public static bool check_view_exist(string vname)
        {
            string sql = string.Empty;
            try
            {
                // The batch always returns exactly one row with 0 or 1, and Query<int> reads it as
                // the result.
                sql = $@"if not exists (select * from sysobjects where name=@viewname and xtype='V')
                            select 0
							else
							select 1";
                // vname is sent as the @viewname parameter rather than being concatenated into the
                // SQL.
                var parameters = new Dictionary<string, object>{
                    { "viewname", vname}
                };
                // Convert.ToBoolean maps 1 to true and 0 to false. FirstOrDefault yields 0, and so
                // false, if no row comes back.
                return Convert.ToBoolean(Query<int>(sql, parameters).FirstOrDefault());

            }
            catch (SqlException ex)
            {
                // Wraps SQL errors in a FoundationsException whose message carries both the SQL
                // text and the original exception text. The SQL text is also stored under
                // Data["SQLString"].
                var exc = new FoundationsException("SQL WITH BAD DATA", "We ran into issue running into following: " + sql + ex?.ToString(), false);
                exc.Data["SQLString"] = sql;
                throw exc;
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }
        /// <summary>
        /// Works like check_view_exist but looks for xtype 'P', which is a stored procedure.
        /// SqlException is not wrapped here, so callers see it through the general catch.
        /// </summary>
        public static bool check_procedure_exist(string pname)
        {
            try
            {

                string sql = $@"if not exists (select * from sysobjects where name=@procedurename and xtype='P')
                            select 0
							else
							select 1";
                var parameters = new Dictionary<string, object>{
                    { "procedurename", pname}
                };
                return Convert.ToBoolean(Query<int>(sql, parameters).FirstOrDefault());

            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        /// <summary>
        /// Lists the columns of tableName as "name type" lines, one per column, in the order
        /// INFORMATION_SCHEMA returns them. A missing table gives an empty string rather than an
        /// error. Only TABLE_NAME is filtered, so same-named tables in several schemas have their
        /// columns merged.
        /// </summary>
        public static string GetTableStructure(string tableName)
        {
            string query = string.Empty;
            try
            {
                query = @"SELECT COLUMN_NAME, DATA_TYPE
                FROM INFORMATION_SCHEMA.COLUMNS
                WHERE TABLE_NAME = @tableName";
                var parameters = new Dictionary<string, object>
                {
                    { "tableName", tableName }
                };

                // Unlike the existence checks, this uses the DataSet overload of Query, so rows
                // are read by column name.
                DataSet result = Query(query, parameters);

                StringBuilder columnList = new StringBuilder();

                // Guards against a null result, no tables or no rows; each of these falls through
                // to the empty StringBuilder.
                if (result != null && result.Tables.Count > 0 && result.Tables[0].Rows.Count > 0)
                {

                    foreach (DataRow row in result.Tables[0].Rows)
                    {
                        // DBNull values become empty strings, and the check below drops any row
                        // where either name or type ended up empty.
                        string columnName = row["COLUMN_NAME"] != DBNull.Value ? row["COLUMN_NAME"].ToString() : "";
                        string dataType = row["DATA_TYPE"] != DBNull.Value ? row["DATA_TYPE"].ToString() : "";

                        if (!string.IsNullOrEmpty(columnName) && !string.IsNullOrEmpty(dataType))
                        {
                            columnList.AppendLine($"{columnName} {dataType}");
                        }
                    }
                }

                return columnList.ToString();
            }
            catch (SqlException ex)
            {
                // Only ex.Message goes into the wrapped exception. The query text is kept
                // separately under Data["SQLString"].
                var exc = new FoundationsException("SQL WITH BAD DATA", "An error occurred while retrieving table structure: " + ex.Message, false);
                exc.Data["SQLString"] = query;
                throw exc;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Drops tableName. The name is inserted into the statement as given, because DDL object
        /// names cannot be sent as SQL parameters. The caller must therefore pass a valid
        /// identifier, bracketed if it needs to be.
        /// </summary>
        public static void DropTable(string tableName)
        {
            string query = string.Empty;
            try
            {
                // query is assigned inside the try so that the catch below can report the exact
                // statement that failed.
                query = "DROP TABLE " + tableName;
                BaseDAL.Execute(query, null);
            }
            catch (SqlException ex)
            {
                var exc = new FoundationsException("SQL WITH BAD DATA", "An error occurred while dropping table: " + ex.Message, false);
                exc.Data["SQLString"] = query;
                throw exc;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Replaces the default constraint on tname.colname unless check_constraint_exists already
        /// reports one with constraintvalue. Any existing default is dropped first and then
        /// updatesql runs. The order matters: in SQL Server a column can hold only one default
        /// constraint, so adding a new default while the old one exists would fail.
        /// </summary>
        public static void UpdateConstraint(string tname, string colname, string constraintvalue, string updatesql)
        {
            #region UpdateConstraint
            // When the expected constraint is already present the method does nothing, so repeated
            // bootstrap runs leave the schema unchanged.
            if (check_constraint_exists(tname, colname, constraintvalue))
            {
                //do nothing
            }
            else
            {

                // The batch looks up the name of the default constraint on the column in the dbo
                // schema through the sys catalog views. It then builds an ALTER TABLE ... DROP
                // CONSTRAINT statement and runs it with dynamic SQL, because a constraint name
                // cannot be a parameter.
                string sql = @" 
                                        declare @schema_name nvarchar(256)
                                        declare @Command  nvarchar(1000)

                                        set @schema_name = N'dbo'

                                        select @Command = 'ALTER TABLE ' + @schema_name + '.[' + @table_name + '] DROP CONSTRAINT ' + d.name
                                        from sys.tables t
                                        join sys.default_constraints d on d.parent_object_id = t.object_id
                                        join sys.columns c on c.object_id = t.object_id and c.column_id = d.parent_column_id
                                        where t.name = @table_name
                                        and t.schema_id = schema_id(@schema_name)
                                        and c.name = @col_name


                                        execute (@Command)


                                        ";

                // The keys become @table_name and @col_name in the batch above. The schema is
                // fixed to dbo inside the SQL.
                var param = new Dictionary<string, object>
                {
                    { "table_name",tname},
                    { "col_name",colname}
                };

                BaseDAL.Execute(sql, param, 0);
                // updatesql runs only after the drop and has no parameters, so it must be a
                // complete statement that adds the new constraint.
                BaseDAL.Execute(updatesql, null, 0);
            }
            #endregion
        }

        /// <summary>
        /// Brings AdminTools up to the expected shape, making Available a bit NOT NULL column with
        /// a default of 1 and adding DisplayName. Each step is guarded by a column check, so
        /// running it again on an updated table changes nothing.
        /// </summary>
        public static void ModifyAdminToolsTable()
        {
            string Sql;
            string tname = "AdminTools";
            string field = "Available";

            // When Available exists with a non-bit type, it is dropped and re-created rather than
            // altered. Its old values are lost and every row is reset to 1. GetColumnType is only
            // reached when the column exists, so its null result for a missing column is never
            // compared here.
            if (check_column_exist(tname, field) == true && GetColumnType(tname, field) != "bit")
            {
                Sql = "ALTER TABLE " + tname + " DROP COLUMN " + field;
                runsql(Sql);

                // WITH VALUES applies the default of 1 to existing rows. Together with NOT NULL,
                // the column is added without failing on a table that already holds data.
                Sql = $@"ALTER TABLE {tname} ADD {field} bit NOT NULL
                        CONSTRAINT avl_constraint DEFAULT (1) WITH VALUES";
                runsql(Sql);
            }
            else if (!check_column_exist(tname, field))
            {
                // Handles the case where Available is missing entirely. A column that is already
                // bit falls through both branches and is left alone.
                Sql = $@"ALTER TABLE {tname} ADD {field} bit NOT NULL
                        CONSTRAINT avl_constraint DEFAULT (1) WITH VALUES";
                runsql(Sql);
            }

            field = "DisplayName";
            // DisplayName is added as nullable first, so the ALTER works on existing rows. The
            // UPDATE then fills it.
            if (!check_column_exist(tname, field))
            {
                Sql = $"ALTER TABLE {tname} ADD {field} nvarchar(50) NULL";
                runsql(Sql);
                // The copy from ToolSPName runs only in the same pass that adds the column, so
                // later edits to DisplayName are not overwritten on later runs.
                Sql = $"UPDATE {tname} SET {field} = ToolSPName";
                runsql(Sql);
            }
        }

        /// <summary>
        /// Returns the INFORMATION_SCHEMA DATA_TYPE of the column, such as "bit" or "nvarchar"
        /// without a length. It returns null when no table or column matches, because
        /// FirstOrDefault on strings yields null.
        /// </summary>
        public static string GetColumnType(string tableName, string columnName)
        {
            string query = @"SELECT DATA_TYPE 
                            FROM INFORMATION_SCHEMA.COLUMNS
                            WHERE 
                            TABLE_NAME = @tableName AND 
                            COLUMN_NAME = @columnName";
            var parameters = new Dictionary<string, object>
            {
                { "tableName", tableName },
                { "columnName", columnName }
            };
            string dataType = Query<string>(query, parameters).FirstOrDefault();
            return dataType;
        }

        /// <summary>
        /// Switches a fixed set of dashboard, drill-through and visual-unit rows on or off in one
        /// batch. Deleted is set to 'Y' or 'N', and isDefault to 0 or 1 for the listed ids. Both
        /// branches touch the same rows with fixed values, so repeating a call has no further
        /// effect and each branch undoes the other.
        /// </summary>
        public static void UpdateAFHConfiguration(bool isAFHDisabled)
        {
            string sql;
            if (isAFHDisabled)
            {
                // The statements are joined with semicolons and sent to runsql as a single string,
                // so they run as one batch.
                sql = "UPDATE DashBoard SET Deleted = 'Y' WHERE Name = 'Ask For Help';" +
                    "UPDATE MetaDataDrillThruSet SET isDefault = 0 WHERE Id IN(40, 41, 45);" +
                    "Update VisualUnit Set Deleted = 'Y' where Name = 'Help Requests';" +
                    "Update VisualUnit Set Deleted = 'Y' where Name = 'My Help Requests (Created by me)';" +
                    "Update VisualUnit Set Deleted = 'Y' where Name = 'My Help Requests (Assigned to me)';" +
                    "Update VisualUnit Set Deleted = 'Y' where Name = 'Tickets Due today and tomorrow';";

                runsql(sql);
            }
            else
            {
                // This branch mirrors the disabled branch statement for statement, with the
                // opposite values; any row added to one list needs adding to the other.
                sql = "UPDATE DashBoard SET Deleted = 'N' WHERE Name = 'Ask For Help';" +
                    "UPDATE MetaDataDrillThruSet SET isDefault = 1 WHERE Id IN(40, 41, 45);" +
                    "Update VisualUnit Set Deleted = 'N' where Name = 'Help Requests';" +
                    "Update VisualUnit Set Deleted = 'N' where Name = 'My Help Requests (Created by me)';" +
                    "Update VisualUnit Set Deleted = 'N' where Name = 'My Help Requests (Assigned to me)';" +
                    "Update VisualUnit Set Deleted = 'N' where Name = 'Tickets Due today and tomorrow'; ";

                runsql(sql);
            }
        }
        #endregion
    }
}
