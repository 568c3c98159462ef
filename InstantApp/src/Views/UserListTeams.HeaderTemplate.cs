/*
 * Builds the group header cell for the teams list. Each header is a ViewCell holding two
 * alternative heading rows. One has rank, matches, difference and points columns for groups whose
 * Type is compared against RR. The other has rank and result columns for groups compared against
 * CUP. Visibility of each row is bound to the group's Type through the IsEqual converter, and
 * styles, colors and converters are looked up through GetStaticResource.
 */
using System;
using Xamarin.Forms;
using InstantClientLogic;
using Xamarin.Essentials;
using InstantApp.Views.Controls;
using Microsoft.AppCenter.Analytics;


namespace InstantApp.Views
{
    public partial class UserListTeams : iLBasePage
    {
        #region

        /// <summary>
        /// Being an expression-bodied property, every read creates a new DataTemplate. The factory
        /// lambda runs once per header cell, so each cell gets its own labels and tap recognizer.
        /// Bindings resolve against the cell's BindingContext, which must expose Type and Heading.
        /// </summary>
        public DataTemplate LoadDataTemplate => new DataTemplate(() =>
        {
            // One fixed height serves both rows because only one is expected to be visible at a
            // time.
            var root = new ViewCell
            {
                Height = 24
            };

            // Casting the looked-up value to Color throws if the listBackgroundColor key is found
            // in neither resource dictionary, since unboxing null fails.
            var stackTableHeading = new StackLayout
            {
                BackgroundColor = (Color)GetStaticResource("listBackgroundColor"),
                Opacity = 1,
                Margin = new Thickness(0),
                Padding = new Thickness(8, 4, 8, 2),
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // Star widths 60:6:12:6 share the row in proportion to their total of 84. The rank
            // column gets 60/84, about 71 percent, and the difference column gets 12/84, about 14
            // percent.
            var rowHeadingTeam = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(60, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(12, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) }
                }
            };
            // This binding matches the cup row's binding except for the last parameter token, RR
            // here versus CUP there. That token is the only thing telling the two rows apart.
            rowHeadingTeam.SetBinding(IsVisibleProperty, new Binding("Type") { Converter = (IValueConverter)GetStaticResource("IsEqual"), ConverterParameter = "true,false,RR" });

            #region rowheadingteams

            var lblRank = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                Style = (Style)GetStaticResource("teamsListText")
            };
            Grid.SetColumn(lblRank, 0);
            // The rank heading is bound to the group's Heading value, unlike the other headings,
            // which use fixed localized strings.
            lblRank.SetBinding(Label.TextProperty, "Heading");

            rowHeadingTeam.Children.Add(lblRank);

            // Converter.ResX.Get is called when the cell is built rather than through a binding.
            // The heading text is therefore fixed for the life of this cell.
            var lblMatches = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                HorizontalOptions = LayoutOptions.Start,
                Text = Converter.ResX.Get("MatchesTableHeading"),
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Start,
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                Style = (Style)GetStaticResource("teamsListText")

            };
            Grid.SetColumn(lblMatches, 1);
            rowHeadingTeam.Children.Add(lblMatches);

            var lblDif = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = Converter.ResX.Get("DiffTableHeading"),
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Center,
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                Style = (Style)GetStaticResource("teamsListText"),
            };
            Grid.SetColumn(lblDif, 2);

            // A separate recognizer is created for each cell, so every header's difference label
            // raises OnScoreTapped with that label as sender.
            var tapLblDiff = new TapGestureRecognizer();
            tapLblDiff.Tapped += OnScoreTapped;          
           lblDif.GestureRecognizers.Add(tapLblDiff);
           rowHeadingTeam.Children.Add(lblDif);

            var lblPoints = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                HorizontalOptions = LayoutOptions.End,
                Text = Converter.ResX.Get("PointsTableHeading"),
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.End,
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                Style = (Style)GetStaticResource("teamsListText")
            };
            Grid.SetColumn(lblPoints, 3);
           rowHeadingTeam.Children.Add(lblPoints);

            stackTableHeading.Children.Add(rowHeadingTeam);
            #endregion

            // Star widths 50:20 give the rank column 50/70, about 71 percent, and the result
            // column about 29 percent.
            var rowHeadingCup = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(20, GridUnitType.Star) }
                }
            };
            rowHeadingCup.SetBinding(IsVisibleProperty, new Binding("Type") { Converter = (IValueConverter)GetStaticResource("IsEqual"), ConverterParameter = "true,false,CUP" });

            #region rowheadingcup

            var lblRankCup = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                HorizontalOptions = LayoutOptions.StartAndExpand,                
                HorizontalTextAlignment = TextAlignment.Start,
                Style = (Style)GetStaticResource("teamsListText")
            };
            Grid.SetColumn(lblRankCup, 0);
            lblRankCup.SetBinding(Label.TextProperty, "Heading");
            rowHeadingCup.Children.Add(lblRankCup);

            var lblResultCup = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                HorizontalOptions = LayoutOptions.End,
                Text = Converter.ResX.Get("ResultCupTableHeading"),
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.End,
                Style = (Style)GetStaticResource("teamsListText")
            };
            Grid.SetColumn(lblResultCup, 1);

            rowHeadingCup.Children.Add(lblResultCup);

            // Both heading rows are always added to the stack, and the binding on IsVisible
            // decides which one is shown.
            stackTableHeading.Children.Add(rowHeadingCup);
            #endregion

            root.View = stackTableHeading;

            return root;
        });

        #endregion

        /// <summary>
        /// Page-level resources are checked first, so a key defined on the page overrides the same
        /// key in the application resources. The method returns null when neither dictionary has
        /// the key.
        /// </summary>
        private object GetStaticResource(string key)
        {
            object value;
            if (Resources != null && Resources.TryGetValue(key, out value))
                return value;

            // The return value of TryGetValue is ignored because the out parameter is left null on
            // a miss. That null is exactly what the method returns when the key is absent.
            Application.Current.Resources.TryGetValue(key, out value);
            return value;
        }
    }
}
