using System;
using System.Net;

namespace ValtaTo.Utilities
{
    /// <summary>
    /// An error of the data layer with a short title, the message and the HTTP status the back end answers with.
    /// </summary>
    public class FoundationsException : Exception
    {
        public string Title { get; }
        public HttpStatusCode StatusCode { get; } = HttpStatusCode.InternalServerError;
        public string Hint { get; }
        public bool Log { get; } = true;

        public FoundationsException(string title, string message, bool log = true) : base(message)
        {
            Title = title;
            Log = log;
        }

        public FoundationsException(HttpStatusCode statusCode, string message, string hint, Exception innerException = null)
            : base(message, innerException)
        {
            StatusCode = statusCode;
            Hint = hint;
        }
    }
}
