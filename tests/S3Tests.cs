/*
 * Drives the update and log-upload paths of AmazonUtility, the installer and the service against
 * an S3 endpoint; the buckets are filled with PutObject. Each release is a zip holding one service
 * exe whose text is "release " plus the version, so after an installer run the exe's content shows
 * which release was applied. NewServicePath gives each run a fresh SERVICE_PATH, and Run captures
 * the installer's console output. LastStable.txt and Beta.txt are overwritten between steps, so
 * the order of steps within a test matters.
 */
using System;
using System.IO;
using System.IO.Compression;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using Quatetro.Bradevo.Common.Utils;
using Quatetro.Bradevo.Service;
using Xunit;

namespace Quatetro.Bradevo.Tests
{
    /// <summary>Runs against the S3 stand-in (stubs/s3) that test.sh starts at S3_SERVICE_URL.</summary>
    public class S3Tests
    {
        /// <summary>
        /// One client for all tests, built by the same AmazonUtility.CreateClient with the Globals
        /// keys that the code under test uses.
        /// </summary>
        private static readonly AmazonS3Client S3 = AmazonUtility.CreateClient(new BasicAWSCredentials(Globals.ACCESS_KEY, Globals.SECRET_KEY));
        private static readonly Type Installer = typeof(Quatetro.Bradevo.Installer.Program);

        private static void Put(string key, string text) =>
            S3.PutObject(new PutObjectRequest { BucketName = "update.vendor.example", Key = key, ContentBody = text });

        private static void PutRelease(string version)
        {
            // GetTempFileName creates the file, so it is deleted: ZipFile.Open in Create mode
            // fails on an existing file.
            string zip = Path.GetTempFileName();
            File.Delete(zip);
            using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
                using (var writer = new StreamWriter(archive.CreateEntry("Quatetro.Bradevo.Service.exe").Open()))
                    writer.Write("release " + version);
            // Releases live under "Releases/Release-" plus the version plus ".data"; the update
            // tests below look them up by that version.
            S3.PutObject(new PutObjectRequest { BucketName = "update.vendor.example", Key = "Releases/Release-" + version + ".data", FilePath = zip });
        }

        private static string NewServicePath()
        {
            Globals.SERVICE_PATH = Path.Combine(Path.GetTempPath(), "svc-" + Guid.NewGuid());
            return Path.Combine(Globals.SERVICE_PATH, "Quatetro.Bradevo.Service.exe");
        }

        /// <summary>
        /// Console.Out is restored in the finally even if Main throws, so later output is not lost.
        /// </summary>
        private static string Run(params string[] args)
        {
            var output = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(output);
            try { Support.Call(Installer, "Main", new object[] { args }); }
            finally { Console.SetOut(console); }
            return output.ToString();
        }

        [Fact]
        public void VersionsCompareByMajorMinorPatch()
        {
            // Versions compare part by part as numbers, not as strings: 1.10.0 beats 1.9.9, equal
            // versions are not greater and an empty one loses. ThereIsReleaseVersion is true only
            // when its second argument is the newer one.
            Assert.True(AmazonUtility.Is1GreaterThan2("1.10.0", "1.9.9"));
            Assert.True(AmazonUtility.Is1GreaterThan2("2.0.0", "1.99.99"));
            Assert.False(AmazonUtility.Is1GreaterThan2("1.2.3", "1.2.3"));
            Assert.False(AmazonUtility.Is1GreaterThan2("", "1.0.0"));
            Assert.True(AmazonUtility.ThereIsReleaseVersion("1.0.0", "1.0.1"));
            Assert.False(AmazonUtility.ThereIsReleaseVersion("1.0.1", "1.0.0"));
        }

        [Fact]
        public void BetaNeedsTheUuidListedAndTheBetaRelease()
        {
            // The beta release is removed first, so having the uuid listed in Beta.txt is shown to
            // be not enough on its own.
            S3.DeleteObject("update.vendor.example", "Releases/Release-beta.data");
            Put("Beta.txt", "other-center beta-center");
            Assert.False(AmazonUtility.ThereIsBetaVersion("beta-center"));
            PutRelease("beta");
            Assert.True(AmazonUtility.ThereIsBetaVersion("beta-center"));
        }

        [Fact]
        public void UpdateDownloadsANewerStableRelease_ElseTheBeta_ElseNothing()
        {
            Support.SetConfig("uuid", "beta-center");
            // Without a version argument, update only prints that message.
            Assert.Contains("Need to enter the version", Run("update"));

            string exe = NewServicePath();
            // A stable 9.0.1 is newer than the running 1.0.0, so it is expected to be downloaded
            // to the data path and extracted into the new service path.
            Put("LastStable.txt", "9.0.1");
            PutRelease("9.0.1");
            Run("update", "1.0.0");
            Assert.True(File.Exists(Support.DataPath("Release-9.0.1.data")));
            Assert.Equal("release 9.0.1", File.ReadAllText(exe));

            exe = NewServicePath();
            // The stable release is now older than 1.0.0, so the listed uuid and the beta release
            // lead to the beta being applied.
            Put("LastStable.txt", "0.0.1");
            Put("Beta.txt", "beta-center");
            PutRelease("beta");
            Run("update", "1.0.0");
            Assert.Equal("release beta", File.ReadAllText(exe));

            exe = NewServicePath();
            // With the uuid no longer listed and the stable release older, nothing is extracted
            // and the exe never appears.
            Put("Beta.txt", "other-center");
            Run("update", "1.0.0");
            Assert.False(File.Exists(exe));
        }

        [Fact]
        public void UpdateDownloadedAppliesALocalRelease_OrSaysItIsMissing()
        {
            // Version 0.0.404 was never put, so no local release exists for it.
            Assert.Contains("Release not downloaded.", Run("update-downloaded", "0.0.404"));
            PutRelease("8.0.0");
            // Fetches the release into local storage first, since update-downloaded is expected to
            // apply it without contacting S3.
            AmazonUtility.GetFile("Release-8.0.0.data");
            string exe = NewServicePath();
            Run("update-downloaded", "8.0.0");
            Assert.Equal("release 8.0.0", File.ReadAllText(exe));
        }

        [Fact]
        public void HourlyLogUploadZipsLogsIntoTheLogsBucket_WhenDebugLoggingIsOn()
        {
            Support.SetConfig("uuid", "log-center");
            Directory.CreateDirectory(Support.DataPath("Logs"));
            File.WriteAllText(Support.DataPath(@"Logs\upload.log"), "log line");
            var service = new Program.SynchronizerService();
            // Two hours back is enough for the hourly upload check to pass.
            DateTime hourAgo = DateTime.Now.AddHours(-2);
            Support.SetField(service, "_lastS3UpdateTime", hourAgo);
            string key = "log-center/" + DateTime.Now.ToString("yy-MM-dd") + ".zip";
            // The object may not exist yet; the delete only makes sure that any object found later
            // comes from this upload.
            try { S3.DeleteObject("logs.example", key); } catch (AmazonS3Exception) { }

            // The upload is expected only while debug logging is on; the finally puts the level
            // back to Info.
            Logger.SetSyslogLevel("Debug");
            try
            {
                Support.Call(service, "UploadLogsToS3");
                // The upload may finish after the call returns, so the object's size is polled and
                // a missing object counts as not yet there.
                Assert.True(Support.WaitUntil(() =>
                {
                    try { return S3.GetObjectMetadata("logs.example", key).ContentLength > 0; }
                    catch (AmazonS3Exception) { return false; }
                }));
            }
            finally { Logger.SetSyslogLevel("Info"); }
        }
    }
}
