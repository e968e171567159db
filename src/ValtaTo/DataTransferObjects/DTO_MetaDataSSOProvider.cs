using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A claim string of MetaDataSSOMap and the metadata field it maps to.
    /// </summary>
    public class DTO_MetaDataSSOProvider
    {
        public string val_ClaimString { get; set; }
        public int MetadataId { get; set; }
    }
}
