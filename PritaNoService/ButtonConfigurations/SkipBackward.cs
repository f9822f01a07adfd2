/*
 * Sends the media previous-track app command when the button is pressed; releasing the button does
 * nothing.
 */
namespace PritaNoService.ButtonConfigurations
{
    class SkipBackward : ButtonConfiguration
    {
        public override string effectType { get; set; } = "SkipBackward";
        public override string displayName { get; set; } = "Skip Backward";
        public override void HandleButtonDown(string deviceId)
        {
            Util.AppCommand.Send(Util.AppCommands.MediaPrevious);
        }

        public override void HandleButtonUp(string deviceId)
        {
        }
    }
}
