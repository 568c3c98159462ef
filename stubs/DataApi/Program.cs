// Stands in for the instantLIGA data server: written from the app's service calls (InstantClientLogic.Services).
using System;
using System.Threading;
using InstantClientLogic.Model;

namespace DataApi
{
    public class Program
    {
        /// <summary>
        /// dotnet run --project stubs/DataApi -- [--url http://127.0.0.1:5080] [--startup "Title|Body|false"]
        /// </summary>
        public static void Main(string[] args)
        {
            string url = Environment.GetEnvironmentVariable("DATAAPI_URL") ?? "http://127.0.0.1:5080";
            string startup = Environment.GetEnvironmentVariable("DATAAPI_STARTUP");
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--url") url = args[i + 1];
                if (args[i] == "--startup") startup = args[i + 1];
            }
            var server = DataServer.Start(url);
            if (!string.IsNullOrEmpty(startup))
            {
                var p = startup.Split('|');
                server.StartupMessage = new StartupMsg { Title = p[0], Body = p.Length > 1 ? p[1] : "", Blocking = p.Length > 2 ? p[2] : "false" };
            }
            Console.WriteLine("Data server at " + server.Url + " (Ctrl+C stops it)");
            var done = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, a) => { a.Cancel = true; done.Set(); };
            done.WaitOne();
            server.Stop();
        }
    }
}
