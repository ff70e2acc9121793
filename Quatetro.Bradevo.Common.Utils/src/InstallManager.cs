/*
 * Manages the installed Windows service and its files during an update, and starts or stops the
 * service through the service controller. CleanDirectoryService stops the service and kills
 * leftover processes so its files are unlocked, then deletes and recreates SERVICE_PATH. UnzipData
 * fills that folder from Release-<version>.data in CommonApplicationData\Quatetro. DeleteDirectory
 * and DeleteDocument remove files with retries. StartProcess is also what the DaemonManager timer
 * calls to restart a stopped service.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using Ionic.Zip;
using NLog;

namespace Quatetro.Bradevo.Common.Utils
{
    public class InstallManager
    {
        private static readonly ILogger Logger = Utils.Logger.Default;

        public static void CleanDirectoryService()
        {
            try
            {
                string serviceExe = Globals.SERVICE_PATH + @"\Quatetro.Bradevo.Service.exe";

                if (File.Exists(serviceExe))
                {
                    // Stop service before update dir
                    Process serviceProcess = Process.Start(serviceExe, "stop");
                    // Waits for the stop command to finish before killing any instance still
                    // running under that process name.
                    serviceProcess?.WaitForExit();

                    KillProcess("Quatetro.Bradevo.Service");
                }

                // Any exception, including a file that cannot be deleted, is logged and ends the
                // method, which can leave SERVICE_PATH partly emptied or missing.
                if (Directory.Exists(Globals.SERVICE_PATH))
                    DeleteDirectory(Globals.SERVICE_PATH);

                Directory.CreateDirectory(Globals.SERVICE_PATH);
            }
            catch (Exception ex)
            {
                Logger.Error("Error cleaning the directory service");
                Console.WriteLine(ex.Message);
            }
        }

        public static void UnzipData(string version = "beta") {
            // The default reads Release-beta.data from the folder that AmazonUtility.GetFile
            // downloads into. Existing files are overwritten, and errors reading or extracting the
            // archive are not caught here.
            String releaseFile = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Quatetro\" + "Release-" + version + ".data";
            using (var zip = ZipFile.Read(releaseFile))
            {
                zip.ExtractAll(Globals.SERVICE_PATH, ExtractExistingFileAction.OverwriteSilently);
            }
        }

        public static void CopyOrReplace(string fileName)
        {
            // fileName is resolved against the working directory and appended to both target
            // folders, so it has to be a bare file name; a missing file is skipped silently.
            if (!File.Exists(fileName)) return;

            var path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            path = path + @"\Quatetro\";

            if (!Directory.Exists(path)) Directory.CreateDirectory(path);

            if (!Directory.Exists(Globals.INSTALLER_SERVICE_PATH)) Directory.CreateDirectory(Globals.INSTALLER_SERVICE_PATH);

            try
            {
                // Both copies overwrite existing files, and if the first copy fails the second is
                // not attempted.
                File.Copy(fileName, Globals.INSTALLER_SERVICE_PATH + @"\" + fileName, true);
                File.Copy(fileName, path + fileName, true);
            }
            catch (Exception ex)
            {
                Logger.Warn("Error copying file " + fileName + ": " + ex.Message);
                Console.WriteLine("Error reading file " + fileName + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Files are removed first and subfolders recursively, so the non-recursive
        /// Directory.Delete finds an empty folder. A file that DeleteDocument gave up on makes that
        /// delete throw.
        /// </summary>
        public static void DeleteDirectory(string target_dir)
        {
            string[] files = Directory.GetFiles(target_dir);
            string[] dirs = Directory.GetDirectories(target_dir);

            foreach (string file in files)
            {
                DeleteDocument(file);
            }

            foreach (string dir in dirs)
            {
                DeleteDirectory(dir);
            }

            Directory.Delete(target_dir, false);
        }

        public static void DeleteDocument(string file)
        {
            // An IOException, as a locked file raises, is retried: 50 attempts with a 1-second
            // pause between them, about 49 seconds at most per file. Any other exception is logged
            // once and not retried.
            int maxTries = 50;
            bool tryAgain = false;
            int countTries = 0;

            do
            {
                tryAgain = false;
                try {
                    File.Delete(file);
                }
                catch (IOException ex)
                {
                    countTries++;

                    if (countTries < maxTries)
                    {
                        Thread.Sleep(1000);
                        tryAgain = true;
                    } else 
                    {
                        Logger.Error(String.Format("Couldn't delete file {0} Error: {1}", file, ex));
                        break;
                    }
                    
                } catch (Exception e) 
                {
                    Logger.Error(String.Format("Couldn't delete file {0} Error: {1}", file, e));

                }
            } while (tryAgain);
        }

        public static void KillProcess(string process)
        {
            // The name is given without the .exe extension. Every matching instance is killed and
            // waited for, and Kill failures propagate to the caller.
            Process[] processes = Process.GetProcessesByName(process);
            foreach (var proc in processes)
            {
                proc.Kill();
                proc.WaitForExit();
                proc.Dispose();
            }
        }

        public static void KillProcessToUpdate()
        {
            try
            {
                // The sc.exe result is not checked, so the processes are killed by name afterwards
                // either way.
                Process stopProcess = Process.Start("sc.exe", "stop Quatetro.Bradevo.Service");
                stopProcess?.WaitForExit();

                string[] listProcess = { "Quatetro.Bradevo.Settings", "Quatetro.Bradevo.Service" };

                foreach (var item in listProcess)
                {
                    KillProcess(item);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Update failed to kill service process");
                Console.WriteLine("Update failed to kill service process: " + ex.Message);
            }
        }

        public static void StartProcess()
        {
            // Looking the service up first avoids reading Status on a controller for a service
            // that is not installed, which throws.
            var service = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == Globals.SERVICE_NAME);
            if (service != null)
            {
                using (ServiceController serviceController = new ServiceController(Globals.SERVICE_NAME)) 
                { 
                    // Only a fully stopped service is started, and pending or paused states are
                    // left alone. A start that does not reach Running within
                    // SERVICE_CONTROL_TIMEOUT throws, which is caught and logged.
                    if (serviceController.Status == ServiceControllerStatus.Stopped)
                    {
                        TimeSpan timeout = TimeSpan.FromMilliseconds(Globals.SERVICE_CONTROL_TIMEOUT);

                        try
                        {
                            serviceController.Start();
                            serviceController.WaitForStatus(ServiceControllerStatus.Running, timeout);
                            Logger.Info("Service started on " + Environment.MachineName);
                        }
                        catch (Exception ex)
                        {
                            Logger.Error("Could not start the service on " + Environment.MachineName + ", Error " + ex.Message);
                        }
                    }
                }
            }
        }

        public static void StopProcess()
        {
            var service = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == Globals.SERVICE_NAME);
            if (service != null)
            {
                using (ServiceController serviceController = new ServiceController(Globals.SERVICE_NAME))
                {
                    if (serviceController.Status == ServiceControllerStatus.Running)
                    {
                        TimeSpan timeout = TimeSpan.FromMilliseconds(Globals.SERVICE_CONTROL_TIMEOUT);

                        // Unlike StartProcess, a failed stop or a timeout is not caught and
                        // reaches the caller.
                        serviceController.Stop();
                        serviceController.WaitForStatus(ServiceControllerStatus.Stopped, timeout);

                        Logger.Info("Service stopped on " + Environment.MachineName);
                    }
                }
            }
        }
    }
}
