/*
 * Collects shared data layer constants: the scope_identity() select that insert batches append, a
 * listener type enum and request status strings.
 */
using System.Net.Http.Headers;
using System.Text.Json;
using System.Net.Http;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using Microsoft.Data.SqlClient;

namespace ValtaTo.DataLayer
{
    public static class TokenHelper
    {


        /// <summary>
        /// Returns the same text that the insert statements in this document write inline.
        /// </summary>
        public static string ScopeIdentitySql()
        {
            return "SELECT CAST(scope_identity() AS INT)";
        }

        public enum ListenerType
        {
            DICOM,
            HL7,
            CSV,
            ICS,
            XLS,
            XML
        }

        public static class RequestStatus
        {
            public const string Started = "STARTED";
            public const string Success = "SUCCESS";
            public const string Failure = "FAILURE";
        }

    }
}
