using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using System.Text;
using System.Collections.ObjectModel;

using Almevex.Util;
using Almevex.Net;
using Almevex.Net.Client;
using Almevex.Event;

namespace Almevex.Engine.Client.Internal {
	/// <summary>
	/// Implements an IEngineClient for the Almevex engine client .NET API.
	/// This is the internal class that's actually implements methods, but
	/// is hidden by EngineClient which uses composition to point to
	/// EngineClient.  This should only be referenced by EngineClient.
	/// 
	/// @version $Revision: 219724 $
	/// </summary>
	internal class EngineClient : IEngineClient, IMessagingClient, ICorrelatorManagement, IBaseClient, IDisposable, IConnectOperations {
		#region Static/Internal Members

		private static readonly Logger LOGGER = Logger.GetLogger(typeof(EngineClient));

		/// <summary>
		/// Shared by all clients; Interlocked.Increment gives each instance the next number,
		/// starting at 1, for ToString and thread names.
		/// </summary>
		private static int lastStaticClientInstance = 0;
		
		private const bool DEFAULT_VERBOSE = false;
		protected static String s_host = "localhost";
		protected static int s_port = 15903;
		protected static bool s_verbose = false;

		/** True to always batch events in the .NET API regardless of the setting of autoBatch */
		private static readonly bool DEBUG_ALWAYS_BATCH_SEND_EVENTS = false;

		/// <summary>
		/// Stopped polling and notification threads are handed here. Dispose joins them all except
		/// during process shutdown.
		/// </summary>
		protected readonly ThreadJoinManager threadJoinManager = new ThreadJoinManager(ConnectionConstants.ENGINE_CLIENT_THREAD_JOIN_MILLIS);
		
		/** The unique instance id of this instance. */
		private readonly int clientInstance = Interlocked.Increment(ref lastStaticClientInstance);
		
		#endregion

		#region Constants

		protected const string STDIN = "-";
		private const string DefaultProcessName = ".NET EngineClient";
		#endregion

		#region Member Fields
		
		/** True if this bean has been discarded, so no further actions can take place. */
		protected bool disposed;

		private String _processName;

		/** Provides event notification for property changes - using synchronous updates. */
		[NonSerialized]
		private readonly PropertyChangeSupport clientPropertyChangeSync;

		/** Provides event notification for property changes - using async updates. */
		[NonSerialized]
		private readonly PropertyChangeSupport clientPropertyChangeAsync;

		/** Holds value of the disconnectSlowReceiver property. */
		private bool _disconnectSlowReceiver;

		/** Holds the current EngineManagement interface for this client.  This is
		 * routinely swapped out as the client reconnects and if we made this volatile
		 * we would have to make sure any thread with a reference to an old one stops
		 * or we could have multiple threads using different EngineManagement objects at
		 * the same time. 
		 * 
		 * Since we need to lock the connectLock in order to change reference to this object, we
		 * use the following methods to mediate access:
		 *     - other methods should fetch it using getEngineManagement()
		 *       and call releaseEngineManagement() when finished
		 *     
		 *     - reconnect/connect/disconnect use releaseEngineManagement() to
		 *       safely dispose and remove old objects while manipulating the
		 *       connectLock.
		 * 
		 * Care should also be take to not repeatedly remove/create
		 * EngineClient objects in performance sensitive situations.
		 */
		protected volatile EngineManagement _engineManagement = null;
		
		/** Held against connectLock */        
		protected volatile String _host = "localhost";
		
		/** Held against connectLock */        
		protected volatile int _port = 15903;
		
		/** Flag to cancel the deletion of names from files */
		protected volatile bool _cancelDeleteFileRead = false;
		
		/** Flag to cancel the injection of monitor scripts and Java source from files*/
		protected volatile bool _cancelInjectFileRead = false;

		/** Flag to cancel the injection of events from files*/
		protected volatile bool _cancelSendFileRead = false;

		/** Flag to tell if we're receive only. */
		protected volatile bool _receiveOnly = false;

		/** Flag to tell if we're monitor only. */
		protected volatile bool _monitorOnly = false;
		
		/** Holds value of the beanConnected property. */
		private volatile bool _beanConnected = false;

		/** Used to tell the polling thread to reconnect */
		[NonSerialized]
		private ConnectionPollingThread _connectionPollingThread = null;

		/** Polling interval in ms - defaults to 500ms */
		private volatile int _connectionPollingInterval = 500;

		/** Flag to tell if we should write progress messages to the console. */
		protected volatile bool _verbose = DEFAULT_VERBOSE;

		/** Polling interval in ms for getting inspection information from engine */
		protected int _inspectPollingInterval = 10000;
		
		/** Reference to polling thread */
		protected InspectPollingThread _inspectPollingThread = null;
		
		/** The last inspection info from the engine */
		protected EngineInfo _engineInfo = null;
		
		/** Polling interval in ms for getting status information from engine */
		protected int _statusPollingInterval = 1000;
		
		/** Reference to polling thread */
		protected StatusPollingThread _statusPollingThread = null;
		
		/** The last status from the engine */
		protected EngineStatus _status = null;
		
		/** Holds value of the allConsumersConnected property. */
		protected volatile bool _allConsumersConnected = false;
		
		/** True if the EngineClient is shutting down. */
		protected volatile bool _shuttingDown = false;

		/// <summary>
		/// Guards connecting, disconnecting and swapping _engineManagement. Wherever both locks are
		/// held, connectLock is taken first and fieldsLock inside it; new code taking them in the
		/// other order risks deadlock.
		/// </summary>
		[NonSerialized]
		private readonly Object connectLock = new Object();

		/** Used for anything that requires synchronization but we need to guarantee doesn't call into EngineClient causes deadlocks */
		[NonSerialized]
		private readonly Object fieldsLock = new Object();

		/** Mostly used for debug log output purposes */
		private int connectionPollingThreadInstance = 0;

		/** True while the async notification thread is running. */
		private bool asyncNotificationThreadIsActive;

		/** The reconnect policy used by SetReconnectPeriod. */
		private readonly TimeoutReconnectPolicy defaultTimeoutReconnectPolicy;
		#endregion

		#region Consumer Management

		/** Store in a HashMap instead of a list - to disallow duplicate named consumers. */
		private readonly Dictionary<String, EngineClient.Consumer> _namedConsumerMap = new Dictionary<String, EngineClient.Consumer>();

		/** Store in a HashMap instead of a list - this is a sub-set of consumers from _namedConsumerMap. */
		private readonly Dictionary<String, EngineClient.Consumer> _activeNamedConsumerMap = new Dictionary<String, EngineClient.Consumer>();

		#endregion

        #region fixing for IDLE connect to source for isConnected notification

        /**
		 * Holds the managed thread - which executes queued events. 
		 * Note that all access to this variable is done through the creation, 
		 * setting, and "starting" of the thread - so we shouldn't have to worry 
		 * about synchronization at the Thread level on this beast.
		 */
		private ExecutorThread asyncNotificationThread = null;
		/// <summary>
		/// Keyed by managed thread id, and locked on itself. True while that thread runs a
		/// synchronous consumer's listeners.
		/// </summary>
		internal Dictionary<int,bool> threadIsDeliveringEvents = new Dictionary<int, bool>();
		
		/** True to throw an exception whenever the user makes a re-entrant call (default: false) */
		private readonly bool ALMEVEX_ENGINECLIENT_THROWONREENTRY = (null != Environment.GetEnvironmentVariable("ALMEVEX_ENGINECLIENT_THROWONREENTRY"));

        #endregion

        #region Constructors

		/** If a policy exists this will be called to accept/refuse reconnect attempts */
		private IReconnectPolicy _reconnectPolicy = null;
		/// <summary>
		/// These counters only number thread names.
		/// </summary>
		private int asyncNotificationThreadInstance = 0;
		private int inspectPollingThreadInstance = 0;
		private int statusPollingThreadInstance = 0;

		/** Constructor (with port value choice). */
		internal EngineClient(string processName, bool disconnectSlowReceiver) {
			LOGGER.Debug("EngineClient.<init> - in constructor.");
			this._host = "localhost";
			this._port = 15903;
			this._disconnectSlowReceiver = disconnectSlowReceiver;

			// Null selects the default process name.
			if(null == processName) processName = DefaultProcessName;
			this.ProcessName = processName;
			
			this._verbose = DEFAULT_VERBOSE;
			this._beanConnected = false;

			this.clientPropertyChangeSync = new PropertyChangeSupport(this);
			this.clientPropertyChangeAsync = new PropertyChangeSupport(this);

			this._cancelDeleteFileRead = false;
			this._cancelInjectFileRead = false;
			this._cancelSendFileRead = false;

			this._inspectPollingInterval = 10000;
			this._inspectPollingThread = null;
			this._engineInfo = null;

			this._statusPollingInterval = 1000;
			this._statusPollingThread = null;
			this._status = null;

			this._allConsumersConnected = false;

			this.defaultTimeoutReconnectPolicy = new TimeoutReconnectPolicy(this);

			// EngineInit also runs before each connect and attach, and when disconnecting a client
			// not flagged connected.
			Api.EngineInit(ProcessName, true);
			LOGGER.Debug("EngineClient.Init() - complete.\n");
		}
		
		/** Default constructor. */
		public EngineClient() : this((string)null, false) {}
		
		/** Constructor (with host/port choice). */
		internal EngineClient(String host, int port, String processName) : this(host, port, processName, false) {}

		/// <summary>
		/// Creates a connection to an engine using the specified host and port.
		/// </summary>
		/// <param name="host">Hostname of the engine</param>
		/// <param name="port">Port on which the engine is listening.</param>
		/// <param name="processName">Process name to use when connecting to the engine - null will use the default</param>
		/// <param name="disconnectSlowReceiver">True to enable disconnection of receivers that are becoming too slow</param>
		internal EngineClient(String host, int port, String processName, bool disconnectSlowReceiver) : this(processName, disconnectSlowReceiver) {
			// No connection exists yet. The setter only fires "host" when the value differs from
			// "localhost", and the port setter likewise when it differs from 15903.
			this.Host = host;
			this.Port = port;
		}

		#endregion

		#region Properties

		/** Polling interval in ms of the connection polling thread; negative values reset it to 500ms. */
		public virtual int ConnectionPollingInterval {
			get {
				return _connectionPollingInterval;
			}
			set {
				int oldInterval = _connectionPollingInterval;
				// A negative value means the default: -1 becomes 500, and 0 is kept.
				if(value < 0) _connectionPollingInterval = 500;
				else _connectionPollingInterval = value;
				// Fires only when the stored value changes, so setting -5 while it is 500 fires
				// nothing.
				if(oldInterval != _connectionPollingInterval) fireEngineClientPropertyChangeListener("connectionPollingInterval", oldInterval, _connectionPollingInterval);
			}
		}

		/** Host of the engine; changing it reconnects if the client was connected. */
		public virtual string Host {
			get {
				return _host;
			}
			set {
				// The setter holds connectLock across the disconnect, the change and the
				// reconnect, so no other thread connects to a half-changed address.
				lock(this.connectLock) {
					LOGGER.Debug("EngineClient.Host() - newHostValue: " + value);
					// Null-aware comparison: a null host is allowed and compares unequal to any
					// string.
					if((_host == null && value != null) || (_host != null && !_host.Equals(value))) {
						string oldHost = _host;
						// Captured before Disconnect so that only a client that was connected
						// reconnects. Passing true tells Disconnect that this thread already holds
						// connectLock.
						bool wasConnected = IsEngineManagementConnected;
						Disconnect(true);
						_host = value;
						try {
							if(wasConnected) Connect();
						} finally {
							// Fired in finally so listeners learn the new host even when the
							// reconnect throws.
							fireEngineClientPropertyChangeListener("host", oldHost, _host);
						}
					}
				}
			}
		}

		/** Port of the engine; changing it reconnects if the client was connected. */
		public virtual int Port {
			get {
				return _port;
			}
			set {
				lock(this.connectLock) {
					LOGGER.Debug("EngineClient.Port() - newPortValue: " + value);
					if(value != _port) {
						int oldPort = _port;
						bool wasConnected = IsEngineManagementConnected;
						Disconnect(true);
						_port = value;
						try {
							if(wasConnected) {
								Connect();
							}
						} finally {
							fireEngineClientPropertyChangeListener("port", oldPort, _port);
						}
					}
				}
			}
		}

		public virtual bool Verbose {
			get {
				return _verbose;
			}
			set {
				if(value != _verbose) {
					_verbose = value;
					LOGGER.Debug("EngineClient.Verbose - new value for verbose property is " + _verbose);
					fireEngineClientPropertyChangeListener("verbose", !_verbose, _verbose);
				}
			}
		}

		public string ProcessName {
			get {
				return _processName;
			}
			internal set {
				_processName = value;
			}
		}

		public virtual bool IsMonitorOnly {
			get {
				return _monitorOnly;
			}
			set {
				lock(this.connectLock) {
					LOGGER.Debug("EngineClient.IsMonitorOnly - newMonitorOnlyValue: " + value);
					if(value != _monitorOnly) {
						bool oldMonitorOnly = _monitorOnly;
						bool wasConnected = IsEngineManagementConnected;
						bool receiveOnlyChanged = false;
						Disconnect(true);
						_monitorOnly = value;
						// Monitor-only and receive-only exclude each other. Example: with
						// receive-only set, setting monitor-only fires "monitorOnly" false to true
						// and then "receiveOnly" true to false.
						if(_monitorOnly && _receiveOnly) {
							_receiveOnly = false;
							receiveOnlyChanged = true;
						}
						try {
							if(wasConnected) {
								Connect();
							}
						} finally {
							fireEngineClientPropertyChangeListener("monitorOnly", oldMonitorOnly, _monitorOnly);
							if(receiveOnlyChanged) {
								fireEngineClientPropertyChangeListener("receiveOnly", true, false);
							}
						}
					}
				}
			}
		}

		public virtual bool IsReceiveOnly {
			get {
				return _receiveOnly;
			}
			set {
				lock(this.connectLock) {
					LOGGER.Debug("EngineClient.IsReceiveOnly - newReceiveOnlyValue: " + value);
					if(value != _receiveOnly) {
						bool oldReceiveOnly = _receiveOnly;
						bool wasConnected = IsEngineManagementConnected;
						bool monitorOnlyChanged = false;
						Disconnect(true);
						_receiveOnly = value;
						// Setting receive-only clears monitor-only, and its change fires after the
						// receiveOnly change.
						if(_receiveOnly && _monitorOnly) {
							_monitorOnly = false;
							monitorOnlyChanged = true;
						}
						try {
							if(wasConnected) {
								Connect();
							}
						} finally {
							fireEngineClientPropertyChangeListener("receiveOnly", oldReceiveOnly, _receiveOnly);
							if(monitorOnlyChanged) {
								fireEngineClientPropertyChangeListener("monitorOnly", true, false);
							}
						}
					}
				}
			}
		}

		public virtual bool IsConnected {
			get {
				return _beanConnected;
			}
		}

		public bool IsClientConnected {
			get {
				return IsConnected;
			}
		}

		public virtual int InspectPollingInterval {
			get {
				lock(this.fieldsLock) {
					return _inspectPollingInterval;
				}
			}
			set {
				// There is no equality check, so the change fires even when the value is the same.
				int oldInterval = InspectPollingInterval;
				lock(this.fieldsLock) {
					_inspectPollingInterval = value;
					if(_inspectPollingThread != null) {
						// A running poller gets the new interval and uses it from its next sleep.
						_inspectPollingThread.Interval = _inspectPollingInterval;
					}
				}
				fireEngineClientPropertyChangeListener("inspectPollingInterval", oldInterval, _inspectPollingInterval);
			}
		}

		public virtual int StatusPollingInterval {
			get {
				lock(this.fieldsLock) {
					return _statusPollingInterval;
				}
			}
			set {
				// As with the inspect interval, the change fires even when the value is the same.
				int oldInterval = StatusPollingInterval;
				lock(this.fieldsLock) {
					_statusPollingInterval = value;
					if(_statusPollingThread != null) _statusPollingThread.Interval = _statusPollingInterval;
				}
				fireEngineClientPropertyChangeListener("statusPollingInterval", oldInterval, _statusPollingInterval);
			}
		}

		public override string ToString() {
			// Example: "EngineClient<localhost:15903>_1" for the first client created in the
			// process.
			return "EngineClient<" + Host + ":" + Port + ">_" + clientInstance;
		}

		#endregion

		#region Connection to Engine

		/** Returns the current EngineManagement interface, connecting first if there is none. */
		protected virtual EngineManagement GetEngineManagement() {
			// The unlocked fast path reads the volatile field. The second read under connectLock
			// is needed because another thread may have connected while this one waited, and
			// Connect throws when a connection already exists.
			EngineManagement eMgr = _engineManagement;
			if(eMgr != null) return eMgr;
			lock(this.connectLock) {
				eMgr = _engineManagement;
				if(eMgr != null) return eMgr;
				LOGGER.Debug("EngineClient.getEngineManagement() - No EngineManagement interface - calling connect()...");
				Connect();
				return _engineManagement;
			}
		}

		protected virtual bool IsEngineManagementConnected {
			get {
				return _engineManagement != null;
			}
		}

		/** Disconnects an EngineManagement object that has been replaced since it was fetched. */
		protected void ReleaseEngineManagement(EngineManagement engineManagement) {
			// Disconnects only an object that is no longer current, meaning Reconnect or
			// Disconnect replaced it while the caller used it. Passing the current object or null
			// does nothing. Pair every GetEngineManagement with this call in a finally.
			if(!object.ReferenceEquals(_engineManagement, engineManagement) && engineManagement != null) {
				LOGGER.Debug("EngineClient.ReleaseManagement() - EngineManagement object was asked to reconnect by another thread after the bean disconnected it - disconnecting again");
				try {
					Api.DisconnectFromEngine(engineManagement);
				} catch(EngineException ee) {
					LOGGER.Debug("EngineClient.ReleaseManagement() - failed to disconnect EngineManagement object: ", ee);
				}
			}
		}

		protected EngineManagement TryGetEngineManagement() {
			return _engineManagement;
		}

