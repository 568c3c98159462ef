// Stands in for Microsoft.AppCenter (with Analytics and Crashes), written from InstantApp's callers:
// starting it and tracking events do nothing, no analytics or crash reports leave this machine.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter
{
    public static partial class AppCenter
    {
        public static void Start(string appSecret, params Type[] services)
        {
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public partial class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public partial class Crashes
    {
    }
}
