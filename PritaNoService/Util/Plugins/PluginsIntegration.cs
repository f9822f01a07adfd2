/*
 * Loads plugin assemblies from the PritaNo\Plugins folder under the user's application data and
 * keeps one instance of every class in them that implements IPritaNoPlugin. It then creates light
 * effects, knob actions and button actions from those instances by plugin name and entry name. The
 * UI drives it through three listeners: listing, adding (copy the DLL into the folder, then load
 * it) and removing (delete the DLL, then drop its instances); each add or remove replies with the
 * full installed list. Plugins, pluginFilePaths and pluginTypes are filled together in LoadDLL and
 * emptied together in RemovePlugin, all keyed by the plugin instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using PritaNoPlugin;
using PritaNoService.Util.Plugins.Messages;

namespace PritaNoService.Util.Plugins
{
	internal class PluginsIntegration : IPluginsIntegration
	{
		public List<IPritaNoPlugin> Plugins { get; private set; } = new List<IPritaNoPlugin>();
		private Dictionary<IPritaNoPlugin, string> pluginFilePaths = new Dictionary<IPritaNoPlugin, string>();
		private Dictionary<IPritaNoPlugin, Type> pluginTypes = new Dictionary<IPritaNoPlugin, Type>();
		private string pluginsFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\PritaNo\\Plugins";
		private UICommunicator communicator;

		public PluginsIntegration(UICommunicator communicator)
		{
			// Plugins are loaded before any listener is registered, so the first installed-plugins
			// request already sees the folder's contents.
			LoadPlugins();

			this.communicator = communicator;
			communicator.RegisterListener("get-installed-plugins", (MessageBody body) =>
			{
				SendInstalledPlugins();
			});

			communicator.RegisterListener("add-plugin", (MessageBody body) =>
			{
				// The body must be an AddPlugin; any other type makes the as-cast yield null and
				// the member access throw.
				AddPlugin((body as AddPlugin).pluginPath);
				SendInstalledPlugins();
			});

			communicator.RegisterListener("remove-plugin", (MessageBody body) =>
			{
				RemovePlugin((body as RemovePlugin).pluginName);
				SendInstalledPlugins();
			});
		}

		public IPritaNoLightEffect InstantiateLightEffect(string pluginName, string effectName)
		{
			// Find returns the first plugin with exactly this name, or null if none matches, which
			// leads to a null result.
			IPritaNoPlugin plugin = this.Plugins.Find((plugin) => plugin.Name.Equals(pluginName));

			if (plugin is null)
			{
				return null;
			}

			var tuples = plugin.LightEffects.Where(tuple => tuple.Item1.Equals(effectName));
			// Only the first entry with a matching name is used; no match gives a null type and so
			// a null result.
			Type type = tuples.Count() > 0 ? tuples.ElementAt(0).Item2 : null;

			if (type is null)
			{
				return null;
			}

			// The registered type must implement IPritaNoLightEffect, and Activator.CreateInstance
			// then needs a public parameterless constructor on it.
			if (!typeof(IPritaNoLightEffect).IsAssignableFrom(type))
			{
				return null;
			}

			IPritaNoLightEffect instance = (IPritaNoLightEffect)Activator.CreateInstance(type);
			instance.SetPlugin(plugin);
			return instance;
		}

		public IPritaNoKnobAction InstantiateKnobAction(string pluginName, string actionName)
		{
			IPritaNoPlugin plugin = this.Plugins.Find((plugin) => plugin.Name.Equals(pluginName));

			if (plugin is null)
			{
				return null;
			}

			// Same steps as the light-effect case, but searching KnobActions and checking for
			// IPritaNoKnobAction.
			var tuples = plugin.KnobActions.Where(tuple => tuple.Item1.Equals(actionName));
			Type type = tuples.Count() > 0 ? tuples.ElementAt(0).Item2 : null;

			if (type is null)
			{
				return null;
			}

			if (!typeof(IPritaNoKnobAction).IsAssignableFrom(type))
			{
				return null;
			}

			IPritaNoKnobAction instance = (IPritaNoKnobAction)Activator.CreateInstance(type);
			instance.SetPlugin(plugin);
			return instance;
		}

		public IPritaNoButtonAction InstantiateButtonAction(string pluginName, string actionName)
		{
			IPritaNoPlugin plugin = this.Plugins.Find((plugin) => plugin.Name.Equals(pluginName));

			if (plugin is null)
			{
				return null;
			}

			var tuples = plugin.ButtonActions.Where(tuple => tuple.Item1.Equals(actionName));
			Type type = tuples.Count() > 0 ? tuples.ElementAt(0).Item2 : null;

			if (type is null)
			{
				return null;
			}

			if (!typeof(IPritaNoButtonAction).IsAssignableFrom(type))
			{
				return null;
			}

			IPritaNoButtonAction instance = (IPritaNoButtonAction)Activator.CreateInstance(type);
			instance.SetPlugin(plugin);
			return instance;
		}

		private bool IsAssignableToGenericType(Type givenType, Type genericType)
		{
			foreach (var interfaceType in givenType.GetInterfaces())
			{
				if (interfaceType.IsGenericType && interfaceType.GetGenericTypeDefinition() == genericType)
					return true;
			}

			if (givenType.IsGenericType && givenType.GetGenericTypeDefinition() == genericType)
				return true;

			Type baseType = givenType.BaseType;
			if (baseType is null)
				return false;

			return IsAssignableToGenericType(baseType, genericType);
		}

		private void LoadPlugins()
		{
			if (!Directory.Exists(pluginsFolder))
				return;

			foreach (string file in Directory.GetFiles(pluginsFolder))
			{
				// Only files directly in the folder whose names end in the case-sensitive suffix
				// .dll are loaded; subfolders are not searched.
				if (file.EndsWith(".dll"))
				{
					var path = Path.GetFullPath(file);
					LoadDLL(path);
				}
			}
		}

		private void AddPlugin(string pluginPath)
		{

			// The file name is the text after the last backslash, so a path like dir\sub\x.dll is
			// copied to the plugins folder as x.dll.
			var splits = pluginPath.Split('\\');
			string name = splits[splits.Length - 1];
			string copyPath = pluginsFolder + "\\" + name;
			Directory.CreateDirectory(pluginsFolder);
			// File.Copy is called without overwrite, so it throws if a file of that name is
			// already in the folder, and the DLL is then not loaded.
			File.Copy(pluginPath, copyPath);
			LoadDLL(copyPath);
		}

		private void RemovePlugin(string name)
		{
			// Only the dictionaries change inside this loop; Plugins itself is pruned afterwards,
			// because removing from it while Where enumerates it would throw.
			foreach (IPritaNoPlugin p in Plugins.Where((p) => p.Name.Equals(name)))
			{
				if (pluginFilePaths.ContainsKey(p))
				{
					File.Delete(pluginFilePaths[p]);
					pluginFilePaths.Remove(p);
				}
				pluginTypes.Remove(p);
			}

			Plugins.RemoveAll((p) => p.Name.Equals(name));
		}

		private void LoadDLL(string dllPath)
		{
			// The assembly is loaded from its bytes rather than its path, so the file stays
			// unlocked and RemovePlugin can delete it; every concrete class implementing
			// IPritaNoPlugin becomes one instance.
			var types = Assembly.Load(File.ReadAllBytes(dllPath)).GetTypes().Where(p => typeof(IPritaNoPlugin).IsAssignableFrom(p) && p.IsClass);

			foreach(var type in types.ToArray())
			{
				IPritaNoPlugin plugin = (IPritaNoPlugin)Activator.CreateInstance(type);
				this.Plugins.Add(plugin);
				// All instances from one DLL share its path, so removing any one of them deletes
				// the file for all of them.
				pluginFilePaths.Add(plugin, dllPath);
				pluginTypes.Add(plugin, type);
			}
		}

		private void SendInstalledPlugins()
		{
			List<InstalledPlugin> plugins = new List<InstalledPlugin>();
			foreach (IPritaNoPlugin plugin in this.Plugins)
			{
				List<PluginAction> lightEffects = new List<PluginAction>();
				foreach ((string, Type) tuple in plugin.LightEffects)
				{
					lightEffects.Add(new PluginAction(tuple.Item1));
				}

				List<PluginAction> buttons = new List<PluginAction>();
				foreach ((string, Type) tuple in plugin.ButtonActions)
				{
					buttons.Add(new PluginAction(tuple.Item1));
				}

				List<PluginAction> knobs = new List<PluginAction>();
				foreach ((string, Type) tuple in plugin.KnobActions)
				{
					knobs.Add(new PluginAction(tuple.Item1));
				}

				plugins.Add(new InstalledPlugin(plugin.Name, lightEffects, knobs, buttons));
			}

			// The reply always uses the get-installed-plugins topic, even when it was triggered by
			// add-plugin or remove-plugin.
			communicator.WriteMessage(new MessageBase("get-installed-plugins", new InstalledPlugins(plugins)));
		}
	}
}
