/*
 * Builds paths in a Quatetro folder under the machine-wide common application data folder,
 * creating the folder when it is missing; given a file name, it returns that file's path inside
 * the folder.
 */
using System;
using System.IO;
using NLog;

namespace Quatetro.Bradevo.Common.Utils
{
    public class PathUtils
    {
        private static readonly ILogger Logger = Common.Utils.Logger.Default;
        public static string getDataPath(string fileName = "")
        {
            // Get application data path and set central path

            string commonPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            string fullPath =  null;

            try
            {
                fullPath = Path.Combine(commonPath, "Quatetro");

                if (!Directory.Exists(fullPath))
                {
                    Directory.CreateDirectory(fullPath);
                }

                if (!String.IsNullOrEmpty(fileName))
                {
                    fullPath = Path.Combine(fullPath, fileName);
                }
            }
            catch (Exception e)
            {
                // The path built so far is still returned: null if combining the folder path
                // failed, or the folder path without the file name.
                Logger.Error(e.Message);
            }
            return fullPath;
        }
    }
}
