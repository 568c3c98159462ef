using System;
using System.Threading;
using System.Threading.Tasks;

namespace InstantClientLogic.Model
{
    /// <summary>
    /// Reloads the open event every Configuration.RELOAD_TIME ms.
    /// </summary>
    public class ReloadTimer
    {
        private static CancellationTokenSource _cts;

        public static void Restart()
        {
            // Stops the previous loop first, so at most one reload loop runs.
            Cancel();
            var cts = new CancellationTokenSource();
            _cts = cts;
            Task.Run(async () =>
            {
                // Tests the captured source, not _cts, so a later Restart that replaces _cts still
                // stops this loop.
                while (!cts.IsCancellationRequested)
                {
                    // A cancelled Delay throws into the empty catch, and this check then ends the
                    // loop. A failing ReLoad is swallowed the same way, and the loop goes on.
                    try
                    {
                        await Task.Delay(Configuration.RELOAD_TIME, cts.Token).ConfigureAwait(false);
                        if (Handler.Current.Event != null)
                            await Handler.Current.ReLoad().ConfigureAwait(false);
                    }
                    catch (Exception) { }
                }
            });
        }

        public static void Cancel()
        {
            _cts?.Cancel();
            _cts = null;
        }
    }
}
