/*
 * Code-behind for a stat tile holding a caption, a number and an image; each setter writes
 * straight into the named XAML child and makes it visible. Setting Image hides the number.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using InstantClientLogic.Model;
using InstantClientLogic.Helpers;
using Xamarin.Forms.Internals;
using System.Runtime.CompilerServices;

namespace InstantApp.Views.Controls
{
    [XamlFilePath("Views/Controls/StatCell.xaml")]
    public partial class StatCell : ContentView
    {
        public StatCell () { InitializeComponent(); }
		
		/// <summary>
		/// Reads the current event's planning status anew on every access; nothing here stores it.
		/// </summary>
		public bool isPlanning => Handler.Current.Event.IsStatusPlan;

		public string Text { set { txt.Text = value; txt.IsVisible = true; } }
		public Color TextColor { set {  txt.TextColor = value; } }
	
		public string Number
		{	set 
			{ 
                num.Text = value;
                num.IsVisible = true;
                // Font shrinks with length: "1234" gets 32, "123456" gets 32 and then 22; three
                // characters or fewer keep the XAML size.
                if (num.Text.Length > 3)
                {
                    num.FontSize = 32;
                }
                if (num.Text.Length > 5)
                {
                    num.FontSize = 22;
                }
            }
		}
		public Color NumberColor
		{	set 
            { 
                num.TextColor = value; 
            }
        }

		public string Image { 
			set 
			{ 
				img.Source = value; 
				img.IsVisible = true;
				// An image tile shows the image with a small, plain caption, so the number is
				// hidden.
				txt.FontSize=Device.GetNamedSize(NamedSize.Small, typeof(Label));
				txt.FontAttributes = FontAttributes.None;

				num.IsVisible=false;
			} 
		}

    }

}
