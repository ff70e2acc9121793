/*
 * Runs two periodic jobs on static timers. Every 6 seconds a System.Timers.Timer calls
 * InstallManager.StartProcess, which starts the Windows service again if it is stopped, and a
 * System.Threading.Timer runs a caller's settings callback every 15 seconds. Each start method
 * does nothing when its timer already exists.
 */
using System.Threading;
using System.Timers;
 
namespace Quatetro.Bradevo.Common.Utils
{
    public class DaemonManager
    {
        private static int _intervalDaemonService = 6000;
        private static int _intervalDaemonSettings = 15000;

        private static System.Timers.Timer _daemonService;
        private static System.Threading.Timer _daemonSettings;

        public static void StartDaemonService()
        {
            if (_daemonService == null)
            {
                _daemonService = new System.Timers.Timer(_intervalDaemonService);
                _daemonService.Elapsed += (sender, e) => {
                    InstallManager.StartProcess();
                };
                _daemonService.Start();
            }
        }

        public static void StopDaemonService()
        {
            if (_daemonService != null)
            {
                _daemonService.Stop();
                // Clearing the field lets StartDaemonService create a new timer later.
                _daemonService = null;
            }
        }

        public static void StartDaemonSettings(TimerCallback TimerCallback)
        {
            if (_daemonSettings == null)
            {
                // A due time of 0 runs the callback at once. The static field keeps the timer
                // referenced, because an unreferenced System.Threading.Timer can be collected and
                // stop firing.
                _daemonSettings = new System.Threading.Timer(TimerCallback, null, 0, _intervalDaemonSettings);
            }
        }
    }
}
