/*
 * Holds process-wide settings as mutable static fields: the API key APIManager sends, the S3 keys
 * AmazonUtility uses, and the service name, control timeout and install paths InstallManager
 * relies on.
 */
using System;

namespace Quatetro.Bradevo.Common.Utils
{
    public class Globals
    {
        // System Key
        public static string API_KEY = "YOUR_API_KEY";

        // Tiempo en MS
        public static int SERVICE_CONTROL_TIMEOUT = 4000;

        // Global Services
        public static string SERVICE_NAME = "Quatetro.Bradevo.Service";

        // Global Paths
        public static String SERVICE_PATH = Environment.GetEnvironmentVariable("ProgramFiles(x86)") + @"\Quatetro\BradevoService";
        /// <summary>
        /// Both paths are fixed the first time the class is used. If ProgramFiles(x86) is not set,
        /// the null concatenates as empty and the path starts at \Quatetro.
        /// </summary>
        public static String INSTALLER_SERVICE_PATH = Environment.GetEnvironmentVariable("ProgramFiles(x86)") + @"\Quatetro\Quatetro.Bradevo.Synchronizer";

        // AWS
        public static string ACCESS_KEY = "YOUR_AWS_ACCESS_KEY";
        public static string SECRET_KEY = "YOUR_AWS_SECRET_KEY";

        // Logs receive
        public static bool ENABLE_LOGS_RECEIVED = true;

        // Soporte
        public static bool ENABLE_RUN_FILE_SIMULATION = false;
    }
}
