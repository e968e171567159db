namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// One value of a dimension lookup: its key, friendly name and, when asked for, a site flag column.
    /// </summary>
    public class DTO_Dimension
    {
        public int KeyValue { get; set; }
        public string FriendlyName { get; set; }
        public bool Nexgen_stat { get; set; }
        public bool Nexgen_routine { get; set; }
    }
}
