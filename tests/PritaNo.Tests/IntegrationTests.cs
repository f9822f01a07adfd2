using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using Microsoft.Win32;
using Newtonsoft.Json;
using PritaNoService.ButtonConfigurations.Streamlabs;
using PritaNoService.Util;
using PritaNoService.Util.OBSStudio;
using PritaNoService.Util.Razer;
using PritaNoService.Util.Streamlabs;
using PritaNoService.Util.VoiceMeeter;
using Xunit;

namespace PritaNo.Tests
{
    public class IntegrationTests
    {
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static StandIn Obs(int oldPort, int v5Port, string password)
        {
            var obs = new StandIn("node", $"{Fixtures.Root}/stubs/obs/obs.js {oldPort} {v5Port} {password}");
            obs.WaitFor("protocol 5 on");
            return obs;
        }

        /// <summary>
        /// Checks one OBS integration against the OBS stand-in, whose state starts at scene "Scene",
        /// Mic unmuted, not streaming, not recording.
        /// </summary>
        private static void DrivesObs(StandIn obs, IOBSStudioIntegration integration, string expectedGain)
        {
            // IsSourceMuted reads true while disconnected, as the wrong-password test shows.
            // Seeing Mic unmuted therefore means the integration has connected and loaded its
            // state.
            Assert.True(Fixtures.WaitFor(() => !integration.IsSourceMuted("Mic"), 10000));

            integration.ToggleSourceMute("Mic");
            integration.SetSourceGain("Mic", 0.5f);
            integration.SwitchScene("Live");
            integration.ToggleStreaming();
            integration.ToggleRecording();

            obs.WaitFor("source Mic muted true");
            obs.WaitFor("source Mic volume " + expectedGain);
            obs.WaitFor("scene Live");
            // The integration's own view must catch up too: Mic muted, with streaming and
            // recording on.
            Assert.True(Fixtures.WaitFor(() => integration.IsSourceMuted("Mic") && integration.isStreaming && integration.isRecording));
            integration.Dispose();
        }

        [Fact]
        public void ObsOldProtocolAuthenticatesAndDrivesScenesSourcesAndOutputs()
        {
            int port = FreePort();
            using (StandIn obs = Obs(port, FreePort(), "secret"))
            {
                DrivesObs(obs, new OBSStudioIntegration(new UICommunicatorNop(), port.ToString(), "secret"), "0.25");
            }
        }

        [Fact]
        public void ObsOldProtocolTakesANewPortAndPasswordAndPushesItsLists()
        {
            int port = FreePort();
            TextWriter stdout = Console.Out;
            using (StandIn obs = Obs(port, FreePort(), "secret"))
            using (var ui = new UiChannel())
            {
                try
                {
                    // Starts on an unused port with a wrong password, so it can only connect after
                    // SetPort and SetPassword.
                    var integration = new OBSStudioIntegration(new UICommunicatorImpl(), FreePort().ToString(), "wrong");
                    integration.SetPort(port.ToString());
                    integration.SetPassword("secret");

                    Assert.True(Fixtures.WaitFor(() => !integration.IsSourceMuted("Mic"), 10000));
                    Assert.NotNull(ui.Next("get-obs-sources", m => m["body"]["sources"].Count() == 2));
                    obs.Send("source Camera");
                    Assert.NotNull(ui.Next("get-obs-sources", m => m["body"]["sources"].Any(name => (string)name == "Camera")));
                    integration.Dispose();
                }
                finally
                {
                    // Console.Out was saved before the test and is set back here, so a writer
                    // installed while the test ran does not outlive it.
                    Console.SetOut(stdout);
                }
            }
        }

