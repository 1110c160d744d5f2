// STAND-IN: the native Almevex client library (reached through SWIG's P/Invoke glue) cannot be had here.
// This managed NativeMethods takes its place, with the members the library calls, working on the
// in-process engines of StandInEngine.cs. Strings and arrays it hands out are unmanaged memory the
// callers read with Marshal and free; objects are handles released by the matching Delete call.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using Almevex.Event;

namespace Almevex
{
	internal static class NativeMethods
	{
		#region Pending exceptions

		/// <summary>The exception the last call on this thread left for the caller to throw.</summary>
		internal static class SWIGPendingException
		{
			[ThreadStatic]
			private static Exception pending;

			internal static bool Pending
			{
				get { return pending != null; }
			}

			/// <summary>
			/// Set overwrites an exception still pending on this thread. SWIG's generated
			/// SWIGPendingException.Set instead throws an ApplicationException when an earlier
			/// pending exception was never retrieved.
			/// </summary>
			internal static void Set(Exception e)
			{
				pending = e;
			}

			internal static Exception Retrieve()
			{
				Exception e = pending;
				pending = null;
				return e;
			}
		}

		private static T Call<T>(Func<T> body)
		{
			try
			{
				return body();
			}
			catch (StandInException e)
			{
				SWIGPendingException.Set(new EngineException(e.Message));
				return default(T);
			}
		}

		private static void Call(Action body)
		{
			Call<object>(() => { body(); return null; });
		}

		#endregion

		#region Handles and unmanaged memory

		private static readonly Dictionary<long, object> handles = new Dictionary<long, object>();
		private static long nextHandle = 0x1000;

		private static IntPtr NewHandle(object target)
		{
			lock (handles)
			{
				nextHandle += 8;
				handles[nextHandle] = target;
				return new IntPtr(nextHandle);
			}
		}

		private static T Get<T>(HandleRef handle) where T : class
		{
			return Get<T>(handle.Handle);
		}

		private static T Get<T>(IntPtr handle) where T : class
		{
			object target;
			lock (handles) handles.TryGetValue(handle.ToInt64(), out target);
			T typed = target as T;
			if (typed == null) throw new StandInException(handle == IntPtr.Zero ? "Not connected to the engine" : "Invalid " + typeof(T).Name + " handle");
			return typed;
		}

		private static void Release(HandleRef handle)
		{
			lock (handles) handles.Remove(handle.Handle.ToInt64());
		}

		private static IntPtr NewString(string s)
		{
			return Marshal.StringToHGlobalUni(s ?? "");
		}

		/// <summary>A null-terminated array of pointers, as char** and Event** are.</summary>
		private static IntPtr NewPointerArray(int length)
		{
			IntPtr array = Marshal.AllocHGlobal((length + 1) * IntPtr.Size);
			for (int i = 0; i <= length; i++) Marshal.WriteIntPtr(array, i * IntPtr.Size, IntPtr.Zero);
			return array;
		}

		private static List<IntPtr> PointersIn(IntPtr array)
		{
			List<IntPtr> items = new List<IntPtr>();
			if (array == IntPtr.Zero) return items;
			for (int i = 0; Marshal.ReadIntPtr(array, i * IntPtr.Size) != IntPtr.Zero; i++) items.Add(Marshal.ReadIntPtr(array, i * IntPtr.Size));
			return items;
		}

		private static string[] StringsIn(HandleRef array)
		{
			return PointersIn(array.Handle).ConvertAll(p => Marshal.PtrToStringUni(p)).ToArray();
		}

		private static IntPtr NewStringArray(string[] strings)
		{
			IntPtr array = NewPointerArray(strings.Length);
			for (int i = 0; i < strings.Length; i++) Marshal.WriteIntPtr(array, i * IntPtr.Size, NewString(strings[i]));
			return array;
		}

		private static void FreePointerArray(HandleRef array, Action<IntPtr> freeItem)
		{
			if (array.Handle == IntPtr.Zero) return;
			foreach (IntPtr item in PointersIn(array.Handle)) freeItem(item);
			Marshal.FreeHGlobal(array.Handle);
		}

