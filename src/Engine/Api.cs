using System;
using System.Collections.Generic;
using Almevex.Event;
using Almevex.Util;

namespace Almevex.Engine
{

    /// <summary>A static class that handles initialization, shut down of engines, creation and destruction
    /// of event suppliers, consumers etc. and handling of arrays of events</summary>
    /// <remarks>This class acts as a factory for arrays of things and performs the initialization and
    /// destruction of .net structures for common engine classes.</remarks>
    public sealed class Api {

        /// <summary>Use this to delete data returned from the engine in the middleware that's allocated on the heap.</summary>
        /// <remarks>Only use this function for all memory allocated with malloc in C++ that's not an engine
        /// management pointer (those use a different deletion function) </remarks>
        /// <param name="mem">The memory you want deleted. It is the callers responsibility to ensure this arg is actually a pointer i.e. it's cast is correct, otherwise core dumps etc. can occur. </param>
        internal static void FreeMem(SWIGTYPE_p_void mem) {
          // Each pointer passed here must come from a native call that hands its buffer to the
          // caller, and must be freed exactly once; the string getters in this class call it right
          // after copying the text out.
          NativeMethods.FreeMem(SWIGTYPE_p_void.getCPtr(mem));
        }

        /// <summary>Use this to allow for creation of a char[][] (char**) to be used for passing into middleware routines.</summary>
        /// <returns>A char[][] that can be converted to arrays of strings using the
        /// AddToCharArray and GetFromCharArray routines. Use CompletedCharArray
        /// and DeleteCharArray to finish using this array. </returns>
        /// <param name="numElements">The number of elements (char[]'s) you expect to allocate. </param>
        internal static SWIGTYPE_p_p_char CreateCharArray(int numElements) {
          nint cPtr = NativeMethods.CreateCharArray(numElements);
          // A zero pointer from the native allocator becomes null. Release is explicit: each array
          // created here must go back through DeleteCharArray, as CreateNewEngineConnection and
          // DeleteWarnings do in their finally blocks.
          SWIGTYPE_p_p_char ret = (cPtr == System.IntPtr.Zero) ? null : new SWIGTYPE_p_p_char(cPtr, false);
          // Every native call in this class is followed by this check. The native side does not
          // throw across the interop boundary; it records a pending exception, and Retrieve raises
          // it here on the managed side. It has to come after the native call returns and, as
          // here, after the result is wrapped, so a failure is thrown instead of a possibly null
          // array being returned.
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }

        /// <summary>Adds a string to an existing char[][] structure. </summary>
        /// <param name="arr">The char[][] from CreateCharArray</param>
        /// <param name="element">The element to add</param>
        /// <param name="index">The index in the char[][] to place it</param>
        /// <param name="size">The size of the array (for bounds checking)</param>
        internal static void AddToCharArray(SWIGTYPE_p_p_char arr, string element, int index, int size) {
          // size is the element count given to CreateCharArray, passed so the native side can
          // check index against it.
          NativeMethods.AddToCharArray(SWIGTYPE_p_p_char.getCPtr(arr), element, index, size);
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
        }

        /// <summary>Deletes the char[][] structure allocated by CreateCharArray</summary>
        /// <param name="arr">The charr[][]</param>
        internal static void DeleteCharArray(SWIGTYPE_p_p_char arr) {
          NativeMethods.DeleteCharArray(SWIGTYPE_p_p_char.getCPtr(arr));
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
        }

        /// <summary>Returns true if the char[][] has no more elements at the given index. </summary>
        /// <param name="arr">The char[][] structure</param>
        /// <param name="index">the index you're on</param>
        /// <returns>Returns true if the char[][] has no more elements.</returns>
        /// <remarks>This should only be used to indicate that a NULL has been reached, not to indicate
        /// that a certain number of elements have been reached</remarks>
        internal static bool CharArrayDone(SWIGTYPE_p_p_char arr, int index) {
          // True means the entry at index is null; callers step index from 0 and stop at the first
          // true, never reading that index.
          bool ret = NativeMethods.CharArrayDone(SWIGTYPE_p_p_char.getCPtr(arr), index);
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }

        /// <summary>Gets and element from a char[][].  </summary>
        /// <param name="arr">The char[][] to get the element from</param>
        /// <param name="index">The index in the array to get the element from</param>
        /// <returns>Returns the string at an index in the char[][]. </returns>
        /// <remarks>This routine should be used after checking the array bounds i.e. after
        /// CharArrayDone return false.</remarks>
        internal static string GetFromCharArray(SWIGTYPE_p_p_char arr, int index) {
          nint cPtr = NativeMethods.GetFromCharArray(SWIGTYPE_p_p_char.getCPtr(arr), index);
          // A zero pointer gives "" rather than null, so callers cannot tell a missing element
          // from an empty string.
          string ret = "";
          if (cPtr != System.IntPtr.Zero)  {
            // PtrToStringUni must run before FreeMem. It copies the UTF-16 characters up to the
            // first null terminator into a managed string, and only once that copy exists may the
            // native buffer be released. Swapping the two lines would read freed memory.
            ret = System.Runtime.InteropServices.Marshal.PtrToStringUni(cPtr);
            FreeMem(new SWIGTYPE_p_void(cPtr, false));
          }
          // The pending check runs after FreeMem, so the returned buffer is released even when the
          // native side has recorded an exception for this call.
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }

        /// <summary>Deletes an event consumer created with the Almevex.Event.EventConsumer class. </summary>
        /// <remarks>Note this routine should only be called when all users have been informed that the
        /// given event supplier is about to disappear. Also note that event consumers must ALWAYS be
        /// allocated on the heap, stack allocation will usually cause a core dump. </remarks>
        /// <param name="consumer">The consumer to delete, assumed to be heap allocated</param>
        internal static void DeleteEventConsumer(EventConsumer consumer) {
          NativeMethods.DeleteEventConsumer(EventConsumer.getCPtr(consumer));
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
        }

        /// <summary>Deletes an event consumer created with the Almevex.Event.DisconnectableEventConsumer
        /// class. </summary>
        /// <remarks>Note this routine should only be called when all users have been informed that the
        /// given event supplier is about to disappear. Also note that event consumers must ALWAYS be
        /// allocated on the heap, stack allocation will usually cause a core dump.</remarks>
        /// <param name="consumer">The consumer to delete, assumed to be heap allocated. </param>
        internal static void DeleteDisconnectableEventConsumer(EventConsumer consumer) {
          NativeMethods.DeleteDisconnectableEventConsumer(EventConsumer.getCPtr(consumer));
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
        }

        /// <summary>Empty private constructor to prevent instantiation. </summary>
        private Api() {
        }

        /// <summary>Initializes all the static structures for the .net client. </summary>
        /// <remarks>This routine must be called before any other use of the client is performed but after
        /// any needed calls to ALTERenginePackage.dll functions.
        /// This version initializes messaging contexts.
        /// </remarks>
        public static void EngineInit() {
            // Forwards with messaging contexts enabled.
            EngineInit(true);
        }

        /// <summary>Initializes all the static structures for the .net client. </summary>
        /// <remarks>This routine must be called before any other use of the client is performed but after
        /// any needed calls to ALTERenginePackage.dll functions.
        /// This version allows for initializing messaging contexts.
        /// </remarks>
        /// <param name="messaging">if true initializes messaging contexts</param>
        public static void EngineInit(bool messaging) {
            // ".net client" is the process name used in diagnostic logs when none is given.
            EngineInit(".net client", messaging);
        }

        /// <summary>Initializes all the static structures for the .net client. </summary>
        /// <remarks>This routine must be called before any other use of the client is performed but after
        /// any needed calls to ALTERenginePackage.dll functions.</remarks>
        /// <param name="name">The name to be assigned this process in diagnostic logs.</param>
        /// <param name="messaging">Initializes messaging contexts.</param>
        public static void EngineInit(String name, bool messaging) {
            // The name is checked before the lock is taken, so a null name throws without touching
            // the initialization state.
            if (null == name)
                throw new ArgumentNullException("The engine name cannot be null");

            // The lock serializes initialization with EngineShutdown and with the default
            // ConnectToEngine, which holds the same lock for its whole connect.
            lock (engineLock) {
                // Once EngineShutdown has run, later init calls return silently without
                // reinitializing. Nothing in this class clears isShutDown, so the engine is
                // initialized at most once for the lifetime of these static fields.
                if (true == isShutDown) return;

                if (false == isInitialized) {
                    // isInitialized is set only after privateEngineInitMsg returns. If the native
                    // init throws, the flag stays false and a later call will try again. After a
                    // successful init, further calls do nothing, so the name and messaging flag of
                    // the first successful call are the ones in effect.
                    privateEngineInitMsg(name, messaging);

                    isInitialized = true;
                }
            }
        }

        /// <summary>Shuts down all the structures and deletes any remaining structures initialized in
        /// EngineInit</summary>
        public static void EngineShutdown() {
            lock (engineLock) {
                // Shutdown acts only when initialization completed and no earlier shutdown ran. A
                // call before EngineInit, or a second call, does nothing and logs nothing.
                if (isInitialized && !isShutDown) {
                    // The debug line is written only on the call that really shuts down, before
                    // any state changes.
                    Logger.GetLogger(typeof(Api)).Debug("EngineShutdown() called");
                    // Both flags change before privateEngineShutdown runs. If native shutdown
                    // throws, the engine is still recorded as shut down, IsEngineInit reports
                    // false, and neither EngineInit nor a second EngineShutdown will call into
                    // native code again.
                    isInitialized = false;
                    isShutDown = true;

                    privateEngineShutdown();
                }
            }
        }

        /// <summary>Returns true if engine is initialized
        /// </summary>
        /// <returns>True if the engine is initialized and not shut down</returns>
        internal static bool IsEngineInit() {
            // Read under the lock so the value is consistent with an init or shutdown on another
            // thread. It can still change as soon as the lock is released, so a true result does
            // not hold the engine up for the caller's next step.
            lock (engineLock) {
                return isInitialized;
            }
        }

        /// <summary>Returns true if engine is shut down
        /// </summary>
        /// <returns>True if method has been called and engine is shut down</returns>
        internal static bool IsEngineShutdown() {
            // Same locking as IsEngineInit; once this returns true it stays true.
            lock (engineLock) {
                return isShutDown;
            }
        }


        /// <summary>Disconnects from the given engine. This does nothing if the engine management is
        /// already disconnected.</summary>
        /// <remarks>Deprecated. Please instead call Disconnect on the EngineManagement object</remarks>
        /// <param name="engineManagement">The EngineManagement to disconnect from.</param>
        [Obsolete("Please call Disconnect or Dispose on the object instead of using this method")]
        public static void DisconnectFromEngine(EngineManagement engineManagement) {
            // Dispose performs the disconnect; a null argument throws NullReferenceException here.
            engineManagement.Dispose();
        }

        /// <summary>Connects to the engine at the given location. Only needs to be called once per engine
        /// to receive all plugins loaded into said engine.</summary>
        /// <remarks>The engine doesn't need to be initialized for this call to succeed, if it isn't it
        /// will be initialized on call to this method.  Attempting to connect before calling EngineInit
        /// can throw a EngineConnectionRefusedException in AppSight Client. However, EngineManagement
        /// methods can check EngineIsInitialized (especially those that use the remote
        /// connection) to
        /// ensure the client is initialized before
        /// connecting. Additionally, if the engine is
        /// shutting down this can thrown a EngineConnectionTerminatedException. If it was shut down
        /// before this call it will throw EngineException. Also note that currently passing "" or null
        /// into the host argument will cause a null pointer exception this will be changed to indicate
        /// it was an invalid argument.
        /// </remarks>
        /// <param name="host">The host name to connect to</param>
        /// <param name="port">The port number to connect to</param>
        /// <returns>An engine management object that can be used to control events and certain monitor
        /// creation operations on this engine</returns>
        public static EngineManagement ConnectToEngine(String host, ushort port, String name) {
            // Forwards with disconnectSlowReceiver false.
            return ConnectToEngine(host, port, false, name);
        }

        /// <summary>Connects to the engine at the given location. Only needs to be called once per engine
        /// to receive all plugins loaded into said engine.</summary>
        /// <remarks>The engine doesn't need to be initialized for this call to succeed, if it isn't it
        /// will be initialized on call to this method.  Attempting to connect before calling EngineInit
        /// can throw a EngineConnectionRefusedException in AppSight Client. However, EngineManagement
        /// methods can check EngineIsInitialized (especially those that use the remote
        /// connection) to
        /// ensure the client is initialized before
        /// connecting. Additionally, if the engine is
        /// shutting down this can thrown a EngineConnectionTerminatedException. If it was shut down
        /// before this call it will throw EngineException. Also note that currently passing "" or null
        /// into the host argument will cause a null pointer exception this will be changed to indicate
        /// it was an invalid argument.
        /// </remarks>
        /// <param name="host">The host name to connect to</param>
        /// <param name="port">The port number to connect to</param>
        /// <returns>An engine management object that can be used to control events and certain monitor
        /// creation operations on this engine</returns>
        public static EngineManagement ConnectToEngine(String host, ushort port) {
            // Forwards with disconnectSlowReceiver false and "" as the name.
            return ConnectToEngine(host, port, false, "");
        }

