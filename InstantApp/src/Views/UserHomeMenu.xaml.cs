/*
 * Master-detail home page for a selected event. The detail is a NavigationPage rooted at
 * UserHome2, and the master holds menu stacks whose visibility tracks PINHandler's reporting and
 * admin unlock state. SetLockedStatus runs on each appearance and after the admin,
 * reporting-unlock and reporting-lock actions. It also shows the current event id, so
 * Handler.Current.Event must be set before the page appears. Every menu handler first closes the
 * menu by setting IsPresented to false.
 */
using System;
using InstantClientLogic.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;

namespace InstantApp.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class UserHomeMenu : MasterDetailPage
	{
		public UserHomeMenu ()
		{
			InitializeComponent();
            // UserHome2 receives this page as a constructor argument and is wrapped in its own
            // NavigationPage as the detail.
            var np = new NavigationPage(new UserHome2(this) { });

            

            Detail = np;
            // Starts with the menu closed.
            IsPresented = false;

            
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            SetLockedStatus();
        }
        protected void SetLockedStatus()
        {
            
            // Locked and unlocked stacks are driven by opposite values, so exactly one of each
            // pair is visible.
            stackLocked.IsVisible = !InstantClientLogic.Helpers.PINHandler.IsReportingUnlocked;
            stackUnlocked.IsVisible = InstantClientLogic.Helpers.PINHandler.IsReportingUnlocked;

            stackAdminLocked.IsVisible = !InstantClientLogic.Helpers.PINHandler.IsAdminUnlocked;
            stackAdminUnlocked.IsVisible = InstantClientLogic.Helpers.PINHandler.IsAdminUnlocked;


            // Throws a NullReferenceException if no event is selected when the page appears or an
            // action refreshes it.
            lblEventId.Text = "Id: " + Handler.Current.Event._id;

        }
        private async void OnChangeEvent(object sender, EventArgs e)
        {
            IsPresented = false;
            ListEvent lEv = Nav.Get(typeof(ListEvent)) as ListEvent;
            // Clearing FirstView skips ListEvent's login redirect for the instance returned here.
            lEv.FirstView = false;
            await Navigation.PushAsync(Nav.Get(typeof(ListEvent)));
        }
        private async void OnCreate(object sender, EventArgs e)
        {
            IsPresented = false;
            await Navigation.PushAsync(new AdminEditEvent());
        }
        private async void OnStats(object sender, EventArgs e)
        {
            IsPresented = false;
            await Navigation.PushAsync(new Stats());
        }
        private async void OnShare(object sender, EventArgs e)
        {
            IsPresented = false;
			var message = new Xamarin.Essentials.ShareTextRequest();
			message.Text = Converter.ResX.Format("FollowHelp", Handler.Current.Event.Name, Handler.Current.Event._id);
			message.Title = Handler.Current.Event.Name;
			await Xamarin.Essentials.Share.RequestAsync(message);

        }
        private async void OnAdmin(object sender, EventArgs e)
        {
            IsPresented = false;
            await Navigation.PushAsync(Nav.Get(typeof(AdminHomeMenu)));
            // Runs once the push completes, while the admin page is showing. Changes made there
            // are picked up by OnAppearing on return.
            SetLockedStatus();

        }
        private async void OnReportingUnlock(object sender, EventArgs e)
        {
            IsPresented = false;
            await Navigation.PushAsync(Nav.Get(typeof(ResultLogin)));
            // As with OnAdmin, the unlock done on ResultLogin is reflected when this page appears
            // again.
            SetLockedStatus();
        }

        private async void OnReportingLock(object sender, EventArgs e)
        {
            IsPresented = false;
            // Storing "" locks both reporting and admin, because both checks compare this one
            // stored PIN and reject an empty value.
            InstantClientLogic.Helpers.PINHandler.StoreReportingPIN("");
            SetLockedStatus();
        }

        private async void OnDevInfo(object sender, EventArgs e)
        {
            IsPresented = false;
            await Navigation.PushAsync(new DevInfo());
        }

        private async void OnMatchOverview(object sender, EventArgs e)
        {
            IsPresented = false;
            await Navigation.PushAsync(Nav.Get(typeof(AdminMatchOverview)));
        }
        private async void OnCloseMenu(object sender, EventArgs e)
        {
            IsPresented = false;
        }
    }
}
