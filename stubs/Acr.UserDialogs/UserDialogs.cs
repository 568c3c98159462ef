// Stands in for Acr.UserDialogs, written from InstantApp's callers: the loading HUD is shown by the phone
// (DeviceHost.Hud holds its title until the returned dialog is hidden or disposed).
using System;
using Xamarin.Forms.Internals;

namespace Acr.UserDialogs
{
    public enum MaskType
    {
        None,
        Clear,
        Black,
        Gradient
    }

    public partial interface IProgressDialog : IDisposable
    {
        string Title { get; set; }
        bool IsShowing { get; }
        void Show();
        void Hide();
    }

    public partial interface IUserDialogs
    {
        bool IsHudShowing { get; }
        IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null);
    }

    public static partial class UserDialogs
    {
        public static IUserDialogs Instance { get; set; } = new HudDialogs();
    }

    internal partial class HudDialogs : IUserDialogs
    {
        public bool IsHudShowing
        {
            get { return DeviceHost.Hud != null; }
        }

        public IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null)
        {
            var dialog = new Progress { Title = title ?? "Loading" };
            if (show)
                dialog.Show();
            return dialog;
        }

        private partial class Progress : IProgressDialog
        {
            public string Title { get; set; }

            public bool IsShowing
            {
                get { return DeviceHost.Hud != null; }
            }

            public void Show()
            {
                DeviceHost.Hud = Title;
            }

            public void Hide()
            {
                DeviceHost.Hud = null;
            }

            public void Dispose()
            {
                Hide();
            }
        }
    }
}
