using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
namespace Almevex.Engine
{
	/**
	 * This class represents a connection to an Almevex Correlator process.
	 */
	public class EngineManagement : Almevex.Event.EventConsumer
	{
		private static readonly Almevex.Util.Logger LOGGER = Almevex.Util.Logger.GetLogger(typeof(EngineManagement));
		/// <summary>
		/// Zero whenever this instance is disconnected. Native calls made then depend on the native
		/// side's handling of a null pointer.
		/// </summary>
		private HandleRef swigCPtr;
		private readonly List<Almevex.Event.EventConsumer> consumers = new List<Almevex.Event.EventConsumer>();
		private string _localhost;
		private string _name;
		private ushort _port;
		private ConnectMethod _connectMethod;
		private bool _disconnectSlowReceiver;
		/// <summary>
		/// Starts false, so until Disconnect or Connect runs, sends use the current handle without
		/// pinging.
		/// </summary>
		private bool reconnectEngine = false;

		// This is required to keep the getRemotePhysicalComponentID method working if we get disconnected
		// It is cached on connect 
		private UInt64 physicalId;

		/**
		 * Call to remove an EventConsumer that has been previously registered with this EngineManagement by calling ConnectEventConsumer.
		 * @param consumer An EventConsumer to remove
		 */
		internal void UnregisterEventConsumer(Almevex.Event.EventConsumer consumer)
		{
			// Removing a consumer that was never registered does nothing, because List.Remove
			// returns false.
			lock (consumers)
			{
				consumers.Remove(consumer);
			}
		}

		/**
		 * Registers the EventConsumer to this.
		 *
		 * @param consumer The EventConsumer to add to this
		 */
		private void RegisterEventConsumer(Almevex.Event.EventConsumer consumer)
		{
			// Duplicates are not checked. Registering the same consumer twice adds it twice, and
			// one Remove drops only one entry.
			lock (consumers)
			{
				consumers.Add(consumer);
			}
		}

		/**
		 * @param cPtr
		 * @param cMemoryOwn
		 */
		internal EngineManagement(IntPtr cPtr, bool cMemoryOwn)
			: base(NativeMethods.EngineManagementUpcast(cPtr), cMemoryOwn)
		{
			// HandleRef keeps this wrapper reachable for the length of each native call that is
			// passed the handle.
			swigCPtr = new HandleRef(this, cPtr);

		}

		/// <summary>
		/// A null instance maps to a zero handle, so the native side receives a null pointer
		/// instead of managed code throwing.
		/// </summary>
		internal static HandleRef getCPtr(EngineManagement obj)
		{
			return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
		}

		/**
		 * {@inheritDoc}
		 */
		public override void Dispose()
		{
			// Dispose(true) runs first so the native disconnect happens before the base class
			// releases its own state. Finalization is then suppressed because the native side is
			// already handled.
			lock (this)
			{
				Dispose(true);
				GC.SuppressFinalize(this);
				base.Dispose();
			}
		}

		/**
		 * {@inheritDoc}
		 */
		public override string ToString()
		{
			// The hash code tells instances apart in the debug log lines written by connect and
			// dispose.
			return "EngineManagement" + GetHashCode();
		}

		/**
		 * Injects a jar into the engine currently connected to.
		 * A jar is a Java archive. It may contain .class files,
		 * including the manifest.
		 * @param jarbytes
		 */
		public virtual string[] InjectJava(byte[] jarbytes)
		{
			// The length is passed as uint, so an empty array gives a size of 0. A null array
			// throws here, before any native call.
			string[] ret = InjectJavaWithWarnings(jarbytes, (uint)jarbytes.Length);
			// Native failures are not thrown across the boundary. They are recorded and must be
			// checked after each native call, or the error is lost and the caller gets a
			// meaningless result.
			if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
			return ret;
		}

		/**
		 * Inject a Correlator Deployment Package (cdp).
		 * @param cdpbytes The bytes of the cdp
		 * @param filename The name of the cdp file
		 */
		public virtual string[] InjectCDP(byte[] cdpbytes, string filename)
		{
			string[] ret = InjectCDPWithWarningsFilename(cdpbytes, (uint)cdpbytes.Length, filename);
			if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
			return ret;
		}

		/**
		 * Inject a Correlator Deployment Package (cdp).
		 * @param cdpbytes The bytes of the cdp
		 */
		public virtual string[] InjectCDP(byte[] cdpbytes)
		{
			string[] ret = InjectCDPWithWarnings(cdpbytes, (uint)cdpbytes.Length);
			if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
			return ret;
		}


        /**
         * Inject a monitorscript. Use is discouraged, use InjectMonitorScript(string) instead.
         * @param mon deprecated
         * @returns A list of warnings.
         */
		[Obsolete("Use InjectMonitorScript(string) instead")]
		public string[] InjectMonitorScript(MonitorScript mon)
		{
			// The obsolete overload forwards the script text with no file name, so it follows the
			// same reconnect rules.
			return InjectMonitorScript(mon.GetText(), null);
		}

        /**
         * Inject a monitorscript from a string.
         * @param monitorscript A string containing MonitorScript to inject
         * @returns A list of warnings.
         */
        public string[] InjectMonitorScript(string monitorscript)
        {
            return InjectMonitorScript(monitorscript, null);
        }

        /**
         * Inject a monitorscript.
         * @param script A string containing MonitorScript to inject
         * @param fileName The file to report any problems on
         * @returns A list of warnings.
         */
        public string[] InjectMonitorScript(string script, string fileName)
		{
			// When reconnect is enabled, a ping checks the link first. A failed ping surfaces as
			// EngineException, and only that starts a reconnect. Other exceptions, and any
			// exception from Connect itself, reach the caller.
			if (ReconnectOnSend)
			{
				try
				{
					Ping();
				}
				catch (EngineException)
				{
					Connect();
				}
			}
			string[] ret;
			// A null file name selects the native call without a file name, rather than passing
			// null as the name.
			if (fileName == null)
				ret = InjectMonitorScriptWithWarnings(script);
			else
				ret = InjectMonitorScriptWithWarningsFilename(script, fileName);
			if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
			return ret;
		}
		/**
		 * Disconnects from the engine. {@link EngineManagement#ReconnectOnSend} is set,
		 * so the next send or injection reconnects.
		 *
		 */
		public virtual void Disconnect()
		{
			lock (this)
			{
				// Set before the native disconnect, so a send racing with this call sees the flag
				// and pings instead of using a stale handle.
				ReconnectOnSend = true;
				disconnectNative();
			}
		}

