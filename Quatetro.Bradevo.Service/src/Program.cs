/*
 * Runs as a Windows service through Topshelf, whose host starts SynchronizerService; that service
 * runs one long-lived task that loops with a five-second pause. Each pass hands the host read at
 * startup to DataReceiver.ProcessTick. Every twenty-first pass also runs housekeeping: checking
 * the daemon, launching the installer's update check, zipping and uploading logs to S3, clearing
 * the log folders, archiving package XML files and fetching the remote syslog level. The
 * housekeeping steps share timestamp fields that IsNotTime uses to limit them to hourly, daily or
 * weekly runs. Log and package archiving run on threads of their own.
 */
using System;
using System.Diagnostics;
using Amazon;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Transfer;
using Quatetro.Bradevo.Common.Utils;
using Quatetro.Bradevo.Service.Networking;
using Quatetro.Bradevo.Service.Utils;
using NLog;
using Topshelf;
using System.Threading.Tasks;
using System.Threading;
using Quatetro.Bradevo.Service.DB;
using Quatetro.Bradevo.Service.Packages;
using Quatetro.Bradevo.Service.Packages.SNSStructure;
using System.IO;
using System.IO.Compression;

namespace Quatetro.Bradevo.Service
{
    class Program
    {
        static void Main(string[] args)
        {
            // Registered before HostFactory.Run so that exceptions nobody catches, on any thread
            // including the worker threads started for zipping, are written to both the console
            // and the shared logger.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            // Topshelf reads the command line, so the same executable can install, uninstall or
            // run the service, and this call returns only when the host stops.
            HostFactory.Run(x =>
            {
                x.Service<SynchronizerService>();
                // A delayed automatic start brings the service up after the other automatic
                // services at boot, and DependsOnEventLog keeps it from starting before the Event
                // Log service.
                x.StartAutomaticallyDelayed();
                x.EnablePauseAndContinue();
                x.SetDescription("Sending bowling data to the cloud");
                x.SetDisplayName("Quatetro Bradevo Synchronizer");
                x.SetServiceName("Quatetro.Bradevo.Service");
                x.DependsOnEventLog();
            });
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            var ex = (Exception)e.ExceptionObject;
            Console.WriteLine($"CurrentDomain_UnhandledException caught : {ex?.ToString()}");
            Bradevo.Common.Utils.Logger.Default.Error($"CurrentDomain_UnhandledException caught : {ex?.ToString()}");
        }

        /// <summary>
        /// Topshelf creates this class with its parameterless constructor and then calls Start and
        /// Stop. It holds the timestamps that limit how often each housekeeping job runs, and the
        /// S3 client used by log uploads.
        /// </summary>
        internal class SynchronizerService : ServiceControl
        {
            /// <summary>
            /// Created unstarted in the constructor so that Start decides when the loop begins; a
            /// Task can be started only once.
            /// </summary>
            private readonly Task _syncTask;
            private readonly DataReceiver _dataReceiver = new DataReceiver();
            /// <summary>
            /// Each timestamp starts at construction time, so the weekly log removal, hourly upload
            /// and daily package archive first run one full interval after the service starts, not
            /// at startup.
            /// </summary>
            private DateTime _lastDateCheck = DateTime.Now;
            private DateTime _lastS3UpdateTime = DateTime.Now;
            private DateTime _lastPackagesCompressTime = DateTime.Now;
            private APIManager _apiManager = new APIManager();

            private readonly AmazonS3Client _client;
            private string _key;
            private string _uuid;
            private string _host;
            /// <summary>
            /// Loop flag that DoSync checks before each pass and Stop clears.
            /// </summary>
            private bool _isRunning = true;
            /// <summary>
            /// Counts loop passes and decides both when the version is logged and when housekeeping
            /// runs.
            /// </summary>
            private int _updateCount;

            private readonly ILogger Logger = Bradevo.Common.Utils.Logger.Default;

            public SynchronizerService()
            {
                _syncTask = new Task(DoSync);
                AWSCredentials credentials = new BasicAWSCredentials(Globals.ACCESS_KEY, Globals.SECRET_KEY);
                // One client for the lifetime of the service, in the EU West 2 region;
                // CompressLogs hands it to AmazonUtility for each upload.
                _client = AmazonUtility.CreateClient(credentials);
            }

