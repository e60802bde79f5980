/*
 * Defines an exception that carries, beside the base message, an optional header and custom
 * message text, with the usual constructor set including the serialization one.
 */
using System;
using System.Runtime.Serialization;

namespace ZenroTix.Services
{
    [Serializable]
    public class FacebookUserServiceException : Exception
    {
        public string ErrorHeader { get; set; }
        public string CustomErrorMessage { get; set; }

        public FacebookUserServiceException()
        {

        }

        public FacebookUserServiceException(string message) : base(message)
        {

        }

        /// <summary>
        /// Only this constructor fills ErrorHeader and CustomErrorMessage; the others leave both
        /// null unless callers assign them through the public setters.
        /// </summary>
        public FacebookUserServiceException(string message, string errorHeader, string customErrorMessage) : base(message)
        {
            this.ErrorHeader = errorHeader;
            this.CustomErrorMessage = customErrorMessage;
        }

        public FacebookUserServiceException(string message, Exception inner) : base(message, inner)
        {

        }

        protected FacebookUserServiceException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

    }
}
