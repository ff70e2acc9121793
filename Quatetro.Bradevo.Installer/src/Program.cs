/*
 * Command-line installer that installs, updates or uninstalls a Windows service and its settings
 * application. Main picks the action from the first argument, and an unrecognised argument does
 * nothing. Install and both update paths unpack a zip package into Globals.SERVICE_PATH through
 * ExtractPackage, which checks every entry path before writing. Updates also stop the processes
 * first, then restart them and reopen the settings app through the desktop shortcut that install
 * creates. Each action catches its own exceptions and reports them to the log and the console, so
 * a failure never ends the process with an unhandled error.
 */
using System;
using System.Diagnostics;
using System.IO;
using IWshRuntimeLibrary;
using Ionic.Zip;
using Quatetro.Bradevo.Common.Utils;
using NLog;
using File = System.IO.File;

namespace Quatetro.Bradevo.Installer
{
    class Program
    {
        private static readonly ILogger Logger = Common.Utils.Logger.Default;

        static void Main(string[] args)
        {
            // With no arguments the program installs. Otherwise only an exact, case-sensitive
            // match of args[0] selects an action.
            if (args.Length == 0)
            {
                InstallApplication();
            }
            else
            {
                if (args[0] == "update")
                {
                    UpdateApplication(args);
                }
                else if (args[0] == "update-downloaded")
                {
                    UpdateDownloadApplication(args);
                }
                else if (args[0] == "uninstall")
                {
                    UninstallApplication();
                }
            }
        }

        private static void UpdateApplication(string[] args)
        {
            if (args.Length == 0)
                return;
            
            // A version is required as the second argument. For example, "update" alone prints the
            // message, while "update 1.2.0" goes on to check for a release.
            if (args.Length < 2 || (args.Length > 1 && string.IsNullOrEmpty(args[1])))
            {
                Console.WriteLine("Need to enter the version");
            }
            else
            {
                try
                {
	                var latestVersion = AmazonUtility.GetLastStableVersion();
	                // When no newer stable release exists, the label becomes "beta" and the beta
	                // check is keyed by the uuid stored in the registry. A beta download is
	                // therefore named Release-beta.data.
	                var thereIsNewVersion = AmazonUtility.ThereIsReleaseVersion(args[1], latestVersion);
	                
	                if (!thereIsNewVersion)
	                {
		                latestVersion = "beta";
		                thereIsNewVersion =
			                AmazonUtility.ThereIsBetaVersion(LocalConfigManager.getRegistry("uuid"));
	                }

	                if (thereIsNewVersion)
	                {
		                Logger.Info("Downloading Update: " + latestVersion);
		                Console.WriteLine("Downloading Update: " + latestVersion);

		                var fileName = "Release-" + latestVersion + ".data";

		                AmazonUtility.GetFile(fileName);

		                var filePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
		                               "\\Quatetro\\Release-" + latestVersion + ".data";

		                // The existence check at this path is the only sign that GetFile
		                // succeeded. When the file is missing, the method returns before any
		                // installed file or running process is touched.
		                if (!File.Exists(filePath))
		                {
			                Logger.Info("Release not downloaded.");
			                Console.WriteLine("Release not downloaded.");
			                return;
		                }

		                ApplyUpdate(filePath, latestVersion);
	                }
                }
                catch (Exception e)
                {
                    Logger.Info("Update failed: " + e.Message);
                    Console.WriteLine("Update failed: " + e.Message);
                }
            }
        }

        private static void UpdateDownloadApplication(string[] args)
        {
            if (args.Length == 0)
                return;
            
            if (args.Length < 2 || (args.Length > 1 && string.IsNullOrEmpty(args[1])))
            {
                Console.WriteLine("Need to enter the version");
            }
            else
            {
                try
                {
	                // Applies a package that is already on disk, without querying for versions.
	                // For example, "update-downloaded 1.4.0" looks for
	                // ...\Quatetro\Release-1.4.0.data under CommonApplicationData.
	                var filePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
	                               "\\Quatetro\\Release-" + args[1] + ".data";

	                if (!File.Exists(filePath))
	                {
		                Console.WriteLine("Release not downloaded.");
		                Logger.Error("Release not downloaded.");
		                return;
	                }

	                ApplyUpdate(filePath, args[1]);
                }
                catch (Exception e)
                {
                    Logger.Info($"Update failed {e.Message}");
                    Console.WriteLine($"Update failed {e.Message}");
                }
            }
        }

        private static void UninstallApplication()
        {
            try
            {
	            // The service is stopped through sc.exe and waited on before any processes are
	            // killed. The ?. operator covers the case where Process.Start returns null.
	            Process.Start("sc.exe", "stop Quatetro.Bradevo.Service")?.WaitForExit();

                var listOfProcess = new[]
                {
	                "Quatetro.Bradevo.Settings",
	                "Quatetro.Bradevo.Service"
                };
                
                foreach (var currentProcess in listOfProcess)
	                InstallManager.KillProcess(currentProcess);

                if (Directory.Exists(Globals.SERVICE_PATH))
                    InstallManager.DeleteDirectory(Globals.SERVICE_PATH);
            }
            catch (Exception e)
            {
                // One try block covers every step, so this message is logged whichever step fails,
                // including the directory deletion.
                Logger.Info($"Uninstall failed to kill service process: {e.Message}");
                Console.WriteLine($"Uninstall failed to kill service process: {e.Message}");
            }
        }
        
