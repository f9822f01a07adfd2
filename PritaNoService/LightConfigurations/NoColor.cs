/*
 * Turns all three lights off whatever the knob value, group or configured colors.
 */
namespace PritaNoService.LightConfigurations
{
    public class NoColor : LightControl
    {
        public override string effectType { get; set; } = "None";
        public override string displayName { get; set; } = "Off";

        public NoColor()
        {
        }

        public override PritaNo.Color[] ComputeLightColor(float knobValue, int groupIndex)
        {
            PritaNo.Color[] colors = new PritaNo.Color[3];
            colors[0] = new PritaNo.Color(0, 0, 0);
            colors[1] = colors[0];
            colors[2] = colors[0];
            return colors;
        }
    }
}
