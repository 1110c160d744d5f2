/*
 * Tests drive the static Api against a StandInEngine started on its own port for each test. They
 * inject a monitor script, inspect the engine, send events and check that a RecordingConsumer
 * receives only the events on the channels it subscribed to. The error tests cover connecting
 * where nothing listens, deleting an unknown name, and a consumer losing its engine.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Almevex;
using Almevex.Engine;
using Almevex.Event;
using Xunit;

namespace AlmevexTests
{
    /// <summary>A user's consumer: keeps the events it receives and the reason it was disconnected.</summary>
    public class RecordingConsumer : DisconnectableEventConsumer
    {
        /// <summary>
        /// SendEvents and Count both lock this list, so the test thread can poll Count while events
        /// are being added.
        /// </summary>
        public readonly List<Event> Events = new List<Event>();
        /// <summary>
        /// Stays null until Disconnect is called, which is what the engine-stop test polls for.
        /// </summary>
        public string DisconnectReason;

        public override void SendEvents(Event[] events)
        {
            lock (Events) Events.AddRange(events);
        }

        public override void Disconnect(string reason)
        {
            DisconnectReason = reason;
        }

        public int Count
        {
            get { lock (Events) return Events.Count; }
        }
    }

    /// <summary>
    /// The name puts this class in the shutdown collection, apart from the error tests.
    /// </summary>
    [Collection("zz Shutdown")]
    public class StaticApiTests
    {
        [Fact]
        public void StaticApiInjectsSendsReceivesInspectsAndShutsDown()
        {
            StandInEngine.Start(15911);
            Api.EngineInit();
            Api.ConnectToEngineReceiveOnly("localhost", 15911, "receiver").Disconnect();
            Api.ConnectToEngineMonitorOnly("127.0.0.1", 15911, "monitor").Disconnect();
            EngineManagement engine = Api.ConnectToEngine("localhost", 15911, "api test");

            engine.InjectMonitorScript("package demo;\nevent Tick { string sym; }\nmonitor Watch { action onload() { } }");
            EngineInfo info = engine.InspectEngine();
            Assert.Contains("demo.Watch", info.Monitors.Select(m => m.FullyQualifiedName));
            Assert.Contains("demo.Tick", info.EventTypes.Select(t => t.FullyQualifiedName));
            Assert.Equal(1u, engine.GetStatus().NumMonitors);

            RecordingConsumer consumer = new RecordingConsumer();
            EventSupplier supplier = engine.ConnectEventConsumer(consumer, new[] { "a", "b" });
            // The consumer subscribed to "a" and "b", so the "c" event is dropped for it. It
            // should get 2 events, while the engine still counts all 3 as received.
            engine.SendEvents(new[] { new Event("demo.Tick(\"1\")", "a"), new Event("demo.Tick(\"2\")", "c"), new Event("demo.Tick(\"3\")", "b") });
            engine.FlushEvents();
            engine.Ping();
            // Delivery is polled rather than read straight away, because the events reach the
            // consumer outside this call.
            Assert.True(Wait.Until(() => consumer.Count == 2));
            // The expected order a then b follows the order the events were sent in.
            Assert.Equal(new[] { "a:demo.Tick(\"1\")", "b:demo.Tick(\"3\")" }, consumer.Events.Select(e => e.Channel + ":" + e.Text));
            Assert.Equal(3ul, engine.GetStatus().NumReceived);

            engine.DeleteName("demo.Watch");
            Assert.Empty(engine.InspectEngine().Monitors);
            supplier.Dispose();
            engine.Disconnect();
            Assert.False(engine.IsConnected());

            Api.EngineShutdown();
            Assert.Throws<EngineException>(() => Api.ConnectToEngine("localhost", 15911, "after shutdown").DeleteAll());
            StandInEngine.Stop(15911);
        }
    }

    public class StaticApiErrorTests
    {
        [Fact]
        public void ConnectingWhereNoEngineRunsFails()
        {
            Api.EngineInit();
            Assert.Throws<EngineException>(() => Api.ConnectToEngine("localhost", 15912, "nobody"));
        }

        [Fact]
        public void DeletingAnUnknownNameFails()
        {
            StandInEngine.Start(15913);
            try
            {
                Api.EngineInit();
                EngineManagement engine = Api.ConnectToEngine("localhost", 15913, "deleter");
                Assert.Throws<EngineException>(() => engine.DeleteName("no.Such"));
                engine.Disconnect();
            }
            finally
            {
                StandInEngine.Stop(15913);
            }
        }

        [Fact]
        public void AConsumerIsToldWhenTheEngineStops()
        {
            StandInEngine.Start(15914);
            Api.EngineInit();
            EngineManagement engine = Api.ConnectToEngine("localhost", 15914, "stopper");
            RecordingConsumer consumer = new RecordingConsumer();
            engine.ConnectEventConsumer(consumer, new[] { "a" });

            StandInEngine.Stop(15914);

            Assert.True(Wait.Until(() => consumer.DisconnectReason != null));
            Assert.Throws<EngineException>(() => engine.Ping());
        }
    }
}
