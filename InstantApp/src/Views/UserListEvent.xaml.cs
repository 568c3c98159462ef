/*
 * Lists events for the user to pick from, sorted into Recent, Active, Coming and Completed
 * sections and filtered by the search box text, then opens the chosen event. OnAppearing clears
 * the search text and awaits LoadData. LoadData fetches events through Handler.Current, then calls
 * FilterBindingList with an empty string to rebuild the grouped source. Each real edit of the
 * search text either reruns the filter or, for text starting with "il-", treats it as an event id
 * and tries to open it once it is 10 characters long. A successful open, by tap or by id, records
 * the event with RecentHandler and pops the page, leaving it in Handler.Current.Event.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using InstantClientLogic;
using InstantClientLogic.Model;
using InstantClientLogic.Helpers;
using System.Linq;
using System.Threading.Tasks;
using InstantApp.Views.Controls;
using InstantApp.Views.Converter;


namespace InstantApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListEvent : iLBasePage
    {

        /// <summary>
        /// When true, OnAppearing hides the back image; otherwise it shows it.
        /// </summary>
        public bool FirstView;
        /// <summary>
        /// Replaced on each filter run and assigned to the list's ItemsSource.
        /// </summary>
        ObservableCollection<Group> bindingList = new ObservableCollection<Group>();

        public ListEvent()
        {

            InitializeComponent();

            // FirstView has no initializer, so it is still false here and this line leaves imgBack
            // unchanged; OnAppearing applies the value set after construction.
            imgBack.IsVisible &= !FirstView;

            searchBox.TextColor = Color.LightGray;

        }

        #region Methods

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Clearing the text raises TextChanged, which refilters before the fresh load below.
            if (!string.IsNullOrEmpty(searchBox.Text))
            {
                searchBox.Text = "";
            }

            // Must finish before the back image update, since LoadData also stops the spinner that
            // covers the loading.
            await LoadData();

            if (FirstView)
            {
                imgBack.IsVisible = false;
            }
            else
            {
                imgBack.IsVisible = true;
            }

        }
        /// <summary>
        /// Hands the base page the control it uses to show notifications.
        /// </summary>
        protected override NotificationView GetNotificationView()
        {
            return NotificationControl;

        }


        async Task LoadData()
        {
            await Handler.Current.LoadEvents();

            // An empty search string matches every name, because IndexOf returns 0 for an empty
            // value.
            FilterBindingList("");

            ActivitySpinner.IsRunning = false;
            ActivitySpinner.IsVisible = false;
        }

        private void FilterBindingList(string searchString)
        {
            // A new collection is built each time and swapped in at the end, not edited in place.
            bindingList = new ObservableCollection<Group>();
            var matchingEvents = Handler.Current.EventsShort.FindAll(x => x.Name.IndexOf(searchString, StringComparison.OrdinalIgnoreCase) >= 0);

            // Recent events are filtered by name the same way, may repeat in the sections below,
            // and come first in the list.
            var recentEvents = RecentHandler.GetEvents();
            var recent = new Group { Heading = ResX.Get("Recent") };

            foreach (var evnt in recentEvents)
            {
                if (evnt.Name.IndexOf(searchString, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    recent.Add(evnt);
                }
            }

            // Empty sections are left out so no heading shows without rows.
            if (recent.Any())
            {
                bindingList.Add(recent);
            }

            // active events
            var active = new Group { Heading = ResX.Get("Active") };

            // Active means started before now and not yet ended, with the most recent start first.
            foreach (var evnt in matchingEvents.FindAll(e => e.StartDate < DateTime.Now && e.EndDate > DateTime.Now).OrderByDescending(e => e.StartDate).ToList())
            {
                active.Add(evnt);
            }

            if (active.Any())
            {
                bindingList.Add(active);
            }

            // comming events
            var comming = new Group { Heading = ResX.Get("Comming") };

            // Upcoming events are ordered soonest first.
            foreach (var evnt in matchingEvents.FindAll(e => e.StartDate > DateTime.Now).OrderBy(e => e.StartDate).ToList())
            {
                comming.Add(evnt);
            }

            if (comming.Any())
            {
                bindingList.Add(comming);
            }

            // completed events
            var completed = new Group { Heading = ResX.Get("Completed") };

            // Finished events are ordered by start date, latest first.
            foreach (var evnt in matchingEvents.FindAll(e => e.EndDate < DateTime.Now).OrderByDescending(e => e.StartDate).ToList())
            {
                completed.Add(evnt);
            }

            if (completed.Any())
            {
                bindingList.Add(completed);
            }

            listEvents.ItemsSource = bindingList;
        }


        #endregion



        #region Events&Commands

        public override async void OnBack(object sender, EventArgs e)
        {
            
            await Navigation.PopAsync();
        }

        async void OnCreate(object sender, EventArgs e)
        {

            await Navigation.PushAsync(Nav.Get(typeof(AdminEditEvent)), true);

        }

        async void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Clearing the selection removes the highlight and lets the same row fire again on the
            // next tap.
            listEvents.SelectedItem = null;

            if (e.Item == null)
                return;

            var item = (iLEventShort)e.Item;
            // Admin unlock is reset whenever another event is opened.
            PINHandler.IsAdminUnlocked = false;
            await Handler.Current.GetEventAsync(item._id, item.ServiceURL, "app");


            // A null event after the load is treated as a failed open, and the page stays.
            if (Handler.Current.Event == null)
            {
                await DisplayAlert(ResX.Get("WarningTitle"), ResX.Get("CouldNotOpenWrn"), ResX.Get("Ok"));
                return;
            }

            RecentHandler.AddEvent(Handler.Current.Event);
            await Navigation.PopAsync();
        }

        async void OnSearch(object sender, EventArgs e)
        {
        }


        void Handle_Focused(object sender, FocusEventArgs e)
        {
            searchBox.TextColor = Color.Black;
        }



        void TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {

                // Comparing formatted values stops the loop where IdInput rewrites the box and
                // raises this handler again. OldTextValue is null on the first change.
                if (e.OldTextValue != null && FormatInputString(e.NewTextValue) == FormatInputString(e.OldTextValue))
                {
                    return;

                }
                var newString = e.NewTextValue;
                // ToLower makes the prefix check case-insensitive, so "IL-" also counts.
                if (newString.ToLower().StartsWith("il-", StringComparison.Ordinal)) //IdInput
                {
                    IdInput(newString);

                }

                else // not an id input
                {
                    FilterBindingList(searchBox.Text);

                }
            }
            catch (Exception)
            {
                // On any error the plain ungrouped event list is shown.
                listEvents.ItemsSource = Handler.Current.EventsShort;
            }
        }

        string FormatInputString(string inputString)
        {
            inputString = inputString.Trim();

            if (inputString.Length < 2)
            {

                return inputString;
            }
            // Example: " IL-ABC " trims to "IL-ABC" and becomes "i" + "L" + "-abc" = "iL-abc".
            return inputString.Substring(0, 1).ToLower() + inputString.Substring(1, 1).ToUpper() + inputString.Substring(2).ToLower();
        }

        void IdInput(string inputString)   //Open Event using id
        {
            //correct input
            inputString = FormatInputString(inputString);
            // This re-raises TextChanged, which returns early because the formatted text is
            // unchanged.
            searchBox.Text = inputString;

            //colour
            if (inputString.Length < 10)
            {
                // Under 10 characters the id is still being typed.
                searchBox.TextColor = Color.Black;
                return;
            }
            else if (inputString.Length > 10)
            {
                // Over 10 characters cannot be an id, so the text turns red.
                searchBox.TextColor = Color.Red;
                return;
            }
            else if (inputString.Length == 10)
            {
                searchBox.TextColor = Color.Black;
                // Loads synchronously from the configured data API path. On success the event is
                // recorded, the box is cleared and the page pop is started without awaiting.
                Handler.Current.GetEvent(inputString, Configuration.DataApiPath.ToString());
                if (Handler.Current.Event != null)
                {
                    RecentHandler.AddEvent(Handler.Current.Event);
                    searchBox.Text = "";
                    Navigation.PopAsync();
                }
                else searchBox.TextColor = Color.Red;
            }
        }
        #endregion

        #region Inner member Group
        /// <summary>
        /// List Events grouped based on active, comming and completed
        /// </summary>
        public class Group : ObservableCollection<iLEventShort>
        {
            /// <summary>
            /// Section title shown above the group's events.
            /// </summary>
            public string Heading { get; set; }
        }
        #endregion
    }
}
