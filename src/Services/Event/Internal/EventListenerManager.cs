using System;
using System.Collections.Generic;
using Almevex.Event;
using Almevex.Util;

namespace Almevex.Services.Event.Internal
{
	/// <summary>
	/// Listeners are kept per event name, and the "*" entry holds those that want every event.
	/// </summary>
	class EventListenerManager {
		private static readonly Logger LOGGER = Logger.GetLogger(typeof(EventListenerManager));
		/// <summary>
		/// Registering under the name "*" is the same as registering for all events.
		/// </summary>
		private const string ALL = "*";
		private readonly SafeDictionary<string, List<IEventListener>> _registrations = new SafeDictionary<string, List<IEventListener>>();

		public EventListenerManager() {
		}

		/**
		 * Adds the event listener.
		 * 
		 * @param listener the event listener
		 */
		public virtual void  AddEventListener(IEventListener listener) {
			// Monitor locks are re-entrant, so taking this lock again in the named overload does
			// not block.
			lock (this) {
				AddEventListener(ALL, listener);
			}
		}

		/**
		 * Adds the event listener.
		 * 
		 * @param listener the event listener
		 */
		public virtual void  AddEventListener(System.String eventName, IEventListener listener) {
			List<IEventListener> list;
			lock (this) {
				list = _registrations[eventName];
				if (list == null) {
					list = new List<IEventListener>();
					_registrations[eventName] = list;
				}

				// Duplicates are kept. A listener added twice is returned twice by GetListeners,
				// and one removal takes out only one copy.
				list.Add(listener);
			}
		}
		/**
		 * Removes the listener.
		 * 
		 * @param listener the event listener
		 */
		public virtual void  RemoveEventListener(IEventListener listener) {
			lock (this) {
				RemoveEventListener(ALL, listener);
			}
		}

		/**
		 * Removes the listener.
		 * 
		 * @param listener the event listener
		 */
		public virtual void  RemoveEventListener(String eventName, IEventListener listener) {
			lock (this) {
				Boolean removed = false;
				List<IEventListener> list = _registrations[eventName];
				if (list != null) {
					// List.Remove takes out only the first occurrence.
					removed = list.Contains(listener);
					list.Remove(listener);
				}

				if (!removed && LOGGER.DebugEnabled()) {
					LOGGER.Debug("EventListenerManager.removeEventListener() - No EventListener found.");
				}
			}
		}
		/**
		 * Contains listener.
		 * 
		 * @param listener the event listener
		 * 
		 * @return true, if successful
		 */
		public virtual Boolean ContainsEventListener(IEventListener listener) {
			lock (this) {
				return ContainsEventListener(ALL, listener);
			}
		}

		/**
		 * Query to determine if a particular event listener has previously
		 * been registered with support for the specified named event.
		 * 
		 * @param eventName The event name
		 * @param listener the event listener to query
		 * @return true, iff there exist a previous registration by 
		 * <code>listener</code> for the object of interest
		 */
		public virtual Boolean ContainsEventListener(String eventName, IEventListener listener) {
			lock (this) {
				Boolean listenerFound = false;
				List<IEventListener> list = _registrations[eventName];
				if (list != null) {
					listenerFound = list.Contains(listener);
				}

				if (!listenerFound && LOGGER.DebugEnabled()) {
					LOGGER.Debug("EventListenerManager.containsEventListener() - No EventListener found.");
				}
				return listenerFound;
			}
		}

		/**
		 * Gets the listeners.
		 */
		public virtual IEventListener[] GetListeners(String eventName) {
			lock (this) {
				// Named listeners come first, then "*" listeners, and one registered both ways
				// appears twice. The array is a copy that can be iterated outside the lock, and it
				// is null, not empty, when there are none.
				List<IEventListener> collection = new List<IEventListener>();
				List<IEventListener> list = _registrations[eventName];
				if (list != null) {
					collection.AddRange(list);
				}

				list = _registrations[ALL];
				if (list != null) {
					collection.AddRange(list);
				}

				return collection.Count > 0 ? collection.ToArray() : null;
			}
		}

		/**
		 * Clears.
		 */
		public virtual void  Clear() {
			lock (this) {
				// This removes every registration, named and "*" alike.
				_registrations.Clear();
			}
		}
	}
}
