// Stands in for the phone: starts the app against the Xamarin.Forms stand-in, shows its visible page and
// takes the user's input (taps, typing, list rows, dialogs, back key, app links). Tests use the same calls.
using System;
using System.Diagnostics;
using System.Diagnostics.Metrics;
using System.Linq;
using System.Reflection;
using System.Threading;
using InstantApp;
using InstantApp.Views;
using InstantApp.Views.Controls;
using InstantClientLogic;
using InstantClientLogic.Helpers;
using InstantClientLogic.Model;
using InstantClientLogic.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Switch = Xamarin.Forms.Switch;

namespace Device
{
    /// <summary>
    /// The phone the app runs on. All calls are made on the thread that called Start (the UI thread).
    /// </summary>
    public class Phone
    {
        private static long _requests;
        private static MeterListener _meter;

        public string ApiUrl { get; private set; }
        public string DataFolder { get; private set; }
        public App App { get; private set; }

        public Phone(string apiUrl, string dataFolder)
        {
            ApiUrl = apiUrl;
            DataFolder = dataFolder;
        }

        /// <summary>
        /// Starts the app as a fresh process would: static state reset, App created and started, its page shown.
        /// </summary>
        public void Start()
        {
            CountRequests();
            ReloadTimer.Cancel();
            DeviceHost.RunUntilIdle(50);
            ((System.Collections.IDictionary)Field(typeof(Nav), "_pages").GetValue(null)).Clear();
            var fresh = new Handler();
            foreach (var f in typeof(Handler).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                f.SetValue(Handler.Current, f.GetValue(fresh));
            Field(typeof(PINHandler), "_IsAdminUnlocked").SetValue(null, null);
            Field(typeof(AdminLogin), "loginAttempts").SetValue(null, 0);
            Field(typeof(NotificationView), "isMessageShown").SetValue(null, false);
            TileView.List.Clear();
            Field(typeof(NotificationCenter), "Listen").SetValue(null, null);
            ((System.Collections.IList)Field(typeof(Page).Assembly.GetType("Xamarin.Forms.NavigationModel"), "_modal").GetValue(null)).Clear();
            BaseService.authenticatedClient = null;
            BaseService.reportingClient = null;
            lock (DeviceHost.Dialogs)
                DeviceHost.Dialogs.Clear();
            DeviceHost.Hud = null;
            DeviceHost.Shared.Clear();
            lock (DeviceHost.Errors)
                DeviceHost.Errors.Clear();

            Configuration.DataApiPath = new Uri(ApiUrl);
            if (DataFolder != null)
                Application.PropertiesFolder = DataFolder;
            DeviceHost.InstallUiThread();
            App = new App();
            App.SendStart();
            Page.SendAppearing();
            Settle();
        }

        /// <summary>
        /// The page the user sees: the top modal page, else down MainPage's navigation and master/detail pages.
        /// </summary>
        public Page Page
        {
            get
            {
                var modal = App.MainPage.Navigation.ModalStack;
                return Drawing.Visible(modal.Count > 0 ? modal[modal.Count - 1] : App.MainPage);
            }
        }

        /// <summary>
        /// The visible page as an indented text tree, with dialogs, HUD and what was shared.
        /// </summary>
        public string Screen
        {
            get { return Draw().Text; }
        }

        public void Tap(string nameOrText)
        {
            var shown = Draw().Find(nameOrText);
            for (var s = shown; s != null; s = s.Up)
            {
                if (s.Element is Button button)
                {
                    if (!button.IsEnabled)
                        throw new InvalidOperationException(nameOrText + " is disabled");
                    button.SendClicked();
                    Settle();
                    return;
                }
                if (s.Element is MenuItem item)
                {
                    item.Activate();
                    Settle();
                    return;
                }
                var tap = s.Element is View view ? view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() : null;
                if (tap != null)
                {
                    tap.SendTapped((View)s.Element);
                    Settle();
                    return;
                }
                if (s.List != null && !s.Header)
                {
                    TapRow(s);
                    return;
                }
                if (s.Element is Entry entry)
                {
                    entry.Focus();
                    Settle();
                    return;
                }
            }
            throw new InvalidOperationException("Nothing to tap at " + nameOrText);
        }

        /// <summary>
        /// Types text into an entry (or an EntryLableView) and presses Enter.
        /// </summary>
        public void Type(string nameOrText, string text)
        {
            for (var s = Draw().Find(nameOrText); s != null; s = s.Up)
            {
                if (s.Element is Entry entry)
                {
                    entry.Focus();
                    entry.Text = text;
                    entry.SendCompleted();
                    Settle();
                    return;
                }
                if (s.Element is EntryLableView field)
                {
                    field.ValueText = text;
                    Drawing.Inside<Entry>(field)?.SendCompleted();
                    Settle();
                    return;
                }
            }
            throw new InvalidOperationException("No entry at " + nameOrText);
        }

        /// <summary>
        /// Taps item row n of the visible lists (counted from 0, group headers not counted).
        /// </summary>
        public void TapRow(int n)
        {
            var row = Draw().Shown.FirstOrDefault(s => s.Row == n);
            if (row == null)
                throw new InvalidOperationException("No row " + n);
            TapRow(row);
        }

        private void TapRow(Drawing.Node row)
        {
            while (row.Row < 0)
                row = row.Up;
            ((ListView)row.List).NotifyRowTapped(row.Group, row.Index);
            Settle();
        }

        public void Toggle(string name)
        {
            var s = Find<Switch>(name);
            s.IsToggled = !s.IsToggled;
            Settle();
        }

        public void Slide(string name, double value)
        {
            Find<Slider>(name).Value = value;
            Settle();
        }

        /// <summary>
        /// Picks a date (DatePicker), a time (TimePicker) or an item by its text (Picker); name may be a shown text too.
        /// The picker has the focus while its dialog is open, as on the phone.
        /// </summary>
        public void Pick(string name, string value)
        {
            var element = Find<Element>(name) ?? Draw().Find(name).Element;
            if (element is DatePicker date)
            {
                date.Focus();
                date.Date = DateTime.Parse(value);
                date.Unfocus();
            }
            else if (element is TimePicker time)
            {
                time.Focus();
                time.Time = TimeSpan.Parse(value);
                time.Unfocus();
            }
            else
            {
                var picker = (Picker)element;
                var items = Drawing.PickerItems(picker);
                var index = items.FindIndex(i => string.Equals(i, value, StringComparison.OrdinalIgnoreCase));
                if (index < 0)
                    throw new InvalidOperationException(value + " is not in " + name);
                picker.SelectedIndex = index;
            }
            Settle();
        }

        /// <summary>
        /// Answers the newest dialog with one of its buttons, or with the text typed into a prompt.
        /// </summary>
        public void Answer(string buttonOrText)
        {
            PendingDialog dialog;
            lock (DeviceHost.Dialogs)
                dialog = DeviceHost.Dialogs.LastOrDefault();
            if (dialog == null)
                throw new InvalidOperationException("No dialog");
            var button = dialog.Buttons?.FirstOrDefault(b => string.Equals(b, buttonOrText, StringComparison.OrdinalIgnoreCase));
            dialog.Answer(button ?? buttonOrText);
            Settle();
        }

        /// <summary>
        /// The phone's back key: the visible page may handle it, else the top modal page or the innermost
        /// navigation page with more than one page pops, else an open master menu closes.
        /// </summary>
        public void Back()
        {
            if (!Page.SendBackButtonPressed())
            {
                var modal = App.MainPage.Navigation.ModalStack;
                if (modal.Count > 0)
                    App.MainPage.Navigation.PopModalAsync();
                else
                {
                    NavigationPage inner = null;
                    MasterDetailPage menu = null;
                    for (Page p = App.MainPage; p != null; )
                    {
                        if (p is NavigationPage nav)
                        {
                            if (nav.Navigation.NavigationStack.Count > 1)
                                inner = nav;
                            p = nav.CurrentPage;
                        }
                        else if (p is MasterDetailPage md)
                        {
                            if (md.IsPresented)
                                menu = md;
                            p = md.IsPresented ? md.Master : md.Detail;
                        }
                        else
                            p = null;
                    }
                    if (menu != null)
                        menu.IsPresented = false;
                    else
                        inner?.PopAsync();
                }
            }
            Settle();
        }

        public void OpenLink(string url)
        {
            Application.Current.SendOnAppLinkRequestReceived(new Uri(url));
            Settle();
        }

        public void Swipe(string name, SwipeDirection direction)
        {
            for (var s = Draw().Find(name); s != null; s = s.Up)
            {
                var swipe = s.Element is View view ? view.GestureRecognizers.OfType<SwipeGestureRecognizer>().FirstOrDefault(g => g.Direction.HasFlag(direction)) : null;
                if (swipe != null)
                {
                    swipe.SendSwiped((View)s.Element, direction);
                    Settle();
                    return;
                }
            }
            throw new InvalidOperationException("Nothing to swipe at " + name);
        }

        /// <summary>
        /// Runs the UI until the screen shows text; false when timeoutMs passes first.
        /// </summary>
        public bool WaitFor(string text, int timeoutMs = 10000)
        {
            var clock = Stopwatch.StartNew();
            while (!Screen.Contains(text))
            {
                if (clock.ElapsedMilliseconds > timeoutMs)
                    return false;
                DeviceHost.RunUntilIdle(50, 500);
            }
            return true;
        }

        /// <summary>
        /// The element of the visible page with this x:Name (hidden ones too), or null.
        /// </summary>
        public T Find<T>(string name) where T : Element
        {
            return Draw(true).Shown.Where(s => s.Name == name).Select(s => s.Element).OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// Stops what would stop with the app's process.
        /// </summary>
        public void Quit()
        {
            ReloadTimer.Cancel();
        }

        /// <summary>
        /// Runs the UI thread until it is idle and no HTTP request or queued background work is under way.
        /// </summary>
        public void Settle(int timeoutMs = 30000)
        {
            var clock = Stopwatch.StartNew();
            var quiet = 0;
            while (quiet < 2 && clock.ElapsedMilliseconds < timeoutMs)
            {
                DeviceHost.RunUntilIdle(150, timeoutMs);
                quiet = Interlocked.Read(ref _requests) == 0 && ThreadPool.PendingWorkItemCount == 0 ? quiet + 1 : 0;
            }
        }

        private Drawing Draw(bool hidden = false)
        {
            var modal = App.MainPage.Navigation.ModalStack;
            return new Drawing(modal.Count > 0 ? modal[modal.Count - 1] : App.MainPage, hidden);
        }

        private static FieldInfo Field(Type type, string name)
        {
            return type.GetField(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
        }

        /// <summary>
        /// Counts the HTTP requests under way (HttpClient's active-requests meter).
        /// </summary>
        private static void CountRequests()
        {
            if (_meter != null)
                return;
            _meter = new MeterListener();
            _meter.InstrumentPublished = (instrument, listener) =>
            {
                if (instrument.Meter.Name == "System.Net.Http" && instrument.Name == "http.client.active_requests")
                    listener.EnableMeasurementEvents(instrument);
            };
            _meter.SetMeasurementEventCallback<long>((instrument, value, tags, state) => Interlocked.Add(ref _requests, value));
            _meter.Start();
        }
    }
}
