using System;
using System.IO;

namespace PelveVia
{
    /// <summary>
    /// The updater: clears files an earlier update left marked OLD, asks for the newest version
    /// and, when it is newer than the installed one, downloads, extracts and copies it over the
    /// install location and records the new version.
    /// </summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            string installLocation = Updater.GetInstallLocation();
            if (installLocation == null)
            {
                Console.WriteLine("PritaNo is not installed.");
                return 1;
            }
            Updater.DeleteFilesMarkedAsOld(installLocation);

            string installed = Updater.GetInstalledVersion();
            string latest = Updater.GetLatestVersionNumber().Result.Trim();
            if (!Updater.IsVersionNewer(installed, latest))
            {
                Console.WriteLine($"Version {installed} is up to date.");
                return 0;
            }

            string tempFolder = Path.Combine(Path.GetTempPath(), "PritaNoUpdate");
            string extracted = Path.Combine(tempFolder, "files");
            Updater.DeleteDirectory(tempFolder);
            Updater.MakeDirectory(tempFolder);
            Updater.DownloadUpdate(latest, tempFolder).Wait();
            Updater.ExtractZip(Path.Combine(tempFolder, "PritaNoUpdate.zip"), extracted);
            Updater.CopyFilesRecursively(extracted, installLocation);
            Updater.WriteVersionKey(latest);
            Updater.DeleteDirectory(tempFolder);
            Console.WriteLine($"Updated {installLocation} from {installed} to {latest}.");
            return 0;
        }
    }
}
