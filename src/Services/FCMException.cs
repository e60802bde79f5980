using System;
using System.Net;

namespace ZenroTix.Services
{
    /// <summary>
    /// A push send the server refused, with the HTTP status it answered.
    /// </summary>
    public class FCMException : Exception
    {
        public HttpStatusCode StatusCode { get; }

        public FCMException(HttpStatusCode statusCode, string message)
            : base(message)
        {
            StatusCode = statusCode;
        }
    }
}
