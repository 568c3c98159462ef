// Stands in for the phone: a console where a person uses the app by typing (see "help").
// dotnet run --project stubs/Device -- [--api http://127.0.0.1:5080/api/] [--data <folder>] [--serve]
using System;
using System.Collections.Concurrent;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Device
{
    /// <summary>
    /// Runs the app in a console: environment variables give the API URL and data folder, and
    /// --api, --data or --serve (a data server started on port 0, whose URL is then used) override
    /// them. A background thread feeds typed lines into a queue, so the UI queue keeps running
    /// between lines and the screen is reprinted when it changes. Each line's first word picks a
    /// Phone call, and an exception prints only its message. Quitting or ending input cancels the
    /// reload timer and stops any server.
    /// </summary>
    public static class Program
    {
        private const string HELP =
            "tap X | type X = text | row N | toggle X | slide X 2 | pick X value | swipe X left | answer OK | back | link URL | quit\n" +
            "X is an x:Name or a text on the screen; an empty line shows the screen again.";

        public static int Main(string[] args)
        {
            var api = Environment.GetEnvironmentVariable("INSTANTAPP_DATAAPI");
            var data = Environment.GetEnvironmentVariable("INSTANTAPP_PROPERTIES");
            var serve = false;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--api")
                    api = args[++i];
                else if (args[i] == "--data")
                    data = args[++i];
                else if (args[i] == "--serve")
                    serve = true;
            }

            DataApi.DataServer server = null;
            if (serve)
            {
                server = DataApi.DataServer.Start("http://127.0.0.1:0");
                api = server.Url;
            }
            Console.WriteLine("Data server: " + (api = api ?? "http://127.0.0.1:5080/api/"));

            // the input comes on its own thread, so the app keeps running while the phone waits for it
            var lines = new BlockingCollection<string>();
            new Thread(() =>
            {
                string read;
                while ((read = Console.ReadLine()) != null)
                    lines.Add(read);
                lines.CompleteAdding();
            }) { IsBackground = true }.Start();

            var phone = new Phone(api, data);
            try
            {
                phone.Start();
                var shown = phone.Screen;
                Console.Write(shown + "> ");
                while (true)
                {
                    if (!lines.TryTake(out var line, 100))
                    {
                        if (lines.IsCompleted)
                            break;
                        DeviceHost.RunUntilIdle(50, 100);
                        if (phone.Screen != shown)
                            Console.Write("\n" + (shown = phone.Screen) + "> ");
                        continue;
                    }
                    if (line.Trim() == "quit")
                        break;
                    try
                    {
                        Run(phone, line.Trim());
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                    }
                    Console.Write((shown = phone.Screen) + "> ");
                }
                Console.WriteLine();
            }
            finally
            {
                phone.Quit();
                server?.Stop();
            }
            return 0;
        }

        private static void Run(Phone phone, string line)
        {
            var space = line.IndexOf(' ');
            var command = space < 0 ? line : line.Substring(0, space);
            var rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            var last = rest.LastIndexOf(' ');
            switch (command)
            {
                case "":
                    phone.Settle();
                    break;
                case "tap":
                    phone.Tap(rest);
                    break;
                case "type":
                    var eq = rest.IndexOf('=');
                    phone.Type(rest.Substring(0, eq).Trim(), rest.Substring(eq + 1).Trim());
                    break;
                case "row":
                    phone.TapRow(int.Parse(rest));
                    break;
                case "toggle":
                    phone.Toggle(rest);
                    break;
                case "slide":
                    phone.Slide(rest.Substring(0, last), double.Parse(rest.Substring(last + 1)));
                    break;
                case "pick":
                    space = rest.IndexOf(' ');
                    phone.Pick(rest.Substring(0, space), rest.Substring(space + 1).Trim());
                    break;
                case "swipe":
                    phone.Swipe(rest.Substring(0, last), (SwipeDirection)Enum.Parse(typeof(SwipeDirection), rest.Substring(last + 1), true));
                    break;
                case "answer":
                    phone.Answer(rest);
                    break;
                case "back":
                    phone.Back();
                    break;
                case "link":
                    phone.OpenLink(rest);
                    break;
                default:
                    Console.WriteLine(HELP);
                    break;
            }
        }
    }
}
