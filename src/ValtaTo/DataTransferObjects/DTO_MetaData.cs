/*
 * Describes one palette field together with the SQL pieces needed to query it: columns, tables,
 * aliases, fact-table joins and filters. Many values appear under two names over one backing
 * property, so a mapper that fills either name sets the same storage. A 'Y'/'N' string, an enum
 * name or a smallint wraps a bool, an enum or an int, and plain-name aliases wrap the Sql...
 * members. Changing one member of a pair therefore changes the other.
 */
using System;
using ValtaTo.Utilities;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A palette field with its column, table and fact-table details. The 'Y'/'N' flags come back as
    /// ...String columns; ColumnName, AliasName, FactTableName, FactTableName_PK, FactTableAliasName,
    /// FactTableJoinKey, FactDrillGroup, Fact_Filter and FunctionName fill the Sql... members they name.
    /// </summary>
    public class DTO_MetaData
    {
        public int _internalkey { get; set; }
        public int FieldKey { get; set; }
        public string CategoryName { get; set; }
        public string FieldName { get; set; }
        public string FieldDesc { get; set; }
        public Helper.HLDataType DataType { get; set; }
        /// <summary>
        /// Every set parses through EnumParse and the getter returns the enum's name, so the value
        /// travels as its name, not its number.
        /// </summary>
        public string DataTypeString { get { return DataType.ToString(); } set { DataType = value.EnumParse<Helper.HLDataType>(); } }
        public bool DisplayInPalette { get; set; }
        /// <summary>
        /// Only exactly "Y" sets true; "y", "N", null or any other text sets false, and the getter
        /// writes back "Y" or "N". The other Y/N wrappers in this class follow the same rule.
        /// </summary>
        public string DisplayInPaletteString { get { return DisplayInPalette ? "Y" : "N"; } set { DisplayInPalette = value == "Y"; } }
        public bool Available { get; set; }
        public bool Filterable { get; set; }
        public string FilterableString { get { return Filterable ? "Y" : "N"; } set { Filterable = value == "Y"; } }
        public bool Measurable { get; set; }
        public string MeasurableString { get { return Measurable ? "Y" : "N"; } set { Measurable = value == "Y"; } }
        public string FunctionNameText { get; set; }
        /// <summary>
        /// A plain alias with no conversion, so null and empty pass through unchanged.
        /// </summary>
        public string FunctionNameTextString { get { return FunctionNameText; } set { FunctionNameText = value; } }
        public int? CategoryDisplayOrder { get; set; }
        public int? FieldDisplayOrder { get; set; }
        public bool ShowInUserSettings { get; set; }
        public string ShowInUserSettingsString { get { return ShowInUserSettings ? "Y" : "N"; } set { ShowInUserSettings = value == "Y"; } }
        public bool ShowUserSettingsFilter { get; set; }
        public string ShowUserSettingsFilterString { get { return ShowUserSettingsFilter ? "Y" : "N"; } set { ShowUserSettingsFilter = value == "Y"; } }
        public bool AddNewVUDefault { get; set; }
        public string AddNewVUDefaultString { get { return AddNewVUDefault ? "Y" : "N"; } set { AddNewVUDefault = value == "Y"; } }
        public int ScaleId { get; set; }
        /// <summary>
        /// The getter casts to short without a check, so ScaleId must lie in -32768..32767 to
        /// round-trip; for example 40000 reads back as -25536.
        /// </summary>
        public short ScaleIdSmallInt { get { return (short)ScaleId; } set { ScaleId = value; } }
        public int RankOrganizer { get; set; }
        public string SqlColumnFunction { get; set; }
        /// <summary>
        /// FunctionName and SqlColumnFunction share one value; FunctionName_forhavingclause and
        /// SqlColumnFunctionText below are separate members that it does not touch.
        /// </summary>
        public string FunctionName { get { return SqlColumnFunction; } set { SqlColumnFunction = value; } }
        public string FunctionName_forhavingclause { get; set; }
        public string SqlColumnFunctionText { get; set; }
        public int Cardinality { get; set; }
        public int DisplayRows { get; set; }
        public bool IsPii { get; set; }
        public int? Fk_CategoryId { get; set; }
        public DateTime? DeletedOn { get; set; }
        public string TableType { get; set; }
        public string SqlColumnName1 { get; set; }
        /// <summary>
        /// ColumnName is the same storage as SqlColumnName1, while SqlColumnName1_distinct and
        /// SqlFieldName are independent of it.
        /// </summary>
        public string ColumnName { get { return SqlColumnName1; } set { SqlColumnName1 = value; } }
        public string SqlColumnName1_distinct { get; set; }
        public string SqlFieldName { get; set; }
        public string SqlTableName1 { get; set; }
        public string SqlTableName1_PK { get; set; }
        public string SqlAliasName1 { get; set; }
        public string AliasName { get { return SqlAliasName1; } set { SqlAliasName1 = value; } }
        public string SqlFactTableName { get; set; }
        /// <summary>
        /// The fact-table aliases from here down to FactDrillGroup each forward to the Sql...
        /// member just above them, so setting either name of a pair updates both.
        /// </summary>
        public string FactTableName { get { return SqlFactTableName; } set { SqlFactTableName = value; } }
        public string SqlFactTableName_PK { get; set; }
        public string FactTableName_PK { get { return SqlFactTableName_PK; } set { SqlFactTableName_PK = value; } }
        public string SqlFactTableAliasName { get; set; }
        public string FactTableAliasName { get { return SqlFactTableAliasName; } set { SqlFactTableAliasName = value; } }
        public string SqlFactTableJoinKey { get; set; }
        public string FactTableJoinKey { get { return SqlFactTableJoinKey; } set { SqlFactTableJoinKey = value; } }
        public string SqlFactGroupName { get; set; }
        public string FactDrillGroup { get { return SqlFactGroupName; } set { SqlFactGroupName = value; } }
        public string SqlFilter { get; set; }
        /// <summary>
        /// Nullable, so an unset value stays distinct from false.
        /// </summary>
        public bool? Get_FilterfromFact { get; set; }
        public string FactFilter { get; set; }
        /// <summary>
        /// Fact_Filter forwards to FactFilter; SqlFilter above is a separate value.
        /// </summary>
        public string Fact_Filter { get { return FactFilter; } set { FactFilter = value; } }
        public string DrillThruDefault { get; set; }
        public string DrillThruType { get; set; }
        public string DimensionTableJoinKey { get; set; }
        public bool IsFactColNonNullable { get; set; }
    }
}