		internal static void FreeMem(HandleRef mem)
		{
			Marshal.FreeHGlobal(mem.Handle);
		}

		#endregion

		#region Char, byte, event and engine connection arrays

		internal static IntPtr CreateCharArray(int numElements) { return NewPointerArray(numElements); }

		internal static void AddToCharArray(HandleRef arr, string element, int index, int size)
		{
			Marshal.WriteIntPtr(arr.Handle, index * IntPtr.Size, NewString(element));
		}

		internal static void DeleteCharArray(HandleRef arr) { FreePointerArray(arr, Marshal.FreeHGlobal); }

		internal static bool CharArrayDone(HandleRef arr, int index) { return Marshal.ReadIntPtr(arr.Handle, index * IntPtr.Size) == IntPtr.Zero; }

		internal static IntPtr GetFromCharArray(HandleRef arr, int index) { return NewString(Marshal.PtrToStringUni(Marshal.ReadIntPtr(arr.Handle, index * IntPtr.Size))); }

		internal static void DeleteWarnings(HandleRef warnings) { }

		internal static IntPtr CreateUCharArray(int numElements) { return Marshal.AllocHGlobal(Math.Max(numElements, 1)); }

		internal static void AddToUCharArray(HandleRef arr, byte element, int index) { Marshal.WriteByte(arr.Handle, index, element); }

		internal static void DeleteUCharArray(HandleRef arr) { Marshal.FreeHGlobal(arr.Handle); }

		private static byte[] BytesIn(HandleRef arr, uint size)
		{
			byte[] bytes = new byte[size];
			Marshal.Copy(arr.Handle, bytes, 0, (int)size);
			return bytes;
		}

		internal static IntPtr CreateEvent(string eventString, string channelString)
		{
			return NewHandle(new NativeEvent(eventString, channelString, (DateTime.UtcNow - DateTime.UnixEpoch).TotalSeconds));
		}

		internal static void DeleteEvent(HandleRef ev) { Release(ev); }

		internal static IntPtr CreateEventArray(int numElements) { return NewPointerArray(numElements); }

		internal static void AddEventToArray(HandleRef arr, HandleRef element, int index) { Marshal.WriteIntPtr(arr.Handle, index * IntPtr.Size, element.Handle); }

		internal static IntPtr GetEvent(HandleRef evts) { return Marshal.ReadIntPtr(evts.Handle); }

		internal static IntPtr NextEvent(HandleRef evts) { return evts.Handle + IntPtr.Size; }

		internal static bool DoneEvents(HandleRef evts) { return Marshal.ReadIntPtr(evts.Handle) == IntPtr.Zero; }

		internal static double GetEventTime(HandleRef evt) { return Call(() => Get<NativeEvent>(evt).Time); }

		internal static IntPtr GetEventChannel(HandleRef evt) { return Call(() => NewString(Get<NativeEvent>(evt).Channel)); }

		internal static IntPtr GetEventText(HandleRef evt) { return Call(() => NewString(Get<NativeEvent>(evt).Text)); }

		internal static void DeleteEventArray(HandleRef arr) { FreePointerArray(arr, p => Release(new HandleRef(null, p))); }

		private static List<NativeEvent> EventsIn(HandleRef arr)
		{
			return PointersIn(arr.Handle).ConvertAll(p => Get<NativeEvent>(p));
		}

		internal static IntPtr CreateEngineConnectionArray(int numElements) { return NewPointerArray(numElements); }

		internal static void AddEngineConnectionToArray(HandleRef conns, HandleRef element, int index) { Marshal.WriteIntPtr(conns.Handle, index * IntPtr.Size, element.Handle); }

		internal static IntPtr GetEngineConnection(HandleRef conns) { return Marshal.ReadIntPtr(conns.Handle); }

		internal static IntPtr NextEngineConnection(HandleRef conns) { return conns.Handle + IntPtr.Size; }

		internal static bool DoneEngineConnection(HandleRef conns) { return Marshal.ReadIntPtr(conns.Handle) == IntPtr.Zero; }

		internal static void DeleteEngineConnectionArray(HandleRef conns) { FreePointerArray(conns, p => Release(new HandleRef(null, p))); }

