/*
 * Shows the mute state of a VoiceMeeter bus or strip selected by vmIndex. State 0 means muted and
 * state 1 means unmuted.
 */
namespace PritaNoService.LightConfigurations
{
    public class BusMute : ComposedLightControl
    {
        public override string effectType { get; set; } = "VMBusMute";
        public override string displayName { get; set; } = "Bus Mute";

        public int vmIndex;

        public BusMute()
        {
        }

        public override PritaNo.Color[] ComputeLightColor(float knobValue, int groupIndex)
        {
            // With no VoiceMeeter integration, `?? true` shows the bus as muted.
            if (integrations.VoiceMeeter?.IsBusMuted(vmIndex) ?? true)
            {
                return ComputeComposedColor(0, knobValue, groupIndex);
            } else
            {
                return ComputeComposedColor(1, knobValue, groupIndex);
            }
        }
    }

    public class StripMute : ComposedLightControl
    {
        public override string effectType { get; set; } = "VMStripMute";
        public override string displayName { get; set; } = "Strip Mute";

        public int vmIndex;

        public StripMute()
        {
        }

        public override PritaNo.Color[] ComputeLightColor(float knobValue, int groupIndex)
        {
            // This is the same rule as BusMute: a missing VoiceMeeter integration is shown as
            // muted.
            if (integrations.VoiceMeeter?.IsStripMuted(vmIndex) ?? true)
            {
                return ComputeComposedColor(0, knobValue, groupIndex);
            }
            else
            {
                return ComputeComposedColor(1, knobValue, groupIndex);
            }
        }
    }
}
