/*
 * Toggles mute on every default output device for the communications, console and multimedia
 * roles, counting each device once.
 */
using System;
using System.Collections.Generic;
using PritaNoService.Util.VolumeUtils;

namespace PritaNoService.ButtonConfigurations
{
    public class MuteSpeakers : ButtonConfiguration
    {
        public override string effectType { get; set; } = "MuteSpeakers";
        public override string displayName { get; set; } = "Mute Speakers";
        public override void HandleButtonDown(string deviceId)
        {
            DefaultDevices defaultOutputDevices = integrations.AudioManager.DefaultOutputDevices;

            List<IAudioDevice> defaultDevices = new List<IAudioDevice>();
            if (defaultOutputDevices.communications != null)
            {
                defaultDevices.Add(defaultOutputDevices.communications);
            }
            // Without these Contains checks, a speaker that is default for two roles would be
            // flipped twice and end up back where it started.
            if (defaultOutputDevices.console != null && !defaultDevices.Contains(defaultOutputDevices.console))
            {
                defaultDevices.Add(defaultOutputDevices.console);
            }
            if (defaultOutputDevices.multimedia != null && !defaultDevices.Contains(defaultOutputDevices.multimedia))
            {
                defaultDevices.Add(defaultOutputDevices.multimedia);
            }

            foreach (IAudioDevice device in defaultDevices)
            {
                // The mute state is inverted per device rather than set to one shared value, so a
                // mix of muted and unmuted speakers stays mixed.
                device.IsMuted = !device.IsMuted;
            }
        }

        public override void HandleButtonUp(string deviceId)
        {
        }
    }
}
