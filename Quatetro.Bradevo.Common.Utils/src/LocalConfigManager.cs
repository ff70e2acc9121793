/*
 * Stores string settings as one file per key in the Quatetro folder under the common application
 * data folder, with the key as the file name and the value as its whole text.
 */
using System;
using System.IO;

namespace Quatetro.Bradevo.Common.Utils
{
    public static class LocalConfigManager
    {
        public static string getRegistry(string key)
        {

            try
            {
                string filepath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Quatetro", key);
                if (System.IO.File.Exists(filepath))
                {
                    return File.ReadAllText(filepath);
                }
                // A missing key and a read error both give null, so callers cannot tell them
                // apart.
                return null;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            return null;
        }

        public static void setRegistry(string key, string value)
        {

            try
            {
                string filepath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Quatetro", key);
                // The old file is removed first so the new value fully replaces it; errors go to
                // the console, not the log.
                if (System.IO.File.Exists(filepath)) System.IO.File.Delete(filepath);
                using (StreamWriter wr = File.CreateText(filepath))
                {
                    wr.Write(value);
                }
                return;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }
    }
}
