using Android.Util;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Com.TalmeRex.Launcher.WinX.Utility
{
    /// <summary>
    /// Reads and writes whole text files in a folder of the device's storage, as the launcher's
    /// local backups do. Failures are logged and reported through the return value.
    /// </summary>
    public static class FileUtilities
    {
        private static readonly string TAG = "TalmeRexWinX_" + typeof(FileUtilities).Name;

        /// <summary>
        /// Returns the file's text, or null when it is missing or cannot be read.
        /// </summary>
        public static string ReadFromFile(MainActivityBase mainActivity, string directoryPath, string fileName)
        {
            try
            {
                string filePath = Path.Combine(directoryPath, fileName);
                if (!File.Exists(filePath))
                {
                    return null;
                }

                return File.ReadAllText(filePath);
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"ReadFromFile. Exception: {exception}");
                return null;
            }
        }

        /// <summary>
        /// Creates the folder when needed and replaces the file's text. Returns true when written.
        /// </summary>
        public static async Task<bool> WriteToFileAsync(MainActivityBase mainActivity, string directoryPath, string fileName, string content)
        {
            try
            {
                Directory.CreateDirectory(directoryPath);
                await File.WriteAllTextAsync(Path.Combine(directoryPath, fileName), content ?? string.Empty);
                return true;
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"WriteToFileAsync. Exception: {exception}");
                return false;
            }
        }
    }
}
