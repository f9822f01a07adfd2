using System;

namespace PritaNo
{
    /// <summary>
    /// A knob of a connected box moved; KnobValue runs from 0 to 100.
    /// </summary>
    public class KnobTurnedArgs : EventArgs
    {
        public string DeviceId { get; }
        public int KnobIndex { get; }
        public float KnobValue { get; }

        public KnobTurnedArgs(string deviceId, int knobIndex, float knobValue)
        {
            DeviceId = deviceId;
            KnobIndex = knobIndex;
            KnobValue = knobValue;
        }
    }

    /// <summary>
    /// A button of a connected box went down or came up.
    /// </summary>
    public class ButtonPressedArgs : EventArgs
    {
        public string DeviceId { get; }
        public int ButtonIndex { get; }

        public ButtonPressedArgs(string deviceId, int buttonIndex)
        {
            DeviceId = deviceId;
            ButtonIndex = buttonIndex;
        }
    }
}
