namespace PritaNoService.KnobConfigurations.VoiceMeeter
{
    /// <summary>
    /// Sets the gain of VoiceMeeter strip vmIndex, the knob's turn spread from minGain to maxGain
    /// dB.
    /// </summary>
    public class VoiceMeeterStripGain : KnobConfiguration
    {
        public override string effectType { get; set; } = "VM:StripGain";
        public override string displayName { get; set; } = "Strip Gain";
        public int vmIndex;
        public int minGain = -60;
        public int maxGain = 12;

        public override void HandleKnobAdjustment(float value)
        {
            integrations.VoiceMeeter?.SetStripGain(vmIndex, ClampKnobValue(value), minGain, maxGain);
        }
    }

    /// <summary>
    /// Sets the gain of VoiceMeeter bus vmIndex, the knob's turn spread from minGain to maxGain dB.
    /// </summary>
    public class VoiceMeeterBusGain : KnobConfiguration
    {
        public override string effectType { get; set; } = "VM:BusGain";
        public override string displayName { get; set; } = "Bus Gain";
        public int vmIndex;
        public int minGain = -60;
        public int maxGain = 12;

        public override void HandleKnobAdjustment(float value)
        {
            integrations.VoiceMeeter?.SetBusGain(vmIndex, ClampKnobValue(value), minGain, maxGain);
        }
    }
}
