/*
 * Animated rainbow effects that ignore the knob value. Each instance keeps one timer that advances
 * on every call, whatever the groupIndex, so groups drawn in sequence within one frame see
 * different timer values.
 */
namespace PritaNoService.LightConfigurations
{
    class RainbowCycle : LightControl
    {
        public override string effectType { get; set; } = "RainbowCycle";
        public override string displayName { get; set; } = "Rainbow Wheel";
        public bool invertDirection = false;
        private int timer = 0;

        /// <summary>
        /// Colors are taken before the timer moves, so the first call uses timer 0. Lights are 27°
        /// apart and groups are offset by 72°. Worked case: timer 0 and group 1 give hues 72, 99
        /// and 126. The timer steps 10° per call, backwards when inverted, and is kept in the range
        /// 0 to 359.
        /// </summary>
        public override PritaNo.Color[] ComputeLightColor(float knobValue, int groupIndex)
        {
            var colors = new PritaNo.Color[] { getColorForHue(timer + groupIndex * 72), getColorForHue(timer + groupIndex * 72 + 27), getColorForHue(timer + groupIndex * 72 + 54) };
            if (invertDirection)
            {
                timer -= 10;
            }
            else
            {
                timer += 10;
            }
            if (timer < 0)
            {
                timer += 360;
            }
            if (timer >= 360)
            {
                timer -= 360;
            }
            return colors;
        }
    }

    class RainbowPulse : LightControl
    {
        public override string effectType { get; set; } = "RainbowPulse";
        public override string displayName { get; set; } = "Rainbow Pulse";

        private int timer = 0;

        public override PritaNo.Color[] ComputeLightColor(float knobValue, int groupIndex)
        {
            var bar = new PritaNo.Color[3];
            // The hue moves one degree every three calls; each light steps up from the behind hue
            // to the front hue, one degree ahead, one light per call, so a full hue turn takes
            // 1080 calls.
            var behindColor = getColorForHue(timer / 3);
            // Worked case: timer 4 gives a behind hue of 1 and a front hue of 2. Because 4 % 3 is
            // 1, only the last light shows the front hue.
            var frontColor = getColorForHue((timer + 3) / 3);
            if ((timer % 3) == 0)
            {
                bar[0] = behindColor;
                bar[1] = behindColor;
                bar[2] = behindColor;
            }
            else if ((timer % 3) == 1)
            {
                bar[0] = behindColor;
                bar[1] = behindColor;
                bar[2] = frontColor;
            }
            else
            {
                bar[0] = behindColor;
                bar[1] = frontColor;
                bar[2] = frontColor;
            }
            timer = (timer + 1) % 1080;
            return bar;
        }
    }

    class RainbowWave : LightControl
    {
        public override string effectType { get; set; } = "RainbowWave";
        public override string displayName { get; set; } = "Rainbow Wave";
        public bool invertDirection = false;
        private int timer = 0;

        /// <summary>
        /// All three lights share one hue, and groups are offset by 20° each. The timer moves 10°
        /// per call and wraps into the range 0 to 359, as in RainbowCycle.
        /// </summary>
        public override PritaNo.Color[] ComputeLightColor(float knobValue, int groupIndex)
        {
            var colors = new PritaNo.Color[] { getColorForHue(timer + (groupIndex * 20)), getColorForHue(timer + (groupIndex * 20)), getColorForHue(timer + (groupIndex * 20)) };
            if (invertDirection)
            {
                timer -= 10;
            }
            else
            {
                timer += 10;
            }
            if (timer < 0)
            {
                timer += 360;
            }
            if (timer >= 360)
            {
                timer -= 360;
            }
            return colors;
        }
    }
}
