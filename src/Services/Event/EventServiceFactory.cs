using System;
using Almevex.Engine.Client;
using Almevex.Util;

namespace Almevex.Services.Event{

	
	/// <summary> class for a factory which returns EventService instances.
	/// </summary>
	public sealed class EventServiceFactory
	{
		/// <summary>
		/// Has no instances; only the static methods are used.
		/// </summary>
		private EventServiceFactory()
		{
		}
		
		/// <summary>Creates an event service with default parameters.
		/// </summary>
		/// <returns> new instance of IEventService.
		/// </returns>
		public static IEventService CreateEventService()
		{
			if (LOGGER.DebugEnabled())
			{
				LOGGER.Debug("EventServiceFactory.createEventService() - creating an EventService instance with default parameters...");
			}
			// The defaults come from EventService: host "localhost", port 15903, process name
			// "Event Service Engine Client", and slow receivers not disconnected.
			return new Internal.EventService();
		}
			
		/// <summary>Creates an event service for the given host and port.
		/// </summary>
		/// <returns> new instance of IEventService.
		/// </returns>
		public static IEventService CreateEventService(System.String socketHostName, int socketPort)
		{
			if (LOGGER.DebugEnabled())
			{
				LOGGER.Debug("EventServiceFactory.createEventService(host,port) - creating an EventService instance for the given host/port...");
			}
			// The process name is "Event Service Engine Client", and slow receivers are not
			// disconnected.
			return new Internal.EventService(socketHostName, socketPort);
		}

		/// <summary>Creates an event service for the given host, port and process name.
		/// </summary>
		/// <returns> new instance of IEventService.
		/// </returns>
		public static IEventService CreateEventService(System.String socketHostName, int socketPort, string processName)
		{
			if (LOGGER.DebugEnabled())
			{
				LOGGER.Debug("EventServiceFactory.createEventService(host,port,processName) - creating an EventService instance for the given host/port...");
			}
			return new Internal.EventService(socketHostName, socketPort, processName);
		}

		/// <summary>Creates an event service for the given host, port and process name,
		/// optionally disconnecting a slow receiver.
		/// </summary>
		/// <returns> new instance of IEventService.
		/// </returns>
		public static IEventService CreateEventService(System.String socketHostName, int socketPort, string processName, bool disconnectSlowReceiver)
		{
			if (LOGGER.DebugEnabled())
			{
				LOGGER.Debug("EventServiceFactory.createEventService(host,port,processName) - creating an EventService instance for the given host/port...");
			}
			// The flag goes both to the new engine client and to every channel the service adds.
			return new Internal.EventService(socketHostName, socketPort, processName, disconnectSlowReceiver);
		}

		/// <summary>Creates an event service for the given messaging client.
		/// </summary>
		/// <returns> new instance of IEventService.
		/// </returns>
		public static IEventService CreateEventService(IMessagingClient messagingClient)
		{
			if (LOGGER.DebugEnabled())
			{
				LOGGER.Debug("EventServiceFactory.createEventService(messagingClient) - creating an EventService instance for the given IMessagingClient...");
			}
			// The service does not dispose a client passed in, while one it built itself in the
			// other overloads is disposed with it.
			return new Internal.EventService(messagingClient);
		}
		/// <summary>
		/// The static initializer runs before any factory method can use it, even though it is
		/// declared last.
		/// </summary>
		private static readonly Logger LOGGER = Logger.GetLogger(typeof(EventServiceFactory));
	}
}
