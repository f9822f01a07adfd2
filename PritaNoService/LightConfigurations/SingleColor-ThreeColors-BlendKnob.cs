/*
 * Static color effects that copy the configured colors to the three lights, ignoring knob value
 * and group.
 */
using System;

namespace PritaNoService.LightConfigurations
{
    public class SingleColor : LightControl
    {

        public override string effectType { get; set; } = "SingleColor";
        public override string displayName { get; set; } = "Single Color";

        public SingleColor()
        {
        }

        /// <summary>
        /// Needs at least one entry in colors. That entry is repeated on all three lights.
        /// </summary>
        public override PritaNo.Color[] ComputeLightColor(float knobValue, int groupIndex)
        {
            var colors = new PritaNo.Color[3];
            colors[0] = this.colors[0];
            colors[1] = colors[0];
            colors[2] = colors[0];
            return colors;
        }
    }

    public class ThreeColors : LightControl
    {

        public override string effectType { get; set; } = "ThreeColors";
        public override string displayName { get; set; } = "Three Colors";

        public ThreeColors()
        {
        }

        /// <summary>
        /// Needs at least two configured colors. The third light is black when only two are given.
        /// </summary>
        public override PritaNo.Color[] ComputeLightColor(float knobValue, int groupIndex)
        {
            var colors = new PritaNo.Color[3];
            colors[0] = this.colors[0];
            colors[1] = this.colors[1];
            colors[2] = (this.colors.Length > 2) ? this.colors[2] : new PritaNo.Color(0, 0, 0);
            return colors;
        }
    }
}
