/*
 * Keeps a live view of Windows audio endpoints and the playback sessions on output devices, using
 * an injected device enumerator. The constructor wires enumerator events first, then fills the
 * input list and then the output list, recording which listed device is the default for each role.
 * Configuring an output device adds its current sessions and subscribes to new ones. Add, remove,
 * property-change and session-end notifications update the shared lists and are passed on through
 * this class's events. Helper methods match saved device summaries to current devices, set default
 * endpoints per role, and map a knob value into a volume range.
 */
using CSCore.CoreAudioAPI;
using System;
using System.Collections.Generic;
using System.Linq;
using PritaNoService.ButtonConfigurations.DeviceSwitching;

namespace PritaNoService.Util.VolumeUtils
{
    // The audio manager is responsible for monitoring device and session events, 
    // exposing the list of current audio devices and sessions, maintaining their state over time
    // and exposing events to track any changes.
    public partial class AudioManager : IAudioManager
    {
        /// <summary>
        /// These getters return the backing lists themselves, not copies, so callers see later
        /// additions and removals as they happen.
        /// </summary>
        public IEnumerable<IAudioDevice> InputDevices { get { return _inputDevices; } }
        public IEnumerable<IAudioDevice> OutputDevices { get { return _outputDevices; } }
        public List<IAudioSession> AudioSessions { get { return _audioSessions; } }

        /// <summary>
        /// The devices in these lists belong to this manager: they are disposed when removed on
        /// disconnect or when a list is repopulated.
        /// </summary>
        private List<IAudioDevice> _inputDevices = new List<IAudioDevice>();
        private List<IAudioDevice> _outputDevices = new List<IAudioDevice>();
        /// <summary>
        /// Holds sessions from output (render) devices only; ConfigureAudioDevice and
        /// AudioSessionAdded add to it, and SessionEnded removes from it.
        /// </summary>
        private List<IAudioSession> _audioSessions = new List<IAudioSession>();

        /// <summary>
        /// Each role slot is set only when the enumerator reports a default ID for that role and a
        /// listed device has that ID; otherwise it keeps its previous value.
        /// </summary>
        private DefaultDevices _defaultInputDevices = new DefaultDevices();
        private DefaultDevices _defaultOutputDevices = new DefaultDevices();

        public DefaultDevices DefaultInputDevices
        {
            get => _defaultInputDevices;
        }

        public DefaultDevices DefaultOutputDevices
        {
            get => _defaultOutputDevices;
        }

        public event EventHandler<IAudioDevice> DeviceConnected;
        public event EventHandler<IAudioDevice> DeviceDisconnected;
        public event EventHandler<DefaultDeviceChangedArgs> DefaultDeviceChanged;

        public event EventHandler<IAudioSession> SessionAdded;
        public event EventHandler<IAudioSession> SessionRemoved;
        public event EventHandler<IAudioDevice> DeviceUpdated;

        private IDeviceEnumerator deviceEnumerator;

        /// <summary>
        /// Enumerator events are subscribed before the initial population, and inputs are populated
        /// before outputs.
        /// </summary>
        public AudioManager(IDeviceEnumerator deviceEnumerator)
        {
            this.deviceEnumerator = deviceEnumerator;

            deviceEnumerator.DeviceAdded += DeviceAdded;
            deviceEnumerator.DeviceRemoved += DeviceDisconnect;
            deviceEnumerator.DefaultDeviceChanged += OnDefaultDeviceChanged;
            deviceEnumerator.DevicePropertyChanged += DevicePropertyChanged;

            PopulateInputDevices();
            PopulateOutputDevices();
        }

        /// <summary>
        /// Checks both lists by ID. Each matching device refreshes its own information and raises
        /// DeviceUpdated once. An ID that matches no listed device is ignored.
        /// </summary>
        private void DevicePropertyChanged(object sender, string deviceId)
        {
            foreach(var d in InputDevices)
            {
                if (d.Id.Equals(deviceId))
                {
                    d.UpdateInformation();
                    DeviceUpdated?.Invoke(this, d);
                }
            }

            foreach (var d in OutputDevices)
            {
                if (d.Id.Equals(deviceId))
                {
                    d.UpdateInformation();
                    DeviceUpdated?.Invoke(this, d);
                }
            }
        }

