/*
 * Maps one MetaDataField row to where a field's values live: its column, table and alias, its
 * fact-table join and its filter settings. Wrapper members convert the stored forms ('Y'/'N',
 * nullable bool, nullable enum name) into typed ones, and MetaData can carry a full DTO_MetaData
 * alongside.
 */
using System;
using ValtaTo.Utilities;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A row of MetaDataField: where a field's values live. _idkey comes back as FieldId, and
    /// DrillThruDefault ('Y'/'N'), Get_filterfromFact and DataType as DrillThruDefaultString,
    /// GetFilterfromFact and DataTypeString.
    /// </summary>
    public class DTO_MetaDataField
    {
        public int FieldId { get; set; }
        public int FieldKey { get; set; }
        public string ColumnName { get; set; }
        public string TableName { get; set; }
        public string AliasName { get; set; }
        public string SqlFilter { get; set; }
        public string FactTableName { get; set; }
        public string FactTableJoinKey { get; set; }
        public string FactGroupName { get; set; }
        public bool DrillThruDefault { get; set; }
        /// <summary>
        /// Only exactly "Y" sets DrillThruDefault true; anything else, null included, sets false.
        /// </summary>
        public string DrillThruDefaultString { get { return DrillThruDefault ? "Y" : "N"; } set { DrillThruDefault = value == "Y"; } }
        public string DrillThruType { get; set; }
        public string DimensionTableJoinKey { get; set; }
        public bool? Get_FilterfromFact { get; set; }
        /// <summary>
        /// Alias of Get_FilterfromFact; both keep null apart from false.
        /// </summary>
        public bool? GetFilterfromFact { get { return Get_FilterfromFact; } set { Get_FilterfromFact = value; } }
        public string FactFilter { get; set; }
        public string Fact_Filter { get { return FactFilter; } set { FactFilter = value; } }
        public int? Fk_DrillThruTypeId { get; set; }
        public int? Fk_FactGroupId { get; set; }
        public int? fk_FactTable { get; set; }
        public Helper.HLDataType? DataType { get; set; }
        /// <summary>
        /// A null string leaves DataType null and the getter then returns null; any other string is
        /// parsed with EnumParse.
        /// </summary>
        public string DataTypeString { get { return DataType?.ToString(); } set { DataType = value == null ? null : value.EnumParse<Helper.HLDataType>(); } }
        public int IsPromotedToPalette { get; set; }
        public DTO_MetaData MetaData { get; set; }
    }
}
