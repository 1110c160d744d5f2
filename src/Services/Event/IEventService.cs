using System;
using System.Collections.Generic;
using Almevex.Engine.Client;
using Almevex.Event;
using Almevex.Event.Parser;
using Almevex.Util;

namespace Almevex.Services.Event
{
	/// <summary>
	/// A service over an engine client that receives events on channels and hands them to typed
	/// listeners, and matches responses to requests. Made by <see cref="EventServiceFactory"/>.
	/// </summary>
	public interface IEventService : IDisposable
	{
		/// <summary>
		/// In EventService this becomes null once the service is destroyed.
		/// </summary>
		IMessagingClient MessagingClient { get; }

		/// <summary>The engine client as a management client, where it is one; else null.</summary>
		ICorrelatorManagement CorrelatorManagement { get; }

		/// <summary>
		/// Once true, AddChannel, GetChannel(string[]), RemoveChannel(string[]) and SendEvent throw
		/// EngineException.
		/// </summary>
		bool Destroyed { get; }

		/// <summary>True while the engine client and all its consumers are connected.</summary>
		bool IsConnected { get; }

		/// <summary>Called when <see cref="IsConnected"/> changes.</summary>
		event PropertyChangedEventHandler IsConnectedChanged;

		/// <summary>Adds a channel (or returns the one already there) receiving the channels named,
		/// separated by commas or white space.</summary>
		IEventServiceChannel AddChannel(string channelName, IDictionary<string, object> channelConfig);

		/// <summary>
		/// The names are used in the order given, with no sorting or removal of duplicates, so
		/// {"b","a"} names a different channel than "a,b".
		/// </summary>
		IEventServiceChannel AddChannel(string[] channelNames, IDictionary<string, object> channelConfig);

		/// <summary>
		/// Returns null when no such channel exists, or when the names are null.
		/// </summary>
		IEventServiceChannel GetChannel(string channelName);

		IEventServiceChannel GetChannel(string[] channelNames);

		/// <summary>
		/// Nothing happens when no such channel exists. Otherwise the channel is destroyed.
		/// </summary>
		void RemoveChannel(string channelName);

		void RemoveChannel(string[] channelNames);

		/// <summary>
		/// Throws EngineException once the service is destroyed.
		/// </summary>
		void SendEvent(Almevex.Event.Event evt);

		/// <summary>
		/// Only channels added after the call pick up the new setting.
		/// </summary>
		[Obsolete("This method is deprecated - use EventServiceFactory.CreateEventService(string, int, string, bool) instead")]
		void SetDisconnectIfSlow(bool disconnectIfSlow);

		EventParser GetEventParser();

		/// <summary>
		/// The same as Dispose; calls after the first do nothing.
		/// </summary>
		void Destroy();
	}

	/// <summary>
	/// A channel of an event service: listeners for all its events or for one event type, and
	/// request/response matched on a message id field ("messageId" unless configured otherwise).
	/// </summary>
	public interface IEventServiceChannel
	{
		string Name { get; }

		IDictionary<string, object> Config { get; }

		bool Destroyed { get; }

		/// <summary>Gets the responses that arrive after their request has timed out.</summary>
		IEventListener LateResponseListener { set; }

		event HandleEventCallback LateResponseReceived;

		void AddEventListener(IEventListener eventListener);

		void AddEventListener(IEventListener eventListener, EventType eventType);

		void RemoveEventListener(IEventListener eventListener);

		void RemoveEventListener(IEventListener eventListener, EventType eventType);

		void AddEventListener(HandleEventCallback callback);

		void AddEventListener(HandleEventCallback callback, EventType eventType);

		void RemoveEventListener(HandleEventCallback callback);

		void RemoveEventListener(HandleEventCallback callback, EventType eventType);

		void RegisterEventType(EventType eventType);

		void UnregisterEventType(EventType eventType);

		/// <summary>Sends the request and waits for the response of that type carrying its message id;
		/// a <see cref="ResponseTimeoutException"/> when none comes in time.</summary>
		IResponseWrapper RequestResponse(Almevex.Event.Event requestEvent, EventType responseEventType);

		IResponseWrapper RequestResponse(Almevex.Event.Event requestEvent, EventType responseEventType, long timeout);

		/// <summary>Sends the request; the listener gets the response, or the exception, on another thread.</summary>
		void AsyncRequestResponse(IResponseListener responseListener, Almevex.Event.Event requestEvent, EventType responseEventType);

		void AsyncRequestResponse(IResponseListener responseListener, Almevex.Event.Event requestEvent, EventType responseEventType, long timeout);

		void ClearProcessingQueue();
	}

	/// <summary>
	/// A response to a request. The channel holds back later responses until <see cref="ReleaseLock"/>
	/// is called (when the channel enforces response sequencing).
	/// </summary>
	public interface IResponseWrapper
	{
		Almevex.Event.Event Event { get; }

		void ReleaseLock();
	}

	/// <summary>Receives the outcome of an asynchronous request/response.</summary>
	public interface IResponseListener
	{
		void HandleResponse(Almevex.Event.Event request, Almevex.Event.Event response);

		void HandleException(Exception e);
	}
}
