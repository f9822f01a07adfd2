using System;
using System.IO;
using System.Linq;
using PritaNoService.Util;
using PritaNoService.Util.Plugins;
using PritaNoService.Util.Profiles;
using Xunit;

namespace PritaNo.Tests
{
    public class PluginTests : IDisposable
    {
        private readonly TextWriter stdout = Console.Out;
        private readonly UiChannel ui = new UiChannel();
        private readonly FakeIntegrations integrations = new FakeIntegrations();
        private readonly string pluginsFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PritaNo", "Plugins");

        public PluginTests()
        {
            if (Directory.Exists(pluginsFolder))
            {
                Directory.Delete(pluginsFolder, true);
            }
            Directory.CreateDirectory(pluginsFolder);
            integrations.Communicator = new UICommunicatorImpl();
            integrations.Plugins = new PluginsIntegration(integrations.Communicator);
        }

        public void Dispose()
        {
            ui.Dispose();
            Console.SetOut(stdout);
        }

        private void AddExample()
        {
            string dll = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ExamplePlugin.dll");
            ui.Send("{'type':'add-plugin','body':{'pluginPath':'" + dll.Replace("/", "\\\\") + "'}}");
            Assert.NotNull(ui.Next("get-installed-plugins"));
        }

        private static string Plugin(string item, string effectData = "{}") =>
            "{'effectType':'Plugin','pluginName':'Example','pluginEffectName':'" + item + "','effectData':" + effectData + "}";

        [Fact]
        public void AddedPluginIsListedAndRemoved()
        {
            Directory.Delete(pluginsFolder);
            AddExample();
            ui.Send("{'type':'get-installed-plugins','body':{}}");
            var plugin = ui.Next("get-installed-plugins")["body"]["plugins"].Single();

            Assert.Equal("Example", (string)plugin["name"]);
            Assert.Equal("Fill", (string)plugin["lights"].Single()["name"]);
            Assert.Equal("Show Level", (string)plugin["knobs"].Single()["name"]);
            Assert.Equal("Count Presses", (string)plugin["buttons"].Single()["name"]);
            Assert.True(File.Exists(Path.Combine(pluginsFolder, "ExamplePlugin.dll")));

            ui.Send("{'type':'remove-plugin','body':{'pluginName':'Example'}}");
            Assert.Empty(ui.Next("get-installed-plugins")["body"]["plugins"]);
            Assert.False(File.Exists(Path.Combine(pluginsFolder, "ExamplePlugin.dll")));
            Assert.Null(integrations.Plugins.InstantiateButtonAction("Example", "Count Presses"));
        }

        [Fact]
        public void PluginItemsRunAsPluginConfigurations()
        {
            AddExample();
            var instance = Fixtures.Instance(integrations,
                knob: Plugin("Show Level"),
                button: Plugin("Count Presses"),
                light: Plugin("Fill", "{'Color':{'color':{'r':10,'g':20,'b':30}},'Mode':{'SelectedOption':'Knob position'}}"));

            var colors = instance.ComputeLightColors(0, 70);
            instance.Press();
            instance.Press();
            instance.HandleKnobAdjustment(0, 42);

            Assert.Equal(new[] { 10, 20, 30, 10, 20, 30, 0, 0, 0 }, colors.SelectMany(c => new[] { c.r, c.g, c.b }));
            HardwareProfile saved = instance.GetProfile();
            Assert.Equal("Pressed 2 times", (string)saved.buttons[0]["effectData"]["Count"]["Name"]);
            Assert.Equal("Level: 42", (string)saved.knobs[0]["effectData"]["Level"]["Name"]);
        }

        [Fact]
        public void SavedInputsAreRestoredAfterAReload()
        {
            AddExample();
            var first = Fixtures.Instance(integrations, knob: Plugin("Show Level", "{'Rounding':{'SelectedOption':'Tens'}}"), button: Plugin("Count Presses"));
            first.Press();

            var reloaded = new ProfileInstance(first.GetProfile(), integrations, new PritaNoService.Util.Settings.Settings(new SettingsConfig(), new UICommunicatorNop()));
            reloaded.Press();
            reloaded.HandleKnobAdjustment(0, 42);

            HardwareProfile saved = reloaded.GetProfile();
            Assert.Equal("Pressed 2 times", (string)saved.buttons[0]["effectData"]["Count"]["Name"]);
            Assert.Equal("Level: 40", (string)saved.knobs[0]["effectData"]["Level"]["Name"]);
            Assert.Equal(new[] { "Whole", "Tens" }, saved.knobs[0]["effectData"]["Rounding"]["Options"].Select(o => (string)o));
        }
    }
}
