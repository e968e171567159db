using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A table left-joined into a drill-through query and the key it joins on.
    /// </summary>
    public class DTO_leftjoins
    {
        public string leftjointablename { get; set; }
        public string leftjoinaliasname { get; set; }
        public string leftjoin_pk { get; set; }
        public string fk_tablename { get; set; }
        public string fk_aliasname { get; set; }
        public string fk_name { get; set; }
        public bool IsFactColNonNullable { get; set; }
    }
}