		/** Pings the engine, reconnecting if the ping fails. */
		public virtual void PingServer() {
			EngineManagement eMgr = GetEngineManagement();
			try {
				try {
					eMgr.Ping();
				} catch(EngineException ee) {
					LOGGER.Info("EngineClient.PingServer() - Caught an EngineException while pinging the engine.");
					LOGGER.Debug("", ee);
					Reconnect();
				}
			} finally {
				ReleaseEngineManagement(eMgr);
			}
		}

		private static void checkArrayForNullElements(object[] array) {
			if(null == array) {
				throw new EngineException("The array must be non-null.");
			}
			for(int i = 0; i < array.Length; i++) {
				if(null == array[i]) {
					throw new EngineException("The array must not contain any null elements.");
				}
			}
		}

		/** Protected connect method, not seen by clients of the EngineClient class. */

		protected void Connect() {
			// Connect warns, or throws if so configured, when called from a synchronous consumer's
			// listener.
			AssertNotOnDeliveryThread();
			lock(this.connectLock) {
				LOGGER.Debug("EngineClient.connect() - called.");
				if(this.disposed || this._shuttingDown) throw new InvalidOperationException("Cannot use EngineClient after it has been disposed");

				// An existing connection makes Connect throw; a new connection goes through
				// Disconnect or Reconnect.
				if (this._engineManagement != null) {
					LOGGER.Warn("EngineClient.Connect() - Already connected.  Throwing exception.");
					throw new EngineException("Must explicitly disconnect existing connection before attempting to reconnect.");
				}
			
				/** Make sure EngineInit() is correctly (re)set. */
				Api.EngineInit(this.ProcessName, true);
				
				
				// add method to shutdown hook in order to disconnect this bean
					
				LOGGER.Debug("EngineClient.Connect() - Adding shutdown hook.");
                // The shutdown hook is added before connecting and removed on any failure below,
                // so a failed connect leaves no hook behind.
                InitShutdownHook();

				try {
					if (!this._shuttingDown)
					{
						// Reconnect installs the connection and fires "connected" true. The
						// SetIsConnected call after it returns at once unless the state changed in
						// between.
						this.Reconnect();
						// Now the connection is established, enable the callbacks from the e-i-c
						this.startConnectionPollingThread();
						this.SetIsConnected(true, true);
					}
				} catch (EngineException ee) {
					LOGGER.WarnWithDebugStackTrace("EngineClient failed to create EngineManagement interface: ", ee);
					this.RemoveShutdownHook();
					throw;
				} catch (Exception e) {
					string errorMessage = "EngineClient failed to create EngineManagement interface due to unexpected exception or error: ";
					LOGGER.WarnWithDebugStackTrace(errorMessage, e);
					this.RemoveShutdownHook();
					// Non-engine exceptions are wrapped, so callers past the disposed check only
					// see EngineException.
					throw new EngineException(errorMessage + e.Message, e);
				}
			} // end synchronized
			LOGGER.Debug("EngineClient.connect() - completed normally.");
		}

		/** Public wrapper for inner Disconnect. Users aren't supposed 
		 * to know about releasing locks etc. First, disconnect without locking
		 * anything except the connect* locks. The client lock is only held
		 * in an inner setIsConnected function, to avoid race conditions and 
		 * make sure that consumers are kept in step with the main
		 * connection. If a different thread get send the disconnecting 
		 * notification, it will be spinning, waiting for this thread to finish*/
		public void Disconnect() {
			this.Disconnect(false);
		}
		
		private void Disconnect(bool isClientLockHeld) {
			EngineException disconnectError = null;
			AssertNotOnDeliveryThread();
			
			LOGGER.Debug("EngineClient.Disconnect() - entered");

			try {
				// The polling thread is cancelled before connectLock is taken, because it
				// reconnects under that lock and would otherwise rebuild the connection being torn
				// down. isClientLockHeld is true when a setter on this thread already holds
				// connectLock.
				this.threadJoinManager.RegisterThread(!isClientLockHeld && !this._shuttingDown, this.stopConnectionPollingThread());
				lock(this.connectLock) {
					try {
						// Consumers are disconnected while their EngineManagement is still
						// current. A failure is kept and rethrown only after the rest of the
						// teardown.
						this.DisconnectDestroyRemoveAllConsumers(false, true);
					} catch (EngineException ee) {
						disconnectError = ee;
						// Will continue with disconnect process
					}
				
					EngineManagement engineManagement = this._engineManagement;
					if (engineManagement != null) {
						LOGGER.Debug("EngineClient.Disconnect() - removing reference to EngineManagement object.");
						// The field is cleared before Dispose, so other threads'
						// GetEngineManagement blocks on connectLock and then connects anew instead
						// of getting the object being disposed.
						this._engineManagement = null;
						
						// This will yield the thread in this methdod unless the client lock is held.
						LOGGER.Debug("EngineClient.Disconnect() - calling disconnect on EngineManagement object...");
						try {
							if(!this.IsConnected) {
								Api.EngineInit(this.ProcessName, true);
							}
							engineManagement.Dispose();
						} catch (EngineException e) {
							LOGGER.Warn("EngineClient.Disconnect() - EngineException while calling engineManagement.Disconnect(). IGNORED. Detail: " + e.Message);
						}

						// Stopped a second time because another thread may have started a poller
						// between the first stop and taking connectLock.
						this.threadJoinManager.RegisterThread(false, this.stopConnectionPollingThread());
						
						LOGGER.Debug("EngineClient.Disconnect() - Removing shutdown hook...");
						try {
							this.RemoveShutdownHook();
							
							// Consumers were already disconnected above, so this only clears the
							// flag and fires "connected" false.
							SetIsConnected(false, true);
						} finally {
							LOGGER.Debug("EngineClient.Disconnect() - [finally] Done.");
						}
					}
				
					lock(this.fieldsLock) {
						// The notification thread is cancelled and handed over for joining; the
						// next notification starts a fresh one.
						if( asyncNotificationThreadIsActive ) {
							asyncNotificationThread.Cancel();
							threadJoinManager.RegisterThread(false, asyncNotificationThread);
							asyncNotificationThreadIsActive = false;
						}
					}
				} //end lock(connectLock)
				
				if(null != disconnectError) throw disconnectError;
			} finally {
				LOGGER.Debug("EngineClient.Disconnect() - [finally] done");
			}
		}
		
		/** 
		 * Public method to indicate that this client object will no longer be used, and all resources associated with it may be reclaimed, including delivery thread(s)
		 * <p>
		 * If this method is not called when application shutdown (.Net appdomain unload) occurs, then an unhandled
		 * exception will be raised for that <seealso cref="AppDomain"/>,
		 * but that unhandled exception will not cause the application to crash.</p> 
		 */
		public void Dispose() {
			// Polling threads are stopped on every call, even repeated ones. disposed is set under
			// connectLock so only the first call continues; afterwards Connect, Reconnect and
			// ConnectInBackground throw InvalidOperationException.
			AssertNotOnDeliveryThread();
			
			/** always stop the polling threads */
			StopStatusPollingThread();
			StopInspectPollingThread();
			
			/** just do the destroy once */
			lock(connectLock) {
				if(disposed) {
					return;
				}
				disposed = true;
			}
			
			try {
				Disconnect();
				
				/** now start reaping any children that are still alive */
				if (!_shuttingDown) {
					// JoinAll is skipped when Dispose runs from the shutdown hook.
					threadJoinManager.JoinAll();
				}
				
				asyncNotificationThread = null;

				// Another thread may have reconnected between Disconnect and here. This error,
				// like every error in Dispose, is only logged and never reaches the caller.
				if(null != _engineManagement) throw new Exception("EngineClient was reconnected during dispose, after final disconnection");
			} catch(Exception ee) {
				LOGGER.Error("Failed to disconnect the engine client: ", ee);
			}
		}
		
		/**
		 * Public method to change the current reconnect management strategy.
		 * @param policy the new {@link IReconnectPolicy} object to use. This will replace,
		 *   and <strong>remove</strong> any previous policy.
		 */
		public void SetReconnectPolicy(IReconnectPolicy policy) {
			lock(connectLock) {
			
				// The old policy's Deregister runs before the replacement, even when the same
				// policy or null is set.
				if(_reconnectPolicy != null) {
					_reconnectPolicy.Deregister(this);
				}

				_reconnectPolicy = policy;
			} //end synchronize
		}
		
		/** {@link IEngineClient#setReconnectPeriod(long)}   */
		public void SetReconnectPeriod(long period) {
			lock(connectLock) {
				// A period above 0 installs the built-in timeout policy. 0 or less removes the
				// current policy, including one set through SetReconnectPolicy. Example: 5000
				// blocks reconnects for 5000 ms after consumers lose their connection.
				defaultTimeoutReconnectPolicy.ReconnectPeriod = period;
				SetReconnectPolicy(period > 0 ? defaultTimeoutReconnectPolicy : null);
			}
		}

		/** True if the current reconnect policy (if any) allows connecting now. */
		protected bool canReconnectNow()
		{
			lock(connectLock) {
				// A null policy allows every reconnect. CanConnectNow runs with connectLock held,
				// so a policy must not wait on a thread that needs that lock.
				return _reconnectPolicy == null || _reconnectPolicy.CanConnectNow(this);
			} // end synchronise
		}

		public virtual void CancelSendFileRead() {
			_cancelSendFileRead = true;
		}

		public virtual void CancelDeleteFileRead() {
			_cancelDeleteFileRead = true;
		}

		public virtual void CancelInjectFileRead() {
			_cancelInjectFileRead = true;
		}

		/**
		 * Implementation of <code>IEngineClient</code> interface methods.
		 */
		public virtual void SendEventsFromFile(string[] filenames, int loop) {
			SendEventsFromFile(filenames, loop, false);
		}
		public virtual void SendEventsFromFile(string[] filenames, int loop, 
			bool utf8) {
			SendEventsFromFile(filenames, loop, utf8, false);
		}
		public virtual void SendEventsFromFile(string[] filenames, int loop, 
			bool utf8, bool autoBatch) {
			if(_verbose) {
				Console.Out.WriteLine("EngineClient starting to send from file (or stdin)...");
			}
			
			SendAllEvents(filenames, loop, utf8, autoBatch);

			if(_verbose) {
				Console.Out.WriteLine("Finished sending events from file (or stdin).");
			}
		}
		
		/**
		 * Method to send all the events in the specified filenames to the engine.
		 */
		protected virtual void SendAllEvents(string[] filenames, int loop, 
				bool utf8, bool autoBatch)
		{
			AssertNotOnDeliveryThread();
			// Example: loop 3 sends every file three times, and 0 or 1 sends them once. Any
			// negative value sends for ever, because the count is never decreased.
			int loopCount = ((loop > 0) ? loop : 1);
			while(loopCount > 0)
			{
				foreach(string s in filenames)
				{
					// The standard input reader is never closed and is read again on each loop
					// round.
					if (s.Equals("-"))
					{
						if(_verbose) {
							Console.Out.WriteLine("Injecting events from <stdin>...");
						}

						StreamReader bufferedReader  =
							new StreamReader(Console.OpenStandardInput(),Encoding.Default);
						SendEventsFromBufferedReader(bufferedReader, autoBatch); 
					} else {
						/** Test to see if it's a regular path. */
						FileInfo seFile = new FileInfo(s);
						// The test reduces to File.Exists. A missing path or a directory is an
						// EngineException that stops the remaining files.
						if((File.Exists(seFile.FullName)||Directory.Exists(seFile.FullName)) && File.Exists(seFile.FullName)) {
							StreamReader reader = null;
							try {
								reader = Almevex.Util.I18N.CreateStreamReader(seFile, utf8);
								
								if(_verbose) {
									Console.Out.WriteLine("Injecting events from file '" + s + "'...");
								}
								
								SendEventsFromBufferedReader(reader, autoBatch);
							} catch(FileNotFoundException e) {
								throw new EngineException("EngineClient.SendAllEvents() - Couldn't open input file '" + s + "'.", e);
							} finally {
								if(null != reader){
									try {
										reader.Close();
									} catch(Exception) {
										if(_verbose) {
											Console.Out.WriteLine("Error closing filename: '" + s + "'");
										}
									}
								}
							}
						} else {
							throw new EngineException("EngineClient.SendAllEvents() - Filename does not exist or is a directory: '" + s + "'.");
						}
					}
				}
				if(loop >= 0)
				{
					--loopCount;
					if((_verbose) && loopCount > 0)
					{
						Console.Out.WriteLine("Looping (" + loopCount + " loop(s) remaining)");
					}
				}
				else if(_verbose)
				{
					Console.Out.WriteLine("Looping forever...");
				}
			}
		} //end method sendAllEvents(...)

		/**
		 * Method to send the events from the specified BufferedReader to the engine.
		 */
		protected virtual void SendEventsFromBufferedReader(StreamReader bufferedReader, 
			bool autoBatch) 
		{
			// Cleared on entry, so a cancel ends only the reader running at that moment;
			// SendAllEvents goes on with the next file and loop round.
			_cancelSendFileRead = false;

			EventReader er = new EventReader(bufferedReader);

			List<Almevex.Event.Event> events = null;

			long timestamp;
			bool eof;

			/** Get the current time in ms - for calculating sleep periods. */
			long startTime = (DateTime.Now.Ticks - DateTime.UnixEpoch.Ticks) / TimeSpan.TicksPerMillisecond;
			if(LOGGER.DebugEnabled()) {
				LOGGER.Debug("EngineClient.SendEventsFromBufferedReader() - set startTime to (ms since epoch): " + startTime);
			}

			while(!_cancelSendFileRead)
			{
				events = (List<Almevex.Event.Event>)er.GetNextEvents(out timestamp, out eof);
				if(eof) break;

				long currentTimeMS;
				long sleepTimeMS;

				// Timestamps are millisecond offsets from when this reader started, not wall-clock
				// times. long.MinValue means the batch has none and is sent at once. Example:
				// timestamp 2500 after 1000 ms sleeps 1500 ms; timestamp 800 after 1000 ms does
				// not sleep.
				if(timestamp != long.MinValue) {
					/** Calculate the sleep time to match supplied timestamps. */
					currentTimeMS = (DateTime.Now.Ticks - DateTime.UnixEpoch.Ticks) / TimeSpan.TicksPerMillisecond;
					currentTimeMS -= startTime;

					/** If the current time is before the specified timestamp, then sleep */
					if(currentTimeMS < timestamp) {
						sleepTimeMS = timestamp - currentTimeMS;

						if(LOGGER.DebugEnabled()) {
							LOGGER.Debug("EngineClient.SendEventsFromBufferedReader() - sleeping (ms since started sending=" + currentTimeMS + ", sleeping for " + sleepTimeMS + "ms).");
						}

						try {
							// An interrupted sleep is only logged, and the batch is still sent.
							Thread.Sleep((int)sleepTimeMS);
						}
						catch(System.Threading.ThreadInterruptedException) {
							LOGGER.Info("EngineClient.SendEventsFromBufferedReader() - Interrupted from sleep.");
						}
					}
				} // end if(timestamp != long.MinValue)
		
				// Checked again after the sleep, so a cancel during a long wait drops the pending
				// batch.
				if(!_cancelSendFileRead) {
					if(timestamp == long.MinValue) {
						if(LOGGER.InfoEnabled()) {
							LOGGER.Info("EngineClient.SendEventsFromBufferedReader() - Sending " + events.Count + " event(s)");
						}

						if (_verbose) Console.Out.WriteLine("Injecting " + events.Count + " event(s)");
					} else {
						// we read an event with a time-stamp
						if(LOGGER.InfoEnabled()) {
							LOGGER.Info("EngineClient.SendEventsFromBufferedReader() - Sending " + events.Count + " event(s) [timestamp = " + timestamp + "]");
						}

						if(_verbose) {
							Console.Out.WriteLine("EngineClient.SendEventsFromBufferedReader() - " + 
								"Sending " + events.Count + " event(s) [timestamp = " + timestamp + "]");
						}
					}

					// Each batch goes through SendEvents, which connects if there is no
					// connection.
					SendEvents(autoBatch, events.ToArray());
				} else {
					if(LOGGER.InfoEnabled()) {
						LOGGER.Info("EngineClient.SendEventsFromBufferedReader() - Send action cancelled.");
					}
				}

				events = null;
			}
		} // end method SendEventsFromBufferedReader(java.io.BufferedReader bufferedReader) 

		/**
		 * Object used to inject arbitrary events into a running Almevex Event Correlation Engine.
		 */
		public virtual void SendEvents(bool autoBatch, params Almevex.Event.Event[] events) {
			AssertNotOnDeliveryThread();
			
			// A null array is an EngineException; an empty array is passed on.
			if (null == events) {
				throw new EngineException("EngineClient.SendEvents() - the array passed to the method was null.");
			}
			
			EngineManagement eMgr = this.GetEngineManagement();
			
			try {
				bool debugEnabled = LOGGER.DebugEnabled();
				if (debugEnabled) {
					LOGGER.Debug("EngineClient.SendEvents() - Sending an array " + events.Length + " of event objects...");
				}
				try {
					if (autoBatch || DEBUG_ALWAYS_BATCH_SEND_EVENTS)
						eMgr.SendEvents(events);
					else
						eMgr.SendEventsNoBatching(events);
				}catch(EngineException e) {
					LOGGER.Warn("EngineClient.SendEvents() - Failed to send events. Exception will be rethrown after ActionFailed(). Detail: " + e.Message);
					// ActionFailed wakes the polling thread so it checks the connection now
					// instead of after its interval; the exception is still rethrown.
					this.ActionFailed();
					if (debugEnabled) {
						LOGGER.Debug("EngineClient.SendEvents() - Rethrowing the EngineException.");
					}
					throw;
				}
			} finally {
				ReleaseEngineManagement(eMgr);
			}
		}
		
		public virtual void SendEvents(params Almevex.Event.Event[] events) {
			SendEvents(true, events);
		}

