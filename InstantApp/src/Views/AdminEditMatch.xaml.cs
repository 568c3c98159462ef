using System;
using System.Threading.Tasks;
using InstantApp.Views.Converter;
using InstantClientLogic;
using InstantClientLogic.Helpers;
using InstantClientLogic.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace InstantApp.Views {
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class AdminEditMatch : EditView {
		iLMatch _theMatch;
		Action _callback;

		public AdminEditMatch () : this (null)
		{
		}

		public AdminEditMatch(iLMatch match, Action callback) : this(match)
		{
			_callback = callback;
		}

		Color notSet = Color.Aqua;
		Color original = Color.Aqua;

		/// <summary>
		/// With a null match (the parameterless constructor) the page binds to null and returns
		/// before any labels are filled or change tracking is set up.
		/// </summary>
		public AdminEditMatch(iLMatch match) 
		{
			InitializeComponent ();

			_theMatch = match;
			BindingContext = _theMatch;
			if (_theMatch == null)
				return;

			// Get associated tournament
			iLTournament selTournament = _theMatch._parent.GetTournamentWithId(_theMatch._TournamentId);

			// Build a tournament/minutes indicator
			lblGrp.Text = selTournament.Name +
				Configuration.SEPERATOR + 
				selTournament.Match_LengthMinutes.ToString () +
				ResX.Get ("minUnits");
			
			InitDataChangeTracking (stackRoot);

            // The tournament name goes in front of the title only when the event has more than one
            // tournament. With two tournaments the title reads name + SEPERATOR + DisplayName;
            // with one it is just DisplayName.
            bool ShowTouramentLbl = this._theMatch._parent.Tournaments.Count > 1;

            // Build the tournament part for the title
            lblLine1.Text = "";

            lblLine1.Text += ShowTouramentLbl ?
                this._theMatch._parent.GetTournamentWithId(this._theMatch._TournamentId).Name : "";

            lblLine1.Text += ShowTouramentLbl ?
                Configuration.SEPERATOR : "";

            lblLine1.Text += this._theMatch.DisplayName;

            // Always hide advanced button
            btnAdvanced.IsVisible = false;

            // Make the area visible
            Advanced.IsVisible = true;
		}
		protected override void SetVisibility()
		{
			HeaderTile.IsModified = IsDataModfied;
		}
		private bool IsValid()
		{
			return true;
		}

        /// <summary>
        /// Save changes to database
        /// </summary>
        /// <returns></returns>
		public override async Task<bool> Save()
		{
			// Only valid data is saved
			if (IsValid ()) {

				// If UpdateMatch throws, the exception reaches the caller and the callback is not
				// invoked.
				await Handler.Current.UpdateMatch(_theMatch);
				// The callback runs only after the update has completed.
				_callback?.Invoke();

				return true;
			} 
				
			return false;

		}


		async void OnSelectField (object sender, EventArgs e)
		{
			SelectFieldPage selectPage = new SelectFieldPage (_theMatch._FieldId, false);
			selectPage.OnOkDelegate += OnFieldSelected;

			// Push selection on stack
			await Navigation.PushModalAsync (selectPage);
		}
		/// <summary>
		/// The cast assumes the sender raised SelectFieldPage.FieldEventArgs; any other EventArgs
		/// type throws InvalidCastException.
		/// </summary>
		public async void OnFieldSelected(object sender, EventArgs fea)
		{

			// Update selected field
			SelectFieldPage.FieldEventArgs fargs = (SelectFieldPage.FieldEventArgs) fea;

			_theMatch._FieldId = fargs.SelectedFields;

			// Show name of selected field
			lblFields.Text = _theMatch.__FieldNameFromId;

			// Track change of data
			IsDataModfied = true;
		}

		void OnAdvancedClicked (object sender, EventArgs e)
		{
			btnAdvanced.IsVisible = false;
			Advanced.IsVisible = true;
		}

		protected override InstantApp.Views.Controls.NotificationView GetNotificationView()
		{
			// Returns the view containing the notifications
			return NotificationControl;
		}

		/// <summary>
		/// The match is deleted only after confirmation. If the delete or the navigation fails, a
		/// warning is shown and the page stays open.
		/// </summary>
		async void OnDelete (object sender, EventArgs e)
		{
			// Ask if the match should really be deleted
			string title = ResX.Get ("Attention");
			string question = ResX.Get ("DoDelete");
			string strYes = ResX.Get ("Ok");
			string strNo = ResX.Get ("Cancel");

			// If not confirmed we do not delete!
			if (!await DisplayAlert (title, question, strYes, strNo))
				return;

			try {

				// Delete match
				await Handler.Current.DeleteMatch (this._theMatch);

				// Go back the previous page...
				await Navigation.PopAsync (true);

			} catch (Exception) {
				
				NotificationCenter.ShowMessage (
					ResX.Get ("WarningTitle"),
					ResX.Get ("DeleteFailedWrn"),
					NotificationCenter.Info.Type.Warning
				);
			}

		}
	}
}
