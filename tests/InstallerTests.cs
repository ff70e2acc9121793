/*
 * Runs the installer's Program through reflection inside fresh temporary folders and checks what
 * it leaves on disk. It also drives the service's housekeeping and the receiver's file replay.
 * Globals.SERVICE_PATH and INSTALLER_SERVICE_PATH are static and reassigned by each test, and
 * InstallerIn changes the process-wide current directory, so these tests share and change global
 * state. Housekeeping is tested by pushing private DateTime fields back with Support.SetField and
 * then calling the private method directly; a second call shows the effect of crossing the
 * interval.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Quatetro.Bradevo.Common.Utils;
using Quatetro.Bradevo.Service;
using Quatetro.Bradevo.Service.Networking;
using Xunit;

namespace Quatetro.Bradevo.Tests
{
    public class InstallerTests
    {
        /// <summary>
        /// Support.Call reaches static members of the installer through this type, such as Main and
        /// ExtractPackage.
        /// </summary>
        private static readonly Type Installer = typeof(Quatetro.Bradevo.Installer.Program);

        private static string TempDir()
        {
            // The Guid in the name gives each call a new, empty folder.
            string dir = Path.Combine(Path.GetTempPath(), "inst-" + Guid.NewGuid());
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Each entry holds its own name as text, so any extracted file shows by its content which
        /// entry it came from.
        /// </summary>
        private static void Zip(string path, params string[] entries)
        {
            using (var archive = ZipFile.Open(path, ZipArchiveMode.Create))
                foreach (string entry in entries)
                    using (var writer = new StreamWriter(archive.CreateEntry(entry).Open()))
                        writer.Write(entry);
        }

        /// <summary>
        /// The current directory is process-wide, so the finally restores it even when Main throws.
        /// </summary>
        private static void InstallerIn(string folder, params string[] args)
        {
            string current = Environment.CurrentDirectory;
            Environment.CurrentDirectory = folder;
            try { Support.Call(Installer, "Main", new object[] { args }); }
            finally { Environment.CurrentDirectory = current; }
        }

        [Fact]
        public void InstallFillsServicePathCopiesItselfWithItsLibrariesAndWritesTheShortcut()
        {
            string root = TempDir();
            Globals.SERVICE_PATH = Path.Combine(root, "BradevoService");
            Globals.INSTALLER_SERVICE_PATH = Path.Combine(root, "Synchronizer");
            InstallerIn(root);
            Assert.False(Directory.Exists(Globals.SERVICE_PATH)); // no .data file, nothing installed

            // Copies the built installer output but skips any .data file, so the package zipped
            // below is the only one present.
            foreach (string file in Directory.GetFiles(Path.Combine(Support.RepoRoot, "Quatetro.Bradevo.Installer", "bin", "Debug")).Where(f => !f.EndsWith(".data")))
                File.Copy(file, Path.Combine(root, Path.GetFileName(file)));
            // These three files are deleted from the data path first, so the asserts after the
            // second run prove that the installer wrote them there.
            string[] needed = { "Quatetro.Bradevo.Common.dll", "DotNetZip.dll", "Quatetro.Bradevo.Installer.exe.config" };
            foreach (string file in needed) File.Delete(Support.DataPath(file));
            // After this run the test expects the package contents extracted under SERVICE_PATH
            // and a copy of the .data file under INSTALLER_SERVICE_PATH.
            Zip(Path.Combine(root, "Quatetro.Bradevo.Service.data"), "Quatetro.Bradevo.Service.exe", "NLog.config");
            InstallerIn(root);
            Assert.True(File.Exists(Path.Combine(Globals.SERVICE_PATH, "NLog.config")));
            Assert.True(File.Exists(Path.Combine(Globals.INSTALLER_SERVICE_PATH, "Quatetro.Bradevo.Service.data")));
            foreach (string file in needed) Assert.True(File.Exists(Support.DataPath(file)), file);
            // WshShortcut.Save writes the shortcut as a shell script whose second line is a
            // comment long enough to cover offset 0x15, so the byte the installer sets there can
            // be read back without breaking the script.
            string shortcut = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "Bowling Synchronizer.lnk");
            Assert.Equal(0x22, File.ReadAllBytes(shortcut)[0x15]);
        }

        [Fact]
        public void UninstallStopsTheServiceAndDeletesServicePath()
        {
            // The service path holds an empty file named like the service exe, so the process
            // started below carries that path in its command line.
            Globals.SERVICE_PATH = TempDir();
            string exe = Path.Combine(Globals.SERVICE_PATH, "Quatetro.Bradevo.Service.exe");
            File.WriteAllText(exe, "");
            string path = Environment.GetEnvironmentVariable("PATH");
            // stubs/bin goes first on PATH, so commands the installer runs by name are found there
            // before system ones; the finally restores PATH.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(Support.RepoRoot, "stubs", "bin") + ":" + path);
            // The process sleeps for 30 seconds with the exe path as an argument; uninstall is
            // expected to end it within the 5-second wait below.
            Process service = Process.Start(new ProcessStartInfo("sh", "-c \"sleep 30; true\" " + exe) { UseShellExecute = false });
            try
            {
                InstallerIn(Globals.SERVICE_PATH, "uninstall");
                Assert.True(service.WaitForExit(5000));
                Assert.False(Directory.Exists(Globals.SERVICE_PATH));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
                // Kills the sleeper only if it is still running, so a failed assert does not leave
                // it behind.
                if (!service.HasExited) service.Kill();
            }
        }

        [Fact]
        public void ExtractPackageRefusesAnEntryOutsideTheServiceFolder()
        {
            string root = TempDir();
            Globals.SERVICE_PATH = Path.Combine(root, "BradevoService");
            string package = Path.Combine(root, "evil.data");
            // "../evil.txt" resolves to root, one level above SERVICE_PATH, which is where the
            // second assert looks.
            Zip(package, "ok.txt", "../evil.txt");
            // ExtractPackage must throw InvalidDataException without writing the escaping entry.
            Assert.Throws<InvalidDataException>(() => Support.Call(Installer, "ExtractPackage", package));
            Assert.False(File.Exists(Path.Combine(root, "evil.txt")));
        }

        [Fact]
        public void HousekeepingArchivesPackagesDaily_AndAFailedArchiveKeepsTheFiles()
        {
            var service = new Program.SynchronizerService();
            string packages = Support.DataPath(@"Logs\packages");
            Directory.CreateDirectory(packages);
            string xml = Path.Combine(packages, "package-test.xml");
            File.WriteAllText(xml, "<SNSPackage />");
            // The archive is named after today's date as two-digit year, month and day; it is
            // deleted first so the first archiving run starts without one.
            string zip = Path.Combine(packages, DateTime.Now.ToString("yy-MM-dd") + ".zip");
            File.Delete(zip);

            Support.Call(service, "CompressPackagesAndDelete");
            Assert.True(File.Exists(xml)); // less than a day since the service started

            // Moving the last compress time back one day lets the daily check pass, so this call
            // archives and deletes the xml.
            Support.SetField(service, "_lastPackagesCompressTime", DateTime.Now.AddDays(-1));
            Support.Call(service, "CompressPackagesAndDelete");
            Assert.False(File.Exists(xml));
            using (var archive = ZipFile.OpenRead(zip))
                Assert.Contains(archive.Entries, e => e.Name == "package-test.xml");

            File.WriteAllText(xml, "<SNSPackage />");
            Support.SetField(service, "_lastPackagesCompressTime", DateTime.Now.AddDays(-1));
            Support.Call(service, "CompressPackagesAndDelete"); // today's zip exists: logged, the file stays
            Assert.True(File.Exists(xml));
            File.Delete(xml);
        }

        [Fact]
        public void HousekeepingClearsLogFoldersWeekly()
        {
            var service = new Program.SynchronizerService();
            string old = Support.DataPath(@"OldLogs\old.zip");
            Directory.CreateDirectory(Path.GetDirectoryName(old));
            File.WriteAllText(old, "");

            // Six days back must keep the old logs and seven days must clear them, which puts the
            // weekly threshold between the two.
            Support.SetField(service, "_lastDateCheck", DateTime.Now.AddDays(-6));
            Support.Call(service, "RemoveLogsFolder");
            Assert.True(File.Exists(old));

            Support.SetField(service, "_lastDateCheck", DateTime.Now.AddDays(-7));
            Support.Call(service, "RemoveLogsFolder");
            Assert.False(File.Exists(old));
            // Clearing also has to leave the Logs folder itself empty.
            Assert.Empty(Directory.GetFileSystemEntries(Support.DataPath("Logs")));
        }

        [Fact]
        public void FileReplayReadsEachPackageFileOnceAndEnds_AndLaterTicksStoreNothingMore()
        {
            // A fixed absolute folder that the replay reads. It is emptied first so that 01.xml is
            // the only input, and the whole of /syncfiles is removed in the finally.
            const string folder = "/syncfiles/xml";
            Directory.CreateDirectory(folder);
            foreach (string file in Directory.GetFiles(folder)) File.Delete(file);
            File.WriteAllText(Path.Combine(folder, "01.xml"), Support.Sample("01-lane-issued.xml", "replay"));
            // A global switch; it is reset in the finally so that receivers in other tests do not
            // replay files.
            Globals.ENABLE_RUN_FILE_SIMULATION = true;
            try
            {
                var receiver = new DataReceiver();
                // The replay runs outside this call, so the results are polled with WaitUntil.
                receiver.ProcessTick("127.0.0.1");
                Assert.True(Support.WaitUntil(() => Support.Games("B-BEN-replay").Count == 1));
                Assert.True(Support.WaitUntil(() => !(bool)Support.Field(receiver, "_fileSimulationRunning")));
                // Keeps the processor's posting thread, so the later assert can show that further
                // ticks did not start a second one.
                object posting = Support.Field(Support.Field(receiver, "_dataProcessor"), "_dequeueThread");
                receiver.ProcessTick("127.0.0.1");
                receiver.ProcessTick("127.0.0.1");
                // Gives the two extra ticks time to store anything they would store before the
                // count is checked.
                System.Threading.Thread.Sleep(500);
                Assert.Single(Support.Games("B-BEN-replay"));
                Assert.Same(posting, Support.Field(Support.Field(receiver, "_dataProcessor"), "_dequeueThread")); // one posting loop
            }
            finally
            {
                Globals.ENABLE_RUN_FILE_SIMULATION = false;
                Directory.Delete("/syncfiles", true);
            }
        }
    }
}
