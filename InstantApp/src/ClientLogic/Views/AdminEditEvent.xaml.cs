/*
 * Page for editing the current event, gated by the admin password. Each time it appears, it hides
 * any loading HUD and runs SetLockedStatus. If the stored PIN does not unlock admin, the user is
 * prompted: a correct entry is stored through PINHandler and reveals the unlocked stack, while
 * cancel or a wrong entry leaves the page. OnSave sends the bound Event through UpdateAndSave and
 * reports the result on the tapped ButtonWithHud.
 */
using System;
using InstantClientLogic.Model;
using InstantClientLogic.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using InstantApp.Helpers;

namespace InstantApp.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AdminEditEvent : ContentPage
	{
		public AdminEditEvent ()
		{
			InitializeComponent ();
            // Runs on every appearance, so returning to this page re-checks admin access.
            this.Appearing += delegate {
                
                UserDialogs.Instance.Loading().Hide();
                SetLockedStatus();
            };
		}
        protected void SetLockedStatus()
        {
            
            if (!PINHandler.IsAdminUnlocked)
            {
                UserDialogs.Instance.Prompt(new PromptConfig()
                {
                    Title = "Admin Password",
                    OnTextChanged = (obj) => { obj.IsValid = true; },
                    OnAction = (result) =>
                    {
                        if (result.Ok)
                        {
                            // The comparison ignores case; for example, "Admin" matches an
                            // AdminPin of "ADMIN". The entered text is then stored exactly as
                            // typed.
                            if((result.Text ?? "").ToLower() != Handler.Current.Event.AdminPin.ToLower())
                            {
                                // The page is popped only after the error alert is dismissed. The
                                // continuation may run off the UI thread, so the pop is sent back
                                // with BeginInvokeOnMainThread.
                                UserDialogs.Instance.AlertAsync("Falsches Passwort", "ERROR").ContinueWith(delegate {
                                    Device.BeginInvokeOnMainThread(delegate {
                                        Navigation.PopAsync();
                                    });
                                });; 
                                return;
                            }
                            // Storing the password makes PINHandler's admin check pass on later
                            // visits to admin pages.
                            PINHandler.StoreReportingPIN(result.Text);
                            stackUnlocked.IsVisible = true;
                            stackLocked.IsVisible = false;

                        }
                        else
                        {
                            // Cancelling the prompt leaves the page.
                            Navigation.PopAsync();
                        }
                    }
                });
                
            }
            else
            {
                stackUnlocked.IsVisible = true;
                stackLocked.IsVisible = false;
            }
        }
        /// <summary>
        /// Null when BindingContext is not an Event.
        /// </summary>
        public Event Model { get { return BindingContext as Event; } }
        /// <summary>
        /// Starts at construction time, so a save tapped within 500 ms of creating the page is also
        /// ignored.
        /// </summary>
        DateTime lastSave = DateTime.UtcNow;
        private async void OnSave(object sender, EventArgs e)
        {
            
            // Taps less than 500 ms after the previous accepted tap are dropped. For example, a
            // double tap 200 ms apart saves only once.
            if((DateTime.UtcNow - lastSave).TotalMilliseconds < 500 ) return;
            lastSave = DateTime.UtcNow;

            // Taken with as, so a sender that is not a ButtonWithHud leaves saveButton null.
            var saveButton = sender as InstantApp.View.ButtonWithHud;
            saveButton.runAsyncAction(true, "Saving...");
            Model.UpdateAndSave(delegate(iDbElement el){ 
				saveButton.signalAsyncActionComplete(true, "Saved!"); 
			}, delegate(Exception ex) {
				saveButton.signalAsyncActionComplete(false, "Fail"); 
			});

        }
    }
}
