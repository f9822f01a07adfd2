/*
 * Replays a saved series of key presses and releases through the input simulator when the button
 * goes down. Each MacroAction holds a virtual key code stored as an int, a printable name, and
 * whether the step presses or releases the key.
 */
using System;
using WindowsInput;
using System.Threading.Tasks;
using static PritaNoService.Util.AppCommand;

namespace PritaNoService.ButtonConfigurations
{
    // Because JSON.NET can't easily serialize VirtualKeyCode as is, we track the printable name for clarity, we track the keycode as an int.
    public class MacroAction
    {
        /// <summary>
        /// This value is cast to WindowsInput's VirtualKeyCode when the macro is replayed.
        /// </summary>
        public int keyCode = 0;
        public string printableName;
        /// <summary>
        /// True replays a key down and false a key up. A key pressed without a later release step
        /// stays held.
        /// </summary>
        public bool down = false;
    }

    class Macro : ButtonConfiguration
    {
        public override string effectType { get; set; } = "Macro";
        public override string displayName { get; set; } = "Macro";

    
        private MacroAction[] _macro;
        public MacroAction[] macro
        {
            get
            {
                return _macro;
            }
            set
            {
                _macro = value;
            }
        }

        private InputSimulator simulator = new InputSimulator();

        public Macro()
        {
        }

        public override void HandleButtonDown(string deviceId)
        {
            if (macro != null)
            {
                // The steps run on a background task so the handler returns at once. A second
                // press can start another replay while the first is still running.
                Task.Run(async () =>
                {
                    for (int i = 0; i < macro.Length; i++)
                    {
                        if (macro[i].down)
                        {
                            simulator.Keyboard.KeyDown((WindowsInput.Native.VirtualKeyCode)macro[i].keyCode);
                        }
                        else
                        {
                            simulator.Keyboard.KeyUp((WindowsInput.Native.VirtualKeyCode)macro[i].keyCode);
                        }
                        // Each step waits 50 ms before the next one, so a four-step macro takes
                        // about 200 ms.
                        await Task.Delay(50);
                    }
                });
            }
        }

        public override void HandleButtonUp(string deviceId)
        {
        }
    }
}
