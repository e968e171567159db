/*
 * Holds one bin of a field: its typing, sort order, default flag, SQL text and list of groups.
 * String-named members wrap the typed ones so a mapper can fill either: enum names go through
 * EnumParse, and only "Y" sets Default. GetSqlFilterForBin then looks up a group's SQL filter by
 * its display text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValtaTo.Utilities;
using ValtaTo.DataLayer;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A bin that groups a field's values (MetaDataBin, or a built-in one). The ...toEnum columns
    /// fill the enums of the same name and DefaultBin ('Y'/'N') fills Default. BinCaseFilter is the
    /// label expression SqlColumnName and BinFieldName the column text SqlColumnText.
    /// </summary>
    public class DTO_MetaDataBin : ICloneable
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int FieldKey { get; set; }
        public string FieldName { get; set; }
        public int RankOrganizer { get; set; }
        public Helper.HLDataType DataType { get; set; }
        public string DataTypetoEnum { get { return DataType.ToString(); } set { DataType = value.EnumParse<Helper.HLDataType>(); } }
        public HelperDAL.SqlDataType SqlDataType { get; set; }
        public string SqlDataTypetoEnum { get { return SqlDataType.ToString(); } set { SqlDataType = value.EnumParse<HelperDAL.SqlDataType>(); } }
        public Helper.BinType BinType { get; set; }
        public string BinTypetoEnum { get { return BinType.ToString(); } set { BinType = value.EnumParse<Helper.BinType>(); } }
        public Helper.SortOrder SortOrder { get; set; }
        public string SortOrdertoEnum { get { return SortOrder.ToString(); } set { SortOrder = value.EnumParse<Helper.SortOrder>(); } }
        public bool Default { get; set; }
        public string DefaultBin { get { return Default ? "Y" : "N"; } set { Default = value == "Y"; } }
        public string SqlColumnName { get; set; }
        public string BinCaseFilter { get { return SqlColumnName; } set { SqlColumnName = value; } }
        public string SqlColumnText { get; set; }
        public string BinFieldName { get { return SqlColumnText; } set { SqlColumnText = value; } }
        public string SqlGroupNumber { get; set; }
        public string FieldNameSuffix { get; set; }
        public string CanDrillThru { get; set; }
        public List<DTO_MetaDataBinDetail> BinDetail { get; set; }

        public object Clone()
        {
            // MemberwiseClone is shallow, so the clone shares the same BinDetail list and adding
            // or removing details in one shows in the other; only reassigning BinDetail separates
            // them.
            return MemberwiseClone();
        }

        public string GetSqlFilterForBin(string filterValue)
        {
            // Returns the SqlFilter of the first detail whose DisplayText equals filterValue
            // exactly, case-sensitive, and null when BinDetail is null or nothing matches. Details
            // loaded through SqlFiltertoEmpty give an empty string rather than null for a missing
            // filter.
            return BinDetail?.FirstOrDefault(d => d.DisplayText == filterValue)?.SqlFilter;
        }
    }
}
