/*
 * Hands one response from a delivering thread to one waiting thread under this object's monitor,
 * with a timeout. Put stores the response and wakes the waiter, and Get blocks until then or until
 * the time runs out. Cancel either marks the holder timed out so the waiter gives up, or, if a
 * response is already there, opens that response's gate. Once the holder is timed out, later Puts
 * are refused.
 */
using System;
using System.Threading;
using Almevex.Util;

namespace Almevex.Services.Event.Internal
{
    internal class Synchronizer
    {
        protected internal static readonly Logger log = Logger.GetLogger(typeof(Synchronizer));
        private ResponseWrapper _response;
        private bool _ready = false;
        private bool _timedout = false;
        private readonly TimeHelper time = TimeHelper.GetInstance();

        public Synchronizer()
        {
        }

        public virtual bool Put(ResponseWrapper response)
        {
            lock (this)
            {
                if (_timedout)
                {
                    return false;
                }
                _response = response;
                _ready = true;
                Monitor.Pulse(this);
                return true;
            }
        }

        public virtual IResponseWrapper Get(long timeoutPeriod)
        {
            lock (this)
            {
                var adjustedTimeoutPeriod = timeoutPeriod;
                var startTime = time.CurrentTimeMillis;
                while (!_ready)
                {
                    try
                    {
                        // If Cancel pulses without a response, the check below still sees no
                        // response and throws, so a cancel looks like a timeout to the caller.
                        Monitor.Wait(this, TimeSpan.FromMilliseconds(adjustedTimeoutPeriod));
                        if (!_ready) // If wait expired before atleast one response arrived
                        {
                            _timedout = true;
                            throw new ResponseTimeoutException(
                                "A response was not received within the timeout period (waited for "
                                + (time.CurrentTimeMillis - startTime) + "ms)");
                        }
                    }
                    catch (ThreadInterruptedException)
                    {
                        // if system clock is wrong, who knows how long its actually waited, just adjust to 0 to be 
                        // on safe side
                        var timeElapsed = time.CurrentTimeMillis - startTime;
                        // Example: with a 5000 ms timeout and an interrupt after 2000 ms, the loop
                        // waits another 3000 ms; if 5000 ms or more have passed, the next wait is
                        // zero and throws at once unless a response has been set.
                        if (timeElapsed < timeoutPeriod)
                            adjustedTimeoutPeriod = timeoutPeriod - timeElapsed;
                        else
                            adjustedTimeoutPeriod = 0;
                    }
                }
                return _response;
            }
        }

        public virtual void Cancel()
        {
            lock (this)
            {
                if (!_ready)
                {
                    _timedout = true;
                } else
                {
                    // Opening the gate unblocks a PutResponse call that is waiting on WaitOnLock
                    // for this response.
                    if (_response != null)
                    {
                        _response.ReleaseLock();
                    }
                }
                Monitor.Pulse(this);
            }
        }
    }
}
