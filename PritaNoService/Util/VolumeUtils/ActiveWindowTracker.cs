/*
 * Tracks the foreground window and the processes that may belong to it: the window's owning
 * process plus that process's direct children, found with a WMI query on Win32_Process. processIds
 * chains through GetPossibleProcessIds, GetMainProcessId and activeWindowHandle. Both properties
 * cache their result for 500 ms, and both timestamps start at 0, so the first read of either
 * always queries the system.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;

namespace PritaNoService.Util.VolumeUtils
{
    class ActiveWindowTracker
    {
        nint _activeWindowHandle = System.IntPtr.Zero;
        public nint activeWindowHandle {
            get
            {
                // Each property keeps the time of its own last refresh, so a cached value is at
                // most 500 ms old however often it is read.
                long curTime = (DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond);
                // Example: with lastHandleTime at 10000, reads at 10300 and 10500 return the
                // cached handle, and a read at 10501 queries again.
                if (curTime > lastHandleTime + DEBOUNCE_TIME_MS)
                {
                    _activeWindowHandle = GetForegroundWindow();
                    lastHandleTime = curTime;
                }
                return _activeWindowHandle;
            }
        }

        IEnumerable<int> _processIds = new List<int>();
        public IEnumerable<int> processIds {
            get
            {
                long curTime = (DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond);
                if (curTime > lastAccessTime + DEBOUNCE_TIME_MS)
                {
                    _processIds = GetPossibleProcessIds();
                    lastAccessTime = curTime;
                }
                return _processIds;
            }
        }

        long lastAccessTime = 0;
        long lastHandleTime = 0;
        const int DEBOUNCE_TIME_MS = 500;

        [DllImport("user32.dll", SetLastError = true)]
        static extern uint GetWindowThreadProcessId(System.IntPtr hWnd, out uint processId);
        [DllImport("user32.dll")]
        static extern System.IntPtr GetForegroundWindow();

        public uint GetMainProcessId()
        {
            uint pid;
            // This reads the cached activeWindowHandle, so the pid can be up to 500 ms old even
            // when processIds has just been refreshed.
            GetWindowThreadProcessId(activeWindowHandle, out pid);
            return pid;
        }

        IEnumerable<int> GetPossibleProcessIds()
        {
            int mainPid = (int)GetMainProcessId();
            var possiblePids = GetChildProcessIds(mainPid);
            // The main pid is appended after the children, so it comes last in the sequence.
            possiblePids = possiblePids.Append(mainPid);
            return possiblePids;
        }

        IEnumerable<int> GetChildProcessIds(int pid)
        {
            List<int> pids = new List<int>();
            // Only direct children of pid are matched; grandchildren are not searched.
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(String.Format("Select * From Win32_Process Where ParentProcessID={0}", pid));
            foreach (ManagementObject mo in searcher.Get())
            {
                pids.Add(Convert.ToInt32(mo["ProcessID"]));
            }
            return pids;
        }
    }
}
