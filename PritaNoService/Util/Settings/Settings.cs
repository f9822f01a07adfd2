/*
 * Holds the current settings object and keeps it in sync with the UI. Registered handlers return
 * it, replace it whole, or change only its brightness, and each change raises SettingsChanged.
 * ComputeKnobCurve and ScaleColor read the current values at call time, so they always use the
 * latest update.
 */
using System;
using PritaNo;
using PritaNoService.Util.Streamlabs;

namespace PritaNoService.Util.Settings
{
    public class Settings : ISettings
    {
        public SettingsConfig SettingsConfig { get; private set; }

        public ResponseCurve ResponseCurve { 
            get => SettingsConfig.responseCurve;

        }

        public float Brightness
        {
            get => SettingsConfig.brightness;
        }

        public event EventHandler SettingsChanged;

        public Settings(SettingsConfig initialSettings, UICommunicator communicator)
        {
            SettingsConfig = initialSettings;
            communicator.RegisterEndpoint("get-settings", (body) => {
                return SettingsConfig;
            });

            communicator.RegisterEndpoint("set-settings", (body) => {
                // Replaces the whole object instead of copying fields, so a caller holding the
                // previous SettingsConfig still sees the old values.
                SettingsConfig = (SettingsConfig)body;
                SettingsChanged?.Invoke(this, EventArgs.Empty);
                return new MessageBody();
            });

            communicator.RegisterListener("set-brightness", (body) => {
                var message = (BrightnessMessage)body;
                SettingsConfig.brightness = message.brightness;
                SettingsChanged?.Invoke(this, EventArgs.Empty);
                // After a brightness change the full settings are pushed back under the
                // get-settings name so the UI sees the new state.
                communicator.WriteMessage(new MessageBase("get-settings", SettingsConfig));
            });
        }

        /// <summary>
        /// For value 50, Linear gives 50, Exponential1 gives 2500/100 = 25, Exponential2 gives
        /// 125000/10000 = 12.5 and Logarithmic1 gives 100 - 2500/100 = 75; at 0 and at 100 every
        /// curve returns 0 and 100.
        /// </summary>
        public float ComputeKnobCurve(float value)
        {
            switch (SettingsConfig.responseCurve)
            {
                case ResponseCurve.Linear:
                    return value;
                case ResponseCurve.Exponential1:
                    return (value * value) / 100;
                case ResponseCurve.Exponential2:
                    return (value * value * value) / 10000;
                case ResponseCurve.Logarithmic1:
                    return 100 - ((value - 100) * (value - 100) / 100);
                default:
                    return value;
            }
        }

        public Color ScaleColor(Color color)
        {
            // Brightness 50 gives a multiplier of 0.5, so a channel of 255 becomes 127 after the
            // cast truncates toward zero.
            var multiplier = Brightness / 100f;
            return new Color((int)(color.r * multiplier), (int)(color.g * multiplier), (int)(color.b * multiplier));
        }
    }
}
