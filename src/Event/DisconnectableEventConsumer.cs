/*
 * Extends the native-backed event consumer with a second callback, so native code can report a
 * disconnection with a reason as well as deliver events. On disconnection the consumer first
 * unregisters from every EngineManagement and is disposed, then the subclass's Disconnect override
 * runs with that reason. Disposal frees the native object through Engine.Api once, while this
 * wrapper still owns it.
 */
using System;
using System.Runtime.InteropServices;

namespace Almevex.Event
{

public class DisconnectableEventConsumer : EventConsumer {
	private HandleRef swigCPtr;
	
	/// <summary>
	/// The base class gets the upcast pointer, while this class keeps its own handle to the
	/// original pointer for calls specific to this type.
	/// </summary>
	internal DisconnectableEventConsumer(IntPtr cPtr, bool cMemoryOwn) : base(NativeMethods.DisconnectableEventConsumerUpcast(cPtr), cMemoryOwn) {
		swigCPtr = new HandleRef(this, cPtr);
	}
	
	internal static HandleRef getCPtr(DisconnectableEventConsumer obj) {
		// A null consumer maps to a zero handle rather than throwing.
		return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
	}
	
	public override void Dispose() {
		lock(this) {
			// Runs this class's Dispose(bool); the later base.Dispose() calls Dispose(true) again,
			// which only logs because the handle is already zero.
			Dispose(true);
			System.GC.SuppressFinalize(this);
                        base.Dispose();
		}
	}

  private static readonly Almevex.Util.Logger LOGGER = Almevex.Util.Logger.GetLogger(typeof(DisconnectableEventConsumer));

  private String UnregisterConsumerAndReturnReason(String reason) {
    //Unregister the consumer when the channel is disconnected and cleanup all its resources
    UnregisterConsumer();
    return reason;
  }

  protected override void Dispose(bool disposing) {
    LOGGER.Debug("DisconnectableEventConsumer.Dispose " + this);
    lock(this) {
      if(disposing) {
      }
      // Clearing the ownership flag before deleting means a repeated call never frees the same
      // native object twice.
      if(swigCPtr.Handle != IntPtr.Zero) {
        if(swigCMemOwn) {
          swigCMemOwn = false;
          //Clean up the native resource
          Engine.Api.DeleteDisconnectableEventConsumer(this);
        }
        // Zeroing the handle makes getCPtr return an empty handle after disposal.
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
    LOGGER.Debug("DisconnectableEventConsumer.Dispose " + this + " done.");
  }

  public virtual void Disconnect([MarshalAs(UnmanagedType.LPWStr)] string reason) {
		// The reason is marshalled as a UTF-16 string; any exception raised on the native side is
		// rethrown here.
		NativeMethods.DisconnectableEventConsumer_Disconnect(swigCPtr, reason);
		if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
	}

  /// <summary>
  /// Creates and owns a new native object, then wires up callbacks only for the methods the
  /// subclass overrides.
  /// </summary>
  protected DisconnectableEventConsumer() : this(NativeMethods.new_DisconnectableEventConsumer(), true) {
    if (NativeMethods.SWIGPendingException.Pending) throw NativeMethods.SWIGPendingException.Retrieve();
    SwigDirectorConnect();
  }

  /// <summary>
  /// Callback signatures: the first carries a native event list for SendEvents, the second the
  /// disconnect reason.
  /// </summary>
  public delegate void SwigDelegateDisconnectableEventConsumer_0(IntPtr events);
  public delegate void SwigDelegateDisconnectableEventConsumer_1([MarshalAs(UnmanagedType.LPWStr)] string reason);

  /// <summary>
  /// Holding the delegates in fields keeps them reachable so the garbage collector does not collect
  /// them while native code can still call them.
  /// </summary>
  private SwigDelegateDisconnectableEventConsumer_0 swigDelegate0;
  private SwigDelegateDisconnectableEventConsumer_1 swigDelegate1;

  private void SwigDirectorConnect() {
    // A method the subclass does not override leaves its delegate null.
    if (SwigDerivedClassHasMethod("SendEvents", swigMethodTypes0)) swigDelegate0 = new SwigDelegateDisconnectableEventConsumer_0(SwigDirectorSendEvents);
    if (SwigDerivedClassHasMethod("Disconnect", swigMethodTypes1)) swigDelegate1 = new SwigDelegateDisconnectableEventConsumer_1(SwigDirectorDisconnect);
    NativeMethods.DisconnectableEventConsumer_director_connect(swigCPtr, swigDelegate0, swigDelegate1);
  }

  private bool SwigDerivedClassHasMethod(string methodName, Type[] methodTypes) {
    System.Reflection.MethodInfo methodInfo = this.GetType().GetMethod(methodName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, methodTypes, null);
    bool hasDerivedMethod = methodInfo.DeclaringType.IsSubclassOf(typeof(DisconnectableEventConsumer));
    return hasDerivedMethod;
  }

  private void SwigDirectorSendEvents(IntPtr events) {
    SendEvents(SWIGtoEventArray(events));
  }

  private void SwigDirectorDisconnect([MarshalAs(UnmanagedType.LPWStr)] string reason) {
    // Runs the unregistration and disposal first, then passes the unchanged reason to the subclass
    // override.
    Disconnect(UnregisterConsumerAndReturnReason(reason));
  }

  /// <summary>
  /// Exact parameter lists used to look up overrides of SendEvents(Event[]) and Disconnect(string).
  /// </summary>
  private static Type[] swigMethodTypes0 = new Type[]{typeof(Event[])};
  private static Type[] swigMethodTypes1 = new Type[]{typeof(String)};
}

}