        /// <summary>Connects to the engine at the given location. Only needs to be called once per engine
        /// to receive all plugins loaded into said engine.</summary>
        /// <remarks>The engine doesn't need to be initialized for this call to succeed, if it isn't it
        /// will be initialized on call to this method.  Attempting to connect before calling EngineInit
        /// can throw a EngineConnectionRefusedException in AppSight Client. However, EngineManagement
        /// methods can check EngineIsInitialized (especially those that use the remote
        /// connection) to
        /// ensure the client is initialized before
        /// connecting. Additionally, if the engine is
        /// shutting down this can thrown a EngineConnectionTerminatedException. If it was shut down
        /// before this call it will throw EngineException. Also note that currently passing "" or null
        /// into the host argument will cause a null pointer exception this will be changed to indicate
        /// it was an invalid argument.
        /// </remarks>
        /// <param name="host">The host name to connect to</param>
        /// <param name="port">The port number to connect to</param>
        /// <param name="disconnectSlowReceiver">If set to true this will cause the given release engine to
        /// disconnect any monitors currently running that have not responded to a previous event (in
        /// other words they didn't consume all events). Note this must be sent the first time anything
        /// is connected to the engine to cause the engine to do this release engine connection policy.
        /// Turning this on for the release engine protects from memory exhaustion situations if a
        /// misbehaved client continues to run with it connected to the release engine.</param>
        /// <returns>An engine management object that can be used to control events and certain monitor
        /// creation operations on this engine</returns>
        public static EngineManagement ConnectToEngine(String host, ushort port, bool disconnectSlowReceiver) {
            // Forwards with "" as the name.
            return ConnectToEngine(host, port, disconnectSlowReceiver, "");
        }

        /// <summary>Connects to the engine at the given location. Only needs to be called once per engine
        /// to receive all plugins loaded into said engine.</summary>
        /// <remarks>The engine doesn't need to be initialized for this call to succeed, if it isn't it
        /// will be initialized on call to this method.  Attempting to connect before calling EngineInit
        /// can throw a EngineConnectionRefusedException in AppSight Client. However,
        /// EngineManagement
        /// methods can check EngineIsInitialized (especially those that use the remote
        /// connection) to
        /// ensure the client is initialized before
        /// connecting. Additionally, if the engine is
        /// shutting down this can thrown a EngineConnectionTerminatedException. If it was shut down
        /// before this call it will throw EngineException. Also note that currently passing "" or null
        /// into the host argument will cause a null pointer exception this will be changed to indicate
        /// it was an invalid argument.
        /// </remarks>
        /// <returns>An engine management object that can be used to control events and certain monitor
        /// creation operations on this engine, the
        /// associated context(s) and
        /// receiver(s).</returns>
        /// <param name="host">The host name to connect to</param>
        /// <param name="port">The port number to connect to</param>
        /// <param name="disconnectSlowReceiver">If set to true this will cause the given release engine to
        /// disconnect any monitors currently running that have not responded to a previous event (in
        /// other words they didn't consume all events). Note this must be sent the first time anything
        /// is connected to the engine to cause the engine to do this release engine connection policy.
        /// Turning this on for the release engine protects from memory exhaustion situations if a
        /// misbehaved client continues to run with it connected to the release engine.</param>
        /// <param name="name">The name part of the channel to receive data on for all port numbers greater
        /// than 1 (where in essence each name would look like "name_0", "name_1", "name_2" etc.).</param>
        public static EngineManagement ConnectToEngine(String host, ushort port, bool disconnectSlowReceiver, String name) {
            // The lock covers the native connect and all the property assignments below, so a
            // default connection cannot interleave with EngineInit or EngineShutdown.
            // ConnectToEngineReceiveOnly and ConnectToEngineMonitorOnly take no lock.
            lock (engineLock) {
                // A null host is rejected before any native call; an empty host is passed through
                // unchanged.
                if (null == host)
                    throw new ArgumentNullException("The host name cannot be null\n");

                // The name is forwarded exactly as given, including the "" supplied by the shorter
                // overloads.
                EngineManagement retVal = privateConnectToEngine(host, port, disconnectSlowReceiver, name);

                // These fields record how the connection was made and are copied from the
                // arguments as given; the host is stored as typed, not resolved or normalized
                // here.
                retVal.LocalHost = host;
                retVal.Port = port;
                retVal.Name = name;
                retVal.ConnectType = EngineManagement.ConnectMethod.Default;
                // Only the default mode records DisconnectSlowReceiver; the receive-only and
                // monitor-only paths never set it.
                retVal.DisconnectSlowReceiver = disconnectSlowReceiver;
                // CachePhysicalIdNotLocked runs last, once host, port, name and connect type are
                // all in place on the object.
                retVal.CachePhysicalIdNotLocked();

                return retVal;
            }
        }

        /// <summary>Connects to the engine at the given location. Only needs to be called once per engine
        /// to receive all plugins loaded into said engine.</summary>
        /// <remarks>The engine doesn't need to be initialized for this call to succeed, if it isn't it
        /// will be initialized on call to this method.  Attempting to connect before calling EngineInit
        /// can throw a EngineConnectionRefusedException in AppSight Client. However, EngineManagement
        /// methods can check EngineIsInitialized (especially those that use the remote
        /// connection) to
        /// ensure the client is initialized before
        /// connecting. Additionally, if the engine is
        /// shutting down this can thrown a EngineConnectionTerminatedException. If it was shut down
        /// before this call it will throw EngineException. Also note that currently passing "" or null
        /// into the host argument will cause a null pointer exception this will be changed to indicate
        /// it was an invalid argument.
        /// </remarks>
        /// <param name="host">The host name to connect to</param>
        /// <param name="port">The port number to connect to</param>
        /// <returns>An engine management object that can be used to send/receive events on this engine
        /// and the associated context(s) and receiver(s). Other methods, such as monitor/aggregate
        /// management, are not available</returns>
        public static EngineManagement ConnectToEngineReceiveOnly(String host, ushort port) {
            // Forwards with "" as the name.
            return ConnectToEngineReceiveOnly(host, port, "");
        }

        /// <summary>Connects to the engine at the given location. Only needs to be called once per engine
        /// to receive all plugins loaded into said engine.</summary>
        /// <remarks>The engine doesn't need to be initialized for this call to succeed, if it isn't it
        /// will be initialized on call to this method.  Attempting to connect before calling EngineInit
        /// can throw a EngineConnectionRefusedException in AppSight Client. However, EngineManagement
        /// methods can check EngineIsInitialized (especially those that use the remote
        /// connection) to
        /// ensure the client is initialized before
        /// connecting. Additionally, if the engine is
        /// shutting down this can thrown a EngineConnectionTerminatedException. If it was shut down
        /// before this call it will throw EngineException. Also note that currently passing "" or null
        /// into the host argument will cause a null pointer exception this will be changed to indicate
        /// it was an invalid argument.
        /// </remarks>
        /// <param name="host">The host name to connect to</param>
        /// <param name="port">The port number to connect to</param>
        /// <param name="name">The name part of the channel to receive data on for all port numbers greater
        /// than 1 (where in essence each name would look like "name_0", "name_1", "name_2" etc.).</param>
        /// <returns>An engine management object that can be used to send/receive events on this engine
        /// and the associated context(s) and receiver(s). Other methods, such as monitor/aggregate
        /// management, are not available</returns>
        public static EngineManagement ConnectToEngineReceiveOnly(String host, ushort port, String name) {
            // Checked outside any lock, unlike the default ConnectToEngine.
            if (null == host)
                throw new ArgumentNullException("The host name cannot be null\n");

            EngineManagement retVal = privateConnectToEngineReceiveOnly(host, port, name);

            retVal.LocalHost = host;
            retVal.Port = port;
            retVal.Name = name;
            // Marks this object as receive-only; DisconnectSlowReceiver is not recorded for this
            // mode.
            retVal.ConnectType = EngineManagement.ConnectMethod.ReceiveOnly;
            retVal.CachePhysicalIdNotLocked();

            return retVal;
        }

        /// <summary>
        /// Connects to the engine at the given location in monitor-only mode. Only needs to be called
        /// once per engine to receive all plugins loaded into said engine.
        /// </summary>
        /// <remarks>
        /// This connection mode gives read-only access to statistics about the engine, all the contexts,
        /// all the receivers, all the monitors and all the types of event in the engine. Note however that
        /// this does not allow the connecting client to send or receive events, so this connection mode
        /// is unsuitable for many common uses such as controlling a monitor block.
        /// 
        /// The engine doesn't need to be initialized for this call to succeed, if it isn't it will be
        /// initialized on call to this method.  Attempting to connect before calling EngineInit can
        /// throw an EngineConnectionRefusedException in AppSight Client. However, EngineManagement
        /// methods can check EngineIsInitialized (especially those that use the remote connection) to
        /// ensure the client is initialized before connecting. Additionally, if the engine is shutting
        /// down this can thrown a EngineConnectionTerminatedException. If it was shut down before this
        /// call it will throw EngineException. Also note that currently passing "" or null into the
        /// host argument will cause a null pointer exception this will be changed to indicate it was an
        /// invalid argument.
        /// </remarks>
        /// <param name="host">The host name to connect to</param>
        /// <param name="port">The port number to connect to</param>
        /// <returns>An engine management object that can return details about the engine itself, the
        /// associated context(s) and receiver(s) and permitted event types. Other methods are not
        /// available.</returns>
        public static EngineManagement ConnectToEngineMonitorOnly(String host, ushort port)
        {
            // Forwards with "" as the name.
            return ConnectToEngineMonitorOnly(host, port, "");
        }

        /// <summary>
        /// Connects to the engine at the given location in monitor only mode. Only needs to be called
        /// once per engine to receive all plugins loaded into said engine.
        /// </summary>
        /// <remarks>
        /// This connection mode gives read-only access to statistics about the engine, all the contexts,
        /// all the receivers, all the monitors and all the types of event in the engine. Note however that
        /// this does not allow the connecting client to send or receive events, so this connection mode
        /// is unsuitable for many common uses such as controlling a monitor block.
        /// 
        /// The engine doesn't need to be initialized for this call to succeed, if it isn't it will be
        /// initialized on call to this method.  Attempting to connect before calling EngineInit can
        /// throw an EngineConnectionRefusedException in AppSight Client. However, EngineManagement
        /// methods can check EngineIsInitialized (especially those that use the remote connection) to
        /// ensure the client is initialized before connecting. Additionally, if the engine is shutting
        /// down this can thrown a EngineConnectionTerminatedException. If it was shut down before this
        /// call it will throw EngineException. Also note that currently passing "" or null into the
        /// host argument will cause a null pointer exception this will be changed to indicate it was an
        /// invalid argument.
        /// </remarks>
        /// <param name="host">The host name to connect to</param>
        /// <param name="port">The port number to connect to</param>
        /// <param name="name">The name part of the channel to receive data on for all port numbers greater
        ///     than 1 (where in essence each name would look like "name_0", "name_1", "name_2" etc.).</param>
        /// <returns>An engine management object that can return details about the engine itself, the
        /// associated context(s) and receiver(s) and permitted event types. Other methods are not
        /// available.</returns>
        public static EngineManagement ConnectToEngineMonitorOnly(String host, ushort port, String name)
        {
            // Checked outside any lock, unlike the default ConnectToEngine.
            if (null == host)
                throw new ArgumentNullException("The host name cannot be null\n");

            EngineManagement retVal = privateConnectToEngineMonitorOnly(host, port, name);

            retVal.LocalHost = host;
            retVal.Port = port;
            retVal.Name = name;
            // Marks this object as monitor-only; DisconnectSlowReceiver is not recorded for this
            // mode.
            retVal.ConnectType = EngineManagement.ConnectMethod.MonitorOnly;
            retVal.CachePhysicalIdNotLocked();

            return retVal;
        }

        /// <summary>This method allows creation of an unsigned char[] array (unsigned char*) that's
        /// deleted in management classes using DeleteUCharArray</summary>
        /// <param name="numElements">The number of unsigned char values to be allocated into the array</param>
        /// <returns>An unsigned char[] structure that can be used to pass in arrays of bytes into the
        /// management class routines</returns>
        internal static SWIGTYPE_p_unsigned_char CreateUCharArray(int numElements) {
          nint cPtr = NativeMethods.CreateUCharArray(numElements);
          // Zero becomes null; each array from here goes back through DeleteUCharArray.
          SWIGTYPE_p_unsigned_char ret = (cPtr == System.IntPtr.Zero) ? null : new SWIGTYPE_p_unsigned_char(cPtr, false);
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }

        /// <summary>Allows for the setting of unsigned char value into an unsigned char array created by
        /// CreateUCharArray</summary>
        /// <param name="arr">The unsigned char[] to alter</param>
        /// <param name="element">The unsigned char byte value to store in the unsigned char[] array </param>
        /// <param name="index">The index in the array where you want to save the value.</param>
        internal static void AddToUCharArray(SWIGTYPE_p_unsigned_char arr, byte element, int index) {
          // A byte maps straight to unsigned char. Unlike AddToCharArray there is no size
          // argument, so index must stay below the numElements given to CreateUCharArray.
          NativeMethods.AddToUCharArray(SWIGTYPE_p_unsigned_char.getCPtr(arr), element, index);
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
        }


        /// <summary>Deletes a UCharArray created by CreateUCharArray after it has been used for a method
        /// in this interface.</summary>
        /// <param name="arr">The UCharArray</param>
        internal static void DeleteUCharArray(SWIGTYPE_p_unsigned_char arr) {
          NativeMethods.DeleteUCharArray(SWIGTYPE_p_unsigned_char.getCPtr(arr));
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
        }

        /// <summary>Create a structure that has all the engine connections in it. </summary>
        /// <param name="numElements">The max number of engine connections in the structure</param>
        /// <returns>An EngineConnectionArray class that is empty</returns>
        /// <remarks>This routine is used to create a engine connection array of objects to then set into
        /// the receiver connections. </remarks>
        internal static SWIGTYPE_p_p_com__almevex__engine__EngineConnection CreateEngineConnectionArray(int numElements) {
          nint cPtr = NativeMethods.CreateEngineConnectionArray(numElements);
          // Zero becomes null; the array is released with DeleteEngineConnectionArray, which
          // SetReceiverConnections calls in a finally block.
          SWIGTYPE_p_p_com__almevex__engine__EngineConnection ret = (cPtr == System.IntPtr.Zero) ? null : new SWIGTYPE_p_p_com__almevex__engine__EngineConnection(cPtr, false);
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }

        /// <summary>Sets an event engine conncetion in an array. </summary>
        /// <param name="conns">The engine connection array created with CreateEngineConnectionArray </param>
        /// <param name="element">The element to set </param>
        /// <param name="index">The index to set it at. </param>
        /// <remarks>This is used to set the birth connections into a engine connection array so that you
        /// can connect to a release engine with the given birth connections that is requested. </remarks>
        internal static void AddEngineConnectionToArray(SWIGTYPE_p_p_com__almevex__engine__EngineConnection conns, SWIGTYPE_p_com__almevex__engine__EngineConnection element, int index) {
          NativeMethods.AddEngineConnectionToArray(SWIGTYPE_p_p_com__almevex__engine__EngineConnection.getCPtr(conns), SWIGTYPE_p_com__almevex__engine__EngineConnection.getCPtr(element), index);
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
        }

        /// <summary> Creates events from an engine connection for iterating over </summary>
        /// <param name="conns">The EngineConnection to create iterative access event to . </param>
        /// <returns>
        /// An EngineConnection that can be iterated over to get EngineConnection objects.
        /// </returns>
        internal static SWIGTYPE_p_com__almevex__engine__EngineConnection GetEngineConnection(SWIGTYPE_p_p_com__almevex__engine__EngineConnection conns) {
          nint cPtr = NativeMethods.GetEngineConnection(SWIGTYPE_p_p_com__almevex__engine__EngineConnection.getCPtr(conns));
          // The result points at the current element; a zero pointer becomes null.
          SWIGTYPE_p_com__almevex__engine__EngineConnection ret = (cPtr == System.IntPtr.Zero) ? null : new SWIGTYPE_p_com__almevex__engine__EngineConnection(cPtr, false);
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }

        /// <summary>Gets the next engine conenction in an engine connection array iterator. </summary>
        /// <param name="conns">The Engine Connection iterator. </param>
        /// <returns>
        /// An EngineConnection iterator pointed to the next position. Note user should use DoneEngineConnection
        /// to see if this is the end of the list after calling this method.
        /// </returns>
        internal static SWIGTYPE_p_p_com__almevex__engine__EngineConnection NextEngineConnection(SWIGTYPE_p_p_com__almevex__engine__EngineConnection conns) {
          nint cPtr = NativeMethods.NextEngineConnection(SWIGTYPE_p_p_com__almevex__engine__EngineConnection.getCPtr(conns));
          SWIGTYPE_p_p_com__almevex__engine__EngineConnection ret = (cPtr == System.IntPtr.Zero) ? null : new SWIGTYPE_p_p_com__almevex__engine__EngineConnection(cPtr, false);
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }

        /// <summary> Signals the end of an event array iterator access. </summary>
        /// <param name="conns">The Engine Connection iterator. </param>
        /// <returns>
        /// True at end of iterator, false otherwise.
        /// </returns>
        internal static bool DoneEngineConnection(SWIGTYPE_p_p_com__almevex__engine__EngineConnection conns) {
          // Callers test this before GetEngineConnection on each step, as GetReceiverConnections
          // does.
          bool ret = NativeMethods.DoneEngineConnection(SWIGTYPE_p_p_com__almevex__engine__EngineConnection.getCPtr(conns));
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }

        /// <summary>Deletes an engine connection array created with CreateEngineConnectionArray.</summary>
        /// <param name="conns">The array to delete.</param>
        /// <remarks>This routine should always be used to delete an event array that has been
        /// created by CreateEngineConnectionArray, to return from an API function, or returned from
        /// a test function that returns a event connection array object. This routine deletes the
        /// top level event connection structure and calls through to deallocate it's contents if it
        /// owns it's contents.</remarks>
        internal static void DeleteEngineConnectionArray(SWIGTYPE_p_p_com__almevex__engine__EngineConnection conns) {
          NativeMethods.DeleteEngineConnectionArray(SWIGTYPE_p_p_com__almevex__engine__EngineConnection.getCPtr(conns));
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
        }

        /// <summary> Creates a new EngineConnection object </summary>
        /// <param name="host">The host to connect to.</param>
        /// <param name="port">The port to connect on.</param>
        /// <param name="disconnectSlow">True if connector should be disconnected if engine senses it
        /// can't keep up, false otherwise.</param>
        /// <param name="connectMode">How the connection was connected with. Default means it doesn't use
        /// automatic port incrementing, receive only means it auto increments and only receives data and
        /// monitor-only means it auto increments but doesn't send or recieve data.</param>
        /// <param name="channels">The channels the given host/port combination is listening on.</param>
        /// <returns>
        /// An engine connection.
        /// </returns>
        internal static SWIGTYPE_p_com__almevex__engine__EngineConnection CreateNewEngineConnection(string host, int port, bool disconnectSlow, EngineManagement.ConnectMode connectMode, string[] channels) {
          // channels.Length is read first, so a null channels array throws before anything native
          // is allocated; an empty array creates a zero-element char array and the native call
          // gets no channels.
          SWIGTYPE_p_p_char arrChannels = CreateCharArray(channels.Length);
          int index = 0;
          foreach (string channel in channels){
              // channels.Length is passed as the bound so the native side can check the index
              // against the allocation. The index runs from 0 to Length-1 in array order, so the
              // native list keeps the caller's channel order.
              AddToCharArray(arrChannels, channel, index, channels.Length);
              index++;
          }
          try {
              // The connect mode crosses as its integer value, so the enum's numeric values must
              // match what the native side expects; GetConnectMode casts the integer back the same
              // way.
              nint cPtr = NativeMethods.CreateNewEngineConnection(host, port, disconnectSlow, (int)connectMode, SWIGTYPE_p_p_char.getCPtr(arrChannels));
              SWIGTYPE_p_com__almevex__engine__EngineConnection ret = (cPtr == System.IntPtr.Zero) ? null : new SWIGTYPE_p_com__almevex__engine__EngineConnection(cPtr, false);
              if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
              return ret;
          }
          finally {
              // The temporary channel array is deleted in finally whether the native call succeeds
              // or throws. The returned connection itself is not deleted here; in
              // SetReceiverConnections it is stored into the connection array.
              DeleteCharArray(arrChannels);
          }
        }

        /// <summary> Gets the host. </summary>
        /// <param name="con">An existing engine connection.</param>
        /// <returns>
        /// A string containing the host
        /// </returns>
        internal static string GetHost(SWIGTYPE_p_com__almevex__engine__EngineConnection con) {
          nint cPtr = NativeMethods.GetHost(SWIGTYPE_p_com__almevex__engine__EngineConnection.getCPtr(con));
          string ret = "";
          if (cPtr != System.IntPtr.Zero)  {
            // Same copy-then-free order as GetFromCharArray: the host string is copied before
            // FreeMem releases the buffer.
            ret = System.Runtime.InteropServices.Marshal.PtrToStringUni(cPtr);
            FreeMem(new SWIGTYPE_p_void(cPtr, false));
          }
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }

        /// <summary> Gets the port. </summary>
        /// <param name="con">An existing engine connection.</param>
        /// <returns>
        /// An integer containing the port
        /// </returns>
        internal static int GetPort(SWIGTYPE_p_com__almevex__engine__EngineConnection con) {
          int ret = NativeMethods.GetPort(SWIGTYPE_p_com__almevex__engine__EngineConnection.getCPtr(con));
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }

        /// <summary> Gets the channels. </summary>
        /// <param name="con">An existing engine connection.</param>
        /// <returns>
        /// A String[] containing the channels.
        /// </returns>
        internal static string[] GetChannels(SWIGTYPE_p_com__almevex__engine__EngineConnection con) {
          nint cPtr = NativeMethods.GetChannels(SWIGTYPE_p_com__almevex__engine__EngineConnection.getCPtr(con));
          // No channels yields an empty array, never null.
          string[] ret = new string[0];
          if (cPtr != System.IntPtr.Zero)  {
            List<string> arr = new List<string>();
            SWIGTYPE_p_p_char charArr = new SWIGTYPE_p_p_char(cPtr, false);
            int index = 0;
            // Iteration stops at the first null entry the native side reports through
            // CharArrayDone, not at a known count; each element is copied and its buffer freed
            // inside GetFromCharArray.
            while(!CharArrayDone(charArr, index))
            {
              arr.Add(GetFromCharArray(charArr, index));
              index++;
            }
            ret = arr.ToArray();
          }
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }

        /// <summary> Gets the Disconnect Slow parameter. </summary>
        /// <param name="con">An existing engine connection.</param>
        /// <returns>
        /// A boolean containing whether it is true or false.
        /// </returns>
        internal static bool GetDisconnectSlow(SWIGTYPE_p_com__almevex__engine__EngineConnection con) {
          bool ret = NativeMethods.GetDisconnectSlow(SWIGTYPE_p_com__almevex__engine__EngineConnection.getCPtr(con));
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }

        /// <summary> Get Connection Mode for this engine collection. </summary>
        /// <param name="con">An existing engine connection.</param>
        /// <returns>
        /// A connection mode indicating whether it is Default, ReceiveOnly, or MonitorOnly.
        /// </returns>
        internal static EngineManagement.ConnectMode GetConnectMode(SWIGTYPE_p_com__almevex__engine__EngineConnection con) {
          // The native integer is cast without a range check; a value outside the enum's members
          // yields an unnamed ConnectMode value rather than an exception.
          EngineManagement.ConnectMode ret = (EngineManagement.ConnectMode)NativeMethods.GetConnectMode(SWIGTYPE_p_com__almevex__engine__EngineConnection.getCPtr(con));
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }

        /// <summary> Creates an event array structure that can be passed into manages as required. </summary>
        /// <param name="numElements">The number of elements for the array to hold.</param>
        /// <returns>
        /// An event array.
        /// </returns>
        internal static SWIGTYPE_p_p_com__almevex__event__Event CreateEventArray(int numElements) {
          nint cPtr = NativeMethods.CreateEventArray(numElements);
          // Zero becomes null; the array is released with DeleteEventArray.
          SWIGTYPE_p_p_com__almevex__event__Event ret = (cPtr == System.IntPtr.Zero) ? null : new SWIGTYPE_p_p_com__almevex__event__Event(cPtr, false);
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }

        /// <summary> Allows an event to be placed into an event array. </summary>
        /// <param name="arr">An event array.</param>
        /// <param name="element">A single event.</param>
        /// <param name="index">The index to put it at in the event array.</param>
        internal static void AddEventToArray(SWIGTYPE_p_p_com__almevex__event__Event arr, SWIGTYPE_p_com__almevex__event__Event element, int index) {
          NativeMethods.AddEventToArray(SWIGTYPE_p_p_com__almevex__event__Event.getCPtr(arr), SWIGTYPE_p_com__almevex__event__Event.getCPtr(element), index);
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
        }

        /// <summary>
        /// Creates an event from an event array for iterating over.
        /// </summary>
        /// <param name="evts">The event array to create iterative access event from. </param>
        /// <returns>An event iterator usable with NextEvent</returns>
        internal static SWIGTYPE_p_com__almevex__event__Event GetEvent(SWIGTYPE_p_p_com__almevex__event__Event evts) {
          nint cPtr = NativeMethods.GetEvent(SWIGTYPE_p_p_com__almevex__event__Event.getCPtr(evts));
          // Zero becomes null; the result is the element at the iterator's current position.
          SWIGTYPE_p_com__almevex__event__Event ret = (cPtr == System.IntPtr.Zero) ? null : new SWIGTYPE_p_com__almevex__event__Event(cPtr, false);
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }

        /// <summary>Moves to the next event in an array</summary>
        /// <param name="evts">The event array to get the next event out of</param>
        /// <returns>The event following the last, or empty if at the end of the array</returns>
        /// <remarks>Use this routine and the Done routine to iterate over the contents of an event
        /// array</remarks>
        internal static SWIGTYPE_p_p_com__almevex__event__Event NextEvent(SWIGTYPE_p_p_com__almevex__event__Event evts) {
          nint cPtr = NativeMethods.NextEvent(SWIGTYPE_p_p_com__almevex__event__Event.getCPtr(evts));
          // Zero becomes null; pair with DoneEvents, testing it before reading the next element.
          SWIGTYPE_p_p_com__almevex__event__Event ret = (cPtr == System.IntPtr.Zero) ? null : new SWIGTYPE_p_p_com__almevex__event__Event(cPtr, false);
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }

        /// <summary> Gets to see if the event array is finished. </summary>
        /// <param name="evts">The event array.</param>
        /// <returns>
        /// True if the event array is finished iterating.
        /// </returns>
        internal static bool DoneEvents(SWIGTYPE_p_p_com__almevex__event__Event evts) {
          bool ret = NativeMethods.DoneEvents(SWIGTYPE_p_p_com__almevex__event__Event.getCPtr(evts));
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }

        /// <summary> Gets the time associated with a single event. </summary>
        /// <param name="evt">The event.</param>
        /// <returns>
        /// A double containing the time of an event.
        /// </returns>
        internal static double GetEventTime(SWIGTYPE_p_com__almevex__event__Event evt) {
          double ret = NativeMethods.GetEventTime(SWIGTYPE_p_com__almevex__event__Event.getCPtr(evt));
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }

        /// <summary> Gets the channel from a single event. </summary>
        /// <param name="evt">The event.</param>
        /// <returns>
        /// A string containing the event channel.
        /// </returns>
        internal static string GetEventChannel(SWIGTYPE_p_com__almevex__event__Event evt) {
          nint cPtr = NativeMethods.GetEventChannel(SWIGTYPE_p_com__almevex__event__Event.getCPtr(evt));
          string ret = "";
          if (cPtr != System.IntPtr.Zero)  {
            // Copied before FreeMem; a zero pointer gives "" rather than null.
            ret = System.Runtime.InteropServices.Marshal.PtrToStringUni(cPtr);
            FreeMem(new SWIGTYPE_p_void(cPtr, false));
          }
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }

        /// <summary> Gets the string representation of a single event. </summary>
        /// <param name="evt">The event.</param>
        /// <returns>
        /// A string containing the event itself.
        /// </returns>
        internal static string GetEventText(SWIGTYPE_p_com__almevex__event__Event evt) {
          nint cPtr = NativeMethods.GetEventText(SWIGTYPE_p_com__almevex__event__Event.getCPtr(evt));
          string ret = "";
          if (cPtr != System.IntPtr.Zero)  {
            ret = System.Runtime.InteropServices.Marshal.PtrToStringUni(cPtr);
            FreeMem(new SWIGTYPE_p_void(cPtr, false));
          }
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }

        /// <summary> Deletes an event array created with CreateEvent Array.</summary>
        /// <param name="arr">The array to delete. </param>
        /// <remarks>This routine should always be used to delete an event array that has been
        /// created by CreateEventArray, to return from an API function, or returned from
        /// a test function that returns a event array object. This routine deletes the
        /// top level event array structure and also deletes the memory underneath it's pointers.</remarks>
        internal static void DeleteEventArray(SWIGTYPE_p_p_com__almevex__event__Event arr) {
          NativeMethods.DeleteEventArray(SWIGTYPE_p_p_com__almevex__event__Event.getCPtr(arr));
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
        }

        /// <summary>Gets the remote physical component id for the remote engine which can then be used to
        /// detect what the local component id (contained in local_component_id of PhysicalId) should be
        /// prior to local registration.
        /// </summary>
        /// <param name="engine">Engine Connection handler object</param>
        /// <exception cref="Almevex.Engine.EngineException">Thrown if the given object is not
        /// connected or some other error occurs talking to a remote engine.</exception>
        /// <returns>The component id</returns>
        internal static ulong GetRemotePhysicalComponentID(EngineManagement engine) {
            // Checked before the native call, so after EngineShutdown this throws EngineException
            // instead of reaching native code.
            if (false == IsEngineInit())
                throw new EngineException("Engine is not initialized, possibly due to call to EngineShutdown");

          ulong ret = NativeMethods.GetRemotePhysicalComponentID(EngineManagement.getCPtr(engine));
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }

        /// <summary>This routine is used to reroute all receiver connections to a new engine. This was
        /// introduced to make it possible to change the destination of engine receiver events in cases
        /// where the receiver channels don't change (rerouting the entire receiver conn to do this
        /// would leave holes as sequence numbers reset)</summary>
        /// <param name="engine">The engine any transmiter receiver channels from this engine we wish to
        /// reroute</param>
        /// <param name="connection">The host name(s), port(s) and channel(s).</param>
        ///
        /// <exception cref="Almevex.Engine.EngineException">Thrown if the given object is not
        /// connected or some other error occurs talking to a remote engine.</exception>
        internal static void SetReceiverConnections(EngineManagement engine, EngineConnection[] connection) {
            // Checked before any native allocation, so a call after EngineShutdown fails with
            // EngineException instead of reaching native code.
            if (false == IsEngineInit())
                throw new EngineException("Engine is not initialized, possibly due to call to EngineShutdown");


            // create an engine connection array structure
            SWIGTYPE_p_p_com__almevex__engine__EngineConnection conns = CreateEngineConnectionArray(connection.Length);
            // index is the slot in the native array and follows the order of the connection
            // argument; the array was sized to connection.Length, so every slot from 0 to Length-1
            // is filled.
            int index = 0;

            // Add engine connections to structure Note that Go requires the hosts to be distinct now,
            // no duplicates, so
            // that routine checks that and simply returns as if OK for the dups. */
            foreach (EngineConnection conn in connection) {
                // Channels is a collection with Count, and CreateNewEngineConnection needs a
                // string[]; CopyTo fills the new array from index 0 in the collection's own order.
                string[] channels = new string[conn.Channels.Count];
                conn.Channels.CopyTo(channels, 0);
                // Each native connection is created and stored in one step, so its only reference
                // after this line is the slot in conns.
                AddEngineConnectionToArray(conns,
                                CreateNewEngineConnection(conn.Host, conn.Port, conn.DisconnectSlow, conn.ConnectMode, channels), index);
                index++;
            }
            // now set the connections and then delete the array
            try {
              // The native call receives the array while it is still alive; the finally below runs
              // only after this call returns or throws.
              NativeMethods.SetReceiverConnections(EngineManagement.getCPtr(engine), SWIGTYPE_p_p_com__almevex__engine__EngineConnection.getCPtr(conns));
              if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
            }
            finally {
              // don't delete the elements as on unbirth those are owned by the engine
              DeleteEngineConnectionArray(conns);
            }
        }

        /// <summary> Gets the receiver connections. </summary>
        /// <param name="engine">An existing engine connection.</param>
        /// <returns>
        /// An EngineConnection[] containing all the receiver connections.
        /// </returns>
        internal static EngineConnection[] GetReceiverConnections(EngineManagement engine) {
            // Same guard as SetReceiverConnections: after EngineShutdown this throws before any
            // native call.
            if (false == IsEngineInit())
                throw new EngineException("Engine is not initialized, possibly due to call to EngineShutdown");


            // get the receiver connections
            nint cPtr = NativeMethods.GetReceiverConnections(EngineManagement.getCPtr(engine));
            // A zero pointer makes this method return null, not an empty array, so callers must
            // treat null separately from an engine with no receiver connections. The
            // pending-exception check comes first so that a native failure is raised as an
            // exception instead of looking like a null result.
            if(cPtr == System.IntPtr.Zero) {
              if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
              return null;
            }
            SWIGTYPE_p_p_com__almevex__engine__EngineConnection conns = new SWIGTYPE_p_p_com__almevex__engine__EngineConnection(cPtr, false);

            // create a list
            List<EngineConnection> lst = new List<EngineConnection>();
            // now iterate over the the array contents filling up port and host and and channel arrays
            while (false == DoneEngineConnection(conns)) {
                // Each connection's fields are read through separate native getters; the string
                // getters copy and free their own buffers, so the managed EngineConnection owns no
                // native memory.
                SWIGTYPE_p_com__almevex__engine__EngineConnection conn = GetEngineConnection(conns);
                lst.Add(new EngineConnection(GetHost(conn), GetPort(conn), GetDisconnectSlow(conn), GetConnectMode(conn), GetChannels(conn)));
                // NextEngineConnection returns a new wrapper positioned at the following element.
                // Reassigning conns is what moves the loop forward; without it
                // DoneEngineConnection would keep testing the first slot and the loop would not
                // end.
                conns = NextEngineConnection(conns);
            }
            // The array is deleted through a fresh wrapper around the original cPtr, not through
            // conns. By this point the loop has moved conns forward with NextEngineConnection to
            // the end position, so deleting from there would not start at the head of the array.
            // Every host, port, flag, mode and channel list has already been copied into managed
            // EngineConnection objects, so nothing read from the native array is used after this
            // call.
            DeleteEngineConnectionArray(new SWIGTYPE_p_p_com__almevex__engine__EngineConnection(cPtr, false));
            if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();

            return lst.ToArray();
        }

        /// <summary> Checks for whether any more Monitors in this set. </summary>
        /// <param name="info">An existing info returned from the engine management interface.</param>
        /// <param name="index">The index to check at.</param>
        /// <returns>
        /// True if there are no more monitors left.
        /// </returns>
        internal static bool MonitorsDone(SWIGTYPE_p_com__almevex__engine__EngineInfo info, int index) {
          // Index-based accessors have no managed range check. Callers step index from 0 and call
          // the getters at an index only while this returns false.
          bool ret = NativeMethods.MonitorsDone(SWIGTYPE_p_com__almevex__engine__EngineInfo.getCPtr(info), index);
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }

        /// <summary> Gets the number of sub monitors for a given monitor. </summary>
        /// <param name="info">An existing info returned from the engine management interface.</param>
        /// <param name="index">The index to check at.</param>
        /// <returns>
        /// An integer of the number of sub monitors for a partchar monitor at the engine level.
        /// </returns>
        internal static int GetMonitorSubmons(SWIGTYPE_p_com__almevex__engine__EngineInfo info, int index) {
          // index must be one for which MonitorsDone returned false.
          int ret = NativeMethods.GetMonitorSubmons(SWIGTYPE_p_com__almevex__engine__EngineInfo.getCPtr(info), index);
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }

        /// <summary> Gets the  name for a given monitor. </summary>
        /// <param name="info">An existing info returned from the engine management interface.</param>
        /// <param name="index">The index to check at.</param>
        /// <returns>
        /// A string containing the name for a given monitor.
        /// </returns>
        internal static string GetMonitorName(SWIGTYPE_p_com__almevex__engine__EngineInfo info, int index) {
          nint cPtr = NativeMethods.GetMonitorName(SWIGTYPE_p_com__almevex__engine__EngineInfo.getCPtr(info), index);
          string ret = "";
          if (cPtr != System.IntPtr.Zero)  {
            ret = System.Runtime.InteropServices.Marshal.PtrToStringUni(cPtr);
            FreeMem(new SWIGTYPE_p_void(cPtr, false));
          }
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }

        /// <summary> Gets the  package for a given monitor. </summary>
        /// <param name="info">An existing info returned from the engine management interface.</param>
        /// <param name="index">The index to check at.</param>
        /// <returns>
        /// A string containing the package for a given monitor.
        /// </returns>
        internal static string GetMonitorPackage(SWIGTYPE_p_com__almevex__engine__EngineInfo info, int index) {
          nint cPtr = NativeMethods.GetMonitorPackage(SWIGTYPE_p_com__almevex__engine__EngineInfo.getCPtr(info), index);
          string ret = "";
          if (cPtr != System.IntPtr.Zero)  {
            ret = System.Runtime.InteropServices.Marshal.PtrToStringUni(cPtr);
            FreeMem(new SWIGTYPE_p_void(cPtr, false));
          }
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }

