/*
 * Defines the JSON message shapes exchanged with the UI, and two implementations of UICommunicator
 * that carry them. Every message is a MessageBase envelope holding a type string, an optional
 * requestId and one MessageBody subclass as payload. UICommunicatorImpl reads one JSON message per
 * line from standard input on a background task. Messages without a requestId go to every listener
 * registered for their type. Messages with one go to the single endpoint for that type, whose
 * result is written back to standard output under the same type and requestId. UICommunicatorNop
 * keeps only in-process listener dispatch and writes nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using PritaNo;

namespace PritaNoService.Util
{
    #region Messages
    /// <summary>
    /// Incoming lines are deserialized through MessageConverter. body is typed only as the empty
    /// MessageBody base, so default handling alone could not rebuild a subclass's fields.
    /// </summary>
    [JsonConverter(typeof(MessageConverter))]
    public class MessageBase
    {
        /// <summary>
        /// type is the routing key: it picks the listener list or the endpoint in
        /// UICommunicatorImpl, and it is echoed back unchanged on replies.
        /// </summary>
        public string type { get; set; }
        /// <summary>
        /// requestId decides the path of an incoming message: null sends it to listeners with no
        /// reply, and any other value sends it to an endpoint whose reply carries the same id back.
        /// </summary>
        public string requestId { get; set; }
        public MessageBody body { get; set; }
        public MessageBase() {}
        /// <summary>
        /// Leaves requestId null, the form for messages that expect no reply.
        /// </summary>
        public MessageBase(string type, MessageBody body)
        {
            this.type = type;
            this.body = body;
        }
        /// <summary>
        /// CallEndpoint uses this form for replies, so the reply carries the request's id.
        /// </summary>
        public MessageBase(string type, string requestId, MessageBody body)
        {
            this.type = type;
            this.body = body;
            this.requestId = requestId;
        }
        /// <summary>
        /// Runs through Newtonsoft with this class's JsonConverter attribute in effect;
        /// UICommunicatorImpl.WriteMessage sends the result as one output line.
        /// </summary>
        public string Serialize()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
    }
    /// <summary>
    /// Empty base for every payload, so one envelope and one handler signature,
    /// Action&lt;MessageBody&gt; or Func&lt;MessageBody, MessageBody&gt;, can carry any of them.
    /// </summary>
    public class MessageBody
    {
        public MessageBody() { }
    }
    public class Configurations : MessageBody
    {
        public HardwareConfiguration[] configs;
        public Configurations(HardwareConfiguration[] configs) : base()
        {
            this.configs = configs;
        }
    }

    /// <summary>
    /// Whole-program configuration in one body: devices, integrations, profiles and settings. It is
    /// the only message class here declared without public, so it is internal to its assembly.
    /// </summary>
    class PritaNoConfig : MessageBody
    {
        public HardwareConfiguration[] deviceConfigs;
        public IntegrationsConfig integrations;
        public HardwareProfile[] profiles;
        public SettingsConfig settings;

        /// <summary>
        /// Only settings gets a value here, the SettingsConfig defaults; deviceConfigs,
        /// integrations and profiles stay null until assigned.
        /// </summary>
        public PritaNoConfig() : base()
        {
            settings = new SettingsConfig();
        }
        public PritaNoConfig(HardwareConfiguration[] deviceConfigs, IntegrationsConfig integrations, HardwareProfile[] profiles, SettingsConfig settings) : base()
        {
            this.deviceConfigs = deviceConfigs;
            this.integrations = integrations;
            this.profiles = profiles;
            this.settings = settings;
        }
    }

    public class DevicesProfiles : MessageBody
    {
        public HardwareConfiguration[] devices;
        public HardwareProfile[] profiles;
        public DevicesProfiles(HardwareConfiguration[] devices, HardwareProfile[] profiles) : base()
        {
            this.devices = devices;
            this.profiles = profiles;
        }
    }

    public class HardwareConfiguration
    {
        public HardwareConfiguration() { }

        public string deviceId;
        public string friendlyName;
        public string profileName;
    }

    public class HardwareProfile
    {
        public HardwareProfile() { }

        /// <summary>
        /// Lights, knobs and buttons are kept as raw JObject arrays, so their JSON passes through
        /// without a fixed C# shape.
        /// </summary>
        public Newtonsoft.Json.Linq.JObject[] lights;
        public Newtonsoft.Json.Linq.JObject[] knobs;
        public Newtonsoft.Json.Linq.JObject[] buttons;
        public string profileName;
    }

    /// <summary>
    /// obsStudio and obsStudio28 share the OBSStudioConfig shape but are separate entries, each
    /// with its own enabled flag, port and password.
    /// </summary>
    public class IntegrationsConfig : MessageBody
    {
        public IntegrationsConfig() { }

        public VoicemeeterConfig voicemeeter;
        public StreamlabsConfig streamlabs;
        public OBSStudioConfig obsStudio;
        public OBSStudioConfig obsStudio28;
        public RazerIntegrationConfig razer;
    }

    public class SettingsConfig : MessageBody
    {
        /// <summary>
        /// Defaults that PritaNoConfig's parameterless constructor also relies on: linear response
        /// curve, brightness 100 and no stopping on lock.
        /// </summary>
        public SettingsConfig() : base()
        {
            responseCurve = ResponseCurve.Linear;
            brightness = 100f;
            stopOnLock = false;
        }

        public ResponseCurve responseCurve;
        public float brightness;
        public bool stopOnLock;
    }

    public class BrightnessMessage : MessageBody
    {
        public float brightness;
        public BrightnessMessage(float brightness) : base()
        {
            this.brightness = brightness;
        }
    }

    public class ColorPreview : MessageBody
    {
        public Color color;
        public ColorPreview(Color color)
        {
            this.color = color;
        }
    }

    public class VoicemeeterConfig
    {
        public VoicemeeterConfig() { }
        public bool enabled;
    }

    public class StreamlabsConfig
    {
        public StreamlabsConfig() { }
        public bool enabled;
    }

    public class OBSStudioConfig
    {
        public OBSStudioConfig() { }

        public bool enabled;
        public string port;
        public string password;
    }

    public class RazerIntegrationConfig
    {
        public RazerIntegrationConfig() { }
        public bool enabled;
    }

    public class ConnectionStatus : MessageBody
    {
        public bool connected;
        public ConnectionStatus(bool connected)
        {
            this.connected = connected;
        }
    }

    public class ProgramList : MessageBody
    {
        public ICollection<ProgramEntry> programs;

        public ProgramList(ICollection<ProgramEntry> programs)
        {
            // A null collection is replaced by an empty list, so right after construction programs
            // can be iterated without a null check.
            if (programs != null)
            {
                this.programs = programs;
            } else
            {
                this.programs = new List<ProgramEntry>();
            }
        }
    }

    public class ProgramEntry
    {
        public string displayName;
        public string installLocation;

        public ProgramEntry(string displayName, string installLocation)
        {
            this.displayName = displayName;
            this.installLocation = installLocation;
        }
    }

    public class AllDevicesState : MessageBody
    {
        public DeviceData[] deviceStates;
        public AllDevicesState(DeviceData[] deviceStates) : base()
        {
            this.deviceStates = deviceStates;
        }
    }

    /// <summary>
    /// Pairs a device id with its knob values; AllDevicesState sends an array of these in one
    /// message.
    /// </summary>
    public class DeviceData
    {
        public DeviceData(string deviceId, float[] knobValues)
        {
            this.deviceId = deviceId;
            this.knobValues = knobValues;
        }

        public string deviceId;
        public float[] knobValues;
    }

    public class DeviceList : MessageBody
    {
        public ICollection<AudioDeviceSummary> deviceList;
        public DeviceList(ICollection<AudioDeviceSummary> deviceList)
        {
            this.deviceList = deviceList;
        }
    }
    public class DescriptorList : MessageBody
    {
        public ICollection<Descriptor> descriptors;
        public DescriptorList(ICollection<Descriptor> descriptors)
        {
            this.descriptors = descriptors;
        }
    }

    public class AudioDeviceSummary
    {
        public AudioDeviceSummary(string name, string deviceId)
        {
            this.name = name;
            this.deviceId = deviceId;
        }

        public string name;
        public string deviceId;
    }
    public class Descriptor
    {
        public Descriptor(string id, string name)
        {
            this.id = id;
            this.name = name;
        }

        public string id;
        public string name;
    }
    public class ConnectedIds : MessageBody
    {
        public IEnumerable<string> connectedIds;
        /// <summary>
        /// If the sequence passed in is a deferred query, it is evaluated when the message is
        /// serialized, not when it is built.
        /// </summary>
        public ConnectedIds(IEnumerable<string> connectedIds)
        {
            this.connectedIds = connectedIds;
        }
    }

    public class VoiceMeeterVersionMessage : MessageBody
    {
        public string version;
        public VoiceMeeterVersionMessage(string version)
        {
            this.version = version;
        }
    }

    public class StreamlabsSceneCollections : MessageBody
    {
        public List<ButtonConfigurations.Streamlabs.SceneCollection> sceneCollections;

        public StreamlabsSceneCollections(List<ButtonConfigurations.Streamlabs.SceneCollection> sceneCollections)
        {
            this.sceneCollections = sceneCollections;
        }
    }

    public class OBSScenes : MessageBody
    {
        public List<string> scenes;
        public OBSScenes(List<string> scenes)
        {
            this.scenes = scenes;
        }
    }
    public class OBSSources : MessageBody
    {
        public List<string> sources;
        public OBSSources(List<string> sources)
        {
            this.sources = sources;
        }
    }
    public class SwitchProfileMessage: MessageBody
    {
        public string profile;
        public string deviceId;
        public SwitchProfileMessage(string profile, string deviceId)
        {
            this.profile = profile;
            this.deviceId = deviceId;
        }
    }

    #endregion

    /// <summary>
    /// Listeners registered here still receive messages passed to WriteMessageInternal.
    /// WriteMessage drops its message, and the endpoint and removal methods do nothing.
    /// </summary>
    public class UICommunicatorNop: UICommunicator
    {
        private Dictionary<string, List<Action<MessageBody>>> listeners = new Dictionary<string, List<Action<MessageBody>>>();

        public void WriteMessage(MessageBase message) {}

        /// <summary>
        /// Delivers the message synchronously on the caller's thread to the listeners for its type,
        /// whatever its requestId.
        /// </summary>
        public void WriteMessageInternal(MessageBase message)
        {
            CallListeners(message);
        }

        /// <summary>
        /// The same handler may be added twice and then runs twice per message.
        /// </summary>
        public void RegisterListener(string actionName, Action<MessageBody> handler)
        {
            if (!listeners.ContainsKey(actionName))
            {
                listeners.Add(actionName, new List<Action<MessageBody>>());
            }
            listeners[actionName].Add(handler);
        }

        public void RemoveListener(string actionName, Action<MessageBody> handler) {}
        public void RegisterEndpoint(string actionName, Func<MessageBody, MessageBody> handler) {}
        public void RemoveEndpoint(string actionName) {}

        private void CallListeners(MessageBase message)
        {
            if (!listeners.ContainsKey(message.type))
            {
                return;
            }
            List<Action<MessageBody>> typedListeners = listeners[message.type];
            foreach (Action<MessageBody> listener in typedListeners)
            {
                listener(message.body);
            }
        }
    }

    /// <summary>
    /// The reader task and callers on other threads reach the listener lists and the endpoint map
    /// concurrently, so each of the two is guarded by its own lock.
    /// </summary>
    public class UICommunicatorImpl: UICommunicator
    {
        private Dictionary<string, List<Action<MessageBody>>> listeners = new Dictionary<string, List<Action<MessageBody>>>();
        private Dictionary<string, Func<MessageBody, MessageBody>> endpoints = new Dictionary<string, Func<MessageBody, MessageBody>>();

        public UICommunicatorImpl()
        {
            // The reader loop starts as soon as the object exists. A line whose type has no
            // listener or endpoint yet is dropped, so handlers registered later miss earlier
            // input.
            Task.Run(ListenForMessages);
        }

        public void WriteMessage(MessageBase message)
        {
            // Each message becomes one line, with a tab before the newline. Console.WriteLine
            // writes through a synchronized writer, so lines from different threads are not
            // interleaved.
            Console.WriteLine(message.Serialize() + "\t");
        }

        /// <summary>
        /// Feeds a message to local listeners without going through stdin. requestId is not checked
        /// here, so endpoints are never reached this way.
        /// </summary>
        public void WriteMessageInternal(MessageBase message)
        {
            CallListeners(message);
        }

        /// <summary>
        /// A handler registered twice is called twice; each RemoveListener call takes one copy
        /// away.
        /// </summary>
        public void RegisterListener(string actionName, Action<MessageBody> handler)
        {
            lock (listeners)
            {
                if (!listeners.ContainsKey(actionName))
                {
                    listeners.Add(actionName, new List<Action<MessageBody>>());
                }
                listeners[actionName].Add(handler);
            }
        }

        /// <summary>
        /// Reads until stdin ends. A line that fails, as a message or in its handler, is logged
        /// and the next line is read.
        /// </summary>
        private void ListenForMessages()
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                try
                {
                    MessageBase deserialized = Newtonsoft.Json.JsonConvert.DeserializeObject<MessageBase>(line);
                    // Only null counts as no request: any other requestId, even an empty string,
                    // takes the endpoint path and expects a reply.
                    if (deserialized.requestId == null)
                    {
                        CallListeners(deserialized);
                    } else
                    {
                        CallEndpoint(deserialized);
                    }
                }
                catch (Exception e)
                {
                    Logger.Write("UI message failed: " + e);
                }
            }
        }

        private void CallListeners(MessageBase message)
        {
            List<Action<MessageBody>> typedListeners;
            lock (listeners)
            {
                if (!listeners.ContainsKey(message.type))
                {
                    return;
                }
                // Listeners run on the reader thread in order of registration, so a slow listener
                // holds up all later input. They run on a copy of the list, which they may change.
                typedListeners = listeners[message.type].ToList();
            }
            foreach(Action<MessageBody> listener in typedListeners)
            {
                listener(message.body);
            }
        }

        private void CallEndpoint(MessageBase message)
        {
            Func<MessageBody, MessageBody> endpoint;
            lock (endpoints)
            {
                // A request whose type has no endpoint gets no reply at all.
                if (!endpoints.TryGetValue(message.type, out endpoint))
                {
                    return;
                }
            }
            // The endpoint runs outside the lock, so other threads can register or remove
            // endpoints meanwhile. If it throws, no reply is written and ListenForMessages logs
            // the exception.
            MessageBody response = endpoint(message.body);
            WriteMessage(new MessageBase(message.type, message.requestId, response));
        }

        public void RemoveListener(string actionName, Action<MessageBody> handler)
        {
            lock (listeners)
            {
                if (!listeners.ContainsKey(actionName))
                {
                    return;
                }
                var typedListeners = listeners[actionName];
                // Matching uses delegate equality: same target and method. Only the first matching
                // entry is removed, and a list left empty stays in the dictionary.
                if (typedListeners.Contains(handler))
                {
                    typedListeners.Remove(handler);
                }
            }
        }

        public void RegisterEndpoint(string actionName, Func<MessageBody, MessageBody> handler)
        {
            lock (endpoints)
            {
                // Dictionary.Add throws ArgumentException when actionName already has an endpoint,
                // so an endpoint must be removed before its name can be registered again.
                endpoints.Add(actionName, handler);
            }
        }

        public void RemoveEndpoint(string actionName)
        {
            lock (endpoints)
            {
                // Removing a name that has no endpoint does nothing.
                endpoints.Remove(actionName);
            }
        }
    }
}
