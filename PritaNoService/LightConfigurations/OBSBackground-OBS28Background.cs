/*
 * Three pairs of OBS status lights: recording, streaming and source mute. The plain OBS classes
 * read integrations.OBSStudio and the OBS28 classes read integrations.OBSStudio28, with otherwise
 * identical logic. When the integration is null, recording and streaming show state 0 (inactive),
 * while source mute shows state 0 (muted).
 */
using System.Timers;

namespace PritaNoService.LightConfigurations
{
    public class OBSRecording : ComposedLightControl
    {
        public override string effectType { get; set; } = "OBSRecording";
        public override string displayName { get; set; } = "Recording Status";

        public OBSRecording()
        {
            
        }

        public override PritaNo.Color[] ComputeLightColor(float knobValue, int groupIndex)
        {
            // State 1 means recording and state 0 means not recording, including when no OBS
            // connection exists.
            if (integrations.OBSStudio?.isRecording ?? false)
            {
                return ComputeComposedColor(1, knobValue, groupIndex);
            }

            return ComputeComposedColor(0, knobValue, groupIndex);
        }
    }

    public class OBSSourceMuted : ComposedLightControl
    {
        public override string effectType { get; set; } = "OBSSourceMuted";
        public override string displayName { get; set; } = "Source Mute";
        public string source;

        public OBSSourceMuted()
        {

        }

        public override PritaNo.Color[] ComputeLightColor(float knobValue, int groupIndex)
        {
            // Without a configured source name the lights are off. With a name but no OBS
            // integration, the `?? true` shows it as muted.
            if (source != null)
            {
                if ((integrations.OBSStudio?.IsSourceMuted(source) ?? true))
                {
                    return ComputeComposedColor(0, knobValue, groupIndex);
                }
                else
                {
                    return ComputeComposedColor(1, knobValue, groupIndex);
                }
            }
            return GetDefaultColors();
        }
    }

    public class OBSStreaming : ComposedLightControl
    {
        public override string effectType { get; set; } = "OBSStreaming";
        public override string displayName { get; set; } = "Streaming Status";

        public OBSStreaming()
        {
        }

        public override PritaNo.Color[] ComputeLightColor(float knobValue, int groupIndex)
        {
            // State 1 means live and state 0 means not streaming or not connected.
            if (integrations.OBSStudio?.isStreaming ?? false)
            {
                return ComputeComposedColor(1, knobValue, groupIndex);
            }

            return ComputeComposedColor(0, knobValue, groupIndex);
        }
    }

    public class OBS28Recording : ComposedLightControl
    {
        public override string effectType { get; set; } = "OBS28Recording";
        public override string displayName { get; set; } = "Recording Status";

        public OBS28Recording()
        {

        }

        public override PritaNo.Color[] ComputeLightColor(float knobValue, int groupIndex)
        {
            // This mirrors OBSRecording but reads the OBSStudio28 integration.
            if (integrations.OBSStudio28?.isRecording ?? false)
            {
                return ComputeComposedColor(1, knobValue, groupIndex);
            }

            return ComputeComposedColor(0, knobValue, groupIndex);
        }
    }

    public class OBS28SourceMuted : ComposedLightControl
    {
        public override string effectType { get; set; } = "OBS28SourceMuted";
        public override string displayName { get; set; } = "Source Mute";
        public string source;

        public OBS28SourceMuted()
        {

        }

        public override PritaNo.Color[] ComputeLightColor(float knobValue, int groupIndex)
        {
            if (source != null)
            {
                // This mirrors OBSSourceMuted: with no OBSStudio28 integration, the source is
                // shown as muted (state 0).
                if ((integrations.OBSStudio28?.IsSourceMuted(source) ?? true))
                {
                    return ComputeComposedColor(0, knobValue, groupIndex);
                }
                else
                {
                    return ComputeComposedColor(1, knobValue, groupIndex);
                }
            }
            return GetDefaultColors();
        }
    }

    public class OBS28Streaming : ComposedLightControl
    {
        public override string effectType { get; set; } = "OBS28Streaming";
        public override string displayName { get; set; } = "Streaming Status";

        public OBS28Streaming()
        {
        }

        public override PritaNo.Color[] ComputeLightColor(float knobValue, int groupIndex)
        {
            // This mirrors OBSStreaming against OBSStudio28.
            if (integrations.OBSStudio28?.isStreaming ?? false)
            {
                return ComputeComposedColor(1, knobValue, groupIndex);
            }

            return ComputeComposedColor(0, knobValue, groupIndex);
        }
    }
}
