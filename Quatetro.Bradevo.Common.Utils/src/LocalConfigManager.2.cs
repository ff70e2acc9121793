using System;
using System.IO;

namespace Quatetro.Bradevo.Common.Utils
{
    /// <summary>
    /// Each key is a plain text file in the Quatetro folder whose contents are the value; nothing
    /// here creates that folder, so it must already exist.
    /// </summary>
    public static class LocalConfigManager
    {
        /// <summary>
        /// Get specified registry key value.
        /// </summary>
        /// <param name="key">registry key string</param>
        /// <returns>registry value in string format. Return null if key does not exist.</returns>
        public static string getRegistry(string key)
        {
            try
            {
                // Get LCB data path
                string path = Environment.GetFolderPath(
                    Environment.SpecialFolder.CommonApplicationData
                    ) + "\\Quatetro";
                // The key becomes a file name; a key containing directory separators or a rooted
                // path points outside the folder.
                path = Path.Combine(path, key);

                if (File.Exists(path))
                {
                    // The whole file is returned as written, with no trimming.
                    return File.ReadAllText(path);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            // Null means either a missing key or a read failure, which is only written to the
            // console.
            return null;
        }

        /// <summary>
        /// Set specified registry key value.
        /// </summary>
        /// <param name="key">registry key string.</param>
        /// <param name="value">registry value string.</param>
        public static void setRegistry(string key, string value)
        {
            try
            {
                // Get LCB data path
                string path = Environment.GetFolderPath(
                    Environment.SpecialFolder.CommonApplicationData
                    ) + "\\Quatetro";
                path = Path.Combine(path, key);

                //if file exists, delete it.
                if (File.Exists(path))
                {
                    // Deleting first means a failure between here and the write leaves the key
                    // missing rather than holding its old value.
                    File.Delete(path);
                }

                //create a file and fill key value.
                using (StreamWriter sw = File.CreateText(path))
                {
                    sw.Write(value);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }
    }
}
