using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A field applied as an implicit filter for a role through MetaDataSSOMap.
    /// </summary>
    public class DTO_ImplicitFilter
    {
        public int metadataid { get; set; }
        public string fieldName { get; set; }
    }
}
