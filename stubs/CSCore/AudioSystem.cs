// Stand-in for CSCore's Core Audio API (not served by the registry, and Windows-only): an
// in-memory Windows audio system, loaded from the JSON file that PRITANO_AUDIO names when an
// MMDeviceEnumerator is created. Setting a volume, a mute or a default changes that state, raises
// the notification Windows would raise and prints one line on stderr.
//
// File: {"devices": [{"id", "name", "flow": "Render"|"Capture", "volume", "muted",
//        "defaults": ["Console", "Multimedia", "Communications"]}],
//        "sessions": [{"device", "processId", "displayName", "volume", "muted", "systemSound"}]}
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace CSCore
{
    public abstract class ComObject : IDisposable
    {
        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Only sets the flag, unlike CSCore, whose Dispose releases the wrapped COM object;
        /// nothing here checks IsDisposed, so a disposed object keeps working.
        /// </summary>
        public void Dispose()
        {
            IsDisposed = true;
        }
    }
}

namespace CSCore.CoreAudioAPI
{
    public enum DataFlow { Render, Capture, All }

    public enum Role { Console, Multimedia, Communications }

    [Flags]
    public enum DeviceState { Active = 1, Disabled = 2, NotPresent = 4, UnPlugged = 8, All = 15 }

    public class DeviceEntry
    {
        public string id;
        public string name;
        public DataFlow flow;
        public float volume;
        public bool muted;
        public List<Role> defaults = new List<Role>();
    }

    public class SessionEntry
    {
        public string device;
        public int processId;
        public string displayName;
        public float volume;
        public bool muted;
        public bool systemSound;
        public Guid groupingParam = Guid.NewGuid();
        internal event Action Changed;
        internal void OnChanged() => Changed?.Invoke();
    }

    /// <summary>
    /// The audio system's state; the newest enumerator's load is the one in force.
    /// </summary>
    public class AudioSystem
    {
        public List<DeviceEntry> devices = new List<DeviceEntry>();
        public List<SessionEntry> sessions = new List<SessionEntry>();

        public static AudioSystem Current { get; private set; } = new AudioSystem();
        internal static event EventHandler<DefaultDeviceChangedEventArgs> DefaultChanged;

        internal static void Load()
        {
            string path = Environment.GetEnvironmentVariable("PRITANO_AUDIO");
            Current = path != null && File.Exists(path) ? JsonConvert.DeserializeObject<AudioSystem>(File.ReadAllText(path)) : new AudioSystem();
        }

        internal DeviceEntry Device(string id) => devices.FirstOrDefault(d => d.id == id);

        /// <summary>
        /// What IPolicyConfig.SetDefaultEndpoint does on Windows: the device becomes its flow's
        /// default for the role.
        /// </summary>
        public static void SetDefaultEndpoint(string deviceId, Role role)
        {
            DeviceEntry device = Current.Device(deviceId);
            if (device == null)
            {
                return;
            }
            foreach (DeviceEntry other in Current.devices.Where(d => d.flow == device.flow))
            {
                other.defaults.Remove(role);
            }
            device.defaults.Add(role);
            Console.Error.WriteLine($"[audio] default {device.flow} {role}: {device.name}");
            DefaultChanged?.Invoke(null, new DefaultDeviceChangedEventArgs(deviceId, device.flow, role));
        }
    }

    public class MMDevice : ComObject
    {
        internal readonly DeviceEntry entry;
        internal MMDevice(DeviceEntry entry) { this.entry = entry; }
        public string FriendlyName => entry.name;
        public string DeviceID => entry.id;
        public DataFlow DataFlow => entry.flow;
    }

    public class MMDeviceCollection : ComObject, IEnumerable<MMDevice>
    {
        private readonly List<MMDevice> devices;
        internal MMDeviceCollection(IEnumerable<MMDevice> devices) { this.devices = devices.ToList(); }
        public IEnumerator<MMDevice> GetEnumerator() => devices.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class CoreAudioAPIException : Exception
    {
        public CoreAudioAPIException(string message) : base(message) { }
    }

