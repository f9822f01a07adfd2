/*
 * Base for effects built from child effects held in options. SetIntegrations hands the same
 * integrations down to every child, and ComputeComposedColor returns the output of the child at a
 * given index, or this control's own colors[index] on all three lights when options is null or has
 * no such index.
 */
using ColorMine.ColorSpaces;
using PritaNo;
using PritaNoService;
using PritaNoService.Util;

namespace PritaNoService.LightConfigurations
{
    public abstract class ComposedLightControl : LightControl
    {
        public LightControl[] options;

        public override void SetIntegrations(IIntegrations integrations)
        {
            this.integrations = integrations;
            if (options != null)
            {
                for (var i = 0; i < options.Length; i++)
                {
                    options[i].SetIntegrations(integrations);
                }
            }
        }

        /// <summary>
        /// All children are computed on each call, not just the chosen one, so every child's
        /// internal timer keeps advancing while another child is shown.
        /// </summary>
        protected PritaNo.Color[] ComputeComposedColor(int index, float knobValue, int groupIndex)
        {
            if (options != null && (options.Length > index))
            {
                var colors = new Color[options.Length][];
                for (int i = 0; i < options.Length; i++)
                {
                    colors[i] = options[i].ComputeLightColor(knobValue, groupIndex);
                }

                return colors[index];
            } else
            {
                var color = this.colors[index];
                return new[] { color, color, color };
            }
        }
    }
}
