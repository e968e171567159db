/*
 * Reads drill-through and binning metadata from the database into DTOs for MetaDataDAL.
 * GetMetaDataDrillThruColumns turns each column of one drill-through set into the parts of a left
 * join: the column's own table, alias and primary key. When the column lives outside the set's
 * fact table, it also supplies the fact table, alias and foreign key to join through.
 * GetMetaDataBinList gathers the database bins mapped to a list, duration or date field, then
 * appends copies of the matching internal bins from _internaldefaultmatchbinlist. GetMetaDataBin
 * looks up a single bin, internal list first, and fills its groups through GetMetaDataBinDetail;
 * across the bin methods an empty CanDrillThru is read as "Y".
 */
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using System;
using System.Collections.Generic;
using System.Data;
using HL = ValtaTo.DataTransferObjects;
using System.Linq;
using System.Security.Policy;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataLayer
{
    public partial class MetaDataDAL : BaseDAL
    {
        /// <summary>
        /// Returns one DTO per non-deleted column of the given drill-through set, ordered by
        /// DisplayOrder and then by column Id; a set Id with no matching rows gives an empty list.
        /// </summary>
        public static List<DTO_MetadataDrillThruColumn> GetMetaDataDrillThruColumns(int metaDataDrillThruSetId)
        {

            List<DTO_MetadataDrillThruColumn> returnList = new List<DTO_MetadataDrillThruColumn>();

            // A column with a MetaDataId takes its table, column and alias from its MetaDataField
            // row (mdf_mdsc), while a column without one uses its own TableName and fk_TableName.
            // The CASE blocks for jointable, jointablealias and join_fk stop at the first matching
            // branch. A column whose table equals the set's FromTableQuery gets nulls and needs no
            // extra join. A field with no FactTableJoinKey borrows the table and FK_Name from the
            // MetadataTableRelation row that links its table to the set's fact table.
            string strsQuery = @"select	distinct 
									mdf_mdsc.FieldKey as MetaDataId
                                    , mdf_mdsc.IsFactColNonNullable
                                    , LTRIM(RTRIM(isnull(mdsc.EmptyColor, ''))) as EmptyColor
                                    , LTRIM(RTRIM(isnull(mdsc.javascriptTarget, ''))) as JavascriptTarget,
                                    LTRIM(RTRIM(isnull(mdsc.JavascriptTargetParams, ''))) as javascriptTargetParams, 
                                    LTRIM(RTRIM(isnull(mdsc.hideInDrillThru, ''))) as hideInDrillThru, 
                                    LTRIM(RTRIM(isnull(mdsc.EncryptforMDSCId, ''))) as EncryptforMDSCId, 
                                    mdsc.fk_ocvid as OCVId
                                    ,COALESCE(mdsc.DataType, m.DataType, 'HLText') as Datatype
                                    
                                    ,  LTRIM(RTRIM(isnull(mdsc.ColumnName, mdf_mdsc.ColumnName)))            as leftjoincolumnname 
                                    ,  LTRIM(RTRIM(isnull(mdsc.FieldName, m.FieldName)))                 as displaycolumnname
                                    , 'left join ' as sqlkeyword1, 
                                    LTRIM(RTRIM(isnull(mdf_mdsc.TableName, mdsc.TableName)))             as leftjointablename
                                    , case when mdf_mdsc.TableName is not null then  LTRIM(RTRIM(isnull(mdf_mdsc.AliasName, mdf_mt.aliasname)))
                                     else  LTRIM(RTRIM(isnull(mdsc_mt.AliasName,mds_mt.AliasName))) end        as leftjoinalias
                                    , ' on ' as sqlkeyword2
                                    , case when mdf_mdsc.TableName is not null then  LTRIM(RTRIM(isnull(mdf_mdsc.AliasName, mdf_mt.aliasname)))
                                    else  LTRIM(RTRIM(mdsc_mt.AliasName)) end
											as leftjoinalias_againdot
                                    , case when mdf_mdsc.TableName is not null then mdf_mt.PrimaryKeyName else  LTRIM(RTRIM(mdsc_mt.PrimaryKeyName))
                                    end as leftjoinpk
                                    , ' = ' as sqlkeyword3
									, case 
											when mdsc.MetaDataId is not null and UPPER(mdf_mdsc.TableName) = UPPER(mds.FromTableQuery) then null
											when mdsc.MetaDataId is not null and mdf_mdsc.FactTableJoinKey is null
													then  LTRIM(RTRIM(mdf_mdsc_rr.TableName))
											when mdsc.MetaDataId is not null and UPPER(mdf_mdsc.FactTableName) = UPPER(mds.FromTableQuery)
													then  LTRIM(RTRIM(mds.FromTableQuery))
											when mdsc.MetaDataId is null and UPPER(mdsc.TableName) = UPPER(mds.FromTableQuery) then null
											when mdsc.MetaDataId is null and UPPER(mdsc.TableName) <> UPPER(mds.FromTableQuery) then 
													  LTRIM(RTRIM(mds.FromTableQuery))
                                            WHEN mdsc.MetaDataId IS NOT NULL
                                            AND mdf_mdsc.FactTableName IS NOT NULL
                                                THEN  LTRIM(RTRIM(mdf_mdsc.FactTableName))
											else null 
										end as jointable
									, 
										case 
                                            when mdsc.MetaDataId is not null and UPPER(mdf_mdsc.TableName) = UPPER(mds.FromTableQuery) then null
											when mdsc.MetaDataId is not null and mdf_mdsc.FactTableJoinKey is null
													then  LTRIM(RTRIM(mdf_mdsc_rr_mt.AliasName))
											when mdsc.MetaDataId is not null and UPPER(mdf_mdsc.FactTableName) = UPPER(mds.FromTableQuery)
													then  LTRIM(RTRIM(mds_mt.AliasName))
											when mdsc.MetaDataId is null and UPPER(mdsc.TableName) = UPPER(mds.FromTableQuery) then null
											when mdsc.MetaDataId is null and UPPER(mdsc.TableName) <> UPPER(mds.FromTableQuery) then  LTRIM(RTRIM(mds_mt.AliasName))
											 WHEN mdsc.MetaDataId IS NOT NULL
                                                AND mdf_mdsc.FactTableName IS NOT NULL
                                           THEN (SELECT DISTINCT Aliasname from MetaDataTable where UPPER(LTRIM(RTRIM(TableName)))=UPPER(LTRIM(RTRIM(mdf_mdsc.FactTableName))))
                                            else null 
										end as jointablealias
										,case 
                                            when mdsc.MetaDataId is not null and UPPER(mdf_mdsc.TableName) = UPPER(mds.FromTableQuery) then null
											when mdsc.MetaDataId is not null and mdf_mdsc.FactTableJoinKey is null
													then  LTRIM(RTRIM(mdf_mdsc_rr.FK_Name))
											when mdsc.MetaDataId is not null and UPPER(mdf_mdsc.FactTableName) = UPPER(mds.FromTableQuery)
													then  LTRIM(RTRIM(mdf_mdsc.FactTableJoinKey))
											when mdsc.MetaDataId is null and UPPER(mdsc.TableName) = UPPER(mds.FromTableQuery) then null
											when mdsc.MetaDataId is null and UPPER(mdsc.TableName) <> UPPER(mds.FromTableQuery) then LTRIM(RTRIM(mdsc_rr.FK_Name))
                                            WHEN mdsc.MetaDataId IS NOT NULL
                                            AND mdf_mdsc.FactTableJoinKey IS NOT NULL
                                       THEN  LTRIM(RTRIM(mdf_mdsc.FactTableJoinKey))
											else null 
										end as join_fk
									, mdsc.DisplayOrder	as DisplayOrder	
                                    , mdsc.Id as MDSColumnId
                                    from 
                                    MetaDataDrillThruSetColumn mdsc
                                    inner join MetaDataDrillThruSet mds on mds.Id = mdsc.MetaDataDrillThruSetId 
                                    inner join MetadataTable mds_mt on  mds.fk_FactTable= mds_mt.Id 
                                    left join MetaDataField mdf_mdsc on mdf_mdsc.FieldKey = mdsc.MetaDataId 
                                    left join MetaDataPaletteConfiguration m on m.Fieldkey = mdsc.MetadataId
                                    left join MetaDataTable mdf_mt on  UPPER(LTRIM(RTRIM(mdf_mt.TableName))) =  UPPER(LTRIM(RTRIM(mdf_mdsc.TableName)))
                                    
                                    left join MetaDataTable mdsc_mt on  
                                    mdsc_mt.Id = case 
																when mdsc.MetaDataId is not null then  LTRIM(RTRIM(mdf_mdsc.fk_factTable))
																when mdsc.MetaDataId is null then mdsc.fk_TableName
																end
									left join MetaDataField joinkey_mdf 
												on joinkey_mdf.fk_FactTable = case 
																when mdsc.MetaDataId is not null then  LTRIM(RTRIM(mdf_mdsc.fk_FactTable))
																when mdsc.MetaDataId is  null then  LTRIM(RTRIM(mdsc_mt.Id))
															end and joinkey_mdf.fk_FactTable is not null
									left join MetadataTable mfact_mt on mfact_mt.Id= joinkey_mdf.fk_FactTable and mfact_mt.fk_FactGroup = mds_mt.fk_FactGroup
                                    left join MetadataTableRelation mds_rr on  LTRIM(RTRIM(mds_rr.fk_TableName)) =  LTRIM(RTRIM(mds.fk_FactTable))
									left join MetadataTableRelation mdf_mdsc_rr on  LTRIM(RTRIM(mdf_mdsc_rr.fk_RelatedTableName)) = LTRIM(RTRIM(mdf_mdsc.fk_TableName))
																	and  LTRIM(RTRIM(mdf_mdsc_rr.fk_TableName)) =  LTRIM(RTRIM(mds.fk_FactTable))
									left join MetaDataTable mdf_mdsc_rr_mt on  LTRIM(RTRIM(mdf_mdsc_rr_mt.Id)) =  LTRIM(RTRIM(mdf_mdsc_rr.fk_TableName))
									left join MetadataTableRelation mdsc_rr on  LTRIM(RTRIM(mdsc_rr.fk_TableName)) =  LTRIM(RTRIM(mdsc.fk_TableName))
                                    where
                                    (mdsc.MetaDataId is NULL or mfact_mt.fk_FactGroup is not null) AND  -- need this condition for NTP drillthrus which have custom configurations without metadatas
                                    m.DeletedOn is null AND mdf_mdsc.DeletedOn is null 
									AND joinkey_mdf.DeletedOn is null
									AND mds.Id = " + metaDataDrillThruSetId.ToString() + @"
                                    and mdsc.DeletedOn is null                                    
                                    order by mdsc.DisplayOrder,mdsc.Id";

            DTO_MetadataDrillThruColumn EachItem = new DTO_MetadataDrillThruColumn();
            // The WHERE clause keeps custom columns plus those whose field's fact table shares the
            // set fact table's fk_FactGroup, since mfact_mt only matches within that group. It
            // drops deleted columns, fields and palette rows. DISTINCT folds together identical
            // rows that the one-to-many left joins can repeat.
            DataRowCollection resultsDataRow2 = BaseDAL.Query(strsQuery).GetDataSetRows();
            foreach (DataRow Row in resultsDataRow2)
            {
                // A fresh DTO per row is needed; reusing one instance would leave every list entry
                // pointing at the values of the last row.
                EachItem = new DTO_MetadataDrillThruColumn();                                
                EachItem.EmptyColor = Helper.ConvertToString(Row.GetDataRowFieldValue("EmptyColor")).Trim();
                EachItem.JavascriptTarget = Helper.ConvertToString(Row.GetDataRowFieldValue("JavascriptTarget")).Trim();
                EachItem.javascriptTargetParams = Helper.ConvertToString(Row.GetDataRowFieldValue("javascriptTargetParams")).Trim();
                EachItem.hideInDrillThru = Helper.ConvertToBool(Row.GetDataRowFieldValue("hideInDrillThru"));
                EachItem.EncryptforMDSCId = Helper.ConvertToInt32(Row.GetDataRowFieldValue("EncryptforMDSCId"));
                EachItem.fk_ocvid = Helper.ConvertToInt32(Row.GetDataRowFieldValue("OCVId"));
                // In SQL, DataType falls back from the column's own type to the palette's and
                // finally to 'HLText'; the round trip through Helper.HLDataType stores the enum's
                // name for that text.
                EachItem.DataType = (Helper.ConvertToString(Row.GetDataRowFieldValue("DataType"))).EnumParse<Helper.HLDataType>(true).ToString();
                EachItem.DisplayOrder = Helper.ConvertToInt32(Row.GetDataRowFieldValue("DisplayOrder"));
                // The fields ending in 1 describe the join to the column's own table:
                // SqlTableName1 under alias SqlAliasName1, matched on SqlTableName1_PK. Aliases
                // are upper-cased here, while table and column names keep their case.
                EachItem.SqlTableName1 = Helper.ConvertToString(Row.GetDataRowFieldValue("leftjointablename")).Trim();
                EachItem.SqlAliasName1 = Helper.ConvertToString(Row.GetDataRowFieldValue("leftjoinalias")).Trim().ToUpper();
                EachItem.SqlColumnName1 = Helper.ConvertToString(Row.GetDataRowFieldValue("leftjoincolumnname")).Trim();
                EachItem.FieldName = Helper.ConvertToString(Row.GetDataRowFieldValue("displaycolumnname")).Trim();
                EachItem.MetaDataId = Helper.ConvertToInt32(Row.GetDataRowFieldValue("MetaDataId"));
                EachItem.SqlTableName1_PK = Helper.ConvertToString(Row.GetDataRowFieldValue("leftjoinpk")).Trim();
                // SqlFactTableName, SqlFactTableAliasName and SqlFactTableJoinKey come from the
                // three parallel CASE columns, which test the same conditions in the same order
                // for their first five branches.
                EachItem.SqlFactTableName = Helper.ConvertToString(Row.GetDataRowFieldValue("jointable")).Trim();
                EachItem.SqlFactTableAliasName = Helper.ConvertToString(Row.GetDataRowFieldValue("jointablealias")).Trim().ToUpper();
                EachItem.SqlFactTableJoinKey = Helper.ConvertToString(Row.GetDataRowFieldValue("join_fk")).Trim();
                EachItem.IsFactColNonNullable = Helper.ConvertToBool(Row.GetDataRowFieldValue("IsFactColNonNullable"));
                EachItem.MDSColumnId = Helper.ConvertToInt32(Row.GetDataRowFieldValue("MDSColumnId"));
                returnList.Add(EachItem);
            }

            return returnList;
        }
        /// <summary>
        /// Returns the database bins mapped to the field, followed by the internal bins for its
        /// data type. A field that is deleted, or whose type is not HLSearchList, HLList,
        /// HLDuration or HLDate, yields no database rows.
        /// </summary>
        public static List<DTO_MetaDataBin> GetMetaDataBinList(int metadataId)
        {
            // FieldNameSuffix strips the token '[FieldName]' from SqlColumnText, as GetMetaDataBin
            // does. For example, '[FieldName] Hour' gives ' Hour'.
            string strsQuery = @"Select 
						M.FieldKey,
						M.FieldName,
                        --M.SqlDataType as mSqlDataType,
						M.RankOrganizer,
		                MB.Id, 
		                MB.Name,
		                MB.Description,
		                MB.DefaultBin,
						MB.BinType as BinTypetoEnum,
						MB.SqlDataType as SqlDataTypetoEnum,
                        Replace(SqlColumnText,'[FieldName]','') as FieldNameSuffix,
                        MB.SortOrder as SortOrdertoEnum,
                        MB.CanDrillThru
                from 
                MetaDataPaletteConfiguration M
                inner join MetaDataBinMap MBM on MBM.MetaDataId = M.FieldKey
                inner join MetaDataBin MB on MB.Id = MBM.MetaDataBinId 
                where M.DeletedOn is null AND M.FieldKey = @MetaDataId and M.DataType in ('HLSearchList', 'HLList', 'HLDuration','HLDate') ";

            // AdditionalBins picks which synthetic bin the else branch below adds (-1 for top, -2
            // for bottom), and dataTypeText completes that bin's name.
            int AdditionalBins = 0;
            string dataTypeText = string.Empty;
            Dictionary<string, object> applicationParams = new Dictionary<string, object>
            {
                 { "metadataId", metadataId }
            };

            // metaDataBin holds the rows as read, while metaDataBinReturn is built from new copies
            // of them.
            List<DTO_MetaDataBin> metaDataBin = new List<DTO_MetaDataBin>();
            List<DTO_MetaDataBin> metaDataBinReturn = new List<DTO_MetaDataBin>();
            // Query runs the statement with applicationParams and maps each row to a
            // DTO_MetaDataBin.
            metaDataBin = Query<DTO_MetaDataBin>(strsQuery, applicationParams);

            foreach (DTO_MetaDataBin newMetaDataBin in metaDataBin)
            {
                // Only Name, Description, Default, BinType, SqlDataType, FieldNameSuffix,
                // SortOrder and CanDrillThru are carried into the copy, so values such as FieldKey
                // or RankOrganizer read by the query are not kept.
                DTO_MetaDataBin metaDataBinCopy = new DTO_MetaDataBin();
                metaDataBinCopy.Id = newMetaDataBin.Id;
                metaDataBinCopy.Name = newMetaDataBin.Name;
                // Rows with a positive Id are real bins and are copied; an Id of zero or below
                // takes the else branch, which can only add synthetic Top or Bottom bins.
                if (metaDataBinCopy.Id > 0)
                
                {
                    metaDataBinCopy.Description = newMetaDataBin.Description;
                    metaDataBinCopy.Default = newMetaDataBin.Default;
                    metaDataBinCopy.BinType = newMetaDataBin.BinType;                    
                    metaDataBinCopy.SqlDataType = newMetaDataBin.SqlDataType;                    
                    metaDataBinCopy.FieldNameSuffix = newMetaDataBin.FieldNameSuffix;
                    metaDataBinCopy.SortOrder = newMetaDataBin.SortOrder;
                    metaDataBinCopy.CanDrillThru = newMetaDataBin.CanDrillThru;
                    // An empty drill-through flag means drill-through is allowed, so it becomes
                    // "Y"; a null value is not equal to "" and stays as it is.
                    if (metaDataBinCopy.CanDrillThru == "")
                        metaDataBinCopy.CanDrillThru = "Y";
                    metaDataBinReturn.Add(metaDataBinCopy);
                }
                else
                {
                    DTO_MetaDataBin tempcolumnno = new DTO_MetaDataBin();
                    if (metaDataBinCopy.Id < 0)
                    {
                        tempcolumnno = null;
                    }
                    // The synthetic top bin gets Id -1 and the name "Top 10 " plus dataTypeText.
                    // It copies the row's description, type, sort order and drill-through flag,
                    // but its suffix is empty and it is never the default.
                    if (AdditionalBins == -1)
                    {
                        tempcolumnno = new DTO_MetaDataBin();
                        tempcolumnno.Id = -1;
                        tempcolumnno.Name = "Top 10 " + dataTypeText;
                        tempcolumnno.Description = newMetaDataBin.Description;
                        tempcolumnno.Default = false;
                        // If reading or assigning BinType throws, the error goes to ErrorHandler
                        // and the bin falls back to Helper.BinType.Even instead of failing the
                        // whole list.
                        try
                        {
                            tempcolumnno.BinType = newMetaDataBin.BinType;
                        }
                        catch (Exception ex)
                        {
                            ErrorHandler.AppHandleError(ex, "jordan: we need an API to update schema on fly, alter table, table name, add or delete, columnname, column type, length, defaultvalue", "");
                            tempcolumnno.BinType = Helper.BinType.Even;
                        }
                        tempcolumnno.SqlDataType = newMetaDataBin.SqlDataType;
                        tempcolumnno.FieldNameSuffix = "";
                        tempcolumnno.SortOrder = newMetaDataBin.SortOrder;
                        tempcolumnno.CanDrillThru = newMetaDataBin.CanDrillThru;
                        if (tempcolumnno.CanDrillThru == "")
                            tempcolumnno.CanDrillThru = "Y";
                        metaDataBinReturn.Add(tempcolumnno);
                    }
                    // Same as the -1 case, but with Id -2 and the name "Bottom 10 " plus
                    // dataTypeText.
                    if (AdditionalBins == -2)
                    {
                        tempcolumnno = new DTO_MetaDataBin();
                        tempcolumnno.Id = -2;
                        tempcolumnno.Name = "Bottom 10 " + dataTypeText;
                        tempcolumnno.Description = newMetaDataBin.Description;
                        tempcolumnno.Default = false;
                        try
                        {
                            tempcolumnno.BinType = newMetaDataBin.BinType;
                        }
                        catch (Exception ex)
                        {
                            ErrorHandler.AppHandleError(ex, "jordan: we need an API to update schema on fly, alter table, table name, add or delete, columnname, column type, length, defaultvalue", "");
                            tempcolumnno.BinType = Helper.BinType.Even;
                        }
                        tempcolumnno.SqlDataType = newMetaDataBin.SqlDataType;
                        tempcolumnno.FieldNameSuffix = "";
                        tempcolumnno.SortOrder = newMetaDataBin.SortOrder;
                        tempcolumnno.CanDrillThru = newMetaDataBin.CanDrillThru;
                        if (tempcolumnno.CanDrillThru == "")
                            tempcolumnno.CanDrillThru = "Y";
                        metaDataBinReturn.Add(tempcolumnno);
                    }
                    
                }

            }
            

            // When no metadata is found for the Id, neither internal bins nor the date default are
            // added, and only the database bins are returned.
            DTO_MetaData metaData = MetaDataDAL.GetMetaData(metadataId);
            if (metaData != null)
            {
                //Load copies of the internal bins that match for current metadata data type only
                List<DTO_MetaDataBin> binsList = _internaldefaultmatchbinlist.Cast<DTO_MetaDataBin>().Where(abin => abin.DataType == metaData.DataType).Select(abin => (DTO_MetaDataBin)abin.Clone()).ToList();
                // Internal bins are appended after the database bins, so database bins always come
                // first in the result.
                metaDataBinReturn.AddRange(binsList);

                // This will add default bin if nothing else is set
                if (metaData.DataType == Helper.HLDataType.Date && metaDataBinReturn.Where(e => e.Default).Count() == 0)
                {
                    // For date fields where no bin is marked default, bin 40905 becomes the
                    // default if it is in the list. Internal bins are copies, so the shared
                    // _internaldefaultmatchbinlist is left as it is.
                    DTO_MetaDataBin dateBin = metaDataBinReturn.Where(e => e.Id == 40905).FirstOrDefault();
                    if (dateBin != null)
                    {
                        dateBin.Default = true;
                    }
                }
            }

            return metaDataBinReturn;
        }

        /// <summary>
        /// Resolves one bin by Id, taking a predefined internal bin when one matches and otherwise
        /// reading the MetaDataBin row along with its detail groups.
        /// </summary>
        public static DTO_MetaDataBin GetMetaDataBin(int metadataBinId, int metaDataId)
        {
            // BinsByName.None means no binning, so null is returned before any lookup, and callers
            // must handle null for this value.
            if(metadataBinId == (int)Helper.BinsByName.None)  return null;

            DTO_MetaDataBin metaDataBin = null;
            // Check if its one of the pre-defined bin

            foreach (DTO_MetaDataBin abin in _internaldefaultmatchbinlist)
            {
                // Internal bins are matched first, so a database row with the same Id is never
                // read. The object returned is the entry of _internaldefaultmatchbinlist itself,
                // not a Clone as in GetMetaDataBinList, so changes to it persist in the shared
                // list; its BinDetail is not loaded here.
                if (abin.Id == metadataBinId)
                {
                    metaDataBin = abin;
                    break;
                }
            }

            if (metaDataBin != null) return metaDataBin;

            string strsQuery = @"Select 
							MB.Id,
                            MB.Name,
                            MB.Description,
                            DataType as DataTypetoEnum,
                            SqlDataType as SqlDataTypetoEnum,
                            SqlColumn as SqlColumnName,
                            SqlColumnText,
                            SqlGroupNumber,
                            MB.DefaultBin,
                            MB.BinType as BinTypetoEnum,
							MB.SortOrder as SortOrdertoEnum,
                            MB.CanDrillThru,
                            Replace(MB.SqlColumnText,'[FieldName]','') as FieldNameSuffix
                            from 
                            MetaDataBin MB
                            WHERE  MB.Id = @metadataBinId ";

            Dictionary<string, object> applicationParams = new Dictionary<string, object>
            {
                 { "metadataBinId", metadataBinId }
            };

            List<DTO_MetaDataBin> metaDataBinList = Query<DTO_MetaDataBin>(strsQuery, applicationParams);
            // Starting from an empty DTO means an Id with no database row yields a DTO with
            // default values instead of null.
            metaDataBin = new DTO_MetaDataBin();

            foreach (DTO_MetaDataBin newBin in metaDataBinList)
            {
                // Each row replaces the previous result, so if several rows came back, the last
                // one would win.
                metaDataBin = new DTO_MetaDataBin();
                metaDataBin.Id = newBin.Id.ConvertToInt32();
                metaDataBin.Name = newBin.Name.ConvertToString().Trim();
                metaDataBin.Description = newBin.Description.ConvertToString().Trim();
                // Text and enum values are normalised through ConvertToString, Trim and EnumParse.
                // Unlike GetMetaDataBinList, this path also fills DataType, SqlColumnName,
                // SqlColumnText and SqlGroupNumber.
                metaDataBin.BinType = newBin.BinType.ConvertToString().Trim().EnumParse<Helper.BinType>();
                metaDataBin.DataType = newBin.DataType.EnumParse<Helper.HLDataType>();
                metaDataBin.SqlColumnName = newBin.SqlColumnName.ConvertToString().Trim();
                metaDataBin.SqlColumnText = newBin.SqlColumnText.ConvertToString().Trim();
                metaDataBin.SqlGroupNumber = newBin.SqlGroupNumber.ConvertToString().Trim();                
                metaDataBin.SqlDataType = newBin.SqlDataType.EnumParse<HelperDAL.SqlDataType>();
                // Default is taken from the DefaultBin column here, whereas GetMetaDataBinList
                // copies the Default property that Query already filled.
                metaDataBin.Default = newBin.DefaultBin.ConvertToBool();
                metaDataBin.FieldNameSuffix = newBin.FieldNameSuffix.ConvertToString().Trim();
                metaDataBin.SortOrder = newBin.SortOrder.ConvertToString().Trim().EnumParse<Helper.SortOrder>();
                metaDataBin.CanDrillThru = newBin.CanDrillThru.ConvertToString().Trim();
                if(metaDataBin.CanDrillThru == "") metaDataBin.CanDrillThru = "Y";

                // Detail groups are fetched with the same bin Id that selected this row.
                metaDataBin.BinDetail = GetMetaDataBinDetail(metadataBinId);
            }

            return metaDataBin;
        }

        /// <summary>
        /// Returns the groups of one bin ordered by GroupNumber, so the list follows the bin's
        /// group numbering; a bin with no groups gives an empty list.
        /// </summary>
        public static List<DTO_MetaDataBinDetail> GetMetaDataBinDetail(int metadataBinId)
        {
            List<DTO_MetaDataBinDetail> metaDataBinDetail = new List<DTO_MetaDataBinDetail>();
            string strsQuery = @"SELECT Id, MetaDataBinId, GroupNumber, DisplayText, SqlFilter as SqlFiltertoEmpty, CanDrillThru as CanDrillThru
                            FROM MetaDataBinDetail mdbd
                            WHERE mdbd.MetaDataBinId =  " + metadataBinId.ToString() + " ORDER BY mdbd.GroupNumber ";

            List<DTO_MetaDataBinDetail> BinList = Query<DTO_MetaDataBinDetail>(strsQuery);
            foreach(DTO_MetaDataBinDetail chkBin in BinList)
            {
                // Each DTO from Query is changed in place before it is added, so the returned list
                // holds the same objects Query produced, with empty flags set to "Y".
                if (chkBin.CanDrillThru == "")
                    chkBin.CanDrillThru = "Y";
                metaDataBinDetail.Add(chkBin);
            }

            return metaDataBinDetail;
        }
    }
}