		/// <summary>
		/// Safe to call more than once. The first call clears the handle, so later calls only log.
		/// The engine is disconnected only when this instance owns the native object.
		/// </summary>
		private void disconnectNative()
		{
			lock (this)
			{
				if (swigCPtr.Handle != IntPtr.Zero)
				{
					if (swigCMemOwn)
					{
						// The flag is cleared before the native disconnect, so a second path into
						// this method can never disconnect the same object twice.
						swigCMemOwn = false;
						LOGGER.Debug("EngineManagement.disconnectNative is calling privateDisconnectFromEngine " + this);
						Api.privateDisconnectFromEngine(this);
					}
					// The handle is cleared even when nothing is owned, so this wrapper no longer
					// points at a native object it did not disconnect.
					swigCPtr = new HandleRef(null, IntPtr.Zero);
				}
				else
				{
					LOGGER.Debug("EngineManagement.disconnectNative has nothing to do " + this);
				}
			}
		}

		/**
		 * {@inheritDoc}
		 */
		protected override void Dispose(bool disposing)
		{
			LOGGER.Debug("EngineManagement.Dispose " + this);
			lock (this)
			{
				if (disposing)
				{
				}
				// Runs on both the dispose and finalizer paths. It does the same work either way,
				// because only native state is released here.
				disconnectNative();
			}
			LOGGER.Debug("EngineManagement.Dispose " + this + " done");
		}

		/**
		 * Allows batch sending of events to an engine.
		 *
		 * @param events An array of events to send
		 */
		public override void SendEvents(Almevex.Event.Event[] events)
		{
			if (ReconnectOnSend)
			{
				try
				{
					Ping();
				}
				catch (EngineException)
				{
					Connect();
				}
			}
			privateSendEvents(events);
		}

		/**
		 * Sets the engines this can receive events from
		 *
		 * @param connections The connections to receiver events from
		 */
		public void SetReceiverConnections(params EngineConnection[] connections)
		{
			// Runs without the reconnect check, so it uses whatever handle is current.
			Api.SetReceiverConnections(this, connections);
		}

		/**
		 * Get the engines this can receive events from
		 *
		 * @return The list of options that can be receivers from
		 */
		public EngineConnection[] GetReceiverConnections()
		{
			return Api.GetReceiverConnections(this);
		}

		/**
		 *  Allows send of events to an engine without batching.
		 *
		 * @param events An array of events to send
		 */
		public void SendEventsNoBatching(Almevex.Event.Event[] events)
		{
			if (ReconnectOnSend)
			{
				try
				{
					Ping();
				}
				catch (EngineException)
				{
					Connect();
				}
			}
			privateSendEventsNoBatching(events);
		}

		/**
		 * Flushes out any batched events that have not yet been sent.
		 */
		public void FlushEvents()
		{
			if (ReconnectOnSend)
			{
				try
				{
					Ping();
				}
				catch (EngineException)
				{
					Connect();
				}
			}
			privateFlushEvents();
		}

		/// <summary>
		/// Reconnects using the host, port, name and connect method stored on this instance. The
		/// whole swap runs under the instance lock, which is reentrant, so the nested lock in
		/// disconnectNative does not deadlock.
		/// </summary>
		private void Connect()
		{
			LOGGER.Debug("EngineManagement.Connect " + this);
			lock (this)
			{
				// Any existing native connection is dropped first, so this instance never owns two
				// native objects at once.
				disconnectNative();
				// Set before connecting, so if the connect throws, the next send, flush or
				// injection still pings and tries again. It stays true after a successful connect,
				// so every later send pings first.
				ReconnectOnSend = true;
				EngineManagement connection;
				// Any unrecognised value falls through to the default connect, which is the only
				// one that passes DisconnectSlowReceiver.
				switch (_connectMethod)
				{
					case ConnectMethod.ReceiveOnly:
						connection = Api.ConnectToEngineReceiveOnly(LocalHost, Port, Name);
						break;
					case ConnectMethod.MonitorOnly:
						connection = Api.ConnectToEngineMonitorOnly(LocalHost, Port, Name);
						break;
					case ConnectMethod.Default:
					default:
						connection = Api.ConnectToEngine(LocalHost, Port, DisconnectSlowReceiver, Name);
						break;
				}
				LOGGER.Debug("EngineManagement.Connect has created a new C++ management object for " + this);
				// Copied before the temporary connection is emptied, so RemotePhysicalComponentID
				// keeps returning this value even after a later disconnect.
				this.physicalId = connection.physicalId; //cache it for future use in RPCC.
				// This instance takes the native management object from the temporary connection.
				// Together with the ownership flag below, that makes a later disconnectNative on
				// this instance the one that disconnects it.
				this.swigCPtr = getCPtr(connection);
				// Ownership must be set here, or disconnectNative would clear the handle without
				// calling privateDisconnectFromEngine and the native connection would stay open.
				this.swigCMemOwn = true;
				// The temporary connection's handle is cleared before it is disposed, so its
				// Dispose finds a zero handle and does not disconnect the native object this
				// instance has just taken over.
				connection.swigCPtr = new HandleRef(null, IntPtr.Zero);
				connection.Dispose();
			}
			LOGGER.Debug("EngineManagement.Connect " + this + " done");
		}

		internal bool DisconnectSlowReceiver
		{
			get { return _disconnectSlowReceiver; }
			set { _disconnectSlowReceiver = value; }
		}

		internal string LocalHost
		{
			get { return _localhost; }
			set { _localhost = value; }
		}

		internal string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		internal ushort Port
		{
			get { return _port; }
			set { _port = value; }
		}

		internal ConnectMethod ConnectType
		{
			get { return _connectMethod; }
			set { _connectMethod = value; }
		}

		internal enum ConnectMethod
		{
			Default,
			ReceiveOnly,
			MonitorOnly
		}