		internal static IntPtr CreateNewEngineConnection(string host, int port, bool disconnectSlow, int connectMode, HandleRef channels)
		{
			NativeEngineConnection c = new NativeEngineConnection();
			c.Host = host;
			c.Port = port;
			c.DisconnectSlow = disconnectSlow;
			c.ConnectMode = connectMode;
			c.Channels = StringsIn(channels);
			return NewHandle(c);
		}

		internal static IntPtr GetHost(HandleRef con) { return Call(() => NewString(Get<NativeEngineConnection>(con).Host)); }

		internal static int GetPort(HandleRef con) { return Call(() => Get<NativeEngineConnection>(con).Port); }

		internal static IntPtr GetChannels(HandleRef con) { return Call(() => NewStringArray(Get<NativeEngineConnection>(con).Channels)); }

		internal static bool GetDisconnectSlow(HandleRef con) { return Call(() => Get<NativeEngineConnection>(con).DisconnectSlow); }

		internal static int GetConnectMode(HandleRef con) { return Call(() => Get<NativeEngineConnection>(con).ConnectMode); }

		#endregion

		#region Process, logging and connections

		internal static void privateEngineInit__SWIG_0(string processName) { }
		internal static void privateEngineInit__SWIG_1() { }
		internal static void privateEngineInitMsg__SWIG_0(string processName, bool initMessaging) { }
		internal static void privateEngineInitMsg__SWIG_1(string processName) { }

		/// <summary>Closes every connection this process has open.</summary>
		internal static void privateEngineShutdown()
		{
			List<object> all;
			lock (handles) all = new List<object>(handles.Values);
			foreach (object o in all)
			{
				NativeConnection c = o as NativeConnection;
				if (c != null) Close(c);
			}
		}

		internal static void SetLogLevel(int level) { }
		internal static void SetLogFile__SWIG_0(string filename, bool truncate, bool utf8) { }
		internal static void SetLogFile__SWIG_1(string filename, bool truncate) { }
		internal static int GetLogFD() { return -1; }
		internal static void SetLogMutex(HandleRef mutex) { }
		internal static void ReOpenLog() { }
		internal static string ConvertToUTF8(string s) { return s; }
		internal static string ConvertFromUTF8(string s) { return s; }
		internal static void Char8free(string s) { }
		internal static void SetEngineParams(string parameters) { }

		private const int ModeDefault = 0, ModeReceiveOnly = 1, ModeMonitorOnly = 2;

		private static IntPtr Connect(string host, ushort port, string processName, int mode)
		{
			return Call(() => NewHandle(new NativeConnection(StandInEngine.Find(host, port), processName, mode)));
		}

		internal static IntPtr privateConnectToEngine__SWIG_0(string host, ushort port, bool disconnectSlowReceiver, string processName) { return Connect(host, port, processName, ModeDefault); }
		internal static IntPtr privateConnectToEngine__SWIG_1(string host, ushort port, bool disconnectSlowReceiver) { return Connect(host, port, "", ModeDefault); }
		internal static IntPtr privateConnectToEngine__SWIG_2(string host, ushort port) { return Connect(host, port, "", ModeDefault); }
		internal static IntPtr privateConnectToEngineReceiveOnly__SWIG_0(string host, ushort port, string processName) { return Connect(host, port, processName, ModeReceiveOnly); }
		internal static IntPtr privateConnectToEngineReceiveOnly__SWIG_1(string host, ushort port) { return Connect(host, port, "", ModeReceiveOnly); }
		internal static IntPtr privateConnectToEngineMonitorOnly__SWIG_0(string host, ushort port, string processName) { return Connect(host, port, processName, ModeMonitorOnly); }
		internal static IntPtr privateConnectToEngineMonitorOnly__SWIG_1(string host, ushort port) { return Connect(host, port, "", ModeMonitorOnly); }

		private static void Close(NativeConnection c)
		{
			c.Closed = true;
			c.Engine.Unsubscribe(null, c);
		}

