namespace Almevex.Event
{
	/// <summary>
	/// Receives the events that a consumer or an event service channel delivers.
	/// </summary>
	public interface IEventListener
	{
		/// <summary>
		/// Takes one event per call; HandleEvents takes several in one call.
		/// </summary>
		void HandleEvent(Event evt);

		void HandleEvents(Event[] events);
	}

	/// <summary>Called with each event delivered.</summary>
	public delegate void HandleEventCallback(Event evt);
}
