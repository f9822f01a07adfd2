/*
 * Sets the volume of every audio session that belongs to the processes the window tracker
 * currently reports, using the knob value scaled into the optional volume range. The tracker is
 * created with the configuration and supplies the process ids on each adjustment.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Management;
using PritaNoService.Util;
using PritaNoService.Util.VolumeUtils;
using VolumeUtils = PritaNoService.Util.VolumeUtils;
using JsonSubTypes;
using Color = PritaNo.Color;

namespace PritaNoService.KnobConfigurations
{
    class ActiveWindow : KnobConfiguration
    {
        public override string effectType { get; set; } = "ActiveWindow";
        public override string displayName { get; set; } = "Active Window";
        ActiveWindowTracker tracker = new ActiveWindowTracker();

        public Util.VolumeRange volumeRange { get; set; }

        public override void HandleKnobAdjustment(float value)
        {
            // A process can own several sessions, so each tracked id is compared against the whole
            // session list. A volumeRange of null passes null for both bounds into
            // CalculateVolumeWithinRange.
            foreach (var processId in tracker.processIds)
            {
                foreach (var session in integrations.AudioManager.AudioSessions)
                {
                    if (session.ProcessId == processId)
                    {
                        session.Volume = VolumeUtils.AudioManager.CalculateVolumeWithinRange(value, volumeRange?.minVolume, volumeRange?.maxVolume);
                    }
                }
            }
        }
    }
}
