// Stand-in for the phone under Xamarin.Forms: the one UI thread, the dialogs waiting for an answer,
// the loading HUD and what was shared. The device (stubs/Device) drives these; not part of Xamarin's API.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Xamarin.Forms.Internals
{
    /// <summary>
    /// A dialog waiting for the user: an alert, an action sheet or a prompt.
    /// </summary>
    public class PendingDialog
    {
        public string Kind { get; internal set; }
        public string Title { get; internal set; }
        public string Message { get; internal set; }
        /// <summary>The buttons in order: accept (or the first choice) first, cancel last.</summary>
        public string[] Buttons { get; internal set; }
        internal Action<string> _answer;

        /// <summary>Answers with a button's text, or a prompt's typed text.</summary>
        public void Answer(string buttonOrText)
        {
            lock (DeviceHost.Dialogs)
                DeviceHost.Dialogs.Remove(this);
            DeviceHost.Post(() => _answer(buttonOrText));
        }
    }

    public static class DeviceHost
    {
        private class UiContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) { _queue.Add(() => d(state)); }
            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsUiThread) { d(state); return; }
                using (var done = new ManualResetEventSlim())
                {
                    _queue.Add(() => { try { d(state); } finally { done.Set(); } });
                    done.Wait();
                }
            }
            public override SynchronizationContext CreateCopy() { return this; }
        }

        private static BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private static UiContext _context = new UiContext();
        private static int _uiThreadId = -1;

        /// <summary>Dialogs waiting for an answer, oldest first.</summary>
        public static List<PendingDialog> Dialogs { get; } = new List<PendingDialog>();
        /// <summary>The loading HUD's text while it is shown, else null.</summary>
        public static string Hud { get; set; }
        /// <summary>Texts handed to the phone's share sheet.</summary>
        public static List<string> Shared { get; } = new List<string>();
        /// <summary>Exceptions that reached the UI loop unhandled.</summary>
        public static List<Exception> Errors { get; } = new List<Exception>();

        public static bool IsUiThread { get { return Thread.CurrentThread.ManagedThreadId == _uiThreadId; } }

        /// <summary>Whether a thread was made the UI thread (work from other threads is then posted to it).</summary>
        public static bool HasUiThread { get { return _uiThreadId != -1; } }

        /// <summary>Makes the calling thread the UI thread.</summary>
        public static void InstallUiThread()
        {
            _uiThreadId = Thread.CurrentThread.ManagedThreadId;
            SynchronizationContext.SetSynchronizationContext(_context);
        }

        public static SynchronizationContext UiSynchronizationContext { get { return _context; } }

        /// <summary>Queues work for the UI thread.</summary>
        public static void Post(Action action) { _queue.Add(action); }

        /// <summary>
        /// Runs the UI thread's work (on the calling thread, which must be the UI thread) until nothing
        /// has been queued for quietMs, or timeoutMs has passed. Returns false on time-out.
        /// </summary>
        public static bool RunUntilIdle(int quietMs = 150, int timeoutMs = 15000)
        {
            var clock = Stopwatch.StartNew();
            while (clock.ElapsedMilliseconds < timeoutMs)
            {
                if (!_queue.TryTake(out var action, quietMs))
                    return true;
                try { action(); }
                catch (Exception ex) { lock (Errors) Errors.Add(ex); }
            }
            return false;
        }

        /// <summary>Shows a dialog and calls answer on the UI thread when the device answers it.</summary>
        public static PendingDialog Show(string kind, string title, string message, string[] buttons, Action<string> answer)
        {
            var dialog = new PendingDialog { Kind = kind, Title = title, Message = message, Buttons = buttons, _answer = answer };
            lock (Dialogs)
                Dialogs.Add(dialog);
            return dialog;
        }
    }
}
