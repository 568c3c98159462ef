/*
 * Event-selection page that also restores the last chosen event. On the first OnAppearing it reads
 * the saved "x_event" id and, when online, loads that event and opens UserHomeMenu. Each Appearing
 * event redirects to Login when FirstView is set and no player is logged in. Otherwise it clears
 * Handler.Current.Event and fills the list with active events, or shows an event-id prompt when
 * offline. Users can tap a listed event, search by id, or open a private event by password; only a
 * tap stores the id under "x_event".
 */
using System;
using System.Collections.Generic;
using Acr.UserDialogs;
using InstantClientLogic.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace InstantApp.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ListEvent : ContentPage
	{
        /// <summary>
        /// While true, the next appearance checks login first; it is cleared after any online load.
        /// UserHomeMenu sets it false before reopening this page.
        /// </summary>
        public bool FirstView = false;
        /// <summary>
        /// Ensures the saved event is restored only once for each page instance.
        /// </summary>
        bool waitingForAppWindow = true;
		public ListEvent ()
		{
			InitializeComponent ();
            NavigationPage.SetHasBackButton(this, false);

            Appearing += (object sender, EventArgs e) =>
            {
                if (FirstView)
                {
                    // A user who is not logged in goes to Login before any events are loaded.
                    if (!PlayerDb.Current.IsLoggedIn)
                    {
                        Navigation.PushAsync(Nav.Get(typeof(Login)), false);
                        return;
                    }
                    if (UserDialogs.Instance.IsHudShowing) 
                        UserDialogs.Instance.Loading().Hide();

                }
                // Offline, the prompt is shown without using its result, and the method returns
                // before Reset, so the selected event is kept.
                if (!Helpers.Connection.HasInternet)
                {
                    UserDialogs.Instance.PromptAsync("Bitte gib die eventID aus deinem Turnierplan ein", "Offline Modus, Kein Internet");
                    return;
                }
                // Clears the selected event before listing, so PINHandler and other readers of
                // Handler.Current.Event see none until one is chosen.
                Handler.Current.Reset();
                FirstView = false;
                UserDialogs.Instance.Loading("Loading Events ...");
                lv.ItemsSource = null;
                // The HUD is hidden on both success and failure; only failure raises an error
                // alert.
                Handler.Current.GetActiveEvents(delegate (List<Event> l)
                {
                    UserDialogs.Instance.Loading().Hide();
                    lv.ItemsSource = l;

                }, delegate (Exception ex) {

                    UserDialogs.Instance.Loading().Hide();
                    Alert.Error(ex);
                });
            };




		}

        private async void OnSelect(object sender, ItemTappedEventArgs e)
        {
            Handler.Current.Event = e.Item as Event;
            // Persisting the id lets OnAppearing restore this event on a later start.
            InstantClientLogic.Settings.Setting.Current.SetSetting("x_event", Handler.Current.Event._id);
            // Raised here because this event was selected from a list rather than constructed, so
            // it did not fire the constructor's notification.
            InstantClientLogic.Global.CoreEvents.OnEventLoaded(Handler.Current.Event);

            await Navigation.PushAsync((Nav.Get(typeof(UserHomeMenu))));
            Nav.Clear();

            UserDialogs.Instance.Loading("Teilnehmer Daten laden ...");
            // Player data starts loading after UserHomeMenu has been pushed; this method does not
            // hide the "participant data" HUD opened just before.
            Handler.Current.Event.MatchLoadPlayerdata();


            Nav.Reset();
        }

        private async void OnSelectId(object sender, EventArgs e)
        {

            PromptResult result = await UserDialogs.Instance.PromptAsync("Bitte gib die eventID aus deinem Turnierplan ein", "EventID","OK");
            string eventId = result.Ok ? result.Text : null;
            // Cancel or an empty entry returns without any change.
            if (eventId == null || String.IsNullOrEmpty(eventId)) return;

            // Connectivity is checked only after the prompt, so an offline user still enters an id
            // before being told.
            if (!Handler.Current.HasInternet)
            {
                await UserDialogs.Instance.AlertAsync("Kein Internet", "Offline Modus");
                return;
            }

            UserDialogs.Instance.Loading("Turnier nach ID suchen...");

            Handler.Current.Reset();
            FirstView = false;

            lv.ItemsSource = null;
            // The found event is shown as the only list item. The user then taps it, which goes
            // through OnSelect and stores its id.
            Handler.Current.GetEventById(eventId, delegate (Event ev)
            {
                UserDialogs.Instance.Loading().Hide();
                // A null result and a lookup failure both lead to the same not-found alert.
                if (ev == null)
                {
                    UserDialogs.Instance.Alert("Es wurde zu der angegebenen ID keine offene Anmeldung gefunden. Bitte überprüfe die ID", "Event nicht gefunden");
                    return;
                }
                lv.ItemsSource = new List<Event>() { ev };

            }, delegate (Exception exc){
                UserDialogs.Instance.Loading().Hide();
                UserDialogs.Instance.Alert("Es wurde zu der angegebenen ID keine offene Anmeldung gefunden. Bitte überprüfe die ID", "Event nicht gefunden");
            });
        }

        private async void OnPrivateEvent(object sender, EventArgs e)
        {
            UserDialogs.Instance.Prompt(new PromptConfig()
            {
                Title = "Privates Event",
                OnTextChanged = (obj) => { obj.IsValid = true; },
                OnAction = (result) =>
                    {
                        if (result.Ok)
                        {
                            if (!Handler.Current.HasInternet)
                            {
                                UserDialogs.Instance.Alert("Kein Internet", "Offline Modus");
                                return;
                            }
                            UserDialogs.Instance.Loading("Lade Event Daten...");
                            // Success navigates straight to UserHomeMenu without saving "x_event",
                            // so a private event is not restored on the next start.
                            Handler.Current.GetEventByPwd(result.Text, delegate (Event ev) {
                                UserDialogs.Instance.Loading().Hide();
                                Handler.Current.Event = ev;
                                Navigation.PushAsync((Nav.Get(typeof(UserHomeMenu))));
                                Nav.Clear();
                            }, delegate (Exception ex)
                            {
                                UserDialogs.Instance.Loading().Hide();
                                UserDialogs.Instance.Alert(ex.Message);
                            });
                        }

                    }
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (waitingForAppWindow)
            {
                waitingForAppWindow = false; 
                // The HUD is opened after GetSetting is called; each path of the callback,
                // offline, success or failure, hides it.
                InstantClientLogic.Settings.Setting.Current.GetSetting("x_event", delegate (string id) {

                    if (!Handler.Current.HasInternet)
                    {
                        UserDialogs.Instance.Loading().Hide();
                        UserDialogs.Instance.Alert("Internet ist noch nicht verfügbar", "Wait a moment, app in Background");
                        return;
                    }
                    Handler.Current.GetEventById(id, delegate (Event ev)
                    {
                        UserDialogs.Instance.Loading().Hide();
                        // A null result leaves this list page in place with the HUD hidden.
                        if (ev != null) {
                            Handler.Current.Event = ev;
                            Navigation.PushAsync((Nav.Get(typeof(UserHomeMenu))));
                        }

                    }, delegate (Exception exc)
                    {
                        UserDialogs.Instance.Loading().Hide();

                    });
                });

                UserDialogs.Instance.Loading("Event wird geladen...");
            }
        }
    }
}
