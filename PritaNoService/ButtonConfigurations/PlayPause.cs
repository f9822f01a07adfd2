/*
 * Sends the media play/pause app command when the button is pressed; releasing the button does
 * nothing.
 */
namespace PritaNoService.ButtonConfigurations
{
    class PlayPause : ButtonConfiguration
    {
        public override string effectType { get; set; } = "PlayPause";
        public override string displayName { get; set; } = "Play/Pause";
        public override void HandleButtonDown(string deviceId)
        {
            Util.AppCommand.Send(Util.AppCommands.MediaPlayPause);
        }

        public override void HandleButtonUp(string deviceId)
        {
        }
    }
}
