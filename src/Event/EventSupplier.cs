namespace Almevex.Event {
    using System;
    using System.Runtime.InteropServices;
    using Almevex.Engine;
    
    /// <summary>
    /// A class representing a supplier of events to the engine.
    /// This is used to send custom events from the .net client application
    /// to connected engine applications.
    /// </summary>
    public class EventSupplier : IDisposable {
        private HandleRef swigCPtr;
        internal bool swigCMemOwn;
        private EventConsumer consumer = null;

        internal EventSupplier(IntPtr cPtr, bool cMemoryOwn) {
            swigCMemOwn = cMemoryOwn;
            swigCPtr = new HandleRef(this, cPtr);
        }

        internal static HandleRef getCPtr(EventSupplier obj) {
            // A null supplier maps to a zero handle, so native calls receive a null pointer.
            return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
        }

        /// <summary>
        /// This method is identical to Dispose().
        /// </summary>
        [Obsolete("Please call Dispose instead of using this method")]
        public void Disconnect()
        {
            Dispose();
        }

        /**
         * Dispose the object
         */
        virtual public void Dispose() {
            // Dispose(bool) locks this again; the monitor is reentrant, so the nested lock does
            // not block.
            lock(this) {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }

        private static readonly Almevex.Util.Logger LOGGER = Almevex.Util.Logger.GetLogger(typeof(EventSupplier));

        /// <summary>
        /// We provide a tostring method for easier debugging.
        /// </summary>
        public override string ToString()
        {
            return "EventSupplier" + GetHashCode()+"/"+Consumer;
        }

        /// <summary>
        /// Finalizer. Calling this indicates a bug in user code, since the user
        /// should explicitly call Dispose to release resources rather than
        /// relying on the GarbageCollector
        /// </summary>
        ~EventSupplier() {
            Almevex.Util.Logger.GetLogger(typeof(EventConsumer)).Info(
                    "Almevex EventSupplier finalizer was invoked for "+this+
                    " of type "+this.GetType()+" - please ensure "+
                    "Dispose has been called, as it should not be "+
                    "necessary to depend on finalizers to clean up " +
                    "resources");
            // Passing false still releases the native handle, since that work does not depend on
            // disposing.
            Dispose(false);
        }

        protected virtual void Dispose(bool disposing) {
            LOGGER.Debug("EventSupplier.Dispose() "+this); 
            if(disposing) {
                // Dispose managed resources
            }
            lock(this) {
                // A zero handle marks the native supplier as already released, so a second
                // Dispose, or the finalizer after Dispose, skips deletion.
                if(swigCPtr.Handle!= IntPtr.Zero) {
                    if (swigCMemOwn) {
                        swigCMemOwn = false;
                    }
                    // When the engine is no longer initialised, the native delete is skipped and
                    // the handle is only cleared.
                    if (Api.IsEngineInit())
                        Api.DeleteEventSupplier(this);
                    swigCPtr = new HandleRef(null, IntPtr.Zero);
                }
                LOGGER.Debug("EventSupplier.Disconnect() "+this+" called dispose now calling unregister consumer"); 
                // This runs on every Dispose call, including repeated ones, because it sits
                // outside the handle check.
                if(consumer != null)
                    consumer.UnregisterConsumer();
            }// End lock
            LOGGER.Debug("EventSupplier.Dispose() "+this+" done"); 
        }

        internal EventConsumer Consumer {
            get {
                return consumer;
            }
            set {
                consumer = value;
            }
        }
    }
}
