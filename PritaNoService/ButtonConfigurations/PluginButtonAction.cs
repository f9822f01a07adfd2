/*
 * Links a button to an action supplied by a plugin, looked up by plugin name and effect name. The
 * action's inputs are kept as a JSON object in effectData, which is the part that gets saved.
 * SetIntegrations creates the plugin action, then either pushes the saved inputs into it or, if
 * none are saved, reads its default inputs back. When the plugin raises UpdateUI, the inputs are
 * read again and EffectUpdated is raised.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using PritaNoPlugin;
using PritaNoPlugin.Inputs;
using PritaNoService.Util;

namespace PritaNoService.ButtonConfigurations
{
    class PluginButtonAction : ButtonConfiguration
    {
        public override string effectType { get; set; } = "Plugin";
        public override string displayName { get; set; } = "Plugin";

        private IPritaNoButtonAction pluginAction;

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
                // This push only happens once a plugin action exists. When the object is created
                // from JSON, pluginAction is still null, so the saved data is applied later in
                // SetIntegrations.
                WriteSavedInputsToPlugin();
            }
        }

        public override void SetIntegrations(IIntegrations integrations)
        {
            // If either name is missing, no action is created and presses do nothing.
            if (pluginName != null && pluginEffectName != null)
            {
                pluginAction = integrations.Plugins.InstantiateButtonAction(pluginName, pluginEffectName);
                if (pluginAction != null)
                {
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
        public override void HandleButtonDown(string deviceId)
        {
            if (pluginAction != null)
            {
                pluginAction.HandleButtonDown();
            }
        }

        public override void HandleButtonUp(string deviceId)
        {
            if (pluginAction != null)
            {
                pluginAction.HandleButtonUp();
            }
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
                _effectData = JObject.FromObject(pluginAction);
            }
        }

        private void WriteSavedInputsToPlugin()
        {
            if (pluginAction != null)
            {
                var settings = new JsonSerializerSettings
                {
                    Converters = new List<JsonConverter>()
                    {
                        new PritaNoSingleSelectConverter(),
                        new PritaNoColorInputConverter()
                    }
                };

                // Converts effectData to a JSON string so PopulateObject can copy the saved values
                // onto the plugin object's members, using the converters for single-select and
                // color inputs. The read-back that follows replaces effectData with the values the
                // plugin actually holds.
                JsonConvert.PopulateObject(JsonConvert.SerializeObject(effectData), pluginAction, settings);
                ReadInputsFromPlugin();
            }
        }
    }
}