		internal static void privateDisconnectFromEngine(HandleRef corr)
		{
			Call(() =>
			{
				Close(Get<NativeConnection>(corr));
				Release(corr);
			});
		}

		internal static IntPtr EngineManagementUpcast(IntPtr cPtr) { return cPtr; }

		internal static ulong GetRemotePhysicalComponentID(HandleRef engine) { return Call(() => Get<NativeConnection>(engine).Live.PhysicalId); }

		internal static void EngineManagement_Ping(HandleRef self) { Call(() => Get<NativeConnection>(self).Live); }

		internal static bool EngineManagement_IsConnected(HandleRef self)
		{
			object c;
			lock (handles) handles.TryGetValue(self.Handle.ToInt64(), out c);
			return c is NativeConnection && !((NativeConnection)c).Closed && !((NativeConnection)c).Engine.Stopped;
		}

		#endregion

		#region Injection and deletion

		internal static void EngineManagement_InjectMonitorScriptWithoutWarnings(HandleRef self, string script) { Call(() => Get<NativeConnection>(self).Live.InjectEpl(script)); }

		internal static IntPtr EngineManagement_InjectMonitorScriptWithWarnings(HandleRef self, string script)
		{
			EngineManagement_InjectMonitorScriptWithoutWarnings(self, script);
			return IntPtr.Zero;
		}

		internal static IntPtr EngineManagement_InjectMonitorScriptWithWarningsFilename(HandleRef self, string script, string filename)
		{
			return EngineManagement_InjectMonitorScriptWithWarnings(self, script);
		}

		private static void InjectJavaNamed(HandleRef self, string filename)
		{
			Call(() =>
			{
				Get<NativeConnection>(self).Live.InjectJava(filename != null ? System.IO.Path.GetFileNameWithoutExtension(filename) : null);
			});
		}

		internal static void EngineManagement_InjectJava(HandleRef self, HandleRef jar, uint size) { InjectJavaNamed(self, null); }
		internal static IntPtr EngineManagement_InjectJavaWithWarnings(HandleRef self, HandleRef jar, uint size) { InjectJavaNamed(self, null); return IntPtr.Zero; }
		internal static IntPtr EngineManagement_InjectJavaWithWarningsFilename(HandleRef self, HandleRef jar, uint size, string filename) { InjectJavaNamed(self, filename); return IntPtr.Zero; }

		/// <summary>The stand-in reads a deployment package's bytes as EPL text.</summary>
		private static void InjectCdp(HandleRef self, HandleRef cdp, uint size)
		{
			Call(() => Get<NativeConnection>(self).Live.InjectEpl(Encoding.UTF8.GetString(BytesIn(cdp, size))));
		}

		internal static void EngineManagement_InjectCDP__SWIG_0(HandleRef self, HandleRef cdp, uint size, string filename) { InjectCdp(self, cdp, size); }
		internal static void EngineManagement_InjectCDP__SWIG_1(HandleRef self, HandleRef cdp, uint size) { InjectCdp(self, cdp, size); }
		internal static IntPtr EngineManagement_InjectCDPWithWarnings(HandleRef self, HandleRef cdp, uint size) { InjectCdp(self, cdp, size); return IntPtr.Zero; }
		internal static IntPtr EngineManagement_InjectCDPWithWarningsFilename(HandleRef self, HandleRef cdp, uint size, string filename) { InjectCdp(self, cdp, size); return IntPtr.Zero; }

		internal static void EngineManagement_DeleteName(HandleRef self, string name) { Call(() => Get<NativeConnection>(self).Live.DeleteName(name)); }
		internal static void EngineManagement_ForceDeleteName(HandleRef self, string name) { EngineManagement_DeleteName(self, name); }
		internal static void EngineManagement_KillName(HandleRef self, string name) { EngineManagement_DeleteName(self, name); }
		internal static void EngineManagement_DeleteAll(HandleRef self) { Call(() => Get<NativeConnection>(self).Live.DeleteAll()); }

		#endregion

		#region Sending and consuming events

