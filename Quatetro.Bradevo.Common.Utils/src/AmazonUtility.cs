/*
 * Reads release information from an S3 bucket and downloads release files into a shared
 * application-data folder. Each S3 operation builds its own client through CreateClient, using the
 * Globals keys and either the default eu-west-2 endpoint or the S3_SERVICE_URL setting.
 * ThereIsReleaseVersion combines GetLastStableVersion with Is1GreaterThan2 to decide whether a
 * newer stable release exists. ThereIsBetaVersion checks whether a customer may get the beta
 * release, and GetFile saves a release object under CommonApplicationData\Quatetro. The S3 methods
 * catch their errors, write them to the console and NLog, and return an empty, false or null
 * result.
 */
using Amazon;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.IO;
using Amazon.S3.Model;
using Amazon.S3.Transfer;
using System.IO;

using NLog;
using System;

namespace Quatetro.Bradevo.Common.Utils
{
    public class AmazonUtility
    {
        private static readonly ILogger Logger = Utils.Logger.Default;

        // With the appSetting S3_SERVICE_URL the client goes to that endpoint, path style.
        public static AmazonS3Client CreateClient(AWSCredentials credentials)
        {
            string serviceUrl = System.Configuration.ConfigurationManager.AppSettings["S3_SERVICE_URL"];
            // Without the setting, the client uses the eu-west-2 region endpoint. With it,
            // AuthenticationRegion keeps request signing on eu-west-2, and path-style URLs put the
            // bucket name in the path instead of the host name.
            if (string.IsNullOrEmpty(serviceUrl)) return new AmazonS3Client(credentials, RegionEndpoint.EUWest2);
            return new AmazonS3Client(credentials, new AmazonS3Config { ServiceURL = serviceUrl, ForcePathStyle = true, AuthenticationRegion = RegionEndpoint.EUWest2.SystemName });
        }
        public static string GetLastStableVersion()
        {
            try
            {
                AWSCredentials credentials = new BasicAWSCredentials(Globals.ACCESS_KEY, Globals.SECRET_KEY);
                var client = CreateClient(credentials);
                GetObjectRequest request = new GetObjectRequest
                {
                    BucketName = "update.vendor.example",
                    Key = "LastStable.txt",
                };
                // The whole object body is returned unchanged, trailing line breaks included.
                // int.Parse in Is1GreaterThan2 accepts surrounding white space, so a final newline
                // does not break the comparison.
                string responseBody;
                using (GetObjectResponse response = client.GetObject(request))
                using (StreamReader reader = new StreamReader(response.ResponseStream))
                {
                    responseBody = reader.ReadToEnd();
                }
                return responseBody;
            }
            catch (AmazonS3Exception amazonS3Exception)
            {
                Console.WriteLine("Error encountered ***. Message:'{0}' when writing an object"
                    , amazonS3Exception.Message);

                Logger.Error("Error encountered ***. Message:'{0}' when writing an object"
                    , amazonS3Exception.Message);
            }
            catch (Exception e)
            {
                Console.WriteLine("Unknown encountered on server. Message:'{0}' when writing an object"
                    , e.Message);
                Logger.Error("Unknown encountered on server. Message:'{0}' when writing an object"
                    , e.Message);
            }

            // A failure yields an empty string, which Is1GreaterThan2 turns into false, so an
            // unreachable bucket reads as no new release.
            return "";
        }

