// Stands in for Acr.UserDialogs, written from InstantApp's callers: the loading HUD is shown by the phone
// (DeviceHost.Hud holds its title until the returned dialog is hidden).
using System;
using Xamarin.Forms.Internals;

namespace Acr.UserDialogs
{
    public enum MaskType
    {
        Black
    }

    public partial interface IProgressDialog
    {
        void Hide();
    }

    public partial interface IUserDialogs
    {
        bool IsHudShowing { get; }
        IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null);
    }

    public static partial class UserDialogs
    {
        public static IUserDialogs Instance { get; } = new HudDialogs();
    }

    internal partial class HudDialogs : IUserDialogs
    {
        public bool IsHudShowing
        {
            get { return DeviceHost.Hud != null; }
        }

        public IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null)
        {
            if (show)
                DeviceHost.Hud = title ?? "Loading";
            return new Progress();
        }

        private partial class Progress : IProgressDialog
        {
            public void Hide()
            {
                DeviceHost.Hud = null;
            }
        }
    }
}
