using System;
using System.Diagnostics;
using PritaNo;

namespace PritaNoService.ButtonConfigurations
{
    class CloseProgram : ButtonConfiguration
    {
        public override string effectType { get; set; } = "CloseProgram";
        public override string displayName { get; set; } = "Close Program";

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
            if (filePath != null)
            {
                try
                {
                    // Takes the segment before the last dot, so a path ending in "\app.exe" yields
                    // "app" as the process name.
                    string[] lookup = filePath.Split('.', '\\');

                    // A path with no dot or separator gives one segment and is skipped without
                    // killing anything.
                    if (lookup.Length >= 2)
                    {
                        Process[] runningProcess = Process.GetProcessesByName(lookup[lookup.Length - 2]);

                        // It doesn't need to check whether the process exists or not 
                        // Kill will do only if it needs and if not it will throw exception, which
                        // is logged before the next process is killed.
                        foreach (Process process in runningProcess)
                        {
                            using (process)
                            {
                                try
                                {
                                    process.Kill();
                                }
                                catch (Exception ex)
                                {
                                    Logger.Write($"Error when killing process {filePath}");
                                    Logger.Write(ex.ToString());
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any other failure is logged and swallowed so a press never throws out of
                    // the handler.
                    Logger.Write($"Error when killing process {filePath}");
                    Logger.Write(ex.ToString());
                }
            }
        }
        public override void HandleButtonUp(string deviceId)
        {
        }
    }
}
