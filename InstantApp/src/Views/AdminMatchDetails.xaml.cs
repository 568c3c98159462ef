using System;
using System.Linq;
using InstantClientLogic.Helpers;
using InstantClientLogic.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace InstantApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdminMatchDetails : ContentPage
    {
        public event Action Done;

        public AdminMatchDetails(GameList model)
        {
            InitializeComponent();
            this.Title = model.Name;
            list1.ItemsSource = model;
        }

        private async void OnSelect(object sender, ItemTappedEventArgs e)
        {
            // Items that are not iLMatch reach ResultEdit as null.
            var match = e.Item as iLMatch;
            await Navigation.PushAsync(new ResultEdit(match, PINHandler.IsReportingUnlocked));
        }

        /// <summary>
        /// Done fires only when this page has left the stack, not when another page is pushed on
        /// top. The overview therefore refreshes once on return.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (!Navigation.NavigationStack.Contains(this))
                Done?.Invoke();
        }
    }
}