		/**
		 * Gets and sets whether sending events, flushing or injecting monitorscript first checks
		 * the connection with a ping and reconnects to the engine if the ping fails.
		 *
		 * @return {@code true} if a reconnect is attempted before sending.
		 */
		public bool ReconnectOnSend
		{
			// Reads and writes take the instance lock, the same one Connect and Disconnect hold,
			// so the flag cannot change in the middle of a reconnect.
			get
			{
				lock (this)
				{
					return reconnectEngine;
				}
			}
			set
			{
				lock (this)
				{
					reconnectEngine = value;
				}
			}
		}

		/**
		 * Returns the cached physical Component ID of the remote engine.
		 *
		 * @return ID
		 */
		public UInt64 RemotePhysicalComponentID
		{
			get
			{
				return this.physicalId;
			}
		}

		/// <summary>
		/// The remote call runs outside the lock so the instance lock is not held during a round
		/// trip to the engine. Only the assignment is locked.
		/// </summary>
		internal void CachePhysicalIdNotLocked()
		{
			UInt64 id = Api.GetRemotePhysicalComponentID(this);
			lock (this)
			{
				physicalId = id;
			}
		}

		/*
		 * Injects monitorscript without returning warnings - use InjectMonitorScript instead
		 * @param script
		 */
		private void InjectMonitorScriptWithoutWarnings([MarshalAs(UnmanagedType.LPWStr)]string script)
		{
			NativeMethods.EngineManagement_InjectMonitorScriptWithoutWarnings(swigCPtr, script);
			if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
		}

		internal string[] InjectMonitorScriptWithWarnings([MarshalAs(UnmanagedType.LPWStr)]string script)
		{
			IntPtr cPtr = NativeMethods.EngineManagement_InjectMonitorScriptWithWarnings(swigCPtr, script);
			// A null warnings pointer gives an empty array, never null, so callers can always
			// iterate the result.
			string[] ret = new string[0];
			if (cPtr != IntPtr.Zero)
			{
				List<string> warnings = new List<string>();
				// The wrapper is built with ownership false, so the warning array is neither freed
				// by it nor through it.
				SWIGTYPE_p_p_char warningsArray = new SWIGTYPE_p_p_char(cPtr, false);
				// The native array marks its own end. Elements are read until CharArrayDone
				// reports the end, so the count never needs to be known in advance.
				for (int i = 0; !Api.CharArrayDone(warningsArray, i); i++)
				{
					warnings.Add(Api.GetFromCharArray(warningsArray, i));
				}
				ret = warnings.ToArray();
			}
			// The pending exception is checked only after the warnings are read. If the native
			// call failed, any warnings just collected are thrown away.
			if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
			return ret;
		}

		internal string[] InjectMonitorScriptWithWarningsFilename([MarshalAs(UnmanagedType.LPWStr)]string script, [MarshalAs(UnmanagedType.LPWStr)]string filename)
		{
			IntPtr cPtr = NativeMethods.EngineManagement_InjectMonitorScriptWithWarningsFilename(swigCPtr, script, filename);
			string[] ret = new string[0];
			if (cPtr != IntPtr.Zero)
			{
				List<string> warnings = new List<string>();
				SWIGTYPE_p_p_char warningsArray = new SWIGTYPE_p_p_char(cPtr, false);
				for (int i = 0; !Api.CharArrayDone(warningsArray, i); i++)
				{
					warnings.Add(Api.GetFromCharArray(warningsArray, i));
				}
				ret = warnings.ToArray();
			}
			if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
			return ret;
		}

		/**
		 * Delete a monitor instance, context or receiver by name.
		 *
		 * <p>To delete a name despite active subscribers use {@link #ForceDeleteName}.
		 *
		 * @param name The name to delete.
		 */
		public void DeleteName([MarshalAs(UnmanagedType.LPWStr)]string name)
		{
			NativeMethods.EngineManagement_DeleteName(swigCPtr, name);
			if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
		}

		/**
		 * Force deletes a monitor instance, context or receiver.
		 *
		 * <p>This method is the same as {@link #DeleteName} except it will
		 * also delete a given name if there are subscribers on it.
		 *
		 * @param name The name to delete.
		 */
		public void ForceDeleteName([MarshalAs(UnmanagedType.LPWStr)]string name)
		{
			NativeMethods.EngineManagement_ForceDeleteName(swigCPtr, name);
			if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
		}


		/**
		 * Kill a monitor instance, context or receiver by name.
		 *
		 * @param name The name to kill.
		 */
		public void KillName([MarshalAs(UnmanagedType.LPWStr)]string name)
		{
			NativeMethods.EngineManagement_KillName(swigCPtr, name);
			if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
		}

		/**
		 * Deletes all monitor instances in the container.
		 */
		public void DeleteAll()
		{
			NativeMethods.EngineManagement_DeleteAll(swigCPtr);
			if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
		}

		internal void InjectJava(byte[] jarbytes, uint size)
		{
			SWIGTYPE_p_unsigned_char jarbytesArray = Api.CreateUCharArray(jarbytes.Length);
			int jarindex = 0;
			// Bytes are copied one at a time into the native buffer, which was created with the
			// managed length. The index must stay below jarbytes.Length.
			foreach (byte b in jarbytes)
			{
				Api.AddToUCharArray(jarbytesArray, b, jarindex);
				jarindex++;
			}
			// The native buffer is freed in finally, so it is released whether the injection
			// succeeds or throws.
			try
			{
				NativeMethods.EngineManagement_InjectJava(swigCPtr, SWIGTYPE_p_unsigned_char.getCPtr(jarbytesArray), size);
				if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
			}
			finally
			{
				Api.DeleteUCharArray(jarbytesArray);
			}
		}

