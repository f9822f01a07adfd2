/*
 * Wraps a light effect supplied by a plugin, located by pluginName and pluginEffectName. The
 * plugin's input values are kept in effectData as JSON and synchronized both ways: saved data is
 * written into the plugin object, and the plugin's state is read back so that effectData matches
 * what the plugin accepted. Colors come from the plugin on each call and are converted to three
 * PritaNo colors.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using PritaNoPlugin;
using PritaNoPlugin.Inputs;

namespace PritaNoService.LightConfigurations
{
    class PluginLightEffect : LightControl
    {
        public override string effectType { get; set; } = "Plugin";
        public override string displayName { get; set; } = "Plugin";
        public string pluginName { get; set; }
        public string pluginEffectName { get; set; }
        private IPritaNoLightEffect pluginEffect;

        JObject _effectData = new JObject();
        /// <summary>
        /// During deserialization this setter can run before SetIntegrations, when pluginEffect is
        /// still null. In that case the data is only stored here and is pushed to the plugin later
        /// by SetIntegrations.
        /// </summary>
        public JObject effectData
        {
            get
            {
                return _effectData;
            }
            set
            {
                _effectData = value;
                WriteSavedInputsToPlugin();
            }
        }

        /// <summary>
        /// Each call instantiates a new plugin effect object and subscribes to its UpdateUI event.
        /// The base setter runs last, so the code above uses the parameter rather than the field.
        /// </summary>
        public override void SetIntegrations(Util.IIntegrations integrations)
        {

            if (pluginName != null && pluginEffectName != null)
            {

                pluginEffect = integrations.Plugins.InstantiateLightEffect(pluginName, pluginEffectName);
                if (pluginEffect != null)
                {
                    // Prefer to write the saved data, as this effect has been loaded
                    // from a file, but if that's not present, load from the plugin instead
                    if (effectData.Count > 0)
                    {
                        WriteSavedInputsToPlugin();
                    }
                    else
                    {
                        ReadInputsFromPlugin();
                    }

                    pluginEffect.UpdateUI += UpdateUI;
                }
            }
            base.SetIntegrations(integrations);
        }

        public override PritaNo.Color[] ComputeLightColor(float knobValue, int groupIndex)
        {
            if (pluginEffect != null)
            {
                // The plugin takes groupIndex first and knobValue second. The array it returns
                // needs at least three entries for the loop below.
                var pritaNoLightEffectColors = pluginEffect.ComputeLightColor(groupIndex, knobValue);
                var colors = new PritaNo.Color[3];
                for (int i = 0; i < 3; i++)
                {
                    colors[i] = new PritaNo.Color(pritaNoLightEffectColors[i].r, pritaNoLightEffectColors[i].g, pritaNoLightEffectColors[i].b);
                }

                return colors;
            }

            return GetDefaultColors();
        }

        /// <summary>
        /// When the plugin changes its own inputs, effectData is refreshed and EffectUpdated is
        /// raised so listeners can pick up the new values.
        /// </summary>
        private void UpdateUI(object sender, EventArgs e)
        {
            ReadInputsFromPlugin();
            OnEffectUpdated();
        }

        private void ReadInputsFromPlugin()
        {
            if (pluginEffect != null)
            {
                // This replaces effectData without going through the setter, so it does not write
                // back to the plugin.
                _effectData = JObject.FromObject(pluginEffect);
            }
        }

        private void WriteSavedInputsToPlugin()
        {
            if (pluginEffect != null)
            {
                JsonSerializerSettings settings = new JsonSerializerSettings
                {
                    Converters = new List<JsonConverter>() { new PritaNoSingleSelectConverter(), new PritaNoColorInputConverter() }
                };
                // effectData is serialized and then populated onto the plugin object, using the
                // select and color input converters to rebuild those input types. Reading back
                // afterwards makes effectData reflect the plugin's resulting state.
                JsonConvert.PopulateObject(JsonConvert.SerializeObject(effectData), pluginEffect, settings);
                ReadInputsFromPlugin();
            }
        }
    }
}
