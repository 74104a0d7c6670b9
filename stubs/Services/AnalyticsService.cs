// Stand-in for the analytics service's SDK: it writes each event to the log.
using UnityEngine;

namespace Services
{
    public static class AnalyticsService
    {
        public static void LogEvent(string name, params object[] values)
        {
            Debug.Log("analytics: " + name + " " + string.Join(" ", values));
        }
    }
}
