namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// An available App_DataMapperTools entry: Key is its Id, Value its name and UserType its
    /// access type.
    /// </summary>
    public class DTO_DataMapperTool
    {
        public int Key { get; set; }
        public string Value { get; set; }
        public string Description { get; set; }
        public string HelpText { get; set; }
        public int UserType { get; set; }
        public string StoredProc { get; set; }
    }
}
