/*
 * Tests scenario discovery, the instance lifecycle and input validation against a ScenarioMonitor
 * on an engine with the test's own port. The constructor starts the engine and the monitor with
 * three scenarios. It then creates the service with an exclusion filter for scenario_hidden and a
 * listener that records property names. It waits for discovery to finish, so each test starts with
 * the two visible scenarios known. The tests check the per-input messages carried by
 * InvalidInputParameterException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Almevex;
using Almevex.Services.Scenario;
using Almevex.Util;
using Xunit;

namespace AlmevexTests
{
    public class ScenarioServiceTests : IDisposable
    {
        /// <summary>
        /// Ports count up from 18001, apart from the range EventServiceTests uses.
        /// </summary>
        private static int nextPort = 18000;
        /// <summary>
        /// Alpha's constraints: limit is an integer from 1 to 10 that cannot change after launch.
        /// label is 2 to 5 characters in upper case, price a float from 0.5 to 500, and colour
        /// either red or blue.
        /// </summary>
        private const string Limit = "<validation type=\"integer\" minvalue=\"1\" maxvalue=\"10\" mutability=\"immutable\"/>";
        private const string Label = "<validation type=\"string\" minlength=\"2\" maxlength=\"5\" stringcase=\"upper\"/>";
        private const string Price = "<validation type=\"float\" minvalue=\"0.5\" maxvalue=\"500\"/>";
        private const string Colour = "<validation type=\"enumeration\"><enumeration><enumvalue label=\"red\"/><enumvalue label=\"blue\"/></enumeration></validation>";

        private readonly int port = Interlocked.Increment(ref nextPort);
        private readonly ScenarioMonitor monitor;
        private readonly List<string> serviceChanges = new List<string>();
        private readonly IScenarioService service;

        public ScenarioServiceTests()
        {
            StandInEngine.Start(port);
            // The monitor must be connected before the service is created, so that it is listening
            // when discovery requests arrive.
            monitor = new ScenarioMonitor(port,
                ScenarioMonitor.Scenario("scenario_a", "Alpha", new[] { "limit", "integer", Limit, "5" }, new[] { "label", "string", Label, "AB" }, new[] { "colour", "enumeration", Colour, "red" }, new[] { "price", "float", Price, "1.0" }),
                ScenarioMonitor.Scenario("scenario_b", "Beta"),
                ScenarioMonitor.Scenario("scenario_hidden", "Hidden"));
            Dictionary<string, object> config = new Dictionary<string, object> { { "scenarioExclusionFilter", new List<string> { "scenario_hidden" } } };
            service = ScenarioServiceFactory.CreateScenarioService("localhost", port, config, (sender, e) => { lock (serviceChanges) serviceChanges.Add(e.PropertyName); });
            // Service discovery covers only the scenarios. Each definition has its own
            // DiscoveryStatus for its instances, which tests wait on before using them.
            Assert.True(Wait.Until(() => service.DiscoveryStatus == DiscoveryStatus.Complete));
        }

        public void Dispose()
        {
            service.Dispose();
            monitor.Dispose();
            StandInEngine.Stop(port);
        }

        [Fact]
        public void DiscoversTheEnginesScenariosLeavingOutTheExcluded()
        {
            // scenario_hidden is left out by the filter. Sorting removes any dependence on the
            // order of discovery.
            Assert.Equal(new[] { "scenario_a", "scenario_b" }, service.GetScenarioIds().OrderBy(s => s));
            Assert.Equal(new[] { "Alpha", "Beta" }, service.GetScenarioNames().OrderBy(s => s));
            Assert.Equal(2, service.GetScenarios().Length);
            IScenarioDefinition alpha = service.GetScenarioByName("Alpha");
            Assert.Same(alpha, service.GetScenarioById("scenario_a"));
            Assert.Null(service.GetScenarioById("scenario_hidden"));
            Assert.Equal(new[] { "limit", "label", "colour", "price" }, alpha.InputParameterNames);
            Assert.Equal(new[] { ParameterType.Integer, ParameterType.String, ParameterType.Enumeration, ParameterType.Float }, alpha.InputParameterTypes);
            // The default text "5" comes back as a long because limit is an integer input.
            Assert.Equal(5L, alpha.InputParameterDefaults[0]);
            Assert.Equal(ScenarioType.DataView, alpha.Type);
            // PropertyScenarioAdded fires once for each kept scenario: two, none for the excluded
            // one.
            lock (serviceChanges) Assert.Equal(2, serviceChanges.Count(c => c == ScenarioServiceConstants.PropertyScenarioAdded));
        }

        [Fact]
        public void CreatesEditsUpdatesAndDeletesInstances()
        {
            IScenarioDefinition alpha = service.GetScenarioById("scenario_a");
            Assert.True(Wait.Until(() => alpha.DiscoveryStatus == DiscoveryStatus.Complete));
            List<string> changes = new List<string>();
            // Property names are dotted, and only the last segment is kept for comparison.
            alpha.AddListener((sender, e) => { lock (changes) changes.Add(e.PropertyName.Split('.').Last()); });

            // Only label is given, so the rest take their defaults and limit is 5. " xy " is
            // trimmed and upper-cased to "XY", which fits its 2-to-5 length.
            IScenarioInstance instance = alpha.CreateInstance("alice", new Dictionary<string, object> { { "label", " xy " } }, null);
            Assert.Equal("alice", instance.Owner);
            Assert.Equal(5L, instance.GetValue("limit"));
            Assert.Equal("XY", instance.GetValue("label"));
            Assert.Equal(InstanceState.Running, instance.State);
            Assert.Same(instance, alpha.GetInstance(instance.Id));
            Assert.Same(instance, alpha.GetInstancesForOwner("alice").Single());
            Assert.Empty(alpha.GetInstancesForOwner("bob"));

            // Each successful edit raises one InstanceEdited, two in all before the monitor's own
            // events.
            Assert.True(instance.SetValue("colour", "blue"));
            Assert.Equal("blue", instance.GetValue("colour"));
            Assert.True(instance.SetValues(new Dictionary<string, object> { { "label", "abc" } }));
            Assert.Equal("ABC", instance.GetValue("label"));

            // The monitor sends "42" as text, and it comes back as 42L because count is declared
            // integer.
            monitor.Update("scenario_a", instance.Id, 42);
            Assert.True(Wait.Until(() => Equals(42L, instance.GetValue("count"))));
            monitor.ChangeState("scenario_a", instance.Id, "ENDED");
            Assert.True(Wait.Until(() => instance.State == InstanceState.Ended));
            // Die is not waited for on its own, but the final list still shows InstanceDied before
            // InstanceRemoved.
            monitor.Die("scenario_a", instance.Id);

            // Delete removes the instance from the definition at once, while the InstanceRemoved
            // notification is waited for separately.
            Assert.True(instance.Delete());
            Assert.Empty(alpha.GetInstances());
            Assert.True(Wait.Until(() => { lock (changes) return changes.Contains("InstanceRemoved"); }));
            // The full sequence, in order: one add, two edits, the update, the state change, the
            // death and the removal.
            lock (changes) Assert.Equal(new[] { "InstanceAdded", "InstanceEdited", "InstanceEdited", "InstanceUpdated", "InstanceStateChanged", "InstanceDied", "InstanceRemoved" }, changes);
        }

        [Fact]
        public void DiscoversTheInstancesAlreadyRunning()
        {
            // The instance is made through the first service. A second service, with no config or
            // listener, finds it through the monitor's instance listing once its own discovery
            // completes.
            service.GetScenarioById("scenario_b").CreateInstance("carol");
            using (IScenarioService second = ScenarioServiceFactory.CreateScenarioService("localhost", port, null, null))
            {
                Assert.True(Wait.Until(() => second.DiscoveryStatus == DiscoveryStatus.Complete));
                IScenarioDefinition beta = second.GetScenarioById("scenario_b");
                Assert.True(Wait.Until(() => beta.DiscoveryStatus == DiscoveryStatus.Complete));
                Assert.Equal("carol", beta.GetInstances().Single().Owner);
            }
        }

        private InvalidInputParameterException Refused(Dictionary<string, object> inputs)
        {
            // Creation must be refused; the exception is returned so that its per-input messages
            // can be checked.
            return Assert.Throws<InvalidInputParameterException>(() => service.GetScenarioById("scenario_a").CreateInstance("dave", inputs));
        }

        [Fact]
        public void InputsAreCheckedAgainstTheirConstraints()
        {
            // "7" is refused as a string even though it reads as a number, 11 exceeds the maximum
            // of 10, and "toolong" has 7 characters. green is not a listed choice, size names no
            // input, and price takes only numbers.
            Assert.Equal("Only integers are allowed.", Refused(new Dictionary<string, object> { { "limit", "7" } }).ValidationFailureMessages["limit"]);
            Assert.Equal("Invalid value - must be between 1 and 10.", Refused(new Dictionary<string, object> { { "limit", 11L } }).ValidationFailureMessages["limit"]);
            Assert.Equal("Invalid value - length must be between 2 and 5 characters", Refused(new Dictionary<string, object> { { "label", "toolong" } }).ValidationFailureMessages["label"]);
            Assert.Equal("Invalid value - not a valid choice 'green'", Refused(new Dictionary<string, object> { { "colour", "green" } }).ValidationFailureMessages["colour"]);
            Assert.Equal("Scenario has not got a parameter of this name.", Refused(new Dictionary<string, object> { { "size", 1L } }).ValidationFailureMessages["size"]);
            Assert.Equal("Invalid type - Only doubles or ints are allowed", Refused(new Dictionary<string, object> { { "price", "7" } }).ValidationFailureMessages["price"]);
            // A long for a float input is accepted and stored as the double 7.0, both at creation
            // and through SetValue.
            IScenarioInstance instance = service.GetScenarioById("scenario_a").CreateInstance("dave", new Dictionary<string, object> { { "price", 7L } });
            Assert.Equal(7.0, instance.GetValue("price"));
            Assert.True(instance.SetValue("price", 6L));
            Assert.Equal(6.0, instance.GetValue("price"));
        }

        [Fact]
        public void TheOneFailedInputIsNamedWhateverFollowsIt()
        {
            // limit 0 is below 1, while "fine" has 4 characters and passes. Only limit gets a
            // message, and Message quotes the name before its reason.
            InvalidInputParameterException e = Refused(new Dictionary<string, object> { { "limit", 0L }, { "label", "fine" } });
            Assert.Equal(new[] { "limit" }, e.ValidationFailureMessages.Keys);
            Assert.Contains("\"limit\": Invalid value - must be between 1 and 10.", e.Message);
        }

        [Fact]
        public void AnImmutableInputCannotBeEdited()
        {
            // Created with defaults, so limit is 5. Editing the immutable limit throws and leaves
            // 5 in place.
            IScenarioInstance instance = service.GetScenarioById("scenario_a").CreateInstance("erin");
            InvalidInputParameterException e = Assert.Throws<InvalidInputParameterException>(() => instance.SetValue("limit", 3L));
            Assert.Contains("\"limit\" cannot be edited after launch", e.ValidationFailureMessages["limit"]);
            Assert.Equal(5L, instance.GetValue("limit"));
        }
    }
}
