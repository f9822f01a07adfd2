/*
 * Light effects that pick a state index from audio status or a set of colors from the knob
 * position. DeviceMute, ProgramMute and SelectedDevice query integrations.AudioManager on each
 * call and hand the chosen index to ComputeComposedColor. PositionBlend, PositionFill and
 * TwoColorKnob treat knobValue as 0 to 100 and blend the entries of colors across three lights.
 * ProgramMute keeps the program it last matched between calls, so its result depends on earlier
 * calls.
 */
using System;
using System.Linq;

namespace PritaNoService.LightConfigurations
{
    public class DeviceMute : ComposedLightControl
    {
        /// <summary>
        /// Serialized by name through StringEnumConverter, so saved JSON holds "Input" or "Output".
        /// Renaming a member breaks loading of existing configurations.
        /// </summary>
        public enum DeviceDirection
        {
            Input,
            Output
        }

        public override string effectType { get; set; } = "DeviceMute";
        public override string displayName { get; set; } = "Device Mute";
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public DeviceDirection deviceType;
        public Util.AudioDeviceSummary audioDevice;

        public DeviceMute()
        {
        }

        /// <summary>
        /// State 0 means the device is muted. State 1 covers unmuted and also the case where no
        /// matching device is found. With no configured device or no deviceId, the lights are off.
        /// </summary>
        public override PritaNo.Color[] ComputeLightColor(float knobValue, int groupIndex)
        {
            if (audioDevice == null || audioDevice.deviceId == null) return GetDefaultColors();

            Util.VolumeUtils.IAudioDevice device = null;

            if (deviceType == DeviceDirection.Input)
            {

                // Special case for the Default "virtual" Audio Device
                if (audioDevice.deviceId.Equals("Default"))
                {
                    device = integrations.AudioManager.DefaultInputDevices.multimedia;
                } else
                {
                    device = integrations.AudioManager.GetByDeviceSummary(integrations.AudioManager.InputDevices, audioDevice);

                    if (device != null)
                    {
                        // Only devices found through a stored summary are passed back to refresh
                        // the saved summary. The Communicator is handed along for that save.
                        integrations.AudioManager.MaybeUpdateAndSaveDeviceSummary(audioDevice, device, integrations.Communicator);
                    }
                }
            }
            else
            {
                if (audioDevice.deviceId.Equals("Default"))
                {
                    device = integrations.AudioManager.DefaultOutputDevices.multimedia;
                } else
                {
                    device = integrations.AudioManager.GetByDeviceSummary(integrations.AudioManager.OutputDevices, audioDevice);

                    if (device != null)
                    {
                        integrations.AudioManager.MaybeUpdateAndSaveDeviceSummary(audioDevice, device, integrations.Communicator);
                    }
                }
            }

            // A null device, such as an unplugged one, is shown as unmuted rather than as off.
            if (device != null && device.IsMuted)
            {
                return ComputeComposedColor(0, knobValue, groupIndex);
            }
            else
            {
                return ComputeComposedColor(1, knobValue, groupIndex);
            }
        }
    }

    public class ProgramMute : ComposedLightControl
    {

        public override string effectType { get; set; } = "ProgramMute";
        public override string displayName { get; set; } = "Program Mute";
        public Util.ProgramEntry[] programs;
        /// <summary>
        /// Caches the program entry that matched last, so that later calls do not rescan the whole
        /// programs list. It is cleared once that program no longer has a matching session.
        /// </summary>
        private Util.ProgramEntry currentProgram;

        public ProgramMute()
        {
        }

