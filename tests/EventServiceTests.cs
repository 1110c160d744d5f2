/*
 * Tests the event service against an engine started on a port of its own. Each test instance takes
 * the next port from a shared counter and starts the engine there. It then creates the service
 * under test and a second engine client called monitor, and Dispose shuts down all three. The
 * monitor puts events onto channels and, once Answer is called, replies to each Request with a
 * Response carrying the request's messageId. Asynchronous deliveries are awaited through
 * Wait.Until polling rather than fixed sleeps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Almevex;
using Almevex.Engine.Client;
using Almevex.Event;
using Almevex.Event.Parser;
using Almevex.Services.Event;
using Xunit;

namespace AlmevexTests
{
    public class EventServiceTests : IDisposable
    {
        /// <summary>
        /// Static and shared by every instance. Interlocked.Increment hands each test a distinct
        /// port from 17001 upwards, so tests never share an engine.
        /// </summary>
        private static int nextPort = 17000;
        private static readonly EventType Request = new EventType("Request", new Field("messageId", FieldTypes.Integer), new Field("q", FieldTypes.String));
        private static readonly EventType Response = new EventType("Response", new Field("messageId", FieldTypes.Integer), new Field("a", FieldTypes.String));
        private static readonly EventType Other = new EventType("Other", new Field("n", FieldTypes.Integer));

        private readonly int port = Interlocked.Increment(ref nextPort);
        private readonly IEventService service;
        private readonly IEngineClient monitor;

        public EventServiceTests()
        {
            // The engine is started first because the monitor's ConnectNow needs it. The service
            // is only created here, and Connected waits for it to report IsConnected.
            StandInEngine.Start(port);
            service = EventServiceFactory.CreateEventService("localhost", port, "event service");
            monitor = EngineClientFactory.CreateEngineClient("localhost", port, "monitor");
            monitor.ConnectNow();
        }

        public void Dispose()
        {
            service.Dispose();
            monitor.Dispose();
            StandInEngine.Stop(port);
        }

        /// <summary>Plays the monitor that answers: each Request on "requests" gets a Response on "replies"
        /// with its messageId, after the delay.</summary>
        private void Answer(int delayMillis)
        {
            EventParser parser = new EventParser(Request);
            // The handler runs on the async consumer, so the sleep delays only the reply. The
            // Response goes out on replies, the channel the request-response tests open.
            monitor.AddAsyncConsumer("answers", new[] { "requests" }).EventReceived += request =>
            {
                Thread.Sleep(delayMillis);
                // The received event is reparsed as a Request so its messageId and q can be read
                // as typed fields.
                Event parsed = parser.Parse(request.Text);
                Event response = new Event(Response);
                // Copying messageId is what ties the Response to the Request it answers.
                response.SetField("messageId", parsed.GetField("messageId"));
                response.SetField("a", "re: " + parsed.GetField("q"));
                response.Channel = "replies";
                monitor.SendEvents(response);
            };
        }

        private static Event NewRequest(string q)
        {
            // Only q and the channel are set; requests is the channel Answer listens on.
            Event request = new Event(Request);
            request.SetField("q", q);
            request.Channel = "requests";
            return request;
        }

        private IEventServiceChannel Connected(string channels)
        {
            // The wait makes later sends happen only after the service reports itself connected.
            IEventServiceChannel channel = service.AddChannel(channels, null);
            Assert.True(Wait.Until(() => service.IsConnected));
            return channel;
        }

        [Fact]
        public void ChannelsDeliverEventsToTheListenersOfTheirTypes()
        {
            IEventServiceChannel channel = Connected("data");
            Assert.Same(channel, service.GetChannel("data"));
            List<string> others = new List<string>(), all = new List<string>();
            // Typed listeners see only their own type on this channel. Other(2) goes to elsewhere
            // and never arrives. Other(1) comes from the monitor and Other(3) from the service
            // itself, and both reach the listener.
            channel.AddEventListener(e => { lock (others) others.Add(e.Text); }, Other);
            CollectingListener responses = new CollectingListener();
            channel.AddEventListener(responses, Response);
            // A listener with no type gets every event on data: Other(1), the Response and
            // Other(3), three in all.
            channel.AddEventListener(e => { lock (all) all.Add(e.Name); });

            monitor.SendEvents(new Event("Other(1)", "data"), new Event("Response(1,\"x\")", "data"), new Event("Other(2)", "elsewhere"));
            service.SendEvent(new Event("Other(3)", "data"));

            Assert.True(Wait.Until(() => others.Count == 2 && responses.Texts.Length == 1));
            Assert.Equal(new[] { "Other(1)", "Other(3)" }, others);
            Assert.Equal(new[] { "Response(1,\"x\")" }, responses.Texts);
            Assert.True(Wait.Until(() => { lock (all) return all.Count == 3; }));

            // Removing the channel destroys it, and GetChannel then returns null.
            channel.RemoveEventListener(responses, Response);
            service.RemoveChannel("data");
            Assert.Null(service.GetChannel("data"));
            Assert.True(channel.Destroyed);
        }

        [Fact]
        public void IsConnectedFollowsTheEngine()
        {
            // 500 above this test's port nothing is listening yet, so the later service starts
            // disconnected.
            int laterPort = port + 500;
            using (IEventService later = EventServiceFactory.CreateEventService("localhost", laterPort, "later"))
            {
                List<object> changes = new List<object>();
                later.IsConnectedChanged += (sender, e) => { lock (changes) changes.Add(e.NewValue); };
                Assert.False(later.IsConnected);

                // The engine starts only after the service exists, showing that the service
                // connects on its own and raises IsConnectedChanged with true.
                StandInEngine.Start(laterPort);
                Assert.True(Wait.Until(() => later.IsConnected));
                Assert.True(Wait.Until(() => { lock (changes) return changes.Contains(true); }));
            }
            StandInEngine.Stop(laterPort);
        }

        [Fact]
        public void AChannelStringNamesEachChannelOnce()
        {
            // Names are split on commas and whitespace, and the repeated b counts once. The name
            // is rebuilt sorted as "a, b", the same channel is found from the names as an array,
            // and the engine lists a and b for the receiver named event service.
            IEventServiceChannel channel = service.AddChannel("b, a\tb", null);
            Assert.Equal("a, b", channel.Name);
            Assert.Same(channel, service.GetChannel(new[] { "a", "b" }));
            Assert.True(Wait.Until(() => service.IsConnected));
            Assert.Equal(new[] { "a", "b" }, monitor.GetRemoteEngineInfo().Receivers.Single(r => r.Name == "event service").Channels.OrderBy(c => c));
        }

        [Fact]
        public void RequestResponseReturnsTheMatchingResponse()
        {
            Answer(0);
            IEventServiceChannel channel = Connected("replies");

            // The first call gives a 5000 ms timeout and the second uses the overload without one.
            // Each wrapper's lock is released once its event has been read.
            IResponseWrapper first = channel.RequestResponse(NewRequest("one"), Response, 5000);
            Assert.Equal("re: one", first.Event.GetField("a"));
            first.ReleaseLock();
            IResponseWrapper second = channel.RequestResponse(NewRequest("two"), Response);
            Assert.Equal("re: two", second.Event.GetField("a"));
            second.ReleaseLock();
        }

        [Fact]
        public void NoResponseInTimeIsATimeoutAndTheLateResponseIsPassedOn()
        {
            // Replies come 400 ms after each request, past the 100 ms timeout. The call throws,
            // and the reply that arrives afterwards is raised through LateResponseReceived.
            Answer(400);
            IEventServiceChannel channel = Connected("replies");
            List<Event> late = new List<Event>();
            channel.LateResponseReceived += e => { lock (late) late.Add(e); };

            Assert.Throws<ResponseTimeoutException>(() => channel.RequestResponse(NewRequest("slow"), Response, 100));

            Assert.True(Wait.Until(() => late.Count == 1));
            Assert.Equal("re: slow", late[0].GetField("a"));
        }

        /// <summary>
        /// Keeps the last response or exception so the test can poll for it.
        /// </summary>
        private class Listener : IResponseListener
        {
            public Event Response;
            public Exception Exception;
            public void HandleResponse(Event request, Event response) { Response = response; }
            public void HandleException(Exception e) { Exception = e; }
        }

        [Fact]
        public void AsyncRequestResponseCallsTheListener()
        {
            Answer(0);
            IEventServiceChannel channel = Connected("replies");
            Listener answered = new Listener();
            channel.AsyncRequestResponse(answered, NewRequest("async"), Response);
            Assert.True(Wait.Until(() => answered.Response != null));
            Assert.Equal("re: async", answered.Response.GetField("a"));

            Listener unanswered = new Listener();
            // No Other is ever sent, so after 100 ms the listener receives a
            // ResponseTimeoutException instead of a response.
            channel.AsyncRequestResponse(unanswered, new Event(Request), Other, 100);
            Assert.True(Wait.Until(() => unanswered.Exception != null));
            Assert.IsType<ResponseTimeoutException>(unanswered.Exception);
        }
    }
}
