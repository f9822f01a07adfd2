/*
 * Two button effects that toggle the mute of one VoiceMeeter strip or one bus when the button is
 * pressed. Releasing the button does nothing, and both skip the press when the VoiceMeeter
 * integration is off.
 */
namespace PritaNoService.ButtonConfigurations.VoiceMeeter
{
    /// <summary>
    /// Toggles the mute of VoiceMeeter strip vmIndex.
    /// </summary>
    public class MuteStrip : ButtonConfiguration
    {
        public override string effectType { get; set; } = "VM:MuteStrip";
        public override string displayName { get; set; } = "Mute Strip";
        /// <summary>
        /// A public field, so Newtonsoft reads and writes it with the profile; a missing value
        /// defaults to index 0.
        /// </summary>
        public int vmIndex;

        public override void HandleButtonDown(string deviceId)
        {
            // The ?. makes the press do nothing while VoiceMeeter is disabled, because
            // Integrations then holds null.
            integrations.VoiceMeeter?.ToggleStripMute(vmIndex);
        }

        public override void HandleButtonUp(string deviceId)
        {
        }
    }

    /// <summary>
    /// Toggles the mute of VoiceMeeter bus vmIndex.
    /// </summary>
    public class MuteBus : ButtonConfiguration
    {
        public override string effectType { get; set; } = "VM:MuteBus";
        public override string displayName { get; set; } = "Mute Bus";
        public int vmIndex;

        public override void HandleButtonDown(string deviceId)
        {
            integrations.VoiceMeeter?.ToggleBusMute(vmIndex);
        }

        public override void HandleButtonUp(string deviceId)
        {
        }
    }
}
