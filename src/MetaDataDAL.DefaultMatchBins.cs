/*
 * Builds the in-memory catalogue of default match bins. Each bin pairs two SQL Server expressions:
 * SqlColumnName turns a column value into a display label, and SqlGroupNumber turns it into a
 * grouping key. Entries are grouped by HLDataType: Common (durations counted in seconds), Age,
 * Date, Numeric, Units, Decimal, Percentage and Alpha. A single DTO is mutated and cloned into the
 * list after each setup, so any property that is not reassigned (DataType, Description, Default,
 * SortOrder) carries into the entries that follow. The expressions name the column only through
 * the token [AliasName1].[[ColumnName1]], never a concrete table or column.
 */
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using System;
using System.Collections.Generic;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataLayer
{
    public partial class MetaDataDAL : BaseDAL
    {
        #region initialize pre-populated values
        /// <summary>
        /// Static, so it fills the shared field for the whole class. The field is assigned a fresh
        /// list first, so calling it again replaces the catalogue instead of appending a second
        /// copy. Entries appear in the list in the order of the Add calls below.
        /// </summary>
        public static void PrePopulateDefaultMatchBin()
        {
            // Any list built by an earlier call is dropped here, before the first Add.
            _internaldefaultmatchbinlist = new List<DTO_MetaDataBin>();
            // One working object is reused for every entry. Each Add stores what Clone returns,
            // and dto is then changed in place for the next bin, so field values left untouched
            // flow forward.
            DTO_MetaDataBin dto = new();
            // Set once and never given another value in this method, so every bin in the list is
            // an Attribute bin.
            dto.SqlDataType = HelperDAL.SqlDataType.Attribute;

            
            // SqlColumnText stays empty for every entry built here. The later assignments in the
            // Age and Date groups set the same empty text again.
            dto.SqlColumnText = "";
            /* Not used by search results, has SqlMatchType manually written in AdhocDAL */
            dto.DataType = HLDataType.Common;
            // First Common bin. The Common expressions after this one divide by 30, 60, 3600 or
            // 86400, so they treat the column as a count of seconds.
            dto.Id = 90905;
            dto.Name = "Available/Missing";
            dto.FieldNameSuffix = "";
            // A non-null value gives label 'Available' and group '1'. Null gives 'Missing' and
            // '0'. Those are the only two groups this bin can produce.
            dto.SqlColumnName = "case when [AliasName1].[[ColumnName1]] is not null then 'Available' else 'Missing' end";
            dto.SqlGroupNumber = "case when [AliasName1].[[ColumnName1]] is not null then '1' else '0' end";
            // The clone is what enters the list. The next lines overwrite Id, Name and the SQL on
            // the same dto.
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)dto.Clone());

            dto.Id = 90909;
            dto.Name = "30 sec interval";
            dto.FieldNameSuffix = "";
            // Label is the lower edge of a 30-second bin, and group is the bin index. For an
            // integer value of 75, 75 / 30 = 2, so the label is 2 * 30 = '60s' and the group is
            // '2'.
            dto.SqlColumnName = "cast (((FLOOR([AliasName1].[[ColumnName1]] / 30))) * 30 as varchar(12)) + 's'";
            dto.SqlGroupNumber = "cast ((FLOOR([AliasName1].[[ColumnName1]] / 30)) as varchar(12))";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)dto.Clone());

            dto.Id = 90910;
            dto.Name = "1 min interval";
            dto.FieldNameSuffix = "";
            // Multiplying by 1 keeps the whole-minute count as the label. For 75 seconds, 75 / 60
            // = 1, so the label is '1 min' and the group is '1'.
            dto.SqlColumnName = "cast (((FLOOR([AliasName1].[[ColumnName1]] / 60))) * 1 as varchar(12)) + ' min'";
            dto.SqlGroupNumber = "cast ((FLOOR([AliasName1].[[ColumnName1]] / 60)) as varchar(12))";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)dto.Clone());

            dto.Id = 90915;
            dto.Name = "5 min interval";
            dto.FieldNameSuffix = "";
            // 300-second bins labelled in minutes. For 700 seconds, 700 / 300 = 2, so the label is
            // 2 * 5 = '10 min' and the group is '2'.
            dto.SqlColumnName = "cast (((FLOOR([AliasName1].[[ColumnName1]] / (60 * 5)))) * 5 as varchar(12)) + ' min'";
            dto.SqlGroupNumber = "cast ((FLOOR([AliasName1].[[ColumnName1]] / (60 * 5))) as varchar(12))";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)dto.Clone());

            dto.Id = 90930;
            dto.Name = "Half hour interval";
            dto.FieldNameSuffix = "";
            // 1800-second bins. For 4000 seconds, 4000 / 1800 = 2, so the label is 2 * 30 = '60
            // min' and the group is '2'.
            dto.SqlColumnName = "cast (((FLOOR([AliasName1].[[ColumnName1]] / (60 * 30)))) * 30 as varchar(12)) + ' min'";
            dto.SqlGroupNumber = "cast ((FLOOR([AliasName1].[[ColumnName1]] / (60 * 30))) as varchar(12))";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)dto.Clone());

            dto.Id = 90940;
            dto.Name = "Hourly interval";
            dto.FieldNameSuffix = "";
            // No multiplier, so the label is the whole-hour count. For 7300 seconds, 7300 / 3600 =
            // 2, giving '2 hr' and group '2'.
            dto.SqlColumnName = "cast (((FLOOR([AliasName1].[[ColumnName1]] / (60 * 60))))  as varchar(12)) + ' hr'";
            dto.SqlGroupNumber = "cast ((FLOOR([AliasName1].[[ColumnName1]] / (60 * 60))) as varchar(12))";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)dto.Clone());

            dto.Id = 90960;
            dto.Name = "12 hour interval";
            dto.FieldNameSuffix = "";
            // 43200-second bins labelled by their starting hour. For 100000 seconds, 100000 /
            // 43200 = 2, so the label is 2 * 12 = '24 hr' and the group is '2'.
            dto.SqlColumnName = "cast (((FLOOR([AliasName1].[[ColumnName1]] / (60 * 60 * 12)))) * 12  as varchar(12)) + ' hr'";
            dto.SqlGroupNumber = "cast ((FLOOR([AliasName1].[[ColumnName1]] / (60 * 60 * 12))) as varchar(12))";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)dto.Clone());

            dto.Id = 90970;
            dto.Name = "24 hour interval";
            dto.FieldNameSuffix = "";
            // 86400-second bins labelled in hours. For 200000 seconds, 200000 / 86400 = 2, so the
            // label is '48 hr' and the group is '2'.
            dto.SqlColumnName = "cast (((FLOOR([AliasName1].[[ColumnName1]] / (60 * 60 * 24)))) * 24  as varchar(12)) + ' hr'";
            dto.SqlGroupNumber = "cast ((FLOOR([AliasName1].[[ColumnName1]] / (60 * 60 * 24))) as varchar(12))";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)dto.Clone());

            dto.Id = 90980;
            dto.Name = "1 day interval";
            dto.FieldNameSuffix = "";
            // Same division and same group numbers as the 24-hour bin; only the label differs. For
            // 200000 seconds it gives '2 day'.
            dto.SqlColumnName = "cast (((FLOOR([AliasName1].[[ColumnName1]] / (60 * 60 * 24))))  as varchar(12)) + ' day'";
            dto.SqlGroupNumber = "cast ((FLOOR([AliasName1].[[ColumnName1]] / (60 * 60 * 24))) as varchar(12))";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)dto.Clone());

            dto.Id = 90987;
            dto.Name = "7 day interval";
            dto.FieldNameSuffix = "";
            // Labels a seven-day span for a seconds value; null gives 'Unknown'. For an int
            // column, 1,000,000 seconds is 11 whole days, and 11 / 7 * 7 = 7, so the label is '7+
            // to 14 days'. For -600,000, the first part divides by a negative day to get 6, and 6
            // / 7 * 7 + 7 = 7. The second part is -6 / 7 * 7 = 0, which gives '-7 to 0 days'.
            dto.SqlColumnName = @"case
                       when ([AliasName1].[[ColumnName1]] is null) then 'Unknown'
			           when [AliasName1].[[ColumnName1]] < 0 then '-'+ cast ((((FLOOR(([AliasName1].[[ColumnName1]] / (-1 * (60 * 60 * 24))))) / 7 ) * 7)+7 as varchar(12)) + ' to ' + cast ((((FLOOR([AliasName1].[[ColumnName1]]/  (60 * 60 * 24)))) / 7 ) *7   as varchar(12)) + ' days'
                       else cast ((((FLOOR([AliasName1].[[ColumnName1]] / (60 * 60 * 24)))) / 7 ) * 7  as varchar(12)) + '+ to ' + cast ((((FLOOR([AliasName1].[[ColumnName1]] / (60 * 60 * 24)))) / 7 ) *7 +7 as varchar(12)) + ' days' end ";
            // Group key matching the label, with null as '-99999'. Integer division truncates, so
            // -600,000 gives -6 / 7 * 7 - 7 = '-7', and 1,000,000 gives 11 / 7 * 7 = '7'. Positive
            // values above 8 weeks (4,838,400 seconds) all fall into group '99999', while their
            // labels still name the exact span.
            dto.SqlGroupNumber = @" case
                                        when([AliasName1].[[ColumnName1]] is null) then '-99999'
                                        when([AliasName1].[[ColumnName1]] < 0) then cast( [AliasName1].[[ColumnName1]]/ (60 * 60 * 24) / 7 * 7 - 7 as varchar(12))
                                        when ([AliasName1].[[ColumnName1]] < -1 * 60 * 60 * 24 * 7 * 8)  then '-99999'
                                        when([AliasName1].[[ColumnName1]] > 60 * 60 * 24 * 7 * 8)  then '99999'
                                        else cast ([AliasName1].[[ColumnName1]] / (60 * 60 * 24) / 7 * 7 as varchar(12))
                                     end ";
            // Adds the seven-day bin. The same dto is reshaped next with 14 in place of 7.
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)dto.Clone());

            dto.Id = 90988;
            dto.Name = "14 day interval";
            dto.FieldNameSuffix = "";
            // Same shape as the seven-day label with 14-day steps. For 2,000,000 seconds there are
            // 23 whole days, and 23 / 14 * 14 = 14, so the label is '14+ to 28 days'. Null gives
            // 'Unknown'.
            dto.SqlColumnName = @"case
                       when ([AliasName1].[[ColumnName1]] is null) then 'Unknown'
			           when [AliasName1].[[ColumnName1]] < 0 then '-'+ cast ((((FLOOR(([AliasName1].[[ColumnName1]] / (-1 * (60 * 60 * 24))))) / 14 ) * 14)+14 as varchar(12)) + ' to ' + cast ((((FLOOR([AliasName1].[[ColumnName1]]/  (60 * 60 * 24)))) / 14 ) *14   as varchar(12)) + ' days'
                       else cast ((((FLOOR([AliasName1].[[ColumnName1]] / (60 * 60 * 24)))) / 14 ) * 14  as varchar(12)) + '+ to ' + cast ((((FLOOR([AliasName1].[[ColumnName1]] / (60 * 60 * 24)))) / 14 ) *14 +14 as varchar(12)) + ' days' end ";
            // For 2,000,000 seconds the group is 23 / 14 * 14 = '14'. The positive cap is 14 * 8
            // days (9,676,800 seconds); anything above it shares group '99999'. Null maps to
            // '-99999'.
            dto.SqlGroupNumber = @" case
                                        when([AliasName1].[[ColumnName1]] is null) then '-99999'
                                        when([AliasName1].[[ColumnName1]] < 0) then cast( [AliasName1].[[ColumnName1]]/ (60 * 60 * 24) / 14 * 14 - 14 as varchar(12))
                                        when ([AliasName1].[[ColumnName1]] < -1 * 60 * 60 * 24 * 14 * 8)  then '-99999'
                                        when([AliasName1].[[ColumnName1]] > 60 * 60 * 24 * 14 * 8)  then '99999'
                                        else cast ([AliasName1].[[ColumnName1]] / (60 * 60 * 24) / 14 * 14 as varchar(12))
                                     end ";
            // Adds the 14-day bin. The 30-day bin reuses this dto next.
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)dto.Clone());

            dto.Id = 90990;
            dto.Name = "30 day interval";
            dto.FieldNameSuffix = "";
            // Thirty-day spans. For 5,000,000 seconds there are 57 whole days, and 57 / 30 * 30 =
            // 30, so the label is '30+ to 60 days'. Null gives 'Unknown'.
            dto.SqlColumnName = @"case
                    when ([AliasName1].[[ColumnName1]] is null) then 'Unknown'
			        when [AliasName1].[[ColumnName1]] < 0 then '-'+ cast ((((FLOOR([AliasName1].[[ColumnName1]]/ (-1 * (60 * 60 * 24))))) / 30 ) *30 +30 as varchar(12)) + ' to ' + cast ((((FLOOR([AliasName1].[[ColumnName1]] / (60 * 60 * 24)))) / 30 ) * 30  as varchar(12)) + ' days'
                    else cast ((((FLOOR([AliasName1].[[ColumnName1]] / (60 * 60 * 24)))) / 30 ) * 30  as varchar(12)) + '+ to ' + cast ((((FLOOR([AliasName1].[[ColumnName1]] / (60 * 60 * 24)))) / 30 ) *30 +30 as varchar(12)) + ' days' end ";
            // The cap here is six 30-day periods (15,552,000 seconds), not eight as in the 7 and
            // 14 day bins. Larger positive values share '99999'. For 5,000,000 seconds the group
            // is '30'.
            dto.SqlGroupNumber = @" case
                                        when([AliasName1].[[ColumnName1]] is null) then '-99999'
                                        when([AliasName1].[[ColumnName1]] < 0) then cast ([AliasName1].[[ColumnName1]] / (60 * 60 * 24) / 30 * 30 - 30 as varchar(12))
                                        when([AliasName1].[[ColumnName1]] <-1*( 60 * 60 * 24 * 30 * 6))  then '-99999'
                                        when([AliasName1].[[ColumnName1]] > 60 * 60 * 24 * 30 * 6)  then '99999'
                                        else cast ([AliasName1].[[ColumnName1]] / (60 * 60 * 24) / 30 * 30 as varchar(12))
                                     end  ";
            // Last Common entry. DataType is switched below, so the following bins belong to Age.
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)dto.Clone());


            /* Nominal Age */

            dto.DataType = HLDataType.Age;
            // Reassigns the same Attribute value already set at the start.
            dto.SqlDataType = HelperDAL.SqlDataType.Attribute;
            /* Not used by search results, has SqlMatchType manually written in AdhocDAL */
            dto.SqlColumnText = "";

            // Age bins reuse the Available/Missing expressions from Common under a different Id
            // and DataType.
            dto.Id = 80105;
            dto.Name = "Available/Missing";
            dto.FieldNameSuffix = "";
            dto.SqlColumnName = "case when [AliasName1].[[ColumnName1]] is not null then 'Available' else 'Missing' end";
            dto.SqlGroupNumber = "case when [AliasName1].[[ColumnName1]] is not null then '1' else '0' end";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)dto.Clone());


            // Age in Years is the only bin in this method with Default set to true. The flag is
            // cleared again right after this entry is added.
            dto.Id = 80110;
            dto.Name = "Age in Years";
            dto.Default = true;
            dto.FieldNameSuffix = "";
            // The raw value is shown with a suffix: 42 gives label '42 yrs' and group '42'.
            dto.SqlColumnName = "cast ([AliasName1].[[ColumnName1]] as varchar(12)) + ' yrs'";
            dto.SqlGroupNumber = "cast ([AliasName1].[[ColumnName1]] as varchar(12))";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)dto.Clone());

            // Must be reset here, otherwise every later clone would also be marked Default.
            dto.Default = false;
            dto.Id = 80120;
            dto.Name = "5 year";
            dto.FieldNameSuffix = "";
            // Five-year bands. For 42, 42 / 5 = 8, so the label is 8 * 5 = '40 yrs' and the group
            // is '8'.
            dto.SqlColumnName = "cast (FLOOR([AliasName1].[[ColumnName1]] / 5) * 5 as varchar(12)) + ' yrs'";
            dto.SqlGroupNumber = "cast (FLOOR([AliasName1].[[ColumnName1]] / 5) as varchar(12))";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)dto.Clone());


            /* Date */
            dto.DataType = HLDataType.Date;

            dto.SqlDataType = HelperDAL.SqlDataType.Attribute;
            /* Not used by search results, has SqlMatchType manually written in AdhocDAL */
            dto.SqlColumnText = "";

            // Already false since the 5-year entry. Setting it again keeps the Date group
            // independent of the Age entries above it.
            dto.Default = false;

            // Date bins start here. They use SQL Server date functions, so the column is expected
            // to hold a date or datetime.
            dto.Id = 40905;
            dto.Name = "Available/Missing";
            dto.FieldNameSuffix = "";
            dto.SqlColumnName = "case when [AliasName1].[[ColumnName1]] is not null then 'Available' else 'Missing' end";
            dto.SqlGroupNumber = "case when [AliasName1].[[ColumnName1]] is not null then '1' else '0' end";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)dto.Clone());

            dto.Id = 40910;
            dto.Name = "Hour Chronological";
            dto.Description = "Real-time rolling window of past few hours of data";
            // The label is only the hour of day (0 to 23), but the group counts hours since SQL
            // Server's base date (date 0, 1900-01-01). So 15:00 on two different days gets two
            // groups that share the label '15'.
            dto.SqlColumnName = "cast(DATEPART(Hour,[AliasName1].[[ColumnName1]]) as varchar(33))";
            dto.SqlGroupNumber = "cast(DATEDIFF(Hour,0,[AliasName1].[[ColumnName1]]) as varchar(33))";
            // Adds the bin. Description is cleared right after, so this text stays with this entry
            // only.
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)dto.Clone());

            dto.Description = "";
            dto.Id = 40010;
            dto.Name = "Trend Year-Month";
            // The label is the year and month name. The group counts months since the base date,
            // so groups sort chronologically even though month names would not sort in order as
            // text.
            dto.SqlColumnName = "cast(DATENAME(year,[AliasName1].[[ColumnName1]]) as varchar)  + ' - ' +  DateName(MM,[AliasName1].[[ColumnName1]])";
            dto.SqlGroupNumber = "cast(DATEDIFF(MM,0,[AliasName1].[[ColumnName1]]) as varchar)";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)dto.Clone());

            dto.Id = 40020;
            dto.Name = "Trend Year-Quarter";
            // The label reads like 'Y Q3'. The group counts quarters since the base date, which
            // keeps consecutive quarters in order across years.
            dto.SqlColumnName = "cast(DATENAME(year,[AliasName1].[[ColumnName1]]) as varchar)  + ' Q' +  cast(DatePart(QQ,[AliasName1].[[ColumnName1]]) as varchar)";
            dto.SqlGroupNumber = "cast(DATEDIFF(QQ,0,[AliasName1].[[ColumnName1]]) as varchar)";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)dto.Clone());

            dto.Id = 40025;
            dto.Name = "Trend US Govt Year-Quarter";
            // A fourth-quarter value is moved to the next year and every quarter is shifted by
            // one. A value in October of year Y becomes 'Y+1 GQ1', and a value in Q1 of Y becomes
            // 'Y GQ2', because (1 % 4) + 1 = 2.
            dto.SqlColumnName = "cast(" +
                /* Govt year starts in Q4 */
                    "  case" + " when DatePart(QQ,[AliasName1].[[ColumnName1]]) = 4" +
                    " then DATEPART(year,[AliasName1].[[ColumnName1]]) + 1" +
                    " else DATEPART(year,[AliasName1].[[ColumnName1]]) end " +
                    " as varchar)  + ' GQ' +  cast((DatePart(QQ,[AliasName1].[[ColumnName1]]) % 4) + 1 as varchar)";
            // The base date falls in a first quarter, so DATEDIFF(QQ,0,x) % 4 is the quarter minus
            // one, and the group works out to year * 4 + quarter. Q4 of Y gives Y*4+4, which sorts
            // before Q1 of Y+1 at (Y+1)*4+1, matching the label order GQ1 then GQ2.
            dto.SqlGroupNumber = "cast((DATEDIFF(QQ,0,[AliasName1].[[ColumnName1]]) % 4 ) + (DATEPART(year,[AliasName1].[[ColumnName1]]) * 4) + 1 as varchar)";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)dto.Clone());

            dto.Id = 40030;
            dto.Name = "Date Sequence";
            // Casting to date drops the time, and casting that to varchar yields the yyyy-mm-dd
            // form. The group is whole days since the base date.
            dto.SqlColumnName = "cast(cast([AliasName1].[[ColumnName1]] as date) as varchar)";
            dto.SqlGroupNumber = "cast(DATEDIFF(dd,0,[AliasName1].[[ColumnName1]]) as varchar)";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)dto.Clone());

            dto.Id = 40040;
            dto.Name = "Date Sequence With Day of Week";
            // Convert style 101 gives mm/dd/yyyy, followed by the weekday name. The group
            // expression is the same as Date Sequence, so both bins split rows into the same days.
            dto.SqlColumnName = "convert(varchar(12), [AliasName1].[[ColumnName1]], 101) + ' ' + DATENAME(dw, [AliasName1].[[ColumnName1]])";
            dto.SqlGroupNumber = "cast(DATEDIFF(dd,0,[AliasName1].[[ColumnName1]]) as varchar)";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)dto.Clone());

            dto.Id = 40050;
            dto.Name = "Year";
            // Label and group are the same four-digit year text.
            dto.SqlColumnName = "cast(DATEPART(year,[AliasName1].[[ColumnName1]]) as varchar)";
            dto.SqlGroupNumber = "cast(DATEPART(year,[AliasName1].[[ColumnName1]]) as varchar)";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)dto.Clone());

            dto.Id = 40055;
            dto.Name = "Quarter";
            // The label is 'Q1' to 'Q4' and the group is '1' to '4', so quarters from different
            // years are merged into one group.
            dto.SqlColumnName = "'Q' + cast(DATEPART(qq,[AliasName1].[[ColumnName1]]) as varchar)";
            dto.SqlGroupNumber = "cast(DATEPART(qq,[AliasName1].[[ColumnName1]]) as varchar)";
            // Only this entry uses Numeric. The next entry sets Alpha back, so the setting does
            // not spread further.
            dto.SortOrder = SortOrder.Numeric;
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)dto.Clone());

            // Restores Alpha, which the Date bins before Quarter already carried.
            dto.SortOrder = SortOrder.Alpha;
            dto.Id = 40057;
            dto.Name = "US Govt Quarter";
            // Q4 maps to 'GQ1', because 4 % 4 + 1 = 1. Q1 to Q3 map to 'GQ2' through 'GQ4'.
            dto.SqlColumnName = "'GQ' + " +
                /* Govt quarters start at Q4 of previous year */
                "cast((DATEPART(qq,[AliasName1].[[ColumnName1]]) % 4) + 1  as varchar)";
            // The label repeats every year, and the group follows it, so Q1 of two different years
            // falls in one group under the same text.
            dto.SqlGroupNumber = "cast((DATEPART(qq,[AliasName1].[[ColumnName1]]) % 4) + 1 as varchar)";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)dto.Clone());

            dto.Id = 40060;
            dto.Name = "Month";
            // Label is the full month name, whose text depends on the session language.
            dto.SqlColumnName = "DATENAME(month,[AliasName1].[[ColumnName1]])";
            // Zero-pads the month to two characters, so 3 becomes '03'. As text, '03' then sorts
            // before '10', which an unpadded '3' would not.
            dto.SqlGroupNumber = "RIGHT('00' + CONVERT(NVARCHAR(2), DATEPART(MONTH, [AliasName1].[[ColumnName1]])), 2)";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)dto.Clone());

            dto.Id = 40070;
            dto.Name = "Day of Month";
            // Day number without padding is used for display only.
            dto.SqlColumnName = "cast(DATEPART(DD,[AliasName1].[[ColumnName1]]) as varchar)";
            // Padded like the month group: day 7 becomes '07', so text order matches day order.
            dto.SqlGroupNumber = "RIGHT('00' + CONVERT(NVARCHAR(2), DATEPART(DD, [AliasName1].[[ColumnName1]])), 2)";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)dto.Clone());

            dto.Id = 40080;
            dto.Name = "Day of Week";
            // DATENAME(weekday) returns the day name in the session language.
            dto.SqlColumnName = "DATENAME(weekday,[AliasName1].[[ColumnName1]])";
            // The DATEPART(dw) number depends on the SQL Server DATEFIRST setting, so which
            // weekday is '1' can change with session settings.
            dto.SqlGroupNumber = "cast(DATEPART(dw,[AliasName1].[[ColumnName1]]) as varchar(20))";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)dto.Clone());

            dto.Id = 40100;
            dto.Name = "Week Number (Start date of Week)";
            // Numeric sort for this entry only; Hour below resets it to Alpha.
            dto.SortOrder = SortOrder.Numeric;
            /*
                * This is a bit of a hack-around because just using datepart(wk,...)
                *  treats 1/1/ as week one
                */
            dto.SqlColumnName = "cast(cast( DATEADD(wk, DATEDIFF(wk, 0, '1/1/' + cast(datepart(YY,[AliasName1].[[ColumnName1]]) as varchar(4))) + (datepart(wk,[AliasName1].[[ColumnName1]])-1), 0) as date) as varchar)";
            // Weeks since the base date, so the same week number in different years gets a
            // different group.
            dto.SqlGroupNumber = "cast(DATEDIFF(wk,0,[AliasName1].[[ColumnName1]]) as varchar)";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)dto.Clone());

            dto.SortOrder = SortOrder.Alpha;
            dto.Id = 40110;
            dto.Name = "Hour";
            // Hour of day 0 to 23; both label and group fit in varchar(3). Every day's same hour
            // shares one group, unlike Hour Chronological.
            dto.SqlColumnName = "cast(DATEPART(Hour,[AliasName1].[[ColumnName1]]) as varchar(3))";
            dto.SqlGroupNumber = "cast (DATEPART(Hour,[AliasName1].[[ColumnName1]]) as varchar(3))";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)dto.Clone());

            dto.Id = 40115;
            dto.Name = "Half-hour";
            // Encodes the time as hour * 100 plus the half-hour start minute. For 14:45, 45 / 30 *
            // 30 = 30, giving 1430, then 30 + 29 = 59 is appended, producing '1430-59'.
            dto.SqlColumnName = "cast(((DATEPART(hour,[AliasName1].[[ColumnName1]])*100)+((DATEPART(MINUTE,[AliasName1].[[ColumnName1]]) /30) *30 )) as varchar(20)) + '-'+cast ((((DATEPART(MINUTE,[AliasName1].[[ColumnName1]]) /30 )*30) + 29) as varchar(5))";
            // The group uses the slot index, not the minute. For 14:45 it is 1400 + 45 / 30 =
            // '1401'. At most two slots per hour keeps different hours apart.
            dto.SqlGroupNumber = "cast(((DATEPART(hour,[AliasName1].[[ColumnName1]])*100)+(DATEPART(MINUTE,[AliasName1].[[ColumnName1]]) / 30)) as varchar(20))";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)dto.Clone());

            //Added 15 minute interval bin
            dto.Id = 40117;
            // Same scheme as the half-hour bin with 15-minute slots.
            dto.Name = "15-minute interval";
            // For 14:50, 50 / 15 * 15 = 45, giving 1445, and 45 + 14 = 59 is appended: '1445-59'.
            dto.SqlColumnName = "cast(((DATEPART(hour,[AliasName1].[[ColumnName1]])*100)+((DATEPART(MINUTE,[AliasName1].[[ColumnName1]]) /15) *15 )) as varchar(20)) + '-'+cast ((((DATEPART(MINUTE,[AliasName1].[[ColumnName1]]) /15 )*15) + 14) as varchar(5))";
            // For 14:50 the group is 1400 + 50 / 15 = '1403'. The slot index stays in 0 to 3, well
            // below 100.
            dto.SqlGroupNumber = "cast(((DATEPART(hour,[AliasName1].[[ColumnName1]])*100)+(DATEPART(MINUTE,[AliasName1].[[ColumnName1]]) / 15)) as varchar(20))";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)dto.Clone());

            dto.Id = 40120;
            dto.Name = "5-minute clock time";
            // For 14:52, 52 / 5 * 5 = 50, giving 1450, and 50 + 5 = 55 is appended: '1450-55'.
            dto.SqlColumnName = "cast(((DATEPART(hour,[AliasName1].[[ColumnName1]])*100)+((DATEPART(MINUTE,[AliasName1].[[ColumnName1]]) /5) *5 )) as varchar(20)) + '-'+cast ((((DATEPART(MINUTE,[AliasName1].[[ColumnName1]]) /5 )*5) + 5) as varchar(5))";
            // For 14:52 the group is 1400 + 52 / 5 = '1410'. The slot index stays below 12, so it
            // never reaches the next hour's hundreds.
            dto.SqlGroupNumber = "cast(((DATEPART(hour,[AliasName1].[[ColumnName1]])*100)+(DATEPART(MINUTE,[AliasName1].[[ColumnName1]]) / 5)) as varchar(20))";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)dto.Clone());

            dto.Id = 40121;
            dto.Name = "Fiscal Year";
            // Months 10 to 12 are counted in the next fiscal year, and only the last two digits
            // are kept: a value in November of Y gives 'GFY ' plus the last two digits of Y+1. The
            // second CASE appends 'Year To Date' when its four WHEN tests place the value in the
            // current fiscal year, and '' otherwise. Because it reads GETDATE(), the label for a
            // fixed row can change from one run to the next.
            dto.SqlColumnName = @"'GFY ' +
				                     RIGHT(CAST((CASE
                                                      WHEN MONTH([AliasName1].[[ColumnName1]]) < 10
                                                      THEN (DATEPART(YEAR, [AliasName1].[[ColumnName1]]))
                                                      ELSE (DATEPART(YEAR,[AliasName1].[[ColumnName1]])) + 1
                                               END) AS VARCHAR), 2)+' ' +  (CASE
                                                                WHEN MONTH([AliasName1].[[ColumnName1]]) < 10 AND MONTH(GETDATE()) < 10
                                                                     AND YEAR([AliasName1].[[ColumnName1]]) = YEAR(GETDATE())
                                                                THEN 'Year To Date'
                                                                WHEN MONTH([AliasName1].[[ColumnName1]]) < 10 AND MONTH(GETDATE()) > 10
                                                                     AND YEAR([AliasName1].[[ColumnName1]]) = YEAR(GETDATE()) + 1
                                                                THEN 'Year To Date'
                                                                WHEN MONTH([AliasName1].[[ColumnName1]]) >= 10 AND MONTH(GETDATE()) < 10
                                                                     AND YEAR([AliasName1].[[ColumnName1]]) + 1 = YEAR(GETDATE())
                                                                THEN 'Year To Date'
                                                                WHEN MONTH([AliasName1].[[ColumnName1]]) >= 10 AND MONTH(GETDATE()) >= 10
                                                                     AND YEAR([AliasName1].[[ColumnName1]]) = YEAR(GETDATE())
                                                                THEN 'Year To Date'
                                                                ELSE ''
                                                            END)";



            // Every branch comes down to the last two digits of the fiscal year. The first branch
            // has month < 10 in the current year, which is that fiscal year. The third has month
            // >= 10 and year + 1 equal to the current year, again the fiscal year. The second
            // branch and the ELSE compute it directly. The group does not depend on the 'Year To
            // Date' suffix.
            dto.SqlGroupNumber = @"CASE
                                                                  WHEN MONTH([AliasName1].[[ColumnName1]]) < 10
                                                                       AND YEAR([AliasName1].[[ColumnName1]]) = YEAR(GETDATE())
                                                                  THEN RIGHT(CAST(DATEPART(YEAR, GETDATE()) as varchar), 2)
                                                                  WHEN MONTH([AliasName1].[[ColumnName1]]) < 10
                                                                       AND YEAR([AliasName1].[[ColumnName1]]) != YEAR(GETDATE())
                                                                   THEN RIGHT(CAST((CASE
                                                                              WHEN MONTH([AliasName1].[[ColumnName1]]) < 10
                                                                              THEN (DATEPART(YEAR, [AliasName1].[[ColumnName1]]))
                                                                              ELSE (DATEPART(YEAR,[AliasName1].[[ColumnName1]])) + 1
                                                                                END) AS VARCHAR), 2)
                                                                  WHEN MONTH([AliasName1].[[ColumnName1]]) >= 10
                                                                       AND YEAR([AliasName1].[[ColumnName1]]) + 1 = YEAR(GETDATE())
                                                                    THEN RIGHT(CAST(DATEPART(YEAR, GETDATE()) as varchar), 2) 
                                                                  ELSE RIGHT(CAST((CASE
                                                                              WHEN MONTH([AliasName1].[[ColumnName1]]) < 10
                                                                              THEN (DATEPART(YEAR, [AliasName1].[[ColumnName1]]))
                                                                              ELSE (DATEPART(YEAR,[AliasName1].[[ColumnName1]])) + 1
                                                                                END) AS VARCHAR), 2)
                                                              END";
            // Last Date entry. DataType switches to Numeric next, while SortOrder stays Alpha.
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)dto.Clone());

            // The following bins are tagged Numeric. Description still holds the text cleared
            // before Trend Year-Month, which is empty.
            dto.DataType = HLDataType.Numeric;

            /* Numeric */
            dto.Id = 50905;
            dto.Name = "Available /Missing";
            dto.FieldNameSuffix = "";
            // Same Available/Missing pair as the Common and Age bins.
            dto.SqlColumnName = "case when [AliasName1].[[ColumnName1]] is not null then 'Available' else 'Missing' end";
            dto.SqlGroupNumber = "case when [AliasName1].[[ColumnName1]] is not null then '1' else '0' end";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)dto.Clone());

            dto.Id = 50910;
            dto.Name = "100$ Range";
            dto.FieldNameSuffix = "";
            // CAST to varchar without a length allows up to 30 characters. For 250, 250 / 100 = 2,
            // so the label is '200$' and the group is '2'.
            dto.SqlColumnName = "cast (((FLOOR([AliasName1].[[ColumnName1]] / 100))) * 100 as varchar) + '$'";
            dto.SqlGroupNumber = "cast ((FLOOR([AliasName1].[[ColumnName1]] / 100)) as varchar)";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)dto.Clone());

            dto.Id = 50920;
            dto.Name = "1K Range";
            dto.FieldNameSuffix = "";
            // For 2500, 2500 / 1000 = 2, and * 1 keeps the count of thousands: label '2K', group
            // '2'.
            dto.SqlColumnName = "cast (((FLOOR([AliasName1].[[ColumnName1]] / 1000))) * 1 as varchar) + 'K'";
            dto.SqlGroupNumber = "cast ((FLOOR([AliasName1].[[ColumnName1]] / 1000)) as varchar)";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)dto.Clone());

            dto.Id = 50930;
            dto.Name = "10K Range";
            dto.FieldNameSuffix = "";
            // For 25000, 25000 / 10000 = 2, and 2 * 10 gives label '20K' with group '2'.
            dto.SqlColumnName = "cast (((FLOOR([AliasName1].[[ColumnName1]] / 10000))) * 10 as varchar) + 'K'";
            dto.SqlGroupNumber = "cast ((FLOOR([AliasName1].[[ColumnName1]] / 10000)) as varchar)";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)dto.Clone());

            dto.Id = 50940;
            dto.Name = "100K Range";
            dto.FieldNameSuffix = "";
            // For 250000, 2 * 100 gives label '200K' and group '2'.
            dto.SqlColumnName = "cast (((FLOOR([AliasName1].[[ColumnName1]] / 100000))) * 100 as varchar) + 'K'";
            dto.SqlGroupNumber = "cast ((FLOOR([AliasName1].[[ColumnName1]] / 100000)) as varchar)";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)dto.Clone());

            dto.Id = 50950;
            dto.Name = "1 Million Range";
            dto.FieldNameSuffix = "";
            // For 2,500,000, 2,500,000 / 1,000,000 = 2, giving label '2MM' and group '2'.
            dto.SqlColumnName = "cast (((FLOOR([AliasName1].[[ColumnName1]] / 1000000))) * 1 as varchar) + 'MM'";
            dto.SqlGroupNumber = "cast ((FLOOR([AliasName1].[[ColumnName1]] / 1000000)) as varchar)";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)dto.Clone());

            dto.Id = 50960;
            dto.Name = "10 Million Range";
            dto.FieldNameSuffix = "";
            // For 25,000,000 the bin index is 2, giving label '20MM' and group '2'.
            dto.SqlColumnName = "cast (((FLOOR([AliasName1].[[ColumnName1]] / 10000000))) * 10 as varchar) + 'MM'";
            dto.SqlGroupNumber = "cast ((FLOOR([AliasName1].[[ColumnName1]] / 10000000)) as varchar)";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)dto.Clone());

            dto.Id = 50970;
            dto.Name = "100 Million Range";
            dto.FieldNameSuffix = "";
            // For 250,000,000 the bin index is 2, giving label '200MM' and group '2'.
            dto.SqlColumnName = "cast (((FLOOR([AliasName1].[[ColumnName1]] / 100000000))) * 100 as varchar) + 'MM'";
            dto.SqlGroupNumber = "cast ((FLOOR([AliasName1].[[ColumnName1]] / 100000000)) as varchar)";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)dto.Clone());

            /* Units */

            dto.DataType = HLDataType.Units;

            // Units bins follow. They start from the same Id as the Alpha Available/Missing bin
            // built later.
            dto.Id = 60905;
            dto.Name = "Available/Missing";
            dto.FieldNameSuffix = "";
            // Null and the literal text 'Unknown' both show as 'Unknown', but they land in
            // separate groups.
            dto.SqlColumnName = "case when [AliasName1].[[ColumnName1]] is null then 'Unknown' when [AliasName1].[[ColumnName1]] = 'Unknown' then 'Unknown' else 'Available' end";
            // Null maps to '0' and the literal 'Unknown' to '-1', so the two stay apart even
            // though they share a label.
            dto.SqlGroupNumber = "case when [AliasName1].[[ColumnName1]] is null then '0' when [AliasName1].[[ColumnName1]] = 'Unknown' then '-1' else '1' end";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)dto.Clone());

            dto.Id = 60906;
            dto.Name = "Available/Zero/Missing";
            // This Description is replaced by each later Units entry before it is added.
            dto.Description = "Use when checking for empty fields vs zero/non-zero";
            dto.FieldNameSuffix = "";
            // Three-way split: null gives 'Unknown', non-zero gives 'Non-Zero', and exactly zero
            // gives 'Zero'.
            dto.SqlColumnName = "case when [AliasName1].[[ColumnName1]] is  null then 'Unknown' when [AliasName1].[[ColumnName1]] <> 0.0 then 'Non-Zero' else 'Zero' end";
            // Null gets '-9999', a sentinel separate from the '0' and '1' groups.
            dto.SqlGroupNumber = "case when [AliasName1].[[ColumnName1]] is null then '-9999' when [AliasName1].[[ColumnName1]] <> 0.0 then '1' else '0' end";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)dto.Clone());

            dto.Id = 60907;
            dto.Name = "Units Histogram";
            dto.Description = "1+ (incl 1), 2+, 3+...";
            dto.FieldNameSuffix = "";
            // Dividing by 1.0 makes the division decimal even for an integer column, so FLOOR acts
            // on the exact quotient. A value of 2.7 gives bin 2.
            dto.SqlColumnName = "cast (((FLOOR([AliasName1].[[ColumnName1]] / 1.0))) * 1 as varchar) + ''";
            dto.SqlGroupNumber = "cast ((FLOOR([AliasName1].[[ColumnName1]] / 1.0)) as varchar)";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)dto.Clone());

            dto.Id = 6098;
            dto.Name = "10 Histogram";
            dto.Description = "10+ (inc), 20+, 30+...";
            dto.FieldNameSuffix = "";
            // For 25, 25 / 10.0 = 2.5, and FLOOR gives 2. The label is the lower edge, 20, and the
            // group is '2'.
            dto.SqlColumnName = "cast (((FLOOR([AliasName1].[[ColumnName1]] / 10.0))) * 10 as varchar) + ''";
            dto.SqlGroupNumber = "cast ((FLOOR([AliasName1].[[ColumnName1]] / 10.0)) as varchar)";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)dto.Clone());

            dto.Id = 60910;
            dto.Name = "100 Histogram";
            dto.Description = "100+, 200+, 300+...";
            dto.FieldNameSuffix = "";
            // For 250, FLOOR(2.5) = 2, giving label 200 and group '2'.
            dto.SqlColumnName = "cast (((FLOOR([AliasName1].[[ColumnName1]] / 100.0))) * 100 as varchar) + ''";
            dto.SqlGroupNumber = "cast ((FLOOR([AliasName1].[[ColumnName1]] / 100.0)) as varchar)";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)dto.Clone());

            dto.Id = 60920;
            dto.Name = "1000 Histogram";
            dto.Description = "1000+, 2000+, 3000+...";
            dto.FieldNameSuffix = "";
            // The multiplier is the decimal 1000.0 rather than an integer. For 2500, FLOOR(2.5) =
            // 2 and the label is 2 * 1000.0. The group is '2'.
            dto.SqlColumnName = "cast (((FLOOR([AliasName1].[[ColumnName1]] / 1000.0))) * 1000.0 as varchar) + ''";
            dto.SqlGroupNumber = "cast ((FLOOR([AliasName1].[[ColumnName1]] / 1000.0)) as varchar)";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)dto.Clone());

            dto.Id = 60930;
            dto.Name = "10000 Histogram";
            dto.Description = "10K+, 20K+, 30K+...";
            dto.FieldNameSuffix = "";
            // For 25000, FLOOR(2.5) = 2 and the label is 2 * 10000.0. The group is '2'.
            dto.SqlColumnName = "cast (((FLOOR([AliasName1].[[ColumnName1]] / 10000.0))) * 10000.0 as varchar) + ''";
            dto.SqlGroupNumber = "cast ((FLOOR([AliasName1].[[ColumnName1]] / 10000.0)) as varchar)";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)dto.Clone());

            /* Decimals */

            dto.DataType = HLDataType.Decimal;

            // Decimal bins follow. Description is cleared for this first entry.
            dto.Id = 70905;
            dto.Name = "Available/Missing";
            dto.Description = "";
            dto.FieldNameSuffix = "";
            // Null shows as 'Unknown' here, rather than the 'Missing' used by the Common, Age,
            // Date and Numeric bins.
            dto.SqlColumnName = "case when [AliasName1].[[ColumnName1]] is not null then 'Available' else 'Unknown' end";
            dto.SqlGroupNumber = "case when [AliasName1].[[ColumnName1]] is not null then '1' else '0' end";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)dto.Clone());

            dto.Id = 70906;
            dto.Name = "Available/Zero/Missing";
            dto.Description = "Useful when checking for empty field value vs zero vs non-zero";
            dto.FieldNameSuffix = "";
            // Tests zero before falling through to 'Non-Zero'; null is handled first.
            dto.SqlColumnName = "case when [AliasName1].[[ColumnName1]] is null then 'Unknown' when [AliasName1].[[ColumnName1]] = 0 then 'Zero' else 'Non-Zero'  end";
            // Null gets '-9999', zero '0' and any other value '1'.
            dto.SqlGroupNumber = "case when [AliasName1].[[ColumnName1]] is null then '-9999' when [AliasName1].[[ColumnName1]] = 0 then '0' else '1' end";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)dto.Clone());

            // The empty Description is replaced two lines later before this entry is added.
            dto.Description = "";
            dto.Id = 70907;
            dto.Description = "1+(incl), 2+, ...";
            dto.Name = "Units range";
            dto.FieldNameSuffix = "";
            // Divides by the integer 1, so the result follows the column's own type. For a decimal
            // 2.7, FLOOR gives 2, producing label 2 and group '2'.
            dto.SqlColumnName = "cast (((FLOOR([AliasName1].[[ColumnName1]] / 1))) * 1 as varchar) + ''";
            dto.SqlGroupNumber = "cast ((FLOOR([AliasName1].[[ColumnName1]] / 1)) as varchar)";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)dto.Clone());

            dto.Id = 70908;
            dto.Description = "10+(incl), 20+, ...";
            dto.Name = "10 range";
            dto.FieldNameSuffix = "";
            // For 25.5, 25.5 / 10 = 2.55, and FLOOR gives 2. The label is 20 and the group is '2'.
            dto.SqlColumnName = "cast (((FLOOR([AliasName1].[[ColumnName1]] / 10))) * 10 as varchar) + ''";
            dto.SqlGroupNumber = "cast ((FLOOR([AliasName1].[[ColumnName1]] / 10)) as varchar)";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)dto.Clone());

            dto.Id = 70910;
            dto.Name = "100 range";
            dto.FieldNameSuffix = "";
            // No Description assignment here, so this entry and the ones after it keep the text
            // set for the 10 range entry.
            dto.SqlColumnName = "cast (((FLOOR([AliasName1].[[ColumnName1]] / 100))) * 100 as varchar) + ''";
            dto.SqlGroupNumber = "cast ((FLOOR([AliasName1].[[ColumnName1]] / 100)) as varchar)";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)dto.Clone());

            dto.Id = 70920;
            dto.Name = "1000 range";
            dto.FieldNameSuffix = "";
            // For 2500, bin 2, so the label is 2000 and the group is '2'.
            dto.SqlColumnName = "cast (((FLOOR([AliasName1].[[ColumnName1]] / 1000))) * 1000 as varchar) + ''";
            dto.SqlGroupNumber = "cast ((FLOOR([AliasName1].[[ColumnName1]] / 1000)) as varchar)";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)dto.Clone());

            dto.Id = 70930;
            dto.Name = "10000s range";
            dto.FieldNameSuffix = "";
            // For 25000, bin 2, so the label is 20000 and the group is '2'.
            dto.SqlColumnName = "cast (((FLOOR([AliasName1].[[ColumnName1]] / 10000))) * 10000 as varchar) + ''";
            dto.SqlGroupNumber = "cast ((FLOOR([AliasName1].[[ColumnName1]] / 10000)) as varchar)";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)dto.Clone());



            /* Percentage */
            dto.DataType = HLDataType.Percentage;

            // Percentage bins follow and carry the Description left by the Decimal entries. The
            // value is multiplied by 100, so a stored fraction such as 0.37 reads as 37 percent.
            dto.Id = 70905;
            dto.Name = "5 percent";
            dto.FieldNameSuffix = "";
            // FLOOR and the int cast give whole percent, then integer division snaps it to 5-point
            // steps. 0.37 becomes 37, 37 / 5 = 7, and 7 * 5 = 35. Unlike the other numeric bins,
            // the group here is the bin's lower edge '35', the same as the label.
            dto.SqlColumnName = "cast((cast(FLOOR([AliasName1].[[ColumnName1]] * 100 as int) / 5)) * 5 as varchar) + ''";
            dto.SqlGroupNumber = "cast((cast(FLOOR([AliasName1].[[ColumnName1]] * 100 as int) / 5)) * 5 as varchar)";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)dto.Clone());

            dto.Id = 70910;
            dto.Name = "10 percent";
            dto.FieldNameSuffix = "";
            // 0.37 becomes 37, 37 / 10 = 3, and 3 * 10 = 30, so label and group are both '30'.
            dto.SqlColumnName = "cast((cast(FLOOR([AliasName1].[[ColumnName1]] * 100 as int) / 10)) * 10 as varchar) + ''";
            dto.SqlGroupNumber = "cast((cast(FLOOR([AliasName1].[[ColumnName1]] * 100 as int) / 10)) * 10 as varchar)";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)dto.Clone());

            /* Alpha */
            dto.DataType = HLDataType.Alpha;

            // Alpha bins follow. Description is cleared again, and null shows as 'Unknown'.
            dto.Id = 60905;
            dto.Name = "Available/Missing";
            dto.Description = "";
            dto.FieldNameSuffix = "";
            dto.SqlColumnName = "case when [AliasName1].[[ColumnName1]] is not null then 'Available' else 'Unknown' end";
            // Non-null gives group '1' and null '0'. The column is only tested for null, so this
            // bin works on text columns.
            dto.SqlGroupNumber = "case when [AliasName1].[[ColumnName1]] is not null then '1' else '0' end";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)dto.Clone());

            // Unlike every other entry, this one supplies empty SqlColumnName and SqlGroupNumber
            // strings and has a negative Id.
            dto.Id = -1;
            dto.Name = "Top 10";
            dto.Description = "";
            dto.FieldNameSuffix = "";
            dto.SqlColumnName = "";
            dto.SqlGroupNumber = "";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)dto.Clone());

            // Same empty-expression form as Top 10, told apart only by Id -2 and Name. It is the
            // last entry added.
            dto.Id = -2;
            dto.Name = "Bottom 10";
            dto.Description = "";
            dto.FieldNameSuffix = "";
            dto.SqlColumnName = "";
            dto.SqlGroupNumber = "";
            _internaldefaultmatchbinlist.Add((DTO_MetaDataBin)dto.Clone());

        }
        #endregion
    }
}
