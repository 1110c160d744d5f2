namespace Almevex.Services.Event
{
	/// <summary> Event service exception raised for communication failures. </summary>
	[System.Serializable]
	public class CommunicationException : EventServiceException
	{
		public CommunicationException(string message) : base(message)
		{
		}

		public CommunicationException(string message, System.Exception cause) : base(message, cause)
		{
		}

		/// <summary>
		/// The message is read from cause, so a null cause throws inside the base constructor.
		/// </summary>
		public CommunicationException(System.Exception cause) : base(cause)
		{
		}
	}
}
