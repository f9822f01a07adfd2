/*
 * Changes the system default output device on each press, cycling through all output devices or
 * through a saved list of them. The position in the saved list is set once in SetIntegrations from
 * the current default and then moved forward by each press. deviceType chooses between the
 * communications default (for Communications) and the multimedia default (for any other value),
 * both when reading and when setting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PritaNoService.Util;
using PritaNoService.Util.VolumeUtils;

namespace PritaNoService.ButtonConfigurations
{
    public class CycleOutputDevices : ButtonConfiguration
    {
        public PritaNoService.Util.AudioDeviceSummary[] audioDevices;
        public AudioDeviceType deviceType;

        public override string effectType { get; set; } = "CycleOutputDevices";
        public override string displayName { get; set; } = "Cycle Output Devices";

        private int activeDeviceIndex = 0;

        public override void SetIntegrations(IIntegrations integrations)
        {
            base.SetIntegrations(integrations);
            // When more than one saved entry matches the current default, the last one wins. When
            // none matches, cycling starts after entry 0.
            if (audioDevices != null)
            {
                DefaultDevices defaultDevices = integrations.AudioManager.DefaultOutputDevices;
                IAudioDevice currentDefault = deviceType == AudioDeviceType.Communications ? defaultDevices.communications : defaultDevices.multimedia;
                for (int i = 0; i < audioDevices.Length; i++)
                {
                    IAudioDevice device = integrations.AudioManager.GetByDeviceSummary(integrations.AudioManager.OutputDevices, audioDevices[i]);
                    if (device != null && currentDefault != null && device.Id.Equals(currentDefault.Id))
                    {
                        activeDeviceIndex = i;
                    }
                }
            }
        }
        public override void HandleButtonDown(string deviceId)
        {
            // A null list falls back to every output device the audio manager reports, while an
            // empty list does nothing.
            if (audioDevices == null)
            {
                CycleAllDevices();
            }
            else if (audioDevices.Length > 0)
            {
                CycleSelectedDevices();
            }
        }

        private void CycleAllDevices()
        {
            IEnumerable<IAudioDevice> devices = integrations.AudioManager.OutputDevices;
            DefaultDevices defaultDevices = integrations.AudioManager.DefaultOutputDevices;

            IAudioDevice currentDefault = deviceType == AudioDeviceType.Communications ? defaultDevices.communications : defaultDevices.multimedia;
            if (currentDefault == null)
            {
                return;
            }
            // Moves to the device listed after the current default, or to the first device when
            // the default is last or is not found. For example, with X, Y, Z and Y as the default,
            // the next default is Z.
            var next = devices.SkipWhile(d => !d.Id.Equals(currentDefault.Id)).ElementAtOrDefault(1) ?? devices.First();
            integrations.AudioManager.SetDefaultAudioDevice(next.Id, deviceType);
        }

        private void CycleSelectedDevices()
        {
            int startingIndex = activeDeviceIndex;

            // Entries whose device is absent are passed over. The loop ends once it returns to its
            // starting index, and it tries the starting entry itself last. With four entries
            // starting at 3, it tries 0, 1, 2 and then 3.
            do
            {
                activeDeviceIndex++;
                if (activeDeviceIndex >= audioDevices.Length)
                {
                    activeDeviceIndex = 0;
                }
                var device = integrations.AudioManager.GetByDeviceSummary(integrations.AudioManager.OutputDevices, audioDevices[activeDeviceIndex]);
                if (device != null)
                {
                    integrations.AudioManager.SetDefaultAudioDevice(device.Id, deviceType);
                    integrations.AudioManager.MaybeUpdateAndSaveDeviceSummary(audioDevices[activeDeviceIndex], device, integrations.Communicator);
                    break;
                }
            }
            while (activeDeviceIndex != startingIndex);
        }

        public override void HandleButtonUp(string deviceId)
        {
        }
    }
}
