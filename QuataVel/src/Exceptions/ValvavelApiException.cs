using System;
using System.Net;
using System.Runtime.Serialization;

namespace QuataVel.Exceptions
{
    /// <summary>
    /// The exception the library throws for API, token and parse failures.
    /// </summary>
    [Serializable]
    public class ValvavelApiException : Exception
    {
        public ValvavelApiException()
        {
        }

        public ValvavelApiException(string message) : base(message)
        {
        }

        public ValvavelApiException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Pass null when no response came back, as happens when every retry ends in an exception.
        /// </summary>
        public ValvavelApiException(string message, HttpStatusCode? statusCode, Exception innerException) : base(message, innerException)
        {
            StatusCode = statusCode;
        }

        // so that a "this resource does not exist on this server" can be told apart from
        // a real failure without parsing the message text
        public HttpStatusCode? StatusCode { get; }

        /// <summary>
        /// Only base fields are restored, so StatusCode comes back as null after deserialization.
        /// </summary>
        protected ValvavelApiException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
