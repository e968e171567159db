namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A row of OCVSettings: an object viewer's stored procedure with its name, privileges and
    /// search flag.
    /// </summary>
    public class DTO_OCVSettings
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string StoredProcedure { get; set; }
        public string AllowedPrivileges { get; set; }
        public string StoredProcParams { get; set; }
        public bool IsSearchable { get; set; }
        public int MenuDisplayOrder { get; set; }
    }
}
