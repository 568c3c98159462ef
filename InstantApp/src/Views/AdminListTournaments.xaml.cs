/*
 * Shows the current event's tournaments to an admin. Tapping one stores it as the current
 * tournament before opening its editor. A new tournament can only be created while the event is in
 * planning status.
 */
using InstantApp.Views.Controls;
using InstantApp.Views.Converter;
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using InstantClientLogic;
using InstantClientLogic.Model;

namespace InstantApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdminListTournaments : iLBasePage
    {
        public AdminListTournaments()
        {
            InitializeComponent();

            // Binding the list itself to the event lets the XAML bindings on theList resolve
            // against the event.
            theList.BindingContext = Handler.Current.Event;
            theList.ItemsSource = Handler.Current.Event.Tournaments;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Re-reads the tournaments each time the page appears, including after returning from
            // the editor.
            theList.ItemsSource = Handler.Current.Event.Tournaments;
        }

        public override async void OnBack(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        private async void OnCreate(object sender, EventArgs e)
        {
            if (Handler.Current.Event.IsStatusPlan)
            {
                await Navigation.PushAsync(new AdminEditTournament(), true);
            }
            else
            {
                await DisplayAlert(ResX.Get("Attention"), ResX.Get("WarningEventIsLive"), ResX.Get("Ok"));
            }
        }

        private async void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Clearing the selection leaves no row highlighted and lets the same row be tapped
            // again.
            theList.SelectedItem = null;

            if (e.Item == null)
                return;

            var t = (iLTournament)e.Item;

            // Stores the tapped tournament on the shared handler before navigating.
            Handler.Current.Tournament = t;

            await Navigation.PushAsync(new AdminEditTournament(t._id), true);
        }

    }
}