		/**
		 * Method to flush any outstanding Almevex events to the engine.  By default this
		 * method is called automatically by a shutdown hook when the EngineClient object 
		 * disconnects, so it shouldn't need to be called directly.
		 */
		public virtual void FlushEvents() {
			AssertNotOnDeliveryThread();
		
			EngineManagement eMgr = this.GetEngineManagement();
			
			try {
				bool debugEnabled = LOGGER.DebugEnabled();
				if(debugEnabled) {
					LOGGER.Debug("EngineClient.FlushEvents() - Sending any outstanding events now...");
				}
				try {
					eMgr.FlushEvents();
				}catch(EngineException e) {
					LOGGER.Warn("EngineClient.FlushEvents() - Failed to send flush. Exception will be rethrown after ActionFailed(). Detail: " + e.Message);
					// Wakes the polling thread before rethrowing, as SendEvents does.
					this.ActionFailed();
					if(debugEnabled) {
						LOGGER.Debug("EngineClient.FlushEvents() - Rethrowing the EngineException.");
					}
					throw;
				}
			}finally {
				ReleaseEngineManagement(eMgr);
			}
		}
		
		/**
		 * Method to delete an Almevex engine name from the engine (non-forcably).
		 */
		public virtual void DeleteNames(string[] names, bool force) {
			// connectLock is held across the whole list so no connect, disconnect or address
			// change interleaves. DeleteName re-enters the lock on the same thread. Null or empty
			// returns without connecting.
			lock(connectLock) { //important - atomic
				if(names == null || names.Length == 0) return;
				if(_verbose) Console.Out.WriteLine("EngineClient starting to delete specified names...");
				
				foreach(string n in names) DeleteName(n, force);
				
				if(_verbose) Console.Out.WriteLine("Finished deleting names.");
			}
		}
		
		/**
		 * Method to delete an Almevex engines from the engine (non-forceably).
		 */
		public virtual void DeleteNamesFromFile(string[] filenames, bool force) {
			DeleteNamesFromFile(filenames, force, false);
		}
		public virtual void DeleteNamesFromFile(string[] filenames, 
			bool force, bool utf8) {
			AssertNotOnDeliveryThread();
		
			lock(connectLock) { //important - atomic
				if(filenames == null || filenames.Length == 0) return;
				if(_verbose) Console.Out.WriteLine("EngineClient starting to delete names from file (or stdin)...");

				// A missing file is skipped; standard input is read until it ends or the read is
				// cancelled.
				deleteAllNames(filenames, force, utf8);

				if(_verbose) Console.Out.WriteLine("Finished deleting names from file (or stdin).");
			}
		}

		/**
		 * Method to delete all objects from the engine.
		 */
		public virtual void DeleteAll() {
			AssertNotOnDeliveryThread();
		
			EngineManagement eMgr = this.GetEngineManagement();
			try {
				if(_verbose) Console.Out.WriteLine("Deleting everything from the engine...");
				if(LOGGER.DebugEnabled()) LOGGER.Debug("Deleting everything from the engine...");

				try {
					eMgr.DeleteAll();
				}catch(EngineException) {
					LOGGER.Error("EngineClient.DeleteAll() - Caught an EngineException while doing a delete all.");
					throw;
				}
			}finally {
				ReleaseEngineManagement(eMgr);
			}
		}
		
		/**
		 * Method to delete an Almevex engine from the engine (non-forcably).
		 */
		protected virtual void deleteAllNames(string[] filenames, 
			bool force, bool utf8) {
			AssertNotOnDeliveryThread();
		
			foreach(string s in filenames) {
				if(LOGGER.DebugEnabled()) LOGGER.Debug("EngineClient.DeleteAllNames() - process filename: \"" + s +"\"");
				
				if(s.Equals("-")) {
					if(_verbose) Console.Out.WriteLine("Deleting names from <stdin> (Hit CTRL+Z, ENTER to quit)...");
					StreamReader bufferedReader =
						new StreamReader(Console.OpenStandardInput(),Encoding.Default);
					DeleteNamesFromBufferedReader(bufferedReader, force);
				} else {
					FileInfo file = new FileInfo(s);
					// A missing file or a directory is skipped with only a verbose message, unlike
					// sending events, which throws.
					if(File.Exists(file.FullName)) {
						try {
							using StreamReader bufferedReader = 
								Almevex.Util.I18N.CreateStreamReader(file, utf8);
							if(_verbose) Console.Out.WriteLine("Deleting names from file '" + s +"'...");
							DeleteNamesFromBufferedReader(bufferedReader, force);
						}catch(FileNotFoundException e) {
							throw new EngineException("Couldn't open input file '" + s + "'...", e);
						}
					} else {
						if(_verbose) Console.Out.WriteLine("Filename does not exist or is a directory: '" + s +"' - skipping...");
					}
				}
			}
		}
		
		/**
		 * Deletes names read from a BufferedReader.
		 */
		protected virtual void DeleteNamesFromBufferedReader(System.IO.StreamReader bufferedReader, bool force) {
			AssertNotOnDeliveryThread();
		
			_cancelDeleteFileRead = false;
			if(LOGGER.DebugEnabled()) LOGGER.Debug("EngineClient.DeleteNamesFromBufferedReader() - entered.");
			
			string line = "";
			int lineCount = 0;
			// Ends at end of input, on a read error or on cancel. Empty lines and lines starting
			// with a space or '#' are skipped; a line starting with a tab is used as a name
			// unchanged.
			while(!_cancelDeleteFileRead && line != null)
			{
				try{
					line = bufferedReader.ReadLine();
					lineCount++;
				}catch(System.IO.IOException) {
					line = null;
				}

				/** Skip lines that are null, or are empty, or start with white space or '#' */
				if(line == null || line.Length == 0 || line[0] == ' ' || line[0] == '#') continue;
						
				if(_verbose) System.Console.Out.WriteLine("Deleting name '" + line + "'");

				// Checked again just before the delete, so a cancel stops before the next name.
				if(_cancelDeleteFileRead) continue;

				DeleteName(line, force);
			}
			if(LOGGER.DebugEnabled()) LOGGER.Debug("EngineClient.DeleteNamesFromBufferedReader() - read " + lineCount + " lines from source.");
		}
		
		/**
		 * Object used to delete an Almevex object from the engine.
		 */
		public virtual void DeleteName(string name, bool force) {
			AssertNotOnDeliveryThread();
		
			if(null == name) {
				throw new EngineException("EngineClient.DeleteName() - the Name passed to the method was null.");
			}
		
			EngineManagement eMgr = this.GetEngineManagement();
			
			try {
				if(force) {
					if(_verbose) {
						Console.Out.WriteLine("Forcably deleting a name from the engine...");
					}
					if(LOGGER.DebugEnabled()) {
						LOGGER.Debug("EngineClient.DeleteName() - Forcably deleting a name from the engine...");
					}
					try {
						eMgr.ForceDeleteName(name);
					}catch(EngineException) {
						LOGGER.Error("EngineClient.DeleteName() - Caught an EngineException while forcably deleting a Name from the engine.");
						throw;
					}
					
				} else {
					if(_verbose) {
						Console.Out.WriteLine("Deleting a name from the engine...");
					}
					if(LOGGER.DebugEnabled()) {
						LOGGER.Debug("Deleting a name from the engine...");
					}
					try {
						eMgr.DeleteName(name);
					}catch(EngineException) {
						LOGGER.Error("EngineClient.DeleteName() - Caught an EngineException while deleting a Name from the engine.");
						throw;
					}
				}
			} finally {
				ReleaseEngineManagement(eMgr);
			}
		}
		
		/**
		 * Method to delete an Almevex engine name from the engine (non-forcably).
		 */
		public virtual void KillNames(string[] names) {
			AssertNotOnDeliveryThread();
		
			lock(connectLock) { //important - atomic
				if(names == null || names.Length == 0) return;
				if(_verbose) System.Console.Out.WriteLine("EngineClient starting to kill specified names...");
				
				for(int i = 0; i < names.Length; i++) KillName(names[i]);
				
				if(_verbose) System.Console.Out.WriteLine("Finished killing names.");
			}
		}
		
		/**
		 * Method to delete an Almevex engines from the engine (non-forceably).
		 */
		public virtual void KillNamesFromFile(string[] filenames) {
			KillNamesFromFile(filenames, false);
		}
		public virtual void KillNamesFromFile(string[] filenames, bool utf8) {
			AssertNotOnDeliveryThread();
		
			lock(connectLock) { //important - atomic
				if(filenames == null || filenames.Length == 0) return;
				if(_verbose) System.Console.Out.WriteLine("EngineClient starting to kill names from file (or stdin)...");

				KillAllNames(filenames, utf8);

				if(_verbose) System.Console.Out.WriteLine("Finished kill names from file (or stdin).");
			}
		}
		
		/**
		 * Object used to kill an Almevex object from the engine.
		 */
		public virtual void KillName(string name) {
			if(null == name) throw new EngineException("EngineClient.KillName() - the Name passed to the method was null.");
			
			EngineManagement eMgr = this.GetEngineManagement();
			try {
				if(_verbose) System.Console.Out.WriteLine("Killing a name from the engine...");
				if(LOGGER.DebugEnabled()) LOGGER.Debug("EngineClient.KillName() - Killing a name from the engine...");
				
				try {
					eMgr.KillName(name);
				}catch(EngineException) {
					LOGGER.Error("EngineClient.KillName() - Caught an EngineException while killing a Name from the engine.");
					throw;
				}
			} finally {
				ReleaseEngineManagement(eMgr);
			}
		}
		
		/**
		 * Method to kill an Almevex engine from the engine (non-forcably).
		 */
		protected virtual void KillAllNames(string[] filenames, bool utf8) {
			AssertNotOnDeliveryThread();
		
			foreach(string s in filenames) {
				if(LOGGER.DebugEnabled()) LOGGER.Debug("EngineClient.KillAllNames() - process filename: \"" + s +"\"");
				
				if(s.Equals("-")) {
					StreamReader bufferedReader;
					if(_verbose) System.Console.Out.WriteLine("Killing names from <stdin> (Hit CTRL+Z, ENTER to quit)...");

					bufferedReader =
						new StreamReader(Console.OpenStandardInput(),Encoding.Default);

					KillNamesFromBufferedReader(bufferedReader);
				} else {
					System.IO.FileInfo file = new System.IO.FileInfo(s);
					if(System.IO.File.Exists(file.FullName)) {
						try {
							using System.IO.StreamReader bufferedReader = 
								Almevex.Util.I18N.CreateStreamReader(file, utf8);
							if(_verbose) System.Console.Out.WriteLine("Killing names from file '" + s +"'...");
							KillNamesFromBufferedReader(bufferedReader);
						}catch(System.IO.FileNotFoundException e) {
							throw new EngineException("Couldn't open input file '" + s + "'...", e);
						}
					} else {
						if(_verbose) System.Console.Out.WriteLine("Filename does not exist or is a directory: '" + s +"' - skipping...");
					}
				}
			}
		}
		
		/**
		 * Kills names read from a BufferedReader.
		 */
		protected virtual void KillNamesFromBufferedReader(StreamReader bufferedReader) {
			AssertNotOnDeliveryThread();
		
			// Kills share the delete cancel flag. CancelDeleteFileRead stops this read, and
			// starting it clears a pending delete cancel.
			_cancelDeleteFileRead = false;
			if(LOGGER.DebugEnabled()) LOGGER.Debug("EngineClient.KillNamesFromBufferedReader() - entered.");
			
			string line = "";
			int lineCount = 0;
			while(!_cancelDeleteFileRead && line != null)
			{
				try{
					line = bufferedReader.ReadLine();
					lineCount++;
				}catch(System.IO.IOException) {
					line = null;
				}

				/** Skip lines that are null, or are empty, or start with white space or '#' */
				if(line == null || line.Length == 0 || line[0] == ' ' || line[0] == '#') continue;
						
				if(_verbose) System.Console.Out.WriteLine("Killing name '" + line + "'");

				if(_cancelDeleteFileRead) continue;

				KillName(line);
			}
			if(LOGGER.DebugEnabled()) LOGGER.Debug("EngineClient.KillNamesFromBufferedReader() - read " + lineCount + " lines from source.");
		}
		
		/**
		 * Method to inject MonitorScript modules from a source of MonitorScript files.
		 */
		public virtual void InjectMonitorScriptFromFile(params string[] filenames) {
			InjectMonitorScriptFromFile(filenames, false);
		}
		
		/**
		 * Method to inject MonitorScript modules from a source of MonitorScript files.
		 */
		public virtual void InjectMonitorScriptFromFile(string[] filenames, bool utf8) {
			AssertNotOnDeliveryThread();
		
			if(_verbose) {
				Console.Out.WriteLine("EngineClient starting to inject from file (or stdin)...");
			}

			InjectAllMonitorScript(filenames, utf8);
			
			if(_verbose) {
				Console.Out.WriteLine("Finished injecting MonitorScript from file (or stdin).");
			}			
		}

		/**
		 * Method to inject all the MonitorScript modules from the specified filenames
		 * into a running Almevex Event Correlation Engine.
		 */
		protected virtual void InjectAllMonitorScript(string[] filenames, bool utf8) {
			AssertNotOnDeliveryThread();
				
			foreach(string s in filenames) {
				if(s.Equals("-")) {
					if(_verbose) {
						Console.Out.WriteLine("Injecting MonitorScript from <stdin>...");
					}
					try {
						StreamReader bufferedReader  =
							new StreamReader(Console.OpenStandardInput(),Encoding.Default);
						
						InjectMonitorScriptFromBufferedReader(bufferedReader, null);
					} catch(EngineException e) {
						// Errors from standard input are prefixed "<stdin>: ", and file errors are
						// prefixed with the file.
						throw new EngineException("<stdin>: " + e.Message, e);
					}
				} else {
					// A missing path and a directory are reported separately: "does not exist" and
					// "not a plain file".
					if(!System.IO.File.Exists(s) && !System.IO.Directory.Exists(s))
						throw new EngineException("Input file '" + s + "' does not exist");
						
					System.IO.FileInfo file = new System.IO.FileInfo(s);
					if(!file.Exists) throw new EngineException("Input file '" + s + "' is not a plain file (maybe a directory)");
							
					StreamReader bufferedReader = null;
					try{
						bufferedReader = 
							Almevex.Util.I18N.CreateStreamReader(file, utf8);
						
						if(_verbose) Console.Out.WriteLine("Injecting MonitorScript from file '" + s +"'...");
						
						try {
							InjectMonitorScriptFromBufferedReader(bufferedReader, s); 
						} catch(EngineException e) {
							throw new EngineException(file + ": " + e.Message, e);
						}
					}catch(FileNotFoundException e)	{
						throw new EngineException("Couldn't open input file '" + s + "'", e);
					} finally {
						if(null != bufferedReader){
							try {
								bufferedReader.Close();
							} catch(Exception) {
								if(_verbose) {
									Console.Out.WriteLine("Error closing filename: '" + s + "'");
								}
							}
						}
					}
				}
				
				/** Break out if we've been asked to cancel. */
				if(_cancelInjectFileRead) {
					// Checked only after a file completes, and each file's reader clears the flag
					// when it starts.
					LOGGER.Info("EngineClient.InjectAllMonitorScript() - cancelFileRead flag is set - breaking out of loop.");
					return;
				}
			}
		}
		
		/**
		 * Method to inject a single MMonitorScript module into a running
		 * Almevex Event Correlation Engine.
		 */
		protected virtual void InjectMonitorScriptFromBufferedReader(StreamReader bufferedReader, System.String filename) {
			AssertNotOnDeliveryThread();
			
			_cancelInjectFileRead = false;
			if(LOGGER.DebugEnabled()) LOGGER.Debug("EngineClient.InjectMonitorScriptFromBufferedReader() - entered.");
			
			StringBuilder sb = new StringBuilder();
			// Starts at -1 so the loop runs; ReadBlock returns 0 only at end of input. The whole
			// script is gathered in 1000-char chunks and injected in one call. A cancel injects
			// nothing, and a read error counts as end of input, so what was read so far is
			// injected.
			int numRead = -1;
			char[] tmp = new char[1000];
			
			while(!_cancelInjectFileRead && numRead != 0) {
				try{
					numRead = bufferedReader.ReadBlock(tmp, 0, tmp.Length);
				}catch(System.IO.IOException) {
					LOGGER.Warn("EngineClient.InjectMonitorScriptFromBufferedReader() - IOException while reading from buffer.");
					numRead = 0;
				}
				if(numRead != 0) {
					sb.Append(tmp, 0, numRead);
				}
			}
			
			if(!_cancelInjectFileRead) {
				InjectMonitorScript(sb.ToString(), filename);
			}
		}
		
		/**
		 * Method used to inject a single MonitorScript objects into a running
		 * Almevex Event Correlation Engine.
		 */
		public void InjectMonitorScript(string script) { InjectMonitorScript(script, null); }
		public void InjectMonitorScript(string script, String fileName) {
			AssertNotOnDeliveryThread();
		
			if(null == script) throw new EngineException("EngineClient.InjectMonitorScript() - the MonitorScript object passed to the method was null.");
			
			EngineManagement eMgr = this.GetEngineManagement();
			
			try {
				if(_verbose) {
					Console.Out.WriteLine("Injecting a MonitorScript object into engine...");
				}
				if(LOGGER.DebugEnabled()) LOGGER.Debug("EngineClient.InjectMonitorScript() - Injecting a MonitorScript object into engine...");
				try {
					eMgr.InjectMonitorScript(script, fileName);
				}catch(EngineException e) {
					LOGGER.Warn("EngineClient.InjectMonitorScript() - Caught an EngineException while injecting MonitorScript into engine.");
					if(LOGGER.DebugEnabled()) LOGGER.Debug("", e);
					throw;
				}
			} finally {
				ReleaseEngineManagement(eMgr);
			}
		}
		
		/**
		 * Method used to inject a single MonitorScript objects into a running
		 * Almevex Event Correlation Engine.
		 */
		[Obsolete("Use InjectMonitorScript(string) instead")]
		public void InjectMonitorScript(MonitorScript script) { InjectMonitorScript(script.GetText(), null); }