        /// <summary>
        /// Linear scan that returns the first device whose Id equals id, or null when the sequence
        /// is empty or nothing matches.
        /// </summary>
        public IAudioDevice GetById(IEnumerable<IAudioDevice> devices, string id)
        {
            foreach(var d in devices)
            {
                if (d.Id.Equals(id))
                {
                    return d;
                }
            }
            return null;
        }

        /// <summary>
        /// Matches by stored ID first and falls back to name only when the name is unique. For
        /// example, if the ID has changed and one device is named "Speakers", that device is
        /// returned; if two share the name, the result is null.
        /// </summary>
        public IAudioDevice GetByDeviceSummary(IEnumerable<IAudioDevice> devices, AudioDeviceSummary deviceSummary)
        {
            foreach (var d in devices)
            {
                if (d.Id.Equals(deviceSummary.deviceId))
                {
                    return d;
                }
            }

            var devicesWithSameName = devices.Where(d => d.Name.Equals(deviceSummary.name));

            if (devicesWithSameName.Count() == 1)
            {
                return devicesWithSameName.First();
            }

            // No device matched by ID, and more than one device with the same name. We don't have a match.
            return null;
        }



        /// <summary>
        /// Media sets the console and multimedia roles, Communications sets only the communications
        /// role, and MediaAndCommunications sets all three. Any other value does nothing.
        /// </summary>
        public void SetDefaultAudioDevice(string deviceId, AudioDeviceType deviceType)
        {
            switch (deviceType)
            {
                case AudioDeviceType.MediaAndCommunications:
                    SwitchDefaultDevice(deviceId, ERole.ERole_enum_count);
                    break;
                case AudioDeviceType.Communications:
                    SwitchDefaultDevice(deviceId, ERole.eCommunications);
                    break;
                case AudioDeviceType.Media:
                    SwitchDefaultDevice(deviceId, ERole.eConsole);
                    SwitchDefaultDevice(deviceId, ERole.eMultimedia);
                    break;
            }
        }

        /// <summary>
        /// Copies the matched device's current ID and name into the summary and asks for the
        /// configuration to be saved, but only when at least one of them differs. This keeps a
        /// name-based match from GetByDeviceSummary up to date.
        /// </summary>
        public void MaybeUpdateAndSaveDeviceSummary(AudioDeviceSummary deviceSummary, IAudioDevice matchedDevice, UICommunicator communicator)
        {
            if (!matchedDevice.Id.Equals(deviceSummary.deviceId) || !matchedDevice.Name.Equals(deviceSummary.name))
            {
                deviceSummary.deviceId = matchedDevice.Id;
                deviceSummary.name = matchedDevice.Name;
                communicator.WriteMessageInternal(new MessageBase("save-config", new MessageBody()));
            }
        }

        /// <summary>
        /// Clamps the knob to 0–100, places it proportionally between min and max (defaults 0 and
        /// 100), and scales the result to 0–1. Example: knob 50, min 20, max 80 gives 20 + 0.5 × 60
        /// = 50, returned as 0.5. Knob 150 clamps to 100 and returns 0.8.
        /// </summary>
        public static float CalculateVolumeWithinRange(float knobValue, float? minVolume, float? maxVolume)
        {
            var percent = Math.Max(0, Math.Min(knobValue, 100));
            var min = minVolume ?? 0.0f;
            var max = maxVolume ?? 100.0f;
            var range = max - min;
            return ((min + (percent / 100.0f * range)) / 100.0f);
        }