        /// <summary>
        /// The state index is 0 for a muted session, 1 for an unmuted one, and 2 when no listed
        /// program has a session. Worked case: programs is [A, B], A has no session and B does, so
        /// B is cached. If A starts later, B stays selected until B's sessions disappear, because
        /// the list is only rescanned when the cache is empty.
        /// </summary>
        public override PritaNo.Color[] ComputeLightColor(float knobValue, int groupIndex)
        {

            // If our existing application has closed, forget about it to reduce overhead for the
            // rest of the loop cycles.
            if (currentProgram != null && !ProgramRunning(currentProgram))
            {
                currentProgram = null;
            }

            if (currentProgram == null)
            {
                currentProgram = FindFirstRunningProgram();
            };

            if (currentProgram != null)
            {
                // Found a program to watch - iterate over audio sessions; if there's a match, we're
                // on and finished. A program may have more than one audio session b/c it crashed,
                // or because it's visible to multiple users. If there are multiple audio sessions
                // we'd rather default to unmuted.

                foreach (Util.VolumeUtils.IAudioSession session in integrations.AudioManager.AudioSessions)
                {
                    var path = session.FilePath;
                    var name = session.Name;
                    // A session matches on install path or on exact display name; an entry
                    // without an installLocation is matched by its display name alone.
                    if ((!string.IsNullOrEmpty(currentProgram.installLocation) && path.Contains(currentProgram.installLocation)) || name.Equals(currentProgram.displayName))
                    {

                        if (session.IsMuted)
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

            // This is reached when no program is running, and also when the cached program's
            // session disappeared between the checks above and this loop.
            return ComputeComposedColor(2, knobValue, groupIndex);

        }

        /// <summary>
        /// A program counts as running when any audio session matches it, not when its process
        /// exists. A program that is open but has no audio session counts as not running.
        /// </summary>
        private bool ProgramRunning(Util.ProgramEntry program)
        {
            foreach (Util.VolumeUtils.IAudioSession session in integrations.AudioManager.AudioSessions)
            {
                var path = session.FilePath;
                var name = session.Name;
                if ((!string.IsNullOrEmpty(program.installLocation) && path.Contains(program.installLocation)) || name.Equals(program.displayName))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns null when programs is empty or null.
        /// </summary>
        private Util.ProgramEntry FindFirstRunningProgram()
        {
            foreach (Util.ProgramEntry program in programs ?? new Util.ProgramEntry[0])
            {
                if (ProgramRunning(program))
                {
                    return program;
                }
            }

            return null;
        }
    }

    public class SelectedDevice : ComposedLightControl
    {
        public enum DeviceDirection
        {
            Input,
            Output
        }

        public override string effectType { get; set; } = "SelectedDevice";
        public override string displayName { get; set; } = "Selected Device";
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public DeviceDirection deviceType;
        public Util.AudioDeviceSummary[] audioDevices;

        public SelectedDevice()
        {
        }

        /// <summary>
        /// The state index is the position, in audioDevices, of the device that is currently the
        /// default multimedia device. Worked case: audioDevices is [headphones, speakers] and
        /// speakers is the default output, so state 1 is used. When none of the entries is the
        /// default, the lights are off.
        /// </summary>
        public override PritaNo.Color[] ComputeLightColor(float knobValue, int groupIndex)
        {
            if (audioDevices == null || options == null) return GetDefaultColors();

            if (deviceType == DeviceDirection.Input)
            {
                for (int i = 0; i < audioDevices.Length; i++)
                {
                    // audioDevice may be null if the chase index is out of bounds for this chase -- 
                    // this lets us automatically pad out to the length of other chases, so they
                    // can be driven by the same clock.
                    if (audioDevices[i] == null) continue;
                    var device = integrations.AudioManager.GetByDeviceSummary(integrations.AudioManager.InputDevices, audioDevices[i]);
                    // The devices are compared by reference, so GetByDeviceSummary has to return
                    // the same object that AudioManager exposes as the default.
                    if (device != null && device == integrations.AudioManager.DefaultInputDevices.multimedia)
                    {
                        // The summary is refreshed only for the entry that matched. Entries that
                        // are checked but not selected are left as stored.
                        integrations.AudioManager.MaybeUpdateAndSaveDeviceSummary(audioDevices[i], device, integrations.Communicator);
                        return ComputeComposedColor(i, knobValue, groupIndex);
                    }
                }
            }
            else
            {
                for (int i = 0; i < audioDevices.Length; i++)
                {
                    // audioDevices may be null if the chase index is out of bounds for this chase -- 
                    // this lets us automatically pad out to the length of other chases, so they
                    // can be driven by the same clock.
                    if (audioDevices[i] == null) continue;
                    var device = integrations.AudioManager.GetByDeviceSummary(integrations.AudioManager.OutputDevices, audioDevices[i]);
                    if (device != null && device == integrations.AudioManager.DefaultOutputDevices.multimedia)
                    {
                        integrations.AudioManager.MaybeUpdateAndSaveDeviceSummary(audioDevices[i], device, integrations.Communicator);
                        return ComputeComposedColor(i, knobValue, groupIndex);
                    }
                }
            }

            return GetDefaultColors();
        }
    }

    public class PositionBlend : LightControl
    {

        public override string effectType { get; set; } = "PositionBlend";
        public override string displayName { get; set; } = "Position Blend";

        /// <summary>
        /// Fills three lights from colors[1] toward colors[0] as the knob rises, each light
        /// covering about a third of the range. Worked case: at 50, light 0 is colors[0], light 1
        /// is blended (50-33)/33 ≈ 0.52 of the way to colors[0], and light 2 is still colors[1]. At
        /// 100 all three lights reach colors[0]. Needs at least two entries in colors.
        /// </summary>
        public override PritaNo.Color[] ComputeLightColor(float knobValue, int groupIndex)
        {
            PritaNo.Color[] bar = new PritaNo.Color[3];
            float percent = knobValue;
            bar[0] = (percent < 33) ? getColorBetween(colors[1], colors[0], percent / 33) : colors[0];
            bar[1] = (percent < 33) ? colors[1] : (percent < 66) ? getColorBetween(colors[1], colors[0], (percent - 33) / 33) : colors[0];
            // The last segment is divided by 34 so that 100 maps exactly to a factor of 1.
            bar[2] = (percent > 66) ? getColorBetween(colors[1], colors[0], (percent - 66) / 34) : colors[1];
            return bar;
        }
    }

    public class PositionFill : LightControl
    {

        public override string effectType { get; set; } = "PositionFill";
        public override string displayName { get; set; } = "Position Fill";

        /// <summary>
        /// Uses the same thirds as PositionBlend, but starts from black and needs only colors[0].
        /// Worked case: at 0 all lights are black, at 33 light 0 is fully lit and light 1 starts
        /// fading in.
        /// </summary>
        public override PritaNo.Color[] ComputeLightColor(float knobValue, int groupIndex)
        {
            var color = new PritaNo.Color(0, 0, 0);
            PritaNo.Color[] bar = new PritaNo.Color[3];
            float percent = knobValue;
            bar[0] = (percent < 33) ? getColorBetween(color, colors[0], percent / 33) : colors[0];
            bar[1] = (percent < 33) ? color : (percent < 66) ? getColorBetween(color, colors[0], (percent - 33) / 33) : colors[0];
            bar[2] = (percent > 66) ? getColorBetween(color, colors[0], (percent - 66) / 34) : color;
            return bar;
        }
    }

    public class TwoColorKnob : LightControl
    {

        public override string effectType { get; set; } = "TwoColorKnob";
        public override string displayName { get; set; } = "Color Blend";

        /// <summary>
        /// Blends all three lights as one color, from colors[0] at 0 to colors[1] at 100. Worked
        /// case: with red channels 0 and 200 and a knob value of 25, the red channel is 50. The int
        /// casts truncate fractions.
        /// </summary>
        public override PritaNo.Color[] ComputeLightColor(float knobValue, int groupIndex)
        {
            PritaNo.Color[] toReturn = new PritaNo.Color[3];
            var percent = knobValue / 100f;
            var bar_r = (int)((colors[1].r - colors[0].r) * percent + colors[0].r);
            var bar_g = (int)((colors[1].g - colors[0].g) * percent + colors[0].g);
            var bar_b = (int)((colors[1].b - colors[0].b) * percent + colors[0].b);

            toReturn[0] = new PritaNo.Color(bar_r, bar_g, bar_b);
            toReturn[1] = toReturn[0];
            toReturn[2] = toReturn[0];

            return toReturn;
        }
    }
}
