/*
 * Static helpers for updating an installed application: they read its installed version and folder
 * from an uninstall registry entry, fetch the latest version string over HTTP, compare dotted
 * versions, download an update zip, extract it and copy files over the install. Nothing is stored
 * in fields; each method works only from its arguments and from fixed addresses or registry paths.
 * The copy step and DeleteFilesMarkedAsOld share one rule: a target file that cannot be
 * overwritten is renamed with an OLD suffix, and later any file whose name contains OLD is
 * deleted.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.IO.Compression;
using Microsoft.Win32;

namespace PelveVia
{
    public class Updater
    {
        public static Task<string> GetLatestVersionNumber()
        {
            // The response body is returned as is, with no trimming or parsing; IsVersionNewer
            // expects a string in major.minor.patch form.
            return GetAsync("https://updates-api.example/Prod");
        }

        public static async Task DownloadUpdate(string versionNumber, string targetPath)
        {
            using HttpClient client = new HttpClient();

            // The version is escaped, so characters such as spaces or slashes cannot change the
            // path; "1.2.3" passes through unchanged.
            using var response =  await client.GetAsync($"https://downloads.example/PritaNoUpdate{Uri.EscapeDataString(versionNumber)}.zip");
            // A non-success status throws here, before the file is created, so an error page is
            // never saved as the zip.
            response.EnsureSuccessStatusCode();

            using (var stream = await response.Content.ReadAsStreamAsync())
            {
                // Create truncates any earlier zip of the same name, and the targetPath folder
                // must already exist.
                FileInfo fileInfo = new FileInfo(targetPath + "/PritaNoUpdate.zip");
                using (var fileStream = fileInfo.Create())
                {
                    await stream.CopyToAsync(fileStream);
                }
            }
        }

        public static void MakeDirectory(string directoryName)
        {
            Directory.CreateDirectory(directoryName);
        }

        /// <summary>
        /// Unlike DeleteFolder, this swallows every error, including a missing or locked directory.
        /// </summary>
        public static void DeleteDirectory(string directoryName)
        {
            try
            {
                Directory.Delete(directoryName, true);
            }
            catch 
            {
            }
        }

        public static void ExtractZip(string sourceFile, string destDirectory)
        {
            // This overload throws if an extracted file already exists in destDirectory.
            ZipFile.ExtractToDirectory(sourceFile, destDirectory);
        }

        public static void DeleteFile(string filePath)
        {
            File.Delete(filePath);
        }

        public static void DeleteFolder(string folderPath)
        {
            Directory.Delete(folderPath, true);
        }

        public static string GetInstalledVersion()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey("Software\\WOW6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\{26E7F1A9-F92B-4E9F-82AF-E3A57B2F849A}_is1"))
                {
                    if (key != null)
                    {
                        object version = key.GetValue("DisplayVersion");
                        if (version != null)
                        {
                            // The as cast yields null when the value is not a string.
                            return version as string;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            // The fallback for a missing key, a missing value or a failed read makes any real
            // version with a positive part compare as newer.
            return "0.0.0";
        }

        public static string GetInstallLocation()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey("Software\\WOW6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\{26E7F1A9-F92B-4E9F-82AF-E3A57B2F849A}_is1"))
                {
                    if (key != null)
                    {
                        object installLocation = key.GetValue("InstallLocation");
                        if (installLocation != null)
                        {
                            return installLocation as string;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            // Null means the location could not be read, whatever the reason.
            return null;
        }

        public static void WriteVersionKey(string version)
        {
            try
            {
                // Writing to the machine hive needs matching rights; every failure is swallowed,
                // so the stored version can stay stale without notice.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey("Software\\WOW6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\{26E7F1A9-F92B-4E9F-82AF-E3A57B2F849A}_is1", true))
                {
                    if (key != null)
                    {
                        key.SetValue("DisplayVersion", version);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The parts are compared numerically, and the first differing part decides. For installed
        /// "1.4.0" and latest "1.10.2", the majors are equal and 10 &gt; 4, so the result is true.
        /// Equal versions give false, parts after the third are ignored, and every part compared
        /// must parse as an int.
        /// </summary>
        public static bool IsVersionNewer(string installed, string latest)
        {
            string[] installedVersions = installed.Split('.');
            string[] latestVersions = latest.Split('.');

            int latestMajor = int.Parse(latestVersions[0]);
            int installedMajor = int.Parse(installedVersions[0]);

            if (latestMajor > installedMajor)
            {
                return true;
            }
            else if (latestMajor < installedMajor)
            {
                return false;
            }

            //major equal

            int latestMinor = int.Parse(latestVersions[1]);
            int installedMinor = int.Parse(installedVersions[1]);

            if (latestMinor > installedMinor)
            {
                return true;
            }
            else if (latestMinor < installedMinor)
            {
                return false;
            }

            //minor equal

            int latestPatch = int.Parse(latestVersions[2]);
            int installedPatch = int.Parse(installedVersions[2]);

            if (latestPatch > installedPatch)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public static void DeleteFilesMarkedAsOld(string rootFolder)
        {
            DirectoryInfo di = new DirectoryInfo(rootFolder);

            try
            {
                foreach (FileInfo fileInfo in di.GetFiles())
                {
                    try
                    {
                        // Contains is case-sensitive and matches OLD anywhere in the name, not
                        // only at the end. A failed delete skips just that one file.
                        if (fileInfo.Name.Contains("OLD"))
                        {
                            fileInfo.Delete();
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch
            {
            }

            try
            {
                // If listing subdirectories fails, none of them are cleaned.
                foreach (DirectoryInfo dInfo in di.GetDirectories())
                {
                    DeleteFilesMarkedAsOld(dInfo.FullName);
                }
            }
            catch 
            {
            }
        }

        public static void CopyFilesRecursively(string sourceDirectory, string targetDirectory)
        {
            DirectoryInfo source = new DirectoryInfo(sourceDirectory);
            DirectoryInfo target = new DirectoryInfo(targetDirectory);

            CopyAll(source, target);
        }

        private static void CopyAll(DirectoryInfo source, DirectoryInfo target)
        {
            Directory.CreateDirectory(target.FullName);

            // Copy each file into the new directory.
            foreach (FileInfo fi in source.GetFiles())
            {
                string targetFilePath = Path.Combine(target.FullName, fi.Name);

                try
                {
                    // The true argument overwrites the target; this fails when, for example, the
                    // existing file cannot be written.
                    fi.CopyTo(targetFilePath, true);
                }
                catch
                {
                    try
                    {
                        // An OLD copy left by an earlier update is removed first, or the move
                        // fails.
                        File.Delete(targetFilePath + "OLD");
                        // Renaming frees the name for the new copy, and the renamed file is left
                        // for DeleteFilesMarkedAsOld. If this or the second copy fails, the file
                        // is skipped with no error.
                        File.Move(targetFilePath, targetFilePath + "OLD");
                        fi.CopyTo(targetFilePath, true);
                    }
                    catch
                    {
                    }
                }
            }

            // Copy each subdirectory using recursion.
            foreach (DirectoryInfo diSourceSubDir in source.GetDirectories())
            {
                // CreateSubdirectory succeeds even when the folder already exists, so copying onto
                // an existing install works.
                DirectoryInfo nextTargetSubDir =
                    target.CreateSubdirectory(diSourceSubDir.Name);
                CopyAll(diSourceSubDir, nextTargetSubDir);
            }
        }

        private static async Task<string> GetAsync(string uri)
        {
            var request = (HttpWebRequest)WebRequest.Create(uri);
            // Gzip and deflate bodies are decompressed before they are read.
            request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            using (var response = await request.GetResponseAsync())
            using (var responseStream = response.GetResponseStream())
            using (var stringReader = new StreamReader(responseStream))
            {
                // The whole body is read into one string.
                return await stringReader.ReadToEndAsync();
            }
        }
    }
}