		internal string[] InjectJavaWithWarnings(byte[] jarbytes, uint size)
		{
			SWIGTYPE_p_unsigned_char jarbytesArray = Api.CreateUCharArray(jarbytes.Length);
			int jarindex = 0;
			foreach (byte b in jarbytes)
			{
				Api.AddToUCharArray(jarbytesArray, b, jarindex);
				jarindex++;
			}
			try
			{
				// Unlike InjectJava above, this variant returns the engine's warnings, using the
				// same null-means-none rule.
				IntPtr cPtr = NativeMethods.EngineManagement_InjectJavaWithWarnings(swigCPtr, SWIGTYPE_p_unsigned_char.getCPtr(jarbytesArray), size);
				string[] ret = new string[0];
				if (cPtr != IntPtr.Zero)
				{
					List<string> warnings = new List<string>();
					SWIGTYPE_p_p_char warningsArray = new SWIGTYPE_p_p_char(cPtr, false);
					for (int i = 0; !Api.CharArrayDone(warningsArray, i); i++)
					{
						warnings.Add(Api.GetFromCharArray(warningsArray, i));
					}
					ret = warnings.ToArray();
				}
				if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
				return ret;
			}
			finally
			{
				Api.DeleteUCharArray(jarbytesArray);
			}
		}

		internal string[] InjectJavaWithWarningsFilename(byte[] jarbytes, uint size, [MarshalAs(UnmanagedType.LPWStr)]string filename)
		{
			SWIGTYPE_p_unsigned_char jarbytesArray = Api.CreateUCharArray(jarbytes.Length);
			int jarindex = 0;
			foreach (byte b in jarbytes)
			{
				Api.AddToUCharArray(jarbytesArray, b, jarindex);
				jarindex++;
			}
			try
			{
				IntPtr cPtr = NativeMethods.EngineManagement_InjectJavaWithWarningsFilename(swigCPtr, SWIGTYPE_p_unsigned_char.getCPtr(jarbytesArray), size, filename);
				string[] ret = new string[0];
				if (cPtr != IntPtr.Zero)
				{
					List<string> warnings = new List<string>();
					SWIGTYPE_p_p_char warningsArray = new SWIGTYPE_p_p_char(cPtr, false);
					for (int i = 0; !Api.CharArrayDone(warningsArray, i); i++)
					{
						warnings.Add(Api.GetFromCharArray(warningsArray, i));
					}
					ret = warnings.ToArray();
				}
				if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
				return ret;
			}
			finally
			{
				Api.DeleteUCharArray(jarbytesArray);
			}
		}

		internal void InjectCDP(byte[] cdpbytes, uint size, [MarshalAs(UnmanagedType.LPWStr)]string filename)
		{
			SWIGTYPE_p_unsigned_char cdpbytesArray = Api.CreateUCharArray(cdpbytes.Length);
			int index = 0;
			foreach (byte b in cdpbytes)
			{
				Api.AddToUCharArray(cdpbytesArray, b, index);
				index++;
			}
			try
			{
				NativeMethods.EngineManagement_InjectCDP__SWIG_0(swigCPtr, SWIGTYPE_p_unsigned_char.getCPtr(cdpbytesArray), size, filename);
				if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
			}
			finally
			{
				Api.DeleteUCharArray(cdpbytesArray);
			}
		}

		internal void InjectCDP(byte[] cdpbytes, uint size)
		{
			SWIGTYPE_p_unsigned_char cdpbytesArray = Api.CreateUCharArray(cdpbytes.Length);
			int index = 0;
			foreach (byte b in cdpbytes)
			{
				Api.AddToUCharArray(cdpbytesArray, b, index);
				index++;
			}
			try
			{
				NativeMethods.EngineManagement_InjectCDP__SWIG_1(swigCPtr, SWIGTYPE_p_unsigned_char.getCPtr(cdpbytesArray), size);
				if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
			}
			finally
			{
				Api.DeleteUCharArray(cdpbytesArray);
			}
		}

		internal string[] InjectCDPWithWarnings(byte[] cdpbytes, uint size)
		{
			SWIGTYPE_p_unsigned_char cdpbytesArray = Api.CreateUCharArray(cdpbytes.Length);
			int index = 0;
			foreach (byte b in cdpbytes)
			{
				Api.AddToUCharArray(cdpbytesArray, b, index);
				index++;
			}
			try
			{
				IntPtr cPtr = NativeMethods.EngineManagement_InjectCDPWithWarnings(swigCPtr, SWIGTYPE_p_unsigned_char.getCPtr(cdpbytesArray), size);
				string[] ret = new string[0];
				if (cPtr != IntPtr.Zero)
				{
					List<string> warnings = new List<string>();
					SWIGTYPE_p_p_char warningsArray = new SWIGTYPE_p_p_char(cPtr, false);
					for (int i = 0; !Api.CharArrayDone(warningsArray, i); i++)
					{
						warnings.Add(Api.GetFromCharArray(warningsArray, i));
					}
					ret = warnings.ToArray();
				}
				if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
				return ret;
			}
			finally
			{
				Api.DeleteUCharArray(cdpbytesArray);
			}
		}

		internal string[] InjectCDPWithWarningsFilename(byte[] cdpbytes, uint size, [MarshalAs(UnmanagedType.LPWStr)]string filename)
		{
			SWIGTYPE_p_unsigned_char cdpbytesArray = Api.CreateUCharArray(cdpbytes.Length);
			int index = 0;
			foreach (byte b in cdpbytes)
			{
				Api.AddToUCharArray(cdpbytesArray, b, index);
				index++;
			}
			try
			{
				IntPtr cPtr = NativeMethods.EngineManagement_InjectCDPWithWarningsFilename(swigCPtr, SWIGTYPE_p_unsigned_char.getCPtr(cdpbytesArray), size, filename);
				string[] ret = new string[0];
				if (cPtr != IntPtr.Zero)
				{
					List<string> warnings = new List<string>();
					SWIGTYPE_p_p_char warningsArray = new SWIGTYPE_p_p_char(cPtr, false);
					for (int i = 0; !Api.CharArrayDone(warningsArray, i); i++)
					{
						warnings.Add(Api.GetFromCharArray(warningsArray, i));
					}
					ret = warnings.ToArray();
				}
				if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
				return ret;
			}
			finally
			{
				Api.DeleteUCharArray(cdpbytesArray);
			}
		}

