/*
 * Builds the row template for a list of reported results. CreateResultCell lays out one horizontal
 * row of labels: report time, home score, colon, away score, comment and reporter. Each label is
 * bound by property name to whatever BindingContext the cell receives. The three score labels
 * share a visibility rule from CreateStatusVisibleBinding. Every style, color and converter is
 * fetched through FindStaticResource, which checks this view's resources before the application's.
 */
using Xamarin.Forms;
using Xamarin.Essentials;
using InstantClientLogic.Services;
using Xamarin.Forms.Xaml;
using InstantApp.Views;
using Microsoft.AppCenter.Analytics;

namespace InstantApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResultEdit : EditView
    {
        /// <summary>
        /// Passed unchanged as the converter parameter to the "IsEqual" resource; what it means is
        /// decided by that converter.
        /// </summary>
        private const string StatusVisibleParameter = "true,false,LIVE,DONE";

        /// <summary>
        /// Each call creates a new cell with its own label instances, so rows never share views.
        /// </summary>
        private ViewCell CreateResultCell()
        {
            var cell = new ViewCell();

            // The outer layout supplies background and padding, and the inner one holds the
            // labels. "listBackgroundColor" must resolve, because a missing key yields null and
            // unboxing null to Color throws.
            var outerLayout = new StackLayout
            {
                BackgroundColor = (Color)FindStaticResource("listBackgroundColor"),
                Margin = new Thickness(0),
                Padding = new Thickness(4, 6, 4, 6),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            var innerLayout = new StackLayout
            {
                Margin = new Thickness(0),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // Every label uses the platform's Small named size, computed once here and reused.
            double smallFontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
            var majorTextStyle = (Style)FindStaticResource("listItemTextMajor");

            var reportedAtLabel = new Label
            {
                FontSize = smallFontSize,
                Opacity = 0.2,
                Style = majorTextStyle,
                HorizontalOptions = LayoutOptions.Start,
                LineBreakMode = LineBreakMode.NoWrap,
                MinimumWidthRequest = 200
            };
            // ReportedAt is shown through the "FormatDate" converter rather than as its raw value.
            reportedAtLabel.SetBinding(Label.TextProperty,
                new Binding("ReportedAt", converter: (IValueConverter)FindStaticResource("FormatDate")));
            innerLayout.Children.Add(reportedAtLabel);

            var scoreHomeLabel = new Label
            {
                FontSize = smallFontSize,
                FontAttributes = FontAttributes.Bold,
                Style = majorTextStyle,
                HorizontalOptions = LayoutOptions.Start,
                LineBreakMode = LineBreakMode.NoWrap,
                MinimumWidthRequest = 200
            };
            // Score visibility follows Status, so the home score, colon and away score always
            // appear or hide together.
            scoreHomeLabel.SetBinding(VisualElement.IsVisibleProperty, CreateStatusVisibleBinding());
            scoreHomeLabel.SetBinding(Label.TextProperty, new Binding("ScoreHome"));
            innerLayout.Children.Add(scoreHomeLabel);

            var separatorLabel = new Label
            {
                FontSize = smallFontSize,
                Style = majorTextStyle,
                Text = ":",
                HorizontalOptions = LayoutOptions.Start,
                LineBreakMode = LineBreakMode.NoWrap,
                MinimumWidthRequest = 200
            };
            // The colon's text is fixed, so only its visibility is bound.
            separatorLabel.SetBinding(VisualElement.IsVisibleProperty, CreateStatusVisibleBinding());
            innerLayout.Children.Add(separatorLabel);

            // The right margin of 10 keeps the away score apart from the comment text.
            var scoreAwayLabel = new Label
            {
                FontSize = smallFontSize,
                FontAttributes = FontAttributes.Bold,
                Style = majorTextStyle,
                Margin = new Thickness(0, 0, 10, 0),
                HorizontalOptions = LayoutOptions.Start,
                LineBreakMode = LineBreakMode.NoWrap,
                MinimumWidthRequest = 200
            };
            scoreAwayLabel.SetBinding(VisualElement.IsVisibleProperty, CreateStatusVisibleBinding());
            scoreAwayLabel.SetBinding(Label.TextProperty, new Binding("ScoreAway"));
            innerLayout.Children.Add(scoreAwayLabel);

            // FillAndExpand with WordWrap lets the comment take the remaining width and wrap,
            // while the other labels stay on one line.
            var commentLabel = new Label
            {
                FontSize = smallFontSize,
                Style = majorTextStyle,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                LineBreakMode = LineBreakMode.WordWrap
            };
            commentLabel.SetBinding(Label.TextProperty, new Binding("Comment"));
            innerLayout.Children.Add(commentLabel);

            // EndAndExpand pushes the reporter name to the right end of the row.
            var reportedByLabel = new Label
            {
                FontSize = smallFontSize,
                Opacity = 0.2,
                Style = majorTextStyle,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                LineBreakMode = LineBreakMode.NoWrap,
                MinimumWidthRequest = 200
            };
            reportedByLabel.SetBinding(Label.TextProperty, new Binding("ReportedBy"));
            innerLayout.Children.Add(reportedByLabel);

            outerLayout.Children.Add(innerLayout);
            cell.View = outerLayout;
            return cell;
        }

        /// <summary>
        /// Returns a new Binding on each call, each with the same path, converter and parameter.
        /// </summary>
        private Binding CreateStatusVisibleBinding()
        {
            return new Binding("Status",
                converter: (IValueConverter)FindStaticResource("IsEqual"),
                converterParameter: StatusVisibleParameter);
        }

        /// <summary>
        /// Searches this view's Resources first, then Application.Current.Resources. It returns
        /// null if the key is in neither or a dictionary is absent. The reference-type casts at the
        /// call sites then yield null rather than throwing.
        /// </summary>
        private object FindStaticResource(string key)
        {
            object value;
            if (Resources != null && Resources.TryGetValue(key, out value))
                return value;
            if (Application.Current != null && Application.Current.Resources != null
                && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
