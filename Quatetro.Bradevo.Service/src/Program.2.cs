/*
 * Hosts a Topshelf service that runs one background loop. Every five seconds the loop passes the
 * configured host to DataReceiver.ProcessTick, and on every 21st pass it runs a maintenance round.
 * That round checks the daemon service, launches the installer in update mode, uploads zipped logs
 * to Amazon S3, clears the log folders, archives package XML files and refreshes the syslog level.
 * Each step sits in its own try block, so one failure does not stop the others. The upload,
 * clearing and archiving steps keep their own last-run timestamps and act only after an hour or a
 * week has passed, and the configuration is read once before the loop starts.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Threading.Tasks;
using Amazon;
using Amazon.Runtime;
using Amazon.S3;
using Quatetro.Bradevo.Common.Utils;
using Quatetro.Bradevo.Service.Networking;
using Quatetro.Bradevo.Service.Utils;
using NLog;
using Topshelf;

namespace Quatetro.Bradevo.Service
{
    internal class Program
    {
        /// <summary>
        /// Registers the unhandled exception logger first, then hands control to Topshelf, which
        /// builds SynchronizerService through its parameterless constructor and calls its Start and
        /// Stop methods.
        /// </summary>
        private static void Main(string[] args)
        {
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            
            HostFactory.Run(x =>                                 
            {
                x.Service<SynchronizerService>();
                x.StartAutomatically();
                x.EnablePauseAndContinue();
                x.SetDescription("Sending bowling data to the cloud.");
                x.SetDisplayName("Quatetro Bradevo Synchronizer");
                x.SetServiceName("Quatetro.Bradevo.Service");
                x.SetStartTimeout(TimeSpan.FromMinutes(1));
                x.DependsOnEventLog();
            });
        }

        /// <summary>
        /// Only writes the exception to the console and the logger; the runtime still ends the
        /// process afterwards.
        /// </summary>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            var ex = (Exception)e.ExceptionObject;
            var logger = Common.Utils.Logger.Default;
            Console.WriteLine("CurrentDomain_UnhandledException caught : " + ex);
            logger.Error("CurrentDomain_UnhandledException caught : " + ex);
        }

        /// <summary>
        /// Owns the sync task and the timestamps that space out maintenance work. The timestamps
        /// start at construction time, so the first log upload and the first package archive come
        /// only after an hour of running, and the first folder clear only after seven days.
        /// </summary>
        internal class SynchronizerService : ServiceControl
        {
            private readonly ILogger Logger = Common.Utils.Logger.Default;
            private readonly DataReceiver _dataReceiver = new DataReceiver();
            /// <summary>
            /// Created unstarted in the constructor and started by Start; a Task can be started
            /// only once.
            /// </summary>
            private readonly Task _syncTask;
            /// <summary>
            /// Used by CompressLogs for the S3 upload and built from the fixed credentials in
            /// Globals.
            /// </summary>
            private readonly AmazonS3Client _client;
            
            /// <summary>
            /// Time of the last log folder clear, compared with a seven-day interval.
            /// </summary>
            private DateTime _lastDateCheck = DateTime.Now;
            
            /// <summary>
            /// Time of the last log upload; CompressLogs also names the zip file and the S3 key
            /// after its day.
            /// </summary>
            private DateTime _lastS3UpdateTime = DateTime.Now;
            
            /// <summary>
            /// Time of the last package archive, compared with a one-hour interval.
            /// </summary>
            private DateTime _lastPackagesCompressTime = DateTime.Now;
            
            private string _key;
            private string _uuid;
            private string _host;

            /// <summary>
            /// Counts loop passes; the maintenance round runs once the count goes past 20, and then
            /// the count resets.
            /// </summary>
            private int _updateCount = 0;

            APIManager _apiManager = new APIManager();


            /// <summary>
            /// Cleared by Stop; DoSync checks it once per pass.
            /// </summary>
            private Boolean _isRunning = true;

            public SynchronizerService()
            {
                _syncTask = new Task(DoSync);
                var credentials = new BasicAWSCredentials(Globals.ACCESS_KEY,  Globals.SECRET_KEY);
                _client = new AmazonS3Client(credentials, RegionEndpoint.EUWest2);
            }

            /// <summary>
            /// Returning true tells Topshelf the service has started, while the work itself runs on
            /// _syncTask.
            /// </summary>
            public bool Start(HostControl hostControl)
            {
                // Set here rather than in DoSync, so a Stop that comes before the task runs holds.
                _isRunning = true;
                _syncTask.Start();
                return true;
            }

            public bool Stop(HostControl hostControl)
            {
                // Stop returns at once without waiting; the loop ends after its current pass and
                // sleep, so up to five seconds plus any running work later.
                _isRunning = false;
                return true;
            }

            /// <summary>
            /// Worked example of the counter: a pass that begins with _updateCount at 20 logs the
            /// version because 20 % 5 is 0, raises the count to 21, resets it to 0 and runs
            /// maintenance. Passes that begin at 0 to 19 log the version only at 0, 5, 10 and 15.
            /// Maintenance therefore comes every 21 passes, about every 105 seconds plus the time
            /// the work takes.
            /// </summary>
            public void DoSync()
            {
                _updateCount = 0;
                // Configuration is read only here, so changes to uuid, key or host take effect
                // only after the service restarts.
                GetCurrentConfig();
                while (_isRunning)
                {
                    // Read on every pass because it is both logged and passed to the installer as
                    // "update <version>".
                    var version = AssemblyManager.GetVersionFromAssemblyLocation();
                    if (_updateCount % 5 == 0)
                    {
                        Logger.Info("Running on version " + version);
                    }
                    if (++_updateCount > 20)
                    {
                        _updateCount = 0;
                        try
                        {
                            Logger.Info("Checking the service daemon");
                            DaemonManager.StartDaemonService();
                        }
                        catch (Exception e)
                        {
                            Logger.Error("Error with daemon service: " + e.Message);
                        }
                        try
                        {
                            Logger.Info("Checking the service update");
                            var userPathInstaller = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Quatetro\Quatetro.Bradevo.Installer.exe";
                            var existFile = File.Exists(userPathInstaller);
                            if (existFile)
                            {
                                // The returned process handle is disposed at once, so the loop
                                // does not wait for the installer to finish.
                                Process.Start(userPathInstaller, "update " + version)?.Dispose();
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
                            // Runs before RemoveLogsFolder within the same round.
                            UploadLogsToS3();
                        }
                        catch (Exception)
                        {
                            Logger.Error("Log upload to AWS S3 failed.");
                        }

                        try
                        {
                            Logger.Info("Checking the remove of the logs");
                            RemoveLogsFolder();
                        }
                        catch (Exception)
                        {
                            Logger.Error("The remove of the log folders has failed.");
                        }
              
                        try
                        {
                            // The archiving runs on its own thread, so this try block catches only
                            // failures in starting that thread.
                            CompressPackagesIfNeeded();
                        }
                        catch (Exception e)
                        {
                            Logger.Error("The compression of packages has failed. " + e.Message);
                        }
                 
                        try
                        {
                            // Blocks the loop until the API answers; a failure arrives as an
                            // AggregateException and is logged below.
                            CheckSysLogLevel();
                        }
                        catch (Exception)
                        {
                            Logger.Error("The update of the syslog level has failed.");
                        }
                    }
                    

                    try
                    {
                        // An exception from the receiver is logged, and the loop moves on to the
                        // next pass.
                        _dataReceiver.ProcessTick(_host);
                    }
                    catch (Exception e)
                    {
                        Logger.Error(e);
                    }

                    Thread.Sleep(5000);
                }
            }

            /// <summary>
            /// Once seven days have passed since _lastDateCheck, deletes the OldLogs and Logs
            /// folders and recreates them empty. The Logs folder also holds the packages folder
            /// used by CompressPackagesAndDelete, so its archives are removed as well.
            /// </summary>
            private void RemoveLogsFolder()
            {
                try
                {
                    if (IsNotTime(7, 0, _lastDateCheck))
                    {
                        return;
                    }

                    // Stamped before anything is deleted, so a failed delete is not retried until
                    // another seven days have passed.
                    _lastDateCheck = DateTime.Now;
                    var pathOldLogs = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                                      @"\Quatetro\OldLogs\";
                    if (Directory.Exists(pathOldLogs))
                    {
                        //Removes all old logs
                        DeleteDirectory(pathOldLogs);
                    }

                    var pathLogs = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Quatetro\Logs\";
                    
                    if (Directory.Exists(pathLogs))
                    {
                        DeleteDirectory(pathLogs);
                    }
                    Directory.CreateDirectory(pathOldLogs);
                    Directory.CreateDirectory(pathLogs);
                }
                catch (Exception e)
                {
                    Logger.Error("Error removing folders: " + e.Message);
                }
            }

            /// <summary>
            /// At most once an hour, and only when a uuid is configured and logging is active,
            /// starts CompressLogs on a separate thread so that zipping and uploading do not block
            /// the loop.
            /// </summary>
            private void UploadLogsToS3()
            {
                try
                {
                    if (IsNotTime(0, 1, _lastS3UpdateTime))
                    {
                        return;
                    }

                    var uuid = LocalConfigManager.getRegistry("uuid");
                    if (string.IsNullOrEmpty(uuid))
                    {
                        Logger.Info("The client has not been defined to upload the logs. Please save the config on the client");
                        // The timestamp is not updated on this path, so every later maintenance
                        // round tries again until a uuid is saved.
                        return;
                    }

                    // Set before the thread starts because CompressLogs names the zip from this
                    // value.
                    _lastS3UpdateTime = DateTime.Now;
                    if (Common.Utils.Logger.IsLoggingActive())
                    {
                        var thread = new Thread(CompressLogs);
                        thread.Start();
                    }
                }
                catch (Exception e)
                {
                    Logger.Error(e);
                }
            }

            /// <summary>
            /// Zips the whole Logs folder, subfolders included, into OldLogs as a file named in
            /// yy-MM-dd form from _lastS3UpdateTime. It then uploads the zip with the uuid in the
            /// destination and waits for the upload on this thread.
            /// </summary>
            private void CompressLogs()
            {
                try
                {
                    var pathLogs = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Quatetro\Logs";
                    var pathOldLogs = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Quatetro\OldLogs\";
                    var uuid = LocalConfigManager.getRegistry("uuid");
                    
                    if (string.IsNullOrEmpty(uuid))
                    {
                        Logger.Info("The client has not been defined to upload the logs. Please save the config on the client");
                        return;
                    }
                    
                    if (!Directory.Exists(pathOldLogs))
                    {
                        Directory.CreateDirectory(pathOldLogs);
                    }

                    var zipFileName = $@"{pathOldLogs}\{_lastS3UpdateTime:yy-MM-dd}.zip";
                    // ZipFile.CreateFromDirectory throws when the target file already exists, so a
                    // second upload on the same day deletes the earlier zip and reuses the same
                    // file name and S3 key.
                    if (File.Exists(zipFileName))
                    {
                        File.Delete(zipFileName);
                    }

                    ZipFile.CreateFromDirectory(pathLogs, zipFileName);
                    if (File.Exists(zipFileName))
                    {
                        var awsFileName = $"{_lastS3UpdateTime:yy-MM-dd}.zip";
                        
                        AmazonUtility.GetTransferUtility(_client)
                            .UploadAsync(zipFileName, "logs.example/" + uuid, awsFileName).Wait();
                        
                        Logger.Info("Uploaded logs to AWS S3: " + awsFileName);
                    }
                    
                }
                catch (IOException)
                {
                    // An IOException, such as one from a log file held open, skips this upload;
                    // because the timestamp is already set, the next attempt comes an hour later.
                    Logger.Error("CompressLogs: The process cannot access the file because it is being used by another process. Continuing store the logs");
                }
                catch (Exception e)
                {
                    Logger.Error(e);
                }
            }


            /// <summary>
            /// Reads uuid, key and host through LocalConfigManager, falling back to empty strings
            /// and a local default host when a value is null, then configures logging with the
            /// uuid.
            /// </summary>
            private void GetCurrentConfig()
            {
                
                Task.Run(() =>
                {
                    _uuid = LocalConfigManager.getRegistry("uuid") ?? "";
                    _key = LocalConfigManager.getRegistry("key") ?? "";
                    _host = LocalConfigManager.getRegistry("host") ?? "127.0.0.1";
                }).Wait();
                
                Logger.Info("Getting Sync Configuration " + _uuid + " " + _host);
                Console.WriteLine("Getting Sync Configuration " + _uuid + " " + _host);
                Common.Utils.Logger.Config(_uuid);
            }
            
            /// <summary>
            /// Returns true while less than days plus hours have passed since fromDate. Example:
            /// IsNotTime(0, 1, t) with t 40 minutes ago compares 40 minutes with one hour and
            /// returns true, so the caller skips its work; at 61 minutes it returns false. When
            /// fromDate is left out it is DateTime.MinValue, and the result is false.
            /// </summary>
            private bool IsNotTime(int days = 0, int hours = 0, DateTime fromDate = new ())
            {
                var dif = DateTime.Now.Subtract(fromDate);
                var due = new TimeSpan(days, hours, 0, 0);
                return dif < due;
            }

            private static void DeleteDirectory(string target_dir)
            {
                Common.Utils.InstallManager.DeleteDirectory(target_dir);
            }

            
            private void CheckSysLogLevel()
            {
                Task.Run(() => { return UpdateSyslogLevel();}).Wait();
            }
            
            /// <summary>
            /// Asks APIManager for the syslog level of this uuid and applies it; the returned true
            /// carries no information.
            /// </summary>
            private async Task<bool> UpdateSyslogLevel()
            {
                Logger.Info("Updating Logs Configuration " + _uuid + " " + _host);
                
                Common.Utils.Logger.SetSyslogLevel(await _apiManager.GetSyslogLevel(_uuid));

                return true;
            }

            /// <summary>
            /// Starts a new thread on every maintenance round; the one-hour check happens inside
            /// CompressPackagesAndDelete.
            /// </summary>
            private void CompressPackagesIfNeeded()
            {
                var thread = new Thread(CompressPackagesAndDelete);
                thread.Start();
            }
            /// <summary>
            /// Moves the top-level *.xml files of the packages folder into a zip named after the
            /// current time to the second, so each run writes a new archive.
            /// </summary>
            private void CompressPackagesAndDelete()
            {

                if (IsNotTime(0, 1, _lastPackagesCompressTime))
                {
                    return;
                }

                try
                {
                    // Stamped even when no files turn up, so an empty check also waits another
                    // hour.
                    _lastPackagesCompressTime = DateTime.Now;
                    var packagesFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                                         @"\Quatetro\Logs\packages\";
                    // CreateDirectory returns the folder whether or not it already existed, which
                    // recreates it after RemoveLogsFolder has wiped Logs.
                    var dirInfo = Directory.CreateDirectory(packagesFolder);
                
                    var dateTimeSuffix = $"{DateTime.Now:yy-MM-dd HH-mm-ss}";
                    var zipFilePath = packagesFolder + $"{dateTimeSuffix}.zip";

                    var packageFiles = dirInfo.GetFiles("*.xml", SearchOption.TopDirectoryOnly);
                    //Do not continue if no files to compress
                    if (packageFiles.Length == 0)
                    {
                        return;
                    }
                    using (ZipArchive arch = ZipFile.Open(zipFilePath, ZipArchiveMode.Create))
                    {
                        // Each file is deleted right after its entry is added, so a failure
                        // partway through leaves the files already archived removed and the rest
                        // in place for the next run.
                        foreach (var file in packageFiles)
                        {
                            arch.CreateEntryFromFile(file.FullName, Path.GetFileName(file.FullName));
                            // Clears attributes such as read-only, which would make File.Delete
                            // fail.
                            File.SetAttributes(file.FullName, FileAttributes.Normal);
                            File.Delete(file.FullName);
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Error(e);
                }
            }
        }
    }
}
