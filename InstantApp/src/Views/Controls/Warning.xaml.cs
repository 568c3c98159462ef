/*
 * A view that shows whatever message is assigned to Text and reports whether the current event has
 * plan status.
 */
using InstantApp.Views.Converter;
using InstantClientLogic.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace InstantApp.Views.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Warning : ContentView
    {
        public Warning()
        {
            InitializeComponent();
        }

        public bool isPlanning
        {
            get
            {
                // Read fresh on every get, so the value follows the current event.
                return Handler.Current.Event.IsStatusPlan;
            }
        }

        public string Text
        {
            set
            {
                // Text is write-only and stores nothing itself.
                txt.Text = value;
            }
        }
    }
}