        public static bool ThereIsBetaVersion(string customer)
        {
            try
            {
                bool permission = false;
                AWSCredentials credentials = new BasicAWSCredentials(Globals.ACCESS_KEY, Globals.SECRET_KEY);
                var client = CreateClient(credentials);
                // Building this object sends no request; the beta object's existence is queried
                // only when Exists is read at the return.
                S3FileInfo fileInfo = new S3FileInfo(client, "update.vendor.example/Releases", "Release-beta.data");

                GetObjectRequest request = new GetObjectRequest()
                {
                    BucketName = "update.vendor.example",
                    Key = "Beta.txt",
                };

                string responseBody;
                using (GetObjectResponse response = client.GetObject(request))
                using (StreamReader reader = new StreamReader(response.ResponseStream))
                {
                    responseBody = reader.ReadToEnd();
                }

                if (responseBody != null)
                {
                    // Customer names may be separated by any mix of spaces and line breaks, and
                    // empty entries are dropped, e.g. "a b\r\nc" gives a, b and c. The match
                    // against customer is exact and case-sensitive.
                    var customers = responseBody.Split(new[] { ' ', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                    if(customers.Length > 0)
                    {
                        foreach (var item in customers)
                        {
                            permission = item.Equals(customer);
                            if (permission)
                            {
                                break;
                            }
                        }                        
                    }
                }

                // The && short-circuits, so the beta object is looked up only for a listed
                // customer, and both conditions must hold for true.
                return permission && fileInfo.Exists;
            }
            catch (AmazonS3Exception amazonS3Exception)
            {
                Console.WriteLine("Error encountered ***. Message:'{0}' when writing an object"
                    , amazonS3Exception.Message);

                Logger.Error("Error encountered ***. Message:'{0}' when writing an object"
                    , amazonS3Exception.Message);
            }
            catch (Exception e)
            {
                Console.WriteLine("Unknown encountered on server. Message:'{0}' when writing an object"
                    , e.Message);
                Logger.Error("Unknown encountered on server. Message:'{0}' when writing an object"
                    , e.Message);
            }

            return false;
        }

        public static bool ThereIsReleaseVersion(string currentVersion, string latestVersion = "-")
        {
            // The dash default means no version was supplied, which triggers a fetch of
            // LastStable.txt.
            if (latestVersion.Equals("-"))
            {
                latestVersion = AmazonUtility.GetLastStableVersion();
            }
            // True only when the latest version is strictly above currentVersion; equal versions
            // give false.
            return AmazonUtility.Is1GreaterThan2(latestVersion, currentVersion);
        }

        public static bool Is1GreaterThan2(string one, string two)
        {
            // Each version needs at least three dot-separated numeric parts; extra parts are
            // ignored. Fewer parts or non-numeric parts throw, and nothing here catches that.
            string[] v1 = one.Split('.');
            string[] v2 = two.Split('.');

            if(string.IsNullOrEmpty(one) || string.IsNullOrEmpty(two)) return false;

            // Parts are weighted as major*10000 + minor + patch*0.0001. For example, 1.2.3 gives
            // 10002.0003 and 1.10.0 gives 10010, so 1.10.0 ranks above 1.2.3. The ordering holds
            // while minor and patch stay below 10000.
            double value1 = (int.Parse(v1[0]) * 10000) + (int.Parse(v1[1])) + (int.Parse(v1[2]) * 0.0001);
            double value2 = (int.Parse(v2[0]) * 10000) + (int.Parse(v2[1])) + (int.Parse(v2[2]) * 0.0001);
            
            return value1 > value2;
        }

        public static void GetFile(string fileName)
        {
            try
            {
                var fileTransferUtility = AmazonUtility.GetTransferUtility();

                // GetTransferUtility returns null only after logging a failure, and in that case
                // nothing is downloaded.
                if (fileTransferUtility != null)
                {
                    // The file goes to CommonApplicationData\Quatetro\<fileName>, the folder
                    // InstallManager.UnzipData reads Release-<version>.data from, so
                    // GetFile("Release-beta.data") stages the beta package.
                    var tempsharedpath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                    tempsharedpath = tempsharedpath + @"\Quatetro\";

                    fileTransferUtility.Download(Path.Combine(tempsharedpath, fileName), "update.vendor.example/Releases", fileName);
                }
            }
            catch (AmazonS3Exception amazonS3Exception)
            {
                Console.WriteLine("Error encountered ***. Message:'{0}' when writing an object"
                    , amazonS3Exception.Message);

                Logger.Error("Error encountered ***. Message:'{0}' when writing an object"
                    , amazonS3Exception.Message);
            }
            catch (Exception e)
            {
                Console.WriteLine("Unknown encountered on server. Message:'{0}' when writing an object"
                    , e.Message);
                Logger.Error("Unknown encountered on server. Message:'{0}' when writing an object"
                    , e.Message);
            }
        }

        /// <summary>
        /// A client passed by the caller is reused; otherwise one is built from the Globals keys,
        /// as elsewhere in this class.
        /// </summary>
        public static TransferUtility GetTransferUtility(AmazonS3Client client = null)
        {
            try
            {
                if(client == null)
                {
                    AWSCredentials credentials = new BasicAWSCredentials(Globals.ACCESS_KEY, Globals.SECRET_KEY);
                    client = CreateClient(credentials);
                }
                return new TransferUtility(client);
            }
            catch (AmazonS3Exception amazonS3Exception)
            {
                Console.WriteLine("Error encountered ***. Message:'{0}' when writing an object"
                    , amazonS3Exception.Message);

                Logger.Error("Error encountered ***. Message:'{0}' when writing an object"
                    , amazonS3Exception.Message);
            }
            catch (Exception e)
            {
                Console.WriteLine("Unknown encountered on server. Message:'{0}' when writing an object"
                    , e.Message);
                Logger.Error("Unknown encountered on server. Message:'{0}' when writing an object"
                    , e.Message);
            }

            return null;
        }

        /// <summary>
        /// Builds the same download target as GetFile without starting a transfer, in a form that
        /// TransferUtility.Download accepts.
        /// </summary>
        public static TransferUtilityDownloadRequest GetTransferUtilityRequest(String fileName)
        {
            try
            {
                var tempsharedpath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                tempsharedpath = tempsharedpath + @"\Quatetro\";

                return new TransferUtilityDownloadRequest
                {
                    BucketName = "update.vendor.example/Releases",
                    FilePath = Path.Combine(tempsharedpath, fileName),
                    Key = fileName
                };
            }
            catch (AmazonS3Exception amazonS3Exception)
            {
                Console.WriteLine("Error encountered ***. Message:'{0}' when writing an object"
                    , amazonS3Exception.Message);
                Logger.Error("Error encountered ***. Message:'{0}' when writing an object"
                    , amazonS3Exception.Message);
            }
            catch (Exception e)
            {
                Console.WriteLine("Unknown encountered on server. Message:'{0}' when writing an object"
                    , e.Message);
                Logger.Error("Unknown encountered on server. Message:'{0}' when writing an object"
                    , e.Message);
            }

            return null;
        }
    }
}
