using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using PritaNoService;
using PritaNoService.Util;
using Xunit;

namespace PritaNo.Tests
{
    public class ServiceTests : IDisposable
    {
        private readonly TextWriter stdout = Console.Out;
        private readonly string configPath = Path.GetTempFileName();
        private readonly FedFactory factory = new FedFactory();
        private readonly FedConnection box;
        private UiChannel ui;

        public ServiceTests()
        {
            File.Delete(configPath);
            box = factory.Plug("COM3", "BOX-1");
        }

        public void Dispose()
        {
            ui?.Dispose();
            Console.SetOut(stdout);
        }

        private Program Start()
        {
            ui?.Dispose();
            ui = new UiChannel();
            return new Program(new UICommunicatorImpl(), factory, configPath);
        }

        /// <summary>
        /// The green channel of knob 0's first light in the newest light frame.
        /// </summary>
        private int LitGreen()
        {
            int before = box.Written.Count;
            Fixtures.WaitFor(() => box.Written.Count > before + 1);
            lock (box.Written) return box.Written.Last()[3];
        }

        private static string Json(object value) => JObject.FromObject(value).ToString(Newtonsoft.Json.Formatting.None);

        private static string Profiles() =>
            "{'devices':[{'deviceId':'BOX-1','friendlyName':'Desk','profileName':'Red'}],'profiles':[" +
            Json(Fixtures.Profile("Green")) + "," + Json(Fixtures.Profile("Red", light: "{'effectType':'SingleColor','colors':[{'r':255,'g':0,'b':0}]}")) + "]}";

        [Fact]
        public void SettingsChangeTheCurveAndTheBrightness()
        {
            var program = Start();
            Assert.Equal(255, LitGreen());

            Assert.NotNull(ui.Request("set-settings", "{'responseCurve':2,'brightness':50,'stopOnLock':false}"));
            Assert.Equal(25f, program.Settings.ComputeKnobCurve(50));
            Assert.Equal(127, LitGreen());

            ui.Send("{'type':'set-brightness','body':{'brightness':20}}");
            Assert.Equal(20f, (float)ui.Next("get-settings")["body"]["brightness"]);
            Assert.Equal(51, LitGreen());
            Assert.Equal(2, (int)ui.Request("get-settings", "{}")["body"]["responseCurve"]);
        }

        [Fact]
        public void ColorPreviewShowsOneColourOnEveryLight()
        {
            Start();
            ui.Send("{'type':'color-preview','body':{'color':{'r':0,'g':100,'b':0}}}");

            Assert.Equal(100, LitGreen());
        }

        [Fact]
        public void AudioDevicesAndSessionsAreListedForTheUi()
        {
            Fixtures.Audio();
            Start();

            ui.Send("{'type':'input-devices','body':{}}");
            ui.Send("{'type':'output-devices','body':{}}");
            ui.Send("{'type':'audio-sessions','body':{}}");

            Assert.Equal(new[] { "Microphone", "Line In" }, ui.Next("input-devices")["body"]["deviceList"].Select(d => (string)d["name"]));
            Assert.Equal(new[] { "out1", "out2" }, ui.Next("output-devices")["body"]["deviceList"].Select(d => (string)d["deviceId"]));
            Assert.Equal("Test Program", (string)ui.Next("audio-sessions")["body"]["programs"].Single()["displayName"]);
        }

        [Fact]
        public void DevicesProfilesAndSwitchProfileChooseWhatABoxRuns()
        {
            Start();
            ui.Send("{'type':'set-devices-profiles','body':" + Profiles() + "}");
            Assert.Equal(0, LitGreen());

            ui.Send("{'type':'switch-profile','body':{'profile':'Green','deviceId':'BOX-1'}}");
            Assert.NotNull(ui.Next("get-devices-profiles", m => (string)m["body"]["devices"][0]["profileName"] == "Green"));
            Assert.Equal(255, LitGreen());
        }

        [Fact]
        public void ProfilesThatLeaveOutTheConnectedBoxAreStillSaved()
        {
            Start();
            ui.Send("{'type':'set-devices-profiles','body':{'devices':[],'profiles':[" + Json(Fixtures.Profile("Green")) + "]}}");

            Assert.True(Fixtures.WaitFor(() => File.Exists(configPath) && File.ReadAllText(configPath).Contains("Green") && !File.ReadAllText(configPath).Contains("BOX-1")));
            Assert.Equal(255, LitGreen());
        }

        [Fact]
        public void LinesThatFailLeaveTheUiChannelOpen()
        {
            Start();
            ui.Send("not json");
            ui.Send("");
            ui.Send("{'type':'set-devices-profiles','body':{}}");

            Assert.NotNull(ui.Request("get-settings", "{}"));
        }

        [Fact]
        public void ConfigWrittenByOneStartIsReadByTheNext()
        {
            Start();
            ui.Send("{'type':'set-devices-profiles','body':" + Profiles() + "}");
            ui.Request("set-settings", "{'responseCurve':3,'brightness':70,'stopOnLock':false}");

            var again = Start();

            Assert.Equal(ResponseCurve.Exponential2, again.Settings.ResponseCurve);
            Assert.Equal(70f, (float)ui.Request("get-settings", "{}")["body"]["brightness"]);
            Assert.Equal("Red", again.ProfileManager.HardwareConfigs.Single().profileName);
            Assert.Equal(new[] { "Green", "Red" }, again.ProfileManager.GetProfiles().Select(p => p.profileName));
        }

        [Fact]
        public void SetIntegrationsSwitchesThemAndIsSaved()
        {
            var program = Start();
            Assert.Null(program.Integrations.VoiceMeeter);

            Assert.NotNull(ui.Request("set-integrations", "{'voicemeeter':{'enabled':true}}"));
            Assert.NotNull(program.Integrations.VoiceMeeter);
            Assert.True((bool)JObject.Parse(File.ReadAllText(configPath))["integrations"]["voicemeeter"]["enabled"]);
            Assert.True((bool)ui.Request("get-integrations", "{}")["body"]["voicemeeter"]["enabled"]);

            ui.Request("set-integrations", "{'voicemeeter':{'enabled':false}}");
            Assert.Null(program.Integrations.VoiceMeeter);
        }

        [Fact]
        public void ConnectedIdsAndDevicesStateReportTheBox()
        {
            var program = Start();
            Assert.True((bool)ui.Next("connection-status")["body"]["connected"]);
            box.Feed(0xFF, 0xFE, 0x03, 0x01, 0x03, 0xFF);

            ui.Send("{'type':'get-connected-ids','body':{}}");
            Assert.Equal(new[] { "BOX-1" }, ui.Next("get-connected-ids")["body"]["connectedIds"].Select(id => (string)id));
            ui.Send("{'type':'get-all-devices-state','body':{}}");
            var state = ui.Next("get-all-devices-state")["body"]["deviceStates"][0];
            Assert.Equal("BOX-1", (string)state["deviceId"]);
            Assert.Equal(new[] { 0f, 100f, 0f, 0f, 0f }, state["knobValues"].Select(v => (float)v));

            factory.Ports.Clear();
            program.ConnectionManager.ScanPorts();
            Assert.False((bool)ui.Next("connection-status")["body"]["connected"]);
        }
    }
}