		/** 
		 * Method to inject Java Appliccations from a source of Java Application files.
		 */
		public virtual void InjectJavaApplicationsFromFile(string[] filenames) {
			if(_verbose) {
				Console.Out.WriteLine("EngineClient starting to inject from file (or stdin)...");
			}
			
			InjectAllJavaApplications(filenames);

			if(_verbose) {
				Console.Out.WriteLine("Finished injecting Java (JMon) Applications(s) from file (or stdin).");
			}			
		}

		/**
		 * Method to inject all the Java Applications from the specified filenames 
		 * into a running Almevex Event Correlation Engine.
		 */
		protected virtual void InjectAllJavaApplications(string[] filenames) {
			AssertNotOnDeliveryThread();
		
			foreach(string s in filenames) {
				if(s.Equals("-")) {
					if(_verbose) {
						Console.Out.WriteLine("Injecting Java (JMon) Application from <stdin>...");
					}
					InjectJavaApplicationFromBufferedInputStream(
						new System.IO.BufferedStream(
						Console.OpenStandardInput()));
				} else {
					if(!System.IO.File.Exists(s) && !System.IO.Directory.Exists(s))
						throw new EngineException("Input file '" + s + "' does not exist");

					System.IO.FileInfo file = new System.IO.FileInfo(s);
					if(!file.Exists) throw new EngineException("Input file '" + s + "' is not a plain file (maybe a directory)");

					System.IO.BufferedStream bufferedInputStream = null;
					try {
						bufferedInputStream =
								new System.IO.BufferedStream(
								new System.IO.FileStream(
								file.FullName, 
								System.IO.FileMode.Open, 
								System.IO.FileAccess.Read));
						if(_verbose) {
							Console.Out.WriteLine("Injecting Java (JMon) Application from file '" + s +"'...");
						}
						InjectJavaApplicationFromBufferedInputStream(bufferedInputStream);
					}catch(FileNotFoundException)
					{
						throw new EngineException("Couldn't open input file '" + s + "'");
					}
					finally {
						if(null != bufferedInputStream){
							try {
								bufferedInputStream.Close();
							} catch(Exception) {
								if(_verbose) {
									Console.Out.WriteLine("Error closing filename: '" + s + "'");
								}
							}
						}
					}
				}
				}
			}
		
		/**
		 * Method to inject a single Java Application into a running
		 * Almevex Event Correlation Engine.
		 */
		protected virtual void InjectJavaApplicationFromBufferedInputStream(BufferedStream bufferedInputStream) {
			AssertNotOnDeliveryThread();
		
			_cancelInjectFileRead = false;
			if(LOGGER.DebugEnabled()) {
				LOGGER.Debug("EngineClient.InjectJavaApplicationFromBufferedInputStream() - entered.");
			}
			
			MemoryStream bytes = new MemoryStream();
			byte[] tmp = new byte[256];
			int numRead = 0;
			int bytesRead = 0;
			
			while(!_cancelInjectFileRead && numRead != -1) {
				try
				{
					numRead = bufferedInputStream.Read(tmp, 0, tmp.Length);
					// Stream.Read returns 0 at end of input; that is mapped to -1 to end the loop.
					// Empty input injects an empty array.
					if(numRead == 0) numRead = -1;
				}catch(IOException e) {
					LOGGER.Warn("EngineClient.InjectJavaApplicationFromBufferedInputStream() - IOException while reading from buffer.");
					if(LOGGER.DebugEnabled()) {
						LOGGER.Debug("", e);
					}
					numRead = -1;
				}
				if(numRead > 0) {
					bytes.Write(tmp, 0, numRead);
					bytesRead += numRead;
				}
			}
			
			if(!_cancelInjectFileRead) {
				if(LOGGER.DebugEnabled()) {
					LOGGER.Debug("EngineClient.InjectJavaApplicationFromBufferedInputStream() - read " + bytesRead + " bytes of Jar file.");
				}
				InjectJavaApplication(bytes.ToArray());
			}
		}
		
		/**
		 * Object used to inject a single Java Application into a running 
		 * Almevex Event Correlation Engine.
		 */
		public virtual void InjectJavaApplication(byte[] jarBytes) {
			AssertNotOnDeliveryThread();
		
			if(null == jarBytes) {
				throw new EngineException("EngineClient.InjectJavaApplication() - the Java Application jar byte array passed to the method was null.");
			}
			
			EngineManagement eMgr = this.GetEngineManagement();
			try {
				if(_verbose) {
					Console.Out.WriteLine("Injecting a Java Application into engine...");
				}
				if(LOGGER.DebugEnabled()) {
					LOGGER.Debug("EngineClient.InjectJavaApplication() - Injecting a Java Application object into engine...");
				}
				try {
					eMgr.InjectJava(jarBytes);
				}catch(EngineException e) {
					LOGGER.Warn("EngineClient.InjectJavaApplication() - Caught an EngineException while injecting Java Application into engine.");
					if(LOGGER.DebugEnabled()) {
						LOGGER.Debug("", e);
					}
					throw;
				}
			} finally {
				ReleaseEngineManagement(eMgr);
			}
		}

		/** 
		 * Method to inject CDPs from a CDP file
		 */
		public virtual void InjectCDPsFromFile(string[] filenames) {
			if(_verbose) {
				Console.Out.WriteLine("EngineClient starting to inject from file (or stdin)...");
			}
		
			InjectAllCDPs(filenames);

			if(_verbose) {
				Console.Out.WriteLine("Finished injecting CDP (Correlator Deployment Package)(s) from file (or stdin).");
			}
				
		}

		/**
		   * Method to inject all the specified filenames 
		   * into a running Almevex Event Correlation Engine.
		   */
		protected virtual void InjectAllCDPs(string[] filenames) {
			AssertNotOnDeliveryThread();
		
			foreach(string s in filenames) {
				if(s.Equals("-")) {
					if(_verbose) {
						Console.Out.WriteLine("Injecting CDP (Correlator Deployment Package) from <stdin>...");
					}
					// Standard input is injected with "-" as its file name.
					InjectCDPFromBufferedInputStream(
						new System.IO.BufferedStream(
						Console.OpenStandardInput()), s);
				} else {
					if(!System.IO.File.Exists(s) && !System.IO.Directory.Exists(s))
						throw new EngineException("Input file '" + s + "' does not exist");

					System.IO.FileInfo file = new System.IO.FileInfo(s);
					if(!file.Exists) throw new EngineException("Input file '" + s + "' is not a plain file (maybe a directory)");

					System.IO.BufferedStream bufferedInputStream = null;
					try {
						bufferedInputStream =
							new System.IO.BufferedStream(
							new System.IO.FileStream(
							file.FullName, 
							System.IO.FileMode.Open, 
							System.IO.FileAccess.Read));
						if(_verbose) {
							Console.Out.WriteLine("Injecting CDP (Correlator Deployment Package) from file '" + s +"'...");
						}
						InjectCDPFromBufferedInputStream(bufferedInputStream, s);
					}catch(FileNotFoundException)
					{
						throw new EngineException("Couldn't open input file '" + s + "'");
					}
					finally {
						if(null != bufferedInputStream){
							try {
								bufferedInputStream.Close();
							} catch(Exception) {
								if(_verbose) {
									Console.Out.WriteLine("Error closing filename: '" + s + "'");
								}
							}
						}
					}
				}
			}
		}
		
		/**
		   * Method to inject a single CDP into a running
		   * Almevex Event Correlation Engine.
		   */
		protected virtual void InjectCDPFromBufferedInputStream(BufferedStream bufferedInputStream, string filename) {
			AssertNotOnDeliveryThread();
		
			_cancelInjectFileRead = false;
			if(LOGGER.DebugEnabled()) {
				LOGGER.Debug("EngineClient.InjectCDPFromBufferedInputStream() - entered.");
			}
			
			MemoryStream bytes = new MemoryStream();
			byte[] tmp = new byte[256];
			int numRead = -1;
			int bytesRead = 0;
			
			// Here 0 ends the loop directly, and a read error is treated as end of input.
			while(!_cancelInjectFileRead && numRead != 0) {
				try {
					numRead = bufferedInputStream.Read(tmp, 0, tmp.Length);
				}catch(IOException e) {
					LOGGER.WarnWithDebugStackTrace("EngineClient.InjectCDPFromBufferedInputStream() - IOException while reading from buffer:", e);
					numRead = 0;
				}
				if(numRead > 0) {
					bytes.Write(tmp, 0, numRead);
					bytesRead += numRead;
				}
				}
			
			if(!_cancelInjectFileRead) {
				if(LOGGER.DebugEnabled()) {
					LOGGER.Debug("EngineClient.InjectCDPFromBufferedInputStream() - read " + bytesRead + " bytes of CDP file.");
				}
				InjectCDP(bytes.ToArray(), filename);
				}
				}
		
		/** {@link IEngineClient#InjectCDP(byte[])} */
		public virtual void InjectCDP(byte[] cdpBytes) { InjectCDP(cdpBytes, null); }

		/** {@link IEngineClient#InjectCDP(byte[])} */
		public virtual void InjectCDP(byte[] cdpBytes, string filename) {
			AssertNotOnDeliveryThread();
		
			if(null == cdpBytes) {
				throw new EngineException("EngineClient.InjectCDP() - the CDP (Correlator Deployment Package) byte array passed to the method was null.");
			}
			
			EngineManagement eMgr = this.GetEngineManagement();
			
			try {
				if(_verbose) Console.Out.WriteLine("Injecting a CDP (Correlator Deployment Package) into engine...");
				if(LOGGER.DebugEnabled()) LOGGER.Debug("EngineClient.InjectCDP() - Injecting a CDP (Correlator Deployment Package) object into engine...");
				try {
					eMgr.InjectCDP(cdpBytes, filename);
				}catch(EngineException e) {
					LOGGER.WarnWithDebugStackTrace("EngineClient.InjectCDP() - Caught an EngineException while injecting CDP (Correlator Deployment Package) into engine: ", e);
					throw;
				}
			}finally {
				ReleaseEngineManagement(eMgr);
			}
		}

		/**
		 * Inspects the engine now and returns the result.
		 */
		public EngineInfo GetRemoteEngineInfo() {
			AssertNotOnDeliveryThread();

			EngineManagement eMgr = this.GetEngineManagement();
			try {
				if(_verbose) {
					Console.Out.WriteLine("Performing an inspection of the engine...");
				}
				if(LOGGER.DebugEnabled()) {
					LOGGER.Debug("EngineClient.getRemoteEngineInfo() - Inspecting the engine...");
				}
				try {
					// Returning inside try still releases the connection in finally.
					return eMgr.InspectEngine();
				}catch(EngineException) {
					LOGGER.Error("EngineClient.getRemoteEngineInfo() - Caught an EngineException while inspecting the engine.");
					throw;
				}
			} finally {
				ReleaseEngineManagement(eMgr);
			}
		}

		/**
		 * Fetches the status of the engine now.
		 */
		public virtual EngineStatus GetRemoteStatus() {
			EngineManagement eMgr = this.GetEngineManagement();
			try {
				if(LOGGER.DebugEnabled()) {
					LOGGER.Debug("EngineClient.getRemoteStatus() - calling getStatus()...");
				}
				return eMgr.GetStatus();
			} finally {
				ReleaseEngineManagement(eMgr);
			}
		}

		/**
		 * Method to start the inspect polling thread.
		 */
		public virtual void StartInspectPollingThread() {
			AssertNotOnDeliveryThread();
		
			// ping the server first - to prevent spawned thread from throwing connection exception
			PingServer();
			
			LOGGER.Debug("EngineClient.StartInspectPollingThread() - this: " + 
				GetHashCode() + ", waiting for synchronized lock ...");
			lock(this.fieldsLock) {
				LOGGER.Debug("EngineClient.StartInspectPollingThread() - this: " + 
					GetHashCode() + ", in synchronized block ...");

				// A second start returns at once. The interval is fixed at creation, and later
				// changes go through InspectPollingInterval.
				if(null != this._inspectPollingThread) return;
				LOGGER.Debug("EngineClient.StartInspectPollingThread() - creating new inspect poller thread...");
				this._inspectPollingThread = new InspectPollingThread(this, this._inspectPollingInterval);
				
				LOGGER.Debug("EngineClient.StartInspectPollingThread() - starting poller...");
				this._inspectPollingThread.Start();
				
				LOGGER.Debug("EngineClient.StartInspectPollingThread() - this: " + 
					GetHashCode() + ", leaving synchronized block ...");
			}
		}
		
		/**
		 * Method to stop the inspect polling thread.
		 */
		public virtual void StopInspectPollingThread() {
			AlmevexThread toStop = null;
			
			LOGGER.Debug("EngineClient.StopInspectPollingThread() - this: " + 
				GetHashCode() + ", waiting for synchronized lock ...");
			lock(this.fieldsLock) {
				if(null == this._inspectPollingThread) return;
				LOGGER.Debug("EngineClient.StopInspectPollingThread() - this: " + 
					GetHashCode() + ", in synchronized block ...");
				
				LOGGER.Debug("EngineClient.StopInspectPollingThread() - stopping poller...");
				this._inspectPollingThread.Cancel();
				toStop = this._inspectPollingThread;
				this._inspectPollingThread = null;
				
				LOGGER.Debug("EngineClient.StopInspectPollingThread() - this: " + 
					GetHashCode() + ", leaving synchronized block ...");
			}
			// The thread is handed to the join manager outside fieldsLock.
			threadJoinManager.RegisterThread(!this._shuttingDown, toStop);
		}
		
		/**
		 * Method to attach this engine as a consumer of events being injected
		 * into a source engine.
		 */
		public virtual void AttachAsConsumerOfEngine(IMessagingClient sourceEngine, String[] channels) {
			AssertNotOnDeliveryThread();
		
			Api.EngineInit(this.ProcessName, true);

			if(LOGGER.DebugEnabled()) LOGGER.Debug("EngineClient.AttachAsConsumerOfEngine()");

			String errorMessage;
			
			if(null == sourceEngine) {
				errorMessage = "eventSource cannot be null.";
				LOGGER.Warn("EngineClient.AttachAsConsumerOfEngine() - " + errorMessage);
				throw new EngineException(errorMessage);
			}
			
			if(null == channels) {
				errorMessage = "channels parameter must be non-null.";
				LOGGER.Warn("EngineClient.AttachAsConsumerOfEngine() - " + errorMessage);
				throw new EngineException(errorMessage);
			}
			
			checkArrayForNullElements(channels);
			
			LOGGER.Debug("EngineClient.AttachAsConsumerOfEngine(): connecting to this engine...");
			EngineManagement eMgr = this.GetEngineManagement();
			
			LOGGER.Debug("EngineClient.AttachAsConsumerOfEngine(): connecting to source engine...");
			// The cast means the source must be this class; any other IMessagingClient throws
			// InvalidCastException.
			EngineClient sourceClient = (EngineClient) sourceEngine;
			EngineManagement sourceEofMgr = null;
			try {
				try {
					// The source client connects if it has no connection.
					sourceEofMgr = sourceClient.GetEngineManagement();
				}catch(EngineException ee) {
					throw new EngineException("EngineClient.AttachAsConsumerOfEngine() - failed to connect to source engine: " + ee.Message, ee);
				}
				
				try {
					LOGGER.Debug("EngineClient.AttachAsConsumerOfEngine(): attaching to source engine...");
					eMgr.AttachAsEventConsumerTo(sourceEofMgr, channels);
					LOGGER.Debug("EngineClient.AttachAsConsumerOfEngine(): done attaching to source engine.");
				} finally {
					// Each connection is released by the client that handed it out, the source
					// first.
					sourceClient.ReleaseEngineManagement(sourceEofMgr);
				}
			} finally {
				ReleaseEngineManagement(eMgr);
			}
		}

		/**
		 * Method to attach this engine as a consumer of events being 
		 * injected into a source engine.
		 */
		public virtual void AttachAsConsumerOfEngine(string sourceHost, int sourcePort, 
				string[] channels) 
		{
			AttachAsConsumerOfEngine(sourceHost, sourcePort, channels, true, false);
		}

		public virtual void AttachAsConsumerOfEngine(string sourceHost, 
				int sourcePort, string[] channels, bool persistent) 
		{
			AttachAsConsumerOfEngine(sourceHost, sourcePort, channels, persistent, false);
		}

		public virtual void AttachAsConsumerOfEngine(string sourceHost, 
				int sourcePort, string[] channels, bool persistent, bool disconnectSlow) 
		{
			AttachAsConsumerOfEngine(sourceHost, sourcePort, 
				channels, persistent, disconnectSlow, EngineManagement.ConnectMode.CONNECT_LEGACY);
		}

		public virtual void AttachAsConsumerOfEngine(string sourceHost,
				int sourcePort, string[] channels, bool persistent, bool disconnectSlow,
				EngineManagement.ConnectMode mode) 
		{
			AssertNotOnDeliveryThread();
			LOGGER.Debug("EngineClient.AttachAsConsumerOfEngine()");

			Api.EngineInit(this.ProcessName, true);

			String errorMessage;
			
			if(null == channels) {
				errorMessage = "channels parameter must be non-null.";
				LOGGER.Warn("EngineClient.AttachAsConsumerOfEngine() - " + errorMessage);
				throw new EngineException(errorMessage);
			}
			
			checkArrayForNullElements(channels);

			LOGGER.Debug("EngineClient.AttachAsConsumerOfEngine(): connecting to this engine...");
			EngineManagement eMgr = this.GetEngineManagement();
			
			try {
				LOGGER.Debug("EngineClient.AttachAsConsumerOfEngine(): attaching from source engine...");
				eMgr.AttachAsEventConsumerTo(sourceHost, sourcePort, channels, disconnectSlow, mode);
				LOGGER.Debug("EngineClient.attachOrDetachAsEventConsumer(): done attaching to source engine.");
			} finally {
				ReleaseEngineManagement(eMgr);
			}
		}
		
