/*
 * Thrown by Synchronizer.Get when no response arrives in time or the wait is cancelled, and
 * rethrown by RequestResponseHandler.GetResponse unless the handler was destroyed.
 */
using System;

namespace Almevex.Services.Event
{
    [Serializable]
    public class ResponseTimeoutException : EventServiceException
    {
        public ResponseTimeoutException(string message) : base(message)
        {
        }

        public ResponseTimeoutException(string message, Exception cause) : base(message, cause)
        {
        }

        public ResponseTimeoutException(Exception cause) : base(cause)
        {
        }
    }
}
