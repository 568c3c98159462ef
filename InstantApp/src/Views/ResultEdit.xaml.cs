/*
 * A page for viewing and reporting one match's result. It shows the match header, its score and
 * state, and the earlier results reported for that match. A slider, the state buttons and the
 * score arrows change the held match object in place and mark the page modified. Save turns that
 * state into a new result, sends it to Handler.Current, then looks the match up again by id and
 * redraws. IsEditMode decides whether the edit controls or the view-only controls are shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;

using InstantClientLogic.Model;
using InstantClientLogic;
using InstantClientLogic.Helpers;
using Xamarin.Forms.Xaml;
using InstantApp.Views.Converter;
using InstantApp.Views.Controls;

namespace InstantApp.Views
{
    public partial class ResultEdit : EditView
    {
        private iLMatch _match;
        private List<iLResult> _results;

        /// <summary>
        /// Pulls fresh data, then looks the match up again by id in the reloaded event, so the page
        /// binds to the match object the event now holds.
        /// </summary>
        async void OnRefresh(object sender, EventArgs e)
        {
            HeaderTile.IsRefreshing = true;
            await Handler.Current.ReLoad();
            _match = Handler.Current.Event.GetMatchWithId(_match._id);
            UpdateData();
            HeaderTile.IsRefreshing = false;
        }
        public ResultEdit() : this(null,false) { }

        public bool IsEditMode { get; set; } = true;
        string commentStr = ResX.Get("CommentComment");
        /// <summary>
        /// Auto comments indexed by slider position: position 1 gives the started text, 2 the
        /// game-over text, 3 the generic comment text, and 0 an empty comment.
        /// </summary>
        private string[] _commentList = { "", ResX.Get("StartedComment"), ResX.Get("GameOverComment"), ResX.Get("CommentComment") };

        public ResultEdit(iLMatch theMatch, bool isEdit)
        {
            IsEditMode = isEdit;

            InitializeComponent();
            // The template must be in place before UpdateData fills the list's ItemsSource.
            theList.ItemTemplate = new DataTemplate(CreateResultCell);
            try
            {
                _match = theMatch;
                UpdateData();
            }
            catch { System.Diagnostics.Debugger.Break(); }
            InitDataChangeTracking(this.stackRoot);
        }


        /// <summary>
        /// Rebuilds the three header lines, the score font sizes, the slider position and the
        /// result list from _match, then restarts change tracking.
        /// </summary>
        public void UpdateData()
        {

            try
            {
                this.BindingContext = _match;
                iLTournament theTournament = _match._parent.GetTournamentWithId(_match._TournamentId);
                bool hasMultipleTournaments = (_match._parent.Tournaments.Count > 1);
                bool hasLocationInformation = !string.IsNullOrWhiteSpace(_match.__FieldLocationFromId);
                lblLine1.Text = "";
                // The tournament name and a separator are prefixed only when the event holds more
                // than one tournament.
                lblLine1.Text += (hasMultipleTournaments ? _match._parent.GetTournamentWithId(_match._TournamentId).Name : "");
                lblLine1.Text += (hasMultipleTournaments ? Configuration.SEPERATOR : "");
                lblLine1.Text += _match.DisplayName;
                lblLine2.Text = _match.__HumanStartDateTime;
                // The match length is appended in brackets after the start time, followed by the
                // localized minute unit.
                lblLine2.Text += " (" + theTournament.Match_LengthMinutes.ToString() + ReX.Get("minUnits") + ")";
                lblLine3.Text = _match.__FieldNameFromId;
                // The separator is added only when a location exists, so a field without a
                // location shows just its name.
                lblLine3.Text += hasLocationInformation ? Configuration.SEPERATOR : "";
                lblLine3.Text += _match.__FieldLocationFromId;

                SetSize(_match.ScoreHome, entryHome);
                SetSize(_match.ScoreAway, entryAway);


                // set state
                SetSliderValue(_match.State);



                txtComment.Placeholder = commentStr;
                txtComment.TextColor = Color.LightGray;

                UpdateList();

            }
            catch
            {
                System.Diagnostics.Debugger.Break();
            }
            InitDataChangeTracking(this.stackRoot);
        }

        /// <summary>
        /// Collects this match's results from the event, newest report first; when there are none,
        /// the list keeps whatever it was bound to before.
        /// </summary>
        private void UpdateList()
        {
            _results = Handler.Current.Event.Results.FindAll(r => r._MatchId == _match._id).OrderByDescending(a => a.ReportedAt).ToList();
            if (_results.Count > 0)
            {
                theList.BindingContext = _results;
                theList.ItemsSource = _results;
            }
        }

        /// <summary>
        /// Moves the slider to the index of the matching entry in iLMatch.States; when no entry
        /// matches, the slider keeps its old position.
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
        protected override void SetVisibility()
        {
            HeaderTile.IsModified = this.IsDataModfied;
            stackEditControls.IsVisible = IsEditMode;
            stackViewControls.IsVisible = !IsEditMode;
        }




        /// <summary>
        /// Snaps the slider to the nearest whole index (1.6 becomes 2) and applies that state, in
        /// edit mode only.
        /// </summary>
        void SliderChanged(object sender, ValueChangedEventArgs e)
        {
            if (IsEditMode)
            {
                if (!_match.__CanChangeState)
                {
                    DisplayAlert(ResX.Get("Attention"), ResX.Get("CannotChangeStateWrn"), ResX.Get("Ok"));
                    return;
                }
                double value = e.NewValue;
                theSlider.Value = Math.Round(value);
                _match.State = iLMatch.States[(int)theSlider.Value];

                // A comment the user has not typed themselves is replaced with the auto comment
                // for the new position.
                if (IsAutoText(txtComment.Text))
                {
                    txtComment.Text = _commentList[(int)theSlider.Value];
                }
                IsDataModfied = true;
            }
        }

        void OnClear(object sender, EventArgs e)
        {
            txtComment.Text = "";
            txtComment.Focus();
        }

        /// <summary>
        /// Treats a null or empty text, or any entry of _commentList, as generated rather than
        /// typed by the user.
        /// </summary>
        bool IsAutoText(string text)
        {
            if (String.IsNullOrEmpty(text)) return true;
            foreach (string t in _commentList)
            {
                if (text == t) return true;
            }
            return false;
        }
        /// <summary>
        /// The three state buttons set States[0], [1] or [2] and then move the slider to match.
        /// </summary>
        async void OnStatePlan(object sender, EventArgs e)
        {
            if (!_match.__CanChangeState)
            {
                await DisplayAlert(ResX.Get("WarningTitle"), ResX.Get("CannotChangeStateWrn"), ResX.Get("Ok"));
                return;
            }

            _match.State = iLMatch.States[0];
            SetSliderValue(_match.State);
            IsDataModfied = true;

        }
        async void OnStateLive(object sender, EventArgs e)
        {
            if (!_match.__CanChangeState)
            {
                await DisplayAlert(ResX.Get("WarningTitle"), ResX.Get("CannotChangeStateWrn"), ResX.Get("Ok"));
                return;
            }

            _match.State = iLMatch.States[1];
            SetSliderValue(_match.State);
            IsDataModfied = true;
        }
        async void OnStateDone(object sender, EventArgs e)
        {
            if (!_match.__CanChangeState)
            {
                await DisplayAlert(ResX.Get("WarningTitle"), ResX.Get("CannotChangeStateWrn"), ResX.Get("Ok"));
                return;
            }

            _match.State = iLMatch.States[2];
            SetSliderValue(_match.State);
            IsDataModfied = true;
        }

        /// <summary>
        /// Handles the four score arrows, telling them apart by the AutomationId of the tapped
        /// image.
        /// </summary>
        async void OnSpinner(object sender, EventArgs e)
        {
            if (!_match.__CanChangeState)
            {
                await DisplayAlert(ResX.Get("WarningTitle"), ResX.Get("CannotChangeStateWrn"), ResX.Get("Ok"));
                return;
            }

            // make way to live, if not already in this state
            if (theSlider.Value == 0)
            {
                // Setting Value raises ValueChanged, so SliderChanged runs and moves the match to
                // States[1] before the score changes.
                theSlider.Value = 1;
            }


            string Id = ((Image)sender).AutomationId;
            switch (Id)
            {
                case "homeUp": _match.ScoreHome++; break;
                case "homeDown": _match.ScoreHome--; break;
                case "awayUp": _match.ScoreAway++; break;
                case "awayDown": _match.ScoreAway--; break;
                default: break;
            }
            await AnimateImage((View)sender);


            // The font is resized after the change, because the digit count or a minus sign may
            // have changed.
            SetSize(_match.ScoreHome, entryHome);
            SetSize(_match.ScoreAway, entryAway);
        }

        /// <summary>
        /// Starts from the platform default size (20 on Android, 28 elsewhere), then later checks
        /// override it: 150 gives 20, 1500 gives 14, -5 gives 30, -50 gives 20 and -500 gives 14.
        /// </summary>
        private void SetSize(int val, Entry ent)
        {
            if (Device.RuntimePlatform == Device.Android)
                ent.FontSize = 20;
            else
                ent.FontSize = 28;

            if (val >= 100) ent.FontSize = 20;
            if (val >= 1000) ent.FontSize = 14;
            if (val < 0) ent.FontSize = 30;
            if (val <= -10) ent.FontSize = 20;
            if (val <= -100) ent.FontSize = 14;
        }


        async Task AnimateImage(View v)
        {
            // Nudges the view one unit each way, at 50 ms per step, as tap feedback.
            await v.TranslateTo(1, 1, 50); // x - axis , y - axis , duration
            await v.TranslateTo(-1, -1, 50);
        }

        /// <summary>
        /// The state is captured before sending, so it can be compared with the match state after
        /// the handler has stored the result.
        /// </summary>
        public async override Task<bool> Save()
        {
            // detect automatic warning
            string stateBefore = _match.State;

            iLResult result = BuildResultItem();
            await Handler.Current.AddResult(result);

            txtComment.Text = "";
            IsDataModfied = false;

            // The match is fetched again by id so that UpdateData shows the stored state rather
            // than the local edits.
            _match = Handler.Current.Event.GetMatchWithId(_match._id);

            UpdateData();

            // Shows the warning when the stored state differs from the state that was sent while
            // the scores are level, for example 2:2.
            if ((_match.State != stateBefore) && (_match.ScoreAway == _match.ScoreHome))
            {
                // Show warning
                Warning.IsVisible = true;
            }
            return true;
        }

        void Handle_Focused(object sender, FocusEventArgs e)
        {
            txtComment.TextColor = Color.Black;
        }
        void OnUnfocus(object sender, FocusEventArgs e)
        {
            // Input that is not a whole number marks the field red and leaves the font sizes
            // unchanged.
            int score = 0;
            if (!int.TryParse(((Entry)sender).Text, out score))
            {
                ((Entry)sender).BackgroundColor = Color.Red;
                return;
            }
            SetSize(_match.ScoreHome, entryHome);
            SetSize(_match.ScoreAway, entryAway);
            ((Entry)sender).BackgroundColor = Color.Black;
        }


        /// <summary>
        /// Copies the current score, state and comment into a new result, stamped with the local
        /// time and the name of the person reporting it.
        /// </summary>
        private iLResult BuildResultItem()
        {
            return new iLResult()
            {
                _EventId = Handler.Current.Event._id,
                _GroupId = _match._GroupId,
                _MatchId = _match._id,
                ScoreHome = _match.ScoreHome,
                ScoreAway = _match.ScoreAway,
                Comment = txtComment.Text,
                Status = _match.State,
                ReportedBy = PINHandler.LoadReportingName(),
                ReportedAt = DateTime.Now,
            };
        }

        protected override NotificationView GetNotificationView()
        {
            return NotificationControl;
        }
    }
}
