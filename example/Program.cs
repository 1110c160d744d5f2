// The README's example: an engine client against a stand-in engine on this machine.
using System;
using System.Threading;
using Almevex;
using Almevex.Engine;
using Almevex.Engine.Client;
using Almevex.Event;

public static class Program
{
    private class PrintingListener : EventListenerAdapter
    {
        public int Count;

        public override void HandleEvent(Event evt)
        {
            Console.WriteLine("received on '" + evt.Channel + "': " + evt.Text);
            // Interlocked keeps the increment atomic when HandleEvent runs on a delivery thread
            // rather than the Main thread that polls Count.
            Interlocked.Increment(ref Count);
        }
    }

    public static int Main()
    {
        // The port must match the one given to CreateEngineClient and to Stop, since the client
        // looks up the engine by host and port.
        StandInEngine.Start(15903);
        using (IEngineClient client = EngineClientFactory.CreateEngineClient("localhost", 15903, "example"))
        {
            client.ConnectNow();
            // Declares demo.Tick, the type that both event strings sent below are written in.
            client.InjectMonitorScript("package demo;\nevent Tick { string sym; float price; }\nmonitor Watch { action onload() { } }");

            PrintingListener listener = new PrintingListener();
            // Subscribes to "ticks", the channel that both events are sent on.
            client.AddConsumer("ticks", new[] { "ticks" }).AddEventListener(listener);
            client.SendEvents(new Event("demo.Tick(\"ABC\",1.5)", "ticks"), new Event("demo.Tick(\"XYZ\",2.25)", "ticks"));
            client.FlushEvents();
            // Waits at most 100 × 50 ms, which is 5 seconds, and leaves early once Count reaches
            // 2; the program goes on either way.
            for (int i = 0; i < 100 && listener.Count < 2; i++) Thread.Sleep(50);

            EngineInfo info = client.GetRemoteEngineInfo();
            foreach (NamedMonitorInfo monitor in info.Monitors) Console.WriteLine("monitor: " + monitor.FullyQualifiedName);
            foreach (NamedEventTypeInfo type in info.EventTypes) Console.WriteLine("event type: " + type.FullyQualifiedName);
            client.Disconnect();
        }
        StandInEngine.Stop(15903);
        return 0;
    }
}
