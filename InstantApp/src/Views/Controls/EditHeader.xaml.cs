/*
 * A header bar for edit pages that shows either a normal header or a confirm view, depending on
 * whether the data is modified, and either a save or a create button, depending on the mode. Left,
 * center and right taps go to attached handlers, falling back along a chain. When no handler is
 * attached, the tap reaches the enclosing page, found by walking up the parent chain. Save and
 * create run the enclosing EditView's task through CallService. CallService locks the buttons and
 * shows a spinner, pops the page on success and turns exceptions into error messages. The
 * enclosing page must be an EditView, or the casts in the save paths throw.
 */
using System;
using System.Diagnostics;
using Xamarin.Forms;
using InstantApp.Views.Converter;
using InstantApp.Views.Controls;
using System.Threading.Tasks;
using InstantClientLogic;
using InstantClientLogic.Helpers;

namespace InstantApp.Views
{
    public partial class EditHeader : ContentView
    {
        /// <summary>
        /// Binding changes reach the view through isModifiedPropertyChanged and the IsModified
        /// setter. Setting IsModified directly updates the view but leaves the bindable value
        /// unchanged.
        /// </summary>
        public static readonly BindableProperty IsModifiedProperty = BindableProperty.Create("IsModified", typeof(bool), typeof(EditHeader), false, BindingMode.OneWay, null, isModifiedPropertyChanged, null);
        /// <summary>
        /// The default is an empty string. Changes are pushed straight into lblHeading by
        /// headingPropertyChanged.
        /// </summary>
        public static readonly BindableProperty HeadingProperty = BindableProperty.Create("Heading", typeof(string), typeof(EditHeader), "", BindingMode.OneWay, null, headingPropertyChanged, null);

        private bool _IsModified;
        private bool _IsCreateMode;

        public bool BackOnSave { get; set; } = true;

        public EditHeader()
        {
            InitializeComponent();
        }

        public string Group { get; set; }

        public bool IsModified
        {
            get { return _IsModified; }
            set
            {
                _IsModified = value;
                // Exactly one of the two modes is visible at any time.
                HeaderMode.IsVisible = !_IsModified;
                ConfirmMode.IsVisible = _IsModified;
            }
        }

        static void isModifiedPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((EditHeader)bindable).IsModified = (bool)newValue;
        }

        public bool IsCreateMode
        {
            get { return _IsCreateMode; }
            set
            {
                _IsCreateMode = value;
                // Only one of the save and create buttons shows, so the tapped button already
                // matches the mode.
                btnSaveAction.IsVisible = !_IsCreateMode;
                btnCreateAction.IsVisible = _IsCreateMode;
            }
        }

        public string LeftImage { set { imgLeft.Source = value; } }

        public string PreHeading
        {
            set { lblPre.Text = value; }
        }

        public FormattedString PreHeadingFormatted
        {
            set { lblPre.FormattedText = value; }
        }

        public string Heading
        {
            get
            {
                return (string)GetValue(HeadingProperty);
            }
            set
            {
                SetValue(HeadingProperty, value);
            }
        }

