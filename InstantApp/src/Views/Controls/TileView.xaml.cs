/*
 * A tile control whose settable properties push text, images and visibility straight into named
 * child views. Its left, center and right tap handlers share one clicked flag, so only one tap is
 * handled at a time. Each tap plays a short scale animation, raises the event for that zone or
 * falls back to another zone's event, then clears the flag. Every constructed tile is recorded in
 * a static list of weak references.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace InstantApp.Views.Controls
{
    public partial class TileView : ContentView
    {
        /// <summary>
        /// Holds a weak reference to each tile built by the constructor, so listed tiles can still
        /// be collected. Entries are only ever added here, so anyone reading the list must handle
        /// targets that are gone.
        /// </summary>
        public static List<WeakReference<TileView>> List = new List<WeakReference<TileView>>();

        public TileView()
        {
            InitializeComponent();

            List.Add(new WeakReference<TileView>(this));
        }

        public string Group { get; set; }

        public string LeftImage { set { imgLeft.Source = value; } }

        public string PreHeading { set { lblPre.Text = value; } }
        public FormattedString PreHeadingFormatted { set { lblPre.FormattedText = value; } }

        public static readonly BindableProperty HeadingProperty = BindableProperty.Create("Heading", typeof(string), typeof(TileView), "test123123123123", BindingMode.OneWay, propertyChanged: headingPropertyChanged);
        public string Heading
        {
            set { SetValue(HeadingProperty, value); }
            get { return (string)GetValue(HeadingProperty); }
        }
        /// <summary>
        /// Copies the new Heading into lblHeading; a null value sets the label text to null.
        /// </summary>
        private static void headingPropertyChanged(BindableObject bindable, object oldValue, object newValue)

        {
            var tileView = (TileView)bindable;
            var str = newValue?.ToString();
            tileView.lblHeading.Text = str;
        }

        /// <summary>
        /// Setting a subheading also makes lblSub visible, whatever EnableCenterAction set earlier.
        /// </summary>
        public string SubHeading { set { lblSub.Text = value; lblSub.IsVisible = true; } }
        public FormattedString SubHeadingFormatted { set { lblSub.FormattedText = value;} }

        /// <summary>
        /// stackRight is shown only for a non-null, non-empty value, but stackCenter's row span
        /// drops to 1 on every set.
        /// </summary>
        public string RightImage { set { imgRight.Source = value; stackRight.IsVisible = !String.IsNullOrEmpty(value); Grid.SetRowSpan(stackCenter, 1); } }
        public Image RightImageView { get { return imgRight; } }
        /// <summary>
        /// imgSub is hidden only for null, so an empty string still leaves it visible.
        /// </summary>
        public string SubHeadingImage { set { imgSub.Source = value;imgSub.IsVisible = value == null ? false : true; } }

        /// <summary>
        /// Besides toggling the sub views, this flag decides whether OnCenter may raise the center
        /// event.
        /// </summary>
        public bool EnableCenterAction { set { imgSub.IsVisible = value; lblSub.IsVisible = value; _EnableCenterAction = value; } }

        private bool _EnableCenterAction;

        /// <summary>
        /// Shared by all three tap handlers, so a tap on any zone is ignored until the previous tap
        /// finishes.
        /// </summary>
        bool clicked = false;
        private event EventHandler _OnLeftClicked;
        public event EventHandler OnLeftClicked
        {
            add { _OnLeftClicked += value; }
            remove { _OnLeftClicked -= value; }
        }
        /// <summary>
        /// Falls back to the center event when no left handler is attached.
        /// </summary>
        private async void OnLeft(object sender, EventArgs e)
        {
            if (clicked == true) return;
            clicked = true;

            await ClickAnimation1();
            if (_OnLeftClicked != null)
                _OnLeftClicked(this, e);
            else if (_OnCenterClicked != null)
                _OnCenterClicked(this, e);
            await ClickAnimation2();
            clicked = false;
        }

        private event EventHandler _OnCenterClicked;
        public event EventHandler OnCenterClicked
        {
            add { _OnCenterClicked += value; }
            remove { _OnCenterClicked -= value; }
        }
        /// <summary>
        /// The order is center, then left, then right. For example, with _EnableCenterAction false
        /// and only a right handler attached, a center tap raises OnRightClicked.
        /// </summary>
        private async void OnCenter(object sender, EventArgs e)
        {
            if (clicked == true) return;
            clicked = true;

            await ClickAnimation1();
            if (_OnCenterClicked != null && _EnableCenterAction)
                _OnCenterClicked(this, e);
            else if (_OnLeftClicked != null)
                _OnLeftClicked(this, e);
            else if (_OnRightClicked != null)
                _OnRightClicked(this, e);
            await ClickAnimation2();
            clicked = false;
        }
        private event EventHandler _OnRightClicked;
        public event EventHandler OnRightClicked
        {
            add { _OnRightClicked += value; }
            remove { _OnRightClicked -= value; }
        }
        /// <summary>
        /// Falls back to the center event when no right handler is attached.
        /// </summary>
        private async void OnRight(object sender, EventArgs e)
        {            
            if (clicked == true) return;
            clicked = true;
            
            await ClickAnimation1();
            if (_OnRightClicked != null)
                _OnRightClicked(this, e);
            else if (_OnCenterClicked != null)
                _OnCenterClicked(this, e);
            await ClickAnimation2();
            clicked = false;
        }


        public Color TextColor
        {
            set
            {
                lblHeading.TextColor = value;
                lblPre.TextColor = value;
                lblSub.TextColor = value;                
            }
        }


        private async Task ClickAnimation1()
        {            
            // Scales up to 1.05 over 50 ms, then back to 1 over 50 ms, so handlers run about 100
            // ms after the tap.
            var task1 = this.ScaleTo(1.05, 50);            
            await Task.WhenAll(task1);
            var task3 = this.ScaleTo(1, 50);
            await Task.WhenAll(task3);
        }
        private async Task ClickAnimation2()
        {
        }

    }
}
