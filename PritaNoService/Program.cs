/*
 * Runs the service. It reads the config once at start and builds the settings, integrations,
 * connection manager and profile manager from its sections. It then wires UI listeners and change
 * events. Any profile, settings or integrations change rewrites the whole config file from live
 * state. Device connects and disconnects push a fresh connection status to the UI.
 */
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using PritaNo;
using PritaNo.Connectors;
using PritaNoService.Util;
using PritaNoService.Util.Profiles;
using PritaNoService.Util.Settings;

namespace PritaNoService
{
    /// <summary>
    /// The service: loads config.json from the app data folder, joins the settings, integrations,
    /// boxes and profiles, answers the UI on stdin/stdout and saves the config on every change.
    /// </summary>
    public class Program
    {
        public Settings Settings { get; }
        public Integrations Integrations { get; }
        public ConnectionManager ConnectionManager { get; }
        public ProfileManager ProfileManager { get; }

        private readonly UICommunicator communicator;
        private readonly string configPath;
        private readonly object saveLock = new object();

        static void Main(string[] args)
        {
            // CreateDirectory also creates the app data folder if needed, and does nothing when
            // the folder already exists.
            Directory.CreateDirectory(Path.Combine(Logger.Folder, "Plugins"));
            Logger.Write("Service starting");
            new Program(new UICommunicatorImpl(), new SerialConnectionFactory(), Path.Combine(Logger.Folder, "config.json"));
            // The main thread only stays alive; all work happens in the communicator listeners and
            // the event handlers.
            Thread.Sleep(Timeout.Infinite);
        }

        public Program(UICommunicator communicator, ConnectionFactory connectionFactory, string configPath)
        {
            this.communicator = communicator;
            this.configPath = configPath;
            // With no file, every section is null and gets its default in the lines below.
            PritaNoConfig config = File.Exists(configPath) ? JsonConvert.DeserializeObject<PritaNoConfig>(File.ReadAllText(configPath)) : new PritaNoConfig();

            Settings = new Settings(config.settings ?? new SettingsConfig(), communicator);
            Integrations = new Integrations(communicator, config.integrations ?? new IntegrationsConfig());
            ConnectionManager = new ConnectionManager(connectionFactory);
            ProfileManager = new ProfileManager(communicator, ConnectionManager, new ProfileInstanceFactory(Integrations, Settings),
                config.deviceConfigs ?? new HardwareConfiguration[0], config.profiles ?? new HardwareProfile[0]);

            // All four triggers call the same SaveConfig, so every change writes the full state
            // and never a partial update.
            communicator.RegisterListener("save-config", body => SaveConfig());
            ProfileManager.ProfileChanged += (sender, e) => SaveConfig();
            Settings.SettingsChanged += (sender, e) => SaveConfig();
            Integrations.IntegrationsUpdated += (sender, e) => SaveConfig();

            communicator.RegisterListener("get-connected-ids", body => SendConnectedIds());
            communicator.RegisterListener("get-all-devices-state", body => SendDevicesState());
            ConnectionManager.DeviceConnected += (sender, id) => SendConnectionStatus();
            ConnectionManager.DeviceDisconnected += (sender, id) => SendConnectionStatus();

            // This runs after every handler is attached, so events raised while devices initialize
            // reach the save and status handlers.
            ProfileManager.InitializeConnectedDevices();
            SendConnectionStatus();
        }

        private void SaveConfig()
        {
            // Saves can be set off both by UI messages and by device or integration events, so the
            // lock stops two writes of the file from overlapping.
            lock (saveLock)
            {
                var config = new PritaNoConfig(ProfileManager.HardwareConfigs.ToArray(), Integrations.GetIntegrationsConfig(), ProfileManager.GetProfiles().ToArray(), Settings.SettingsConfig);
                File.WriteAllText(configPath, JsonConvert.SerializeObject(config, Formatting.Indented));
            }
        }

        private void SendConnectionStatus()
        {
            // The connection is reported as true when at least one device id is connected.
            communicator.WriteMessage(new MessageBase("connection-status", new ConnectionStatus(ConnectionManager.GetAllConnectedIds().Count > 0)));
            SendConnectedIds();
        }

        private void SendConnectedIds()
        {
            communicator.WriteMessage(new MessageBase("get-connected-ids", new ConnectedIds(ConnectionManager.GetAllConnectedIds())));
        }

        private void SendDevicesState()
        {
            DeviceData[] states = ConnectionManager.GetAllConnectedIds()
                .Select(id => new DeviceData(id, Enumerable.Range(0, 5).Select(knob => ConnectionManager.GetKnobValue(id, knob)).ToArray()))
                .ToArray();
            communicator.WriteMessage(new MessageBase("get-all-devices-state", new AllDevicesState(states)));
        }
    }
}
