/*
 * Lists the current event's fields and opens an editor page, either empty to create a field or
 * with a tapped field's id to edit it.
 */
using System;
using InstantApp.Views.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using InstantApp.Views.Converter;

using iL = InstantClientLogic.Model;
using InstantClientLogic.Model;

namespace InstantApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdminListFields : iLBasePage
    {
        public AdminListFields()
        {
            InitializeComponent();

            theList.BindingContext = iL.Handler.Current.Event;
            theList.ItemsSource = iL.Handler.Current.Event.Fields;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The source is set again on every appearance so that fields added or changed in the
            // editor show up when this page returns.
            theList.ItemsSource = iL.Handler.Current.Event.Fields;
        }

        override public async void OnBack(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        async void OnCreate(object sender, EventArgs e)
        {
            // New fields can be added only while the event is in plan status; otherwise a warning
            // is shown and nothing opens.
            if (iL.Handler.Current.Event.IsStatusPlan)
                await Navigation.PushAsync(new AdminEditField(), true);
            else
                await DisplayAlert(ResX.Get("Attention"), ResX.Get("WarningEventIsLive"), ResX.Get("Ok"));
        }

        async void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Clearing the selection keeps the tapped row from staying highlighted after returning
            // from the editor.
            theList.SelectedItem = null;
            if (e.Item == null)
                return;

            iL.iLField tappedField = (iL.iLField)e.Item;
            
            // The editor gets only the field's _id, not the field object itself.
            await Navigation.PushAsync(new AdminEditField(tappedField._id), true);
        }
    }
}
