/*
 * Lists the current event's matches for monitoring, in a fast or full mode shown in the title and
 * on the toggle. Every appearance and every mode switch clears SortDone and rebuilds the list.
 * TryList sorts Event.Matches by StartTime, except in fast mode with more than 100 matches.
 * RefreshList then binds a new LocationList built for the current mode. Tapping an item opens
 * AdminMatchDetails, and the list refreshes when that page signals Done.
 */
using System;
using InstantClientLogic.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;

namespace InstantApp.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AdminMatchOverview : ContentPage
	{
        /// <summary>
        /// Stops repeated sorting within one refresh cycle; cleared on appearance and on mode
        /// switch.
        /// </summary>
        protected bool SortDone = false;
        /// <summary>
        /// Chooses the LocationList mode and whether large match lists are sorted; defaults to
        /// fast.
        /// </summary>
        protected bool FastMode = true;


		public AdminMatchOverview ()
		{
			InitializeComponent ();
            Appearing += (object sender, EventArgs e) => {
                if (UserDialogs.Instance.IsHudShowing) UserDialogs.Instance.Loading().Hide();
                SortDone = false;
                this.Title = $"GÄ überwachen - { this.FastMode}";
                RefreshList();
            };

		}

        /// <summary>
        /// this() runs first, so the Appearing handler is already attached when FastMode is
        /// overwritten.
        /// </summary>
        public AdminMatchOverview (bool fastMode) : this()
        {
            FastMode = fastMode;
        }
       
        protected void TryList()
        {
            if (SortDone) return;
            if (Handler.Current.Event == null || Handler.Current.Event.Matches == null) return;
            // Example: in fast mode with 150 matches, nothing is sorted and no HUD is shown, and
            // the list is bound in its current order.
            if (this.FastMode && Handler.Current.Event.Matches.Count > 100) return;
            // This HUD is hidden at the end of RefreshList.
            UserDialogs.Instance.Loading("Sorting ...", null, null, true, MaskType.Black);
            
            SortDone = true;
            // Sorts the event's shared Matches list in place, ascending by StartTime, so other
            // pages see the new order too.
            Handler.Current.Event.Matches.Sort((a, b) => a.StartTime.CompareTo(b.StartTime));
        }

        private async void OnSelect(object sender, ItemTappedEventArgs e)
        {
            // Taken with as, so an item that is not a GameList passes null to AdminMatchDetails.
            var model = e.Item as GameList;
            var page = new AdminMatchDetails(model);
            page.Done += delegate () { RefreshList(); };
            await Navigation.PushAsync(page);
        }

        protected void RefreshList()
        {
            
            TryList();
            LocationList data = new LocationList(this.FastMode);
            // Clearing the source first makes the ListView drop its old items before the new
            // LocationList is bound.
            list1.ItemsSource = null;
            list1.ItemsSource = data;
            toggleFastMode.IsToggled = this.FastMode;
            UserDialogs.Instance.Loading().Hide();
        }

        private void OnPlayerlist(object sender, EventArgs e)
        {
            SortDone = false;
            // Flips the mode and rebuilds; SortDone is cleared so the new mode may sort.
            this.FastMode = !this.FastMode;
            this.Title = $"GÄ überwachen - { this.FastMode}";
            RefreshList();
        }
    }
}
