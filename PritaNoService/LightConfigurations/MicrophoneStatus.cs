/*
 * Shows whether the default multimedia input device is muted, reading it fresh on each call.
 */
namespace PritaNoService.LightConfigurations
{
    public class MicrophoneStatus : ComposedLightControl
    {
        public override string effectType { get; set; } = "Microphone";
        public override string displayName { get; set; } = "Microphone Status";
        public MicrophoneStatus()
        {
        }

        public override PritaNo.Color[] ComputeLightColor(float knobValue, int groupIndex)
        {
            var mic = integrations.AudioManager.DefaultInputDevices.multimedia;
            // State 0 means muted. A missing default input device falls through to state 1, the
            // same as unmuted.
            if (mic != null && mic.IsMuted)
            {
                return ComputeComposedColor(0, knobValue, groupIndex);
            } else
            {
                return ComputeComposedColor(1, knobValue, groupIndex);
            }
        }
    }
}
