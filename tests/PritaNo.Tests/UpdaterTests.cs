/*
 * Tests the updater's pieces one at a time (version comparison, copying over a locked file,
 * deleting files marked OLD, zip extraction, the uninstall registry entry) and then runs a whole
 * update against a local stub server. Each test gets its own fresh temp folder, and Dispose
 * removes both that folder and the registry key, so no test sees another's files or installed
 * version.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using Microsoft.Win32;
using PelveVia;
using Xunit;

namespace PritaNo.Tests
{
    public class UpdaterTests : IDisposable
    {
        /// <summary>
        /// Install writes DisplayVersion and InstallLocation under this key, and the registry test
        /// reads both back through Updater.
        /// </summary>
        private const string Key = "Software\\WOW6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\{26E7F1A9-F92B-4E9F-82AF-E3A57B2F849A}_is1";
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public UpdaterTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            // Passing false means no exception is thrown when a test never created the key.
            Registry.LocalMachine.DeleteSubKeyTree(Key, false);
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Takes a path relative to the test folder, creates any missing parent folders, and
        /// returns the full path so asserts can reuse it.
        /// </summary>
        private string Write(string path, string text)
        {
            path = Path.Combine(folder, path);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        private void Install(string version)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Key))
            {
                key.SetValue("DisplayVersion", version);
                key.SetValue("InstallLocation", Path.Combine(folder, "install"));
            }
        }

        /// <summary>
        /// There is one case each where major, minor or patch decides the result, and one where
        /// equal versions count as not newer.
        /// </summary>
        [Theory]
        [InlineData("1.9.9", "2.0.0", true)]
        [InlineData("2.0.0", "1.9.9", false)]
        [InlineData("1.2.9", "1.3.0", true)]
        [InlineData("1.3.0", "1.2.9", false)]
        [InlineData("1.2.3", "1.2.4", true)]
        [InlineData("1.2.4", "1.2.4", false)]
        public void IsVersionNewerComparesMajorMinorPatch(string installed, string latest, bool newer)
        {
            Assert.Equal(newer, Updater.IsVersionNewer(installed, latest));
        }

        [Fact]
        public void CopyRenamesALockedTargetToOldAndStillCopies()
        {
            Write("new/app.exe", "v2");
            Write("new/lib/core.dll", "v2");
            string target = Write("install/app.exe", "v1");

            // The open handle shares read and delete, so the file can be renamed but not
            // overwritten while it is held. The asserts expect it to be moved to app.exeOLD and a
            // fresh copy written in its place.
            using (new FileStream(target, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete))
            {
                Updater.CopyFilesRecursively(Path.Combine(folder, "new"), Path.Combine(folder, "install"));
            }

            Assert.Equal("v2", File.ReadAllText(target));
            Assert.True(File.Exists(target + "OLD"));
            Assert.Equal("v2", File.ReadAllText(Path.Combine(folder, "install/lib/core.dll")));
        }

        [Fact]
        public void DeleteFilesMarkedAsOldClearsSubfolders()
        {
            // Only names ending in OLD should go, including those in the lib subfolder.
            string kept = Write("install/lib/core.dll", "v2");
            string old = Write("install/lib/core.dllOLD", "v1");
            string top = Write("install/app.exeOLD", "v1");

            Updater.DeleteFilesMarkedAsOld(Path.Combine(folder, "install"));

            Assert.True(File.Exists(kept));
            Assert.False(File.Exists(old) || File.Exists(top));
        }

        [Fact]
        public void ExtractZipUnpacksFolders()
        {
            Write("new/lib/core.dll", "v2");
            // The zip holds the contents of new at its root, so lib/core.dll should come out at
            // out/lib/core.dll.
            ZipFile.CreateFromDirectory(Path.Combine(folder, "new"), Path.Combine(folder, "update.zip"));

            Updater.ExtractZip(Path.Combine(folder, "update.zip"), Path.Combine(folder, "out"));

            Assert.Equal("v2", File.ReadAllText(Path.Combine(folder, "out/lib/core.dll")));
        }

        [Fact]
        public void InstalledVersionAndLocationComeFromTheRegistryKey()
        {
            // With no key present, the version falls back to 0.0.0 and the location is null.
            Assert.Equal("0.0.0", Updater.GetInstalledVersion());
            Assert.Null(Updater.GetInstallLocation());

            Install("1.4.2");
            // This replaces 1.4.2 with 1.5.0 and leaves InstallLocation as it was.
            Updater.WriteVersionKey("1.5.0");

            Assert.Equal(Path.Combine(folder, "install"), Updater.GetInstallLocation());
            Assert.Equal("1.5.0", Updater.GetInstalledVersion());
        }

        /// <summary>
        /// Against stubs/updates/server.py, which stubs/updates/setup.sh makes reachable.
        /// </summary>
        [Fact]
        public void UpdateDownloadsAndInstallsANewerVersion()
        {
            Install("1.0.0");
            Write("release/app.exe", "v2");
            Write("release/lib/core.dll", "v2");
            Write("install/app.exe", "v1");
            Write("install/lib/old.dllOLD", "v0");
            // Climbs five levels up from the test binaries to reach the repository's stubs folder.
            string server = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/updates/server.py");
            // The server is given the version it offers, the folder it serves, and a certificate
            // and key.
            using (Process updates = Process.Start(new ProcessStartInfo("python3", $"{server} 1.2.0 {folder}/release /etc/pritano-updates/cert.pem /etc/pritano-updates/key.pem") { UseShellExecute = false }))
            {
                try
                {
                    // Gives the server a second to start listening before the first request.
                    System.Threading.Thread.Sleep(1000);
                    Assert.Equal(0, PelveVia.Program.Main(new string[0]));
                    Assert.Equal(0, PelveVia.Program.Main(new string[0]));
                }
                finally
                {
                    // Killing the server in finally stops it outliving a failed assertion.
                    updates.Kill();
                }
            }

            Assert.Equal("1.2.0", Updater.GetInstalledVersion());
            Assert.Equal("v2", File.ReadAllText(Path.Combine(folder, "install/app.exe")));
            Assert.Equal("v2", File.ReadAllText(Path.Combine(folder, "install/lib/core.dll")));
            // After the update, old files marked OLD are gone and the temporary PritaNoUpdate
            // folder has been removed.
            Assert.False(File.Exists(Path.Combine(folder, "install/lib/old.dllOLD")));
            Assert.False(Directory.Exists(Path.Combine(Path.GetTempPath(), "PritaNoUpdate")));
        }
    }
}
