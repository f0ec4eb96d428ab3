// Stand-in for the Facebook SDK: an app event is written to the console instead of being sent.
using System.Collections.Generic;
using System.Linq;

namespace Facebook.Unity
{
    public static class FB
    {
        public static void LogAppEvent(string logEvent, float? valueToSum, Dictionary<string, object> parameters) =>
            System.Console.WriteLine($"FB {logEvent} {valueToSum} {string.Join(", ", parameters.Select(p => $"{p.Key}={p.Value}"))}");
    }
}
