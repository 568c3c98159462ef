/*
 * Builds the match row of a list in code rather than XAML. CreateMatchTemplate returns a
 * DataTemplate whose factory builds a fresh two-row grid for each cell. The header row shows the
 * start time, field, tournament, display name and a LIVE marker. The second row shows the home
 * side, a colon, the away side and an edit pencil. Styles, converters and the row color come from
 * FindStaticResource, which searches this view's ancestors and then the application. Most bindings
 * read paths under "Match" on the cell's binding context, while IsFilterOnField and ShowEdit come
 * from the object in theView.
 */
using InstantApp.Views.Converter;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace InstantApp.Views.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MatchView : ContentView
	{
		/// <summary>
		/// Look up a static resource in this view, its parents and the application
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		object FindStaticResource(string key)
		{
			// Walks from this view up the Parent chain and returns the first match, so a key
			// defined closer to the view hides the same key further out. Ancestors that are not
			// VisualElement are skipped, but the walk still goes through them.
			for (Element element = this; element != null; element = element.Parent)
			{
				if (element is VisualElement visual && visual.Resources != null && visual.Resources.TryGetValue(key, out object value))
				{
					return value;
				}
			}

			// Falls back to the application dictionary only after every ancestor misses. The null
			// checks keep the lookup from throwing when no Application is running.
			if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out object appValue))
			{
				return appValue;
			}

			// Callers cast this result. A null becomes a null Style, but unboxing it as Color, as
			// the row background does, throws a NullReferenceException.
			return null;
		}

		/// <summary>
		/// Create a label with one of the list item styles
		/// </summary>
		/// <param name="styleKey"></param>
		/// <returns></returns>
		Label CreateStyledLabel(string styleKey)
		{
			// A missing key leaves the label with a null Style and default looks. A resource of
			// another type throws InvalidCastException here.
			return new Label
			{
				Style = (Style)FindStaticResource(styleKey)
			};
		}

		/// <summary>
		/// Template of a single match row in a list
		/// </summary>
		/// <returns></returns>
		internal DataTemplate CreateMatchTemplate()
		{
			// The factory runs once per cell the list creates, so every view and binding below is
			// new for each row. Resources are resolved when a cell is built, not when the template
			// is created.
			return new DataTemplate(() =>
			{
				// Copied into a local so every binding built in this cell uses the theView value
				// read at that moment.
				var theView = this.theView;
				// Each converter is looked up once per cell and shared by all the bindings below
				// that use it.
				var notNull = (IValueConverter)FindStaticResource("NotNull");
				var isEqual = (IValueConverter)FindStaticResource("IsEqual");

				// first row: time, field, tournament and name
				var startTimeLabel = CreateStyledLabel("listItemTextMinor");
				startTimeLabel.MinimumWidthRequest = 1024;
				// The date text comes from the FormatDate converter, with "short" passed to it as
				// the parameter.
				startTimeLabel.SetBinding(Label.TextProperty, new Binding("Match.StartTime", converter: (IValueConverter)FindStaticResource("FormatDate"), converterParameter: "short"));
				startTimeLabel.Margin = new Thickness(0);

				var fieldSeparatorLabel = new Label();
				// The separator, field name and filler are all shown only when Match._FieldId
				// passes the NotNull converter, so they appear and disappear together.
				fieldSeparatorLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Match._FieldId", converter: notNull));
				fieldSeparatorLabel.Style = (Style)FindStaticResource("listItemTextMinor");
				fieldSeparatorLabel.Text = " | ";
				fieldSeparatorLabel.Margin = new Thickness(0);

				var fieldLabel = new Label();
				fieldLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Match._FieldId", converter: notNull));
				fieldLabel.Style = (Style)FindStaticResource("listItemTextMinor");
				fieldLabel.SetBinding(Label.TextProperty, new Binding("Match.__FieldNameFromId"));
				fieldLabel.Margin = new Thickness(0);

				var tournamentSeparatorLabel = new Label { Text = " | " };
				// This visibility binds to theView instead of the row data, so changing
				// IsFilterOnField updates every row at once.
				tournamentSeparatorLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsFilterOnField", source: theView));
				tournamentSeparatorLabel.Style = (Style)FindStaticResource("listItemTextMinor");
				tournamentSeparatorLabel.Margin = new Thickness(0);

				var tournamentLabel = new Label();
				tournamentLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsFilterOnField", source: theView));
				tournamentLabel.Style = (Style)FindStaticResource("listItemTextMinor");
				tournamentLabel.SetBinding(Label.TextProperty, new Binding("Match.__TournamentNameFromId"));
				tournamentLabel.Margin = new Thickness(0);

				var fillerLabel = new Label();
				fillerLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Match._FieldId", converter: notNull));
				fillerLabel.Style = (Style)FindStaticResource("listItemTextMinor");
				fillerLabel.Margin = new Thickness(0);
				// When visible, FillAndExpand takes up the spare width in the horizontal stack and
				// pushes the display name to the right edge.
				fillerLabel.HorizontalOptions = LayoutOptions.FillAndExpand;

				var displayNameLabel = CreateStyledLabel("listItemTextMinor");
				displayNameLabel.SetBinding(Label.TextProperty, new Binding("Match.DisplayName"));
				displayNameLabel.Margin = new Thickness(0);
				displayNameLabel.HorizontalTextAlignment = TextAlignment.End;
				displayNameLabel.HorizontalOptions = LayoutOptions.End;

				// Spacing is 0, so the " | " labels are the only gaps between the pieces.
				var infoStack = new StackLayout
				{
					Orientation = StackOrientation.Horizontal,
					Padding = new Thickness(0),
					HorizontalOptions = LayoutOptions.Fill,
					Spacing = 0,
					Margin = new Thickness(0)
				};
				infoStack.Children.Add(startTimeLabel);
				infoStack.Children.Add(fieldSeparatorLabel);
				infoStack.Children.Add(fieldLabel);
				infoStack.Children.Add(tournamentSeparatorLabel);
				infoStack.Children.Add(tournamentLabel);
				infoStack.Children.Add(fillerLabel);
				infoStack.Children.Add(displayNameLabel);

				var liveLabel = CreateStyledLabel("listItemTextMinor");
				liveLabel.FontAttributes = FontAttributes.Bold;
				// The localized text for the key LIVELbl is resolved once per cell through
				// ResxExtension, with no service provider.
				liveLabel.Text = (string)new ResxExtension { Text = "LIVELbl" }.ProvideValue(null);
				liveLabel.HorizontalTextAlignment = TextAlignment.Center;
				liveLabel.HorizontalOptions = LayoutOptions.Center;
				// Visibility comes from the IsEqual converter comparing Match.State with the
				// parameter list. The score parts use the same list with DONE added.
				liveLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Match.State", converter: isEqual, converterParameter: "true,false,LIVE"));

				var headerStack = new StackLayout
				{
					Orientation = StackOrientation.Vertical,
					Padding = new Thickness(0),
					Spacing = 0,
					Margin = new Thickness(0)
				};
				// The header spans all three columns of row 0, so it sits above the home, colon
				// and away cells.
				Grid.SetRow(headerStack, 0);
				Grid.SetColumn(headerStack, 0);
				Grid.SetColumnSpan(headerStack, 3);
				headerStack.Children.Add(infoStack);
				headerStack.Children.Add(liveLabel);

				// second row, home side
				var homePinImage = new Image
				{
					Margin = new Thickness(0, -4, 10, 0),
					HeightRequest = 18,
					Source = ImageSource.FromFile("pin_s.png")
				};
				// The pin binds straight to a boolean, with no converter.
				homePinImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("Match.__IsHomePinned"));

				var homeNameLabel = new Label { VerticalOptions = LayoutOptions.CenterAndExpand };
				homeNameLabel.Style = (Style)FindStaticResource("listItemTextMajor");
				homeNameLabel.SetBinding(Label.TextProperty, new Binding("Match.TeamHomeName"));
				homeNameLabel.HorizontalOptions = LayoutOptions.EndAndExpand;
				homeNameLabel.HorizontalTextAlignment = TextAlignment.End;

				var homeNameStack = new StackLayout
				{
					Padding = new Thickness(0),
					Margin = new Thickness(0),
					VerticalOptions = LayoutOptions.CenterAndExpand,
					HorizontalOptions = LayoutOptions.FillAndExpand
				};
				homeNameStack.Children.Add(homeNameLabel);

				var homeScoreLabel = new Label { TextColor = Color.White };
				homeScoreLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Match.State", converter: isEqual, converterParameter: "true,false,LIVE,DONE"));
				homeScoreLabel.Style = (Style)FindStaticResource("listItemTextMajor");
				homeScoreLabel.FontAttributes = FontAttributes.Bold;
				homeScoreLabel.SetBinding(Label.TextProperty, new Binding("Match.ScoreHome"));
				homeScoreLabel.HorizontalTextAlignment = TextAlignment.Center;
				homeScoreLabel.HorizontalOptions = LayoutOptions.End;
				homeScoreLabel.Margin = new Thickness(0);

				// Opacity on the box also fades the white score label inside it. The stack and the
				// label share one visibility binding.
				var homeScoreStack = new StackLayout
				{
					Padding = new Thickness(3),
					Margin = new Thickness(4, 0, 0, 0),
					BackgroundColor = Color.Black,
					Opacity = 0.5,
					VerticalOptions = LayoutOptions.Center,
					HorizontalOptions = LayoutOptions.Center
				};
				homeScoreStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("Match.State", converter: isEqual, converterParameter: "true,false,LIVE,DONE"));
				homeScoreStack.Children.Add(homeScoreLabel);

				// EndAndExpand pushes the home side toward the colon. The children go pin, name,
				// score, so the score sits next to the colon, and the away side mirrors this
				// order.
				var homeStack = new StackLayout
				{
					Orientation = StackOrientation.Horizontal,
					HorizontalOptions = LayoutOptions.EndAndExpand,
					Padding = new Thickness(0),
					Spacing = 0,
					Margin = new Thickness(0)
				};
				Grid.SetRow(homeStack, 1);
				Grid.SetColumn(homeStack, 0);
				homeStack.Children.Add(homePinImage);
				homeStack.Children.Add(homeNameStack);
				homeStack.Children.Add(homeScoreStack);

				// second row, separator
				var colonLabel = CreateStyledLabel("listItemTextMajor");
				// Column 1 is the fixed 6-unit column between the two star columns.
				Grid.SetRow(colonLabel, 1);
				Grid.SetColumn(colonLabel, 1);
				colonLabel.FontAttributes = FontAttributes.Bold;
				colonLabel.Text = ":";
				colonLabel.HorizontalTextAlignment = TextAlignment.Center;
				colonLabel.HorizontalOptions = LayoutOptions.Center;
				colonLabel.Margin = new Thickness(0);

				// second row, away side
				var awayScoreLabel = new Label { TextColor = Color.White };
				awayScoreLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Match.State", converter: isEqual, converterParameter: "true,false,LIVE,DONE"));
				awayScoreLabel.Style = (Style)FindStaticResource("listItemTextMajor");
				awayScoreLabel.FontAttributes = FontAttributes.Bold;
				awayScoreLabel.SetBinding(Label.TextProperty, new Binding("Match.ScoreAway"));
				awayScoreLabel.HorizontalTextAlignment = TextAlignment.Start;
				awayScoreLabel.HorizontalOptions = LayoutOptions.Start;
				awayScoreLabel.Margin = new Thickness(0);

				var awayScoreStack = new StackLayout
				{
					Padding = new Thickness(3),
					Margin = new Thickness(0, 0, 4, 0),
					BackgroundColor = Color.Black,
					Opacity = 0.5,
					VerticalOptions = LayoutOptions.Center,
					HorizontalOptions = LayoutOptions.Center
				};
				awayScoreStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("Match.State", converter: isEqual, converterParameter: "true,false,LIVE,DONE"));
				awayScoreStack.Children.Add(awayScoreLabel);

				var awayNameLabel = new Label { VerticalOptions = LayoutOptions.CenterAndExpand };
				awayNameLabel.Style = (Style)FindStaticResource("listItemTextMajor");
				awayNameLabel.SetBinding(Label.TextProperty, new Binding("Match.TeamAwayName"));
				// StartAndExpand mirrors the home name, keeping the away name next to its score.
				awayNameLabel.HorizontalOptions = LayoutOptions.StartAndExpand;
				awayNameLabel.HorizontalTextAlignment = TextAlignment.Start;

				var awayNameStack = new StackLayout
				{
					Padding = new Thickness(0),
					Margin = new Thickness(0),
					VerticalOptions = LayoutOptions.FillAndExpand,
					HorizontalOptions = LayoutOptions.FillAndExpand
				};
				awayNameStack.Children.Add(awayNameLabel);

				var awayPinImage = new Image
				{
					Margin = new Thickness(10, -4, 0, 0),
					HeightRequest = 18,
					Source = ImageSource.FromFile("pin_s.png")
				};
				awayPinImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("Match.__IsAwayPinned"));

				var awayStack = new StackLayout
				{
					Orientation = StackOrientation.Horizontal,
					HorizontalOptions = LayoutOptions.StartAndExpand,
					Padding = new Thickness(0),
					Spacing = 0,
					Margin = new Thickness(0)
				};
				Grid.SetRow(awayStack, 1);
				Grid.SetColumn(awayStack, 2);
				awayStack.Children.Add(awayScoreStack);
				awayStack.Children.Add(awayNameStack);
				awayStack.Children.Add(awayPinImage);

				// edit marker
				var stackResult = new StackLayout
				{
					StyleId = "stackResult",
					Margin = new Thickness(0)
				};
				// Shares row 1, column 2 with awayStack. It is added to the grid later, so the
				// pencil draws over the away side, pulled in by its negative margin.
				Grid.SetRow(stackResult, 1);
				Grid.SetColumn(stackResult, 2);
				// Shown only while theView's ShowEdit is true.
				stackResult.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowEdit", source: theView));
				stackResult.Padding = new Thickness(0);
				stackResult.Children.Add(new Image
				{
					VerticalOptions = LayoutOptions.Center,
					HorizontalOptions = LayoutOptions.End,
					Margin = new Thickness(-20, -9, 4, 0),
					HeightRequest = 18,
					Source = ImageSource.FromFile("pencil_b.png"),
					Opacity = 0.6
				});

				var grid = new Grid
				{
					HorizontalOptions = LayoutOptions.FillAndExpand,
					Padding = new Thickness(2)
				};
				// Both rows size to their content. The two star columns split the remaining width
				// equally, so the halves stay symmetric around the colon.
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(6) });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
				// The row and column values set with Grid.SetRow and Grid.SetColumn earlier take
				// effect when the views are added here.
				grid.Children.Add(headerStack);
				grid.Children.Add(homeStack);
				grid.Children.Add(colonLabel);
				grid.Children.Add(awayStack);
				grid.Children.Add(stackResult);

				// The vertical margin of 2 separates neighbouring rows, and the listItemColor
				// resource paints each row's background.
				var itemStack = new StackLayout
				{
					Margin = new Thickness(0, 2),
					Padding = new Thickness(6, 2),
					Orientation = StackOrientation.Vertical,
					Spacing = 0,
					BackgroundColor = (Color)FindStaticResource("listItemColor"),
					VerticalOptions = LayoutOptions.Start
				};
				itemStack.Children.Add(grid);

				// ViewCell is the cell type the list needs, with the padded stack as its content.
				return new ViewCell { View = itemStack };
			});
		}

    }
}
