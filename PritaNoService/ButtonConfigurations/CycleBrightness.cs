/*
 * Steps through a configured list of brightness levels, one level per press, and sends the chosen
 * level as a "set-brightness" message through the communicator.
 */
using PritaNoService.Util;

namespace PritaNoService.ButtonConfigurations
{
    class CycleBrightness : ButtonConfiguration
    {
        public override string effectType { get; set; } = "CycleBrightness";
        public override string displayName { get; set; } = "Cycle Brightness";

        private int _brightnessIndex;
        public int brightnessIndex { get
            {
                return _brightnessIndex;
            } 
            set
            {
                _brightnessIndex = value;
            }
        }

        private float[] _brightnesses = new float[0];
        public float[] brightnesses
        {
            get
            {
                return _brightnesses;
            }
            set
            {
                _brightnesses = value;
            }
        }
        public override void HandleButtonDown(string deviceId)
        {
            // The index moves forward before it is used. Starting from the default of 0, the first
            // press sends brightnesses[1]. With three levels, the presses send indexes 1, 2, 0, 1
            // and so on.
            brightnessIndex += 1;
            if (brightnessIndex >= brightnesses.Length)
            {
                brightnessIndex = 0;
            } 

            // With an empty list the index is reset to 0 and no message is sent.
            if (brightnesses.Length > 0)
            {
                integrations.Communicator.WriteMessageInternal(new MessageBase("set-brightness", new BrightnessMessage(brightnesses[brightnessIndex])));
            }
        }

        public override void HandleButtonUp(string deviceId)
        {
        }
    }
}
