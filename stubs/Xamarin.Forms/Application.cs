// Stands in for Xamarin.Forms' Application, written from InstantApp's callers: Current, MainPage, Resources,
// Properties kept as JSON in a folder a setting names (so they survive a restart), app links and the
// start / app-link-request calls the phone makes.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public partial interface IAppLinkEntry
    {
        Uri AppLinkUri { get; set; }
        string Description { get; set; }
        bool IsLinkActive { get; set; }
        ImageSource Thumbnail { get; set; }
        string Title { get; set; }
    }

    public partial class AppLinkEntry : Element, IAppLinkEntry
    {
        public Uri AppLinkUri { get; set; }
        public string Description { get; set; }
        public bool IsLinkActive { get; set; }
        public ImageSource Thumbnail { get; set; }
        public string Title { get; set; }

        public override string ToString()
        {
            return AppLinkUri?.ToString();
        }
    }

    public partial interface IAppLinks
    {
        void RegisterLink(IAppLinkEntry appLink);
    }

    /// <summary>The links the app offers to the phone's search (kept in a list; registering again updates).</summary>
    internal partial class AppLinks : IAppLinks
    {
        public List<IAppLinkEntry> Links { get; } = new List<IAppLinkEntry>();

        public void RegisterLink(IAppLinkEntry appLink)
        {
            Links.RemoveAll(l => l.AppLinkUri == appLink.AppLinkUri);
            Links.Add(appLink);
        }
    }

    public partial class Application : Element
    {
        private static string _propertiesFolder;
        private Page _mainPage;
        internal ResourceDictionary _resources;

        public Application()
        {
            Current = this;
            NavigationModel.Reset();
            Properties = Load();
        }

        public static Application Current { get; set; }

        /// <summary>Where Properties are saved: set here, else the INSTANTAPP_PROPERTIES environment variable, else the current folder.</summary>
        public static string PropertiesFolder
        {
            get { return _propertiesFolder ?? Environment.GetEnvironmentVariable("INSTANTAPP_PROPERTIES") ?? Directory.GetCurrentDirectory(); }
            set { _propertiesFolder = value; }
        }

        private static string PropertiesFile
        {
            get { return Path.Combine(PropertiesFolder, "properties.json"); }
        }

        public Page MainPage
        {
            get { return _mainPage; }
            set
            {
                // A null page is taken here, unlike Xamarin.Forms, whose setter throws
                // ArgumentNullException.
                if (_mainPage == value)
                    return;
                RemoveLogicalChild(_mainPage);
                _mainPage = value;
                AddLogicalChild(value);
                OnPropertyChanged();
            }
        }

        public ResourceDictionary Resources
        {
            get { return _resources ?? (_resources = new ResourceDictionary()); }
            set { _resources = value; }
        }

        internal override ResourceDictionary OwnResources
        {
            get { return _resources; }
        }

        public IDictionary<string, object> Properties { get; private set; }

        public IAppLinks AppLinks { get; } = new AppLinks();

        /// <summary>Writes Properties to the file (the app's services may save from other threads too).</summary>
        public Task SavePropertiesAsync()
        {
            lock (Properties)
            {
                // The file is written at once on the calling thread, unlike Xamarin.Forms, which
                // saves through the platform's own storage.
                Directory.CreateDirectory(PropertiesFolder);
                File.WriteAllText(PropertiesFile, JsonSerializer.Serialize(new Dictionary<string, object>(Properties)));
            }
            return Task.CompletedTask;
        }

        private static ConcurrentDictionary<string, object> Load()
        {
            var properties = new ConcurrentDictionary<string, object>();
            if (!File.Exists(PropertiesFile))
                return properties;
            using (var document = JsonDocument.Parse(File.ReadAllText(PropertiesFile)))
                foreach (var property in document.RootElement.EnumerateObject())
                    properties[property.Name] = Value(property.Value);
            return properties;
        }

        private static object Value(JsonElement value)
        {
            // A whole number comes back as a long and a fraction as a double, and arrays or
            // objects as their raw JSON text, so a saved int reads back as a long, unlike
            // Xamarin.Forms, which gives back the saved type.
            switch (value.ValueKind)
            {
                case JsonValueKind.String: return value.GetString();
                case JsonValueKind.Number: return value.TryGetInt64(out var whole) ? (object)whole : value.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                case JsonValueKind.Null: return null;
                default: return value.GetRawText();
            }
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnSleep()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnAppLinkRequestReceived(Uri uri)
        {
        }

        public void SendStart()
        {
            OnStart();
        }

        public void SendOnAppLinkRequestReceived(Uri uri)
        {
            OnAppLinkRequestReceived(uri);
        }
    }
}
