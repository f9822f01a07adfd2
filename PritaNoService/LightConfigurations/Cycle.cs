/*
 * Rotates colors[0..2] across the three lights, shifting by one position each time timer crosses a
 * multiple of 10. timer steps 3 per call and wraps at 30, so it sits in 0-9 for four calls (0, 3,
 * 6, 9) and in 10-19 and 20-29 for three calls each.
 */
using PritaNo;

namespace PritaNoService.LightConfigurations
{
    class Cycle : LightControl
    {
        public override string effectType { get; set; } = "Cycle";
        public override string displayName { get; set; } = "Wheel";
        private int timer = 0;

        public override Color[] ComputeLightColor(float knobValue, int groupIndex)
        {
            var colors = new Color[3];
            int section = timer % 30;
            // Light n shows colors[(n + section / 10) % 3]; section 15 gives colors[1], colors[2],
            // colors[0].
            colors[0] = section < 10 ? this.colors[0] : section < 20 ? this.colors[1] : this.colors[2];
            colors[1] = section < 10 ? this.colors[1] : section < 20 ? this.colors[2] : this.colors[0];
            colors[2] = section < 10 ? this.colors[2] : section < 20 ? this.colors[0] : this.colors[1];

            timer = (timer + 3) % 30;
            return colors;
        }
    }
}
