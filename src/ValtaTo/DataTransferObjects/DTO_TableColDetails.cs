using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// Nullability and default of a table column, from INFORMATION_SCHEMA.COLUMNS.
    /// </summary>
    public class DTO_TableColDetails
    {
        public string Is_Nullable { get; set; }
        public string COLUMN_DEFAULT { get; set; }
    }
}
