/*
 * Button configurations that drive OBS Studio on press and ignore release. Each action class calls
 * through the virtual Obs property. Each OBS28 class inherits one action and overrides only Obs
 * and effectType, so the same press code targets the other integration. A null integration, or an
 * unset source or scene, makes the press do nothing.
 */
using PritaNoService.Util.OBSStudio;

namespace PritaNoService.ButtonConfigurations.OBSStudio
{
    /// <summary>
    /// A press acts on OBS Studio through the old protocol's integration; the OBS28 twins below
    /// act through the 28+ one. Nothing happens while the integration is off.
    /// </summary>
    public abstract class OBSStudioButton : ButtonConfiguration
    {
        /// <summary>
        /// Read on every press, so the integration is looked up when the button fires, not when the
        /// configuration is built.
        /// </summary>
        protected virtual IOBSStudioIntegration Obs => integrations.OBSStudio;

        /// <summary>
        /// Release has no effect for any of these actions, so the subclasses override only
        /// HandleButtonDown.
        /// </summary>
        public override void HandleButtonUp(string deviceId)
        {
        }
    }

    public class OBSStudioSourceMute : OBSStudioButton
    {
        /// <summary>
        /// effectType tells each pair of twins apart. displayName is inherited, so an OBS28 twin
        /// shows the same name as its base.
        /// </summary>
        public override string effectType { get; set; } = "OBS:SourceMute";
        public override string displayName { get; set; } = "Source Mute";
        public string source;

        public override void HandleButtonDown(string deviceId)
        {
            if (source != null)
            {
                Obs?.ToggleSourceMute(source);
            }
        }
    }

    public class OBSStudioSwitchScene : OBSStudioButton
    {
        public override string effectType { get; set; } = "OBS:SwitchScene";
        public override string displayName { get; set; } = "Switch Scene";
        public string scene;

        public override void HandleButtonDown(string deviceId)
        {
            if (scene != null)
            {
                Obs?.SwitchScene(scene);
            }
        }
    }

    public class OBSStudioToggleStreaming : OBSStudioButton
    {
        public override string effectType { get; set; } = "OBS:ToggleStreaming";
        public override string displayName { get; set; } = "Toggle Streaming";

        public override void HandleButtonDown(string deviceId)
        {
            Obs?.ToggleStreaming();
        }
    }

    public class OBSStudioToggleRecording : OBSStudioButton
    {
        public override string effectType { get; set; } = "OBS:ToggleRecording";
        public override string displayName { get; set; } = "Toggle Recording";

        public override void HandleButtonDown(string deviceId)
        {
            Obs?.ToggleRecording();
        }
    }

    public class OBSStudio28SourceMute : OBSStudioSourceMute
    {
        public override string effectType { get; set; } = "OBS28:SourceMute";
        /// <summary>
        /// Overriding Obs alone sends the inherited HandleButtonDown to the integration for OBS 28
        /// and later.
        /// </summary>
        protected override IOBSStudioIntegration Obs => integrations.OBSStudio28;
    }

    public class OBSStudio28SwitchScene : OBSStudioSwitchScene
    {
        public override string effectType { get; set; } = "OBS28:SwitchScene";
        protected override IOBSStudioIntegration Obs => integrations.OBSStudio28;
    }

    public class OBSStudio28ToggleStreaming : OBSStudioToggleStreaming
    {
        public override string effectType { get; set; } = "OBS28:ToggleStreaming";
        protected override IOBSStudioIntegration Obs => integrations.OBSStudio28;
    }

    public class OBSStudio28ToggleRecording : OBSStudioToggleRecording
    {
        public override string effectType { get; set; } = "OBS28:ToggleRecording";
        protected override IOBSStudioIntegration Obs => integrations.OBSStudio28;
    }
}
