/*
 * Exercises the audio effects of profile buttons against the fake audio system that Fixtures.Audio
 * builds, and the first test pins down that system's starting state. Each test object owns a fresh
 * AudioManager and hands it to a FakeIntegrations. A press made through Fixtures.Instance
 * therefore changes the same devices and sessions that the asserts then read. Mute, select and
 * cycle presses are judged by the default roles and mute flags they leave behind.
 */
using System.Linq;
using CSCore.CoreAudioAPI;
using PritaNoService.Util;
using PritaNoService.Util.VolumeUtils;
using Xunit;

namespace PritaNo.Tests
{
    public class AudioTests
    {
        /// <summary>
        /// Created once per test object, so every test starts with out1 and in1 as the default for
        /// every role and nothing muted.
        /// </summary>
        private readonly AudioManager audio = Fixtures.Audio();
        private readonly FakeIntegrations integrations = new FakeIntegrations();

        public AudioTests()
        {
            // Presses reach this manager through the integrations object, which is why asserts on
            // `audio` see their effects.
            integrations.AudioManager = audio;
        }

        /// <summary>
        /// Builds a new profile instance on every call, so nothing an instance keeps carries over
        /// between these presses. The cycle test keeps its instances instead, so it can press them
        /// twice.
        /// </summary>
        private void Press(string button) => Fixtures.Instance(integrations, button: button).Press();

        [Fact]
        public void ListsTheDevicesDefaultsAndSessionsOfTheAudioSystem()
        {
            Assert.Equal(new[] { "Speakers", "Headphones" }, audio.OutputDevices.Select(d => d.Name));
            Assert.Equal(new[] { "in1", "in2" }, audio.InputDevices.Select(d => d.Id));
            Assert.Same(audio.OutputDevices.First(), audio.DefaultOutputDevices.multimedia);
            Assert.Same(audio.InputDevices.First(), audio.DefaultInputDevices.communications);
            var session = Assert.Single(audio.AudioSessions);
            Assert.Equal("Test Program", session.Name);
            Assert.Equal(System.Diagnostics.Process.GetCurrentProcess().Id, session.ProcessId);
            Assert.Equal(1f, session.Volume);
        }

        [Fact]
        public void MuteButtonsToggleTheirDevices()
        {
            Press("{'effectType':'MuteSpeakers'}");
            Press("{'effectType':'MuteMicrophone'}");
            // The stored deviceId "gone" matches no device, so this press has to find out2 by the
            // name Headphones.
            Press("{'effectType':'MuteDevice','deviceType':'Output','audioDevice':{'name':'Headphones','deviceId':'gone'}}");

            // The output mute is read through the console role and the input mute through
            // multimedia. One device holds every role at the start, so any role shows it.
            Assert.True(audio.DefaultOutputDevices.console.IsMuted);
            Assert.True(audio.DefaultInputDevices.multimedia.IsMuted);
            Assert.True(audio.GetById(audio.OutputDevices, "out2").IsMuted);

            // The device "Default" is resolved at each press. MuteMicrophone above muted in1, so
            // this press unmutes it. After in2 becomes the default, the same instance mutes in2
            // and leaves in1 as it is, giving false, true.
            var defaultMute = Fixtures.Instance(integrations, button: "{'effectType':'MuteDevice','deviceType':'Input','audioDevice':{'name':'Default','deviceId':'Default'}}");
            defaultMute.Press();
            Assert.False(audio.DefaultInputDevices.multimedia.IsMuted);

            audio.SetDefaultAudioDevice("in2", AudioDeviceType.MediaAndCommunications);
            defaultMute.Press();
            Assert.Equal(new[] { false, true }, audio.InputDevices.Select(d => d.IsMuted));
        }

