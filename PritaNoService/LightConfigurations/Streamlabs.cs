/*
 * Three effects pick a composed colour slot from Streamlabs state: recording status, whether a
 * chosen source is muted, and streaming status. Each one asks integrations.Streamlabs again on
 * every call, with nothing cached between calls. Null-propagation means a missing integration,
 * status or source always lands on slot 0, which stands for not recording, muted or offline. Slot
 * 1 is used only when the state is positively confirmed.
 */
using System;

namespace PritaNoService.LightConfigurations
{
    public class StreamlabsRecording : ComposedLightControl
    {
        public override string effectType { get; set; } = "StreamlabsRecording";
        public override string displayName { get; set; } = "Recording Status";

        public StreamlabsRecording()
        {
        }

        public override PritaNo.Color[] ComputeLightColor(float knobValue, int groupIndex)
        {
            // The value is the inverse of recording, so slot 0 means not recording. With no
            // integration or no status it stays null and also gives slot 0.
            var notRecording = !integrations.Streamlabs?.GetStreamingStatus()?.RecordingStatus.Equals("recording");

            // Equals is an ordinal, case-sensitive string compare, so only the exact status
            // "recording" reaches slot 1; any other text counts as not recording.
            if (notRecording ?? true)
            {
                return ComputeComposedColor(0, knobValue, groupIndex);
            }
            else
            {
                return ComputeComposedColor(1, knobValue, groupIndex);
            }

        }
    }
    public class StreamlabsSourceMuted : ComposedLightControl
    {
        public override string effectType { get; set; } = "StreamlabsSourceMuted";
        public override string displayName { get; set; } = "Source Muted";
        public PritaNoService.Util.Descriptor source;
        /// <summary>
        /// Both names read and write the single source field, so a value assigned through either
        /// one is what ComputeLightColor sees through slobsSource.
        /// </summary>
        public PritaNoService.Util.Descriptor slobsSource { get => source; set => source = value; }
        public PritaNoService.Util.Descriptor sceneCollection;
        /// <summary>
        /// Same aliasing as slobsSource: either name reads and writes the sceneCollection field.
        /// </summary>
        public PritaNoService.Util.Descriptor slobsSceneCollection { get => sceneCollection; set => sceneCollection = value; }


        public StreamlabsSourceMuted()
        {
        }

        /// <summary>
        /// The null checks short-circuit ahead of IsSourceMuted, so it is called only with a
        /// non-null source id.
        /// </summary>
        public override PritaNo.Color[] ComputeLightColor(float knobValue, int groupIndex)
        {

            // A missing source or integration counts as muted, giving slot 0.
            if (slobsSource == null || slobsSource.id == null || (integrations.Streamlabs?.IsSourceMuted(slobsSource.id) ?? true))
            {
                return ComputeComposedColor(0, knobValue, groupIndex);
            }
            else
            {
                return ComputeComposedColor(1, knobValue, groupIndex);
            }
        }
    }
    public class StreamlabsStreaming : ComposedLightControl
    {
        public override string effectType { get; set; } = "StreamlabsStreaming";
        public override string displayName { get; set; } = "Streaming Status";

        public StreamlabsStreaming()
        {
        }

        public override PritaNo.Color[] ComputeLightColor(float knobValue, int groupIndex)
        {

            // The value is the inverse of live, so slot 0 means offline; a missing integration or
            // status also gives slot 0.
            var notLive = !integrations.Streamlabs?.GetStreamingStatus()?.StreamingStatus.Equals("live");

            // Only the exact, case-sensitive status "live" counts as streaming; any other value
            // keeps slot 0.
            if (notLive ?? true)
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
