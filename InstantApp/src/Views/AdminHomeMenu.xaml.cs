/*
 * Admin drawer page that shows the admin home page as its detail and handles the menu's actions.
 * Each handler first closes the drawer and then navigates: it pops back, opens the event editor,
 * logs out, shares the current event, or opens the event list. On each appearance, if admin is not
 * unlocked, the page pushes a login page and sets LoginFailed. If the page reappears with that
 * flag still set, it pops itself.
 */
using System;
using InstantClientLogic.Helpers;
using InstantClientLogic.Model;
using InstantApp.Views.Converter;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace InstantApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdminHomeMenu : MasterDetailPage
    {
        /// <summary>
        /// Public so other code can reset it; it is read only in OnAppearing.
        /// </summary>
        public bool LoginFailed = false;

        public AdminHomeMenu()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);

            // AdminHome gets this menu instance, so it can act on the drawer.
            Detail = new NavigationPage(new AdminHome(this));
            this.IsPresented = false;
        }

        private async void OnViewEvent(object sender, EventArgs e)
        {
            IsPresented = false;
            await Navigation.PopAsync(true);
        }

        private async void OnCreate(object sender, EventArgs e)
        {
            IsPresented = false;
            await Navigation.PushAsync(new AdminEditEvent(), true);
        }

        private async void OnAdmninLogOut(object sender, EventArgs e)
        {
            IsPresented = false;
            // Clears both the stored PIN and the in-memory unlock flag, so the next visit asks for
            // login again.
            PINHandler.StoreAdminPIN("");
            PINHandler.IsAdminUnlocked = false;

            await Navigation.PopAsync();
        }

        private async void OnShare(object sender, EventArgs e)
        {
            IsPresented = false;
            var msg = new ShareTextRequest
            {
                Text = ResX.Format("FollowHelp", Handler.Current.Event.Name, Handler.Current.Event._id),
                Title = Handler.Current.Event.Name
            };
            await Share.RequestAsync(msg);
        }

        private async void OnChangeEvent(object sender, EventArgs e)
        {
            IsPresented = false;

            ((ListEvent)Nav.Get(typeof(ListEvent))).FirstView = false;

            await Navigation.PushAsync(Nav.Get(typeof(ListEvent)), true);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (LoginFailed)
            {
                // Reset before popping so a later visit runs the unlock check again.
                LoginFailed = false;
                await Navigation.PopAsync(true);
                return;
            }

            if (!PINHandler.IsAdminUnlocked)
            {
                LoginFailed = true;
                await Navigation.PushAsync(new AdminLogin(), true);
            }

        }
    }
}
