// STAND-IN: the Almevex correlator (engine server) cannot be had here. This file is a small in-process
// replacement for it, used through the stand-in native client library in NativeMethods.cs. It records
// the names that injected EPL declares and routes sent events to connected consumers by channel; it runs
// no EPL. Start an engine with StandInEngine.Start(port) and stop it with StandInEngine.Stop(port).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Almevex.Event;
using Almevex.Util;

namespace Almevex
{
	/// <summary>
	/// In-process stand-in engines, one per port. Clients connect to them through the library as they
	/// would to a correlator on this machine.
	/// </summary>
	public static class StandInEngine
	{
		private static readonly Dictionary<int, RunningEngine> engines = new Dictionary<int, RunningEngine>();

		/// <summary>Starts an engine on the port; an engine already running there is left as it is.</summary>
		public static void Start(int port)
		{
			lock (engines)
			{
				if (!engines.ContainsKey(port)) engines[port] = new RunningEngine(port);
			}
		}

		/// <summary>Stops the engine on the port: its connections fail from now on, and each connected
		/// disconnectable consumer is told why.</summary>
		public static void Stop(int port)
		{
			RunningEngine engine;
			lock (engines)
			{
				if (!engines.TryGetValue(port, out engine)) return;
				engines.Remove(port);
			}
			engine.Stop();
		}

		/// <summary>The engine running on this machine at host:port; fails as a refused connection does.</summary>
		internal static RunningEngine Find(string host, int port)
		{
			RunningEngine engine = null;
			if (IsThisMachine(host))
			{
				lock (engines) engines.TryGetValue(port, out engine);
			}
			if (engine == null) throw new StandInException("Failed to connect to " + host + ":" + port + " - Connection refused");
			return engine;
		}

		private static bool IsThisMachine(string host)
		{
			if (host == null) return false;
			IPAddress address;
			if (IPAddress.TryParse(host, out address)) return IPAddress.IsLoopback(address);
			return host.Equals("localhost", StringComparison.OrdinalIgnoreCase)
				|| host.Equals(Dns.GetHostName(), StringComparison.OrdinalIgnoreCase);
		}
	}

	/// <summary>A failure of the stand-in, reported to the caller as a pending EngineException.</summary>
	internal class StandInException : Exception
	{
		internal StandInException(string message) : base(message) { }
	}

	/// <summary>An event as the native library holds it.</summary>
	internal class NativeEvent
	{
		internal readonly string Text;
		internal readonly string Channel;
		internal readonly double Time;

		internal NativeEvent(string text, string channel, double time)
		{
			Text = text;
			Channel = channel ?? "";
			Time = time;
		}
	}

	/// <summary>A receiver connection: an engine that gets this engine's events on some channels.</summary>
	internal class NativeEngineConnection
	{
		internal string Host;
		internal int Port;
		internal bool DisconnectSlow;
		internal int ConnectMode;
		internal string[] Channels;
	}

	/// <summary>A native event consumer: the director callbacks of a .NET EventConsumer.</summary>
	internal class NativeConsumer
	{
		internal EventConsumer.SwigDelegateEventConsumer_0 SendEvents;
		internal DisconnectableEventConsumer.SwigDelegateDisconnectableEventConsumer_0 DisconnectableSendEvents;
		internal DisconnectableEventConsumer.SwigDelegateDisconnectableEventConsumer_1 Disconnect;
		internal bool Disconnectable;
		internal volatile bool Deleted;
	}

	/// <summary>A client's connection to an engine (the native EngineManagement).</summary>
	internal class NativeConnection
	{
		internal readonly RunningEngine Engine;
		internal readonly string Name;
		internal readonly int Mode;
		internal volatile bool Closed;

		internal NativeConnection(RunningEngine engine, string name, int mode)
		{
			Engine = engine;
			Name = name ?? "";
			Mode = mode;
		}

		/// <summary>The engine, while this connection and the engine are both open.</summary>
		internal RunningEngine Live
		{
			get
			{
				if (Closed) throw new StandInException("Not connected to the engine");
				if (Engine.Stopped) throw new StandInException("Lost connection to the engine on port " + Engine.Port);
				return Engine;
			}
		}
	}

