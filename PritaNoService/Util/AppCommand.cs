using System;
using System.Runtime.InteropServices;

namespace PritaNoService.Util
{
    /// <summary>
    /// WM_APPCOMMAND codes of the media keys.
    /// </summary>
    public enum AppCommands
    {
        MediaNext = 11,
        MediaPrevious = 12,
        MediaPlayPause = 14
    }

    /// <summary>
    /// Sends an app command to the foreground window, as a media key on the keyboard would.
    /// </summary>
    public static class AppCommand
    {
        private const int WM_APPCOMMAND = 0x0319;

        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessageW(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        public static void Send(AppCommands command)
        {
            IntPtr window = GetForegroundWindow();
            SendMessageW(window, WM_APPCOMMAND, window, (IntPtr)((int)command << 16));
        }
    }
}
