/*
 * Effect data moves between the saved profile and a plugin's action object. SetIntegrations
 * creates the action from pluginName and pluginEffectName. It then pushes saved effectData into
 * the action, or seeds effectData from the action's defaults. The plugin's UpdateUI event reads
 * the inputs back and raises EffectUpdated so the change is saved. A setter call that comes before
 * SetIntegrations finds no action and only stores the data; SetIntegrations applies it later.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PritaNoPlugin;
using PritaNoPlugin.Inputs;
using PritaNoService.Util;

namespace PritaNoService.KnobConfigurations
{
    /// <summary>
    /// Forwards knob turns to an action loaded from a plugin and keeps its inputs in effectData for
    /// saving, as PluginButtonAction does for buttons.
    /// </summary>
    class PluginKnobAction : KnobConfiguration
    {
        public override string effectType { get; set; } = "Plugin";
        public override string displayName { get; set; } = "Plugin";

        private IPritaNoKnobAction pluginAction;

        public string pluginName { get; set; }
        public string pluginEffectName { get; set; }

        private JObject _effectData = new JObject();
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

        public override void SetIntegrations(IIntegrations integrations)
        {
            base.SetIntegrations(integrations);
            if (pluginName != null && pluginEffectName != null)
            {
                // Both names must be set, and the action stays null if the plugin cannot supply
                // it, which makes every later call a no-op.
                pluginAction = integrations.Plugins.InstantiateKnobAction(pluginName, pluginEffectName);
                if (pluginAction != null)
                {
                    // Saved data wins over the plugin's defaults.
                    if (effectData.Count > 0)
                    {
                        WriteSavedInputsToPlugin();
                    }
                    else
                    {
                        ReadInputsFromPlugin();
                    }
                    pluginAction.UpdateUI += UpdateUI;
                }
            }
        }

        public override void HandleKnobAdjustment(float value)
        {
            pluginAction?.HandleKnobAdjustment(value);
        }

        private void UpdateUI(object sender, EventArgs e)
        {
            ReadInputsFromPlugin();
            OnEffectUpdated();
        }

        private void ReadInputsFromPlugin()
        {
            if (pluginAction != null)
            {
                // effectData becomes a serialization of the whole action object, so it holds the
                // plugin's current input values.
                _effectData = JObject.FromObject(pluginAction);
            }
        }

        private void WriteSavedInputsToPlugin()
        {
            if (pluginAction != null)
            {
                var settings = new JsonSerializerSettings
                {
                    Converters = new List<JsonConverter>() { new PritaNoSingleSelectConverter(), new PritaNoColorInputConverter() }
                };
                // The data is serialized to a string and populated back into the action so the
                // select and color converters can rebuild those input types.
                JsonConvert.PopulateObject(JsonConvert.SerializeObject(effectData), pluginAction, settings);
                // Reading back makes effectData match what the action actually took, dropping keys
                // the action has no member for.
                ReadInputsFromPlugin();
            }
        }
    }
}
