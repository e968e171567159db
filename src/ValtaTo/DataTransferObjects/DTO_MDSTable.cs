using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A drill-through set as listed for picking, with its fact group and drill-through type names.
    /// </summary>
    public class DTO_MDSTable : DTO_MetadataDrillThruSet
    {
    }
}
