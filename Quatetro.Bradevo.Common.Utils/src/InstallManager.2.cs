/*
 * Static helpers that replace and restart the Windows service. They stop and kill its processes,
 * wipe and recreate Globals.SERVICE_PATH, extract a release archive into it, copy files into the
 * installer and common data folders, and start or stop the service through ServiceController with
 * a timeout. Stopping comes before deleting, because a running process can hold its files locked.
 * CleanDirectoryService, CopyOrReplace's copy step and KillProcessToUpdate log their errors.
 * UnzipData, DeleteDirectory, KillProcess and StopProcess have no handler of their own, so their
 * exceptions reach the caller.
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
    private static readonly ILogger Logger = Quatetro.Bradevo.Common.Utils.Logger.Default;

    public static void CleanDirectoryService()
    {
      try
      {
        string path = Globals.SERVICE_PATH + "\\Quatetro.Bradevo.Service.exe";
        if (File.Exists(path))
        {
          // Asks the service executable to stop and waits for it, then kills any process of that
          // name still left so its files can be deleted.
          var p = Process.Start(path, "stop");
          p?.WaitForExit();
          KillProcess("Quatetro.Bradevo.Service");
        }

        if (Directory.Exists(Globals.SERVICE_PATH))
        {
          DeleteDirectory(Globals.SERVICE_PATH);
        }
        // Whether or not the folder existed before, it exists and is empty after this step.
        Directory.CreateDirectory(Globals.SERVICE_PATH);
      }
      catch (Exception e)
      {
        Logger.Error("Error cleaning the directory service");
        // The log holds only a generic message; the exception text goes to the console.
        Console.WriteLine(e.Message);
      }
    }

    public static void UnzipData(string version = "beta")
    {
      // Reads CommonApplicationData\Quatetro\Release-<version>.data, for example
      // Release-beta.data. Existing files are overwritten, and read or extract errors reach the
      // caller.
      using (ZipFile zip = ZipFile.Read(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Quatetro\\Release-" + version + ".data"))
      {        
        zip.ExtractAll(Globals.SERVICE_PATH, ExtractExistingFileAction.OverwriteSilently);
      }
    }

    /// <summary>
    /// fileName is the source path relative to the current directory, and the same string is
    /// appended to both target folders. A missing source is skipped quietly.
    /// </summary>
    public static void CopyOrReplace(string fileName)
    {
      if (!File.Exists(fileName))
      {
        return;
      }

      string mainPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Quatetro\\";
      if (!Directory.Exists(mainPath))
      {
        Directory.CreateDirectory(mainPath);
      }

      if (!Directory.Exists(Globals.INSTALLER_SERVICE_PATH))
      {
        Directory.CreateDirectory(Globals.INSTALLER_SERVICE_PATH);
      }

      try
      {
        // If this first copy throws, the second is skipped and only a warning is logged.
        File.Copy(fileName, Globals.INSTALLER_SERVICE_PATH + "\\" + fileName, true);
        File.Copy(fileName, mainPath + fileName, true);
      }
      catch (Exception e)
      {
        Logger.Warn("Error copying file " + fileName + ": " + e.Message);
        Console.WriteLine("Error reading file " + fileName + ": " + e.Message);
      }
    }

    /// <summary>
    /// Works depth-first: files, then subfolders, then the folder itself. The non-recursive Delete
    /// throws if anything remains, such as a file DeleteDocument gave up on.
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
      // An IOException is retried with a 1 s pause: failures 1 to 49 sleep and try again, and the
      // 50th logs and stops, so at most 50 attempts and about 49 s. Other exceptions are logged
      // once without a retry, because isLocked stays false.
      int maxRetries = 50;
      bool isLocked = false;
      int currentRetry = 0;

      do
      {
        isLocked = false;
        try
        {
          File.Delete(file);
        }
        catch (IOException e)
        {
          currentRetry++;
          if (currentRetry < maxRetries)
          {
            Thread.Sleep(1000);
            isLocked = true;
          }
          else
          {
            Logger.Error($"Couldn't delete file {file} Error: {e}");
            break;
          }
        }
        catch (Exception e)
        {
          Logger.Error($"Couldn't delete file {file} Error: {e}");
        }
      } while (isLocked);
    }

    public static void KillProcess(string process)
    {
      Process[] processes = Process.GetProcessesByName(process);
      foreach (var runningProcess in processes)
      {
        // Waiting after Kill makes sure the process is gone before the next one, or the caller,
        // goes on.
        runningProcess.Kill();
        runningProcess.WaitForExit();
        runningProcess.Dispose();
      }
    }

    

        public static void KillProcessToUpdate()
        {
            try
            {
                // Stops the service by name through sc.exe, then kills any process of either name
                // still running once sc.exe has exited.
                var p1 = Process.Start("sc.exe", "stop Quatetro.Bradevo.Service");
                p1?.WaitForExit();
                string[] processList = { "Quatetro.Bradevo.Settings", "Quatetro.Bradevo.Service" };
                foreach (string p in processList)
                {
                    KillProcess(p);
                }
            }
            catch (Exception e)
            {
                Logger.Error("Update failed to kill service process");
                Console.WriteLine("Update failed to kill service process: " + e.Message);
            }
        }

        public static void StartProcess()
        {
            // The name is checked against the installed services first, because reading Status on
            // a controller for an unknown service throws.
            ServiceController service = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == Globals.SERVICE_NAME);
            if (service != null)
            {
                using (ServiceController ctl = new ServiceController(Globals.SERVICE_NAME))
                {
                    // Only a Stopped service is started, so pending states are left alone on each
                    // 6 s tick from DaemonManager.
                    if (ctl.Status == ServiceControllerStatus.Stopped)
                    {
                        TimeSpan timeout = TimeSpan.FromMilliseconds(Globals.SERVICE_CONTROL_TIMEOUT);

                        try
                        {
                            ctl.Start();
                            // Waits up to the timeout for the service to report Running.
                            ctl.WaitForStatus(ServiceControllerStatus.Running, timeout);
                            Logger.Info("Service started on " + Environment.MachineName);
                        }
                        catch (Exception e)
                        {
                            // A WaitForStatus timeout also lands here, and the service may still
                            // reach Running later.
                            Logger.Error("Could not start the service on " + Environment.MachineName + ", Error " + e.Message);
                        }
                    }
                }
            }
        }

        public static void StopProcess()
        {
            ServiceController service = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == Globals.SERVICE_NAME);
            if (service != null)
            {
                using (ServiceController ctl = new ServiceController(Globals.SERVICE_NAME))
                {
                    if (ctl.Status == ServiceControllerStatus.Running)
                    {
                        TimeSpan timeout = TimeSpan.FromMilliseconds(Globals.SERVICE_CONTROL_TIMEOUT);

                        // No handler here, so a failed Stop or a timeout while waiting for Stopped
                        // reaches the caller.
                        ctl.Stop();
                        ctl.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                        Logger.Info("Service stopped on " + Environment.MachineName);
                    }
                }
            }
        }
    }
}
