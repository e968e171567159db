using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// One item of a form's dimension list: its key and display values.
    /// </summary>
    public class DTO_FormsEngineTable
    {
        public int _key { get; set; }
        public string Value { get; set; }
        public string Value1 { get; set; }
    }
}
