/*
 * Base page that turns a page's notification view on while the page is visible and off when it is
 * hidden, shows messages through NotificationCenter, and runs service calls that retry until they
 * succeed. Derived pages override GetNotificationView to supply their view, and CallService runs a
 * continuation only after its service call has completed.
 */
using InstantClientLogic.Helpers;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace InstantApp.Views.Controls
{
    public class iLBasePage : ContentPage
    {
        public void InitializeBasePage()
        {
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            this.Notifications(true);
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            this.Notifications(false);
        }

        /// <summary>
        /// When GetNotificationView returns null, nothing is activated, which is what the base
        /// version gives.
        /// </summary>
        protected virtual void Notifications(bool active)
        {
            var notificationView = this.GetNotificationView();
            notificationView?.Activate(active);
        }

        /// <summary>
        /// Override this to return the page's NotificationView so that OnAppearing and
        /// OnDisappearing can toggle it.
        /// </summary>
        protected virtual NotificationView GetNotificationView()
        {
            return null;
        }

        /// <summary>
        /// Display a message
        /// </summary>
        public static void ShowMessage(String Title, String Message)
        {
            ShowMessage(Title, Message, NotificationCenter.Info.Type.INFO);
        }

        public static void ShowMessage(String Title, String Message, NotificationCenter.Info.Type Level)
        {
            NotificationCenter.ShowMessage(Title, Message, Level);
        }

        /// <summary>
        /// The loop ends only when serviceToCall completes without throwing, so contineWith never
        /// runs after a failure until a later attempt succeeds.
        /// </summary>
        protected async void CallService(Func<Task> serviceToCall, Action contineWith, ActivityIndicator spinner = null)
        {
            bool connected = false;
            while (!connected)
            {
                if (spinner != null)
                    spinner.IsVisible = true;
                try
                {
                    await serviceToCall();
                    connected = true;
                }
                catch (Exception e)
                {
                    // A timeout gets the no-connection warning, and any other exception has its
                    // message appended to the read-error text.
                    if (e is TimeoutException)
                        NotificationCenter.ShowMessage(Converter.ResX.Get("NoInternetConnectionTitle"), Converter.ResX.Get("NoInternetConnectionWrn"), NotificationCenter.Info.Type.WARNING);
                    else
                        NotificationCenter.ShowMessage(Converter.ResX.Get("ErrorTitle"), Converter.ResX.Get("CouldNotReadDataWrn") + e.Message, NotificationCenter.Info.Type.WARNING);

                    if (spinner != null)
                        spinner.IsVisible = false;
                    // Each failure waits 20 s with the spinner hidden, then 5 s with it shown and
                    // a connecting note, so attempts are about 25 s apart.
                    await Task.Delay(20000);
                    if (spinner != null)
                        spinner.IsVisible = true;
                    NotificationCenter.ShowMessage("", Converter.ResX.Get("ConnectingTitle"), NotificationCenter.Info.Type.INFO);
                    await Task.Delay(5000);
                }
            }
            Device.BeginInvokeOnMainThread(contineWith);
        }

        public virtual async void OnBack(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }
    }  
}
