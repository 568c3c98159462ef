/*
 * Sets up the app's logging, persistence and first page, starts App Center analytics and crash
 * reporting on launch, and opens events from app links. A link is split at each '/' and the first
 * segment starting with "iL-" is loaded as an event through Handler.Current; found events are
 * added to the recent list and open the user home menu, otherwise the event list opens.
 */
using System;
using System.Reflection;

using Xamarin.Forms.Xaml;
using Xamarin.Forms;

using InstantClientLogic;
using InstantClientLogic.Model;
using InstantClientLogic.Helpers;
using InstantApp.Views;

using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms.Internals;

namespace InstantApp
{
    public partial class App
    {
        public App()
        {
            Log.Listeners.Add(new DelegateLogListener((arg1, arg2) => { }));

            // Assigned before InitializeComponent and the Welcome page are built, so both already
            // see the persistence instance.
            LocalPersistance.Intance = new XamarinPersistance();

            InitializeComponent();

            MainPage = new NavigationPage(new Welcome());
        }

        protected override void OnStart()
        {
            // Handle when your app starts
            AppCenter.Start("ios=YOUR_IOS_APP_SECRET;" +
                           "uwp={TODO: ADD TRACKING HERE WHEN UWP IS CREATED};" +
                           "android=YOUR_ANDROID_APP_SECRET;",
                           typeof(Analytics), typeof(Crashes));
           
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }

        protected override void OnAppLinkRequestReceived(Uri uri)
        {
            base.OnAppLinkRequestReceived(uri);

            try
            {
                string[] value = uri.ToString().Split('/');

                for (int i = 0; i < value.Length; i++)
                {
                    if (value[i] != null && value[i].StartsWith("iL-", StringComparison.Ordinal))
                    {
                        // Kept so it can be restored if the linked id cannot be loaded.
                        var lastEvent = Handler.Current.Event;
                        // A missing or different event clears the admin unlock, team and
                        // tournament so they don't carry over; the same id keeps them.
                        if (Handler.Current.Event == null || Handler.Current.Event._id != value[i])
                        {
                            // no event or a new event...
                            PINHandler.IsAdminUnlocked = false;
                            Handler.Current.Team = null;
                            Handler.Current.Tournament = null;
                        }
                        
                        Handler.Current.GetEvent(value[i]);

                        // GetEvent's outcome is read back from Handler.Current.Event.
                        if(Handler.Current.Event != null)
                        {
                            RecentHandler.AddEvent(Handler.Current.Event);

                            MainPage.Navigation.PushAsync(new UserHomeMenu(), false);
                        }
                        else
                        {
                            // an unknown id: keep the open event for the way back
                            Handler.Current.Event = lastEvent;
                            MainPage.Navigation.PushAsync(new ListEvent(), false); ;
                        }
                        // Only the first matching segment is handled.
                        break;
                    }
                }
            }
            catch
            {
                // ignore bad uri--probably an iOS artifact...
            }
        }
    }
}