		/**
		 * Method to detach this engine as a consumer of events being injected
		 * into a source engine.
		 */
		public virtual void DetachAsConsumerOfEngine(IMessagingClient sourceEngine, String[] channels) {
			AssertNotOnDeliveryThread();
		
			if(LOGGER.DebugEnabled()) LOGGER.Debug("EngineClient.DetachAsConsumerOfEngine()");

			String errorMessage;
			
			if(null == sourceEngine) {
				errorMessage = "eventSource cannot be null.";
				LOGGER.Warn("EngineClient.DetachAsConsumerOfEngine() - " + errorMessage);
				throw new EngineException(errorMessage);
			}
			
			if(null == channels) {
				errorMessage = "channels parameter must be non-null.";
				LOGGER.Warn("EngineClient.DetachAsConsumerOfEngine() - " + errorMessage);
				throw new EngineException(errorMessage);
			}
			
			checkArrayForNullElements(channels);
			
			if(LOGGER.DebugEnabled()) LOGGER.Debug("EngineClient.DetachAsConsumerOfEngine(): connecting to this engine...");
			EngineManagement eMgr = this.GetEngineManagement();
			
			if(LOGGER.DebugEnabled()) LOGGER.Debug("EngineClient.DetachAsConsumerOfEngine(): connecting to source engine...");
			EngineClient sourceClient = (EngineClient) sourceEngine;
			EngineManagement sourceEofMgr = null;
			try {
				try {
					sourceEofMgr = sourceClient.GetEngineManagement();
				}catch(EngineException ee) {
					throw new EngineException("EngineClient.DetachAsConsumerOfEngine() - failed to connect to source engine: " + ee.Message, ee);
				}
				try {
					if(LOGGER.DebugEnabled()) LOGGER.Debug("EngineClient.DetachAsConsumerOfEngine(): detaching from source engine...");
					eMgr.DetachAsEventConsumerFrom(sourceEofMgr, channels);
					if(LOGGER.DebugEnabled()) LOGGER.Debug("EngineClient.DetachAsConsumerOfEngine(): detaching from source engine.");
				} finally {
					sourceClient.ReleaseEngineManagement(sourceEofMgr);
				}
			} finally {
				ReleaseEngineManagement(eMgr);
			}
		}

		/**
		 * Method to send events to self, i.e. become a receiver for our own event stream
		 *
		 * @param connections an array of "connection strings" indicating
		 * ways that the engine might be addressed.
		 */
		public virtual void SetReceiverConnections(params EngineConnection[] connections) {
			LOGGER.Debug("EngineClient.SetReceiverConnections()");

			AssertNotOnDeliveryThread();

			LOGGER.Debug("EngineClient.SetReceiverConnections(): connecting to this engine...");
			EngineManagement eMgr = this.GetEngineManagement();
			
			try {
				eMgr.SetReceiverConnections(connections);
			} finally {
				ReleaseEngineManagement(eMgr);
			}
		}

		/**
		 * Method to return the way that we're sending events to other receivers.
		 *
		 * @return the receiver connections.
		 */
		public virtual EngineConnection[] GetReceiverConnections() {
			LOGGER.Debug("EngineClient.GetReceiverConnections()");

			AssertNotOnDeliveryThread();
			
			LOGGER.Debug("EngineClient.GetReceiverConnections(): connecting to this engine...");
			EngineManagement eMgr = this.GetEngineManagement();
			
			EngineConnection[] ret;
			
			try {
				ret = eMgr.GetReceiverConnections();
			} finally {
				ReleaseEngineManagement(eMgr);
			}
			
			return ret;
		}

		/**
		 * Method to detach this engine as a consumer of events being 
		 * injected into a source engine.
		 */
		public virtual void DetachAsConsumerOfEngine(string sourceHost, 
					int sourcePort, string[] channels) 
		{
			DetachAsConsumerOfEngine(sourceHost, sourcePort, channels, true);
		}
		
		public virtual void DetachAsConsumerOfEngine(string sourceHost, 
					int sourcePort, string[] channels, bool persistent) 
		{
			DetachAsConsumerOfEngine(sourceHost, sourcePort, channels, persistent,
				EngineManagement.ConnectMode.CONNECT_LEGACY);
		}

		public virtual void DetachAsConsumerOfEngine(string sourceHost, 
					int sourcePort, string[] channels, bool persistent,
					EngineManagement.ConnectMode mode) 
		{
			AssertNotOnDeliveryThread();
			
			LOGGER.Debug("EngineClient.DetachAsConsumerOfEngine()");

			String errorMessage;
			
			if(null == channels) {
				errorMessage = "channels parameter must be non-null.";
				LOGGER.Warn("EngineClient.DetachAsConsumerOfEngine() - " + errorMessage);
				throw new EngineException(errorMessage);
			}
			
			checkArrayForNullElements(channels);
			LOGGER.Debug("EngineClient.DetachAsConsumerOfEngine(): connecting to source engine...");

			EngineManagement eMgr = this.GetEngineManagement();
			try {
				LOGGER.Debug("EngineClient.DetachAsConsumerOfEngine(): detaching from source engine...");
				eMgr.DetachAsEventConsumerFrom(sourceHost, sourcePort, channels, mode);
				LOGGER.Debug("EngineClient.DetachAsConsumerOfEngine(): detaching from source engine.");
			} finally {
				ReleaseEngineManagement(eMgr);
			}
		}

		/**
		 * Set the inspected <code>EngineInfo</code> object on behalf of our
		 * polling thread.  We'll use this to track changes in the engine externally
		 * and possibly synchronUIze our own state bean, e.g. before re-connections.
		 * 
		 * @param newEngineInfo the value of the inspected <code>EngineInfo</code> object. 
		 * Can be null if the call fails.
		 */
		protected virtual void SetEngineInfo(EngineInfo newEngineInfo) {
			EngineInfo oldEngineInfo;
			
			lock(this.connectLock) {
				oldEngineInfo = _engineInfo;
				// Fires even when the value is the same. Sync listeners run while connectLock is
				// held.
				_engineInfo = newEngineInfo;
			
				fireEngineClientPropertyChangeListener("engineInfo", oldEngineInfo, newEngineInfo);
			}
		}
		
		/**
		 * Getter method for the contents of an <code>EngineInfo</code> object. 
		 * Contains the last inspected info from the engine.  Basically what
		 * you get back from the <code>inspectEngine()</code> method.
		 * 
		 * @return the value of the <code>EngineInfo</code> object. 
		 * Can be null if the client hasn't successfully got
		 * some inspection information from the engine.
		 */
		public virtual EngineInfo GetEngineInfo() {
			lock(this.connectLock) {
				return _engineInfo;
			}
		}
		
		/**
		 * Method to start the status polling thread.
		 */
		public virtual void StartStatusPollingThread() {
			PingServer();
			
			LOGGER.Debug("EngineClient.StartStatusPollingThread() - this: " + 
				GetHashCode() + ", waiting for synchronized lock ...");
			lock(this.fieldsLock) {
				LOGGER.Debug("EngineClient.StartStatusPollingThread() - this: " + 
					GetHashCode() + ", in synchronized block ...");

				if(null != this._statusPollingThread) return;
				LOGGER.Debug("EngineClient.StartStatusPollingThread() - creating new status poller thread...");
				this._statusPollingThread = new StatusPollingThread(this, this._statusPollingInterval);
				
				LOGGER.Debug("EngineClient.StartStatusPollingThread() - starting poller...");
				this._statusPollingThread.Start();
				
				LOGGER.Debug("EngineClient.StartStatusPollingThread() - this: " + 
					GetHashCode() + ", leaving synchronized block ...");
			}
		}
		
		/**
		 * Method to stop the status polling thread.
		 */
		public virtual void StopStatusPollingThread() {
			AlmevexThread toStop = null;

			LOGGER.Debug("EngineClient.StopStatusPollingThread() - this: " + 
				GetHashCode() + ", waiting for synchronized lock ...");
			lock(this.fieldsLock) {
				LOGGER.Debug("EngineClient.StopStatusPollingThread() - this: " + 
					GetHashCode() + ", in synchronized block ...");
				if(null == this._statusPollingThread) return;
				
				LOGGER.Debug("EngineClient.StopStatusPollingThread() - stopping poller...");
				this._statusPollingThread.Cancel();
				toStop = this._statusPollingThread;
				this._statusPollingThread = null;
				
				LOGGER.Debug("EngineClient.StopStatusPollingThread() - this: " + 
					GetHashCode() + ", leaving synchronized block ...");
			}
			threadJoinManager.RegisterThread(!this._shuttingDown, toStop);
		}
		
		/**
		 * Protected method that allows the status polling thread to update the
		 * status (health) of the engine.
		 * 
		 * @param newStatus the newly fetched engine status
		 */
		protected virtual void SetStatus(EngineStatus newStatus) {
			EngineStatus oldStatus;
			
			lock(this.connectLock) {
				oldStatus = _status;
				_status = newStatus;
			
				fireEngineClientPropertyChangeListener("status", oldStatus, newStatus);
			}
		}
		
		/**
		 * Getter method for engine status. Will be updated periodically by the
		 * status polling thread.
		 * 
		 * @return the last EngineStatus from the status polling thread. Can be null
		 * if the client hasn't got status yet.
		 */
		public virtual EngineStatus Status {
			get {
				lock(this.connectLock) {
					return _status;
				}
			}
		}
		
		/** Protected setter method for isConnected property. */
		protected void SetIsConnected(bool newConnectedValue, bool validConnection) {
			lock(this.connectLock) {
				if(LOGGER.DebugEnabled()) LOGGER.Debug("EngineClient.SetIsConnected() - currentValue: " + IsConnected + ", newValue: " + newConnectedValue + ", validConnection: " + validConnection);
			
				// No change, or shutdown, means nothing happens. Consumers reconnect before the
				// flag goes true and disconnect before it goes false; validConnection false lets
				// them skip the supplier's Disconnect.
				if(newConnectedValue == IsConnected || _shuttingDown) return;
				
				if(newConnectedValue) {
					ReconnectAllConsumers();
				} else {
					try {
						DisconnectDestroyRemoveAllConsumers(false, validConnection);
					} catch(EngineException ee) {
						LOGGER.WarnWithDebugStackTrace("EngineClient.SetIsConnected - failed to cleanly disconnect one or more consumers: ", ee);
					}
				}
				
				_beanConnected = newConnectedValue;
				
				LOGGER.Debug("EngineClient.SetIsConnected(boolean, boolean) - new value for IsConnected property is " + _beanConnected);
				// The old value is the negation, because the early return guarantees a change.
				fireEngineClientPropertyChangeListener("connected", !newConnectedValue, newConnectedValue);
				CheckAllConsumersConnected();
				LOGGER.Debug("EngineClient.SetIsConnected() done.");
			}
		}

		/**
		 * Utility method used to compare 2 object arrays for equality.
		 */
		private static bool EqualArrays(object[] a, object[] a2) {
			// Element-wise Equals, and order matters. The same reference or two nulls are equal.
			// Example: ["a","b"] equals ["a","b"] but not ["b","a"].
			if(a == a2)
				return true;
			if(a == null || a2 == null)
				return false;
	
			int length = a.Length;
			if(a2.Length != length)
				return false;
	
			for(int i=0; i<length; i++) {
				object o1 = a[i];
				object o2 = a2[i];
				if(!((o1==null ? o2==null : o1.Equals(o2))))
					return false;
			}
	
			return true;
		}

		/**
		 * Warns, or throws if so configured, when called from a thread that is
		 * currently delivering events to a synchronous consumer.
		 */
		protected void AssertNotOnDeliveryThread() {
			bool delivering = false;
			bool isDelivering;
			// Only a thread inside a synchronous consumer's delivery is flagged. If the
			// environment variable exists at all, the call throws; otherwise it warns and goes on.
			lock(threadIsDeliveringEvents) {
				delivering = threadIsDeliveringEvents.TryGetValue(Thread.CurrentThread.ManagedThreadId, out isDelivering) && isDelivering;
			}
			if(delivering) {
				if(ALMEVEX_ENGINECLIENT_THROWONREENTRY) {
					throw new InvalidOperationException("Cannot call engine client methods while receiving an event from the client - use an async consumer");
				}
				LOGGER.Warn("Cannot call engine client methods while receiving an event from the client - use an async consumer");
			}
		}
		
		#endregion

		#region Async task support

		/**
		 * Placeholder struct for submitting tasks to the asynch notification queue
		 */
		private struct PropertyChangeWrapper {
			internal readonly PropertyChangeSupport support;
			internal readonly PropertyChangedEventArgs args;
			internal PropertyChangeWrapper(PropertyChangeSupport support, PropertyChangedEventArgs args) {
				this.support = support;
				this.args = args;
			}
		}

		/**
		 * Queues a task on the async notification thread, starting a new thread if none is active.
		 */
		protected void submitToAsyncQueue<T>(Action<T> task, T param) {
			lock(this.fieldsLock) {
				// A new executor thread starts when none is active, at first use or after
				// Disconnect cancelled the old one. Joining the old thread is queued on the new
				// one, so the caller does not block.
				if(!asyncNotificationThreadIsActive) {
					ExecutorThread oldThread = asyncNotificationThread;
					asyncNotificationThread = new ExecutorThread(ToString() + ".AsyncNotificationThread_" + Interlocked.Increment(ref asyncNotificationThreadInstance)).StartThread();
					if(oldThread != null) asyncNotificationThread.QueueUserWorkItem<ExecutorThread>(joinOldNotificationThread, oldThread);
					asyncNotificationThreadIsActive = true;
				}
				asyncNotificationThread.QueueUserWorkItem<T>(task, param);
			}
		}

		private void joinOldNotificationThread(ExecutorThread oldThread) {
			oldThread.Join();
		}

		private void flushListenersCallback(ManualResetEvent e) {
			e.Set();
		}

		/**
		 * Blocks until all notifications queued so far have been delivered to async listeners.
		 */
		public void FlushListeners() {
			LOGGER.Debug("EngineClient.flushListeners");
			ManualResetEvent done = new ManualResetEvent(false);
			// Even with no listeners, this may start a notification thread to carry the marker
			// task.
			submitToAsyncQueue<ManualResetEvent>(flushListenersCallback, done);
			done.WaitOne();
			LOGGER.Debug("EngineClient.flushListeners done");
		}

		private void fireEngineClientPropertyChangeListener(string propertyName, object oldValue, object newValue) {
			firePropertyChangeListener(clientPropertyChangeSync, clientPropertyChangeAsync, propertyName, oldValue, newValue);
		}

		private void firePropertyChangeListener(PropertyChangeSupport syncSupport, PropertyChangeSupport asyncSupport, string propertyName, object oldValue, object newValue) {
			PropertyChangedEventArgs args = new PropertyChangedEventArgs(propertyName, oldValue, newValue);
			// Async listeners get a queued copy only when some exist for that name and shutdown
			// has not begun. Sync listeners run right after on the calling thread, so the two
			// kinds are not ordered against each other.
			if(!_shuttingDown && asyncSupport.HasListeners(propertyName)) submitToAsyncQueue<PropertyChangeWrapper>(doFirePropertyChangeListener, new PropertyChangeWrapper(asyncSupport, args));
			doFirePropertyChangeListener(new PropertyChangeWrapper(syncSupport, args));
		}

		private void doFirePropertyChangeListener(PropertyChangeWrapper wrapper) {
			// Shutdown suppresses every notification, queued ones included. A listener's exception
			// is logged and does not reach the code that changed the property.
			if(_shuttingDown) return;
			try {
				wrapper.support.FireChange(wrapper.args);
			} catch(Exception e) {
				LOGGER.Error("EngineClient failed while notifying " + wrapper.args.PropertyName + " property change listeners: ", e);
			}
		}
		
		#endregion
		
		#region Consumer Management

		/**
		 * Creates a uniquely named consumer for events matching the specified 
		 * channel set, and creates an async consumer for it.
		 * <p>
		 * If a consumer already exists with the same name, this method will return
		 * that instance.
		 * <p>
		 */
		public IConsumerOperations AddConsumer(string uniqueName, string[] channels) {
			// The ALMEVEX_USEASYNC_CONSUMER environment variable makes default consumers async
			// whenever it exists, whatever its value.
			return this.AddConsumer(uniqueName, channels, this._disconnectSlowReceiver,
				(null != System.Environment.GetEnvironmentVariable("ALMEVEX_USEASYNC_CONSUMER")));
		}

		/** {@link IEngineClient#addAsyncConsumer(String, String[])} */
		public IConsumerOperations AddAsyncConsumer(string uniqueName, string[] channels) {
			return this.AddConsumer(uniqueName, channels, this._disconnectSlowReceiver, true);
		}

		/**
		 * Creates a uniquely named consumer for events matching the specified 
		 * channel set.
		 * <p>
		 * If a consumer already exists with the same name, this method will return
		 * that instance.
		 * <p>
		 */
		[Obsolete("This method is deprecated - instead use AddConsumer(string, string[])")]
		public IConsumerOperations AddConsumer(string uniqueName, string[] channels, 
					bool disconnectSlow) 
		{
			return this.AddConsumer(uniqueName, channels, disconnectSlow,
				(null != System.Environment.GetEnvironmentVariable("ALMEVEX_USEASYNC_CONSUMER")));
		}

