// Stand-in for the InputSimulator package (not served by the registry): no keyboard is driven
// here; each key the service would press or release is printed on stderr.
using System;
using WindowsInput.Native;

namespace WindowsInput.Native
{
    /// <summary>
    /// Windows virtual-key codes; the service casts stored ints to it, so no names are needed.
    /// </summary>
    public enum VirtualKeyCode
    {
    }
}

namespace WindowsInput
{
    public class KeyboardSimulator
    {
        public KeyboardSimulator KeyDown(VirtualKeyCode keyCode)
        {
            Console.Error.WriteLine("[input] key down " + (int)keyCode);
            return this;
        }

        public KeyboardSimulator KeyUp(VirtualKeyCode keyCode)
        {
            Console.Error.WriteLine("[input] key up " + (int)keyCode);
            return this;
        }
    }

    public class InputSimulator
    {
        public KeyboardSimulator Keyboard { get; } = new KeyboardSimulator();
    }
}
