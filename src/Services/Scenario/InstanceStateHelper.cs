/*
 * Converts InstanceState values to and from their upper-case strings RUNNING, ENDED and FAILED.
 */
using System;

namespace Almevex.Services.Scenario
{
    class InstanceStateHelper
    {
        internal static InstanceState Parse(string instance)
        {
            // Matching is exact and case-sensitive, so "running" or null falls through to the
            // ArgumentException.
            switch (instance)
            {
                case "RUNNING":
                    return InstanceState.Running;
                case "ENDED":
                    return InstanceState.Ended;
                case "FAILED":
                    return InstanceState.Failed;
            }
            throw new ArgumentException("Unable to convert String to InstanceState");
        }

        internal static string ToString(InstanceState state)
        {
            switch (state)
            {
                case InstanceState.Running: return "RUNNING";
                case InstanceState.Ended: return "ENDED";
                case InstanceState.Failed: return "FAILED";
                // Any other value, including an integer cast to InstanceState, throws instead of
                // returning a string.
                default:
                    throw new NotImplementedException("Unable to convert InstanceState to String: " + state);
            }
        }
    }
}
