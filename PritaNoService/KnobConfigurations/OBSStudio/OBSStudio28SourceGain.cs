/*
 * Knob effect that sends an OBS Studio 28 source's gain as a fraction of one: a knob at 75 sends
 * 0.75, and values outside 0 to 100 are clamped first.
 */
namespace PritaNoService.KnobConfigurations.OBSStudio
{
    /// <summary>
    /// The twin of OBSStudioSourceGain for OBS Studio 28 and later.
    /// </summary>
    class OBSStudio28SourceGain : KnobConfiguration
    {
        public override string effectType { get; set; } = "OBS28:SourceGain";
        public override string displayName { get; set; } = "Source Gain";
        public string source;

        public override void HandleKnobAdjustment(float value)
        {
            // Turns do nothing while no source is chosen or while the OBS 28 integration is null.
            if (source != null)
            {
                integrations.OBSStudio28?.SetSourceGain(source, ClampKnobValue(value) / 100f);
            }
        }
    }
}
