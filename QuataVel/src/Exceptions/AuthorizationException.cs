/*
 * A plain Exception subtype that carries no extra state. Its constructors forward to the base
 * ones, and the protected one pairs with [Serializable] so an instance can be rebuilt from
 * SerializationInfo.
 */
using System;
using System.Runtime.Serialization;

namespace QuataVel.Exceptions
{
    [Serializable]
    public class AuthorizationException : Exception
    {
        public AuthorizationException()
        {
        }

        public AuthorizationException(string message) : base(message)
        {
        }

        public AuthorizationException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected AuthorizationException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