        /// <summary>
        /// A null heading clears the label text.
        /// </summary>
        static void headingPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((EditHeader)bindable).lblHeading.Text = newValue?.ToString();
        }

        public string SubHeading
        {
            set { lblSub.Text = value; }
        }

        public FormattedString SubHeadingFormatted
        {
            set { lblSub.FormattedText = value; }
        }

        public string RightImage
        {
            set { imgRight.Source = value; }
        }

        public Image RightImageView
        {
            get { return imgRight; }
        }

        /// <summary>
        /// A null source hides the image, and any other value shows it.
        /// </summary>
        public string SubHeadingImage { set { imgSub.Source = value;imgSub.IsVisible = value != null; } }

        public bool ShowInfo { get; set; }

        event EventHandler _OnLeftClicked;
        public event EventHandler OnLeftClicked { add { _OnLeftClicked += value; } remove { _OnLeftClicked -= value; } }

        /// <summary>
        /// With no subscriber, the enclosing page's OnBack is called, so the left button acts as
        /// back by default.
        /// </summary>
        void OnLeft(object sender, EventArgs e)
        {
            if (_OnLeftClicked != null)
            {
                _OnLeftClicked(this, e);
            }
            else
            {
                GetPage().OnBack(this, null);
            }
        }

        event EventHandler _OnCenterClicked;
        public event EventHandler OnCenterClicked { add { _OnCenterClicked += value; } remove { _OnCenterClicked -= value; } }

        /// <summary>
        /// Fallback order is center subscribers, then left subscribers, then the page's OnBack.
        /// </summary>
        void OnCenter(object sender, EventArgs e)
        {
            if (_OnCenterClicked != null)
            {
                _OnCenterClicked(this, e);
            }
            else if (_OnLeftClicked != null)
            {
                _OnLeftClicked(this, e);
            }
            else
            {
                GetPage().OnBack(this, null);
            }
        }

        event EventHandler _OnRightClicked;
        public event EventHandler OnRightClicked { add { _OnRightClicked += value; } remove { _OnRightClicked -= value; } }

        /// <summary>
        /// Only right and then center subscribers are tried. With neither, the tap does nothing and
        /// never reaches the left handler or the page.
        /// </summary>
        void OnRight(object sender, EventArgs e)
        {
            if (_OnRightClicked != null)
            {
                _OnRightClicked(this, e);
            }
            else if (_OnCenterClicked != null)
            {
                _OnCenterClicked(this, e);
            }
        }

        /// <summary>
        /// Returns the nearest iLBasePage ancestor, starting from this control. If none is found,
        /// the loop ends at null and null is returned.
        /// </summary>
        iLBasePage GetPage()
        {
            Element elem = this;
            while (elem != null && !(elem is iLBasePage))
            {
                elem = elem.Parent;
            }
            return (iLBasePage)elem;
        }

        /// <summary>
        /// Chooses Create or Save by IsCreateMode, so one call covers both modes with the same
        /// locking and error handling as the buttons.
        /// </summary>
        public async Task OnCompleted(object sender, EventArgs e)
        {
            if(IsCreateMode)
            {
                await CallService(((EditView)GetPage()).Create);
            }
            else
            {
                await CallService(((EditView)GetPage()).Save);
            }
        }

        /// <summary>
        /// Always calls Save. The save button is only visible outside create mode.
        /// </summary>
        async void OnSaveAction(object sender, EventArgs e)
        {
            var page = (EditView)GetPage();

            await CallService(page.Save);
        }

        async void OnCreateAction(object sender, EventArgs e)
        {
            var page = (EditView)GetPage();
            await CallService(page.Create);
        }

        /// <summary>
        /// Swaps the right image for spinner2 while refreshing, and back again when set to false.
        /// </summary>
        public bool IsRefreshing
        {
            set
            {
                imgRight.IsVisible = !value;
                spinner2.IsVisible = value;
            }
        }

        /// <summary>
        /// Hides nothing and disables cancel, save and create before awaiting the task. This
        /// prevents a second tap from starting an overlapping call.
        /// </summary>
        public async Task CallService(Func<Task<bool>> serviceToCall)
        {
            spinner.IsVisible = true;
            btnCancel.IsEnabled = false;
            btnSaveAction.IsEnabled = false;
            btnCreateAction.IsEnabled = false;

            try
            {
                // A false result means the page declined the save. The controls are unlocked and
                // the page stays open with no message.
                if (await serviceToCall())
                {
                    if (ShowInfo)
                    {
                        NotificationCenter.ShowMessage(ResX.Get("SuccesTitle"), "", NotificationCenter.Info.Type.Success);
                    }
                    // The success message is shown before the pop. When BackOnSave is false, the
                    // page stays and is only unlocked at the end.
                    if (BackOnSave)
                    {
                        await Navigation.PopAsync();
                    }
                }
                else
                {
                    spinner.IsVisible = false;
                    btnCancel.IsEnabled = true;
                    btnSaveAction.IsEnabled = true;
                    btnCreateAction.IsEnabled = true;
                }
            }
            catch (Exception e)
            {
                // A timeout shows the no-connection warning and pauses an attached debugger.
                if (e is TimeoutException)
                {
                    NotificationCenter.ShowMessage(ResX.Get("ErrorTitle"), ResX.Get("NoInternetConnectionWrn"), NotificationCenter.Info.Type.Error);
                    Debugger.Break();
                }
                else
                {
                    if (e is UnauthorizedAccessException)
                    {
                        NotificationCenter.ShowMessage(ResX.Get("ErrorTitle"), ResX.Get("NotAllowedWrn"), NotificationCenter.Info.Type.Error);
                    }
                    else
                    {
                        // Access denied and invalid operation each get their own warning. Any
                        // other exception falls to the no-connection warning and a debugger break.
                        if (e is InvalidOperationException)
                        {
                            NotificationCenter.ShowMessage(ResX.Get("ErrorTitle"), ResX.Get("CannotBeChangedNowWrn"), NotificationCenter.Info.Type.Error);
                        }
                        else
                        {
                            NotificationCenter.ShowMessage(ResX.Get("ErrorTitle"), ResX.Get("NoInternetConnectionWrn"), NotificationCenter.Info.Type.Error);
                            Debugger.Break();
                        }
                    }
                }
            }
            // Reached after success, a false result or a handled exception, so the spinner is
            // hidden and the buttons are enabled again in each case.
            spinner.IsVisible = false;
            btnCancel.IsEnabled = true;
            btnSaveAction.IsEnabled = true;
            btnCreateAction.IsEnabled = true;
        }
    }
}