	/// <summary>A consumer connected to an engine on some channels (the native EventSupplier).</summary>
	internal class Subscription
	{
		internal readonly NativeConnection Connection;
		internal readonly NativeConsumer Consumer;
		internal readonly string[] Channels;

		internal Subscription(NativeConnection connection, NativeConsumer consumer, string[] channels)
		{
			Connection = connection;
			Consumer = consumer;
			Channels = channels;
		}
	}

	/// <summary>A named thing the engine knows: a monitor, event type, aggregate or Java application.</summary>
	internal class Named
	{
		internal readonly string Name;
		internal readonly string Package;

		internal Named(string name, string package)
		{
			Name = name;
			Package = package ?? "";
		}

		internal string FullyQualifiedName
		{
			get { return Package.Length == 0 ? Name : Package + "." + Name; }
		}
	}

	/// <summary>What Inspect returns: the engine's names at one moment.</summary>
	internal class EngineInfoSnapshot
	{
		internal List<Named> Monitors, EventTypes, Aggregates, JavaApplications, Contexts, Receivers;
		internal List<string> ReceiverAddresses = new List<string>();
		internal List<string[]> ReceiverChannels = new List<string[]>();
	}

	/// <summary>What GetStatus returns: the status keys and values, and a display string.</summary>
	internal class EngineStatusSnapshot
	{
		internal List<KeyValuePair<string, string>> Values;
		internal string Display;
	}

	internal class StatusIterator
	{
		internal EngineStatusSnapshot Status;
		internal int Index;
	}

	/// <summary>One stand-in engine.</summary>
	internal class RunningEngine
	{
		private static readonly Regex Comments = new Regex(@"//[^\n]*|/\*.*?\*/|""(?:\\.|[^""\\])*""", RegexOptions.Singleline);
		private static readonly Regex Package = new Regex(@"\bpackage\s+([\w.]+)\s*;");
		private static readonly Regex Declaration = new Regex(@"\b(monitor|event|aggregate)\s+(?:(?:bounded|unbounded)\s+)?([A-Za-z_]\w*)");

		internal readonly int Port;
		internal readonly ulong PhysicalId;
		internal volatile bool Stopped;
		private readonly Stopwatch uptime = Stopwatch.StartNew();
		private readonly object sync = new object();
		private readonly List<Named> monitors = new List<Named>();
		private readonly List<Named> eventTypes = new List<Named>();
		private readonly List<Named> aggregates = new List<Named>();
		private readonly List<Named> javaApplications = new List<Named>();
		private readonly List<Subscription> subscriptions = new List<Subscription>();
		private readonly List<KeyValuePair<RunningEngine, string[]>> attachedEngines = new List<KeyValuePair<RunningEngine, string[]>>();
		private readonly ExecutorThread delivery;
		private NativeEngineConnection[] receiverConnections = new NativeEngineConnection[0];
		private long numReceived, numDelivered;

		internal RunningEngine(int port)
		{
			Port = port;
			PhysicalId = (ulong)new Random().Next(1, int.MaxValue) << 16 | (uint)port;
			delivery = new ExecutorThread("StandInEngine:" + port + ".DeliveryThread").StartThread();
		}

		#region Names

		internal void InjectEpl(string epl)
		{
			string text = Comments.Replace(epl ?? "", " ");
			Match package = Package.Match(text);
			string pkg = package.Success ? package.Groups[1].Value : "";
			List<KeyValuePair<List<Named>, Named>> declared = new List<KeyValuePair<List<Named>, Named>>();
			lock (sync)
			{
				foreach (Match m in Declaration.Matches(text))
				{
					List<Named> kind = m.Groups[1].Value == "monitor" ? monitors : m.Groups[1].Value == "event" ? eventTypes : aggregates;
					Named named = new Named(m.Groups[2].Value, pkg);
					if (FindQualified(named.FullyQualifiedName) != null || declared.Exists(d => d.Value.FullyQualifiedName == named.FullyQualifiedName))
						throw new StandInException("Error on line " + LineOf(epl, m.Groups[2].Value) + ": \"" + named.FullyQualifiedName + "\" is already defined");
					declared.Add(new KeyValuePair<List<Named>, Named>(kind, named));
				}
				foreach (KeyValuePair<List<Named>, Named> d in declared) d.Key.Add(d.Value);
			}
		}

