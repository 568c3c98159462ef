/*
 * Looks up localized strings through ReX.Get, as plain text or through string.Format. A XAML
 * markup extension resolves its Text key the same way.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using InstantClientLogic.Helpers;


namespace InstantApp.Views.Converter
{
	public static class ResX
	{
		public static string Get (string resourceKey)
		{
			return ReX.Get(resourceKey);
		}

		public static string Format (string resourceKey, params object[] parameters)
		{
			return string.Format(Get(resourceKey), parameters);
		}

	}
	// You exclude the 'Extension' suffix when using in Xaml markup
	[ContentProperty("Text")]
	public class ResxExtension : IMarkupExtension
	{
		public string Text { get; set;}

		public object ProvideValue(IServiceProvider serviceProvider)
		{
			// An unset key yields an empty string rather than a lookup.
			if (Text == null)
				return "";
			return ResX.Get(Text);
		}
	}

}
