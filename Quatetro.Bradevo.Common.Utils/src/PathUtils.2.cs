using NLog;

using System;
using System.IO;

namespace Quatetro.Bradevo.Common.Utils
{
    /// <summary>
    /// Resolves the shared Quatetro folder under the common application-data folder, creating it on
    /// first use so callers can write into it straight away.
    /// </summary>
    public class PathUtils
    {
        /// <summary>
        /// Get full path of data.
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns>
        /// Example: 
        /// Input:
        ///     12345.kml
        /// Result:
        ///     C:/ProgramData/Quatetro/12345.kml
        /// </returns>
        public static string getDataPath(string fileName = "")
        {
            // Get LCB data path
            string path = Environment.GetFolderPath(
                Environment.SpecialFolder.CommonApplicationData
                );

            string fullPath = null;

            // Attach quatetro data folder and filename to data path.
            try
            {
                fullPath = Path.Combine(path, "Quatetro");
                if (!Directory.Exists(fullPath))
                {
                    Directory.CreateDirectory(fullPath);
                }

                // With no file name (the default), only the folder path is returned.
                if (!string.IsNullOrEmpty(fileName))
                {
                    fullPath = Path.Combine(fullPath, fileName);
                }
            }
            catch (Exception e)
            {
                // On failure the error is logged and the folder path built so far is returned,
                // without the file name, so callers cannot tell it apart from a folder-only
                // request.
                Logger.Error(e.Message);
            }
            return fullPath;
        }
        private static readonly ILogger Logger = Common.Utils.Logger.Default;
    }
}