    public class MMDeviceEnumerator : ComObject
    {
        /// <summary>
        /// DeviceAdded, DeviceRemoved, DeviceStateChanged and DevicePropertyChanged are never
        /// raised in this stub, unlike CSCore, which raises them when Windows reports such a
        /// change; only DefaultDeviceChanged fires, from AudioSystem.SetDefaultEndpoint.
        /// </summary>
        public event EventHandler<DeviceNotificationEventArgs> DeviceAdded;
        public event EventHandler<DeviceNotificationEventArgs> DeviceRemoved;
        public event EventHandler<DeviceStateChangedEventArgs> DeviceStateChanged;
        public event EventHandler<DefaultDeviceChangedEventArgs> DefaultDeviceChanged;
        public event EventHandler<DevicePropertyChangedEventArgs> DevicePropertyChanged;

        public MMDeviceEnumerator()
        {
            // Each new enumerator rereads the file and replaces the whole audio state, unlike
            // Windows, where creating an enumerator changes nothing; devices and volume objects
            // taken earlier keep pointing at the old entries.
            AudioSystem.Load();
            AudioSystem.DefaultChanged += (sender, e) => DefaultDeviceChanged?.Invoke(this, e);
        }

        public MMDeviceCollection EnumAudioEndpoints(DataFlow dataFlow, DeviceState stateMask)
        {
            // The stateMask argument is ignored, so every device of the flow is listed, unlike
            // Windows, which returns only devices in the masked states.
            return new MMDeviceCollection(AudioSystem.Current.devices.Where(d => dataFlow == DataFlow.All || d.flow == dataFlow).Select(d => new MMDevice(d)));
        }

        public MMDevice GetDefaultAudioEndpoint(DataFlow dataFlow, Role role)
        {
            DeviceEntry entry = AudioSystem.Current.devices.FirstOrDefault(d => d.flow == dataFlow && d.defaults.Contains(role));
            return entry != null ? new MMDevice(entry) : throw new CoreAudioAPIException("Element not found");
        }

        public MMDevice GetDevice(string id)
        {
            DeviceEntry entry = AudioSystem.Current.Device(id);
            // An unknown id gives null here, unlike CSCore, which throws CoreAudioAPIException
            // when Windows finds no such device.
            return entry != null ? new MMDevice(entry) : null;
        }
    }

    public class DeviceNotificationEventArgs : EventArgs
    {
        public string DeviceId { get; }
        public DeviceNotificationEventArgs(string deviceId) { DeviceId = deviceId; }

        public bool TryGetDevice(out MMDevice device)
        {
            DeviceEntry entry = AudioSystem.Current.Device(DeviceId);
            device = entry != null ? new MMDevice(entry) : null;
            return device != null;
        }
    }

    public class DeviceStateChangedEventArgs : DeviceNotificationEventArgs
    {
        public DeviceState DeviceState { get; }
        public DeviceStateChangedEventArgs(string deviceId, DeviceState state) : base(deviceId) { DeviceState = state; }
    }

    public class DevicePropertyChangedEventArgs : DeviceNotificationEventArgs
    {
        public DevicePropertyChangedEventArgs(string deviceId) : base(deviceId) { }
    }

    public class DefaultDeviceChangedEventArgs : DeviceNotificationEventArgs
    {
        public DataFlow DataFlow { get; }
        public Role Role { get; }
        public DefaultDeviceChangedEventArgs(string deviceId, DataFlow dataFlow, Role role) : base(deviceId)
        {
            DataFlow = dataFlow;
            Role = role;
        }
    }

    public class AudioEndpointVolume : ComObject
    {
        private readonly DeviceEntry entry;
        private AudioEndpointVolume(DeviceEntry entry) { this.entry = entry; }
        public static AudioEndpointVolume FromDevice(MMDevice device) => new AudioEndpointVolume(device.entry);

        public float MasterVolumeLevelScalar
        {
            get => entry.volume;
            set
            {
                // Any value is stored as given, unlike Windows, which rejects a level outside 0 to
                // 1, so that CSCore throws.
                entry.volume = value;
                Console.Error.WriteLine($"[audio] device {entry.name} volume {value:0.00}");
            }
        }

        public bool IsMuted
        {
            get => entry.muted;
            set
            {
                entry.muted = value;
                Console.Error.WriteLine($"[audio] device {entry.name} muted {value}");
            }
        }
    }
}