		internal static void EngineManagement_privateSendEvents(HandleRef self, HandleRef events) { Call(() => Get<NativeConnection>(self).Live.Send(EventsIn(events))); }
		internal static void EngineManagement_privateSendEventsNoBatching(HandleRef self, HandleRef events) { EngineManagement_privateSendEvents(self, events); }
		internal static void EngineManagement_privateFlushEvents(HandleRef self) { EngineManagement_Ping(self); }

		internal static IntPtr new_EventConsumer() { return NewHandle(new NativeConsumer()); }

		internal static IntPtr new_DisconnectableEventConsumer()
		{
			NativeConsumer consumer = new NativeConsumer();
			consumer.Disconnectable = true;
			return NewHandle(consumer);
		}

		internal static IntPtr DisconnectableEventConsumerUpcast(IntPtr cPtr) { return cPtr; }

		internal static void EventConsumer_director_connect(HandleRef self, EventConsumer.SwigDelegateEventConsumer_0 sendEvents)
		{
			Call(() => Get<NativeConsumer>(self).SendEvents = sendEvents);
		}

		internal static void DisconnectableEventConsumer_director_connect(HandleRef self, DisconnectableEventConsumer.SwigDelegateDisconnectableEventConsumer_0 sendEvents, DisconnectableEventConsumer.SwigDelegateDisconnectableEventConsumer_1 disconnect)
		{
			Call(() =>
			{
				NativeConsumer consumer = Get<NativeConsumer>(self);
				consumer.DisconnectableSendEvents = sendEvents;
				consumer.Disconnect = disconnect;
			});
		}

		/// <summary>The base class's Disconnect: nothing to do in the native consumer itself.</summary>
		internal static void DisconnectableEventConsumer_Disconnect(HandleRef self, string reason) { Call(() => Get<NativeConsumer>(self)); }

		private static void DeleteConsumer(HandleRef consumer)
		{
			Call(() =>
			{
				NativeConsumer c = Get<NativeConsumer>(consumer);
				c.Deleted = true;
				Release(consumer);
			});
		}

		internal static void DeleteEventConsumer(HandleRef consumer) { DeleteConsumer(consumer); }
		internal static void DeleteDisconnectableEventConsumer(HandleRef consumer) { DeleteConsumer(consumer); }

		private static IntPtr ConnectConsumer(HandleRef self, HandleRef consumer, HandleRef channels)
		{
			return Call(() =>
			{
				NativeConnection connection = Get<NativeConnection>(self);
				Subscription subscription = new Subscription(connection, Get<NativeConsumer>(consumer), StringsIn(channels));
				connection.Live.Subscribe(subscription);
				return NewHandle(subscription);
			});
		}

		internal static IntPtr EngineManagement_ConnectEventConsumer__SWIG_0(HandleRef self, HandleRef consumer, HandleRef channels, bool disconnectSlow) { return ConnectConsumer(self, consumer, channels); }
		internal static IntPtr EngineManagement_ConnectEventConsumer__SWIG_1(HandleRef self, HandleRef consumer, HandleRef channels) { return ConnectConsumer(self, consumer, channels); }

		/// <summary>Deleting a supplier disconnects its consumer from the engine.</summary>
		internal static void DeleteEventSupplier(HandleRef supplier)
		{
			Call(() =>
			{
				Subscription s = Get<Subscription>(supplier);
				s.Connection.Engine.Unsubscribe(s.Consumer, null);
				Release(supplier);
			});
		}

		/// <summary>Calls the consumer's SendEvents director with one event, on the calling (delivery) thread.</summary>
		internal static void Deliver(NativeConsumer consumer, NativeEvent e)
		{
			if (consumer.SendEvents == null && consumer.DisconnectableSendEvents == null) return;
			IntPtr array = NewPointerArray(1);
			Marshal.WriteIntPtr(array, NewHandle(e));
			try
			{
				if (consumer.SendEvents != null) consumer.SendEvents(array);
				else consumer.DisconnectableSendEvents(array);
			}
			finally
			{
				DeleteEventArray(new HandleRef(null, array));
			}
		}

		/// <summary>Calls the consumer's Disconnect director, if it has one.</summary>
		internal static void TellDisconnected(NativeConsumer consumer, string reason)
		{
			if (consumer.Disconnect != null && !consumer.Deleted) consumer.Disconnect(reason);
		}