            public bool Start(HostControl hostControl)
            {
                // Set here rather than in DoSync, so a Stop that comes before the task runs holds.
                _isRunning = true;
                _syncTask.Start();
                return true;
            }

            public bool Stop(HostControl hostControl)
            {
                // Only asks the loop to end. DoSync finishes its current pass and sleep before the
                // task completes, while this method returns at once.
                _isRunning = false;
                return true;
            }

            public void DoSync()
            {
                // Reset at the start of each run, so the version is logged on the first pass and
                // housekeeping first runs on the twenty-first pass.
                _updateCount = 0;

                //Start:Check the config
                GetCurrentConfig();
                //End:Check the config

                while (_isRunning)
                {
                    //Start:Check the updater

                    string currentVersion = AssemblyManager.GetVersionFromAssemblyLocation();
                    // Checked before the increment, so with the reset below the version is logged
                    // when the counter is 0, 5, 10, 15 and 20, which is five times in each 21-pass
                    // cycle.
                    if (_updateCount % 5 == 0)
                    {
                        Logger.Info("Running on version " + currentVersion);
                    }
                    ++_updateCount;

                    // The counter reaches 21 on every twenty-first pass. Housekeeping therefore
                    // runs about every 21 sleeps of five seconds (roughly 105 seconds plus
                    // processing time), and the first run comes after 20 sleeps.
                    if (_updateCount > 20)
                    {
                        // Each step below has its own try block, so a failing step neither skips
                        // the steps after it nor stops the loop.
                        _updateCount = 0;

                        //execute daemon
                        try
                        {
                            Logger.Info("Checking the service daemon");
                            DaemonManager.StartDaemonService();
                        }
                        catch (Exception e)
                        {
                            Logger.Error("Error with daemon service: " + e.Message);
                        }

                        //run update
                        try
                        {
                            Logger.Info("Checking the service update");
                            // The installer sits under the common application data folder and is
                            // given the running version after the word update. It is started
                            // without waiting, so it runs alongside this loop.
                            var execName = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                                           "\\Quatetro\\Quatetro.Bradevo.Installer.exe";
                            if (File.Exists(execName))
                            {
                                Process.Start(execName, "update " + currentVersion)?.Dispose();
                            }
                            else
                            {
                                Logger.Info("The file Quatetro.Bradevo.Installer.exe to check for update not found");
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.Error("Error when update version is applied: " + e.Message);
                        }
                        try
                        {
                            Logger.Info("Checking the upload logs to AWS");
                            UploadLogsToS3();
                        }
                        catch (Exception e)
                        {
                            Logger.Error("Log upload to AWS S3 failed.");
                        }

                        try
                        {
                            Logger.Info("Checking the remove of the logs");
                            // Limited to once a week by its own timestamp, so most passes return
                            // without deleting anything.
                            RemoveLogsFolder();
                        }
                        catch (Exception e)
                        {
                            Logger.Error("The remove of the log folders has failed.");
                        }
                        try
                        {
                            // Only starts a thread; the daily check happens inside that thread.
                            CompressPackagesIfNeeded();
                        }
                        catch (Exception e)
                        {
                            Logger.Error("The compression of packages has failed. " + e.Message);
                        }
                        try
                        {
                            // Blocks the loop until the remote level has been fetched and applied.
                            CheckSysLogLevel();
                        }
                        catch (Exception e)
                        {
                            Logger.Error("The update of the syslog level has failed.");
                        }
                    }
                    //End:Check the updater

                    try
                    {
                        _dataReceiver.ProcessTick(_host);
                    }
                    catch (Exception e)
                    {
                        Logger.Error(e);
                    }

                    // Fixed pause between passes; the timing in the counter arithmetic above
                    // depends on it.
                    Thread.Sleep(5000);
                }
            }

            private void RemoveLogsFolder()
            {
                try
                {
                    // Runs at most once every seven days, counted from service start or the last
                    // removal. The timestamp moves before anything is deleted, so a failed
                    // deletion is not retried until a week later.
                    if (IsNotTime(7, 0, _lastDateCheck))
                        return;
                    _lastDateCheck = DateTime.Now;
                    // OldLogs, where CompressLogs keeps its zip files, and Logs, which also holds
                    // the packages folder, are both deleted and recreated empty. This clears the
                    // uploaded log archives and the package archives as well.
                    var oldLogPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                                     "\\Quatetro\\OldLogs\\";
                    if (Directory.Exists(oldLogPath))
                    {
                        DeleteDirectory(oldLogPath);
                    }
                    var logPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                                  "\\Quatetro\\Logs\\";
                    if (Directory.Exists(logPath))
                    {
                        DeleteDirectory(logPath);
                    }

                    Directory.CreateDirectory(oldLogPath);
                    Directory.CreateDirectory(logPath);

                }
                catch (Exception e)
                {
                    Logger.Error("Error removing folders: " + e.Message);
                }
            }

            private void UploadLogsToS3()
            {
                try
                {
                    // Hourly check. Housekeeping calls this only about every 105 seconds, so an
                    // upload happens on the first check after an hour has passed.
                    if (IsNotTime(0, 1, _lastS3UpdateTime))
                        return;

                    string uuid = LocalConfigManager.getRegistry("uuid");
                    // Returns before the timestamp moves, so a client without a uuid is checked
                    // again on the next housekeeping pass rather than an hour later.
                    if (string.IsNullOrEmpty(uuid))
                    {
                        Logger.Info("The client has not been defined to upload the logs. Please save the config on the client");
                        return;
                    }
                    // The hour starts again even when logging is off and nothing is uploaded.
                    _lastS3UpdateTime = DateTime.Now;
                    if (Bradevo.Common.Utils.Logger.isLoggingActive())
                    {
                        // Zipping and uploading run on a separate thread so the loop does not wait
                        // for them; CompressLogs reads _lastS3UpdateTime to name the file.
                        new Thread(CompressLogs).Start();
                    }

                }
                catch (Exception e)
                {
                    Logger.Error(e);
                }
            }

            private void CompressLogs()
            {
                try
                {
                    string logPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Quatetro\\Logs";
                    string zipLogPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                                        "\\Quatetro\\OldLogs\\";
                    // Read again from the registry rather than taken from _uuid, so the upload
                    // uses the current registry value.
                    string uuid = LocalConfigManager.getRegistry("uuid");
                    if (string.IsNullOrEmpty(uuid))
                    {
                        Logger.Info("The client has not been defined to upload the logs. Please save the config on the client");
                        return;
                    }
                    if (!Directory.Exists(zipLogPath))
                    {
                        Directory.CreateDirectory(zipLogPath);
                    }

                    // One archive per day, named by the two-digit year, month and day of the last
                    // upload time. A later upload on the same day deletes this zip, rebuilds it
                    // and uploads it under the same name.
                    string zipPath = $"{zipLogPath}\\{_lastS3UpdateTime:yy-MM-dd}.zip";
                    if (File.Exists(zipPath))
                    {
                        File.Delete(zipPath);
                    }
                    // Zips the whole Logs folder, including the packages subfolder. An IOException
                    // here, such as from a log file held open, is logged below, and because the
                    // timestamp has already moved, no new attempt is made until the next hour.
                    ZipFile.CreateFromDirectory(logPath, zipPath);
                    if (File.Exists(zipPath))
                    {
                        string zipName = $"{_lastS3UpdateTime:yy-MM-dd}.zip";
                        TransferUtility fileTransferUtility = AmazonUtility.GetTransferUtility(_client);
                        // Waits for the upload on this worker thread. The bucket argument is a
                        // fixed name followed by the uuid, and the key is the zip file name.
                        fileTransferUtility.UploadAsync(zipPath, "logs.example/" + uuid, zipName).Wait();
                        Logger.Info("Uploaded logs to AWS S3: " + zipName);
                    }

                }
                catch (IOException e)
                {
                    Logger.Error($"CompressLogs: The process cannot access the file because it is being used by another process. Continuing store the logs");
                }
                catch (Exception e)
                {
                    Logger.Error(e);
                }

            }

            private void GetCurrentConfig()
            {
                Task.Run(() =>
                {
                    // The registry reads run on a pool thread while this method waits for them. A
                    // missing uuid or key becomes an empty string, and a missing host becomes the
                    // loopback address.
                    _uuid = LocalConfigManager.getRegistry("uuid") ?? "";
                    _key = LocalConfigManager.getRegistry("key") ?? "";
                    _host = LocalConfigManager.getRegistry("host") ?? "127.0.0.1";
                }).Wait();
                Logger.Info("Getting Sync Configuration " + _uuid + " " + _host);
                System.Console.WriteLine("Getting Sync Configuration " + _uuid + " " + _host);
                // Passes the uuid, which may be empty, to the shared logger's configuration before
                // any housekeeping runs.
                Bradevo.Common.Utils.Logger.Config(_uuid);
            }

            /// <summary>
            /// Returns true while less than the given days plus hours have passed since fromDate.
            /// For example, with days 7 and a fromDate six days ago the difference is under seven
            /// days, so it returns true and the caller skips its work.
            /// </summary>
            bool IsNotTime(int days = 0, int hours = 0, DateTime fromDate = new DateTime())
            {
                TimeSpan diff = DateTime.Now.Subtract(fromDate);
                TimeSpan forgetTime = new TimeSpan(days, hours, 0, 0);
                return diff < forgetTime;
            }

            private static void DeleteDirectory(string target_dir)
            {
                InstallManager.DeleteDirectory(target_dir);
            }

            private void CheckSysLogLevel()
            {
                // Task.Run unwraps the task returned by UpdateSyslogLevel, so Wait blocks until
                // the level is fetched and applied. A failure comes out as an AggregateException,
                // which the caller's catch handles.
                Task.Run(() =>
                {
                    return UpdateSyslogLevel();

                }).Wait();
            }

            private async Task<bool> UpdateSyslogLevel()
            {
                // Uses _uuid as read at startup, so an empty uuid is still sent to the API.
                Logger.Info("Updating Logs Configuration " + _uuid + " " + _host);
                var logLevel = await _apiManager.GetSyslogLevel(_uuid);
                Bradevo.Common.Utils.Logger.SetSyslogLevel(logLevel);
                return true;
            }

            private void CompressPackagesIfNeeded()
            {
                // Runs on its own thread so archiving does not block the loop. A new thread starts
                // on every housekeeping pass, and each one returns at once until a day has passed.
                new Thread(CompressPackagesAndDelete).Start();
            }

            private void CompressPackagesAndDelete()
            {
                // Daily check, counted from service start or the last archive. The timestamp moves
                // before any work is done, so a failed archive waits another day.
                if (IsNotTime(1, 0, _lastPackagesCompressTime))
                    return;
                _lastPackagesCompressTime = DateTime.Now;

                // Runs on its own thread, so a failure is logged here rather than ending the
                // process.
                try
                {
                    string packagesFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Quatetro\\Logs\\packages\\";
                    // Returns the folder whether or not it already existed.
                    DirectoryInfo packageDir = Directory.CreateDirectory(packagesFolder);
                    string zipName = $"{DateTime.Now:yy-MM-dd}.zip";
                    string zipPath = packagesFolder + zipName;

                    // Takes only XML files directly in the folder; the pattern leaves out the zip
                    // files written here.
                    FileInfo[] packageFiles = packageDir.GetFiles("*.xml", SearchOption.TopDirectoryOnly);
                    // The archive is written and closed before any file is deleted, so a failure while
                    // zipping leaves the XML files in place.
                    using (ZipArchive archiveFile = ZipFile.Open(zipPath, ZipArchiveMode.Create))
                    {
                        foreach (FileInfo file in packageFiles)
                        {
                            archiveFile.CreateEntryFromFile(file.FullName, Path.GetFileName(file.FullName));
                        }
                    }

                    foreach (FileInfo file in packageFiles)
                    {
                        // Clearing the attributes first allows read-only files to be deleted, since
                        // File.Delete refuses read-only files.
                        File.SetAttributes(file.FullName, FileAttributes.Normal);
                        File.Delete(file.FullName);
                    }
                }
                catch (Exception e)
                {
                    Logger.Error("The compression of packages has failed. " + e.Message);
                }
            }
        }
    }
}
