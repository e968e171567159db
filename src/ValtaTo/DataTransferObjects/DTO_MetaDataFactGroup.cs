using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A row of MetaDataFactGroup.
    /// </summary>
    public class DTO_MetaDataFactGroup
    {
        public int _key { get; set; }
        public string FactGroupName { get; set; }
        public bool Available { get; set; }
    }
}
