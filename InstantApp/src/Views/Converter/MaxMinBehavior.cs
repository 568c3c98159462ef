/*
 * Marks an EntryLableView as in error whenever its text is not an integer inside an inclusive
 * range, by default 0 to 1,000,000,000. Attaching subscribes to the view's OnTextChanged event and
 * detaching removes the handler. Every text change rewrites the view's IsError flag.
 */
using System;
using Xamarin.Forms;
using InstantApp.Views;
using InstantApp.Views.Controls;


namespace InstantApp.Views.Converter
{
    public class MaxMinBehavior : Behavior<EntryLableView>
    {
		/// <summary>
		/// The attached view, whose IsError flag each text change sets.
		/// </summary>
		EntryLableView theCrtl;

		public static BindableProperty maxVal = BindableProperty.Create("MaxMinBehavior", typeof(int),typeof(MaxMinBehavior), 0,BindingMode.TwoWay);
		public static BindableProperty minVal = BindableProperty.Create("MaxMinBehavior", typeof(int), typeof(MaxMinBehavior), 0, BindingMode.TwoWay);

		public MaxMinBehavior()
        {
			MaxValue = 1000000000;
			MinValue = 0;
			
		}


        public int MaxValue
        {
			get { return (int)GetValue(MaxMinBehavior.maxVal); }
			set { SetValue(MaxMinBehavior.maxVal, value); }
        }
        public int MinValue
		{
			get { return (int)GetValue(MaxMinBehavior.minVal); }
			set { SetValue(MaxMinBehavior.minVal, value); }
		}

        protected override void OnAttachedTo(EntryLableView entry)
        {
			theCrtl = entry;
			entry.OnTextChanged += OnTextChanged;
        }

		protected override void OnDetachingFrom(EntryLableView entry)
		{
			theCrtl = entry;
			entry.OnTextChanged -= OnTextChanged;
		}

		void OnTextChanged(object sender, System.ComponentModel.PropertyChangedEventArgs  e)
		{
			// A failed parse leaves idat at 0, but isError is already true. The bounds are
			// inclusive, so with the defaults "0" and "1000000000" pass while "-1" fails.
			bool isError = !int.TryParse(((Entry)sender).Text, out int idat);

			if (idat > MaxValue || idat < MinValue)
			{
				isError = true;
			}
				theCrtl.IsError = isError;
		}
    }
}
