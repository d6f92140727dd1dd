// Stand-in for App Center's Crashes and Analytics (Microsoft.AppCenter.Crashes, Microsoft.AppCenter.Analytics),
// which no served package provides: an error report is written to standard error instead of being sent.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            Console.Error.WriteLine("TrackError: " + exception.GetType().Name + ": " + exception.Message
                + string.Concat((properties ?? new Dictionary<string, string>()).Select(p => "; " + p.Key + "=" + p.Value)));
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
    }
}
