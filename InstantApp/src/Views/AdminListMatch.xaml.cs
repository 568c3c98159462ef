/*
 * Admin page showing theList2 with the name of the tournament held in the shared Handler.Current
 * as header subheading. Picking a tournament in a modal page replaces that shared tournament, then
 * updates the subheading and reloads the list. Both are refreshed again each time the page
 * appears.
 */
using System;
using InstantApp.Views.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using static InstantClientLogic.Model.Handler;

namespace InstantApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdminListMatch : iLBasePage
    {
        public AdminListMatch()
        {
            InitializeComponent();
            Init();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            theList2.FilterOnGroup(null);    // reload list
            // Run again so the subheading follows any change to the shared tournament made while
            // this page was hidden.
            Init();
        }

        void Init()
        {
            // With no tournament set, the subheading becomes null instead of throwing.
            HeaderTile.SubHeading = InstantClientLogic.Model.Handler.Current.Tournament?.Name;
        }

        async public override void OnBack(object sender, EventArgs e)
        {
            await this.Navigation.PopAsync();
        }

        async void OnSelectGroup(object sender, EventArgs e)
        {
            var page = new SelectTournmentPage(false);

            // OnGroupSelected runs when the picker raises OnOkDelegate.
            page.OnOkDelegate += OnGroupSelected;
            await Navigation.PushModalAsync(page);
        }

        public async void OnGroupSelected(object sender, EventArgs tourArgs)
        {
            // The cast throws InvalidCastException unless the picker passes TournmentEventArgs.
            InstantClientLogic.Model.Handler.Current.Tournament = ((SelectTournmentPage.TournmentEventArgs)tourArgs).theSelectedTournament;
            HeaderTile.SubHeading = InstantClientLogic.Model.Handler.Current.Tournament?.Name;
            theList2.FilterOnGroup(null);    // reload list
        }

        async void OnOverview(object sender, EventArgs e)
        {
            await this.Navigation.PushAsync(new AdminMatchOverview(), true);
        }
    }
}
