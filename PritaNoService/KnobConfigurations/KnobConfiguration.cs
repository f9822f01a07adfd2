using System;
using JsonSubTypes;
using Newtonsoft.Json;
using PritaNoService.KnobConfigurations.OBSStudio;
using PritaNoService.KnobConfigurations.Streamlabs;
using PritaNoService.KnobConfigurations.VoiceMeeter;
using PritaNoService.Util;

namespace PritaNoService.KnobConfigurations
{
    // The JSON "effectType" string picks the concrete subclass on load, so each subclass's
    // effectType default must match its entry here.
    [JsonConverter(typeof(JsonSubtypes), "effectType")]
    [JsonSubtypes.KnownSubType(typeof(EmptyKnobConfiguration), "None")]
    [JsonSubtypes.KnownSubType(typeof(ActiveWindow), "ActiveWindow")]
    [JsonSubtypes.KnownSubType(typeof(OBSStudioSourceGain), "OBS:SourceGain")]
    [JsonSubtypes.KnownSubType(typeof(OBSStudio28SourceGain), "OBS28:SourceGain")]
    [JsonSubtypes.KnownSubType(typeof(VoiceMeeterStripGain), "VM:StripGain")]
    [JsonSubtypes.KnownSubType(typeof(VoiceMeeterBusGain), "VM:BusGain")]
    [JsonSubtypes.KnownSubType(typeof(StreamlabsSourceGain), "Slobs:SourceGain")]
    [JsonSubtypes.KnownSubType(typeof(DeviceVolume), "DeviceVolume")]
    [JsonSubtypes.KnownSubType(typeof(PluginKnobAction), "Plugin")]
    public abstract class KnobConfiguration
    {
        public abstract string effectType { get; set; }
        public abstract string displayName { get; set; }
        public event EventHandler EffectUpdated;

        protected IIntegrations integrations;

        public virtual void SetIntegrations(IIntegrations integrations)
        {
            this.integrations = integrations;
        }

        /// <summary>
        /// value is the knob's position from 0 to 100, after the response curve.
        /// </summary>
        public abstract void HandleKnobAdjustment(float value);

        /// <summary>
        /// Called when the profile instance is disposed.
        /// </summary>
        public virtual void Cleanup()
        {
        }

        protected float ClampKnobValue(float value)
        {
            return Math.Max(0, Math.Min(value, 100));
        }

        protected void OnEffectUpdated()
        {
            EffectUpdated?.Invoke(this, new EventArgs());
        }
    }
}
