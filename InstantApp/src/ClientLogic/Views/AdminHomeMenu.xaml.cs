/*
 * Admin landing page with no back button. Each time it appears, it shows the locked or unlocked
 * stack according to PINHandler.IsAdminUnlocked and, when unlocked, the current event's id. Its
 * handlers push the edit, statistics, match-overview and update-task pages, regenerate the event's
 * access code, or share a follow text built from the "FollowHelp" resource.
 */
using System;
using InstantClientLogic.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using InstantClientLogic.Global;

namespace InstantApp.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AdminHomeMenu : ContentPage
	{
		public AdminHomeMenu ()
		{
			InitializeComponent ();
            // Without a back button, the page can only be left through its own actions.
            NavigationPage.SetHasBackButton(this, false);
            
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Re-evaluated on each appearance, so unlocking on a pushed page takes effect on
            // return.
            SetLockedStatus();
        }
        protected void SetLockedStatus()
        {
            bool isLocked = (!InstantClientLogic.Helpers.PINHandler.IsAdminUnlocked);
            stackUnlocked.IsVisible = !isLocked;
            stackLocked.IsVisible = isLocked;
            if(!isLocked)
            {

                // Only shown when unlocked; the id is the value shared by OnShare.
                lblEventId.Text = "Id: " + Handler.Current.Event._id;
            }
        }
        private async void OnEditEvent(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new AdminEditEvent());
        }
        private async void OnStats(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new Stats());
        }
        private async void OnMatchOverview(object sender, EventArgs e)
        {
            await Navigation.PushAsync(Nav.Get(typeof(AdminMatchOverview)));
        }
        private async void OnTeamSetup(object sender, EventArgs e)
        {
            PromptResult result = await UserDialogs.Instance.PromptAsync("Zugangscode regeneriert den Eventzugang - Team muss dann neue Zugangsdaten nutzen. Lasse den Zugangscode leer um beim bisherigen Team zu bleiben", InstantClientLogic.Global.Settings.Current.GetText(InstantClientLogic.Global.Text.PromptAdminCode));
            // Cancel gives null and aborts. OK with an empty entry gives "" and still proceeds,
            // setting an empty AccessCode.
            string code = result.Ok ? result.Text : null;
            if (code == null) return;
            Handler.Current.Event.AccessCode = code;
            // AccessKey is passed through WithoutDangerousCharacters before UpdateAndSave stores
            // the event.
            Handler.Current.Event.AccessKey = InstantClientLogic.Security.Tools.WithoutDangerousCharacters(Handler.Current.Event.AccessKey);
            // Called without callbacks, so the outcome of the save is not shown on this page.
            Handler.Current.Event.UpdateAndSave();
        }
        private async void OnShare(object sender, EventArgs e)
        {
            var message = new Xamarin.Essentials.ShareTextRequest();
            // The "FollowHelp" resource is formatted with the event name and id.
            message.Text = Converter.ResX.Format("FollowHelp", Handler.Current.Event.Name, Handler.Current.Event._id);
            message.Title = Handler.Current.Event.Name;
            await Xamarin.Essentials.Share.RequestAsync(message);

        }
        private async void OnSubScribe(object sender, EventArgs e)
        {
            // Subscribe and unsubscribe both open the same update-task list page.
            await Navigation.PushAsync(Nav.Get(typeof(AdminUpdateTaskList)));
        }
        private async void OnUnsubScribe(object sender, EventArgs e)
        {
            await Navigation.PushAsync(Nav.Get(typeof(AdminUpdateTaskList)));
        }
      
    }
}
