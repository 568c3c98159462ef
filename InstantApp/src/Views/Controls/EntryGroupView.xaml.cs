/*
 * Code-behind for a compiled XAML view that shows its Title in a label.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace InstantApp.Views.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EntryGroupView : ContentView
    {
        public EntryGroupView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Passes straight through to lblTitle's text, with no backing field or bindable property.
        /// </summary>
        public string Title
        {
            get => lblTitle.Text;
            set
            {
                lblTitle.Text = value;
            }
        }
    }
}
