/*
 * Four button configurations that call the Streamlabs integration on press and do nothing on
 * release. The mute and scene classes take the id from a Descriptor and skip the call when the
 * descriptor or its id is null. All four skip the call when the integration is null. Each
 * Descriptor field has a slobs-prefixed property that reads and writes that same field.
 */
using PritaNoService.Util;

namespace PritaNoService.ButtonConfigurations.Streamlabs
{
    /// <summary>
    /// Toggles the mute of a Streamlabs source, chosen from a scene collection.
    /// </summary>
    public class StreamlabsMuteSource : ButtonConfiguration
    {
        public override string effectType { get; set; } = "Slobs:MuteSource";
        public override string displayName { get; set; } = "Mute Source";
        public Descriptor source;
        /// <summary>
        /// Alias of source: setting slobsSource sets source, so both names hold one value.
        /// </summary>
        public Descriptor slobsSource { get => source; set => source = value; }
        public Descriptor sceneCollection;
        /// <summary>
        /// Alias of sceneCollection, in the same way.
        /// </summary>
        public Descriptor slobsSceneCollection { get => sceneCollection; set => sceneCollection = value; }

        public override void HandleButtonDown(string deviceId)
        {
            // The press reads through the alias, which returns whatever was stored under either
            // name.
            if (slobsSource?.id != null)
            {
                integrations.Streamlabs?.ToggleSourceMute(slobsSource.id);
            }
        }

        public override void HandleButtonUp(string deviceId)
        {
        }
    }

    /// <summary>
    /// Makes a Streamlabs scene, chosen from a scene collection, the active one.
    /// </summary>
    public class StreamlabsSwitchScene : ButtonConfiguration
    {
        public override string effectType { get; set; } = "Slobs:SwitchScene";
        public override string displayName { get; set; } = "Switch Scene";
        public Descriptor scene;
        /// <summary>
        /// Aliases scene in the same way that slobsSource aliases source.
        /// </summary>
        public Descriptor slobsScene { get => scene; set => scene = value; }
        public Descriptor sceneCollection;
        public Descriptor slobsSceneCollection { get => sceneCollection; set => sceneCollection = value; }

        public override void HandleButtonDown(string deviceId)
        {
            if (slobsScene?.id != null)
            {
                integrations.Streamlabs?.SwitchToScene(slobsScene.id);
            }
        }

        public override void HandleButtonUp(string deviceId)
        {
        }
    }

    /// <summary>
    /// The streaming and recording toggles have no settings of their own; each press calls the
    /// integration directly.
    /// </summary>
    public class StreamlabsToggleStreaming : ButtonConfiguration
    {
        public override string effectType { get; set; } = "Slobs:ToggleStreaming";
        public override string displayName { get; set; } = "Toggle Streaming";

        public override void HandleButtonDown(string deviceId)
        {
            integrations.Streamlabs?.ToggleStreaming();
        }

        public override void HandleButtonUp(string deviceId)
        {
        }
    }

    public class StreamlabsToggleRecording : ButtonConfiguration
    {
        public override string effectType { get; set; } = "Slobs:ToggleRecording";
        public override string displayName { get; set; } = "Toggle Recording";

        public override void HandleButtonDown(string deviceId)
        {
            integrations.Streamlabs?.ToggleRecording();
        }

        public override void HandleButtonUp(string deviceId)
        {
        }
    }
}