		/**
		 * Gets the engine status.
		 * @return The engine's status information.
		 */
		public EngineStatus GetStatus()
		{
			IntPtr cPtr = NativeMethods.EngineManagement_GetStatus(swigCPtr);
			// A null status pointer returns null, but a recorded native error is thrown first so
			// failures are not reported as an empty status.
			if (cPtr == IntPtr.Zero)
			{
				if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
				return null;
			}
			SWIGTYPE_p_com__almevex__engine__EngineStatus status = new SWIGTYPE_p_com__almevex__engine__EngineStatus(cPtr, false);
			SWIGTYPE_p_com__almevex__engine__EngineStatus__StatusIterator iterator = Api.GetEngineStatusIterator(status);
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			while (Api.ValidStatusIterator(iterator))
			{
				String key = Api.GetFirstStatusIterator(iterator);
				String value = Api.GetSecondStatusIterator(iterator);
				// When the status holds the same key twice, the first value is kept.
				// Dictionary.Add would throw on the second.
				if (!dictionary.ContainsKey(key))
				{
					dictionary.Add(key, value);
				}
				Api.NextStatusIterator(iterator);
			}
			// The iterator is deleted before the status it walks. The display string is read
			// before DeleteStatus, because status cannot be used after that.
			Api.DeleteStatusIterator(iterator);
			EngineStatus ret = new EngineStatus(dictionary, Api.GetEngineStatusDisplayString(status));
			NativeMethods.DeleteStatus(SWIGTYPE_p_com__almevex__engine__EngineStatus.getCPtr(status));
			if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
			return ret;
		}

		/**
		 * This method is deprecated
		 * @deprecated
		 */
		[Obsolete("This method is deprecated - instead use ConnectEventConsumer(EventConsumer, string[])")]
		public Almevex.Event.EventSupplier ConnectEventConsumer(Almevex.Event.EventConsumer consumer, string[] channels, bool disconnectSlow)
		{
			// The consumer is registered and linked to this instance before the native call. If
			// that call throws, the consumer stays registered until UnregisterEventConsumer is
			// called.
			RegisterEventConsumer(consumer);
			consumer.RegisterEngineManagement(this);
			SWIGTYPE_p_p_char channelsArray = Api.CreateCharArray(channels.Length);
			int i = 0;
			foreach (string s in channels)
			{
				// Each channel is written at index i. The total count is passed as well so the
				// native array can be sized and terminated.
				Api.AddToCharArray(channelsArray, s, i, channels.Length);
				i++;
			}
			try
			{
				// The supplier wrapper is created with ownership false, so disposing it does not
				// free the native supplier.
				IntPtr cPtr = NativeMethods.EngineManagement_ConnectEventConsumer__SWIG_0(swigCPtr, Almevex.Event.EventConsumer.getCPtr(consumer), SWIGTYPE_p_p_char.getCPtr(channelsArray), disconnectSlow);
				Almevex.Event.EventSupplier ret = (cPtr == IntPtr.Zero) ? null : new Almevex.Event.EventSupplier(cPtr, false);
				if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
				ret.Consumer = consumer;
				return ret;
			}
			finally
			{
				Api.DeleteCharArray(channelsArray);
			}
		}

		/**
		 * Connects a EventConsumer. EngineManagement can be used for many connections.
		 * @param consumer The EvenConsumer object to connect.
		 * @param channels An array of channel strings to connect on.
		 * @return Returns an EventSupplier.
		 */
		public Almevex.Event.EventSupplier ConnectEventConsumer(Almevex.Event.EventConsumer consumer, string[] channels)
		{
			RegisterEventConsumer(consumer);
			consumer.RegisterEngineManagement(this);
			SWIGTYPE_p_p_char channelsArray = Api.CreateCharArray(channels.Length);
			int i = 0;
			foreach (string s in channels)
			{
				Api.AddToCharArray(channelsArray, s, i, channels.Length);
				i++;
			}
			try
			{
				IntPtr cPtr = NativeMethods.EngineManagement_ConnectEventConsumer__SWIG_1(swigCPtr, Almevex.Event.EventConsumer.getCPtr(consumer), SWIGTYPE_p_p_char.getCPtr(channelsArray));
				Almevex.Event.EventSupplier ret = (cPtr == IntPtr.Zero) ? null : new Almevex.Event.EventSupplier(cPtr, false);
				if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
				ret.Consumer = consumer;
				return ret;
			}
			finally
			{
				Api.DeleteCharArray(channelsArray);
			}
		}

		/** Sets whether the EventConsumer should receive events from the target's engine on the specified channels.
		 *
		 * @param target The EngineManagement connection from which to consume events.
		 * @param channels A list of channels.
		 * @param mode The connection mode
		 * @param disconnectSlow Sets whether or not to disconnect that client if that client cannot process the incoming events.
		 * @return The result reported by the engine.
		 */
		public bool AttachAsEventConsumerTo(EngineManagement target, string[] channels, bool disconnectSlow, ConnectMode mode)
		{
			// Overloads taking an EngineManagement target refuse to run once the engine is no
			// longer initialised. The host and port overloads go straight to the native call.
			if (!Api.IsEngineInit()) throw new EngineException("Engine is not initialized, possibly due to call to EngineShutdown");
			SWIGTYPE_p_p_char channelsArray = Api.CreateCharArray(channels.Length);
			int i = 0;
			foreach (string s in channels)
			{
				Api.AddToCharArray(channelsArray, s, i, channels.Length);
				i++;
			}
			try
			{
				// The mode crosses to the native side as its integer value, so the ConnectMode
				// numbers must match what the engine expects.
				bool ret = NativeMethods.EngineManagement_AttachAsEventConsumerTo__SWIG_0(swigCPtr, EngineManagement.getCPtr(target), SWIGTYPE_p_p_char.getCPtr(channelsArray), disconnectSlow, (int)mode);
				if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
				return ret;
			}
			finally
			{
				Api.DeleteCharArray(channelsArray);
			}
		}

