namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A dimension row's key and the text of one of its columns.
    /// </summary>
    public class DTO_DimDictionary
    {
        public int _key { get; set; }
        public string column { get; set; }
    }
}