		private static int LineOf(string text, string word)
		{
			int at = text.IndexOf(word, StringComparison.Ordinal);
			return at < 0 ? 1 : text.Substring(0, at).Split('\n').Length;
		}

		/// <summary>Records a Java application, named after its file where one is given.</summary>
		internal void InjectJava(string name)
		{
			lock (sync) javaApplications.Add(new Named(name ?? "JavaApplication" + (javaApplications.Count + 1), ""));
		}

		private Named FindQualified(string fqn)
		{
			foreach (List<Named> kind in new List<Named>[] { monitors, eventTypes, aggregates, javaApplications })
				foreach (Named n in kind)
					if (n.FullyQualifiedName == fqn) return n;
			return null;
		}

		/// <summary>Removes a name, short or fully qualified; an unknown name is an error.</summary>
		internal void DeleteName(string name)
		{
			lock (sync)
			{
				foreach (List<Named> kind in new List<Named>[] { monitors, eventTypes, aggregates, javaApplications })
				{
					Named found = kind.Find(n => n.FullyQualifiedName == name) ?? kind.Find(n => n.Name == name);
					if (found != null)
					{
						kind.Remove(found);
						return;
					}
				}
			}
			throw new StandInException("Error deleting name \"" + name + "\": no such name");
		}

		internal void DeleteAll()
		{
			lock (sync) monitors.Clear();
		}

		#endregion

		#region Events

		internal void Subscribe(Subscription subscription)
		{
			lock (sync) subscriptions.Add(subscription);
		}

		/// <summary>Removes the consumer's subscriptions (or, with a connection, those made through it).</summary>
		internal void Unsubscribe(NativeConsumer consumer, NativeConnection connection)
		{
			lock (sync) subscriptions.RemoveAll(s => s.Consumer == consumer || s.Connection == connection);
		}

		/// <summary>The subscriptions whose consumer and connection are still there; call it under the lock.</summary>
		private List<Subscription> Connected()
		{
			subscriptions.RemoveAll(s => s.Consumer.Deleted || s.Connection.Closed);
			return subscriptions;
		}

		internal void Attach(RunningEngine consumerEngine, string[] channels)
		{
			lock (sync)
			{
				Detach(consumerEngine, channels);
				attachedEngines.Add(new KeyValuePair<RunningEngine, string[]>(consumerEngine, channels));
			}
		}

		internal void Detach(RunningEngine consumerEngine, string[] channels)
		{
			lock (sync) attachedEngines.RemoveAll(a => a.Key == consumerEngine && string.Join("\0", a.Value) == string.Join("\0", channels));
		}

		internal NativeEngineConnection[] ReceiverConnections
		{
			get { lock (sync) return receiverConnections; }
			set { lock (sync) receiverConnections = value; }
		}

		/// <summary>Takes events sent in; they are delivered in order on the engine's delivery thread.</summary>
		internal void Send(List<NativeEvent> events)
		{
			Send(events, new HashSet<RunningEngine>());
		}

		private void Send(List<NativeEvent> events, HashSet<RunningEngine> visited)
		{
			if (!visited.Add(this)) return;
			lock (sync)
			{
				if (Stopped) throw new StandInException("Lost connection to the engine on port " + Port);
				numReceived += events.Count;
				foreach (NativeEvent e in events) Enqueue(() => Route(e, visited));
			}
		}

