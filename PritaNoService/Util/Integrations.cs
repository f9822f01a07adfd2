/*
 * Holds every integration the service uses and switches each one on or off from its config entry.
 * Apply compares the incoming config with the last applied one. It creates integrations that were
 * switched on and disposes those switched off, and it keeps a running one rather than restarting
 * it. A "set-integrations" message applies the new config and then raises IntegrationsUpdated,
 * which the program uses to save.
 */
using System;
using PritaNoService.Util.OBSStudio;
using PritaNoService.Util.Plugins;
using PritaNoService.Util.Razer;
using PritaNoService.Util.Streamlabs;
using PritaNoService.Util.VoiceMeeter;
using PritaNoService.Util.VolumeUtils;

namespace PritaNoService.Util
{
    /// <summary>
    /// Holds every integration. Audio and plugins are always there; VoiceMeeter, Streamlabs, both
    /// OBS Studio protocols and Razer Chroma exist while their config entry is enabled and are
    /// null otherwise. "set-integrations" creates or disposes what was switched.
    /// </summary>
    public class Integrations : IIntegrations
    {
        public event EventHandler<IntegrationsConfig> IntegrationsUpdated;

        public UICommunicator Communicator { get; }
        public IAudioManager AudioManager { get; }
        public IPluginsIntegration Plugins { get; }
        public IVoiceMeeterIntegration VoiceMeeter { get; private set; }
        public IStreamlabsIntegration Streamlabs { get; private set; }
        public IOBSStudioIntegration OBSStudio { get; private set; }
        public IOBSStudioIntegration OBSStudio28 { get; private set; }
        public RazerIntegration Razer { get; private set; }

        /// <summary>
        /// This starts as an empty config, so the first Apply has a previous config to compare OBS
        /// settings against.
        /// </summary>
        private IntegrationsConfig config = new IntegrationsConfig();

        public Integrations(UICommunicator communicator, IntegrationsConfig initialConfig)
        {
            Communicator = communicator;
            AudioManager = new AudioManager(new DeviceEnumerator());
            new AudioManagerUIEndpoints(communicator, AudioManager);
            Plugins = new PluginsIntegration(communicator);
            // Apply runs before the endpoints exist, so the UI cannot send a change before the
            // initial config is in place.
            Apply(initialConfig);

            communicator.RegisterEndpoint("get-integrations", body => config);
            communicator.RegisterEndpoint("set-integrations", body =>
            {
                // MessageConverter turns a "set-integrations" body into an IntegrationsConfig,
                // which makes this cast valid.
                Apply((IntegrationsConfig)body);
                IntegrationsUpdated?.Invoke(this, config);
                return new MessageBody();
            });
        }

        public IntegrationsConfig GetIntegrationsConfig()
        {
            return config;
        }

        private void Apply(IntegrationsConfig next)
        {
            VoiceMeeter = Switch(VoiceMeeter, next.voicemeeter?.enabled, () => new VoiceMeeterIntegration(Communicator));
            Streamlabs = Switch(Streamlabs, next.streamlabs?.enabled, () => new StreamlabsIntegration(Communicator));
            // The config field still holds the old settings here; SwitchOBS needs them to tell
            // whether the port or password changed.
            OBSStudio = SwitchOBS(OBSStudio, config.obsStudio, next.obsStudio, c => new OBSStudioIntegration(Communicator, c.port, c.password));
            OBSStudio28 = SwitchOBS(OBSStudio28, config.obsStudio28, next.obsStudio28, c => new OBSStudio28Integration(Communicator, c.port, c.password));
            Razer = Switch(Razer, next.razer?.enabled, () => new RazerIntegration());
            // This is assigned last because the OBS switches above read the previous value.
            config = next;
        }

        /// <summary>
        /// An integration that fails to start is logged and stays off.
        /// </summary>
        private static T Switch<T>(T current, bool? enabled, Func<T> create) where T : class, IDisposable
        {
            // A missing section or a null enabled flag counts as off, and any running instance is
            // disposed.
            if (enabled != true)
            {
                current?.Dispose();
                return null;
            }
            try
            {
                // A running instance is reused, so sending the same config again does not restart
                // it.
                return current ?? create();
            }
            catch (Exception e)
            {
                // The integration stays null after logging, so its effects skip their work rather
                // than throw.
                PritaNo.Logger.Write(typeof(T).Name + " could not start: " + e);
                return null;
            }
        }

        /// <summary>
        /// A running OBS integration is kept, and told of a changed port or password.
        /// </summary>
        private static IOBSStudioIntegration SwitchOBS(IOBSStudioIntegration current, OBSStudioConfig previous, OBSStudioConfig next, Func<OBSStudioConfig, IOBSStudioIntegration> create)
        {
            IOBSStudioIntegration obs = Switch(current, next?.enabled, () => create(next));
            // A newly created instance already got its port and password through create, so only a
            // kept instance needs updating.
            if (obs != null && obs == current)
            {
                // When the old config had no OBS section, previous?.port is null and counts as a
                // change.
                if (next.port != previous?.port)
                {
                    obs.SetPort(next.port);
                }
                if (next.password != previous?.password)
                {
                    obs.SetPassword(next.password);
                }
            }
            return obs;
        }
    }
}
