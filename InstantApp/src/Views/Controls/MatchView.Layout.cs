/*
 * Builds the match list in code: a hidden hint label and a grouped, pull-to-refresh ListView,
 * whose refresh state binds to RefreshCommand and IsRefreshing on the binding context.
 */
using System.Collections.ObjectModel;
using InstantApp.Views.Converter;
using InstantClientLogic;
using InstantClientLogic.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Color = Xamarin.Forms.Color;
using Device = Xamarin.Forms.Device;
using Frame = Xamarin.Forms.Frame;
using Label = Xamarin.Forms.Label;
using ListView = Xamarin.Forms.ListView;

namespace InstantApp.Views.Controls
{
    public partial class MatchView : ContentView
    {
        #region View Models

        public class viewMatch
        {
            public iLMatch Match { get; set; }
        }

        /// <summary>
        /// Each Day is one group of the grouped list.
        /// </summary>
        public class Day : ObservableCollection<viewMatch>
        {
            public string Heading { get; set; }
        }

        #endregion

        #region Layout

        /// <summary>
        /// Each loader's parentValues is set after its DataTemplate is created, because the array
        /// holds that template.
        /// </summary>
        private void InitializeComponent()
        {
            theView = this;

            Resources = new ResourceDictionary
            {
                { "IsEqual", new IsEqual() },
                { "IsSelectedTeam", new IsSelectedTeam() },
                { "FormatDate", new FormatDate() },
                { "NotADate", new NotADate() },
                { "NotNull", new NotNull() },
            };
            BackgroundColor = Color.Red;

            var outerStack = new StackLayout
            {
                Style = (Style)Application.Current.Resources["listStack"],
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            var listStack = new StackLayout
            {
                BackgroundColor = (Color)Application.Current.Resources["listBackgroundColor"],
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            var labelStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0),
                Padding = new Thickness(0),
            };

            lblNoEntries = new Label
            {
                Margin = new Thickness(24),
                TextColor = Color.Black,
                IsVisible = false,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                Text = (string)new ResxExtension { Text = "NoMatchesHelp" }.ProvideValue(null),
            };
            labelStack.Children.Add(lblNoEntries);
            listStack.Children.Add(labelStack);

            theList = new ListView
            {
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None,
                Margin = new Thickness(0),
                IsGroupingEnabled = true,
                IsPullToRefreshEnabled = true,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = (Color)Application.Current.Resources["listBackgroundColor"],
            };
            theList.ItemTapped += OnItemTapped;
            theList.SetBinding(ListView.RefreshCommandProperty, "RefreshCommand");
            theList.SetBinding(ListView.IsRefreshingProperty, "IsRefreshing");

            var headerTemplateLoader = new HeaderTemplateLoader { root = this };
            var headerTemplate = new DataTemplate(headerTemplateLoader.LoadDataTemplate);
            headerTemplateLoader.parentValues = new object[] { headerTemplate, theList, listStack, outerStack, this };
            theList.GroupHeaderTemplate = headerTemplate;

            var itemTemplateLoader = new ItemTemplateLoader { root = this };
            var itemTemplate = new DataTemplate(itemTemplateLoader.LoadDataTemplate);
            itemTemplateLoader.parentValues = new object[] { itemTemplate, theList, listStack, outerStack, this };
            theList.ItemTemplate = itemTemplate;

            listStack.Children.Add(theList);
            outerStack.Children.Add(listStack);
            Content = outerStack;
        }

        private sealed partial class HeaderTemplateLoader
        {
            /// <summary>
            /// Holds, in order, the template, list, inner stack, outer stack and view.
            /// </summary>
            internal object[] parentValues;
            internal MatchView root;
        }

        #endregion
    }
}
