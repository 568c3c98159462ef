/*
 * Shows the tournament types from iLTournemanetType.GetList() as a modal sheet. A tap raises
 * OnOkDelegate with the tapped item's _id and then closes the page. Cancel closes it without
 * raising the event.
 */
using InstantClientLogic.Model;
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace InstantApp.Views
{
    public partial class SelectTournamentType : ContentPage
    {
        public class TypeEventArgs : EventArgs
        {
            public string TournamentType;
        }

        public SelectTournamentType(string theType)
        {
            // On iOS the page is shown as a form sheet rather than full screen.
            this.On<Xamarin.Forms.PlatformConfiguration.iOS>().SetModalPresentationStyle(UIModalPresentationStyle.FormSheet);
            InitializeComponent();
            BindingContext = iLTournemanetType.GetList();
            theList.ItemsSource = iLTournemanetType.GetList();
        }

        /// <summary>
        /// Subscribers receive a TypeEventArgs and must cast the EventArgs to read TournamentType.
        /// </summary>
        public event EventHandler OnOkDelegate;

        private async void OnCancel(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }

        private async void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Don't forget to deselect the list row or it will stay selected
            theList.SelectedItem = null;

            if (e.Item is null)
                return;

            if (OnOkDelegate is not null)
            {
                TypeEventArgs eventArgs = new TypeEventArgs();
                // The cast holds because the list's items come from iLTournemanetType.GetList().
                eventArgs.TournamentType = ((iLTournemanetType) e.Item)._id;
                OnOkDelegate(this, eventArgs);
            }
            await Navigation.PopModalAsync();
        }

        protected override async void OnDisappearing()
        {
            base.OnDisappearing();
            // The page pops only while a modal page remains, since PopModalAsync needs one to
            // remove.
            if (Navigation.ModalStack.Count > 0)
            {
                await Navigation.PopModalAsync();
            }
        }
    }
}
