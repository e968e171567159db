using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A metadata attribute mapped to a role in MetaDataSSOMap.
    /// </summary>
    public class DTO_RoleAttribute
    {
        public int MetadataId { get; set; }
    }
}
