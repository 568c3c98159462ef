/*
 * XAML markup extension that returns the ResX lookup for Text. When Text is null, it instead
 * returns a fixed not-found message with an empty key.
 */
using System;
using Xamarin.Forms.Xaml;

namespace InstantApp.Views.Converter
{
    public class ResxExtension : IMarkupExtension
    {
        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Text == null) return "ResX '" + Text + "' nicht gefunden";
            return ResX.Get(Text);
        }

        public string Text { get; set; }
    }
}
