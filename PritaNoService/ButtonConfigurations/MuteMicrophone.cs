/*
 * Toggles mute on the system's default input devices for the communications, console and
 * multimedia roles.
 */
using System;
using System.Collections.Generic;
using PritaNoService.Util.VolumeUtils;

namespace PritaNoService.ButtonConfigurations
{
    public class MuteMicrophone : ButtonConfiguration
    {
        public override string effectType { get; set; } = "MuteMicrophone";
        public override string displayName { get; set; } = "Mute Microphone";
        public override void HandleButtonDown(string deviceId)
        {
            DefaultDevices defaultInputDevices = integrations.AudioManager.DefaultInputDevices;

            List<IAudioDevice> defaultDevices = new List<IAudioDevice>();
            if (defaultInputDevices.communications != null)
            {
                defaultDevices.Add(defaultInputDevices.communications);
            }
            // The Contains checks stop a device that is the default for more than one role from
            // being toggled twice, which would leave it as it was.
            if (defaultInputDevices.console != null && !defaultDevices.Contains(defaultInputDevices.console))
            {
                defaultDevices.Add(defaultInputDevices.console);
            }
            if (defaultInputDevices.multimedia != null && !defaultDevices.Contains(defaultInputDevices.multimedia))
            {
                defaultDevices.Add(defaultInputDevices.multimedia);
            }

            foreach (IAudioDevice device in defaultDevices)
            {
                // Each device flips from its own current state, so devices that start with
                // different mute states keep different states.
                device.IsMuted = !device.IsMuted;
            }
        }

        public override void HandleButtonUp(string deviceId)
        {
        }
    }
}
