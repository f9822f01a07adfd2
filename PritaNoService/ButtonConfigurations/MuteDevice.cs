/*
 * Flips the mute state of one audio device, input or output, each time the button is pressed, and
 * ignores release. A press looks the saved device summary up in the audio manager's device list
 * for the chosen direction, or takes the multimedia default when the summary's id is "Default",
 * then toggles IsMuted. For a non-default summary, the summary and the matched device are then
 * passed to MaybeUpdateAndSaveDeviceSummary with the communicator.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using PritaNoService.Util;

namespace PritaNoService.ButtonConfigurations
{
    public class MuteDevice : ButtonConfiguration
    {
        public override string effectType { get; set; } = "MuteDevice";
        public override string displayName { get; set; } = "Mute Device";

        /// <summary>
        /// Serialized by name through StringEnumConverter, so the saved JSON holds "Input" or
        /// "Output".
        /// </summary>
        public enum DeviceDirection
        {
            Input,
            Output
        }
        /// <summary>
        /// A null summary, or one with a null deviceId, makes every press do nothing.
        /// </summary>
        private PritaNoService.Util.AudioDeviceSummary _audioDevice;
        public AudioDeviceSummary audioDevice
        {
            get
            {
                return _audioDevice;
            }
            set
            {
                _audioDevice = value;
            }
        }
        [JsonConverter(typeof(StringEnumConverter))]
        public DeviceDirection deviceType;

        public override void HandleButtonDown(string deviceId)
        {
            // Toggles mute on the chosen device in the chosen direction.
            if (audioDevice != null && audioDevice.deviceId != null)
            {
                // Every value other than Input, even an undefined number cast to the enum, takes
                // the output branch.
                if (deviceType == DeviceDirection.Input)
                {
                    PritaNoService.Util.VolumeUtils.IAudioDevice device = integrations.AudioManager.GetByDeviceSummary(integrations.AudioManager.InputDevices, audioDevice);
                    // A summary whose deviceId is "Default" always targets the current multimedia
                    // default, overriding any matched device.
                    if (audioDevice.deviceId.Equals("Default"))
                    {
                        device = integrations.AudioManager.DefaultInputDevices.multimedia;
                    }
                    // When no device matched, nothing is toggled or saved.
                    if (device != null)
                    {
                        // Reads the current state and writes its opposite, so repeated presses
                        // alternate.
                        device.IsMuted = !device.IsMuted;
                        // Only a device matched by its own id or name refreshes the stored
                        // summary; a "Default" summary stays "Default".
                        if (!audioDevice.deviceId.Equals("Default"))
                        {
                            integrations.AudioManager.MaybeUpdateAndSaveDeviceSummary(audioDevice, device, integrations.Communicator);
                        }
                    }
                }
                else
                {
                    // Same steps as the input branch, but against the output device list and the
                    // multimedia output default.
                    PritaNoService.Util.VolumeUtils.IAudioDevice device = integrations.AudioManager.GetByDeviceSummary(integrations.AudioManager.OutputDevices, audioDevice);
                    // The comparison is ordinal and case-sensitive, so only exactly "Default"
                    // selects the default device.
                    if (audioDevice.deviceId.Equals("Default"))
                    {
                        device = integrations.AudioManager.DefaultOutputDevices.multimedia;
                    }
                    if (device != null)
                    {
                        device.IsMuted = !device.IsMuted;
                        if (!audioDevice.deviceId.Equals("Default"))
                        {
                            integrations.AudioManager.MaybeUpdateAndSaveDeviceSummary(audioDevice, device, integrations.Communicator);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Release is ignored because the whole toggle happens on press.
        /// </summary>
        public override void HandleButtonUp(string deviceId)
        {
        }
    }
}
