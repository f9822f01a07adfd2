/*
 * Starts the program or file at a configured path when the button is pressed, and does nothing on
 * release.
 */
using System.Diagnostics;
using System.IO;

namespace PritaNoService.ButtonConfigurations
{
    class LaunchProgram : ButtonConfiguration
    {
        public override string effectType { get; set; } = "LaunchProgram";
        public override string displayName { get; set; } = "Launch Program";

        private string _filePath;
        public string filePath
        {
            get
            {
                return _filePath;
            }
            set
            {
                _filePath = value;
            }
        }
        public override void HandleButtonDown(string deviceId)
        {
            // A null path, or one that does not name an existing file, is ignored and
            // Process.Start is not called.
            if (filePath != null && File.Exists(filePath))
            {
                // The Process handle returned, if any, is disposed right away; disposing the
                // handle does not end the started program.
                Process.Start(filePath)?.Dispose();
            }
        }
        public override void HandleButtonUp(string deviceId)
        {
        }
    }
}
