using System;
using System.Diagnostics;
using System.Threading;

namespace AlmevexTests
{
    internal static class Wait
    {
        /// <summary>Waits up to ten seconds for the condition; true if it came.</summary>
        public static bool Until(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                // Returns false rather than throwing, so the caller's Assert.True reports the
                // failure; polls every 20 ms.
                if (watch.ElapsedMilliseconds > 10000) return false;
                Thread.Sleep(20);
            }
            return true;
        }
    }
}
