/*
 * Gathers the external integrations behind one object, so callers reach the UI channel, audio
 * manager, VoiceMeeter, Streamlabs, OBS Studio, plugins and Razer from a single source, with a
 * getter and change event for the current IntegrationsConfig.
 */
using System;
using Websocket.Client;
using WindowsInput.Native;

namespace PritaNoService.Util
{
  public interface IIntegrations
  {
    event EventHandler<IntegrationsConfig> IntegrationsUpdated;
    IntegrationsConfig GetIntegrationsConfig();
    UICommunicator Communicator { get; }
    VolumeUtils.IAudioManager AudioManager { get; }
    VoiceMeeter.IVoiceMeeterIntegration VoiceMeeter { get; }
    Streamlabs.IStreamlabsIntegration Streamlabs { get; }
    OBSStudio.IOBSStudioIntegration OBSStudio { get; }
    /// <summary>
    /// A second OBS Studio integration of the same type, held beside OBSStudio.
    /// </summary>
    OBSStudio.IOBSStudioIntegration OBSStudio28 { get; }
    Plugins.IPluginsIntegration Plugins { get; }
    Razer.RazerIntegration Razer { get; }
  }
}
