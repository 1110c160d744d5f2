using System.Collections.ObjectModel;
using Almevex.Event;
using Almevex.Util;

namespace Almevex.Engine.Client
{
	/// <summary>
	/// A named consumer of a client: receives the events sent on its channels and hands them to its
	/// listeners. Its "consumerConnected" and "consumerChannels" properties notify their changes.
	/// </summary>
	public interface IConsumerOperations
	{
		string Name { get; }

		ReadOnlyCollection<string> Channels { get; }

		/// <summary>
		/// A null array or a null element is an EngineException. The same channels in the same
		/// order change nothing; other channels reconnect the consumer if its client has a
		/// connection.
		/// </summary>
		void SetChannels(string[] newChannels);

		bool ConsumerConnected { get; }

		event HandleEventCallback EventReceived;

		/// <summary>
		/// Null throws ArgumentNullException. A listener added twice receives each batch twice.
		/// </summary>
		void AddEventListener(IEventListener listener);

		void RemoveEventListener(IEventListener listener);

		void RemoveAllEventListeners();

		IEventListener[] GetEventListeners();

		/// <summary>
		/// Listeners added without "Sync" run on the client's notification thread; the Sync
		/// variants run on the thread making the change.
		/// </summary>
		void AddPropertyChangeListener(PropertyChangedEventHandler listener);

		void RemovePropertyChangeListener(PropertyChangedEventHandler listener);

		void AddPropertyChangeListener(string propertyName, PropertyChangedEventHandler listener);

		void RemovePropertyChangeListener(string propertyName, PropertyChangedEventHandler listener);

		void AddPropertyChangeListenerSync(PropertyChangedEventHandler listener);

		void RemovePropertyChangeListenerSync(PropertyChangedEventHandler listener);

		void AddPropertyChangeListenerSync(string propertyName, PropertyChangedEventHandler listener);

		void RemovePropertyChangeListenerSync(string propertyName, PropertyChangedEventHandler listener);
	}
}
