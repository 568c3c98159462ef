// Stands in for Xamarin.Forms' XamlFilePathAttribute (names a code-behind's XAML file), written from InstantApp's callers.
using System;

namespace Xamarin.Forms.Xaml
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed partial class XamlFilePathAttribute : Attribute
    {
        public XamlFilePathAttribute(string filePath = "")
        {
            FilePath = filePath;
        }

        public string FilePath { get; private set; }
    }
}
