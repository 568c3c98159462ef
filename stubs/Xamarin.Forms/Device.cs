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
    public enum TargetIdiom
    {
        Unsupported,
        Phone,
        Tablet,
        Desktop,
        TV,
        Watch
    }

    public static partial class Device
    {
        public const string iOS = "iOS";
        public const string Android = "Android";
        public const string UWP = "UWP";

        private static readonly List<Timer> _timers = new List<Timer>();

        public static string RuntimePlatform
        {
            get { return Android; }
        }

        public static TargetIdiom Idiom
        {
            get { return TargetIdiom.Phone; }
        }

        public static bool IsInvokeRequired
        {
            get { return DeviceHost.HasUiThread && !DeviceHost.IsUiThread; }
        }

        public static void BeginInvokeOnMainThread(Action action)
        {
            DeviceHost.Post(action);
        }

        /// <summary>Calls back on the UI thread every interval for as long as the callback returns true.</summary>
        public static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            var busy = 0;
            timer = new Timer(_ =>
            {
                if (Interlocked.Exchange(ref busy, 1) == 1)
                    return;
                DeviceHost.Post(() =>
                {
                    if (callback())
                        Interlocked.Exchange(ref busy, 0);
                    else
                    {
                        timer.Dispose();
                        lock (_timers)
                            _timers.Remove(timer);
                    }
                });
            }, null, interval, interval);
            lock (_timers)
                _timers.Add(timer);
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
                case NamedSize.Caption: return 12;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Header: return 14;
                default: return 14;
            }
        }

        public static double GetNamedSize(NamedSize size, Element targetElement)
        {
            return GetNamedSize(size, targetElement?.GetType());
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
        public T WinPhone { get; set; }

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
        public T Desktop { get; set; }
        public T TV { get; set; }
        public T Watch { get; set; }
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
        void BatchBegin();
        void BatchCommit();
    }

    public partial class Easing
    {
        private readonly Func<double, double> _function;

        public Easing(Func<double, double> easingFunc)
        {
            _function = easingFunc;
        }

        public double Ease(double v)
        {
            return _function(v);
        }

        public static readonly Easing Linear = new Easing(x => x);
        public static readonly Easing SinIn = new Easing(x => 1 - Math.Cos(x * Math.PI / 2));
        public static readonly Easing SinOut = new Easing(x => Math.Sin(x * Math.PI / 2));
        public static readonly Easing SinInOut = new Easing(x => -Math.Cos(Math.PI * x) / 2 + 0.5);
        public static readonly Easing CubicIn = new Easing(x => x * x * x);
        public static readonly Easing CubicOut = new Easing(x => Math.Pow(x - 1, 3) + 1);
        public static readonly Easing CubicInOut = new Easing(x => x < 0.5 ? Math.Pow(x * 2, 3) / 2 : (Math.Pow((x - 1) * 2, 3) + 2) / 2);
    }

    /// <summary>
    /// An animation: on Commit each part that starts in the first half runs to its end value at once; the rest
    /// run to their end values, and finished is called, on the UI thread once the animation's length has passed.
    /// </summary>
    public partial class Animation
    {
        private readonly Action<double> _callback;
        private readonly double _start;
        private readonly double _end;
        private readonly Action _finished;
        private readonly List<Tuple<double, double, Animation>> _children = new List<Tuple<double, double, Animation>>();

        public Animation()
        {
        }

        public Animation(Action<double> callback, double start = 0, double end = 1, Easing easing = null, Action finished = null)
        {
            _callback = callback;
            _start = start;
            _end = end;
            _finished = finished;
        }

        public Animation Add(double beginAt, double finishAt, Animation animation)
        {
            _children.Add(Tuple.Create(beginAt, finishAt, animation));
            return this;
        }

        public Animation WithConcurrent(Animation animation, double beginAt = 0, double finishAt = 1)
        {
            return Add(beginAt, finishAt, animation);
        }

        private void RunToEnd()
        {
            _callback?.Invoke(_end);
            _finished?.Invoke();
        }

        public void Commit(IAnimatable owner, string name, uint rate = 16, uint length = 250, Easing easing = null,
            Action<double, bool> finished = null, Func<bool> repeat = null)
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

        public static Task<bool> FadeTo(this VisualElement view, double opacity, uint length = 250, Easing easing = null)
        {
            view.Opacity = opacity;
            return Done();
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

        public static Task<bool> RotateTo(this VisualElement view, double rotation, uint length = 250, Easing easing = null)
        {
            view.Rotation = rotation;
            return Done();
        }

        public static Task<bool> LayoutTo(this VisualElement view, Rectangle bounds, uint length = 250, Easing easing = null)
        {
            view.Bounds = bounds;
            return Done();
        }

        public static void CancelAnimations(VisualElement view)
        {
        }
    }
}
