using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A business parameter's expiry for reminder e-mails: Df is today minus ValidUntil in days
    /// and ExpirationText names the reminder it falls on.
    /// </summary>
    public class DTO_BusinessParameterEmailInfos
    {
        public int _Id { get; set; }
        public int Id { get { return _Id; } set { _Id = value; } }
        public string BPName { get; set; }
        public int Df { get; set; }
        public string EmailType { get; set; }
        public DateTime ValidUntil { get; set; }
        public string ExpirationText { get; set; }
        public string ExpirationType { get { return ExpirationText; } set { ExpirationText = value; } }
    }
}