        /// <summary> Gets the fully qualified  name for a given monitor. </summary>
        /// <param name="info">An existing info returned from the engine management interface.</param>
        /// <param name="index">The index to check at.</param>
        /// <returns>
        /// A string containing the fully qualified name for a given monitor.
        /// </returns>
        internal static string GetMonitorFullyQualifiedName(SWIGTYPE_p_com__almevex__engine__EngineInfo info, int index) {
          nint cPtr = NativeMethods.GetMonitorFullyQualifiedName(SWIGTYPE_p_com__almevex__engine__EngineInfo.getCPtr(info), index);
          string ret = "";
          if (cPtr != System.IntPtr.Zero)  {
            ret = System.Runtime.InteropServices.Marshal.PtrToStringUni(cPtr);
            FreeMem(new SWIGTYPE_p_void(cPtr, false));
          }
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }

        /// <summary> Checks for whether any more Java Apps in this set. </summary>
        /// <param name="info">An existing info returned from the engine management interface.</param>
        /// <param name="index">The index to check at.</param>
        /// <returns>
        /// True if there are no more java apps left.
        /// </returns>
        internal static bool JavaAppsDone(SWIGTYPE_p_com__almevex__engine__EngineInfo info, int index) {
          // Same index protocol as MonitorsDone: read only while this returns false.
          bool ret = NativeMethods.JavaAppsDone(SWIGTYPE_p_com__almevex__engine__EngineInfo.getCPtr(info), index);
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }

        /// <summary> Gets the  name for a given Java App. </summary>
        /// <param name="info">An existing info returned from the engine management interface.</param>
        /// <param name="index">The index to check at.</param>
        /// <returns>
        /// A string containing the name for a given Java App.
        /// </returns>
        internal static string GetJavaName(SWIGTYPE_p_com__almevex__engine__EngineInfo info, int index) {
          nint cPtr = NativeMethods.GetJavaName(SWIGTYPE_p_com__almevex__engine__EngineInfo.getCPtr(info), index);
          string ret = "";
          if (cPtr != System.IntPtr.Zero)  {
            ret = System.Runtime.InteropServices.Marshal.PtrToStringUni(cPtr);
            FreeMem(new SWIGTYPE_p_void(cPtr, false));
          }
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }

        /// <summary> Gets the  package for a given Java App. </summary>
        /// <param name="info">An existing info returned from the engine management interface.</param>
        /// <param name="index">The index to check at.</param>
        /// <returns>
        /// A string containing the package for a given Java App.
        /// </returns>
        internal static string GetJavaPackage(SWIGTYPE_p_com__almevex__engine__EngineInfo info, int index) {
          nint cPtr = NativeMethods.GetJavaPackage(SWIGTYPE_p_com__almevex__engine__EngineInfo.getCPtr(info), index);
          string ret = "";
          if (cPtr != System.IntPtr.Zero)  {
            ret = System.Runtime.InteropServices.Marshal.PtrToStringUni(cPtr);
            FreeMem(new SWIGTYPE_p_void(cPtr, false));
          }
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }

        /// <summary> Gets the fully qualified  name for a given Java App. </summary>
        /// <param name="info">An existing info returned from the engine management interface.</param>
        /// <param name="index">The index to check at.</param>
        /// <returns>
        /// A string containing the fully qualified name for a given Java App.
        /// </returns>
        internal static string GetJavaFullyQualifiedName(SWIGTYPE_p_com__almevex__engine__EngineInfo info, int index) {
          nint cPtr = NativeMethods.GetJavaFullyQualifiedName(SWIGTYPE_p_com__almevex__engine__EngineInfo.getCPtr(info), index);
          string ret = "";
          if (cPtr != System.IntPtr.Zero)  {
            ret = System.Runtime.InteropServices.Marshal.PtrToStringUni(cPtr);
            FreeMem(new SWIGTYPE_p_void(cPtr, false));
          }
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }

        /// <summary> Gets the number listeners active for a given Java App. </summary>
        /// <param name="info">An existing info returned from the engine management interface.</param>
        /// <param name="index">The index to check at.</param>
        /// <returns>
        /// An unsigned integer containing the number of listeners of a given Java App.
        /// </returns>
        internal static uint GetJavaNumListeners(SWIGTYPE_p_com__almevex__engine__EngineInfo info, int index) {
          uint ret = NativeMethods.GetJavaNumListeners(SWIGTYPE_p_com__almevex__engine__EngineInfo.getCPtr(info), index);
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }

        /// <summary> Checks for whether any more contexts in this set. </summary>
        /// <param name="info">An existing info returned from the engine management interface.</param>
        /// <param name="index">The index to check at.</param>
        /// <returns>
        /// True if there are no more contexts left.
        /// </returns>
        internal static bool ContextsDone(SWIGTYPE_p_com__almevex__engine__EngineInfo info, int index) {
          // Same index protocol as MonitorsDone.
          bool ret = NativeMethods.ContextsDone(SWIGTYPE_p_com__almevex__engine__EngineInfo.getCPtr(info), index);
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }

        /// <summary> Gets the  name for a given context. </summary>
        /// <param name="info">An existing info returned from the engine management interface.</param>
        /// <param name="index">The index to check at.</param>
        /// <returns>
        /// A string containing the name for a given context.
        /// </returns>
        internal static string GetContextName(SWIGTYPE_p_com__almevex__engine__EngineInfo info, int index) {
          nint cPtr = NativeMethods.GetContextName(SWIGTYPE_p_com__almevex__engine__EngineInfo.getCPtr(info), index);
          string ret = "";
          if (cPtr != System.IntPtr.Zero)  {
            ret = System.Runtime.InteropServices.Marshal.PtrToStringUni(cPtr);
            FreeMem(new SWIGTYPE_p_void(cPtr, false));
          }
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }

        /// <summary> Gets the  package for a given context. </summary>
        /// <param name="info">An existing info returned from the engine management interface.</param>
        /// <param name="index">The index to check at.</param>
        /// <returns>
        /// A string containing the package for a given context.
        /// </returns>
        internal static string GetContextPackage(SWIGTYPE_p_com__almevex__engine__EngineInfo info, int index) {
          nint cPtr = NativeMethods.GetContextPackage(SWIGTYPE_p_com__almevex__engine__EngineInfo.getCPtr(info), index);
          string ret = "";
          if (cPtr != System.IntPtr.Zero)  {
            ret = System.Runtime.InteropServices.Marshal.PtrToStringUni(cPtr);
            FreeMem(new SWIGTYPE_p_void(cPtr, false));
          }
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }

        /// <summary> Gets the fully qualified  name for a given context. </summary>
        /// <param name="info">An existing info returned from the engine management interface.</param>
        /// <param name="index">The index to check at.</param>
        /// <returns>
        /// A string containing the fully qualified name for a given context.
        /// </returns>
        internal static string GetContextFullyQualifiedName(SWIGTYPE_p_com__almevex__engine__EngineInfo info, int index) {
          nint cPtr = NativeMethods.GetContextFullyQualifiedName(SWIGTYPE_p_com__almevex__engine__EngineInfo.getCPtr(info), index);
          string ret = "";
          if (cPtr != System.IntPtr.Zero)  {
            ret = System.Runtime.InteropServices.Marshal.PtrToStringUni(cPtr);
            FreeMem(new SWIGTYPE_p_void(cPtr, false));
          }
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }

        /// <summary> Gets the number of submonitors that a given context has. </summary>
        /// <param name="info">An existing info returned from the engine management interface.</param>
        /// <param name="index">The index to check at.</param>
        /// <returns>
        /// An unsigned integer containing the number of submonitors for a given context.
        /// </returns>
        internal static uint GetContextNumSubMonitors(SWIGTYPE_p_com__almevex__engine__EngineInfo info, int index) {
          uint ret = NativeMethods.GetContextNumSubMonitors(SWIGTYPE_p_com__almevex__engine__EngineInfo.getCPtr(info), index);
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }

        /// <summary> Gets the  queue size for a given context. </summary>
        /// <param name="info">An existing info returned from the engine management interface.</param>
        /// <param name="index">The index to check at.</param>
        /// <returns>
        /// An unsigned integer containing the  queue size.
        /// </returns>
        internal static uint GetContextQueueSize(SWIGTYPE_p_com__almevex__engine__EngineInfo info, int index) {
          uint ret = NativeMethods.GetContextQueueSize(SWIGTYPE_p_com__almevex__engine__EngineInfo.getCPtr(info), index);
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }

        /// <summary> Gets the  channels for a given context. </summary>
        /// <param name="info">An existing info returned from the engine management interface.</param>
        /// <param name="index">The index to check at.</param>
        /// <returns>
        /// A string[] of channels for a given context.
        /// </returns>
        internal static string[] GetContextChannels(SWIGTYPE_p_com__almevex__engine__EngineInfo info, int index) {
          nint cPtr = NativeMethods.GetContextChannels(SWIGTYPE_p_com__almevex__engine__EngineInfo.getCPtr(info), index);
          // As in GetChannels, no channels gives an empty array, never null.
          string[] ret = new string[0];
          if (cPtr != System.IntPtr.Zero)  {
            List<string> arr = new List<string>();
            SWIGTYPE_p_p_char charArr = new SWIGTYPE_p_p_char(cPtr, false);
            int channelIndex = 0;
            // The loop ends at the first null entry; channelIndex is separate from index, which
            // selects the context.
            while(!CharArrayDone(charArr, channelIndex))
            {
              arr.Add(GetFromCharArray(charArr, channelIndex));
              channelIndex++;
            }
            ret = arr.ToArray();
          }
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }

        /// <summary> Checks for whether any more receivers in this set. </summary>
        /// <param name="info">An existing info returned from the engine management interface.</param>
        /// <param name="index">The index to check at.</param>
        /// <returns>
        /// True if there are no more receivers left.
        /// </returns>
        internal static bool ReceiversDone(SWIGTYPE_p_com__almevex__engine__EngineInfo info, int index) {
          // Same index protocol as MonitorsDone.
          bool ret = NativeMethods.ReceiversDone(SWIGTYPE_p_com__almevex__engine__EngineInfo.getCPtr(info), index);
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }

        /// <summary> Checks for whether any more plugin receivers in this set. </summary>
        /// <param name="info">An existing info returned from the engine management interface.</param>
        /// <param name="index">The index to check at.</param>
        /// <returns>
        /// True if there are no more plugin receivers left.
        /// </returns>
        internal static bool PluginReceiversDone(SWIGTYPE_p_com__almevex__engine__EngineInfo info, int index) {
          // Plugin receivers have their own index space, separate from ReceiversDone.
          bool ret = NativeMethods.PluginReceiversDone(SWIGTYPE_p_com__almevex__engine__EngineInfo.getCPtr(info), index);
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }

        /// <summary> Gets the  name for a given receiver. </summary>
        /// <param name="info">An existing info returned from the engine management interface.</param>
        /// <param name="index">The index to check at.</param>
        /// <returns>
        /// A string containing the name for a given receiver.
        /// </returns>
        internal static string GetReceiverName(SWIGTYPE_p_com__almevex__engine__EngineInfo info, int index) {
          nint cPtr = NativeMethods.GetReceiverName(SWIGTYPE_p_com__almevex__engine__EngineInfo.getCPtr(info), index);
          string ret = "";
          if (cPtr != System.IntPtr.Zero)  {
            ret = System.Runtime.InteropServices.Marshal.PtrToStringUni(cPtr);
            FreeMem(new SWIGTYPE_p_void(cPtr, false));
          }
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }

        /// <summary> Gets the  address for a given receiver. </summary>
        /// <param name="info">An existing info returned from the engine management interface.</param>
        /// <param name="index">The index to check at.</param>
        /// <returns>
        /// A string containing the address for a given receiver.
        /// </returns>
        internal static string GetReceiverAddress(SWIGTYPE_p_com__almevex__engine__EngineInfo info, int index) {
          nint cPtr = NativeMethods.GetReceiverAddress(SWIGTYPE_p_com__almevex__engine__EngineInfo.getCPtr(info), index);
          string ret = "";
          if (cPtr != System.IntPtr.Zero)  {
            ret = System.Runtime.InteropServices.Marshal.PtrToStringUni(cPtr);
            FreeMem(new SWIGTYPE_p_void(cPtr, false));
          }
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }

        /// <summary> Gets the  package for a given receiver. </summary>
        /// <param name="info">An existing info returned from the engine management interface.</param>
        /// <param name="index">The index to check at.</param>
        /// <returns>
        /// A string containing the package for a given receiver.
        /// </returns>
        internal static string GetReceiverPackage(SWIGTYPE_p_com__almevex__engine__EngineInfo info, int index) {
          nint cPtr = NativeMethods.GetReceiverPackage(SWIGTYPE_p_com__almevex__engine__EngineInfo.getCPtr(info), index);
          string ret = "";
          if (cPtr != System.IntPtr.Zero)  {
            ret = System.Runtime.InteropServices.Marshal.PtrToStringUni(cPtr);
            FreeMem(new SWIGTYPE_p_void(cPtr, false));
          }
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }

        /// <summary> Gets the fully qualified  name for a given receiver. </summary>
        /// <param name="info">An existing info returned from the engine management interface.</param>
        /// <param name="index">The index to check at.</param>
        /// <returns>
        /// A string containing the fully qualified name for a given receiver.
        /// </returns>
        internal static string GetReceiverFullyQualifiedName(SWIGTYPE_p_com__almevex__engine__EngineInfo info, int index) {
          nint cPtr = NativeMethods.GetReceiverFullyQualifiedName(SWIGTYPE_p_com__almevex__engine__EngineInfo.getCPtr(info), index);
          string ret = "";
          if (cPtr != System.IntPtr.Zero)  {
            ret = System.Runtime.InteropServices.Marshal.PtrToStringUni(cPtr);
            FreeMem(new SWIGTYPE_p_void(cPtr, false));
          }
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }

        /// <summary> Gets the  queue size for a given receiver. </summary>
        /// <param name="info">An existing info returned from the engine management interface.</param>
        /// <param name="index">The index to check at.</param>
        /// <returns>
        /// An unsigned integer containing the  queue size.
        /// </returns>
        internal static uint GetReceiverQueueSize(SWIGTYPE_p_com__almevex__engine__EngineInfo info, int index) {
          uint ret = NativeMethods.GetReceiverQueueSize(SWIGTYPE_p_com__almevex__engine__EngineInfo.getCPtr(info), index);
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }

        /// <summary> Gets the  channels for a given receiver. </summary>
        /// <param name="info">An existing info returned from the engine management interface.</param>
        /// <param name="index">The index to check at.</param>
        /// <returns>
        /// A string[] of channels for a given receiver.
        /// </returns>
        internal static string[] GetReceiverChannels(SWIGTYPE_p_com__almevex__engine__EngineInfo info, int index) {
          nint cPtr = NativeMethods.GetReceiverChannels(SWIGTYPE_p_com__almevex__engine__EngineInfo.getCPtr(info), index);
          string[] ret = new string[0];
          if (cPtr != System.IntPtr.Zero)  {
            List<string> arr = new List<string>();
            SWIGTYPE_p_p_char charArr = new SWIGTYPE_p_p_char(cPtr, false);
            int channelIndex = 0;
            // Ends at the first null entry; channelIndex walks the channel list, index picks the
            // receiver.
            while(!CharArrayDone(charArr, channelIndex))
            {
              arr.Add(GetFromCharArray(charArr, channelIndex));
              channelIndex++;
            }
            ret = arr.ToArray();
          }
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }


        /// <summary> Gets the  name for a given plugin receiver. </summary>
        /// <param name="info">An existing info returned from the engine management interface.</param>
        /// <param name="index">The index to check at.</param>
        /// <returns>
        /// A string containing the name for a given receiver.
        /// </returns>
        internal static string GetPluginReceiverName(SWIGTYPE_p_com__almevex__engine__EngineInfo info, int index) {
          nint cPtr = NativeMethods.GetPluginReceiverName(SWIGTYPE_p_com__almevex__engine__EngineInfo.getCPtr(info), index);
          string ret = "";
          if (cPtr != System.IntPtr.Zero)  {
            ret = System.Runtime.InteropServices.Marshal.PtrToStringUni(cPtr);
            FreeMem(new SWIGTYPE_p_void(cPtr, false));
          }
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }

        /// <summary> Gets the  package for a given plugin receiver. </summary>
        /// <param name="info">An existing info returned from the engine management interface.</param>
        /// <param name="index">The index to check at.</param>
        /// <returns>
        /// A string containing the package for a given plugin receiver.
        /// </returns>
        internal static string GetPluginReceiverPackage(SWIGTYPE_p_com__almevex__engine__EngineInfo info, int index) {
          nint cPtr = NativeMethods.GetPluginReceiverPackage(SWIGTYPE_p_com__almevex__engine__EngineInfo.getCPtr(info), index);
          string ret = "";
          if (cPtr != System.IntPtr.Zero)  {
            ret = System.Runtime.InteropServices.Marshal.PtrToStringUni(cPtr);
            FreeMem(new SWIGTYPE_p_void(cPtr, false));
          }
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }

        /// <summary> Gets the fully qualified  name for a given plugin receiver. </summary>
        /// <param name="info">An existing info returned from the engine management interface.</param>
        /// <param name="index">The index to check at.</param>
        /// <returns>
        /// A string containing the fullyqualified plugin name for a given receiver.
        /// </returns>
        internal static string GetPluginReceiverFullyQualifiedName(SWIGTYPE_p_com__almevex__engine__EngineInfo info, int index) {
          nint cPtr = NativeMethods.GetPluginReceiverFullyQualifiedName(SWIGTYPE_p_com__almevex__engine__EngineInfo.getCPtr(info), index);
          string ret = "";
          if (cPtr != System.IntPtr.Zero)  {
            ret = System.Runtime.InteropServices.Marshal.PtrToStringUni(cPtr);
            FreeMem(new SWIGTYPE_p_void(cPtr, false));
          }
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }

        /// <summary> Gets the  queue size for a given plugin receiver. </summary>
        /// <param name="info">An existing info returned from the engine management interface.</param>
        /// <param name="index">The index to check at.</param>
        /// <returns>
        /// An unsigned integer with the queue size of a plugin receiver.
        /// </returns>
        internal static uint GetPluginReceiverQueueSize(SWIGTYPE_p_com__almevex__engine__EngineInfo info, int index) {
          uint ret = NativeMethods.GetPluginReceiverQueueSize(SWIGTYPE_p_com__almevex__engine__EngineInfo.getCPtr(info), index);
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }

        /// <summary> Gets the  channels for a given plugin receiver. </summary>
        /// <param name="info">An existing info returned from the engine management interface.</param>
        /// <param name="index">The index to check at.</param>
        /// <returns>
        /// A string[] that contains the plugin receiver channels for the given plugin receiver.
        /// </returns>
        internal static string[] GetPluginReceiverChannels(SWIGTYPE_p_com__almevex__engine__EngineInfo info, int index) {
          nint cPtr = NativeMethods.GetPluginReceiverChannels(SWIGTYPE_p_com__almevex__engine__EngineInfo.getCPtr(info), index);
          string[] ret = new string[0];
          if (cPtr != System.IntPtr.Zero)  {
            List<string> arr = new List<string>();
            SWIGTYPE_p_p_char charArr = new SWIGTYPE_p_p_char(cPtr, false);
            int channelIndex = 0;
            // Ends at the first null entry; channelIndex walks the channel list, index picks the
            // plugin receiver.
            while(!CharArrayDone(charArr, channelIndex))
            {
              arr.Add(GetFromCharArray(charArr, channelIndex));
              channelIndex++;
            }
            ret = arr.ToArray();
          }
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }

        /// <summary> Checks for whether any more event types in this set. </summary>
        /// <param name="info">An existing info returned from the engine management interface.</param>
        /// <param name="index">The index to check at.</param>
        /// <returns>
        /// True if there are no more event types left.
        /// </returns>
        internal static bool EventTypesDone(SWIGTYPE_p_com__almevex__engine__EngineInfo info, int index) {
          // Same index protocol as MonitorsDone.
          bool ret = NativeMethods.EventTypesDone(SWIGTYPE_p_com__almevex__engine__EngineInfo.getCPtr(info), index);
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }

        /// <summary> Gets the  name for a given event type. </summary>
        /// <param name="info">An existing info returned from the engine management interface.</param>
        /// <param name="index">The index to check at.</param>
        /// <returns>
        /// A string containing the name for a given event type.
        /// </returns>
        internal static string GetEventTypeName(SWIGTYPE_p_com__almevex__engine__EngineInfo info, int index) {
          nint cPtr = NativeMethods.GetEventTypeName(SWIGTYPE_p_com__almevex__engine__EngineInfo.getCPtr(info), index);
          string ret = "";
          if (cPtr != System.IntPtr.Zero)  {
            ret = System.Runtime.InteropServices.Marshal.PtrToStringUni(cPtr);
            FreeMem(new SWIGTYPE_p_void(cPtr, false));
          }
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }

        /// <summary> Gets the  package for a given event type. </summary>
        /// <param name="info">An existing info returned from the engine management interface.</param>
        /// <param name="index">The index to check at.</param>
        /// <returns>
        /// A string containing the package for a given event type.
        /// </returns>
        internal static string GetEventTypePackage(SWIGTYPE_p_com__almevex__engine__EngineInfo info, int index) {
          nint cPtr = NativeMethods.GetEventTypePackage(SWIGTYPE_p_com__almevex__engine__EngineInfo.getCPtr(info), index);
          string ret = "";
          if (cPtr != System.IntPtr.Zero)  {
            ret = System.Runtime.InteropServices.Marshal.PtrToStringUni(cPtr);
            FreeMem(new SWIGTYPE_p_void(cPtr, false));
          }
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }

        /// <summary> Gets the fully qualified  name for a given event type. </summary>
        /// <param name="info">An existing info returned from the engine management interface.</param>
        /// <param name="index">The index to check at.</param>
        /// <returns>
        /// A string containing the fully qualified name for a given event type.
        /// </returns>
        internal static string GetEventTypeFullyQualifiedName(SWIGTYPE_p_com__almevex__engine__EngineInfo info, int index) {
          nint cPtr = NativeMethods.GetEventTypeFullyQualifiedName(SWIGTYPE_p_com__almevex__engine__EngineInfo.getCPtr(info), index);
          string ret = "";
          if (cPtr != System.IntPtr.Zero)  {
            ret = System.Runtime.InteropServices.Marshal.PtrToStringUni(cPtr);
            FreeMem(new SWIGTYPE_p_void(cPtr, false));
          }
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }

        /// <summary> Gets the number of event templates for a given event type. </summary>
        /// <param name="info">An existing info returned from the engine management interface.</param>
        /// <param name="index">The index to check at.</param>
        /// <returns>
        /// An unsigned integer containing the number of event templates for a given event type.
        /// </returns>
        internal static uint GetEventTypeNumEventTemplates(SWIGTYPE_p_com__almevex__engine__EngineInfo info, int index) {
          uint ret = NativeMethods.GetEventTypeNumEventTemplates(SWIGTYPE_p_com__almevex__engine__EngineInfo.getCPtr(info), index);
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }

        /// <summary> Checks for whether any more timers in this set. </summary>
        /// <param name="info">An existing info returned from the engine management interface.</param>
        /// <param name="index">The index to check at.</param>
        /// <returns>
        /// True if there are no more timers left.
        /// </returns>
        internal static bool TimersDone(SWIGTYPE_p_com__almevex__engine__EngineInfo info, int index) {
          // Same index protocol as MonitorsDone.
          bool ret = NativeMethods.TimersDone(SWIGTYPE_p_com__almevex__engine__EngineInfo.getCPtr(info), index);
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }

        /// <summary> Gets the  name for a given timer. </summary>
        /// <param name="info">An existing info returned from the engine management interface.</param>
        /// <param name="index">The index to check at.</param>
        /// <returns>
        /// A string containing the name for a given timer.
        /// </returns>
        internal static string GetTimerName(SWIGTYPE_p_com__almevex__engine__EngineInfo info, int index) {
          nint cPtr = NativeMethods.GetTimerName(SWIGTYPE_p_com__almevex__engine__EngineInfo.getCPtr(info), index);
          string ret = "";
          if (cPtr != System.IntPtr.Zero)  {
            ret = System.Runtime.InteropServices.Marshal.PtrToStringUni(cPtr);
            FreeMem(new SWIGTYPE_p_void(cPtr, false));
          }
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }

        /// <summary> Gets the  package for a given timer. </summary>
        /// <param name="info">An existing info returned from the engine management interface.</param>
        /// <param name="index">The index to check at.</param>
        /// <returns>
        /// A string containing the package for a given timer.
        /// </returns>
        internal static string GetTimerPackage(SWIGTYPE_p_com__almevex__engine__EngineInfo info, int index) {
          nint cPtr = NativeMethods.GetTimerPackage(SWIGTYPE_p_com__almevex__engine__EngineInfo.getCPtr(info), index);
          string ret = "";
          if (cPtr != System.IntPtr.Zero)  {
            ret = System.Runtime.InteropServices.Marshal.PtrToStringUni(cPtr);
            FreeMem(new SWIGTYPE_p_void(cPtr, false));
          }
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }

        /// <summary> Gets the fully qualified  name for a given timer. </summary>
        /// <param name="info">An existing info returned from the engine management interface.</param>
        /// <param name="index">The index to check at.</param>
        /// <returns>
        /// A string containing the fully qualified name for a given timer.
        /// </returns>
        internal static string GetTimerFullyQualifiedName(SWIGTYPE_p_com__almevex__engine__EngineInfo info, int index) {
          nint cPtr = NativeMethods.GetTimerFullyQualifiedName(SWIGTYPE_p_com__almevex__engine__EngineInfo.getCPtr(info), index);
          string ret = "";
          if (cPtr != System.IntPtr.Zero)  {
            ret = System.Runtime.InteropServices.Marshal.PtrToStringUni(cPtr);
            FreeMem(new SWIGTYPE_p_void(cPtr, false));
          }
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }

