// Stands in for Microsoft.AppCenter (with Analytics and Crashes), written from InstantApp's callers:
// starting it and tracking events do nothing, no analytics or crash reports leave this machine.
using System;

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
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public partial class Crashes
    {
    }
}
