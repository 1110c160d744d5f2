/*
 * Carries one response event plus a one-shot gate that the delivering thread can wait on until the
 * consumer signals it is done. ReleaseLock and Dispose open the gate; WaitOnLock blocks until it
 * is open and then closes it again.
 */
using System;
using System.Threading;
using Almevex.Event;

namespace Almevex.Services.Event.Internal
{
    internal class ResponseWrapper: IResponseWrapper, IDisposable
    {
        public virtual Almevex.Event.Event Event
        {
            get { return _event; }
        }
        private Almevex.Event.Event _event = null;
        private bool _ready = false;

        public ResponseWrapper(Almevex.Event.Event evt)
        {
            _event = evt;
        }

        public virtual void ReleaseLock()
        {
            Dispose();
        }

        public void Dispose()
        {
            lock (this)
            {
                _ready = true;
                Monitor.PulseAll(this);
            }
        }

        public virtual void WaitOnLock()
        {
            lock (this)
            {
                // A release that came before this call is not lost, because the flag is already
                // true and the wait is skipped.
                while (!_ready)
                {
                    Monitor.Wait(this);
                }
                _ready = false;
            }
        }

    }
}
