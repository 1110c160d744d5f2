using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Almevex.Services.Event;
using Almevex.Util;

namespace Almevex.Services.Scenario
{
	/// <summary>The type of a scenario's input or output parameter.</summary>
	public enum ParameterType
	{
		Boolean,
		Enumeration,
		Float,
		Decimal,
		Integer,
		String
	}

	/// <summary>The state of a scenario instance.</summary>
	public enum InstanceState
	{
		Running,
		Ended,
		Failed
	}

	/// <summary>How far the discovery of scenarios, or of a scenario's instances, has gone.</summary>
	public enum DiscoveryStatus
	{
		/// <summary>
		/// For the service, Pending is both the starting state and the state set again on every
		/// disconnection. While it holds, incoming Scenario events are ignored.
		/// </summary>
		Pending,
		/// <summary>
		/// For the service, Active means the channels are set up and RequestScenarios is being
		/// resent until it is acknowledged.
		/// </summary>
		Active,
		/// <summary>
		/// For the service, Complete means the engine sent RequestScenariosDone while discovery was
		/// not Pending.
		/// </summary>
		Complete
	}

	/// <summary>The kind of a scenario.</summary>
	public enum ScenarioType
	{
		Unknown,
		DataView,
		Query
	}

	/// <summary>
	/// The scenarios of an engine, discovered over an event service. Made by
	/// <see cref="ScenarioServiceFactory"/>; its listeners are told of ScenarioAdded, ScenarioRemoved and
	/// discovery status changes (see <see cref="ScenarioServiceConstants"/>).
	/// </summary>
	public interface IScenarioService : IDisposable
	{
		/// <summary>
		/// ScenarioService returns a fresh copy each time, so changing the returned dictionary does
		/// not reconfigure the service.
		/// </summary>
		Dictionary<string, object> Config { get; }

		IEventService EventService { get; }

		IScenarioDefinition[] GetScenarios();

		string[] GetScenarioIds();

		/// <summary>
		/// Names come from a separate map keyed by display name. When two scenarios share a name,
		/// the one added last wins here, while both stay in GetScenarioIds.
		/// </summary>
		string[] GetScenarioNames();

		IScenarioDefinition GetScenarioById(string scenarioId);

		IScenarioDefinition GetScenarioByName(string displayName);

		DiscoveryStatus DiscoveryStatus { get; }

		bool Destroyed { get; }

		/// <summary>
		/// ScenarioService throws ArgumentNullException for a null listener or property name. The
		/// RemoveListener overloads ignore nulls.
		/// </summary>
		void AddListener(PropertyChangedEventHandler listener);

		void AddListener(string propertyName, PropertyChangedEventHandler listener);

		void RemoveListener(PropertyChangedEventHandler listener);

		void RemoveListener(string propertyName, PropertyChangedEventHandler listener);

		/// <summary>
		/// In ScenarioService this is the same as Dispose; a second call does nothing.
		/// </summary>
		void Destroy();
	}

	/// <summary>
	/// A scenario: its parameters, and its instances, which it discovers and creates. Its listeners are
	/// told of instances added, removed, edited, updated, changing state and dying.
	/// </summary>
	public interface IScenarioDefinition
	{
		string Id { get; }

		string DisplayName { get; }

		string Description { get; }

		ScenarioType Type { get; }

		bool IsReadOnly { get; }

		bool Destroyed { get; }

		ReadOnlyCollection<string> InputParameterNames { get; }

		ReadOnlyCollection<ParameterType> InputParameterTypes { get; }

		ReadOnlyCollection<string> InputParameterConstraints { get; }

		ReadOnlyCollection<object> InputParameterDefaults { get; }

		ReadOnlyCollection<string> OutputParameterNames { get; }

		ReadOnlyCollection<ParameterType> OutputParameterTypes { get; }

		Dictionary<string, string> ExtraParams { get; }

		bool IsInputParameter(string param);

		bool IsOutputParameter(string param);

		/// <summary>How far the discovery of this scenario's instances has gone.</summary>
		DiscoveryStatus DiscoveryStatus { get; }

		/// <summary>Asks the engine for the scenario's instances.</summary>
		void RequestInstances();

		IScenarioInstance GetInstance(long instanceId);

		IScenarioInstance[] GetInstances();

		ICollection<IScenarioInstance> GetInstancesForOwner(string ownerId);

		/// <summary>Creates an instance; inputs not given take their defaults, and every input is checked
		/// against its parameter's constraint (an <see cref="InvalidInputParameterException"/> if one fails).</summary>
		IScenarioInstance CreateInstance(string owner);

		IScenarioInstance CreateInstance(string owner, Dictionary<string, object> inputParameters);

		IScenarioInstance CreateInstance(string owner, Dictionary<string, object> inputParameters, PropertyChangedEventHandler listener);

		IScenarioInstance CreateInstance(string owner, Dictionary<string, object> inputParameters, string property, PropertyChangedEventHandler listener);

		void AddListener(PropertyChangedEventHandler listener);

		void AddListener(string propertyName, PropertyChangedEventHandler listener);

		void RemoveListener(PropertyChangedEventHandler listener);

		void RemoveListener(string propertyName, PropertyChangedEventHandler listener);
	}

	/// <summary>
	/// An instance of a scenario: its owner, state and parameter values, which can be edited.
	/// </summary>
	public interface IScenarioInstance
	{
		IScenarioDefinition ScenarioDefinition { get; }

		/// <summary>
		/// ScenarioInstance sorts by this id; for example, id 3 compares below id 7.
		/// </summary>
		long Id { get; }

		string Owner { get; }

		InstanceState State { get; }

		long LastUpdateTime { get; }

		object GetValue(string parameter);

		/// <summary>Edits input values; they are checked as on creation.</summary>
		bool SetValue(string parameterName, object value);

		bool SetValues(Dictionary<string, object> newParameters);

		/// <summary>Asks the engine to delete this instance.</summary>
		bool Delete();

		void AddListener(PropertyChangedEventHandler listener);

		void AddListener(string propertyName, PropertyChangedEventHandler listener);

		void RemoveListener(PropertyChangedEventHandler listener);

		void RemoveListener(string propertyName, PropertyChangedEventHandler listener);
	}
}
