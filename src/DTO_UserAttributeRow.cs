/*
 * Holds one user attribute row: the owning user id, a metadata field id and name, a numeric key
 * value and two flags stored as strings.
 */
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;

namespace ValtaTo.DataLayer
{
    public class DTO_UserAttributeRow
    {
        public int MetaDataId { get; set; }
        public string FieldName { get; set; }
        public long KeyValue { get; set; }
        public string ShowInManagerUserSettings_bool { get; set; }
        public string ShowInUserSettingsBool { get; set; }
        public int UserId { get; set; }
    }
}
