using System;
using System.Diagnostics;
using System.IO;
using DataApi;
using Device;
using InstantClientLogic.Model;
using Xamarin.Forms.Internals;

namespace InstantApp.Tests
{
    /// <summary>
    /// A data server and a phone with an empty data folder; each test starts the phone when its server is ready.
    /// </summary>
    public abstract class AppTest : IDisposable
    {
        protected DataServer Server;
        protected Phone Phone;
        /// <summary>
        /// The GUID gives each test its own data folder, so no saved event or pin carries over;
        /// Dispose deletes it with all its contents.
        /// </summary>
        private string _folder = Path.Combine(Path.GetTempPath(), "InstantApp.Tests." + Guid.NewGuid().ToString("N"));

        protected AppTest()
        {
            Directory.CreateDirectory(_folder);
            // Port 0 asks the system for a free port, and the phone reaches the server only
            // through Server.Url.
            Server = DataServer.Start("http://127.0.0.1:0");
            Phone = new Phone(Server.Url, _folder);
        }

        /// <summary>
        /// Starts the phone and opens the seeded event (Handler.Current.Event) by typing its id; returns the event.
        /// </summary>
        protected iLEvent Open()
        {
            var e = Handler.Current.Event;
            Phone.Start();
            Phone.WaitFor("== ListEvent");
            Phone.Type("searchBox", e._id);
            return e;
        }

        /// <summary>
        /// Opens the seeded event and logs in as its admin; the phone shows AdminHome.
        /// </summary>
        protected void Login(string pin)
        {
            Open();
            Phone.Tap("imgLeft");
            Phone.Tap("Administrator Menu");
            Phone.Type("login", Fixture.Email);
            Phone.Type("txtPin", pin);
            Phone.Tap("btnOK");
        }

        /// <summary>
        /// Runs the UI until the screen no longer shows text (a notification hides after a few seconds).
        /// </summary>
        protected bool Gone(string text)
        {
            var clock = Stopwatch.StartNew();
            // Bounded at 10 seconds, so a notification that never hides makes this return false
            // instead of hanging.
            while (Phone.Screen.Contains(text) && clock.ElapsedMilliseconds < 10000)
                DeviceHost.RunUntilIdle(50, 500);
            return !Phone.Screen.Contains(text);
        }

        public void Dispose()
        {
            // The phone quits before its server stops, and the folder goes last, once the phone
            // that writes to it is gone.
            Phone.Quit();
            Server.Stop();
            Directory.Delete(_folder, true);
        }
    }
}
