using System;
using Almevex.Engine.Client;
using Almevex.Util;

namespace Almevex.Net.Client
{
	/// <summary>
	/// What every client has: where its engine is, its connection, and notifications of its property
	/// changes ("connected", "allConsumersConnected", "engineInfo", "status", ...). Listeners added
	/// without "Sync" are called on a notification thread of the client's; "Sync" listeners on the thread
	/// that made the change.
	/// </summary>
	public interface IBaseClient : IConnectOperations, IDisposable
	{
		string Host { get; set; }

		int Port { get; set; }

		/// <summary>
		/// There is no setter here; the process name is given when the client is made.
		/// </summary>
		string ProcessName { get; }

		bool Verbose { get; set; }

		bool IsDisconnectIfSlowReceiver();

		void AddPropertyChangeListener(PropertyChangedEventHandler listener);

		void RemovePropertyChangeListener(PropertyChangedEventHandler listener);

		/// <summary>
		/// With a property name, the listener gets only that property's changes. Removal must give
		/// the same name.
		/// </summary>
		void AddPropertyChangeListener(string propertyName, PropertyChangedEventHandler listener);

		void RemovePropertyChangeListener(string propertyName, PropertyChangedEventHandler listener);

		/// <summary>
		/// Sync listeners run on the thread making the change, so a slow one delays that thread.
		/// </summary>
		void AddPropertyChangeListenerSync(PropertyChangedEventHandler listener);

		void RemovePropertyChangeListenerSync(PropertyChangedEventHandler listener);

		void AddPropertyChangeListenerSync(string propertyName, PropertyChangedEventHandler listener);

		void RemovePropertyChangeListenerSync(string propertyName, PropertyChangedEventHandler listener);

		/// <summary>Blocks until the notifications queued so far have reached their listeners.</summary>
		void FlushListeners();
	}
}
