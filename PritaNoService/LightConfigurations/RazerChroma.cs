/*
 * Passes through the per-group knob colors supplied by the Razer integration, and turns the lights
 * off when that integration is absent.
 */
using System;

namespace PritaNoService.LightConfigurations
{
    public class RazerChroma : LightControl
    {
        public override string effectType { get; set; } = "RazerChroma";
        public override string displayName { get; set; } = "Razer Chroma";
        long lastUpdate = (DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond);

        public RazerChroma()
        {
        }

        public override PritaNo.Color[] ComputeLightColor(float knobValue, int groupIndex)
        {
            if (integrations.Razer != null)
            {
                PritaNo.Color[] toReturn = integrations.Razer.GetKnobColors(groupIndex);
                long now = (DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond);
                lastUpdate = now;
                return toReturn;
            }

            return GetDefaultColors();
        }
    }
}
