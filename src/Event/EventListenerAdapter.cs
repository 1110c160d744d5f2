namespace Almevex.Event
{
/// <summary>
/// Base listener whose batch handler passes each event in order to HandleEvent, which does nothing.
/// </summary>
public abstract class EventListenerAdapter : IEventListener {

	public virtual void HandleEvent(Event evt)
	{
	}

	public virtual void HandleEvents(Event[] events)
	{
		foreach (Event e in events) {
			HandleEvent(e);
		}
	}
}

}
