/*
 * Takes SNS XML packages from one of two sources and hands them to a DataProcessor: a TCP
 * connection to the sync server, or, in file simulation mode, XML files in a syncfiles\packages
 * folder. Each ProcessTick call chooses the source from _runFileSimulation. TCP data is queued by
 * DataReceivedHandler and drained by a background thread that splits it into packages, parses each
 * one, passes it on and archives a copy as a file. File packages go straight to the processor. The
 * managers built in the constructor stay with the processor for the object's lifetime.
 */
using Quatetro.Bradevo.Common.Utils;
using Quatetro.Bradevo.Service.BusinessLogic;
using Quatetro.Bradevo.Service.Packages;
using Quatetro.Bradevo.Service.Packages.SNSStructure;
using NLog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using System.Timers;

namespace Quatetro.Bradevo.Service.Networking
{
    public class DataReceiver
    {
        private static readonly ILogger Logger = Common.Utils.Logger.Default;
        /// <summary>
        /// Counts DataReceivedHandler calls, which are raw chunks, not the packages split out of
        /// them.
        /// </summary>
        private long _receivedPackageCounter;
        /// <summary>
        /// Incremented for each archived package and appended to that package's file name.
        /// </summary>
        private long _archivedPackageCounter;
        private string[] _xmlFilePaths;
        /// <summary>
        /// Index of the next entry in _xmlFilePaths to read. It is never reset, so a later scan
        /// starts at this index of the new list.
        /// </summary>
        private int _xmlFileCounter;
        private readonly bool _isRunning;
        private string _host;
        private bool _runFileSimulation;
        /// <summary>
        /// Set while a file reader thread is active, so RunFileSimulation does not start a second
        /// one; the reader clears it when it finishes.
        /// </summary>
        private bool _fileSimulationRunning;

        private const string PackageEndTag = "</SNSPackage>";
        /// <summary>
        /// Signalled by DataReceivedHandler to wake ParseDataReceived early from its 5 s wait.
        /// </summary>
        private readonly ManualResetEvent _dataReceivedEvent;
        private readonly ConcurrentQueue<string> _itemsToProcess;
        private readonly DataProcessor _dataProcessor;

        private AsynchronousTCPClient _tcpClient;
        private System.Timers.Timer _fileTimer;

        /// <summary>
        /// Starts two background threads here, so they do not keep the process alive: one parses
        /// queued data while _isRunning, which is set only here, and one deletes old logs every
        /// hour.
        /// </summary>
        public DataReceiver()
        {
            _isRunning = true;
            // Read once here. StopSimulation can clear it later, which moves ProcessTick to the
            // TCP path.
            _runFileSimulation = Globals.ENABLE_RUN_FILE_SIMULATION;
            _dataReceivedEvent = new ManualResetEvent(false);
            _itemsToProcess = new ConcurrentQueue<string>();

            // The same LaneManager and TeamManager instances go to both GameManager and
            // DataProcessor.
            LaneManager laneManager = new LaneManager();
            TeamManager teamManager = new TeamManager();
            GameManager gameManager = new GameManager(laneManager, teamManager);
            _dataProcessor = new DataProcessor(laneManager, teamManager, gameManager);

            Thread dataReceivedThread = new Thread(ParseDataReceived) { IsBackground = true };
            dataReceivedThread.Start();

            // Start cleanup thread — runs every hour and deletes logs older than 7 days
            Thread logCleanupThread = new Thread(DeleteOldLogs) { IsBackground = true };
            logCleanupThread.Start();
        }

        /// <summary>
        /// In simulation mode, only a tick made while no reader is running starts a scan; otherwise
        /// each tick makes sure the TCP connection is up.
        /// </summary>
        public void ProcessTick(string host)
        {
            _host = host;

            if (_runFileSimulation && !_fileSimulationRunning)
            {
                RunFileSimulation();
            }
            else if (!_runFileSimulation)
            {
                RunProcessService();
            }
        }

        private void RunFileSimulation()
        {
            SetStatus("Running file simulation");
            Logger.Info("Running file simulation");

            // Walks four folders up from the working directory, splitting on backslashes:
            // C:\a\b\c\d\e\f has seven parts, keeps three, and gives C:\a\b\syncfiles\packages\.
            // With four parts or fewer, Take keeps nothing and the path becomes
            // \syncfiles\packages\ at the root of the current drive.
            string[] dirs = Directory.GetCurrentDirectory().Split('\\');
            string positionsList = string.Join("\\", dirs.ToList().Take(dirs.Length - 4));
            positionsList = $"{positionsList}\\syncfiles\\packages\\";

            try
            {
                // Only .xml files directly in that folder are listed. The new list replaces any
                // earlier one, while _xmlFileCounter keeps its place.
                _xmlFilePaths = Directory.GetFiles(positionsList, "*.xml", SearchOption.TopDirectoryOnly);
                Console.WriteLine("Number of files found: {0}", _xmlFilePaths.Length);

                if (_xmlFilePaths.Length > 0 && !_fileSimulationRunning)
                {
                    _fileSimulationRunning = true;
                    // The reader runs on its own thread and clears _fileSimulationRunning when
                    // CheckFiles returns, which lets a later tick scan again.
                    new Thread(() =>
                    {
                        Thread.CurrentThread.IsBackground = true;
                        CheckFiles();
                        _fileSimulationRunning = false;
                    }).Start();

                    // EndRequestDequeue is the counterpart of this call in
                    // ConnectionClosedHandler.
                    _dataProcessor.BeginRequestDequeue();
                }
            }
            catch (DirectoryNotFoundException e)
            {
                // A missing folder ends simulation for good, so later ticks use TCP. Other
                // GetFiles exceptions, such as access errors, are not caught and reach
                // ProcessTick's caller.
                StopSimulation();
                Console.WriteLine("Directory error: {0}", e.Message);
            }
        }

