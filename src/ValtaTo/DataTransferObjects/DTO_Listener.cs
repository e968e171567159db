using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A listener of a customer (a Listener row) with the load folders of its default program; the Crypto column fills IsCryptoEnabled.
    /// </summary>
    public class DTO_Listener
    {
        public int Id { get; set; }
        public string Guid { get; set; }
        public string Name { get; set; }
        public string CustomerGuid { get; set; }
        public string Available { get; set; }
        public DateTime CreatedOn { get; set; }
        public bool IsCryptoEnabled { get; set; }
        public bool Crypto { get { return IsCryptoEnabled; } set { IsCryptoEnabled = value; } }
        public string ListenerGuid { get; set; }
        public string LoadFileBasePath { get; set; }
        public string LoadFileDownloadPath { get; set; }
        public string LoadFileSourcePath { get; set; }
        public string LoadLogFileDownloadPath { get; set; }
        public string LoadLogFileSourcePath { get; set; }
        public string LoadTempExtractPath { get; set; }
    }
}
