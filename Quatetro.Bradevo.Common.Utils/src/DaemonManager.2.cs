/*
 * Holds two static timers: one fires every 6 s and calls InstallManager.StartProcess, which starts
 * the service if it is stopped, and one runs a caller-given callback at once and then every 15 s.
 * Each Start method does nothing while its timer exists, and only the service timer can be
 * stopped.
 */
using System.Timers;
using System.Threading;
namespace Quatetro.Bradevo.Common.Utils
{
    public class DaemonManager
    {
        private static System.Timers.Timer _daemonService;
        private static System.Threading.Timer _daemonSettings;

        private static int _intervalDaemonService = 6000;
        private static int _intervalDaemonSettings = 15000;

        public static void StartDaemonService()
        {
            if (_daemonService == null)
            {
                _daemonService = new System.Timers.Timer(_intervalDaemonService);
                _daemonService.Elapsed += (sender, e) => InstallManager.StartProcess();
                _daemonService.Start();
            }
        }

        public static void StopDaemonService()
        {
            if (_daemonService != null)
            {
                _daemonService.Stop();
                // Clearing the field lets a later StartDaemonService create a new timer.
                _daemonService = null;
            }

        }

        public static void StartDaemonSettings(TimerCallback TimerCallback)
        {
            if (_daemonSettings == null)
            {
                // A due time of 0 runs the callback at once. It runs on pool threads, so runs can
                // overlap if one takes longer than 15 s.
                _daemonSettings = new System.Threading.Timer(TimerCallback, null, 0, _intervalDaemonSettings);
            }
        }

    }
}