        private void RunProcessService()
        {
            // While the client is connected this method does nothing, so repeated ticks cost
            // nothing once the link is up.
            if (_tcpClient == null || !_tcpClient.Connected)
            {
                SetStatus("Connecting...");

                // A client that failed to connect is kept and retried on the next tick, so its
                // handlers are subscribed only once.
                if (_tcpClient == null)
                {
                    _tcpClient = new AsynchronousTCPClient(PackageEndTag);
                    _tcpClient.ConnectionClosed += ConnectionClosedHandler;
                    _tcpClient.DataReceived += DataReceivedHandler;
                }

                // PortNumber comes from app settings. int.Parse throws if it is missing or not a
                // number, and that exception is outside the try below.
                if (!_tcpClient.Connect(_host, int.Parse(ConfigurationManager.AppSettings["PortNumber"])))
                {
                    var timestamp = DateTimeOffset.Now;
                    SetStatus("Connection failed " + timestamp);
                    Logger.Info("Connection failed " + timestamp);
                    return;
                }

                try
                {
                    SetStatus("Connected to Bradevo Sync");
                    Logger.Info("Connected to Bradevo Sync");

                    // The first message after connecting is a login request that names the client
                    // type.
                    SNSPackage package = new SNSPackage();
                    package.AddPackageItems(new SNSLoginRequest { NotificationClientType = "Quatetro" });

                    _tcpClient.SendData(SNSParser.PackageToString(package));
                    _dataProcessor.BeginRequestDequeue();
                }
                catch (Exception e)
                {
                    Logger.Error(e);
                }
            }
        }

        private void DataReceivedHandler(string data)
        {
            // The item is enqueued before Set, so the woken parser finds it.
            _itemsToProcess.Enqueue(data);
            _dataReceivedEvent.Set();
            _receivedPackageCounter++;

            Logger.Info(string.Format("{0} package(s) received...", _receivedPackageCounter));
        }

        private void ConnectionClosedHandler()
        {
            // Dropping the client makes RunProcessService build a new one with fresh handler
            // subscriptions.
            _tcpClient = null;
            _dataProcessor.EndRequestDequeue();

            SetStatus("Connection to Sync server closed");
            Logger.Info("Connection to Sync server closed");

            // Reconnects at once; if that fails, the next ProcessTick tries again.
            RunProcessService();
        }

