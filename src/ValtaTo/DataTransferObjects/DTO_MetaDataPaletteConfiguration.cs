/*
 * Holds one palette configuration row: display, filter and measure flags, ordering, scale and
 * category. It repeats the palette members of DTO_MetaData with the same wrapper pairs, but has no
 * SQL table or join members and adds isClosureSetParent.
 */
using System;
using ValtaTo.Utilities;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A row of MetaDataPaletteConfiguration. The 'Y'/'N' flags come back as ...String columns and
    /// DataType and ScaleId as DataTypeString and ScaleIdSmallInt.
    /// </summary>
    public class DTO_MetaDataPaletteConfiguration
    {
        public int _internalkey { get; set; }
        public int FieldKey { get; set; }
        public string CategoryName { get; set; }
        public string FieldName { get; set; }
        public string FieldDesc { get; set; }
        public Helper.HLDataType DataType { get; set; }
        /// <summary>
        /// EnumParse runs on every set, and the getter returns the enum's name.
        /// </summary>
        public string DataTypeString { get { return DataType.ToString(); } set { DataType = value.EnumParse<Helper.HLDataType>(); } }
        public bool DisplayInPalette { get; set; }
        /// <summary>
        /// Only exactly "Y" sets the bool true; anything else, including null or "y", sets false.
        /// The other ...String flags here follow the same rule.
        /// </summary>
        public string DisplayInPaletteString { get { return DisplayInPalette ? "Y" : "N"; } set { DisplayInPalette = value == "Y"; } }
        public bool Available { get; set; }
        public bool Filterable { get; set; }
        public string FilterableString { get { return Filterable ? "Y" : "N"; } set { Filterable = value == "Y"; } }
        public bool Measurable { get; set; }
        public string MeasurableString { get { return Measurable ? "Y" : "N"; } set { Measurable = value == "Y"; } }
        public string FunctionNameText { get; set; }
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
        /// The cast to short is unchecked, so a ScaleId outside -32768..32767 does not round-trip;
        /// for example 40000 reads back as -25536.
        /// </summary>
        public short ScaleIdSmallInt { get { return (short)ScaleId; } set { ScaleId = value; } }
        public int RankOrganizer { get; set; }
        /// <summary>
        /// Unlike in DTO_MetaData, FunctionName here is an ordinary property, not an alias over a
        /// SQL member.
        /// </summary>
        public string FunctionName { get; set; }
        public int Cardinality { get; set; }
        public int DisplayRows { get; set; }
        public bool IsPii { get; set; }
        public int? Fk_CategoryId { get; set; }
        public bool isClosureSetParent { get; set; }
    }
}