        /// <summary> Gets the number of timers that this information class has. </summary>
        /// <param name="info">An existing info returned from the engine management interface.</param>
        /// <param name="index">The index to check at.</param>
        /// <returns>
        /// An unsigned integer containing the number of timers.
        /// </returns>
        internal static uint GetTimerNumTimers(SWIGTYPE_p_com__almevex__engine__EngineInfo info, int index) {
          uint ret = NativeMethods.GetTimerNumTimers(SWIGTYPE_p_com__almevex__engine__EngineInfo.getCPtr(info), index);
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }

        /// <summary> Checks for whether any more Aggregates in this set. </summary>
        /// <param name="info">An existing info returned from the engine management interface.</param>
        /// <param name="index">The index to check at.</param>
        /// <returns>
        /// True if there are no more Aggregates left.
        /// </returns>
        internal static bool AggregatesDone(SWIGTYPE_p_com__almevex__engine__EngineInfo info, int index) {
          // Same index protocol as MonitorsDone.
          bool ret = NativeMethods.AggregatesDone(SWIGTYPE_p_com__almevex__engine__EngineInfo.getCPtr(info), index);
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }

        /// <summary> Gets the  name for a given Aggregate. </summary>
        /// <param name="info">An existing info returned from the engine management interface.</param>
        /// <param name="index">The index to check at.</param>
        /// <returns>
        /// A string containing the name for a given Aggregate.
        /// </returns>
        internal static string GetAggregateName(SWIGTYPE_p_com__almevex__engine__EngineInfo info, int index) {
          nint cPtr = NativeMethods.GetAggregateName(SWIGTYPE_p_com__almevex__engine__EngineInfo.getCPtr(info), index);
          string ret = "";
          if (cPtr != System.IntPtr.Zero)  {
            ret = System.Runtime.InteropServices.Marshal.PtrToStringUni(cPtr);
            FreeMem(new SWIGTYPE_p_void(cPtr, false));
          }
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }

        /// <summary> Gets the  package for a given Aggregate. </summary>
        /// <param name="info">An existing info returned from the engine management interface.</param>
        /// <param name="index">The index to check at.</param>
        /// <returns>
        /// A string containing the package for a given Aggregate.
        /// </returns>
        internal static string GetAggregatePackage(SWIGTYPE_p_com__almevex__engine__EngineInfo info, int index) {
          nint cPtr = NativeMethods.GetAggregatePackage(SWIGTYPE_p_com__almevex__engine__EngineInfo.getCPtr(info), index);
          string ret = "";
          if (cPtr != System.IntPtr.Zero)  {
            ret = System.Runtime.InteropServices.Marshal.PtrToStringUni(cPtr);
            FreeMem(new SWIGTYPE_p_void(cPtr, false));
          }
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }

        /// <summary> Gets the fully qualified  name for a given Aggregate. </summary>
        /// <param name="info">An existing info returned from the engine management interface.</param>
        /// <param name="index">The index to check at.</param>
        /// <returns>
        /// A string containing the fully qualified name for a given Aggregate.
        /// </returns>
        internal static string GetAggregateFullyQualifiedName(SWIGTYPE_p_com__almevex__engine__EngineInfo info, int index) {
          nint cPtr = NativeMethods.GetAggregateFullyQualifiedName(SWIGTYPE_p_com__almevex__engine__EngineInfo.getCPtr(info), index);
          string ret = "";
          if (cPtr != System.IntPtr.Zero)  {
            ret = System.Runtime.InteropServices.Marshal.PtrToStringUni(cPtr);
            FreeMem(new SWIGTYPE_p_void(cPtr, false));
          }
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }

        /// <summary> Deletes an engine info object. </summary>
        /// <param name="info">The object to delete.</param>
        internal static void DeleteInfo(SWIGTYPE_p_com__almevex__engine__EngineInfo info) {
          NativeMethods.DeleteInfo(SWIGTYPE_p_com__almevex__engine__EngineInfo.getCPtr(info));
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
        }

       /// <summary> Converts a engine stat object to a string for display. </summary>
        /// <param name="engStat">An existing engine status object.</param>
        /// <returns>
        /// A string containing the status in key value pairs in StatusIterator.
        /// </returns>
        internal static string GetEngineStatusDisplayString(SWIGTYPE_p_com__almevex__engine__EngineStatus engStat) {
          nint cPtr = NativeMethods.GetEngineStatusDisplayString(SWIGTYPE_p_com__almevex__engine__EngineStatus.getCPtr(engStat));
          string ret = "";
          if (cPtr != System.IntPtr.Zero)  {
            // Copied before FreeMem; a zero pointer gives "".
            ret = System.Runtime.InteropServices.Marshal.PtrToStringUni(cPtr);
            FreeMem(new SWIGTYPE_p_void(cPtr, false));
          }
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }


        /// <summary> Deletes an Engine status object that was preivously generated. </summary>
        /// <param name="engStat">The engine status object to delete.</param>
        internal static void DeleteStatus(SWIGTYPE_p_com__almevex__engine__EngineStatus engStat) {
          NativeMethods.DeleteStatus(SWIGTYPE_p_com__almevex__engine__EngineStatus.getCPtr(engStat));
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
        }

        /// <summary> Gets an iterator from an existing engine status object. </summary>
        /// <param name="engStat">An existing engine status object.</param>
        /// <returns>
        /// An iterator for iterating over engine stats.
        /// </returns>
        internal static SWIGTYPE_p_com__almevex__engine__EngineStatus__StatusIterator GetEngineStatusIterator(SWIGTYPE_p_com__almevex__engine__EngineStatus engStat) {
          // Zero becomes null. A typical walk is ValidStatusIterator, then the first and second
          // getters, then NextStatusIterator, ending with DeleteStatusIterator.
          nint cPtr = NativeMethods.GetEngineStatusIterator(SWIGTYPE_p_com__almevex__engine__EngineStatus.getCPtr(engStat));
          SWIGTYPE_p_com__almevex__engine__EngineStatus__StatusIterator ret = (cPtr == System.IntPtr.Zero) ? null : new SWIGTYPE_p_com__almevex__engine__EngineStatus__StatusIterator(cPtr, false);
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }

        /// <summary> Deletes a status iterator. </summary>
        /// <param name="statusIterator">The iterator to delete.</param>
        internal static void DeleteStatusIterator(SWIGTYPE_p_com__almevex__engine__EngineStatus__StatusIterator statusIterator) {
          NativeMethods.DeleteStatusIterator(SWIGTYPE_p_com__almevex__engine__EngineStatus__StatusIterator.getCPtr(statusIterator));
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
        }

        /// <summary> Moves to the next element in a status iterator. </summary>
        /// <param name="statusIterator">The existing status iterator.</param>
        internal static void NextStatusIterator(SWIGTYPE_p_com__almevex__engine__EngineStatus__StatusIterator statusIterator) {
          NativeMethods.NextStatusIterator(SWIGTYPE_p_com__almevex__engine__EngineStatus__StatusIterator.getCPtr(statusIterator));
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
        }

        /// <summary> Checks whether the status iterator is valid. </summary>
        /// <param name="statusIterator">A status iterator.</param>
        /// <returns>
        /// True if it's a valid status iterator.
        /// </returns>
        internal static bool ValidStatusIterator(SWIGTYPE_p_com__almevex__engine__EngineStatus__StatusIterator statusIterator) {
          // Test this before each read; the getters assume a valid position.
          bool ret = NativeMethods.ValidStatusIterator(SWIGTYPE_p_com__almevex__engine__EngineStatus__StatusIterator.getCPtr(statusIterator));
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }

        /// <summary> Gets the first value in a status iterator. </summary>
        /// <param name="statusIterator">an existing status iterator.</param>
        /// <returns>
        /// The first value in the status iterator.
        /// </returns>
        internal static string GetFirstStatusIterator(SWIGTYPE_p_com__almevex__engine__EngineStatus__StatusIterator statusIterator) {
          nint cPtr = NativeMethods.GetFirstStatusIterator(SWIGTYPE_p_com__almevex__engine__EngineStatus__StatusIterator.getCPtr(statusIterator));
          string ret = "";
          if (cPtr != System.IntPtr.Zero)  {
            ret = System.Runtime.InteropServices.Marshal.PtrToStringUni(cPtr);
            FreeMem(new SWIGTYPE_p_void(cPtr, false));
          }
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }

        /// <summary> Gets the second value in the iterator. </summary>
        /// <param name="statusIterator">An existing status iterator.</param>
        /// <returns>
        /// The second value in the status iterator.
        /// </returns>
        internal static string GetSecondStatusIterator(SWIGTYPE_p_com__almevex__engine__EngineStatus__StatusIterator statusIterator) {
          nint cPtr = NativeMethods.GetSecondStatusIterator(SWIGTYPE_p_com__almevex__engine__EngineStatus__StatusIterator.getCPtr(statusIterator));
          string ret = "";
          if (cPtr != System.IntPtr.Zero)  {
            ret = System.Runtime.InteropServices.Marshal.PtrToStringUni(cPtr);
            FreeMem(new SWIGTYPE_p_void(cPtr, false));
          }
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }

        /// <summary> Sets the current log level for the engine. This is exposed through this
        /// interface so that you can make calls to it without loading the ALTERenginePackage DLL. </summary>
        /// <param name="level">The log level to set for the engine (sets the log level in the engine itself)
        /// after EngineInit has been called.</param>
        internal static void SetLogLevel(LogLevel level) {
          // The LogLevel crosses as its integer value, so the enum values must match the native
          // levels.
          NativeMethods.SetLogLevel((int)level);
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
        }

        /// <summary> Sets the current log file for the engine. This is exposed through this interface so that
        /// you can make calls to it without loading the ALTERenginePackage DLL. It consumes a log file name
        /// to which to write the output. </summary>
        /// <param name="filename">The filename to write log information to. This file will be chmodded with 0666
        /// so it can be used by both root and almevex users.</param>
        /// <param name="truncate">True for truncating the log file when opening it.</param>
        /// <param name="utf8">True if untranslated lines are output in utf8, false otherwise.</param>
        internal static void SetLogFile(string filename, bool truncate, bool utf8) {
          NativeMethods.SetLogFile__SWIG_0(filename, truncate, utf8);
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
        }
        internal static void SetLogFile(string filename, bool truncate) {
          // The two-argument overload uses a separate native entry and leaves the UTF-8 choice to
          // the native default.
          NativeMethods.SetLogFile__SWIG_1(filename, truncate);
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
        }

        /// <summary> Gets the file descriptor for engine log output. </summary>
        /// <remarks>
        /// This is to allow AppSight and other file monitoring programs to monitor engine output. Engine
        /// log messages are being written into the file descriptor in a text format but
        /// untranslated strings are asynchronously written using the standard stdout_fd
        /// (and are dependent on the locale). Cross platform clients can set the locale
        /// to UTF-8 using the standard "setlocale(LC_MESSAGES, "utf8.locale")" (or any other locale).
        ///
        /// Implementation note: currently this routine does an internal flush of all data to this file
        /// descriptor transparently to the caller. </remarks>
        /// <returns>an file descriptor for the engine file log output.</returns>
        internal static int GetLogFD() {
          int ret = NativeMethods.GetLogFD();
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }

        /// <summary> Sets the pthread mutex to use for the log file writes. </summary>
        /// <param name="mutex">The pthread mutex to use.</param>
        internal static void SetLogMutex(SWIGTYPE_p_void mutex) {
          NativeMethods.SetLogMutex(SWIGTYPE_p_void.getCPtr(mutex));
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
        }

        /// <summary> Supports log file reopening. </summary>
        /// <remarks>The next time a log operation is attempted the log will be reopened
        /// and any remaining data flushed to the log. This is done to support external logrotation. </remarks>
        internal static void ReOpenLog() {
          NativeMethods.ReOpenLog();
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
        }

        /// <summary> Converts a standard .NET ASSCII string to the Almevex internal UTF-8 format that must
        /// be used in the language and Almevex object string members. </summary>
        /// <param name="s">Standard (non-UTF-8) string to convert.</param>
        /// <returns>String Converted to UTF-8.</returns>
        internal static string ConvertToUTF8(string s) {
          // The strings are marshalled by interop in both directions, so there is no native buffer
          // to free here, unlike the nint-returning getters.
          string ret = NativeMethods.ConvertToUTF8(s);
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }

        /// <summary> Converts a .NET UTF-8 format string to a standard .NET ASCII string. </summary>
        /// <param name="s">UTF-8 string to convert.</param>
        /// <returns>string Converted to Unicode.</returns>
        internal static string ConvertFromUTF8(string s) {
          string ret = NativeMethods.ConvertFromUTF8(s);
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }


        /// <summary>This routine is used to delete structures allocated when you call ConvertWithoutRedStone</summary>
        /// <param name="str">the converted string returned from ConvertToUTF8NoStone</param>
        private static void Char8free(string str) {
          NativeMethods.Char8free(str);
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
        }

