/*
 * Shows the current event's fields as a selectable list in a modal form sheet and reports the
 * chosen field ids back to the caller. The constructor copies each field into a private wrapper
 * with a selection flag, pre-marks fields found in the previous selection string, and binds the
 * list. In multi-select mode taps toggle flags; in single-select mode a tap selects exactly one
 * field and confirms at once. Confirming raises OnOkDelegate with the ids joined by semicolons,
 * then closes the modal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using InstantClientLogic.Model;
using System.Text;
using InstantApp.Views.Controls;

namespace InstantApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectFieldPage : ContentPage
    {
        /// <summary>
        /// Starts with nothing preselected and multi-select on.
        /// </summary>
        public SelectFieldPage() : this(null, true)
        {

        }

        /// <summary>
        /// Working copies, so toggling flags here leaves the event's own field objects untouched
        /// until OK is pressed.
        /// </summary>
        List<viewField> selectableFieldsList = new List<viewField>();
        bool _multiSelect = true;
        public SelectFieldPage(string previousSelection, bool multiSelect)
        {
            _multiSelect = multiSelect;
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetModalPresentationStyle(
            this.On<Xamarin.Forms.PlatformConfiguration.iOS>(),
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.UIModalPresentationStyle.FormSheet);

            InitializeComponent();

            CloneFields(previousSelection);

            this.BindingContext = selectableFieldsList;
            theList.ItemsSource = selectableFieldsList;
        }

        void CloneFields(string previousSelection)
        {
            foreach (var field in Handler.Current.Event.Fields)
            {
                var selectableField = new viewField
                {
                    Name = field.Name,
                    Location = field.Location,
                    _EventId = field._EventId,
                    _id = field._id,
                };

                // With a null selection every copy keeps IsSelected false.
                if (previousSelection != null)
                {
                    // Tests the id as a substring of the whole previous string rather than
                    // splitting it on semicolons.
                    selectableField.IsSelected = previousSelection.Contains(selectableField._id);
                }

                selectableFieldsList.Add(selectableField);
            }
        }

        private class viewField : iLField
        {
            public bool IsSelected { get; set; }
        }

        /// <summary>
        /// Handlers get a FieldEventArgs passed through the plain EventHandler signature, so they
        /// must cast it to read SelectedFields.
        /// </summary>
        async void OnOk(object sender, EventArgs e)
        {
            if (OnOkDelegate != null)
            {
                FieldEventArgs eventArgs = new FieldEventArgs();
                var idList = new StringBuilder();
                foreach (viewField selectableField in selectableFieldsList)
                {
                    if (selectableField.IsSelected)
                    {
                        // Puts a separator only between ids, so selecting A and C yields "A;C" and
                        // selecting none yields an empty string.
                        if (idList.Length > 0)
                        {
                            idList.Append(';');
                        }
                        idList.Append(selectableField._id);
                    }
                }
                eventArgs.SelectedFields = idList.ToString();
                OnOkDelegate(this, eventArgs);
            }
            // The modal closes even when nobody subscribed to OnOkDelegate.
            await Navigation.PopModalAsync();
        }

        async void OnCancel(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }

        async void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Clears the row highlight so the same row can be tapped again.
            theList.SelectedItem = null;

            if (e.Item == null)
            {
                return;
            }

            if (_multiSelect)
            {


                var selectableField = (viewField)e.Item;
                selectableField.IsSelected = !selectableField.IsSelected;
                // Resetting the source rebinds every row so the toggled flag shows on screen.
                theList.ItemsSource = null;
                theList.ItemsSource = selectableFieldsList;
            }
            else
            {
                foreach (viewField listedField in selectableFieldsList)
                {
                    listedField.IsSelected = false;
                }

                var selectableField = (viewField)e.Item;
                selectableField.IsSelected = true;
                // Commits the single choice and closes the page without waiting for an OK press.
                OnOk(null, null); 
              
         }
        }

        public class FieldEventArgs : EventArgs
        {
            public string SelectedFields;
        }

        public event EventHandler OnOkDelegate;

        protected override async void OnDisappearing()
        {
            base.OnDisappearing();
            // Pops a modal only when one is on the stack.
            if (Navigation.ModalStack.Count > 0)
            {
                await Navigation.PopModalAsync();
            }
        }
    }
}
