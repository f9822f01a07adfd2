/*
 * Alternates all three lights between colors[0] and colors[1], switching on the first call that
 * comes more than period milliseconds after the last switch. Time is checked only when called:
 * with period 500 and a call every 100 ms from creation, the first flip lands on the sixth call.
 */
using System;
using PritaNo;

namespace PritaNoService.LightConfigurations
{
    class Blink : LightControl
    {
        public override string effectType { get; set; } = "Blink";
        public override string displayName { get; set; } = "Blink";
        private long flipTime = DateTimeOffset.Now.ToUnixTimeMilliseconds();
        public int period { get; set; }
        private int colorIndex = 0;

        public override Color[] ComputeLightColor(float knobValue, int groupIndex)
        {
            var now = DateTimeOffset.Now.ToUnixTimeMilliseconds();
            if ((now - flipTime) > period)
            {
                colorIndex = colorIndex == 0 ? 1 : 0;
                flipTime = now;
            }
            return new[] { colors[colorIndex], colors[colorIndex], colors[colorIndex] };
        }
    }
}
