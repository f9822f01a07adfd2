using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using PritaNoService.ButtonConfigurations;
using PritaNoService.Util;
using PritaNoService.Util.VolumeUtils;

namespace PritaNoService.KnobConfigurations
{
    /// <summary>
    /// Sets the volume of one input or output device within volumeRange. A summary whose deviceId
    /// is "Default" always means the current multimedia default of that direction.
    /// </summary>
    public class DeviceVolume : KnobConfiguration
    {
        public override string effectType { get; set; } = "DeviceVolume";
        public override string displayName { get; set; } = "Device Volume";
        public AudioDeviceSummary audioDevice;
        [JsonConverter(typeof(StringEnumConverter))]
        public MuteDevice.DeviceDirection deviceType;
        public VolumeRange volumeRange;

        public override void HandleKnobAdjustment(float value)
        {
            if (audioDevice?.deviceId == null)
            {
                return;
            }
            bool input = deviceType == MuteDevice.DeviceDirection.Input;
            IAudioDevice device;
            if (audioDevice.deviceId.Equals("Default"))
            {
                device = input ? integrations.AudioManager.DefaultInputDevices.multimedia : integrations.AudioManager.DefaultOutputDevices.multimedia;
            }
            else
            {
                device = integrations.AudioManager.GetByDeviceSummary(input ? integrations.AudioManager.InputDevices : integrations.AudioManager.OutputDevices, audioDevice);
                if (device != null)
                {
                    // Only a device found by its summary refreshes that summary.
                    integrations.AudioManager.MaybeUpdateAndSaveDeviceSummary(audioDevice, device, integrations.Communicator);
                }
            }
            if (device != null)
            {
                device.Volume = AudioManager.CalculateVolumeWithinRange(value, volumeRange?.minVolume, volumeRange?.maxVolume);
            }
        }
    }
}