		#endregion

		#region Engine to engine

		private static bool Attach(HandleRef self, RunningEngine source, HandleRef channels)
		{
			return Call(() =>
			{
				source.Attach(Get<NativeConnection>(self).Live, StringsIn(channels));
				return true;
			});
		}

		private static void Detach(HandleRef self, RunningEngine source, HandleRef channels)
		{
			Call(() => source.Detach(Get<NativeConnection>(self).Live, StringsIn(channels)));
		}

		private static RunningEngine Source(HandleRef target) { return Call(() => Get<NativeConnection>(target).Live); }
		private static RunningEngine Source(string host, int port) { return Call(() => StandInEngine.Find(host, port)); }

		internal static bool EngineManagement_AttachAsEventConsumerTo__SWIG_0(HandleRef self, HandleRef target, HandleRef channels, bool disconnectSlow, int mode) { return EngineManagement_AttachAsEventConsumerTo__SWIG_2(self, target, channels); }
		internal static bool EngineManagement_AttachAsEventConsumerTo__SWIG_1(HandleRef self, HandleRef target, HandleRef channels, bool disconnectSlow) { return EngineManagement_AttachAsEventConsumerTo__SWIG_2(self, target, channels); }
		internal static bool EngineManagement_AttachAsEventConsumerTo__SWIG_2(HandleRef self, HandleRef target, HandleRef channels)
		{
			RunningEngine source = Source(target);
			return source != null && Attach(self, source, channels);
		}
		internal static bool EngineManagement_AttachAsEventConsumerTo__SWIG_3(HandleRef self, string host, int port, HandleRef channels, bool disconnectSlow, int mode) { return EngineManagement_AttachAsEventConsumerTo__SWIG_5(self, host, port, channels); }
		internal static bool EngineManagement_AttachAsEventConsumerTo__SWIG_4(HandleRef self, string host, int port, HandleRef channels, bool disconnectSlow) { return EngineManagement_AttachAsEventConsumerTo__SWIG_5(self, host, port, channels); }
		internal static bool EngineManagement_AttachAsEventConsumerTo__SWIG_5(HandleRef self, string host, int port, HandleRef channels)
		{
			RunningEngine source = Source(host, port);
			return source != null && Attach(self, source, channels);
		}

		internal static void EngineManagement_DetachAsEventConsumerFrom__SWIG_0(HandleRef self, HandleRef target, HandleRef channels, int mode) { EngineManagement_DetachAsEventConsumerFrom__SWIG_1(self, target, channels); }
		internal static void EngineManagement_DetachAsEventConsumerFrom__SWIG_1(HandleRef self, HandleRef target, HandleRef channels)
		{
			RunningEngine source = Source(target);
			if (source != null) Detach(self, source, channels);
		}
		internal static void EngineManagement_DetachAsEventConsumerFrom__SWIG_2(HandleRef self, string host, int port, HandleRef channels, int mode) { EngineManagement_DetachAsEventConsumerFrom__SWIG_3(self, host, port, channels); }
		internal static void EngineManagement_DetachAsEventConsumerFrom__SWIG_3(HandleRef self, string host, int port, HandleRef channels)
		{
			RunningEngine source = Source(host, port);
			if (source != null) Detach(self, source, channels);
		}

		internal static void SetReceiverConnections(HandleRef engine, HandleRef conns)
		{
			Call(() => Get<NativeConnection>(engine).Live.ReceiverConnections = PointersIn(conns.Handle).ConvertAll(p => Get<NativeEngineConnection>(p)).ToArray());
		}

		internal static IntPtr GetReceiverConnections(HandleRef engine)
		{
			return Call(() =>
			{
				NativeEngineConnection[] connections = Get<NativeConnection>(engine).Live.ReceiverConnections;
				IntPtr array = NewPointerArray(connections.Length);
				for (int i = 0; i < connections.Length; i++) Marshal.WriteIntPtr(array, i * IntPtr.Size, NewHandle(connections[i]));
				return array;
			});
		}