        [Fact]
        public void ObsOldProtocolRequestsEndWithTheirReplyOrWithTheConnection()
        {
            int port = FreePort();
            using (StandIn obs = Obs(port, FreePort(), ""))
            {
                var connection = new OBSConnection("ws://127.0.0.1:" + port, "", TimeSpan.FromSeconds(5));
                // Reads the private map of pending requests through reflection, to see when
                // replies are still outstanding.
                var requests = (System.Collections.IDictionary)typeof(OBSConnection).GetField("requests", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(connection);
                Assert.True(Fixtures.WaitFor(() => connection.sources.Count == 2 && connection.scenes.Count == 3, 10000));
                // Once the initial lists have loaded, no request should remain pending.
                Assert.True(Fixtures.WaitFor(() => requests.Count == 0));

                System.Diagnostics.Process.Start("kill", "-STOP " + obs.Process.Id).WaitForExit();
                var mute = connection.SetSourceMute("Mic", true);
                obs.Process.Kill();

                Assert.True(Fixtures.WaitFor(() => mute.IsCanceled, 10000));
                connection.Dispose();
            }
        }

        [Fact]
        public void Obs28AuthenticatesAndDrivesScenesSourcesAndOutputs()
        {
            int port = FreePort();
            using (StandIn obs = Obs(FreePort(), port, "secret"))
            {
                // On protocol 5, 0.5 is expected to show as 0.50.
                DrivesObs(obs, new OBSStudio28Integration(new UICommunicatorNop(), port.ToString(), "secret"), "0.50");
            }
        }

        [Fact]
        public void Obs28WithAWrongPasswordStaysDisconnected()
        {
            int port = FreePort();
            using (Obs(FreePort(), port, "secret"))
            {
                var integration = new OBSStudio28Integration(new UICommunicatorNop(), port.ToString(), "wrong");
                // A fixed second gives the failed login time to happen, since nothing signals it.
                System.Threading.Thread.Sleep(1000);
                // Without a connection, the integration reports Mic muted and not streaming.
                Assert.True(integration.IsSourceMuted("Mic"));
                Assert.False(integration.isStreaming);
                integration.Dispose();
            }
        }

        [Fact]
        public void VoiceMeeterTogglesMutesAndSetsGains()
        {
            const string keyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\VB:Voicemeeter {17359A74-1236-5467}";
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // An empty file stands in for the remote library, in the folder the uninstall entry
            // points at.
            File.WriteAllText(Path.Combine(folder, "VoicemeeterRemote64.dll"), "");
            // The key is created in the 32-bit registry view and deleted again in finally.
            RegistryKey machine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            using (RegistryKey key = machine.CreateSubKey(keyPath))
            {
                key.SetValue("UninstallString", Path.Combine(folder, "uninstall.exe"));
            }

            var voiceMeeter = new VoiceMeeterIntegration(new UICommunicatorNop());
            try
            {
                Assert.True(voiceMeeter.IsConnected);
                Assert.True(Fixtures.WaitFor(() => voiceMeeter.GetVersion() == VoiceMeeterVersion.Banana));
                // The strip's starting mute is not assumed, so the check compares against it. The
                // bus is expected to be muted after one toggle.
                bool stripWas = voiceMeeter.IsStripMuted(3);
                voiceMeeter.ToggleStripMute(3);
                voiceMeeter.ToggleBusMute(1);
                // Gains map a percent onto the min-to-max range. 50% of -60..12 is -60 + 0.5*72 =
                // -24, and 100% gives 12.
                voiceMeeter.SetStripGain(3, 50, -60, 12);
                voiceMeeter.SetBusGain(1, 100, -60, 12);

                Assert.True(Fixtures.WaitFor(() => voiceMeeter.IsStripMuted(3) != stripWas && voiceMeeter.IsBusMuted(1)));
                float stripGain = 0, busGain = 0;
                // Both gains are read straight from VoiceMeeterRemote rather than through the
                // integration.
                VoiceMeeterRemote.GetParameter("Strip[3].Gain", ref stripGain);
                VoiceMeeterRemote.GetParameter("Bus[1].Gain", ref busGain);
                Assert.Equal(new[] { -24f, 12f }, new[] { stripGain, busGain });
            }
            finally
            {
                voiceMeeter.Dispose();
                machine.DeleteSubKeyTree(keyPath, false);
            }
        }

        [Fact]
        public void StreamlabsRequestsAndRepliesKeepTheirWireShape()
        {
            ISlobsRequest request = SlobsRequestBuilder.NewRequest().SetMethod("getSource").SetResource("AudioService").AddArgs("src1").SetRequestId("7").BuildRequest();
            var collections = JsonConvert.DeserializeObject<SceneCollectionResponse>(
                "{\"jsonrpc\":\"2.0\",\"result\":{\"_type\":\"EVENT\",\"emitter\":\"PROMISE\",\"resourceId\":\"r1\",\"isRejected\":false,\"data\":["
                + "{\"id\":\"c1\",\"name\":\"Main\",\"scenes\":[{\"id\":\"s1\",\"name\":\"Live\",\"sceneItems\":[{\"sceneItemId\":\"i1\",\"sourceId\":\"src1\"}]}],"
                + "\"sources\":[{\"sourceId\":\"src1\",\"name\":\"Mic\",\"type\":\"wasapi_input_capture\",\"channel\":3}]},"
                + "{\"id\":\"c2\",\"name\":\"Other\",\"scenes\":[],\"sources\":[]}]}}");
            var source = JsonConvert.DeserializeObject<AudioSourceResponse>("{\"result\":{\"resourceId\":\"AudioSource[\\\"src1\\\"]\",\"muted\":true}}");
            var status = JsonConvert.DeserializeObject<StreamingStatusResponse>("{\"result\":{\"streamingStatus\":\"live\",\"recordingStatus\":\"offline\"}}");

            // Keys come out in a fixed order: id, jsonrpc, method, then params with args before
            // resource.
            Assert.Equal("{\"id\":\"7\",\"jsonrpc\":\"2.0\",\"method\":\"getSource\",\"params\":{\"args\":[\"src1\"],\"resource\":\"AudioService\"}}", request.ToJson());
            Assert.Equal(new[] { "Main", "Other" }, collections.Result.Collections.Select(c => c.name));
            Assert.Equal("Live", collections.Result.Collections[0].scenes[0].name);
            Assert.Equal("i1", collections.Result.Collections[0].scenes[0].sceneItems[0].sceneItemId);
            Assert.Equal("src1", collections.Result.Collections[0].scenes[0].sceneItems[0].sourceId);
            SlobsSource mic = collections.Result.Collections[0].sources[0];
            // channel deserialises as the number 3.
            Assert.Equal(new object[] { "src1", "Mic", "wasapi_input_capture", 3 }, new object[] { mic.sourceId, mic.name, mic.type, mic.channel });
            Assert.Equal("AudioSource[\"src1\"]", source.Result.ResourceId);
            Assert.True(source.Result.Muted);
            Assert.Equal("live", status.Result.StreamingStatus);
            Assert.Equal("offline", status.Result.RecordingStatus);
        }

        [Fact]
        public void RazerBroadcastColoursReachTheRazerChromaLight()
        {
            // Created without running its constructor, so only the fields the test sets are in
            // place; here that is the 5 by 3 colour grid.
            var razer = (RazerIntegration)FormatterServices.GetUninitializedObject(typeof(RazerIntegration));
            razer.colors = new PritaNo.Color[5, 3];
            var effect = new CHROMA_BROADCAST_EFFECT { CL1 = 0x000000FF, CL2 = 0x00336699, CL3 = 0x0000FF00, CL4 = 0x00FF0000, CL5 = 0x00010203 };
            // The broadcast is marshalled into unmanaged memory, as a native callback would pass
            // it. It is freed right after the handler returns, so the colours must already have
            // been copied out.
            IntPtr data = Marshal.AllocHGlobal(Marshal.SizeOf(effect));
            Marshal.StructureToPtr(effect, data, false);
            // The private handler is called directly through reflection, with the effect type.
            typeof(RazerIntegration).GetMethod("OnChromaBroadcast", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(razer, new object[] { CHROMA_BROADCAST_TYPE.BROADCAST_EFFECT, data });
            Marshal.FreeHGlobal(data);

            var light = "{'effectType':'RazerChroma'}";
            // A profile whose light 0 shows the Razer colours, built on a fake that holds this
            // integration.
            var profile = new PritaNoService.Util.Profiles.ProfileInstance(Fixtures.Profile(light: light), new FakeIntegrations { Razer = razer }, new PritaNoService.Util.Settings.Settings(new SettingsConfig(), new UICommunicatorNop()));

            // CL2, 0x00336699, is expected among the colours computed for knob 0 as r 0x99, g
            // 0x66, b 0x33, so the lowest byte is red.
            Assert.Equal(new[] { 0x99, 0x66, 0x33 }, new[] { profile.ComputeLightColors(0, 0)[2].r, profile.ComputeLightColors(0, 0)[2].g, profile.ComputeLightColors(0, 0)[2].b });
            // CL5, 0x00010203, is expected on knob 4, light 0 as r 3, g 2, b 1. CL3 shows on the
            // next line as pure green on knob 1, light 1.
            Assert.Equal(new[] { 3, 2, 1 }, new[] { razer.GetKnobColors(4)[0].r, razer.GetKnobColors(4)[0].g, razer.GetKnobColors(4)[0].b });
            Assert.Equal(new[] { 0, 255, 0 }, new[] { razer.GetKnobColors(1)[1].r, razer.GetKnobColors(1)[1].g, razer.GetKnobColors(1)[1].b });
        }
    }
}