        /// <summary> Creates an instance of Event from a string representation. </summary>
        /// <param name="eventString">The event in string format.</param>
        /// <param name="channelString">The channel to use to set the channel argument of the event.</param>
        /// <returns>An event type of Event that is the result of parsing the given string.</returns>
        internal static SWIGTYPE_p_com__almevex__event__Event CreateEvent(string eventString, string channelString) {
          nint cPtr = NativeMethods.CreateEvent(eventString, channelString);
          // Zero becomes null; a created event is released with DeleteEvent.
          SWIGTYPE_p_com__almevex__event__Event ret = (cPtr == System.IntPtr.Zero) ? null : new SWIGTYPE_p_com__almevex__event__Event(cPtr, false);
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }

        /// <summary> Delete an Event created by CreateEvent function. </summary>
        /// <param name="ev">The event data.</param>
        internal static void DeleteEvent(SWIGTYPE_p_com__almevex__event__Event ev) {
          NativeMethods.DeleteEvent(SWIGTYPE_p_com__almevex__event__Event.getCPtr(ev));
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
        }

        /// <summary> Deletes an event supplier created with the Almevex.Event.EventSupplier class. </summary>
        /// <remarks>
        /// Note this routine should only be called when all users have been informed that
        /// the given event supplier is about to disappear. Also note that event suppliers
        /// must ALWAYS be allocated on the heap, stack allocation will usually cause a core dump.
        /// </remarks>
        /// <param name="evsup">
        /// The supplier to delete, assumed to be heap allocated.
        /// </param>
        internal static void DeleteEventSupplier(EventSupplier evsup) {
          NativeMethods.DeleteEventSupplier(EventSupplier.getCPtr(evsup));
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
        }

        /// <summary> Intializes and sets up Almevex engine management but not send or receive. </summary>
        /// <remarks>This should be called before any calls to other routines in EngineManagement.cs. If this
        /// routine is used to initialize the engine instead of EngineInit, then this environment will not be
        /// able to send or receive events. If you call this routine almevexWorkDir is assumed to be set in
        /// the ALMEVEX_RUNTIME_HOME environment variable. </remarks>
        /// <param name="processName">The name to use for this process.</param>
        /// <remarks>This routine is considered a private routine and shouldn't be called, it's
        /// called from EngineInitMsg instead.
        /// </remarks>
        internal static void privateEngineInit(string processName) {
          NativeMethods.privateEngineInit__SWIG_0(processName);
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
        }
        internal static void privateEngineInit() {
          // Without a process name the native default is used.
          NativeMethods.privateEngineInit__SWIG_1();
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
        }

        /// <summary> Intializes and sets up Almevex engine management. This should be called before any calls to
        /// other routines in EngineManagement.cs. </summary>
        /// <param name="processName">The name to use for this process.</param>
        /// <param name="initMessaging">If true, will initialize all messaging contexts.</param>
        /// <remarks>This routine is considered a private routine and shouldn't be called, it's
        /// called from EngineInitMsg instead.
        /// If you call this routine ALMEVEX_WORK_DIR is assumed to be set in the environment. </remarks>
        internal static void privateEngineInitMsg(string processName, bool initMessaging) {
          NativeMethods.privateEngineInitMsg__SWIG_0(processName, initMessaging);
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
        }
        internal static void privateEngineInitMsg(string processName) {
          // Without the messaging flag the native default applies; EngineInit always calls the
          // two-argument form.
          NativeMethods.privateEngineInitMsg__SWIG_1(processName);
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
        }

        /// <summary> Shuts down all the structures and deletes any remaining structures initialized in
        /// EngineInit </summary>
        /// <remarks>
        /// This routine is considered a private routine and shouldn't be called, it's
        /// called from API.EngineShutdown instead.
        /// </remarks>
        internal static void privateEngineShutdown() {
          NativeMethods.privateEngineShutdown();
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
        }

        /// <summary> Connects to the engine at the given location. Only needs to be called once per engine
        /// to receive all plugins loaded into said engine.</summary>
        /// <remarks>The engine doesn't need to be initialized for this call to succeed, if it isn't
        /// it
        /// will be initialized on call to this method.  Attempting to connect before calling
        /// EngineInit can throw a EngineConnectionRefusedException in AppSight
        /// Client. However, EngineManagement methods can check
        /// EngineIsInitialized (especially those that use the remote connection) to ensure
        /// the client is initialized before connecting.
        /// Additionally, if the engine is shutting down this can thrown a EngineConnectionTerminatedException. If it was shut down before
        /// this call it will throw EngineException. Also
        /// note that currently passing "" or null into the host argument will cause a null pointer
        /// exception this will be changed to indicate it was an invalid argument.
        /// Any errors thrown by this routine are not documented in the doxygen API for this method.</remarks>
        /// <param name="host">The host name to connect to</param>
        /// <param name="port">The port number to connect to</param>
        /// <param name="disconnectSlowReceiver">If true will disconnect slow receivers (ones who aren't, say, reading from the
        /// socket), otherwise false to queue up events for this receiver on engine side until a buffer
        /// size (currently it's 10485760 bytes) is reached at which time events will be removed from the
        /// queue.</param>
        /// <param name="processName">A name to associate with the connecting process, this appears in the
        /// various UI based applications. Note that if you pass "" the actual process name will be
        /// used</param>
        /// <returns>An engine management structure that can be used to control events and certain monitor
        /// creation operations on this engine</returns>
        internal static EngineManagement privateConnectToEngine(string host, ushort port, bool disconnectSlowReceiver, string processName) {
          nint cPtr = NativeMethods.privateConnectToEngine__SWIG_0(host, port, disconnectSlowReceiver, processName);
          // A zero pointer gives null with no exception unless the native side left one pending.
          // The true flag, where every array and iterator wrapper in this class passes false,
          // marks the EngineManagement proxy as owning its native object.
          EngineManagement ret = (cPtr == System.IntPtr.Zero) ? null : new EngineManagement(cPtr, true);
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }
        internal static EngineManagement privateConnectToEngine(string host, ushort port, bool disconnectSlowReceiver) {
          nint cPtr = NativeMethods.privateConnectToEngine__SWIG_1(host, port, disconnectSlowReceiver);
          // The overload without a process name calls a separate native entry, so the name is left
          // to the native default.
          EngineManagement ret = (cPtr == System.IntPtr.Zero) ? null : new EngineManagement(cPtr, true);
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }
        internal static EngineManagement privateConnectToEngine(string host, ushort port) {
          nint cPtr = NativeMethods.privateConnectToEngine__SWIG_2(host, port);
          // Neither disconnectSlowReceiver nor a process name is passed; both take the native
          // defaults.
          EngineManagement ret = (cPtr == System.IntPtr.Zero) ? null : new EngineManagement(cPtr, true);
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }

        /// <summary> Connects to the engine at the given location in a receive-only fashion. Only needs to be called once per
        /// engine to receive all plugins loaded into said engine.</summary>
        /// <remarks>The engine doesn't need to be initialized for this call to succeed, if it isn't
        /// it
        /// will be initialized on call to this method.  Attempting to connect before calling
        /// EngineInit can throw a EngineConnectionRefusedException in AppSight
        /// Client. However, EngineManagement methods can check
        /// EngineIsInitialized (especially those that use the remote connection) to ensure
        /// the client is initialized before connecting.
        /// Additionally, if the engine is shutting down this can thrown a EngineConnectionTerminatedException. If it was shut down before
        /// this call it will throw EngineException. Also
        /// note that currently passing "" or null into the host argument will cause a null pointer
        /// exception this will be changed to indicate it was an invalid argument.
        /// Any errors thrown by this routine are not documented in the doxygen API for this method.</remarks>
        /// <param name="host">The host name to connect to</param>
        /// <param name="port">The port number to connect to</param>
        /// <param name="processName">A name to associate with the connecting process, this appears in the
        /// various UI based applications. Note that if you pass "" the actual process name will be
        /// used</param>
        /// <returns>An engine management structure that can be used to control events and certain monitor
        /// creation operations on this engine, or at minimum to receive events.
        /// Note all management methods of this class will not work with an EngineManagement object that is created by calling ConnectToEngineReceiveOnly,
        /// as that method blindly assumes it's connecting to the right engine and doesn't connect up the event channels.</returns>
        internal static EngineManagement privateConnectToEngineReceiveOnly(string host, ushort port, string processName) {
          nint cPtr = NativeMethods.privateConnectToEngineReceiveOnly__SWIG_0(host, port, processName);
          // Same ownership rule as privateConnectToEngine: the returned proxy owns the native
          // connection.
          EngineManagement ret = (cPtr == System.IntPtr.Zero) ? null : new EngineManagement(cPtr, true);
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }
        internal static EngineManagement privateConnectToEngineReceiveOnly(string host, ushort port) {
          nint cPtr = NativeMethods.privateConnectToEngineReceiveOnly__SWIG_1(host, port);
          // Without a process name the native default name is used.
          EngineManagement ret = (cPtr == System.IntPtr.Zero) ? null : new EngineManagement(cPtr, true);
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }

        /// <summary> Connects to the engine at the given location in monitor only mode. Only needs to be
        /// called once per engine to receive all plugins loaded into said engine.</summary>
        /// <remarks>The engine doesn't need to be initialized for this call to succeed, if it isn't it
        /// will be initialized on call to this method.  Attempting to connect before calling
        /// EngineInit can throw an EngineConnectionRefusedException. However,
        /// EngineManagement methods can check EngineIsInitialized (especially those that use
        /// the remote connection) to ensure the client is initialized before connecting.
        /// Additionally, if the engine is shutting down this can thrown an EngineConnectionTerminatedException. If it was shut down before
        /// this call it will throw EngineException. Also
        /// note that currently passing "" or null into the host argument will cause a null pointer
        /// exception this will be changed to indicate it was an invalid argument.
        /// Any errors thrown by this routine are not documented in the doxygen API for this method.</remarks>
        /// <param name="host">The host name to connect to</param>
        /// <param name="port">The port number to connect to</param>
        /// <param name="processName">A name to associate with the connecting process, this appears in the
        /// various UI based applications. Note that if you pass "" the actual process name will be
        /// used</param>
        /// <returns>An engine management structure that can return details about the engine itself,
        /// the associated context(s) and receiver(s) and permitted event types.
        /// Other methods are not available.</returns>
        internal static EngineManagement privateConnectToEngineMonitorOnly(string host, ushort port, string processName) {
          nint cPtr = NativeMethods.privateConnectToEngineMonitorOnly__SWIG_0(host, port, processName);
          // Same ownership rule as the other connect routines.
          EngineManagement ret = (cPtr == System.IntPtr.Zero) ? null : new EngineManagement(cPtr, true);
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }
        internal static EngineManagement privateConnectToEngineMonitorOnly(string host, ushort port) {
          nint cPtr = NativeMethods.privateConnectToEngineMonitorOnly__SWIG_1(host, port);
          // Without a process name the native default name is used.
          EngineManagement ret = (cPtr == System.IntPtr.Zero) ? null : new EngineManagement(cPtr, true);
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
          return ret;
        }


        /// <summary> Disconnects from the given engine. This does nothing if the engine management is
        /// already disconnected. </summary>
        /// <param name="corr">The EngineManagement to disconnect from.</param>
        internal static void privateDisconnectFromEngine(EngineManagement corr) {
            // Same guard: a disconnect after EngineShutdown throws EngineException rather than
            // calling into native code.
            if (false == IsEngineInit())
                throw new EngineException("Engine is not initialized, possibly due to call to EngineShutdown");


          NativeMethods.privateDisconnectFromEngine(EngineManagement.getCPtr(corr));
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
        }

        /// <summary> Deletes warnings array created from EnsureThreadCreated </summary>
        /// <param name="warnings">Array of warnings</param>
        internal static void DeleteWarnings(string[] warnings)
        {
            // The managed strings are copied into a temporary native char array just for this
            // call.
            SWIGTYPE_p_p_char arrWarnings = CreateCharArray(warnings.Length);
            int index = 0;
            foreach (String warning in warnings)
            {
                AddToCharArray(arrWarnings, warning, index, warnings.Length);
                index++;
            }
            try
            {
                NativeMethods.DeleteWarnings(SWIGTYPE_p_p_char.getCPtr(arrWarnings));
                if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
            }
            finally
            {
                // The temporary array is released in finally whether or not the native call
                // throws.
                DeleteCharArray(arrWarnings);
            }
        }

        /// <summary> Set engine params via setParams </summary>
        public static void SetEngineParams(string engineParams) {
          // No initialization check is made here, unlike the receiver-connection routines.
          NativeMethods.SetEngineParams(engineParams);
          if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
        }

        /// <summary>
        /// isInitialized and isShutDown move one way only: both false at start, isInitialized true
        /// after a successful EngineInit, then isInitialized false and isShutDown true after
        /// EngineShutdown. They are never both true, and nothing resets isShutDown.
        /// </summary>
        private static bool isInitialized = false;
        private static bool isShutDown = false;
        /// <summary>
        /// Guards both flags and the whole default ConnectToEngine call. It is private, so code
        /// outside this class cannot lock on it.
        /// </summary>
        private static object engineLock = new object();
    }
}