		internal static void EngineManagement_privateSetReceiverConnections(HandleRef self, HandleRef connections) { SetReceiverConnections(self, connections); }
		internal static IntPtr EngineManagement_privateGetReceiverConnections(HandleRef self) { return GetReceiverConnections(self); }

		#endregion

		#region Inspection

		internal static IntPtr EngineManagement_InspectEngine(HandleRef self) { return Call(() => NewHandle(Get<NativeConnection>(self).Live.Inspect())); }

		internal static void DeleteInfo(HandleRef info) { Release(info); }

		private static List<Named> Names(HandleRef info, Func<EngineInfoSnapshot, List<Named>> kind) { return kind(Get<EngineInfoSnapshot>(info)); }
		private static bool Done(HandleRef info, int index, Func<EngineInfoSnapshot, List<Named>> kind) { return Call(() => index >= Names(info, kind).Count); }
		private static IntPtr Name(HandleRef info, int index, Func<EngineInfoSnapshot, List<Named>> kind) { return Call(() => NewString(Names(info, kind)[index].Name)); }
		private static IntPtr Package(HandleRef info, int index, Func<EngineInfoSnapshot, List<Named>> kind) { return Call(() => NewString(Names(info, kind)[index].Package)); }
		private static IntPtr Qualified(HandleRef info, int index, Func<EngineInfoSnapshot, List<Named>> kind) { return Call(() => NewString(Names(info, kind)[index].FullyQualifiedName)); }

		internal static bool MonitorsDone(HandleRef info, int index) { return Done(info, index, i => i.Monitors); }
		internal static int GetMonitorSubmons(HandleRef info, int index) { return 1; }
		internal static IntPtr GetMonitorName(HandleRef info, int index) { return Name(info, index, i => i.Monitors); }
		internal static IntPtr GetMonitorPackage(HandleRef info, int index) { return Package(info, index, i => i.Monitors); }
		internal static IntPtr GetMonitorFullyQualifiedName(HandleRef info, int index) { return Qualified(info, index, i => i.Monitors); }

		internal static bool JavaAppsDone(HandleRef info, int index) { return Done(info, index, i => i.JavaApplications); }
		internal static IntPtr GetJavaName(HandleRef info, int index) { return Name(info, index, i => i.JavaApplications); }
		internal static IntPtr GetJavaPackage(HandleRef info, int index) { return Package(info, index, i => i.JavaApplications); }
		internal static IntPtr GetJavaFullyQualifiedName(HandleRef info, int index) { return Qualified(info, index, i => i.JavaApplications); }
		internal static uint GetJavaNumListeners(HandleRef info, int index) { return 0; }

		internal static bool ContextsDone(HandleRef info, int index) { return Done(info, index, i => i.Contexts); }
		internal static IntPtr GetContextName(HandleRef info, int index) { return Name(info, index, i => i.Contexts); }
		internal static IntPtr GetContextPackage(HandleRef info, int index) { return Package(info, index, i => i.Contexts); }
		internal static IntPtr GetContextFullyQualifiedName(HandleRef info, int index) { return Qualified(info, index, i => i.Contexts); }
		internal static uint GetContextNumSubMonitors(HandleRef info, int index) { return Call(() => (uint)Get<EngineInfoSnapshot>(info).Monitors.Count); }
		internal static uint GetContextQueueSize(HandleRef info, int index) { return 0; }
		internal static IntPtr GetContextChannels(HandleRef info, int index) { return NewStringArray(new string[0]); }

		internal static bool ReceiversDone(HandleRef info, int index) { return Done(info, index, i => i.Receivers); }
		internal static IntPtr GetReceiverName(HandleRef info, int index) { return Name(info, index, i => i.Receivers); }
		internal static IntPtr GetReceiverPackage(HandleRef info, int index) { return Package(info, index, i => i.Receivers); }
		internal static IntPtr GetReceiverFullyQualifiedName(HandleRef info, int index) { return Qualified(info, index, i => i.Receivers); }
		internal static IntPtr GetReceiverAddress(HandleRef info, int index) { return Call(() => NewString(Get<EngineInfoSnapshot>(info).ReceiverAddresses[index])); }
		internal static uint GetReceiverQueueSize(HandleRef info, int index) { return 0; }
		internal static IntPtr GetReceiverChannels(HandleRef info, int index) { return Call(() => NewStringArray(Get<EngineInfoSnapshot>(info).ReceiverChannels[index])); }

