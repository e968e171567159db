using System;

namespace ValtaTo.Utilities
{
    /// <summary>
    /// Logs the errors that the data layer handles through TracerHelper.
    /// </summary>
    public static class ErrorHandler
    {
        public static void AppHandleError(Exception ex, string context, string detail = "")
        {
            TracerHelper.Error($"{context} {detail} {ex}", "Platform", "AppHandleError");
        }

        public static void SendCriticalEmail(string exservice, string errormessage)
        {
            TracerHelper.Error(errormessage, "Critical", exservice);
        }
    }
}
