/*
 * Wraps a title label, an optional help label and a text entry in one reusable view, and exposes
 * the entry's text through a two-way bindable property. Text typed into the entry is written back
 * to ValueTextProperty and announced through OnTextChanged. Values set on the property from
 * outside are copied into the entry by a static change callback. A second bindable property
 * switches the entry's enabled styling, and the keyboard, error colour and completion event are
 * passed through to the inner entry.
 */
using System;

using Xamarin.Forms;
using System.ComponentModel;

namespace InstantApp.Views.Controls
{
    public partial class EntryLableView : ContentView
    {
        public delegate void TextChanged(object sender, PropertyChangedEventArgs e);

        /// <summary>
        /// The TwoWay default lets bindings receive typed text without extra setup, and the
        /// empty-string default means an unbound view starts blank.
        /// </summary>
        public static readonly BindableProperty ValueTextProperty =   BindableProperty.Create(propertyName: "ValueText", returnType: typeof(string), declaringType: typeof(EntryLableView), defaultValue: "", defaultBindingMode: BindingMode.TwoWay, propertyChanged: ValueTextPropertyChanged);
        public static readonly BindableProperty IsEntryEnabledProperty = BindableProperty.Create(propertyName: "IsEntryEnabled", returnType: typeof(bool), declaringType: typeof(EntryLableView), defaultValue: true, defaultBindingMode: BindingMode.OneWay, propertyChanged: IsEntryEnabledChanged);



        public EntryLableView ()
		{
            
			InitializeComponent ();
			

		}

        public void Focus()
        {
            entryValueText.Focus();
        }

        public string Title
        {
            get
            {
                return lblTitle.Text;
            }

            set
            {
                lblTitle.Text = value;
            }
        }

        public string Help
        {
            get
            {
                return lblHelp.Text;
            }

            set
            {

                lblHelp.Text = value;
                // The help label is hidden when the value is null or empty, so it leaves no empty
                // line.
                lblHelp.IsVisible = String.IsNullOrEmpty( value) == false;
            }
        }


        public string ValueText
        {
            set
            {

                // It writes only when the entry's text differs, so assigning the current value
                // changes nothing and raises no events.
                if (entryValueText.Text != value)
                {
                    SetValue(ValueTextProperty, value);
                    entryValueText.Text = value;
                }
                
            }
            get
            {
                return (string)GetValue(ValueTextProperty);
            }

        }


        private static void ValueTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            
            EntryLableView card = (EntryLableView)bindable;
            // This runs for every change to the property, whether it comes from a binding or from
            // SetValue. When the change started from typing, the entry already holds this text.
            card.entryValueText.Text = (string)newValue;
        }

        private void Handle_PropertyChanged(object sender, TextChangedEventArgs e)
        {
            if (OnTextChanged != null)
            {
                // Subscribers are notified before SetValue below runs, so reading ValueText inside
                // a handler still returns the previous value.
                OnTextChanged(sender, new PropertyChangedEventArgs("Text"));
            }

           
            SetValue(ValueTextProperty, entryValueText.Text);
        }





        public bool IsEntryEnabled
        {
            set {
                entryValueText.IsEnabled = value;

                // A disabled entry gets a grey background and 30% opacity; an enabled one gets
                // white at full opacity.
                entryValueText.BackgroundColor = value? Color.White: Color.FromHex( "#E7E7E7");

                entryValueText.Opacity = value? 1: 0.3;

            }
            get { return entryValueText.IsEnabled; }
        }



        private static void IsEntryEnabledChanged(BindableObject bindable, object oldValue, object newValue)
        {
            bool isEnabled = (bool)newValue;
            EntryLableView card = (EntryLableView)bindable;
            // This goes through the property setter, so binding and direct assignment apply the
            // same styling.
            card.IsEntryEnabled = isEnabled;

        }


        public string Keyboard
        {
            set
            {
                var  keyboardConverter = new KeyboardTypeConverter();
                // The string is parsed the way the Keyboard attribute is parsed in XAML, for
                // example "Numeric".
                entryValueText.Keyboard = (Keyboard)keyboardConverter.ConvertFromInvariantString(value);
            }
            get {
              return  entryValueText.Keyboard.ToString();
            }
        }


        public bool IsError
        {
            set
            {
              // Setting this to false restores white even when the entry is disabled.
              entryValueText.BackgroundColor =   value ? Color.PaleVioletRed : Color.White;
            
            }
        }


        public event EventHandler Completed;


        void InternalOnCompleted(object sender, EventArgs e)
        {
            // The sender and arguments are passed on unchanged.
            if (Completed != null)
                Completed(sender, e);
        }


        /// <summary>
        /// This is raised with the property name "Text" for each change to the entry's text.
        /// </summary>
        public event TextChanged OnTextChanged;
	}
}
