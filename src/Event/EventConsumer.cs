/*
 * Managed wrapper around a native event consumer. A subclass that overrides SendEvents has it
 * called from native code, after the director callback converts the native event list into an
 * Event array. The consumer records the EngineManagement objects it is registered with, so
 * UnregisterConsumer can detach from all of them and then dispose itself. Dispose frees the native
 * object only while this wrapper owns it; the finalizer is a logged fallback.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Almevex.Event
{

public class EventConsumer : IDisposable {
	private HandleRef swigCPtr;
	/// <summary>
	/// Internal so the derived consumer can clear the same ownership flag when it frees its native
	/// object.
	/// </summary>
	internal bool swigCMemOwn;
	/// <summary>
	/// Created lazily on the first registration; null until then.
	/// </summary>
	private List<Almevex.Engine.EngineManagement> engineManagements;

	internal EventConsumer(IntPtr cPtr, bool cMemoryOwn) {
		swigCMemOwn = cMemoryOwn;
		swigCPtr = new HandleRef(this, cPtr);
	}

	internal static HandleRef getCPtr(EventConsumer obj) {
		return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
	}

	public virtual void Dispose() {
		lock(this) {
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}
	}
	
	public override string ToString() {
		// The name is followed by the hash code, for example EventConsumer12345, so log lines can
		// tell instances apart.
		return "EventConsumer" + GetHashCode();
	}

  private static readonly Almevex.Util.Logger LOGGER = Almevex.Util.Logger.GetLogger(typeof(EventConsumer));

  internal Event[] SWIGtoEventArray(IntPtr ptr) {
    List<Event> events = new List<Event>();

    // A zero pointer yields an empty array; otherwise the native list is walked until DoneEvents
    // reports the end, copying text, channel and time into each Event.
    if (ptr != IntPtr.Zero) {
      SWIGTYPE_p_p_com__almevex__event__Event evts = new SWIGTYPE_p_p_com__almevex__event__Event(ptr, false);
      while(!Engine.Api.DoneEvents(evts)) {
        SWIGTYPE_p_com__almevex__event__Event evt = Engine.Api.GetEvent(evts);
        events.Add(new Event(Engine.Api.GetEventText(evt), Engine.Api.GetEventChannel(evt),
            Engine.Api.GetEventTime(evt)));
        evts = Engine.Api.NextEvent(evts);
      }
    }

    // A native failure raised during the walk surfaces here as a managed exception.
    if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
    return events.ToArray();
  }

  // Register the EngineManagement so it can be cleaned up when the connection is disconnected if it is not removed previously
  internal virtual void RegisterEngineManagement(Almevex.Engine.EngineManagement engineManagement) {
    if (engineManagements == null) {
      engineManagements = new System.Collections.Generic.List<Almevex.Engine.EngineManagement>();
    }
    // Duplicates are skipped, so each EngineManagement is unregistered from at most once.
    if (!engineManagements.Contains(engineManagement)) {
      engineManagements.Add(engineManagement);      
    }
  }

  //This method is called when a channel gets disconnected
  internal void UnregisterConsumer() {
    LOGGER.Debug("EventConsumer.UnregisterConsumer " + this);
    lock(this) {
      //Unregister from all the engine managements
      if(engineManagements != null) {
        foreach(Almevex.Engine.EngineManagement engineManagement in engineManagements) {
          engineManagement.UnregisterEventConsumer(this);
        }
        // Cleared after the loop so the same managements are not visited again on a later call.
        engineManagements.Clear();
      }
      Dispose();
    }
    LOGGER.Debug("EventConsumer.UnregisterConsumer done.");
  }

  protected virtual void Dispose(bool disposing) {
    LOGGER.Debug("EventConsumer.Dispose " + this);
    lock(this) {
      if(disposing) {
      }
      // Ownership is cleared before deletion, so a second call skips the native delete and only
      // logs.
      if(swigCPtr.Handle != IntPtr.Zero) {
        if(swigCMemOwn) {
          swigCMemOwn = false;
          Engine.Api.DeleteEventConsumer(this);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
    LOGGER.Debug("EventConsumer.Dispose " + this +" done");
  }

  ~EventConsumer() {
    Almevex.Util.Logger.GetLogger(typeof(EventConsumer)).Info("Almevex EventConsumer finalizer was invoked for "+this+" of type "+GetType()+" - please ensure Dispose has been called, as it should not be necessary to depend on finalizers to clean up resources");
    // Exceptions are caught and logged because one escaping a finalizer would be unhandled on the
    // finalizer thread.
    try {
      Dispose(false);
    } catch (Exception ex) {
       Almevex.Util.Logger.GetLogger(typeof(EventConsumer)).WarnWithDebugStackTrace("Failed to dispose "+GetType()+" during finalizer: ", ex);
    }
  }

  /// <summary>
  /// Default does nothing; the native side only calls back here when a subclass overrides it.
  /// </summary>
  public virtual void SendEvents(Event[] events) {
  }

  protected EventConsumer() : this(NativeMethods.new_EventConsumer(), true) {
    if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
    SwigDirectorConnect();
  }

  public delegate void SwigDelegateEventConsumer_0(IntPtr events);

  private SwigDelegateEventConsumer_0 swigDelegate0;

  private void SwigDirectorConnect() {
    // Without an override the delegate stays null, so no managed callback is registered for event
    // delivery.
    if (SwigDerivedClassHasMethod("SendEvents", swigMethodTypes0)) swigDelegate0 = new SwigDelegateEventConsumer_0(SwigDirectorSendEvents);
    NativeMethods.EventConsumer_director_connect(swigCPtr, swigDelegate0);
  }

  private bool SwigDerivedClassHasMethod(string methodName, Type[] methodTypes) {
    System.Reflection.MethodInfo methodInfo = this.GetType().GetMethod(methodName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, methodTypes, null);
    // For example, a subclass overriding SendEvents(Event[]) reports itself as the declaring type
    // and gives true; without an override the declaring type is EventConsumer, which is not a
    // subclass of itself, so false.
    bool hasDerivedMethod = methodInfo.DeclaringType.IsSubclassOf(typeof(EventConsumer));
    return hasDerivedMethod;
  }

  private void SwigDirectorSendEvents(IntPtr events) {
    SendEvents(SWIGtoEventArray(events));
  }

  private static Type[] swigMethodTypes0 = new Type[]{typeof(Event[])};
}

}
