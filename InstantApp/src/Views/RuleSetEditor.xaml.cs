/*
 * Page for a RuleSet; Model exposes the BindingContext as a RuleSet, or null when the context is
 * another type.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using InstantClientLogic.Model;
using Acr.UserDialogs;

namespace InstantApp.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RuleSetEditor : ContentPage
	{
		public RuleSetEditor ()
		{
			InitializeComponent();
		}

        public RuleSet Model { get { return BindingContext as RuleSet; } }
	}
}
