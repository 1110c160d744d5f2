using System;
using System.Collections;
using System.Collections.Generic;

using Almevex.Util;

namespace Almevex.Services.Scenario.Internal
{

    /// <summary>
    /// Publicly accessible portion of the API consumers. This is an extension
    /// of <seealso cref="IScenarioInstance"/>.
    /// </summary>
    /// <seealso cref="IScenarioInstance"/>
    /// <version>3.2.00</version>
    internal class ScenarioInstance : IComparable, IScenarioInstance, ICloneable
    {
        #region Instance Variables (8)

        private static readonly Logger LOGGER = Logger.GetLogger(typeof(ScenarioInstance));

        /// <summary>The scenario. </summary>
        private ScenarioDefinition scenario;

        /// <summary>The instance ID. </summary>
        private long instanceId;

        /// <summary>The owner. </summary>
        private string owner;

        /// <summary>The property change support. </summary>
        private PropertyChangeSupport propertyChangeSupport;

        /// <summary>The internal state. </summary>
        private InstanceState _state;

        /// <summary>The last time this monitor was updated. </summary>
        private long lastUpdateTime;

        /// <summary>Set to true when this instance has been destroyed. </summary>
        private bool _destroyed = true;

        /// <summary>Mapping from parameter name to value. </summary>
        private readonly SafeDictionary<string, object> _parameters = new SafeDictionary<string, object>();

        #endregion Instance Variables

        #region Properties (5)

        /// <summary>The scenario definition. </summary>
        /// <value>A <seealso cref="ScenarioDefinition"/> object.</value>
        /// <seealso cref="ScenarioDefinition"/>
        public virtual IScenarioDefinition ScenarioDefinition
        {
            get { return scenario; }
        }

        /// <summary>Get the owner of the Scenario Instance. </summary>
        /// <returns>A non-<code>null</code> <code>String</code>.</returns>
        public virtual string Owner
        {
            get { return owner; }
        }

        /// <summary>Get the unique ID for this scenario instance. </summary>
        /// <returns>The unique ID.</returns>
        public virtual long Id
        {
            get { return instanceId; }
        }

        /// <summary>The internal state of the instance. </summary>
        /// <value>An <see cref="InstanceState"/> object.</value>
        public virtual InstanceState State
        {
            get { return _state; }
            // State changes made through this setter fire no property change.
            protected internal set { _state = value; }
        }

        /// <summary>Get the last time this instance was updated. <p/> The
        /// initial value is the event time given at the creation of the
        /// instance. </summary>
        /// <returns>A <code>long</code> number of milliseconds since the
        /// Epoch.</returns>
        public virtual long LastUpdateTime
        {
            get { return lastUpdateTime; }
        }

        #endregion Properties

        #region Methods (20)

        /// <summary>
        /// The field initialiser marks the instance destroyed, and it counts as live only once this
        /// constructor has run. Each instance, clones included, gets its own PropertyChangeSupport,
        /// so listeners are never shared.
        /// </summary>
        protected internal ScenarioInstance(ScenarioDefinition scenario, long instanceId, string owner, InstanceState state, Dictionary<string, object> parameters, long eventTimeInMillis)
        {
            this.scenario = scenario;
            this.instanceId = instanceId;
            this.owner = owner;
            this._state = state;
            this._parameters = new SafeDictionary<string, object>(parameters);
            this._destroyed = false;
            this.lastUpdateTime = eventTimeInMillis;

            this.propertyChangeSupport = new PropertyChangeSupport(this);
        }
        // ---

        /// <summary>Permanently discard and delete this instance. <p/> After
        /// calling this, this instance should never be used again, though
        /// internally this class will return empty values for any calls to
        /// getValue() and the usual operations to it (via setValue()) will no
        /// longer have any effect. </summary>
        public virtual void Destroy()
        {
            // A second Destroy throws EngineException rather than returning quietly, so a double
            // destroy shows up at the caller.
            lock (this)
            {
                if (_destroyed)
                {
                    string msg = "This ScenarioInstance has already been destroyed and cannot be used.";
                    LOGGER.Warn("ScenarioInstance.Destroy() - " + msg);
                    throw new EngineException(msg);
                }
                if (LOGGER.InfoEnabled())
                {
                    LOGGER.Info("ScenarioInstance.Destroy() - destroying this instance (id=\"" + instanceId + "\")...");
                }
                _destroyed = true;
                if (LOGGER.DebugEnabled())
                {
                    LOGGER.Debug("ScenarioInstance.Destroy() - removing all property change listeners...");
                }
                if (null != propertyChangeSupport)
                {
                    // Listeners are removed so that no change reaches them after destruction.
                    propertyChangeSupport.Clear();
                }
                // Values are discarded as well, so nothing from this instance survives its
                // destruction.
                _parameters.Clear();
                if (LOGGER.DebugEnabled())
                {
                    LOGGER.Debug("ScenarioInstance.Destroy() - done.");
                }
            }
        }
        // ---

        /// <seealso cref="IScenarioInstance.GetValue(string)"/>
        public virtual object GetValue(string parameter)
        {
            // Reads neither check the destroyed flag nor take the lock.
            return _parameters[parameter];
        }
        // ---

        /// <seealso
        /// cref="IScenarioInstance.AddListener(Almevex.Util.PropertyChangedEventHandler)"
        /// />
        public virtual void AddListener(PropertyChangedEventHandler listener)
        {
            // The destroyed check comes before the null check, so a null listener on a destroyed
            // instance is only logged and does not throw.
            if (_destroyed)
            {
                LOGGER.Warn("ScenarioInstance.addListener() - Failed - this instance has already been destroyed. Returning without action.");
            }
            else
            {
                if (null != listener)
                {
                    propertyChangeSupport.AddPropertyChangeListener(listener);
                }
                else
                {
                    throw new ArgumentNullException("ScenarioInstance.addListener() - The listener parameter must be non-null.");
                }
            }
        }
        // ---

