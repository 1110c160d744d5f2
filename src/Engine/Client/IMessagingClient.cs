using Almevex.Event;
using Almevex.Net.Client;

namespace Almevex.Engine.Client
{
	/// <summary>
	/// A client that sends events to its engine and receives them through named consumers, each on a
	/// set of channels.
	/// </summary>
	public interface IMessagingClient : IBaseClient
	{
		/// <summary>
		/// Setting true clears IsReceiveOnly, and any change reconnects a connected client. A
		/// monitor-only client refuses AddConsumer.
		/// </summary>
		bool IsMonitorOnly { get; set; }

		bool IsReceiveOnly { get; set; }

		void SendEvents(params Almevex.Event.Event[] events);

		/// <summary>
		/// autoBatch false sends the events without batching.
		/// </summary>
		void SendEvents(bool autoBatch, params Almevex.Event.Event[] events);

		void FlushEvents();

		/// <summary>Sends the events in event files (comments and BATCH lines allowed), loop times (-1: for ever).</summary>
		void SendEventsFromFile(string[] filenames, int loop);

		void SendEventsFromFile(string[] filenames, int loop, bool utf8);

		void SendEventsFromFile(string[] filenames, int loop, bool utf8, bool autoBatch);

		void CancelSendFileRead();

		/// <summary>Adds a consumer; a name already used is an <see cref="EngineException"/>.</summary>
		IConsumerOperations AddConsumer(string uniqueName, string[] channels);

		IConsumerOperations AddConsumer(string uniqueName, string[] channels, bool disconnectSlow);

		/// <summary>
		/// async true queues delivery on the client's notification thread. The shorter overloads
		/// are async only when the ALMEVEX_USEASYNC_CONSUMER environment variable exists.
		/// </summary>
		IConsumerOperations AddConsumer(string uniqueName, string[] channels, bool disconnectSlow, bool async);

		/// <summary>Adds a consumer whose listeners are called on a thread of their own.</summary>
		IConsumerOperations AddAsyncConsumer(string uniqueName, string[] channels);

		IConsumerOperations GetConsumer(string uniqueName);

		IConsumerOperations[] GetAllConsumers();

		/// <summary>
		/// Null does nothing. The consumer leaves both maps before it is disconnected, and it is
		/// destroyed even if the disconnect fails.
		/// </summary>
		void RemoveConsumer(string uniqueName);

		void RemoveAllConsumers();

		/// <summary>True while every consumer is connected (the "allConsumersConnected" property).</summary>
		bool AllConsumersConnected { get; }

		/// <summary>Makes this client's engine receive the events sent into the source engine on the channels.</summary>
		void AttachAsConsumerOfEngine(IMessagingClient sourceEngine, string[] channels);

		/// <summary>
		/// Same as persistent true, disconnectSlow false and the legacy connect mode.
		/// </summary>
		void AttachAsConsumerOfEngine(string sourceHost, int sourcePort, string[] channels);

		void AttachAsConsumerOfEngine(string sourceHost, int sourcePort, string[] channels, bool persistent);

		void AttachAsConsumerOfEngine(string sourceHost, int sourcePort, string[] channels, bool persistent, bool disconnectSlow);

		void AttachAsConsumerOfEngine(string sourceHost, int sourcePort, string[] channels, bool persistent, bool disconnectSlow, EngineManagement.ConnectMode mode);

		void DetachAsConsumerOfEngine(IMessagingClient sourceEngine, string[] channels);

		void DetachAsConsumerOfEngine(string sourceHost, int sourcePort, string[] channels);

		void DetachAsConsumerOfEngine(string sourceHost, int sourcePort, string[] channels, bool persistent);

		void DetachAsConsumerOfEngine(string sourceHost, int sourcePort, string[] channels, bool persistent, EngineManagement.ConnectMode mode);

		/// <summary>Sets the engines that this client's engine sends its events to.</summary>
		void SetReceiverConnections(params EngineConnection[] connections);

		EngineConnection[] GetReceiverConnections();
	}
}