        private void PopulateInputDevices()
        {
            // Disposes and drops any devices already listed, so repopulating does not leave stale
            // handles behind.
            ClearDeviceList(_inputDevices);

            // Default IDs are read once, before enumeration, and compared by string against each
            // device's Id. A null ID leaves that role unset.
            var consoleDefaultDeviceId = deviceEnumerator.GetDefaultDeviceId(DataFlow.Capture, Role.Console);
            var communicationsDefaultDeviceId = deviceEnumerator.GetDefaultDeviceId(DataFlow.Capture, Role.Communications);
            var multimediaDefaultDeviceId = deviceEnumerator.GetDefaultDeviceId(DataFlow.Capture, Role.Multimedia);

            foreach (var d in deviceEnumerator.GetAllDevices(DataFlow.Capture))
            {
                // Configured before being listed so its disconnect handler is already attached by
                // the time it is in the list.
                ConfigureAudioDevice(d);

                _inputDevices.Add(d);

                if (consoleDefaultDeviceId != null && consoleDefaultDeviceId.Equals(d.Id))
                {
                    _defaultInputDevices.console = d;
                }
                if (communicationsDefaultDeviceId != null && communicationsDefaultDeviceId.Equals(d.Id))
                {
                    _defaultInputDevices.communications = d;
                }
                if (multimediaDefaultDeviceId != null && multimediaDefaultDeviceId.Equals(d.Id))
                {
                    _defaultInputDevices.multimedia = d;
                }
            }

            // Builds a single log line listing every input device by name and ID, then logs the
            // console-role default (empty when there is none).
            string inputDevicesString = "Input devices: ";
            foreach(var d in InputDevices)
            {
                inputDevicesString = inputDevicesString + "{name: " + d.Name + ", id: " + d.Id + "}";
            }
            PritaNo.Logger.Write(inputDevicesString);
            PritaNo.Logger.Write("Default input device: " + DefaultInputDevices.console?.Name);
        }

        private void PopulateOutputDevices()
        {
            // Same steps as PopulateInputDevices, but for render devices. Here
            // ConfigureAudioDevice also collects each device's sessions into _audioSessions.
            ClearDeviceList(_outputDevices);

            var consoleDefaultDeviceId = deviceEnumerator.GetDefaultDeviceId(DataFlow.Render, Role.Console);
            var communicationsDefaultDeviceId = deviceEnumerator.GetDefaultDeviceId(DataFlow.Render, Role.Communications);
            var multimediaDefaultDeviceId = deviceEnumerator.GetDefaultDeviceId(DataFlow.Render, Role.Multimedia);

            foreach (var d in deviceEnumerator.GetAllDevices(DataFlow.Render))
            {
                ConfigureAudioDevice(d);

                _outputDevices.Add(d);

                if(consoleDefaultDeviceId != null && consoleDefaultDeviceId.Equals(d.Id))
                {
                    _defaultOutputDevices.console = d;
                }
                if (communicationsDefaultDeviceId != null && communicationsDefaultDeviceId.Equals(d.Id))
                {
                    _defaultOutputDevices.communications = d;
                }
                if (multimediaDefaultDeviceId != null && multimediaDefaultDeviceId.Equals(d.Id))
                {
                    _defaultOutputDevices.multimedia = d;
                }
            }

            string outputDevicesString = "Output devices: ";
            foreach (var d in OutputDevices)
            {
                outputDevicesString = outputDevicesString + "{name: " + d.Name + ", id: " + d.Id + "}, ";
            }
            PritaNo.Logger.Write(outputDevicesString);
            PritaNo.Logger.Write("Default output device: " + DefaultOutputDevices.console?.Name);
        }

        /// <summary>
        /// Every device gets the shared disconnect handler. For render devices only, each existing
        /// session gets SessionEnded attached, is announced through SessionAdded, and is added to
        /// _audioSessions. After that, the device's SessionAdded event is subscribed so later
        /// sessions follow the same path through AudioSessionAdded.
        /// </summary>
        private void ConfigureAudioDevice(IAudioDevice device)
        {
            device.DeviceDisconnect += DeviceDisconnect;

            if (device.DataFlow == DataFlow.Render)
            {
                var sessions = device.GetAudioSessions();
                foreach(var s in sessions)
                {
                    s.SessionEnded += SessionEnded;
                    SessionAdded?.Invoke(this, s);
                }
                _audioSessions.AddRange(sessions);

                device.SessionAdded += AudioSessionAdded;
            }
        }
        
