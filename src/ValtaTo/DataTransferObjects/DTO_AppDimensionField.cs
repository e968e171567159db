/*
 * Describes one field of a dimension table. Its flags are held as 'Y'/'N' strings rather than
 * bools, so callers compare text, while FieldType and _FieldType are two names for one value.
 */
using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A row of App_DimensionFields; the flags are 'Y' or 'N', and the FieldType column fills
    /// _FieldType.
    /// </summary>
    public class DTO_AppDimensionField
    {
        public int Id { get; set; }
        public int AppDimensionId { get; set; }
        public string FieldName { get; set; }
        public string FieldDescription { get; set; }
        public int FieldOrder { get; set; }
        public string _FieldType { get; set; }
        /// <summary>
        /// Has no storage of its own, so assigning "int" through either name makes both return
        /// "int".
        /// </summary>
        public string FieldType { get { return _FieldType; } set { _FieldType = value; } }
        public string Available { get; set; }
        public string PrimaryKey { get; set; }
        public string ViewableInUI { get; set; }
        public string Editable { get; set; }
        public string Sortable { get; set; }
        public string DefaultValue { get; set; }
        public string AllowEmptyOrNullValue { get; set; }
        public string AllowDuplicates { get; set; }
        public string Computed { get; set; }
        public string ComputeSQL { get; set; }
        public string ComputeSQLExt { get; set; }
        /// <summary>
        /// Unlike the string flags above, this is a real bool and defaults to false when unset.
        /// </summary>
        public bool UpdateFilters { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime LastUpdatedOn { get; set; }
        public string FetchSQL { get; set; }
        public int FieldLength { get; set; }
    }
}