        private static void InstallApplication()
        {
            try
            {
                // A relative name, so it is resolved against the current working directory. If no
                // package is there, the install ends silently.
                const string packageFile = "Quatetro.Bradevo.Service.data";

                if (!File.Exists(packageFile))
                {
                    return;
                }

                InstallManager.CleanDirectoryService();

                ExtractPackage(packageFile);

                string serviceExePath = Globals.SERVICE_PATH + @"\Quatetro.Bradevo.Service.exe";

                // The files are copied and the shortcut is created only if extraction produced the
                // service executable. Otherwise the method ends without a message.
                if (File.Exists(serviceExePath))
                {
                    InstallManager.CopyOrReplace("Quatetro.Bradevo.Installer.exe");
                    InstallManager.CopyOrReplace("Quatetro.Bradevo.Installer.exe.config");
                    InstallManager.CopyOrReplace("DotNetZip.dll");
                    InstallManager.CopyOrReplace("AWSSDK.Core.dll");
                    InstallManager.CopyOrReplace("AWSSDK.S3.dll");
                    InstallManager.CopyOrReplace("Quatetro.Bradevo.Common.dll");
                    InstallManager.CopyOrReplace("NLog.dll");
                    InstallManager.CopyOrReplace("NLog.Targets.Syslog.dll");
                    InstallManager.CopyOrReplace("System.Runtime.InteropServices.RuntimeInformation.dll");
                    InstallManager.CopyOrReplace(packageFile);
                    
					// Create a desktop icon for the configuration settings
                    CreateShortcut("Bowling Synchronizer", Globals.SERVICE_PATH + @"\Quatetro.Bradevo.Settings.exe");
                    Logger.Info("Bowling Synchronizer Installed");
                    Console.WriteLine($"Bowling Synchronizer Installed: {packageFile}");
                }
            }
            catch (Exception e)
            {
                Logger.Info($"Failed installation: {e.Message}");
                Console.WriteLine($"Failed installation: {e.Message}");
            }
        }

        private static void ApplyUpdate(string packageFile, string latestVersion)
        {
	        Logger.Info($"Applying update {packageFile} for version {latestVersion}");

            // The order matters. Processes are stopped before their directory is cleaned and
            // overwritten, and are started again only after extraction finishes.
            InstallManager.KillProcessToUpdate();
            InstallManager.CleanDirectoryService();

            ExtractPackage(packageFile);
            
            InstallManager.StartProcess();
            
            ReOpenSettings();
        }

        private static void ExtractPackage(string packageFile)
        {
            // The trailing separator in basePrefix prevents a sibling folder from passing the
            // check. For example, with base C:\Svc, the path C:\Svc2\a.dll does not start with
            // C:\Svc\.
            var baseDir = Path.GetFullPath(Globals.SERVICE_PATH).TrimEnd(Path.DirectorySeparatorChar);
            var basePrefix = baseDir + Path.DirectorySeparatorChar;

            using (var zip = ZipFile.Read(packageFile))
            {
                // Every entry is checked before anything is extracted, so a single bad entry stops
                // the whole package. For example, "..\x.dll" resolves outside C:\Svc and throws,
                // and no files are written. An entry that resolves to the base directory itself is
                // allowed.
                foreach (var entry in zip)
                {
                    var target = Path.GetFullPath(Path.Combine(basePrefix, entry.FileName));
                    if (!target.StartsWith(basePrefix, StringComparison.OrdinalIgnoreCase) &&
                        !string.Equals(target, baseDir, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new InvalidDataException($"Package entry outside service directory: {entry.FileName}");
                    }
                }

                // Existing files are overwritten without prompting. Any other files in the
                // directory stay unless they were cleaned out earlier.
                zip.ExtractAll(Globals.SERVICE_PATH, ExtractExistingFileAction.OverwriteSilently);
            }
        }
        
        private static void ReOpenSettings()
        {
	        try
	        {
		        Logger.Info("Starting Quatetro.Bradevo.Settings.exe ...");
		        // The program is launched through the desktop shortcut made by CreateShortcut
		        // rather than the executable, so the shortcut's flags apply. The existence check
		        // only looks at the executable, not the .lnk file.
		        if (File.Exists(Globals.SERVICE_PATH + @"\Quatetro.Bradevo.Settings.exe"))
		        {
			        var path = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
			        Process.Start(Path.Combine(path, "Bowling Synchronizer.lnk"));
		        }
		        else
			        Logger.Info("The file Quatetro.Bradevo.Settings.exe not found");
	        }
	        catch (Exception ex)
	        {
		        Logger.Error($"Error when reopening Quatetro.Bradevo.Settings.exe: {ex.Message}");
	        }
        }

        private static void CreateShortcut(string shortcutName, string targetFileLocation)
        {
            string deskDir = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            string shortcutLocation = Path.Combine(deskDir, $"{shortcutName}.lnk");
            WshShell shell = new WshShell();
            // The returned COM object is cast to IWshShortcut so its properties and Save can be
            // used.
            IWshShortcut shortcut = (IWshShortcut) shell.CreateShortcut(shortcutLocation);

            shortcut.Description = "Bowling Synchronizer";
            shortcut.IconLocation = targetFileLocation;
            shortcut.TargetPath = targetFileLocation;
            shortcut.Save();

            // trigger the `run as administrator` - 21 byte, turn on bit 6 of that
            using (var fs = new FileStream(shortcutLocation, FileMode.Open, FileAccess.ReadWrite))
            {
                // The file is reopened only after Save, so the byte is written onto the saved
                // shortcut. The using block closes the stream before the shortcut is launched
                // below.
                fs.Seek(0x15, SeekOrigin.Begin);
                fs.WriteByte(0x22);
            }

            // Launches the new shortcut right away. The name is fixed rather than taken from
            // shortcutName, so it matches only when the caller passes "Bowling Synchronizer".
            Process.Start(Path.Combine(deskDir, "Bowling Synchronizer.lnk"));
        }
    }
}
