// Stand-in for CSCore's audio session types (see AudioSystem.cs): the sessions of the in-memory
// audio system, per render device.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace CSCore.CoreAudioAPI
{
    public enum AudioSessionState { AudioSessionStateInactive, AudioSessionStateActive, AudioSessionStateExpired }

    public class AudioSessionManager2 : ComObject
    {
        private readonly DeviceEntry device;
        private AudioSessionManager2(DeviceEntry device) { this.device = device; }
        public static AudioSessionManager2 FromMMDevice(MMDevice device) => new AudioSessionManager2(device.entry);

        public AudioSessionEnumerator GetSessionEnumerator()
        {
            return new AudioSessionEnumerator(AudioSystem.Current.sessions.Where(s => s.device == device.id).Select(s => new AudioSessionControl(s)));
        }

        /// <summary>
        /// Sessions come only from the loaded file, so none is ever created later.
        /// </summary>
        public void RegisterSessionNotificationNative(IAudioSessionNotification notification) { }
    }

    public class AudioSessionEnumerator : ComObject, IEnumerable<AudioSessionControl>
    {
        private readonly List<AudioSessionControl> sessions;
        internal AudioSessionEnumerator(IEnumerable<AudioSessionControl> sessions) { this.sessions = sessions.ToList(); }
        public IEnumerator<AudioSessionControl> GetEnumerator() => sessions.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public interface IAudioSessionNotification { }

    public class AudioSessionNotification : IAudioSessionNotification
    {
        public event EventHandler<SessionCreatedEventArgs> SessionCreated;
    }

    public class SessionCreatedEventArgs : EventArgs
    {
        public AudioSessionControl NewSession { get; }
        public SessionCreatedEventArgs(AudioSessionControl session) { NewSession = session; }
    }

    public class AudioSessionControl : ComObject
    {
        internal readonly SessionEntry entry;

        /// <summary>
        /// Only SimpleVolumeChanged is ever raised here, and only by setters of this stub's
        /// SimpleAudioVolume; the other four events never fire, unlike CSCore, where Windows
        /// reports those changes.
        /// </summary>
        public event EventHandler<AudioSessionGroupingParamChangedEventArgs> GroupingParamChanged;
        public event EventHandler<AudioSessionStateChangedEventArgs> StateChanged;
        public event EventHandler<AudioSessionDisconnectedEventArgs> SessionDisconnected;
        public event EventHandler<AudioSessionDisplayNameChangedEventArgs> DisplayNameChanged;
        public event EventHandler<AudioSessionSimpleVolumeChangedEventArgs> SimpleVolumeChanged;

        public AudioSessionControl(SessionEntry entry)
        {
            this.entry = entry;
            entry.Changed += () => SimpleVolumeChanged?.Invoke(this, new AudioSessionSimpleVolumeChangedEventArgs(entry.volume, entry.muted));
        }

        public string DisplayName => entry.displayName;
        public Guid GroupingParam => entry.groupingParam;

        public T QueryInterface<T>() where T : ComObject
        {
            if (typeof(T) == typeof(SimpleAudioVolume))
            {
                return (T)(object)new SimpleAudioVolume(entry);
            }
            // Any type other than SimpleAudioVolume gets an AudioSessionControl2, so asking for
            // another type throws InvalidCastException, unlike CSCore, which queries the COM
            // object for that interface.
            return (T)(object)new AudioSessionControl2(entry);
        }
    }

    public class AudioSessionControl2 : ComObject
    {
        private readonly SessionEntry entry;
        internal AudioSessionControl2(SessionEntry entry) { this.entry = entry; }
        public bool IsSystemSoundSession => entry.systemSound;

        /// <summary>
        /// The live process with the session's id, or null when none runs.
        /// </summary>
        public Process Process
        {
            get
            {
                try
                {
                    return Process.GetProcessById(entry.processId);
                }
                catch (ArgumentException)
                {
                    return null;
                }
            }
        }
    }

    public class SimpleAudioVolume : ComObject
    {
        private readonly SessionEntry entry;
        internal SimpleAudioVolume(SessionEntry entry) { this.entry = entry; }

        public float MasterVolume
        {
            get => entry.volume;
            set
            {
                // Any value is stored as given, unlike Windows, which rejects a volume outside 0
                // to 1.
                entry.volume = value;
                Console.Error.WriteLine($"[audio] session {entry.displayName} ({entry.processId}) volume {value:0.00}");
                entry.OnChanged();
            }
        }

        public bool IsMuted
        {
            get => entry.muted;
            set
            {
                entry.muted = value;
                Console.Error.WriteLine($"[audio] session {entry.displayName} ({entry.processId}) muted {value}");
                entry.OnChanged();
            }
        }
    }

    public class AudioSessionGroupingParamChangedEventArgs : EventArgs
    {
        public Guid NewGroupingParam { get; set; }
    }

    public class AudioSessionStateChangedEventArgs : EventArgs
    {
        public AudioSessionState NewState { get; set; }
    }

    public class AudioSessionDisconnectedEventArgs : EventArgs { }

    public class AudioSessionDisplayNameChangedEventArgs : EventArgs { }

    public class AudioSessionSimpleVolumeChangedEventArgs : EventArgs
    {
        public float NewVolume { get; }
        public bool IsMuted { get; }
        public AudioSessionSimpleVolumeChangedEventArgs(float newVolume, bool isMuted)
        {
            NewVolume = newVolume;
            IsMuted = isMuted;
        }
    }
}
