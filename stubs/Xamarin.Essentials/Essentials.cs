// Stands in for Xamarin.Essentials, written from InstantApp's callers: device info answers this machine,
// version tracking answers the app's assembly version, Share hands its text to the phone (DeviceHost.Shared).
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Essentials
{
    public readonly partial struct DevicePlatform
    {
        private readonly string _name;

        private DevicePlatform(string name)
        {
            _name = name;
        }

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public override string ToString()
        {
            return _name;
        }
    }

    public static partial class DeviceInfo
    {
        public static DevicePlatform Platform
        {
            // Always Android here, unlike Xamarin.Essentials, which reports the running platform.
            get { return DevicePlatform.Android; }
        }

        public static string VersionString
        {
            get { return Environment.OSVersion.VersionString; }
        }
    }

    public static partial class VersionTracking
    {
        private static Version AppVersion
        {
            get { return (Assembly.GetEntryAssembly() ?? typeof(VersionTracking).Assembly).GetName().Version; }
        }

        public static string CurrentVersion
        {
            get { return AppVersion.ToString(3); }
        }

        public static string CurrentBuild
        {
            get { return AppVersion.Revision.ToString(); }
        }
    }

    public partial class ShareTextRequest
    {
        public string Title { get; set; }
        public string Text { get; set; }
    }

    public static partial class Share
    {
        /// <summary>The phone's share sheet: title and text go to DeviceHost.Shared.</summary>
        public static Task RequestAsync(ShareTextRequest request)
        {
            // No share sheet opens, unlike Xamarin.Essentials: the non-empty title and text are
            // joined by a newline and stored.
            var text = string.Join("\n", new[] { request.Title, request.Text }.Where(s => !string.IsNullOrEmpty(s)));
            lock (DeviceHost.Shared)
                DeviceHost.Shared.Add(text);
            return Task.CompletedTask;
        }
    }
}
