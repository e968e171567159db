using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A user's attribute value for a metadata field, resolved to its display value.
    /// </summary>
    public class DTO_MetaDataUserAttribute
    {
        public int UserId { get; set; }
        public string FilterValue { get; set; }
        public int MetaDataId { get; set; }
    }
}
