/*
 * Creates or edits a team in the current event through a form page. A null or empty team id
 * selects create mode, which builds a new team tied to the current event and to the current
 * tournament's id (null when there is none); otherwise the existing team is looked up by id. The
 * page is its own binding context, so the XAML binds through viewModel. Create and Save check the
 * name before passing the team to Handler.Current, and delete asks for confirmation first.
 */
using System;
using System.Threading.Tasks;
using InstantApp.Views.Controls;
using InstantApp.Views.Converter;
using InstantClientLogic.Helpers;
using InstantClientLogic.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace InstantApp.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdminEditTeam : EditView {
        public iLTeam viewModel { get; set; }

        /// <summary>
        /// The parameterless form passes null, which puts the page in create mode.
        /// </summary>
        public AdminEditTeam() : this(null) {
        }

        public AdminEditTeam(string teamId) {
            InitializeComponent();

            // This must be set before HandleMode, which branches on it.
            HeaderTile.IsCreateMode = string.IsNullOrEmpty(teamId);

            HandleMode(teamId);

            BindingContext = this;

            InitDataChangeTracking(stackRoot);
        }

        protected override void OnAppearing() {
            base.OnAppearing();
            txtName.Focus();
        }

        private void HandleMode(string teamId) {
            if(HeaderTile.IsCreateMode) {
                viewModel = new iLTeam {_parent = Handler.Current.Event, _TournamentId = Handler.Current.Tournament?._id};
            } else {
                viewModel = Handler.Current.Event.GetTeamWithId(teamId);
            }
        }

        protected override void SetVisibility() {
            HeaderTile.IsModified = IsDataModfied;
            Delete.IsVisible = !HeaderTile.IsCreateMode;
            // The advanced button shows only when an existing team is being edited and the
            // advanced section is still hidden.
            btnAdvanced.IsVisible = !HeaderTile.IsCreateMode && !Advanced.IsVisible;
        }

        private bool IsValid() {
            var isValid = true;
            if(string.IsNullOrEmpty(txtName.ValueText)) {
                txtName.IsError = true;
                isValid = false;
            } else
                txtName.IsError = false;
            return isValid;
        }

        private async void OnDelete(object sender, EventArgs e) {
            var title = ResX.Get("Attention");
            var message = ResX.Get("DoDelete");
            var ok = ResX.Get("Ok");
            var cancel = ResX.Get("Cancel");
            var result = await DisplayAlert(title, message, ok, cancel);
            if(!result) {
                return;
            }
            // A failure in either the delete or the navigation shows a warning and leaves the page
            // open.
            try {
                await Handler.Current.DeleteTeam(viewModel);
                await Navigation.PopAsync(true);
            } catch(Exception) {
                NotificationCenter.ShowMessage(ResX.Get("WarningTitle"), ResX.Get("DeleteFailedWrn"));
            }
        }

        public override async Task<bool> Create() {
            // Invalid input returns false without contacting Handler.Current.
            if(IsValid()) {
                await Handler.Current.CreateTeam(viewModel);
                return true;
            } else
                return false;
        }

        public override async Task<bool> Save() {
            if(IsValid()) {
                await Handler.Current.UpdateTeam(viewModel);
                return true;
            } else
                return false;
        }

        private async void OnCompleted(object sender, EventArgs e) {
            await HeaderTile.OnCompleted(sender, e);
        }

        private void OnAdvancedClicked(object sender, EventArgs e) {
            // The section only ever opens here, because nothing in this page hides it again.
            btnAdvanced.IsVisible = false;
            Advanced.IsVisible = true;
        }

        protected override NotificationView GetNotificationView() {
            return NotificationControl;
        }
    }
}
