using Almevex.Util;

/// <summary> Package-level class that fields all exceptions originating from the event service. </summary>
namespace Almevex.Services.Event
{
	/// <summary> Base-class of all event service package-level exceptions. </summary>
 
	[System.Serializable]
	public class EventServiceException:AlmevexException
	{
		/// <summary> Constructor for "empty" exceptions. </summary>
		public EventServiceException(string message):base(message)
		{
		}
		/// <summary> Constructor using an existing exception information. </summary>
		public EventServiceException(string message, System.Exception cause):base(message, cause) 
		{
		}
        /// <summary>
        /// cause.Message is read before the base constructor runs, so a null cause throws
        /// NullReferenceException here. The message always matches the cause's.
        /// </summary>
        public EventServiceException(System.Exception cause)
            : base(cause.Message, cause)
        {
        }
    } // end of class EventServiceException defined.
} // end of namespace definition.