        private void ParseDataReceived()
        {
            while (_isRunning)
            {
                try
                {
                    while (_itemsToProcess.TryDequeue(out string dequeued))
                    {
                        // A null item ends this thread, and with it all further parsing.
                        if (dequeued == null) return;

                        // The XML declaration is the split marker, so a chunk carrying two
                        // packages yields two pieces. RemoveEmptyEntries drops the empty text
                        // before the first declaration.
                        string[] packages = dequeued.Split(new[] { "<?xml version=\"1.0\" encoding=\"utf-8\"?>" }, StringSplitOptions.RemoveEmptyEntries);

                        foreach (var package in packages)
                        {
                            // The split removed the declaration, so it is put back to give the
                            // parser a complete document.
                            string packageString = "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + package;
                            // A parse failure jumps to the outer catch and drops the rest of this
                            // chunk's pieces; other queued chunks are drained after the wait
                            // below.
                            SNSPackage sNSPackage = SNSParser.PackageFromString(packageString);
                            // Replaces the TimeReceived from construction or from the XML with the
                            // local time of receipt.
                            sNSPackage.Postmark.TimeReceived = DateTime.Now;
                            _dataProcessor.AddPackage(sNSPackage);

                            try
                            {
                                string packageItemsJson = Newtonsoft.Json.JsonConvert.SerializeObject(sNSPackage.PackageItemsArray);

                                // A package whose only item serializes with no properties gives
                                // [{}] and is neither logged nor archived. A package with no items
                                // gives [] and is still written.
                                if (packageItemsJson != "[{}]")
                                {
                                    if (Globals.ENABLE_LOGS_RECEIVED)
                                    {
                                        Logger.Info("{\"" + packageItemsJson + "\"}");
                                    }

                                    // This packages folder is one of those DeleteOldLogs prunes,
                                    // so archived copies are removed once they are old enough.
                                    string savePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Quatetro\Logs\packages\";
                                    if (!Directory.Exists(savePath))
                                    {
                                        Directory.CreateDirectory(savePath);
                                    }

                                    // The millisecond part keeps names distinct for packages
                                    // written in the same second, and the archive counter for
                                    // those written in the same millisecond; hh is a 12-hour clock.
                                    string filename = savePath + "package-" + DateTime.Now.ToString("yyyy-M-d--hh-mm-ss-fff") + "-" + (++_archivedPackageCounter) + ".xml";
                                    File.WriteAllText(filename, packageString);

                                    SetStatus("Writing package " + filename);
                                }
                            }
                            catch (Exception e)
                            {
                                Logger.Error("Error with data reveived: " + e.Message);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("Error on data received: " + ex.Message);
                }

                // Reset comes before the wait, so a Set left over from an item already drained
                // cannot cut the next wait short. The 5 s timeout bounds how long the queue goes
                // unchecked.
                _dataReceivedEvent.Reset();
                _dataReceivedEvent.WaitOne(5000);
            }
        }

        private void DeleteOldLogs()
        {
            string basePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Quatetro" + @"\Logs";
            // Paired by index with filePatterns: packages holds the .xml archives from
            // ParseDataReceived, and the other folders hold .log files.
            string[] logDirs = { "Debug", "Error", "Info", "packages", "Trace" };
            string[] filePatterns = { "*.log", "*.log", "*.log", "*.xml", "*.log" };

            while (true)
            {
                try
                {
                    for (int i = 0; i < logDirs.Length; i++)
                    {
                        string dirPath = basePath + @"\" + logDirs[i];
                        string filter = filePatterns[i] ?? "";

                        if (!Directory.Exists(dirPath)) continue;

                        foreach (string f in Directory.GetFiles(dirPath, filter))
                        {
                            try
                            {
                                if (File.GetCreationTime(f) < DateTime.Now.AddDays(-7))
                                {
                                    File.Delete(f);
                                    Logger.Info("Deleted: " + f);
                                }
                                else
                                {
                                    Logger.Info("Skipped (not old enough): " + f);
                                }
                            }
                            catch (Exception e)
                            {
                                // A file that cannot be deleted is logged and left for the next
                                // pass, and the loop goes on with the rest.
                                Logger.Error("Error deleting " + f + ": " + e.Message);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // An error scanning a folder skips the remaining folders until the next pass.
                    Logger.Error("Error scanning folder: " + e.Message);
                }

                Thread.Sleep(3600000);
            }
        }

        /// <summary>
        /// Reads one file every 100 ms while the simulation flag stays set; ReadFilePackage clears
        /// it once all files are used.
        /// </summary>
        private void CheckFiles()
        {
            while (_xmlFilePaths.Length > 0 && _fileSimulationRunning)
            {
                ReadFilePackage();
                Thread.Sleep(100);
            }
        }

        private void StopSimulation()
        {
            _runFileSimulation = false;
            if (_runFileSimulation && _fileSimulationRunning)
            {
                _fileTimer.Stop();
                _fileTimer = null;
                _fileSimulationRunning = false;
                _dataProcessor.EndRequestDequeue();
            }
        }

        private void ReadFilePackage()
        {
            // _xmlFileCounter moves only after a successful read. A file that cannot be read is
            // tried again on the next 100 ms pass, while one that reads but fails to parse is
            // skipped.
            if (_xmlFileCounter < _xmlFilePaths.Length)
            {
                Console.WriteLine("Will read xml file {0} and parse as package...", _xmlFileCounter);
                string fileName = _xmlFilePaths[_xmlFileCounter];

                try
                {
                    var xml = File.ReadAllText(fileName);
                    _xmlFileCounter++;
                    SetStatus("", string.Format("{0} file(s)...", _xmlFileCounter));

                    SNSPackage package = SNSParser.PackageFromString(xml);
                    _dataProcessor.AddPackage(package);
                }
                catch (Exception ex)
                {
                    Logger.Warn("Error reading file " + fileName + ": " + ex.Message);
                    Console.WriteLine("Error reading file " + fileName + ": " + ex.Message);
                }
            }
            else
            {
                // Clearing the flag ends the loop in CheckFiles and lets the reader thread finish.
                Console.WriteLine("All files have been read");
                _fileTimer?.Stop();
                _fileSimulationRunning = false;
            }
        }

        /// <summary>
        /// Logs at Debug only when message, packages and errors are all non-empty. No call in this
        /// class passes errors, so each call goes to Trace with only the message.
        /// </summary>
        private void SetStatus(string message, string packages = "", string errors = "")
        {
            if (!string.IsNullOrEmpty(message) && !string.IsNullOrEmpty(packages) && !string.IsNullOrEmpty(errors))
            {
                Logger.Debug(message, packages, errors);
            }
            else
            {
                Logger.Trace(message);
            }
        }
    }
}
