/*
 * Answers each request by parsing its text against five request types and replying with event text
 * built by concatenation. The scenario list and a Done marker go to the channel named in
 * RequestScenarios, and instance listings go to the requested channel. Create, Edit and Delete get
 * an Acknowledge on the scenario's .Control channel followed by Created, Edited or Deleted on its
 * .Data channel. Instances sit in a dictionary keyed by ids counting up from 1, guarded by one
 * lock shared by Handle and Update. Update, ChangeState and Die let tests push instance changes
 * onto .Data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Almevex.Engine.Client;
using Almevex.Event;
using Almevex.Event.Parser;

namespace AlmevexTests
{
    /// <summary>
    /// Plays the engine's scenario monitors, as a second client on the engine: it declares the
    /// RequestScenarios event type, answers the scenario service's requests on the default channel, and
    /// keeps the instances it creates.
    /// </summary>
    public class ScenarioMonitor : IDisposable
    {
        /// <summary>
        /// Package prefix for every event name. Handle strips it off to get the request's short
        /// name.
        /// </summary>
        private const string P = "com.almevex.scenario.";
        /// <summary>
        /// Inputs and the scenario's columns are string sequences, and they are formatted through
        /// this type so the text matches what a parser reads back.
        /// </summary>
        private static readonly SequenceFieldType Strings = new SequenceFieldType(FieldTypes.String);
        /// <summary>
        /// These are the only five request types the monitor understands.
        /// </summary>
        private static readonly EventParser Parser = new EventParser(
            new EventType(P + "RequestScenarios", new Field("channel", FieldTypes.String)),
            new EventType(P + "RequestInstancesOnChannel", new Field("scenarioId", FieldTypes.String), new Field("messageId", FieldTypes.Integer), new Field("channel", FieldTypes.String)),
            new EventType(P + "Create", new Field("scenarioId", FieldTypes.String), new Field("messageId", FieldTypes.Integer), new Field("owner", FieldTypes.String), new Field("inputFieldValues", Strings)),
            new EventType(P + "Edit", new Field("scenarioId", FieldTypes.String), new Field("messageId", FieldTypes.Integer), new Field("scenarioInstanceId", FieldTypes.Integer), new Field("inputFieldValues", Strings)),
            new EventType(P + "Delete", new Field("scenarioId", FieldTypes.String), new Field("messageId", FieldTypes.Integer), new Field("scenarioInstanceId", FieldTypes.Integer)));

        /// <summary>
        /// Outputs holds the already formatted list text for the single count output, so a new
        /// instance starts at count 0.
        /// </summary>
        private class Instance
        {
            public string Owner;
            public IList Inputs;
            public string Outputs = "[\"0\"]";
        }

        private readonly IEngineClient client;
        private readonly List<string> scenarios = new List<string>();
        private readonly Dictionary<long, Instance> instances = new Dictionary<long, Instance>();
        /// <summary>
        /// Last id handed out. Ids start at 1 and are not reused after Delete.
        /// </summary>
        private long lastId;

        public ScenarioMonitor(int port, params string[] scenarioEvents)
        {
            scenarios.AddRange(scenarioEvents);
            client = EngineClientFactory.CreateEngineClient("localhost", port, "scenario monitors");
            client.ConnectNow();
            // Declares RequestScenarios in the engine under the com.almevex.scenario package.
            client.InjectMonitorScript("package com.almevex.scenario;\nevent RequestScenarios { string channel; }");
            // The empty channel name subscribes to the default channel, where the scenario
            // service's requests arrive.
            client.AddAsyncConsumer("requests", new[] { "" }).EventReceived += Handle;
        }

        /// <summary>A Scenario event with one output "count" (integer) and the inputs given as (name, type, constraint, default).</summary>
        public static string Scenario(string id, string name, params string[][] inputs)
        {
            // column(i) collects the i-th entry of every input into one formatted string list. For
            // Alpha, column(1) lists integer, string, enumeration and float. With no inputs, as
            // for Beta, each column is an empty list.
            Func<int, string> column = i => Strings.Format(inputs.Select(input => input[i]).ToList());
            // Fields in order: id, name, a description, the four input columns, the single output
            // name "count" and its type, 0, and a dictionary giving the type as dataview.
            return P + "Scenario(" + Q(id) + "," + Q(name) + "," + Q("about " + name) + "," + column(0) + "," + column(1) + ","
                + column(2) + "," + column(3) + ",[\"count\"],[\"integer\"],0,{\"type\":\"dataview\"})";
        }

        private static string Q(string s)
        {
            return FieldTypes.String.Format(s);
        }

        private void Send(string channel, string text)
        {
            client.SendEvents(new Event(text, channel));
        }

        private void Handle(Event request)
        {
            Event e = Parser.Parse(request.Text);
            // Fields are read only if the request type declares them. RequestScenarios has
            // neither, so sid is null and messageId 0.
            string name = e.Name.Substring(P.Length), sid = e.EventType.FieldNames.Contains("scenarioId") ? (string)e.GetField("scenarioId") : null;
            string control = sid + ".Control", data = sid + ".Data";
            long messageId = e.EventType.FieldNames.Contains("messageId") ? (long)e.GetField("messageId") : 0;
            // Held for the whole reply so that id allocation, the stored inputs and the order of
            // replies stay consistent with Update called from the test thread.
            lock (instances)
            {
                switch (name)
                {
                    case "RequestScenarios":
                        string reply = (string)e.GetField("channel");
                        foreach (string scenario in scenarios) Send(reply, scenario);
                        // Sent after every scenario, marking the end of the list.
                        Send(reply, P + "RequestScenariosDone()");
                        break;
                    case "RequestInstancesOnChannel":
                        foreach (KeyValuePair<long, Instance> i in instances)
                            Send((string)e.GetField("channel"), P + "Instance(" + Q(sid) + "," + messageId + "," + i.Key + "," + Q(i.Value.Owner) + ",\"RUNNING\"," + Strings.Format(i.Value.Inputs) + "," + i.Value.Outputs + ")");
                        Send((string)e.GetField("channel"), P + "RequestInstancesDone(" + Q(sid) + "," + messageId + ")");
                        break;
                    case "Create":
                        // lastId is incremented before use, so the first instance gets id 1. The
                        // owner and inputs are stored as sent.
                        Instance created = new Instance { Owner = (string)e.GetField("owner"), Inputs = (IList)e.GetField("inputFieldValues") };
                        instances[++lastId] = created;
                        // Acknowledge goes to Control first, with the new id and its outputs, then
                        // Created goes to Data.
                        Send(control, P + "Acknowledge(" + Q(sid) + "," + messageId + "," + lastId + ",true," + created.Outputs + ")");
                        Send(data, P + "Created(" + Q(sid) + "," + messageId + "," + lastId + "," + Q(created.Owner) + ",\"RUNNING\"," + Strings.Format(created.Inputs) + "," + created.Outputs + ")");
                        break;
                    case "Edit":
                        long edited = (long)e.GetField("scenarioInstanceId");
                        // Edit replaces the stored inputs wholesale, and its acknowledgement
                        // carries an empty output list.
                        instances[edited].Inputs = (IList)e.GetField("inputFieldValues");
                        Send(control, P + "Acknowledge(" + Q(sid) + "," + messageId + "," + edited + ",true,[])");
                        Send(data, P + "Edited(" + Q(sid) + "," + messageId + "," + edited + "," + Strings.Format(instances[edited].Inputs) + "," + instances[edited].Outputs + ")");
                        break;
                    case "Delete":
                        long deleted = (long)e.GetField("scenarioInstanceId");
                        // The acknowledgement and Deleted are sent whether or not the id was
                        // present.
                        instances.Remove(deleted);
                        Send(control, P + "Acknowledge(" + Q(sid) + "," + messageId + "," + deleted + ",true,[])");
                        Send(data, P + "Deleted(" + Q(sid) + "," + messageId + "," + deleted + ")");
                        break;
                }
            }
        }

        /// <summary>The instance's outputs change: an Update event on the scenario's data channel.</summary>
        public void Update(string sid, long id, long count)
        {
            // Only the stored outputs change, under the lock, so later listings show the new
            // count. The Update event carries count as its one output.
            lock (instances) instances[id].Outputs = "[\"" + count + "\"]";
            Send(sid + ".Data", P + "Update(" + Q(sid) + "," + id + ",1.5,[\"" + count + "\"])");
        }

        public void ChangeState(string sid, long id, string state)
        {
            // Unlike Update, ChangeState and Die leave the stored instance alone, so a later
            // listing still reports it as RUNNING.
            Send(sid + ".Data", P + "StateChange(" + Q(sid) + "," + id + "," + Q(state) + ")");
        }

        public void Die(string sid, long id)
        {
            Send(sid + ".Data", P + "InstanceDied(" + Q(sid) + "," + id + ")");
        }

        public void Dispose()
        {
            client.Dispose();
        }
    }
}
