/*
 * Shows a startup message from the server, or otherwise moves the user on to the event screens. On
 * appearing, the page collects device and user details into a StartupInfo and sends it through
 * StartupInfoServices. If a message comes back, its title and body are shown, and the OK button
 * appears only for a non-blocking message; otherwise the current event starts loading on a
 * background task. Tapping OK hides the message, shows the spinner and starts the same load, and
 * DoneLoadingEvent picks the next page from whether an event is set.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Linq;
using System.Threading.Tasks;
using InstantApp.Views.Controls;
using InstantClientLogic.Services;
using InstantClientLogic.Model;
using InstantClientLogic.Helpers;
using InstantClientLogic;

namespace InstantApp.Views
{
    /// <summary>
    /// Display a general message to the user.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Welcome : iLBasePage
    {
        /// <summary>
        /// Standard constructor.
        /// </summary>
        public Welcome()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Check for and zhow any startup message.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();

            // Each appearance sends a new random id along with the admin email, reporter name,
            // culture, local time and the stored event value.
            var si = new StartupInfo
            {
                _id = Guid.NewGuid().ToString(),
                Admin = PINHandler.LoadAdminEmail(),
                Reporter = PINHandler.LoadReportingName(),
                Culture = System.Globalization.CultureInfo.CurrentCulture.ToString(),
                LocalTime = DateTime.Now,
                Event = LocalPersistance.Intance.Get(Handler.EVENT_KEY)
            };

            try
            {
                // Reading platform or version info can throw, so the failure is caught and Version
                // becomes "ERROR" instead of stopping the startup call.
                si.Version = Xamarin.Essentials.DeviceInfo.Platform.ToString() + " " + Xamarin.Essentials.DeviceInfo.VersionString + ";" + Xamarin.Essentials.VersionTracking.CurrentVersion + " (" + Xamarin.Essentials.VersionTracking.CurrentBuild + ")";
            }
            catch (Exception)
            {
                si.Version = "ERROR";
            }
            try
            {
                var startup = await StartupInfoServices.StartupInfo(si);
                if (startup != null)
                {
                    this.lblTitle.Text = startup.Title;
                    this.lblBody.Text = startup.Body;
                    // The check ignores case, so "False" or "FALSE" shows OK; any value without
                    // "false" keeps the button hidden and the user cannot continue past the
                    // message.
                    this.btnOK.IsVisible = startup.Blocking.ToLower().Contains("false");
                    // Returning here skips event loading, which then starts only from the OK
                    // button.
                    return;
                }
                await Task.Run(new Action(LoadEventOnAppearing));
            }
            catch (Exception logicException)
            {
                // A failure of the startup call or of starting the load replaces the page with a
                // connectivity error, and OK lets the user go on to load the event anyway.
                ActivitySpinner.IsVisible = false;
                this.lblTitle.Text = "Error";
                this.lblTitle.IsVisible = true;
                this.lblBody.Text = "Cannot reach the instanLIGA data servers.  Are you connected to the internet? (" + logicException.Message + ")";
                this.lblBody.IsVisible = true;
                this.btnOK.IsVisible = true;
                return;
            }
        }

        protected override NotificationView GetNotificationView()
        {
            return NotificationControl;
        }

        private void Handle_Clicked(object sender, EventArgs e)
        {
            ActivitySpinner.IsVisible = true;
            this.lblTitle.IsVisible = false;
            this.lblBody.IsVisible = false;
            this.btnOK.IsVisible = false;
            Task.Run(new Action(LoadEventOnOk));
        }

        private void DoneLoadingEvent()
        {
            if (Handler.Current.Event == null)
            {
                // With no event set, ListEvent is pushed and marked as the first view, and a new
                // UserHomeMenu is inserted beneath it so going back reaches the home menu.
                Navigation.PushAsync(Nav.Get(typeof(ListEvent)), false);
                ((ListEvent)Nav.Get(typeof(ListEvent))).FirstView = true;
                Navigation.InsertPageBefore(new UserHomeMenu(),Nav.Get(typeof(ListEvent)));
            }
            else
            {
                Navigation.PushAsync(Nav.Get(typeof(UserHomeMenu)), false);
            }
        }
        private void LoadEventOnAppearing()
        {
            // The appearing path and the OK path make this same call, passing DoneLoadingEvent as
            // the follow-up and the spinner.
            CallService(Handler.Current.LoadEvent,DoneLoadingEvent, ActivitySpinner);
        }

        private void LoadEventOnOk()
        {
            CallService(Handler.Current.LoadEvent, DoneLoadingEvent, ActivitySpinner);
        }

    }
}
