using System;
using System.IO;
using DataApi;
using Device;

namespace InstantApp.Tests
{
    /// <summary>
    /// A data server and a phone with an empty data folder; each test starts the phone when its server is ready.
    /// </summary>
    public abstract class AppTest : IDisposable
    {
        protected DataServer Server;
        protected Phone Phone;
        private string _folder = Path.Combine(Path.GetTempPath(), "InstantApp.Tests." + Guid.NewGuid().ToString("N"));

        protected AppTest()
        {
            Directory.CreateDirectory(_folder);
            Server = DataServer.Start("http://127.0.0.1:0");
            Phone = new Phone(Server.Url, _folder);
        }

        public void Dispose()
        {
            Phone.Quit();
            Server.Stop();
            Directory.Delete(_folder, true);
        }
    }
}
