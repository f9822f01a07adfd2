using System;
using System.Collections.Generic;
using PritaNoPlugin;
using PritaNoPlugin.Inputs;

namespace ExamplePlugin
{
    /// <summary>
    /// The plugin: its name and, for each item, the name the settings UI shows and its type.
    /// </summary>
    public class ExamplePlugin : IPritaNoPlugin
    {
        public string Name => "Example";
        public (string, Type)[] LightEffects => new[] { ("Fill", typeof(FillLight)) };
        public (string, Type)[] KnobActions => new[] { ("Show Level", typeof(ShowLevel)) };
        public (string, Type)[] ButtonActions => new[] { ("Count Presses", typeof(CountPresses)) };
    }

    /// <summary>
    /// Lights the ring in the chosen colour: all three lights, or as many as the knob's position
    /// reaches. Public inputs are what the UI shows and the service saves.
    /// </summary>
    public class FillLight : IPritaNoLightEffect
    {
        public PritaNoColorInput Color = new PritaNoColorInput("Colour") { color = new Color(0, 0, 255) };
        public PritaNoSingleSelect Mode = new PritaNoSingleSelect("Lights", new List<string> { "All", "Knob position" }, "All");

        public event EventHandler UpdateUI;

        public Color[] ComputeLightColor(int index, float knobPosition)
        {
            var off = new Color(0, 0, 0);
            int lit = Mode.SelectedOption == "All" ? 3 : (int)Math.Round(knobPosition / 100 * 3);
            return new[] { lit > 0 ? Color.color : off, lit > 1 ? Color.color : off, lit > 2 ? Color.color : off };
        }

        public void SetPlugin(IPritaNoPlugin plugin)
        {
        }
    }

    /// <summary>
    /// Shows the knob's value, rounded as chosen, in a label.
    /// </summary>
    public class ShowLevel : IPritaNoKnobAction
    {
        public PritaNoSingleSelect Rounding = new PritaNoSingleSelect("Rounding", new List<string> { "Whole", "Tens" }, "Whole");
        public PritaNoLabel Level = new PritaNoLabel("Level: none");

        public event EventHandler UpdateUI;

        public void HandleKnobAdjustment(float value)
        {
            double shown = Rounding.SelectedOption == "Tens" ? Math.Round(value / 10) * 10 : Math.Round(value);
            Level.Name = "Level: " + shown;
            UpdateUI?.Invoke(this, EventArgs.Empty);
        }

        public void SetPlugin(IPritaNoPlugin plugin)
        {
        }
    }

    /// <summary>
    /// Counts presses in a label.
    /// </summary>
    public class CountPresses : IPritaNoButtonAction
    {
        public PritaNoLabel Count = new PritaNoLabel("Pressed 0 times");
        public int presses;

        public event EventHandler UpdateUI;

        public void HandleButtonDown()
        {
            presses++;
            Count.Name = "Pressed " + presses + " times";
            UpdateUI?.Invoke(this, EventArgs.Empty);
        }

        public void HandleButtonUp()
        {
        }

        public void SetPlugin(IPritaNoPlugin plugin)
        {
        }
    }
}
