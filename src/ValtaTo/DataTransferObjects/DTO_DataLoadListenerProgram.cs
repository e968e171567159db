/*
 * Holds the file paths a listener's load program uses. IsDefault and Available are string flags,
 * not bools.
 */
using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A listener's load program (a DataLoadListenerProgram row); the LoadProgramPath column fills LoadFileBasePath.
    /// </summary>
    public class DTO_DataLoadListenerProgram
    {
        public int Id { get; set; }
        public int ListenerId { get; set; }
        public string IsDefault { get; set; }
        public string Available { get; set; }
        public string LoadFileBasePath { get; set; }
        /// <summary>
        /// Stores nothing itself: a value written through LoadProgramPath lands in
        /// LoadFileBasePath, so both names always return the same path.
        /// </summary>
        public string LoadProgramPath { get { return LoadFileBasePath; } set { LoadFileBasePath = value; } }
        public string LoadFileDownloadPath { get; set; }
        public string LoadFileSourcePath { get; set; }
        public string LoadLogFileDownloadPath { get; set; }
        public string LoadLogFileSourcePath { get; set; }
        public string LoadTempExtractPath { get; set; }
    }
}
