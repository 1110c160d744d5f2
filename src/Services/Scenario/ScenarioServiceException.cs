
namespace Almevex.Services.Scenario {
	/// <summary>
	/// An Exception thrown when performing a Scenario Service operation fails.  There are two main classes of error
	/// this exception may be used to report, subtypes are available for some:
	/// 
	/// <ul>
	///  <li>Client side validation problems - bad or missing parameters were passed.  These will not involve a round-trip
	///  to the service but are detected beforehand - see {@link InvalidInputParameterException}.
	/// 
	///  <li>Server-side failures to complete the action on the service - there is some problem with the service or data
	///  it holds, or the service know that the received message is not a valid message to use.
	/// </ul>
	/// </summary>
	[System.Serializable]
	public class ScenarioServiceException : System.Exception
	{

		public ScenarioServiceException()
		{
		}

		public ScenarioServiceException(string message) : base(message)
		{
		}

		public ScenarioServiceException(string message, System.Exception cause) : base(message, cause)
		{
		}

		/// <summary>
		/// cause must not be null. Its Message is read to build this exception's message, so a null
		/// cause throws NullReferenceException first.
		/// </summary>
		public ScenarioServiceException(System.Exception cause) : base(cause.Message, cause)
		{
		}
	}
}
