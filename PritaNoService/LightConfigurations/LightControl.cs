/*
 * Base type for every light effect. The effect is chosen at load time from the JSON "effectType"
 * value, so each subclass's default effectType has to equal the string registered for it below.
 * Subclasses return three colors per call from ComputeLightColor and can use the shared helpers
 * for hue, blending and all-off colors. The integrations arrive through SetIntegrations, and the
 * EffectUpdated event lets an effect signal that its settings changed.
 */
using ColorMine.ColorSpaces;
using JsonSubTypes;
using Newtonsoft.Json;
using System;

namespace PritaNoService.LightConfigurations
{
    // JsonSubtypes reads effectType to choose the concrete class. Changing a string here or in a
    // subclass default makes saved configurations using the old value fail to map.
    [JsonConverter(typeof(JsonSubtypes), "effectType")]
    [JsonSubtypes.KnownSubType(typeof(MicrophoneStatus), "Microphone")]
    [JsonSubtypes.KnownSubType(typeof(RainbowWave), "RainbowWave")]
    [JsonSubtypes.KnownSubType(typeof(RainbowCycle), "RainbowCycle")]
    [JsonSubtypes.KnownSubType(typeof(RainbowPulse), "RainbowPulse")]
    [JsonSubtypes.KnownSubType(typeof(SingleColor), "SingleColor")]
    [JsonSubtypes.KnownSubType(typeof(ThreeColors), "ThreeColors")]
    [JsonSubtypes.KnownSubType(typeof(NoColor), "None")]
    [JsonSubtypes.KnownSubType(typeof(TwoColorKnob), "TwoColorKnob")]
    [JsonSubtypes.KnownSubType(typeof(PositionFill), "PositionFill")]
    [JsonSubtypes.KnownSubType(typeof(PositionBlend), "PositionBlend")]
    [JsonSubtypes.KnownSubType(typeof(Blink), "Blink")]
    [JsonSubtypes.KnownSubType(typeof(Cycle), "Cycle")]
    [JsonSubtypes.KnownSubType(typeof(Snake), "Snake")]
    [JsonSubtypes.KnownSubType(typeof(TwoColorPulse), "TwoColorPulse")]
    [JsonSubtypes.KnownSubType(typeof(ProgramMute), "ProgramMute")]
    [JsonSubtypes.KnownSubType(typeof(DeviceMute), "DeviceMute")]
    [JsonSubtypes.KnownSubType(typeof(SelectedDevice), "SelectedDevice")]
    [JsonSubtypes.KnownSubType(typeof(StripMute), "VMStripMute")]
    [JsonSubtypes.KnownSubType(typeof(BusMute), "VMBusMute")]
    [JsonSubtypes.KnownSubType(typeof(StreamlabsRecording), "StreamlabsRecording")]
    [JsonSubtypes.KnownSubType(typeof(StreamlabsStreaming), "StreamlabsStreaming")]
    [JsonSubtypes.KnownSubType(typeof(StreamlabsSourceMuted), "StreamlabsSourceMuted")]
    [JsonSubtypes.KnownSubType(typeof(OBSRecording), "OBSRecording")]
    [JsonSubtypes.KnownSubType(typeof(OBSStreaming), "OBSStreaming")]
    [JsonSubtypes.KnownSubType(typeof(OBSSourceMuted), "OBSSourceMuted")]
    [JsonSubtypes.KnownSubType(typeof(OBS28Recording), "OBS28Recording")]
    [JsonSubtypes.KnownSubType(typeof(OBS28Streaming), "OBS28Streaming")]
    [JsonSubtypes.KnownSubType(typeof(OBS28SourceMuted), "OBS28SourceMuted")]
    [JsonSubtypes.KnownSubType(typeof(RazerChroma), "RazerChroma")]
    [JsonSubtypes.KnownSubType(typeof(PluginLightEffect), "Plugin")]
    public abstract class LightControl
    {
        // This is set only in SetIntegrations. Subclasses that read it in ComputeLightColor rely
        // on SetIntegrations having been called first.
        protected Util.IIntegrations integrations;
        public PritaNo.Color[] colors;
        public abstract string effectType { get; set; }
        public abstract string displayName { get; set; }

        public event EventHandler EffectUpdated;

        public abstract PritaNo.Color[] ComputeLightColor(float knobValue, int groupIndex);

        public virtual void SetIntegrations(Util.IIntegrations integrations)
        {
            this.integrations = integrations;
        }

        // Converts a hue at full saturation and value to RGB through ColorMine, truncating each
        // channel to int. Values of 360 or more wrap; for example, 400 gives the color for hue 40.
        protected PritaNo.Color getColorForHue(int hue)
        {
            var rgb = new Hsv { H = hue % 360, S = 1, V = 1 }.To<Rgb>();
            return new PritaNo.Color((int)rgb.R, (int)rgb.G, (int)rgb.B);
        }

        // Linear interpolation where percent 0 gives c1 and percent 1 gives c2. Worked case: from
        // (0,0,0) to (255,100,0) at 0.5, the result is (127,50,0) after truncation.
        protected PritaNo.Color getColorBetween(PritaNo.Color c1, PritaNo.Color c2, double percent)
        {
            double r = c1.r + percent * (c2.r - c1.r);
            double g = c1.g + percent * (c2.g - c1.g);
            double b = c1.b + percent * (c2.b - c1.b);
            return new PritaNo.Color((int)r, (int)g, (int)b);
        }

        // Returns a new array each call, so a caller can modify the result without affecting other
        // effects.
        protected PritaNo.Color[] GetDefaultColors()
        {
            var off = new PritaNo.Color(0, 0, 0);
            return new PritaNo.Color[] { off, off, off };
        }

        protected void OnEffectUpdated()
        {
            EffectUpdated?.Invoke(this, new EventArgs());
        }
    }
}