		/** Sets whether the EventConsumer should receive events from the target's engine on the specified channels.
		 *
		 * <p>This method is the same as
		 * {@link #AttachAsEventConsumerTo(EngineManagement, string[], bool, EngineManagement.ConnectMode)}
		 * except it doesn't allow specification of the connect mode
		 *
		 * @param target The EngineManagement connection from which to consume events.
		 * @param channels A list of channels.
		 * @param disconnectSlow Sets whether or not to disconnect that client if that client cannot process the incoming events.
		 * @return The result reported by the engine.
		 */
		public bool AttachAsEventConsumerTo(EngineManagement target, string[] channels, bool disconnectSlow)
		{
			if (!Api.IsEngineInit()) throw new EngineException("Engine is not initialized, possibly due to call to EngineShutdown");
			SWIGTYPE_p_p_char channelsArray = Api.CreateCharArray(channels.Length);
			int i = 0;
			foreach (string s in channels)
			{
				Api.AddToCharArray(channelsArray, s, i, channels.Length);
				i++;
			}
			try
			{
				bool ret = NativeMethods.EngineManagement_AttachAsEventConsumerTo__SWIG_1(swigCPtr, EngineManagement.getCPtr(target), SWIGTYPE_p_p_char.getCPtr(channelsArray), disconnectSlow);
				if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
				return ret;
			}
			finally
			{
				Api.DeleteCharArray(channelsArray);
			}
		}

		/** Sets whether the EventConsumer should receive events from the target's engine on the specified channels.
		 *
		 * <p>This method is the same as
		 * {@link #AttachAsEventConsumerTo(EngineManagement, string[], bool, EngineManagement.ConnectMode)}
		 * except it doesn't allow specification of the connect mode or disconnect slow.
		 * @param target The EngineManagement connection from which to consume events.
		 * @param channels A list of channels.
		 * @return The result reported by the engine.
		 */
		public bool AttachAsEventConsumerTo(EngineManagement target, string[] channels)
		{
			if (!Api.IsEngineInit()) throw new EngineException("Engine is not initialized, possibly due to call to EngineShutdown");
			SWIGTYPE_p_p_char channelsArray = Api.CreateCharArray(channels.Length);
			int i = 0;
			foreach (string s in channels)
			{
				Api.AddToCharArray(channelsArray, s, i, channels.Length);
				i++;
			}
			try
			{
				bool ret = NativeMethods.EngineManagement_AttachAsEventConsumerTo__SWIG_2(swigCPtr, EngineManagement.getCPtr(target), SWIGTYPE_p_p_char.getCPtr(channelsArray));
				if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
				return ret;
			}
			finally
			{
				Api.DeleteCharArray(channelsArray);
			}
		}

		/** Sets whether the EventConsumer should receive events from the engine at the given host and port on the specified channels.
		 *
		 * @param host The hostname of the engine to attach to.
		 * @param port The port of the engine to attach to.
		 * @param channels A list of channels.
		 * @param mode The connection mode
		 * @param disconnectSlow Sets whether or not to disconnect that client if that client cannot process the incoming events.
		 * @return The result reported by the engine.
		 */
		public bool AttachAsEventConsumerTo([MarshalAs(UnmanagedType.LPWStr)]string host, int port, string[] channels, bool disconnectSlow, ConnectMode mode)
		{
			SWIGTYPE_p_p_char channelsArray = Api.CreateCharArray(channels.Length);
			int i = 0;
			foreach (string s in channels)
			{
				Api.AddToCharArray(channelsArray, s, i, channels.Length);
				i++;
			}
			try
			{
				bool ret = NativeMethods.EngineManagement_AttachAsEventConsumerTo__SWIG_3(swigCPtr, host, port, SWIGTYPE_p_p_char.getCPtr(channelsArray), disconnectSlow, (int)mode);
				if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
				return ret;
			}
			finally
			{
				Api.DeleteCharArray(channelsArray);
			}
		}

		/** Sets whether the EventConsumer should receive events from the engine at the given host and port on the specified channels.
		 *
		 * <p>This method is the same as
		 * {@link #AttachAsEventConsumerTo(string, int, string[], bool, EngineManagement.ConnectMode)}
		 * except it doesn't allow specification of the connect mode.
		 *
		 * @param host The hostname of the engine to attach to.
		 * @param port The port of the engine to attach to.
		 * @param channels A list of channels.
		 * @param disconnectSlow Sets whether or not to disconnect that client if that client cannot process the incoming events.
		 * @return The result reported by the engine.
		 */
		public bool AttachAsEventConsumerTo([MarshalAs(UnmanagedType.LPWStr)] string host, int port, string[] channels, bool disconnectSlow)
		{
			SWIGTYPE_p_p_char channelsArray = Api.CreateCharArray(channels.Length);
			int i = 0;
			foreach (string s in channels)
			{
				Api.AddToCharArray(channelsArray, s, i, channels.Length);
				i++;
			}
			try
			{
				bool ret = NativeMethods.EngineManagement_AttachAsEventConsumerTo__SWIG_4(swigCPtr, host, port, SWIGTYPE_p_p_char.getCPtr(channelsArray), disconnectSlow);
				if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
				return ret;
			}
			finally
			{
				Api.DeleteCharArray(channelsArray);
			}
		}

		/** Sets whether the EventConsumer should receive events from the engine at the given host and port on the specified channels.
		 *
		 * <p>This method is the same as
		 * {@link #AttachAsEventConsumerTo(string, int, string[], bool, EngineManagement.ConnectMode)}
		 * except it doesn't allow specification of the connect mode or disconnectSlow.
		 * @param host The hostname of the engine to attach to.
		 * @param port The port of the engine to attach to.
		 * @param channels A list of channels.
		 * @return The result reported by the engine.
		 */
		public bool AttachAsEventConsumerTo([MarshalAs(UnmanagedType.LPWStr)] string host, int port, string[] channels)
		{
			SWIGTYPE_p_p_char channelsArray = Api.CreateCharArray(channels.Length);
			int i = 0;
			foreach (string s in channels)
			{
				Api.AddToCharArray(channelsArray, s, i, channels.Length);
				i++;
			}
			try
			{
				bool ret = NativeMethods.EngineManagement_AttachAsEventConsumerTo__SWIG_5(swigCPtr, host, port, SWIGTYPE_p_p_char.getCPtr(channelsArray));
				if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
				return ret;
			}
			finally
			{
				Api.DeleteCharArray(channelsArray);
			}
		}

