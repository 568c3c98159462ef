/*
 * A modal picker page that lists the current event's tournaments and, optionally, its fields as
 * grouped rows, then reports the tapped row to subscribers. FilterData rebuilds the shared model
 * collection from Handler.Current.Event when the page is constructed and again each time it
 * appears, then binds that collection to theList. A tap raises OnOkDelegate with a
 * TournmentEventArgs that carries either the tournament or the field, and then pops the modal.
 * Cancelling pops the modal without raising the event.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

using InstantClientLogic.Model;
using InstantApp.Views.Controls;
using InstantClientLogic.Helpers;

namespace InstantApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectTournmentPage : iLBasePage
    {
        /// <summary>
        /// Only one of the two fields is assigned per raised event; the other stays null.
        /// </summary>
        public class TournmentEventArgs : EventArgs
        {
            public iLTournament theSelectedTournament;
            public iLField theSelectedField;
        }

        public class itemView
        {
            public iLTournament Tour { get; set; }
            public iLField Field { get; set; }
            /// <summary>
            /// The default is always overwritten, because FilterData sets it to the tournament or
            /// field name.
            /// </summary>
            public string Name { get; set; } = "none";
        }
        public class Group : ObservableCollection<itemView>
        {
            public string Heading { get; set; } = "";
        }

        /// <summary>
        /// Set once by the constructor; the fields group additionally needs more than one field in
        /// the event.
        /// </summary>
        private bool _showFields;
        protected override void OnAppearing()
        {
            base.OnAppearing();

            FilterData();

            theList.BindingContext = this;
        }
        protected override async void OnDisappearing()
        {
            base.OnDisappearing();
            // This pops only while this page is still on top of the modal stack, so a
            // disappearance caused by an earlier pop does not remove a different modal page.
            if (Navigation.ModalStack.Count > 0 && Navigation.ModalStack.Last() == this)
                await Navigation.PopModalAsync();
        }

        protected ObservableCollection<Group> model = new ObservableCollection<Group>();
        public event EventHandler OnOkDelegate;
        public SelectTournmentPage(bool showFields = false)
        {
            _showFields = showFields;

            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetModalPresentationStyle(UIModalPresentationStyle.FormSheet);
        
            InitializeComponent();

            FilterData();

            theList.BindingContext = this;
        }
        private void FilterData()
        {
            // Clearing first keeps the second call from OnAppearing from duplicating the groups
            // built in the constructor.
            model.Clear();

            // Tournaments
            Group gt = new Group()
            {
                Heading = ReX.Get("TournamentsHeading")
            };
            foreach (iLTournament t in Handler.Current.Event.Tournaments)
            {
                itemView item = new itemView()
                {
                    Name = t.Name,
                    Tour = t
                };
                gt.Add(item);
            }
            model.Add(gt);

            // Fields
            if (Handler.Current.Event.Fields.Count > 1 && _showFields)
            {
                // This group is built only when fields were requested and the event has at least
                // two fields; with a single field, only the tournaments group is shown.
                Group gf = new Group()
                {
                    Heading = ReX.Get("GroupFields")
                };
                foreach (iLField f in Handler.Current.Event.Fields)
                {
                    itemView item = new itemView()
                    {
                        Name = f.Name,
                        Field = f
                    };
                    gf.Add(item);
                }
                model.Add(gf);

            }

            // Source
            theList.ItemsSource = model;
        }
 
        private async void OnCancel(object sender, EventArgs e)
        {
            // Closes the page without raising OnOkDelegate.
            await Navigation.PopModalAsync();
        }

        private async void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Clear ListView selection, don't need it
            theList.SelectedItem = null;

            // If no data return
            if (e.Item == null)
                return;
            
            // Callback for selected tournament or field
            if (OnOkDelegate != null)
            {
                itemView item = (itemView)e.Item ;
                // Tournament rows carry Tour, while field rows leave it null and fall through to
                // the else branch.
                if (item.Tour != null)
                {
                    var selectedTournament = new TournmentEventArgs()
                    {
                        theSelectedTournament = item.Tour
                    };
                    OnOkDelegate(this, selectedTournament);
                }
                else
                {
                    var selectedField = new TournmentEventArgs()
                    {
                        theSelectedField = item.Field
                    };
                    OnOkDelegate(this, selectedField);
                }
            }

            // Remove Page from pagestack
            await Navigation.PopModalAsync();
        }
    }
}
