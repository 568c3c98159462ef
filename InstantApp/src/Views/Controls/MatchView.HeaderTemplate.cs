/*
 * Builds the group-header cell template for MatchView's list: each header is a fixed-height
 * ViewCell holding a horizontal StackLayout with one small label bound to the group's "Heading"
 * property. The label's style is looked up in the control's own resources first, then in the
 * application's, so a local definition overrides an app-wide one.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace InstantApp.Views.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MatchView : ContentView
    {
        private DataTemplate CreateGroupHeaderTemplate()
        {
            // The factory runs once per header, so every group gets its own label and layout.
            return new DataTemplate(() =>
            {
                var heading = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    HorizontalTextAlignment = TextAlignment.Start
                };
                heading.Style = FindStyle("teamsListText");
                heading.SetBinding(Label.TextProperty, "Heading");
                // A directly set color takes precedence over any text color the style supplies.
                heading.TextColor = Color.Black;

                var stackTableHeading = new StackLayout
                {
                    StyleId = "stackTableHeading",
                    Opacity = 1d,
                    Margin = new Thickness(0d),
                    Padding = new Thickness(8d, 5d, 8d, 0d),
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Fill
                };
                stackTableHeading.Children.Add(heading);

                return new ViewCell
                {
                    StyleId = "grpHeaderTemplate",
                    Height = 24d,
                    View = stackTableHeading
                };
            });
        }

        private Style FindStyle(string key)
        {
            object value;
            if (Resources != null && Resources.TryGetValue(key, out value))
            {
                // If the key exists here but holds a non-Style value, this returns null without
                // consulting application resources.
                return value as Style;
            }
            if (Application.Current != null && Application.Current.Resources != null
                && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value as Style;
            }
            // A null style leaves the label with its default appearance.
            return null;
        }
    }
}