        /// <summary>
        /// Ignores a device whose ID is already in the list for its flow, so repeated add
        /// notifications do not configure, list or announce the same endpoint twice. Any flow other
        /// than Render is treated as input.
        /// </summary>
        private void DeviceAdded(object sender, IAudioDevice device)
        {
            // Spurious output events are the most common, we'll aggressively filter against duplicates here.
            if (device.DataFlow == DataFlow.Render && _outputDevices.Any(d => d.Id.Equals(device.Id)))
            {
                return;
            }

            if(device.DataFlow == DataFlow.Capture && _inputDevices.Any(d => d.Id.Equals(device.Id)))
            {
                return;
            }

            ConfigureAudioDevice(device);

            PritaNo.Logger.Write("Audio device added: {name: " + device.Name + ", id: " + device.Id + "}");

            if (device.DataFlow == DataFlow.Render)
            {
                _outputDevices.Add(device);
            } else
            {
                _inputDevices.Add(device);
            }

            // Raised only after the device is configured and listed, so handlers can already find
            // it in InputDevices or OutputDevices.
            DeviceConnected?.Invoke(this, device);
        }

        /// <summary>
        /// Reached both from the enumerator's DeviceRemoved and from each configured device's own
        /// DeviceDisconnect. The listed entry is found by ID, then disposed and removed.
        /// DeviceDisconnected is raised before the passed device is disposed.
        /// </summary>
        private void DeviceDisconnect(object sender, IAudioDevice device)
        {
            PritaNo.Logger.Write("Audio device removed: {name: " + device.Name + ", id: " + device.Id + "}");

            if (device.DataFlow == DataFlow.Render)
            {
                // Detached from the passed device so no new sessions are added to _audioSessions
                // for it.
                device.SessionAdded -= AudioSessionAdded;
                var outputDevice = _outputDevices.Find(d => d.Id.Equals(device.Id));
                if (outputDevice != null)
                {
                    outputDevice.Dispose();
                    _outputDevices.Remove(outputDevice);
                }
                // Sessions will not be disposed here, and should be cleaned up by their own lifecycle events/logic.
            } else
            {
                var inputDevice = _inputDevices.Find(d => d.Id.Equals(device.Id));
                if (inputDevice != null)
                {
                    _inputDevices.Remove(inputDevice);
                    inputDevice.Dispose();
                }
            }

            DeviceDisconnected?.Invoke(this, device);
            device.Dispose();
        }

        /// <summary>
        /// New sessions get SessionEnded attached before they are listed and announced, so every
        /// listed session can remove itself later.
        /// </summary>
        private void AudioSessionAdded(object sender, IAudioSession session)
        {
            session.SessionEnded += SessionEnded;

            _audioSessions.Add(session);

            SessionAdded?.Invoke(this, session);
        }

        /// <summary>
        /// Removes, notifies, then disposes: subscribers to SessionRemoved get the session before
        /// its handles are released.
        /// </summary>
        private void SessionEnded(object sender, IAudioSession session)
        {
            _audioSessions.Remove(session);

            SessionRemoved?.Invoke(this, session);

            session.Dispose();
        }

        /// <summary>
        /// Disposes each device before clearing, so references to undisposed devices are not
        /// dropped.
        /// </summary>
        private void ClearDeviceList(IList<IAudioDevice> deviceList)
        {
            foreach(var device in deviceList)
            {
                device.Dispose();
            }

            deviceList.Clear();
        }

        private void ClearSessionList(IList<IAudioSession> sessions)
        {
            foreach (var session in sessions)
            {
                session.Dispose();
            }

            sessions.Clear();
        }

        /// <summary>
        /// ERole.ERole_enum_count is used here as an "all roles" marker. It recurses once each for
        /// console, multimedia and communications, and each recursive call sets one endpoint
        /// through its own PolicyClient.
        /// </summary>
        private void SwitchDefaultDevice(string deviceId, ERole role)
        {
            PolicyClient client = new PolicyClient();

            // Set all roles
            if (role == ERole.ERole_enum_count)
            {
                SwitchDefaultDevice(deviceId, ERole.eConsole);
                SwitchDefaultDevice(deviceId, ERole.eMultimedia);
                SwitchDefaultDevice(deviceId, ERole.eCommunications);
                return;
            }

            client.SetDefaultEndpoint(deviceId, role);
        }
    }
}
