/*
 * Sets the gain of a named OBS source from a knob. The clamped knob value is divided by 100 before
 * it is sent, so a clamped value of 50 becomes 0.5.
 */
namespace PritaNoService.KnobConfigurations.OBSStudio
    {
        class OBSStudioSourceGain : KnobConfiguration
        {
            public override string effectType { get; set; } = "OBS:SourceGain";

            public override string displayName { get; set; } = "Source Gain";

            private string _source;
            public string source
            {
                get
                {
                    return _source;
                }
                set
                {
                    _source = value;
                }
            }
            public override void HandleKnobAdjustment(float value)
            {
                if (source != null)
                {
                    // Nothing is sent when no source name is set or when no OBS integration is
                    // available; the null-conditional call skips it.
                    integrations.OBSStudio?.SetSourceGain(source, ClampKnobValue(value) / 100f);
                }
            }
        }
    }
