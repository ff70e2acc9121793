/*
 * Receives score packages from the sync server over TCP, or replays XML files from disk, and
 * passes each one to a DataProcessor. A global flag read at construction picks the mode.
 * ProcessTick is called repeatedly: in TCP mode it connects and sends a login package, and in file
 * mode it starts one replay thread. DataReceivedHandler queues received text, and a worker thread
 * started in the constructor splits, parses, timestamps, forwards and archives it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Quatetro.Bradevo.Common.Utils;
using Quatetro.Bradevo.Service.BusinessLogic;
using Quatetro.Bradevo.Service.Packages;
using Quatetro.Bradevo.Service.Packages.SNSStructure;
using NLog;
using Newtonsoft.Json;

namespace Quatetro.Bradevo.Service.Networking
{
    public class DataReceiver
    {
        private readonly bool _isRunning;

        private readonly DataProcessor _dataProcessor;

        // Threaded Data Handling //
        private readonly System.Threading.ManualResetEvent _dataReceivedEvent;
        /// <summary>
        /// Filled by DataReceivedHandler and emptied by the worker thread; the reset event above
        /// wakes the worker when text arrives.
        /// </summary>
        private readonly ConcurrentQueue<String> _itemsToProcess;

        // Receiver //
        private string _host;
        /// <summary>
        /// Set to null when the connection closes, so the next connect builds a fresh client.
        /// </summary>
        private AsynchronousTCPClient _tcpClient;

        // File Simulation //
        private System.Timers.Timer _fileTimer;

        private string[] _xmlFilePaths;
        /// <summary>
        /// Index of the next file to replay; reloading the list in RunFileSimulation does not reset
        /// it, so a new replay continues from this index.
        /// </summary>
        private int _xmlFileCounter;

        private long _receivedPackageCounter = 0;
        private long _archivedPackageCounter = 0;

        /// <summary>
        /// _runFileSimulation picks the mode for each tick; _fileSimulationRunning stops a second
        /// replay thread from starting while one is active.
        /// </summary>
        private bool _runFileSimulation = false;
        private bool _fileSimulationRunning = false;

        private const string PackageEndTag = "</SNSPackage>";

        private readonly ILogger Logger = Common.Utils.Logger.Default;


        // ===================================================================== //
        // === Public methods ================================================== //
        // ===================================================================== //

        public DataReceiver()
        {
            // Must be true before the worker thread below starts, or its loop would exit at once.
            _isRunning = true;
            _runFileSimulation = Globals.ENABLE_RUN_FILE_SIMULATION;

            _dataReceivedEvent = new System.Threading.ManualResetEvent(false);
            _itemsToProcess = new ConcurrentQueue<string>();

            // The same lane and team managers go to both GameManager and DataProcessor, so both
            // work on one shared state.
            var laneManager = new LaneManager();
            var teamManager = new TeamManager();
            var gameManager = new GameManager(laneManager, teamManager);

            _dataProcessor = new DataProcessor(laneManager, teamManager, gameManager);

            // A background thread, so its endless loop does not keep the process alive after the
            // service stops.
            System.Threading.Thread workerParseThread = new System.Threading.Thread(ParseDataReceived) { IsBackground = true };
            workerParseThread.Start();
        }

        /// <summary>
        /// Stores the host for RunProcessService; in file mode a tick starts a replay only when
        /// none is running.
        /// </summary>
        public void ProcessTick(string host)
        {
            _host = host;
            if (_runFileSimulation)
            {
                if (!_fileSimulationRunning)
                    RunFileSimulation();

            } else {
                RunProcessService();
            }
           
        }

        private void RunFileSimulation()
        {
            SetStatus("Running file simulation");
            Logger.Info("Running file simulation");

            // get the current directory
            string[] directorySplit = Directory.GetCurrentDirectory().Split('\\');
            // remove the /bin/debug part from path
            string xmlDirectory = string.Join("\\", directorySplit.ToList().Take(directorySplit.Length - 4));
            // add syncfiles to go to the root of the project and get the xml files
            xmlDirectory += "\\syncfiles\\xml\\";

            // The folder comes from dropping the last four segments of the working directory:
            // C:\work\Svc\Proj\bin\Debug has six parts, keeps 6 - 4 = 2, C:\work, and files are
            // read from C:\work\syncfiles\xml\.
            try
            {
                _xmlFilePaths = Directory.GetFiles(xmlDirectory, "*.xml", System.IO.SearchOption.TopDirectoryOnly);
                Console.WriteLine("Number of files found: {0}", _xmlFilePaths.Length);

                if (_xmlFilePaths.Length > 0 && !_fileSimulationRunning)
                {
                    _fileSimulationRunning = true;
                    // A background thread, so it does not hold the process open; clearing the flag
                    // afterwards lets a later tick start again.
                    new System.Threading.Thread(() =>
                    {
                        System.Threading.Thread.CurrentThread.IsBackground = true;
                        CheckFiles();
                        _fileSimulationRunning = false;
                    }).Start();

                    _dataProcessor.BeginRequestDequeue();
                }
            }
            catch (DirectoryNotFoundException ex)
            {
                StopSimulation();
                Console.WriteLine("Directory error: {0}", ex.Message);
            }
        }
        private void RunProcessService()
        {
          // Does nothing while a connected client exists, so repeated ticks reconnect only after a
          // failure or close.
          if (_tcpClient == null || !_tcpClient.Connected)
          {
                SetStatus("Connecting...");
            
                if (_tcpClient == null)
                {
                    _tcpClient = new AsynchronousTCPClient(PackageEndTag);
                    _tcpClient.ConnectionClosed += ConnectionClosedHandler;
                    _tcpClient.DataReceived += DataReceivedHandler;
                }
                // A missing or non-numeric PortNumber setting makes int.Parse throw, and nothing
                // in this method catches it.
                int receiverPort =int.Parse(System.Configuration.ConfigurationManager.AppSettings["PortNumber"]);
                bool connected = _tcpClient.Connect(_host, receiverPort);

                if (!connected)
                {
                    DateTimeOffset nowOffset = DateTimeOffset.Now;
                    SetStatus("Connection failed " + nowOffset.ToString());
                    Logger.Info("Connection failed " + nowOffset.ToString());
                }
                else
                {
                    try
                    {
                        SetStatus("Connected to Bradevo Sync");
                        Logger.Info("Connected to Bradevo Sync");
                        // Send login request immediately after connecting
                        SNSPackage loginPackage = new SNSPackage();
                        loginPackage.AddPackageItems(new SNSLoginRequest { NotificationClientType = "Quatetro" });
                        _tcpClient.SendData(SNSParser.PackageToString(loginPackage));

                        // Dequeue starts only after the login was sent; if sending throws, the
                        // error is logged and dequeue is not started.
                        _dataProcessor.BeginRequestDequeue();
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex);
                    }
                }
            }
        }
        // ===================================================================== //
        // === Private methods ================================================= //
        // ===================================================================== //

        private void DataReceivedHandler(string data)
        {
            // Each call adds one chunk of received text and signals the worker; the counter only
            // feeds the log line.
            _itemsToProcess.Enqueue(data);
            _dataReceivedEvent.Set();
            _receivedPackageCounter++;
            Logger.Info($"{_receivedPackageCounter} package(s) received...");
        }

        private void ConnectionClosedHandler()
        {
            // Dequeue is ended before the immediate reconnect, which starts it again if the
            // connection succeeds.
            _tcpClient = null;
            _dataProcessor.EndRequestDequeue();
                SetStatus("Connection to Sync server closed");
                Logger.Info("Connection to Sync server closed");

            RunProcessService();
        }

        private void ParseDataReceived()
        {
            while (_isRunning)
            {
                try
                {
                    while (_itemsToProcess.TryDequeue(out string currentPackage))
                    {
                        // A null entry returns from the method, ending the worker loop and its
                        // thread.
                        if (currentPackage == null)
                            return;

                        // One chunk can hold several packages, each opened by an XML declaration;
                        // splitting removes the declaration, so it is put back before parsing. Two
                        // declared packages in one chunk give two bodies, and RemoveEmptyEntries
                        // drops the empty text before the first.
                        string[] delimiter = new string[] { "<?xml version=\"1.0\" encoding=\"utf-8\"?>" };
                        string[] packages = currentPackage.Split(delimiter, StringSplitOptions.RemoveEmptyEntries);

                        foreach (string package in packages)
                        {
                            SNSPackage p = SNSParser.PackageFromString("<?xml version=\"1.0\" encoding=\"utf-8\"?>" + package);
                            // The receive time comes from the local clock after parsing,
                            // overwriting any value read from the XML.
                            p.Postmark.TimeReceived = DateTime.Now;
                            // The package is handed on before archiving, so a failure in logging
                            // or writing the file below does not stop its processing.
                            _dataProcessor.AddPackage(p);

                            try
                            {
                                string jsonPackage = JsonConvert.SerializeObject(p.PackageItemsArray);

                                // A package whose items serialize to exactly one empty JSON object
                                // is neither logged nor archived.
                                if (jsonPackage != "[{}]")
                                {
                                    if (Globals.ENABLE_LOGS_RECEIVED)
                                    {
                                        Logger.Info("{\"" + jsonPackage + "\"}");
                                    }

                                    string packagePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Quatetro\Logs\packages\";

                                    if (!Directory.Exists(packagePath))
                                        Directory.CreateDirectory(packagePath);

                                    // The archive counter keeps apart packages written in the same millisecond.
                                    string filePath = packagePath + "package-" + DateTime.Now.ToString("yyyy-M-d--hh-mm-ss-fff") + "-" + (++_archivedPackageCounter) + ".xml";
                                    File.WriteAllText(filePath, "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + package);
                                    SetStatus("Writing package " + filePath);
                                }

                            }
                            catch (Exception ex)
                            {
                                Logger.Error("Error with data reveived: " + ex.Message);
                            }
                        }

                    }
                }catch(Exception ex)
                {
                    // A parse failure leaves the inner loop, so the rest of the current chunk is
                    // dropped and further queued chunks wait for the next pass.
                    Logger.Error("Error on data received: "+ex.Message);
                }
 
                // The 5000 ms timeout means queued text is picked up within about five seconds
                // even if no signal arrives.
                _dataReceivedEvent.Reset();
                _dataReceivedEvent.WaitOne(5000);
            }
        }

        // File Simulation //
        void CheckFiles()
        {
            while (_xmlFilePaths.Length > 0 && _fileSimulationRunning)
            {
                ReadFilePackage();
                System.Threading.Thread.Sleep(100);
            }
        }
        private void StopSimulation()
        {
            _runFileSimulation = false;
            // Stop the file timer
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
            // The counter moves on only after a successful read, so an unreadable file is tried
            // again on the next pass, while one that fails to parse is skipped.
            if (_xmlFileCounter < _xmlFilePaths.Length)
            {
                Console.WriteLine("Will read xml file {0} and parse as package...", _xmlFileCounter);
                string xmlFile = _xmlFilePaths[_xmlFileCounter];

                try
                {
                    var xmlString = File.ReadAllText(xmlFile);
                    _xmlFileCounter++;

                    SetStatus("", string.Format("{0} file(s)...", _xmlFileCounter));

                    // parse xml as package
                    var package = SNSParser.PackageFromString(xmlString);
                    _dataProcessor.AddPackage(package);

                }
                catch (Exception ex)
                {
                    Logger.Warn("Error reading file " + xmlFile + ": " + ex.Message);
                    Console.WriteLine("Error reading file " + xmlFile + ": " + ex.Message);
                }
            }
            else
            {
                Console.WriteLine("All files have been read");
                _fileTimer?.Stop();
                // Ends the reading loop, so a later tick can start a new replay.
                _fileSimulationRunning = false;
            }
        }

        private void SetStatus(string message, string packages = "", string errors = "")
        {
            // Debug is used only when all three strings are non-empty; otherwise just the message
            // goes to Trace, as for SetStatus("Connecting...").
            if (!string.IsNullOrEmpty(message) && !string.IsNullOrEmpty(packages) && !string.IsNullOrEmpty(errors))
                Logger.Debug(message, packages, errors);
            else
                Logger.Trace(message);
        }
        
    }
}
