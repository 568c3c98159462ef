/*
 * Builds, in code, the list cell for one team row of the UserListTeams page, either as a league
 * row or as a cup row. LoadDataTemplate creates the cell and fills it with two grids, one from
 * CreateLeagueGrid and one from CreateCupGrid. Each grid ties its visibility to the item's Type
 * through the "IsEqual" converter, so both sit in the cell at all times and the converter's result
 * decides which one is visible. Both grids reuse CreateNameStack and CreateMedalImage for the name
 * column. Styles, colours and the converter come from FindResource, and the "thePage" element that
 * owns ShowScoreMode comes from FindReference; both search parentValues in order.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace InstantApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserListTeams : Controls.iLBasePage
    {
        private sealed partial class ItemTemplateLoader
        {
            /// <summary>
            /// Build the list cell of a team row (league or cup)
            /// </summary>
            internal object LoadDataTemplate()
            {
                // A new cell with its own name scope is made on each call, so names registered for
                // one row never clash with those of another row.
                var cell = new ViewCell();
                INameScope cellScope = new NameScope();
                NameScope.SetNameScope(cell, cellScope);

                // Margin (0,1) leaves one unit above and below each row, so the list's background
                // shows as a thin line between items.
                var content = new StackLayout
                {
                    Margin = new Thickness(0, 1),
                    Padding = new Thickness(8),
                    Orientation = StackOrientation.Vertical,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Spacing = 0,
                    BackgroundColor = (Color)FindResource("listItemColor"),
                    VerticalOptions = LayoutOptions.Start
                };

                // Only the league grid gets the cell scope, because lblMatches is the only element
                // registered by name.
                content.Children.Add(CreateLeagueGrid(cellScope));
                // The cup grid is added after the league grid in the same vertical stack; the
                // converter parameters "RR" and "CUP" decide which of the two is visible.
                content.Children.Add(CreateCupGrid());

                cell.View = content;
                return cell;
            }

            /// <summary>
            /// Row layout for league teams
            /// </summary>
            private Grid CreateLeagueGrid(INameScope cellScope)
            {
                // The converter parameter has the form "true,false,X". Only its third part changes
                // between uses, here "RR".
                var grid = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand };
                grid.SetBinding(VisualElement.IsVisibleProperty, IsEqualBinding("Type", "true,false,RR"));
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                // Star widths 60, 6, 12 and 6 sum to 84, so the name column gets 60/84 of the
                // width (about 71%) and the goal column 12/84.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(12, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) });

                // Team name, pin and medals
                var nameStack = CreateNameStack();
                // Each grid gets its own name stack, because a view can sit in only one layout at
                // a time.
                Grid.SetColumn(nameStack, 0);
                grid.Children.Add(nameStack);

                // Matches played
                var lblMatches = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Start,
                    Style = (Style)FindResource("listItemTextMajor"),
                    HorizontalOptions = LayoutOptions.Start,
                    StyleId = "lblMatches"
                };
                // Registering the label lets code holding this cell's name scope find it by
                // "lblMatches".
                cellScope.RegisterName("lblMatches", lblMatches);
                Grid.SetColumn(lblMatches, 1);
                lblMatches.SetBinding(Label.TextProperty, "Team.MatchesPlayed");
                // This repeats the grid's own Type check on the label.
                lblMatches.SetBinding(VisualElement.IsVisibleProperty, IsEqualBinding("Type", "true,false,RR"));
                grid.Children.Add(lblMatches);

                // Goal difference (score mode)
                var diffStack = new StackLayout
                {
                    Padding = new Thickness(0),
                    Margin = new Thickness(0),
                    Spacing = 0
                };
                Grid.SetColumn(diffStack, 2);
                // The page element found by "thePage" is set as the source, so ShowScoreMode is
                // read from that element and not from the row item.
                diffStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowScoreMode", source: FindReference("thePage")));

                var diffLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    Padding = new Thickness(0),
                    Margin = new Thickness(0),
                    Style = (Style)FindResource("listItemTextMajor"),
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                diffLabel.SetBinding(Label.TextProperty, "Team.GoalDiff");
                diffLabel.SetBinding(VisualElement.IsVisibleProperty, IsEqualBinding("Type", "true,false,RR"));
                diffStack.Children.Add(diffLabel);
                grid.Children.Add(diffStack);

                // Goals scored and conceded (no score mode)
                var goalStack = new StackLayout
                {
                    Spacing = 0,
                    Padding = new Thickness(0),
                    Margin = new Thickness(0),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Orientation = StackOrientation.Horizontal,
                    MinimumHeightRequest = 1000
                };
                // Shares column 2 with diffStack. Both take their visibility from ShowScoreMode:
                // diffStack binds it directly, while this stack passes it through IsEqual compared
                // against "false".
                Grid.SetColumn(goalStack, 2);
                goalStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowScoreMode",
                    converter: (IValueConverter)FindResource("IsEqual"),
                    converterParameter: "true,false,false",
                    source: FindReference("thePage")));

                var goalLabel = new Label
                {
                    LineBreakMode = LineBreakMode.WordWrap,
                    Padding = new Thickness(0),
                    HorizontalTextAlignment = TextAlignment.Center,
                    Margin = new Thickness(0),
                    Style = (Style)FindResource("listItemTextMajor")
                };
                // The three spans give text such as "3 - 1" when GoalPos is 3 and GoalNeg is 1;
                // only the two outer spans are bound.
                var goals = new FormattedString();
                var goalPos = new Span();
                goalPos.SetBinding(Span.TextProperty, "Team.GoalPos");
                goals.Spans.Add(goalPos);
                goals.Spans.Add(new Span { Text = " - " });
                var goalNeg = new Span();
                goalNeg.SetBinding(Span.TextProperty, "Team.GoalNeg");
                goals.Spans.Add(goalNeg);
                goalLabel.FormattedText = goals;
                goalStack.Children.Add(goalLabel);
                grid.Children.Add(goalStack);

                // Points
                var pointsLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.End,
                    Style = (Style)FindResource("listItemTextMajor"),
                    Padding = new Thickness(0),
                    Margin = new Thickness(0),
                    HorizontalOptions = LayoutOptions.End
                };
                // Column 3 holds the points, aligned to the end of the row.
                Grid.SetColumn(pointsLabel, 3);
                pointsLabel.SetBinding(Label.TextProperty, "Team.Points");
                pointsLabel.SetBinding(VisualElement.IsVisibleProperty, IsEqualBinding("Type", "true,false,RR"));
                grid.Children.Add(pointsLabel);

                return grid;
            }

            /// <summary>
            /// Row layout for cup teams
            /// </summary>
            private Grid CreateCupGrid()
            {
                var grid = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand };
                // Same converter as the league grid, with "CUP" as the third part of the
                // parameter.
                grid.SetBinding(VisualElement.IsVisibleProperty, IsEqualBinding("Type", "true,false,CUP"));
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60, GridUnitType.Star) });
                // Star widths 60 and 10 give the name column 60/70 of the row (about 86%) and the
                // result column the rest.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });

                var nameStack = CreateNameStack();
                Grid.SetColumn(nameStack, 0);
                grid.Children.Add(nameStack);

                var resultLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.End,
                    Style = (Style)FindResource("listItemTextMajor"),
                    HorizontalOptions = LayoutOptions.End
                };
                Grid.SetColumn(resultLabel, 1);
                // The result text comes from the same Team.__Cup_Result value that the medal
                // images test.
                resultLabel.SetBinding(Label.TextProperty, "Team.__Cup_Result");
                resultLabel.SetBinding(VisualElement.IsVisibleProperty, IsEqualBinding("Type", "true,false,CUP"));
                grid.Children.Add(resultLabel);

                return grid;
            }

            /// <summary>
            /// Team name with pin marker and cup medals
            /// </summary>
            private StackLayout CreateNameStack()
            {
                // Called once for each grid in every cell, so each row has two name stacks, one of
                // them in the hidden grid.
                var nameStack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                var nameLabel = new Label
                {
                    Style = (Style)FindResource("listItemTextMajor"),
                    HorizontalOptions = LayoutOptions.Start
                };
                nameLabel.SetBinding(Label.TextProperty, "Team.__DisplayName");
                nameStack.Children.Add(nameLabel);

                var pinImage = new Image
                {
                    Margin = new Thickness(0),
                    HeightRequest = 18,
                    Source = "pin_s.png",
                    HorizontalOptions = LayoutOptions.Start
                };
                // The pin image binds IsVisible straight to Team.__IsPinned, with no converter.
                pinImage.SetBinding(VisualElement.IsVisibleProperty, "Team.__IsPinned");
                nameStack.Children.Add(pinImage);

                var medalStack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                // The three medals differ only in image and place; each tests Team.__Cup_Result on
                // its own.
                medalStack.Children.Add(CreateMedalImage("gold.png", "1"));
                medalStack.Children.Add(CreateMedalImage("silver.png", "2"));
                medalStack.Children.Add(CreateMedalImage("bronze.png", "3"));
                nameStack.Children.Add(medalStack);

                return nameStack;
            }

            /// <summary>
            /// Medal shown when the cup result equals the given place
            /// </summary>
            private Image CreateMedalImage(string source, string place)
            {
                var image = new Image
                {
                    Margin = new Thickness(0),
                    HeightRequest = 16,
                    Source = source,
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                // For the gold medal the parameter becomes "true,false,1".
                image.SetBinding(VisualElement.IsVisibleProperty, IsEqualBinding("Team.__Cup_Result", "true,false," + place));
                return image;
            }

            private Binding IsEqualBinding(string path, string parameter)
            {
                // The converter is looked up again on every call. If "IsEqual" is not found, the
                // cast gives null and the binding has no converter.
                return new Binding(path, converter: (IValueConverter)FindResource("IsEqual"), converterParameter: parameter);
            }

            /// <summary>
            /// Look up a resource in the parent elements, then in the application
            /// </summary>
            private object FindResource(string key)
            {
                object value;
                // parentValues is searched in order, so the first element holding the key wins
                // over later ones and over the application.
                foreach (var parent in parentValues)
                {
                    // Entries that are not VisualElements, or that have no Resources, are skipped.
                    var element = parent as VisualElement;
                    if (element != null && element.Resources != null && element.Resources.TryGetValue(key, out value))
                        return value;
                }

                // Application-level resources are only a fallback, used when no entry in
                // parentValues has the key.
                if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                    return value;

                // Callers cast this result directly, so null reaches Style and converter
                // properties as null and makes the Color cast throw.
                return null;
            }

            /// <summary>
            /// Look up a named element in the name scopes of the parent elements
            /// </summary>
            private object FindReference(string name)
            {
                foreach (var parent in parentValues)
                {
                    var bindable = parent as BindableObject;
                    // Entries that are not BindableObjects, or that have no name scope set, give
                    // null and the search goes on.
                    var scope = bindable != null ? NameScope.GetNameScope(bindable) : null;
                    var found = scope != null ? scope.FindByName(name) : null;
                    if (found != null)
                        return found;
                }

                // When no scope holds the name, null is used as the binding source for
                // ShowScoreMode.
                return null;
            }
        }
    }
}
