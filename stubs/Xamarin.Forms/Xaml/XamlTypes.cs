// Stand-in for the public types of Xamarin.Forms.Xaml that the app and the loader use:
// markup extensions, the value-target service, the parse error and the XamlCompilation attribute.
using System;
using System.Xml;

namespace Xamarin.Forms.Xaml
{
    public interface IMarkupExtension
    {
        object ProvideValue(IServiceProvider serviceProvider);
    }

    public interface IMarkupExtension<out T> : IMarkupExtension
    {
        new T ProvideValue(IServiceProvider serviceProvider);
    }

    public interface IProvideValueTarget
    {
        object TargetObject { get; }
        object TargetProperty { get; }
    }

    public interface IRootObjectProvider
    {
        object RootObject { get; }
    }

    public partial class XamlParseException : Exception
    {
        public XamlParseException(string message, IXmlLineInfo xmlInfo, Exception innerException = null)
            : base(FormatMessage(message, xmlInfo), innerException)
        {
            XmlInfo = xmlInfo;
        }

        public IXmlLineInfo XmlInfo { get; private set; }

        // the x:Class whose XAML holds the fault
        internal string XamlClass { get; set; }

        /// <summary>
        /// Prefixed with XamlClass when set, unlike Xamarin.Forms, whose message has no such
        /// prefix.
        /// </summary>
        public override string Message
        {
            get { return XamlClass == null ? base.Message : XamlClass + ": " + base.Message; }
        }

        static string FormatMessage(string message, IXmlLineInfo xmlInfo)
        {
            if (xmlInfo == null || !xmlInfo.HasLineInfo())
                return message;
            return string.Format("Position {0}:{1}. {2}", xmlInfo.LineNumber, xmlInfo.LinePosition, message);
        }
    }

    [Flags]
    public enum XamlCompilationOptions
    {
        Skip = 1 << 0,
        Compile = 1 << 1
    }

    // AllowMultiple: the app joins partial classes whose parts each carry the attribute
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class, Inherited = false, AllowMultiple = true)]
    public sealed partial class XamlCompilationAttribute : Attribute
    {
        public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions)
        {
            XamlCompilationOptions = xamlCompilationOptions;
        }

        public XamlCompilationOptions XamlCompilationOptions { get; set; }
    }
}
