using System;
using System.Collections.Generic;
using Almevex.Event;
using Almevex.Util;

namespace Almevex.Services.Event.Internal
{
	class EventListenerManager {
		private static readonly Logger LOGGER = Logger.GetLogger(typeof(EventListenerManager));
		private const string ALL = "*";
		private readonly SafeDictionary<string, List<IEventListener>> _registrations = new SafeDictionary<string, List<IEventListener>>();

		public EventListenerManager() {
		}

		/**
		 * Adds the event listener.
		 * 
		 * @param el the el
		 */
		public virtual void  AddEventListener(IEventListener el) {
			lock (this) {
				AddEventListener(ALL, el);
			}
		}

		/**
		 * Adds the event listener.
		 * 
		 * @param el the el
		 */
		public virtual void  AddEventListener(System.String eventName, IEventListener el) {
			List<IEventListener> list;
			lock (this) {
				list = _registrations[eventName];
				if (list == null) {
					list = new List<IEventListener>();
					_registrations[eventName] = list;
				}

				list.Add(el);
			}
		}
		/**
		 * Removes the listener.
		 * 
		 * @param el the el
		 */
		public virtual void  RemoveEventListener(IEventListener el) {
			lock (this) {
				RemoveEventListener(ALL, el);
			}
		}

		/**
		 * Removes the listener.
		 * 
		 * @param el the el
		 */
		public virtual void  RemoveEventListener(String eventName, IEventListener el) {
			lock (this) {
				Boolean removed = false;
				List<IEventListener> list = _registrations[eventName];
				if (list != null) {
					removed = list.Contains(el);
					list.Remove(el);
				}

				if (!removed && LOGGER.DebugEnabled()) {
					LOGGER.Debug("EventListenerManager.removeEventListener() - No EventListener found.");
				}
			}
		}
		/**
		 * Contains listener.
		 * 
		 * @param el the el
		 * 
		 * @return true, if successful
		 */
		public virtual Boolean ContainsEventListener(IEventListener el) {
			lock (this) {
				return ContainsEventListener(ALL, el);
			}
		}

		/**
		 * Query to determine if a particular event listener has previously
		 * been registered with support for the specified named event.
		 * 
		 * @param eventName The event name
		 * @param el the event listener to query
		 * @return true, iff there exist a previous registration by 
		 * <code>el</code> for the object of interest
		 */
		public virtual Boolean ContainsEventListener(String eventName, IEventListener el) {
			lock (this) {
				Boolean listenerFound = false;
				List<IEventListener> list = _registrations[eventName];
				if (list != null) {
					listenerFound = list.Contains(el);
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
				_registrations.Clear();
			}
		}
	}
}
