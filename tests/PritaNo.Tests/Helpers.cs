using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using PritaNoService.ButtonConfigurations.Streamlabs;
using PritaNoService.Util;
using PritaNoService.Util.OBSStudio;
using PritaNoService.Util.Plugins;
using PritaNoService.Util.Profiles;
using PritaNoService.Util.Razer;
using PritaNoService.Util.Settings;
using PritaNoService.Util.Streamlabs;
using PritaNoService.Util.VoiceMeeter;
using PritaNoService.Util.VolumeUtils;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace PritaNo.Tests
{
    /// <summary>
    /// Records every call an integration receives as "prefix Method args".
    /// </summary>
    class Recorder : IVoiceMeeterIntegration, IOBSStudioIntegration, IStreamlabsIntegration
    {
        /// <summary>
        /// Names the integration in each call: vm, obs, obs28 or slobs.
        /// </summary>
        private readonly string prefix;
        /// <summary>
        /// Shared with the other recorders of one FakeIntegrations; Add locks it for each entry.
        /// </summary>
        public readonly List<string> Calls;
        public Recorder(string prefix, List<string> calls) { this.prefix = prefix; Calls = calls; }
        private void Add(string call) { lock (Calls) Calls.Add(prefix + " " + call); }

        public bool IsConnected => true;
        public bool isRecording { get; set; }
        public bool isStreaming { get; set; }
        /// <summary>
        /// Holds the names the mute queries check: "strip" plus a number, "bus" plus a number, or a
        /// source name. It starts empty, so everything reads unmuted.
        /// </summary>
        public HashSet<string> Muted = new HashSet<string>();
        public void Dispose() => Add("Dispose");
        public VoiceMeeterVersion GetVersion() => VoiceMeeterVersion.Banana;
        public void ToggleStripMute(int stripNum) => Add("ToggleStripMute " + stripNum);
        public bool IsStripMuted(int stripNum) => Muted.Contains("strip" + stripNum);
        public void ToggleBusMute(int busNum) => Add("ToggleBusMute " + busNum);
        public bool IsBusMuted(int busNum) => Muted.Contains("bus" + busNum);
        public void SetStripGain(int stripNum, float percent, int minGain, int maxGain) => Add($"SetStripGain {stripNum} {percent} {minGain} {maxGain}");
        public void SetBusGain(int busNum, float percent, int minGain, int maxGain) => Add($"SetBusGain {busNum} {percent} {minGain} {maxGain}");
        public void SetPort(string port) => Add("SetPort " + port);
        public void SetPassword(string password) => Add("SetPassword " + password);
        public void SetSourceGain(string source, float volume) => Add($"SetSourceGain {source} {volume}");
        public bool IsSourceMuted(string source) => Muted.Contains(source);
        public void ToggleSourceMute(string source) => Add("ToggleSourceMute " + source);
        public void SwitchScene(string scene) => Add("SwitchScene " + scene);
        public void ToggleStreaming() => Add("ToggleStreaming");
        public void ToggleRecording() => Add("ToggleRecording");
        public List<SceneCollection> GetSceneCollections() => new List<SceneCollection>();
        /// <summary>
        /// The two flags come back as the status strings live and recording, and otherwise as
        /// offline.
        /// </summary>
        public StreamingStatusResult GetStreamingStatus() => new StreamingStatusResult { StreamingStatus = isStreaming ? "live" : "offline", RecordingStatus = isRecording ? "recording" : "offline" };
        public void SwitchToScene(string sceneId) => Add("SwitchToScene " + sceneId);
    }

    /// <summary>
    /// A stand-in program started for a test, its stderr lines collected.
    /// </summary>
    class StandIn : IDisposable
    {
        public readonly Process Process;
        private readonly List<string> lines = new List<string>();

        public StandIn(string program, string arguments, Dictionary<string, string> environment = null)
        {
            // All three streams are redirected, so stdout and stderr can be read and Send can
            // write lines to stdin.
            var start = new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardError = true, RedirectStandardInput = true, RedirectStandardOutput = true };
            // Extra variables are layered over the inherited environment; null means none.
            foreach (var variable in environment ?? new Dictionary<string, string>())
            {
                start.EnvironmentVariables[variable.Key] = variable.Value;
            }
            Process = Process.Start(start);
            // The handlers are attached before BeginErrorReadLine and BeginOutputReadLine start
            // reading, so no early line is missed. Stdout lines are tagged to tell them apart from
            // stderr.
            Process.ErrorDataReceived += (sender, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
            Process.OutputDataReceived += (sender, e) => { if (e.Data != null) lock (lines) lines.Add("stdout " + e.Data); };
            Process.BeginErrorReadLine();
            Process.BeginOutputReadLine();
        }

        public string[] Lines
        {
            // Returns a snapshot copy, so callers can enumerate while new lines keep arriving.
            get { lock (lines) return lines.ToArray(); }
        }

        /// <summary>
        /// Waits for a line that contains the text, after those already matched by the caller.
        /// </summary>
        public string WaitFor(string text, int after = 0)
        {
            string found = null;
            // Polls for up to ten seconds, reassigning found on each check, so it holds the match
            // once the wait succeeds. For example, after = 3 ignores the first three lines even if
            // one of them contains the text.
            Fixtures.WaitFor(() => (found = Lines.Skip(after).FirstOrDefault(line => line.Contains(text))) != null, 10000);
            // On timeout, every line collected so far goes into the exception text.
            return found ?? throw new Exception("No line with " + text + " in:\n" + string.Join("\n", Lines));
        }

        public void Send(string line) => Process.StandardInput.WriteLine(line);

        public void Dispose()
        {
            if (!Process.HasExited)
            {
                Process.Kill();
            }
        }
    }

    class FakeIntegrations : IIntegrations
    {
        public readonly List<string> Calls = new List<string>();
        /// <summary>
        /// Because all four integrations share Calls, a test sees one ordered list of everything
        /// any integration received.
        /// </summary>
        public FakeIntegrations()
        {
            VoiceMeeter = new Recorder("vm", Calls);
            OBSStudio = new Recorder("obs", Calls);
            OBSStudio28 = new Recorder("obs28", Calls);
            Streamlabs = new Recorder("slobs", Calls);
        }

        public event EventHandler<IntegrationsConfig> IntegrationsUpdated;
        public IntegrationsConfig GetIntegrationsConfig() => new IntegrationsConfig();
        /// <summary>
        /// Tests register listeners on this communicator to see what a press sends.
        /// </summary>
        public UICommunicator Communicator { get; set; } = new UICommunicatorNop();
        /// <summary>
        /// Left null unless a test sets it, as are Plugins and Razer.
        /// </summary>
        public IAudioManager AudioManager { get; set; }
        public IVoiceMeeterIntegration VoiceMeeter { get; set; }
        public IStreamlabsIntegration Streamlabs { get; set; }
        public IOBSStudioIntegration OBSStudio { get; set; }
        public IOBSStudioIntegration OBSStudio28 { get; set; }
        public IPluginsIntegration Plugins { get; set; }
        public RazerIntegration Razer { get; set; }
    }

    static class Fixtures
    {
        /// <summary>
        /// The folder five levels above the test binaries, from which paths such as
        /// stubs/obs/obs.js are resolved.
        /// </summary>
        public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../.."));

        /// <summary>
        /// Both no-op kinds share the effect type None.
        /// </summary>
        public const string NoButton = "{'effectType':'None'}";
        public const string NoKnob = "{'effectType':'None'}";
        public const string GreenLight = "{'effectType':'SingleColor','colors':[{'r':0,'g':255,'b':0}]}";

        /// <summary>
        /// A profile whose control 0 of each kind is the given JSON and the rest do nothing.
        /// </summary>
        public static HardwareProfile Profile(string name = "Profile 1", string knob = NoKnob, string button = NoButton, string light = GreenLight)
        {
            // Controls 1 to 4 of each kind get the no-op JSON, or green for lights, so only
            // control 0 varies between tests.
            return new HardwareProfile
            {
                profileName = name,
                knobs = Enumerable.Range(0, 5).Select(i => JObject.Parse(i == 0 ? knob : NoKnob)).ToArray(),
                buttons = Enumerable.Range(0, 5).Select(i => JObject.Parse(i == 0 ? button : NoButton)).ToArray(),
                lights = Enumerable.Range(0, 5).Select(i => JObject.Parse(i == 0 ? light : GreenLight)).ToArray(),
            };
        }

        public static ProfileInstance Instance(IIntegrations integrations, string knob = NoKnob, string button = NoButton, string light = GreenLight, SettingsConfig settings = null)
        {
            // Settings come from a default SettingsConfig when none is given, and report to a
            // no-op communicator.
            return new ProfileInstance(Profile(knob: knob, button: button, light: light), integrations, new Settings(settings ?? new SettingsConfig(), new UICommunicatorNop()));
        }

        /// <summary>
        /// Sends down then up on button 0 of the given device, making one full press.
        /// </summary>
        public static void Press(this ProfileInstance instance, string deviceId = "box1")
        {
            instance.HandleButtonDown(0, deviceId);
            instance.HandleButtonUp(0, deviceId);
        }

        /// <summary>
        /// The audio system of stubs/CSCore: two output and two input devices, the first of each
        /// the default for every role, and one session of this test process on the speakers.
        /// </summary>
        public static AudioManager Audio()
        {
            int pid = System.Diagnostics.Process.GetCurrentProcess().Id;
            // The JSON is written with single quotes for readability and turned into double quotes
            // before it is saved.
            string path = Path.GetTempFileName();
            File.WriteAllText(path, ("{'devices':[" +
                "{'id':'out1','name':'Speakers','flow':'Render','volume':0.5,'defaults':['Console','Multimedia','Communications']}," +
                "{'id':'out2','name':'Headphones','flow':'Render','volume':0.5}," +
                "{'id':'in1','name':'Microphone','flow':'Capture','volume':0.5,'defaults':['Console','Multimedia','Communications']}," +
                "{'id':'in2','name':'Line In','flow':'Capture','volume':0.5}]," +
                "'sessions':[{'device':'out1','processId':" + pid + ",'displayName':'Test Program','volume':1.0}]}").Replace('\'', '"'));
            // The variable points the stub audio system at the file just written, and it is set
            // before the enumerator is built.
            Environment.SetEnvironmentVariable("PRITANO_AUDIO", path);
            return new AudioManager(new DeviceEnumerator());
        }

        public static bool WaitFor(Func<bool> condition, int milliseconds = 3000)
        {
            // Polls every 20 ms until the condition holds or the deadline passes.
            var until = DateTime.Now.AddMilliseconds(milliseconds);
            while (!condition() && DateTime.Now < until)
            {
                System.Threading.Thread.Sleep(20);
            }
            // Checked once more, so a condition that became true at the deadline still counts; the
            // result tells the caller how the wait ended.
            return condition();
        }
    }
}
