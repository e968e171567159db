/*
 * Resolves filter values for a metadata field into display text and keys by querying the lookup
 * table that GetMetaDataLookUp describes for that field. Each method first loads the lookup
 * settings (table, source column, key column, filter, data type, join and alias) through ref
 * parameters and then builds SQL around them. The search method makes keys by hashing display text
 * for user and integer fields, and uses the row Id for other types. The key-set methods map stored
 * keys, display text, output keys or friendly names back to rows.
 * CreateHLSearchListResultsDependencies installs the SQL split function and the stored procedure
 * that the user-type search calls.
 */
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using static ValtaTo.Utilities.Helper;


namespace ValtaTo.DataLayer
{
    public partial class MetaDataDAL : BaseDAL
    {
        /// <summary>
        /// To Process Search results with the help of existing procedure(GetHLSearchListResults).
        /// </summary>
        public List<DTO_FilterValue> GetFilterSearchListMetaDataValue(int metaDataId, string searchphrase, List<string> filterValuesList, int defaultCount, ref List<DTO_FilterValue> outsearchvaluelist)
        {
            // Resolves the caller's current selections and then runs a search on the same field.
            // The return value holds the selections found in the lookup table, and the search hits
            // come back through outsearchvaluelist. The field's data type picks the search: user
            // fields go through the GetHLSearchListResults procedure, integer fields through an
            // inline CHARINDEX query, and every other type lists entries of vwMetaDataFilter.
            string query = string.Empty;
            // Shared counter for DisplayOrder. The user branch does not reset it after the
            // selections loop, so with three selections the first search hit gets order 3. The
            // other branch resets it to 0 before reading its hits.
            int displayOrder = 0;

            List<DTO_FilterValue> searchValueList = new List<DTO_FilterValue>();
            List<DTO_FilterValue> filterValueList = new List<DTO_FilterValue>();

            //Variables to store lookup properties.
            string sqlLookupTable = string.Empty;
            string sqlFilter = string.Empty;
            string encodeColumn = string.Empty;
            string sqlSourceColumn = string.Empty;
            string dataType = string.Empty;

            bool hasJoin = false;
            string joinSQL = string.Empty;
            string joinAlias = string.Empty;
            string joinColumn = string.Empty;
            string aliasname = string.Empty;

            //Getting all the properties for the lookup that are being used  
            GetMetaDataLookUp(metaDataId, null, ref sqlLookupTable, ref sqlSourceColumn, ref encodeColumn, ref sqlFilter, ref dataType, ref hasJoin, ref joinSQL, ref joinAlias, ref joinColumn, ref aliasname);

            //Setting up filterlist values to populate the the metadata with existing values if any.

            if (filterValuesList.Count > 0)
            {
                // One placeholder per selected value: for ["North", "South"] this yields
                // @Tag0,@Tag1. The loop below binds Tag0 and Tag1 by index, so placeholder order
                // must match filterValuesList order.
                string[] temp = filterValuesList.Select((s, i) => "@Tag" + i.ToString()).ToArray();
                filterValueList = new List<DTO_FilterValue>();
                // The table is aliased dm unless the lookup defines its own alias, so a configured
                // sqlFilter that names that alias still resolves. Only values that exist in the
                // lookup and pass the filter come back, so selections missing from the table drop
                // out without an error.
                query = "SELECT distinct " + sqlSourceColumn + " as DisplayText FROM " + sqlLookupTable + " " + (aliasname == "" ? "dm" : aliasname) + "  WHERE " + sqlSourceColumn + " IN (" +
                    string.Join(",", temp) + ") " + (sqlFilter != string.Empty ? "AND " + sqlFilter : "") + " ORDER BY " + sqlSourceColumn;

                var parameterMap = new Dictionary<string, object>();
                for (int i = 0; i < temp.Length; i++)
                {
                    parameterMap["Tag" + i.ToString()] = filterValuesList[i];
                }
                // Each returned row becomes a resolved selection, numbered in the ORDER BY order
                // of the source column.
                foreach (DataRow dr in Query(query, parameterMap).GetDataSetRows())
                {
                    DTO_FilterValue newFilterValue = new DTO_FilterValue();
                    newFilterValue.MetaDataId = metaDataId;
                    newFilterValue.DisplayText = ConvertToString(dr.GetDataRowFieldValue("DisplayText")).Trim();
                    newFilterValue.DisplayOrder = displayOrder;

                    // The key is a salted hash of the display text, not a column value, so equal
                    // text always gives an equal key. filter_GetEncodedHash returns 22 Base64
                    // characters, and '/', '-' and '+' are then turned into '_'.
                    newFilterValue.KeyValue = filter_GetEncodedHash(newFilterValue.DisplayText, "salty").Replace('/', '_').Replace('-', '_').Replace('+', '_');

                    displayOrder++;
                    filterValueList.Add(newFilterValue);
                }
            }

            // User fields hand matching and ranking to the stored procedure installed by
            // CreateHLSearchListResultsDependencies; the table and column names go in as
            // parameters and are spliced into dynamic SQL there.
            if (dataType == HLDataType.User.ToString())
            {
                var parameters = new Dictionary<string, object>
                {
                    { "SearchString", searchphrase },
                    { "table", sqlLookupTable },
                    { "column", sqlSourceColumn },
                    { "metadataId", metaDataId.ToString() }
                };

                var strresult = BaseDAL.RunStoredProcedure("GetHLSearchListResults", parameters );

                // Rows are read only when a result exists and its item0 entry has rows; otherwise
                // the search list stays empty.
                if (strresult != null && strresult.Count() > 0)
                {
                    if (strresult["item0"].ToList().Count > 0)
                    {

                        strresult["item0"].ToList()
                            .ForEach(x =>
                            {

                                DTO_FilterValue newFilterValue = new DTO_FilterValue();
                                newFilterValue.MetaDataId = metaDataId;
                                newFilterValue.DisplayText = ConvertToString(x["DisplayText"]);
                                newFilterValue.DisplayOrder = displayOrder;
                                // Search hits use the same hash and salt as the selections above,
                                // so a hit and a selection with equal text get equal keys and can
                                // be matched by KeyValue.
                                newFilterValue.KeyValue = filter_GetEncodedHash(newFilterValue.DisplayText, "salty").Replace('/', '_').Replace('-', '_').Replace('+', '_');
                                searchValueList.Add(newFilterValue);
                                displayOrder++;

                            });

                    }
                }
            }
            else
            {
                var phraseParameters = new Dictionary<string, object>();
                // Integer fields: each comma-separated part of the search phrase is matched
                // separately against the source column.
                if (dataType == HLDataType.Integer.ToString())
                {
                    string topLine = string.Empty;

                    //For integer type fields
                    if (dataType == HLDataType.User.ToString())
                    {
                        if (defaultCount != -1)
                        {
                            topLine = " Top " + defaultCount.ToString();
                        }
                    }

                    // Split keeps empty and untrimmed parts: "12, 34" gives Phrase0 = "12" and
                    // Phrase1 = " 34" with its leading space. An empty phrase still yields one
                    // Phrase0 parameter of "".
                    List<string> searchphrases = searchphrase.Split(',').ToList();
                    for (int phraseIndex = 0; phraseIndex < searchphrases.Count; phraseIndex++)
                    {
                        phraseParameters["Phrase" + phraseIndex.ToString()] = searchphrases[phraseIndex];
                    }
                    string distance = string.Empty;
                    if (!string.IsNullOrWhiteSpace(searchphrase))
                    {
                        // Adds a distance column holding the smallest positive CHARINDEX of any
                        // phrase in the value, that is, the earliest position where some phrase
                        // matches. For the value 5123 and the phrases 12 and 3, the positions are
                        // 2 and 4, so distance is 2.
                        distance = ", (select min(i) from (values " + String.Join(", ", searchphrases.Select((x, index) => " ( CHARINDEX(@Phrase" + index.ToString() + ", " + (aliasname == "" ? "dm" : aliasname) + "." + sqlSourceColumn + ")) ")) + ") AS T(i) WHERE i > 0) as distance ";
                    }

                    // Only rows with Available = 1 are offered. When a join is configured, a row
                    // must also match the joined table on joinColumn = encodeColumn plus joinSQL.
                    query = "SELECT distinct " + topLine + " " + sqlSourceColumn + " as DisplayText " + distance + " FROM " + sqlLookupTable + " " + (aliasname == "" ? "dm" : aliasname) +
                        " " + (hasJoin ? " inner join " + joinAlias + " filteralias on filteralias." + joinColumn + " = " + (aliasname == "" ? "dm" : aliasname) + "." + encodeColumn
                        + " and " + joinSQL : "") + " WHERE " + (aliasname == "" ? "dm" : aliasname) + ".Available = 1";

                    //Checking if search string is empty or not.
                    if (!string.IsNullOrWhiteSpace(searchphrase))
                    {
                        //Check for the validation of the value being entered into the filter.
                        query += " AND ( ";
                        string inWhereClause = string.Empty;
                        int phraseNumber = 0;
                        foreach (string currentSearchPhrase in searchphrases)
                        {
                            // Phrase tests are ORed, so a row is kept if any phrase occurs in it.
                            // phraseNumber must follow the same index that was used when the
                            // Phrase parameters were added.
                            inWhereClause += HelperDAL.SuffixString(inWhereClause, " OR ");
                            inWhereClause += " (CHARINDEX(@Phrase" + phraseNumber.ToString() + ", " + (aliasname == "" ? "dm" : aliasname) + "." + sqlSourceColumn + ") > 0) ";
                            phraseNumber++;
                        }
                        query += inWhereClause + " ) ";
                    }
                    // The UNION adds a personalized-setting row when MetaDataPaletteConfiguration
                    // enables it for this field. That row must carry a second column (-1) whenever
                    // distance is selected, because both sides of a UNION need the same column
                    // count; with -1 it sorts ahead of every real match in distance order.
                    query = query + (sqlFilter != string.Empty ? "AND " + sqlFilter : "") + " UNION \r\n" +
                                      @"                                    SELECT  '- personalized via user setting -' as DisplayText " + (distance.IsNullOrEmpty() ? "" : " , -1 ") + @"
                                        FROM MetaDataPaletteConfiguration M WHERE M.DeletedOn is null and FieldKey = @MetaDataId AND ShowUserSettingsFilter = 'Y'";
                    // Without a search phrase there is no distance column, so rows fall back to
                    // alphabetical order.
                    query += distance.IsNullOrEmpty() ? " order by DisplayText " : " order by distance ";
                }
                else
                {
                    //For other types of fields
                    sqlSourceColumn = "DisplayText";
                    // Types other than user and integer read from vwMetaDataFilter instead of the
                    // configured lookup. The source column and table locals are overwritten, so
                    // here the lookup settings only supply aliasname and dataType.
                    sqlLookupTable = "vwMetaDataFilter";
                    // The dataType value is written into the SQL text and compared with the
                    // DataType column. Rows hidden from the palette are excluded, and the view's
                    // own DisplayOrder column sets the order.
                    query = " SELECT " + (aliasname == "" ? "dm" : aliasname) + "." + sqlSourceColumn + " as DisplayText , " + (aliasname == "" ? "dm" : aliasname) + ".Id as _internal_types_filterlookup  FROM " + sqlLookupTable + " " + (aliasname == "" ? "dm" : aliasname) +
                        " WHERE " + (aliasname == "" ? "dm" : aliasname) + ".Available = 1 AND " + (aliasname == "" ? "dm" : aliasname) + ".DataType = '" + dataType + "' and HideInPalette=0 ORDER BY " + (aliasname == "" ? "dm" : aliasname) + ".DisplayOrder ";
                }

                // MetaDataId is bound for both query shapes because the integer query's UNION
                // refers to @MetaDataId. Phrase parameters exist only for integer fields.
                var paramMap = new Dictionary<string, object>{
                    { "MetaDataId", metaDataId  }
                };
                foreach (var phraseParameter in phraseParameters)
                {
                    paramMap[phraseParameter.Key] = phraseParameter.Value;
                }

                if (!string.IsNullOrWhiteSpace(searchphrase))
                {
                    paramMap["Tag"] = "%" + Replace(searchphrase, ReplaceType.DoubleQuotes) + "%";
                }

                // Restarts numbering for search hits, whatever the number of selections resolved
                // above.
                displayOrder = 0;
                foreach (DataRow dr in Query(query, paramMap).GetDataSetRows())
                {
                    DTO_FilterValue newFilterValue = new DTO_FilterValue();
                    newFilterValue.MetaDataId = metaDataId;
                    newFilterValue.DisplayText = ConvertToString(dr.GetDataRowFieldValue("DisplayText")).Trim();
                    newFilterValue.DisplayOrder = displayOrder;
                    //Parsing the key value in all respective cases
                    if (dataType == HLDataType.Integer.ToString())
                        newFilterValue.KeyValue = filter_GetEncodedHash(newFilterValue.DisplayText, "salty").Replace('/', '_').Replace('-', '_').Replace('+', '_');
                    else
                    {
                        // For these types the key is the view's Id, converted with ConvertToInt32
                        // and then back to text, so KeyValue carries the numeric id, such as "42".
                        newFilterValue._internal_types_filterlookup = ConvertToString(dr.GetDataRowFieldValue("_internal_types_filterlookup")).ConvertToInt32();
                        newFilterValue.KeyValue = ConvertToString(newFilterValue._internal_types_filterlookup).Trim();
                    }
                    displayOrder++;
                    searchValueList.Add(newFilterValue);
                }
            }
            // The search hits replace whatever list the caller passed in by reference.
            outsearchvaluelist = searchValueList;
            return filterValueList;
        }



