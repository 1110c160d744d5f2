// SWIG's wrappers of the native client library's pointer types: each holds a pointer it does not own.
using System;
using System.Runtime.InteropServices;

namespace Almevex
{
	/// <summary>
	/// Every class in this namespace has this same shape: the pointer is fixed at construction.
	/// None has Dispose or a finalizer, so nothing here ever frees the native object.
	/// </summary>
	internal class SWIGTYPE_p_com__almevex__engine__EngineConnection {
		/// <summary>
		/// HandleRef keeps this wrapper reachable until a platform invoke call that receives the
		/// handle returns, so the GC cannot collect the wrapper mid-call.
		/// </summary>
		private HandleRef swigCPtr;

		internal SWIGTYPE_p_com__almevex__engine__EngineConnection(IntPtr cPtr, bool futureUse) {
			swigCPtr = new HandleRef(this, cPtr);
		}

		/// <summary>
		/// A null wrapper gives IntPtr.Zero with no owner object, so a caller can pass null to
		/// reach native code as a null pointer. No wrapper overrides Equals, so two wrappers around
		/// one address compare unequal; compare getCPtr(a).Handle with getCPtr(b).Handle instead.
		/// </summary>
		internal static HandleRef getCPtr(SWIGTYPE_p_com__almevex__engine__EngineConnection obj) {
			return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
		}
	}

	internal class SWIGTYPE_p_com__almevex__engine__EngineInfo {
		private HandleRef swigCPtr;

		internal SWIGTYPE_p_com__almevex__engine__EngineInfo(IntPtr cPtr, bool futureUse) {
			swigCPtr = new HandleRef(this, cPtr);
		}

		internal static HandleRef getCPtr(SWIGTYPE_p_com__almevex__engine__EngineInfo obj) {
			return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
		}
	}

	internal class SWIGTYPE_p_com__almevex__engine__EngineStatus {
		private HandleRef swigCPtr;

		internal SWIGTYPE_p_com__almevex__engine__EngineStatus(IntPtr cPtr, bool futureUse) {
			swigCPtr = new HandleRef(this, cPtr);
		}

		internal static HandleRef getCPtr(SWIGTYPE_p_com__almevex__engine__EngineStatus obj) {
			return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
		}
	}

	/// <summary>
	/// Same pattern as the wrappers above: getCPtr(null) yields a zero handle, and the pointer is
	/// never released here.
	/// </summary>
	internal class SWIGTYPE_p_com__almevex__engine__EngineStatus__StatusIterator {
		private HandleRef swigCPtr;

		internal SWIGTYPE_p_com__almevex__engine__EngineStatus__StatusIterator(IntPtr cPtr, bool futureUse) {
			swigCPtr = new HandleRef(this, cPtr);
		}

		internal static HandleRef getCPtr(SWIGTYPE_p_com__almevex__engine__EngineStatus__StatusIterator obj) {
			return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
		}
	}

	internal class SWIGTYPE_p_com__almevex__event__Event {
		private HandleRef swigCPtr;

		internal SWIGTYPE_p_com__almevex__event__Event(IntPtr cPtr, bool futureUse) {
			swigCPtr = new HandleRef(this, cPtr);
		}

		internal static HandleRef getCPtr(SWIGTYPE_p_com__almevex__event__Event obj) {
			return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
		}
	}

	internal class SWIGTYPE_p_p_char {
		private HandleRef swigCPtr;

		internal SWIGTYPE_p_p_char(IntPtr cPtr, bool futureUse) {
			swigCPtr = new HandleRef(this, cPtr);
		}

		internal static HandleRef getCPtr(SWIGTYPE_p_p_char obj) {
			return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
		}
	}

	/// <summary>
	/// Two wrappers built from the same IntPtr hold separate HandleRefs, and neither one owns the
	/// address.
	/// </summary>
	internal class SWIGTYPE_p_p_com__almevex__engine__EngineConnection {
		private HandleRef swigCPtr;

		internal SWIGTYPE_p_p_com__almevex__engine__EngineConnection(IntPtr cPtr, bool futureUse) {
			swigCPtr = new HandleRef(this, cPtr);
		}

		internal static HandleRef getCPtr(SWIGTYPE_p_p_com__almevex__engine__EngineConnection obj) {
			return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
		}
	}

	internal class SWIGTYPE_p_p_com__almevex__event__Event {
		private HandleRef swigCPtr;

		internal SWIGTYPE_p_p_com__almevex__event__Event(IntPtr cPtr, bool futureUse) {
			swigCPtr = new HandleRef(this, cPtr);
		}

		internal static HandleRef getCPtr(SWIGTYPE_p_p_com__almevex__event__Event obj) {
			return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
		}
	}

	/// <summary>
	/// The wrapper keeps only the address and reads nothing through it; any access to the
	/// pointed-to data goes through NativeMethods calls that take getCPtr's result.
	/// </summary>
	internal class SWIGTYPE_p_std__vectorT_com__almevex__engine__EngineConnection_t {
		private HandleRef swigCPtr;

		internal SWIGTYPE_p_std__vectorT_com__almevex__engine__EngineConnection_t(IntPtr cPtr, bool futureUse) {
			swigCPtr = new HandleRef(this, cPtr);
		}

		internal static HandleRef getCPtr(SWIGTYPE_p_std__vectorT_com__almevex__engine__EngineConnection_t obj) {
			return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
		}
	}

	internal class SWIGTYPE_p_unsigned_char {
		private HandleRef swigCPtr;

		internal SWIGTYPE_p_unsigned_char(IntPtr cPtr, bool futureUse) {
			swigCPtr = new HandleRef(this, cPtr);
		}

		internal static HandleRef getCPtr(SWIGTYPE_p_unsigned_char obj) {
			return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
		}
	}

	/// <summary>
	/// As with every class here, the wrapped pointer cannot be replaced after construction because
	/// swigCPtr is set only in the constructor.
	/// </summary>
	internal class SWIGTYPE_p_void {
		private HandleRef swigCPtr;

		internal SWIGTYPE_p_void(IntPtr cPtr, bool futureUse) {
			swigCPtr = new HandleRef(this, cPtr);
		}

		internal static HandleRef getCPtr(SWIGTYPE_p_void obj) {
			return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
		}
	}
}
