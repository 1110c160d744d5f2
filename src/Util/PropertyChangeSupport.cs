using System;
using System.Collections.Generic;

namespace Almevex.Util
{
    /// <summary>
    /// A class which can warn listeners that a change has have been made.
    /// </summary>
    [Serializable()]
    public class PropertyChangeSupport
    {
        /// <summary>
        /// Object passed as the sender to every listener; the constructor rejects null, so it is
        /// never null.
        /// </summary>
        internal readonly object _sender;
        /// <summary>
        /// Key "" holds the listeners for every property; any other key holds the listeners for
        /// that one property. A key is present only while its combined delegate is non-null.
        /// </summary>
        internal readonly Dictionary<string, PropertyChangedEventHandler> _listeners = new Dictionary<string, PropertyChangedEventHandler>();

        /// <summary>
        /// Constructor which creates an object that fires events to its listeners
        /// </summary>
        /// <param name="sender">the object to be indicated as the sender of events, typically a reference to the containing object</param>
        public PropertyChangeSupport(object sender)
        {
            if (sender == null)
            {
                throw new ArgumentNullException();
            }
            _sender = sender;
        }

        /// <summary>
        /// Whether supplied property has listeners.
        /// </summary>
        /// <param name="propertyName">the name of the property to test for. Passing "" to this method will return true if any listener has been registered to listen to all property changes on this object.</param>
        /// <returns>whether a change to the property would have any effect at this point</returns>
        public bool HasListeners(string propertyName)
        {
            lock (this)
            {

                // Don't just "return _listeners == null;" - otherwise FireChange will fail when a listener removes itself
                return _listeners.ContainsKey("")
                    || _listeners.ContainsKey(propertyName);
            }
        }

        /// <summary>
        /// Adds a PropertyChangedEventHandler to the listener list that will fire whenever any property on the object is changed.
        /// </summary>
        /// <param name="listener">the evet handler to register as a listener for changes on any property</param>
        public virtual void AddPropertyChangeListener(PropertyChangedEventHandler listener)
        {
            AddPropertyChangeListener("", listener);
        }


        /// <summary>
        /// Adds a PropertyChangedEventHandler to the listener list that will fire for the supplied property. It is registered via .Net events.
        /// </summary>
        /// <param name="propertyName">The name of the monitor or event property to listen for changes on. Cannot be null</param>
        /// <param name="listener">the evet handler to register as a listener for the supplied property. Cannot be null</param>
        public virtual void AddPropertyChangeListener(string propertyName, PropertyChangedEventHandler listener)
        {
            // A null name or listener is ignored without an exception.
            if (listener == null || propertyName == null)
            {
                return;
            }
            lock (this)
            {
                // The entry is seeded with null first because the Dictionary indexer throws on a
                // missing key before += can read it. Adding the same listener twice makes it run
                // twice per change.
                if (!_listeners.ContainsKey(propertyName))
                    _listeners.Add(propertyName, null);
                _listeners[propertyName] += listener;
            }
        }

        /// <summary>
        /// Removes a PropertyChangedEventHandler from the listener list.
        /// Removes all entries that are equal to the supplied listener via the general .Net event mechanism.
        /// </summary>
        /// <param name="listener">the evet handler listener to remove to which all properties would have been registered</param>
        public virtual void RemovePropertyChangeListener(PropertyChangedEventHandler listener)
        {
            RemovePropertyChangeListener("", listener);
        }

        /// <summary>
        /// Removes a PropertyChangedEventHandler from the listener list.
        /// Removes all entries that are equal to the supplied listener via the general .Net event mechanism.
        /// </summary>
        /// <param name="propertyName">the property on which the supplied listener had been registered to listen to changes</param>
        /// <param name="listener">the evet handler listener to remove which was registered to receive changes for the named property</param>
        public virtual void RemovePropertyChangeListener(string propertyName, PropertyChangedEventHandler listener)
        {
            // A null name or listener is ignored, like in the add method.
            if (listener == null || propertyName == null)
            {
                return;
            }

            lock (this)
            {
                if (_listeners.ContainsKey(propertyName))
                {
                    _listeners[propertyName] -= listener;
                    // Removing the key once its last handler is gone keeps HasListeners and
                    // FireChange from treating the property as watched.
                    if (_listeners[propertyName] == null)
                        _listeners.Remove(propertyName);
                }
            }
        }

        /// <summary>
        /// Trigger the property change event handling to fire. The event is only fired if either the old
        /// value or new value are not null and are not '.Equal()' to each other.
        /// </summary>
        /// <param name="propertyName">the name of the property which has changed</param>
        /// <param name="oldValue">the previous value of the supplied property</param>
        /// <param name="newValue">the new value of the supplied property</param>
        public virtual void FireChange(string propertyName, object oldValue, object newValue)
        {
            if (oldValue != null && newValue != null && oldValue.Equals(newValue))
                return;
            FireChange(new PropertyChangedEventArgs(propertyName, oldValue, newValue));
        }

        /// <summary>
        /// Trigger the property change event handling to fire. The event is only fired if either the old
        /// value or new value are not null and are not '.Equal()' to each other.
        /// </summary>
        /// <param name="evt">the  object containing details of to which property the change event should be fired, and the previous and new values of that property.</param>
        public virtual void FireChange(PropertyChangedEventArgs evt)
        {
            object oldValue = evt.OldValue;
            object newValue = evt.NewValue;
            string propertyName = evt.PropertyName;
            // Two nulls still fire. Only two non-null values that are Equal are dropped, so "null
            // to null" reaches listeners.
            if (oldValue != null && newValue != null && oldValue.Equals(newValue))
                return;

            // Delegates are immutable, so += here builds a new combined snapshot and leaves the
            // stored entries untouched.
            PropertyChangedEventHandler listeners = null;
            lock (this)
            {
                if (_listeners.ContainsKey(""))
                    listeners += _listeners[""];
                // Skipping a second lookup for "" keeps all-property listeners from being called
                // twice when the event itself names "".
                if (propertyName != "" && _listeners.ContainsKey(propertyName))
                    listeners += _listeners[propertyName];
            }

            // Invoking after the lock is released means a listener that adds or removes listeners
            // during the call does not change this snapshot. Changes take effect from the next
            // fire.
            if (listeners != null)
            {
                // need to do this outisde the lock as the PropertyChangedEventHandler is not atomic
                listeners(_sender, evt);
            }
        }

        /// <summary>
        /// Clear all of the listeners.
        /// </summary>
        public virtual void Clear()
        {
            lock (this)
            {
                _listeners.Clear();
            }
        }
    }


    /// <summary>
    /// Class used to indicate that a PropertyChangedEvent has fired
    /// </summary>
    [Serializable]
    public class PropertyChangedEventArgs : System.ComponentModel.PropertyChangedEventArgs
    {
        private object _newValue;
        private object _oldValue;

        /// <summary>
        /// The new value of the property which has been changed
        /// </summary>
        public virtual object NewValue
        {
            get { return _newValue; }
        }

        /// <summary>
        /// The old value of the property which has been changed
        /// </summary>
        public virtual object OldValue
        {
            get { return _oldValue; }
        }

        /// <summary>
        /// Constructor to create a new event
        /// </summary>
        /// <param name="propertyName">the name of the property which has been changed</param>
        /// <param name="oldValue">the previous value of the named property</param>
        /// <param name="newValue">the new, current value of the named property</param>
        public PropertyChangedEventArgs(string propertyName, object oldValue, object newValue)
            : base(propertyName)
        {
            _newValue = newValue;
            _oldValue = oldValue;
        }
    }
}
