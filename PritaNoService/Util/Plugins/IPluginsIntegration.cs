/*
 * Exposes the loaded plugins and creates light effects, knob actions and button actions, each
 * looked up by a plugin name plus an effect or action name within it.
 */
using System.Collections.Generic;
using PritaNoPlugin;

namespace PritaNoService.Util.Plugins
{
  public interface IPluginsIntegration
  {
    List<IPritaNoPlugin> Plugins
    {
      get;
    }

    IPritaNoLightEffect InstantiateLightEffect(string pluginName, string effectName);
    IPritaNoKnobAction InstantiateKnobAction(string pluginName, string actionName);
    IPritaNoButtonAction InstantiateButtonAction(string pluginName, string actionName);
  }
}