        /// <seealso
        /// cref="IScenarioInstance.AddListener(string, Almevex.Util.PropertyChangedEventHandler)"
        /// />
        public virtual void AddListener(string propertyName, PropertyChangedEventHandler listener)
        {
            if (_destroyed)
            {
                LOGGER.Warn("ScenarioInstance.addListener() - Failed - this instance has already been destroyed. Returning without action.");
            }
            else
            {
                if (listener != null && null != propertyName)
                {
                    propertyChangeSupport.AddPropertyChangeListener(propertyName, listener);
                }
                else
                {
                    throw new ArgumentNullException("ScenarioInstance.addListener() - All parameters must be non-null.");
                }
            }
        }
        // ---

        /// <seealso cref="IScenarioInstance.RemoveListener(Almevex.Util.PropertyChangedEventHandler)"
        /// />
        public virtual void RemoveListener(PropertyChangedEventHandler listener)
        {
            // Null is ignored. Removal still works after Destroy, because the support object is
            // cleared, not discarded.
            if (null != listener)
            {
                propertyChangeSupport.RemovePropertyChangeListener(listener);
            }
        }
        // ---

        /// <seealso
        /// cref="IScenarioInstance.RemoveListener(string, Almevex.Util.PropertyChangedEventHandler)"
        /// />
        public virtual void RemoveListener(string propertyName, PropertyChangedEventHandler listener)
        {
            if (listener != null && null != propertyName)
            {
                propertyChangeSupport.RemovePropertyChangeListener(propertyName, listener);
            }
        }
        // ---

        /// <seealso cref="IScenarioInstance.SetValues(Dictionary{string, object})"
        /// />
        public virtual bool SetValues(Dictionary<string, object> newParameters)
        {
            if (_destroyed)
            {
                LOGGER.Warn("ScenarioInstance.setValues() - Failed - this instance has already been destroyed. Returning success=false.");
                return false;
            }
            // SetValues writes nothing into _parameters itself; the result is whatever
            // EditInstance returns.
            return scenario.EditInstance(this, newParameters);
        }
        // ---

        /// <seealso
        /// cref="IScenarioInstance.SetValue(string, object)"
        /// />
        public virtual bool SetValue(string parameterName, object value)
        {
            // A single value is wrapped in a one-entry dictionary so that it takes exactly the
            // same path as SetValues, including the destroyed check.
            Dictionary<string, object> tempDict = new Dictionary<string, object>(1);
            tempDict[parameterName] = value;
            return SetValues(tempDict);
        }
        // ---

        /// <seealso cref="IScenarioInstance.Delete()"
        /// />
        public virtual bool Delete()
        {
            if (_destroyed)
            {
                LOGGER.Warn("ScenarioInstance.delete() - Failed - this instance has already been destroyed. Returning success=false.");
                return false;
            }
            return scenario.DeleteInstance(this);
        }

        // ---
        /// <summary>Return a string describing this object.</summary>
        /// <returns>A non-<code> null</code> String showing the
        /// ScenarioInstance's key properties.</returns>
        public override string ToString()
        {
            return "id=" + instanceId;
        }
        // ---

        /// <summary>Allow sorting by scenario instance ID. </summary>
        /// <param name="o">Another x to compare with.</param>
        /// <returns>The result of comparing <see cref="instanceId"/> with the
        /// other instance's ID, or -1 if the other object is not a scenario
        /// instance.</returns>
        public virtual int CompareTo(object o)
        {
            // Any object that is not a scenario instance compares as -1.
            if (o is IScenarioInstance)
                return instanceId.CompareTo(((IScenarioInstance) o).Id);
            else
                return -1;
        }
        // ---

        /// <summary>Apply the set of parameter updates, taken directly from the
        /// event the update came in on, to the given x.</summary>
        /// <remarks>For this method there is a strict contract that the keys
        /// returned from updates.Keys are Strings, and that the values of the
        /// updates are also strings.</remarks>
        /// <param name="updates">The updates - a straight call of
        /// e.getAllParameters() on a MONITOR_INSTANCE_UPDATED event (but always
        /// strings).</param>
        /// <param name="timestampInMillis">The current time, in milliseconds. This is used
        /// to set the update time on the monitor. </param>
        protected virtual internal void ApplyUpdates(IDictionary updates, long timestampInMillis)
        {
            // The update time is set even when no value actually changes.
            this.lastUpdateTime = timestampInMillis;
            // update the parameters that have changed via updating or inserting into
            // the existing properties
            foreach (string field in updates.Keys)
            {
                object newValue = updates[field];
                object oldValue = this.GetValue(field);
                // A null update is skipped, so an update can never clear a value. An equal value
                // fires nothing: old "5" with new "5" is left alone, while old "5" with new "6" is
                // stored and fires (field, "5", "6").
                if (newValue != null && !newValue.Equals(oldValue))
                {
                    // The value is stored before the change is fired, so a listener that calls
                    // GetValue sees the new value.
                    _parameters[field] = newValue;
                    propertyChangeSupport.FireChange(field, oldValue, newValue);
                }
            }
        }

        /// <summary>A Deep copy of this Instance</summary>
        /// <returns>A deep copy</returns>
        public object Clone()
        {
            // The copy gets its own parameter dictionary and no listeners. It always starts live,
            // even when this instance has been destroyed.
            Dictionary<string, object> newDict = new Dictionary<string, object>(this._parameters);
            ScenarioInstance copy = new ScenarioInstance(this.scenario, this.instanceId, this.owner, this._state, newDict, lastUpdateTime);
            return copy;
        }
        #endregion Methods
    }
}
