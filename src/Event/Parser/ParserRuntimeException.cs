using System;
using Almevex.Util;

namespace Almevex.Event.Parser
{
    /// <summary>
    /// Thrown when an event string, or a value given for a field, does not fit its type.
    /// </summary>
    public class ParserRuntimeException : AlmevexException
    {
        public ParserRuntimeException(String message) : base(message)
        {
        }

        /// <summary>
        /// Keeps the exception that caused the mismatch as the inner exception.
        /// </summary>
        public ParserRuntimeException(String message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
