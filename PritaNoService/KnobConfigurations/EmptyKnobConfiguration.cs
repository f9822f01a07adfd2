namespace PritaNoService.KnobConfigurations
{
    /// <summary>
    /// Registered under "None" so an unassigned knob deserializes to a handler that does nothing.
    /// </summary>
    public class EmptyKnobConfiguration : KnobConfiguration
    {
        public override string effectType { get; set; } = "None";
        public override string displayName { get; set; } = "None";

        public override void HandleKnobAdjustment(float value)
        {
        }
    }
}