		internal static bool PluginReceiversDone(HandleRef info, int index) { return true; }
		internal static IntPtr GetPluginReceiverName(HandleRef info, int index) { return IntPtr.Zero; }
		internal static IntPtr GetPluginReceiverPackage(HandleRef info, int index) { return IntPtr.Zero; }
		internal static IntPtr GetPluginReceiverFullyQualifiedName(HandleRef info, int index) { return IntPtr.Zero; }
		internal static uint GetPluginReceiverQueueSize(HandleRef info, int index) { return 0; }
		internal static IntPtr GetPluginReceiverChannels(HandleRef info, int index) { return IntPtr.Zero; }

		internal static bool EventTypesDone(HandleRef info, int index) { return Done(info, index, i => i.EventTypes); }
		internal static IntPtr GetEventTypeName(HandleRef info, int index) { return Name(info, index, i => i.EventTypes); }
		internal static IntPtr GetEventTypePackage(HandleRef info, int index) { return Package(info, index, i => i.EventTypes); }
		internal static IntPtr GetEventTypeFullyQualifiedName(HandleRef info, int index) { return Qualified(info, index, i => i.EventTypes); }
		internal static uint GetEventTypeNumEventTemplates(HandleRef info, int index) { return 0; }

		internal static bool TimersDone(HandleRef info, int index) { return true; }
		internal static IntPtr GetTimerName(HandleRef info, int index) { return IntPtr.Zero; }
		internal static IntPtr GetTimerPackage(HandleRef info, int index) { return IntPtr.Zero; }
		internal static IntPtr GetTimerFullyQualifiedName(HandleRef info, int index) { return IntPtr.Zero; }
		internal static uint GetTimerNumTimers(HandleRef info, int index) { return 0; }

		internal static bool AggregatesDone(HandleRef info, int index) { return Done(info, index, i => i.Aggregates); }
		internal static IntPtr GetAggregateName(HandleRef info, int index) { return Name(info, index, i => i.Aggregates); }
		internal static IntPtr GetAggregatePackage(HandleRef info, int index) { return Package(info, index, i => i.Aggregates); }
		internal static IntPtr GetAggregateFullyQualifiedName(HandleRef info, int index) { return Qualified(info, index, i => i.Aggregates); }

		#endregion

		#region Status

		internal static IntPtr EngineManagement_GetStatus(HandleRef self) { return Call(() => NewHandle(Get<NativeConnection>(self).Live.Status())); }

		internal static IntPtr GetEngineStatusDisplayString(HandleRef status) { return Call(() => NewString(Get<EngineStatusSnapshot>(status).Display)); }

		internal static void DeleteStatus(HandleRef status) { Release(status); }

		internal static IntPtr GetEngineStatusIterator(HandleRef status)
		{
			return Call(() =>
			{
				StatusIterator iterator = new StatusIterator();
				iterator.Status = Get<EngineStatusSnapshot>(status);
				return NewHandle(iterator);
			});
		}

		internal static void DeleteStatusIterator(HandleRef iterator) { Release(iterator); }
		internal static void NextStatusIterator(HandleRef iterator) { Call(() => Get<StatusIterator>(iterator).Index++); }
		internal static bool ValidStatusIterator(HandleRef iterator) { return Call(() => Get<StatusIterator>(iterator).Index < Get<StatusIterator>(iterator).Status.Values.Count); }
		internal static IntPtr GetFirstStatusIterator(HandleRef iterator) { return Call(() => NewString(Get<StatusIterator>(iterator).Status.Values[Get<StatusIterator>(iterator).Index].Key)); }
		internal static IntPtr GetSecondStatusIterator(HandleRef iterator) { return Call(() => NewString(Get<StatusIterator>(iterator).Status.Values[Get<StatusIterator>(iterator).Index].Value)); }

		#endregion
	}
}
