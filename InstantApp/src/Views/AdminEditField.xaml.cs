/*
 * Code-behind for a page that creates or edits one field of the current event. The constructor
 * picks create or edit mode from whether a field id is given, then loads or builds the bound field
 * object. Create and Save validate the name before handing the field to the shared handler. Create
 * also links the new field to the event's tournament when there is exactly one. Delete asks for
 * confirmation and leaves the page on success.
 */
using System;
using System.Threading.Tasks;
using InstantApp.Views.Controls;
using InstantApp.Views.Converter;
using InstantClientLogic.Helpers;
using InstantClientLogic.Model;
using Microsoft.AppCenter.Analytics;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace InstantApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class AdminEditField : EditView
    {
        public iLField viewModel { get; set; }

        public AdminEditField() : this(null)
        {
        }

        public AdminEditField(string fieldId)
        {
            InitializeComponent();
            // A null or empty id means a new field is being made; this flag drives HandleMode,
            // focus and the Delete button's visibility.
            HeaderTile.IsCreateMode = string.IsNullOrEmpty(fieldId);
            HandleMode(fieldId);
            // The page is its own binding context, so XAML bindings reach the field through
            // viewModel.
            BindingContext = this;

            if (HeaderTile.IsCreateMode)
            {
                txtName.Focus();
            }

            // Called only after viewModel and the binding context are set.
            InitDataChangeTracking(stackRoot);

            // The advanced section starts out open, the same state OnAdvancedClicked produces.
            btnAdvanced.IsVisible = false;
            Advanced.IsVisible = true;
        }

        private void HandleMode(string fieldId)
        {
            if (HeaderTile.IsCreateMode)
            {
                viewModel = new iLField {_parent = Handler.Current.Event};

                // A new field copies interval and location from the last field in the event's
                // list; with no fields they keep their defaults.
                if (Handler.Current.Event.Fields.Count > 0)
                {
                    // take location and interval times
                    var prevField = Handler.Current.Event.Fields[Handler.Current.Event.Fields.Count-1];
                    viewModel.IntervalMinutes = prevField.IntervalMinutes;
                    viewModel.Location = prevField.Location;
                }
            }
            else
            {
                viewModel = Handler.Current.Event.GetFieldWithId(fieldId);
            }

        }

        protected override void SetVisibility()
        {
            HeaderTile.IsModified = IsDataModfied;
            Delete.IsVisible = !HeaderTile.IsCreateMode;
        }

        private bool IsValid()
        {
            var res = true;

            // Only the name is required; the error flag is cleared on success so an earlier error
            // mark goes away.
            if (string.IsNullOrEmpty(txtName.ValueText))
            {
                txtName.IsError = true;
                res = false;
            }
            else
                txtName.IsError = false;
    

            return res;
        }

        public async override Task<bool> Create()
        {
         
            if (IsValid())
            {
                await Handler.Current.CreateField(viewModel);
                // Runs after CreateField, so the tournament link is added only once the field has
                // been created.
                await AddFieldToTournament(viewModel);
                return true;
            }
            return false;
        }

        private async Task AddFieldToTournament(iLField newField)
        {
            // With zero or several tournaments the new field is linked to none of them.
            if (Handler.Current.Event.Tournaments.Count == 1) // take the only Tournament
            {
                var lastTournament = Handler.Current.Event.Tournaments[0];
                // Field ids are kept as a semicolon-separated string, e.g. "a;b" becomes "a;b;c".
                lastTournament._FieldIds += ";" + newField._id;
                await Handler.Current.UpdateTournment(Handler.Current.Event.Tournaments[0]);
            }
          
        }

        private async void OnDelete(object sender, EventArgs e)
        {
            var title = ResX.Get("Attention");
            var message = ResX.Get("DoDelete");
            var okLabel = ResX.Get("Ok");
            var cancelLabel = ResX.Get("Cancel");

            // Cancelling the dialog leaves the field untouched.
            if (!await DisplayAlert(title, message, okLabel, cancelLabel))
                return;

            // A failure in either the delete or the navigation shows an error notice and the page
            // stays open.
            try
            {
                await Handler.Current.DeleteField(viewModel);
                 await Navigation.PopAsync(true);
            }
            catch (Exception)
            {
                NotificationCenter.ShowMessage(ResX.Get("WarningTitle"), ResX.Get("DeleteFailedWrn"),
                    NotificationCenter.Info.Type.Error);
            }
        }

        public async override Task<bool> Save()
        {
           
            if (IsValid())
            {
                await Handler.Current.UpdateField(viewModel);
                return true;
            }
            return false;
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
    }
}
