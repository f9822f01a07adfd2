using PritaNoService.Util;
using Xunit;

namespace PritaNo.Tests
{
    public class KnobTests
    {
        [Theory]
        [InlineData("{'effectType':'None'}", null)]
        [InlineData("{'effectType':'VM:StripGain','vmIndex':3,'minGain':-40,'maxGain':0}", "vm SetStripGain 3 25 -40 0")]
        [InlineData("{'effectType':'VM:BusGain','vmIndex':1}", "vm SetBusGain 1 25 -60 12")]
        [InlineData("{'effectType':'OBS:SourceGain','source':'Mic'}", "obs SetSourceGain Mic 0.25")]
        [InlineData("{'effectType':'OBS28:SourceGain','source':'Mic'}", "obs28 SetSourceGain Mic 0.25")]
        [InlineData("{'effectType':'Slobs:SourceGain','slobsSource':{'id':'src1','name':'Mic'}}", "slobs SetSourceGain src1 0.25")]
        public void TurnReachesItsIntegrationAfterTheResponseCurve(string knob, string expected)
        {
            var integrations = new FakeIntegrations();
            var instance = Fixtures.Instance(integrations, knob: knob, settings: new SettingsConfig { responseCurve = ResponseCurve.Exponential1 });

            instance.HandleKnobAdjustment(0, 50);

            Assert.Equal(expected == null ? new string[0] : new[] { expected }, integrations.Calls);
        }

        [Fact]
        public void DeviceVolumeHonoursItsRangeAndTheDefaultRule()
        {
            var audio = Fixtures.Audio();
            var integrations = new FakeIntegrations { AudioManager = audio };

            Fixtures.Instance(integrations, knob: "{'effectType':'DeviceVolume','deviceType':'Output','audioDevice':{'name':'Headphones','deviceId':'out2'},'volumeRange':{'minVolume':20,'maxVolume':60}}").HandleKnobAdjustment(0, 50);
            Fixtures.Instance(integrations, knob: "{'effectType':'DeviceVolume','deviceType':'Input','audioDevice':{'name':'Default','deviceId':'Default'}}").HandleKnobAdjustment(0, 150);

            Assert.True(Fixtures.WaitFor(() => System.Math.Abs(audio.GetById(audio.OutputDevices, "out2").Volume - 0.4f) < 0.003f));
            Assert.True(Fixtures.WaitFor(() => audio.GetById(audio.InputDevices, "in1").Volume == 1f));
            Assert.Equal(0.5f, audio.GetById(audio.OutputDevices, "out1").Volume);
        }
    }
}
