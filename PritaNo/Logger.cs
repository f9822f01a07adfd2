using System;
using System.IO;

namespace PritaNo
{
    /// <summary>
    /// Appends timestamped lines to service.log in the app data folder. Never writes to stdout,
    /// which is the service's channel to the settings UI.
    /// </summary>
    public static class Logger
    {
        public static readonly string Folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PritaNo");
        private static readonly object fileLock = new object();

        public static void Write(string message)
        {
            try
            {
                lock (fileLock)
                {
                    Directory.CreateDirectory(Folder);
                    File.AppendAllText(Path.Combine(Folder, "service.log"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + message + Environment.NewLine);
                }
            }
            catch (Exception)
            {
                // A log that cannot be written must not take the service down.
            }
        }
    }
}
