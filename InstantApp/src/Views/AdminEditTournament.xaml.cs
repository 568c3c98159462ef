using System;
using System.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using InstantClientLogic.Model;
using InstantClientLogic.Helpers;
using InstantApp.Views.Converter;
using InstantApp.Views.Controls;
using System.Threading.Tasks;

namespace InstantApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdminEditTournament : EditView
    {
        public iLTournament viewModel { get; set; }

        public double planningOpacity
        {
            get { return isPlanning ? 1 : 0.6d; }
        }

        public Color planningColor
        {
            get { return isPlanning ? Color.Black : Color.Green; }
        }

        /// <summary>
        /// Passing null selects create mode, so the parameterless page always opens a new
        /// tournament.
        /// </summary>
        public AdminEditTournament() : this(null)
        {
            
        }
        public AdminEditTournament(string tourId)
        {
            // Must run first, because every named control used below is created by the loaded
            // XAML.
            InitializeComponent();
            HeaderTile.IsCreateMode = string.IsNullOrEmpty(tourId);
            // The view model is loaded before BindingContext is set, so the bindings see it as
            // soon as they attach.
            HandleMode(tourId);
            BindingContext = this;
            // The null-conditional guards the case where HandleMode swallowed an exception before
            // assigning viewModel.
            lblFields.Text = viewModel?.__FieldNamesFromIds;
            if (HeaderTile.IsCreateMode)
                txtName.Focus();
            InitDataChangeTracking(stackRoot);
            // Starts with the advanced section already open, the same state OnAdvancedClicked
            // produces.
            btnAdvanced.IsVisible = false;
            Advanced.IsVisible = true;
        }

        protected override void SetVisibility()
        {
            HeaderTile.IsModified = IsDataModfied;
            // In create mode nothing is stored yet, so there is nothing to delete.
            Delete.IsVisible = !HeaderTile.IsCreateMode;
        }

        void HandleMode(string tourId)
        {
            // Any exception here, such as a tournament id that cannot be resolved, is silently
            // dropped and the page opens with whatever viewModel holds at that point.
            try
            {
                if (HeaderTile.IsCreateMode)
                {
                    CreateTournament();
                    viewModel._parent = Handler.Current.Event;
                    viewModel.StartTime = Handler.Current.Event.StartDate;
                    // With exactly one field in the event, that field is preselected so the user
                    // does not have to pick it.
                    if (Handler.Current.Event != null && Handler.Current.Event.Fields != null && Handler.Current.Event.Fields.Count == 1)
                    {
                        viewModel._FieldIds = Handler.Current.Event.Fields[0]._id;
                        txtName.Focus();                        
                    }
                }
                else
                    viewModel = Handler.Current.Event.GetTournamentWithId(tourId);
            }
            catch 
            {
            }
      }


        void CreateTournament()
        {
            // A new tournament copies the timing, type, field and scoring settings of the last
            // tournament in the event's list, so tournaments of one event can be entered quickly;
            // the name is left empty.
            if (Handler.Current.Event.Tournaments.Count > 0)
            {
                iLTournament lastTournament = Handler.Current.Event.Tournaments[Handler.Current.Event.Tournaments.Count - 1];
                viewModel = new iLTournament()
                {
                    StartTime = lastTournament.StartTime,
                    _TypeId = lastTournament._TypeId,
                    _FieldIds = lastTournament._FieldIds,
                    Match_LengthMinutes = lastTournament.Match_LengthMinutes,
                    Match_IntervalLengthMinutes = lastTournament.Match_IntervalLengthMinutes,
                    RR_PointsWin = lastTournament.RR_PointsWin,
                    RR_PointsDraw = lastTournament.RR_PointsDraw,
                    RR_NumberOfMatches = lastTournament.RR_NumberOfMatches,
                    Cup_PlayBronzeMatch = lastTournament.Cup_PlayBronzeMatch,
                    CL_PlayBFinals = lastTournament.CL_PlayBFinals,
                    CL_MaxTeamsPerGroup = lastTournament.CL_MaxTeamsPerGroup,
                    CL_AFinalsCount = lastTournament.CL_AFinalsCount
                };
            }
            else
            {
                // With no earlier tournament, every setting keeps the iLTournament defaults.
                viewModel = new iLTournament();
            }
        }

        private void OnAdvancedClicked(object sender, EventArgs e)
        {
            btnAdvanced.IsVisible = false;
            Advanced.IsVisible = true;
        }

        protected override NotificationView GetNotificationView()
        {
            return NotificationControl;
        }

        bool IsValid()
        {
            bool isValid = true;
            // The name is the only required value; the error flag is reset on each check, so a
            // corrected name clears the error mark.
            if (string.IsNullOrEmpty(txtName.ValueText))
            {
                txtName.IsError = true;
                isValid = false;
            }
            else
                txtName.IsError = false;
            return isValid;
        }

        public async override Task<bool> Create()
        {
            // When the input is invalid, false is returned and the handler is never called.
            if (IsValid())
            {
                await Handler.Current.CreateTournment(viewModel);
                return true;
            }
            return false;
        }

        private async void OnDelete(object sender, EventArgs e)
        {
            string ok = ResX.Get("Ok");
            string attention = ResX.Get("Attention");
            string questionText = ResX.Get("DoDelete");
            string cancel = ResX.Get("Cancel");
            // DisplayAlert returns true only for the accept button, so Cancel or dismissing the
            // dialog aborts without deleting.
            if (!await DisplayAlert(attention, questionText, ok, cancel))
                return;
            try
            {
                await Handler.Current.DeleteTournment(viewModel);
                // The page closes only after the delete succeeds; on failure the user stays here
                // and sees the warning.
                await Navigation.PopAsync(true);
            }
            catch (Exception)
            {
                NotificationCenter.ShowMessage(ResX.Get("WarningTitle"), ResX.Get("DeleteFailedWrn"), NotificationCenter.Info.Type.Warning);
            }
        }

        public async override Task<bool> Save()
        {
            if (IsValid())
            {
                await Handler.Current.UpdateTournment(viewModel);
                return true;
            }
            return false;
        }

        async void OnSelectField(object sender, EventArgs e)
        {
            // The current field ids are passed in so the selection page can start from the present
            // choice.
            SelectFieldPage selectPage = new SelectFieldPage(viewModel._FieldIds, true);
            // The handler is attached before the page is shown, so a confirmation cannot be
            // missed.
            selectPage.OnOkDelegate += OnFieldSelectedDelegate;
            await Navigation.PushModalAsync(selectPage);
        }

        async public void OnFieldSelectedDelegate(object sender, EventArgs fea)
        {
            // The cast assumes the selection page raises FieldEventArgs; any other argument type
            // throws InvalidCastException.
            viewModel._FieldIds = ((SelectFieldPage.FieldEventArgs)fea).SelectedFields;
            // The label is set by hand rather than through a binding, so it must be refreshed
            // after each change.
            lblFields.Text = viewModel.__FieldNamesFromIds;
            // Marks the page as changed, which SetVisibility reflects in the header.
            IsDataModfied = true;
        }

        async void OnSelectType(object sender, EventArgs e)
        {
            SelectTournamentType selectPage = new SelectTournamentType(viewModel._TypeId);
            selectPage.OnOkDelegate += OnTypeSelectedDelegate;
            await Navigation.PushModalAsync(selectPage);
        }

        public async void OnTypeSelectedDelegate(object sender, EventArgs ea)
        {
            viewModel._TypeId = ((SelectTournamentType.TypeEventArgs)ea).TournamentType;
            // The change notification is raised explicitly so that bindings on _TypeId pick up the
            // new type.
            viewModel.OnPropertyChanged("_TypeId");
            lblType.Text = viewModel.__Type;
            IsDataModfied = true;
        }
    }
}
