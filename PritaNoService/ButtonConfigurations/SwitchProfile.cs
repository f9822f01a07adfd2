using PritaNoService.Util;

namespace PritaNoService.ButtonConfigurations
{
    /// <summary>
    /// Switches the box whose button was pressed to another profile, through the same
    /// "switch-profile" message the UI sends.
    /// </summary>
    public class SwitchProfile : ButtonConfiguration
    {
        public override string effectType { get; set; } = "SwitchProfile";
        public override string displayName { get; set; } = "Switch Profile";
        public string profile;

        public override void HandleButtonDown(string deviceId)
        {
            if (profile != null)
            {
                integrations.Communicator.WriteMessageInternal(new MessageBase("switch-profile", new SwitchProfileMessage(profile, deviceId)));
            }
        }

        public override void HandleButtonUp(string deviceId)
        {
        }
    }
}