        [Fact]
        public void MuteDeviceFoundByNameUpdatesTheSavedSummary()
        {
            bool saveAsked = false;
            // Records that the press asked for the profile to be saved after it rewrote the device
            // entry.
            integrations.Communicator.RegisterListener("save-config", body => saveAsked = true);
            var instance = Fixtures.Instance(integrations, button: "{'effectType':'MuteDevice','deviceType':'Output','audioDevice':{'name':'Headphones','deviceId':'gone'}}");

            instance.Press();

            Assert.True(saveAsked);
            // The stale id "gone" has been replaced by the id of the device that was found by
            // name.
            Assert.Equal("out2", (string)instance.GetProfile().buttons[0]["audioDevice"]["deviceId"]);
        }

        [Fact]
        public void MuteProgramsTogglesTheMatchingSessions()
        {
            Press("{'effectType':'MutePrograms'}");
            // Neither an empty program list nor entries naming no running session mute the test
            // program's session.
            Press("{'effectType':'MutePrograms','programs':[{'displayName':'Closed','installLocation':''},{'displayName':'Closed'}]}");
            Assert.False(audio.AudioSessions[0].IsMuted);

            // Each doubled backslash in the C# literal becomes a single one in the JSON, so
            // installLocation is C:\none. The session still matches on its display name.
            Press("{'effectType':'MutePrograms','programs':[{'displayName':'Test Program','installLocation':'C:\\\\none'}]}");

            // The mute may land after Press returns, so the assert polls for up to three seconds.
            Assert.True(Fixtures.WaitFor(() => audio.AudioSessions[0].IsMuted));
        }

        [Fact]
        public void SelectOutputDeviceMovesTheMediaDefaultsOnly()
        {
            // deviceType 1 moves the multimedia and console roles and leaves communications on
            // out1.
            Press("{'effectType':'SelectOutputDevice','deviceType':1,'audioDevice':{'name':'Headphones','deviceId':'out2'}}");

            Assert.Equal("out2", audio.DefaultOutputDevices.multimedia.Id);
            Assert.Equal("out2", audio.DefaultOutputDevices.console.Id);
            Assert.Equal("out1", audio.DefaultOutputDevices.communications.Id);
            // The new default is the very device object from OutputDevices, not merely one with
            // the same id.
            Assert.Same(audio.GetById(audio.OutputDevices, "out2"), audio.DefaultOutputDevices.multimedia);
        }

        [Fact]
        public void SelectInputDeviceMovesEveryRole()
        {
            DefaultDeviceChangedArgs last = null;
            // Keeps the arguments of the last DefaultDeviceChanged raised during the press.
            audio.DefaultDeviceChanged += (sender, args) => last = args;

            // deviceType 0 moves communications and multimedia together.
            Press("{'effectType':'SelectInputDevice','deviceType':0,'audioDevice':{'name':'Line In','deviceId':'in2'}}");

            Assert.Equal("in2", audio.DefaultInputDevices.communications.Id);
            Assert.Equal("in2", audio.DefaultInputDevices.multimedia.Id);
            // The event reports the capture flow because an input device moved.
            Assert.Equal(DataFlow.Capture, last.dataFlow);
        }

        [Fact]
        public void CycleDevicesMoveToTheNextDeviceAndWrapAround()
        {
            // With no audioDevices list, the output cycle walks all output devices. The input
            // cycle walks only the listed ones.
            var outputs = Fixtures.Instance(integrations, button: "{'effectType':'CycleOutputDevices','deviceType':1}");
            var inputs = Fixtures.Instance(integrations, button: "{'effectType':'CycleInputDevices','deviceType':1,'audioDevices':[{'name':'Microphone','deviceId':'in1'},{'name':'Line In','deviceId':'in2'}]}");

            outputs.Press();
            inputs.Press();
            Assert.Equal("out2", audio.DefaultOutputDevices.multimedia.Id);
            Assert.Equal("in2", audio.DefaultInputDevices.multimedia.Id);

            // A second press from the last device wraps back to the first: out2 to out1 and in2 to
            // in1.
            outputs.Press();
            inputs.Press();
            Assert.Equal("out1", audio.DefaultOutputDevices.multimedia.Id);
            Assert.Equal("in1", audio.DefaultInputDevices.multimedia.Id);
        }
    }
}