		/**
		 * Creates a uniquely named consumer for events matching the specified 
		 * channel set, that will process messages synchronously or asynchronously
		 * depending on the value of the async parameter.
		 * <p>
		 * If a consumer already exists with the same name, this method will return
		 * that instance.
		 * <p>
		 */
		[Obsolete("This method is deprecated - instead use AddConsumer(string, string[]) or AddAsyncConsumer for asynchronous consumers")]
		public IConsumerOperations AddConsumer(string uniqueName, string[] channels, 
					bool disconnectSlow, bool async) 
		{
			AssertNotOnDeliveryThread();

			if(LOGGER.DebugEnabled()) LOGGER.Debug("EngineClient.AddConsumer() - uniqueName: \"" + uniqueName + "\"");

			string errorMessage;			
			if(null == uniqueName)
			{
				errorMessage = "uniqueName parameter must be non-null.";
				LOGGER.Warn("EngineClient.AddConsumer() - " + errorMessage);
				throw new EngineException(errorMessage);
			}

			lock(this.connectLock) {
				// A monitor-only client refuses every consumer, even before the channels are
				// checked.
				if(this._monitorOnly)
				{
					string msg = "Cannot connect receiver over a monitor-only Engine connection";
					LOGGER.Error("EngineClient.AddConsumer() - Failed to connect consumer with uniqueName: \"" + uniqueName + "\". Detail: " + msg);
					throw new EngineException(msg);
				}

				if(null == channels) {
					errorMessage = "channels parameter must be non-null.";
					LOGGER.Warn("EngineClient.AddConsumer() - " + errorMessage);
					throw new EngineException(errorMessage);
				}

				checkArrayForNullElements(channels);

				EngineClient.Consumer consumer = null;

#pragma warning disable 420	// "A reference to a volatile field will not be treated as volatile"
				lock(this.fieldsLock) {
					// A name already in the map is an EngineException; the existing consumer is
					// not returned.
					if(!_namedConsumerMap.ContainsKey(uniqueName))
					{
						consumer = new EngineClient.Consumer(this, uniqueName, channels, disconnectSlow, async);
						_namedConsumerMap[uniqueName] = consumer;

						LOGGER.Debug("EngineClient.AddConsumer() - new Consumer added. uniqueName: \"" + uniqueName + "\".");
					}
					else
					{
						errorMessage = "A consumer already exists with the requested uniqueName: \"" + uniqueName + "\".";
						LOGGER.Warn("EngineClient.AddConsumer() - " + errorMessage);
						throw new EngineException(errorMessage);
					}
				}
#pragma warning restore 420
	
				if(null != consumer) {
					try {
						// Without a connection the consumer stays registered and is connected
						// later by ReconnectAllConsumers.
						if(IsEngineManagementConnected)
						{
							try {
								LOGGER.Debug("EngineClient.AddConsumer() - connecting consumer with uniqueName: \"" + uniqueName + "\".");
								consumer.ConnectConsumer();
							} catch(EngineException ee) {
								LOGGER.Warn("EngineClient.AddConsumer() - Failed to connect consumer with uniqueName: \"" + uniqueName + "\". Exception will be rethrown after ActionFailed(). Detail: " + ee.Message);
								this.ActionFailed();
								if(LOGGER.DebugEnabled()) LOGGER.Debug("EngineClient.AddConsumer() - Rethrowing the EngineException.");
								throw;
							}
						}
					}
					finally {
						// The consumer enters the active map even when its connect failed, if it
						// is still the one registered under that name. A failed consumer then
						// makes allConsumersConnected false.
						lock(this.fieldsLock) { //in case of exception

							EngineClient.Consumer lookupConsumer = null;
							if(_namedConsumerMap.TryGetValue(uniqueName, out lookupConsumer))
							{
								if(lookupConsumer == consumer)
									_activeNamedConsumerMap.Add(uniqueName, consumer);
							}
						}
	
						CheckAllConsumersConnected();
					}
				}
				return consumer;
			}
		}
		
		/**
		 * Looks up a consumer by its uniqueName.
		 */
		public virtual IConsumerOperations GetConsumer(string uniqueName) {
			if(LOGGER.DebugEnabled()) {
				LOGGER.Debug("EngineClient.GetConsumer() - uniqueName: \"" + uniqueName + "\"");
			}

			if(null == uniqueName)
			{
				LOGGER.Warn("EngineClient.GetConsumer() - uniqueName parameter must be non-null. Returning null.");
				return null;
			}
			
			lock(this.fieldsLock) {
				if(!_namedConsumerMap.ContainsKey(uniqueName)) return null;
				return _namedConsumerMap[uniqueName];
			}
		}
		
		/**
		 * Looks up all consumers.
		 */
		public virtual IConsumerOperations[] GetAllConsumers() {
			if(LOGGER.DebugEnabled()) LOGGER.Debug("EngineClient.AllConsumers");
			
			lock(this.fieldsLock) {
				// Copied so callers can iterate without holding fieldsLock.
				return new List<EngineClient.Consumer>(_namedConsumerMap.Values).ToArray();
			}
		}
		
		/** 
		 * Method used to tell if the consumers are all connected.
		 * <p>
		 * This is a read-only bean property.
		 */
		public virtual bool AllConsumersConnected {
			get {
				return _allConsumersConnected;
			}
		}
		
		/*
		 * Protected method used to tell if the consumers are all connected.  This
		 * is a read-only bean property, and fires events as necessary.
		 */
		protected virtual bool CheckAllConsumersConnected() {
			// False whenever the client is not connected. A connected client with no active
			// consumers gives true.
			bool allIsConnected = IsConnected;
			if(LOGGER.DebugEnabled()) LOGGER.Debug("EngineClient.CheckAllConsumersConnected()");
			if(allIsConnected) {
				lock(this.fieldsLock) {
					/** First, check whether all named consumers are connected */
					foreach(IConsumerOperations ncons in _activeNamedConsumerMap.Values) {
						if(!ncons.ConsumerConnected) {
							allIsConnected = false;
							break;
						}
					}
				}
			}

			bool oldAllConsumersConnected = _allConsumersConnected;
			_allConsumersConnected = allIsConnected;
			// Fires only on a change, and not during shutdown.
			if(oldAllConsumersConnected != allIsConnected && !_shuttingDown) {
				LOGGER.Debug("EngineClient.CheckAllConsumersConnected() - value has changed. Firing PropertyChangeEvent and then returning new value: " + allIsConnected);
				fireEngineClientPropertyChangeListener("allConsumersConnected", oldAllConsumersConnected, _allConsumersConnected);
			}
			
			return allIsConnected;
		}

		/**
		 * Removes the consumer matching the specified uniqueName 
		 * from the connection.
		 * @param uniqueName the uniqueName of the EngineClient consumer to remove
		 */
		public virtual void RemoveConsumer(String uniqueName) {
			AssertNotOnDeliveryThread();

			LOGGER.Debug("EngineClient.RemoveConsumer() - uniqueName: \"" + uniqueName + "\"");
			
			if(null == uniqueName)
			{
				LOGGER.Warn("EngineClient.RemoveConsumer() - uniqueName parameter must be non-null. No action.");
				return;
			}
			
			EngineClient.Consumer consumer = null;
			// Removed from both maps first, so lookups miss it even if the disconnect fails.
			// Destroy runs in every case.
			lock(this.fieldsLock) {
				if(_namedConsumerMap.ContainsKey(uniqueName))
				{
					consumer = _namedConsumerMap[uniqueName];
					_namedConsumerMap.Remove(uniqueName);
					if(_activeNamedConsumerMap.ContainsKey(uniqueName)) _activeNamedConsumerMap.Remove(uniqueName);
				}
			}
			
			if(consumer != null)
			{
				try {
					try {
						LOGGER.Debug("EngineClient.RemoveConsumer() - disconnecting consumer with uniqueName: \"" + uniqueName + "\"");
						consumer.DisconnectConsumer(true);
					} catch(EngineException ee) {
						string msg = "Failed to disconnect consumer with uniqueName: \"" + uniqueName + "\". Detail: " + ee.Message;
						LOGGER.Warn("EngineClient.RemoveConsumer() - " + msg);
						throw new EngineException(msg, ee);
					}
				}
				finally {
					consumer.Destroy();
				}
			}
		}
		
		/**
		 * Removes all consumers from the connection.
		 */
		public virtual void RemoveAllConsumers() {
			AssertNotOnDeliveryThread();
			
			if(LOGGER.DebugEnabled()) {
				LOGGER.Debug("EngineClient.RemoveAllConsumers()");
			}
			
			DisconnectDestroyRemoveAllConsumers(true, true);
		}
		
		/**
		 * Reconnects all consumers to the engine (engine initiated).
		 */
		protected void ReconnectAllConsumers() {
			LOGGER.Debug("EngineClient.ReconnectAllConsumers");
			lock(connectLock) {
				try {
					LOGGER.Debug("EngineClient.ReconnectAllConsumers() - requesting (re)connection of any individual event consumers");
					IConsumerOperations[] cons = GetAllConsumers();
					// The first consumer that fails ends this pass; the rest stay disconnected
					// until the next connect.
					foreach(IConsumerOperations c in cons) {
						((EngineClient.Consumer)c).ConnectConsumer();
					}
				} catch(EngineException ee) {
					LOGGER.WarnWithDebugStackTrace("Error connecting/reconnecting a consumer/receiver: ", ee);
				}
			}
		}

		/**
		 * Disconnects all consumers without removing them.  This is called whenever the
		 * main EngineClient connection object is disconnected.  If the contained method
		 * throws an exception, the <code>isConnected</code> property will be reset to false
		 * and all consumers will show <code>isConsumerConnected() == false</code>. 
		 */
		protected void DisconnectDestroyRemoveAllConsumers(bool destroyAndRemoveConsumers, bool validConnection) {
			AssertNotOnDeliveryThread();

			if (LOGGER.DebugEnabled()) {
				LOGGER.Debug("EngineClient.DisconnectDestroyRemoveAllConsumers(destroyAndRemoveConsumers="+destroyAndRemoveConsumers + ", validConnection=" +validConnection+")");
			}
			bool consumerDisconnectFailed = false;
			string exceptionMessages = "";

			bool debugEnabled = LOGGER.DebugEnabled();

			lock(connectLock) {
				// Every consumer is tried. Failures are gathered as "name: message" lines and
				// thrown together. A consumer whose disconnect throws is still destroyed when
				// asked, but it stays in the maps.
				IConsumerOperations[] cons = GetAllConsumers();
				foreach(IConsumerOperations c in cons) {
					EngineClient.Consumer cs = (EngineClient.Consumer)c;
					String name = cs.Name;
					try {
						if(debugEnabled) LOGGER.Debug("EngineClient.DisconnectDestroyRemoveAllConsumers() - DISCONNECTING consumer with uniqueName: \"" + name + "\", consumer.ConsumerConnected=" + cs.ConsumerConnected);
						cs.DisconnectConsumer(validConnection);

						if (destroyAndRemoveConsumers) {
							lock(fieldsLock) {
								_namedConsumerMap.Remove(name);
								_activeNamedConsumerMap.Remove(name);
							}
						}
					} catch(EngineException ee) {
						LOGGER.WarnWithDebugStackTrace("EngineClient.DisconnectDestroyRemoveAllConsumers() - Failed to disconnect individual consumer with uniqueName: \"" + name + "\"): ", ee);
						consumerDisconnectFailed = true;
						exceptionMessages += name + ": " + ee.Message + "\n";
					} finally {
						if (destroyAndRemoveConsumers) {
							if(debugEnabled) LOGGER.Debug("EngineClient.DisconnectDestroyRemoveAllConsumers() - DESTROYING consumer with uniqueName: \"" + name + "\"");
							cs.Destroy();
						}
					}
				}
				if(consumerDisconnectFailed) {
					throw new EngineException("Problem with disconnecting consumers: " + exceptionMessages);
				}
				if(debugEnabled && destroyAndRemoveConsumers) {
					LOGGER.Debug("EngineClient.DisconnectDestroyRemoveAllConsumers() - REMOVING all consumers.");
				}
			}
		}
		#endregion
		
		#region Listeners

		public void AddPropertyChangeListener(PropertyChangedEventHandler listener) {
			// The plain methods register async listeners, which run on the notification thread;
			// the Sync variants run on the changing thread.
			this.clientPropertyChangeAsync.AddPropertyChangeListener(listener);
		}
		
		public void RemovePropertyChangeListener(PropertyChangedEventHandler listener) {
			this.clientPropertyChangeAsync.RemovePropertyChangeListener(listener);
		}
		
		public void AddPropertyChangeListener(string propertyName, PropertyChangedEventHandler listener) {
			this.clientPropertyChangeAsync.AddPropertyChangeListener(propertyName, listener);
		}
		
		public void RemovePropertyChangeListener(string propertyName, PropertyChangedEventHandler listener) {
			this.clientPropertyChangeAsync.RemovePropertyChangeListener(propertyName, listener);
		}
		
		public void AddPropertyChangeListenerSync(PropertyChangedEventHandler listener) {
			this.clientPropertyChangeSync.AddPropertyChangeListener(listener);
		}
		
		public void RemovePropertyChangeListenerSync(PropertyChangedEventHandler listener) {
			this.clientPropertyChangeSync.RemovePropertyChangeListener(listener);
		}
		
		public void AddPropertyChangeListenerSync(string propertyName, PropertyChangedEventHandler listener) {
			this.clientPropertyChangeSync.AddPropertyChangeListener(propertyName, listener);
		}
		
		public void RemovePropertyChangeListenerSync(string propertyName, PropertyChangedEventHandler listener) {
			this.clientPropertyChangeSync.RemovePropertyChangeListener(propertyName, listener);
		}
		
		public bool IsDisconnectIfSlowReceiver() {
			return _disconnectSlowReceiver;
		}
		#endregion

		#region Reconnection Polling Thread Support

		/** Allow other code to reconnect to the correlator by force */
		private void Reconnect() {
			LOGGER.Debug("EngineClient.Reconnect() - connecting to engine...");
			
			// From PingServer or the polling thread, connectLock is not held here, so the network
			// connect runs unlocked and only the swap below is locked. From Connect it all runs
			// under connectLock.
			if(this.disposed) throw new InvalidOperationException("Cannot use EngineClient after it has been disposed");
			// A refusal by the policy is an EngineException; the polling thread logs it and
			// retries after its interval.
			if(!this.canReconnectNow()) throw new EngineException("Reconnect policy forbids reconnection at this time (check setReconnectPeriod)");

			EngineManagement newEngineManagement;
			if(this._monitorOnly) {
				newEngineManagement = Api.ConnectToEngineMonitorOnly(this._host, (ushort)this._port, this.ProcessName);
			} else if(this._receiveOnly) {
				newEngineManagement = Api.ConnectToEngineReceiveOnly(this._host, (ushort)this._port, this.ProcessName);
			} else {
				newEngineManagement = Api.ConnectToEngine(this._host, (ushort)this._port, this._disconnectSlowReceiver, ProcessName);
			}
			if(LOGGER.DebugEnabled()) LOGGER.Debug("EngineClient.Reconnect() - finished connecting to engine " + newEngineManagement.GetHashCode());

			try {
				EngineManagement oldManagement = TryGetEngineManagement();
				
				lock(connectLock) {
					/** switch off client changes and isConnected events */
					SetIsConnected(false, true);

					// Order of the swap: consumers leave the old connection and "connected" false
					// fires first. The new object is installed, then the old one is closed, and
					// then consumers reconnect on the new one as "connected" true fires.
					_engineManagement = newEngineManagement;

					if (oldManagement != null) {
						if(LOGGER.DebugEnabled()) LOGGER.Debug("EngineClient.Reconnect() - calling disconnect on EngineManagement object " + oldManagement.GetHashCode());
						try {
							Api.DisconnectFromEngine(oldManagement);
						} catch(EngineException ee) {
							LOGGER.WarnWithDebugStackTrace("EngineClient.Reconnect() - EngineException while calling engineManagement.Disconnect(). IGNORED. Detail: ", ee);
						}
					}

					SetIsConnected(true, true);
					LOGGER.Debug("EngineClient.Reconnect() - Done.");
				}// end_synchronized
			} finally {
				// Does nothing unless another thread replaced the new connection before this
				// returns, in which case the new connection is closed here.
				ReleaseEngineManagement(newEngineManagement);
			}
		}

		/**
		 * Method to tell the bean to explicitly ping the engine now. It
		 * will try to connect if it cannot ping the engine, so this method will
		 * block until that connection operation completes and it can throw an
		 * exception if the connection attempt fails.
		 * @throws EngineConnectionException if the pings fails.
		 */
		public virtual void ConnectNow() {
			LOGGER.Debug("EngineClient.ConnectNow() - forcing connection attempt by calling pingServer()...");
			try {
				this.PingServer();
			} catch(EngineException) {
				LOGGER.Warn("EngineClient.ConnectNow() - Failed to connect. Re-throwing exception.");
				throw;
			}
			LOGGER.Debug("EngineClient.ConnectNow() - complete.  The bean should now be connected.");
		}
		
		/**
		 * Method to tell the bean to start trying to connect in the background (as opposed to in the connect thread)
		 */
		public void ConnectInBackground() {
			LOGGER.Debug("connectInBackground");
			lock(connectLock) {
				// Starts only the polling thread; the first connect happens on that thread.
				if(disposed) throw new InvalidOperationException("Cannot use EngineClient after it has been disposed");
				startConnectionPollingThread();
			}
		}
		
		/**
		 * Method to tell the bean to explicitly ping the engine now - with optional 
		 * host and port arguments that allow quick setting of the host/port properties in 
		 * one line.  The operation will also connect to the connection if required.
		 * @param host the value of the host property
		 * @param port the value of the port property
		 */
		public virtual void ConnectNow(string host, int port) {
			// Each setter reconnects a connected client on its own, so changing both can reconnect
			// twice before ConnectNow pings.
			this.Host = host;
			this.Port = port;
			this.ConnectNow();
		}

		/**
		 * Protected "implementation" method that stops the internal connectionPollingThread.
		 */
		protected Almevex.Util.AlmevexThread stopConnectionPollingThread() {
			lock(this.fieldsLock) {
				// Returns the cancelled thread for the caller to hand to the join manager, or null
				// when none runs.
				if(_connectionPollingThread==null) return null;
				LOGGER.Debug("EngineClient.stopConnectionPollingThread() - stopping connectionPollingThread...");
				_connectionPollingThread.Cancel();
				Almevex.Util.AlmevexThread toStop = _connectionPollingThread;
				_connectionPollingThread=null;
				return toStop;
			}
		}
        
        /**
		 * Protected "implementation" method that starts the internal connection polling thread.
		 */
		protected void startConnectionPollingThread() {
			lock(this.fieldsLock) {
				if(null != _connectionPollingThread) LOGGER.Debug("Not creating connection polling thread as one already exists: " + _connectionPollingThread.Name);
				else _connectionPollingThread = (ConnectionPollingThread)new ConnectionPollingThread(this).Start();
			}
		}
		
		/**
		 * Protected method to indicate to the class that an action it tried to
		 * undertake has failed.  The connectionPollingThread will wake from
		 * its sleep to poll for reconnection status.
		 */
		private void ActionFailed() {
			// With no polling thread, nothing wakes up and the failure is only logged by the
			// caller.
			lock(this.fieldsLock) {
			    if (null != _connectionPollingThread) {
					LOGGER.Debug("EngineClient.ActionFailed() - waking up connectionPollingThread...");
					_connectionPollingThread.WakeUpIfSleeping();
			    }
			}
			LOGGER.Debug("EngineClient.ActionFailed() - done.");
		}
		#endregion

