using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace PritaNo.Tests
{
    public class RunTests
    {
        /// <summary>
        /// stubs/run.sh with stubs/config.example.json: knob 0 is ActiveWindow, button 0
        /// MuteMicrophone, button 1 PlayPause; light ring 1 shows the microphone's mute.
        /// </summary>
        [Fact]
        public void KnobAndButtonReachTheirActionsAndTheLightsComeBack()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            using (var run = new StandIn("bash", Fixtures.Root + "/stubs/run.sh", new Dictionary<string, string> { { "PRITANO_RUN", folder } }))
            {
                run.WaitFor("\"connected\":true");
                Assert.Contains("lights 0,255,0 0,255,0 0,255,0 0,255,0 0,255,0 0,255,0", run.WaitFor("[box] lights"));

                run.Send("box knob 0 50");
                run.WaitFor("[audio] session Music Player");
                run.WaitFor("volume 0.50");
                run.Send("box down 0");
                run.Send("box up");
                run.WaitFor("[audio] device Microphone muted True");
                run.Send("box down 1");
                run.Send("box up");
                run.WaitFor("[user32] WM_APPCOMMAND 14");

                run.WaitFor("lights 0,255,0 0,255,0 0,255,0 255,0,0 255,0,0 255,0,0");
                run.Process.StandardInput.Close();
                Assert.True(run.Process.WaitForExit(10000));
                run.WaitFor("[box] BOX-1 unplugged");
            }
        }
    }
}
