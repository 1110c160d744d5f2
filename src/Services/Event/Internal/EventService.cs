/*
 * Wraps a messaging client to keep a registry of channel objects and to send events through that
 * client. The constructors either build their own engine client or take one from the caller, and
 * init wires a listener for "allConsumersConnected" and starts a background connection. Channel
 * add, get and remove calls turn names into one key by splitting, de-duplicating, sorting and
 * joining, and change the shared map under esLock. The listener forces a full disconnect and
 * reconnect when consumers drop and re-raises the change as IsConnectedChanged. Dispose marks the
 * instance destroyed, tears down its channels, unhooks the listener and disposes the client only
 * if this instance created it.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using Almevex.Engine.Client;
using Almevex.Engine.Client.Internal;
using Almevex.Net;
using Almevex.Net.Client;
using Almevex.Util;

using Almevex.Event;
using Almevex.Event.Parser;

namespace Almevex.Services.Event.Internal
{
	
	/// <summary>
	/// An implementation of the IEventService interface. See the interface documentation for the details.
	/// </summary>
	internal class EventService : IEventService, IDisposable
	{
		private readonly EventParser eventParser;
		internal IMessagingClient _messagingClient;
		/// <summary>
		/// True only when the constructor built the engine client itself; Dispose reads it to
		/// decide whether the client is disposed here or left to the caller.
		/// </summary>
		private bool shouldDestroyMessagingClient;
		
		private static readonly Logger LOGGER = Logger.GetLogger(typeof(EventService));
		internal const string CHANNEL_NAME_TOKENIZER_DELIMITERS = ", \t";
		/// <summary>
		/// Guards the check-then-insert and check-then-remove steps on the channel map, and the
		/// teardown in Dispose, so they do not interleave.
		/// </summary>
		private readonly object esLock = new object();
		/// <summary>
		/// Starts true and is cleared only by init; volatile so the destroyed checks done outside
		/// esLock see the write made inside Dispose.
		/// </summary>
		internal volatile bool destroyed = true;
		private static int eventServiceLastId = 0;
        
		private bool disconnectIfSlow = false;
		/// <summary>
		/// Keys are the sorted, de-duplicated names joined with ", ", so the strings "b,a" and "a
		/// b" both give the key "a, b" and share one channel.
		/// </summary>
		internal readonly SafeDictionary<string, IEventServiceChannel> _channelsMap = new SafeDictionary<string, IEventServiceChannel>();
		
		/// <summary>
		/// Interlocked.Increment gives each instance a distinct number, so the first instance is
		/// "EventService1" and the next "EventService2"; ToString returns it.
		/// </summary>
		private readonly string eventServiceId = "EventService" + Interlocked.Increment(ref eventServiceLastId);
		/// <summary>
		/// Passed to each channel's Destroy call; Dispose calls JoinAll only after it has left
		/// esLock.
		/// </summary>
		private readonly ThreadJoinManager threadJoinManager = new ThreadJoinManager(ConnectionConstants.ENGINE_CLIENT_THREAD_JOIN_MILLIS);

		public virtual IMessagingClient MessagingClient
		{
			get
			{
				return _messagingClient;
			}
		}

		public virtual ICorrelatorManagement CorrelatorManagement
		{
			get
			{
				// The "as" cast yields null when the messaging client does not implement
				// ICorrelatorManagement.
				return _messagingClient as ICorrelatorManagement;
			}
		}

		/// <returns> Returns true if and only if this EventServices client object has been destroyed and can no longer be used.</returns>
		public virtual bool Destroyed
		{
			get
			{
				return destroyed;
			}
		}

        /// <summary>
        /// Returns true if and only if this EventServices client object supports full
        /// connection requirements for an Event Service Client 
        /// </summary>
        public bool IsConnected
        {
            get
            {
                // Copies the field once so that a concurrent Dispose setting it to null cannot
                // slip in between the null check and the property read.
                IMessagingClient client = _messagingClient;
                return !Destroyed && client != null && client.AllConsumersConnected;
            }
        }

        public event PropertyChangedEventHandler IsConnectedChanged;

		public EventService() : this("localhost", 15903, "Event Service Engine Client")
		{
		}

		public EventService(string socketHostName, int socketPort) : this(socketHostName, socketPort, "Event Service Engine Client")
		{
		}

		public EventService(string socketHostName, int socketPort, string processName) : this(socketHostName, socketPort, processName, false)
		{
		}

		/// <summary>
		/// The engine client built here is owned by this service, hence true passed to init so
		/// Dispose will dispose it.
		/// </summary>
		public EventService(string socketHostName, int socketPort, string processName, bool disconnectSlowReceiver)
		{
			eventParser = new EventParser();
			this.disconnectIfSlow = disconnectSlowReceiver;
			IEngineClient engineClient = new EngineClient(processName, disconnectSlowReceiver);
			engineClient.Host = socketHostName;
			engineClient.Port = socketPort;
			init(engineClient, true);
		}
		
		/// <summary>
		/// The caller keeps ownership of this client: init gets false, so Dispose unhooks from it
		/// but does not dispose it.
		/// </summary>
		public EventService(IMessagingClient messagingClient)
		{
            this.disconnectIfSlow = messagingClient.IsDisconnectIfSlowReceiver();
		    eventParser = new EventParser();
			init(messagingClient, false);
		}
		
		/// <summary>
		/// destroyed is cleared before the listener is added, because the handler returns early
		/// while destroyed is true; the listener is added before ConnectInBackground so a
		/// connection change during startup reaches the handler.
		/// </summary>
		protected void init(IMessagingClient messagingClient, bool shouldDestroyMessagingClient)
		{
			LOGGER.Debug("EventService.init() - initialising new instance.");
			_messagingClient = messagingClient;
			this.shouldDestroyMessagingClient = shouldDestroyMessagingClient;
			destroyed = false;
			// forward changes (synchronously) to allow external listeners to recompute IsConnected
			((IBaseClient)_messagingClient).AddPropertyChangeListener("allConsumersConnected", onClientConsumersConnectedChangeAsync);
			_messagingClient.ConnectInBackground();
			LOGGER.Debug("EventService.init() - done.");
		}

        internal PropertyChangedEventHandler engineClientConnectedPropertyChangeListener;

		/// <summary>
		/// When the new value is false, the client is fully disconnected, subscribers are told, and
		/// the finally block restarts the background connection even if a subscriber throws; when
		/// it is true, only the notification happens.
		/// </summary>
		private void onClientConsumersConnectedChangeAsync(object sender, PropertyChangedEventArgs evt)
		{
			if (Destroyed)
			{
				return;
			}
			IMessagingClient client = MessagingClient;
			LOGGER.Debug("-----------------------------------------------------------------------------");
			LOGGER.Debug("Handling PROPERTY_ALL_CONSUMERS_CONNECTED - onClientConsumersConnectedChangeAsync: " + evt.OldValue + "->" + evt.NewValue + " current value is " + IsConnected + " and client connected value is " + ((client != null) ? client.IsConnected : false));
			bool connected = (bool)evt.NewValue;
			if (client != null && !connected)
			{
				LOGGER.Info("EventService is no longer fully connected to the engine, so forcing full disconnection and reconnection");
				try
				{
					client.Disconnect();
				}
				catch (Exception ex)
				{
					LOGGER.Warn("EventService failed to fully disconnect the engine client: ", ex);
				}
			}
			try
			{
                PropertyChangedEventHandler isConnectedChangedHandler = IsConnectedChanged;
                 if (isConnectedChangedHandler != null)
                 {
                     isConnectedChangedHandler(
						this,
						new PropertyChangedEventArgs("IsConnected", evt.OldValue, evt.NewValue));
                 }
			}
			finally
			{
				if (client != null && !connected)
				{
					client.ConnectInBackground();
				}
			}
			LOGGER.Debug("Handling PROPERTY_ALL_CONSUMERS_CONNECTED - onClientConsumersConnectedChangeAsync DONE.");
		}
		
		/// <summary>
		/// Unlike GetChannel and RemoveChannel, a null name here throws instead of returning
		/// quietly.
		/// </summary>
		public virtual IEventServiceChannel AddChannel(string channelName, IDictionary<string, object> channelConfig)
		{
			if (channelName == null)
			{
				LOGGER.Warn("EventService.AddChannel() - argument 'channelName' has null value.");
				throw new ArgumentNullException("EventService.AddChannel() - argument 'channelName' has null value.");
			}
			String[] chs = GetChannelNames(channelName);
			return AddChannel(chs, channelConfig);
		}
		
		/// <summary>
		/// Returns the existing channel when the key is already present, so repeated calls with
		/// equivalent names yield the same object and the caller's config is not applied a second
		/// time.
		/// </summary>
		public virtual IEventServiceChannel AddChannel(String[] channelNames, IDictionary<String, Object> channelConfig)
		{
			if (destroyed)
			{
				string message = "This EventService has already been shutdown and cannot be used.";
				LOGGER.Warn("EventService.AddChannel() - " + message);
				throw new EngineException(message);
			}
			
			if (channelNames == null)
			{
				LOGGER.Warn("EventService.AddChannel() - argument 'channelNames' has null value.");
				throw new ArgumentNullException("EventService.AddChannel() - argument 'channelNames' has null value.");
			}

			string channelNameKey = GetChannelNameKey(channelNames);
			
			IEventServiceChannel eventServiceChannel = null;
			
			lock (esLock)
			{
				if (_channelsMap.ContainsKey(channelNameKey))
				{
					LOGGER.Debug("EventService.AddChannel() - found existing EventServiceChannel - returning that. ChannelName: \"" + channelNameKey + "\"");
					return _channelsMap[channelNameKey];
				}
				// The channel is created and stored inside the lock so two threads adding the same
				// key cannot both create one; the connection request below runs after the lock is
				// released.
				eventServiceChannel = new EventServiceChannel(this, channelNames, channelConfig, disconnectIfSlow);
				_channelsMap[channelNameKey] = eventServiceChannel;
			}
            // A connection is requested when either the client itself or any of its consumers is
            // not connected; a failed ConnectNow is only logged, and the new channel is still
            // returned.
            if (!_messagingClient.IsConnected || !_messagingClient.AllConsumersConnected)
            {
				if (LOGGER.DebugEnabled())
				{
					LOGGER.Debug("EventService.AddChannel() - Added new EventServiceChannel, requesting connection now... ChannelName: \"" + channelNameKey + "\"");
				}
				try
				{
					_messagingClient.ConnectNow();
				}
				catch (EngineException e)
				{
					if (LOGGER.WarnEnabled())
					{
						LOGGER.Warn("EventService.AddChannel() - Failed to initiate connection. ChannelName: \"" + channelNameKey + "\", Detail: " + e.Message);
					}
				}
			}
			
			return eventServiceChannel;
		}

		public virtual IEventServiceChannel GetChannel(String channelName)
		{
            if (channelName == null)
            {
				LOGGER.Warn("EventService.GetChannel() - argument 'channelName' has null value. Returning null (no) channel.");
				return null;
			}
			String[] chs = GetChannelNames(channelName);
			return GetChannel(chs);
		}
		
		/// <summary>
		/// Throws once destroyed, but a null array returns null; the containment check and the read
		/// share one lock so a concurrent removal cannot run between them.
		/// </summary>
		public virtual IEventServiceChannel GetChannel(String[] channelNames)
		{
			if (destroyed)
			{
				string message = "This EventService has already been shutdown and cannot be used.";
				LOGGER.Warn("EventService.GetChannel() - " + message);
				throw new EngineException(message);
			}

            if (channelNames == null)
            {
				LOGGER.Warn("EventService.GetChannel() - argument 'channelName' has null value. Returning null (no) channel.");
				return null;
			}

			string channelNameKey = GetChannelNameKey(channelNames);
			
			lock (esLock) {
				if (!_channelsMap.ContainsKey(channelNameKey))
				{
					return null;
				}
				return _channelsMap[channelNameKey];
			}
		}

		public virtual void RemoveChannel(String channelName)
		{
            if (channelName == null)
            {
				LOGGER.Warn("EventService.RemoveChannel() - argument 'channelName' has null value. No channels will be removed.");
				return;
			}
			String[] chs = GetChannelNames(channelName);
			RemoveChannel(chs);
		}

		/// <summary>
		/// The entry leaves the map before its channel is destroyed, so a GetChannel call that
		/// waits on the lock finds nothing rather than a channel being torn down; an unknown key is
		/// only logged.
		/// </summary>
		public virtual void RemoveChannel(string[] channelNames)
		{
			if (destroyed)
			{
				string message = "This EventService has already been shutdown and cannot be used.";
				LOGGER.Warn("EventService.RemoveChannel() - " + message);
				throw new EngineException(message);
			}

            if (channelNames == null)
            {
				LOGGER.Warn("EventService.RemoveChannel() - argument 'channelNames' has null value. No channels will be removed.");
				return;
			}

            string channelNameKey = GetChannelNameKey(channelNames);

			EventServiceChannel eventServiceChannel;

			lock (esLock)
			{
				eventServiceChannel = null;
				if (_channelsMap.ContainsKey(channelNameKey))
				{
					eventServiceChannel = _channelsMap[channelNameKey] as EventServiceChannel;
				}
				_channelsMap.Remove(channelNameKey);
                if (null != eventServiceChannel)
				{
                    LOGGER.Debug("EventService.RemoveChannel() - shutting down EventServiceChannel for channelName=\"" + channelNameKey + "\"...");
					eventServiceChannel.Destroy(threadJoinManager);
				} 
				else 
				{
					LOGGER.Debug("EventService.RemoveChannel() - No EventServiceChannel found for channelName=\"" + channelNameKey + "\".");
				}
			}
		}

		public virtual void SendEvent(Almevex.Event.Event evt)
		{
			if (destroyed)
			{
				string message = "This EventService has already been shutdown and cannot be used.";
				LOGGER.Warn("EventService.SendEvent() - " + message);
				throw new EngineException(message);
			}

            if (LOGGER.DebugEnabled())
			    LOGGER.Debug("EventService.SendEvent() - sending the following event: " + evt);
			
			// The event goes straight to the messaging client without passing through any channel
			// in the map.
			_messagingClient.SendEvents(true, evt);
		}
		
		public void Destroy()
		{
			Dispose();
		}
		
		/// <summary>
		/// Safe to call twice: a later call sees destroyed and returns at once. Channel teardown
		/// and unhooking happen under the lock; JoinAll and disposing the captured client happen
		/// after it, and a failure while disposing the client is logged rather than thrown.
		/// </summary>
		public void Dispose()
		{
			IMessagingClient mc = null;
			
			lock(esLock)
			{
				if (destroyed) return;
				
				LOGGER.Info("EventService.Dispose() - disposing this instance...");
				// Prevent new channels
				destroyed = true;
				foreach (KeyValuePair<string, IEventServiceChannel> esc in _channelsMap)
				{
					LOGGER.Debug("EventService.Dispose() - destroying EventServiceChannel for channelName=\"" + esc.Value.Name + "\"...");
					((EventServiceChannel)esc.Value).Destroy(threadJoinManager);
				}
				_channelsMap.Clear();

				if (shouldDestroyMessagingClient)
				{
					mc = _messagingClient;
				}
				((IBaseClient)_messagingClient).RemovePropertyChangeListener("allConsumersConnected", onClientConsumersConnectedChangeAsync);
				_messagingClient = null;
			}
			threadJoinManager.JoinAll();
			try
			{
				if (mc != null)
					mc.Dispose();
			}
			catch (Exception ex)
			{
				LOGGER.WarnWithDebugStackTrace("EventService.Dispose() - Exception while disposing messagingClient: ", ex);
			}
			
			LOGGER.Debug("EventService.Dispose() - done.");
		}
		
		[Obsolete("This method is deprecated - use EventServiceFactory.CreateEventService(string, int, string, bool) instead")]
		public void SetDisconnectIfSlow(bool disconnectIfSlow)
		{
			// Only channels created after this call see the new value, since AddChannel passes the
			// field to each new channel.
			this.disconnectIfSlow = disconnectIfSlow;
		}
		
		/// <summary>
		/// The delimiters form a regex character class. Example: "b, a,b" splits into ["b", "",
		/// "a", "b"]; empty tokens are dropped, duplicates merge as dictionary keys, and the sort
		/// gives ["a", "b"].
		/// </summary>
		internal static string[] TokenizeToSortedSet(string inputString, string delimiters)
		{
			Regex regex = new Regex("[" + delimiters + "]");
			string[] arrayOfTokens = regex.Split(inputString);
			string[] resultTokens = null;
			
			// With no delimiter in the input the single token is returned as is, so an empty input
			// string yields one empty-string name.
			if (arrayOfTokens.Length == 1)
			{
				// optimization - don't need to check for duplicates or sort
				resultTokens = arrayOfTokens;
			} 
			else 
			{
				Dictionary<string,bool>  tokens = new Dictionary<string,bool>();
				foreach (string tokenItem in arrayOfTokens)
					if (tokenItem.Length > 0) tokens[tokenItem] = false;
				
				List<String> sortedTokens = new List<String>(tokens.Count);
				foreach (String tokenString in tokens.Keys)
					sortedTokens.Add(tokenString);
				sortedTokens.Sort();
				resultTokens = sortedTokens.ToArray();
			}
			return resultTokens;
		}
		
		internal String[] GetChannelNames(String channels)
		{
			return TokenizeToSortedSet(channels, CHANNEL_NAME_TOKENIZER_DELIMITERS);
		}
		
		/// <summary>
		/// Joins the array in its given order without sorting, so ["a","b"] and ["b","a"] give
		/// different keys; only names that went through TokenizeToSortedSet are normalised.
		/// </summary>
		internal static string GetChannelNameKey(string[] channels)
		{
			return string.Join(", ",channels);
		}
		
		internal String GetChannelNameKey(String channels)
		{
			// Normalises first, so "b a" and "a,b" both give the key "a, b".
			String[] chs = TokenizeToSortedSet(channels, CHANNEL_NAME_TOKENIZER_DELIMITERS);
			return string.Join(", ",chs);
		}

		public override string ToString() {
			return eventServiceId;
		}

		public virtual EventParser GetEventParser()
		{
			return eventParser;
		}		
	}
}
