/*
 * Sends the media next-track app command when the button is pressed; releasing the button does
 * nothing.
 */
namespace PritaNoService.ButtonConfigurations
{
    class SkipForward : ButtonConfiguration
    {
        public override string effectType { get; set; } = "SkipForward";
        public override string displayName { get; set; } = "Skip Forward";
        public override void HandleButtonDown(string deviceId)
        {
            Util.AppCommand.Send(Util.AppCommands.MediaNext);
        }

        public override void HandleButtonUp(string deviceId)
        {
        }
    }
}
