using System;
using System.Diagnostics;
using System.IO;
using PritaNoService.Util;
using Xunit;

namespace PritaNo.Tests
{
    public class ButtonTests
    {
        /// <summary>
        /// Each row pairs button JSON with the single call it must record, prefixed by the
        /// integration that took it. Slobs effects pass the id of the source or scene, not its
        /// name.
        /// </summary>
        [Theory]
        [InlineData("{'effectType':'VM:MuteStrip','vmIndex':2}", "vm ToggleStripMute 2")]
        [InlineData("{'effectType':'VM:MuteBus','vmIndex':1}", "vm ToggleBusMute 1")]
        [InlineData("{'effectType':'OBS:SourceMute','source':'Mic'}", "obs ToggleSourceMute Mic")]
        [InlineData("{'effectType':'OBS:SwitchScene','scene':'Live'}", "obs SwitchScene Live")]
        [InlineData("{'effectType':'OBS:ToggleStreaming'}", "obs ToggleStreaming")]
        [InlineData("{'effectType':'OBS:ToggleRecording'}", "obs ToggleRecording")]
        [InlineData("{'effectType':'OBS28:SourceMute','source':'Mic'}", "obs28 ToggleSourceMute Mic")]
        [InlineData("{'effectType':'OBS28:SwitchScene','scene':'Live'}", "obs28 SwitchScene Live")]
        [InlineData("{'effectType':'OBS28:ToggleStreaming'}", "obs28 ToggleStreaming")]
        [InlineData("{'effectType':'OBS28:ToggleRecording'}", "obs28 ToggleRecording")]
        [InlineData("{'effectType':'Slobs:MuteSource','slobsSource':{'id':'src1','name':'Mic'}}", "slobs ToggleSourceMute src1")]
        [InlineData("{'effectType':'Slobs:SwitchScene','slobsScene':{'id':'sc1','name':'Live'}}", "slobs SwitchToScene sc1")]
        [InlineData("{'effectType':'Slobs:ToggleStreaming'}", "slobs ToggleStreaming")]
        [InlineData("{'effectType':'Slobs:ToggleRecording'}", "slobs ToggleRecording")]
        public void PressReachesItsIntegration(string button, string expected)
        {
            // A fresh fake per row means Calls holds this press alone.
            var integrations = new FakeIntegrations();
            Fixtures.Instance(integrations, button: button).Press();

            Assert.Equal(new[] { expected }, integrations.Calls);
        }

        [Theory]
        [InlineData("{'effectType':'VM:MuteStrip','vmIndex':2}", nameof(FakeIntegrations.VoiceMeeter))]
        [InlineData("{'effectType':'OBS:SwitchScene','scene':'Live'}", nameof(FakeIntegrations.OBSStudio))]
        [InlineData("{'effectType':'OBS28:ToggleRecording'}", nameof(FakeIntegrations.OBSStudio28))]
        [InlineData("{'effectType':'Slobs:SwitchScene','slobsScene':{'id':'sc1','name':'Live'}}", nameof(FakeIntegrations.Streamlabs))]
        public void PressIsANoOpWhileItsIntegrationIsOff(string button, string integration)
        {
            var integrations = new FakeIntegrations();
            // Setting the named property to null through reflection models an integration that is
            // switched off.
            typeof(FakeIntegrations).GetProperty(integration).SetValue(integrations, null);

            Fixtures.Instance(integrations, button: button).Press();

            // The press must reach none of the remaining integrations.
            Assert.Empty(integrations.Calls);
        }

        [Fact]
        public void SwitchProfileAsksForTheProfileOnThePressingBox()
        {
            var integrations = new FakeIntegrations();
            SwitchProfileMessage sent = null;
            // The listener casts the body, so a switch-profile message of another type would fail
            // the test here.
            integrations.Communicator.RegisterListener("switch-profile", body => sent = (SwitchProfileMessage)body);

            // The device id passed to Press is the one the message must carry.
            Fixtures.Instance(integrations, button: "{'effectType':'SwitchProfile','profile':'Gaming'}").Press("box7");

            Assert.Equal("Gaming", sent.profile);
            Assert.Equal("box7", sent.deviceId);
        }

        [Fact]
        public void CycleBrightnessStepsThroughItsValues()
        {
            var integrations = new FakeIntegrations();
            var sent = new System.Collections.Generic.List<float>();
            // Collects each brightness sent, in order.
            integrations.Communicator.RegisterListener("set-brightness", body => sent.Add(((BrightnessMessage)body).brightness));
            var instance = Fixtures.Instance(integrations, button: "{'effectType':'CycleBrightness','brightnesses':[20,60,100]}");

            instance.Press();
            instance.Press();
            instance.Press();

            // The first press already moves past 20, so three presses give 60 and 100 and then
            // wrap to 20.
            Assert.Equal(new[] { 60f, 100f, 20f }, sent);
        }

        [Fact]
        public void MacroPlaysItsKeysInOrder()
        {
            var error = new StringWriter();
            Console.SetError(error);
            Fixtures.Instance(new FakeIntegrations(), button: "{'effectType':'Macro','macro':[{'keyCode':17,'down':true},{'keyCode':67,'down':true},{'keyCode':67},{'keyCode':17}]}").Press();

            // Keys are played after Press returns, so the test waits for the last key up before
            // comparing the whole sequence.
            Assert.True(Fixtures.WaitFor(() => error.ToString().Contains("key up 17")));
            // Entries with down true print key down and the others print key up, in the order of
            // the macro list.
            Assert.Equal("[input] key down 17|[input] key down 67|[input] key up 67|[input] key up 17", error.ToString().Trim().Replace(Environment.NewLine, "|"));
        }

        [Fact]
        public void LaunchProgramStartsAnExistingFile()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string program = Path.Combine(folder, "launched.sh");
            // The script proves it ran by creating a file named ran in its own folder.
            File.WriteAllText(program, "#!/bin/sh\ntouch " + folder + "/ran\n");
            // The file has to be executable for the launch to start it.
            Process.Start("chmod", "+x " + program).WaitForExit();

            Fixtures.Instance(new FakeIntegrations(), button: "{'effectType':'LaunchProgram','filePath':'" + program + "'}").Press();

            Assert.True(Fixtures.WaitFor(() => File.Exists(Path.Combine(folder, "ran"))));
        }

        [Fact]
        public void CloseProgramEndsTheProcessesOfItsFile()
        {
            string program = Path.Combine(Path.GetTempPath(), "pritanosleeper");
            // A copy of sleep under a distinctive name gives the button a process it can find by
            // file name.
            File.Copy("/bin/sleep", program, true);
            Process.Start("chmod", "+x " + program).WaitForExit();
            Process sleeper = Process.Start(program, "30");

            // The configured path is Windows-style. The test expects the running process named
            // after that path's file name to be ended.
            Fixtures.Instance(new FakeIntegrations(), button: "{'effectType':'CloseProgram','filePath':'C:\\\\Programs\\\\pritanosleeper.exe'}").Press();

            // The process must exit within three seconds, long before its 30-second sleep would
            // end.
            Assert.True(sleeper.WaitForExit(3000));
        }
    }
}
