/*
 * Page for creating a new event or editing the current one, chosen by whether an event id is
 * passed in. The constructor picks the working event through HandleMode, binds it to the view,
 * sets the status slider from its status and then starts change tracking. Create and Save both run
 * IsValid first and then pass the event to Handler.Current. Create also rebuilds the navigation
 * stack, while Save can first ask for confirmation and shift tournament start times. Start-date
 * edits move the end date and matching tournament times through OnChanged, using the shared
 * _initialDateTime baseline.
 */
using System.Linq;
using InstantApp.Views.Converter;
using InstantClientLogic.Helpers;
using InstantClientLogic.Model;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace InstantApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdminEditEvent : EditView
    {
        /// <summary>
        /// Working event bound to the page: a new instance in create mode, otherwise the object
        /// taken from Handler.Current.Event.
        /// </summary>
        private iLEvent _theEvent = null;
        /// <summary>
        /// Start date seen at the last shift; OnChanged measures each move from here, so it must be
        /// updated after every shift.
        /// </summary>
        private System.DateTime _initialDateTime;

        private bool IsAdvanced = false;
        /// <summary>
        /// Status when the page opened; SliderChanged compares against it to decide whether to show
        /// the warning.
        /// </summary>
        private string eventStatusAtLoad;

        /// <summary>
        /// A null id means create mode.
        /// </summary>
        public AdminEditEvent() : this(null)
        {
        }

        public AdminEditEvent(string eventId)
        {
            IsAdvanced = true;

            InitializeComponent();

            // Create mode must be set before HandleMode, which reads it to choose the event.
            HeaderTile.IsCreateMode = string.IsNullOrEmpty(eventId);
            HandleMode();

            // Binding happens after HandleMode so that _theEvent is not null when it is bound.
            this.BindingContext = _theEvent;

            SetSliderValue(_theEvent.Status);

            // Tracking starts last so the setup above is not counted as a user change.
            InitDataChangeTracking(stackRoot);
        }

        /// <summary>
        /// Moves the slider to the index whose state equals matchState; with no match the slider
        /// keeps its value, and the loop does not stop at a match.
        /// </summary>
        private void SetSliderValue(string matchState)
        {
            for (int i = 0; i < iLMatch.States.Length; i++)
            {
                if (matchState == iLMatch.States[i])
                {
                    theSlider.Value = i;
                }
            }
        }

        private void HandleMode()
        {
            if (HeaderTile.IsCreateMode)
            {
                _theEvent = new iLEvent();
                _theEvent.AdminEmail = PINHandler.LoadAdminEmail();
                _theEvent.Culture = System.Globalization.CultureInfo.CurrentCulture.ToString();
            }
            else
            {
                _theEvent = Handler.Current.Event;
            }
            eventStatusAtLoad = _theEvent.Status;
            _initialDateTime = _theEvent.StartDate;
        }

        /// <summary>
        /// Create mode hides delete, reporting PIN, status and schedule sections, and only create
        /// mode lets the email be edited.
        /// </summary>
        protected override void SetVisibility()
        {
            HeaderTile.IsModified = IsDataModfied;

            Delete.IsVisible = !HeaderTile.IsCreateMode;
            entryReportingPin.IsVisible = !HeaderTile.IsCreateMode;
            entryEmail.IsEnabled = HeaderTile.IsCreateMode;
            switchPublic.IsVisible = true;
            stackEventState.IsVisible = !HeaderTile.IsCreateMode;
            sectionSchedule.IsVisible = sectionStatus.IsVisible = sectionLogin.IsVisible = sectionStatusGrp.IsVisible = stackRecurring.IsVisible = !HeaderTile.IsCreateMode;
            Advanced.IsVisible = HeaderTile.IsCreateMode || IsAdvanced;
            btnAdvanced.IsVisible = !HeaderTile.IsCreateMode && !IsAdvanced;
        }

        /// <summary>
        /// Aqua acts as a "not captured yet" marker; IsValid replaces original with the name
        /// field's real background on its first call.
        /// </summary>
        Color notSet = Color.Aqua, original = Color.Aqua, error = Color.Pink;

        private bool IsValid()
        {
            if (original == notSet) original = txtName.BackgroundColor;

            // Every check runs without returning early, so all invalid fields get flagged in one
            // pass.
            bool isValid = true;

            // for all entries ...
            if (string.IsNullOrEmpty(txtName.ValueText))
            {
                txtName.IsError = true;
                isValid = false;
            }
            else
            {
                txtName.IsError = false;
            }

            if (string.IsNullOrEmpty(entryEmail.ValueText))
            {
                entryEmail.IsError = true;
                isValid = false;
            }
            else
            {
                entryEmail.IsError = false;
            }

            int testNumber = -1;
            // Must parse as a non-negative integer: "0" or "3" pass, while "-1", "abc" or empty
            // are errors.
            if (string.IsNullOrEmpty(entryRecurring.ValueText) || !int.TryParse(entryRecurring.ValueText, out testNumber) || testNumber < 0)
            {
                entryRecurring.IsError = true;
                isValid = false;
            }
            else
            {
                entryRecurring.IsError = false;
            }

            // The reporting PIN is only required when editing, since its field is hidden in create
            // mode.
            if (!HeaderTile.IsCreateMode && string.IsNullOrEmpty(entryReportingPin.ValueText))
            {
                entryReportingPin.IsError = true;
                isValid = false;
            }
            else
            {
                entryReportingPin.IsError = false;
            }

            // An end date before the start date is shown by painting the end field pink, restored
            // to the captured original color once fixed.
            if (txtEndDate.Date < txtStartDate.Date)
            {
                txtEndDate.BackgroundColor = error;
                isValid = false;
            }
            else
            {
                txtEndDate.BackgroundColor = original;
            }

            return isValid;
        }

        public override async System.Threading.Tasks.Task<bool> Create()
        {
            if (!IsValid()) return false;

            PINHandler.StoreAdminEmail(_theEvent.AdminEmail);

            await Handler.Current.CreateEvent(_theEvent);
            // Tournament and team selections are cleared after the new event is created.
            Handler.Current.Tournament = null;
            Handler.Current.Team = null;

            PINHandler.IsAdminUnlocked = false;
            IsDataModfied = false;

            RecentHandler.AddEvent(Handler.Current.Event);

            // Removes every page but this one and then inserts two menus before it, leaving the
            // stack as UserHomeMenu, AdminHomeMenu, this page, so going back lands on the admin
            // menu.
            foreach (var page in Navigation.NavigationStack.ToList())
            {
                if (page != this)
                {
                    Navigation.RemovePage(page);
                }
            }

            Navigation.InsertPageBefore(Nav.Get(typeof(UserHomeMenu)), this);
            Navigation.InsertPageBefore(Nav.Get(typeof(AdminHomeMenu)), this);

            return true;
        }

        private async void OnChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (_theEvent != null)
            {
                // Example: the start moves from 10:00 to 11:30, so diff is 1.5 hours and an 18:00
                // end becomes 19:30.
                System.TimeSpan diff = _theEvent.StartDate - _initialDateTime;

                _theEvent.EndDate += diff;
                // Raised under these names so the bound end date and end time fields redisplay the
                // shifted value.
                _theEvent.OnPropertyChanged("__EndDate");
                _theEvent.OnPropertyChanged("__EndTime");

                if (_theEvent.Tournaments != null)
                {
                    foreach (var tournament in _theEvent.Tournaments)
                    {
                        // Only tournaments that started exactly at the old event start follow the
                        // move; others keep their time.
                        if (tournament.StartTime == _initialDateTime)
                        {
                            tournament.StartTime = _theEvent.StartDate;
                        }
                    }
                }
                _initialDateTime = _theEvent.StartDate;
            }
        }

        private async void OnDelete(object sender, System.EventArgs e)
        {
            try
            {
                // ask user
                string strAttention = ResX.Get("Attention");
                string strQuestion = ResX.Get("DoDelete");
                string strOk = ResX.Get("Ok");
                string strCancel = ResX.Get("Cancel");
                // DisplayAlert returns false for Cancel, which leaves the event untouched.
                var result = await DisplayAlert(strAttention, strQuestion, strOk, strCancel);
                if (result == false) return;

                await Handler.Current.DeleteEvent(_theEvent);

                IsDataModfied = false;
                await Navigation.PushAsync(Nav.Get(typeof(ListEvent)), false);
                // Marks the list as freshly shown, then places a new UserHomeMenu under it in the
                // stack.
                var control = (ListEvent)Nav.Get(typeof(ListEvent));
                control.FirstView = true;
                Navigation.InsertPageBefore(new UserHomeMenu(), Nav.Get(typeof(ListEvent)));
            }
            catch (System.Exception)
            {
                NotificationCenter.ShowMessage(ResX.Get("WarningTitle"), ResX.Get("DeleteFailedWrn"), NotificationCenter.Info.Type.Warning);
            }
        }

        public override async System.Threading.Tasks.Task<bool> Save()
        {
            if (IsValid())
            {
                // Returning to PLAN while results exist asks the user first; declining aborts the
                // save and returns false.
                if (_theEvent.Status == "PLAN" && Handler.Current != null && Handler.Current.Event != null && Handler.Current.Event.Results.Count > 0)
                {
                    // ask user
                    string strAttention = ResX.Get("WarningTitle");
                    string strQuestion = ResX.Get("ResultsWillBeDeletedWrn");
                    string strOk = ResX.Get("Ok");
                    string strCancel = ResX.Get("Cancel");

                    var result = await DisplayAlert(strAttention, strQuestion, strOk, strCancel);
                    if (result == false) return false;
                }

                // Must run before the assignment below, because it measures against
                // Handler.Current.Event; afterwards the difference would come out as zero.
                UpdateAllDates();

                Handler.Current.Event = _theEvent;
                // The update runs through Task.Run and is awaited before the modified flag is
                // cleared.
                await System.Threading.Tasks.Task.Run(() => Handler.Current.UpdateEvent(_theEvent));
                IsDataModfied = false;
                return true;
            }
            return false;
        }

        public override async void OnBack(object sender, System.EventArgs e)
        {
            // Edits were made on the object taken from Handler.Current.Event, so unsaved changes
            // trigger a reload before leaving.
            if (IsDataModfied) await Handler.Current.ReLoad();
            base.OnBack(sender, e);
        }

        private void UpdateAllDates()
        {
            // Shifts tournaments only for the same event, and only while its status is PLAN.
            if (Handler.Current.Event != null && Handler.Current.Event._id == _theEvent._id && _theEvent.Status == "PLAN")
            {
                var diff = _theEvent.StartDate - Handler.Current.Event.StartDate;
                foreach (var t in Handler.Current.Event.Tournaments)
                {
                    t.StartTime += diff;
                }
            }
        }

        private void SliderChanged(object sender, ValueChangedEventArgs e)
        {
            // Snaps to whole steps: a raw value of 1.4 becomes 1 and is written back so the thumb
            // sits on a state.
            var newStep = System.Math.Round(e.NewValue);
            theSlider.Value = newStep;

            _theEvent.Status = iLEvent.States[(int)theSlider.Value];

            // Warns when the slider reaches the first state but the event was loaded in another
            // state.
            if (_theEvent.Status == iLEvent.States[0] && eventStatusAtLoad != iLEvent.States[0])
            {
                Warning.IsVisible = true;
            }
            else
            {
                Warning.IsVisible = false;
            }
            IsDataModfied = true;
        }

        private async void OnStatePlan(object sender, System.EventArgs e)
        {
            // Each state button sets the status directly and moves the slider to the same index to
            // match it.
            _theEvent.Status = iLMatch.States[0];
            SetSliderValue(_theEvent.Status);
            IsDataModfied = true;
        }

        private async void OnStateLive(object sender, System.EventArgs e)
        {
            _theEvent.Status = iLMatch.States[1];
            SetSliderValue(_theEvent.Status);
            IsDataModfied = true;
        }

        private async void OnStateDone(object sender, System.EventArgs e)
        {
            _theEvent.Status = iLMatch.States[2];
            SetSliderValue(_theEvent.Status);
            IsDataModfied = true;
        }

        private void OnAdvancedClicked(object sender, System.EventArgs e)
        {
            // Reveals the advanced section and hides its button by recomputing the visibility
            // rules.
            IsAdvanced = true;
            SetVisibility();
        }

        protected override Controls.NotificationView GetNotificationView()
        {
            return NotificationControl;
        }
    }
}
