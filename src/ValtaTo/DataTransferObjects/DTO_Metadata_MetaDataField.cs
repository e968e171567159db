/*
 * Carries one metadata field and its palette settings between the database and the application.
 * The typed properties hold the values. The ...String, ...SmallInt and alias properties have no
 * storage of their own and read or write those same typed properties, so a mapper can bind either
 * name. The private YN helper produces the three-state text used by the nullable flag strings.
 */
using System;
using ValtaTo.Utilities;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A MetaDataField row joined with its palette row, which may be missing (then MD_FieldKey and
    /// the palette members are null). 'Y'/'N' flags come back as ...String columns.
    /// </summary>
    public class DTO_Metadata_MetaDataField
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
        public string DrillThruType { get; set; }
        public string DimensionTableJoinKey { get; set; }
        public bool DrillThruDefault { get; set; }
        /// <summary>
        /// Two-state: only the exact text "Y" sets true. Null, "N", "y" or any other text sets
        /// false, and the getter never returns null.
        /// </summary>
        public string DrillThruDefaultString { get { return DrillThruDefault ? "Y" : "N"; } set { DrillThruDefault = value == "Y"; } }
        public bool? Get_FilterfromFact { get; set; }
        /// <summary>
        /// Alias with no storage. It reads and writes Get_FilterfromFact, so setting either name
        /// changes both.
        /// </summary>
        public bool? GetFilterfromFact { get { return Get_FilterfromFact; } set { Get_FilterfromFact = value; } }
        public int? MD_FieldKey { get; set; }
        public string CategoryName { get; set; }
        public string FieldName { get; set; }
        public string FieldDesc { get; set; }
        public Helper.HLDataType? DataType { get; set; }
        /// <summary>
        /// Null text clears DataType, and any other text goes through EnumParse. The getter gives
        /// the enum member's name, or null when DataType is unset.
        /// </summary>
        public string DataTypeString { get { return DataType?.ToString(); } set { DataType = value == null ? null : value.EnumParse<Helper.HLDataType>(); } }
        public bool? DisplayInPalette { get; set; }
        /// <summary>
        /// Three-state, unlike DrillThruDefaultString: null stays null, exactly "Y" gives true, and
        /// any other text, including "y", gives false. The same rule holds for each nullable
        /// ...String flag below.
        /// </summary>
        public string DisplayInPaletteString { get { return YN(DisplayInPalette); } set { DisplayInPalette = value == null ? null : value == "Y"; } }
        public bool? Available { get; set; }
        public bool? Filterable { get; set; }
        public string FilterableString { get { return YN(Filterable); } set { Filterable = value == null ? null : value == "Y"; } }
        public bool? Measurable { get; set; }
        public string MeasurableString { get { return YN(Measurable); } set { Measurable = value == null ? null : value == "Y"; } }
        public string FunctionNameText { get; set; }
        public int? CategoryDisplayOrder { get; set; }
        public int? FieldDisplayOrder { get; set; }
        public bool? ShowInUserSettings { get; set; }
        public string ShowInUserSettingsString { get { return YN(ShowInUserSettings); } set { ShowInUserSettings = value == null ? null : value == "Y"; } }
        public bool? ShowUserSettingsFilter { get; set; }
        public string ShowUserSettingsFilterString { get { return YN(ShowUserSettingsFilter); } set { ShowUserSettingsFilter = value == null ? null : value == "Y"; } }
        public bool? AddNewVUDefault { get; set; }
        public string AddNewVUDefaultString { get { return YN(AddNewVUDefault); } set { AddNewVUDefault = value == null ? null : value == "Y"; } }
        public int? ScaleId { get; set; }
        /// <summary>
        /// The setter widens any short into ScaleId, and the getter narrows it back with a cast.
        /// Only values from -32768 to 32767 come back unchanged.
        /// </summary>
        public short? ScaleIdSmallInt { get { return (short?)ScaleId; } set { ScaleId = value; } }
        public int? RankOrganizer { get; set; }
        public string FunctionName { get; set; }
        public int? Cardinality { get; set; }
        public int? DisplayRows { get; set; }
        public bool? IsPii { get; set; }
        public string FactFilter { get; set; }
        /// <summary>
        /// Alias with no storage for FactFilter.
        /// </summary>
        public string Fact_Filter { get { return FactFilter; } set { FactFilter = value; } }
        public int? Fk_DrillThruTypeId { get; set; }
        public int? Fk_FactGroupId { get; set; }
        public int? Fk_CategoryId { get; set; }
        public int? fk_FactTable { get; set; }

        /// <summary>
        /// Maps null to null, true to "Y" and false to "N", so a missing palette value stays
        /// distinct from "N".
        /// </summary>
        private static string YN(bool? flag)
        {
            return flag == null ? null : flag.Value ? "Y" : "N";
        }
    }
}
