// Stands in for Xamarin.Forms' Device, OnPlatform/OnIdiom and animations (Animation, Easing, ViewExtensions),
// written from InstantApp's callers. This phone is an Android phone; work for the UI thread goes through DeviceHost;
// view animations set their final value at once, a committed Animation finishes after its length.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static partial class Device
    {
        public const string iOS = "iOS";
        public const string Android = "Android";
        public const string UWP = "UWP";

        public static string RuntimePlatform
        {
            get { return Android; }
        }

        public static void BeginInvokeOnMainThread(Action action)
        {
            DeviceHost.Post(action);
        }

        /// <summary>Font sizes of the named sizes as an Android phone shows them.</summary>
        public static double GetNamedSize(NamedSize size, Type targetElementType)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                default: return 14;
            }
        }
    }

    [ContentProperty("Value")]
    public partial class On
    {
        [TypeConverter(typeof(ListStringTypeConverter))]
        public IList<string> Platform { get; set; }
        public object Value { get; set; }
    }

    /// <summary>A value per platform; this phone takes the Android one (else Default).</summary>
    [ContentProperty("Platforms")]
    public partial class OnPlatform<T>
    {
        public IList<On> Platforms { get; } = new List<On>();
        public T Default { get; set; }
        public T Android { get; set; }
        public T iOS { get; set; }

        public T Value
        {
            get
            {
                var on = Platforms.FirstOrDefault(o => o.Platform != null && o.Platform.Contains(Device.RuntimePlatform));
                if (on != null)
                    return (T)TypeConversion.ConvertTo(on.Value, typeof(T));
                return !Equals(Android, default(T)) ? Android : Default;
            }
        }

        public static implicit operator T(OnPlatform<T> onPlatform)
        {
            return onPlatform.Value;
        }
    }

    /// <summary>A value per idiom; this phone takes the Phone one (else Default).</summary>
    public partial class OnIdiom<T>
    {
        public T Phone { get; set; }
        public T Tablet { get; set; }
        public T Default { get; set; }

        public T Value
        {
            get { return Equals(Phone, default(T)) ? Default : Phone; }
        }

        public static implicit operator T(OnIdiom<T> onIdiom)
        {
            return onIdiom.Value;
        }
    }

    public partial interface IAnimatable
    {
    }

    /// <summary>Animations finish at once here, so an easing is only its name.</summary>
    public partial class Easing
    {
        private Easing()
        {
        }

        public static readonly Easing CubicOut = new Easing();
        public static readonly Easing CubicInOut = new Easing();
    }

    /// <summary>
    /// An animation: on Commit each part that starts in the first half runs to its end value at once; the rest
    /// run to their end values, and finished is called, on the UI thread once the animation's length has passed.
    /// </summary>
    public partial class Animation
    {
        private readonly Action<double> _callback;
        private readonly double _end;
        private readonly List<Tuple<double, double, Animation>> _children = new List<Tuple<double, double, Animation>>();

        public Animation()
        {
        }

        public Animation(Action<double> callback, double start = 0, double end = 1, Easing easing = null)
        {
            _callback = callback;
            _end = end;
        }

        public Animation Add(double beginAt, double finishAt, Animation animation)
        {
            _children.Add(Tuple.Create(beginAt, finishAt, animation));
            return this;
        }

        private void RunToEnd()
        {
            _callback?.Invoke(_end);
        }

        public void Commit(IAnimatable owner, string name, uint rate = 16, uint length = 250, Easing easing = null,
            Action<double, bool> finished = null)
        {
            var early = _children.Where(c => c.Item1 < 0.5).ToList();
            var late = _children.Where(c => c.Item1 >= 0.5).ToList();
            foreach (var child in early)
                child.Item3.RunToEnd();
            Action rest = () =>
            {
                foreach (var child in late)
                    child.Item3.RunToEnd();
                RunToEnd();
                finished?.Invoke(1, false);
            };
            if (!DeviceHost.HasUiThread)
            {
                rest();
                return;
            }
            Timer timer = null;
            timer = new Timer(_ =>
            {
                timer.Dispose();
                DeviceHost.Post(rest);
            }, null, length, Timeout.Infinite);
        }
    }

    public static partial class ViewExtensions
    {
        private static Task<bool> Done()
        {
            return Task.FromResult(false);
        }

        public static Task<bool> ScaleTo(this VisualElement view, double scale, uint length = 250, Easing easing = null)
        {
            view.Scale = scale;
            return Done();
        }

        public static Task<bool> TranslateTo(this VisualElement view, double x, double y, uint length = 250, Easing easing = null)
        {
            view.TranslationX = x;
            view.TranslationY = y;
            return Done();
        }
    }
}
