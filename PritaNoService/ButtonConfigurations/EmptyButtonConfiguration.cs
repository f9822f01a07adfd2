/*
 * Represents a button with no action: the "None" tag deserializes to this class, and both press
 * and release do nothing.
 */
namespace PritaNoService.ButtonConfigurations
{
    public class EmptyButtonConfiguration : ButtonConfiguration
    {
        public override string effectType { get; set; } = "None";
        public override string displayName { get; set; } = "None";
        public override void HandleButtonDown(string deviceId)
        {
        }

        public override void HandleButtonUp(string deviceId)
        {
        }
    }
}