        /// <summary>
        /// Installs the split function and then the search procedure. The function has to come
        /// first because the procedure calls fnSearchListSplitString. Both statements use CREATE OR
        /// ALTER, so running this again replaces the existing definitions.
        /// </summary>
        public static void CreateHLSearchListResultsDependencies()
        {
            // Blocks the calling thread for 60 seconds before any DDL is sent.
            Thread.Sleep(60000);
            // Splits @stringToSplit on a single character into a table of values. Ten cross-joined
            // ten-row sets give enough row numbers, and TOP trims them to the string length. Each
            // position where the delimiter sits just before it (the string is prefixed with the
            // delimiter) starts a piece that runs to the next delimiter. For 'ab cd' and ' ',
            // positions 1 and 4 qualify, which yields 'ab' and 'cd'. A blank input returns an
            // empty table.
            string query = @"CREATE or ALTER function [dbo].[fnSearchListSplitString] ( @stringToSplit nvarchar(MAX), @character varchar(1) )
                            returns
                             @returnList TABLE ([value] [nvarchar] (500))
                            as
                            begin
	                            if nullif(ltrim(rtrim(@stringToSplit)),'') is not null begin
		                            ;with aa (x) as(
			                            select 1 union all select 1 union all select 1 union all select 1 union all select 1 union all select 1 
			                            union all select 1 union all select 1 union all select 1 union all select 1
		                            ), numbers (ID, y) as (
			                            select top (len(@stringToSplit)) row_number() over (order by a1.x) as ID, a1.x from aa as a1 
			                            cross join aa as a2 cross join aa as a3 cross join aa as a4 cross join aa as a5 cross join aa as a6 
			                            cross join aa as a7 cross join aa as a8 cross join aa as a9 cross join aa as a10
		                            )
		                            insert into @returnList ([value])
		                            select SUBSTRING(@stringToSplit, ID, CHARINDEX(@character, @stringToSplit + @character, ID) - ID)
		                            from Numbers n
		                            where n.ID <= LEN(@stringToSplit) + 1
		                            and substring(@character + @stringToSplit, n.ID, 1) = @character
	                            end;
	                            return;
                            end";
            BaseDAL.Execute(query);
            // Search procedure for user fields. Each punctuation character in the phrase becomes a
            // space. Rank 1 is the whole phrase as one '%...%' pattern. Rank 2 holds the words
            // longer than one character, used only when the phrase has at most five spaces. For
            // "blue-green x", rank 1 is '%blue green x%' and rank 2 is '%blue%' and '%green%'.
            // Both ranks insert into #ResultSet, and the final SELECT keeps the first row per
            // DisplayText by insertion id, so whole-phrase matches come first. A blank phrase
            // returns up to 99 values, excluding Unknown and Reserved, sorted by text.
            query = @"CREATE or ALTER   PROCEDURE [dbo].[GetHLSearchListResults] 
		                --Declare    
                         @SearchString nvarchar(max)--     = 'Required, Needed'  
                         ,@table varchar(512)--  = 'z_dim_CritCode'  
                         ,@column varchar(512)--   = 'friendlyname'
                         ,@metadataId varchar(512)
                        --WITH RECOMPILE  
                        AS  
                        BEGIN        
                        Set NoCount on;declare @expres  VARCHAR(50) = '%[-~`@#$^_""''+/\|?/{}&*().!:<>-]%'
                            WHILE PATINDEX(@expres, @SearchString ) > 0 begin
                               SET @SearchString = REPLACE(@SearchString, SUBSTRING(@SearchString, PATINDEX(@expres, @SearchString), 1), ' ')
                            end
                                --set @SearchString = ltrim(rtrim(replace(@SearchString, ' ', '%')))
                        --set @SearchString = ltrim(rtrim(replace(@SearchString, '''', ' ')))
                       Declare @AliasName varchar(50)=(Select top 1 REPLACE(IIF(CHARINDEX('.',SQLFILTER)>0,' AS '+LEFT(SQLFILTER,CHARINDEX('.',SQLFILTER)-1),''),'(','') from Metadatafield  where fieldkey=@metadataId order by _idkey) 
					   Declare @SQLFilter varchar(512)= (select top 1 SQLFILTER from metadatafield where fieldkey=@metadataId order by _idkey)
                       Set @SQLFilter= iif((Select nullif(@SQLFilter,''))is not null,' and '+@SQLFilter,' ') 

					   If nullif(@SearchString, ' ') is not null begin
                            If Object_Id('tempdb..#SearchString') is not null begin
                                drop table #SearchString   
	                        end
                            CREATE TABLE #SearchString (Id INT IDENTITY(1,1) , SearchValue nvarchar(1000), RankNum int)        
                            --set @SearchString = ltrim(rtrim(@SearchString))
                            insert into #SearchString(SearchValue, RankNum)        
	                        Select CONCAT('%',rtrim(ltrim(@SearchString)),'%'), 1
                          --set @SearchString = ltrim(rtrim(@SearchString))
                            If Len(@SearchString)-Len(replace(@SearchString, ' ', '')) <= 5 Begin
                                insert into #SearchString(SearchValue, RankNum)        
		                        Select a.Value as SearchValue,2
                                from(Select Value from[dbo].[fnSearchListSplitString](@SearchString, ' ') where len(value) > 1 or len(@SearchString) = 1) a
                              left join #SearchString st on st.SearchValue = a.Value        
		                        Where st.SearchValue is null
                            end
                            update #SearchString   
	                        set SearchValue = '%' + replace(replace(replace(ltrim(rtrim(SearchValue)), ' ', '%'), ',', '%'), '!', '%') + '%' where RankNum > 1
                         --Select* from #SearchString
                             If Object_Id('tempdb..#ResultSet') is not null begin drop table #ResultSet end        
	                         create table #ResultSet (Id int identity(1,1) Primary Key, SearchedString nvarchar(1000))        
	                         declare @sql nvarchar(max), @searchvalue nvarchar(max);
                                        declare cur cursor for select searchvalue from #searchstring where ranknum=1;        
	                         open cur;
                                        fetch next from cur into @searchvalue;
                                        set @sql = 'Insert into #ResultSet (SearchedString) Select distinct CONVERT(varchar(512),' + @column + ') as DisplayText from ' + @table+ @AliasName-- + ' Where Available=1 '-- + ' where 1=0'
                            while @@fetch_status = 0 begin
                                set @sql += ' or CONVERT(varchar(512),' + @column + ') like ''' + @searchvalue + ''''
                                fetch next from cur into @searchvalue;
                                        end;
                                        close cur;
                                        deallocate cur;
                                        --print(@sql)
                            set @sql = stuff(@sql, charindex(' or ', @sql), len(' or '), ' where');

                            set @sql = @sql+ @SQLFilter + ' and Available = 1 UNION
							            SELECT  ''- personalized via user setting -'' as DisplayText 
										FROM MetaDataPaletteConfiguration M WHERE M.DeletedOn is null and FieldKey = ' + @metadataId + ' AND ShowUserSettingsFilter = ''Y'''
                                        --print(@sql)
                         exec(@sql)
                          --to process partial match(rank 2)  
                         declare currnk2 cursor for select searchvalue from #searchstring where ranknum=2;        
                         open currnk2;
                         set @sql = null;
                                        fetch next from currnk2 into @searchvalue;
                                        set @sql = 'Insert into #ResultSet (SearchedString) Select  distinct CONVERT(varchar(512),' + @column + ') as DisplayText from ' + @table+ @AliasName-- + ' where 1=0'
                         while @@fetch_status = 0
                          begin
                          set @sql += ' or CONVERT(varchar(512),' + @column + ') like ''' + @searchvalue + ''''
                           fetch next from currnk2 into @searchvalue;
                                        end;
                                        close currnk2;
                                        deallocate currnk2;
                                        set @sql = stuff(@sql, charindex(' or ', @sql), len(' or '), ' where (');
                                        set @sql = @sql+ ')' +@SQLFilter + ' and Available = 1 UNION
										SELECT  ''- personalized via user setting -'' as DisplayText 
										FROM MetaDataPaletteConfiguration M WHERE M.DeletedOn is null and FieldKey = ' + @metadataId + ' AND ShowUserSettingsFilter = ''Y'''
                                        --print(@sql)
                         exec(@sql)
                        ; with Dup as (
                          Select SearchedString as DisplayText, ROW_NUMBER() over(Partition by SearchedString Order by id) as Rnum, Id from #ResultSet) 
                         Select DisplayText from Dup Where Rnum = 1 order by id
                           End else Begin
                             set @sql = 'Select distinct  Top 99 CONVERT(varchar(512),' + @column + ') as DisplayText from ' + @table+ @AliasName + ' where CONVERT(varchar(512),' + @column + ') not in (''Unknown'', ''Reserved'')'+
							            @SQLFilter+' and Available=1 UNION
										SELECT  ''- personalized via user setting -'' as DisplayText 
										FROM MetaDataPaletteConfiguration M WHERE M.DeletedOn is null and FieldKey = ' + @metadataId + ' AND ShowUserSettingsFilter = ''Y'' Order by DisplayText'
                           --print(@sql)
                           exec(@sql)
                          End
                        END;
                ";
            // The procedure's dynamic SQL aliases the table by the SQLFILTER text before its first
            // dot and appends that filter after ' and '. Each rank's WHERE is built by adding ' or
            // col like pattern' for every search value and then swapping the first ' or ' for '
            // where', or for ' where (' in rank 2. The closing bracket placed before the filter
            // keeps the rank-2 words ORed together and then ANDed with the filter and Available =
            // 1.
            BaseDAL.Query(query);
        }



        /// <summary>
        /// Salted MD5 of the UTF-8 text, Base64-encoded. The 16 hash bytes encode to 24 characters
        /// whose last two are always '=' padding, so the Substring leaves 22 characters. Callers
        /// rely on it being deterministic: the same text and salt give the same key on every call.
        /// </summary>
        private string filter_GetEncodedHash(string text, string salt)
        {

            MD5 md5Hasher = new MD5CryptoServiceProvider();
            var data = md5Hasher.ComputeHash(Encoding.UTF8.GetBytes(text + salt));
            var Md5 = Convert.ToBase64String(data, 0, data.Length);
            return Md5.Substring(0, Md5.Length - 2);
        }

        /// <summary>
        /// Maps numeric keys back to display text by matching encodeColumn against them, ordered by
        /// the source column. An empty filterKeyList returns an empty list without querying. Any
        /// exception is logged through ErrorHandler, and the list built so far is returned instead
        /// of the exception being thrown.
        /// </summary>
        public static List<DTO_FilterValue> GetDisplayTextFromKeySet(int metaDataId, string searchphrase, List<int> filterKeyList)
        {

            string query = string.Empty;
            int displayOrder = 0;

            List<DTO_FilterValue> displayTextList = new List<DTO_FilterValue>();
            //Variables to store lookup properties.
            string sqlLookupTable = string.Empty;
            string sqlFilter = string.Empty;
            string encodeColumn = string.Empty;
            string sqlSourceColumn = string.Empty;
            string dataType = string.Empty;

            bool hasJoin = false;
            string joinSQL = string.Empty;
            string joinAlias = string.Empty;
            string joinColumn = string.Empty;
            string aliasname = string.Empty;

            try
            {
                GetMetaDataLookUp(metaDataId, null, ref sqlLookupTable, ref sqlSourceColumn, ref encodeColumn, ref sqlFilter, ref dataType, ref hasJoin, ref joinSQL, ref joinAlias, ref joinColumn, ref aliasname);

                if (filterKeyList.Count > 0)
                {
                    // Only the number of these placeholders is used. The keys themselves are
                    // integers written straight into the IN list, so [4, 7, 9] becomes 4,7,9.
                    string[] temp = filterKeyList.Select((s, i) => "@Tag" + i.ToString()).ToArray();
                    string keyValues = string.Empty;
                    int keyCount = 0;
                    //formating keyvalues in format of for ex 0,2,3
                    for (keyCount = 0; keyCount < temp.Length; keyCount++)
                    {
                        if (keyCount == temp.Length - 1)
                            keyValues += filterKeyList[keyCount];
                        else
                            keyValues += filterKeyList[keyCount] + ",";
                    }

                    // The key column comes back as _keyvalue, so KeyValue holds the stored key
                    // rather than a hash.
                    query = "SELECT distinct " + sqlSourceColumn + " as DisplayText, " + encodeColumn + " as _keyvalue  FROM " + sqlLookupTable + " " + ((aliasname.IsNullOrEmpty()) ? "dm" : aliasname) + "  WHERE " + encodeColumn + " IN (" +
                        keyValues + ") " + (sqlFilter != string.Empty ? "AND " + sqlFilter : "") + " ORDER BY " + sqlSourceColumn;

                    DataSet ids = BaseDAL.Query(query);
                    DataRowCollection drc = ids.GetDataSetRows();

                    foreach (DataRow dr in drc)
                    {
                        DTO_FilterValue newFilterValue = new DTO_FilterValue();
                        newFilterValue.MetaDataId = metaDataId;
                        newFilterValue.DisplayText = ConvertToString(dr.GetDataRowFieldValue("DisplayText")).Trim();
                        newFilterValue.KeyValue = ConvertToString(dr.GetDataRowFieldValue("_keyvalue")).Trim();
                        newFilterValue.DisplayOrder = displayOrder;
                        displayTextList.Add(newFilterValue);
                        displayOrder++;

                    }
                }
            }
            catch (Exception ex)
            {
                // The field key goes into the log message so the metadata row behind the error can
                // be traced.
                ErrorHandler.AppHandleError(ex, "MetadataDAL - Exception from GetDisplayTextFromKeySet method- Bad Metadata configuration. FieldKey:" + metaDataId, "");
            }
            return displayTextList;
        }

        /// <summary>
        /// Finds the first row whose source column matches filtervalue with LIKE, so wildcards in
        /// the argument apply. The break keeps at most one result, and without ORDER BY the
        /// database decides which match comes first. A null or empty value returns an empty list
        /// without querying, though the lookup settings are still loaded.
        /// </summary>
        public static List<DTO_FilterValue> GetKeySetFromDisplayText(int metaDataId, string filtervalue)
        {
            string query = string.Empty;
            int displayOrder = 0;
            List<DTO_FilterValue> keySetList = new List<DTO_FilterValue>();
            ////Variables to store lookup properties.
            string sqlLookupTable = string.Empty;
            string sqlFilter = string.Empty;
            string encodeColumn = string.Empty;
            string sqlSourceColumn = string.Empty;
            string dataType = string.Empty;
            bool hasJoin = false;
            string joinSQL = string.Empty;
            string joinAlias = string.Empty;
            string joinColumn = string.Empty;
            string aliasname = string.Empty;
            GetMetaDataLookUp(metaDataId, null, ref sqlLookupTable, ref sqlSourceColumn, ref encodeColumn, ref sqlFilter, ref dataType, ref hasJoin, ref joinSQL, ref joinAlias, ref joinColumn, ref aliasname);
            if (!string.IsNullOrEmpty(filtervalue))
            {

                // The alias is always dm in this lookup, and sqlFilter is not applied.
                query = "SELECT distinct " + sqlSourceColumn + " as DisplayText, " + encodeColumn + " as _keyvalue  FROM " + sqlLookupTable + " dm  WHERE " + sqlSourceColumn + " like (@filtervalue) ";
                foreach (DataRow dr in BaseDAL.Query(query, new Dictionary<string, object>() { { "filtervalue", filtervalue } }).GetDataSetRows())
                {
                    DTO_FilterValue newFilterValue = new DTO_FilterValue();
                    newFilterValue.MetaDataId = metaDataId;
                    newFilterValue.DisplayText = Helper.ConvertToString(dr.GetDataRowFieldValue("DisplayText")).Trim();
                    newFilterValue.KeyValue = Helper.ConvertToString(dr.GetDataRowFieldValue("_keyvalue")).Trim();
                    newFilterValue.DisplayOrder = displayOrder;
                    keySetList.Add(newFilterValue);
                    displayOrder++;
                    break;
                }
            }
            return keySetList;
        }

        /// <summary>
        /// Same single-row lookup as GetKeySetFromDisplayText, but matched with LIKE on the
        /// ETLOutputKey column and with no check for an empty outputKey.
        /// </summary>
        public static List<DTO_FilterValue> GetKeySetFromOutPutKey(int metaDataId, string outputKey)
        {
            string query = string.Empty;
            int displayOrder = 0;
            List<DTO_FilterValue> keySetList = new List<DTO_FilterValue>();
            //Variables to store lookup properties.
            string sqlLookupTable = string.Empty;
            string sqlFilter = string.Empty;
            string encodeColumn = string.Empty;
            string sqlSourceColumn = string.Empty;
            string dataType = string.Empty;

            bool hasJoin = false;
            string joinSQL = string.Empty;
            string joinAlias = string.Empty;
            string joinColumn = string.Empty;
            string aliasname = string.Empty;

            GetMetaDataLookUp(metaDataId, null, ref sqlLookupTable, ref sqlSourceColumn, ref encodeColumn, ref sqlFilter, ref dataType, ref hasJoin, ref joinSQL, ref joinAlias, ref joinColumn, ref aliasname);

            // The configured lookup table needs an ETLOutputKey column for this query to run.
            query = "SELECT distinct " + sqlSourceColumn + " as DisplayText, " + encodeColumn + " as _keyvalue  FROM " + sqlLookupTable + " dm  WHERE ETLOutputKey like (@outputKey) ";
            foreach (DataRow dr in BaseDAL.Query(query, new Dictionary<string, object>() { { "outputKey", outputKey } }).GetDataSetRows())
            {
                DTO_FilterValue newFilterValue = new DTO_FilterValue();
                newFilterValue.MetaDataId = metaDataId;
                newFilterValue.DisplayText = Helper.ConvertToString(dr.GetDataRowFieldValue("DisplayText")).Trim();
                newFilterValue.KeyValue = Helper.ConvertToString(dr.GetDataRowFieldValue("_keyvalue")).Trim();
                newFilterValue.DisplayOrder = displayOrder;
                keySetList.Add(newFilterValue);
                displayOrder++;
                break;
            }
            return keySetList;
        }

        /// <summary>
        /// Matches outputKey with LIKE against the FriendlyName column of the lookup table, not the
        /// source column, and returns at most the first match as display text plus key.
        /// </summary>
        public static List<DTO_FilterValue> GetKeySetFromETLValue(int metaDataId, string outputKey)
        {
            string query = string.Empty;
            int displayOrder = 0;
            List<DTO_FilterValue> keySetList = new List<DTO_FilterValue>();
            ////Variables to store lookup properties.
            string sqlLookupTable = string.Empty;
            string sqlFilter = string.Empty;
            string encodeColumn = string.Empty;
            string sqlSourceColumn = string.Empty;
            string dataType = string.Empty;

            bool hasJoin = false;
            string joinSQL = string.Empty;
            string joinAlias = string.Empty;
            string joinColumn = string.Empty;
            string aliasname = string.Empty;

            GetMetaDataLookUp(metaDataId, null, ref sqlLookupTable, ref sqlSourceColumn, ref encodeColumn, ref sqlFilter, ref dataType, ref hasJoin, ref joinSQL, ref joinAlias, ref joinColumn, ref aliasname);

            // The configured lookup table needs a FriendlyName column for this query to run; the
            // alias is fixed to dm and sqlFilter is not applied.
            query = "SELECT distinct " + sqlSourceColumn + " as DisplayText, " + encodeColumn + " as _keyvalue  FROM " + sqlLookupTable + " dm  WHERE FriendlyName like (@outputKey) ";
            foreach (DataRow dr in BaseDAL.Query(query, new Dictionary<string, object>() { { "outputKey", outputKey } }).GetDataSetRows())
            {
                DTO_FilterValue newFilterValue = new DTO_FilterValue();
                newFilterValue.MetaDataId = metaDataId;
                newFilterValue.DisplayText = Helper.ConvertToString(dr.GetDataRowFieldValue("DisplayText")).Trim();
                newFilterValue.KeyValue = Helper.ConvertToString(dr.GetDataRowFieldValue("_keyvalue")).Trim();
                newFilterValue.DisplayOrder = displayOrder;
                keySetList.Add(newFilterValue);
                displayOrder++;
                break;
            }
            return keySetList;
        }


    }
}
