/*
 * Makes one saved output device the system default for the role in deviceType when the button is
 * pressed.
 */
using PritaNoService.Util;

namespace PritaNoService.ButtonConfigurations
{
    class SelectOutputDevice : ButtonConfiguration
    {
        public override string effectType { get; set; } = "SelectOutputDevice";
        public override string displayName { get; set; } = "Select Output Device";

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
        public AudioDeviceType deviceType;
        public override void HandleButtonDown(string deviceId)
        {
            // A null summary, a summary with no device id, or one that matches no current output
            // device leaves the default unchanged.
            if (audioDevice != null && audioDevice.deviceId != null)
            {
                PritaNoService.Util.VolumeUtils.IAudioDevice device = integrations.AudioManager.GetByDeviceSummary(integrations.AudioManager.OutputDevices, audioDevice);
                if (device != null)
                {
                    integrations.AudioManager.SetDefaultAudioDevice(device.Id, deviceType);
                    // Called only when a matching device was found and made the default, with both
                    // the saved summary and the live device.
                    integrations.AudioManager.MaybeUpdateAndSaveDeviceSummary(audioDevice, device, integrations.Communicator);
                }
            }
        }
        public override void HandleButtonUp(string deviceId)
        {
        }
    }
}
