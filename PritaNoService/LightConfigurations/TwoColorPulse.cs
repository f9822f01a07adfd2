/*
 * Fades all three lights together between colors[1] and colors[0] and back. timer 0-359 uses
 * getColorBetween(colors[1], colors[0], timer / 360) and 360-719 uses getColorBetween(colors[0],
 * colors[1], (timer - 360) / 360), so timer 180 gives fraction 0.5 on the outward half.
 */
using PritaNo;
using PritaNoService;

namespace PritaNoService.LightConfigurations
{
    class TwoColorPulse : LightControl
    {
        public override string effectType { get; set; } = "TwoColorPulse";
        public override string displayName { get; set; } = "Two Color Pulse";
        private int timer = 0;
        public override Color[] ComputeLightColor(float knobValue, int groupIndex)
        {
            var colors = new Color[3];
            if (timer < 360)
            {
                colors[0] = getColorBetween(this.colors[1], this.colors[0], timer / 360d);
            }
            else
            {
                colors[0] = getColorBetween(this.colors[0], this.colors[1], (timer % 360d) / 360d);
            }

            colors[1] = colors[0];
            colors[2] = colors[0];

            // Steps of 10 run up to 710 and then wrap to 0, so one full pulse takes 72 calls.
            timer = (timer + 10) % 720;
            return colors;
        }
    }
}
