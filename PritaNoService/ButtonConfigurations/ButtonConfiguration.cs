/*
 * Defines the base class for every button action: it is built from saved JSON and run when a
 * button is pressed. The JSON converter reads the "effectType" property of each saved button and
 * creates the subclass registered for that tag. After loading, SetIntegrations gives the object
 * access to the shared services. Only after that should HandleButtonDown and HandleButtonUp be
 * called, because the subclasses reach audio, plugin and messaging services through that field.
 * Subclasses raise EffectUpdated through OnEffectUpdated when their own settings change after
 * loading.
 */
using Newtonsoft.Json;
using System;
using PritaNoService.ButtonConfigurations.Streamlabs;
using PritaNoService.ButtonConfigurations.VoiceMeeter;
using PritaNoService.Util;
using JsonSubTypes;
using PritaNoService.ButtonConfigurations.OBSStudio;

namespace PritaNoService.ButtonConfigurations
{
    // Each tag here must match the effectType default of its subclass, so that a button written
    // out and read back becomes the same class again. A tag missing from this list cannot be
    // mapped to any subclass.
    [JsonConverter(typeof(JsonSubtypes), "effectType")]
    [JsonSubtypes.KnownSubType(typeof(EmptyButtonConfiguration), "None")]
    [JsonSubtypes.KnownSubType(typeof(PlayPause), "PlayPause")]
    [JsonSubtypes.KnownSubType(typeof(SkipForward), "SkipForward")]
    [JsonSubtypes.KnownSubType(typeof(SkipBackward), "SkipBackward")]
    [JsonSubtypes.KnownSubType(typeof(MuteMicrophone), "MuteMicrophone")]
    [JsonSubtypes.KnownSubType(typeof(MuteSpeakers), "MuteSpeakers")]
    [JsonSubtypes.KnownSubType(typeof(MutePrograms), "MutePrograms")]
    [JsonSubtypes.KnownSubType(typeof(MuteDevice), "MuteDevice")]
    [JsonSubtypes.KnownSubType(typeof(CycleOutputDevices), "CycleOutputDevices")]
    [JsonSubtypes.KnownSubType(typeof(CycleInputDevices), "CycleInputDevices")]
    [JsonSubtypes.KnownSubType(typeof(Macro), "Macro")]
    [JsonSubtypes.KnownSubType(typeof(MuteStrip), "VM:MuteStrip")]
    [JsonSubtypes.KnownSubType(typeof(MuteBus), "VM:MuteBus")]
    [JsonSubtypes.KnownSubType(typeof(SelectOutputDevice), "SelectOutputDevice")]
    [JsonSubtypes.KnownSubType(typeof(SelectInputDevice), "SelectInputDevice")]
    [JsonSubtypes.KnownSubType(typeof(LaunchProgram), "LaunchProgram")]
    [JsonSubtypes.KnownSubType(typeof(CloseProgram), "CloseProgram")]
    [JsonSubtypes.KnownSubType(typeof(CycleBrightness), "CycleBrightness")]
    [JsonSubtypes.KnownSubType(typeof(StreamlabsMuteSource), "Slobs:MuteSource")]
    [JsonSubtypes.KnownSubType(typeof(StreamlabsSwitchScene), "Slobs:SwitchScene")]
    [JsonSubtypes.KnownSubType(typeof(StreamlabsToggleStreaming), "Slobs:ToggleStreaming")]
    [JsonSubtypes.KnownSubType(typeof(StreamlabsToggleRecording), "Slobs:ToggleRecording")]
    [JsonSubtypes.KnownSubType(typeof(SwitchProfile), "SwitchProfile")]
    [JsonSubtypes.KnownSubType(typeof(OBSStudioSourceMute), "OBS:SourceMute")]
    [JsonSubtypes.KnownSubType(typeof(OBSStudioSwitchScene), "OBS:SwitchScene")]
    [JsonSubtypes.KnownSubType(typeof(OBSStudioToggleStreaming), "OBS:ToggleStreaming")]
    [JsonSubtypes.KnownSubType(typeof(OBSStudioToggleRecording), "OBS:ToggleRecording")]
    [JsonSubtypes.KnownSubType(typeof(OBSStudio28SourceMute), "OBS28:SourceMute")]
    [JsonSubtypes.KnownSubType(typeof(OBSStudio28SwitchScene), "OBS28:SwitchScene")]
    [JsonSubtypes.KnownSubType(typeof(OBSStudio28ToggleStreaming), "OBS28:ToggleStreaming")]
    [JsonSubtypes.KnownSubType(typeof(OBSStudio28ToggleRecording), "OBS28:ToggleRecording")]
    [JsonSubtypes.KnownSubType(typeof(PluginButtonAction), "Plugin")]
    public abstract class ButtonConfiguration
    {
        public abstract string effectType { get; set; }
        public abstract string displayName { get; set; }
        public event EventHandler EffectUpdated;

        // This stays null until SetIntegrations runs, and the subclass handlers use it without
        // checking for null.
        protected IIntegrations integrations;

        // Overrides that read integration state, such as the device-cycling actions, call this
        // first so the field is set before they use it.
        public virtual void SetIntegrations(IIntegrations integrations)
        {
            this.integrations = integrations;
        }
        public abstract void HandleButtonDown(string deviceId);
        public abstract void HandleButtonUp(string deviceId);
        protected void OnEffectUpdated()
        {
            EffectUpdated?.Invoke(this, new EventArgs());
        }
    }
}
