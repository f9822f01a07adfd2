/*
 * Wraps one Core Audio session control: builds a session object from it, keeps cached name,
 * grouping, volume and mute values current through the control's events, and raises SessionEnded
 * when the session disconnects, expires or cannot be written to. Volume and mute setters write
 * through a SimpleAudioVolume handle with one retry after re-acquiring the handle. The display
 * name and executable path are resolved through chains of fallbacks: session metadata, then
 * process module data, then Win32 process queries, then the process name.
 */
using CSCore.CoreAudioAPI;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;

namespace PritaNoService.Util.VolumeUtils
{
    public class AudioSession : IAudioSession
    {
        public string Name { get; private set; }
        public string FilePath { get; private set; }
        public int ProcessId { get; private set; }

        public Guid GroupingParam { get; private set; }
        public bool IsSystemSound { get; private set; }

        private float _volume;
        private bool _isMuted;

        /// <summary>
        /// The getter returns the cached value. The setter writes to the device only, and the cache
        /// changes when the SimpleVolumeChanged notification arrives.
        /// </summary>
        public float Volume
        {
            get => _volume;
            set
            {
                WithRetry(() => simpleVolume.MasterVolume = value);
            }
        }

        public bool IsMuted
        {
            get => _isMuted;
            set
            {
                WithRetry(() => simpleVolume.IsMuted = value);
            }
        }

        public event EventHandler<IAudioSession> SessionEnded;

        private AudioSessionControl sessionControl;
        private SimpleAudioVolume simpleVolume;

        /// <summary>
        /// Returns null when the session has no process, after releasing what was set up for it;
        /// callers must handle null.
        /// </summary>
        public static IAudioSession BuildSession(AudioSessionControl sessionControl)
        {
            // Event handlers are attached and the volume handle is acquired before the process
            // check, because the early Dispose below unsubscribes those handlers and disposes
            // simpleVolume.
            AudioSession session = new AudioSession();
            session.sessionControl = sessionControl;

            sessionControl.GroupingParamChanged += session.GroupingParamChanged;
            sessionControl.StateChanged += session.StateChanged;
            sessionControl.SessionDisconnected += session.SessionDisconnected;
            sessionControl.DisplayNameChanged += session.DisplayNameChanged;
            sessionControl.SimpleVolumeChanged += session.SimpleVolumeChanged;

            session.InitializeSimpleVolume(sessionControl);

            using (var sessionControl2 = sessionControl.QueryInterface<AudioSessionControl2>())
            {
                using (var process = sessionControl2.Process)
                {
                    if(process == null)
                    {
                        session.Dispose();
                        return null;
                    }
                    
                    session.Name = session.GetDisplayName(sessionControl, process);
                    session.FilePath = session.GetFilePathForProcess(process);
                    session.ProcessId = process.Id;
                    // GetFilePathForProcess returns null for process ID 0 and may return an empty
                    // string from the Win32 query; in either case the display name is used as the
                    // path instead.
                    if (string.IsNullOrEmpty(session.FilePath))
                    {
                        session.FilePath = session.Name;
                    }
                    session.IsSystemSound = sessionControl2.IsSystemSoundSession;
                }
            }

            return session;
        }

        /// <summary>
        /// Stops listening to the session and releases its volume interface.
        /// </summary>
        public void Dispose()
        {
            sessionControl.GroupingParamChanged -= GroupingParamChanged;
            sessionControl.StateChanged -= StateChanged;
            sessionControl.SessionDisconnected -= SessionDisconnected;
            sessionControl.DisplayNameChanged -= DisplayNameChanged;
            sessionControl.SimpleVolumeChanged -= SimpleVolumeChanged;
            simpleVolume.Dispose();
        }

        /// <summary>
        /// Acquires a new volume interface and snapshots the grouping parameter, volume and mute
        /// state. Used at build time and again by RefreshSimpleVolume.
        /// </summary>
        private void InitializeSimpleVolume(AudioSessionControl sessionControl)
        {
            simpleVolume = sessionControl.QueryInterface<SimpleAudioVolume>();
            GroupingParam = sessionControl.GroupingParam;
            _volume = simpleVolume.MasterVolume;
            _isMuted = simpleVolume.IsMuted;
        }

        private void GroupingParamChanged(object sender, AudioSessionGroupingParamChangedEventArgs e)
        {
            GroupingParam = e.NewGroupingParam;
        }

        private void SessionDisconnected(object sender, AudioSessionDisconnectedEventArgs e)
        {
            SessionEnded?.Invoke(this, this);
        }

        /// <summary>
        /// Only the expired state ends the session; other state changes are ignored.
        /// </summary>
        private void StateChanged(object sender, AudioSessionStateChangedEventArgs e)
        {
            if (e.NewState == AudioSessionState.AudioSessionStateExpired)
            {
                SessionEnded?.Invoke(this, this);
            }
        }

        /// <summary>
        /// Re-runs the whole display-name fallback chain against the session's current process.
        /// </summary>
        private void DisplayNameChanged(object sender, AudioSessionDisplayNameChangedEventArgs e)
        {
            using (var sessionControl2 = sessionControl.QueryInterface<AudioSessionControl2>())
            {
                using (var process = sessionControl2.Process)
                {
                    Name = GetDisplayName(sessionControl, process);
                }
            }
        }

