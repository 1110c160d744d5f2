/*
 * Adapts a HandleEventCallback delegate to IEventListener, invoking it once per event for single
 * events and batches alike.
 */
namespace Almevex.Event
{
	class HandleEventCallbackImpl : IEventListener
	{
		private readonly HandleEventCallback _callback;

		public HandleEventCallbackImpl(HandleEventCallback callback)
		{
			_callback = callback;
		}

		public void HandleEvent(Event evt)
		{
			_callback(evt);
		}

		public void HandleEvents(Event[] evts)
		{
			foreach (Event evt in evts) _callback(evt);
		}

		public override bool Equals(object obj)
		{
			// Equality follows the wrapped delegate, so two wrappers of the same callback match in
			// list lookups.
			return obj is HandleEventCallbackImpl && ((HandleEventCallbackImpl)obj)._callback == _callback;
		}

		public override int GetHashCode()
		{
			return _callback.GetHashCode();
		}
    }
}