		private void Route(NativeEvent e, HashSet<RunningEngine> visited)
		{
			List<Subscription> targets;
			List<RunningEngine> forwards = new List<RunningEngine>();
			lock (sync)
			{
				targets = Connected().FindAll(s => Array.IndexOf(s.Channels, e.Channel) >= 0);
				foreach (KeyValuePair<RunningEngine, string[]> a in attachedEngines)
					if (Array.IndexOf(a.Value, e.Channel) >= 0) forwards.Add(a.Key);
				foreach (NativeEngineConnection c in receiverConnections)
				{
					if (Array.IndexOf(c.Channels, e.Channel) < 0) continue;
					try { forwards.Add(StandInEngine.Find(c.Host, c.Port)); } catch (StandInException) { }
				}
			}
			foreach (Subscription s in targets)
			{
				if (s.Consumer.Deleted || s.Connection.Closed) continue;
				Interlocked.Increment(ref numDelivered);
				NativeMethods.Deliver(s.Consumer, e);
			}
			foreach (RunningEngine target in forwards)
			{
				try { target.Send(new List<NativeEvent> { e }, new HashSet<RunningEngine>(visited)); } catch (StandInException) { }
			}
		}

		private void Enqueue(Action action)
		{
			delivery.QueueUserWorkItem<Action>(Run, action);
		}

		private static void Run(Action action)
		{
			try
			{
				action();
			}
			catch (Exception)
			{
				// a consumer's failure does not stop the engine
			}
		}

		internal void Stop()
		{
			List<Subscription> connected;
			lock (sync)
			{
				Stopped = true;
				connected = new List<Subscription>(Connected());
				subscriptions.Clear();
			}
			foreach (Subscription s in connected)
			{
				Subscription subscription = s;
				if (subscription.Consumer.Disconnectable) Enqueue(() => NativeMethods.TellDisconnected(subscription.Consumer, "The engine on port " + Port + " has stopped"));
			}
			delivery.Cancel();
			if (!delivery.IsSameThread(Thread.CurrentThread)) delivery.Join(10000);
		}

		#endregion

		#region Inspect and status

		internal EngineInfoSnapshot Inspect()
		{
			lock (sync)
			{
				EngineInfoSnapshot info = new EngineInfoSnapshot();
				info.Monitors = new List<Named>(monitors);
				info.EventTypes = new List<Named>(eventTypes);
				info.Aggregates = new List<Named>(aggregates);
				info.JavaApplications = new List<Named>(javaApplications);
				info.Contexts = new List<Named> { new Named("main", "") };
				info.Receivers = new List<Named>();
				foreach (Subscription s in Connected())
				{
					info.Receivers.Add(new Named(s.Connection.Name, ""));
					info.ReceiverAddresses.Add("127.0.0.1:" + Port);
					info.ReceiverChannels.Add(s.Channels);
				}
				return info;
			}
		}

		internal EngineStatusSnapshot Status()
		{
			lock (sync)
			{
				List<KeyValuePair<string, string>> values = new List<KeyValuePair<string, string>>();
				Action<string, object> add = (key, value) => values.Add(new KeyValuePair<string, string>(key, Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture)));
				add("uptime", uptime.ElapsedMilliseconds);
				add("numMonitors", monitors.Count);
				add("numProcesses", monitors.Count);
				add("numContexts", 1);
				add("numJavaApplications", javaApplications.Count);
				add("numEventTypes", eventTypes.Count);
				add("numReceived", numReceived);
				add("numProcessed", numReceived);
				add("numEmits", Interlocked.Read(ref numDelivered));
				add("numOutEventsSent", Interlocked.Read(ref numDelivered));
				add("numConsumers", Connected().Count);
				foreach (string zero in new string[] { "numListeners", "numSubListeners", "numQueuedFastTrack", "numQueuedInput", "numFastTracked", "numOutEventsQueued", "numInputQueuedInput", "mostBackedUpICQueueSize", "slowestReceiverQueueSize" })
					add(zero, 0);
				add("mostBackedUpInputContext", "");
				add("slowestReceiver", "");
				StringBuilder display = new StringBuilder();
				foreach (KeyValuePair<string, string> kv in values) display.Append(kv.Key).Append('=').Append(kv.Value).Append(' ');
				EngineStatusSnapshot status = new EngineStatusSnapshot();
				status.Values = values;
				status.Display = display.ToString().Trim();
				return status;
			}
		}

		#endregion
	}
}