		#region Shutdown Management
		protected virtual void InitShutdownHook() {
			lock(ShutdownHookHelper.ShutdownHookLock) {
				LOGGER.Debug("EngineClient.InitShutdownHook() - Adding shutdown hook...");
				// Removed before adding, so repeated connects never register the handler twice;
				// the delegates match on this instance and method.
				ShutdownHookHelper.ShutdownHook -= new ShutdownHookMethodEventHandler(runOnShutdown);
				ShutdownHookHelper.ShutdownHook += new ShutdownHookMethodEventHandler(runOnShutdown);
			}
		}
		
		/** Called to remove our shutdown hook when we disconnect */
		protected virtual void RemoveShutdownHook() {
			lock(ShutdownHookHelper.ShutdownHookLock) {
				LOGGER.Debug("EngineClient.RemoveShutdownHook() - Removing shutdown hook...");
				ShutdownHookHelper.ShutdownHook -= new ShutdownHookMethodEventHandler(runOnShutdown);
			}
		}
		
		/** Runs on shutdown of the program when we're registered to. */
		private void runOnShutdown(object sender, EventArgs e) {
			LOGGER.Debug("EngineClient.runOnShutdown() - Entered.");
			// Set before Dispose, so JoinAll is skipped and notifications stop.
			this._shuttingDown = true;
			this.Dispose();
			LOGGER.Debug("EngineClient.runOnShutdown() - Done.");
		}

		internal bool isShuttingDown() { return this._shuttingDown; }
		#endregion
		
		#region Connection Polling

		/**
		 * Private thread that polls the server once a second, or after being woken
		 * up.
		 * 
		 * Note that any thread that wants to connect to the engine should respect
		 * connectLock
		 */
		internal class ConnectionPollingThread : AlmevexThread {
			private EngineClient _enclosingInstance;

			public ConnectionPollingThread(EngineClient enclosingInstance) :
				base(enclosingInstance.ToString() + ".ConnectionPollingThread_" + Interlocked.Increment(ref enclosingInstance.connectionPollingThreadInstance)) {
				this._enclosingInstance = enclosingInstance;
			}
			
			#region Overrides
			protected override void Run() {
				// engineManagement holds the object whose last ping failed. If GetEngineManagement
				// returns that same object next round, Reconnect is tried instead of another ping.
				// Example: round one's ping fails, the object is marked and "connected" false
				// fires; round two gets the same object and reconnects; if the policy refuses, the
				// object stays marked and round three tries again.
				EngineManagement engineManagement = null;
				while(!IsCancellationRequested && !_enclosingInstance._shuttingDown) {
					try{
						// synchronously get engineManagement
						EngineManagement em = _enclosingInstance.GetEngineManagement();
						try{	// we have a connection object, check if we are connected
							LOGGER.Debug("EngineClient_ConnectionPollingThread.Run() - Pinging engine client object: " + em.GetHashCode());
							if(em!=engineManagement) em.Ping();
							else _enclosingInstance.Reconnect();
							
							// signal reconnected ok and isConnected = true
							engineManagement = null;
							lock(_enclosingInstance.connectLock) {
								// A cancelled poller never sets the client connected, so a poller
								// that Disconnect is stopping cannot flip the state back.
								if(!IsCancellationRequested) {
									_enclosingInstance.SetIsConnected(true, true);
								}
							}
						}catch(Exception e) {
							// isConnected = false and signal disconnected
							engineManagement = em;
							lock(_enclosingInstance.connectLock) {
								// Only the first failure while connected fires "connected" false;
								// later failures change nothing here.
								if(!IsCancellationRequested && _enclosingInstance.IsClientConnected) {
									LOGGER.WarnWithDebugStackTrace("EngineClient lost connection to engine: ", e);
									_enclosingInstance.SetIsConnected(false, false);
								}
							}
						}
					}catch(Exception e) {
						if(_enclosingInstance._shuttingDown || IsCancellationRequested) LOGGER.Debug("EngineClient_ConnectionPollingThread.Run() - Error while pinging: " + e);
						else LOGGER.WarnWithDebugStackTrace("EngineClient_ConnectionPollingThread.Run() - Error while pinging: ", e);
					}
					
					// sleep for _connectionPollingInterval, unless we're about to shutdown.
					if(_enclosingInstance._shuttingDown || IsCancellationRequested) return;

					// The interval is read every round, so a change applies from the next sleep.
					SleepUnlessCancelled(_enclosingInstance.ConnectionPollingInterval);
				}
				LOGGER.Debug("EngineClient_ConnectionPollingThread.Run() - this: " + 
					GetHashCode() + ", polling loop complete.");
			} // end run()
			#endregion
		} // end class PollingThread
		#endregion

		#region Objects to poll for engine info and status
		
		/**
		 * TimeoutReconnectPolicy is a policy that will prevent reconnection until
		 * the timeout expires. The decision is taken only on disconnection. 
		 *
		 * While the client is connected, it is allowed to reconnect as often as
		 * you want.
		 */
		private class TimeoutReconnectPolicy : IReconnectPolicy {
			// Time of the disconnection
			private long disconnectTime = 0;
			private readonly TimeHelper time = TimeHelper.GetInstance();
			private long reconnectPeriod = 0;
			public long ReconnectPeriod { set { Volatile.Write(ref reconnectPeriod, value); } }

			/// <summary>
			/// Registered through the plain method, so the handler runs on the notification thread
			/// slightly after the change. Deregister leaves it registered for the client's
			/// lifetime.
			/// </summary>
			public TimeoutReconnectPolicy(IEngineClient owner)
			{
				((IBaseClient)owner).AddPropertyChangeListener("allConsumersConnected", new PropertyChangedEventHandler(PropertyChange));
			}

			public bool CanConnectNow(IEngineClient client) {
				// all loads are atomic, don't need a lock here
				long period = Volatile.Read(ref reconnectPeriod), disconnectedAt = Volatile.Read(ref disconnectTime);
				if(EngineClient.LOGGER.DebugEnabled()) EngineClient.LOGGER.Debug("TimeoutReconnectPolicy: Deciding whether to allow connection: disconnectTime="+disconnectedAt+" reconnect period="+period+" difference="+(time.CurrentTimeMillis - disconnectedAt));
				
				// 0 means no change has been seen yet, so reconnecting is allowed.
				if(disconnectedAt==0 || period<=0 ) {
					return true;
				}
				
				// Strictly greater. Example: period 5000 and disconnect at 100000 allow a
				// reconnect only after 105000.
				return (time.CurrentTimeMillis - disconnectedAt) > period;
			}
			
			public virtual void PropertyChange(object sender, PropertyChangedEventArgs evt) { // watch for allConsumersConnected
				// With no period set, events are ignored. disconnectTime moves when consumers stop
				// being all connected, or on the first all-connected while still 0; later true
				// changes leave it.
				if(Volatile.Read(ref reconnectPeriod) > 0 && evt.PropertyName == "allConsumersConnected") {
					// Use allConsumersConnected as this tells us whether inbound channels are working
					bool allConnected = (bool)evt.NewValue;
					if(!allConnected || (allConnected && Volatile.Read(ref disconnectTime) == 0)) {
						if(EngineClient.LOGGER.DebugEnabled()) EngineClient.LOGGER.Debug("TimeoutReconnectPolicy: propertyChange: disconnectTime="+disconnectTime+" reconnect period="+reconnectPeriod+" difference="+(time.CurrentTimeMillis - disconnectTime));
						
						Volatile.Write(ref disconnectTime, time.CurrentTimeMillis);
					}
				}
			}

			public virtual void Deregister(IEngineClient client) { }
		} // end class TimeoutReconnectPolicy

		/**
		 * Private thread to poll for the engine info.
		 */
		protected class InspectPollingThread : AlmevexThread {
			
			private readonly EngineClient _enclosingInstance;
			private volatile int _interval = 0;
			
			public virtual int Interval {
				set { this._interval = value; }
			}

			public InspectPollingThread(EngineClient enclosingInstance, int pollingInterval) :
				base(enclosingInstance.ToString() + ".InspectPollingThread_" + Interlocked.Increment(ref enclosingInstance.inspectPollingThreadInstance)) {
				this._enclosingInstance = enclosingInstance;
				LOGGER.Debug("EngineClient$InspectPollingThread.<init> - this: {0}, EngineClient@{1}", GetHashCode(), enclosingInstance.GetHashCode());
				_interval = pollingInterval;
				IsBackground = false;
			}
			
			/**
			 * Main polling loop method.
			 */
			protected override void Run() {
				LOGGER.Debug("EngineClient$InspectPollingThread.Run() - this: {0}, polling loop now starting...", GetHashCode());

				EngineManagement em;

				while(!IsCancellationRequested) {
					try {
					// Protect this thing from anything
						lock(_enclosingInstance.connectLock) {
							em = _enclosingInstance.TryGetEngineManagement();
							try {
								if(_enclosingInstance.IsConnected) {
									if(em!=null) _enclosingInstance.SetEngineInfo(em.InspectEngine());
								}
								else {
									LOGGER.Debug("EngineClient$InspectPollingThread.Run() - no EngineManagement interface available.");
								}
							} finally {
								_enclosingInstance.ReleaseEngineManagement(em);
							}
						} // end synchronized
					} catch(Exception e) {
						// Errors after cancel, while disconnected, or from interruption are logged
						// only at debug level.
						if(!IsCancellationRequested && _enclosingInstance.IsConnected && !(e is ThreadInterruptedException))
							LOGGER.WarnWithDebugStackTrace("EngineClient$InspectPollingThread.Run() - Error while getting inspection info: ", e);
						else
							LOGGER.Debug("EngineClient$InspectPollingThread.Run() - Error while getting inspection info: ", e);
					}
					SleepUnlessCancelled(_interval);
				}
			} //end block method
		}  // end class InspectPollingThread
		
		/**
		 * Private thread to poll for the engine status.
		 */
		protected class StatusPollingThread : AlmevexThread {
			
			private readonly EngineClient _enclosingInstance;
			private volatile int _interval = 0;
			
			public virtual int Interval {
				set { _interval = value; }
			}

			public StatusPollingThread(EngineClient enclosingInstance, int pollingInterval) :
				base(enclosingInstance.ToString() + ".StatusPollingThread_" + Interlocked.Increment(ref enclosingInstance.statusPollingThreadInstance)) {
				this._enclosingInstance = enclosingInstance;
				LOGGER.Debug("EngineClient_StatusPollingThread.<init> - this: {0}, EngineClient@{1}", GetHashCode(), enclosingInstance.GetHashCode());
				_interval = pollingInterval;
				IsBackground = false;
			}
			
			/**
			 * Main polling loop method.
			 */
			protected override void Run() {
				LOGGER.Debug("EngineClient_StatusPollingThread.Run() - this: {0}, polling loop now starting...", GetHashCode());

				EngineManagement em;
				while(!IsCancellationRequested) {
					try {
					// Protect this thing from anything
						lock(_enclosingInstance.connectLock) {
							// Polls only while flagged connected, with connectLock held through
							// the remote call.
							if(_enclosingInstance.IsConnected) {
								em = _enclosingInstance.GetEngineManagement();
								if(em!=null) _enclosingInstance.SetStatus(em.GetStatus());
							}
							else {
								LOGGER.Debug("EngineClient$StatusPollingThread.Run() - no EngineManagement interface available.");
							}
						} // end synchronized
					} catch(Exception e) {
						if(!(e is ThreadInterruptedException)) LOGGER.WarnWithDebugStackTrace("EngineClient$StatusPollingThread.Run() - Error while getting status: ", e);
					}
					
					// sleep for _statusPollingInterval
					SleepUnlessCancelled(_interval);
				}
			} //end block method
		}  // end class StatusPollingThread
	#endregion
		
		#region Consumers bean

		/**
		 * Internal class for managing and tracking consumers, so that we can reconnect
		 * after reconnection etc.
		 */
		internal class Consumer : IConsumerOperations {
			
			#region private fields

			private readonly EngineClient client;
			private readonly object consumerLock;

			/* User Properties */
			/** The unique name of this consumer. */
			protected readonly string _name;

			/**
			 * The channels to which we should subscribe. Strictly speaking, can overwrite
			 * (this must be in a lock block) but most operations use equals(...) that're slow, 
			 * so we'll keep a separate reference that we can overwrite and use as needed: this also
			 * means no problems with listeners altering subscriptions on different threads etc.
			 * 
			 * Sloppy reference used for quick access.
			 */
			protected string[] _consumerChannels;
			protected ReadOnlyCollection<string> _consumerChannelsWrapper;
			
			/** Flag that says whether we should disconnect if we're a slow receiver */
			protected readonly bool _disconnectSlow;

			/** Flag that says whether we process async or not */
			protected readonly bool async;
			
			// note bean property used for displaying status: not really needed for anything else

			/** Lower level stuff: the supplier for this consumer and the flag for whether we're connected */
			protected EventSupplier _consumerEventSupplier;
			private ConsumerEventConsumer _internalConsumer;
			protected volatile bool _consumerConnected;	// part of bean property
						
			/** Provides event notification for property changes to this consumer - using sync updates. */
			protected readonly PropertyChangeSupport consumerPropertyChangeSync;

			/** Provides event notification for property changes to this consumer - using async updates. */
			protected readonly PropertyChangeSupport consumerPropertyChangeAsync;

			/** The event listeners attached to this consumer. */
			protected readonly List<IEventListener> _eventListeners = new List<IEventListener>();
			#endregion
			
			#region Constructor

			/** The object we use to ensure changes to the connection are correctly
			 * synchronized w.r.t. the Engine Client main connection and thread
			 * in the disconnect process. 
			 */ 
			private readonly object disconnectingNowLock = new object();

			public Consumer(EngineClient enclosingInstance, 
					string uniqueName, string[] channels, bool disconnectSlow, bool async)
			{
				// The lock is the consumer itself, so outside code locking a consumer contends
				// with this one.
				consumerLock = this;
				consumerPropertyChangeSync = new PropertyChangeSupport(this);
				consumerPropertyChangeAsync = new PropertyChangeSupport(this);
				client = enclosingInstance;
				
				if(EngineClient.LOGGER.DebugEnabled()) {
					EngineClient.LOGGER.Debug("EngineClient$Consumer.<init> - Constructing new instance. (uniqueName: \"" + uniqueName + "\")");
				}

				this._name = uniqueName;
				this._consumerChannels = channels;
				// Wraps the caller's array without copying; later changes to that array show
				// through Channels.
				this._consumerChannelsWrapper = new ReadOnlyCollection<string>(_consumerChannels);
				this._consumerEventSupplier = null;
				this._consumerConnected = false;
				this._disconnectSlow = disconnectSlow;
				this.async = async;
			}
			#endregion

			#region Properties
			
			/** Getter for inner uniqueName field for this consumer */
			public virtual string Name { get {
				return this._name;
			} }
			
			/** 
			 * Getter method for the channels in the event consumer
			 */
			public virtual ReadOnlyCollection<string> Channels {
				get {
					return this._consumerChannelsWrapper;
				} 
			}
			
			/**
			 * Setter method for channels to which the a consumer is attached.
			 * <p>
			 * This is a bound bean property and will trigger a callback to
			 * subscribe/unsubscribe from the appropriate engines. The operation will
			 * be asynchronous if the consumer is not running synchronously.
			 */
			public virtual void SetChannels(String[] newChannels) {
				if(null == newChannels) {
					throw new EngineException("newChannelsValue parameter must be non-null.");
				}
				checkArrayForNullElements(newChannels);
				
				lock(this.consumerLock) {
					// The same channels in the same order change nothing and fire nothing.
					if(!EngineClient.EqualArrays(this._consumerChannels, newChannels)) {
						if(EngineClient.LOGGER.DebugEnabled()) {
							EngineClient.LOGGER.Debug("EngineClient$Consumer.Channels - Changing the set of subscribed channels. (uniqueName: \"" + this._name + "\")");
						}

						String[] oldChannelsValue = this._consumerChannels;
						// Captured before the disconnect, so the consumer reconnects only when its
						// client had a connection.
						bool wasClientConnected = client.IsEngineManagementConnected;
						
						DisconnectConsumer(true); // we lose the supplier at this point but we can reuse the consumer - JIRA Almevex 4790
						
						this._consumerChannels = newChannels;
						_consumerChannelsWrapper = new ReadOnlyCollection<string>(_consumerChannels);

						if(wasClientConnected) 
							ConnectConsumer();
						
						client.firePropertyChangeListener(consumerPropertyChangeSync, consumerPropertyChangeAsync, "consumerChannels", oldChannelsValue, this._consumerChannels);
					}
				} // end synchronize
			}

			/** Get all the event listeners currently attached to a consumer */
			public virtual IEventListener[] GetEventListeners() {
				lock(this._eventListeners) {
					return this._eventListeners.ToArray();
				}
			}
			
			/** 
			 * Getter method to tell if the consumer connection to the engine is
			 * established.
			 * <p>
			 * This is a read-only bean property.
			 */
			public virtual bool ConsumerConnected {
				get {
					return this._consumerConnected;
				}
			}
			
			/** 
			 * Internal method to allow the main connection to alter the isConnected status
			 * of the consumer, and potentially send a PropertyChangeEvent
			 * @param newConsumerConnected the new consumer connected status
			 */
			protected virtual void SetConsumerConnected(bool newConsumerConnected) {
				lock(this.consumerLock) {
					if(this._consumerConnected != newConsumerConnected) {
						// Toggling equals assigning the new value here, because the values differ.
						this._consumerConnected = !_consumerConnected;
						if (EngineClient.LOGGER.DebugEnabled()) {
							EngineClient.LOGGER.Debug("EngineClient$Consumer.SetConsumerConnected() - (uniqueName: \"" + this._name + "\") new value is: " + this._consumerConnected);
						}
						client.firePropertyChangeListener(consumerPropertyChangeSync, consumerPropertyChangeAsync, "consumerConnected", !_consumerConnected, _consumerConnected);
						if (EngineClient.LOGGER.DebugEnabled()) {
							EngineClient.LOGGER.Debug("EngineClient setConsumerConnected: " + Name + ", new connected state: " + newConsumerConnected);
						}
						// Every change recomputes the client's allConsumersConnected.
						client.CheckAllConsumersConnected(); // Ensure engine client consumer status is accurate
					}
				} // end synchronize
			}

