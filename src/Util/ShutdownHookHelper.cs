/*
 * Collects shutdown handlers and, when the process exits, runs them and then calls
 * Almevex.Engine.Api.EngineShutdown. Handlers are added and removed without locks on a shared
 * delegate field. The static constructor registers the exit callback on the current application
 * domain the first time the class is used. EngineShutdown is called from a finally block, so it
 * still runs when a handler throws.
 */
using System;

namespace Almevex.Util
{
    /**
     * Internal helper used to make sure EngineShutdown is always called.
     */
    static class ShutdownHookHelper
    {
        private static readonly Logger LOGGER;
        
        private static ShutdownHookMethodEventHandler shutdownHook;
        
        /**
         * Add or remove shutdown hook event handler.
         */
        public static event ShutdownHookMethodEventHandler ShutdownHook
        {
            add { 
                // Build a new combined delegate from the value last seen and swap it in only if
                // the field still holds that value; if another thread changed it meanwhile,
                // CompareExchange returns the newer value and the loop retries with it.
                ShutdownHookMethodEventHandler temp = shutdownHook;
                ShutdownHookMethodEventHandler oldTemp;
                do
                {
                    oldTemp = temp;
                    ShutdownHookMethodEventHandler newTemp = oldTemp + value;
                    temp = System.Threading.Interlocked.CompareExchange(ref shutdownHook, newTemp, oldTemp);
                } while (!object.ReferenceEquals(temp, oldTemp));
            }
            remove
            {
                ShutdownHookMethodEventHandler temp = shutdownHook;
                ShutdownHookMethodEventHandler oldTemp;
                do
                {
                    oldTemp = temp;
                    // Same retry loop as add; removing the last handler leaves the field null.
                    ShutdownHookMethodEventHandler newTemp = oldTemp - value;
                    temp = System.Threading.Interlocked.CompareExchange(ref shutdownHook, newTemp, oldTemp);
                } while (!object.ReferenceEquals(temp, oldTemp));
            }
        }
        
        private static readonly object shutdownHookLock;
        
        /**
         * Return lock used for shutdown synchronization.
         */
        public static object ShutdownHookLock
        {
            get
            {
                return shutdownHookLock;
            }
        }
        
        /*
         * Static initialization block: add exit handler to call EngineShutdown.
         */
        static ShutdownHookHelper()
        {
            LOGGER = Logger.GetLogger(typeof(ShutdownHookHelper));
            LOGGER.Debug("ShutdownHookHelper: initialized.");

            shutdownHookLock = new object();

            System.Threading.Thread.GetDomain().ProcessExit += delegate(object sender, EventArgs args) {
                try
                {
                    try
                    {
                        // Copied to a local so a concurrent remove can't make it null between the
                        // null check and the call.
                        ShutdownHookMethodEventHandler handlers = shutdownHook;
                        if (null != handlers)
                        {
                            LOGGER.Debug("ShutdownHookHelper: executing Almevex pre-shutdown event handlers...");
                            // Handlers receive a fresh object as sender and null event arguments.
                            handlers(new object(), null);
                        }
                    }
                    catch (System.Threading.ThreadInterruptedException e)
                    {
                        /* This is probably InvalidateClient */
                        LOGGER.Debug("ShutdownHookHelper: Thread interrupted: ", e);
                    }
                }
                finally
                {
                    LOGGER.Debug("ShutdownHookHelper: ensuring EngineShutdown() has been called...");

                    // Runs whether the handlers finished, were interrupted, or threw; only a
                    // ThreadInterruptedException is caught above, so other exceptions still escape
                    // after this call and skip the final debug line.
                    Almevex.Engine.Api.EngineShutdown();
                }
                LOGGER.Debug("ShutdownHookHelper: done.");
            };
        }
    }
}
