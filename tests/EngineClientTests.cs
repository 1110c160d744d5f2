/*
 * Tests the engine client against in-process StandInEngine instances. Each test class derives from
 * EngineTestBase, which starts an engine on a fresh port, connects a client, and afterwards
 * disposes the client, stops the engine and deletes the temporary files the test wrote. The tests
 * cover connecting and reconnecting, injecting and deleting names, sending events through
 * consumers and files, inspection and status polling, engine-to-engine routing, and property
 * change notification. StandInEngine hands events to consumers on its own delivery thread, so
 * tests that check received events first wait with Wait.Until or flush. Tests that need a second
 * engine start it on an offset port and stop it themselves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Almevex;
using Almevex.Engine;
using Almevex.Engine.Client;
using Almevex.Event;
using Almevex.Util;
using Xunit;

namespace AlmevexTests
{
    /// <summary>Keeps the events delivered to it.</summary>
    public class CollectingListener : EventListenerAdapter
    {
        public readonly List<Event> Events = new List<Event>();

        public override void HandleEvent(Event evt)
        {
            // Events arrive on the engine's delivery thread while the test thread reads Texts, so
            // both sides lock the list.
            lock (Events) Events.Add(evt);
        }

        public string[] Texts
        {
            get { lock (Events) return Events.Select(e => e.Text).ToArray(); }
        }
    }

    /// <summary>Each test gets a stand-in engine on a port of its own and a connected engine client.</summary>
    public abstract class EngineTestBase : IDisposable
    {
        /// <summary>
        /// Incremented before use, so the first instance gets 16001; xUnit builds a new instance
        /// for every test, so each test gets its own base port.
        /// </summary>
        private static int nextPort = 16000;
        protected readonly int Port = System.Threading.Interlocked.Increment(ref nextPort);
        protected readonly IEngineClient Client;
        private readonly List<string> files = new List<string>();

        protected EngineTestBase()
        {
            StandInEngine.Start(Port);
            // ConnectNow connects before the constructor returns and throws EngineException if no
            // engine answers, so every test starts connected.
            Client = EngineClientFactory.CreateEngineClient("localhost", Port, "test client");
            Client.ConnectNow();
        }

        protected string TempFile(string content)
        {
            // A Guid in the name keeps files from parallel tests apart; each path is recorded so
            // Dispose can delete it.
            string file = Path.Combine(Path.GetTempPath(), "almevex-" + Guid.NewGuid() + ".txt");
            File.WriteAllText(file, content);
            files.Add(file);
            return file;
        }

        protected string[] Monitors()
        {
            // Queries the engine now rather than using a polled value, and returns fully qualified
            // names such as "d.F".
            return Client.GetRemoteEngineInfo().Monitors.Select(m => m.FullyQualifiedName).ToArray();
        }

        protected CollectingListener Listen(string consumer, params string[] channels)
        {
            CollectingListener listener = new CollectingListener();
            Client.AddConsumer(consumer, channels).AddEventListener(listener);
            return listener;
        }

        /// <summary>
        /// Runs after every test. Only the engine on Port is stopped here, which is why tests that
        /// start engines on offset ports stop those themselves.
        /// </summary>
        public virtual void Dispose()
        {
            Client.Dispose();
            StandInEngine.Stop(Port);
            foreach (string file in files) File.Delete(file);
        }
    }

    public class ConnectionTests : EngineTestBase
    {
        [Fact]
        public void ConnectsTracksTheConnectionAndDisconnects()
        {
            List<object> connected = new List<object>(), allConsumers = new List<object>();
            Client.FlushListeners(); // the connection's own notification is delivered before the listener joins
            // The "connected" listener is synchronous, so its values are already in the list when
            // Disconnect and ConnectNow return and can be checked right away. The
            // "allConsumersConnected" listener is asynchronous, so it is checked only after
            // FlushListeners.
            Client.AddPropertyChangeListenerSync("connected", (sender, e) => { lock (connected) connected.Add(e.NewValue); });
            Client.AddPropertyChangeListener("allConsumersConnected", (sender, e) => { lock (allConsumers) allConsumers.Add(e.NewValue); });
            Client.SetReconnectPeriod(0);
            Client.AddConsumer("c", new[] { "c" });
            Assert.True(Client.IsConnected);

            Client.Disconnect();
            Assert.False(Client.IsConnected);
            // A single false, because the listener joined after the client first connected.
            Assert.Equal(new object[] { false }, connected);

            Client.ConnectNow();
            Assert.True(Client.IsConnected);
            Assert.Equal(new object[] { false, true }, connected);
            Client.FlushListeners();
            lock (allConsumers) Assert.Equal(new object[] { false, true }, allConsumers);
            Assert.True(Client.GetConsumer("c").ConsumerConnected);
        }

        [Fact]
        public void ConnectingWhereNoEngineRunsFails()
        {
            // Nothing is started on Port + 500, so StandInEngine.Find finds no engine and reports
            // a refused connection, which reaches the caller as EngineException.
            using (IEngineClient nowhere = EngineClientFactory.CreateEngineClient("localhost", Port + 500, "nowhere"))
            {
                Assert.Throws<EngineException>(() => nowhere.ConnectNow());
                Assert.False(nowhere.IsConnected);
            }
        }

        [Fact]
        public void TheBackgroundThreadConnectsWhenTheEngineComesAndReconnectsAfterItReturns()
        {
            int port = Port + 600;
            using (IEngineClient client = EngineClientFactory.CreateEngineClient("localhost", port, "background"))
            {
                client.ConnectionPollingInterval = 50;
                client.ConnectInBackground();
                Assert.False(client.IsConnected);

                // Once the engine is stopped, every call on the old connection reports a lost
                // connection. The background thread notices this, and after the restart connects
                // again within its 50 ms polling.
                StandInEngine.Start(port);
                Assert.True(Wait.Until(() => client.IsConnected));
                StandInEngine.Stop(port);
                Assert.True(Wait.Until(() => !client.IsConnected));
                StandInEngine.Start(port);
                Assert.True(Wait.Until(() => client.IsConnected));
                client.InjectMonitorScript("monitor Back {}");
                // A restarted engine is a new RunningEngine with empty name lists, so "Back" must
                // be the only monitor.
                Assert.Equal("Back", client.GetRemoteEngineInfo().Monitors.Single().Name);
            }
            StandInEngine.Stop(port);
        }

        private class NeverPolicy : IReconnectPolicy
        {
            public int Asked;
            /// <summary>
            /// Counts the calls so the test can show the policy was consulted, and always refuses.
            /// </summary>
            public bool CanConnectNow(IEngineClient client) { Asked++; return false; }
            public void Deregister(IEngineClient client) { }
        }

        [Fact]
        public void AReconnectPolicyThatRefusesKeepsTheClientDisconnected()
        {
            NeverPolicy policy = new NeverPolicy();
            Client.SetReconnectPolicy(policy);
            Client.Disconnect();
            // While the policy refuses, even an explicit ConnectNow fails rather than bypassing
            // it.
            Assert.Throws<EngineException>(() => Client.ConnectNow());
            Assert.True(policy.Asked > 0);
            Client.SetReconnectPolicy(null);
            Client.ConnectNow();
            Assert.True(Client.IsConnected);
        }
    }

    public class InjectionTests : EngineTestBase
    {
        [Fact]
        public void InjectsEplFromStringsAndFiles()
        {
            // The package statement qualifies every declaration in its script, giving a.E and a.M.
            Client.InjectMonitorScript("package a;\nevent E { integer i; }\nmonitor M {}");
            Client.InjectMonitorScript(new MonitorScript("package b; monitor N {}"));
            // The EPL comment is blanked out before declarations are matched, so Commented is
            // never declared.
            Client.InjectMonitorScriptFromFile(TempFile("package c;\n// monitor Commented {}\nmonitor O {}\naggregate Sum {}"));

            EngineInfo info = Client.GetRemoteEngineInfo();
            // Monitors are listed in the order they were injected.
            Assert.Equal(new[] { "a.M", "b.N", "c.O" }, info.Monitors.Select(m => m.FullyQualifiedName));
            Assert.Equal("a.E", info.EventTypes.Single().FullyQualifiedName);
            Assert.Equal("c.Sum", info.Aggregates.Single().FullyQualifiedName);
            // a.M already exists. Every declaration in a script is checked before any is recorded,
            // so a duplicate rejects the whole script.
            Assert.Throws<EngineException>(() => Client.InjectMonitorScript("package a; monitor M {}"));
        }

        [Fact]
        public void InjectsJavaApplicationsAndDeploymentPackages()
        {
            Client.InjectJavaApplication(new byte[] { 0x50, 0x4b, 3, 4 });
            Client.InjectJavaApplicationsFromFile(new[] { TempFile("jar bytes") });
            Client.InjectCDP(Encoding.UTF8.GetBytes("monitor FromCdp {}"));
            Client.InjectCDP(Encoding.UTF8.GetBytes("monitor NamedCdp {}"), "named.cdp");
            Client.InjectCDPsFromFile(new[] { TempFile("package p; event FromCdpFile {}") });

            EngineInfo info = Client.GetRemoteEngineInfo();
            // One application comes from the bytes and one from the file.
            Assert.Equal(2, info.JavaApplications.Length);
            // The test expects the deployment package bytes to be read as EPL, with monitors
            // recorded in injection order, whether or not a name is given.
            Assert.Equal(new[] { "FromCdp", "NamedCdp" }, info.Monitors.Select(m => m.Name));
            Assert.Equal("p.FromCdpFile", info.EventTypes.Single().FullyQualifiedName);

            // a file whose reads fail with an IOException ends the read instead of retrying it forever
            Assert.True(System.Threading.Tasks.Task.Run(() => Client.InjectCDPsFromFile(new[] { "/proc/self/mem" })).Wait(10000));
        }

        [Fact]
        public void DeletesAndKillsNames()
        {
            // Seven names in package d; the calls below remove them with short and with qualified
            // names.
            Client.InjectMonitorScript("package d; monitor A {} monitor B {} monitor C {} monitor D {} monitor E {} monitor F {} event T {}");
            Client.DeleteName("d.A", false);
            // A short name such as "B" is resolved as well as a qualified one.
            Client.DeleteNames(new[] { "B", "d.C" }, true);
            Client.KillName("D");
            Client.KillNames(new[] { "d.E" });
            string names = TempFile("# names\nd.T\n"), killed = TempFile("d.F\n");
            // The "#" line is skipped as a comment, so only the event type d.T is deleted, leaving
            // monitor d.F.
            Client.DeleteNamesFromFile(new[] { names }, false);
            Assert.Equal(new[] { "d.F" }, Monitors());
            Assert.Empty(Client.GetRemoteEngineInfo().EventTypes);

            Client.KillNamesFromFile(new[] { killed });
            Assert.Empty(Monitors());
            // the files are closed once read
            File.Open(names, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
            File.Open(killed, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
            Client.InjectMonitorScript("monitor G {} monitor H {}");
            // The engine's DeleteAll clears only monitors, so only monitors are checked after it.
            Client.DeleteAll();
            Assert.Empty(Monitors());
        }

        [Fact]
        public void AnUnknownNameIsAnError()
        {
            // An unknown name fails in the engine and reaches the caller as EngineException, for
            // delete and kill alike.
            Assert.Throws<EngineException>(() => Client.DeleteName("no.Such", false));
            Assert.Throws<EngineException>(() => Client.KillName("NoSuch"));
        }
    }

    public class EventTests : EngineTestBase
    {
        [Fact]
        public void SendsEventsToTheConsumersOfTheirChannels()
        {
            // One consumer on two channels receives the events of both, in the order they were
            // sent.
            CollectingListener ab = Listen("ab", "a", "b");
            List<string> viaCallback = new List<string>();
            // An async consumer reports events through its EventReceived callback instead of
            // listeners.
            IConsumerOperations onC = Client.AddAsyncConsumer("c", new[] { "c" });
            onC.EventReceived += e => { lock (viaCallback) viaCallback.Add(e.Text); };

            Client.SendEvents(new Event("E(1)", "a"), new Event("E(2)", "c"));
            Client.SendEvents(false, new Event("E(3)", "b"));
            Client.FlushEvents();

            // Delivery happens on the engine's own thread after SendEvents returns, so the test
            // polls instead of asserting at once.
            Assert.True(Wait.Until(() => ab.Texts.Length == 2 && viaCallback.Count == 1));
            Assert.Equal(new[] { "E(1)", "E(3)" }, ab.Texts);
            Assert.Equal(new[] { "E(2)" }, viaCallback);
            // NumReceived counts every event sent in, 2 + 1 = 3, whether or not any consumer takes
            // it.
            Assert.Equal(3ul, Client.GetRemoteStatus().NumReceived);
        }

        [Fact]
        public void ManagesConsumersAndTheirChannels()
        {
            CollectingListener listener = Listen("one", "x");
            IConsumerOperations one = Client.GetConsumer("one");
            // Reusing a consumer name throws, and the consumer already holding that name stays
            // connected.
            Assert.Throws<EngineException>(() => Client.AddConsumer("one", new[] { "other" }));
            Assert.True(one.ConsumerConnected);
            Client.AddConsumer("two", new[] { "y" });
            Assert.Equal(new[] { "one", "two" }, Client.GetAllConsumers().Select(c => c.Name).OrderBy(n => n));
            Assert.True(Client.AllConsumersConnected);

            // After this, "one" listens only on "y", so of the two events sent next it gets only
            // the "y" one.
            one.SetChannels(new[] { "y" });
            Client.SendEvents(new Event("E(\"x\")", "x"), new Event("E(\"y\")", "y"));
            Assert.True(Wait.Until(() => listener.Texts.Length == 1));
            Assert.Equal("E(\"y\")", listener.Texts[0]);

            Client.RemoveConsumer("two");
            Assert.Null(Client.GetConsumer("two"));
            Client.RemoveAllConsumers();
            Assert.Empty(Client.GetAllConsumers());
            // The engine counts a consumer only while its subscription is still present, so with
            // every consumer removed the count is 0.
            Assert.Equal(0u, Client.GetRemoteStatus().NumConsumers);
        }

        [Fact]
        public void SendsEventFilesWithCommentsAndBatches()
        {
            // Listens on the empty channel, which is where the test expects the file's events to
            // arrive, since none of them names a channel.
            CollectingListener listener = Listen("files", "");
            // The "#" and "//" lines are comments and the BATCH lines are markers, so exactly four
            // events reach the engine.
            string file = TempFile("# a comment\nE(1)\n// another\nBATCH 0\nE(2)\nE(3)\nBATCH 10\nE(4)\n");

            Client.SendEventsFromFile(new[] { file }, 1);

            Assert.True(Wait.Until(() => listener.Texts.Length == 4));
            Assert.Equal(new[] { "E(1)", "E(2)", "E(3)", "E(4)" }, listener.Texts);
        }

        [Fact]
        public void CancellingStopsTheFileBeingSent()
        {
            // The large BATCH value holds E(2) back long enough for the cancel to take effect
            // first.
            string file = TempFile("BATCH 0\nE(1)\nBATCH 60000\nE(2)\n");
            System.Threading.Tasks.Task sending = System.Threading.Tasks.Task.Run(() => Client.SendEventsFromFile(new[] { file }, 1));
            // Cancelling starts only once E(1) has reached the engine, so the count cannot already
            // have reached 2.
            Assert.True(Wait.Until(() => Client.GetRemoteStatus().NumReceived == 1));

            Client.CancelSendFileRead();
            System.Threading.Thread.Sleep(100);
            // Still 1 after 100 ms: E(2) was never sent.
            Assert.Equal(1ul, Client.GetRemoteStatus().NumReceived);
        }
    }

    public class InspectionTests : EngineTestBase
    {
        [Fact]
        public void InspectsTheEngineDirectlyAndByPolling()
        {
            List<EngineInfo> seen = new List<EngineInfo>();
            Client.AddPropertyChangeListenerSync("engineInfo", (sender, e) => { lock (seen) seen.Add((EngineInfo)e.NewValue); });
            // Polling every 50 ms is fast enough for the wait below to see a polled result that
            // includes the injected monitor.
            Client.InspectPollingInterval = 50;
            Client.StartInspectPollingThread();
            Client.InjectMonitorScript("package i; event T {} monitor M {}");
            Listen("receiver", "r");

            EngineInfo info = Client.GetRemoteEngineInfo();
            Assert.Equal("i.M", info.Monitors.Single().FullyQualifiedName);
            // The engine always reports one context, "main".
            Assert.Equal("main", info.Contexts.Single().Name);
            // Each connected consumer shows up as a receiver carrying the channels it subscribed
            // to.
            Assert.Equal(new[] { "r" }, info.Receivers.Single().Channels);
            Assert.True(Wait.Until(() => { lock (seen) return seen.Any(s => s.NumMonitors == 1); }));
            // GetEngineInfo is checked only after polling has delivered a value with one monitor.
            Assert.Equal(1u, Client.GetEngineInfo().NumMonitors);
            Client.StopInspectPollingThread();
        }

        [Fact]
        public void ReadsTheStatusDirectlyAndByPolling()
        {
            List<EngineStatus> seen = new List<EngineStatus>();
            Client.AddPropertyChangeListenerSync("status", (sender, e) => { lock (seen) seen.Add((EngineStatus)e.NewValue); });
            Client.InjectMonitorScript("monitor S {} event T {}");
            Client.StatusPollingInterval = 50;
            Client.StartStatusPollingThread();

            EngineStatus status = Client.GetRemoteStatus();
            Assert.Equal(1u, status.NumMonitors);
            Assert.Equal(1u, status.NumEventTypes);
            // Status values are strings written in the invariant culture; counters the engine does
            // not track read "0".
            Assert.Equal("0", status.AllValues["numQueuedInput"]);
            Assert.True(Wait.Until(() => { lock (seen) return seen.Count > 0; }));
            Assert.Equal(1u, Client.Status.NumMonitors);
            Client.StopStatusPollingThread();
        }
    }

    public class EngineToEngineTests : EngineTestBase
    {
        [Fact]
        public void AttachesAsAConsumerOfAnotherEngineAndDetaches()
        {
            int sourcePort = Port + 700;
            StandInEngine.Start(sourcePort);
            using (IEngineClient source = EngineClientFactory.CreateEngineClient("localhost", sourcePort, "source"))
            {
                source.ConnectNow();
                CollectingListener listener = Listen("attached", "s");
                // Attaching first removes any earlier attachment with the same channels, so
                // attaching again through host and port at 1080 does not deliver events twice.
                Client.AttachAsConsumerOfEngine(source, new[] { "s" });
                source.SendEvents(new Event("E(1)", "s"));
                Assert.True(Wait.Until(() => listener.Texts.Length == 1));

                Client.DetachAsConsumerOfEngine(source, new[] { "s" });
                Client.AttachAsConsumerOfEngine("localhost", sourcePort, new[] { "s" });
                source.SendEvents(new Event("E(2)", "s"));
                Assert.True(Wait.Until(() => listener.Texts.Length == 2));
                // Detach matches the channel list exactly and in order, so it must name the same
                // channels as the attach.
                Client.DetachAsConsumerOfEngine("localhost", sourcePort, new[] { "s" });
                source.SendEvents(new Event("E(3)", "s"));
                source.SendEvents(new Event("E(4)", "s"));
                System.Threading.Thread.Sleep(100);
                // Neither of the events sent after the detach arrives.
                Assert.Equal(new[] { "E(1)", "E(2)" }, listener.Texts);
            }
            StandInEngine.Stop(sourcePort);
        }

        [Fact]
        public void ReceiverConnectionsGetTheEnginesEvents()
        {
            int receiverPort = Port + 800;
            StandInEngine.Start(receiverPort);
            using (IEngineClient receiver = EngineClientFactory.CreateEngineClient("localhost", receiverPort, "receiver"))
            {
                receiver.ConnectNow();
                CollectingListener listener = new CollectingListener();
                receiver.AddConsumer("in", new[] { "out" }).AddEventListener(listener);

                // The engine forwards an event to a receiver connection only if the event's
                // channel is among that connection's channels, which is why E(2) on "elsewhere"
                // stays behind.
                Client.SetReceiverConnections(new EngineConnection("localhost", receiverPort, new[] { "out" }));
                EngineConnection connection = Client.GetReceiverConnections().Single();
                Assert.Equal(receiverPort, connection.Port);
                Assert.Equal(new[] { "out" }, connection.Channels);
                // An empty channel name prints as nothing before the first separator, as "[, out]"
                // shows.
                Assert.EndsWith("channels [, out]", new EngineConnection("localhost", receiverPort, new[] { "", "out" }).ToString());

                Client.SendEvents(new Event("E(1)", "out"), new Event("E(2)", "elsewhere"));
                Assert.True(Wait.Until(() => listener.Texts.Length == 1));
                Assert.Equal("E(1)", listener.Texts[0]);
            }
            StandInEngine.Stop(receiverPort);
        }
    }

    public class PropertyChangeTests
    {
        [Fact]
        public void AnAllPropertiesListenerHearsAChangeOnce()
        {
            int calls = 0;
            PropertyChangeSupport support = new PropertyChangeSupport(this);
            support.AddPropertyChangeListener((sender, e) => calls++);
            // The property name is empty; a listener registered for all properties must still be
            // called exactly once.
            support.FireChange("", 1, 2);
            Assert.Equal(1, calls);
        }
    }
}
