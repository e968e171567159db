using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A role's metadata attribute from MetaDataSSOMap and whether it acts as an implicit filter.
    /// </summary>
    public class DTO_GetRoleAttribute
    {
        public int MetadataId { get; set; }
        public bool ImplicitFilter { get; set; }
    }
}