		/** Stops the EventConsumer receiving events from the target's engine on the specified channels.
		 *
		 * @param target The EngineManagement connection from which events are consumed.
		 * @param channels The channels which are currently being listened to.
		 * @param mode The connection mode
		 */
		public void DetachAsEventConsumerFrom(EngineManagement target, string[] channels, ConnectMode mode)
		{
			if (!Api.IsEngineInit()) throw new EngineException("Engine is not initialized, possibly due to call to EngineShutdown");
			SWIGTYPE_p_p_char channelsArray = Api.CreateCharArray(channels.Length);
			int i = 0;
			foreach (string s in channels)
			{
				Api.AddToCharArray(channelsArray, s, i, channels.Length);
				i++;
			}
			try
			{
				NativeMethods.EngineManagement_DetachAsEventConsumerFrom__SWIG_0(swigCPtr, EngineManagement.getCPtr(target), SWIGTYPE_p_p_char.getCPtr(channelsArray), (int)mode);
				if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
			}
			finally
			{
				Api.DeleteCharArray(channelsArray);
			}
		}

		/** Stops the EventConsumer receiving events from the target's engine on the specified channels.
		 *
		 * <p>This method is the same as
		 * {@link #DetachAsEventConsumerFrom(EngineManagement, string[], EngineManagement.ConnectMode)}
		 *  except it doesn't allow specification of the connect mode
		 *
		 * @param target The EngineManagement connection from which events are consumed.
		 * @param channels The channels which are currently being listened to.
		 */
		public void DetachAsEventConsumerFrom(EngineManagement target, string[] channels)
		{
			if (!Api.IsEngineInit()) throw new EngineException("Engine is not initialized, possibly due to call to EngineShutdown");
			SWIGTYPE_p_p_char channelsArray = Api.CreateCharArray(channels.Length);
			int i = 0;
			foreach (string s in channels)
			{
				Api.AddToCharArray(channelsArray, s, i, channels.Length);
				i++;
			}
			try
			{
				NativeMethods.EngineManagement_DetachAsEventConsumerFrom__SWIG_1(swigCPtr, EngineManagement.getCPtr(target), SWIGTYPE_p_p_char.getCPtr(channelsArray));
				if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
			}
			finally
			{
				Api.DeleteCharArray(channelsArray);
			}
		}

		/** Stops the EventConsumer receiving events from the engine at the given host and port on the specified channels.
		 *
		 * @param host The hostname of the engine to detach from.
		 * @param port The port of the engine to detach from.
		 * @param channels A list of channels.
		 * @param mode The connection mode
		 */
		public void DetachAsEventConsumerFrom([MarshalAs(UnmanagedType.LPWStr)]string host, int port, string[] channels, ConnectMode mode)
		{
			SWIGTYPE_p_p_char channelsArray = Api.CreateCharArray(channels.Length);
			int i = 0;
			foreach (string s in channels)
			{
				Api.AddToCharArray(channelsArray, s, i, channels.Length);
				i++;
			}
			try
			{
				NativeMethods.EngineManagement_DetachAsEventConsumerFrom__SWIG_2(swigCPtr, host, port, SWIGTYPE_p_p_char.getCPtr(channelsArray), (int)mode);
				if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
			}
			finally
			{
				Api.DeleteCharArray(channelsArray);
			}
		}

		/** Stops the EventConsumer receiving events from the engine at the given host and port on the specified channels.
		 *
		 * <p>This method is the same as
		 * {@link #DetachAsEventConsumerFrom(string, int, string[], EngineManagement.ConnectMode)}
		 * except it doesn't allow specification of the connect mode.
		 * @param host The hostname of the engine to detach from.
		 * @param port The port of the engine to detach from.
		 * @param channels A list of channels.
		 */
		public void DetachAsEventConsumerFrom([MarshalAs(UnmanagedType.LPWStr)]string host, int port, string[] channels)
		{
			SWIGTYPE_p_p_char channelsArray = Api.CreateCharArray(channels.Length);
			int i = 0;
			foreach (string s in channels)
			{
				Api.AddToCharArray(channelsArray, s, i, channels.Length);
				i++;
			}
			try
			{
				NativeMethods.EngineManagement_DetachAsEventConsumerFrom__SWIG_3(swigCPtr, host, port, SWIGTYPE_p_p_char.getCPtr(channelsArray));
				if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
			}
			finally
			{
				Api.DeleteCharArray(channelsArray);
			}
		}

		private void privateSendEvents(Almevex.Event.Event[] events)
		{
			// One native event is created for each managed event, from its Text and Channel. An
			// empty array gives an empty native array, which is still sent.
			SWIGTYPE_p_p_com__almevex__event__Event eventarr = Api.CreateEventArray(events.Length);
			int i = 0;
			foreach (Almevex.Event.Event e in events)
			{
				Api.AddEventToArray(eventarr, Api.CreateEvent(e.Text, e.Channel), i);
				i++;
			}
			try
			{
				NativeMethods.EngineManagement_privateSendEvents(swigCPtr, SWIGTYPE_p_p_com__almevex__event__Event.getCPtr(eventarr));
				if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
			}
			finally
			{
				// Deleting the event array in finally releases it even when the send throws.
				Api.DeleteEventArray(eventarr);
			}
		}

		private void privateSendEventsNoBatching(Almevex.Event.Event[] events)
		{
			SWIGTYPE_p_p_com__almevex__event__Event eventarr = Api.CreateEventArray(events.Length);
			int i = 0;
			foreach (Almevex.Event.Event e in events)
			{
				Api.AddEventToArray(eventarr, Api.CreateEvent(e.Text, e.Channel), i);
				i++;
			}
			try
			{
				NativeMethods.EngineManagement_privateSendEventsNoBatching(swigCPtr, SWIGTYPE_p_p_com__almevex__event__Event.getCPtr(eventarr));
				if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
			}
			finally
			{
				Api.DeleteEventArray(eventarr);
			}
		}

		/// <summary>
		/// Sends whatever is batched natively. It does not touch the managed side.
		/// </summary>
		private void privateFlushEvents()
		{
			NativeMethods.EngineManagement_privateFlushEvents(swigCPtr);
			if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
		}