        private void SimpleVolumeChanged(object sender, AudioSessionSimpleVolumeChangedEventArgs e)
        {
            _volume = e.NewVolume;
            _isMuted = e.IsMuted;
        }

        /// <summary>
        /// On the first failure the volume handle is re-acquired and the action retried once; if
        /// that also fails, the session is reported ended rather than rethrowing. Each failure
        /// logs its own exception.
        /// </summary>
        private void WithRetry(Action action)
        {
            try
            {
                action.Invoke();
            } catch (Exception initialException)
            {
                try
                {
                    PritaNo.Logger.Write("Caught exception changing session property. Refreshing volume handle.");
                    PritaNo.Logger.Write(initialException.ToString());
                    RefreshSimpleVolume();
                    action.Invoke();
                } catch (Exception retryException)
                {
                    PritaNo.Logger.Write("Caught exception during session retry. Ending session.");
                    PritaNo.Logger.Write(retryException.ToString());
                    SessionEnded?.Invoke(this, this);
                }
            }
        }

        /// <summary>
        /// The replacement handle is acquired before the old one is disposed, so simpleVolume is
        /// never left pointing at a disposed object. Errors while disposing the old handle are
        /// swallowed.
        /// </summary>
        private void RefreshSimpleVolume()
        {
            var toCleanup = simpleVolume;
            InitializeSimpleVolume(sessionControl);
            try
            {
                if (!toCleanup.IsDisposed)
                {
                    toCleanup.Dispose();
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Resolves an indirect resource string (the "@"-prefixed form) into text. A return value
        /// of 0 means success.
        /// </summary>
        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
        internal static extern int SHLoadIndirectString(string pszSource, StringBuilder pszOutBuf, int cchOutBuf, IntPtr ppvReserved);

        /// <summary>
        /// Tries, in order, the main module file name, then the Win32 image-name query (the comment
        /// below covers processes owned by another user), then the bare process name. The first two
        /// fall through to the next step only when they throw.
        /// </summary>
        private string GetFilePathForProcess(Process process)
        {
            if (process.Id == 0)
            {
                return null;
            }

            try
            {
                return process.MainModule.FileName;
            }
            catch (Exception)
            {
            }

            // When the process owned by a different user, we can query full path like this.
            try
            {
                return QueryProcessForPath(process);
            }
            catch (Exception)
            {
            }

            // Other scenarios, we'll fall back to just the process name.
            return process.ProcessName;
        }

        /// <summary>
        /// Opens the process with limited-query rights and asks for its full image path into a
        /// 2000-character buffer. capacity is passed by reference because the call updates it.
        /// Returns an empty string when the query fails, and closes the handle in every case.
        /// </summary>
        private string QueryProcessForPath(Process p)
        {
            int capacity = 2000;
            StringBuilder stringBuilder = new StringBuilder(capacity);
            IntPtr processHandle = OpenProcess(ProcessAccessFlags.QueryLimitedInformation, false, p.Id);
            try
            {
                if (!QueryFullProcessImageName(processHandle, 0, stringBuilder, ref capacity))
                {
                    return string.Empty;
                }
                return stringBuilder.ToString();
            }
            finally
            {
                CloseHandle(processHandle);
            }
        }

        /// <summary>
        /// Each step runs only while the result is still null or whitespace: session display name,
        /// then file description, then main window title, then process name. Failures at any step
        /// are swallowed, so the result can still be null.
        /// </summary>
        private string GetDisplayName(AudioSessionControl session, Process process)
        {
            string result = ReadSessionDisplayName(sessionControl);

            if (string.IsNullOrWhiteSpace(result))
            {
                try
                {
                    result = process.MainModule.FileVersionInfo.FileDescription;
                }
                catch (Exception) { }
            }

            if (string.IsNullOrWhiteSpace(result))
            {
                try
                {
                    result = process.MainWindowTitle;
                }
                catch (Exception) { }
            }

            if (string.IsNullOrWhiteSpace(result))
            {
                try
                {
                    result = process.ProcessName;
                }
                catch (Exception) { }
            }
            return result;
        }

        /// <summary>
        /// A name beginning with "@" is a resource reference and is resolved through a
        /// 512-character buffer. If resolution fails, the raw string is kept. Any exception,
        /// including one from a null display name, returns null.
        /// </summary>
        private string ReadSessionDisplayName(AudioSessionControl session)
        {
            try
            {
                string displayName = session.DisplayName;
                if (displayName.StartsWith("@"))
                {
                    var shortPath = new StringBuilder(512);
                    if (SHLoadIndirectString(displayName, shortPath, shortPath.Capacity, IntPtr.Zero) == 0)
                    {
                        displayName = shortPath.ToString();
                    }
                }
                return displayName;
            }
            catch(Exception)
            {
            }

            return null;
        }

        [Flags]
        private enum ProcessAccessFlags : uint
        {
            QueryLimitedInformation = 0x00001000
        }
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool QueryFullProcessImageName([In] IntPtr hProcess, [In] int dwFlags, [Out] StringBuilder lpExeName, ref int lpdwSize);
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr OpenProcess(ProcessAccessFlags processAccess, bool bInheritHandle, int processId);
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr hObject);
    }
}
