/*
 * Message bodies for the plugin exchange with the UI: AddPlugin and RemovePlugin carry a request's
 * file path or plugin name, and InstalledPlugins returns each plugin's name with the names of its
 * light effects, knob actions and button actions, each wrapped in a PluginAction.
 */
using System.Collections.Generic;

namespace PritaNoService.Util.Plugins.Messages
{
	public class AddPlugin : MessageBody
	{
		public string pluginPath;

		public AddPlugin(string pluginPath)
		{
			this.pluginPath = pluginPath;
		}
	}

	public class InstalledPlugins : MessageBody
	{
		public List<InstalledPlugin> plugins;

		public InstalledPlugins(List<InstalledPlugin> plugins)
		{
			this.plugins = plugins;
		}
	}

	public class InstalledPlugin
	{
		public string name;
		public List<PluginAction> lights;
		public List<PluginAction> knobs;
		public List<PluginAction> buttons;

		/// <summary>
		/// Parameter order is lights, knobs, buttons; callers must keep it, because all three have
		/// the same list type and a swap would not fail to compile.
		/// </summary>
		public InstalledPlugin(string name, List<PluginAction> lights, List<PluginAction> knobs, List<PluginAction> buttons)
		{
			this.name = name;
			this.lights = lights;
			this.knobs = knobs;
			this.buttons = buttons;
		}
	}

	public class PluginAction
	{
		public string name;
		public PluginAction(string name)
		{
			this.name = name;
		}
	}

	public class RemovePlugin : MessageBody
	{
		public string pluginName;

		public RemovePlugin(string pluginName)
		{
			this.pluginName = pluginName;
		}
	}
}