		/**
		 * Gets the deployment information.
		 * @return Returns a EngineInfo object.
		 */
		public EngineInfo InspectEngine()
		{
			IntPtr cPtr = NativeMethods.EngineManagement_InspectEngine(swigCPtr);
			if (cPtr == IntPtr.Zero)
			{
				if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
				return null;
			}
			SWIGTYPE_p_com__almevex__engine__EngineInfo inspect = new SWIGTYPE_p_com__almevex__engine__EngineInfo(cPtr, false);
			List<NamedMonitorInfo> monitors = new List<NamedMonitorInfo>();
			// Each section is read until its Done call reports the end, so an empty section gives
			// an empty array.
			for (int i = 0; !Api.MonitorsDone(inspect, i); i++)
			{
				monitors.Add(new NamedMonitorInfo(Api.GetMonitorName(inspect, i), Api.GetMonitorPackage(inspect, i), Api.GetMonitorFullyQualifiedName(inspect, i), (uint)Api.GetMonitorSubmons(inspect, i)));
			}
			List<NamedJavaApplicationInfo> applications = new List<NamedJavaApplicationInfo>();
			for (int i = 0; !Api.JavaAppsDone(inspect, i); i++)
			{
				applications.Add(new NamedJavaApplicationInfo(Api.GetJavaName(inspect, i), Api.GetJavaPackage(inspect, i), Api.GetJavaFullyQualifiedName(inspect, i), Api.GetJavaNumListeners(inspect, i)));
			}
			List<NamedAggregateInfo> aggregates = new List<NamedAggregateInfo>();
			for (int i = 0; !Api.AggregatesDone(inspect, i); i++)
			{
				aggregates.Add(new NamedAggregateInfo(Api.GetAggregateName(inspect, i), Api.GetAggregatePackage(inspect, i), Api.GetAggregateFullyQualifiedName(inspect, i)));
			}
			List<NamedEventTypeInfo> eventTypes = new List<NamedEventTypeInfo>();
			for (int i = 0; !Api.EventTypesDone(inspect, i); i++)
			{
				eventTypes.Add(new NamedEventTypeInfo(Api.GetEventTypeName(inspect, i), Api.GetEventTypePackage(inspect, i), Api.GetEventTypeFullyQualifiedName(inspect, i), Api.GetEventTypeNumEventTemplates(inspect, i)));
			}
			List<NamedTimerInfo> timers = new List<NamedTimerInfo>();
			for (int i = 0; !Api.TimersDone(inspect, i); i++)
			{
				timers.Add(new NamedTimerInfo(Api.GetTimerName(inspect, i), Api.GetTimerPackage(inspect, i), Api.GetTimerFullyQualifiedName(inspect, i), Api.GetTimerNumTimers(inspect, i)));
			}
			List<NamedContextInfo> contexts = new List<NamedContextInfo>();
			for (int i = 0; !Api.ContextsDone(inspect, i); i++)
			{
				contexts.Add(new NamedContextInfo(Api.GetContextName(inspect, i), Api.GetContextPackage(inspect, i), Api.GetContextFullyQualifiedName(inspect, i), Api.GetContextNumSubMonitors(inspect, i), Api.GetContextQueueSize(inspect, i), Api.GetContextChannels(inspect, i)));
			}
			List<NamedReceiverInfo> receivers = new List<NamedReceiverInfo>();
			for (int i = 0; !Api.ReceiversDone(inspect, i); i++)
			{
				receivers.Add(new NamedReceiverInfo(Api.GetReceiverName(inspect, i), Api.GetReceiverPackage(inspect, i), Api.GetReceiverFullyQualifiedName(inspect, i), Api.GetReceiverAddress(inspect, i), Api.GetReceiverQueueSize(inspect, i), Api.GetReceiverChannels(inspect, i)));
			}
			List<NamedPluginReceiverInfo> pluginReceivers = new List<NamedPluginReceiverInfo>();
			for (int i = 0; !Api.PluginReceiversDone(inspect, i); i++)
			{
				pluginReceivers.Add(new NamedPluginReceiverInfo(Api.GetPluginReceiverName(inspect, i), Api.GetPluginReceiverPackage(inspect, i), Api.GetPluginReceiverFullyQualifiedName(inspect, i), Api.GetPluginReceiverQueueSize(inspect, i), Api.GetPluginReceiverChannels(inspect, i)));
			}
			// Every Api read of inspect must happen before this delete, because the wrapper does
			// not own the native info and nothing else frees it.
			NativeMethods.DeleteInfo(SWIGTYPE_p_com__almevex__engine__EngineInfo.getCPtr(inspect));
			if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
			// The arrays are collected in one order and passed in another: eventTypes and timers
			// come before contexts, and aggregates after them, matching the EngineInfo parameter
			// order.
			return new EngineInfo(monitors.ToArray(), applications.ToArray(), eventTypes.ToArray(), timers.ToArray(), contexts.ToArray(), aggregates.ToArray(), receivers.ToArray(), pluginReceivers.ToArray());
		}

		/**
		 * Checks the connection to the engine and throws an exception unless it succeeds.
		 */
		public void Ping()
		{
			NativeMethods.EngineManagement_Ping(swigCPtr);
			if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
		}

		/**
		 * Returns whether this is connected to an engine or not.
		 * @return Whether this is connected.
		 */
		public bool IsConnected()
		{
			bool ret = NativeMethods.EngineManagement_IsConnected(swigCPtr);
			if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
			return ret;
		}

		internal void privateSetReceiverConnections(SWIGTYPE_p_std__vectorT_com__almevex__engine__EngineConnection_t connections)
		{
			NativeMethods.EngineManagement_privateSetReceiverConnections(swigCPtr, SWIGTYPE_p_std__vectorT_com__almevex__engine__EngineConnection_t.getCPtr(connections));
			if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
		}

		internal SWIGTYPE_p_std__vectorT_com__almevex__engine__EngineConnection_t privateGetReceiverConnections()
		{
			// This wrapper is created with ownership true, so the returned object owns the native
			// vector and releases it.
			SWIGTYPE_p_std__vectorT_com__almevex__engine__EngineConnection_t connections = new SWIGTYPE_p_std__vectorT_com__almevex__engine__EngineConnection_t(NativeMethods.EngineManagement_privateGetReceiverConnections(swigCPtr), true);
			if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
			return connections;
		}

		/**
		 * Connection mode.
		 */
		public enum ConnectMode
		{
			/// <summary>
			/// These numbers are passed to the native side through (int) casts, so they must not be
			/// renumbered.
			/// </summary>
			CONNECT_LEGACY = 0,
			CONNECT_PARALLEL = 1
		}
	}
}