			/** Event listener for high performance (unpacked events) in proxy consumers */
			public event HandleEventCallback EventReceived {
				add {
					lock(this._eventListeners) {
						// Each add wraps the delegate in a new HandleEventCallbackImpl, and
						// removal passes a fresh wrapper, so it depends on that type's equality.
						this._eventListeners.Add( new HandleEventCallbackImpl( value ) );
					}
				}
				remove {
					lock(this._eventListeners) {
						this._eventListeners.Remove( new HandleEventCallbackImpl( value ) );
					}
				}
			}
			
			/** 
			 * Method used to add an event handler/listener - tell a consumer
			 * that it should pass events to the specified event listener.
			 * @param listener the event listener object to add - must be non-null.
			 * @throws ArgumentNullException if listener is null.
			 */
			public virtual void AddEventListener(IEventListener listener) {
				// Duplicates are kept, so a listener added twice receives each batch twice.
				if(null != listener) {
					lock(this._eventListeners) {
						this._eventListeners.Add(listener);
					}
				} else {
					throw new System.ArgumentNullException("listener","EngineClient$Consumer.AddEventListener() - The listener parameter must be non-null.");
				}
			}
			
			/** Method used to remove an event handler/listener - basically tell a
			 * consumer to stop passing events to the specified event listener. 
			 * @param listener the event listener object to add - must be non-null.
			 */
			public virtual void RemoveEventListener(IEventListener listener) {
				// Null is ignored, and only the first matching entry is removed.
				if(null != listener) {
					lock(this._eventListeners) {
						this._eventListeners.Remove(listener);
					}
				}
			}
			
			/** Method used to remove all event listeners for a consumer */
			public virtual void RemoveAllEventListeners() {
				lock(this._eventListeners) {
					this._eventListeners.Clear();
				}
			}
			
			public void AddPropertyChangeListener(PropertyChangedEventHandler listener) {
				this.consumerPropertyChangeAsync.AddPropertyChangeListener(listener);
			}
			
			public void RemovePropertyChangeListener(PropertyChangedEventHandler listener) {
				this.consumerPropertyChangeAsync.RemovePropertyChangeListener(listener);
			}
			
			public void AddPropertyChangeListener(string propertyName, PropertyChangedEventHandler listener) {
				this.consumerPropertyChangeAsync.AddPropertyChangeListener(propertyName, listener);
			}
			
			public void RemovePropertyChangeListener(string propertyName, PropertyChangedEventHandler listener) {
				this.consumerPropertyChangeAsync.RemovePropertyChangeListener(propertyName, listener);
			}
			
			public void AddPropertyChangeListenerSync(PropertyChangedEventHandler listener) {
				this.consumerPropertyChangeSync.AddPropertyChangeListener(listener);
			}
			
			public void RemovePropertyChangeListenerSync(PropertyChangedEventHandler listener) {
				this.consumerPropertyChangeSync.RemovePropertyChangeListener(listener);
			}
			
			public void AddPropertyChangeListenerSync(string propertyName, PropertyChangedEventHandler listener) {
				this.consumerPropertyChangeSync.AddPropertyChangeListener(propertyName, listener);
			}
			
			public void RemovePropertyChangeListenerSync(string propertyName, PropertyChangedEventHandler listener) {
				this.consumerPropertyChangeSync.RemovePropertyChangeListener(propertyName, listener);
			}
			#endregion

			#region Consumer methods

			/**
			 * Called internally on bean connection.
			 */
			internal virtual void ConnectConsumer() {
				if(EngineClient.LOGGER.DebugEnabled()) {
					EngineClient.LOGGER.Debug("EngineClient$Consumer.ConnectConsumer() - Entered");
				}
				// Never connects. Without a connection the consumer is marked disconnected and an
				// EngineException is thrown.
				EngineManagement eMgr = client.TryGetEngineManagement();
				
				if(null != eMgr) {
					try {
						lock(this.consumerLock) {
							try {
								// Any previous supplier is dropped first; a failure there is only
								// logged.
								DisconnectConsumer(true);
							} catch(EngineException) {
								EngineClient.LOGGER.Warn("EngineClient$Consumer.ConnectConsumer() - Failed to disconnect an old event consumer. (uniqueName: \"" + this._name + "\")");
							}
							try {
								if(EngineClient.LOGGER.DebugEnabled()) {
									EngineClient.LOGGER.Debug("EngineClient$Consumer.ConnectConsumer() - registering consumer (uniqueName: \"" + this._name + "\") ...");
								}
								
								// Each connect builds a new internal consumer, which holds a
								// snapshot of the channels as text.
								_internalConsumer = new ConsumerEventConsumer(this);
								_consumerEventSupplier = eMgr.ConnectEventConsumer(_internalConsumer, _consumerChannels, _disconnectSlow);
								if(EngineClient.LOGGER.DebugEnabled()) {
									EngineClient.LOGGER.Debug("EngineClient$Consumer.ConnectConsumer() - supplier = " + _consumerEventSupplier);
								}
								SetConsumerConnected(true);
							} catch(EngineException ee) {
								EngineClient.LOGGER.Error("EngineClient$Consumer.ConnectConsumer() - Failed to register an event consumer. (uniqueName: \"" + this._name + "\")");
								EngineClient.LOGGER.Warn(ee.ToString());
								SetConsumerConnected(false);
								throw;
							}
						} // end synchronize
					} // end finally
					finally {
						client.ReleaseEngineManagement(eMgr);
					}
				}
				else {
					string errorMessage = "EngineClient$Consumer.ConnectConsumer() - Cannot register an event consumer as bean is not connected. (uniqueName: \"" + this._name + "\")";
					EngineClient.LOGGER.Error(errorMessage);
					SetConsumerConnected(false);
					throw new EngineException(errorMessage);
				}
			}

			/**
			 * Called internally by various methods. Can be called with
			 * validConnection false to mean let it fail - we're bailing
			 * out, so cut loose without supplier.disconnect(), passing over to
			 * supplier.dispose().
			 * 
			 * @param validConnection false if someone has called engineClient.disconnect().
			 */
			internal virtual void DisconnectConsumer(bool validConnection) {

				EngineClient.LOGGER.Debug("EngineClient$Consumer.DisconnectConsumer consumer='" + Name + "'; validConnection=" + validConnection);

				// Monitor.Enter and Exit are used instead of lock because the locks below may be
				// dropped and retaken partway through; the Exit in the last finally balances this
				// Enter.
				System.Threading.Monitor.Enter(this.consumerLock);
				try {
					EngineClient.LOGGER.Debug("EngineClient$Consumer.DisconnectConsumer has consumerLock");
					// Both references null means the consumer is already disconnected; returning
					// here never touches disconnectingNowLock.
					if (_consumerEventSupplier == null && _internalConsumer== null) return; // already disconnected - PATCH for SJAY-2J8S8B - can't really hold a lock across the entire connection operation, so the alternative
					// would be to change every call to check if we're still valid and connected, which would be even more work

					if(!System.Threading.Monitor.TryEnter(disconnectingNowLock)) { // can enter a lot of the time, if it isn't then we must be disconnected elsewhere
						// disconnectingNowLock is busy, so onConsumerRemoteDisconnect or another
						// disconnect is running. This thread gives up every hold it has on
						// consumerLock and connectLock so that holder can finish, and only then
						// waits for the lock.
						EngineClient.LOGGER.Debug("EngineClient$Consumer.DisconnectConsumer needs to wait for disconnectingNowLock which is held, presumably by onConsumerRemoteDisconnect");

						// Release the lock and various stuff here to allow
						// other stuff through - maybe onConsumerRemoteDisconnect
						int consumerLockCount = 0, connectLockCount = 0; // let's just be paranoid - what if the current thread owns the other locks somehow

						// release all locks before sleep - remember in Java monitors are reentrant
						// (can be split into a loop as no state modified in loop)
						
						while(true) {
							// Exit throws SynchronizationLockException once this thread no longer
							// holds the lock, which ends the count. Example: consumerLock entered
							// twice and connectLock once give counts 2 and 1.
							try { System.Threading.Monitor.Exit(this.consumerLock); consumerLockCount++; }
							catch(SynchronizationLockException) { break; }
						}

						while(true) {
							try { System.Threading.Monitor.Exit(this.client.connectLock); connectLockCount++; }
							catch(SynchronizationLockException) { break; }
						}

						try {
							EngineClient.LOGGER.Debug("EngineClient$Consumer.DisconnectConsumer - Acquiring disconnectingNowLock (consumerLockCount=" + consumerLockCount + ", connectLockCount=" + connectLockCount + ")");
							System.Threading.Monitor.Enter(this.disconnectingNowLock);
						} finally {
							// The same counts are re-entered, connectLock first and then
							// consumerLock, matching the order callers take them. Other threads
							// may have changed this consumer while the locks were dropped.
							EngineClient.LOGGER.Debug("EngineClient$Consumer.DisconnectConsumer - Reacquiring dropped locks");
							// always reacquire and continue, even on interrupt
							while(connectLockCount-- > 0) System.Threading.Monitor.Enter(this.client.connectLock);
							while(consumerLockCount-- > 0)  System.Threading.Monitor.Enter(this.consumerLock);
						}
					}

					try {
						// Checked again after the possible wait, because another disconnect may
						// already have cleared the supplier.
						if(null == this._consumerEventSupplier) return; // already held connectLock and consumerLock so no race condition potential here
						EngineClient.LOGGER.Debug("EngineClient$Consumer.DisconnectConsumer() - disconnecting consumer (uniqueName: \"" + this._name + "\") from supplier... (supplier = " + _consumerEventSupplier.GetHashCode() + "), consumer=" + this.GetHashCode()+" validConnection="+validConnection +" _consumerConnected="+_consumerConnected);
						try {
							// Dispose should call disconnect as well - up to debate at the moment
							if(validConnection && _consumerConnected) _consumerEventSupplier.Disconnect();
							EngineClient.LOGGER.Debug("EngineClient$Consumer.DisconnectConsumer() - calling supplier.Dispose()");
							_consumerEventSupplier.Dispose();
						}catch(EngineException) {
							EngineClient.LOGGER.Warn("EngineClient$Consumer.DisconnectConsumer() - FAILED to disconnect consumer. (uniqueName: \"" + this._name + "\")");
							throw;
						} finally {
							// don't really care about the consumer going - but we must make this last
							// since if we exception out we should continue to have this kept in sync
							this._consumerEventSupplier = null;	// always null it
							// The supplier is dropped and the consumer marked disconnected even
							// when Disconnect or Dispose throws, so no half-closed supplier is
							// kept.
							SetConsumerConnected(false);	
						}
					} finally {
						try {
							// always release and null regardless of Java exceptions - ensure "garbage collection"
							// JIRA Almevex 4790: should not consider EventSupplier to be part of Consumer object
							// Once we disconnect we lose the supplier, but keep the consumer.
							if(null != this._internalConsumer) {
								// The internal consumer is disposed and dropped in every case,
								// before disconnectingNowLock is released.
								this._internalConsumer.Dispose();
								this._internalConsumer = null;
							}
						} // end finally
						finally {System.Threading.Monitor.Exit(disconnectingNowLock); }
					} // end finally finally
				} finally {
					EngineClient.LOGGER.Debug("EngineClient$Consumer.DisconnectConsumer() - dropping consumerLock");
					System.Threading.Monitor.Exit(this.consumerLock);
				} // end synchronize
				EngineClient.LOGGER.Debug("EngineClient$Consumer.DisconnectConsumer() - Done.");
			}

			/**
			 * Called when the engine disconnects (unexpectedly) for some reason. We should
			 * signal to our clients and reconnect if we're connected to the engine.
			 */
			protected void onConsumerRemoteDisconnect(string reason) {
				LOGGER.Error("EngineClient consumer onConsumerRemoteDisconnect - (uniqueName: \"" + this.Name + "\") Disconnected by the engine: " + reason);
				// TryEnter, not Enter: a remote disconnect that arrives while a local disconnect
				// holds the lock is dropped, since the local one also ends with the consumer
				// marked disconnected. This method only clears the flag; it never reconnects the
				// consumer.
				if(!System.Threading.Monitor.TryEnter(disconnectingNowLock)) { // can enter a lot of the time, if it isn't then we must be disconnected elsewhere
					LOGGER.Debug("EngineClient consumer onConsumerRemoteDisconnect is aborting because a disconnection is already in progress");
				} else {
					try {
						try {
							lock(consumerLock) {
								SetConsumerConnected(false);
							} // end synchronize
						} catch(EngineException ee) {
							LOGGER.WarnWithDebugStackTrace("EngineClient consumer onConsumerRemoteDisconnect() - Failed to cleanly disconnect named consumer. (uniqueName: \"" + this.Name + "\"): ", ee);
						}
					} finally { // should only fall to here if we're connected - to prevent race conditions
						System.Threading.Monitor.Exit(disconnectingNowLock);
					} // end finally

					// now everything that might have problems with locks etc
					LOGGER.Debug("EngineClient consumer onConsumerRemoteDisconnect() - disconnect for '" + this.Name + "' is complete");
				}
			}
			
			/** Destroy command - cancels any (future) asynch events and releases references for GC */
			internal virtual void Destroy() {
				if(EngineClient.LOGGER.DebugEnabled()) {
					EngineClient.LOGGER.Debug("EngineClient$Consumer.Destroy() - destroying this instance. (uniqueName: \"" + this._name + "\")");
				}
				// Listeners and sync property listeners are cleared first, so nothing is delivered
				// while disconnecting; async property listeners stay. Afterwards Channels returns
				// null.
				RemoveAllEventListeners();
				consumerPropertyChangeSync.Clear();
				try {
					DisconnectConsumer(true);
				} catch(EngineException) {
					EngineClient.LOGGER.Warn("EngineClient$Consumer.Destroy() - Failed to disconnect consumer - ignoring. (uniqueName: \"" + this._name + "\")");
				}
				this._consumerChannels = null;
				this._consumerChannelsWrapper = null;
			}

			/* deliver the events to the EventListener for this consumer 
			 * Might be executed synchronously or asynchronously.
			 * Exceptions thrown by a listener are logged and do not stop
			 * delivery to the remaining listeners.
			 */
			internal void DeliverEvents(Almevex.Event.Event[] events) {
				if(EngineClient.LOGGER.DebugEnabled()) EngineClient.LOGGER.Debug("EngineClient$Consumer.DeliverEvents() - consumerName = \"" + _name + "\", number of events = " + events.Length);
				// A snapshot is taken, so a listener added during delivery gets the next batch.
				// One listener's exception does not stop the rest.
				IEventListener[] listeners = GetEventListeners();
				for(int i=0; i<listeners.Length; i++) {
					try {
						listeners[i].HandleEvents(events);
					} catch( Exception e ){
						EngineClient.LOGGER.Error("Failed to deliver events due to exception in event listener: ", e);
					}
				}
			}
			#endregion

			#region Vital Internal Consumer
			/**
			 * Internal class used to receive the events from the engine supplier
			 * object.
			 */
			internal class ConsumerEventConsumer : DisconnectableEventConsumer {
				private Consumer _enclosingInstance;
				private readonly string channelsString;

				/* For tracing, mentions what channels this consumer was subscribed to */
				public override string ToString() {
					return "ConsumerEventConsumer<" + channelsString + ">#" + this.GetHashCode();
				}

				public ConsumerEventConsumer(Consumer enclosingInstance) {
					this._enclosingInstance = enclosingInstance;
					ReadOnlyCollection<string> channels = enclosingInstance.Channels;
					StringBuilder sb = new StringBuilder();
					// Example: channels ["a","b"] give "a, b".
					for (int i=0; i<channels.Count; i++) {
						sb.Append(channels[i]);
						if (i<channels.Count-1) {
							sb.Append(", ");
						}
					}
					this.channelsString = sb.ToString();
				}
				
				/**
				 * Forwards any events received from the engine onwards to the clients
				 * of the enclosing Consumer.
				 */
				public override void SendEvents(Almevex.Event.Event[] events) {
					if(EngineClient.LOGGER.DebugEnabled()) {
						EngineClient.LOGGER.Debug("EngineClient$Consumer$ConsumerEventConsumer.SendEvents() - Received event batch [timestamp = " + (DateTime.Now.Ticks - DateTime.UnixEpoch.Ticks) / TimeSpan.TicksPerMillisecond + "], consumerName = \"" + _enclosingInstance.Name + "\", channel(s)=\"" + channelsString + "\", number of events = " + events.Length);
					}

					// Async consumers queue the batch on the client's notification thread, which
					// also carries property changes. Sync consumers deliver on the calling thread.
					if (_enclosingInstance.async) {
						_enclosingInstance.client.submitToAsyncQueue<Almevex.Event.Event[]>(_enclosingInstance.DeliverEvents, events);
					} else {
						// Used to detect re-enter
						lock(_enclosingInstance.client.threadIsDeliveringEvents) _enclosingInstance.client.threadIsDeliveringEvents[Thread.CurrentThread.ManagedThreadId] = true;
						// The flag is set for this thread during delivery, so client methods
						// called from a listener warn or throw.
						_enclosingInstance.DeliverEvents(events);
						lock(_enclosingInstance.client.threadIsDeliveringEvents) _enclosingInstance.client.threadIsDeliveringEvents[Thread.CurrentThread.ManagedThreadId] = false;
					}
				}

				public override void Disconnect(String reason) {
					try {
						// Exceptions are logged and not passed back to the caller.
						_enclosingInstance.onConsumerRemoteDisconnect(reason);
					} catch(Exception e) {
						EngineClient.LOGGER.Error("Unexpected error in onConsumerRemoteDisconnect: ", e);
					}
				}
			} // end class ConsumerEventConsumer
			#endregion
	} //end class Consumer
		#endregion
	}
}
