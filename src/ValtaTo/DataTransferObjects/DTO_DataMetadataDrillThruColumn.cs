/*
 * Nullable members let a stored NULL come back as null. The non-nullable ones, such as
 * DisplayOrder, fk_ocvid and the plain bools, read 0 or false when unset.
 */
using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A MetaDataDrillThruSetColumn row as stored, one member per column.
    /// </summary>
    public class DTO_DataMetadataDrillThruColumn
    {
        public int Id { get; set; }
        public int? MetaDataDrillThruSetId { get; set; }
        public int? MetaDataId { get; set; }
        public string DataType { get; set; }
        public string FieldName { get; set; }
        public int DisplayOrder { get; set; }
        public DateTime? CreatedOn { get; set; }
        public DateTime? LastUpdatedOn { get; set; }
        public string TableName { get; set; }
        public string ColumnName { get; set; }
        public string EmptyColor { get; set; }
        /// <summary>
        /// Has three states: true, false, or null when no value is stored.
        /// </summary>
        public bool? hideInDrillThru { get; set; }
        public string storedProcedureToFetchTargetObject { get; set; }
        public string APIContext { get; set; }
        public string JavascriptTarget { get; set; }
        public string JavascriptTargetParams { get; set; }
        /// <summary>
        /// A nullable int, so check it for null before using it as a number.
        /// </summary>
        public int? EncryptforMDSCId { get; set; }
        public string AllowedPrivileges { get; set; }
        public bool DisplayTruncateColumn { get; set; }
        public int fk_ocvid { get; set; }
        /// <summary>
        /// Null when the row has no deletion time.
        /// </summary>
        public DateTime? DeletedOn { get; set; }
        public bool IsSortable { get; set; }
        public bool IsNavigationAllowed { get; set; }
        public int? fk_TableName { get; set; }
    }
}
